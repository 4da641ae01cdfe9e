// Stand-in for RibbonLib.Controls.RibbonButton: a ribbon button shown as a tool strip button (a menu
// item inside a drop-down); a click raises ExecuteEvent.
using System;
using System.Windows.Forms;
using RibbonLib.Interop;

namespace RibbonLib.Controls
{
	/// <summary>リボンのボタン。</summary>
	public class RibbonButton : BaseRibbonControl
	{
		private IUIImage smallImage;

		public RibbonButton(Ribbon ribbon, uint commandId)
			: base(ribbon, commandId)
		{
		}

		/// <summary>呼び出し側が自由に使う値。</summary>
		public object Tag { get; set; }

		public IUIImage SmallImage
		{
			get
			{
				return this.smallImage;
			}
			set
			{
				this.smallImage = value;
				if (this.Item != null)
				{
					this.Item.Image = value == null ? null : value.Bitmap;
				}
			}
		}

		internal override ToolStripItem CreateItem(ToolStripItem slot, bool inMenu)
		{
			ToolStripItem item = inMenu ? (ToolStripItem)new ToolStripMenuItem() : new ToolStripButton();
			item.Click += (sender, e) => this.Execute(null);
			this.InitializeItem(item);
			return item;
		}
	}
}
