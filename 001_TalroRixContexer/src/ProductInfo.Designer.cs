namespace TalroRix.Contexer
{
    partial class ProductInfo
    {
        /// <summary>
        /// 必要なデザイナー変数です。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// 使用中のリソースをすべてクリーンアップします。
        /// </summary>
        /// <param name="disposing">マネージド リソースを破棄する場合は true を渡します。それ以外の場合は false を渡します。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ProductInfo));
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.AwLinkLabel = new System.Windows.Forms.LinkLabel();
            this.label6 = new System.Windows.Forms.Label();
            this.label7 = new System.Windows.Forms.Label();
            this.label8 = new System.Windows.Forms.Label();
            this.ProductNameTextBox = new System.Windows.Forms.TextBox();
            this.ODBCCheckBox = new System.Windows.Forms.CheckBox();
            this.CloudDbCheckBox = new System.Windows.Forms.CheckBox();
            this.VersionTextBox = new System.Windows.Forms.TextBox();
            this.EditionTextBox = new System.Windows.Forms.TextBox();
            this.LicenseTextBox = new System.Windows.Forms.TextBox();
            this.MachineUIDTextBox = new System.Windows.Forms.TextBox();
            this.ExpireTextBox = new System.Windows.Forms.TextBox();
            this.SiteIdTextBox = new System.Windows.Forms.TextBox();
            this.SiteNameTextBox = new System.Windows.Forms.TextBox();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.okButton = new System.Windows.Forms.Button();
            this.UpdateButton = new System.Windows.Forms.Button();
            this.BackDateButton = new System.Windows.Forms.Button();
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.tabPage1 = new System.Windows.Forms.TabPage();
            this.EulaLinkLabel = new System.Windows.Forms.LinkLabel();
            this.tabPage2 = new System.Windows.Forms.TabPage();
            this.listView1 = new System.Windows.Forms.ListView();
            this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader3 = new System.Windows.Forms.ColumnHeader();
            this.tabPage3 = new System.Windows.Forms.TabPage();
            this.groupBox1.SuspendLayout();
            this.tabControl1.SuspendLayout();
            this.tabPage1.SuspendLayout();
            this.tabPage2.SuspendLayout();
            this.tabPage3.SuspendLayout();
            this.SuspendLayout();
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // label4
            // 
            resources.ApplyResources(this.label4, "label4");
            this.label4.Name = "label4";
            // 
            // label5
            // 
            resources.ApplyResources(this.label5, "label5");
            this.label5.Name = "label5";
            // 
            // AwLinkLabel
            // 
            resources.ApplyResources(this.AwLinkLabel, "AwLinkLabel");
            this.AwLinkLabel.Name = "AwLinkLabel";
            this.AwLinkLabel.TabStop = true;
            this.AwLinkLabel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.AwLinkLabel_LinkClicked);
            // 
            // label6
            // 
            resources.ApplyResources(this.label6, "label6");
            this.label6.Name = "label6";
            // 
            // label7
            // 
            resources.ApplyResources(this.label7, "label7");
            this.label7.Name = "label7";
            // 
            // label8
            // 
            resources.ApplyResources(this.label8, "label8");
            this.label8.Name = "label8";
            // 
            // ProductNameTextBox
            // 
            this.ProductNameTextBox.BackColor = System.Drawing.SystemColors.Window;
            resources.ApplyResources(this.ProductNameTextBox, "ProductNameTextBox");
            this.ProductNameTextBox.Name = "ProductNameTextBox";
            this.ProductNameTextBox.ReadOnly = true;
            // 
            // ODBCCheckBox
            // 
            this.ODBCCheckBox.AutoCheck = false;
            resources.ApplyResources(this.ODBCCheckBox, "ODBCCheckBox");
            this.ODBCCheckBox.Name = "ODBCCheckBox";
            this.ODBCCheckBox.UseVisualStyleBackColor = true;
            // 
            // CloudDbCheckBox
            // 
            this.CloudDbCheckBox.AutoCheck = false;
            resources.ApplyResources(this.CloudDbCheckBox, "CloudDbCheckBox");
            this.CloudDbCheckBox.Name = "CloudDbCheckBox";
            this.CloudDbCheckBox.UseVisualStyleBackColor = true;
            // 
            // VersionTextBox
            // 
            this.VersionTextBox.BackColor = System.Drawing.SystemColors.Window;
            resources.ApplyResources(this.VersionTextBox, "VersionTextBox");
            this.VersionTextBox.Name = "VersionTextBox";
            this.VersionTextBox.ReadOnly = true;
            // 
            // EditionTextBox
            // 
            this.EditionTextBox.BackColor = System.Drawing.SystemColors.Window;
            resources.ApplyResources(this.EditionTextBox, "EditionTextBox");
            this.EditionTextBox.Name = "EditionTextBox";
            this.EditionTextBox.ReadOnly = true;
            // 
            // LicenseTextBox
            // 
            this.LicenseTextBox.BackColor = System.Drawing.SystemColors.Window;
            resources.ApplyResources(this.LicenseTextBox, "LicenseTextBox");
            this.LicenseTextBox.Name = "LicenseTextBox";
            this.LicenseTextBox.ReadOnly = true;
            // 
            // MachineUIDTextBox
            // 
            this.MachineUIDTextBox.BackColor = System.Drawing.SystemColors.Window;
            resources.ApplyResources(this.MachineUIDTextBox, "MachineUIDTextBox");
            this.MachineUIDTextBox.Name = "MachineUIDTextBox";
            this.MachineUIDTextBox.ReadOnly = true;
            // 
            // ExpireTextBox
            // 
            this.ExpireTextBox.BackColor = System.Drawing.SystemColors.Window;
            resources.ApplyResources(this.ExpireTextBox, "ExpireTextBox");
            this.ExpireTextBox.Name = "ExpireTextBox";
            this.ExpireTextBox.ReadOnly = true;
            // 
            // SiteIdTextBox
            // 
            this.SiteIdTextBox.BackColor = System.Drawing.SystemColors.Window;
            resources.ApplyResources(this.SiteIdTextBox, "SiteIdTextBox");
            this.SiteIdTextBox.Name = "SiteIdTextBox";
            this.SiteIdTextBox.ReadOnly = true;
            // 
            // SiteNameTextBox
            // 
            this.SiteNameTextBox.BackColor = System.Drawing.SystemColors.Window;
            resources.ApplyResources(this.SiteNameTextBox, "SiteNameTextBox");
            this.SiteNameTextBox.Name = "SiteNameTextBox";
            this.SiteNameTextBox.ReadOnly = true;
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.ODBCCheckBox);
            this.groupBox1.Controls.Add(this.CloudDbCheckBox);
            resources.ApplyResources(this.groupBox1, "groupBox1");
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.TabStop = false;
            // 
            // okButton
            // 
            resources.ApplyResources(this.okButton, "okButton");
            this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.okButton.Name = "okButton";
            this.okButton.UseVisualStyleBackColor = true;
            // 
            // UpdateButton
            // 
            resources.ApplyResources(this.UpdateButton, "UpdateButton");
            this.UpdateButton.Name = "UpdateButton";
            this.UpdateButton.UseVisualStyleBackColor = true;
            this.UpdateButton.Click += new System.EventHandler(this.UpdateButton_Click);
            // 
            // BackDateButton
            // 
            resources.ApplyResources(this.BackDateButton, "BackDateButton");
            this.BackDateButton.Name = "BackDateButton";
            this.BackDateButton.UseVisualStyleBackColor = true;
            this.BackDateButton.Click += new System.EventHandler(this.BackDateButton_Click);
            // 
            // tabControl1
            // 
            this.tabControl1.Controls.Add(this.tabPage1);
            this.tabControl1.Controls.Add(this.tabPage2);
            this.tabControl1.Controls.Add(this.tabPage3);
            resources.ApplyResources(this.tabControl1, "tabControl1");
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            // 
            // tabPage1
            // 
            this.tabPage1.Controls.Add(this.EulaLinkLabel);
            this.tabPage1.Controls.Add(this.label7);
            this.tabPage1.Controls.Add(this.label1);
            this.tabPage1.Controls.Add(this.label2);
            this.tabPage1.Controls.Add(this.AwLinkLabel);
            this.tabPage1.Controls.Add(this.label3);
            this.tabPage1.Controls.Add(this.label6);
            this.tabPage1.Controls.Add(this.label8);
            this.tabPage1.Controls.Add(this.ExpireTextBox);
            this.tabPage1.Controls.Add(this.ProductNameTextBox);
            this.tabPage1.Controls.Add(this.MachineUIDTextBox);
            this.tabPage1.Controls.Add(this.VersionTextBox);
            this.tabPage1.Controls.Add(this.LicenseTextBox);
            this.tabPage1.Controls.Add(this.EditionTextBox);
            resources.ApplyResources(this.tabPage1, "tabPage1");
            this.tabPage1.Name = "tabPage1";
            this.tabPage1.UseVisualStyleBackColor = true;
            // 
            // EulaLinkLabel
            // 
            resources.ApplyResources(this.EulaLinkLabel, "EulaLinkLabel");
            this.EulaLinkLabel.Name = "EulaLinkLabel";
            this.EulaLinkLabel.TabStop = true;
            this.EulaLinkLabel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.EulaLinkLabel_LinkClicked);
            // 
            // tabPage2
            // 
            this.tabPage2.Controls.Add(this.listView1);
            this.tabPage2.Controls.Add(this.groupBox1);
            resources.ApplyResources(this.tabPage2, "tabPage2");
            this.tabPage2.Name = "tabPage2";
            this.tabPage2.UseVisualStyleBackColor = true;
            // 
            // listView1
            // 
            resources.ApplyResources(this.listView1, "listView1");
            this.listView1.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1,
            this.columnHeader2,
            this.columnHeader3});
            this.listView1.HideSelection = false;
            this.listView1.Name = "listView1";
            this.listView1.UseCompatibleStateImageBehavior = false;
            this.listView1.View = System.Windows.Forms.View.Details;
            // 
            // columnHeader1
            // 
            resources.ApplyResources(this.columnHeader1, "columnHeader1");
            // 
            // columnHeader2
            // 
            resources.ApplyResources(this.columnHeader2, "columnHeader2");
            // 
            // columnHeader3
            // 
            resources.ApplyResources(this.columnHeader3, "columnHeader3");
            // 
            // tabPage3
            // 
            this.tabPage3.Controls.Add(this.label4);
            this.tabPage3.Controls.Add(this.SiteNameTextBox);
            this.tabPage3.Controls.Add(this.SiteIdTextBox);
            this.tabPage3.Controls.Add(this.label5);
            resources.ApplyResources(this.tabPage3, "tabPage3");
            this.tabPage3.Name = "tabPage3";
            this.tabPage3.UseVisualStyleBackColor = true;
            // 
            // ProductInfo
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.BackColor = System.Drawing.SystemColors.Window;
            this.Controls.Add(this.tabControl1);
            this.Controls.Add(this.BackDateButton);
            this.Controls.Add(this.UpdateButton);
            this.Controls.Add(this.okButton);
            this.DoubleBuffered = true;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ProductInfo";
            this.ShowIcon = false;
            this.Load += new System.EventHandler(this.ProductInfo_Load);
            this.DoubleClick += new System.EventHandler(this.ProductInfo_DoubleClick);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.tabControl1.ResumeLayout(false);
            this.tabPage1.ResumeLayout(false);
            this.tabPage1.PerformLayout();
            this.tabPage2.ResumeLayout(false);
            this.tabPage3.ResumeLayout(false);
            this.tabPage3.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.LinkLabel AwLinkLabel;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.TextBox ProductNameTextBox;
        private System.Windows.Forms.CheckBox ODBCCheckBox;
        private System.Windows.Forms.CheckBox CloudDbCheckBox;
        private System.Windows.Forms.TextBox VersionTextBox;
        private System.Windows.Forms.TextBox EditionTextBox;
        private System.Windows.Forms.TextBox LicenseTextBox;
        private System.Windows.Forms.TextBox MachineUIDTextBox;
        private System.Windows.Forms.TextBox ExpireTextBox;
        private System.Windows.Forms.TextBox SiteIdTextBox;
        private System.Windows.Forms.TextBox SiteNameTextBox;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.Button okButton;
        private System.Windows.Forms.Button UpdateButton;
        private System.Windows.Forms.Button BackDateButton;
        private System.Windows.Forms.TabControl tabControl1;
        private System.Windows.Forms.TabPage tabPage1;
        private System.Windows.Forms.TabPage tabPage2;
        private System.Windows.Forms.ListView listView1;
        private System.Windows.Forms.ColumnHeader columnHeader1;
        private System.Windows.Forms.ColumnHeader columnHeader2;
        private System.Windows.Forms.ColumnHeader columnHeader3;
        private System.Windows.Forms.TabPage tabPage3;
        private System.Windows.Forms.LinkLabel EulaLinkLabel;
    }
}
