/*
 * Edits one filter condition: an operator drop-down plus value inputs that are shown or hidden to
 * match the chosen operator. The Condition setter loads an operator and constraint string into the
 * controls, and the getter packs the current inputs back into fsCondition through GetValues.
 * Changing the operator or Property builds a new condition through FilterCondition.Create, but
 * only when a context is set. Range operators join min and max with "\n", while IN/NotIN keep a
 * "\n"-separated list in InItemSelectButton.Tag.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
 
namespace TalroRix.Contexer
{
	public class FilterConditionParts : System.Windows.Forms.UserControl
	{
		private Context fsContext;
		private FilterCondition fsCondition;
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel1;
		private PropertyValueBox FilterValueBox;
		private System.Windows.Forms.Button InItemSelectButton;
		private System.Windows.Forms.Button FunctionButton;
		private System.Windows.Forms.ComboBox OperComboBox;
		private PropertyValueBox FilterMaxTextBox;
		private System.Windows.Forms.Button MaxFunctionButton;
		private System.Windows.Forms.ImageList imageList1;

		public FilterConditionParts()
		{
			InitializeComponent();
			// The list must be filled first because the Operator setter selects an item by its
			// string; the resulting SelectedIndexChanged sees a null fsContext, so only visibility
			// is updated.
			OperComboBox.BeginUpdate();
			OperComboBox.Items.Clear();
			OperComboBox.Items.AddRange(FilterCondition.ConditionTypeListLong);
			OperComboBox.EndUpdate();
			this.Operator = ConditionOper.EQ;
		}
		internal void SetContext(Context ac) 
		{
			fsContext=ac;
		}
		void FilterConditionParts_Load (object sender, System.EventArgs e)
		{
		}
		void OperComboBox_SelectedIndexChanged (object sender, System.EventArgs e)
		{
			ConditionOper co=this.Operator;
			if ( fsContext != null) {
				// The target property is kept so that switching operator does not lose it.
				Context.Property prevProperty = (fsCondition != null) ? fsCondition.TargetProperty : null;
				fsCondition=FilterCondition.Create(fsContext, co, FilterCondition.Occasion.ByUser);
				fsCondition.TargetProperty = prevProperty;
			}
			OnOperChanged(co);
		}
		private void OnOperChanged(ConditionOper co) 
		{
			bool bMulti=(co == ConditionOper.Range || co == ConditionOper.RangeET);
			FilterMaxTextBox.Visible=bMulti;
			MaxFunctionButton.Visible=bMulti;
			bool bNullOp=(co == ConditionOper.Null || co == ConditionOper.NotNull);
			bool bNotNull=!bNullOp;
			bool bMultiItem=FilterCondition.IsListOperator(co);
			FilterValueBox.Visible=bNotNull && !bMultiItem;
			FunctionButton.Visible=bNotNull && !bMultiItem;
			FilterValueBox.Visible=!bNullOp && !bMultiItem;
			InItemSelectButton.Visible=bMultiItem;
		}
		private void InItemSelectButton_Click(object sender, EventArgs e)
		{
			// The dialog shows "\r\n" line breaks and "\r" is stripped on OK, so the Tag keeps
			// "\n" only: "a\nb" is shown as "a\r\nb" and stored back as "a\nb". Cancel leaves the
			// Tag as it was.
			string sConstraint= (InItemSelectButton.Tag == null) ? "" : InItemSelectButton.Tag.ToString();
			TalroRix.Contexer.InputDialog rd = new InputDialog("値を一つずつ改行して入力してください。");
			rd.InputText =sConstraint.Replace("\n","\r\n");
			rd.Multiline =true;
			if ( rd.ShowDialog(this.ParentForm) == DialogResult.OK) {
				sConstraint=rd.InputText.Replace("\r","");
				InItemSelectButton.Tag = sConstraint;
			}
		}
		public ConditionOper Operator {
			get
			{
				// Parses the selected display string, so the items must be the strings from
				// ConditionTypeListLong.
				return FilterCondition.ParseConditionOper((String)OperComboBox.SelectedItem);
			}
			set
			{
				OperComboBox.SelectedItem =FilterCondition.GetConditionOperString(value);
			}
		}
		internal void SetValues(string sConstraint) 
		{
			var co = this.Operator;
			if (co == ConditionOper.Range || co == ConditionOper.RangeET ) {
				// "10\n20" gives min 10 and max 20; without "\n" only the min box is set and the
				// max box keeps its text.
				string[] saParam=sConstraint.Split(new char[]{'\n'});
				FilterValueBox.Text= saParam[0];
				if ( saParam.Length>1 ) {
					FilterMaxTextBox.Text= saParam[1];
				}
			} else if ( co == ConditionOper.IN || co == ConditionOper.NotIN ) {
				InItemSelectButton.Tag =sConstraint;
			} else {
				FilterValueBox.Text=sConstraint;
			}
		}
		internal string GetValues() 
		{
			string sConstraint;
			var co = this.Operator;
			if (co == ConditionOper.Range || co == ConditionOper.RangeET ) {
				sConstraint=FilterValueBox.Text + "\n" + FilterMaxTextBox.Text;
			} else if (co == ConditionOper.IN || co == ConditionOper.NotIN ) {
				// The Tag is null until a list has been entered or set, so the result can be null.
				sConstraint=(string)InItemSelectButton.Tag;
			} else {
				sConstraint=FilterValueBox.Text;
			}
			return sConstraint;
		}
		[DesignerSerializationVisibilityAttribute( DesignerSerializationVisibility.Hidden )]
		public FilterCondition Condition {
			get
			{
				// Updates and returns the same condition object rather than a copy.
				fsCondition.ConstraintString = GetValues();
				return fsCondition;
			}
			set
			{
				fsCondition=value;
				fsContext=value.Context;
				// Operator is set first so SetValues routes the constraint by the new operator;
				// this may raise SelectedIndexChanged, which replaces fsCondition, so the
				// constraint is then copied onto whatever fsCondition now holds.
				this.Operator=value.Operator;
				SetValues(value.ConstraintString);
				fsCondition.ConstraintString = value.ConstraintString;    
			}
		}
		public Context.Property Property {
			set
			{
				// With a context, this always starts a fresh condition for the current operator;
				// without one the value is dropped.
				ConditionOper co = this.Operator;
				if ( fsContext != null ) {
					fsCondition=FilterCondition.Create(fsContext, co, FilterCondition.Occasion.ByUser);
					fsCondition.TargetProperty =value;
				}
			}
		}
		void FunctionButton_Click(object sender, System.EventArgs e)
		{
			// The expression editor needs a target property; without one the click does nothing.
			if (fsCondition == null) return;
			Context.Property p=fsCondition.TargetProperty;
			if ( p == null ) return;
			ExpressionForm fd=new ExpressionForm(p);
			string s=FilterValueBox.Text;
			fd.Expression=s;
			if ( fd.ShowDialog() == DialogResult.OK ) {
				FilterValueBox.Text=fd.Expression;
				FilterValueBox.Select();
			}
		}
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FilterConditionParts));
			this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
			this.FilterValueBox = new PropertyValueBox();
			this.FunctionButton = new System.Windows.Forms.Button();
			this.imageList1 = new System.Windows.Forms.ImageList(this.components);
			this.InItemSelectButton = new System.Windows.Forms.Button();
			this.OperComboBox = new System.Windows.Forms.ComboBox();
			this.FilterMaxTextBox = new PropertyValueBox();
			this.MaxFunctionButton = new System.Windows.Forms.Button();
			this.flowLayoutPanel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// flowLayoutPanel1
			// 
			this.flowLayoutPanel1.Controls.Add(this.FilterValueBox);
			this.flowLayoutPanel1.Controls.Add(this.FunctionButton);
			this.flowLayoutPanel1.Controls.Add(this.InItemSelectButton);
			this.flowLayoutPanel1.Controls.Add(this.OperComboBox);
			this.flowLayoutPanel1.Controls.Add(this.FilterMaxTextBox);
			this.flowLayoutPanel1.Controls.Add(this.MaxFunctionButton);
			this.flowLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.flowLayoutPanel1.Location = new System.Drawing.Point(0, 0);
			this.flowLayoutPanel1.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
			this.flowLayoutPanel1.Name = "flowLayoutPanel1";
			this.flowLayoutPanel1.Size = new System.Drawing.Size(712, 51);
			this.flowLayoutPanel1.TabIndex = 0;
			// 
			// FilterValueBox
			// 
			this.FilterValueBox.Location = new System.Drawing.Point(6, 0);
			this.FilterValueBox.Margin = new System.Windows.Forms.Padding(6, 0, 0, 6);
			this.FilterValueBox.Name = "FilterValueBox";
			this.FilterValueBox.Size = new System.Drawing.Size(150, 25);
			this.FilterValueBox.TabIndex = 15;
			// 
			// FunctionButton
			// 
			this.FunctionButton.ImageIndex = 0;
			this.FunctionButton.ImageList = this.imageList1;
			this.FunctionButton.Location = new System.Drawing.Point(156, 0);
			this.FunctionButton.Margin = new System.Windows.Forms.Padding(0, 0, 4, 0);
			this.FunctionButton.Name = "FunctionButton";
			this.FunctionButton.Size = new System.Drawing.Size(27, 28);
			this.FunctionButton.TabIndex = 16;
			this.FunctionButton.UseVisualStyleBackColor = true;
			this.FunctionButton.Click += new System.EventHandler(this.FunctionButton_Click);
			// 
			// imageList1
			// 
			this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
			this.imageList1.TransparentColor = System.Drawing.Color.Fuchsia;
			this.imageList1.Images.SetKeyName(0, "Function.bmp");
			// 
			// InItemSelectButton
			// 
			this.InItemSelectButton.Location = new System.Drawing.Point(191, 0);
			this.InItemSelectButton.Margin = new System.Windows.Forms.Padding(4, 0, 4, 4);
			this.InItemSelectButton.Name = "InItemSelectButton";
			this.InItemSelectButton.Size = new System.Drawing.Size(123, 34);
			this.InItemSelectButton.TabIndex = 21;
			this.InItemSelectButton.Text = "候補編集";
			this.InItemSelectButton.UseVisualStyleBackColor = true;
			this.InItemSelectButton.Visible = false;
			this.InItemSelectButton.Click += new System.EventHandler(this.InItemSelectButton_Click);
			// 
			// OperComboBox
			// 
			this.OperComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.OperComboBox.FormattingEnabled = true;
			this.OperComboBox.Location = new System.Drawing.Point(322, 0);
			this.OperComboBox.Margin = new System.Windows.Forms.Padding(4, 0, 4, 4);
			this.OperComboBox.Name = "OperComboBox";
			this.OperComboBox.Size = new System.Drawing.Size(148, 26);
			this.OperComboBox.TabIndex = 17;
			this.OperComboBox.SelectedIndexChanged += new System.EventHandler(this.OperComboBox_SelectedIndexChanged);
			// 
			// FilterMaxTextBox
			// 
			this.FilterMaxTextBox.Location = new System.Drawing.Point(480, 0);
			this.FilterMaxTextBox.Margin = new System.Windows.Forms.Padding(6, 0, 0, 6);
			this.FilterMaxTextBox.Name = "FilterMaxTextBox";
			this.FilterMaxTextBox.Size = new System.Drawing.Size(150, 25);
			this.FilterMaxTextBox.TabIndex = 18;
			// 
			// MaxFunctionButton
			// 
			this.MaxFunctionButton.ImageIndex = 0;
			this.MaxFunctionButton.ImageList = this.imageList1;
			this.MaxFunctionButton.Location = new System.Drawing.Point(630, 0);
			this.MaxFunctionButton.Margin = new System.Windows.Forms.Padding(0, 0, 4, 4);
			this.MaxFunctionButton.Name = "MaxFunctionButton";
			this.MaxFunctionButton.Size = new System.Drawing.Size(27, 28);
			this.MaxFunctionButton.TabIndex = 19;
			this.MaxFunctionButton.UseVisualStyleBackColor = true;
			// 
			// FilterConditionParts
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(144F, 144F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.Controls.Add(this.flowLayoutPanel1);
			this.Margin = new System.Windows.Forms.Padding(4);
			this.Name = "FilterConditionParts";
			this.Size = new System.Drawing.Size(712, 51);
			this.Load += new System.EventHandler(this.FilterConditionParts_Load);
			this.flowLayoutPanel1.ResumeLayout(false);
			this.ResumeLayout(false);
		}
	}
}
