namespace TalroRix.Contexer
{
    internal partial class ConditionBar
    {
        #region Windows フォーム デザイナー生成コード

        /// <summary> 
        /// 必要なデザイナー変数です。
        /// </summary>
        private System.ComponentModel.IContainer components;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ConditionBar));
            this.FunctionButton = new System.Windows.Forms.Button();
            this.imageList1 = new System.Windows.Forms.ImageList(this.components);
            this.MaxFunctionButton = new System.Windows.Forms.Button();
            this.HomePropertyComboBox = new CustomComboBox();
            this.OperComboBox = new System.Windows.Forms.ComboBox();
            this.panel1 = new System.Windows.Forms.Panel();
            this.GaLabel = new System.Windows.Forms.Label();
            this.AwayValueTypeComboBox = new System.Windows.Forms.ComboBox();
            this.AwayPropertyComboBox = new CustomComboBox();
            this.ValueBox = new PropertyValueBox();
            this.InItemSelectButton = new System.Windows.Forms.Button();
            this.SuffixLabel = new System.Windows.Forms.Label();
            this.MaxValueBox = new PropertyValueBox();
            this.IgnoreCaseCheckBox = new System.Windows.Forms.CheckBox();
            this.RemoveBarButton = new System.Windows.Forms.Button();
            this.ConditionToolTip = new System.Windows.Forms.ToolTip(this.components);
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // FunctionButton
            // 
            this.FunctionButton.ImageIndex = 0;
            this.FunctionButton.ImageList = this.imageList1;
            this.FunctionButton.Location = new System.Drawing.Point(574, 0);
            this.FunctionButton.Margin = new System.Windows.Forms.Padding(0, 0, 3, 3);
            this.FunctionButton.Name = "FunctionButton";
            this.FunctionButton.Size = new System.Drawing.Size(31, 25);
            this.FunctionButton.TabIndex = 6;
            this.ConditionToolTip.SetToolTip(this.FunctionButton, "計算式の編集");
            this.FunctionButton.UseVisualStyleBackColor = true;
            this.FunctionButton.Click += new System.EventHandler(this.FunctionButton_Click);
            // 
            // imageList1
            // 
            this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
            this.imageList1.TransparentColor = System.Drawing.Color.Fuchsia;
            this.imageList1.Images.SetKeyName(0, "Function.bmp");
            this.imageList1.Images.SetKeyName(1, "Expanded.bmp");
            // 
            // MaxFunctionButton
            // 
            this.MaxFunctionButton.ImageIndex = 0;
            this.MaxFunctionButton.ImageList = this.imageList1;
            this.MaxFunctionButton.Location = new System.Drawing.Point(1090, 0);
            this.MaxFunctionButton.Margin = new System.Windows.Forms.Padding(0, 0, 3, 3);
            this.MaxFunctionButton.Name = "MaxFunctionButton";
            this.MaxFunctionButton.Size = new System.Drawing.Size(31, 25);
            this.MaxFunctionButton.TabIndex = 11;
            this.ConditionToolTip.SetToolTip(this.MaxFunctionButton, "最大値の計算式の編集");
            this.MaxFunctionButton.UseVisualStyleBackColor = true;
            this.MaxFunctionButton.Click += new System.EventHandler(this.MaxFunctionButton_Click);
            // 
            // HomePropertyComboBox
            // 
            this.HomePropertyComboBox.AllowResizeDropDown = true;
            this.HomePropertyComboBox.ControlSize = new System.Drawing.Size(379, 250);
            this.HomePropertyComboBox.DropDownSizeMode = CustomComboBox.SizeMode.UseDropDownSize;
            this.HomePropertyComboBox.DropSize = new System.Drawing.Size(121, 106);
            this.HomePropertyComboBox.FormattingEnabled = true;
            this.HomePropertyComboBox.Location = new System.Drawing.Point(3, 0);
            this.HomePropertyComboBox.Margin = new System.Windows.Forms.Padding(3, 0, 3, 3);
            this.HomePropertyComboBox.Name = "HomePropertyComboBox";
            this.HomePropertyComboBox.Size = new System.Drawing.Size(120, 31);
            this.HomePropertyComboBox.TabIndex = 1;
            this.ConditionToolTip.SetToolTip(this.HomePropertyComboBox, "対象となる項目");
            this.HomePropertyComboBox.SelectedIndexChanged += new System.EventHandler(this.HomePropertyComboBox_SelectedIndexChanged);
            // 
            // OperComboBox
            // 
            this.OperComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.OperComboBox.FormattingEnabled = true;
            this.OperComboBox.Location = new System.Drawing.Point(736, 0);
            this.OperComboBox.Margin = new System.Windows.Forms.Padding(3, 0, 3, 3);
            this.OperComboBox.Name = "OperComboBox";
            this.OperComboBox.Size = new System.Drawing.Size(137, 31);
            this.OperComboBox.TabIndex = 9;
            this.ConditionToolTip.SetToolTip(this.OperComboBox, "比較方法");
            this.OperComboBox.SelectedIndexChanged += new System.EventHandler(this.OperComboBox_SelectedIndexChanged);
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.HomePropertyComboBox);
            this.panel1.Controls.Add(this.GaLabel);
            this.panel1.Controls.Add(this.AwayValueTypeComboBox);
            this.panel1.Controls.Add(this.AwayPropertyComboBox);
            this.panel1.Controls.Add(this.ValueBox);
            this.panel1.Controls.Add(this.FunctionButton);
            this.panel1.Controls.Add(this.InItemSelectButton);
            this.panel1.Controls.Add(this.SuffixLabel);
            this.panel1.Controls.Add(this.OperComboBox);
            this.panel1.Controls.Add(this.MaxValueBox);
            this.panel1.Controls.Add(this.MaxFunctionButton);
            this.panel1.Controls.Add(this.IgnoreCaseCheckBox);
            this.panel1.Controls.Add(this.RemoveBarButton);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel1.Font = new System.Drawing.Font("Meiryo UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Margin = new System.Windows.Forms.Padding(0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(1641, 54);
            this.panel1.TabIndex = 0;
            // 
            // GaLabel
            // 
            this.GaLabel.AutoSize = true;
            this.GaLabel.Location = new System.Drawing.Point(129, 6);
            this.GaLabel.Margin = new System.Windows.Forms.Padding(0);
            this.GaLabel.Name = "GaLabel";
            this.GaLabel.Size = new System.Drawing.Size(25, 23);
            this.GaLabel.TabIndex = 2;
            this.GaLabel.Text = "が";
            // 
            // AwayValueTypeComboBox
            // 
            this.AwayValueTypeComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.AwayValueTypeComboBox.FormattingEnabled = true;
            this.AwayValueTypeComboBox.Items.AddRange(new object[] {
            "項目",
            "定数",
            "式"});
            this.AwayValueTypeComboBox.Location = new System.Drawing.Point(158, 0);
            this.AwayValueTypeComboBox.Margin = new System.Windows.Forms.Padding(3, 0, 3, 3);
            this.AwayValueTypeComboBox.Name = "AwayValueTypeComboBox";
            this.AwayValueTypeComboBox.Size = new System.Drawing.Size(72, 31);
            this.AwayValueTypeComboBox.TabIndex = 3;
            this.ConditionToolTip.SetToolTip(this.AwayValueTypeComboBox, "値の指定方法");
            this.AwayValueTypeComboBox.SelectedIndexChanged += new System.EventHandler(this.AwayValueTypeComboBox_SelectedIndexChanged);
            // 
            // AwayPropertyComboBox
            // 
            this.AwayPropertyComboBox.AllowResizeDropDown = true;
            this.AwayPropertyComboBox.ControlSize = new System.Drawing.Size(379, 250);
            this.AwayPropertyComboBox.DropDownSizeMode = CustomComboBox.SizeMode.UseDropDownSize;
            this.AwayPropertyComboBox.DropSize = new System.Drawing.Size(121, 106);
            this.AwayPropertyComboBox.FormattingEnabled = true;
            this.AwayPropertyComboBox.Location = new System.Drawing.Point(236, 0);
            this.AwayPropertyComboBox.Margin = new System.Windows.Forms.Padding(3, 0, 3, 3);
            this.AwayPropertyComboBox.Name = "AwayPropertyComboBox";
            this.AwayPropertyComboBox.Size = new System.Drawing.Size(121, 31);
            this.AwayPropertyComboBox.TabIndex = 4;
            this.ConditionToolTip.SetToolTip(this.AwayPropertyComboBox, "比較する項目");
            this.AwayPropertyComboBox.SelectedIndexChanged += new System.EventHandler(this.AwayPropertyComboBox_SelectedIndexChanged);
            // 
            // ValueBox
            // 
            this.ValueBox.AutoSize = true;
            this.ValueBox.Location = new System.Drawing.Point(364, 0);
            this.ValueBox.Margin = new System.Windows.Forms.Padding(4, 0, 0, 4);
            this.ValueBox.Name = "ValueBox";
            this.ValueBox.Size = new System.Drawing.Size(206, 30);
            this.ValueBox.TabIndex = 5;
            this.ConditionToolTip.SetToolTip(this.ValueBox, "定数または式");
            // 
            // InItemSelectButton
            // 
            this.InItemSelectButton.Location = new System.Drawing.Point(611, 0);
            this.InItemSelectButton.Margin = new System.Windows.Forms.Padding(3, 0, 3, 3);
            this.InItemSelectButton.Name = "InItemSelectButton";
            this.InItemSelectButton.Size = new System.Drawing.Size(61, 31);
            this.InItemSelectButton.TabIndex = 7;
            this.InItemSelectButton.Text = "候補編集";
            this.InItemSelectButton.UseVisualStyleBackColor = true;
            this.InItemSelectButton.Visible = false;
            this.InItemSelectButton.Click += new System.EventHandler(this.InItemSelectButton_Click);
            // 
            // SuffixLabel
            // 
            this.SuffixLabel.AutoSize = true;
            this.SuffixLabel.Location = new System.Drawing.Point(678, 6);
            this.SuffixLabel.Margin = new System.Windows.Forms.Padding(3, 6, 3, 0);
            this.SuffixLabel.Name = "SuffixLabel";
            this.SuffixLabel.Size = new System.Drawing.Size(59, 23);
            this.SuffixLabel.TabIndex = 8;
            this.SuffixLabel.Text = "Suffix";
            // 
            // MaxValueBox
            // 
            this.MaxValueBox.AutoSize = true;
            this.MaxValueBox.Location = new System.Drawing.Point(880, 0);
            this.MaxValueBox.Margin = new System.Windows.Forms.Padding(4, 0, 0, 4);
            this.MaxValueBox.Name = "MaxValueBox";
            this.MaxValueBox.Size = new System.Drawing.Size(206, 30);
            this.MaxValueBox.TabIndex = 10;
            this.ConditionToolTip.SetToolTip(this.MaxValueBox, "最大値");
            // 
            // IgnoreCaseCheckBox
            // 
            this.IgnoreCaseCheckBox.AutoSize = true;
            this.IgnoreCaseCheckBox.Location = new System.Drawing.Point(1127, 2);
            this.IgnoreCaseCheckBox.Name = "IgnoreCaseCheckBox";
            this.IgnoreCaseCheckBox.Size = new System.Drawing.Size(115, 27);
            this.IgnoreCaseCheckBox.TabIndex = 14;
            this.IgnoreCaseCheckBox.Text = "区別しない";
            this.ConditionToolTip.SetToolTip(this.IgnoreCaseCheckBox, "大小全半を区別せずに比較するかどうか");
            this.IgnoreCaseCheckBox.UseVisualStyleBackColor = true;
            // 
            // RemoveBarButton
            // 
            this.RemoveBarButton.ImageIndex = 1;
            this.RemoveBarButton.ImageList = this.imageList1;
            this.RemoveBarButton.Location = new System.Drawing.Point(1242, 1);
            this.RemoveBarButton.Margin = new System.Windows.Forms.Padding(3, 0, 3, 3);
            this.RemoveBarButton.Name = "RemoveBarButton";
            this.RemoveBarButton.Size = new System.Drawing.Size(31, 25);
            this.RemoveBarButton.TabIndex = 13;
            this.RemoveBarButton.UseVisualStyleBackColor = true;
            this.RemoveBarButton.Click += new System.EventHandler(this.RemoveBarButton_Click);
            // 
            // ConditionBar
            // 
            this.Controls.Add(this.panel1);
            this.Name = "ConditionBar";
            this.Size = new System.Drawing.Size(1641, 54);
            this.Load += new System.EventHandler(this.ConditionBar_Load);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion
    }
}
