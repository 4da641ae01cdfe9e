namespace TalroRix.Contexer
{
	/// <summary>
	/// ログの種類です。
	/// </summary>
	public enum LogType
	{
		/// <summary>通常のログ</summary>
		Log,
		/// <summary>成功</summary>
		Success,
		/// <summary>警告</summary>
		Warning,
		/// <summary>エラーコード付きの重要な警告（外部側のエラーなど）</summary>
		Alert,
		/// <summary>エラー</summary>
		Error,
		/// <summary>例外を伴う失敗</summary>
		Fail
	}
}
