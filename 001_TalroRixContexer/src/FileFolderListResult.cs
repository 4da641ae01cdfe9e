namespace TalroRix.Contexer
{
	/// <summary>
	/// FileUtils.GetFileList が返すファイル名の形式
	/// </summary>
	public enum FileFolderListResult
	{
		/// <summary>フルパス</summary>
		FullPath,
		/// <summary>ファイル名のみ</summary>
		NameOnly
	}
}
