/*
 * Runs the application's main window for one test on its own STA thread and hands control to a
 * test body once the window is up. The worker thread first sets up the UI thread, the data folders
 * and the INI settings. It then starts a 100 ms timer that answers, or records and closes, every
 * other visible form. After MainForm is shown, a 500 ms one-shot timer calls the body, copies the
 * logger's entries and closes the main window, which ends Application.Run. Failures on that thread
 * are kept in a captured variable and rethrown on the test thread after Join, together with the
 * recorded windows and logs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace TalroRix.Contexer.Tests
{
	/// <summary>
	/// Startup.Main の検査の後と同じく MainForm を STA スレッドで作って Application.Run で開き、表示後に
	/// テストの処理をその UI スレッドで行ってから閉じます。その間に開いた画面(エラーのメッセージなど)は
	/// 文字を記録して閉じます(EulaAgreeForm には同意します)。
	/// </summary>
	internal static class AppHost
	{
		/// <summary>開いて閉じた画面の種類と文字</summary>
		internal sealed class Result
		{
			/// <summary>
			/// One entry per form the watcher closed, in closing order: type name, title, the text
			/// of every nested control and, for Mono message boxes, the body text field.
			/// </summary>
			internal readonly List<string> Dialogs = new List<string>();
			/// <summary>
			/// Exceptions raised in UI message handlers land here rather than failing the run, so a
			/// test has to assert on this list itself.
			/// </summary>
			internal readonly List<Exception> ThreadExceptions = new List<Exception>();
			/// <summary>LoggingService に残ったログ(コードと文)</summary>
			internal readonly List<string> Logs = new List<string>();
		}

		/// <param name="body">MainForm が表示された後に UI スレッドで行う処理</param>
		/// <param name="answer">開いた画面に答える処理(true を返せば画面は閉じない)</param>
		internal static Result Run(Action<MainForm, Result> body, Func<Form, bool> answer = null, int timeoutSeconds = 120)
		{
			var result = new Result();
			// Written only on the UI thread and read after Join. The first error wins: the body's
			// exception is kept even if teardown throws later (see the ?? in the catch).
			Exception failure = null;
			var thread = new Thread(() =>
			{
				try
				{
					// Subscribed before any form exists, so unhandled exceptions in message
					// handlers are collected for every window of the run.
					Application.ThreadException += (s, e) => result.ThreadExceptions.Add(e.Exception);
					Application.EnableVisualStyles();
					Application.SetCompatibleTextRenderingDefault(true);
					// Each run has its own UI thread, so this is set again on every call.
					Startup.UiThread = Thread.CurrentThread;
					// Mono の WindowsFormsSynchronizationContext は最初に作ったコントロール(最初の UI スレッド)へ送るので、
					// テストごとの UI スレッドでは WebClient などの完了通知が届かない。このスレッドのコントロールに替える
					var invoker = new Control();
					// Forces the handle to be created now, so invokes through this control are
					// dispatched to this thread.
					invoker.CreateControl();
					// GetField returns null when the private field does not exist, and then
					// nothing is replaced.
					typeof(WindowsFormsSynchronizationContext).GetField("invoke_control", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic)?.SetValue(null, invoker);
					// Runs before the settings load and before MainForm is created, the later
					// steps on this thread.
					PrepareDataFolders();
					Startup.AppIcon = TalroRix.Contexer.Properties.Resources.AppIcon;
					// The INI file beside the executable is preferred; the data folder's copy is
					// used only when that file is missing.
					IniSettings.IniFilePath = System.IO.Path.Combine(Application.StartupPath, Startup.IniFileName);
					if (!System.IO.File.Exists(IniSettings.IniFilePath))
						IniSettings.IniFilePath = System.IO.Path.Combine(Startup.DataFolder, Startup.IniFileName);
					IniSettings.LoadIniFile();

					// A forms timer ticks through this thread's message loop, so it only fires
					// while Application.Run or a modal loop is pumping messages.
					var dialogWatcher = new System.Windows.Forms.Timer { Interval = 100 };
					dialogWatcher.Tick += (s, e) =>
					{
						// Iterates a copy, because closing a form changes Application.OpenForms.
						foreach (Form open in Application.OpenForms.Cast<Form>().ToList())
						{
							if (open is MainForm || open is SplashForm || !open.Visible)
								continue;
							// The EULA is accepted and skipped, so it never shows up in Dialogs.
							if (open is EulaAgreeForm)
							{
								((CheckBox)open.Controls.Find("AgreeCheckBox", true)[0]).Checked = true;
								((Button)open.Controls.Find("StartButton", true)[0]).PerformClick();
								continue;
							}
							// When answer returns true the form is left open and unrecorded, and
							// the callback is asked again on every later tick while the form stays
							// visible.
							if (answer != null && answer(open))
								continue;
							// Mono の MessageBoxForm は本文を描くだけなので、その欄から読む
							var textField = open.GetType().GetField("msgbox_text", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
							// For example, a form titled T with a single OK button is recorded as
							// its type name, then ": T OK", then the body field's value when that
							// field exists.
							result.Dialogs.Add(open.GetType().Name + ": " + open.Text + " " + string.Join(" ", AllControls(open).Select(c => c.Text)) + (textField != null ? " " + textField.GetValue(open) : ""));
							open.Close();
						}
					};
					dialogWatcher.Start();

					MainForm mainWindow = new MainForm();
					mainWindow.Shown += (s, e) =>
					{
						// 起動処理(スタート画面の表示など)が BeginInvoke で続くので、その後で行う
						var timer = new System.Windows.Forms.Timer { Interval = 500 };
						timer.Tick += (s2, e2) =>
						{
							// Stopping and disposing on the first tick makes the body run exactly
							// once.
							timer.Stop();
							timer.Dispose();
							try
							{
								body(mainWindow, result);
							}
							catch (Exception ex)
							{
								failure = ex;
							}
							// Logs are copied even when the body failed, so they appear in the
							// failure message.
							result.Logs.AddRange(mainWindow.GetService<LoggingService>().Logs.Select(l => l.Code + " " + l.Message));
							// Closing the main window ends Application.Run and lets the thread
							// finish.
							mainWindow.Close();
						};
						timer.Start();
					};
					Application.Run(mainWindow);
					dialogWatcher.Dispose();
				}
				catch (Exception ex)
				{
					// Startup errors are recorded only if the body has not already failed.
					failure = failure ?? ex;
				}
			});
			// WinForms needs a single-threaded apartment.
			thread.SetApartmentState(ApartmentState.STA);
			thread.Start();
			// If the window never closes, the test fails here and the UI thread is left running.
			Assert.True(thread.Join(TimeSpan.FromSeconds(timeoutSeconds)), "MainForm did not close");
			if (failure != null)
				throw new Xunit.Sdk.XunitException("failed on the UI thread: " + failure + "\nwindows: " + string.Join("\n", result.Dialogs) + "\nlogs: " + string.Join("\n", result.Logs));
			return result;
		}

		/// <summary>
		/// PermissionHelper.EnsureDirectoryExists が作るデータフォルダを、Windows での前回の実行が残したように先に作ります。
		/// Mono には Windows のアクセス制御リストがなく、フォルダを作った後の権限の付与(Directory.GetAccessControl)で
		/// PlatformNotSupportedException になるため(あるフォルダには付与しない)。
		/// </summary>
		internal static void PrepareDataFolders()
		{
			// Startup.GetDataSubfolder の名前: Excel、キャッシュ、テストのサイト ID (GetDefaultCacheFolder)
			foreach (string name in new[] { "", "excel", "cache", "site1", "S1" })
				System.IO.Directory.CreateDirectory(System.IO.Path.Combine(Startup.DataFolder, name));
			// Mono のファイル選択は、前に開いたフォルダ(mwf_config)が消えているとデスクトップで開き、それも無い機械では
			// 入れたファイル名を開かずに「存在しません」と出すので、デスクトップのフォルダを用意する
			System.IO.Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.Desktop));
		}

		/// <summary>
		/// Depth-first and lazy: each child comes before its own descendants, and the parent itself
		/// is not included.
		/// </summary>
		internal static IEnumerable<Control> AllControls(Control parent)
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
