using System.ComponentModel;
using System.Windows.Forms;

namespace TalroRix.Contexer
{
    partial class AddPanelForm
    {
        /// <summary>
        /// 必要なデザイナー変数です。
        /// </summary>
        private IContainer components = null;

        /// <summary>
        /// 使用中のリソースをすべてクリーンアップします。
        /// </summary>
        /// <param name="disposing">マネージド リソースを破棄する場合は true を渡します。それ以外の場合は false を渡します。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows フォーム デザイナーで生成されたコード

        /// <summary>
        /// デザイナー サポートに必要なメソッドです。このメソッドの内容を
        /// コード エディターで変更しないでください。
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new Container();
            this.NameTextBox = new TextBox();
            this.label1 = new Label();
            this.AddButton = new Button();
            this.locationGroup = new GroupBox();
            this.LocationLabel = new Label();
            this.LocationNewSheetRadioButton = new RadioButton();
            this.LocationBottomRadioButton = new RadioButton();
            this.LocationRightRadioButton = new RadioButton();
            this.definitionGroup = new GroupBox();
            this.TypeLabel = new Label();
            this.TypeFormRadioButton = new RadioButton();
            this.TypeTableRadioButton = new RadioButton();
            this.TypeTableAndFormRadioButton = new RadioButton();
            this.locationToolTip = new ToolTip(this.components);
            this.CloseButton = new Button();
            this.locationGroup.SuspendLayout();
            this.definitionGroup.SuspendLayout();
            this.SuspendLayout();
            // 
            // NameTextBox
            // 
            this.NameTextBox.Location = new global::System.Drawing.Point(118, 18);
            this.NameTextBox.Margin = new Padding(4);
            this.NameTextBox.Name = "NameTextBox";
            this.NameTextBox.Size = new global::System.Drawing.Size(256, 30);
            this.NameTextBox.TabIndex = 1;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new global::System.Drawing.Point(20, 22);
            this.label1.Margin = new Padding(0, 0, 0, 4);
            this.label1.Name = "label1";
            this.label1.Size = new global::System.Drawing.Size(73, 23);
            this.label1.TabIndex = 0;
            this.label1.Text = "パネル名";
            // 
            // AddButton
            // 
            this.AddButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.AddButton.DialogResult = DialogResult.OK;
            this.AddButton.Location = new global::System.Drawing.Point(280, 200);
            this.AddButton.Margin = new Padding(4);
            this.AddButton.Name = "AddButton";
            this.AddButton.Size = new global::System.Drawing.Size(112, 34);
            this.AddButton.TabIndex = 7;
            this.AddButton.Text = "追加";
            this.AddButton.UseVisualStyleBackColor = true;
            this.AddButton.Click += new System.EventHandler(this.AddButton_Click);
            // 
            // locationGroup
            // 
            this.locationGroup.Controls.Add(this.LocationLabel);
            this.locationGroup.Controls.Add(this.LocationNewSheetRadioButton);
            this.locationGroup.Controls.Add(this.LocationBottomRadioButton);
            this.locationGroup.Controls.Add(this.LocationRightRadioButton);
            this.locationGroup.Location = new global::System.Drawing.Point(24, 62);
            this.locationGroup.Margin = new Padding(4);
            this.locationGroup.Name = "groupBox1";
            this.locationGroup.Padding = new Padding(4);
            this.locationGroup.Size = new global::System.Drawing.Size(179, 120);
            this.locationGroup.TabIndex = 14;
            this.locationGroup.TabStop = false;
            this.locationGroup.Text = "配置方法";
            // 
            // LocationLabel
            // 
            this.LocationLabel.AutoSize = true;
            this.LocationLabel.Location = new global::System.Drawing.Point(16, 84);
            this.LocationLabel.Name = "LocationLabel";
            this.LocationLabel.Size = new global::System.Drawing.Size(0, 23);
            this.LocationLabel.TabIndex = 11;
            // 
            // LocationNewSheetRadioButton
            // 
            this.LocationNewSheetRadioButton.AccessibleName = "新しいシートへ追加";
            this.LocationNewSheetRadioButton.Appearance = Appearance.Button;
            this.LocationNewSheetRadioButton.FlatStyle = FlatStyle.Flat;
            this.LocationNewSheetRadioButton.Image = global::TalroRix.Contexer.Properties.Resources.NewWindow;
            this.LocationNewSheetRadioButton.Location = new global::System.Drawing.Point(12, 32);
            this.LocationNewSheetRadioButton.Margin = new Padding(4);
            this.LocationNewSheetRadioButton.Name = "LocationNewSheetRadioButton";
            this.LocationNewSheetRadioButton.Size = new global::System.Drawing.Size(45, 45);
            this.LocationNewSheetRadioButton.TabIndex = 10;
            this.locationToolTip.SetToolTip(this.LocationNewSheetRadioButton, "新しいシートへ追加");
            this.LocationNewSheetRadioButton.UseVisualStyleBackColor = true;
            this.LocationNewSheetRadioButton.CheckedChanged += new System.EventHandler(this.RadioButton_CheckedChanged);
            // 
            // LocationBottomRadioButton
            // 
            this.LocationBottomRadioButton.AccessibleName = "シート下へ追加";
            this.LocationBottomRadioButton.Appearance = Appearance.Button;
            this.LocationBottomRadioButton.FlatStyle = FlatStyle.Flat;
            this.LocationBottomRadioButton.Image = global::TalroRix.Contexer.Properties.Resources.SplitScreenHorizontally;
            this.LocationBottomRadioButton.Location = new global::System.Drawing.Point(65, 32);
            this.LocationBottomRadioButton.Margin = new Padding(4);
            this.LocationBottomRadioButton.Name = "LocationBottomRadioButton";
            this.LocationBottomRadioButton.Size = new global::System.Drawing.Size(45, 45);
            this.LocationBottomRadioButton.TabIndex = 8;
            this.locationToolTip.SetToolTip(this.LocationBottomRadioButton, "シート下へ追加");
            this.LocationBottomRadioButton.UseVisualStyleBackColor = true;
            this.LocationBottomRadioButton.CheckedChanged += new System.EventHandler(this.RadioButton_CheckedChanged);
            // 
            // LocationRightRadioButton
            // 
            this.LocationRightRadioButton.AccessibleName = "シート右側へ追加";
            this.LocationRightRadioButton.Appearance = Appearance.Button;
            this.LocationRightRadioButton.FlatStyle = FlatStyle.Flat;
            this.LocationRightRadioButton.Image = global::TalroRix.Contexer.Properties.Resources.SplitScreenVertically_12973;
            this.LocationRightRadioButton.Location = new global::System.Drawing.Point(119, 32);
            this.LocationRightRadioButton.Margin = new Padding(4);
            this.LocationRightRadioButton.Name = "LocationRightRadioButton";
            this.LocationRightRadioButton.Size = new global::System.Drawing.Size(45, 45);
            this.LocationRightRadioButton.TabIndex = 9;
            this.locationToolTip.SetToolTip(this.LocationRightRadioButton, "シート右側へ追加");
            this.LocationRightRadioButton.UseVisualStyleBackColor = true;
            this.LocationRightRadioButton.CheckedChanged += new System.EventHandler(this.RadioButton_CheckedChanged);
            // 
            // definitionGroup
            // 
            this.definitionGroup.Controls.Add(this.TypeLabel);
            this.definitionGroup.Controls.Add(this.TypeTableRadioButton);
            this.definitionGroup.Controls.Add(this.TypeFormRadioButton);
            this.definitionGroup.Controls.Add(this.TypeTableAndFormRadioButton);
            this.definitionGroup.Location = new global::System.Drawing.Point(212, 62);
            this.definitionGroup.Margin = new Padding(4);
            this.definitionGroup.Name = "groupBox2";
            this.definitionGroup.Padding = new Padding(4);
            this.definitionGroup.Size = new global::System.Drawing.Size(182, 120);
            this.definitionGroup.TabIndex = 15;
            this.definitionGroup.TabStop = false;
            this.definitionGroup.Text = "パネル構成";
            // 
            // TypeLabel
            // 
            this.TypeLabel.AutoSize = true;
            this.TypeLabel.Location = new global::System.Drawing.Point(19, 84);
            this.TypeLabel.Name = "TypeLabel";
            this.TypeLabel.Size = new global::System.Drawing.Size(0, 23);
            this.TypeLabel.TabIndex = 12;
            // 
            // TypeFormRadioButton
            // 
            this.TypeFormRadioButton.Appearance = Appearance.Button;
            this.TypeFormRadioButton.FlatStyle = FlatStyle.Flat;
            this.TypeFormRadioButton.Image = global::TalroRix.Contexer.Properties.Resources.WindowsForm_817_16x;
            this.TypeFormRadioButton.Location = new global::System.Drawing.Point(68, 32);
            this.TypeFormRadioButton.Margin = new Padding(4);
            this.TypeFormRadioButton.Name = "TypeFormRadioButton";
            this.TypeFormRadioButton.Size = new global::System.Drawing.Size(45, 45);
            this.TypeFormRadioButton.TabIndex = 12;
            this.locationToolTip.SetToolTip(this.TypeFormRadioButton, "フォーム");
            this.TypeFormRadioButton.UseVisualStyleBackColor = true;
            this.TypeFormRadioButton.CheckedChanged += new System.EventHandler(this.TypeRadioButton_CheckedChanged);
            // 
            // TypeTableRadioButton
            // 
            this.TypeTableRadioButton.Appearance = Appearance.Button;
            this.TypeTableRadioButton.FlatStyle = FlatStyle.Flat;
            this.TypeTableRadioButton.Image = global::TalroRix.Contexer.Properties.Resources.Table;
            this.TypeTableRadioButton.Location = new global::System.Drawing.Point(14, 32);
            this.TypeTableRadioButton.Margin = new Padding(4);
            this.TypeTableRadioButton.Name = "TypeTableRadioButton";
            this.TypeTableRadioButton.Size = new global::System.Drawing.Size(45, 45);
            this.TypeTableRadioButton.TabIndex = 11;
            this.locationToolTip.SetToolTip(this.TypeTableRadioButton, "表形式");
            this.TypeTableRadioButton.UseVisualStyleBackColor = true;
            this.TypeTableRadioButton.CheckedChanged += new System.EventHandler(this.TypeRadioButton_CheckedChanged);
            // 
            // TypeTableAndFormRadioButton
            // 
            this.TypeTableAndFormRadioButton.Appearance = Appearance.Button;
            this.TypeTableAndFormRadioButton.FlatStyle = FlatStyle.Flat;
            this.TypeTableAndFormRadioButton.Image = global::TalroRix.Contexer.Properties.Resources.IFrame_5767;
            this.TypeTableAndFormRadioButton.Location = new global::System.Drawing.Point(121, 32);
            this.TypeTableAndFormRadioButton.Margin = new Padding(4);
            this.TypeTableAndFormRadioButton.Name = "TypeTableAndFormRadioButton";
            this.TypeTableAndFormRadioButton.Size = new global::System.Drawing.Size(45, 45);
            this.TypeTableAndFormRadioButton.TabIndex = 13;
            this.locationToolTip.SetToolTip(this.TypeTableAndFormRadioButton, "両方");
            this.TypeTableAndFormRadioButton.UseVisualStyleBackColor = true;
            this.TypeTableAndFormRadioButton.CheckedChanged += new System.EventHandler(this.TypeRadioButton_CheckedChanged);
            // 
            // CloseButton
            // 
            this.CloseButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.CloseButton.DialogResult = DialogResult.Cancel;
            this.CloseButton.Location = new global::System.Drawing.Point(159, 200);
            this.CloseButton.Margin = new Padding(4);
            this.CloseButton.Name = "CloseButton";
            this.CloseButton.Size = new global::System.Drawing.Size(112, 34);
            this.CloseButton.TabIndex = 16;
            this.CloseButton.Text = "閉じる";
            this.CloseButton.UseVisualStyleBackColor = true;
            // 
            // AddPanelForm
            // 
            this.AcceptButton = this.AddButton;
            this.AutoScaleDimensions = new global::System.Drawing.SizeF(144F, 144F);
            this.AutoScaleMode = AutoScaleMode.Dpi;
            this.ClientSize = new global::System.Drawing.Size(411, 245);
            this.Controls.Add(this.CloseButton);
            this.Controls.Add(this.definitionGroup);
            this.Controls.Add(this.locationGroup);
            this.Controls.Add(this.AddButton);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.NameTextBox);
            this.Font = new global::System.Drawing.Font("Meiryo UI", 9F, global::System.Drawing.FontStyle.Regular, global::System.Drawing.GraphicsUnit.Point, 128);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.HelpButton = true;
            this.Margin = new Padding(4);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AddPanelForm";
            this.ShowIcon = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "パネル作成";
            this.HelpButtonClicked += new System.ComponentModel.CancelEventHandler(this.AddPanelForm_HelpButtonClicked);
            this.Load += new System.EventHandler(this.optionWindow_Load);
            this.locationGroup.ResumeLayout(false);
            this.locationGroup.PerformLayout();
            this.definitionGroup.ResumeLayout(false);
            this.definitionGroup.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private global::System.Windows.Forms.TextBox NameTextBox;
        private global::System.Windows.Forms.Label label1;
        private global::System.Windows.Forms.Button AddButton;
        private global::System.Windows.Forms.GroupBox locationGroup;
        private global::System.Windows.Forms.RadioButton LocationNewSheetRadioButton;
        private global::System.Windows.Forms.RadioButton LocationBottomRadioButton;
        private global::System.Windows.Forms.RadioButton LocationRightRadioButton;
        private global::System.Windows.Forms.ToolTip locationToolTip;
        private global::System.Windows.Forms.Label LocationLabel;
        private global::System.Windows.Forms.GroupBox definitionGroup;
        private global::System.Windows.Forms.RadioButton TypeFormRadioButton;
        private global::System.Windows.Forms.RadioButton TypeTableRadioButton;
        private global::System.Windows.Forms.RadioButton TypeTableAndFormRadioButton;
        private global::System.Windows.Forms.Label TypeLabel;
        private Button CloseButton;
    }
}
