namespace TalroRix.Contexer
{
	/// <summary>
	/// アドインから見たホスト（メインフォームと各サービス）のインターフェースです。
	/// アドインはこれを通してホストのメソッドを呼び、プロパティを読み書きします。
	/// </summary>
	public interface IAddinHost
	{
		/// <summary>
		/// ホストのメソッドを実行します。
		/// </summary>
		/// <param name="addin">呼出し元のアドイン</param>
		/// <param name="methodName">メソッド名</param>
		/// <param name="values">引数</param>
		/// <returns>結果</returns>
		object InvokeMethod(IContexerAddin addin, string methodName, object[] values);

		/// <summary>
		/// ホストのプロパティ値を取得します。
		/// </summary>
		/// <param name="addin">呼出し元のアドイン</param>
		/// <param name="name">プロパティ名</param>
		/// <returns>値</returns>
		object GetProperty(IContexerAddin addin, string name);

		/// <summary>
		/// ホストのプロパティ値を設定します。
		/// </summary>
		/// <param name="addin">呼出し元のアドイン</param>
		/// <param name="name">プロパティ名</param>
		/// <param name="value">値</param>
		void SetProperty(IContexerAddin addin, string name, object value);
	}
}
