/*
 * Implements a WinForms surface that keeps an ordered list of shapes, where later entries are
 * drawn on top, and paints them scaled by a zoom factor and shifted by the scroll position. Mouse
 * handling works in unzoomed canvas coordinates via ToCanvasPoint: a press hit-tests from the top
 * down and records where a drag starts, a move shifts the selected shape by the pointer delta, and
 * a release either drops the moved shape into the topmost accepting container under the pointer or
 * counts as a click. The ICanvasContainer methods reorder the list and then Renumber keeps each
 * shape's 順番 equal to its index. The selected, dragging, moved, dragStart and dragOrigin fields
 * carry state from one mouse event to the next.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace TalroRix.Contexer
{
	/// <summary>
	/// 図形を描く面。図形の一覧を持ち、倍率をかけて描き、マウスで図形を選んで動かします。
	/// 動かした図形を、図形を受け入れる入れ物 (ICanvasParent) の上に落とすとその中に移ります。
	/// </summary>
	public class キャンバス : UserControl, ICanvasContainer
	{
		/// <summary>
		/// Z-order list: index 0 is painted first and is the bottom shape. Hit-testing and dropping
		/// walk it from the end.
		/// </summary>
		List<キャンバス図形> shapes = new List<キャンバス図形>();
		CanvasChart chart;
		/// <summary>
		/// Width and height are scaled separately. The setter also resizes the scroll area, because
		/// that area is measured in zoomed pixels.
		/// </summary>
		SizeF zoomFactor = new SizeF(1f, 1f);
		Font font;
		/// <summary>
		/// Set on mouse-down, which sets it to null when the press misses every shape. ClearShapes
		/// and Remove also reset it.
		/// </summary>
		キャンバス図形 selected;
		//ドラッグ中の図形の元の位置と、押した点 (倍率をかける前の座標)
		Point dragOrigin;
		/// <summary>
		/// Point pressed at drag start, in unzoomed canvas coordinates, so dividing out the zoom is
		/// not needed when computing the drag delta.
		/// </summary>
		Point dragStart;
		/// <summary>
		/// Only a left-button press sets this, so other buttons select a shape but never move it.
		/// </summary>
		bool dragging;
		/// <summary>
		/// Tells a real drag apart from a press-and-release. OnMouseUp treats a release without
		/// movement as a click.
		/// </summary>
		bool moved;

		public キャンバス(CanvasChart chart)
		{
			this.chart = chart;
			this.font = Control.DefaultFont;
			this.DoubleBuffered = true;
			this.BackColor = Color.White;
			// The scrollable extent comes from AutoScrollMinSize, which UpdateScrollSize sets.
			this.AutoScroll = true;
		}

		//この面を持つ図 (ダイアグラム) の画面
		public CanvasChart Chart
		{
			get { return chart; }
		}

		//表示倍率 (横・縦)
		public SizeF ZoomFactor
		{
			get { return zoomFactor; }
			set
			{
				zoomFactor = value;
				UpdateScrollSize();
				Invalidate();
			}
		}

		public Font フォント
		{
			get { return font; }
			set
			{
				font = value;
				Invalidate();
			}
		}

		//描く図形 (後ろほど前面)
		internal List<キャンバス図形> ShapeList
		{
			get { return shapes; }
		}

		//選ばれている図形
		internal キャンバス図形 SelectedShape
		{
			get { return selected; }
		}

		//図形を最前面に加える
		internal void AddShape(キャンバス図形 shape)
		{
			// Adding the same shape again leaves a single entry in the list.
			if (!shapes.Contains(shape))
			{
				shapes.Add(shape);
			}
			shape.順番 = shapes.Count - 1;
			UpdateScrollSize();
			Invalidate();
		}

		//図形をすべて取り除く
		internal void ClearShapes()
		{
			shapes.Clear();
			selected = null;
			dragging = false;
			UpdateScrollSize();
			Invalidate();
		}

		//図形の種類を名前 (図形データの種別名) から探す。なければnull。
		public ShapeType FindByName(string name)
		{
			if (name == null)
			{
				return null;
			}
			// Linear scan of the chart's shape types; the first type whose CheckShapeId accepts
			// the name wins.
			foreach (ShapeType type in chart.ShapeTypeList)
			{
				if (type.CheckShapeId(name))
				{
					return type;
				}
			}
			return null;
		}

		//図形のある範囲を描き直す
		public void Invalidate(キャンバス図形 shape)
		{
			// A shape inside a container keeps 位置 relative to its parent, so it is converted to
			// canvas coordinates first. Top-level shapes need no conversion.
			Point absolute = shape.親 == null ? shape.位置 : shape.親.GetAbsolute(shape.位置);
			Rectangle rect = new Rectangle(
				CanvasChart.Zooming(absolute.X, zoomFactor.Width) + AutoScrollPosition.X,
				CanvasChart.Zooming(absolute.Y, zoomFactor.Height) + AutoScrollPosition.Y,
				CanvasChart.Zooming(shape.Width, zoomFactor.Width),
				CanvasChart.Zooming(shape.Height, zoomFactor.Height));
			// 線の太さ・矢印・選択枠の分を広げる
			rect.Inflate((int)shape.太さ + 8, (int)shape.太さ + 8);
			// Only the shape's inflated area is repainted, not the whole control.
			Invalidate(rect);
		}

		void ICanvasContainer.SetMostTop(キャンバス図形 shape)
		{
			// Remove returns false for a shape that is not top-level on this canvas, so such a
			// shape is left untouched.
			if (shapes.Remove(shape))
			{
				shapes.Add(shape);
				Renumber();
			}
		}

		void ICanvasContainer.SetMostBottom(キャンバス図形 shape)
		{
			if (shapes.Remove(shape))
			{
				shapes.Insert(0, shape);
				Renumber();
			}
		}

		void ICanvasContainer.MoveOrderAfter(キャンバス図形 shape, キャンバス図形 target)
		{
			// If target is not in the list, or is the shape itself (it was just removed), IndexOf
			// returns -1 and the shape goes to the end, i.e. the top.
			shapes.Remove(shape);
			int index = shapes.IndexOf(target);
			if (index == -1)
			{
				shapes.Add(shape);
			}
			else
			{
				shapes.Insert(index + 1, shape);
			}
			Renumber();
		}

		public キャンバス GetCanvas()
		{
			return this;
		}

		public void AutoRedraw()
		{
			Invalidate();
		}

		//キャンバス上の座標はそのまま
		public Point GetAbsolute(Point child)
		{
			// Canvas coordinates are already absolute, so a child's point is returned unchanged.
			return child;
		}

		public void Remove(キャンバス図形 図形)
		{
			// Only top-level shapes are removed here. The selection is cleared when it pointed at
			// the removed shape.
			if (shapes.Remove(図形))
			{
				if (selected == 図形)
				{
					selected = null;
				}
				Invalidate();
			}
		}

		//キャンバスは図形ではないので、どの図形の祖先でもない
		public bool IsAncestor(キャンバス図形 shape)
		{
			return false;
		}

		//座標 (倍率をかける前) にある最前面の図形。入れ物の中はその中の図形を返す。
		public キャンバス図形 GetShape(Point point)
		{
			// Scans from the top down, so the frontmost visible shape under the point wins. A
			// container asks its own children first and returns itself when none of them is hit.
			for (int i = shapes.Count - 1; i >= 0; i--)
			{
				キャンバス図形 shape = shapes[i];
				if (shape.表示 && shape.IsOn(point))
				{
					if (shape is ICanvasContainer)
					{
						return ((ICanvasContainer)shape).GetShape(point) ?? shape;
					}
					return shape;
				}
			}
			return null;
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			Graphics g = e.Graphics;
			g.SmoothingMode = SmoothingMode.AntiAlias;
			Point offset = AutoScrollPosition;
			// The loop runs over a copy, so changes to the list during Render cannot break the
			// enumeration.
			foreach (キャンバス図形 shape in shapes.ToArray())
			{
				if (shape.表示)
				{
					shape.Render(g, offset);
				}
			}
			if (selected != null && selected.表示)
			{
				// The dashed selection frame is drawn after all shapes so it stays on top, 3
				// pixels outside the shape's zoomed bounds.
				Point absolute = selected.親.GetAbsolute(selected.位置);
				Rectangle rect = new Rectangle(
					CanvasChart.Zooming(absolute.X, zoomFactor.Width) + offset.X,
					CanvasChart.Zooming(absolute.Y, zoomFactor.Height) + offset.Y,
					CanvasChart.Zooming(selected.Width, zoomFactor.Width),
					CanvasChart.Zooming(selected.Height, zoomFactor.Height));
				rect.Inflate(3, 3);
				using (Pen pen = new Pen(SystemColors.Highlight))
				{
					pen.DashStyle = DashStyle.Dash;
					g.DrawRectangle(pen, rect);
				}
			}
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown(e);
			// Takes keyboard focus so later key input goes to the canvas.
			Focus();
			Point point = ToCanvasPoint(e.Location);
			キャンバス図形 shape = GetShape(point);
			// Selection flags are reset only for top-level shapes, and only when the clicked shape
			// differs from the current one.
			if (selected != shape)
			{
				foreach (キャンバス図形 each in shapes)
				{
					each.IsSelected = false;
				}
				selected = shape;
				Invalidate();
			}
			if (shape == null)
			{
				return;
			}
			shape.IsSelected = true;
			shape.OnMouseDown(e);
			if (e.Button == MouseButtons.Left)
			{
				dragging = true;
				moved = false;
				dragStart = point;
				// Example: press at (100,50) on a shape at (30,30), then move to (110,45). That
				// gives dx=10 and dy=-5, so the new 位置 is (40,25).
				dragOrigin = shape.位置;
			}
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);
			if (selected == null)
			{
				return;
			}
			selected.OnMouseMove(e);
			if (!dragging)
			{
				return;
			}
			Point point = ToCanvasPoint(e.Location);
			int dx = point.X - dragStart.X, dy = point.Y - dragStart.Y;
			// A move back to the start point does nothing and leaves moved unchanged.
			if (dx == 0 && dy == 0)
			{
				return;
			}
			moved = true;
			selected.位置 = new Point(dragOrigin.X + dx, dragOrigin.Y + dy);
			Invalidate();
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			base.OnMouseUp(e);
			if (selected == null)
			{
				return;
			}
			キャンバス図形 shape = selected;
			bool wasDragging = dragging;
			// The drag ends before the shape's own handler runs. A release with no movement falls
			// through to OnClicked.
			dragging = false;
			shape.OnMouseUp(e);
			if (wasDragging && moved)
			{
				// The shape may change parent first; only then does the chart store the final
				// position, and the scroll extent is recomputed to match.
				DropInto(shape, ToCanvasPoint(e.Location));
				chart.StorePosition(shape);
				UpdateScrollSize();
				Invalidate();
			}
			else
			{
				shape.OnClicked(EventArgs.Empty);
			}
		}

		//動かした図形を、落とした所にある入れ物 (図形を受け入れるもの) に移す
		void DropInto(キャンバス図形 shape, Point point)
		{
			// Topmost candidates first. The loop skips the dragged shape itself, non-containers,
			// containers that refuse children, hidden shapes and shapes not under the drop point.
			for (int i = shapes.Count - 1; i >= 0; i--)
			{
				ICanvasParent target = shapes[i] as ICanvasParent;
				if (target == null || shapes[i] == shape || !target.IsAcceptChildren || !shapes[i].表示 || !shapes[i].IsOn(point))
				{
					continue;
				}
				// 自分の中の入れ物には移さない (MoveToMe が確かめる)
				target.MoveToMe(shape);
				// Only the first matching container receives the shape. A drop over empty area
				// leaves it where it was moved.
				return;
			}
		}

		//画面の座標を、倍率をかける前のキャンバスの座標にする
		Point ToCanvasPoint(Point location)
		{
			// AutoScrollPosition is negative once scrolled, so subtracting it adds the scrolled
			// distance. Example: mouse y=60 with scroll y=-40 gives 100 before the zoom is divided
			// out.
			return new Point(
				キャンバス図形.Unzoom(location.X - AutoScrollPosition.X, zoomFactor.Width),
				キャンバス図形.Unzoom(location.Y - AutoScrollPosition.Y, zoomFactor.Height));
		}

		void Renumber()
		{
			// After any reorder, each shape's 順番 equals its list index again.
			for (int i = 0; i < shapes.Count; i++)
			{
				shapes[i].順番 = i;
			}
			Invalidate();
		}

		//図形がすべて見えるようにスクロール範囲を合わせる
		void UpdateScrollSize()
		{
			int right = 0, bottom = 0;
			foreach (キャンバス図形 shape in shapes)
			{
				right = Math.Max(right, shape.横 + shape.Width);
				bottom = Math.Max(bottom, shape.縦 + shape.Height);
			}
			// Adds a 20-unit margin past the furthest right and bottom edges, then applies the
			// zoom.
			AutoScrollMinSize = new Size(CanvasChart.Zooming(right + 20, zoomFactor.Width), CanvasChart.Zooming(bottom + 20, zoomFactor.Height));
		}
	}
}
