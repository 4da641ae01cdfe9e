namespace TalroRix.Contexer
{
	using System;

	/// <summary>
	/// 記録プロジェクトファイルの重量テーブル風情報を記憶するクラスです。
	/// </summary>
	public class AttachedResource
	{
		internal const int DefaultResourceType = 36;
		internal const int ResourceFlagOne = 1;
		internal const int ResourceFlagTwo = 2;


		/// <summary>記録ファイルの名前の記憶用フィールド。</summary>
		private string fileName;

		/// <summary>記録内容の記憶用フィールド。</summary>
		private byte[] body;




		/// <summary>
		/// 記録ファイルの名前から初期化します。
		/// </summary>
		/// <param name="filename">記録ファイルの名前。</param>
		public AttachedResource(string filename)
		{
			// Body stays null until it is set.
			this.fileName = filename;
		}




		/// <summary>
		/// 記録ファイルの名前。
		/// </summary>
		/// <value>記録ファイルの名前。</value>
		public string FileName {
			get { return this.fileName; }
			set { this.fileName = value; }
		}




		/// <summary>
		/// 記録された記録内容。
		/// </summary>
		/// <value>記録内容の配列参照。</value>
		public byte[] Body {
			get { return this.body; }
			set { this.body = value; }
		}




		/// <summary>
		/// 記録ファイルの参照が "ctp:" で始まるかどうかを判定して返します。
		/// </summary>
		/// <param name="name">記録ファイルの参照。</param>
		/// <returns>
		/// 記録ファイルの参照が大文字小文字を区別せずに "ctp:" で始まる場合に true を返す。
		/// 参照が null の場合、または "ctp:" で始まらない場合には false を返す。
		/// </returns>
		internal static bool IsCtpPath(string name)
		{
			// A null name gives false instead of throwing. The prefix compare ignores case under
			// the current culture.
			return name != null && name.StartsWith("ctp:", StringComparison.CurrentCultureIgnoreCase);
		}
	}
}
