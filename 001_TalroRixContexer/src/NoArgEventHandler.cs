namespace TalroRix.Contexer
{
	/// <summary>
	/// 引数を持たないイベントのハンドラ
	/// </summary>
	public delegate void NoArgEventHandler();
}
