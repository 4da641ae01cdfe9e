/*
 * Activates the product either through the account tab or by entering a license key, using a
 * LicenseManager supplied by SetLicenseInfo or ShowLicenseDialog before the form is shown. On load
 * it shows the current status and picks the tab from the stored key and license mode. OK on the
 * account tab records the mode and closes. On the key tab the key is checked, applied through the
 * manager, and a Licensed result saves the license type and enables licensed features. Three
 * failed key attempts close the dialog with Abort, unless the license was already valid when the
 * dialog opened.
 */
using System;
using System.Windows.Forms;
using System.Diagnostics;
using System.Management;
using System.Security.Cryptography;
using Microsoft.Win32;
using System.Linq;

namespace TalroRix.Contexer
{
	//=======================================================================

	class LicenseForm : Form, FormBase
	{
		//--------------------------------

		private int attemptCount;
		private LicenseManager licenseManager;
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Button CloseButton;
		private System.Windows.Forms.Button OkButton;
		private System.Windows.Forms.TextBox LicenseKeyTextBox;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Button ProxyButton;
		private System.Windows.Forms.Button DeactiveButton;
		private System.Windows.Forms.TabControl tabControl1;
		private System.Windows.Forms.TabPage AwidTabPage;
		private System.Windows.Forms.TabPage LicenseKeyTabPage;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.LinkLabel AwidLinkLabel;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.Button UpdateButton;

		//--------------------------------

		internal LicenseForm()
		{
			InitializeComponent();
		}

		//--------------------------------

		/// <summary>
		/// フォームロード時の処理
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void LicenseForm_Load(object sender, EventArgs e)
		{
			// Without a manager, the form keeps its designer defaults.
			if (licenseManager == null)
			{
				return;
			}

			// サーバでのメッセージ表示は #410 で対応
			// #943 のため（LicenseModeで見るように）
			string modeSuffix = Startup.LicenseMode == AccountMode.AwId ? " (AW-ID)" : " (ライセンスキー)";
			// None leaves the label unchanged; any other non-Licensed status shows the manager's
			// last message.
			LicenseStatus status = licenseManager.Status;
			if (status == LicenseStatus.Licensed)
			{
				label1.Text = (string)LocalizedMessage.CreateMessage(1101, "ライセンスは有効です。") + modeSuffix;
			}
			else if (status != LicenseStatus.None)
			{
				label1.Text = licenseManager.LastMessage + modeSuffix;
			}

			// An empty key or account mode selects the account tab. A key starting with "!" only
			// changes the label and leaves the tab as it is. Any other key is prefilled on the key
			// tab.
			if (string.IsNullOrEmpty(licenseManager.LicenseKey) || Startup.LicenseMode == AccountMode.AwId)
			{
				tabControl1.SelectedTab = AwidTabPage;
			}
			// #995 のため
			else if(licenseManager.LicenseKey.StartsWith("!"))
            {
				label1.Text = "フリーライセンスは廃止されました。AW-IDでログインしてください。";
			}
			else
			{
				// ライセンスキータブを表示
				tabControl1.SelectedTab = LicenseKeyTabPage;

				// 登録済みのライセンスキーを入力する
				LicenseKeyTextBox.Text = licenseManager.LicenseKey;
			}

			// Deactivation is offered only for a stored key with a site id, outside the personal
			// edition and outside account mode.
			if (string.IsNullOrEmpty(licenseManager.LicenseKey))
			{
				DeactiveButton.Visible = false;
			}
			else if (string.IsNullOrEmpty(licenseManager.SiteId))
			{
				DeactiveButton.Visible = false;
			}
			else if (Startup.LicenseService.IsPersonalEdition)
			{
				DeactiveButton.Visible = false;
			}
			else if(Startup.LicenseMode == AccountMode.AwId)
			{
				DeactiveButton.Visible = false;
			}
		}

		//--------------------------------

