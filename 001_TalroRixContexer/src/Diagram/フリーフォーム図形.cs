/*
 * Draws a polygon whose vertices are stored as fractions of the frame, so the outline scales to
 * any size; the default is a pentagon. 複製 clones the vertex array.
 */
using System;
using System.Drawing;

namespace TalroRix.Contexer.Diagram
{
	/// <summary>
	/// フリーフォーム。枠の中の点 (枠に対する割合) を結んだ多角形です。
	/// </summary>
	public class フリーフォーム図形 : キャンバス図形
	{
		//頂点 (枠の幅・高さに対する割合)。既定は五角形。
		PointF[] points = new PointF[] {
			new PointF(0.5f, 0f), new PointF(1f, 0.4f), new PointF(0.8f, 1f), new PointF(0.2f, 1f), new PointF(0f, 0.4f),
		};

		public フリーフォーム図形(ShapeType shapeType, ICanvasContainer parent)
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
				// Each fraction is multiplied by the zoomed width or height and truncated. For
				// example, (0.8, 1) in a 50×40 frame lands at (x+40, y+40).
				curve[i] = new Point(x + (int)(points[i].X * width), y + (int)(points[i].Y * height));
			}
			g.FillPolygon(fillBrush, curve);
			g.DrawPolygon(linePen, curve);
			if (angle != 0f)
			{
				ResetRotate(g);
			}
		}

		public override キャンバス図形 複製()
		{
			フリーフォーム図形 shape = new フリーフォーム図形(ShapeType, parent);
			shape.Copy(this);
			// The array is cloned so that later changes to one shape's vertices do not change the
			// other's.
			shape.points = (PointF[])points.Clone();
			return shape;
		}
	}
}
