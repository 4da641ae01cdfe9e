/*
 * Implements an owner-drawn table grid on a UserControl. It keeps a list of row slots, which may
 * stay null until a derived class supplies a row through CreateRow, and a list of columns. Each
 * row holds one CellReference per column key, with one cell per sub-line. ComputeLayout turns the
 * columns into on-screen ColumnLayout entries: frozen columns first, then columns from the scroll
 * position. Painting, hit testing, cell bounds and the scroll bars all read that layout together
 * with firstRow and RowTotalHeight. Changes to sizes, fonts or scrolling clear layoutDone and call
 * RePaint, which does nothing while BeginUpdate is open or a paint is running. Selection keeps
 * selectedRows sorted by row index and in step with each row's IsSelected flag.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;

namespace TalroRix.Contexer
{
	/// <summary>
	/// 表形式のグリッドの基底クラス
	/// セル・見出し・選択をGDI+で描き、スクロールと編集用コントロールの表示を受け持つ。
	/// 行のデータの用意や値の確定は派生クラスが仮想メンバで行う。
	/// </summary>
	internal abstract partial class GridBase : UserControl
	{
		#region 予約変数

		/// <summary>
		/// Row slots in display order. A slot may be null until GetRowAt fills it with a
		/// placeholder row from CreateRow, so code reading this list directly must allow for null
		/// entries.
		/// </summary>
		private readonly List<GridRowBase> rows = new List<GridRowBase>();
		/// <summary>
		/// Columns in display order. RebuildColumnMap rewrites each column's Index to its position
		/// in this list.
		/// </summary>
		private readonly List<GridColumnBase> columns = new List<GridColumnBase>();
		/// <summary>
		/// Cache of the visible column positions, filled by ComputeLayout. Read it through
		/// ColumnLayouts so that a stale cache (layoutDone false) is rebuilt first.
		/// </summary>
		private readonly List<ColumnLayout> columnLayouts = new List<ColumnLayout>();
		/// <summary>
		/// Selected rows kept sorted by Index. Each add through OnRecordSelectionChanged re-sorts
		/// the list, and ResetAllRow drops rows that are no longer in rows.
		/// </summary>
		private readonly List<GridRowBase> selectedRows = new List<GridRowBase>();
		/// <summary>
		/// Maps a column's FieldPosition to the column. Only the first column with a given
		/// non-negative position is kept. The map is rebuilt when a looked-up column is no longer
		/// in columns.
		/// </summary>
		private Dictionary<int, GridColumnBase> columnMap = new Dictionary<int, GridColumnBase>();

		/// <summary>
		/// Child controls are created once in the constructor. The editors start hidden, and each
		/// scroll bar is shown only when UpdateScrollBars finds that the content does not fit.
		/// </summary>
		private readonly VScrollBar vScrollBar;
		private readonly HScrollBar hScrollBar;
		private readonly TextBox textEditor;
		private readonly ComboBox comboEditor;
		private readonly ToolTip gridToolTip;
		/// <summary>
		/// Owns the tooltip, so disposing this container in Dispose also releases the tooltip.
		/// </summary>
		private readonly IContainer gridComponents;

		/// <summary>
		/// A value of -1 means there is no current row or column. The public setters map
		/// out-of-range values to -1.
		/// </summary>
		private int currentRow = -1;
		private int currentColumn = -1;
		/// <summary>
		/// Index of the first row drawn under the header. UpdateScrollBars and OnMouseWheel clamp
		/// it so the last page stays as full as possible.
		/// </summary>
		private int firstRow;
		/// <summary>
		/// Number of non-frozen columns scrolled off to the left. It is kept in the range 0 to
		/// columns.Count - frozenColumns - 1.
		/// </summary>
		private int scrollColumn;
		private int frozenColumns;
		/// <summary>
		/// Nesting depth of BeginUpdate. While it is above zero, RePaint and RefreshColumnHeaders
		/// do nothing.
		/// </summary>
		private int updateCount;
		/// <summary>
		/// True only during OnPaint. While it is set, RePaint ignores requests and
		/// EnsureColumnVisible does not scroll, so drawing cannot trigger another invalidation or
		/// change the layout it is drawing.
		/// </summary>
		private bool painting;
		/// <summary>
		/// Cleared whenever columns, fonts, header sizes or scrolling change. ColumnLayouts then
		/// recomputes the layout on its next read.
		/// </summary>
		private bool layoutDone;

		private CellContext editContext;
		private object editOldValue;

		/// <summary>
		/// When cellFont is null, CellFont falls back to the control Font. ApplyFont disposes
		/// boldFont and replaces it with a bold copy of the new font.
		/// </summary>
		private Font cellFont;
		private Font boldFont;
		/// <summary>
		/// Optional row background colors, cycled by row index in RowBackColor.
		/// </summary>
		private Color[] rowColors;
		/// <summary>
		/// Color-number table indexed by each cell's BackColorNumber and TextColorNumber. Entry 0
		/// is red both in the default table and after ApplySheetColors.
		/// </summary>
		private Color[] colorPalette;
		/// <summary>
		/// One brush is reused for every fill. Its Color is overwritten before each use, so any
		/// caller must set Color before filling.
		/// </summary>
		private readonly SolidBrush fillBrush = new SolidBrush(Color.White);
		private ContextMenuStrip cellMenu;

		/// <summary>
		/// A value of 0, or any value below MinimumRowHeight, makes DefaultRowHeight derive the
		/// height from the font.
		/// </summary>
		private int rowHeight;
		private int headerRowHeight;
		/// <summary>
		/// Optional heights for each sub-line. Missing or non-positive entries fall back to
		/// DefaultRowHeight.
		/// </summary>
		private int[] rowHeights;
		private int lineCount = 1;
		private int headerLineCount = 1;
		private float rowHeaderWidth = 30f;

		private int sortColumn = -1;
		private bool sortDescending;

		// マウス操作の状態
		private int resizingColumn = -1;
		private int resizingRow = -1;
		private int resizeOrigin;
		private int resizeStartSize;
		private Point dragOrigin;
		private bool dragPending;
		private string toolTipText;

		#endregion

		#region 状態フィールド（派生クラスが直接参照する）

		/// <summary>行の並べ替えを許すか（TableGrid）</summary>
		protected bool _CanRowMove = true;
		/// <summary>読み取り専用か</summary>
		protected bool readOnly;
		/// <summary>行の並べ替えを許すか</summary>
		protected bool allowRowReorder;
		/// <summary>列幅などの配置の変更を許すか</summary>
		protected bool allowLayoutEdit = true;
		/// <summary>行のドラッグを始めるか</summary>
		protected bool dragEnabled = true;

		#endregion

		#region イベント

		/// <summary>
		/// セルが選ばれた（ダブルクリック、ポップアップではクリック）
		/// </summary>
		internal event CellEventHandler Selection;

		/// <summary>
		/// 利用者の操作で現在行が変わった
		/// </summary>
		internal event CellEventHandler RowSelected;

		/// <summary>
		/// 選択肢の一覧が開かれる直前
		/// </summary>
		internal event NoArgEventHandler DropDownOpening;

		#endregion

		#region コンストラクタ

		protected GridBase()
		{
			// UserPaint together with AllPaintingInWmPaint and OptimizedDoubleBuffer lets OnPaint
			// draw everything into one buffer without a separate background erase. ResizeRedraw
			// invalidates the whole client area on every resize.
			SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw | ControlStyles.Selectable | ControlStyles.UserPaint, true);
			gridComponents = new Container();
			vScrollBar = new VScrollBar { Dock = DockStyle.Right, Visible = false };
			hScrollBar = new HScrollBar { Dock = DockStyle.Bottom, Visible = false };
			// Both scroll handlers commit any pending edit before moving, so the grid never
			// scrolls underneath an open editor.
			vScrollBar.Scroll += VScrollBar_Scroll;
			hScrollBar.Scroll += HScrollBar_Scroll;
			textEditor = new TextBox { Visible = false, BorderStyle = BorderStyle.FixedSingle };
			// Both editors share one key handler, so the text editor and the combo editor react to
			// keys the same way.
			textEditor.KeyDown += Editor_KeyDown;
			comboEditor = new ComboBox { Visible = false, FlatStyle = FlatStyle.Flat };
			comboEditor.KeyDown += Editor_KeyDown;
			comboEditor.DropDown += ComboEditor_DropDown;
			comboEditor.SelectionChangeCommitted += ComboEditor_SelectionChangeCommitted;
			gridToolTip = new ToolTip(gridComponents);
			Controls.Add(textEditor);
			Controls.Add(comboEditor);
			Controls.Add(vScrollBar);
			Controls.Add(hScrollBar);
			// cellFont starts as the control font and boldFont as its bold variant. ApplyFont
			// replaces both together.
			cellFont = Font;
			boldFont = new Font(Font, FontStyle.Bold);
			colorPalette = CreateDefaultPalette();
			// BackColor is what OnPaint clears to, so it shows in any area not covered by rows,
			// headers or the corner.
			BackColor = SystemColors.AppWorkspace;
		}

		/// <summary>
		/// Releases the tooltip container, the shared brush and the bold font. The base call then
		/// disposes the child controls added in the constructor.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				gridComponents.Dispose();
				fillBrush.Dispose();
				if (boldFont != null)
					boldFont.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// 既定の色番号表（0番はエラー表示の赤）
		/// </summary>
		private static Color[] CreateDefaultPalette()
		{
			// Seventeen colors. Index 0 is the error red, and cell color numbers 1 to 16 select
			// the others.
			return new Color[] {
				Color.Red, Color.Black, Color.Gray, Color.Maroon, Color.Olive, Color.Green, Color.Teal, Color.Navy, Color.Purple,
				Color.Silver, Color.Yellow, Color.Lime, Color.Aqua, Color.Blue, Color.Fuchsia, Color.Orange, Color.White };
		}

		#endregion

		#region 行と列

		/// <summary>
		/// 行の一覧（表示順）
		/// </summary>
		internal List<GridRowBase> Rows
		{
			get { return rows; }
		}

		/// <summary>
		/// 列の一覧（表示順）
		/// </summary>
		internal List<GridColumnBase> Columns
		{
			get { return columns; }
		}

		/// <summary>
		/// 選択されている行（上から順、選択がなければnull）
		/// </summary>
		internal List<GridRowBase> _SelectedRows
		{
			// Returns null rather than an empty list when nothing is selected. Otherwise it
			// returns the live internal list, so changing that list changes the selection
			// directly.
			get { return selectedRows.Count == 0 ? null : selectedRows; }
		}

		/// <summary>
		/// 複数の行が選択されているか
		/// </summary>
		internal bool bMultiRow
		{
			get { return selectedRows.Count > 1; }
		}

		/// <summary>
		/// 値が変更されたか
		/// </summary>
		internal bool DataChanged { get; set; }

		/// <summary>
		/// Factory hooks for derived classes. The base versions return null, which NewColumn,
		/// NewCell and GetRowAt treat as nothing to create.
		/// </summary>
		protected virtual GridColumnBase CreateColumn()
		{
			return null;
		}

		protected virtual GridColumnBase CreateColumnCell()
		{
			return null;
		}

		protected virtual GridCellBase CreateCell(int index)
		{
			return null;
		}

		protected virtual GridCellBase CreateFieldCell(int index)
		{
			return null;
		}

		protected virtual GridRowBase CreateRow()
		{
			return null;
		}

		/// <summary>
		/// 列を作る。CreateColumnで作った列は末尾に加え、CreateColumnCellで作った見出しセルは加えない。
		/// </summary>
		internal GridColumnBase NewColumn()
		{
			// A column from CreateColumn gets its list position as Index and is appended. Every
			// row that already exists then gets a CellReference for it, and the layout is marked
			// stale so the next paint includes it. If CreateColumn returns null, the result of
			// CreateColumnCell is returned without being added to columns.
			GridColumnBase column = CreateColumn();
			if (column != null)
			{
				column.Index = columns.Count;
				columns.Add(column);
				// Null row slots are skipped here. They get their cells later, when GetRowAt
				// creates the row and its cells are requested.
				foreach (GridRowBase row in rows)
				{
					if (row != null)
						GetCellReference(row, column.Index);
				}
				layoutDone = false;
				return column;
			}
			return CreateColumnCell();
		}

		/// <summary>
		/// すべての列と行を取り除く
		/// </summary>
		internal void ClearColumns()
		{
			// Editing is ended first. ClearRows then cancels any edit that remains and empties the
			// rows, and only after that is the column, scroll and frozen-column state reset.
			EndEdit();
			ClearRows();
			columns.Clear();
			columnMap.Clear();
			currentColumn = -1;
			scrollColumn = 0;
			frozenColumns = 0;
			layoutDone = false;
			RePaint();
		}

		/// <summary>
		/// Tries CreateCell first, then CreateFieldCell, with the same sub-line index. If both
		/// return null, GetCellReference stops adding cells.
		/// </summary>
		private GridCellBase NewCell(int line)
		{
			GridCellBase cell = CreateCell(line);
			if (cell == null)
				cell = CreateFieldCell(line);
			return cell;
		}

		/// <summary>
		/// 作られた行に、今ある列のセルを用意する
		/// </summary>
		internal void InitializeRowCells(GridRowBase row)
		{
			for (int i = 0; i < columns.Count; i++)
			{
				GetCellReference(row, i);
			}
		}

		/// <summary>
		/// 位置に対応する列（FieldPositionが一致する列、なければその位置の列）
		/// </summary>
		private GridColumnBase ColumnForKey(int key)
		{
			// Lookup order: the cached entry if that column is still in columns, then the entry
			// from a freshly rebuilt map, then the column at list position key. Example: with
			// FieldPositions 5 and -1, the map holds only key 5, so key 1 falls through to
			// columns[1].
			GridColumnBase column;
			if (columnMap.TryGetValue(key, out column) && column != null && columns.Contains(column))
				return column;
			// 列が入れ替わったあとは対応表を作り直して引き直す
			RebuildColumnMap();
			if (columnMap.TryGetValue(key, out column))
				return column;
			return key < columns.Count ? columns[key] : null;
		}

		private int KeyOf(GridColumnBase column)
		{
			// A negative FieldPosition means the column has none. Its display position is then
			// used as the key into row.Cells.
			int key = column.FieldPosition;
			return key < 0 ? column.Index : key;
		}

		private void RebuildColumnMap()
		{
			// Rebuilds into a fresh dictionary and renumbers every non-null column's Index to its
			// list position. When several columns share a FieldPosition, the leftmost one is kept.
			columnMap = new Dictionary<int, GridColumnBase>();
			for (int i = 0; i < columns.Count; i++)
			{
				GridColumnBase column = columns[i];
				if (column == null)
					continue;
				column.Index = i;
				int key = column.FieldPosition;
				if (key >= 0 && !columnMap.ContainsKey(key))
					columnMap[key] = column;
			}
		}

		internal CellReference GetCellReference(int rowIndex, int column)
		{
			GridRowBase row = GetRow(rowIndex);
			if (row == null)
				return null;
			return GetCellReference(row, column);
		}

		/// <summary>
		/// 行の指定位置のセル参照。なければ作り、セルの数を行数（LineCount）に合わせる。
		/// </summary>
		internal CellReference GetCellReference(GridRowBase row, int column)
		{
			// row.Cells is indexed by column key, not by display position. It is therefore padded
			// with new references up to the requested key, each bound to whatever column
			// ColumnForKey gives for that slot.
			if (row == null || column < 0)
				return null;
			List<CellReference> cells = row.Cells;
			while (cells.Count <= column)
			{
				cells.Add(new CellReference(ColumnForKey(cells.Count)));
			}
			CellReference reference = cells[column];
			// The owning column is looked up again on every call, because columns may have been
			// reordered or replaced since the reference was created.
			GridColumnBase owner = ColumnForKey(column);
			if (owner != null)
				reference.Column = owner;
			int lines = Math.Max(1, lineCount);
			while (reference.Items.Count < lines)
			{
				GridCellBase cell = NewCell(reference.Items.Count);
				if (cell == null)
					break;
				InitializeCell(cell, reference.Column);
				reference.Items.Add(cell);
			}
			return reference;
		}

		/// <summary>
		/// 新しいセルに列の型・種類・既定値を写す
		/// </summary>
		private static void InitializeCell(GridCellBase cell, GridColumnBase column)
		{
			// Without an owning column, the cell is left as the factory made it. Otherwise the
			// column's kind, editability and alignment are copied to it. For IColumnData columns
			// the data type is copied too, and the default value is set when it is not null.
			if (column == null)
				return;
			cell.Column = column;
			cell.Kind = column.CellKind;
			cell.Enabled = column.IsEditable;
			cell.Format = column.Alignment;
			IColumnData data = column as IColumnData;
			if (data != null)
			{
				cell.DataType = data.DataType;
				if (data.DefaultValue != null)
					cell.SetInitialValue(data.DefaultValue);
			}
		}

		/// <summary>
		/// 指定位置の行。表示用の行がまだなければCreateRowで作る。
		/// </summary>
		internal GridRowBase GetRowAt(int index)
		{
			// An out-of-range index returns null. A null slot is filled by CreateRow and marked
			// IsPlaceholder so that RefreshRows can later discard it. Index is reassigned on every
			// call so it always matches the slot, even after removals.
			if (index < 0 || index >= rows.Count)
				return null;
			GridRowBase row = rows[index];
			if (row == null)
			{
				row = CreateRow();
				if (row == null)
					return null;
				row.IsPlaceholder = true;
				rows[index] = row;
			}
			row.Index = index;
			return row;
		}

		internal GridRowBase GetRow(int index)
		{
			return GetRowAt(index);
		}

		/// <summary>
		/// 指定した行・列・行内の位置のセル
		/// </summary>
		internal GridCellBase GetCell(int row, int column, int line)
		{
			if (column < 0 || column >= columns.Count)
				return null;
			GridColumnBase col = columns[column];
			CellReference reference = GetCellReference(row, KeyOf(col));
			if (reference == null)
				return null;
			if (reference.IsSingleCell || line < 0)
				return reference.MainCell;
			return reference.GetCell(Math.Min(line, reference.CellCount - 1));
		}

		/// <summary>
		/// 行を取り除く（位置を詰め、選択を直す）
		/// </summary>
		internal bool RemoveRowAt(int index)
		{
			// The row leaves the selection before it is removed. ResetAllRow then renumbers the
			// rows that follow, and currentRow is pulled back to the new last row, or to -1 when
			// no rows remain.
			if (index < 0 || index >= rows.Count)
				return false;
			GridRowBase row = rows[index];
			if (row != null)
				selectedRows.Remove(row);
			rows.RemoveAt(index);
			ResetAllRow();
			if (currentRow >= rows.Count)
				currentRow = rows.Count - 1;
			NotifyDataChanged();
			RePaint();
			return true;
		}

		/// <summary>
		/// 行の位置を振り直し、なくなった行を選択から外す
		/// </summary>
		internal void ResetAllRow()
		{
			// Renumbers Index for every created row, removes selected rows whose slot is gone,
			// then sorts the remaining selection by the new indexes so _SelectedRows stays in
			// top-to-bottom order.
			for (int i = 0; i < rows.Count; i++)
			{
				if (rows[i] != null)
					rows[i].Index = i;
			}
			selectedRows.RemoveAll(r => !rows.Contains(r));
			selectedRows.Sort((a, b) => a.Index.CompareTo(b.Index));
		}

		/// <summary>
		/// すべての行を取り除く
		/// </summary>
		internal void ClearRows()
		{
			ClearRows(false);
		}

		/// <summary>
		/// すべての行を取り除く（silentなら再描画しない）
		/// </summary>
		internal void ClearRows(bool silent)
		{
			// Any edit is cancelled, not committed, because its row is discarded. firstRow returns
			// to the top.
			CancelEdit();
			rows.Clear();
			selectedRows.Clear();
			currentRow = -1;
			firstRow = 0;
			// The hook lets derived classes reload their own state. The base version only
			// renumbers the rows and tidies the selection.
			OnRowsReloaded();
			if (!silent)
				RePaint();
		}

		/// <summary>
		/// 表示用の行を捨てて、データから作り直す
		/// </summary>
		internal void RefreshRows()
		{
			// Only placeholder rows made by GetRowAt are dropped and deselected; rows placed
			// directly in the list stay. The emptied slots are null again, so the next GetRowAt or
			// paint calls CreateRow for them afresh.
			for (int i = 0; i < rows.Count; i++)
			{
				if (rows[i] != null && rows[i].IsPlaceholder)
				{
					selectedRows.Remove(rows[i]);
					rows[i] = null;
				}
			}
			OnRowsReloaded();
			RePaint();
		}

		protected virtual void OnRowsReloaded()
		{
			ResetAllRow();
		}

		/// <summary>
		/// Record hooks. The base treats the row object itself as the record; a derived class that
		/// returns another object must make IsRecordSelected(object) understand it.
		/// </summary>
		protected virtual object GetRecordAt(int index)
		{
			return GetRowAt(index);
		}

		protected virtual object GetNextRecord(int index)
		{
			// Returns null past the last row. With 4 rows, index 3 gives null.
			return index + 1 < rows.Count ? GetRecordAt(index + 1) : null;
		}

		protected virtual object GetPreviousRecord(int index)
		{
			// Returns null for index 0 and for any index more than one past the end of the list.
			return index > 0 && index - 1 < rows.Count ? GetRecordAt(index - 1) : null;
		}

		protected virtual bool IsRecordSelected(object item)
		{
			GridRowBase row = item as GridRowBase;
			return row != null && row.IsSelected;
		}

		/// <summary>
		/// 指定位置の行が選択されているか
		/// </summary>
		internal bool IsRecordSelected(int index)
		{
			// Reads the slot directly, so an uncreated (null) row counts as not selected and no
			// row gets created.
			GridRowBase row = index >= 0 && index < rows.Count ? rows[index] : null;
			return row != null && row.IsSelected;
		}

		#endregion

		#region 表示の設定

		/// <summary>グリッドの使われ方</summary>
		internal GridKind ViewKind { get; set; } = GridKind.Normal;

		/// <summary>現在行全体を強調するか</summary>
		internal bool FullRowSelect { get; set; }

		/// <summary>列ヘッダを表示するか</summary>
		internal bool ColumnHeaderVisible { get; set; } = true;

		/// <summary>行ヘッダを表示するか</summary>
		internal bool RowHeaderVisible { get; set; } = true;

		/// <summary>行ヘッダに行番号を表示するか</summary>
		internal bool ShowRowNumbers { get; set; }

		/// <summary>罫線を表示するか</summary>
		internal bool ShowGridLines { get; set; } = true;

		/// <summary>セルを編集できるか</summary>
		internal bool EditEnabled { get; set; } = true;

		/// <summary>読み取り専用か</summary>
		internal bool ReadOnly
		{
			get { return readOnly; }
			set { readOnly = value; }
		}

		/// <summary>編集モード（読み取り専用の反対）</summary>
		internal bool EditMode
		{
			get { return !readOnly; }
			set { readOnly = !value; }
		}

		/// <summary>値の編集を許すか</summary>
		internal bool AllowEditing
		{
			// The getter needs both EditEnabled and a writable grid, but the setter changes only
			// EditEnabled. Setting true therefore does not clear ReadOnly.
			get { return EditEnabled && !readOnly; }
			set { EditEnabled = value; }
		}

		/// <summary>新しい行の追加を許すか</summary>
		internal bool EnableNewRecord { get; set; } = true;

		/// <summary>境界のドラッグで列幅を変えられるか</summary>
		internal bool AllowColumnResize { get; set; } = true;

		/// <summary>境界のドラッグで行の高さを変えられるか</summary>
		internal bool AllowRowResize { get; set; }

		/// <summary>見出しのクリックで並べ替えるか</summary>
		internal bool AllowColumnSort { get; set; }

		/// <summary>行ヘッダのクリックで行を選択できるか</summary>
		internal bool AllowRowSelect { get; set; } = true;

		/// <summary>Ctrl+Cでセルをコピーできるか</summary>
		internal bool CopyEnabled { get; set; } = true;

		/// <summary>Ctrl+Vでセルに貼り付けられるか</summary>
		internal bool PasteEnabled { get; set; } = true;

		/// <summary>行ヘッダのツールチップを出さないか</summary>
		internal bool HideRowHeaderTooltip { get; set; }

		/// <summary>列見出しの文字をツールチップで示すか</summary>
		internal bool ColumnHeaderHelp { get; set; }

		/// <summary>行ヘッダのクリックで現在行を移すか</summary>
		internal bool RowHeaderRowChange { get; set; } = true;

		/// <summary>文字の左右の余白</summary>
		internal int LinePitch { get; set; } = 4;

		/// <summary>最小の行の高さ</summary>
		internal int MinimumRowHeight { get; set; } = 12;

		/// <summary>最小の列幅</summary>
		internal int MinimumColumnWidth { get; set; } = 24;

		public virtual bool ReorderEnabled
		{
			get { return allowRowReorder; }
			set { allowRowReorder = value; }
		}

		public virtual bool IsTreeMode
		{
			// The base grid is never in tree mode. Derived grids can override this.
			get { return false; }
		}

		/// <summary>
		/// 行の高さ（0なら文字の大きさから決める）
		/// </summary>
		internal int RowHeight
		{
			get { return rowHeight; }
			set
			{
				rowHeight = value;
				RePaint();
			}
		}

		/// <summary>
		/// 列見出しの1行の高さ（0なら文字の大きさから決める）
		/// </summary>
		internal int Row_Height
		{
			get { return headerRowHeight; }
			set
			{
				headerRowHeight = value;
				RePaint();
			}
		}

		/// <summary>
		/// 既定の行の高さ
		/// </summary>
		internal int DefaultRowHeight
		{
			// Example: RowHeight 0 with a font height of 15 gives 23. RowHeight 20, which meets
			// the minimum of 12, is used as it is. RowHeight 10 is below the minimum and also
			// falls back to 23.
			get { return rowHeight >= MinimumRowHeight ? rowHeight : CellFont.Height + 8; }
		}

		/// <summary>
		/// セル内の行ごとの高さ
		/// </summary>
		internal int[] RowHeights
		{
			get { return rowHeights; }
			set
			{
				rowHeights = value;
				RePaint();
			}
		}

		/// <summary>
		/// 1つの行に並ぶセルの行数
		/// </summary>
		internal int LineCount
		{
			get { return lineCount; }
			set
			{
				// Clamped to at least 1. Existing cell references gain their extra cells lazily,
				// the next time GetCellReference is called for them.
				lineCount = Math.Max(1, value);
				RePaint();
			}
		}

		/// <summary>
		/// 列見出しの行数
		/// </summary>
		internal int HeaderLineCount
		{
			get { return headerLineCount; }
			set
			{
				headerLineCount = Math.Max(1, value);
				layoutDone = false;
				RePaint();
			}
		}

		/// <summary>
		/// 列見出しの枠の数
		/// </summary>
		internal int HeaderSlotCount
		{
			// Same value as the clamped headerLineCount. HeaderHeight multiplies it by the height
			// of one header line.
			get { return Math.Max(1, headerLineCount); }
		}

		/// <summary>
		/// 行ヘッダの幅
		/// </summary>
		internal float RowHeaderWidth
		{
			get { return rowHeaderWidth; }
			set
			{
				// Negative widths become 0. The layout is marked stale because every column starts
				// after the row header.
				rowHeaderWidth = Math.Max(0f, value);
				layoutDone = false;
				RePaint();
			}
		}

		/// <summary>
		/// 行の背景色（行の位置で順に使う）
		/// </summary>
		internal Color[] RowColors
		{
			get { return rowColors; }
			set
			{
				rowColors = value;
				RePaint();
			}
		}

		/// <summary>
		/// 色番号の色
		/// </summary>
		internal Color[] ColorPalette
		{
			get { return colorPalette; }
			set
			{
				// Assigning null restores the default seventeen-color table.
				colorPalette = value ?? CreateDefaultPalette();
				RePaint();
			}
		}

		/// <summary>
		/// シートの色（Win32形式の整数）を色番号に当てる。0番はエラー表示の赤のまま。
		/// </summary>
		internal void ApplySheetColors(int[] sheetColors)
		{
			// The palette has one more entry than sheetColors, so sheet color i becomes color
			// number i + 1. For example, three sheet colors give numbers 1 to 3, while 0 stays
			// red.
			Color[] palette = new Color[sheetColors.Length + 1];
			palette[0] = Color.Red;
			for (int i = 0; i < sheetColors.Length; i++)
			{
				palette[i + 1] = Project.IntToColor(sheetColors[i]);
			}
			ColorPalette = palette;
		}

		/// <summary>
		/// 塗りつぶし用のブラシ
		/// </summary>
		internal SolidBrush FillBrush
		{
			// Exposes the shared brush. Painting code keeps changing its Color, so anyone using it
			// must set Color first.
			get { return fillBrush; }
		}

		/// <summary>
		/// 既定の文字色
		/// </summary>
		internal Color DefaultTextColor
		{
			get { return ForeColor; }
			set { ForeColor = value; }
		}

		/// <summary>
		/// セルの文字のフォント
		/// </summary>
		internal Font CellFont
		{
			get { return cellFont ?? Font; }
		}

		/// <summary>
		/// フォントの大きさ（ポイント）
		/// </summary>
		internal float FontSizePoint
		{
			get { return CellFont.SizeInPoints; }
			set
			{
				// Non-positive sizes are ignored, and so are changes under 0.01 pt, so that an
				// unchanged size does not rebuild the fonts.
				if (value <= 0f || Math.Abs(value - CellFont.SizeInPoints) < 0.01f)
					return;
				ApplyFont(new Font(CellFont.FontFamily, value, CellFont.Style, GraphicsUnit.Point));
			}
		}

		/// <summary>
		/// グリッドのフォントを変える
		/// </summary>
		internal void ApplyFont(Font font)
		{
			if (font == null)
				return;
			// Sets both the control font and cellFont, rebuilds the bold variant, and gives both
			// editors the same font so in-place editing matches the painted text. The layout is
			// marked stale because the header height, row height and row-number width all depend
			// on the font.
			Font = font;
			cellFont = font;
			if (boldFont != null)
				boldFont.Dispose();
			boldFont = new Font(font, FontStyle.Bold);
			textEditor.Font = font;
			comboEditor.Font = font;
			layoutDone = false;
			RePaint();
		}

		/// <summary>
		/// 空白部分の色を変える
		/// </summary>
		internal void SetPanelColor(Color color)
		{
			BackColor = color;
			RePaint();
		}

		/// <summary>
		/// 空白部分の色をRGBで変える
		/// </summary>
		internal void SetBackgroundColor(int red, int green, int blue)
		{
			SetPanelColor(Color.FromArgb(red, green, blue));
		}

		/// <summary>
		/// セルの右クリックメニュー（編集中のコントロールにも付ける）
		/// </summary>
		internal void SetCellMenu(ContextMenuStrip menu)
		{
			cellMenu = menu;
			textEditor.ContextMenuStrip = menu;
		}

		/// <summary>
		/// 背景色に対して読みやすい文字色（暗い背景ならlight、明るい背景ならdark）
		/// </summary>
		internal static Color GetContrastColor(Color back, Color light, Color dark)
		{
			// Weighted brightness using the common 0.299/0.587/0.114 luma weights; a result below
			// 128 counts as dark. A mostly transparent background (alpha under 128) always gets
			// the dark color. Example: pure blue (0,0,255) scores 29.07, so the light color is
			// returned.
			double brightness = back.R * 0.299 + back.G * 0.587 + back.B * 0.114;
			if (back.A < 128)
				return dark;
			return brightness < 128 ? light : dark;
		}

		internal Color ContrastColor(Color back, Color light, Color dark)
		{
			return GetContrastColor(back, light, dark);
		}

		/// <summary>
		/// 色番号の色（範囲外ならEmpty）
		/// </summary>
		private Color PaletteColor(int number)
		{
			// Empty tells callers to keep the color they already had. Negative numbers, a null
			// palette and numbers past the end of the palette all give Empty.
			if (number < 0 || colorPalette == null || number >= colorPalette.Length)
				return Color.Empty;
			return colorPalette[number];
		}

		#endregion

		#region 配置

		private int HeaderLineHeight
		{
			// Uses the explicit Row_Height when it is positive; otherwise the font height plus 6.
			get { return headerRowHeight > 0 ? headerRowHeight : CellFont.Height + 6; }
		}

		private int HeaderHeight
		{
			// Header line height times the number of header slots, or 0 when the column header is
			// hidden, so all row and hit-test positions shift up.
			get { return ColumnHeaderVisible ? HeaderLineHeight * HeaderSlotCount : 0; }
		}

		private int RowHeaderPixels
		{
			// When row numbers are shown, the width grows to fit the widest number plus padding on
			// both sides. The width is measured from the row count, and from "1" when there are no
			// rows. Example: 1234 rows measure the text "1234".
			get
			{
				if (!RowHeaderVisible)
					return 0;
				int width = (int)rowHeaderWidth;
				if (ShowRowNumbers)
				{
					int numberWidth = TextRenderer.MeasureText(Math.Max(1, rows.Count).ToString(), CellFont).Width + LinePitch * 2;
					width = Math.Max(width, numberWidth);
				}
				return width;
			}
		}

		private Rectangle DataArea
		{
			get
			{
				// The client area minus whichever scroll bars are visible, never negative. Showing
				// a scroll bar therefore shrinks the area used for layout and visible-row counts.
				int right = ClientSize.Width - (vScrollBar.Visible ? vScrollBar.Width : 0);
				int bottom = ClientSize.Height - (hScrollBar.Visible ? hScrollBar.Height : 0);
				return new Rectangle(0, 0, Math.Max(0, right), Math.Max(0, bottom));
			}
		}

		/// <summary>
		/// セル内の1行の高さ
		/// </summary>
		private int LineHeight(int line)
		{
			// Uses the per-line height when RowHeights has a positive entry for that line;
			// otherwise DefaultRowHeight.
			if (rowHeights != null && line < rowHeights.Length && rowHeights[line] > 0)
				return rowHeights[line];
			return DefaultRowHeight;
		}

		/// <summary>
		/// 1行分の高さ（セル内の行の合計）
		/// </summary>
		private int RowTotalHeight
		{
			get
			{
				// Sum over LineCount sub-lines. Example: LineCount 2, RowHeights {30} and a
				// default of 23 give 53.
				int height = 0;
				for (int i = 0; i < Math.Max(1, lineCount); i++)
				{
					height += LineHeight(i);
				}
				return height;
			}
		}

		/// <summary>
		/// 画面上の列の配置
		/// </summary>
		internal List<ColumnLayout> ColumnLayouts
		{
			get
			{
				if (!layoutDone)
					ComputeLayout();
				return columnLayouts;
			}
		}

		/// <summary>
		/// 列の配置を計算し直す（固定列のあとにスクロール位置からの列を並べる）
		/// </summary>
		private void ComputeLayout()
		{
			// Lays out from the right edge of the row header: frozen columns always, then
			// scrollable columns from frozen + scrollColumn until x reaches the right edge of the
			// data area. The last column added may cross that edge and be clipped when drawn. The
			// column map and Index values are refreshed first.
			RebuildColumnMap();
			columnLayouts.Clear();
			Rectangle area = DataArea;
			int x = RowHeaderPixels;
			int height = HeaderHeight;
			int frozen = Math.Min(frozenColumns, columns.Count);
			for (int i = 0; i < frozen; i++)
			{
				x = AddLayout(i, x, height);
			}
			// Clamps scrollColumn so at least one scrollable column stays reachable. For example,
			// 10 columns with 2 frozen allow scrollColumn 0 to 7.
			if (scrollColumn > Math.Max(0, columns.Count - frozen - 1))
				scrollColumn = Math.Max(0, columns.Count - frozen - 1);
			for (int i = frozen + scrollColumn; i < columns.Count && x < area.Right; i++)
			{
				x = AddLayout(i, x, height);
			}
			layoutDone = true;
			// The scroll bars are recalculated after every layout. Their visibility changes
			// DataArea, which the next layout then uses.
			UpdateScrollBars();
		}

		/// <summary>
		/// Null columns, and IColumnData columns with Visible false, get no entry and take no
		/// width. Layout positions and column indexes can therefore differ; ColumnIndex keeps the
		/// list position. Negative widths count as 0.
		/// </summary>
		private int AddLayout(int index, int x, int height)
		{
			GridColumnBase column = columns[index];
			if (column == null)
				return x;
			IColumnData data = column as IColumnData;
			if (data != null && !data.Visible)
				return x;
			int width = Math.Max(0, column.Width);
			ColumnLayout layout = new ColumnLayout();
			layout.Column = column;
			layout.ColumnIndex = index;
			layout.Bounds = new Rectangle(x, 0, width, height);
			columnLayouts.Add(layout);
			return x + width;
		}

		/// <summary>
		/// 列の位置から配置を探す（見えていなければnull）
		/// </summary>
		internal ColumnLayout FindColumnLayout(int column)
		{
			// Searches by list position, so a hidden or scrolled-off column gives null.
			foreach (ColumnLayout layout in ColumnLayouts)
			{
				if (layout.ColumnIndex == column)
					return layout;
			}
			return null;
		}

		/// <summary>
		/// 画面上の順番で配置を返す（範囲外ならnull）
		/// </summary>
		internal ColumnLayout ColumnLayoutAt(int index)
		{
			List<ColumnLayout> layouts = ColumnLayouts;
			if (index < 0 || index >= layouts.Count)
				return null;
			return layouts[index];
		}

		/// <summary>
		/// 現在列の配置
		/// </summary>
		internal ColumnLayout CurrentColumnLayout()
		{
			return FindColumnLayout(currentColumn);
		}

		/// <summary>
		/// スクロールする最初の列の、配置での順番（固定列の数）
		/// </summary>
		internal int FirstScrollColumn
		{
			get
			{
				// Counts the leading layout entries whose column is frozen. When some frozen
				// columns are hidden, the count is smaller than frozenColumns.
				int count = 0;
				foreach (ColumnLayout layout in ColumnLayouts)
				{
					if (layout.ColumnIndex >= frozenColumns)
						break;
					count++;
				}
				return count;
			}
		}

		/// <summary>
		/// 見えている列の数
		/// </summary>
		internal int VisibleColumnCount
		{
			get { return ColumnLayouts.Count; }
		}

		/// <summary>
		/// 固定列のあとで最初に見えている列の位置
		/// </summary>
		internal int FirstDisplayedColumn
		{
			get { return frozenColumns + scrollColumn; }
		}

		/// <summary>
		/// 固定列を除いて何列スクロールしているか
		/// </summary>
		internal int ScrollColumn
		{
			get { return scrollColumn; }
			set
			{
				int max = Math.Max(0, columns.Count - frozenColumns - 1);
				scrollColumn = Math.Max(0, Math.Min(value, max));
				layoutDone = false;
				RePaint();
			}
		}

		/// <summary>
		/// 指定した列が最初に見えるようにスクロールする
		/// </summary>
		internal void ScrollToColumn(int column)
		{
			// Frozen columns are always laid out, so they never need scrolling.
			if (column < frozenColumns)
				return;
			ScrollColumn = column - frozenColumns;
		}

		/// <summary>
		/// 左端に固定する列の数
		/// </summary>
		internal void SetFrozenColumns(int count)
		{
			frozenColumns = Math.Max(0, count);
			layoutDone = false;
			RePaint();
		}

		/// <summary>
		/// 列が見えるようにスクロールし、配置での順番を返す（描画中はスクロールしない）
		/// </summary>
		internal int EnsureColumnVisible(int column)
		{
			// Returns the column's position in the layout list, or -1. A column that is already
			// laid out counts as visible if it ends inside the data area, or if it is the first
			// scrollable entry, even when it is wider than the area.
			if (column < 0 || column >= columns.Count)
				return -1;
			List<ColumnLayout> layouts = ColumnLayouts;
			Rectangle area = DataArea;
			for (int i = 0; i < layouts.Count; i++)
			{
				if (layouts[i].ColumnIndex == column && (layouts[i].Bounds.Right <= area.Right || i == FirstScrollColumn))
					return i;
			}
			// While painting, and for frozen columns, a column that is not already visible returns
			// -1 without scrolling.
			if (painting || column < frozenColumns)
				return -1;
			// A column left of the scroll position becomes the first scrolled column.
			if (column < frozenColumns + scrollColumn)
			{
				ScrollColumn = column - frozenColumns;
			}
			else
			{
				// 右端に入るまでスクロール位置を進める
				int fixedWidth = RowHeaderPixels;
				for (int i = 0; i < frozenColumns && i < columns.Count; i++)
					fixedWidth += columns[i].Width;
				int width = 0;
				int first = column;
				while (first >= frozenColumns && width + columns[first].Width <= area.Width - fixedWidth)
				{
					width += columns[first].Width;
					first--;
				}
				ScrollColumn = Math.Min(column, first + 1) - frozenColumns;
			}
			// ComputeLayout is called directly because the ScrollColumn setter only marks the
			// layout stale, and the fresh layout is needed for the search below.
			ComputeLayout();
			for (int i = 0; i < columnLayouts.Count; i++)
			{
				if (columnLayouts[i].ColumnIndex == column)
					return i;
			}
			return -1;
		}

		/// <summary>
		/// 行が見えるようにスクロールする
		/// </summary>
		internal void EnsureRowVisible(int row)
		{
			// Moves firstRow by the least amount: up to the row if it is above the view, or far
			// enough that the row becomes the last fully visible one. Example: 10 visible rows,
			// firstRow 0 and row 15 give firstRow 6.
			if (row < 0 || row >= rows.Count)
				return;
			int visible = VisibleRowCount;
			if (row < firstRow)
				firstRow = row;
			else if (row >= firstRow + visible)
				firstRow = Math.Max(0, row - visible + 1);
			RePaint();
		}

		/// <summary>
		/// 全体が見える行の数
		/// </summary>
		private int VisibleRowCount
		{
			get
			{
				// Counts only whole rows, and never fewer than 1, even when the area is smaller
				// than one row.
				int height = DataArea.Height - HeaderHeight;
				return Math.Max(1, height / Math.Max(1, RowTotalHeight));
			}
		}

		/// <summary>
		/// 現在のセルが見えるようにスクロールする
		/// </summary>
		internal void ScrollToSelection()
		{
			// Both calls return at once for -1, so with no current cell nothing scrolls.
			EnsureRowVisible(currentRow);
			EnsureColumnVisible(currentColumn);
			RePaint();
		}

		/// <summary>
		/// 配置を計算し直して現在のセルを見せる
		/// </summary>
		internal void ApplySelection()
		{
			layoutDone = false;
			ScrollToSelection();
		}

		/// <summary>
		/// 見出しの配置を計算し直す
		/// </summary>
		internal void RebuildHeaders()
		{
			layoutDone = false;
			ComputeLayout();
		}

		/// <summary>
		/// 見出しを描き直す
		/// </summary>
		internal void RefreshColumnHeaders()
		{
			if (updateCount > 0)
				return;
			// Invalidates only the header strip, not the rows.
			Invalidate(new Rectangle(0, 0, ClientSize.Width, HeaderHeight));
		}

		private void UpdateScrollBars()
		{
			// The vertical bar counts rows. Maximum is the last row and LargeChange one page, so
			// the thumb can reach Maximum - LargeChange + 1, the largest allowed firstRow.
			// Example: 50 rows with 20 visible give Maximum 49, LargeChange 20, and firstRow up to
			// 30.
			int visibleRows = VisibleRowCount;
			bool needV = rows.Count > visibleRows;
			if (vScrollBar.Visible != needV)
				vScrollBar.Visible = needV;
			if (needV)
			{
				vScrollBar.Minimum = 0;
				vScrollBar.Maximum = Math.Max(0, rows.Count - 1);
				vScrollBar.LargeChange = Math.Max(1, visibleRows);
				vScrollBar.SmallChange = 1;
				int max = Math.Max(0, rows.Count - visibleRows);
				if (firstRow > max)
					firstRow = max;
				vScrollBar.Value = Math.Min(firstRow, vScrollBar.Maximum);
			}
			else
			{
				// All rows fit, so the view returns to the top.
				firstRow = 0;
			}
			// The horizontal bar counts columns, not pixels. It is shown only when more than one
			// column can scroll and the widths of all columns exceed the data area, and each step
			// moves one column.
			int scrollable = columns.Count - frozenColumns;
			int total = RowHeaderPixels;
			foreach (GridColumnBase column in columns)
			{
				if (column != null)
					total += column.Width;
			}
			bool needH = scrollable > 1 && total > DataArea.Width;
			if (hScrollBar.Visible != needH)
				hScrollBar.Visible = needH;
			if (needH)
			{
				hScrollBar.Minimum = 0;
				hScrollBar.Maximum = Math.Max(0, scrollable - 1);
				hScrollBar.LargeChange = 1;
				hScrollBar.SmallChange = 1;
				hScrollBar.Value = Math.Min(scrollColumn, hScrollBar.Maximum);
			}
		}

		private void VScrollBar_Scroll(object sender, ScrollEventArgs e)
		{
			CommitPendingEdit();
			// The thumb value is used as firstRow directly, since the bar counts rows.
			firstRow = e.NewValue;
			RePaint();
		}

		private void HScrollBar_Scroll(object sender, ScrollEventArgs e)
		{
			CommitPendingEdit();
			ScrollColumn = e.NewValue;
		}

		protected override void OnMouseWheel(MouseEventArgs e)
		{
			base.OnMouseWheel(e);
			CommitPendingEdit();
			// Only the sign of Delta is used, so each event moves by the system scroll-lines
			// setting. Example: with 3 lines, wheeling up at firstRow 2 gives -1, which is clamped
			// to 0.
			int lines = Math.Max(1, SystemInformation.MouseWheelScrollLines);
			int max = Math.Max(0, rows.Count - VisibleRowCount);
			firstRow = Math.Max(0, Math.Min(max, firstRow - Math.Sign(e.Delta) * lines));
			OnHideTooltips();
			RePaint();
		}

		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);
			// ResizeRedraw already invalidates the control. This only marks the layout stale,
			// because the visible columns depend on the width.
			layoutDone = false;
		}

		protected override void OnHandleCreated(EventArgs e)
		{
			base.OnHandleCreated(e);
			// Builds the header layout and scrolls to the current cell once the window handle
			// exists.
			PerformInitialLayout();
		}

		internal virtual void PerformInitialLayout()
		{
			RebuildHeaders();
			ScrollToSelection();
		}

		internal virtual void UpdateTargets()
		{
			RebuildHeaders();
		}

		internal virtual void OnContextRefreshed()
		{
			layoutDone = false;
			RePaint();
		}

		public virtual void OnRefreshContent()
		{
			RePaint();
		}

		/// <summary>
		/// 表示を描き直す
		/// </summary>
		internal void RePaint()
		{
			// Skipped during batched updates and during OnPaint. EndUpdate repaints once, when the
			// outermost update ends.
			if (updateCount > 0 || painting)
				return;
			Invalidate();
		}

		/// <summary>
		/// 配置を計算し直して描き直す
		/// </summary>
		internal void RefreshView()
		{
			layoutDone = false;
			RePaint();
		}

		/// <summary>
		/// まとめて更新する間、描画を止める
		/// </summary>
		internal void BeginUpdate()
		{
			updateCount++;
		}

		internal void EndUpdate()
		{
			// Extra EndUpdate calls are ignored. When the count reaches zero, the layout is marked
			// stale and the grid repaints once.
			if (updateCount > 0)
				updateCount--;
			if (updateCount == 0)
				RefreshView();
		}

		#endregion

		#region 測定

		/// <summary>
		/// 文字列の幅（余白込み）
		/// </summary>
		internal int MeasureText(string text, Font font)
		{
			// Null text measures as empty, and a null font falls back to CellFont. LinePitch
			// padding is added on both sides.
			return TextRenderer.MeasureText(text ?? "", font ?? CellFont).Width + LinePitch * 2;
		}

		/// <summary>
		/// 見出しと作られている行のセルが収まる列幅
		/// </summary>
		internal int MeasureColumnWidth(int index)
		{
			// Starts from the header text width and MinimumColumnWidth, then widens for every
			// created cell in rows from the top up to firstRow plus the larger of the visible
			// count and 100. Uncreated rows and rows without the key are skipped, and bold cells
			// are measured with boldFont.
			if (index < 0 || index >= columns.Count)
				return MinimumColumnWidth;
			GridColumnBase column = columns[index];
			int width = Math.Max(MinimumColumnWidth, MeasureText(column.Text, CellFont));
			int key = KeyOf(column);
			int count = Math.Min(rows.Count, firstRow + Math.Max(VisibleRowCount, 100));
			for (int r = 0; r < count; r++)
			{
				GridRowBase row = rows[r];
				if (row == null || row.Cells.Count <= key)
					continue;
				CellReference reference = row.Cells[key];
				foreach (GridCellBase cell in reference.Items)
				{
					Font font = cell.IsBold ? boldFont : CellFont;
					width = Math.Max(width, MeasureText(cell.Text, font));
				}
			}
			return width;
		}

		#endregion

		#region 選択

		internal virtual int SelectedRowIndex
		{
			get { return currentRow; }
			set
			{
				// Out-of-range values become -1. Setting the current value does nothing, so
				// OnRowIndexChanged, which scrolls the row into view in the base class, runs only
				// on a real change.
				if (value < -1 || value >= rows.Count)
					value = -1;
				if (currentRow == value)
					return;
				currentRow = value;
				OnRowIndexChanged(value);
				RePaint();
			}
		}

		internal virtual int SelectedColumnIndex
		{
			get { return currentColumn; }
			set
			{
				// Unlike the row setter, there is no check for an unchanged value, so every
				// assignment repaints.
				if (value < -1 || value >= columns.Count)
					value = -1;
				currentColumn = value;
				RefreshColumnHeaders();
				RePaint();
			}
		}

		/// <summary>
		/// 現在行
		/// </summary>
		internal int CurPosRow
		{
			get { return SelectedRowIndex; }
			set { SelectedRowIndex = value; }
		}

		/// <summary>
		/// 現在列
		/// </summary>
		internal int CurPosCol
		{
			get { return SelectedColumnIndex; }
			set { SelectedColumnIndex = value; }
		}

		/// <summary>
		/// 現在列（CurrentCellIndexとして）
		/// </summary>
		internal int CurrentCellIndex
		{
			get { return SelectedColumnIndex; }
			set { SelectedColumnIndex = value; }
		}

		/// <summary>
		/// 現在のセル内の行
		/// </summary>
		internal int CurrentSubRow { get; set; }

		/// <summary>
		/// 現在列
		/// </summary>
		internal GridColumnBase CurrentColumn
		{
			get { return currentColumn >= 0 && currentColumn < columns.Count ? columns[currentColumn] : null; }
			// A column not in the list gives IndexOf -1, which clears the current column.
			set { SelectedColumnIndex = value == null ? -1 : columns.IndexOf(value); }
		}

		internal GridColumnBase CurColumn
		{
			get { return CurrentColumn; }
		}

		protected virtual void OnRowIndexChanged(int index)
		{
			EnsureRowVisible(index);
		}

		/// <summary>
		/// 選択を変えずに現在行を移す
		/// </summary>
		internal void SetCurrentRow(int index)
		{
			// Unlike SelectedRowIndex, out-of-range values are ignored rather than mapped to -1,
			// and OnRowIndexChanged is not called.
			if (index < -1 || index >= rows.Count)
				return;
			currentRow = index;
			EnsureRowVisible(index);
			RePaint();
		}

		/// <summary>
		/// 列を現在列にする（派生クラスの選択処理は通さない）
		/// </summary>
		internal void SelectColumn(int column)
		{
			if (column < -1 || column >= columns.Count)
				return;
			currentColumn = column;
			RePaint();
		}

		/// <summary>
		/// 現在列を左右に移す
		/// </summary>
		internal void MoveCurrentColumn(int offset)
		{
			if (columns.Count == 0)
				return;
			// Does nothing if the pending edit cannot be committed. The new column is clamped to
			// the ends, so offset -1 at column 0 stays at 0.
			if (!CommitPendingEdit())
				return;
			int column = SelectedColumnIndex + offset;
			column = Math.Max(0, Math.Min(columns.Count - 1, column));
			SelectedColumnIndex = column;
			EnsureColumnVisible(column);
		}

		/// <summary>
		/// 行の選択をすべて解き、現在行をなくす
		/// </summary>
		internal void ClearSelection()
		{
			// Clears the flags directly instead of calling OnRecordSelectionChanged, so overrides
			// of that hook are not called here.
			foreach (GridRowBase row in selectedRows)
			{
				row.IsSelected = false;
			}
			selectedRows.Clear();
			currentRow = -1;
			RePaint();
		}

		protected virtual void OnRecordSelectionChanged(GridRowBase row, bool selected)
		{
			// Keeps each row's IsSelected flag and selectedRows in step. Adding re-sorts the list
			// by Index. Adding a row that is already present, or removing one that is absent,
			// changes only the flag.
			if (row == null)
				return;
			row.IsSelected = selected;
			if (selected)
			{
				if (!selectedRows.Contains(row))
				{
					selectedRows.Add(row);
					selectedRows.Sort((a, b) => a.Index.CompareTo(b.Index));
				}
			}
			else
			{
				selectedRows.Remove(row);
			}
			RePaint();
		}

		/// <summary>
		/// 現在行の選択を反転する
		/// </summary>
		internal void ToggleSelection()
		{
			GridRowBase row = GetRow(SelectedRowIndex);
			if (row != null)
				OnRecordSelectionChanged(row, !row.IsSelected);
		}

		/// <summary>
		/// 選択中の行を解除し、指定した行だけを選択する
		/// </summary>
		private void SelectSingleRow(int index)
		{
			// Iterates over a copy because OnRecordSelectionChanged removes rows from selectedRows
			// during the loop.
			foreach (GridRowBase selected in selectedRows.ToArray())
			{
				if (selected.Index != index)
					OnRecordSelectionChanged(selected, false);
			}
			GridRowBase row = GetRow(index);
			if (row != null && !row.IsSelected)
				OnRecordSelectionChanged(row, true);
		}

		/// <summary>
		/// 現在行から指定行までを選択する
		/// </summary>
		private void SelectRowRange(int from, int to)
		{
			// With no current row (from is -1), only the target row is selected. The range is
			// inclusive in either direction, so 7 to 4 selects rows 4 to 7, and rows that are
			// already selected are left alone.
			if (from < 0)
				from = to;
			int start = Math.Min(from, to);
			int end = Math.Max(from, to);
			for (int i = start; i <= end; i++)
			{
				if (!IsRecordSelected(GetRecordAt(i)))
					OnRecordSelectionChanged(GetRow(i), true);
			}
		}

		/// <summary>
		/// 現在のセルの情報を作る
		/// </summary>
		private CellContext CreateCellContext(int rowIndex, int columnIndex, int line)
		{
			// The reference is found by the column's key. A single-cell reference forces Line to
			// -1; otherwise the line is clamped to the existing cells, so -1 becomes 0. Bounds
			// stay empty when the cell is not on screen.
			GridRowBase row = GetRow(rowIndex);
			if (row == null || columnIndex < 0 || columnIndex >= columns.Count)
				return null;
			GridColumnBase column = columns[columnIndex];
			CellReference reference = GetCellReference(row, KeyOf(column));
			if (reference == null)
				return null;
			GridCellBase cell;
			if (reference.IsSingleCell)
			{
				cell = reference.MainCell;
				line = -1;
			}
			else
			{
				line = Math.Max(0, Math.Min(line, reference.CellCount - 1));
				cell = reference.GetCell(line);
			}
			CellContext args = new CellContext();
			args.RowIndex = rowIndex;
			args.ColumnIndex = columnIndex;
			args.Line = line;
			args.Row = row;
			args.Column = column;
			args.Cell = cell;
			args.CellKind = cell != null ? cell.CellKind : column.CellKind;
			args.Bounds = GetCellBounds(rowIndex, columnIndex, line);
			return args;
		}

		/// <summary>
		/// セルの画面上の位置（見えていなければEmpty）
		/// </summary>
		private Rectangle GetCellBounds(int rowIndex, int columnIndex, int line)
		{
			ColumnLayout layout = FindColumnLayout(columnIndex);
			if (layout == null || rowIndex < firstRow)
				return Rectangle.Empty;
			int total = RowTotalHeight;
			int y = HeaderHeight + (rowIndex - firstRow) * total;
			if (line < 0)
				return new Rectangle(layout.Bounds.X, y, layout.Bounds.Width, total);
			for (int i = 0; i < line; i++)
				y += LineHeight(i);
			return new Rectangle(layout.Bounds.X, y, layout.Bounds.Width, LineHeight(line));
		}

		#endregion

		#region 当たり判定

		/// <summary>
		/// クライアント座標の点がどこにあるか
		/// </summary>
		private GridSelection HitTest(Point point, out int rowIndex, out int columnIndex, out int line)
		{
			rowIndex = -1;
			columnIndex = -1;
			line = -1;
			int header = HeaderHeight;
			int rowHeader = RowHeaderPixels;
			ColumnLayout layout = null;
			foreach (ColumnLayout item in ColumnLayouts)
			{
				if (item.Bounds.Left <= point.X && point.X < item.Bounds.Right)
				{
					layout = item;
					break;
				}
			}
			if (layout != null)
				columnIndex = layout.ColumnIndex;
			if (point.Y < header)
			{
				line = point.Y / Math.Max(1, HeaderLineHeight);
				if (point.X < rowHeader)
					return GridSelection.Corner;
				return layout != null ? GridSelection.Column : GridSelection.Title;
			}
			int total = Math.Max(1, RowTotalHeight);
			int offset = point.Y - header;
			int index = firstRow + offset / total;
			// Below the last row, rowIndex stays -1 but columnIndex may already be set.
			if (index >= rows.Count)
				return GridSelection.Background;
			rowIndex = index;
			int inner = offset % total;
			line = 0;
			for (int i = 0; i < Math.Max(1, lineCount); i++)
			{
				int height = LineHeight(i);
				if (inner < height)
				{
					line = i;
					break;
				}
				inner -= height;
			}
			// In the row header, Row is returned even though no column layout matched.
			if (point.X < rowHeader)
				return GridSelection.Row;
			return layout != null ? GridSelection.Cell : GridSelection.Background;
		}

		/// <summary>
		/// 画面座標の点にあるセル（なければnull）
		/// </summary>
		internal CellContext HitTestCell(int screenX, int screenY)
		{
			// Takes screen coordinates and converts them to client coordinates. Only a hit on a
			// data cell gives a context.
			Point point = PointToClient(new Point(screenX, screenY));
			int rowIndex, columnIndex, line;
			if (HitTest(point, out rowIndex, out columnIndex, out line) != GridSelection.Cell)
				return null;
			return CreateCellContext(rowIndex, columnIndex, line);
		}

		/// <summary>
		/// 列の右境界の近くなら、その列の位置
		/// </summary>
		private int ColumnBorderAt(Point point)
		{
			// Only in the header strip, within 3 pixels either side of a column's right edge. The
			// first matching layout wins.
			if (point.Y >= HeaderHeight)
				return -1;
			foreach (ColumnLayout layout in ColumnLayouts)
			{
				if (Math.Abs(point.X - layout.Bounds.Right) <= 3)
					return layout.ColumnIndex;
			}
			return -1;
		}

		/// <summary>
		/// 行ヘッダで行の下境界の近くなら、その行の位置
		/// </summary>
		private int RowBorderAt(Point point)
		{
			// Only in the row header below the column header, within the last 3 pixels of a row's
			// total height.
			if (point.X >= RowHeaderPixels || point.Y < HeaderHeight)
				return -1;
			int total = Math.Max(1, RowTotalHeight);
			int offset = point.Y - HeaderHeight;
			int inner = offset % total;
			int index = firstRow + offset / total;
			if (total - inner <= 3 && index < rows.Count)
				return index;
			return -1;
		}

		#endregion

		#region 描画

		protected override void OnPaint(PaintEventArgs e)
		{
			// painting stays set for the whole pass, so RePaint and EnsureColumnVisible calls made
			// while drawing neither invalidate nor scroll. The finally block clears it even if
			// drawing throws.
			painting = true;
			try
			{
				Graphics graphics = e.Graphics;
				graphics.Clear(BackColor);
				// The layout is recomputed on every paint regardless of layoutDone, so the picture
				// always matches the current sizes and scroll position.
				ComputeLayout();
				PaintRows(graphics);
				if (ColumnHeaderVisible)
				{
					PaintHeaders(graphics);
					PaintCorner(graphics);
				}
			}
			finally
			{
				painting = false;
			}
			base.OnPaint(e);
		}

		private void PaintCorner(Graphics graphics)
		{
			int width = RowHeaderPixels;
			if (width == 0)
				return;
			Rectangle bounds = new Rectangle(0, 0, width, HeaderHeight);
			graphics.FillRectangle(SystemBrushes.Control, bounds);
			ControlPaint.DrawBorder3D(graphics, bounds, Border3DStyle.Etched);
		}

		protected virtual void PaintHeaders(Graphics graphics)
		{
			// Because painting is set, this only finds the current column in the layout and never
			// scrolls. A result of -1 leaves no header highlighted.
			int selected = EnsureColumnVisible(currentColumn);
			List<ColumnLayout> layouts = ColumnLayouts;
			for (int i = 0; i < layouts.Count; i++)
			{
				ColumnLayout layout = layouts[i];
				if (layout.Bounds.Width == 0)
					continue;
				DrawColumnHeader(graphics, layout.Bounds, layout.Column, i == selected);
			}
		}

		/// <summary>
		/// 列見出しを1つ描く
		/// </summary>
		internal void DrawColumnHeader(Graphics graphics, Rectangle bounds, GridColumnBase column, bool selected)
		{
			if (bounds.Width <= 0 || bounds.Height <= 0)
				return;
			// The background is ControlDark when selected, otherwise the column's BackColor,
			// otherwise Control. Text uses the column ForeColor or a contrast color. Key columns
			// are bold, and columns that are not user-editable show grey text.
			Color back = selected ? SystemColors.ControlDark : (column != null && !column.BackColor.IsEmpty ? column.BackColor : SystemColors.Control);
			fillBrush.Color = back;
			graphics.FillRectangle(fillBrush, bounds);
			ControlPaint.DrawBorder3D(graphics, bounds, Border3DStyle.Etched);
			if (column == null)
				return;
			Color fore = !column.ForeColor.IsEmpty ? column.ForeColor : GetContrastColor(back, Color.White, SystemColors.ControlText);
			Font font = column.IsKey ? boldFont : CellFont;
			Rectangle textBounds = Rectangle.Inflate(bounds, -LinePitch, 0);
			if (column.SortIndicator != SortMark.None)
			{
				// 右端に並べ替えの向きを三角で示す
				int size = Math.Min(8, bounds.Height / 3);
				int cx = bounds.Right - LinePitch - size;
				int cy = bounds.Top + bounds.Height / 2;
				Point[] triangle = column.SortIndicator == SortMark.Ascending
					? new Point[] { new Point(cx, cy + size / 2), new Point(cx + size, cy + size / 2), new Point(cx + size / 2, cy - size / 2) }
					: new Point[] { new Point(cx, cy - size / 2), new Point(cx + size, cy - size / 2), new Point(cx + size / 2, cy + size / 2) };
				fillBrush.Color = fore;
				graphics.FillPolygon(fillBrush, triangle);
				textBounds.Width -= size + LinePitch;
			}
			TextFormatFlags flags = TextFormatFlags.VerticalCenter | TextFormatFlags.HorizontalCenter | TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix;
			TextRenderer.DrawText(graphics, column.Text, font, textBounds, column.IsUserEditable ? fore : SystemColors.GrayText, flags);
		}

		private void PaintRows(Graphics graphics)
		{
			// Draws from firstRow until past the bottom of the data area, so the last row may be
			// clipped. PaintRecord runs before GetRow so a derived class can refresh the row
			// first.
			Rectangle area = DataArea;
			int total = RowTotalHeight;
			int y = HeaderHeight;
			int rowHeader = RowHeaderPixels;
			for (int r = firstRow; r < rows.Count && y < area.Bottom; r++)
			{
				PaintRecord(r);
				GridRowBase row = GetRow(r);
				RowPaintArgs rowArgs = new RowPaintArgs();
				rowArgs.Row = row;
				rowArgs.RowIndex = r;
				rowArgs.Bounds = new Rectangle(0, y, area.Width, total);
				bool selected = row != null && row.IsSelected;
				Color rowBack = RowBackColor(row, r);
				foreach (ColumnLayout layout in ColumnLayouts)
				{
					if (layout.Bounds.Width == 0)
						continue;
					PaintCellReference(graphics, rowArgs, layout, y, rowBack, selected);
				}
				// The row header is drawn after the row's cells, at the left edge and spanning the
				// row's full height.
				if (rowHeader > 0)
					PaintRowHeader(graphics, row, r, new Rectangle(0, y, rowHeader, total));
				y += total;
			}
		}

		private Color RowBackColor(GridRowBase row, int index)
		{
			// Priority: the row's own color, then rowColors cycled by index (two colors make
			// alternate stripes, so index 5 gets colors[1]), then the system window color.
			if (row != null && !row.BackColor.IsEmpty)
				return row.BackColor;
			if (rowColors != null && rowColors.Length > 0)
				return rowColors[index % rowColors.Length];
			return SystemColors.Window;
		}

		private void PaintRowHeader(Graphics graphics, GridRowBase row, int index, Rectangle bounds)
		{
			// The current row gets the darker fill. A non-empty, non-transparent status color
			// draws a 5 px stripe. The text is, in order of preference: a tree open/close mark, a
			// 1-based row number, or an arrow on the current row.
			bool current = index == currentRow;
			graphics.FillRectangle(current ? SystemBrushes.ControlDark : SystemBrushes.Control, bounds);
			ControlPaint.DrawBorder3D(graphics, bounds, Border3DStyle.Etched);
			if (row != null && row.StatusColor != Color.Transparent && !row.StatusColor.IsEmpty)
			{
				fillBrush.Color = row.StatusColor;
				graphics.FillRectangle(fillBrush, bounds.X + 2, bounds.Y + 2, 5, bounds.Height - 4);
			}
			if (row != null && row.TreeState != null && row.TreeState.Children != null && row.TreeState.Children.Count > 0)
			{
				// 子を持つ行は開閉の印を描く
				string mark = row.TreeState.IsExpanded ? "－" : "＋";
				TextRenderer.DrawText(graphics, mark, CellFont, bounds, SystemColors.ControlText, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
			}
			else if (ShowRowNumbers)
			{
				TextRenderer.DrawText(graphics, (index + 1).ToString(), CellFont, bounds, SystemColors.ControlText, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
			}
			else if (current)
			{
				TextRenderer.DrawText(graphics, "▶", CellFont, bounds, SystemColors.ControlText, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
			}
		}

		private void PaintCellReference(Graphics graphics, RowPaintArgs rowArgs, ColumnLayout layout, int y, Color rowBack, bool selected)
		{
			GridRowBase row = rowArgs.Row;
			if (row == null)
				return;
			// Calling GetCellReference while painting can create cells for newly visible rows and
			// columns. A single-cell reference fills the full row height; otherwise the sub-line
			// cells are stacked using LineHeight.
			CellReference reference = GetCellReference(row, KeyOf(layout.Column));
			if (reference == null || reference.CellCount == 0)
				return;
			if (reference.IsSingleCell)
			{
				PaintCell(graphics, rowArgs, layout, reference.MainCell, new Rectangle(layout.Bounds.X, y, layout.Bounds.Width, rowArgs.Bounds.Height), -1, rowBack, selected);
				return;
			}
			int top = y;
			for (int line = 0; line < reference.CellCount; line++)
			{
				int height = LineHeight(line);
				PaintCell(graphics, rowArgs, layout, reference.GetCell(line), new Rectangle(layout.Bounds.X, top, layout.Bounds.Width, height), line, rowBack, selected);
				top += height;
			}
		}

		private void PaintCell(Graphics graphics, RowPaintArgs rowArgs, ColumnLayout layout, GridCellBase cell, Rectangle bounds, int line, Color rowBack, bool selected)
		{
			if (cell == null)
				return;
			// Background priority: row color, column BackColor, palette color from
			// BackColorNumber, LightYellow when highlighted, then a 30% blend toward Highlight for
			// selected rows or for the current row under FullRowSelect.
			bool current = rowArgs.RowIndex == currentRow && layout.ColumnIndex == currentColumn && (line < 0 || line == CurrentSubRow);
			bool currentRowCell = rowArgs.RowIndex == currentRow && FullRowSelect;
			Color back = rowBack;
			if (!layout.Column.BackColor.IsEmpty)
				back = layout.Column.BackColor;
			Color palette = PaletteColor(cell.BackColorNumber);
			if (!palette.IsEmpty)
				back = palette;
			if (cell.IsHighlighted)
				back = Color.LightYellow;
			if (selected || currentRowCell)
				back = Blend(back, SystemColors.Highlight, 0.3);
			fillBrush.Color = back;
			graphics.FillRectangle(fillBrush, bounds);

			CellContext cellArgs = new CellContext();
			cellArgs.Bounds = bounds;
			cellArgs.RowIndex = rowArgs.RowIndex;
			cellArgs.ColumnIndex = layout.ColumnIndex;
			cellArgs.Line = line;
			cellArgs.Row = rowArgs.Row;
			cellArgs.Column = layout.Column;
			cellArgs.Cell = cell;
			cellArgs.CellKind = cell.CellKind;

			// Text color priority: palette TextColorNumber, column ForeColor, then a contrast
			// color against the final background. A disabled cell or row forces GrayText over all
			// of these.
			Color fore = PaletteColor(cell.TextColorNumber);
			if (fore.IsEmpty)
				fore = !layout.Column.ForeColor.IsEmpty ? layout.Column.ForeColor : GetContrastColor(back, Color.White, DefaultTextColor);
			if (!cell.Enabled || (rowArgs.Row != null && !rowArgs.Row.Enabled))
				fore = SystemColors.GrayText;
			Rectangle inner = Rectangle.Inflate(bounds, -LinePitch, 0);
			switch (cell.CellKind)
			{
				case ContextLayout.ControlKind.Check:
					{
						bool check;
						Model.TryCastBoolean(cell.Value, out check);
						// The check box is centred in the cell, at most 14 px, and drawn inactive
						// when the cell cannot be edited.
						int size = Math.Min(14, bounds.Height - 4);
						Rectangle box = new Rectangle(bounds.X + (bounds.Width - size) / 2, bounds.Y + (bounds.Height - size) / 2, size, size);
						ControlPaint.DrawCheckBox(graphics, box, (check ? ButtonState.Checked : ButtonState.Normal) | ButtonState.Flat | (cell.CanEdit ? 0 : ButtonState.Inactive));
						break;
					}
				case ContextLayout.ControlKind.Button:
					{
						Rectangle button = Rectangle.Inflate(bounds, -2, -2);
						ControlPaint.DrawButton(graphics, button, ButtonState.Normal);
						TextRenderer.DrawText(graphics, cell.Text, CellFont, button, SystemColors.ControlText, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix);
						break;
					}
				default:
					{
						TextFormatFlags flags = TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix;
						// Multi-line text wraps from the top; every other kind is drawn as one
						// line, centred vertically. Alignment adds right or centre placement.
						flags |= cell.CellKind == ContextLayout.ControlKind.MultiLineText ? TextFormatFlags.WordBreak : TextFormatFlags.VerticalCenter | TextFormatFlags.SingleLine;
						ContextLayout.TextAlignment alignment = cell.Alignment;
						if (alignment == ContextLayout.TextAlignment.Right)
							flags |= TextFormatFlags.Right;
						else if (alignment == ContextLayout.TextAlignment.Center)
							flags |= TextFormatFlags.HorizontalCenter;
						TextRenderer.DrawText(graphics, cell.Text, cell.IsBold ? boldFont : CellFont, inner, fore, flags);
						break;
					}
			}
			if (rowArgs.Row != null && rowArgs.Row.Overlay != null)
				rowArgs.Row.Overlay.Paint(graphics, rowArgs, cellArgs, line < 0 ? 0 : line, fore);
			if (ShowGridLines)
			{
				graphics.DrawLine(SystemPens.ControlLight, bounds.Right - 1, bounds.Top, bounds.Right - 1, bounds.Bottom - 1);
				graphics.DrawLine(SystemPens.ControlLight, bounds.Left, bounds.Bottom - 1, bounds.Right - 1, bounds.Bottom - 1);
			}
			// Because && binds tighter, this reads (current && Focused) || (current &&
			// !FullRowSelect). The frame is drawn when the grid has focus, or always when
			// FullRowSelect is off.
			if (current && Focused || current && !FullRowSelect)
			{
				Rectangle focus = new Rectangle(bounds.X, bounds.Y, bounds.Width - 1, bounds.Height - 1);
				using (Pen pen = new Pen(SystemColors.Highlight, 2f))
				{
					graphics.DrawRectangle(pen, focus);
				}
			}
		}

		private static Color Blend(Color color, Color tint, double ratio)
		{
			// Mixes each channel linearly and drops alpha, so the result is opaque. Example: white
			// blended 0.3 toward (0,120,215) gives (178,214,243).
			return Color.FromArgb(
				(int)(color.R * (1 - ratio) + tint.R * ratio),
				(int)(color.G * (1 - ratio) + tint.G * ratio),
				(int)(color.B * (1 - ratio) + tint.B * ratio));
		}

		/// <summary>
		/// 行を描く前に呼ばれ、行の内容を最新にする
		/// </summary>
		protected virtual void PaintRecord(int index)
		{
			// The base version only makes sure the row exists, creating a placeholder through
			// GetRowAt if needed.
			GetRow(index);
		}

		#endregion
	}
}
