/*
 * Dialog for editing an assist relation, built on RelationEditorForm with the Assist relation
 * type. It adds three option check boxes to the base form's option panel, and its LoadOptions and
 * SaveOptions overrides copy their states to and from the relation's IsDetail, FlagA and FlagE.
 * ShowEditor sets the relation to edit and then shows the form modally.
 */
using System;
using System.Windows.Forms;

namespace TalroRix.Contexer
{
	/// <summary>
	/// 入力補助の関連を編集するダイアログです。値の対応が、候補から写す項目になります。
	/// </summary>
	internal class AssistDialog : RelationEditorForm
	{
		internal AssistDialog(Context homeContext)
			: base(homeContext, Context.Relation.RelationTypes.Assist, true)
		{
			// The boxes are created in the constructor body, so they exist only after the base
			// constructor has finished.
			this.popupCheckBox = CreateCheckBox("候補を別画面として表示する");
			this.dragDropCheckBox = CreateCheckBox("ドラッグ＆ドロップで追加可能とする");
			this.useDefaultCheckBox = CreateCheckBox("既定値は選択行の値とする");
			this.OptionPanel.Controls.AddRange(new Control[] { this.popupCheckBox, this.dragDropCheckBox, this.useDefaultCheckBox });
		}

		/// <summary>
		/// 編集する関連。null のときは登録時に新しく作ります。
		/// </summary>
		internal Context.AssistRelation AssistRelation
		{
			get
			{
				// The cast throws if EditingRelation holds a relation that is not an
				// AssistRelation; a null EditingRelation gives null.
				return (Context.AssistRelation)this.EditingRelation;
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
		internal bool ShowEditor(Form owner, Context.AssistRelation relation)
		{
			// The relation has to be set before ShowDialog so that the form edits it.
			this.AssistRelation = relation;
			// Only OK counts as registered; Cancel or closing the window gives false.
			return this.ShowDialog(owner) == DialogResult.OK;
		}

		protected override void LoadOptions(Context.Relation relation)
		{
			// A relation of another type makes this cast throw.
			Context.AssistRelation assistRelation = (Context.AssistRelation)relation;
			this.popupCheckBox.Checked = assistRelation.IsDetail;
			this.dragDropCheckBox.Checked = assistRelation.FlagA;
			this.useDefaultCheckBox.Checked = assistRelation.FlagE;
		}

		protected override void SaveOptions(Context.Relation relation)
		{
			Context.AssistRelation assistRelation = (Context.AssistRelation)relation;
			// Each box maps to one flag, so this mapping must match the one in LoadOptions or
			// saved options would swap.
			assistRelation.IsDetail = this.popupCheckBox.Checked;
			assistRelation.FlagA = this.dragDropCheckBox.Checked;
			assistRelation.FlagE = this.useDefaultCheckBox.Checked;
		}

		private static CheckBox CreateCheckBox(string text)
		{
			CheckBox checkBox = new CheckBox();
			checkBox.AutoSize = true;
			checkBox.Text = text;
			checkBox.UseVisualStyleBackColor = true;
			return checkBox;
		}

		private CheckBox popupCheckBox;
		private CheckBox dragDropCheckBox;
		private CheckBox useDefaultCheckBox;
	}
}
