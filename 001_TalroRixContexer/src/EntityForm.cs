/*
 * Dialog for editing a project's entities. A filterable tree lists project.EntityList, and the
 * right side edits the selected entity's primary key, auto-number counter and format, and its
 * attribute rows in a TableGrid, including links to attributes of related entities. Grid edits
 * stay in the grid until StoreAttributeTableGrid copies them onto the Entity;
 * ValidateAndRegisterAttributeDefinitions then prunes, checks and validates them and marks the
 * project dirty. The isTouched flag records unsaved edits, which OnValidStates asks to register or
 * discard before the edited entity is switched or replaced, while escapeChange makes change
 * handlers ignore programmatic refreshes. A HistoryStack gives back/forward navigation by
 * Alt+arrow keys or the mouse side buttons, and the form serves as the IImportEnumerator that
 * ImportForm calls back.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.VisualBasic.FileIO;

namespace TalroRix.Contexer
{
    //****************************************************************
    // EntityForm
    //****************************************************************

    internal class EntityForm : ContexerDialog, IImportEnumerator
    {
        /// <summary>
        /// MainFormService looked up once from the project's DataHub in the constructor.
        /// </summary>
        private MainFormService _mainFormService;
        /// <summary>
        /// Entity being edited. It is null when the project has no entities, or after a delete or
        /// import has reset it and no default could be found, so most refresh and handler methods
        /// check it before touching the edit area.
        /// </summary>
        private Entity entity;

        /// <summary>
        /// Trimmed search text. Null or empty shows every entity; otherwise RefreshTreeView keeps
        /// only IDs that contain it, ignoring case in the current culture, so "ord" keeps both
        /// "Order" and "SalesOrder".
        /// </summary>
        private string entityFilter;

        /// <summary>
        /// Static, so it outlives this form instance: set when the form closes and used by
        /// SetEntityToDefault as a fallback the next time the form opens; cleared when that entity
        /// is deleted.
        /// </summary>
        internal static Entity LastEntity;

        /// <summary>
        /// Window caption used alone when no entity is edited, and after "ID - " when one is.
        /// </summary>
        private const string EntityTitle = "エンティティ";

        /// <summary>
        /// The grid columns are created in InitializeAttributeColumns during Load and are null
        /// before that; rows are read and written by passing these column objects as keys.
        /// </summary>
        private TableGrid.GridColumn _attributeColumn;

        private TableGrid.GridColumn _dataTypeColumn;

        /// <summary>
        /// Its Options are rebuilt by RefreshRelationComboBox; together with the relation-attribute
        /// and access-type columns it is hidden when the edited entity is home to no relation.
        /// </summary>
        private TableGrid.GridColumn _relationIdColumn;

        private TableGrid.GridColumn _relationAttributeColumn;

        private TableGrid.GridColumn _accessTypeColumn;

        private TableGrid.GridColumn _notNullColumn;

        /// <summary>
        /// Container for non-control components such as the tree's context menu; disposed in
        /// Dispose.
        /// </summary>
        private IContainer _components;
        private ComboBox _primaryKeyComboBox;
        private Label _entityPrimColumn;
        private Button _contextInputButton;
        private TableGrid _attributeTableGrid;
        private Button _indexLookupButton;
        private FlowLayoutPanel _optionalSettingsFlowLayoutPanel;
        private Button _registerButton;
        private Button _newButton;
        private Button _duplicateButton;
        private Button _deleteButton;
        private SplitContainer _mainSplitContainer;
        private Button _entityImportButton;
        private TextBox _entityFormatTextBox;
        private Label _entityFormatLayout;
        private Label _entityFlowLayoutPanel2_Counter;
        private TextBox _entityCountTextBox;
        private TreeView _entityTreeView;
        private FlowLayoutPanel _entityFlowLayoutPanel1;
        private FlowLayoutPanel _entityFlowLayoutPanel2;
        private CheckBox _entityCounterInitializeCheckBox;
        private Button _applyButton;
        private ContextMenuStrip _treeContextMenuStrip;
        private ToolStripMenuItem _cmRenameEntityMenuItem;
        private TextBox _searchTextBox;
        private Button _relationKeyButton;
        private GroupBox _groupBox1;
        private Label _entityConnectKeyColumn;
        private Label _connecedColumn;
        private ComboBox _relationIdComboBox;
        private Button _addRelationAttributeButton;
        private ComboBox _candidateComboBox;
        private Button _closeButton;
        private Button _changeNameButton;
        private ToolStripMenuItem _cmDeleteEntityMenuItem;
        private Panel _entityConnectAttributePanel;
        private Label _entityConnectAttributeText;
        private ToolStripMenuItem _cmDuplicateEntityMenuItem;
        private Button _syncNameButton;

        /// <summary>
        /// When false, Load drops the entity tree and shows only the editing area, hiding New,
        /// Duplicate, Delete and Import and showing the rename button instead. It must be set
        /// before the form loads.
        /// </summary>
        private bool isEntityMode = true;

        /// <summary>
        /// Back/forward history of edited entities. Entities are pushed when chosen in the tree or
        /// by SetEntityToDefault, but not when reached through the history itself.
        /// </summary>
        private HistoryStack<Entity> _entityHistory = new HistoryStack<Entity>();

        //****************************************************************
        // コンストラクタ
        //****************************************************************
        internal EntityForm(Project project)
            : base(project)
        {
            // The project is kept on the form for every lookup and change made below.
            this.project = project;
            _mainFormService = project.DataHub.GetService<MainFormService>();

            // Must run before the settings restore below, which targets the form and the split
            // container created here.
            InitializeComponent();

            // Shiftキーを押しながらダイアログを開くと保存済みの配置を読み込まない
            if (Control.ModifierKeys == Keys.Shift)
            {
                // Holding Shift skips restoring the saved window region and splitter distance, so
                // the designer defaults apply; the attribute column settings are still restored
                // later in InitializeAttributeColumns.
                return;
            }

            // These keys must match the ones FormClosing saves under.
            SettingManager.RestoreObject<Form>("EntityForm.Region", this);
            SettingManager.RestoreObject<SplitContainer>("EntityForm.Spliter", _mainSplitContainer);
        }

        //================================================================
        // 自身のプロパティ

        internal Entity CurrentEntity
        {
            // Setting this before showing the form chooses the entity edited first, since Load
            // only falls back to SetEntityToDefault when it is null. The setter neither refreshes
            // the display nor pushes history.
            get { return entity; }
            set { entity = value; }
        }

        public bool IsEntityMode
        {
            // Read at Load time; see isEntityMode.
            get { return isEntityMode; }
            set { isEntityMode = value; }
        }

        public bool HasRelations
        {
            // True when the edited entity is the home entity of at least one relation. It reads
            // the combo box, so it is current only after RefreshRelationComboBox has run.
            get { return _relationIdComboBox.Items.Count > 0; }
        }

        //****************************************************************
        // 自身のイベント処理
        //****************************************************************

        // EntityForm - Load
        //     自身のイベント
        //     フォームを初期化、表示時に実行
        private void EntityForm_Load(object sender, EventArgs e)
        {
            // Layout is suspended while controls are rearranged and made visible or hidden, and
            // resumed below.
            SuspendLayout();

            // Controls.Clear removes the split container and toolbar from the form; the edit-area
            // controls re-added here move out of the split container's second panel onto the form
            // itself, and the toolbar is put back, so only the tree and search box are left out.
            if (!isEntityMode)
            {
                // エンティティ一覧を使わないモード
                _entityFlowLayoutPanel1.SuspendLayout();
                _optionalSettingsFlowLayoutPanel.SuspendLayout();

                // 一覧を非表示にして属性の編集エリアのみを配置
                Controls.Clear();
                Controls.Add(_attributeTableGrid);
                Controls.Add(_entityConnectAttributePanel);
                Controls.Add(_entityFlowLayoutPanel1);
                Controls.Add(_entityFlowLayoutPanel2);
                Controls.Add(_optionalSettingsFlowLayoutPanel);

                _entityFlowLayoutPanel1.ResumeLayout(false);
                _entityFlowLayoutPanel1.PerformLayout();
                _optionalSettingsFlowLayoutPanel.ResumeLayout(false);
                _optionalSettingsFlowLayoutPanel.PerformLayout();
            }

            // Entity list operations only make sense with the tree, so they are hidden in
            // attribute-only mode, where renaming through the button replaces them.
            _entityImportButton.Visible = isEntityMode;
            _newButton.Visible = isEntityMode;
            _duplicateButton.Visible = isEntityMode;
            _deleteButton.Visible = isEntityMode;

            _changeNameButton.Visible = !isEntityMode;
            ResumeLayout(false);

            // Called directly so the search box starts with its gray placeholder; the gray colour
            // also makes SearchTextBox_TextChanged ignore the text set for it.
            SearchTextBox_Leave(this, EventArgs.Empty);

            // 編集対象のエンティティ
            if (entity == null)
            {
                // Only when no entity was preset through CurrentEntity. The calls that follow keep
                // their order: columns must exist before RefreshEntityEditArea sets their
                // visibility and before rows are filled, and the tree must be built before the
                // current node can be selected.
                SetEntityToDefault();
            }

            // 属性 テーブル列を作成
            InitializeAttributeColumns();

            // エンティティ ツリー値を設定
            RefreshTreeView();

            // エンティティ 編集エリア値設定
            RefreshEntityEditArea();

            // 属性 テーブル値を設定
            RefreshAttributeTableGrid();

            // 編集対象のエンティティをツリーで選択
            SelectCurrentNode();

            // このフォームをメインフォームの中央へ移動
            if (Owner != null)
            {
                // Centres over the owner with integer division; an owner at X=100 with width 1200
                // and this form 1062 wide gives X = 100 + (1200 - 1062) / 2 = 169.
                Location = new Point(Owner.Location.X + ((Owner.Width - Width) / 2), Owner.Location.Y + ((Owner.Height - Height) / 2));
            }
        }

        // EntityForm - FormClosing
        //     自身のイベント
        //     フォームを閉じる前に実行
        private void EntityForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // With no edited entity nothing is checked, and the layout settings and LastEntity are
            // not saved either.
            if (entity == null)
            {
                return;
            }

            // OnValidStates asks about unsaved edits; choosing Cancel, or a registration that
            // fails, keeps the form open.
            if (!OnValidStates())
            {
                e.Cancel = true;
            }

            // サイズを保存
            SettingManager.SaveObject<Form>("EntityForm.Region", this);
            SettingManager.SaveObject<SplitContainer>("EntityForm.Spliter", _mainSplitContainer);
            SettingManager.SaveObject<TableGrid>("EntityForm.Attributes", _attributeTableGrid);

            // Remembered for the next time the form opens without a selected context.
            LastEntity = entity;
        }

        // EntityForm - ProcessCmdKey 処理
        //     Alt+←／Alt+→で選択履歴を移動
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            // ProcessCmdKey sees keys before the focused control, so Alt+Left and Alt+Right work
            // even while the grid or a text box has focus; returning true consumes the key.
            switch (keyData)
            {
                case Keys.Alt | Keys.Left:
                    SelectHistoryItem(true);
                    return true;
                case Keys.Alt | Keys.Right:
                    SelectHistoryItem(false);
                    return true;
                default:
                    return base.ProcessCmdKey(ref msg, keyData);
            }
        }

        // EntityForm - ProcessDialogKey 処理
        protected override bool ProcessDialogKey(Keys keyData)
        {
            // Escape goes through Close so that FormClosing still asks about unsaved edits.
            if (keyData == Keys.Escape)
            {
                Close();
                return true;
            }
            return base.ProcessDialogKey(keyData);
        }

        // エンティティ 選択初期化
        private void SetEntityToDefault()
        {
            // With an empty entity list the current value of entity is left as it is, which is
            // null whenever callers reset it first.
            if (project.EntityList.Count == 0)
            {
                return;
            }

            if (project.SelectedContext != null)
            {
                // The selected context's entity wins; if that context has no entity class, entity
                // becomes null and the later fallbacks are not tried because of the else-if chain.
                entity = project.SelectedContext.EntityClass;
            }
            else if (EntityForm.LastEntity != null)
            {
                entity = EntityForm.LastEntity;
            }
            else if (project.EntityList.Count > 0)
            {
                entity = project.EntityList[0];
            }

            if (entity != null)
            {
                // Seeds the history with the starting entity so Back can return to it later.
                _entityHistory.Push(entity);
            }
        }

        // EntityForm - 新規、複製、名前の変更 - エンティティの名前を入力
        //     @param old 元にするエンティティの名前（nullの場合は編集中のエンティティの名前）
        //     @return 入力したエンティティの名前
        private string InputEntityId(string old)
        {
            // With old null (renaming) the prompt starts from the current ID and the validator
            // lets the edited entity keep its own name; otherwise it starts from a unique ID the
            // project derives from old, and any existing entity with the typed name is rejected.
            string id = old == null ? entity.Id : project.MakeUniqueEntityId(old);

            var dlg = new InputDialog("エンティティ名の入力");
            // The validator runs when the input is confirmed, using the checks in
            // InputEntityName_CheckString.
            dlg.ValidateName += new InputDialog.NameValidator(str => InputEntityName_CheckString(str, old == null ? entity : null));

            // ShowInput writes the edited text back into id; a cancelled dialog makes the method
            // return null.
            if (dlg.ShowInput(ref id, this))
            {
                return id;
            }
            return null;
        }

        // EntityForm - 入力確定時のエンティティ名チェック
        //     @param self 同じ名前でよいエンティティ（名前の変更の対象。新規・複製ではnull）
        private bool InputEntityName_CheckString(string str, Entity self)
        {
            // Checks run in order: empty text, then Model.IsStringClean, then a clash with another
            // entity; each failure shows a warning and returns false.
            if (string.IsNullOrEmpty(str))
            {
                Startup.ShowWarning((LocalizedMessage)"エンティティ名を入力してください。", this);
                return false;
            }

            // 有効な名前かチェック
            if (!Model.IsStringClean(str, false))
            {
                Startup.ShowWarning((LocalizedMessage)"エンティティ名には指定できない名前です。", this);
                return false;
            }

            // 同名エンティティがいないかチェック
            Entity p = project.GetEntity(str);
            // A match on self is allowed, so renaming an entity to its unchanged name passes.
            if (p != null && p != self)
            {
                Startup.ShowWarning(LocalizedMessage.CreateMessage("{0}というエンティティは、既に業務アプリで定義されています。", new object[] { str }), this);
                return false;
            }

            return true;
        }

        //****************************************************************
        // 画面を再描画
        //****************************************************************

        // EntityForm - 編集エリアの有効化・無効化と値の再描画
        private void RefreshEntityEditArea()
        {
            // Toolbar buttons and edit panels are enabled or shown only when an entity is edited;
            // with none, the title reverts to the plain caption and nothing else is filled.
            bool enabled = entity != null;

            _duplicateButton.Enabled = enabled;
            _deleteButton.Enabled = enabled;
            _indexLookupButton.Enabled = enabled;
            _relationKeyButton.Enabled = enabled;
            _contextInputButton.Enabled = enabled;
            _syncNameButton.Enabled = enabled;

            _entityFlowLayoutPanel2.Visible = enabled;
            _attributeTableGrid.Visible = enabled;
            _entityConnectAttributePanel.Visible = enabled;
            _registerButton.Enabled = enabled;
            _applyButton.Enabled = enabled;

            if (!enabled)
            {
                Text = EntityTitle;
                return;
            }
            // Suppresses the primary-key handler while its combo box is refilled; reset at the end
            // of the method.
            escapeChange = true;
            RefreshPrimaryKeyTextBox();
            // 定義対象のエンティティの名前をタイトルに出力
            if (!string.IsNullOrEmpty(entity.Id))
            {
                // Titleバー
                Text = entity.Id + " - " + EntityTitle;
            }
            else
            {
                Text = EntityTitle;
            }
            // Shown as text and parsed back in ValidateAndRegisterAttributeDefinitions.
            _entityCountTextBox.Text = entity.AutoNumberValue.ToString();
            _entityFormatTextBox.Text = entity.AutoNumberFormat;
            _entityCounterInitializeCheckBox.Checked = entity.IsClearAutoNumber;
            // Bold on the index button marks an entity that has indexes.
            bool isBold = entity.IndexList.Count > 0;
            Font f = _indexLookupButton.Font;
            // A new Font is created only when the bold state must change, so repeated refreshes
            // keep the existing one.
            _indexLookupButton.Font = f.Bold == isBold ? f : new Font(f, isBold ? FontStyle.Bold : FontStyle.Regular);
            // Must run before HasRelations, which counts the items this call puts in the relation
            // combo box.
            RefreshRelationComboBox();
            bool ce = HasRelations;
            f = _relationKeyButton.Font;
            _relationKeyButton.Font = f.Bold == ce ? f : new Font(f, ce ? FontStyle.Bold : FontStyle.Regular);
            // The three relation columns appear only when the entity is home to some relation.
            _relationIdColumn.Visible = ce;
            _relationAttributeColumn.Visible = ce;
            _accessTypeColumn.Visible = ce;
            escapeChange = false;
        }

        // EntityForm - 連結キー、連結先属性 - リレーション コンボボックス再描画
        private void RefreshRelationComboBox()
        {
            if (entity == null)
            {
                return;
            }
            // Rebuilds the relation combo box from the relations whose home entity is the edited
            // one, keeps the earlier selection by ID when it still exists, and refills the
            // candidate combo box with that relation's away-entity attribute IDs.
            escapeChange = true;
            // 選択中のリレーションを保管
            string relationId = (string)_relationIdComboBox.SelectedItem;
            Entity.Relation selectRelation = null;

            // リレーション一覧 コンボボックス 作成
            _relationIdComboBox.BeginUpdate();
            // Filled in project.EntityRelationList order.
            _relationIdComboBox.Items.Clear();
            foreach (Entity.Relation r in project.EntityRelationList)
            {
                // 定義対象のエンティティを自表とするリレーションのみ追加
                if (r.HomeEntity != entity)
                {
                    continue;
                }

                _relationIdComboBox.Items.Add(r.Id);
                // 選択していたリレーションを保管
                if (r.Id == relationId)
                {
                    selectRelation = r;
                }
            }

            _relationIdComboBox.EndUpdate();

            // 選択していたリレーションを再描画
            // リレーションあり(連結先エンティティあり)
            if (selectRelation != null && selectRelation.AwayEntity != null)
            {
                // Reselects the same relation by ID after the rebuild.
                _relationIdComboBox.SelectedItem = selectRelation.Id;

                // 属性一覧 コンボボックス再描画
                _candidateComboBox.BeginUpdate();
                _candidateComboBox.Items.Clear();
                foreach (Entity.Attribute attribute in selectRelation.AwayEntity.AttributeList)
                {
                    _candidateComboBox.Items.Add(attribute.Id);
                }
                _candidateComboBox.EndUpdate();
            }
            else
            {
                // If the earlier relation is gone or has no away entity, candidates are emptied
                // and the relation combo box is left without a selection.
                _candidateComboBox.Items.Clear();
            }
            // The grid's relation column gets an empty first option, so a row can pick no
            // relation, followed by the same relation IDs as the combo box.
            if (_relationIdComboBox.Items.Count > 0)
            {
                // 連結キー列の選択肢を作成
                var items = new List<string> { "" };
                foreach (Entity.Relation r in project.EntityRelationList)
                {
                    if (r.HomeEntity != entity)
                    {
                        continue;
                    }

                    items.Add(r.Id);
                }
                // Options are replaced as a whole array on each refresh.
                _relationIdColumn.Options = items.ToArray();
            }
            else
            {
                // No options when the entity is home to no relation.
                _relationIdColumn.Options = null;
            }
            escapeChange = false;
        }

        // EntityForm - 一覧を再描画
        private void RefreshTreeView()
        {
            TreeNode previewNode = null;

            _entityTreeView.BeginUpdate();
            _entityTreeView.Nodes.Clear();
            foreach (Entity r in project.EntityList)
            {
                // Rebuilds every node from project.EntityList, keeping only IDs that contain the
                // filter.
                if (string.IsNullOrEmpty(entityFilter) || r.Id.IndexOf(entityFilter
                    , StringComparison.CurrentCultureIgnoreCase) != -1)
                {
                    var node = new TreeNode(r.Id);
                    // The Tag holds the Entity, which AfterSelect and SelectCurrentNode use to map
                    // nodes back to entities.
                    node.Tag = r;
                    node.Text = r.Id;
                    node.Name = r.Id;
                    if (r == entity)
                    {
                        previewNode = node;
                    }

                    if (r is SpecEntity)
                    {
                        // Spec entities are checked first, so one that also has a template still
                        // shows green; template-based ones show magenta.
                        node.ForeColor = Color.Green;
                    }
                    else if (r.Template != null)
                    {
                        node.ForeColor = Color.Magenta;
                    }

                    _entityTreeView.Nodes.Add(node);
                }
            }

            // Sorting by node text happens after all nodes are added; previewNode still refers to
            // the same node afterwards.
            _entityTreeView.Sort();

            _entityTreeView.EndUpdate();
            if (previewNode != null)
            {
                // Setting SelectedNode raises the select events; AfterSelect reaches SelectEntity
                // with the same entity, which returns at once, so no history entry is added.
                _entityTreeView.SelectedNode = previewNode;
            }
        }

        // EntityForm - 主キー コンボボックスを再描画
        private void RefreshPrimaryKeyTextBox()
        {
            // Attributes with a null ID are left out, so combo box indexes can differ from
            // AttributeList positions; the selection handler therefore looks attributes up by the
            // selected text.
            _primaryKeyComboBox.BeginUpdate();
            _primaryKeyComboBox.Items.Clear();
            foreach (Entity.Attribute a in entity.AttributeList)
            {
                if (a.Id != null)
                {
                    _primaryKeyComboBox.Items.Add(a.Id);
                }
            }

            // The primary key is shown by its ID.
            if (entity.PrimaryKey != null)
            {
                _primaryKeyComboBox.SelectedItem = entity.PrimaryKey.Id;
            }
            else
            {
                // Clears the text when the entity has no primary key.
                _primaryKeyComboBox.Text = "";
            }

            _primaryKeyComboBox.EndUpdate();
        }

        //****************************************************************
        // 履歴のイベント
        //****************************************************************

        // ツリー - マウスの戻る・進むボタンで前後のエンティティの履歴へ移動
        private void TreeView_MouseUp(object sender, MouseEventArgs e)
        {
            // The three panels share PreviewMouseInTree so the side buttons work over the tree,
            // the toolbar and the bottom button panel.
            PreviewMouseInTree(e);
        }

        // 上部パネル - マウスの戻る・進むボタンで前後のエンティティの履歴へ移動
        private void ToolbarPanel_MouseUp(object sender, MouseEventArgs e)
        {
            PreviewMouseInTree(e);
        }

        // 下部パネル - マウスの戻る・進むボタンで前後のエンティティの履歴へ移動
        private void ButtonPanel_MouseUp(object sender, MouseEventArgs e)
        {
            PreviewMouseInTree(e);
        }

        // マウスの戻る・進むボタンの判定
        private void PreviewMouseInTree(MouseEventArgs e)
        {
            // XButton1 moves back in the history and XButton2 moves forward.
            if (e.Button == MouseButtons.XButton1)
            {
                SelectHistoryItem(true);
                return;
            }
            if (e.Button == MouseButtons.XButton2)
            {
                SelectHistoryItem(false);
            }
        }

        // 履歴 - 前後のエンティティへ移動
        //     @param back true=戻る、false=進む
        private void SelectHistoryItem(bool back)
        {
            // Unsaved edits must be resolved first; if the user cancels, the history position is
            // not moved.
            if (!OnValidStates())
            {
                return;
            }
            Entity target = null;
            if (back)
            {
                target = _entityHistory.Back();
            }
            else
            {
                target = _entityHistory.Forward();
            }
            // A null result leaves the edited entity unchanged.
            if (target != null)
            {
                // Passes true so that moving through the history does not push a new entry.
                SelectEntity(target, true);
                // Syncs the tree with the entity just chosen; the AfterSelect this raises finds
                // the entity unchanged and returns early.
                SelectCurrentNode();
            }
        }

        // ツリー - 編集中のエンティティのノードを選択
        private void SelectCurrentNode()
        {
            // Only top-level nodes are searched, which are the only ones RefreshTreeView creates;
            // if the entity is filtered out no node is selected, but focus still moves to the
            // tree.
            foreach (TreeNode node in _entityTreeView.Nodes)
            {
                if (node.Tag == entity)
                {
                    _entityTreeView.SelectedNode = node;
                    node.EnsureVisible();
                    break;
                }
            }
            _entityTreeView.Focus();
        }

        //****************************************************************
        // 属性テーブルのメソッド
        //****************************************************************

        // EntityForm - 属性テーブルの列を作成
        private void InitializeAttributeColumns()
        {
            // Adds six columns in a fixed order, then freezes the first one so the attribute name
            // stays visible while scrolling. This runs from Load, before any refresh touches the
            // columns.
            _attributeColumn = _attributeTableGrid.AddColumn("attribute", "属性名", Model.DataTypes.String, ContextLayout.ControlKind.TextBox, 100, true);
            _dataTypeColumn = _attributeTableGrid.AddColumn("dataType", "データ型", Model.DataTypes.String, ContextLayout.ControlKind.DropDownList, 100, true);
            // Display names listed here are what RefreshAttributeTableGrid writes through
            // GetDataTypeDisplayName and StoreAttributeTableGrid reads back through
            // GetDataTypeByName.
            _dataTypeColumn.Options = Model.japaneseTypeNames;
            _notNullColumn = _attributeTableGrid.AddColumn("notnull", "必須", Model.DataTypes.Boolean, ContextLayout.ControlKind.CheckBox, 40, true, false);
            _relationIdColumn = _attributeTableGrid.AddColumn("relationId", "連結キー", Model.DataTypes.String, ContextLayout.ControlKind.ComboBox, 80, true);
            _relationAttributeColumn = _attributeTableGrid.AddColumn("relationAttr", "連結先属性", Model.DataTypes.String, ContextLayout.ControlKind.ComboBox, 80, true);
            _accessTypeColumn = _attributeTableGrid.AddColumn("accessType", "連結編集", Model.DataTypes.Boolean, ContextLayout.ControlKind.CheckBox, 60, true);
            _attributeTableGrid.SetFrozenColumns(1);
            // Default widths are scaled to the current DPI before the saved grid settings are
            // applied on the next line.
            _attributeTableGrid.ScaleColumns(CurrentAutoScaleDimensions);
            SettingManager.RestoreObject<TableGrid>("EntityForm.Attributes", _attributeTableGrid);
        }

        // EntityForm - 属性テーブルの内容をエンティティの属性へ反映
        private void StoreAttributeTableGrid()
        {
            // Used as a set: every current attribute is marked first, and each grid row still
            // carrying one unmarks it, so the marks left at the end are attributes whose rows were
            // deleted.
            var removedAttributes = new Dictionary<Entity.Attribute, bool>();
            List<Entity.Attribute> attrList;
            foreach (Entity.Attribute a in entity.AttributeList)
            {
                removedAttributes[a] = true;
            }
            attrList = new List<Entity.Attribute>();
            foreach (TableGrid.GridRow row in _attributeTableGrid.RowItems)
            {
                // Every row's Tag holds its Attribute, set when rows are filled or newly created
                // in RowActivated.
                Entity.Attribute a = (Entity.Attribute)row.Tag;
                string id = row.GetString(_attributeColumn);
                // An ID that fails IsStringClean is replaced by the value
                // entity.GetUniqueAttributeId derives from it.
                if (!Model.IsStringClean(id, false))
                {
                    id = entity.GetUniqueAttributeId(id);
                }
                a.Id = id;
                a.DataType = Model.GetDataTypeByName(row.GetString(_dataTypeColumn));
                a.IsNotNull = row.GetBoolean(_notNullColumn);
                // The primary key's relation settings are never changed from the grid; its row's
                // relation columns are ignored.
                if (a != entity.PrimaryKey)
                {
                    // An ID that matches no relation, including the empty option, clears the link
                    // below.
                    string relationId = row.GetString(_relationIdColumn);
                    string relationAttrId = row.GetString(_relationAttributeColumn);
                    bool editable = row.GetBoolean(_accessTypeColumn);
                    Entity.Relation relation = project.FindEntityRelation(relationId);
                    if (relation != null)
                    {
                        Entity.Attribute relationAttr;
                        // An empty relation-attribute cell links the relation with no target
                        // attribute.
                        if (!string.IsNullOrEmpty(relationAttrId))
                        {
                            relationAttr = relation.AwayEntity.GetAttribute(relationAttrId);
                        }
                        else
                        {
                            relationAttr = null;
                        }
                        a.SetRelation(relation, relationAttr);
                        a.IsRelationEditable = editable;
                    }
                    else
                    {
                        // Without a relation the editable flag is also reset, so it cannot survive
                        // on an unlinked attribute.
                        a.ClearRelation();
                        a.IsRelationEditable = false;
                    }
                }
                if (removedAttributes.ContainsKey(a))
                {
                    removedAttributes.Remove(a);
                }
                attrList.Add(a);
            }
            // The list follows grid row order: attributes A, B, C shown as rows C, A give [C, A],
            // and B is then passed to RemoveAttribute.
            entity.AttributeList = attrList;
            foreach (KeyValuePair<Entity.Attribute, bool> pair in removedAttributes)
            {
                entity.RemoveAttribute(pair.Key);
            }
        }

        // EntityForm - 属性テーブルを再描画
        private void RefreshAttributeTableGrid()
        {
            // With no entity the grid is emptied and redrawn, and the attribute count label is
            // left as it was.
            if (entity == null)
            {
                _attributeTableGrid.ClearRows();
                _attributeTableGrid.RefreshView();
                return;
            }
            _attributeTableGrid.ClearRows();
            foreach (Entity.Attribute a in entity.AttributeList)
            {
                TableGrid.GridRow row = _attributeTableGrid.AppendRow();
                // Row colours take the first match in this order: template, primary key,
                // referenced, linked by a relation.
                if (a.IsTemplate)
                {
                    row.BackColor = Color.WhiteSmoke;
                }
                else if (a.IsPrimaryKey)
                {
                    row.BackColor = Color.LightBlue;
                }
                else if (a.IsReferenced)
                {
                    row.BackColor = Color.FromArgb(204, 255, 204);
                }
                else if (a.HasRelation)
                {
                    row.BackColor = Color.Honeydew;
                }
                row.Tag = a;
                row[_attributeColumn] = a.Id;
                row[_dataTypeColumn] = Model.GetDataTypeDisplayName(a.DataType);
                row[_notNullColumn] = a.IsNotNull;
                // Each linked row gets its own candidate editor, listing only away-entity
                // attributes of the matching data type; unlinked rows get no editor.
                TableGrid.GridCell cell = row.GetCell(_relationAttributeColumn);
                if (a.HasRelation)
                {
                    cell.Editor = CreateCandidateEditor(a.Relation, a);
                    row[_relationAttributeColumn] = a.LinkAttribute.Id;
                    row[_relationIdColumn] = a.Relation.Id;
                    row[_accessTypeColumn] = a.IsRelationEditable;
                }
                else
                {
                    cell.Editor = null;
                    row[_relationAttributeColumn] = null;
                    row[_relationIdColumn] = null;
                    row[_accessTypeColumn] = false;
                }
            }
            _attributeTableGrid.RefreshView();
            // Counts every attribute in the list, named or not.
            _entityConnectAttributeText.Text = "属性数: " + entity.AttributeList.Count;
        }

        // EntityForm - 連結先属性の選択エディタを作成
        private GridBase.ComboCellEditor CreateCandidateEditor(Entity.Relation relation, Entity.Attribute attribute)
        {
            // The editor's Items may be null when no candidate matches.
            var editor = new GridBase.ComboCellEditor();
            editor.Items = GetRelationCandidateIds(relation, attribute);
            return editor;
        }

        // EntityForm - 連結先属性の候補を取得
        //     @param relation リレーション
        //     @param attribute 連結元の属性（IDが未入力の場合は型を問わない）
        //     @return 候補の属性ID一覧、候補がなければnull
        internal static string[] GetRelationCandidateIds(Entity.Relation relation, Entity.Attribute attribute)
        {
            // Without an away entity there are no candidates at all.
            Entity awayEntity = relation.AwayEntity;
            if (awayEntity == null)
            {
                return null;
            }
            // An attribute with no ID yet accepts every type. Otherwise the type must match: for a
            // String attribute and away attributes Code (String), Qty (Integer) and Name (String),
            // the result is ["Code", "Name"].
            bool anyType = string.IsNullOrEmpty(attribute.Id);
            Model.DataTypes dataType = attribute.DataType;
            var ids = new List<string>(awayEntity.AttributeList.Count);
            foreach (Entity.Attribute a in awayEntity.AttributeList)
            {
                if (anyType || a.DataType == dataType)
                {
                    ids.Add(a.Id);
                }
            }
            // Returns null rather than an empty array when nothing matches.
            if (ids.Count > 0)
            {
                return ids.ToArray();
            }
            return null;
        }

        //****************************************************************
        // 属性テーブルのイベント
        //****************************************************************

        // EntityForm - 属性テーブル - 削除前
        private void AttributeTableGrid_RowDeleting(TableGrid.GridRow row, CancelEventArgs e)
        {
            // Runs before the grid removes a row; setting e.Cancel keeps the row. Rows without an
            // attribute in their Tag are deleted with no checks.
            if (row.Tag == null)
            {
                return;
            }

            // 属性オブジェクト
            Entity.Attribute a = (Entity.Attribute)row.Tag;
            if (a == null)
            {
                return;
            }

            // 主キー属性は削除不可
            if (a.IsPrimaryKey)
            {
                // Primary-key and template attributes are refused outright, before anything else
                // is checked.
                Startup.ShowWarning(LocalizedMessage.CreateMessage("「{0}」属性は、主キーのため削除できません。", new object[] { a.Id }), this);
                e.Cancel = true;
                return;
            }

            // テンプレート属性は削除不可
            if (a.IsTemplate)
            {
                Startup.ShowWarning(LocalizedMessage.CreateMessage("「{0}」属性は、テンプレートの一部であるため削除できません。", new object[] { a.Id }), this);
                e.Cancel = true;
                return;
            }

            // 削除できない項目の一覧
            string refList = "";
            // 一緒に削除される項目の一覧
            string onlyContextInfo = "";

            // コンテキスト側で使われているかチェック
            foreach (Context c2 in entity.Contexts)
            {
                // For each context built on this entity, finds the property bound to the
                // attribute; each found one becomes a line of text.
                Context.Property p = c2.GetProperty(a);
                if (p != null)
                {
                    string buf = "\n・「" + c2.Id + "」コンテキストの「" + p.Id + "」";
                    // Properties that project.CanRemove rejects block the deletion; every found
                    // property, removable or not, is also listed for the confirmation asked later.
                    if (!project.CanRemove(p, false))
                    {
                        refList += buf;
                    }

                    onlyContextInfo += buf;
                }
            }

            // TrimStart drops the newline in front of the first listed entry.
            if (refList.Length > 0)
            {
                Startup.ShowWarning(LocalizedMessage.CreateMessage("「{0}」属性は、対応する次の項目が使われているため、削除できません。", new object[] { a.Id }), refList.TrimStart(), Text);
                e.Cancel = true;
                return;
            }

            // エンティティ内部連結で使われていたらエラー
            foreach (Entity.Relation r in project.EntityRelationList)
            {
                // An attribute used as either the home or the away attribute of any relation in
                // the project blocks the deletion.
                if (r.HomeAttribute == a)
                {
                    refList += "\n・「" + r.HomeEntity.Id + "」エンティティの「" + r.Id + "」";
                }

                if (r.AwayAttribute == a)
                {
                    refList += "\n・「" + r.HomeEntity.Id + "」エンティティの「" + r.Id + "」";
                }
            }

            if (refList.Length > 0)
            {
                Startup.ShowWarning(LocalizedMessage.CreateMessage("「{0}」属性は、次のエンティティ内部連結で連結されているため、削除できません。", new object[] { a.Id }), refList.TrimStart(), Text);
                e.Cancel = true;
                return;
            }

            // The confirmation appears only when some context property would be deleted along with
            // the attribute; answering No keeps the row.
            if (onlyContextInfo.Length > 0 && !Startup.AskYesNo(LocalizedMessage.CreateMessage("「{0}」属性に対応する次の項目も削除されます。よろしいですか?", new object[] { a.Id }), onlyContextInfo.TrimStart(), Text, true, "削除"))
            {
                e.Cancel = true;
                return;
            }

            // Set only after every check has passed and the deletion goes ahead.
            isTouched = true;
        }

        // EntityForm - 属性テーブル - 新規作成
        //     @param row 属性テーブルの作成中の行オブジェクト
        private void AttributeTableGrid_RowActivated(TableGrid.GridRow row)
        {
            // 定義対象のエンティティがない
            if (entity == null)
            {
                // A new row cannot exist without an entity, so it is removed again.
                Startup.ShowWarning((LocalizedMessage)"まず新規ボタンでエンティティを定義してください。", this);
                _attributeTableGrid.RemoveRow(row);
                return;
            }

            // 定義中のエンティティの属性を作成
            Entity.Attribute a = entity.CreateAttribute();
            // The fresh attribute rides in the row's Tag, which StoreAttributeTableGrid later
            // writes the row's cells into.
            row.Tag = a;

            isTouched = true;
        }

        // EntityForm - 属性テーブル - 値変更
        private void AttributeTableGrid_CellActivated(TableGrid.GridRow row, TableGrid.GridColumn column)
        {
            // Rows not yet backed by an attribute are ignored.
            if (row.Tag == null)
            {
                return;
            }

            // 属性オブジェクト
            Entity.Attribute a = (Entity.Attribute)row.Tag;

            // Suppresses change handlers while the cell below is rewritten; reset after the
            // branch.
            escapeChange = true;

            // Only a change of the relation ID cell needs work: the same row's relation-attribute
            // cell must follow the new relation.
            if (column == _relationIdColumn)
            {
                // 連結キーのリレーションID
                string relationId = row.GetString(_relationIdColumn);

                // 定義対象のリレーション
                Entity.Relation r = project.FindEntityRelation(relationId);
                TableGrid.GridCell cell = row.GetCell(_relationAttributeColumn);
                // リレーションあり
                if (r != null && r.AwayEntity != null)
                {
                    Entity m = r.AwayEntity;
                    // Candidates are filtered by this attribute's data type, as in
                    // GetRelationCandidateIds.
                    cell.Editor = CreateCandidateEditor(r, a);
                    // The old value is kept only if the new away entity has an attribute with that
                    // ID: switching to a relation whose entity lacks "CustomerId" empties the
                    // cell.
                    Entity.Attribute ma = m.GetAttribute(Model.CastString(cell.Value));
                    if (ma != null)
                    {
                        cell.Value = ma.Id;
                    }
                    else
                    {
                        cell.Value = "";
                    }
                }
                else
                {
                    // An ID without a relation or away entity leaves the cell with no editor and
                    // no value.
                    cell.Editor = null;
                    cell.Value = "";
                }
            }

            // Any cell change, relation or not, counts as an unsaved edit.
            escapeChange = false;
            isTouched = true;
        }

        // EntityForm - 属性テーブル - 変更
        private void AttributeTableGrid_Changed()
        {
            // Any other grid change is recorded as an unsaved edit too.
            isTouched = true;
        }

        //****************************************************************
        // ボタンのイベント
        //****************************************************************

        // EntityForm - 属性定義情報を検証登録
        //     @return 成功可否 true=成功、false=失敗
        private bool ValidateAndRegisterAttributeDefinitions()
        {
            // 定義対象のエンティティがない場合では、チェックをせず終了する
            if (entity == null)
            {
                // With no entity there is nothing to store, so callers may go on as if
                // registration succeeded.
                return true;
            }

            // 属性テーブルの内容を反映
            StoreAttributeTableGrid();

            // 検証
            bool isPrimary = false;
            // Rebuilt from the stored attributes: named ones are kept, unnamed ones are kept only
            // when they can take a name from their linked attribute, and the rest are dropped
            // here.
            List<Entity.Attribute> attrList = new List<Entity.Attribute>();
            foreach (Entity.Attribute a in entity.AttributeList)
            {
                // 属性IDが入力されていない場合は、連結先属性から名前を決める
                if (string.IsNullOrEmpty(a.Id))
                {
                    // Rows ["Code", "" linked to a Name attribute, "" unlinked] become [Code,
                    // Name], the linked one named through GetUniqueAttributeId.
                    if (a.LinkAttribute != null)
                    {
                        string id = entity.GetUniqueAttributeId(a.LinkAttribute.Id);
                        a.Id = id;
                        attrList.Add(a);
                    }
                }
                else
                {
                    // Named attributes are always kept; only they can confirm that the primary key
                    // survived.
                    attrList.Add(a);
                    // 主キー属性のチェック
                    if (a == entity.PrimaryKey)
                    {
                        isPrimary = true;
                    }
                }
            }

            // The pruning above is already applied to the entity even if a later check fails.
            entity.AttributeList = attrList;
            // A primary key whose attribute was dropped is cleared.
            if (isPrimary == false)
            {
                entity.SetPrimaryKey(null);
            }

            // 属性が何もない
            if (entity.AttributeList.Count == 0)
            {
                // An entity needs at least one attribute; isTouched stays set, so the user is
                // asked again later.
                Startup.ShowWarning((LocalizedMessage)"属性を設定してください。", this);
                return false;
            }

            // 属性IDに重複がある
            if (!CheckForDuplicate())
            {
                // Every ID is non-empty here because unnamed attributes were pruned or named
                // above.
                return false;
            }

            // カウンター
            if (int.TryParse(_entityCountTextBox.Text, out int count))
            {
                // Text that is not an integer, such as "12a", leaves AutoNumberValue unchanged.
                entity.AutoNumberValue = count;
            }
            // Format and reset flag are copied as entered, without checks.
            entity.AutoNumberFormat = _entityFormatTextBox.Text;
            entity.IsClearAutoNumber = _entityCounterInitializeCheckBox.Checked;

            // 定義中のエンティティで検証
            try
            {
                // Validate reports problems by throwing; the error is shown with its code and
                // isTouched stays true so the user is prompted again.
                entity.Validate();
            }
            catch (Exception ex)
            {
                Startup.ShowError("CTG-47X", "定義内容の検証", ex);
                isTouched = true;
                return false;  // 失敗
            }

            // Only after success: contexts are refreshed, the project is marked dirty, the edit
            // flag is cleared and the main form layout is rebuilt.
            project.RefreshContexts();
            project.MarkDirty();

            // 編集状態クリア
            isTouched = false;

            project.DataHub.GetService<MainFormService>().RebuildLayout();
            return true;  // 成功
        }

        // EntityForm - 属性名の重複チェック
        private bool CheckForDuplicate()
        {
            // Names are compared ignoring case in the current culture, so "Code" and "code"
            // collide; the first repeated name is reported.
            Dictionary<string, bool> dic = new Dictionary<string, bool>(StringComparer.CurrentCultureIgnoreCase);
            foreach (Entity.Attribute a in entity.AttributeList)
            {
                if (dic.ContainsKey(a.Id))
                {
                    Startup.ShowWarning((LocalizedMessage)("属性名が重複しています。" + a.Id), this);
                    return false;
                }

                // The bool value is unused; only the keys matter.
                dic.Add(a.Id, true);
            }

            return true;
        }

        // EntityForm - 登録ボタン
        //     属性定義情報を検証登録し、自身フォームを「OK」で閉じる
        private void RegisterButton_Click(object sender, EventArgs e)
        {
            // The form closes with OK only when registration succeeds; otherwise it stays open on
            // the warning.
            if (ValidateAndRegisterAttributeDefinitions())
            {
                DialogResult = DialogResult.OK;

                Close();
            }
        }

        // EntityForm - 適用ボタン
        //     属性定義情報を検証登録し、自身フォームを再描画
        private void ApplyButton_Click(object sender, EventArgs e)
        {
            // On success everything is redrawn, because registration may have renamed, dropped or
            // reordered attributes.
            if (ValidateAndRegisterAttributeDefinitions())
            {
                RefreshTreeView();
                RefreshEntityEditArea();
                RefreshAttributeTableGrid();
            }
        }

        // EntityForm - 閉じるボタン
        private void CloseButton_Click(object sender, EventArgs e)
        {
            // Close still runs FormClosing, which asks about unsaved edits.
            Close();
        }

        // EntityForm - 新規ボタン
        //     エンティティを新規定義し、エンティティ一覧を再描画
        private void NewEntityButton_Click(object sender, EventArgs e)
        {
            // 定義中のエンティティの属性定義情報
            if (!OnValidStates())
            {
                // Pending edits on the current entity are resolved before it is replaced.
                return;
            }

            // エンティティの名前を入力
            string id = InputEntityId("エンティティ1");
            // The suggested name is made unique by InputEntityId; a cancelled prompt leaves
            // everything as it was.
            if (id == null)
            {
                return;
            }

            // 新規エンティティを追加
            entity = new Entity(project);
            entity.Id = id;
            // The new entity is added to the project at once and becomes the edited one.
            project.EntityList.Add(entity);

            // The tree is rebuilt with the new node selected; AfterSelect then finds the entity
            // unchanged.
            RefreshTreeView();
            RefreshAttributeTableGrid();
            RefreshEntityEditArea();
        }

        // EntityForm - 複製ボタン
        //     同じ属性を持つエンティティを新規定義し、エンティティ一覧を再描画
        private void DuplicateButton_Click(object sender, EventArgs e)
        {
            // Also reached from the tree's context menu, which can fire with no entity.
            if (entity == null)
            {
                return;
            }

            // 定義中のエンティティの属性定義情報
            if (!OnValidStates())
            {
                return;
            }

            // 複製先のエンティティ名を入力
            string id = InputEntityId(entity.Id);
            // The prompt starts from a unique name derived from the current ID.
            if (id == null)
            {
                return;
            }

            // エンティティのコピー
            var copyEntity = new Entity(project);
            // The copy is filled from the current entity by Entity.Copy before it gets the new ID.
            copyEntity.Copy(entity);

            copyEntity.Id = id;
            // The copy, not the original, becomes the edited entity.
            entity = copyEntity;
            project.EntityList.Add(entity);

            RefreshTreeView();
            RefreshAttributeTableGrid();
            RefreshEntityEditArea();
        }

        // EntityForm - 削除ボタン
        //     エンティティを削除し、エンティティ一覧を再描画
        private void DeleteButton_Click(object sender, EventArgs e)
        {
            if (entity == null)
            {
                return;
            }

            // 削除可能かチェック
            if (!project.CanRemove(entity, true))
            {
                // project.CanRemove decides first; a refusal stops here without any further
                // prompt.
                return;
            }

            string refList = "";

            // エンティティに紐づくコンテキストがあるかどうか チェック
            bool confirmResult;
            // Contexts built on this entity are listed, because the confirmation states they will
            // be deleted along with it.
            foreach (Context c2 in project.ContextClassList)
            {
                if (c2.EntityClass == entity)
                {
                    refList += "\n・「" + c2.Id + "」コンテキスト";
                }
            }

            confirmResult = false;
            // エンティティに紐づくのが何もない
            if (refList.Length == 0)
            {
                // With no dependent context a plain confirmation names the entity; otherwise the
                // message lists the contexts.
                confirmResult = Startup.AskConfirmOrCancel((LocalizedMessage)"次のエンティティを削除しますか?", entity.Id, Text, true, "削除");
            }
            // エンティティに紐づくのがある
            else
            {
                confirmResult = Startup.AskConfirmOrCancel((LocalizedMessage)("「" + entity.Id + "」エンティティを削除すると、対応付けられた次のコンテキストも削除されます。\n削除しますか?"), refList, Text, true, "削除");
            }

            if (!confirmResult)
            {
                return;
            }

            // 削除
            project.RemoveEntity(entity);
            // The removal is recorded as a project change, and any unsaved edits on the deleted
            // entity are discarded.
            project.MarkDirty();

            // 編集状態クリア
            isTouched = false;

            // Both references are cleared so SetEntityToDefault cannot pick the deleted entity
            // again.
            CurrentEntity = null;
            LastEntity = null;

            // 再描画
            RefreshTreeView();
            // The tree was rebuilt while entity was null, so no node is selected for the entity
            // chosen here.
            SetEntityToDefault();
            RefreshAttributeTableGrid();
            RefreshEntityEditArea();
        }

        // EntityForm - 名前変更ボタン
        //     エンティティのIDの名前を変更
        private void ChangeIdButton_Click(object sender, EventArgs e)
        {
            // エンティティの名前を入力
            string id = InputEntityId(null);
            // Renames the edited entity, then runs the full registration.
            if (id == null)
            {
                return;
            }

            // The ID is assigned before validation runs.
            entity.Id = id;

            // 検証
            if (ValidateAndRegisterAttributeDefinitions())
            {
                // Only after a successful registration is the tree rebuilt with the new name.
                RefreshTreeView();
            }
        }

        //****************************************************************
        // ツリーのイベント
        //****************************************************************

        // ツリー - ノード選択
        //     @param sender イベントを発生させたオブジェクト
        //     @param e イベント発生のソース
        private void TreeView_AfterSelect(object sender, TreeViewEventArgs e)
        {
            // Tag holds the node's Entity; a null result clears the edited entity.
            Entity r = e.Node.Tag as Entity;
            // エンティティ更新
            SelectEntity(r, false);
        }

        // 編集対象のエンティティを切り替え
        //     @param target 新しい編集対象
        //     @param fromHistory 履歴からの移動の場合true（履歴に積まない）
        private void SelectEntity(Entity target, bool fromHistory)
        {
            // A no-op for the same entity; needed because rebuilding or reselecting the tree
            // raises AfterSelect again for it.
            if (target == entity)
            {
                return;
            }
            entity = target;
            // Navigating through history passes fromHistory true so nothing is pushed.
            if (!fromHistory && entity != null)
            {
                _entityHistory.Push(entity);
            }
            RefreshEntityEditArea();
            // Ends any open cell edit before the rows are rebuilt for the new entity.
            _attributeTableGrid.EndEdit();
            RefreshAttributeTableGrid();
        }

        // ツリー - 選択前
        //     編集中の内容を確認し、キャンセルされたら選択を変えない
        private void TreeView_BeforeSelect(object sender, TreeViewCancelEventArgs e)
        {
            // 現状態をチェック
            if (!OnValidStates())
            {
                // Cancelling the unsaved-edit prompt keeps the old node selected.
                e.Cancel = true;
            }
        }

        // ツリー - エンティティのテキストの入力
        //     一覧エディット「エンティティの名前の変更」
        //     @param sender イベントを発生させたオブジェクト
        //     @param e イベント発生のソース
        private void TreeView_AfterLabelEdit(object sender, NodeLabelEditEventArgs e)
        {
            // 空の場合は入力を受け付けない
            if (string.IsNullOrEmpty(e.Label))
            {
                // An empty label, or the null label the tree reports when editing is cancelled,
                // keeps the old name.
                e.CancelEdit = true;
                return;
            }

            // 選択エンティティ
            var selectEntity = e.Node.Tag as Entity;

            // エンティティのIDと同じ入力の場合は変更しない
            if (selectEntity.Id == e.Label)
            {
                // The untrimmed label is compared here, while the trimmed one is checked and
                // stored below.
                return;
            }

            // 変更後のエンティティ名
            string newId = e.Label.Trim();

            // 名前のチェック
            if (!InputEntityName_CheckString(newId, entity))
            {
                // Runs the same checks as the input dialog, with the edited entity allowed to keep
                // its own name.
                e.CancelEdit = true;
                return;
            }

            // 警告「次のエンティティ名に変更しますか?」
            if (!Startup.AskConfirmOrCancel((LocalizedMessage)"次のエンティティ名に変更しますか?", newId, Text, true, "変更"))
            {
                // Cancelling the confirmation restores the old node text.
                e.CancelEdit = true;
                return;
            }

            // エンティティのIDの更新
            selectEntity.Id = newId;

            // The node keeps the typed label as its text; the edit area is redrawn so the title
            // shows the new ID.
            RefreshEntityEditArea();
        }

        //****************************************************************
        // 定義中のエンティティのメソッド
        //****************************************************************

        // エンティティ - 主キー選択変更
        private void primaryKeyComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            // 再描画中は処理しない
            if (escapeChange)
            {
                // Ignores the selection changes made while the combo box is refilled.
                return;
            }

            if (entity == null)
            {
                return;
            }

            // An index outside the attribute count is ignored.
            if (_primaryKeyComboBox.SelectedIndex < 0 || entity.AttributeList.Count <= _primaryKeyComboBox.SelectedIndex)
            {
                return;
            }

            // エンティティの属性(一覧は名前のない属性を飛ばしているので、名前で引く)
            Entity.Attribute a = entity.GetAttribute((string)_primaryKeyComboBox.SelectedItem);
            // Looked up by the selected text, because the list skips unnamed attributes.
            if (a == null)
            {
                return;
            }

            // When the entity already has data rows, the change is confirmed first.
            if (entity.DataList.Count > 0)
            {
                // 警告メッセージ「主キーを変更すると、主キーが重複する行は削除されます。変更しますか?」
                if (!Startup.AskYesNo((LocalizedMessage)"主キーを変更すると、主キーが重複する行は削除されます。変更しますか?", null, Text, true, "変更"))
                {
                    // Answering No puts the old key back under escapeChange so this handler does
                    // not run again; with no previous key, the combo box keeps the new selection.
                    escapeChange = true;
                    // 主キーを元に戻す
                    if (entity.PrimaryKey != null)
                    {
                        _primaryKeyComboBox.SelectedItem = entity.PrimaryKey.Id;
                    }
                    escapeChange = false;
                    return;
                }
            }

            // Grid edits are copied onto the attributes first so the key is set on the current
            // attribute objects; this call always returns true.
            if (!PreviewValidationState())
            {
                return;
            }

            // 選択中の属性を主キーに
            entity.SetPrimaryKey(a);

            // The key change counts as an unsaved edit until registration.
            isTouched = true;
        }

        // エンティティ - 兄弟コンテキスト
        //     編集中のエンティティでコンテキストを定義
        private void ContextDefinitionButton_Click(object sender, EventArgs e)
        {
            // Opens the context dialog modally with the edited entity preset.
            new ContextForm(project) { CurrentEntity = entity }.ShowDialog(this);
        }

        // エンティティ - インデックス
        private void IndexesButton_Click(object sender, EventArgs e)
        {
            // 定義中のエンティティの属性定義情報
            if (!PreviewValidationState())
            {
                // Stores grid edits without validation so the index dialog works with the current
                // attributes.
                return;
            }

            // The index dialog edits the entity directly.
            var indexForm = new EntityIndexForm(entity);
            indexForm.ShowDialog();
        }

        // エンティティ - インポート
        private void EntityImportButton_Click(object sender, EventArgs e)
        {
            // 定義中のエンティティの属性定義情報
            if (!OnValidStates())
            {
                // Pending edits are resolved first, since the import ends by resetting the edited
                // entity.
                return;
            }

            // This local is not changed anywhere, so the else-if branch below is taken whenever
            // the project has no app templates.
            DialogResult keepCurrentEntityAttributes = DialogResult.No;

            // アプリテンプレートがあればインポート画面を表示
            if (project.AppTemplateList.Count > 0)
            {
                // With app templates the import dialog opens with no source project loaded.
                EntityImport(null);
            }
            else if (keepCurrentEntityAttributes == DialogResult.No)
            {
                // インポートするファイルの選択
                string inputFile = ImportForm.ShowOpenFileDialog("", false);

                // ファイル選択ダイアログがキャンセル
                if (inputFile == null)
                {
                    // Cancelling the file dialog returns before the reset below.
                    return;
                }

                // 選択されたインポートファイルの拡張子を小文字に変換
                string inputFileExtSmall = Path.GetExtension(inputFile).ToLower();

                // The extension is lower-cased, so ".CSV" matches; other extensions import nothing
                // but still reach the reset.
                if (!string.IsNullOrEmpty(inputFileExtSmall))
                {
                    if (inputFileExtSmall == ".csv")
                    {
                        // テキストファイル
                        ImportCsv(inputFile);
                    }
                    else if (inputFileExtSmall == ".ctp" || inputFileExtSmall == ".ctt")
                    {
                        // Contexer (Project or Template)
                        ImportProjectOrTemplate(inputFile);
                    }
                }
            }

            // Every import path that did not return early ends here: entities are reset, the
            // edited entity is dropped, a default is chosen and everything is redrawn.
            project.ResetEntities();

            entity = null;
            SetEntityToDefault();
            RefreshTreeView();
            RefreshEntityEditArea();
            RefreshAttributeTableGrid();
        }

        // エンティティ - インポート - Contexer定義ファイル
        //     @param inputFile 定義ファイルのパス
        private void ImportProjectOrTemplate(string inputFile)
        {
            ProjectImporter importer = project.DataHub.GetService<ProjectImporter>();
            // The wait cursor is shown only while the file is read.
            this.Cursor = Cursors.WaitCursor;
            Project importProject = importer.ReadProject(inputFile);
            this.Cursor = Cursors.Default;

            // A null result ends without showing the import dialog.
            if (importProject == null)
            {
                return;
            }

            EntityImport(importProject);
        }

        // エンティティ - インポート - インポート画面を表示
        private bool EntityImport(Project importProject)
        {
            // The dialog is disposed when the using block ends, whatever the result.
            using (ImportForm dialog = new ImportForm())
            {
                dialog.TargetName = "エンティティ";
                dialog.SourceProject = this.project;
                // ImportForm calls back Enumerate and Import on this form.
                dialog.Enumerator = this;
                // Only a project read from a file is loaded; otherwise the dialog starts without
                // one.
                if (importProject != null)
                {
                    dialog.LoadProject(importProject);
                }
                // True only when the dialog closes with OK.
                return dialog.ShowDialog() == DialogResult.OK;
            }
        }

        // エンティティ - インポート - CSVファイルのインポート
        //     @param inputFile CSV定義ファイル
        private void ImportCsv(string inputFile)
        {
            // Each record is read as entity name, attribute ID (trimmed) and data type name; extra
            // fields are ignored.
            using (TextFieldParser parser = CsvReader.OpenCsvParser(inputFile))
            {
                while (!parser.EndOfData)
                {
                    // フィールド配列を取得
                    string[] fields;
                    // A parse error shows a message and stops; records read before it stay
                    // imported, but the project is not marked dirty.
                    try
                    {
                        fields = parser.ReadFields();
                    }
                    catch (Exception ex)
                    {
                        Startup.ShowError("CTG-48X", "CSVファイルの読み込み", ex);
                        return;
                    }
                    // Records with fewer than three fields are skipped.
                    if (fields.Length < 3)
                    {
                        continue;
                    }

                    // 1フィールド目（エンティティ名）
                    string scopeName = fields[0];

                    // 2フィールド目（属性ID）
                    string attributeId = fields[1].Trim();

                    // 3フィールド目（データ型）
                    string optionalDataType = fields[2];

                    // Records with an empty entity name or attribute ID, or an entity name
                    // starting with "%", are skipped: "%Customer,Code,X" imports nothing.
                    if (string.IsNullOrEmpty(scopeName) || string.IsNullOrEmpty(attributeId) || scopeName.StartsWith("%"))
                    {
                        continue;
                    }

                    // エンティティを定義
                    Entity entity = project.GetEntity(scopeName);
                    // This local entity shadows the form's field, so the edited entity is not
                    // changed here; missing entities are created by name.
                    if (entity == null)
                    {
                        entity = project.AddEntity(scopeName);
                    }

                    // 属性を定義
                    Entity.Attribute attribute = entity.GetAttribute(attributeId);
                    // Existing attributes are left alone, keeping their data type even if the
                    // record names another.
                    if (attribute == null)
                    {
                        attribute = entity.AddAttribute();
                        attribute.Id = attributeId;
                        // An empty type field leaves the new attribute's default data type.
                        if (!string.IsNullOrEmpty(optionalDataType))
                        {
                            attribute.DataType = Model.GetDataTypeByName(optionalDataType);
                        }
                    }
                }
            }

            // Marked dirty once after all records have been read.
            project.MarkDirty();
        }

        // ツリー右クリックメニュー - 名前の変更
        private void CmTree_Rename_Click(object sender, EventArgs e)
        {
            // Does nothing without a selected node.
            if (_entityTreeView.SelectedNode == null)
            {
                return;
            }
            // Starts in-place label editing; TreeView_AfterLabelEdit checks and applies the
            // result.
            _entityTreeView.SelectedNode.BeginEdit();
        }

        // EntityForm - 編集中の内容の確認
        //     修正されていれば登録するかを問い合わせる
        //     @return 続行してよければtrue
        private bool OnValidStates()
        {
            // Returns true when there are no unsaved edits. Yes registers them, No discards the
            // flag and Cancel does nothing; both Cancel and a failed registration leave isTouched
            // set, so the caller is told to stop.
            if (isTouched && entity != null)
            {
                DialogResult result = Startup.AskYesNoCancel((LocalizedMessage)"次の定義内容が修正されています。\n登録しますか?", entity.Id, Text, "登録");
                // Registration clears isTouched only on success.
                if (result == DialogResult.Yes)
                {
                    ValidateAndRegisterAttributeDefinitions();
                }
                else if (result == DialogResult.No)
                {
                    // Discarding only clears the flag; the grid is not reloaded here, so it shows
                    // the unsaved values until the next refresh.
                    isTouched = false;
                }
                // Still set means Cancel or a failed registration.
                if (isTouched)
                {
                    return false;
                }
            }
            return true;
        }

        // EntityForm - 編集中の内容を登録せずに属性へ反映
        private bool PreviewValidationState()
        {
            // Copies grid edits onto the attributes without validation or registration, and clears
            // the flag because the entity now matches the grid.
            if (isTouched && entity != null)
            {
                StoreAttributeTableGrid();
                isTouched = false;
            }
            // Always returns true, so callers never stop on it.
            return true;
        }

        // エンティティ - 連結キー
        //     連結キーを定義
        private void RelationKeyButton_Click(object sender, EventArgs e)
        {
            // The dialog opens on the relation used by the current grid row, if that row has one.
            var dialog = new RelationEditDialog(project, entity);
            TableGrid.GridRow row = _attributeTableGrid.CurrentRow;
            if (row != null)
            {
                string relationId = row.GetString(_relationIdColumn);
                Entity.Relation relation = project.FindEntityRelation(relationId);
                if (relation != null)
                {
                    dialog.SetRelation(relation);
                }
            }
            // The grid and edit area are redrawn only when the dialog closes with OK.
            if (dialog.ShowDialog() != DialogResult.OK)
            {
                return;
            }
            RefreshAttributeTableGrid();
            RefreshEntityEditArea();
        }

        // 連結属性パネル - 追加ボタン
        private void AddRelAttrButton_Click(object sender, EventArgs e)
        {
            // Needs a selected relation with an away entity and a selected candidate attribute;
            // any gap ends quietly.
            if (_relationIdComboBox.SelectedItem == null)
            {
                return;
            }
            Entity.Relation relation = GetSelectedRelation();
            if (relation == null || relation.AwayEntity == null)
            {
                return;
            }
            if (_candidateComboBox.SelectedItem == null)
            {
                return;
            }
            string attrId = (string)_candidateComboBox.SelectedItem;
            Entity.Attribute awayAttribute = relation.AwayEntity.GetAttribute(attrId);
            if (awayAttribute == null)
            {
                return;
            }
            // The new attribute takes the away attribute's ID and is linked to it through the
            // selected relation.
            entity.AddAttribute(awayAttribute.Id).SetRelation(relation, awayAttribute);
            // The candidate selection is cleared so the same attribute is not added twice by
            // accident.
            _candidateComboBox.SelectedItem = null;
            RefreshAttributeTableGrid();
        }

        // 連結属性パネル - 連結キー選択変更
        private void RelationIdComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Unlike the grid editor, this list is not filtered by data type: every away-entity
            // attribute is offered.
            if (_relationIdComboBox.SelectedItem == null)
            {
                return;
            }
            Entity.Relation relation = GetSelectedRelation();
            if (relation == null || relation.AwayEntity == null)
            {
                return;
            }
            // The candidate list is replaced, not merged.
            _candidateComboBox.BeginUpdate();
            _candidateComboBox.Items.Clear();
            foreach (Entity.Attribute a in relation.AwayEntity.AttributeList)
            {
                _candidateComboBox.Items.Add(a.Id);
            }
            _candidateComboBox.EndUpdate();
        }

        // 連結属性パネル - 選択中のリレーションを取得
        private Entity.Relation GetSelectedRelation()
        {
            // Returns the first relation in the project with the selected ID, or null when none
            // matches.
            string relationId = (string)_relationIdComboBox.SelectedItem;
            Entity.Relation result = null;
            foreach (Entity.Relation r in project.EntityRelationList)
            {
                if (r.Id == relationId)
                {
                    result = r;
                    break;
                }
            }
            return result;
        }

        // 検索テキスト - 入力でツリーを絞り込み
        private void SearchTextBox_TextChanged(object sender, EventArgs e)
        {
            // The gray colour marks the placeholder, whose text must not become a filter.
            if (_searchTextBox.ForeColor == SystemColors.GrayText)
            {
                return;
            }
            // Every keystroke rebuilds the tree with the new filter.
            entityFilter = _searchTextBox.Text.Trim();
            RefreshTreeView();
        }

        // 検索テキスト - フォーカス取得時に案内文を消す
        private void SearchTextBox_Enter(object sender, EventArgs e)
        {
            // Clear runs while the text is still gray, so the TextChanged it raises is ignored;
            // only then does the colour switch to normal.
            if (_searchTextBox.ForeColor != SystemColors.GrayText)
            {
                return;
            }
            _searchTextBox.Clear();
            _searchTextBox.ForeColor = SystemColors.WindowText;
        }

        // 検索テキスト - 空のままフォーカスを失ったら案内文を表示
        private void SearchTextBox_Leave(object sender, EventArgs e)
        {
            // Text the user typed is kept; only an empty box gets the placeholder back.
            if (_searchTextBox.TextLength > 0)
            {
                return;
            }
            // The colour is set before the text, so the TextChanged raised by the placeholder is
            // ignored and the last filter, empty here, stays in force.
            _searchTextBox.ForeColor = SystemColors.GrayText;
            _searchTextBox.Text = ContexerDialog.SearchIcon + "検索";
        }

        // インポート - インポート元のエンティティ一覧
        public List<string> Enumerate(Project importProject)
        {
            // Entity IDs of the source project in list order, shown by ImportForm for selection.
            List<string> ids = new List<string>();
            foreach (Entity g in importProject.EntityList)
            {
                ids.Add(g.Id);
            }
            return ids;
        }

        // インポート - 選択されたエンティティを取り込む
        public bool Import(ImportForm dialog, Project importProject)
        {
            // A template-based source project is added to this project as a template first.
            if (importProject.TemplateSource != null)
            {
                project.AddTemplateFromProject(importProject);
            }
            // Options for each entity import; entityMap records which target entity stands in for
            // a source entity.
            CopyOptions options = new CopyOptions();
            string prefix = dialog.Prefix;
            if (!string.IsNullOrEmpty(prefix))
            {
                // A non-empty prefix gets an underscore, so "Ext" becomes "Ext_"; an empty prefix
                // is used as it is.
                prefix += "_";
            }
            options.prefix = prefix;
            options.overwrite = dialog.Overwrite;
            options.importDepends = dialog.ImportDepends;
            Dictionary<Entity, Entity> entityMap = options.entityMap;
            List<Entity> importList = new List<Entity>();
            // Each checked ID is first compared with the entities already in this project.
            foreach (string id in dialog.CheckedList)
            {
                Entity existing = project.GetEntity(id);
                if (existing != null)
                {
                    DialogResult result;
                    // With Overwrite set, existing entities are replaced without asking.
                    if (options.overwrite)
                    {
                        result = DialogResult.Yes;
                    }
                    else
                    {
                        result = Startup.AskYesNoCancel((LocalizedMessage)"次のエンティティは、既に業務アプリで定義されています。上書きしますか?", id, Text, "スキップ");
                    }
                    if (result == DialogResult.No)
                    {
                        // Answering No maps the source entity to the existing one instead of
                        // importing it.
                        entityMap.Add(importProject.GetEntity(id), existing);
                        continue;
                    }
                    // Cancel aborts the whole import before any entity is imported.
                    if (result == DialogResult.Cancel)
                    {
                        return false;
                    }
                }
                // Entities with no clash, or confirmed for overwrite, are collected and imported
                // after all questions are answered.
                importList.Add(importProject.GetEntity(id));
            }
            foreach (Entity importEntity in importList)
            {
                project.ImportEntity(importEntity, options);
            }
            // Relations are imported after the entities, so the mapped entities exist.
            project.ImportEntityRelations(importProject, options);
            project.MarkDirty();
            return true;
        }

        // エンティティ - 見出し統一
        //     属性に対応するすべてのコンテキストの項目名を属性IDに揃える
        private void SyncNameButton_Click(object sender, EventArgs e)
        {
            // The confirmation shows the entity's ID; declining changes nothing.
            string attrId = entity.Id;
            // 警告「同じ属性に属するすべてのコンテキストの項目の見出しを変更します。\nよろしいですか?」
            if (!Startup.AskYesNo((LocalizedMessage)"同じ属性に属するすべてのコンテキストの項目の見出しを変更します。\nよろしいですか?", attrId, "変更"))
            {
                return;
            }

            // For each attribute and each context of the entity, except contexts of the Connect
            // type, the property bound to the attribute is renamed to the attribute's ID.
            foreach (Entity.Attribute a in entity.AttributeList)
            {
                foreach (Context c in entity.Contexts)
                {
                    if (c.ContextType == Context.UseType.Connect)
                    {
                        continue;
                    }

                    // 属性に対応する項目がなければ次へ
                    Context.Property p = c.GetProperty(a);
                    if (p == null)
                    {
                        continue;
                    }

                    // 属性IDと同じであれば次へ
                    string oldAttrId = p.Id;
                    string newAttrId = a.Id;
                    // Properties already named after their attribute are skipped.
                    if (oldAttrId == newAttrId)
                    {
                        continue;
                    }

                    // レイアウトに残す見出し
                    string oldDisplayName = p.DisplayName;
                    // When the display name equalled the old ID, the expected caption becomes the
                    // new ID.
                    if (oldAttrId == oldDisplayName)
                    {
                        oldDisplayName = newAttrId;
                    }

                    // 項目IDを変更
                    p.Id = newAttrId;
                    // Recalculation runs after each rename.
                    AggregateCalculator.RecalculateProject(p);

                    // 見出しが変わった場合はレイアウトの見出しを保つ
                    if (oldDisplayName == p.DisplayName || c.StoreState == null)
                    {
                        // Layout captions are rewritten only when the display name after the
                        // rename differs from the expected caption and the context has a stored
                        // layout.
                        continue;
                    }
                    foreach (ContextLayout.LayoutItem item in c.StoreState.Items)
                    {
                        ContextLayout.PropertyItem propertyItem = item as ContextLayout.PropertyItem;
                        // Only hidden-value property items bound to this property keep the old
                        // caption.
                        if (propertyItem != null && propertyItem.isHiddenValue && propertyItem.BoundProperty == p)
                        {
                            item.Caption = oldDisplayName;
                        }
                    }
                }
            }
        }

        //****************************************************************
        // 自身のイベント処理
        //****************************************************************

        // EntityForm - ヘルプボタン
        private void EntityForm_HelpButtonClicked(object sender, CancelEventArgs e)
        {
            Startup.OpenManualPage("EntityForm");
            // Cancelling stops the form from entering the "?" help-cursor mode after the manual
            // page is opened.
            e.Cancel = true;
        }

        // EntityForm - Dispose 定義
        protected override void Dispose(bool disposing)
        {
            // Disposes the component container before the base form disposes its controls.
            if (disposing && (_components != null))
            {
                _components.Dispose();
            }
            base.Dispose(disposing);
        }

        // コントロール 初期設定
        private void InitializeComponent()
        {
            _components = new Container();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(EntityForm));
            _entityFlowLayoutPanel1 = new FlowLayoutPanel();
            _registerButton = new Button();
            _closeButton = new Button();
            _applyButton = new Button();
            _contextInputButton = new Button();
            _entityPrimColumn = new Label();
            _primaryKeyComboBox = new ComboBox();
            _indexLookupButton = new Button();
            _relationKeyButton = new Button();
            _entityImportButton = new Button();
            _entityFlowLayoutPanel2 = new FlowLayoutPanel();
            _entityFlowLayoutPanel2_Counter = new Label();
            _entityCountTextBox = new TextBox();
            _entityCounterInitializeCheckBox = new CheckBox();
            _entityFormatLayout = new Label();
            _entityFormatTextBox = new TextBox();
            _syncNameButton = new Button();
            _optionalSettingsFlowLayoutPanel = new FlowLayoutPanel();
            _newButton = new Button();
            _duplicateButton = new Button();
            _deleteButton = new Button();
            _changeNameButton = new Button();
            _mainSplitContainer = new SplitContainer();
            _entityTreeView = new TreeView();
            _treeContextMenuStrip = new ContextMenuStrip(_components);
            _cmRenameEntityMenuItem = new ToolStripMenuItem();
            _cmDuplicateEntityMenuItem = new ToolStripMenuItem();
            _cmDeleteEntityMenuItem = new ToolStripMenuItem();
            _searchTextBox = new TextBox();
            _attributeTableGrid = new TableGrid();
            _entityConnectAttributePanel = new Panel();
            _entityConnectAttributeText = new Label();
            _groupBox1 = new GroupBox();
            _entityConnectKeyColumn = new Label();
            _connecedColumn = new Label();
            _relationIdComboBox = new ComboBox();
            _addRelationAttributeButton = new Button();
            _candidateComboBox = new ComboBox();
            _entityFlowLayoutPanel1.SuspendLayout();
            _entityFlowLayoutPanel2.SuspendLayout();
            _optionalSettingsFlowLayoutPanel.SuspendLayout();
            ((ISupportInitialize)_mainSplitContainer).BeginInit();
            _mainSplitContainer.Panel1.SuspendLayout();
            _mainSplitContainer.Panel2.SuspendLayout();
            _mainSplitContainer.SuspendLayout();
            _treeContextMenuStrip.SuspendLayout();
            _entityConnectAttributePanel.SuspendLayout();
            _groupBox1.SuspendLayout();
            SuspendLayout();

            //
            // _entityFlowLayoutPanel1
            //
            _entityFlowLayoutPanel1.Controls.Add(_registerButton);
            _entityFlowLayoutPanel1.Controls.Add(_closeButton);
            _entityFlowLayoutPanel1.Controls.Add(_applyButton);
            _entityFlowLayoutPanel1.Dock = DockStyle.Bottom;
            _entityFlowLayoutPanel1.FlowDirection = FlowDirection.RightToLeft;
            _entityFlowLayoutPanel1.Location = new Point(0, 416);
            _entityFlowLayoutPanel1.Margin = new Padding(4, 4, 4, 4);
            _entityFlowLayoutPanel1.Name = "flowLayoutPanel3";
            _entityFlowLayoutPanel1.Padding = new Padding(4, 4, 4, 4);
            _entityFlowLayoutPanel1.Size = new System.Drawing.Size(916, 52);
            _entityFlowLayoutPanel1.TabIndex = 2;
            _entityFlowLayoutPanel1.MouseUp += ButtonPanel_MouseUp;
            //
            // _registerButton
            //
            _registerButton.Location = new Point(792, 8);
            _registerButton.Margin = new Padding(4, 4, 4, 4);
            _registerButton.Name = "RegisterButton";
            _registerButton.Size = new System.Drawing.Size(112, 34);
            _registerButton.TabIndex = 0;
            _registerButton.Text = "登録";
            _registerButton.UseVisualStyleBackColor = true;
            _registerButton.Click += RegisterButton_Click;
            //
            // _closeButton
            //
            _closeButton.DialogResult = DialogResult.Cancel;
            _closeButton.Location = new Point(672, 8);
            _closeButton.Margin = new Padding(4, 4, 4, 4);
            _closeButton.Name = "CloseButton";
            _closeButton.Size = new System.Drawing.Size(112, 34);
            _closeButton.TabIndex = 9;
            _closeButton.Text = "閉じる";
            _closeButton.UseVisualStyleBackColor = true;
            _closeButton.Click += CloseButton_Click;
            //
            // _applyButton
            //
            _applyButton.Location = new Point(552, 8);
            _applyButton.Margin = new Padding(4, 4, 4, 4);
            _applyButton.Name = "ApplyButton";
            _applyButton.Size = new System.Drawing.Size(112, 34);
            _applyButton.TabIndex = 5;
            _applyButton.Text = "適用";
            _applyButton.UseVisualStyleBackColor = true;
            _applyButton.Click += ApplyButton_Click;
            //
            // _contextInputButton
            //
            _contextInputButton.Location = new Point(744, 4);
            _contextInputButton.Margin = new Padding(4, 4, 4, 4);
            _contextInputButton.Name = "ContextDefinitionButton";
            _contextInputButton.Size = new System.Drawing.Size(150, 34);
            _contextInputButton.TabIndex = 7;
            _contextInputButton.TabStop = false;
            _contextInputButton.Text = "兄弟コンテキスト";
            _contextInputButton.UseVisualStyleBackColor = true;
            _contextInputButton.Click += ContextDefinitionButton_Click;
            //
            // _entityPrimColumn
            //
            _entityPrimColumn.AutoSize = true;
            _entityPrimColumn.Location = new Point(4, 8);
            _entityPrimColumn.Margin = new Padding(4, 8, 4, 0);
            _entityPrimColumn.Name = "label2";
            _entityPrimColumn.Size = new System.Drawing.Size(58, 23);
            _entityPrimColumn.TabIndex = 0;
            _entityPrimColumn.Text = "主キー";
            //
            // _primaryKeyComboBox
            //
            _primaryKeyComboBox.FormattingEnabled = true;
            _primaryKeyComboBox.Location = new Point(70, 4);
            _primaryKeyComboBox.Margin = new Padding(4, 4, 4, 4);
            _primaryKeyComboBox.Name = "KeyComboBox";
            _primaryKeyComboBox.Size = new System.Drawing.Size(134, 31);
            _primaryKeyComboBox.TabIndex = 1;
            _primaryKeyComboBox.TabStop = false;
            _primaryKeyComboBox.SelectedIndexChanged += primaryKeyComboBox_SelectedIndexChanged;
            //
            // _indexLookupButton
            //
            _indexLookupButton.Location = new Point(521, 4);
            _indexLookupButton.Margin = new Padding(4, 4, 4, 4);
            _indexLookupButton.Name = "IndexDefinitionButton";
            _indexLookupButton.Size = new System.Drawing.Size(107, 34);
            _indexLookupButton.TabIndex = 5;
            _indexLookupButton.Text = "インデックス";
            _indexLookupButton.UseVisualStyleBackColor = true;
            _indexLookupButton.Click += IndexesButton_Click;
            //
            // _relationKeyButton
            //
            _relationKeyButton.Location = new Point(636, 4);
            _relationKeyButton.Margin = new Padding(4, 4, 4, 4);
            _relationKeyButton.Name = "EntityRelationButton";
            _relationKeyButton.Size = new System.Drawing.Size(100, 34);
            _relationKeyButton.TabIndex = 6;
            _relationKeyButton.Text = "連結キー";
            _relationKeyButton.UseVisualStyleBackColor = true;
            _relationKeyButton.Click += RelationKeyButton_Click;
            //
            // _entityImportButton
            //
            _entityImportButton.Image = TalroRix.Contexer.Properties.Resources.AddNodefromFile_354;
            _entityImportButton.Location = new Point(393, 4);
            _entityImportButton.Margin = new Padding(4, 4, 4, 4);
            _entityImportButton.Name = "ImportButton";
            _entityImportButton.Size = new System.Drawing.Size(120, 34);
            _entityImportButton.TabIndex = 4;
            _entityImportButton.Text = "インポート";
            _entityImportButton.TextAlign = ContentAlignment.MiddleRight;
            _entityImportButton.TextImageRelation = TextImageRelation.ImageBeforeText;
            _entityImportButton.UseVisualStyleBackColor = true;
            _entityImportButton.Click += EntityImportButton_Click;
            //
            // _entityFlowLayoutPanel2
            //
            _entityFlowLayoutPanel2.Controls.Add(_entityPrimColumn);
            _entityFlowLayoutPanel2.Controls.Add(_primaryKeyComboBox);
            _entityFlowLayoutPanel2.Controls.Add(_entityFlowLayoutPanel2_Counter);
            _entityFlowLayoutPanel2.Controls.Add(_entityCountTextBox);
            _entityFlowLayoutPanel2.Controls.Add(_entityCounterInitializeCheckBox);
            _entityFlowLayoutPanel2.Controls.Add(_entityFormatLayout);
            _entityFlowLayoutPanel2.Controls.Add(_entityFormatTextBox);
            _entityFlowLayoutPanel2.Dock = DockStyle.Top;
            _entityFlowLayoutPanel2.Location = new Point(0, 0);
            _entityFlowLayoutPanel2.Margin = new Padding(4, 4, 4, 4);
            _entityFlowLayoutPanel2.Name = "flowLayoutPanel2";
            _entityFlowLayoutPanel2.Size = new System.Drawing.Size(916, 42);
            _entityFlowLayoutPanel2.TabIndex = 1;
            _entityFlowLayoutPanel2.WrapContents = false;
            //
            // _entityFlowLayoutPanel2_Counter
            //
            _entityFlowLayoutPanel2_Counter.AutoSize = true;
            _entityFlowLayoutPanel2_Counter.Location = new Point(212, 8);
            _entityFlowLayoutPanel2_Counter.Margin = new Padding(4, 8, 4, 0);
            _entityFlowLayoutPanel2_Counter.Name = "label1";
            _entityFlowLayoutPanel2_Counter.Size = new System.Drawing.Size(61, 23);
            _entityFlowLayoutPanel2_Counter.TabIndex = 2;
            _entityFlowLayoutPanel2_Counter.Text = "カウンタ";
            //
            // _entityCountTextBox
            //
            _entityCountTextBox.Location = new Point(281, 4);
            _entityCountTextBox.Margin = new Padding(4, 4, 4, 4);
            _entityCountTextBox.Name = "CounterTextBox";
            _entityCountTextBox.Size = new System.Drawing.Size(85, 30);
            _entityCountTextBox.TabIndex = 3;
            //
            // _entityCounterInitializeCheckBox
            //
            _entityCounterInitializeCheckBox.AutoSize = true;
            _entityCounterInitializeCheckBox.Location = new Point(374, 4);
            _entityCounterInitializeCheckBox.Margin = new Padding(4, 4, 4, 4);
            _entityCounterInitializeCheckBox.Name = "CounterInitializeCheckBox";
            _entityCounterInitializeCheckBox.Padding = new Padding(0, 3, 0, 0);
            _entityCounterInitializeCheckBox.Size = new System.Drawing.Size(168, 30);
            _entityCounterInitializeCheckBox.TabIndex = 4;
            _entityCounterInitializeCheckBox.Text = "起動時リセットする";
            _entityCounterInitializeCheckBox.UseVisualStyleBackColor = true;
            //
            // _entityFormatLayout
            //
            _entityFormatLayout.AutoSize = true;
            _entityFormatLayout.Location = new Point(550, 8);
            _entityFormatLayout.Margin = new Padding(4, 8, 4, 0);
            _entityFormatLayout.Name = "label3";
            _entityFormatLayout.Size = new System.Drawing.Size(82, 23);
            _entityFormatLayout.TabIndex = 5;
            _entityFormatLayout.Text = "採番書式";
            //
            // _entityFormatTextBox
            //
            _entityFormatTextBox.Location = new Point(640, 4);
            _entityFormatTextBox.Margin = new Padding(4, 4, 4, 4);
            _entityFormatTextBox.Name = "FormatTextBox";
            _entityFormatTextBox.Size = new System.Drawing.Size(124, 30);
            _entityFormatTextBox.TabIndex = 6;
            //
            // _syncNameButton
            //
            _syncNameButton.Location = new Point(902, 4);
            _syncNameButton.Margin = new Padding(4, 4, 4, 4);
            _syncNameButton.Name = "NameSyncButton";
            _syncNameButton.Size = new System.Drawing.Size(125, 34);
            _syncNameButton.TabIndex = 7;
            _syncNameButton.Text = "見出し統一";
            _syncNameButton.UseVisualStyleBackColor = true;
            _syncNameButton.Click += SyncNameButton_Click;
            //
            // _optionalSettingsFlowLayoutPanel
            //
            _optionalSettingsFlowLayoutPanel.Controls.Add(_newButton);
            _optionalSettingsFlowLayoutPanel.Controls.Add(_duplicateButton);
            _optionalSettingsFlowLayoutPanel.Controls.Add(_deleteButton);
            _optionalSettingsFlowLayoutPanel.Controls.Add(_changeNameButton);
            _optionalSettingsFlowLayoutPanel.Controls.Add(_entityImportButton);
            _optionalSettingsFlowLayoutPanel.Controls.Add(_indexLookupButton);
            _optionalSettingsFlowLayoutPanel.Controls.Add(_relationKeyButton);
            _optionalSettingsFlowLayoutPanel.Controls.Add(_contextInputButton);
            _optionalSettingsFlowLayoutPanel.Controls.Add(_syncNameButton);
            _optionalSettingsFlowLayoutPanel.Dock = DockStyle.Top;
            _optionalSettingsFlowLayoutPanel.Location = new Point(0, 0);
            _optionalSettingsFlowLayoutPanel.Margin = new Padding(4, 4, 4, 4);
            _optionalSettingsFlowLayoutPanel.Name = "flowLayoutPanel1";
            _optionalSettingsFlowLayoutPanel.Size = new System.Drawing.Size(1062, 44);
            _optionalSettingsFlowLayoutPanel.TabIndex = 3;
            _optionalSettingsFlowLayoutPanel.WrapContents = false;
            _optionalSettingsFlowLayoutPanel.MouseUp += ToolbarPanel_MouseUp;
            //
            // _newButton
            //
            _newButton.Image = TalroRix.Contexer.Properties.Resources.NewConstant;
            _newButton.Location = new Point(4, 4);
            _newButton.Margin = new Padding(4, 4, 4, 4);
            _newButton.Name = "NewButton";
            _newButton.Size = new System.Drawing.Size(82, 34);
            _newButton.TabIndex = 0;
            _newButton.Text = "新規";
            _newButton.TextAlign = ContentAlignment.MiddleRight;
            _newButton.TextImageRelation = TextImageRelation.ImageBeforeText;
            _newButton.UseVisualStyleBackColor = true;
            _newButton.Click += NewEntityButton_Click;
            //
            // _duplicateButton
            //
            _duplicateButton.Image = TalroRix.Contexer.Properties.Resources.Copy;
            _duplicateButton.Location = new Point(94, 4);
            _duplicateButton.Margin = new Padding(4, 4, 4, 4);
            _duplicateButton.Name = "DuplicateButton";
            _duplicateButton.Size = new System.Drawing.Size(82, 34);
            _duplicateButton.TabIndex = 1;
            _duplicateButton.Text = "複製";
            _duplicateButton.TextAlign = ContentAlignment.MiddleRight;
            _duplicateButton.TextImageRelation = TextImageRelation.ImageBeforeText;
            _duplicateButton.UseVisualStyleBackColor = true;
            _duplicateButton.Click += DuplicateButton_Click;
            //
            // _deleteButton
            //
            _deleteButton.Image = TalroRix.Contexer.Properties.Resources.action_Cancel_16xLG;
            _deleteButton.Location = new Point(184, 4);
            _deleteButton.Margin = new Padding(4, 4, 4, 4);
            _deleteButton.Name = "DeleteButton";
            _deleteButton.Size = new System.Drawing.Size(82, 34);
            _deleteButton.TabIndex = 2;
            _deleteButton.Text = "削除";
            _deleteButton.TextAlign = ContentAlignment.MiddleRight;
            _deleteButton.TextImageRelation = TextImageRelation.ImageBeforeText;
            _deleteButton.UseVisualStyleBackColor = true;
            _deleteButton.Click += DeleteButton_Click;
            //
            // _changeNameButton
            //
            _changeNameButton.Image = TalroRix.Contexer.Properties.Resources.Rename;
            _changeNameButton.Location = new Point(274, 4);
            _changeNameButton.Margin = new Padding(4, 4, 4, 4);
            _changeNameButton.Name = "ChangeNameButton";
            _changeNameButton.Size = new System.Drawing.Size(111, 34);
            _changeNameButton.TabIndex = 3;
            _changeNameButton.Text = "名前変更";
            _changeNameButton.TextAlign = ContentAlignment.MiddleRight;
            _changeNameButton.TextImageRelation = TextImageRelation.ImageBeforeText;
            _changeNameButton.UseVisualStyleBackColor = true;
            _changeNameButton.Click += ChangeIdButton_Click;
            //
            // _mainSplitContainer
            //
            _mainSplitContainer.Dock = DockStyle.Fill;
            _mainSplitContainer.FixedPanel = FixedPanel.Panel1;
            _mainSplitContainer.Location = new Point(0, 44);
            _mainSplitContainer.Margin = new Padding(4, 4, 4, 4);
            _mainSplitContainer.Name = "splitContainer1";
            //
            // _mainSplitContainer.Panel1
            //
            _mainSplitContainer.Panel1.Controls.Add(_entityTreeView);
            _mainSplitContainer.Panel1.Controls.Add(_searchTextBox);
            //
            // _mainSplitContainer.Panel2
            //
            _mainSplitContainer.Panel2.Controls.Add(_attributeTableGrid);
            _mainSplitContainer.Panel2.Controls.Add(_entityFlowLayoutPanel2);
            _mainSplitContainer.Panel2.Controls.Add(_entityConnectAttributePanel);
            _mainSplitContainer.Panel2.Controls.Add(_entityFlowLayoutPanel1);
            _mainSplitContainer.Size = new System.Drawing.Size(1062, 468);
            _mainSplitContainer.SplitterDistance = 140;
            _mainSplitContainer.SplitterWidth = 6;
            _mainSplitContainer.TabIndex = 0;
            //
            // _entityTreeView
            //
            _entityTreeView.ContextMenuStrip = _treeContextMenuStrip;
            _entityTreeView.Dock = DockStyle.Fill;
            _entityTreeView.FullRowSelect = true;
            _entityTreeView.HideSelection = false;
            _entityTreeView.LabelEdit = true;
            _entityTreeView.Location = new Point(0, 30);
            _entityTreeView.Margin = new Padding(4, 4, 4, 4);
            _entityTreeView.Name = "EntityTreeView";
            _entityTreeView.ShowLines = false;
            _entityTreeView.ShowRootLines = false;
            _entityTreeView.Size = new System.Drawing.Size(140, 438);
            _entityTreeView.TabIndex = 0;
            _entityTreeView.AfterLabelEdit += TreeView_AfterLabelEdit;
            _entityTreeView.BeforeSelect += TreeView_BeforeSelect;
            _entityTreeView.AfterSelect += TreeView_AfterSelect;
            _entityTreeView.MouseUp += TreeView_MouseUp;
            //
            // _treeContextMenuStrip
            //
            _treeContextMenuStrip.ImageScalingSize = new System.Drawing.Size(24, 24);
            _treeContextMenuStrip.Items.AddRange(new ToolStripItem[] { _cmRenameEntityMenuItem, _cmDuplicateEntityMenuItem, _cmDeleteEntityMenuItem });
            _treeContextMenuStrip.Name = "treeContextMenuStrip";
            _treeContextMenuStrip.Size = new System.Drawing.Size(201, 94);
            //
            // _cmRenameEntityMenuItem
            //
            _cmRenameEntityMenuItem.Image = TalroRix.Contexer.Properties.Resources.Rename;
            _cmRenameEntityMenuItem.Name = "Cm_RenameMenuItem";
            _cmRenameEntityMenuItem.Size = new System.Drawing.Size(200, 30);
            _cmRenameEntityMenuItem.Text = "名前の変更(&R)";
            _cmRenameEntityMenuItem.Click += CmTree_Rename_Click;
            //
            // _cmDuplicateEntityMenuItem
            //
            _cmDuplicateEntityMenuItem.Image = TalroRix.Contexer.Properties.Resources.Copy;
            _cmDuplicateEntityMenuItem.Name = "Cm_DuplicateMenuItem";
            _cmDuplicateEntityMenuItem.Size = new System.Drawing.Size(200, 30);
            _cmDuplicateEntityMenuItem.Text = "複製(&D)";
            _cmDuplicateEntityMenuItem.Click += DuplicateButton_Click;
            //
            // _cmDeleteEntityMenuItem
            //
            _cmDeleteEntityMenuItem.Image = TalroRix.Contexer.Properties.Resources.action_Cancel_16xLG;
            _cmDeleteEntityMenuItem.Name = "Cm_DeleteMenuItem";
            _cmDeleteEntityMenuItem.Size = new System.Drawing.Size(200, 30);
            _cmDeleteEntityMenuItem.Text = "削除(&D)";
            _cmDeleteEntityMenuItem.Click += DeleteButton_Click;
            //
            // _searchTextBox
            //
            _searchTextBox.Dock = DockStyle.Top;
            _searchTextBox.ForeColor = System.Drawing.SystemColors.GrayText;
            _searchTextBox.Location = new Point(0, 0);
            _searchTextBox.Margin = new Padding(4, 4, 4, 4);
            _searchTextBox.Name = "SearchTextBox";
            _searchTextBox.Size = new System.Drawing.Size(140, 30);
            _searchTextBox.TabIndex = 1;
            _searchTextBox.TextChanged += SearchTextBox_TextChanged;
            _searchTextBox.Enter += SearchTextBox_Enter;
            _searchTextBox.Leave += SearchTextBox_Leave;
            //
            // _attributeTableGrid
            //
            _attributeTableGrid.InsertEnabled = true;
            _attributeTableGrid.DeleteEnabled = true;
            _attributeTableGrid.BackColor = System.Drawing.Color.LightGray;
            _attributeTableGrid.Dock = DockStyle.Fill;
            _attributeTableGrid.Font = new Font("Meiryo UI", 10F);
            _attributeTableGrid.HideRowHeaderTooltip = true;
            _attributeTableGrid.ColumnHeaderHelp = true;
            _attributeTableGrid.ShowRowNumbers = true;
            _attributeTableGrid.Location = new Point(0, 42);
            _attributeTableGrid.Margin = new Padding(4);
            _attributeTableGrid.RowHeaderRowChange = true;
            _attributeTableGrid.Name = "AttrTableGrid";
            _attributeTableGrid.Size = new System.Drawing.Size(916, 288);
            _attributeTableGrid.TabIndex = 0;
            _attributeTableGrid.TabStop = false;
            _attributeTableGrid.CellActivated += AttributeTableGrid_CellActivated;
            _attributeTableGrid.RowActivated += AttributeTableGrid_RowActivated;
            _attributeTableGrid.Changed += AttributeTableGrid_Changed;
            _attributeTableGrid.RowDeleting += AttributeTableGrid_RowDeleting;
            //
            // _entityConnectAttributePanel
            //
            _entityConnectAttributePanel.Controls.Add(_entityConnectAttributeText);
            _entityConnectAttributePanel.Controls.Add(_groupBox1);
            _entityConnectAttributePanel.Dock = DockStyle.Bottom;
            _entityConnectAttributePanel.Location = new Point(0, 330);
            _entityConnectAttributePanel.Name = "RelAttrPanel";
            _entityConnectAttributePanel.Size = new System.Drawing.Size(916, 86);
            _entityConnectAttributePanel.TabIndex = 0;
            //
            // _entityConnectAttributeText
            //
            _entityConnectAttributeText.AutoSize = true;
            _entityConnectAttributeText.Location = new Point(17, 31);
            _entityConnectAttributeText.Margin = new Padding(3, 10, 3, 0);
            _entityConnectAttributeText.Name = "label7";
            _entityConnectAttributeText.Size = new System.Drawing.Size(89, 23);
            _entityConnectAttributeText.TabIndex = 0;
            _entityConnectAttributeText.Text = "属性数: 0";
            //
            // _groupBox1
            //
            _groupBox1.Controls.Add(_entityConnectKeyColumn);
            _groupBox1.Controls.Add(_connecedColumn);
            _groupBox1.Controls.Add(_relationIdComboBox);
            _groupBox1.Controls.Add(_addRelationAttributeButton);
            _groupBox1.Controls.Add(_candidateComboBox);
            _groupBox1.Location = new Point(128, 4);
            _groupBox1.Margin = new Padding(4, 4, 4, 4);
            _groupBox1.Name = "groupBox1";
            _groupBox1.Padding = new Padding(4, 4, 4, 4);
            _groupBox1.Size = new System.Drawing.Size(713, 72);
            _groupBox1.TabIndex = 1;
            _groupBox1.TabStop = false;
            _groupBox1.Text = "連結属性の追加";
            //
            // _entityConnectKeyColumn
            //
            _entityConnectKeyColumn.AutoSize = true;
            _entityConnectKeyColumn.Location = new Point(316, 30);
            _entityConnectKeyColumn.Margin = new Padding(0, 0, 0, 4);
            _entityConnectKeyColumn.Name = "label4";
            _entityConnectKeyColumn.Size = new System.Drawing.Size(100, 23);
            _entityConnectKeyColumn.TabIndex = 2;
            _entityConnectKeyColumn.Text = "連結先属性";
            //
            // _connecedColumn
            //
            _connecedColumn.AutoSize = true;
            _connecedColumn.Location = new Point(14, 30);
            _connecedColumn.Margin = new Padding(0, 0, 0, 4);
            _connecedColumn.Name = "label5";
            _connecedColumn.Size = new System.Drawing.Size(76, 23);
            _connecedColumn.TabIndex = 0;
            _connecedColumn.Text = "連結キー";
            //
            // _relationIdComboBox
            //
            _relationIdComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            _relationIdComboBox.FormattingEnabled = true;
            _relationIdComboBox.Location = new Point(94, 27);
            _relationIdComboBox.Margin = new Padding(4, 4, 4, 4);
            _relationIdComboBox.Name = "RelationIdComboBox";
            _relationIdComboBox.Size = new System.Drawing.Size(210, 31);
            _relationIdComboBox.TabIndex = 1;
            _relationIdComboBox.SelectedIndexChanged += RelationIdComboBox_SelectedIndexChanged;
            //
            // _addRelationAttributeButton
            //
            _addRelationAttributeButton.Location = new Point(637, 24);
            _addRelationAttributeButton.Margin = new Padding(4, 4, 4, 4);
            _addRelationAttributeButton.Name = "AddRelAttrButton";
            _addRelationAttributeButton.Size = new System.Drawing.Size(68, 34);
            _addRelationAttributeButton.TabIndex = 4;
            _addRelationAttributeButton.Text = "追加";
            _addRelationAttributeButton.UseVisualStyleBackColor = true;
            _addRelationAttributeButton.Click += AddRelAttrButton_Click;
            //
            // _candidateComboBox
            //
            _candidateComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            _candidateComboBox.FormattingEnabled = true;
            _candidateComboBox.Location = new Point(423, 26);
            _candidateComboBox.Margin = new Padding(4, 4, 4, 4);
            _candidateComboBox.Name = "CandidateComboBox";
            _candidateComboBox.Size = new System.Drawing.Size(194, 31);
            _candidateComboBox.TabIndex = 3;

            //
            // Form
            //
            AcceptButton = _registerButton;
            AutoScaleDimensions = new SizeF(144F, 144F);
            AutoScaleMode = AutoScaleMode.Dpi;
            ClientSize = new System.Drawing.Size(1062, 512);
            Controls.Add(_mainSplitContainer);
            Controls.Add(_optionalSettingsFlowLayoutPanel);
            Font = new Font("Meiryo UI", 9F, FontStyle.Regular, GraphicsUnit.Point, 0x80);
            HelpButton = true;
            Icon = (Icon)resources.GetObject("$this.Icon");
            Margin = new Padding(4, 4, 4, 4);
            MaximizeBox = false;
            MinimizeBox = false;
            MinimumSize = new System.Drawing.Size(871, 473);
            Name = "EntityForm";
            StartPosition = FormStartPosition.CenterParent;
            Text = "エンティティ";
            HelpButtonClicked += new CancelEventHandler(EntityForm_HelpButtonClicked);
            FormClosing += new FormClosingEventHandler(EntityForm_FormClosing);
            Load += new EventHandler(EntityForm_Load);
            _entityFlowLayoutPanel1.ResumeLayout(false);
            _entityFlowLayoutPanel2.ResumeLayout(false);
            _entityFlowLayoutPanel2.PerformLayout();
            _optionalSettingsFlowLayoutPanel.ResumeLayout(false);
            _mainSplitContainer.Panel1.ResumeLayout(false);
            _mainSplitContainer.Panel1.PerformLayout();
            _mainSplitContainer.Panel2.ResumeLayout(false);
            ((ISupportInitialize)_mainSplitContainer).EndInit();
            _mainSplitContainer.ResumeLayout(false);
            _treeContextMenuStrip.ResumeLayout(false);
            _entityConnectAttributePanel.ResumeLayout(false);
            _entityConnectAttributePanel.PerformLayout();
            _groupBox1.ResumeLayout(false);
            _groupBox1.PerformLayout();
            ResumeLayout(false);
        }
    }
}
