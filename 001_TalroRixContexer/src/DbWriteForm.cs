/*
 * Lists each connection context the user may write, with its insert, update and delete counts and
 * a status, and writes the checked ones on request. The constructor sets up the right-click menu
 * items. Load builds the grid columns and restores the saved layout, and Shown fills the rows
 * through RefreshTable, which every action that can change a connection runs again. WriteData goes
 * through the checked rows and writes each context through the data manager. It then rebuilds the
 * table and decides whether to close or to report. ShowUnsavedChangesPrompt reuses the same dialog
 * as a modal prompt listing only contexts with pending changes, while ImageResource returns
 * bitmaps looked up by name from one resource manager created on first use.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using static TalroRix.Contexer.Model;

namespace TalroRix.Contexer
{
	/// <summary>
	/// 書き出し確認画面
	/// </summary>
	internal class WriteContextDialog : ContexerDialog
	{
		/// <summary>データマネージャ</summary>
		DataManager data;
		/// <summary>アイコン取得</summary>
		MainFormService icon;
		/// <summary>アプリケーション内でのフォーム間状態</summary>
		static bool state = true;
		/// <summary>未保存確認モード</summary>
		bool unsavedMode = false;
		/// <summary>変更チェック欄</summary>
		TableGrid.GridColumn columnCheck;
		/// <summary>ID列</summary>
		TableGrid.GridColumn columnId;
		/// <summary>挿入件数</summary>
		TableGrid.GridColumn columnInsert;
		/// <summary>修正件数</summary>
		TableGrid.GridColumn columnUpdate;
		/// <summary>削除件数</summary>
		TableGrid.GridColumn columnDelete;
		/// <summary>対象種類</summary>
		TableGrid.GridColumn columnPerType;
		/// <summary>対象名</summary>
		TableGrid.GridColumn columnName;
		/// <summary>対象データ種類</summary>
		TableGrid.GridColumn columnDataset;
		/// <summary>結果</summary>
		TableGrid.GridColumn columnResult;

		/// <summary>
		/// 右クリックメニュー「ファイルの場所を開く」
		/// </summary>
		private ToolStripMenuItem miPosition = new ToolStripMenuItem();
		/// <summary>
		/// 右クリックメニュー「詳細設定」
		/// </summary>
		private ToolStripMenuItem miSetting = new ToolStripMenuItem();
		/// <summary>
		/// 右クリックメニュー「ドライブファイルの抽出」
		/// </summary>
		private ToolStripMenuItem miAddFiles = new ToolStripMenuItem();

		/// <summary>
		/// コンストラクタ
		/// </summary>
		internal WriteContextDialog(Contexer.Project project)
			: base(project)
		{
			// The project's data manager supplies both the writer used by WriteData and the
			// MainFormService that drives waiting state, progress reports and the opening of
			// contexts.
			data = project.DataHub;
			icon = data.GetService<MainFormService>();
			// Controls must exist before the menu items are configured; InitializeComponent also
			// hooks Load, Shown, FormClosing and every button handler.
			InitializeComponent();
			miPosition.Text = "ファイルの場所を開く(&O)";
			miPosition.Click += miPosition_Click;
			miSetting.Text = "詳細設定(&S)";
			miSetting.Click += miSetting_Click;
			miAddFiles.Text = "ドライブファイルの抽出(&E)";
			miAddFiles.Click += miAddFiles_Click;
		}
		/// <summary>
		/// フォームロードイベント
		/// </summary>
		private void DbWriteForm_Load(object sender, EventArgs e)
		{
			// The file-location item is always offered; the settings and extraction items are
			// added only when the service reports IsDesignable.
			connectionTableGrid.AddBlankContextItem(miPosition);
			if (icon.IsDesignable) {
				connectionTableGrid.AddBlankContextItem(miSetting);
				connectionTableGrid.AddBlankContextItem(miAddFiles);
			}
			// Columns are created here, before the saved grid state is restored and before Shown
			// fills the rows through RefreshTable.
			BuildGrid();
			connectionTableGrid.ScaleColumns(CurrentAutoScaleDimensions);
			// Holding Shift while the dialog opens skips restoring the saved grid and window
			// region, leaving the default layout.
			if (Control.ModifierKeys != Keys.Shift) {
				SettingManager.RestoreObject<TableGrid>("DbWriteForm.Grid", connectionTableGrid);
				SettingManager.RestoreObject<Form>("DbWriteForm.Region", this);
			}
			// Centers the dialog over its owner: an owner at X 100 and 800 wide with a 400-wide
			// dialog gives X = 100 + (800 - 400) / 2 = 300. Without an owner, the restored or
			// default location stays.
			if (Owner != null) {
				Location = new Point(
					Owner.Location.X + (Owner.Width - Width) / 2,
					Owner.Location.Y + (Owner.Height - Height) / 2);
			}
		}
		/// <summary>
		/// フォームの初回表示イベント
		/// </summary>
		private void DbWriteForm_Shown(object sender, EventArgs e)
		{
			// Rows are filled only once the form is visible, so the wait cursor and the disabled
			// bottom panel set by RefreshTable are seen while the data loads.
			RefreshTable();
		}
		/// <summary>
		/// グリッドの列と行を作成
		/// </summary>
		private void BuildGrid()
		{
			// The order of the AddColumn calls is the display order, and the first two columns are
			// frozen at the end.
			connectionTableGrid.ClearColumns();
			// The check column is the only checkbox column and the only one given true as the last
			// argument; CheckedContexts and SetCheck read and write it.
			columnCheck = connectionTableGrid.AddColumn(
				"check",
				"　",
				Model.DataTypes.Boolean,
				ContextLayout.ControlKind.CheckBox,
				30,
				true);
			columnId = connectionTableGrid.AddColumn(
				"id",
				"コンテキスト名",
				Model.DataTypes.String,
				ContextLayout.ControlKind.TextBox,
				120,
				false);
			columnInsert = connectionTableGrid.AddColumn(
				"insert",
				"挿入",
				Model.DataTypes.Integer,
				ContextLayout.ControlKind.TextBox,
				50,
				false);
			// Each of the three count columns gets the Value alignment right after it is created.
			columnInsert.Format = ContextLayout.TextAlignment.Value;
			columnUpdate = connectionTableGrid.AddColumn(
				"update",
				"修正",
				Model.DataTypes.Integer,
				ContextLayout.ControlKind.TextBox,
				50,
				false);
			columnUpdate.Format = ContextLayout.TextAlignment.Value;
			columnDelete = connectionTableGrid.AddColumn(
				"delete",
				"削除",
				Model.DataTypes.Integer,
				ContextLayout.ControlKind.TextBox,
				50,
				false);
			columnDelete.Format = ContextLayout.TextAlignment.Value;
			columnResult = connectionTableGrid.AddColumn(
				"result",
				"結果",
				Model.DataTypes.String,
				ContextLayout.ControlKind.TextBox,
				100,
				false);
			columnPerType = connectionTableGrid.AddColumn(
				"pertype",
				"種類",
				Model.DataTypes.String,
				ContextLayout.ControlKind.TextBox,
				120,
				false);
			columnName = connectionTableGrid.AddColumn(
				"name",
				"対象",
				Model.DataTypes.String,
				ContextLayout.ControlKind.TextBox,
				200,
				false);
			columnDataset = connectionTableGrid.AddColumn(
				"dataset",
				"データセット/ファイル名",
				Model.DataTypes.String,
				ContextLayout.ControlKind.TextBox,
				120,
				false);
			// Only the dataset column is fixed width; it holds either a full file path or a data
			// source name.
			columnDataset.IsFixedWidth = true;
			// Freezes the first two columns added, the check and the context name.
			connectionTableGrid.SetFrozenColumns(2);
			connectionTableGrid.RefreshView();
		}
		/// <summary>
		/// クリック時の動き
		/// </summary>
		bool connectionTableGrid_CellMouseClick(TableGrid sender, GridBase.GridSelection area, Point location)
		{
			// Returns true only for the cell area and false for any other area of the grid.
			if (area == GridBase.GridSelection.Cell) {
				// With a row at the current position, the items are shown by connection kind: the
				// file location only for text-file input and extraction only for Awkvs input. With
				// no row, the visibility from the previous click remains.
				if (connectionTableGrid.GetRow(connectionTableGrid.CurPosRow) != null) {
					// Every row's Tag is the Context that RefreshTable stored there.
					Context.ConnectionClass link = (connectionTableGrid.CurrentRow.Tag as Context).Connection;
					miPosition.Visible = Context.ConnectionClass.IsTextFileType(link.Persistence.InputKind);
					miAddFiles.Visible = link.Persistence.InputKind == Context.ConnectionClass.InputType.Awkvs;
				}
				return true;
			}
			return false;
		}
		/// <summary>
		/// 右クリックメニュー「ファイルの場所を開く」
		/// </summary>
		private void miPosition_Click(object sender, EventArgs e)
		{
			// The menu item's Tag carries the target Context; without one there is nothing to act
			// on.
			ToolStripMenuItem menuItem = (ToolStripMenuItem)sender;
			if (menuItem.Tag == null)
				return;
			// Explorer is started with /select so the file is highlighted in its folder; a missing
			// file produces a warning naming the path instead.
			string path = ((Context)menuItem.Tag).Connection.GetRotatedFileName(true);
			if (File.Exists(path)) {
				System.Diagnostics.Process.Start("explorer.exe", "/select,\"" + path + "\"");
			} else {
				Startup.ShowWarning(
					(LocalizedMessage)("次のファイルは見つかりません。\n" + path),
					this);
			}
		}
		/// <summary>
		/// 右クリックメニュー「詳細設定」
		/// </summary>
		private void miSetting_Click(object sender, EventArgs e)
		{
			ToolStripMenuItem menuItem = (ToolStripMenuItem)sender;
			if (menuItem.Tag == null)
				return;
			Context context = (Context)menuItem.Tag;
			// The table is rebuilt after the connection's own setting dialog closes, because every
			// row value is read from the connection.
			context.Connection.Persistence.ShowSettingDialog(context, this);
			RefreshTable();
		}

		/// <summary>
		/// 右クリックメニュー「ドライブファイルの取り込み」
		/// </summary>
		private void miAddFiles_Click(object sender, EventArgs e)
		{
			ToolStripMenuItem menuItem = (ToolStripMenuItem)sender;
			if (menuItem.Tag == null)
				return;
			// The new-folder button is hidden so that an existing folder of extracted files is
			// picked; Cancel returns without touching the context.
			FolderBrowserDialog dialog = new FolderBrowserDialog();
			dialog.ShowNewFolderButton = false;
			dialog.Description = "このコンテキストへ取り込む抽出済みのフォルダを選択してください。";
			if (dialog.ShowDialog(this) == DialogResult.Cancel)
				return;
			Context context = (Context)menuItem.Tag;
			// A successful import closes the dialog with OK; on failure the dialog stays open and
			// the table isn't rebuilt.
			icon.ReportProgress("", context);
			if (((object)context.Connection.Persistence as CloudDbConnector).ImportFiles(context, dialog.SelectedPath)) {
				icon.ReportProgress("", context);
				DialogResult = DialogResult.OK;
				Close();
			}
		}

		/// <summary>
		/// 書き出しデータを表示に反映する
		/// </summary>
		void RefreshTable()
		{
			// While rows are rebuilt, the wait cursor, the waiting state and the disabled bottom
			// panel block the buttons; the end of the method restores them in reverse order.
			Cursor = Cursors.WaitCursor;
			icon.SetWaiting(true);
			BottomFlowPanel.Enabled = false;
			// Rows are cleared and rebuilt from scratch, so any check the user changed is reset to
			// each context's pending-change state.
			connectionTableGrid.ClearRows();
			// Contexts come sorted for the Connect use type; one is listed only if its connection
			// allows writing and MainForm supports its input type.
			var contexts = project.GetSortedContextList(Context.UseType.Connect);
			foreach (Context context in contexts) {
				Context.ConnectionClass connection = context.Connection;
				if (connection.IsPermissionWrite) {
					Context.ConnectionClass.InputType type = connection.PersistenceInputType;
					if (!MainForm.SupportsInputType(type))
						continue;
					// Targets are refreshed and stale items removed before the pending-change flag
					// and the counts are read, so the row reflects current data.
					connection.RefreshTargets();
					connection.RemoveStaleItems();
					bool contextWritePermit = connection.HasPendingChanges;
					// In unsaved-changes mode, contexts without pending changes are left out, so
					// the prompt lists only what would be lost.
					if (unsavedMode && !contextWritePermit) {
						continue;
					}
					var row = connectionTableGrid.AppendRow();
					row.Tag = context;
					row[columnId] = context.Id;
					row[columnCheck] = contextWritePermit;
					row[columnPerType] = connection.Persistence.DisplayName;
					row[columnName] = connection.Name;
					// Text-file connections show their full path; every other kind shows its
					// current data source name.
					if (Context.ConnectionClass.IsTextFileType(type)) {
						row[columnDataset] = connection.FullPath;
					}
					else {
						row[columnDataset] = connection.CurrentDataSourceName;
					}
					int insert, update;
					// Insert and update come from the connection's flags, and delete is the size
					// of its removed list. For example, 3 inserts, 0 updates and 2 removals total
					// 5, which tints a permitted row Azure.
					connection.CountFlags(out insert, out update);
					int delete = connection.RemovedList.Count;
					row[columnInsert] = insert;
					row[columnUpdate] = update;
					row[columnDelete] = delete;
					string result;
					// With pending changes, the first true of IsSynced, IsWritingBusy and
					// IsDataSync picks 読込み中, 書出し中 or 未同期, else the status is blank. Without them,
					// IsDataSync gives 同期済み, else blank.
					if (contextWritePermit) {
						if (connection.IsSynced)
							result = "読込み中";
						else if (connection.IsWritingBusy)
							result = "書出し中";
						else if (connection.IsDataSync)
							result = "未同期";
						else
							result = "";
					}
					else if (connection.IsDataSync) {
						result = "同期済み";
					}
					else
						result = "";
					// Missing write permission overrides any status with 書出し未許可 and a light gray
					// row, even when changes are counted; the Azure tint applies only to permitted
					// rows with a nonzero total.
					if (!connection.IsWritePermitted()) {
						row.BackColor = Color.LightGray;
						result = "書出し未許可";
					}
					else if (insert + update + delete > 0) {
						row.BackColor = Color.Azure;
					}
					row[columnResult] = result;
				}
			}
			connectionTableGrid.RefreshView();
			BottomFlowPanel.Enabled = true;
			icon.SetWaiting(false);
			Cursor = Cursors.Default;
		}
		/// <summary>
		/// 書き出しチェックの入ったコンテキストリスト
		/// </summary>
		List<Context> CheckedContexts()
		{
			// Collects, in grid order, the Context of each row whose check cell is true; rows with
			// no Context tag are skipped.
			List<Context> contextList = new List<Context>();
			foreach (TableGrid.GridRow row in connectionTableGrid.RowItems) {
				if (row.GetBoolean(columnCheck)) {
					Context context = row.Tag as Context;
					if (context != null) {
						contextList.Add(context);
					}
				}
			}
			return contextList;
		}
		/// <summary>
		/// 書き出しボタンで書き出しを行う
		/// </summary>
		void ButtonWriteClick(object sender, EventArgs e)
		{
			// The three action buttons stay disabled for the whole write, so a second write or a
			// cancel can't start while one is running.
			WriteButton.Enabled = false;
			NoButton.Enabled = false;
			DoCancelButton.Enabled = false;
			Cursor = Cursors.WaitCursor;
			icon.SetWaiting(true);
			WriteData();
			// ApplyAll runs even when WriteData only warned and returned early.
			icon.ApplyAll();
			icon.SetWaiting(false);
			Cursor = Cursors.Default;
			WriteButton.Enabled = true;
			NoButton.Enabled = true;
			DoCancelButton.Enabled = true;
		}
		/// <summary>
		/// データを書き出す
		/// </summary>
		void WriteData()
		{
			List<Context> contextList = CheckedContexts();
			// Warns only when rows exist but none is checked. An empty grid passes with an empty
			// list, writes nothing and takes the success path below.
			if (connectionTableGrid.RowItems.Count > 0 && contextList.Count == 0) {
				Startup.ShowWarning((LocalizedMessage)"書き出すコンテキストをチェックしてください。", this);
				return;
			}
			// failed is set by any denied, false-returning or throwing context, and the loop still
			// goes on; exMessage keeps only the last exception's message.
			string exMessage = null;
			bool failed = false;
			foreach (Context context in contextList) {
				Context.ConnectionClass connection = context.Connection;
				// Permission is checked again for each context at write time; a denied context is
				// logged and counted as failed without being reset or written.
				if (!connection.IsWritePermitted()) {
					data.GetService<LoggingService>().Error(
						"CTU-13E",
						"コンテキスト({place})での書出しが許可されていないユーザでログインしているため書き出せません。", context);
					failed = true;
					continue;
				}
				// The connection's state is reset before each write attempt, outside the try
				// block.
				connection.ResetState();
				try {
					icon.ReportProgress("", context);
					// A false return counts as a failure without an exception. Progress is then
					// cleared and cancelled records reloaded, and a throw skips both steps for
					// that context.
					if (!data.WriteData(context))
						failed = true;
					icon.ClearProgress();
					data.ReloadCancelledRecords(connection);
				}
				catch (Exception ex) {
					data.GetService<LoggingService>().Fail(
						"CTU-10X",
						"コンテキスト({place})のデータ書出しに失敗しました。", context, ex);
					failed = true;
					exMessage = ex.Message;
				}
			}
			// The close-after-write checkbox value is stored in the static state field.
			state = CloseCheckBox.Checked;
			// The table is rebuilt before the results are judged, so the pending-change flags read
			// below are refreshed.
			RefreshTable();
			// On any failure the dialog stays open; an error box appears only when an exception
			// occurred, and otherwise only the logged errors record it.
			if (failed) {
				if (!string.IsNullOrEmpty(exMessage)) {
					Startup.ShowError("CTU-22E", (LocalizedMessage)("データ書出しに失敗しました。" + exMessage), "データ書出し");
				}
				return;
			}
			// any stays true only when no written context still has pending changes; a single
			// leftover change reports an error instead.
			bool any = true;
			foreach (Context context in contextList) {
				if (context.Connection.HasPendingChanges) {
					any = false;
					break;
				}
			}
			if (any) {
				// With the close checkbox on, which the unsaved prompt forces, a complete write
				// closes the dialog with OK; otherwise an information box is shown.
				if (CloseCheckBox.Checked) {
					DialogResult = System.Windows.Forms.DialogResult.OK;
					Close();
					return;
				}
				Startup.ShowInformation((LocalizedMessage)"書き出しました。", Text);
			}
			else {
				Startup.ShowError("CTU-22E", (LocalizedMessage)"データが書き出せなかったコンテキストがありました。", "データ書出し");
			}
		}
		/// <summary>
		/// チェックを全部入れる
		/// </summary>
		void SelectButtonFileClick(object sender, EventArgs e)
		{
			SetCheck(true);
		}
		/// <summary>
		/// チェックをすべて外す
		/// </summary>
		void ResetButtonFileClick(object sender, EventArgs e)
		{
			SetCheck(false);
		}
		/// <summary>
		/// 指定した値にチェック、ただしRead禁止はチェックしない
		/// </summary>
		void SetCheck(bool check)
		{
			// Sets the check on rows whose connection allows reading and on rows without a Context
			// tag; rows where reading is denied keep their current check.
			foreach (TableGrid.GridRow row in connectionTableGrid.RowItems) {
				Context context = row.Tag as Context;
				if (context == null || context.Connection.IsReadPermitted()) {
					row["check"] = check;
				}
			}
			connectionTableGrid.RefreshView();
		}
		/// <summary>
		/// 「閉じる」ボタン
		/// </summary>
		void CloseButton_Click(object sender, EventArgs e)
		{
			// Closing through this button reports OK to a caller that showed the dialog modally.
			DialogResult = System.Windows.Forms.DialogResult.OK;
			Close();
		}
		/// <summary>
		/// 未保存確認状態で表示する
		/// </summary>
		internal DialogResult ShowUnsavedChangesPrompt(MainForm parent)
		{
			// Prompt mode lists only contexts with pending changes, hides the top buttons and
			// Close, and shows the don't-write and Cancel buttons. The close checkbox is hidden
			// but forced on, so a complete write closes with OK.
			unsavedMode = true;
			MessageLabel.Visible = true;
			MessageLabel.Text = (string)LocalizedMessage.CreateMessage(1304, "次のデータが未保存です。書き出しますか？書き出していない入力内容は、失われます。", System.Array.Empty<object>());
			TopFlowPanel.Visible = false;
			CloseButton.Visible = false;
			NoButton.Visible = true;
			DoCancelButton.Visible = true;
			CloseCheckBox.Visible = false;
			CloseCheckBox.Checked = true;
			System.Media.SystemSounds.Exclamation.Play();
			return ShowDialog(parent);
		}
		/// <summary>
		/// キャンセルボタン
		/// </summary>
		void DoCancelButtonClick(object sender, EventArgs e)
		{
			// Cancel is the only button result that is not OK, so the caller can tell an abort
			// from a write or a decision not to write.
			DialogResult = System.Windows.Forms.DialogResult.Cancel;
			Close();
		}
		/// <summary>
		/// 「書き出さない」ボタン
		/// </summary>
		void NoButtonClick(object sender, EventArgs e)
		{
			// Not writing returns OK, the same result as a completed write.
			DialogResult = System.Windows.Forms.DialogResult.OK;
			Close();
		}
		/// <summary>
		/// 再表示ボタン
		/// </summary>
		void RefreshButtonClick(object sender, EventArgs e)
		{
			RefreshTable();
		}
		/// <summary>
		/// セル操作時にコンテキストを開く
		/// </summary>
		void connectionTableGrid_CellActivated(GridBase sender, GridBase.GridColumnBase column, GridBase.GridRowBase row, GridBase.GridCellBase cell)
		{
			// Contexts open from the grid only when the service reports IsDesignable; the row's
			// Context goes to TryOpenContext.
			if (!icon.IsDesignable)
				return;
			if (row == null)
				return;
			Context context = row.Tag as Context;
			icon.TryOpenContext(context);
		}
		/// <summary>
		/// フォームを閉じるとき
		/// </summary>
		void DbWriteFormFormClosing(object sender, FormClosingEventArgs e)
		{
			// The window region and the grid layout are saved on every close under the keys Load
			// restores them from, whether or not Shift skipped the restore.
			SettingManager.SaveObject<Form>("DbWriteForm.Region", this);
			SettingManager.SaveObject<TableGrid>("DbWriteForm.Grid", connectionTableGrid);
		}
		/// <summary>
		/// フォームのキーイベント
		/// </summary>
		protected override bool ProcessDialogKey(Keys keyData)
		{
			// Escape closes without setting DialogResult; a modal form closed this way reports
			// Cancel.
			if (keyData == Keys.Escape) {
				Close();
				return true;
			}
			return  base.ProcessDialogKey(keyData);
		}
		/// <summary>
		/// ヘルプ表示
		/// </summary>
		void DbWriteForm_HelpButtonClicked(object sender, CancelEventArgs e)
		{
			// Cancelling the event stops the form from entering its help-cursor mode once the
			// manual page has opened.
			Startup.OpenManualPage("DbWriteForm");
			e.Cancel = true;
		}
		/// <summary>
		/// 後始末
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			// The component container is disposed only on an explicit dispose, then the base form
			// is disposed.
			if (disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private IContainer components;
		/// <summary>
		/// InitializeComponent creates and wires these controls; rows go into connectionTableGrid,
		/// RefreshTable toggles BottomFlowPanel, and prompt mode changes which of the rest are
		/// visible.
		/// </summary>
		private CheckBox CloseCheckBox;
		private FlowLayoutPanel TopFlowPanel;
		private Button WriteButton;
		private Panel panel1;
		private TableGrid connectionTableGrid;
		private Button SelectButtonFile;
		private Button ResetButtonFile;
		private FlowLayoutPanel BottomFlowPanel;
		private Button CloseButton;
		private Button NoButton;
		private Button DoCancelButton;
		private Label MessageLabel;
		private Button RefreshButton;

		/// <summary>
		/// 画面部品の初期化
		/// </summary>
		private void InitializeComponent()
		{
			ComponentResourceManager resources = new ComponentResourceManager(typeof(WriteContextDialog));
			CloseCheckBox = new CheckBox();
			TopFlowPanel = new FlowLayoutPanel();
			SelectButtonFile = new Button();
			ResetButtonFile = new Button();
			RefreshButton = new Button();
			WriteButton = new Button();
			panel1 = new Panel();
			connectionTableGrid = new TableGrid();
			BottomFlowPanel = new FlowLayoutPanel();
			DoCancelButton = new Button();
			NoButton = new Button();
			CloseButton = new Button();
			MessageLabel = new Label();
			TopFlowPanel.SuspendLayout();
			panel1.SuspendLayout();
			BottomFlowPanel.SuspendLayout();
			SuspendLayout();
			// CloseCheckBox
			resources.ApplyResources(CloseCheckBox, "CloseCheckBox");
			CloseCheckBox.Name = "CloseCheckBox";
			CloseCheckBox.UseVisualStyleBackColor = true;
			// TopFlowPanel
			TopFlowPanel.Controls.Add(SelectButtonFile);
			TopFlowPanel.Controls.Add(ResetButtonFile);
			TopFlowPanel.Controls.Add(RefreshButton);
			resources.ApplyResources(TopFlowPanel, "TopFlowPanel");
			TopFlowPanel.Name = "TopFlowPanel";
			// SelectButtonFile
			SelectButtonFile.Image = Properties.Resources.checkbox_16xLG;
			resources.ApplyResources(SelectButtonFile, "SelectButtonFile");
			SelectButtonFile.Name = "SelectButtonFile";
			SelectButtonFile.UseVisualStyleBackColor = true;
			SelectButtonFile.Click += new EventHandler(SelectButtonFileClick);
			// ResetButtonFile
			ResetButtonFile.Image = Properties.Resources.ControlIcon_16xLG;
			resources.ApplyResources(ResetButtonFile, "ResetButtonFile");
			ResetButtonFile.Name = "ResetButtonFile";
			ResetButtonFile.UseVisualStyleBackColor = true;
			ResetButtonFile.Click += new EventHandler(ResetButtonFileClick);
			// RefreshButton
			RefreshButton.Image = Properties.Resources.refresh_16xLG;
			resources.ApplyResources(RefreshButton, "RefreshButton");
			RefreshButton.Name = "RefreshButton";
			RefreshButton.UseVisualStyleBackColor = true;
			RefreshButton.Click += new EventHandler(RefreshButtonClick);
			// WriteButton
			WriteButton.Image = Properties.Resources.WritetoDatabase;
			resources.ApplyResources(WriteButton, "WriteButton");
			WriteButton.Name = "WriteButton";
			WriteButton.UseVisualStyleBackColor = true;
			WriteButton.Click += new EventHandler(ButtonWriteClick);
			// panel1
			panel1.Controls.Add(connectionTableGrid);
			panel1.Controls.Add(BottomFlowPanel);
			resources.ApplyResources(panel1, "panel1");
			panel1.Name = "panel1";
			// connectionTableGrid
			connectionTableGrid.BackColor = Color.LightGray;
			resources.ApplyResources(connectionTableGrid, "ConnectionTableGrid");
			connectionTableGrid.FullRowSelect = true;
			connectionTableGrid.ColumnHeaderVisible = true;
			connectionTableGrid.RowHeaderVisible = true;
			connectionTableGrid.EditEnabled = false;
			connectionTableGrid.Name = "ConnectionTableGrid";
			connectionTableGrid.TabStop = false;
			connectionTableGrid.ContextMenuRequested += new TableGrid.ContextMenuRequestHandler(connectionTableGrid_CellMouseClick);
			connectionTableGrid.Selection += new GridBase.CellEventHandler(connectionTableGrid_CellActivated);
			// BottomFlowPanel
			BottomFlowPanel.Controls.Add(DoCancelButton);
			BottomFlowPanel.Controls.Add(NoButton);
			BottomFlowPanel.Controls.Add(WriteButton);
			BottomFlowPanel.Controls.Add(CloseButton);
			BottomFlowPanel.Controls.Add(CloseCheckBox);
			resources.ApplyResources(BottomFlowPanel, "BottomFlowPanel");
			BottomFlowPanel.Name = "BottomFlowPanel";
			// DoCancelButton
			resources.ApplyResources(DoCancelButton, "DoCancelButton");
			DoCancelButton.Name = "DoCancelButton";
			DoCancelButton.UseVisualStyleBackColor = true;
			DoCancelButton.Click += new EventHandler(DoCancelButtonClick);
			// NoButton
			resources.ApplyResources(NoButton, "NoButton");
			NoButton.Name = "NoButton";
			NoButton.UseVisualStyleBackColor = true;
			NoButton.Click += new EventHandler(NoButtonClick);
			// CloseButton
			resources.ApplyResources(CloseButton, "CloseButton");
			CloseButton.Name = "CloseButton";
			CloseButton.UseVisualStyleBackColor = true;
			CloseButton.Click += new EventHandler(CloseButton_Click);
			// MessageLabel
			resources.ApplyResources(MessageLabel, "MessageLabel");
			MessageLabel.Name = "MessageLabel";
			// DbWriteForm
			AcceptButton = WriteButton;
			resources.ApplyResources(this, "$this");
			AutoScaleMode = AutoScaleMode.Dpi;
			Controls.Add(panel1);
			Controls.Add(MessageLabel);
			Controls.Add(TopFlowPanel);
			HelpButton = true;
			MaximizeBox = false;
			MinimizeBox = false;
			Name = "DbWriteForm";
			ShowIcon = false;
			HelpButtonClicked += new CancelEventHandler(DbWriteForm_HelpButtonClicked);
			FormClosing += new FormClosingEventHandler(DbWriteFormFormClosing);
			Load += new EventHandler(DbWriteForm_Load);
			Shown += new EventHandler(DbWriteForm_Shown);
			TopFlowPanel.ResumeLayout(false);
			panel1.ResumeLayout(false);
			BottomFlowPanel.ResumeLayout(false);
			BottomFlowPanel.PerformLayout();
			ResumeLayout(false);
		}
	}
}

namespace TalroRix.Contexer.Canvas
{
	/// <summary>
	/// リソース
	/// </summary>
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0")]
	[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
	[global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
	public class ImageResource {
		
		/// <summary>
		/// Created on the first read of ResourceManager and reused by every later lookup.
		/// </summary>
		private static global::System.Resources.ResourceManager resourceMan;
		
		/// <summary>
		/// Stays null unless Culture is set, and lookups then use the current UI culture.
		/// </summary>
		private static global::System.Globalization.CultureInfo resourceCulture;
		
		[global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
		internal ImageResource() {
		}
		
		/// <summary>
		///   このクラスによって使用されているキャッシュされた ResourceManager インスタンスを返します。
		/// </summary>
		[global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
		public static global::System.Resources.ResourceManager ResourceManager {
			get {
				if (object.ReferenceEquals(resourceMan, null)) {
					// Reads the resources named TalroRix.Contexer.Canvas.ImageResource from this
					// class's own assembly.
					global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("TalroRix.Contexer.Canvas.ImageResource", typeof(ImageResource).Assembly);
					resourceMan = temp;
				}
				return resourceMan;
			}
		}
		
		/// <summary>
		///   厳密な型指定を使用して、このリソースの型を解決するための
		///   現在のスレッドの CurrentUICulture プロパティをオーバーライドします。
		/// </summary>
		[global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
		public static global::System.Globalization.CultureInfo Culture {
			get {
				return resourceCulture;
			}
			// Setting Culture changes the culture used by every bitmap property below from their
			// next call on.
			set {
				resourceCulture = value;
			}
		}
		
		/// <summary>
		/// Each bitmap property looks up the resource with its own name and casts the result, so a
		/// name missing from the resources gives null.
		/// </summary>
		public static System.Drawing.Bitmap ActorButton {
			get {
				object obj = ResourceManager.GetObject("ActorButton", resourceCulture);
				return ((System.Drawing.Bitmap)(obj));
			}
		}
		
		public static System.Drawing.Bitmap ArcSegment_16x {
			get {
				object obj = ResourceManager.GetObject("ArcSegment_16x", resourceCulture);
				return ((System.Drawing.Bitmap)(obj));
			}
		}
		
		public static System.Drawing.Bitmap ArrowBothButton {
			get {
				object obj = ResourceManager.GetObject("ArrowBothButton", resourceCulture);
				return ((System.Drawing.Bitmap)(obj));
			}
		}
		
		public static System.Drawing.Bitmap ArrowButton {
			get {
				object obj = ResourceManager.GetObject("ArrowButton", resourceCulture);
				return ((System.Drawing.Bitmap)(obj));
			}
		}
		
		public static System.Drawing.Bitmap AssociationRelationship_16x {
			get {
				object obj = ResourceManager.GetObject("AssociationRelationship_16x", resourceCulture);
				return ((System.Drawing.Bitmap)(obj));
			}
		}
		
		public static System.Drawing.Bitmap Calendar_16x {
			get {
				object obj = ResourceManager.GetObject("Calendar_16x", resourceCulture);
				return ((System.Drawing.Bitmap)(obj));
			}
		}
		
		public static System.Drawing.Bitmap CallOutButton {
			get {
				object obj = ResourceManager.GetObject("CallOutButton", resourceCulture);
				return ((System.Drawing.Bitmap)(obj));
			}
		}
		
		public static System.Drawing.Bitmap CheckBox_16x {
			get {
				object obj = ResourceManager.GetObject("CheckBox_16x", resourceCulture);
				return ((System.Drawing.Bitmap)(obj));
			}
		}
		
		public static System.Drawing.Bitmap CircleButton {
			get {
				object obj = ResourceManager.GetObject("CircleButton", resourceCulture);
				return ((System.Drawing.Bitmap)(obj));
			}
		}
		
		public static System.Drawing.Bitmap ComboBoxItem_16x {
			get {
				object obj = ResourceManager.GetObject("ComboBoxItem_16x", resourceCulture);
				return ((System.Drawing.Bitmap)(obj));
			}
		}
		
		public static System.Drawing.Bitmap Cursor_16x {
			get {
				object obj = ResourceManager.GetObject("Cursor_16x", resourceCulture);
				return ((System.Drawing.Bitmap)(obj));
			}
		}
		
		public static System.Drawing.Bitmap CurveLineButton {
			get {
				object obj = ResourceManager.GetObject("CurveLineButton", resourceCulture);
				return ((System.Drawing.Bitmap)(obj));
			}
		}
		
		public static System.Drawing.Bitmap DatabaseButton {
			get {
				object obj = ResourceManager.GetObject("DatabaseButton", resourceCulture);
				return ((System.Drawing.Bitmap)(obj));
			}
		}
		
		public static System.Drawing.Bitmap Document_16x {
			get {
				object obj = ResourceManager.GetObject("Document_16x", resourceCulture);
				return ((System.Drawing.Bitmap)(obj));
			}
		}
		
		/// <summary>
		/// Document_16x1 is a separate resource entry from Document_16x and is fetched under its
		/// own name.
		/// </summary>
		public static System.Drawing.Bitmap Document_16x1 {
			get {
				object obj = ResourceManager.GetObject("Document_16x1", resourceCulture);
				return ((System.Drawing.Bitmap)(obj));
			}
		}
		
		public static System.Drawing.Bitmap FreeLinesButton {
			get {
				object obj = ResourceManager.GetObject("FreeLinesButton", resourceCulture);
				return ((System.Drawing.Bitmap)(obj));
			}
		}
		
		public static System.Drawing.Bitmap Group_16x {
			get {
				object obj = ResourceManager.GetObject("Group_16x", resourceCulture);
				return ((System.Drawing.Bitmap)(obj));
			}
		}
		
		public static System.Drawing.Bitmap Image_16x {
			get {
				object obj = ResourceManager.GetObject("Image_16x", resourceCulture);
				return ((System.Drawing.Bitmap)(obj));
			}
		}
		
		public static System.Drawing.Bitmap CalvarixFunctionButton {
			get {
				object obj = ResourceManager.GetObject("CalvarixFunctionButton", resourceCulture);
				return ((System.Drawing.Bitmap)(obj));
			}
		}
		
		public static System.Drawing.Bitmap CalvarixInfoButton {
			get {
				object obj = ResourceManager.GetObject("CalvarixInfoButton", resourceCulture);
				return ((System.Drawing.Bitmap)(obj));
			}
		}
		
		public static System.Drawing.Bitmap CalvarixMonoButton {
			get {
				object obj = ResourceManager.GetObject("CalvarixMonoButton", resourceCulture);
				return ((System.Drawing.Bitmap)(obj));
			}
		}
		
		public static System.Drawing.Bitmap CalvarixPlaceButton {
			get {
				object obj = ResourceManager.GetObject("CalvarixPlaceButton", resourceCulture);
				return ((System.Drawing.Bitmap)(obj));
			}
		}
		
		public static System.Drawing.Bitmap LabelButton {
			get {
				object obj = ResourceManager.GetObject("LabelButton", resourceCulture);
				return ((System.Drawing.Bitmap)(obj));
			}
		}
		
		public static System.Drawing.Bitmap LineButton {
			get {
				object obj = ResourceManager.GetObject("LineButton", resourceCulture);
				return ((System.Drawing.Bitmap)(obj));
			}
		}
		
		public static System.Drawing.Bitmap ListBox_16x_32 {
			get {
				object obj = ResourceManager.GetObject("ListBox_16x_32", resourceCulture);
				return ((System.Drawing.Bitmap)(obj));
			}
		}
		
		/// <summary>
		/// ListBox_16x_321 is likewise a separate entry from ListBox_16x_32, fetched under its own
		/// name.
		/// </summary>
		public static System.Drawing.Bitmap ListBox_16x_321 {
			get {
				object obj = ResourceManager.GetObject("ListBox_16x_321", resourceCulture);
				return ((System.Drawing.Bitmap)(obj));
			}
		}
		
		public static System.Drawing.Bitmap NumericListBox_16x {
			get {
				object obj = ResourceManager.GetObject("NumericListBox_16x", resourceCulture);
				return ((System.Drawing.Bitmap)(obj));
			}
		}
		
		public static System.Drawing.Bitmap PreviewWebTab_16x {
			get {
				object obj = ResourceManager.GetObject("PreviewWebTab_16x", resourceCulture);
				return ((System.Drawing.Bitmap)(obj));
			}
		}
		
		public static System.Drawing.Bitmap ProgressBar_16x {
			get {
				object obj = ResourceManager.GetObject("ProgressBar_16x", resourceCulture);
				return ((System.Drawing.Bitmap)(obj));
			}
		}
		
		public static System.Drawing.Bitmap RadioButton_16x {
			get {
				object obj = ResourceManager.GetObject("RadioButton_16x", resourceCulture);
				return ((System.Drawing.Bitmap)(obj));
			}
		}
		
		public static System.Drawing.Bitmap RectButton {
			get {
				object obj = ResourceManager.GetObject("RectButton", resourceCulture);
				return ((System.Drawing.Bitmap)(obj));
			}
		}
		
		public static System.Drawing.Bitmap RoundBoxButton {
			get {
				object obj = ResourceManager.GetObject("RoundBoxButton", resourceCulture);
				return ((System.Drawing.Bitmap)(obj));
			}
		}
		
		public static System.Drawing.Bitmap Textarea_16x {
			get {
				object obj = ResourceManager.GetObject("Textarea_16x", resourceCulture);
				return ((System.Drawing.Bitmap)(obj));
			}
		}
		
		public static System.Drawing.Bitmap TextBox_16x {
			get {
				object obj = ResourceManager.GetObject("TextBox_16x", resourceCulture);
				return ((System.Drawing.Bitmap)(obj));
			}
		}
		
		/// <summary>
		/// Like the others, this reads resourceCulture at call time, so a change of Culture affects
		/// only later calls.
		/// </summary>
		public static System.Drawing.Bitmap WebApplication_16x {
			get {
				object obj = ResourceManager.GetObject("WebApplication_16x", resourceCulture);
				return ((System.Drawing.Bitmap)(obj));
			}
		}
	}
}
