/*
 * Holds the in-memory definition of one business app and keeps the references between its parts
 * consistent. Those parts are sheets (Frame), contexts, entities, relations, commands,
 * enumerations, data sources, navigations, parameters and colour palettes. Most additions pass an
 * ID through a MakeUnique helper so IDs do not clash. Removals are gated by a CanRemove overload
 * that lists blocking references, then cascade through the Remove methods into dependent commands,
 * relations, enumerations and entities, and finish with CleanupFrames and CleanupEntityRelations
 * pruning dangling links. The Import methods copy definitions from another Project, using the maps
 * in CopyOptions both to reuse earlier copies and to rebind references, so contexts and commands
 * must be copied before their relations and actions. Other members resolve folders and resource
 * paths from parameters, settings and the app file location, convert packed palette colours, and
 * scale sizes by the display DPI.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;

namespace TalroRix.Contexer
{
	/// <summary>
	/// Each Project wraps one DataManager given to the constructor and exposes its definition lists
	/// both through properties and, inside the assembly, as fields, so other classes can change
	/// those lists directly.
	/// </summary>
	public class Project
	{
		internal const int PaletteSlot01 = 1;
		internal const int PaletteSlot02 = 1;
		internal const int PaletteSlot03 = 2;
		internal const int PaletteSlot04 = 3;
		internal const int PaletteSlot05 = 4;
		internal const int PaletteSlot06 = 5;
		internal const int PaletteSlot07 = 6;
		internal const int PaletteSlot08 = 7;
		internal const int PaletteSlot09 = 8;
		internal const int PaletteSlot10 = 9;
		internal const int PaletteSlot11 = 10;
		internal const int PaletteSlot12 = 11;
		internal const int PaletteSlot13 = 12;
		internal const int PaletteSlot14 = 13;
		internal const int PaletteSlot15 = 14;
		internal const int PaletteSlot16 = 15;
		internal const int PaletteSlot17 = 16;
		internal const int PaletteSlot18 = 17;
		internal const int PaletteSlot19 = 18;
		internal const int PaletteSlot20 = 19;
		internal const int PaletteSlot21 = 20;
		internal const int PaletteSlot22 = 21;
		internal const int PaletteSlot23 = 22;
		internal const int PaletteSlot24 = 23;
		internal const int PaletteSlot25 = 24;
		internal const int PaletteSlot26 = 25;
		internal const int PaletteSlot27 = 26;
		internal const int PaletteSlot28 = 27;
		internal const int PaletteSlot29 = 28;

		// アプリ共有モード
		internal enum ShareModes { None = 0, All = 1, Site = 2 };

		// フィールド
		private string extFolder;	// 添付資源格納先フォルダのフルパス
		private AppTemplateSource templateSource; // アプリテンプレートの取り込み元業務アプリプロジェクト
		/// <summary>
		/// Starts as an empty string rather than null; Name, XmlPath, CachePath, LocalSettingsPath,
		/// BuildLocalFilePath and the folder getters all derive paths from it, and ResetProject
		/// returns it to empty.
		/// </summary>
		private string appFullPath = "";	// ファイル名(作成時に設定)
		private string name; // アプリ名
		internal string remark;
		/// <summary>
		/// Assign through CurrentTime rather than this field: the setter also pushes the value to
		/// Model.CurrentTime and recalculates every context's period information.
		/// </summary>
		private DateTime currentTime = DateTime.MinValue; // アプリケーションの稼働時刻
		private string customDirectory; // システム設定のテキストファイルを格納する上位フォルダのパス
		/// <summary>
		/// Starts locked; IsDevelopLocked ignores this flag for a self app, and ResetProject sets
		/// it to false.
		/// </summary>
		private bool developLocked = true; // 開発ロックフラグ
		private bool isSelfApp; // アプリが自アプリの場合に真となるフラグ(マルチアプリへの対応用)
		private bool isOffline;
		private string extraSetting;
		private UserGroup currentUserGroup; // ユーザーのグループ
		private Frame selectedFrame; // 選択中のシートクラス
		private Frame homeFrame; // アクティブなセッションのシートクラス
		private Navigation initialNavi; // ナビゲーションの初期表示
		private Context selectedContext; // 選択中のコンテキストクラス
		private readonly List<AppTemplate> appTemplates = new List<AppTemplate>(); // テンプレートリスト
		/// <summary>
		/// Written by SetParameter only for a designable project outside User startup, and read by
		/// GetParameter only when localParameters lacks the key.
		/// </summary>
		internal readonly Dictionary<string, AppParameter> appParameters = new Dictionary<string, AppParameter>(); // アプリケーションパラメータリスト
		/// <summary>
		/// Takes precedence over appParameters in GetParameter, so a local value shadows an
		/// application value with the same key.
		/// </summary>
		internal readonly Dictionary<string, AppParameter> localParameters = new Dictionary<string, AppParameter>(); // ローカルパラメータリスト
		/// <summary>
		/// Sorted by key; ImportAttachedResource never replaces a resource already stored under a
		/// key.
		/// </summary>
		internal readonly SortedDictionary<string, AttachedResource> attachedResources = new SortedDictionary<string, AttachedResource>(); // 添付資源リスト
		/// <summary>
		/// Not readonly because RemoveHiddenFrames and CleanupFrames replace it with a new filtered
		/// list; a list obtained earlier from FrameList then no longer belongs to the project.
		/// </summary>
		private List<Frame> frames = new List<Frame>(); // シートクラスリスト
		private readonly List<Entity> entities = new List<Entity>(); // エンティティクラスリスト
		/// <summary>
		/// Replaced by a new list in RemoveEntity and CleanupEntityRelations, so references taken
		/// from EntityRelationList can go stale in the same way.
		/// </summary>
		private List<Entity.Relation> entityRelations = new List<Entity.Relation>(); // データソースリレーションリスト
		private readonly List<Context> contextList = new List<Context>(); // コンテキストクラスリスト
		internal readonly List<Context.Relation> contextRelations = new List<Context.Relation>(); // コンテキストクラスリレーションリスト
		internal readonly List<Enumeration> enumerations = new List<Enumeration>();	// 区分定義
		private readonly List<DataSource> dataSources = new List<DataSource>(); // データモデルリスト
		internal readonly List<UserCommand> userCommands = new List<UserCommand>(); // コマンドリスト
		internal readonly List<string> addInNames = new List<string>();	// アドイン名リスト
		internal readonly List<Category> scripts = new List<Category>();
		internal readonly List<Navigation> navigations = new List<Navigation>();	// ナビゲーションリスト
		internal readonly List<UserGroup> userGroups = new List<UserGroup>(); // グループ
		/// <summary>
		/// Each entry packs a colour as blue*65536 + green*256 + red, the layout of ColorToInt;
		/// GetPanelColor indexes it from 1, so colour index 1 reads element 0.
		/// </summary>
		internal int[] panelColors = new int[16]; // 背景色
		internal int[] sheetColors = new int[16]; // テキスト色
		/// <summary>
		/// ResetProject fills this one with CreateBlankPalette, while the panel and sheet palettes
		/// get CreateWhitePalette.
		/// </summary>
		internal int[] gridColors = new int[16]; // 枠線の色
		private DataManager dataManager; // データ管理クラス
		/// <summary>
		/// Set by MarkDirty and by most cleanup and rebuild methods below; ResetProject clears it.
		/// </summary>
		private bool dirty; // 保存ボタンで保存が必要な状態かどうかの判定に使用
		private bool isTemporary; // 仮登録ユーザーがいるかどうか
		private DateTime createdTime;
		private DateTime modifiedTime;
		private string ownerName;
		private string updaterName;
		private string contactInfo;
		private string sourceUrl;
		private string appCode; // アプリケーションコード
		private bool allowDevelop = true; // 開発ロックを解除することを許可する場合は真
		private bool logging; // ログ出力するかどうかのフラグ
		/// <summary>
		/// Defaults to All, so a new project reports IsShared as true until the mode is changed.
		/// </summary>
		private ShareModes shareMode = ShareModes.All; // アプリ共有モード
		internal CloudDbDataSource cloudDbSource; // CloudDB接続情報 サーバ保存のみ
		private string textFontName = "Meiryo UI"; // テキストフォント名
		private string shareSiteId;
		/// <summary>
		/// Length of every palette built by CreateWhitePalette and CreateBlankPalette.
		/// </summary>
		internal const int maxIncrementStep = 16; // 背景色、テキスト色の最大設定値
		private string creatorSiteId; // サイト作成者識別ID
		private int increment; // アプリ稼働端末の画面設定倍率
		/// <summary>
		/// DevelopmentMinutes adds the minutes elapsed since this moment to developMinutes; its
		/// setter changes both together.
		/// </summary>
		private DateTime developStartTime; // 開発開始日時
		private int developMinutes; // 開発開始時から使われている分数
		private bool isSiteDownloadedApp; // ダウンロードしたアプリの場合に真
		internal const string NewItemText = "(新規)"; // システム区分用のテキスト
		internal const string ImageFileFilter = "画像ファイル|*.bmp;*.png;*.gif;*.jpg;*.jpeg;*.ico;*.tif;*.tiff;*.wmf;*.emf"; // 画像用のダイアログフィルター
		internal const string ImageAndAllFileFilter = "画像ファイル|*.bmp;*.png;*.gif;*.jpg;*.jpeg;*.ico;*.tif;*.tiff;*.wmf;*.emf|すべてのファイル|*.*"; // 画像用のすべてのファイルのダイアログフィルター
		private string authorName;
		private bool isV4Mode = true; // アプリがV4モードかどうか
		/// <summary>
		/// A value of 1 means 96 DPI; SetScaleFactor changes it, and Scale and Unscale multiply or
		/// divide by it.
		/// </summary>
		private float scaleFactor = 1f; // 画面の拡大率

		// 共用データセット
		internal static ShareModes ParseShareMode(string text)
		{
			// Matching is exact and case-sensitive: "all" gives All and "site" gives Site, while
			// "none", null, "All" or any other text gives None.
			switch (text)
			{
				case "all":
					return ShareModes.All;
				case "site":
					return ShareModes.Site;
				case "none":
					return ShareModes.None;
				default:
					return ShareModes.None;
			}
		}

		// 要素が指定の型であるコレクションを取得する
		internal T0[] GetDataSourcesOfType<T0>() where T0 : DataSource
		{
			// Keeps the order of dataSources and includes subclasses of T0, because the is test
			// also matches derived types; with no match the result is an empty array, not null.
			List<T0> _list = new List<T0>();
			foreach (DataSource _item in dataSources)
			{
				if (_item is T0) _list.Add((T0)_item);
			}
			return _list.ToArray();
		}

		// 要素が指定の型の名称であるコレクションを取得する
		internal string[] GetDataSourceLabels<T0>() where T0 : DataSource
		{
			// One label per matching source, in the same order as GetDataSourcesOfType returns
			// them, with duplicate labels kept.
			List<string> _list = new List<string>();
			foreach (var _item in GetDataSourcesOfType<T0>())
			{
				DataSource _source = _item;
				_list.Add(_source.Label);
			}
			return _list.ToArray();
		}

		// 共用データセット:文字列への変換
		internal static string ShareModeToString(ShareModes mode)
		{
			// Inverse of ParseShareMode for the three defined values; an undefined value, such as
			// one cast from 7, gives an empty string, which ParseShareMode would read back as
			// None.
			switch (mode)
			{
				case ShareModes.All:
					return "all";
				case ShareModes.Site:
					return "site";
				case ShareModes.None:
					return "none";
				default:
					return "";
			}
		}

		// プロパティ

		// 添付資源格納先フォルダのフルパスの取得または設定
		public string ExtFolder
		{
			get { return extFolder; }
			set { extFolder = value; }
		}

		// プロジェクトの背景色の最大値を取得する
		internal int[] CreateWhitePalette()
		{
			// Each of the 16 entries is (255*256+255)*256+255 = 16777215, which IntToColor unpacks
			// to red, green and blue all 255.
			int[] _value = new int[maxIncrementStep];
			for (int _i = 0; _i < maxIncrementStep; _i++)
			{
				int _r = 255 - 0x0;
				int _g = 255 - 0x0;
				int _b = 255 - 0x0;
				_value[_i] = (_b * 256 + _g) * 256 + _r;
			}
			return _value;
		}

		// プロジェクトの文字色の最大値を取得する
		internal int[] CreateBlankPalette()
		{
			int[] _value = new int[maxIncrementStep];
			for (int _i = 0; _i < maxIncrementStep; _i++)
			{
				// Fills all 16 entries with 255 + 255*256 + 255*65536 = 16777215, the same value
				// CreateWhitePalette writes.
				_value[_i] = 255 + 255 * 256 + 255 * 65536;
			}
			return _value;
		}

		// RGBカラーに変換する
		internal static Color IntToColor(int value)
		{
			// Unpacks the ColorToInt layout: the low byte is red, the next byte (held in _b) is
			// green and value/65536 (held in _g) is blue, passed to Color.FromArgb in red, green,
			// blue order. Example: 0x336699 gives red 0x99, green 0x66, blue 0x33. A negative
			// value or one above 16777215 yields a component outside 0..255, which Color.FromArgb
			// rejects with an ArgumentException.
			int _r = value % 256;
			int _gb = value / 256;
			int _b = _gb % 256;
			int _g = _gb / 256;
			return Color.FromArgb(_r, _b, _g);
		}

		// RGBカラーから数値に変換する
		internal static int ColorToInt(Color color)
		{
			// Packs red in the low byte and blue in the high byte, the reverse of the RRGGBB order
			// of ColorToHex, and drops alpha; red 0x99, green 0x66, blue 0x33 gives 0x336699.
			return color.B * 65536 + color.G * 256 + color.R;
		}

		// Htmlカラーコードに変換する
		internal static string ColorToHex(Color color)
		{
			// Six uppercase hex digits in red, green, blue order, with no leading '#' and no
			// alpha; HexToColor reads this form back with alpha 255.
			return color.R.ToString("X2") + color.G.ToString("X2") + color.B.ToString("X2");
		}

		// Htmlカラーコードから変換する
		internal static Color HexToColor(string text)
		{
			// Null or empty text gives Transparent, not Black.
			if (string.IsNullOrEmpty(text)) return Color.Transparent;
			// Only one leading '#' is removed before the length test, so "#336699" and "336699"
			// give the same colour.
			if (text.StartsWith("#")) text = text.Substring(1);

			// Six digits get an opaque alpha prefix: "336699" becomes "FF336699", which
			// Convert.ToInt32 with base 16 reads as a negative two's-complement int that
			// Color.FromArgb(int) unpacks as alpha 255, red 0x33, green 0x66, blue 0x99.
			if (text.Length == 6)
			{
				return Color.FromArgb(Convert.ToInt32("FF" + text, 16));
			}
			// Eight digits are read as AARRGGBB as given. Any other length, such as three-digit
			// shorthand, falls through to Black, and non-hex characters make Convert.ToInt32 throw
			// a FormatException.
			if (text.Length == 8)
			{
				return Color.FromArgb(Convert.ToInt32(text, 16));
			}
			return Color.Black;
		}

		// 背景色インデックスから色を取得する
		internal Color GetPanelColor(int index)
		{
			// Index 0 is reserved for red. Other indexes are 1-based: index 1 reads panelColors[0]
			// and index 16 reads panelColors[15], which is why the upper check is > Length rather
			// than >=. A negative or too large index gives the system window colour instead of
			// throwing.
			if (index == 0) return Color.Red; // エラー表示時に用いる
			if (index < 0 || index > panelColors.Length) return SystemColors.Window;
			return IntToColor(panelColors[index-1]);
		}

		// 文字色インデックスから色を取得する
		internal Color GetSheetColor(int index)
		{
			// Same 1-based mapping, red for zero and window-colour fallback as GetPanelColor, but
			// reads sheetColors.
			if (index == 0) return Color.Red; // エラー表示時に用いる
			if (index < 0 || index > sheetColors.Length) return SystemColors.Window;
			return IntToColor(sheetColors[index-1]);
		}

		// アプリの名称の取得または設定
		public string Name
		{
			get
			{
				// When no name is set, the first read derives it from the app file name without
				// extension and stores it; a path ending in Sales.ctp gives Sales. Once stored,
				// later AppFullPath changes do not alter it until name is cleared, as ResetProject
				// does.
				if (string.IsNullOrEmpty(name) && !string.IsNullOrEmpty(appFullPath))
				{
					name = Path.GetFileNameWithoutExtension(appFullPath);
				}
				return name;
			}
			set
			{
				name = value;
			}
		}

		// アプリ共有モードの取得または設定
		internal ShareModes ShareMode
		{
			get { return shareMode; }
			set { shareMode = value; }
		}

		// 共有可能であればtrue
		internal bool IsShared
		{
			// Only All counts as shared; Site and None both give false.
			get { return shareMode == ShareModes.All; }
		}

		internal string ShareSiteId
		{
			get { return shareSiteId; }
			set { shareSiteId = value; }
		}

		// サイト作成者識別IDの取得または設定
		public string CreatorSiteId
		{
			get { return creatorSiteId; }
			set { creatorSiteId = value; }
		}

		// テキストフォント名の取得または設定
		public string TextFontName
		{
			get { return textFontName; }
			set
			{
				// Null or empty input restores the default font name, so the getter never returns
				// null or empty.
				if (string.IsNullOrEmpty(value))
				{
					textFontName = "Meiryo UI";
				}
				else
				{
					textFontName = value;
				}
			}
		}

		internal string AuthorName
		{
			get { return authorName; }
			set { authorName = value; }
		}

		// アプリがV4モードかどうか
		public bool IsV4Mode
		{
			get { return isV4Mode; }
			set { isV4Mode = value; }
		}

		internal string OwnerName
		{
			get { return ownerName; }
			set { ownerName = value; }
		}

		internal DateTime CreatedTime
		{
			get { return createdTime; }
			set { createdTime = value; }
		}

		internal string UpdaterName
		{
			get { return updaterName; }
			set { updaterName = value; }
		}

		internal DateTime ModifiedTime
		{
			get { return modifiedTime; }
			set { modifiedTime = value; }
		}

		internal string ContactInfo
		{
			get { return contactInfo; }
			set { contactInfo = value; }
		}

		// アプリケーションコード
		internal string AppCode
		{
			get { return appCode; }
			set { appCode = value; }
		}

		internal string SourceUrl
		{
			get { return sourceUrl; }
			set { sourceUrl = value; }
		}

		// 開発ロックを解除することを許可する場合は真
		public bool AllowDevelop
		{
			get { return allowDevelop; }
			set { allowDevelop = value; }
		}

		// ログ出力するかどうかのフラグ
		public bool Logging
		{
			get { return logging; }
			set { logging = value; }
		}

		// アプリ稼働端末の画面設定倍率
		public int Increment
		{
			get { return increment; }
			set { increment = value; }
		}

		// 開発から2時間経った場合の判定に使用
		public int DevelopmentMinutes
		{
			// Reading adds the whole minutes elapsed since the last assignment to the assigned
			// value, truncating partial minutes: set to 30 and read 45.9 minutes later gives 75.
			// Assigning restarts the clock at DateTime.Now. Until the first assignment
			// developStartTime holds DateTime.MinValue, so the elapsed part counts from that date;
			// ResetProject assigns 0.
			get { return developMinutes + (int)(DateTime.Now - developStartTime).TotalMinutes; }
			set { developStartTime = DateTime.Now; developMinutes = value; }
		}

		// 開発ロック中の場合に真
		public bool IsDevelopLocked
		{
			// A self app is never reported as locked, whatever developLocked holds; DevelopLocked
			// reads the raw flag.
			get { if (isSelfApp) return false; return developLocked; }
		}

		// 開発ロック中の場合に真
		internal bool DevelopLocked
		{
			get { return developLocked; }
			set { developLocked = value; }
		}

		// アプリが自アプリの場合に真となるフラグ(マルチアプリへの対応用)
		public bool IsSelfApp
		{
			get { return isSelfApp; }
			set { isSelfApp = value; }
		}

		// 構成変更ができる場合に真かどうかの取得
		public bool Designable
		{
			// Since IsDevelopLocked is already false for a self app, this is true exactly when the
			// app is a self app or developLocked is false.
			get { return IsSelfApp || !IsDevelopLocked; }
		}

		// シートの保存の命令用
		public Frame SelectedFrame
		{
			get { return selectedFrame; }
			set { selectedFrame = value; }
		}

		// コンテキストの保存の命令用
		public Context SelectedContext
		{
			get { return selectedContext; }
			set { selectedContext = value; }
		}

		// アクティブユーザーの所属しているグループ
		internal UserGroup CurrentUserGroup
		{
			get { return currentUserGroup; }
		}

		// アプリケーションの稼働時刻の設定または取得
		public DateTime CurrentTime
		{
			get { return currentTime; }
			set
			{
				// The shared Model.CurrentTime is updated before any context recalculates, and
				// only contexts with period information are recalculated.
				currentTime = value;
				Model.CurrentTime = currentTime;
				foreach (Context _context in contextList)
				{
					if (_context.PeriodInfo != null)
					{
						_context.PeriodInfo.Recalculate();
					}
				}
			}
		}

		// ダウンロードしたアプリの場合に真
		// ローカルファイルの基準フォルダ等に影響する
		public bool IsSiteDownloadedApp
		{
			get { return isSiteDownloadedApp; }
			set { isSiteDownloadedApp = value; }
		}

		// 保存ボタンで保存が必要な状態かどうかの判定に使用
		internal bool Dirty
		{
			get { return dirty; }
			set { dirty = value; }
		}

		// 仮登録ユーザー用
		public bool IsTemporary
		{
			get { return isTemporary; }
			set { isTemporary = value; }
		}

		// データ管理クラス
		internal DataManager DataHub
		{
			get { return dataManager; }
		}

		// テンプレートの取り込み先クラス
		internal AppTemplateSource TemplateSource
		{
			get { return templateSource; }
			set { templateSource = value; }
		}

		// アクティブなセッションのシートクラスの取得または設定
		internal Frame HomeFrame
		{
			get { return homeFrame; }
			set { homeFrame = value; }
		}

		// ナビゲーションの初期表示シートクラスの取得または設定
		public Navigation InitialNavi
		{
			get { return initialNavi; }
			set { initialNavi = value; }
		}

		// テンプレートリスト
		internal List<AppTemplate> AppTemplateList
		{
			get { return appTemplates; }
		}

		// シートクラスの定義リスト
		internal List<Frame> FrameList
		{
			get { return frames; }
		}

		// エンティティクラスの定義リスト
		internal List<Entity> EntityList
		{
			get { return entities; }
		}

		// エンティティリレーションの定義リスト
		internal List<Entity.Relation> EntityRelationList
		{
			get { return entityRelations; }
		}

		// コンテキストクラスの定義リスト
		public List<Context> ContextClassList
		{
			get { return contextList; }
		}

		// データソースの定義リスト
		public List<DataSource> DataSourceList
		{
			get { return dataSources; }
		}

		// アプリケーションファイルのフルパスの取得または設定
		// (キーに使うので保存時に上書きしたり、独立させない)
		public string AppFullPath
		{
			get { return appFullPath; }
			set { appFullPath = value; }
		}

		// ローカル保存先のフルパスを取得
		internal string LocalSettingsPath
		{
			get
			{
				// Builds LocalApplicationData\Contexer\<appCode>-<hash of appFullPath>.ctplocal,
				// so two files with the same app code in different locations get separate
				// settings, and a changed AppFullPath points at a different file. A null appCode
				// leaves the file name starting with '-'.
				return Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\Contexer\" + appCode + "-" + appFullPath.GetHashCode() + ".ctplocal";
			}
		}

		// ローカルモードの際に保存するプロジェクトファイルの名称
		internal string XmlPath
		{
			get
			{
				// Null until AppFullPath is set; otherwise the XML sits beside the app file and is
				// named after Name, which can differ from the file name if Name was set
				// explicitly.
				if (string.IsNullOrEmpty(appFullPath)) return null;
				return Path.Combine(Path.GetDirectoryName(appFullPath), Name + ".xml");
			}
		}

		// キャッシュの保存先を取得する
		internal string CachePath
		{
			get
			{
				// Both values are needed because the cache file name combines them.
				if (string.IsNullOrEmpty(appCode) || string.IsNullOrEmpty(appFullPath))
				{
					return null;
				}

				// Without a site ID the result is Startup's cache folder itself. With one it is a
				// file named <appCode>-<hash>.xml in a caches subfolder of the default cache
				// folder, using the same hash as LocalSettingsPath.
				if (string.IsNullOrEmpty(SiteContext.SiteId))
				{
					return Startup.GetCacheFolder();
				}
				else
				{
					return Path.Combine(Startup.GetDefaultCacheFolder(), "caches", appCode + "-" + appFullPath.GetHashCode() + ".xml");
				}
			}
		}

		// システム設定用の上位フォルダの取得か設定
		internal string CustomDirectory
		{
			get { return customDirectory; }
			set { customDirectory = value; }
		}

		internal bool IsOffline
		{
			get { return isOffline; }
			set { isOffline = value; }
		}

		internal string ExtraSetting
		{
			get { return extraSetting; }
			set { extraSetting = value; }
		}

		// コンストラクタ
		internal Project(DataManager dataManager)
		{
			// The DataManager is kept for the life of the project; DataHub returns it, and
			// SaveWriteConnections and ValidateConnections use its services.
			this.dataManager = dataManager;
		}

		// 保存が必要な状態にする
		internal void MarkDirty()
		{
			dirty = true;
		}

		// プロジェクトを初期状態に戻す
		internal void ResetProject()
		{
			// Default user groups are created and the current group is chosen first. Contexts and
			// entities then release their own definitions through ResetDefinitions and
			// DisposeEntity while they can still be reached, before the lists holding them are
			// cleared.
			CreateDefaultUserGroups();
			EnsureDefaultUserGroup();
			scripts.Clear();
			foreach (Context _context in contextList)
			{
				_context.ResetDefinitions();
			}
			foreach (Entity _entity in entities)
			{
				_entity.DisposeEntity();
			}
			appParameters.Clear();
			localParameters.Clear();
			templateSource = null;
			appTemplates.Clear();
			dataSources.Clear();
			contextList.Clear();
			contextRelations.Clear();
			enumerations.Clear();
			entities.Clear();
			entityRelations.Clear();
			frames.Clear();
			userCommands.Clear();
			navigations.Clear();
			userGroups.Clear();
			attachedResources.Clear();
			selectedContext = null;
			selectedFrame = null;
			HomeFrame = null;
			// Panel and sheet palettes restart from CreateWhitePalette and the grid palette from
			// CreateBlankPalette, each with maxIncrementStep entries.
			panelColors = CreateWhitePalette();
			sheetColors = CreateWhitePalette();
			gridColors = CreateBlankPalette();
			cloudDbSource = null;
			appFullPath = "";
			customDirectory = null;
			name = null;
			textFontName = "Meiryo UI";
			appCode = null;
			increment = 0;
			// Assigning through the property also restarts the development clock at the current
			// time.
			DevelopmentMinutes = 0;
			developLocked = false;
			extraSetting = null;
			logging = false;
			dirty = false;
		}

		// 既定のユーザーグループを作成する
		internal void CreateDefaultUserGroups()
		{
			// Replaces any existing groups with exactly two enabled ones, the administrator group
			// first and the guest group second; EnsureDefaultUserGroup looks these up by the same
			// names.
			userGroups.Clear();
			UserGroup _group = new UserGroup("管理者");
			_group.IsEnabled = true;
			userGroups.Add(_group);
			_group = new UserGroup("ゲスト");
			_group.IsEnabled = true;
			userGroups.Add(_group);
		}

		// アクティブユーザーのグループを決定する(既定のグループを使った場合は真)
		internal bool EnsureDefaultUserGroup()
		{
			// The session user's name is tried as a group ID first. Only when no group has that ID
			// does the startup kind pick a fallback: administrator for Admin, Design and Debug,
			// guest otherwise. The fallback can itself be null if that group is absent, and the
			// method still returns true.
			currentUserGroup = FindUserGroup(SiteContext.session.userName);
			if (currentUserGroup == null)
			{
				if (MainForm.StartupKind == ContextKind.Admin
					|| MainForm.StartupKind == ContextKind.Design
					|| MainForm.StartupKind == ContextKind.Debug)
				{
					currentUserGroup = FindUserGroup("管理者");
				}
				else
				{
					currentUserGroup = FindUserGroup("ゲスト");
				}
				return true;
			}
			return false;
		}

		// ユーザーグループが存在する場合は真
		internal bool HasUserGroup(string id)
		{
			// Linear scan with ordinal string equality, so IDs differing only in case do not
			// match.
			foreach (UserGroup _group in userGroups)
			{
				if (_group.Id == id) return true;
			}
			return false;
		}

		// ユーザーグループを検索する
		internal UserGroup FindUserGroup(string id)
		{
			foreach (UserGroup _group in userGroups)
			{
				if (_group.Id == id) return _group;
			}
			return null;
		}

		// ユーザーグループを取得し、なければ追加する
		internal UserGroup GetOrAddUserGroup(string id)
		{
			// Unlike CreateDefaultUserGroups, a group added here is appended without setting
			// IsEnabled, so it keeps whatever the UserGroup constructor gives it.
			foreach (UserGroup _group in userGroups)
			{
				if (_group.Id == id) return _group;
			}
			UserGroup _newGroup = new UserGroup(id);
			userGroups.Add(_newGroup);
			return _newGroup;
		}

		// パラメータの取得
		public string GetParameter(string id)
		{
			return GetParameter(id, null);
		}

		// パラメータの取得(ローカルパラメータ優先)
		public string GetParameter(string key, string defaultValue)
		{
			AppParameter _parameter;
			// The && short-circuits, so appParameters is searched only when the local table lacks
			// the key. With local X=1 and app X=2 the result is 1; with only app X=2 it is 2; with
			// neither it is defaultValue.
			if (!localParameters.TryGetValue(key, out _parameter) && !appParameters.TryGetValue(key, out _parameter))
			{
				return defaultValue;
			}
			return _parameter.Value;
		}

		// パラメータの設定
		public void SetParameter(string key, string value)
		{
			// At User startup, or whenever the project is not designable, values go to the local
			// table; only a designable project outside User startup writes application parameters.
			if (MainForm.StartupKind == ContextKind.User || !Designable)
			{
				SetLocalParameter(key, value);
				return;
			}
			SetAppParameter(key, value);
		}

		// パラメータが存在する場合は真
		public bool ContainsParameter(string key)
		{
			// True when either table has the key, the same two tables GetParameter reads.
			if (!appParameters.ContainsKey(key) && !localParameters.ContainsKey(key))
			{
				return false;
			}
			return true;
		}

		[Obsolete("GetAppParameter")]
		public string GetSystemParameter(string key)
		{
			// Reads only the application table, without the local override that GetParameter
			// applies.
			return GetAppParameter(key, null);
		}

		[Obsolete("GetAppParameter")]
		public string GetSystemParameter(string key, string defaultValue)
		{
			AppParameter _parameter;
			if (appParameters.TryGetValue(key, out _parameter))
			{
				return _parameter.Value;
			}
			return defaultValue;
		}

		// アプリケーションパラメータの取得
		public string GetAppParameter(string key)
		{
			return GetAppParameter(key, null);
		}

		// アプリケーションパラメータの取得
		public string GetAppParameter(string key, string defaultValue)
		{
			// Looks only in appParameters, so a local value for the same key is ignored here.
			AppParameter _parameter;
			if (appParameters.TryGetValue(key, out _parameter))
			{
				return _parameter.Value;
			}
			return defaultValue;
		}

		[Obsolete("SetAppParameter")]
		public void SetSystemParameter(string id, string value)
		{
			SetAppParameter(id, value);
		}

		// アプリケーションパラメータの設定(nullの場合は削除)
		public void SetAppParameter(string key, string value)
		{
			// A null value deletes the entry, while an empty string is stored as a value, so the
			// two mean different things. New entries come from CreateAppParameter, which gives a
			// DatasetParameter for two reserved keys; an existing entry keeps its object and only
			// its Value changes. A null key makes the dictionary throw ArgumentNullException.
			AppParameter _parameter;
			appParameters.TryGetValue(key, out _parameter);
			if (value == null)
			{
				if (_parameter != null) appParameters.Remove(_parameter.Key);
				return;
			}
			if (_parameter == null)
			{
				_parameter = CreateAppParameter(key);
				appParameters.Add(_parameter.Key, _parameter);
			}
			_parameter.Value = value;
		}

		// ローカルパラメータの取得
		public string GetLocalParameter(string key, string defaultValue)
		{
			// Ignores appParameters, unlike GetParameter.
			AppParameter _parameter;
			if (localParameters.TryGetValue(key, out _parameter))
			{
				return _parameter.Value;
			}
			return defaultValue;
		}

		// ローカルパラメータの設定(nullの場合は削除)
		public void SetLocalParameter(string key, string value)
		{
			// Same rules as SetAppParameter, including the null-means-delete rule and the
			// DatasetParameter keys, but on the local table.
			AppParameter _parameter;
			localParameters.TryGetValue(key, out _parameter);
			if (value == null)
			{
				if (_parameter != null) localParameters.Remove(_parameter.Key);
				return;
			}
			if (_parameter == null)
			{
				_parameter = CreateAppParameter(key);
				localParameters.Add(_parameter.Key, _parameter);
			}
			_parameter.Value = value;
		}

		// パス関連のパラメータを読み込む
		internal void LoadPathParameters()
		{
			// Copies four path parameters into static DataManager members that the folder getters
			// read: TEXTPATH feeds GetDefaultFolder, PICTPATH GetTextFolder, DATAPATH
			// GetDataFolder and EXCELPATH GetExcelFolder. It goes through GetParameter, so local
			// values win, and missing keys store null. It has to run again after those parameters
			// change for the getters to follow.
			DataManager.ReservedTextOne = GetParameter("TEXTPATH");
			DataManager.ReservedTextThree = GetParameter("DATAPATH");
			DataManager.ReservedTextTwo = GetParameter("PICTPATH");
			DataManager.ReservedTextFour = GetParameter("EXCELPATH");
		}

		// ローカルファイルのパスを作成する
		internal string BuildLocalFilePath(string suffix)
		{
			// Places the file beside the app file: an app at C:\work\Sales.ctp with suffix grid
			// gives C:\work\Sales-grid.ctplocal.
			string _prefix = Path.GetFileNameWithoutExtension(appFullPath) + "-";
			return Path.Combine(Path.GetDirectoryName(appFullPath), _prefix + suffix + ".ctplocal");
		}

		// 番号からテンプレートを検索する
		internal AppTemplate FindTemplate(int no)
		{
			// Returns the first template with that number, or null.
			for (int _i = 0; _i < appTemplates.Count; _i++)
			{
				AppTemplate _template = appTemplates[_i];
				if (_template.No == no) return _template;
			}
			return null;
		}

		// アプリケーションコードからテンプレートを検索する
		internal AppTemplate FindTemplate(string code)
		{
			// Null or empty codes never match, even a template whose AppCode is empty.
			if (string.IsNullOrEmpty(code)) return null;
			for (int _i = 0; _i < appTemplates.Count; _i++)
			{
				AppTemplate _template = appTemplates[_i];
				if (_template.AppCode == code) return _template;
			}
			return null;
		}

		// テンプレートを追加する
		internal AppTemplate AddTemplate()
		{
			// The new number is one more than the highest existing number, not the count: with
			// templates 1 and 4 the next is 5, and an empty list starts at 1, so numbers freed by
			// removed templates are not reused.
			int _maxNo = 0;
			foreach (AppTemplate _template in appTemplates)
			{
				if (_maxNo < _template.No) _maxNo = _template.No;
			}
			AppTemplate _newTemplate = new AppTemplate(_maxNo + 1, this);
			appTemplates.Add(_newTemplate);
			return _newTemplate;
		}

		// 依存する定義も含めて取り込む
		internal void MergeImport(Project source, CopyOptions options)
		{
			// Does nothing unless dependent definitions were requested; it walks
			// options.contextMap, so contexts must have been copied before this runs.
			if (!options.importDepends) return;
			ProjectItemAdder _adder = new ProjectItemAdder(this, source, options);
			// Commands are taken from a snapshot of the source list, and each selected one is
			// handed to ProjectItemAdder.PropagateCommand with a null second argument.
			foreach (UserCommand _command in source.userCommands.ToArray())
			{
				if (options.IsCopyTarget(_command))
				{
					_adder.PropagateCommand(_command, null);
				}
			}
			// Each copied context gets the copy of its source sheet. A copy already in frameMap is
			// reused; with overwrite an existing sheet named prefix+ID is taken; otherwise a new,
			// uniquely named sheet is added and recorded in frameMap.
			foreach (KeyValuePair<Context, Context> _pair in options.contextMap)
			{
				Context _source = _pair.Key;
				Context _copy = _pair.Value;
				Frame _frame = _source.Frame;
				if (_frame != null)
				{
					Frame _newFrame;
					if (!options.frameMap.TryGetValue(_frame, out _newFrame))
					{
						if (options.overwrite)
						{
							_newFrame = GetFrame(options.prefix + _frame.Id);
						}
						if (_newFrame == null)
						{
							_newFrame = AddFrameUnique(options.prefix + _frame.Id);
							options.frameMap.Add(_frame, _newFrame);
						}
					}
					_copy.Frame = _newFrame;
				}
			}
			// Layouts are copied for each pair in frameMap only after the loop above has finished
			// adding mappings.
			foreach (KeyValuePair<Frame, Frame> _pair in options.frameMap)
			{
				_pair.Value.CopyLayout(_pair.Key.Layout);
			}
		}

		// 取り込み元プロジェクトに対応するテンプレートを検索する
		internal AppTemplate FindTemplate(Project project)
		{
			// Only a different project that was itself loaded as a template source gives a match,
			// found by its app code.
			if (project == this) return null;
			if (project.templateSource == null) return null;
			return FindTemplate(project.AppCode);
		}

		// シートクラスを取得する
		public Frame GetFrame(string id)
		{
			// Exact ordinal match on Id, first one wins, and invalid frames are included, unlike
			// FindFrameByTitle.
			if (id == null) return null;
			foreach (Frame _frame in frames)
			{
				if (_frame.Id == id) return _frame;
			}
			return null;
		}

		// 重複しないIDでシートクラスを追加する
		public Frame AddFrameUnique(string id)
		{
			// An empty ID becomes Sheet before MakeUniqueSheetId; the title starts equal to the
			// final ID, and the frame is appended to the list.
			if (string.IsNullOrEmpty(id)) id = "Sheet";
			Frame _frame = new Frame(this);
			string _id = MakeUniqueSheetId(id);
			_frame.Id = _id;
			_frame.Title = _id;
			frames.Add(_frame);
			return _frame;
		}

		// シートクラスを削除する
		public void RemoveFrame(Frame target)
		{
			RemoveFrame(target, new VisibilityFilter());
		}

		// シートクラスを削除する
		internal void RemoveFrame(Frame target, VisibilityFilter setting)
		{
			// Removes the sheet, then clears it from contexts that show it, from commands, from
			// other sheets' relations and from the selection, and finally removes the contexts the
			// filter names. The public overload passes an empty VisibilityFilter.
			frames.Remove(target);
			foreach (Context _context in contextList)
			{
				if (_context.Frame == target) _context.Frame = null;
			}
			for (int _i = 0; _i < userCommands.Count; _i++)
			{
				UserCommand _command = userCommands[_i];
				// Preset buttons are left alone. A command the filter matches is dropped whole;
				// any other command loses just the FrameActions that target this sheet, with _j--
				// keeping the loop on the element that slides into the freed slot, and is dropped
				// if no actions remain.
				if (_command.PlaceType == UserCommand.CommandButtonPlaceType.Preset) continue;
				bool _remove = false;
				if (setting.MatchesCommand(_command))
				{
					_remove = true;
				}
				else
				{
					List<UserAction> _actions = _command.ActionList;
					for (int _j = 0; _j < _actions.Count; _j++)
					{
						UserAction _action = _actions[_j];
						if (_action is FrameAction && ((FrameAction)_action).TargetFrame == target)
						{
							_actions.RemoveAt(_j--);
						}
					}
					if (_actions.Count == 0) _remove = true;
				}
				// _i-- plays the same role for the command list after RemoveAt.
				if (_remove) userCommands.RemoveAt(_i--);
			}
			foreach (Frame _frame in frames)
			{
				// ToArray takes a copy so Relations can be changed while it is iterated.
				foreach (Frame.Relation _relation in _frame.Relations.ToArray())
				{
					if (_relation.Target == target) _frame.Relations.Remove(_relation);
				}
			}
			// If the removed sheet was selected, the first remaining valid sheet becomes selected,
			// or null when none is valid.
			if (target == selectedFrame)
			{
				selectedFrame = null;
				foreach (Frame _frame in frames)
				{
					if (_frame.IsValid())
					{
						selectedFrame = _frame;
						break;
					}
				}
			}
			// The filter's contexts are copied into a new list and removed through RemoveContexts
			// with removeAloneEntity true and the same filter.
			if (setting.contexts.Count > 0)
			{
				List<Context> _targets = new List<Context>(setting.contexts);
				RemoveContexts(_targets, true, setting);
			}
			MarkDirty();
		}

		// シートクラスを取り込む
		internal Frame ImportFrame(Frame source, CopyOptions options)
		{
			// Overwrite reuses a sheet named prefix+source ID; otherwise a unique new sheet is
			// made, and only such new sheets are recorded in frameMap.
			Frame _copy = null;
			if (options.overwrite)
			{
				_copy = GetFrame(options.prefix + source.Id);
			}
			if (_copy == null)
			{
				_copy = AddFrameUnique(options.prefix + source.Id);
				options.frameMap.Add(source, _copy);
			}
			// When the source project is registered here as a template, the copy keeps that
			// template link and the source's origin ID.
			AppTemplate _template = FindTemplate(source.Project);
			if (_template != null)
			{
				_copy.Template = _template;
				_copy.OriginId = source.OriginId;
			}
			// Each context on the source sheet is imported or reused from the maps, moved onto the
			// copy, and given the source's column count and control size when both have stored
			// layouts.
			foreach (Context _context in source.ContextList)
			{
				Context _newContext = ImportContext(_context, options);
				_newContext.Frame = _copy;
				ContextLayout _layout = _newContext.StoreState;
				ContextLayout _sourceLayout = _context.StoreState;
				if (_layout != null && _sourceLayout != null)
				{
					_layout.ColumnCount = _sourceLayout.ColumnCount;
					_layout.ControlSize = _sourceLayout.ControlSize;
				}
			}
			// User code references are updated only after all contexts of the sheet are mapped,
			// and the layout is copied after that.
			options.UpdateUserCodeReferences();
			_copy.CopyLayout(source.Layout);
			// A sheet in a group makes sure a category with that group name exists in scripts.
			if (source.Group != null)
			{
				GetOrAddScript(source.GroupName);
			}
			return _copy;
		}

		// コマンドを取り込む
		internal UserCommand ImportCommand(UserCommand source, CopyOptions options)
		{
			// A command already copied during this import is returned at once, which also stops
			// repeated or recursive copying.
			UserCommand _copy;
			if (options.commandMap.TryGetValue(source, out _copy)) return _copy;
			if (options.overwrite)
			{
				_copy = FindCommand(options.prefix + source.Id);
			}
			if (_copy == null)
			{
				_copy = CreateUniqueCommand(options.prefix + source.Id);
				options.commandMap.Add(source, _copy);
			}
			// Each context or sheet reference points at the imported copy when one exists; when
			// the source command belongs to this same project the source's reference is kept;
			// otherwise the copy's reference is left as it was.
			if (source.BelongsContext != null)
			{
				Context _context;
				if (options.TryGetCopiedContext(source.BelongsContext, out _context))
				{
					_copy.BelongsContext = _context;
				}
				else if (source.Project == this)
				{
					_copy.BelongsContext = source.BelongsContext;
				}
			}
			// A target context takes precedence: the target sheet is only examined when the source
			// has no target context.
			if (source.TargetContext != null)
			{
				Context _context;
				if (options.TryGetCopiedContext(source.TargetContext, out _context))
				{
					_copy.TargetContext = _context;
				}
				else if (source.Project == this)
				{
					_copy.TargetContext = source.TargetContext;
				}
			}
			else if (source.TargetSheet != null)
			{
				Frame _frame;
				if (options.frameMap.TryGetValue(source.TargetSheet, out _frame))
				{
					_copy.TargetSheet = _frame;
				}
				else if (source.TargetSheet.Project == this)
				{
					_copy.TargetSheet = source.TargetSheet;
				}
			}
			// The remaining properties are copied last, after the references were set.
			_copy.CopyProperties(source);
			return _copy;
		}

		// エンティティクラスを更新する
		internal void RefreshEntities()
		{
			// SpecEntity instances refresh and rebuild their attributes while all others reset
			// them; every entity then updates its indexes.
			foreach (Entity _entity in entities)
			{
				if (_entity is SpecEntity)
				{
					((SpecEntity)_entity).Refresh();
					_entity.RebuildAttributes();
				}
				else
				{
					_entity.ResetAttributes();
				}
				_entity.UpdateIndexes();
			}
		}

		// 無効なシートクラスを除く
		internal void RemoveHiddenFrames()
		{
			// Builds a new list of valid frames and replaces the field, so a list obtained earlier
			// from FrameList is no longer the project's list.
			List<Frame> _list = new List<Frame>(frames.Count);
			foreach (Frame _frame in frames)
			{
				if (_frame.IsValid()) _list.Add(_frame);
			}
			frames = _list;
		}

		// ナビゲーションを検索する
		internal Navigation FindNavigation(string id)
		{
			if (string.IsNullOrEmpty(id)) return null;
			foreach (Navigation _navigation in navigations)
			{
				if (_navigation.Id == id) return _navigation;
			}
			return null;
		}

		// タイトルからシートクラスを検索する
		internal Frame FindFrameByTitle(string title)
		{
			// Only valid frames are considered; the match is exact and case-sensitive, and the
			// first match in list order is returned.
			if (title == null) return null;
			foreach (Frame _frame in frames)
			{
				if (_frame.IsValid() && title == _frame.Title) return _frame;
			}
			return null;
		}

		// 重複しないシートIDを作成する
		internal string MakeUniqueSheetId(string id)
		{
			// The trimmed input is tried first. When StringUtils.SplitTrailingNumber gives no
			// base, the base becomes シート plus the trimmed ID and that is the first candidate.
			// While a sheet with the candidate ID exists, base plus the current number is tried
			// and the number grows by one. If the split of Sheet2 gives base Sheet and number 2,
			// and Sheet2 and Sheet3 exist, the candidates are Sheet2, Sheet2, Sheet3, Sheet4, and
			// Sheet4 is returned.
			string _id = id.Trim();
			int _number;
			string _base = StringUtils.SplitTrailingNumber(id, out _number);
			if (_base == null)
			{
				_base = "シート" + _id;
				_id = _base;
			}
			while (GetFrame(_id) != null)
			{
				_id = _base + _number.ToString();
				_number++;
			}
			return _id;
		}

		// 重複しないナビゲーションIDを作成する
		internal string MakeUniqueNavigationId(string id)
		{
			// Same scheme as MakeUniqueSheetId, checked against navigation IDs, with ナビ as the
			// prefix when the split gives no base.
			string _id = id.Trim();
			int _number;
			string _base = StringUtils.SplitTrailingNumber(id, out _number);
			if (_base == null)
			{
				_base = "ナビ" + _id;
				_id = _base;
			}
			while (FindNavigation(_id) != null)
			{
				_id = _base + _number.ToString();
				_number++;
			}
			return _id;
		}

		// メニューに表示するシートクラスを順番に取得する
		internal List<Frame> GetRankedFrames()
		{
			// Only valid, active and permitted frames are listed, ordered by SortOrder. A frame
			// whose SortOrder is already taken goes after the current highest key: orders 1, 3, 3
			// get keys 1, 3, 4, and a later frame with order 4 then gets key 5, so ties are broken
			// by list order.
			SortedList<int, Frame> _sorted = new SortedList<int, Frame>();
			foreach (Frame _frame in frames)
			{
				if (_frame.IsValid() && _frame.IsActive && _frame.IsPermitted())
				{
					if (_sorted.ContainsKey(_frame.SortOrder))
					{
						int _max = 0;
						foreach (int _key in _sorted.Keys)
						{
							if (_max <= _key) _max = _key;
						}
						_max++;
						_sorted.Add(_max, _frame);
					}
					else
					{
						_sorted.Add(_frame.SortOrder, _frame);
					}
				}
			}
			return new List<Frame>(_sorted.Values);
		}

		// シート選択用の項目を取得する
		internal CategoryComboBoxItem[] GetFrameComboItems()
		{
			return GetFrameComboItems(false);
		}

		// シート選択用の項目を取得する
		internal CategoryComboBoxItem[] GetFrameComboItems(bool withSpecialItems)
		{
			// Valid frames are sorted by ID with SortedList.Add, which throws ArgumentException if
			// two valid frames share an ID.
			SortedList<string, Frame> _sorted = new SortedList<string, Frame>();
			foreach (Frame _frame in frames)
			{
				if (_frame.IsValid()) _sorted.Add(_frame.Id, _frame);
			}
			List<CategoryComboBoxItem> _items = new List<CategoryComboBoxItem>(_sorted.Count);
			// The two special entries come first, with a null category and no Tag, which is how
			// callers can tell them from sheets.
			if (withSpecialItems)
			{
				_items.Add(new CategoryComboBoxItem(null, "(戻る)"));
				_items.Add(new CategoryComboBoxItem(null, "(初期シート)"));
			}
			foreach (KeyValuePair<string, Frame> _pair in _sorted)
			{
				// Each sheet item is grouped under the sheet's group name and carries the Frame in
				// Tag.
				CategoryComboBoxItem _item = new CategoryComboBoxItem(_pair.Value.GroupName, _pair.Key);
				_item.Tag = _pair.Value;
				_items.Add(_item);
			}
			return _items.ToArray();
		}

		// 存在しないシートクラスへの参照を整理する
		internal void CleanupFrames()
		{
			// First, panel contexts whose sheet is no longer in the list are detached; this test
			// runs before invalid sheets are dropped below.
			foreach (Context _context in contextList)
			{
				if (_context.ContextType == Context.UseType.Panel && _context.Frame != null && !frames.Contains(_context.Frame))
				{
					_context.Frame = null;
				}
			}
			// Then the list is rebuilt with only valid sheets, replacing the field.
			List<Frame> _list = new List<Frame>();
			foreach (Frame _frame in frames)
			{
				if (_frame.IsValid()) _list.Add(_frame);
			}
			frames = _list;
			// Finally each remaining sheet keeps only relations whose target is null or still in
			// the list.
			foreach (Frame _frame in frames)
			{
				List<Frame.Relation> _relations = new List<Frame.Relation>();
				foreach (Frame.Relation _relation in _frame.Relations)
				{
					if (_relation.Target == null || frames.Contains(_relation.Target))
					{
						_relations.Add(_relation);
					}
				}
				_frame.Relations = _relations;
			}
			dirty = true;
		}

		// 分類を取得し、なければ追加する
		internal Category GetOrAddScript(string name)
		{
			// FindScript never finds a null or empty name, so each call with one adds another
			// Category.
			Category _category = FindScript(name);
			if (_category == null)
			{
				_category = new Category(name);
				scripts.Add(_category);
			}
			return _category;
		}

		// 分類を検索する
		internal Category FindScript(string name)
		{
			if (string.IsNullOrEmpty(name)) return null;
			foreach (Category _category in scripts)
			{
				if (_category.Name == name) return _category;
			}
			return null;
		}

		// 分類を削除する
		internal void RemoveScript(string name)
		{
			// Removes only the first category with that name; unknown names are ignored.
			Category _category = FindScript(name);
			if (_category != null) scripts.Remove(_category);
		}

		// コンテキストクラスを取得する
		public Context GetContext(string id)
		{
			// Null or empty IDs return null; otherwise the first context with that exact ID.
			if (string.IsNullOrEmpty(id)) return null;
			for (int _count = contextList.Count, _i = 0; _i < _count; _i++)
			{
				Context _context = contextList[_i];
				if (_context.Id == id) return _context;
			}
			return null;
		}

		// "コンテキスト名\n項目名"の形式から項目を取得する
		public Context.Property GetProperty(string value)
		{
			// Expects a context ID and a property ID separated by one newline. Text without a
			// newline makes _parts[1] throw IndexOutOfRangeException, and an unknown context ID
			// makes the call on null throw NullReferenceException.
			string[] _parts = value.Split(new char[] { '\n' });
			return GetContext(_parts[0]).GetProperty(_parts[1]);
		}

		// 他の業務アプリをテンプレートとして追加する
		internal AppTemplate AddTemplateFromProject(Project project)
		{
			// The project itself and any project sharing this project's app code are refused, the
			// latter with a warning. A project whose app code already has a template returns that
			// template unchanged, so one app code is never added twice.
			if (project == this) return null;
			if (project.AppCode == appCode)
			{
				Startup.ShowWarning((LocalizedMessage)"同じ業務アプリをテンプレートとして追加できません。");
				return null;
			}
			AppTemplate _template = FindTemplate(project.AppCode);
			if (_template == null)
			{
				_template = AddTemplate();
				_template.ImportProject = project;
				_template.Location = project.AppFullPath;
			}
			return _template;
		}

		// コンテキストクラスを追加する
		internal void AddContext(Context context)
		{
			// Appends an existing context object without any ID check and then builds its class.
			contextList.Add(context);
			context.MakeContextClass();
		}

		// コンテキストクラスを追加する
		public Context AddContext(string id)
		{
			// Shorthand for a panel context.
			return AddContext(id, Context.UseType.Panel);
		}

		// コンテキストクラスを追加する
		public Context AddContext(string id, Context.UseType type)
		{
			// A new entity is created for the context through AddEntityUnique, so the entity ID
			// can carry a number the context ID lacks.
			return AddContext(id, type, AddEntityUnique(id));
		}

		// コンテキストクラスを追加する
		public Context AddContext(string id, Context.UseType type, Entity entity)
		{
			// The ID is used as given, without a uniqueness check, and also becomes the title;
			// callers that need a unique ID pass it through MakeUniqueContextId first, as
			// ImportContext and AddTimeSeriesContext do. Only the entity class is built here.
			Context _context = new Context(this, type);
			_context.Id = id;
			_context.Title = id;
			_context.EntityClass = entity;
			contextList.Add(_context);
			entity.MakeEntityClass();
			return _context;
		}

		// コンテキストクラスを取り込む
		internal Context ImportContext(Context source, CopyOptions options)
		{
			Context _copy;
			// A context already copied in this import is reused; this is what keeps the recursive
			// imports of extension content and axis contexts from copying the same context twice.
			if (options.TryGetCopiedContext(source, out _copy)) return _copy;
			// The entity and every enumeration used by the properties are imported before the
			// context, so they are in the maps when Copy runs.
			Entity _entity = ImportEntity(source.EntityClass, options);
			foreach (Context.Property _property in source.PropertyList)
			{
				if (_property.Enumeration != null)
				{
					ImportEnumeration(_property.Enumeration, options);
				}
			}
			string _prefix = options.prefix;
			if (options.overwrite)
			{
				_copy = GetContext(_prefix + source.Id);
			}
			if (_copy == null)
			{
				// A new copy gets a unique prefixed ID and is recorded in contextMap before Copy
				// and the recursive extension imports run, so those can find it.
				_copy = AddContext(MakeUniqueContextId(_prefix + source.Id), source.ContextType, _entity);
				options.contextMap.Add(source, _copy);
			}
			_copy.Copy(source, options);
			// For an extended context, the content and axis contexts are imported or found in the
			// maps before SetExtendClass links them, and the context class is rebuilt last.
			if (source.IsExtended)
			{
				Context _content = ImportContext(source.ExtendInfo.ContentContext, options);
				Context _axis = ImportContext(source.ExtendInfo.AxisContext, options);
				_copy.SetExtendClass(_content, _axis);
			}
			_copy.MakeContextClass();
			return _copy;
		}

		// コンテキストクラスを削除する
		public void RemoveContext(Context target)
		{
			// Keeps the context's entity even if no context uses it afterwards.
			RemoveContext(target, false);
		}

		// コンテキストクラスを削除する
		public void RemoveContext(Context target, bool removeAloneEntity)
		{
			// Wraps the single context in a list and passes a new VisibilityFilter to
			// RemoveContexts, which also prunes relations, entities and sheets afterwards.
			VisibilityFilter _filter = new VisibilityFilter();
			List<Context> _targets = new List<Context>();
			_targets.Add(target);
			RemoveContexts(_targets, removeAloneEntity, _filter);
		}

		// コンテキストクラスと関連する定義を削除する
		private void RemoveContextCore(Context target, VisibilityFilter filter)
		{
			// The entity is read before the context is unlinked; an extension is released, then
			// the context leaves both contextList and its entity.
			Entity _entity = target.EntityClass;
			if (target.IsExtended)
			{
				target.ReleaseExtension(true);
			}
			contextList.Remove(target);
			_entity.RemoveContext(target);
			// Enumerations are removed only when the filter is active. The context has already
			// left contextList, so its own properties no longer count as uses in CanRemove for the
			// enumeration. An enumeration whose EnumContext goes too has that context added to the
			// filter first and removed by a recursive call.
			if (filter.isActive)
			{
				List<Enumeration> _enumerations = new List<Enumeration>();
				foreach (Context.Property _property in target.PropertyList)
				{
					if (_property.Enumeration != null) _enumerations.Add(_property.Enumeration);
				}
				foreach (Enumeration _enumeration in _enumerations)
				{
					if (CanRemove(_enumeration, false, filter))
					{
						enumerations.Remove(_enumeration);
						if (_enumeration.EnumContext != null)
						{
							filter.AddContext(_enumeration.EnumContext);
							RemoveContextCore(_enumeration.EnumContext, filter);
						}
					}
				}
			}
			// Commands aimed at this context are removed from both the context and the project
			// list; _i-- compensates for RemoveAt.
			for (int _i = 0; _i < userCommands.Count; _i++)
			{
				if (userCommands[_i].TargetContext == target)
				{
					target.RemoveUserCommand(userCommands[_i]);
					userCommands.RemoveAt(_i);
					_i--;
				}
			}
			// The sheet, any cached add-in view and the value enumeration are released next;
			// relations touching the context go last, together with the command actions that call
			// them.
			Frame _frame = target.Frame;
			if (_frame != null)
			{
				_frame.Remove(target);
			}
			AddinView _view = target.GetCachedSource();
			if (_view != null)
			{
				_view.Dispose();
			}
			Enumeration _valueEnumeration = target.ValueEnumeration;
			if (_valueEnumeration != null)
			{
				enumerations.Remove(_valueEnumeration);
			}
			RemoveRelationsOf(target);
		}

		// 一度だけ呼び出されるコマンドを連鎖的に集める
		internal void CollectCommandChain(List<UserCommand> result, List<UserCommand> visited, UserCommand command)
		{
			// Adds to result each command reached through call actions that has no trigger, no
			// template and exactly one caller in the project, and follows it depth-first. A call
			// from a command to itself is ignored, visited stops revisits, and the starting
			// command is never put in result. A null visited on the first call is replaced by a
			// new list.
			if (visited == null)
			{
				visited = new List<UserCommand>();
			}
			else if (visited.Contains(command))
			{
				return;
			}
			visited.Add(command);
			foreach (UserAction _action in command.ActionList)
			{
				CommandAction _call = _action as CommandAction;
				if (_call != null && _call.TargetCommand != command)
				{
					UserCommand _target = _call.TargetCommand;
					if (!visited.Contains(_target) && _target.Trigger == UserCommand.TriggerType.None && _target.Template == null && CountCommandReferences(_target) == 1 && !result.Contains(_target))
					{
						result.Add(_target);
						CollectCommandChain(result, visited, _target);
					}
				}
			}
		}

		// コマンドが呼び出されている数を数える
		internal int CountCommandReferences(UserCommand command)
		{
			// Counts call actions, not calling commands: if A calls B twice and C calls B once,
			// the result for B is 3, and a command calling itself counts too.
			int _count = 0;
			foreach (UserCommand _command in userCommands)
			{
				foreach (UserAction _action in _command.ActionList)
				{
					CommandAction _call = _action as CommandAction;
					if (_call != null && _call.TargetCommand == command) _count++;
				}
			}
			return _count;
		}

		// 複数のコンテキストクラスを削除する
		private void RemoveContexts(List<Context> targets, bool removeAloneEntity, VisibilityFilter filter)
		{
			// Each target goes through RemoveContextCore before any entity is considered.
			foreach (Context _context in targets)
			{
				RemoveContextCore(_context, filter);
			}
			// With removeAloneEntity, the entity of every context now in the filter is marked for
			// removal if no context uses it any more; this includes contexts the filter gained
			// during the cascade.
			if (removeAloneEntity)
			{
				foreach (Context _context in filter.contexts)
				{
					Entity _entity = _context.EntityClass;
					if (_entity.Contexts.Count == 0)
					{
						filter.AddEntity(_entity);
					}
				}
			}
			// Entities in the filter are removed where allowed, then extension relations are
			// resynchronised and sheets and their relations pruned, so the cleanup sees the final
			// state.
			RemoveUnusedEntities(filter);
			RefreshContexts();
			CleanupFrames();
		}

		// 削除可能なエンティティクラスを削除する
		private void RemoveUnusedEntities(VisibilityFilter filter)
		{
			// RemoveEntity calls back into RemoveContexts with its own filter; its check that the
			// entity is still listed ends the recursion when that path reaches this entity again.
			foreach (Entity _entity in filter.entities)
			{
				if (CanRemove(_entity, false, filter))
				{
					RemoveEntity(_entity);
				}
			}
		}

		// 時系列コンテキストを追加する
		internal Context AddTimeSeriesContext(string id, bool withPeriod)
		{
			// An empty ID defaults to 時系列 and is then made unique. The context is intermediary,
			// its entity restarts auto numbers and has no primary key, and the period properties
			// are set up before PeriodInfo.TimeProperty is read for the pending insert; the sheet
			// is ensured before the context class is built.
			if (string.IsNullOrEmpty(id)) id = "時系列";
			id = MakeUniqueContextId(id);
			Context _context = AddContext(id, Context.UseType.Intermediary);
			_context.EntityClass.IsClearAutoNumber = true;
			_context.EntityClass.SetPrimaryKey(null);
			_context.SetupPeriodProperties(withPeriod);
			PropertyBinding _binding = new PropertyBinding(_context.PeriodInfo.TimeProperty);
			_context.AddPendingInsert(_binding);
			_context.EnsureFrame();
			_context.MakeContextClass();
			return _context;
		}

		// 中間コンテキストを追加する
		internal Context AddIntermediateContext(string id)
		{
			// Same intermediary setup without period properties: default view mode, no primary key
			// and a sheet; unlike AddTimeSeriesContext it does not call MakeContextClass itself.
			string _id = MakeUniqueContextId(id);
			Context _context = AddContext(_id, Context.UseType.Intermediary);
			_context.StoreState.ViewMode = ContextLayout.ViewMode2.Default;
			_context.EntityClass.SetPrimaryKey(null);
			_context.EnsureFrame();
			return _context;
		}

		// コンテキストクラスを作り直す
		internal void RebuildContexts()
		{
			// Every entity's Contexts list is emptied before any context's MakeContextClass runs.
			foreach (Entity _entity in entities)
			{
				_entity.Contexts.Clear();
			}
			foreach (Context _context in contextList)
			{
				try
				{
					_context.MakeContextClass();
				}
				catch (Exception _ex)
				{
					// A failure is rethrown as a plain Exception whose message has the context ID
					// appended; only the message text is carried over, and the loop stops at the
					// first failure.
					throw new Exception(_ex.Message + "(コンテキスト名=" + _context.Id + ")");
				}
			}
			dirty = true;
		}

		// アプリケーションパラメータを作成する
		internal AppParameter CreateAppParameter(string key)
		{
			// Two reserved keys get the DatasetParameter subclass, which also receives this
			// project; every other key gets a plain AppParameter.
			if (key == "awkvs_dataset" || key == "awkvs_syncautonumertable")
			{
				return new DatasetParameter(this, key);
			}
			return new AppParameter(key);
		}

		// コンテキストリレーションを検索する
		internal Context.Relation FindContextRelation(string id)
		{
			if (string.IsNullOrEmpty(id)) return null;
			foreach (Context.Relation _relation in contextRelations)
			{
				if (_relation.Id == id) return _relation;
			}
			return null;
		}

		// コンテキストリレーションを検索する
		internal Context.Relation FindContextRelation(Context home, Context away, Context.Relation.RelationTypes type)
		{
			// All three of home, away and type must match, so a relation from B to A is not found
			// when asking for A to B.
			foreach (Context.Relation _relation in contextRelations)
			{
				if (_relation.HomeContext == home && _relation.AwayContext == away && _relation.RelationType == type)
				{
					return _relation;
				}
			}
			return null;
		}

		// 指定の種類のコンテキストリレーションのIDを取得する
		internal string[] GetRelationIds(Context.Relation.RelationTypes type)
		{
			// Relations with a null or empty ID are left out, and the IDs keep contextRelations
			// order.
			List<string> _list = new List<string>();
			foreach (Context.Relation _relation in contextRelations)
			{
				if (!string.IsNullOrEmpty(_relation.Id) && _relation.RelationType == type)
				{
					_list.Add(_relation.Id);
				}
			}
			return _list.ToArray();
		}

		// コンテキストリレーションを追加する
		public Context.Relation AddContextRelation(Context home, Context away, string id, Context.Relation.RelationTypes type)
		{
			// The unique name is made by the home context's project; the relation is then
			// registered here and on its contexts.
			string _id = home.Project.MakeUniqueRelationName2(id);
			Context.Relation _relation = Context.Relation.Create(home, away, _id, type);
			AddContextRelation(_relation);
			return _relation;
		}

		// コンテキストリレーションを追加する
		internal void AddContextRelation(Context.Relation relation)
		{
			// Registers the relation on the home context and, when different and non-null, on the
			// away context, so a relation from a context to itself is registered once.
			contextRelations.Add(relation);
			relation.HomeContext.RegisterRelation(relation);
			Context _away = relation.AwayContext;
			if (relation.HomeContext != _away && _away != null)
			{
				_away.RegisterRelation(relation);
			}
		}

		// コンテキストリレーションを削除する
		internal void RemoveContextRelation(Context.Relation relation, bool removeCommand)
		{
			// When asked, the button command that calls the relation is removed first if CanRemove
			// allows it with no filter; the relation then leaves the list and is unregistered from
			// its contexts the same way it was registered.
			if (removeCommand)
			{
				UserCommand _command = FindRelationCommand(relation);
				if (_command != null && CanRemove(_command, false, null))
				{
					RemoveCommand(_command);
				}
			}
			contextRelations.Remove(relation);
			relation.HomeContext.UnregisterRelation(relation);
			Context _away = relation.AwayContext;
			if (relation.HomeContext != _away && _away != null)
			{
				_away.UnregisterRelation(relation);
			}
		}

		// コンテキストリレーションと、それを呼び出すアクションを削除する
		internal void RemoveRelationAndCommandActions(Context.Relation relation)
		{
			// After the relation goes, every action calling it is stripped from every command. A
			// command left empty by this is removed, with _i-- making up for the shift, while
			// commands that were already empty stay.
			RemoveContextRelation(relation, true);
			for (int _i = 0; _i < userCommands.Count; _i++)
			{
				bool _removed = false;
				UserCommand _command = userCommands[_i];
				for (int _j = 0; _j < _command.ActionList.Count; _j++)
				{
					UserAction _action = _command.ActionList[_j];
					if (_action is RelationUserAction && ((RelationUserAction)_action).Relation == relation)
					{
						_command.ActionList.RemoveAt(_j);
						_removed = true;
						_j--;
					}
				}
				if (_removed && _command.ActionList.Count == 0)
				{
					RemoveCommand(_command);
					_i--;
				}
			}
		}

		// コンテキストクラスに関係するリレーションを削除する
		private void RemoveRelationsOf(Context context)
		{
			// A snapshot is iterated because RemoveRelationAndCommandActions changes
			// contextRelations.
			if (context == null) return;
			foreach (Context.Relation _relation in contextRelations.ToArray())
			{
				if (_relation.HomeContext == context || _relation.AwayContext == context)
				{
					RemoveRelationAndCommandActions(_relation);
				}
			}
		}

		// コンテキストリレーションを連携順に並べ替える
		internal void SortRelations()
		{
			// Walks depth-first from the home of the first relation. When a popped context pushes
			// no new away contexts, all its outgoing relations are appended; relations never
			// appended during the walk follow in their previous order.
			if (contextRelations.Count == 0) return;
			Context.Relation[] _relations = contextRelations.ToArray();
			contextRelations.Clear();
			Stack<Context> _stack = new Stack<Context>();
			List<Context> _visited = new List<Context>();
			// Example with relations A→B, A→C, B→C in that order: A pushes B and C; C is popped
			// and has no outgoing relations; B's only target C is already visited, so B→C is
			// appended; the final loop adds A→B and A→C, giving B→C, A→B, A→C.
			_stack.Push(_relations[0].HomeContext);
			while (_stack.Count > 0)
			{
				Context _context = _stack.Pop();
				int _pushed = 0;
				for (int _i = 0; _i < _relations.Length; _i++)
				{
					Context.Relation _relation = _relations[_i];
					// Relations already moved are nulled in the array, so each one is appended
					// exactly once.
					if (_relation != null && _relation.AwayContext != null && _relation.HomeContext == _context && !_visited.Contains(_relation.AwayContext))
					{
						_stack.Push(_relation.AwayContext);
						_visited.Add(_relation.AwayContext);
						_pushed++;
					}
				}
				if (_pushed == 0)
				{
					for (int _i = 0; _i < _relations.Length; _i++)
					{
						Context.Relation _relation = _relations[_i];
						if (_relation != null && _relation.HomeContext == _context)
						{
							contextRelations.Add(_relation);
							_relations[_i] = null;
						}
					}
				}
			}
			for (int _i = 0; _i < _relations.Length; _i++)
			{
				if (_relations[_i] != null)
				{
					contextRelations.Add(_relations[_i]);
					_relations[_i] = null;
				}
			}
		}

		// 2つのコンテキストクラスがつながっている場合に真
		internal bool AreConnected(Context first, Context second)
		{
			// Contexts sharing an entity count as connected; otherwise only a direct relation in
			// either direction does, not a chain through a third context.
			if (first.EntityClass == second.EntityClass) return true;
			foreach (Context.Relation _relation in contextRelations)
			{
				if (_relation.HomeContext == first && _relation.AwayContext == second) return true;
				if (_relation.HomeContext == second && _relation.AwayContext == first) return true;
			}
			return false;
		}

		// コンテキストクラスを更新する
		internal void RefreshContexts()
		{
			// Each context resynchronises its extension relations before dangling entity relations
			// are pruned.
			foreach (Context _context in contextList)
			{
				_context.SyncExtendRelations();
			}
			CleanupEntityRelations();
			dirty = true;
		}

		// エンティティクラスの要素をクリアする
		internal void ClearEntityElements()
		{
			foreach (Entity _entity in entities)
			{
				_entity.ClearElements();
			}
		}

		// エンティティクラスを作り直す
		internal void ResetEntities()
		{
			// Each entity is cleared and rebuilt in turn; a failure is rethrown with the entity ID
			// appended, stopping the loop, and entity relations are cleaned only after all
			// entities succeed.
			foreach (Entity _entity in entities)
			{
				try
				{
					_entity.ClearElements();
					_entity.MakeEntityClass();
				}
				catch (Exception _ex)
				{
					throw new Exception(_ex.Message + "(" + _entity.Id + ")");
				}
			}
			CleanupEntityRelations();
			dirty = true;
		}

		// エンティティクラスを取得する
		public Entity GetEntity(string id)
		{
			for (int _count = entities.Count, _i = 0; _i < _count; _i++)
			{
				Entity _entity = entities[_i];
				if (_entity.Id == id) return _entity;
			}
			return null;
		}

		// エンティティクラスを追加する
		public Entity AddEntity(string id)
		{
			// No uniqueness check; AddEntityUnique is the checked variant.
			Entity _entity = new Entity(this);
			_entity.Id = id;
			entities.Add(_entity);
			return _entity;
		}

		// エンティティクラスを取り込む
		internal Entity ImportEntity(Entity source, CopyOptions options)
		{
			Entity _copy;
			// A mapped entity is reused; otherwise overwrite may reuse one named prefix+ID, and
			// failing that a uniquely named entity is added. The pair is recorded only after Copy
			// has run.
			if (options.entityMap.TryGetValue(source, out _copy)) return _copy;
			string _id = options.prefix + source.Id;
			if (options.overwrite)
			{
				_copy = GetEntity(_id);
			}
			if (_copy == null)
			{
				_copy = AddEntityUnique(_id);
			}
			_copy.Copy(source, options);
			options.entityMap.Add(source, _copy);
			return _copy;
		}

		// 重複しないIDでエンティティクラスを追加する
		public Entity AddEntityUnique(string id)
		{
			string _id = MakeUniqueEntityId(id);
			return AddEntity(_id);
		}

		// エンティティクラスを削除する
		public bool RemoveEntity(Entity target)
		{
			// Returns false for null or for an entity not in this project; that test also ends the
			// recursion when RemoveContexts, through RemoveUnusedEntities, reaches this entity
			// again.
			if (target == null) return false;
			if (!entities.Contains(target)) return false;
			entities.Remove(target);
			// Relations with the entity on either side are dropped by building a new list.
			List<Entity.Relation> _relations = new List<Entity.Relation>();
			foreach (Entity.Relation _relation in entityRelations)
			{
				if (_relation.HomeEntity != target && _relation.AwayEntity != target)
				{
					_relations.Add(_relation);
				}
			}
			entityRelations = _relations;
			// Every context built on the entity is then removed with a filter that already
			// contains the entity.
			List<Context> _targets = new List<Context>();
			foreach (Context _context in contextList)
			{
				if (_context.EntityClass == target) _targets.Add(_context);
			}
			VisibilityFilter _filter = new VisibilityFilter();
			_filter.AddEntity(target);
			RemoveContexts(_targets, false, _filter);
			return true;
		}

		// 無効なエンティティリレーションを整理する
		private void CleanupEntityRelations()
		{
			// A relation survives only when both entities are still in the project and each still
			// owns the attribute the relation points at.
			List<Entity.Relation> _relations = new List<Entity.Relation>();
			foreach (Entity.Relation _relation in entityRelations)
			{
				Entity _home = _relation.HomeEntity;
				Entity _away = _relation.AwayEntity;
				if (_home != null && _away != null && entities.Contains(_home) && entities.Contains(_away)
					&& _home.AttributeList.Contains(_relation.HomeAttribute) && _away.AttributeList.Contains(_relation.AwayAttribute))
				{
					_relations.Add(_relation);
				}
			}
			entityRelations = _relations;
			// Any attribute whose relation did not survive, or whose linked away attribute is
			// gone, loses both Relation and LinkAttribute.
			foreach (Entity _entity in entities)
			{
				foreach (Entity.Attribute _attribute in _entity.AttributeList)
				{
					Entity.Relation _relation = _attribute.Relation;
					if (entityRelations.Contains(_relation))
					{
						if (!_relation.AwayEntity.AttributeList.Contains(_relation.AwayAttribute))
						{
							_attribute.Relation = null;
							_attribute.LinkAttribute = null;
						}
					}
					else
					{
						_attribute.Relation = null;
						_attribute.LinkAttribute = null;
					}
				}
			}
			dirty = true;
		}

		// エンティティリレーションを検索する
		internal Entity.Relation FindEntityRelation(string id)
		{
			if (string.IsNullOrEmpty(id)) return null;
			foreach (Entity.Relation _relation in entityRelations)
			{
				if (_relation.Id == id) return _relation;
			}
			return null;
		}

		// エンティティリレーションを取得し、なければ追加する
		public Entity.Relation EnsureEntityRelation(Entity.Attribute homeKey, Entity.Attribute awayKey)
		{
			// Looks for the exact home and away attribute pair; swapping the pair looks for a
			// different relation.
			Entity.Relation _relation = FindEntityRelation(homeKey, awayKey);
			if (_relation == null)
			{
				_relation = AddEntityRelation(homeKey, awayKey);
			}
			return _relation;
		}

		// エンティティリレーションを検索する
		internal Entity.Relation FindEntityRelation(Entity.Attribute homeKey, Entity.Attribute awayKey)
		{
			foreach (Entity.Relation _relation in entityRelations)
			{
				if (_relation.HomeAttribute == homeKey && _relation.AwayAttribute == awayKey) return _relation;
			}
			return null;
		}

		// エンティティリレーションを追加する
		internal Entity.Relation AddEntityRelation(Entity.Attribute homeKey, Entity.Attribute awayKey)
		{
			// The name is away attribute ID @ away entity ID (home entity ID): a CustomerId
			// attribute of Customer referenced from Order gives CustomerId@Customer(Order), then
			// made unique. The relation is attached to the away attribute.
			Entity.Relation _relation = AddEntityRelation(awayKey.Id + "@" + awayKey.EntityClass.Id + "(" + homeKey.EntityClass.Id + ")");
			_relation.HomeAttribute = homeKey;
			_relation.AwayAttribute = awayKey;
			awayKey.AttachRelation(_relation);
			return _relation;
		}

		// エンティティリレーションを追加する
		internal Entity.Relation AddEntityRelation(string id)
		{
			// Creates a relation with only a unique name and appends it; the caller sets its
			// attributes.
			Entity.Relation _relation = new Entity.Relation(MakeUniqueRelationName(id));
			entityRelations.Add(_relation);
			return _relation;
		}

		// エンティティリレーションを追加する
		internal void AddEntityRelation(Entity.Relation relation)
		{
			// A relation already in the list is ignored, so AttachRelation does not run for it a
			// second time.
			if (entityRelations.Contains(relation)) return;
			entityRelations.Add(relation);
			relation.AwayAttribute.AttachRelation(relation);
		}

		// 重複しないエンティティリレーション名を作成する
		internal string MakeUniqueRelationName(string id)
		{
			// Empty input becomes 連結 before the split; otherwise the same numbering as
			// MakeUniqueSheetId, checked against entity relation IDs.
			if (string.IsNullOrEmpty(id)) id = "連結";
			string _id = id.Trim();
			int _number;
			string _base = StringUtils.SplitTrailingNumber(id, out _number);
			if (_base == null)
			{
				_base = "連結" + _id;
				_id = _base;
			}
			while (FindEntityRelation(_id) != null)
			{
				_id = _base + _number.ToString();
				_number++;
			}
			return _id;
		}

		// コマンドを作成する
		internal UserCommand CreateUserCommand(string id)
		{
			// Appends a command with the ID as given; CreateUniqueCommand and GetOrAddCommand
			// avoid duplicate IDs.
			UserCommand _command = new UserCommand(this, id);
			userCommands.Add(_command);
			return _command;
		}

		// 重複しないIDでコマンドを作成する
		internal UserCommand CreateUniqueCommand(string id)
		{
			return CreateUserCommand(MakeUniqueCommandId(id));
		}

		// コマンドを登録する
		internal void RegisterCommand(UserCommand command)
		{
			// Adds the command only if it is not already listed, then assigns TargetContext its
			// current value, which runs that setter again with the same context.
			if (!userCommands.Contains(command))
			{
				userCommands.Add(command);
			}
			Context _target = command.TargetContext;
			command.TargetContext = _target;
		}

		// コマンドを削除する
		internal void RemoveCommand(UserCommand command)
		{
			// Removes the command from the project and from its target context's list; call
			// actions in other commands that name it are left as they are.
			userCommands.Remove(command);
			Context _target = command.TargetContext;
			if (_target != null)
			{
				_target.RemoveUserCommand(command);
			}
		}

		// コマンドを検索する
		internal UserCommand FindCommand(string id)
		{
			if (string.IsNullOrEmpty(id)) return null;
			foreach (UserCommand _command in userCommands)
			{
				if (_command.Id == id) return _command;
			}
			return null;
		}

		// 指定のタイミングのコマンドがある場合に真
		internal bool HasTrigger(UserCommand.TriggerType trigger)
		{
			foreach (UserCommand _command in userCommands)
			{
				if (_command.Trigger == trigger) return true;
			}
			return false;
		}

		// コマンドを取得し、なければ作成する
		internal UserCommand GetOrAddCommand(string id)
		{
			UserCommand _command = FindCommand(id);
			if (_command == null)
			{
				_command = CreateUserCommand(id);
			}
			return _command;
		}

		// コマンド選択用の項目を取得する
		internal CategoryComboBoxItem[] GetCommandComboItems()
		{
			// System commands are left out. The category is [タイミングなし] or [テスト] for those triggers,
			// the sheet ID for sheet buttons, sheet> context or just one of them for panel
			// buttons, and empty for other placements.
			SortedList<string, CategoryComboBoxItem> _sorted = new SortedList<string, CategoryComboBoxItem>(userCommands.Count);
			foreach (UserCommand _command in userCommands)
			{
				if (_command.IsSystemCommand) continue;
				string _category = "";
				UserCommand.TriggerType _trigger = _command.Trigger;
				if (_trigger == UserCommand.TriggerType.None)
				{
					_category = "[タイミングなし]";
				}
				else if (_trigger == UserCommand.TriggerType.Test)
				{
					_category = "[テスト]";
				}
				else
				{
					switch (_command.PlaceType)
					{
						case UserCommand.CommandButtonPlaceType.Sheet:
							if (_command.TargetSheet != null) _category = _command.TargetSheet.Id;
							break;
						case UserCommand.CommandButtonPlaceType.Panel:
							if (_command.TargetContext != null)
							{
								if (_command.TargetSheet != null)
								{
									_category = _command.TargetSheet.Id + "> " + _command.TargetContext.Id;
								}
								else
								{
									_category = _command.TargetContext.Id;
								}
							}
							else if (_command.TargetSheet != null)
							{
								_category = _command.TargetSheet.Id;
							}
							break;
					}
				}
				CategoryComboBoxItem _item = new CategoryComboBoxItem(_category, _command.Id);
				_item.Tag = _command;
				// The sort key is category>ID, e.g. Main> Order>Save for a panel command Save on
				// sheet Main targeting context Order; SortedList.Add throws if two commands
				// produce the same key.
				_sorted.Add(_category + ">" + _command.Id, _item);
			}
			CategoryComboBoxItem[] _items = new CategoryComboBoxItem[_sorted.Count];
			int _index = 0;
			foreach (KeyValuePair<string, CategoryComboBoxItem> _pair in _sorted)
			{
				_items[_index++] = _pair.Value;
			}
			return _items;
		}

		// コンテキストクラスの指定のタイミングのコマンドを検索する
		internal UserCommand FindTriggerCommand(Context context, UserCommand.TriggerType trigger)
		{
			// Searches only the context's own commands and returns the first with that trigger.
			foreach (UserCommand _command in context.UserCommands)
			{
				if (_command.Trigger == trigger) return _command;
			}
			return null;
		}

		// パネルのボタンを整える
		internal void ResetContextFlags()
		{
			// On panel contexts only, preset buttons are ensured before the buttons are
			// synchronised with the commands.
			foreach (Context _context in contextList)
			{
				if (_context.ContextType == Context.UseType.Panel)
				{
					_context.StoreState.EnsurePresetButtons();
					_context.StoreState.SyncCommandButtons();
				}
			}
			dirty = true;
		}

		// アクションの対象の選択肢を取得する
		internal object[] GetModifierOptions(UserAction.ModifierSelections selection)
		{
			// The element type depends on the selection: context, navigation and relation IDs and
			// add-in names come back as strings, sheets and commands as CategoryComboBoxItem.
			// Context and panel IDs are sorted, combine, navigation and relation IDs keep list
			// order, and connections are in ID order; unknown selections give an empty array.
			List<object> _list;
			switch (selection)
			{
				case UserAction.ModifierSelections.Context:
					_list = new List<object>();
					foreach (Context _context in contextList)
					{
						_list.Add(_context.Id);
					}
					_list.Sort();
					return _list.ToArray();
				case UserAction.ModifierSelections.Panel:
					_list = new List<object>();
					foreach (Context _context in contextList)
					{
						if (_context.ContextType == Context.UseType.Panel) _list.Add(_context.Id);
					}
					_list.Sort();
					return _list.ToArray();
				case UserAction.ModifierSelections.Combine:
					_list = new List<object>();
					foreach (Context _context in contextList)
					{
						if (_context.IsExtended) _list.Add(_context.Id);
					}
					return _list.ToArray();
				case UserAction.ModifierSelections.Navigation:
					_list = new List<object>(navigations.Count);
					foreach (Navigation _navigation in navigations)
					{
						_list.Add(_navigation.Id);
					}
					return _list.ToArray();
				case UserAction.ModifierSelections.Sheet:
					return GetFrameComboItems(false);
				case UserAction.ModifierSelections.ChangeSheet:
					return GetFrameComboItems(true);
				case UserAction.ModifierSelections.Command:
					return GetCommandComboItems();
				case UserAction.ModifierSelections.ReadConnection:
					return GetContextIds(GetReadConnections());
				case UserAction.ModifierSelections.WriteConnection:
					return GetContextIds(GetWriteConnections());
				case UserAction.ModifierSelections.CallTranscription:
					return GetRelationIds(Context.Relation.RelationTypes.Transcription);
				case UserAction.ModifierSelections.CallAssist:
					return GetRelationIds(Context.Relation.RelationTypes.Assist);
				case UserAction.ModifierSelections.CallSelection:
					return GetRelationIds(Context.Relation.RelationTypes.Selection);
				case UserAction.ModifierSelections.AddIn:
					return addInNames.ToArray();
				default:
					return new string[0];
			}
		}

		// コンテキストクラスのIDを取得する
		private string[] GetContextIds(Context[] contexts)
		{
			string[] _ids = new string[contexts.Length];
			for (int _i = 0; _i < contexts.Length; _i++)
			{
				_ids[_i] = contexts[_i].Id;
			}
			return _ids;
		}

		// シートに表示するボタンのコマンドを取得する
		internal List<UserCommand> GetButtonCommands(Frame frame)
		{
			// Collects button commands that IsOnSheet reports for the frame and sorts them with
			// UserCommand's own comparison.
			List<UserCommand> _list = new List<UserCommand>();
			foreach (UserCommand _command in userCommands)
			{
				if (_command.Trigger == UserCommand.TriggerType.Button && _command.IsOnSheet(frame))
				{
					_list.Add(_command);
				}
			}
			_list.Sort();
			return _list;
		}

		// コンテキストリレーションを呼び出すボタンのコマンドを検索する
		internal UserCommand FindRelationCommand(Context.Relation relation)
		{
			// Looks only at the first action of relation buttons and returns the first command
			// whose first action calls the relation.
			UserCommand _result = null;
			foreach (UserCommand _command in userCommands)
			{
				if (_command.IsRelationButton)
				{
					RelationUserAction _action = _command.ActionList[0] as RelationUserAction;
					if (_action != null && _action.Relation == relation)
					{
						_result = _command;
						break;
					}
				}
			}
			return _result;
		}

		// シートのボタンの並び順を振り直す
		internal void AssignButtonOrder()
		{
			// && binds tighter than ||, so the test is AllSheet, or Sheet with a target sheet.
			// Those buttons are sorted and numbered 0, 1, 2 and so on as one sequence across all
			// sheets; panel buttons keep their SortOrder.
			List<UserCommand> _list = new List<UserCommand>(userCommands.Count);
			foreach (UserCommand _command in userCommands)
			{
				if (_command.Trigger == UserCommand.TriggerType.Button)
				{
					if (_command.PlaceType == UserCommand.CommandButtonPlaceType.AllSheet
						|| _command.PlaceType == UserCommand.CommandButtonPlaceType.Sheet && _command.TargetSheet != null)
					{
						_list.Add(_command);
					}
				}
			}
			_list.Sort();
			for (int _i = 0; _i < _list.Count; _i++)
			{
				_list[_i].SortOrder = _i;
			}
		}

		// 読み込み可能な入出力コンテキストを取得する
		internal Context[] GetReadConnections()
		{
			// Connect contexts in ID order whose connection is available and permits reading.
			List<Context> _list = new List<Context>();
			foreach (Context _context in GetSortedContextList(Context.UseType.Connect))
			{
				Context.ConnectionClass _connection = _context.Connection;
				if (_connection.IsAvailable && _connection.IsPermissionRead) _list.Add(_context);
			}
			return _list.ToArray();
		}

		// 書き込み可能な入出力コンテキストを取得する
		internal Context[] GetWriteConnections()
		{
			// Connect contexts in ID order whose connection is available and permits writing.
			List<Context> _list = new List<Context>();
			foreach (Context _context in GetSortedContextList(Context.UseType.Connect))
			{
				Context.ConnectionClass _connection = _context.Connection;
				if (_connection.IsAvailable && _connection.IsPermissionWrite) _list.Add(_context);
			}
			return _list.ToArray();
		}

		// 既定のパスを取得する
		internal string GetDefaultPath()
		{
			// AppConstants.ExtraTextB is returned whenever customDirectory is empty or ExtraTextB
			// is non-empty; customDirectory is returned only when it is set and ExtraTextB is
			// empty.
			if (string.IsNullOrEmpty(customDirectory)) return AppConstants.ExtraTextB;
			if (!string.IsNullOrEmpty(AppConstants.ExtraTextB)) return AppConstants.ExtraTextB;
			return customDirectory;
		}

		// 未保存の書き込みを保存する(保存できなかったものがある場合は真)
		internal bool SaveWriteConnections()
		{
			// Visits every writable connection even after a failure. Stale items are removed
			// first; a connection with pending changes has its writing ticks cleared and counts as
			// failed unless it syncs data and WriteData succeeds. The result is true if any
			// connection failed, false if all were saved or had nothing pending.
			bool _failed = false;
			foreach (Context _context in GetWriteConnections())
			{
				Context.ConnectionClass _connection = _context.Connection;
				_connection.RemoveStaleItems();
				if (_connection.HasPendingChanges)
				{
					_connection.ClearWritingTicks();
					if (_connection.IsDataSync)
					{
						dataManager.GetService<NotificationService>().ShowProgress("", _context);
						if (dataManager.WriteData(_context)) continue;
					}
					_failed = true;
				}
			}
			return _failed;
		}

		// データソースを複製する
		internal DataSource CloneDataSource(DataSource source)
		{
			// Web sources and databases are copied; any other kind returns null. A web copy gets a
			// fresh unique ID while a database copy keeps the source ID, and both are appended to
			// dataSources before CopyFrom fills them.
			DataSource _copy;
			if (source is WebDataSource)
			{
				_copy = CreateWebDataSource(source.Id);
			}
			else if (source is DataBase)
			{
				_copy = CreateDataBase(source.Id, ((DataBase)source).EngineType);
			}
			else
			{
				return null;
			}
			_copy.CopyFrom(source);
			return _copy;
		}

		// データベースを作成する
		internal DataBase CreateDataBase(string id, DataBase.DbmsEngineType type)
		{
			// Creates the engine for the DBMS type and delegates to the engine overload.
			DataBaseEngine _engine = DataBaseEngine.CreateEngine(type);
			return CreateDataBase(id, _engine);
		}

		// データベースを作成する
		internal DataBase CreateDataBase(string id, DataBaseEngine engine)
		{
			// The ID is used as given, and the database is appended to dataSources.
			DataBase _dataBase = new DataBase(id);
			_dataBase.SetEngine(engine);
			dataSources.Add(_dataBase);
			return _dataBase;
		}

		// データベースを取得する
		internal DataBase GetDataBase(string id)
		{
			return GetDataSource<DataBase>(id);
		}

		// CloudDB接続を作成する
		public CloudDbDataSource CreateCloudDbSource(string dataSetId)
		{
			// The source ID is made unique from the data set ID, while Name keeps the data set ID
			// unchanged, which is what FindCloudDbSource matches on.
			CloudDbDataSource _source = new CloudDbDataSource(MakeUniqueDataSourceId(dataSetId));
			_source.Name = dataSetId;
			dataSources.Add(_source);
			return _source;
		}

		// Web接続を作成する
		public WebDataSource CreateWebDataSource(string id)
		{
			id = MakeUniqueDataSourceId(id);
			WebDataSource _source = new WebDataSource(id);
			dataSources.Add(_source);
			return _source;
		}

		// データソースを取得する
		public DataSource GetDataSource(string id)
		{
			// First source with the exact ID, whatever its type; GetDataSource<T> also requires
			// the type, so there a same-ID source of another type is skipped and default(T) is
			// returned.
			foreach (DataSource _source in dataSources)
			{
				if (_source.Id == id) return _source;
			}
			return null;
		}

		// 指定の型のデータソースを取得する
		public T GetDataSource<T>(string id) where T : DataSource
		{
			foreach (DataSource _source in dataSources)
			{
				if (_source is T && _source.Id == id) return (T)_source;
			}
			return default(T);
		}

		// 最初のデータベースを取得する
		internal DataBase GetFirstDataBase()
		{
			// First database in list order, or null.
			DataBase _result = null;
			foreach (DataSource _source in dataSources)
			{
				if (_source is DataBase)
				{
					_result = _source as DataBase;
					break;
				}
			}
			return _result;
		}

		// CloudDB接続を検索する
		internal CloudDbDataSource FindCloudDbSource(string name)
		{
			// Matches on Name, not Id.
			CloudDbDataSource _result = null;
			foreach (DataSource _source in dataSources)
			{
				CloudDbDataSource _cloud = _source as CloudDbDataSource;
				if (_cloud != null && _cloud.Name == name)
				{
					_result = _cloud;
					break;
				}
			}
			return _result;
		}

		// CloudDB接続を取得し、なければ作成する
		internal CloudDbDataSource GetOrAddCloudDbSource(string name)
		{
			// A missing source gets the ID awclouddb_ plus name, made unique, and Name set to
			// name, so a second call with the same name finds it.
			CloudDbDataSource _source = FindCloudDbSource(name);
			if (_source == null)
			{
				_source = new CloudDbDataSource(MakeUniqueDataSourceId("awclouddb_" + name));
				_source.Name = name;
				dataSources.Add(_source);
			}
			return _source;
		}

		// 接続設定を検証する
		internal void ValidateConnections()
		{
			// Only connect contexts with RDB input are checked: no database logs CTR-22E, a
			// database with an empty ID logs CTR-23E, and any other has its error reset. All
			// contexts then refresh their connection state.
			LoggingService _log = dataManager.GetService<LoggingService>();
			foreach (Context _context in contextList)
			{
				if (_context.ContextType == Context.UseType.Connect)
				{
					Context.ConnectionClass _connection = _context.Connection;
					if (_connection.PersistenceInputType == Context.ConnectionClass.InputType.RDB)
					{
						DataBase _dataBase = _connection.DataBaseSource;
						if (_dataBase == null)
						{
							_log.Error("CTR-22E", "コンテキスト({place})にODBC接続設定がありません。", _context);
						}
						else if (string.IsNullOrEmpty(_dataBase.Id))
						{
							_log.Error("CTR-23E", "コンテキスト({place})のDSN名が指定されていません。", _context);
						}
						else
						{
							_dataBase.ResetError();
						}
					}
				}
			}
			UpdateContextStates();
			dirty = true;
		}

		// コンテキストクラスの接続状態を更新する
		internal void UpdateContextStates()
		{
			foreach (Context _context in contextList)
			{
				_context.RefreshConnectionState();
			}
			dirty = true;
		}

		// 読み込みに使う接続を参照先から順に集める
		internal void CollectReadConnections(Entity entity, List<Context.ConnectionClass> result, List<Entity> visited)
		{
			// Gathers readable connections of the connect contexts on the entity, then, for each
			// relation leading from it, moves those of the referenced entity to the front, so
			// sources come before entities that refer to them. If Order refers to Customer,
			// Order's connection O and Customer's C give C, O.
			if (visited.Contains(entity)) return;
			foreach (Context _context in contextList)
			{
				if (_context.ContextType == Context.UseType.Connect && _context.EntityClass == entity)
				{
					Context.ConnectionClass _connection = _context.Connection;
					if (_connection.IsReadPermitted() && !result.Contains(_connection))
					{
						result.Add(_connection);
					}
				}
			}
			foreach (Entity.Relation _relation in entityRelations)
			{
				if (_relation.HomeEntity == entity)
				{
					// The entity is marked visited only once it has an outgoing relation, before
					// recursing, which stops cycles of relations.
					visited.Add(entity);
					List<Context.ConnectionClass> _sub = new List<Context.ConnectionClass>();
					CollectReadConnections(_relation.AwayEntity, _sub, visited);
					foreach (Context.ConnectionClass _connection in _sub)
					{
						result.Remove(_connection);
					}
					// Removing and then inserting at the front moves a connection already
					// collected instead of listing it twice.
					result.InsertRange(0, _sub);
				}
			}
		}

		// 区分定義を取得する
		public Enumeration GetEnumeration(string id)
		{
			if (string.IsNullOrEmpty(id)) return null;
			for (int _i = 0; _i < enumerations.Count; _i++)
			{
				Enumeration _enumeration = enumerations[_i];
				if (_enumeration.Id == id) return _enumeration;
			}
			return null;
		}

		// 区分定義を追加する
		public Enumeration AddEnumeration(string id)
		{
			// A null or empty ID throws ArgumentNullException; duplicate IDs are not checked.
			if (string.IsNullOrEmpty(id)) throw new ArgumentNullException("id");
			Enumeration _enumeration = new Enumeration(this);
			_enumeration.Id = id;
			enumerations.Add(_enumeration);
			return _enumeration;
		}

		// 区分定義を取り込む
		internal Enumeration ImportEnumeration(Enumeration source, CopyOptions options)
		{
			Enumeration _copy;
			// A copied enumeration is reused; with overwrite an existing one with the prefixed ID
			// is taken.
			if (options.enumerationMap.TryGetValue(source, out _copy)) return _copy;
			string _prefix = options.prefix;
			if (options.overwrite)
			{
				_copy = GetEnumeration(_prefix + source.Id);
			}
			if (_copy == null)
			{
				// An enumeration backed by a context is created only when that context was copied
				// or can be imported as a dependency; otherwise the result is null and nothing is
				// recorded.
				bool _mapped = false;
				if (source.EnumContext != null)
				{
					Context _context;
					_mapped = options.TryGetCopiedContext(source.EnumContext, out _context);
					if (!_mapped && options.importDepends)
					{
						ImportContext(source.EnumContext, options);
						_mapped = true;
					}
				}
				if (source.EnumContext == null || _mapped)
				{
					_copy = AddEnumeration(MakeUniqueEnumerationId(_prefix + source.Id));
				}
			}
			// CopyFrom runs on both new and overwritten copies, and the pair is recorded after it.
			if (_copy != null)
			{
				_copy.CopyFrom(source, options);
				options.enumerationMap.Add(source, _copy);
			}
			return _copy;
		}

		// 区分定義を削除する
		public void RemoveEnumeration(string id)
		{
			// Properties that use the enumeration lose the reference before it leaves the list;
			// only the first with the ID is removed, and unknown IDs do nothing.
			for (int _i = 0; _i < enumerations.Count; _i++)
			{
				Enumeration _enumeration = enumerations[_i];
				if (_enumeration.Id == id)
				{
					ClearEnumerationReferences(_enumeration);
					enumerations.RemoveAt(_i);
					return;
				}
			}
		}

		// 区分定義を使っている項目から参照を外す
		private void ClearEnumerationReferences(Enumeration enumeration)
		{
			foreach (Context _context in contextList)
			{
				foreach (Context.Property _property in _context.PropertyList)
				{
					if (_property.Enumeration == enumeration) _property.Enumeration = null;
				}
			}
		}

		// 区分定義の選択肢を取得する
		internal string[] GetEnumerationChoices(Context context)
		{
			// The list starts with an empty entry, continues with enumeration IDs sorted and
			// without duplicates, and ends with NewItemText; enumerations backed by the given
			// context are left out. Enumerations B, A, A plus one backed by the context give "",
			// A, B, (新規).
			SortedList<string, string> _sorted = new SortedList<string, string>();
			List<string> _list = new List<string>();
			foreach (Enumeration _enumeration in enumerations)
			{
				if (_enumeration.EnumContext == null || _enumeration.EnumContext != context)
				{
					if (!_sorted.ContainsKey(_enumeration.Id)) _sorted.Add(_enumeration.Id, null);
				}
			}
			_list.Add("");
			foreach (string _id in _sorted.Keys)
			{
				_list.Add(_id);
			}
			_list.Add(NewItemText);
			return _list.ToArray();
		}

		// 資源のパスをフルパスに変換する
		internal string ResolveResourcePath(string path, ContextLayout.ControlKind kind)
		{
			// Checks run in a fixed order and a path passing an earlier one is returned as is:
			// null, HTTP URLs, then, after one pair of surrounding quotes is removed, rooted
			// paths.
			if (path == null) return null;
			if (FileUtils.IsHttpUrl(path)) return path;
			if (path.StartsWith("\"") && path.EndsWith("\""))
			{
				path = path.Substring(1, path.Length - 2);
			}
			if (FileUtils.IsRootedPath(path)) return path;
			// An awkvs: path maps into the awdrive folder under the default cache folder, created
			// on demand; Substring(6) drops the six characters of the prefix, so awkvs:img/a.png
			// becomes <cache>\awdrive\img/a.png.
			if (path.StartsWith("awkvs:"))
			{
				string _drive = Path.Combine(Startup.GetDefaultCacheFolder(), "awdrive");
				if (!Directory.Exists(_drive))
				{
					Directory.CreateDirectory(_drive);
				}
				return Path.Combine(_drive, path.Substring(6));
			}
			if (AttachedResource.IsCtpPath(path)) return path;
			string _result;
			// A leading backslash means relative to the app file folder; anything else is joined
			// to the kind's base folder with one backslash: Picture with folder D:\res and
			// logo.png gives D:\res\logo.png.
			if (path.StartsWith("\\"))
			{
				_result = Path.Combine(GetProjectFolder(), path.Substring(1));
			}
			else
			{
				string _folder = GetBaseFolder(kind);
				if (!_folder.EndsWith("\\")) _folder += "\\";
				_result = _folder + path;
			}
			return _result;
		}

		// 種類ごとの基準フォルダを取得する
		internal string GetBaseFolder(ContextLayout.ControlKind kind)
		{
			// Picture uses the picture folder, File and Document the data folder, and every other
			// kind the default folder.
			switch (kind)
			{
				case ContextLayout.ControlKind.Picture:
					return GetTextFolder();
				case ContextLayout.ControlKind.File:
				case ContextLayout.ControlKind.Document:
					return GetDataFolder();
				default:
					return GetDefaultFolder();
			}
		}

		// 画像用のフォルダを取得する
		internal string GetTextFolder()
		{
			// A downloaded app always uses its own folder. Otherwise the first non-empty of
			// customDirectory, the PICTPATH value, AppConstants.ExtraTextD and the app folder is
			// used, so a custom directory overrides the parameter.
			string _folder;
			if (isSiteDownloadedApp)
			{
				_folder = GetProjectFolder();
			}
			else
			{
				_folder = customDirectory;
				if (string.IsNullOrEmpty(_folder)) _folder = DataManager.ReservedTextTwo;
				if (string.IsNullOrEmpty(_folder)) _folder = AppConstants.ExtraTextD;
				if (string.IsNullOrEmpty(_folder)) _folder = GetProjectFolder();
			}
			return _folder;
		}

		// データ用のフォルダを取得する
		internal string GetDataFolder()
		{
			// Same order as GetTextFolder, with the DATAPATH value and ExtraTextC.
			string _folder;
			if (isSiteDownloadedApp)
			{
				_folder = GetProjectFolder();
			}
			else
			{
				_folder = customDirectory;
				if (string.IsNullOrEmpty(_folder)) _folder = DataManager.ReservedTextThree;
				if (string.IsNullOrEmpty(_folder)) _folder = AppConstants.ExtraTextC;
				if (string.IsNullOrEmpty(_folder)) _folder = GetProjectFolder();
			}
			return _folder;
		}

		// 既定のフォルダを取得する
		internal string GetDefaultFolder()
		{
			// Unlike the picture and data folders, customDirectory is not consulted: the TEXTPATH
			// value comes first, then ExtraTextB, then the app folder.
			string _folder;
			if (isSiteDownloadedApp)
			{
				_folder = GetProjectFolder();
			}
			else
			{
				_folder = DataManager.ReservedTextOne;
				if (string.IsNullOrEmpty(_folder)) _folder = AppConstants.ExtraTextB;
				if (string.IsNullOrEmpty(_folder)) _folder = GetProjectFolder();
			}
			return _folder;
		}

		// Excel用のフォルダを取得する
		internal string GetExcelFolder()
		{
			// Not affected by IsSiteDownloadedApp. The EXCELPATH value wins; else an existing
			// excel folder beside the app file; else an excel subfolder of customDirectory when
			// that directory exists, without checking the subfolder; else ExtraTextE; else
			// Startup's excel data subfolder.
			string _folder = DataManager.ReservedTextFour;
			if (Model.IsNullOrEmpty(_folder))
			{
				_folder = null;
				if (!string.IsNullOrEmpty(appFullPath))
				{
					string _appExcel = Path.Combine(Path.GetDirectoryName(appFullPath), "excel");
					if (Directory.Exists(_appExcel)) _folder = _appExcel;
				}
				if (string.IsNullOrEmpty(_folder))
				{
					string _custom = CustomDirectory;
					if (!Model.IsNullOrEmpty(_custom) && Directory.Exists(_custom))
					{
						_folder = Path.Combine(_custom, "excel");
					}
				}
				if (string.IsNullOrEmpty(_folder)) _folder = AppConstants.ExtraTextE;
				if (string.IsNullOrEmpty(_folder)) _folder = Startup.GetDataSubfolder("excel");
			}
			return _folder;
		}

		// アプリケーションファイルのあるフォルダを取得する
		internal string GetProjectFolder()
		{
			// Falls back to Startup.DataFolder while no app file path is set.
			if (string.IsNullOrEmpty(appFullPath)) return Startup.DataFolder;
			return Path.GetDirectoryName(appFullPath);
		}

		// フルパスを基準フォルダからの相対パスに変換する
		internal string MakeRelativePath(string path, ContextLayout.ControlKind kind)
		{
			// Reverses the last two cases of ResolveResourcePath. Under the kind's base folder the
			// folder and one separator are cut; under the app folder only the folder is cut,
			// keeping the leading backslash read back as app-relative. With app folder C:\apps and
			// another base folder, C:\apps\img\a.png becomes \img\a.png. The prefix test ignores
			// case by current culture; other paths come back unchanged.
			if (AttachedResource.IsCtpPath(path)) return path;
			string _folder = GetBaseFolder(kind);
			if (path.StartsWith(_folder, StringComparison.CurrentCultureIgnoreCase))
			{
				path = path.Substring(_folder.Length + 1);
			}
			else
			{
				_folder = GetProjectFolder();
				if (path.StartsWith(_folder, StringComparison.CurrentCultureIgnoreCase))
				{
					path = path.Substring(_folder.Length);
				}
			}
			return path;
		}

		// 重複しないコンテキストIDを作成する
		internal string MakeUniqueContextId(string id)
		{
			// Same scheme as MakeUniqueSheetId, checked with GetContext, with コンテキスト as the prefix
			// when the split gives no base.
			string _id = id.Trim();
			int _number;
			string _base = StringUtils.SplitTrailingNumber(id, out _number);
			if (_base == null)
			{
				_base = "コンテキスト" + _id;
				_id = _base;
			}
			while (GetContext(_id) != null)
			{
				_id = _base + _number.ToString();
				_number++;
			}
			return _id;
		}

		// 重複しないコンテキストリレーション名を作成する
		internal string MakeUniqueRelationName2(string id)
		{
			// Same scheme, checked against context relation IDs with 連携 as the prefix; unlike
			// MakeUniqueRelationName, a null ID reaches Trim and throws.
			string _id = id.Trim();
			int _number;
			string _base = StringUtils.SplitTrailingNumber(id, out _number);
			if (_base == null)
			{
				_base = "連携" + _id;
				_id = _base;
			}
			while (FindContextRelation(_id) != null)
			{
				_id = _base + _number.ToString();
				_number++;
			}
			return _id;
		}

		// 重複しないコマンドIDを作成する
		internal string MakeUniqueCommandId(string id)
		{
			// Same scheme, checked with FindCommand, with コマンド as the prefix.
			string _id = id.Trim();
			int _number;
			string _base = StringUtils.SplitTrailingNumber(id, out _number);
			if (_base == null)
			{
				_base = "コマンド" + _id;
				_id = _base;
			}
			while (FindCommand(_id) != null)
			{
				_id = _base + _number.ToString();
				_number++;
			}
			return _id;
		}

		// 重複しない区分IDを作成する
		internal string MakeUniqueEnumerationId(string id)
		{
			// Same scheme, checked with GetEnumeration, with 区分 as the prefix.
			string _id = id.Trim();
			int _number;
			string _base = StringUtils.SplitTrailingNumber(id, out _number);
			if (_base == null)
			{
				_base = "区分" + _id;
				_id = _base;
			}
			while (GetEnumeration(_id) != null)
			{
				_id = _base + _number.ToString();
				_number++;
			}
			return _id;
		}

		// 重複しないエンティティIDを作成する
		internal string MakeUniqueEntityId(string id)
		{
			// Same scheme, checked with GetEntity, with エンティティ as the prefix.
			string _id = id.Trim();
			int _number;
			string _base = StringUtils.SplitTrailingNumber(id, out _number);
			if (_base == null)
			{
				_base = "エンティティ" + _id;
				_id = _base;
			}
			while (GetEntity(_id) != null)
			{
				_id = _base + _number.ToString();
				_number++;
			}
			return _id;
		}

		// 重複しないデータソースIDを作成する
		internal string MakeUniqueDataSourceId(string id)
		{
			// Same scheme with データソース as the prefix; GetDataSource compares IDs across all source
			// types.
			string _id = id.Trim();
			int _number;
			string _base = StringUtils.SplitTrailingNumber(id, out _number);
			if (_base == null)
			{
				_base = "データソース" + _id;
				_id = _base;
			}
			while (GetDataSource(_id) != null)
			{
				_id = _base + _number.ToString();
				_number++;
			}
			return _id;
		}

		// シートクラスを削除できる場合に真
		internal bool CanRemove(Frame frame, bool showMessage)
		{
			// Any navigation item pointing at the sheet blocks removal; each navigation is listed
			// once per such item under a ナビゲーション heading.
			string _navigations = "";
			foreach (Navigation _navigation in navigations)
			{
				foreach (Navigation.Item _item in _navigation.ItemList)
				{
					if (_item.Frame == frame)
					{
						if (_navigations.Length == 0) _navigations = "ナビゲーション";
						_navigations = _navigations + "\n・" + _navigation.Id;
					}
				}
			}
			if (_navigations.Length > 0)
			{
				if (showMessage)
				{
					Startup.ShowWarning(LocalizedMessage.CreateMessage("次の定義で切替え先に指定されているため、削除できません。\n{0}", new object[] { _navigations }), frame.Id + " シート");
				}
				return false;
			}
			// Then FrameActions targeting the sheet block removal, except in single-action buttons
			// and commands placed on this sheet, one numbered line per command naming its first
			// such action. showMessage only controls the warning, not the result.
			int _count = 0;
			string _actions = "";
			foreach (UserCommand _command in userCommands)
			{
				if (_command.Trigger == UserCommand.TriggerType.Button && _command.ActionList.Count == 1) continue;
				if (_command.PlaceType == UserCommand.CommandButtonPlaceType.Sheet && _command.TargetSheet == frame) continue;
				foreach (UserAction _action in _command.ActionList)
				{
					if (_action is FrameAction && ((FrameAction)_action).TargetFrame == frame)
					{
						_actions = string.Concat(new object[] { _actions, "\n", ++_count, ".「", _command.Id, "」コマンド ", _action.LineNo, "行目 ", _action.Info.DisplayName });
						break;
					}
				}
			}
			if (_actions.Length > 0)
			{
				if (showMessage)
				{
					Startup.ShowWarning(LocalizedMessage.CreateMessage("次のコマンド内のアクションで指定されているため、削除できません。\n{0}", new object[] { _actions }), frame.Id + " シート");
				}
				return false;
			}
			return true;
		}

		// コンテキストクラスを削除できる場合に真
		internal bool CanRemove(Context context, bool showMessage)
		{
			// The context alone forms the filter, so only references from outside it can block.
			VisibilityFilter _filter = new VisibilityFilter();
			_filter.AddContext(context);
			return CanRemove(context, showMessage, _filter);
		}

		// コンテキストクラスを削除できる場合に真
		internal bool CanRemove(Context context, bool showMessage, VisibilityFilter filter)
		{
			// An owner context or extending context that is not being removed along with this one
			// blocks removal first.
			Context _owner = context.OwnerContext;
			if (_owner != null && !filter.ContainsContext(_owner))
			{
				if (showMessage)
				{
					Startup.ShowWarning(LocalizedMessage.CreateMessage("「{0}」は「{1}」コンテキストで展開内容として利用されています。\n削除できません。", new object[] { context.Id, _owner.Id }), context.Id);
				}
				return false;
			}
			Context _extending = context.GetExtendingContext();
			if (_extending != null && !filter.ContainsContext(_extending))
			{
				if (showMessage)
				{
					Startup.ShowWarning(LocalizedMessage.CreateMessage("「{0}」は「{1}」コンテキストで展開軸として利用されています。\n削除できません。", new object[] { context.Id, _extending.Id }), context.Id);
				}
				return false;
			}
			string _relations = "";
			int _count = 0;
			// Relations block only when this context is their away side and the home side is not
			// being removed too; relations the context starts, and self relations, never block.
			foreach (Context.Relation _relation in contextRelations)
			{
				if (_relation.HomeContext != context && _relation.AwayContext != context) continue;
				if (_relation.HomeContext == context && filter.ContainsContext(_relation.AwayContext)) continue;
				if (filter.ContainsContext(_relation.HomeContext) && _relation.AwayContext == context) continue;
				if (_relation.AwayContext == context && _relation.HomeContext != context)
				{
					bool _blocked = false;
					Context.Relation.RelationTypes _type = _relation.RelationType;
					// A selection relation blocks while commands still call it; otherwise, with an
					// active filter and a removable home context it does not; otherwise it blocks
					// when either selection flag is set. Assist and transcription relations block
					// only while commands call them, and other types never block.
					if (_type == Context.Relation.RelationTypes.Selection)
					{
						Context.SelectRelation _select = _relation as Context.SelectRelation;
						if (!CanRemove(_relation, false, filter))
						{
							_blocked = true;
						}
						else if (filter.isActive && CanRemove(_relation.HomeContext, false, filter))
						{
							_blocked = false;
						}
						else
						{
							_blocked = _select.SelectForSelection || _select.HasSelection;
						}
					}
					else if (_type == Context.Relation.RelationTypes.Assist || _type == Context.Relation.RelationTypes.Transcription)
					{
						_blocked = !CanRemove(_relation, false, filter);
					}
					if (_blocked)
					{
						_relations = string.Concat(new object[] { _relations, "\n", ++_count, ".「", _relation.HomeContext.Id, "」コンテキスト ", Context.Relation.RelationTypeLabel(_relation.RelationType), "「", _relation.Id, "」" });
					}
				}
			}
			if (_count > 0)
			{
				if (showMessage)
				{
					Startup.ShowWarning(LocalizedMessage.CreateMessage("次の定義で連携先に指定されているため、削除できません。\n{0}", new object[] { _relations }), context.Id + " コンテキスト");
				}
				return false;
			}
			string _properties = "";
			// Properties of other contexts whose enumeration is backed by this context block
			// removal.
			foreach (Context _other in contextList)
			{
				if (_other == context) continue;
				foreach (Context.Property _property in _other.PropertyList)
				{
					if (_property.Enumeration != null && _property.Enumeration.EnumContext == context)
					{
						_properties = _properties + "\n「" + _other.Id + "」コンテキストの「" + _property.Id + "」";
					}
				}
			}
			if (_properties.Length > 0)
			{
				if (showMessage)
				{
					Startup.ShowWarning(LocalizedMessage.CreateMessage("次の項目で区分用コンテキストとして使用されているため、削除できません。\n{0}", new object[] { _properties }), context.Id + " コンテキスト");
				}
				return false;
			}
			string _actions = "";
			// Commands matched by the filter are skipped. A command with a trigger, or a
			// trigger-less one that could not be removed itself, blocks when one of its actions
			// targets this context, so removable trigger-less commands never block.
			foreach (UserCommand _command in userCommands)
			{
				if (filter.MatchesCommand(_command)) continue;
				if (_command.Trigger != UserCommand.TriggerType.None || !CanRemove(_command, false, filter))
				{
					foreach (UserAction _action in _command.ActionList)
					{
						if (_action is ContextUserAction && ((ContextUserAction)_action).TargetContext == context)
						{
							_actions = string.Concat(new object[] { _actions, "\n・「", _command.Id, "」コマンド ", _action.LineNo, "行目 ", _action.Info.DisplayName });
							break;
						}
					}
				}
			}
			if (_actions.Length > 0)
			{
				if (showMessage)
				{
					Startup.ShowWarning(LocalizedMessage.CreateMessage("次のコマンド内のアクションで指定されているため、削除できません。\n{0}", new object[] { _actions }), context.Id + " コンテキスト");
				}
				return false;
			}
			return true;
		}

		// エンティティクラスを削除できる場合に真
		internal bool CanRemove(Entity entity, bool showMessage)
		{
			// The entity and every context built on it form the filter, so each context is checked
			// as if all went together; the first blocking context stops the check, and the
			// entity's own check runs last.
			VisibilityFilter _filter = new VisibilityFilter();
			_filter.AddEntity(entity);
			foreach (Context _context in contextList)
			{
				if (_context.EntityClass == entity) _filter.AddContext(_context);
			}
			foreach (Context _context in _filter.contexts)
			{
				if (!CanRemove(_context, showMessage, _filter)) return false;
			}
			return CanRemove(entity, showMessage, _filter);
		}

		// エンティティクラスを削除できる場合に真
		internal bool CanRemove(Entity entity, bool showMessage, VisibilityFilter filter)
		{
			// Only relations from entities outside the filter that point at this entity block;
			// relations from this entity to others do not.
			string _relations = "";
			foreach (Entity.Relation _relation in entityRelations)
			{
				if (_relation.AwayEntity == entity && !filter.ContainsEntity(_relation.HomeEntity))
				{
					_relations = _relations + "\n・「" + _relation.HomeEntity.Id + "」エンティティの「" + _relation.Id + "」";
				}
			}
			if (_relations.Length > 0)
			{
				if (showMessage)
				{
					Startup.ShowWarning(LocalizedMessage.CreateMessage("「{0}」を参照している次のエンティティ連結があるため、削除できません。\n{1}", new object[] { entity.Id, _relations }), entity.Id + " エンティティ");
				}
				return false;
			}
			return true;
		}

		// 項目を削除できる場合に真
		internal bool CanRemove(Context.Property property, bool showMessage)
		{
			// Checks run in order and the first failure returns false: extension key, template
			// property of a template context, time property, a filter condition not set by the
			// user, then a pending grouping value.
			Context _context = property.Context;
			if (_context.IsKeyUsedByExtension(property))
			{
				if (showMessage)
				{
					Startup.ShowWarning(LocalizedMessage.CreateMessage("「{0}」項目は、展開パネルのキーであるため削除できません。", new object[] { property.Id }), _context.Id);
				}
				return false;
			}
			if (_context.Template != null && property.Template != null)
			{
				if (showMessage)
				{
					Startup.ShowWarning(LocalizedMessage.CreateMessage("「{0}」項目は、テンプレートの一部であるため削除できません。", new object[] { property.Id }), _context.Id);
				}
				return false;
			}
			if (property.IsTimeProperty)
			{
				if (showMessage)
				{
					Startup.ShowWarning(LocalizedMessage.CreateMessage("「{0}」項目は、時系列データの一部であるため削除できません。", new object[] { property.Id }), _context.Id);
				}
				return false;
			}
			foreach (FilterCondition _condition in _context.ConditionList)
			{
				if (_condition.Occation != FilterCondition.Occasion.ByUser && _condition.TargetProperty == property)
				{
					if (showMessage)
					{
						Startup.ShowWarning(LocalizedMessage.CreateMessage("「{0}」項目は、フィルタで固定されているため削除できません。", new object[] { property.Id }), _context.Id);
					}
					return false;
				}
			}
			foreach (PropertyBinding _binding in _context.PendingValueChanges)
			{
				if (_binding.Property == property)
				{
					if (showMessage)
					{
						Startup.ShowWarning(LocalizedMessage.CreateMessage("「{0}」項目は、グループ化で固定されているため削除できません。", new object[] { property.Id }), _context.Id);
					}
					return false;
				}
			}
			// Each relation of the context adds at most one line for keys and one for values, when
			// the property sits on this context's side of a correspondence; key uses are reported
			// before value uses.
			string _keys = "";
			string _values = "";
			foreach (Context.Relation _relation in _context.Relations)
			{
				foreach (Context.Relation.Correspondence _pair in _relation.KeyCorrespondences)
				{
					if (_relation.HomeContext == _context && _pair.Home == property || _relation.AwayContext == _context && _pair.Away == property)
					{
						_keys = _keys + "\n「" + _relation.HomeContext.Id + "」コンテキスト [" + Context.Relation.RelationTypeLabel(_relation.RelationType) + "]「" + _relation.Id + "」";
						break;
					}
				}
				foreach (Context.Relation.Correspondence _pair in _relation.ValueCorrespondences)
				{
					if (_relation.HomeContext == _context && _pair.Home == property || _relation.AwayContext == _context && _pair.Away == property)
					{
						_values = _values + "\n「" + _relation.HomeContext.Id + "」コンテキスト [" + Context.Relation.RelationTypeLabel(_relation.RelationType) + "]「" + _relation.Id + "」";
						break;
					}
				}
			}
			if (_keys.Length > 0)
			{
				if (showMessage)
				{
					Startup.ShowWarning(LocalizedMessage.CreateMessage("「{0}」項目は、次の定義で連携キーに指定されているため、削除できません。\n" + _keys, new object[] { property.Id }), _context.Id);
				}
				return false;
			}
			if (_values.Length > 0)
			{
				if (showMessage)
				{
					Startup.ShowWarning(LocalizedMessage.CreateMessage("「{0}」項目は、次の定義で連携内容に指定されているため、削除できません。\n" + _values, new object[] { property.Id }), _context.Id);
				}
				return false;
			}
			// Next any action referencing the property blocks removal, and last any formula found
			// by a PropertyCollector walk over the whole project.
			string _actions = "";
			foreach (UserCommand _command in userCommands)
			{
				foreach (UserAction _action in _command.ActionList)
				{
					if (_action is IPropertyReference && ((IPropertyReference)_action).ReferencedProperty == property)
					{
						_actions = string.Concat(new object[] { _actions, "\n・「", _command.Id, "」コマンド ", _action.LineNo, "行目 ", _action.Info.DisplayName });
						break;
					}
				}
			}
			if (_actions.Length > 0)
			{
				if (showMessage)
				{
					Startup.ShowWarning(LocalizedMessage.CreateMessage("「{0}」は、次のコマンド内のアクションで指定されているため、削除できません。\n{1}", new object[] { property.Id, _actions }));
				}
				return false;
			}
			PropertyCollector _collector = new PropertyCollector(property);
			_collector.Walk(this);
			if (_collector.Collected.Count > 0)
			{
				if (showMessage)
				{
					StringBuilder _ids = new StringBuilder();
					foreach (IContexerDeclaration _declaration in _collector.Collected)
					{
						_ids.AppendLine(_declaration.Id);
					}
					Startup.ShowWarning(LocalizedMessage.CreateMessage("「{0}」は、次の定義で計算式に使われているため、削除できません。\n{1}", new object[] { property.Id, _ids.ToString() }));
				}
				return false;
			}
			return true;
		}

		// コンテキストリレーションを削除できる場合に真
		internal bool CanRemove(Context.Relation relation, bool showMessage, VisibilityFilter filter)
		{
			// Single-action buttons that could themselves be removed, and commands the filter
			// matches, are not counted; filter may be null. Any other command with an action
			// calling the relation blocks, listed once per command.
			string _actions = "";
			foreach (UserCommand _command in userCommands)
			{
				if (_command.Trigger == UserCommand.TriggerType.Button && _command.ActionList.Count == 1 && CanRemove(_command, false, filter)) continue;
				if (filter != null && filter.MatchesCommand(_command)) continue;
				foreach (UserAction _action in _command.ActionList)
				{
					if (_action is RelationUserAction && ((RelationUserAction)_action).Relation == relation)
					{
						_actions = string.Concat(new object[] { _actions, "\n・「", _command.Id, "」コマンド ", _action.LineNo, "行目 ", _action.Info.DisplayName });
						break;
					}
				}
			}
			if (_actions.Length > 0)
			{
				if (showMessage)
				{
					Startup.ShowWarning(LocalizedMessage.CreateMessage("「{0}」は、次のコマンド内のアクションで呼び出されるため、削除できません。\n{1}", new object[] { relation.Id, _actions }));
				}
				return false;
			}
			return true;
		}

		// エンティティリレーションを削除できる場合に真
		internal bool CanRemove(Entity.Relation relation, bool showMessage)
		{
			// A relation used as the base or axis of any extension always blocks, with an optional
			// warning.
			foreach (Context _context in contextList)
			{
				Context.ExtendClass _extend = _context.ExtendInfo;
				if (_extend == null) continue;
				if (_extend.BaseRelation == relation || _extend.AxisRelation == relation)
				{
					if (showMessage)
					{
						Startup.ShowWarning(LocalizedMessage.CreateMessage("「{0}」の展開に利用されているため、削除できません。", new object[] { _context.Id }), relation.Id);
					}
					return false;
				}
			}
			// When home entity attributes use the relation, the user is asked whether to delete
			// them; with showMessage false the answer counts as no and the result is false. Only
			// when no attribute uses it is true returned without asking.
			string _attributes = "";
			foreach (Entity.Attribute _attribute in relation.HomeEntity.AttributeList)
			{
				if (_attribute.Relation == relation)
				{
					if (_attributes.Length == 0) _attributes = "属性";
					_attributes = _attributes + "\n・「" + _attribute.Id + "」";
				}
			}
			if (_attributes.Length > 0)
			{
				return showMessage && Startup.AskYesNo(LocalizedMessage.CreateMessage("この連結キーは、次のエンティティ属性で指定されています。これらの属性を削除しますか?"), _attributes, relation.Id, false, "削除");
			}
			return true;
		}

		// コマンドを削除できる場合に真
		internal bool CanRemove(UserCommand command, bool showMessage, VisibilityFilter filter)
		{
			// Template commands can never be removed. Otherwise callers block, skipping
			// single-action buttons, the command itself, preset buttons and commands the filter
			// matches; filter may be null.
			if (command.Template != null)
			{
				if (showMessage)
				{
					Startup.ShowWarning(LocalizedMessage.CreateMessage("「{0}」コマンドは、テンプレートの一部であるため削除できません。", new object[] { command.Id }));
				}
				return false;
			}
			string _callers = "";
			foreach (UserCommand _command in userCommands)
			{
				if (_command.Trigger == UserCommand.TriggerType.Button && _command.ActionList.Count == 1) continue;
				if (_command == command || _command.PlaceType == UserCommand.CommandButtonPlaceType.Preset) continue;
				if (filter != null && filter.MatchesCommand(_command)) continue;
				foreach (UserAction _action in _command.ActionList)
				{
					CommandAction _call = _action as CommandAction;
					if (_call != null && _call.TargetCommand == command)
					{
						if (_callers.Length == 0) _callers = "コマンド";
						_callers = string.Concat(new object[] { _callers, "\n・「", _command.Id, "」 ", _action.LineNo, "行目 ", _action.Info.DisplayName });
						break;
					}
				}
			}
			if (_callers.Length > 0)
			{
				if (showMessage)
				{
					Startup.ShowWarning(LocalizedMessage.CreateMessage("「{0}」コマンドは、次のコマンド内のアクションで呼び出されるため、削除できません。\n{1}", new object[] { command.Id, _callers }));
				}
				return false;
			}
			return true;
		}

		// データソースを削除できる場合に真
		internal bool CanRemove(DataSource source, bool showMessage)
		{
			// Blocked by any connect context whose connection uses this source, each listed once.
			string _contexts = "";
			foreach (Context _context in contextList)
			{
				if (_context.ContextType == Context.UseType.Connect && _context.Connection.DataSource == source)
				{
					_contexts = _contexts + "\n・「" + _context.Id + "」コンテキスト";
				}
			}
			if (_contexts.Length > 0)
			{
				if (showMessage)
				{
					Startup.ShowWarning(LocalizedMessage.CreateMessage("「{0}」を接続先とする次の入出力コンテキストがあるため、削除できません。\n{1}", new object[] { source.DisplayName, _contexts }), "接続先の削除");
				}
				return false;
			}
			return true;
		}

		// 区分定義を削除できる場合に真
		internal bool CanRemove(Enumeration enumeration, bool showMessage, VisibilityFilter filter)
		{
			// Any property of any current context that uses the enumeration blocks; then its
			// backing context, if any, must be removable under the same filter.
			foreach (Context _context in ContextClassList)
			{
				foreach (Context.Property _property in _context.PropertyList)
				{
					if (_property.Enumeration != null && _property.Enumeration == enumeration)
					{
						if (showMessage)
						{
							Startup.ShowWarning(LocalizedMessage.CreateMessage("「{0}」は、「{1}」の「{2}」で使用されています。\n削除できません。", new object[] { enumeration.Id, _context.Id, _property.Id }));
						}
						return false;
					}
				}
			}
			if (enumeration.EnumContext != null && !CanRemove(enumeration.EnumContext, showMessage, filter))
			{
				return false;
			}
			return true;
		}

		// コンテキストクラスの名前を変更する
		internal void RenameContext(Context context, string newId)
		{
			// Preset commands of the context refresh their IDs after the rename, the sheet title
			// follows the new ID for non-panel contexts, and aggregates are recalculated last; the
			// new ID is not checked for uniqueness.
			context.Id = newId;
			for (int _i = 0; _i < userCommands.Count; _i++)
			{
				UserCommand _command = userCommands[_i];
				if (_command.TargetContext == context && _command.PlaceType == UserCommand.CommandButtonPlaceType.Preset)
				{
					_command.UpdatePresetId();
				}
			}
			if (context.ContextType != Context.UseType.Panel && context.Frame != null)
			{
				context.Frame.Title = context.Id;
			}
			AggregateCalculator.RecalculateProject(context);
		}

		// ID順のコンテキストクラスの一覧を取得する
		public IList<Context> GetSortedContextList()
		{
			// Assigning through the indexer means two contexts with the same ID leave only the
			// later one; the result is the SortedList's value view in ID order.
			SortedList<string, Context> _sorted = new SortedList<string, Context>(contextList.Count);
			foreach (Context _context in contextList)
			{
				_sorted[_context.Id] = _context;
			}
			return _sorted.Values;
		}

		// ID順の指定の種類のコンテキストクラスの一覧を取得する
		internal IList<Context> GetSortedContextList(Context.UseType useType)
		{
			// Same as the overload above, limited to one context type, with the same last-one-wins
			// rule for duplicate IDs.
			SortedList<string, Context> _sorted = new SortedList<string, Context>();
			foreach (Context _context in contextList)
			{
				if (_context.ContextType == useType) _sorted[_context.Id] = _context;
			}
			return _sorted.Values;
		}

		// 他のプロジェクトの定義を取り込む
		internal void ImportProject(Project source, CopyOptions options)
		{
			// Order matters: relations need the context map from earlier imports, commands must
			// exist before their actions are copied, and actions rebind through the relation and
			// command maps the first two steps fill.
			ImportContextRelations(source, options);
			ImportNonButtonCommands(source, options);
			CopyCommandActions(source, options);
		}

		// 取り込んだコマンドのアクションを複写する
		internal void CopyCommandActions(Project source, CopyOptions options)
		{
			// Each copied command's actions are rebuilt from scratch in source order, with LineNo
			// counting from 1.
			foreach (KeyValuePair<UserCommand, UserCommand> _pair in options.commandMap)
			{
				UserCommand _sourceCommand = _pair.Key;
				UserCommand _copy = _pair.Value;
				List<UserAction> _sourceActions = _sourceCommand.ActionList;
				List<UserAction> _actions = _copy.ActionList;
				_actions.Clear();
				for (int _i = 0; _i < _sourceActions.Count; _i++)
				{
					UserAction _original = _sourceActions[_i];
					UserAction _action = UserAction.Create(_copy, _original.Info);
					_action.Modifier = _original.Modifier;
					// Only the first three parameter strings go to SetParameters;
					// CopyParametersFrom runs at the end of each step.
					_action.SetParameters(new string[] { _original.GetParameterString(0), _original.GetParameterString(1), _original.GetParameterString(2) });
					_action.Comment = _original.Comment;
					_action.Skip = _original.Skip;
					_actions.Add(_action);
					_action.LineNo = _actions.Count;
					// The modifier names the target in the source project; it is looked up there,
					// and if that target was copied the action points at the copy. Targets that
					// were not copied leave the action as Create and the copied modifier made it.
					if (_action is ContextUserAction)
					{
						Context _sourceContext = source.GetContext(_original.Modifier);
						Context _context;
						if (_sourceContext != null && options.TryGetCopiedContext(_sourceContext, out _context))
						{
							((ContextUserAction)_action).TargetContext = _context;
						}
					}
					else if (_action is NavigationUserAction)
					{
						Navigation _sourceNavigation = source.FindNavigation(_original.Modifier);
						Navigation _navigation;
						if (_sourceNavigation != null && options.navigationMap.TryGetValue(_sourceNavigation, out _navigation))
						{
							((NavigationUserAction)_action).Navigation = _navigation;
						}
					}
					else if (_action is FrameAction)
					{
						Frame _sourceFrame = source.GetFrame(_original.Modifier);
						Frame _frame;
						if (_sourceFrame != null && options.frameMap.TryGetValue(_sourceFrame, out _frame))
						{
							((FrameAction)_action).TargetFrame = _frame;
						}
					}
					else if (_action is RelationUserAction)
					{
						RelationUserAction _relationAction = (RelationUserAction)_action;
						Context.Relation _sourceRelation = source.FindContextRelation(_relationAction.Modifier);
						Context.Relation _relation;
						if (_sourceRelation != null && options.contextRelationMap.TryGetValue(_sourceRelation, out _relation))
						{
							_relationAction.Relation = _relation;
						}
					}
					else if (_action is CommandAction)
					{
						CommandAction _commandAction = (CommandAction)_action;
						UserCommand _sourceTarget = source.FindCommand(_commandAction.Modifier);
						UserCommand _target;
						if (_sourceTarget != null && options.commandMap.TryGetValue(_sourceTarget, out _target))
						{
							_commandAction.TargetCommand = _target;
						}
					}
					_action.CopyParametersFrom(_original, options);
				}
			}
		}

		// ボタン以外のコマンドを取り込む
		internal void ImportNonButtonCommands(Project source, CopyOptions options)
		{
			// Buttons are excluded; the other selected commands are imported from a snapshot of
			// the source list, then panel buttons are resynchronised.
			foreach (UserCommand _command in source.userCommands.ToArray())
			{
				if (_command.Trigger != UserCommand.TriggerType.Button && options.IsCopyTarget(_command))
				{
					ImportCommand(_command, options);
				}
			}
			ResetContextFlags();
		}

		// ナビゲーションを取り込む
		internal void ImportNavigations(Project source, List<Navigation> sources, CopyOptions options)
		{
			// Every given navigation becomes a new one with a unique prefixed ID, even with
			// overwrite set. Sheets must be imported first, because items whose sheet is not in
			// frameMap are dropped.
			foreach (Navigation _source in sources)
			{
				Navigation _navigation = new Navigation(this);
				_navigation.Id = MakeUniqueNavigationId(options.prefix + _source.Id);
				_navigation.Style = _source.Style;
				_navigation.MenuWidth = _source.MenuWidth;
				_navigation.Name = _source.Name;
				_navigation.Width = _source.Width;
				_navigation.ColorNo = _source.ColorNo;
				foreach (Navigation.Item _item in _source.ItemList)
				{
					Frame _frame;
					if (options.frameMap.TryGetValue(_item.Frame, out _frame))
					{
						Navigation.Item _copy = new Navigation.Item(_frame, _item.Name);
						_copy.Description = _item.Description;
						_copy.Icon = _item.Icon;
						_navigation.ItemList.Add(_copy);
					}
				}
				options.navigationMap.Add(_source, _navigation);
				navigations.Add(_navigation);
			}
		}

		// コンテキストリレーションを取り込む
		private void ImportContextRelations(Project source, CopyOptions options)
		{
			// Only relations with both ends copied are imported.
			Dictionary<Context, Context> _contextMap = options.contextMap;
			Dictionary<Context.Relation, Context.Relation> _relationMap = options.contextRelationMap;
			string _prefix = options.prefix;
			foreach (Context.Relation _source in source.contextRelations.ToArray())
			{
				Context _home, _away;
				if (_contextMap.TryGetValue(_source.HomeContext, out _home) && _contextMap.TryGetValue(_source.AwayContext, out _away))
				{
					Context.Relation _copy = null;
					// With overwrite, an existing relation with the prefixed ID is reused unless
					// its home, its away and its type all differ from the wanted ones; otherwise a
					// new relation is added.
					if (options.overwrite)
					{
						_copy = FindContextRelation(_prefix + _source.Id);
						if (_copy != null && _copy.HomeContext != _home && _copy.AwayContext != _away && _source.RelationType != _copy.RelationType)
						{
							_copy = null;
						}
					}
					if (_copy == null)
					{
						_copy = AddContextRelation(_home, _away, _prefix + _source.Id, _source.RelationType);
					}
					_copy.CopyFrom(_source);
					_relationMap[_source] = _copy;
				}
			}
			// Entities of copied contexts that are not yet mapped are mapped to the copies'
			// entities, so entity relations between them can be imported.
			Dictionary<Entity, Entity> _entityMap = options.entityMap;
			foreach (KeyValuePair<Context, Context> _pair in _contextMap)
			{
				if (!_entityMap.ContainsKey(_pair.Key.EntityClass))
				{
					_entityMap[_pair.Key.EntityClass] = _pair.Value.EntityClass;
				}
			}
			ImportEntityRelations(source, options);
			// Extension settings are copied last, once both relation maps are filled.
			foreach (KeyValuePair<Context, Context> _pair in _contextMap)
			{
				if (_pair.Value.IsExtended)
				{
					_pair.Value.ExtendInfo.Copy(_pair.Key.ExtendInfo, options);
				}
			}
		}

		// エンティティリレーションを取り込む
		internal void ImportEntityRelations(Project source, CopyOptions options)
		{
			// A found relation is discarded only when home, away and both attribute IDs all
			// differ. A new one takes attributes with the same IDs from the copied entities, which
			// are null when those IDs are absent.
			Dictionary<Entity, Entity> _entityMap = options.entityMap;
			Entity.Relation[] _sources = source.EntityRelationList.ToArray();
			List<Entity> _homeEntities = new List<Entity>();
			Dictionary<Entity.Relation, Entity.Relation> _relationMap = options.entityRelationMap;
			string _prefix = options.prefix;
			foreach (Entity.Relation _source in _sources)
			{
				Entity _home, _away;
				if (_entityMap.TryGetValue(_source.HomeEntity, out _home) && _entityMap.TryGetValue(_source.AwayEntity, out _away))
				{
					Entity.Relation _copy = null;
					if (options.overwrite)
					{
						_copy = FindEntityRelation(_prefix + _source.Id);
						if (_copy != null && _copy.HomeEntity != _home && _copy.AwayEntity != _away
							&& _copy.HomeAttribute.Id != _source.HomeAttribute.Id && _copy.AwayAttribute.Id != _source.AwayAttribute.Id)
						{
							_copy = null;
						}
					}
					if (_copy == null)
					{
						_copy = new Entity.Relation(MakeUniqueRelationName(_prefix + _source.Id));
						_copy.HomeAttribute = _home.GetAttribute(_source.HomeAttribute.Id);
						_copy.AwayAttribute = _away.GetAttribute(_source.AwayAttribute.Id);
						entityRelations.Add(_copy);
					}
					_copy.CopyFrom(_source);
					_relationMap[_source] = _copy;
					if (!_homeEntities.Contains(_source.HomeEntity))
					{
						_homeEntities.Add(_source.HomeEntity);
					}
				}
			}
			// Each source home entity's related attributes are then relinked on the copy. If
			// Order.CustomerId uses a mapped relation, the copied relation's home attribute
			// CustomerId gets that relation plus the away attribute with the source link's ID, and
			// keeps the editable flag.
			foreach (Entity _entity in _homeEntities)
			{
				foreach (Entity.Attribute _attribute in _entity.AttributeList)
				{
					if (_attribute.Relation != null)
					{
						Entity.Relation _relation;
						_relationMap.TryGetValue(_attribute.Relation, out _relation);
						if (_relation != null)
						{
							Entity.Attribute _homeAttribute = _relation.HomeEntity.GetAttribute(_attribute.Id);
							Entity.Attribute _awayAttribute = _relation.AwayEntity.GetAttribute(_attribute.LinkAttribute.Id);
							if (_homeAttribute != null && _awayAttribute != null)
							{
								_homeAttribute.SetRelation(_relation, _awayAttribute);
								_homeAttribute.IsRelationEditable = _attribute.IsRelationEditable;
							}
						}
					}
				}
			}
		}

		// 画面の拡大率
		public float ScaleFactor
		{
			get { return scaleFactor; }
		}

		// 解像度から拡大率を設定する
		internal void SetScaleFactor(SizeF dpi)
		{
			// 96 DPI is scale 1: 144 DPI gives 1.5 and 120 gives 1.25. Only the horizontal DPI is
			// used.
			scaleFactor = dpi.Width / 96f;
		}

		// 拡大率を設定する
		internal void SetScaleFactor(float factor)
		{
			scaleFactor = factor;
		}

		// 拡大率を掛ける
		internal int Scale(int value)
		{
			// Negative values pass through unchanged, while the Size overload scales regardless of
			// sign. Math.Round uses banker's rounding by default: 3 at scale 1.5 gives 4.5,
			// rounded to 4, and 5 gives 7.5, rounded to 8.
			if (value < 0) return value;
			return (int)Math.Round(value * ScaleFactor);
		}

		// 拡大率を掛ける
		internal Size Scale(Size size)
		{
			return new Size((int)Math.Round(size.Width * ScaleFactor), (int)Math.Round(size.Height * ScaleFactor));
		}

		// 拡大率で割る
		internal int Unscale(int value)
		{
			// Divides with the same rounding, so 15 at scale 1.5 gives 10; negative values pass
			// through as in Scale.
			if (value < 0) return value;
			return (int)Math.Round(value / ScaleFactor);
		}

		// 拡大率で割る
		internal Size Unscale(Size size)
		{
			return new Size((int)Math.Round(size.Width / ScaleFactor), (int)Math.Round(size.Height / ScaleFactor));
		}

		// 添付資源を取得する
		internal bool TryGetAttachedResource(string key, out AttachedResource resource)
		{
			return attachedResources.TryGetValue(key, out resource);
		}

		// 他のプロジェクトの添付資源を取り込む
		internal void ImportAttachedResource(Project source, string key)
		{
			AttachedResource _resource;
			// A resource already under the key is kept. Otherwise a new resource with the same key
			// takes the source's Body, and nothing happens if the source lacks the key.
			if (TryGetAttachedResource(key, out _resource)) return;
			AttachedResource _sourceResource;
			if (source.TryGetAttachedResource(key, out _sourceResource))
			{
				_resource = new AttachedResource(key);
				_resource.Body = _sourceResource.Body;
				attachedResources.Add(key, _resource);
			}
		}

		// 既定の配色
		private static int[,] defaultColors = new int[,] {
	{192, 192, 0},		// 濃い黄緑
	{220, 170, 30},		// ゴールデンロッド
	{150, 250, 70},		// 黄緑
	{192, 192, 255},	// 淡い紫
	{200, 110, 140},	// 濃いピンク
	{176, 021, 019},	// 赤
	{234, 099, 018},	// オレンジ
	{230, 183, 041},	// 黄色
	{106, 172, 144},	// 暗い緑
	{084, 132, 154},	// 隠し青
	{158, 094, 155},	// 紫
	{028, 173, 228},	// 青
	{038, 131, 198},	// 濃い青
	{144, 194, 038},	// 黄緑青
	{230, 185, 030},	// 黄色
	{196, 047, 026}		// 赤
};
	}
}
