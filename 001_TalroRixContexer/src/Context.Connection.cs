/*
 * Holds one context's input/output settings and the bookkeeping for reading and writing its
 * records through a persistence object, which the constructor picks by feature level. Pending
 * inserts and updates, records being written and records queued for deletion live in dictionaries
 * and lists keyed by ContextData. Sequence-id ticks taken at read, write and flag time decide in
 * ClearFlag whether a record changed while it was being written. Extension parameters are kept as
 * delimited key=value text that is parsed lazily into a map, and the text encoding is stored as
 * one of those parameters. TryRead and TryWrite check platform support and user-group permission,
 * then call the persistence object, switching to the UI thread when it requires that.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.IO;

namespace TalroRix.Contexer
{
public partial class Context
{
	/// <summary>
	/// 入出力先クラス
	/// </summary>
	public partial class ConnectionClass
	{
		/// <summary>
		/// Text shown between the persistence name and the type name in ToString; starts empty.
		/// </summary>
		private string label = "";
		/// <summary>
		/// Newest update time recorded by SetLatestReadTimeStamp; starting at DateTime.MinValue
		/// lets any later read time replace it.
		/// </summary>
		private DateTime latestReadTimeStamp = DateTime.MinValue;
		/// <summary>
		/// Starts at -1 until a row is set through RowCursor.
		/// </summary>
		private int rowCursor = -1;
		/// <summary>
		/// Backing value of IsPermissionRead; defaults to true.
		/// </summary>
		private bool hasPrimaryKey = true;
		/// <summary>
		/// Backing value of IsPermissionWrite; defaults to true.
		/// </summary>
		private bool hasSortKey = true;
		/// <summary>
		/// Records queued for deletion: AddToRemoved appends, RemoveFromRemoved and ClearRemoved
		/// take them out, and the FindRemoved methods search it linearly.
		/// </summary>
		private readonly List<ContextData> deletedItems = new List<ContextData>();
		private readonly List<ContextData> renumberingList = new List<ContextData>();
		private readonly List<ContextData> reloadList = new List<ContextData>();
		/// <summary>
		/// Filter texts already read while IsReadRelated is on; TryRead returns early for a filter
		/// text found here.
		/// </summary>
		private readonly Dictionary<string, bool> readConditions = new Dictionary<string, bool>();
		/// <summary>
		/// Primary key values remembered per record, either a single value or an object[] for a
		/// compound key, so GetStoredPrimaryValues can return the key as it was before an edit.
		/// </summary>
		private readonly Dictionary<ContextData, object> storedPrimaries = new Dictionary<ContextData, object>();
		/// <summary>
		/// Records currently being written, each with the sequence id taken when writing began or
		/// when FlagUpdated last touched it; ClearFlag compares this tick with its start tick.
		/// </summary>
		private readonly Dictionary<ContextData, uint> writingTicks = new Dictionary<ContextData, uint>();
		/// <summary>
		/// Pending change state per record; a record absent here has no pending insert or update,
		/// and GetDataFlag returns None for it.
		/// </summary>
		private readonly Dictionary<ContextData, ContextDataFlags> dataFlags = new Dictionary<ContextData, ContextDataFlags>();
		/// <summary>
		/// Separator between key=value entries in the parameter text; newline unless
		/// ParameterDelimiter changes it.
		/// </summary>
		private char delimiter = '\n';

		/// <summary>
		/// The base feature takes precedence: RdbPersistence is used whenever it is present,
		/// CloudDbConnector only with the extended feature alone, and CsvContextProvider otherwise.
		/// </summary>
		internal ConnectionClass(Project project, Context context)
		{
			this.project = project;
			this.context = context;
			if (Startup.HasBaseFeature)
			{
				this.persistence = project.DataHub.FindPersistence<RdbPersistence>();
			}
			else if (Startup.HasExtendedFeature)
			{
				this.persistence = project.DataHub.FindPersistence<CloudDbConnector>();
			}
			else
			{
				this.persistence = project.DataHub.FindPersistence<CsvContextProvider>();
			}
		}

		#region -- property --

		internal bool IsSourceAvailable
		{
			// True only when a data source is set and that source reports itself available.
			get { return this.dataSource != null && this.dataSource.IsAvailable; }
		}

		/// <summary>プライマリキー（単一フィールド）</summary>
		public Property PrimaryField
		{
			get
			{
				// Only a key of exactly one property yields a field; no key or a compound key
				// gives null.
				if (this.keyProperty == null || this.keyProperty.Count != 1) return null;
				return this.keyProperty.Properties[0];
			}
			// Replaces any existing key, including a compound one, with a key built from this
			// single property.
			set { this.keyProperty = this.context.CreatePropertyKey(new Property[] { value }); }
		}

		/// <summary>プライマリキー</summary>
		public PropertyKey PrimaryKey
		{
			get { return this.keyProperty; }
			set { this.keyProperty = value; }
		}

		/// <summary>データ同期中</summary>
		public bool IsDataSync
		{
			// Data sync counts as on whenever a timestamp field is set, whether or not any read
			// has happened.
			get { return this.baseProperty != null; }
		}

		/// <summary>最終更新日時フィールド</summary>
		public Property TimeStampField
		{
			get { return this.baseProperty; }
			set { this.baseProperty = value; }
		}

		/// <summary>現在取得できている最新更新日時</summary>
		public DateTime LatestReadTimeStamp
		{
			get { return this.latestReadTimeStamp; }
		}

		/// <summary>最終リードTICK</summary>
		internal uint ReadTick
		{
			get { return this.readTick; }
		}

		/// <summary>最終出力TICK</summary>
		internal uint WriteTick
		{
			// Returns the tick stored by MarkWriteTick.
			get { return this.rowLimit; }
		}

		/// <summary>最終入出力TICK</summary>
		internal uint LatestTick
		{
			// Larger of the read and write ticks, e.g. read tick 40 and write tick 55 give 55.
			get { return (this.readTick >= this.rowLimit) ? this.readTick : this.rowLimit; }
		}

		internal int RowCursor
		{
			get { return this.rowCursor; }
			set { this.rowCursor = value; }
		}

		/// <summary>読出し可否</summary>
		public bool IsPermissionRead
		{
			get { return this.hasPrimaryKey; }
			set { this.hasPrimaryKey = value; }
		}

		/// <summary>出力可否</summary>
		public bool IsPermissionWrite
		{
			get { return this.hasSortKey; }
			set { this.hasSortKey = value; }
		}

		/// <summary>
		/// 先頭行オフセット
		/// |カンマ区切りの場合、列名行があり、ヘッダ部分に係る行数を指定する
		/// |JDBCの場合は先頭から何レコードスキップするかを指定する
		/// </summary>
		public int Offset
		{
			get { return this.offset; }
			set { this.offset = value; }
		}

		/// <summary>
		/// ページ行数
		/// |カンマ区切りの場合には使用しない
		/// </summary>
		public int PageSize
		{
			get { return this.commandTimeout; }
			set { this.commandTimeout = value; }
		}

		/// <summary>既存データに対する上書き可否</summary>
		public bool OverWrite
		{
			get { return this.isLoaded; }
			set { this.isLoaded = value; }
		}

		/// <summary>参照データの読出し実施</summary>
		public bool IsReadRelated
		{
			get { return this.isReadRelated; }
			set { this.isReadRelated = value; }
		}

		/// <summary>
		/// データ出力時に、入力先に送る場合はTrue、
		/// 出力先に送る場合はFalse
		/// </summary>
		public bool IsTransfer
		{
			get { return this.isConnected; }
			set { this.isConnected = value; }
		}

		/// <summary>出力時にリードを先行実施するか</summary>
		public bool RefreshRead
		{
			get { return this.isDirty; }
			set { this.isDirty = value; }
		}

		/// <summary>手動リードを許可するか</summary>
		public bool ManualRead
		{
			get { return this.isCached; }
			set { this.isCached = value; }
		}

		internal bool ConditionSet
		{
			get { return this.conditionSet; }
			set { this.conditionSet = value; }
		}

		/// <summary>プライマリキー番号つけ可否</summary>
		public bool RenumberingPrimary
		{
			// The same backing value decides in SetPrimaryValue whether a record's existing
			// primary value may be overwritten.
			get { return this.isExpanded; }
			set { this.isExpanded = value; }
		}

		/// <summary>固定長フィールドのフィル実施</summary>
		public bool IsFilled
		{
			get { return this.autoOpen; }
			set { this.autoOpen = value; }
		}

		internal bool IsSynced
		{
			get { return this.autoClose; }
			set { this.autoClose = value; }
		}

		/// <summary>書込み中</summary>
		internal bool IsWritingBusy
		{
			// The backing counter is raised and lowered by ChangeWriteDepth, so this stays true
			// while any nested write is open.
			get { return this.pageSize > 0; }
		}

		/// <summary>追加数</summary>
		public int InsertedCount
		{
			get
			{
				int insertedCount, updatedCount;
				// Counts are recomputed by scanning dataFlags on every call.
				this.CountFlags(out insertedCount, out updatedCount);
				return insertedCount;
			}
		}

		/// <summary>更新変更を行ったか</summary>
		internal bool HasPendingChanges
		{
			get
			{
				// Without write permission nothing counts as pending, even when flags or deletions
				// exist.
				if (IsWritePermitted() == false) return false;
				if (this.deletedItems.Count > 0) return true;
				return (this.dataFlags.Count > 0);
			}
		}

		/// <summary>追加データがあるか</summary>
		internal bool HasInsertedRecords
		{
			get
			{
				// Stops at the first Inserted flag found.
				foreach (ContextDataFlags flag in this.dataFlags.Values)
				{
					if (flag == ContextDataFlags.Inserted)
					{
						return true;
					}
				}
				return false;
			}
		}

		/// <summary>更新データがあるか</summary>
		internal bool HasUpdatedRecords
		{
			get
			{
				foreach (ContextDataFlags flag in this.dataFlags.Values)
				{
					if (flag == ContextDataFlags.Updated)
					{
						return true;
					}
				}
				return false;
			}
		}

		/// <summary>全てのデータの変更フラグを消去する</summary>
		public void ClearModifyFlag()
		{
			foreach (ContextData cd in this.context.DataList)
			{
				// A start tick of 0 makes ClearFlag clear unconditionally.
				this.ClearFlag(cd, 0);
			}
		}

		/// <summary>更新変更件数、新規追加件数をカウント</summary>
		internal void CountFlags(out int insertedCount, out int updatedCount)
		{
			insertedCount = 0;
			updatedCount = 0;
			// Only Inserted and Updated values are counted; any other flag value is ignored.
			foreach (ContextDataFlags item in this.dataFlags.Values)
			{
				if (item == ContextDataFlags.Inserted)
				{
					insertedCount++;
				}
				else if (item == ContextDataFlags.Updated)
				{
					updatedCount++;
				}
			}
		}

		/// <summary>更新数</summary>
		public int UpdatedCount
		{
			get
			{
				int insertedCount, updatedCount;
				this.CountFlags(out insertedCount, out updatedCount);
				return updatedCount;
			}
		}

		/// <summary>削除対象データリスト</summary>
		public List<ContextData> RemovedList
		{
			get { return this.deletedItems; }
		}

		/// <summary>番号振り直し対象データリスト</summary>
		public List<ContextData> RenumberingList
		{
			get { return this.renumberingList; }
		}

		/// <summary>再読込データリスト</summary>
		public List<ContextData> ReloadList
		{
			get { return this.reloadList; }
		}

		/// <summary>削除数</summary>
		public int RemovedCount
		{
			get
			{
				// Reports 0 when the current user group may not remove records, even if the list
				// holds items.
				if (this.CanRemoveRecords() == false) return 0;
				return this.deletedItems.Count;
			}
		}

		/// <summary>読み込み済み条件</summary>
		public Dictionary<string, bool> ReadConditionList
		{ get { return this.readConditions; } }

		/// <summary>キーの同期を行うか</summary>
		public bool EnableSyncKey
		{
			get { return this.persistence.IsEnableSyncAutoNumber(this); }
		}

		/// <summary>入出力対象データソース名</summary>
		public String DataSourceName
		{
			get
			{
				// Prefers this connection's own data source label, then the project's cloud source
				// label, and otherwise null.
				if (dataSource != null)
				{
					return dataSource.Label;
				}
				else
				{
					CloudDbDataSource cl = project.cloudDbSource;
					if (cl != null) return cl.Label;
				}
				return null;
			}
		}

		/// <summary>設定に従って利用するデータソース名</summary>
		public String CurrentDataSourceName
		{
			get
			{
				// A connection permission of the current user group that names a data source wins
				// and its Name is returned; otherwise the label from DataSourceName is used.
				UserGroup.ConnectionPermission cp = this.project.CurrentUserGroup.FindConnectionPermission(this);
				if (cp != null && cp.dataSource != null) return cp.dataSource.Name;
				return DataSourceName;
			}
		}
		#endregion

		#region -- インスタンスメソッド --

		/// <summary>読込み対象項目リスト取得</summary>
		internal List<Property> GetReadableProperties()
		{
			List<Property> list = new List<Property>();
			foreach (Property column in this.context.PropertyList)
			{
				// Key columns are included even when the user may not read them, so records can
				// still be identified.
				if (this.IsReadPermitted(column) || (this.keyProperty != null && this.keyProperty.Contains(column)))
				{
					list.Add(column);
				}
			}
			// The list can only be empty here when no column of PropertyList belongs to the key,
			// so the key properties are added directly.
			if (list.Count == 0 && this.keyProperty != null)
			{
				list.AddRange(this.keyProperty.Properties.ToArray());
			}
			return list;
		}

		internal string BuildDatedName(string path, string format)
		{
			// Null or empty path gives null.
			if (String.IsNullOrEmpty(path)) return null;

			string datetime = Model.CurrentTime.ToString(format);
			int pos = path.LastIndexOf(".");
			string ret;
			// Stamp goes before the last dot when that dot is not the final character: "data.csv"
			// becomes "data" + stamp + ".csv", while "data" or "data." get the stamp appended.
			if (0 <= pos && pos < path.Length - 1)
			{
				ret = path.Substring(0, pos) + datetime + path.Substring(pos);
			}
			else
			{
				ret = path + datetime;
			}
			return ret;
		}

		internal string GetRotatedFileName(bool forWrite)
		{
			// Blank or missing format falls back to "yyMMdd".
			string format = this.GetParameter("RotateDateTimeFormat", "yyMMdd");
			if (String.IsNullOrWhiteSpace(format)) format = "yyMMdd";
			string ret;
			// Writing with a write timestamp always targets the name dated with the current time.
			if (forWrite && this.hasWriteTimeStamp)
			{
				string rotated = BuildDatedName(this.fileName, format);
				ret = this.ResolveFolderPath(rotated);
			}
			else if (!forWrite && (this.rotateOnRead || this.hasReadTimeStamp))
			{
				// Stays null when rotation on read finds no matching file.
				ret = null;
				if (this.rotateOnRead)
				{
					string path = this.ResolveFolderPath(this.fileName);
					string baseName = System.IO.Path.GetFileNameWithoutExtension(path);
					int extPos = path.LastIndexOf(".");
					string extention = (extPos > 0) ? path.Substring(extPos) : "";
					string dir = System.IO.Path.GetDirectoryName(path);
					// Lists files named base name, anything, extension in the resolved folder;
					// Directory.GetFiles throws when that folder does not exist.
					string[] files = Directory.GetFiles(dir, baseName + "*" + extention);
					string currDateString = "";
					string format2 = Model.CurrentTime.ToString(format);
					for (int i = 0; i < files.Length; i++)
					{
						string file = files[i];
						string fName = System.IO.Path.GetFileName(file);
						// The text between the base name and the extension is taken as the date
						// part.
						string dateString = fName.Substring(baseName.Length, fName.Length - (baseName.Length + extention.Length));
						// A file with no date part becomes the result when met.
						if (dateString.Length == 0)
						{
							ret = file;
							continue;
						}
						// A dated file replaces the result when its date text is not later than
						// the current time's text and later than the best seen so far; with date
						// texts 1, 3 and 9 and a current text of 5, the file dated 3 is chosen.
						if (dateString.CompareTo(format2) <= 0 && dateString.CompareTo(currDateString) > 0)
						{
							currDateString = dateString;
							ret = file;
						}
					}
				}
				else
				{
					// With only a read timestamp, the name dated with the current time is returned
					// without checking that the file exists.
					String rotated = BuildDatedName(this.fileName, format);
					ret = this.ResolveFolderPath(rotated);
				}
			}
			else
			{
				ret = this.ResolveFolderPath(this.fileName);
			}
			return ret;
		}

		private string ResolveFolderPath(string path)
		{
			string ret = path;
			// Null becomes empty so Path.Combine gets a non-null argument; Path.Combine returns
			// the second path unchanged when it is rooted.
			if (ret == null) ret = "";

			// Default folder type resolves against Startup.DataFolder; CommonPath and AppDir
			// resolve only when their base path is non-empty, and any other case leaves the path
			// as given.
			if (this.folderType == default(FolderTypeType))
			{
				ret = Path.Combine(Startup.DataFolder, ret);
			}
			else if (this.folderType == FolderTypeType.CommonPath && !String.IsNullOrEmpty(this.project.GetDefaultPath()))
			{
				ret = Path.Combine(this.project.GetDefaultPath(), ret);
			}
			else if (this.folderType == FolderTypeType.AppDir && !String.IsNullOrEmpty(this.project.AppFullPath))
			{
				ret = Path.Combine(Path.GetDirectoryName(this.project.AppFullPath), ret);
			}
			return ret;
		}

		internal string GetRelativePath(FolderTypeType folderType, string path)
		{
			// Empty input gives an empty string, and absolute paths are returned unchanged.
			if (String.IsNullOrEmpty(path)) return "";
			if (folderType == FolderTypeType.Absolute) return path;

			string dir = ResolveFolder(folderType, path);
			if (String.IsNullOrEmpty(dir)) return path;

			// The base folder may be found anywhere in the path (case-sensitive); everything after
			// it is returned without a leading backslash, e.g. folder "C:\Data" and path
			// "C:\Data\sub\a.csv" give "sub\a.csv".
			int pos = path.IndexOf(dir);
			if (0 <= pos)
			{
				string ret = path.Substring(pos + dir.Length);
				if (ret.StartsWith("\\")) return ret.Substring(1);
				return ret;
			}
			// Next tries this connection's own folder type as a case-insensitive prefix followed
			// by a backslash.
			if (folderType != this.folderType)
			{
				dir = ResolveFolder(this.folderType, path) + "\\";
				if (path.StartsWith(dir, StringComparison.CurrentCultureIgnoreCase))
				{
					return path.Substring(dir.Length);
				}
			}
			// A rooted path under neither folder is reduced to its file name.
			if (Path.IsPathRooted(path))
			{
				return Path.GetFileName(path);
			}
			return path;
		}

		internal void StampRecord(ContextData record)
		{
			// Null records are ignored; otherwise the current time goes into UpdateTimeStamp and,
			// if a timestamp field is set, into that field, whose display state is then refreshed.
			if (record == null) return;
			record.UpdateTimeStamp = Model.Now;
			if (this.baseProperty != null)
			{
				record[this.baseProperty] = record.UpdateTimeStamp;
				record.RefreshPropertyState(this.baseProperty);
			}
		}

		/// <summary>
		/// 新レコードを投入するにあたり、タイムスタンプを付けるため。
		/// </summary>
		public void SetTimeStamp(ContextData record, ConnectionClass connection)
		{
			if (record == null) return;
			// The connection argument is not used; stamping uses this connection's timestamp
			// field.
			StampRecord(record);
		}

		/// <summary>
		/// 読込み時の更新日時をレコードに設定する。
		/// </summary>
		internal void SetTimeStamp(ContextData record, DateTime updated)
		{
			// Uses the time read from the source rather than Model.Now and does not refresh the
			// field's property state.
			record.UpdateTimeStamp = updated;
			if (this.baseProperty != null)
			{
				record[this.baseProperty] = updated;
			}
		}

		public void ApplyTimeStamp(ContextData record, DateTime updated)
		{
			// Order matters only in that both the record values and the connection's read
			// bookkeeping end up carrying the same time.
			this.SetTimeStamp(record, updated);
			this.SetLatestReadTimeStamp(record, updated);
		}

		public void SetLatestReadTimeStamp(ContextData record, DateTime updated)
		{
			// Record gets the tick of the last MarkReadTick; the newest time only moves forward,
			// so an older updated value leaves it unchanged.
			record.ReadTick = this.readTick;
			if (latestReadTimeStamp < updated) latestReadTimeStamp = updated;
		}

		public void SetTimeStampProerty(Property property)
		{
			this.TimeStampField = property;
			// Project context states are refreshed because IsDataSync depends on the timestamp
			// field.
			this.project.UpdateContextStates();
		}

		private string GenerateParameterName(string col)
		{
			string space = "_";
			// A non-empty name is returned unchanged; otherwise the first "_n" from 1 upward that
			// names no property is used, e.g. with "_1" and "_2" taken the result is "_3".
			if ((col != null) && (col.Length > 0)) return col;
			int count = 1;
			while (true)
			{
				string name = space + count.ToString();
				if (this.Context.GetProperty(name) == null)
				{
					return name;
				}
				count++;
			}
		}

		#region -- コネクション拡張パラメータ --

		/// <summary>
		/// 拡張パラメータ一覧の文字列（区切り文字の標準値は'\n'）
		/// </summary>
		public string ParameterString
		{
			get
			{
				// When a map exists the text is rebuilt from it, so SetParameter changes show up;
				// entries with null values are left out and entries are joined by the current
				// delimiter.
				if (this.parameterMap != null)
				{
					StringBuilder sb = new StringBuilder();
					foreach (KeyValuePair<string, string> item in this.parameterMap)
					{
						if (item.Value != null)
						{
							if (sb.Length > 0)
							{
								sb.Append(this.delimiter);
							}
							sb.Append(item.Key + "=" + item.Value);
						}
					}
					this.parameterText = sb.ToString();
				}
				return this.parameterText;
			}
			set
			{
				// Dropping the map forces the next GetParameter or SetParameter to parse this new
				// text.
				this.parameterText = value;
				this.parameterMap = null;
			}
		}

		/// <summary>
		/// Rev4.6で拡張したParameterの値を、真偽値(bool)として返す。
		/// </summary>
		public bool GetParameterBool(string key, bool defaultValue)
		{
			string value = this.GetParameter(key);
			if (value != null)
			{
				// Only the exact text "1" is true, so "true" reads as false; a missing key gives
				// the default.
				return value == "1";
			}
			else
			{
				return defaultValue;
			}
		}

		/// <summary>
		/// Rev4.6で拡張したParameterの値を取得する
		/// </summary>
		/// <param name="key">取得キー</param>
		/// <returns>指定のキーの値</returns>
		/// <remarks>標準区切り文字では、半角の＝でキーと値が区切られていること</remarks>
		public string GetParameter(string key)
		{
			return GetParameter(key, null);
		}

		/// <summary>
		/// Rev5.3拡張したParameterの値を取得する
		/// </summary>
		/// <param name="key">取得キー</param>
		/// <param name="defaultValue">設定がない場合に利用する既定値</param>
		/// <returns>指定のキーの値</returns>
		public string GetParameter(string key, string defaultValue)
		{
			// Parses lazily on first access after construction or after ParameterString is set.
			if (this.parameterMap == null)
			{
				ParseParameters();
			}
			string val;
			if (this.parameterMap.TryGetValue(key, out val))
			{
				return val;
			}
			return defaultValue;
		}

		private void ParseParameters()
		{
			this.parameterMap = new Dictionary<string, string>();
			// Null or empty text leaves an empty map.
			if (String.IsNullOrEmpty(this.parameterText)) return;
			string[] strArray = this.parameterText.Split(this.delimiter);
			for (int i = 0; i < strArray.Length; i++)
			{
				// Entries are split at the first '=', so values may contain '='; entries without
				// '=' are dropped and later duplicates win, e.g. "a=1" newline "b=x=y" gives a="1"
				// and b="x=y".
				int pos = strArray[i].IndexOf('=');
				if (-1 != pos)
				{
					string key = strArray[i].Substring(0, pos);
					string val = strArray[i].Substring(pos + 1);
					this.parameterMap[key] = val;
				}
			}
		}

		/// <summary>
		/// Rev4.6で拡張したParameterの値を設定する
		/// </summary>
		/// <param name="key">設定キー</param>
		/// <param name="value">設定する文字列値</param>
		/// <returns>設定値</returns>
		/// <remarks>標準区切り文字では、半角の＝でキーと値を区切ること</remarks>
		public string SetParameter(string key, string value)
		{
			if (this.parameterMap == null)
			{
				// Parsing first keeps the existing entries alongside the new one.
				ParseParameters();
			}
			// Storing null hides the key from ParameterString, and GetParameter then returns null
			// as for a missing key.
			this.parameterMap[key] = value;
			return value;
		}

		/// <summary>
		/// Rev4.6で拡張したParameterの値を設定する
		/// </summary>
		/// <param name="key">設定キー</param>
		/// <param name="value">設定する値</param>
		/// <remarks>標準区切り文字では、半角の＝でキーと値を区切ること</remarks>
		public void SetParameter(string key, bool value)
		{
			SetParameter(key, value ? "1" : "0");
		}

		/// <summary>
		/// Rev4.6で拡張したParameterで利用している区切り文字を取得・設定する。
		/// </summary>
		public char ParameterDelimiter
		{
			get { return this.delimiter; }
			// Once the map exists, changing the delimiter does not re-split anything;
			// ParameterString simply joins with the new character.
			set { this.delimiter = value; }
		}
		#endregion

		/// <summary>入出力型が利用可能か</summary>
		public bool IsAvailable
		{
			get
			{
				// RDB needs the base feature and Awkvs the extended feature; every other input
				// kind is reported available.
				switch (this.persistence.InputKind)
				{
					case InputType.RDB:
						if (!Startup.HasBaseFeature)
						{
							return false;
						}
						break;

					case InputType.Awkvs:
						if (!Startup.HasExtendedFeature)
						{
							return false;
						}
						break;
				}

				return true;
			}
		}

		/// <summary>
		/// Windows側の表示読込用テキスト変換文字コード
		/// </summary>
		internal Encoding RawEncoding
		{
			get { return this.rawEncoding; }
			set { this.rawEncoding = value; }
		}

		/// <summary>
		/// Windows側の表示読込用テキスト変換文字コード
		/// </summary>
		internal Encoding ResolvedEncoding
		{
			get
			{
				// Falls back from the configured encoding to the raw encoding and finally to
				// Shift_JIS.
				Encoding enc = this.TextEncoding;
				if (enc != null) return enc;
				if (this.rawEncoding != null) return this.rawEncoding;
				return ContextFileHandler.ShiftJisEncoding;
			}
		}

		/// <summary>
		/// 文字列変換型
		/// </summary>
		public Encoding TextEncoding
		{
			get
			{
				// Built lazily from the "TextEncoding" parameter and left null when that parameter
				// is empty.
				if (this.textEncodingCache == null)
				{
					string encoding = this.TextEncodingString;
					if (!String.IsNullOrEmpty(encoding))
					{
						SetEncodingFromName(encoding);
					}
				}
				return this.textEncodingCache;
			}
			set
			{
				this.textEncodingCache = value;
				if (this.textEncodingCache != null)
				{
					// The name is the upper-cased WebName, with "N" appended for a UTF8Encoding
					// other than Encoding.UTF8, e.g. new UTF8Encoding(false) is stored as
					// "UTF-8N", which SetEncodingFromName maps back to UTF-8 without a byte order
					// mark.
					string enc = this.textEncodingCache.WebName.ToUpper();
					if (this.textEncodingCache is UTF8Encoding && this.textEncodingCache != Encoding.UTF8) enc += "N";
					// Setting the name re-runs SetEncodingFromName, so the cache ends up holding
					// the encoding rebuilt from the name.
					this.TextEncodingString = enc;
				}
				else
				{
					this.TextEncodingString = null;
				}
			}
		}

		public string TextEncodingString
		{
			// Stored as the "TextEncoding" extension parameter; the setter also refreshes the
			// cached encoding.
			get { return GetParameter("TextEncoding"); }
			set
			{
				SetParameter("TextEncoding", value);
				SetEncodingFromName(value);
			}
		}

		private void SetEncodingFromName(string encoding)
		{
			if (encoding == null)
			{
				this.textEncodingCache = null;
				return;
			}
			// Names are normalized before matching, e.g. "utf-8" becomes "UTF8", "shift-jis"
			// becomes "SHIFTJIS" and "euc-jp" becomes "EUCJP".
			string codePage = encoding.Trim().ToUpper().Replace("-", "");
			if (String.IsNullOrEmpty(codePage))
			{
				this.textEncodingCache = null;
				return;
			}
			switch (codePage)
			{
				case "SHIFTJIS":
				case "SHIFT_JIS":
					this.textEncodingCache = ContextFileHandler.ShiftJisEncoding;
					break;

				case "ASCII":
					this.textEncodingCache = Encoding.ASCII;
					break;

				case "UNICODE":
					this.textEncodingCache = Encoding.Unicode;
					break;

				case "UTF7":
					this.textEncodingCache = Encoding.UTF7;
					break;

				case "UTF32":
					this.textEncodingCache = Encoding.UTF32;
					break;

				case "EUCJP":
					this.textEncodingCache = Encoding.GetEncoding("EUC-JP");
					break;

				case "UTF8":
					this.textEncodingCache = Encoding.UTF8;
					break;

				case "UTF8N":
					this.textEncodingCache = new UTF8Encoding(false);
					break;

				default:
					// Unmatched names are passed unchanged to Encoding.GetEncoding, which throws
					// for a name it does not know.
					this.textEncodingCache = Encoding.GetEncoding(encoding);
					break;
			}
		}

		/// <summary>読み取り処理で障害があったか</summary>
		public bool HasError
		{
			get { return this.hasError; }
			set { this.hasError = value; }
		}

		/// <summary>指定のデータの状態（変更・読出し等）をキャンセルする。</summary>
		public void CancelFlag(ContextData record) { this.ClearFlag(record, 0); }

		/// <summary>指定の時に更新されたレコード以外でのみ指定のデータの状態（変更・読出し等）をキャンセルする。</summary>
		public void ClearFlag(ContextData record, uint startTick)
		{
			// A record from another context of the same entity is mapped to this context's record,
			// by key value or by element when the key is empty, and cleared there; records of
			// unrelated contexts are ignored.
			if (record.Context != this.context)
			{
				Entity entity = record.Context.EntityClass;
				if (entity != null && entity.Contexts.Contains(this.context))
				{
					ContextData data;
					object keyValue = record.GetKeyValue();
					if (Model.IsNullOrEmpty(keyValue))
					{
						data = this.context.FindRecord(record.Element);
					}
					else
					{
						data = this.context[keyValue];
					}
					if (data != null) this.ClearFlag(data, startTick);
				}
				return;
			}
			// writeTick stays 0 when the record is not being written, so such a record is always
			// cleared.
			uint writeTick;
			if (this.writingTicks.TryGetValue(record, out writeTick))
			{
				this.UnflagWriting(record);
			}
			this.dataFlags.Remove(record);
			// A record whose writing tick is after the start tick changed while it was being
			// written, so it is flagged Updated again instead of cleared, e.g. start tick 10 with
			// writing tick 12 re-flags it, and writing tick 8 clears it.
			if (writeTick <= startTick || startTick == 0)
			{
				record.ClearFlagsBefore(writeTick);
				return;
			}
			this.FlagUpdated(record);
		}

		internal void RefreshTargets()
		{
			// Other contexts of the entity whose non-zero view version is older than this
			// context's recompute their target records; this context itself is skipped because its
			// version is not older than itself.
			this.context.GenerateData();

			uint tick = this.context.ViewVersion;
			foreach (Context c in this.context.EntityClass.Contexts)
			{
				if (c.ViewVersion > 0 && c.ViewVersion < tick)
				{
					c.SetTargetRecords();
				}
			}
		}

		/// <summary>更新処理を行う</summary>
		internal bool TryWrite()
		{
			WriteCommand h = new WriteCommand();
			h.connection = this;
			// Platform support and write permission are checked before the write depth is raised.
			bool permission = MainForm.SupportsInputType(this.persistence.InputKind);
			if (!permission) return false;
			if (!IsWritePermitted()) return false;
			this.ChangeWriteDepth(true);
			this.RefreshTargets();
			// On the UI-thread path the result is read from the command after InvokeUI returns;
			// only the direct path lowers the write depth here, in a finally block so a throwing
			// Write still releases it.
			if (persistence.RequireMainThread)
			{
				h.success = false;
				this.project.DataHub.GetService<UIInvokeService>().InvokeUI(new MethodInvoker(h.Execute));
			}
			else
			{
				try
				{
					h.success = persistence.Write(this);
				}
				finally
				{
					this.ChangeWriteDepth(false);
				}
			}
			return h.success;
		}

		/// <summary>検索処理を行う</summary>
		internal bool TryRead()
		{
			ReadCommand h = new ReadCommand();
			h.connection = this;
			bool permission = MainForm.SupportsInputType(this.persistence.InputKind);
			if (!permission) return false;
			if (!IsReadPermitted()) return false;
			// Related conditions are set before the filter text is built from them.
			this.context.SetRelatedConditions();
			if (IsReadRelated)
			{
				string cond = this.context.BuildFilterText();
				// No filter text, or one already read, counts as a successful read without
				// reading.
				if (cond == null) return true;
				if (this.readConditions.ContainsKey(cond)) return true;
				// The filter text is recorded before reading, so it stays recorded even if the
				// read then fails.
				this.readConditions.Add(cond, true);
			}
			h.result = false;
			MethodInvoker m = new MethodInvoker(h.Execute);

			if (persistence.RequireMainThread)
			{
				this.project.DataHub.GetService<UIInvokeService>().InvokeUI(m);
			}
			else
			{
				m();
			}
			return h.result;
		}

		/// <summary>削除対象データを主キー（単数）により取得する。</summary>
		internal ContextData FindRemovedByKey(object key)
		{
			// Compares the entity's primary key attribute on each queued record's element, unlike
			// FindRemovedByPrimary, which uses this connection's key properties.
			return this.FindRemovedByAttribute(this.context.EntityClass.PrimaryKey, key);
		}

		/// <summary>削除対象データを指定のアトリビュートにより取得する。</summary>
		private ContextData FindRemovedByAttribute(Entity.Attribute attr, object key)
		{
			ContextData rd = null;
			foreach (ContextData data in this.deletedItems)
			{
				if (data.Element.ValueEquals(attr, key))
				{
					rd = data;
					break;
				}
			}
			return rd;
		}

		/// <summary>削除対象データをコンテキストデータにより取得する。</summary>
		internal ContextData FindRemovedRecord(ContextData data)
		{
			object val = this.GetPrimaryValue(data);
			return this.FindRemovedByPrimary(val);
		}

		internal ContextData FindRemovedByValues(Dictionary<Property, object> bufferRecord)
		{
			object val = this.GetPrimaryValueFromBuffer(bufferRecord);
			return this.FindRemovedByPrimary(val);
		}

		/// <summary>削除対象データを主キーにより取得する。</summary>
		internal ContextData FindRemovedByPrimary(object key)
		{
			ContextData ret = null;
			// Linear scan returning the first queued record whose primary value matches under
			// IsPrimaryEqual.
			foreach (ContextData reck in this.deletedItems)
			{
				object key2 = this.GetPrimaryValue(reck);
				if (this.IsPrimaryEqual(key, key2))
				{
					ret = reck;
					break;
				}
			}
			return ret;
		}

		/// <summary>プライマリキーの値からレコードを取得します</summary>
		/// <param name="keyValue">キー値</param>
		public ContextData GetRecordByPrimary(object keyValue)
		{
			// Empty keys give null; a compound key must be passed as an object[] with at least as
			// many items as key properties, and any other value gives null.
			if (Model.IsNullOrEmpty(keyValue)) return null;

			ContextData ret = null;
			List<Property> primaryList = this.keyProperty.Properties;
			if (primaryList.Count == 1)
			{
				ret = this.context.Search(primaryList[0], keyValue, true);
			}
			else if (keyValue is object[])
			{
				object[] values = (object[])keyValue;
				Dictionary<Property, object> condition = new Dictionary<Property, object>();
				for (int i = 0; i < primaryList.Count; i++)
				{
					condition[primaryList[i]] = values[i];
				}
				List<ContextData> list = this.context.Search(condition, true);
				if (list.Count > 0)
				{
					ret = list[0];
				}
			}
			return ret;
		}

		/// <summary>プライマリキーフィールドが編集可能な場合はその値を更新します</summary>
		/// <param name="record">設定するレコード</param>
		/// <param name="keyValue">値</param>
		public void SetPrimaryValue(ContextData record, object keyValue)
		{
			// Empty values are ignored, and so are compound keys, since PrimaryField is then null.
			if (Model.IsNullOrEmpty(keyValue))
			{
				return;
			}
			Property primary = this.PrimaryField;
			if (primary == null) return;
			// Unless RenumberingPrimary is on, an existing primary value is kept.
			if (this.isExpanded == false)
			{
				if (record.HasValue(primary))
				{
					return;
				}
			}
			record[primary] = keyValue;
		}

		/// <summary>
		/// 主キー値を取得する
		/// </summary>
		/// <param name="record">取得するレコード</param>
		internal object GetPrimaryValue(ContextData record)
		{
			if (this.keyProperty == null) return null;
			List<Property> primaryList = this.keyProperty.Properties;
			// A single key returns the raw value, which may be null; a compound key returns an
			// object[] or null when every part is null, e.g. parts null and 5 give [null, 5].
			if (primaryList.Count == 1)
			{
				return record[primaryList[0]];
			}
			object[] key = new object[primaryList.Count];
			bool isNull = true;
			for (int i = 0; i < primaryList.Count; i++)
			{
				key[i] = record[primaryList[i]];
				if (isNull && key[i] != null) isNull = false;
			}
			if (isNull) return null;
			return key;
		}

		/// <summary>
		/// メモリに記録しておいた更新前のコントロール値を使って主キーを取り出す
		/// </summary>
		/// <param name="record">コントロール値を保持したレコード</param>
		internal object GetPrimaryValueFromBuffer(Dictionary<Property, object> record)
		{
			if (this.keyProperty == null) return null;
			List<Property> primaryList = this.keyProperty.Properties;
			// Unlike GetPrimaryValue, every key property must be present in the buffer or the
			// Dictionary indexer throws, and an all-null compound key still comes back as an
			// array.
			object[] key = new object[primaryList.Count];
			for (int i = 0; i < primaryList.Count; i++)
			{
				key[i] = record[primaryList[i]];
			}
			if (primaryList.Count == 1)
			{
				return key[0];
			}
			else
			{
				return key;
			}
		}

		/// <summary>
		/// 記憶しておいた主キー値を取得する。なければ現在の主キー値を返す。
		/// </summary>
		public object GetStoredPrimaryValues(ContextData record)
		{
			object key;
			if (this.storedPrimaries.TryGetValue(record, out key))
			{
				// A stored non-null key wins over the record's current key.
				if (key != null) return key;
			}
			return GetPrimaryValue(record);
		}

		/// <summary>レコードの現在の主キー値を記憶する</summary>
		/// <param name="record">対象レコード</param>
		public void StorePrimaries(ContextData record)
		{
			// Only records of this context are stored, and a null key leaves any earlier stored
			// key in place.
			if (record.Context != this.context) return;
			object key = GetPrimaryValue(record);
			if (Model.IsNull(key)) return;
			storedPrimaries[record] = key;
		}

		/// <summary>
		/// バッファ値を使って主キーを取り出し記憶する
		/// </summary>
		/// <param name="record">対象レコード</param>
		/// <param name="bufferRecord">コントロール値を保持したバッファ</param>
		internal void StorePrimaries(ContextData record, Dictionary<Property, object> bufferRecord)
		{
			if (record.Context != this.context) return;
			if (this.keyProperty == null) return;
			List<Property> primaryList = this.keyProperty.Properties;
			if (primaryList.Count == 1)
			{
				object val;
				// A single key absent from the buffer stores nothing.
				if (bufferRecord.TryGetValue(primaryList[0], out val))
				{
					storedPrimaries[record] = val;
					return;
				}
			}
			else
			{
				object[] key = new object[primaryList.Count];
				bool isNull = true;
				for (int i = 0; i < primaryList.Count; i++)
				{
					object val;
					// Compound parts missing from the buffer stay null; if every part is null
					// nothing is stored.
					if (bufferRecord.TryGetValue(primaryList[i], out val))
					{
						key[i] = val;
					}
					if (isNull && key[i] != null) isNull = false;
				}
				if (isNull) return;

				storedPrimaries[record] = key;
			}
		}

		/// <summary>
		/// 記憶しておいた主キー値を消去する。
		/// </summary>
		public void RemoveStoredPrimaryValues(ContextData record)
		{
			storedPrimaries.Remove(record);
		}

		/// <summary>
		/// キーの値が等しいかを返す
		/// </summary>
		/// <param name="key1">キー値１</param>
		/// <param name="key2">キー値２</param>
		internal bool IsPrimaryEqual(object key1, object key2)
		{
			// No key means no two values are equal.
			if (this.keyProperty == null) return false;
			List<Property> primaryList = this.keyProperty.Properties;
			if (primaryList.Count == 1)
			{
				return Model.EqualsValue(key1, key2, primaryList[0].DataType);
			}
			object[] keys1 = key1 as object[];
			object[] keys2 = key2 as object[];
			// For a compound key, two non-array values count as equal, while one array and one
			// non-array do not.
			if (keys1 == null || keys2 == null) return keys1 == null && keys2 == null;
			for (int i = 0; i < primaryList.Count; i++)
			{
				// Parts are compared in key order using each property's data type.
				if (!Model.EqualsValue(keys1[i], keys2[i], primaryList[i].DataType)) return false;
			}
			return true;
		}

		/// <summary>データ読出し権限があるかを返す</summary>
		public bool IsReadPermitted()
		{
			// Without a current user group nothing can be read.
			if (this.project.CurrentUserGroup == null) return false;
			return this.project.CurrentUserGroup.CanReadConnection(this);
		}

		/// <summary>データ読出し権限があるかを返す</summary>
		public bool IsReadPermitted(Property property)
		{
			// Hidden columns are never readable, whatever the group allows.
			if (!property.ShowColumn) return false;
			return this.project.CurrentUserGroup.CanReadProperty(property);
		}

		/// <summary>データ出力権限があるかを返す</summary>
		public bool IsWritePermitted()
		{ 
			if (this.project.CurrentUserGroup == null) return false;
			return this.project.CurrentUserGroup.CanWriteConnection(this); 
		}

		/// <summary>データ出力権限があるかを返す</summary>
		public bool IsWritePermitted(Property property)
		{
			// A column must be shown, editable and permitted by the group before it is written.
			if (!property.ShowColumn) return false;
			if (!property.Editable) return false;
			return this.project.CurrentUserGroup.CanWriteProperty(property); 
		}

		internal bool CanUpdateRecords()
		{ return this.project.CurrentUserGroup.CanCreateConnection(this); }

		internal bool CanInsertRecords()
		{ return this.project.CurrentUserGroup.CanDeleteConnection(this); }

		internal bool CanRemoveRecords() { return this.project.CurrentUserGroup.CanExecuteConnection(this); }

		/// <summary>項目拡張のMappingをあらかじめ作成しておく</summary>
		internal void ExtendMappings()
		{
			foreach (Property property in this.context.PropertyList)
			{
				Mapping mapping = property.Mapping;
				if (mapping != null)
				{
					// Mappings not marked as extended lose their extension context; the others get
					// contexts created when either one is missing.
					if (mapping.Extended == 0)
					{
						mapping.ExtendContext = null;
						continue;
					}
					if(mapping.ExtendContext == null || mapping.ExtendContentContext == null)
					{
						this.context.CreateExtendContext(mapping, property);
					}
				}
			}
		}

		internal void SetPrimaryKey(PropertyKey key)
		{
			this.keyProperty = key;
			// A single-property key marks that property as primary; a compound key clears the
			// entity's primary key with null.
			if (key.Properties.Count == 1)
			{
				key.Properties[0].SetAsPrimaryKey();
				return;
			}
			this.context.EntityClass.SetPrimaryKey(null);
		}
		#region -- 参照条件 --

		/// <summary>関連データソースに対して読込みを行う際の条件一式を取得します。</summary>
		public List<FilterCondition> GetConditions()
		{
			ExpressionEvaluator viewer = ExpressionEvaluator.Create(this.context, null);
			List<FilterCondition> ret = new List<FilterCondition>();
			// Related conditions are refreshed first so ConditionList reflects them.
			this.context.SetRelatedConditions();
			foreach (FilterCondition cond in this.context.ConditionList)
			{
				// User-entered and inactive conditions are skipped; the rest have their
				// constraints resolved with the evaluator before being returned.
				if (cond.Occation == FilterCondition.Occasion.ByUser) continue;
				if (cond.Occation == FilterCondition.Occasion.None) continue;
				cond.ResolveConstraints(viewer);
				ret.Add(cond);
			}
			foreach (Relation relation in this.context.relations)
			{
				if (relation.HomeContext != this.context) continue;
				SelectRelation rel = relation as SelectRelation;
				if (rel == null || !rel.HasSelection) continue;

				// For each key pair of a selecting relation homed here, the away values from the
				// away context's view records become an IN or NOT IN condition on the home
				// property, e.g. away values 1, 2 and 3 give home IN (1, 2, 3).
				foreach (Relation.Correspondence c in rel.KeyCorrespondences)
				{
					List<object> obj = new List<object>();
					foreach (ContextData reck in rel.AwayContext.ViewRecordList)
					{
						obj.Add(reck[c.Away]);
					}
					InFilterCondition cond = new InFilterCondition(this.context, FilterCondition.Occasion.ByRelation);
					ConditionOper op = rel.IsInclusive ? ConditionOper.IN : ConditionOper.NotIN;
					cond.ConstrainValues(c.Home, op, ConditionOper.EQ, obj.ToArray());
					ret.Add(cond);
				}
			}
			return ret;
		}
		#endregion -- 参照条件 --

		/// <summary>入力開始TICKを記録</summary>
		internal void MarkReadTick()
		{ this.readTick = Startup.NextSequenceId; }

		/// <summary>出力開始TICKを記録</summary>
		internal void MarkWriteTick()
		{ this.rowLimit = Startup.NextSequenceId; }

		/// <summary>削除対象リストから除く。削除対象でない既存データは削除状態にする。</summary>
		internal void RemoveFromRemoved(ContextData record)
		{
			// A queued record is only taken off the queue; a record not queued and not newly
			// inserted is marked deleted on the entity and its flags are cancelled, while an
			// inserted record not in the queue is left untouched.
			if (this.deletedItems.Contains(record))
			{
				this.deletedItems.Remove(record);
			}
			else
			{
				// 新規データではない場合
				if (!record.IsInserted)
				{
					// レコード削除状態に更新
					this.context.EntityClass.SetDelected(record.Element);
					// フラグを消す
					CancelFlag(record);
				}
			}
		}

		/// <summary>出力対象項目リスト取得</summary>
		public List<Property> GetWriteProperties()
		{
			List<Property> list = new List<Property>();
			List<Property> cols = this.context.PropertyList;
			for (int i = 0; i < cols.Count; i++)
			{
				Property column = cols[i];
				if (this.IsWritePermitted(column))
				{
					column.EnsureMapping();
					list.Add(column);
				}
			}
			return list;
		}

		/// <summary>書込み中 or 消去中</summary>
		internal void ChangeWriteDepth(bool isOutputing)
		{
			if (isOutputing)
			{
				this.pageSize++;
			}
			else
			{
				// Never goes below zero, so an extra decrement is ignored.
				if (this.pageSize > 0) this.pageSize--;
			}
		}

		/// <summary>指定のデータの行フラグを返す</summary>
		internal ContextDataFlags GetDataFlag(ContextData record)
		{
			ContextDataFlags flag;
			if (this.dataFlags.TryGetValue(record, out flag))
			{
				return flag;
			}
			return ContextDataFlags.None;
		}

		/// <summary>指定のデータが追加行フラグかどうかを返す</summary>
		internal bool IsFlaggedInserted(ContextData record)
		{
			ContextDataFlags flag;
			// A missing record leaves the enum's zero value in flag.
			this.dataFlags.TryGetValue(record, out flag);
			return flag == ContextDataFlags.Inserted;
		}

		/// <summary>指定のデータが更新行フラグかどうかを返す</summary>
		internal bool IsFlaggedUpdated(ContextData record)
		{
			ContextDataFlags flag;
			this.dataFlags.TryGetValue(record, out flag);
			return flag == ContextDataFlags.Updated;
		}

		/// <summary>指定のデータに対して追加行を設定する</summary>
		internal void FlagInserted(ContextData record)
		{
			// No-op without write permission; an existing flag is kept, so an Updated record never
			// becomes Inserted.
			if (this.IsWritePermitted() == false) return;
			if (!this.dataFlags.ContainsKey(record))
			{ this.dataFlags[record] = ContextDataFlags.Inserted; }
		}

		/// <summary>指定のデータに対して更新行を設定する</summary>
		internal void FlagUpdated(ContextData record)
		{
			if (this.IsWritePermitted() == false) return;
			// An Inserted flag is kept rather than downgraded to Updated.
			if (!this.dataFlags.ContainsKey(record))
			{
				this.dataFlags[record] = ContextDataFlags.Updated;
			}

			// 出力待ちのフラグは上記が除かれることがあるので更新しておく
			if (this.writingTicks.ContainsKey(record))
			{
				// Refreshing the writing tick makes ClearFlag, after the write finishes, see that
				// the record changed after the write started and flag it again.
				this.writingTicks[record] = Startup.NextSequenceId;
			}
		}

		/// <summary>指定のフラグを持つデータ（追加、更新のいずれか）リストを取得</summary>
		internal List<ContextData> GetFlaggedRecords(ContextDataFlags flag)
		{
			List<ContextData> list = new List<ContextData>(this.dataFlags.Count > 0 ? this.dataFlags.Count : 0);
			// Records already deleted or currently being written are left out.
			lock (this.dataFlags)
			{
				foreach (KeyValuePair<ContextData, ContextDataFlags> item in this.dataFlags)
				{
					if (item.Value == flag)
					{
						ContextData rd = item.Key;
						if (rd.IsDeleted == false && this.IsWriting(rd) == false)
							list.Add(rd);
					}
				}
			}
			return list;
		}

		/// <summary>出力対象データに対して出力直前のTICKを記録</summary>
		internal uint SetWritingTick(ContextData record)
		{
			uint tick = Startup.NextSequenceId;
			this.writingTicks[record] = tick;
			return tick;
		}

		/// <summary>指定のデータが出力中かどうか</summary>
		public bool IsWriting(ContextData record) { return this.writingTicks.ContainsKey(record); }

		/// <summary>指定のデータの出力中フラグを除く</summary>
		public void UnflagWriting(ContextData record) { this.writingTicks.Remove(record); }

		/// <summary>指定のデータ群の出力中フラグを除く</summary>
		internal void UnflagWriting(List<ContextData> list) { foreach (ContextData record in list) { this.writingTicks.Remove(record); } }

		/// <summary>削除対象データと行フラグを消去する</summary>
		internal void ClearRemoved()
		{
			// Pending flags are cleared together with the deletion queue, but writing ticks are
			// kept.
			this.deletedItems.Clear();
			this.dataFlags.Clear();
		}

		/// <summary>このコンテキストの対応データを取得する。</summary>
		internal ContextData ResolveRecord(ContextData data)
		{
			if (data.Context == this.context) return data;
			object val = data.GetKeyValue();
			// A record from another context is mapped by key value and may come back null.
			return this.context[val];
		}

		/// <summary>データを削除対象として登録する</summary>
		internal void AddToRemoved(ContextData record)
		{
			// The pending flag is dropped so the record is not also written as an insert or
			// update; adding the same record twice lists it twice.
			this.dataFlags.Remove(record);
			this.deletedItems.Add(record);
		}

		public override string ToString()
		{
			// Formats as persistence display name, colon, label, then the runtime type name in
			// parentheses.
			return string.Format("{0}:{1}({2})", this.persistence.DisplayName, this.label, this.GetType().Name);
		}

		/// <summary>引数がテキスト型かどうか</summary>
		public static bool IsTextFileType(InputType inputType)
		{
			// Only CSV, TEXT and TSV count as text file types.
			return (inputType == InputType.CSV || inputType == InputType.TEXT || inputType == InputType.TSV);
		}

		/// <summary>全データの出力中フラグを除く</summary>
		internal void ClearWritingTicks() { this.writingTicks.Clear(); }

		/// <summary>全項目の表示・編集を許可し、表示名の重複を回避する</summary>
		internal void NormalizeProperties()
		{
			// Repeated display names get the running count appended, e.g. two columns named "Name"
			// become "Name" and "Name2".
			Dictionary<string, int> existColumn = new Dictionary<string, int>();
			foreach (Property col in this.context.PropertyList)
			{
				// 禁止属性を復元して表示します
				col.Editable = true;
				col.ShowColumn = true;

				// Key値ぶつかりの回避をする
				int count;
				if (existColumn.TryGetValue(col.DisplayName, out count))
				{
					count++;
					col.DisplayName = col.DisplayName + count;
				}
				else
				{
					count = 1;
				}
				existColumn[col.DisplayName] = count;
			}
		}
		#endregion -- メソッド --
	}
}
}
