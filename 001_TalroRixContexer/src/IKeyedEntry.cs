namespace TalroRix.Contexer
{
	/// <summary>
	/// 検索キーとその値（エントリ）を組にした検索条件を表します。
	/// </summary>
	internal interface IKeyedEntry
	{
		/// <summary>
		/// 検索に使うキーを取得します。
		/// </summary>
		AttributeKey Key { get; }

		/// <summary>
		/// 探す値を取得します。
		/// </summary>
		ComparableEntityBase Entry { get; }
	}
}
