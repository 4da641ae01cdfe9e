/*
 * A filter-value dialog built on BulkEditDialog: the constructor sets its caption format and
 * title, and ValueText reads and writes the inherited input text.
 */
using System;

namespace TalroRix.Contexer
{
	/// <summary>
	/// 表の列でフィルタする値を入力するダイアログです。
	/// </summary>
	internal class FilterValueDialog : BulkEditDialog
	{
		public FilterValueDialog()
		{
			this.captionFormat = "{0} がこの値に一致する行を表示します";
			this.Name = "FilterValueDialog";
			this.Text = "フィルタ";
		}

		/// <summary>
		/// 入力された値の文字列を取得または設定します。
		/// </summary>
		internal string ValueText
		{
			get
			{
				return this.InputText;
			}
			set
			{
				// A null assignment is stored as an empty string.
				this.InputText = value ?? "";
			}
		}
	}
}
