/*
 * Tests for user commands. They build UserCommand objects with actions on panels added to the
 * running MainForm's project, then run them the way the button bar, the ribbon gallery, row
 * insertion, cell edits or key navigation would. The results are checked through the panel rows
 * and the log lines that AppHost collects. RunLikeButtonBar keeps pumping messages on the UI
 * thread while it waits for the asynchronous completion callback. Several tests reach private
 * fields and methods by reflection, so they fire the same handlers as the ribbon and the grid.
 */
using System;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace TalroRix.Contexer.Tests
{
	/// <summary>
	/// ユーザーコマンドを、ボタンバーのコマンドボタンと同じく UserCommandService.ExecuteCommandAsync で実行します。
	/// </summary>
	public class UserCommandJobsTests
	{
		/// <summary>
		/// The modifier is set only when it is not null. Parameters are set by position from 0, and
		/// the action is appended, so the order of calls is the order of the actions in the
		/// command.
		/// </summary>
		static UserAction AddAction(UserCommand command, UserAction.ActionTypes type, string modifier, params string[] parameters)
		{
			UserAction action = UserAction.Create(command, type);
			if (modifier != null)
				action.Modifier = modifier;
			for (int i = 0; i < parameters.Length; i++)
				action.SetParameter(i, parameters[i]);
			command.ActionList.Add(action);
			return action;
		}

		/// <summary>ボタンバーと同じく非同期で実行し、完了の通知を待ちます(メッセージは処理し続ける)。</summary>
		static bool RunLikeButtonBar(MainForm mainForm, UserCommand command)
		{
			// Stays null until the callback reports whether the command succeeded.
			bool? finished = null;
			mainForm.GetService<UserCommandService>().ExecuteCommandAsync(command, ok => finished = ok);
			DateTime limit = DateTime.Now.AddSeconds(30);
			// This method runs on the UI thread, so it keeps pumping messages while it waits
			// instead of blocking. It gives up after 30 seconds.
			while (finished == null && DateTime.Now < limit)
			{
				Application.DoEvents();
				Thread.Sleep(10);
			}
			// A timeout becomes a failed assertion instead of an exception on reading Value.
			Assert.True(finished.HasValue, "command did not finish");
			return finished.Value;
		}

		/// <summary>
		/// 行追加・一括修正・ログ出力の3つのアクションを持つコマンドを実行すると、パネルに行が増え、全行の項目が
		/// 修正値になり、ログに書いた文と「コマンド[…]を実行しました」が残ります。
		/// </summary>
		[Fact]
		public void CommandWithSeveralActionsRunsFromButtonBar()
		{
			string[] rows = null;
			bool ok = false;
			var result = AppHost.Run((mainForm, r) =>
			{
				Project project = mainForm.Project;
				// The panel starts with one row, 1 and pen.
				Context panel = XmlDataJobsTests.AddPanel(project, "orders", new[] { "no", "item" }, new object[] { "1", "pen" });
				var command = new UserCommand(project, "addAndMark");
				AddAction(command, UserAction.ActionTypes.Add, "orders");
				// Runs after the Add action, so it also sets item to "checked" on the new row;
				// that is why two "checked" rows are expected.
				AddAction(command, UserAction.ActionTypes.UpdateAll, "orders", "item", "checked");
				AddAction(command, UserAction.ActionTypes.Logging, null, "marked all rows");
				ok = RunLikeButtonBar(mainForm, command);
				panel.SetTargetRecords();
				rows = panel.ViewRecordList.Select(d => Convert.ToString(d["item"])).ToArray();
			});
			// The collected logs serve as the failure message.
			Assert.True(ok, string.Join("\n", result.Logs));
			Assert.Equal(new[] { "checked", "checked" }, rows);
			Assert.Contains(result.Logs, l => l.Contains("marked all rows"));
			Assert.Contains(result.Logs, l => l.Contains("コマンド[addAndMark]を実行しました"));
			Assert.Empty(result.Dialogs);
		}

		/// <summary>
		/// リボンのコマンドギャラリーに並んだコマンドを選ぶと(ギャラリーの ExecuteEvent)、ボタンバーと同じく
		/// 対象シートの状態で実行され、パネルの全行が修正値になります。
		/// </summary>
		[Fact]
		public void CommandChosenInTheRibbonGalleryRuns()
		{
			string[] rows = null;
			var result = AppHost.Run((mainForm, r) =>
			{
				Project project = mainForm.Project;
				Context panel = XmlDataJobsTests.AddPanel(project, "orders", new[] { "no", "qty" }, new object[] { "1", "3" }, new object[] { "2", "5" });
				// Created through the project rather than with new. The test expects it as gallery
				// item 0 after RefreshPanelContextPage.
				UserCommand command = project.CreateUserCommand("数量9");
				command.ShowButton = true;
				AddAction(command, UserAction.ActionTypes.UpdateAll, "orders", "qty", "9");
				mainForm.RefreshPanelContextPage();
				object gallery = typeof(MainForm).GetField("menuGallery", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(mainForm);
				((RibbonLib.Controls.RibbonGallery)gallery).ItemsSource.GetItem(0, out object item);
				Assert.Same(command, ((RibbonLib.GalleryItemPropertySet)item).Tag);
				// Calls the gallery's private Execute with that item, the same path as choosing it
				// in the ribbon.
				gallery.GetType().GetMethod("Execute", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(gallery, new[] { item });
				panel.SetTargetRecords();
				rows = panel.ViewRecordList.Select(d => Convert.ToString(d["qty"])).ToArray();
			});
			Assert.Equal(new[] { "9", "9" }, rows);
			Assert.Contains(result.Logs, l => l.Contains("コマンド[数量9]を実行しました"));
		}

		/// <summary>
		/// アクションの結果で残りのアクションが止まる規則: 失敗(見つからないコンテキストへの追加、テスト(比較)の不一致)はエラーを記録して
		/// 以降を実行せず、確認に「いいえ」と答えると中止になり、どちらもコマンドは false を返します。
		/// </summary>
		[Fact]
		public void FailedOrDeclinedActionStopsTheRemainingActions()
		{
			// Starting from true means each false result proves that the command itself returned
			// false.
			bool failedResult = true, comparedResult = true, cancelledResult = true;
			var result = AppHost.Run((mainForm, r) =>
			{
				Project project = mainForm.Project;
				XmlDataJobsTests.AddPanel(project, "orders", new[] { "no", "item" }, new object[] { "1", "pen" });

				var failing = new UserCommand(project, "failing");
				// No context with this id exists, so the Add action fails.
				AddAction(failing, UserAction.ActionTypes.Add, "missingPanel");
				AddAction(failing, UserAction.ActionTypes.Logging, null, "after failure");
				failedResult = RunLikeButtonBar(mainForm, failing);

				// The expected panel has two rows while orders has one, so the comparison does not
				// match.
				XmlDataJobsTests.AddPanel(project, "expected", new[] { "no", "item" }, new object[] { "1", "pen" }, new object[] { "2", "ink" });
				var comparing = new UserCommand(project, "comparing");
				AddAction(comparing, UserAction.ActionTypes.TestCompare, "orders", "expected");
				AddAction(comparing, UserAction.ActionTypes.Logging, null, "after compare");
				comparedResult = RunLikeButtonBar(mainForm, comparing);

				var declined = new UserCommand(project, "declined");
				// The answer callback below clicks No on this confirmation.
				AddAction(declined, UserAction.ActionTypes.Confirm, null, "続けますか?", "確認");
				AddAction(declined, UserAction.ActionTypes.Logging, null, "after confirm");
				cancelledResult = RunLikeButtonBar(mainForm, declined);
			}, form =>
			{
				// Any form with a No button is declined; others return false and are recorded and
				// closed by AppHost.
				Button no = AppHost.AllControls(form).OfType<Button>().FirstOrDefault(b => b.DialogResult == DialogResult.No || b.Text.Replace("&", "") == "No");
				if (no == null)
					return false;
				no.PerformClick();
				return true;
			});
			Assert.False(failedResult);
			// The error line must name the missing context id.
			Assert.Contains(result.Logs, l => l.StartsWith("CTL21-1E") && l.Contains("missingPanel"));
			Assert.Contains(result.Logs, l => l.Contains("コマンド[failing]が失敗しました"));
			Assert.DoesNotContain(result.Logs, l => l.Contains("after failure"));
			Assert.False(comparedResult);
			Assert.Contains(result.Logs, l => l.StartsWith("CTL43-3E"));
			Assert.DoesNotContain(result.Logs, l => l.Contains("after compare"));
			Assert.False(cancelledResult);
			Assert.Contains(result.Logs, l => l.Contains("コマンド[declined]が中止されました"));
			Assert.DoesNotContain(result.Logs, l => l.Contains("after confirm"));
		}

		/// <summary>
		/// 行追加後・確定前(2つ)・確定後のコマンドを持つパネルで、リボンの「行の挿入」は行追加後のコマンドを実行し、
		/// 表のセルの編集の確定は確定前のコマンドを順に実行して、1つが失敗すれば行を確定せず(確定後のコマンドを実行しない)、
		/// すべて通れば行を確定して確定後のコマンドを実行します。行選択時のコマンドは、新しい行と、キーで選んだ行で実行されます。
		/// </summary>
		[Fact]
		public void RecordTriggersRunOnInsertAndEdit()
		{
			int rows = 0;
			var result = AppHost.Run((mainForm, r) =>
			{
				Project project = mainForm.Project;
				Context panel = XmlDataJobsTests.AddPanel(project, "orders", new[] { "no", "item" }, new object[] { "1", "pen" });
				// Five commands, cmd0 to cmd4: cmd0 runs after a row is added, cmd1 and cmd2 run
				// before the row is committed, cmd3 runs after it is committed, and cmd4 runs when
				// a row is selected.
				var triggers = new[] { UserCommand.TriggerType.Added, UserCommand.TriggerType.Validate, UserCommand.TriggerType.Validate, UserCommand.TriggerType.Registered, UserCommand.TriggerType.SelectedRecord };
				for (int i = 0; i < triggers.Length; i++)
				{
					var command = new UserCommand(project, "cmd" + i) { Trigger = triggers[i], TargetContext = panel };
					project.RegisterCommand(command);
					// Only cmd2 checks the row: the item must differ from "bad", with "bad item"
					// as the message. All the others just log "ran " and their id.
					if (i == 2)
						AddAction(command, UserAction.ActionTypes.Validate, "orders", "item<>\"bad\"", "bad item");
					else
						AddAction(command, UserAction.ActionTypes.Logging, null, "ran " + command.Id);
				}
				// The panel is put on a sheet and shown, so that its grid exists for the edits.
				Frame sheet = project.AddFrameUnique("受注");
				sheet.Add(panel);
				mainForm.ShowWindow(sheet, true);
				mainForm.SelectContext(panel);
				object insert = typeof(MainForm).GetField("bntLineInsert", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(mainForm);
				// Calls the ribbon insert button's private Execute with a null argument, as a
				// click would.
				insert.GetType().GetMethod("Execute", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(insert, new object[] { null });
				rows = panel.ViewRecordList.Count;
				TableChartView grid = panel.GetCachedSource().TableView;
				// 利用者がセルに入力して確定するのと同じく編集し、確定は裏で行われるので終わりの記録を待つ
				foreach (var edit in new[] { new[] { "bad", "bad item" }, new[] { "pen", "ran cmd3" } })
				{
					// Each pair is the value to type and the start of the log message that ends
					// that edit: "bad" fails with "bad item", and "pen" ends at "ran cmd3".
					Application.DoEvents();
					grid.SelectField(panel.GetProperty("item"));
					grid.BeginEdit();
					// Single fails unless exactly one editing text box is visible.
					grid.Controls.OfType<TextBox>().Single(t => t.Visible).Text = edit[0];
					Assert.True(grid.CommitPendingEdit());
					DateTime limit = DateTime.Now.AddSeconds(30);
					// Committing finishes in the background, so the loop pumps messages until the
					// expected message appears or 30 seconds pass.
					while (!mainForm.GetService<LoggingService>().Logs.Any(l => l.Message.StartsWith(edit[1])) && DateTime.Now < limit)
					{
						Application.DoEvents();
						Thread.Sleep(10);
					}
				}
				// A marker that separates the trigger runs before the Up key from the one after
				// it.
				mainForm.GetService<LoggingService>().Write("ran selection");
				// 利用者が ↑ キーで前の行を選ぶ
				typeof(GridBase).GetMethod("OnKeyDown", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(grid, new object[] { new KeyEventArgs(Keys.Up) });
			});
			Assert.Equal(2, rows);
			// Traced: the insert runs cmd0 and selecting the new row runs cmd4. Typing "bad" runs
			// cmd1, then cmd2 fails with the error line and cmd3 does not run. Typing "pen" runs
			// cmd1, cmd2 passes without logging, and cmd3 runs. Then comes the marker, and the Up
			// key runs cmd4. Lines are trimmed because each line is the code, a space and the
			// message.
			Assert.Equal(new[] { "ran cmd0", "ran cmd4", "ran cmd1", "CTL42-3E bad item[orders]", "ran cmd1", "ran cmd3", "ran selection", "ran cmd4" },
				result.Logs.Select(l => l.Trim()).Where(l => l.StartsWith("ran ") || l.Contains("bad item")));
		}

		/// <summary>
		/// 「ナビゲーション表示」のアクションでワークフローを切り替えると、前のワークフローの手順のボタンと矢印は破棄されます。
		/// 消したナビゲーションのボタンも、シートを表示し直すと破棄されます。
		/// </summary>
		[Fact]
		public void ShowNavigationSwitchingWorkflowsDisposesTheReplacedSteps()
		{
			Control[] replaced = null;
			Control removed = null;
			var result = AppHost.Run((mainForm, r) =>
			{
				Project project = mainForm.Project;
				foreach (string id in new[] { "受注", "出荷" })
				{
					// Each panel gets a sheet with its own id, which the navigation items below
					// refer to.
					XmlDataJobsTests.AddPanel(project, id, new[] { "no" }).Frame = project.AddFrameUnique(id);
					// Each workflow has two items: the 受注 sheet and its own sheet, so both items
					// of the 受注 workflow point to the same sheet.
					var navigation = new Navigation(project) { Id = id + "の流れ", Name = id, Width = 80, MenuWidth = 80 };
					navigation.ItemList.Add(new Navigation.Item(project.GetContext("受注").Frame, "受注"));
					navigation.ItemList.Add(new Navigation.Item(project.GetContext(id).Frame, id));
					project.navigations.Add(navigation);
				}
				var command = new UserCommand(project, "流れ");
				UserAction show = AddAction(command, UserAction.ActionTypes.ShowNavigation, "受注の流れ");
				Assert.True(RunLikeButtonBar(mainForm, command));
				object bar = DesignJobsTests.Field<object>(mainForm, "sideInfoPanel");
				var steps = DesignJobsTests.Field<Control>(bar, "WorkflowLayoutPanel");
				// A copy of the step controls taken before the switch; the asserts expect three of
				// them.
				replaced = steps.Controls.Cast<Control>().ToArray();
				// Changing the same action's modifier makes the second run switch to the other
				// workflow.
				show.Modifier = "出荷の流れ";
				Assert.True(RunLikeButtonBar(mainForm, command));
				// シートを開く(開いたシートのパネルが選ばれてから、ナビゲーションのボタンが並ぶ)
				mainForm.TryOpenContext(project.GetContext("受注"));
				mainForm.TryOpenContext(project.GetContext("受注"));
				var buttons = DesignJobsTests.Field<Control>(bar, "NaviPanel");
				// The NaviPanel button for the second navigation; it must be disposed once that
				// navigation is removed and the sheet is shown again.
				removed = buttons.Controls.Cast<Control>().Single(b => b.Text == "出荷");
				project.navigations.Remove(project.FindNavigation("出荷の流れ"));
				mainForm.TryOpenContext(project.GetContext("受注"));
			});
			Assert.Equal(3, replaced.Length);
			// Each control's text serves as the failure message.
			Assert.All(replaced, c => Assert.True(c.IsDisposed, c.Text));
			Assert.True(removed.IsDisposed);
		}
	}
}
