/*
 * A modal dialog for editing user group permissions in a project: which sheets and navigations
 * each group sees, which sheet opens first, and what each connection context may read, write,
 * insert, update and delete, along with the cloud data source it uses. The group tree on the left
 * drives the dialog. Selecting a group sets currentGroup, and then UpdateControls and ShowTables
 * rebuild the buttons, the title and the three grids from that group. Grid edits set isTouched,
 * and Register copies the grid contents back through StoreGroupPermissions and marks the project
 * dirty. Register is reached from the register and apply buttons or from the save prompt in
 * ConfirmSave, which runs before a selection change, an add, a duplicate or a close. A static
 * field carries the last edited group into the next opening of the dialog, and a small comparer at
 * the end orders declarations by Id.
 */
namespace TalroRix.Contexer
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;
    
    
    // UserGroupForm
    internal class UserGroupForm : ContexerDialog
    {
        
        /// <summary>
        /// The group whose permissions the grids show. It is null when the project has no groups,
        /// and every handler that reads its members either checks for null first or is reached only
        /// when the Register button is enabled.
        /// </summary>
        private UserGroup currentGroup;
        
        // グループ定義の編集で前回、編集した定義を今回表示時に反映させるために使用.
        internal static UserGroup rememberedGroup;
        
        /// <summary>
        /// Site group names fetched once at load. The value may be null, in which case the combo
        /// box offers only the new-group entry.
        /// </summary>
        private string[] siteGroupNames;
        
        /// <summary>
        /// Taken from the project's data hub in the constructor. It shows a waiting state while
        /// site group names load and opens a context's page in the main form.
        /// </summary>
        private MainFormService mainFormService;
        
        /// <summary>
        /// Disposed in Dispose. It owns the tree context menu created in InitializeComponent.
        /// </summary>
        private IContainer components;
        
        // 各種制御
        private TabControl tabControl1;
        
        /// <summary>
        /// ShowSheetPermissions and ShowNavigationPermissions select one of these tab pages before
        /// the dialog opens.
        /// </summary>
        private TabPage sheetPage;
        
        private TabPage navigationPage;
        
        private TabPage connectionPage;
        
        // グループ名入力行
        private FlowLayoutPanel flowLayoutPanel1;
        
        // 登録釦
        private Button RegisterButton;
        
        /// <summary>
        /// Creates a group from the combo box choice, or from a typed name when the choice is the
        /// new-group entry.
        /// </summary>
        private Button AddButton;
        
        /// <summary>
        /// Enabled only while the current group's IsEnabled is false, and RemoveButton_Click
        /// repeats that check.
        /// </summary>
        private Button RemoveButton;
        
        /// <summary>
        /// Disabled when no group is selected, because copying needs a source group.
        /// </summary>
        private Button DuplicateButton;
        
        // メインのスプリッタコンテナ
        private SplitContainer splitContainer1;
        
        // シート情報表
        // シートID, 表示, 初期表示
        private TableGrid SheetTableGrid;
        
        // ナビゲーション情報表
        // ナビゲーションID, 表示
        private TableGrid NavigationTableGrid;
        
        // 入出力情報表
        // コンテキスト, 種類, データセット, 読込, 書出, 挿入, 修正, 削除
        private TableGrid ConnectionTableGrid;
        
        // グループ定義一覧表
        private TreeView GroupTreeView;
        
        // ツリーメニュー
        private ContextMenuStrip treeContextMenuStrip;
        
        /// <summary>
        /// Starts label editing on the selected tree node, which ends in
        /// GroupTreeView_AfterLabelEdit.
        /// </summary>
        private ToolStripMenuItem Cm_RenameMenuItem;
        
        /// <summary>
        /// Registers like RegisterButton but keeps the dialog open and redraws the tree, buttons
        /// and grids.
        /// </summary>
        private Button ApplyButton;
        
        // 右下配置釦行
        private FlowLayoutPanel flowLayoutPanel2;
        
        /// <summary>
        /// Sets DialogResult to OK before closing, and FormClosing can still cancel the close if
        /// the save prompt is cancelled.
        /// </summary>
        private Button CloseButton;
        
        /// <summary>
        /// Item 0 is always "(新規)", which means a name is asked for. The other items are site group
        /// names not yet defined in the project. Add and Duplicate read the trimmed Text.
        /// </summary>
        private ComboBox SiteGroupIdComboBox;
        
        // タイトル文字列
        private string titleText = "ユーザグループ権限";

        // シートID 列
        private TableGrid.GridColumn sheetIdColumn;

        // 表示
        private TableGrid.GridColumn sheetVisibleColumn;

        // シートタブ
        private TableGrid.GridColumn sheetTabColumn;

        // 初期表示
        private TableGrid.GridColumn startSheetColumn;

        // ナビゲーションID 列
        private TableGrid.GridColumn navigationIdColumn;

        // 表示
        private TableGrid.GridColumn navigationVisibleColumn;

        // コンテキスト列
        private TableGrid.GridColumn connectionIdColumn;

        // データセット名
        private TableGrid.GridColumn datasetColumn;

        // 読込み
        private TableGrid.GridColumn readColumn;

        // 書出し
        private TableGrid.GridColumn writeColumn;

        // 挿入
        private TableGrid.GridColumn insertColumn;

        // 修正
        private TableGrid.GridColumn updateColumn;

        // 削除
        private TableGrid.GridColumn deleteColumn;

        // 種類
        private TableGrid.GridColumn dbTypeColumn;
        
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="inProject"></param>
        internal UserGroupForm(Project inProject) : 
                base(inProject)
        {
            // Fetched before InitializeComponent because only the constructor has the project's
            // data hub at hand.
            this.mainFormService = inProject.DataHub.GetService<MainFormService>();
            this.InitializeComponent();
            // Must run after InitializeComponent, because the three grids it adds columns to are
            // created there.
            this.SetupGrids();
            // Keeps the designer title so that UpdateControls can append " [id]" or " [新規]" each
            // time without the suffixes piling up.
            this.titleText = this.Text;
        }
        
        private void SelectInitialGroup()
        {
            // With no groups, the remembered group is also dropped, so a stale reference is not
            // shown the next time.
            if ((this.project.userGroups.Count == 0))
            {
                this.currentGroup = null;
                UserGroupForm.rememberedGroup = null;
                return;
            }
            // The remembered group takes priority over the first group in the list.
            // RemoveButton_Click clears it when that group is deleted.
            if ((UserGroupForm.rememberedGroup != null))
            {
                this.currentGroup = UserGroupForm.rememberedGroup;
                return;
            }
            if ((this.project.userGroups.Count > 0))
            {
                this.currentGroup = this.project.userGroups[0];
            }
        }
        
        /// <summary>
        /// グループの名称を入力する
        /// </summary>
        /// <param name="defaultId"></param>
        /// <returns></returns>
        private string InputGroupName(string defaultId)
        {
            // Finds a free name before asking. For example, if defaultId "グループ1" exists, the loop
            // tries "グループ11", then "グループ12", and so on, because the counter is appended to the
            // unchanged defaultId. An unused defaultId is offered as it is.
            string name = defaultId;
            int counter = 1;
            // 可能な名前が見つかるまで、繰り返す.
            while (this.project.HasUserGroup(name))
            {
                string baseId = defaultId;
                int number = counter++;
                name = (baseId + number.ToString());
            }
            // グループ名称の入力としながら、既存名の場合は、OKにしない.
            InputDialog dialog = new InputDialog("グループ名の入力");
            // The validator keeps the dialog from accepting an empty, disallowed or existing name.
            // A cancelled dialog makes this method return null, and callers then stop.
            dialog.ValidateName += new InputDialog.NameValidator(this.ValidateGroupName);
            if (!dialog.ShowInput(ref name, this))
            {
                return null;
            }
            return name;
        }
        
        /// <summary>
        /// Checks the name in order (empty, then Model.IsStringClean, then an existing group),
        /// shows a warning for the first check that fails, and returns true only when all three
        /// pass.
        /// </summary>
        private bool ValidateGroupName(string inputId)
        {
            if (string.IsNullOrEmpty(inputId))
            {
                Startup.ShowWarning("グループ名を入力してください。", this);
            }
            else if (!Model.IsStringClean(inputId, true))
            {
                Startup.ShowWarning("グループ名には指定できない名前です。", this);
            }
            else if (this.project.HasUserGroup(inputId))
            {
                Startup.ShowWarning(("「" 
                            + (inputId + "」グループは、既に存在されています。")), this);
            }
            else
            {
                return true;
            }
            return false;
        }
        
        /// <summary>
        /// 各情報表制御の設定
        /// </summary>
        private void SetupGrids()
        {
            // The column objects are kept in fields because rows are later read and written by
            // indexing with them. Each ID column is added with false as the last argument, and
            // each checkbox column with true.
            this.sheetIdColumn = this.SheetTableGrid.AddColumn("sheetId", "シートID", Model.DataTypes.String, ContextLayout.ControlKind.TextBox, 200, false);
            this.sheetVisibleColumn = this.SheetTableGrid.AddColumn("check", "表示", Model.DataTypes.Boolean, ContextLayout.ControlKind.CheckBox, 35, true);
            this.sheetTabColumn = this.SheetTableGrid.AddColumn("sheetTab", "シートタブ", Model.DataTypes.Boolean, ContextLayout.ControlKind.CheckBox, 50, true);
            this.startSheetColumn = this.SheetTableGrid.AddColumn("startsheet", "初期表示", Model.DataTypes.Boolean, ContextLayout.ControlKind.CheckBox, 50, true);
            // Scaling runs after all columns of a grid are added, so every column's width follows
            // the form's auto-scale dimensions.
            this.SheetTableGrid.ScaleColumns(this.CurrentAutoScaleDimensions);
            this.navigationIdColumn = this.NavigationTableGrid.AddColumn("navigationId", "ナビゲーションID", Model.DataTypes.String, ContextLayout.ControlKind.TextBox, 200, false);
            this.navigationVisibleColumn = this.NavigationTableGrid.AddColumn("check", "表示", Model.DataTypes.Boolean, ContextLayout.ControlKind.CheckBox, 35, true);
            this.NavigationTableGrid.ScaleColumns(this.CurrentAutoScaleDimensions);
            this.connectionIdColumn = this.ConnectionTableGrid.AddColumn("connectionId", "コンテキスト", Model.DataTypes.String, ContextLayout.ControlKind.TextBox, 180, false);
            this.datasetColumn = this.ConnectionTableGrid.AddColumn("dataset", "データセット/ファイル名", Model.DataTypes.String, ContextLayout.ControlKind.ComboBox, 120, true);
            // Lets a dataset or file name be typed even when it is not one of the Options filled
            // in by ConnectionTableGrid_DropDownOpening.
            this.datasetColumn.AllowTextInput = true;
            this.readColumn = this.ConnectionTableGrid.AddColumn("read", "読込", Model.DataTypes.Boolean, ContextLayout.ControlKind.CheckBox, 32, true);
            this.writeColumn = this.ConnectionTableGrid.AddColumn("write", "書出", Model.DataTypes.Boolean, ContextLayout.ControlKind.CheckBox, 32, true);
            this.insertColumn = this.ConnectionTableGrid.AddColumn("insert", "挿入", Model.DataTypes.Boolean, ContextLayout.ControlKind.CheckBox, 32, true);
            this.updateColumn = this.ConnectionTableGrid.AddColumn("update", "修正", Model.DataTypes.Boolean, ContextLayout.ControlKind.CheckBox, 32, true);
            this.deleteColumn = this.ConnectionTableGrid.AddColumn("delete", "削除", Model.DataTypes.Boolean, ContextLayout.ControlKind.CheckBox, 32, true);
            this.dbTypeColumn = this.ConnectionTableGrid.AddColumn("dbType", "種類", Model.DataTypes.String, ContextLayout.ControlKind.TextBox, 80, false);
            // Freezes the first column, the context ID, so it stays visible while the permission
            // columns scroll.
            this.ConnectionTableGrid.SetFrozenColumns(1);
            this.ConnectionTableGrid.ScaleColumns(this.CurrentAutoScaleDimensions);
        }
        
        /// <summary>
        /// Requires currentGroup to be non-null. Sheet and navigation entries are removed and
        /// rebuilt from every grid row. Connection permissions are fetched or created per row and
        /// updated in place, without being cleared first.
        /// </summary>
        private void StoreGroupPermissions()
        {
            this.currentGroup.RemoveCategory(UserGroup.CategoryType.Sheet);
            foreach (TableGrid.GridRow rowData in this.SheetTableGrid.RowItems)
            {
                Frame sheet = ((Frame)(rowData.Tag));
                bool visible = rowData.GetBoolean(this.sheetVisibleColumn);
                bool isStart = rowData.GetBoolean(this.startSheetColumn);
                this.currentGroup.SetSheetPermission(sheet, visible);
                // If several rows have the initial display box checked, the last one in Id order
                // wins. This loop never sets InitialSheet to null itself.
                if (isStart)
                {
                    this.currentGroup.InitialSheet = sheet;
                }
            }
            this.currentGroup.RemoveCategory(UserGroup.CategoryType.Navigation);
            foreach (TableGrid.GridRow navigationRow in this.NavigationTableGrid.RowItems)
            {
                Navigation navigation = ((Navigation)(navigationRow.Tag));
                bool visible = navigationRow.GetBoolean(this.navigationVisibleColumn);
                this.currentGroup.SetNavigationPermission(navigation, visible);
            }
            foreach (TableGrid.GridRow connectionRow in this.ConnectionTableGrid.RowItems)
            {
                Context.ConnectionClass connection = ((Context)(connectionRow.Tag)).Connection;
                UserGroup.ConnectionPermission permission = this.currentGroup.GetOrCreateConnectionPermission(connection);
                permission.IsReadAllowed = connectionRow.GetBoolean(this.readColumn);
                permission.canCreate = connectionRow.GetBoolean(this.insertColumn);
                permission.canDelete = connectionRow.GetBoolean(this.updateColumn);
                permission.canExecute = connectionRow.GetBoolean(this.deleteColumn);
                // The write flag is assigned only when the grid value differs from the current
                // one.
                bool writeAllowed = connectionRow.GetBoolean(this.writeColumn);
                if ((permission.IsWriteAllowed != writeAllowed))
                {
                    permission.IsWriteAllowed = writeAllowed;
                }
                // For this input type the dataset cell names a cloud source. A name that resolves
                // to the connection's own data source is stored as null. Any other name stores
                // whatever FindCloudDbSource returns.
                if ((connection.PersistenceInputType == Context.ConnectionClass.InputType.Awkvs))
                {
                    string nameStr = connectionRow.GetString(this.datasetColumn);
                    CloudDbDataSource cds = this.project.FindCloudDbSource(nameStr);
                    if ((cds == connection.DataSource))
                    {
                        permission.dataSource = null;
                    }
                    else
                    {
                        permission.dataSource = cds;
                    }
                }
            }
        }
        
        /// <summary>
        /// 情報表の表示
        /// </summary>
        private void ShowTables()
        {
            // With no group selected, all three grids are emptied so they show nothing from the
            // previous group.
            if ((this.currentGroup == null))
            {
                this.SheetTableGrid.ClearRows();
                this.SheetTableGrid.RefreshView();
                this.NavigationTableGrid.ClearRows();
                this.NavigationTableGrid.RefreshView();
                this.ConnectionTableGrid.ClearRows();
                this.ConnectionTableGrid.RefreshView();
                return;
            }
            // シート情報
            SortedList<string, Frame> frameList = new SortedList<string, Frame>();
            // Only valid frames are listed, and the SortedList orders them by Id. SortedList.Add
            // throws on a duplicate key, so frame Ids must be unique here.
            foreach (Frame frame in this.project.FrameList)
            {
                if (frame.IsValid())
                {
                    frameList.Add(frame.Id, frame);
                }
            }
            this.SheetTableGrid.ClearRows();
            foreach (KeyValuePair<string, Frame> kv in frameList)
            {
                Frame sheet = kv.Value;

                // シートID, 表示, シートタブ, 初期表示
                TableGrid.GridRow row = this.SheetTableGrid.AppendRow();
                row.Tag = sheet;
                // The row's cells come from currentGroup, which is never null here because the
                // method returns early with empty tables otherwise.
                row[this.sheetVisibleColumn] = this.currentGroup.CanViewSheet(sheet);
                // Row cells are assigned through the column objects kept by SetupGrids, so the
                // order of these assignments does not matter.
                row[this.sheetIdColumn] = sheet.Id;
                row[this.sheetTabColumn] = sheet.IsActive;
                // The condition checks the first cell only on the row whose frame is the group's
                // InitialSheet, and leaves the other rows unset.
                Frame lastSheet = this.currentGroup.InitialSheet;
                if ((((lastSheet == null) 
                            && (lastSheet == sheet)) 
                            || (lastSheet == sheet)))
                {
                    row[this.startSheetColumn] = true;
                }
            }
            this.SheetTableGrid.RefreshView();

            // ナビゲーション
            SortedList<string, Navigation> navigationList = new SortedList<string, Navigation>();
            // Navigations are not filtered, and as with frames, a duplicate Id would make
            // SortedList.Add throw.
            foreach (Navigation navigation in this.project.navigations)
            {
                navigationList.Add(navigation.Id, navigation);
            }
            this.NavigationTableGrid.ClearRows();
            foreach (KeyValuePair<string, Navigation> kv in navigationList)
            {
                Navigation nav = kv.Value;

                // ナビゲーションID, 表示
                TableGrid.GridRow row = this.NavigationTableGrid.AppendRow();
                row.Tag = nav;
                row[this.navigationVisibleColumn] = this.currentGroup.CanViewNavigation(nav);
                row[this.navigationIdColumn] = nav.Id;
            }
            this.NavigationTableGrid.RefreshView();

            // IO 情報
            SortedList<string, Context> connectionList = new SortedList<string, Context>();
            foreach (Context context in this.project.ContextClassList)
            {
                // Only contexts of type Connect are listed, so other contexts get no I/O
                // permission rows.
                if ((context.ContextType == Context.UseType.Connect))
                {
                    connectionList.Add(context.Id, context);
                }
            }
            this.ConnectionTableGrid.ClearRows();
            foreach (KeyValuePair<string, Context> kv in connectionList)
            {
                Context cx = kv.Value;
                Context.ConnectionClass info = cx.Connection;

                // コンテキスト, 種類
                TableGrid.GridRow row = this.ConnectionTableGrid.AppendRow();
                row.Tag = cx;
                row[this.connectionIdColumn] = cx.Id;
                row[this.dbTypeColumn] = info.Persistence.DisplayName;
                // For text file connections the cell shows the full path, and the shared dataset
                // column's options become that single path. Because the options live on the
                // column, ConnectionTableGrid_DropDownOpening resets them for whichever row is
                // being edited.
                if (Context.ConnectionClass.IsTextFileType(info.Persistence.InputKind))
                {
                    // ファイル名.
                    row[this.datasetColumn] = info.FullPath;
                    TableGrid.GridColumn column = this.datasetColumn;
                    column.Options = new string[] {
                        info.FullPath};
                }
                else if ((info.Persistence is CloudDbConnector))
                {
                    // クラウド
                    UserGroup.ConnectionPermission permission = this.currentGroup.FindConnectionPermission(info);
                    // A group-specific data source override wins. Otherwise the connection's own
                    // data source name is shown, which matches the null stored by
                    // StoreGroupPermissions for that case.
                    if (((permission != null) && (permission.dataSource != null)))
                    {
                        row[this.datasetColumn] = permission.dataSource.Name;
                    }
                    else
                    {
                        row[this.datasetColumn] = info.DataSourceName;
                    }
                }
                else if ((info.Persistence is RdbPersistence))
                {
                    // DB
                    row[this.datasetColumn] = info.DataSourceName;
                }
                // 読込, 書出, 挿入, 修正, 削除
                row[this.readColumn] = this.currentGroup.CanReadConnection(info);
                row[this.writeColumn] = this.currentGroup.CanWriteConnection(info);
                row[this.insertColumn] = this.currentGroup.CanCreateConnection(info);
                row[this.updateColumn] = this.currentGroup.CanDeleteConnection(info);
                row[this.deleteColumn] = this.currentGroup.CanExecuteConnection(info);
            }
            this.ConnectionTableGrid.RefreshView();
        }
        
        private void UpdateControls()
        {
            // With no group, the register, duplicate and remove buttons are disabled and the title
            // shows the new-group marker.
            if ((this.currentGroup == null))
            {
                this.RegisterButton.Enabled = false;
                this.DuplicateButton.Enabled = false;
                this.RemoveButton.Enabled = false;
                this.Text = (this.titleText + " [新規]");
                return;
            }
            this.RegisterButton.Enabled = true;
            this.DuplicateButton.Enabled = true;
            // Groups whose IsEnabled is true cannot be removed, so the button stays disabled for
            // them.
            this.RemoveButton.Enabled = !this.currentGroup.IsEnabled;
            this.Text = (this.titleText + (" [" + (this.currentGroup.Id + "]")));
        }
        
        /// <summary>
        /// Rebuilds the tree from the project's group list in list order. The project's
        /// CurrentUserGroup is shown bold and underlined, and all other groups are shown bold. The
        /// node of currentGroup is selected so that the tree and the grids agree, and if this
        /// raises AfterSelect, the handler returns because the group is unchanged.
        /// </summary>
        private void ShowGroupTree()
        {
            this.GroupTreeView.BeginUpdate();
            this.GroupTreeView.Nodes.Clear();
            foreach (UserGroup group in this.project.userGroups)
            {
                TreeNode node = new TreeNode(group.Id);
                node.Tag = group;
                if ((group == this.project.CurrentUserGroup))
                {
                    // Each node gets its own new Font built from the tree's font.
                    node.NodeFont = new System.Drawing.Font(this.GroupTreeView.Font, ((System.Drawing.FontStyle.Bold | System.Drawing.FontStyle.Underline)));
                }
                else
                {
                    node.NodeFont = new System.Drawing.Font(this.GroupTreeView.Font, System.Drawing.FontStyle.Bold);
                }
                if ((group == this.currentGroup))
                {
                    this.GroupTreeView.SelectedNode = node;
                }
                this.GroupTreeView.Nodes.Add(node);
            }
            this.GroupTreeView.EndUpdate();
        }
        
        /// <summary>
        /// グループ一覧のノード選択 イベント
        /// </summary>
        private void GroupTreeView_AfterSelect(object sender, System.Windows.Forms.TreeViewEventArgs e)
        {
            // Set only by UserGroupForm_Load while the tree is first filled, so selection events
            // raised during that build do not reload the grids.
            if ((this.escapeChange == true))
            {
                return;
            }
            if ((e.Node == null))
            {
                return;
            }
            UserGroup group = (e.Node.Tag as UserGroup);
            // Reselecting the shown group keeps any unsaved grid edits as they are.
            if ((group == this.currentGroup))
            {
                return;
            }
            this.currentGroup = group;
            this.UpdateControls();
            this.ShowTables();
            // The grids now match the stored group, so nothing is pending.
            this.isTouched = false;
        }
        
        private void GroupTreeView_BeforeSelect(object sender, System.Windows.Forms.TreeViewCancelEventArgs e)
        {
            // Runs before the selection changes. Cancelling the save prompt keeps the old node
            // selected, and its edits stay unsaved.
            if (!this.ConfirmSave())
            {
                e.Cancel = true;
                return;
            }
        }
        
        private void GroupTreeView_AfterLabelEdit(object sender, System.Windows.Forms.NodeLabelEditEventArgs e)
        {
            // An empty or null label, as when editing is cancelled, rejects the edit.
            if (string.IsNullOrEmpty(e.Label))
            {
                e.CancelEdit = true;
                return;
            }
            UserGroup group = (e.Node.Tag as UserGroup);
            // The untrimmed label is compared with the Id, but the trimmed one is checked for
            // clashes. For example, renaming group "A" to "A " trims to "A", finds the group
            // itself, and shows the already-defined warning.
            if ((group.Id == e.Label))
            {
                return;
            }
            string candidateId = e.Label.Trim();
            if ((this.project.FindUserGroup(candidateId) == null))
            {
                if (Startup.AskConfirmOrCancel("次のグループ名に変更しますか?", candidateId, "グループ名の変更", true, "変更"))
                {
                    // UpdateControls refreshes the title with the new Id. CancelEdit stays false,
                    // so the tree keeps the typed label.
                    group.Id = candidateId;
                    this.UpdateControls();
                    return;
                }
                e.CancelEdit = true;
                return;
            }
            Startup.ShowWarning("既に定義されている名称です。", this);
            e.CancelEdit = true;
        }
        
        private void UserGroupForm_Load(object sender, System.EventArgs e)
        {
            // The waiting state covers only the fetch of site group names.
            this.mainFormService.SetWaiting(true);
            this.siteGroupNames = SiteContext.GetGroupNames();
            this.ShowSiteGroupNames();
            this.mainFormService.SetWaiting(false);
            // From here until 515, tree selection events are ignored, so building the tree does
            // not trigger AfterSelect work.
            this.escapeChange = true;
            this.SelectInitialGroup();
            this.ShowGroupTree();
            this.UpdateControls();
            this.ShowTables();
            this.escapeChange = false;
            // Loading the grids must not count as an edit.
            this.isTouched = false;
        }
        
        private void ShowSiteGroupNames()
        {
            // Called again after add, duplicate and remove, so the list keeps leaving out names
            // already defined in the project.
            this.SiteGroupIdComboBox.BeginUpdate();
            this.SiteGroupIdComboBox.Items.Clear();
            this.SiteGroupIdComboBox.Items.Add("(新規)");
            if ((this.siteGroupNames != null))
            {
                foreach (string name in this.siteGroupNames)
                {
                    if ((this.project.HasUserGroup(name) == false))
                    {
                        this.SiteGroupIdComboBox.Items.Add(name);
                    }
                }
            }
            this.SiteGroupIdComboBox.EndUpdate();
            // Always resets the choice to "(新規)", so the next Add asks for a name unless another
            // item is picked.
            this.SiteGroupIdComboBox.SelectedIndex = 0;
        }
        
        private void UserGroupForm_FormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
        {
            // Close, Escape and the register button all pass through here. Cancelling the save
            // prompt keeps the dialog open.
            if (!this.ConfirmSave())
            {
                e.Cancel = true;
                return;
            }
            if (((this.currentGroup != null) 
                        && !(string.IsNullOrEmpty(this.currentGroup.Id))))
            {
                // A group with a non-empty Id is remembered for the next opening. Otherwise the
                // remembered group is cleared.
                UserGroupForm.rememberedGroup = this.currentGroup;
                return;
            }
            UserGroupForm.rememberedGroup = null;
        }
        
        /// <summary>
        /// Returns true when nothing is pending or when the user answers Yes (registered) or No
        /// (edits discarded). It returns false only on Cancel, because only then does isTouched
        /// stay true. On No, the grids keep the edited values until they are next rebuilt.
        /// </summary>
        private bool ConfirmSave()
        {
            if ((this.isTouched && (this.currentGroup != null)))
            {
                DialogResult ret = Startup.AskYesNoCancel("次の定義内容が修正されています。\n登録しますか?", this.currentGroup.Id, this.Text, "登録");
                if ((ret == DialogResult.Yes))
                {
                    this.Register();
                    this.ShowGroupTree();
                    this.UpdateControls();
                    this.ShowTables();
                }
                else if ((ret == DialogResult.No))
                {
                    this.isTouched = false;
                }
                if (this.isTouched)
                {
                    return false;
                }
            }
            return true;
        }
        
        /// <summary>
        /// Register always returns true, so this always closes the dialog, and FormClosing then
        /// finds nothing pending.
        /// </summary>
        private void RegisterButton_Click(object sender, System.EventArgs e)
        {
            if ((this.currentGroup == null))
            {
                return;
            }
            if (this.Register())
            {
                this.Close();
            }
        }
        
        private void ApplyButton_Click(object sender, System.EventArgs e)
        {
            if ((this.currentGroup == null))
            {
                return;
            }
            this.Register();
            this.ShowGroupTree();
            this.UpdateControls();
            this.ShowTables();
        }
        
        /// <summary>
        /// Requires a non-null currentGroup. The group is added to the project only when no group
        /// with its Id exists, so a group created by Add is not added twice. The method always
        /// returns true.
        /// </summary>
        private bool Register()
        {
            if (!(this.project.HasUserGroup(this.currentGroup.Id)))
            {
                this.project.userGroups.Add(this.currentGroup);
            }
            this.StoreGroupPermissions();
            this.isTouched = false;
            this.project.MarkDirty();
            return true;
        }
        
        private void AddButton_Click(object sender, System.EventArgs e)
        {
            if (!this.ConfirmSave())
            {
                return;
            }
            // The trimmed combo box text is either the "(新規)" marker, which makes InputGroupName
            // ask for a name, or a site group name used as it is.
            string groupName = this.SiteGroupIdComboBox.Text.Trim();
            if ((groupName == "(新規)"))
            {
                groupName = this.InputGroupName("グループ1");
                if ((groupName == null))
                {
                    return;
                }
            }
            else if (this.project.HasUserGroup(groupName))
            {
                // A site group name that is already defined is silently ignored.
                // ShowSiteGroupNames normally leaves such names out of the list.
                return;
            }
            this.currentGroup = new UserGroup(groupName);
            // The new group is added and marked dirty at once, so it exists without a Register.
            // ShowTables then shows the permissions a fresh UserGroup reports.
            this.project.userGroups.Add(this.currentGroup);
            this.ShowGroupTree();
            this.UpdateControls();
            this.ShowTables();
            this.project.MarkDirty();
            this.ShowSiteGroupNames();
            this.isTouched = false;
        }
        
        private void DuplicateButton_Click(object sender, System.EventArgs e)
        {
            if ((this.currentGroup == null))
            {
                return;
            }
            if (!this.ConfirmSave())
            {
                return;
            }
            string groupName = this.SiteGroupIdComboBox.Text.Trim();
            if ((groupName == "(新規)"))
            {
                // The suggested name is built from the source group's Id. For example, "A" is
                // offered as "A1", or "A2" if "A1" exists.
                groupName = this.InputGroupName(this.currentGroup.Id);
                if ((groupName == null))
                {
                    return;
                }
            }
            else if (this.project.HasUserGroup(groupName))
            {
                return;
            }
            UserGroup newUserGroup = new UserGroup(groupName);
            // Permissions are copied in the model first. StoreGroupPermissions then writes the
            // grid rows, which still show the source group, into the copy. ShowTables is not
            // called, so the grids keep those rows for the new group.
            newUserGroup.CopyPermissionsFrom(this.currentGroup);
            this.project.userGroups.Add(newUserGroup);
            this.currentGroup = newUserGroup;
            this.ShowGroupTree();
            this.StoreGroupPermissions();
            this.UpdateControls();
            this.ShowSiteGroupNames();
            this.isTouched = false;
        }
        
        private void RemoveButton_Click(object sender, System.EventArgs e)
        {
            if ((this.currentGroup == null))
            {
                return;
            }
            // Groups whose IsEnabled is true are never removed, which matches the disabled button.
            if (this.currentGroup.IsEnabled)
            {
                return;
            }
            if (Startup.AskConfirmOrCancel("次のグループを削除しまか?", this.currentGroup.Id, "グループの削除", true, "削除"))
            {
                this.project.userGroups.Remove(this.currentGroup);
                this.project.MarkDirty();
                // Clearing the remembered reference stops SelectInitialGroup from bringing back
                // the removed group.
                if ((UserGroupForm.rememberedGroup == this.currentGroup))
                {
                    UserGroupForm.rememberedGroup = null;
                }
                this.currentGroup = null;
                // Falls back to the remembered group or to the first remaining group, or to null
                // when none are left.
                this.SelectInitialGroup();
                this.ShowGroupTree();
                this.ShowTables();
                this.UpdateControls();
                this.ShowSiteGroupNames();
                this.isTouched = false;
            }
        }
        
        private void Cm_RenameMenuItem_Click(object sender, System.EventArgs e)
        {
            // Does nothing without a selected node. Otherwise the label edit is checked in
            // GroupTreeView_AfterLabelEdit.
            if ((this.GroupTreeView.SelectedNode == null))
            {
                return;
            }
            this.GroupTreeView.SelectedNode.BeginEdit();
        }
        
        /// <summary>
        /// 入出力表の編集
        /// </summary>
        private void ConnectionTableGrid_CellActivated(TableGrid.GridRow row, TableGrid.GridColumn column)
        {
            // Any cell activation counts as an edit, even if no value changes.
            this.isTouched = true;
            // Toggling write copies its new value to insert, update and delete. For example,
            // checking write checks all three. The read column is left alone.
            if (((column == this.writeColumn) 
                        && (row != null)))
            {
                bool value = row.GetBoolean(this.writeColumn);
                row[this.insertColumn] = value;
                row[this.updateColumn] = value;
                row[this.deleteColumn] = value;
            }
        }
        
        /// <summary>
        /// 選択行のコンテキストを表示
        /// </summary>
        private void ConnectionTableGrid_RowSelected(GridBase sender, GridBase.GridColumnBase column, GridBase.GridRowBase row, GridBase.GridCellBase cell)
        {
            // Opens the selected context's page in the main form with the tab name
            // "PermissionTabPage".
            if ((row == null))
            {
                return;
            }
            Context cx = (row.Tag as Context);
            if (cx != null)
            {
                // 接続情報ページが表示状態であることを指定
                this.mainFormService.mainForm.ShowContextPage(cx, "PermissionTabPage");
            }
        }
        
        /// <summary>
        /// DataCell のデータを設定
        /// </summary>
        private void ConnectionTableGrid_DropDownOpening()
        {
            // 現在編集中の行
            TableGrid.GridRow row = this.ConnectionTableGrid.CurrentRow;
            // The dataset column's Options are shared by all rows, so they are refilled for the
            // current row each time a dropdown opens.
            if ((row == null))
            {
                return;
            }
            // Text file connections get only the current cell value, cloud connections the labels
            // of CloudDbDataSource, and RDB connections the labels of DataBase. Other kinds keep
            // whatever options were set before.
            DataPersistence info = ((Context)(row.Tag)).Connection.Persistence;
            if (Context.ConnectionClass.IsTextFileType(info.InputKind))
            {
                // ファイル名の一覧
                TableGrid.GridColumn column = this.datasetColumn;
                column.Options = new string[] {
                        Model.CastString(row[this.datasetColumn])};
            }
            else if ((info is CloudDbConnector))
            {
                // クラウドの一覧
                string[] vals = this.project.GetDataSourceLabels<CloudDbDataSource>();
                TableGrid.GridColumn column = this.datasetColumn;
                column.Options = vals;
            }
            else if ((info is RdbPersistence))
            {
                // DB 定義一覧
                string[] vals = this.project.GetDataSourceLabels<DataBase>();
                TableGrid.GridColumn column = this.datasetColumn;
                column.Options = vals;
            }
        }
        
        private void SheetTableGrid_CellActivated(TableGrid.GridRow row, TableGrid.GridColumn column)
        {
            // Only marks the group as edited. Values are read from the grid when Register runs.
            this.isTouched = true;
        }
        
        private void NavigationTableGrid_CellActivated(TableGrid.GridRow row, TableGrid.GridColumn column)
        {
            this.isTouched = true;
        }
        
        private void CloseButton_Click(object sender, System.EventArgs e)
        {
            // Close still raises FormClosing, where unsaved edits are offered for saving.
            this.DialogResult = DialogResult.OK;
            this.Close();
        }
        
        // シート情報表表示
        internal void ShowSheetPermissions(IWin32Window owner)
        {
            // The tab is chosen before ShowDialog, and the Load handler does not change it, so the
            // dialog opens on that page.
            this.tabControl1.SelectedTab = this.sheetPage;
            this.ShowDialog(owner);
        }
        
        // ナビゲーション情報表表示
        internal void ShowNavigationPermissions(IWin32Window owner)
        {
            // Same as ShowSheetPermissions, but for the navigation page.
            this.tabControl1.SelectedTab = this.navigationPage;
            this.ShowDialog(owner);
        }
        
        /// <summary>
        /// [ESCAPE] Close
        /// </summary>
        protected override bool ProcessDialogKey(Keys keyData)
        {
            // Escape closes through Close, so the FormClosing save prompt still applies. Returning
            // true marks the key as handled.
            if ((keyData == Keys.Escape))
            {
                this.Close();
                return true;
            }
            return base.ProcessDialogKey(keyData);
        }
        
        private void UserGroupForm_HelpButtonClicked(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Setting Cancel suppresses the form's default help behavior after the manual page is
            // opened.
            Startup.OpenManualPage("UserGroupForm");
            e.Cancel = true;
        }
        
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Disposes the component container only on an explicit dispose, then lets the base
            // class finish.
            if (((disposing && (this.components != null))))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }
        
        /// <summary>
        /// Builds the layout and wires every event handler used above. AcceptButton is
        /// RegisterButton, so Enter registers and closes, and FormClosing and Load are hooked here.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new Container();
            this.tabControl1 = new TabControl();
            this.sheetPage = new TabPage();
            this.SheetTableGrid = new TableGrid();
            this.navigationPage = new TabPage();
            this.NavigationTableGrid = new TableGrid();
            this.connectionPage = new TabPage();
            this.ConnectionTableGrid = new TableGrid();
            this.flowLayoutPanel1 = new FlowLayoutPanel();
            this.SiteGroupIdComboBox = new ComboBox();
            this.AddButton = new Button();
            this.DuplicateButton = new Button();
            this.RemoveButton = new Button();
            this.RegisterButton = new Button();
            this.ApplyButton = new Button();
            this.splitContainer1 = new SplitContainer();
            this.GroupTreeView = new TreeView();
            this.flowLayoutPanel2 = new FlowLayoutPanel();
            this.CloseButton = new Button();
            this.treeContextMenuStrip = new ContextMenuStrip(this.components);
            this.Cm_RenameMenuItem = new ToolStripMenuItem();
            this.tabControl1.SuspendLayout();
            this.sheetPage.SuspendLayout();
            this.navigationPage.SuspendLayout();
            this.connectionPage.SuspendLayout();
            this.flowLayoutPanel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).BeginInit();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.flowLayoutPanel2.SuspendLayout();
            this.treeContextMenuStrip.SuspendLayout();
            this.SuspendLayout();
            // 
            // tabControl1
            // 
            this.tabControl1.Controls.Add(this.sheetPage);
            this.tabControl1.Controls.Add(this.navigationPage);
            this.tabControl1.Controls.Add(this.connectionPage);
            this.tabControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabControl1.Location = new Point(0, 0);
            this.tabControl1.Margin = new Padding(4);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            this.tabControl1.Size = new Size(735, 468);
            this.tabControl1.TabIndex = 0;
            // 
            // sheetPage
            // 
            this.sheetPage.Controls.Add(this.SheetTableGrid);
            this.sheetPage.Location = new Point(4, 32);
            this.sheetPage.Margin = new Padding(4);
            this.sheetPage.Name = "sheetPage";
            this.sheetPage.Padding = new Padding(4);
            this.sheetPage.Size = new Size(727, 432);
            this.sheetPage.TabIndex = 0;
            this.sheetPage.Text = "シート";
            this.sheetPage.UseVisualStyleBackColor = true;
            // 
            // SheetTableGrid
            // 
            this.SheetTableGrid.BackColor = System.Drawing.Color.LightGray;
            this.SheetTableGrid.Dock = System.Windows.Forms.DockStyle.Fill;
            this.SheetTableGrid.Font = new System.Drawing.Font("Meiryo UI", 10F);
            this.SheetTableGrid.FullRowSelect = true;
            this.SheetTableGrid.ColumnHeaderVisible = true;
            this.SheetTableGrid.ShowGridLines = true;
            this.SheetTableGrid.Location = new Point(4, 4);
            this.SheetTableGrid.Margin = new Padding(4);
            this.SheetTableGrid.RowHeaderVisible = false;
            this.SheetTableGrid.Name = "SheetTableGrid";
            this.SheetTableGrid.Size = new Size(719, 424);
            this.SheetTableGrid.TabIndex = 0;
            this.SheetTableGrid.TabStop = false;
            this.SheetTableGrid.CellActivated += new TableGrid.CellEventHandler(this.SheetTableGrid_CellActivated);
            // 
            // navigationPage
            // 
            this.navigationPage.Controls.Add(this.NavigationTableGrid);
            this.navigationPage.Location = new Point(4, 32);
            this.navigationPage.Margin = new Padding(4);
            this.navigationPage.Name = "navigationPage";
            this.navigationPage.Padding = new Padding(4);
            this.navigationPage.Size = new Size(727, 432);
            this.navigationPage.TabIndex = 1;
            this.navigationPage.Text = "ナビゲーション";
            this.navigationPage.UseVisualStyleBackColor = true;
            // 
            // NavigationTableGrid
            // 
            this.NavigationTableGrid.BackColor = System.Drawing.Color.LightGray;
            this.NavigationTableGrid.Dock = System.Windows.Forms.DockStyle.Fill;
            this.NavigationTableGrid.Font = new System.Drawing.Font("Meiryo UI", 10F);
            this.NavigationTableGrid.FullRowSelect = true;
            this.NavigationTableGrid.ColumnHeaderVisible = true;
            this.NavigationTableGrid.ShowGridLines = true;
            this.NavigationTableGrid.Location = new Point(4, 4);
            this.NavigationTableGrid.Margin = new Padding(4);
            this.NavigationTableGrid.RowHeaderVisible = false;
            this.NavigationTableGrid.Name = "NavigationTableGrid";
            this.NavigationTableGrid.Size = new Size(719, 424);
            this.NavigationTableGrid.TabIndex = 0;
            this.NavigationTableGrid.TabStop = false;
            this.NavigationTableGrid.CellActivated += new TableGrid.CellEventHandler(this.NavigationTableGrid_CellActivated);
            // 
            // connectionPage
            // 
            this.connectionPage.Controls.Add(this.ConnectionTableGrid);
            this.connectionPage.Location = new Point(4, 32);
            this.connectionPage.Margin = new Padding(4);
            this.connectionPage.Name = "connectionPage";
            this.connectionPage.Padding = new Padding(4);
            this.connectionPage.Size = new Size(727, 432);
            this.connectionPage.TabIndex = 2;
            this.connectionPage.Text = "入出力";
            this.connectionPage.UseVisualStyleBackColor = true;
            // 
            // ConnectionTableGrid
            // 
            this.ConnectionTableGrid.BackColor = System.Drawing.Color.LightGray;
            this.ConnectionTableGrid.Dock = System.Windows.Forms.DockStyle.Fill;
            this.ConnectionTableGrid.Font = new System.Drawing.Font("Meiryo UI", 10F);
            this.ConnectionTableGrid.FullRowSelect = true;
            this.ConnectionTableGrid.ColumnHeaderVisible = true;
            this.ConnectionTableGrid.ShowGridLines = true;
            this.ConnectionTableGrid.Location = new Point(4, 4);
            this.ConnectionTableGrid.Margin = new Padding(4);
            this.ConnectionTableGrid.RowHeaderVisible = false;
            this.ConnectionTableGrid.Name = "ConnectionTableGrid";
            this.ConnectionTableGrid.Size = new Size(719, 424);
            this.ConnectionTableGrid.TabIndex = 0;
            this.ConnectionTableGrid.TabStop = false;
            this.ConnectionTableGrid.CellActivated += new TableGrid.CellEventHandler(this.ConnectionTableGrid_CellActivated);
            this.ConnectionTableGrid.RowSelected += new GridBase.CellEventHandler(this.ConnectionTableGrid_RowSelected);
            this.ConnectionTableGrid.DropDownOpening += new NoArgEventHandler(this.ConnectionTableGrid_DropDownOpening);
            // 
            // flowLayoutPanel1
            // 
            this.flowLayoutPanel1.Controls.Add(this.SiteGroupIdComboBox);
            this.flowLayoutPanel1.Controls.Add(this.AddButton);
            this.flowLayoutPanel1.Controls.Add(this.DuplicateButton);
            this.flowLayoutPanel1.Controls.Add(this.RemoveButton);
            this.flowLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Top;
            this.flowLayoutPanel1.Location = new Point(0, 0);
            this.flowLayoutPanel1.Margin = new Padding(4);
            this.flowLayoutPanel1.Name = "flowLayoutPanel1";
            this.flowLayoutPanel1.Size = new Size(951, 44);
            this.flowLayoutPanel1.TabIndex = 1;
            // 
            // SiteGroupIdComboBox
            // 
            this.SiteGroupIdComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.SiteGroupIdComboBox.FormattingEnabled = true;
            this.SiteGroupIdComboBox.Location = new Point(3, 4);
            this.SiteGroupIdComboBox.Margin = new Padding(3, 4, 3, 3);
            this.SiteGroupIdComboBox.Name = "SiteGroupIdComboBox";
            this.SiteGroupIdComboBox.Size = new Size(250, 31);
            this.SiteGroupIdComboBox.TabIndex = 4;
            // 
            // AddButton
            // 
            this.AddButton.Image = global::TalroRix.Contexer.Properties.Resources.NewConstant;
            this.AddButton.Location = new Point(260, 4);
            this.AddButton.Margin = new Padding(4);
            this.AddButton.Name = "AddButton";
            this.AddButton.Size = new Size(82, 34);
            this.AddButton.TabIndex = 1;
            this.AddButton.Text = "追加";
            this.AddButton.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.AddButton.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.AddButton.UseVisualStyleBackColor = true;
            this.AddButton.Click += new System.EventHandler(this.AddButton_Click);
            // 
            // DuplicateButton
            // 
            this.DuplicateButton.Image = global::TalroRix.Contexer.Properties.Resources.Copy;
            this.DuplicateButton.Location = new Point(350, 4);
            this.DuplicateButton.Margin = new Padding(4);
            this.DuplicateButton.Name = "DuplicateButton";
            this.DuplicateButton.Size = new Size(82, 34);
            this.DuplicateButton.TabIndex = 2;
            this.DuplicateButton.Text = "複製";
            this.DuplicateButton.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.DuplicateButton.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.DuplicateButton.UseVisualStyleBackColor = true;
            this.DuplicateButton.Click += new System.EventHandler(this.DuplicateButton_Click);
            // 
            // RemoveButton
            // 
            this.RemoveButton.Image = global::TalroRix.Contexer.Properties.Resources.action_Cancel_16xLG;
            this.RemoveButton.Location = new Point(440, 4);
            this.RemoveButton.Margin = new Padding(4);
            this.RemoveButton.Name = "RemoveButton";
            this.RemoveButton.Size = new Size(82, 34);
            this.RemoveButton.TabIndex = 3;
            this.RemoveButton.Text = "削除";
            this.RemoveButton.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.RemoveButton.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.RemoveButton.UseVisualStyleBackColor = true;
            this.RemoveButton.Click += new System.EventHandler(this.RemoveButton_Click);
            // 
            // RegisterButton
            // 
            this.RegisterButton.Location = new Point(619, 4);
            this.RegisterButton.Margin = new Padding(4);
            this.RegisterButton.Name = "RegisterButton";
            this.RegisterButton.Size = new Size(112, 34);
            this.RegisterButton.TabIndex = 0;
            this.RegisterButton.Text = "登録";
            this.RegisterButton.UseVisualStyleBackColor = true;
            this.RegisterButton.Click += new System.EventHandler(this.RegisterButton_Click);
            // 
            // ApplyButton
            // 
            this.ApplyButton.Location = new Point(379, 4);
            this.ApplyButton.Margin = new Padding(4);
            this.ApplyButton.Name = "ApplyButton";
            this.ApplyButton.Size = new Size(112, 34);
            this.ApplyButton.TabIndex = 6;
            this.ApplyButton.Text = "適用";
            this.ApplyButton.UseVisualStyleBackColor = true;
            this.ApplyButton.Click += new System.EventHandler(this.ApplyButton_Click);
            // 
            // splitContainer1
            // 
            this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer1.Location = new Point(0, 44);
            this.splitContainer1.Margin = new Padding(4);
            this.splitContainer1.Name = "splitContainer1";
            // 
            // splitContainer1.Panel1
            // 
            this.splitContainer1.Panel1.Controls.Add(this.GroupTreeView);
            // 
            // splitContainer1.Panel2
            // 
            this.splitContainer1.Panel2.Controls.Add(this.tabControl1);
            this.splitContainer1.Panel2.Controls.Add(this.flowLayoutPanel2);
            this.splitContainer1.Size = new Size(951, 513);
            this.splitContainer1.SplitterDistance = 210;
            this.splitContainer1.SplitterWidth = 6;
            this.splitContainer1.TabIndex = 0;
            // 
            // GroupTreeView
            // 
            this.GroupTreeView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.GroupTreeView.FullRowSelect = true;
            this.GroupTreeView.HideSelection = false;
            this.GroupTreeView.LabelEdit = true;
            this.GroupTreeView.Location = new Point(0, 0);
            this.GroupTreeView.Margin = new Padding(4);
            this.GroupTreeView.Name = "GroupTreeView";
            this.GroupTreeView.ShowLines = false;
            this.GroupTreeView.ShowRootLines = false;
            this.GroupTreeView.Size = new Size(210, 513);
            this.GroupTreeView.TabIndex = 0;
            this.GroupTreeView.AfterLabelEdit += new System.Windows.Forms.NodeLabelEditEventHandler(this.GroupTreeView_AfterLabelEdit);
            this.GroupTreeView.BeforeSelect += new System.Windows.Forms.TreeViewCancelEventHandler(this.GroupTreeView_BeforeSelect);
            this.GroupTreeView.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.GroupTreeView_AfterSelect);
            // 
            // flowLayoutPanel2
            // 
            this.flowLayoutPanel2.Controls.Add(this.RegisterButton);
            this.flowLayoutPanel2.Controls.Add(this.CloseButton);
            this.flowLayoutPanel2.Controls.Add(this.ApplyButton);
            this.flowLayoutPanel2.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.flowLayoutPanel2.FlowDirection = System.Windows.Forms.FlowDirection.RightToLeft;
            this.flowLayoutPanel2.Location = new Point(0, 468);
            this.flowLayoutPanel2.Margin = new Padding(4);
            this.flowLayoutPanel2.Name = "flowLayoutPanel2";
            this.flowLayoutPanel2.Size = new Size(735, 45);
            this.flowLayoutPanel2.TabIndex = 1;
            // 
            // CloseButton
            // 
            this.CloseButton.Location = new Point(499, 4);
            this.CloseButton.Margin = new Padding(4);
            this.CloseButton.Name = "CloseButton";
            this.CloseButton.Size = new Size(112, 34);
            this.CloseButton.TabIndex = 11;
            this.CloseButton.Text = "閉じる";
            this.CloseButton.UseVisualStyleBackColor = true;
            this.CloseButton.Click += new System.EventHandler(this.CloseButton_Click);
            // 
            // treeContextMenuStrip
            // 
            this.treeContextMenuStrip.ImageScalingSize = new Size(24, 24);
            this.treeContextMenuStrip.Items.AddRange(new ToolStripItem[] {
                        this.Cm_RenameMenuItem});
            this.treeContextMenuStrip.Name = "treeContextMenuStrip";
            this.treeContextMenuStrip.Size = new Size(193, 34);
            // 
            // Cm_RenameMenuItem
            // 
            this.Cm_RenameMenuItem.Name = "Cm_RenameMenuItem";
            this.Cm_RenameMenuItem.Size = new Size(192, 30);
            this.Cm_RenameMenuItem.Text = "名前の変更(&R)";
            this.Cm_RenameMenuItem.Click += new System.EventHandler(this.Cm_RenameMenuItem_Click);
            // 
            // UserGroupForm
            // 
            this.AcceptButton = this.RegisterButton;
            this.AutoScaleDimensions = new SizeF(144F, 144F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.ClientSize = new Size(951, 557);
            this.Controls.Add(this.splitContainer1);
            this.Controls.Add(this.flowLayoutPanel1);
            this.Font = new System.Drawing.Font("Meiryo UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.HelpButton = true;
            this.Margin = new Padding(4);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "UserGroupForm";
            this.ShowIcon = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "ユーザグループ権限";
            this.HelpButtonClicked += new System.ComponentModel.CancelEventHandler(this.UserGroupForm_HelpButtonClicked);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.UserGroupForm_FormClosing);
            this.Load += new System.EventHandler(this.UserGroupForm_Load);
            this.tabControl1.ResumeLayout(false);
            this.sheetPage.ResumeLayout(false);
            this.navigationPage.ResumeLayout(false);
            this.connectionPage.ResumeLayout(false);
            this.flowLayoutPanel1.ResumeLayout(false);
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).EndInit();
            this.splitContainer1.ResumeLayout(false);
            this.flowLayoutPanel2.ResumeLayout(false);
            this.treeContextMenuStrip.ResumeLayout(false);
            this.ResumeLayout(false);

        }
    }
    
    /// <summary>
    /// Orders declarations by comparing their Id values with Id's own CompareTo.
    /// </summary>
    internal class DeclarationIdComparer : IComparer<IContexerDeclaration>
    {
        
        /// <summary>
        /// The protected constructor means other code uses the shared Instance, or a subclass,
        /// instead of creating comparers.
        /// </summary>
        protected DeclarationIdComparer()
        {
        }
        
        public int Compare(IContexerDeclaration x, IContexerDeclaration y)
        {
            // A null x, or a null Id on x, throws NullReferenceException, so callers must pass
            // only declarations that have Ids.
            return x.Id.CompareTo(y.Id);
        }
        
        /// <summary>
        /// A single shared comparer, created when the class is first used.
        /// </summary>
        internal static DeclarationIdComparer Instance = new DeclarationIdComparer();
    }
}
