namespace TalroRix.Contexer.Diagram
{
    partial class CustomToolbarForm
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows フォーム デザイナーで生成されたコード

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CustomToolbarForm));
            this.listView1 = new System.Windows.Forms.ListView();
            this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
            this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
            this.RegisterButton = new System.Windows.Forms.Button();
            this.closeButton = new System.Windows.Forms.Button();
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.tabPage1 = new System.Windows.Forms.TabPage();
            this.panel1 = new System.Windows.Forms.Panel();
            this.label1 = new System.Windows.Forms.Label();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.label2 = new System.Windows.Forms.Label();
            this.CustomGroupComboBox = new System.Windows.Forms.ComboBox();
            this.ShapeNameTextBox = new System.Windows.Forms.TextBox();
            this.AddButton = new System.Windows.Forms.Button();
            this.CustomContextComboBox = new System.Windows.Forms.ComboBox();
            this.tabPage2 = new System.Windows.Forms.TabPage();
            this.label3 = new System.Windows.Forms.Label();
            this.ShapeKeyPropertyComboBox = new System.Windows.Forms.ComboBox();
            this.V1ModeCheckBox = new System.Windows.Forms.CheckBox();
            this.DiagramDesignModeCheckBox = new System.Windows.Forms.CheckBox();
            this.flowLayoutPanel1.SuspendLayout();
            this.tabControl1.SuspendLayout();
            this.tabPage1.SuspendLayout();
            this.panel1.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.tabPage2.SuspendLayout();
            this.SuspendLayout();
            // 
            // listView1
            // 
            this.listView1.CheckBoxes = true;
            this.listView1.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1});
            resources.ApplyResources(this.listView1, "listView1");
            this.listView1.HideSelection = false;
            this.listView1.LabelEdit = true;
            this.listView1.Name = "listView1";
            this.listView1.UseCompatibleStateImageBehavior = false;
            this.listView1.View = System.Windows.Forms.View.Details;
            // 
            // columnHeader1
            // 
            resources.ApplyResources(this.columnHeader1, "columnHeader1");
            // 
            // flowLayoutPanel1
            // 
            this.flowLayoutPanel1.Controls.Add(this.RegisterButton);
            this.flowLayoutPanel1.Controls.Add(this.closeButton);
            resources.ApplyResources(this.flowLayoutPanel1, "flowLayoutPanel1");
            this.flowLayoutPanel1.Name = "flowLayoutPanel1";
            // 
            // RegisterButton
            // 
            resources.ApplyResources(this.RegisterButton, "RegisterButton");
            this.RegisterButton.Name = "RegisterButton";
            this.RegisterButton.UseVisualStyleBackColor = true;
            this.RegisterButton.Click += new System.EventHandler(this.RegisterButton_Click);
            // 
            // closeButton
            // 
            this.closeButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            resources.ApplyResources(this.closeButton, "closeButton");
            this.closeButton.Name = "closeButton";
            this.closeButton.UseVisualStyleBackColor = true;
            // 
            // tabControl1
            // 
            resources.ApplyResources(this.tabControl1, "tabControl1");
            this.tabControl1.Controls.Add(this.tabPage1);
            this.tabControl1.Controls.Add(this.tabPage2);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            // 
            // tabPage1
            // 
            this.tabPage1.Controls.Add(this.listView1);
            this.tabPage1.Controls.Add(this.panel1);
            resources.ApplyResources(this.tabPage1, "tabPage1");
            this.tabPage1.Name = "tabPage1";
            this.tabPage1.UseVisualStyleBackColor = true;
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.label1);
            this.panel1.Controls.Add(this.groupBox1);
            this.panel1.Controls.Add(this.CustomContextComboBox);
            resources.ApplyResources(this.panel1, "panel1");
            this.panel1.Name = "panel1";
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.label2);
            this.groupBox1.Controls.Add(this.CustomGroupComboBox);
            this.groupBox1.Controls.Add(this.ShapeNameTextBox);
            this.groupBox1.Controls.Add(this.AddButton);
            resources.ApplyResources(this.groupBox1, "groupBox1");
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.TabStop = false;
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // CustomGroupComboBox
            // 
            this.CustomGroupComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.CustomGroupComboBox.FormattingEnabled = true;
            resources.ApplyResources(this.CustomGroupComboBox, "CustomGroupComboBox");
            this.CustomGroupComboBox.Name = "CustomGroupComboBox";
            this.CustomGroupComboBox.SelectedIndexChanged += new System.EventHandler(this.CustomGroupComboBox_SelectedIndexChanged);
            // 
            // ShapeNameTextBox
            // 
            resources.ApplyResources(this.ShapeNameTextBox, "ShapeNameTextBox");
            this.ShapeNameTextBox.Name = "ShapeNameTextBox";
            // 
            // AddButton
            // 
            resources.ApplyResources(this.AddButton, "AddButton");
            this.AddButton.Name = "AddButton";
            this.AddButton.UseVisualStyleBackColor = true;
            this.AddButton.Click += new System.EventHandler(this.AddButton_Click);
            // 
            // CustomContextComboBox
            // 
            this.CustomContextComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.CustomContextComboBox.FormattingEnabled = true;
            resources.ApplyResources(this.CustomContextComboBox, "CustomContextComboBox");
            this.CustomContextComboBox.Name = "CustomContextComboBox";
            this.CustomContextComboBox.SelectedIndexChanged += new System.EventHandler(this.CustomContextComboBox_SelectedIndexChanged);
            // 
            // tabPage2
            // 
            this.tabPage2.Controls.Add(this.label3);
            this.tabPage2.Controls.Add(this.ShapeKeyPropertyComboBox);
            this.tabPage2.Controls.Add(this.V1ModeCheckBox);
            this.tabPage2.Controls.Add(this.DiagramDesignModeCheckBox);
            resources.ApplyResources(this.tabPage2, "tabPage2");
            this.tabPage2.Name = "tabPage2";
            this.tabPage2.UseVisualStyleBackColor = true;
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // ShapeKeyPropertyComboBox
            // 
            this.ShapeKeyPropertyComboBox.FormattingEnabled = true;
            resources.ApplyResources(this.ShapeKeyPropertyComboBox, "ShapeKeyPropertyComboBox");
            this.ShapeKeyPropertyComboBox.Name = "ShapeKeyPropertyComboBox";
            // 
            // V1ModeCheckBox
            // 
            resources.ApplyResources(this.V1ModeCheckBox, "V1ModeCheckBox");
            this.V1ModeCheckBox.Name = "V1ModeCheckBox";
            this.V1ModeCheckBox.UseVisualStyleBackColor = true;
            // 
            // DiagramDesignModeCheckBox
            // 
            resources.ApplyResources(this.DiagramDesignModeCheckBox, "DiagramDesignModeCheckBox");
            this.DiagramDesignModeCheckBox.Name = "DiagramDesignModeCheckBox";
            this.DiagramDesignModeCheckBox.UseVisualStyleBackColor = true;
            // 
            // CustomToolbarForm
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tabControl1);
            this.Controls.Add(this.flowLayoutPanel1);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "CustomToolbarForm";
            this.ShowIcon = false;
            this.Load += new System.EventHandler(this.CustomToolbarForm_Load);
            this.flowLayoutPanel1.ResumeLayout(false);
            this.tabControl1.ResumeLayout(false);
            this.tabPage1.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.tabPage2.ResumeLayout(false);
            this.tabPage2.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.ListView listView1;
        private System.Windows.Forms.ColumnHeader columnHeader1;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel1;
        private System.Windows.Forms.Button RegisterButton;
        private System.Windows.Forms.Button closeButton;
        private System.Windows.Forms.TabControl tabControl1;
        private System.Windows.Forms.TabPage tabPage1;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Button AddButton;
        private System.Windows.Forms.ComboBox CustomContextComboBox;
        private System.Windows.Forms.ComboBox CustomGroupComboBox;
        private System.Windows.Forms.TextBox ShapeNameTextBox;
        private System.Windows.Forms.TabPage tabPage2;
        private System.Windows.Forms.CheckBox DiagramDesignModeCheckBox;
        private System.Windows.Forms.CheckBox V1ModeCheckBox;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.ComboBox ShapeKeyPropertyComboBox;
        private System.Windows.Forms.Label label3;
    }
}
