/*
 * Draws a relation line whose end points come from the linked start and end shapes when set,
 * otherwise from the box's top-left and bottom-right corners. Paint resolves the end points, zooms
 * them, clones the pen to add arrow caps and hands off to the overridable DrawLine. IsOn uses the
 * same end points for a hit test within 4 units. CopyLine carries the caps and the linked shapes
 * by reference.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace TalroRix.Contexer.Diagram
{
	/// <summary>
	/// 関係線 (直線・矢印)。開始部品と終了部品があればその間を、なければ枠の左上から右下へ線を引きます。
	/// 線の端は始点形状・終点形状 (矢印) で描きます。
	/// </summary>
	public class 関係線図形 : キャンバス図形
	{
		LineCapType startCap = LineCapType.なし;
		LineCapType endCap = LineCapType.なし;

		public 関係線図形(ShapeType shapeType, ICanvasContainer parent)
			: base(shapeType, parent)
		{
		}

		//線の始まりの図形
		public キャンバス図形 開始部品 { get; set; }

		//線の終わりの図形
		public キャンバス図形 終了部品 { get; set; }

		public LineCapType 始点形状
		{
			get { return startCap; }
			set { startCap = value; }
		}

		public LineCapType 終点形状
		{
			get { return endCap; }
			set { endCap = value; }
		}

		public override bool HasArrow
		{
			get { return startCap == LineCapType.矢印 || endCap == LineCapType.矢印; }
		}

		//ヒットテスト (線から4点以内)
		public override bool IsOn(Point point)
		{
			if (!表示)
			{
				return false;
			}
			Point start, end;
			GetEndPoints(out start, out end);
			return DistanceToSegment(point, start, end) <= 4.0;
		}

		public override void Paint(Graphics g, Point offset)
		{
			Point start, end;
			GetEndPoints(out start, out end);
			Zooming(ref start, offset);
			Zooming(ref end, offset);
			// The clone keeps the arrow caps off the shared linePen and is disposed after drawing.
			using (Pen pen = (Pen)linePen.Clone())
			{
				if (startCap == LineCapType.矢印)
				{
					pen.CustomStartCap = new AdjustableArrowCap(4, 4);
				}
				if (endCap == LineCapType.矢印)
				{
					pen.CustomEndCap = new AdjustableArrowCap(4, 4);
				}
				DrawLine(g, pen, start, end);
			}
		}

		//始点から終点へ線を引く
		protected virtual void DrawLine(Graphics g, Pen pen, Point start, Point end)
		{
			g.DrawLine(pen, start, end);
		}

		//線の両端 (この線の入れ物の座標、倍率をかける前)
		protected void GetEndPoints(out Point start, out Point end)
		{
			start = location;
			end = new Point(location.X + size.Width, location.Y + size.Height);
			// With both shapes linked, each end aims at the other shape's centre; with only one
			// linked, that end aims at the box's opposite corner converted to canvas coordinates.
			if (開始部品 != null && 終了部品 != null)
			{
				start = ConnectionPoint(開始部品, GetCenterAbsolute(終了部品));
				end = ConnectionPoint(終了部品, GetCenterAbsolute(開始部品));
			}
			else if (開始部品 != null)
			{
				start = ConnectionPoint(開始部品, parent.GetAbsolute(end));
			}
			else if (終了部品 != null)
			{
				end = ConnectionPoint(終了部品, parent.GetAbsolute(start));
			}
		}

		//図形 shape の、キャンバス上の点 toward に向いた接続点を、この線の入れ物の座標で返す
		Point ConnectionPoint(キャンバス図形 shape, Point toward)
		{
			// Converts toward into the shape's parent coordinates, asks the shape for its
			// connection point, then maps the result through canvas coordinates into this line's
			// parent.
			Point shapeOrigin = shape.親.GetAbsolute(Point.Empty);
			Point point = shape.接続部分(new Point(toward.X - shapeOrigin.X, toward.Y - shapeOrigin.Y));
			Point absolute = shape.親.GetAbsolute(point);
			Point origin = parent.GetAbsolute(Point.Empty);
			return new Point(absolute.X - origin.X, absolute.Y - origin.Y);
		}

		static double DistanceToSegment(Point p, Point a, Point b)
		{
			double dx = b.X - a.X, dy = b.Y - a.Y;
			double length = dx * dx + dy * dy;
			// t is the projection clamped to the segment: p=(5,4), a=(0,0), b=(10,0) gives t=0.5
			// and distance 4, which IsOn still accepts. A zero-length segment measures to a.
			double t = length == 0 ? 0 : Math.Max(0, Math.Min(1, ((p.X - a.X) * dx + (p.Y - a.Y) * dy) / length));
			return Distance(p.X, p.Y, a.X + t * dx, a.Y + t * dy);
		}

		public override キャンバス図形 複製()
		{
			関係線図形 shape = new 関係線図形(ShapeType, parent);
			CopyLine(shape);
			return shape;
		}

		//線の設定を shape に写す
		protected void CopyLine(関係線図形 shape)
		{
			shape.Copy(this);
			shape.startCap = startCap;
			shape.endCap = endCap;
			shape.開始部品 = 開始部品;
			shape.終了部品 = 終了部品;
		}
	}
}
