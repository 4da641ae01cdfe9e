using System;

namespace TalroRix.Contexer
{
	/// <summary>
	/// 複数の点で形が決まる図形 (曲線、フリーフォーム) の種類。図形は 多点図形 から派生します。
	/// </summary>
	public abstract class 多点図形ShapeType : ShapeType
	{
	}
}
