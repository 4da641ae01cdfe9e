// Stand-in for RibbonLib.Interop (the Windows Ribbon framework's COM types as RibbonLib declares them):
// only the enums and interfaces that the program uses. Here they describe the state of the tool strip
// items that the stand-in Ribbon builds.
using System;

namespace RibbonLib.Interop
{
	/// <summary>コンテキストタブグループの表示状態。</summary>
	public enum ContextAvailability
	{
		NotAvailable = 0,
		Available = 1,
		Active = 2,
	}

	/// <summary>フォントの太字・斜体・取り消し線の状態。</summary>
	public enum FontProperties
	{
		NotAvailable = 0,
		NotSet = 1,
		Set = 2,
	}

	/// <summary>フォントの下線の状態。</summary>
	public enum FontUnderline
	{
		NotAvailable = 0,
		NotSet = 1,
		Set = 2,
	}

	/// <summary>フォントの上付き・下付き。</summary>
	public enum FontVerticalPosition
	{
		NotAvailable = 0,
		NotSet = 1,
		SuperScript = 2,
		SubScript = 3,
	}

	/// <summary>色選択の種類。</summary>
	public enum SwatchColorType
	{
		NoColor = 0,
		Automatic = 1,
		RGB = 2,
	}

	/// <summary>ギャラリーに置くコマンドの種類。</summary>
	public enum CommandType
	{
		Unknown = 0,
		Group = 1,
		Action = 2,
		Anchor = 3,
		Context = 4,
		Collection = 5,
		Commandcollection = 6,
		Decimal = 7,
		Boolean = 8,
		Font = 9,
		RecentItems = 10,
		ColorAnchor = 11,
		ColorCollection = 12,
	}

	/// <summary>ギャラリーの項目またはカテゴリの一覧。</summary>
	public interface IUICollection
	{
		void GetCount(out uint count);

		void GetItem(uint index, out object item);

		void Add(object item);

		void RemoveAt(uint index);

		void Clear();
	}

	/// <summary>リボンに表示する画像。</summary>
	public interface IUIImage
	{
		/// <summary>画像のビットマップ。</summary>
		System.Drawing.Bitmap Bitmap { get; }
	}
}
