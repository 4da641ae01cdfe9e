/*
 * Draws a class box: a rectangle split into three compartments by two horizontal lines, with the
 * class name centred in the top one. The name comes from the diagram text when properties are
 * loaded. The shape reports itself as rectangular, and 複製 copies the name along with the Copy
 * state.
 */
using System;
using System.Drawing;

namespace TalroRix.Contexer.Diagram
{
	/// <summary>
	/// クラス。上の区画にクラス名 (図形データの「内容」) を書いた、区切り線のある四角形です。
	/// </summary>
	public class クラス図形 : キャンバス図形
	{
		string className = "";

		public クラス図形(ShapeType shapeType, ICanvasContainer parent)
			: base(shapeType, parent)
		{
			// New class boxes start at 120 by 90.
			size = new Size(120, 90);
		}

		internal override void LoadProperties(ModelBuilder data)
		{
			base.LoadProperties(data);
			// If the data holds no text, the previous name is kept.
			string text = GetStringValue(data.diagramText);
			if (text != null)
			{
				className = text;
			}
		}

		public override bool IsRectangleShape
		{
			get { return true; }
		}

		public override void Paint(Graphics g, Point offset)
		{
			int x = location.X, y = location.Y;
			int width = size.Width, height = size.Height;
			Zooming(ref x, ref y, ref width, ref height, offset);
			if (angle != 0f)
			{
				ApplyRotate(g, width, height, offset);
			}
			Font font = parent.フォント;
			using (Font zoomed = new Font(font.FontFamily, Math.Max(1f, font.Size * parent.ZoomFactor.Height), font.Style))
			{
				// The title band is the zoomed font's line height plus 4, capped at the box
				// height. The second divider splits the remaining height in half. For example, a
				// height of 90 with a 14-pixel line gives a title of 18 and a second line at 18 +
				// 36 = 54.
				int title = Math.Min(height, (int)zoomed.GetHeight(g) + 4);
				int second = Math.Min(height, title + (height - title) / 2);
				g.FillRectangle(fillBrush, x, y, width, height);
				g.DrawRectangle(linePen, x, y, width, height);
				g.DrawLine(linePen, x, y + title, x + width, y + title);
				g.DrawLine(linePen, x, y + second, x + width, y + second);
				using (StringFormat format = new StringFormat())
				{
					format.Alignment = StringAlignment.Center;
					format.LineAlignment = StringAlignment.Center;
					using (SolidBrush brush = new SolidBrush(線色))
					{
						// The layout rectangle covers only the title band, so vertical centring
						// places the name inside that band.
						g.DrawString(className, zoomed, brush, new RectangleF(x, y, width, title), format);
					}
				}
			}
			if (angle != 0f)
			{
				ResetRotate(g);
			}
		}

		public override キャンバス図形 複製()
		{
			クラス図形 shape = new クラス図形(ShapeType, parent);
			shape.Copy(this);
			shape.className = className;
			return shape;
		}
	}
}
