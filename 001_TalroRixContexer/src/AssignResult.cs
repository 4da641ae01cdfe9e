namespace TalroRix.Contexer
{
	/// <summary>
	/// 値の設定結果を表します。
	/// </summary>
	public enum AssignResult
	{
		/// <summary>
		/// 値を設定しました。
		/// </summary>
		Assigned,
		/// <summary>
		/// 値が変わらないため設定していません。
		/// </summary>
		NotChanged,
		/// <summary>
		/// 設定できませんでした。
		/// </summary>
		Fail,
		/// <summary>
		/// 空値を許さない属性のため設定できませんでした。
		/// </summary>
		CantNull,
		/// <summary>
		/// 一意性に反するため設定できませんでした。
		/// </summary>
		NotUnique,
	}
}
