/*
 * A modal dialog that asks for a new panel's name, its placement (new sheet, below or right) and
 * its layout (table, form or both). The caller may preset PanelName before showing it and reads
 * PanelName, PanelLocation and PanelStyle after it closes with OK. Clicking OK checks that the
 * trimmed name is not empty and not already used in the project, and keeps the dialog open if
 * either check fails. Two static indexes carry the last chosen placement and layout from one
 * instance to the next, restored on Load and saved on FormClosing.
 */
namespace TalroRix.Contexer
{
    using System;
    using System.Windows.Forms;
    using System.ComponentModel;
    using Contexer.Properties;

    public class PanelNameForm : Form
    {
        public PanelNameForm(Project project)
        {
            this.project = project;
            this.InitializeComponent();
        }

        private void PanelNameForm_Load(object sender, EventArgs e)
        {
            // Shows whatever PanelName the caller set before showing the dialog; it is null if
            // none was set.
            this.nameTextBox.Text = this.panelName;
            // The static index is 0 until some dialog has closed once, which matches no case and
            // keeps the designer default of button 1.
            switch (lastLocationIndex)
            {
                case 2:
                    this.locationRadioButton2.Checked = true;
                    break;
                case 3:
                    this.locationRadioButton3.Checked = true;
                    break;
                case 1:
                    this.locationRadioButton1.Checked = true;
                    break;
            }

            switch (lastStyleIndex)
            {
                case 2:
                    this.styleRadioButton2.Checked = true;
                    break;
                case 3:
                    this.styleRadioButton3.Checked = true;
                    break;
                case 1:
                    this.styleRadioButton1.Checked = true;
                    break;
            }
        }

        /// <summary>
        /// Runs on every close, including Escape, so the last radio choices are remembered even
        /// when the dialog is cancelled.
        /// </summary>
        private void PanelNameForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (this.locationRadioButton1.Checked)
            {
                lastLocationIndex = 1;
            }
            else if (this.locationRadioButton2.Checked)
            {
                lastLocationIndex = 2;
            }
            else if (this.locationRadioButton3.Checked)
            {
                lastLocationIndex = 3;
            }
            if (this.styleRadioButton1.Checked)
            {
                lastStyleIndex = 1;
            }
            else if (this.styleRadioButton2.Checked)
            {
                lastStyleIndex = 2;
            }
            else if (this.styleRadioButton3.Checked)
            {
                lastStyleIndex = 3;
            }
        }

        private void OKButton_Click(object sender, EventArgs e)
        {
            // The final else branch makes button 3 the fallback, so some placement is always
            // chosen.
            if (this.locationRadioButton1.Checked)
            {
                this.panelLocation = FrameChoice.NEWSHEET;
            }
            else if (this.locationRadioButton2.Checked)
            {
                this.panelLocation = FrameChoice.BOTTOM;
            }
            else
            {
                this.panelLocation = FrameChoice.RIGHT;
            }
            if (this.styleRadioButton1.Checked)
            {
                this.panelStyle = ContextLayout.ViewMode2.Table;
            }
            else if (this.styleRadioButton2.Checked)
            {
                this.panelStyle = ContextLayout.ViewMode2.Form;
            }
            else
            {
                this.panelStyle = ContextLayout.ViewMode2.Both;
            }
            // The trimmed name is stored even when validation below fails, so PanelName may hold a
            // rejected value.
            this.panelName = this.nameTextBox.Text.Trim();
            // Both warnings set DialogResult to None, which overrides the OK result from
            // okButton.DialogResult and keeps the form open with the name box focused.
            if (string.IsNullOrEmpty(this.panelName))
            {
                this.nameTextBox.Select();
                Startup.ShowWarning("パネル名を指定してください。");
                DialogResult = DialogResult.None;
            }
            else if (project.GetContext(this.panelName) != null)
            {
                this.nameTextBox.Select();
                Startup.ShowWarning("同一のパネル名が存在します。");
                DialogResult = DialogResult.None;
            }
        }

        protected override bool ProcessDialogKey(Keys keyData)
        {
            // The form has no CancelButton, so Escape is mapped to Cancel here and marked as
            // handled by returning true.
            if (keyData == Keys.Escape)
            {
                DialogResult = DialogResult.Cancel;
                return true;
            }

            return base.ProcessDialogKey(keyData);
        }

