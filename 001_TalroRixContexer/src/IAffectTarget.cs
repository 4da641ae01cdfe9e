namespace TalroRix.Contexer
{
	/// <summary>
	/// コンテキストの変化の通知（<see cref="AffectDispatcher"/>）を受け取る対象を表します。
	/// 受け取る通知の種類は、この型を継承したインタフェースで決まります。
	/// </summary>
	internal interface IAffectTarget
	{
	}
}
