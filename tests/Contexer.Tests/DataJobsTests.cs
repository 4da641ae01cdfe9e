/*
 * Exercises the data features of the application end to end, mostly by asserting on what users
 * see. The features are row entry and undo on an open sheet, bulk edit and delete, filtering by
 * condition bars, search panels and user commands, formula evaluation and errors, calculated
 * fields, grouped aggregates, working-day calendars, period rows, cross tabulation and diagrams.
 * Most tests build the sales panel through AddSales, seed it with AddRow, then read the visible
 * rows back as one string through Rows, so each expectation is a single comparison. Tests needing
 * the main window run inside AppHost.Run with a callback that answers dialogs. The rest use a bare
 * Project from NewProject and drive forms through UiRun.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace TalroRix.Contexer.Tests
{
	/// <summary>
	/// データの仕事(17〜21): 行の入力・複製・削除と元に戻す、一括修正・一括削除、絞込み・並べ替え、
	/// 計算式と集計と休日、期間・クロス集計・ダイアグラム。業務アプリはプログラムの API で作ります。
	/// </summary>
	public class DataJobsTests
	{
		/// <summary>
		/// MainForm なしで業務アプリを作るときのサービスの置き場所(ログだけを持つ)
		/// </summary>
		private sealed class LogOnlyHost : IServiceHost
		{
			/// <summary>
			/// The only service this host hands out; it is built in the constructor with this host
			/// passed in.
			/// </summary>
			private readonly LoggingService log;

			internal LogOnlyHost()
			{
				log = new LoggingService(this);
			}

			public T GetService<T>() where T : IAddinHost
			{
				// Returns the logger when T is a type the logging service is or implements; any
				// other request yields default(T), so a caller asking this host for another
				// service gets nothing back.
				return log is T service ? service : default(T);
			}
		}

		private static Project NewProject()
		{
			// A project with no main window behind it: the data manager's host can supply logging
			// and nothing else.
			return new Project(new DataManager(new LogOnlyHost()));
		}

		/// <summary>
		/// 「売上」パネル(商品・単価・数量・日付)を作り、コンテキストを作り直します(ContextForm と同じ)。
		/// </summary>
		private static Context AddSales(Project project)
		{
			Context sales = project.AddContext("売上");
			sales.AddProperty("商品", Model.DataTypes.String);
			sales.AddProperty("単価", Model.DataTypes.Decimal);
			sales.AddProperty("数量", Model.DataTypes.Decimal);
			sales.AddProperty("日付", Model.DataTypes.DateTime);
			// Rebuilt once after all four properties are added and before any record is written
			// through them; tests that add more properties later rebuild again.
			project.RebuildContexts();
			return sales;
		}

		private static ContextData AddRow(Context context, string item, decimal price, decimal quantity)
		{
			ContextData record = context.AddRecord();
			// A null item leaves 商品 unset, which gives a row whose product shows as an empty entry
			// in Rows output (for example the trailing comma in "みかん,").
			if (item != null)
				record["商品"] = item;
			record["単価"] = price;
			record["数量"] = quantity;
			return record;
		}

		private static string Rows(Context context, params string[] properties)
		{
			// Reads only ViewRecordList, so filters and sorts must already be applied. Values
			// within a row are joined by ':' and rows by ','; rows りんご/120 and みかん/80 with
			// properties 商品 and 単価 give "りんご:120,みかん:80".
			return string.Join(",", context.ViewRecordList.Select(r => string.Join(":", properties.Select(p => Model.CastString(r[p])))));
		}

		private static void Refresh(Context context)
		{
			// Touch then Refresh is the pair the tests call after changing data, filters or
			// settings before reading ViewRecordList.
			context.Touch();
			context.Refresh();
		}

		private static CellValue Evaluate(Context context, ContextData record, string formula, Model.DataTypes type = Model.DataTypes.String)
		{
			// The result type defaults to String; only the date-plus-time case asks for DateTime.
			var set = new ExpressionSet(formula, context.Project, context, type);
			// A fresh evaluator is made for each call; failures come back through
			// CellValue.Succeeded and ErrorMessage, which the error tests read instead of catching
			// exceptions.
			return ExpressionEvaluator.Create(context, record, new TaskWorld(null)).Evaluate(set);
		}

		private static bool IsMessageBox(Form form)
		{
			// Matched by the runtime type name, so any form whose class is named MessageBoxForm
			// counts.
			return form.GetType().Name == "MessageBoxForm";
		}

		#region 17. 行の入力・複製・削除、シートの履歴、元に戻す

		/// <summary>
		/// シートに開いたパネルで、行の追加(Ctrl+N)、複製(Ctrl+D)、削除(Delete、確認に答える)を行い、
		/// それぞれを元に戻す・やり直す。シートを切り替えて戻る・進むで行き来する。
		/// </summary>
		[Fact]
		public void RecordsAreAddedDuplicatedDeletedAndUndoneOnTheOpenSheet()
		{
			var log = new List<string>();
			// Read by the dialog callback: false answers the delete confirmation with No, true
			// with Yes.
			bool answerYes = true;
			AppHost.Result result = AppHost.Run((main, run) =>
			{
				Project project = main.Project;
				Context sales = AddSales(project);
				Context customers = project.AddContext("顧客");
				customers.AddProperty("氏名", Model.DataTypes.String);
				project.RebuildContexts();
				Frame salesSheet = project.AddFrameUnique("売上シート");
				salesSheet.Add(sales);
				Frame customerSheet = project.AddFrameUnique("顧客シート");
				customerSheet.Add(customers);
				main.ShowWindow(salesSheet, true);
				// Single also asserts that the sales sheet shows exactly one panel.
				AddinView view = main.GetSheetEntry(salesSheet).Panels.Single();
				Assert.NotNull(view.TableView);
				// 表の右クリックメニューの項目に文字がある
				Assert.Empty(typeof(TableChartView).GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Select(f => f.GetValue(view.TableView)).OfType<ContextMenuStrip>()
					.SelectMany(m => m.Items.OfType<ToolStripMenuItem>()).Where(i => string.IsNullOrEmpty(i.Text)).Select(i => i.Name));
				UndoService undo = main.GetService<UndoService>();

				// The test expects the inserted row to become the selected record, so it is the
				// one filled in below.
				view.InsertRecord();
				ContextData entered = sales.SelectedRecord;
				Assert.NotNull(entered);
				entered["商品"] = "りんご";
				entered["単価"] = 120m;
				entered["数量"] = 2m;
				// Duplicating moves the selection to the copy (NotSame checks this), so the log
				// shows two identical りんご:120 rows.
				view.DuplicateRecord(entered);
				log.Add("duplicated " + Rows(sales, "商品", "単価"));
				Assert.NotSame(entered, sales.SelectedRecord);
				// Each Undo and Redo is logged separately so the expected list shows the copy
				// vanishing and coming back.
				undo.Undo();
				log.Add("undo duplicate " + Rows(sales, "商品", "単価"));
				undo.Redo();
				log.Add("redo duplicate " + Rows(sales, "商品", "単価"));

				// Selects the second visible row before deleting; DeleteRecords asks for
				// confirmation through a message box that the callback answers.
				sales.SelectedRecord = sales.ViewRecordList[1];
				// The first attempt is refused, so the logged count stays at 2.
				answerYes = false;
				view.DeleteRecords();
				log.Add("delete refused " + sales.ViewRecordList.Count);
				answerYes = true;
				view.DeleteRecords();
				log.Add("deleted " + sales.ViewRecordList.Count);
				undo.Undo();
				log.Add("undo delete " + Rows(sales, "商品", "単価"));
				undo.Redo();
				log.Add("redo delete " + sales.ViewRecordList.Count);

				SheetHistoryService history = main.GetService<SheetHistoryService>();
				// Opening the customer sheet adds a history step, so GoBack returns to the sales
				// sheet and GoForward to the customers; the logged Frame.Id equals the name given
				// to AddFrameUnique.
				main.ShowWindow(customerSheet, true);
				history.GoBack();
				log.Add("back " + main.CurrentSession2.Frame.Id);
				history.GoForward();
				log.Add("forward " + main.CurrentSession2.Frame.Id);
			}, form =>
			{
				// Only message boxes are handled here; returning false hands every other form back
				// to AppHost.
				if (!IsMessageBox(form))
					return false;
				log.Add("asked " + UiRun.Describe(form));
				// Setting DialogResult on a modal form closes it with that answer.
				form.DialogResult = answerYes ? DialogResult.Yes : DialogResult.No;
				return true;
			});

			Assert.Empty(result.ThreadExceptions);
			Assert.Empty(result.Dialogs);
			Assert.Equal(new[]
			{
				"duplicated りんご:120,りんご:120",
				"undo duplicate りんご:120",
				"redo duplicate りんご:120,りんご:120",
			}, log.Take(3));
			// Entries 3 and 5 are the two confirmation prompts; they are matched with Contains,
			// not Equal.
			Assert.Contains("選択している1行を削除しますか?", log[3]);
			Assert.Equal("delete refused 2", log[4]);
			Assert.Contains("選択している1行を削除しますか?", log[5]);
			Assert.Equal(new[]
			{
				"deleted 1",
				"undo delete りんご:120,りんご:120",
				"redo delete 1",
				"back 売上シート",
				"forward 顧客シート",
			}, log.Skip(6));
		}

		/// <summary>
		/// シートのパネルの表(行のない所)をクリックするとそのパネルが選ばれてリボンの「行の挿入」が押せるようになり、
		/// キー(↓)で行を選ぶと「行の複製」「行の削除」も押せるようになります。
		/// </summary>
		[Fact]
		public void ClickingTheGridAndChoosingARowEnableTheRibbonRowCommands()
		{
			var states = new List<string>();
			AppHost.Run((main, run) =>
			{
				Context sales = AddSales(main.Project);
				AddRow(sales, "りんご", 100m, 1m);
				Frame sheet = main.Project.AddFrameUnique("売上シート");
				sheet.Add(sales);
				main.ShowWindow(sheet, true);
				TableChartView grid = main.GetSheetEntry(sheet).Panels.Single().TableView;
				// Reads Enabled for the three ribbon buttons, found by their text among every
				// ToolStrip in the main window; Single fails if a label is missing or appears
				// twice.
				Action state = () => states.Add(string.Join(",", new[] { "行の挿入", "行の複製", "行の削除" }.Select(label =>
					AppHost.AllControls(main).OfType<ToolStrip>().SelectMany(s => s.Items.Cast<ToolStripItem>()).Single(i => i.Text == label).Enabled)));
				state();
				// Calls the protected OnMouseDown through reflection with a left click at x=2,
				// y=Height-2, a spot below the single row, so the panel is picked without picking
				// a row.
				typeof(GridBase).GetMethod("OnMouseDown", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(grid, new object[] { new MouseEventArgs(MouseButtons.Left, 1, 2, grid.Height - 2, 0) });
				state();
				// The Down key then selects the row, which is what enables duplicate and delete.
				typeof(GridBase).GetMethod("OnKeyDown", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(grid, new object[] { new KeyEventArgs(Keys.Down) });
				state();
			});
			// Nothing enabled before the click, only insert after it, all three after the key.
			Assert.Equal(new[] { "False,False,False", "True,False,False", "True,True,True" }, states);
		}

		#endregion

		#region 18. 一括修正・一括削除

		/// <summary>
		/// 絞り込んだ表示行だけを一括修正する(数値でない入力は警告してダイアログを開き直す)、元に戻す・やり直す。
		/// 表示行の一括削除と元に戻す。
		/// </summary>
		[Fact]
		public void BulkEditAndBulkDeleteCoverTheShownRowsAndAreUndone()
		{
			var log = new List<string>();
			// Answers for successive BulkEditDialog openings: the first is not a number, so a
			// warning appears and the dialog opens again; the second is accepted.
			// Assert.Empty(answers) later proves both were used.
			var answers = new Queue<string>(new[] { "百五十", "150" });
			AppHost.Result result = AppHost.Run((main, run) =>
			{
				Context sales = AddSales(main.Project);
				AddRow(sales, "りんご", 100m, 1m);
				AddRow(sales, "みかん", 50m, 4m);
				AddRow(sales, "りんご", 200m, 3m);
				ContextLogicService logic = main.GetService<ContextLogicService>();
				UndoService undo = main.GetService<UndoService>();
				// Filtering to りんご shows only the 100 and 200 rows; bulk edit and bulk delete then
				// act on those two only.
				logic.ApplyUserFilter(sales.GetProperty("商品"), "りんご", ConditionOper.EQ);
				Refresh(sales);
				log.Add("shown " + Rows(sales, "商品", "単価"));

				// Sets 単価 on the shown rows to 150: both 100 and 200 become 150, while the hidden
				// みかん keeps 50.
				logic.BulkUpdateProperty(sales.GetProperty("単価"));
				log.Add("edited " + Rows(sales, "商品", "単価"));
				undo.Undo();
				log.Add("undo edit " + Rows(sales, "商品", "単価"));
				undo.Redo();
				log.Add("redo edit " + Rows(sales, "商品", "単価"));

				// Deletes the shown りんご rows; the filter is released before reading so the log
				// proves only みかん remains.
				logic.DeleteAllRecords(sales);
				logic.ReleaseUserFilters(sales.GetProperty("商品"));
				Refresh(sales);
				log.Add("deleted " + Rows(sales, "商品", "単価"));
				undo.Undo();
				// Undo brings both deleted rows back; the expected text lists them after みかん.
				Refresh(sales);
				log.Add("undo delete " + Rows(sales, "商品", "単価"));
			}, form =>
			{
				if (form is BulkEditDialog dialog)
				{
					dialog.InputText = answers.Dequeue();
					// The OK click submits the text; the non-numeric first answer leads to the
					// warning handled below.
					UiRun.Find<Button>(form, "okButton").PerformClick();
					return true;
				}
				if (IsMessageBox(form))
				{
					// Logged before closing so the warning text can be checked as log[1].
					log.Add("warned " + UiRun.Describe(form));
					form.Close();
					return true;
				}
				return false;
			});

			Assert.Empty(result.ThreadExceptions);
			Assert.Empty(result.Dialogs);
			Assert.Empty(answers);
			Assert.Equal("shown りんご:100,りんご:200", log[0]);
			Assert.Contains("単価には、数値を入力して下さい。", log[1]);
			Assert.Equal(new[]
			{
				"edited りんご:150,りんご:150",
				"undo edit りんご:100,りんご:200",
				"redo edit りんご:150,りんご:150",
				"deleted みかん:50",
				"undo delete みかん:50,りんご:150,りんご:150",
			}, log.Skip(2));
		}

		#endregion

		#region 19. 検索・絞込み・並べ替え

		/// <summary>
		/// 条件欄(ConditionBar)で演算子・項目・値を選んで検索すると、その演算子の種類ごとに合う行だけが残る。
		/// </summary>
		[Fact]
		public void ConditionBarFiltersByEachOperatorFamily()
		{
			Project project = NewProject();
			Context sales = AddSales(project);
			AddRow(sales, "りんご", 120m, 1m);
			AddRow(sales, "みかん", 80m, 2m);
			AddRow(sales, "Apple", 300m, 3m);
			AddRow(sales, "ぶどう", 500m, 4m);
			// The fifth row has no product; it appears as an empty entry wherever a filter keeps
			// it.
			AddRow(sales, null, 50m, 5m);
			// 条件パネルのボタンは文字を持ち、重ならずに並ぶ
			UiRun.Run(() =>
			{
				using (var form = new Form())
				{
					form.Controls.Add(new ConditionPanel { Dock = DockStyle.Fill });
					form.Show();
					// The four named buttons are checked for having text and for not overlapping,
					// with the panel docked to fill a shown form.
					UiRun.AssertLaidOut(form, "SearchButton", "HighlightButton", "ClearFilterButton", "AddBarButton");
				}
			});
			// This panel is never shown; each case sets one bar, calls ApplyQuery(false), and
			// refreshes the context to read the result.
			var panel = new ConditionPanel();
			panel.SetContext(sales);

			// Worked cases: GE 120 keeps 120, 300 and 500; LT 120 keeps 80 and the no-product row
			// (the trailing empty entry); Range "80\n300" keeps 120, 80 and 300, so both ends
			// count. IN, NotIN and Range take newline-separated values. Like "apple" matches Apple
			// only with IgnoreCase, and EQ "app" matches nothing even ignoring case.
			var expected = new List<(ConditionOper oper, string property, string value, bool ignoreCase, string rows)>
			{
				(ConditionOper.GE, "単価", "120", false, "りんご,Apple,ぶどう"),
				(ConditionOper.LT, "単価", "120", false, "みかん,"),
				(ConditionOper.EQ, "商品", "みかん", false, "みかん"),
				(ConditionOper.NE, "商品", "みかん", false, "りんご,Apple,ぶどう,"),
				(ConditionOper.Like, "商品", "ん", false, "りんご,みかん"),
				(ConditionOper.NotLike, "商品", "ん", false, "Apple,ぶどう"),
				(ConditionOper.StartWith, "商品", "り", false, "りんご"),
				(ConditionOper.EndWith, "商品", "う", false, "ぶどう"),
				(ConditionOper.Like, "商品", "apple", false, ""),
				(ConditionOper.Like, "商品", "apple", true, "Apple"),
				(ConditionOper.EQ, "商品", "app", true, ""),
				(ConditionOper.Null, "商品", "", false, ""),
				(ConditionOper.NotNull, "商品", "", false, "りんご,みかん,Apple,ぶどう"),
				(ConditionOper.IN, "商品", "りんご\nぶどう", false, "りんご,ぶどう"),
				(ConditionOper.NotIN, "商品", "りんご\nぶどう", false, "みかん,Apple,"),
				(ConditionOper.Range, "単価", "80\n300", false, "りんご,みかん,Apple"),
			};
			var actual = new List<string>();
			foreach (var c in expected)
			{
				// Cleared before each case so conditions from earlier cases do not pile up.
				panel.ClearConditionRows();
				ConditionBar bar = panel.AddConditionRow();
				bar.HomeProperty = sales.GetProperty(c.property);
				bar.Operator = c.oper;
				bar.ValueText = c.value;
				bar.IgnoreCase = c.ignoreCase;
				panel.ApplyQuery(false);
				sales.Refresh();
				actual.Add(c.oper + " " + Rows(sales, "商品"));
			}
			// Each entry is prefixed with its operator so a failing case names itself.
			Assert.Equal(expected.Select(c => c.oper + " " + c.rows), actual);

			// 条件を外すとすべての行に戻る
			panel.ClearConditionRows();
			panel.ApplyQuery(false);
			sales.Refresh();
			// All five rows come back, including the one with no product.
			Assert.Equal(5, sales.ViewRecordList.Count);
			// 大文字小文字を区別しない比較では、半角の濁音(ｶﾞ)が全角の濁音(ガ)に合う
			Assert.True(Model.EvaluateCondition("ガム", "ｶﾞ", ConditionOper.StartWith, true));
			Assert.True(Model.EvaluateCondition("ガム", "ｶﾞﾑ", ConditionOper.EQ, true));
			Assert.True(Model.EvaluateCondition("ガム", "ｶﾞﾑ", ConditionOper.Like, true));
		}

		/// <summary>
		/// 検索の追加(mcAddSearch_Click → SearchWizardForm)で「単価(以上)」と「商品」の検索パネルを作ると、値がないときは
		/// すべての行、値を入れるとそれに合う行、値を消すとまたすべての行が出る。
		/// </summary>
		[Fact]
		public void SearchWizardPanelNarrowsRowsByItsValues()
		{
			Project project = NewProject();
			Context sales = AddSales(project);
			// The sales panel is placed on a sheet before the wizard runs.
			project.AddFrameUnique("売上シート").Add(sales);
			AddRow(sales, "りんご", 120m, 1m);
			AddRow(sales, "みかん", 80m, 2m);
			AddRow(sales, "りんご", 300m, 3m);
			AddRow(sales, "ぶどう", 500m, 4m);
			List<string> dialogs = UiRun.Run(() =>
			{
				using (var form = new SearchWizardForm(sales))
				{
					form.Shown += (s, e) =>
					{
						CheckedListBox fields = UiRun.Find<CheckedListBox>(form, "PropertyListBox");
						fields.SelectedItem = "単価";
						fields.SetItemChecked(fields.Items.IndexOf("単価"), true);
						// Picks the long operator label whose parsed value is GE, so 単価 searches
						// as "at least"; 商品 is then checked with whatever operator the combo
						// holds.
						UiRun.Find<ComboBox>(form, "OperComboBox").SelectedItem = FilterCondition.ConditionTypeListLong.Cast<string>().First(o => FilterCondition.ParseConditionOper(o) == ConditionOper.GE);
						fields.SelectedItem = "商品";
						fields.SetItemChecked(fields.Items.IndexOf("商品"), true);
						UiRun.Find<Button>(form, "RegisterButton").PerformClick();
					};
					form.ShowDialog();
				}
			});
			Assert.Empty(dialogs);
			// Registering produces a search context named after the panel with "_検索" appended.
			Context search = project.GetContext("売上_検索");
			Refresh(search);
			Refresh(sales);
			var log = new List<string> { Rows(sales, "商品", "単価") };
			// Values typed into the search record act as the criteria. 単価 200 with 商品 りんご leaves
			// only りんご:300. Nulling both brings all four rows back.
			ContextData values = search.SelectedRecord;
			values["単価"] = 200m;
			values["商品"] = "りんご";
			Refresh(sales);
			log.Add(Rows(sales, "商品", "単価"));
			values["単価"] = null;
			values["商品"] = null;
			Refresh(sales);
			log.Add(Rows(sales, "商品", "単価"));
			string all = "りんご:120,みかん:80,りんご:300,ぶどう:500";
			Assert.Equal(new[] { all, "りんご:300", all }, log);
		}

		/// <summary>
		/// 同じ項目の条件を Or でまとめると、いずれかに合う行が残り、否定(NotIN)ではどれにも合わない行が残る。
		/// </summary>
		[Fact]
		public void OrConditionKeepsRowsMatchingAnyPart()
		{
			Project project = NewProject();
			Context sales = AddSales(project);
			AddRow(sales, "りんご", 120m, 1m);
			AddRow(sales, "みかん", 80m, 2m);
			AddRow(sales, "ぶどう", 500m, 4m);
			var panel = new ConditionPanel();
			panel.SetContext(sales);
			ConditionBar cheap = panel.AddConditionRow();
			cheap.HomeProperty = sales.GetProperty("単価");
			cheap.Operator = ConditionOper.LT;
			cheap.ValueText = "100";
			ConditionBar dear = panel.AddConditionRow();
			dear.HomeProperty = sales.GetProperty("単価");
			dear.Operator = ConditionOper.GT;
			dear.ValueText = "400";

			// Groups two conditions on 単価 under one Or: below 100 or above 400 keeps みかん (80) and
			// ぶどう (500).
			var either = new OrFilterCondition(sales.GetProperty("単価"), FilterCondition.Occasion.ByUser);
			either.AddCondition(cheap.CreateFilterCondition());
			either.AddCondition(dear.CreateFilterCondition());
			sales.ConditionList.Add(either);
			Refresh(sales);
			Assert.Equal("みかん,ぶどう", Rows(sales, "商品"));

			// NotIN turns the group into "matches neither", leaving only りんご at 120.
			either.Operator = ConditionOper.NotIN;
			Refresh(sales);
			Assert.Equal("りんご", Rows(sales, "商品"));
		}

		/// <summary>
		/// ユーザーコマンドのフィルタ・ソート・フィルタ解除の動作が、パネルの行を絞り、並べ替え、元に戻す。
		/// </summary>
		[Fact]
		public void FilterSortAndCancelActionsOfAUserCommand()
		{
			var log = new List<string>();
			AppHost.Result result = AppHost.Run((main, run) =>
			{
				Project project = main.Project;
				Context sales = AddSales(project);
				AddRow(sales, "りんご", 120m, 1m);
				AddRow(sales, "みかん", 80m, 2m);
				AddRow(sales, "ぶどう", 500m, 4m);
				UserCommandService commands = main.GetService<UserCommandService>();
				// Builds a one-action command aimed at the 売上 panel for each call and returns
				// ExecuteCommand's result, which is logged before the rows.
				Func<UserAction.ActionTypes, string[], bool> run1 = (type, parameters) =>
				{
					var command = new UserCommand(project, "操作" + type);
					UserAction action = UserAction.Create(command, type);
					action.Modifier = "売上";
					action.SetParameters(parameters);
					command.ActionList.Add(action);
					return commands.ExecuteCommand(command);
				};
				// 単価 >= 100 hides みかん at 80.
				log.Add(run1(UserAction.ActionTypes.ApplyFilter, new[] { "単価", "100", "GE" }) + " " + Rows(sales, "商品"));
				// The descending sort leaves the filter in place: ぶどう 500 comes before りんご 120.
				log.Add(run1(UserAction.ActionTypes.ApplySort, new[] { "単価", "降順" }) + " " + Rows(sales, "商品"));
				// Cancelling the 単価 filter shows all three rows in insertion order again.
				log.Add(run1(UserAction.ActionTypes.FilterCancel, new[] { "単価" }) + " " + Rows(sales, "商品"));
				// 値段 is not a property of the panel, so ExecuteCommand returns False and the rows
				// are untouched.
				log.Add(run1(UserAction.ActionTypes.ApplyFilter, new[] { "値段", "100", "GE" }) + " " + Rows(sales, "商品"));
			});

			Assert.Empty(result.ThreadExceptions);
			Assert.Empty(result.Dialogs);
			Assert.Equal(new[]
			{
				"True りんご,ぶどう",
				"True ぶどう,りんご",
				"True りんご,みかん,ぶどう",
				"False りんご,みかん,ぶどう",
			}, log);
		}

		#endregion

		#region 20. 計算式・計算項目・集計・休日

		/// <summary>
		/// 演算子の優先順位(比較 &lt; 文字結合 &lt; 加減 &lt; 乗除 &lt; べき乗)と左結合、符号、括弧、先頭の「=」。
		/// </summary>
		[Fact]
		public void FormulaOperatorsFollowPrecedenceAndLeftAssociativity()
		{
			Project project = NewProject();
			Context sales = AddSales(project);
			ContextData record = AddRow(sales, "りんご", 120m, 3m);
			// Worked cases: 2^3^2 gives 64, so ^ groups from the left as (2^3)^2; 10-2-3 gives 5
			// and 8/2*2 gives 8 for the same reason. With 単価 120, -単価+1 gives -119, so unary minus
			// binds before +. "a"&1+2 gives a3 because + is done before &. A doubled quote inside
			// a string yields one quote.
			var cases = new Dictionary<string, string>
			{
				{ "1+2*3", "7" },
				{ "(1+2)*3", "9" },
				{ "=10-2-3", "5" },
				{ "8/2*2", "8" },
				{ "2^3^2", "64" },
				{ "2*3^2", "18" },
				{ "-単価+1", "-119" },
				{ "-(1+2)*2", "-6" },
				{ "単価*数量", "360" },
				{ "[単価]*2", "240" },
				{ "\"a\"&1+2", "a3" },
				{ "1+2=3", "True" },
				{ "1+1<>2", "False" },
				{ "2>=2", "True" },
				{ "\"a\"\"b\"", "a\"b" },
			};
			foreach (KeyValuePair<string, string> c in cases)
			{
				CellValue value = Evaluate(sales, record, c.Key);
				Assert.True(value.Succeeded, c.Key + ": " + value.ErrorMessage);
				// The formula text is put on both sides so a mismatch message names the formula.
				Assert.Equal(c.Key + " = " + c.Value, c.Key + " = " + Model.CastString(value.Value));
			}
		}

		/// <summary>
		/// 文法の誤りは ErrorExpression になって解析が失敗し、評価は位置付きのメッセージで失敗する。
		/// 関数の引数の数や型の誤りは評価で失敗する。
		/// </summary>
		[Fact]
		public void FormulaErrorsAreReportedAsErrorExpressions()
		{
			Project project = NewProject();
			Context sales = AddSales(project);
			ContextData record = AddRow(sales, "りんご", 120m, 3m);
			// Each of these fails while parsing. Resolve returns false and Compiled is an
			// ErrorExpression. Evaluating it fails with the listed message plus a position phrase
			// (文字目付近).
			var parseErrors = new Dictionary<string, string>
			{
				{ "FOO(1)", "FOOという関数は定義されていません。" },
				{ "(1+2", ")がありません" },
				{ "ROUND(1,2", ")がありません" },
				{ "[単価", "]がありません" },
				{ "LEN 1", "(がありません" },
				{ "1 2", "演算子を指定してください。" },
				{ "単価@", "@に続けてコンテキスト名または相対行数を指定してください。" },
				{ "[個数@売上]+[単価@売上]", "「売上」に「個数」が定義されていません。" },
			};
			foreach (KeyValuePair<string, string> c in parseErrors)
			{
				var set = new ExpressionSet(c.Key, project, sales, Model.DataTypes.Decimal);
				Assert.False(set.Resolve(), c.Key);
				Assert.IsType<ErrorExpression>(set.Compiled);
				CellValue value = Evaluate(sales, record, c.Key);
				Assert.False(value.Succeeded, c.Key);
				Assert.True(value.ErrorMessage.Contains(c.Value) && value.ErrorMessage.Contains("文字目付近"), c.Key + ": " + value.ErrorMessage);
			}
			// These parse but fail only when evaluated: argument counts for ROUND and MID,
			// multiplying a string, and an unknown context name; only the listed text is required,
			// with no position.
			var evaluationErrors = new Dictionary<string, string>
			{
				{ "ROUND(1,2,3)", "ROUND" },
				{ "MID(\"abc\")", "MID" },
				{ "\"a\"*2", "文字列型の値で掛け算はできません。" },
				{ "ROWS(\"仕入\")", "仕入というコンテキストが見つかりません。" },
			};
			foreach (KeyValuePair<string, string> c in evaluationErrors)
			{
				CellValue value = Evaluate(sales, record, c.Key);
				Assert.False(value.Succeeded, c.Key);
				Assert.True(value.ErrorMessage.Contains(c.Value), c.Key + ": " + value.ErrorMessage);
			}
		}

		/// <summary>
		/// 関数は引数に項目の値・式を取り、日付・数値・文字列を扱う。
		/// </summary>
		[Fact]
		public void FunctionsTakeRecordValuesAsArguments()
		{
			Project project = NewProject();
			Context sales = AddSales(project);
			ContextData record = AddRow(sales, "りんご", 120m, 3m);
			// 2024/1/31 is a Wednesday, and the test expects WEEKDAY to give 4 for it, numbering
			// from Sunday as 1.
			record["日付"] = new DateTime(2024, 1, 31);
			// A row with no product and zero numbers, used for the NZ and ISNULL checks.
			ContextData empty = AddRow(sales, null, 0m, 0m);
			// Worked cases: 120/7 rounded to 2 places is 17.14. EDATE moves 1/31 one month to
			// 2024/2/29, so 2024*100+29 is 202429. REPLACE starting past the end appends, so abc
			// becomes abcX. MAX picks 150 from 120, 3*50 and 10. 120*3 = 360 > 300 gives 大.
			var cases = new Dictionary<string, string>
			{
				{ "IF(単価*数量>300,\"大\",\"小\")", "大" },
				{ "ROUND(単価/7,2)", "17.14" },
				{ "MID(\"abcdef\",2,3)&LEN(商品)", "bcd3" },
				{ "REPLACE(\"abc\",2,5,\"X\")&REPLACE(\"abc\",5,1,\"X\")", "aXabcX" },
				{ "MAX(単価,数量*50,10)", "150" },
				{ "TEXT(単価*1000,\"#,##0\")", "120,000" },
				{ "YEAR(EDATE(日付,1))*100+DAY(EDATE(日付,1))", "202429" },
				{ "WEEKDAY(日付)", "4" },
				{ "WEEKDAY=WEEKDAY(TODAY)", "True" },
				{ "D(日付)", "31" },
				{ "AND(単価>100,NOT(数量>3))", "True" },
			};
			foreach (KeyValuePair<string, string> c in cases)
			{
				CellValue value = Evaluate(sales, record, c.Key);
				Assert.True(value.Succeeded, c.Key + ": " + value.ErrorMessage);
				Assert.Equal(c.Key + " = " + c.Value, c.Key + " = " + Model.CastString(value.Value));
			}
			Assert.Equal("なし", Model.CastString(Evaluate(sales, empty, "NZ(商品,\"なし\")").Value));
			Assert.Equal("True", Model.CastString(Evaluate(sales, empty, "ISNULL(商品)").Value));
			// 日付+1:30 adds one hour thirty minutes when the result type is DateTime.
			Assert.Equal(new DateTime(2024, 1, 31, 1, 30, 0), Evaluate(sales, record, "日付+1:30", Model.DataTypes.DateTime).Value);
		}

		/// <summary>
		/// 計算式の編集画面で式を登録すると、計算項目が各行で計算される。誤った式は警告して画面に残る。
		/// 値を変えると計算し直される。
		/// </summary>
		[Fact]
		public void CalculatedFieldIsSetInTheExpressionEditorAndRecalculated()
		{
			Project project = NewProject();
			Context sales = AddSales(project);
			// 金額 is added after AddSales, so the project is rebuilt again before rows are written.
			Context.Property amount = sales.AddProperty("金額", Model.DataTypes.Decimal);
			project.RebuildContexts();
			ContextData apple = AddRow(sales, "りんご", 120m, 3m);
			AddRow(sales, "みかん", 50m, 4m);
			// The first formula lacks ')' and is rejected with a warning while the editor stays
			// open; the second is registered.
			var typed = new Queue<string>(new[] { "(単価*数量", "単価*数量" });
			var warnings = new List<string>();
			bool registered = false;
			UiRun.Run(() =>
			{
				using (var editor = new ExpressionForm(amount))
				{
					registered = editor.ShowExpressionDialog();
				}
			}, form =>
			{
				if (form is ExpressionForm editor && typed.Count > 0)
				{
					UiRun.Find<TextBox>(editor, "ExpTextBox").Text = typed.Dequeue();
					// Mono は押したボタンの DialogResult で画面を閉じてしまい、登録の処理が誤りのときに戻す
					// None が効かない。Windows と同じく、閉じるかどうかは登録の処理に決めさせる。
					Button register = UiRun.Find<Button>(editor, "RegisterButton");
					register.DialogResult = DialogResult.None;
					register.PerformClick();
					return true;
				}
				if (IsMessageBox(form))
				{
					warnings.Add(UiRun.Describe(form));
					form.Close();
					return true;
				}
				// Any later appearance of the editor, after both formulas are used, is claimed
				// without further input.
				return form is ExpressionForm;
			});

			Assert.True(registered, string.Join("|", warnings));
			Assert.True("単価*数量" == amount.FormulaText, amount.FormulaText + " " + string.Join("|", warnings));
			// Exactly one warning is expected, from the bad first formula.
			Assert.Single(warnings);
			Assert.Contains("計算式の文法に誤りがあります。", warnings[0]);
			Refresh(sales);
			// Amounts are 120*3 = 360 and 50*4 = 200; after 数量 becomes 10, りんご recomputes to
			// 120*10 = 1200.
			Assert.Equal("りんご:360,みかん:200", Rows(sales, "商品", "金額"));
			apple["数量"] = 10m;
			Refresh(sales);
			Assert.Equal("りんご:1200,みかん:200", Rows(sales, "商品", "金額"));
		}

		/// <summary>
		/// 保存した業務アプリを開くと、計算項目は開いた後の行でも計算される。
		/// </summary>
		[Fact]
		public void CalculatedFieldOfAnOpenedAppIsCalculated()
		{
			// A unique temporary folder for the saved file, removed in finally whatever the
			// outcome.
			string folder = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "ctx-data-" + Guid.NewGuid().ToString("N"));
			System.IO.Directory.CreateDirectory(folder);
			string amount = null;
			try
			{
				AppHost.Result result = AppHost.Run((main, run) =>
				{
					// A separate project, built apart from the main window's, with the formula set
					// before saving.
					Project app = NewProject();
					Context sales = AddSales(app);
					sales.AddProperty("金額", Model.DataTypes.Decimal).FormulaText = "単価*数量";
					app.RebuildContexts();
					string path = System.IO.Path.Combine(folder, "売上.ctp");
					new ProjectSerializer(app).SaveFile(path);

					// After CallProject succeeds, main.Project holds the saved 売上 context, and the
					// new row is added to that one.
					Assert.True(main.CallProject(AppRuntime.FromPath(path)));
					Context opened = main.Project.GetContext("売上");
					ContextData record = AddRow(opened, "りんご", 120m, 3m);
					Refresh(opened);
					// Captured here and asserted after the host ends and the folder is deleted;
					// 120*3 gives 360.
					amount = Model.CastString(record["金額"]);
				});
				Assert.Empty(result.ThreadExceptions);
			}
			finally
			{
				System.IO.Directory.Delete(folder, true);
			}
			Assert.Equal("360", amount);
		}

		/// <summary>
		/// 列でグループ化すると、項目の集計方法(合計・平均・最小・最大・最初・最後)でグループの行が集計される。
		/// </summary>
		[Fact]
		public void GroupedRowsAreAggregatedByEachPropertysKind()
		{
			Project project = NewProject();
			Context sales = project.AddContext("売上");
			sales.AddProperty("商品", Model.DataTypes.String);
			var kinds = new[]
			{
				AggregateCalculator.AggregateKind.Sum, AggregateCalculator.AggregateKind.Average,
				AggregateCalculator.AggregateKind.Minimum, AggregateCalculator.AggregateKind.Maximum,
				AggregateCalculator.AggregateKind.First, AggregateCalculator.AggregateKind.Last,
			};
			foreach (AggregateCalculator.AggregateKind kind in kinds)
				sales.AddProperty(kind.ToString(), Model.DataTypes.Decimal).Alignment = kind;
			project.RebuildContexts();
			// りんご receives 100, 300, 200 in that order; みかん receives 50.
			foreach (var row in new[] { ("りんご", 100m), ("みかん", 50m), ("りんご", 300m), ("りんご", 200m) })
			{
				ContextData record = sales.AddRecord();
				record["商品"] = row.Item1;
				foreach (AggregateCalculator.AggregateKind kind in kinds)
					record[kind.ToString()] = row.Item2;
			}
			// 列の見出しメニューの「グループ化」と同じ
			sales.SetSortBinding(new PropertyBinding(sales.GetProperty("商品")));
			Refresh(sales);

			// For りんご: sum 600, average 200, minimum 100, maximum 300, first 100 and last 200 by
			// insertion order; みかん's single row gives 50 for every kind. The groups come out with
			// みかん before りんご.
			Assert.Equal("みかん:50:50:50:50:50:50,りんご:600:200:100:300:100:200",
				Rows(sales, new[] { "商品" }.Concat(kinds.Select(k => k.ToString())).ToArray()));
		}

		/// <summary>
		/// WORKDAY・NETWORKDAYS は既定では土日と元日を休み、エンティティ名を渡すとその holiday 属性を、
		/// コンテキストと項目を渡すとその行の休日項目を使う。
		/// </summary>
		[Fact]
		public void HolidayCalendarsDecideWorkingDays()
		{
			Project project = NewProject();
			Context sales = AddSales(project);
			ContextData record = AddRow(sales, "りんご", 120m, 3m);
			// Entity calendar: 2024/12/30 marked as a holiday and 2025/1/1 marked as a working
			// day, overriding the default rules for those dates.
			Entity entityCalendar = project.AddEntity("会社暦");
			Entity.Attribute date = entityCalendar.AddAttribute("日付");
			date.DataType = Model.DataTypes.DateTime;
			Entity.Attribute holiday = entityCalendar.AddAttribute("holiday");
			holiday.DataType = Model.DataTypes.Boolean;
			EntityData closed = entityCalendar.CreateData();
			closed[date] = new DateTime(2024, 12, 30);
			closed[holiday] = true;
			entityCalendar.AddData(closed);
			EntityData open = entityCalendar.CreateData();
			open[date] = new DateTime(2025, 1, 1);
			open[holiday] = false;
			entityCalendar.AddData(open);

			Context contextCalendar = project.AddContext("休業日");
			Context.Property day = contextCalendar.AddProperty("日", Model.DataTypes.DateTime);
			contextCalendar.AddProperty("休", Model.DataTypes.Boolean);
			// The context calendar is keyed by its date; of its two rows only 12/31 has 休 set.
			contextCalendar.EntityClass.SetPrimaryKey(day.Attribute);
			project.RebuildContexts();
			foreach (int d in new[] { 30, 31 })
			{
				ContextData row = contextCalendar.AddRecord();
				row["日"] = new DateTime(2024, 12, d);
				row["休"] = d == 31;
			}

			// Worked cases: from 1/6 back 3 working days lands on 12/31 (1/3, 1/2, skip 1/1,
			// 12/31). NETWORKDAYS from 12/30 to 1/6 counts 12/30, 12/31, 1/2, 1/3, 1/6 = 5,
			// including both ends; swapping the dates gives -5. With 会社暦, 12/30 is off but 1/1
			// counts, so the total is still 5.
			var cases = new Dictionary<string, string>
			{
				// 12/27(金)から3営業日: 12/30, 12/31, (1/1 休), 1/2
				{ "WORKDAY(\"2024/12/27\",3)", "2025/01/02" },
				{ "WORKDAY(\"2025/01/06\",-3)", "2024/12/31" },
				{ "NETWORKDAYS(\"2024/12/30\",\"2025/01/06\")", "5" },
				{ "NETWORKDAYS(\"2025/01/06\",\"2024/12/30\")", "-5" },
				// 会社暦: 12/30 休、1/1 出勤、ほかは既定
				{ "WORKDAY(\"2024/12/27\",3,\"会社暦\")", "2025/01/02" },
				{ "NETWORKDAYS(\"2024/12/30\",\"2025/01/06\",\"会社暦\")", "5" },
				// 休業日: 12/31 だけが休み(ない日は出勤)
				{ "WORKDAY(\"2024/12/30\",2,\"休業日\",\"休\")", "2025/01/02" },
			};
			foreach (KeyValuePair<string, string> c in cases)
			{
				CellValue value = Evaluate(sales, record, c.Key);
				Assert.True(value.Succeeded, c.Key + ": " + value.ErrorMessage);
				// Date results convert with a midnight time part, which is stripped before
				// comparing.
				string text = Model.CastString(value.Value).Replace(" 00:00:00", "");
				Assert.Equal(c.Key + " = " + c.Value, c.Key + " = " + text);
			}
			// An unknown calendar name: the three-argument form reports a missing entity, the
			// four-argument form a missing context.
			CellValue missing = Evaluate(sales, record, "WORKDAY(\"2024/12/27\",3,\"暦\")");
			Assert.False(missing.Succeeded);
			Assert.Contains("エンティティが見つかりません。暦", missing.ErrorMessage);
			missing = Evaluate(sales, record, "NETWORKDAYS(\"2024/12/27\",\"2025/01/06\",\"暦\",\"休\")");
			Assert.False(missing.Succeeded);
			Assert.Contains("コンテキストが見つかりません。暦", missing.ErrorMessage);
		}

		#endregion

		#region 21. 期間・クロス集計・ダイアグラム

		/// <summary>
		/// 時系列の設定画面(PeriodDialog)で開始日と日数を決めると、パネルに一日一行が作られる。
		/// </summary>
		[Fact]
		public void PeriodDialogGeneratesOneRowPerPeriod()
		{
			Project project = NewProject();
			Context days = project.AddContext("日程");
			days.AddProperty("予定", Model.DataTypes.String);
			project.RebuildContexts();
			List<string> dialogs = UiRun.Run(() =>
			{
				// ContextForm の「時系列」ボタンと同じ
				using (var dialog = new PeriodDialog())
				{
					dialog.Shown += (s, e) =>
					{
						// Absolute origin, five periods, starting 2024/12/30, then OK.
						UiRun.Find<ComboBox>(dialog, "originComboBox").SelectedIndex = (int)Context.PeriodClass.OriginTypes.Absolute;
						UiRun.Find<NumericUpDown>(dialog, "amountUpDown").Value = 5;
						UiRun.Find<DateTimePicker>(dialog, "baseTimePicker").Value = new DateTime(2024, 12, 30);
						UiRun.Find<Button>(dialog, "okButton").PerformClick();
					};
					if (dialog.ShowDialog() == DialogResult.OK)
					{
						// Period properties are set up before GetPeriod copies the dialog's
						// settings into PeriodInfo.
						days.SetupPeriodProperties(dialog.IsPeriodic);
						dialog.GetPeriod(days.PeriodInfo);
					}
				}
			});
			Assert.Empty(dialogs);
			// Rebuilt and refreshed before reading; five rows from 12/30 through 1/3, crossing the
			// year end, are expected.
			project.RebuildContexts();
			Refresh(days);

			Assert.Equal(new[] { "12/30", "12/31", "1/1", "1/2", "1/3" },
				days.ViewRecordList.Select(r => ((DateTime)r["表題"]).ToString("M/d")));
			// On every generated row, 表題 and 日付 hold the same value.
			Assert.Equal(days.ViewRecordList.Select(r => r["日付"]), days.ViewRecordList.Select(r => r["表題"]));
		}

		/// <summary>
		/// クロス集計の画面で展開軸のパネルと値の型を選んで登録すると、元のパネルの行が軸の行ごとの値を持ち、
		/// 値は行と軸の組の明細として残る。
		/// </summary>
		[Fact]
		public void CrossContextFormExpandsAPanelOverAnAxis()
		{
			Project project = NewProject();
			Context staff = project.AddContext("担当");
			staff.EntityClass.SetPrimaryKey(staff.AddProperty("名前", Model.DataTypes.String).Attribute);
			Context month = project.AddContext("月");
			month.EntityClass.SetPrimaryKey(month.AddProperty("月名", Model.DataTypes.String).Attribute);
			// 店 only serves to pick a title column before the axis is switched to 月.
			project.AddContext("店").AddProperty("店名", Model.DataTypes.String);
			project.RebuildContexts();
			foreach (string name in new[] { "1月", "2月", "3月" })
				month.AddRecord()["月名"] = name;
			foreach (string name in new[] { "佐藤", "鈴木" })
				staff.AddRecord()["名前"] = name;
			List<string> dialogs = UiRun.Run(() =>
			{
				// 「集計パネルの追加」(MainForm.CreateCrossFrame) と同じ
				using (var form = new CrossContextForm(staff))
				{
					form.Shown += (s, e) =>
					{
						// 別の軸で表題を選んでから軸を替えると、表題は新しい軸のキーに戻る
						UiRun.Find<ComboBox>(form, "AxisContextComboBox").SelectedItem = "店";
						UiRun.Find<ComboBox>(form, "TitleComboBox").SelectedItem = "店名";
						UiRun.Find<ComboBox>(form, "AxisContextComboBox").SelectedItem = "月";
						UiRun.Find<ComboBox>(form, "DataTypeComboBox").SelectedItem = "数値";
						UiRun.Find<Button>(form, "RegisterButton").PerformClick();
						// The form is closed explicitly after registering.
						form.Close();
					};
					form.ShowDialog();
				}
			});
			Assert.Empty(dialogs);
			project.RebuildContexts();
			Assert.True(staff.IsExtended);
			Assert.Same(month, staff.ExtendInfo.AxisContext);
			// The time key is 月名, the key of the final axis, not the 店名 chosen earlier.
			Assert.Same(month.GetProperty("月名"), staff.ExtendInfo.TimeKey);
			Context content = staff.ExtendInfo.ContentContext;
			Context.Property value = content.GetProperty("内容");
			Assert.Equal(Model.DataTypes.Decimal, value.DataType);

			Refresh(staff);
			Refresh(month);
			// The indexer's second argument is the axis position: 0, 1, 2 are 1月, 2月, 3月 in the
			// order they were added.
			staff.ViewRecordList[0][value, 0] = 10m;
			staff.ViewRecordList[0][value, 2] = 30m;
			staff.ViewRecordList[1][value, 1] = 5m;
			Refresh(staff);
			// Cells never set read back as empty text, giving "佐藤:10,,30" and "鈴木:,5,".
			Assert.Equal(new[] { "佐藤:10,,30", "鈴木:,5," },
				staff.ViewRecordList.Select(r => r["名前"] + ":" + string.Join(",", Enumerable.Range(0, 3).Select(i => Model.CastString(r[value, i])))));
			// The content context holds rows for staff and month pairs; dropping those with empty
			// values leaves exactly the three entered.
			Assert.Equal(new[] { "佐藤 1月 10", "佐藤 3月 30", "鈴木 2月 5" },
				content.DataList.Where(r => !Model.IsNullOrEmpty(r[value])).Select(r => r["名前"] + " " + r["月名"] + " " + Model.CastString(r[value])));
		}

		/// <summary>
		/// ダイアグラムのパネルの行から図形を作り(種類・位置・大きさ)、線は開始と終了の図形につながる。
		/// 動かした図形の位置は行へ書き戻される。
		/// </summary>
		[Fact]
		public void DiagramDrawsShapesFromRecordsAndConnectsLines()
		{
			Project project = NewProject();
			Context figure = project.AddContext("図");
			Context.Property name = figure.AddProperty("名前", Model.DataTypes.String);
			foreach (string id in new[] { "type", "内容", "開始", "終了", "向き" })
				figure.AddProperty(id, Model.DataTypes.String);
			foreach (string id in new[] { "X", "Y", "W", "H" })
				figure.AddProperty(id, Model.DataTypes.Integer);
			figure.EntityClass.SetPrimaryKey(name.Attribute);
			project.RebuildContexts();
			// Line L names A as its start and B as its end; its own position is 0,0.
			foreach (var shape in new[]
			{
				("A", "四角形", 10, 20, (string)null, (string)null),
				("B", "円", 200, 100, null, null),
				("L", "直線", 0, 0, "A", "B"),
			})
			{
				ContextData row = figure.AddRecord();
				row["名前"] = shape.Item1;
				row["type"] = shape.Item2;
				row["X"] = shape.Item3;
				row["Y"] = shape.Item4;
				row["W"] = 80;
				row["H"] = 40;
				row["開始"] = shape.Item5;
				row["終了"] = shape.Item6;
				// Every row gets 矢印, which the line reports as its end shape.
				row["向き"] = "矢印";
			}
			Refresh(figure);

			var shapes = new List<string>();
			List<string> dialogs = UiRun.Run(() =>
			{
				// MainForm.InitializeActiveChartSheet と同じ
				using (var chart = new CanvasChart(figure))
				{
					chart.Size = new System.Drawing.Size(400, 300);
					chart.RefreshView();
					foreach (キャンバス図形 shape in chart.Canvas.ShapeList)
					{
						// Shape type name plus its position and size rectangle, such as
						// "{X=10,Y=20,Width=80,Height=40}".
						string text = shape.GetType().Name + " " + shape.位置と大きさ;
						if (shape is TalroRix.Contexer.Diagram.関係線図形 line)
							text += " " + line.開始部品?.Record["名前"] + "→" + line.終了部品?.Record["名前"] + " " + line.終点形状;
						shapes.Add(text);
					}
					using (var image = new System.Drawing.Bitmap(400, 300))
					using (var graphics = System.Drawing.Graphics.FromImage(image))
					{
						// Each shape is drawn once onto a bitmap; nothing about the drawing itself
						// is checked.
						foreach (キャンバス図形 shape in chart.Canvas.ShapeList)
							shape.Render(graphics, System.Drawing.Point.Empty);
					}
					// The first shape is A; setting X to 55 and storing it writes 55 back to A's
					// row, checked at the end.
					キャンバス図形 moved = chart.Canvas.ShapeList[0];
					moved.X = 55;
					chart.StorePosition(moved);
					// 複製した図形の線種を変えても元の図形の線種は変わらず、複製の線種は設定したとおりに読める
					キャンバス図形 copy = moved.複製();
					copy.線種 = System.Drawing.Drawing2D.DashStyle.Dash;
					shapes.Add(moved.線種 + " " + copy.線種);
					// ツールバーの設定画面(CustomToolbarForm)の部品は文字を持ち、重ならない
					using (var toolbar = new TalroRix.Contexer.Diagram.CustomToolbarForm(figure))
					{
						toolbar.Curry(chart);
						toolbar.Show();
						UiRun.AssertLaidOut(toolbar, "label1", "groupBox1", "label2", "AddButton", "label3", "V1ModeCheckBox", "DiagramDesignModeCheckBox", "RegisterButton", "closeButton");
					}
				}
			});

			Assert.Empty(dialogs);
			Assert.Equal(new[]
			{
				"四角形図形 {X=10,Y=20,Width=80,Height=40}",
				"円図形 {X=200,Y=100,Width=80,Height=40}",
			}, shapes.Take(2));
			// Only the tail is compared: start A, end B, end shape 矢印.
			Assert.EndsWith("A→B 矢印", shapes[2]);
			// The original keeps Solid while the copy reads Dash.
			Assert.Equal("Solid Dash", shapes[3]);
			Assert.Equal(55, figure.ViewRecordList[0]["X"]);
		}

		#endregion
	}
}