        private void PanelNameForm_HelpButtonClicked(object sender, CancelEventArgs e)
        {
            Startup.OpenManualPage("PanelNameForm");
            // Cancelling the event stops the form from entering its usual help mode after the
            // manual page opens.
            e.Cancel = true;
        }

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
            this.nameTextBox = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.okButton = new System.Windows.Forms.Button();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.locationRadioButton1 = new System.Windows.Forms.RadioButton();
            this.locationRadioButton2 = new System.Windows.Forms.RadioButton();
            this.locationRadioButton3 = new System.Windows.Forms.RadioButton();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.styleRadioButton1 = new System.Windows.Forms.RadioButton();
            this.styleRadioButton2 = new System.Windows.Forms.RadioButton();
            this.styleRadioButton3 = new System.Windows.Forms.RadioButton();
            this.toolTip = new System.Windows.Forms.ToolTip(this.components);
            this.groupBox1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.SuspendLayout();

            //
            // NameTextBox
            //
            this.nameTextBox.Location = new System.Drawing.Point(79, 12);
            this.nameTextBox.Name = "NameTextBox";
            this.nameTextBox.Size = new System.Drawing.Size(172, 19);
            this.nameTextBox.TabIndex = 1;

            //
            // label1
            //
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(13, 15);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(47, 12);
            this.label1.TabIndex = 0;
            this.label1.Text = "パネル名";

            //
            // OKButton
            //
            this.okButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.okButton.DialogResult = DialogResult.OK;
            this.okButton.Location = new System.Drawing.Point(189, 103);
            this.okButton.Name = "OKButton";
            this.okButton.Size = new System.Drawing.Size(74, 26);
            this.okButton.TabIndex = 7;
            this.okButton.Text = "追加";
            this.okButton.UseVisualStyleBackColor = true;
            this.okButton.Click += new System.EventHandler(this.OKButton_Click);

            //
            // groupBox1
            //
            this.groupBox1.Controls.Add(this.locationRadioButton1);
            this.groupBox1.Controls.Add(this.locationRadioButton2);
            this.groupBox1.Controls.Add(this.locationRadioButton3);
            this.groupBox1.Location = new System.Drawing.Point(18, 37);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(117, 55);
            this.groupBox1.TabIndex = 14;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "配置方法";

            //
            // locationRadioButton1
            //
            this.locationRadioButton1.Appearance = System.Windows.Forms.Appearance.Button;
            this.locationRadioButton1.Checked = true;
            this.locationRadioButton1.Image = global::TalroRix.Contexer.Properties.Resources.NewWindow_6277;
            this.locationRadioButton1.Location = new System.Drawing.Point(6, 17);
            this.locationRadioButton1.Name = "locationRadioButton1";
            this.locationRadioButton1.Size = new System.Drawing.Size(30, 30);
            this.locationRadioButton1.TabIndex = 10;
            this.locationRadioButton1.TabStop = true;
            this.toolTip.SetToolTip(this.locationRadioButton1, "新しいシートへ追加");
            this.locationRadioButton1.UseVisualStyleBackColor = true;

            //
            // locationRadioButton2
            //
            this.locationRadioButton2.Appearance = System.Windows.Forms.Appearance.Button;
            this.locationRadioButton2.Image = global::TalroRix.Contexer.Properties.Resources.SplitScreenHorizontally_12972;
            this.locationRadioButton2.Location = new System.Drawing.Point(42, 17);
            this.locationRadioButton2.Name = "locationRadioButton2";
            this.locationRadioButton2.Size = new System.Drawing.Size(30, 30);
            this.locationRadioButton2.TabIndex = 8;
            this.toolTip.SetToolTip(this.locationRadioButton2, "シート下へ追加");
            this.locationRadioButton2.UseVisualStyleBackColor = true;

            //
            // locationRadioButton3
            //
            this.locationRadioButton3.Appearance = System.Windows.Forms.Appearance.Button;
            this.locationRadioButton3.Image = global::TalroRix.Contexer.Properties.Resources.SplitScreenVertically_12973;
            this.locationRadioButton3.Location = new System.Drawing.Point(78, 17);
            this.locationRadioButton3.Name = "locationRadioButton3";
            this.locationRadioButton3.Size = new System.Drawing.Size(30, 30);
            this.locationRadioButton3.TabIndex = 9;
            this.toolTip.SetToolTip(this.locationRadioButton3, "シート右側へ追加");
            this.locationRadioButton3.UseVisualStyleBackColor = true;

            //
            // groupBox2
            //
            this.groupBox2.Controls.Add(this.styleRadioButton1);
            this.groupBox2.Controls.Add(this.styleRadioButton2);
            this.groupBox2.Controls.Add(this.styleRadioButton3);
            this.groupBox2.Location = new System.Drawing.Point(141, 38);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(121, 54);
            this.groupBox2.TabIndex = 15;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "パネル構成";

