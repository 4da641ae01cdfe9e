/*
 * Holds the form layout of one Context: a list of LayoutItem objects grouped by their ContextKey
 * string, so one context can carry items for several names. Those items are property inputs with
 * their hidden label companions, one radio item per enumeration element, command buttons and drawn
 * shapes. Items are created by the Create and Add methods, and LayoutItems or ArrangeGrid then
 * give them locations, with project.Scale turning the design constants into screen units. The
 * current name field decides which items most methods see, and LayoutItem.MatchesName can write
 * that name into an item that has none. Static helpers turn enums, anchors and fonts into saved
 * strings and back, and ExtraSettingsText packs free key/value settings, FrameIndex included, into
 * one string.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using System.Windows.Forms;

namespace TalroRix.Contexer
{
	internal class ContextLayout
	{
		#region "クラス定数"
		internal const int SlotCode13A = 13;
		internal const int SlotCode1 = 1;
		internal const int SlotCode2 = 2;
		internal const int SlotCode5 = 5;
		internal const int SlotCode6 = 6;
		internal const int SlotCode7 = 7;
		internal const int SlotCode8 = 8;
		internal const int SlotCode9 = 9;
		internal const int SlotCode10 = 10;
		internal const int SlotCode11 = 11;
		internal const int SlotCode12 = 12;
		internal const int SlotCode13B = 13;
		internal const int SlotCode14 = 14;
		internal const int SlotCode15 = 15;
		internal const int SlotCode16 = 16;
		internal const int SlotCode17 = 17;
		internal const int SlotCode18 = 18;
		internal const int SlotCode19 = 19;
		internal const int SlotCode20 = 20;
		internal const int SlotCode21 = 21;
		internal const int SlotCode22 = 22;
		internal const int SlotCode23 = 23;
		internal const int SlotCode24 = 24;
		internal const int SlotCode28 = 28;
		internal const int SlotCode25 = 25;
		internal const int SlotCode26 = 26;
		internal const int SlotCode27 = 27;
		internal const int SlotCode29 = 29;
		internal const int SlotCode30 = 30;
		internal const int SlotCode31 = 31;
		internal const int SlotCode32 = 32;
		internal const string DefaultFontName = "Meiryo UI";

		/// <summary>
		/// Design sizes in unscaled units. Most uses pass them through project.Scale, but
		/// OriginalSize adds MarginX and MarginY as they are. LabelWidth also serves as the width
		/// of DefaultButtonSize, which LayoutItems gives to value inputs that have no size.
		/// </summary>
		internal const int LabelWidth = 110;
		private const int ButtonHeight = 20;
		private const int ControlWidth = 110;
		private const int ControlHeight = 20;
		private const int GroupHeight = 100;
		internal const int MarginX = 20;
		internal const int MarginY = 20;
		internal const int Spacing = 10;
		internal const int RowHeight = 30;
		internal const int InnerSpacing = 10;

		/// <summary>
		/// ExtraSettingsText joins records with U+001E and splits each key from its value at the
		/// first U+001F. A record only reads back unchanged if its key has no U+001F and its value
		/// has no U+001E.
		/// </summary>
		private const char RecordSeparator = '\u001E';
		/// <summary>
		/// Key under which FrameIndex keeps its number inside extraSettings, so it is saved and
		/// restored together with the other extra settings.
		/// </summary>
		private const string FrameIndexKey = "FrameIndex";
		#endregion

		#region "クラス変数"
		/// <summary>
		/// Filled on first use by InitKindNames. ParseKind, KindToName and KindToLabel each check
		/// for null before they read it.
		/// </summary>
		static Dictionary<ControlKind, NameLabelPair> kindNames = null;

		/// <summary>
		/// Listed in ViewMode2 value order (Table = 0 through Addin = 3), so an index into this
		/// array equals the enum value. ViewModeToName writes "Chart" rather than the "Addin"
		/// listed here, and ParseViewMode reads both.
		/// </summary>
		internal static readonly string[] ViewModeNames = new string[] { "Table", "TableText", "Text", "Addin" };
		/// <summary>
		/// In SizeLevel2 value order, Small = 0 through Huge = 3. ParseSizeLevel accepts these
		/// labels as well as the English names.
		/// </summary>
		internal static readonly string[] SizeLevelLabels = new string[] { "小", "中", "大", "特大" };
		/// <summary>
		/// In Edge value order (Top = 0 through Right = 3), and EdgeLabels on the next line follows
		/// the same order.
		/// </summary>
		internal static readonly string[] EdgeNames = new string[] { "Top", "Bottom", "Left", "Right" };
		internal static readonly string[] EdgeLabels = new string[] { "上", "下", "左", "右" };
		/// <summary>
		/// AlignmentToLabel indexes this as 0 = Near, 1 = Center, 2 = Far. That is not the numeric
		/// order of TextAlignment, where Center = 0, Far = 1 and Near = 2.
		/// </summary>
		internal static readonly string[] AlignmentLabels = new string[] { "左寄せ", "中央寄せ", "右寄せ" };
		/// <summary>
		/// Index 0 is Ascending and index 1 is Descending, one less than the SortOrder values.
		/// </summary>
		internal static readonly string[] SortOrderNames = new string[] { "ASC", "DESC" };
		internal static readonly string[] SortOrderLabels = new string[] { "昇順", "降順" };

		/// <summary>
		/// Fonts built by ApplyFont, keyed by font name and size. The field is static, so every
		/// ContextLayout in the process shares these Font objects.
		/// </summary>
		static Dictionary<string, Font> fontCache = new Dictionary<string, Font>();
		#endregion

		#region "インスタンス変数"
		private readonly Context context;
		private readonly Project project;
		private bool isVisible = true;
		private bool showHeader;
		private bool showFooter;
		private bool isEnabled = true;
		private bool isAutoSize = true;
		private Edge anchorSide = Edge.Left;
		private ViewMode2 viewMode;
		private int columnCount = 1;
		private int defaultWidth = 280;
		private int innerWidth = 200;
		private int minimumWidth = 50;
		private int currentIndex;
		/// <summary>
		/// Empty means no explicit size has been set, and the Size property then falls back to
		/// OriginalSize.
		/// </summary>
		private Size panelSize = Size.Empty;
		private int position;
		/// <summary>
		/// Every ContextKey this layout works with. AddCommandButtons adds one button per entry,
		/// and NamesText is the saved form of the list.
		/// </summary>
		private List<string> names = new List<string>();
		/// <summary>
		/// The name currently being edited. Most lookups filter items through MatchesCurrentName
		/// with this value, and a null name matches every item.
		/// </summary>
		private string name;
		private bool showNames = true;
		private bool isLocked;
		private Size controlSize;
		private Size buttonSize;
		private Size groupSize;
		private SizeLevel2 sizeLevel = SizeLevel2.Medium;
		private bool isBusy;
		/// <summary>
		/// Starts true. While it is set, the button passes of LayoutItems place command buttons
		/// again even when they are already placed.
		/// </summary>
		private bool isDirty = true;
		/// <summary>
		/// Items for every name, in insertion order. Several methods replace this list with a
		/// filtered copy instead of removing in place, so a reference taken from Items before such
		/// a call no longer sees later changes.
		/// </summary>
		private List<LayoutItem> items = new List<LayoutItem>();
		/// <summary>
		/// Highest Sequence handed out by NextSequence or seen by AddItem.
		/// </summary>
		private int sequence;
		/// <summary>
		/// Stays null until ExtraSettingsText is assigned or FrameIndex is set. GetExtraValueOr
		/// reads it without a null check, so GetExtraValue, GetExtraFlag and SetExtraValue need one
		/// of those two first.
		/// </summary>
		private Dictionary<string, string> extraSettings;
		#endregion

		#region "クラス関数"
		/// <summary>
		/// Matches the exact saved names. "Chart" also yields Addin because ViewModeToName writes
		/// that name for Addin, so both spellings read back the same. Null or any other text falls
		/// back to Text.
		/// </summary>
		internal static ViewMode2 ParseViewMode(string b)
		{
			switch (b)
			{
				case "Table": { return ViewMode2.Table; }
				case "TableText": { return ViewMode2.TableText; }
				case "Text": { return ViewMode2.Text; }
				case "Addin": { return ViewMode2.Addin; }
				case "Chart": { return ViewMode2.Addin; }
			}

			return ViewMode2.Text;
		}

		/// <summary>
		/// Writes "Chart" for Addin. An alias such as ViewMode2.Form shares its value with Text and
		/// so writes "Text". Values outside the four give an empty string, which ParseViewMode
		/// reads as Text.
		/// </summary>
		internal static string ViewModeToName(ViewMode2 b)
		{
			switch (b)
			{
				case ViewMode2.Table: { return "Table"; }
				case ViewMode2.TableText: { return "TableText"; }
				case ViewMode2.Text: { return "Text"; }
				case ViewMode2.Addin: { return "Chart"; }
			}

			return "";
		}

		/// <summary>
		/// Accepts the English names written by SizeLevelToName and the Japanese labels in
		/// SizeLevelLabels. Null or anything else gives Medium, the same as the field's initial
		/// value.
		/// </summary>
		internal static SizeLevel2 ParseSizeLevel(string b)
		{
			switch (b)
			{
				case "Small": { return SizeLevel2.Small; }
				case "Medium": { return SizeLevel2.Medium; }
				case "Large": { return SizeLevel2.Large; }
				case "Huge": { return SizeLevel2.Huge; }
				case "小": { return SizeLevel2.Small; }
				case "中": { return SizeLevel2.Medium; }
				case "大": { return SizeLevel2.Large; }
				case "特大": { return SizeLevel2.Huge; }
			}

			return SizeLevel2.Medium;
		}

		/// <summary>
		/// Aliases such as Big or ExtraLarge share their value with Large or Huge, so they are
		/// written under those names.
		/// </summary>
		internal static string SizeLevelToName(SizeLevel2 b)
		{
			switch (b)
			{
				case SizeLevel2.Small: { return "Small"; }
				case SizeLevel2.Medium: { return "Medium"; }
				case SizeLevel2.Large: { return "Large"; }
				case SizeLevel2.Huge: { return "Huge"; }
			}

			return "";
		}
		
		/// <summary>
		/// Accepts the English names written by EdgeToName or the labels in EdgeLabels. Null or
		/// unknown text gives Top.
		/// </summary>
		internal static Edge ParseEdge(string b)
		{
			switch (b)
			{
				case "Top": { return Edge.Top; }
				case "Bottom": { return Edge.Bottom; }
				case "Left": { return Edge.Left; }
				case "Right": { return Edge.Right; }
				case "上": { return Edge.Top; }
				case "左": { return Edge.Left; }
				case "下": { return Edge.Bottom; }
				case "右": { return Edge.Right; }
			}

			return Edge.Top;
		}

		internal static string EdgeToName(Edge b)
		{
			switch (b)
			{
				case Edge.Top: { return "Top"; }
				case Edge.Bottom: { return "Bottom"; }
				case Edge.Left: { return "Left"; }
				case Edge.Right: { return "Right"; }
			}

			return "";
		}

		internal static string EdgeToLabel(Edge b)
		{
			switch (b)
			{
				case Edge.Top: { return "上"; }
				case Edge.Bottom: { return "下"; }
				case Edge.Left: { return "左"; }
				case Edge.Right: { return "右"; }
			}

			return "";
		}

		/// <summary>
		/// Returns the kind whose saved name or Japanese label equals the text, so both "Text2" and
		/// its label give MultiLineText. Every name and label in InitKindNames is distinct, so at
		/// most one entry can match. Text not in the table, null included, gives Text.
		/// </summary>
		internal static ControlKind ParseKind(string b)
		{
			if (kindNames == null) {
				InitKindNames();
			}
			
			ControlKind dt = ControlKind.Text;
			foreach(KeyValuePair<ControlKind, NameLabelPair> a in kindNames) {
				if(a.Value.Name == b || a.Value.Label == b) {
					dt = a.Key;
					break;
				}
			}
			
			return dt;
		}

		/// <summary>
		/// Kinds without an entry, such as Box, Label or the Reserved values, give an empty string,
		/// which ParseKind turns back into Text.
		/// </summary>
		internal static string KindToName(ControlKind b)
		{
			if (kindNames == null) {
				InitKindNames();
			}
			
			NameLabelPair dt;
			if (kindNames.TryGetValue(b, out dt))	{
				return dt.Name;
			}

			return "";
		}

		internal static string KindToLabel(ControlKind b)
		{
			if (kindNames == null) {
				InitKindNames();
			}
			
			NameLabelPair dt;
			if (kindNames.TryGetValue(b, out dt)) {
				return dt.Label;
			}

			return "";
		}
		
		/// <summary>
		/// Builds the name/label table for fifteen ControlKind values. Some saved names differ from
		/// the enum names (MultiLineText is "Text2", Picture is "Pict", Url is "URL"), so saved
		/// data must go through this table and not through Enum.ToString.
		/// </summary>
		static void InitKindNames()
		{
			kindNames = new Dictionary<ControlKind, NameLabelPair>();
			kindNames[ControlKind.Text] = new NameLabelPair("Text", "テキスト");
			kindNames[ControlKind.MultiLineText] = new NameLabelPair("Text2", "テキスト(複数行)");
			kindNames[ControlKind.Combo] = new NameLabelPair("Combo", "プルダウン");
			kindNames[ControlKind.ComboList] = new NameLabelPair("ComboList", "プルダウンリスト");
			kindNames[ControlKind.Radio] = new NameLabelPair("Radio", "ラジオボタン");
			kindNames[ControlKind.Check] = new NameLabelPair("Check", "チェックボックス");
			kindNames[ControlKind.Date] = new NameLabelPair("Date", "カレンダー");

			kindNames[ControlKind.Picture] = new NameLabelPair("Pict", "画像");
			kindNames[ControlKind.File] = new NameLabelPair("File", "ファイル");
			kindNames[ControlKind.Url] = new NameLabelPair("URL", "ブラウザ");
			kindNames[ControlKind.Preview] = new NameLabelPair("Preview", "プレビュー");
			kindNames[ControlKind.ProgressBar] = new NameLabelPair("ProgressBar", "進捗バー");
			kindNames[ControlKind.ListBox] = new NameLabelPair("ListBox", "リストボックス");
			kindNames[ControlKind.SpinBox] = new NameLabelPair("SpinBox", "スピンボックス");
			kindNames[ControlKind.GanttBar] = new NameLabelPair("GanttBar", "ガントバー(β)");
		}
		
		/// <summary>
		/// Accepts both the Japanese labels and the names Near, Center and Far. Anything else gives
		/// Near.
		/// </summary>
		internal static TextAlignment ParseAlignment(string b)
		{
			switch (b)
			{
				case "左寄せ":
				case "Near": { return TextAlignment.Near; }
				case "中央寄せ":
				case "Center": { return TextAlignment.Center; }
				case "右寄せ":
				case "Far": { return TextAlignment.Far; }
			}

			return TextAlignment.Near;
		}

		/// <summary>
		/// TextAlignment values 3 to 6 are not in the switch and give an empty string, which
		/// ParseAlignment reads as Near.
		/// </summary>
		internal static string AlignmentToName(TextAlignment b)
		{
			switch (b)
			{
				case TextAlignment.Center: { return "Center"; }
				case TextAlignment.Far: { return "Far"; }
				case TextAlignment.Near: { return "Near"; }
			}

			return "";
		}

		internal static string AlignmentToLabel(TextAlignment b)
		{
			switch (b)
			{
				case TextAlignment.Center: { return AlignmentLabels[1]; }
				case TextAlignment.Far: { return AlignmentLabels[2]; }
				case TextAlignment.Near: { return AlignmentLabels[0]; }
			}

			return "";
		}

		/// <summary>
		/// Near becomes Left and Far becomes Right. Any value outside the three also becomes Left.
		/// </summary>
		internal static HorizontalAlignment AlignmentToHorizontal(TextAlignment b)
		{
			switch (b)
			{
				case TextAlignment.Center: { return HorizontalAlignment.Center; }
				case TextAlignment.Far: { return HorizontalAlignment.Right; }
				case TextAlignment.Near: { return HorizontalAlignment.Left; }
			}

			return HorizontalAlignment.Left;
		}

		/// <summary>
		/// Each value becomes the vertically centred ContentAlignment on the matching side. Values
		/// outside the three give MiddleLeft.
		/// </summary>
		internal static ContentAlignment AlignmentToContent(TextAlignment b)
		{
			switch (b)
			{
				case TextAlignment.Center: { return ContentAlignment.MiddleCenter; }
				case TextAlignment.Far: { return ContentAlignment.MiddleRight; }
				case TextAlignment.Near: { return ContentAlignment.MiddleLeft; }
			}

			return ContentAlignment.MiddleLeft;
		}

		internal static StringAlignment AlignmentToStringAlignment(TextAlignment b)
		{
			switch (b)
			{
				case TextAlignment.Center: { return StringAlignment.Center; }
				case TextAlignment.Far: { return StringAlignment.Far; }
				case TextAlignment.Near: { return StringAlignment.Near; }
			}

			return StringAlignment.Near;
		}

		/// <summary>
		/// Writes the flags as member names joined with '+'. For example, Top | Left becomes
		/// "Left+Top". FlagsToString explains the order.
		/// </summary>
		internal static string AnchorToString(AnchorStyles b)
		{
			return FlagsToString<AnchorStyles>((int)b);
		}

		/// <summary>
		/// Walks the enum's values from the largest returned by Enum.GetValues down to the
		/// smallest. It takes each non-zero value whose bits are all set in b and clears those
		/// bits. For AnchorStyles (Top 1, Bottom 2, Left 4, Right 8), b = 5 takes Left and then Top
		/// and returns "Left+Top". A zero value such as AnchorStyles.None gives an empty string.
		/// </summary>
		static string FlagsToString<T>(int b) where T : struct
		{
			Type c = typeof(T);

			Array values = Enum.GetValues(c);
			List<string> flagNames = new List<string>();
			for (int fb = values.Length - 1; fb >= 0; fb--)
			{
				int value = (int)values.GetValue(fb);
				if (value != 0 && (b & value) == value)
				{
					flagNames.Add(Enum.GetName(c, value));
					// Clearing the matched bits means a smaller member later in the walk can only
					// match bits that no earlier member has taken.
					b = b ^ value;
				}
			}

			return String.Join("+", flagNames.ToArray());
		}
		
		internal static AnchorStyles ParseAnchor(string b)
		{
			return ParseFlags<AnchorStyles>(b);
		}

		/// <summary>
		/// Splits on '+' and ORs the members together, ignoring case, so "left+TOP" gives Top |
		/// Left (5). Null or empty text gives default(T), which is None for AnchorStyles. A part
		/// that is not a member name makes Enum.Parse throw, and so does the empty part in text
		/// such as "Top+".
		/// </summary>
		static T ParseFlags<T>(string b) where T : struct
		{
			if (String.IsNullOrEmpty(b)) return default(T);

			Type c = typeof(T);
			int flags = 0;
			
			foreach (string d in b.Split(new char[] { '+' }))
			{
				Object fa = Enum.Parse(c, d, true);
				flags |= (int)fa;
			}

			return (T)Enum.ToObject(c, flags);
		}
		
		/// <summary>
		/// Accepts ASC and DESC or their Japanese labels. Unknown text gives Ascending.
		/// </summary>
		internal static SortOrder ParseSortOrder(string b)
		{
			switch (b)
			{
				case "ASC": { return SortOrder.Ascending; }
				case "DESC": { return SortOrder.Descending; }
				case "昇順": { return SortOrder.Ascending; }
				case "降順": { return SortOrder.Descending; }
			}

			return SortOrder.Ascending;
		}

		/// <summary>
		/// SortOrder.None is not in the switch and is written as "ASC", so it reads back as
		/// Ascending.
		/// </summary>
		internal static string SortOrderToName(SortOrder b)
		{
			switch (b)
			{
				case SortOrder.Ascending: { return "ASC"; }
				case SortOrder.Descending: { return "DESC"; }
			}

			return "ASC";
		}

		internal static string SortOrderToLabel(SortOrder b)
		{
			switch (b)
			{
				case SortOrder.Ascending: { return "昇順"; }
				case SortOrder.Descending: { return "降順"; }
			}

			return "昇順";
		}
		#endregion

		#region "コンストラクタ・コピー"
		/// <summary>
		/// The default widths are scaled once, here, through project.Scale. Values copied in later
		/// are taken as already scaled.
		/// </summary>
		internal ContextLayout(Context owner)
		{
			context = owner;
			// owner.Project must already be set, because the three width defaults below are scaled
			// through it straight away.
			project = owner.Project;
			defaultWidth = project.Scale(defaultWidth);
			innerWidth = project.Scale(innerWidth);
			minimumWidth = project.Scale(minimumWidth);
		}

		/// <summary>
		/// Copies display flags, view mode, widths and size level from another layout. The other
		/// layout's names are appended to this layout's list instead of replacing it. The item
		/// list, the current name and extraSettings are not touched, and ImportItems copies items
		/// separately.
		/// </summary>
		internal void CopyFrom(ContextLayout other)
		{
			isVisible = other.isVisible;
			showHeader = other.showHeader;
			showNames = other.showNames;
			isLocked = other.isLocked;
			isBusy = other.isBusy;
			isDirty = other.isDirty;
			anchorSide = other.anchorSide;
			viewMode = other.viewMode;
			defaultWidth = other.defaultWidth;
			innerWidth = other.innerWidth;
			minimumWidth = other.minimumWidth;
			foreach (string otherName in other.names)
			{
				names.Add(otherName);
			}
			showFooter = other.showFooter;
			isEnabled = other.isEnabled;
			isAutoSize = other.isAutoSize;
			sizeLevel = other.sizeLevel;
		}

		/// <summary>
		/// Replaces this layout's items with copies made for this context. CloneFor builds each
		/// item in the target context. CopyFrom then adds the active and placed flags and, for
		/// property items, rebinds the item to this context's property with the same Id. For
		/// picture captions and button resource names that IsCtpPath accepts, the text after the
		/// first four characters goes to ImportAttachedResource, which brings that resource over
		/// from the source project.
		/// </summary>
		internal void ImportItems(Context source, CopyOptions options)
		{
			items.Clear();
			foreach (LayoutItem sourceItem in source.StoreState.Items)
			{
				LayoutItem item = sourceItem.CloneFor(context, options);
				item.CopyFrom(sourceItem);
				items.Add(item);
				if (item.Kind == LayoutItem.ItemKind.Pict)
				{
					string caption = item.Caption;
					if (AttachedResource.IsCtpPath(caption))
					{
						string resourcePath = caption.Substring(4);
						project.ImportAttachedResource(source.Project, resourcePath);
					}
				}
				else if (item.Kind == LayoutItem.ItemKind.Button)
				{
					string resourceName = item.ResourceName;
					if (AttachedResource.IsCtpPath(resourceName))
					{
						string resourcePath = resourceName.Substring(4);
						project.ImportAttachedResource(source.Project, resourcePath);
					}
				}
			}
		}

		/// <summary>
		/// Increments before returning, so the first number handed out on a new layout is 1.
		/// AddItem treats a Sequence of 0 as not yet numbered.
		/// </summary>
		internal int NextSequence()
		{
			sequence = sequence + 1;
			return sequence;
		}
		#endregion

		#region "プロパティ"
		public int Position
		{
			get { return position; }
			set { position = value; }
		}

		public SizeLevel2 SizeLevel
		{
			get { return sizeLevel; }
			set { sizeLevel = value; }
		}

		public Edge AnchorSide
		{
			get { return anchorSide; }
			set { anchorSide = value; }
		}

		public ViewMode2 ViewMode
		{
			get { return viewMode; }
			set
			{
				if (viewMode == value) return;
				viewMode = value;
			}
		}

		internal List<LayoutItem> Items
		{
			get { return items; }
		}

		/// <summary>
		/// The setter stores the caller's list object itself, so changes made through either
		/// reference affect both.
		/// </summary>
		public List<string> Names
		{
			get { return names; }
			set { names = value; }
		}

		/// <summary>
		/// Saved form of Names: each name followed by ';'. For example, ["A", "B"] gives "A;B;" and
		/// an empty list gives an empty string.
		/// </summary>
		internal string NamesText
		{
			get
			{
				StringBuilder sb = new StringBuilder();
				foreach (string n in names)
				{
					sb.Append(n + ";");
				}
				return sb.ToString();
			}
			// Reads names up to each ';' and drops any text after the last ';'. So "A;B" gives
			// only ["A"], and "A;;B;" gives "A", an empty name and "B".
			set
			{
				string text = value;
				names.Clear();
				int index = text.IndexOf(';');
				while (text.Length > 0 && index >= 0)
				{
					names.Add(text.Substring(0, index));
					text = text.Substring(index + 1);
					index = text.IndexOf(';');
				}
			}
		}

		public string Name
		{
			get { return name; }
			set { name = value; }
		}

		/// <summary>
		/// Null when there are no names. A null target then matches every item in MatchesName.
		/// </summary>
		internal string FirstName
		{
			get
			{
				if (names.Count == 0) return null;
				return names[0];
			}
		}

		/// <summary>
		/// Keeps the current name consistent with Names. A name no longer listed becomes the first
		/// listed name, and any name becomes null once the list is empty. For example, names ["A",
		/// "B"] with name "C" gives "A". A null name stays null even when names exist.
		/// </summary>
		internal void ValidateName()
		{
			if (name != null && names.Count > 0 && !names.Contains(name))
			{
				name = names[0];
				return;
			}
			if (name != null && names.Count == 0)
			{
				name = null;
			}
		}

		internal bool IsDirty
		{
			get { return isDirty; }
			set { isDirty = value; }
		}

		internal bool IsAutoSize
		{
			get { return isAutoSize; }
			set { isAutoSize = value; }
		}

		internal Size ControlSize
		{
			get { return controlSize; }
			set { controlSize = value; }
		}

		internal Size ButtonSize
		{
			get { return buttonSize; }
			set { buttonSize = value; }
		}

		internal Size GroupSize
		{
			get { return groupSize; }
			set { groupSize = value; }
		}

		internal int ColumnCount
		{
			get { return columnCount; }
			set { columnCount = value; }
		}

		internal int DefaultWidth
		{
			get { return defaultWidth; }
			set { defaultWidth = value; }
		}

		internal int InnerWidth
		{
			get { return innerWidth; }
			set { innerWidth = value; }
		}

		internal int MinimumWidth
		{
			get { return minimumWidth; }
			set { minimumWidth = value; }
		}

		internal int CurrentIndex
		{
			get { return currentIndex; }
			set { currentIndex = value; }
		}

		/// <summary>
		/// シートの中での位置(LayoutTreeのスロット番号)。0はまだ置かれていないことを表す。
		/// ExtraSettingsTextと一緒に保存されるよう、追加設定の "FrameIndex" に持つ。
		/// </summary>
		internal int FrameIndex
		{
			get
			{
				int value;
				// A missing key and text that is not an integer both read as 0, the same value
				// that means "not yet placed".
				if (extraSettings != null && int.TryParse(GetExtraValue(FrameIndexKey), out value))
				{
					return value;
				}
				return 0;
			}
			set
			{
				if (extraSettings == null)
				{
					// Creates the dictionary when ExtraSettingsText has never been assigned, so
					// FrameIndex can be set on a new layout.
					extraSettings = new Dictionary<string, string>();
				}
				SetExtraValue(FrameIndexKey, value.ToString());
			}
		}

		/// <summary>
		/// シートの中で使う大きさ(拡大率を掛ける前)。設定されていなければOriginalSizeを返す。
		/// </summary>
		internal Size Size
		{
			get { return panelSize.IsEmpty ? OriginalSize : panelSize; }
			set { panelSize = value; }
		}

		/// <summary>
		/// 配置された項目がすべて収まる大きさ(余白込み)。幅はDefaultWidthより小さくしない。
		/// </summary>
		internal Size OriginalSize
		{
			get
			{
				int right = 0;
				int bottom = 0;
				foreach (LayoutItem item in items)
				{
					if (!item.IsActive) continue;
					right = Math.Max(right, item.Left + item.Width);
					bottom = Math.Max(bottom, item.Top + item.Height);
				}
				// Example: active items reaching x = 300 and y = 180, with defaultWidth 280, give
				// (320, 200). If they only reached x = 100, the width would stay at 280.
				return new Size(Math.Max(right + MarginX, defaultWidth), bottom + MarginY);
			}
		}

		/// <summary>
		/// 展開元をたどった階層の深さ。展開元のないコンテキストは0。
		/// </summary>
		internal int Level
		{
			get
			{
				int level = 0;
				for (Context owner = context.OwnerContext; owner != null; owner = owner.OwnerContext)
				{
					level++;
				}
				return level;
			}
		}

		/// <summary>
		/// Reports whether the first button for the current name whose command has this preset type
		/// is active. With no such button the answer is false.
		/// </summary>
		internal bool GetPresetChecked(UserCommand.PresetButtonType type)
		{
			foreach (LayoutItem item in items)
			{
				CommandButtonItem button = item as CommandButtonItem;
				if (button != null && MatchesCurrentName(item) && button.Command.PresetType == type)
				{
					return item.IsActive;
				}
			}
			return false;
		}

		/// <summary>
		/// Sets the active flag on the current name's first button for the preset. If there is no
		/// such button, a new one is added for the current name, but only when a command of that
		/// preset type already exists in context.UserCommands.
		/// </summary>
		internal void SetPresetChecked(UserCommand.PresetButtonType type, bool value)
		{
			bool found = false;
			foreach (LayoutItem item in items)
			{
				CommandButtonItem button = item as CommandButtonItem;
				if (button != null && MatchesCurrentName(item))
				{
					if (button.Command.PresetType == type)
					{
						button.IsActive = value;
						found = true;
						break;
					}
				}
			}
			if (!found)
			{
				UserCommand command = FindPresetCommand(type);
				if (command != null)
				{
					AddCommandButton(command, name, value);
				}
			}
		}

		internal bool ShowNames
		{
			get { return showNames; }
			set { showNames = value; }
		}

		internal bool IsLocked
		{
			get { return isLocked; }
			set { isLocked = value; }
		}

		internal bool IsVisible
		{
			get { return isVisible; }
			set { isVisible = value; }
		}

		internal bool ShowHeader
		{
			get { return showHeader; }
			set { showHeader = value; }
		}

		internal bool ShowFooter
		{
			get { return showFooter; }
			set { showFooter = value; }
		}

		internal bool IsEnabled
		{
			get { return isEnabled; }
			set { isEnabled = value; }
		}

		/// <summary>
		/// Null both when nothing is selected and when the context has no form, because
		/// GetSelectedItems returns an empty list in that case.
		/// </summary>
		public LayoutItem FirstSelectedItem
		{
			get
			{
				List<LayoutItem> selected = GetSelectedItems();
				if (selected.Count > 0) return selected[0];
				return null;
			}
		}

		internal bool IsBusy
		{
			get { return isBusy; }
			set { isBusy = value; }
		}
		#endregion

		#region "部品の追加・削除"
		/// <summary>
		/// Drops current-name items that have never been placed, and keeps placed ones and every
		/// item of other names. With a null current name every item counts as current.
		/// MatchesCurrentName may write the current name into unnamed items while deciding. The
		/// result is a new list object.
		/// </summary>
		internal void RemoveUnusedItems()
		{
			List<LayoutItem> list = new List<LayoutItem>();
			foreach (LayoutItem item in items)
			{
				if (!MatchesCurrentName(item) || item.IsPlaced)
				{
					list.Add(item);
				}
			}
			items = list;
		}

		/// <summary>
		/// Returns the current name's selected items. When context.HasForm is false the list is
		/// empty, so callers can iterate without a null check.
		/// </summary>
		internal List<LayoutItem> GetSelectedItems()
		{
			List<LayoutItem> list = new List<LayoutItem>();
			if (context.HasForm)
			{
				foreach (LayoutItem item in items)
				{
					if (MatchesCurrentName(item) && item.IsSelected)
					{
						list.Add(item);
					}
				}
			}
			return list;
		}

		internal void AddProperty(Context.Property property)
		{
			AddPropertyItems(property, name, false);
		}

		/// <summary>
		/// Adds the hidden label item first, then stops if a value item already exists for the
		/// property and name. A Radio property whose enumeration has no EnumContext gets one
		/// EnumValueItem per element, with Order counting 0, 1, 2 in element order. Any other
		/// property gets one PropertyItem with no size, which LayoutItems fills in. New items take
		/// the given selection state.
		/// </summary>
		internal void AddPropertyItems(Context.Property property, string targetName, bool selected)
		{
			EnsureHiddenValueItem(property, targetName);
			if (HasValueItem(property, targetName)) return;

			Enumeration enumeration = property.Enumeration;
			if (property.CellEditor == ControlKind.Radio && enumeration != null && enumeration.EnumContext == null)
			{
				int order = 0;
				foreach (Enumeration.Element element in property.Enumeration.ElementList)
				{
					EnumValueItem item = CreateEnumItem(property, targetName);
					// Replaces the Sequence that CreateEnumItem set. Each element is added before
					// the next one is counted, and new items start active, so successive elements
					// get rising numbers.
					item.Sequence = CountSelected();
					item.Caption = element.Name;
					item.Value = element.Value;
					item.Order = order++;
					items.Add(item);
					item.IsSelected = selected;
				}
			}
			else
			{
				LayoutItem item = CreateValueItem(property, targetName);
				items.Add(item);
				item.IsSelected = selected;
			}
		}

		/// <summary>
		/// Puts missing items for FirstName at the front of the list. The hidden item is inserted
		/// second, so when both are missing it ends up first and the value item second. Unlike
		/// AddPropertyItems, a Radio property gets a single PropertyItem here, not one item per
		/// element.
		/// </summary>
		internal void InsertPropertyItems(Context.Property property)
		{
			string targetName = FirstName;
			if (!HasValueItem(property, targetName))
			{
				PropertyItem valueItem = CreateValueItem(property, targetName);
				items.Insert(0, valueItem);
			}
			if (!HasHiddenItem(property, targetName))
			{
				PropertyItem hiddenItem = CreateHiddenValueItem(property, targetName);
				items.Insert(0, hiddenItem);
			}
		}

		/// <summary>
		/// Returns the new hidden item, or null when the name already had one. Null here means
		/// nothing was added, not that something failed.
		/// </summary>
		internal PropertyItem EnsureHiddenValueItem(Context.Property property, string targetName)
		{
			if (HasHiddenItem(property, targetName)) return null;

			PropertyItem item = CreateHiddenValueItem(property, targetName);
			items.Add(item);
			return item;
		}

		/// <summary>
		/// Builds the item but does not add it to the list. Sequence is the number of active items
		/// at that moment. The size stays empty, so LayoutItems later gives it DefaultButtonSize.
		/// </summary>
		internal PropertyItem CreateValueItem(Context.Property property, string targetName)
		{
			PropertyItem item = new PropertyItem(context, property);
			item.Sequence = CountSelected();
			item.ContextKey = targetName;
			item.FontName = project.TextFontName;
			item.FontSize = 11;
			item.ForeColor = Color.Black;
			item.BackColor = SystemColors.Window;
			return item;
		}

		/// <summary>
		/// The hidden item is a PropertyItem with isHiddenValue set. Its Kind reads as Label and
		/// its HasValue as false, so lookups for value items pass over it. This method does not add
		/// it to the list.
		/// </summary>
		internal PropertyItem CreateHiddenValueItem(Context.Property property, string targetName)
		{
			PropertyItem item = new PropertyItem(context, property);
			item.Sequence = CountSelected();
			item.isHiddenValue = true;
			item.ContextKey = targetName;
			item.FontName = project.TextFontName;
			item.FontSize = 11;
			item.ForeColor = Color.Black;
			item.BackColor = Color.Transparent;
			item.IsHidden = true;
			return item;
		}

		/// <summary>
		/// Unlike CreateValueItem, an enum item is sized to DefaultControlSize straight away. The
		/// caller adds it to the list and sets Caption, Value and Order.
		/// </summary>
		internal EnumValueItem CreateEnumItem(Context.Property property, string targetName)
		{
			Size itemSize = DefaultControlSize();
			EnumValueItem item = new EnumValueItem(context, property);
			item.Sequence = CountSelected();
			item.ContextKey = targetName;
			item.Width = itemSize.Width;
			item.Height = itemSize.Height;
			item.FontName = project.TextFontName;
			item.FontSize = 11;
			item.ForeColor = Color.Black;
			item.BackColor = SystemColors.Control;
			return item;
		}

		/// <summary>
		/// Sequence stays 0 and no location is set. Because the item is unplaced and of Label kind,
		/// LayoutItems later puts it in the label column.
		/// </summary>
		internal GraphicItem AddLabelItem(string caption)
		{
			GraphicItem item = new GraphicItem(context, LayoutItem.ItemKind.Label);
			item.Caption = caption;
			item.ContextKey = name;
			item.FontName = project.TextFontName;
			item.FontSize = 11;
			item.ForeColor = Color.Black;
			item.BackColor = SystemColors.Control;
			items.Add(item);
			return item;
		}

		/// <summary>
		/// No size or location is set, so LayoutItems gives it DefaultButtonSize and puts it in the
		/// value column.
		/// </summary>
		internal GraphicItem AddPictureItem(string caption)
		{
			GraphicItem item = new GraphicItem(context, LayoutItem.ItemKind.Pict);
			item.Sequence = CountSelected();
			item.Caption = caption;
			item.ContextKey = name;
			item.FontName = project.TextFontName;
			item.ForeColor = Color.Black;
			item.BackColor = SystemColors.Control;
			items.Add(item);
			return item;
		}

		/// <summary>
		/// The group box gets DefaultGroupSize (150 × 100 before scaling) but no location. Its kind
		/// is not Label, so LayoutItems places it in the value column.
		/// </summary>
		internal GroupBoxItem AddGroupBoxItem()
		{
			GroupBoxItem item = new GroupBoxItem(context);
			item.Sequence = CountSelected();
			item.Caption = "グループ";
			item.ContextKey = name;
			item.FontName = project.TextFontName;
			item.ForeColor = Color.Black;
			item.BackColor = SystemColors.Control;
			item.Size = DefaultGroupSize();
			items.Add(item);
			return item;
		}

		/// <summary>
		/// HitTest treats Location and Location + Size as a line's two ends, so the size (scaled
		/// 150, 0) makes a horizontal line. GetNextPoint puts it below the current name's lowest
		/// item.
		/// </summary>
		internal GraphicItem AddLineItem()
		{
			GraphicItem item = new GraphicItem(context, LayoutItem.ItemKind.Line);
			item.Sequence = CountSelected();
			item.ContextKey = name;
			item.FontSize = 11;
			item.ForeColor = Color.Black;
			item.BackColor = SystemColors.Control;
			item.Location = GetNextPoint(name);
			item.Size = new Size(project.Scale(150), 0);
			items.Add(item);
			return item;
		}

		/// <summary>
		/// GetNextPoint puts the box below the lowest existing item of the current name, at the
		/// left margin.
		/// </summary>
		internal GraphicItem AddBoxItem()
		{
			GraphicItem item = new GraphicItem(context, LayoutItem.ItemKind.Box);
			item.Sequence = CountSelected();
			item.ContextKey = name;
			item.ForeColor = Color.Black;
			item.BackColor = SystemColors.Control;
			item.Location = GetNextPoint(name);
			item.Size = DefaultGroupSize();
			items.Add(item);
			return item;
		}

		/// <summary>
		/// Sets only the kind and Sequence. ContextKey stays null, so MatchesName gives the item to
		/// the first name other than "その他" that it is tested against.
		/// </summary>
		internal GraphicItem AddShapeItem(LayoutItem.ItemKind kind)
		{
			GraphicItem item = new GraphicItem(context, kind);
			item.Sequence = CountSelected();
			items.Add(item);
			return item;
		}

		internal GraphicItem AddEllipseItem()
		{
			GraphicItem item = new GraphicItem(context, LayoutItem.ItemKind.Ellipse);
			item.Sequence = CountSelected();
			item.ContextKey = name;
			item.ForeColor = Color.Black;
			item.BackColor = SystemColors.Control;
			item.Location = GetNextPoint(name);
			item.Size = DefaultGroupSize();
			items.Add(item);
			return item;
		}

		/// <summary>
		/// The width comes from the command and the height is 22 scaled. A null targetName puts the
		/// button under the current name. Nothing here checks for an existing button;
		/// SyncCommandButtons and ShowCommandButton test for one before they call in.
		/// </summary>
		internal CommandButtonItem AddCommandButton(UserCommand command, string targetName, bool active)
		{
			int height = command.Project.Scale(22);
			CommandButtonItem item = new CommandButtonItem(context, command);
			item.Sequence = CountSelected();
			item.Width = command.ButtonWidth;
			item.Height = height;
			item.FontSize = 9;
			item.ForeColor = Color.Black;
			item.BackColor = Color.Transparent;
			item.Alignment = TextAlignment.Center;
			item.IsActive = active;
			if (targetName == null)
			{
				item.ContextKey = name;
			}
			else
			{
				item.ContextKey = targetName;
			}
			items.Add(item);
			return item;
		}

		/// <summary>
		/// True when a PropertyItem bound to the property has HasValue set, is not of Label kind
		/// and matches the name. A null name matches any item, and an unnamed item is claimed for
		/// the name along the way. While the property's editor is Radio, its items have HasValue
		/// false and are not found here.
		/// </summary>
		private bool HasValueItem(Context.Property property, string targetName)
		{
			bool found = false;
			foreach (LayoutItem item in items)
			{
				PropertyItem propertyItem = item as PropertyItem;
				if (propertyItem != null && propertyItem.HasValue && propertyItem.BoundProperty == property && propertyItem.MatchesName(targetName) && item.Kind != LayoutItem.ItemKind.Label)
				{
					found = true;
					break;
				}
			}
			return found;
		}

		/// <summary>
		/// Compares ContextKey by plain equality. Unlike HasValueItem, a null name only finds
		/// hidden items whose key is also null, and no item is claimed.
		/// </summary>
		private bool HasHiddenItem(Context.Property property, string targetName)
		{
			bool found = false;
			foreach (LayoutItem item in items)
			{
				PropertyItem propertyItem = item as PropertyItem;
				if (propertyItem != null && propertyItem.isHiddenValue && propertyItem.BoundProperty == property && item.ContextKey == targetName)
				{
					found = true;
					break;
				}
			}
			return found;
		}

		/// <summary>
		/// Removes every PropertyItem bound to the property under every name, including hidden and
		/// enum items, into a new list. A null property leaves the list unchanged.
		/// </summary>
		internal void RemoveItemsFor(Context.Property property)
		{
			if (property == null) return;

			List<LayoutItem> list = new List<LayoutItem>();
			foreach (LayoutItem item in items)
			{
				PropertyItem propertyItem = item as PropertyItem;
				if (propertyItem == null || propertyItem.BoundProperty == null || propertyItem.BoundProperty != property)
				{
					list.Add(item);
				}
			}
			items = list;
		}
		#endregion

		#region "コマンドボタン"
		/// <summary>
		/// Creates and registers any of the four preset commands the context lacks, in the order
		/// New, Cancel, Register, Delete, each 50 wide before scaling. Only Register is editable.
		/// New, Cancel and Register buttons are switched on and Delete off. SetPresetChecked adds a
		/// button only if FindPresetCommand then finds the command in context.UserCommands.
		/// </summary>
		internal void EnsurePresetButtons()
		{
			UserCommand register, cancel, create, delete;
			FindPresetCommands(out register, out cancel, out create, out delete);
			int width = project.Scale(50);
			if (create == null)
			{
				create = CreatePresetCommand(UserCommand.PresetButtonType.New, width);
				create.IsEditable = false;
				project.RegisterCommand(create);
				SetPresetChecked(UserCommand.PresetButtonType.New, true);
			}
			if (cancel == null)
			{
				cancel = CreatePresetCommand(UserCommand.PresetButtonType.Cancel, width);
				cancel.IsEditable = false;
				project.RegisterCommand(cancel);
				SetPresetChecked(UserCommand.PresetButtonType.Cancel, true);
			}
			if (register == null)
			{
				register = CreatePresetCommand(UserCommand.PresetButtonType.Register, width);
				register.IsEditable = true;
				project.RegisterCommand(register);
				SetPresetChecked(UserCommand.PresetButtonType.Register, true);
			}
			if (delete == null)
			{
				delete = CreatePresetCommand(UserCommand.PresetButtonType.Delete, width);
				delete.IsEditable = false;
				project.RegisterCommand(delete);
				SetPresetChecked(UserCommand.PresetButtonType.Delete, false);
			}
		}

		/// <summary>
		/// Brings the item list into line with the context's commands in three passes. First,
		/// button commands placed on the panel are shown, and other non-preset button commands lose
		/// their items. Second, each existing preset command gets inactive buttons when the current
		/// name has none. Last, any button whose command is no longer button-triggered or targets
		/// another context is removed from every name.
		/// </summary>
		internal void SyncCommandButtons()
		{
			UserCommand register, cancel, create, delete;
			FindPresetCommands(out register, out cancel, out create, out delete);
			foreach (UserCommand command in context.UserCommands)
			{
				if (command.Trigger == UserCommand.TriggerType.Button)
				{
					UserCommand.CommandButtonPlaceType placeType = command.PlaceType;
					if (placeType == UserCommand.CommandButtonPlaceType.Panel)
					{
						ShowCommandButton(command);
					}
					else if (placeType != UserCommand.CommandButtonPlaceType.Preset)
					{
						RemoveCommandItems(command);
					}
				}
			}
			// AddCommandButtons adds one button under every name, not just the current one,
			// whenever the current name lacks this preset's button.
			if (create != null && FindButtonInCurrent(create) == null)
			{
				AddCommandButtons(create, false);
			}
			if (cancel != null && FindButtonInCurrent(cancel) == null)
			{
				AddCommandButtons(cancel, false);
			}
			if (register != null && FindButtonInCurrent(register) == null)
			{
				AddCommandButtons(register, false);
			}
			if (delete != null && FindButtonInCurrent(delete) == null)
			{
				AddCommandButtons(delete, false);
			}

			// Items to remove are collected first and removed after the loop, because a List
			// cannot be changed while it is being enumerated.
			List<LayoutItem> removeList = new List<LayoutItem>();
			foreach (LayoutItem item in items)
			{
				CommandButtonItem button = item as CommandButtonItem;
				if (button != null)
				{
					UserCommand command = button.Command;
					if (command.Trigger != UserCommand.TriggerType.Button || command.TargetContext != context)
					{
						removeList.Add(button);
					}
				}
			}
			foreach (LayoutItem item in removeList)
			{
				items.Remove(item);
			}
		}

		/// <summary>
		/// The Id is the context Id, '_' and the preset's string form, and each preset type gets a
		/// fixed Japanese caption. The command is not registered here; EnsurePresetButtons calls
		/// RegisterCommand itself.
		/// </summary>
		private UserCommand CreatePresetCommand(UserCommand.PresetButtonType type, int width)
		{
			string id = context.Id + "_" + UserCommand.PresetButtonToString(type);
			UserCommand command = new UserCommand(project, id);
			command.Trigger = UserCommand.TriggerType.Button;
			command.PlaceType = UserCommand.CommandButtonPlaceType.Preset;
			command.PresetType = type;
			command.ButtonWidth = width;
			command.TargetContext = context;
			switch (type)
			{
				case UserCommand.PresetButtonType.Register:
					command.ButtonText = "確定";
					break;
				case UserCommand.PresetButtonType.Cancel:
					command.ButtonText = "取消";
					break;
				case UserCommand.PresetButtonType.New:
					command.ButtonText = "新規";
					break;
				case UserCommand.PresetButtonType.Delete:
					command.ButtonText = "削除";
					break;
			}
			return command;
		}

		/// <summary>
		/// Handles only button commands placed on the panel or as presets. If the command has no
		/// button under any name, one active button per name is added. Otherwise only the current
		/// name's button is switched on, and a name that lacks one gets nothing.
		/// </summary>
		internal void ShowCommandButton(UserCommand command)
		{
			if (command.Trigger != UserCommand.TriggerType.Button) return;

			if (command.PlaceType == UserCommand.CommandButtonPlaceType.Panel || command.PlaceType == UserCommand.CommandButtonPlaceType.Preset)
			{
				if (CountButtonsFor(command) == 0)
				{
					AddCommandButtons(command, true);
					return;
				}
				CommandButtonItem button = FindButtonInCurrent(command);
				if (button != null)
				{
					button.IsActive = true;
				}
			}
		}

		/// <summary>
		/// Removes the command's buttons under every name by building a new list.
		/// </summary>
		internal void RemoveCommandItems(UserCommand command)
		{
			List<LayoutItem> list = new List<LayoutItem>(items.Count);
			foreach (LayoutItem item in items)
			{
				CommandButtonItem button = item as CommandButtonItem;
				if (button == null)
				{
					list.Add(item);
				}
				else if (button.Command != command)
				{
					list.Add(item);
				}
			}
			items = list;
		}

		/// <summary>
		/// A preset created here is not registered and has width 0. PlaceButton turns width 0 into
		/// 50 when it lays the button out.
		/// </summary>
		internal UserCommand GetOrCreatePreset(UserCommand.PresetButtonType type)
		{
			UserCommand command = FindPresetCommand(type);
			if (command == null)
			{
				command = CreatePresetCommand(type, 0);
			}
			return command;
		}

		/// <summary>
		/// Returns the first command of that preset type in context.UserCommands, or null.
		/// </summary>
		internal UserCommand FindPresetCommand(UserCommand.PresetButtonType type)
		{
			foreach (UserCommand command in context.UserCommands)
			{
				if (command.PresetType == type) return command;
			}
			return null;
		}

		/// <summary>
		/// Each out value ends as the last command of its type in context.UserCommands, or null.
		/// Commands of any other preset type, None included, are skipped by the switch.
		/// </summary>
		internal void FindPresetCommands(out UserCommand register, out UserCommand cancel, out UserCommand create, out UserCommand delete)
		{
			register = null;
			cancel = null;
			create = null;
			delete = null;
			foreach (UserCommand command in context.UserCommands)
			{
				switch (command.PresetType)
				{
					case UserCommand.PresetButtonType.Register:
						register = command;
						break;
					case UserCommand.PresetButtonType.Cancel:
						cancel = command;
						break;
					case UserCommand.PresetButtonType.New:
						create = command;
						break;
					case UserCommand.PresetButtonType.Delete:
						delete = command;
						break;
				}
			}
		}

		/// <summary>
		/// Counts the command's buttons across every name, not only the current one.
		/// </summary>
		private int CountButtonsFor(UserCommand command)
		{
			int count = 0;
			foreach (LayoutItem item in items)
			{
				CommandButtonItem button = item as CommandButtonItem;
				if (button != null && button.Command == command)
				{
					count++;
				}
			}
			return count;
		}

		/// <summary>
		/// With no names, a single button goes under the current name by passing a null target.
		/// </summary>
		private void AddCommandButtons(UserCommand command, bool active)
		{
			if (Names.Count == 0)
			{
				AddCommandButton(command, null, active);
				return;
			}
			foreach (string n in names)
			{
				AddCommandButton(command, n, active);
			}
		}
		#endregion

		#region "配置"
		/// <summary>
		/// Returns where to drop a new item: x is the scaled left margin, and y is just below the
		/// current name's lowest bottom edge plus scaled Spacing. With no such items, y is the
		/// scaled top margin. Example at scale 1: items ending at y = 40 and y = 70 give (20, 80).
		/// </summary>
		internal Point GetNextPoint(string targetName)
		{
			int bottom = 0;
			bool found = false;
			foreach (LayoutItem item in items)
			{
				if (MatchesCurrentName(item) && item.Top + item.Height > bottom)
				{
					bottom = item.Top + item.Height;
					found = true;
				}
			}
			if (found)
			{
				bottom += project.Scale(Spacing);
			}
			else
			{
				bottom = project.Scale(MarginY);
			}
			return new Point(project.Scale(MarginX), bottom);
		}

		/// <summary>
		/// Puts the hidden item beside the value item, on the same top, one DefaultControlSize wide
		/// and ending 10 units (unscaled) to its left. Example at scale 1: a value at x = 200 gives
		/// the hidden item x = 200 − 110 − 10 = 80. Nothing happens unless both items exist for the
		/// name.
		/// </summary>
		internal void PlaceSideItem(Context.Property property, string targetName)
		{
			PropertyItem valueItem = FindValueItemFor(property, targetName);
			LayoutItem hiddenItem = FindHiddenItemFor(property, targetName);
			if (valueItem == null || hiddenItem == null) return;

			Size itemSize = DefaultControlSize();
			hiddenItem.Left = valueItem.Left - itemSize.Width - 10;
			hiddenItem.Top = valueItem.Top;
			hiddenItem.Width = itemSize.Width;
			hiddenItem.Height = itemSize.Height;
			hiddenItem.IsPlaced = true;
		}

		/// <summary>
		/// Lays out one name's items in four passes. It finds a start row under the existing active
		/// property items, places every unplaced non-button item in label/value rows, puts
		/// non-preset command buttons in one row, and puts preset buttons in a row below that. A
		/// null name means the current name. Placed items keep their positions, except buttons
		/// while isDirty is set.
		/// </summary>
		internal void LayoutItems(string targetName)
		{
			if (targetName == null)
			{
				targetName = name;
			}

			int top = 0;
			bool found = false;
			foreach (LayoutItem item in items)
			{
				// Only active PropertyItems set the starting row, so shapes and buttons below them
				// do not push the new rows down.
				if (item.MatchesName(targetName) && item.IsActive && item is PropertyItem && item.Top + item.Height > top)
				{
					top = item.Top + item.Height;
					found = true;
				}
			}

			int spacing = project.Scale(Spacing);
			Size labelSize = DefaultControlSize();
			Size valueSize = DefaultButtonSize();
			int left = project.Scale(MarginX);
			int marginTop = project.Scale(MarginY);
			if (found)
			{
				top += spacing;
			}
			else
			{
				top = marginTop;
			}

			int labelRight = 0;
			foreach (LayoutItem item in items)
			{
				if (!item.MatchesName(targetName) || !item.IsActive) continue;

				// Fonts are resolved for every active item of the name, including placed items and
				// buttons, before the skip on the next line.
				ApplyFont(item);
				if (item.IsPlaced || item is CommandButtonItem) continue;

				LayoutItem.ItemKind kind = item.Kind;
				int fontHeight = 0;
				if (item.Font != null)
				{
					// The row height for single-line inputs is the font height plus four border
					// heights, scaled by project.Scale. The input then fits its text at any font
					// size.
					fontHeight = item.Font.Height + project.Scale(SystemInformation.BorderSize.Height * 4);
				}

				// A label shares its row with the value that follows it. It does not advance top,
				// and labelRight records where it ends.
				if (kind == LayoutItem.ItemKind.Label)
				{
					item.Location = new Point(left, top);
					if (item.Size == Size.Empty)
					{
						item.Size = labelSize;
					}
					if (item is PropertyItem && fontHeight > 0)
					{
						// Centres the label text against a single-line input of height fontHeight.
						// At scale 1 with a 1-pixel border, fontHeight is the font height plus 4,
						// so the label moves down by 2.
						item.Top = top + (fontHeight - item.Font.Height) / 2;
					}
					labelRight = item.Left + item.Width;
					item.IsPlaced = true;
				}
				else
				{
					// The value's x is labelRight plus the left margin. At scale 1, a 110-wide
					// label at x = 20 gives labelRight 130, so the value starts at 150. If no
					// label came first, labelRight is 0 and the value starts at the margin.
					item.Location = new Point(labelRight + left, top);
					if (item.Size == Size.Empty)
					{
						item.Size = valueSize;
					}
					// The next row starts below this item, using the height it had before the
					// single-line adjustment that follows.
					top += item.Height + spacing;
					// Single-line input kinds take the font-based height so their text fits. Other
					// kinds keep the size they already have.
					switch (kind)
					{
						case LayoutItem.ItemKind.Text:
						case LayoutItem.ItemKind.Combo:
						case LayoutItem.ItemKind.Check:
						case LayoutItem.ItemKind.Radio:
						case LayoutItem.ItemKind.Date:
						case LayoutItem.ItemKind.SpinBox:
							if (fontHeight > 0)
							{
								item.Height = fontHeight;
							}
							break;
					}
					item.IsPlaced = true;
				}
			}

			int buttonLeft = left;
			// Buttons start one scaled top margin below the last row.
			top += project.Scale(MarginY);
			int buttonRowHeight = 0;
			foreach (LayoutItem item in items)
			{
				if (!item.MatchesName(targetName) || !item.IsActive) continue;
				// With isDirty false, buttons that are already placed stay where they are and are
				// left out of the row.
				if (!isDirty && item.IsPlaced) continue;

				CommandButtonItem button = item as CommandButtonItem;
				if (button != null && button.Command.PlaceType != UserCommand.CommandButtonPlaceType.Preset)
				{
					PlaceButton(ref buttonLeft, top, button);
					if (buttonRowHeight < button.Height)
					{
						buttonRowHeight = button.Height;
					}
				}
			}
			if (buttonRowHeight > 0)
			{
				top = top + buttonRowHeight + project.Scale(Spacing);
			}

			buttonLeft = left;
			foreach (LayoutItem item in items)
			{
				if (!item.MatchesName(targetName) || !item.IsActive) continue;
				if (!isDirty && item.IsPlaced) continue;

				CommandButtonItem button = item as CommandButtonItem;
				if (button == null) continue;

				UserCommand command = button.Command;
				if (command.PlaceType != UserCommand.CommandButtonPlaceType.Preset) continue;

				// Preset buttons follow the context's permissions. New follows AllowUpdate, Delete
				// follows AllowDelete, and both Cancel and Register follow AllowInsert. Inactive
				// items were skipped above, so only buttons active on entry reach this switch, and
				// a button switched off here stays off on later passes.
				switch (command.PresetType)
				{
					case UserCommand.PresetButtonType.New:
						button.IsActive = context.AllowUpdate;
						break;
					case UserCommand.PresetButtonType.Delete:
						button.IsActive = context.AllowDelete;
						break;
					case UserCommand.PresetButtonType.Cancel:
						button.IsActive = context.AllowInsert;
						break;
					case UserCommand.PresetButtonType.Register:
						button.IsActive = context.AllowInsert;
						break;
				}
				if (button.IsActive)
				{
					PlaceButton(ref buttonLeft, top, button);
				}
			}
		}

		/// <summary>
		/// Lays out each property's current-name items as one block, in PropertyList order. Blocks
		/// flow left to right and wrap to new rows when horizontal is true, or flow top to bottom
		/// and wrap to new columns when it is false. offsets records, for each column (horizontal)
		/// or row (vertical), where the next block in that slot starts, so a wrapped block sits
		/// just past the earlier block in the same slot.
		/// </summary>
		internal void ArrangeGrid(bool horizontal, Size area, Size containerSize)
		{
			int rowHeight = project.Scale(RowHeight);
			int innerSpacing = project.Scale(InnerSpacing);
			// One row height plus inner spacing is taken off the usable height before any vertical
			// wrapping test.
			area.Height = area.Height - rowHeight - innerSpacing;
			int marginTop = project.Scale(MarginY);
			int marginLeft = project.Scale(MarginX);
			int spacing = project.Scale(Spacing);
			int top = marginTop;
			int left = marginLeft;
			int row = 0;
			int column = 0;
			List<int> offsets = new List<int>();

			foreach (Context.Property property in context.PropertyList)
			{
				int maxOrder = 0;
				int maxHeight = 0;
				// Both widths start at one spacing. Label widths count only for properties with
				// IsFormItem set.
				int totalWidth = spacing;
				int labelWidth = spacing;

				foreach (LayoutItem item in items)
				{
					PropertyItem propertyItem = item as PropertyItem;
					if (MatchesCurrentName(item) && propertyItem != null && propertyItem.BoundProperty == property)
					{
						if (maxHeight < item.Height)
						{
							maxHeight = item.Height;
						}
						if (item.Kind == LayoutItem.ItemKind.Label)
						{
							if (property.IsFormItem)
							{
								totalWidth += item.Width;
								labelWidth += item.Width;
							}
						}
						else
						{
							totalWidth += item.Width;
							if (maxOrder < propertyItem.Order)
							{
								maxOrder = propertyItem.Order;
							}
						}
					}
				}

				// Wrapping needs at least one block already in the row, so a block wider than the
				// area is still placed on its own. Example at scale 1: with an area 500 wide and
				// blocks 230 wide, blocks start at x = 20 and x = 260. The third would reach 730,
				// so it wraps to x = 20 at the y stored in offsets[0].
				if (horizontal && left > marginLeft && left + totalWidth > area.Width)
				{
					left = marginLeft;
					top = offsets[0];
					row++;
					column = 0;
				}
				else if (!horizontal && top > marginTop && top + maxHeight > area.Height)
				{
					left = offsets[0];
					top = marginTop;
					row = 0;
					column++;
				}

				foreach (LayoutItem item in items)
				{
					PropertyItem propertyItem = item as PropertyItem;
					if (MatchesCurrentName(item) && propertyItem != null && propertyItem.BoundProperty == property)
					{
						// The hidden item sits at the block's top-left, where its label column
						// starts.
						if (propertyItem.isHiddenValue)
						{
							item.Top = top;
							item.Left = left;
						}
						else
						{
							// The line height is the tallest item plus inner spacing, but never
							// less than RowHeight. With a 20-high block at scale 1 that gives
							// max(30, 30) = 30, so an item with Order 2 sits 60 below the block
							// top.
							int lineHeight = maxHeight + innerSpacing > rowHeight ? maxHeight + innerSpacing : rowHeight;
							item.Top = top + propertyItem.Order * lineHeight;
							item.Left = left + labelWidth;
						}
						// Padding is recomputed for each item moved, measured against
						// containerSize.
						item.ComputePadding(containerSize);
					}
				}

				// next is where the following block in the same slot should start: below this
				// block in horizontal flow, to its right in vertical flow.
				int next;
				if (horizontal)
				{
					next = top + maxHeight + spacing;
				}
				else
				{
					next = left + totalWidth + spacing;
				}
				int index = horizontal ? column : row;
				if (index >= offsets.Count)
				{
					offsets.Add(next);
				}
				else
				{
					offsets[index] = next;
				}

				// In horizontal flow, moving on to the next column also sets top to that column's
				// stored start, if an earlier row has already filled it.
				if (horizontal)
				{
					left += totalWidth + spacing;
					column++;
					if (column < offsets.Count)
					{
						top = offsets[column];
					}
				}
				else
				{
					// In vertical flow the block takes one line per Order value, up to the highest
					// Order seen.
					top += (maxHeight + innerSpacing) * (maxOrder + 1);
					row++;
					if (row < offsets.Count)
					{
						left = offsets[row];
					}
				}
			}
		}

		/// <summary>
		/// Label width (110) by ButtonHeight (20), scaled. LayoutItems gives this size to value
		/// inputs that have none.
		/// </summary>
		internal Size DefaultButtonSize()
		{
			return project.Scale(new Size(LabelWidth, ButtonHeight));
		}

		internal Size DefaultControlSize()
		{
			return project.Scale(new Size(ControlWidth, ControlHeight));
		}

		internal Size DefaultGroupSize()
		{
			return project.Scale(new Size(150, GroupHeight));
		}

		private void PlaceButton(ref int left, int top, CommandButtonItem button)
		{
			button.Location = new Point(left, top);
			// A button with width 0 gets 50, and each button is followed by a gap of 10. Neither
			// number goes through project.Scale. For example, widths 0 and 80 starting at x = 20
			// give lefts of 20 and 80, and the next button would start at 170.
			if (button.Width == 0)
			{
				button.Width = 50;
			}
			left = left + (button.Width + 10);
			button.IsPlaced = true;
		}

		/// <summary>
		/// Rebuilds Names from the ContextKeys in use, in the order items first use them; a null or
		/// empty key adds nothing. The current name is left as it is even if it no longer appears,
		/// and ValidateName resets it.
		/// </summary>
		internal void RefreshNames()
		{
			names.Clear();
			foreach (LayoutItem item in items)
			{
				if (!string.IsNullOrEmpty(item.ContextKey) && !names.Contains(item.ContextKey))
				{
					names.Add(item.ContextKey);
				}
			}
		}

		/// <summary>
		/// This can write the current name into an unnamed item; see MatchesName.
		/// </summary>
		internal bool MatchesCurrentName(LayoutItem item)
		{
			return item.MatchesName(name);
		}
		#endregion

		#region "部品の検索"
		internal CommandButtonItem FindButtonInCurrent(UserCommand command)
		{
			return FindButtonFor(command, name);
		}

		/// <summary>
		/// Returns the first button of the command whose item matches the name. A null name matches
		/// buttons under any name.
		/// </summary>
		internal CommandButtonItem FindButtonFor(UserCommand command, string targetName)
		{
			foreach (LayoutItem item in items)
			{
				if (item is CommandButtonItem && item.MatchesName(targetName))
				{
					CommandButtonItem button = item as CommandButtonItem;
					if (button.Command == command) return button;
				}
			}
			return null;
		}

		/// <summary>
		/// Looks under the current name first, then under any name.
		/// </summary>
		internal PropertyItem FindValueItem(Context.Property property)
		{
			PropertyItem item = FindValueItemInCurrent(property);
			if (item == null)
			{
				item = FindValueItemFor(property, null);
			}
			return item;
		}

		internal PropertyItem FindValueItemInCurrent(Context.Property property)
		{
			return FindValueItemFor(property, name);
		}

		/// <summary>
		/// Skips hidden items and, for Radio properties, items with no EnumName. MatchesName runs
		/// before those tests, so unnamed property items it meets are claimed for the name.
		/// </summary>
		internal PropertyItem FindValueItemFor(Context.Property property, string targetName)
		{
			foreach (LayoutItem item in items)
			{
				PropertyItem propertyItem = item as PropertyItem;
				if (propertyItem != null && item.MatchesName(targetName) && !propertyItem.isHiddenValue && propertyItem.BoundProperty == property)
				{
					if (property.CellEditor == ControlKind.Radio && propertyItem.EnumName == null) continue;
					return propertyItem;
				}
			}
			return null;
		}

		internal PropertyItem FindHiddenItem(Context.Property property)
		{
			return FindHiddenItemFor(property, name);
		}

		internal PropertyItem FindHiddenItemFor(Context.Property property, string targetName)
		{
			foreach (LayoutItem item in items)
			{
				PropertyItem propertyItem = item as PropertyItem;
				if (propertyItem != null && propertyItem.isHiddenValue && item.MatchesName(targetName) && propertyItem.BoundProperty == property)
				{
					return propertyItem;
				}
			}
			return null;
		}

		/// <summary>
		/// Removes the current name's selected items and returns them in list order. Selected
		/// preset buttons are not removed but switched off. Other selected buttons are returned
		/// after ReleaseCommand has handled their command. Everything else stays, in a new list.
		/// </summary>
		internal List<LayoutItem> ExtractSelected()
		{
			List<LayoutItem> remain = new List<LayoutItem>(items.Count);
			List<LayoutItem> extracted = new List<LayoutItem>();
			foreach (LayoutItem item in items)
			{
				if (!MatchesCurrentName(item) || !item.IsSelected)
				{
					remain.Add(item);
				}
				else if (item is CommandButtonItem)
				{
					CommandButtonItem button = item as CommandButtonItem;
					if (button.Command.PlaceType == UserCommand.CommandButtonPlaceType.Preset)
					{
						item.IsActive = false;
						remain.Add(item);
					}
					else
					{
						ReleaseCommand(button);
						extracted.Add(item);
					}
				}
				else
				{
					extracted.Add(item);
				}
			}
			items = remain;
			return extracted;
		}

		internal void RemoveItem(LayoutItem item)
		{
			items.Remove(item);
		}

		/// <summary>
		/// If the project allows removing the command and this is its only button, the command is
		/// removed from the project. The count still includes this button because items is replaced
		/// only after the loop in ExtractSelected. If removal is not allowed, the command stays but
		/// its trigger becomes None. A removable command that still has other buttons is left
		/// alone.
		/// </summary>
		private void ReleaseCommand(CommandButtonItem button)
		{
			UserCommand command = button.Command;
			if (command.Project.CanRemove(command, false, null))
			{
				if (CountButtonsFor(command) == 1)
				{
					command.Project.RemoveCommand(command);
				}
			}
			else
			{
				command.Trigger = UserCommand.TriggerType.None;
			}
		}

		/// <summary>
		/// Rebuilds the current name's radio items to match each Radio property's enumeration.
		/// Existing enum items are reused by Order, so element n updates the item with Order n, and
		/// missing items are created. Enum items not reused are removed, including those of
		/// properties whose enumeration has an EnumContext, and so are plain value items of Radio
		/// properties. Example: shrinking a list from three elements to two keeps Orders 0 and 1
		/// and removes Order 2.
		/// </summary>
		internal void SyncEnumItems()
		{
			List<Context.Property> properties = new List<Context.Property>();
			List<EnumValueItem> enumItems = new List<EnumValueItem>();
			List<PropertyItem> obsoleteItems = new List<PropertyItem>();

			foreach (LayoutItem item in items)
			{
				if (!MatchesCurrentName(item)) continue;

				EnumValueItem enumItem = item as EnumValueItem;
				if (enumItem != null)
				{
					enumItems.Add(enumItem);
				}
				PropertyItem propertyItem = item as PropertyItem;
				if (propertyItem != null)
				{
					Context.Property property = propertyItem.BoundProperty;
					if (property.CellEditor == ControlKind.Radio)
					{
						if (!properties.Contains(property))
						{
							properties.Add(property);
						}
						if (enumItem == null && !propertyItem.isHiddenValue)
						{
							obsoleteItems.Add(propertyItem);
						}
					}
				}
			}

			// used runs parallel to enumItems. Items created in the loop below are not in
			// enumItems, so the removal pass after it leaves them alone.
			bool[] used = new bool[enumItems.Count];
			foreach (Context.Property property in properties)
			{
				Enumeration enumeration = property.Enumeration;
				if (enumeration == null || enumeration.EnumContext != null) continue;

				int order = 0;
				foreach (Enumeration.Element element in enumeration.ElementList)
				{
					EnumValueItem target = null;
					for (int i = 0; i < enumItems.Count; i++)
					{
						EnumValueItem candidate = enumItems[i];
						if (candidate.BoundProperty == property && candidate.Order == order)
						{
							target = candidate;
							used[i] = true;
							break;
						}
					}
					if (target == null)
					{
						target = CreateEnumItem(property, name);
						items.Add(target);
					}
					target.Caption = element.Name;
					target.Value = element.Value;
					target.Order = order++;
				}
			}

			for (int i = 0; i < enumItems.Count; i++)
			{
				if (!used[i])
				{
					items.Remove(enumItems[i]);
				}
			}
			foreach (PropertyItem item in obsoleteItems)
			{
				RemoveItem(item);
			}
		}
		#endregion

		#region "拡張設定"
		/// <summary>
		/// Writes each key with a non-null value as key, U+001F, value, and separates records with
		/// U+001E, in the dictionary's enumeration order. FrameIndex 3 alone gives "FrameIndex",
		/// U+001F, "3". Null or empty settings give null rather than an empty string.
		/// </summary>
		internal string ExtraSettingsText
		{
			get
			{
				if (extraSettings == null || extraSettings.Count == 0) return null;

				StringBuilder sb = new StringBuilder();
				foreach (KeyValuePair<string, string> pair in extraSettings)
				{
					if (pair.Value != null)
					{
						if (sb.Length > 0)
						{
							sb.Append(RecordSeparator);
						}
						sb.Append(pair.Key + "\u001F" + pair.Value);
					}
				}
				return sb.ToString();
			}
			// Assigning replaces every setting, FrameIndex included.
			set { ParseExtraSettings(value); }
		}

		/// <summary>
		/// Starts a new dictionary even for null or empty text, so the getters work after any
		/// assignment. Records without U+001F are dropped, and a repeated key keeps its last value.
		/// Only the first U+001F splits a record, so a value may contain more of them.
		/// </summary>
		private void ParseExtraSettings(string text)
		{
			extraSettings = new Dictionary<string, string>();
			if (string.IsNullOrEmpty(text)) return;

			foreach (string entry in text.Split(new char[] { RecordSeparator }))
			{
				int index = entry.IndexOf('\u001F');
				if (index != -1)
				{
					string key = entry.Substring(0, index);
					extraSettings[key] = entry.Substring(index + 1);
				}
			}
		}

		/// <summary>
		/// Only the exact text "1" counts as true, so "0", "true" or anything else present is
		/// false. Only a missing key gives defaultValue.
		/// </summary>
		internal bool GetExtraFlag(string key, bool defaultValue)
		{
			string value = GetExtraValue(key);
			if (value != null)
			{
				return value == "1";
			}
			return defaultValue;
		}

		internal string GetExtraValue(string key)
		{
			return GetExtraValueOr(key, null);
		}

		internal string GetExtraValueOr(string key, string defaultValue)
		{
			string value;
			if (extraSettings.TryGetValue(key, out value))
			{
				return value;
			}
			return defaultValue;
		}

		internal string SetExtraValue(string key, string value)
		{
			extraSettings[key] = value;
			return value;
		}

		internal void SetExtraFlag(string key, bool value)
		{
			SetExtraValue(key, value ? "1" : "0");
		}
		#endregion

		#region "フォント"
		/// <summary>
		/// Reads the three-line form written by FontToString: name, size, style. An empty name
		/// takes defaultFont's name, and a missing, unreadable or zero size takes defaultFont's
		/// size. The size is parsed with the current culture, as Font.Size.ToString wrote it.
		/// Example: "name\n10.5\nBold+Italic" gives a 10.5-point bold italic font, and "\n\n" gives
		/// defaultFont's name and size in regular style.
		/// </summary>
		internal static Font ParseFont(string text, Font defaultFont)
		{
			string[] parts = text.Split(new char[] { '\n' });
			if (parts.Length != 0)
			{
				string fontName = parts[0];
				if (string.IsNullOrEmpty(fontName))
				{
					fontName = defaultFont.Name;
				}
				float fontSize = 0f;
				if (parts.Length > 1)
				{
					float.TryParse(parts[1], out fontSize);
				}
				if (fontSize == 0f)
				{
					fontSize = defaultFont.Size;
				}
				FontStyle style;
				if (parts.Length > 2)
				{
					style = ParseFontStyle(parts[2]);
				}
				else
				{
					style = FontStyle.Regular;
				}
				if (fontSize == 0f)
				{
					fontSize = 9f;
				}
				return new Font(fontName, fontSize, style);
			}
			return Control.DefaultFont;
		}

		/// <summary>
		/// Reads the two-line form from FontToCompactString, name then style, and takes the size
		/// from the caller. Null or empty text gives null.
		/// </summary>
		internal static Font ParseFontWithSize(string text, float fontSize)
		{
			if (string.IsNullOrEmpty(text)) return null;

			string[] parts = text.Split(new char[] { '\n' });
			if (parts.Length != 0)
			{
				FontStyle style;
				if (parts.Length > 1)
				{
					style = ParseFontStyle(parts[1]);
				}
				else
				{
					style = FontStyle.Regular;
				}
				return new Font(parts[0], fontSize, style);
			}
			return Control.DefaultFont;
		}

		/// <summary>
		/// Words are matched case-sensitively and unknown words are ignored, so "bold" adds
		/// nothing. An empty string gives Regular.
		/// </summary>
		private static FontStyle ParseFontStyle(string text)
		{
			FontStyle style = FontStyle.Regular;
			string[] parts = text.Split(new char[] { '+' });
			for (int i = 0; i < parts.Length; i++)
			{
				if (parts[i] == "Bold")
				{
					style |= FontStyle.Bold;
				}
				else if (parts[i] == "Italic")
				{
					style |= FontStyle.Italic;
				}
				else if (parts[i] == "Strikeout")
				{
					style |= FontStyle.Strikeout;
				}
				else if (parts[i] == "Underline")
				{
					style |= FontStyle.Underline;
				}
			}
			return style;
		}

		/// <summary>
		/// A regular font writes an empty third line, for example "name\n9\n".
		/// </summary>
		internal static string FontToString(Font font)
		{
			string[] parts = new string[3];
			parts[0] = font.Name;
			parts[1] = font.Size.ToString();
			parts[2] = FontStyleToString(font.Style);
			return string.Join("\n", parts);
		}

		/// <summary>
		/// Same as FontToString without the size line. ParseFontWithSize reads it with a size given
		/// separately.
		/// </summary>
		internal static string FontToCompactString(Font font)
		{
			string[] parts = new string[2];
			parts[0] = font.Name;
			parts[1] = FontStyleToString(font.Style);
			return string.Join("\n", parts);
		}

		/// <summary>
		/// Flags are written in a fixed order, Bold, Italic, Strikeout, Underline, joined with '+',
		/// for example "Bold+Underline".
		/// </summary>
		private static string FontStyleToString(FontStyle style)
		{
			string result = "";
			if (style != FontStyle.Regular)
			{
				List<string> parts = new List<string>();
				if ((style & FontStyle.Bold) == FontStyle.Bold)
				{
					parts.Add("Bold");
				}
				if ((style & FontStyle.Italic) == FontStyle.Italic)
				{
					parts.Add("Italic");
				}
				if ((style & FontStyle.Strikeout) == FontStyle.Strikeout)
				{
					parts.Add("Strikeout");
				}
				if ((style & FontStyle.Underline) == FontStyle.Underline)
				{
					parts.Add("Underline");
				}
				result = string.Join("+", parts.ToArray());
			}
			return result;
		}

		/// <summary>
		/// Resolves the item's font through the static cache, keyed by name and size such as
		/// "name-11". An empty FontName falls back to project.TextFontName. The name goes through
		/// ParseFontWithSize, so any text after a newline in it is read as style words. Cached
		/// fonts are shared between items, so an item must not dispose the Font it receives.
		/// </summary>
		internal void ApplyFont(LayoutItem item)
		{
			string fontName = item.FontName;
			if (string.IsNullOrEmpty(fontName))
			{
				fontName = project.TextFontName;
			}
			string key = fontName + "-" + item.FontSize;
			Font font;
			if (!fontCache.TryGetValue(key, out font))
			{
				font = ParseFontWithSize(fontName, item.FontSize);
				fontCache[key] = font;
			}
			item.Font = font;
		}
		#endregion

		#region "その他"
		/// <summary>
		/// Disposes each item's host control unless it is already disposed, then empties the list.
		/// </summary>
		internal void DisposeItems()
		{
			foreach (LayoutItem item in items)
			{
				Control control = item.HostControl;
				if (control != null && !control.IsDisposed)
				{
					control.Dispose();
				}
			}
			items.Clear();
		}

		/// <summary>
		/// Keeps only items whose ContextKey equals one of the names, grouped in the order of
		/// targetNames and in list order within each name. Plain equality is used, so unnamed items
		/// are dropped and none are claimed.
		/// </summary>
		internal void FilterByNames(List<string> targetNames)
		{
			List<LayoutItem> list = new List<LayoutItem>();
			foreach (string targetName in targetNames)
			{
				foreach (LayoutItem item in items)
				{
					if (item.ContextKey == targetName)
					{
						list.Add(item);
					}
				}
			}
			items = list;
		}

		/// <summary>
		/// True only for exactly Top | Left; any other flag added to those two makes it false.
		/// </summary>
		internal static bool IsTopLeftAnchor(AnchorStyles anchor)
		{
			return anchor == (AnchorStyles.Top | AnchorStyles.Left);
		}

		internal static bool IsMediaKind(ControlKind kind)
		{
			return kind == ControlKind.Picture || kind == ControlKind.File || kind == ControlKind.Preview;
		}

		/// <summary>
		/// Counts items with IsActive set, under every name. The Create and Add methods use this
		/// count as a new item's Sequence.
		/// </summary>
		internal int CountSelected()
		{
			int count = 0;
			foreach (LayoutItem item in items)
			{
				if (item.IsActive)
				{
					count++;
				}
			}
			return count;
		}

		/// <summary>
		/// Appends the item and keeps the counter at or above every numbered item. A Sequence of 0
		/// gets the next number, and any other value raises the counter to it. Example: adding
		/// items with Sequence 5 and then 3 leaves the counter at 5, so a following item with 0
		/// gets 6.
		/// </summary>
		internal void AddItem(LayoutItem item)
		{
			items.Add(item);
			if (item.Sequence == 0)
			{
				item.Sequence = NextSequence();
				return;
			}
			if (sequence < item.Sequence)
			{
				sequence = item.Sequence;
			}
		}

		/// <summary>
		/// Builds a default form for the current name. It adds items for each property with
		/// ShowColumn set, runs one layout pass, and switches on the Register, Cancel and New
		/// preset buttons, adding a button for each whose command exists.
		/// </summary>
		internal void ResetItems()
		{
			foreach (Context.Property property in context.PropertyList)
			{
				if (property.ShowColumn)
				{
					AddPropertyItems(property, name, false);
				}
			}
			LayoutItems(null);
			SetPresetChecked(UserCommand.PresetButtonType.Register, true);
			SetPresetChecked(UserCommand.PresetButtonType.Cancel, true);
			SetPresetChecked(UserCommand.PresetButtonType.New, true);
		}
		#endregion

		#region インナークラス
		/// <summary>
		/// Base of every layout element. It holds geometry, colours, font settings, the ContextKey
		/// of the name it belongs to, and the active, selected and placed flags. Subclasses fix the
		/// Kind and how an item is copied into another context.
		/// </summary>
		internal abstract class LayoutItem : IComparable
		{
			/// <summary>
			/// The aliases share values with the first names, so Enum.ToString on such a value can
			/// print either name. ItemKindToName gives the fixed saved names.
			/// </summary>
			internal enum ItemKind
			{
				Label, Button, Line, Box, Ellipse, Text, Text2, Combo, List, Check, Radio,
				Date, Pict, File, URL, Preview, ProgressBar, SpinBox, GroupBox,
				EditTextBox, FormTab,

				// 画面設計側の呼び名(既存の種類の別名)
				EnumValue = Radio,		// 区分値ごとのラジオボタン(EnumValueItem)
				TextBox = Text,
				MultilineTextBox = Text2,
				ComboBox = Combo,
				ListBox = List,
				CheckBox = Check,
				RadioButton = Radio,
				DatePicker = Date,
				Picture = Pict,
				FileButton = File,
				WebBrowser = URL,
				NumericUpDown = SpinBox,
				Rectangle = Box,
			}

			internal const int ItemCode35 = 35;
			internal const int ItemCode26 = 26;

			internal const int ItemCode1 = 1;
			internal const int ItemCode2 = 2;
			internal const int ItemCode3 = 3;
			internal const int ItemCode4 = 4;
			internal const int ItemCode5 = 5;
			internal const int ItemCode6 = 6;
			internal const int ItemCode7 = 7;
			internal const int ItemCode8 = 8;
			internal const int ItemCode9 = 9;
			internal const int ItemCode10 = 10;
			internal const int ItemCode11 = 11;
			internal const int ItemCode12 = 12;
			internal const int ItemCode13 = 13;
			internal const int ItemCode14 = 14;
			internal const int ItemCode15 = 15;
			internal const int ItemCode16 = 16;
			internal const int ItemCode17 = 17;
			internal const int ItemCode18 = 18;
			internal const int ItemCode19 = 19;
			internal const int ItemCode20 = 20;
			internal const int ItemCode21 = 21;
			internal const int ItemCode22 = 22;
			internal const int ItemCode23 = 23;
			internal const int ItemCode24 = 24;
			internal const int ItemCode25 = 25;

			internal const int ItemCode27 = 27;

			int sequenceNo = 0;
			protected Context context;
			string contextKey;
			int depth = 0;

			System.Drawing.Color foreColor = System.Drawing.Color.Black;
			System.Drawing.Color backColor = System.Drawing.SystemColors.Control;
			System.Drawing.Font font = null;
			int fontSize = 11;
			string fontName = null;
			int borderWidth = 1;
			string caption = null;
			protected System.Drawing.Point location = System.Drawing.Point.Empty;
			protected System.Drawing.Size size = System.Drawing.Size.Empty;
			protected System.Windows.Forms.Padding padding = new System.Windows.Forms.Padding();
			bool isActive = true;
			bool isSelected = false;
			bool isPlaced = false;
			bool isHidden = false;
			/// <summary>
			/// -1 means the item has no sort position, and the CompareTo overrides treat two -1
			/// keys specially.
			/// </summary>
			internal int SortKey = -1;
			/// <summary>
			/// Set to Near explicitly, because default(TextAlignment) would be Center, whose value
			/// is 0.
			/// </summary>
			TextAlignment alignment = TextAlignment.Near;
			System.Windows.Forms.AnchorStyles anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left;

			/// <summary>
			/// A name that MatchesName accepts for unnamed items without writing it into them.
			/// </summary>
			const string OtherName = "その他";

			internal abstract LayoutItem.ItemKind Kind
			{
				get;
			}

			internal abstract LayoutItem CloneFor(Context mybookContext, CopyOptions threadContext);
			internal abstract LayoutItem CloneToContext(Context target);

			/// <summary>
			/// Accepts the names written by ItemKindToName, and also "Button" and "Control".
			/// Unknown names give Label.
			/// </summary>
			internal static LayoutItem.ItemKind ParseItemKind(string b)
			{
				switch (b)
				{
					case "Box": { return LayoutItem.ItemKind.Box; }
					case "Button": { return LayoutItem.ItemKind.Button; }
					case "Label": { return LayoutItem.ItemKind.Label; }
					case "Line": { return LayoutItem.ItemKind.Line; }
					case "Ellipse": { return LayoutItem.ItemKind.Ellipse; }
					case "GroupBox": { return LayoutItem.ItemKind.GroupBox; }
					case "Text": { return LayoutItem.ItemKind.Text; }
					case "Text2": { return LayoutItem.ItemKind.Text2; }
					case "Combo": { return LayoutItem.ItemKind.Combo; }
					case "List": { return LayoutItem.ItemKind.List; }
					case "Check": { return LayoutItem.ItemKind.Check; }
					case "Radio": { return LayoutItem.ItemKind.Radio; }
					case "Date": { return LayoutItem.ItemKind.Date; }
					case "Pict": { return LayoutItem.ItemKind.Pict; }
					case "File": { return LayoutItem.ItemKind.File; }
					case "URL": { return LayoutItem.ItemKind.URL; }
					case "Preview": { return LayoutItem.ItemKind.Preview; }
					case "ProgressBar": { return LayoutItem.ItemKind.ProgressBar; }
					case "SpinBox": { return LayoutItem.ItemKind.SpinBox; }
					case "Control": { return LayoutItem.ItemKind.Text; }    // 互換性維持のためControlを残しておく
				}

				return LayoutItem.ItemKind.Label;
			}

			/// <summary>
			/// EditTextBox and FormTab are not in the switch and give an empty string, which
			/// ParseItemKind reads as Label.
			/// </summary>
			internal static string ItemKindToName(LayoutItem.ItemKind b)
			{
				switch (b)
				{
					case LayoutItem.ItemKind.Button: { return "Button"; }
					case LayoutItem.ItemKind.Box: { return "Box"; }
					case LayoutItem.ItemKind.Label: { return "Label"; }
					case LayoutItem.ItemKind.Line: { return "Line"; }
					case LayoutItem.ItemKind.Ellipse: { return "Ellipse"; }
					case LayoutItem.ItemKind.GroupBox: { return "GroupBox"; }
					case LayoutItem.ItemKind.Text: { return "Text"; }
					case LayoutItem.ItemKind.Text2: { return "Text2"; }
					case LayoutItem.ItemKind.Combo: { return "Combo"; }
					case LayoutItem.ItemKind.List: { return "List"; }
					case LayoutItem.ItemKind.Check: { return "Check"; }
					case LayoutItem.ItemKind.Radio: { return "Radio"; }
					case LayoutItem.ItemKind.Date: { return "Date"; }
					case LayoutItem.ItemKind.Pict: { return "Pict"; }
					case LayoutItem.ItemKind.File: { return "File"; }
					case LayoutItem.ItemKind.URL: { return "URL"; }
					case LayoutItem.ItemKind.Preview: { return "Preview"; }
					case LayoutItem.ItemKind.ProgressBar: { return "ProgressBar"; }
					case LayoutItem.ItemKind.SpinBox: { return "SpinBox"; }
				}

				return "";
			}

			public int Sequence
			{
				get { return sequenceNo; }
				set { sequenceNo = value; }
			}

			public Context Owner
			{
				get { return context; }
			}

			public string ContextKey
			{
				get { return contextKey; }
				set { contextKey = value; }
			}

			internal int Depth
			{
				get { return depth; }
				set { depth = value; }
			}

			/// <summary>
			/// Base items ignore the setter and return null, and only CommandButtonItem stores a
			/// value. So CopyProperties carries a resource name only from one button to another.
			/// </summary>
			internal virtual string ResourceName
			{
				get { return null; }
				set { }
			}

			public System.Drawing.Color ForeColor
			{
				get { return foreColor; }
				set { foreColor = value; }
			}

			public System.Drawing.Color BackColor
			{
				get { return backColor; }
				set { backColor = value; }
			}

			public System.Drawing.Font Font
			{
				get { return font; }
				set { font = value; }
			}

			/// <summary>
			/// Changing the size or the name drops the resolved Font, which stays null until
			/// ApplyFont runs again.
			/// </summary>
			public int FontSize
			{
				get { return fontSize; }
				set { fontSize = value; font = null; }
			}

			public string FontName
			{
				get { return fontName; }
				set { fontName = value; font = null;}
			}

			public int BorderWidth
			{
				get { return borderWidth; }
				set { borderWidth = value; }
			}

			public virtual string Caption
			{
				get { return caption; }
				set { caption = value; }
			}

			internal virtual TextAlignment Alignment
			{
				get { return alignment; }
				set { alignment = value; }
			}

			internal System.Windows.Forms.AnchorStyles Anchor
			{
				get { return anchor; }
				set { anchor = value; }
			}

			public System.Drawing.Point Location
			{
				get { return location; }
				set { location = value; }
			}

			/// <summary>
			/// Left and Top change the location struct in place, so setting one leaves the other
			/// coordinate as it was.
			/// </summary>
			public int Left
			{
				get { return location.X; }
				set { location.X = value; }
			}

			public int Top
			{
				get { return location.Y; }
				set { location.Y = value; }
			}

			public System.Drawing.Size Size
			{
				get { return size; }
				set { size = value; }
			}

			public int Width
			{
				get { return size.Width; }
				set { size.Width = value; }
			}

			public int Height
			{
				get { return size.Height; }
				set { size.Height = value; }
			}
			
			public System.Windows.Forms.Padding Padding
			{
				get { return padding; }
				set { padding = value; }
			}

			internal bool IsActive
			{
				get { return isActive; }
				set { isActive = value; }
			}

			internal bool IsSelected
			{
				get { return isSelected; }
				set { isSelected = value; }
			}

			internal bool IsPlaced
			{
				get { return isPlaced; }
				set { isPlaced = value; }
			}

			public virtual bool HasValue
			{
				get { return false; }
			}

			internal virtual System.Windows.Forms.Control HostControl
			{
				get { return null; }
			}

			public bool IsHidden
			{
				get { return isHidden; }
				set { isHidden = value; }
			}

			public virtual bool IsChecked
			{
				get { return false; }
				set { }
			}

			public virtual bool IsGraphic
			{
				get { return false; }
			}

			protected LayoutItem(Context mybookContext)
			{
				context = mybookContext;
			}

			/// <summary>
			/// Copies everything CopyProperties does, plus the active and placed flags. The
			/// CloneFor overrides call only CopyProperties, so a clone starts active and unplaced
			/// unless CopyFrom follows, as it does in ImportItems.
			/// </summary>
			internal virtual void CopyFrom(LayoutItem parts)
			{
				CopyProperties(parts);
				isActive = parts.isActive;
				isPlaced = parts.isPlaced;
			}

			/// <summary>
			/// The font field is copied by reference, so source and copy hold the same Font object.
			/// </summary>
			internal void CopyProperties(LayoutItem parts)
			{
				contextKey = parts.contextKey;
				foreColor = parts.foreColor;
				backColor = parts.backColor;
				font = parts.font;
				fontSize = parts.fontSize;
				borderWidth = parts.borderWidth;
				caption = parts.caption;
				location = parts.location;
				size = parts.size;
				SortKey = parts.SortKey;
				alignment = parts.alignment;
				depth = parts.depth;
				ResourceName = parts.ResourceName;
			}

			#region IComparable メンバ

			/// <summary>
			/// Orders by SortKey, then by x, then by y. The x and y results are ±2 and ±1, but only
			/// their sign matters for sorting. Example with equal keys: an item at (10, 50) sorts
			/// before one at (20, 0), because x is compared first.
			/// </summary>
			public virtual int CompareTo(Object rhs)
			{
				LayoutItem other = (LayoutItem)rhs;

				int result = SortKey.CompareTo(other.SortKey);
				if (result != 0)
					return result;

				// 左上把握順、GroupBoxを先に配置するため同じ座標ならば同次とみなす
				if (other.location.X < location.X) return 2;
				else if (other.location.X > location.X) return -2;

				if (other.location.Y < location.Y) return 1;
				else if (other.location.Y > location.Y) return -1;

				return 0;
			}

			/// <summary>
			/// Shifts the item's rectangle by margin, then tests it against the selection
			/// rectangle. IntersectsWith needs a real overlap, so edges that only touch do not
			/// count.
			/// </summary>
			internal virtual bool HitTest(Rectangle rectangle, System.Drawing.Point margin)
			{
				Rectangle r = new Rectangle(location.X + margin.X, location.Y + margin.Y, size.Width, size.Height);
				return rectangle.IntersectsWith(r);
			}

			#endregion

			#region パーツ固有

			/// <summary>
			/// A null argument or an equal key matches. An unnamed item matches any name, and for
			/// any name other than "その他" it is moved to that name as a side effect, so a plain
			/// lookup can change which name an unnamed item belongs to. Example: an unnamed item
			/// tested against "A" keeps key "A" from then on and fails a later test against "B".
			/// </summary>
			internal bool MatchesName(string b)	// フォーム固有部品ならtrue
			{
				if (b == null || contextKey == b)
					return true;

				if (contextKey == null)
				{
					if (b == OtherName) return true;

					// 固有部品への切り替わり
					contextKey = b;
					return true;
				}

				return false;
			}

			#endregion

			#region フォーム表示用
			
			/// <summary>
			/// Copies location, size and anchor onto the host control. The control must be bound
			/// first through BindControl or BindButton.
			/// </summary>
			internal void ApplyToControl()
			{
				System.Windows.Forms.Control c = HostControl;

				c.Location = location;
				c.Size = size;
				c.Anchor = anchor;
			}

			/// <summary>
			/// Stores the item's distance from each edge of a container of size s. Example:
			/// location (20, 30) and size (100, 20) in a 400 × 300 container give left 20, top 30,
			/// right 280 and bottom 250.
			/// </summary>
			internal void ComputePadding(System.Drawing.Size s)
			{
				System.Windows.Forms.Padding p = new System.Windows.Forms.Padding();
				System.Drawing.Rectangle r = new System.Drawing.Rectangle(location, size);

				p.Left = r.Left;
				p.Right = s.Width - r.Right;
				p.Top = r.Top;
				p.Bottom = s.Height - r.Bottom;
				
				padding = p;			
			}

			#endregion

			#region hyper方式でのアクセス

			public override string ToString()
			{
				return String.Format("{0}:{1}({2})", caption, Kind, GetType().Name);
			}

			#endregion
		}

		/// <summary>
		/// An item bound to one Context.Property, whose CellEditor decides the item's Kind, whether
		/// it holds a value and where its alignment is kept. With isHiddenValue set, it is the
		/// property's hidden label companion.
		/// </summary>
		internal class PropertyItem : LayoutItem
		{
			protected Context.Property boundProperty;
			/// <summary>
			/// Set by CreateHiddenValueItem. Such items read as Label kind and have HasValue false.
			/// </summary>
			internal bool isHiddenValue = false;
			private System.Windows.Forms.Control hostControl;
			private string enumName;
			private string hintText;
			private bool isRequired = false;

			internal PropertyItem(Context db, Context.Property e) : base(db)
			{
				boundProperty = e;
			}

			public Context.Property BoundProperty
			{
				get { return boundProperty; }
			}

			public override bool IsChecked
			{
				get {
					if (isHiddenValue) return false;

					// 画像・ファイル・ブラウザはチェック対象外
					bool result = false;
					ControlKind e = boundProperty.CellEditor;
					if (e != ControlKind.Picture && e != ControlKind.File && e != ControlKind.Url) {
						result = boundProperty.VisibleInList;
					}
					return result;
				}
				// Writes straight through to the property, so every item bound to the same
				// property shares this flag.
				set { boundProperty.VisibleInList = value; }
			}

			/// <summary>
			/// Any editor not listed, such as Check, Radio, Label or GanttBar, gives false.
			/// </summary>
			public override bool HasValue
			{
				get
				{
					if (isHiddenValue) return false;

					switch (boundProperty.CellEditor)
					{
						case ControlKind.Text: case ControlKind.MultiLineText: case ControlKind.Combo: case ControlKind.ComboList: case ControlKind.ListBox:
						case ControlKind.Date: case ControlKind.Box: case ControlKind.Picture: case ControlKind.File: case ControlKind.Url:
						case ControlKind.Preview: case ControlKind.ProgressBar: case ControlKind.SpinBox: return true;
					}

					return false;
				}
			}

			internal override System.Windows.Forms.Control HostControl
			{
				get { return hostControl; }
			}

			/// <summary>
			/// ComboList shows as a Combo item and ProgressBar as a Text item. Editors not listed,
			/// such as GanttBar, read as Label, which LayoutItems places in the label column.
			/// </summary>
			internal override LayoutItem.ItemKind Kind
			{
				get
				{
					if (isHiddenValue) return ItemKind.Label;

					switch (boundProperty.CellEditor)
					{
						case ControlKind.Text: return ItemKind.Text;
						case ControlKind.MultiLineText: return ItemKind.Text2;
						case ControlKind.Combo: return ItemKind.Combo;
						case ControlKind.ComboList: return ItemKind.Combo;
						case ControlKind.ListBox: return ItemKind.List;
						case ControlKind.Check: return ItemKind.Check;
						case ControlKind.Date: return ItemKind.Date;
						case ControlKind.SpinBox: return ItemKind.SpinBox;
						case ControlKind.Box: return ItemKind.Box;
						case ControlKind.Picture: return ItemKind.Pict;
						case ControlKind.File: return ItemKind.File;
						case ControlKind.Url: return ItemKind.URL;
						case ControlKind.Preview: return ItemKind.Preview;
						case ControlKind.Radio: return ItemKind.Radio;
						case ControlKind.ProgressBar: return ItemKind.Text;
					}

					return ItemKind.Label;
				}
			}


			public string HintText
			{
				get { return hintText; }
				set { hintText = value; }
			}

			public string EnumName
			{
				get { return enumName; }
				set { enumName = value; }
			}

			public bool IsRequired
			{
				get { return isRequired; }
				set { isRequired = value; }
			}

			public virtual int Order
			{
				get { return 0; }
				set { }
			}

			/// <summary>
			/// For items with a value, the alignment lives on the property's CellStyle, so changing
			/// it on one item changes it for every item bound to that property. Other items keep
			/// their own alignment.
			/// </summary>
			internal override TextAlignment Alignment
			{
				get
				{
					if (HasValue) return boundProperty.CellStyle;
					return base.Alignment;
				}
				set
				{
					if (HasValue) boundProperty.CellStyle = value;
					else base.Alignment = value;
				}
			}

			/// <summary>
			/// Rebinds the item to the property with the same Id in its own context, so an item
			/// copied into another context stops pointing at the source property.
			/// </summary>
			internal override void CopyFrom(LayoutItem items)
			{
				base.CopyFrom(items);
				if (items is PropertyItem)
				{
					PropertyItem item = items as PropertyItem;
					if (item.boundProperty != null)
						boundProperty = context.GetProperty(item.boundProperty.Id);
				}
			}

			/// <summary>
			/// The copy still points at the source's property until CopyFrom rebinds it. CloneFor
			/// and CloneToContext build the same copy here.
			/// </summary>
			internal override LayoutItem CloneFor(Context db, CopyOptions e)
			{
				PropertyItem dt = new PropertyItem(db, boundProperty);
				dt.CopyProperties(this);
				dt.isHiddenValue = this.isHiddenValue;
				return dt;
			}

			internal override LayoutItem CloneToContext(Context db)
			{
				PropertyItem dt = new PropertyItem(db, boundProperty);
				dt.CopyProperties(this);
				dt.isHiddenValue = this.isHiddenValue;
				return dt;
			}

			internal void BindControl(Control ctrl)
			{
				// Tag is set to this item, linking the control and the item both ways.
				ctrl.Tag = this;
				hostControl = ctrl;
			}

			/// <summary>
			/// Two unsorted items (SortKey -1) compare equal, except that a property item sorts
			/// before a command button; position is not compared in that case.
			/// </summary>
			public override int CompareTo(Object rhs)
			{
				LayoutItem other = (LayoutItem)rhs;

				// 順序がないもの同士の比較は、PropertyItemのほうが前
				if (SortKey == -1 && other.SortKey == -1)
				{
					if (other is CommandButtonItem) return -3;
					return 0;
				}

				return base.CompareTo(rhs);
			}

			public override string ToString()
			{
				return String.Format("{0}:{1}({2})", boundProperty.Id, Kind, GetType().Name);
			}
		}

		internal class CommandButtonItem : LayoutItem
		{
			private UserCommand command;
			private System.Windows.Forms.Button button;
			private string resourceName;

			internal CommandButtonItem(Context db, UserCommand item) : base(db)
			{
				command = item;
			}

			public UserCommand Command
			{
				get { return command; }
			}

			internal override LayoutItem.ItemKind Kind
			{
				get { return LayoutItem.ItemKind.Button; }
			}

			/// <summary>
			/// Reads and writes the command's IsEditable, so every button of the same command
			/// shares this value.
			/// </summary>
			public override bool IsChecked
			{
				get { return command.IsEditable; }
				set { command.IsEditable = value; }
			}

			public override bool HasValue
			{
				get { return true; }
			}

			internal override System.Windows.Forms.Control HostControl
			{
				get { return button; }
			}

			internal override string ResourceName
			{
				get { return resourceName; }
				set { resourceName = value; }
			}

			internal override void CopyFrom(LayoutItem items)
			{
				base.CopyFrom(items);
			}

			/// <summary>
			/// For ordinary commands, e.commandMap maps each source command to one new command. Every
			/// button copied from the same source then shares a single clone. The new command's Id
			/// is e.prefix followed by the source Id. For preset commands, the target context's own
			/// preset is used, along with its existing button on the current form when there is
			/// one. The target must already have that preset, because cm is used without a null
			/// check.
			/// </summary>
			internal override LayoutItem CloneFor(Context db, CopyOptions e)
			{
				CommandButtonItem dt;
				if (command.PresetType == UserCommand.PresetButtonType.None)
				{
					// そのままだとProject.Idに違う値が割当たってくる可能性があるためClone()を使っていない
					UserCommand cm;
					if (!e.commandMap.TryGetValue(command, out cm))
					{
						cm = db.Project.CreateUniqueCommand(e.prefix + command.Id);
						cm.TargetContext = db;
						cm.BelongsContext = db;
						cm.CopyProperties(command);
						e.commandMap.Add(command, cm);
					}
					dt = new CommandButtonItem(db, cm);
				}
				else
				{
					// PresetButtonType毎にUserCommandを再取得する
					UserCommand cm = db.StoreState.FindPresetCommand(command.PresetType);
					// The source button's caption is written onto the target context's preset
					// command, replacing that command's own caption.
					cm.ButtonText = command.ButtonText;
					// A button already present for the target's current name is reused and
					// overwritten by CopyProperties below, rather than a second button being made.
					dt = db.StoreState.FindButtonInCurrent(cm);
					if (dt == null) dt = new CommandButtonItem(db, cm);
				}
				dt.CopyProperties(this);
				return dt;
			}

			/// <summary>
			/// Keeps the same command object. Unlike CloneFor, nothing is looked up or created in
			/// the target context.
			/// </summary>
			internal override LayoutItem CloneToContext(Context db)
			{
				CommandButtonItem dt = new CommandButtonItem(db, command);
				dt.CopyProperties(this);
				return dt;
			}

			#region IComparable メンバ

			/// <summary>
			/// Mirror of PropertyItem.CompareTo: an unsorted button sorts after an unsorted
			/// property item.
			/// </summary>
			public override int CompareTo(Object rhs)
			{
				LayoutItem other = (LayoutItem)rhs;

				if (SortKey == -1 && other.SortKey == -1)
				{
					if (other is PropertyItem) return 3;
					return 0;
				}

				return base.CompareTo(rhs);
			}

			#endregion

			internal void BindButton(System.Windows.Forms.Button btn)
			{
				btn.Tag = this;
				button = btn;
			}

			public override string ToString()
			{
				return String.Format("{0}:{1}({2})", command.Id, Kind, GetType().Name);
			}
		}

		/// <summary>
		/// A drawn element whose kind is set by the constructor and replaced by CopyFrom from
		/// another GraphicItem. It never holds a value and reports IsGraphic as true.
		/// </summary>
		internal class GraphicItem : LayoutItem 
		{
			private LayoutItem.ItemKind kind;

			internal GraphicItem(Context db, LayoutItem.ItemKind itemKind) : base(db)
			{
				kind = itemKind;
			}

			public override bool HasValue
			{
				get { return false; }
			}

			public override bool IsGraphic
			{
				get { return true; }
			}

			internal override LayoutItem.ItemKind Kind
			{
				get { return kind; }
			}

			internal override LayoutItem CloneFor(Context db, CopyOptions e)
			{
				GraphicItem dt = new GraphicItem(db, kind);
				dt.CopyProperties(this);
				return dt;
			}

			internal override LayoutItem CloneToContext(Context db)
			{
				GraphicItem dt = new GraphicItem(db, kind);
				dt.CopyProperties(this);
				return dt;
			}

			internal override bool HitTest(System.Drawing.Rectangle rectangle, System.Drawing.Point margin)
			{
				if (kind == ItemKind.Box)
				{
					// 枠と交差し、かつ枠の内側に完全に含まれない場合に真とする
					Rectangle r = new Rectangle(location.X + margin.X, location.Y + margin.Y, size.Width, size.Height);
					return rectangle.IntersectsWith(r) && !r.Contains(rectangle);
				}
				else if(kind == ItemKind.Line)
				{
					// ■◆■
					// ◆□◆
					// ■◆■
					// の順に判定
					PointF p1 = new PointF(rectangle.X, rectangle.Y);
					PointF p2 = new PointF(rectangle.Right, rectangle.Y);
					PointF p3 = new PointF(rectangle.Right, rectangle.Bottom);
                    PointF p4 = new PointF(rectangle.X, rectangle.Bottom);

					PointF p5 = new PointF(location.X + margin.X, location.Y + margin.Y);
					PointF p6 = new PointF(p5.X + size.Width, p5.Y + size.Height);

					// The segment runs from the item's location to location + size. It counts as
					// hit if it crosses any of the four sides, tested top, right, bottom, left.
					if(CheckCrossed(p1, p2, p5, p6) || CheckCrossed(p2, p3, p5, p6) || CheckCrossed(p4, p3, p5, p6) || CheckCrossed(p1, p4, p5, p6))
						return true;

					// 両端を含むかどうかチェック
					if(rectangle.Contains((int)p5.X, (int)p5.Y)) return true;
					if(rectangle.Contains((int)p6.X, (int)p6.Y)) return true;

					return false;
				}
				
				return base.HitTest(rectangle, margin);
			}

            /// <summary>
            /// 矩形の辺と線分が交わっていたらtrue
            /// </summary>
			static bool CheckCrossed(PointF v1, PointF v2, PointF l1, PointF l2)
			{
				// tc is negative when l1 and l2 lie strictly on opposite sides of the line through
				// v1 and v2. td is negative when v1 and v2 lie strictly on opposite sides of the
				// line through l1 and l2. Both together mean the two segments cross. Touching or
				// collinear cases give zero and count as no crossing, which is why HitTest also
				// checks the line's end points.
				float tc = ((v1.X - v2.X) * (l1.Y - v1.Y) + (v1.Y - v2.Y) * (v1.X - l1.X)) * ((v1.X - v2.X) * (l2.Y - v1.Y) + (v1.Y - v2.Y) * (v1.X - l2.X));
				float td = ((l1.X - l2.X) * (v1.Y - l1.Y) + (l1.Y - l2.Y) * (l1.X - v1.X)) * ((l1.X - l2.X) * (v2.Y - l1.Y) + (l1.Y - l2.Y) * (l1.X - v2.X));

				return tc < 0 && td < 0;
			}

			/// <summary>
			/// Takes the kind from another GraphicItem first, then copies the shared fields.
			/// </summary>
			internal override void CopyFrom(LayoutItem items)
			{
				if (items is GraphicItem)
				{
					GraphicItem item = items as GraphicItem;
					kind = item.kind;
				}
				base.CopyFrom(items);
			}
		}

		/// <summary>
		/// Kind is fixed to GroupBox. It holds no value and is not a graphic item.
		/// </summary>
		internal class GroupBoxItem : LayoutItem
		{
			internal GroupBoxItem(Context db) : base(db) { }

			internal override LayoutItem.ItemKind Kind
			{
				get { return LayoutItem.ItemKind.GroupBox; }
			}

			internal override LayoutItem CloneFor(Context db, CopyOptions e)
			{
				GroupBoxItem dt = new GroupBoxItem(db);
				dt.CopyProperties(this);
				return dt;
			}

			internal override LayoutItem CloneToContext(Context db)
			{
				GroupBoxItem dt = new GroupBoxItem(db);
				dt.CopyProperties(this);
				return dt;
			}
		}

		/// <summary>
		/// One radio option of a Radio property. Value is the element's value and Order is its
		/// position in the enumeration, which SyncEnumItems and FindValueItemFor use.
		/// </summary>
		internal class EnumValueItem : PropertyItem
		{
			private object value;
			private int order;

			internal EnumValueItem(Context db, Context.Property e) : base(db, e) { }

			public object Value
			{
				get { return value; }
				set { this.value = value; }
			}

			public override int Order
			{
				get { return order; }
				set { order = value; }
			}

			internal override LayoutItem.ItemKind Kind
			{
				get { return ItemKind.Radio; }
			}

			internal override LayoutItem CloneFor(Context db, CopyOptions e)
			{
				EnumValueItem dt = new EnumValueItem(db, boundProperty);
				dt.CopyProperties(this);
				return dt;
			}

			/// <summary>
			/// Takes value and order only when the source is also an EnumValueItem.
			/// </summary>
			internal override void CopyFrom(LayoutItem items)
			{
				base.CopyFrom(items);
				if (items is EnumValueItem)
				{
					EnumValueItem item = items as EnumValueItem;
					value = item.value;
					order = item.order;
				}
			}
		}

		/// <summary>
		/// The same Japanese labels that InitKindNames stores, as constants.
		/// </summary>
		internal class KindLabels
		{
			internal const string TextLabel = "テキスト";
			internal const string MultiLineTextLabel = "テキスト(複数行)";
			internal const string ComboLabel = "プルダウン";
			internal const string ComboListLabel = "プルダウンリスト";
			internal const string RadioLabel = "ラジオボタン";
			internal const string CheckLabel = "チェックボックス";
			internal const string DateLabel = "カレンダー";
			internal const string PictureLabel = "画像";
			internal const string FileLabel = "ファイル";
			internal const string UrlLabel = "ブラウザ";
			internal const string PreviewLabel = "プレビュー";
			internal const string ProgressBarLabel = "進捗バー";
			internal const string ListBoxLabel = "リストボックス";
			internal const string SpinBoxLabel = "スピンボックス";
			internal const string GanttBarLabel = "ガントバー(β)";
		}

		/// <summary>
		/// Saved name and display label of one ControlKind. ParseKind accepts either.
		/// </summary>
		public struct NameLabelPair
		{
			public string Name;
			public string Label;

			public NameLabelPair(string name, string label)
			{
				Name = name;
				Label = label;
			}
		}

		/// <summary>
		/// Only Table, TableText, Text and Addin are distinct values. Every other member is an
		/// alias, so code cannot tell, for example, Grid from Table.
		/// </summary>
		public enum ViewMode2
		{
			Table = 0,
			TableText = 1,
			Text = 2,
			Addin = 3,

			// 呼び出し側の呼び名(保存される名前は上の4種類のいずれか)
			Default = Table,
			Grid = Table,
			Disabled = Table,
			Both = TableText,
			TableAndForm = TableText,
			PopUp = TableText,
			Form = Text,
			Normal = Text,
			Focus = Text,
			Assist = Text,
			Canvas = Addin,
			Diagram = Addin,
		}

		/// <summary>
		/// Four distinct values, Small to Huge. The other members are aliases of Medium, Large or
		/// Huge.
		/// </summary>
		public enum SizeLevel2
		{
			Small = 0,
			Medium = 1,
			Large = 2,
			Huge = 3,

			// 呼び出し側の呼び名(小・中・大・特大)
			Normal = Medium,
			Regular = Medium,
			Middle = Medium,
			Big = Large,
			Larger = Huge,
			ExtraLarge = Huge,
		}

		public enum Edge
		{
			Top = 0,
			Bottom = 1,
			Left = 2,
			Right = 3,
		}

		/// <summary>
		/// Values are fixed explicitly, with gaps named Reserved14 and Reserved18 and None = -1.
		/// The aliases reuse these values; note that ComboBox equals ComboList, not Combo.
		/// </summary>
		public enum ControlKind
		{
			Text = 0,
			MultiLineText = 1,
			Combo = 2,
			ComboList = 3,
			ListBox = 4,
			Check = 5,
			Radio = 6,
			Date = 7,
			Box = 8,
			Label = 9,
			Picture = 10,
			File = 11,
			Url = 12,
			Preview = 13,
			Reserved14 = 14,
			ProgressBar = 15,
			SpinBox = 16,
			GanttBar = 17,
			Reserved18 = 18,
			CodeTextBox = 19,
			NumberTextBox = 20,
			Reference = 21,
			Document = 22,
			Folder = 23,
			Header = 24,
			Button = 25,
			None = -1,

			// 呼び出し側の呼び名(既存の種類の別名)
			// プルダウン(Combo)は入力もできるもの、プルダウンリスト(ComboList)は選ぶだけのもの
			TextBox = Text,
			MultiLineTextBox = MultiLineText,
			Multi = MultiLineText,
			EditableComboBox = Combo,
			DropDown = Combo,
			ComboBox = ComboList,
			DropDownList = ComboList,
			CheckedListBox = ListBox,
			List = ListBox,
			CheckBox = Check,
			RadioButton = Radio,
			DatePicker = Date,
			PictureBox = Picture,
			FileButton = File,
			FileLink = File,
			WebBrowser = Url,
			HtmlPreview = Preview,
			NumericUpDown = SpinBox,
			Gantt = GanttBar,
			Percent = ProgressBar,
		}

		/// <summary>
		/// Center is 0, so a default-initialised TextAlignment is Center. Values 3 to 6 have no
		/// mapping in the conversion methods, which give the left side or an empty string for them.
		/// </summary>
		public enum TextAlignment
		{
			Center = 0,
			Far = 1,
			Near = 2,
			Unused3 = 3,
			Unused4 = 4,
			Unused5 = 5,
			Unused6 = 6,

			// 呼び出し側の呼び名
			Left = Near,
			Right = Far,
			Value = Far,
		}

		/// <summary>
		/// None is 0, and SortOrderToName writes it as "ASC".
		/// </summary>
		public enum SortOrder
		{
			None = 0,
			Ascending = 1,
			Descending = 2,
			Asc = Ascending,
		}
		#endregion
	}
}
