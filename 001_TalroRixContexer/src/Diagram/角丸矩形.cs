/*
 * Fills and outlines a rounded rectangle in the zoomed bounds by joining four quarter arcs,
 * clockwise from the top-left corner, into one closed path; rotation is applied around the drawing
 * when the angle is non-zero.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace TalroRix.Contexer.Diagram
{
	/// <summary>
	/// 角の丸い四角形。角の半径は短い辺の 1/5 です。
	/// </summary>
	public class 角丸矩形 : キャンバス図形
	{
		public 角丸矩形(ShapeType shapeType, ICanvasContainer parent)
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
			// The radius is a fifth of the shorter side but at least 1, so the arcs never have
			// zero size; a 100×40 box gets radius 8 and 16-unit corner arcs.
			int radius = Math.Max(1, Math.Min(width, height) / 5);
			using (GraphicsPath path = new GraphicsPath())
			{
				path.AddArc(x, y, radius * 2, radius * 2, 180, 90);
				path.AddArc(x + width - radius * 2, y, radius * 2, radius * 2, 270, 90);
				path.AddArc(x + width - radius * 2, y + height - radius * 2, radius * 2, radius * 2, 0, 90);
				path.AddArc(x, y + height - radius * 2, radius * 2, radius * 2, 90, 90);
				path.CloseFigure();
				g.FillPath(fillBrush, path);
				g.DrawPath(linePen, path);
			}
			if (angle != 0f)
			{
				ResetRotate(g);
			}
		}

		public override キャンバス図形 複製()
		{
			角丸矩形 shape = new 角丸矩形(ShapeType, parent);
			shape.Copy(this);
			return shape;
		}
	}
}
