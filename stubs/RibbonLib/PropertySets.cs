// Stand-in for RibbonLib's property sets (GalleryItemPropertySet, GalleryCommandPropertySet,
// RecentItemsPropertySet): plain holders of the values that the program puts into galleries and the
// recent-items list.
using System;
using RibbonLib.Interop;

namespace RibbonLib
{
	/// <summary>ギャラリーの項目またはカテゴリ。</summary>
	public class GalleryItemPropertySet
	{
		public GalleryItemPropertySet()
		{
			this.CategoryID = uint.MaxValue;
		}

		public string Label { get; set; }

		/// <summary>属するカテゴリ (カテゴリならその番号)。uint.MaxValue はカテゴリなし。</summary>
		public uint CategoryID { get; set; }

		public IUIImage ItemImage { get; set; }

		public object Tag { get; set; }
	}

	/// <summary>ギャラリーに置くコマンド。</summary>
	public class GalleryCommandPropertySet
	{
		public GalleryCommandPropertySet()
		{
			this.CategoryID = uint.MaxValue;
		}

		public uint CommandID { get; set; }

		public CommandType CommandType { get; set; }

		public uint CategoryID { get; set; }
	}

	/// <summary>最近使ったファイルの1項目。</summary>
	public class RecentItemsPropertySet
	{
		public string Label { get; set; }

		public string LabelDescription { get; set; }

		public bool Pinned { get; set; }
	}
}
