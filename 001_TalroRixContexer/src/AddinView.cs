/*
 * Shows one context as a Windows Forms panel that holds a table, an input form, or both, as chosen
 * by the view mode in the context's stored layout. RebuildLayout creates or disposes the
 * TableChartView and FormDesignerPanel to match that mode, and IsValid and Refresh detect when
 * they no longer match. Operations that change data usually end the pending edit first through
 * EndCurrentEdit, then change the context, log undo steps and run user commands through main-form
 * services, and finally refresh whichever parts exist. The field editingRecord is the shared edit
 * state: BeginRecordEdit sets it, ConfirmRecord validates it before the selection moves, and
 * CancelEditing clears it. File, URL, thumbnail and list-box helpers serve the cells and form
 * fields, and Dispose releases the cached menu, thumbnail images and assist window.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace TalroRix.Contexer
{
	/// <summary>
	/// パネル（コンテキスト）を表示するビュー
	/// 画面構成（ContextLayout.ViewMode）に従って表（TableChartView）と入力フォーム（FormDesignerPanel）を持ち、
	/// 行の追加・削除・値の変更などの操作を両方の画面に代わって行う。コンテキストの表示元として Context.GetCachedSource で参照される。
	/// </summary>
	internal class AddinView : UserControl, FormBase, IAffectTarget
	{
		/// <summary>
		/// Gives access to the services (undo, user commands, panel and context logic), the data
		/// manager, context selection and the property panel.
		/// </summary>
		private readonly MainForm mainForm;
		private readonly Context context;
		private TableChartView tableView;
		private FormDesignerPanel designerPanel;
		/// <summary>
		/// Row whose edit is open. While it is non-null IsEditing is true, and moving to another
		/// row first requires this row to pass ConfirmRecord. Only CancelEditing and the
		/// EditingRecord setter clear it.
		/// </summary>
		private ContextData editingRecord;
		/// <summary>行選択時のコマンドを最後に実行した行</summary>
		private ContextData commandRecord;
		/// <summary>
		/// Thumbnails cached per path, ignoring case. A null path is stored under the empty key.
		/// Entries stay until Dispose, which disposes their images.
		/// </summary>
		private readonly Dictionary<string, ThumbnailEntry> thumbnails = new Dictionary<string, ThumbnailEntry>(StringComparer.OrdinalIgnoreCase);
		private ContextMenuStrip designMenu;
		/// <summary>
		/// Set by EditAssistRelation. While it is visible, IsSynchronous reports true.
		/// </summary>
		private AssistWindow assistWindow;

		internal AddinView(MainForm mainForm, Context context)
		{
			this.mainForm = mainForm;
			this.context = context;
			this.Name = context.Id;
			// A non-empty ControlSize wins over Size. RebuildLayout reads ControlSize again as the
			// size of the form part when both parts are shown.
			this.Size = context.StoreState.ControlSize.IsEmpty ? context.StoreState.Size : context.StoreState.ControlSize;
			this.BorderStyle = BorderStyle.FixedSingle;
			// Builds the table and form for the current view mode before the control is first
			// shown.
			RebuildLayout();
		}

		#region 構成

		/// <summary>
		/// 表示しているコンテキスト
		/// </summary>
		internal Context Context
		{
			get { return context; }
		}

		/// <summary>
		/// パネルの題名
		/// </summary>
		internal string Title
		{
			// Falls back to DisplayName when Title is null or empty.
			get { return string.IsNullOrEmpty(context.Title) ? context.DisplayName : context.Title; }
		}

		public string MessageTitle
		{
			get { return Title; }
		}

		/// <summary>
		/// 表（表を表示しない画面構成ならnull）
		/// </summary>
		internal TableChartView TableView
		{
			get { return tableView; }
		}

		/// <summary>
		/// 展開表示の軸のコンテキストの表
		/// </summary>
		internal TableChartView AxisView
		{
			get
			{
				// Only an extended context with an axis context has an axis view. The view is
				// looked up through the axis context's cached source, so the result is null until
				// that view exists.
				if (!context.IsExtended || context.ExtendInfo.AxisContext == null)
					return null;
				AddinView axis = context.ExtendInfo.AxisContext.GetCachedSource();
				return axis == null ? null : axis.TableView;
			}
		}

		/// <summary>
		/// 入力フォーム（フォームを表示しない画面構成ならnull）
		/// </summary>
		internal FormDesignerPanel DesignerPanel
		{
			get { return designerPanel; }
		}

		/// <summary>
		/// 条件バーを表示するか（表を表示しているとき）
		/// </summary>
		internal bool ShowsConditionBar
		{
			get { return tableView != null; }
		}

		/// <summary>
		/// 入力中の画面（フォームにフォーカスがあればフォーム、なければ表）
		/// </summary>
		internal Control ActiveEditor
		{
			get
			{
				// The form wins if it holds focus or if no table exists. Otherwise the table is
				// returned, which is null when neither part exists; ActivateView then focuses this
				// control itself.
				if (designerPanel != null && (designerPanel.ContainsFocus || tableView == null))
					return designerPanel;
				return tableView;
			}
		}

		/// <summary>
		/// 表示が画面構成に合っているか（合っていなければ Refresh で作り直す）
		/// </summary>
		internal bool IsValid
		{
			get
			{
				if (IsDisposed)
					return false;
				bool showTable, showForm;
				GetParts(out showTable, out showForm);
				// Compares which parts exist with which parts the mode asks for. For example, mode
				// Text with a table still present gives false, and Refresh then rebuilds.
				return (tableView != null) == showTable && (designerPanel != null) == showForm;
			}
		}

		/// <summary>
		/// 画面構成から、表とフォームを表示するかを求める
		/// </summary>
		private void GetParts(out bool showTable, out bool showForm)
		{
			ContextLayout.ViewMode2 mode = context.StoreState.ViewMode;
			// Table gives the table only, Text gives the form only, TableText gives both, and any
			// other mode value gives neither part.
			showTable = mode == ContextLayout.ViewMode2.Table || mode == ContextLayout.ViewMode2.TableText;
			showForm = mode == ContextLayout.ViewMode2.Text || mode == ContextLayout.ViewMode2.TableText;
		}

		/// <summary>
		/// 画面構成が変わっていれば作り直し、内容を描き直す
		/// </summary>
		public override void Refresh()
		{
			// Rebuilds only on a mismatch, so parts that already match the mode are kept together
			// with their state.
			if (!IsDisposed && !IsValid)
				RebuildLayout();
			RedrawContent();
			base.Refresh();
		}

		/// <summary>
		/// 現在のビューか（選択中のコンテキストのビュー）
		/// </summary>
		internal bool IsCurrent
		{
			get { return context.Project.SelectedContext == context; }
		}

		/// <summary>
		/// 利用者が操作中のビューか
		/// </summary>
		internal bool IsActive { get; set; }

		/// <summary>
		/// このビューのコンテキストを選択中にして、操作中のビューにする（focusならフォーカスも移す）
		/// </summary>
		internal void ActivateView(bool focus)
		{
			Project project = context.Project;
			// Calls SelectContext only when the selection actually changes.
			if (project.SelectedContext != context)
				mainForm.SelectContext(context);
			IsActive = true;
			if (focus)
			{
				Control editor = ActiveEditor;
				if (editor != null)
					editor.Focus();
				else
					Focus();
			}
		}

		/// <summary>
		/// コマンドを同期実行するか（入力補助などのダイアログ表示中）
		/// </summary>
		internal bool IsSynchronous
		{
			// Because && binds tighter than ||, this is true when the assist window exists and is
			// visible, or when the hosting form is shown modally.
			get { return assistWindow != null && assistWindow.Visible || Modal(); }
		}

		private bool Modal()
		{
			Form form = FindForm();
			return form != null && form.Modal;
		}

		/// <summary>
		/// 画面構成に合わせて表とフォームを作り、置き場所を決める
		/// </summary>
		internal void RebuildLayout()
		{
			ContextLayout layout = context.StoreState;
			bool showTable, showForm;
			GetParts(out showTable, out showForm);
			// Layout stays suspended while parts are added or removed. The finally block makes
			// sure it resumes and lays out even if building a part throws.
			SuspendLayout();
			try
			{
				if (showTable && tableView == null)
				{
					tableView = new TableChartView(mainForm, context, this);
					// Passes false so that activating the view from a focus event does not call
					// Focus again.
					tableView.GotFocus += (sender, e) => ActivateView(false);
					tableView.RowSelected += (grid, column, row, cell) => mainForm.SelectContext(context);
					Controls.Add(tableView);
				}
				else if (!showTable && tableView != null)
				{
					Controls.Remove(tableView);
					tableView.Dispose();
					tableView = null;
				}
				if (showForm && designerPanel == null)
				{
					designerPanel = new FormDesignerPanel(mainForm, this);
					Controls.Add(designerPanel);
					// The new form is filled at once so that it shows the current record before
					// the next refresh.
					designerPanel.RefreshView();
				}
				else if (!showForm && designerPanel != null)
				{
					Controls.Remove(designerPanel);
					designerPanel.Dispose();
					designerPanel = null;
				}
				// The table fills whatever the docked form leaves free.
				if (tableView != null)
					tableView.Dock = DockStyle.Fill;
				if (designerPanel != null)
				{
					if (tableView == null)
					{
						designerPanel.Dock = DockStyle.Fill;
					}
					else
					{
						// 両方のときはフォームを指定の辺に寄せ、残りを表にする
						designerPanel.Dock = EdgeToDock(layout.AnchorSide);
						// A width or height of 0 in ControlSize means half of this control. For
						// example, with Width 800 and a left edge, the form gets 400.
						Size form = layout.ControlSize;
						if (designerPanel.Dock == DockStyle.Left || designerPanel.Dock == DockStyle.Right)
							designerPanel.Width = form.Width > 0 ? form.Width : Width / 2;
						else
							designerPanel.Height = form.Height > 0 ? form.Height : Height / 2;
						// WinForms docks controls from the back of the z-order first. Sending the
						// form to the back lets it claim its edge before the Fill table takes the
						// rest.
						designerPanel.SendToBack();
					}
				}
			}
			finally
			{
				ResumeLayout(true);
			}
		}

		/// <summary>
		/// Bottom, Left and Right map directly. Top and any other edge value give DockStyle.Top.
		/// </summary>
		private static DockStyle EdgeToDock(ContextLayout.Edge edge)
		{
			switch (edge)
			{
				case ContextLayout.Edge.Bottom:
					return DockStyle.Bottom;
				case ContextLayout.Edge.Left:
					return DockStyle.Left;
				case ContextLayout.Edge.Right:
					return DockStyle.Right;
				default:
					return DockStyle.Top;
			}
		}

		/// <summary>
		/// 配置の計算を止め、次のメッセージ処理で再開する
		/// </summary>
		internal void MySuspendLayout()
		{
			// With a window handle, the resume is posted through BeginInvoke, so layout stays
			// suspended until the message queue reaches it. Without a handle nothing can be
			// posted, so layout resumes at once without laying out.
			SuspendLayout();
			if (IsHandleCreated)
				BeginInvoke(new MethodInvoker(() => ResumeLayout(true)));
			else
				ResumeLayout(false);
		}

		/// <summary>
		/// 表とフォームの内容を描き直す
		/// </summary>
		internal void RedrawContent()
		{
			if (tableView != null)
				tableView.RefreshAll();
			if (designerPanel != null)
				designerPanel.RefreshView();
			// Invalidates the child controls as well.
			Invalidate(true);
		}

		/// <summary>
		/// パネルの色・題名・内容を設定に合わせて描き直す
		/// </summary>
		internal void RefreshPanel()
		{
			// Applies the panel color only when it is a real color. Transparent or empty leaves
			// BackColor as it is.
			if (context.PanelColor != Color.Transparent && !context.PanelColor.IsEmpty)
			{
				BackColor = context.PanelColor;
				if (designerPanel != null)
					designerPanel.SetCanvasBackColor(context.PanelColor);
			}
			// Rebuilds first so that a changed view mode takes effect before the headers and
			// contents are redrawn.
			RebuildLayout();
			if (tableView != null)
			{
				tableView.RefreshHeaders();
				tableView.RefreshView();
			}
			if (designerPanel != null)
				designerPanel.RefreshView();
		}

		/// <summary>
		/// 表とフォームの表示を更新する（allなら表の行も作り直す）
		/// </summary>
		internal void RefreshViews(bool all)
		{
			if (tableView != null)
			{
				// With all set, the row set is built again, as needed after adding, deleting or
				// regenerating rows.
				if (all)
					tableView.RefreshRows();
				// 現在の行を読み直してから表全体を描き直す
				tableView.OnRefreshContent();
				tableView.RefreshView();
			}
			if (designerPanel != null)
				designerPanel.RefreshView();
		}

		/// <summary>
		/// 選択行の変化を表とフォームに反映する
		/// </summary>
		internal void RefreshSelection()
		{
			if (tableView != null)
			{
				// Aligns the table's active row with the context's selected record before
				// redrawing.
				tableView.ActiveRecord = context.SelectedRecord;
				tableView.RefreshView();
			}
			if (designerPanel != null)
				designerPanel.RefreshViewFromContext();
		}

		/// <summary>
		/// 項目の見出しを描き直す
		/// </summary>
		internal void RefreshTitles()
		{
			Text = Title;
			if (tableView != null)
				tableView.RefreshHeaders();
			if (designerPanel != null)
				designerPanel.RefreshView();
		}

		/// <summary>
		/// 選択行をフォームに表示し直す（F2で編集が求められていればフォームの入力欄に移る）
		/// </summary>
		internal void RefreshEditor()
		{
			if (designerPanel == null)
				return;
			designerPanel.RefreshViewFromContext();
			// Moves focus into the form's input only when an edit was requested. This method does
			// not reset EditRequested.
			if (EditRequested)
				designerPanel.ReturnFocus();
		}

		/// <summary>
		/// F2などで編集が求められているか
		/// </summary>
		internal bool EditRequested { get; set; }

		/// <summary>
		/// 絞り込みの変化を条件の表示に反映する
		/// </summary>
		internal void RefreshFilterView()
		{
			Text = Title;
			// Text is first reset to Title, so a suffix from an earlier filter is removed when the
			// filter is now empty.
			string filter = context.BuildFilterText();
			if (tableView != null)
				tableView.RefreshHeaders();
			// 絞り込み中は題名に条件を添えて知らせる
			if (!string.IsNullOrEmpty(filter))
				Text = Title + " (" + filter.Replace(Environment.NewLine, ", ") + ")";
		}

		/// <summary>
		/// 表の文字の大きさ
		/// </summary>
		internal ContextLayout.SizeLevel2 FontSize
		{
			get { return context.StoreState.SizeLevel; }
			set { context.StoreState.SizeLevel = value; }
		}

		/// <summary>
		/// 文字の大きさの設定を表とフォームに当てる
		/// </summary>
		internal void Formating()
		{
			if (tableView != null)
			{
				tableView.ApplyFontLevel(FontSize);
				tableView.RefreshView();
			}
			if (designerPanel != null)
			{
				designerPanel.FontSizeLevel = FontSize;
				designerPanel.RefreshView();
			}
		}

		/// <summary>
		/// 表を使える状態にするか（処理中は操作を止める）
		/// </summary>
		internal void SetEnabled(bool enabled)
		{
			Enabled = enabled;
			// A disabled panel shows the wait cursor.
			Cursor = enabled ? Cursors.Default : Cursors.WaitCursor;
		}

		/// <summary>
		/// ドラッグ中の行を受け取れる連携先として色で示す（Emptyで元に戻す）
		/// </summary>
		internal void SetHighlightColor(Color color)
		{
			if (color.IsEmpty)
			{
				// Empty restores the panel color. A transparent or empty panel color falls back to
				// SystemColors.Control, mirroring the check in RefreshPanel.
				BackColor = context.PanelColor == Color.Transparent || context.PanelColor.IsEmpty ? SystemColors.Control : context.PanelColor;
			}
			else
			{
				BackColor = color;
			}
			if (tableView != null)
				tableView.SetPanelColor(BackColor);
			Invalidate(true);
		}

		/// <summary>
		/// フォーム設計用の右クリックメニュー
		/// </summary>
		internal ContextMenuStrip GetDesignMenu()
		{
			// The menu is built once on first use and reused until Dispose. Each handler checks
			// designerPanel when clicked, because RebuildLayout can remove the form after the menu
			// was made.
			if (designMenu == null)
			{
				// フォームの設計操作（項目・コマンド・画像の追加と自動配置）を並べる
				designMenu = new ContextMenuStrip();
				designMenu.Items.Add("項目の追加(&A)", null, (sender, e) => ExecuteAction(ActionKind.AddProperty));
				designMenu.Items.Add("コマンドの追加(&C)", null, (sender, e) => { if (designerPanel != null) designerPanel.AddCommand(); });
				designMenu.Items.Add("機能ボタンの追加(&F)", null, (sender, e) => { if (designerPanel != null) designerPanel.AddFunctionButton(); });
				designMenu.Items.Add("画像の追加(&I)", null, (sender, e) => { if (designerPanel != null) designerPanel.AddImage(); });
				designMenu.Items.Add(new ToolStripSeparator());
				designMenu.Items.Add("自動配置(&R)", null, (sender, e) => { if (designerPanel != null) designerPanel.ApplyAutoArrange(true); });
			}
			return designMenu;
		}

		/// <summary>
		/// リボンやボタンのコマンドをフォームに渡す
		/// </summary>
		internal void ExecuteCommand(CommandId id)
		{
			// Without a form, toolbar commands have no effect.
			if (designerPanel != null)
				designerPanel.HandleToolbarAction(id);
		}

		/// <summary>
		/// 画面の操作を行う（項目の追加はプロパティ設定画面を開く）
		/// </summary>
		internal void ExecuteAction(ActionKind kind)
		{
			switch (kind)
			{
				case ActionKind.AddProperty:
					// Without a form there is nowhere to place a new field, so the main form's
					// property panel opens instead.
					if (designerPanel != null)
						designerPanel.AddNewItem();
					else
						mainForm.ShowPropertyPanel();
					break;
				default:
					// Every other action kind is handled as a view-size action.
					ApplyViewSize(kind);
					break;
			}
		}

		/// <summary>
		/// 表示の大きさを変える（Fitは表の列幅を内容に合わせる）
		/// </summary>
		internal void ApplyViewSize(ActionKind kind)
		{
			switch (kind)
			{
				// Smallest and Small both map to the Small level.
				case ActionKind.Smallest:
				case ActionKind.Small:
					FontSize = ContextLayout.SizeLevel2.Small;
					break;
				case ActionKind.Normal:
					FontSize = ContextLayout.SizeLevel2.Medium;
					break;
				case ActionKind.Large:
					FontSize = ContextLayout.SizeLevel2.Large;
					break;
				case ActionKind.Largest:
					FontSize = ContextLayout.SizeLevel2.Huge;
					break;
				// Fit sets each column to its measured width and returns before Formating, so the
				// font level is left unchanged.
				case ActionKind.Fit:
					if (tableView != null)
					{
						foreach (TableChartView.GridColumnBase column in tableView.Columns)
							tableView.Columns[column.Index].Width = tableView.MeasureColumnWidth(column.Index);
						tableView.RefreshView();
					}
					return;
				default:
					return;
			}
			// Reached only by the font-size cases, to apply the new level to both parts.
			Formating();
		}

		/// <summary>
		/// 入出力先からデータを読み直して表示する
		/// </summary>
		internal void ReloadDataSource()
		{
			// Pending input must be committed and valid before reading. Otherwise the reload is
			// abandoned.
			if (!EndCurrentEdit())
				return;
			// Each connection is read, then GenerateData rebuilds the records, and the rows are
			// rebuilt because their set may have changed.
			foreach (Context.ConnectionClass connection in context.GetConnectionClasses())
				mainForm.DataManager.ReadData(connection);
			context.GenerateData();
			RefreshViews(true);
		}

		/// <summary>
		/// 変更を入出力先へ書き出す
		/// </summary>
		internal void UpdateDataSource()
		{
			if (!EndCurrentEdit())
				return;
			// Writes synchronously. Rows are not rebuilt afterwards, only their content redrawn.
			mainForm.DataManager.WriteContextSync(context);
			RefreshViews(false);
		}

		/// <summary>
		/// フォームの配置項目を初期状態に戻して画面を作り直す
		/// </summary>
		internal void RebuildFrame()
		{
			// Discards pending input before the item layout is reset, so no edit refers to removed
			// items.
			CancelEditing();
			context.StoreState.ResetItems();
			RebuildLayout();
			RefreshPanel();
		}

		/// <summary>
		/// 絞り込みを外したあと、データを作り直して表示する
		/// </summary>
		internal void DetachComponent()
		{
			context.GenerateData();
			RefreshFilterView();
			RefreshViews(true);
		}

		/// <summary>
		/// 絞り込みの設定を編集できるか（表を表示していて、パラメータのコンテキストでないとき）
		/// </summary>
		internal bool IsFilterEditAvailabel()
		{
			return tableView != null && !context.IsParameterContext;
		}

		/// <summary>
		/// 展開表示の内容のコンテキストに項目を加える
		/// </summary>
		internal void AddExtendProperty()
		{
			if (!context.IsExtended || context.ExtendInfo.ContentContext == null)
				return;
			AddinView content = context.ExtendInfo.ContentContext.GetCachedSource();
			if (content != null)
				content.ExecuteAction(ActionKind.AddProperty);
			else
				mainForm.ShowPropertyPanel();
		}

		/// <summary>
		/// 属性の主キーを表の列に加える
		/// </summary>
		internal void AddIdColumn()
		{
			Entity entity = context.EntityClass;
			if (entity == null || entity.PrimaryKey == null)
				return;
			// Reuses the property for the primary key if the context already has one; otherwise
			// adds it.
			Context.Property property = context.GetProperty(entity.PrimaryKey) ?? context.AddProperty(entity.PrimaryKey);
			property.ShowColumn = true;
			context.Project.MarkDirty();
			RefreshPanel();
		}

		/// <summary>
		/// 項目を削除する
		/// </summary>
		internal void RemoveProperty(Context.Property property)
		{
			if (property == null)
				return;
			// Asks for confirmation using localized message 1210 with the property's display name.
			if (!Startup.AskYesNo(LocalizedMessage.CreateMessage(1210, "項目「{0}」を削除しますか?", property.DisplayName), Title, "削除"))
				return;
			EndCurrentEdit();
			context.RemoveProperty(property);
			context.Project.MarkDirty();
			// Regenerates the data after the property is removed, then redraws the panel with the
			// new column set.
			context.GenerateData();
			RefreshPanel();
		}

		/// <summary>
		/// 入力補助の連携の画面を開く（開いていれば閉じる）
		/// </summary>
		internal void EditAssistRelation(Context.AssistRelation relation)
		{
			// Toggles the window. A visible window is closed and dropped. In any other case a new
			// window is created and shown, replacing the old reference.
			if (assistWindow != null && !assistWindow.IsDisposed && assistWindow.Visible)
			{
				assistWindow.Close();
				assistWindow = null;
				return;
			}
			assistWindow = new AssistWindow(mainForm, relation.AwayContext, relation);
			assistWindow.Show(mainForm);
		}

		/// <summary>
		/// このパネルを中に持つダイアログを閉じる
		/// </summary>
		internal void CloseModalDialog(bool accept)
		{
			Form form = FindForm();
			if (form == null || !form.Modal)
				return;
			// Accepting needs a successful commit and leaves the dialog open otherwise. Cancelling
			// discards the input first.
			if (accept && !EndCurrentEdit())
				return;
			if (!accept)
				CancelEditing();
			form.DialogResult = accept ? DialogResult.OK : DialogResult.Cancel;
			form.Close();
		}

		/// <summary>
		/// コンテキストが置かれたシートの画面にこのビューを載せる
		/// </summary>
		internal void FixControl(FrameEditor sheet)
		{
			// Acts only when the sheet shows the frame that holds this context.
			if (sheet == null || sheet.Frame != context.Frame)
				return;
			sheet.BuildPanels();
			sheet.PerformLayout();
		}

		/// <summary>
		/// このパネルが入力補助の連携の元の画面か
		/// </summary>
		internal bool BelongsTo(Context.AssistRelation relation)
		{
			return relation != null && relation.HomeContext == context;
		}

		#endregion

		#region 行の選択と移動

		/// <summary>
		/// 現在の行
		/// </summary>
		internal ContextData CurrentRecord
		{
			get { return context.SelectedRecord; }
			set
			{
				// 表で行を選ぶと、行の選択(Context.SelectRecord)がここより先に現在の行を移している
				if (context.SelectedRecord != value)
				{
					if (editingRecord != null && editingRecord != value && !ConfirmRecord(editingRecord))
						return;
					context.SelectedRecord = value;
					if (designerPanel != null)
						designerPanel.RefreshViewFromContext();
				}
				// Runs outside the check above, so selection commands still run when the table
				// already moved the selection. commandRecord keeps them from running twice for the
				// same row in a row.
				if (value != null && value != commandRecord)
					mainForm.GetService<UserCommandService>().RunSelectedRecordCommands(commandRecord = value);
			}
		}

		/// <summary>
		/// 入力補助の画面から元の行へ移れるか
		/// </summary>
		internal bool CanNavigate()
		{
			return !IsDisposed && Visible && !IsEditing;
		}

		/// <summary>
		/// 行を選び、見える位置に表示する
		/// </summary>
		internal void NavigateTo(ContextData record)
		{
			if (record == null)
				return;
			// Goes through CurrentRecord so that row validation and selection commands apply, then
			// brings the row into view in the table.
			CurrentRecord = record;
			if (tableView != null)
			{
				tableView.ActiveRecord = record;
				tableView.ScrollToSelection();
			}
			RefreshSelection();
		}

		/// <summary>
		/// 編集を確定して、元の画面の表示を入力補助の選択に合わせる（確定できなければfalse）
		/// </summary>
		internal bool Synchronize()
		{
			if (!EndCurrentEdit())
				return false;
			RefreshSelection();
			return true;
		}

		/// <summary>
		/// 指定した行の一つ前の行へ移る
		/// </summary>
		internal void MoveRecord(ContextData record)
		{
			List<ContextData> records = context.ViewRecordList;
			// IndexOf returns -1 for a row that is not in the list. With index > 0, neither the
			// first row nor an absent row moves anything. For example, index 3 moves to row 2.
			int index = records.IndexOf(record);
			if (index > 0)
				NavigateTo(records[index - 1]);
		}

		/// <summary>
		/// 現在の行の次の行へ移る
		/// </summary>
		internal void MoveNextRecord()
		{
			List<ContextData> records = context.ViewRecordList;
			// If the selected record is null or not in the list, index is -1 and the move goes to
			// row 0 whenever the list is not empty. At the last row nothing happens.
			int index = records.IndexOf(context.SelectedRecord);
			if (index + 1 < records.Count)
				NavigateTo(records[index + 1]);
		}

		/// <summary>
		/// すべての行の選択を外す（trueのとき）
		/// </summary>
		internal void TextFilter(bool uncheckAll)
		{
			// With false the call does nothing.
			if (!uncheckAll)
				return;
			context.ClearSelection();
			if (tableView != null)
				tableView.ResetSelection();
			RefreshViews(false);
		}

		/// <summary>
		/// 行の選択を関連するパネルへ伝える
		/// </summary>
		internal void PropagateRecord(ContextData record)
		{
			if (record == null)
				return;
			// Selects the record in the context, then publishes a refresh so dependent panels
			// follow.
			context.SelectRecord(record, true);
			context.PublishRefresh();
		}

		#endregion

		#region 行の編集

		/// <summary>
		/// フォームに表示して編集を受け付けている行
		/// </summary>
		internal ContextData EditingRecord
		{
			get { return editingRecord; }
			set { editingRecord = value; }
		}

		/// <summary>
		/// 編集中か（フォームの行または表のセル）
		/// </summary>
		internal bool IsEditing
		{
			// True while a form row is open for editing or the table has a cell in edit mode.
			get { return editingRecord != null || (tableView != null && tableView.IsEditing); }
		}

		/// <summary>
		/// 入力の検証中か（検証中の再入を防ぐ）
		/// </summary>
		internal bool IsValidating { get; set; }

		/// <summary>
		/// 行の追加を受け付けるか
		/// </summary>
		internal bool CanInsert
		{
			// Inserting needs the context to allow it, the stored layout to be enabled, and the
			// control itself to be enabled.
			get { return context.AllowInsert && context.StoreState.IsEnabled && Enabled; }
		}

		/// <summary>
		/// 行を変更できるか確かめる（できなければ知らせてfalse）
		/// </summary>
		internal bool CheckEditable()
		{
			if (!context.AllowUpdate || !context.StoreState.IsEnabled)
			{
				Startup.ShowWarning((LocalizedMessage)"このパネルの行は変更できません。", this);
				return false;
			}
			return true;
		}

		/// <summary>
		/// 行の編集を始める（ほかの行の編集を確定できなければfalse）
		/// </summary>
		internal bool BeginRecordEdit(ContextData record)
		{
			if (record == null)
				return false;
			// Returns true at once for the row already being edited, without validating it again.
			if (editingRecord == record)
				return true;
			// An existing row needs AllowUpdate. A row inserted in this session can be edited
			// regardless.
			if (!record.IsInserted && !context.AllowUpdate)
				return false;
			// Switching rows needs the previous row to pass validation; otherwise the previous row
			// stays the editing row.
			if (editingRecord != null && !ConfirmRecord(editingRecord))
				return false;
			editingRecord = record;
			return true;
		}

		/// <summary>
		/// 行の入力に誤りがないか確かめる（誤りがあれば知らせてfalse）
		/// </summary>
		internal bool ConfirmRecord(object target)
		{
			ContextData record = target as ContextData;
			// A null or non-record target counts as valid. A call made while another validation is
			// running also returns true at once instead of showing a second warning.
			if (record == null || IsValidating)
				return true;
			IsValidating = true;
			try
			{
				if (record.Element.HasErrors)
				{
					Startup.ShowWarning((LocalizedMessage)record.Element.GetErrorDetail(), this);
					return false;
				}
				return true;
			}
			finally
			{
				// The finally block clears the flag even if showing the warning throws.
				IsValidating = false;
			}
		}

		/// <summary>
		/// 加えた行を元に戻す操作に記録し、行追加後と行増減時のコマンドを実行する
		/// </summary>
		private void OnRecordAdded(ContextData record)
		{
			// Order: first the undo entry for the insert, then the panel-context notice, then the
			// commands for touched records.
			mainForm.GetService<UndoService>().AddInsertAction(record);
			mainForm.GetService<PanelContextService>().NotifyAddedRecord(record);
			mainForm.GetService<UserCommandService>().RunTouchedRecordCommands(context);
		}

		/// <summary>
		/// 行の変更を索引と関連する行に反映する（確定前のコマンドが失敗すればfalse。別スレッドからも呼ばれるので画面に触れない）
		/// </summary>
		internal bool CommitRecord(ContextData record)
		{
			// Validate commands run first. If they fail, the change is neither applied to related
			// rows nor is the context touched.
			if (record == null || !mainForm.GetService<UserCommandService>().RunValidateCommands(record))
				return false;
			mainForm.GetService<PanelContextService>().ApplyChangedRecord(record);
			context.Touch();
			return true;
		}

		/// <summary>
		/// 表とフォームで入力中の内容を確定し、行の編集を終える
		/// </summary>
		internal bool EndCurrentEdit()
		{
			// A table cell that cannot be committed stops the call. The form's active field is
			// committed without a result check, and the final answer comes from validating the
			// editing row, which is true when no row is being edited.
			if (tableView != null && !tableView.CommitPendingEdit())
				return false;
			if (designerPanel != null)
				designerPanel.CommitActiveField();
			return ConfirmRecord(editingRecord);
		}

		/// <summary>
		/// 入力中の内容を捨てて編集をやめる
		/// </summary>
		internal void CancelEditing()
		{
			if (tableView != null)
				tableView.EndEdit();
			if (designerPanel != null)
				designerPanel.CancelEdit();
			// Clearing the editing row means the next BeginRecordEdit will not validate the
			// discarded row.
			editingRecord = null;
		}

		/// <summary>
		/// 項目の値を設定し、元に戻す操作を記録する
		/// </summary>
		internal AssignResult AssignValue(ContextData record, Context.Property property, object value)
		{
			// The old value is read before the set so that undo can restore it. Undo is recorded
			// only for Assigned, so rejected or unchanged values leave no undo entry.
			object oldValue = record[property];
			AssignResult result = record.SetPropertyValue(property, value, true);
			if (result == AssignResult.Assigned)
			{
				record.RefreshPropertyState(property);
				mainForm.GetService<UndoService>().RecordValueChange(record, property, oldValue);
			}
			return result;
		}

		/// <summary>
		/// 表から項目の値を変える（元に戻す操作は呼び出し側で記録する）
		/// </summary>
		internal AssignResult ChangeValue(ContextData record, Context.Property property, object value)
		{
			// If the row cannot enter edit mode, the value is not set and Fail is returned.
			if (!BeginRecordEdit(record))
				return AssignResult.Fail;
			return record.SetPropertyValue(property, value, true);
		}

		/// <summary>
		/// 現在の行（編集中の行を優先）の項目の値
		/// </summary>
		internal object GetCurrentValue(Context.Property property)
		{
			// The row being edited takes precedence over the selected row. With neither, the value
			// is null.
			ContextData record = editingRecord ?? context.SelectedRecord;
			return record == null ? null : record[property];
		}

		/// <summary>
		/// 入力欄の入力候補（列挙があればその表示名）
		/// </summary>
		internal bool TryGetAutoComplete(Context.Property property, out string[] candidates)
		{
			candidates = null;
			// Without an enumeration there are no candidates. Elements with empty names are
			// skipped, so the result is false when every name is empty.
			if (property == null || property.Enumeration == null)
				return false;
			List<string> names = new List<string>();
			foreach (Enumeration.Element element in property.Enumeration.ElementList)
			{
				if (!string.IsNullOrEmpty(element.Name))
					names.Add(element.Name);
			}
			candidates = names.ToArray();
			return candidates.Length > 0;
		}

		/// <summary>
		/// 新しい行を加えて編集を始める
		/// </summary>
		internal void InsertRecord()
		{
			// Pending edits are committed before the new row exists. The new row is then logged
			// and its commands run, it is selected, opened for editing and rows are rebuilt, and
			// only then does the table scroll to it.
			if (!CanInsert || !EndCurrentEdit())
				return;
			ContextData record = context.AddRecord();
			OnRecordAdded(record);
			context.SelectRecord(record, true);
			BeginRecordEdit(record);
			RefreshViews(true);
			if (tableView != null)
			{
				tableView.ActiveRecord = record;
				tableView.ScrollToSelection();
			}
		}

		/// <summary>
		/// 初期化処理で値を入れた行を加える。追加の元になった行は先に確定する。
		/// </summary>
		internal void AddRecord(RecordInitializer initializer, ContextData baseRecord)
		{
			// Only the base row is validated here, not the pending table or form input. A null
			// initializer adds a plain record.
			if (baseRecord != null && !ConfirmRecord(baseRecord))
				return;
			ContextData record = initializer != null ? context.AddRecord(initializer) : context.AddRecord();
			OnRecordAdded(record);
			context.SelectRecord(record, true);
			BeginRecordEdit(record);
			RefreshViews(true);
		}

		/// <summary>
		/// 行を複製して選ぶ
		/// </summary>
		internal void DuplicateRecord(ContextData record)
		{
			if (record == null || !CanInsert || !EndCurrentEdit())
				return;
			// 複製と元に戻す操作の記録はコンテキスト操作のサービスが行う
			ContextData copy = mainForm.GetService<ContextLogicService>().DuplicateRecord(record);
			// A null copy means the service did not duplicate the row, so nothing is selected or
			// refreshed.
			if (copy == null)
				return;
			mainForm.GetService<UserCommandService>().RunTouchedRecordCommands(context);
			context.SelectRecord(copy, true);
			RefreshViews(true);
		}

		/// <summary>
		/// 1行を削除してよいか尋ねる
		/// </summary>
		internal bool ConfirmDelete(ContextData record)
		{
			if (record == null || !context.AllowDelete)
				return false;
			return Startup.AskYesNo((LocalizedMessage)"選択している行を削除しますか?", Title, "削除");
		}

		/// <summary>
		/// 選択している行（なければ現在の行）を確かめてから削除する
		/// </summary>
		internal void DeleteRecords()
		{
			if (!context.AllowDelete)
				return;
			int count = context.SelectedRecords.Count;
			// With no multi-selection, the current row is selected so the service deletes it. For
			// example, count 0 with a current row becomes count 1, assuming SelectRecord adds it
			// to SelectedRecords.
			if (count == 0 && context.SelectedRecord != null)
			{
				// 選択がなければ現在の行だけを選択して削除する
				context.SelectRecord(context.SelectedRecord, true);
				count = context.SelectedRecords.Count;
			}
			if (count == 0)
				return;
			if (!Startup.AskYesNo(LocalizedMessage.CreateMessage(1211, "選択している{0}行を削除しますか?", count), Title, "削除"))
				return;
			// Pending input is discarded before deletion so the editing row does not refer to a
			// deleted record.
			CancelEditing();
			// 削除と元に戻す操作の記録、削除後の選択位置の調整はコンテキスト操作のサービスが行う
			mainForm.GetService<ContextLogicService>().DeleteSelectedRecords(context);
			mainForm.GetService<UserCommandService>().RunTouchedRecordCommands(context);
			RefreshViews(true);
		}

		/// <summary>
		/// 選択している行をタブ区切りでクリップボードに写す（withHeaderなら見出し行を付ける）
		/// </summary>
		internal void CopyRecords(bool withHeader)
		{
			// Takes a snapshot of the selection, falling back to the current row when nothing is
			// selected.
			List<ContextData> records = new List<ContextData>(context.SelectedRecords);
			if (records.Count == 0 && context.SelectedRecord != null)
				records.Add(context.SelectedRecord);
			if (records.Count == 0)
				return;
			List<Context.Property> properties = new List<Context.Property>();
			// Only properties shown as table columns are copied, in PropertyList order.
			foreach (Context.Property property in context.PropertyList)
			{
				if (property.ShowColumn)
					properties.Add(property);
			}
			StringBuilder builder = new StringBuilder();
			if (withHeader)
			{
				for (int i = 0; i < properties.Count; i++)
				{
					if (i > 0) builder.Append('\t');
					builder.Append(properties[i].DisplayName);
				}
				builder.AppendLine();
			}
			foreach (ContextData record in records)
			{
				for (int i = 0; i < properties.Count; i++)
				{
					if (i > 0) builder.Append('\t');
					// Values are tab-separated in their display form, one row per line. For
					// example, Name and Qty with a header give "Name\tQty", then "Apple\t3".
					builder.Append(Model.CastStringForDisplay(record[properties[i]], properties[i]));
				}
				builder.AppendLine();
			}
			Clipboard.Clear();
			Clipboard.SetText(builder.ToString());
		}

		/// <summary>
		/// 参照セルの値を、参照先の行の見出しの値にする
		/// </summary>
		internal object ResolveReferenceValue(Context.Property property, object value)
		{
			// The value is used as a key into the enumeration's context. It is returned unchanged
			// when there is no target context, the value is empty, no row matches, or the target
			// has no label property.
			Context target = property.Enumeration != null ? property.Enumeration.EnumContext : null;
			if (target == null || Model.IsNullOrEmpty(value))
				return value;
			ContextData record = target[value];
			if (record == null || target.LabelProperty == null)
				return value;
			return record[target.LabelProperty];
		}

		#endregion

		#region ドラッグ

		/// <summary>
		/// 行のドロップを受け付けるか
		/// </summary>
		internal bool CanDrop()
		{
			// Drops are refused while a row or cell is being edited.
			return Enabled && context.AllowInsert && !IsEditing;
		}

		/// <summary>
		/// ドラッグの強調表示を元に戻す
		/// </summary>
		internal void EndDrag()
		{
			SetHighlightColor(Color.Empty);
		}

		/// <summary>
		/// 入力補助の連携で、行に別のコンテキストの行を結び付ける
		/// </summary>
		internal void LinkRecords(Context.AssistRelation relation, ContextData target, ContextData source)
		{
			if (relation == null || target == null || source == null)
				return;
			// The target row must be open for editing. If the previous editing row fails
			// validation, nothing is copied.
			if (!BeginRecordEdit(target))
				return;
			// 連携のキーと値の対応に従って、元の行の値を写す
			UndoService undo = mainForm.GetService<UndoService>();
			// Grouping lets a single undo revert every copied value. Key correspondences are
			// copied before value correspondences.
			undo.BeginGroup();
			CopyCorrespondences(relation.KeyCorrespondences, target, source, undo);
			CopyCorrespondences(relation.ValueCorrespondences, target, source, undo);
			undo.EndGroup();
			CommitRecord(target);
			RefreshViews(false);
		}

		private static void CopyCorrespondences(IEnumerable<Context.Relation.Correspondence> correspondences, ContextData target, ContextData source, UndoService undo)
		{
			foreach (Context.Relation.Correspondence correspondence in correspondences)
			{
				// Correspondences missing either side are skipped.
				if (correspondence.Home == null || correspondence.Away == null)
					continue;
				// Old value captured so the undo entry can restore it.
				object oldValue = target[correspondence.Home];
				target.SetPropertyValueSafe(correspondence.Home, source[correspondence.Away], true);
				target.RefreshPropertyState(correspondence.Home);
				undo.RecordValueChange(target, correspondence.Home, oldValue);
			}
		}

		/// <summary>
		/// ほかのコンテキストからドロップされた行を、入力補助の連携で現在の行に取り込む
		/// </summary>
		internal void DropRecord(ContextData record)
		{
			if (record == null)
				return;
			// Uses the first assist relation whose home side is this context and whose away side
			// is the dropped row's context. Without such a relation the drop is ignored.
			foreach (Context.Relation relation in context.Relations)
			{
				Context.AssistRelation assist = relation as Context.AssistRelation;
				if (assist != null && relation.HomeContext == context && relation.AwayContext == record.Context)
				{
					ContextData target = context.SelectedRecord;
					// With no selected row, a new row is added and selected when inserting is
					// allowed. Otherwise the drop is ignored.
					if (target == null)
					{
						if (!CanInsert)
							return;
						target = context.AddRecord();
						OnRecordAdded(target);
						context.SelectRecord(target, true);
					}
					LinkRecords(assist, target, record);
					return;
				}
			}
		}

		#endregion

		#region ファイル

		/// <summary>
		/// 項目の値（ファイル参照）をフルパスにする
		/// </summary>
		internal string ResolveFilePath(Context.Property property, object value)
		{
			// A file reference contributes its Name2 and any other value is cast to a string. An
			// empty result gives null before the project resolves the path.
			string path = value is CloudDbConnector.FileReference ? ((CloudDbConnector.FileReference)value).Name2 : Model.CastString(value);
			if (string.IsNullOrEmpty(path))
				return null;
			return context.Project.ResolveResourcePath(path, property.CellEditor);
		}

		/// <summary>
		/// 項目の値を表示できるURLにする（httpはそのまま、ファイルはfile:のURL）
		/// </summary>
		internal string ResolveUrl(Context.Property property, object value)
		{
			string text = Model.CastString(value);
			if (string.IsNullOrEmpty(text))
				return null;
			if (FileUtils.IsHttpUrl(text))
				return text;
			string path = ResolveFilePath(property, value);
			return path == null ? null : new Uri(path).AbsoluteUri;
		}

		/// <summary>
		/// ファイルの種類のアイコンを取り出すパス（mustExistならファイルがあるときだけ）
		/// </summary>
		internal string ResolveIconPath(Context.Property property, object value, bool mustExist)
		{
			string path = ResolveFilePath(property, value);
			// HTTP paths have no local file to take an icon from, so they give null.
			if (path == null || FileUtils.IsHttpUrl(path))
				return null;
			if (mustExist && !File.Exists(path))
				return null;
			return path;
		}

		/// <summary>
		/// 画像ファイルの表示用の画像（パスごとに覚えておく）
		/// </summary>
		internal ThumbnailEntry GetThumbnail(string path)
		{
			// Each path is loaded only on first request, matched ignoring case. A null path is
			// cached under the empty key.
			string key = path ?? "";
			ThumbnailEntry entry;
			if (!thumbnails.TryGetValue(key, out entry))
			{
				entry = new ThumbnailEntry(path);
				entry.Load();
				thumbnails[key] = entry;
			}
			return entry;
		}

		/// <summary>
		/// 項目のファイルを関連付けられたアプリケーションで開く
		/// </summary>
		internal void OpenFile(Context.Property property, object value)
		{
			string path = ResolveFilePath(property, value);
			if (string.IsNullOrEmpty(path))
				return;
			// The existence check is skipped for HTTP URLs, and directories are accepted as well
			// as files.
			if (!FileUtils.IsHttpUrl(path) && !File.Exists(path) && !Directory.Exists(path))
			{
				Startup.ShowWarning((LocalizedMessage)("ファイルが見つかりません。\n" + path), this);
				return;
			}
			try
			{
				// Opens the path with its associated application. Any exception is shown as a
				// warning.
				Process.Start(path);
			}
			catch (Exception ex)
			{
				Startup.ShowWarning((LocalizedMessage)("ファイルを開けません。" + ex.Message), this);
			}
		}

		/// <summary>
		/// 項目のファイルを別の場所に保存する
		/// </summary>
		internal void SaveFileAs(Context.Property property, object value)
		{
			string path = ResolveFilePath(property, value);
			if (string.IsNullOrEmpty(path) || !File.Exists(path))
			{
				Startup.ShowWarning((LocalizedMessage)"保存するファイルがありません。", this);
				return;
			}
			using (SaveFileDialog dialog = new SaveFileDialog())
			{
				dialog.FileName = Path.GetFileName(path);
				string extension = Path.GetExtension(path);
				// A known extension adds its own filter ahead of the all-files entry. For example,
				// .pdf gives "*.pdf|*.pdf" first.
				dialog.Filter = string.IsNullOrEmpty(extension) ? "すべてのファイル|*.*" : "*" + extension + "|*" + extension + "|すべてのファイル|*.*";
				if (dialog.ShowDialog(this) != DialogResult.OK)
					return;
				try
				{
					// Overwrites the destination if it exists, which the save dialog lets the user
					// confirm.
					File.Copy(path, dialog.FileName, true);
				}
				catch (Exception ex)
				{
					Startup.ShowWarning((LocalizedMessage)("ファイルを保存できません。" + ex.Message), this);
				}
			}
		}

		/// <summary>
		/// 項目に設定するファイルを選ぶ（選んだらpathに入れてtrue）
		/// </summary>
		internal bool SelectFile(Context.Property property, ref string path, bool save)
		{
			// The stored, possibly relative path is resolved so the dialog can start in its
			// folder.
			string current = string.IsNullOrEmpty(path) ? null : context.Project.ResolveResourcePath(path, property.CellEditor);
			FileDialog dialog = save ? new SaveFileDialog() : new OpenFileDialog();
			using (dialog)
			{
				dialog.Title = property.DisplayName;
				// The image filter is offered only for Picture editors. Every other kind gets all
				// files.
				dialog.Filter = ContextLayout.IsMediaKind(property.CellEditor) && property.CellEditor == ContextLayout.ControlKind.Picture
					? "画像ファイル|*.png;*.jpg;*.jpeg;*.gif;*.bmp|すべてのファイル|*.*"
					: "すべてのファイル|*.*";
				// Only a local path seeds the folder and file name. HTTP values are ignored.
				if (!string.IsNullOrEmpty(current) && !FileUtils.IsHttpUrl(current))
				{
					dialog.InitialDirectory = Path.GetDirectoryName(current);
					dialog.FileName = Path.GetFileName(current);
				}
				if (dialog.ShowDialog(this) != DialogResult.OK)
					return false;
				// Returns the dialog's full path as chosen, without converting it to a
				// project-relative form.
				path = dialog.FileName;
				return true;
			}
		}

		#endregion

		#region 一覧の項目

		/// <summary>
		/// 一覧の項目を値から作る。列挙があれば全要素を並べて値に含まれるものにチェックを付ける。
		/// </summary>
		internal static void FillListBox(ListBox listBox, Context.Property property, object value)
		{
			// A single non-empty value is wrapped as a one-item list. Null or empty values give no
			// items.
			IList values = value as IList;
			if (values == null && !Model.IsNullOrEmpty(value))
				values = new object[] { value };
			listBox.BeginUpdate();
			try
			{
				listBox.Items.Clear();
				CheckedListBox checkedList = listBox as CheckedListBox;
				// A checked list with an enumeration lists every element and checks those equal to
				// any value. For example, values {2} over elements 1, 2, 3 check only element 2.
				if (property != null && property.Enumeration != null && checkedList != null)
				{
					foreach (Enumeration.Element element in property.Enumeration.ElementList)
					{
						int index = checkedList.Items.Add(element);
						bool check = false;
						if (values != null)
						{
							foreach (object item in values)
							{
								if (Model.IsEqual(item, element.Value))
									check = true;
							}
						}
						checkedList.SetItemChecked(index, check);
					}
				}
				else if (values != null)
				{
					// Without an enumeration, or for a plain list box, the values themselves
					// become the items.
					foreach (object item in values)
						listBox.Items.Add(item);
				}
			}
			finally
			{
				listBox.EndUpdate();
			}
		}

		/// <summary>
		/// 一覧の項目から値（リスト）を作る。チェック付きの一覧はチェックした要素の値を並べる。
		/// </summary>
		internal static object GetListValue(Control control, Context.Property property)
		{
			ListBox listBox = control as ListBox;
			if (listBox == null)
				return null;
			List<object> values = new List<object>();
			CheckedListBox checkedList = listBox as CheckedListBox;
			if (checkedList != null)
			{
				foreach (object item in checkedList.CheckedItems)
				{
					Enumeration.Element element = item as Enumeration.Element;
					// Checked enumeration elements contribute their Value. Other items are added
					// as they are.
					values.Add(element != null ? element.Value : item);
				}
			}
			else
			{
				foreach (object item in listBox.Items)
					values.Add(item);
			}
			// An empty selection gives null rather than an empty list.
			return values.Count == 0 ? null : values;
		}

		/// <summary>
		/// 一覧に項目を入力して加える
		/// </summary>
		internal void AddListItem(ListBox listBox, Context.Property property)
		{
			string text = "";
			InputDialog dialog = new InputDialog(property.DisplayName + "に加える値");
			if (!dialog.ShowInput(ref text, mainForm) || string.IsNullOrEmpty(text))
				return;
			object value;
			// Items of a List property are parsed as strings; other properties use their own data
			// type. A value that cannot be parsed is refused with a warning.
			if (!Model.TryCastObject(property.DataType == Model.DataTypes.List ? Model.DataTypes.String : property.DataType, text, out value))
			{
				Startup.ShowWarning((LocalizedMessage)("値がデータ型に合致しません。\n" + text), this);
				return;
			}
			listBox.Items.Add(value);
			// Selects the item just added.
			listBox.SelectedIndex = listBox.Items.Count - 1;
		}

		/// <summary>
		/// 一覧の選択している項目を取り除く（取り除いたらtrue）
		/// </summary>
		internal bool RemoveListItem(ListBox listBox)
		{
			int index = listBox.SelectedIndex;
			if (index < 0)
				return false;
			listBox.Items.RemoveAt(index);
			if (listBox.Items.Count > 0)
				listBox.SelectedIndex = Math.Min(index, listBox.Items.Count - 1);
			return true;
		}

		/// <summary>
		/// チェック付きの一覧をすべてチェックする（変えたらtrue）
		/// </summary>
		internal bool SelectAllItems(Control control)
		{
			return SetAllChecked(control as CheckedListBox, true);
		}

		/// <summary>
		/// チェック付きの一覧のチェックをすべて外す（変えたらtrue）
		/// </summary>
		internal bool UnselectAllItems(Control control)
		{
			return SetAllChecked(control as CheckedListBox, false);
		}

		private static bool SetAllChecked(CheckedListBox list, bool check)
		{
			if (list == null)
				return false;
			bool changed = false;
			for (int i = 0; i < list.Items.Count; i++)
			{
				// Only items whose state differs are changed, so the result is true only if at
				// least one item actually changed.
				if (list.GetItemChecked(i) != check)
				{
					list.SetItemChecked(i, check);
					changed = true;
				}
			}
			return changed;
		}

		#endregion

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// Releases the cached menu, every cached thumbnail image and an open assist window
				// before the base control disposes the child parts.
				if (designMenu != null)
					designMenu.Dispose();
				foreach (ThumbnailEntry entry in thumbnails.Values)
				{
					if (entry.Thumbnail != null)
						entry.Thumbnail.Dispose();
				}
				thumbnails.Clear();
				if (assistWindow != null && !assistWindow.IsDisposed)
					assistWindow.Close();
			}
			base.Dispose(disposing);
		}
	}
}
