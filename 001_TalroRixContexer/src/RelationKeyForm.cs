/*
 * A fixed-size dialog that edits the key correspondences of one Context.Relation in three rows,
 * each with a home property combo, an away combo taking either an away property or typed
 * expression text, and a condition flag combo. The constructor groups the designer's combos into
 * per-row lists and fills them from the relation. Register rebuilds the relation's
 * KeyCorrespondences from the rows, and Auto selects home and away properties whose Ids match.
 * Escape and the help button leave the relation untouched.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace TalroRix.Contexer
{
	/// <summary>
    /// 連携キーを設定するフォームです。
    /// </summary>
    public class RelationKeyForm : Form
    {
		/// <summary>
        /// 使用しているリソースをすべてクリーンアップします。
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

        #region Windows フォーム デザイナで生成されたコード

        /// <summary>
        /// デザイナ サポートに必要なメソッドです。このメソッドの内容を
        /// コード エディタで変更しないでください。
        /// </summary>
		private void InitializeComponent(){
			this.OuterRelationGroupBox = new System.Windows.Forms.GroupBox();
			this.OuterKey31ComboBox = new System.Windows.Forms.ComboBox();
			this.OuterKey32ComboBox = new System.Windows.Forms.ComboBox();
			this.OuterKey33ComboBox = new System.Windows.Forms.ComboBox();
			this.OuterKey21ComboBox = new System.Windows.Forms.ComboBox();
			this.OuterKey22ComboBox = new System.Windows.Forms.ComboBox();
			this.OuterKey23ComboBox = new System.Windows.Forms.ComboBox();
			this.BaseRelationGroupBox = new System.Windows.Forms.GroupBox();
			this.BaseKey31ComboBox = new System.Windows.Forms.ComboBox();
			this.BaseKey11ComboBox = new System.Windows.Forms.ComboBox();
			this.BaseKey21ComboBox = new System.Windows.Forms.ComboBox();
			this.RegisterButton = new System.Windows.Forms.Button();
			this.flowLayoutPanel = new System.Windows.Forms.FlowLayoutPanel();
			this.AutoButton = new System.Windows.Forms.Button();
			this.OuterRelationGroupBox.SuspendLayout();
			this.BaseRelationGroupBox.SuspendLayout();
			this.flowLayoutPanel.SuspendLayout();
			this.SuspendLayout();
			//
			//OuterRelationGroupBox
			//
			this.OuterRelationGroupBox.Controls.Add(this.OuterKey31ComboBox);
			this.OuterRelationGroupBox.Controls.Add(this.OuterKey32ComboBox);
			this.OuterRelationGroupBox.Controls.Add(this.OuterKey33ComboBox);
			this.OuterRelationGroupBox.Controls.Add(this.OuterKey21ComboBox);
			this.OuterRelationGroupBox.Controls.Add(this.OuterKey22ComboBox);
			this.OuterRelationGroupBox.Controls.Add(this.OuterKey23ComboBox);
			this.OuterRelationGroupBox.Location = new System.Drawing.Point(165, 35);
			this.OuterRelationGroupBox.Name = "groupBox2";
			this.OuterRelationGroupBox.Size = new System.Drawing.Size(237, 93);
			this.OuterRelationGroupBox.TabIndex = 1;
			this.OuterRelationGroupBox.TabStop = false;
			this.OuterRelationGroupBox.Text = "連携先コンテキスト";
			//
			//OuterKey31ComboBox
			//
			this.OuterKey31ComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
			this.OuterKey31ComboBox.FormattingEnabled = true;
			this.OuterKey31ComboBox.Location = new System.Drawing.Point(152, 61);
			this.OuterKey31ComboBox.Name = "Type3ComboBox";
			this.OuterKey31ComboBox.Size = new System.Drawing.Size(75, 20);
			this.OuterKey31ComboBox.TabIndex = 5;
			//
			//OuterKey32ComboBox
			//
			this.OuterKey32ComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
			this.OuterKey32ComboBox.FormattingEnabled = true;
			this.OuterKey32ComboBox.Location = new System.Drawing.Point(152, 39);
			this.OuterKey32ComboBox.Name = "Type2ComboBox";
			this.OuterKey32ComboBox.Size = new System.Drawing.Size(75, 20);
			this.OuterKey32ComboBox.TabIndex = 3;
			//
			//OuterKey33ComboBox
			//
			this.OuterKey33ComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
			this.OuterKey33ComboBox.FormattingEnabled = true;
			this.OuterKey33ComboBox.Location = new System.Drawing.Point(152, 17);
			this.OuterKey33ComboBox.Name = "Type1ComboBox";
			this.OuterKey33ComboBox.Size = new System.Drawing.Size(75, 20);
			this.OuterKey33ComboBox.TabIndex = 1;
			//
			//OuterKey21ComboBox
			//
			this.OuterKey21ComboBox.FormattingEnabled = true;
			this.OuterKey21ComboBox.Location = new System.Drawing.Point(11, 61);
			this.OuterKey21ComboBox.Name = "OuterKey3ComboBox";
			this.OuterKey21ComboBox.Size = new System.Drawing.Size(135, 20);
			this.OuterKey21ComboBox.TabIndex = 4;
			//
			//OuterKey22ComboBox
			//
			this.OuterKey22ComboBox.FormattingEnabled = true;
			this.OuterKey22ComboBox.Location = new System.Drawing.Point(11, 39);
			this.OuterKey22ComboBox.Name = "OuterKey2ComboBox";
			this.OuterKey22ComboBox.Size = new System.Drawing.Size(135, 20);
			this.OuterKey22ComboBox.TabIndex = 2;
			//
			//OuterKey23ComboBox
			//
			this.OuterKey23ComboBox.FormattingEnabled = true;
			this.OuterKey23ComboBox.Location = new System.Drawing.Point(11, 17);
			this.OuterKey23ComboBox.Name = "OuterKey1ComboBox";
			this.OuterKey23ComboBox.Size = new System.Drawing.Size(135, 20);
			this.OuterKey23ComboBox.TabIndex = 0;
			//
			//BaseRelationGroupBox
			//
			this.BaseRelationGroupBox.Controls.Add(this.BaseKey31ComboBox);
			this.BaseRelationGroupBox.Controls.Add(this.BaseKey11ComboBox);
			this.BaseRelationGroupBox.Controls.Add(this.BaseKey21ComboBox);
			this.BaseRelationGroupBox.Location = new System.Drawing.Point(3, 35);
			this.BaseRelationGroupBox.Name = "groupBox1";
			this.BaseRelationGroupBox.Size = new System.Drawing.Size(152, 93);
			this.BaseRelationGroupBox.TabIndex = 0;
			this.BaseRelationGroupBox.TabStop = false;
			this.BaseRelationGroupBox.Text = "対象コンテキスト";
			//
			//BaseKey31ComboBox
			//
			this.BaseKey31ComboBox.FormattingEnabled = true;
			this.BaseKey31ComboBox.Location = new System.Drawing.Point(8, 61);
			this.BaseKey31ComboBox.Name = "BaseKey3ComboBox";
			this.BaseKey31ComboBox.Size = new System.Drawing.Size(135, 20);
			this.BaseKey31ComboBox.TabIndex = 2;
			//
			//BaseKey11ComboBox
			//
			this.BaseKey11ComboBox.FormattingEnabled = true;
			this.BaseKey11ComboBox.Location = new System.Drawing.Point(8, 17);
			this.BaseKey11ComboBox.Name = "BaseKey1ComboBox";
			this.BaseKey11ComboBox.Size = new System.Drawing.Size(135, 20);
			this.BaseKey11ComboBox.TabIndex = 0;
			//
			//BaseKey21ComboBox
			//
			this.BaseKey21ComboBox.FormattingEnabled = true;
			this.BaseKey21ComboBox.Location = new System.Drawing.Point(8, 39);
			this.BaseKey21ComboBox.Name = "BaseKey2ComboBox";
			this.BaseKey21ComboBox.Size = new System.Drawing.Size(135, 20);
			this.BaseKey21ComboBox.TabIndex = 1;
			//
			//RegisterButton
			//
			this.RegisterButton.DialogResult = DialogResult.OK;
			this.RegisterButton.Location = new System.Drawing.Point(3, 3);
			this.RegisterButton.Name = "RegisterButton";
			this.RegisterButton.Size = new System.Drawing.Size(75, 23);
			this.RegisterButton.TabIndex = 0;
			this.RegisterButton.Text = "登録";
			this.RegisterButton.UseVisualStyleBackColor = true;
			this.RegisterButton.Click += new System.EventHandler(this.RegisterButton_Click);
			//
			//flowLayoutPanel1
			//
			this.flowLayoutPanel.Controls.Add(this.RegisterButton);
			this.flowLayoutPanel.Controls.Add(this.AutoButton);
			this.flowLayoutPanel.Dock = DockStyle.Top;
			this.flowLayoutPanel.Location = new System.Drawing.Point(0, 0);
			this.flowLayoutPanel.Name = "flowLayoutPanel1";
			this.flowLayoutPanel.Size = new System.Drawing.Size(414, 29);
			this.flowLayoutPanel.TabIndex = 2;
			//
			//AutoButton
			//
			this.AutoButton.Location = new System.Drawing.Point(84, 3);
			this.AutoButton.Name = "AutoButton";
			this.AutoButton.Size = new System.Drawing.Size(75, 23);
			this.AutoButton.TabIndex = 1;
			this.AutoButton.Text = "自動設定";
			this.AutoButton.UseVisualStyleBackColor = true;
			this.AutoButton.Click += new System.EventHandler(this.AutoButton_Click);
			//
			//RelationKeyForm
			//
			this.AcceptButton = this.RegisterButton;
			this.AutoScaleDimensions = new System.Drawing.SizeF(96f, 96f);
			this.AutoScaleMode = AutoScaleMode.Dpi;
			this.ClientSize = new System.Drawing.Size(414, 137);
			this.Controls.Add(this.flowLayoutPanel);
			this.Controls.Add(this.OuterRelationGroupBox);
			this.Controls.Add(this.BaseRelationGroupBox);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "RelationKeyForm";
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = "連携キーの設定";
			this.HelpButtonClicked += new CancelEventHandler(this.RelationKeyForm_HelpButtonClicked);
			this.OuterRelationGroupBox.ResumeLayout(false);
			this.BaseRelationGroupBox.ResumeLayout(false);
			this.flowLayoutPanel.ResumeLayout(false);
			this.ResumeLayout(false);
		}

		private IContainer components;
		private GroupBox OuterRelationGroupBox;
		private ComboBox OuterKey31ComboBox;
		private ComboBox OuterKey32ComboBox;
		private ComboBox OuterKey33ComboBox;
		private ComboBox OuterKey21ComboBox;
		private ComboBox OuterKey22ComboBox;
		private ComboBox OuterKey23ComboBox;
		private GroupBox BaseRelationGroupBox;
		private ComboBox BaseKey31ComboBox;
		private ComboBox BaseKey11ComboBox;
		private ComboBox BaseKey21ComboBox;
		private Button RegisterButton;
		private FlowLayoutPanel flowLayoutPanel;
		private Button AutoButton;

		#endregion

		/// <summary>
		/// The three lists are indexed by row from top to bottom, and every loop uses the same
		/// index into all three.
		/// </summary>
		private readonly List<System.Windows.Forms.ComboBox> homeContextCorrespondences = new List<ComboBox>();
        private readonly List<System.Windows.Forms.ComboBox> awayContextCorrespondences=new List<ComboBox>();
        private readonly List<System.Windows.Forms.ComboBox> flagList=new List<ComboBox>();
        /// <summary>
        /// Both counts are 3 and must not exceed the three combos each row list holds, or the
        /// indexing loops go out of range.
        /// </summary>
        private int assignOuterKey = 3;
        private int baseKeyCount = 3;
        private Context.Relation relation;

        public RelationKeyForm(Context.Relation relation){
            this.relation = relation;

            InitializeComponent();

            // Rows are paired by screen position, not by the digits in the field names: row 0 is
            // BaseKey11, OuterKey23 and OuterKey33 at y = 17, and row 2 is BaseKey31, OuterKey21
            // and OuterKey31 at y = 61.
            this.homeContextCorrespondences.Add(this.BaseKey11ComboBox);
            this.homeContextCorrespondences.Add(this.BaseKey21ComboBox);
            this.homeContextCorrespondences.Add(this.BaseKey31ComboBox);
            this.awayContextCorrespondences.Add(this.OuterKey23ComboBox);
            this.awayContextCorrespondences.Add(this.OuterKey22ComboBox);
            this.awayContextCorrespondences.Add(this.OuterKey21ComboBox);
            this.flagList.Add(this.OuterKey33ComboBox);
            this.flagList.Add(this.OuterKey32ComboBox);
            this.flagList.Add(this.OuterKey31ComboBox);
            // Runs only after the row lists are built, because it fills and selects through them.
            this.RelationKeyForm_Display();
       }

        private void RelationKeyForm_Display(){ 
			// With either side missing, the boxes stay empty; Register still reads
			// relation contexts.
			if(this.relation.HomeContext == null || this.relation.AwayContext == null)return;
            int i;
            // Each row starts with an empty entry so a home or away slot can be left unset; flag
            // combos get ConditionTypeList, whose order (GT first) differs from the enum values,
            // so flags are matched by label, not by index.
            for(i=0;i<this.baseKeyCount;i++){
                this.homeContextCorrespondences[i].Items.Clear();
                this.awayContextCorrespondences[i].Items.Clear();
                this.flagList[i].Items.Clear();
                this.homeContextCorrespondences[i].Items.Add("");
                this.awayContextCorrespondences[i].Items.Add("");
                this.flagList[i].Items.AddRange(DataCondition.ConditionTypeList);
            }
            foreach(Context.Property prop in this.relation.HomeContext.PropertyList){
                for(i=0;i<this.baseKeyCount;i++){
                    this.homeContextCorrespondences[i].Items.Add(prop.Id);
                }
            }
            foreach(Context.Property prop in this.relation.AwayContext.PropertyList){
                for(i=0;i<this.assignOuterKey;i++){
                    this.awayContextCorrespondences[i].Items.Add(prop.Id);
                }
            }

            // Assumes the relation holds at most three correspondences, since each row list has
            // three entries.
            for(i=0;i<this.relation.KeyCorrespondences.Count;i++){
                if(this.relation.KeyCorrespondences[i].Home != null){
                    this.homeContextCorrespondences[i].SelectedItem = this.relation.KeyCorrespondences[i].Home.Id;
                }
                if(this.relation.KeyCorrespondences[i].Away != null){
                    this.awayContextCorrespondences[i].SelectedItem = this.relation.KeyCorrespondences[i].Away.Id;
                }else if(this.relation.KeyCorrespondences[i].ValueExpr != null){
                    this.awayContextCorrespondences[i].Text = this.relation.KeyCorrespondences[i].ValueExpr;
                }
                // TRUE and FALSE have no label, so they yield an empty string that is not among
                // the flag items.
                this.flagList[i].SelectedItem = DataCondition.ConditionTypeString(this.relation.KeyCorrespondences[i].Flag);
            }
        }
        private void RegisterButton_Click(object sender, EventArgs e) {
            // Existing correspondences are discarded before the rows are read, and rows without a
            // home selection are skipped, so a blank row 1 moves row 2's pair to index 1 of the
            // rebuilt list.
            this.relation.KeyCorrespondences.Clear();
            for (int i = 0; i < this.baseKeyCount; i++) {
                if (Model.IsNullOrEmpty(this.homeContextCorrespondences[i].SelectedItem))continue;
                Context.Relation.Correspondence spair = new Context.Relation.Correspondence();
                string T;
                spair.Home = this.relation.HomeContext.GetProperty((string)this.homeContextCorrespondences[i].SelectedItem);
                T = (string)this.awayContextCorrespondences[i].SelectedItem;
                spair.Away = this.relation.AwayContext.GetProperty(T);
                // When the selected item names no away property, the text in the box is kept as
                // ValueExpr instead.
                if (spair.Away == null) {
                    spair.ValueExpr = this.awayContextCorrespondences[i].Text;
                } else {
                    spair.ValueExpr = null;
                }
                // With typed text and no flag selected, the flag keeps the default of a new
                // Correspondence.
                if (this.awayContextCorrespondences[i].SelectedItem != null || this.flagList[i].SelectedItem != null) {
                    // A selected away item with no flag chosen passes null, which
                    // ParseConditionType turns into EQ.
                    spair.Flag = DataCondition.ParseConditionType((string)this.flagList[i].SelectedItem);
                }
                this.relation.KeyCorrespondences.Add(spair);
            }
        }
        private void AutoButton_Click(object sender, EventArgs e) {

            // Pairs each home property with the first away property of the same Id, filling rows
            // from the top and stopping after three; flags are not changed and rows below the
            // matches keep earlier selections. Example: home A, B, C, D and away B, D fill row 0
            // with B and row 1 with D.
            if (this.relation.HomeContext == null || this.relation.AwayContext == null) return;
            int L = 0;
            foreach (Context.Property p1 in this.relation.HomeContext.PropertyList) {
                foreach (Context.Property p2 in this.relation.AwayContext.PropertyList) {
                    if (p1.Id != p2.Id) continue;
                    this.homeContextCorrespondences[L].SelectedItem = p1.Id;
                    this.awayContextCorrespondences[L].SelectedItem = p2.Id;
                    L++;
                    break;
                }
                if (L >= this.assignOuterKey) break;
            }
        }

        protected override bool ProcessDialogKey(Keys keyData) {
            // Escape closes without running RegisterButton_Click, so the relation stays as it was.
            if (keyData == Keys.Escape) {
                this.Close();
                return true;
            } else {
                return base.ProcessDialogKey(keyData);
            }
        }

        private void RelationKeyForm_HelpButtonClicked(object sender, CancelEventArgs e) {
            Startup.OpenManualPage("RelationKeyForm");
            // Setting Cancel marks the help request as handled, so the form's default help-button
            // handling does not follow the manual page.
            e.Cancel = true;
        }
    }
}
