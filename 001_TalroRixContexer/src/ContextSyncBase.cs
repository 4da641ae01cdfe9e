namespace TalroRix.Contexer
{
	/// <summary>
	/// コンテキストのレコードの追加・変更を、接続先のデータへ同期する対象を表します。
	/// </summary>
	internal interface ContextSyncBase : IAffectTarget
	{
		/// <summary>
		/// レコードが追加されました。
		/// </summary>
		void AffectAdded(ContextData record);

		/// <summary>
		/// レコードが変更されました。
		/// </summary>
		void AffectChanged(ContextData record);
	}
}