		private void OkButton_Click(object sender, EventArgs e)
		{
			// Saved under "LicenseType" only on the paths that reach a save below.
			string licenseType;

			// The account tab sets the mode and the OK result without contacting the manager, then
			// falls through to the save at the end.
			if (tabControl1.SelectedTab == AwidTabPage)
			{
				Startup.LicenseMode = AccountMode.AwId;
				licenseType = "AWID";
				DialogResult = DialogResult.OK;
			}
			else
			{
				Startup.LicenseMode = AccountMode.LicenseKey;
				licenseType = "LicenseKey";

				string licenseKey = LicenseKeyTextBox.Text.Trim();
				if (licenseKey.Length == 0)
				{
					Startup.ShowWarning(LocalizedMessage.CreateMessage(1102, "ライセンスキーを入力してください。"), this);
					LicenseKeyTextBox.Select();
					return;
				}
				else if (!LicenseManager.ValidateChecksum(licenseKey))
				{
					Startup.ShowWarning(LocalizedMessage.CreateMessage(1103, "ライセンスキーが正しくありません。\nライセンスキーは13桁で大文字英数字です。"), this);
					LicenseKeyTextBox.Select();
					return;
				}
                // Buttons and cursor are restored before any warning is shown.
                OkButton.Enabled = false;
                CloseButton.Enabled = false;
                this.Cursor = Cursors.WaitCursor;

                licenseManager.LicenseKey = licenseKey;
				bool succeeded = false;
				if (string.IsNullOrEmpty(licenseManager.LicenseKey))
				{
					succeeded = licenseManager.RequestLicense(null);
				}
				else
				{
					succeeded = licenseManager.SetLicense();
				}
				MainForm.InitLicense();
                this.Cursor = Cursors.Default;
                OkButton.Enabled = true;
                CloseButton.Enabled = true;

                if (!succeeded)
				{
					Startup.ShowWarning(LocalizedMessage.CreateMessage(1104, licenseManager.LastMessage + "\n正しいライセンスファイルを設定するか、ライセンスファイルの再発行が必要です。"), this);
				}
				else
				{
					LicenseStatus status = licenseManager.Status;
					// Only Licensed saves the type, refreshes license settings and features, and
					// hides the dialog. Expired and other statuses warn and count as a failed
					// attempt.
					if (status == LicenseStatus.Licensed)
					{
						SettingManager.SetValue("LicenseType", licenseType);
						SettingManager.Save();

						Startup.InitializeLicenseSettings();
						Startup.SetLicensedFeatures();

						DialogResult = DialogResult.OK;
						this.Hide();
						return;
					}
					else if (status == LicenseStatus.Expired)
					{
						Startup.ShowWarning(LocalizedMessage.CreateMessage(1105, "ライセンスの有効期限を更新してください。"), this);
					}
					else
					{
						Startup.ShowWarning(LocalizedMessage.CreateMessage(1106, "登録されたライセンス情報と一致しませんでした。"), this);
					}
				}

                // 1回目は投稿できてるから間違ってるキーが登録されている
                if (attemptCount == -1)
                {
					// -1 comes from SetLicenseInfo when the license was already valid; it turns
					// off the failure limit.
					return;
                }
				// Counts failures from 0. For example, three failed keys move it 0→1→2→3, and the
				// third closes the dialog with Abort.
				attemptCount++;
                if (attemptCount == 3)
                {
					// ３回やらかしはじゃあ仕方ねー
                    DialogResult = DialogResult.Abort;
                    return;
                }
            }
			// Reached from the account tab and from failed key attempts below the limit, so the
			// chosen mode's type is saved even when the key was not accepted.
			SettingManager.SetValue("LicenseType", licenseType);
			SettingManager.Save();

			Startup.InitializeLicenseSettings();
		}

		private void UpdateOkButtonText()
		{
			// The account tab shows a next-step caption; the key tab shows an authenticate caption
			// and focuses the key box.
			if (tabControl1.SelectedTab == AwidTabPage)
			{
				OkButton.Text = (string)LocalizedMessage.CreateMessage(1108, "次へ");
			}
            else
			{
                OkButton.Text = (string)LocalizedMessage.CreateMessage(1109, "認証");
                LicenseKeyTextBox.Select();
            }
		}

		//--------------------------------

		internal void SetLicenseInfo(LicenseManager manager)
		{
			// For a license that is already valid, this reloads its file and sets attemptCount to
			// -1.
			licenseManager = manager;


			// 起動する前にライセンス認証されているのなら
			// チェックしなくて認証されたことを書えす
			if (manager.Status == LicenseStatus.Licensed)
			{
				manager.LoadLicenseFile();
				attemptCount = -1;
			}
		}

		//--------------------------------

		private void ProxyButton_Click(object sender, EventArgs e)
		{
			PreferenceForm.ShowConnectionSettings();
		}

		//--------------------------------

		internal DialogResult ShowLicenseDialog(LicenseManager manager)
		{
            // The manager must be set before ShowDialog, because LicenseForm_Load reads it.
            SetLicenseInfo(manager);
			return ShowDialog();
		}

		//--------------------------------

