namespace TalroRix.Contexer
{
	/// <summary>
	/// 分類(カテゴリ)付きのコンボボックス項目。一覧には Text が表示されます。
	/// </summary>
	public class CategoryComboBoxItem
	{
		/// <param name="category">分類名。分類のない項目は null</param>
		/// <param name="text">表示する文字列</param>
		public CategoryComboBoxItem(string category, string text)
		{
			this.Category = category;
			this.Text = text;
		}

		/// <summary>
		/// 分類名を取得します。
		/// </summary>
		public string Category { get; private set; }

		/// <summary>
		/// 表示する文字列を取得します。
		/// </summary>
		public string Text { get; private set; }

		/// <summary>
		/// 項目に結び付けたオブジェクト
		/// </summary>
		public object Tag { get; set; }

		public override string ToString()
		{
			return this.Text;
		}

		/// <summary>
		/// 表示する文字列と同じ文字列とも等しいとみなします。コンボボックスの項目を文字列で選べるようにするためで、
		/// string 側からは等しくならない非対称な比較です。
		/// </summary>
		public override bool Equals(object obj)
		{
			if (obj is string)
			{
				return (string)obj == this.Text;
			}
			return base.Equals(obj);
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}
	}
}
