/*
 * Draws a text shape on a canvas. It keeps a string that is never null and can resize its box to
 * the measured text before each paint. It scales the parent's font by the zoom, and it can be
 * duplicated along with its content, size mode and linked shape.
 */
using System;
using System.Drawing;

namespace TalroRix.Contexer.Diagram
{
	/// <summary>
	/// 文字 (ラベル・見出し)。内容を枠の中に書きます。従属部品があれば、その図形の項目の値が内容になります。
	/// </summary>
	public class キャンバス文字 : キャンバス図形
	{
		string text = "";
		bool autoSize = true;

		public キャンバス文字(ShapeType shapeType, ICanvasContainer parent)
			: base(shapeType, parent)
		{
			背景色 = Color.Transparent;
		}

		public キャンバス文字(ラベルShapeType shapeType, ICanvasContainer parent, string text)
			: this(shapeType, parent)
		{
			this.text = text ?? "";
		}

		//表示する文字
		public string 内容
		{
			get { return text; }
			set { text = value ?? ""; }
		}

		//内容を写す図形
		public キャンバス図形 従属部品 { get; set; }

		//描くときに大きさを文字に合わせるならtrue
		public bool 大きさ調整
		{
			get { return autoSize; }
			set { autoSize = value; }
		}

		internal override void LoadProperties(ModelBuilder data)
		{
			base.LoadProperties(data);
			string value = GetStringValue(data.diagramText);
			if (value != null)
			{
				text = value;
			}
		}

		public override void Paint(Graphics g, Point offset)
		{
			Font font = parent.フォント;
			if (autoSize)
			{
				SizeF measured = g.MeasureString(text, font);
				// Measuring uses the unzoomed font, so the stored size is in canvas units. For
				// example, a measure of 40.2 by 12.5 becomes 43 by 15 after rounding up and adding
				// the 2-pixel margin.
				size = new Size((int)Math.Ceiling(measured.Width) + 2, (int)Math.Ceiling(measured.Height) + 2);
			}
			int x = location.X, y = location.Y;
			int width = size.Width, height = size.Height;
			Zooming(ref x, ref y, ref width, ref height, offset);
			if (angle != 0f)
			{
				ApplyRotate(g, width, height, offset);
			}
			g.FillRectangle(fillBrush, x, y, width, height);
			// The zoomed font never drops below 1 point. Text is drawn in black when the line
			// colour is transparent.
			using (Font zoomed = new Font(font.FontFamily, Math.Max(1f, font.Size * parent.ZoomFactor.Height), font.Style))
			using (SolidBrush brush = new SolidBrush(IsTransparent(線色) ? Color.Black : 線色))
			{
				g.DrawString(text, zoomed, brush, new RectangleF(x, y, width, height));
			}
			if (angle != 0f)
			{
				ResetRotate(g);
			}
		}

		public override キャンバス図形 複製()
		{
			キャンバス文字 shape = new キャンバス文字(ShapeType, parent);
			shape.Copy(this);
			shape.text = text;
			shape.autoSize = autoSize;
			// 従属部品 is shared by reference, not duplicated.
			shape.従属部品 = 従属部品;
			return shape;
		}
	}
}