		private void DeactiveButton_Click(object sender, EventArgs e)
        {
			if (Startup.AskYesNo(LocalizedMessage.CreateMessage(1112, "このPCで使用しているライセンスキーを解除しますか?"), (string)LocalizedMessage.CreateMessage(1110, "ライセンスキーの解除"), (string)LocalizedMessage.CreateMessage(1111, "解除")))
			{
                // On success the stored license is reset and the dialog closes with OK; on failure
                // the warning includes the manager's last message.
                if (licenseManager.Deactivate())
                {
                    Startup.ShowInformation(LocalizedMessage.CreateMessage(1113, "ライセンスキーが解除されました。"), (string)LocalizedMessage.CreateMessage(1114, "このライセンスキーを使って、別のPCでライセンス認証できる状態になりました。"), (string)LocalizedMessage.CreateMessage(1110, "ライセンスの解除"));
                    licenseManager.ResetLicense();
                    DialogResult = DialogResult.OK;
                }
                else
                {
                    Startup.ShowWarning(LocalizedMessage.CreateMessage("ライセンスを解除できませんでした。\n" + licenseManager.LastMessage), this);
                }
            }
        }

		private void tabControl1_SelectedIndexChanged(object sender, EventArgs e)
        {
			UpdateOkButtonText();
        }

		//--------------------------------

		protected override bool ProcessDialogKey(Keys keyData)
		{
			// Escape closes the dialog as Cancel, the same result as the close button.
			if (keyData == Keys.Escape)
			{
				DialogResult = DialogResult.Cancel;
				return true;
			}

			return base.ProcessDialogKey(keyData);
		}

		private void AwidLinkLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			Process.Start("https://secure.vendor.example/personal/register");
		}

		//--------------------------------

		public string MessageTitle
        {
			get
            {
				return Text;
			}
		}

		//--------------------------------

		private void UpdateButton_Click(object sender, EventArgs e)
        {
			// クリック直後にリンクを表示していないように見えるので
			// クリック時に一旦ボタンクリック出来ないようにしておく
			UpdateButton.Enabled = false;
			UpdateManager.UpdateResult result = UpdateManager.RunUpdateCheck();
			UpdateButton.Enabled = true;
			// Only a Restart result ends the application; other results leave the dialog open.
			if (result == UpdateManager.UpdateResult.Restart)
            {
				Startup.ExitApplication();
            }
        }

		private void LicenseForm_HelpButtonClicked(object sender, System.ComponentModel.CancelEventArgs e)
		{
			Startup.OpenManualPage("LicenseForm");
			// Cancelling the event suppresses the default help behaviour once the manual page is
			// open.
			e.Cancel = true;
		}

