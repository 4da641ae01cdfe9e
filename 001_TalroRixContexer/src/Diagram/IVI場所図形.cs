/*
 * A container shape drawn as a frame with a heading tab at its top-left, and it accepts child
 * shapes. Render paints the frame and then calls base.Render. 複製 makes a deep copy: each child is
 * duplicated, attached to the new shape and added to it.
 */
using System;
using System.Drawing;

namespace TalroRix.Contexer.Diagram
{
	/// <summary>
	/// IVI の「場所」。左上に見出しの札がある枠で、中に図形 (モノ・情報・機能) を入れられます。
	/// </summary>
	public class IVI場所図形 : 子キャンバス
	{
		public IVI場所図形(ShapeType shapeType, ICanvasContainer parent)
			: base(shapeType, parent)
		{
			IsAcceptChildren = true;
		}

		public override void Render(Graphics g, Point offset)
		{
			// Painting first means whatever base.Render draws lands on top of the frame and is not
			// hidden by its fill.
			Paint(g, offset);
			base.Render(g, offset);
		}

		//場所自身 (札・背景・枠) を描く
		public override void Paint(Graphics g, Point offset)
		{
			int x = location.X, y = location.Y;
			int width = size.Width, height = size.Height;
			Zooming(ref x, ref y, ref width, ref height, offset);
			if (angle != 0f)
			{
				ApplyRotate(g, width, height, offset);
			}
			// 札は幅の 1/3、高さは全体の 1/8
			int tabWidth = width / 3;
			// The tab is an eighth of the height, but never less than 4. For example, a 90×80
			// frame gives a 30×10 tab, and the body below it spans 90×70.
			int tabHeight = Math.Max(4, height / 8);
			g.FillRectangle(fillBrush, x, y, tabWidth, tabHeight);
			g.DrawRectangle(linePen, x, y, tabWidth, tabHeight);
			g.FillRectangle(fillBrush, x, y + tabHeight, width, height - tabHeight);
			g.DrawRectangle(linePen, x, y + tabHeight, width, height - tabHeight);
			if (angle != 0f)
			{
				ResetRotate(g);
			}
		}

		public override キャンバス図形 複製()
		{
			IVI場所図形 shape = new IVI場所図形(ShapeType, parent);
			shape.Copy(this);
			shape.IsAcceptChildren = IsAcceptChildren;
			// Children are duplicated one by one rather than shared, so changing the copy's
			// children leaves the original's untouched.
			foreach (キャンバス図形 child in shapes)
			{
				キャンバス図形 copy = child.複製();
				copy.SetCanvasChart(shape);
				shape.AddShape(copy);
			}
			return shape;
		}
	}
}
