// Stand-in for RibbonLib.Controls.RibbonTab and RibbonTabGroup: a ribbon tab (its heading button on
// the tab row) and a contextual tab group, whose tabs show only while ContextAvailable is Available
// or Active (Active also brings its first tab to the front).
using System;
using System.Windows.Forms;
using RibbonLib.Interop;

namespace RibbonLib.Controls
{
	/// <summary>リボンのタブ。</summary>
	public class RibbonTab : BaseRibbonControl
	{
		public RibbonTab(Ribbon ribbon, uint commandId)
			: base(ribbon, commandId)
		{
		}

		/// <summary>マークアップから作ったタブの見出しボタンに結び付けます。</summary>
		internal void Attach(ToolStripItem tabButton)
		{
			this.InitializeItem(tabButton);
		}
	}

	/// <summary>リボンのコンテキストタブグループ。</summary>
	public class RibbonTabGroup : BaseRibbonControl
	{
		private ContextAvailability contextAvailable = ContextAvailability.NotAvailable;

		public RibbonTabGroup(Ribbon ribbon, uint commandId)
			: base(ribbon, commandId)
		{
		}

		/// <summary>タブグループの表示状態。</summary>
		public ContextAvailability ContextAvailable
		{
			get
			{
				return this.contextAvailable;
			}
			set
			{
				this.contextAvailable = value;
				this.Ribbon.SetTabGroupAvailability(this.CommandID, value);
			}
		}
	}
}
