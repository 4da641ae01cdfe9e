namespace TalroRix.Contexer
{
	/// <summary>
	/// アドインの基盤となる側（メインフォームとサービス）であることを示すインターフェースです。
	/// </summary>
	public interface IAddinBase
	{
	}
}
