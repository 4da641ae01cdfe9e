namespace TalroRix.Contexer
{
	/// <summary>
	/// 業務アプリの構成図です。
	/// </summary>
	internal static class CompositionContext
	{
		/// <summary>
		/// 構成図の表示名
		/// </summary>
		internal const string ViewName = "構成図";
	}
}
