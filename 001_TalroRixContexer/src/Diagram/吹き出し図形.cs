/*
 * Draws a speech balloon: a rectangle with a triangular pointer leaving its bottom edge. The
 * pointer aims at the centre of 指示部品, or at a fixed point below and to the left when none is set.
 * Body and pointer form one path, so a single fill and border cover both. 複製 shares the 指示部品
 * reference.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace TalroRix.Contexer.Diagram
{
	/// <summary>
	/// 吹き出し。四角形から、指示部品 (なければ左下) に向けて三角の口を出します。
	/// </summary>
	public class 吹き出し図形 : キャンバス図形
	{
		public 吹き出し図形(ShapeType shapeType, ICanvasContainer parent)
			: base(shapeType, parent)
		{
			背景色 = Color.LightYellow;
		}

		//吹き出しが指す図形
		public キャンバス図形 指示部品 { get; set; }

		public override void Paint(Graphics g, Point offset)
		{
			// 口の先: 指示部品の中心 (この図形の入れ物の座標)、なければ左下の外側
			Point tip;
			if (指示部品 != null)
			{
				Point center = GetCenterAbsolute(指示部品);
				// The container's GetAbsolute(Point.Empty) is subtracted from the target's centre,
				// so the tip is relative to the container like location and can go through the
				// same Zooming.
				Point origin = parent.GetAbsolute(Point.Empty);
				tip = new Point(center.X - origin.X, center.Y - origin.Y);
			}
			else
			{
				// The default tip sits a quarter width left of the frame and half a height below
				// it. For example, a frame at (100,100) sized 80×40 puts the tip at (80,160).
				tip = new Point(location.X - size.Width / 4, location.Y + size.Height + size.Height / 2);
			}
			Zooming(ref tip, offset);
			int x = location.X, y = location.Y;
			int width = size.Width, height = size.Height;
			Zooming(ref x, ref y, ref width, ref height, offset);
			// 口の付け根は、下辺の左寄りの 1/4 幅
			int baseLeft = x + width / 8;
			// The pointer base starts an eighth of the width in from the left and is a quarter
			// wide; for a width of 80 it spans x+10 to x+30.
			int baseRight = baseLeft + width / 4;
			using (GraphicsPath path = new GraphicsPath())
			{
				// The path goes along the top, down the right side, back along the bottom to the
				// pointer, out to the tip and back, then along the rest of the bottom; CloseFigure
				// adds the left edge.
				path.AddLine(x, y, x + width, y);
				path.AddLine(x + width, y, x + width, y + height);
				path.AddLine(x + width, y + height, baseRight, y + height);
				path.AddLine(baseRight, y + height, tip.X, tip.Y);
				path.AddLine(tip.X, tip.Y, baseLeft, y + height);
				path.AddLine(baseLeft, y + height, x, y + height);
				path.CloseFigure();
				g.FillPath(fillBrush, path);
				g.DrawPath(linePen, path);
			}
		}

		public override キャンバス図形 複製()
		{
			吹き出し図形 shape = new 吹き出し図形(ShapeType, parent);
			shape.Copy(this);
			shape.指示部品 = 指示部品;
			return shape;
		}
	}
}
