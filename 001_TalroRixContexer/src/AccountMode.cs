namespace TalroRix.Contexer
{
	/// <summary>
	/// ライセンスの認証方式
	/// </summary>
	public enum AccountMode
	{
		/// <summary>ライセンスキー（license.txt）</summary>
		LicenseKey,
		/// <summary>AW-ID（license4.txt、サイトログインでライセンスを取得）</summary>
		AwId,
		/// <summary>販売店ライセンス（サイトIDが固定）</summary>
		Dealer
	}
}
