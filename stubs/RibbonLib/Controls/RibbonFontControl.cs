// Stand-in for RibbonLib.Controls.RibbonFontControl: a button that shows the current font (family and
// size) and opens the font dialog; the chosen font and colour are read back through Family, Size,
// Bold, Italic, Underline, Strikethrough and ForegroundColor, and raise ExecuteEvent.
using System;
using System.Drawing;
using System.Windows.Forms;
using RibbonLib.Interop;

namespace RibbonLib.Controls
{
	/// <summary>リボンのフォント指定。</summary>
	public class RibbonFontControl : BaseRibbonControl
	{
		private string family;

		private int size;

		public RibbonFontControl(Ribbon ribbon, uint commandId)
			: base(ribbon, commandId)
		{
			this.Bold = FontProperties.NotSet;
			this.Italic = FontProperties.NotSet;
			this.Strikethrough = FontProperties.NotSet;
			this.Underline = FontUnderline.NotSet;
			this.VerticalPositioning = FontVerticalPosition.NotSet;
		}

		/// <summary>フォント名。</summary>
		public string Family
		{
			get
			{
				return this.family;
			}
			set
			{
				this.family = value;
				this.ShowFont();
			}
		}

		/// <summary>ポイント数 (0 は指定なし)。</summary>
		public int Size
		{
			get
			{
				return this.size;
			}
			set
			{
				this.size = value;
				this.ShowFont();
			}
		}

		public FontProperties Bold { get; set; }

		public FontProperties Italic { get; set; }

		public FontUnderline Underline { get; set; }

		public FontProperties Strikethrough { get; set; }

		public FontVerticalPosition VerticalPositioning { get; set; }

		/// <summary>文字色 (Color.Transparent は指定なし)。</summary>
		public Color ForegroundColor { get; set; }

		/// <summary>背景色 (Color.Transparent は指定なし)。</summary>
		public Color BackgroundColor { get; set; }

		internal override ToolStripItem CreateItem(ToolStripItem slot, bool inMenu)
		{
			ToolStripItem item = inMenu ? (ToolStripItem)new ToolStripMenuItem() : new ToolStripButton();
			// Here one button opens the font dialog, and Execute comes only after OK. The Windows
			// Ribbon font control is a row of family and size boxes and style buttons that execute
			// on each change and preview on hover.
			item.Click += (sender, e) => this.ChooseFont(item.Owner);
			this.InitializeItem(item);
			this.ShowFont();
			return item;
		}

		protected override void ApplyLabel()
		{
			this.ShowFont();
		}

		private void ChooseFont(IWin32Window owner)
		{
			using (FontDialog dialog = new FontDialog())
			{
				FontStyle style = FontStyle.Regular;
				if (this.Bold == FontProperties.Set)
				{
					style |= FontStyle.Bold;
				}
				if (this.Italic == FontProperties.Set)
				{
					style |= FontStyle.Italic;
				}
				if (this.Underline == FontUnderline.Set)
				{
					style |= FontStyle.Underline;
				}
				if (this.Strikethrough == FontProperties.Set)
				{
					style |= FontStyle.Strikeout;
				}
				dialog.Font = new Font(string.IsNullOrEmpty(this.family) ? SystemFonts.DefaultFont.Name : this.family, this.size > 0 ? this.size : 9, style);
				dialog.ShowColor = true;
				if (this.ForegroundColor != Color.Transparent && !this.ForegroundColor.IsEmpty)
				{
					dialog.Color = this.ForegroundColor;
				}
				if (dialog.ShowDialog(owner) != DialogResult.OK)
				{
					return;
				}
				Font font = dialog.Font;
				this.family = font.Name;
				this.size = (int)Math.Round(font.SizeInPoints);
				this.Bold = font.Bold ? FontProperties.Set : FontProperties.NotSet;
				this.Italic = font.Italic ? FontProperties.Set : FontProperties.NotSet;
				this.Underline = font.Underline ? FontUnderline.Set : FontUnderline.NotSet;
				this.Strikethrough = font.Strikeout ? FontProperties.Set : FontProperties.NotSet;
				// VerticalPositioning and BackgroundColor are never changed by the dialog, though
				// the Windows Ribbon rich font control has buttons for them.
				this.ForegroundColor = dialog.Color;
				this.ShowFont();
				this.Execute(null);
			}
		}

		private void ShowFont()
		{
			if (this.Item == null)
			{
				return;
			}
			string text = this.Label;
			if (!string.IsNullOrEmpty(this.family))
			{
				text = this.family + (this.size > 0 ? " " + this.size + "pt" : "");
			}
			this.Item.Text = text;
		}
	}
}
