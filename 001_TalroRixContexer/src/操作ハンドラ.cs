namespace TalroRix.Contexer
{
	/// <summary>
	/// 操作バーのボタンが押されたときの要求を処理するメソッドを表します。
	/// </summary>
	/// <param name="sender">要求を出した操作バー</param>
	/// <param name="e">イベントデータ</param>
	internal delegate void 操作ハンドラ(object sender, System.EventArgs e);
}
