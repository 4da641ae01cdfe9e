/*
 * Reads and writes panels backed by the cloud database connector against two stubs: an AWKVS stub
 * seeded with dataset XML in a folder per dataset, and a site stub created with the AWKVS stub's
 * URL. Each test signs in inside the callback, takes the connector from
 * mainForm.DataManager.definitionPersistence, creates panels from a data source and an entity
 * name, and calls Read and Write on their connections directly. Values are captured into locals
 * and asserted after Run, with Rows turning records into sorted "code|name|qty" strings.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace TalroRix.Contexer.Tests
{
	/// <summary>
	/// クラウドデータベース(AWKVS)のパネルを stubs/AwkvsServer と stubs/SiteServer に対して読み書きします。
	/// </summary>
	public class CloudDbJobsTests
	{
		/// <summary>
		/// Entity items uses code as its key and holds three rows, A1, B2 and C3, with quantities
		/// 3, 7 and 12; nextrowid is 4, one past the highest rowid.
		/// </summary>
		const string DataSetXml =
			"<DataSet name=\"ds1\">" +
			"<Entity name=\"items\" revision=\"3\" nextrowid=\"4\">" +
			"<Property id=\"code\" key=\"true\" type=\"string\"/><Property id=\"name\" type=\"string\"/><Property id=\"qty\" type=\"int\"/>" +
			"<Row rowid=\"1\" updated=\"2026-01-01T00:00:00\" revision=\"1\"><P K=\"code\" V=\"A1\"/><P K=\"name\" V=\"apple\"/><P K=\"qty\" V=\"3\"/></Row>" +
			"<Row rowid=\"2\" updated=\"2026-01-01T00:00:00\" revision=\"2\"><P K=\"code\" V=\"B2\"/><P K=\"name\" V=\"banana\"/><P K=\"qty\" V=\"7\"/></Row>" +
			"<Row rowid=\"3\" updated=\"2026-01-01T00:00:00\" revision=\"3\"><P K=\"code\" V=\"C3\"/><P K=\"name\" V=\"cherry\"/><P K=\"qty\" V=\"12\"/></Row>" +
			"</Entity></DataSet>";

		/// <summary>
		/// サイトにサインインして(その応答の awkvshost がサーバーになる)データセットを一覧し、エンティティから
		/// パネルを作って読み、挿入・変更・削除を書き戻して読み直し、絞り込んだ読込み、重複キーの拒否を確かめます。
		/// </summary>
		[Fact]
		public void CloudPanelListsReadsWritesFiltersAndRefusesDuplicateKey()
		{
			using (var awkvs = new StubServer("AwkvsServer", folder =>
			{
				Directory.CreateDirectory(Path.Combine(folder, "ds1"));
				File.WriteAllText(Path.Combine(folder, "ds1", "dataset.xml"), DataSetXml);
				// ds2 is only an empty folder, yet the dataset listing is expected to include it.
				Directory.CreateDirectory(Path.Combine(folder, "ds2"));
			}))
			using (var site = new StubServer("SiteServer", null, true, awkvs.Url))
			{
				string[] datasets = null;
				string[] firstRead = null, secondRead = null, filtered = null;
				// duplicateWritten starts true, so Assert.False proves the duplicate write ran and
				// failed.
				bool written = false, duplicateWritten = true;
				string[] logs = null;
				var result = AppHost.Run((mainForm, r) =>
				{
					SiteContext.SiteServerUrl = site.Url;
					Assert.True(SiteContext.Login("site1", "user1", "password1"));
					// LoadDatasetNames is called before GetDatasetNames reads the names.
					CloudDbConnector connector = mainForm.DataManager.definitionPersistence;
					connector.LoadDatasetNames();
					datasets = connector.GetDatasetNames();

					Project project = mainForm.Project;
					CloudDbDataSource source = project.CreateCloudDbSource("ds1");
					// The ds1 data source must list exactly one stored name, items.
					Assert.Equal(new[] { "items" }, source.GetStoredNames(connector));
					Context panel = connector.CreatePanel(project, source, "items");
					Assert.NotNull(panel);
					Assert.True(connector.Read(panel.Connection));
					firstRead = Rows(panel);
					// 利用者が「書込み」を有効にしたパネル(MainForm の chkPermissionWrite と同じ)
					panel.Connection.IsPermissionWrite = true;

					// 挿入・変更・削除
					ContextData added = panel.AddRecord();
					added["code"] = "D4";
					added["name"] = "date";
					added["qty"] = 1;
					// Rows are found by code: banana goes from 7 to 70, cherry is deleted and D4
					// is added, so the reread gives "A1|apple|3", "B2|banana|70", "D4|date|1".
					ContextData banana = panel.ViewRecordList.First(d => (string)d["code"] == "B2");
					Assert.True(banana.TrySetPropertyValue(70, panel.GetProperty("qty"), true));
					ContextData cherry = panel.ViewRecordList.First(d => (string)d["code"] == "C3");
					Assert.True(panel.DeleteRecords(new[] { cherry }));
					written = connector.Write(panel.Connection);

					Context again = connector.CreatePanel(project, source, "items");
					Assert.True(connector.Read(again.Connection));
					secondRead = Rows(again);

					// 絞り込み
					var condition = new ValueFilterCondition(again, FilterCondition.Occasion.Fixed);
					// A fixed condition qty >= 50 on the reread panel, with the constraint given
					// as the string "50"; only banana at 70 passes, so filtered has one row.
					condition.TargetProperty = again.GetProperty("qty");
					condition.Operator = ConditionOper.GE;
					condition.ConstraintString = "50";
					again.ConditionList.Add(condition);
					Assert.True(connector.Read(again.Connection));
					filtered = Rows(again);

					// 重複キー
					Context third = connector.CreatePanel(project, source, "items");
					// A third panel adds code A1, which already exists; its write must return
					// false and report CTN-06F both in a dialog and in a log line naming A1.
					Assert.True(connector.Read(third.Connection));
					third.Connection.IsPermissionWrite = true;
					ContextData dup = third.AddRecord();
					dup["code"] = "A1";
					dup["name"] = "again";
					duplicateWritten = connector.Write(third.Connection);
					logs = mainForm.GetService<LoggingService>().Logs.Select(l => l.Code + " " + l.Message).ToArray();
				});
				// Dataset names are sorted before comparing, so the listing order is not checked.
				Assert.Equal(new[] { "ds1", "ds2" }, datasets.OrderBy(n => n).ToArray());
				Assert.Equal(new[] { "A1|apple|3", "B2|banana|7", "C3|cherry|12" }, firstRead);
				Assert.True(written, string.Join("\n", result.Dialogs));
				Assert.Equal(new[] { "A1|apple|3", "B2|banana|70", "D4|date|1" }, secondRead);
				Assert.Equal(new[] { "B2|banana|70" }, filtered);
				Assert.False(duplicateWritten);
				Assert.Contains(result.Dialogs, d => d.Contains("CTN-06F"));
				Assert.True(logs.Any(l => l.StartsWith("CTN-06F クラウドデータベースの追加に失敗しました。") && l.Contains("A1")), string.Join("\n", logs));
			}
		}

		/// <summary>
		/// ファイル項目に置いたファイルが、行の書出しで AW ドライブへ上がり(項目は「名前|awkvs:…」の参照になる)、
		/// 別のパネルで読み直した参照から同じ内容がダウンロードされることを確かめます。
		/// </summary>
		[Fact]
		public void AttachmentUploadsOnWriteAndDownloadsFromReference()
		{
			// Entity docs has the key code and a filelink property doc, and no rows.
			const string Xml = "<DataSet name=\"ds1\"><Entity name=\"docs\" revision=\"0\" nextrowid=\"1\">" +
				"<Property id=\"code\" key=\"true\" type=\"string\"/><Property id=\"doc\" type=\"filelink\"/></Entity></DataSet>";
			using (var awkvs = new StubServer("AwkvsServer", folder =>
			{
				Directory.CreateDirectory(Path.Combine(folder, "ds1"));
				File.WriteAllText(Path.Combine(folder, "ds1", "dataset.xml"), Xml);
			}))
			using (var site = new StubServer("SiteServer", null, true, awkvs.Url))
			{
				// The attachment is written into the AWKVS stub's folder, which is also the parent
				// of the app path set below.
				string local = Path.Combine(awkvs.Folder, "memo.txt");
				File.WriteAllText(local, "attachment body 添付");
				string reference = null, downloaded = null;
				bool written = false;
				var result = AppHost.Run((mainForm, r) =>
				{
					SiteContext.SiteServerUrl = site.Url;
					Assert.True(SiteContext.Login("site1", "user1", "password1"));
					CloudDbConnector connector = mainForm.DataManager.definitionPersistence;
					Project project = mainForm.Project;
					CloudDbDataSource source = project.CreateCloudDbSource("ds1");
					Context panel = connector.CreatePanel(project, source, "docs");
					Assert.True(connector.Read(panel.Connection));
					panel.Connection.IsPermissionWrite = true;
					ContextData row = panel.AddRecord();
					row["code"] = "M1";
					// 業務アプリのフォルダからの相対指定(「\」始まり)。IsRootedPath は Windows のパスだけを絶対とみなす
					project.AppFullPath = Path.Combine(awkvs.Folder, "app");
					row["doc"] = "\\memo.txt";
					written = connector.Write(panel.Connection);

					Context again = connector.CreatePanel(project, source, "docs");
					Assert.True(connector.Read(again.Connection));
					again.SetTargetRecords();
					// The reread row holds the reference string, which must start with
					// "memo.txt|awkvs:".
					reference = Convert.ToString(again.ViewRecordList.Single()["doc"]);
					var file = CloudDbConnector.ToFileReference(reference, again);
					// Any local copy is removed first, so EnsureLocalFile has to download the
					// content; the copy is deleted again after reading.
					if (File.Exists(file.LocalPath))
						File.Delete(file.LocalPath);
					Assert.True(file.EnsureLocalFile());
					downloaded = File.ReadAllText(file.LocalPath);
					File.Delete(file.LocalPath);
				});
				Assert.True(written, string.Join("\n", result.Logs));
				Assert.StartsWith("memo.txt|awkvs:", reference);
				Assert.Equal("attachment body 添付", downloaded);
			}
		}

		/// <summary>
		/// Keys are compared as sorted strings, for example "A1" &lt; "B2" &lt; "D4".
		/// </summary>
		static string[] Rows(Context panel)
		{
			return panel.ViewRecordList.Select(d => d["code"] + "|" + d["name"] + "|" + d["qty"]).OrderBy(s => s).ToArray();
		}
	}
}
