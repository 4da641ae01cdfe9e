/*
 * Edits the REST connection settings: the constructor fills the three boxes from SettingManager,
 * and OK writes them back and saves only when the trimmed URL is not empty, while Cancel closes
 * without writing anything.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using TalroRix.Contexer;

namespace TalroRix.Connector
{
	/// <summary>
	/// RESTサービスの接続先URL、ユーザID、パスワードを設定するダイアログです。
	/// OKで閉じたときに設定ファイル（RESTful.Server / RESTful.UserName / RESTful.Password）へ保存します。
	/// </summary>
	internal class RESTfulSettingDialog : Form
	{
		private Label serverLabel;
		private TextBox serverTextBox;
		private Label userIdLabel;
		private TextBox userIdTextBox;
		private Label passwordLabel;
		private TextBox passwordTextBox;
		private Button okButton;
		private Button cancelButton;

		public RESTfulSettingDialog()
		{
			InitializeComponent();
			// Runs after InitializeComponent, which creates the text boxes these lines fill.
			serverTextBox.Text = SettingManager.GetValue("RESTful.Server", "");
			userIdTextBox.Text = SettingManager.GetValue("RESTful.UserName", "");
			passwordTextBox.Text = SettingManager.GetValue("RESTful.Password", "");
		}

		/// <summary>
		/// 設定の対象となるコンテキストを指定します。タイトルに表示します。
		/// </summary>
		/// <param name="context">対象のコンテキスト</param>
		internal void SetContext(Context context)
		{
			if (context != null)
			{
				Text = "RESTサービスの接続設定（" + context.Id + "）";
			}
		}

		private void OnOkButtonClick(object sender, EventArgs e)
		{
			if (serverTextBox.Text.Trim().Length == 0)
			{
				MessageBox.Show("接続先URLを指定してください。", Text);
				serverTextBox.Select();
				return;
			}
			// The URL is stored trimmed, but the user ID and password are stored exactly as typed.
			SettingManager.SetValue("RESTful.Server", serverTextBox.Text.Trim());
			SettingManager.SetValue("RESTful.UserName", userIdTextBox.Text);
			SettingManager.SetValue("RESTful.Password", passwordTextBox.Text);
			SettingManager.Save();
			// okButton has no DialogResult of its own, so the dialog closes only here, after the
			// save.
			DialogResult = DialogResult.OK;
		}

		private void InitializeComponent()
		{
			serverLabel = new Label();
			serverTextBox = new TextBox();
			userIdLabel = new Label();
			userIdTextBox = new TextBox();
			passwordLabel = new Label();
			passwordTextBox = new TextBox();
			okButton = new Button();
			cancelButton = new Button();
			SuspendLayout();
			serverLabel.AutoSize = true;
			serverLabel.Location = new Point(10, 17);
			serverLabel.Name = "serverLabel";
			serverLabel.Text = "接続先URL";
			serverTextBox.Location = new Point(85, 14);
			serverTextBox.Name = "serverTextBox";
			serverTextBox.Size = new Size(260, 19);
			serverTextBox.TabIndex = 0;
			userIdLabel.AutoSize = true;
			userIdLabel.Location = new Point(10, 44);
			userIdLabel.Name = "userIdLabel";
			userIdLabel.Text = "ユーザID";
			userIdTextBox.Location = new Point(85, 41);
			userIdTextBox.Name = "userIdTextBox";
			userIdTextBox.Size = new Size(260, 19);
			userIdTextBox.TabIndex = 1;
			passwordLabel.AutoSize = true;
			passwordLabel.Location = new Point(10, 71);
			passwordLabel.Name = "passwordLabel";
			passwordLabel.Text = "パスワード";
			passwordTextBox.Location = new Point(85, 68);
			passwordTextBox.Name = "passwordTextBox";
			passwordTextBox.Size = new Size(260, 19);
			passwordTextBox.TabIndex = 2;
			passwordTextBox.UseSystemPasswordChar = true;
			okButton.Location = new Point(189, 101);
			okButton.Name = "okButton";
			okButton.Size = new Size(75, 23);
			okButton.TabIndex = 3;
			okButton.Text = "OK";
			okButton.UseVisualStyleBackColor = true;
			okButton.Click += OnOkButtonClick;
			cancelButton.DialogResult = DialogResult.Cancel;
			cancelButton.Location = new Point(270, 101);
			cancelButton.Name = "cancelButton";
			cancelButton.Size = new Size(75, 23);
			cancelButton.TabIndex = 4;
			cancelButton.Text = "キャンセル";
			cancelButton.UseVisualStyleBackColor = true;
			AcceptButton = okButton;
			CancelButton = cancelButton;
			AutoScaleDimensions = new SizeF(6f, 12f);
			AutoScaleMode = AutoScaleMode.Font;
			ClientSize = new Size(357, 136);
			Controls.Add(serverLabel);
			Controls.Add(serverTextBox);
			Controls.Add(userIdLabel);
			Controls.Add(userIdTextBox);
			Controls.Add(passwordLabel);
			Controls.Add(passwordTextBox);
			Controls.Add(okButton);
			Controls.Add(cancelButton);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			Name = "RESTfulSettingDialog";
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			Text = "RESTサービスの接続設定";
			ResumeLayout(false);
			PerformLayout();
		}
	}
}
