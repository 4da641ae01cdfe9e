namespace TalroRix.Contexer
{
	/// <summary>
	/// 製品のエディション。下位から上位の順に宣言しています（値の大小で比較されます）。
	/// </summary>
	public enum LicenseLevel
	{
		/// <summary>選択なし</summary>
		None,
		/// <summary>不明なエディション名</summary>
		Unknown,
		/// <summary>ランタイム版</summary>
		Runtime,
		/// <summary>スタンダード版</summary>
		Standard,
		/// <summary>プロフェッショナル版</summary>
		Professional,
		/// <summary>デベロッパー版</summary>
		Developer,
		/// <summary>モデラー（すべてのエディションを選べる開発ライセンス）</summary>
		Modeler
	}
}