		//====================================================================

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}

			base.Dispose(disposing);
		}

		/// <summary>
		/// The close button returns Cancel through its DialogResult, OK is the accept button, and
		/// the tab-change handler keeps the OK caption in step with the selected tab.
		/// </summary>
		void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LicenseForm));
			this.CloseButton = new System.Windows.Forms.Button();
			this.OkButton = new System.Windows.Forms.Button();
			this.LicenseKeyTextBox = new System.Windows.Forms.TextBox();
			this.label4 = new System.Windows.Forms.Label();
			this.label1 = new System.Windows.Forms.Label();
			this.ProxyButton = new System.Windows.Forms.Button();
			this.DeactiveButton = new System.Windows.Forms.Button();
			this.tabControl1 = new System.Windows.Forms.TabControl();
			this.AwidTabPage = new System.Windows.Forms.TabPage();
			this.AwidLinkLabel = new System.Windows.Forms.LinkLabel();
			this.label2 = new System.Windows.Forms.Label();
			this.LicenseKeyTabPage = new System.Windows.Forms.TabPage();
			this.label5 = new System.Windows.Forms.Label();
			this.UpdateButton = new System.Windows.Forms.Button();
			this.tabControl1.SuspendLayout();
			this.AwidTabPage.SuspendLayout();
			this.LicenseKeyTabPage.SuspendLayout();
			this.SuspendLayout();
			// 
			// CloseButton
			// 
			resources.ApplyResources(this.CloseButton, "CloseButton");
			this.CloseButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.CloseButton.Name = "CloseButton";
			this.CloseButton.UseVisualStyleBackColor = true;
			// 
			// OkButton
			// 
			resources.ApplyResources(this.OkButton, "OkButton");
			this.OkButton.Name = "OkButton";
			this.OkButton.UseVisualStyleBackColor = true;
			this.OkButton.Click += new System.EventHandler(this.OkButton_Click);
			// 
			// LicenseKeyTextBox
			// 
			resources.ApplyResources(this.LicenseKeyTextBox, "LicenseKeyTextBox");
			this.LicenseKeyTextBox.Name = "LicenseKeyTextBox";
			// 
			// label4
			// 
			resources.ApplyResources(this.label4, "label4");
			this.label4.Name = "label4";
			// 
			// label1
			// 
			resources.ApplyResources(this.label1, "label1");
			this.label1.Name = "label1";
			// 
			// ProxyButton
			// 
			resources.ApplyResources(this.ProxyButton, "ProxyButton");
			this.ProxyButton.Name = "ProxyButton";
			this.ProxyButton.UseVisualStyleBackColor = true;
			this.ProxyButton.Click += new System.EventHandler(this.ProxyButton_Click);
			// 
			// DeactiveButton
			// 
			resources.ApplyResources(this.DeactiveButton, "DeactiveButton");
			this.DeactiveButton.Name = "DeactiveButton";
			this.DeactiveButton.UseVisualStyleBackColor = true;
			this.DeactiveButton.Click += new System.EventHandler(this.DeactiveButton_Click);
			// 
			// tabControl1
			// 
			resources.ApplyResources(this.tabControl1, "tabControl1");
			this.tabControl1.Controls.Add(this.AwidTabPage);
			this.tabControl1.Controls.Add(this.LicenseKeyTabPage);
			this.tabControl1.Multiline = true;
			this.tabControl1.Name = "tabControl1";
			this.tabControl1.SelectedIndex = 0;
			this.tabControl1.SelectedIndexChanged += new System.EventHandler(this.tabControl1_SelectedIndexChanged);
			// 
			// AwidTabPage
			// 
			resources.ApplyResources(this.AwidTabPage, "AwidTabPage");
			this.AwidTabPage.Controls.Add(this.AwidLinkLabel);
			this.AwidTabPage.Controls.Add(this.label2);
			this.AwidTabPage.Name = "AwidTabPage";
			this.AwidTabPage.UseVisualStyleBackColor = true;
			// 
			// AwidLinkLabel
			// 
			resources.ApplyResources(this.AwidLinkLabel, "AwidLinkLabel");
			this.AwidLinkLabel.Name = "AwidLinkLabel";
			this.AwidLinkLabel.TabStop = true;
			this.AwidLinkLabel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.AwidLinkLabel_LinkClicked);
			// 
			// label2
			// 
			resources.ApplyResources(this.label2, "label2");
			this.label2.Name = "label2";
			// 
			// LicenseKeyTabPage
			// 
			resources.ApplyResources(this.LicenseKeyTabPage, "LicenseKeyTabPage");
			this.LicenseKeyTabPage.Controls.Add(this.label5);
			this.LicenseKeyTabPage.Controls.Add(this.label4);
			this.LicenseKeyTabPage.Controls.Add(this.LicenseKeyTextBox);
			this.LicenseKeyTabPage.Name = "LicenseKeyTabPage";
			this.LicenseKeyTabPage.UseVisualStyleBackColor = true;
			// 
			// label5
			// 
			resources.ApplyResources(this.label5, "label5");
			this.label5.Name = "label5";
			// 
			// UpdateButton
			// 
			resources.ApplyResources(this.UpdateButton, "UpdateButton");
			this.UpdateButton.Name = "UpdateButton";
			this.UpdateButton.UseVisualStyleBackColor = true;
			this.UpdateButton.Click += new System.EventHandler(this.UpdateButton_Click);
			// 
			// LicenseForm
			// 
			this.AcceptButton = this.OkButton;
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.Controls.Add(this.UpdateButton);
			this.Controls.Add(this.tabControl1);
			this.Controls.Add(this.DeactiveButton);
			this.Controls.Add(this.ProxyButton);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.CloseButton);
			this.Controls.Add(this.OkButton);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.HelpButton = true;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "LicenseForm";
			this.ShowInTaskbar = false;
			this.HelpButtonClicked += new System.ComponentModel.CancelEventHandler(this.LicenseForm_HelpButtonClicked);
			this.Load += new System.EventHandler(this.LicenseForm_Load);
			this.tabControl1.ResumeLayout(false);
			this.AwidTabPage.ResumeLayout(false);
			this.AwidTabPage.PerformLayout();
			this.LicenseKeyTabPage.ResumeLayout(false);
			this.LicenseKeyTabPage.PerformLayout();
			this.ResumeLayout(false);

		}
	}

	//======================================================================
}
