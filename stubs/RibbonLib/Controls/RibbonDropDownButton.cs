// Stand-in for RibbonLib.Controls.RibbonDropDownButton: the drop-down button that the markup builds
// with its commands inside; the control only gives it Label and Enabled.
using System;
using System.Windows.Forms;

namespace RibbonLib.Controls
{
	/// <summary>リボンのドロップダウンボタン。</summary>
	public class RibbonDropDownButton : BaseRibbonControl
	{
		public RibbonDropDownButton(Ribbon ribbon, uint commandId)
			: base(ribbon, commandId)
		{
		}

		internal override ToolStripItem CreateItem(ToolStripItem slot, bool inMenu)
		{
			ToolStripItem item = slot as ToolStripDropDownItem;
			if (item == null)
			{
				item = inMenu ? (ToolStripItem)new ToolStripMenuItem() : new ToolStripDropDownButton();
			}
			this.InitializeItem(item);
			return item;
		}
	}
}
