namespace TalroRix.Contexer
{
	/// <summary>
	/// 絞込み条件の比較演算子です。
	/// 先頭の 6 つは DataCondition.ConditionType と同じ並びです。
	/// 比較はいずれも「レコードの値 演算子 条件値」の向きで行います。
	/// </summary>
	public enum ConditionOper
	{
		/// <summary>以上</summary>
		GE = 0,
		/// <summary>より大きい</summary>
		GT = 1,
		/// <summary>以下</summary>
		LE = 2,
		/// <summary>より小さい</summary>
		LT = 3,
		/// <summary>等しい</summary>
		EQ = 4,
		/// <summary>等しくない</summary>
		NE = 5,
		/// <summary>常に不成立 (該当なし)</summary>
		False = 7,
		/// <summary>未設定</summary>
		Null = 8,
		/// <summary>入力済み</summary>
		NotNull = 9,
		/// <summary>含む</summary>
		Like = 10,
		/// <summary>含まない</summary>
		NotLike = 11,
		/// <summary>で始まる</summary>
		StartWith = 12,
		/// <summary>で終わる</summary>
		EndWith = 13,
		/// <summary>いずれかに等しい</summary>
		IN = 14,
		/// <summary>いずれにも等しくない</summary>
		NotIN = 15,
		/// <summary>範囲指定 (最小値以上 最大値以下)</summary>
		Range = 16,
		/// <summary>範囲指定 (最小値以上 最大値未満)</summary>
		RangeET = 17,
	}
}
