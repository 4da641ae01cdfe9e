/*
 * Tests XML export and import through MainForm's ribbon handlers, and provides AddPanel, which the
 * other test classes reuse to build panels. The test exports a panel, clears and re-imports it,
 * imports a copy with an extra empty Data element, and finally imports while another stream holds
 * the file open for reading. After each step it compares sorted row strings from Rows.
 * ContextSelectForm is answered by selecting all and writing; other forms, such as the completion
 * message box, are recorded by AppHost.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace TalroRix.Contexer.Tests
{
	/// <summary>
	/// XML データの出力(ContextSelectForm で選んだパネル)と取込みを、MainForm のリボンの処理
	/// (ExportXmlFile / ImportXmlFile)で行います。
	/// </summary>
	public class XmlDataJobsTests
	{
		/// <summary>見出しと行を持つパネルを業務アプリに加えます。</summary>
		internal static Context AddPanel(Project project, string id, string[] fields, params object[][] rows)
		{
			// Every property is a String. Properties come first, then SyncAttributes and
			// MakeContextClass, and only then are records added.
			Context panel = project.AddContext(id, Context.UseType.Panel);
			foreach (string field in fields)
				panel.AddProperty(field, Model.DataTypes.String);
			panel.SyncAttributes();
			panel.MakeContextClass();
			foreach (object[] row in rows)
			{
				ContextData record = panel.AddRecord();
				// Values are matched to fields by position. A row with fewer values than there are
				// fields throws, and when there are no rows the panel stays empty.
				for (int i = 0; i < fields.Length; i++)
					record.TrySetPropertyValue(row[i], panel.GetProperty(fields[i]), true);
			}
			// Refreshes ViewRecordList, so callers can read the new rows right away.
			panel.SetTargetRecords();
			return panel;
		}

		/// <summary>
		/// パネルを XML ファイルへ出力し(出力先を選ぶ画面ですべて選んで「出力」)、行を消してから取り込むと
		/// 同じ行(特殊文字を含む値も)が戻ることと、空の行 &lt;Data /&gt; も 1 行として取り込まれること、
		/// 別のプログラムが読むだけで開いているファイルも取り込めることを確かめます。
		/// </summary>
		[Fact]
		public void ExportSelectedPanelsToXmlAndImportThemBack()
		{
			string folder = Path.Combine(Path.GetTempPath(), "ctx-xml-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(folder);
			try
			{
				string xmlPath = null, xmlText = null;
				string[] before = null, emptied = null, after = null, withEmpty = null, heldOpen = null;
				bool selectFormSeen = false;
				string logs = null;
				var result = AppHost.Run((mainForm, r) =>
				{
					Project project = mainForm.Project;
					// Puts the app path in the temporary folder; the export's file path is read
					// back from XmlPath.
					project.AppFullPath = Path.Combine(folder, "app");
					Context panel = AddPanel(project, "orders", new[] { "no", "item" },
						new object[] { "1", "pen <blue> & red" }, new object[] { "2", "note" });
					before = Rows(panel);
					mainForm.ExportXmlFile();
					xmlPath = project.XmlPath;
					xmlText = File.ReadAllText(xmlPath);

					// Deletes a copy of the list, because deleting changes ViewRecordList.
					panel.DeleteRecords(panel.ViewRecordList.ToArray());
					panel.SetTargetRecords();
					emptied = Rows(panel);
					mainForm.ImportXmlFile(xmlPath);
					panel.SetTargetRecords();
					after = Rows(panel);
					// 値のない行 <Data /> を 1 行目のあとに置いたファイルも、その行を含めて取り込める
					File.WriteAllText(xmlPath, xmlText.Insert(xmlText.IndexOf("</Data>") + 7, "<Data />"));
					mainForm.ImportXmlFile(xmlPath);
					panel.SetTargetRecords();
					withEmpty = Rows(panel);
					// 別のプログラムが読むだけで開いているファイルも取り込める
					panel.DeleteRecords(panel.ViewRecordList.ToArray());
					// The stream shares only reading, so the import has to manage with read-only
					// access.
					using (new FileStream(xmlPath, FileMode.Open, FileAccess.Read, FileShare.Read))
						mainForm.ImportXmlFile(xmlPath);
					panel.SetTargetRecords();
					heldOpen = Rows(panel);
					logs = string.Join("\n", mainForm.GetService<LoggingService>().Logs.Select(l => l.Code + " " + l.Message));
				}, form =>
				{
					if (form is ContextSelectForm)
					{
						selectFormSeen = true;
						((Button)form.Controls.Find("SelectAllButton", true)[0]).PerformClick();
						((Button)form.Controls.Find("WriteButton", true)[0]).PerformClick();
						return true;
					}
					return false;
				});
				Assert.True(selectFormSeen);
				Assert.Contains(result.Dialogs, d => d.StartsWith("MessageBoxForm: XMLファイル出力"));
				// Special characters are escaped in the file text.
				Assert.Contains("pen &lt;blue&gt; &amp; red", xmlText);
				Assert.Equal(new[] { "1|pen <blue> & red", "2|note" }, before);
				Assert.Empty(emptied);
				Assert.True(before.SequenceEqual(after), string.Join(";", after) + logs);
				// The import started with two rows already in the panel, yet three rows remain
				// (the two originals plus "|" for the empty row), so the import replaces rows
				// rather than adding to them.
				Assert.Equal(before.Concat(new[] { "|" }).OrderBy(s => s), withEmpty);
				Assert.Equal(withEmpty, heldOpen);
			}
			finally
			{
				// The folder is removed even when an assertion fails.
				Directory.Delete(folder, true);
			}
		}

		static string[] Rows(Context panel)
		{
			// Sorted so that comparisons do not depend on row order.
			return panel.ViewRecordList.Select(d => d["no"] + "|" + d["item"]).OrderBy(s => s).ToArray();
		}
	}
}
