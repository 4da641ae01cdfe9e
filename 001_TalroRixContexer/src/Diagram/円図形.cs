/*
 * Draws an ellipse inscribed in the frame. Hit testing is overridden so that only points inside
 * that ellipse count, not the whole bounding box.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace TalroRix.Contexer.Diagram
{
	/// <summary>
	/// 円 (枠に内接する楕円)。
	/// </summary>
	public class 円図形 : キャンバス図形
	{
		public 円図形(ShapeType shapeType, ICanvasContainer parent)
			: base(shapeType, parent)
		{
		}

		//ヒットテスト (楕円の内側)
		public override bool IsOn(Point point)
		{
			// Hidden shapes and frames with no width or height never hit; this check also keeps a
			// zero radius out of the division below.
			if (!表示 || size.Width <= 0 || size.Height <= 0)
			{
				return false;
			}
			double rx = size.Width / 2.0, ry = size.Height / 2.0;
			double dx = point.X - (location.X + rx), dy = point.Y - (location.Y + ry);
			// The test uses the stored, unzoomed location and size. For a 100×50 frame at (0,0),
			// the radii are 50 and 25. The point (90,25) gives 0.64 and hits; (95,5) gives 0.81 +
			// 0.64 = 1.45 and misses.
			return (dx * dx) / (rx * rx) + (dy * dy) / (ry * ry) <= 1.0;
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
			g.FillEllipse(fillBrush, x, y, width, height);
			g.DrawEllipse(linePen, x, y, width, height);
			if (angle != 0f)
			{
				ResetRotate(g);
			}
		}

		public override キャンバス図形 複製()
		{
			円図形 shape = new 円図形(ShapeType, parent);
			shape.Copy(this);
			return shape;
		}
	}
}
