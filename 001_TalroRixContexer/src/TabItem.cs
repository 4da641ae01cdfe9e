using System.Drawing;

namespace TalroRix.Contexer
{
	/// <summary>
	/// タブ列（TabStrip）の1つのタブ
	/// </summary>
	internal class TabItem
	{
		internal TabItem(string key, string text)
		{
			Key = key;
			Text = text;
		}

		/// <summary>
		/// タブを識別するキー
		/// </summary>
		internal string Key { get; private set; }

		/// <summary>
		/// タブに表示する文字
		/// </summary>
		internal string Text { get; set; }

		/// <summary>
		/// タブ列の中での位置（RelayoutTabsで決まる）
		/// </summary>
		internal Rectangle Bounds { get; set; }
	}
}
