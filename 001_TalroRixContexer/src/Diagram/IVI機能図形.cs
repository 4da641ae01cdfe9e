/*
 * Draws a hexagon whose left and right tips sit at mid-height on the frame edges. The hexagon is
 * filled and then outlined in the zoomed, optionally rotated frame, and 複製 duplicates it through
 * Copy.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace TalroRix.Contexer.Diagram
{
	/// <summary>
	/// IVI の「機能」。左右のとがった六角形です。
	/// </summary>
	public class IVI機能図形 : キャンバス図形
	{
		public IVI機能図形(ShapeType shapeType, ICanvasContainer parent)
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
			// The tip inset is a quarter of the width, capped at half the height. For example,
			// 200×40 gives min(50, 20) = 20, so the top and bottom edges run from x+20 to x+180
			// and the tips are at (x, y+20) and (x+200, y+20).
			int point = Math.Min(width / 4, height / 2);
			Point[] points = new Point[] {
				new Point(x + point, y), new Point(x + width - point, y), new Point(x + width, y + height / 2),
				new Point(x + width - point, y + height), new Point(x + point, y + height), new Point(x, y + height / 2),
			};
			g.FillPolygon(fillBrush, points);
			g.DrawPolygon(linePen, points);
			if (angle != 0f)
			{
				ResetRotate(g);
			}
		}

		public override キャンバス図形 複製()
		{
			IVI機能図形 shape = new IVI機能図形(ShapeType, parent);
			shape.Copy(this);
			return shape;
		}
	}
}
