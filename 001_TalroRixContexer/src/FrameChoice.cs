namespace TalroRix.Contexer
{
	/// <summary>
	/// 追加するパネルの配置方法
	/// </summary>
	internal enum FrameChoice
	{
		/// <summary>指定なし</summary>
		None,
		/// <summary>シートの右側へ追加</summary>
		RIGHT,
		/// <summary>シートの下へ追加</summary>
		BOTTOM,
		/// <summary>新しいシートへ追加</summary>
		NEWSHEET,
	}
}
