/*
 * Draws a box seen from an angle: a front rectangle plus a top face and a right-side face, each a
 * parallelogram. The faces are drawn inside the shape's zoomed frame, which is optionally rotated.
 * 複製 creates a shape of the same type and carries state over through Copy.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace TalroRix.Contexer.Diagram
{
	/// <summary>
	/// IVI の「モノ」。奥行きのある箱 (立方体) の形です。
	/// </summary>
	public class IVIモノ図形 : キャンバス図形
	{
		public IVIモノ図形(ShapeType shapeType, ICanvasContainer parent)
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
			// The top and side faces are one fifth of the shorter edge deep. For example, a 100×60
			// frame gives depth 12, so the front face is 88×48 and starts 12 below the top.
			int depth = Math.Min(width, height) / 5;
			Rectangle front = new Rectangle(x, y + depth, width - depth, height - depth);
			Point[] top = new Point[] {
				new Point(x, y + depth), new Point(x + depth, y), new Point(x + width, y), new Point(x + width - depth, y + depth),
			};
			Point[] side = new Point[] {
				new Point(x + width - depth, y + depth), new Point(x + width, y), new Point(x + width, y + height - depth), new Point(x + width - depth, y + height),
			};
			// All three faces are filled before any outline is drawn, so a later fill cannot paint
			// over an edge that was already drawn.
			g.FillRectangle(fillBrush, front);
			g.FillPolygon(fillBrush, top);
			g.FillPolygon(fillBrush, side);
			g.DrawRectangle(linePen, front);
			g.DrawPolygon(linePen, top);
			g.DrawPolygon(linePen, side);
			if (angle != 0f)
			{
				ResetRotate(g);
			}
		}

		public override キャンバス図形 複製()
		{
			IVIモノ図形 shape = new IVIモノ図形(ShapeType, parent);
			shape.Copy(this);
			return shape;
		}
	}
}
