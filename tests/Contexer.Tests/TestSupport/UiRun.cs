/*
 * Runs program code that needs no MainForm (login, licence and startup checks) on a new STA
 * thread, and handles the forms that code opens. Two 100 ms forms timers share one watch routine.
 * One handles only Mono MessageBoxForm instances and the other handles all other forms, so an
 * answer callback that waits on a message box does not block the timer that closes that box.
 * Timers tick only while the body pumps messages, for example inside a modal dialog. An exception
 * on the thread is rethrown on the test thread after Join. The remaining helpers read or check the
 * contents of forms for other tests.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace TalroRix.Contexer.Tests
{
	/// <summary>
	/// MainForm なしでプログラムの処理(ログイン画面、ライセンス画面、起動時の認証など)を STA スレッドで
	/// 行い、その間に開いた画面に答えます。メッセージボックスは文字を記録して閉じます。
	/// </summary>
	internal static class UiRun
	{
		/// <param name="body">UI スレッドで行う処理(モーダルの画面を開いてよい)</param>
		/// <param name="answer">開いた画面に答える処理(true を返せば、その画面は答えたものとして記録しない)</param>
		/// <returns>閉じたメッセージボックスと画面の種類と文字</returns>
		internal static List<string> Run(Action body, Func<Form, bool> answer = null, int timeoutSeconds = 60)
		{
			var dialogs = new List<string>();
			Exception failure = null;
			var thread = new Thread(() =>
			{
				// Forms whose answer callback is still running. A re-entrant tick skips them, so a
				// form is never answered twice at once.
				var answering = new HashSet<Form>();
				// Mono の Timer は Tick の処理中に同じ Timer を鳴らさないので、画面に答える処理(中で開いた
				// メッセージボックスを待つ)とメッセージボックスを閉じる処理は別の Timer で行う
				var watcher = new System.Windows.Forms.Timer { Interval = 100 };
				var boxWatcher = new System.Windows.Forms.Timer { Interval = 100 };
				try
				{
					Startup.UiThread = Thread.CurrentThread;
					AppHost.PrepareDataFolders();
					Action<bool> watch = boxes =>
					{
						foreach (Form open in Application.OpenForms.Cast<Form>().ToList())
						{
							if (!open.Visible || open.IsDisposed || answering.Contains(open) || open is SplashForm || open is MainForm)
								continue;
							// Compared by type name. With boxes true only MessageBoxForm passes;
							// with false every other form passes.
							if ((open.GetType().Name == "MessageBoxForm") != boxes)
								continue;
							if (answer != null)
							{
								answering.Add(open);
								bool answered;
								try
								{
									answered = answer(open);
								}
								finally
								{
									// Removed in finally, so a callback that throws does not leave
									// the form blocked for later ticks.
									answering.Remove(open);
								}
								if (answered)
									continue;
							}
							// Reached when there is no callback or the callback returned false.
							// The form is recorded, then closed.
							dialogs.Add(Describe(open));
							open.Close();
						}
					};
					watcher.Tick += (s, e) => watch(false);
					boxWatcher.Tick += (s, e) => watch(true);
					boxWatcher.Start();
					watcher.Start();
					// Called directly on this thread. If the body never pumps messages, neither
					// timer ever fires.
					body();
				}
				catch (Exception ex)
				{
					failure = ex;
				}
				finally
				{
					// Disposed in finally, so the timers stop even when the body throws.
					watcher.Dispose();
					boxWatcher.Dispose();
				}
			});
			thread.SetApartmentState(ApartmentState.STA);
			thread.Start();
			Assert.True(thread.Join(TimeSpan.FromSeconds(timeoutSeconds)), "the UI thread did not finish");
			if (failure != null)
				throw new Xunit.Sdk.XunitException("failed on the UI thread: " + failure);
			return dialogs;
		}

		/// <summary>
		/// 画面の種類、タイトル、中の文字(メッセージボックスは本文)
		/// </summary>
		internal static string Describe(Form form)
		{
			var texts = new List<string> { form.GetType().Name + ": " + form.Text };
			if (form.GetType().Name == "MessageBoxForm")
			{
				// Mono のメッセージボックスは本文をコントロールではなくフィールドに持つ
				foreach (FieldInfo field in form.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic))
				{
					// Every non-public string field whose value differs from the title is added;
					// null fields fail the pattern match and are skipped.
					if (field.FieldType == typeof(string) && field.GetValue(form) is string value && value != form.Text)
						texts.Add(value);
				}
			}
			// Empty texts are dropped here, whereas AppHost's record keeps them.
			texts.AddRange(AllControls(form).Select(c => c.Text).Where(t => !string.IsNullOrEmpty(t)));
			return string.Join(" ", texts);
		}

		internal static IEnumerable<Control> AllControls(Control parent)
		{
			foreach (Control child in parent.Controls)
			{
				yield return child;
				foreach (Control grandChild in AllControls(child))
					yield return grandChild;
			}
		}

		/// <summary>
		/// 画面が使えるように並んでいることを確かめます: 名前を挙げたコントロールに文字があり、表示された
		/// コントロールが同じ親の中でほかと重ならない(タブページは除く)。
		/// </summary>
		internal static void AssertLaidOut(Control form, params string[] namesWithText)
		{
			// Find throws when the name is missing, so a missing control fails the test as well as
			// an empty one.
			foreach (string name in namesWithText)
				Assert.False(string.IsNullOrEmpty(Find<Control>(form, name).Text), name + " has no text");
			// Prepend adds the form itself, so its direct children are compared too.
			foreach (Control parent in AllControls(form).Prepend(form))
			{
				// Only visible siblings are compared. Bounds are relative to the parent, and tab
				// pages share the same area, so they are excluded.
				List<Control> shown = parent.Controls.Cast<Control>().Where(c => c.Visible && !(c is TabPage)).ToList();
				// Each pair is checked once. Three shown controls give three comparisons: (0,1),
				// (0,2) and (1,2).
				for (int i = 0; i < shown.Count; i++)
					for (int j = i + 1; j < shown.Count; j++)
						Assert.False(shown[i].Bounds.IntersectsWith(shown[j].Bounds), shown[i].Name + " overlaps " + shown[j].Name + " in " + parent.Name);
			}
		}

		/// <summary>名前でコントロールを探します。</summary>
		internal static T Find<T>(Control parent, string name) where T : Control
		{
			// Searches all descendants and takes the first match. It throws when there is no
			// match, and the cast throws when the control is of another type.
			return (T)parent.Controls.Find(name, true)[0];
		}
	}
}
