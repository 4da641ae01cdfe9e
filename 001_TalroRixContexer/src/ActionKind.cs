namespace TalroRix.Contexer
{
	/// <summary>
	/// メニューから画面に依頼する操作の種類です。
	/// </summary>
	public enum ActionKind
	{
		AddProperty,	// 項目の追加
		Smallest,		// 表示サイズ:最小
		Small,			// 表示サイズ:小
		Normal,			// 表示サイズ:標準
		Large,			// 表示サイズ:大
		Largest,		// 表示サイズ:最大
		Fit,			// 表示サイズ:画面に合わせる
	}
}
