/*
 * Exports a panel's sheet to an .xlsx book with ExcelBookService, clears the rows and imports the
 * book back, all in one AppHost session. It then tries a book name starting with "\", an empty
 * book name, an output path that cannot be evaluated, and a selected-row export with a per-item
 * extension. The callback only stores results in captured locals. The assertions run after
 * AppHost.Run returns and use its Dialogs and Logs as failure messages. All files go in a fresh
 * temp folder that the finally block deletes.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace TalroRix.Contexer.Tests
{
	/// <summary>
	/// シートの Excel 出力と取込み(ExcelBookService、stubs/Excel の代わりの Excel)を、MainForm の「Excelへ保存」
	/// とコマンドの「Excel取込み」と同じ呼び方で行います。
	/// </summary>
	public class ExcelJobsTests
	{
		/// <summary>
		/// パネルを置いたシートを Excel ブックへ出力し、ブックにパネルの見出しと行の値が入ること、行を消して
		/// そのブックを取り込むと行が戻ることを確かめます。
		/// </summary>
		[Fact]
		public void ExportFrameWritesPanelRowsIntoWorkbookAndImportReadsThemBack()
		{
			// The GUID in the folder name keeps repeated or parallel runs from sharing book files.
			string folder = Path.Combine(Path.GetTempPath(), "ctx-excel-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(folder);
			try
			{
				string book = Path.Combine(folder, "orders.xlsx");
				// These flags are only written inside the host callback and are checked after it
				// ends.
				bool exported = false, imported = false, fromActive = false, importedRelative = false;
				string[] rows = null;
				string afterBadPath = null, extended = null;
				var result = AppHost.Run((mainForm, r) =>
				{
					Project project = mainForm.Project;
					// The project needs a folder so that "\"-prefixed names resolve beside
					// orders.xlsx; copy.xlsx is expected there.
					project.AppFullPath = Path.Combine(folder, "app");
					// シート名の比較(IsSameSheetName)は名前が違うと Windows の LCMapString を呼ぶので、Mono では
					// 新しいブックのシート名と同じ名前のパネルにする
					Context panel = XmlDataJobsTests.AddPanel(project, "Sheet1", new[] { "no", "item" },
						new object[] { "1", "pen" }, new object[] { "2", "note" });
					// The frame has to exist before ExportFrame, which takes panel.Frame.
					panel.EnsureFrame();
					var service = new ExcelBookService(project);
					exported = service.ExportFrame(panel.Frame, book, null, new TaskWorld(panel.Frame), null);

					// 行を消してから、コマンドの「Excel取込み」と同じくブックのシートをシートへ取り込む
					panel.DeleteRecords(panel.ViewRecordList.ToArray());
					imported = new ExcelBookService(project).ImportSheetsIntoFrame(panel.Frame, project, book);
					// SetTargetRecords refreshes ViewRecordList after the import. Without it, the
					// rows read next would come from the deleted state.
					panel.SetTargetRecords();
					// Sorting makes the comparison independent of import order, giving "1|pen" and
					// "2|note".
					rows = panel.ViewRecordList.Select(d => d["no"] + "|" + d["item"]).OrderBy(x => x).ToArray();
					// 「\」で始まるブック名はプロジェクトのフォルダから探す
					importedRelative = new ExcelBookService(project).ImportSheetsIntoFrame(panel.Frame, project, "\\orders.xlsx");
					// ファイル名なしの取込みは開いているブックから読み、利用者のそのブックを閉じない(二度目も読める)
					fromActive = service.ImportSheetsIntoFrame(panel.Frame, project, "") && service.ImportSheetsIntoFrame(panel.Frame, project, "");
					// 「\」で始まる出力先はプロジェクトのフォルダへ保存する
					service.ExportFrame(panel.Frame, book, null, new TaskWorld(panel.Frame), new[] { "export", "\\copy.xlsx" });
					// 出力先の式が評価できないときは、開いたブックを(行を消した)出力内容で上書き保存しない
					panel.DeleteRecords(panel.ViewRecordList.ToArray());
					// The output expression cannot be evaluated. The test expects the invalid-path
					// dialog, and expects orders.xlsx to still hold "pen" even though every row
					// was deleted just before.
					service.ExportFrame(panel.Frame, book, null, new TaskWorld(panel.Frame), new[] { "export", "{\"a\"*2}" });
					afterBadPath = File.ReadAllText(book);
					// 選択行だけの出力(フッター表示のパネル)でも、展開の項目ごとの行がすべて入る
					Context month = XmlDataJobsTests.AddPanel(project, "月", new[] { "月名" }, new object[] { "1月" });
					// The extension adds per-item columns to the panel, taken from the one-row
					// month panel.
					Context.ExtendClass extension = panel.CreateExtension(month, null, false);
					extension.EnsureStyledProperty("数量", Model.DataTypes.Decimal);
					Context.Property amount = extension.EnsureStyledProperty("金額", Model.DataTypes.Decimal);
					extension.IsVisibleInView = true;
					// This runs after the extension and its properties are set up, and before the
					// new record is added.
					project.RebuildContexts();
					panel.AddRecord()["no"] = "3";
					panel.SetTargetRecords();
					ContextData record = panel.ViewRecordList[0];
					// Index 0 is the first extension item ("1月"). The value 500 is what the
					// assertion looks for in ext.xlsx.
					record[amount, 0] = 500m;
					// Footer visibility plus a one-record selection below sends the export down
					// the selected-rows path.
					panel.ExportExcelSheet = panel.IsFooterVisible = true;
					var world = new TaskWorld(panel.Frame);
					world.GetState(panel).Select(record);
					service.ExportFrame(panel.Frame, Path.Combine(folder, "ext.xlsx"), null, world, null);
					extended = File.ReadAllText(Path.Combine(folder, "ext.xlsx"));
				});
				Assert.True(exported, string.Join("\n", result.Dialogs));
				string text = File.ReadAllText(book);
				Assert.Contains("item", text);
				Assert.Contains("pen", text);
				Assert.Contains("note", text);
				Assert.True(imported, string.Join("\n", result.Logs.Concat(result.Dialogs)));
				Assert.Equal(new[] { "1|pen", "2|note" }, rows);
				Assert.True(importedRelative, string.Join("\n", result.Logs.Concat(result.Dialogs)));
				Assert.True(fromActive, string.Join("\n", result.Logs.Concat(result.Dialogs)));
				Assert.True(File.Exists(Path.Combine(folder, "copy.xlsx")), string.Join("\n", result.Logs.Concat(result.Dialogs)));
				Assert.Contains(result.Dialogs, d => d.Contains("出力先の式が無効です。"));
				Assert.Contains("pen", afterBadPath);
				Assert.Contains("500", extended);
				// 展開の項目名の列も埋まり、値は見出しの下に並ぶ
				Assert.Contains("金額", extended);
			}
			finally
			{
				// Recursive delete also removes copy.xlsx and ext.xlsx.
				Directory.Delete(folder, true);
			}
		}
	}
}
