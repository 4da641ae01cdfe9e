/*
 * Base for line shape types that carry an arrow direction, fixed at construction and none by
 * default, plus a helper that maps a stored value string to a direction by its ending.
 */
using System;

namespace TalroRix.Contexer
{
	/// <summary>
	/// 矢印の向きを持つ線の図形の種類。
	/// </summary>
	public abstract class ArrowShapeType : ShapeType
	{
		/// <summary>この種類の矢印の向き。</summary>
		protected ArrowDirection direction;

		protected ArrowShapeType()
			: this(ArrowDirection.なし)
		{
		}

		protected ArrowShapeType(ArrowDirection direction)
		{
			this.direction = direction;
		}

		/// <summary>
		/// 値の文字列から矢印の向きを求めます。「…矢印両方」は両端、「…矢印」は終点、それ以外はなし。
		/// </summary>
		internal static ArrowDirection GetArrowDirection(string value)
		{
			if (string.IsNullOrEmpty(value))
			{
				return ArrowDirection.なし;
			}
			// Example: "関係線矢印両方" and a bare "両方" both give 矢印両方, while "関係線矢印" fails this test and
			// gives 矢印 below.
			if (value.EndsWith("矢印両方") || value == "両方")
			{
				return ArrowDirection.矢印両方;
			}
			if (value.EndsWith("矢印"))
			{
				return ArrowDirection.矢印;
			}
			return ArrowDirection.なし;
		}
	}
}
