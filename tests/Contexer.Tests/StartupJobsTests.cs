/*
 * Tests startup arguments, site sign-in, licences, updates and product info against two StubServer
 * instances. The constructor writes a temporary ini whose LoginUri and LicenseUri point at those
 * servers and loads it. Dispose logs out and restores the saved ini path, site URL, licence server
 * URL and licence file path. UI flows run through UiRun.Run with a handler that returns true for
 * each form it dealt with; the tests read the messages of other windows from the list it returns.
 * Private Startup and SiteContext members are reached by reflection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using Xunit;

namespace TalroRix.Contexer.Tests
{
	/// <summary>
	/// 起動とコマンドライン、ライセンス、アップデート、製品情報と、サイトサーバー・ライセンスサーバーに
	/// 対するプログラムの通信。サーバーは stubs/ の代替サーバーで、プログラムは ini(LoginUri・LicenseUri)で
	/// それらを指します。
	/// </summary>
	public class StartupJobsTests : IDisposable
	{
		/// <summary>
		/// Site stub; its Folder also holds the temporary licence files and saved apps the tests
		/// write.
		/// </summary>
		private readonly StubServer site;
		private readonly StubServer license;
		private readonly string iniPath;
		private readonly string oldIniPath;
		private readonly string oldSiteUrl;
		private readonly string oldLicenseUrl;
		private readonly string oldLicenseFile;
		/// <summary>StartAsMain で、MainForm をテストが閉じたとき true</summary>
		private bool closedByTest;

		public StartupJobsTests()
		{
			// Seeds one user (site S1, user taro, password secret1, group sales), two groups in
			// order, and an add-in folder Sample holding Sample.txt.
			site = new StubServer("SiteServer", folder =>
			{
				File.WriteAllText(Path.Combine(folder, "users.txt"), "S1\ttaro\tsecret1\tsales\n", new UTF8Encoding(false));
				File.WriteAllText(Path.Combine(folder, "groups.txt"), "sales\nadmin\n", new UTF8Encoding(false));
				Directory.CreateDirectory(Path.Combine(folder, "addins", "Sample"));
				File.WriteAllText(Path.Combine(folder, "addins", "Sample", "Sample.txt"), "sample add-in file");
			});
			license = new StubServer("LicenseServer", withFolder: false);
			// These saved globals are put back in Dispose, since the constructor and the tests
			// change them for the whole process.
			oldIniPath = IniSettings.IniFilePath;
			oldSiteUrl = SiteContext.SiteServerUrl;
			// ServerUrl is read only when a licence server is configured; otherwise null is
			// restored.
			oldLicenseUrl = LicenseManager.IsServerConfigured ? LicenseManager.ServerUrl : null;
			oldLicenseFile = Startup.LicenseService.LicenseFilePath;
			// プログラム自身の設定(ini の LoginUri・LicenseUri)で代替サーバーを指す
			iniPath = Path.Combine(site.Folder, "..", "ctx-ini-" + Guid.NewGuid().ToString("N") + ".ini");
			File.WriteAllText(iniPath, "<IniFile>\n  <LoginUri value=\"" + site.Url + "\"/>\n  <LicenseUri value=\"" + license.Url + "\"/>\n</IniFile>\n");
			IniSettings.IniFilePath = iniPath;
			IniSettings.LoadIniFile();
		}

		public void Dispose()
		{
			// A failing Logout is ignored so the restores below still run.
			try
			{
				SiteContext.Logout();
			}
			catch (Exception)
			{
			}
			IniSettings.IniFilePath = oldIniPath;
			// Falls back to SiteUrlDefault when no site URL was set before.
			SiteContext.SiteServerUrl = oldSiteUrl ?? SiteContext.SiteUrlDefault;
			LicenseManager.ServerUrl = oldLicenseUrl;
			Startup.LicenseService.LicenseFilePath = oldLicenseFile;
			File.Delete(iniPath);
			site.Dispose();
			license.Dispose();
		}

		/// <summary>
		/// Looks up a static Startup method by name, public or not, and invokes it. It rethrows the
		/// inner exception so the test sees the method's own exception rather than
		/// TargetInvocationException.
		/// </summary>
		private static object CallStartup(string name, params object[] args)
		{
			MethodInfo method = typeof(Startup).GetMethod(name, BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public);
			try
			{
				return method.Invoke(null, args);
			}
			catch (TargetInvocationException ex)
			{
				throw ex.InnerException;
			}
		}

		private static bool ClickYes(Form form, List<string> asked)
		{
			// Mono のメッセージボックスのボタンは DialogResult を持たず、文字で見分ける
			Button yes = UiRun.AllControls(form).OfType<Button>().FirstOrDefault(b => b.Text.Replace("&", "") == "Yes" || b.Text.StartsWith("はい"));
			// False tells the UiRun handler this form was not handled.
			if (yes == null)
				return false;
			asked.Add(UiRun.Describe(form));
			yes.PerformClick();
			return true;
		}

		// ---- サイトサーバー: ログイン ----

		/// <summary>
		/// LoginForm: 空のユーザ名、違うパスワードにはプログラムのメッセージが出て画面が残り、正しい入力でサインインして
		/// サーバーの user 要素(サイトID、ユーザID、グループ、セッションID)が SiteContext.session に入ります。
		/// 「ログインを保持」したときは、次の起動(Startup.AuthenticateUser)で保存したセッションIDでログインし、
		/// ログイン画面を出しません(続くライセンス確認は代替サーバーが拒否します)。
		/// </summary>
		[Fact]
		public void LoginFormSignsInAndAKeptSignInIsReusedAtTheNextStart()
		{
			// The licence file gives LoginForm and the later licence check the site ID S1.
			string licenseFile = Path.Combine(site.Folder, "license.txt");
			File.WriteAllText(licenseFile, "siteid=S1\n");
			Startup.LicenseService.LicenseFilePath = licenseFile;
			Startup.LicenseService.LoadLicenseFile();
			DialogResult result = DialogResult.None;
			var steps = new List<string>();
			List<string> dialogs = UiRun.Run(() =>
			{
				using (var form = new LoginForm())
				{
					result = form.ShowDialog();
				}
			}, open =>
			{
				if (!(open is LoginForm))
					return false;
				UiRun.AssertLaidOut(open, "label1", "label2", "label3", "SiteSavePasswordCheckBox", "KeepLoginCheckBox", "ribbonMenuButton1", "ProxyButton", "LoginButton", "CloseButton");
				var siteBox = UiRun.Find<ComboBox>(open, "SiteIdComboBox");
				var user = UiRun.Find<TextBox>(open, "UserIdTextBox");
				var password = UiRun.Find<TextBox>(open, "PasswordTextBox");
				var login = UiRun.Find<Button>(open, "LoginButton");
				siteBox.Text = "S1";
				user.Text = "";
				password.Text = "secret1";
				login.PerformClick();
				// Records whether the form stays open after each bad attempt. Both are expected to
				// stay open, each with its own message dialog.
				steps.Add("empty:" + open.Visible);
				user.Text = "taro";
				password.Text = "wrong-password";
				login.PerformClick();
				steps.Add("wrong:" + open.Visible);
				password.Text = "secret1";
				UiRun.Find<CheckBox>(open, "KeepLoginCheckBox").Checked = true;
				login.PerformClick();
				return true;
			});

			Assert.Equal(new[] { "empty:True", "wrong:True" }, steps);
			Assert.Equal(2, dialogs.Count);
			Assert.Contains("ユーザ名を入力してください。", dialogs[0]);
			Assert.Contains("ログインできませんでした。", dialogs[1]);
			Assert.Equal(DialogResult.OK, result);
			Assert.Equal("S1", SiteContext.SiteId);
			Assert.Equal("taro", SiteContext.session.displayName);
			Assert.Equal("sales", SiteContext.session.userName);
			// The test treats session.company as the session ID and compares it after the
			// simulated restart.
			string sessionId = SiteContext.session.company;
			Assert.False(string.IsNullOrEmpty(sessionId));

			// 次の起動: ログイン状態と Cookie はない
			typeof(SiteContext).GetField("loggedIn", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, false);
			foreach (System.Net.Cookie cookie in Startup.Cookies.GetCookies(new Uri(site.Url)))
				cookie.Expired = true;
			SiteContext.session.displayName = null;
			bool started = true;
			var shown = new List<string>();
			UiRun.Run(() =>
			{
				// Empty arguments mean no /user switch. Only LicenseForm may appear, and
				// cancelling it makes AuthenticateUser return false.
				started = (bool)CallStartup("AuthenticateUser", (object)new string[0]);
			}, open =>
			{
				if (!(open is LoginForm) && !(open is LicenseForm))
					return false;
				shown.Add(open.GetType().Name);
				open.DialogResult = DialogResult.Cancel;
				return true;
			});

			Assert.Equal(new[] { "LicenseForm" }, shown);
			Assert.False(started);
			Assert.Equal("taro", SiteContext.session.displayName);
			Assert.Equal(sessionId, SiteContext.session.company);
		}

		/// <summary>
		/// 保存したセッションID(CTSID)でのログインのあとでセッションが切れると(サーバーが知らない CTSID)、サイトの要求は
		/// code 15 の応答になり、SiteContext は覚えた入力でログインし直して要求をやり直します(getgrouplist が
		/// groups.txt のグループを返す)。
		/// </summary>
		[Fact]
		public void AnExpiredSiteSessionIsSignedInAgainAndTheRequestRepeated()
		{
			// A normal sign-in first, to get a session ID to reuse.
			Assert.True(SiteContext.Login("S1", "taro", "secret1"));
			string firstSession = SiteContext.session.company;
			// 次の起動: ログイン状態と Cookie はなく、保存したセッションIDでログインする
			typeof(SiteContext).GetField("loggedIn", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, false);
			foreach (System.Net.Cookie cookie in Startup.Cookies.GetCookies(new Uri(site.Url)))
				cookie.Expired = true;
			Assert.True(SiteContext.LoginWithSessionId(firstSession));
			// サーバーがセッションを忘れる
			foreach (System.Net.Cookie cookie in Startup.Cookies.GetCookies(new Uri(site.Url)))
				cookie.Value = "expired-session";

			// The cookie now holds an unknown value, so this call must sign in again. The new
			// session ID differs, and the groups come back as "sales", "admin".
			string[] groups = SiteContext.GetGroupNames();

			Assert.Equal(new[] { "sales", "admin" }, groups);
			Assert.NotEqual(firstSession, SiteContext.session.company);
		}

		// ---- 起動時の認証(/user /password /siteid) ----

		/// <summary>
		/// /user /password: 短いパスワード、ユーザIDと同じパスワードはサーバーに送らずにプログラムのメッセージで断り、
		/// 正しいものはサイトにサインインして、続くライセンス確認(代替サーバーは拒否)で起動を止めます。
		/// </summary>
		[Fact]
		public void SilentSignInRefusesWeakPasswordsAndSignsInAGoodOneBeforeTheLicenceCheck()
		{
			// Holds one result per AuthenticateUser call, in call order.
			var results = new List<bool>();
			bool licenseFormShown = false;
			string licenseFile = Path.Combine(site.Folder, "license.txt");
			File.WriteAllText(licenseFile, "siteid=S1\n");
			Startup.LicenseService.LicenseFilePath = licenseFile;
			Startup.LicenseService.LoadLicenseFile();
			List<string> dialogs = UiRun.Run(() =>
			{
				// "ab" is refused as too short before anything is sent; this is dialogs[0].
				results.Add((bool)CallStartup("AuthenticateUser", (object)new[] { "/user", "taro", "/password", "ab", "/siteid", "S1" }));
				// A password equal to the user ID is refused; this is dialogs[1].
				results.Add((bool)CallStartup("AuthenticateUser", (object)new[] { "/user", "taro", "/password", "taro", "/siteid", "S1" }));
				// The valid password signs in, but the cancelled licence dialog still makes the
				// call return false.
				results.Add((bool)CallStartup("AuthenticateUser", (object)new[] { "/user", "taro", "/password", "secret1", "/siteid", "S1" }));
			}, open =>
			{
				if (!(open is LicenseForm))
					return false;
				licenseFormShown = true;
				open.DialogResult = DialogResult.Cancel;
				return true;
			});

			Assert.Equal(new[] { false, false, false }, results);
			Assert.Contains("短いパスワード", dialogs[0]);
			Assert.Contains("ユーザIDとパスワードが同一", dialogs[1]);
			// The name set by the third call shows the sign-in happened despite the false result.
			Assert.Equal("taro", SiteContext.session.displayName);
			Assert.True(licenseFormShown, "the licence dialog was not shown");
			Assert.NotEqual(LicenseStatus.Licensed, Startup.LicenseService.Status);
		}

		// ---- 起動時に開く業務アプリ、/command、/kiosk ----

		/// <summary>
		/// 業務アプリを(利用者と同じくプログラムの中で)作ってファイルに保存します。コマンド C1・C2 はメッセージ
		/// 「一つ目」「二つ目」を出します。
		/// </summary>
		private static string SaveApp(string folder, string name)
		{
			// Builds and serializes the app in its own AppHost session. The file is written under
			// the site folder.
			string path = Path.Combine(folder, name + ".ctp");
			AppHost.Result result = AppHost.Run((main, run) =>
			{
				var app = new Project(null);
				app.Name = name;
				Context customer = app.AddContext("顧客");
				customer.AddProperty("氏名", Model.DataTypes.String);
				Frame sheet = app.AddFrameUnique("一覧");
				customer.Frame = sheet;
				// Each command gets exactly one Message action, with its text as parameter 0.
				foreach (var pair in new[] { Tuple.Create("C1", "一つ目"), Tuple.Create("C2", "二つ目") })
				{
					UserCommand command = app.CreateUniqueCommand(pair.Item1);
					UserAction message = UserAction.Create(command, UserAction.ActionTypes.Message);
					message.SetParameter(0, pair.Item2);
					command.ActionList.Add(message);
				}
				new ProjectSerializer(app).SaveFile(path);
			});
			Assert.Empty(result.Dialogs);
			return path;
		}

		/// <summary>
		/// Startup.Main が認証の後にするとおり、引数(と ini の InitialProfile)から開く業務アプリを決めて MainForm を開き、
		/// 業務アプリが読み込まれたら(/command のときは MainForm が自分で閉じるまで待って)閉じます。
		/// </summary>
		private MainForm StartAsMain(string[] args, List<string> dialogs, bool closesItself = false)
		{
			// Reset on each call, so a value left by an earlier start is not read.
			closedByTest = false;
			MainForm mainWindow = null;
			var tryGetArgument = typeof(Startup).GetMethod("TryGetArgument", BindingFlags.Static | BindingFlags.NonPublic);
			var tryGetArguments = typeof(Startup).GetMethod("TryGetArguments", BindingFlags.Static | BindingFlags.NonPublic);
			dialogs.AddRange(UiRun.Run(() =>
			{
				Application.EnableVisualStyles();
				Startup.AppIcon = TalroRix.Contexer.Properties.Resources.AppIcon;
				MainForm.CurrentSession = null;
				// After Invoke, parameters[2] holds the values following /command. args[0] is
				// taken as the app path, as in "path /command C2 ない C1".
				var parameters = new object[] { args, "/command", null };
				if ((bool)tryGetArguments.Invoke(null, parameters))
				{
					MainForm.CurrentSession = new CommandLineContext(AppRuntime.FromPath(args[0]), (string[])parameters[2]);
				}
				else
				{
					// With /kiosk, the value after the switch is the app path, wrapped in a
					// ConfirmedContext.
					parameters = new object[] { args, "/kiosk", null };
					if ((bool)tryGetArgument.Invoke(null, parameters))
						MainForm.CurrentSession = new ConfirmedContext(AppRuntime.FromPath((string)parameters[2]));
					if (MainForm.CurrentSession == null)
					{
						// Otherwise the first argument that is not a switch is used, then
						// AppConstants.ExtraText, which the InitialProfile test clears afterwards.
						if (args.Length > 0 && !string.IsNullOrEmpty(args[0]) && !args[0].StartsWith("/"))
							MainForm.CurrentSession = AppRuntime.FromPath(args[0]);
						else if (!string.IsNullOrEmpty(AppConstants.ExtraText))
							MainForm.CurrentSession = AppRuntime.FromPath(AppConstants.ExtraText);
					}
				}
				// The closer timer below decides when this window closes.
				mainWindow = new MainForm();
				DateTime until = DateTime.Now.AddSeconds(30);
				var closer = new System.Windows.Forms.Timer { Interval = 200 };
				int quiet = 0;
				closer.Tick += (s, e) =>
				{
					// 業務アプリが読み込まれ、ほかの画面が開いていない状態が続いたら閉じる
					bool loaded = mainWindow.Project.Name != null && MainForm.CurrentSession == null
						&& !Application.OpenForms.Cast<Form>().Any(f => f != mainWindow && f.Visible);
					// Counts consecutive loaded ticks and resets on any other tick. Three ticks of
					// 200 ms mean about 0.6 s of a quiet, loaded window.
					quiet = loaded ? quiet + 1 : 0;
					// When closesItself is set, only the 30-second deadline closes the window, so
					// closedByTest stays false if the program closed itself.
					if ((!closesItself && quiet >= 3) || DateTime.Now > until)
					{
						closer.Stop();
						closedByTest = true;
						mainWindow.Close();
					}
				};
				// Starts the closer only once the window is shown.
				mainWindow.Shown += (s, e) => closer.Start();
				Application.Run(mainWindow);
				closer.Dispose();
			}, open =>
			{
				// サイトからの取得中の進行状況の画面はそのままにする
				if (open.Text == "ダウンロードしています...")
					return true;
				// Returning false leaves other windows to UiRun, whose messages end up in dialogs.
				if (!(open is EulaAgreeForm))
					return false;
				UiRun.Find<CheckBox>(open, "AgreeCheckBox").Checked = true;
				UiRun.Find<Button>(open, "StartButton").PerformClick();
				return true;
			}, 90));
			return mainWindow;
		}

		/// <summary>
		/// 起動時に引数で渡した業務アプリ(.ctp のパス)が開き、引数がないときは ini の InitialProfile の業務アプリが開きます。
		/// </summary>
		[Fact]
		public void AnAppGivenAtStartByPathOrByTheInisInitialProfileOpens()
		{
			// 引数の先頭が / ならスイッチとみなす(Windows のパスは / で始まらない)ので、ここでは作業フォルダからの相対パスで渡す
			string byArgument = "ctx-" + Guid.NewGuid().ToString("N") + ".ctp";
			string byProfile = "ctx-" + Guid.NewGuid().ToString("N") + ".ctp";
			// The apps are saved in the site folder, then moved to GUID-named paths relative to
			// the working directory.
			File.Move(SaveApp(site.Folder, "在庫"), byArgument);
			File.Move(SaveApp(site.Folder, "販売"), byProfile);
			var dialogs = new List<string>();
			MainForm byPath, byIni;
			try
			{
				byPath = StartAsMain(new[] { byArgument }, dialogs);
				// Adds InitialProfile to the ini and reloads it before the second start, which has
				// no arguments.
				File.WriteAllText(iniPath, File.ReadAllText(iniPath).Replace("</IniFile>", "  <InitialProfile value=\"" + byProfile + "\"/>\n</IniFile>"));
				IniSettings.IniFilePath = iniPath;
				IniSettings.LoadIniFile();
				byIni = StartAsMain(new string[0], dialogs);
			}
			finally
			{
				AppConstants.ExtraText = null;
				File.Delete(byArgument);
				File.Delete(byProfile);
			}

			Assert.Equal("在庫", byPath.Project.Name);
			// The stored path equals the relative name exactly as passed.
			Assert.Equal(byArgument, byPath.Project.AppFullPath);
			Assert.Equal("販売", byIni.Project.Name);
			Assert.Equal(byProfile, byIni.Project.AppFullPath);
			Assert.Empty(dialogs);
		}

		/// <summary>
		/// /command: 業務アプリを開いて、指定したコマンドを順に実行し(ないコマンドは飛ばす)、MainForm を閉じます。
		/// </summary>
		[Fact]
		public void BatchCommandsRunInOrderAndCloseTheProgram()
		{
			string path = SaveApp(site.Folder, "在庫");
			var dialogs = new List<string>();

			// The missing command "ない" is expected to give a message between C2's and C1's, not to
			// stop the run.
			MainForm main = StartAsMain(new[] { path, "/command", "C2", "ない", "C1" }, dialogs, closesItself: true);

			Assert.Equal("在庫", main.Project.Name);
			Assert.Equal(3, dialogs.Count);
			Assert.Contains("二つ目", dialogs[0]);
			Assert.Contains("ないというコマンドが定義されていません。", dialogs[1]);
			Assert.Contains("一つ目", dialogs[2]);
			// Disposed while closedByTest is false means MainForm closed itself before the
			// 30-second deadline.
			Assert.True(main.IsDisposed);
			Assert.False(closedByTest, "the program did not close itself");
		}

		/// <summary>
		/// /kiosk: 業務アプリを開いて、アップデートの確認(サイトの checkupdate)をし、「最新バージョン」を知らせます。
		/// </summary>
		[Fact]
		public void KioskOpensTheAppAndChecksForUpdates()
		{
			string path = SaveApp(site.Folder, "在庫");
			var dialogs = new List<string>();

			MainForm main = StartAsMain(new[] { "/kiosk", path }, dialogs);

			Assert.Equal("在庫", main.Project.Name);
			// The only dialog is the up-to-date notice from the kiosk update check.
			Assert.Single(dialogs);
			Assert.Contains("最新バージョンです", dialogs[0]);
		}

		// ---- ライセンス ----

		/// <summary>
		/// 起動時のライセンス確認(Startup.CheckLicense): ライセンスサーバーが認証を拒否するので LicenseForm が開き、
		/// 空のキー、形の正しくないキーにはプログラムのメッセージ、ライセンスの解除にはサーバーの拒否の理由が出て、
		/// 閉じると起動しない(false)。ライセンスファイルにライセンスは書かれません。
		/// </summary>
		[Fact]
		public void LicenceActivationAndReleaseAreRefusedWithTheProgramsMessages()
		{
			string licenseFile = Path.Combine(site.Folder, "license.txt");
			// The key NOTAKEY is what the licence server refuses, which makes LicenseForm open.
			File.WriteAllText(licenseFile, "siteid=S1\nlicenseid=NOTAKEY\n");
			Startup.LicenseService.LicenseFilePath = licenseFile;
			Startup.LicenseService.LoadLicenseFile();
			bool checkResult = true;
			var asked = new List<string>();
			List<string> dialogs = UiRun.Run(() =>
			{
				checkResult = (bool)CallStartup("CheckLicense");
			}, open =>
			{
				// Confirmations are answered Yes. Only the release step asks one, so asked ends
				// with a single entry.
				if (open.GetType().Name == "MessageBoxForm")
					return ClickYes(open, asked);
				if (!(open is LicenseForm))
					return false;
				UiRun.AssertLaidOut(open, "label1", "label4", "label5", "UpdateButton", "ProxyButton", "DeactiveButton", "OkButton", "CloseButton");
				var key = UiRun.Find<TextBox>(open, "LicenseKeyTextBox");
				var ok = UiRun.Find<Button>(open, "OkButton");
				// An empty key, then "ABC", give dialogs[0] and dialogs[1] in that order.
				key.Text = "";
				ok.PerformClick();
				key.Text = "ABC";
				ok.PerformClick();
				// Release is refused by the server; the reason shows in dialogs[2].
				UiRun.Find<Button>(open, "DeactiveButton").PerformClick();
				open.DialogResult = DialogResult.Cancel;
				return true;
			});

			Assert.False(checkResult);
			Assert.Single(asked);
			Assert.Contains("このPCで使用しているライセンスキーを解除しますか?", asked[0]);
			Assert.Equal(3, dialogs.Count);
			Assert.Contains("ライセンスキーを入力してください。", dialogs[0]);
			Assert.Contains("ライセンスキーが正しくありません。", dialogs[1]);
			Assert.Contains("ライセンスを解除できませんでした。", dialogs[2]);
			Assert.Contains("このライセンスサーバーはライセンスの解除を受け付けません。", dialogs[2]);
			Assert.NotEqual(LicenseStatus.Licensed, Startup.LicenseService.Status);
			// None of the refusals may write a licence into the file.
			Assert.DoesNotContain("license=", File.ReadAllText(licenseFile));
		}

		/// <summary>
		/// ライセンスの要求・更新・サブライセンス(アドイン)も拒否され、理由が LastMessage に入ります。
		/// </summary>
		[Fact]
		public void LicenceRequestRenewalAndAddinSubLicencesAreRefused()
		{
			string licenseFile = Path.Combine(site.Folder, "license.txt");
			File.WriteAllText(licenseFile, "siteid=S1\n");
			LicenseManager manager = Startup.LicenseService;
			manager.LicenseFilePath = licenseFile;
			manager.LoadLicenseFile();

			// Each refusal leaves its reason in LastMessage, which the next call overwrites.
			Assert.False(manager.RequestLicense(Startup.ModelerFeatureName));
			Assert.Equal("このライセンスサーバーはライセンスを発行しません。", manager.LastMessage);
			// The refresh reaches the server yet leaves the status below Licensed.
			manager.RefreshLicenseInfo();
			Assert.NotEqual(LicenseStatus.Licensed, manager.Status);
			Assert.True(manager.isServerReachable);
			// The add-in sub-licence request gives None and replaces LastMessage with its own
			// refusal.
			Assert.Equal(LicenseStatus.None, CTAddinLicenseManager.GetStatus(new SampleAddin()));
			Assert.Equal("このライセンスサーバーはサブライセンスを発行しません。", manager.LastMessage);
			Assert.Null(manager.GetProductInfo());
		}

		// ---- アップデート ----

		/// <summary>
		/// 手動のアップデート確認(checkupdate)は「最新バージョン」を知らせて何もせず、アドインの確認も何もしません。
		/// アドインのファイル一覧(getaddinfiles)はサイトの addins/名前/ のファイルです。
		/// </summary>
		[Fact]
		public void UpdateCheckFindsNothingToDoAndListsAnAddinsFiles()
		{
			var results = new List<UpdateManager.UpdateResult>();
			List<string[]> files = null;
			List<string> dialogs = UiRun.Run(() =>
			{
				var updater = new UpdateManager();
				// Both checks return None. Only the core check shows a dialog, so dialogs has one
				// entry.
				results.Add(updater.CheckCoreUpdate(true));
				results.Add(updater.CheckAddinUpdates(true));
				files = UpdateManager.GetAddinFilesByName("Sample");
			});

			Assert.Equal(new[] { UpdateManager.UpdateResult.None, UpdateManager.UpdateResult.None }, results.ToArray());
			Assert.Single(dialogs);
			Assert.Contains("最新バージョンです", dialogs[0]);
			Assert.NotNull(files);
			// Each entry's first element is the file name relative to addins/Sample/.
			Assert.Contains(files, f => f[0] == "Sample.txt");
		}

		// ---- 製品情報 ----

		/// <summary>
		/// 製品情報(ProductInfo): ライセンスの更新は拒否されるので、ライセンスファイルの内容(サイトID、ライセンスキー)と
		/// バージョンを出し、バックアップの実行ファイルがなければ「元に戻す」は出ません。「アップデートの確認」は
		/// 「最新バージョン」を知らせます。
		/// </summary>
		[Fact]
		public void ProductInfoShowsTheLicenceFileAndChecksForUpdates()
		{
			string licenseFile = Path.Combine(site.Folder, "license.txt");
			File.WriteAllText(licenseFile, "siteid=S1\nlicenseid=NOTAKEY\n");
			Startup.LicenseService.LicenseFilePath = licenseFile;
			Startup.LicenseService.LoadLicenseFile();
			var shown = new List<string>();
			List<string> dialogs = UiRun.Run(() =>
			{
				using (var form = new ProductInfo())
				{
					form.ShowDialog();
				}
			}, open =>
			{
				if (!(open is ProductInfo))
					return false;
				UiRun.AssertLaidOut(open, "tabPage1", "tabPage2", "tabPage3", "label1", "label2", "label3", "label6", "label7", "label8", "UpdateButton", "okButton");
				shown.Add(UiRun.Find<TextBox>(open, "VersionTextBox").Text);
				shown.Add(UiRun.Find<TextBox>(open, "SiteIdTextBox").Text);
				shown.Add(UiRun.Find<TextBox>(open, "LicenseTextBox").Text);
				// Visibility is recorded as a string, so "False" is expected.
				shown.Add(UiRun.Find<Button>(open, "BackDateButton").Visible.ToString());
				UiRun.Find<Button>(open, "UpdateButton").PerformClick();
				open.Close();
				return true;
			});

			// The version matches Startup.ProductVersion; the site ID and key come from the
			// licence file.
			Assert.Equal(new[] { Startup.ProductVersion, "S1", "NOTAKEY", "False" }, shown);
			Assert.Single(dialogs);
			Assert.Contains("最新バージョンです", dialogs[0]);
		}

		/// <summary>サブライセンスを求めるアドイン(名前と提供元だけ)</summary>
		private sealed class SampleAddin : IContexerAddin
		{
			/// <summary>
			/// Only the identity members carry values; the lifecycle methods do nothing and Invoke
			/// returns null.
			/// </summary>
			public string Id => "sample";
			public string Author => "vendor1";
			public string Name => "Sample";
			public string Version => "1.0.0";
			public IAddinHost Host { get; set; }
			public void Start() { }
			public void Stop() { }
			public void Run() { }
			public object Invoke(string actionName, object[] args) => null;
		}
	}
}
