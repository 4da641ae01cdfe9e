using System.Windows.Forms;

namespace TalroRix.Contexer
{
	/// <summary>
	/// 通知をUIスレッドで受け取るための窓口
	/// 実装するビューは、UIスレッド以外から呼ばれたとき処理をUIスレッドに移して実行する。
	/// </summary>
	internal interface IUiInvoker
	{
		/// <summary>
		/// 処理をUIスレッドで同期実行する
		/// </summary>
		void InvokeOnUi(MethodInvoker action);
	}
}
