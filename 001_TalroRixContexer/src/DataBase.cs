/*
 * Represents a database data source whose connection runs through a DataBaseEngine and whose table
 * layout is cached in a DatabaseSchemaReader. SetEngine installs or reuses an engine, closes any
 * open connection and reapplies the connection string from this source. The reader needs
 * LoadTables called first; until then its lookups return null. Table names load all at once, field
 * information and primary keys are fetched on first request and cached, and each engine access
 * closes the connection again in a finally block.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace TalroRix.Contexer
{
	/// <summary>
	/// データベースデータソースクラスです。
	/// </summary>
	public class DataBase : DataSource
	{
		private DatabaseSchemaReader schemaReader;
		private DataBaseEngine engine;
		private string rawConnectionString;
		private bool isSyncId;
		private string keyTableName;

		/// <summary>
		/// データベースデータソースクラスの新しいインスタンスを初期化します。
		/// </summary>
		/// <param name="name">データソース名称</param>
		internal DataBase( string name ) : base( name )
		{
			// The reader keeps a reference back to this instance and reads its Engine on each
			// call, so a later SetEngine also changes the engine the reader uses.
			schemaReader = new DatabaseSchemaReader( this );
		}

		/// <summary>
		/// データベースエンジン名称を指定してデータベースエンジンを指定します。
		/// </summary>
		/// <param name="engineName">データベースエンジン名称</param>
		internal void SetEngine( string engineName )
		{
			// An engine with the same name is reused, so setting the same name twice keeps one
			// instance; ApplyEngine runs in both cases.
			if (engine == null || engine.EngineName != engineName) {
				engine = DataBaseEngine.CreateEngine( engineName );
			}
			ApplyEngine();
		}
		/// <summary>
		/// データベースエンジンを指定します。
		/// </summary>
		/// <param name="engine">データベースエンジン</param>
		internal void SetEngine( DataBaseEngine engine )
		{
			this.engine = engine;
			ApplyEngine();
		}
		private void ApplyEngine()
		{
			// Without an engine nothing is applied. With one, an open connection is closed before
			// the engine takes its connection string from this source.
			if (engine == null) {
				return;
			}
			if (engine.DbConnection != null && engine.DbConnection.State == ConnectionState.Open) {
				engine.CloseConnection();
			}
			engine.SetConnectionString( this );
		}

		/// <summary>
		/// データベースエンジンを取得します。
		/// </summary>
		internal DataBaseEngine Engine => engine;
		/// <summary>
		/// 有効の状態を取得します。
		/// </summary>
		public override bool IsAvailable => engine != null && engine.DbConnection != null;
		/// <summary>
		/// 接続文字列を取得または設定します。
		/// </summary>
		internal string RawConnectionString {
			get => rawConnectionString;
			set {
				rawConnectionString = value;
			}
		}
		/// <summary>
		/// 戻りキーをID番号の主キーと同期させるかどうかを示す値を取得または設定します。
		/// </summary>
		public bool IsSyncId {
			get => isSyncId;
			set {
				isSyncId = value;
			}
		}

		/// <summary>
		/// 主キー採番管理テーブルの名前を取得または設定します。使わない場合は null です。
		/// </summary>
		internal string KeyTableName {
			get => keyTableName;
			set {
				keyTableName = value;
			}
		}

		/// <summary>
		/// データベースエンジンの種類を取得します。
		/// </summary>
		internal DbmsEngineType EngineType {
			get {
				// Checked type by type in this order; any other engine, or no engine, is reported
				// as StandardSQL.
				if (engine is MdbEngine) {
					return DbmsEngineType.AccessMdb;
				}
				if (engine is AccDbEngine) {
					return DbmsEngineType.Access2007;
				}
				if (engine is MySqlEngine) {
					return DbmsEngineType.MySQL;
				}
				if (engine is SqlServerEngine) {
					return DbmsEngineType.SQLServer;
				}
				if (engine is OracleEngine) {
					return DbmsEngineType.Oracle;
				}
				return DbmsEngineType.StandardSQL;
			}
		}

		/// <summary>
		/// データソースの種別を表す識別名を取得します。
		/// </summary>
		internal override string ConnectionString {
			// Reports the engine's name; assignments are ignored.
			get => engine.EngineName;
			set {
			}
		}

		/// <summary>
		/// 対象データベースの情報を取得します。
		/// </summary>
		internal DatabaseSchemaReader SchemaReader => schemaReader;

		/// <summary>
		/// データソースの種別を表す識別名を取得します。
		/// </summary>
		internal override string ConnectionCaption => @"database";

		/// <summary>
		/// 指定インスタンスのメンバ値をこのインスタンスにクローンします。
		/// </summary>
		/// <param name="ds">複製元<see cref="DataSource"/>オブジェクトを指定します。</param>
		internal override void CopyFrom( DataSource ds )
		{
			base.CopyFrom( ds );
			DataBase _ds = ds as DataBase;
			// Beyond the base members, only the raw connection string and the sync flag are taken
			// from the source.
			rawConnectionString = _ds.rawConnectionString;
			isSyncId = _ds.isSyncId;
		}

		/// <summary>
		/// データベースエラー状態を取得します。
		/// </summary>
		public override bool HasError => engine != null && engine.IsError;
		/// <summary>
		/// データベースエラー状態をリセットします。
		/// </summary>
		public override void ResetError()
		{
			// ResetError and RaiseError both do nothing when no engine is set.
			if (engine != null) {
				engine.ConnectionOk = true;
			}
		}
		/// <summary>
		/// データベースエラー状態をONにします。
		/// </summary>
		public override void RaiseError()
		{
			if (engine != null) {
				engine.ConnectionOk = false;
			}
		}
		/// <summary>
		/// データベースエラー状態への復旧を試行します。
		/// </summary>
		/// <returns>元の状態に戻したかどうか</returns>
		public override bool Retry()
		{
			// Only an engine in error is tried again. The connection is closed even if EnsureOpen
			// throws, and the result is the error state read afterwards.
			if (engine != null && engine.IsError) {
				try {
					engine.EnsureOpen();
				} finally {
					engine.CloseConnection();
				}
			}
			return !engine.IsError;
		}

		/// <summary>
		/// 指定のデータに保存されたデータの一覧を作成します。
		/// </summary>
		/// <param name="persistence">対象データの<see cref="DataPersistence"/>オブジェクトを指定します。</param>
		/// <returns>データ名称一覧を返します。</returns>
		internal override string[] GetStoredNames( DataPersistence persistence )
		{
			// The table list is reloaded on every call. If the connection check fails, names
			// cached by an earlier load are returned, or null when there was none.
			schemaReader.LoadTables();
			return schemaReader.GetTableNames();
		}

		/// <summary>
		/// データベースエンジンの種類を表します。
		/// </summary>
		public enum DbmsEngineType
		{
			/// <summary>Microsoft Access .mdbファイル</summary>
			AccessMdb = 0,
			/// <summary>Microsoft Access .accdbファイル</summary>
			Access2007,
			/// <summary>MySQL</summary>
			MySQL,
			/// <summary>Microsoft SQLServer</summary>
			SQLServer,
			/// <summary>Oracle</summary>
			Oracle,
			/// <summary>スタンダードSQLデータベース</summary>
			StandardSQL
		}
	}

	/// <summary>
	/// 対象データベースの情報です。
	/// </summary>
	internal class DatabaseSchemaReader
	{
		private bool isLoaded;
		private DataBase dataBase;
		/// <summary>
		/// One key per table; a null value means that table's fields or keys have not been fetched
		/// yet.
		/// </summary>
		private readonly Dictionary<string, RdbFieldInfo[]> fieldInfos = new Dictionary<string, RdbFieldInfo[]>();
		private readonly Dictionary<string, string[]> primaryKeys = new Dictionary<string, string[]>();

		/// <summary>
		/// <c>DatabaseSchemaReader</c>クラスの新しいインスタンスを初期化します。
		/// </summary>
		internal DatabaseSchemaReader( DataBase db )
		{
			dataBase = db;
		}

		/// <summary>
		/// 実テーブルの情報を取得し、リストに設定します。
		/// </summary>
		internal void LoadTables()
		{
			DataBaseEngine db = dataBase.Engine;
			try {
				if (!db.CheckConnection()) {
					return;
				}
				// GetTables runs before the caches are cleared, so if it throws the earlier cache
				// stays. Empty names are skipped, and duplicate names collapse into one key.
				List<string> tableList = db.GetTables( dataBase );
				fieldInfos.Clear();
				primaryKeys.Clear();
				foreach (string name in tableList.Where( name => !string.IsNullOrEmpty( name ) )) {
					fieldInfos[name] = null;
					primaryKeys[name] = null;
				}
				isLoaded = true;
			} finally {
				// Runs on the early return after a failed check too.
				db.CloseConnection();
			}
		}
		/// <summary>
		/// 表名の一覧を取得します。
		/// </summary>
		/// <returns>表名の一覧</returns>
		internal string[] GetTableNames()
		{
			if (!isLoaded) {
				return null;
			}
			// Names come in the dictionary's enumeration order.
			string[] list = new string[fieldInfos.Count];
			int i = 0;
			foreach (KeyValuePair<string, RdbFieldInfo[]> pair in fieldInfos) {
				list[i++] = pair.Key;
			}
			return list;
		}
		/// <summary>
		/// 指定表のフィールド名の一覧を取得します。
		/// </summary>
		/// <param name="tableName">表名</param>
		/// <returns>フィールド名の一覧</returns>
		internal string[] GetFieldNames( string tableName )
		{
			if (!isLoaded) {
				return null;
			}
			if (!TryGetFieldInfos( tableName, out RdbFieldInfo[] list )) {
				return null;
			}
			string[] strList = new string[list.Length];
			for (int i = 0; i < list.Length; i++) {
				strList[i] = list[i].Name;
			}
			return strList;
		}
		/// <summary>
		/// 指定表のフィールド情報の一覧を取得します。
		/// </summary>
		/// <param name="tableName">表名</param>
		/// <returns>フィールド情報の一覧</returns>
		internal RdbFieldInfo[] GetFieldInfos( string tableName )
		{
			if (!isLoaded) {
				return null;
			}
			if (TryGetFieldInfos( tableName, out RdbFieldInfo[] array )) {
				return array;
			}
			return null;
		}
		private bool TryGetFieldInfos( string tableName, out RdbFieldInfo[] array )
		{
			// An unknown table returns false. For a table not fetched yet, a failed open or any
			// exception returns false and leaves the entry null, so the next call tries again; an
			// array that is fetched is stored for later calls.
			if (!fieldInfos.TryGetValue( tableName, out array )) {
				return false;
			}
			DataBaseEngine db = dataBase.Engine;
			if (array == null) {
				try {
					if (!db.EnsureOpen()) {
						return false;
					}
					array = db.GetFieldInfo( tableName, dataBase );
				} catch {
					return false;
				} finally {
					db.CloseConnection();
				}
				fieldInfos[tableName] = array;
			}
			return true;
		}
		/// <summary>
		/// 指定表のカラム情報を取得します。
		/// </summary>
		/// <param name="tableName">表名</param>
		/// <param name="columnName">カラム名</param>
		/// <returns>カラム情報</returns>
		internal RdbFieldInfo GetFieldInfo( string tableName, string columnName )
		{
			// When the table or column is not found, a new default RdbFieldInfo is returned
			// instead of null; the first field whose name matches exactly wins.
			RdbFieldInfo ret = new RdbFieldInfo();
			if (isLoaded) {
				if (TryGetFieldInfos( tableName, out RdbFieldInfo[] array )) {
					for (int i = 0; i < array.Length; i++) {
						if (array[i].Name == columnName) {
							ret = array[i];
							break;
						}
					}
				}
			}
			return ret;
		}
		/// <summary>
		/// 指定表の主キー名一覧を取得します。
		/// </summary>
		/// <param name="tableName">表名</param>
		/// <returns>主キー名一覧</returns>
		internal string[] GetPrimaryKeys( string tableName )
		{
			if (!isLoaded) {
				return null;
			}
			if (!primaryKeys.TryGetValue( tableName, out string[] list )) {
				return null;
			}
			// Keys are fetched once per table and then cached. A failed open returns null and
			// stores nothing. Exceptions from GetPrimaryKey are not caught here; the finally block
			// only closes the connection.
			if (list == null) {
				DataBaseEngine db = dataBase.Engine;
				try {
					if (!db.EnsureOpen()) {
						return null;
					}
					list = db.GetPrimaryKey( tableName );
					primaryKeys[tableName] = list;
				} finally {
					db.CloseConnection();
				}
			}
			return list;
		}

		/// <summary>
		/// 指定された名前の表が存在するかどうかを調べます。
		/// </summary>
		/// <param name="tableName">表名</param>
		/// <returns>指定された名前の表が存在するかどうか</returns>
		internal bool HasTable( string tableName )
		{
			// Does not check isLoaded; before the first load the dictionary is empty, so this
			// returns false.
			return fieldInfos.ContainsKey( tableName );
		}
	}
}
