// Stand-in for RibbonLib.Controls.RibbonDropDownColorPicker: a button whose image is a swatch of the
// current Color; a click opens the colour dialog, and the chosen colour (ColorType RGB) raises
// ExecuteEvent.
using System;
using System.Drawing;
using System.Windows.Forms;
using RibbonLib.Interop;

namespace RibbonLib.Controls
{
	/// <summary>リボンの色選択。</summary>
	public class RibbonDropDownColorPicker : BaseRibbonControl
	{
		private Color color = Color.Black;

		private SwatchColorType colorType = SwatchColorType.RGB;

		public RibbonDropDownColorPicker(Ribbon ribbon, uint commandId)
			: base(ribbon, commandId)
		{
		}

		/// <summary>選ばれている色 (ColorType が RGB のとき)。</summary>
		public Color Color
		{
			get
			{
				return this.color;
			}
			set
			{
				this.color = value;
				this.colorType = SwatchColorType.RGB;
				this.ShowSwatch();
			}
		}

		/// <summary>色の種類 (色なし・自動・RGB)。</summary>
		public SwatchColorType ColorType
		{
			get
			{
				return this.colorType;
			}
			set
			{
				this.colorType = value;
				this.ShowSwatch();
			}
		}

		internal override ToolStripItem CreateItem(ToolStripItem slot, bool inMenu)
		{
			ToolStripItem item = inMenu ? (ToolStripItem)new ToolStripMenuItem() : new ToolStripButton();
			item.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
			item.Click += (sender, e) =>
			{
				// A click opens the system colour dialog, so a choice here is always an RGB
				// colour. The Windows Ribbon colour picker is a drop-down of theme and standard
				// colours, and its Automatic and No Color entries set ColorType.
				using (ColorDialog dialog = new ColorDialog())
				{
					dialog.Color = this.color;
					dialog.FullOpen = true;
					if (dialog.ShowDialog(item.Owner) == DialogResult.OK)
					{
						this.Color = dialog.Color;
						this.Execute(null);
					}
				}
			};
			this.InitializeItem(item);
			this.ShowSwatch();
			return item;
		}

		private void ShowSwatch()
		{
			if (this.Item == null)
			{
				return;
			}
			Bitmap swatch = new Bitmap(16, 16);
			using (Graphics graphics = Graphics.FromImage(swatch))
			{
				if (this.colorType == SwatchColorType.RGB)
				{
					using (SolidBrush brush = new SolidBrush(this.color))
					{
						graphics.FillRectangle(brush, 0, 0, 16, 16);
					}
				}
				else if (this.colorType == SwatchColorType.NoColor)
				{
					graphics.DrawLine(Pens.Red, 0, 15, 15, 0);
				}
				graphics.DrawRectangle(Pens.Gray, 0, 0, 15, 15);
			}
			Image old = this.Item.Image;
			this.Item.Image = swatch;
			if (old != null)
			{
				old.Dispose();
			}
		}
	}
}
