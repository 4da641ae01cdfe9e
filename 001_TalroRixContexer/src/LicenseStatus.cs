namespace TalroRix.Contexer
{
	/// <summary>
	/// ライセンスの状態
	/// </summary>
	public enum LicenseStatus
	{
		/// <summary>ライセンスがない</summary>
		None,
		/// <summary>有効</summary>
		Licensed,
		/// <summary>有効期限切れ</summary>
		Expired,
		/// <summary>署名が一致しない（壊れている）</summary>
		Invalid
	}
}
