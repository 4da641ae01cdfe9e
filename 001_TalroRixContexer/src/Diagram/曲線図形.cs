/*
 * Draws a cardinal spline through fractional points scaled into the zoomed bounds, with the
 * rotation wrapped around the drawing; a copy gets its own clone of the point array, so editing
 * one shape's points leaves the other alone.
 */
using System;
using System.Drawing;

namespace TalroRix.Contexer.Diagram
{
	/// <summary>
	/// 曲線。枠の中の点 (枠に対する割合) を滑らかに結びます。
	/// </summary>
	public class 曲線図形 : キャンバス図形
	{
		//通る点 (枠の幅・高さに対する割合)。既定は左下から右上へのS字。
		PointF[] points = new PointF[] {
			new PointF(0f, 1f), new PointF(1f / 3, 0f), new PointF(2f / 3, 1f), new PointF(1f, 0f),
		};

		public 曲線図形(ShapeType shapeType, ICanvasContainer parent)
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
			Point[] curve = new Point[points.Length];
			for (int i = 0; i < points.Length; i++)
			{
				// Fractions map linearly into the box and the cast truncates; with width 60 the
				// point at 2/3 lands at x+40.
				curve[i] = new Point(x + (int)(points[i].X * width), y + (int)(points[i].Y * height));
			}
			g.DrawCurve(linePen, curve);
			if (angle != 0f)
			{
				ResetRotate(g);
			}
		}

		public override キャンバス図形 複製()
		{
			曲線図形 shape = new 曲線図形(ShapeType, parent);
			shape.Copy(this);
			shape.points = (PointF[])points.Clone();
			return shape;
		}
	}
}
