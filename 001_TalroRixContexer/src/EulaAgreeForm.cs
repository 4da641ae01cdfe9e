/*
 * Downloads the license agreement as RTF and lets the user continue only after ticking the agree
 * box. Agreement is saved as EulaVersion under "AgreeEula." plus the license service's site id,
 * and the dialog closes with OK.
 */
using System;
using System.Text;
using System.Windows.Forms;
using System.Net;

namespace TalroRix.Contexer
{
    public partial class EulaAgreeForm : Form
    {

        // ------

        public EulaAgreeForm()
        {
            InitializeComponent();
        }

        // -------

        private void StartButton_Click(object sender, EventArgs e)
        {
            if (this.AgreeCheckBox.Checked == false)
            {
                return;
            }
            SettingManager.SetValue("AgreeEula." + Startup.LicenseService.SiteId, EulaVersion);
            this.DialogResult = DialogResult.OK;
        }

        // --------

        private void AgreeCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            // Start is enabled only while the box is ticked; StartButton_Click checks the box
            // again.
            this.StartButton.Enabled = this.AgreeCheckBox.Checked;
        }

        // -------

        private void EulaAgreeForm_Load(object sender, EventArgs e)
        {
            // Any failure, including RTF the box rejects, shows a failure text and disables the
            // checkbox, so the user cannot agree to text that was never shown.
            try
            {
                WebClient send = new WebClient();

                send.Headers.Add("User-Agent", Startup.UserAgent);
                //レスポンスの受信
                send.Encoding = System.Text.Encoding.Default;
                string eulaText = send.DownloadString("https://vendor.example/products/contexer/docs/eula.php" + "?ver=" + Startup.ProductVersion);

                send.Dispose();
                this.richTextBox1.Rtf = eulaText;

            }
            catch (Exception)
            {
                this.richTextBox1.Text = "ダウンロードに失敗しました。";
                this.AgreeCheckBox.Enabled = false;
            }
        }
    }
}
