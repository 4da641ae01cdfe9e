namespace TalroRix.Contexer
{
	/// <summary>
	/// コンテキサーのアドインが実装するインターフェースです。
	/// plugins フォルダの DLL から読み込まれ、ホストから開始・終了・実行されます。
	/// </summary>
	public interface IContexerAddin
	{
		/// <summary>アドインの識別子</summary>
		string Id { get; }

		/// <summary>作成者</summary>
		string Author { get; }

		/// <summary>アドイン名</summary>
		string Name { get; }

		/// <summary>バージョン</summary>
		string Version { get; }

		/// <summary>アドインを呼び出すホスト</summary>
		IAddinHost Host { get; set; }

		/// <summary>
		/// アドインを開始します。
		/// </summary>
		void Start();

		/// <summary>
		/// アドインを終了します。
		/// </summary>
		void Stop();

		/// <summary>
		/// アドインの既定の処理を実行します。
		/// </summary>
		void Run();

		/// <summary>
		/// 名前を指定してアドインのアクションを実行します。
		/// </summary>
		/// <param name="actionName">アクション名</param>
		/// <param name="args">引数</param>
		/// <returns>アクションの結果</returns>
		object Invoke(string actionName, object[] args);
	}
}
