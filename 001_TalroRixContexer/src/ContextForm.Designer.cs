namespace TalroRix.Contexer
{
	partial class ContextForm
	{
		/// <summary>
		/// 必要なデザイナー変数です。
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// 使用中のリソースをすべてクリーンアップします。
		/// </summary>
		/// <param name="disposing">マネージ リソースが破棄される場合 true、破棄されない場合は false です。</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region コンポーネント デザイナーで生成されたコード

		/// <summary>
		/// デザイナー サポートに必要なメソッドです。このメソッドの内容を
		/// コード エディターで変更しないでください。
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ContextForm));
			this.AssistButton = new System.Windows.Forms.Button();
			this.flowLayoutPanel2 = new System.Windows.Forms.FlowLayoutPanel();
			this.ChangeNameButton = new System.Windows.Forms.Button();
			this.SelectionButton = new System.Windows.Forms.Button();
			this.TranscriptionButton = new System.Windows.Forms.Button();
			this.EntityButton = new System.Windows.Forms.Button();
			this.PeriodButton = new System.Windows.Forms.Button();
			this.PanelRadioButton = new System.Windows.Forms.RadioButton();
			this.ConnectRadioButton = new System.Windows.Forms.RadioButton();
			this.IntermediaryRadioButton = new System.Windows.Forms.RadioButton();
			this.ImportButton = new System.Windows.Forms.Button();
			this.RegisterButton = new System.Windows.Forms.Button();
			this.NewButton = new System.Windows.Forms.Button();
			this.DuplicateButton = new System.Windows.Forms.Button();
			this.DeleteButton = new System.Windows.Forms.Button();
			this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
			this.EntityRadioButton = new System.Windows.Forms.RadioButton();
			this.ApplyButton = new System.Windows.Forms.Button();
			this.splitContainer1 = new System.Windows.Forms.SplitContainer();
			this.treeContext = new System.Windows.Forms.TreeView();
			this.treeContextMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.Cm_OpenMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.Cm_RenameMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.Cm_EditCaptionMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.Cm_DuplicateMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.Cm_DeleteMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripMenuItem1 = new System.Windows.Forms.ToolStripSeparator();
			this.Cm_RefreshMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.SearchTextBox = new System.Windows.Forms.TextBox();
			this.PanelCheckPanel = new System.Windows.Forms.Panel();
			this.showAllSheetsCheckBox = new System.Windows.Forms.CheckBox();
			this.contextDetailPane = new ContextDetailPane();
			this.flowLayoutPanel3 = new System.Windows.Forms.FlowLayoutPanel();
			this.CloseButton = new System.Windows.Forms.Button();
			this.flowLayoutPanel2.SuspendLayout();
			this.flowLayoutPanel1.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).BeginInit();
			this.splitContainer1.Panel1.SuspendLayout();
			this.splitContainer1.Panel2.SuspendLayout();
			this.splitContainer1.SuspendLayout();
			this.treeContextMenuStrip.SuspendLayout();
			this.PanelCheckPanel.SuspendLayout();
			this.flowLayoutPanel3.SuspendLayout();
			this.SuspendLayout();
			// 
			// AssistButton
			// 
			this.AssistButton.Location = new System.Drawing.Point(230, 4);
			this.AssistButton.Margin = new System.Windows.Forms.Padding(4);
			this.AssistButton.Name = "AssistButton";
			this.AssistButton.Size = new System.Drawing.Size(111, 34);
			this.AssistButton.TabIndex = 4;
			this.AssistButton.TabStop = false;
			this.AssistButton.Text = "入力補助";
			this.AssistButton.UseVisualStyleBackColor = true;
			this.AssistButton.Click += new System.EventHandler(this.Cm_Rebuild_Click);
			// 
			// flowLayoutPanel2
			// 
			this.flowLayoutPanel2.AutoSize = true;
			this.flowLayoutPanel2.Controls.Add(this.ChangeNameButton);
			this.flowLayoutPanel2.Controls.Add(this.SelectionButton);
			this.flowLayoutPanel2.Controls.Add(this.AssistButton);
			this.flowLayoutPanel2.Controls.Add(this.TranscriptionButton);
			this.flowLayoutPanel2.Controls.Add(this.EntityButton);
			this.flowLayoutPanel2.Controls.Add(this.PeriodButton);
			this.flowLayoutPanel2.Dock = System.Windows.Forms.DockStyle.Top;
			this.flowLayoutPanel2.Location = new System.Drawing.Point(0, 0);
			this.flowLayoutPanel2.Margin = new System.Windows.Forms.Padding(4);
			this.flowLayoutPanel2.Name = "flowLayoutPanel2";
			this.flowLayoutPanel2.Size = new System.Drawing.Size(842, 42);
			this.flowLayoutPanel2.TabIndex = 0;
			this.flowLayoutPanel2.WrapContents = false;
			// 
			// ChangeNameButton
			// 
			this.ChangeNameButton.Image = global::TalroRix.Contexer.Properties.Resources.Rename;
			this.ChangeNameButton.Location = new System.Drawing.Point(4, 4);
			this.ChangeNameButton.Margin = new System.Windows.Forms.Padding(4);
			this.ChangeNameButton.Name = "ChangeNameButton";
			this.ChangeNameButton.Size = new System.Drawing.Size(132, 34);
			this.ChangeNameButton.TabIndex = 7;
			this.ChangeNameButton.Text = "名前変更";
			this.ChangeNameButton.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.ChangeNameButton.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
			this.ChangeNameButton.UseVisualStyleBackColor = true;
			this.ChangeNameButton.Click += new System.EventHandler(this.ChangeNameButton_Click);
			// 
			// SelectionButton
			// 
			this.SelectionButton.Location = new System.Drawing.Point(144, 4);
			this.SelectionButton.Margin = new System.Windows.Forms.Padding(4);
			this.SelectionButton.Name = "SelectionButton";
			this.SelectionButton.Size = new System.Drawing.Size(78, 34);
			this.SelectionButton.TabIndex = 3;
			this.SelectionButton.TabStop = false;
			this.SelectionButton.Text = "限定";
			this.SelectionButton.UseVisualStyleBackColor = true;
			this.SelectionButton.Click += new System.EventHandler(this.Cm_Inspect_Click);
			// 
			// TranscriptionButton
			// 
			this.TranscriptionButton.Location = new System.Drawing.Point(349, 4);
			this.TranscriptionButton.Margin = new System.Windows.Forms.Padding(4);
			this.TranscriptionButton.Name = "TranscriptionButton";
			this.TranscriptionButton.Size = new System.Drawing.Size(78, 34);
			this.TranscriptionButton.TabIndex = 5;
			this.TranscriptionButton.TabStop = false;
			this.TranscriptionButton.Text = "転記";
			this.TranscriptionButton.UseVisualStyleBackColor = true;
			this.TranscriptionButton.Click += new System.EventHandler(this.Cm_Relation_Click);
			// 
			// EntityButton
			// 
			this.EntityButton.Location = new System.Drawing.Point(435, 4);
			this.EntityButton.Margin = new System.Windows.Forms.Padding(4);
			this.EntityButton.Name = "EntityButton";
			this.EntityButton.Size = new System.Drawing.Size(106, 34);
			this.EntityButton.TabIndex = 7;
			this.EntityButton.TabStop = false;
			this.EntityButton.Text = "エンティティ";
			this.EntityButton.UseVisualStyleBackColor = true;
			this.EntityButton.Click += new System.EventHandler(this.EntityButton_Click);
			// 
			// PeriodButton
			// 
			this.PeriodButton.Location = new System.Drawing.Point(549, 4);
			this.PeriodButton.Margin = new System.Windows.Forms.Padding(4);
			this.PeriodButton.Name = "PeriodButton";
			this.PeriodButton.Size = new System.Drawing.Size(78, 34);
			this.PeriodButton.TabIndex = 8;
			this.PeriodButton.Text = "時系列";
			this.PeriodButton.UseVisualStyleBackColor = true;
			this.PeriodButton.Click += new System.EventHandler(this.PeriodButton_Click);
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
			this.PanelRadioButton.CheckedChanged += new System.EventHandler(this.UseTypeRadioButton_CheckedChanged);
			// 
			// ConnectRadioButton
			// 
			this.ConnectRadioButton.AutoSize = true;
			this.ConnectRadioButton.Location = new System.Drawing.Point(107, 8);
			this.ConnectRadioButton.Margin = new System.Windows.Forms.Padding(4, 8, 4, 4);
			this.ConnectRadioButton.Name = "ConnectRadioButton";
			this.ConnectRadioButton.Size = new System.Drawing.Size(89, 27);
			this.ConnectRadioButton.TabIndex = 1;
			this.ConnectRadioButton.TabStop = true;
			this.ConnectRadioButton.Text = "入出力";
			this.ConnectRadioButton.UseVisualStyleBackColor = true;
			this.ConnectRadioButton.CheckedChanged += new System.EventHandler(this.UseTypeRadioButton_CheckedChanged);
			// 
			// IntermediaryRadioButton
			// 
			this.IntermediaryRadioButton.AutoSize = true;
			this.IntermediaryRadioButton.Location = new System.Drawing.Point(204, 8);
			this.IntermediaryRadioButton.Margin = new System.Windows.Forms.Padding(4, 8, 4, 4);
			this.IntermediaryRadioButton.Name = "IntermediaryRadioButton";
			this.IntermediaryRadioButton.Size = new System.Drawing.Size(71, 27);
			this.IntermediaryRadioButton.TabIndex = 2;
			this.IntermediaryRadioButton.TabStop = true;
			this.IntermediaryRadioButton.Text = "作業";
			this.IntermediaryRadioButton.UseVisualStyleBackColor = true;
			this.IntermediaryRadioButton.CheckedChanged += new System.EventHandler(this.UseTypeRadioButton_CheckedChanged);
			// 
			// ImportButton
			// 
			this.ImportButton.Image = global::TalroRix.Contexer.Properties.Resources.AddNodefromFile_354;
			this.ImportButton.Location = new System.Drawing.Point(689, 4);
			this.ImportButton.Margin = new System.Windows.Forms.Padding(4);
			this.ImportButton.Name = "ImportButton";
			this.ImportButton.Size = new System.Drawing.Size(120, 34);
			this.ImportButton.TabIndex = 6;
			this.ImportButton.TabStop = false;
			this.ImportButton.Text = "インポート";
			this.ImportButton.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.ImportButton.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
			this.ImportButton.UseVisualStyleBackColor = true;
			this.ImportButton.Click += new System.EventHandler(this.Import_Click);
			// 
			// RegisterButton
			// 
			this.RegisterButton.Location = new System.Drawing.Point(718, 8);
			this.RegisterButton.Margin = new System.Windows.Forms.Padding(4);
			this.RegisterButton.Name = "RegisterButton";
			this.RegisterButton.Size = new System.Drawing.Size(112, 34);
			this.RegisterButton.TabIndex = 0;
			this.RegisterButton.Text = "登録";
			this.RegisterButton.UseVisualStyleBackColor = true;
			this.RegisterButton.Click += new System.EventHandler(this.RegisterButton_Click);
			// 
			// NewButton
			// 
			this.NewButton.Image = global::TalroRix.Contexer.Properties.Resources.NewConstant;
			this.NewButton.Location = new System.Drawing.Point(419, 4);
			this.NewButton.Margin = new System.Windows.Forms.Padding(4);
			this.NewButton.Name = "NewButton";
			this.NewButton.Size = new System.Drawing.Size(82, 34);
			this.NewButton.TabIndex = 1;
			this.NewButton.Text = "新規";
			this.NewButton.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.NewButton.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
			this.NewButton.UseVisualStyleBackColor = true;
			this.NewButton.Click += new System.EventHandler(this.CreateNewContext);
			// 
			// DuplicateButton
			// 
			this.DuplicateButton.Image = global::TalroRix.Contexer.Properties.Resources.Copy;
			this.DuplicateButton.Location = new System.Drawing.Point(509, 4);
			this.DuplicateButton.Margin = new System.Windows.Forms.Padding(4);
			this.DuplicateButton.Name = "DuplicateButton";
			this.DuplicateButton.Size = new System.Drawing.Size(82, 34);
			this.DuplicateButton.TabIndex = 2;
			this.DuplicateButton.Text = "複製";
			this.DuplicateButton.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.DuplicateButton.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
			this.DuplicateButton.UseVisualStyleBackColor = true;
			this.DuplicateButton.Click += new System.EventHandler(this.DuplicateContextClass);
			// 
			// DeleteButton
			// 
			this.DeleteButton.Image = global::TalroRix.Contexer.Properties.Resources.action_Cancel_16xLG;
			this.DeleteButton.Location = new System.Drawing.Point(599, 4);
			this.DeleteButton.Margin = new System.Windows.Forms.Padding(4);
			this.DeleteButton.Name = "DeleteButton";
			this.DeleteButton.Size = new System.Drawing.Size(82, 34);
			this.DeleteButton.TabIndex = 3;
			this.DeleteButton.Text = "削除";
			this.DeleteButton.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.DeleteButton.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
			this.DeleteButton.UseVisualStyleBackColor = true;
			this.DeleteButton.Click += new System.EventHandler(this.DeleteContext);
			// 
			// flowLayoutPanel1
			// 
			this.flowLayoutPanel1.Controls.Add(this.PanelRadioButton);
			this.flowLayoutPanel1.Controls.Add(this.ConnectRadioButton);
			this.flowLayoutPanel1.Controls.Add(this.IntermediaryRadioButton);
			this.flowLayoutPanel1.Controls.Add(this.EntityRadioButton);
			this.flowLayoutPanel1.Controls.Add(this.NewButton);
			this.flowLayoutPanel1.Controls.Add(this.DuplicateButton);
			this.flowLayoutPanel1.Controls.Add(this.DeleteButton);
			this.flowLayoutPanel1.Controls.Add(this.ImportButton);
			this.flowLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Top;
			this.flowLayoutPanel1.Location = new System.Drawing.Point(0, 0);
			this.flowLayoutPanel1.Margin = new System.Windows.Forms.Padding(4);
			this.flowLayoutPanel1.Name = "flowLayoutPanel1";
			this.flowLayoutPanel1.Size = new System.Drawing.Size(1006, 44);
			this.flowLayoutPanel1.TabIndex = 1;
			this.flowLayoutPanel1.WrapContents = false;
			this.flowLayoutPanel1.MouseUp += new System.Windows.Forms.MouseEventHandler(this.Control_MouseUp);
			// 
			// EntityRadioButton
			// 
			this.EntityRadioButton.AutoSize = true;
			this.EntityRadioButton.Location = new System.Drawing.Point(283, 8);
			this.EntityRadioButton.Margin = new System.Windows.Forms.Padding(4, 8, 4, 4);
			this.EntityRadioButton.Name = "EntityRadioButton";
			this.EntityRadioButton.Size = new System.Drawing.Size(128, 27);
			this.EntityRadioButton.TabIndex = 7;
			this.EntityRadioButton.TabStop = true;
			this.EntityRadioButton.Text = "エンティティ別";
			this.EntityRadioButton.UseVisualStyleBackColor = true;
			this.EntityRadioButton.CheckedChanged += new System.EventHandler(this.UseTypeRadioButton_CheckedChanged);
			// 
			// ApplyButton
			// 
			this.ApplyButton.Location = new System.Drawing.Point(478, 8);
			this.ApplyButton.Margin = new System.Windows.Forms.Padding(4);
			this.ApplyButton.Name = "ApplyButton";
			this.ApplyButton.Size = new System.Drawing.Size(112, 34);
			this.ApplyButton.TabIndex = 7;
			this.ApplyButton.Text = "適用";
			this.ApplyButton.UseVisualStyleBackColor = true;
			this.ApplyButton.Click += new System.EventHandler(this.ApplyButton_Click);
			// 
			// splitContainer1
			// 
			this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.splitContainer1.FixedPanel = System.Windows.Forms.FixedPanel.Panel1;
			this.splitContainer1.Location = new System.Drawing.Point(0, 44);
			this.splitContainer1.Margin = new System.Windows.Forms.Padding(4);
			this.splitContainer1.Name = "splitContainer1";
			// 
			// splitContainer1.Panel1
			// 
			this.splitContainer1.Panel1.Controls.Add(this.treeContext);
			this.splitContainer1.Panel1.Controls.Add(this.SearchTextBox);
			this.splitContainer1.Panel1.Controls.Add(this.PanelCheckPanel);
			// 
			// splitContainer1.Panel2
			// 
			this.splitContainer1.Panel2.Controls.Add(this.contextDetailPane);
			this.splitContainer1.Panel2.Controls.Add(this.flowLayoutPanel3);
			this.splitContainer1.Panel2.Controls.Add(this.flowLayoutPanel2);
			this.splitContainer1.Size = new System.Drawing.Size(1006, 548);
			this.splitContainer1.SplitterDistance = 158;
			this.splitContainer1.SplitterWidth = 6;
			this.splitContainer1.TabIndex = 0;
			// 
			// treeContext
			// 
			this.treeContext.ContextMenuStrip = this.treeContextMenuStrip;
			this.treeContext.Dock = System.Windows.Forms.DockStyle.Fill;
			this.treeContext.FullRowSelect = true;
			this.treeContext.HideSelection = false;
			this.treeContext.LabelEdit = true;
			this.treeContext.Location = new System.Drawing.Point(0, 30);
			this.treeContext.Margin = new System.Windows.Forms.Padding(4);
			this.treeContext.Name = "ContextTreeView";
			this.treeContext.ShowLines = false;
			this.treeContext.ShowRootLines = false;
			this.treeContext.Size = new System.Drawing.Size(158, 480);
			this.treeContext.TabIndex = 0;
			this.treeContext.TabStop = false;
			this.treeContext.BeforeLabelEdit += new System.Windows.Forms.NodeLabelEditEventHandler(this.treeContext_BeforeLabelEdit);
			this.treeContext.AfterLabelEdit += new System.Windows.Forms.NodeLabelEditEventHandler(this.treeContext_AfterLabelEdit);
			this.treeContext.BeforeSelect += new System.Windows.Forms.TreeViewCancelEventHandler(this.treeContext_BeforeSelect);
			this.treeContext.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.treeContext_AfterSelect);
			this.treeContext.DoubleClick += new System.EventHandler(this.treeContext_DoubleClick);
			this.treeContext.MouseUp += new System.Windows.Forms.MouseEventHandler(this.Tree_MouseUp);
			// 
			// treeContextMenuStrip
			// 
			this.treeContextMenuStrip.ImageScalingSize = new System.Drawing.Size(24, 24);
			this.treeContextMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.Cm_OpenMenuItem,
            this.Cm_RenameMenuItem,
            this.Cm_EditCaptionMenuItem,
            this.Cm_DuplicateMenuItem,
            this.Cm_DeleteMenuItem,
            this.toolStripMenuItem1,
            this.Cm_RefreshMenuItem});
			this.treeContextMenuStrip.Name = "treeContextMenuStrip";
			this.treeContextMenuStrip.Size = new System.Drawing.Size(213, 190);
			// 
			// Cm_OpenMenuItem
			// 
			this.Cm_OpenMenuItem.Name = "Cm_OpenMenuItem";
			this.Cm_OpenMenuItem.Size = new System.Drawing.Size(212, 30);
			this.Cm_OpenMenuItem.Text = "開く(&C)";
			this.Cm_OpenMenuItem.Click += new System.EventHandler(this.Cm_Open_Click);
			// 
			// Cm_RenameMenuItem
			// 
			this.Cm_RenameMenuItem.Image = global::TalroRix.Contexer.Properties.Resources.Rename;
			this.Cm_RenameMenuItem.Name = "Cm_RenameMenuItem";
			this.Cm_RenameMenuItem.Size = new System.Drawing.Size(212, 30);
			this.Cm_RenameMenuItem.Text = "名前の変更(&R)";
			this.Cm_RenameMenuItem.Click += new System.EventHandler(this.Cm_Rename_Click);
			// 
			// Cm_EditCaptionMenuItem
			// 
			this.Cm_EditCaptionMenuItem.Name = "Cm_EditCaptionMenuItem";
			this.Cm_EditCaptionMenuItem.Size = new System.Drawing.Size(212, 30);
			this.Cm_EditCaptionMenuItem.Text = "見出しの変更(&P)";
			this.Cm_EditCaptionMenuItem.Click += new System.EventHandler(this.Cm_EditCaption_Click);
			// 
			// Cm_DuplicateMenuItem
			// 
			this.Cm_DuplicateMenuItem.Image = global::TalroRix.Contexer.Properties.Resources.Copy;
			this.Cm_DuplicateMenuItem.Name = "Cm_DuplicateMenuItem";
			this.Cm_DuplicateMenuItem.Size = new System.Drawing.Size(212, 30);
			this.Cm_DuplicateMenuItem.Text = "複製(&D)";
			this.Cm_DuplicateMenuItem.Click += new System.EventHandler(this.DuplicateContextClass);
			// 
			// Cm_DeleteMenuItem
			// 
			this.Cm_DeleteMenuItem.Image = global::TalroRix.Contexer.Properties.Resources.action_Cancel_16xLG;
			this.Cm_DeleteMenuItem.Name = "Cm_DeleteMenuItem";
			this.Cm_DeleteMenuItem.Size = new System.Drawing.Size(212, 30);
			this.Cm_DeleteMenuItem.Text = "削除(&D)";
			this.Cm_DeleteMenuItem.Click += new System.EventHandler(this.DeleteContext);
			// 
			// toolStripMenuItem1
			// 
			this.toolStripMenuItem1.Name = "toolStripMenuItem1";
			this.toolStripMenuItem1.Size = new System.Drawing.Size(209, 6);
			// 
			// Cm_RefreshMenuItem
			// 
			this.Cm_RefreshMenuItem.Image = global::TalroRix.Contexer.Properties.Resources.refresh_16xLG;
			this.Cm_RefreshMenuItem.Name = "Cm_RefreshMenuItem";
			this.Cm_RefreshMenuItem.Size = new System.Drawing.Size(212, 30);
			this.Cm_RefreshMenuItem.Text = "ツリー更新(&R)";
			this.Cm_RefreshMenuItem.Click += new System.EventHandler(this.Cm_Refresh_Click);
			// 
			// SearchTextBox
			// 
			this.SearchTextBox.Dock = System.Windows.Forms.DockStyle.Top;
			this.SearchTextBox.Location = new System.Drawing.Point(0, 0);
			this.SearchTextBox.Margin = new System.Windows.Forms.Padding(4);
			this.SearchTextBox.Name = "SearchTextBox";
			this.SearchTextBox.Size = new System.Drawing.Size(158, 30);
			this.SearchTextBox.TabIndex = 2;
			this.SearchTextBox.TextChanged += new System.EventHandler(this.filtering);
			this.SearchTextBox.Enter += new System.EventHandler(this.clearingFilterText);
			this.SearchTextBox.Leave += new System.EventHandler(this.inputFilterText);
			// 
			// PanelCheckPanel
			// 
			this.PanelCheckPanel.Controls.Add(this.showAllSheetsCheckBox);
			this.PanelCheckPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.PanelCheckPanel.Location = new System.Drawing.Point(0, 510);
			this.PanelCheckPanel.Margin = new System.Windows.Forms.Padding(4);
			this.PanelCheckPanel.Name = "PanelCheckPanel";
			this.PanelCheckPanel.Size = new System.Drawing.Size(158, 38);
			this.PanelCheckPanel.TabIndex = 1;
			// 
			// showAllSheetsCheckBox
			// 
			this.showAllSheetsCheckBox.AutoSize = true;
			this.showAllSheetsCheckBox.Location = new System.Drawing.Point(18, 9);
			this.showAllSheetsCheckBox.Margin = new System.Windows.Forms.Padding(4);
			this.showAllSheetsCheckBox.Name = "ShowAllSheetsCheckBox";
			this.showAllSheetsCheckBox.Size = new System.Drawing.Size(138, 27);
			this.showAllSheetsCheckBox.TabIndex = 0;
			this.showAllSheetsCheckBox.Text = "すべてのシート";
			this.showAllSheetsCheckBox.UseVisualStyleBackColor = true;
			this.showAllSheetsCheckBox.CheckedChanged += new System.EventHandler(this.ShowListButton_CheckedChanged);
			// 
			// contextDetailPane
			// 
			this.contextDetailPane.Dock = System.Windows.Forms.DockStyle.Fill;
			this.contextDetailPane.Font = new System.Drawing.Font("Meiryo UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
			this.contextDetailPane.ShowCaption = false;
			this.contextDetailPane.Location = new System.Drawing.Point(0, 42);
			this.contextDetailPane.Margin = new System.Windows.Forms.Padding(8, 6, 8, 6);
			this.contextDetailPane.Name = "contextDetailPane";
			this.contextDetailPane.Size = new System.Drawing.Size(842, 454);
			this.contextDetailPane.TabIndex = 1;
			// 
			// flowLayoutPanel3
			// 
			this.flowLayoutPanel3.Controls.Add(this.RegisterButton);
			this.flowLayoutPanel3.Controls.Add(this.CloseButton);
			this.flowLayoutPanel3.Controls.Add(this.ApplyButton);
			this.flowLayoutPanel3.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.flowLayoutPanel3.FlowDirection = System.Windows.Forms.FlowDirection.RightToLeft;
			this.flowLayoutPanel3.Location = new System.Drawing.Point(0, 496);
			this.flowLayoutPanel3.Margin = new System.Windows.Forms.Padding(4);
			this.flowLayoutPanel3.Name = "flowLayoutPanel3";
			this.flowLayoutPanel3.Padding = new System.Windows.Forms.Padding(4);
			this.flowLayoutPanel3.Size = new System.Drawing.Size(842, 52);
			this.flowLayoutPanel3.TabIndex = 76;
			this.flowLayoutPanel3.MouseUp += new System.Windows.Forms.MouseEventHandler(this.MdDialog_Btn_MouseUp);
			// 
			// CloseButton
			// 
			this.CloseButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.CloseButton.Location = new System.Drawing.Point(598, 8);
			this.CloseButton.Margin = new System.Windows.Forms.Padding(4);
			this.CloseButton.Name = "CloseButton";
			this.CloseButton.Size = new System.Drawing.Size(112, 34);
			this.CloseButton.TabIndex = 8;
			this.CloseButton.Text = "閉じる";
			this.CloseButton.UseVisualStyleBackColor = true;
			this.CloseButton.Click += new System.EventHandler(this.CloseContextViewForm);
			// 
			// ContextForm
			// 
			this.AcceptButton = this.RegisterButton;
			this.AutoScaleDimensions = new System.Drawing.SizeF(144F, 144F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.ClientSize = new System.Drawing.Size(1006, 592);
			this.Controls.Add(this.splitContainer1);
			this.Controls.Add(this.flowLayoutPanel1);
			this.Font = new System.Drawing.Font("Meiryo UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
			this.HelpButton = true;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Margin = new System.Windows.Forms.Padding(4);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.MinimumSize = new System.Drawing.Size(758, 485);
			this.Name = "ContextForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "コンテキスト";
			this.HelpButtonClicked += new System.ComponentModel.CancelEventHandler(this.ContextForm_HelpButtonClicked);
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.ContextForm_FormClosing);
			this.Load += new System.EventHandler(this.ContextForm_Load);
			this.flowLayoutPanel2.ResumeLayout(false);
			this.flowLayoutPanel1.ResumeLayout(false);
			this.flowLayoutPanel1.PerformLayout();
			this.splitContainer1.Panel1.ResumeLayout(false);
			this.splitContainer1.Panel1.PerformLayout();
			this.splitContainer1.Panel2.ResumeLayout(false);
			this.splitContainer1.Panel2.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).EndInit();
			this.splitContainer1.ResumeLayout(false);
			this.treeContextMenuStrip.ResumeLayout(false);
			this.PanelCheckPanel.ResumeLayout(false);
			this.PanelCheckPanel.PerformLayout();
			this.flowLayoutPanel3.ResumeLayout(false);
			this.ResumeLayout(false);

		}

		#endregion

		private System.Windows.Forms.Button RegisterButton;
		private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel2;
		private System.Windows.Forms.Button AssistButton;
		private System.Windows.Forms.Button TranscriptionButton;
		private System.Windows.Forms.Button SelectionButton;
		private System.Windows.Forms.RadioButton IntermediaryRadioButton;
		private System.Windows.Forms.RadioButton ConnectRadioButton;
		private System.Windows.Forms.RadioButton PanelRadioButton;
		private System.Windows.Forms.Button NewButton;
		private System.Windows.Forms.Button DuplicateButton;
		private System.Windows.Forms.Button DeleteButton;
		private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel1;
		private System.Windows.Forms.Button ApplyButton;
		private System.Windows.Forms.Button ImportButton;
		private System.Windows.Forms.SplitContainer splitContainer1;
		private System.Windows.Forms.TreeView treeContext;
		private System.Windows.Forms.ContextMenuStrip treeContextMenuStrip;
		private System.Windows.Forms.ToolStripMenuItem Cm_RenameMenuItem;
		private System.Windows.Forms.ToolStripMenuItem Cm_RefreshMenuItem;
		private System.Windows.Forms.Panel PanelCheckPanel;
		private System.Windows.Forms.CheckBox showAllSheetsCheckBox;
		private System.Windows.Forms.TextBox SearchTextBox;
		private ContextDetailPane contextDetailPane;
		private System.Windows.Forms.Button CloseButton;
		private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel3;
		private System.Windows.Forms.Button EntityButton;
		private System.Windows.Forms.ToolStripMenuItem Cm_EditCaptionMenuItem;
		private System.Windows.Forms.Button PeriodButton;
		private System.Windows.Forms.Button ChangeNameButton;
		private System.Windows.Forms.RadioButton EntityRadioButton;
		private System.Windows.Forms.ToolStripMenuItem Cm_OpenMenuItem;
		private System.Windows.Forms.ToolStripMenuItem Cm_DuplicateMenuItem;
		private System.Windows.Forms.ToolStripMenuItem Cm_DeleteMenuItem;
		private System.Windows.Forms.ToolStripSeparator toolStripMenuItem1;
	}
}
