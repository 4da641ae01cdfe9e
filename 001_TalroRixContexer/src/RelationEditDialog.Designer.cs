using System.ComponentModel;
using System.Windows.Forms;

namespace TalroRix.Contexer {

	partial class RelationEditDialog {
		private IContainer components = null;

		protected override void Dispose(bool disposing) {
			if (disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent() {
			HomeEntityGroup = new System.Windows.Forms.GroupBox();
			HomeAttributeComboBox = new System.Windows.Forms.ComboBox();
			HomeEntityTextBox = new System.Windows.Forms.TextBox();
			HomeAttributeLabel = new System.Windows.Forms.Label();
			HomeEntityLabel = new System.Windows.Forms.Label();
			AwayRelationGroup = new System.Windows.Forms.GroupBox();
			AwayAttributeComboBox = new System.Windows.Forms.ComboBox();
			AwayEntityComboBox = new System.Windows.Forms.ComboBox();
			RelationHeaderPanel = new System.Windows.Forms.FlowLayoutPanel();
			RelationIdComboBox = new System.Windows.Forms.ComboBox();
			DeleteButton = new System.Windows.Forms.Button();
			ChangeNameButton = new System.Windows.Forms.Button();
			RegisterButton = new System.Windows.Forms.Button();
			ApplyButton = new System.Windows.Forms.Button();
			ButtonPanel = new System.Windows.Forms.FlowLayoutPanel();
			CloseButton = new System.Windows.Forms.Button();
			AffectEditCheckBox = new System.Windows.Forms.CheckBox();
			RestrictDeleteCheckBox = new System.Windows.Forms.CheckBox();
			label1 = new System.Windows.Forms.Label();
			KeepChainCheckBox = new System.Windows.Forms.CheckBox();
			HomeEntityGroup.SuspendLayout();
			AwayRelationGroup.SuspendLayout();
			RelationHeaderPanel.SuspendLayout();
			ButtonPanel.SuspendLayout();
			SuspendLayout();
			// 
			// groupBox1
			// 
			HomeEntityGroup.Controls.Add(HomeAttributeComboBox);
			HomeEntityGroup.Controls.Add(HomeEntityTextBox);
			HomeEntityGroup.Location = new System.Drawing.Point(107, 52);
			HomeEntityGroup.Margin = new System.Windows.Forms.Padding(4);
			HomeEntityGroup.Name = "groupBox1";
			HomeEntityGroup.Padding = new System.Windows.Forms.Padding(4);
			HomeEntityGroup.Size = new System.Drawing.Size(258, 110);
			HomeEntityGroup.TabIndex = 3;
			HomeEntityGroup.TabStop = false;
			HomeEntityGroup.Text = "連結元";
			// 
			// HomeAttributeComboBox
			// 
			HomeAttributeComboBox.FormattingEnabled = true;
			HomeAttributeComboBox.Location = new System.Drawing.Point(10, 66);
			HomeAttributeComboBox.Margin = new System.Windows.Forms.Padding(4);
			HomeAttributeComboBox.Name = "HomeAttributeComboBox";
			HomeAttributeComboBox.Size = new System.Drawing.Size(236, 31);
			HomeAttributeComboBox.TabIndex = 1;
			HomeAttributeComboBox.SelectedIndexChanged += HomeAttributeComboBox_TextChanged;
			// 
			// HomeEntityTextBox
			// 
			HomeEntityTextBox.BackColor = System.Drawing.SystemColors.Control;
			HomeEntityTextBox.Location = new System.Drawing.Point(10, 26);
			HomeEntityTextBox.Margin = new System.Windows.Forms.Padding(4);
			HomeEntityTextBox.Name = "HomeEntityTextBox";
			HomeEntityTextBox.ReadOnly = true;
			HomeEntityTextBox.Size = new System.Drawing.Size(236, 30);
			HomeEntityTextBox.TabIndex = 0;
			// 
			// label5
			// 
			HomeAttributeLabel.AutoSize = true;
			HomeAttributeLabel.Location = new System.Drawing.Point(14, 123);
			HomeAttributeLabel.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
			HomeAttributeLabel.Name = "label5";
			HomeAttributeLabel.Size = new System.Drawing.Size(46, 23);
			HomeAttributeLabel.TabIndex = 2;
			HomeAttributeLabel.Text = "属性";
			// 
			// label3
			// 
			HomeEntityLabel.AutoSize = true;
			HomeEntityLabel.Location = new System.Drawing.Point(14, 84);
			HomeEntityLabel.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
			HomeEntityLabel.Name = "label3";
			HomeEntityLabel.Size = new System.Drawing.Size(85, 23);
			HomeEntityLabel.TabIndex = 1;
			HomeEntityLabel.Text = "エンティティ";
			// 
			// groupBox2
			// 
			AwayRelationGroup.Controls.Add(AwayAttributeComboBox);
			AwayRelationGroup.Controls.Add(AwayEntityComboBox);
			AwayRelationGroup.Location = new System.Drawing.Point(404, 52);
			AwayRelationGroup.Margin = new System.Windows.Forms.Padding(4);
			AwayRelationGroup.Name = "groupBox2";
			AwayRelationGroup.Padding = new System.Windows.Forms.Padding(4);
			AwayRelationGroup.Size = new System.Drawing.Size(264, 110);
			AwayRelationGroup.TabIndex = 4;
			AwayRelationGroup.TabStop = false;
			AwayRelationGroup.Text = "連結先";
			// 
			// AwayAttributeComboBox
			// 
			AwayAttributeComboBox.FormattingEnabled = true;
			AwayAttributeComboBox.Location = new System.Drawing.Point(9, 66);
			AwayAttributeComboBox.Margin = new System.Windows.Forms.Padding(4);
			AwayAttributeComboBox.Name = "AwayAttributeComboBox";
			AwayAttributeComboBox.Size = new System.Drawing.Size(244, 31);
			AwayAttributeComboBox.TabIndex = 1;
			AwayAttributeComboBox.SelectedIndexChanged += HomeAttributeComboBox_TextChanged;
			// 
			// AwayEntityComboBox
			// 
			AwayEntityComboBox.FormattingEnabled = true;
			AwayEntityComboBox.Location = new System.Drawing.Point(9, 26);
			AwayEntityComboBox.Margin = new System.Windows.Forms.Padding(4);
			AwayEntityComboBox.Name = "AwayEntityComboBox";
			AwayEntityComboBox.Size = new System.Drawing.Size(244, 31);
			AwayEntityComboBox.Sorted = true;
			AwayEntityComboBox.TabIndex = 0;
			AwayEntityComboBox.SelectedIndexChanged += AwayEntityComboBox_TextChanged;
			// 
			// flowLayoutPanel1
			// 
			RelationHeaderPanel.Controls.Add(RelationIdComboBox);
			RelationHeaderPanel.Controls.Add(DeleteButton);
			RelationHeaderPanel.Controls.Add(ChangeNameButton);
			RelationHeaderPanel.Dock = System.Windows.Forms.DockStyle.Top;
			RelationHeaderPanel.Location = new System.Drawing.Point(0, 0);
			RelationHeaderPanel.Margin = new System.Windows.Forms.Padding(4);
			RelationHeaderPanel.Name = "flowLayoutPanel1";
			RelationHeaderPanel.Size = new System.Drawing.Size(677, 44);
			RelationHeaderPanel.TabIndex = 0;
			// 
			// RelationIdComboBox
			// 
			RelationIdComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			RelationIdComboBox.FormattingEnabled = true;
			RelationIdComboBox.Location = new System.Drawing.Point(4, 6);
			RelationIdComboBox.Margin = new System.Windows.Forms.Padding(4, 6, 4, 6);
			RelationIdComboBox.Name = "RelationIdComboBox";
			RelationIdComboBox.Size = new System.Drawing.Size(238, 31);
			RelationIdComboBox.Sorted = true;
			RelationIdComboBox.TabIndex = 0;
			RelationIdComboBox.SelectedIndexChanged += RelationIdComboBox_TextChanged;
			// 
			// DeleteButton
			// 
			DeleteButton.Image = Properties.Resources.action_Cancel_16xLG;
			DeleteButton.Location = new System.Drawing.Point(250, 4);
			DeleteButton.Margin = new System.Windows.Forms.Padding(4);
			DeleteButton.Name = "DeleteButton";
			DeleteButton.Size = new System.Drawing.Size(82, 34);
			DeleteButton.TabIndex = 1;
			DeleteButton.Text = "削除";
			DeleteButton.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			DeleteButton.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
			DeleteButton.UseVisualStyleBackColor = true;
			DeleteButton.Click += DeleteButton_click;
			// 
			// ChangeNameButton
			// 
			ChangeNameButton.Image = Properties.Resources.Rename;
			ChangeNameButton.Location = new System.Drawing.Point(340, 4);
			ChangeNameButton.Margin = new System.Windows.Forms.Padding(4);
			ChangeNameButton.Name = "ChangeNameButton";
			ChangeNameButton.Size = new System.Drawing.Size(132, 34);
			ChangeNameButton.TabIndex = 2;
			ChangeNameButton.Text = "名前変更";
			ChangeNameButton.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			ChangeNameButton.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
			ChangeNameButton.UseVisualStyleBackColor = true;
			ChangeNameButton.Click += ChangeNameButton_click;
			// 
			// RegisterButton
			// 
			RegisterButton.Location = new System.Drawing.Point(561, 4);
			RegisterButton.Margin = new System.Windows.Forms.Padding(4);
			RegisterButton.Name = "RegisterButton";
			RegisterButton.Size = new System.Drawing.Size(112, 34);
			RegisterButton.TabIndex = 0;
			RegisterButton.Text = "登録";
			RegisterButton.UseVisualStyleBackColor = true;
			RegisterButton.Click += RegisterButton_Click;
			// 
			// ApplyButton
			// 
			ApplyButton.Location = new System.Drawing.Point(321, 4);
			ApplyButton.Margin = new System.Windows.Forms.Padding(4);
			ApplyButton.Name = "ApplyButton";
			ApplyButton.Size = new System.Drawing.Size(112, 34);
			ApplyButton.TabIndex = 1;
			ApplyButton.Text = "適用";
			ApplyButton.UseVisualStyleBackColor = true;
			ApplyButton.Click += ApplyButton_click;
			// 
			// flowLayoutPanel2
			// 
			ButtonPanel.Controls.Add(RegisterButton);
			ButtonPanel.Controls.Add(CloseButton);
			ButtonPanel.Controls.Add(ApplyButton);
			ButtonPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
			ButtonPanel.FlowDirection = System.Windows.Forms.FlowDirection.RightToLeft;
			ButtonPanel.Location = new System.Drawing.Point(0, 281);
			ButtonPanel.Margin = new System.Windows.Forms.Padding(4);
			ButtonPanel.Name = "flowLayoutPanel2";
			ButtonPanel.Size = new System.Drawing.Size(677, 45);
			ButtonPanel.TabIndex = 7;
			// 
			// CloseButton
			// 
			CloseButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			CloseButton.Location = new System.Drawing.Point(441, 4);
			CloseButton.Margin = new System.Windows.Forms.Padding(4);
			CloseButton.Name = "CloseButton";
			CloseButton.Size = new System.Drawing.Size(112, 34);
			CloseButton.TabIndex = 2;
			CloseButton.Text = "閉じる";
			CloseButton.UseVisualStyleBackColor = true;
			// 
			// AffectEditCheckBox
			// 
			AffectEditCheckBox.AutoSize = true;
			AffectEditCheckBox.Location = new System.Drawing.Point(18, 171);
			AffectEditCheckBox.Margin = new System.Windows.Forms.Padding(4);
			AffectEditCheckBox.Name = "AffectEditCheckBox";
			AffectEditCheckBox.Size = new System.Drawing.Size(496, 27);
			AffectEditCheckBox.TabIndex = 5;
			AffectEditCheckBox.Text = "連結先で、属性値が修正された時、連結元の属性値も修正する";
			AffectEditCheckBox.UseVisualStyleBackColor = true;
			AffectEditCheckBox.CheckedChanged += HomeAttributeComboBox_TextChanged;
			// 
			// RestrictDeleteCheckBox
			// 
			RestrictDeleteCheckBox.AutoSize = true;
			RestrictDeleteCheckBox.Location = new System.Drawing.Point(18, 205);
			RestrictDeleteCheckBox.Name = "RestrictDeleteCheckBox";
			RestrictDeleteCheckBox.Size = new System.Drawing.Size(580, 27);
			RestrictDeleteCheckBox.TabIndex = 6;
			RestrictDeleteCheckBox.Text = "連結先と連結元が連結する要素がある時、連結先の要素の削除を禁止する";
			RestrictDeleteCheckBox.UseVisualStyleBackColor = true;
			RestrictDeleteCheckBox.CheckedChanged += HomeAttributeComboBox_TextChanged;
			// 
			// label1
			// 
			label1.AutoSize = true;
			label1.Location = new System.Drawing.Point(372, 97);
			label1.Name = "label1";
			label1.Size = new System.Drawing.Size(28, 23);
			label1.TabIndex = 8;
			label1.Text = "➡";
			// 
			// KeepChainCheckBox
			// 
			KeepChainCheckBox.AutoSize = true;
			KeepChainCheckBox.Location = new System.Drawing.Point(18, 238);
			KeepChainCheckBox.Name = "KeepChainCheckBox";
			KeepChainCheckBox.Size = new System.Drawing.Size(486, 27);
			KeepChainCheckBox.TabIndex = 9;
			KeepChainCheckBox.Text = "連結元の要素が連結先の要素と、常に連結するように維持する";
			KeepChainCheckBox.UseVisualStyleBackColor = true;
			KeepChainCheckBox.CheckedChanged += HomeAttributeComboBox_TextChanged;
			// 
			// EntityRelationForm
			// 
			AcceptButton = RegisterButton;
			AutoScaleDimensions = new System.Drawing.SizeF(144F, 144F);
			AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			ClientSize = new System.Drawing.Size(677, 326);
			Controls.Add(KeepChainCheckBox);
			Controls.Add(label1);
			Controls.Add(RestrictDeleteCheckBox);
			Controls.Add(ButtonPanel);
			Controls.Add(RelationHeaderPanel);
			Controls.Add(HomeAttributeLabel);
			Controls.Add(AwayRelationGroup);
			Controls.Add(HomeEntityLabel);
			Controls.Add(AffectEditCheckBox);
			Controls.Add(HomeEntityGroup);
			Font = new System.Drawing.Font("Meiryo UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 128);
			FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			HelpButton = true;
			Margin = new System.Windows.Forms.Padding(4);
			MaximizeBox = false;
			MinimizeBox = false;
			Name = "EntityRelationForm";
			ShowIcon = false;
			StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			Text = "エンティティ連結キー";
			HelpButtonClicked += EntityRelationForm_HelpButtonClicked;
			FormClosing += EntityRelationForm_FormClosing;
			Load += EntityRelationForm_Load;
			Resize += EntityRelationForm_Resize;
			HomeEntityGroup.ResumeLayout(false);
			HomeEntityGroup.PerformLayout();
			AwayRelationGroup.ResumeLayout(false);
			RelationHeaderPanel.ResumeLayout(false);
			ButtonPanel.ResumeLayout(false);
			ResumeLayout(false);
			PerformLayout();
		}

		private System.Windows.Forms.GroupBox HomeEntityGroup;
		private System.Windows.Forms.ComboBox HomeAttributeComboBox;
		private System.Windows.Forms.TextBox HomeEntityTextBox;
		private System.Windows.Forms.Label HomeAttributeLabel;
		private System.Windows.Forms.Label HomeEntityLabel;
		private System.Windows.Forms.GroupBox AwayRelationGroup;
		private System.Windows.Forms.ComboBox AwayAttributeComboBox;
		private System.Windows.Forms.ComboBox AwayEntityComboBox;
		private System.Windows.Forms.FlowLayoutPanel RelationHeaderPanel;
		private System.Windows.Forms.Button RegisterButton;
		private System.Windows.Forms.Button DeleteButton;
		private System.Windows.Forms.ComboBox RelationIdComboBox;
		private System.Windows.Forms.Button ApplyButton;
		private System.Windows.Forms.FlowLayoutPanel ButtonPanel;
		private System.Windows.Forms.Button CloseButton;
		private System.Windows.Forms.CheckBox AffectEditCheckBox;
		private System.Windows.Forms.Button ChangeNameButton;
		private System.Windows.Forms.CheckBox RestrictDeleteCheckBox;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.CheckBox KeepChainCheckBox;
	}
}
