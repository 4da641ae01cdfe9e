/*
 * xUnit tests that use the DataManager of a running MainForm (through AppHost) to read and write
 * CSV, tab-separated and fixed-length text, to create a panel from a CSV file, and to write
 * changes through WriteContextDialog. Each test instance creates its own temporary folder in the
 * constructor and deletes it with its contents in Dispose. The bodies run on the UI thread and
 * copy results into captured locals, and most checks happen after the run on the test thread.
 * AnswerYes answers the yes/no prompts that come up along the way.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using Xunit;

namespace TalroRix.Contexer.Tests
{
	/// <summary>
	/// CSV・タブ区切り・固定長テキストの読み書きと、CSV ファイルからの新しいパネルの作成を、MainForm の
	/// DataManager が持つ形式で行います。
	/// </summary>
	public class TextFileJobsTests : IDisposable
	{
		/// <summary>このテストの一時フォルダ</summary>
		private readonly string folder = Path.Combine(Path.GetTempPath(), "ctx-text-" + Guid.NewGuid().ToString("N"));

		/// <summary>
		/// xUnit creates a new instance for every test, so every test gets a fresh folder.
		/// </summary>
		public TextFileJobsTests()
		{
			Directory.CreateDirectory(folder);
		}

		public void Dispose()
		{
			Directory.Delete(folder, true);
		}

		/// <summary>開いた選択の画面に「はい」(する)で答える</summary>
		static bool AnswerYes(Form form)
		{
			// Matches a Yes button by its DialogResult or by its caption with the access-key
			// ampersand removed ("&Yes" becomes "Yes"). Forms without one return false, so AppHost
			// records and closes them.
			Button yes = AppHost.AllControls(form).OfType<Button>().FirstOrDefault(b => b.DialogResult == DialogResult.Yes || b.Text.Replace("&", "") == "Yes");
			if (yes == null)
				return false;
			yes.PerformClick();
			return true;
		}

		/// <summary>
		/// CSV ファイル(1行目が見出し、1列目が「…ID」)から新しいパネルを作り(見出し行と主キーの問いに「する」)、
		/// 引用符つきのカンマを含む値を読み、CSV・タブ区切りへ書き出して同じ値が出ることを確かめます。
		/// </summary>
		[Fact]
		public void NewPanelFromCsvReadsQuotedValuesAndWritesCsvAndTsv()
		{
			string csv = Path.Combine(folder, "items.csv");
			// Written with a BOM. The second row's name contains a comma inside quotes, so it must
			// stay a single field.
			File.WriteAllText(csv, "商品ID,名前,数量\r\nA1,\"banana, ripe\",7\r\nB2,apple,3\r\n", new UTF8Encoding(true));
			string[] rows = null, props = null;
			string key = null, csvOut = null, tsvOut = null;
			AppHost.Run((mainForm, r) =>
			{
				DataManager dm = mainForm.DataManager;
				Context panel = dm.csvPersistence.CreateFromCsv(mainForm.Project, csv);
				Assert.NotNull(panel);
				props = panel.PropertyList.Select(p => p.DisplayName).ToArray();
				key = panel.GetKeyProperty()?.DisplayName;
				// パネルを開いたときと同じく入出力先(作成元のファイル)から読む
				Assert.True(dm.ReadData(panel));
				// Rebuilds ViewRecordList from the records that were read; without it the list
				// would not show them.
				panel.SetTargetRecords();   // 表示が作り直すのと同じ
				// Each row is joined with "|", so "A1|banana, ripe|7" proves that the quoted comma
				// stayed inside the name.
				rows = panel.ViewRecordList.Select(d => string.Join("|", panel.PropertyList.Select(p => d[p]))).ToArray();

				string outCsv = Path.Combine(folder, "out.csv");
				Assert.True(dm.WriteCsv(panel, outCsv));
				csvOut = File.ReadAllText(outCsv);
				string outTsv = Path.Combine(folder, "out.txt");
				// The tab-separated writer is looked up by its key in persistences and cast to
				// call Write directly.
				Assert.True(((ContextFileHandler)dm.persistences["TSV"]).Write(panel, outTsv));
				tsvOut = File.ReadAllText(outTsv);
			}, AnswerYes);
			Assert.Equal(new[] { "商品ID", "名前", "数量" }, props);
			Assert.Equal("商品ID", key);
			Assert.Equal(new[] { "A1|banana, ripe|7", "B2|apple|3" }, rows);
			// The CSV writer must quote the value again because it contains a comma.
			Assert.Contains("\"banana, ripe\"", csvOut);
			Assert.Contains("B2", csvOut);
			Assert.Contains("A1\tbanana, ripe\t7", tsvOut);
		}

		/// <summary>
		/// 入出力先の「読込時に置換え」(RefreshRead)を入れた CSV のパネルは、ファイルを変えて(1行変更・1行削除・1行追加)
		/// 読み直すと、ファイルの行だけを各キー一つずつ持ちます。
		/// </summary>
		[Fact]
		public void RefreshReadReplacesTheRowsOfACsvPanel()
		{
			string csv = Path.Combine(folder, "items.csv");
			File.WriteAllText(csv, "商品ID,名前,数量\r\nA1,banana,7\r\nB2,apple,3\r\nC3,lemon,1\r\n", new UTF8Encoding(true));
			string[] rows = null;
			AppHost.Run((mainForm, r) =>
			{
				DataManager dm = mainForm.DataManager;
				Context panel = dm.csvPersistence.CreateFromCsv(mainForm.Project, csv);
				// Set before the first read, so both reads replace the rows.
				panel.Connection.RefreshRead = true;   // リボンの「読込時に置換え」と同じ
				Assert.True(dm.ReadData(panel));
				panel.SetTargetRecords();
				// A1's quantity changes from 7 to 9, C3 is removed and E5 is added.
				File.WriteAllText(csv, "商品ID,名前,数量\r\nA1,banana,9\r\nB2,apple,3\r\nE5,grape,5\r\n", new UTF8Encoding(true));
				Assert.True(dm.ReadData(panel));
				panel.SetTargetRecords();
				rows = panel.ViewRecordList.Select(d => string.Join("|", panel.PropertyList.Select(p => d[p]))).ToArray();
			}, AnswerYes);
			// Only the file's rows remain: C3 is gone and A1 appears once with 9, not alongside
			// the old 7.
			Assert.Equal(new[] { "A1|banana|9", "B2|apple|3", "E5|grape|5" }, rows);
		}

		/// <summary>
		/// 固定長テキスト: 項目の長さで切って読み(短い最終行は途中まで)、長さに合わせて詰めて書き出します。
		/// </summary>
		[Fact]
		public void FixedLengthTextReadsFieldsByWidthAndPadsOnWrite()
		{
			string csv = Path.Combine(folder, "codes.csv");
			// The CSV only supplies the two property names, code and name; its ZZ row is not
			// expected among the rows read.
			File.WriteAllText(csv, "code,name\r\nZZ,zz\r\n");
			string fixedIn = Path.Combine(folder, "in.txt");
			// With widths 4 and 6, "A1  apple " splits into "A1  " and "apple ", while "B2  ban"
			// is only 7 characters and yields "ban". The expected rows show that the first line is
			// not taken as data.
			File.WriteAllText(fixedIn, "codename  \r\nA1  apple \r\nB2  ban\r\n");
			string[] rows = null;
			string written = null;
			AppHost.Run((mainForm, r) =>
			{
				DataManager dm = mainForm.DataManager;
				Context panel = dm.csvPersistence.CreateFromCsv(mainForm.Project, csv);
				// The two widths add up to a 10-character record.
				panel.GetProperty("code").Mapping.Length = 4;
				panel.GetProperty("name").Mapping.Length = 6;
				var fixedFormat = (ContextFileHandler)dm.persistences["TEXT"];
				Assert.True(fixedFormat.Read(panel, fixedIn, false, true));
				panel.SetTargetRecords();
				rows = panel.ViewRecordList.Select(d => d["code"] + "|" + d["name"]).ToArray();
				string outFile = Path.Combine(folder, "out.txt");
				Assert.True(fixedFormat.Write(panel, outFile));
				written = File.ReadAllText(outFile);
			}, AnswerYes);
			Assert.Equal(new[] { "A1|apple", "B2|ban" }, rows);
			// "B2  ban   " shows "ban" padded to 6 characters. Line breaks are removed first, so
			// the line-ending style does not matter.
			Assert.Contains("A1  apple B2  ban   ", written.Replace("\r", "").Replace("\n", ""));
		}

		/// <summary>
		/// 書き出しの画面(リボンの「データの書き出し」→ WriteContextDialog)には変更のあるパネルが印つきで並び、
		/// 「書き出し後に閉じる」にして「書き出し」を押すと、パネルに加えた行が入出力先の CSV ファイルに書かれます。
		/// </summary>
		[Fact]
		public void WriteDialogWritesTheChangedPanelToItsFile()
		{
			string csv = Path.Combine(folder, "items.csv");
			File.WriteAllText(csv, "code,name\r\nA1,apple\r\n");
			bool shown = false;
			var result = AppHost.Run((mainForm, r) =>
			{
				Context panel = mainForm.DataManager.csvPersistence.CreateFromCsv(mainForm.Project, csv);
				Assert.True(mainForm.DataManager.ReadData(panel));
				// The connection is marked writable before the record is added and the write
				// dialog is opened.
				panel.Connection.IsPermissionWrite = true;
				ContextData added = panel.AddRecord();
				added["code"] = "B2";
				added["name"] = "banana";
				// Calls the private handler with two null arguments, the way the ribbon command
				// does, which opens WriteContextDialog.
				typeof(MainForm).GetMethod("OnOptionExecute", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(mainForm, new object[2]);
			}, form =>
			{
				// Any other form gets a Yes answer, or is recorded and closed when it has no Yes
				// button.
				if (!(form is WriteContextDialog))
					return AnswerYes(form);
				// The callback is called on every tick while the dialog is open, so the flag makes
				// the clicks happen only once.
				if (!shown)
				{
					shown = true;
					// Queued onto the form's message loop, so the layout check and clicks run
					// after this tick handler returns.
					form.BeginInvoke(new MethodInvoker(() =>
					{
						UiRun.AssertLaidOut(form, "WriteButton", "CloseButton", "CloseCheckBox", "SelectButtonFile", "ResetButtonFile", "RefreshButton");
						UiRun.Find<CheckBox>(form, "CloseCheckBox").Checked = true;
						UiRun.Find<Button>(form, "WriteButton").PerformClick();
					}));
				}
				// Returning true keeps the dialog out of Dialogs; clicking WriteButton with
				// CloseCheckBox checked is what closes it.
				return true;
			});
			Assert.True(shown, "WriteContextDialog not shown");
			// No leftover message boxes, such as errors, were recorded.
			Assert.Empty(result.Dialogs);
			Assert.Empty(result.ThreadExceptions);
			// The added row follows the original one, with CRLF between them.
			Assert.Contains("A1,apple\r\nB2,banana", File.ReadAllText(csv));
		}
	}
}
