using System;

namespace TalroRix.Contexer
{
	/// <summary>
	/// 線の端の形。
	/// </summary>
	public enum LineCapType
	{
		/// <summary>なし</summary>
		なし,

		/// <summary>矢印</summary>
		矢印,
	}
}
