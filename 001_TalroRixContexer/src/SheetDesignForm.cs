/*
 * Edits the project's sheets, which are Frame objects. A tree on the left lists them by category,
 * and two tabs on the right show the selected sheet's title, category, area layout, assigned
 * panels and display options. Selecting a node first passes BeforeSelect, where ConfirmSaveChanges
 * can veto the move, and then AfterSelect, where ChangeFrame swaps currentFrame and refills the
 * controls through UpdateFrameControls and LoadPanelGrid. Edits stay in the controls and the panel
 * grid until SaveFrame writes them back to currentFrame and redraws the tree. The inherited
 * isTouched and escapeChange flags are shared by all these steps. The class also acts as the
 * import enumerator for ImportForm, and it provides the sheet deletion used by both the button and
 * the context menu.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace TalroRix.Contexer {
    /// <summary>
    /// Dialog for designing sheets; it also supplies ImportForm with the list of importable frames
    /// and performs their import.
    /// </summary>
    internal class SheetDesignForm : ContexerDialog, IImportEnumerator {
        #region インスタンス変数

        /// <summary>
        /// Back/forward list of visited frames. Only ChangeFrame with _focus false pushes onto it,
        /// so moving through the history never adds entries of its own.
        /// </summary>
        private HistoryStack<Frame> history = new HistoryStack<Frame>();

        #endregion
        #region フィールド

        /// <summary>
        /// The frame being edited, or null when no sheet is selected. Most handlers check it for
        /// null, and UpdateFrameControls hides the tabs while it is null.
        /// </summary>
        private Frame currentFrame;
        /// <summary>
        /// Form caption captured right after InitializeComponent. Each refresh appends a suffix to
        /// this base, so suffixes never pile up.
        /// </summary>
        private string baseTitle;
        private MainForm mainForm;
        private MainFormService formService;
        /// <summary>
        /// Trimmed search text used by LoadSheetTree. It stays null until the first real search
        /// edit, and null or empty means no filter.
        /// </summary>
        private string filterText;

        /// <summary>
        /// Column handles returned by InitializePanelGrid; rows are read and written by indexing
        /// with them.
        /// </summary>
        private TableGrid.GridColumn panelNoColumn;
        private TableGrid.GridColumn panelIdColumn;
        private TableGrid.GridColumn widthColumn;
        private TableGrid.GridColumn heightColumn;
        private TableGrid.GridColumn hiddenColumn;

        #endregion

        #region コンポーネント

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Button RegisterButton;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel1;
        private System.Windows.Forms.Button NewButton;
        private System.Windows.Forms.Button DeleteButton;
        private System.Windows.Forms.SplitContainer splitContainer1;
        private TableGrid PanelTableGrid;
        private System.Windows.Forms.CheckBox TabEnableCheckBox;
        private System.Windows.Forms.CheckBox FirstSheetCheckBox;
        private System.Windows.Forms.CheckBox FixedCheckBox;
        private System.Windows.Forms.Button RelationButton;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.Label label2;
        private LayoutDesignControl layoutDesignCtrl1;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.ListBox PanelListBox;
        private System.Windows.Forms.Button PanelRemoveButton;
        private System.Windows.Forms.Button PanelAddButton;
        private System.Windows.Forms.TextBox NaviMessageTextBox;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.ComboBox CategoryComboBox;
        private System.Windows.Forms.TextBox SheetNameTextBox;
        private System.Windows.Forms.TreeView SheetTreeView;
        private System.Windows.Forms.Button DefOrderButton;
        private System.Windows.Forms.Button ApplyButton;
        private System.Windows.Forms.ContextMenuStrip treeContextMenuStrip;
        private System.Windows.Forms.ToolStripMenuItem Cm_RenameMenuItem;
        private System.Windows.Forms.Button SheetTabButton;
        private System.Windows.Forms.Button ImportButton;
        private System.Windows.Forms.TextBox SearchTextBox;
        private System.Windows.Forms.PictureBox TabColorPictureBox;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel2;
        private System.Windows.Forms.ColorDialog tabColorDialog;
        private System.Windows.Forms.Button CloseButton;
        private System.Windows.Forms.Button ClearAreaButton;
        private System.Windows.Forms.ToolStripMenuItem Cm_OpenDeclearMenuItem;
        private System.Windows.Forms.Button DuplicateButton;
        private System.Windows.Forms.Button PermissionButton;
        private System.Windows.Forms.Button ArrangeAreaButton;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.ToolStripMenuItem Cm_DeleteMenuItem;
        private System.Windows.Forms.Label MinimumSizeLabel;
        private System.Windows.Forms.TextBox MinimumSizeTextBox;
        private System.Windows.Forms.ContextMenuStrip ColorContextMenuStrip;
        private System.Windows.Forms.ToolStripMenuItem Cm_EditColorMenuItem;
        private System.Windows.Forms.TabControl tabControl1;
        private System.Windows.Forms.TabPage tabPage1;
        private System.Windows.Forms.TabPage tabPage2;
        private System.Windows.Forms.CheckBox InitialLoadCheckBox;
        private System.Windows.Forms.PictureBox TabIconPictureBox;
        private System.Windows.Forms.Label label1;
        #endregion

        /// <summary>
        /// Needs a Project whose DataHub can supply a MainFormService. InitializeComponent must run
        /// before baseTitle is read and before the grid columns are added.
        /// </summary>
        internal SheetDesignForm(Project _project)
            : base(_project) {
            formService = _project.DataHub.GetService<MainFormService>();
            mainForm = formService.mainForm;
            InitializeComponent();

            baseTitle = Text;
            currentFrame = null;

            InitializePanelGrid();

            // Holding Shift while the dialog opens skips restoring the saved window, splitter and
            // grid settings. It also skips the initial frame choice, so the dialog starts with no
            // sheet selected.
            if (Control.ModifierKeys == Keys.Shift) {
                return;
            }

            SettingManager.RestoreObject<Form>("SheetForm.Region", this);
            SettingManager.RestoreObject<SplitContainer>("SheetForm.Spliter", splitContainer1);
            SettingManager.RestoreObject("SheetForm.PanelGrid", PanelTableGrid);

            SelectInitialFrame();

            AttachTouchedEvents(tabPage2.Controls);
        }

        /// <summary>
        /// Prefers the project's selected frame, but only if it is still in FrameList. Otherwise it
        /// falls back to the first frame passing IsValid(). It leaves currentFrame null when there is
        /// none.
        /// </summary>
        private void SelectInitialFrame() {
            // Returns with currentFrame unchanged when the list is empty. Both callers clear it to
            // null first.
            if (project.FrameList.Count == 0) {
                return;
            }
            currentFrame = project.SelectedFrame;
            if (currentFrame == null || !(project.FrameList.Contains(currentFrame))) {
                foreach (Frame f in project.FrameList) {
                    if (f.IsValid()) {
                        currentFrame = f;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Returns null when the user cancels. Otherwise it returns the entered name, which the
        /// dialog has already run through ValidateSheetName. The suggested default comes from
        /// MakeUniqueSheetId, so it starts out unused.
        /// </summary>
        private string InputNewSheetName(string _name) {
            string str = project.MakeUniqueSheetId(_name);

            InputDialog dlg = new InputDialog("新しいシート名の入力");
            dlg.ValidateName += new InputDialog.NameValidator(ValidateSheetName);
            if (!dlg.ShowInput(ref str, this)) {
                return null;
            }

            return str;
        }

        /// <summary>
        /// Checks run in this order: empty, not accepted by Model.IsStringClean, already used by
        /// another frame. The first failure shows its warning and returns false, so the user sees
        /// only one message per attempt.
        /// </summary>
        private bool ValidateSheetName(string _name) {
            if (string.IsNullOrEmpty(_name)) {
                Startup.ShowWarning((LocalizedMessage)"シート名を入力してください。", this);
            } else if (!Model.IsStringClean(_name, false)) {
                Startup.ShowWarning((LocalizedMessage)"シート名には指定できない名前です。", this);
            } else if (project.GetFrame(_name) != null) {
                Startup.ShowWarning((LocalizedMessage)("シート「" + _name + "」は、既に存在されています。"), this);
            } else {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns true when there is nothing pending, when Yes led to a successful save, or when
        /// No discarded the edits. It returns false on Cancel and also when SaveFrame fails,
        /// because SaveFrame returns before clearing isTouched, which is still true at the check
        /// below.
        /// </summary>
        private bool ConfirmSaveChanges() {
            if (isTouched && currentFrame != null) {
                DialogResult dr = Startup.AskYesNoCancel((LocalizedMessage)"次の定義内容が修正されています。\n登録しますか?", currentFrame.Id, Text, "登録");
                if (dr == DialogResult.Yes) {
                    SaveFrame();
                } else if (dr == DialogResult.No) {
                    isTouched = false;
                }
                if (isTouched) {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Fills the unassigned list with window-type contexts that have no Frame. Contexts of
        /// other types never appear here, even when they are unattached.
        /// </summary>
        private void LoadUnassignedPanels() {
            List<string> panels = new List<string>();

            foreach (Context context in project.ContextClassList) {
                if ((context.Frame == null) && (context.ContextType == Context.UseType.ウィンドウ)) {
                    panels.Add(context.Id);
                }
            }

            PanelListBox.SuspendLayout();
            PanelListBox.Items.Clear();
            if (panels.Count > 0) {
                PanelListBox.Items.AddRange(panels.ToArray());
            }
            PanelListBox.ResumeLayout();
        }

        /// <summary>
        /// Copies currentFrame into the controls and enables the frame buttons only when a frame
        /// exists. With no frame it shows the new-sheet caption and resets the designer to the
        /// default layout string.
        /// </summary>
        private void UpdateFrameControls() {
            bool b = (currentFrame != null);

            RegisterButton.Enabled = b;
            DeleteButton.Enabled = b;
            DuplicateButton.Enabled = b;
            ApplyButton.Enabled = b;

            tabControl1.Visible = b;

            if (!b) {
                this.Text = baseTitle + " [新規]";

                layoutDesignCtrl1.RestoreLayout("0-1-1", null);
                layoutDesignCtrl1.Invalidate();
                return;
            }

            // Raised while controls are being filled so that handlers checking escapeChange, such
            // as AfterSelect, ignore the programmatic changes. isTouched is then cleared, so
            // loading alone never counts as an edit.
            escapeChange = true;

            // Bold marks a sheet that already has relation entries in Relations.
            if (currentFrame.Relations.Count == 0) {
                RelationButton.Font = new Font(RelationButton.Font, FontStyle.Regular);
            } else {
                RelationButton.Font = new Font(RelationButton.Font, FontStyle.Bold);
            }

            SheetNameTextBox.Text = currentFrame.Title;
            // Refills the category list before selecting the frame's GroupName in it.
            LoadCategories(currentFrame.GroupName);

            FirstSheetCheckBox.Checked = (currentFrame == project.HomeFrame);
            InitialLoadCheckBox.Checked = currentFrame.isPinned;
            TabEnableCheckBox.Checked = currentFrame.IsActive;

            NaviMessageTextBox.Text = currentFrame.NaviMessage;
            FixedCheckBox.Checked = currentFrame.IsLocked;

            TabColorPictureBox.BackColor = currentFrame.BackColor;

            IconService icon = mainForm.GetService<IconService>();
            TabIconPictureBox.Image = icon.GetImage(currentFrame.ResourcePath);

            layoutDesignCtrl1.Invalidate();

            // An empty CellSize means no minimum and is shown as a blank box. SaveFrame turns
            // blank text back into Size.Empty.
            if (currentFrame.CellSize.IsEmpty) {
                MinimumSizeTextBox.Clear();
            } else {
                MinimumSizeTextBox.Text = Model.SizeToString(currentFrame.CellSize);
            }

            Text = baseTitle + " [" + currentFrame.Id + "]";

            escapeChange = false;
            isTouched = false;
        }

        private void LoadCategories(string selected) {
            CategoryComboBox.BeginUpdate();
            CategoryComboBox.Items.Clear();

            // The blank first entry stands for no category, matching SaveFrame, which sets Group to
            // null for empty text.
            CategoryComboBox.Items.Add("");
            foreach (Category category in project.scripts) {
                CategoryComboBox.Items.Add(category.Name);
            }

            CategoryComboBox.EndUpdate();

            // Setting Text as well as SelectedItem keeps a name visible even when it is not among
            // the items, for example a null or missing category.
            CategoryComboBox.SelectedItem = selected;
            CategoryComboBox.Text = selected;
        }

        /// <summary>
        /// Rebuilds the whole tree from FrameList. Category group nodes are created on first use
        /// through the dictionary, so each Category gets one node.
        /// </summary>
        private void LoadSheetTree() {
            Dictionary<Category, TreeNode> dir = new Dictionary<Category, TreeNode>();

            // The two fixed groups are built up front but attached only at the end, and only if
            // they received sheets.
            TreeNode noNode = CreateGroupNode("[シート未割り当て]");
            TreeNode tab = CreateGroupNode("[シートタブのみ]");

            SheetTreeView.BeginUpdate();
            SheetTreeView.Nodes.Clear();

            TreeNode selecteNode = null;
            foreach (Frame frame in project.FrameList) {
                // The current frame is always listed even if it fails IsValid(), so a newly created
                // sheet appears before it is saved.
                if (currentFrame != frame && !(frame.IsValid())) {
                    continue;
                }
                // Virtual frames are never listed, not even the current one.
                if (frame.IsVirtual) {
                    continue;
                }
                if (!string.IsNullOrEmpty(filterText)) {
                    // Case-insensitive substring match on the Id only. For example, the filter
                    // "ab" keeps "TabA" and drops "Main".
                    if (frame.Id.IndexOf(filterText, StringComparison.CurrentCultureIgnoreCase) == -1) {
                        continue;
                    }
                }
                Category category = frame.Group;

                TreeNode parent;
                // Uncategorised sheets go to the tab-only group when IsActive is set, otherwise to the
                // unassigned group. Those two groups are added only if non-empty, after the
                // category groups, and Sort then orders all roots.
                if (frame.Group == null) {
                    if (frame.IsActive) {
                        parent = tab;
                    } else {
                        parent = noNode;
                    }
                } else {
                    if (!dir.TryGetValue(category, out parent)) {
                        parent = CreateGroupNode(category.Name);
                        dir.Add(category, parent);

                        SheetTreeView.Nodes.Add(parent);
                    }
                }

                TreeNode node = new TreeNode(frame.Id);
                node.Tag = frame;
                node.Text = frame.Id;

                // Magenta text marks sheets that have a Template.
                if (frame.Template != null) {
                    node.ForeColor = Color.Magenta;
                }

                if (currentFrame == frame) {
                    selecteNode = node;
                }

                parent.Nodes.Add(node);
            }

            if ((noNode.Nodes.Count) > 0) {
                SheetTreeView.Nodes.Add(noNode);
            }
            if ((tab.Nodes.Count) > 0) {
                SheetTreeView.Nodes.Add(tab);
            }
            // TreeView.Sort orders every level by Text, so both the group roots and the sheets
            // inside them end up sorted.
            SheetTreeView.Sort();

            SheetTreeView.EndUpdate();

            SheetTreeView.ExpandAll();

            // Assigning SelectedNode raises BeforeSelect and AfterSelect. AfterSelect then reaches
            // ChangeFrame with the same frame, which returns at once.
            SheetTreeView.SelectedNode = selecteNode;
        }

        private static TreeNode CreateGroupNode(string str) {
            return new TreeNode(str) { BackColor = Color.Azure, ForeColor = Color.Gray };
        }

        private void SheetTreeView_MouseUp(object sender, MouseEventArgs e) {
            HandleNavigationButton(e);
        }

        private void flowLayoutPanel1_MouseUp(object sender, MouseEventArgs e) {
            HandleNavigationButton(e);
        }

        private void flowLayoutPanel2_MouseUp(object sender, MouseEventArgs e) {
            HandleNavigationButton(e);
        }

        /// <summary>
        /// XButton1 goes back and XButton2 goes forward, matching Alt+Left and Alt+Right in
        /// ProcessCmdKey.
        /// </summary>
        private void HandleNavigationButton(MouseEventArgs e) {
            if (e.Button == MouseButtons.XButton1) {
                NavigateHistory(true);
                return;
            }
            if (e.Button == MouseButtons.XButton2) {
                NavigateHistory(false);
            }
        }

        /// <summary>
        /// When correct is true this steps back, otherwise forward. Pending edits are settled
        /// first. A null result from the history leaves the current sheet unchanged.
        /// </summary>
        private void NavigateHistory(bool correct) {
            if (!ConfirmSaveChanges()) {
                return;
            }
            Frame frame = null;
            if (correct) {
                frame = history.Back();
            } else {
                frame = history.Forward();
            }
            if (frame != null) {
                // _focus true keeps this move out of the history. SelectCurrentNode then
                // highlights the node, because ChangeFrame does not touch the tree.
                ChangeFrame(frame, true);
                SelectCurrentNode();
            }
        }

        /// <summary>
        /// Searches each root for the node whose Tag is currentFrame, stops at the first root that
        /// reports a match, then gives the tree focus.
        /// </summary>
        private void SelectCurrentNode() {
            foreach (TreeNode node in SheetTreeView.Nodes) {
                if (SelectCurrentNode(node)) {
                    break;
                }
            }
            SheetTreeView.Focus();
        }

        /// <summary>
        /// Nodes with children are treated as groups and searched recursively. Childless nodes are
        /// matched by reference on Tag. Returns true only when the match is a direct child of
        /// parent, and in that case it also scrolls both the group and the node into view.
        /// </summary>
        private bool SelectCurrentNode(TreeNode parent) {
            foreach (TreeNode node in parent.Nodes) {
                if (node.Nodes.Count > 0) {
                    if (SelectCurrentNode(node)) {
                        break;
                    }
                    continue;
                }
                if (node.Tag == currentFrame) {
                    SheetTreeView.SelectedNode = node;
                    parent.EnsureVisible();
                    node.EnsureVisible();
                    return true;
                }
            }
            return false;
        }

        private void SheetTreeView_DoubleClick(object sender, EventArgs e) {
            if (SheetTreeView.SelectedNode == null) {
                return;
            }
            OpenFrameNode(SheetTreeView.SelectedNode);
        }

        /// <summary>
        /// A group node has no Frame in its Tag, so selecting one passes null to ChangeFrame and
        /// clears the editor to the new-sheet state.
        /// </summary>
        private void SheetTreeView_AfterSelect(object sender, TreeViewEventArgs e) {
            if (escapeChange) {
                return;
            }
            if (e.Node == null) {
                return;
            }
            Frame frame = e.Node.Tag as Frame;
            ChangeFrame(frame, false);
        }

        /// <summary>
        /// Does nothing when the frame is unchanged, which keeps repeated selection events from
        /// reloading the grid or pushing duplicate history entries.
        /// </summary>
        private void ChangeFrame(Frame _frame, bool _focus) {
            if (currentFrame == _frame) {
                return;
            }

            currentFrame = _frame;
            if (!_focus && currentFrame != null) {
                history.Push(currentFrame);
            }

            UpdateFrameControls();
            LoadPanelGrid();
        }

        /// <summary>
        /// Blocks the selection change while ConfirmSaveChanges reports unsettled edits, so the
        /// tree keeps its old node.
        /// </summary>
        private void SheetTreeView_BeforeSelect(object sender, TreeViewCancelEventArgs e) {
            if (!ConfirmSaveChanges()) {
                e.Cancel = true;
                return;
            }
        }

        /// <summary>
        /// Only sheet nodes can be renamed; group nodes carry no Frame.
        /// </summary>
        private void SheetTreeView_BeforeLabelEdit(object sender, NodeLabelEditEventArgs e) {
            if (!(e.Node.Tag is Frame)) {
                e.CancelEdit = true;
            }
        }

        /// <summary>
        /// e.Label is null when the edit ends without a change, so it is handled together with the
        /// empty case. Validation sees the untrimmed label, and the stored Id is the trimmed one.
        /// </summary>
        private void SheetTreeView_AfterLabelEdit(object sender, NodeLabelEditEventArgs e) {
            Frame frame = e.Node.Tag as Frame;
            if (string.IsNullOrEmpty(e.Label) || frame == null) {
                e.CancelEdit = true;
                return;
            }
            if (frame.Id == e.Label) {
                e.CancelEdit = true;
                return;
            }
            if (!ValidateSheetName(e.Label)) {
                e.CancelEdit = true;
                return;
            }

            string newLabel = e.Label.Trim();
            if (!Startup.AskConfirmOrCancel((LocalizedMessage)"次のシート名に変更しますか?", newLabel, Text, true, "名前の変更")) {
                e.CancelEdit = true;
                return;
            }

            // A sheet whose Title equals its Id keeps the two in step when renamed; a custom title
            // is left alone.
            if (frame.Id == frame.Title) {
                frame.Title = newLabel;
            }

            frame.Id = newLabel;
            UpdateFrameControls();
        }

        /// <summary>
        /// Writes the chosen path straight to currentFrame, without waiting for SaveFrame, and
        /// shows the matching image from IconService.
        /// </summary>
        private void TabIconPictureBox_DoubleClick(object sender, EventArgs e) {
            string str = ResourceForm.SelectResource(project, currentFrame.ResourcePath);
            currentFrame.ResourcePath = str;

            IconService icon = mainForm.GetService<IconService>();
            TabIconPictureBox.Image = icon.GetImage(str);
        }

        /// <summary>
        /// Five columns: number, panel name, width, height and hidden. Only width and height pass
        /// true as the last argument. Widths are given in design units and then scaled with
        /// CurrentAutoScaleDimensions.
        /// </summary>
        private void InitializePanelGrid() {
            panelNoColumn = PanelTableGrid.AddColumn("panelNo", "番号", Model.DataTypes.Integer, ContextLayout.ControlKind.TextBox, 30, false);
            panelIdColumn = PanelTableGrid.AddColumn("panelId", "パネル名", Model.DataTypes.String, ContextLayout.ControlKind.TextBox, 120, false);
            widthColumn = PanelTableGrid.AddColumn("width", "幅", Model.DataTypes.Integer, ContextLayout.ControlKind.TextBox, 50, true);
            heightColumn = PanelTableGrid.AddColumn("height", "高さ", Model.DataTypes.Integer, ContextLayout.ControlKind.TextBox, 50, true);
            hiddenColumn = PanelTableGrid.AddColumn("hidden", "非表示", Model.DataTypes.Boolean, ContextLayout.ControlKind.CheckBox, 45, false);

            PanelTableGrid.ScaleColumns(CurrentAutoScaleDimensions);
        }

        /// <summary>
        /// Prefers the size of the live cached view and falls back to the stored ControlSize when
        /// none is cached. The row is marked hidden when ColumnCount is 0 or exceeds the leaf count
        /// of the frame layout. For example, with 3 areas, ColumnCount 4 and ColumnCount 0 are both
        /// hidden.
        /// </summary>
        private void SetPanelRow(TableGrid.GridRow _row, Context _context) {
            ContextLayout lp = _context.StoreState;
            AddinView control = _context.GetCachedSource();

            Size size = (control != null) ? control.Size : lp.ControlSize;

            _row[panelNoColumn] = lp.ColumnCount;
            _row[panelIdColumn] = _context.Id;
            _row[widthColumn] = size.Width;
            _row[heightColumn] = size.Height;
            _row[hiddenColumn] = lp.ColumnCount > currentFrame.Layout.CountLeaves() || lp.ColumnCount == 0;
        }

        /// <summary>
        /// Hooked to the grid's Changed event. It numbers the rows 1, 2, 3 and so on in grid order
        /// and writes each number straight into the context's ColumnCount. Rows whose panel no
        /// longer resolves are skipped and keep their old number. For example, with 2 areas and 3
        /// rows, the numbers are 1, 2, 3 and the third row is hidden.
        /// </summary>
        private void RenumberPanels() {
            int index = 1;
            int max = currentFrame.Layout.CountLeaves();
            foreach (TableGrid.GridRow row in PanelTableGrid.RowItems) {
                string panelId = row.GetString(panelIdColumn);
                Context context = project.GetContext(panelId);
                if (context == null) {
                    continue;
                }
                row[panelNoColumn] = index;

                ContextLayout lp = context.StoreState;
                lp.ColumnCount = index++;
                row[hiddenColumn] = lp.ColumnCount > max;
            }
        }

        /// <summary>
        /// Uses the leaf count of the designer's model, not the frame's saved layout. Rows beyond
        /// that count get ColumnCount 0 and an empty size. The result is true only if every area
        /// received a panel. For example, with 3 areas and 2 rows, index ends at 3 and 3 &lt; 3 is
        /// false; with 2 areas and 3 rows it ends at 3 and 2 &lt; 3 is true. The writes to the
        /// contexts happen even when the result is false.
        /// </summary>
        private bool ApplyPanelLayout() {
            int max = layoutDesignCtrl1.LayoutModel.CountLeaves();
            int index = 1;

            foreach (TableGrid.GridRow row in PanelTableGrid.RowItems) {
                string panelId = row.GetString(panelIdColumn);
                Context context = project.GetContext(panelId);
                if (context == null) {
                    continue;
                }
                ContextLayout lp = context.StoreState;
                if (max < index) {
                    lp.ColumnCount = 0;
                    lp.ControlSize = Size.Empty;
                } else {
                    lp.ColumnCount = index++;
                    lp.ControlSize = new Size(row.GetInt(widthColumn), row.GetInt(heightColumn));
                }
            }

            return (max < index);
        }

        /// <summary>
        /// Passes this form as the Enumerator and returns true only when the dialog closes with OK.
        /// </summary>
        internal bool ShowImportDialog() {
            ImportForm im = new ImportForm {
                TargetName = "シート",
                SourceProject = project,
                Enumerator = this
            };
            return im.ShowDialog() == DialogResult.OK;
        }

        /// <summary>
        /// Without a frame, or without an open editor for it, the grid is emptied. In the second
        /// case the designer is also reset to the default layout, even though a frame is selected.
        /// </summary>
        private void LoadPanelGrid() {
            if (currentFrame == null) {
                PanelTableGrid.ClearRows();
                PanelTableGrid.RefreshView();
                return;
            }

            FrameEditor canvas = formService.GetSheetFor(currentFrame);
            if (canvas == null) {
                layoutDesignCtrl1.RestoreLayout("0-1-1", null);
                layoutDesignCtrl1.Invalidate();

                PanelTableGrid.ClearRows();
                PanelTableGrid.RefreshView();
                return;
            }

            // RebuildContextList(true) runs before ContextList is read for the rows.
            currentFrame.RebuildContextList(true);

            List<Context> panels = currentFrame.ContextList;

            LayoutTree areaCollection = layoutDesignCtrl1.LayoutModel;
            LayoutTree defTable = currentFrame.Layout;

            // Loads the frame's serialized tree and area offsets into the designer, so later edits
            // work on the designer's copy until SaveFrame calls CopyLayout.
            layoutDesignCtrl1.RestoreLayout(defTable.Serialize(), defTable.SaveOffsets());

            PanelTableGrid.ClearRows();
            // Calls RemoveSlot for each index from the panel count up to the leaf count measured
            // before the loop. For example, 4 areas and 2 panels give RemoveSlot(2) and
            // RemoveSlot(3).
            int count = areaCollection.CountLeaves();
            int maxIndex = panels.Count;
            for (int num = maxIndex; num < count; num++) {
                areaCollection.RemoveSlot(num);
            }

            foreach (Context context in panels) {
                TableGrid.GridRow row = PanelTableGrid.AppendRow();
                SetPanelRow(row, context);
            }
            PanelTableGrid.RefreshView();
        }

        /// <summary>
        /// Order matters: the tree is built first so that the current node exists, then the
        /// controls, the unassigned list and the grid are filled. The Leave handler runs once to
        /// put the search placeholder in place.
        /// </summary>
        private void SheetDesignForm_Load(object sender, EventArgs e) {
            LoadSheetTree();
            UpdateFrameControls();
            LoadUnassignedPanels();
            LoadPanelGrid();

            SearchTextBox_Leave(this, EventArgs.Empty);

            // Centers the dialog over its owner by hand, using integer halves of the size
            // differences.
            if (Owner != null) {
                Location = new Point(Owner.Location.X + (Owner.Width - Width) / 2, Owner.Location.Y + (Owner.Height - Height) / 2);
            }

            AttachTouchedEvent(SheetNameTextBox);
            AttachTouchedEvent(CategoryComboBox);
            AttachTouchedEvents(tabPage2.Controls);
        }

        /// <summary>
        /// A vetoed confirmation cancels the close. Otherwise the frame list is pruned and the
        /// window, splitter and grid settings are saved.
        /// </summary>
        private void SheetDesignForm_FormClosing(object sender, FormClosingEventArgs e) {
            if (!ConfirmSaveChanges()) {
                e.Cancel = true;
                return;
            }

            // The snapshot is needed because the same list object is cleared and refilled in
            // place. Anything holding project.FrameList therefore still sees the pruned list.
            Frame[] saveArray = project.FrameList.ToArray();
            List<Frame> frameList = project.FrameList;

            // Only frames passing IsValid() or flagged IsVirtual survive the close. A panel still pointing
            // at a dropped frame is detached, so it shows as unassigned next time.
            frameList.Clear();
            foreach (Frame frame in saveArray) {
                if (frame.IsValid() || frame.IsVirtual) {
                    frameList.Add(frame);
                }
            }
            foreach (Context context in project.ContextClassList) {
                if (context.ContextType != Context.UseType.ウィンドウ) {
                    continue;
                }
                Frame oldFrame = context.Frame;
                if (oldFrame != null) {
                    if (!(frameList.Contains(oldFrame))) {
                        oldFrame.Group = null;
                        context.Frame = null;
                    }
                }
            }

            SettingManager.SaveObject<Form>("SheetForm.Region", this);
            SettingManager.SaveObject<SplitContainer>("SheetForm.Spliter", splitContainer1);
            SettingManager.SaveObject<TableGrid>("SheetForm.PanelGrid", PanelTableGrid);
        }

        /// <summary>
        /// Escape closes the dialog through the normal path, so FormClosing still asks about
        /// unsaved edits.
        /// </summary>
        protected override bool ProcessDialogKey(Keys keyData) {
            if (keyData == Keys.Escape) {
                Close();
                return true;
            }
            return base.ProcessDialogKey(keyData);
        }

        /// <summary>
        /// Alt+Left and Alt+Right move through the history, like the mouse side buttons.
        /// </summary>
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData) {
            switch (keyData) {
                case Keys.Alt | Keys.Left:
                    NavigateHistory(true);
                    return true;
                case Keys.Alt | Keys.Right:
                    NavigateHistory(false);
                    return true;
            }
            return base.ProcessCmdKey(ref msg, keyData);
        }

        /// <summary>
        /// RegisterButton is also the AcceptButton. A failed save sets DialogResult to None so the
        /// dialog stays open for correction.
        /// </summary>
        private void RegisterButton_Click(object sender, EventArgs e) {
            if (SaveFrame()) {
                DialogResult = DialogResult.OK;
                Close();
                return;
            }
            DialogResult = DialogResult.None;
        }

        /// <summary>
        /// Same save as RegisterButton, but the dialog stays open and the grid and controls are
        /// reloaded from the saved frame.
        /// </summary>
        private void ApplyButton_Click(object sender, EventArgs e) {
            if (SaveFrame()) {
                LoadPanelGrid();
                UpdateFrameControls();
            }
        }

        /// <summary>
        /// Returns true when there is no frame, since there is nothing to save. It returns false,
        /// with a warning and isTouched left set, when the grid has no rows or ApplyPanelLayout
        /// finds an area without a panel. Renumber runs on the designer model before the panels are
        /// mapped to it.
        /// </summary>
        private bool SaveFrame() {
            if (currentFrame == null) {
                return true;
            }

            if (PanelTableGrid.RowItems.Count == 0) {
                Startup.ShowWarning((LocalizedMessage)"シートには、必ず1つ以上のパネルを指定してください。", this);
                return false;
            }

            layoutDesignCtrl1.LayoutModel.Renumber();

            if (!(ApplyPanelLayout())) {
                Startup.ShowWarning((LocalizedMessage)"パネルが割り付けられていない区域があります。", this);
                return false;
            }

            // An empty title falls back to the default sheet name.
            string title = SheetNameTextBox.Text.Trim();
            if (title.Length == 0) {
                title = "シート";
            }
            // The Id follows the new title only when Id and Title were equal, the title changes,
            // no frame already uses it, and the user agrees.
            if ((currentFrame.Id == currentFrame.Title) && (currentFrame.Title != title) && (project.GetFrame(title) == null)) {
                if (Startup.AskYesNo((LocalizedMessage)"タイトルに合わせてシート名も変更しますか?", Text, "変更")) {
                    currentFrame.Id = title;
                }
            }

            // Empty text clears the category. A name not in the list is created only if the user
            // agrees, and declining leaves Group as it was. A listed name is looked up with
            // FindScript.
            string category = CategoryComboBox.Text.Trim();
            if (category.Length == 0) {
                currentFrame.Group = null;
            } else if (!CategoryComboBox.Items.Contains(category)) {
                if (Startup.AskYesNo((LocalizedMessage)("「" + category + "」というカテゴリを追加しますか?"), Text, "追加")) {
                    currentFrame.Group = project.GetOrAddScript(category);
                    LoadCategories(category);
                }
            } else {
                currentFrame.Group = project.FindScript(category);
            }

            currentFrame.Title = title;
            currentFrame.IsActive = TabEnableCheckBox.Checked;
            // Checking the box makes this frame the home frame; unchecking it does not clear
            // HomeFrame.
            if (FirstSheetCheckBox.Checked) {
                project.HomeFrame = currentFrame;
            }

            currentFrame.isPinned = InitialLoadCheckBox.Checked;
            currentFrame.IsLocked = FixedCheckBox.Checked;
            currentFrame.BackColor = TabColorPictureBox.BackColor;

            // Blank text stores Size.Empty; any other text goes through Model.ParseSize.
            if (string.IsNullOrEmpty(MinimumSizeTextBox.Text)) {
                currentFrame.CellSize = Size.Empty;
            } else {
                currentFrame.CellSize = Model.ParseSize(MinimumSizeTextBox.Text);
            }

            currentFrame.NaviMessage = NaviMessageTextBox.Text;

            currentFrame.CopyLayout(layoutDesignCtrl1.LayoutModel);

            // Cleared before LoadSheetTree. Rebuilding the tree reselects the node, which raises
            // BeforeSelect and so ConfirmSaveChanges, and with isTouched still set that would
            // prompt again.
            isTouched = false;

            FrameEditor canvas = formService.GetSheetFor(currentFrame);
            if (canvas != null) {
                canvas.PerformLayout();
            }

            project.MarkDirty();
            LoadSheetTree();

            // Showing the saved frame and rebuilding the main layout is handed to InvokeOnUi
            // instead of running inline.
            mainForm.InvokeOnUi(new MethodInvoker(ShowSavedFrame));

            return true;
        }

        private void CloseButton_Click(object sender, EventArgs e) {
            DialogResult = DialogResult.OK;
            Close();
        }

        /// <summary>
        /// The new frame is added to FrameList before it has been saved. LoadSheetTree lists it
        /// because it is current, and FormClosing drops it unless it then passes IsValid().
        /// </summary>
        private void NewButton_Click(object sender, EventArgs e) {

            if (!ConfirmSaveChanges()) {
                return;
            }

            string name = InputNewSheetName("シート");
            if (name == null) {
                return;
            }

            currentFrame = new Frame(project);
            currentFrame.Id = name;
            currentFrame.Title = name;

            project.FrameList.Add(currentFrame);

            LoadSheetTree();
            UpdateFrameControls();
            LoadPanelGrid();
        }

        /// <summary>
        /// Also wired to the tree's delete menu item, so it acts on currentFrame and not on the
        /// node that was right-clicked. After removal it falls back to SelectInitialFrame and
        /// refreshes every view. ShowFrame may then receive null.
        /// </summary>
        private void DeleteButton_Click(object sender, EventArgs e) {
            if (currentFrame == null) {
                return;
            }

            if (!(ConfirmDeleteFrame(currentFrame))) {
                return;
            }

            mainForm.CloseFrameEditor(currentFrame);

            currentFrame = null;
            SelectInitialFrame();

            LoadSheetTree();
            LoadUnassignedPanels();
            UpdateFrameControls();
            LoadPanelGrid();

            formService.ShowFrame(currentFrame);
            mainForm.ResetSheets();
        }

        /// <summary>
        /// The choice index picks the mode. 3 cancels. 0 also removes panels reached from commands
        /// that target the sheet. 1 also removes all of the sheet's panels. Any other value removes
        /// the sheet alone after CanRemove on the frame. Returns true only after RemoveFrame has
        /// run.
        /// </summary>
        internal static bool ConfirmDeleteFrame(Frame _frame) {
            int r = Startup.ShowChoiceDialog((LocalizedMessage)"次のシートを削除しますか?", _frame.Id, _frame.Id + " シート", new string[] { "関連パネルも削除する(&R)", "パネルも削除する(&A)", "シートのみ削除する(&Y)", "キャンセル(&C)" });
            if (r == 3) {
                return false;
            }

            Project project = _frame.Project;
            VisibilityFilter undo = new VisibilityFilter();
            undo.frame = _frame;

            if (r == 0 || r == 1) {
                if (r == 0) {
                    undo.isActive = true;

                    List<Context> list = new List<Context>();

                    // For mode 0, collects the contexts that PropagateCommand reaches from every
                    // user command whose TargetSheet is this frame. The commands are copied to an
                    // array before the loop.
                    ContextCollector module = new ContextCollector(project);

                    UserCommand[] commands = project.userCommands.ToArray();
                    foreach (UserCommand uc in commands) {
                        if (uc.TargetSheet == _frame) {
                            module.PropagateCommand(uc, list);
                        }
                    }

                    foreach (Context c in list) {
                        Frame otherFrame = c.Frame;
                        if (otherFrame != null) {
                            // A collected context on another frame with more than one context is
                            // kept only if all of that frame's contexts were collected. For
                            // example, 2 of 3 gives num 2 < 3, so it is skipped. Contexts with no
                            // frame, on this frame, or alone on their frame are always kept.
                            if ((otherFrame != undo.frame) && (otherFrame.ContextCount != 1)) {
                                int num = 0;
                                foreach (Context c2 in otherFrame.ContextList) {
                                    if (list.Contains(c2)) {
                                        num++;
                                    }
                                }
                                if (num < otherFrame.ContextCount) {
                                    continue;
                                }
                            }
                        }
                        undo.AddContext(c);
                    }
                } else {
                    foreach (Context c in _frame.ContextList) {
                        undo.AddContext(c);
                    }
                }

                // Both panel modes check CanRemove for each of the sheet's own contexts with the
                // filter, and any refusal aborts without removing anything.
                foreach (Context c in _frame.ContextList) {
                    if (!(project.CanRemove(c, true, undo))) {
                        return false;
                    }
                }

            } else {
                if (!(project.CanRemove(_frame, true))) {
                    return false;
                }
            }

            // Clears the project's selection before removal so that it does not keep pointing at
            // the deleted frame.
            if (_frame == project.SelectedFrame) {
                project.SelectedFrame = null;
            }

            _frame.Project.RemoveFrame(_frame, undo);
            return true;
        }

        /// <summary>
        /// CurPosRow of -1 means no row is selected. The panel is detached, and the frame it left
        /// also has its Group cleared. The panel goes back to the unassigned list, and the grid is
        /// rebuilt from the frame's refreshed context list.
        /// </summary>
        private void PanelRemoveButton_Click(object sender, EventArgs e) {
            if (PanelTableGrid.CurPosRow == -1) {
                return;
            }
            string panelId = PanelTableGrid.CurrentRow.GetString(panelIdColumn);
            Context context = project.GetContext(panelId);
            if ((context != null) && (context.Frame != null)) {
                context.Frame.Group = null;
                context.Frame = null;

                PanelListBox.Items.Add(context.Id);
            }

            Touch();
            LoadPanelGrid();
        }

        /// <summary>
        /// Attaches the chosen panel to currentFrame at once. RenumberPanels runs before
        /// SetPanelRow so that the new row's number and hidden flag reflect its place in the list.
        /// </summary>
        private void PanelAddButton_Click(object sender, EventArgs e) {
            if (PanelListBox.SelectedItem == null) {
                return;
            }

            int idx = PanelListBox.SelectedIndex;
            string panelId = (string)PanelListBox.SelectedItem;

            Context context = project.GetContext(panelId);
            if (context != null) {
                PanelListBox.Items.Remove(panelId);

                context.Frame = currentFrame;

                TableGrid.GridRow r = PanelTableGrid.AppendRow();
                r[panelIdColumn] = context.Id;
                RenumberPanels();
                SetPanelRow(r, context);
            }
            PanelTableGrid.RefreshView();

            // Keeps the same list position when it is still in range, so the next item becomes
            // selected. Otherwise it falls back to the first item. For example, adding item 2 of 4
            // leaves 3 items and selects index 2.
            int count = PanelListBox.Items.Count;
            if ((0 < idx) && (idx < count)) {
                PanelListBox.SelectedIndex = idx;
            } else if (count > 0) {
                PanelListBox.SelectedIndex = 0;
            }

            Touch();
        }

        /// <summary>
        /// Opens the relation settings as a modal child; the bold state of the button is refreshed
        /// only by the next UpdateFrameControls.
        /// </summary>
        private void RelationButton_Click(object sender, EventArgs e) {
            if (currentFrame == null) {
                return;
            }

            FrameSettingsForm dialog = new FrameSettingsForm(currentFrame);
            dialog.ShowDialog(this);
        }

        private void SheetTabButton_Click(object sender, EventArgs e) {
            MenuDesignForm menuForm = new MenuDesignForm(project);
            menuForm.OpenDialog();
        }

        /// <summary>
        /// Reloads the views only when the import dialog returned OK. Import leaves currentFrame on
        /// the last imported frame.
        /// </summary>
        private void ImportButton_Click(object sender, EventArgs e) {
            if (!ShowImportDialog()) {
                return;
            }
            LoadSheetTree();
            UpdateFrameControls();
            LoadPanelGrid();
        }

        /// <summary>
        /// Toggles numbering mode on the designer, which is active while NextNumber is greater than
        /// 0. Turning it on shows a hint and starts at 1; turning it off sets 0. With no areas it
        /// does nothing.
        /// </summary>
        private void DefOrderButton_Click(object sender, EventArgs e) {
            if (layoutDesignCtrl1.LayoutModel.CountLeaves() == 0) {
                return;
            }
            if (layoutDesignCtrl1.NextNumber > 0) {
                layoutDesignCtrl1.NextNumber = 0;
            } else {
                Startup.ShowInformation((LocalizedMessage)"番号順にエリアを選択してください。", Text);
                layoutDesignCtrl1.NextNumber = 1;
            }
            layoutDesignCtrl1.Invalidate();
        }

        /// <summary>
        /// Group nodes carry no Frame and are ignored.
        /// </summary>
        private void OpenFrameNode(TreeNode _node) {
            Frame frame = _node.Tag as Frame;
            if (frame == null) {
                return;
            }

            formService.ShowFrame(frame);
        }

        /// <summary>
        /// The gray color marks the placeholder text, so changes made while it is shown, including
        /// those from Enter and Leave, never become a filter.
        /// </summary>
        private void SearchTextBox_TextChanged(object sender, EventArgs e) {
            if (SearchTextBox.ForeColor == SystemColors.GrayText) {
                return;
            }
            filterText = SearchTextBox.Text.Trim();
            LoadSheetTree();
        }

        /// <summary>
        /// Clears the placeholder on focus. Clear() runs while the color is still gray, so the
        /// resulting TextChanged is ignored.
        /// </summary>
        private void SearchTextBox_Enter(object sender, EventArgs e) {
            if (SearchTextBox.ForeColor != SystemColors.GrayText) {
                return;
            }
            SearchTextBox.Clear();
            SearchTextBox.ForeColor = SystemColors.WindowText;
        }

        /// <summary>
        /// Puts the placeholder back only when the box is empty. ForeColor is set before Text so
        /// that the TextChanged this raises is ignored.
        /// </summary>
        private void SearchTextBox_Leave(object sender, EventArgs e) {
            if (SearchTextBox.TextLength > 0) {
                return;
            }
            SearchTextBox.ForeColor = SystemColors.GrayText;
            SearchTextBox.Text = SearchIcon + "検索";
        }

        /// <summary>
        /// The dialog's custom colors are read from and written back to the project's gridColors,
        /// so all sheets share them. Only the preview changes here; SaveFrame copies it to
        /// BackColor.
        /// </summary>
        private void TabColorPictureBox_DoubleClick(object sender, EventArgs e) {
            if (currentFrame == null) {
                return;
            }
            tabColorDialog.CustomColors = currentFrame.Project.gridColors;
            if (tabColorDialog.ShowDialog() == DialogResult.OK) {
                TabColorPictureBox.BackColor = tabColorDialog.Color;
                currentFrame.Project.gridColors = tabColorDialog.CustomColors;
                Touch();
            }
        }

        /// <summary>
        /// A right click clears the frame's color to Transparent at once, not at save. The same
        /// click also opens ColorContextMenuStrip, which is attached to this box.
        /// </summary>
        private void TabColorPictureBox_MouseUp(object sender, MouseEventArgs e) {
            if (currentFrame == null) {
                return;
            }
            if (e.Button == MouseButtons.Right) {
                currentFrame.BackColor = Color.Transparent;
                TabColorPictureBox.BackColor = Color.Transparent;
            }
        }

        /// <summary>
        /// Asks before resizing the designer's layout, then marks the form touched through Touch.
        /// </summary>
        private void ClearAreaButton_Click(object sender, EventArgs e) {
            if (!Startup.AskYesNo((LocalizedMessage)"領域をクリアしますか?", Text, "領域のクリア")) {
                return;
            }
            layoutDesignCtrl1.UpdateLayoutSize();
            layoutDesignCtrl1.Invalidate();
            Touch();
        }

        /// <summary>
        /// The number of areas comes from the ContextCount of the open editor's frame. Without an
        /// editor nothing happens, even after the user has confirmed.
        /// </summary>
        private void ArrangeAreaButton_Click(object sender, EventArgs e) {
            if (!Startup.AskYesNo((LocalizedMessage)"領域をリセットしてパネル数だけ分割しますか?", Text, "分割")) {
                return;
            }

            FrameEditor canvas = formService.GetSheetFor(currentFrame);
            if (canvas == null) {
                return;
            }

            int max = canvas.Frame.ContextCount;

            layoutDesignCtrl1.FocusArea(max);
            layoutDesignCtrl1.Invalidate();

            Touch();
        }

        /// <summary>
        /// Imports the current frame back into its own project with no prefix, followed by
        /// ImportProject from the same project. The return value of ImportFrame is not kept, so
        /// currentFrame stays on the original sheet.
        /// </summary>
        private void DuplicateButton_Click(object sender, EventArgs e) {
            if (currentFrame == null) {
                return;
            }

            if (!Startup.AskConfirmOrCancel((LocalizedMessage)"次のシートと関連する定義を複製しますか?", currentFrame.Id, "シートの複製", true, "複製")) {
                return;
            }

            Cursor = Cursors.WaitCursor;
            CopyOptions options = new CopyOptions();
            options.prefix = null;
            project.ImportFrame(currentFrame, options);
            project.ImportProject(project, options);
            formService.ActivateFrame(null);
            if (currentFrame != null) {
                formService.ShowFrame(currentFrame);
            }
            project.MarkDirty();
            LoadSheetTree();
            UpdateFrameControls();
            LoadPanelGrid();
            Cursor = Cursors.Default;
        }

        private void PermissionButton_Click(object sender, EventArgs e) {
            UserGroupForm form = new UserGroupForm(project);
            form.ShowSheetPermissions(this);
        }

        /// <summary>
        /// Fills the minimum size from the open editor's client area as "width,height", the text
        /// SaveFrame later passes to Model.ParseSize.
        /// </summary>
        private void MinimumSizeLabel_DoubleClick(object sender, EventArgs e) {
            FrameEditor canvas = formService.GetSheetFor(currentFrame);
            if (canvas == null) {
                return;
            }
            Size clientSize = canvas.ClientSize;
            MinimumSizeTextBox.Text = clientSize.Width + "," + clientSize.Height;
        }

        /// <summary>
        /// Starts an in-place edit; BeforeLabelEdit and AfterLabelEdit then decide whether it is
        /// allowed and whether it is kept.
        /// </summary>
        private void Cm_RenameMenuItem_Click(object sender, EventArgs e) {
            if (SheetTreeView.SelectedNode == null) {
                return;
            }
            SheetTreeView.SelectedNode.BeginEdit();
        }

        private void Cm_OpenDeclearMenuItem_Click(object sender, EventArgs e) {
            if (SheetTreeView.SelectedNode == null) {
                return;
            }
            OpenFrameNode(SheetTreeView.SelectedNode);
        }

        /// <summary>
        /// Both picture boxes share this menu, but the edit always targets TabColorPictureBox. The
        /// color round-trips as "#" plus ColorToHex, and only the preview changes until save.
        /// </summary>
        private void Cm_EditColorMenuItem_Click(object sender, EventArgs e) {
            InputDialog dlg = new InputDialog("色番号の入力");
            Color color = TabColorPictureBox.BackColor;
            string str = "#" + Contexer.Project.ColorToHex(color);
            if (dlg.ShowInput(ref str)) {
                Color newColor = Contexer.Project.HexToColor(str);
                TabColorPictureBox.BackColor = newColor;
            }
        }

        #region IImportEnumerator

        /// <summary>
        /// インポート項目を収集する
        /// </summary>
        /// <param name="importProject">インポートするプロジェクト</param>
        /// <returns>項目リスト</returns>
        public List<string> Enumerate(Project importProject) {
            // Lists every frame Id in the imported project, without the IsValid() or IsVirtual
            // checks used elsewhere.
            List<string> list = new List<string>();

            foreach (Frame frame in importProject.FrameList) {
                list.Add(frame.Id);
            }
            return list;
        }

        /// <summary>
        /// モジュールをインポートする
        /// </summary>
        /// <returns>インポートした場合にtrue。取りやめた場合はfalse。</returns>
        public bool Import(ImportForm dialog, Project importProject) {

            if (importProject.TemplateSource != null) {
                project.AddTemplateFromProject(importProject);
            }

            CopyOptions context = new CopyOptions();

            // A non-empty prefix gets an underscore appended, so "abc" becomes "abc_".
            string prefix = dialog.Prefix;
            if (!string.IsNullOrEmpty(prefix)) {
                prefix += "_";
            }

            context.prefix = prefix;
            context.overwrite = dialog.Overwrite;
            context.importDepends = dialog.ImportDepends;

            List<Frame> list = new List<Frame>();
            // Each checked Id is resolved to a Frame in the imported project. currentFrame ends up
            // as the last imported frame, which is then shown.
            foreach (string id in dialog.CheckedList) {
                list.Add(importProject.GetFrame(id));
            }

            foreach (Frame frame in list) {
                Frame newFrame = project.ImportFrame(frame, context);
                currentFrame = newFrame;
            }

            // MergeImport runs before ImportProject, both with the same options. The method always
            // reports success.
            project.MergeImport(importProject, context);
            project.ImportProject(importProject, context);

            formService.ActivateFrame(null);

            if (currentFrame != null) {
                formService.ShowFrame(currentFrame);
            }

            project.MarkDirty();
            return true;
        }

        #endregion


        /// <summary>
        /// currentFrame is assigned after the constructor has run, which overrides the
        /// constructor's own choice. The controls and grid are filled before the modal loop, and
        /// Load then rebuilds the tree around that frame.
        /// </summary>
        internal static void ShowForFrame(Frame _frame, Form owner) {
            SheetDesignForm dialog = new SheetDesignForm(_frame.Project) { currentFrame = _frame };
            dialog.UpdateFrameControls();
            dialog.LoadPanelGrid();

            dialog.ShowDialog(owner);
        }

        /// <summary>
        /// Opens the manual page and cancels the event so that WinForms does not enter its default
        /// help mode.
        /// </summary>
        private void SheetDesignForm_HelpButtonClicked(object sender, CancelEventArgs e) {
            Startup.OpenManualPage("SheetDesignForm");
            e.Cancel = true;
        }

        #region Windows フォーム デザイナで生成されたコード
        /// <summary>
        /// Disposes the designer components container, then the base dialog.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// デザイナサポートに必要なメソッドです。このメソッドの内容を
        /// コードエディタで変更しないでください。
        /// </summary>
        private void InitializeComponent() {
            components = new System.ComponentModel.Container();
            RegisterButton = new System.Windows.Forms.Button();
            flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
            NewButton = new System.Windows.Forms.Button();
            DuplicateButton = new System.Windows.Forms.Button();
            DeleteButton = new System.Windows.Forms.Button();
            RelationButton = new System.Windows.Forms.Button();
            SheetTabButton = new System.Windows.Forms.Button();
            ImportButton = new System.Windows.Forms.Button();
            PermissionButton = new System.Windows.Forms.Button();
            ApplyButton = new System.Windows.Forms.Button();
            splitContainer1 = new System.Windows.Forms.SplitContainer();
            SheetTreeView = new System.Windows.Forms.TreeView();
            treeContextMenuStrip = new System.Windows.Forms.ContextMenuStrip(components);
            Cm_OpenDeclearMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            Cm_RenameMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            Cm_DeleteMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            SearchTextBox = new System.Windows.Forms.TextBox();
            tabControl1 = new System.Windows.Forms.TabControl();
            tabPage1 = new System.Windows.Forms.TabPage();
            PanelTableGrid = new TalroRix.Contexer.TableGrid();
            panel2 = new System.Windows.Forms.Panel();
            ArrangeAreaButton = new System.Windows.Forms.Button();
            ClearAreaButton = new System.Windows.Forms.Button();
            DefOrderButton = new System.Windows.Forms.Button();
            label2 = new System.Windows.Forms.Label();
            layoutDesignCtrl1 = new TalroRix.Contexer.LayoutDesignControl();
            groupBox1 = new System.Windows.Forms.GroupBox();
            PanelListBox = new System.Windows.Forms.ListBox();
            panel1 = new System.Windows.Forms.Panel();
            PanelAddButton = new System.Windows.Forms.Button();
            PanelRemoveButton = new System.Windows.Forms.Button();
            label3 = new System.Windows.Forms.Label();
            CategoryComboBox = new System.Windows.Forms.ComboBox();
            SheetNameTextBox = new System.Windows.Forms.TextBox();
            tabPage2 = new System.Windows.Forms.TabPage();
            TabIconPictureBox = new System.Windows.Forms.PictureBox();
            ColorContextMenuStrip = new System.Windows.Forms.ContextMenuStrip(components);
            Cm_EditColorMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            label1 = new System.Windows.Forms.Label();
            InitialLoadCheckBox = new System.Windows.Forms.CheckBox();
            NaviMessageTextBox = new System.Windows.Forms.TextBox();
            label4 = new System.Windows.Forms.Label();
            MinimumSizeTextBox = new System.Windows.Forms.TextBox();
            MinimumSizeLabel = new System.Windows.Forms.Label();
            TabColorPictureBox = new System.Windows.Forms.PictureBox();
            label5 = new System.Windows.Forms.Label();
            TabEnableCheckBox = new System.Windows.Forms.CheckBox();
            FirstSheetCheckBox = new System.Windows.Forms.CheckBox();
            FixedCheckBox = new System.Windows.Forms.CheckBox();
            flowLayoutPanel2 = new System.Windows.Forms.FlowLayoutPanel();
            CloseButton = new System.Windows.Forms.Button();
            tabColorDialog = new System.Windows.Forms.ColorDialog();
            flowLayoutPanel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(splitContainer1)).BeginInit();
            splitContainer1.Panel1.SuspendLayout();
            splitContainer1.Panel2.SuspendLayout();
            splitContainer1.SuspendLayout();
            treeContextMenuStrip.SuspendLayout();
            tabControl1.SuspendLayout();
            tabPage1.SuspendLayout();
            panel2.SuspendLayout();
            groupBox1.SuspendLayout();
            panel1.SuspendLayout();
            tabPage2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(TabIconPictureBox)).BeginInit();
            ColorContextMenuStrip.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(TabColorPictureBox)).BeginInit();
            flowLayoutPanel2.SuspendLayout();
            SuspendLayout();
            // 
            // RegisterButton
            // 
            RegisterButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            RegisterButton.Location = new System.Drawing.Point(651, 8);
            RegisterButton.Margin = new System.Windows.Forms.Padding(4);
            RegisterButton.Name = "RegisterButton";
            RegisterButton.Size = new System.Drawing.Size(112, 34);
            RegisterButton.TabIndex = 1;
            RegisterButton.Text = "登録";
            RegisterButton.UseVisualStyleBackColor = true;
            RegisterButton.Click += new System.EventHandler(RegisterButton_Click);
            // 
            // flowLayoutPanel1
            // 
            flowLayoutPanel1.Controls.Add(NewButton);
            flowLayoutPanel1.Controls.Add(DuplicateButton);
            flowLayoutPanel1.Controls.Add(DeleteButton);
            flowLayoutPanel1.Controls.Add(RelationButton);
            flowLayoutPanel1.Controls.Add(SheetTabButton);
            flowLayoutPanel1.Controls.Add(ImportButton);
            flowLayoutPanel1.Controls.Add(PermissionButton);
            flowLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Top;
            flowLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            flowLayoutPanel1.Margin = new System.Windows.Forms.Padding(4);
            flowLayoutPanel1.Name = "flowLayoutPanel1";
            flowLayoutPanel1.Size = new System.Drawing.Size(921, 44);
            flowLayoutPanel1.TabIndex = 0;
            flowLayoutPanel1.WrapContents = false;
            flowLayoutPanel1.MouseUp += new System.Windows.Forms.MouseEventHandler(flowLayoutPanel1_MouseUp);
            // 
            // NewButton
            // 
            NewButton.Image = Properties.Resources.NewConstant;
            NewButton.Location = new System.Drawing.Point(4, 4);
            NewButton.Margin = new System.Windows.Forms.Padding(4);
            NewButton.Name = "NewButton";
            NewButton.Size = new System.Drawing.Size(82, 34);
            NewButton.TabIndex = 0;
            NewButton.Text = "新規";
            NewButton.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            NewButton.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            NewButton.UseVisualStyleBackColor = true;
            NewButton.Click += new System.EventHandler(NewButton_Click);
            // 
            // DuplicateButton
            // 
            DuplicateButton.Image = Properties.Resources.Copy;
            DuplicateButton.Location = new System.Drawing.Point(94, 4);
            DuplicateButton.Margin = new System.Windows.Forms.Padding(4);
            DuplicateButton.Name = "DuplicateButton";
            DuplicateButton.Size = new System.Drawing.Size(82, 34);
            DuplicateButton.TabIndex = 1;
            DuplicateButton.Text = "複製";
            DuplicateButton.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            DuplicateButton.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            DuplicateButton.UseVisualStyleBackColor = true;
            DuplicateButton.Click += new System.EventHandler(DuplicateButton_Click);
            // 
            // DeleteButton
            // 
            DeleteButton.Image = Properties.Resources.action_Cancel_16xLG;
            DeleteButton.Location = new System.Drawing.Point(184, 4);
            DeleteButton.Margin = new System.Windows.Forms.Padding(4);
            DeleteButton.Name = "DeleteButton";
            DeleteButton.Size = new System.Drawing.Size(82, 34);
            DeleteButton.TabIndex = 2;
            DeleteButton.Text = "削除";
            DeleteButton.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            DeleteButton.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            DeleteButton.UseVisualStyleBackColor = true;
            DeleteButton.Click += new System.EventHandler(DeleteButton_Click);
            // 
            // RelationButton
            // 
            RelationButton.Location = new System.Drawing.Point(274, 4);
            RelationButton.Margin = new System.Windows.Forms.Padding(4);
            RelationButton.Name = "RelationButton";
            RelationButton.Size = new System.Drawing.Size(150, 34);
            RelationButton.TabIndex = 3;
            RelationButton.Text = "シート切替ボタン";
            RelationButton.UseVisualStyleBackColor = true;
            RelationButton.Click += new System.EventHandler(RelationButton_Click);
            // 
            // SheetTabButton
            // 
            SheetTabButton.Location = new System.Drawing.Point(432, 4);
            SheetTabButton.Margin = new System.Windows.Forms.Padding(4);
            SheetTabButton.Name = "SheetTabButton";
            SheetTabButton.Size = new System.Drawing.Size(150, 34);
            SheetTabButton.TabIndex = 4;
            SheetTabButton.Text = "シート切替タブ";
            SheetTabButton.UseVisualStyleBackColor = true;
            SheetTabButton.Click += new System.EventHandler(SheetTabButton_Click);
            // 
            // ImportButton
            // 
            ImportButton.Image = Properties.Resources.AddNodefromFile_354;
            ImportButton.Location = new System.Drawing.Point(590, 4);
            ImportButton.Margin = new System.Windows.Forms.Padding(4);
            ImportButton.Name = "ImportButton";
            ImportButton.Size = new System.Drawing.Size(120, 34);
            ImportButton.TabIndex = 5;
            ImportButton.Text = "インポート";
            ImportButton.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            ImportButton.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            ImportButton.UseVisualStyleBackColor = true;
            ImportButton.Click += new System.EventHandler(ImportButton_Click);
            // 
            // PermissionButton
            // 
            PermissionButton.Image = Properties.Resources.User_noHalo_16x;
            PermissionButton.Location = new System.Drawing.Point(718, 4);
            PermissionButton.Margin = new System.Windows.Forms.Padding(4);
            PermissionButton.Name = "PermissionButton";
            PermissionButton.Size = new System.Drawing.Size(82, 34);
            PermissionButton.TabIndex = 6;
            PermissionButton.Text = "権限";
            PermissionButton.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            PermissionButton.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            PermissionButton.UseVisualStyleBackColor = true;
            PermissionButton.Click += new System.EventHandler(PermissionButton_Click);
            // 
            // ApplyButton
            // 
            ApplyButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            ApplyButton.Location = new System.Drawing.Point(411, 8);
            ApplyButton.Margin = new System.Windows.Forms.Padding(4);
            ApplyButton.Name = "ApplyButton";
            ApplyButton.Size = new System.Drawing.Size(112, 34);
            ApplyButton.TabIndex = 0;
            ApplyButton.Text = "適用";
            ApplyButton.UseVisualStyleBackColor = true;
            ApplyButton.Click += new System.EventHandler(ApplyButton_Click);
            // 
            // splitContainer1
            // 
            splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
            splitContainer1.FixedPanel = System.Windows.Forms.FixedPanel.Panel1;
            splitContainer1.Location = new System.Drawing.Point(0, 44);
            splitContainer1.Margin = new System.Windows.Forms.Padding(4);
            splitContainer1.Name = "splitContainer1";
            // 
            // splitContainer1.Panel1
            // 
            splitContainer1.Panel1.Controls.Add(SheetTreeView);
            splitContainer1.Panel1.Controls.Add(SearchTextBox);
            // 
            // splitContainer1.Panel2
            // 
            splitContainer1.Panel2.Controls.Add(tabControl1);
            splitContainer1.Panel2.Controls.Add(flowLayoutPanel2);
            splitContainer1.Size = new System.Drawing.Size(921, 528);
            splitContainer1.SplitterDistance = 140;
            splitContainer1.SplitterWidth = 6;
            splitContainer1.TabIndex = 1;
            // 
            // SheetTreeView
            // 
            SheetTreeView.ContextMenuStrip = treeContextMenuStrip;
            SheetTreeView.Dock = System.Windows.Forms.DockStyle.Fill;
            SheetTreeView.FullRowSelect = true;
            SheetTreeView.HideSelection = false;
            SheetTreeView.LabelEdit = true;
            SheetTreeView.Location = new System.Drawing.Point(0, 30);
            SheetTreeView.Margin = new System.Windows.Forms.Padding(4);
            SheetTreeView.Name = "SheetTreeView";
            SheetTreeView.ShowLines = false;
            SheetTreeView.ShowRootLines = false;
            SheetTreeView.Size = new System.Drawing.Size(140, 498);
            SheetTreeView.TabIndex = 1;
            SheetTreeView.BeforeLabelEdit += new System.Windows.Forms.NodeLabelEditEventHandler(SheetTreeView_BeforeLabelEdit);
            SheetTreeView.AfterLabelEdit += new System.Windows.Forms.NodeLabelEditEventHandler(SheetTreeView_AfterLabelEdit);
            SheetTreeView.BeforeSelect += new System.Windows.Forms.TreeViewCancelEventHandler(SheetTreeView_BeforeSelect);
            SheetTreeView.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(SheetTreeView_AfterSelect);
            SheetTreeView.DoubleClick += new System.EventHandler(SheetTreeView_DoubleClick);
            SheetTreeView.MouseUp += new System.Windows.Forms.MouseEventHandler(SheetTreeView_MouseUp);
            // 
            // treeContextMenuStrip
            // 
            treeContextMenuStrip.ImageScalingSize = new System.Drawing.Size(24, 24);
            treeContextMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            Cm_OpenDeclearMenuItem,
            Cm_RenameMenuItem,
            Cm_DeleteMenuItem});
            treeContextMenuStrip.Name = "treeContextMenuStrip";
            treeContextMenuStrip.Size = new System.Drawing.Size(201, 94);
            // 
            // Cm_OpenDeclearMenuItem
            // 
            Cm_OpenDeclearMenuItem.Name = "Cm_OpenDeclearMenuItem";
            Cm_OpenDeclearMenuItem.Size = new System.Drawing.Size(200, 30);
            Cm_OpenDeclearMenuItem.Text = "開く(&O)";
            Cm_OpenDeclearMenuItem.Click += new System.EventHandler(Cm_OpenDeclearMenuItem_Click);
            // 
            // Cm_RenameMenuItem
            // 
            Cm_RenameMenuItem.Image = Properties.Resources.Rename;
            Cm_RenameMenuItem.Name = "Cm_RenameMenuItem";
            Cm_RenameMenuItem.Size = new System.Drawing.Size(200, 30);
            Cm_RenameMenuItem.Text = "名前の変更(&R)";
            Cm_RenameMenuItem.Click += new System.EventHandler(Cm_RenameMenuItem_Click);
            // 
            // Cm_DeleteMenuItem
            // 
            Cm_DeleteMenuItem.Image = Properties.Resources.action_Cancel_16xLG;
            Cm_DeleteMenuItem.Name = "Cm_DeleteMenuItem";
            Cm_DeleteMenuItem.Size = new System.Drawing.Size(200, 30);
            Cm_DeleteMenuItem.Text = "削除(&E)";
            Cm_DeleteMenuItem.Click += new System.EventHandler(DeleteButton_Click);
            // 
            // SearchTextBox
            // 
            SearchTextBox.Dock = System.Windows.Forms.DockStyle.Top;
            SearchTextBox.Location = new System.Drawing.Point(0, 0);
            SearchTextBox.Margin = new System.Windows.Forms.Padding(4);
            SearchTextBox.Name = "SearchTextBox";
            SearchTextBox.Size = new System.Drawing.Size(140, 30);
            SearchTextBox.TabIndex = 0;
            SearchTextBox.TextChanged += new System.EventHandler(SearchTextBox_TextChanged);
            SearchTextBox.Enter += new System.EventHandler(SearchTextBox_Enter);
            SearchTextBox.Leave += new System.EventHandler(SearchTextBox_Leave);
            // 
            // tabControl1
            // 
            tabControl1.Controls.Add(tabPage1);
            tabControl1.Controls.Add(tabPage2);
            tabControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            tabControl1.Location = new System.Drawing.Point(0, 0);
            tabControl1.Name = "tabControl1";
            tabControl1.SelectedIndex = 0;
            tabControl1.Size = new System.Drawing.Size(775, 476);
            tabControl1.TabIndex = 0;
            // 
            // tabPage1
            // 
            tabPage1.Controls.Add(PanelTableGrid);
            tabPage1.Controls.Add(panel2);
            tabPage1.Location = new System.Drawing.Point(4, 32);
            tabPage1.Name = "tabPage1";
            tabPage1.Padding = new System.Windows.Forms.Padding(3);
            tabPage1.Size = new System.Drawing.Size(767, 440);
            tabPage1.TabIndex = 0;
            tabPage1.Text = "レイアウト";
            tabPage1.UseVisualStyleBackColor = true;
            // 
            // PanelTableGrid
            // 
            PanelTableGrid.BackColor = System.Drawing.Color.LightGray;
            PanelTableGrid.Dock = System.Windows.Forms.DockStyle.Fill;
            PanelTableGrid.Font = new System.Drawing.Font("Meiryo UI", 10F);
            PanelTableGrid.FullRowSelect = true;
            PanelTableGrid.ColumnHeaderVisible = true;
            PanelTableGrid.ShowGridLines = true;
            PanelTableGrid.Location = new System.Drawing.Point(3, 274);
            PanelTableGrid.Margin = new System.Windows.Forms.Padding(4);
            PanelTableGrid.RowHeaderVisible = false;
            PanelTableGrid.Name = "PanelTableGrid";
            PanelTableGrid.Size = new System.Drawing.Size(761, 163);
            PanelTableGrid.TabIndex = 1;
            PanelTableGrid.TabStop = false;
            PanelTableGrid.Changed += RenumberPanels;
            // 
            // panel2
            // 
            panel2.Controls.Add(ArrangeAreaButton);
            panel2.Controls.Add(ClearAreaButton);
            panel2.Controls.Add(DefOrderButton);
            panel2.Controls.Add(label2);
            panel2.Controls.Add(layoutDesignCtrl1);
            panel2.Controls.Add(groupBox1);
            panel2.Controls.Add(label3);
            panel2.Controls.Add(CategoryComboBox);
            panel2.Controls.Add(SheetNameTextBox);
            panel2.Dock = System.Windows.Forms.DockStyle.Top;
            panel2.Location = new System.Drawing.Point(3, 3);
            panel2.Margin = new System.Windows.Forms.Padding(4);
            panel2.Name = "panel2";
            panel2.Size = new System.Drawing.Size(761, 271);
            panel2.TabIndex = 0;
            // 
            // ArrangeAreaButton
            // 
            ArrangeAreaButton.Location = new System.Drawing.Point(275, 161);
            ArrangeAreaButton.Margin = new System.Windows.Forms.Padding(4);
            ArrangeAreaButton.Name = "ArrangeAreaButton";
            ArrangeAreaButton.Size = new System.Drawing.Size(82, 34);
            ArrangeAreaButton.TabIndex = 7;
            ArrangeAreaButton.Text = "全分割";
            ArrangeAreaButton.UseVisualStyleBackColor = true;
            ArrangeAreaButton.Click += new System.EventHandler(ArrangeAreaButton_Click);
            // 
            // ClearAreaButton
            // 
            ClearAreaButton.Location = new System.Drawing.Point(275, 118);
            ClearAreaButton.Margin = new System.Windows.Forms.Padding(4);
            ClearAreaButton.Name = "ClearAreaButton";
            ClearAreaButton.Size = new System.Drawing.Size(82, 34);
            ClearAreaButton.TabIndex = 6;
            ClearAreaButton.Text = "クリア";
            ClearAreaButton.UseVisualStyleBackColor = true;
            ClearAreaButton.Click += new System.EventHandler(ClearAreaButton_Click);
            // 
            // DefOrderButton
            // 
            DefOrderButton.Location = new System.Drawing.Point(275, 75);
            DefOrderButton.Margin = new System.Windows.Forms.Padding(4);
            DefOrderButton.Name = "DefOrderButton";
            DefOrderButton.Size = new System.Drawing.Size(82, 34);
            DefOrderButton.TabIndex = 5;
            DefOrderButton.Text = "順序";
            DefOrderButton.UseVisualStyleBackColor = true;
            DefOrderButton.Click += new System.EventHandler(DefOrderButton_Click);
            // 
            // label2
            // 
            label2.AutoSize = true;
            label2.Location = new System.Drawing.Point(15, 17);
            label2.Margin = new System.Windows.Forms.Padding(0, 0, 0, 4);
            label2.Name = "label2";
            label2.Size = new System.Drawing.Size(63, 23);
            label2.TabIndex = 0;
            label2.Text = "タイトル";
            // 
            // layoutDesignCtrl1
            // 
            layoutDesignCtrl1.BackColor = System.Drawing.SystemColors.Control;
            layoutDesignCtrl1.Location = new System.Drawing.Point(27, 75);
            layoutDesignCtrl1.Margin = new System.Windows.Forms.Padding(8, 6, 8, 6);
            layoutDesignCtrl1.Name = "layoutDesignCtrl1";
            layoutDesignCtrl1.Size = new System.Drawing.Size(230, 158);
            layoutDesignCtrl1.TabIndex = 4;
            // 
            // groupBox1
            // 
            groupBox1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            groupBox1.Controls.Add(PanelListBox);
            groupBox1.Controls.Add(panel1);
            groupBox1.Location = new System.Drawing.Point(376, 63);
            groupBox1.Margin = new System.Windows.Forms.Padding(4);
            groupBox1.Name = "groupBox1";
            groupBox1.Padding = new System.Windows.Forms.Padding(4);
            groupBox1.Size = new System.Drawing.Size(372, 194);
            groupBox1.TabIndex = 8;
            groupBox1.TabStop = false;
            groupBox1.Text = "未割り付けパネル";
            // 
            // PanelListBox
            // 
            PanelListBox.Dock = System.Windows.Forms.DockStyle.Fill;
            PanelListBox.FormattingEnabled = true;
            PanelListBox.IntegralHeight = false;
            PanelListBox.ItemHeight = 23;
            PanelListBox.Location = new System.Drawing.Point(4, 27);
            PanelListBox.Margin = new System.Windows.Forms.Padding(4);
            PanelListBox.Name = "PanelListBox";
            PanelListBox.Size = new System.Drawing.Size(364, 113);
            PanelListBox.TabIndex = 0;
            // 
            // panel1
            // 
            panel1.Controls.Add(PanelAddButton);
            panel1.Controls.Add(PanelRemoveButton);
            panel1.Dock = System.Windows.Forms.DockStyle.Bottom;
            panel1.Location = new System.Drawing.Point(4, 140);
            panel1.Margin = new System.Windows.Forms.Padding(4);
            panel1.Name = "panel1";
            panel1.Size = new System.Drawing.Size(364, 50);
            panel1.TabIndex = 1;
            // 
            // PanelAddButton
            // 
            PanelAddButton.Image = Properties.Resources.arrow_Down_16xLG;
            PanelAddButton.Location = new System.Drawing.Point(9, 8);
            PanelAddButton.Margin = new System.Windows.Forms.Padding(4);
            PanelAddButton.Name = "PanelAddButton";
            PanelAddButton.Size = new System.Drawing.Size(120, 34);
            PanelAddButton.TabIndex = 0;
            PanelAddButton.Text = "追加";
            PanelAddButton.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            PanelAddButton.UseVisualStyleBackColor = true;
            PanelAddButton.Click += new System.EventHandler(PanelAddButton_Click);
            // 
            // PanelRemoveButton
            // 
            PanelRemoveButton.Image = Properties.Resources.arrow_Up_16xLG;
            PanelRemoveButton.Location = new System.Drawing.Point(138, 8);
            PanelRemoveButton.Margin = new System.Windows.Forms.Padding(4);
            PanelRemoveButton.Name = "PanelRemoveButton";
            PanelRemoveButton.Size = new System.Drawing.Size(120, 34);
            PanelRemoveButton.TabIndex = 1;
            PanelRemoveButton.Text = "削除";
            PanelRemoveButton.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            PanelRemoveButton.UseVisualStyleBackColor = true;
            PanelRemoveButton.Click += new System.EventHandler(PanelRemoveButton_Click);
            // 
            // label3
            // 
            label3.AutoSize = true;
            label3.Location = new System.Drawing.Point(385, 17);
            label3.Margin = new System.Windows.Forms.Padding(0, 0, 0, 4);
            label3.Name = "label3";
            label3.Size = new System.Drawing.Size(62, 23);
            label3.TabIndex = 2;
            label3.Text = "カテゴリ";
            // 
            // CategoryComboBox
            // 
            CategoryComboBox.FormattingEnabled = true;
            CategoryComboBox.Location = new System.Drawing.Point(452, 14);
            CategoryComboBox.Margin = new System.Windows.Forms.Padding(4);
            CategoryComboBox.Name = "CategoryComboBox";
            CategoryComboBox.Size = new System.Drawing.Size(280, 31);
            CategoryComboBox.TabIndex = 3;
            // 
            // SheetNameTextBox
            // 
            SheetNameTextBox.Location = new System.Drawing.Point(82, 14);
            SheetNameTextBox.Margin = new System.Windows.Forms.Padding(4);
            SheetNameTextBox.Name = "SheetNameTextBox";
            SheetNameTextBox.Size = new System.Drawing.Size(280, 30);
            SheetNameTextBox.TabIndex = 1;
            // 
            // tabPage2
            // 
            tabPage2.Controls.Add(TabIconPictureBox);
            tabPage2.Controls.Add(label1);
            tabPage2.Controls.Add(InitialLoadCheckBox);
            tabPage2.Controls.Add(NaviMessageTextBox);
            tabPage2.Controls.Add(label4);
            tabPage2.Controls.Add(MinimumSizeTextBox);
            tabPage2.Controls.Add(MinimumSizeLabel);
            tabPage2.Controls.Add(TabColorPictureBox);
            tabPage2.Controls.Add(label5);
            tabPage2.Controls.Add(TabEnableCheckBox);
            tabPage2.Controls.Add(FirstSheetCheckBox);
            tabPage2.Controls.Add(FixedCheckBox);
            tabPage2.Location = new System.Drawing.Point(4, 32);
            tabPage2.Name = "tabPage2";
            tabPage2.Padding = new System.Windows.Forms.Padding(3);
            tabPage2.Size = new System.Drawing.Size(767, 440);
            tabPage2.TabIndex = 1;
            tabPage2.Text = "詳細設定";
            tabPage2.UseVisualStyleBackColor = true;
            // 
            // TabIconPictureBox
            // 
            TabIconPictureBox.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            TabIconPictureBox.ContextMenuStrip = ColorContextMenuStrip;
            TabIconPictureBox.Location = new System.Drawing.Point(290, 183);
            TabIconPictureBox.Margin = new System.Windows.Forms.Padding(4);
            TabIconPictureBox.Name = "TabIconPictureBox";
            TabIconPictureBox.Size = new System.Drawing.Size(38, 34);
            TabIconPictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            TabIconPictureBox.TabIndex = 135;
            TabIconPictureBox.TabStop = false;
            TabIconPictureBox.DoubleClick += new System.EventHandler(TabIconPictureBox_DoubleClick);
            // 
            // ColorContextMenuStrip
            // 
            ColorContextMenuStrip.ImageScalingSize = new System.Drawing.Size(24, 24);
            ColorContextMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            Cm_EditColorMenuItem});
            ColorContextMenuStrip.Name = "ColorContextMenuStrip";
            ColorContextMenuStrip.Size = new System.Drawing.Size(190, 34);
            // 
            // Cm_EditColorMenuItem
            // 
            Cm_EditColorMenuItem.Name = "Cm_EditColorMenuItem";
            Cm_EditColorMenuItem.Size = new System.Drawing.Size(189, 30);
            Cm_EditColorMenuItem.Text = "色番号の編集";
            Cm_EditColorMenuItem.Click += new System.EventHandler(Cm_EditColorMenuItem_Click);
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.Location = new System.Drawing.Point(198, 189);
            label1.Margin = new System.Windows.Forms.Padding(0, 0, 0, 4);
            label1.Name = "label1";
            label1.Size = new System.Drawing.Size(88, 23);
            label1.TabIndex = 5;
            label1.Text = "タブアイコン";
            // 
            // InitialLoadCheckBox
            // 
            InitialLoadCheckBox.AutoSize = true;
            InitialLoadCheckBox.Location = new System.Drawing.Point(22, 92);
            InitialLoadCheckBox.Margin = new System.Windows.Forms.Padding(4);
            InitialLoadCheckBox.Name = "InitialLoadCheckBox";
            InitialLoadCheckBox.Size = new System.Drawing.Size(227, 27);
            InitialLoadCheckBox.TabIndex = 2;
            InitialLoadCheckBox.Text = "起動時にデータを読み込む";
            InitialLoadCheckBox.UseVisualStyleBackColor = true;
            // 
            // NaviMessageTextBox
            // 
            NaviMessageTextBox.AcceptsReturn = true;
            NaviMessageTextBox.AcceptsTab = true;
            NaviMessageTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            NaviMessageTextBox.Location = new System.Drawing.Point(22, 275);
            NaviMessageTextBox.Margin = new System.Windows.Forms.Padding(4);
            NaviMessageTextBox.Multiline = true;
            NaviMessageTextBox.Name = "NaviMessageTextBox";
            NaviMessageTextBox.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            NaviMessageTextBox.Size = new System.Drawing.Size(448, 88);
            NaviMessageTextBox.TabIndex = 9;
            // 
            // label4
            // 
            label4.AutoSize = true;
            label4.Location = new System.Drawing.Point(18, 244);
            label4.Margin = new System.Windows.Forms.Padding(0, 0, 0, 4);
            label4.Name = "label4";
            label4.Size = new System.Drawing.Size(64, 23);
            label4.TabIndex = 8;
            label4.Text = "説明文";
            // 
            // MinimumSizeTextBox
            // 
            MinimumSizeTextBox.Location = new System.Drawing.Point(434, 142);
            MinimumSizeTextBox.Name = "MinimumSizeTextBox";
            MinimumSizeTextBox.Size = new System.Drawing.Size(100, 30);
            MinimumSizeTextBox.TabIndex = 7;
            // 
            // MinimumSizeLabel
            // 
            MinimumSizeLabel.AutoSize = true;
            MinimumSizeLabel.Location = new System.Drawing.Point(342, 144);
            MinimumSizeLabel.Margin = new System.Windows.Forms.Padding(0, 0, 0, 4);
            MinimumSizeLabel.Name = "MinimumSizeLabel";
            MinimumSizeLabel.Size = new System.Drawing.Size(89, 23);
            MinimumSizeLabel.TabIndex = 6;
            MinimumSizeLabel.Text = "最小サイズ";
            MinimumSizeLabel.DoubleClick += new System.EventHandler(MinimumSizeLabel_DoubleClick);
            // 
            // TabColorPictureBox
            // 
            TabColorPictureBox.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            TabColorPictureBox.ContextMenuStrip = ColorContextMenuStrip;
            TabColorPictureBox.Location = new System.Drawing.Point(290, 141);
            TabColorPictureBox.Margin = new System.Windows.Forms.Padding(4);
            TabColorPictureBox.Name = "TabColorPictureBox";
            TabColorPictureBox.Size = new System.Drawing.Size(38, 34);
            TabColorPictureBox.TabIndex = 132;
            TabColorPictureBox.TabStop = false;
            TabColorPictureBox.DoubleClick += new System.EventHandler(TabColorPictureBox_DoubleClick);
            TabColorPictureBox.MouseUp += new System.Windows.Forms.MouseEventHandler(TabColorPictureBox_MouseUp);
            // 
            // label5
            // 
            label5.AutoSize = true;
            label5.Location = new System.Drawing.Point(232, 145);
            label5.Margin = new System.Windows.Forms.Padding(0, 0, 0, 4);
            label5.Name = "label5";
            label5.Size = new System.Drawing.Size(54, 23);
            label5.TabIndex = 4;
            label5.Text = "タブ色";
            // 
            // TabEnableCheckBox
            // 
            TabEnableCheckBox.AutoSize = true;
            TabEnableCheckBox.Location = new System.Drawing.Point(22, 23);
            TabEnableCheckBox.Name = "TabEnableCheckBox";
            TabEnableCheckBox.Size = new System.Drawing.Size(184, 27);
            TabEnableCheckBox.TabIndex = 0;
            TabEnableCheckBox.Text = "シートタブに固定する";
            TabEnableCheckBox.UseVisualStyleBackColor = true;
            // 
            // FirstSheetCheckBox
            // 
            FirstSheetCheckBox.AutoSize = true;
            FirstSheetCheckBox.Location = new System.Drawing.Point(22, 57);
            FirstSheetCheckBox.Margin = new System.Windows.Forms.Padding(4);
            FirstSheetCheckBox.Name = "FirstSheetCheckBox";
            FirstSheetCheckBox.Size = new System.Drawing.Size(219, 27);
            FirstSheetCheckBox.TabIndex = 1;
            FirstSheetCheckBox.Text = "起動時に最初に表示する";
            FirstSheetCheckBox.UseVisualStyleBackColor = true;
            // 
            // FixedCheckBox
            // 
            FixedCheckBox.AutoSize = true;
            FixedCheckBox.Location = new System.Drawing.Point(22, 144);
            FixedCheckBox.Margin = new System.Windows.Forms.Padding(4);
            FixedCheckBox.Name = "FixedCheckBox";
            FixedCheckBox.Size = new System.Drawing.Size(182, 27);
            FixedCheckBox.TabIndex = 3;
            FixedCheckBox.Text = "レイアウトを固定する";
            FixedCheckBox.UseVisualStyleBackColor = true;
            // 
            // flowLayoutPanel2
            // 
            flowLayoutPanel2.Controls.Add(RegisterButton);
            flowLayoutPanel2.Controls.Add(CloseButton);
            flowLayoutPanel2.Controls.Add(ApplyButton);
            flowLayoutPanel2.Dock = System.Windows.Forms.DockStyle.Bottom;
            flowLayoutPanel2.FlowDirection = System.Windows.Forms.FlowDirection.RightToLeft;
            flowLayoutPanel2.Location = new System.Drawing.Point(0, 476);
            flowLayoutPanel2.Margin = new System.Windows.Forms.Padding(4);
            flowLayoutPanel2.Name = "flowLayoutPanel2";
            flowLayoutPanel2.Padding = new System.Windows.Forms.Padding(4);
            flowLayoutPanel2.Size = new System.Drawing.Size(775, 52);
            flowLayoutPanel2.TabIndex = 0;
            flowLayoutPanel2.MouseUp += new System.Windows.Forms.MouseEventHandler(flowLayoutPanel2_MouseUp);
            // 
            // CloseButton
            // 
            CloseButton.Location = new System.Drawing.Point(531, 8);
            CloseButton.Margin = new System.Windows.Forms.Padding(4);
            CloseButton.Name = "CloseButton";
            CloseButton.Size = new System.Drawing.Size(112, 34);
            CloseButton.TabIndex = 2;
            CloseButton.Text = "閉じる";
            CloseButton.UseVisualStyleBackColor = true;
            CloseButton.Click += new System.EventHandler(CloseButton_Click);
            // 
            // SheetDesignForm
            // 
            AcceptButton = RegisterButton;
            AutoScaleDimensions = new System.Drawing.SizeF(144F, 144F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            ClientSize = new System.Drawing.Size(921, 572);
            Controls.Add(splitContainer1);
            Controls.Add(flowLayoutPanel1);
            Font = new System.Drawing.Font("Meiryo UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 128);
            HelpButton = true;
            Margin = new System.Windows.Forms.Padding(4);
            MaximizeBox = false;
            MinimizeBox = false;
            MinimumSize = new System.Drawing.Size(925, 575);
            Name = "SheetDesignForm";
            ShowIcon = false;
            StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            Text = "シート";
            HelpButtonClicked += new System.ComponentModel.CancelEventHandler(SheetDesignForm_HelpButtonClicked);
            FormClosing += new System.Windows.Forms.FormClosingEventHandler(SheetDesignForm_FormClosing);
            Load += new System.EventHandler(SheetDesignForm_Load);
            flowLayoutPanel1.ResumeLayout(false);
            splitContainer1.Panel1.ResumeLayout(false);
            splitContainer1.Panel1.PerformLayout();
            splitContainer1.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(splitContainer1)).EndInit();
            splitContainer1.ResumeLayout(false);
            treeContextMenuStrip.ResumeLayout(false);
            tabControl1.ResumeLayout(false);
            tabPage1.ResumeLayout(false);
            panel2.ResumeLayout(false);
            panel2.PerformLayout();
            groupBox1.ResumeLayout(false);
            panel1.ResumeLayout(false);
            tabPage2.ResumeLayout(false);
            tabPage2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(TabIconPictureBox)).EndInit();
            ColorContextMenuStrip.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(TabColorPictureBox)).EndInit();
            flowLayoutPanel2.ResumeLayout(false);
            ResumeLayout(false);

        }
        #endregion

        /// <summary>
        /// Queued by SaveFrame through InvokeOnUi. It shows the saved frame and then rebuilds the
        /// main form layout.
        /// </summary>
        private void ShowSavedFrame() {
            formService.ShowFrame(currentFrame);
            mainForm.RebuildLayout();
        }
    }
}
