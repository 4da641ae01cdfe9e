namespace TalroRix.Contexer
{
	/// <summary>
	/// 条件パネル(ConditionPanel / ConditionBar)の用途
	/// </summary>
	public enum ConditionPanelMode
	{
		/// <summary>検索</summary>
		Search,
		/// <summary>強調表示</summary>
		Emphasize,
		/// <summary>絞り込み条件の一覧</summary>
		FilterList,
		/// <summary>連携の対応付け</summary>
		Correspondence,
		/// <summary>転記</summary>
		Transcription,
		/// <summary>問い合わせ</summary>
		Inquiry,
		/// <summary>絞り込みの適用</summary>
		ApplyFilter,
	}
}
