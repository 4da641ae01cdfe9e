/*
 * Draws a database cylinder. A single path joins the lower half of the top ellipse, the right
 * side, the lower half of the bottom ellipse and, by closing, the left side. The path is filled
 * and outlined, and then the full top ellipse is outlined over it.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace TalroRix.Contexer.Diagram
{
	/// <summary>
	/// ドラム (データベースの円筒)。上下の楕円を側面の線でつなぎます。
	/// </summary>
	public class ドラム図形 : キャンバス図形
	{
		public ドラム図形(ShapeType shapeType, ICanvasContainer parent)
			: base(shapeType, parent)
		{
		}

		//従属部品 (このドラムが属する図形)
		public キャンバス図形 従属部品 { get; set; }

		public override void Paint(Graphics g, Point offset)
		{
			int x = location.X, y = location.Y;
			int width = size.Width, height = size.Height;
			Zooming(ref x, ref y, ref width, ref height, offset);
			if (angle != 0f)
			{
				ApplyRotate(g, width, height, offset);
			}
			// The ellipse height is a fifth of the shape's height, but at least 2. For example, a
			// height of 100 gives 20, so the straight side runs from y+10 to y+90.
			int ellipse = Math.Max(2, height / 5);
			using (GraphicsPath path = new GraphicsPath())
			{
				path.AddArc(x, y, width, ellipse, 180, -180);
				path.AddLine(x + width, y + ellipse / 2, x + width, y + height - ellipse / 2);
				path.AddArc(x, y + height - ellipse, width, ellipse, 0, 180);
				path.CloseFigure();
				g.FillPath(fillBrush, path);
				g.DrawPath(linePen, path);
			}
			// The full top ellipse is drawn after the body because the path contains only its
			// lower half; this adds the back rim.
			g.DrawEllipse(linePen, x, y, width, ellipse);
			if (angle != 0f)
			{
				ResetRotate(g);
			}
		}

		public override キャンバス図形 複製()
		{
			ドラム図形 shape = new ドラム図形(ShapeType, parent);
			shape.Copy(this);
			return shape;
		}
	}
}
