/*
 * Runs the sign-in dialog. Load builds the site list from the license mode and saved settings, and
 * choosing a site fills in the saved user name and decrypted password. The login button checks the
 * input before calling SiteContext.Login. On success it saves the site list, user name, encrypted
 * password, menu profile and kept session id, and in AwId mode it also requests a license. Results
 * travel through DialogResult: None keeps the dialog open, and Abort ends it after a third counted
 * failure or an unexpected error.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.Resources;
using System.Windows.Forms;

namespace TalroRix.Contexer;

internal class LoginForm : Form, FormBase
{
	/// <summary>
	/// Incremented before each server call, whether that call succeeds, fails or throws; it is
	/// never reset.
	/// </summary>
	private int loginFailureCount;

	/// <summary>
	/// Placeholder shown for "no site". IsNullOrEmptyOrPersonalSiteId treats this text the same as
	/// an empty or Personal site id.
	/// </summary>
	private const string kNulSiteId = "(なし)";

	/// <summary>
	/// Opened when a password is refused locally for being too short or equal to the user id.
	/// </summary>
	private const string PasswordResetUrl = "https://secure.vendor-site.example/ctsite/user.php";

	private IContainer components;

	private TextBox UserIdTextBox;

	private TextBox PasswordTextBox;

	private Label label1;

	private Label label2;

	private Label label3;

	private RibbonMenuButton LoginButton;

	private ComboBox SiteIdComboBox;

	private RibbonMenuButton CloseButton;

	private CheckBox SiteSavePasswordCheckBox;

	private RibbonMenuButton ProxyButton;

	/// <summary>
	/// Its Click handler, ButtonProxy_Click, opens the license dialog rather than the connection
	/// settings.
	/// </summary>
	private RibbonMenuButton ribbonMenuButton1;

	private LinkLabel ResetPasswordLinkLabel;

	private LinkLabel InfoLinkLabel;

	/// <summary>
	/// When checked, the server session id is saved as LastSessionId. It is enabled only for a real
	/// site id.
	/// </summary>
	private CheckBox KeepLoginCheckBox;

	public string MessageTitle => Text;

	public LoginForm()
	{
		InitializeComponent();
	}

	private void LoginForm_Load(object sender, EventArgs e)
	{
		InitLoginWindow();
		// Pre-checked when the session already has a company value.
		KeepLoginCheckBox.Checked = !string.IsNullOrEmpty(SiteContext.session.company);
		if (Startup.AppIcon != null)
		{
			base.Icon = Startup.AppIcon;
		}
	}

	/// <summary>
	/// Rebuilds the site list and the captions from the license mode. It runs on load and again
	/// after the license dialog is accepted.
	/// </summary>
	private void InitLoginWindow()
	{
		string productId = Startup.LicenseService.SiteId;
		// Empty or Personal license site ids are shown as the placeholder.
		if (IsNullOrEmptyOrPersonalSiteId(productId))
		{
			productId = "(なし)";
		}
		SiteIdComboBox.BeginUpdate();
		SiteIdComboBox.Items.Clear();
		// In AwId mode the placeholder comes first, so a login without a site is possible.
		bool flag = Startup.LicenseMode == AccountMode.AwId;
		if (flag)
		{
			SiteIdComboBox.Items.Add("(なし)");
			SiteIdComboBox.SelectedIndex = 0;
		}
		// A Dealer license without PlayForTheater locks the list to the licensed site. Otherwise
		// the saved SiteList entries are offered.
		bool flag2 = Startup.LicenseMode == AccountMode.Dealer && !MainForm.IsLicensed(ContextKind.PlayForTheater);
		SiteIdComboBox.Enabled = !flag2;
		if (flag2)
		{
			SiteIdComboBox.Items.Add(productId);
			SiteIdComboBox.SelectedIndex = 0;
		}
		else
		{
			string[] array = SettingManager.GetStringList("SiteList");
			if (array != null && array.Length != 0)
			{
				SiteIdComboBox.Items.AddRange(array);
				SiteIdComboBox.SelectedIndex = 0;
			}
		}
		SiteIdComboBox.EndUpdate();
		// Set after the items are loaded, so the box shows the licensed site id whether or not it
		// is one of the items.
		SiteIdComboBox.Text = productId;
		// Setting SelectedIndex above raises SelectedIndexChanged, which may already have restored
		// a saved password. A non-empty password box therefore means one was saved.
		if (PasswordTextBox.TextLength > 0)
		{
			SiteSavePasswordCheckBox.Checked = true;
		}
		if (UserIdTextBox.TextLength == 0)
		{
			UserIdTextBox.Select();
		}
		else
		{
			PasswordTextBox.Select();
		}
		ResetPasswordLinkLabel.Visible = flag;
		// Keeping the login is offered only for a real site id.
		KeepLoginCheckBox.Enabled = !IsNullOrEmptyOrPersonalSiteId(productId);
		if (Startup.IsCustomProductName)
		{
			Text = (string)LocalizedMessage.CreateMessage(1008, "{0} ログイン", Startup.ProductName);
		}
		else if (flag)
		{
			Text = (string)LocalizedMessage.CreateMessage(1009, "{0} AW-IDグイン", Startup.ProductCaption);
			label1.Text = "AW-ID(&U)";
		}
		else
		{
			Text = (string)LocalizedMessage.CreateMessage(1010, "{0} サイトログイン", Startup.ProductCaption);
			label1.Text = (string)LocalizedMessage.CreateMessage(1011, "ユーザ名(&U)");
		}
	}

	private void LoginForm_KeyDown(object sender, KeyEventArgs e)
	{
		if (e.KeyCode == Keys.Return)
		{
			// Enter works like Tab and Shift+Enter like Shift+Tab, wrapping at both ends.
			bool forward = e.Modifiers != Keys.Shift;
			SelectNextControl(ActiveControl, forward, tabStopOnly: true, nested: true, wrap: true);
			e.Handled = true;
		}
	}

	private void LoginForm_KeyPress(object sender, KeyPressEventArgs e)
	{
		// Stops the Enter and Escape characters from being handled any further.
		if (e.KeyChar == '\r' || e.KeyChar == '\u001b')
		{
			e.Handled = true;
		}
	}

	private void LoginButton_Click(object sender, EventArgs e)
	{
		if (UserIdTextBox.TextLength == 0)
		{
			Startup.ShowWarning(LocalizedMessage.CreateMessage(8001, "ユーザ名を入力してください。"), this);
			UserIdTextBox.Select();
			return;
		}
		string text = PasswordTextBox.Text;
		if (text.Length == 0)
		{
			Startup.ShowWarning(LocalizedMessage.CreateMessage(8002, "パスワードを入力してください。"), this);
			PasswordTextBox.Select();
			return;
		}
		string text2 = SiteIdComboBox.Text;
		string text3 = UserIdTextBox.Text;
		// Empty, the placeholder and Personal all log in as Personal.
		if (IsNullOrEmptyOrPersonalSiteId(text2))
		{
			text2 = "Personal";
		}
		// Passwords under three characters, or equal to the user id, are refused before any
		// attempt is counted, and the reset page opens.
		if (text.Length < 3)
		{
			Startup.ShowWarning(LocalizedMessage.CreateMessage(8003, "セキュリティ強化のため、短いパスワードではログインできません。\n次に表示されるページでサイトアカウントのパスワードを変更して下さい。"), this);
			PasswordTextBox.Select();
			Process.Start(PasswordResetUrl);
		}
		else if (text3 == text)
		{
			Startup.ShowWarning(LocalizedMessage.CreateMessage(8009, "セキュリティ強化のため、ユーザIDとパスワードが同一のアカウントにはログインできません。\n次に表示されるページでサイトアカウントのパスワードを変更して下さい。"), this);
			PasswordTextBox.Select();
			Process.Start(PasswordResetUrl);
		}
		else
		{
			// Disabled during the blocking call. Every exception is caught below, so the button
			// and cursor are always restored afterwards.
			LoginButton.Enabled = false;
			Cursor = Cursors.WaitCursor;
			loginFailureCount++;
			try
			{
				if (SiteContext.Login(text2, text3, text))
				{
					base.DialogResult = DialogResult.OK;
					if (!SiteSavePasswordCheckBox.Checked)
					{
						// A null password goes to SetEncryptedValue below when remembering it is
						// unchecked.
						text = null;
					}
					// Rebuilds SiteList only when the box is editable. Real site ids are
					// uppercased, duplicates are dropped, the id just used is added and the list
					// is sorted. For example, items {placeholder, abc, ABC} with login site xyz
					// give {ABC, xyz}.
					if (SiteIdComboBox.Enabled)
					{
						List<string> list = new List<string>();
						for (int i = 0; i < SiteIdComboBox.Items.Count; i++)
						{
							string text4 = (string)SiteIdComboBox.Items[i];
							if (!IsNullOrEmptyOrPersonalSiteId(text4))
							{
								text4 = text4.ToUpper();
								if (!list.Contains(text4))
								{
									list.Add(text4);
								}
							}
						}
						if (!IsNullOrEmptyOrPersonalSiteId(text2) && !list.Contains(text2))
						{
							list.Add(text2);
						}
						list.Sort();
						SettingManager.SetStringList("SiteList", list.ToArray());
					}
					string text5;
					// Suffix for the settings keys: Personal in AwId mode, otherwise the
					// uppercased site id. For example, site abc writes UserId.ABC.
					if (Startup.LicenseMode == AccountMode.AwId)
					{
						text5 = "Personal";
					}
					else
					{
						text5 = text2.ToUpper();
					}
					SettingManager.SetValue("UserId." + text5, text3);
					// The second argument is user@suffix. SelectedIndexChanged reads the value
					// back with the same pair, so changing how either part is built stops saved
					// passwords from being restored.
					SettingManager.SetEncryptedValue("AuthString." + text5, text3 + "@" + text5, text);
					SettingManager.SetValue("MenuProfile." + text5, SiteContext.session.phone);
					// ログインを保持するなら、次の起動ではこのセッションでログインする(Startup.AuthenticateUser)
					SettingManager.SetValue("LastSessionId", !IsNullOrEmptyOrPersonalSiteId(text2) && KeepLoginCheckBox.Checked ? SiteContext.session.company : "");
					SettingManager.Save();
					// Mirrors the LastSessionId rule: marked logged in only for a real site with
					// keep-login checked.
					SiteContext.session.isLoggedIn = !IsNullOrEmptyOrPersonalSiteId(text2) && KeepLoginCheckBox.Checked;
					// Each failure in this block shows a warning and resets DialogResult to None,
					// so the dialog stays open even though the server login succeeded.
					if (Startup.LicenseMode == AccountMode.AwId)
					{
						LicenseManager license = Startup.LicenseService;
						license.SiteId = text2;
						if (!license.RequestLicense("Modeler"))
						{
							Startup.ShowWarning((LocalizedMessage)license.LastMessage, this);
							base.DialogResult = DialogResult.None;
						}
						else if (license.Status == LicenseStatus.Expired)
						{
							if (IsNullOrEmptyOrPersonalSiteId(text2))
							{
								Startup.ShowWarning((LocalizedMessage)"AW-IDが失効しています。", this);
							}
							else
							{
								Startup.ShowWarning((LocalizedMessage)("「" + text2 + "」のサイトライセンスが失効しています。" + license.ExpiryDate.ToShortDateString()), this);
							}
							base.DialogResult = DialogResult.None;
						}
						else
						{
							// InitLicense recomputes LoginUserLevel. CONTEXER_PC_ERROR means this
							// license cannot start the product.
							MainForm.InitLicense();
							if (MainForm.LoginUserLevel == ContextKind.CONTEXER_PC_ERROR)
							{
								Startup.ShowWarning((LocalizedMessage)("このサイトIDまたはAW-IDでは、" + Startup.ProductName + "が起動できません。ライセンスが適切か確認してください。"), this);
								base.DialogResult = DialogResult.None;
							}
						}
					}
				}
				else
				{
					Startup.ShowWarning(LocalizedMessage.CreateMessage(8004, "ログインできませんでした。\nユーザ名とパスワードを確認してください。"), this);
					// Rejection on exactly the third counted attempt closes the dialog with Abort.
					if (loginFailureCount == 3)
					{
						base.DialogResult = DialogResult.Abort;
					}
					UserIdTextBox.Select();
				}
			}
			catch (WebRequestException ex2)
			{
				// When the request fails, the credentials are checked by VerifyCredentials with
				// the device name, and a match closes the dialog with OK.
				if (SiteContext.VerifyCredentials(text2, text3, text, MainForm.DeviceName))
				{
					base.DialogResult = DialogResult.OK;
				}
				else
				{
					Startup.ShowWarning(LocalizedMessage.CreateMessage("ログインできませんでした。\n最後にログインした際のユーザ名とパスワードを入力してください。\n\n詳細:" + ex2.Message), this);
					UserIdTextBox.Select();
				}
			}
			catch (LoginException ex)
			{
				Startup.ShowWarning(LocalizedMessage.CreateMessage("ログインできませんでした。\nユーザ名とパスワードを確認してください。\n原因:" + ex.Message), this);
				UserIdTextBox.Select();
			}
			catch (Exception exception)
			{
				// Any other error is reported under code CTG-66X and ends the dialog with Abort.
				Startup.ShowError("CTG-66X", Text, exception, "インターネット接続されていないか、サーバが利用できない、または、セキュリティソフトが通信を遮断している可能性があります。", null);
				base.DialogResult = DialogResult.Abort;
			}
			Cursor = Cursors.Default;
			LoginButton.Enabled = true;
		}
	}

	/// <summary>
	/// True for null, empty, the placeholder or Personal. The comparisons are case-sensitive, so
	/// "personal" counts as a real site id.
	/// </summary>
	private static bool IsNullOrEmptyOrPersonalSiteId(string siteId)
	{
		return string.IsNullOrEmpty(siteId) || siteId == "(なし)" || siteId == "Personal";
	}

	private void SiteIdComboBox_KeyPress(object sender, KeyPressEventArgs e)
	{
		// Enter moves focus from site to user name to password.
		if (e.KeyChar == '\r')
		{
			e.Handled = true;
			UserIdTextBox.Focus();
		}
	}

	private void UserIdTextBox_KeyPress(object sender, KeyPressEventArgs e)
	{
		if (e.KeyChar == '\r')
		{
			e.Handled = true;
			PasswordTextBox.Focus();
		}
	}

	private void PasswordTextBox_KeyPress(object sender, KeyPressEventArgs e)
	{
		if (e.KeyChar == '\r')
		{
			e.Handled = true;
			LoginButton.Focus();
			// Clicks login automatically only when a user name is present. LoginButton_Click still
			// checks both fields.
			if (UserIdTextBox.TextLength > 0)
			{
				LoginButton.PerformClick();
			}
		}
	}

	private void PasswordTextBox_Enter(object sender, EventArgs e)
	{
		// Selecting all lets typing replace a restored password.
		PasswordTextBox.SelectAll();
	}

	private void SiteIdComboBox_Leave(object sender, EventArgs e)
	{
		// Outside AwId mode, reloads the user name from UserId.<text as typed>, falling back to
		// the session display name.
		if (Startup.LicenseMode != AccountMode.AwId)
		{
			string text = SiteIdComboBox.Text;
			string valueString = SettingManager.GetValue("UserId." + text, SiteContext.session.displayName);
			UserIdTextBox.Text = valueString;
		}
	}

	/// <summary>
	/// Fills in the user name and saved password for the chosen site. It also runs when
	/// InitLoginWindow sets SelectedIndex.
	/// </summary>
	private void SiteIdComboBox_SelectedIndexChanged(object sender, EventArgs e)
	{
		string progId;
		if (Startup.LicenseMode == AccountMode.AwId)
		{
			progId = "Personal";
		}
		else
		{
			progId = SiteIdComboBox.Text;
		}
		string valueString = SettingManager.GetValue("UserId." + progId, SiteContext.session.displayName);
		UserIdTextBox.Text = valueString;
		// Decrypted with the same user@site pair used when saving. Null means nothing was saved,
		// and the password box keeps its current text.
		string stringEncoded = SettingManager.GetEncryptedValue("AuthString." + progId, valueString + "@" + progId, null);
		if (stringEncoded != null)
		{
			PasswordTextBox.Text = stringEncoded;
			SiteSavePasswordCheckBox.Checked = true;
		}
		KeepLoginCheckBox.Enabled = !IsNullOrEmptyOrPersonalSiteId(SiteIdComboBox.Text);
	}

	private void ProxyButton_Click(object sender, EventArgs e)
	{
		PreferenceForm.ShowConnectionSettings();
	}

	/// <summary>
	/// Opens the license dialog. Unless it is cancelled, settings are saved and the window is
	/// rebuilt, since the license mode may have changed.
	/// </summary>
	private void ButtonProxy_Click(object sender, EventArgs e)
	{
		LicenseForm licenseForm = new LicenseForm();
		licenseForm.SetLicenseInfo(Startup.LicenseService);
		if (licenseForm.ShowDialog() != DialogResult.Cancel)
		{
			SettingManager.Save();
			InitLoginWindow();
		}
	}

	private void ComboBoxSiteId_KeyUp(object sender, KeyEventArgs e)
	{
		if (e.KeyData != Keys.Delete)
		{
			return;
		}
		string text = SiteIdComboBox.Text;
		// Acts only when an item is selected and the caret is at the end of the text. It then
		// removes that item and its UserId, AuthString and MenuProfile entries, keyed by the text
		// as shown.
		if (SiteIdComboBox.SelectedIndex != -1 && SiteIdComboBox.SelectionStart == text.Length)
		{
			if (Startup.AskYesNo((LocalizedMessage)(text + "の認証情報を削除します。\nよろしいですか?"), Text, "削除"))
			{
				SiteIdComboBox.Items.RemoveAt(SiteIdComboBox.SelectedIndex);
				SettingManager.RemoveItem("UserId." + text);
				SettingManager.RemoveItem("AuthString." + text);
				SettingManager.RemoveItem("MenuProfile." + text);
				SettingManager.Save();
			}
			e.Handled = true;
		}
	}

	internal void ShowInfoMessage(Dictionary<string, string> annonce)
	{
		// Whenever message is non-empty, the url and type keys must also be present, because the
		// indexer throws KeyNotFoundException without them. The type alert turns the link red.
		annonce.TryGetValue("message", out var value);
		if (!string.IsNullOrEmpty(value))
		{
			InfoLinkLabel.Text = value;
			InfoLinkLabel.Links.Add(0, InfoLinkLabel.Text.Length, annonce["url"]);
			if (annonce["type"] == "alert")
			{
				InfoLinkLabel.LinkColor = Color.Red;
			}
			InfoLinkLabel.Visible = true;
		}
	}

	private void ResetPasswordLinkLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
	{
		if (Startup.LicenseMode == AccountMode.AwId)
		{
			// AwId accounts get a web page. Site accounts are told to ask their administrator
			// instead.
			Process.Start("https://secure.vendor-site.example/personal/forget");
		}
		else
		{
			Startup.ShowInformation((LocalizedMessage)"サイトアカウントのパスワードを失念された場合は、コンテキサーのご担当者様へ、管理ページでのパスワードの再設定を依頼してください。", "パスワード再発行の方法");
		}
	}

	private void InfoLinkLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
	{
		string text = (string)e.Link.LinkData;
		// Opens the link only if it is an absolute http or https URI. Anything else is ignored.
		if (!string.IsNullOrEmpty(text) && Uri.TryCreate(text, UriKind.Absolute, out var uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
		{
			Process.Start(uri.AbsoluteUri);
		}
	}

	private void LoginForm_HelpButtonClicked(object sender, CancelEventArgs e)
	{
		Startup.OpenManualPage("LoginForm");
		// Cancelling stops WinForms from entering its help-cursor mode after the manual page
		// opens.
		e.Cancel = true;
	}

	protected override void Dispose(bool disposing)
	{
		if (disposing && components != null)
		{
			components.Dispose();
		}
		base.Dispose(disposing);
	}

	/// <summary>
	/// Creates the controls, loads layout and text from the form's resources and wires the handlers
	/// above. CloseButton closes the dialog with Cancel through its DialogResult property.
	/// </summary>
	private void InitializeComponent()
	{
		System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LoginForm));
		UserIdTextBox = new System.Windows.Forms.TextBox();
		PasswordTextBox = new System.Windows.Forms.TextBox();
		label1 = new System.Windows.Forms.Label();
		label2 = new System.Windows.Forms.Label();
		label3 = new System.Windows.Forms.Label();
		SiteIdComboBox = new System.Windows.Forms.ComboBox();
		SiteSavePasswordCheckBox = new System.Windows.Forms.CheckBox();
		ResetPasswordLinkLabel = new System.Windows.Forms.LinkLabel();
		InfoLinkLabel = new System.Windows.Forms.LinkLabel();
		ribbonMenuButton1 = new TalroRix.Contexer.RibbonMenuButton();
		ProxyButton = new TalroRix.Contexer.RibbonMenuButton();
		LoginButton = new TalroRix.Contexer.RibbonMenuButton();
		CloseButton = new TalroRix.Contexer.RibbonMenuButton();
		KeepLoginCheckBox = new System.Windows.Forms.CheckBox();
		SuspendLayout();
		resources.ApplyResources(UserIdTextBox, "UserIdTextBox");
		UserIdTextBox.Name = "UserIdTextBox";
		UserIdTextBox.KeyPress += new System.Windows.Forms.KeyPressEventHandler(UserIdTextBox_KeyPress);
		resources.ApplyResources(PasswordTextBox, "PasswordTextBox");
		PasswordTextBox.Name = "PasswordTextBox";
		PasswordTextBox.UseSystemPasswordChar = true;
		PasswordTextBox.Enter += new System.EventHandler(PasswordTextBox_Enter);
		PasswordTextBox.KeyPress += new System.Windows.Forms.KeyPressEventHandler(PasswordTextBox_KeyPress);
		resources.ApplyResources(label1, "label1");
		label1.Name = "label1";
		resources.ApplyResources(label2, "label2");
		label2.Name = "label2";
		resources.ApplyResources(label3, "label3");
		label3.Name = "label3";
		resources.ApplyResources(SiteIdComboBox, "SiteIdComboBox");
		SiteIdComboBox.FormattingEnabled = true;
		SiteIdComboBox.Name = "SiteIdComboBox";
		SiteIdComboBox.SelectedIndexChanged += new System.EventHandler(SiteIdComboBox_SelectedIndexChanged);
		SiteIdComboBox.KeyPress += new System.Windows.Forms.KeyPressEventHandler(SiteIdComboBox_KeyPress);
		SiteIdComboBox.KeyUp += new System.Windows.Forms.KeyEventHandler(ComboBoxSiteId_KeyUp);
		SiteIdComboBox.Leave += new System.EventHandler(SiteIdComboBox_Leave);
		resources.ApplyResources(SiteSavePasswordCheckBox, "SiteSavePasswordCheckBox");
		SiteSavePasswordCheckBox.Name = "SiteSavePasswordCheckBox";
		SiteSavePasswordCheckBox.UseVisualStyleBackColor = true;
		resources.ApplyResources(ResetPasswordLinkLabel, "ResetPasswordLinkLabel");
		ResetPasswordLinkLabel.Name = "ResetPasswordLinkLabel";
		ResetPasswordLinkLabel.TabStop = true;
		ResetPasswordLinkLabel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(ResetPasswordLinkLabel_LinkClicked);
		InfoLinkLabel.BackColor = System.Drawing.Color.FromArgb(192, 255, 255);
		InfoLinkLabel.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
		resources.ApplyResources(InfoLinkLabel, "InfoLinkLabel");
		InfoLinkLabel.Name = "InfoLinkLabel";
		InfoLinkLabel.TabStop = true;
		InfoLinkLabel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(InfoLinkLabel_LinkClicked);
		resources.ApplyResources(ribbonMenuButton1, "ribbonMenuButton1");
		ribbonMenuButton1.Arrow = TalroRix.Contexer.RibbonMenuButton.RibbonButtonArrows.None;
		ribbonMenuButton1.BackColor = System.Drawing.Color.Transparent;
		ribbonMenuButton1.ColorBase = System.Drawing.Color.FromArgb(186, 209, 240);
		ribbonMenuButton1.ColorBaseStroke = System.Drawing.Color.FromArgb(152, 187, 213);
		ribbonMenuButton1.ColorOn = System.Drawing.Color.FromArgb(255, 214, 78);
		ribbonMenuButton1.ColorOnStroke = System.Drawing.Color.FromArgb(196, 177, 118);
		ribbonMenuButton1.ColorPress = System.Drawing.Color.FromArgb(255, 128, 0);
		ribbonMenuButton1.ColorPressStroke = System.Drawing.Color.FromArgb(128, 64, 0);
		ribbonMenuButton1.FadingSpeed = 20;
		ribbonMenuButton1.FlatAppearance.BorderSize = 0;
		ribbonMenuButton1.ForeColor = System.Drawing.Color.DarkBlue;
		ribbonMenuButton1.GroupPos = TalroRix.Contexer.RibbonMenuButton.GroupPositions.None;
		ribbonMenuButton1.ImageLocation = TalroRix.Contexer.RibbonMenuButton.ImageLocations.None;
		ribbonMenuButton1.ImageOffset = 4;
		ribbonMenuButton1.IsPressed = false;
		ribbonMenuButton1.KeepPress = false;
		ribbonMenuButton1.MaxImageSize = new System.Drawing.Size(0, 0);
		ribbonMenuButton1.MenuPos = new System.Drawing.Point(0, 0);
		ribbonMenuButton1.Name = "ribbonMenuButton1";
		ribbonMenuButton1.Radius = 6;
		ribbonMenuButton1.ShowBase = TalroRix.Contexer.RibbonMenuButton.ShowBases.Yes;
		ribbonMenuButton1.SplitButton = TalroRix.Contexer.RibbonMenuButton.SplitButtons.No;
		ribbonMenuButton1.SplitDistance = 0;
		ribbonMenuButton1.Title = "";
		ribbonMenuButton1.UseVisualStyleBackColor = true;
		ribbonMenuButton1.Click += new System.EventHandler(ButtonProxy_Click);
		resources.ApplyResources(ProxyButton, "ProxyButton");
		ProxyButton.Arrow = TalroRix.Contexer.RibbonMenuButton.RibbonButtonArrows.None;
		ProxyButton.BackColor = System.Drawing.Color.Transparent;
		ProxyButton.ColorBase = System.Drawing.Color.FromArgb(186, 209, 240);
		ProxyButton.ColorBaseStroke = System.Drawing.Color.FromArgb(152, 187, 213);
		ProxyButton.ColorOn = System.Drawing.Color.FromArgb(255, 214, 78);
		ProxyButton.ColorOnStroke = System.Drawing.Color.FromArgb(196, 177, 118);
		ProxyButton.ColorPress = System.Drawing.Color.FromArgb(255, 128, 0);
		ProxyButton.ColorPressStroke = System.Drawing.Color.FromArgb(128, 64, 0);
		ProxyButton.FadingSpeed = 20;
		ProxyButton.FlatAppearance.BorderSize = 0;
		ProxyButton.ForeColor = System.Drawing.Color.DarkBlue;
		ProxyButton.GroupPos = TalroRix.Contexer.RibbonMenuButton.GroupPositions.None;
		ProxyButton.ImageLocation = TalroRix.Contexer.RibbonMenuButton.ImageLocations.None;
		ProxyButton.ImageOffset = 4;
		ProxyButton.IsPressed = false;
		ProxyButton.KeepPress = false;
		ProxyButton.MaxImageSize = new System.Drawing.Size(0, 0);
		ProxyButton.MenuPos = new System.Drawing.Point(0, 0);
		ProxyButton.Name = "ProxyButton";
		ProxyButton.Radius = 6;
		ProxyButton.ShowBase = TalroRix.Contexer.RibbonMenuButton.ShowBases.Yes;
		ProxyButton.SplitButton = TalroRix.Contexer.RibbonMenuButton.SplitButtons.No;
		ProxyButton.SplitDistance = 0;
		ProxyButton.Title = "";
		ProxyButton.UseVisualStyleBackColor = true;
		ProxyButton.Click += new System.EventHandler(ProxyButton_Click);
		resources.ApplyResources(LoginButton, "LoginButton");
		LoginButton.Arrow = TalroRix.Contexer.RibbonMenuButton.RibbonButtonArrows.None;
		LoginButton.BackColor = System.Drawing.Color.Transparent;
		LoginButton.ColorBase = System.Drawing.Color.FromArgb(186, 209, 240);
		LoginButton.ColorBaseStroke = System.Drawing.Color.FromArgb(152, 187, 213);
		LoginButton.ColorOn = System.Drawing.Color.FromArgb(255, 214, 78);
		LoginButton.ColorOnStroke = System.Drawing.Color.FromArgb(196, 177, 118);
		LoginButton.ColorPress = System.Drawing.Color.FromArgb(255, 128, 0);
		LoginButton.ColorPressStroke = System.Drawing.Color.FromArgb(128, 64, 0);
		LoginButton.FadingSpeed = 20;
		LoginButton.FlatAppearance.BorderSize = 0;
		LoginButton.ForeColor = System.Drawing.Color.DarkBlue;
		LoginButton.GroupPos = TalroRix.Contexer.RibbonMenuButton.GroupPositions.None;
		LoginButton.ImageLocation = TalroRix.Contexer.RibbonMenuButton.ImageLocations.None;
		LoginButton.ImageOffset = 4;
		LoginButton.IsPressed = false;
		LoginButton.KeepPress = false;
		LoginButton.MaxImageSize = new System.Drawing.Size(100, 100);
		LoginButton.MenuPos = new System.Drawing.Point(0, 0);
		LoginButton.Name = "LoginButton";
		LoginButton.Radius = 6;
		LoginButton.ShowBase = TalroRix.Contexer.RibbonMenuButton.ShowBases.Yes;
		LoginButton.SplitButton = TalroRix.Contexer.RibbonMenuButton.SplitButtons.No;
		LoginButton.SplitDistance = 30;
		LoginButton.Title = "";
		LoginButton.UseVisualStyleBackColor = true;
		LoginButton.Click += new System.EventHandler(LoginButton_Click);
		resources.ApplyResources(CloseButton, "CloseButton");
		CloseButton.Arrow = TalroRix.Contexer.RibbonMenuButton.RibbonButtonArrows.None;
		CloseButton.BackColor = System.Drawing.Color.Transparent;
		CloseButton.ColorBase = System.Drawing.Color.FromArgb(186, 209, 240);
		CloseButton.ColorBaseStroke = System.Drawing.Color.FromArgb(152, 187, 213);
		CloseButton.ColorOn = System.Drawing.Color.FromArgb(255, 214, 78);
		CloseButton.ColorOnStroke = System.Drawing.Color.FromArgb(196, 177, 118);
		CloseButton.ColorPress = System.Drawing.Color.FromArgb(255, 128, 0);
		CloseButton.ColorPressStroke = System.Drawing.Color.FromArgb(128, 64, 0);
		CloseButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
		CloseButton.FadingSpeed = 20;
		CloseButton.FlatAppearance.BorderSize = 0;
		CloseButton.ForeColor = System.Drawing.Color.DarkBlue;
		CloseButton.GroupPos = TalroRix.Contexer.RibbonMenuButton.GroupPositions.None;
		CloseButton.ImageLocation = TalroRix.Contexer.RibbonMenuButton.ImageLocations.None;
		CloseButton.ImageOffset = 4;
		CloseButton.IsPressed = false;
		CloseButton.KeepPress = false;
		CloseButton.MaxImageSize = new System.Drawing.Size(0, 0);
		CloseButton.MenuPos = new System.Drawing.Point(0, 0);
		CloseButton.Name = "CloseButton";
		CloseButton.Radius = 6;
		CloseButton.ShowBase = TalroRix.Contexer.RibbonMenuButton.ShowBases.Yes;
		CloseButton.SplitButton = TalroRix.Contexer.RibbonMenuButton.SplitButtons.No;
		CloseButton.SplitDistance = 0;
		CloseButton.Title = "";
		CloseButton.UseVisualStyleBackColor = true;
		resources.ApplyResources(KeepLoginCheckBox, "KeepLoginCheckBox");
		KeepLoginCheckBox.Name = "KeepLoginCheckBox";
		KeepLoginCheckBox.UseVisualStyleBackColor = true;
		resources.ApplyResources(this, "$this");
		base.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
		Controls.Add(KeepLoginCheckBox);
		Controls.Add(InfoLinkLabel);
		Controls.Add(ResetPasswordLinkLabel);
		Controls.Add(ribbonMenuButton1);
		Controls.Add(ProxyButton);
		Controls.Add(SiteSavePasswordCheckBox);
		Controls.Add(LoginButton);
		Controls.Add(CloseButton);
		Controls.Add(label3);
		Controls.Add(UserIdTextBox);
		Controls.Add(label2);
		Controls.Add(PasswordTextBox);
		Controls.Add(label1);
		Controls.Add(SiteIdComboBox);
		base.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
		base.HelpButton = true;
		base.MaximizeBox = false;
		base.MinimizeBox = false;
		Name = "LoginForm";
		base.HelpButtonClicked += new System.ComponentModel.CancelEventHandler(LoginForm_HelpButtonClicked);
		Load += new System.EventHandler(LoginForm_Load);
		KeyDown += new System.Windows.Forms.KeyEventHandler(LoginForm_KeyDown);
		KeyPress += new System.Windows.Forms.KeyPressEventHandler(LoginForm_KeyPress);
		ResumeLayout(false);
		PerformLayout();
	}
}
