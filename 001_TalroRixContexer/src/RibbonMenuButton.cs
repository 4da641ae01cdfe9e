/*
 * Draws a button entirely in its own paint routine: a rounded face with a vertical gradient in one
 * of three colour sets, then an optional divider and arrow, an image, and a title over the text.
 * Mouse enter and leave set mouseOver and start fadeTimer, whose ticks step fade toward 255 or 0
 * by FadingSpeed and repaint each step. OnPaint uses fade as the alpha of the hover layer over the
 * base face. OnPaint narrows a single content rectangle in a fixed order: the arrow or split strip
 * comes off the right, DrawImage takes its share, and DrawTexts gets what is left. In split mode,
 * a click right of Width minus SplitDistance opens ContextMenuStrip instead of raising Click.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace TalroRix.Contexer
{
	/// <summary>
	/// リボン風のボタン。角の丸い面を、通常・マウスが乗ったとき・押したときの色で描き分けます。
	/// マウスが乗ったときの色はFadingSpeedの速さで徐々に変わります。見出し (Title) を本文の上に太字で書き、
	/// 画像を左に置けます。分割ボタンにすると右端の部分でメニュー (ContextMenuStrip) を開きます。
	/// </summary>
	public class RibbonMenuButton : Button
	{
		/// <summary>矢印の向き</summary>
		public enum RibbonButtonArrows
		{
			None,
			ToDown,
			ToRight,
		}

		/// <summary>並んだボタンの中の位置 (丸める角が変わる)</summary>
		public enum GroupPositions
		{
			None,
			Left,
			Center,
			Right,
			Top,
			Bottom,
		}

		/// <summary>画像の位置</summary>
		public enum ImageLocations
		{
			None,
			Left,
			Top,
		}

		/// <summary>マウスが乗っていないときも面を描くか</summary>
		public enum ShowBases
		{
			Yes,
			No,
		}

		/// <summary>分割ボタンにするか</summary>
		public enum SplitButtons
		{
			No,
			Yes,
		}

		Color colorBase = Color.FromArgb(186, 209, 240);
		Color colorBaseStroke = Color.FromArgb(152, 187, 213);
		Color colorOn = Color.FromArgb(255, 214, 78);
		Color colorOnStroke = Color.FromArgb(196, 177, 118);
		Color colorPress = Color.FromArgb(255, 128, 0);
		Color colorPressStroke = Color.FromArgb(128, 64, 0);
		RibbonButtonArrows arrow = RibbonButtonArrows.None;
		GroupPositions groupPos = GroupPositions.None;
		ImageLocations imageLocation = ImageLocations.None;
		ShowBases showBase = ShowBases.Yes;
		SplitButtons splitButton = SplitButtons.No;
		int radius = 6;
		int imageOffset = 4;
		int splitDistance;
		int fadingSpeed = 20;
		Size maxImageSize = new Size(0, 0);
		Point menuPos = new Point(0, 0);
		string title = "";
		/// <summary>
		/// Sticky pressed state, set through IsPressed or toggled by clicks when keepPress is on.
		/// OnPaint treats it the same as a held left button.
		/// </summary>
		bool isPressed;
		bool keepPress;
		/// <summary>
		/// True only from a left-button down until the next mouse up. A mouse up from any button
		/// clears it.
		/// </summary>
		bool mouseDown;
		bool mouseOver;
		// マウスが乗ったときの色の濃さ (0～255)
		int fade;
		/// <summary>
		/// Ticks every 20 ms while a fade is running. StartFade starts it, OnFadeTick stops it at
		/// either end, and Dispose releases it.
		/// </summary>
		Timer fadeTimer;

		public RibbonMenuButton()
		{
			// UserPaint makes OnPaint the only painter. Double buffering matters because the fade
			// timer causes a repaint every tick. SupportsTransparentBackColor allows BackColor to
			// be Transparent, which OnPaint replaces with the parent's colour.
			SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.UserPaint | ControlStyles.SupportsTransparentBackColor, true);
			fadeTimer = new Timer();
			fadeTimer.Interval = 20;
			fadeTimer.Tick += OnFadeTick;
		}

		public Color ColorBase
		{
			get { return colorBase; }
			set { colorBase = value; Invalidate(); }
		}

		public Color ColorBaseStroke
		{
			get { return colorBaseStroke; }
			set { colorBaseStroke = value; Invalidate(); }
		}

		public Color ColorOn
		{
			get { return colorOn; }
			set { colorOn = value; Invalidate(); }
		}

		public Color ColorOnStroke
		{
			get { return colorOnStroke; }
			set { colorOnStroke = value; Invalidate(); }
		}

		public Color ColorPress
		{
			get { return colorPress; }
			set { colorPress = value; Invalidate(); }
		}

		public Color ColorPressStroke
		{
			get { return colorPressStroke; }
			set { colorPressStroke = value; Invalidate(); }
		}

		public RibbonButtonArrows Arrow
		{
			get { return arrow; }
			set { arrow = value; Invalidate(); }
		}

		public GroupPositions GroupPos
		{
			get { return groupPos; }
			set { groupPos = value; Invalidate(); }
		}

		public ImageLocations ImageLocation
		{
			get { return imageLocation; }
			set { imageLocation = value; Invalidate(); }
		}

		public ShowBases ShowBase
		{
			get { return showBase; }
			set { showBase = value; Invalidate(); }
		}

		public SplitButtons SplitButton
		{
			get { return splitButton; }
			set { splitButton = value; Invalidate(); }
		}

		/// <summary>角の半径</summary>
		public int Radius
		{
			get { return radius; }
			// Negative radii are clamped to 0. CreateRoundPath then adds a plain rectangle instead
			// of arcs.
			set { radius = Math.Max(0, value); Invalidate(); }
		}

		/// <summary>画像と縁の間隔</summary>
		public int ImageOffset
		{
			get { return imageOffset; }
			set { imageOffset = value; Invalidate(); }
		}

		/// <summary>分割ボタンのメニュー部分の幅 (右端から)</summary>
		public int SplitDistance
		{
			get { return splitDistance; }
			// Only used when SplitButton is Yes. It gives both the width of the painted menu strip
			// and the hit zone that OnClick measures from the right edge.
			set { splitDistance = value; Invalidate(); }
		}

		/// <summary>色が変わる速さ (1回に変わる濃さ、0 ならすぐ変わる)</summary>
		public int FadingSpeed
		{
			get { return fadingSpeed; }
			// Setting this does not repaint, because StartFade and each tick read it at their next
			// run. Example: with 20 per 20 ms tick, fading in takes 13 ticks, since 12 steps reach
			// 240 and the 13th is clamped to 255.
			set { fadingSpeed = value; }
		}

		/// <summary>画像の最大の大きさ (0 の辺は制限なし)</summary>
		public Size MaxImageSize
		{
			get { return maxImageSize; }
			set { maxImageSize = value; Invalidate(); }
		}

		/// <summary>分割ボタンのメニューを出す位置 (ボタンに対する座標、(0,0) ならボタンの下)</summary>
		public Point MenuPos
		{
			get { return menuPos; }
			// Not invalidated, because it is only read when the split menu opens.
			set { menuPos = value; }
		}

		/// <summary>本文の上に太字で書く見出し</summary>
		public string Title
		{
			get { return title; }
			// A null title is stored as "", so DrawTexts treats null and empty alike as "no
			// title".
			set { title = value ?? ""; Invalidate(); }
		}

		/// <summary>押された状態で描くならtrue</summary>
		public bool IsPressed
		{
			get { return isPressed; }
			set { isPressed = value; Invalidate(); }
		}

		/// <summary>クリックするたびに押された状態を切り替えるならtrue</summary>
		public bool KeepPress
		{
			get { return keepPress; }
			set { keepPress = value; }
		}

		protected override void OnMouseEnter(EventArgs e)
		{
			base.OnMouseEnter(e);
			mouseOver = true;
			// Both enter and leave go through StartFade, and the direction comes from mouseOver at
			// each tick. A quick leave during a fade-in therefore reverses the fade on the next
			// tick.
			StartFade();
		}

		protected override void OnMouseLeave(EventArgs e)
		{
			base.OnMouseLeave(e);
			mouseOver = false;
			StartFade();
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown(e);
			if (e.Button == MouseButtons.Left)
			{
				mouseDown = true;
				// Repaints so the press colours show while the button is held.
				Invalidate();
			}
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			base.OnMouseUp(e);
			// Cleared for any button, then repainted so the face returns to the base or hover
			// look.
			mouseDown = false;
			Invalidate();
		}

		protected override void OnClick(EventArgs e)
		{
			// 分割ボタンのメニュー部分を押したときはメニューを開く
			if (splitButton == SplitButtons.Yes && ContextMenuStrip != null)
			{
				// Cursor.Position is in screen coordinates, so it is converted to this control's
				// coordinates before the hit test.
				Point point = PointToClient(Cursor.Position);
				if (point.X >= Width - splitDistance)
				{
					// Point.Empty means no position was set, and the menu then opens under the
					// button's bottom-left corner. Returning here skips the keepPress toggle and
					// base.OnClick, so Click handlers do not run for menu-area clicks.
					ContextMenuStrip.Show(this, menuPos == Point.Empty ? new Point(0, Height) : menuPos);
					return;
				}
			}
			if (keepPress)
			{
				// The toggle happens before base.OnClick so that Click handlers already see the
				// new IsPressed value.
				isPressed = !isPressed;
				Invalidate();
			}
			base.OnClick(e);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				fadeTimer.Dispose();
			}
			base.Dispose(disposing);
		}

		void StartFade()
		{
			// A zero or negative speed bypasses the timer and jumps fade straight to its end value
			// in a single repaint.
			if (fadingSpeed <= 0)
			{
				fade = mouseOver ? 255 : 0;
				Invalidate();
				return;
			}
			fadeTimer.Start();
		}

		void OnFadeTick(object sender, EventArgs e)
		{
			// Example: leaving at fade 100 with speed 20 gives 80, 60, 40, 20, 0. The fifth tick
			// stops the timer.
			fade = mouseOver ? Math.Min(255, fade + fadingSpeed) : Math.Max(0, fade - fadingSpeed);
			if (fade == 0 || fade == 255)
			{
				fadeTimer.Stop();
			}
			Invalidate();
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			Graphics g = e.Graphics;
			g.SmoothingMode = SmoothingMode.AntiAlias;
			if (Parent != null)
			{
				// 透明な背景: 親の背景色で塗る
				using (SolidBrush back = new SolidBrush(BackColor == Color.Transparent ? Parent.BackColor : BackColor))
				{
					// Fills the whole client area first, so the pixels outside the rounded corners
					// get the parent's or the button's own back colour.
					g.FillRectangle(back, ClientRectangle);
				}
			}
			// One pixel smaller than the client size, so the right and bottom edges of the stroked
			// outline stay inside the control.
			Rectangle rect = new Rectangle(0, 0, Width - 1, Height - 1);
			using (GraphicsPath path = CreateRoundPath(rect))
			{
				// The pressed look overrides hover: only one opaque face is drawn in the press
				// colours, whatever the fade value.
				if (isPressed || mouseDown)
				{
					FillFace(g, path, rect, colorPress, colorPressStroke, 255);
				}
				else
				{
					if (showBase == ShowBases.Yes)
					{
						FillFace(g, path, rect, colorBase, colorBaseStroke, 255);
					}
					// The hover face is layered over the base with alpha = fade, so it blends in
					// gradually. With ShowBase No, the hover face alone appears, and nothing is
					// drawn at rest.
					if (fade > 0)
					{
						FillFace(g, path, rect, colorOn, colorOnStroke, fade);
					}
				}
			}
			Rectangle content = rect;
			// The split strip gets a divider line inset 3 px from the top and bottom, and a down
			// arrow centred in the strip. Its width is then removed from content.
			if (splitButton == SplitButtons.Yes && splitDistance > 0)
			{
				int x = Width - splitDistance;
				using (Pen pen = new Pen(colorBaseStroke))
				{
					g.DrawLine(pen, x, 3, x, Height - 4);
				}
				DrawArrow(g, new Rectangle(x, 0, splitDistance, Height), RibbonButtonArrows.ToDown);
				content.Width -= splitDistance;
			}
			else if (arrow != RibbonButtonArrows.None)
			{
				// Without a split, a non-None Arrow takes a fixed 16 px strip at the right edge.
				DrawArrow(g, new Rectangle(Width - 16, 0, 16, Height), arrow);
				content.Width -= 16;
			}
			// DrawImage returns the area left over after the image, and that area is what the text
			// is laid out in.
			content = DrawImage(g, content);
			DrawTexts(g, content);
			if (Focused && ShowFocusCues)
			{
				Rectangle focus = rect;
				// Inset 3 px so the focus rectangle sits inside the outline.
				focus.Inflate(-3, -3);
				ControlPaint.DrawFocusRectangle(g, focus);
			}
		}

		/// <summary>
		/// Shades a face from ControlPaint.Light(color, 0.8) at the top to color at the bottom. The
		/// alpha applies to both gradient ends and to the outline, so 255 is fully opaque.
		/// </summary>
		void FillFace(Graphics g, GraphicsPath path, Rectangle rect, Color color, Color stroke, int alpha)
		{
			// 上が明るいグラデーション
			Color light = Color.FromArgb(alpha, ControlPaint.Light(color, 0.8f));
			Color dark = Color.FromArgb(alpha, color);
			// Width and height are kept at least 1, because LinearGradientBrush throws on a
			// zero-sized rectangle.
			using (LinearGradientBrush brush = new LinearGradientBrush(new Rectangle(rect.X, rect.Y, Math.Max(1, rect.Width), Math.Max(1, rect.Height)), light, dark, LinearGradientMode.Vertical))
			using (Pen pen = new Pen(Color.FromArgb(alpha, stroke)))
			{
				g.FillPath(brush, path);
				g.DrawPath(pen, path);
			}
		}

		Rectangle DrawImage(Graphics g, Rectangle content)
		{
			// Without an image or with location None, the content area passes through unchanged.
			if (Image == null || imageLocation == ImageLocations.None)
			{
				return content;
			}
			Size size = Image.Size;
			// 最大の大きさに収める (縦横比はそのまま)
			float scale = 1f;
			// Scaling only shrinks, and a zero limit on either side is ignored. Example: a 64×32
			// image with MaxImageSize 32×0 gets scale 0.5 and is drawn at 32×16.
			if (maxImageSize.Width > 0 && size.Width > maxImageSize.Width)
			{
				scale = Math.Min(scale, (float)maxImageSize.Width / size.Width);
			}
			if (maxImageSize.Height > 0 && size.Height > maxImageSize.Height)
			{
				scale = Math.Min(scale, (float)maxImageSize.Height / size.Height);
			}
			int width = (int)(size.Width * scale), height = (int)(size.Height * scale);
			if (imageLocation == ImageLocations.Left)
			{
				// Left placement centres the image vertically, at imageOffset from the left.
				// Example: content X=0, width 100, offset 4, image width 32 leaves a text area at
				// X=40 with width 60.
				g.DrawImage(Image, content.X + imageOffset, content.Y + (content.Height - height) / 2, width, height);
				return new Rectangle(content.X + imageOffset * 2 + width, content.Y, Math.Max(0, content.Width - imageOffset * 2 - width), content.Height);
			}
			// Top placement centres the image horizontally, at imageOffset from the top. The text
			// area starts below it, with another offset of spacing.
			g.DrawImage(Image, content.X + (content.Width - width) / 2, content.Y + imageOffset, width, height);
			return new Rectangle(content.X, content.Y + imageOffset * 2 + height, content.Width, Math.Max(0, content.Height - imageOffset * 2 - height));
		}

		void DrawTexts(Graphics g, Rectangle content)
		{
			// Disabled buttons draw text and arrows in the system grey text colour.
			Color color = Enabled ? ForeColor : SystemColors.GrayText;
			TextFormatFlags flags = TextFormatFlags.WordBreak | TextFormatFlags.EndEllipsis;
			flags |= imageLocation == ImageLocations.Left ? TextFormatFlags.Left : TextFormatFlags.HorizontalCenter;
			if (string.IsNullOrEmpty(title))
			{
				// With no title, the text alone is centred vertically in the whole content area.
				TextRenderer.DrawText(g, Text, Font, content, color, flags | TextFormatFlags.VerticalCenter);
				return;
			}
			using (Font bold = new Font(Font, FontStyle.Bold))
			{
				Size titleSize = TextRenderer.MeasureText(g, title, bold, content.Size, flags);
				Size textSize = TextRenderer.MeasureText(g, Text, Font, content.Size, flags);
				// The title and text are measured within the content size and centred as one
				// block. Max(0) pins the block to the top when it is too tall. Example: content
				// height 60 with two 15 px lines gives top = content.Y + 15.
				int top = content.Y + Math.Max(0, (content.Height - titleSize.Height - textSize.Height) / 2);
				TextRenderer.DrawText(g, title, bold, new Rectangle(content.X, top, content.Width, titleSize.Height), color, flags);
				// The text gets everything from below the title down to the bottom of the content
				// area.
				TextRenderer.DrawText(g, Text, Font, new Rectangle(content.X, top + titleSize.Height, content.Width, content.Bottom - top - titleSize.Height), color, flags);
			}
		}

		void DrawArrow(Graphics g, Rectangle area, RibbonButtonArrows direction)
		{
			// Draws a small filled triangle at the centre of area: 4 px wide for ToRight, 8 px
			// wide for the rest. Every direction other than ToRight, None included, draws the
			// down-pointing shape.
			int cx = area.X + area.Width / 2, cy = area.Y + area.Height / 2;
			Point[] points = direction == RibbonButtonArrows.ToRight
				? new Point[] { new Point(cx - 2, cy - 4), new Point(cx + 2, cy), new Point(cx - 2, cy + 4) }
				: new Point[] { new Point(cx - 4, cy - 2), new Point(cx + 4, cy - 2), new Point(cx, cy + 2) };
			using (SolidBrush brush = new SolidBrush(Enabled ? ForeColor : SystemColors.GrayText))
			{
				g.FillPolygon(brush, points);
			}
		}

		// 並びの位置に応じて、外側の角だけを丸めた枠
		GraphicsPath CreateRoundPath(Rectangle rect)
		{
			// d is the corner diameter, clamped to the shorter side. Example: radius 15 on a rect
			// 19 px high gives d = 19.
			int d = Math.Min(radius * 2, Math.Min(rect.Width, rect.Height));
			bool topLeft = true, topRight = true, bottomRight = true, bottomLeft = true;
			// Only the corners on the outside of a button group stay rounded. None rounds all four
			// corners and Center rounds none.
			switch (groupPos)
			{
				case GroupPositions.Left:
					topRight = bottomRight = false;
					break;
				case GroupPositions.Center:
					topLeft = topRight = bottomRight = bottomLeft = false;
					break;
				case GroupPositions.Right:
					topLeft = bottomLeft = false;
					break;
				case GroupPositions.Top:
					bottomLeft = bottomRight = false;
					break;
				case GroupPositions.Bottom:
					topLeft = topRight = false;
					break;
			}
			GraphicsPath path = new GraphicsPath();
			if (d <= 0)
			{
				path.AddRectangle(rect);
				return path;
			}
			// Corners are added clockwise from the top-left. Each new segment joins the previous
			// one inside the same figure, and CloseFigure draws the final edge back to the start.
			AddCorner(path, topLeft, rect.X, rect.Y, d, 180);
			AddCorner(path, topRight, rect.Right - d, rect.Y, d, 270);
			AddCorner(path, bottomRight, rect.Right - d, rect.Bottom - d, d, 0);
			AddCorner(path, bottomLeft, rect.X, rect.Bottom - d, d, 90);
			path.CloseFigure();
			return path;
		}

		/// <summary>
		/// x and y are the top-left of the corner's d×d box, and startAngle picks which quarter of
		/// the circle the arc covers.
		/// </summary>
		static void AddCorner(GraphicsPath path, bool round, int x, int y, int d, float startAngle)
		{
			if (round)
			{
				path.AddArc(x, y, d, d, startAngle, 90);
				return;
			}
			// 丸めない角は角の点を通る
			switch ((int)startAngle)
			{
				case 180:
					path.AddLine(x, y, x, y);
					break;
				case 270:
					path.AddLine(x + d, y, x + d, y);
					break;
				case 0:
					path.AddLine(x + d, y + d, x + d, y + d);
					break;
				default:
					path.AddLine(x, y + d, x, y + d);
					break;
			}
		}
	}
}
