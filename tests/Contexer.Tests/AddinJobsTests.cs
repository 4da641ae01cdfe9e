/*
 * Integration tests that start the application through AppHost.Run. Each test drives MainForm in a
 * first callback and answers forms as they open in a second callback, which returns true for the
 * forms it handles. Results are captured into locals inside the callbacks and asserted after Run
 * returns. StubServer instances are seeded with files in a folder and serve as the back ends for
 * the add-ins. Helper methods build panels (Context objects) and single-action "AddIn" user
 * commands, which run through UserCommandService. Server URLs and credentials are global
 * SettingManager values, so each test sets the ones it relies on.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace TalroRix.Contexer.Tests
{
	/// <summary>
	/// plugins/ のアドイン(002_TalroRixConnector の EvlaTia、ScmCompe、ZaltavioAddin)を MainForm が読み込み、
	/// 一覧し、呼び出すことを、stubs/RestServer と stubs/ZaltavioServer に対して確かめます。
	/// </summary>
	public class AddinJobsTests
	{
		/// <summary>
		/// Three item records served by the stub; firstRead must match them exactly, in id order.
		/// </summary>
		const string ItemsXml =
			"<table>" +
			"<Objects><items><id>1</id><name>apple</name><qty>3</qty></items></Objects>" +
			"<Objects><items><id>2</id><name>banana</name><qty>7</qty></items></Objects>" +
			"<Objects><items><id>3</id><name>cherry</name><qty>12</qty></items></Objects>" +
			"</table>";

		/// <summary>
		/// MainForm が plugins/ の３つのアドインを読み込んでアドインの管理画面に一覧し、EvlaTia のデータソースを挙げます。
		/// そのデータソースにしたパネルがサーバーのレコードを読み、挿入・変更・削除を書き戻して読み直し、
		/// 誤ったパスワードではログイン情報の誤りを知らせます。止まったサーバーへの1行の同期追加が例外で終わっても、
		/// パネルは書込み中のままになりません。
		/// </summary>
		[Fact]
		public void RestAddinIsListedAndItsPanelReadsWritesAndRefusesWrongPassword()
		{
			// The seed callback writes a tab-separated user/password file and the items table into
			// the stub's folder before it starts.
			using (var rest = new StubServer("RestServer", folder =>
			{
				File.WriteAllText(Path.Combine(folder, "users.txt"), "user1\tsecret\n");
				File.WriteAllText(Path.Combine(folder, "items.xml"), ItemsXml);
			}))
			{
				string[] files = null, addins = null, sources = null;
				string[] firstRead = null, secondRead = null, logs = null;
				// The flags start true so the final Assert.False checks fail if the callback never
				// reaches the code that sets them.
				bool written = false, wrongRead = true, busyAfterFailedInsert = true;
				Exception layout = null, insertError = null;
				var result = AppHost.Run((mainForm, r) =>
				{
					// リボンの「アドイン」と同じ処理で、アドインの管理画面を開く
					typeof(MainForm).GetMethod("mcAddinManager_ExecuteEvent", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(mainForm, new object[] { null, null });
					addins = mainForm.GetService<AddinManagerSerivce>().Addins.Select(a => a.Name).ToArray();
					sources = mainForm.DataManager.GetPanelPersistences().Select(p => p.DisplayName).ToArray();

					SettingManager.SetValue("RESTful.Server", rest.Url);
					SettingManager.SetValue("RESTful.UserName", "user1");
					SettingManager.SetValue("RESTful.Password", "secret");
					Context panel = RestPanel(mainForm);
					// The log text is passed as the assertion message, so a failed read shows the
					// logged reasons.
					Assert.True(mainForm.DataManager.ReadData(panel), Logs(mainForm));
					firstRead = Rows(panel);

					// Write permission must be on before records are added, changed or deleted.
					panel.Connection.IsPermissionWrite = true;
					ContextData added = panel.AddRecord();
					added["items.name"] = "date";
					added["items.qty"] = 1;
					ContextData banana = panel.ViewRecordList.First(d => (string)d["items.name"] == "banana");
					// Changes banana's qty from 7 to 70, which shows up as "2|banana|70" in
					// secondRead.
					Assert.True(banana.TrySetPropertyValue(70, panel.GetProperty("items.qty"), true));
					ContextData cherry = panel.ViewRecordList.First(d => (string)d["items.name"] == "cherry");
					Assert.True(panel.DeleteRecords(new[] { cherry }));
					// One WriteData call sends the insert (date), the update (banana) and the
					// delete (cherry) together. Its result is asserted later, with the logs as the
					// message.
					written = mainForm.DataManager.WriteData(panel);

					// A new panel is used so the re-read reflects only what the server now holds.
					Context again = RestPanel(mainForm);
					Assert.True(mainForm.DataManager.ReadData(again), Logs(mainForm));
					secondRead = Rows(again);

					// With the wrong password, ReadData must return false and log the account
					// error asserted below.
					SettingManager.SetValue("RESTful.Password", "wrong");
					wrongRead = mainForm.DataManager.ReadData(RestPanel(mainForm));
					logs = mainForm.GetService<LoggingService>().Logs.Select(l => l.Code + " " + l.Message).ToArray();

					// 止まったサーバーへの1行の同期追加は例外で終わっても、パネルを書込み中のままにしない
					SettingManager.SetValue("RESTful.Server", "http://127.0.0.1:1/");
					Context down = RestPanel(mainForm);
					// 読込みでアドインがサーバーの設定を読み直す(接続できずに例外で終わる)
					Record.Exception(() => mainForm.DataManager.ReadData(down));
					down.Connection.IsPermissionWrite = true;
					ContextData lost = down.AddRecord();
					lost["items.id"] = 4;
					lost["items.name"] = "fig";
					insertError = Record.Exception(() => mainForm.DataManager.InsertRecordToSource(lost, down.Connection));
					// Captured straight after the failed insert; it must be false so the panel is
					// not left marked as writing.
					busyAfterFailedInsert = down.Connection.IsWritingBusy;
				}, form =>
				{
					// Only the add-in manager form is handled here. It returns true after its list
					// is read, its layout is checked and it is closed.
					if (!(form is AddinManagerForm))
						return false;
					files = UiRun.Find<System.Windows.Forms.ListView>(form, "AddinListView").Items.Cast<System.Windows.Forms.ListViewItem>().Select(i => i.Text).ToArray();
					// The layout check's exception is captured rather than thrown inside the UI
					// callback, and asserted null after Run.
					layout = Record.Exception(() => UiRun.AssertLaidOut(form, "tabPage1", "tabPage2", "UninstallButton", "ReadMeButton", "cancelButton", "label2", "InstallAddinButton", "AutoInstallButton"));
					form.Close();
					return true;
				});
				Assert.Null(layout);
				Assert.Contains("TalroRix.Connector.dll", files);
				Assert.Contains("ScmCompe.dll", files);
				Assert.Contains("ZaltavioAddin.dll", files);
				Assert.Contains("管理センター", addins);
				Assert.Contains("SIまる", addins);
				Assert.Contains("IVI業務シナリオモデル", sources);
				Assert.Equal(new[] { "1|apple|3", "2|banana|7", "3|cherry|12" }, firstRead);
				Assert.True(written, string.Join("\n", logs ?? new string[0]));
				// The rows are sorted strings. Cherry is gone, and the new date row appears with
				// id 3.
				Assert.Equal(new[] { "1|apple|3", "2|banana|70", "3|date|1" }, secondRead);
				Assert.False(wrongRead);
				Assert.Contains(logs, l => l.Contains("IVIアカウントのログイン情報が正しくありません。"));
				Assert.IsAssignableFrom<System.Net.WebException>(insertError);
				Assert.False(busyAfterFailedInsert);
			}
		}

		/// <summary>
		/// One site, one member whose password is "secret", and subject 123, which matches the
		/// numeric part of the access codes below.
		/// </summary>
		const string ZaltavioXml =
			"<Zaltavio>" +
			"<Site><ID>1</ID><Name>山田製作所</Name></Site>" +
			"<Member><ID>1</ID><UserID>taro@example.com</UserID><Password>secret</Password><Name>山田太郎</Name><SiteID>1</SiteID></Member>" +
			"<Subject><ID>123</ID><Title>部品の見積</Title><PlannerID>1</PlannerID><State>Active</State><OnlyMember>1</OnlyMember><MemberIDs>1</MemberIDs></Subject>" +
			"</Zaltavio>";

		/// <summary>
		/// アドイン実行のアクションで SIまるアドインの SendFile を呼ぶと、ログイン画面で誤ったパスワードは
		/// プログラムの言葉で断られ、正しいパスワードでログインしてパネルのデータファイルを案件のメッセージに
		/// 添付して送ります。GetFile はそのファイルを受け取って別のパネルに読み込みます。
		/// アップロードの画面(ZaltavioForm)で打ち直したアクセスコードで作る送信のボタンは、そのコードのコンテキストにつながります。
		/// ダウンロードの画面で読めない CSV を受け取ると、そのわけを知らせ、読みかけのコンテキストを残しません。
		/// </summary>
		[Fact]
		public void ZaltavioAddinLogsInSendsPanelFileAndGetsItBack()
		{
			// 案件 123 には、読めない CSV (閉じない引用符) の添付 bad.csv もある
			using (var server = new StubServer("ZaltavioServer", folder =>
			{
				// Appends an attachment record for subject 123 before the closing tag, and stores
				// its content as bad.dat in the attachments folder.
				File.WriteAllText(Path.Combine(folder, "zaltavio.xml"), ZaltavioXml.Replace("</Zaltavio>", "<Attachment><SubjectID>123</SubjectID><FileCode>bad</FileCode><FileName>bad.csv</FileName><StoredName>bad.dat</StoredName><MessageID>0</MessageID></Attachment></Zaltavio>"));
				Directory.CreateDirectory(Path.Combine(folder, "attachments"));
				File.WriteAllText(Path.Combine(folder, "attachments", "bad.dat"), "name,qty\n\"bolt,40\n");
			}))
			{
				SettingManager.SetValue("Zaltavio.URL", server.Url);
				string[] received = null, downloadMessages = null;
				string createdCode = null;
				bool sent = false, got = false, typed = false, downloading = false;
				int leftover = -1;
				// Up to 3 login answers: the first uses a wrong password, later ones "secret", and
				// every one presses OK.
				var login = new ZaltavioLogin(3, attempt => attempt == 1 ? "wrong" : "secret", attempt => "okButton");
				// アップロードの画面で、アクセスコードを一致するパネルのもの(123-abc)から一致しないもの(123-def)に打ち直して作成する
				Func<System.Windows.Forms.Form, bool> uploadForm = form =>
				{
					if (form.GetType().Name != "ZaltavioForm")
						return false;
					// The first ZaltavioForm is the upload screen. A later one is treated as the
					// download screen only while downloading is set.
					if (!typed)
					{
						typed = true;
						// The code is set to the panel's code and then retyped, so the created
						// button must follow the second value, 123-def.
						form.Controls.Find("accessCoceTextBox", true)[0].Text = "123-abc";
						form.Controls.Find("accessCoceTextBox", true)[0].Text = "123-def";
						// BeginInvoke delays the click until this callback has returned.
						form.BeginInvoke((Action)(() => ((System.Windows.Forms.Button)form.Controls.Find("CreateButton", true)[0]).PerformClick()));
					}
					else if (downloading)
					{
						downloading = false;
						form.Controls.Find("accessCoceTextBox", true)[0].Text = "123-bad";
						form.BeginInvoke((Action)(() => { ((System.Windows.Forms.Button)form.Controls.Find("downLoadButton", true)[0]).PerformClick(); form.Close(); }));
					}
					// Every ZaltavioForm is claimed, even when neither branch acts on it.
					return true;
				};
				var result = AppHost.Run((mainForm, r) =>
				{
					Project project = mainForm.Project;
					Context panel = CsvPanel(project, "sales", "123-abc");
					ContextData row = panel.AddRecord();
					row["name"] = "bolt";
					row["qty"] = 40;
					row = panel.AddRecord();
					row["name"] = "nut";
					row["qty"] = 25;
					// 案件の番号が数字でないアクセスコードでは何も送らない
					Command(mainForm, "SendFile", CsvPanel(project, "other", "x-abc").Id, "x-abc");
					sent = Command(mainForm, "SendFile", panel.Id, "123-abc");
					string attachments = Path.Combine(server.Folder, "attachments");
					DateTime until = DateTime.Now.AddSeconds(20);
					// Polls for up to 20 seconds for an uploaded attachment file, pumping window
					// messages between checks.
					while (DateTime.Now < until && !(Directory.Exists(attachments) && Directory.GetFiles(attachments).Length > 0))
					{
						System.Windows.Forms.Application.DoEvents();
						System.Threading.Thread.Sleep(50);
					}

					Context back = CsvPanel(project, "received", "123-abc");
					got = Command(mainForm, "GetFile", back.Id, "123-abc");
					// Sorted so the comparison does not depend on the order in which rows are read
					// back.
					received = back.DataList.Select(d => d["name"] + "|" + d["qty"]).OrderBy(x => x).ToArray();

					// 作られた送信のボタンは、打ち直した 123-def につながるコンテキストを出力する
					Context upload = CsvPanel(project, "upload", "123-abc");
					upload.EnsureFrame();
					project.SelectedContext = upload;
					Command(mainForm, "Upload", "", "");
					// Finds the created add-in action whose parameter 2 is 123-def. Its parameter
					// 1 names the context whose access code is then read.
					UserAction created = project.userCommands.SelectMany(c => c.ActionList).FirstOrDefault(a => a.GetParameterString(2) == "123-def");
					createdCode = created == null ? null : project.GetContext(created.GetParameterString(1)).Connection.ParameterString;

					// ダウンロードの画面で読めない CSV を受け取ると、そのわけを知らせ、読みかけのコンテキストを残さない
					project.AddEntity("bad.csv");
					// Records the current dialog count so that only dialogs from the download are
					// counted.
					int before = r.Dialogs.Count;
					downloading = true;
					Command(mainForm, "Download", "", "");
					downloadMessages = r.Dialogs.Skip(before).ToArray();
					// Counts contexts left over from reading bad.csv, which must be zero.
					leftover = project.ContextClassList.Count(c => c.Id.StartsWith("bad.csv"));
				}, form => login.Answer(form) || uploadForm(form), 90);
				// The wrong password, then the correct one.
				Assert.Equal(2, login.Attempts);
				Assert.Contains(result.Dialogs, d => d.Contains("SIまるにログインできませんでした。"));
				Assert.Single(result.Dialogs, d => d.Contains("送信しました。"));
				Assert.True(sent, string.Join("\n", result.Dialogs));
				Assert.True(got, string.Join("\n", result.Dialogs));
				Assert.Equal(new[] { "bolt|40", "nut|25" }, received);
				Assert.Equal("123-def", createdCode);
				Assert.Single(downloadMessages);
				Assert.Equal(0, leftover);
			}
		}

		/// <summary>
		/// SIまるのサーバーに接続できないとき、ログイン画面の OK はログインできなかったことを知らせ、
		/// キャンセルすると SendFile は何も送らず、送信したとも知らせません。
		/// </summary>
		[Fact]
		public void ZaltavioLoginWithServerDownIsRefusedAndNothingIsSent()
		{
			// Port 9 on localhost is used as a server that cannot be reached.
			SettingManager.SetValue("Zaltavio.URL", "http://127.0.0.1:9/");
			// The first attempt presses OK and fails against the down server; the second presses
			// Cancel.
			var login = new ZaltavioLogin(2, attempt => "secret", attempt => attempt == 1 ? "okButton" : "cancelButton");
			var result = AppHost.Run((mainForm, r) =>
			{
				Context panel = CsvPanel(mainForm.Project, "sales", "123-abc");
				Command(mainForm, "SendFile", panel.Id, "123-abc");
			}, login.Answer, 60);
			Assert.Equal(2, login.Attempts);
			Assert.Contains(result.Dialogs, d => d.Contains("SIまるにログインできませんでした。"));
			Assert.DoesNotContain(result.Dialogs, d => d.Contains("送信しました。"));
			// No exception may escape onto the UI thread.
			Assert.Empty(result.ThreadExceptions);
		}

		/// <summary>
		/// アドイン実行のアクションで管理センター(ScmCompe)のアクションを呼ぶと、アドインはホストの ShowMessage で
		/// 答えます。初期化の前のオーダー生成は断られ、シートのない業務アプリの初期化は最初に足りないシートを知らせます。
		/// </summary>
		[Fact]
		public void ScmCompeActionsRunThroughAddInAction()
		{
			bool generated = false, initialized = false;
			var result = AppHost.Run((mainForm, r) =>
			{
				// Order matters: GenerateOrders runs before Initialization, so it must be refused
				// with the first dialog.
				generated = AddInCommand(mainForm, "管理センター", "GenerateOrders", "", "");
				initialized = AddInCommand(mainForm, "管理センター", "Initialization", "", "");
			});
			Assert.True(generated);
			Assert.True(initialized);
			// Exactly two dialogs, one per action, in call order.
			Assert.Equal(2, result.Dialogs.Count);
			Assert.Contains("初期化を実施してください。", result.Dialogs[0]);
			Assert.Contains("グループシートの設定がありません。", result.Dialogs[1]);
		}

		/// <summary>
		/// アドイン実行のアクションで管理センター(ScmCompe)の初期化、オーダー生成、シミュレーション、次期繰り越しを
		/// 業務アプリのシートに対して行うと、需要予測から受注オーダのレコード(分散 0 なので数量は予測どおり)、
		/// シミュレーションで出荷実績のレコードができます。
		/// </summary>
		[Fact]
		public void ScmCompeGeneratesOrdersIntoAppPanels()
		{
			string[] orders = null;
			int shipped = 0;
			var result = AppHost.Run((mainForm, r) =>
			{
				Project project = mainForm.Project;
				foreach (string sheet in ScmSheets)
				{
					ScmPanel(project, sheet);
				}
				// Arguments are name/value pairs, where "ID" sets the key and other names set
				// columns.
				Row(project, "グループ", "ID", "G1", "ＩＤ", "G1");
				Row(project, "プレイヤー", "ID", "P3", "プレイヤーＩＤ", "P3", "グループＩＤ", "G1", "ステージ", "3");
				Row(project, "品目マスタ", "ID", "3X", "品目", "3X", "販売価格", "100", "購入価格", "50", "必要工数", "1", "注文サイズ", "10", "注文偏差", "0");
				// Variance 0 and a forecast of 100 in each of columns 1 and 2.
				Row(project, "需要予測", "ID", "3X", "分散", "0", "1", "100", "2", "100");
				Assert.True(AddInCommand(mainForm, "管理センター", "Initialization", "", ""));
				Assert.True(AddInCommand(mainForm, "管理センター", "GenerateOrders", "", ""));
				orders = project.GetContext("受注オーダ").DataList.Select(d => d["品目"] + "|" + d["数量"] + "|" + d["プレイヤー"]).ToArray();
				Assert.True(AddInCommand(mainForm, "管理センター", "Simulation", "", ""));
				shipped = project.GetContext("出荷実績").DataList.Count;
				Assert.True(AddInCommand(mainForm, "管理センター", "NextPeriod", "", ""));
			});
			Assert.True(orders.Length > 0, string.Join("\n", result.Dialogs));
			Assert.All(orders, o => Assert.StartsWith("3X|", o));
			// The generated order quantities add up to exactly 100.
			Assert.Equal(100, orders.Sum(o => int.Parse(o.Split('|')[1])));
			Assert.True(shipped > 0);
			// The text after each dialog's last " OK " is compared, one entry per action in call
			// order.
			Assert.Equal(new[] { "初期化の実施", "受注オーダの生成", "シミュレーションの実施", "次期繰り越し処理を実施しました。" },
				result.Dialogs.Select(d => d.Substring(d.LastIndexOf(" OK ") + 4)).ToArray());
		}

		static readonly string[] ScmSheets = { "グループ", "プレイヤー", "工程マスタ", "品目マスタ", "設備マスタ", "品目構成", "受注オーダ", "購買オーダ", "生産オーダ",
			"在庫オーダ", "能力オーダ", "出荷実績", "生産実績", "在庫推移", "能力推移", "需要予測", "週", "評価指標計算" };

		static readonly string[] ScmColumns = { "ＩＤ", "プレイヤー", "品目", "数量", "日", "週", "輸送先", "設備", "設備費", "総売上", "総利益", "直接業務費",
			"直接材料費", "機会損失費", "在庫管理費", "分散", "能力", "実績", "購入価格", "販売価格", "設備ＩＤ", "設備ID", "結果", "注文偏差", "注文サイズ",
			"構成数", "構成品目", "指定設備", "必要工数", "工程", "増減", "在庫区分", "固定費", "可能数", "利用数", "優先度", "ロットサイズ", "リードタイム",
			"プレイヤーＩＤ", "ステージ", "グループＩＤ", "アイドル費係数", "1", "2", "3", "4", "5", "6", "7", "8", "9", "10" };

		/// <summary>
		/// 管理センターが読み書きする列を持つシートのパネル(主キー ID)を作ります。
		/// </summary>
		static void ScmPanel(Project project, string id)
		{
			// Every sheet gets a String "ID" property as its primary key.
			Context panel = project.AddContext(id, Context.UseType.Panel);
			Context.Property key = panel.AddProperty("ID", Model.DataTypes.String);
			panel.EntityClass.SetPrimaryKey(key.Attribute);
			foreach (string column in ScmColumns)
			{
				// 週の列は 1, 2 … の名前のまま(AddProperty は数字だけの名前を「項目1」にする)
				panel.AddProperty(column, column == "週" ? Model.DataTypes.Integer : Model.DataTypes.String).Id = column;
			}
			// Called after all properties are added, as the other panel helpers also do.
			panel.MakeContextClass();
		}

		static void Row(Project project, string panelId, params string[] values)
		{
			Context panel = project.GetContext(panelId);
			ContextData row = panel.AddRecord();
			// Values must come in name/value pairs.
			for (int i = 0; i < values.Length; i += 2)
			{
				if (values[i] == "ID")
					row.SetKeyValue(values[i + 1]);
				else
					row[values[i]] = values[i + 1];
			}
		}

		/// <summary>
		/// アクセスコードを入出力のパラメータにした CSV のパネル(name, qty)を作ります。
		/// </summary>
		/// <summary>
		/// SIまるのログイン画面(ZaltavioLoginDialog)に、回ごとのパスワードで答えて回ごとのボタンを押します(最大 max 回)。
		/// ボタンは画面監視の外で押すので、その間に出るメッセージボックスも閉じられます。
		/// </summary>
		sealed class ZaltavioLogin
		{
			/// <summary>
			/// max caps the number of answers; password and button choose the text and the button
			/// for each numbered attempt.
			/// </summary>
			readonly int max;
			readonly Func<int, string> password, button;
			/// <summary>
			/// Blocks a second answer while a queued click is still pending.
			/// </summary>
			bool answering;

			internal ZaltavioLogin(int max, Func<int, string> password, Func<int, string> button)
			{
				this.max = max;
				this.password = password;
				this.button = button;
			}

			internal int Attempts { get; private set; }

			internal bool Answer(System.Windows.Forms.Form form)
			{
				if (form.GetType().Name != "ZaltavioLoginDialog")
					return false;
				// After max attempts, or while a click is pending, the dialog is still claimed but
				// left alone.
				if (!answering && Attempts < max)
				{
					answering = true;
					// Attempts counts from 1, and that number is what the password and button
					// functions receive.
					int attempt = ++Attempts;
					form.Controls.Find("userIdTextBox", true)[0].Text = "taro@example.com";
					form.Controls.Find("passWordTextBox", true)[0].Text = password(attempt);
					form.BeginInvoke((Action)(() =>
					{
						((System.Windows.Forms.Button)form.Controls.Find(button(attempt), true)[0]).PerformClick();
						// Reset only after the click has run, so the next dialog can be answered.
						answering = false;
					}));
				}
				return true;
			}
		}

		static Context CsvPanel(Project project, string id, string accessCode)
		{
			// A unique id lets the same base name ("sales", "123-abc" panels) be used more than
			// once in a test.
			Context panel = project.AddContext(project.MakeUniqueContextId(id), Context.UseType.Panel);
			Context.ConnectionClass connection = panel.CreateConnection("CSV");
			// The access code is stored as the CSV connection's parameter string.
			connection.ParameterString = accessCode;
			connection.IsPermissionWrite = true;
			panel.AddProperty("name", Model.DataTypes.String);
			panel.AddProperty("qty", Model.DataTypes.Integer);
			panel.MakeContextClass();
			return panel;
		}

		/// <summary>
		/// SIまるアドインが作るボタンと同じ「アドイン実行」のアクション(0:アクション名, 1:パネル, 2:アクセスコード)を実行します。
		/// </summary>
		static bool Command(MainForm mainForm, string action, string panelId, string accessCode)
		{
			return AddInCommand(mainForm, "SIまる", action, panelId, accessCode);
		}

		/// <summary>
		/// 「アドイン実行」のアクション１つのコマンドを実行します。
		/// </summary>
		static bool AddInCommand(MainForm mainForm, string addin, string action, string parameter1, string parameter2)
		{
			// A unique command name per call, so repeated actions do not clash.
			UserCommand command = mainForm.Project.CreateUniqueCommand("AddIn" + action);
			UserAction ua = UserAction.Create(command, UserAction.ActionTypes.AddIn);
			// Modifier carries the add-in name; parameter 0 is the action, and parameters 1 and 2
			// are passed through.
			ua.Modifier = addin;
			ua.SetParameter(0, action);
			ua.SetParameter(1, parameter1);
			ua.SetParameter(2, parameter2);
			command.ActionList.Add(ua);
			// The test sees whatever ExecuteCommand returns as the outcome.
			return mainForm.GetService<UserCommandService>().ExecuteCommand(command);
		}

		/// <summary>
		/// 利用者がするように、パネルを作って入出力先を EvlaTia(_ivirest)の items にし、項目を定義します。
		/// </summary>
		static Context RestPanel(MainForm mainForm)
		{
			Project project = mainForm.Project;
			// Unique ids because RestPanel is called several times in one test.
			Context panel = project.AddContext(project.MakeUniqueContextId("items"), Context.UseType.Panel);
			Context.ConnectionClass connection = panel.CreateConnection("_ivirest");
			connection.Name = "items";
			Context.Property id = panel.AddProperty("items.id", Model.DataTypes.Integer);
			panel.AddProperty("items.name", Model.DataTypes.String);
			panel.AddProperty("items.qty", Model.DataTypes.Integer);
			panel.EntityClass.SetPrimaryKey(id.Attribute);
			// The connection's primary field is the same id property that is set as the entity's
			// key.
			connection.PrimaryField = id;
			// 定義画面(ContextForm)で決めたときと同じく、エンティティにパネルを登録する
			panel.MakeContextClass();
			return panel;
		}

		static string Logs(MainForm mainForm)
		{
			return string.Join("\n", mainForm.GetService<LoggingService>().Logs.Select(l => l.Code + " " + l.Message));
		}

		static string[] Rows(Context panel)
		{
			// Rows are joined as id|name|qty and sorted, so the comparison does not depend on
			// server order.
			return panel.ViewRecordList.Select(d => d["items.id"] + "|" + d["items.name"] + "|" + d["items.qty"]).OrderBy(s => s).ToArray();
		}
	}
}
