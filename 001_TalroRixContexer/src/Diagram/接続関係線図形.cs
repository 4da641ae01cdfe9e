/*
 * Only the line geometry of 関係線図形 is replaced: the path runs horizontally to the midpoint X,
 * vertically to the end's Y, then horizontally to the end, so (0,0)→(100,40) bends at x=50.
 */
using System;
using System.Drawing;

namespace TalroRix.Contexer.Diagram
{
	/// <summary>
	/// 接続線。関係線を、横・縦・横の直角に折れた線で引きます。
	/// </summary>
	public class 接続関係線図形 : 関係線図形
	{
		public 接続関係線図形(ShapeType shapeType, ICanvasContainer parent)
			: base(shapeType, parent)
		{
		}

		protected override void DrawLine(Graphics g, Pen pen, Point start, Point end)
		{
			int middle = (start.X + end.X) / 2;
			g.DrawLines(pen, new Point[] {
				start, new Point(middle, start.Y), new Point(middle, end.Y), end,
			});
		}

		public override キャンバス図形 複製()
		{
			接続関係線図形 shape = new 接続関係線図形(ShapeType, parent);
			CopyLine(shape);
			return shape;
		}
	}
}
