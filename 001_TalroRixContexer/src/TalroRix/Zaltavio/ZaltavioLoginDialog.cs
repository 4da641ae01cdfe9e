/*
 * Asks for a user id and password, writes them into the API client given to SetUsers, and closes
 * with OK only when the client reports it is logged in. SetUsers must run before the login button
 * is used, since OnOkButtonClick writes straight into _client.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace TalroRix.Zaltavio
{
    /// <summary>
    /// SIまるにログインするためのダイアログです。
    /// ログインできたときに DialogResult.OK で閉じます。
    /// </summary>
    public class ZaltavioLoginDialog : Form
    {
        private ZaltavioAPIClient _client;

        private Label userIdLabel;
        private TextBox userIdTextBox;
        private Label passWordLabel;
        private TextBox passWordTextBox;
        private Button okButton;
        private Button cancelButton;

        public ZaltavioLoginDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// ログインに使う SIまるAPIクライアントを設定します。
        /// </summary>
        /// <param name="client">SIまるAPIクライアント</param>
        internal void SetUsers(ZaltavioAPIClient client)
        {
            _client = client;
            userIdTextBox.Text = client.UserId;
        }

        private void OnOkButtonClick(object sender, EventArgs e)
        {
            try
            {
                _client.UserId = userIdTextBox.Text;
                _client.Password = passWordTextBox.Text;

                bool finished = false;
                // The callback only marks completion; success is read from IsLoggedIn afterwards.
                _client.Login(delegate(object s, SessionEventArgs a) { finished = true; });

                // ログインの応答が返るまで待つ
                while (!finished)
                {
                    // DoEvents keeps the window responsive while waiting, and the 50 ms sleep
                    // keeps the loop from spinning.
                    Application.DoEvents();
                    System.Threading.Thread.Sleep(50);
                }
            }
            catch (Exception ex)
            {
                // An exception from the client shows its message and leaves the dialog open.
                MessageBox.Show(ex.Message, Text);
                return;
            }

            if (!_client.IsLoggedIn)
            {
                MessageBox.Show("SIまるにログインできませんでした。\nユーザーIDとパスワードを確認してください。", Text);
                passWordTextBox.Select();
                return;
            }
            DialogResult = DialogResult.OK;
        }

        private void InitializeComponent()
        {
            userIdLabel = new Label();
            userIdTextBox = new TextBox();
            passWordLabel = new Label();
            passWordTextBox = new TextBox();
            okButton = new Button();
            cancelButton = new Button();
            SuspendLayout();
            userIdLabel.AutoSize = true;
            userIdLabel.Location = new Point(10, 17);
            userIdLabel.Name = "userIdLabel";
            userIdLabel.Text = "ユーザーID";
            userIdTextBox.Location = new Point(85, 14);
            userIdTextBox.Name = "userIdTextBox";
            userIdTextBox.Size = new Size(190, 19);
            userIdTextBox.TabIndex = 0;
            passWordLabel.AutoSize = true;
            passWordLabel.Location = new Point(10, 44);
            passWordLabel.Name = "passWordLabel";
            passWordLabel.Text = "パスワード";
            passWordTextBox.Location = new Point(85, 41);
            passWordTextBox.Name = "passWordTextBox";
            passWordTextBox.Size = new Size(190, 19);
            passWordTextBox.TabIndex = 1;
            passWordTextBox.UseSystemPasswordChar = true;
            okButton.Location = new Point(119, 74);
            okButton.Name = "okButton";
            okButton.Size = new Size(75, 23);
            okButton.TabIndex = 2;
            okButton.Text = "ログイン";
            okButton.UseVisualStyleBackColor = true;
            okButton.Click += OnOkButtonClick;
            cancelButton.DialogResult = DialogResult.Cancel;
            cancelButton.Location = new Point(200, 74);
            cancelButton.Name = "cancelButton";
            cancelButton.Size = new Size(75, 23);
            cancelButton.TabIndex = 3;
            cancelButton.Text = "キャンセル";
            cancelButton.UseVisualStyleBackColor = true;
            AcceptButton = okButton;
            CancelButton = cancelButton;
            AutoScaleDimensions = new SizeF(6f, 12f);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(287, 109);
            Controls.Add(userIdLabel);
            Controls.Add(userIdTextBox);
            Controls.Add(passWordLabel);
            Controls.Add(passWordTextBox);
            Controls.Add(okButton);
            Controls.Add(cancelButton);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "ZaltavioLoginDialog";
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "SIまるにログイン";
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
