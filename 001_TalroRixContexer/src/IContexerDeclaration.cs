namespace TalroRix.Contexer
{
	/// <summary>
	/// プロジェクトの中で宣言される要素（コンテキスト・プロパティ・関連・フレーム・コマンドなど）を表します。
	/// ログや進捗表示で場所として示されます。
	/// </summary>
	public interface IContexerDeclaration
	{
		/// <summary>
		/// 識別子を取得・設定します。
		/// </summary>
		string Id { get; set; }

		/// <summary>
		/// 要素の場所を示す文字列を取得します。
		/// </summary>
		string Location { get; }
	}
}
