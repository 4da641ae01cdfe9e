using System.Windows.Forms;

namespace TalroRix.Contexer
{
	partial class MenuDesignForm
	{
		System.ComponentModel.IContainer components = null;

		Button RegisterButton;
		FlowLayoutPanel flowLayoutPanel2;
		ListBox NotAssignedSheetListBox;
		Button AddMainButton;
		Button RemoveMainButton;
		Button UpMainButton;
		Button DownMainButton;
		ListBox MainMenuListBox;
		ListBox SheetListBox;
		Button DownSubButton;
		Button UpSubButton;
		Button RemoveSubButton;
		Button SubAddButton;
		GroupBox topMenuGroupBox;
		GroupBox subMenuGroup;
		TabControl tabControl1;
		TabPage menuTabPage;
		TabPage sheetTabTabPage;
		GroupBox groupBox1;
		ListBox SheetTabListBox;
		Button TabDownButton;
		Button TabAddButton;
		Button TabRemoveButton;
		Button TabUpButton;
		GroupBox groupBox2;
		ListBox NonTabSheetListBox;
		Label label1;
		Button CloseButton;

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		void InitializeComponent()
		{
			this.RegisterButton = new Button();
			this.flowLayoutPanel2 = new FlowLayoutPanel();
			this.CloseButton = new Button();
			this.NotAssignedSheetListBox = new ListBox();
			this.RemoveMainButton = new Button();
			this.MainMenuListBox = new ListBox();
			this.SheetListBox = new ListBox();
			this.RemoveSubButton = new Button();
			this.SubAddButton = new Button();
			this.topMenuGroupBox = new GroupBox();
			this.AddMainButton = new Button();
			this.UpMainButton = new Button();
			this.DownMainButton = new Button();
			this.subMenuGroup = new GroupBox();
			this.DownSubButton = new Button();
			this.UpSubButton = new Button();
			this.tabControl1 = new TabControl();
			this.menuTabPage = new TabPage();
			this.label1 = new Label();
			this.sheetTabTabPage = new TabPage();
			this.groupBox2 = new GroupBox();
			this.NonTabSheetListBox = new ListBox();
			this.groupBox1 = new GroupBox();
			this.SheetTabListBox = new ListBox();
			this.TabDownButton = new Button();
			this.TabAddButton = new Button();
			this.TabRemoveButton = new Button();
			this.TabUpButton = new Button();
			this.flowLayoutPanel2.SuspendLayout();
			this.topMenuGroupBox.SuspendLayout();
			this.subMenuGroup.SuspendLayout();
			this.tabControl1.SuspendLayout();
			this.menuTabPage.SuspendLayout();
			this.sheetTabTabPage.SuspendLayout();
			this.groupBox2.SuspendLayout();
			this.groupBox1.SuspendLayout();
			this.SuspendLayout();
			// 
			// RegisterButton
			// 
			this.RegisterButton.DialogResult = DialogResult.OK;
			this.RegisterButton.Location = new System.Drawing.Point(787, 4);
			this.RegisterButton.Margin = new Padding(4);
			this.RegisterButton.Name = "RegisterButton";
			this.RegisterButton.Size = new System.Drawing.Size(112, 34);
			this.RegisterButton.TabIndex = 0;
			this.RegisterButton.Text = "登録";
			this.RegisterButton.UseVisualStyleBackColor = true;
			this.RegisterButton.Click += new System.EventHandler(this.RegisterButton_Click);
			// 
			// flowLayoutPanel2
			// 
			this.flowLayoutPanel2.Controls.Add(this.RegisterButton);
			this.flowLayoutPanel2.Controls.Add(this.CloseButton);
			this.flowLayoutPanel2.Dock = DockStyle.Bottom;
			this.flowLayoutPanel2.FlowDirection = FlowDirection.RightToLeft;
			this.flowLayoutPanel2.Location = new System.Drawing.Point(0, 328);
			this.flowLayoutPanel2.Margin = new Padding(4);
			this.flowLayoutPanel2.Name = "flowLayoutPanel2";
			this.flowLayoutPanel2.Size = new System.Drawing.Size(903, 44);
			this.flowLayoutPanel2.TabIndex = 3;
			// 
			// CloseButton
			// 
			this.CloseButton.DialogResult = DialogResult.Cancel;
			this.CloseButton.Location = new System.Drawing.Point(667, 4);
			this.CloseButton.Margin = new Padding(4);
			this.CloseButton.Name = "CloseButton";
			this.CloseButton.Size = new System.Drawing.Size(112, 34);
			this.CloseButton.TabIndex = 17;
			this.CloseButton.Text = "閉じる";
			this.CloseButton.UseVisualStyleBackColor = true;
			// 
			// NotAssignedSheetListBox
			// 
			this.NotAssignedSheetListBox.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left;
			this.NotAssignedSheetListBox.FormattingEnabled = true;
			this.NotAssignedSheetListBox.IntegralHeight = false;
			this.NotAssignedSheetListBox.ItemHeight = 23;
			this.NotAssignedSheetListBox.Location = new System.Drawing.Point(662, 40);
			this.NotAssignedSheetListBox.Margin = new Padding(4);
			this.NotAssignedSheetListBox.Name = "NotAssignedSheetListBox";
			this.NotAssignedSheetListBox.Size = new System.Drawing.Size(216, 226);
			this.NotAssignedSheetListBox.Sorted = true;
			this.NotAssignedSheetListBox.TabIndex = 0;
			this.NotAssignedSheetListBox.SelectedIndexChanged += new System.EventHandler(this.NotAssignedSheetListBox_SelectedIndexChanged);
			this.NotAssignedSheetListBox.DoubleClick += new System.EventHandler(this.SubAddButton_Click);
			// 
			// RemoveMainButton
			// 
			this.RemoveMainButton.AccessibleName = "削除";
			this.RemoveMainButton.Image = TalroRix.Contexer.Properties.Resources.Delete;
			this.RemoveMainButton.Location = new System.Drawing.Point(86, 27);
			this.RemoveMainButton.Margin = new Padding(4);
			this.RemoveMainButton.Name = "RemoveMainButton";
			this.RemoveMainButton.Size = new System.Drawing.Size(68, 30);
			this.RemoveMainButton.TabIndex = 2;
			this.RemoveMainButton.UseVisualStyleBackColor = true;
			this.RemoveMainButton.Click += new System.EventHandler(this.RemoveMainButton_Click);
			// 
			// MainMenuListBox
			// 
			this.MainMenuListBox.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			this.MainMenuListBox.FormattingEnabled = true;
			this.MainMenuListBox.IntegralHeight = false;
			this.MainMenuListBox.ItemHeight = 23;
			this.MainMenuListBox.Location = new System.Drawing.Point(9, 66);
			this.MainMenuListBox.Margin = new Padding(4);
			this.MainMenuListBox.Name = "MainMenuListBox";
			this.MainMenuListBox.Size = new System.Drawing.Size(295, 194);
			this.MainMenuListBox.TabIndex = 0;
			this.MainMenuListBox.SelectedIndexChanged += new System.EventHandler(this.MainMenuListBox_SelectedIndexChanged);
			// 
			// SheetListBox
			// 
			this.SheetListBox.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			this.SheetListBox.FormattingEnabled = true;
			this.SheetListBox.IntegralHeight = false;
			this.SheetListBox.ItemHeight = 23;
			this.SheetListBox.Location = new System.Drawing.Point(9, 66);
			this.SheetListBox.Margin = new Padding(4);
			this.SheetListBox.Name = "SheetListBox";
			this.SheetListBox.Size = new System.Drawing.Size(296, 194);
			this.SheetListBox.TabIndex = 0;
			// 
			// RemoveSubButton
			// 
			this.RemoveSubButton.AccessibleName = "削除";
			this.RemoveSubButton.Location = new System.Drawing.Point(86, 27);
			this.RemoveSubButton.Margin = new Padding(4);
			this.RemoveSubButton.Name = "RemoveSubButton";
			this.RemoveSubButton.Size = new System.Drawing.Size(68, 30);
			this.RemoveSubButton.TabIndex = 2;
			this.RemoveSubButton.Text = "→";
			this.RemoveSubButton.UseVisualStyleBackColor = true;
			this.RemoveSubButton.Click += new System.EventHandler(this.RemoveSubButton_Click);
			// 
			// SubAddButton
			// 
			this.SubAddButton.AccessibleName = "追加";
			this.SubAddButton.Location = new System.Drawing.Point(9, 27);
			this.SubAddButton.Margin = new Padding(4);
			this.SubAddButton.Name = "SubAddButton";
			this.SubAddButton.Size = new System.Drawing.Size(68, 30);
			this.SubAddButton.TabIndex = 1;
			this.SubAddButton.Text = "←";
			this.SubAddButton.UseVisualStyleBackColor = true;
			this.SubAddButton.Click += new System.EventHandler(this.SubAddButton_Click);
			// 
			// topMenuGroupBox
			// 
			this.topMenuGroupBox.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left;
			this.topMenuGroupBox.Controls.Add(this.MainMenuListBox);
			this.topMenuGroupBox.Controls.Add(this.AddMainButton);
			this.topMenuGroupBox.Controls.Add(this.RemoveMainButton);
			this.topMenuGroupBox.Controls.Add(this.UpMainButton);
			this.topMenuGroupBox.Controls.Add(this.DownMainButton);
			this.topMenuGroupBox.Location = new System.Drawing.Point(9, 9);
			this.topMenuGroupBox.Margin = new Padding(4);
			this.topMenuGroupBox.Name = "topMenuGroupBox";
			this.topMenuGroupBox.Padding = new Padding(4);
			this.topMenuGroupBox.Size = new System.Drawing.Size(315, 272);
			this.topMenuGroupBox.TabIndex = 0;
			this.topMenuGroupBox.TabStop = false;
			this.topMenuGroupBox.Text = "カテゴリ";
			// 
			// AddMainButton
			// 
			this.AddMainButton.AccessibleName = "追加";
			this.AddMainButton.Image = TalroRix.Contexer.Properties.Resources.AddMark;
			this.AddMainButton.Location = new System.Drawing.Point(9, 27);
			this.AddMainButton.Margin = new Padding(4);
			this.AddMainButton.Name = "AddMainButton";
			this.AddMainButton.Size = new System.Drawing.Size(68, 30);
			this.AddMainButton.TabIndex = 1;
			this.AddMainButton.UseVisualStyleBackColor = true;
			this.AddMainButton.Click += new System.EventHandler(this.AddMainButton_Click);
			// 
			// UpMainButton
			// 
			this.UpMainButton.AccessibleName = "上へ";
			this.UpMainButton.Image = TalroRix.Contexer.Properties.Resources.arrow_Up_16xLG;
			this.UpMainButton.Location = new System.Drawing.Point(162, 27);
			this.UpMainButton.Margin = new Padding(4);
			this.UpMainButton.Name = "UpMainButton";
			this.UpMainButton.Size = new System.Drawing.Size(68, 30);
			this.UpMainButton.TabIndex = 3;
			this.UpMainButton.UseVisualStyleBackColor = true;
			this.UpMainButton.Click += new System.EventHandler(this.UpMainButton_Click);
			// 
			// DownMainButton
			// 
			this.DownMainButton.AccessibleName = "下へ";
			this.DownMainButton.Image = TalroRix.Contexer.Properties.Resources.arrow_Down_16xLG;
			this.DownMainButton.Location = new System.Drawing.Point(238, 27);
			this.DownMainButton.Margin = new Padding(4);
			this.DownMainButton.Name = "DownMainButton";
			this.DownMainButton.Size = new System.Drawing.Size(68, 30);
			this.DownMainButton.TabIndex = 4;
			this.DownMainButton.UseVisualStyleBackColor = true;
			this.DownMainButton.Click += new System.EventHandler(this.DownMainButton_Click);
			// 
			// subMenuGroup
			// 
			this.subMenuGroup.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left;
			this.subMenuGroup.Controls.Add(this.SheetListBox);
			this.subMenuGroup.Controls.Add(this.DownSubButton);
			this.subMenuGroup.Controls.Add(this.SubAddButton);
			this.subMenuGroup.Controls.Add(this.RemoveSubButton);
			this.subMenuGroup.Controls.Add(this.UpSubButton);
			this.subMenuGroup.Location = new System.Drawing.Point(336, 9);
			this.subMenuGroup.Margin = new Padding(4);
			this.subMenuGroup.Name = "subMenuGroup";
			this.subMenuGroup.Padding = new Padding(4);
			this.subMenuGroup.Size = new System.Drawing.Size(316, 272);
			this.subMenuGroup.TabIndex = 1;
			this.subMenuGroup.TabStop = false;
			this.subMenuGroup.Text = "割り付けシート";
			// 
			// DownSubButton
			// 
			this.DownSubButton.AccessibleName = "下へ";
			this.DownSubButton.Image = TalroRix.Contexer.Properties.Resources.arrow_Down_16xLG;
			this.DownSubButton.Location = new System.Drawing.Point(238, 27);
			this.DownSubButton.Margin = new Padding(4);
			this.DownSubButton.Name = "DownSubButton";
			this.DownSubButton.Size = new System.Drawing.Size(68, 30);
			this.DownSubButton.TabIndex = 4;
			this.DownSubButton.UseVisualStyleBackColor = true;
			this.DownSubButton.Click += new System.EventHandler(this.DownSubButton_Click);
			// 
			// UpSubButton
			// 
			this.UpSubButton.AccessibleName = "上へ";
			this.UpSubButton.Image = TalroRix.Contexer.Properties.Resources.arrow_Up_16xLG;
			this.UpSubButton.Location = new System.Drawing.Point(162, 27);
			this.UpSubButton.Margin = new Padding(4);
			this.UpSubButton.Name = "UpSubButton";
			this.UpSubButton.Size = new System.Drawing.Size(68, 30);
			this.UpSubButton.TabIndex = 3;
			this.UpSubButton.UseVisualStyleBackColor = true;
			this.UpSubButton.Click += new System.EventHandler(this.UpSubButton_Click);
			// 
			// tabControl1
			// 
			this.tabControl1.Controls.Add(this.menuTabPage);
			this.tabControl1.Controls.Add(this.sheetTabTabPage);
			this.tabControl1.Dock = DockStyle.Fill;
			this.tabControl1.Location = new System.Drawing.Point(0, 0);
			this.tabControl1.Margin = new Padding(4);
			this.tabControl1.Name = "tabControl1";
			this.tabControl1.SelectedIndex = 0;
			this.tabControl1.Size = new System.Drawing.Size(903, 328);
			this.tabControl1.TabIndex = 4;
			this.tabControl1.SelectedIndexChanged += new System.EventHandler(this.tabControl1_SelectedIndexChanged);
			// 
			// menuTabPage
			// 
			this.menuTabPage.Controls.Add(this.NotAssignedSheetListBox);
			this.menuTabPage.Controls.Add(this.label1);
			this.menuTabPage.Controls.Add(this.topMenuGroupBox);
			this.menuTabPage.Controls.Add(this.subMenuGroup);
			this.menuTabPage.Location = new System.Drawing.Point(4, 32);
			this.menuTabPage.Margin = new Padding(4);
			this.menuTabPage.Name = "menuTabPage";
			this.menuTabPage.Padding = new Padding(4);
			this.menuTabPage.Size = new System.Drawing.Size(895, 292);
			this.menuTabPage.TabIndex = 0;
			this.menuTabPage.Text = "リボンカテゴリ";
			this.menuTabPage.UseVisualStyleBackColor = true;
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(658, 9);
			this.label1.Margin = new Padding(0, 0, 0, 4);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(169, 23);
			this.label1.TabIndex = 3;
			this.label1.Text = "カテゴリ割付なしシート";
			// 
			// sheetTabTabPage
			// 
			this.sheetTabTabPage.Controls.Add(this.groupBox2);
			this.sheetTabTabPage.Controls.Add(this.groupBox1);
			this.sheetTabTabPage.Location = new System.Drawing.Point(4, 32);
			this.sheetTabTabPage.Margin = new Padding(4);
			this.sheetTabTabPage.Name = "sheetTabTabPage";
			this.sheetTabTabPage.Padding = new Padding(4);
			this.sheetTabTabPage.Size = new System.Drawing.Size(895, 292);
			this.sheetTabTabPage.TabIndex = 1;
			this.sheetTabTabPage.Text = "シートタブ";
			this.sheetTabTabPage.UseVisualStyleBackColor = true;
			// 
			// groupBox2
			// 
			this.groupBox2.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left;
			this.groupBox2.Controls.Add(this.NonTabSheetListBox);
			this.groupBox2.Location = new System.Drawing.Point(363, 9);
			this.groupBox2.Margin = new Padding(4);
			this.groupBox2.Name = "groupBox2";
			this.groupBox2.Padding = new Padding(4);
			this.groupBox2.Size = new System.Drawing.Size(284, 268);
			this.groupBox2.TabIndex = 5;
			this.groupBox2.TabStop = false;
			this.groupBox2.Text = "非表示シート";
			// 
			// NonTabSheetListBox
			// 
			this.NonTabSheetListBox.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			this.NonTabSheetListBox.FormattingEnabled = true;
			this.NonTabSheetListBox.IntegralHeight = false;
			this.NonTabSheetListBox.ItemHeight = 23;
			this.NonTabSheetListBox.Location = new System.Drawing.Point(9, 24);
			this.NonTabSheetListBox.Margin = new Padding(4);
			this.NonTabSheetListBox.Name = "NonTabSheetListBox";
			this.NonTabSheetListBox.Size = new System.Drawing.Size(260, 234);
			this.NonTabSheetListBox.Sorted = true;
			this.NonTabSheetListBox.TabIndex = 0;
			this.NonTabSheetListBox.DoubleClick += new System.EventHandler(this.TabAddButton_Click);
			// 
			// groupBox1
			// 
			this.groupBox1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left;
			this.groupBox1.Controls.Add(this.SheetTabListBox);
			this.groupBox1.Controls.Add(this.TabDownButton);
			this.groupBox1.Controls.Add(this.TabAddButton);
			this.groupBox1.Controls.Add(this.TabRemoveButton);
			this.groupBox1.Controls.Add(this.TabUpButton);
			this.groupBox1.Location = new System.Drawing.Point(12, 9);
			this.groupBox1.Margin = new Padding(4);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Padding = new Padding(4);
			this.groupBox1.Size = new System.Drawing.Size(342, 268);
			this.groupBox1.TabIndex = 2;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "シートタブ";
			// 
			// SheetTabListBox
			// 
			this.SheetTabListBox.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			this.SheetTabListBox.FormattingEnabled = true;
			this.SheetTabListBox.IntegralHeight = false;
			this.SheetTabListBox.ItemHeight = 23;
			this.SheetTabListBox.Location = new System.Drawing.Point(10, 24);
			this.SheetTabListBox.Margin = new Padding(4);
			this.SheetTabListBox.Name = "SheetTabListBox";
			this.SheetTabListBox.Size = new System.Drawing.Size(244, 234);
			this.SheetTabListBox.TabIndex = 0;
			// 
			// TabDownButton
			// 
			this.TabDownButton.AccessibleName = "下へ移動";
			this.TabDownButton.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			this.TabDownButton.Image = TalroRix.Contexer.Properties.Resources.arrow_Down_16xLG;
			this.TabDownButton.Location = new System.Drawing.Point(266, 141);
			this.TabDownButton.Margin = new Padding(4);
			this.TabDownButton.Name = "TabDownButton";
			this.TabDownButton.Size = new System.Drawing.Size(68, 30);
			this.TabDownButton.TabIndex = 4;
			this.TabDownButton.UseVisualStyleBackColor = true;
			this.TabDownButton.Click += new System.EventHandler(this.TabDownButton_Click);
			// 
			// TabAddButton
			// 
			this.TabAddButton.AccessibleName = "シートタブへ追加";
			this.TabAddButton.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			this.TabAddButton.Location = new System.Drawing.Point(266, 24);
			this.TabAddButton.Margin = new Padding(4);
			this.TabAddButton.Name = "TabAddButton";
			this.TabAddButton.Size = new System.Drawing.Size(68, 30);
			this.TabAddButton.TabIndex = 1;
			this.TabAddButton.Text = "←";
			this.TabAddButton.UseVisualStyleBackColor = true;
			this.TabAddButton.Click += new System.EventHandler(this.TabAddButton_Click);
			// 
			// TabRemoveButton
			// 
			this.TabRemoveButton.AccessibleName = "シートタブから削除";
			this.TabRemoveButton.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			this.TabRemoveButton.Location = new System.Drawing.Point(266, 63);
			this.TabRemoveButton.Margin = new Padding(4);
			this.TabRemoveButton.Name = "TabRemoveButton";
			this.TabRemoveButton.Size = new System.Drawing.Size(68, 30);
			this.TabRemoveButton.TabIndex = 2;
			this.TabRemoveButton.Text = "→";
			this.TabRemoveButton.UseVisualStyleBackColor = true;
			this.TabRemoveButton.Click += new System.EventHandler(this.TabRemoveButton_Click);
			// 
			// TabUpButton
			// 
			this.TabUpButton.AccessibleName = "上へ移動";
			this.TabUpButton.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			this.TabUpButton.Image = TalroRix.Contexer.Properties.Resources.arrow_Up_16xLG;
			this.TabUpButton.Location = new System.Drawing.Point(266, 102);
			this.TabUpButton.Margin = new Padding(4);
			this.TabUpButton.Name = "TabUpButton";
			this.TabUpButton.Size = new System.Drawing.Size(68, 30);
			this.TabUpButton.TabIndex = 3;
			this.TabUpButton.UseVisualStyleBackColor = true;
			this.TabUpButton.Click += new System.EventHandler(this.TabUpButton_Click);
			// 
			// MenuDesignForm
			// 
			this.AcceptButton = this.RegisterButton;
			this.AutoScaleDimensions = new System.Drawing.SizeF(144F, 144F);
			this.AutoScaleMode = AutoScaleMode.Dpi;
			this.ClientSize = new System.Drawing.Size(903, 372);
			this.Controls.Add(this.tabControl1);
			this.Controls.Add(this.flowLayoutPanel2);
			this.Font = new System.Drawing.Font("Meiryo UI", 9F);
			this.HelpButton = true;
			this.Margin = new Padding(4);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "MenuDesignForm";
			this.ShowIcon = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = "リボンシートカテゴリとシートタブ";
			this.HelpButtonClicked += new System.ComponentModel.CancelEventHandler(this.MenuDesignForm_HelpButtonClicked);
			this.Load += new System.EventHandler(this.MenuDesignForm_Load);
			this.flowLayoutPanel2.ResumeLayout(false);
			this.topMenuGroupBox.ResumeLayout(false);
			this.subMenuGroup.ResumeLayout(false);
			this.tabControl1.ResumeLayout(false);
			this.menuTabPage.ResumeLayout(false);
			this.menuTabPage.PerformLayout();
			this.sheetTabTabPage.ResumeLayout(false);
			this.groupBox2.ResumeLayout(false);
			this.groupBox1.ResumeLayout(false);
			this.ResumeLayout(false);
		}
	}
}
