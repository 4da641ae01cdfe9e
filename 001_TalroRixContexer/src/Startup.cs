/*
 * Runs the whole desktop startup sequence and holds the shared process-wide state plus the dialog
 * helpers used everywhere else. Main attaches the exception handlers and sets up culture and
 * networking. It then settles DataFolder, resolves the ini and license paths against it, handles
 * the updater and add-in switches, and loads the license and user profile. After that it
 * authenticates, runs the update checks, and finally runs MainForm and logs out. Statics such as
 * LicenseMode, ActiveLicenseFileName, DataFolder, IniFileName and LicenseService are written early
 * and read by later steps, so that order must be kept. The message helpers prefer the native
 * TaskDialog and fall back to MessageBox, appending the detail text to the main text.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace TalroRix.Contexer
{
	/// <summary>
	/// All state here is static and lives for the whole process; none of it is guarded by locks.
	/// </summary>
	internal static class Startup
	{
		/// <summary>ライセンスの保存ファイル名</summary>
		internal const string DefaultLicenseFileName = "license.txt";

		/// <summary>AW-ID製品のライセンス保存ファイル名</summary>
		internal const string AwLicenseFileName = "license4.txt";

		/// <summary>ライセンスの保存ファイル名</summary>
		internal static string ActiveLicenseFileName;

		/// <summary>製品</summary>
		internal const string ModelerFeatureName = "Modeler";

		/// <summary>サイトのURL</summary>
		internal const string SiteUrl = "https://talrorix.example/";

		/// <summary>使用許諾規定のURL</summary>
		internal const string EulaUrl = "https://talrorix.example/products/contexer/eula/";

		/// <summary>起動画面</summary>
		internal static SplashForm StartupWindow;

		/// <summary>メインウインドウ</summary>
		static MainForm mainWindow;

		/// <summary>UI操作するスレッド</summary>
		internal static System.Threading.Thread UiThread;

		/// <summary>アプリケーションアイコン</summary>
		public static System.Drawing.Icon AppIcon;

		/// <summary>ライセンスタイプ種別</summary>
		internal static AccountMode LicenseMode;

		/// <summary>
		/// <see cref="NextSequenceId"/>プロパティによりインクリメントします。
		/// </summary>
		static uint sequenceCounter;

		#region プロパティ

		/// <summary>製品タイトル</summary>
		internal static string SystemTitle {
			// Read from the resources on every access. ProductName is initialised from this value,
			// and IsCustomProductName compares the two.
			get { return TalroRix.Contexer.Properties.Messages.SystemTilte; }
		}
		#endregion プロパティ


		#region メソッド

		/// <summary>
		/// アプリケーションのメインエントリーポイント
		/// </summary>
		[STAThread]
		public static void Main(string[] args)
		{
			// Only args[0] is checked for this switch. The relaunch happens before any handler,
			// culture or settings setup, so this process does nothing else.
			if (args.Length > 0 && args[0] == "/runasnormal") {
				RestartAsNormalUser();
				return;
			}

			// Runs before the two exception handlers are attached, so anything thrown here is not
			// reported through ReportException.
			StrongNameChecker.VerifyPublicKey(typeof(Startup).Assembly);
			// ThreadException catches exceptions raised on the WinForms message loop;
			// UnhandledException covers exceptions raised on any other thread.
			System.Windows.Forms.Application.ThreadException += OnThreadException;
			System.AppDomain.CurrentDomain.UnhandledException += OnUnhandledException;
			System.Windows.Forms.Application.EnableVisualStyles();
			// WinForms requires this call before the first window is created, which is why it
			// comes ahead of SplashForm and every dialog below; true selects GDI+ text rendering.
			System.Windows.Forms.Application.SetCompatibleTextRenderingDefault(true);
			// Recorded so other code can tell which thread runs the message loop started by
			// Application.Run below.
			UiThread = System.Threading.Thread.CurrentThread;
			// ロケール設定、日本語環境の場合に暦を和暦にしない
			if (UiThread.CurrentCulture.LCID == 1041) {
				// LCID 1041 is ja-JP. CreateSpecificCulture returns a new writable culture, so its
				// calendar can be replaced.
				System.Globalization.CultureInfo culture = System.Globalization.CultureInfo.CreateSpecificCulture("ja-JP");
				// With the Gregorian calendar, formatted years are Western years rather than
				// Japanese era years.
				culture.DateTimeFormat.Calendar = new System.Globalization.GregorianCalendar();
				// Only this thread's formatting culture changes; CurrentUICulture, and so resource
				// lookup, is left as it was.
				UiThread.CurrentCulture = culture;
			}
			// ユーザーデータフォルダが通常アカウントでアクセスできないならAppDataに置く
			if (!PermissionHelper.CanWriteTo(System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData))) {
				// Every path derived later from DataFolder (the ini fallback, the license
				// fallback, cache and site folders) follows this switch, so it must happen before
				// those paths are built.
				DataFolder = LocalDataFolder;
			}
			// ユーザーデータフォルダがなければ作る
			PermissionHelper.EnsureDirectoryExists(DataFolder);

			// Later web requests that use the default proxy pick up the system proxy settings.
			System.Net.WebRequest.DefaultWebProxy = System.Net.WebRequest.GetSystemWebProxy();
			// HTTPリクエスト時にExpect100-continueヘッダを付けない
			System.Net.ServicePointManager.Expect100Continue = false;
			// SSL/TLSの推奨プロトコル
			try {
				// This is an assignment, not an OR, so only TLS 1.1 and 1.2 stay enabled for the
				// process. If the runtime rejects the value, the exception is swallowed and the
				// previous protocol set remains.
				System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls11 |
					System.Net.SecurityProtocolType.Tls12;
			} catch (Exception) {
				// ok
			}

			// アイコンを取得
			AppIcon = TalroRix.Contexer.Properties.Resources.AppIcon;
			// A renamed executable gets its own ini. For example, MyTool.exe uses MyTool.ini,
			// while a name starting with Contexer in any letter case keeps Contexer.ini.
			string fileName = System.IO.Path.GetFileNameWithoutExtension(AssemblyPath);
			if (!fileName.StartsWith("Contexer", StringComparison.CurrentCultureIgnoreCase)) {
				IniFileName = fileName + ".ini";
			}

			// 設定iniファイルの場所
			IniSettings.IniFilePath = Path.Combine(System.Windows.Forms.Application.StartupPath, IniFileName);
			// 実行ファイルの置場にiniがなかったら、ユーザプロファイルを参照
			if (!File.Exists(IniSettings.IniFilePath)) {
				// The data-folder path is assigned whether or not a file exists there.
				IniSettings.IniFilePath = Path.Combine(DataFolder, IniFileName);
			}
			// 設定iniファイル読み込み
			try {
				IniSettings.LoadIniFile();
			} catch (Exception ex) {
				// A failed load is only reported; startup continues with whatever settings are in
				// memory.
				ShowError("CTG-30X", IniFileName + "の読み込み", ex);
			}

			string argument;
			// Short-circuiting means ReplaceExecutable only runs when /commitupdate has a
			// following value. The process ends only when it returns true; otherwise startup
			// continues as normal.
			if (TryGetArgument(args, "/commitupdate", out argument) && UpdateManager.ReplaceExecutable(argument)) {
				return;
			}

			// ライセンスファイル名を取得する
			InitializeLicenseSettings();

			// 起動画面を表示する
			if (!IsCustomProductName || SplashForm.backgroundImage != null) {
				// The splash is shown for the standard product name, and for a custom name only
				// when a background image is set.
				StartupWindow = new SplashForm();
				StartupWindow.Show();
			}
			// ユーザ認証と認証済みユーザのプロファイルを読み込む
			LoadUserProfile();

			// ライセンス情報を読み込む
			if (LicenseMode == AccountMode.AwId || CheckLicense()) {
				// This point is reached in AW-ID mode without calling CheckLicense, or in
				// license-key mode after CheckLicense succeeded. Unlike the switches below,
				// /updatelicense must be the first argument.
				if (args.Length > 0 && args[0] == "/updatelicense") {
					// ライセンス更新できたら、通常権限で再起動する
					ShowInformation((LocalizedMessage)"ライセンスの更新が完了しました。\n一般権限でコンテキサーを再起動します。",
						"このメッセージが何度も表示される場合は、データフォルダにあるlicense.txtを削除して、再度ライセンスを取得してください。", ProductCaption);
					// The relaunched copy starts without the switch, and this process returns at
					// once.
					RestartAsNormalUser();
					return;
				}
				// The value is split on commas with no trimming. For example, A,B installs A and
				// then B, while "A, B" passes " B" with its space. Only the first of these add-in
				// switches found is acted on, because each branch returns.
				if (TryGetArgument(args, "/installaddin", out argument)) {
					var addins = argument.Split(',');
					foreach (var addin in addins) {
						UpdateManager.InstallAddinByName(addin);
					}
					RestartAsNormalUser();
					return;
				}
				// The whole value is passed unsplit, unlike /installaddin.
				if (TryGetArgument(args, "/removeaddin", out argument)) {
					UpdateManager.RemoveUnusedFiles(argument);
					RestartAsNormalUser();
					return;
				}
				// As with /removeaddin, the raw value is handed over and the process relaunches
				// afterwards.
				if (TryGetArgument(args, "/updateaddin", out argument)) {
					UpdateManager.ReinstallAddinFiles(argument);
					RestartAsNormalUser();
					return;
				}
				// Server login is needed in AW-ID mode and for non-personal editions. A personal
				// edition in license-key mode starts without any login.
				if (LicenseMode == AccountMode.AwId || !LicenseService.IsPersonalEdition) {
					// ライセンスサーバ接続で認証
					if (AuthenticateUser(args) == false) {
						// ユーザ認証失敗で終了
						return;
					}
				}
			} else {
				// A failed license check ends the process without another message; CheckLicense
				// and ActivateLicense have already shown one.
				return;
			}
			// Any branch below can clear this flag; the logout at the end still runs when it is
			// cleared.
			bool shouldStart = true;
			// The values after /command, up to the next argument starting with a slash, become
			// commandArgs, and the runtime path comes from args[0]. The automatic update checks
			// are skipped on this path.
			if (TryGetArguments(args, "/command", out string[] commandArgs)) {
				// /command
				MainForm.CurrentSession = new CommandLineContext(AppRuntime.FromPath(args[0]), commandArgs);
			} else {
				// アップデート対象を調査
				try {
					UpdateManager updater = new UpdateManager();
					UpdateManager.UpdateResult result = updater.CheckCoreUpdate(false);
					// Restart stops startup, and Failed starts without checking add-ins. None goes
					// on to the add-in checks, where a Restart result or a true from
					// InstallMissingAddins stops startup. Any other core result starts, except for
					// a personal AW-ID edition.
					if (result == UpdateManager.UpdateResult.Restart) {
						// キャンセル
						shouldStart = false;
					} else if (result != UpdateManager.UpdateResult.Failed) {
						if (result == UpdateManager.UpdateResult.None) {
							// アップデート対象がある場合
							result = updater.CheckAddinUpdates(false);
							if (result == UpdateManager.UpdateResult.Restart) {
								shouldStart = false;
							}
							// This runs even when the add-in check already asked for a restart;
							// either one alone is enough to stop startup.
							if (updater.InstallMissingAddins(false)) {
								shouldStart = false;
							}
						} else if (LicenseMode == AccountMode.AwId && LicenseService.IsPersonalEdition == true) {
							// This stops only the personal AW-ID edition; other modes fall through
							// and start.
							shouldStart = false;
						}
					}
				} catch (Exception ex) {
					// An updater exception is shown but does not clear shouldStart, so the main
					// window still opens.
					ShowError("CTG-31X", "自動更新", ex);
				}
			}
			// AW-ID mode bypassed CheckLicense at the outer gate, so this is where an unlicensed
			// AW-ID status keeps the main window from opening.
			if (LicenseMode == AccountMode.AwId && LicenseService.Status != LicenseStatus.Licensed) {
				// AWID製品で、ライセンスが認められていないとき
				shouldStart = false;
			}

			// 起動操作
			if (shouldStart) {
				// Arguments saved before an update replace the real command line entirely.
				string[] lastArguments = SettingManager.GetStringList("LastArguments");
				if (lastArguments != null && lastArguments.Length > 0) {
					// アップデート直後、前回の起動パラメタを引き継ぐ
					args = lastArguments;
					// The section is removed and saved at once, so the saved arguments are used on
					// one launch only.
					SettingManager.RemoveSection("LastArguments");
					SettingManager.Save();
				}

				// This assignment is unconditional, so /kiosk replaces a session already created
				// by /command.
				if (TryGetArgument(args, "/kiosk", out string kioskPath)) {
					MainForm.CurrentSession = new ConfirmedContext(AppRuntime.FromPath(kioskPath));
				}
				// Priority order: a /command or /kiosk session first, then a first argument that
				// is not a switch (such as a path passed from Explorer), then
				// AppConstants.ExtraText.
				if (MainForm.CurrentSession == null) {
					// エクスプローラからパスを指定して起動
					if (args.Length > 0 && !string.IsNullOrEmpty(args[0]) && !args[0].StartsWith("/")) {
						// Empty first arguments and anything starting with a slash are excluded,
						// so leftover switches are never opened as paths.
						MainForm.CurrentSession = AppRuntime.FromPath(args[0]);
					} else if (!string.IsNullOrEmpty(AppConstants.ExtraText)) {
						MainForm.CurrentSession = AppRuntime.FromPath(AppConstants.ExtraText);
					}
				}
				// Application.Run blocks until the main window closes, and then control falls
				// through to the logout.
				mainWindow = new MainForm();
				System.Windows.Forms.Application.Run(mainWindow);
			}
			// ログアウト
			LogoutSession();
		}

		/// <summary>
		/// ログアウト
		/// </summary>
		static void LogoutSession()
		{
			if (SiteContext.session.isLoggedIn) {
				return;
			}
			// Any exception from SiteContext.Logout is swallowed, so shutdown carries on.
			try {
				SiteContext.Logout();
			} catch (Exception) {
				// ok
			}
		}

		/// <summary>
		/// アプリケーションから制御を戻す場合
		/// </summary>
		internal static void ExitApplication()
		{
			// ログアウト
			LogoutSession();
			// Exit makes Application.Run in Main return, after which Main calls LogoutSession once
			// more.
			System.Windows.Forms.Application.Exit();
		}

		#region 起動時認証

		/// <summary>
		/// ライセンスファイル名を取得する
		/// </summary>
		internal static void InitializeLicenseSettings()
		{
			// Only the exact, case-sensitive value AWID selects AW-ID mode; a missing, null or
			// differently cased value means license-key mode.
			string stringValue = SettingManager.GetValue("LicenseType", null);
			if (stringValue == "AWID") {
				LicenseMode = AccountMode.AwId;
			} else {
				LicenseMode = AccountMode.LicenseKey;
			}
			// A name assigned before this call wins; the mode only supplies the default the first
			// time. After one call the name stays fixed even if a later call changes the mode.
			if (ActiveLicenseFileName == null) {
				if (LicenseMode == AccountMode.AwId) {
					ActiveLicenseFileName = AwLicenseFileName;
				} else {
					ActiveLicenseFileName = DefaultLicenseFileName;
				}
			}
			// The executable folder is tried first, so a license file placed next to the program
			// overrides the one in the data folder.
			LicenseService.LicenseFilePath = Path.Combine(System.Windows.Forms.Application.StartupPath, ActiveLicenseFileName);
			// 実行ファイルの置場になかったら、データフォルダ内を参照
			if (!File.Exists(LicenseService.LicenseFilePath)) {
				// DataFolder must already reflect Main's writability check here, which is why Main
				// calls this only after choosing the folder.
				LicenseService.LicenseFilePath = Path.Combine(DataFolder, ActiveLicenseFileName);
			}
		}

		/// <summary>
		/// 起動時パラメタを加味したユーザ認証
		/// </summary>
		/// <remarks>認証に失敗した場合ユーザにログインを促す</remarks>
		/// <returns>アプリを続けるならtrue</returns>
		static bool AuthenticateUser(string[] args)
		{
			string userName;
			string password;
			// ユーザ名とパスワードが指定されているなら
			if (TryGetArgument(args, "/user", out userName) && TryGetArgument(args, "/password", out password)) {
				string siteKey;
				// Without /siteid, the site id already held by the license manager is used.
				if (!TryGetArgument(args, "/siteid", out siteKey)) {
					siteKey = LicenseService.SiteId;
				}
				// These rules are checked locally before any network call. A two-character
				// password such as ab is refused, and so is a password equal to the user name.
				// Either case returns false, and Main exits.
				if (password.Length < 3) {
					ShowWarning(LocalizedMessage.CreateMessage(8003, "短いパスワードでのログインが禁止されています。\nアカウントのパスワードを変更して下さい。"), "ログイン");
					return false;
				}
				if (userName == password) {
					ShowWarning(LocalizedMessage.CreateMessage(8009, "ユーザIDとパスワードが同一の場合のログインが禁止されています。\nアカウントのパスワードを変更して下さい。"), "ログイン");
					return false;
				}
				try {
					// The online login is tried first. A plain false result means the credentials
					// were refused, so no offline fallback follows.
					if (SiteContext.Login(siteKey, userName, password) == false) {
						ShowWarning((LocalizedMessage)"ログインできませんでした。\nユーザ名とパスワードを確認してください。", "サイトログイン");
						return false;
					}
				} catch (WebRequestException ex) {
					// サーバー接続不可などの場合
					// オフライン認証する
					if (SiteContext.VerifyCredentials(siteKey, userName, password, MainForm.DeviceName) == false) {
						ShowWarning((LocalizedMessage)("ログインできませんでした。\n最後にログインした際のユーザ名とパスワードを入力してください。\n\n詳細:" + ex.Message), "ログイン(オフライン)");
						return false;
					}
				} catch (LoginException loginEx) {
					// The catch clauses run from most to least specific, so LoginException is
					// reported with its own wording before the general case.
					ShowWarning((LocalizedMessage)("ログインできませんでした。\nユーザ名とパスワードを確認してください。\n原因:" + loginEx.Message), "サイトログイン");
					return false;
				} catch (Exception ex2) {
					ShowWarning((LocalizedMessage)("ログインできませんでした。\n原因:" + ex2.Message), "サイトログイン");
					return false;
				}
				// In AW-ID mode a failed or expired license request only shows a warning. Whether
				// the app continues is decided by the CheckLicense call at the end.
				if (LicenseMode == AccountMode.AwId) {
					LicenseService.SiteId = siteKey;
					if (LicenseService.RequestLicense(ModelerFeatureName) == false) {
						ShowWarning((LocalizedMessage)LicenseService.LastMessage);
					} else if (LicenseService.Status == LicenseStatus.Expired) {
						// The site key Personal gets the AW-ID wording; any other site is named in
						// the message, followed by the expiry date.
						if (siteKey == "Personal") {
							// AWIDライセンスの失効を知らせる
							ShowWarning((LocalizedMessage)"AW-IDが失効しています。");
						} else {
							// サイトライセンスが失効していることを知らせる
							ShowWarning((LocalizedMessage)("「" + siteKey + "」のサイトライセンスが失効しています。" + LicenseService.ExpiryDate));
						}
					}
				}
			} else {
				// 最後に認証したセッションが使えるか？
				string stringValue = SettingManager.GetValue("LastSessionId", null);
				// When there is no saved session id, or reusing it throws, the user is treated as
				// not logged in and the login dialog follows.
				bool loggedIn = false;
				if (!string.IsNullOrEmpty(stringValue)) {
					try {
						loggedIn = SiteContext.LoginWithSessionId(stringValue);
					} catch (Exception ex) {
						ShowWarning((LocalizedMessage)("ログインできませんでした。\n原因:" + ex.Message), "サイトログイン");
						loggedIn = false;
					}
				}
				// ネットワーク環境にあるなら製品情報を取得
				if (System.Net.NetworkInformation.NetworkInterface.GetIsNetworkAvailable()) {
					// Product information is fetched only when some network interface is up; a
					// null result leaves the existing ResourceTable in place.
					Dictionary<string, string> info = LicenseService.GetProductInfo();
					if (info != null) {
						MainForm.ResourceTable = info;
					}
				}
				// 前回のログインと結びついた状態ではないなら、認証ログイン
				if (!loggedIn) {
					// The login dialog shows the product information only when a table has already
					// been obtained.
					LoginForm loginForm = new LoginForm();
					if (MainForm.ResourceTable != null) {
						loginForm.ShowInfoMessage(MainForm.ResourceTable);
					}

					// ログイン画面を表示
					if (loginForm.ShowDialog() != System.Windows.Forms.DialogResult.OK) {
						// Cancelling login returns false, and Main exits.
						return false;
					}
					// The monitor the login dialog was on is kept in MainForm.PrimaryScreen.
					MainForm.PrimaryScreen = System.Windows.Forms.Screen.FromControl(loginForm);
				}
			}
			// Every route that gets here, whether by switches, a reused session or the dialog,
			// ends in the same license check.
			if (CheckLicense()) {
				MainForm.SetLicenseFromName(SiteContext.session.mailAddress);
				return true;
			}
			return false;
		}

		/// <summary>
		/// 文字列配列から指定パラメタを抽出する
		/// </summary>
		static bool TryGetArgument(string[] args, string name, out string value)
		{
			// The first exact match followed by another element wins, and that element may itself
			// start with a slash. For [/user, bob, /password], /user yields bob, while /password
			// yields false because nothing follows it.
			bool result;
			for (int i = 0; i < args.Length; i++) {
				if (args[i] == name && i + 1 < args.Length) {
					value = args[i + 1];
					result = true;
					return result;
				}
			}
			value = null;
			result = false;
			return result;
		}

		/// <summary>
		/// 文字列配列から指定パラメタに続く値を抽出する
		/// </summary>
		static bool TryGetArguments(string[] args, string name, out string[] values)
		{
			// 次の"/"で始まる要素までをパラメータとする
			List<string> list = new List<string>();
			// The flag stays set after the first match. Collection stops at the first later
			// element starting with a slash, and a repeat of the name itself is skipped without
			// stopping.
			bool flag = false;
			for (int i = 0; i < args.Length; i++) {
				if (args[i] == name) {
					flag = true;
				} else if (flag) {
					if (args[i].StartsWith("/")) {
						break;
					}
					list.Add(args[i]);
				}
			}
			// For [p, /command, a, b, /kiosk, k] the result is [a, b]. A switch with no values
			// after it returns false, as if it were absent.
			if (list.Count > 0) {
				values = list.ToArray();
				return true;
			}
			values = null;
			return false;
		}

		/// <summary>
		/// 認証ユーザプロファイルの読み込み
		/// </summary>
		static void LoadUserProfile()
		{
			// ライセンスファイル読み込み
			bool loaded = LicenseService.LoadLicenseFile();
			// The main form's license state is initialised whether or not the file loaded.
			MainForm.InitLicense();

			// Each stored value is keyed by the site id; for site S1 the group setting is
			// GroupId.S1. Missing userName and serverName keep their current session values, while
			// the other fields become null.
			if (loaded && LicenseService.IsPersonalEdition == false) {
				string siteKey = LicenseService.SiteId;
				string userName = SiteContext.session.displayName;
				SiteContext.session.department = SettingManager.GetEncryptedValue("AuthString." + siteKey, userName + "@" + siteKey, null);
				SiteContext.session.userName = SettingManager.GetValue("GroupId." + siteKey, SiteContext.session.userName);
				SiteContext.session.serverName = SettingManager.GetValue("UserAuthHash." + siteKey, SiteContext.session.serverName);
				SiteContext.session.mailAddress = SettingManager.GetValue("UserAuthEdition." + siteKey, null);
				SiteContext.session.phone = SettingManager.GetValue("MenuProfile." + siteKey, null);
			}
		}
		#endregion 起動時認証 ここまで

		/// <summary>
		/// ライセンス認証
		/// </summary>
		static bool CheckLicense()
		{
			// Only an explicit false stops here. An exception from the access check is ignored,
			// and the check goes on.
			try {
				// ライセンスファイルにアクセスできるか確認
				if (LicenseService.CheckFileAccess() == false) {
					return false;
				}
			} catch {
			}

			// ライセンスを確認
			LicenseService.CheckAllLicenses();
			// 有効なライセンスが取得できていないなら
			if (LicenseService.Status != LicenseStatus.Licensed) {
				// ライセンスを再設定
				LicenseService.SetLicense();
				// 有効なライセンスが取得できていないなら、ライセンスを適用させる
				if (LicenseService.Status != LicenseStatus.Licensed) {
					if (ActivateLicense() == false) {
						return false;
					}
				}
			}
			// ライセンスが有効でなく、サーバーにも接続できないなら知らせる
			LicenseStatus licenseStatus = LicenseService.Status;
			// A second prompt is given only when the license is still invalid and the server is
			// also unreachable. The message depends on whether the status is Expired, Invalid or
			// anything else.
			if (licenseStatus != LicenseStatus.Licensed && !LicenseService.isServerReachable) {
				if (licenseStatus == LicenseStatus.Expired) {
					// ライセンスが失効時は更新するように促す
					ShowWarning((LocalizedMessage)"ライセンスの有効期限が過ぎています。\n更新のためにライセンスサーバーに接続する必要があります。", "ライセンス認証");
				} else if (licenseStatus == LicenseStatus.Invalid) {
					// ファイルが壊れている場合はライセンスサーバーからの情報で復旧するように促す
					ShowError("CTS-1E", (LocalizedMessage)"ライセンス情報が壊れています。\nライセンスの確認のためにライセンスサーバーに接続する必要があります。", "ライセンス認証");
				} else {
					// 通信できないならライセンスサーバーへの接続を促す
					ShowError("CTS-2E", (LocalizedMessage)"ライセンスサーバーに接続できません。\nライセンスの確認のためにライセンスサーバーに接続する必要があります。", "ライセンス認証");
				}
				if (ActivateLicense() == false) {
					return false;
				}
			}

			// The version is stamped onto all four vendor entries before SetLicensedFeatures hands
			// those same entries to UpdateSubLicenses.
			string title = ProductVersion;
			ProductVendorInfo.otd.Version = title;
			ProductVendorInfo.ote.Version = title;
			ProductVendorInfo.otf.Version = title;
			ProductVendorInfo.otg.Version = title;
			SetLicensedFeatures();
			// InitLicense runs again so the main form sees the feature state just computed.
			MainForm.InitLicense();
			return true;
		}

		/// <summary>
		/// 権限を戻して（UACの整合性レベル高から正規ユーザに戻す）自身を起動する
		/// </summary>
		internal static void RestartAsNormalUser()
		{
			// The executable path is quoted so paths containing spaces reach Explorer intact. This
			// call does not wait for the new process or end this one; callers return from Main
			// afterwards.
			System.Diagnostics.Process.Start(System.IO.Path.Combine(Environment.GetEnvironmentVariable("windir"), "explorer.exe"), "\"" + AssemblyPath + "\"");
		}

		/// <summary>
		/// メモリの空きを確認
		/// </summary>
		internal static bool TryReserveMemory(int sizeInMegabytes)
		{
			System.Runtime.MemoryFailPoint memoryFailPoint = null;
			bool result;
			try {
				// MemoryFailPoint throws InsufficientMemoryException when the requested megabytes
				// cannot be guaranteed.
				memoryFailPoint = new System.Runtime.MemoryFailPoint(sizeInMegabytes);
				result = true;
			} catch (InsufficientMemoryException) {
				result = false;
			} finally {
				if (memoryFailPoint != null) {
					// The reservation is released immediately, so the result only describes memory
					// at the moment of the call.
					memoryFailPoint.Dispose();
				}
			}
			return result;
		}

		/// <summary>
		/// ライセンスがなかったら、ライセンスを適用させる
		/// </summary>
		internal static bool ActivateLicense()
		{
			bool result;
			// An existing license is simply reapplied, with no dialog.
			if (LicenseService.Status == LicenseStatus.Licensed) {
				// ライセンスが取得されているならライセンスを再設定
				LicenseService.SetLicense();
				result = true;
			} else {
				// When the license file cannot be accessed, no dialog is shown and false is
				// returned.
				if (LicenseService.CheckFileAccess() == false) {
					result = false;
				} else {
					LicenseForm licenseForm = new LicenseForm();
					if (licenseForm.ShowLicenseDialog(LicenseService) == System.Windows.Forms.DialogResult.Cancel) {
						result = false;
					} else if (LicenseMode == AccountMode.AwId) {
						// In AW-ID mode any non-cancel dialog result counts as success, whatever
						// the license status; in license-key mode the status decides.
						return true;
					} else {
						result = (LicenseService.Status == LicenseStatus.Licensed);
					}
				}
			}
			return result;
		}

		/// <summary>
		/// オプション機能のライセンス状態を更新する
		/// </summary>
		internal static void SetLicensedFeatures()
		{
			// This is the same set of four vendor entries whose versions CheckLicense stamps just
			// before calling this.
			LicenseService.UpdateSubLicenses(new ProductVendorInfo[] {
				ProductVendorInfo.otd,
				ProductVendorInfo.ote,
				ProductVendorInfo.otf,
				ProductVendorInfo.otg
			});
		}

		/// <summary>
		/// リモートサーバー利用の利用可否
		/// </summary>
		internal static bool HasBaseFeature {
			get { return LicenseService.IsSubLicenseValid(ProductVendorInfo.otd); }
		}

		/// <summary>
		/// サイトライセンス利用可否
		/// </summary>
		internal static bool HasExtendedFeature {
			get { return LicenseService.IsSubLicenseValid(ProductVendorInfo.ote); }
		}

		/// <summary>
		/// クラウドライセンスの利用可否
		/// </summary>
		internal static bool HasOptionalFeature {
			get { return LicenseService.IsSubLicenseValid(ProductVendorInfo.otg) || true; }
		}
		#endregion メソッド


		#region メッセージボックス

		/// <summary>
		/// 警告アイコン付きメッセージボックスを表示
		/// </summary>
		internal static void ShowWarning(LocalizedMessage message)
		{
			// The title is always ProductCaption, unlike the overload that takes a title.
			System.Windows.Forms.MessageBox.Show(message.Render(), ProductCaption, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation);
		}

		/// <summary>
		/// 警告アイコン付きメッセージボックスを表示
		/// </summary>
		/// <param name="message">メッセージ</param>
		/// <param name="owner">タイトルを提供するフォーム</param>
		internal static void ShowWarning(LocalizedMessage message, FormBase owner)
		{
			// A null owner gives an empty title, and that empty title reaches MessageBox
			// unchanged.
			ShowWarning(message, owner != null ? owner.MessageTitle : "");
		}

		/// <summary>
		/// 警告アイコン付きメッセージボックスを表示
		/// </summary>
		/// <param name="message">メッセージ</param>
		/// <param name="title">メッセージボックスのタイトル。</param>
		internal static void ShowWarning(LocalizedMessage message, string title)
		{
			System.Windows.Forms.MessageBox.Show(message.Render(), title, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation);
		}

		/// <summary>
		/// 警告アイコン付きメッセージボックスを表示
		/// </summary>
		/// <param name="message">メッセージ</param>
		/// <param name="content">詳細</param>
		/// <param name="title">メッセージボックスのタイトル。</param>
		internal static void ShowWarning(LocalizedMessage message, string content, string title)
		{
			string text = message.Render();
			// With TaskDialog, the content appears as separate text under the message. Otherwise
			// it is appended after a newline.
			if (Microsoft.WindowAPI.TaskDialog.IsAvailableOnThisOS) {
				ShowTaskDialog(text, content, title, Microsoft.WindowAPI.TaskDialogIcon.Warning);
				return;
			}
			if (!string.IsNullOrEmpty(content)) {
				text = text + System.Environment.NewLine + content;
			}
			ShowWarning((LocalizedMessage)text, title);
		}

		/// <summary>
		/// エラーレベルアイコン付きメッセージボックスを表示
		/// </summary>
		/// <param name="message">メッセージ</param>
		/// <param name="owner">タイトルを提供するフォーム</param>
		internal static void ShowError(LocalizedMessage message, FormBase owner)
		{
			// A null owner gives an empty title; the final ShowError overload replaces an empty
			// title with ProductCaption.
			ShowError(message, owner != null ? owner.MessageTitle : "");
		}

		/// <summary>
		/// エラーレベルアイコン付きメッセージボックスを表示
		/// </summary>
		/// <param name="message">メッセージ</param>
		/// <param name="title">メッセージボックスのタイトル。</param>
		internal static void ShowError(LocalizedMessage message, string title)
		{
			// The message's own Code becomes the error code shown in the title.
			ShowError(message.Code, message, null, title);
		}

		/// <summary>
		/// エラーレベルアイコン付きメッセージボックスを表示
		/// </summary>
		/// <param name="message">メッセージ</param>
		/// <param name="detail">詳細</param>
		/// <param name="title">メッセージボックスのタイトル。</param>
		internal static void ShowError(LocalizedMessage message, LocalizedMessage detail, string title)
		{
			ShowError(message.Code, message, (string)detail, title);
		}

		/// <summary>
		/// エラーレベルアイコン付きメッセージボックスを表示
		/// </summary>
		/// <param name="errorCode">エラー番号</param>
		/// <param name="message">メッセージ</param>
		/// <param name="title">メッセージボックスのタイトル。</param>
		internal static void ShowError(string errorCode, LocalizedMessage message, string title)
		{
			ShowError(errorCode, message, null, title);
		}

		/// <summary>
		/// メッセージボックスを表示
		/// </summary>
		/// <param name="errorCode">エラー番号</param>
		/// <param name="operation">失敗した処理</param>
		/// <param name="exception">例外</param>
		internal static void ShowError(string errorCode, string operation, Exception exception)
		{
			ShowError(errorCode, operation, exception, null, null);
		}

		/// <summary>
		/// メッセージボックスを表示
		/// </summary>
		/// <param name="errorCode">エラー番号</param>
		/// <param name="operation">失敗した処理</param>
		/// <param name="exception">例外</param>
		/// <param name="context">コンテキスト</param>
		internal static void ShowError(string errorCode, string operation, Exception exception, Context context)
		{
			ShowError(errorCode, operation, exception, null, context);
		}

		/// <summary>
		/// メッセージボックスを表示
		/// </summary>
		/// <param name="errorCode">エラー番号</param>
		/// <param name="operation">失敗した処理</param>
		/// <param name="exception">例外</param>
		/// <param name="note">追記</param>
		/// <param name="context">コンテキスト</param>
		internal static void ShowError(string errorCode, string operation, Exception exception, string note, Context context)
		{
			// The detail is the exception description followed by the most relevant stack frame
			// from GetFilteredStackTrace.
			string text = LoggingService.DescribeException(exception, false);
			text += GetFilteredStackTrace(exception);
			// When a resource string exists under the error code, it replaces the operation text
			// passed in.
			string str = TalroRix.Contexer.Properties.Messages.ResourceManager.GetString(errorCode);
			if (str != null) {
				operation = str;
			}
			string text2 = "";
			if (context != null) {
				// With a context whose Id is c1 and the note x, text2 becomes a context line for
				// c1, then x, then a blank line. With neither, text2 stays empty and no blank line
				// is added.
				text2 = text2 + "コンテキスト:" + context.Id + "\n";
			}
			if (note != null) {
				text2 = text2 + note + "\n";
			}
			if (!string.IsNullOrEmpty(text2)) {
				text2 += "\n";
			}
			ShowError(errorCode, 
				LocalizedMessage.CreateMessage(1003, "{0}に失敗しました。", new object[] { operation }),
				(string)LocalizedMessage.CreateMessage(1004, "{0}詳細:{1}", new object[] { text2, text }), ProductCaption);
		}

		/// <summary>
		/// 通知アイコン付きメッセージボックスを表示
		/// </summary>
		/// <param name="message">メッセージ</param>
		/// <param name="title">メッセージボックスのタイトル。</param>
		internal static void ShowInformation(LocalizedMessage message, string title)
		{
			System.Windows.Forms.MessageBox.Show(message.Render(), title, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk);
		}

		/// <summary>
		/// 通知アイコン付きタスクメッセージボックスを表示
		/// </summary>
		/// <param name="message">メッセージ</param>
		/// <param name="content">詳細</param>
		/// <param name="title">メッセージボックスのタイトル。</param>
		internal static void ShowInformation(LocalizedMessage message, string content, string title)
		{
			string text = message.Render();
			if (Microsoft.WindowAPI.TaskDialog.IsAvailableOnThisOS) {
				ShowTaskDialog(text, content, title, Microsoft.WindowAPI.TaskDialogIcon.Information);
				return;
			}
			if (!string.IsNullOrEmpty(content)) {
				text = text + System.Environment.NewLine + content;
			}
			ShowInformation((LocalizedMessage)text, title);
		}

		/// <summary>
		/// メッセージボックスを表示
		/// </summary>
		/// <param name="errorCode">エラー番号</param>
		/// <param name="message">メッセージ</param>
		/// <param name="detail">詳細</param>
		/// <param name="title">メッセージボックスのタイトル。</param>
		internal static void ShowError(string errorCode, LocalizedMessage message, string detail, string title)
		{
			string text = message.Render();
			// An empty title falls back to ProductCaption, and an error code is put in front. For
			// example, CTS-1E with the title ライセンス認証 gives "CTS-1E - ライセンス認証".
			string text2 = string.IsNullOrEmpty(title) ? ProductCaption : title;
			if (errorCode != null) {
				text2 = errorCode + " - " + text2;
			}
			if (Microsoft.WindowAPI.TaskDialog.IsAvailableOnThisOS) {
				// The TaskDialog path uses the warning icon, and the MessageBox fallback uses the
				// exclamation icon.
				ShowTaskDialog(text, detail, text2, Microsoft.WindowAPI.TaskDialogIcon.Warning);
				return;
			}
			if (!string.IsNullOrEmpty(detail)) {
				text = text + System.Environment.NewLine + detail;
			}
			System.Windows.Forms.MessageBox.Show(text, text2, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation);
		}

		/// <summary>
		/// タスクダイアログがサポートされているOSならタスクダイアログを表示
		/// </summary>
		/// <param name="message">メッセージ</param>
		/// <param name="content">詳細</param>
		/// <param name="title">タイトル</param>
		/// <param name="icon">表示するアイコン</param>
		static void ShowTaskDialog(string message, string content, string title, Microsoft.WindowAPI.TaskDialogIcon icon)
		{
			// タスクダイアログが使える
			Microsoft.WindowAPI.TaskDialog taskDialog = new Microsoft.WindowAPI.TaskDialog();
			taskDialog.WindowTitle = title;
			taskDialog.MainInstruction = message;
			taskDialog.Content = content;
			taskDialog.MainIcon = icon;
			try {
				// The dialog is owned by whichever form is active, if any.
				taskDialog.Show(System.Windows.Forms.Form.ActiveForm);
			} catch (EntryPointNotFoundException) {
				if (!string.IsNullOrEmpty(content)) {
					message = message + System.Environment.NewLine + content;
				}
				System.Windows.Forms.MessageBox.Show(message, title, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation);
			}
		}

		/// <summary>
		/// メッセージボックスを表示
		/// </summary>
		/// <param name="errorCode">エラーコード</param>
		/// <param name="message">メッセージ</param>
		/// <param name="detail">詳細</param>
		/// <param name="title">タイトル</param>
		/// <param name="isError">エラーアイコンを表示するならtrue</param>
		/// <param name="owner">親フォーム</param>
		internal static bool ShowErrorWithVerification(string errorCode, string message, string detail, string title, bool isError, System.Windows.Forms.Form owner)
		{
			string text = message;
			bool flag = false;
			string text2 = string.IsNullOrEmpty(title) ? ProductCaption : title;
			// flag is true exactly when an error code is given; it turns on the footer link, HTML
			// encoding and the hyperlink callback together.
			if (errorCode != null) {
				text2 = errorCode + " - " + text2;
				flag = true;
			}

			// TaskDialogメインに全文、Contentに詳細を表示
			if (Microsoft.WindowAPI.TaskDialog.IsAvailableOnThisOS) {
				Microsoft.WindowAPI.TaskDialog taskDialog = new Microsoft.WindowAPI.TaskDialog();
				taskDialog.WindowTitle = text2;
				taskDialog.MainIcon = isError ? Microsoft.WindowAPI.TaskDialogIcon.Error : Microsoft.WindowAPI.TaskDialogIcon.Warning;
				// The checkbox starts checked. The method returns its final state, so true means
				// the caller should keep showing this error.
				taskDialog.VerificationFlagChecked = true;
				taskDialog.VerificationText = "今後もこのエラーを表示する(次回起動時まで有効)";
				if (errorCode != null) {
					// The link target is the error code itself, which OnTaskDialogCallback passes
					// on to OpenManualPage.
					taskDialog.Footer = "<a href=\"" + errorCode + "\">このエラーの対処方法を調べる</a>";
					taskDialog.EnableHyperlinks = flag;
				}
				if (flag) {
					// With hyperlinks enabled, the dialog treats anchor markup as links, so the
					// message is HTML-encoded to be shown literally.
					taskDialog.MainInstruction = System.Net.WebUtility.HtmlEncode(text);
					taskDialog.Content = detail;
					taskDialog.Callback = OnTaskDialogCallback;
				} else {
					taskDialog.MainInstruction = text;
					taskDialog.Content = detail;
				}
				bool flag2 = false;
				IntPtr handle = owner == null ? System.IntPtr.Zero : owner.Handle;
				try {
					// If the native call is missing, flag2 stays false, so the caller is told not
					// to show the error again.
					taskDialog.Show(handle, out flag2);
				} catch (EntryPointNotFoundException) {
					// このコードでリンクエラーが発生するのは、ネイティブライブラリが参照できない場合のみ。
				}
				return flag2;
			}
			if (!string.IsNullOrEmpty(detail)) {
				text = text + System.Environment.NewLine + detail;
			}
			System.Windows.Forms.MessageBox.Show(text, text2, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
			// Without TaskDialog there is no checkbox, and false is returned.
			return false;
		}

		private static bool OnTaskDialogCallback(Microsoft.WindowAPI.ActiveTaskDialog dialog, Microsoft.WindowAPI.TaskDialogNotificationArgs args, object callbackData)
		{
			// Returning true marks the hyperlink notification as handled; other notifications
			// return false.
			if (args.Notification == Microsoft.WindowAPI.TaskDialogNotification.HyperlinkClicked) {
				OpenManualPage("Error", args.Hyperlink);
				return true;
			}
			return false;
		}

		/// <summary>
		/// メッセージボックスを表示
		/// </summary>
		/// <param name="message">メッセージ</param>
		/// <param name="title">メッセージボックスのタイトル。</param>
		/// <param name="action">ボタンに表示する操作名</param>
		internal static bool AskYesNo(LocalizedMessage message, string title, string action)
		{
			// No extra content, and the default button is the affirmative one.
			return AskYesNo(message, null, title, false, action);
		}

		/// <summary>
		/// メッセージボックスを表示
		/// </summary>
		/// <param name="message">メッセージ</param>
		/// <param name="content">詳細</param>
		/// <param name="title">メッセージボックスのタイトル。</param>
		/// <param name="defaultNo">既定ボタンを「しない」にするならtrue</param>
		/// <param name="action">ボタンに表示する操作名</param>
		internal static bool AskYesNo(LocalizedMessage message, string content, string title, bool defaultNo, string action)
		{
			if (Microsoft.WindowAPI.TaskDialog.IsAvailableOnThisOS) {
				// defaultNo maps to default index 1. Only choosing button 0 returns true; any
				// other result counts as no.
				return ShowChoiceDialog(message, content, title, ((defaultNo != false) ? 1 : 0), new string[] { action + "する(&Y)", action + "しない(&N)" }) == 0;
			}

			string text = message.Render();
			if (!string.IsNullOrEmpty(content)) {
				text = text + "\n" + content;
			}
			return ShowYesNoMessageBox((LocalizedMessage)text, title, defaultNo);
		}

		/// <summary>
		/// メッセージボックスを表示
		/// </summary>
		/// <param name="message">メッセージ</param>
		/// <param name="content">詳細</param>
		/// <param name="title">メッセージボックスのタイトル。</param>
		/// <param name="defaultNo">既定ボタンを「キャンセル」にするならtrue</param>
		/// <param name="action">ボタンに表示する操作名</param>
		internal static bool AskConfirmOrCancel(LocalizedMessage message, string content, string title, bool defaultNo, string action)
		{
			if (Microsoft.WindowAPI.TaskDialog.IsAvailableOnThisOS) {
				// Same as AskYesNo except that the second button is labelled Cancel; the fallback
				// MessageBox still shows Yes and No.
				return ShowChoiceDialog(message, content, title, ((defaultNo != false) ? 1 : 0), new string[] { action + "する(&Y)", "キャンセル(&N)" }) == 0;
			}

			string text = message.Render();
			if (!string.IsNullOrEmpty(content)) {
				text = text + "\n" + content;
			}
			return ShowYesNoMessageBox((LocalizedMessage)text, title, defaultNo);
		}

		private static bool ShowYesNoMessageBox(LocalizedMessage message, string title, bool defaultNo)
		{
			// Button2 is the No button in a YesNo box.
			System.Windows.Forms.MessageBoxDefaultButton defaultButton = defaultNo ? System.Windows.Forms.MessageBoxDefaultButton.Button2 : System.Windows.Forms.MessageBoxDefaultButton.Button1;
			return System.Windows.Forms.MessageBox.Show(message.Render(), title, System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Question, defaultButton) == System.Windows.Forms.DialogResult.Yes;
		}

		/// <summary>
		/// メッセージボックスを表示
		/// </summary>
		/// <param name="message">メッセージ</param>
		/// <param name="title">メッセージボックスのタイトル。</param>
		/// <param name="action">ボタンに表示する操作名</param>
		internal static System.Windows.Forms.DialogResult AskYesNoCancel(LocalizedMessage message, string title, string action)
		{
			return AskYesNoCancel(message, null, title, action);
		}

		/// <summary>
		/// メッセージボックスを表示
		/// </summary>
		/// <param name="message">メッセージ</param>
		/// <param name="content">詳細</param>
		/// <param name="title">メッセージボックスのタイトル。</param>
		/// <param name="action">ボタンに表示する操作名</param>
		internal static System.Windows.Forms.DialogResult AskYesNoCancel(LocalizedMessage message, string content, string title, string action)
		{
			// No TaskDialog check is needed here, because ShowChoiceDialog falls back to a
			// YesNoCancel MessageBox.
			int num = ShowChoiceDialog(message, content, title, new string[]
			{
				action + "する(&Y)",
				action + "しない(&N)",
				"キャンセル(&C)"
			});
			// Index 0 maps to Yes and 1 to No; anything else, including a closed dialog, maps to
			// Cancel.
			switch (num) {
			case 0:
				return System.Windows.Forms.DialogResult.Yes;
			case 1:
				return System.Windows.Forms.DialogResult.No;
			default:
				return System.Windows.Forms.DialogResult.Cancel;
			}
		}

		/// <summary>
		/// メッセージボックスを表示
		/// </summary>
		internal static int ShowChoiceDialog(LocalizedMessage message, string content, string title, params string[] buttons)
		{
			return ShowChoiceDialog(message, content, title, 0, buttons);
		}

		/// <summary>
		/// メッセージボックスを表示
		/// </summary>
		internal static int ShowChoiceDialog(LocalizedMessage message, string content, string title, int defaultIndex, params string[] buttons)
		{
			string text = message.Render();
			if (Microsoft.WindowAPI.TaskDialog.IsAvailableOnThisOS) {
				Microsoft.WindowAPI.TaskDialog taskDialog = new Microsoft.WindowAPI.TaskDialog();
				taskDialog.WindowTitle = title;
				taskDialog.MainInstruction = text;
				taskDialog.Content = content;
				taskDialog.CustomMainIcon = TalroRix.Contexer.Properties.Resources.HelpIcon;
				// Button ids are offset by 100, so button j has id j+100, and subtracting 100 from
				// the result gives back the index. With three buttons the ids are 100 to 102, and
				// picking the second returns 1.
				Microsoft.WindowAPI.TaskDialogButton[] array = new Microsoft.WindowAPI.TaskDialogButton[buttons.Length];
				for (int j = 0; j < buttons.Length; j++) {
					Microsoft.WindowAPI.TaskDialogButton taskDialogButton;
					taskDialogButton = default;
					taskDialogButton.ButtonId = j + 100;
					taskDialogButton.ButtonText = buttons[j];
					array[j] = taskDialogButton;
				}
				System.Media.SystemSounds.Question.Play();
				taskDialog.Buttons = array;
				// The default index is offset the same way, so 0 selects the first button.
				taskDialog.DefaultButton = defaultIndex + 100;
				try {
					// If the native call is missing, control falls through to the MessageBox path
					// below.
					return taskDialog.Show(System.Windows.Forms.Form.ActiveForm) - 100;
				} catch (EntryPointNotFoundException) {
					// このコードでリンクエラーが発生するのは、ネイティブライブラリが参照できない場合のみ。
				}
			}

			if (!string.IsNullOrEmpty(content)) {
				text = text + System.Environment.NewLine + content;
			}
			// The fallback ignores the custom labels. Two buttons become a Yes/No box whose
			// default is No unless defaultIndex is 0; any other count becomes Yes/No/Cancel, and
			// defaultIndex is ignored.
			if (buttons.Length == 2) {
				if (!ShowYesNoMessageBox((LocalizedMessage)text, title, defaultIndex != 0)) {
					return 1;
				}
				return 0;
			} else {
				System.Windows.Forms.DialogResult dialogResult = System.Windows.Forms.MessageBox.Show(text, title, System.Windows.Forms.MessageBoxButtons.YesNoCancel, System.Windows.Forms.MessageBoxIcon.Question);
				switch (dialogResult) {
				case System.Windows.Forms.DialogResult.Yes:
					return 0;
				case System.Windows.Forms.DialogResult.No:
					return 1;
				default:
					// Cancel, or closing the box, maps to index 2.
					return 2;
				}
			}
		}

		/// <summary>
		/// メッセージボックスを表示
		/// </summary>
		internal static int ShowChoiceDialogWithCheckbox(LocalizedMessage message, string content, string title, ref bool dontAskAgain, params string[] buttons)
		{
			string text = message.Render();
			// The incoming value is discarded, so the checkbox always starts unchecked. It stays
			// false on the MessageBox fallback.
			dontAskAgain = false;
			if (Microsoft.WindowAPI.TaskDialog.IsAvailableOnThisOS) {
				Microsoft.WindowAPI.TaskDialog taskDialog = new Microsoft.WindowAPI.TaskDialog();
				taskDialog.WindowTitle = title;
				taskDialog.MainInstruction = text;
				taskDialog.Content = content;
				taskDialog.MainIcon = Microsoft.WindowAPI.TaskDialogIcon.Warning;
				Microsoft.WindowAPI.TaskDialogButton[] array = new Microsoft.WindowAPI.TaskDialogButton[buttons.Length];
				for (int j = 0; j < buttons.Length; j++) {
					Microsoft.WindowAPI.TaskDialogButton taskDialogButton;
					taskDialogButton = default;
					taskDialogButton.ButtonId = j + 100;
					taskDialogButton.ButtonText = buttons[j];
					array[j] = taskDialogButton;
				}
				taskDialog.Buttons = array;
				try {
					taskDialog.VerificationFlagChecked = dontAskAgain;
					taskDialog.VerificationText = "今後は確認しない";
					taskDialog.CustomMainIcon = TalroRix.Contexer.Properties.Resources.HelpIcon;
					System.Media.SystemSounds.Question.Play();
					// The checkbox state comes back through dontAskAgain, and the result is offset
					// by 100 as in ShowChoiceDialog.
					return taskDialog.Show(System.Windows.Forms.Form.ActiveForm, out dontAskAgain) - 100;
				} catch (EntryPointNotFoundException) {
					// このコードでリンクエラーが発生するのは、ネイティブライブラリが参照できない場合のみ。
				}
			}

			if (!string.IsNullOrEmpty(content)) {
				text = text + System.Environment.NewLine + content;
			}
			if (buttons.Length == 2) {
				// The fallback always defaults to Yes; this overload has no default-index
				// parameter.
				if (!ShowYesNoMessageBox((LocalizedMessage)text, title, false)) {
					// No
					return 1;
				}
				// Yes
				return 0;
			} else {
				System.Windows.Forms.DialogResult dialogResult = System.Windows.Forms.MessageBox.Show(text, title, System.Windows.Forms.MessageBoxButtons.YesNoCancel, System.Windows.Forms.MessageBoxIcon.Question);
				switch (dialogResult) {
				case System.Windows.Forms.DialogResult.Yes:
					return 0;
				case System.Windows.Forms.DialogResult.No:
					return 1;
				default:
					return 2;
				}
			}
		}

		/// <summary>
		/// マニュアルのページへ移動
		/// </summary>
		internal static void OpenManualPage(string topic)
		{
			OpenManualPage(topic, null);
		}

		/// <summary>マニュアルの指定コードのページへ移動</summary>
		internal static void OpenManualPage(string topic, string code)
		{
			System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
			if (!string.IsNullOrEmpty(topic)) {
				// The topic is reduced to go= followed by the 32 lowercase hex digits of its MD5
				// hash. The code parameter is appended only when a topic is given.
				byte[] bytes = System.Text.Encoding.ASCII.GetBytes(topic);
				System.Security.Cryptography.MD5CryptoServiceProvider mD5CryptoServiceProvider = new System.Security.Cryptography.MD5CryptoServiceProvider();
				byte[] array = mD5CryptoServiceProvider.ComputeHash(bytes);
				stringBuilder.Append("go=");
				for (int i = 0; i < array.Length; i++) {
					byte hashByte = array[i];
					stringBuilder.Append(hashByte.ToString("x2"));
				}
				if (!string.IsNullOrEmpty(code)) {
					stringBuilder.Append("&code=" + code);
				}
			}
			try {
				// For topic Error and code CTS-1E, the query is the go hash, then &code=CTS-1E,
				// then the p and ver parameters. Any exception from the launch is swallowed.
				System.Diagnostics.Process.Start("https://talrorix.example/manuals/?" + stringBuilder.ToString() + "&p=ct&ver=" + ProductVersion);
			} catch (Exception) {
				// ok
			}
		}
		#endregion メッセージボックス


		#region データフォルダ

		/// <summary>
		/// システムバージョン
		/// </summary>
		public static string ProductVersion {
			get {
				// Reflection runs on every access; the value is not cached.
				object[] customAttributes = typeof(Startup).Assembly.GetCustomAttributes(typeof(System.Reflection.AssemblyFileVersionAttribute), false);
				if (customAttributes.Length == 0) {
					return "0.0.0";
				}
				System.Reflection.AssemblyFileVersionAttribute assemblyFileVersionAttribute = customAttributes[0] as System.Reflection.AssemblyFileVersionAttribute;
				string[] array = assemblyFileVersionAttribute.Version.Split(new char[] { '.' });
				if (array.Length > 3 && array[3] != "0") {
					return assemblyFileVersionAttribute.Version;
				}
				return string.Format("{0}.{1}.{2}", array[0], array[1], array[2]);
			}
		}

		/// <summary>
		/// メッセージボックス用のタイトル
		/// </summary>
		public static string ProductCaption {
			// Uses the ProductName field, so renaming the product changes every dialog title that
			// relies on this.
			get { return ProductName + " " + ProductVersion; }
		}

		/// <summary>
		/// @return キャッシュフォルダのフルパス
		/// </summary>
		internal static string GetCacheFolder()
		{
			return GetDataSubfolder("cache");
		}

		/// <summary>
		/// データフォルダでのフォルダのパスを得る。
		/// パスが無ければ作成する
		/// </summary>
		internal static string GetDataSubfolder(string name)
		{
			// DataFolder is read on each call, so folders follow Main's choice between the shared
			// and the per-user location.
			string text = Path.Combine(DataFolder, name);
			// The folder is created on every call if it is missing, so callers can write to the
			// returned path straight away.
			PermissionHelper.EnsureDirectoryExists(text);
			return text;
		}

		/// <summary>
		/// @return ユーザー格納領域のフォルダのフルパス
		/// </summary>
		internal static string GetDefaultCacheFolder()
		{
			// The folder is named after the current site id.
			return GetDataSubfolder(SiteContext.SiteId);
		}

		/// <summary>
		/// サーバリモート使用可能か
		/// </summary>
		public static bool HasEditionAccess {
			get { return MainForm.IsLicensed(ContextKind.Server) || LicenseService.IsSubLicenseValid(ProductVendorInfo.otf); }
		}

		/// <summary>
		/// 製品名が変更されているか
		/// </summary>
		public static bool IsCustomProductName {
			// True only when ProductName has been set to something other than the resource title;
			// Main uses this to decide about the splash.
			get { return ProductName != SystemTitle; }
		}

		/// <summary>
		/// ネットワーク使用可能か
		/// </summary>
		public static bool IsNetworkAvailable {
			get { return System.Net.NetworkInformation.NetworkInterface.GetIsNetworkAvailable(); }
		}
		#endregion データフォルダ


		#region 例外ログ

		/// <summary>
		/// Windows標準error発生時
		/// </summary>
		static void OnThreadException(object sender, System.Threading.ThreadExceptionEventArgs e)
		{
			Exception ex = e.Exception;
			// ObjectDisposedException on the UI thread is dropped without a message.
			if (ex is ObjectDisposedException) {
				return;
			}
			ReportException("", ex, false);
		}

		/// <summary>
		/// 補足されていない例外の発生時
		/// </summary>
		static void OnUnhandledException(object sender, UnhandledExceptionEventArgs e)
		{
			Exception ex = (Exception)e.ExceptionObject;
			// The prefix marks unhandled exceptions in the message, and IsTerminating decides the
			// fallback code.
			ReportException("ハンドルされない", ex, e.IsTerminating);
		}

		/// <summary>
		/// エラーの場合
		/// </summary>
		/// <param name="prefix">メッセージの接頭辞</param>
		/// <param name="exception">例外</param>
		/// <param name="isTerminating">プロセスが終了するならtrue</param>
		static void ReportException(string prefix, Exception exception, bool isTerminating)
		{
			string evnno;
			// Type checks come before isTerminating, so a terminating NullReferenceException still
			// gets its own code. ObjectDisposedException derives from InvalidOperationException,
			// so on this path it is reported with the InvalidOperationException code.
			if (exception is NullReferenceException) {
				evnno = "CTG-997X";
			} else if (exception is IndexOutOfRangeException) {
				evnno = "CTG-998X";
			} else if (exception is InvalidOperationException) {
				evnno = "CTG-996X";
			} else if (isTerminating) {
				evnno = "CTG-909X";
			} else {
				evnno = "CTG-999X";
			}
			string text = LoggingService.DescribeException(exception, false);
			text += GetFilteredStackTrace(exception);
			string message = prefix + "例外が発生しました。\n詳細:" + text;
			// The box is shown before logging, and logging happens only while the main window
			// exists and is not disposed.
			System.Windows.Forms.MessageBox.Show("[" + evnno + "] " + message, ProductCaption, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
			if (mainWindow != null && !mainWindow.IsDisposed) {
				mainWindow.GetService<LoggingService>().Error(evnno, message + " " + ProductCaption, null);
			}
		}

		/// <summary>
		/// @return スタックトレースのうちアプリケーションのコードの行を優先して返す。
		/// </summary>
		internal static string GetFilteredStackTrace(Exception exception)
		{
			string text;
			// The trace is split on carriage returns only. Each line is trimmed and split at its
			// first space, so a frame reading "at TalroRix.X.Y()" matches.
			string[] array = (text = exception.StackTrace).Split(new char[] { '\r' });
			for (int i = 0; i < array.Length; i++) {
				string[] array2 = array[i].Trim().Split(new char[]{' '}, 2);
				if (array2.Length > 1) {
					if (array2[1].StartsWith("TalroRix")) {
						text = "\n" + array[i].Trim();
						break;
					}
				}
			}
			// The result is the first application frame, with a leading newline; when no frame
			// matches, the whole stack trace is returned.
			return text;
		}
		#endregion 例外ログ


		#region 一時ファイル

		/// <summary>
		/// 個別プロセス上でのユニークなシーケンスコード自動生成時採番値
		/// </summary>
		internal static uint NextSequenceId {
			get {
				// The counter is incremented before it is returned, so the first value is 1.
				sequenceCounter += 1U;
				return sequenceCounter;
			}
		}
		#endregion 一時ファイル


		#region リモートフォルダ

		/// <summary>
		/// 実行ファイルのフルパス。
		/// </summary>
		public static string AssemblyPath {
			// This is the full path of the loaded main assembly, used for the ini name, the manual
			// link and the Explorer relaunch.
			get { return typeof(Startup).Assembly.Location; }
		}

		/// <summary>
		/// 実行プロセスが32bitかどうか。
		/// </summary>
		public static bool Is32BitProcess {
			// IntPtr.Size is 4 in a 32-bit process, and 4 × 8 = 32.
			get { return System.IntPtr.Size * 8 == 32; }
		}
		#endregion リモートフォルダ


		#region フィールド

		/// <summary>製品名</summary>
		internal static string ProductName = SystemTitle;
		/// <summary>データフォルダ</summary>
		internal static string DataFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\TalroRix\Contexer";
		/// <summary>
		/// 共有データフォルダに書き込めない場合のローカルのデータフォルダ
		/// </summary>
		internal static string LocalDataFolder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\TalroRix\Contexer";
		/// <summary>ライセンス管理</summary>
		internal static readonly LicenseManager LicenseService = new LicenseManager();
		/// <summary>設定iniファイル名</summary>
		internal static string IniFileName = "Contexer.ini";

		/// <summary>プロセスごとのクッキーを保持するコンテナ</summary>
		internal static System.Net.CookieContainer Cookies = new System.Net.CookieContainer();

		/// <summary>
		/// Userエージェント文字列
		/// </summary>
		public static string UserAgent = "Contexer/" + ProductVersion;
		#endregion フィールド
	}
}
