namespace TalroRix.Contexer
{
	/// <summary>
	/// レコードの再表示の通知を受け取ります。
	/// </summary>
	internal interface IAffectRefreshListener : IAffectTarget
	{
		/// <summary>
		/// レコードの表示を更新します。
		/// </summary>
		void AffectRefresh(ContextData record);
	}
}
