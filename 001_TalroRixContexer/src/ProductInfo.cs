/*
 * Borderless About window that shows product, version, edition, license key, machine identifier,
 * expiry, site details and every stored license entry. On load it first asks the license service
 * to refresh, then reads all values from Startup and its LicenseService. It also offers an update
 * check and, when the backup program is present, a rollback; both can end the application.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace TalroRix.Contexer
{
    public partial class ProductInfo : Form
    {
        public ProductInfo()
        {
            InitializeComponent();
        }

        private void ProductInfo_Load(object sender, EventArgs e)
        {
            try
            {
                Cursor.Current = Cursors.WaitCursor;
                Startup.LicenseService.RefreshLicenseInfo();
            }
            catch
            {
            }
            finally
            {
                Cursor.Current = Cursors.Default;
            }

            this.ProductNameTextBox.Text = Startup.ProductName;
            this.Text = (string)LocalizedMessage.CreateMessage(1007, "{0}について", new object[] { Startup.ProductName });
            this.VersionTextBox.Text = Startup.ProductVersion;
            this.EditionTextBox.Text = MainForm.EditionChar;
            this.LicenseTextBox.Text = Startup.LicenseService.LicenseKey;
            this.MachineUIDTextBox.Text = LicenseManager.GetPrimaryMacAddress();
            this.ExpireTextBox.Text = Startup.LicenseService.ExpiryDate.ToShortDateString();
            // Personal-edition licenses show a fixed label instead of a site ID, while the site
            // name is still filled in.
            if (Startup.LicenseService.IsPersonalEdition)
            {
                this.SiteIdTextBox.Text = "(AW-IDライセンス)";
            }
            else
            {
                this.SiteIdTextBox.Text = Startup.LicenseService.SiteId;
            }
            this.SiteNameTextBox.Text = Startup.LicenseService.SiteName;
            ODBCCheckBox.Checked = Startup.HasBaseFeature;
            CloudDbCheckBox.Checked = Startup.HasExtendedFeature;

            foreach (LicenseEntry e1 in Startup.LicenseService.Store.Licenses)
            {
                ListViewItem e2 = new ListViewItem(new string[] {
                     e1.Product,
                     e1.Edition,
                    e1.expiryDate.ToShortDateString()
                });
                this.listView1.Items.Add(e2);
                // An entry expiring today or earlier is shown in red.
                if (e1.expiryDate <= DateTime.Today)
                {
                    e2.ForeColor = Color.Red;
                }
            }

            string fileName = UpdateManager.GetExeSiblingPath("ContexerBackup.exe");
            // The rollback button appears only when the backup program sits next to the
            // executable.
            this.BackDateButton.Visible = File.Exists(fileName);
        }

        private void AwLinkLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            Process.Start("https://vendor.example/");
        }

        private void EulaLinkLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            Process.Start("https://vendor.example/products/contexer/eula/");
        }

        protected override bool ProcessDialogKey(Keys keyData)
        {
            if (keyData == Keys.Escape)
            {
                this.Close();
                return true;
            }

            return base.ProcessDialogKey(keyData);
        }

        private void UpdateButton_Click(object sender, EventArgs e)
        {
            // The button is disabled while the update check runs, so it can't be started twice.
            this.UpdateButton.Enabled = false;
            UpdateManager.UpdateResult res = UpdateManager.RunUpdateCheck();
            this.UpdateButton.Enabled = true;
            // A Restart result ends the application so the update can take effect.
            if (res == UpdateManager.UpdateResult.Restart)
            {
                Startup.ExitApplication();
            }
        }

        private void BackDateButton_Click(object sender, EventArgs e)
        {
            UpdateManager.RollbackUpdate();
            // The application always exits after a rollback, whatever the rollback did.
            Startup.ExitApplication();
        }

        /// <summary>
        /// The form has no border or caption, so a double-click, Escape or the OK button is how it
        /// is dismissed; setting DialogResult closes it when shown modally.
        /// </summary>
        private void ProductInfo_DoubleClick(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.OK;
        }
    }
}
