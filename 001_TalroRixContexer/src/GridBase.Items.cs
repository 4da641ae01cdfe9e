/*
 * Defines the grid's model as nested types: columns, rows and cells, plus the enums, delegate and
 * small argument classes used by hit testing, painting and editing. A row owns a list of
 * CellReference objects, one per column position, and each reference holds one GridCellBase per
 * line of a multi-line cell, the first being the main cell. Cells convert incoming values to their
 * DataType in TryApplyValue and derive their display text from the value unless Text was set.
 * Several properties are second names for another property or field: HeaderText, Kind, Enabled on
 * columns, Alignment on columns, and Cell.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace TalroRix.Contexer
{
	internal abstract partial class GridBase
	{
		/// <summary>
		/// グリッド上の領域の種類
		/// </summary>
		public enum GridSelection
		{
			/// <summary>行より下、列より右の空白部分</summary>
			Background,
			/// <summary>セル</summary>
			Cell,
			/// <summary>列ヘッダ</summary>
			Column,
			/// <summary>列ヘッダと行ヘッダの交わる左上の角</summary>
			Corner,
			/// <summary>行ヘッダ</summary>
			Row,
			/// <summary>列ヘッダの右側の見出し部分</summary>
			Title,
		}

		/// <summary>
		/// グリッドの使われ方
		/// </summary>
		public enum GridKind
		{
			/// <summary>通常の表</summary>
			Normal,
			/// <summary>選択用のポップアップ（クリックで選択を通知する）</summary>
			Popup,
		}

		/// <summary>
		/// セルに関するイベントのハンドラ
		/// </summary>
		public delegate void CellEventHandler(GridBase sender, GridColumnBase column, GridRowBase row, GridCellBase cell);

		/// <summary>
		/// データを持つ列が公開する情報（セルの作成と編集に用いる）
		/// </summary>
		public interface IColumnData
		{
			Model.DataTypes DataType { get; }
			object DefaultValue { get; }
			/// <summary>
			/// GetOptions uses a column's Options only when the cell has neither its own editor
			/// items nor a ComboSource.
			/// </summary>
			object[] Options { get; }
			/// <summary>
			/// When true, CanEdit refuses every cell of the column.
			/// </summary>
			bool IsReadOnly { get; }
			bool Visible { get; }
		}

		/// <summary>
		/// 列・行・セルに共通の項目
		/// </summary>
		public abstract class GridItemBase
		{
			private ContextLayout.TextAlignment format = ContextLayout.TextAlignment.Left;

			/// <summary>
			/// 文字の配置
			/// </summary>
			public ContextLayout.TextAlignment Format
			{
				get { return format; }
				set { format = value; }
			}
		}

		/// <summary>
		/// グリッドの列
		/// </summary>
		public abstract class GridColumnBase : GridItemBase
		{
			private string text;
			/// <summary>
			/// A new column is 80 pixels wide, a text box, editable and mergeable.
			/// </summary>
			private int width = 80;
			private ContextLayout.ControlKind cellKind = ContextLayout.ControlKind.TextBox;
			private bool isEditable = true;
			private bool isKey;
			private bool allowMerge = true;
			private Color backColor = Color.Empty;

			/// <summary>
			/// 列の位置
			/// </summary>
			public int Index { get; set; }

			internal virtual string Text
			{
				get { return text; }
				set { text = value; }
			}

			/// <summary>
			/// 見出しの文字列
			/// </summary>
			internal string HeaderText
			{
				// HeaderText goes through the virtual Text, so an override of Text also changes
				// the header.
				get { return Text; }
				set { Text = value; }
			}

			internal virtual int Width
			{
				get { return width; }
				set { width = value; }
			}

			/// <summary>
			/// 行のセル参照を引く位置
			/// </summary>
			public virtual int FieldPosition
			{
				// Defaults to Index; subclasses can map a column to a different position in the
				// row's cells.
				get { return Index; }
			}

			internal virtual ContextLayout.ControlKind CellKind
			{
				get { return cellKind; }
				set { cellKind = value; }
			}

			/// <summary>
			/// セルの種類
			/// </summary>
			internal ContextLayout.ControlKind Kind
			{
				get { return CellKind; }
				set { CellKind = value; }
			}

			internal virtual bool IsEditable
			{
				get { return isEditable; }
				set { isEditable = value; }
			}

			/// <summary>
			/// 編集できる列か
			/// </summary>
			internal bool Enabled
			{
				get { return IsEditable; }
				set { IsEditable = value; }
			}

			internal virtual ContextLayout.TextAlignment Alignment
			{
				// Reads and writes the inherited Format, so both names share one value.
				get { return Format; }
				set { Format = value; }
			}

			public virtual bool IsKey
			{
				get { return isKey; }
				set { isKey = value; }
			}

			internal virtual bool IsExtend
			{
				get { return false; }
			}

			public virtual bool AllowMerge
			{
				get { return allowMerge; }
				set { allowMerge = value; }
			}

			internal virtual GridColumnBase GetSubColumn(int index)
			{
				// A plain column has a single sub-column, itself at index 0, and any other index
				// gives null.
				return index == 0 ? this : null;
			}

			public virtual int SubColumnCount
			{
				get { return 1; }
			}

			internal virtual Color BackColor
			{
				get { return backColor; }
				set { backColor = value; }
			}

			/// <summary>
			/// 見出しの文字色（Emptyなら既定色）
			/// </summary>
			internal Color ForeColor { get; set; } = Color.Empty;

			/// <summary>
			/// 見出しに描く並べ替えの印
			/// </summary>
			internal SortMark SortIndicator { get; set; } = SortMark.None;

			/// <summary>
			/// 利用者が値を編集できる列か（見出しの表示に用いる）
			/// </summary>
			internal bool IsUserEditable { get; set; } = true;

			/// <summary>
			/// この列のセルを編集する専用コントロール
			/// </summary>
			internal Control EditorControl { get; set; }

			/// <summary>
			/// 選択肢にない文字の入力を許すか
			/// </summary>
			internal bool AllowTextInput { get; set; }

			/// <summary>
			/// 自動幅調整で幅を変えない列か
			/// </summary>
			internal bool IsFixedWidth { get; set; }
		}

		/// <summary>
		/// グリッドの行
		/// </summary>
		public abstract class GridRowBase : GridItemBase
		{
			private readonly List<CellReference> cells = new List<CellReference>();

			protected GridRowBase(GridBase grid)
			{
				// Runs before any subclass constructor body, so InitializeRowCells sees the row
				// before subclass fields are set; grid must not be null.
				grid.InitializeRowCells(this);
			}

			/// <summary>
			/// 行の位置
			/// </summary>
			public int Index { get; set; }

			/// <summary>
			/// 列ごとのセル参照（列の位置の順）
			/// </summary>
			public List<CellReference> Cells
			{
				// The list object never changes; callers alter its contents, as the column swap
				// does.
				get { return cells; }
			}

			/// <summary>
			/// 行に結び付けたオブジェクト
			/// </summary>
			public object Tag { get; set; }

			/// <summary>
			/// 行の背景色（Emptyなら既定色）
			/// </summary>
			public Color BackColor { get; set; } = Color.Empty;

			/// <summary>
			/// 行を編集できるか
			/// </summary>
			public bool Enabled { get; set; } = true;

			/// <summary>
			/// ツリー表示の開閉状態
			/// </summary>
			internal TreeNodeState TreeState { get; set; }

			/// <summary>
			/// 行が選択されているか
			/// </summary>
			internal bool IsSelected { get; set; }

			/// <summary>
			/// 行が表示しているデータ
			/// </summary>
			internal object DataItem { get; set; }

			/// <summary>
			/// セルの上に重ねて描くもの
			/// </summary>
			internal CellOverlay Overlay { get; set; }

			/// <summary>
			/// 行ヘッダに示す状態の色
			/// </summary>
			internal Color StatusColor { get; set; } = Color.Transparent;

			/// <summary>
			/// 行ヘッダのツールチップに示す状態の説明
			/// </summary>
			internal string StatusMessage { get; set; }

			/// <summary>
			/// 追加されたまま、まだ確定していない行か
			/// </summary>
			internal bool IsPending { get; set; }

			/// <summary>
			/// グリッドが表示のために作った行か（再読込で作り直される）
			/// </summary>
			internal bool IsPlaceholder { get; set; }
		}

		/// <summary>
		/// グリッドのセル
		/// </summary>
		public abstract class GridCellBase : GridItemBase
		{
			protected int cellRowIndex;
			protected ContextLayout.ControlKind cellKind = ContextLayout.ControlKind.TextBox;
			protected object cellValue;
			/// <summary>
			/// String is the default type, and it is the only type for which TryApplyValue keeps
			/// empty text as text.
			/// </summary>
			private Model.DataTypes dataType = Model.DataTypes.String;
			private bool isEditable = true;
			private bool isHighlighted;
			private string text;

			protected GridCellBase(int index)
			{
				cellRowIndex = index;
			}

			internal virtual Model.DataTypes DataType
			{
				get { return dataType; }
				set { dataType = value; }
			}

			internal virtual bool IsEditable
			{
				get { return isEditable; }
				set { isEditable = value; }
			}

			internal virtual ContextLayout.TextAlignment Alignment
			{
				// A cell with a column follows the column's alignment and ignores its own Format.
				get { return Column != null ? Column.Alignment : Format; }
			}

			public virtual bool CanEdit
			{
				get
				{
					// Editing needs both the cell's IsEditable and Enabled and, for IColumnData
					// columns, a column that is not read-only. The column's own IsEditable is not
					// consulted.
					if (!IsEditable || !Enabled)
						return false;
					IColumnData data = Column as IColumnData;
					return data == null || !data.IsReadOnly;
				}
			}

			internal virtual bool IsHighlighted
			{
				get { return isHighlighted; }
				set { isHighlighted = value; }
			}

			/// <summary>
			/// 値を表示用の文字列にする
			/// </summary>
			protected virtual string FormatValue(object value)
			{
				// A true boolean shows as a check mark and false as empty text; other values go
				// through Model.CastString.
				if (value is bool)
					return (bool)value ? "✓" : "";
				return Model.CastString(value);
			}

			/// <summary>
			/// 値をデータ型に合わせて変換して設定する（変化がなければfalse）
			/// </summary>
			internal virtual bool TryApplyValue(object value)
			{
				object converted;
				// null always clears the value, and empty text clears it too unless the cell holds
				// strings. Example: "" in a String cell stays "", but in any other type it becomes
				// null.
				if (value == null || (value is string && (string)value == "" && DataType != Model.DataTypes.String))
					converted = null;
				else if (!Model.TryCastObject(DataType, value, out converted))
					return false;
				// Model.IsEqual stops a converted value that matches the current one from counting
				// as a change, as when the same text is entered again.
				if (Model.IsEqual(converted, cellValue))
					return false;
				Value = converted;
				return true;
			}

			/// <summary>
			/// 編集用テキストボックスをこのセル向けに整える
			/// </summary>
			internal virtual void ConfigureEditor(TextBox editor)
			{
				// Numeric types disable IME input, and right-aligned cells get right-aligned
				// editing text.
				editor.ImeMode = Model.IsNumericType(DataType) ? ImeMode.Disable : ImeMode.Inherit;
				editor.TextAlign = Alignment == ContextLayout.TextAlignment.Right ? HorizontalAlignment.Right : HorizontalAlignment.Left;
			}

			/// <summary>
			/// 編集を始めるときの文字列
			/// </summary>
			internal virtual string GetEditText()
			{
				// Uses the raw value rather than Text, so a display override or the check mark
				// never appears in the editor.
				return Model.CastString(cellValue);
			}

			internal virtual string Text
			{
				get { return text != null ? text : FormatValue(cellValue); }
				// 設定した文字列は値の表示より優先される（nullで値の表示に戻る）
				set { text = value; }
			}

			/// <summary>
			/// セルの種類
			/// </summary>
			internal ContextLayout.ControlKind CellKind
			{
				get { return cellKind; }
				set { cellKind = value; }
			}

			internal ContextLayout.ControlKind Kind
			{
				// Shares the cellKind field with CellKind.
				get { return cellKind; }
				set { cellKind = value; }
			}

			/// <summary>
			/// セルが属する列
			/// </summary>
			internal GridColumnBase Column { get; set; }

			/// <summary>
			/// セルを編集できるか
			/// </summary>
			internal bool Enabled { get; set; } = true;

			/// <summary>
			/// セルの値
			/// </summary>
			public object Value
			{
				get { return cellValue; }
				// Setting Value keeps any Text override; SetInitialValue changes the value and
				// clears the override.
				set { cellValue = value; }
			}

			/// <summary>
			/// 値を初期値として設定する（表示文字列の上書きは解く）
			/// </summary>
			internal void SetInitialValue(object value)
			{
				cellValue = value;
				text = null;
			}

			/// <summary>
			/// 背景色の番号（-1なら既定色）
			/// </summary>
			internal int BackColorNumber { get; set; } = -1;

			/// <summary>
			/// 文字色の番号（-1なら既定色）
			/// </summary>
			internal int TextColorNumber { get; set; } = -1;

			/// <summary>
			/// 太字で表示するか
			/// </summary>
			internal bool IsBold { get; set; }

			/// <summary>
			/// 選択肢の一覧
			/// </summary>
			internal ComboItemList ComboSource { get; set; }

			/// <summary>
			/// このセルだけの選択肢エディタ（nullなら列の選択肢）
			/// </summary>
			internal ComboCellEditor Editor { get; set; }
		}

		/// <summary>
		/// セル単位の選択肢
		/// </summary>
		public class ComboCellEditor
		{
			/// <summary>
			/// 選択肢
			/// </summary>
			public string[] Items { get; set; }
		}

		/// <summary>
		/// 行と列の交わる位置にあるセル（複数行のセルでは行ごとに1つ）
		/// </summary>
		public class CellReference
		{
			private readonly List<GridCellBase> cells = new List<GridCellBase>();

			internal CellReference(GridColumnBase column)
			{
				Column = column;
			}

			/// <summary>
			/// 対応する列
			/// </summary>
			public GridColumnBase Column { get; internal set; }

			/// <summary>
			/// 1つのセルで行の高さ全体を使うか
			/// </summary>
			public bool IsSingleCell { get; set; } = true;

			/// <summary>
			/// セルの数
			/// </summary>
			public int CellCount
			{
				get { return cells.Count; }
			}

			/// <summary>
			/// 指定した行のセル
			/// </summary>
			public GridCellBase GetCell(int line)
			{
				// An out-of-range line gives null instead of throwing.
				if (line < 0 || line >= cells.Count)
					return null;
				return cells[line];
			}

			/// <summary>
			/// 先頭のセル
			/// </summary>
			public GridCellBase MainCell
			{
				// null when the reference holds no cells; sorting and copying treat that as an
				// empty value.
				get { return cells.Count == 0 ? null : cells[0]; }
			}

			/// <summary>
			/// 先頭のセル
			/// </summary>
			public GridCellBase Cell
			{
				get { return MainCell; }
			}

			internal List<GridCellBase> Items
			{
				// Exposes the same list as the reference's cells, so grid code can add or replace
				// cells.
				get { return cells; }
			}
		}

		/// <summary>
		/// 描画・ヒットテスト中のセルの位置と内容
		/// </summary>
		public class CellContext
		{
			public int X { get; set; }
			public int Y { get; set; }
			public int Width { get; set; }
			public int Height { get; set; }

			public Rectangle Bounds
			{
				// Bounds is not stored: each read builds a new Rectangle from X, Y, Width and
				// Height, and each assignment sets all four.
				get { return new Rectangle(X, Y, Width, Height); }
				set
				{
					X = value.X;
					Y = value.Y;
					Width = value.Width;
					Height = value.Height;
				}
			}

			public int RowIndex { get; set; }
			public int ColumnIndex { get; set; }
			public int Line { get; set; }
			public GridRowBase Row { get; set; }
			public GridColumnBase Column { get; set; }
			public GridCellBase Cell { get; set; }
			public Control Editor { get; set; }
			public ContextLayout.ControlKind CellKind { get; set; }
		}

		/// <summary>
		/// 行の描画に渡す情報
		/// </summary>
		public class RowPaintArgs
		{
			public GridRowBase Row { get; set; }
			public int RowIndex { get; set; }
			public Rectangle Bounds { get; set; }
		}

		/// <summary>
		/// セルの上に重ねて描く部品
		/// </summary>
		public abstract class CellOverlay
		{
			/// <summary>
			/// 指定した点が重ねた部品の上にあるか
			/// </summary>
			internal virtual bool HitTest(GridBase grid, RowPaintArgs rowArgs, CellContext cellArgs, int line, Point point)
			{
				// The base test requires the row to carry this same overlay and the point to lie
				// inside the cell's bounds.
				return rowArgs.Row != null && rowArgs.Row.Overlay == this && cellArgs.Bounds.Contains(point);
			}

			/// <summary>
			/// セルの上に描く（描いたらtrue）
			/// </summary>
			internal abstract bool Paint(Graphics graphics, RowPaintArgs rowArgs, CellContext cellArgs, int line, Color color);
		}

		/// <summary>
		/// 画面上の列の配置
		/// </summary>
		public class ColumnLayout
		{
			public Rectangle Bounds { get; set; }
			public GridColumnBase Column { get; set; }
			public int ColumnIndex { get; set; }
		}
	}
}
