/*
 * Shows a bitmap, loaded when properties are loaded from the path in the diagram text, stretched
 * over a filled box; with no image it draws the box with both diagonals. A copy holds the same
 * Image reference as its source.
 */
using System;
using System.Drawing;
using System.IO;

namespace TalroRix.Contexer.Diagram
{
	/// <summary>
	/// 画像。図形データの「内容」に書かれた画像ファイルを枠に合わせて描きます。画像がなければ枠と対角線だけ。
	/// </summary>
	public class 画像図形 : キャンバス図形
	{
		Image image;

		public 画像図形(ShapeType shapeType, ICanvasContainer parent)
			: base(shapeType, parent)
		{
		}

		internal override void LoadProperties(ModelBuilder data)
		{
			base.LoadProperties(data);
			string path = GetStringValue(data.diagramText);
			// An empty or missing path loads nothing, so the crossed placeholder is drawn.
			if (!string.IsNullOrEmpty(path) && File.Exists(path))
			{
				// ファイルを開いたままにしないよう、読み込んだ内容から画像を作る
				using (MemoryStream stream = new MemoryStream(File.ReadAllBytes(path)))
				{
					// Copying into a new Bitmap gives an image that no longer needs the stream,
					// which is disposed as soon as the using block ends.
					image = new Bitmap(Image.FromStream(stream));
				}
			}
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
			g.FillRectangle(fillBrush, x, y, width, height);
			if (image != null)
			{
				g.DrawImage(image, x, y, width, height);
			}
			else
			{
				g.DrawLine(linePen, x, y, x + width, y + height);
				g.DrawLine(linePen, x + width, y, x, y + height);
			}
			g.DrawRectangle(linePen, x, y, width, height);
			if (angle != 0f)
			{
				ResetRotate(g);
			}
		}

		public override キャンバス図形 複製()
		{
			画像図形 shape = new 画像図形(ShapeType, parent);
			shape.Copy(this);
			shape.image = image;
			return shape;
		}
	}
}
