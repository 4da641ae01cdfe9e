/*
 * Writes a two-row CSV and builds a panel over it inside the hosted app. It then attaches a
 * read-triggered command that logs a line and a write-triggered command that sets every row's
 * state to sent. Next it calls DataManager.ReadData and WriteData in that order. The assertions
 * run after AppHost.Run returns and check four things: the trigger had not logged before the read,
 * the rows still hold their original state after the read, the write reported success, and the
 * file on disk carries only the written value.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Xunit;

namespace TalroRix.Contexer.Tests
{
	/// <summary>
	/// DataManager の読込み(ReadData)と書出し(WriteData)を、CSV ファイルのパネルとその「読込後」「書出前」の
	/// コマンドで確かめます。
	/// </summary>
	public class DataSourceJobsTests
	{
		/// <summary>
		/// 読込みの後に「読込後」のコマンドが、書出しの前に「書出前」のコマンドが走り、書出前のコマンドで変えた値が
		/// 入出力先のファイルに書き出されます。
		/// </summary>
		[Fact]
		public void ReadAndWriteRunTheirTriggerCommandsAroundTheDataSource()
		{
			// A GUID-named folder keeps runs from sharing the CSV, and the finally block deletes
			// it even when an assertion fails.
			string folder = Path.Combine(Path.GetTempPath(), "ctx-ds-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(folder);
			try
			{
				string csv = Path.Combine(folder, "stock.csv");
				File.WriteAllText(csv, "code,state\r\nA1,new\r\nB2,new\r\n", new UTF8Encoding(true));
				bool read = false, written = false;
				// Starts at -1 so the assertion of zero fails if the callback never reached the
				// count.
				int readLogsBeforeRead = -1;
				string[] rowsAfterRead = null;
				var result = AppHost.Run((mainForm, r) =>
				{
					DataManager dm = mainForm.DataManager;
					Context panel = dm.csvPersistence.CreateFromCsv(mainForm.Project, csv);

					var onRead = new UserCommand(mainForm.Project, "onRead") { Trigger = UserCommand.TriggerType.Read, BelongsContext = panel };
					var logAction = UserAction.Create(onRead, UserAction.ActionTypes.Logging);
					logAction.SetParameter(0, "read trigger ran");
					onRead.ActionList.Add(logAction);

					var onWrite = new UserCommand(mainForm.Project, "onWrite") { Trigger = UserCommand.TriggerType.Write, BelongsContext = panel };
					var markAction = UserAction.Create(onWrite, UserAction.ActionTypes.UpdateAll);
					// The update action takes the panel Id as Modifier, the column name as
					// parameter 0 and the new value as parameter 1; the file assertions expect
					// both rows' state to become sent.
					markAction.Modifier = panel.Id;
					markAction.SetParameter(0, "state");
					markAction.SetParameter(1, "sent");
					onWrite.ActionList.Add(markAction);

					LoggingService log = mainForm.GetService<LoggingService>();
					// Counting before the read proves that creating the command did not already
					// fire it.
					readLogsBeforeRead = log.Logs.Count(l => l.Message == "read trigger ran");
					read = dm.ReadData(panel);
					panel.SetTargetRecords();
					rowsAfterRead = panel.ViewRecordList.Select(d => d["code"] + "|" + d["state"]).ToArray();
					written = dm.WriteData(panel);
				}, form =>
				{
					// Presses a Yes button on any form that has one, matched by DialogResult.Yes
					// or by its caption with the mnemonic ampersand removed; returning false
					// reports a form with no such button as not handled.
					Button yes = AppHost.AllControls(form).OfType<Button>().FirstOrDefault(b => b.DialogResult == DialogResult.Yes || b.Text.Replace("&", "") == "Yes");
					if (yes == null)
						return false;
					yes.PerformClick();
					return true;
				});
				Assert.True(read);
				Assert.Equal(0, readLogsBeforeRead);
				Assert.Contains(result.Logs, l => l.Contains("read trigger ran"));
				// The rows read back still say new, so the sent values in the file can only come
				// from the write trigger, and the missing new shows both rows were changed.
				Assert.Equal(new[] { "A1|new", "B2|new" }, rowsAfterRead);
				Assert.True(written, string.Join("\n", result.Logs));
				string text = File.ReadAllText(csv);
				Assert.Contains("A1", text);
				Assert.Contains("sent", text);
				Assert.DoesNotContain("new", text);
			}
			finally
			{
				Directory.Delete(folder, true);
			}
		}
	}
}
