/*
 * Drives the app's file jobs through the same ribbon entry points a user would use: save as,
 * close, reopen by drop, open from a site or a link file, import, new from a template, and exit.
 * Each test builds or saves a small app with the programmatic API, then runs the main form through
 * AppHost.Run and invokes ribbon commands by reflection through Click. A responder callback
 * answers the modal windows that appear, and the test body steers it between steps by changing
 * captured variables such as dialogFile and answer. Pump keeps messages flowing until a save,
 * import or open has finished. Global settings such as the license level and the site URL are put
 * back in finally blocks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace TalroRix.Contexer.Tests
{
	/// <summary>
	/// 業務アプリの開閉・保存・新規作成・取り込み・書き出しを、利用者がリボンで行うのと同じ入口から確かめます。
	/// </summary>
	public class AppJobsTests
	{
		/// <summary>MainForm のリボンのコマンドを実行します(リボンでクリックしたときと同じく ExecuteEvent を発生させる)。</summary>
		private static void Click(MainForm form, string field)
		{
			// The command field is looked up by its private name. If the field is renamed,
			// GetValue is called on null and throws, so a failure here points to the field name.
			// Execute is then invoked with a single null argument, the way the ribbon raises it.
			object control = typeof(MainForm).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form);
			control.GetType().GetMethod("Execute", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(control, new object[] { null });
		}

		/// <summary>条件が満たされるまで(最長 timeout ミリ秒)メッセージを処理します。</summary>
		internal static bool Pump(Func<bool> until, int timeout = 10000)
		{
			// The deadline is wall-clock time. The condition is checked before the deadline, so a
			// condition that is already true returns true without pumping any messages. A timeout
			// returns false, and callers pass that to Assert.True with a message.
			DateTime end = DateTime.Now.AddMilliseconds(timeout);
			while (!until())
			{
				if (DateTime.Now > end)
					return false;
				// DoEvents lets queued messages, such as modal dialogs and completion callbacks,
				// run on this thread. The 20 ms sleep keeps the loop from spinning.
				Application.DoEvents();
				System.Threading.Thread.Sleep(20);
			}
			return true;
		}

		/// <summary>サイトとの送受信中に出る進み具合の画面(終わると閉じる)</summary>
		private const string DownloadProgress = "ダウンロードしています...";

		/// <summary>Mono のファイルの画面(保存・開く)にファイル名を入れて確定します。ほかの画面には答えません。</summary>
		private static bool AnswerFileDialog(Form open, string fileName)
		{
			// Only Mono's nested common-dialog form is matched, by its full type name. A null
			// fileName returns false, so the responder falls through to the message-box handler.
			// Tests set dialogFile to null after a save so that a later file dialog is not
			// answered with a stale path.
			if (open.GetType().FullName != "System.Windows.Forms.CommonDialog+DialogForm" || fileName == null)
				return false;
			List<Control> all = AppHost.AllControls(open).ToList();
			// The name box is the first control whose exact type is ComboBox, not a subclass, in
			// DropDown style. First throws if the dialog's layout has no such box.
			ComboBox name = all.OfType<ComboBox>().First(c => c.GetType() == typeof(ComboBox) && c.DropDownStyle == ComboBoxStyle.DropDown);
			name.Text = fileName;
			all.OfType<Button>().First(b => b.Text == "Save" || b.Text == "Open").PerformClick();
			return true;
		}

		/// <summary>Mono のメッセージボックスの指定のボタンを押し、その文を asked に記録します。</summary>
		private static bool AnswerMessageBox(Form open, string button, List<string> asked)
		{
			if (open.GetType().Name != "MessageBoxForm")
				return false;
			// Ampersands are stripped so that a mnemonic label such as "&Yes" matches "Yes". If
			// the box has no such button, it is left open for the other handlers.
			Button target = AppHost.AllControls(open).OfType<Button>().FirstOrDefault(b => b.Text.Replace("&", "") == button);
			if (target == null)
				return false;
			// Records the title followed by every control's text, joined with spaces, so an entry
			// starts with the box title. Tests count the entries to know how many boxes appeared.
			asked.Add(open.Text + " " + string.Join(" ", AppHost.AllControls(open).Select(c => c.Text)));
			target.PerformClick();
			return true;
		}

		/// <summary>小さな業務アプリ(顧客パネルとシート)をプログラムの API で作ります。</summary>
		private static Context BuildSmallApp(Project project)
		{
			project.Name = "販売管理";
			Context customer = project.AddContext("顧客");
			// コード is added through EnsureProperty with true, and the reopen test later expects it
			// to be the entity's primary key. The three properties are added in the order the
			// tests assert: コード, 氏名, 登録日.
			customer.EnsureProperty("コード", Model.DataTypes.Integer, true);
			customer.AddProperty("氏名", Model.DataTypes.String);
			customer.AddProperty("登録日", Model.DataTypes.DateTime);
			Frame sheet = project.AddFrameUnique("一覧");
			// Attaching the sheet to the panel is what lets the reopen tests expect this sheet as
			// the active page.
			customer.Frame = sheet;
			return customer;
		}

		private static string NewTempFolder()
		{
			// Each call gets its own folder, named from a new GUID in "N" format (32 hex digits,
			// no hyphens), so parallel or repeated runs never share files.
			string dir = Path.Combine(Path.GetTempPath(), "t2-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			return dir;
		}

		/// <summary>
		/// 作った業務アプリを「名前を付けて保存」で保存し、「閉じる」で業務メニュー(スタート画面)へ戻ってから、
		/// そのファイルをスタート画面へドロップして開き直すと、同じ定義が読み込まれ、最近使ったファイルに載り、
		/// 入口のシートが表示されます。
		/// </summary>
		[Fact]
		public void SavedAppClosedToTheMenuReopensByDropWithTheSameDefinitions()
		{
			string dir = NewTempFolder();
			string path = Path.Combine(dir, "販売管理.ctp");
			string dialogFile = null;
			var asked = new List<string>();
			var result = AppHost.Run((form, r) =>
			{
				Context built = BuildSmallApp(form.Project);
				// 大文字小文字を区別しない絞り込み条件
				var condition = new ValueFilterCondition(built, FilterCondition.Occasion.Fixed);
				condition.TargetProperty = built.GetProperty("氏名");
				condition.Operator = ConditionOper.EQ;
				condition.ConstraintString = "abc";
				condition.IgnoreCase = true;
				built.ConditionList.Add(condition);
				// The project must be dirty. The save is detected when Dirty turns false.
				form.MarkModified();
				// Set before the click, so the save-as dialog that opens is filled with this path.
				dialogFile = path;
				Click(form, "bntSaveProjectAs");
				// The save may finish after the dialog closes, so the test pumps until the file
				// exists and the project is clean.
				Assert.True(Pump(() => File.Exists(path) && !form.Project.Dirty), "not saved");
				dialogFile = null;
				Assert.Equal(path, form.Project.AppFullPath);

				// Close shows one message box, which the responder answers Yes. asked must hold
				// exactly that one entry.
				Click(form, "bntCloseProject");
				Assert.Single(asked);
				Assert.Empty(form.Project.ContextClassList);
				StartupPanel start = AppHost.AllControls(form).OfType<StartupPanel>().Single(x => x.Visible);

				// Builds a FileDrop payload holding only the saved path, dropped at point (10, 10)
				// with no key state and the Copy effect.
				var drop = new DragEventArgs(new DataObject(DataFormats.FileDrop, new[] { path }), 0, 10, 10, DragDropEffects.Copy, DragDropEffects.Copy);
				// The protected OnDragDrop is called directly. The asserts that follow run
				// straight after it, so the drop is expected to load the app before returning.
				typeof(StartupPanel).GetMethod("OnDragDrop", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(start, new object[] { drop });
				Project p = form.Project;
				Assert.Equal("販売管理", p.Name);
				Assert.Equal(path, p.AppFullPath);
				Context customer = p.GetContext("顧客");
				Assert.NotNull(customer);
				Assert.Equal(new[] { "コード", "氏名", "登録日" }, customer.PropertyList.Select(x => x.Id).ToArray());
				Assert.Equal(new[] { Model.DataTypes.Integer, Model.DataTypes.String, Model.DataTypes.DateTime }, customer.PropertyList.Select(x => x.DataType).ToArray());
				Assert.Equal("コード", customer.EntityClass.PrimaryKey.Id);
				// Single checks that the one filter condition survived the round trip, including
				// its IgnoreCase flag.
				FilterCondition reloaded = customer.ConditionList.Single();
				Assert.Equal("氏名", reloaded.TargetProperty.Id);
				Assert.True(reloaded.IgnoreCase);
				Assert.Equal("一覧", customer.Frame?.Id);
				Assert.Same(customer.Frame, form.ActivePage);
				// Opening an app removes the start panel from the form's controls.
				Assert.DoesNotContain(start, AppHost.AllControls(form));
				Assert.Equal(path, SettingManager.GetStringList("Recents")[0]);
			}, open => AnswerFileDialog(open, dialogFile) || AnswerMessageBox(open, "Yes", asked));
			Assert.Empty(result.Dialogs);
			Assert.Empty(result.ThreadExceptions);
			Directory.Delete(dir, true);
		}

		/// <summary>
		/// デベロッパー版で「業務アプリを閉じる」と業務メニューへ戻り、リボンの「新規作成」が押せる状態になります。
		/// </summary>
		[Fact]
		public void ClosingTheAppToTheMenuEnablesNewApp()
		{
			// The license level is static, so it is saved here and restored in the finally block,
			// even when an assert fails.
			LicenseLevel installed = MainForm.currentLicense;
			bool enabled = false;
			var asked = new List<string>();
			var result = AppHost.Run((form, r) =>
			{
				MainForm.currentLicense = LicenseLevel.Developer;
				try
				{
					Click(form, "bntCloseProject");
					// Searches every ToolStrip for the item labelled 新規作成. Single throws if there
					// is none or more than one.
					enabled = AppHost.AllControls(form).OfType<ToolStrip>().SelectMany(s => s.Items.Cast<ToolStripItem>()).Single(i => i.Text == "新規作成").Enabled;
				}
				finally
				{
					MainForm.currentLicense = installed;
				}
			}, open => AnswerMessageBox(open, "Yes", asked));
			Assert.Single(asked);
			Assert.True(enabled);
			Assert.Empty(result.Dialogs);
		}

		/// <summary>
		/// サイトにログインして開いたスタート画面にはサイトの業務アプリ(getprojectlist)が並び、その1つを押すと
		/// サイトから取得(downsetting)されて MainForm に読み込まれます。変更して上書き保存すると、サイトへ
		/// アップロード(uploadsetting)されます。
		/// </summary>
		[Fact]
		public void StartScreenOpensASiteAppAndSavingUploadsItBack()
		{
			// The stub site is seeded with 在庫.ctp built by BuildSmallApp, so the project inside is
			// named 販売管理 even though the file is named 在庫.
			using (var server = new StubServer("SiteServer", folder =>
			{
				var app = new Project(null);
				BuildSmallApp(app);
				new ProjectSerializer(app).SaveFile(Path.Combine(folder, "在庫.ctp"));
			}))
			{
				string served = Path.Combine(server.Folder, "在庫.ctp");
				// サイトの業務アプリの置き場所を作るときの Windows のアクセス権の設定(PermissionHelper)は Mono にないので、先に作っておく
				Directory.CreateDirectory(Path.Combine(Startup.DataFolder, "site1", "files"));
				// The site URL is global static state. The outer finally resets it to
				// SiteUrlDefault.
				SiteContext.SiteServerUrl = server.Url;
				try
				{
					// Logging in before the form starts is what makes the start panel list the
					// site's apps.
					Assert.True(SiteContext.Login("site1", "user1", "secret1"), "not signed in");
					var result = AppHost.Run((form, r) =>
					{
						StartupPanel start = AppHost.AllControls(form).OfType<StartupPanel>().Single();
						UiRun.AssertLaidOut(start, "GreetingLabel", "AccountLabel", "OpenButton", "UpdateButton");
						RibbonMenuButton tile = AppHost.AllControls(start).OfType<RibbonMenuButton>().Single(b => b.Text == "在庫");
						tile.PerformClick();
						// By the time PerformClick returns, the download progress window has
						// already closed.
						Assert.DoesNotContain(Application.OpenForms.Cast<Form>(), f => f.Text == DownloadProgress);
						Project p = form.Project;
						Assert.Equal("販売管理", p.Name);
						Assert.NotNull(p.GetContext("顧客"));
						Assert.True(p.IsSiteDownloadedApp);
						Assert.Same(p.GetContext("顧客").Frame, form.ActivePage);
						Assert.DoesNotContain(start, AppHost.AllControls(form));

						p.GetContext("顧客").AddProperty("電話", Model.DataTypes.String);
						form.MarkModified();
						// Because the project came from the site (IsSiteDownloadedApp), saving
						// over it sends it back. The file in the stub's folder is then reloaded to
						// confirm the new 電話 property.
						Click(form, "bntSaveProject");
						Assert.True(Pump(() => !p.Dirty), "not saved");
						var uploaded = new Project(null);
						new ProjectSerializer(uploaded).ApplyReader(ProjectSerializer.SectionFile.Load(served));
						Assert.NotNull(uploaded.GetContext("顧客").GetProperty("電話"));

						// 取得は止まったサーバーを飛ばして次のサーバーから行い、答えたサーバーを使い続ける
						var client = new ContexerWebClient();
						// Port 1 on loopback is not expected to answer. The client should move on
						// to the stub and keep using index 1.
						client.AddUrl("http://127.0.0.1:1/");
						client.AddUrl(server.Url);
						string copy = Path.Combine(server.Folder, "copy.ctp");
						// 保存後のアクセス権の設定(PermissionHelper)は Mono にないので、そこでの例外は問わない
						Exception acl = Record.Exception(() => client.DownloadToFile(new System.Collections.Specialized.NameValueCollection { { "mode", "downsetting" }, { "filename", "在庫.ctp" } }, copy));
						// Only a missing Windows permission API is tolerated. Any other exception
						// fails the test and prints its text.
						Assert.True(acl == null || acl is PlatformNotSupportedException, acl?.ToString());
						Assert.True(File.Exists(copy));
						Assert.Equal(1, client.ActiveUrlIndex);
					}, open => open.Text == DownloadProgress);
					Assert.Empty(result.Dialogs);
					Assert.Empty(result.ThreadExceptions);
				}
				finally
				{
					try
					{
						// Logout is attempted even after a failure, and its WebRequestException is
						// swallowed.
						SiteContext.Logout();
					}
					catch (WebRequestException)
					{
						// 本体の失敗を隠さない
					}
					SiteContext.SiteServerUrl = SiteContext.SiteUrlDefault;
				}
			}
		}

		/// <summary>
		/// 「開く」で選んだリンクファイル(.ctplnk)はリンク先の業務アプリを取得して開き、最近使ったファイルに載ります。
		/// 業務メニューへ戻った後、最近使ったファイルから選ぶと同じ業務アプリが開きます。
		/// </summary>
		[Fact]
		public void LinkFileOpensTheLinkedAppAndReopensFromRecentFiles()
		{
			string dir = NewTempFolder();
			string source = Path.Combine(dir, "src");
			Directory.CreateDirectory(source);
			var app = new Project(null);
			BuildSmallApp(app);
			new ProjectSerializer(app).SaveFile(Path.Combine(source, "在庫.ctp"));
			// A unique folder name under DataFolder receives the linked app when the link is
			// opened.
			string folder = "t2lnk-" + Guid.NewGuid().ToString("N");
			string link = Path.Combine(dir, "在庫.ctplnk");
			// The link names the target folder, the ctp file and a base URI. The trailing "/"
			// makes the file URI refer to the src directory, so 在庫.ctp is resolved inside it.
			File.WriteAllText(link, "<Contexer><Project folder=\"" + folder + "\" ctp=\"在庫.ctp\" base=\"" + new Uri(source + "/").AbsoluteUri + "\"/></Contexer>");
			// dialogFile is never reset here, so every file dialog in this test is answered with
			// the link path.
			string dialogFile = link;
			var asked = new List<string>();
			// リンクの取得先フォルダを作るときの Windows のアクセス権の設定(PermissionHelper)は Mono にないので、先に作っておく
			Directory.CreateDirectory(Path.Combine(Startup.DataFolder, folder));
			try
			{
				var result = AppHost.Run((form, r) =>
				{
					Click(form, "bntOpenProject");
					Assert.Equal("販売管理", form.Project.Name);
					Assert.NotNull(form.Project.GetContext("顧客"));
					// Recents records the link file itself, not the fetched ctp.
					Assert.Equal(link, SettingManager.GetStringList("Recents")[0]);

					Click(form, "bntCloseProject");
					Assert.Empty(form.Project.ContextClassList);
					// Reaches the recent-items command through two private fields:
					// MainForm.recentItemsMenu, then RecentFilesMenu.recentItems.
					object recentItems = typeof(RecentFilesMenu).GetField("recentItems", BindingFlags.Instance | BindingFlags.NonPublic)
						.GetValue(typeof(MainForm).GetField("recentItemsMenu", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form));
					var chosen = ((List<RibbonLib.RecentItemsPropertySet>)recentItems.GetType().GetProperty("RecentItems").GetValue(recentItems)).First(x => x.LabelDescription == link);
					// Executes the entry whose LabelDescription is the link path, as choosing it
					// in the ribbon's recent list would.
					recentItems.GetType().GetMethod("Execute", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(recentItems, new object[] { chosen });
					// Opening from the recent list may complete later, so the test pumps until the
					// 顧客 panel exists.
					Assert.True(Pump(() => form.Project.GetContext("顧客") != null), "not opened from the recent files");
					Assert.Same(form.Project.GetContext("顧客").Frame, form.ActivePage);
				}, open => AnswerFileDialog(open, dialogFile) || AnswerMessageBox(open, "Yes", asked));
				Assert.Empty(result.Dialogs);
				Assert.Empty(result.ThreadExceptions);
			}
			finally
			{
				// Both the temp folder and the fetched copy under DataFolder are removed, even
				// when an assert fails.
				Directory.Delete(dir, true);
				Directory.Delete(Path.Combine(Startup.DataFolder, folder), true);
			}
		}

		/// <summary>
		/// リボンの「インポート」で別の業務アプリファイルを選び、そのシートをチェックして取り込むと、シートとその
		/// パネル・項目が接頭辞付きで今の業務アプリに加わります(元からの定義はそのまま)。
		/// </summary>
		[Fact]
		public void ImportAddsTheCheckedSheetWithItsPanelsUnderThePrefix()
		{
			string dir = NewTempFolder();
			string source = Path.Combine(dir, "販売管理.ctp");
			var app = new Project(null);
			BuildSmallApp(app);
			new ProjectSerializer(app).SaveFile(source);
			bool answered = false;
			var result = AppHost.Run((form, r) =>
			{
				Project p = form.Project;
				// A panel added before the import lets the test check that the existing
				// definitions are kept.
				p.AddContext("受注").AddProperty("数量", Model.DataTypes.Integer);
				Click(form, "bntImport");
				Assert.True(Pump(() => p.GetFrame("取込_一覧") != null), "not imported");
				Assert.True(Pump(() => !Application.OpenForms.OfType<ImportForm>().Any()), "import dialog left open");
				Context imported = p.GetContext("取込_顧客");
				Assert.NotNull(imported);
				Assert.Equal(new[] { "コード", "氏名", "登録日" }, imported.PropertyList.Select(x => x.Id).ToArray());
				Assert.Same(p.GetFrame("取込_一覧"), imported.Frame);
				Assert.NotNull(p.GetContext("受注"));
				// The original name is absent because the panel was added only under the 取込_
				// prefix.
				Assert.Null(p.GetContext("顧客"));
				Assert.True(p.Dirty);
				// 取り込むパネルの接続先(ここでは Web)は、取り込み(ImportContext)と同じ複製で認証方式ごと写る
				WebDataSource web = new Project(null).CreateWebDataSource("web1");
				web.AuthType = "Basic";
				Assert.Equal("Basic", ((WebDataSource)p.CloneDataSource(web)).AuthType);
			}, open =>
			{
				if (AnswerFileDialog(open, source))
					return true;
				var import = open as ImportForm;
				// answered makes sure the import form is filled in only once. Later calls for it
				// return false.
				if (import == null || answered)
					return false;
				var list = (CheckedListBox)import.Controls.Find("ItemCheckedListBox", true)[0];
				// Until the list contains 一覧, the responder returns true without acting and leaves
				// the form open.
				if (!list.Items.Contains("一覧"))
					return true;
				answered = true;
				list.SetItemChecked(list.Items.IndexOf("一覧"), true);
				import.Controls.Find("PrefixTextBox", true)[0].Text = "取込";
				((Button)import.Controls.Find("ImportButton", true)[0]).PerformClick();
				return true;
			}, 40);
			Assert.True(answered, "no import dialog");
			Assert.Empty(result.Dialogs);
			Assert.Empty(result.ThreadExceptions);
			Directory.Delete(dir, true);
		}

		/// <summary>
		/// 「新規作成」の業務アプリへ、テンプレートとして公開された業務アプリからシートを取り込んで保存すると、
		/// 開き直したときテンプレートの業務アプリが読み込まれ(ProjectSerializer.LoadTemplates)、取り込んだ定義は
		/// そのテンプレートに結び付いたままです。
		/// </summary>
		[Fact]
		public void NewAppBuiltFromATemplateKeepsTheTemplateLinkWhenReopened()
		{
			string dir = NewTempFolder();
			string source = Path.Combine(dir, "販売管理.ctp");
			string target = Path.Combine(dir, "支店.ctp");
			var app = new Project(null);
			BuildSmallApp(app);
			app.AppCode = "APP-SALES";
			// The app is registered as its own template source and saved that way, so sheets
			// imported from it carry a template link.
			var templateSource = new AppTemplateSource(app);
			app.AppTemplateList.Add(templateSource);
			app.TemplateSource = templateSource;
			new ProjectSerializer(app).SaveFile(source);
			string dialogFile = source;
			bool answered = false;
			var asked = new List<string>();
			var result = AppHost.Run((form, r) =>
			{
				Click(form, "bntNewProject");
				Project p = form.Project;
				Assert.Empty(p.ContextClassList);
				// A freshly created app already has a current user group.
				Assert.NotNull(p.CurrentUserGroup);
				p.Name = "支店";
				Click(form, "bntImport");
				Assert.True(Pump(() => p.GetContext("顧客") != null), "not imported");
				// Single requires exactly one template entry whose No is not 0, and the imported
				// sheet must point to it.
				AppTemplate template = p.AppTemplateList.Single(t => t.No != 0);
				Assert.Same(template, p.GetFrame("一覧").Template);

				// Switched before save as, so the file dialog gets the new target rather than the
				// import source.
				dialogFile = target;
				Click(form, "bntSaveProjectAs");
				Assert.True(Pump(() => File.Exists(target) && !p.Dirty), "not saved");
				dialogFile = null;
				Click(form, "bntCloseProject");
				Assert.True(form.OpenFiles(new[] { target }));
				p = form.Project;
				Assert.Equal("支店", p.Name);
				// After reopening, the template entry is rebuilt from the saved file, including
				// the source project's name and AppCode, and the sheet is linked to it again.
				template = p.AppTemplateList.Single(t => t.No != 0);
				Assert.Equal("販売管理", template.ImportProject?.Name);
				Assert.Equal("APP-SALES", template.AppCode);
				Assert.Same(template, p.GetFrame("一覧").Template);
			}, open =>
			{
				if (AnswerFileDialog(open, dialogFile) || AnswerMessageBox(open, "Yes", asked))
					return true;
				var import = open as ImportForm;
				if (import == null || answered)
					return false;
				var list = (CheckedListBox)import.Controls.Find("ItemCheckedListBox", true)[0];
				if (!list.Items.Contains("一覧"))
					return true;
				answered = true;
				list.SetItemChecked(list.Items.IndexOf("一覧"), true);
				((Button)import.Controls.Find("ImportButton", true)[0]).PerformClick();
				return true;
			});
			Assert.Empty(result.Dialogs);
			Assert.Empty(result.ThreadExceptions);
			Directory.Delete(dir, true);
		}

		/// <summary>
		/// 終了するとき業務アプリの終了時(AppEnd)コマンドが実行され、失敗するとこのまま閉じるか尋ねます。
		/// 「いいえ」ならコンテキサーは開いたまま、「はい」なら閉じます。
		/// </summary>
		[Fact]
		public void ExitRunsTheAppEndCommandsAndAFailureAsksBeforeClosing()
		{
			// The responder reads answer each time it runs, so changing this variable changes the
			// reply to the next box.
			string answer = "No";
			var asked = new List<string>();
			bool closed = false;
			var result = AppHost.Run((form, r) =>
			{
				form.FormClosed += (s, e) => closed = true;
				BuildSmallApp(form.Project);
				UserCommand command = form.Project.CreateUserCommand("終了処理");
				command.Trigger = UserCommand.TriggerType.AppEnd;
				UserAction action = UserAction.Create(command, UserAction.ActionTypes.CallTranscription);
				// The action is given a modifier that the test expects to make the AppEnd command
				// fail, which triggers the prompt.
				action.Modifier = "ない連携";
				command.ActionList.Add(action);

				try
				{
					// Exit runs the failing command, and the box is answered No. The form must
					// stay open and visible with exactly one prompt recorded.
					Click(form, "exitButton");
					Assert.Single(asked);
					Assert.StartsWith("業務アプリの終了", asked[0]);
					Assert.False(closed);
					Assert.True(form.Visible);
				}
				finally
				{
					// From here on, boxes are answered Yes. The test then expects a second prompt
					// and the form to be closed once Run returns.
					answer = "Yes";
				}
			}, open => AnswerMessageBox(open, answer, asked));
			Assert.True(closed);
			Assert.Equal(2, asked.Count);
			Assert.Empty(result.Dialogs);
		}
	}
}
