/*
 * Holds an ordered list of child shapes inside a diagram shape. Children are drawn in list order
 * within this shape's zoomed and rotated frame, and hit-tested in reverse order so the child drawn
 * last wins. The z-order operations reorder the list and rewrite 順番 on the moved entries to match
 * their indexes. Canvas lookup, redraw requests, the zoom factor and ancestry checks are passed up
 * through parent. MoveToMe reparents a shape and keeps it where it was on screen by turning its
 * absolute position into coordinates relative to this container.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;

namespace TalroRix.Contexer.Diagram;

public abstract class 子キャンバス : キャンバス図形, ICanvasContainer, ICanvasParent
{
	/// <summary>
	/// Paint order: index 0 is drawn first, at the bottom, and the last entry is drawn last and
	/// tested first by GetShape.
	/// </summary>
	protected List<キャンバス図形> shapes = new List<キャンバス図形>();

	protected Font font = System.Windows.Forms.Control.DefaultFont;

	/// <summary>
	/// Set to null whenever フォント is assigned; the constructor starts it as the parent's font.
	/// </summary>
	protected Font drawFont;

	private bool acceptChildren;

	public List<キャンバス図形> ShapeList => shapes;

	public Image 図形画像
	{
		get
		{
			// DoPaint offsets rendering by this shape's own zoomed location, so the shape lands at
			// the bitmap's top-left corner.
			Bitmap image = new Bitmap(size.Width, size.Height);
			Graphics g = Graphics.FromImage(image);
			DoPaint(g);
			return image;
		}
	}

	public Font フォント
	{
		get
		{
			return font;
		}
		set
		{
			font = value;
			drawFont = null;
		}
	}

	/// <summary>
	/// Not stored here: each read walks up to the parent's value.
	/// </summary>
	public virtual SizeF ZoomFactor => parent.ZoomFactor;

	public virtual Color 既定線色 => Color.Black;

	public virtual Color 既定背景色 => Color.White;

	public virtual Color 既定文字色 => Color.Black;

	public bool IsAcceptChildren
	{
		get
		{
			return acceptChildren;
		}
		set
		{
			acceptChildren = value;
		}
	}

	public 子キャンバス(ShapeType shapeType, ICanvasContainer parent)
		: base(shapeType, parent)
	{
		font = parent.フォント;
		drawFont = font;
		size = new Size(150, 150);
	}

	void ICanvasContainer.SetMostTop(キャンバス図形 shape)
	{
		// Moving an entry to the end makes it topmost, and only indexes from its old slot to the
		// end shift. For example, moving B in [A,B,C,D] gives [A,C,D,B], and 1..3 are renumbered.
		// A shape that is not in the list is ignored.
		int num = shapes.IndexOf(shape);
		if (num != -1)
		{
			shapes.RemoveAt(num);
			shapes.Add(shape);
			RenumberShapes(num, shapes.Count - 1);
		}
	}

	void ICanvasContainer.SetMostBottom(キャンバス図形 shape)
	{
		int num = shapes.IndexOf(shape);
		if (num != -1)
		{
			shapes.RemoveAt(num);
			// Inserting at 0 pushes every entry that sat before the old index up by one, so only
			// 0..num need renumbering.
			shapes.Insert(0, shape);
			RenumberShapes(0, num);
		}
	}

	void ICanvasContainer.MoveOrderAfter(キャンバス図形 shape, キャンバス図形 target)
	{
		// The shape is removed first so that the target's index is computed without it. If the
		// target is missing or last, the shape is appended. The whole list is then renumbered.
		shapes.Remove(shape);
		int num = shapes.IndexOf(target);
		if (num == -1 || num == shapes.Count - 1)
		{
			shapes.Add(shape);
		}
		else
		{
			shapes.Insert(num + 1, shape);
		}
		RenumberShapes(0, shapes.Count - 1);
	}

	private void RenumberShapes(int from, int to)
	{
		// The upper bound is inclusive.
		for (int i = from; i < to + 1; i++)
		{
			shapes[i].順番 = i;
		}
	}

	キャンバス ICanvasContainer.GetCanvas()
	{
		return parent.GetCanvas();
	}

	void ICanvasContainer.AutoRedraw()
	{
		parent.AutoRedraw();
	}

	public override void Render(Graphics g, Point offset)
	{
		int x = location.X;
		int y = location.Y;
		int width = Width;
		int height = Height;
		// The zoomed top-left corner becomes the origin passed to the children, so child locations
		// are relative to this container.
		Zooming(ref x, ref y, ref width, ref height, offset);
		Point offset2 = new Point(x, y);
		// Rotation is applied before the children are drawn and reset afterwards, so all children
		// turn together with this shape.
		if (angle != 0f)
		{
			ApplyRotate(g, width, height, offset);
		}
		for (int i = 0; i < shapes.Count; i++)
		{
			キャンバス図形 child = shapes[i];
			if (child.表示)
			{
				child.Render(g, offset2);
			}
		}
		if (angle != 0f)
		{
			ResetRotate(g);
		}
	}

	public override bool IsOn(Point point)
	{
		if (!表示)
		{
			return false;
		}
		if (angle != 0f)
		{
			// The point is rotated back around 位置 so that the rectangle test below can ignore
			// rotation. All four edges count as inside.
			point = キャンバス図形.TurnPoint(位置, point, 0f - angle);
		}
		int x = location.X;
		int y = location.Y;
		if (point.X < x || point.Y < y || (x + 大きさ.Width < point.X) || (y + 大きさ.Height < point.Y))
		{
			return false;
		}
		return true;
	}

	public void MoveToMe(キャンバス図形 shape)
	{
		// Skips shapes that are already children, and shapes that are this container or one of its
		// ancestors, which would form a cycle. 絶対位置 is read before SetCanvasChart changes the
		// parent chain.
		if (shape.親 != this && !IsAncestor(shape))
		{
			shape.親.Remove(shape);
			Point point = shape.絶対位置;
			shape.SetCanvasChart(this);
			if (!shapes.Contains(shape))
			{
				shapes.Add(shape);
				OnChangedChildren();
				// Example: absolute (300,200) with this container at (100,50) becomes (200,150).
				shape.位置 = new Point(point.X - location.X, point.Y - location.Y);
			}
		}
	}

	public bool IsAncestor(キャンバス図形 shape)
	{
		if (shape == this)
		{
			return true;
		}
		// True when shape is this container or any container above it in the parent chain.
		return parent.IsAncestor(shape);
	}

	internal override void RefreshShapes()
	{
		for (int i = 0; i < shapes.Count; i++)
		{
			キャンバス図形 child = shapes[i];
			if (child.表示)
			{
				child.RefreshShapes();
			}
		}
	}

	public void AddShape(キャンバス図形 item)
	{
		if (item == null)
		{
			return;
		}
		// A repeated add leaves the list unchanged but still sets 順番 and requests a redraw.
		if (!shapes.Contains(item))
		{
			shapes.Add(item);
		}
		int count = shapes.Count;
		item.順番 = count;
		((ICanvasContainer)this).AutoRedraw();
	}

	public void DoPaint(Graphics g)
	{
		int x = location.X;
		int y = location.Y;
		int width = size.Width;
		int height = size.Height;
		Zooming(ref x, ref y, ref width, ref height, Point.Empty);
		// The negated zoomed location as offset moves this shape to the image origin.
		Render(g, new Point(-x, -y));
	}

	public void Remove(キャンバス図形 図形)
	{
		bool flag = shapes.Contains(図形);
		shapes.Remove(図形);
		// OnChangedChildren fires only if the shape was actually in the list.
		if (flag)
		{
			OnChangedChildren();
		}
	}

	public Point GetAbsolute(Point child)
	{
		// Each level adds its own location, and the recursion ends at a container with no parent.
		Point point = new Point(location.X + child.X, location.Y + child.Y);
		if (parent != null)
		{
			return parent.GetAbsolute(point);
		}
		return point;
	}

	protected virtual Point GetRelative(Point point)
	{
		SizeF kEISUU = ZoomFactor;
		return new Point(キャンバス図形.Unzoom(point.X - X, kEISUU.Width), キャンバス図形.Unzoom(point.Y - Y, kEISUU.Height));
	}

	protected virtual void OnChangedChildren()
	{
	}

	internal override void LoadProperties(ModelBuilder data)
	{
		base.LoadProperties(data);
		// IsAcceptChildren is kept as it was unless the record value converts to a boolean.
		if (Model.TryCastBoolean(Record[data.diagramAcceptChildren], out var value))
		{
			IsAcceptChildren = value;
		}
	}

	public virtual キャンバス図形 GetShape(Point point)
	{
		Point point2 = GetRelative(point);
		// Searches from the topmost child down, using the point made relative to this container. A
		// hit on a container child is passed on to that child's GetShape. If no child is hit, this
		// shape is returned when the point lies inside it, otherwise null.
		for (int num = shapes.Count - 1; num > -1; num--)
		{
			キャンバス図形 child = shapes[num];
			if (child.表示 && child.IsOn(point2))
			{
				if (child is ICanvasContainer)
				{
					child = (child as ICanvasContainer).GetShape(point2);
				}
				return child;
			}
		}
		if (IsOn(point))
		{
			return this;
		}
		return null;
	}
}
