/*
 * Builds a search panel for a base context from the properties the user checks. Each property has
 * its own ConditionState, holding an operator, an initial value and case handling. Selecting
 * another property saves the editors into the previous property's state before loading the new
 * one's. Register creates a new Panel context with preset buttons and adds one select relation per
 * checked property, or two for a range. It then places the panel beside a Horizon base context in
 * the frame layout, or gives it its own frame, and marks the project dirty.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using static TalroRix.Contexer.Model;

namespace TalroRix.Contexer {
	internal class SearchWizardForm : ContexerDialog {
		private Context baseContext;
		/// <summary>
		/// The property whose state the editors show, or null before any property is selected.
		/// </summary>
		private Context.Property currentProperty;
		/// <summary>
		/// Filled on each load with one entry per base property and looked up again when the user
		/// registers.
		/// </summary>
		private Dictionary<Context.Property,SearchWizardForm.ConditionState> conditionStates = new Dictionary<Context.Property,SearchWizardForm.ConditionState>();

		private System.ComponentModel.IContainer components;
		private Label descriptionLabel;
		private CheckedListBox propertyListBox;
		private Button registerButton;
		private ComboBox operatorComboBox;
		private Label initValueLabel;
		private TextBox initValueTextBox;
		private Label conditionLabel;
		private FlowLayoutPanel buttonPanel;
		private Button closeButton;
		private CheckBox ignoreCaseCheckBox;

		public SearchWizardForm(Context baseContext) : base(baseContext.Project) {
			this.baseContext = baseContext;
			this.InitializeComponent();
			this.operatorComboBox.BeginUpdate();
			ComboBox.ObjectCollection items = this.operatorComboBox.Items;
			object[] conditionTypes = FilterCondition.ConditionTypeListLong;
			items.AddRange(conditionTypes);
			this.operatorComboBox.EndUpdate();
			// Picks the default operator, which is also used for a state that has no operator
			// stored yet.
			this.operatorComboBox.SelectedItem = "等しい";
		}

		private void SearchWizardForm_Load(object sender, EventArgs e) {
			this.conditionStates.Clear();
			this.propertyListBox.Items.Clear();
			this.propertyListBox.BeginUpdate();
			foreach(Context.Property property in this.baseContext.PropertyList) {
				this.conditionStates.Add(property, new SearchWizardForm.ConditionState());
				this.propertyListBox.Items.Add(property.Id);
			}
			this.propertyListBox.EndUpdate();
			this.currentProperty = null;
		}

		private void SaveCurrentState() {
			// Nothing is stored while no property is selected yet.
			if(this.currentProperty == null) {
				return;
			}
			SearchWizardForm.ConditionState state;
			if(this.conditionStates.TryGetValue(this.currentProperty, out state)) {
				state.operatorName = (string)this.operatorComboBox.SelectedItem;
				state.initValue = this.initValueTextBox.Text;
				state.ignoreCase = this.ignoreCaseCheckBox.Checked;
			}
		}

		private void PropertyListBox_SelectedIndexChanged(object sender, EventArgs e) {
			// The editors still show the previous property at this point, so its state must be
			// saved before they are overwritten.
			this.SaveCurrentState();
			string id = (string)this.propertyListBox.SelectedItem;
			this.currentProperty = this.baseContext.GetProperty(id);
			SearchWizardForm.ConditionState state;
			if(this.conditionStates.TryGetValue(this.currentProperty, out state)) {
				string operatorName = state.operatorName;
				if(operatorName == null) {
					this.operatorComboBox.SelectedItem = "等しい";
				} else {
					this.operatorComboBox.SelectedItem = operatorName;
				}
				this.initValueTextBox.Text = state.initValue;
				this.ignoreCaseCheckBox.Checked = state.ignoreCase;
			}
		}

		private void RegisterButton_Click(object sender, EventArgs e) {
			// With no checked property, the DialogResult reset keeps the OK button from closing
			// the wizard.
			if(this.propertyListBox.CheckedItems.Count == 0) {
				Startup.ShowWarning((LocalizedMessage)"対象とする項目を選択してください。", this);
				base.DialogResult = DialogResult.None;
				return;
			}
			// The project makes the suffixed base id unique, so running the wizard twice gives
			// distinct contexts.
			string contextId = this.project.MakeUniqueContextId(baseContext.Id + "_検索");
			Context searchContext = this.project.AddContext(contextId, Context.UseType.Panel);
			searchContext.StoreState.ViewMode = ContextLayout.ViewMode2.Focus;
			if(!this.baseContext.Frame.IsVirtual) {
				// A virtual frame of the base context is not shared, and the new context gets a
				// frame only later in this method.
				searchContext.Frame = this.baseContext.Frame;
			}
			searchContext.IsParameterContext = true;
			searchContext.Remark = "[自動生成]検索ウィザード";
			searchContext.MakeContextClass();
			this.SetupPresetButtons(searchContext);
			// Stores the edits still shown in the editors. A property that was checked but never
			// selected keeps a fresh state: null operator, null value and ignoreCase false.
			this.SaveCurrentState();
			foreach(object item in this.propertyListBox.CheckedItems) {
				string id = (string)item;
				Context.Property property = this.baseContext.GetProperty(id);
				SearchWizardForm.ConditionState state = this.conditionStates[property];
				ConditionOper oper = FilterCondition.ParseConditionOper(state.operatorName);
				// A range becomes a lower bound using GE and an upper bound using LE, each with
				// its own search property and relation.
				if(oper == ConditionOper.Range || oper == ConditionOper.RangeET) {
					this.AddSearchCondition(searchContext, property, ConditionOper.GE, state, "開始", "[自動生成]検索ウィザード");
					this.AddSearchCondition(searchContext, property, ConditionOper.LE, state, "終了", "[自動生成]検索ウィザード");
				} else {
					this.AddSearchCondition(searchContext, property, oper, state, null, "[自動生成]検索ウィザード");
				}
			}
			if(this.baseContext.ContextType == Context.UseType.Horizon) {
				Frame frame = this.baseContext.Frame;
				LayoutTree tree = frame.Layout;
				int leafCount = tree.CountLeaves();
				// Two leaves split the first node as Primary, three or more split as Primary, and
				// zero or one split with kind None.
				if(leafCount == 2) {
					tree.SplitFirst(LayoutTree.NodeKind.Primary);
				} else if(leafCount > 1) {
					tree.Split(LayoutTree.NodeKind.Primary);
				} else {
					tree.Split(LayoutTree.NodeKind.None);
				}
				// If the split leaves two leaves, the two contexts trade column counts: the base
				// takes the frame's context count and the panel takes the base's previous count.
				// Otherwise the panel takes the frame's context count.
				if(tree.CountLeaves() == 2) {
					int columnCount = this.baseContext.StoreState.ColumnCount;
					this.baseContext.StoreState.ColumnCount = frame.ContextCount;
					searchContext.StoreState.ColumnCount = columnCount;
				} else {
					searchContext.StoreState.ColumnCount = frame.ContextCount;
				}
			} else {
				searchContext.EnsureFrame();
			}
			this.project.MarkDirty();
		}

		private void SetupPresetButtons(Context context) {
			ContextLayout layout = context.StoreState;
			// Only the search and clear commands are changed; the other two outputs are discarded.
			layout.FindPresetCommands(out UserCommand searchCommand, out var _, out UserCommand clearCommand, out var _);
			Project ownerProject = this.baseContext.Project;
			// The widths go through the project's Scale, so the 100 and 50 base widths follow the
			// display scaling.
			int searchWidth = ownerProject.Scale(100);
			int clearWidth = ownerProject.Scale(50);
			searchCommand.ButtonText = "検索";
			searchCommand.ButtonWidth = searchWidth;
			searchCommand.IsEditable = true;
			// Turns on the Register and New presets and turns off Delete and Cancel.
			layout.SetPresetChecked(UserCommand.PresetButtonType.Register, true);
			layout.SetPresetChecked(UserCommand.PresetButtonType.Delete, false);
			clearCommand.ButtonText = "解除";
			clearCommand.ButtonWidth = clearWidth;
			clearCommand.IsEditable = false;
			layout.SetPresetChecked(UserCommand.PresetButtonType.New, true);
			layout.SetPresetChecked(UserCommand.PresetButtonType.Cancel, false);
		}

		private Context.Relation AddSearchCondition(Context searchContext, Context.Property property, ConditionOper oper, SearchWizardForm.ConditionState state, string suffixText, string remark) {
			// With suffix text the id becomes the property id, an underscore and the text. Without
			// it the id is the property id alone.
			string suffix = (suffixText == null) ? "" : ("_" + suffixText);
			Context.Property searchProperty = searchContext.AddProperty(property.Id + suffix, property.DataType);
			searchProperty.SetDefaultStyle();
			// An empty initial value leaves ConditionText at whatever AddProperty and
			// SetDefaultStyle set.
			if(!string.IsNullOrEmpty(state.initValue)) {
				searchProperty.ConditionText = state.initValue;
			}
			// Passes the suffix, not the raw text, so a range's two relations get different names
			// before being made unique.
			string relationName = this.baseContext.Project.MakeUniqueRelationName2(property.Id + "で検索する" + suffix);
			Context.SelectRelation relation = new Context.SelectRelation(this.baseContext, searchContext, relationName);
			// These flags switch the relation to selecting every row when the panel has no
			// selection and to skipping null values.
			relation.SelectAllOnNoSelection = true;
			relation.SelectForSelection = true;
			relation.IgnoreNullValue = true;
			relation.Remark = remark;
			if(oper != ConditionOper.EQ) {
				// A range part keeps its given text as the label. Otherwise the operator's own
				// text is used, except that DateTime GE and LE get their own words.
				if(suffixText == null) {
					suffixText = FilterCondition.GetConditionOperString(oper);
					if(property.DataType == DataTypes.DateTime) {
						if(oper == ConditionOper.GE) {
							suffixText = "から";
						} else if(oper == ConditionOper.LE) {
							suffixText = "まで";
						}
					}
				}
				searchProperty.DisplayName = property.Id + " (" + suffixText + ")";
			}
			// The layout item's caption is set even for EQ, where DisplayName was not changed
			// here.
			searchContext.StoreState.FindValueItemInCurrent(searchProperty).Caption = searchProperty.DisplayName;
			// Pairs the base property with the new search property, carrying over the operator and
			// the stored case setting.
			Context.Relation.Correspondence correspondence = relation.AddKeyPair(property, searchProperty);
			correspondence.Operator = oper;
			correspondence.IgnoreCase = state.ignoreCase;
			this.baseContext.Project.AddContextRelation(relation);
			return relation;
		}

		protected override bool ProcessDialogKey(Keys keyData) {
			if(keyData == Keys.Escape) {
				base.Close();
				return true;
			}
			return base.ProcessDialogKey(keyData);
		}

		private void SearchWizardForm_HelpButtonClicked(object sender, CancelEventArgs e) {
			Startup.OpenManualPage("WzSearchForm");
			e.Cancel = true;
		}

		protected override void Dispose(bool disposing) {
			if(disposing && this.components != null) {
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent() {
			this.ignoreCaseCheckBox = new System.Windows.Forms.CheckBox();
			this.conditionLabel = new System.Windows.Forms.Label();
			this.initValueLabel = new System.Windows.Forms.Label();
			this.initValueTextBox = new System.Windows.Forms.TextBox();
			this.operatorComboBox = new System.Windows.Forms.ComboBox();
			this.descriptionLabel = new System.Windows.Forms.Label();
			this.propertyListBox = new System.Windows.Forms.CheckedListBox();
			this.registerButton = new System.Windows.Forms.Button();
			this.buttonPanel = new System.Windows.Forms.FlowLayoutPanel();
			this.closeButton = new System.Windows.Forms.Button();
			this.buttonPanel.SuspendLayout();
			base.SuspendLayout();
			this.ignoreCaseCheckBox.Anchor = (AnchorStyles.Bottom | AnchorStyles.Left);
			this.ignoreCaseCheckBox.AutoSize = true;
			this.ignoreCaseCheckBox.Checked = true;
			this.ignoreCaseCheckBox.CheckState = CheckState.Checked;
			this.ignoreCaseCheckBox.Location = new Point(269, 223);
			this.ignoreCaseCheckBox.Margin = new Padding(4);
			this.ignoreCaseCheckBox.Name = "IgnoreCaseCheckBox";
			this.ignoreCaseCheckBox.Size = new Size(151, 27);
			this.ignoreCaseCheckBox.TabIndex = 6;
			this.ignoreCaseCheckBox.Text = "大小区別しない";
			this.ignoreCaseCheckBox.UseVisualStyleBackColor = true;
			this.conditionLabel.AutoSize = true;
			this.conditionLabel.Location = new Point(265, 58);
			this.conditionLabel.Margin = new Padding(0, 0, 0, 4);
			this.conditionLabel.Name = "label3";
			this.conditionLabel.Size = new Size(46, 23);
			this.conditionLabel.TabIndex = 2;
			this.conditionLabel.Text = "条件";
			this.initValueLabel.AutoSize = true;
			this.initValueLabel.Location = new Point(265, 134);
			this.initValueLabel.Margin = new Padding(0, 0, 0, 4);
			this.initValueLabel.Name = "label2";
			this.initValueLabel.Size = new Size(64, 23);
			this.initValueLabel.TabIndex = 4;
			this.initValueLabel.Text = "初期値";
			this.initValueTextBox.Location = new Point(269, 166);
			this.initValueTextBox.Margin = new Padding(4);
			this.initValueTextBox.Name = "InitValueTextBox";
			this.initValueTextBox.Size = new Size(168, 30);
			this.initValueTextBox.TabIndex = 5;
			this.operatorComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
			this.operatorComboBox.FormattingEnabled = true;
			this.operatorComboBox.Location = new Point(269, 90);
			this.operatorComboBox.Margin = new Padding(4);
			this.operatorComboBox.Name = "OperComboBox";
			this.operatorComboBox.Size = new Size(168, 31);
			this.operatorComboBox.TabIndex = 3;
			this.descriptionLabel.AutoSize = true;
			this.descriptionLabel.Location = new Point(19, 22);
			this.descriptionLabel.Margin = new Padding(0, 0, 0, 4);
			this.descriptionLabel.Name = "label1";
			this.descriptionLabel.Size = new Size(308, 23);
			this.descriptionLabel.TabIndex = 0;
			this.descriptionLabel.Text = "検索対象となる項目をチェックしてください。";
			this.propertyListBox.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left);
			this.propertyListBox.CheckOnClick = true;
			this.propertyListBox.FormattingEnabled = true;
			this.propertyListBox.IntegralHeight = false;
			this.propertyListBox.Location = new Point(22, 61);
			this.propertyListBox.Margin = new Padding(4);
			this.propertyListBox.Name = "PropertyListBox";
			this.propertyListBox.Size = new Size(229, 261);
			this.propertyListBox.TabIndex = 1;
			this.propertyListBox.SelectedIndexChanged += new EventHandler(this.PropertyListBox_SelectedIndexChanged);
			this.registerButton.Anchor = (AnchorStyles.Bottom | AnchorStyles.Right);
			this.registerButton.DialogResult = DialogResult.OK;
			this.registerButton.Location = new Point(332, 8);
			this.registerButton.Margin = new Padding(4);
			this.registerButton.Name = "RegisterButton";
			this.registerButton.Size = new Size(112, 34);
			this.registerButton.TabIndex = 6;
			this.registerButton.Text = "完了";
			this.registerButton.UseVisualStyleBackColor = true;
			this.registerButton.Click += new EventHandler(this.RegisterButton_Click);
			this.buttonPanel.Controls.Add(this.registerButton);
			this.buttonPanel.Controls.Add(this.closeButton);
			this.buttonPanel.Dock = DockStyle.Bottom;
			this.buttonPanel.FlowDirection = FlowDirection.RightToLeft;
			this.buttonPanel.Location = new Point(0, 341);
			this.buttonPanel.Margin = new Padding(4);
			this.buttonPanel.Name = "flowLayoutPanel1";
			this.buttonPanel.Padding = new Padding(4);
			this.buttonPanel.Size = new Size(456, 51);
			this.buttonPanel.TabIndex = 1;
			this.closeButton.DialogResult = DialogResult.Cancel;
			this.closeButton.Location = new Point(212, 8);
			this.closeButton.Margin = new Padding(4);
			this.closeButton.Name = "CloseButton";
			this.closeButton.Size = new Size(112, 34);
			this.closeButton.TabIndex = 13;
			this.closeButton.Text = "閉じる";
			this.closeButton.UseVisualStyleBackColor = true;
			base.AutoScaleDimensions = new SizeF(144f, 144f);
			base.AutoScaleMode = AutoScaleMode.Dpi;
			base.ClientSize = new Size(456, 392);
			base.Controls.Add(this.ignoreCaseCheckBox);
			base.Controls.Add(this.conditionLabel);
			base.Controls.Add(this.buttonPanel);
			base.Controls.Add(this.initValueLabel);
			base.Controls.Add(this.propertyListBox);
			base.Controls.Add(this.initValueTextBox);
			base.Controls.Add(this.descriptionLabel);
			base.Controls.Add(this.operatorComboBox);
			base.Font = new Font("Meiryo UI", 9f, FontStyle.Regular, GraphicsUnit.Point, 128);
			base.FormBorderStyle = FormBorderStyle.FixedSingle;
			base.HelpButton = true;
			base.Margin = new Padding(4);
			base.MaximizeBox = false;
			base.MinimizeBox = false;
			base.Name = "WzSearchForm";
			base.ShowIcon = false;
			base.StartPosition = FormStartPosition.CenterParent;
			this.Text = "検索パネルの作成";
			base.HelpButtonClicked += new CancelEventHandler(this.SearchWizardForm_HelpButtonClicked);
			base.Load += new EventHandler(this.SearchWizardForm_Load);
			this.buttonPanel.ResumeLayout(false);
			base.ResumeLayout(false);
			base.PerformLayout();
		}

		/// <summary>
		/// Per-property editor values; the fields stay null or false until SaveCurrentState runs
		/// for that property.
		/// </summary>
		private class ConditionState {
			internal string operatorName;
			internal string initValue;
			internal bool ignoreCase;
		}
	}
}
