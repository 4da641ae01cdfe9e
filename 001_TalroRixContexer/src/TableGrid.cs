using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using TalroRix.Contexer.Properties;

namespace TalroRix.Contexer
{
    /// <summary>
    /// テーブルグリッド
    /// </summary>
    internal partial class TableGrid : GridBase
    {
        #region 初期化
		#region デザイン
		/// <summary>
		/// デザイン時
		/// </summary>
		private void designComponent()
		{
			// Builds four context menus: contextMenuStrip1 for blank areas, contextMenuStrip2 for
			// rows, contextMenuStrip3 for items added by callers, and ColumnContextMenuStrip for
			// column headers. Layout is suspended while the items are configured and resumed at
			// the end.
			this.components = new System.ComponentModel.Container();
			this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.AddRowMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.TopPasteMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.contextMenuStrip2 = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.MoveUpMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.MoveDownMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.RowSpliter1 = new System.Windows.Forms.ToolStripSeparator();
			this.AddRow2MenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.RowSpliter2 = new System.Windows.Forms.ToolStripSeparator();
			this.DuplicateRowMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.CopyRowMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.RowPasteMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.DeleteRowMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.contextMenuStrip3 = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.ColumnContextMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.Cm_CheckAllMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.Cm_OffCheckAllMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.contextMenuStrip1.SuspendLayout();
			this.contextMenuStrip2.SuspendLayout();
			this.ColumnContextMenuStrip.SuspendLayout();
			this.SuspendLayout();
			// 
			// contextMenuStrip1
			// 
			this.contextMenuStrip1.ImageScalingSize = new System.Drawing.Size(24, 24);
			this.contextMenuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.AddRowMenuItem,
            this.TopPasteMenuItem});
			this.contextMenuStrip1.Name = "contextMenuStrip1";
			this.contextMenuStrip1.Size = new System.Drawing.Size(175, 64);
			// 
			// AddRowMenuItem
			// 
			this.AddRowMenuItem.Image = Resources.AddExistingItem;
			this.AddRowMenuItem.Name = "AddRowMenuItem";
			this.AddRowMenuItem.Size = new System.Drawing.Size(174, 30);
			this.AddRowMenuItem.Text = "挿入(&I)";
			this.AddRowMenuItem.Click += new System.EventHandler(this.AddRowMenuItem_Click);
			// 
			// TopPasteMenuItem
			// 
			this.TopPasteMenuItem.Image = Resources.Paste;
			this.TopPasteMenuItem.Name = "TopPasteMenuItem";
			this.TopPasteMenuItem.Size = new System.Drawing.Size(174, 30);
			this.TopPasteMenuItem.Text = "貼り付け(&P)";
			this.TopPasteMenuItem.Click += new System.EventHandler(this.TopPasteMenuItem_Click);
			// 
			// contextMenuStrip2
			// 
			this.contextMenuStrip2.ImageScalingSize = new System.Drawing.Size(24, 24);
			this.contextMenuStrip2.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.MoveUpMenuItem,
            this.MoveDownMenuItem,
            this.RowSpliter1,
            this.AddRow2MenuItem,
            this.RowSpliter2,
            this.DuplicateRowMenuItem,
            this.CopyRowMenuItem,
            this.RowPasteMenuItem,
            this.DeleteRowMenuItem});
			this.contextMenuStrip2.Name = "contextMenuStrip2";
			this.contextMenuStrip2.Size = new System.Drawing.Size(247, 226);
			// 
			// MoveUpMenuItem
			// 
			this.MoveUpMenuItem.Name = "MoveUpMenuItem";
			// The OR of RButton, MButton and Space has the same value as Keys.Up, so with Control
			// added this shortcut is Ctrl+Up.
			this.MoveUpMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)(((System.Windows.Forms.Keys.RButton | System.Windows.Forms.Keys.MButton) 
            | System.Windows.Forms.Keys.Space | System.Windows.Forms.Keys.Control)));
			this.MoveUpMenuItem.Size = new System.Drawing.Size(246, 30);
			this.MoveUpMenuItem.Text = "上へ(&U)";
			this.MoveUpMenuItem.Click += new System.EventHandler(this.MoveUpMenuItem_Click);
			// 
			// MoveDownMenuItem
			// 
			this.MoveDownMenuItem.Name = "MoveDownMenuItem";
			// The OR of Back and Space has the same value as Keys.Down, so with Control added this
			// shortcut is Ctrl+Down.
			this.MoveDownMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)(((System.Windows.Forms.Keys.Back | System.Windows.Forms.Keys.Space) 
            | System.Windows.Forms.Keys.Control)));
			this.MoveDownMenuItem.Size = new System.Drawing.Size(246, 30);
			this.MoveDownMenuItem.Text = "下へ(&D)";
			this.MoveDownMenuItem.Click += new System.EventHandler(this.MoveDownMenuItem_Click);
			// 
			// RowSpliter1
			// 
			this.RowSpliter1.Name = "RowSpliter1";
			this.RowSpliter1.Size = new System.Drawing.Size(243, 6);
			// 
			// AddRow2MenuItem
			// 
			this.AddRow2MenuItem.Image = Resources.AddExistingItem;
			this.AddRow2MenuItem.Name = "AddRow2MenuItem";
			this.AddRow2MenuItem.Size = new System.Drawing.Size(246, 30);
			this.AddRow2MenuItem.Text = "挿入(&I)";
			// Shares its handler with AddRowMenuItem, so inserting from the row menu and from the
			// blank-area menu runs the same code.
			this.AddRow2MenuItem.Click += new System.EventHandler(this.AddRowMenuItem_Click);
			// 
			// RowSpliter2
			// 
			this.RowSpliter2.Name = "RowSpliter2";
			this.RowSpliter2.Size = new System.Drawing.Size(243, 6);
			// 
			// DuplicateRowMenuItem
			// 
			this.DuplicateRowMenuItem.Name = "DuplicateRowMenuItem";
			// Ctrl+D is also handled in HandleKeyDown, which calls DuplicateRow only when both
			// editing and insertion are enabled.
			this.DuplicateRowMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.D | System.Windows.Forms.Keys.Control)));
			this.DuplicateRowMenuItem.Size = new System.Drawing.Size(246, 30);
			this.DuplicateRowMenuItem.Text = "複製(&A)";
			this.DuplicateRowMenuItem.Click += new System.EventHandler(this.DuplicateRowMenuItem_Click);
			// 
			// CopyRowMenuItem
			// 
			this.CopyRowMenuItem.Image = Resources.Copy;
			this.CopyRowMenuItem.Name = "CopyRowMenuItem";
			this.CopyRowMenuItem.Size = new System.Drawing.Size(246, 30);
			this.CopyRowMenuItem.Text = "コピー(&C)";
			this.CopyRowMenuItem.Click += new System.EventHandler(this.CopyRowMenuItem_Click);
			// 
			// RowPasteMenuItem
			// 
			this.RowPasteMenuItem.Image = Resources.Paste;
			this.RowPasteMenuItem.Name = "RowPasteMenuItem";
			this.RowPasteMenuItem.Size = new System.Drawing.Size(246, 30);
			this.RowPasteMenuItem.Text = "貼り付け(&P)";
			this.RowPasteMenuItem.Click += new System.EventHandler(this.RowPasteMenuItem_Click);
			// 
			// DeleteRowMenuItem
			// 
			this.DeleteRowMenuItem.Name = "DeleteRowMenuItem";
			this.DeleteRowMenuItem.Size = new System.Drawing.Size(246, 30);
			this.DeleteRowMenuItem.Text = "削除(&R)";
			this.DeleteRowMenuItem.Click += new System.EventHandler(this.DeleteRowMenuItem_Click);
			// 
			// contextMenuStrip3
			// 
			this.contextMenuStrip3.ImageScalingSize = new System.Drawing.Size(24, 24);
			this.contextMenuStrip3.Name = "contextMenuStrip3";
			// Starts with no items; callers fill this menu through AddBlankContextItem.
			this.contextMenuStrip3.Size = new System.Drawing.Size(61, 4);
			// 
			// ColumnContextMenuStrip
			// 
			this.ColumnContextMenuStrip.ImageScalingSize = new System.Drawing.Size(24, 24);
			this.ColumnContextMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.Cm_CheckAllMenuItem,
            this.Cm_OffCheckAllMenuItem});
			this.ColumnContextMenuStrip.Name = "ColumnContextMenuStrip";
			this.ColumnContextMenuStrip.Size = new System.Drawing.Size(200, 64);
			// 
			// Cm_CheckAllMenuItem
			// 
			this.Cm_CheckAllMenuItem.Name = "Cm_CheckAllMenuItem";
			this.Cm_CheckAllMenuItem.Size = new System.Drawing.Size(199, 30);
			this.Cm_CheckAllMenuItem.Text = "すべてチェック(&A)";
			this.Cm_CheckAllMenuItem.Click += new System.EventHandler(this.Cm_CheckAllMenuItem_Click);
			// 
			// Cm_OffCheckAllMenuItem
			// 
			this.Cm_OffCheckAllMenuItem.Name = "Cm_OffCheckAllMenuItem";
			this.Cm_OffCheckAllMenuItem.Size = new System.Drawing.Size(199, 30);
			this.Cm_OffCheckAllMenuItem.Text = "すべて解除(&R)";
			this.Cm_OffCheckAllMenuItem.Click += new System.EventHandler(this.Cm_OffCheckAllMenuItem_Click);
			// 
			// TableGrid
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(144F, 144F);
			this.Margin = new System.Windows.Forms.Padding(4);
			this.Name = "TableGrid";
			this.contextMenuStrip1.ResumeLayout(false);
			this.contextMenuStrip2.ResumeLayout(false);
			this.ColumnContextMenuStrip.ResumeLayout(false);
			this.ResumeLayout(false);

		}

		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.ContextMenuStrip contextMenuStrip1;
		private System.Windows.Forms.ContextMenuStrip contextMenuStrip2;
		private System.Windows.Forms.ContextMenuStrip contextMenuStrip3;
		private System.Windows.Forms.ToolStripMenuItem AddRowMenuItem;
		private System.Windows.Forms.ToolStripMenuItem MoveUpMenuItem;
		private System.Windows.Forms.ToolStripMenuItem MoveDownMenuItem;
		private System.Windows.Forms.ToolStripSeparator RowSpliter1;
		private System.Windows.Forms.ToolStripMenuItem AddRow2MenuItem;
		private System.Windows.Forms.ToolStripSeparator RowSpliter2;
		private System.Windows.Forms.ToolStripMenuItem DuplicateRowMenuItem;
		private System.Windows.Forms.ToolStripMenuItem CopyRowMenuItem;
		private System.Windows.Forms.ToolStripMenuItem RowPasteMenuItem;
		private System.Windows.Forms.ToolStripMenuItem DeleteRowMenuItem;
		private System.Windows.Forms.ToolStripMenuItem TopPasteMenuItem;
		private System.Windows.Forms.ContextMenuStrip ColumnContextMenuStrip;
		private System.Windows.Forms.ToolStripMenuItem Cm_CheckAllMenuItem;
		private System.Windows.Forms.ToolStripMenuItem Cm_OffCheckAllMenuItem;

        #endregion

        /// <summary>
        /// Backing field for DeleteEnabled. It also decides whether DeleteRowMenuItem is visible
        /// and whether CanAddFromCell deletes.
        /// </summary>
        private bool _EnableRowRemove;
        /// <summary>
        /// Backing field for InsertEnabled. It decides whether the insert, duplicate and paste
        /// items are visible and whether TryAppendRow adds a row.
        /// </summary>
        private bool _EnableRowAdding;

        /// <summary>
        /// Raised from OnCellValueChanged with the changed row and its column, after any pending
        /// row has been activated.
        /// </summary>
        public event CellEventHandler CellActivated;

        /// <summary>
        /// Raised from ActivateRow when a pending row becomes a real row, before the data-change
        /// notification.
        /// </summary>
        public event RowEventHandler RowActivated;

        /// <summary>
        /// Raised from OnDataChanged after the base handling has run.
        /// </summary>
        public event NoArgEventHandler Changed;

        /// <summary>
        /// Raised by RemoveRow before each removal. Setting Cancel on the event arguments keeps the
        /// row in place.
        /// </summary>
        public event RowCancelEventHandler RowDeleting;

        /// <summary>
        /// If a handler returns true, the caller-filled menu is shown in place of the
        /// position-based one.
        /// </summary>
        public event ContextMenuRequestHandler ContextMenuRequested;

        /// <summary>
        /// Adds a new row at the end of Rows and sets its Index to the old count, so Index matches
        /// the row's list position. The n-th column is paired with the n-th cell. The loop stops
        /// early if the row has fewer cells than there are columns, and a cell keeps its own value
        /// when its column's DefaultValue is null. The row is not marked pending here; callers pass
        /// it to AddRowCore for that.
        /// </summary>
        internal GridRow AppendRow()
        {
            GridRow row = new GridRow(this);
            row.Index = Rows.Count;
            row.Enabled = true;
            Rows.Add(row);
            int index = 0;
            var rowCells = row.Cells;
            int count = rowCells.Count;
            foreach (GridColumn c in Columns)
            {
                // Guards against a row with fewer cells than columns; any remaining columns get no
                // cell.
                if (index >= count)
                    break;
                GridCellBase rowCel = rowCells[index++].Cell;
                rowCel.DataType = c.DataType;
                rowCel.Kind = c.Kind;
                rowCel.Column = c;
                rowCel.Enabled = c.Enabled;
                if (c.DefaultValue != null)
                    rowCel.Value = c.DefaultValue;
            }
            return row;
        }

        /// <summary>
        /// Exposes the same list as Rows, not a copy, so changes made through it change the grid's
        /// rows.
        /// </summary>
        internal List<GridRowBase> RowItems { get { return Rows; } }

        /// <summary>
        /// 行追加を可能にする
        /// </summary>
        [DefaultValue(false)]
        public bool InsertEnabled
        {
            get { return _EnableRowAdding; }
            // Besides storing the flag, refreshes the visibility of every insert, duplicate and
            // paste menu item.
            set
            {
                _EnableRowAdding = value;
                this.ResetPasteMenu();
            }
        }

        /// <summary>
        /// 行削除を可能にする
        /// </summary>
        [DefaultValue(false)]
        public bool DeleteEnabled
        {
            get { return _EnableRowRemove; }
            // Toggling this property also shows or hides the delete item in the row menu.
            set
            {
                _EnableRowRemove = value;
                this.DeleteRowMenuItem.Visible = value;
            }
        }

        /// <summary>
        /// 行を移動できるか？
        /// </summary>
        [DefaultValue(true)]
        public override bool ReorderEnabled
        {
            get { return _CanRowMove; }
            // Uses the base class field _CanRowMove, which MoveSelectedUp and MoveSelectedDown
            // also check before moving anything.
            set
            {
                _CanRowMove = value;
                this.MoveUpMenuItem.Visible = value;
                this.MoveDownMenuItem.Visible = value;
            }
        }

        /// <summary>
        /// 現在の行
        /// </summary>
        public GridRow CurrentRow
        {
            // GetRow uses an as-cast, so this returns null when there is no row at CurPosRow or
            // when that row is not a GridRow.
            get { return GetRow(CurPosRow); }
        }

        #region コンストラクタ
        /// <summary>
        /// Builds the menus first, because init and the property setters write to menu items that
        /// designComponent creates.
        /// </summary>
        public TableGrid()
            : base()
        {
            designComponent();
            this.Row_Height = 20;
            this.RowHeight = 20;
            this.EditEnabled = true;
            this.LinePitch = 10;
            this.ShowRowNumbers = false;
            this.AllowColumnResize = true;
            this.AllowRowSelect = true;
            this.ShowGridLines = true;
            // Runs after the flags above are set, so menu visibility reflects the field values as
            // they are at this point.
            init();
        }

        private void init()
        {
            // With both flags false by default, the insert, paste and delete items start hidden
            // until InsertEnabled or DeleteEnabled is set to true.
            ResetPasteMenu();

            DeleteRowMenuItem.Visible = _EnableRowRemove;
            this.MoveUpMenuItem.Visible = _CanRowMove;
            this.MoveDownMenuItem.Visible = _CanRowMove;

            // Overrides the 24-pixel image scaling set in designComponent, so menu icons are drawn
            // at 16 by 16.
            contextMenuStrip2.ImageScalingSize = new Size(16, 16);
            ColumnContextMenuStrip.ImageScalingSize = new Size(16, 16);
            contextMenuStrip1.ImageScalingSize = new Size(16, 16);
            contextMenuStrip3.ImageScalingSize = new Size(16, 16);
        }
		#endregion

		#region メニュー

		/// <summary>
		/// Despite its name, this method controls every item whose action adds rows: both insert
		/// items, duplicate, both paste items and the separator in front of them. All of them
		/// follow _EnableRowAdding together.
		/// </summary>
		private void ResetPasteMenu()
		{
			this.AddRowMenuItem.Visible = _EnableRowAdding;
			this.AddRow2MenuItem.Visible = _EnableRowAdding;
			this.RowSpliter2.Visible = _EnableRowAdding;
			this.DuplicateRowMenuItem.Visible = _EnableRowAdding;
			this.RowPasteMenuItem.Visible = _EnableRowAdding;
			this.TopPasteMenuItem.Visible = _EnableRowAdding;
		}

		/// <summary>
		/// 行の右クリックメニューを表示する
		/// </summary>
		/// <param name="location"></param>
		private void ShowRowPostionMenu(Point location)
		{
			// Only opened when CurPosRow is at least 0, as checked in OnContextMenuRequested.
			this.contextMenuStrip2.Show(this, location);
		}

        /// <summary>
        /// 列の右クリックメニューを表示する
        /// </summary>
        /// <param name="location"></param>
        private void ShowColumnPostionMenu(Point location)
        {
            // Returns without opening any menu when no column is current.
            var col = this.CurColumn;
            if (col == null) return;
            // Check-all and uncheck-all only make sense for an enabled check-box column. For any
            // other column the menu still opens, but with both items hidden.
            bool vis = col.Kind == ContextLayout.ControlKind.CheckBox && col.Enabled;
            this.Cm_CheckAllMenuItem.Visible = vis;
            Cm_OffCheckAllMenuItem.Visible = vis;
            this.ColumnContextMenuStrip.Show(this, location);
        }

        /// <summary>
        /// 空白部分のメニューを表示する
        /// </summary>
        /// <param name="location"></param>
        private void ShowBasePostionMenu(Point location)
        {
            this.contextMenuStrip1.Show(this, location);
        }

        /// <summary>
        /// 右クリックの追加メニューを表示する
        /// </summary>
        /// <param name="location"></param>
        private void ShowPostionMenu(Point location)
        {
            // The menu is shown before its items are tagged. The tags are only set when a current
            // column exists, and each item receives the current row's Tag so that its click
            // handler can find the object bound to that row.
            this.contextMenuStrip3.Show(this, location);
            if (this.GetColumn(CurPosCol) == null)
                return;
            GridRow row = this.CurrentRow;
            foreach (object item in this.contextMenuStrip3.Items)
            {
                ((ToolStripMenuItem)item).Tag = row.Tag;
            }
        }

        /// <summary>
        /// Appends a caller's item after the built-in row actions; its visibility is not tied to
        /// any of the enable flags.
        /// </summary>
        internal void AddRowContextItem(ToolStripItem item)
        {
            this.contextMenuStrip2.Items.Add(item);
        }

        /// <summary>
        /// Items added here are tagged in ShowPostionMenu, which casts every item in this menu to
        /// ToolStripMenuItem.
        /// </summary>
        internal void AddBlankContextItem(ToolStripItem item)
        {
            this.contextMenuStrip3.Items.Add(item);
        }

		#endregion

		#endregion

		#region 行処理
		/// <summary>
		/// Appends a row at the end, unlike the insert menu, which places the new row above the
		/// current one. Returns false without changing anything when insertion is disabled.
		/// </summary>
		protected override bool TryAppendRow()
		{
            if (!InsertEnabled)
                return false;
			GridRow r = AppendRow();
			this.AddRowCore(r);
            // Scrolls back to the first column and then brings the new row into view, so the user
            // sees its leading cells.
            ScrollColumn = 0;
            EnsureRowVisible(r.Index);
            return true;
		}

        /// <summary>
        /// Factory override that makes the base class build columns of this grid's GridColumn type.
        /// </summary>
        protected override GridColumnBase CreateColumn()
        {
            return new GridColumn();
        }

        /// <summary>
        /// Factory override that makes the base class build cells of this grid's GridCell type,
        /// which keep their own Text.
        /// </summary>
        protected override GridCellBase CreateCell(int index)
        {
            return new GridCell(index);
        }
		#endregion

		#region 列追加
        /// <summary>
        /// Forwards with a null default, so Boolean columns get false as their default and other
        /// columns get none.
        /// </summary>
        internal GridColumn AddColumn(string name, string header, Model.DataTypes dataType, ContextLayout.ControlKind kind, int width, bool enabled)
        {
            return AddColumn(name, header, dataType, kind, width, enabled, null);
        }

        internal GridColumn AddColumn(string name, string header, Model.DataTypes dataType, ContextLayout.ControlKind kind, int width, bool enabled, object defaultValue)
        {
            // The new column is returned but is not added to any collection in this method.
            GridColumn column = NewColumn() as GridColumn;
            column.Enabled = enabled;
            // Numeric data types are right-aligned and every other type is left-aligned.
            if (Model.IsNumericType(dataType))
                column.Alignment = ContextLayout.TextAlignment.Right;
            else
                column.Alignment = ContextLayout.TextAlignment.Left;
            column.Width = width;
            column.ColumnName = name;
            column.HeaderText = header;
            column.Kind = kind;
            column.DataType = dataType;
            // An explicit default wins. Otherwise a Boolean column defaults to false, so check-box
            // cells in new rows start unchecked instead of empty.
            if (defaultValue != null)
                column.DefaultValue = defaultValue;
            else if (dataType == Model.DataTypes.Boolean)
                column.DefaultValue = false;
            return column;
        }

        /// <summary>
        /// Returns false to the base class for every key.
        /// </summary>
        protected override bool ShouldHandleKeys() { return false; }
        #endregion

        #region 行操作

        /// <summary>
        /// 行を挿入する
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void AddRowMenuItem_Click(object sender, EventArgs e)
        {
            // Remembers the current row before appending, since the new row is placed there
            // afterwards.
            int index = CurPosRow;
            // Example with 5 rows and CurPosRow 2: the new row is added at index 5, MoveRow moves
            // it to 2, the old rows 2 to 4 become 3 to 5, and the new row becomes current. With no
            // current row (-1) it stays at the end.
            GridRow row = AppendRow();
            // The inserted row stays pending until a cell value changes, at which point
            // OnCellValueChanged activates it.
            this.AddRowCore(row);
            if (index != -1)
                MoveRow(row.Index, index);
            CurPosRow = row.Index;
            NotifyDataChanged();
            RePaint();
        }

        /// <summary>
        /// 行を削除する
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DeleteRowMenuItem_Click(object sender, EventArgs e)
        {
            // Does nothing when there is no current row, even if rows are selected.
            if (CurPosRow >= 0)
            {
                List<GridRowBase> rows;
                if (bMultiRow)
                {
                    // Iterates a new list holding the selected rows rather than _SelectedRows
                    // itself.
                    rows = new List<GridRowBase>(_SelectedRows);
                }
                else
                {
                    rows = new List<GridRowBase>();
                    rows.Add(Rows[CurPosRow]);
                }
                // Stops at the first row that RemoveRow refuses, whether cancelled or not found,
                // so the rows after it in the list are kept.
                foreach (GridRow row in rows)
                {
                    if (!RemoveRow(row))
                        break;
                }
                // Clears the current row after deleting, since the row that was current may no
                // longer exist.
                CurPosRow = -1;
                RePaint();
            }
        }

        /// <summary>
        /// Returns null whenever GetRowAt's result is not a GridRow.
        /// </summary>
        internal GridRow GetRow(int index)
        {
            return GetRowAt(index) as GridRow;
        }

        /// <summary>
        /// Linear search by the column's Index. Returns the first match, or null when none matches.
        /// </summary>
        internal GridColumn GetColumn(int index)
        {
            foreach (GridColumn column in Columns)
            {
                if (column.Index == index)
                    return column;
            }
            return null;
        }

        /// <summary>
        /// Linear search by exact ColumnName. With duplicate names the first match wins, and a name
        /// that is not found gives null.
        /// </summary>
        internal GridColumn GetColumn(string name)
        {
            foreach (GridColumn column in Columns)
            {
                if (column.ColumnName == name)
                    return column;
            }
            return null;
        }

        /// <summary>
        /// 行をひとつ上に移動する
        /// </summary>
        /// <returns>行の移動に成功したらtrue、失敗したらfalseを返す</returns>
		internal bool MoveUp(int rowIndex)
		{
            // Swaps the row with the one above it and then renumbers both, so each row's Index
            // still equals its list position. It neither repaints nor refreshes; callers do that.
            if (rowIndex <= 0)
                return false; // マイナス方向へは移動できない
            var row = Rows[rowIndex - 1];
            Rows[rowIndex - 1] = Rows[rowIndex];
            Rows[rowIndex] = row;
            Rows[rowIndex - 1].Index = rowIndex - 1;
            Rows[rowIndex].Index = rowIndex;
			return true;
		}

        /// <summary>
        /// 行をひとつ下に移動する
        /// </summary>
        /// <returns>行の移動に成功したらtrue、失敗したらfalseを返す</returns>
        internal bool MoveDown(int rowIndex)
        {
            var rcount = Rows.Count;
            // The last row (index Count-1) cannot move down, and neither can any larger index.
            if (rowIndex >= rcount - 1)
                return false; // これ以上移動できない
            // Swaps with the row below and renumbers both Index values, keeping Index equal to
            // list position.
            var row = Rows[rowIndex];
            Rows[rowIndex] = Rows[rowIndex + 1];
            Rows[rowIndex + 1] = row;
            Rows[rowIndex].Index = rowIndex ;
            Rows[rowIndex + 1].Index = rowIndex + 1;
            return true;
        }

        /// <summary>
        /// 行を指定した位置へ移動する
        /// </summary>
        /// <param name="fromIndex"></param>
        /// <param name="toIndex"></param>
        internal void MoveRow(int fromIndex, int toIndex)
        {
            // Moves a row by adjacent swaps, shifting the rows in between by one. For example,
            // fromIndex 4 and toIndex 1 swaps 4 with 3, then 3 with 2, then 2 with 1, so the row
            // lands at 1 and the old rows 1 to 3 become 2 to 4. Only fromIndex is bounds-checked
            // here; toIndex must be a valid index.
            if (fromIndex >=  Rows.Count)
                return; // これ以上移動できない
            if (fromIndex == toIndex)
                return; // 変化がない。
            GridRowBase row = null;
            int i;
            if (fromIndex < toIndex)
            {
                // Moving downwards: the row moves toward the higher index one step at a time, and
                // both swapped rows are renumbered at each step.
                for (i = fromIndex; i < toIndex; i++)
                {
                    row = Rows[i];
                    Rows[i] = Rows[i + 1];
                    Rows[i + 1] = row;
                    Rows[i].Index = i;
                    Rows[i + 1].Index = i + 1;
                }
            }
            else
            {
                // Moving upwards: the same bubbling in the other direction, again renumbering each
                // pair.
                for (i = fromIndex; i > toIndex; i--)
                {
                    row = Rows[i];
                    Rows[i] = Rows[i - 1];
                    Rows[i - 1] = row;
                    Rows[i - 1].Index = i - 1;
                    Rows[i].Index = i;
                }
            }
            // Refreshes and repaints once, after all the swaps are done.
            ResetAllRow();
            RePaint();
        }

        private void MoveUpMenuItem_Click(object sender, EventArgs e)
        {
            // Goes through the base class's RequestMoveUp instead of calling MoveSelectedUp
            // directly.
            RequestMoveUp();
        }

        /// <summary>
        /// 選択した行を上に動かす
        /// </summary>
        protected override void MoveSelectedUp()
        {
            // Does nothing when reordering is disabled or when the current row is already the top
            // row, or when there is no current row.
            if (!_CanRowMove)
                return;
            if (CurPosRow <= 0)
                return;
            // Single-row case. CurPosRow is known to be above 0 here, so MoveUp succeeds and the
            // current row follows the moved row up by one.
            if (this._SelectedRows == null || this._SelectedRows.Count == 1)
            {
                int newPosRow = CurPosRow;
                MoveUp(CurPosRow);
                newPosRow--;
                if (newPosRow < 0)
                    newPosRow = 0;
                CurPosRow = newPosRow;
            }
            else
            {
                //複数移動
                int j = 0;
                // Moves each selected row up in list order; when that list is in ascending row
                // order, an upper row moves before its selected neighbour below it. The loop stops
                // at the first row that cannot move, such as one already at index 0.
                foreach (GridRowBase r in this._SelectedRows)
                {
                    bool result = MoveUp(r.Index);
                    j = r.Index;
                    if (!result)
                        break;
                }
                // j holds the last row's Index after it was moved, so the row processed last
                // becomes current.
                base.SetCurrentRow(j);
            }
            RePaint();
            // Here the repaint comes before ResetAllRow, the reverse of the order used in MoveRow.
            ResetAllRow();
        }

        private void MoveDownMenuItem_Click(object sender, EventArgs e)
        {
            // Goes through the base class's RequestMoveDown instead of calling MoveSelectedDown
            // directly.
            RequestMoveDown();
        }

        /// <summary>
        /// 選択した行を下に動かす
        /// </summary>
        protected override void MoveSelectedDown()
        {
            if (!_CanRowMove)
                return;
            int count = this.Rows.Count;
            // Does nothing when the current row is the last one; count is read once and reused for
            // clamping below.
            if (CurPosRow >= count - 1)
                return;
            // Single-row case: the current row follows the moved row down by one, clamped to the
            // last index.
            if (this._SelectedRows == null || this._SelectedRows.Count == 1)
            {
                int newPosRow = CurPosRow;
                MoveDown(CurPosRow);
                newPosRow++;
                if (newPosRow > count - 1)
                    newPosRow = count - 1;
                CurPosRow = newPosRow;
            }
            else
            {
                //複数移動
                var selrows = this._SelectedRows;
                int j = 0;
                // Walks the selection from its end to its start. With selected rows 2 and 3 listed
                // in that order, row 3 moves to 4 first and then row 2 moves to 3, so the block
                // stays together; walking forward would swap row 2 with the still-selected row 3.
                for (int i = selrows.Count; i > 0; i--)
                {
                    GridRowBase r = selrows[i - 1];
                    bool result = MoveDown(r.Index);
                    j = r.Index;
                    if (!result)
                        break;
                }
                // The row processed last, the first in the selection list, becomes current at its
                // new index.
                base.SetCurrentRow(j);
            }
            RePaint();
            ResetAllRow();
        }

        /// <summary>
        /// 行を複製する
        /// </summary>
		private void DuplicateRow()
		{
			// With no current row there is no source row; a blank row is appended at the end.
			int currentRowIndex = this.CurPosRow;
            GridRowBase sourceRow = currentRowIndex == -1 ? null : Rows[currentRowIndex];
            if (currentRowIndex == -1)
                currentRowIndex = Rows.Count;
			int insert = currentRowIndex;
			// Created at the end, marked pending, and then moved into place, as in
			// AddRowMenuItem_Click.
			var nrow = AppendRow();
			this.AddRowCore(nrow);
			MoveRow(nrow.Index, currentRowIndex);
            var cells1 = sourceRow == null ? null : sourceRow.Cells;
            var rowCells = nrow.Cells;
            // Copies the value through SetInitialValue and the displayed text separately, so the
            // copy shows the same text even if it differs from what the value would produce. Cells
            // are matched by position, which assumes both rows have the same cell count.
            for (int i = 0; sourceRow != null && i < rowCells.Count; i++)
            {
                var s = rowCells[i].Cell;
                s.SetInitialValue(cells1[i].Cell.Value);
                s.Text = cells1[i].Cell.Text;
            }
            // The duplicate is activated at once with a null Tag; the source row's Tag is not
            // carried over.
            SetIndeterminateRowValue(nrow, null);
			// The duplicate becomes current at the source's old position. With no current row,
			// this is the old row count, the index of the appended blank row.
			CurPosRow = insert;
            RePaint();
        }

        /// <summary>
        /// 行をコピーする
        /// </summary>
        private void CopyRow()
        {
            StringBuilder sb = new StringBuilder();
            List<GridRowBase> rows;
            // In multi-row mode the rows are copied in the order of _SelectedRows; otherwise only
            // the current row is copied, which requires CurPosRow to be a valid index.
            if (bMultiRow)
            {
                rows = this._SelectedRows;
            }
            else
            {
                rows = new List<GridRowBase>();
                rows.Add(this.Rows[CurPosRow]);
            }
            foreach (var currentRow in rows)
            {
                var ecols = currentRow.Cells;
                // Produces one line per row with cell texts separated by tabs. PasteFromClipboard
                // reads this same format back.
                for (int i = 0; i < ecols.Count; i++)
                {
                    if (i > 0) sb.Append("\t");
                    var s = ecols[i];
                    sb.Append(s.Cell.Text);
                }
                // AppendLine adds Environment.NewLine; on paste, CRLF is turned into LF before the
                // lines are split.
                sb.AppendLine();
            }
            // Clears the clipboard before setting it, so only the plain-text form of the copied
            // rows is left on it.
            Clipboard.Clear();
            Clipboard.SetText(sb.ToString());
        }

        /// <summary>
        /// クリップボードから貼り付け（atEndがtrueなら末尾に追加する）
        /// </summary>
        /// <param name="atEnd"></param>
        private void PasteFromClipboard(bool atEnd)
        {
            // Returns silently when the clipboard is empty or holds no text.
            System.Windows.Forms.IDataObject iData = Clipboard.GetDataObject();
            if (iData == null)
                return;
            string outP = (string)iData.GetData(DataFormats.Text);
            if (outP == null)
                return;
            // Normalizes CRLF to LF and drops one trailing line break, so text copied by CopyRow
            // does not create an extra empty row. For example, "a\tb\r\nc\td\r\n" becomes the two
            // lines "a\tb" and "c\td".
            outP = outP.Replace("\r\n", "\n");
            if (outP.EndsWith("\n"))
                outP = outP.Substring(0, outP.Length - 1);
            string[] lines = outP.Split(new char[] {'\n'});
            int index = CurPosRow;
            // The paste items in the blank-area menu pass true and always append after the last
            // row; the row menu inserts before the current row unless there is none.
            if (atEnd || index == -1)
                index = Rows.Count;
            int insert = index;
            // Each line becomes a new row placed at index, and index then advances by one, so the
            // pasted lines keep their order. With CurPosRow 2 and two lines, the rows go to 2 and
            // 3, and the old row 2 ends up at 4.
            for (int i = 0; i < lines.Length; i++)
            {
                string[] columns = lines[i].Split(new char[] { '\t' });
                insert = index;
                GridRow value_row = AppendRow();
                this.AddRowCore(value_row);
                this.MoveRow(value_row.Index, index);
                index++;
                var tcels = value_row.Cells;
                int count = tcels.Count;
                // Fields beyond the row's cell count are ignored, and cells without a matching
                // field keep the values AppendRow gave them.
                for (int d = 0; d < count; d++)
                {
                    var tcell = tcels[d];
                    if (d >= columns.Length)
                        continue;
                    object value;
                    // The return value of the cast is not checked; the cell receives whatever
                    // value TryCastObject puts into its out parameter.
                    Model.TryCastObject(tcell.Cell.DataType, columns[d], out value);
                    tcell.Cell.Value = value;
                }
                // Each pasted row is activated at once with a null Tag, which raises RowActivated
                // and a data-change notification for every line.
                SetIndeterminateRowValue(value_row, null);
            }
            // insert was last set for the final line, so the last pasted row becomes current.
            CurPosRow = insert;
            RePaint();
        }

        #endregion

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            RePaint();
        }

        protected override bool CanCommitEdit()
        {
            // Adds nothing to the base decision.
            return base.CanCommitEdit();
        }

        internal void ScaleColumns(SizeF sizef)
        {
            // Scales widths relative to 96 DPI. For example, a sizef.Width of 144 gives a rate of
            // 1.5, so a 100-pixel column becomes 150; the cast drops any fractional part.
            float rate = sizef.Width / 96F;
            foreach (GridColumnBase p in Columns)
            {
                p.Width = (int)(p.Width * rate);
            }
        }

        /// <summary>
        /// 行の複製
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DuplicateRowMenuItem_Click(object sender, EventArgs e)
        {
            // Unlike Ctrl+D in HandleKeyDown, this path does not check EditEnabled; it relies on
            // the menu item being visible only when insertion is enabled.
            DuplicateRow();
        }

        /// <summary>
        /// 行のコピー
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CopyRowMenuItem_Click(object sender, EventArgs e)
        {
            CopyRow();
        }

        /// <summary>
        /// 行の貼り付け
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RowPasteMenuItem_Click(object sender, EventArgs e)
        {
            // Passing false inserts before the current row, or at the end when there is none.
            PasteFromClipboard(false);
        }

        private void TopPasteMenuItem_Click(object sender, EventArgs e)
        {
            // Passing true always appends after the last row.
            PasteFromClipboard(true);
        }

        internal override void HandleKeyDown(KeyEventArgs e)
        {
            bool control = e.Control;
            Keys key = e.KeyCode;
            // Ctrl+D is marked handled even when editing or insertion is disabled, so the key does nothing then
            // instead of reaching other handlers; the base handler still runs afterwards.
            if (key == Keys.D)
            {
                if (control)
                {
                    e.Handled = true;
                    if (EditEnabled && InsertEnabled)
                        DuplicateRow();
                }
            }
            base.HandleKeyDown(e);
        }

        private void Cm_CheckAllMenuItem_Click(object sender, EventArgs e)
        {
            var col = this.CurColumn as GridColumn;
            if (col == null) return;
            // Only enabled rows are changed. The value is written through the GridRow indexer, and
            // a single change notification follows after the loop.
            foreach (GridRow row in Rows)
            {
                if (row.Enabled)
                    row[col] = true;
            }
            // Raises one data-change notification for the whole column instead of one per row.
            ValueChanged(col);
            RePaint();
        }

        private void Cm_OffCheckAllMenuItem_Click(object sender, EventArgs e)
        {
            // Mirror of check-all: sets false on every enabled row and then notifies once.
            var col = this.CurColumn as GridColumn;
            if (col == null) return;
            foreach (GridRow row in Rows)
            {
                if (row.Enabled)
                    row[col] = false;
            }
            ValueChanged(col);
            RePaint();
        }

        internal void MarkChanged()
        {
            // Only sets DataChanged; it calls none of the notification methods used elsewhere in
            // this class.
            DataChanged = true;
        }

        #region 行の確定と通知

        /// <summary>
        /// 利用者の操作で加えた行を、値が入るまで未確定として扱う
        /// </summary>
        internal void AddRowCore(GridRow row)
        {
            // A pending row counts as a placeholder until a cell value changes or
            // SetIndeterminateRowValue activates it.
            row.IsPending = true;
            ResetAllRow();
            RePaint();
        }

        /// <summary>
        /// 複製・貼り付けで値の入った行に結び付けるオブジェクトを設定し、行を確定する
        /// </summary>
        internal void SetIndeterminateRowValue(GridRow row, object tag)
        {
            // The tag is set before activation, so RowActivated handlers can already read it.
            row.Tag = tag;
            ActivateRow(row);
        }

        /// <summary>
        /// 未確定の行を確定し、RowActivatedで知らせる
        /// </summary>
        private void ActivateRow(GridRow row)
        {
            // The pending flag is cleared before the event is raised, so a handler sees the row as
            // active.
            row.IsPending = false;
            if (RowActivated != null)
                RowActivated(row);
            NotifyDataChanged();
        }

        /// <summary>
        /// 行を削除する（RowDeletingで取り消されたらfalse）
        /// </summary>
        internal bool RemoveRow(GridRow row)
        {
            // Returns false for a null row, a row not in Rows, or a cancelled deletion; otherwise
            // it returns the result of RemoveRowAt.
            if (row == null || !Rows.Contains(row))
                return false;
            if (RowDeleting != null)
            {
                CancelEventArgs e = new CancelEventArgs();
                // The row is passed as the sender argument, and handlers set Cancel on the event
                // arguments to keep it.
                RowDeleting(row, e);
                if (e.Cancel)
                    return false;
            }
            return RemoveRowAt(Rows.IndexOf(row));
        }

        /// <summary>
        /// 列の値をまとめて変えたことを知らせる
        /// </summary>
        internal void ValueChanged(GridColumn column)
        {
            // A null column produces no notification.
            if (column == null)
                return;
            NotifyDataChanged();
        }

        protected override void OnCellValueChanged(int row, int column, int line)
        {
            // A row that is not a GridRow, or a row index out of range, gets no further handling
            // after the base call.
            base.OnCellValueChanged(row, column, line);
            GridRow target = GetRow(row);
            if (target == null)
                return;
            // The first value change in a pending row activates it, raising RowActivated, before
            // CellActivated is raised.
            if (target.IsPending)
            {
                ActivateRow(target);
                // RowActivatedの処理で行が削除されたときは値の変更を知らせない
                if (!Rows.Contains(target))
                    return;
            }
            // The column passed to handlers is looked up by Index and may be null when no column
            // has that index.
            if (CellActivated != null)
                CellActivated(target, GetColumn(column));
        }

        protected override void OnDataChanged()
        {
            // The base handling runs first, and then the Changed subscribers are called.
            base.OnDataChanged();
            if (Changed != null)
                Changed();
        }

        /// <summary>
        /// 行ヘッダを選んでDeleteキーを押したときは、削除メニューと同じく RowDeleting を通して削除する
        /// </summary>
        protected override bool CanAddFromCell()
        {
            // Deletes through the same path as the delete menu item, so RowDeleting can cancel
            // each row. Returns false when deletion is disabled or there is no current row.
            if (!DeleteEnabled || CurPosRow < 0)
                return false;
            DeleteRowMenuItem_Click(this, EventArgs.Empty);
            return true;
        }

        /// <summary>
        /// 右クリックの位置に合ったメニューを表示する。ContextMenuRequestedがtrueを返したら追加メニューを表示する。
        /// </summary>
        protected override void OnContextMenuRequested(GridSelection selection, Point location)
        {
            // A handler that returns true takes over, and only the caller-filled menu is shown.
            if (ContextMenuRequested != null && ContextMenuRequested(this, selection, location))
            {
                ShowPostionMenu(location);
                return;
            }
            switch (selection)
            {
                case GridSelection.Row:
                case GridSelection.Cell:
                    // Right-clicking a row or cell when there is no current row opens no menu.
                    if (CurPosRow >= 0)
                        ShowRowPostionMenu(location);
                    break;
                case GridSelection.Column:
                    ShowColumnPostionMenu(location);
                    break;
                // Blank areas, the corner and the title all share the menu that inserts or pastes
                // at the end.
                case GridSelection.Background:
                case GridSelection.Corner:
                case GridSelection.Title:
                    ShowBasePostionMenu(location);
                    break;
            }
        }

        #endregion

        /// <summary>
        /// テーブルグリッドの行
        /// </summary>
        public class GridRow : GridRowBase
        {
            /// <summary>
            /// The grid this row belongs to, which supplies cell lookup and column resolution for
            /// the indexers below.
            /// </summary>
            private TableGrid grid;

            public GridRow(TableGrid grid)
                : base(grid)
            {
                this.grid = grid;
            }

            public object this[int index]
            {
                get
                {
                    // Looks up the cell through the grid; when the grid finds no cell, get returns
                    // null and set does nothing.
                    CellReference cell = grid.GetCellReference(this, index);
                    if (cell == null)
                        return null;
                    return cell.Cell.Value;
                }
                set
                {
                    CellReference cell = grid.GetCellReference(this, index);
                    if (cell == null)
                        return;
                    cell.Cell.Value = value;
                }
            }

            public object this[string name]
            {
                get
                {
                    // Resolves the name through the grid's first matching column. An unknown name
                    // reads as null and ignores writes.
                    GridColumn column = grid.GetColumn(name);
                    if (column != null)
                        return this[column.Index];
                    return null;
                }
                set
                {
                    GridColumn column = grid.GetColumn(name);
                    if (column != null)
                        this[column.Index] = value;
                }
            }

            public object this[GridColumn column]
            {
                // Unlike the name lookup, this indexer dereferences column, so a null column is
                // not accepted here.
                get { return this[column.Index]; }
                set { this[column.Index] = value; }
            }

            public GridCell GetCell(string name)
            {
                // Returns null when no column has the name, or when the cell found is not a
                // GridCell.
                GridColumn column = grid.GetColumn(name);
                if (column == null)
                    return null;
                return GetCell(column);
            }

            public GridCell GetCell(GridColumn column)
            {
                CellReference cell = grid.GetCellReference(this, column.Index);
                if (cell == null)
                    return null;
                return cell.Cell as GridCell;
            }

            internal string GetString(string name)
            {
                // Reads through the name indexer, so an unknown name reaches CastString as null.
                return Model.CastString(this[name]);
            }

            internal string GetString(GridColumn column)
            {
                return Model.CastString(this[column]);
            }

            internal int GetInt(string name)
            {
                int value;
                // The cast's success flag is ignored; the method returns whatever TryCastInt
                // writes to its out parameter.
                Model.TryCastInt(this[name], out value);
                return value;
            }

            internal int GetInt(GridColumn column)
            {
                int value;
                Model.TryCastInt(this[column], out value);
                return value;
            }

            internal bool GetBoolean(string name)
            {
                bool value;
                // As with GetInt, the result is whatever TryCastBoolean writes to its out
                // parameter, whether or not the cast succeeded.
                Model.TryCastBoolean(this[name], out value);
                return value;
            }

            internal bool GetBoolean(GridColumn column)
            {
                bool value;
                Model.TryCastBoolean(this[column], out value);
                return value;
            }
        }

        /// <summary>
        /// テーブルグリッドの列
        /// </summary>
        public class GridColumn : GridColumnBase, IColumnData
        {
            private string columnName;
            private Model.DataTypes dataType;
            /// <summary>
            /// Backing array for both Options and OptionsReadOnly; both return this same array
            /// reference.
            /// </summary>
            private object[] options;
            private bool isReadOnly;
            /// <summary>
            /// AppendRow copies this into each new cell only when it is not null. AddColumn sets
            /// false for Boolean columns when no default is given.
            /// </summary>
            private object defaultValue;
            /// <summary>
            /// Columns start visible.
            /// </summary>
            private bool visible = true;

            public string ColumnName
            {
                get { return columnName; }
                set { columnName = value; }
            }

            public object DefaultValue
            {
                get { return defaultValue; }
                set { defaultValue = value; }
            }

            public Model.DataTypes DataType
            {
                get { return dataType; }
                set { dataType = value; }
            }

            public object[] Options
            {
                get { return options; }
                set { options = value; }
            }

            public bool Visible
            {
                get { return visible; }
                set { visible = value; }
            }

            public object[] OptionsReadOnly
            {
                // Returns the same array instance as Options, without a copy, so its elements can
                // still be changed through it.
                get { return options; }
            }

            public bool IsReadOnly
            {
                get { return isReadOnly; }
                set { isReadOnly = value; }
            }
        }

        /// <summary>
        /// テーブルグリッドのセル
        /// </summary>
        internal class GridCell : GridCellBase
        {
            /// <summary>
            /// Text set on this cell, for example by DuplicateRow; while it is null, the base
            /// class's Text is used.
            /// </summary>
            private string text;

            internal GridCell(int index)
                : base(index)
            {
            }

            internal override string Text
            {
                get
                {
                    // Setting Text back to null restores the fallback to the base text.
                    if (text == null)
                        return base.Text;
                    return text;
                }
                set { text = value; }
            }
        }

        /// <summary>
        /// Signature for CellActivated: the row whose value changed and the column found by
        /// GetColumn, which may be null.
        /// </summary>
        public delegate void CellEventHandler(GridRow row, GridColumn column);

        public delegate void RowEventHandler(GridRow row);

        public delegate void RowCancelEventHandler(GridRow row, CancelEventArgs e);

        /// <summary>
        /// Returning true makes the grid show the caller-filled menu instead of the position-based
        /// one.
        /// </summary>
        public delegate bool ContextMenuRequestHandler(TableGrid sender, GridSelection selection, Point location);
    }
}
