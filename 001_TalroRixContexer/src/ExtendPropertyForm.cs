/*
 * A modal dialog where the user picks which properties of a base context and of an axis context
 * take part in an extension. The caller is expected to call LoadSelections before showing it,
 * which fills the two selection lists from the extension's content context. On Load, showAttribute
 * builds one checked list per context and checks the entries found in those lists. Register
 * rebuilds both selection lists from the checkboxes and returns OK, which the caller then reads.
 * Cancel or Escape leaves the lists as LoadSelections set them.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using System.ComponentModel;

namespace TalroRix.Contexer
{
    internal class ExtendPropertyForm : System.Windows.Forms.Form
    {
        /// <summary>
        /// Both contexts are kept for the form's lifetime because list items hold only property
        /// Ids, and those Ids are resolved back to properties at load and at register time.
        /// </summary>
        Context baseContext;
        Context axisContext;
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel1;
        private System.Windows.Forms.Button RegisterButton;
        private System.Windows.Forms.CheckedListBox BaseCheckedListBox;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.CheckedListBox AxisCheckedListBox;
        private System.Windows.Forms.Button BaseReleaseButton;
        private System.Windows.Forms.Button BaseCheckButton;
        private System.Windows.Forms.Button AxisReleaseButton;
        private System.Windows.Forms.Button AxisCheckButton;
        private System.Windows.Forms.Button CloseButton;
        /// <summary>
        /// These two lists carry the selection both in and out: LoadSelections or the caller fills
        /// them before showing the form, and RegisterButton_Click replaces their contents.
        /// </summary>
        internal List<Context.Property> SelectedBaseProperties = new List<Context.Property>();
        internal List<Context.Property> SelectedAxisProperties = new List<Context.Property>();

        public ExtendPropertyForm(Context baseContext, Context axisContext)
        {
            this.baseContext = baseContext;
            this.axisContext = axisContext;

            InitializeComponent();
        }

        void ExtendForm_Load(object sender, System.EventArgs e)
        {
            showAttribute();
        }

        /// <summary>
        /// Properties in the content context whose Attribute is null, or whose relation is neither
        /// the base nor the axis relation, are ignored. Each match is resolved through its
        /// LinkAttribute Id into the matching source context.
        /// </summary>
        internal void LoadSelections()
        {
            // 現在の状態をリストに保存しておき、Showしたフォームのリスト内容と比較して
            // 変更があれば項目を増減させる
            SelectedBaseProperties.Clear();
            SelectedAxisProperties.Clear();
            Context.ExtendClass extendClass = baseContext.ExtendInfo;
            Context baseContentContext = extendClass.ContentContext;

            foreach (Context.Property contexer in baseContentContext.PropertyList)
            {
                Entity.Attribute att = contexer.Attribute;
                if (att != null)
                {
                    if (att.Relation == extendClass.BaseRelation)
                    {
                        // 展開元コンテキストに対して
                        SelectedBaseProperties.Add(baseContext.GetProperty(att.LinkAttribute.Id));
                    }
                    else if (att.Relation == extendClass.AxisRelation)
                    {
                        // 展開軸コンテキストに対して
                        SelectedAxisProperties.Add(axisContext.GetProperty(att.LinkAttribute.Id));
                    }
                }
            }
        }

        /// <summary>
        /// If LoadSelections was never called, both lists are empty, so every item starts
        /// unchecked.
        /// </summary>
        void showAttribute()
        {
            Context.ExtendClass extendClass = baseContext.ExtendInfo;

            List<Context.Property> basePropertyList = baseContext.PropertyList;
            BaseCheckedListBox.BeginUpdate();
            BaseCheckedListBox.Items.Clear();

            for (int i = 0; i < basePropertyList.Count; i++)
            {
                Context.Property propertyRelation = basePropertyList[i];

                // Only properties with an attribute are listed. The attribute the base relation
                // points away to is left out.
                if (propertyRelation.Attribute != null && extendClass.BaseRelation.AwayAttribute != propertyRelation.Attribute)
                {
                    // The index is read from the list before Add, because skipped properties make
                    // it differ from i. For example, with three properties where the second is
                    // skipped, the third lands at item index 1, not 2.
                    int itemIndex = BaseCheckedListBox.Items.Count;
                    // The Id string is stored as the item, and RegisterButton_Click casts it back
                    // to String to look the property up again.
                    BaseCheckedListBox.Items.Add(propertyRelation.Id);
                    BaseCheckedListBox.SetItemChecked(itemIndex, SelectedBaseProperties.Contains(propertyRelation));
                }
            }
            // リスト項目全てを画面に表示する
            BaseCheckedListBox.EndUpdate();

            // 展開軸コンテキストのリスト
            List<Context.Property> axisPropertyDict = axisContext.PropertyList;
            AxisCheckedListBox.BeginUpdate();
            AxisCheckedListBox.Items.Clear();
            for (int i = 0; i < axisPropertyDict.Count; i++)
            {
                Context.Property propertyRelation = axisPropertyDict[i];

                // Same filtering as the base list, but against the axis relation's away attribute.
                if (propertyRelation.Attribute != null && extendClass.AxisRelation.AwayAttribute != propertyRelation.Attribute)
                {
                    int itemIndex = AxisCheckedListBox.Items.Count;
                    AxisCheckedListBox.Items.Add(propertyRelation.Id);
                    AxisCheckedListBox.SetItemChecked(itemIndex, SelectedAxisProperties.Contains(propertyRelation));
                }
            }
            // リスト項目全てを画面に表示する
            AxisCheckedListBox.EndUpdate();
        }

        /// <summary>
        /// The four check and release handlers set every item in one list checked or unchecked. The
        /// selection lists change only when Register is pressed.
        /// </summary>
        private void BaseCheckButton_Click(object sender, EventArgs e)
        {
            for (int i = 0; i < BaseCheckedListBox.Items.Count; i++)
            {
                BaseCheckedListBox.SetItemChecked(i, true);
            }
        }

        private void BaseReleaseButton_Click(object sender, EventArgs e)
        {
            for (int i = 0; i < BaseCheckedListBox.Items.Count; ++i)
            {
                BaseCheckedListBox.SetItemChecked(i, false);
            }
        }

        private void AxisCheckButton_Click(object sender, EventArgs e)
        {
            for (int i = 0; i < AxisCheckedListBox.Items.Count; ++i)
            {
                AxisCheckedListBox.SetItemChecked(i, true);
            }
        }

        private void AxisReleaseButton_Click(object sender, EventArgs e)
        {
            for (int i = 0; i < AxisCheckedListBox.Items.Count; ++i)
            {
                AxisCheckedListBox.SetItemChecked(i, false);
            }
        }

        /// <summary>
        /// Both lists are cleared and refilled only from currently checked items, so an item that
        /// was unchecked is dropped from the result.
        /// </summary>
        private void RegisterButton_Click(object sender, EventArgs e)
        {
            this.SelectedBaseProperties.Clear();
            for (int i = 0; i < BaseCheckedListBox.Items.Count; ++i)
            {
                if (BaseCheckedListBox.GetItemChecked(i))
                {
                    // Contextの取得
                    this.SelectedBaseProperties.Add(baseContext.GetProperty((String)BaseCheckedListBox.Items[i]));
                }
            }

            this.SelectedAxisProperties.Clear();
            for (int i = 0; i < AxisCheckedListBox.Items.Count; ++i)
            {
                if (AxisCheckedListBox.GetItemChecked(i))
                {
                    // Contextの取得
                    this.SelectedAxisProperties.Add(axisContext.GetProperty((String)AxisCheckedListBox.Items[i]));
                }
            }
            // RegisterButton also has DialogResult OK set in the designer. Setting it here keeps
            // OK as the result after the lists are rebuilt.
            this.DialogResult = DialogResult.OK;
        }

        /// <summary>
        /// Returning true consumes Escape so the base class does no further handling. The form
        /// closes with Cancel, and the selection lists are not rebuilt.
        /// </summary>
        protected override bool ProcessDialogKey(Keys key)
        {
            if (key == Keys.Escape)
            {
                this.DialogResult = DialogResult.Cancel;
                this.Close();
                return true;
            }
            else
                return base.ProcessDialogKey(key);
        }

        void ExtendForm_HelpButtonClicked(object sender, CancelEventArgs e)
        {
            Startup.OpenManualPage("ExtendPropertyForm");
            // Cancelling the event stops the form from switching into its built-in context-help
            // mode after the manual page is opened.
            e.Cancel = true;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// AcceptButton is bound to RegisterButton, so pressing Enter registers. CloseButton's
        /// DialogResult of Cancel closes the dialog without changing the selections.
        /// </summary>
        private void InitializeComponent()
        {
            this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
            this.RegisterButton = new System.Windows.Forms.Button();
            this.CloseButton = new System.Windows.Forms.Button();
            this.BaseCheckedListBox = new System.Windows.Forms.CheckedListBox();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.BaseReleaseButton = new System.Windows.Forms.Button();
            this.BaseCheckButton = new System.Windows.Forms.Button();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.AxisReleaseButton = new System.Windows.Forms.Button();
            this.AxisCheckButton = new System.Windows.Forms.Button();
            this.AxisCheckedListBox = new System.Windows.Forms.CheckedListBox();
            this.flowLayoutPanel1.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.SuspendLayout();
            // 
            // flowLayoutPanel1
            // 
            this.flowLayoutPanel1.Controls.Add(this.RegisterButton);
            this.flowLayoutPanel1.Controls.Add(this.CloseButton);
            this.flowLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.flowLayoutPanel1.FlowDirection = System.Windows.Forms.FlowDirection.RightToLeft;
            this.flowLayoutPanel1.Location = new System.Drawing.Point(0, 274);
            this.flowLayoutPanel1.Margin = new System.Windows.Forms.Padding(4);
            this.flowLayoutPanel1.Name = "flowLayoutPanel1";
            this.flowLayoutPanel1.Size = new System.Drawing.Size(471, 44);
            this.flowLayoutPanel1.TabIndex = 2;
            // 
            // RegisterButton
            // 
            this.RegisterButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.RegisterButton.Location = new System.Drawing.Point(355, 4);
            this.RegisterButton.Margin = new System.Windows.Forms.Padding(4);
            this.RegisterButton.Name = "RegisterButton";
            this.RegisterButton.Size = new System.Drawing.Size(112, 34);
            this.RegisterButton.TabIndex = 0;
            this.RegisterButton.Text = "登録";
            this.RegisterButton.UseVisualStyleBackColor = true;
            this.RegisterButton.Click += new System.EventHandler(this.RegisterButton_Click);
            // 
            // CloseButton
            // 
            this.CloseButton.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            this.CloseButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.CloseButton.Location = new System.Drawing.Point(235, 4);
            this.CloseButton.Margin = new System.Windows.Forms.Padding(4);
            this.CloseButton.Name = "CloseButton";
            this.CloseButton.Size = new System.Drawing.Size(112, 34);
            this.CloseButton.TabIndex = 1;
            this.CloseButton.Text = "閉じる";
            this.CloseButton.UseVisualStyleBackColor = true;
            // 
            // BaseCheckedListBox
            // 
            this.BaseCheckedListBox.CheckOnClick = true;
            this.BaseCheckedListBox.FormattingEnabled = true;
            this.BaseCheckedListBox.Location = new System.Drawing.Point(9, 27);
            this.BaseCheckedListBox.Margin = new System.Windows.Forms.Padding(4);
            this.BaseCheckedListBox.Name = "BaseCheckedListBox";
            this.BaseCheckedListBox.Size = new System.Drawing.Size(202, 164);
            this.BaseCheckedListBox.TabIndex = 0;
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.BaseReleaseButton);
            this.groupBox1.Controls.Add(this.BaseCheckButton);
            this.groupBox1.Controls.Add(this.BaseCheckedListBox);
            this.groupBox1.Location = new System.Drawing.Point(4, 12);
            this.groupBox1.Margin = new System.Windows.Forms.Padding(4);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Padding = new System.Windows.Forms.Padding(4);
            this.groupBox1.Size = new System.Drawing.Size(226, 254);
            this.groupBox1.TabIndex = 0;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "展開元コンテキスト";
            // 
            // BaseReleaseButton
            // 
            this.BaseReleaseButton.AccessibleName = "チェックの解除";
            this.BaseReleaseButton.Image = global::TalroRix.Contexer.Properties.Resources.ControlIcon_16xLG;
            this.BaseReleaseButton.Location = new System.Drawing.Point(116, 210);
            this.BaseReleaseButton.Margin = new System.Windows.Forms.Padding(4);
            this.BaseReleaseButton.Name = "BaseReleaseButton";
            this.BaseReleaseButton.Size = new System.Drawing.Size(98, 30);
            this.BaseReleaseButton.TabIndex = 2;
            this.BaseReleaseButton.UseVisualStyleBackColor = true;
            this.BaseReleaseButton.Click += new System.EventHandler(this.BaseReleaseButton_Click);
            // 
            // BaseCheckButton
            // 
            this.BaseCheckButton.AccessibleName = "すべてチェック";
            this.BaseCheckButton.Image = global::TalroRix.Contexer.Properties.Resources.checkbox_16xLG;
            this.BaseCheckButton.Location = new System.Drawing.Point(9, 210);
            this.BaseCheckButton.Margin = new System.Windows.Forms.Padding(4);
            this.BaseCheckButton.Name = "BaseCheckButton";
            this.BaseCheckButton.Size = new System.Drawing.Size(98, 30);
            this.BaseCheckButton.TabIndex = 1;
            this.BaseCheckButton.UseVisualStyleBackColor = true;
            this.BaseCheckButton.Click += new System.EventHandler(this.BaseCheckButton_Click);
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.AxisReleaseButton);
            this.groupBox2.Controls.Add(this.AxisCheckButton);
            this.groupBox2.Controls.Add(this.AxisCheckedListBox);
            this.groupBox2.Location = new System.Drawing.Point(240, 12);
            this.groupBox2.Margin = new System.Windows.Forms.Padding(4);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Padding = new System.Windows.Forms.Padding(4);
            this.groupBox2.Size = new System.Drawing.Size(226, 254);
            this.groupBox2.TabIndex = 1;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "展開軸コンテキスト";
            // 
            // AxisReleaseButton
            // 
            this.AxisReleaseButton.AccessibleName = "チェックの解除";
            this.AxisReleaseButton.Image = global::TalroRix.Contexer.Properties.Resources.ControlIcon_16xLG;
            this.AxisReleaseButton.Location = new System.Drawing.Point(116, 210);
            this.AxisReleaseButton.Margin = new System.Windows.Forms.Padding(4);
            this.AxisReleaseButton.Name = "AxisReleaseButton";
            this.AxisReleaseButton.Size = new System.Drawing.Size(98, 30);
            this.AxisReleaseButton.TabIndex = 2;
            this.AxisReleaseButton.UseVisualStyleBackColor = true;
            this.AxisReleaseButton.Click += new System.EventHandler(this.AxisReleaseButton_Click);
            // 
            // AxisCheckButton
            // 
            this.AxisCheckButton.AccessibleName = "すべてチェック";
            this.AxisCheckButton.Image = global::TalroRix.Contexer.Properties.Resources.checkbox_16xLG;
            this.AxisCheckButton.Location = new System.Drawing.Point(9, 210);
            this.AxisCheckButton.Margin = new System.Windows.Forms.Padding(4);
            this.AxisCheckButton.Name = "AxisCheckButton";
            this.AxisCheckButton.Size = new System.Drawing.Size(98, 30);
            this.AxisCheckButton.TabIndex = 1;
            this.AxisCheckButton.UseVisualStyleBackColor = true;
            this.AxisCheckButton.Click += new System.EventHandler(this.AxisCheckButton_Click);
            // 
            // AxisCheckedListBox
            // 
            this.AxisCheckedListBox.CheckOnClick = true;
            this.AxisCheckedListBox.FormattingEnabled = true;
            this.AxisCheckedListBox.Location = new System.Drawing.Point(9, 27);
            this.AxisCheckedListBox.Margin = new System.Windows.Forms.Padding(4);
            this.AxisCheckedListBox.Name = "AxisCheckedListBox";
            this.AxisCheckedListBox.Size = new System.Drawing.Size(202, 164);
            this.AxisCheckedListBox.TabIndex = 0;
            // 
            // ExtendPropertyForm
            // 
            this.AcceptButton = this.RegisterButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(144F, 144F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.ClientSize = new System.Drawing.Size(471, 318);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.flowLayoutPanel1);
            this.Font = new System.Drawing.Font("Meiryo UI", 9F);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.HelpButton = true;
            this.Margin = new System.Windows.Forms.Padding(4);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ExtendPropertyForm";
            this.ShowIcon = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "展開連結項目";
            this.HelpButtonClicked += new System.ComponentModel.CancelEventHandler(this.ExtendForm_HelpButtonClicked);
            this.Load += new System.EventHandler(this.ExtendForm_Load);
            this.flowLayoutPanel1.ResumeLayout(false);
            this.groupBox1.ResumeLayout(false);
            this.groupBox2.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
