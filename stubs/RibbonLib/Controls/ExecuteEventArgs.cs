// Stand-in for RibbonLib.Controls.Events.ExecuteEventArgs: what a ribbon command passes to its
// ExecuteEvent handlers (here: the gallery item or recent item that was chosen, if any).
using System;

namespace RibbonLib.Controls.Events
{
	/// <summary>コマンド実行の引数。</summary>
	public class ExecuteEventArgs : EventArgs
	{
		public ExecuteEventArgs(object commandExecutionProperties)
		{
			this.CommandExecutionProperties = commandExecutionProperties;
		}

		/// <summary>選ばれたギャラリー項目 (GalleryItemPropertySet) や最近使ったファイル (RecentItemsPropertySet)。</summary>
		public object CommandExecutionProperties { get; private set; }
	}
}
