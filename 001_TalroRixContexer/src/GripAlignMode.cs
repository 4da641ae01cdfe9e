namespace TalroRix.Contexer
{
	/// <summary>
	/// サイズ変更グリップを描く角
	/// </summary>
	public enum GripAlignMode
	{
		/// <summary>左上</summary>
		TopLeft,
		/// <summary>右上</summary>
		TopRight,
		/// <summary>左下</summary>
		BottomLeft,
		/// <summary>右下</summary>
		BottomRight,
	}
}
