/*
 * Base class for shapes drawn on a canvas container. It holds each shape's location, size, pen,
 * brush, rotation, visibility and bound record, and hands ordering, removal and repaint requests
 * to the parent container. The container calls Render, which skips hidden shapes and otherwise
 * calls the subclass's Paint. Changes to position and size notify the container before the new
 * value is stored. Record values come in through AfterParse, which keeps the builder so that
 * RefreshShapes can read them again later. Static and protected helpers cover hit testing,
 * choosing a connection point, zoom conversion and rotation maths.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Xml.Serialization;
using System.Windows.Forms;

namespace TalroRix.Contexer {
	public abstract class キャンバス図形 {
		protected System.Drawing.Point location;
		protected System.Drawing.Size size;
		private System.Drawing.Color lineColor = Color.Black;
		/// <summary>
		/// The pen's color, width and dash style are kept in step with lineColor, penWidth and 線種
		/// by the property setters below.
		/// </summary>
		protected System.Drawing.Pen linePen = new Pen(Color.Black);
		private Color fillColor = Color.Transparent;
		/// <summary>
		/// Replaced by 背景色 only when the color actually differs, and shared by reference with
		/// shapes made through Copy.
		/// </summary>
		protected System.Drawing.Brush fillBrush = new SolidBrush(Color.Transparent);
		protected float penWidth = 1.0F;
		protected float angle = 0.0F;
		protected Point angleCenter;
		protected bool visible = true;
		private object _Object;
		ContextData _Record;
		protected ICanvasContainer parent;
		bool _IsSelected;
		int _Priority;
		ShapeType shapeType;
		//図形を読み込んだときの項目の対応 (RefreshShapes で読み直すため)
		ModelBuilder builder;


		public キャンバス図形(ICanvasContainer parent) {
			this.parent = parent;
			// Every shape starts at 80x50 until a record or a caller sets another size.
			this.size = new Size(80, 50);
		}

		public キャンバス図形(ShapeType shapeType, ICanvasContainer parent) : this(parent) {
			this.shapeType = shapeType;
		}
		
		public abstract void Paint(Graphics g, System.Drawing.Point offset);
		public abstract キャンバス図形 複製();

		//図形を描く。入れ物はこれを呼ぶ。表示しない図形は描かない。
		public virtual void Render(Graphics g, System.Drawing.Point offset) {
			// Hidden shapes are skipped here, so a subclass's Paint never runs while visible is
			// false.
			if(visible)
				Paint(g, offset);
		}


		//ヒットテスト
		public virtual bool IsOn(System.Drawing.Point point) {
			// Goes through the virtual 表示, so a subclass override of it also affects hit testing.
			// Both edges count: a shape at (10,10) of size 80x50 is hit for x from 10 to 90 and y
			// from 10 to 60.
			if(!表示)	return false;
			int x = location.X, y = location.Y;
			int width = size.Width, height = size.Height;
			return (x <= point.X && point.X <= x + width && y <= point.Y && point.Y <= y + height);
		}

		//回転
		protected void ApplyRotate(Graphics g, int width, int height, Point offset) {
			// Center of the unrotated box in device coordinates. The three appended transforms
			// move that center to the origin, rotate, and move it back, so the shape turns about
			// its own center. ResetRotate clears the whole transform afterwards, including any
			// transform set before this call.
			int x = offset.X + location.X + width / 2;
			int y = offset.Y + location.Y + height / 2;
			g.TranslateTransform(-x, -y, System.Drawing.Drawing2D.MatrixOrder.Append);
			g.RotateTransform(angle, System.Drawing.Drawing2D.MatrixOrder.Append);
			g.TranslateTransform(x, y, System.Drawing.Drawing2D.MatrixOrder.Append);
		}
		protected void ResetRotate(Graphics g) {
			g.ResetTransform();
		}

		//位置や大きさのプロパティの値が変更されたときのイベントメソッド。
		//子図形クラスでオーバーライドされる予定。
		protected virtual void OnLocationChanging(Point value) {
			// Called before the field is updated, so the container is asked to invalidate while
			// the shape still reports its old bounds.
			parent.GetCanvas().Invalidate(this);
		}
		protected virtual void OnSizeChanging(Size value)	{
			parent.GetCanvas().Invalidate(this);
		}

		//部品編集メニューの「最前面に移動」メソッド
		public void 最前面() {
			parent.SetMostTop(this);
		}
		public void 最前面に移動()
		{
			parent.SetMostTop(this);
		}

		//部品編集メニューの「最背面に移動」メソッド
		public void 最背面() {
			parent.SetMostBottom(this);
		}
		public void 最背面に移動() {
			parent.SetMostBottom(this);
		}

		public void 順番を移動(キャンバス図形 後部品)
		{
			parent.MoveOrderAfter(this, 後部品);
		}

		//部品編集メニューの「消す」メソッド
		public void 消す() {
			parent.Remove(this);
		}

		//部品編集メニューの「表示しない」メソッド
		public void 隠す() {
			// Only the flag changes, and nothing asks the container to repaint.
			visible = false;
		}
		//部品編集メニューの「表示する」メソッド
		public void 表示する() {
			visible = true;
		}

		public virtual System.Drawing.Color 線色 {
			get { return lineColor; }
			set {
				lineColor = value;
				linePen.Color = lineColor;
			}
		}
		public System.Drawing.Drawing2D.DashStyle 線種 {
			get {
				// Dash and Dot are kept as Custom patterns on the pen; map them back.
				if(linePen.DashStyle == System.Drawing.Drawing2D.DashStyle.Custom) {
					float[] pattern = linePen.DashPattern;
					if(pattern.Length == 2 && pattern[0] == 8 && pattern[1] == 8)
						return System.Drawing.Drawing2D.DashStyle.Dash;
					if(pattern.Length == 2 && pattern[0] == 2 && pattern[1] == 4)
						return System.Drawing.Drawing2D.DashStyle.Dot;
				}
				return linePen.DashStyle;
			}
			set {
				// Setting Dash stores pattern {8,8} and style Custom, and the getter then returns
				// Dash again. Styles other than Dash and Dot go straight to the pen.
				if(value == System.Drawing.Drawing2D.DashStyle.Dash) {
					linePen.DashPattern = new float[] { 8, 8 };
					value = System.Drawing.Drawing2D.DashStyle.Custom;
				}
				else if(value == System.Drawing.Drawing2D.DashStyle.Dot) {
					linePen.DashPattern = new float[] { 2, 4 };
					value = System.Drawing.Drawing2D.DashStyle.Custom;
				}
				linePen.DashStyle = value;
			}
		}
		public float 太さ {
			get { return penWidth; }
			set {
				// A width of 0 hides the line by making it transparent. A later nonzero width
				// turns a transparent or empty color back to black. For example, 太さ = 0 and then
				// 太さ = 2 gives a black line of width 2.
				if(value == 0)
					線色 = Color.Transparent;
				else if(IsTransparent(線色))
					線色 = Color.Black;
				penWidth = value;
				linePen.Width = penWidth;
			}
		}

		public System.Drawing.Color 背景色 {
			get { return fillColor; }
			set {

				if(fillColor != value) {
					fillColor = value;
					fillBrush = new SolidBrush(fillColor);
				}

			}
		}

		public virtual System.Drawing.Point 位置 {
			get { return location; }
			set {
				// The container is notified only on a real change, and before the store.
				if(location != value) OnLocationChanging(value);
				location = value;
			}
		}
		public virtual System.Drawing.Size 大きさ {
			get { return size; }
			set {
				if(size != value) OnSizeChanging(value);
				size = value;
			}
		}
		public int Width {
			get { return 大きさ.Width; }
			set {
				// Unlike 大きさ, this notifies even when the width is unchanged, and it writes the
				// field directly, so an override of 大きさ does not run.
				Size size = new Size(value, this.size.Height);
				OnSizeChanging(size);
				this.size = size;
			}
		}
		public int Height {
			get { return 大きさ.Height; }
			set {
				Size size = new Size(this.size.Width, value);
				OnSizeChanging(size);
				this.size = size;
			}
		}

		public int 縦 {
			get { return this.location.Y; }
			set {
				// 縦 and 横 write the field directly after notifying. X and Y below are plain
				// aliases for them.
				Point location = new Point(this.location.X, value);
				OnLocationChanging(location);
				this.location = location;
			}
		}
		public int 横 {
			get { return this.location.X; }
			set {
				Point location = new Point(value, this.location.Y);
				OnLocationChanging(location);
				this.location = location;
			}
		}
		public int X {
			get { return 横; }
			set { 横 = value; }
		}
		public int Y {
			get { return 縦; }
			set { 縦 = value; }
		}

		public virtual bool 表示 {
			get { return visible; }
			set { visible = value; }
		}

		public Rectangle 位置と大きさ {
			get { return new Rectangle(位置, 大きさ); }
			set {
				// Location is set first, then size, each through its virtual setter, so each may
				// raise its own notification.
				位置 = value.Location;
				大きさ = value.Size;
			}
		}

		public ICanvasContainer 親 {
			get { return parent; }
		}
		public ShapeType ShapeType {
			get { return shapeType; }
		}
		public object タグ {
			get { return _Object; }
			set { _Object = value; }
		}
		public ContextData Record {
			get { return _Record; }
			set { _Record = value; }
		}
		public float 角度 {
			get { return angle; }
			set { angle = value; }
		}
		public Point 回転中心 {
			get { return angleCenter; }
			set { angleCenter = value; }
		}
		public bool IsSelected {
			get { return _IsSelected; }
			set { _IsSelected = value; }
		}
		public int 順番 {
			get { return _Priority; }
			set { _Priority = value; }
		}

		/// <summary>
		/// These flags are false for the base class and are meant to be overridden by subclasses.
		/// </summary>
		public virtual bool Connectable {
			get { return false; }
		}

		public virtual bool HasArrow {
			get { return false; }
		}

		public virtual bool IsRectangleShape
		{
			get { return false;}
		}


		//イベント
		public event EventHandler クリックされた;
		public event EventHandler マウスのボタンが押された;
		public event EventHandler マウスが移動した;
		public event EventHandler マウスのボタンが離された;

		internal Point 接続部分(Point position) {
			return 接続部分(null, position);
		}

		internal Point 接続部分(キャンバス図形 parent, Point position) {
			// Chooses one of eight anchor points, the four corners or the four edge midpoints. The
			// choice depends on the angle in degrees from the shape's center to position, in
			// 45-degree sectors bounded at ±22, 67, 112 and 157. Screen y grows downward, so
			// positive angles lie below the center.
			int wd2 = Width / 2, hd2 = Height / 2;
			Point p;
			if(parent != null)
				p = parent.GetAbsolute(this);
			else
				p = this.位置;
			// Worked example for a shape at (0,0) of size 80x50. Position (200,25) gives an angle
			// of 0, which picks the right midpoint (80,25). Position (40,200) gives 90, which
			// picks the bottom midpoint (40,50).
			int dx = position.X - (p.X + Width/ 2);
			double rad = System.Math.Atan2(position.Y - (p.Y + Height/ 2), dx) * (180 / System.Math.PI);
			Point point;
			if(rad < -157)
				point = new Point(p.X, p.Y + hd2);
			else if(rad < -112)
				point = new Point(p.X, p.Y);
			else if(rad < -67)
				point = new Point(p.X + wd2, p.Y);
			else if(rad < -22)
				point = new Point(p.X + Width, p.Y);
			else if(rad < 22)
				point = new Point(p.X + Width, p.Y + hd2);
			else if(rad < 67)
				point = new Point(p.X + Width, p.Y + Height);
			else if(rad < 112)
				point = new Point(p.X + wd2, p.Y + Height);
			else if(rad < 157)
				point = new Point(p.X, p.Y + Height);
			else
				point = new Point(p.X, p.Y + hd2);
			return point;
		}

		protected void Zooming (ref int x, ref int y, ref int width, ref int height) {
			// Only the horizontal zoom component is used, for both axes. This overload alone
			// returns at factor 1 and adds no offset.
			float zoomFactor = parent.ZoomFactor.Width;
			if (zoomFactor == 1.0f) return;
			x = CanvasChart.Zooming (x, zoomFactor);
			y = CanvasChart.Zooming (y, zoomFactor);
			width = CanvasChart.Zooming (width, zoomFactor);
			height = CanvasChart.Zooming (height, zoomFactor);
		}
		protected void Zooming (ref int x, ref int y, ref int width, ref int height, Point offset) {
			float zoomFactor = parent.ZoomFactor.Width;
			x = CanvasChart.Zooming (x, zoomFactor) + offset.X;
			y = CanvasChart.Zooming (y, zoomFactor) + offset.Y;
			width = CanvasChart.Zooming (width, zoomFactor);
			height = CanvasChart.Zooming (height, zoomFactor);
		}
		protected void Zooming (ref Rectangle rect, Point offset) {
			float zoomFactor = parent.ZoomFactor.Width;
			rect.X = CanvasChart.Zooming (rect.X, zoomFactor) + offset.X;
			rect.Y = CanvasChart.Zooming (rect.Y, zoomFactor) + offset.Y;
			rect.Width = CanvasChart.Zooming (rect.Width, zoomFactor);
			rect.Height = CanvasChart.Zooming (rect.Height, zoomFactor);
		}
		protected void Zooming (ref RectangleF rect, Point offset) {
			float zoomFactor = parent.ZoomFactor.Width;
			// The float overloads multiply directly. For example, (10,20,30,40) at factor 2 with
			// offset (5,5) becomes (25,45,60,80).
			rect.X = rect.X * zoomFactor + offset.X;
			rect.Y = rect.Y * zoomFactor + offset.Y;
			rect.Width = rect.Width * zoomFactor;
			rect.Height = rect.Height * zoomFactor;
		}
		protected void Zooming (ref Point point, Point offset) {
			float zoomFactor = parent.ZoomFactor.Width;
			point.X = CanvasChart.Zooming (point.X, zoomFactor) + offset.X;
			point.Y = CanvasChart.Zooming (point.Y, zoomFactor) + offset.Y;
		}
		protected void Zooming (ref PointF point, Point offset) {
			float zoomFactor = parent.ZoomFactor.Width;
			point.X = point.X * zoomFactor + offset.X;
			point.Y = point.Y * zoomFactor + offset.Y;
		}

		internal void OnClicked(EventArgs e) {
			// Each event is raised only when a handler is attached.
			if(クリックされた != null) クリックされた(this, e);
		}
		internal void OnMouseDown(MouseEventArgs e) {
			if(マウスのボタンが押された != null) マウスのボタンが押された(this, e);
		}
		internal void OnMouseMove(MouseEventArgs e) {
			if(マウスが移動した != null) マウスが移動した(this, e);
		}
		internal void OnMouseUp(MouseEventArgs e) {
			if(マウスのボタンが離された != null) マウスのボタンが離された(this, e);
		}

		/// <summary>
		/// The brush object is shared with the source and the pen is cloned, so changing one
		/// shape's pen does not change the other's. Record, parent, selection and order are not copied.
		/// </summary>
		protected void Copy(キャンバス図形 shape) {
			// shapeType and builder are left as they are in the new shape.
			this.size = shape.size;
			this.location = shape.location;
			this.angle = shape.angle;
			this.angleCenter = shape.angleCenter;
			this.fillColor = shape.fillColor;
			this.fillBrush = shape.fillBrush;
			this.lineColor = shape.lineColor;
			this.linePen = (Pen)shape.linePen.Clone();
			this.penWidth = shape.penWidth;
			this._Object = shape._Object;
			this.visible = shape.visible;
		}

		internal void SetCanvasChart(ICanvasContainer parent) {
			this.parent = parent;
		}
		public Point 絶対位置 {
			get {
				return parent.GetAbsolute(位置);
			}
		}

		internal static double Distance(double X1, double Y1, double X2, double Y2) {
			// Euclidean distance: for example, (0,0) to (3,4) gives 5.
			return System.Math.Sqrt(System.Math.Pow(X2 - X1, 2) + System.Math.Pow(Y2 - Y1, 2));
		}

		//キャンバス図形の中心座標を取得する
		internal static Point GetCenterPoint(キャンバス図形 shape) {
			// Integer division truncates, so a width of 81 puts the center 40 pixels from the left
			// edge.
			return new Point(shape.横 + shape.Width / 2, shape.縦 + shape.Height / 2);
		}

		//指定されたキャンバス図形の自身の親との相対的な中心座標を取得する
		protected Point GetCenterAbsolute(キャンバス図形 shape) {
			Point p = GetCenterPoint(shape);
			// Converts through the given shape's container, whereas GetCenterAbsoluteBase converts
			// through this shape's container.
			p = shape.親.GetAbsolute (p);
			return p;
		}

		//指定されたキャンバス図形のCanvasChartに対する相対的な中心座標を取得する
		protected Point GetCenterAbsoluteBase(キャンバス図形 shape) {
			Point p = GetCenterPoint(shape);
			p = parent.GetAbsolute(p);
			return p;
		}

		//指定されたキャンバス図形の自身の親との相対位置を取得する
		protected Point GetAbsolute(キャンバス図形 shape) {
			// Subtracts the absolute position of this shape's container when that container is
			// itself a shape. Otherwise the absolute position is returned unchanged.
			Point p = shape.絶対位置;
			if(this.parent is キャンバス図形) {
				Point parent = ((キャンバス図形)this.parent).絶対位置;
				return new Point(p.X - parent.X, p.Y - parent.Y);
			} else
				return p;
		}

		//指定された矩形が、指定されたポイント上に存在するか確認する
		protected static bool IsOn(System.Drawing.Point point, Rectangle rect) {
			// Rectangle.Right and Bottom are X+Width and Y+Height, so the edges are inclusive just
			// as in the instance IsOn.
			return rect.Left <= point.X && point.X <= rect.Right && rect.Top <= point.Y && point.Y <= rect.Bottom;
		}
		//指定された矩形が、指定されたポイント上に存在するか確認する
		protected static bool IsOn(System.Drawing.PointF point, Rectangle rect) {
			return rect.Left <= point.X && point.X <= rect.Right && rect.Top <= point.Y && point.Y <= rect.Bottom;
		}

		//接続用関数。
		//ある矩形に対し、この部品が交差するか確認する
		internal virtual bool IntersectsWith (Rectangle rect) {
			// Uses the unrotated box, so the angle is ignored.
			Rectangle r = 位置と大きさ;
			return r.IntersectsWith (rect);
		}

		//図形データ (レコード) から項目の値を読み込む。
		internal void AfterParse(ModelBuilder builder) {
			// The builder is stored before loading, so RefreshShapes can later repeat the load
			// with the same item mapping.
			this.builder = builder;
			LoadProperties(builder);
		}

		//レコードの位置・大きさ・線・背景・角度を図形に設定する。値のない項目はそのまま。
		internal virtual void LoadProperties(ModelBuilder data) {
			if(Record == null)	return;
			object value;
			// Position is set only when both X and Y are present, and size only when both width
			// and height are present.
			if(TryGetValue(data.diagramX, out value) && TryGetValue(data.diagramY, out object y))
				位置 = new Point(Model.CastInt(value), Model.CastInt(y));
			if(TryGetValue(data.diagramWidth, out value) && TryGetValue(data.diagramHeight, out object height))
				大きさ = new Size(Model.CastInt(value), Model.CastInt(height));
			// FromHtml accepts HTML color names and #RRGGBB values. The line color is applied
			// before the width, so a record width of 0 then makes the line transparent.
			if(TryGetValue(data.diagramLineColor, out value))
				線色 = ColorTranslator.FromHtml(Model.CastString(value));
			if(TryGetValue(data.diagramFillColor, out value))
				背景色 = ColorTranslator.FromHtml(Model.CastString(value));
			if(TryGetValue(data.diagramLineWidth, out value))
				太さ = Model.CastFloat(value);
			if(TryGetValue(data.diagramAngle, out value))
				角度 = Model.CastFloat(value);
		}

		//レコードの値を読み直す。
		internal virtual void RefreshShapes() {
			// Does nothing unless a record is bound and AfterParse has already stored a builder.
			if(Record != null && builder != null)
				LoadProperties(builder);
		}

		//レコードの項目の値を文字列で返す。レコードがないか値がなければnull。
		public string GetStringValue(Context.Property property) {
			object value;
			if(!TryGetValue(property, out value))	return null;
			return Model.CastString(value);
		}

		bool TryGetValue(Context.Property property, out object value) {
			value = null;
			if(Record == null || property == null)	return false;
			value = Record[property];
			// Null, DBNull and an empty string all count as missing.
			return value != null && !(value is DBNull) && !(value is string && ((string)value).Length == 0);
		}

		//点 point を center を中心に angle 度回転した点を返す。
		internal static Point TurnPoint(Point center, Point point, float angle) {
			// A standard rotation. Because screen y points down, positive angles turn clockwise on
			// screen. For example, (10,0) about (0,0) by 90 degrees gives (0,10).
			double rad = angle * System.Math.PI / 180;
			double cos = System.Math.Cos(rad), sin = System.Math.Sin(rad);
			int dx = point.X - center.X, dy = point.Y - center.Y;
			return new Point(center.X + (int)System.Math.Round(dx * cos - dy * sin), center.Y + (int)System.Math.Round(dx * sin + dy * cos));
		}

		//表示倍率をかけた値を元の大きさに戻す (CanvasChart.Zooming の逆)。
		internal static int Unzoom(int value, float zoomFactor) {
			// A zero factor returns the value unchanged rather than dividing by zero. For example,
			// 150 at factor 1.5 gives 100.
			if(zoomFactor == 0)	return value;
			return (int)System.Math.Round(value / zoomFactor);
		}

		protected static bool IsTransparent(Color color) {
			// Color equality also compares the color's name and kind, so an ARGB color with zero
			// alpha is not equal to Color.Transparent.
			return color == Color.Transparent || color == Color.Empty;
		}
	}

}
