/*
 * A ComboBox for editing one property's value. SetProperty fixes the property and fills the
 * candidates from its Enumeration, so it should be called before Value is used. Reading Value
 * turns the text into an enumeration value or a typed value, and falls back to the raw text.
 * Writing Value shows strings unchanged and maps other values to display text.
 */
using System;
using System.Windows.Forms;

namespace TalroRix.Contexer
{
	/// <summary>
	/// 項目の値を入力するコンボボックスです。
	/// 区分を持つ項目では区分の要素を候補に表示し、値と表示名を相互に変換します。
	/// 定数のほかに計算式を文字列のまま入力することもできます。
	/// </summary>
	internal class PropertyValueBox : ComboBox
	{
		/// <summary>
		/// 入力対象の項目
		/// </summary>
		private Context.Property property;

		public PropertyValueBox()
		{
			// DropDown lets the user type free text, such as a formula, as well as pick a
			// candidate.
			this.DropDownStyle = ComboBoxStyle.DropDown;
		}

		/// <summary>
		/// 入力対象の項目を設定し、区分があればその要素を候補に並べる。
		/// </summary>
		internal void SetProperty(Context.Property property)
		{
			this.property = property;
			// The current text is captured before Items.Clear so it can be put back afterwards.
			string text = this.Text;
			this.BeginUpdate();
			this.Items.Clear();
			if (property != null && property.Enumeration != null)
			{
				this.Items.AddRange(property.Enumeration.CreateComboBoxItems());
			}
			this.EndUpdate();
			// 候補の入れ替えで消えた入力文字列を戻す
			this.Text = text;
		}

		/// <summary>
		/// 入力された値。区分の項目では区分の値、それ以外は項目の型に変換した値を返す。
		/// 変換できない文字列 (計算式など) はそのまま返す。
		/// </summary>
		internal object Value
		{
			get
			{
				if (this.property == null)
				{
					return this.Text;
				}
				if (this.property.Enumeration != null)
				{
					// For an enumeration property there is no raw-text fallback, so unmatched text
					// yields whatever FindValueByName returns.
					return GetValue(this.property, this);
				}
				object value;
				if (Model.TryCastObject(this.property, this.Text, out value))
				{
					return value;
				}
				return this.Text;
			}
			set
			{
				// 文字列は条件の文字列表現なのでそのまま表示する
				if (value is string)
				{
					this.Text = (string)value;
				}
				else if (this.property != null && this.property.Enumeration != null)
				{
					this.Text = this.property.Enumeration.GetDisplayText(value);
				}
				else
				{
					// Values that Model.IsNull treats as null clear the box instead of showing a
					// string form.
					this.Text = Model.IsNull(value) ? "" : Model.CastString(value);
				}
			}
		}

		/// <summary>
		/// 区分の項目の値をコンボボックスの選択項目または入力文字列から取得する。
		/// </summary>
		internal static object GetValue(Context.Property property, ComboBox combo)
		{
			Enumeration enumeration = property.Enumeration;
			if (enumeration == null)
			{
				// Properties without an enumeration give null here, so callers cannot use this
				// method for ordinary properties.
				return null;
			}
			// 選択された候補はその値を、手入力の文字列は表示名として値を引く
			if (combo.SelectedItem != null)
			{
				return enumeration.ToValue(combo.SelectedItem);
			}
			return enumeration.FindValueByName(combo.Text);
		}
	}
}
