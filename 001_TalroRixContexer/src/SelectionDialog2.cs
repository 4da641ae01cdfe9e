/*
 * Editor for a Selection-type relation, built on RelationEditorForm. The constructor adds a
 * conjunction drop-down and four check boxes to OptionPanel. LoadOptions copies a relation's
 * conjunction and four flags into those controls, and SaveOptions copies them back in the same
 * pairing. ShowEditor sets the relation to edit, shows the dialog modally and reports whether it
 * ended with OK.
 */
using System;
using System.Windows.Forms;

namespace TalroRix.Contexer
{
	/// <summary>
	/// 限定(選出)の関連を編集するダイアログです。
	/// </summary>
	internal class SelectionDialog2 : RelationEditorForm
	{
		internal SelectionDialog2(Context homeContext)
			: base(homeContext, Context.Relation.RelationTypes.Selection, false)
		{
			this.conjunctionComboBox = new ComboBox();
			this.conjunctionComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
			this.conjunctionComboBox.Items.AddRange(ConjunctionLabels);
			// The first label is the default until LoadOptions sets the actual value.
			this.conjunctionComboBox.SelectedIndex = 0;
			this.conjunctionComboBox.Width = 120;
			this.syncSelectionCheckBox = CreateCheckBox("親の選択と同期する");
			this.selectForSelectionCheckBox = CreateCheckBox("選択中の行で限定する");
			this.selectAllCheckBox = CreateCheckBox("選択がないときはすべて表示する");
			this.cascadeCheckBox = CreateCheckBox("階層構造で表示する");
			// The controls appear in OptionPanel in this order.
			this.OptionPanel.Controls.AddRange(new Control[] { this.conjunctionComboBox, this.syncSelectionCheckBox, this.selectForSelectionCheckBox, this.selectAllCheckBox, this.cascadeCheckBox });
		}

		/// <summary>
		/// 編集する関連。null のときは登録時に新しく作ります。
		/// </summary>
		internal Context.SelectRelation SelectRelation
		{
			get
			{
				// Views the base form's EditingRelation as a SelectRelation. A null value stays
				// null.
				return (Context.SelectRelation)this.EditingRelation;
			}
			set
			{
				this.EditingRelation = value;
			}
		}

		/// <summary>
		/// relation を編集するダイアログを表示します。
		/// </summary>
		/// <returns>登録したとき true</returns>
		internal bool ShowEditor(Form owner, Context.SelectRelation relation)
		{
			this.SelectRelation = relation;
			return this.ShowDialog(owner) == DialogResult.OK;
		}

		protected override void LoadOptions(Context.Relation relation)
		{
			Context.SelectRelation selectRelation = (Context.SelectRelation)relation;
			// The combo index and the numeric value of ConjunctiveMode are treated as the same
			// number. ConjunctionLabels must therefore follow the enum order: value 1 selects the
			// second label, for example.
			this.conjunctionComboBox.SelectedIndex = (int)selectRelation.Conjunction;
			this.syncSelectionCheckBox.Checked = selectRelation.IsSyncSelection;
			this.selectForSelectionCheckBox.Checked = selectRelation.SelectForSelection;
			this.selectAllCheckBox.Checked = selectRelation.SelectAllOnNoSelection;
			this.cascadeCheckBox.Checked = selectRelation.IsCascadStructure;
		}

		protected override void SaveOptions(Context.Relation relation)
		{
			Context.SelectRelation selectRelation = (Context.SelectRelation)relation;
			// The reverse of LoadOptions: the selected index is cast straight back to the enum.
			selectRelation.Conjunction = (Context.SelectRelation.ConjunctiveMode)this.conjunctionComboBox.SelectedIndex;
			selectRelation.IsSyncSelection = this.syncSelectionCheckBox.Checked;
			selectRelation.SelectForSelection = this.selectForSelectionCheckBox.Checked;
			selectRelation.SelectAllOnNoSelection = this.selectAllCheckBox.Checked;
			selectRelation.IsCascadStructure = this.cascadeCheckBox.Checked;
		}

		private static CheckBox CreateCheckBox(string text)
		{
			CheckBox checkBox = new CheckBox();
			// AutoSize makes each check box exactly as wide as its label text.
			checkBox.AutoSize = true;
			checkBox.Text = text;
			checkBox.UseVisualStyleBackColor = true;
			return checkBox;
		}

		/// <summary>
		/// 選出の条件の含まれ方(ConjunctiveMode の値の順)
		/// </summary>
		private static readonly string[] ConjunctionLabels = new string[] { "単純", "包含", "排他" };

		private ComboBox conjunctionComboBox;
		private CheckBox syncSelectionCheckBox;
		private CheckBox selectForSelectionCheckBox;
		private CheckBox selectAllCheckBox;
		private CheckBox cascadeCheckBox;
	}
}
