/*
 * Draws a stick figure inside the shape's zoomed bounds, rotating the graphics first when the
 * angle is non-zero and resetting it afterwards; 複製 builds a new instance and fills it through
 * Copy.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace TalroRix.Contexer.Diagram
{
	/// <summary>
	/// 役者 (人の形)。頭・胴・腕・脚を枠いっぱいに描きます。
	/// </summary>
	public class 役者図形 : キャンバス図形
	{
		public 役者図形(ShapeType shapeType, ICanvasContainer parent)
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
			// The head is a third of the height but never wider than the box: for a 30×90 box it
			// is 30 across, the neck is at y+30, the hip at y+60 and the arm line at y+40.
			int head = Math.Min(width, height / 3);
			int centerX = x + width / 2;
			int neck = y + head;
			int hip = y + height * 2 / 3;
			g.FillEllipse(fillBrush, centerX - head / 2, y, head, head);
			g.DrawEllipse(linePen, centerX - head / 2, y, head, head);
			g.DrawLine(linePen, centerX, neck, centerX, hip);
			g.DrawLine(linePen, x, neck + (hip - neck) / 3, x + width, neck + (hip - neck) / 3);
			g.DrawLine(linePen, centerX, hip, x, y + height);
			g.DrawLine(linePen, centerX, hip, x + width, y + height);
			if (angle != 0f)
			{
				ResetRotate(g);
			}
		}

		public override キャンバス図形 複製()
		{
			役者図形 shape = new 役者図形(ShapeType, parent);
			shape.Copy(this);
			return shape;
		}
	}
}
