/*
 * Edits the project's enumerations (区分) in a Windows Forms dialog. A tree on the left lists every
 * enumeration without an EnumContext, filtered by the search box. A grid on the right edits the
 * name and value pairs of the one held in _enumeration. Any grid change sets isTouched, and
 * ConfirmPendingChange guards switching, creating, importing and closing; UpdateEnum copies the
 * grid back through ValidateEnum, numbers Integer values, checks duplicates and marks the project
 * dirty. Imports come from CSV, from project files or from templates, with this dialog passed to
 * ImportForm as its IImportEnumerator. ShowForProperty opens it in input mode, seeded from a
 * property's distinct values, and the static rememberedEnumeration carries the selection between
 * openings.
 */
using TalroRix.Contexer.Properties;
using Microsoft.VisualBasic.FileIO;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace TalroRix.Contexer
{
	/// <summary>
	/// 区分定義ダイアログ
	/// </summary>
	internal class EnumerationDialog : ContexerDialog, IImportEnumerator
	{
		// 編集中の区分
		private Enumeration _enumeration;

		// ダイアログの元のタイトル
		private readonly string _baseText;

		// すべての区分
		private readonly List<Enumeration> _allEnums = new List<Enumeration>();

		// 画面項目から区分を作成中か?
		private bool _isInputMode;

		// 新しい行の値に用いるデータ型
		private static Model.DataTypes _currentDataType;

		// 最初に選択する区分
		internal static Enumeration rememberedEnumeration;

		// 検索文字列
		private string _searchText;

		// グリッドのカラム
		private TableGrid.GridColumn nameProperty;
		/// <summary>
		/// Value column of the grid. RefreshFormTitle sets its DataType to the shown enumeration's
		/// type, and the data type combo box sets its alignment.
		/// </summary>
		private TableGrid.GridColumn valueProperty;

		/// <summary>
		/// Owns the tree's context menu strip, which Dispose releases through it.
		/// </summary>
		private System.ComponentModel.IContainer components;
		private Button ImportButton;
		/// <summary>
		/// Throughout the code, index 0 means Integer and index 1 means String, so the item order
		/// set in InitializeComponent must stay the same.
		/// </summary>
		private ComboBox DataTypeComboBox;
		private Label DataTypeLabel;
		private FlowLayoutPanel flowLayoutPanel1;
		/// <summary>
		/// Each row's Tag holds the Enumeration.Element it was loaded from, or null for rows typed
		/// in and not yet saved.
		/// </summary>
		private TableGrid ValuesTableGrid;
		private FlowLayoutPanel flowLayoutPanel2;
		private Button RegisterButton;
		private Button NewButton;
		private Button DeleteButton;
		private SplitContainer EnumSplitter;
		/// <summary>
		/// Flat list of nodes; each node's Tag holds its Enumeration, and its Text and Name hold
		/// the Id.
		/// </summary>
		private TreeView EnumTreeView;
		private Button ApplyButton;
		private Button CloseButton;
		/// <summary>
		/// Gray text marks the placeholder state, and the search handlers read ForeColor to tell
		/// the placeholder from a real query.
		/// </summary>
		private TextBox EnumSearchTextBox;
		private ContextMenuStrip treeContextMenuStrip;
		private ToolStripMenuItem Cm_RenameMenuItem;
		/// <summary>
		/// Runs the same handler as the delete button.
		/// </summary>
		private ToolStripMenuItem Cm_DeleteMenuItem;

		// 選択中の区分
		internal Enumeration SelectedEnumeration
		{
			// Null until an enumeration is chosen or created, and again after the last one is
			// deleted.
			get { return _enumeration; }
		}

		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="project"></param>
		internal EnumerationDialog(Project project) : base(project)
		{
			// Must come first, because the designer code creates the controls that the following
			// lines read and restore, and it also sets the base title.
			InitializeComponent();
			// Kept so that RefreshFormTitle always appends the bracketed Id to the same base,
			// never to an already decorated title.
			_baseText = this.Text;

			// ウインドウ状態を復元
			SettingManager.RestoreObject<Form>("EnumForm.Region", this);
			// EnumForm_FormClosing saves the window and splitter state under these same keys.
			SettingManager.RestoreObject<SplitContainer>("EnumForm.Spliter", EnumSplitter);

			// 既に作成されている非コンテキスト区分のみを対象にリスト化
			// コンテキスト区分は特殊な画面なので除外
			foreach (Enumeration enumeration in project.enumerations)
			{
				// _allEnums is a snapshot taken here; code that later adds or removes enumerations
				// updates it by hand alongside the project list.
				if (enumeration.EnumContext == null)
				{
					_allEnums.Add(enumeration);
				}
			}
		}

		/// <summary>
		/// 現在表示中の区分情報を決定
		/// </summary>
		private void SetCurrEnum()
		{
			// With nothing to show, _enumeration keeps its current value, which is null on first
			// load and after a delete, so the title shows the new-entry state.
			if (_allEnums.Count == 0) return;       // _allEnumがなくても新規ボタンは押せる

			// An enumeration remembered from the last close, or set by ShowForProperty, wins over
			// the first list entry.
			if (rememberedEnumeration != null)
			{
				_enumeration = rememberedEnumeration;
				// The static _currentDataType decides whether new grid rows get a default number.
				_currentDataType = _enumeration.DataType;
				return;
			}

			if (_allEnums.Count > 0)                // 先頭の区分を選択しておく
			{
				_enumeration = _allEnums[0];
				_currentDataType = _enumeration.DataType;
			}
		}

		/// <summary>
		/// 区分名を取得
		/// </summary>
		private bool NewEnumName()
		{
			// The proposed name is made unique by the project before the user sees it.
			string enumName = project.MakeUniqueEnumerationId("区分1");		// 名前の初期値

			// 名前入力ダイアログを表示
			InputDialog inputDialog = new InputDialog("新しい区分名の入力");
			inputDialog.ValidateName += ValidateEnumName;					// 手動で検証ルーチンを追加
			if (inputDialog.ShowInput(ref enumName, this) == false)		// キャンセルされたらfalse
			{
				return false;
			}

			// 検証の為に値を設定するので検証ルーチンを実行しない
			_enumeration.Id = enumName;
			// The caller adds the enumeration to _allEnums and to the project only after this
			// returns true; on false it restores the previous selection.
			return true;
		}

		/// <summary>
		/// 区分名の検証
		/// </summary>
		private bool ValidateEnumName(string str)
		{
			// 入力チェック
			if (String.IsNullOrEmpty(str))
			{
				// Each failed check shows a warning and falls through to return false; only the
				// final else returns true.
				Startup.ShowWarning("区分名を入力してください。", this);
			}
			// 使用できない名前はエラー
			else if (Model.IsStringClean(str, false) == false)
			{
				Startup.ShowWarning("区分名には指定できない名前です。", this);
			}
			// 同一名前があればエラー
			else if (project.GetEnumeration(str) != null)
			{
				Startup.ShowWarning(LocalizedMessage.CreateMessage("{0}という区分名は、既に業務アプリで定義されています。", new object[] { str }), this);
			}
			else
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// 区分名の重複を検証
		/// </summary>
		private bool ValidateValueName()
		{
			// Collects each element's value as text and fails on the first value already seen.
			// Example: values 1, 2, 2 pass the first two and fail on the third, and the warning
			// shows 2.
			List<String> uDup = new List<String>();
			foreach (Enumeration.Element element in _enumeration.ElementList)
			{
				if (Model.IsNullOrEmpty(element.Value)) element.Value = element.Name;			// Valueが未入力の場合Nameを入れる。
				// Integer values go through ToString and others through Model.CastString, so both
				// kinds are compared as strings.
				string val = (_enumeration.DataType == Model.DataTypes.Integer ? element.Value.ToString() : Model.CastString(element.Value));
				foreach (string s in uDup)
				{
					if (s == val)
					{
						Startup.ShowWarning("表示名が重複しています。" + val, this);
						return false;
					}
				}
				uDup.Add(val);
			}
			return true;
		}

		/// <summary>
		/// 現在表示の区分を編集バッファに反映
		/// </summary>
		private bool UpdateEnum()
		{
			// 表示中項目の検証
			if (ValidateEnum() == false) return false;

			// データが省略された(入力側で区分値を指定しない)場合は 1,2,3,・・・ で省略
			if (_enumeration.DataType == Model.DataTypes.Integer)
			{
				int sno = 1;                    // 区分値省略時初期値

				// Runs before ValidateValueName so that filled-in numbers are part of the
				// duplicate check. Example: 5, blank, x, 10, blank becomes 5, 6, 7, 10, 11, while
				// 3, blank, 2, blank becomes 3, 4, 2, 3 and is then rejected.
				foreach (Enumeration.Element element in _enumeration.ElementList)
				{
					int index;
					// The grid returns values as strings, so parsed text becomes an int. Any value
					// that does not parse, whether blank or text, is replaced by the running
					// counter.
					if (Int32.TryParse(Model.CastString(element.Value), out index))
					{
						element.Value = index;
						// The counter continues from the last explicit number, not from the row
						// position.
						sno = index + 1;
					}
					else
					{
						element.Value = sno;
						sno++;
					}
				}
			}

			// 数値表示名重複チェック
			if (ValidateValueName() == false) return false;

			// プロジェクトに変化を通知
			if (isTouched)
			{
				// The project is marked dirty only when the grid was touched, so a Register with
				// no edits succeeds without changing the dirty state.
				project.MarkDirty();
				// Clearing the flag is what lets ConfirmPendingChange treat the save as
				// successful.
				isTouched = false;
			}
			return true;
		}

		/// <summary>
		/// グリッドのカラムを生成
		/// </summary>
		private void CreateEnumDictionary()
		{
			// グリッドのカラム定義
			nameProperty = ValuesTableGrid.AddColumn("name", "表示名", Model.DataTypes.String, ContextLayout.ControlKind.TextBox, 100, true);
			// Both columns start as String; RefreshFormTitle later switches the value column to
			// the enumeration's data type.
			valueProperty = ValuesTableGrid.AddColumn("value", "値", Model.DataTypes.String, ContextLayout.ControlKind.TextBox, 100, true);

			ValuesTableGrid.ScaleColumns(this.CurrentAutoScaleDimensions);	// 表示倍率に合わせて幅を調整

			SettingManager.RestoreObject<TableGrid>("EnumForm.Values", ValuesTableGrid);
		}

		/// <summary>
		/// 表からオブジェクトへ戻す
		/// </summary>
		private bool ValidateEnum()
		{
			// Builds a fresh element list from the grid. Each row's Tag element is reused, so an
			// existing element keeps its identity and only gets the new name and value. Rows with
			// both cells empty are dropped.
			List<Enumeration.Element> elements = new List<Enumeration.Element>();
			foreach (TableGrid.GridRow row in ValuesTableGrid.RowItems)
			{
				string name = row.GetString(nameProperty);
				string value = row.GetString(valueProperty);
				if (!String.IsNullOrEmpty(name) || !String.IsNullOrEmpty(value))
				{
					Enumeration.Element element;
					// Rows the user added have no Tag, so they become new elements.
					if (row.Tag == null)
					{
						element = new Enumeration.Element(name, value);
					}
					else
					{
						element = row.Tag as Enumeration.Element;
						element.Value = value;
						element.Name = name;
					}
					elements.Add(element);
				}
			}

			// An enumeration must keep at least one element. When every row is blank, the existing
			// list stays untouched and the method returns false.
			if (elements.Count == 0)
			{
				Startup.ShowWarning("区分値を定義してください。", this);
				return false;
			}

			// Replacing the list drops the elements whose rows were removed or cleared.
			_enumeration.ElementList = elements;
			return true;
		}

		/// <summary>
		/// 現在表示中の項目をダイアログに表示する
		/// </summary>
		private void ShowEnum()
		{
			// Both exits below call EndUpdate, so the grid never stays suspended.
			ValuesTableGrid.BeginUpdate();
			ValuesTableGrid.ClearRows(true);

			// ダイアログの表示
			if (_enumeration == null)
			{
				ValuesTableGrid.EndUpdate();
				return;
			}

			foreach (Enumeration.Element element in _enumeration.ElementList)
			{
				TableGrid.GridRow row = ValuesTableGrid.AppendRow();
				row[nameProperty] = element.Name;
				row[valueProperty] = element.Value;
				// The Tag links the row back to its element, so ValidateEnum updates the element
				// in place and RowDeleting can remove it.
				row.Tag = element;
			}

			ValuesTableGrid.EndUpdate();
		}

		/// <summary>
		/// セルが操作されたら変更ありとする
		/// </summary>
		private void ValuesTableGrid_CellActivated(TableGrid.GridRow row, TableGrid.GridColumn column)
		{
			// The flag is set as soon as a cell is activated, before any value is known to change,
			// so switching away afterwards prompts.
			isTouched = true;
		}

		/// <summary>
		/// 新しい行
		/// </summary>
		private void ValuesTableGrid_RowActivated(TableGrid.GridRow row)
		{
			// Rows cannot exist without an enumeration, so the new row is removed again after the
			// warning.
			if (_enumeration == null)
			{
				Startup.ShowWarning("まず新規ボタンで区分を定義してください。", this);
				ValuesTableGrid.RemoveRow(row);
				return;
			}
			if (Model.IsNumericType(_currentDataType))
			{
				// The default value is the current row count. Numbers already in the grid are not
				// consulted, so any clash is left to ValidateValueName.
				int sn = ValuesTableGrid.RowItems.Count;           // Noの初期値
				row[valueProperty] = sn;
			}
			isTouched = true;
		}

		/// <summary>
		/// 行削除時処理
		/// </summary>
		private void ValuesTableGrid_RowDeleting(TableGrid.GridRow row, System.ComponentModel.CancelEventArgs e)
		{
			// Rows never saved to an element have no Tag and can be deleted freely.
			Enumeration.Element element = row.Tag as Enumeration.Element;
			if (element == null) return;

			// Enumerations that belong to a template keep all their stored elements, and
			// cancelling stops the grid from removing the row.
			if (_enumeration.Template != null)
			{
				Startup.ShowWarning("「" + _enumeration.Id + "」は、テンプレートの一部であるため削除できません。", this);
				e.Cancel = true;
				return;
			}

			// The element leaves the live list at once, so it is gone from the enumeration even if
			// the pending edit is later discarded.
			_enumeration.ElementList.Remove(element);
			isTouched = true;
		}

		/// <summary>
		/// タイトルを更新
		/// </summary>
		private void RefreshFormTitle()
		{
			if (_enumeration == null)
			{
				this.Text = _baseText + " [新規]";
				MainFormEnabled(false);
			}
			else
			{
				MainFormEnabled(true);
				// escapeChange makes DataTypeComboBox_SelectedIndexChanged and the tree's
				// AfterSelect ignore the changes made here, so showing an enumeration never counts
				// as editing its type.
				escapeChange = true;                                                        // ダイアログ更新中はデータが変化しない
				// Any data type other than Integer is shown as index 1.
				DataTypeComboBox.SelectedIndex = (_enumeration.DataType == Model.DataTypes.Integer ? 0 : 1);
				valueProperty.DataType = _enumeration.DataType;                                                 // グリッドのデータ型を更新
				this.Text = _baseText + " [" + _enumeration.Id + "]";
				escapeChange = false;																		// ダイアログ更新再開
			}
		}

		/// <summary>
		/// 枠外のメニューボタン等指定
		/// </summary>
		private void MainFormEnabled(bool elementEnabled)
		{
			this.RegisterButton.Enabled = elementEnabled;							// 登録ボタン
			this.DataTypeComboBox.Enabled = elementEnabled;						// データ型コンボボックス
			this.DataTypeLabel.Enabled = elementEnabled;						// データ型ラベル

			// In input mode, set by ShowForProperty, the tree, search, import, new and delete
			// controls are locked, so only the one enumeration can be edited.
			if (_isInputMode)
			{
				EnumSearchTextBox.Enabled = false;
				EnumTreeView.Enabled = false;
				this.ImportButton.Visible = false;
				this.NewButton.Visible = false;               //　新規ボタン非表示
				this.DeleteButton.Visible = false;                //　削除ボタン非表示
			}
			else
			{
				this.DeleteButton.Enabled = elementEnabled;                     // 削除ボタン
			}
		}

		/// <summary>
		/// Update tree view
		/// </summary>
		private void RefreshTree()
		{
			// Rebuilds every node from _allEnums. The filter is a case-insensitive substring test
			// on the Id, so a search for "type" matches "UserType".
			EnumTreeView.BeginUpdate();
			EnumTreeView.Nodes.Clear();

			TreeNode foundNode = null;
			foreach (Enumeration enumeration in _allEnums)
			{
				if (enumeration.EnumContext == null)
				{
					if (String.IsNullOrEmpty(_searchText) || enumeration.Id.IndexOf(_searchText, StringComparison.CurrentCultureIgnoreCase) != -1)
					{
						TreeNode newNode = new TreeNode(enumeration.Id);
						newNode.Tag = enumeration;
						newNode.Text = enumeration.Id;
						newNode.Name = enumeration.Id;
						if (enumeration == _enumeration)
						{
							foundNode = newNode;
						}

						if (enumeration.Template != null)
						{
							// Magenta marks template enumerations, which the delete button and
							// RowDeleting refuse to remove from.
							newNode.ForeColor = Color.Magenta;
						}

						EnumTreeView.Nodes.Add(newNode);
					}
				}
			}
			// Sort orders the nodes by their text, which is the Id.
			EnumTreeView.Sort();
			EnumTreeView.EndUpdate();
			// Setting SelectedNode raises the tree's selection events. AfterSelect then reaches
			// SelectEnumeration, which does nothing because that enumeration is already current.
			// If the filter hid that node, foundNode stays null.
			EnumTreeView.SelectedNode = foundNode;
		}

		/// <summary>
		/// Update selection
		/// </summary>
		private void RefreshSelection()
		{
			EnumTreeView.BeginUpdate();
			foreach (TreeNode node in EnumTreeView.Nodes)
			{
				if (node.Tag == _enumeration)
				{
					EnumTreeView.SelectedNode = node;
				}
			}
			EnumTreeView.EndUpdate();
		}

		/// <summary>
		/// Form Load
		/// </summary>
		private void EnumForm_Load(object sender, EventArgs e)
		{
			// SetCurrEnum picks _enumeration first. The columns must exist before RefreshFormTitle
			// sets valueProperty.DataType and before ShowEnum fills the rows.
			SetCurrEnum();
			CreateEnumDictionary();
			RefreshTree();
			RefreshFormTitle();
			ShowEnum();                         // 現在有効データをGridに表示
			// Called while the box is empty so that the gray placeholder appears on first show.
			SearchTextBox_Leave(this, EventArgs.Empty);

			// 位置をセンタリング
			if (Owner != null)
			{
				// Centres the dialog over its owner. Example: an owner at X 100 and 1000 wide with
				// a dialog 600 wide gives X 300.
				this.Location = new Point(Owner.Location.X + (Owner.Width - this.Width) / 2, Owner.Location.Y + (Owner.Height - this.Height) / 2);
			}
		}

		/// <summary>
		/// Form Close Queried
		/// </summary>
		private void EnumForm_FormClosing(object sender, FormClosingEventArgs e)
		{
			// 変動をセーブする
			if (ConfirmPendingChange() == false)
			{
				// Keeps the dialog open when the user cancels the save prompt or the save fails
				// validation.
				e.Cancel = true;
				return;
			}

			// 現在有効な区分を保持
			rememberedEnumeration = _enumeration;

			// ウインドウ状態を保存
			SettingManager.SaveObject<Form>("EnumForm.Region", this);
			SettingManager.SaveObject<SplitContainer>("EnumForm.Spliter", EnumSplitter);
			SettingManager.SaveObject<TableGrid>("EnumForm.Values", ValuesTableGrid);
		}

		/// <summary>
		/// 処理有効キーの設定
		/// </summary>
		protected override bool ProcessDialogKey(Keys keyData)
		{
			// Escape closes through FormClosing, so pending edits are still confirmed.
			if (keyData == Keys.Escape)
			{
				this.Close();
				return true;
			}
			return base.ProcessDialogKey(keyData);
		}

		/// <summary>
		/// 登録ボタン押下
		/// </summary>
		private void RegisterButton_Click(object sender, EventArgs e)
		{
			// The dialog closes with OK only when UpdateEnum succeeds; otherwise DialogResult None
			// keeps it open.
			if (UpdateEnum())
			{
				this.DialogResult = DialogResult.OK;
				this.Close();
			}
			else
			{
				this.DialogResult = DialogResult.None;
			}
		}

		/// <summary>
		/// 適用ボタン押下
		/// </summary>
		private void ApplyButton_Click(object sender, EventArgs e)
		{
			// Saves as Register does but stays open, then redraws the title, tree and grid so that
			// filled-in numbers appear.
			if (UpdateEnum())
			{
				RefreshFormTitle();
				RefreshTree();
				ShowEnum();
			}
		}

		/// <summary>
		/// 新規ボタン押下
		/// </summary>
		private void NewButton_Click(object sender, EventArgs e)
		{
			if (ConfirmPendingChange() == false) return;

			// The new enumeration takes the type currently shown in the combo box.
			Model.DataTypes dataType = (DataTypeComboBox.SelectedIndex == 0 ? Model.DataTypes.Integer : Model.DataTypes.String);

			// The enumeration is replaced before asking for a name because NewEnumName writes the
			// name into _enumeration.
			Enumeration previous = _enumeration;
			_enumeration = new Enumeration(project);
			_enumeration.DataType = dataType;
			if (NewEnumName() == false)
			{
				_enumeration = previous;			// キャンセルされたら編集中の区分に戻す
				return;
			}
			_allEnums.Add(_enumeration);
			project.enumerations.Add(_enumeration);
			RefreshTree();
			RefreshFormTitle();
			ShowEnum();
		}

		/// <summary>
		/// 削除ボタン押下
		/// </summary>
		private void DeleteButton_Click(object sender, EventArgs e)
		{
			// Also runs from the tree's context-menu delete item.
			if (_enumeration == null) return;

			if (_enumeration.Template != null)
			{
				Startup.ShowWarning("このコンテキストはテンプレートの一部であるため削除できません。", this);
				return;
			}

			// コンテキスト利用で使われていたら削除不許可
			if (project.CanRemove(_enumeration, true, null) == false) return;

			// 確認ダイアログを表示
			if (Startup.AskConfirmOrCancel("次の区分を削除しますか?", _enumeration.Id, this.Text, true, "削除") == false)
			{
				return;
			}

			// プロジェクトから削除
			project.RemoveEnumeration(_enumeration.Id);

			// The local entry and the remembered selection are cleared, so SetCurrEnum falls back
			// to the first remaining enumeration, or leaves null when none remain.
			_allEnums.Remove(_enumeration);
			isTouched = false;							// データは消したので編集中の変更はない
			_enumeration = null;						// 次の区分を選定しておく
			rememberedEnumeration = null;
			SetCurrEnum();								// 次の区分表示
			RefreshTree();
			RefreshFormTitle();
			ShowEnum();
		}

		/// <summary>
		/// データ型変更時
		/// </summary>
		private void DataTypeComboBox_SelectedIndexChanged(object sender, EventArgs e)
		{
			// 数値は右寄せ、文字列は左寄せ
			if (DataTypeComboBox.SelectedIndex == 0)
			{
				// Alignment is set before the early returns so that it also follows the changes
				// RefreshFormTitle makes under escapeChange.
				valueProperty.Alignment = ContextLayout.TextAlignment.Right;
			}
			else
			{
				valueProperty.Alignment = ContextLayout.TextAlignment.Left;
			}

			if (_enumeration == null) return;

			// ダイアログ更新中は何もしない
			if (escapeChange) return;

			// Pending grid edits are written into the elements before the type changes, without
			// asking the user. ConfirmEnumUpdate always returns true, so the change always goes
			// ahead.
			if (ConfirmEnumUpdate() == false) return;                                   // 表示の区分内容更新

			if (DataTypeComboBox.SelectedIndex == 0)
			{
				_enumeration.DataType = Model.DataTypes.Integer;                              // コンボボックスで数値に変更
			}
			else
			{
				_enumeration.DataType = Model.DataTypes.String;                               // コンボボックスで文字列に変更
			}
		}

		/// <summary>
		/// 新しい項目がクリックされた
		/// </summary>
		private void EnumTreeView_AfterSelect(object sender, TreeViewEventArgs e)
		{
			// Ignored while the dialog is setting its own controls.
			if (escapeChange) return;
			Enumeration newEnumeration = e.Node.Tag as Enumeration;
			SelectEnumeration(newEnumeration);
		}

		/// <summary>
		/// 項目選択時の検証
		/// </summary>
		private void EnumTreeView_BeforeSelect(object sender, TreeViewCancelEventArgs e)
		{
			// 既存バッファの保存
			if (ConfirmPendingChange() == false)
			{
				// Cancelling BeforeSelect keeps the old node selected, so AfterSelect does not run
				// and the unsaved grid stays as it is.
				e.Cancel = true;
			}
		}

		/// <summary>
		/// 項目のラベル編集終了
		/// </summary>
		private void EnumTreeView_AfterLabelEdit(object sender, NodeLabelEditEventArgs e)
		{
			// An empty or null label means the edit ended without a new name, and cancelling keeps
			// the old text.
			if (String.IsNullOrEmpty(e.Label))
			{
				e.CancelEdit = true;
				return;
			}

			// 対象を取得
			Enumeration enumeration = e.Node.Tag as Enumeration;
			// Unchanged text skips the checks, which would otherwise reject the name as already in
			// use.
			if (enumeration.Id == e.Label)	// 変化なし
			{
				return;
			}

			// 同一名前があればエラー
			if (ValidateEnumName(e.Label) == false)
			{
				e.CancelEdit = true;
				return;
			}

			if (Startup.AskConfirmOrCancel("次の区分名に変更しますか?", e.Label, this.Text, true, "名前の変更") == false)
			{
				e.CancelEdit = true;
				return;
			}

			// OKならば名前を変更
			enumeration.Id = e.Label;
			// The edit is not cancelled, so the node keeps the new text, and the title is
			// refreshed to match.
			RefreshFormTitle();
		}

		/// <summary>
		/// 区分を選択
		/// </summary>
		internal void SelectEnumeration(Enumeration enumeration)
		{
			// コンテキスト区分は編集できない
			if (enumeration.EnumContext != null) return;

			// 同じ項目なら無視
			if (enumeration == _enumeration) return;

			// 選択する項目を特定
			_enumeration = enumeration;

			// 表示を更新
			RefreshTree();
			RefreshFormTitle();
			// Sorting is cleared before loading, so the new enumeration's rows appear in element
			// order.
			ValuesTableGrid.ClearAllSorting();
			ShowEnum();
		}

		/// <summary>
		/// 現在表示中の区分に保留があったら保存
		/// </summary>
		private bool ConfirmPendingChange()
		{
			// 保留がある場合確認
			if (isTouched && _enumeration != null)
			{
				// Yes saves through UpdateEnum, No discards by clearing the flag, and Cancel
				// changes nothing. If the flag is still set afterwards, the save failed or was
				// cancelled, and the caller must stop.
				DialogResult res = Startup.AskYesNoCancel("次の定義内容が修正されています。\n登録しますか?", _enumeration.Id, this.Text, "登録");

				// 予告があるので上書き保存
				if (res == System.Windows.Forms.DialogResult.Yes)
				{
					UpdateEnum();
				}
				else if (res == System.Windows.Forms.DialogResult.No)
				{
					isTouched = false;
				}

				// 上書きすることできなかったらキャンセル
				if (isTouched)
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// 保留中の変更を確認なしで区分に反映
		/// </summary>
		private bool ConfirmEnumUpdate()
		{
			// 保留がある場合反映
			if (isTouched && _enumeration != null)
			{
				// Copies the grid edits into the elements without numbering, without the duplicate
				// check and without marking the project dirty.
				ValidateEnum();
				isTouched = false;
			}
			return true;
		}

		/// <summary>
		/// テキスト変更時
		/// </summary>
		private void SearchTextBox_TextChanged(object sender, EventArgs e)
		{
			// Writing the placeholder in SearchTextBox_Leave also raises TextChanged; the gray
			// colour is set before that, so the placeholder is ignored here.
			if (EnumSearchTextBox.ForeColor == SystemColors.GrayText) return;		// Init due
			// The text is trimmed, so a search of only spaces shows every enumeration.
			_searchText = EnumSearchTextBox.Text.Trim();
			RefreshTree();
		}

		/// <summary>
		/// テキストフォーカス取得
		/// </summary>
		private void SearchTextBox_Enter(object sender, EventArgs e)
		{
			if (EnumSearchTextBox.ForeColor != SystemColors.GrayText) return;
			// Clear raises TextChanged while the box is still gray, so the tree is not refreshed
			// until the user types.
			EnumSearchTextBox.Clear();
			EnumSearchTextBox.ForeColor = SystemColors.WindowText;
		}

		/// <summary>
		/// テキストフォーカスロスト
		/// </summary>
		private void SearchTextBox_Leave(object sender, EventArgs e)
		{
			// Only an empty box gets the placeholder; a typed query stays as it is.
			if (EnumSearchTextBox.TextLength > 0) return;
			EnumSearchTextBox.ForeColor = SystemColors.GrayText;
			EnumSearchTextBox.Text = ContexerDialog.SearchIcon + "検索";
		}

		/// <summary>
		/// インポートボタン処理
		/// </summary>
		private void ImportButton_Click(object sender, EventArgs e)
		{
			// 変動をセーブする
			if (ConfirmPendingChange() == false)
			{
				return;
			}

			// ファイルから取得するかテンプレートから取得するかを選ぶ
			DialogResult systemOrTemplate = DialogResult.No;
			// When the project has no templates, the user is not asked and the file path runs
			// directly.
			if (project.AppTemplateList.Count > 0)
			{
				systemOrTemplate = Startup.AskYesNoCancel("テンプレートから選択しますか?", "インポート", "選択");

				if (systemOrTemplate == DialogResult.Cancel)
				{
					return;
				}
				// A template import that does not end with OK returns here without refreshing.
				// After a successful one, systemOrTemplate is Yes, so the file branch is skipped.
				if (systemOrTemplate == DialogResult.Yes && DoImport(null) == false)
				{
					return;
				}
			}

			// ファイルから取得
			if (systemOrTemplate == DialogResult.No)
			{
				// ダイアログを表示
				string filepath = ImportForm.ShowOpenFileDialog(String.Empty, false);
				if (filepath == null)
				{
					return;
				}

				// Extensions are matched in lower case. Any other extension imports nothing, but
				// the views are still refreshed.
				string ext = Path.GetExtension(filepath).ToLower();
				if (!String.IsNullOrEmpty(ext))
				{
					if (ext == ".csv")
					{
						DoImportCsv(filepath);
					}
					else if (ext == ".ctp" || ext == ".ctt")
					{
						DoImportSchema(filepath);
					}
				}
			}

			RefreshTree();
			RefreshFormTitle();
			ShowEnum();
		}

		/// <summary>
		/// ファイルから取得
		/// </summary>
		private void DoImportSchema(string fileName)
		{
			// The wait cursor covers only the read, and a null result from ReadProject ends the
			// import.
			ProjectImporter importer = project.DataHub.GetService<ProjectImporter>();
			this.Cursor = Cursors.WaitCursor;												// ウエイトに切り替え
			Project importProject = importer.ReadProject(fileName);						//インポート処理
			this.Cursor = Cursors.Default;													// ウィンドウ処理に戻る
			if (importProject == null) return;
			DoImport(importProject);
		}

		/// <summary>
		/// インポートウィンドウを開く
		/// </summary>
		private bool DoImport(Project filter)
		{
			// The dialog passes itself as the IImportEnumerator, whose Enumerate and Import
			// methods are defined below. With a null filter, no project is loaded into the form.
			ImportForm importForm = new ImportForm();
			importForm.TargetName = "区分";
			importForm.SourceProject = project;
			importForm.Enumerator = this;
			if (filter != null)
			{
				importForm.LoadProject(filter);
			}

			// インポートウィンドウ(インポート対象リスト)を開く
			return (importForm.ShowDialog() == DialogResult.OK);
		}

		/// <summary>
		/// CSVファイルからインポート
		/// </summary>
		private void DoImportCsv(string fileName)
		{
			// Rows after the header are kept, and the widest row decides the format: 3 columns, 2
			// columns, or a warning.
			int maxlen = 0;                                                     // 最大列数
			List<string[]> allLines = new List<string[]>();

			// CSVファイルを開いて2列(名前,値)か3列(区分名、名前、値)で読み込む
			using (TextFieldParser csv = CsvReader.OpenCsvParser(fileName))
			{
				bool first = true;                                              // 先頭行
				while (!csv.EndOfData)
				{
					string[] row;
					try
					{
						row = csv.ReadFields();
					}
					catch (Exception e)
					{
						// A parse error stops the whole import before anything is added.
						Startup.ShowError("CTG-49X", "CSVファイルの読み込み", e);
						return;
					}

					if (first)
					{
						// 最初の行はスキップ
						first = false;
						continue;
					}
					allLines.Add(row);
					if (maxlen < row.Length) maxlen = row.Length;
				}
			}

			// Example: rows A,x,1 and A,y,2 and B,z,3 give enumeration A with two values and B
			// with one. Rows shorter than 3 are skipped, as are rows with an empty enumeration or
			// element name.
			if (maxlen == 3)
			{
				// 3列同じ区分名をまとめる
				foreach (string[] line in allLines)
				{
					if (line.Length < 3) continue;
					string enumName = line[0];
					string elementName = line[1];
					string value = line[2];
					if (!String.IsNullOrEmpty(enumName) && !String.IsNullOrEmpty(elementName))
					{
						// An enumeration that already exists with the same name is extended, not
						// replaced, and is switched to the String type.
						Enumeration enumeration = project.GetEnumeration(enumName);
						if (enumeration == null)
						{
							enumeration = project.AddEnumeration(enumName);
							_allEnums.Add(enumeration);
						}
						// 文字列の区分にしてから値を加える(数値の区分のままでは数値でない値が捨てられる)
						enumeration.DataType = Model.DataTypes.String;
						enumeration.AddValue(elementName, value);
					}
				}
			}
			else if (maxlen == 2)
			{
				// 2列 ファイル名そのものが区分名、最初の列が要素名として取り込む
				string enumName = Path.GetFileNameWithoutExtension(fileName);
				// Example: importing colors.csv with rows red,1 and blue,2 creates or extends the
				// enumeration colors.
				Enumeration enumeration = project.GetEnumeration(enumName);
				if (enumeration == null)
				{
					enumeration = project.AddEnumeration(enumName);
					_allEnums.Add(enumeration);
				}
				foreach (string[] line in allLines)
				{
					if (line.Length < 2) continue;
					string elementName = line[0];
					string value = line[1];
					if (!String.IsNullOrEmpty(elementName))
					{
						// 文字列の区分にしてから値を加える(数値の区分のままでは数値でない値が捨てられる)
						enumeration.DataType = Model.DataTypes.String;
						enumeration.AddValue(elementName, value);
					}
				}
			}
			else
			{
				Startup.ShowWarning("インポートするCSVファイルは、2列(名前,値)もしくは3列(区分名,名前,値)である必要があります。");
			}

			project.MarkDirty();
		}

		/// <summary>
		/// インポート処理(IImportEnumeratorインターフェース)
		/// </summary>
		/// <param name="importProject"></param>
		/// <returns></returns>
		public List<string> Enumerate(Project importProject)
		{
			// Only enumerations with at least one element are offered for import.
			List<string> importList = new List<string>();
			foreach (Enumeration enumeration in importProject.enumerations)
			{
				if (enumeration.ElementList.Count != 0)
				{
					importList.Add(enumeration.Id);
				}
			}
			return importList;
		}

		/// <summary>
		/// インポート処理(IImportEnumeratorインターフェース)
		/// </summary>
		public bool Import(ImportForm dialog, Project importProject)
		{
			// インポート元にテンプレートがあればプロジェクトに追加
			if (importProject.TemplateSource != null)
			{
				// Templates from the source are added before any enumeration is copied.
				project.AddTemplateFromProject(importProject);
			}

			// インポート登録オプション
			CopyOptions importOption = new CopyOptions();
			// 接頭辞付与
			string prefix = dialog.Prefix;
			// Example: the prefix ABC turns the incoming id Type into ABC_Type, and an empty
			// prefix leaves ids unchanged.
			if (!String.IsNullOrEmpty(prefix))
			{
				prefix += "_";
			}
			importOption.prefix = prefix;
			importOption.overwrite = dialog.Overwrite;
			importOption.importDepends = dialog.ImportDepends;

			// IDのリストを見てインポート元プロジェクトの区分を集める
			List<Enumeration> enumerations = new List<Enumeration>();
			foreach (string id in dialog.CheckedList)
			{
				// 既に同じ名前があるかチェック
				Enumeration exists = project.GetEnumeration(prefix + id);
				// Conflicts are checked against the prefixed name. With Overwrite set, every
				// conflict counts as Yes; otherwise the user chooses overwrite, skip or cancel.
				if (exists != null)
				{
					DialogResult res;
					if (importOption.overwrite)
					{
						// 上書き
						res = DialogResult.Yes;
					}
					else
					{
						// スキップか上書き確認
						res = Startup.AskYesNoCancel("次の区分名が既に業務アプリで定義されています。上書きしますか?", id, this.Text, "スキップ");
					}
					if (res == DialogResult.No)
					{
						// スキップしたら既存の区分を対応付ける
						importOption.enumerationMap.Add(importProject.GetEnumeration(id), exists);
						continue;
					}
					if (res == DialogResult.Cancel)
					{
						// Cancel stops before any enumeration is copied, though the templates may
						// already have been added.
						return false;
					}
				}
				enumerations.Add(importProject.GetEnumeration(id));
			}

			// 区分のコピー
			foreach (Enumeration enumeration in enumerations)
			{
				// Each copy is added to _allEnums, so the tree shows it after the refresh in
				// ImportButton_Click.
				Enumeration added = project.ImportEnumeration(enumeration, importOption);
				_allEnums.Add(added);
			}

			// コマンド動作のコピー
			project.CopyCommandActions(importProject, importOption);

			project.MarkDirty();
			return true;
		}

		/// <summary>
		/// 閉じるボタン押下
		/// </summary>
		private void CloseButton_Click(object sender, EventArgs e)
		{
			// Closes with OK, and pending edits are still confirmed in FormClosing.
			this.DialogResult = DialogResult.OK;
			this.Close();
		}

		/// <summary>
		/// 画面項目から区分を作成
		/// </summary>
		/// <param name="prop"></param>
		internal bool ShowForProperty(Context.Property prop)
		{
			Context context = prop.Context;

			// From here on the dialog works on the property's project, including the name check
			// below.
			project = context.Project;
			string enumName = prop.Id;
			// Example: property Status becomes Status区分, while 顧客区分 stays as it is.
			if (!prop.Id.EndsWith("区分")) enumName += "区分";
			string actualEnumName = project.MakeUniqueEnumerationId(enumName);		// 名前の初期値

			// 名前入力ダイアログを表示
			InputDialog inputDialog = new InputDialog("新しい区分名の入力");
			inputDialog.ValidateName += InputEnum_ValidateName;					// 手動で検証ルーチンを追加
			if (inputDialog.ShowInput(ref actualEnumName) == false)		// キャンセルされたらfalse
			{
				return false;
			}

			// 新規名前からEnumeration生成
			_isInputMode = true;
			// The enumeration is added to the project before the dialog opens, so it exists
			// whatever result the dialog returns.
			_enumeration = project.AddEnumeration(actualEnumName);

			Model.DataTypes dataType = prop.DataType;
			_enumeration.DataType = dataType;
			string[] currentElements = context.GetDistinctValues(prop);

			int snoa = 1;

			// Numeric types take parsed numbers as keys and give the rest the next free number.
			// Example: 3, x, 1 and a blank give keys 3, 4, 1, and the blank is skipped.
			for(int i = 0; i < currentElements.Length; i++)
			{
				string value = currentElements[i];
				if (!Model.IsNullOrEmpty(value))
				{
					object key;
					if (Model.IsNumericType(dataType))
					{
						int number;
						if (Model.TryCastInt(value, out number))
						{
							key = number;
							if (number >= snoa) snoa = number + 1;
						}
						else
						{
							key = snoa++;
						}
					}
					else
					{
						key = value;
					}
					_enumeration.AddValue(value, key);
				}
			}
			// Remembered so that SetCurrEnum in Load keeps this enumeration rather than the first
			// list entry.
			rememberedEnumeration = _enumeration;
			return (ShowDialog() == DialogResult.OK);
		}

		/// <summary>
		/// 区分名の検証
		/// </summary>
		private bool InputEnum_ValidateName(string str)
		{
			// 入力チェック
			if (String.IsNullOrEmpty(str))
			{
				// Runs the same checks as ValidateEnumName, against the project taken from the
				// property.
				Startup.ShowWarning("区分名を入力してください。", this);
			}
			// 使用できない名前はエラー
			else if (Model.IsStringClean(str, false) == false)
			{
				Startup.ShowWarning("区分名には指定できない名前です。", this);
			}
			// 同一名前があればエラー
			else if (project.GetEnumeration(str) != null)
			{
				Startup.ShowWarning(LocalizedMessage.CreateMessage("{0}という区分名は、既に業務アプリで定義されています。", new object[] { str }), this);
			}
			else
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// ツリービュー右クリックでのリネーム
		/// </summary>
		private void MenuTreeRename_Clicked(object sender, EventArgs e)
		{
			if (EnumTreeView.SelectedNode == null) return;
			// Starts label editing; EnumTreeView_AfterLabelEdit checks the result.
			EnumTreeView.SelectedNode.BeginEdit();
		}

		/// <summary>
		/// ヘルプボタン
		/// </summary>
		private void EnumForm_HelpButtonClicked(object sender, System.ComponentModel.CancelEventArgs e)
		{
			Startup.OpenManualPage("EnumForm");
			// Cancel stops the default help-button handling once the manual page has been opened.
			e.Cancel = true;
		}

		/// <summary>
		/// 使用中のリソースをすべてクリーンアップします。
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// デザイナー サポートに必要なメソッドです。
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.DataTypeLabel = new System.Windows.Forms.Label();
			this.DataTypeComboBox = new System.Windows.Forms.ComboBox();
			this.ImportButton = new System.Windows.Forms.Button();
			this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
			this.RegisterButton = new System.Windows.Forms.Button();
			this.CloseButton = new System.Windows.Forms.Button();
			this.ApplyButton = new System.Windows.Forms.Button();
			this.flowLayoutPanel2 = new System.Windows.Forms.FlowLayoutPanel();
			this.NewButton = new System.Windows.Forms.Button();
			this.DeleteButton = new System.Windows.Forms.Button();
			this.EnumSplitter = new System.Windows.Forms.SplitContainer();
			this.EnumTreeView = new System.Windows.Forms.TreeView();
			this.EnumSearchTextBox = new System.Windows.Forms.TextBox();
			this.ValuesTableGrid = new TableGrid();
			this.treeContextMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.Cm_RenameMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.Cm_DeleteMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.flowLayoutPanel1.SuspendLayout();
			this.flowLayoutPanel2.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.EnumSplitter)).BeginInit();
			this.EnumSplitter.Panel1.SuspendLayout();
			this.EnumSplitter.Panel2.SuspendLayout();
			this.EnumSplitter.SuspendLayout();
			this.treeContextMenuStrip.SuspendLayout();
			this.SuspendLayout();
			// 
			// DataTypeLabel
			// 
			this.DataTypeLabel.AutoSize = true;
			this.DataTypeLabel.Location = new System.Drawing.Point(348, 8);
			this.DataTypeLabel.Margin = new System.Windows.Forms.Padding(40, 8, 4, 0);
			this.DataTypeLabel.Name = "DataTypeLabel";
			this.DataTypeLabel.Size = new System.Drawing.Size(70, 23);
			this.DataTypeLabel.TabIndex = 0;
			this.DataTypeLabel.Text = "データ型";
			// 
			// DataTypeComboBox
			// 
			this.DataTypeComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.DataTypeComboBox.FormattingEnabled = true;
			this.DataTypeComboBox.Items.AddRange(new object[] {
			"番号",
			"文字列"});
			this.DataTypeComboBox.Location = new System.Drawing.Point(426, 6);
			this.DataTypeComboBox.Margin = new System.Windows.Forms.Padding(4, 6, 4, 4);
			this.DataTypeComboBox.Name = "DataTypeComboBox";
			this.DataTypeComboBox.Size = new System.Drawing.Size(97, 31);
			this.DataTypeComboBox.TabIndex = 1;
			this.DataTypeComboBox.SelectedIndexChanged += new System.EventHandler(this.DataTypeComboBox_SelectedIndexChanged);
			// 
			// ImportButton
			// 
			this.ImportButton.Image = Resources.AddNodefromFile_354;
			this.ImportButton.Location = new System.Drawing.Point(184, 4);
			this.ImportButton.Margin = new System.Windows.Forms.Padding(4);
			this.ImportButton.Name = "ImportButton";
			this.ImportButton.Size = new System.Drawing.Size(120, 34);
			this.ImportButton.TabIndex = 3;
			this.ImportButton.Text = "インポート";
			this.ImportButton.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.ImportButton.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
			this.ImportButton.UseVisualStyleBackColor = true;
			this.ImportButton.Click += new System.EventHandler(this.ImportButton_Click);
			// 
			// flowLayoutPanel1
			// 
			this.flowLayoutPanel1.Controls.Add(this.RegisterButton);
			this.flowLayoutPanel1.Controls.Add(this.CloseButton);
			this.flowLayoutPanel1.Controls.Add(this.ApplyButton);
			this.flowLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.flowLayoutPanel1.FlowDirection = System.Windows.Forms.FlowDirection.RightToLeft;
			this.flowLayoutPanel1.Location = new System.Drawing.Point(0, 423);
			this.flowLayoutPanel1.Margin = new System.Windows.Forms.Padding(4);
			this.flowLayoutPanel1.Name = "flowLayoutPanel1";
			this.flowLayoutPanel1.Size = new System.Drawing.Size(490, 46);
			this.flowLayoutPanel1.TabIndex = 1;
			// 
			// RegisterButton
			// 
			this.RegisterButton.Location = new System.Drawing.Point(374, 4);
			this.RegisterButton.Margin = new System.Windows.Forms.Padding(4);
			this.RegisterButton.Name = "RegisterButton";
			this.RegisterButton.Size = new System.Drawing.Size(112, 34);
			this.RegisterButton.TabIndex = 0;
			this.RegisterButton.Text = "登録";
			this.RegisterButton.UseVisualStyleBackColor = true;
			this.RegisterButton.Click += new System.EventHandler(this.RegisterButton_Click);
			// 
			// CloseButton
			// 
			this.CloseButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.CloseButton.Location = new System.Drawing.Point(254, 4);
			this.CloseButton.Margin = new System.Windows.Forms.Padding(4);
			this.CloseButton.Name = "CloseButton";
			this.CloseButton.Size = new System.Drawing.Size(112, 34);
			this.CloseButton.TabIndex = 10;
			this.CloseButton.Text = "閉じる";
			this.CloseButton.UseVisualStyleBackColor = true;
			this.CloseButton.Click += new System.EventHandler(this.CloseButton_Click);
			// 
			// ApplyButton
			// 
			this.ApplyButton.Location = new System.Drawing.Point(134, 4);
			this.ApplyButton.Margin = new System.Windows.Forms.Padding(4);
			this.ApplyButton.Name = "ApplyButton";
			this.ApplyButton.Size = new System.Drawing.Size(112, 34);
			this.ApplyButton.TabIndex = 4;
			this.ApplyButton.Text = "適用";
			this.ApplyButton.UseVisualStyleBackColor = true;
			this.ApplyButton.Click += new System.EventHandler(this.ApplyButton_Click);
			// 
			// flowLayoutPanel2
			// 
			this.flowLayoutPanel2.Controls.Add(this.NewButton);
			this.flowLayoutPanel2.Controls.Add(this.DeleteButton);
			this.flowLayoutPanel2.Controls.Add(this.ImportButton);
			this.flowLayoutPanel2.Controls.Add(this.DataTypeLabel);
			this.flowLayoutPanel2.Controls.Add(this.DataTypeComboBox);
			this.flowLayoutPanel2.Dock = System.Windows.Forms.DockStyle.Top;
			this.flowLayoutPanel2.Location = new System.Drawing.Point(0, 0);
			this.flowLayoutPanel2.Margin = new System.Windows.Forms.Padding(4);
			this.flowLayoutPanel2.Name = "flowLayoutPanel2";
			this.flowLayoutPanel2.Size = new System.Drawing.Size(636, 44);
			this.flowLayoutPanel2.TabIndex = 2;
			// 
			// NewButton
			// 
			this.NewButton.Image = Resources.NewConstant;
			this.NewButton.Location = new System.Drawing.Point(4, 4);
			this.NewButton.Margin = new System.Windows.Forms.Padding(4);
			this.NewButton.Name = "NewButton";
			this.NewButton.Size = new System.Drawing.Size(82, 34);
			this.NewButton.TabIndex = 1;
			this.NewButton.Text = "新規";
			this.NewButton.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.NewButton.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
			this.NewButton.UseVisualStyleBackColor = true;
			this.NewButton.Click += new System.EventHandler(this.NewButton_Click);
			// 
			// DeleteButton
			// 
			this.DeleteButton.Image = Resources.action_Cancel_16xLG;
			this.DeleteButton.Location = new System.Drawing.Point(94, 4);
			this.DeleteButton.Margin = new System.Windows.Forms.Padding(4);
			this.DeleteButton.Name = "DeleteButton";
			this.DeleteButton.Size = new System.Drawing.Size(82, 34);
			this.DeleteButton.TabIndex = 2;
			this.DeleteButton.Text = "削除";
			this.DeleteButton.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.DeleteButton.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
			this.DeleteButton.UseVisualStyleBackColor = true;
			this.DeleteButton.Click += new System.EventHandler(this.DeleteButton_Click);
			// 
			// EnumSplitter
			// 
			this.EnumSplitter.Dock = System.Windows.Forms.DockStyle.Fill;
			this.EnumSplitter.FixedPanel = System.Windows.Forms.FixedPanel.Panel1;
			this.EnumSplitter.Location = new System.Drawing.Point(0, 44);
			this.EnumSplitter.Margin = new System.Windows.Forms.Padding(4);
			this.EnumSplitter.Name = "splitContainer1";
			// 
			// EnumSplitter.Panel1
			// 
			this.EnumSplitter.Panel1.Controls.Add(this.EnumTreeView);
			this.EnumSplitter.Panel1.Controls.Add(this.EnumSearchTextBox);
			// 
			// EnumSplitter.Panel2
			// 
			this.EnumSplitter.Panel2.Controls.Add(this.ValuesTableGrid);
			this.EnumSplitter.Panel2.Controls.Add(this.flowLayoutPanel1);
			this.EnumSplitter.Size = new System.Drawing.Size(636, 469);
			this.EnumSplitter.SplitterDistance = 140;
			this.EnumSplitter.SplitterWidth = 6;
			this.EnumSplitter.TabIndex = 0;
			// 
			// EnumTreeView
			// 
			this.EnumTreeView.ContextMenuStrip = this.treeContextMenuStrip;
			this.EnumTreeView.Dock = System.Windows.Forms.DockStyle.Fill;
			this.EnumTreeView.FullRowSelect = true;
			this.EnumTreeView.HideSelection = false;
			this.EnumTreeView.LabelEdit = true;
			this.EnumTreeView.Location = new System.Drawing.Point(0, 30);
			this.EnumTreeView.Margin = new System.Windows.Forms.Padding(4);
			this.EnumTreeView.Name = "EnumTreeView";
			this.EnumTreeView.ShowLines = false;
			this.EnumTreeView.ShowRootLines = false;
			this.EnumTreeView.Size = new System.Drawing.Size(140, 439);
			this.EnumTreeView.TabIndex = 0;
			this.EnumTreeView.AfterLabelEdit += new System.Windows.Forms.NodeLabelEditEventHandler(this.EnumTreeView_AfterLabelEdit);
			this.EnumTreeView.BeforeSelect += new System.Windows.Forms.TreeViewCancelEventHandler(this.EnumTreeView_BeforeSelect);
			this.EnumTreeView.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.EnumTreeView_AfterSelect);
			// 
			// EnumSearchTextBox
			// 
			this.EnumSearchTextBox.Dock = System.Windows.Forms.DockStyle.Top;
			this.EnumSearchTextBox.Location = new System.Drawing.Point(0, 0);
			this.EnumSearchTextBox.Margin = new System.Windows.Forms.Padding(4);
			this.EnumSearchTextBox.Name = "SearchTextBox";
			this.EnumSearchTextBox.Size = new System.Drawing.Size(140, 30);
			this.EnumSearchTextBox.TabIndex = 3;
			this.EnumSearchTextBox.TextChanged += new System.EventHandler(this.SearchTextBox_TextChanged);
			this.EnumSearchTextBox.Enter += new System.EventHandler(this.SearchTextBox_Enter);
			this.EnumSearchTextBox.Leave += new System.EventHandler(this.SearchTextBox_Leave);
			// 
			// ValuesTableGrid
			// 
			this.ValuesTableGrid.InsertEnabled = true;
			this.ValuesTableGrid.DeleteEnabled = true;
			this.ValuesTableGrid.BackColor = System.Drawing.Color.LightGray;
			this.ValuesTableGrid.Dock = System.Windows.Forms.DockStyle.Fill;
			this.ValuesTableGrid.Font = new System.Drawing.Font("Meiryo UI", 10F);
			this.ValuesTableGrid.AllowRowResize = true;
			this.ValuesTableGrid.AllowColumnResize = true;
			this.ValuesTableGrid.AllowColumnSort = true;
			this.ValuesTableGrid.Location = new System.Drawing.Point(0, 0);
			this.ValuesTableGrid.Margin = new System.Windows.Forms.Padding(4);
			this.ValuesTableGrid.ReadOnly = false;
			this.ValuesTableGrid.Name = "ValuesTableGrid";
			this.ValuesTableGrid.Size = new System.Drawing.Size(490, 423);
			this.ValuesTableGrid.TabIndex = 0;
			this.ValuesTableGrid.TabStop = false;
			this.ValuesTableGrid.CellActivated += new TableGrid.CellEventHandler(this.ValuesTableGrid_CellActivated);
			this.ValuesTableGrid.RowActivated += new TableGrid.RowEventHandler(this.ValuesTableGrid_RowActivated);
			this.ValuesTableGrid.RowDeleting += new TableGrid.RowCancelEventHandler(this.ValuesTableGrid_RowDeleting);
			// 
			// treeContextMenuStrip
			// 
			this.treeContextMenuStrip.ImageScalingSize = new System.Drawing.Size(24, 24);
			this.treeContextMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.Cm_RenameMenuItem,
			this.Cm_DeleteMenuItem});
			this.treeContextMenuStrip.Name = "treeContextMenuStrip";
			this.treeContextMenuStrip.Size = new System.Drawing.Size(249, 97);
			// 
			// Cm_RenameMenuItem
			// 
			this.Cm_RenameMenuItem.Image = Resources.Rename;
			this.Cm_RenameMenuItem.Name = "Cm_RenameMenuItem";
			this.Cm_RenameMenuItem.Size = new System.Drawing.Size(248, 30);
			this.Cm_RenameMenuItem.Text = "名前の変更(&R)";
			this.Cm_RenameMenuItem.Click += new System.EventHandler(this.MenuTreeRename_Clicked);
			// 
			// Cm_DeleteMenuItem
			// 
			this.Cm_DeleteMenuItem.Image = Resources.action_Cancel_16xLG;
			this.Cm_DeleteMenuItem.Name = "Cm_DeleteMenuItem";
			this.Cm_DeleteMenuItem.Size = new System.Drawing.Size(248, 30);
			this.Cm_DeleteMenuItem.Text = "削除(&R)";
			this.Cm_DeleteMenuItem.Click += new System.EventHandler(this.DeleteButton_Click);
			// 
			// EnumForm
			// 
			this.AcceptButton = this.RegisterButton;
			this.AutoScaleDimensions = new System.Drawing.SizeF(144F, 144F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.ClientSize = new System.Drawing.Size(636, 513);
			this.Controls.Add(this.EnumSplitter);
			this.Controls.Add(this.flowLayoutPanel2);
			this.Font = new System.Drawing.Font("Meiryo UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
			this.HelpButton = true;
			this.Margin = new System.Windows.Forms.Padding(4);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "EnumForm";
			this.ShowIcon = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "区分";
			this.HelpButtonClicked += new System.ComponentModel.CancelEventHandler(this.EnumForm_HelpButtonClicked);
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.EnumForm_FormClosing);
			this.Load += new System.EventHandler(this.EnumForm_Load);
			this.flowLayoutPanel1.ResumeLayout(false);
			this.flowLayoutPanel2.ResumeLayout(false);
			this.flowLayoutPanel2.PerformLayout();
			this.EnumSplitter.Panel1.ResumeLayout(false);
			this.EnumSplitter.Panel1.PerformLayout();
			this.EnumSplitter.Panel2.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.EnumSplitter)).EndInit();
			this.EnumSplitter.ResumeLayout(false);
			this.treeContextMenuStrip.ResumeLayout(false);
			this.ResumeLayout(false);
		}
	}
}
