namespace TalroRix.Contexer
{
	/// <summary>
	/// リボンのボタンから画面に送られるコマンドの識別子です。
	/// </summary>
	/// <remarks>
	/// ボタンのTagに記録され、表示中の画面で処理されます。
	/// </remarks>
	public enum CommandId
	{
		eSetForwardLocation,	// 選択した部品を背面に移動
		eSetBackLocation,		// 選択した部品を前面に移動
		eAlignLeft,				// 左揃え
		eAlignCenter,			// 左右中央揃え
		eAlignRight,			// 右揃え
		eAlignTop,				// 上揃え
		eAlignMiddle,			// 上下中央揃え
		eAlignBottom,			// 下揃え
		eSpaceHorizontal,		// 左右に等間隔で配置
		eSpaceVertical,			// 上下に等間隔で配置
		eEditContext,			// 選択した部品の書式を既定に戻す
		DebugAll,				// デバッグ表示の切替え
	}
}
