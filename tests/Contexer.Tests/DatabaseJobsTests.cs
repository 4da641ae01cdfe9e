/*
 * Runs the data-access layer and the connection settings dialog against live MariaDB and
 * PostgreSQL servers through ODBC data sources, with one theory row per server. Each test builds a
 * DataBase with NewDataBase and makes its own tables through the engine inside an AppHost.Run
 * callback. It then runs the code under test, drops the tables through Cleanup, and copies results
 * into locals that are asserted after the host returns. Setup opens the engine with SetTransaction
 * and closes it with CloseConnection before the code under test runs. The last fact checks the
 * engines' SQL text and type names without a server.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace TalroRix.Contexer.Tests
{
	/// <summary>
	/// データベース接続の設定(DbSettingForm)と RDB のパネルを、.ci/databases が用意する MariaDB と PostgreSQL に
	/// unixODBC のデータソース(contexer_mariadb, contexer_pg)を通して確かめます。MariaDB はプログラムの
	/// MySqlEngine、PostgreSQL は専用のエンジンがないので標準SQL(StandardSqlEngine)で扱います。
	/// </summary>
	public class DatabaseJobsTests
	{
		/// <summary>
		/// Shared connection values. Password is also the default argument of NewDataBase, and the
		/// tests compare it with the stored password and with the connection string the driver
		/// reports.
		/// </summary>
		const string Server = "127.0.0.1";
		const string DbName = "contexer_test";
		const string User = "contexer";
		const string Password = "contexer";
		/// <summary>同じデータベースで同時に走る別のテストの実行と表が重ならないよう、表名に付けます。</summary>
		static readonly string RunTag = "_" + System.Diagnostics.Process.GetCurrentProcess().Id;

		/// <summary>
		/// xUnit builds a new instance of the class for each test, so this registration runs before
		/// every test method.
		/// </summary>
		public DatabaseJobsTests()
		{
			OdbcMetaData.Register();
		}

		/// <summary>
		/// Gives a DataBase for an ODBC data source the shared login, server and database name;
		/// only the password can vary, which the unreachable-source test uses. The type argument
		/// picks the starting engine, and a caller can still switch it later with SetEngine.
		/// </summary>
		static DataBase NewDataBase(Project project, string dsn, DataBase.DbmsEngineType type, string password = Password)
		{
			DataBase db = project.CreateDataBase(dsn, type);
			db.UserName = User;
			db.Password = password;
			db.Location = Server;
			db.Name = DbName;
			// DbSettingForm の登録と同じく、設定を変えた後でエンジンを指定し直して接続文字列を作る
			db.SetEngine(db.Engine);
			return db;
		}

		/// <summary>
		/// Drops a table and ignores the DbException raised when it is not there. This lets the
		/// same helper run before a CREATE and again at cleanup; callers open the engine first.
		/// </summary>
		static void DropTable(DataBaseEngine engine, string table)
		{
			try
			{
				engine.NewCommand("DROP TABLE " + engine.QuoteTerm(table)).ExecuteNonQuery();
			}
			catch (DbException)
			{
				// まだ無い
			}
		}

		/// <summary>
		/// Opens the engine, drops each named table in order and closes the engine again. It is the
		/// last step of each test body, so it runs only when the body gets that far.
		/// </summary>
		static void Cleanup(DataBaseEngine engine, params string[] tables)
		{
			engine.EnsureOpen();
			foreach (string table in tables)
				DropTable(engine, table);
			engine.CloseConnection();
		}

		static string[] Rows(Context panel)
		{
			// Turns each visible record into code|name|qty|price and sorts the strings, so the
			// comparison does not depend on row order from the server. Decimals come back at the
			// column's scale: 1.5 reads as 1.500.
			return panel.ViewRecordList.Select(d => d["code"] + "|" + d["name"] + "|" + d["qty"] + "|" + d["price"]).OrderBy(s => s).ToArray();
		}

		/// <summary>
		/// 接続の設定画面で、誤ったパスワードの接続確認はドライバのエラーを示し、正しい設定では成功を示し、
		/// キー管理テーブルを指定して登録するとエンジン・接続文字列・キー管理の設定が接続に入ることを確かめます。
		/// </summary>
		[Theory]
		[InlineData("contexer_mariadb", "MySql", typeof(MySqlEngine), "Access denied")]
		[InlineData("contexer_pg", "StandardSQL", typeof(StandardSqlEngine), "password authentication failed")]
		public void SettingFormTestsConnectionAndRegistersEngineAndKeyTable(string dsn, string engineId, Type engineType, string badLoginText)
		{
			// keyTable is created before the dialog opens and typed into it. noKeyTable is only
			// named, to show that creating a key table is refused.
			string keyTable = "t5_keys" + RunTag, noKeyTable = "t5_nokey" + RunTag;
			DataBase db = null;
			// Each flag starts opposite to its expected value, so a body that stops early fails
			// the assertions.
			bool keyTableRefused = false, keyTableExists = true;
			// Lets the answer callback fill DbSettingForm only the first time it sees the form.
			bool driven = false;
			var messages = new List<string>();
			var result = AppHost.Run((mainForm, r) =>
			{
				Project project = mainForm.Project;
				// 既存のキー管理テーブル(エンジンの CREATE 文で作る)
				DataBase setup = NewDataBase(new Project(null), dsn, DataBase.DbmsEngineType.StandardSQL);
				setup.SetEngine(engineId);
				setup.Engine.SetTransaction();
				DropTable(setup.Engine, keyTable);
				DropTable(setup.Engine, noKeyTable);
				setup.Engine.CreateKeyValueTableCommand(keyTable).ExecuteNonQuery();
				setup.Engine.CloseConnection();

				// 「新規」と同じく接続先を作り(DSN がレジストリに無いので標準SQL)、設定画面を開く
				db = project.CreateDataBase(dsn, DataBase.DbmsEngineType.StandardSQL);
				using (var form = new DbSettingForm(project, Context.ConnectionClass.InputType.RDB))
				{
					form.ShowDialog(mainForm);
				}

				// キー管理テーブルの生成はライセンス(基本機能)が無ければ断る
				keyTableRefused = !mainForm.DataManager.entityPersistence.CreateKeyManagementTable(db, noKeyTable);
				db.Engine.EnsureOpen();
				// ExistsTable shows that the refused call left no table behind.
				keyTableExists = db.Engine.ExistsTable(noKeyTable, db);
				db.Engine.CloseConnection();
				Cleanup(db.Engine, keyTable);
			}, form =>
			{
				// Message boxes are described, closed and claimed with true. Their texts are
				// checked in order after the run.
				if (form.GetType().Name == "MessageBoxForm")
				{
					messages.Add(UiRun.Describe(form));
					form.Close();
					return true;
				}
				// Once driven is set, DbSettingForm is claimed without being filled again; any
				// other form gets false.
				if (!(form is DbSettingForm) || driven)
					return form is DbSettingForm;
				driven = true;
				// The steps are posted with BeginInvoke, so they run on the form's message loop
				// after this callback returns.
				form.BeginInvoke(new MethodInvoker(() =>
				{
					UiRun.AssertLaidOut(form, "RegisterButton", "CloseButton", "TestButton", "NewButton", "dataSourceLabel", "AuthGroupBox", "KeyTableGroupBox", "KeySyncCheckBox", "CreateKeyTableButton");
					UiRun.Find<TextBox>(form, "LocationTextBox").Text = Server;
					UiRun.Find<TextBox>(form, "DataBaseNameTextBox").Text = DbName;
					UiRun.Find<TextBox>(form, "UserNameTextBox").Text = User;
					// A wrong password comes first, so the first test click records the driver's
					// refusal. The correct password then records the success text as the second
					// message.
					UiRun.Find<TextBox>(form, "PasswordTextBox").Text = "wrong";
					ComboBox engines = UiRun.Find<ComboBox>(form, "EngineComboBox");
					// Picks the engine entry whose EngineId equals engineId. First throws if the
					// combo box has no such entry.
					engines.SelectedItem = engines.Items.Cast<DataBaseEngine.RdbEngineInfo>().First(i => i.EngineId == engineId);
					UiRun.Find<Button>(form, "TestButton").PerformClick();
					UiRun.Find<TextBox>(form, "PasswordTextBox").Text = Password;
					UiRun.Find<Button>(form, "TestButton").PerformClick();
					// Turns on key synchronisation with the pre-created table before register
					// writes the settings into db.
					UiRun.Find<CheckBox>(form, "KeySyncCheckBox").Checked = true;
					UiRun.Find<TextBox>(form, "KeyTableNameTextBox").Text = keyTable;
					UiRun.Find<Button>(form, "RegisterButton").PerformClick();
				}));
				return true;
			});
			Assert.True(driven);
			Assert.Empty(result.Dialogs);
			// Exactly two messages are expected, the failed and the successful connection test.
			// Their joined text is shown on failure.
			Assert.True(2 == messages.Count, string.Join("\n", messages));
			Assert.Contains(badLoginText, messages[0]);
			Assert.Contains("接続に成功しました。", messages[1]);
			Assert.IsType(engineType, db.Engine);
			Assert.Equal(Password, db.Password);
			// 開いた後の接続文字列からはドライバがパスワードを除く
			Assert.Equal("DSN=" + dsn + ";SERVER=" + Server + ";UID=" + User + ";DATABASE=" + DbName + ";", db.Engine.DbConnection.ConnectionString);
			Assert.True(db.IsSyncId);
			Assert.Equal(keyTable, db.KeyTableName);
			Assert.True(keyTableRefused);
			Assert.False(keyTableExists);
		}

		/// <summary>
		/// パネルの定義からエンジンの CREATE TABLE 文で表を作り、行を入れ、その表からパネルを作って読み、
		/// 挿入・変更・削除を書き戻して読み直します(表の一覧、主キー、列の型の読み取りを含む)。
		/// </summary>
		[Theory]
		[InlineData("contexer_mariadb", DataBase.DbmsEngineType.MySQL)]
		[InlineData("contexer_pg", DataBase.DbmsEngineType.StandardSQL)]
		public void TablePanelReadsWritesBackAndReadsAgain(string dsn, DataBase.DbmsEngineType type)
		{
			string table = "t5_items" + RunTag;
			// Filled inside the host callback and asserted after it returns.
			string[] names = null, keys = null, firstRead = null, secondRead = null, reloadedRead = null;
			Type reloadedEngine = null;
			string fieldTypes = null;
			bool written = false;
			var result = AppHost.Run((mainForm, r) =>
			{
				Project project = mainForm.Project;
				RdbPersistence rdb = mainForm.DataManager.entityPersistence;
				DataBase db = NewDataBase(project, dsn, type);
				DataBaseEngine engine = db.Engine;

				// 設計したパネル(書出しと同じ CREATE TABLE 文)
				Context design = project.AddContext("t5design", Context.UseType.Connect);
				// Four columns. ApplyKeyMapping runs on each property before the two string
				// columns are switched to VarChar.
				foreach (var p in new[] { ("code", Model.DataTypes.String), ("name", Model.DataTypes.String), ("qty", Model.DataTypes.Integer), ("price", Model.DataTypes.Decimal) })
				{
					Context.Property property = design.AddProperty(p.Item1, p.Item2);
					rdb.ApplyKeyMapping(property);
					// 文字列は利用者がパネルの設計で選ぶ varchar にする(既定の text に長さは付けられない)
					if (p.Item2 == Model.DataTypes.String)
						property.Mapping.RdbDataType = Model.RdbDataTypes.VarChar;
				}
				design.Connection.DataSource = db;
				design.Connection.Persistence = rdb;
				design.Connection.Name = table;
				// code is the single primary key; GetPrimaryKeys later must return exactly that
				// column.
				design.Connection.PrimaryKey = design.CreatePropertyKey(design.GetProperty("code"));
				engine.SetTransaction();
				DropTable(engine, table);
				// The column types this statement makes are read back through GetFieldInfos. A
				// varchar column reads as VarChar on MariaDB and as NVarChar on PostgreSQL.
				engine.NewCommand(engine.BuildCreateTableSql(design.Connection, mainForm.DataManager)).ExecuteNonQuery();
				foreach (var row in new[] { ("A1", "apple", 3, 1.5m), ("B2", "banana", 7, 0.25m), ("C3", "cherry", 12, 10m) })
				{
					// Placeholders {0} to {3} are bound in order to the DbParameterPair values,
					// each tagged with its model data type.
					engine.NewCommand("INSERT INTO " + engine.QuoteTerm(table) + " VALUES ({0},{1},{2},{3})",
						new DbParameterPair(row.Item1, Model.DataTypes.String), new DbParameterPair(row.Item2, Model.DataTypes.String),
						new DbParameterPair(row.Item3, Model.DataTypes.Integer), new DbParameterPair(row.Item4, Model.DataTypes.Decimal)).ExecuteNonQuery();
				}
				engine.CloseConnection();

				// The listed names must include the test's table.
				names = db.GetStoredNames(rdb);
				keys = db.SchemaReader.GetPrimaryKeys(table);
				// Each column is written as name:type:nullable. code reads as not nullable because
				// it is the primary key.
				fieldTypes = string.Join(",", db.SchemaReader.GetFieldInfos(table).Select(f => f.Name + ":" + f.DataType + ":" + f.AllowNull));

				// This panel is built from the table itself, not from the design context.
				Context panel = rdb.CreatePanel(project, db, table);
				Assert.NotNull(panel);
				Assert.True(rdb.Read(panel.Connection));
				firstRead = Rows(panel);

				// Writing needs IsPermissionWrite. A single Write then sends one insert (D4), one
				// update (B2 qty from 7 to 70) and one delete (C3).
				panel.Connection.IsPermissionWrite = true;
				ContextData added = panel.AddRecord();
				added["code"] = "D4";
				added["name"] = "date";
				added["qty"] = 1;
				added["price"] = 2.125m;
				ContextData banana = panel.ViewRecordList.First(d => (string)d["code"] == "B2");
				// The value is set with the final argument true, and the call must succeed.
				Assert.True(banana.TrySetPropertyValue(70, panel.GetProperty("qty"), true));
				ContextData cherry = panel.ViewRecordList.First(d => (string)d["code"] == "C3");
				Assert.True(panel.DeleteRecords(new[] { cherry }));
				written = rdb.Write(panel.Connection);

				// A fresh panel reads the table again, so the rows come from the database and not
				// from the edited panel. The expected rows are A1, B2 with 70, and D4.
				Context again = rdb.CreatePanel(project, db, table);
				Assert.True(rdb.Read(again.Connection));
				secondRead = Rows(again);

				// 業務アプリを保存して開き直しても、接続(エンジン)とパネルの表が残って読める
				string folder = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "t5db-" + Guid.NewGuid().ToString("N"));
				System.IO.Directory.CreateDirectory(folder);
				try
				{
					string path = System.IO.Path.Combine(folder, "app.ctp");
					new ProjectSerializer(project).SaveFile(path);
					// Loads the file into a new Project in the same steps as
					// DesignJobsTests.SaveAndReload. The reloaded DataBase and panel are then
					// looked up by the same names.
					Project reloaded = new Project(mainForm.DataManager);
					reloaded.ResetProject();
					reloaded.AppFullPath = path;
					new ProjectSerializer(reloaded).ApplyReader(ProjectSerializer.SectionFile.Load(path));
					reloadedEngine = reloaded.GetDataBase(dsn).Engine.GetType();
					Context reopened = reloaded.GetContext(again.Id);
					Assert.True(rdb.Read(reopened.Connection));
					reloadedRead = Rows(reopened);
				}
				finally
				{
					// Removes the temporary folder even when the reload or its read fails.
					System.IO.Directory.Delete(folder, true);
				}
				Cleanup(engine, table);
			});
			Assert.Contains(table, names);
			Assert.Equal(new[] { "code" }, keys);
			// Expected type names differ by server: VarChar and Decimal on MariaDB, NVarChar and
			// Numeric on PostgreSQL. qty is Int on both.
			Assert.Equal("code:" + (type == DataBase.DbmsEngineType.MySQL ? "VarChar" : "NVarChar") + ":False,name:" + (type == DataBase.DbmsEngineType.MySQL ? "VarChar" : "NVarChar") + ":True,qty:Int:True,price:" + (type == DataBase.DbmsEngineType.MySQL ? "Decimal" : "Numeric") + ":True", fieldTypes);
			Assert.Equal(new[] { "A1|apple|3|1.500", "B2|banana|7|0.250", "C3|cherry|12|10.000" }, firstRead);
			// If Write returned false, the dialogs raised during the run become the failure
			// message.
			Assert.True(written, string.Join("\n", result.Dialogs));
			Assert.Equal(new[] { "A1|apple|3|1.500", "B2|banana|70|0.250", "D4|date|1|2.125" }, secondRead);
			Assert.Equal(type == DataBase.DbmsEngineType.MySQL ? typeof(MySqlEngine) : typeof(StandardSqlEngine), reloadedEngine);
			Assert.Equal(secondRead, reloadedRead);
			Assert.Empty(result.Dialogs);
		}

		/// <summary>
		/// 接続できなくなった接続先からの読込みは、プログラムの接続失敗のメッセージ(CTR-31A)を1度出して断り、
		/// エラー状態の間は黙って断り、接続を直して Retry すると読めるようになります。
		/// </summary>
		[Theory]
		[InlineData("contexer_mariadb", DataBase.DbmsEngineType.MySQL)]
		[InlineData("contexer_pg", DataBase.DbmsEngineType.StandardSQL)]
		public void ReadFromUnreachableSourceReportsOnceAndRecoversOnRetry(string dsn, DataBase.DbmsEngineType type)
		{
			string table = "t5_err" + RunTag;
			// Initialised opposite to the expected results.
			bool firstRead = true, secondRead = true, retried = false, thirdRead = false, hadError = false;
			var result = AppHost.Run((mainForm, r) =>
			{
				Project project = mainForm.Project;
				RdbPersistence rdb = mainForm.DataManager.entityPersistence;
				DataBase db = NewDataBase(project, dsn, type);
				DataBaseEngine engine = db.Engine;
				engine.SetTransaction();
				DropTable(engine, table);
				// A one-column keyed table is enough for CreatePanel.
				engine.NewCommand("CREATE TABLE " + engine.QuoteTerm(table) + " (" + engine.QuoteTerm("code") + " varchar(10) NOT NULL PRIMARY KEY)").ExecuteNonQuery();
				engine.CloseConnection();
				db.GetStoredNames(rdb);
				Context panel = rdb.CreatePanel(project, db, table);

				// The wrong password goes into the connection through SetEngine, so the next Read
				// cannot connect.
				db.Password = "wrong";
				db.SetEngine(db.Engine);
				// The first failure raises the CTR-31A dialog and puts db into the state that
				// HasError reports.
				firstRead = rdb.Read(panel.Connection);
				hadError = db.HasError;
				// While that state holds, the second Read is refused without a new dialog, so
				// Dialogs ends with exactly one entry.
				secondRead = rdb.Read(panel.Connection);

				db.Password = Password;
				db.SetEngine(db.Engine);
				// After the password is restored, Retry must return true before the third Read can
				// succeed.
				retried = db.Retry();
				thirdRead = rdb.Read(panel.Connection);
				Cleanup(engine, table);
			});
			Assert.False(firstRead);
			Assert.True(hadError);
			Assert.False(secondRead);
			Assert.True(retried);
			Assert.True(thirdRead);
			Assert.Single(result.Dialogs);
			Assert.Contains("CTR-31A", result.Dialogs[0]);
		}

		/// <summary>
		/// 1行ずつの同期(追加・修正・削除)が表にすぐ書かれ、主キーの存在確認がそれに従うことを確かめます。
		/// </summary>
		[Theory]
		[InlineData("contexer_mariadb", DataBase.DbmsEngineType.MySQL)]
		[InlineData("contexer_pg", DataBase.DbmsEngineType.StandardSQL)]
		public void RecordSyncAddsChangesAndDeletesRows(string dsn, DataBase.DbmsEngineType type)
		{
			string table = "t5_sync" + RunTag;
			// Collects the key state for S1 before the add, after the add and after the delete.
			// The expected sequence is NotExist, Exist, NotExist.
			var states = new List<DataPersistence.KeyExistState>();
			bool added = false, deleted = false;
			string[] afterChange = null, afterDelete = null;
			var result = AppHost.Run((mainForm, r) =>
			{
				Project project = mainForm.Project;
				RdbPersistence rdb = mainForm.DataManager.entityPersistence;
				DataBase db = NewDataBase(project, dsn, type);
				DataBaseEngine engine = db.Engine;
				engine.SetTransaction();
				DropTable(engine, table);
				engine.NewCommand("CREATE TABLE " + engine.QuoteTerm(table) + " (" + engine.QuoteTerm("code") + " varchar(10) NOT NULL PRIMARY KEY, " + engine.QuoteTerm("qty") + " int)").ExecuteNonQuery();
				engine.CloseConnection();
				db.GetStoredNames(rdb);
				Context panel = rdb.CreatePanel(project, db, table);
				panel.Connection.IsPermissionWrite = true;
				Assert.True(rdb.Read(panel.Connection));

				states.Add(rdb.TryExistKey(panel.Connection, "S1"));
				ContextData record = panel.AddRecord();
				record["code"] = "S1";
				record["qty"] = 5;
				// The new row goes straight to the table, without a panel-wide Write.
				added = rdb.AddContextDataSync(record, panel.Connection);
				states.Add(rdb.TryExistKey(panel.Connection, "S1"));
				// StorePrimaries runs on the record before its qty changes from 5 to 9 and the
				// change is synced.
				panel.Connection.StorePrimaries(record);
				Assert.True(record.TrySetPropertyValue(9, panel.GetProperty("qty"), true));
				rdb.ChangeContextDataSync(record, panel.Connection);
				// ReadAll reads the table directly through the engine, bypassing the panel. After
				// the change it must hold just S1|9.
				afterChange = ReadAll(engine, table);
				deleted = rdb.DeleteContextDataSync(record, panel.Connection);
				afterDelete = ReadAll(engine, table);
				states.Add(rdb.TryExistKey(panel.Connection, "S1"));
				Cleanup(engine, table);
			});
			Assert.True(added, string.Join("\n", result.Dialogs));
			Assert.Equal(new[] { "S1|9" }, afterChange);
			Assert.True(deleted);
			Assert.Empty(afterDelete);
			Assert.Equal("NotExist,Exist,NotExist", string.Join(",", states));
			Assert.Empty(result.Dialogs);
		}

		/// <summary>
		/// Reads every row as first column|second column, in the order the server returns them;
		/// only the first two columns are read. The engine is opened here and not closed.
		/// </summary>
		static string[] ReadAll(DataBaseEngine engine, string table)
		{
			var rows = new List<string>();
			engine.EnsureOpen();
			using (DbDataReader reader = engine.NewCommand("SELECT * FROM " + engine.QuoteTerm(table)).ExecuteReader())
			{
				while (reader.Read())
					rows.Add(reader.GetValue(0) + "|" + reader.GetValue(1));
			}
			return rows.ToArray();
		}

		/// <summary>
		/// 採番をキー管理テーブルと同期する接続で、採番の書込み(無い行の挿入、ある行の更新)と、別のパネルでの
		/// 読込み(採番が進む)を確かめます。キー管理テーブルの無い接続では同期しません。
		/// </summary>
		[Theory]
		[InlineData("contexer_mariadb", DataBase.DbmsEngineType.MySQL)]
		[InlineData("contexer_pg", DataBase.DbmsEngineType.StandardSQL)]
		public void AutoNumberIsWrittenToAndReadFromKeyTable(string dsn, DataBase.DbmsEngineType type)
		{
			string table = "t5_numbered" + RunTag, keyTable = "t5_keys2" + RunTag;
			// Initialised opposite to the expected results.
			bool withoutKeyTable = true, firstWrite = false, secondWrite = false, read = false;
			string stored = null;
			int autoNumber = 0;
			var result = AppHost.Run((mainForm, r) =>
			{
				Project project = mainForm.Project;
				RdbPersistence rdb = mainForm.DataManager.entityPersistence;
				DataBase db = NewDataBase(project, dsn, type);
				DataBaseEngine engine = db.Engine;
				engine.SetTransaction();
				DropTable(engine, table);
				DropTable(engine, keyTable);
				engine.NewCommand("CREATE TABLE " + engine.QuoteTerm(table) + " (" + engine.QuoteTerm("id") + " int NOT NULL PRIMARY KEY)").ExecuteNonQuery();
				// The key-value table has NAME, ID and KEY columns with NAME as its key, as the
				// CREATE text in the last fact shows.
				engine.CreateKeyValueTableCommand(keyTable).ExecuteNonQuery();
				engine.CloseConnection();
				db.GetStoredNames(rdb);
				Context panel = rdb.CreatePanel(project, db, table);
				// IsSyncId and KeyTableName are not set yet, so this write must return false.
				withoutKeyTable = rdb.WriteLatestAutoNumber(3, "3", panel.Connection);

				db.IsSyncId = true;
				db.KeyTableName = keyTable;
				// The first write inserts the row for this table with 3, and the second updates it
				// to 41. The table should end with the single row 41|41.
				firstWrite = rdb.WriteLatestAutoNumber(3, "3", panel.Connection);
				secondWrite = rdb.WriteLatestAutoNumber(41, "41", panel.Connection);
				engine.EnsureOpen();
				// Selects ID and KEY where NAME is the table name. The rows are joined with
				// commas, so a second row would show as an extra entry.
				using (DbDataReader reader = engine.NewCommand("SELECT " + engine.QuoteTerm("ID") + ", " + engine.QuoteTerm("KEY") + " FROM " + engine.QuoteTerm(keyTable) + " WHERE " + engine.QuoteTerm("NAME") + "={0}",
					new DbParameterPair(table, Model.DataTypes.String)).ExecuteReader())
				{
					var rows = new List<string>();
					while (reader.Read())
						rows.Add(reader.GetValue(0) + "|" + reader.GetValue(1));
					stored = string.Join(",", rows);
				}
				engine.CloseConnection();

				// A separate panel on the same table reads the number into its
				// EntityClass.AutoNumberValue, which is expected to be 41.
				Context other = rdb.CreatePanel(project, db, table);
				read = rdb.ReadLatestAutoNumber(other.Connection, other.EntityClass);
				autoNumber = other.EntityClass.AutoNumberValue;
				Cleanup(engine, table, keyTable);
			});
			Assert.False(withoutKeyTable);
			Assert.True(firstWrite, string.Join("\n", result.Dialogs));
			Assert.True(secondWrite);
			Assert.Equal("41|41", stored);
			Assert.True(read);
			Assert.Equal(41, autoNumber);
			Assert.Empty(result.Dialogs);
		}

		/// <summary>
		/// エンジンの規則: 名前からのエンジンの選択、MySQL の LIMIT の形、列の型名(長さ・既定値・自動採番)、
		/// 名前の引用、キー管理テーブルの CREATE 文。
		/// </summary>
		[Fact]
		public void EngineRulesForNamesPagingTypesAndQuoting()
		{
			Assert.IsType<MySqlEngine>(DataBaseEngine.CreateEngine("mysql"));
			Assert.IsType<StandardSqlEngine>(DataBaseEngine.CreateEngine("StandardSQL"));
			// 5つの名前のほかは属性の Id と大文字小文字まで一致したものだけ
			Assert.IsType<UnavailableEngine>(DataBaseEngine.CreateEngine("standardsql"));
			Assert.IsType<UnavailableEngine>(DataBaseEngine.CreateEngine("PostgreSQL"));

			var mysql = new MySqlEngine();
			// Arguments are table, columns, where, order and then count and offset: count 10 with
			// offset 20 gives MySQL's LIMIT 20,10, and offset 0 gives LIMIT 10. Count 0 drops
			// LIMIT even with offset 5, and a null or empty where adds no WHERE.
			Assert.Equal("SELECT `a`, `b` FROM `t` WHERE x = 1 ORDER BY `a` LIMIT 20,10",
				mysql.CreateSelectCommand("t", "`a`, `b`", "x = 1", " ORDER BY `a`", 10, 20).CommandText);
			Assert.Equal("SELECT * FROM `t` LIMIT 10", mysql.CreateSelectCommand("t", "*", null, null, 10, 0).CommandText);
			Assert.Equal("SELECT * FROM `t`", mysql.CreateSelectCommand("t", "*", "", null, 0, 5).CommandText);

			var standard = new StandardSqlEngine();
			// Standard quoting doubles an embedded double quote, so a"b becomes "a""b".
			Assert.Equal("\"a\"\"b\"", standard.QuoteTerm("a\"b"));
			Assert.Equal("`a`", mysql.QuoteTerm("a"));
			Assert.Equal("CREATE TABLE \"k\" (\"NAME\" varchar(30), \"ID\" int, \"KEY\" varchar(30), PRIMARY KEY(\"NAME\"))",
				standard.CreateKeyValueTableCommand("k").CommandText);

			Context context = new Project(null).AddContext("types");
			Context.Property text = context.AddProperty("s", Model.DataTypes.String);
			text.EnsureMapping().RdbDataType = Model.RdbDataTypes.VarChar;
			// VarChar without a length gives varchar(10); Length 25 gives varchar(25).
			Assert.Equal("varchar(10)", standard.GetDataTypeName(text.Mapping, text));
			text.Mapping.Length = 25;
			Assert.Equal("varchar(25)", standard.GetDataTypeName(text.Mapping, text));
			Context.Property money = context.AddProperty("m", Model.DataTypes.Decimal);
			money.EnsureMapping().RdbDataType = Model.RdbDataTypes.Decimal;
			// Decimal defaults to decimal(10,3). Length changes only the precision, so 12 gives
			// decimal(12,3), here through the MySQL engine.
			Assert.Equal("decimal(10,3)", standard.GetDataTypeName(money.Mapping, money));
			money.Mapping.Length = 12;
			Assert.Equal("decimal(12,3)", mysql.GetDataTypeName(money.Mapping, money));
			Context.Property id = context.AddProperty("i", Model.DataTypes.Integer);
			id.EnsureMapping().RdbDataType = Model.RdbDataTypes.Identifier;
			// Identifier maps to int AUTO_INCREMENT on MySQL and to identity on the standard
			// engine.
			Assert.Equal("int AUTO_INCREMENT", mysql.GetDataTypeName(id.Mapping, id));
			Assert.Equal("identity", standard.GetDataTypeName(id.Mapping, id));
		}
	}
}
