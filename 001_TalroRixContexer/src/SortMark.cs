namespace TalroRix.Contexer
{
	/// <summary>
	/// 列見出しに示す並べ替えの印
	/// </summary>
	internal enum SortMark
	{
		/// <summary>並べ替えなし</summary>
		None,
		/// <summary>昇順</summary>
		Ascending,
		/// <summary>降順</summary>
		Descending,
	}
}
