using System;
using System.Windows.Forms;

namespace TalroRix.Contexer
{
	/// <summary>
	/// パネル（シート・フォーム・表）を表示するビュー
	/// </summary>
	internal class AddinView : UserControl
	{
	}
}
