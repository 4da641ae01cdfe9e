/*
 * Draws a document with its top-right corner folded. A five-point outline is filled and outlined,
 * and then the crease is drawn as two extra segments. When an angle is set, rotation is applied
 * around the drawing and reset afterwards.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace TalroRix.Contexer.Diagram
{
	/// <summary>
	/// IVI の「情報」。右上の角を折った書類の形です。
	/// </summary>
	public class IVI情報図形 : キャンバス図形
	{
		public IVI情報図形(ShapeType shapeType, ICanvasContainer parent)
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
			// The fold is a quarter of the shorter edge. For an 80×120 frame it is 20, so the top
			// edge stops at x+60 and the right edge starts at y+20.
			int fold = Math.Min(width, height) / 4;
			Point[] points = new Point[] {
				new Point(x, y), new Point(x + width - fold, y), new Point(x + width, y + fold),
				new Point(x + width, y + height), new Point(x, y + height),
			};
			g.FillPolygon(fillBrush, points);
			g.DrawPolygon(linePen, points);
			// The crease runs from the end of the top edge straight down and then across to the
			// right edge, which outlines the folded flap.
			g.DrawLines(linePen, new Point[] { new Point(x + width - fold, y), new Point(x + width - fold, y + fold), new Point(x + width, y + fold) });
			if (angle != 0f)
			{
				ResetRotate(g);
			}
		}

		public override キャンバス図形 複製()
		{
			IVI情報図形 shape = new IVI情報図形(ShapeType, parent);
			shape.Copy(this);
			return shape;
		}
	}
}
