// Stand-in for RibbonLib.Controls.RibbonRecentItems: the application menu's list of recent files.
// The list that RecentItems holds is read each time the menu opens; choosing an entry raises
// ExecuteEvent with that RecentItemsPropertySet as CommandExecutionProperties.
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace RibbonLib.Controls
{
	/// <summary>最近使ったファイルの一覧。</summary>
	public class RibbonRecentItems : BaseRibbonControl
	{
		public RibbonRecentItems(Ribbon ribbon, uint commandId)
			: base(ribbon, commandId)
		{
		}

		/// <summary>表示する項目 (呼び出し側が持つ一覧をそのまま使います)。</summary>
		public IList<RecentItemsPropertySet> RecentItems { get; set; }

		internal override ToolStripItem CreateItem(ToolStripItem slot, bool inMenu)
		{
			ToolStripDropDownItem item = inMenu ? (ToolStripDropDownItem)new ToolStripMenuItem() : new ToolStripDropDownButton();
			item.DropDownItems.Add(new ToolStripMenuItem("(なし)") { Enabled = false });
			item.DropDownOpening += (sender, e) =>
			{
				item.DropDownItems.Clear();
				if (this.RecentItems != null)
				{
					int number = 1;
					foreach (RecentItemsPropertySet recent in this.RecentItems)
					{
						RecentItemsPropertySet chosen = recent;
						ToolStripMenuItem menuItem = new ToolStripMenuItem("&" + number + " " + recent.Label);
						menuItem.ToolTipText = recent.LabelDescription;
						menuItem.Checked = recent.Pinned;
						menuItem.Click += (s, a) => this.Execute(chosen);
						item.DropDownItems.Add(menuItem);
						number++;
					}
				}
				if (item.DropDownItems.Count == 0)
				{
					item.DropDownItems.Add(new ToolStripMenuItem("(なし)") { Enabled = false });
				}
			};
			this.InitializeItem(item);
			return item;
		}
	}
}
