/*
 * Drives the log bar through the same private ribbon handler the UI uses, reached by reflection,
 * and then through the context menu of its ListView. One entry is written before the bar opens and
 * an error after it. The list is read with the error filter off and on, copied, and file saving is
 * switched on and off around two entries. The saved app.log is checked after AppHost.Run returns,
 * and the run must end with no dialogs.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace TalroRix.Contexer.Tests
{
	/// <summary>
	/// ログ: LoggingService に書いたログが、リボンで開いたログバー(LogMessageBar)に出て、エラーのみの表示、
	/// すべてコピー、ログ保存(業務アプリ名.log への書き出し)の切替えが働くことを確かめます。
	/// </summary>
	public class LogJobsTests
	{
		[Fact]
		public void LogBarOpenedFromRibbonShowsFiltersCopiesAndTogglesSaving()
		{
			// These are filled inside the host callback and asserted afterwards.
			string[] shownAll = null, shownErrors = null;
			string copied = null;
			bool savingOn = false, savingOff = true;
			string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "logjobs-" + Guid.NewGuid().ToString("N"))).FullName;
			var result = AppHost.Run((mainForm, r) =>
			{
				LoggingService log = mainForm.GetService<LoggingService>();
				// リボンの「ログ」切替えボタンと同じ処理
				void ToggleFromRibbon() => typeof(MainForm).GetMethod("fmLogVisible_ExecuteEvent", BindingFlags.Instance | BindingFlags.NonPublic)
					.Invoke(mainForm, new object[] { null, null });
				LogMessageBar bar = AppHost.AllControls(mainForm).OfType<LogMessageBar>().Single();
				// 前回の終了時に開いていたバーは設定から開き直されるので、まず閉じる
				if (bar.Visible)
					ToggleFromRibbon();
				Assert.False(bar.Visible);
				// This is written while the bar is hidden, yet it must be listed once the bar
				// opens.
				log.Write("before the bar opened");
				ToggleFromRibbon();
				Assert.True(bar.Visible);
				log.Error("CTX-99E", "an error entry", null);
				ListView list = AppHost.AllControls(bar).OfType<ListView>().Single();
				// Each item is read as "code message". An entry written with Write has an empty
				// code column, hence the expected " before the bar opened" with its leading space.
				shownAll = list.Items.Cast<ListViewItem>().Select(i => i.SubItems[2].Text + " " + i.SubItems[1].Text).ToArray();

				ContextMenuStrip menu = list.ContextMenuStrip;
				// Every context menu item must show some text.
				Assert.All(menu.Items.OfType<ToolStripMenuItem>(), i => Assert.NotEmpty(i.Text));
				ToolStripMenuItem Item(string name) => menu.Items.OfType<ToolStripMenuItem>().Single(i => i.Name == name);
				Item("CmShowOnlyErrorMenuItem").PerformClick();
				try
				{
					shownErrors = list.Items.Cast<ListViewItem>().Select(i => i.SubItems[2].Text + " " + i.SubItems[1].Text).ToArray();
					Item("CmCopyAllLogsMenuItem").PerformClick();
					// The copy runs while the error-only filter is on. The asserts show the copied
					// text has the error but not the earlier plain entry.
					copied = Clipboard.GetText();
				}
				finally
				{
					// エラーのみの表示はすべてのバーで共有されるので元に戻す
					Item("CmShowOnlyErrorMenuItem").PerformClick();
				}

				// ログ保存は業務アプリファイルの隣の「業務アプリ名.log」へ書く
				mainForm.Project.AppFullPath = Path.Combine(folder, "app.ctp");
				Item("CmSaveLogMenuItem").PerformClick();
				// Logging follows the menu toggle. Only the two entries written between the clicks
				// must reach app.log.
				savingOn = mainForm.Project.Logging;
				log.Write("first saved entry");
				log.Error("CTX-98E", "second saved entry", null);
				Item("CmSaveLogMenuItem").PerformClick();
				savingOff = mainForm.Project.Logging;
				log.Write("entry after saving ended");
				// The bar is closed again before the host session ends.
				ToggleFromRibbon();
			});
			Assert.Contains(" before the bar opened", shownAll);
			Assert.Contains("CTX-99E an error entry", shownAll);
			Assert.Equal(new[] { "CTX-99E an error entry" }, shownErrors);
			Assert.Contains("CTX-99E", copied);
			Assert.Contains("an error entry", copied);
			Assert.DoesNotContain("before the bar opened", copied);
			Assert.True(savingOn);
			Assert.False(savingOff);
			string saved = File.ReadAllText(Path.Combine(folder, "app.log"));
			// The file content is already in memory, so the folder can go before the content
			// checks.
			Directory.Delete(folder, true);
			Assert.Contains("first saved entry", saved);
			Assert.Contains("second saved entry", saved);
			Assert.DoesNotContain("entry after saving ended", saved);
			// No step of the run may raise a dialog.
			Assert.Empty(result.Dialogs);
		}
	}
}
