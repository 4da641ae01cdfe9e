/*
 * Draws the upper half of the ellipse inscribed in the frame as a filled sector with its arc
 * outlined, in the zoomed, optionally rotated frame.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace TalroRix.Contexer.Diagram
{
	/// <summary>
	/// 円弧。枠に内接する楕円の上半分を扇形に塗り、弧を描きます。
	/// </summary>
	public class 円弧図形 : キャンバス図形
	{
		public 円弧図形(ShapeType shapeType, ICanvasContainer parent)
			: base(shapeType, parent)
		{
		}

		public override void Paint(Graphics g, Point offset)
		{
			int x = location.X, y = location.Y;
			int width = size.Width, height = size.Height;
			Zooming(ref x, ref y, ref width, ref height, offset);
			if (angle != 0f)
			{
				ApplyRotate(g, width, height, offset);
			}
			// Drawing is skipped when the zoomed frame has no area. Starting at 180 degrees and
			// sweeping 180 runs clockwise from the left point, over the top, to the right point.
			if (width > 0 && height > 0)
			{
				g.FillPie(fillBrush, x, y, width, height, 180, 180);
				g.DrawArc(linePen, x, y, width, height, 180, 180);
			}
			if (angle != 0f)
			{
				ResetRotate(g);
			}
		}

		public override キャンバス図形 複製()
		{
			円弧図形 shape = new 円弧図形(ShapeType, parent);
			shape.Copy(this);
			return shape;
		}
	}
}
