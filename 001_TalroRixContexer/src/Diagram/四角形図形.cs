/*
 * Draws a plain rectangle, filled and then outlined, in the zoomed and optionally rotated frame.
 * It reports itself as rectangular, and 複製 duplicates it through Copy.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace TalroRix.Contexer.Diagram
{
	/// <summary>
	/// 四角形。
	/// </summary>
	public class 四角形図形 : キャンバス図形
	{
		public 四角形図形(ShapeType shapeType, ICanvasContainer parent)
			: base(shapeType, parent)
		{
		}

		public override bool IsRectangleShape
		{
			get { return true; }
		}

		public override void Paint(Graphics g, Point offset)
		{
			int x = location.X, y = location.Y;
			int width = size.Width, height = size.Height;
			// Zooming works on local copies passed by reference, so the stored location and size
			// keep their unzoomed values.
			Zooming(ref x, ref y, ref width, ref height, offset);
			if (angle != 0f)
			{
				ApplyRotate(g, width, height, offset);
			}
			g.FillRectangle(fillBrush, x, y, width, height);
			g.DrawRectangle(linePen, x, y, width, height);
			if (angle != 0f)
			{
				ResetRotate(g);
			}
		}

		public override キャンバス図形 複製()
		{
			四角形図形 shape = new 四角形図形(ShapeType, parent);
			shape.Copy(this);
			return shape;
		}
	}
}
