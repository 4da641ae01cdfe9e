using System;

namespace TalroRix.Contexer
{
	/// <summary>
	/// plugins フォルダから見つかったアドイン DLL １つの情報です。
	/// </summary>
	public class AddinInfo
	{
		/// <summary>
		/// DLL ファイルのパスを指定して作ります。読み込みに失敗するまでは利用可能です。
		/// </summary>
		/// <param name="filePath">DLL ファイルのパス</param>
		public AddinInfo(string filePath)
		{
			this.FilePath = filePath;
			this.IsAvailable = true;
		}

		/// <summary>DLL ファイルのパス</summary>
		public string FilePath { get; private set; }

		/// <summary>DLL に含まれる型（読み込めなかったときは null）</summary>
		public Type[] Types { get; set; }

		/// <summary>読み込みに失敗していなければ true</summary>
		public bool IsAvailable { get; private set; }

		/// <summary>利用できない原因</summary>
		public string StatusText { get; private set; }

		/// <summary>
		/// 読み込みに失敗したことを原因の例外とともに記録します。
		/// </summary>
		/// <param name="cause">原因</param>
		public void Fail(Exception cause)
		{
			this.IsAvailable = false;
			this.StatusText = cause.Message;
		}
	}
}
