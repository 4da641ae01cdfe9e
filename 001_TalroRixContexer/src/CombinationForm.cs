/*
 * A dialog for editing the key correspondences that combine a base context with a chosen axis
 * context. On load, an extended base context fixes the axis to its relation's away context and
 * takes that relation's correspondence list. Otherwise the axis starts unset and the list starts
 * empty. The condition panel shows each correspondence in reversed form. Register checks every row
 * before copying the rows back into the list, and keeps the dialog open if any check fails. The
 * axis and list are exposed through AxisContext and Correspondences.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace TalroRix.Contexer {
	public class CombinationForm : ContexerDialog {
		private Context baseContext;
		private Context axisContext;
		private List<Context.Relation.Correspondence> correspondences;
		private System.ComponentModel.IContainer components;
		private Button registerButton;
		private FlowLayoutPanel buttonPanel;
		private ConditionPanel conditionPanel;
		private Button closeButton;
		private Label axisContextLabel;
		private Label descriptionLabel;
		private CustomComboBox axisContextComboBox;

		public CombinationForm(Context baseContext) : base(baseContext.Project) {
			this.baseContext = baseContext;
			this.InitializeComponent();
		}

		private void CombinationForm_Load(object sender, EventArgs e) {
			// The field then refers to the relation's own list, so a successful save rewrites that
			// list directly. The combo box is disabled so the axis cannot change.
			if(this.baseContext.IsExtended) {
				Context.Relation relation = this.baseContext.ExtendInfo.Relation;
				this.axisContext = relation.AwayContext;
				this.correspondences = relation.KeyCorrespondences;
				this.axisContextComboBox.Enabled = false;
			} else {
				this.correspondences = new List<Context.Relation.Correspondence>();
			}
			this.conditionPanel.SetSecondaryContext(this.baseContext);
			// With no axis, which is always the case for a base context that is not extended, this
			// only clears the rows.
			this.LoadConditions();
			ContextSelectControl selectControl = new ContextSelectControl(this.baseContext.Project);
			selectControl.OnlyListed = true;
			this.axisContextComboBox.DropDownControl = selectControl;
			this.axisContextComboBox.BeginUpdate();
			this.axisContextComboBox.Items.Clear();
			foreach(Context context in this.project.ContextClassList) {
				// Candidates exclude Connect-type contexts, the base context itself, and any
				// context that is already extended.
				if(context.ContextType != Context.UseType.Connect && context != this.baseContext && !context.IsExtended) {
					this.axisContextComboBox.Items.Add(context.Id);
				}
			}
			this.axisContextComboBox.EndUpdate();
			// Setting SelectedItem raises SelectedIndexChanged, which resolves the Id back to a
			// context and calls SetContext again.
			if(this.axisContext != null) {
				this.axisContextComboBox.SelectedItem = this.axisContext.Id;
			}
		}

		internal Context AxisContext {
			get {
				return this.axisContext;
			}
		}

		internal List<Context.Relation.Correspondence> Correspondences {
			get {
				return this.correspondences;
			}
		}

		private void RegisterButton_Click(object sender, EventArgs e) {
			if(this.axisContext == null) {
				Startup.ShowWarning((LocalizedMessage)"組合せ相手のコンテキストを選択してください。", this);
				// The register button's DialogResult is OK, so resetting to None stops the form
				// from closing.
				base.DialogResult = DialogResult.None;
				return;
			}
			if(!this.SaveConditions()) {
				base.DialogResult = DialogResult.None;
			}
		}

		private void ClearConditions() {
			this.conditionPanel.ClearConditionRows();
		}

		private void LoadConditions() {
			if(this.axisContext == null) {
				this.conditionPanel.ClearConditionRows();
				return;
			}
			this.conditionPanel.SetContext(this.axisContext);
			this.ClearConditions();
			this.conditionPanel.SuspendLayout();
			CustomPanel.BeginControlUpdate(this.conditionPanel);
			for(int index = 0; index < this.correspondences.Count; index++) {
				Context.Relation.Correspondence correspondence = this.correspondences[index];
				ConditionBar row = this.conditionPanel.AddConditionRow();
				// Rows show each correspondence reversed, and SaveConditions reads them back with
				// the matching reversed apply.
				row.LoadReversedCorrespondence(correspondence);
				row.LayoutControls();
			}
			CustomPanel.EndControlUpdate(this.conditionPanel);
			this.conditionPanel.ResumeLayout();
			this.conditionPanel.LayoutConditionRows();
		}

		/// <summary>
		/// The rows are checked into a new list and the list is refilled only when all pass, so a
		/// failed check leaves it as it was; the message numbers the bad row from 1, e.g. the third
		/// row when two were already accepted.
		/// </summary>
		private bool SaveConditions() {
			List<Context.Relation.Correspondence> correspondences = new List<Context.Relation.Correspondence>();
			foreach(ConditionBar row in this.conditionPanel.GetConditionRows()) {
				Context.Relation.Correspondence correspondence = new Context.Relation.Correspondence();
				row.ApplyReversedCorrespondence(correspondence);
				if(correspondence.Away == null) {
					Startup.ShowWarning((LocalizedMessage)("条件で転記先の項目を指定してください。\n" + (correspondences.Count + 1) + "番目"), this);
					return false;
				}
				if(!correspondence.IsDefined) {
					Startup.ShowWarning((LocalizedMessage)("条件で転記元の項目または定数値を指定してください。\n" + (correspondences.Count + 1) + "番目"), this);
					return false;
				}
				correspondences.Add(correspondence);
			}
			// Clearing and refilling, rather than assigning a new list, keeps the list object that
			// the property and any extended relation share.
			this.correspondences.Clear();
			this.correspondences.AddRange(correspondences);
			return true;
		}

		private void ConditionPanel_AutoAppending(object sender, EventArgs e) {
			// Auto-appending does nothing until an axis context has been chosen.
			if(this.axisContext == null) {
				return;
			}
			ContextLinker.AppendAwayProperty(this.conditionPanel, this.baseContext, this.axisContext, false);
		}

		private void AxisContextComboBox_SelectedIndexChanged(object sender, EventArgs e) {
			// An Id that GetContext cannot resolve leaves axisContext null, so Register warns
			// instead of saving. Existing rows are not reloaded here.
			this.axisContext = this.project.GetContext((string)this.axisContextComboBox.SelectedItem);
			if(this.axisContext == null) {
				return;
			}
			this.conditionPanel.SetContext(this.axisContext);
		}

		private void CombinationForm_HelpButtonClicked(object sender, CancelEventArgs e) {
			Startup.OpenManualPage("ContextCombineForm");
			// Cancelling the event suppresses the form's default help behaviour after the manual
			// page opens.
			e.Cancel = true;
		}

		protected override bool ProcessDialogKey(Keys keyData) {
			// Escape closes the form even when a child control has focus.
			if(keyData == Keys.Escape) {
				base.Close();
				return true;
			}
			return base.ProcessDialogKey(keyData);
		}

		protected override void Dispose(bool disposing) {
			if(disposing && this.components != null) {
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent() {
			this.registerButton = new System.Windows.Forms.Button();
			this.buttonPanel = new System.Windows.Forms.FlowLayoutPanel();
			this.closeButton = new System.Windows.Forms.Button();
			this.conditionPanel = new ConditionPanel();
			this.axisContextLabel = new System.Windows.Forms.Label();
			this.descriptionLabel = new System.Windows.Forms.Label();
			this.axisContextComboBox = new CustomComboBox();
			this.buttonPanel.SuspendLayout();
			base.SuspendLayout();
			this.registerButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.registerButton.Location = new System.Drawing.Point(510, 4);
			this.registerButton.Margin = new System.Windows.Forms.Padding(4);
			this.registerButton.Name = "RegisterButton";
			this.registerButton.Size = new System.Drawing.Size(112, 34);
			this.registerButton.TabIndex = 0;
			this.registerButton.Text = "登録";
			this.registerButton.UseVisualStyleBackColor = true;
			this.registerButton.Click += new System.EventHandler(this.RegisterButton_Click);
			this.buttonPanel.Controls.Add(this.registerButton);
			this.buttonPanel.Controls.Add(this.closeButton);
			this.buttonPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.buttonPanel.FlowDirection = System.Windows.Forms.FlowDirection.RightToLeft;
			this.buttonPanel.Location = new System.Drawing.Point(0, 245);
			this.buttonPanel.Margin = new System.Windows.Forms.Padding(4);
			this.buttonPanel.Name = "flowLayoutPanel1";
			this.buttonPanel.Size = new System.Drawing.Size(626, 44);
			this.buttonPanel.TabIndex = 0;
			this.closeButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.closeButton.Location = new System.Drawing.Point(390, 4);
			this.closeButton.Margin = new System.Windows.Forms.Padding(4);
			this.closeButton.Name = "CloseButton";
			this.closeButton.Size = new System.Drawing.Size(112, 34);
			this.closeButton.TabIndex = 3;
			this.closeButton.Text = "閉じる";
			this.closeButton.UseVisualStyleBackColor = true;
			this.conditionPanel.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.conditionPanel.Location = new System.Drawing.Point(11, 101);
			this.conditionPanel.Margin = new System.Windows.Forms.Padding(2);
			this.conditionPanel.Mode = TalroRix.Contexer.ConditionPanelMode.Transcription;
			this.conditionPanel.Name = "conditionPanel1";
			this.conditionPanel.Size = new System.Drawing.Size(604, 138);
			this.conditionPanel.TabIndex = 6;
			this.conditionPanel.AutoAppending += new System.EventHandler(this.ConditionPanel_AutoAppending);
			this.axisContextLabel.AutoSize = true;
			this.axisContextLabel.Location = new System.Drawing.Point(20, 65);
			this.axisContextLabel.Margin = new System.Windows.Forms.Padding(0, 0, 0, 4);
			this.axisContextLabel.Name = "label1";
			this.axisContextLabel.Size = new System.Drawing.Size(178, 23);
			this.axisContextLabel.TabIndex = 7;
			this.axisContextLabel.Text = "組合せ相手コンテキスト";
			this.descriptionLabel.Location = new System.Drawing.Point(23, 22);
			this.descriptionLabel.Name = "label4";
			this.descriptionLabel.Size = new System.Drawing.Size(443, 26);
			this.descriptionLabel.TabIndex = 9;
			this.descriptionLabel.Text = "次の結合条件ですべての値の組合せを行として追加します。";
			this.axisContextComboBox.AllowResizeDropDown = true;
			this.axisContextComboBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.axisContextComboBox.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.Suggest;
			this.axisContextComboBox.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.ListItems;
			this.axisContextComboBox.ControlSize = new System.Drawing.Size(1, 1);
			this.axisContextComboBox.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
			this.axisContextComboBox.DropDownControl = null;
			this.axisContextComboBox.DropDownSizeMode = TalroRix.Contexer.CustomComboBox.SizeMode.UseControlSize;
			this.axisContextComboBox.DropSize = new System.Drawing.Size(121, 106);
			this.axisContextComboBox.FormattingEnabled = true;
			this.axisContextComboBox.Location = new System.Drawing.Point(202, 62);
			this.axisContextComboBox.Margin = new System.Windows.Forms.Padding(4);
			this.axisContextComboBox.Name = "AxisContextComboBox";
			this.axisContextComboBox.Size = new System.Drawing.Size(341, 31);
			this.axisContextComboBox.TabIndex = 10;
			this.axisContextComboBox.SelectedIndexChanged += new System.EventHandler(this.AxisContextComboBox_SelectedIndexChanged);
			base.AcceptButton = this.registerButton;
			base.AutoScaleDimensions = new System.Drawing.SizeF(144f, 144f);
			base.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			base.ClientSize = new System.Drawing.Size(626, 289);
			base.Controls.Add(this.axisContextComboBox);
			base.Controls.Add(this.descriptionLabel);
			base.Controls.Add(this.axisContextLabel);
			base.Controls.Add(this.conditionPanel);
			base.Controls.Add(this.buttonPanel);
			base.Font = new System.Drawing.Font("Meiryo UI", 9f);
			base.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			base.HelpButton = true;
			base.Margin = new System.Windows.Forms.Padding(4);
			base.MaximizeBox = false;
			base.MinimizeBox = false;
			base.Name = "CombinationForm";
			base.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "組合せ結合条件の設定";
			base.HelpButtonClicked += new System.ComponentModel.CancelEventHandler(this.CombinationForm_HelpButtonClicked);
			base.Load += new System.EventHandler(this.CombinationForm_Load);
			this.buttonPanel.ResumeLayout(false);
			base.ResumeLayout(false);
			base.PerformLayout();
		}
	}
}
