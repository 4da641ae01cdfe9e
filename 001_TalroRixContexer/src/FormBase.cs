namespace TalroRix.Contexer
{
	/// <summary>
	/// メッセージボックスのタイトルを提供するフォーム
	/// </summary>
	public interface FormBase
	{
		/// <summary>
		/// メッセージタイトル
		/// </summary>
		string MessageTitle { get; }
	}
}
