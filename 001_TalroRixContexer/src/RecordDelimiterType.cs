namespace TalroRix.Contexer
{
	/// <summary>
	/// テキストファイルのレコード(行)の区切り文字の種類です。
	/// </summary>
	public enum RecordDelimiterType
	{
		/// <summary>CR+LF</summary>
		CrLf,
		/// <summary>LF</summary>
		Lf,
		/// <summary>CR</summary>
		Cr,
	}
}
