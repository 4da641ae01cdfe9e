/*
 * A container shape that accepts child shapes. Render paints its filled, outlined rectangle and
 * then calls base.Render, so anything the base draws appears above the background. 複製 copies the
 * accept flag and duplicates each child into the new group.
 */
using System;
using System.Drawing;

namespace TalroRix.Contexer.Diagram
{
	/// <summary>
	/// グループ。背景と枠を描き、その上に中の図形を描きます。図形を落とすと中に入ります。
	/// </summary>
	public class グループ図形 : 子キャンバス
	{
		public グループ図形(ShapeType shapeType, ICanvasContainer parent)
			: base(shapeType, parent)
		{
			IsAcceptChildren = true;
		}

		public override void Render(Graphics g, Point offset)
		{
			Paint(g, offset);
			base.Render(g, offset);
		}

		//グループ自身 (背景と枠) を描く
		public override void Paint(Graphics g, Point offset)
		{
			int x = location.X, y = location.Y;
			int width = size.Width, height = size.Height;
			Zooming(ref x, ref y, ref width, ref height, offset);
			if (angle != 0f)
			{
				ApplyRotate(g, width, height, offset);
			}
			g.FillRectangle(fillBrush, x, y, width, height);
			g.DrawRectangle(linePen, x, y, width, height);
			if (angle != 0f)
			{
				ResetRotate(g);
			}
		}

		public override キャンバス図形 複製()
		{
			グループ図形 shape = new グループ図形(ShapeType, parent);
			shape.Copy(this);
			// The flag is copied explicitly, so the copy accepts children exactly when the
			// original does.
			shape.IsAcceptChildren = IsAcceptChildren;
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
