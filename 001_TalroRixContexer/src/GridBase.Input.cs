/*
 * Drives the grid's user interaction: in-place cell editing with a shared text box and combo box,
 * appending and reordering rows, column sorting, and mouse and keyboard handling. editContext is
 * the shared editing state: it is non-null while an editor is shown for that cell, and
 * editOldValue holds the cell's value from before editing. Most actions that change the current
 * cell, the row order or the sort first call CommitPendingEdit and stop when it fails. A left
 * press on a border starts a column or row resize tracked in resizingColumn or resizingRow until
 * mouse up; other presses hit-test and act by area.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace TalroRix.Contexer
{
	internal abstract partial class GridBase
	{
		#region 編集

		/// <summary>
		/// 編集用コントロールを表示しているか
		/// </summary>
		internal bool IsEditing
		{
			get { return editContext != null; }
		}

		/// <summary>
		/// 編集用コントロールにフォーカスがあるか
		/// </summary>
		internal bool EditorHasFocus
		{
			get { return editContext != null && editContext.Editor != null && editContext.Editor.ContainsFocus; }
		}

		/// <summary>
		/// 現在のセルの編集を始める
		/// </summary>
		internal void BeginEdit()
		{
			// Does nothing while an editor is already open, so a second call cannot overwrite
			// editContext or editOldValue.
			if (IsEditing || !AllowEditing)
				return;
			CellContext args = CreateCellContext(currentRow, currentColumn, CurrentSubRow);
			// A null context, a context without a cell, a cell that CanEdit rejects, or a disabled
			// row all leave the grid without an editor.
			if (args == null || args.Cell == null || !args.Cell.CanEdit)
				return;
			if (args.Row != null && !args.Row.Enabled)
				return;
			// The column is scrolled into view before the bounds are measured, so the bounds are
			// on-screen ones; an empty rectangle abandons editing.
			EnsureColumnVisible(currentColumn);
			args.Bounds = GetCellBounds(args.RowIndex, args.ColumnIndex, args.Line);
			if (args.Bounds.IsEmpty)
				return;
			// 列専用の編集コントロールがあれば、それを編集中のコントロールとして登録しておく
			args.Editor = args.Column.EditorControl;
			// editContext is set before ShowCellEditor because the check-box branch compares
			// against it to clear it again.
			editOldValue = args.Cell.Value;
			editContext = args;
			// ShowCellEditor clears editContext for check boxes and shows nothing for Button and
			// Label cells; in those cases the grid is not left in editing mode.
			ShowCellEditor(args, args.Cell, true);
			// チェックボックスの反転など、コントロールを表示しなかったときは編集中にしない
			if (editContext == args && (args.Editor == null || !args.Editor.Visible))
				editContext = null;
		}

		/// <summary>
		/// セルの種類に合った編集用コントロールを表示する。チェックボックスはその場で反転する。
		/// </summary>
		protected virtual void ShowCellEditor(CellContext args, GridCellBase cell, bool focus)
		{
			// Check cells toggle at once and return without an editor, and Button and Label cells
			// return with nothing shown. Combo kinds fill comboEditor and every other kind uses
			// textEditor, and only those two reach the shared code below.
			switch (cell.CellKind)
			{
				case ContextLayout.ControlKind.Check:
					{
						// The toggle never leaves an editor open, so a context set by BeginEdit is
						// dropped first.
						if (editContext == args)
							editContext = null;
						bool check;
						Model.TryCastBoolean(cell.Value, out check);
						object old = cell.Value;
						// TryApplyValue returns false when the value cannot be converted or does
						// not change, so FinishCellChange runs only on a real change, which
						// CommitCellEdit may still revert.
						if (cell.TryApplyValue(!check))
							FinishCellChange(args, old);
						return;
					}
				case ContextLayout.ControlKind.Button:
				case ContextLayout.ControlKind.Label:
					return;
				case ContextLayout.ControlKind.Combo:
				case ContextLayout.ControlKind.ComboList:
					{
						comboEditor.Items.Clear();
						foreach (object item in GetOptions(cell, args.Column))
							comboEditor.Items.Add(item);
						// Combo cells always allow free text, while ComboList cells allow it only
						// when the column has AllowTextInput. For example, a ComboList cell whose
						// column has AllowTextInput false gets DropDownList and accepts only
						// listed items.
						bool free = cell.CellKind != ContextLayout.ControlKind.ComboList || args.Column.AllowTextInput;
						comboEditor.DropDownStyle = free ? ComboBoxStyle.DropDown : ComboBoxStyle.DropDownList;
						string text = cell.GetEditText();
						// In list style the text is matched to an item with IndexOf; no match
						// gives -1, which clears the selection.
						if (free)
							comboEditor.Text = text;
						else
							comboEditor.SelectedIndex = comboEditor.Items.IndexOf(text);
						args.Editor = comboEditor;
						break;
					}
				default:
					{
						textEditor.Multiline = cell.CellKind == ContextLayout.ControlKind.MultiLineText;
						textEditor.Text = cell.GetEditText();
						// ConfigureEditor runs after the text is set so the cell can adjust IME
						// and alignment; SelectAll makes typing replace the whole value.
						cell.ConfigureEditor(textEditor);
						textEditor.SelectAll();
						args.Editor = textEditor;
						break;
					}
			}
			// The editing state is also set here, so it matches whichever caller showed the
			// editor.
			editOldValue = cell.Value;
			editContext = args;
			Control editor = args.Editor;
			// Only one of the two shared editors is visible at a time. A column's own
			// EditorControl is not shown here, because both branches that reach this point replace
			// args.Editor.
			if (editor != comboEditor)
				comboEditor.Visible = false;
			if (editor != textEditor)
				textEditor.Visible = false;
			editor.Bounds = args.Bounds;
			editor.Visible = true;
			editor.BringToFront();
			if (focus)
				editor.Focus();
		}

		/// <summary>
		/// セルの選択肢（セルのエディタ、選択肢一覧、列の選択肢の順に探す）
		/// </summary>
		private IEnumerable GetOptions(GridCellBase cell, GridColumnBase column)
		{
			// The cell's own ComboCellEditor items come first, then its ComboSource items, then
			// the column's Options if the column implements IColumnData. An empty array keeps the
			// combo empty rather than passing null.
			if (cell.Editor != null && cell.Editor.Items != null)
				return cell.Editor.Items;
			if (cell.ComboSource != null && cell.ComboSource.Items != null)
				return cell.ComboSource.Items;
			IColumnData data = column as IColumnData;
			if (data != null && data.Options != null)
				return data.Options;
			return new object[0];
		}

		/// <summary>
		/// 編集用コントロールの内容をセルに移す
		/// </summary>
		protected virtual bool CommitEditor(CellContext args)
		{
			// Returns true whenever one of the shared editors was in use, even if TryApplyValue
			// rejected the value or found no change; FinishCellChange later compares the old and
			// new values.
			if (args.Editor == textEditor)
			{
				args.Cell.TryApplyValue(textEditor.Text);
				return true;
			}
			if (args.Editor == comboEditor)
			{
				// In list style the selected item is applied, and with nothing selected that is
				// null, which TryApplyValue turns into a null value.
				object value = comboEditor.DropDownStyle == ComboBoxStyle.DropDownList ? comboEditor.SelectedItem : comboEditor.Text;
				args.Cell.TryApplyValue(value);
				return true;
			}
			return false;
		}

		/// <summary>
		/// 編集中の内容で編集を終えてよいか（入力がセルの型に合うか）
		/// </summary>
		protected virtual bool CanCommitEdit()
		{
			// Only the text editor is validated; combo editors, other editors and a missing cell
			// always pass.
			if (editContext == null || editContext.Editor != textEditor || editContext.Cell == null)
				return true;
			string text = textEditor.Text;
			// Empty text passes because TryApplyValue turns it into null for non-string types, and
			// cells with a ComboSource skip the type check.
			if (text.Length == 0 || editContext.Cell.ComboSource != null)
				return true;
			object value;
			// The converted value is thrown away; only whether the text converts to the cell's
			// DataType decides.
			return Model.TryCastObject(editContext.Cell.DataType, text, out value);
		}

		/// <summary>
		/// 変更されたセルの値を確定する（falseなら元に戻す）
		/// </summary>
		protected virtual bool CommitCellEdit(CellContext args)
		{
			// By default a change is accepted only while the cell is still editable. An override
			// can veto it, and a false result makes FinishCellChange restore the old value.
			return args.Cell != null && args.Cell.CanEdit;
		}

		/// <summary>
		/// The default reaction to a confirmed cell change only redraws the column headers.
		/// </summary>
		protected virtual void OnCellValueChanged(int row, int column, int line)
		{
			RefreshColumnHeaders();
		}

		/// <summary>
		/// セルの値の変更を確定し、通知する
		/// </summary>
		private void FinishCellChange(CellContext args, object oldValue)
		{
			// An unchanged value raises no notification, so committing the same text again does
			// not set DataChanged.
			if (Model.IsEqual(oldValue, args.Cell.Value))
				return;
			if (!CommitCellEdit(args))
			{
				// The old value is written straight to Value, bypassing TryApplyValue, so it is
				// restored even if it would not convert.
				args.Cell.Value = oldValue;
				RePaint();
				return;
			}
			// The cell-specific notice comes before the general data change, and both paths end
			// with a repaint.
			OnCellValueChanged(args.RowIndex, args.ColumnIndex, args.Line);
			NotifyDataChanged();
			RePaint();
		}

		/// <summary>
		/// 編集中なら確定する（確定できなければfalse）
		/// </summary>
		internal bool CommitPendingEdit()
		{
			// Returns true when nothing is being edited, so callers can use it as a gate before
			// moving, sorting or selecting.
			if (editContext == null)
				return true;
			if (!CanCommitEdit())
			{
				// With invalid text the editor stays open and the caller abandons its action.
				System.Media.SystemSounds.Beep.Play();
				return false;
			}
			CellContext args = editContext;
			object oldValue = editOldValue;
			bool applied = CommitEditor(args);
			// 値の確定を先に済ませてから編集用コントロールを隠す（隠したときの再描画で値が読み直されるため）
			editContext = null;
			if (applied && args.Cell != null)
				FinishCellChange(args, oldValue);
			editContext = args;
			HideEditor();
			return true;
		}

		/// <summary>
		/// 編集を終える
		/// </summary>
		internal void EndEdit()
		{
			// Falls back to cancelling, so no editor is left open afterwards whether or not the
			// text was valid.
			if (!CommitPendingEdit())
				CancelEdit();
		}

		/// <summary>
		/// 値を変えずに編集をやめる
		/// </summary>
		internal void CancelEdit()
		{
			if (editContext == null)
				return;
			HideEditor();
		}

		private void HideEditor()
		{
			// editContext is cleared first, so code run by hiding the control already sees no edit
			// in progress.
			CellContext args = editContext;
			editContext = null;
			if (args != null && args.Editor != null)
			{
				// Focus is read before hiding, because a hidden control loses it. Focus goes back
				// to the grid only if the editor had it, not when the user had clicked elsewhere.
				bool hadFocus = args.Editor.ContainsFocus;
				args.Editor.Visible = false;
				if (hadFocus)
					Focus();
			}
			RePaint();
		}

		/// <summary>
		/// 列専用の編集コントロールを登録する
		/// </summary>
		internal void AttachEditorControl(GridColumnBase column, Control control)
		{
			// Attaching the same control again is a no-op, so KeyDown is not subscribed twice.
			if (column.EditorControl == control)
				return;
			// The previous control leaves the grid's Controls collection; passing null only
			// detaches.
			if (column.EditorControl != null)
				Controls.Remove(column.EditorControl);
			column.EditorControl = control;
			if (control == null)
				return;
			// A new control starts hidden and sends Escape, Enter and Tab through Editor_KeyDown.
			control.Visible = false;
			control.KeyDown += Editor_KeyDown;
			Controls.Add(control);
		}

		/// <summary>
		/// 編集中のコントロールにクリップボードの文字を貼り付ける
		/// </summary>
		internal void PasteToEditor()
		{
			if (editContext == null)
				return;
			// A combo in list style takes no free text, so nothing is pasted into it.
			if (editContext.Editor == textEditor)
				textEditor.Paste();
			else if (editContext.Editor == comboEditor && comboEditor.DropDownStyle == ComboBoxStyle.DropDown)
				comboEditor.Text = Clipboard.GetText();
		}

		/// <summary>
		/// 貼り付けを始めてよいか
		/// </summary>
		internal bool CanStartPaste()
		{
			return AllowEditing && PasteEnabled && Clipboard.ContainsText();
		}

		/// <summary>
		/// フォーカスを編集中のコントロールかグリッドに戻す
		/// </summary>
		internal void RestoreFocus()
		{
			// A hidden editor, such as after a check-box toggle, sends focus back to the grid
			// instead.
			if (editContext != null && editContext.Editor != null && editContext.Editor.Visible)
				editContext.Editor.Focus();
			else
				Focus();
		}

		private void Editor_KeyDown(object sender, KeyEventArgs e)
		{
			switch (e.KeyCode)
			{
				case Keys.Escape:
					CancelEdit();
					e.Handled = true;
					break;
				case Keys.Enter:
					// In a multi-line text editor plain Enter inserts a line break and Ctrl+Enter
					// commits; an open combo drop-down keeps Enter for choosing an item.
					if (sender == textEditor && textEditor.Multiline && !e.Control)
						break;
					if (sender == comboEditor && comboEditor.DroppedDown)
						break;
					// After a successful commit the current row moves down one row, and on the
					// last record that tries to append a new row instead.
					if (CommitPendingEdit())
						MoveRow(1);
					e.Handled = true;
					// SuppressKeyPress keeps the editor from also receiving the key as a
					// character.
					e.SuppressKeyPress = true;
					break;
				case Keys.Tab:
					// Tab commits and moves one column forward, and Shift+Tab moves one back; a
					// failed commit keeps both the editor and the column.
					if (CommitPendingEdit())
						MoveCurrentColumn(e.Shift ? -1 : 1);
					e.Handled = true;
					e.SuppressKeyPress = true;
					break;
			}
		}

		private void ComboEditor_DropDown(object sender, EventArgs e)
		{
			// Runs only when DropDownOpening has a subscriber and an edit is active. The handler
			// may rebuild option lists, so the items are reloaded afterwards and the typed or
			// selected text is kept.
			if (DropDownOpening == null || editContext == null)
				return;
			DropDownOpening();
			// 一覧を作り直したハンドラに合わせて選択肢を入れ直す
			string text = comboEditor.Text;
			comboEditor.Items.Clear();
			foreach (object item in GetOptions(editContext.Cell, editContext.Column))
				comboEditor.Items.Add(item);
			// Text is restored by assignment in free style and by item lookup in list style, where
			// unmatched text clears the selection.
			if (comboEditor.DropDownStyle == ComboBoxStyle.DropDown)
				comboEditor.Text = text;
			else
				comboEditor.SelectedIndex = comboEditor.Items.IndexOf(text);
		}

		private void ComboEditor_SelectionChangeCommitted(object sender, EventArgs e)
		{
			// In list style, choosing an item commits at once and hides the editor; free-text
			// combos wait for Enter or Tab.
			if (comboEditor.DropDownStyle == ComboBoxStyle.DropDownList)
				CommitPendingEdit();
		}

		#endregion

		#region 行の追加・移動

		/// <summary>
		/// 値の変更を記録し通知する
		/// </summary>
		internal void NotifyDataChanged()
		{
			// The flag is set before the virtual hook, so overrides of OnDataChanged already see
			// it true.
			DataChanged = true;
			OnDataChanged();
		}

		protected virtual void OnDataChanged()
		{
			RefreshColumnHeaders();
		}

		/// <summary>
		/// 新しい行を追加できるか
		/// </summary>
		internal bool CanAddRow()
		{
			return EnableNewRecord && AllowEditing;
		}

		/// <summary>
		/// 末尾に行を加える（加えたらtrue）
		/// </summary>
		protected virtual bool TryAppendRow()
		{
			// The append itself is done by CanAddRecord, which fails only when CreateRow returns
			// null.
			if (!CanAddRow())
				return false;
			return CanAddRecord();
		}

		/// <summary>
		/// CreateRowで行を作って末尾に加え、現在行にする
		/// </summary>
		protected virtual bool CanAddRecord()
		{
			// The new row gets Index rows.Count, so its Index matches its list position (with 3
			// rows it gets 3). It is marked pending and then made the selected row.
			GridRowBase row = CreateRow();
			if (row == null)
				return false;
			row.Index = rows.Count;
			row.IsPending = true;
			rows.Add(row);
			SelectedRowIndex = row.Index;
			RePaint();
			return true;
		}

		/// <summary>
		/// 行ヘッダを選んだ状態でDeleteキーが押されたときの処理（処理したらtrue）
		/// </summary>
		protected virtual bool CanAddFromCell()
		{
			// Removes every selected row. It loops over a ToArray copy, so the loop is unaffected
			// if RemoveRowAt changes selectedRows, and it returns false when no row is selected.
			if (!AllowEditing || selectedRows.Count == 0)
				return false;
			foreach (GridRowBase row in selectedRows.ToArray())
			{
				RemoveRowAt(row.Index);
			}
			return true;
		}

		/// <summary>
		/// Decides whether Tab, Enter and Escape reach the grid's key handling rather than dialog
		/// navigation; the base always claims them.
		/// </summary>
		protected virtual bool ShouldHandleKeys()
		{
			return true;
		}

		/// <summary>
		/// 現在行をひとつ上へ
		/// </summary>
		protected virtual void MoveSelectedUp()
		{
			// Row 0 cannot move up, and -1 means there is no current row. Example: currentRow 2
			// swaps rows 2 and 1, and row 1 becomes current.
			if (!ReorderEnabled || currentRow <= 0)
				return;
			SwapRows(currentRow, currentRow - 1);
			SetCurrentRow(currentRow - 1);
		}

		/// <summary>
		/// 現在行をひとつ下へ
		/// </summary>
		protected virtual void MoveSelectedDown()
		{
			// The last row, at rows.Count - 1, cannot move down.
			if (!ReorderEnabled || currentRow < 0 || currentRow >= rows.Count - 1)
				return;
			SwapRows(currentRow, currentRow + 1);
			SetCurrentRow(currentRow + 1);
		}

		private void SwapRows(int a, int b)
		{
			GridRowBase row = rows[a];
			rows[a] = rows[b];
			rows[b] = row;
			// Only list positions are exchanged here; the rows' own Index values are left to
			// ResetAllRow.
			ResetAllRow();
		}

		/// <summary>
		/// 編集を確定して選択行を上へ移す
		/// </summary>
		internal void RequestMoveUp()
		{
			// The data change is reported even when MoveSelectedUp declined to move, as on the
			// first row or with reordering off.
			if (!CommitPendingEdit())
				return;
			MoveSelectedUp();
			NotifyDataChanged();
			RePaint();
		}

		/// <summary>
		/// 編集を確定して選択行を下へ移す
		/// </summary>
		internal void RequestMoveDown()
		{
			if (!CommitPendingEdit())
				return;
			MoveSelectedDown();
			NotifyDataChanged();
			RePaint();
		}

		/// <summary>
		/// 現在行を上下に移す（末尾より下なら行の追加を試みる）
		/// </summary>
		private void MoveRow(int offset)
		{
			int index = currentRow;
			// Moving down from a row with no next record does not move but tries to append a row;
			// moving up from a row with no previous record does nothing.
			if (offset > 0 && index >= 0 && GetNextRecord(index) == null)
			{
				TryAppendRow();
				return;
			}
			if (offset < 0 && index > 0 && GetPreviousRecord(index) == null)
				return;
			// With no current row the target is row 0; otherwise the target is clamped to
			// 0..rows.Count-1. Example: current row 0 with offset -1 gives -1, which is clamped to
			// 0, equals the current row and so moves nothing.
			int target = index < 0 ? 0 : index + offset;
			target = Math.Max(0, Math.Min(rows.Count - 1, target));
			if (target == index || !CommitPendingEdit())
				return;
			// Shiftを押していれば範囲を広げ、押していなければ移った行だけを選択する
			if (AllowRowSelect)
			{
				if ((ModifierKeys & Keys.Shift) == Keys.Shift)
					SelectRowRange(index, target);
				else
					SelectSingleRow(target);
			}
			// CommitPendingEdit has already succeeded, so the call inside ChangeCurrentRowByUser
			// returns true at once.
			ChangeCurrentRowByUser(target);
		}

		/// <summary>
		/// 利用者の操作で現在行を移し、通知する
		/// </summary>
		private void ChangeCurrentRowByUser(int index)
		{
			// RowSelected is raised only after the row is current and scrolled into view, so
			// handlers see the new position.
			if (!CommitPendingEdit())
				return;
			SelectedRowIndex = index;
			EnsureRowVisible(index);
			RaiseCellEvent(RowSelected, index, currentColumn);
		}

		private void RaiseCellEvent(CellEventHandler handler, int rowIndex, int columnIndex)
		{
			// Column and cell are null when the column index is outside the columns, such as -1
			// after a row-header click. The cell is looked up by CurrentSubRow, not by the line
			// that was hit.
			if (handler == null)
				return;
			GridRowBase row = GetRow(rowIndex);
			GridColumnBase column = columnIndex >= 0 && columnIndex < columns.Count ? columns[columnIndex] : null;
			GridCellBase cell = column != null && row != null ? GetCell(rowIndex, columnIndex, CurrentSubRow) : null;
			handler(this, column, row, cell);
		}

		#endregion

		#region 並べ替え

		/// <summary>
		/// 列の値で行を並べ替える（同じ列なら向きを反転する）
		/// </summary>
		private void SortByColumn(int columnIndex)
		{
			// A pending edit that cannot be committed cancels the sort.
			if (columnIndex < 0 || columnIndex >= columns.Count || !CommitPendingEdit())
				return;
			foreach (GridRowBase row in rows)
			{
				// 表示用の行は並べ替えられない（データ側で並べ替える）
				if (row == null || row.IsPlaceholder)
					return;
			}
			// Clicking the sorted column again flips the direction, and any other column starts
			// ascending. Example: column 2 ascending and a click on 2 gives descending; a click on
			// 3 then gives ascending.
			sortDescending = sortColumn == columnIndex && !sortDescending;
			sortColumn = columnIndex;
			// Rows are compared by the first cell of the reference found through the column's
			// KeyOf value.
			int key = KeyOf(columns[columnIndex]);
			GridRowBase current = GetRow(currentRow);
			// List.Sort is not stable, so rows with equal values may change their relative order.
			rows.Sort((a, b) =>
			{
				int result = CompareValues(CellValue(a, key), CellValue(b, key));
				return sortDescending ? -result : result;
			});
			foreach (GridColumnBase column in columns)
				column.SortIndicator = SortMark.None;
			columns[columnIndex].SortIndicator = sortDescending ? SortMark.Descending : SortMark.Ascending;
			ResetAllRow();
			// current.Index is read after ResetAllRow to find where the previously current row
			// ended up.
			currentRow = current != null ? current.Index : -1;
			NotifyDataChanged();
			RePaint();
		}

		private object CellValue(GridRowBase row, int key)
		{
			CellReference reference = GetCellReference(row, key);
			// A missing reference or a reference without cells yields null, which CompareValues
			// puts first.
			return reference != null && reference.MainCell != null ? reference.MainCell.Value : null;
		}

		private static int CompareValues(object a, object b)
		{
			// null and DBNull rank below every value and equal to each other; for example null
			// against 5 gives -1. Values of the same IComparable type use their own order, and
			// mixed types fall back to a culture-aware comparison of the strings Model.CastString
			// makes of them.
			bool aNull = a == null || a is DBNull;
			bool bNull = b == null || b is DBNull;
			if (aNull || bNull)
				return aNull == bNull ? 0 : aNull ? -1 : 1;
			if (a.GetType() == b.GetType() && a is IComparable)
				return ((IComparable)a).CompareTo(b);
			return string.Compare(Model.CastString(a), Model.CastString(b), StringComparison.CurrentCulture);
		}

		/// <summary>
		/// 並べ替えの印をすべて消す
		/// </summary>
		internal void ClearAllSorting()
		{
			// With sortColumn at -1 no column can match it, so the next header click sorts
			// ascending.
			sortColumn = -1;
			sortDescending = false;
			foreach (GridColumnBase column in columns)
			{
				if (column != null)
					column.SortIndicator = SortMark.None;
			}
			RefreshColumnHeaders();
		}

		#endregion

		#region マウス

		protected virtual void OnContextMenuRequested(GridSelection selection, Point location)
		{
			// コントロールのContextMenuStripはWindowsFormsが表示するので、ここではセルのメニューだけを出す
			if (selection == GridSelection.Cell && cellMenu != null)
				cellMenu.Show(this, location);
		}

		protected virtual void OnColumnResized(int index)
		{
			// Reached by double-clicking a column border. Unless the column is fixed-width, its
			// width is fitted to MeasureColumnWidth.
			if (index < 0 || index >= columns.Count || columns[index].IsFixedWidth)
				return;
			columns[index].Width = MeasureColumnWidth(index);
			RefreshView();
		}

		protected virtual void OnColumnWidthChanged(GridColumnBase column, int width)
		{
			// A finished drag-resize counts as a data change, so a width change alone sets
			// DataChanged.
			NotifyDataChanged();
		}

		protected virtual void OnRowHeightChanged(int row, int height)
		{
			RefreshView();
		}

		protected virtual void OnMoveSelection(int offset)
		{
			// 現在列を左右の列と入れ替える
			int target = currentColumn + offset;
			// Frozen columns cannot move and cannot be swapped into. The column list and every
			// row's CellReference list are swapped together so cells stay under their columns.
			// Example: with frozenColumns 1, moving from column 2 by -1 reaches 1 and is allowed,
			// while -2 would reach 0 and is refused.
			if (currentColumn < 0 || target < frozenColumns || target >= columns.Count || !allowLayoutEdit)
				return;
			GridColumnBase column = columns[currentColumn];
			columns[currentColumn] = columns[target];
			columns[target] = column;
			foreach (GridRowBase row in rows)
			{
				// Rows whose Cells list is too short for either position are left unchanged.
				if (row == null || row.Cells.Count <= Math.Max(currentColumn, target))
					continue;
				CellReference reference = row.Cells[currentColumn];
				row.Cells[currentColumn] = row.Cells[target];
				row.Cells[target] = reference;
			}
			currentColumn = target;
			RefreshView();
		}

		protected virtual bool CanMoveSelection()
		{
			return allowLayoutEdit && currentColumn >= frozenColumns;
		}

		protected virtual void OnGoToCurrentField()
		{
			ScrollToSelection();
		}

		protected virtual void OnHideTooltips()
		{
			// Resetting toolTipText makes UpdateToolTip show the next text even if it equals the
			// previous one.
			toolTipText = null;
			gridToolTip.Hide(this);
		}

		/// <summary>
		/// 現在行のドラッグを始める
		/// </summary>
		protected virtual void StartDrag()
		{
			GridRowBase row = GetRow(currentRow);
			if (row == null)
				return;
			// The row is dragged as tab-separated text, and only the copy effect is offered.
			DoDragDrop(RowText(row), DragDropEffects.Copy);
		}

		/// <summary>
		/// 行のセルの文字をタブ区切りにする
		/// </summary>
		private string RowText(GridRowBase row)
		{
			List<string> texts = new List<string>();
			foreach (CellReference reference in row.Cells)
			{
				// A reference without cells adds an empty field, so the fields keep their column
				// positions; cells "A", empty and "C" give "A\t\tC".
				texts.Add(reference.MainCell != null ? reference.MainCell.Text : "");
			}
			return string.Join("\t", texts.ToArray());
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown(e);
			// The grid takes focus before anything else; a pending edit is committed further down,
			// before any selection change.
			Focus();
			OnHideTooltips();
			if (e.Button == MouseButtons.Left)
			{
				// A left press on a column border, when resizing is allowed, starts a column
				// resize and skips both the commit and selection. resizeOrigin and resizeStartSize
				// record where the drag began, and row borders are checked next.
				int border = AllowColumnResize && allowLayoutEdit ? ColumnBorderAt(e.Location) : -1;
				if (border >= 0)
				{
					resizingColumn = border;
					resizeOrigin = e.X;
					resizeStartSize = columns[border].Width;
					return;
				}
				int rowBorder = AllowRowResize ? RowBorderAt(e.Location) : -1;
				if (rowBorder >= 0)
				{
					resizingRow = rowBorder;
					resizeOrigin = e.Y;
					// A row resize works on the total row height, which OnMouseMove splits across
					// the lines.
					resizeStartSize = RowTotalHeight;
					return;
				}
			}
			// If the pending edit cannot be committed, the click does nothing more.
			if (!CommitPendingEdit())
				return;
			int rowIndex, columnIndex, line;
			GridSelection area = HitTest(e.Location, out rowIndex, out columnIndex, out line);
			switch (area)
			{
				case GridSelection.Cell:
					CurrentSubRow = Math.Max(0, line);
					// A left click selects according to the modifier keys; any other button only
					// moves the current row and leaves the selection as it is.
					if (e.Button == MouseButtons.Left)
						SelectByMouse(rowIndex);
					else if (rowIndex != currentRow)
						ChangeCurrentRowByUser(rowIndex);
					SelectedColumnIndex = columnIndex;
					if (e.Button == MouseButtons.Left)
					{
						dragOrigin = e.Location;
						// The drag is only armed here; OnMouseMove starts it once the pointer
						// passes the system drag distance.
						dragPending = dragEnabled;
						// ClickCell flips check cells right away, so a single click toggles them.
						ClickCell(rowIndex, columnIndex, line);
					}
					break;
				case GridSelection.Row:
					// With row selection allowed, a left click selects the row and makes it
					// current through SelectByMouse. RowHeaderRowChange moves the current row in
					// the remaining cases, and SelectedColumnIndex -1 marks the whole row.
					if (AllowRowSelect && e.Button == MouseButtons.Left)
						SelectByMouse(rowIndex);
					if (RowHeaderRowChange && rowIndex != currentRow)
						ChangeCurrentRowByUser(rowIndex);
					SelectedColumnIndex = -1;
					// A left click on a row header also expands or collapses a tree row that has
					// children.
					if (e.Button == MouseButtons.Left)
						ToggleTreeByHeader(rowIndex);
					break;
				case GridSelection.Column:
					CurrentSubRow = Math.Max(0, line);
					SelectedColumnIndex = columnIndex;
					if (e.Button == MouseButtons.Left && AllowColumnSort)
						SortByColumn(columnIndex);
					break;
				case GridSelection.Corner:
					if (e.Button == MouseButtons.Left && AllowRowSelect)
						SelectAllRows();
					break;
			}
			// The context menu comes after the area's own handling, so it sees the updated
			// selection.
			if (e.Button == MouseButtons.Right)
				OnContextMenuRequested(area, e.Location);
		}

		/// <summary>
		/// クリックした行を修飾キーに応じて選択する
		/// </summary>
		private void SelectByMouse(int rowIndex)
		{
			Keys modifiers = ModifierKeys;
			// Ctrl toggles the clicked row, Shift selects from the current row to it, and a plain
			// click leaves only that row selected; in each case the row then becomes current.
			if ((modifiers & Keys.Control) == Keys.Control)
			{
				GridRowBase row = GetRow(rowIndex);
				if (row != null)
					OnRecordSelectionChanged(row, !row.IsSelected);
			}
			else if ((modifiers & Keys.Shift) == Keys.Shift)
			{
				SelectRowRange(currentRow, rowIndex);
			}
			else
			{
				SelectSingleRow(rowIndex);
			}
			if (rowIndex != currentRow)
				ChangeCurrentRowByUser(rowIndex);
		}

		private void SelectAllRows()
		{
			for (int i = 0; i < rows.Count; i++)
			{
				// Only rows not yet selected pass through OnRecordSelectionChanged.
				if (!IsRecordSelected(i))
					OnRecordSelectionChanged(GetRow(i), true);
			}
		}

		private void ToggleTreeByHeader(int rowIndex)
		{
			GridRowBase row = GetRow(rowIndex);
			// Rows without tree state or without children are ignored.
			if (row == null || row.TreeState == null || row.TreeState.Children == null || row.TreeState.Children.Count == 0)
				return;
			if (row.TreeState.IsExpanded)
				row.TreeState.Collapse(false);
			else
				row.TreeState.Expand(false);
			OnContextRefreshed();
		}

		/// <summary>
		/// セルのクリック（チェックボックスの反転、ポップアップでの選択通知）
		/// </summary>
		private void ClickCell(int rowIndex, int columnIndex, int line)
		{
			CellContext args = CreateCellContext(rowIndex, columnIndex, line);
			if (args == null || args.Cell == null)
				return;
			// Check cells flip on the first click without BeginEdit, under the same editing, cell
			// and row checks, and focus is not moved. In a popup grid every cell click also
			// reports Selection.
			if (args.CellKind == ContextLayout.ControlKind.Check && AllowEditing && args.Cell.CanEdit && (args.Row == null || args.Row.Enabled))
				ShowCellEditor(args, args.Cell, false);
			if (ViewKind == GridKind.Popup)
				RaiseCellEvent(Selection, rowIndex, columnIndex);
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);
			if (resizingColumn >= 0)
			{
				// The width follows the pointer from where the drag began and never goes below
				// MinimumColumnWidth. Example: start width 80 at X 200 with the pointer at X 230
				// gives 110.
				int width = Math.Max(MinimumColumnWidth, resizeStartSize + e.X - resizeOrigin);
				columns[resizingColumn].Width = width;
				RefreshView();
				return;
			}
			if (resizingRow >= 0)
			{
				int height = Math.Max(MinimumRowHeight, resizeStartSize + e.Y - resizeOrigin);
				// The total height is divided among the lines, and Max(1, ...) avoids division by
				// zero. Example: 60 pixels over 3 lines gives 20 each, and 61 also gives 20
				// because integer division drops the remainder.
				rowHeight = height / Math.Max(1, lineCount);
				// 行ごとの高さが決まっているときは、それも同じ高さにそろえる
				if (rowHeights != null)
				{
					for (int i = 0; i < rowHeights.Length; i++)
						rowHeights[i] = rowHeight;
				}
				RefreshView();
				return;
			}
			if (dragPending && e.Button == MouseButtons.Left)
			{
				Size drag = SystemInformation.DragSize;
				// A drag starts only after the pointer moves beyond SystemInformation.DragSize on
				// either axis, so small movements during a click stay clicks.
				if (Math.Abs(e.X - dragOrigin.X) > drag.Width || Math.Abs(e.Y - dragOrigin.Y) > drag.Height)
				{
					dragPending = false;
					StartDrag();
				}
				// While a drag is armed, the cursor and tooltip updates below are skipped.
				return;
			}
			// Cursor choice goes column border first, then row border, then the hand over an
			// overlay.
			if ((AllowColumnResize && allowLayoutEdit && ColumnBorderAt(e.Location) >= 0))
				Cursor = Cursors.VSplit;
			else if (AllowRowResize && RowBorderAt(e.Location) >= 0)
				Cursor = Cursors.HSplit;
			else
				Cursor = OverlayAt(e.Location) ? Cursors.Hand : Cursors.Default;
			UpdateToolTip(e.Location);
		}

		/// <summary>
		/// 点が行に重ねた部品の上にあるか
		/// </summary>
		private bool OverlayAt(Point point)
		{
			int rowIndex, columnIndex, line;
			if (HitTest(point, out rowIndex, out columnIndex, out line) != GridSelection.Cell)
				return false;
			GridRowBase row = GetRow(rowIndex);
			if (row == null || row.Overlay == null)
				return false;
			CellContext cellArgs = CreateCellContext(rowIndex, columnIndex, line);
			if (cellArgs == null)
				return false;
			// Only the row and its index are filled in; the base overlay HitTest uses the cell
			// bounds from the CellContext.
			RowPaintArgs rowArgs = new RowPaintArgs();
			rowArgs.Row = row;
			rowArgs.RowIndex = rowIndex;
			return row.Overlay.HitTest(this, rowArgs, cellArgs, Math.Max(0, line), point);
		}

		/// <summary>
		/// 行ヘッダの状態と、省略された列見出しをツールチップで示す
		/// </summary>
		private void UpdateToolTip(Point point)
		{
			int rowIndex, columnIndex, line;
			GridSelection area = HitTest(point, out rowIndex, out columnIndex, out line);
			string text = null;
			if (area == GridSelection.Row && !HideRowHeaderTooltip)
			{
				GridRowBase row = GetRow(rowIndex);
				// The row-header tip shows the row's StatusMessage, or its 1-based number when
				// there is none, so index 4 shows "5".
				text = row != null && !string.IsNullOrEmpty(row.StatusMessage) ? row.StatusMessage : (rowIndex + 1).ToString();
			}
			else if (area == GridSelection.Column && ColumnHeaderHelp && columnIndex >= 0)
			{
				text = columns[columnIndex].Text;
			}
			// Unchanged text does nothing, so moving within one header does not restart the tip.
			if (text == toolTipText)
				return;
			toolTipText = text;
			// The tip appears 12 pixels right of and below the pointer for 3000 ms.
			if (string.IsNullOrEmpty(text))
				gridToolTip.Hide(this);
			else
				gridToolTip.Show(text, this, point.X + 12, point.Y + 12, 3000);
		}

		protected override void OnMouseLeave(EventArgs e)
		{
			base.OnMouseLeave(e);
			OnHideTooltips();
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			base.OnMouseUp(e);
			// Any button release disarms the drag. The resize fields go back to -1 before
			// notifying, so handlers see no resize in progress.
			dragPending = false;
			if (resizingColumn >= 0)
			{
				GridColumnBase column = columns[resizingColumn];
				resizingColumn = -1;
				OnColumnWidthChanged(column, column.Width);
				return;
			}
			if (resizingRow >= 0)
			{
				int row = resizingRow;
				resizingRow = -1;
				OnRowHeightChanged(row, rowHeight);
			}
		}

		protected override void OnMouseDoubleClick(MouseEventArgs e)
		{
			base.OnMouseDoubleClick(e);
			if (e.Button != MouseButtons.Left)
				return;
			// A double-click on a column border auto-fits that column; unlike the press handling,
			// this check does not consult allowLayoutEdit.
			int border = ColumnBorderAt(e.Location);
			if (border >= 0 && AllowColumnResize)
			{
				OnColumnResized(border);
				return;
			}
			int rowIndex, columnIndex, line;
			GridSelection area = HitTest(e.Location, out rowIndex, out columnIndex, out line);
			// Background just below the last row appends a row. Example: HeaderHeight 20,
			// RowTotalHeight 18, firstRow 0 and 3 rows give a limit of 20 + 4 * 18 = 92, one row
			// height under the rows.
			if (area == GridSelection.Background && rowIndex < 0 && e.Y < HeaderHeight + (rows.Count - firstRow + 1) * RowTotalHeight)
			{
				// 最後の行のすぐ下をダブルクリックしたら行を加える
				TryAppendRow();
				return;
			}
			if (area != GridSelection.Cell)
				return;
			// Selection is reported before editing begins. Check cells open no editor, because
			// their presses already toggled them.
			RaiseCellEvent(Selection, rowIndex, columnIndex);
			CellContext args = CreateCellContext(rowIndex, columnIndex, line);
			if (args != null && args.CellKind != ContextLayout.ControlKind.Check)
				BeginEdit();
		}

		#endregion

		#region キー

		protected override bool IsInputKey(Keys keyData)
		{
			// Arrow and paging keys always go to the grid instead of moving focus between
			// controls; Tab, Enter and Escape do so only when ShouldHandleKeys agrees.
			switch (keyData & Keys.KeyCode)
			{
				case Keys.Up:
				case Keys.Down:
				case Keys.Left:
				case Keys.Right:
				case Keys.Home:
				case Keys.End:
				case Keys.PageUp:
				case Keys.PageDown:
					return true;
				case Keys.Tab:
				case Keys.Enter:
				case Keys.Escape:
					return ShouldHandleKeys();
			}
			return base.IsInputKey(keyData);
		}

		protected override void OnKeyDown(KeyEventArgs e)
		{
			base.OnKeyDown(e);
			// KeyDown subscribers run inside base.OnKeyDown and can mark a key handled to stop the
			// grid's own handling.
			if (!e.Handled)
				HandleKeyDown(e);
		}

		/// <summary>
		/// 移動・編集のキーを処理し、残りをOnKeyDownShortcutに渡す
		/// </summary>
		internal virtual void HandleKeyDown(KeyEventArgs e)
		{
			switch (e.KeyCode)
			{
				case Keys.Up:
					// Ctrl+Up or Ctrl+Down reorders rows when allowed; plain arrows move the
					// current row.
					if (e.Control && ReorderEnabled)
						RequestMoveUp();
					else
						MoveRow(-1);
					e.Handled = true;
					break;
				case Keys.Down:
					if (e.Control && ReorderEnabled)
						RequestMoveDown();
					else
						MoveRow(1);
					e.Handled = true;
					break;
				case Keys.Left:
				case Keys.Right:
					{
						int offset = e.KeyCode == Keys.Left ? -1 : 1;
						// Ctrl swaps columns, and Alt moves between the lines of a multi-line
						// cell, clamped to 0..lineCount-1. Otherwise the current column changes.
						if (e.Control && CanMoveSelection())
							OnMoveSelection(offset);
						else if (e.Alt && !IsSingleLineCurrent())
							CurrentSubRow = Math.Max(0, Math.Min(lineCount - 1, CurrentSubRow + offset));
						else
							MoveCurrentColumn(offset);
						e.Handled = true;
						break;
					}
				case Keys.Tab:
					MoveCurrentColumn(e.Shift ? -1 : 1);
					e.Handled = true;
					break;
				case Keys.PageUp:
				case Keys.PageDown:
					{
						// Pages by the number of visible rows, starting from 0 when there is no
						// current row. Example: 100 rows, current row 95 and 20 visible rows give
						// 115, which is clamped to 99.
						int page = VisibleRowCount * (e.KeyCode == Keys.PageUp ? -1 : 1);
						if (rows.Count > 0)
							ChangeCurrentRowByUser(Math.Max(0, Math.Min(rows.Count - 1, Math.Max(0, currentRow) + page)));
						e.Handled = true;
						break;
					}
				case Keys.Home:
				case Keys.End:
					// Ctrl+Home and Ctrl+End jump to the first or last row; plain Home and End
					// pass an offset of the full column count toward the first or last column.
					if (e.Control && rows.Count > 0)
						ChangeCurrentRowByUser(e.KeyCode == Keys.Home ? 0 : rows.Count - 1);
					else if (columns.Count > 0)
						MoveCurrentColumn(e.KeyCode == Keys.Home ? -columns.Count : columns.Count);
					e.Handled = true;
					break;
				case Keys.Enter:
					// In a popup grid Enter reports Selection instead of editing.
					if (ViewKind == GridKind.Popup)
						RaiseCellEvent(Selection, currentRow, currentColumn);
					else
						BeginEdit();
					e.Handled = true;
					break;
				case Keys.Space:
					// Space edits only check cells, which BeginEdit toggles at once. For other
					// cells Space reaches OnKeyPress and starts text editing with a space.
					if (!e.Control)
					{
						GridCellBase cell = GetCell(currentRow, currentColumn, CurrentSubRow);
						if (cell != null && cell.CellKind == ContextLayout.ControlKind.Check)
						{
							BeginEdit();
							e.Handled = true;
						}
					}
					break;
				case Keys.Delete:
					// With no current column, as after choosing a row header, Delete removes the
					// selected rows through CanAddFromCell.
					if (currentColumn < 0 && !e.Control && !e.Shift)
						e.Handled = CanAddFromCell();
					break;
				case Keys.C:
					if (e.Control && CopyEnabled)
					{
						GridCellBase cell = GetCell(currentRow, currentColumn, CurrentSubRow);
						GridRowBase row = GetRow(currentRow);
						// Copies the current cell's text, or the whole row as tab-separated text
						// when no cell is found; empty text leaves the clipboard as it was.
						string text = cell != null ? cell.Text : row != null ? RowText(row) : null;
						if (!string.IsNullOrEmpty(text))
						{
							Clipboard.Clear();
							Clipboard.SetText(text);
						}
						e.Handled = true;
					}
					break;
				case Keys.V:
					// Paste writes the clipboard text into the current cell without opening an
					// editor and goes through FinishCellChange, as a check toggle does.
					if (e.Control && CanStartPaste())
					{
						CellContext args = CreateCellContext(currentRow, currentColumn, CurrentSubRow);
						if (args != null && args.Cell != null && args.Cell.CanEdit)
						{
							object old = args.Cell.Value;
							if (args.Cell.TryApplyValue(Clipboard.GetText()))
								FinishCellChange(args, old);
						}
						e.Handled = true;
					}
					break;
			}
			// Keys not handled here go on to OnKeyDownShortcut, which subclasses can extend.
			if (!e.Handled)
				OnKeyDownShortcut(e);
		}

		private bool IsSingleLineCurrent()
		{
			GridColumnBase column = CurrentColumn;
			// No current column, or no cell reference, counts as a single line, which blocks
			// Alt+Left and Alt+Right line moves.
			if (column == null)
				return true;
			CellReference reference = GetCellReference(currentRow, KeyOf(column));
			return reference == null || reference.IsSingleCell;
		}

		internal virtual void OnKeyDownShortcut(KeyEventArgs e)
		{
			switch (e.KeyCode)
			{
				case Keys.F2:
					BeginEdit();
					e.Handled = true;
					break;
				case Keys.A:
					if (e.Control && AllowRowSelect)
					{
						SelectAllRows();
						e.Handled = true;
					}
					break;
			}
		}

		protected override void OnKeyPress(KeyPressEventArgs e)
		{
			base.OnKeyPress(e);
			// Control characters such as Enter, Tab and Backspace do not start editing.
			if (e.Handled || IsEditing || char.IsControl(e.KeyChar))
				return;
			// 文字の入力で編集を始め、その文字から書き始める
			GridCellBase cell = GetCell(currentRow, currentColumn, CurrentSubRow);
			if (cell == null || cell.CellKind == ContextLayout.ControlKind.Check)
				return;
			BeginEdit();
			// Only the text editor takes the typed character: it replaces the old text and the
			// caret goes after it. A combo editor opens with its own text, and the key is not
			// consumed.
			if (IsEditing && editContext.Editor == textEditor)
			{
				textEditor.Text = e.KeyChar.ToString();
				textEditor.SelectionStart = textEditor.Text.Length;
				e.Handled = true;
			}
		}

		#endregion
	}
}
