/*
 * A composite shape drawn only from its child parts, which are laid out at a reference size.
 * ZoomFactor multiplies the parent's zoom by the ratio of the current size to BaseSize, so the
 * parts stretch with the shape. Paint just renders the children. 複製 copies the base size and
 * deep-copies every child.
 */
using System;
using System.Drawing;

namespace TalroRix.Contexer.Diagram
{
	/// <summary>
	/// カスタム図形。図形定義 (CustomShapeType) の部品を組み合わせた図形で、部品は基準の大きさで
	/// 置かれ、図形の大きさに合わせて拡大・縮小して描かれます。
	/// </summary>
	public class カスタム図形 : 子キャンバス
	{
		Size baseSize;

		public カスタム図形(ShapeType shapeType, ICanvasContainer parent)
			: base(shapeType, parent)
		{
		}

		//部品を置いた基準の大きさ。設定すると図形の大きさもこれになる。
		public Size BaseSize
		{
			get { return baseSize; }
			set
			{
				baseSize = value;
				// Setting BaseSize also sets the shape's size, so the zoom ratio starts at exactly
				// the parent's zoom.
				大きさ = value;
			}
		}

		//部品の倍率: 親の倍率 × (大きさ ÷ 基準の大きさ)
		public override SizeF ZoomFactor
		{
			get
			{
				SizeF zoom = parent.ZoomFactor;
				// A zero or negative base size would make the division below meaningless, so the
				// parent's zoom is returned unchanged. For example, parent 1.0×1.0, size 200×100
				// and base 100×100 give 2.0×1.0.
				if (baseSize.Width <= 0 || baseSize.Height <= 0)
				{
					return zoom;
				}
				return new SizeF(zoom.Width * size.Width / baseSize.Width, zoom.Height * size.Height / baseSize.Height);
			}
		}

		//カスタム図形は部品だけで描かれる
		public override void Paint(Graphics g, Point offset)
		{
			Render(g, offset);
		}

		public override キャンバス図形 複製()
		{
			カスタム図形 shape = new カスタム図形(ShapeType, parent);
			shape.Copy(this);
			// The field is assigned directly rather than through BaseSize, so 大きさ is not touched
			// here.
			shape.baseSize = baseSize;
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
