/*
 * Combo item for a context, sorted by its text (the context's Id passed to the base) using
 * current-culture comparison.
 */
using System;
using System.Drawing;

namespace TalroRix.Contexer
{
	/// <summary>
	/// コンテキストを表す ImageComboBox の項目。コンテキスト名の順に並びます。
	/// </summary>
	public class ContextComboItem : ImageComboBoxItem, IComparable
	{
		/// <param name="context">項目が表すコンテキスト</param>
		/// <param name="image">コンテキストの種類を表す画像</param>
		public ContextComboItem(Context context, Image image)
			: base(image, context.Id)
		{
			this.Context = context;
		}

		/// <summary>
		/// 項目が表すコンテキスト
		/// </summary>
		public Context Context { get; private set; }

		public int CompareTo(object obj)
		{
			// The cast requires obj to be another ContextComboItem.
			ContextComboItem other = (ContextComboItem)obj;
			return string.Compare(this.ToString(), other.ToString(), StringComparison.CurrentCulture);
		}
	}
}
