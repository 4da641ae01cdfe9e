/*
 * Edits a transcription relation in the shared relation editor. The base form handles the relation
 * itself, and this class adds one check box for FlagC. LoadOptions copies FlagC into the check box
 * and SaveOptions copies it back. AppendAwayProperty is a static helper that fills a condition
 * panel with equality rows pairing home and away properties that share an Id.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace TalroRix.Contexer
{
	/// <summary>
	/// 転記の関連を編集するダイアログです。キーの対応で相手の行を見つけ、値の対応の項目を写します。
	/// </summary>
	internal class ContextLinker : RelationEditorForm
	{
		internal ContextLinker(Context homeContext)
			: base(homeContext, Context.Relation.RelationTypes.Transcription, true)
		{
			// The check box goes into the base form's OptionPanel. Its state reaches the relation
			// only through LoadOptions and SaveOptions.
			this.complementCheckBox = new CheckBox();
			this.complementCheckBox.AutoSize = true;
			this.complementCheckBox.Text = "項目の確定時に転記する";
			this.complementCheckBox.UseVisualStyleBackColor = true;
			this.OptionPanel.Controls.Add(this.complementCheckBox);
		}

		/// <summary>
		/// 編集する関連。null のときは登録時に新しく作ります。
		/// </summary>
		internal Context.TranscriptRelation TranscriptRelation
		{
			get
			{
				// The cast requires EditingRelation to be a TranscriptRelation or null; any other
				// relation type throws InvalidCastException.
				return (Context.TranscriptRelation)this.EditingRelation;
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
		internal bool ShowEditor(Form owner, Context.TranscriptRelation relation)
		{
			this.TranscriptRelation = relation;
			// Returns true only for DialogResult.OK; cancelling or closing the dialog gives false.
			return this.ShowDialog(owner) == DialogResult.OK;
		}

		protected override void LoadOptions(Context.Relation relation)
		{
			this.complementCheckBox.Checked = ((Context.TranscriptRelation)relation).FlagC;
		}

		protected override void SaveOptions(Context.Relation relation)
		{
			((Context.TranscriptRelation)relation).FlagC = this.complementCheckBox.Checked;
		}

		/// <summary>
		/// 行の対象コンテキスト(homeContext)の項目のうち、相手(awayContext)に同じ名前の項目があるものを、
		/// 等しいとする対応の行として条件パネルに加えます。既に行のある項目は加えません。
		/// </summary>
		/// <param name="panel">行を加える条件パネル</param>
		/// <param name="awayContext">行の比較項目側のコンテキスト</param>
		/// <param name="homeContext">行の対象項目側のコンテキスト</param>
		/// <param name="keysOnly">true のときはキー項目だけを対象にします</param>
		internal static void AppendAwayProperty(ConditionPanel panel, Context awayContext, Context homeContext, bool keysOnly)
		{
			// Gathers the home properties that already have a row, so a second call adds no
			// duplicate rows.
			List<Context.Property> used = new List<Context.Property>();
			foreach (ConditionBar row in panel.GetConditionRows())
			{
				Context.Property property = row.HomeProperty;
				if (property != null)
				{
					used.Add(property);
				}
			}
			foreach (Context.Property homeProperty in homeContext.PropertyList)
			{
				// With keysOnly, non-key properties are skipped. Example: home has A (key) and B,
				// and away has A and B; with keysOnly true only A gets a row.
				if (used.Contains(homeProperty) || (keysOnly && !homeProperty.IsKey))
				{
					continue;
				}
				// The away side is looked up by the home property's Id. A home property with no
				// counterpart gets no row.
				Context.Property awayProperty = awayContext.GetProperty(homeProperty.Id);
				if (awayProperty == null)
				{
					continue;
				}
				ConditionBar row = panel.AddEqualityCondition();
				row.HomeProperty = homeProperty;
				row.AwayProperty = awayProperty;
				// Each new row lays out its own controls, and the panel lays out all rows once
				// after the loop.
				row.LayoutControls();
			}
			panel.LayoutConditionRows();
		}

		private CheckBox complementCheckBox;
	}
}
