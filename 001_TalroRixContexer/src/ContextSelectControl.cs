/*
 * Drop-down tree for picking a Context by its Id and writing it into a CustomComboBox. Each time
 * the hosting popup changes visibility, the control looks up the combo's current text and checks
 * the radio button for its type, and a change of radio rebuilds the tree through SetTreeNode. The
 * tree is grouped either by entity or, for the chosen use type, under frame, data persistence or
 * description headers. It is filtered by the search box text and, optionally, by the combo's
 * existing items. Clicking a context node, or selecting it by keyboard, adds its Id to the combo
 * if it is missing, selects it and closes the drop-down. Two dictionaries map frames and contexts
 * to the nodes of the last rebuild so they can be found again for selection and scrolling.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;

namespace TalroRix.Contexer {
    /// <summary>
    ///     用語選択コントロール。
    /// </summary>
    public class ContextSelectControl : UserControl
        {
        /// <summary>
        /// Left null by the parameterless constructor.
        /// </summary>
        Project project;
        /// <summary>
        /// Read from the popup host in OnParentVisibleChanged; its items are also the list that
        /// OnlyListed filters against.
        /// </summary>
        CustomComboBox comboControl;
        /// <summary>
        /// Trimmed search text; when null or empty everything is shown, otherwise a context is kept
        /// only if its Id contains this text, ignoring case.
        /// </summary>
        string filterText;
        /// <summary>
        /// True while the entity radio is checked; the tree then groups all contexts by entity and
        /// selectedType is not used.
        /// </summary>
        bool isEntityLevelPresentation;

        /// <summary>
        /// Context named by the combo's text when the drop-down opened; it is drawn bold and
        /// selected in the tree.
        /// </summary>
        Context selectedContext;
        /// <summary>
        /// Use type listed in the type view; also the type checked when the combo text names no
        /// context.
        /// </summary>
        Context.UseType selectedType;

        /// <summary>
        /// ツリーの描画を抑止する。
        /// </summary>
        bool suppressDrawTree;

        /// <summary>
        /// Frame header nodes from the last rebuild, used to scroll to the project's selected
        /// frame.
        /// </summary>
        Dictionary<Frame, TreeNode> frameToNodetable = new Dictionary<Frame, TreeNode>();
        /// <summary>
        /// Context nodes from the last rebuild; in the entity view a node is created for every
        /// context before filtering, so this table also holds nodes that were never added to the
        /// tree.
        /// </summary>
        Dictionary<Context, TreeNode> contextToNodeTable = new Dictionary<Context, TreeNode>();
        /// <summary>
        /// 絞り込みでするか。
        /// </summary>
        bool onlyListed;

        /// <summary>
        /// Controls whether the type radio panel is shown; applied when the drop-down opens.
        /// </summary>
        bool canSelectType = true;

        #region Windows フォーム デザイナで生成されたコード

        /// <summary> 
        /// 必要なデザイナ変数です。
        /// </summary>
        private IContainer components;
        private TreeView ContextTreeView;
        private TextBox SearchTextBox;
        /// <summary>
        /// Holds the four radios, which share one handler and are mutually exclusive because they
        /// sit in the same container.
        /// </summary>
        private Panel panel1;
        private RadioButton PanelRadioButton;
        private RadioButton ConnectRadioButton;
        private RadioButton IntermediaryRadioButton;
        private RadioButton EntityRadioButton;
        #endregion

        /// <summary>
        ///     用語選択コントロールを初期化する。
        /// </summary>
        public ContextSelectControl(Project project)
            {
            InitializeComponent();
            this.project = project;
            }

        public ContextSelectControl()
            {
            InitializeComponent();
            }

        void ContextSelectControl_Load(object sender, EventArgs e)
            {
            // Shows the gray placeholder when the search box starts empty.
            SearchTextBox_Leave(this, EventArgs.Empty);
            }

        /// <summary>
        ///     木構造にノードを設定する。
        /// </summary>
        void SetTreeNode()
            {
            // Blocks the AfterSelect handler while SelectedNode is assigned during the rebuild, so
            // building the tree never commits a choice.
            suppressDrawTree = true;
            // Header nodes for persistence and description groups, keyed by name; Connect and
            // Intermediary keys never mix, because a single rebuild lists only one type.
            var nodeTable = new Dictionary<string, TreeNode>();
            frameToNodetable.Clear();
            contextToNodeTable.Clear();
            TreeNode selectedNode = null;

            // New bold and regular fonts derived from the control's font, used to mark the
            // selected context.
            Font selectedNodeFont = new Font(Font, FontStyle.Bold);
            Font nodeFont = new Font(Font, FontStyle.Regular);

            // コントロール再描画を防止する。
            ContextTreeView.Visible = false;
            // The tree is hidden and updates are suspended while nodes are replaced, so it is not
            // redrawn for each node.
            ContextTreeView.BeginUpdate();
            ContextTreeView.Nodes.Clear();

            if (isEntityLevelPresentation)
                {
                // Entity view: one Honeydew header per entity with its contexts beneath; a header
                // is added even when all of its contexts are filtered out.
                foreach (Entity entity in project.EntityList)
                    {
                    var entNode = CreateTreeNode(entity.Id, Color.Honeydew);
                    entNode.Tag = entity;
                    foreach (Context context in entity.Contexts)
                        {
                        TreeNode contextNode = CreateTreeNode(context);
                        // 用語の絞り込みフィルター条件
                        if (string.IsNullOrEmpty(filterText) || context.Id.IndexOf(filterText, StringComparison.CurrentCultureIgnoreCase) != -1)
                                {
                                // 絞り込みフィルター条件
                                if (!onlyListed || comboControl.Items.Contains(context.Id))
                                    {
                                    if (context == selectedContext)
                                        {
                                        ContextTreeView.SelectedNode = contextNode;
                                        selectedNode = contextNode;
                                        contextNode.NodeFont = selectedNodeFont;
                                        }
                                    else
                                        {
                                        contextNode.NodeFont = nodeFont;
                                        }
                                    entNode.Nodes.Add(contextNode);
                                    }
                                }
                        }
                    ContextTreeView.Nodes.Add(entNode);
                    }
                }
            else
                {
                // Collects panel contexts without a frame and connect contexts without a
                // persistence; it is added to the tree only if it ends up with children.
                TreeNode unassignedNode = CreateTreeNode("[シート未割り当て]", Color.Azure);
                // Filter example: search text "cust" keeps Ids such as "Customer" or "OldCUSTcode"
                // because the match ignores case; with OnlyListed set, the Id must also already be
                // a combo item, a check that is skipped here when no combo is attached.
                foreach (Context context in project.ContextClassList)
                    {
                    // 用語の絞り込みフィルター条件
                    if (string.IsNullOrEmpty(filterText) || context.Id.IndexOf(filterText, StringComparison.CurrentCultureIgnoreCase) != -1)
                        {
                        // 絞り込みフィルター条件
                        if (!onlyListed || comboControl == null || comboControl.Items.Contains(context.Id))
                            {
                            // Only contexts of the chosen type are listed; e.g. with Connect
                            // chosen, panel and intermediary contexts are skipped even when they
                            // match the search.
                            if (context.ContextType == selectedType)
                                {
                                TreeNode thisNode = CreateTreeNode(context);

                                if (context == selectedContext)
                                    {
                                    ContextTreeView.SelectedNode = thisNode;
                                    selectedNode = thisNode;
                                    thisNode.NodeFont = selectedNodeFont;
                                    }
                                else
                                    {
                                    thisNode.NodeFont = nodeFont;
                                    }

                                switch (context.ContextType)
                                    {
                                    case Context.UseType.Panel:
                                        {
                                        // Panel contexts are grouped under one header per frame,
                                        // created on first use and recorded in frameToNodetable;
                                        // the project's selected frame is highlighted.
                                        var frame = context.Frame;
                                        TreeNode existingFrameNode;
                                        if (frame != null)
                                            {
                                            if (!frameToNodetable.TryGetValue(frame, out existingFrameNode))
                                                {
                                                existingFrameNode = CreateTreeNode(frame.Id, Color.Azure);
                                                // 現在選択されているウィンドウであれば、ハイライト表示にする。
                                                if (context.Project.SelectedFrame == frame)
                                                    {
                                                    existingFrameNode.BackColor = Color.LightSeaGreen;
                                                    existingFrameNode.ForeColor = Color.White;
                                                    }
                                                ContextTreeView.Nodes.Add(existingFrameNode);
                                                frameToNodetable.Add(frame, existingFrameNode);
                                                }
                                            }
                                        else
                                            {
                                            existingFrameNode = unassignedNode;
                                            }
                                        existingFrameNode.Nodes.Add(thisNode);
                                        break;
                                        }
                                    case Context.UseType.Connect:
                                        {
                                        TreeNode existingSystemNode;
                                        // Connect contexts are grouped by persistence: the header
                                        // shows DisplayName but is keyed by Name, so persistences
                                        // that share a Name share one header.
                                        DataPersistence dataPersistence = context.Connection.Persistence;
                                        if (dataPersistence != null)
                                            {
                                            if (!nodeTable.TryGetValue(dataPersistence.Name, out existingSystemNode))
                                                {
                                                existingSystemNode = CreateTreeNode(dataPersistence.DisplayName, Color.Lavender);
                                                ContextTreeView.Nodes.Add(existingSystemNode);
                                                nodeTable.Add(dataPersistence.Name, existingSystemNode);
                                                }
                                            }
                                        else
                                            {
                                            existingSystemNode = unassignedNode;
                                            }
                                        existingSystemNode.Nodes.Add(thisNode);
                                        break;
                                        }
                                    case Context.UseType.Intermediary:
                                        {
                                        // Intermediary contexts are grouped by their description
                                        // in brackets, and identical descriptions share one
                                        // header.
                                        string name = "[" + context.DescriptionText + "]";
                                        TreeNode intmnode;
                                        if (!nodeTable.TryGetValue(name, out intmnode))
                                            {
                                            intmnode = CreateTreeNode(name, Color.AntiqueWhite);
                                            ContextTreeView.Nodes.Add(intmnode);
                                            nodeTable.Add(name, intmnode);
                                            }
                                        intmnode.Nodes.Add(thisNode);

                                        break;
                                        }
                                    default:
                                        break;
                                    }
                                }
                            }
                        }
                    }
                if (unassignedNode.Nodes.Count > 0)
                    ContextTreeView.Nodes.Add(unassignedNode);
                }
            // Everything stays expanded because collapsing is cancelled and plus/minus glyphs are
            // hidden; the following Sort orders every level alphabetically by text, so list order
            // does not matter.
            ContextTreeView.ExpandAll();
            // 用語名で表示順ソートする。
            ContextTreeView.Sort();
            ContextTreeView.EndUpdate();
            ContextTreeView.Visible = true;
            // The selection is applied again once the tree is visible; null clears the selection
            // when the selected context was filtered out.
            ContextTreeView.SelectedNode = selectedNode;
            // スクロールして選択項目にフォーカスする。
            if (selectedNode != null)
                    selectedNode.EnsureVisible();
            // The rebuild is finished, so user selections commit again.
            suppressDrawTree = false;
            }

        /// <summary>
        /// When true, only contexts whose Id is already an item of the combo are listed.
        /// </summary>
        public bool OnlyListed
            {
            get { return onlyListed; }
            set { onlyListed = value; }
            }

        public bool CanSelectType
            {
            get { return canSelectType; }
            set { canSelectType = value; }
            }

        /// <summary>
        /// Set before opening to choose the list that is shown when the combo text names no
        /// context.
        /// </summary>
        public Context.UseType SelectedType
            {
            get { return selectedType; }
            set { selectedType = value; }
            }


        /// <summary>
        /// Treeノードを作成する。
        /// </summary>
        TreeNode CreateTreeNode(Context context)
            {
            // Text and Name are the Id, which SelectNodeAction writes to the combo; a Magenta fore
            // color marks contexts that have a template.
            var node = new TreeNode(context.Id);
            node.Tag = context;
            node.Text = context.Id;
            node.Name = context.Id;
            if (context.Template != null)
                {
                node.ForeColor = Color.Magenta;
                }
            // Indexer assignment keeps the newest node when the same context is created again.
            contextToNodeTable [context] = node;
            return node;
            }

        /// <summary>
        /// Header nodes get no Tag, so SelectNodeAction ignores clicks on them.
        /// </summary>
        static TreeNode CreateTreeNode(string text, Color color)
            {
            var node = new TreeNode(text);
            node.BackColor = color;
            node.ForeColor = Color.Gray;
            return node;
            }

        protected override void OnParentVisibleChanged(EventArgs e)
            {
            base.OnParentVisibleChanged(e);

            // Expects the parent to be a CustomPopupDropDown.
            var dropPanel = Parent as CustomPopupDropDown;
            comboControl = (CustomComboBox) dropPanel.PopupControl.PopupControlHost;
            if (comboControl == null)
                return;

            // Looks up the context whose Id is the combo's current text; when none is found, the
            // type radios follow selectedType instead.
            selectedContext = project.GetContext(comboControl.Text);
            if (selectedContext == null)
                {
                // Checking a type radio also unchecks the entity radio, so an empty combo opens in
                // a type view; RadioButton_CheckedChanged rebuilds the tree only when a check
                // actually changes.
                switch (selectedType)
                    {
                    case Context.UseType.Panel:
                        PanelRadioButton.Checked = true;
                        break;
                    case Context.UseType.Connect:
                        ConnectRadioButton.Checked = true;
                        break;
                    case Context.UseType.Intermediary:
                        IntermediaryRadioButton.Checked = true;
                        break;
                    }
                }
            else
                {
                if (isEntityLevelPresentation)
                    {
                    EntityRadioButton.Checked = true;
                    // Clearing the search resets the filter through SearchTextBox_TextChanged,
                    // unless the box shows the gray placeholder, in which case the handler ignores
                    // the change.
                    SearchTextBox.Text = "";
                    }
                else
                    {
                    SearchTextBox.Text = "";
                    // Switch to the selected context's own type so that it appears in the tree.
                    switch (selectedContext.ContextType)
                        {
                        case Context.UseType.Panel:
                            PanelRadioButton.Checked = true;
                            break;
                        case Context.UseType.Connect:
                            ConnectRadioButton.Checked = true;
                            break;
                        case Context.UseType.Intermediary:
                            IntermediaryRadioButton.Checked = true;
                            break;
                        }
                    }
                }

            panel1.Visible = canSelectType;
            // スクロールして選択項目にフォーカスする。
            if (selectedContext != null)
                {
                TreeNode node;
                // Although suppressDrawTree is false here, AfterSelect ignores this selection
                // because a selection made in code has action Unknown.
                if (contextToNodeTable.TryGetValue(selectedContext, out node))
                    {
                    ContextTreeView.SelectedNode = node;
                    }
                }
            else
                {
                // With no context chosen, the selected frame's header is scrolled into view
                // instead; it is found only if the last rebuild listed panels.
                ContextTreeView.SelectedNode = null;
                if (project != null)
                    {
                    if (project.SelectedFrame != null)
                        {
                        TreeNode node;
                        if (frameToNodetable.TryGetValue(project.SelectedFrame, out node))
                            {
                            node.EnsureVisible();
                            }
                        }
                    }
                }
            }

        /// <summary>
        /// A mouse click commits even on the node that is already selected, which raises no
        /// AfterSelect.
        /// </summary>
        void ContextTreeView_NodeMouseClick(object sender, TreeNodeMouseClickEventArgs e)
            {
            SelectNodeAction(e.Node);
            }

        /// <summary>
        /// Wired to the tree's AfterSelect: only keyboard or mouse selections commit, and
        /// selections made during a rebuild or in code are skipped.
        /// </summary>
        void comboControl_SelectedIndexChanged(object sender, TreeViewEventArgs e)
            {
            if (suppressDrawTree) return;
            if (e.Action == TreeViewAction.Unknown) return;

            SelectNodeAction(e.Node);
            }

        /// <summary>
        ///     用語を選択してコンボボックスに値をセットする処理。
        /// </summary>
        void SelectNodeAction(TreeNode node)
            {
            // Group and entity header nodes carry no Context, so clicking them does nothing.
            if (!(node.Tag is Context)) return;

            // The Id text is added to the combo's items if it is absent, so it can then become the
            // SelectedItem.
            string contextName = node.Text;
            if (!comboControl.Items.Contains(contextName))
                comboControl.Items.Add(contextName);
            comboControl.SelectedItem = contextName;
            comboControl.CloseDropDown();
            }

        void SearchTextBox_TextChanged(object sender, EventArgs e)
            {
            // Gray text means the placeholder is showing, which is not a search.
            if (SearchTextBox.ForeColor == SystemColors.GrayText) return;
            filterText = SearchTextBox.Text.Trim();
            SetTreeNode();
            }

        void SearchTextBox_Enter(object sender, EventArgs e)
            {
            // The placeholder is cleared while it is still gray, so the resulting TextChanged is
            // ignored; the normal color is restored afterwards.
            if (SearchTextBox.ForeColor != SystemColors.GrayText) return;
            SearchTextBox.Clear();
            SearchTextBox.ForeColor = SystemColors.WindowText;
            }

        void SearchTextBox_Leave(object sender, EventArgs e)
            {
            // The placeholder appears only in an empty box, and its color is set before its text
            // so that TextChanged skips it.
            if (SearchTextBox.TextLength > 0) return;
            SearchTextBox.ForeColor = SystemColors.GrayText;
            SearchTextBox.Text = ContexerDialog.SearchIcon + "検索";
            }

        /// <summary>
        /// Shared by all four radios; moving the check raises it for both the unchecked and the
        /// checked radio, so the tree can be built twice. Checking the entity radio leaves
        /// selectedType as it was.
        /// </summary>
        void RadioButton_CheckedChanged(object sender, EventArgs e)
            {
            if (PanelRadioButton.Checked)
                {
                selectedType = Context.UseType.Panel;
                }
            else if (ConnectRadioButton.Checked)
                {
                selectedType = Context.UseType.Connect;
                }
            else if (IntermediaryRadioButton.Checked)
                {
                selectedType = Context.UseType.Intermediary;
                }
            isEntityLevelPresentation = EntityRadioButton.Checked;

            SetTreeNode();
            }

        /// <summary>
        /// Cancelling every collapse keeps the tree fully expanded, in line with the hidden
        /// plus/minus glyphs.
        /// </summary>
        void ContextTreeView_BeforeCollapse(object sender, TreeViewCancelEventArgs e)
            {
            e.Cancel = true;
            }

        #region Component Designer generated code

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
            {
            if( disposing && (components != null) )
                    components.Dispose();
            base.Dispose( disposing );
            }

        #region Windows フォーム デザイナで生成されたコード

        /// <summary> 
        /// デザイナ サポートに必要なメソッドです。
        /// このメソッドの内容をコード エディタで変更しないでください。
        /// </summary>
        private void InitializeComponent()
            {
            this.ContextTreeView = new System.Windows.Forms.TreeView();
            this.SearchTextBox = new System.Windows.Forms.TextBox();
            this.panel1 = new System.Windows.Forms.Panel();
            this.PanelRadioButton = new System.Windows.Forms.RadioButton();
            this.ConnectRadioButton = new System.Windows.Forms.RadioButton();
            this.IntermediaryRadioButton = new System.Windows.Forms.RadioButton();
            this.EntityRadioButton = new System.Windows.Forms.RadioButton();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            //
            // ContextTreeView
            //
            this.ContextTreeView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.ContextTreeView.FullRowSelect = true;
            this.ContextTreeView.HotTracking = true;
            this.ContextTreeView.Location = new System.Drawing.Point(0, 74);
            this.ContextTreeView.Name = "ContextTreeView";
            this.ContextTreeView.ShowLines = false;
            this.ContextTreeView.ShowPlusMinus = false;
            this.ContextTreeView.ShowRootLines = false;
            this.ContextTreeView.Size = new System.Drawing.Size(430, 226);
            this.ContextTreeView.TabIndex = 0;
            this.ContextTreeView.BeforeCollapse += new System.Windows.Forms.TreeViewCancelEventHandler(this.ContextTreeView_BeforeCollapse);
            this.ContextTreeView.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.comboControl_SelectedIndexChanged);
            this.ContextTreeView.NodeMouseClick += new System.Windows.Forms.TreeNodeMouseClickEventHandler(this.ContextTreeView_NodeMouseClick);
            //
            // SearchTextBox
            //
            this.SearchTextBox.Dock = System.Windows.Forms.DockStyle.Top;
            this.SearchTextBox.Location = new System.Drawing.Point(0, 44);
            this.SearchTextBox.Margin = new System.Windows.Forms.Padding(4);
            this.SearchTextBox.Name = "SearchTextBox";
            this.SearchTextBox.Size = new System.Drawing.Size(430, 30);
            this.SearchTextBox.TabIndex = 2;
            this.SearchTextBox.TextChanged += new System.EventHandler(this.SearchTextBox_TextChanged);
            this.SearchTextBox.Enter += new System.EventHandler(this.SearchTextBox_Enter);
            this.SearchTextBox.Leave += new System.EventHandler(this.SearchTextBox_Leave);
            //
            // panel1
            //
            this.panel1.Controls.Add(this.PanelRadioButton);
            this.panel1.Controls.Add(this.ConnectRadioButton);
            this.panel1.Controls.Add(this.IntermediaryRadioButton);
            this.panel1.Controls.Add(this.EntityRadioButton);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(430, 44);
            this.panel1.TabIndex = 1;
            //
            // PanelRadioButton
            //
            this.PanelRadioButton.AutoSize = true;
            this.PanelRadioButton.Location = new System.Drawing.Point(4, 8);
            this.PanelRadioButton.Margin = new System.Windows.Forms.Padding(4, 8, 4, 4);
            this.PanelRadioButton.Name = "PanelRadioButton";
            this.PanelRadioButton.Padding = new System.Windows.Forms.Padding(15, 0, 0, 0);
            this.PanelRadioButton.Size = new System.Drawing.Size(95, 27);
            this.PanelRadioButton.TabIndex = 0;
            this.PanelRadioButton.TabStop = true;
            this.PanelRadioButton.Text = "パネル";
            this.PanelRadioButton.UseVisualStyleBackColor = true;
            this.PanelRadioButton.CheckedChanged += new System.EventHandler(this.RadioButton_CheckedChanged);
            //
            // ConnectRadioButton
            //
            this.ConnectRadioButton.AutoSize = true;
            this.ConnectRadioButton.Location = new System.Drawing.Point(109, 8);
            this.ConnectRadioButton.Margin = new System.Windows.Forms.Padding(4, 8, 4, 4);
            this.ConnectRadioButton.Name = "ConnectRadioButton";
            this.ConnectRadioButton.Size = new System.Drawing.Size(89, 27);
            this.ConnectRadioButton.TabIndex = 1;
            this.ConnectRadioButton.TabStop = true;
            this.ConnectRadioButton.Text = "入出力";
            this.ConnectRadioButton.UseVisualStyleBackColor = true;
            this.ConnectRadioButton.CheckedChanged += new System.EventHandler(this.RadioButton_CheckedChanged);
            //
            // IntermediaryRadioButton
            //
            this.IntermediaryRadioButton.AutoSize = true;
            this.IntermediaryRadioButton.Location = new System.Drawing.Point(208, 8);
            this.IntermediaryRadioButton.Margin = new System.Windows.Forms.Padding(4, 8, 4, 4);
            this.IntermediaryRadioButton.Name = "IntermediaryRadioButton";
            this.IntermediaryRadioButton.Size = new System.Drawing.Size(71, 27);
            this.IntermediaryRadioButton.TabIndex = 2;
            this.IntermediaryRadioButton.TabStop = true;
            this.IntermediaryRadioButton.Text = "作業";
            this.IntermediaryRadioButton.UseVisualStyleBackColor = true;
            this.IntermediaryRadioButton.CheckedChanged += new System.EventHandler(this.RadioButton_CheckedChanged);
            //
            // EntityRadioButton
            //
            this.EntityRadioButton.AutoSize = true;
            this.EntityRadioButton.Location = new System.Drawing.Point(289, 8);
            this.EntityRadioButton.Margin = new System.Windows.Forms.Padding(4, 8, 4, 4);
            this.EntityRadioButton.Name = "EntityRadioButton";
            this.EntityRadioButton.Size = new System.Drawing.Size(128, 27);
            this.EntityRadioButton.TabIndex = 3;
            this.EntityRadioButton.TabStop = true;
            this.EntityRadioButton.Text = "エンティティ別";
            this.EntityRadioButton.UseVisualStyleBackColor = true;
            this.EntityRadioButton.CheckedChanged += new System.EventHandler(this.RadioButton_CheckedChanged);
            //
            // ContextSelectControl
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(144F, 144F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.Controls.Add(this.ContextTreeView);
            this.Controls.Add(this.SearchTextBox);
            this.Controls.Add(this.panel1);
            this.Font = new System.Drawing.Font("Meiryo UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte) (128)));
            this.Name = "ContextSelectControl";
            this.Size = new System.Drawing.Size(430, 300);
            this.Load += new System.EventHandler(this.ContextSelectControl_Load);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

            }
            #endregion

        #endregion

        }
    }
