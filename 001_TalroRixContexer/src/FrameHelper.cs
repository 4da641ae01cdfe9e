namespace TalroRix.Contexer
{
	/// <summary>
	/// ウィザードでコンテキストをシート間で移すときに作られる補助オブジェクト
	/// （移動そのものは呼び出し側で Frame.Remove と Context.Frame の設定により行う）
	/// </summary>
	internal class FrameHelper
	{
	}
}
