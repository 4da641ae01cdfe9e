/*
 * Opens MainForm the way Startup.Main does, on a dedicated STA thread under Application.Run,
 * repeating its setup except the checks. Two WinForms timers run on that thread. One, every 200
 * ms, accepts the EULA and records and closes any other visible window. The other fires a second
 * after Shown, checks for ribbon strips, the start screen and the status bar, then closes the
 * window. Results are captured locals read by the test thread after Join; a two-minute timeout
 * fails the test if the window never closes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace TalroRix.Contexer.Tests
{
	public class MainFormTests
	{
		/// <summary>
		/// Startup.Main の検査の後と同じく MainForm を作って Application.Run で開き、リボンのツールストリップ、
		/// スタート画面、ステータスバーが出ていることを確かめてから閉じます。
		/// </summary>
		[Fact]
		public void MainFormCreatedAsStartupMainCreatesItOpensAndClosesCleanly()
		{
			// An exception on the UI thread is stored here so the test thread can assert on it
			// after Join.
			Exception failure = null;
			var threadExceptions = new List<Exception>();
			var unexpectedWindows = new List<string>();
			bool shown = false;
			bool hasRibbonStrips = false;
			bool hasStartScreen = false;
			bool hasStatusBar = false;
			bool closed = false;
			bool eulaShown = false;

			var thread = new Thread(() =>
			{
				try
				{
					// Startup.Main が MainForm の前に設定するもの(検査の部分を除く)
					Application.ThreadException += (s, e) => threadExceptions.Add(e.Exception);
					Application.EnableVisualStyles();
					Application.SetCompatibleTextRenderingDefault(true);
					// This worker thread runs the message loop below.
					Startup.UiThread = Thread.CurrentThread;
					// PermissionHelper.CanWriteTo (which may move DataFolder to LocalDataFolder) and
					// PermissionHelper.EnsureDirectoryExists read and write Windows file ACLs, which Mono lacks
					// (WindowsIdentity.User, Directory.GetAccessControl); DataFolder keeps its default and is
					// only created here, with its subfolders.
					AppHost.PrepareDataFolders();
					Startup.AppIcon = TalroRix.Contexer.Properties.Resources.AppIcon;
					IniSettings.IniFilePath = System.IO.Path.Combine(Application.StartupPath, Startup.IniFileName);
					// When no ini sits beside the executable, the one in DataFolder is used.
					if (!System.IO.File.Exists(IniSettings.IniFilePath))
						IniSettings.IniFilePath = System.IO.Path.Combine(Startup.DataFolder, Startup.IniFileName);
					IniSettings.LoadIniFile();
					// 前回の実行で同意していても、初回起動と同じく使用許諾を出す
					SettingManager.RemoveItem("AgreeEula." + Startup.LicenseService.SiteId);

					// 初回起動の使用許諾(EulaAgreeForm)には利用者と同じく同意し、ほかに開いた画面(エラーの
					// メッセージなど)は記録して閉じる
					var dialogWatcher = new System.Windows.Forms.Timer { Interval = 200 };
					// Runs on the UI thread, so it can touch forms directly. It copies OpenForms
					// to a list first because closing a form changes that collection.
					dialogWatcher.Tick += (s, e) =>
					{
						foreach (Form open in Application.OpenForms.Cast<Form>().ToList())
						{
							// The main window, the splash screen and hidden forms are left alone.
							if (open is MainForm || open is SplashForm || !open.Visible)
								continue;
							if (open is EulaAgreeForm)
							{
								((CheckBox)open.Controls.Find("AgreeCheckBox", true)[0]).Checked = true;
								((Button)open.Controls.Find("StartButton", true)[0]).PerformClick();
								// 閉じるのはこの処理の後なので、まだ表示されている
								UiRun.AssertLaidOut(open, "label1", "AgreeCheckBox", "StartButton");
								eulaShown = true;
								continue;
							}
							// Records the type, the title and the text of every nested control, so
							// a failure shows what the window said.
							unexpectedWindows.Add(open.GetType().Name + ": " + open.Text + " " + string.Join(" ", AllControls(open).Select(c => c.Text)));
							open.Close();
						}
					};
					dialogWatcher.Start();

					MainForm mainWindow = new MainForm();
					mainWindow.Shown += (s, e) =>
					{
						shown = true;
						// 起動処理(スタート画面の表示など)が BeginInvoke で続くので、その後で調べて閉じる
						var timer = new System.Windows.Forms.Timer { Interval = 1000 };
						timer.Tick += (s2, e2) =>
						{
							// The timer is stopped and disposed on its first tick, so the checks
							// and Close run only once.
							timer.Stop();
							timer.Dispose();
							List<Control> all = AllControls(mainWindow).ToList();
							// A ribbon counts only if it is visible and contains a visible
							// ToolStrip with at least one item.
							hasRibbonStrips = all.OfType<RibbonLib.Ribbon>().Any(r => r.Visible && AllControls(r).OfType<ToolStrip>().Any(t => t.Visible && t.Items.Count > 0));
							hasStartScreen = all.OfType<StartupPanel>().Any(p => p.Visible);
							hasStatusBar = all.OfType<StatusStrip>().Any(p => p.Visible);
							mainWindow.Close();
						};
						timer.Start();
					};
					mainWindow.FormClosed += (s, e) => closed = true;
					Application.Run(mainWindow);
					// Reached only after the message loop ends, that is, after MainForm closes.
					dialogWatcher.Dispose();
				}
				catch (Exception ex)
				{
					failure = ex;
				}
			});
			// Windows Forms expects its UI thread to be a single-threaded apartment.
			thread.SetApartmentState(ApartmentState.STA);
			thread.Start();
			// Join returns false on timeout. Without the limit a window that never closes would
			// hang the run.
			Assert.True(thread.Join(TimeSpan.FromMinutes(2)), "MainForm did not close");

			Assert.Null(failure);
			Assert.Empty(threadExceptions);
			Assert.Empty(unexpectedWindows);
			Assert.True(shown, "not shown");
			Assert.True(eulaShown, "the EULA was not shown");
			Assert.True(hasRibbonStrips, "no ribbon tool strips");
			Assert.True(hasStartScreen, "no start screen");
			Assert.True(hasStatusBar, "no status bar");
			Assert.True(closed, "not closed");
		}

		/// <summary>
		/// Depth-first walk that yields each child before its descendants; each nesting level adds
		/// another iterator.
		/// </summary>
		private static IEnumerable<Control> AllControls(Control parent)
		{
			foreach (Control child in parent.Controls)
			{
				yield return child;
				foreach (Control grandChild in AllControls(child))
					yield return grandChild;
			}
		}
	}
}