            //
            // styleRadioButton1
            //
            this.styleRadioButton1.Appearance = System.Windows.Forms.Appearance.Button;
            this.styleRadioButton1.Checked = true;
            this.styleRadioButton1.Image = global::TalroRix.Contexer.Properties.Resources.Table_748;
            this.styleRadioButton1.Location = new System.Drawing.Point(8, 16);
            this.styleRadioButton1.Name = "styleRadioButton1";
            this.styleRadioButton1.Size = new System.Drawing.Size(30, 30);
            this.styleRadioButton1.TabIndex = 11;
            this.styleRadioButton1.TabStop = true;
            this.toolTip.SetToolTip(this.styleRadioButton1, "表形式");
            this.styleRadioButton1.UseVisualStyleBackColor = true;

            //
            // styleRadioButton2
            //
            this.styleRadioButton2.Appearance = System.Windows.Forms.Appearance.Button;
            this.styleRadioButton2.Image = global::TalroRix.Contexer.Properties.Resources.WindowsForm_817_16x;
            this.styleRadioButton2.Location = new System.Drawing.Point(44, 16);
            this.styleRadioButton2.Name = "styleRadioButton2";
            this.styleRadioButton2.Size = new System.Drawing.Size(30, 30);
            this.styleRadioButton2.TabIndex = 12;
            this.toolTip.SetToolTip(this.styleRadioButton2, "フォーム");
            this.styleRadioButton2.UseVisualStyleBackColor = true;

            //
            // styleRadioButton3
            //
            this.styleRadioButton3.Appearance = System.Windows.Forms.Appearance.Button;
            this.styleRadioButton3.Image = global::TalroRix.Contexer.Properties.Resources.IFrame_5767;
            this.styleRadioButton3.Location = new System.Drawing.Point(80, 16);
            this.styleRadioButton3.Name = "styleRadioButton3";
            this.styleRadioButton3.Size = new System.Drawing.Size(30, 30);
            this.styleRadioButton3.TabIndex = 13;
            this.toolTip.SetToolTip(this.styleRadioButton3, "両方");
            this.styleRadioButton3.UseVisualStyleBackColor = true;

            //
            // PanelNameForm
            //
            this.AcceptButton = this.okButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.ClientSize = new System.Drawing.Size(274, 136);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.okButton);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.nameTextBox);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.HelpButton = true;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "PanelNameForm";
            this.ShowIcon = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "パネル追加";
            this.HelpButtonClicked += new System.ComponentModel.CancelEventHandler(this.PanelNameForm_HelpButtonClicked);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.PanelNameForm_FormClosing);
            this.Load += new System.EventHandler(this.PanelNameForm_Load);
            this.groupBox1.ResumeLayout(false);
            this.groupBox2.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        // ////////////////////////////////////////////////////////////////////////////////
        // @ パネルの配置方法を取得または設定します。
        internal FrameChoice PanelLocation
        {
            // Only set by OKButton_Click; read it after the dialog returns OK.
            get
            {
                return this.panelLocation;
            }
            set
            {
                this.panelLocation = value;
            }
        }

        // ////////////////////////////////////////////////////////////////////////////////
        // @ パネルの名称を取得または設定します。
        public string PanelName
        {
            get
            {
                return this.panelName;
            }
            set
            {
                this.panelName = value;
            }
        }

        // ////////////////////////////////////////////////////////////////////////////////
        // @ パネルの見た目を取得または設定します。
        internal ContextLayout.ViewMode2 PanelStyle
        {
            get
            {
                return this.panelStyle;
            }
            set
            {
                this.panelStyle = value;
            }
        }

        private string panelName;
        private FrameChoice panelLocation;
        private ContextLayout.ViewMode2 panelStyle;
        private Project project;
        /// <summary>
        /// Static, so it is shared by all instances of the dialog in the process; the values 1 to 3
        /// match the radio buttons and 0 means none saved.
        /// </summary>
        private static int lastLocationIndex;
        private static int lastStyleIndex;
        private IContainer components;
        private TextBox nameTextBox;
        private Label label1;
        private Button okButton;
        private RadioButton locationRadioButton2;
        private RadioButton locationRadioButton3;
        private RadioButton locationRadioButton1;
        private RadioButton styleRadioButton3;
        private RadioButton styleRadioButton2;
        private RadioButton styleRadioButton1;
        private ToolTip toolTip;
        private GroupBox groupBox1;
        private GroupBox groupBox2;
    }
}
