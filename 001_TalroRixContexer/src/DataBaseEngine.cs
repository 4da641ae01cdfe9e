/*
 * Defines the base for per-DBMS database back ends: a static registry of engine types, factory
 * methods that map a name or enum value to a new concrete instance, and the connection,
 * transaction and SQL-building logic they share. Subclasses supply the connection, command and
 * parameter objects, identifier quoting and schema queries. The base class uses these to build
 * SELECT, CREATE TABLE and ALTER TABLE commands, with placeholders filled from DbParameterPair
 * values. Connection health lives in isCheckConnection, which EnsureOpen updates and ConnectionOk
 * and IsError expose. A transaction is held in the shared transaction field from BeginTransaction
 * until CommitTransaction or RollbackTransaction clears it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Text;
using static TalroRix.Contexer.Model;

namespace TalroRix.Contexer
{
	/// <summary>
	/// Context核が用いる RDB機能のインターフェイス. 個々のDBMSの機能を隠ぺい
	/// </summary>
	public abstract class  DataBaseEngine
	{
		internal static int engineIndex = -1;

		#region static ---------------------------------

		/// <summary>使用可能なエンジンの情報テーブル</summary>
		internal static readonly List<RdbEngineInfo> RegisteredEngines;

		/// <summary>
		/// Describes one selectable engine for the registry, pairing the concrete Type with the id
		/// and display name taken from its attribute.
		/// </summary>
		internal struct RdbEngineInfo
		{
			internal string EngineId;
			internal string EngineDisplayName;
			internal Type EngineType;

			internal RdbEngineInfo(Type typeInfo)
			{
				// Passing false means only an attribute declared directly on the type counts, and
				// only the first match is used; without one, the id becomes "N/A" and the display
				// name a fixed unavailable label.
				object[] attrs = typeInfo.GetCustomAttributes(typeof(RdbEngineNameAttribute), false);
				if (attrs.Length > 0)
				{
					RdbEngineNameAttribute attr = attrs[0] as RdbEngineNameAttribute;
					this.EngineId = attr.Id;
					this.EngineDisplayName = attr.DisplayName;
				}
				else
				{
					this.EngineId = "N/A";
					this.EngineDisplayName = "利用できません";
				}
				// The type is kept even when the attribute is missing, because
				// CreateEngine(string) instantiates registered engines from this field.
				this.EngineType = typeInfo;
			}

			/// <summary>
			/// Returning the display name makes the struct show as that name wherever it is
			/// converted to a string.
			/// </summary>
			public override string ToString()
				=> this.EngineDisplayName;
		}

		/// <summary>
		/// static constructor
		/// </summary>
		static DataBaseEngine()
		{
			// Runs once, before any static member is first used; the order of the Add calls fixes
			// the order that CreateEngine(string) scans when matching an EngineId.
			RegisteredEngines = new List<RdbEngineInfo>();

			// データベース処理の部品を追加するには以下に追加
			DataBaseEngine.RegisteredEngines.Add(new RdbEngineInfo(typeof(MdbEngine)));
			DataBaseEngine.RegisteredEngines.Add(new RdbEngineInfo(typeof(AccDbEngine)));
			DataBaseEngine.RegisteredEngines.Add(new RdbEngineInfo(typeof(StandardSqlEngine)));
			DataBaseEngine.RegisteredEngines.Add(new RdbEngineInfo(typeof(MySqlEngine)));
			DataBaseEngine.RegisteredEngines.Add(new RdbEngineInfo(typeof(SqlServerEngine)));
			DataBaseEngine.RegisteredEngines.Add(new RdbEngineInfo(typeof(OracleEngine)));
		}

		/// <summary>
		/// 機能名からデータベース処理部品を構築し戻す
		/// </summary>
		/// <param name="name">機能名</param>
		/// <returns>新しいインスタンス</returns>
		internal static DataBaseEngine CreateEngine(string name)
		{
			// Five fixed names are compared case-insensitively and routed to the enum overload, so
			// "mysql" and "MySql" both give a MySqlEngine. Any other name must equal a registered
			// EngineId exactly, including case. If nothing matches, an UnavailableEngine carrying
			// the name is returned, so this overload never returns null.
			DataBaseEngine rdb;
			if (String.Compare(name, "MySql", true) == 0)
			{
				rdb = CreateEngine(DataBase.DbmsEngineType.MySQL);
			}
			else if (String.Compare(name, "Mdb", true) == 0)
			{
				rdb = CreateEngine(DataBase.DbmsEngineType.AccessMdb);
			}
			else if (String.Compare(name, "AccDb", true) == 0)
			{
				rdb = CreateEngine(DataBase.DbmsEngineType.Access2007);
			}
			else if (String.Compare(name, "SqlServer", true) == 0)
			{
				rdb = CreateEngine(DataBase.DbmsEngineType.SQLServer);
			}
			else if (String.Compare(name, "Oracle", true) == 0)
			{
				rdb = CreateEngine(DataBase.DbmsEngineType.Oracle);
			}
			else
			{
				rdb = null;
				foreach (RdbEngineInfo engine in DataBaseEngine.RegisteredEngines)
				{
					if (engine.EngineId == name)
					{
						// Activator needs a public parameterless constructor; the "as" cast yields
						// null for a non-engine type, which then falls through to
						// UnavailableEngine.
						rdb = Activator.CreateInstance(engine.EngineType) as DataBaseEngine;
						break;
					}
				}
				if (rdb == null)
				{
					rdb = new UnavailableEngine(name);
				}
			}
			return rdb;
		}

		/// <summary>
		/// データベースエンジンの種類からデータベース処理部品を構築し戻す
		/// </summary>
		/// <param name="engine">データベースエンジン</param>
		/// <returns>新しいインスタンス</returns>
		internal static DataBaseEngine CreateEngine(DataBase.DbmsEngineType engine)
		{
			// Only the six listed enum values produce an engine; any other value reaches the final
			// return null, so callers of this overload must handle null.
			switch (engine)
			{
				case DataBase.DbmsEngineType.AccessMdb:
					return new MdbEngine();
				case DataBase.DbmsEngineType.Access2007:
					return new AccDbEngine();
				case DataBase.DbmsEngineType.MySQL:
					return new MySqlEngine();
				case DataBase.DbmsEngineType.SQLServer:
					return new SqlServerEngine();
				case DataBase.DbmsEngineType.Oracle:
					return new OracleEngine();
				case DataBase.DbmsEngineType.StandardSQL:
					return new StandardSqlEngine();
			}
			return null;
		}

		#endregion

		#region protected member ---------------------------------

		/// <summary>
		/// トランザクション設定
		/// </summary>
		protected DbTransaction transaction = null;

		#endregion

		#region int member  ----------------------------

		/// <summary>
		/// Starts true and turns false when an open attempt fails; it decides both what EnsureOpen
		/// returns and whether EnsureOpen rethrows a failure.
		/// </summary>
		private bool isCheckConnection = true;

		/// <summary>
		/// 属性からエンジン名と表示名を設定する
		/// </summary>
		public DataBaseEngine()
		{
			// GetType() gives the runtime subclass, so each engine takes its name from its own
			// attribute; without one, engineName and displayName stay null.
			object[] attrs = GetType().GetCustomAttributes(typeof(RdbEngineNameAttribute), false);
			if (attrs.Length > 0)
			{
				RdbEngineNameAttribute attr = attrs[0] as RdbEngineNameAttribute;
				this.engineName = attr.Id;
				this.displayName = attr.DisplayName;
			}
		}

		/// <summary>
		/// このデータベースへの接続
		/// </summary>
		public abstract DbConnection DbConnection
		{
			get;
		}
		public abstract string[] GetPrimaryKey(string tableName);
		public abstract object GetFieldValue(DbDataReader dreader, RdbDataTypes type, int ordinal);
		public abstract void SetConnectionString(DataBase dataBase);
		protected abstract DbCommand NewCommand(string query);
		protected abstract DbParameter CreateParameter(int i, object value);
		public abstract List<string> GetTables(DataBase dataBase);
		public abstract RdbFieldInfo[] GetFieldInfo(string tableName, DataBase db);
		public abstract string QuoteTerm(string name);
		/// <summary>
		/// Returns false when there is no connection object. A failed open while the flag is true
		/// clears the flag and rethrows; later failures while it is false are swallowed and return
		/// false. So a lasting outage raises once and then reports quietly. An already-open
		/// connection returns the flag unchanged.
		/// </summary>
		internal virtual bool EnsureOpen()
		{
			if (DbConnection == null)
			{
				return false;
			}
			WaitConnecting();
			if (DbConnection.State != ConnectionState.Open)
			{
				try
				{
					DbConnection.Open();
					WaitConnecting();
					this.isCheckConnection = true;
				}
				catch (Exception e)
				{
					if (this.isCheckConnection)
					{
						this.isCheckConnection = false;
						throw e;
					}
				}
			}
			return this.isCheckConnection;
		}
		/// <summary>
		/// Polls every 100 ms for as long as the state stays Connecting; on a foreground thread it
		/// pumps Windows Forms messages each round so the UI keeps processing events.
		/// </summary>
		private void WaitConnecting()
		{
			System.Threading.Thread thread = System.Threading.Thread.CurrentThread;
			while (DbConnection.State == ConnectionState.Connecting)
			{
				if (!thread.IsBackground)
				{
					System.Windows.Forms.Application.DoEvents();
				}
				System.Threading.Thread.Sleep(100);
			}
		}

		/// <summary>
		/// When the state says Open, a command of just "--" is sent as a probe and any error it
		/// raises is ignored. The state is then read again, and if it is no longer Open, EnsureOpen
		/// tries to reopen.
		/// </summary>
		internal bool CheckConnection()
		{
			if (DbConnection.State == ConnectionState.Open)
			{
				try
				{
					NewCommand("--").ExecuteNonQuery();
				}
				catch (Exception)
				{
				}
			}
			if (DbConnection.State == ConnectionState.Open)
			{
				return true;
			}
			return this.EnsureOpen();
		}

		internal void CloseConnection()
		{
			// Close is called only when the connection is not already closed.
			if (DbConnection.State != ConnectionState.Closed)
			{
				DbConnection.Close();
			}
		}

		internal virtual DbTransaction BeginTransaction(IsolationLevel il)
		{
			// The transaction is stored in the shared field, so CommitTransaction and
			// RollbackTransaction act on it; the parameterless overload below uses ReadCommitted.
			this.transaction = DbConnection.BeginTransaction(il);
			return this.transaction;
		}
		internal DbTransaction BeginTransaction()
		{
			return this.BeginTransaction(IsolationLevel.ReadCommitted);
		}

		/// <summary>
		/// With no active transaction this does nothing but clear the field. If Commit throws, the
		/// field keeps the transaction, so a later RollbackTransaction (as in SetTransaction) can
		/// still act on it.
		/// </summary>
		internal void CommitTransaction()
		{
			if (this.transaction != null)
			{
				this.transaction.Commit();
			}
			this.transaction = null;
		}

		/// <summary>
		/// 接続を開き、トランザクションを開始・確定できることを確かめます。接続は開いたままにします。
		/// 接続やトランザクションに失敗した場合は接続を閉じて例外を投げます。
		/// </summary>
		internal void SetTransaction()
		{
			// EnsureOpen may throw directly or return false; both cases, and any transaction
			// failure, reach the catch, which rolls back whatever is still held and closes the
			// connection before rethrowing.
			try
			{
				if (!EnsureOpen())
				{
					throw new InvalidOperationException("データベースに接続できません。");
				}
				BeginTransaction();
				CommitTransaction();
			}
			catch
			{
				RollbackTransaction();
				CloseConnection();
				throw;
			}
		}

		internal void RollbackTransaction()
		{
			// Checking Connection skips a transaction whose connection reference is already gone;
			// the field is cleared in every case.
			if (this.transaction != null && this.transaction.Connection != null)
			{
				this.transaction.Rollback();
			}
			this.transaction = null;
		}

		#endregion

		/// <summary>このエンジン名</summary>
		private string engineName = null;

		/// <summary>このエンジンの表示名</summary>
		private string displayName = null;

		/// <summary>
		/// Caches the provider's parameter marker format string; it stays null until
		/// GetParameterMark first reads it from the connection schema.
		/// </summary>
		private string parameterMarker = null;

		/// <summary>
		/// 明示的な型名を構築する
		/// </summary>
		/// <param name="rdbDataType">RDB型</param>
		/// <returns>明示的な型名</returns>
		public virtual string GetDataTypeName(RdbDataTypes rdbDataType)
		{
			// The default takes generic names from Model; engines override this for DBMS-specific
			// spellings.
			return Model.GetRdbDataTypeName(rdbDataType);
		}

		/// <summary>
		/// String types get a length suffix: Length 40 gives "(40)", and a Length of 0 or less
		/// falls back to "(10)". Text returns the literal "text". Decimal gets the length plus a
		/// scale of 3, so Length 12 gives "(12,3)" and Length 0 gives "(10,3)". Other types return
		/// the bare name.
		/// </summary>
		internal virtual string GetDataTypeName(Context.Mapping mapping, Context.Property property)
		{
			RdbDataTypes rdbDataType = mapping.RdbDataType;
			string name = this.GetDataTypeName(rdbDataType);
			if (Model.IsStringType(rdbDataType))
			{
				// 文字列データ型: 最大文字数を付加 デフォルトは10
				int maxLength = mapping.Length;
				if (maxLength <= 0)
				{
					maxLength = 10;
				}
				name += $"({maxLength.ToString()})";
			}
			else if (rdbDataType == RdbDataTypes.Text)
			{
				return "text";
			}
			else if (rdbDataType == RdbDataTypes.Decimal)
			{
				// 貨幣型: 最大長と小数点以下桁数を付加 デフォルト: (10, 3)
				int length = mapping.Length;
				if (length <= 0)
				{
					length = 10;
				}
				name += "(" + length.ToString() + ",3)";       // ここの第二引数は 3 固定
			}
			return name;
		}

		/// <summary>
		/// データベースから読み取ったフィールド型を元にContext実行時の型名に変換する
		/// </summary>
		/// <param name="dreader">データベースから読み出し済みのフィールド</param>
		/// <param name="mapping"></param>
		/// <param name="ordinal">フィールドの位置</param>
		/// <returns>実データ</returns>
		public virtual object GetFieldValue(DbDataReader dreader, Context.Mapping mapping, int ordinal)
		{
			// Reduces the mapping to its RdbDataType and defers to the engine's own reader for
			// that type.
			return this.GetFieldValue(dreader, mapping.RdbDataType, ordinal);
		}

		/// <summary>
		/// SELECT文のコマンドに引数とパラメータを設定
		/// </summary>
		/// <param name="query">SELECT文</param>
		/// <param name="valuePairs">値</param>
		/// <returns>SQLのコマンド(Dispose必要)</returns>
		internal DbCommand NewCommand(string query, params DbParameterPair[] valuePairs)
		{
			// With no values the query goes out unchanged, so its braces are never treated as
			// format items.
			if (valuePairs.Length == 0)
			{
				return NewCommand(query);
			}

			// Null is returned when the connection cannot be opened, and callers must check for
			// it.
			if (this.EnsureOpen() == false)
			{
				return null;
			}
			// The query is a composite format string: each {n} becomes the provider's marker for
			// index n. For example, with a marker format of "@{0}", "ID = {0}" becomes "ID = @0".
			string[] markers = new string[valuePairs.Length];
			for (int i = 0; i < valuePairs.Length; i++)
			{
				markers[i] = GetParameterMark(i);
			}
			string fmt = query;
			string q = string.Format(fmt, markers);
			DbCommand cmd = this.NewCommand(q);
			DbParameterCollection parameters = cmd.Parameters;
			// If the engine-created command already holds one parameter per value, those are
			// filled in order. Otherwise the collection is replaced by new parameters from
			// CreateParameter, in value order.
			if (parameters.Count == valuePairs.Length)
			{
				for (int i = 0; i < valuePairs.Length; i++)
				{
					this.SetParameter(parameters[i], valuePairs[i]);
				}
			}
			else
			{
				DbParameter[] parameters1 = new DbParameter[valuePairs.Length];
				for (int i = 0; i < valuePairs.Length; i++)
				{
					DbParameter parameter = CreateParameter(i, valuePairs[i].Value);
					parameters1[i] = parameter;
					SetParameter(parameter, valuePairs[i]);
				}
				parameters.Clear();
				parameters.AddRange(parameters1);
			}
			return cmd;
		}

		/// <summary>
		/// このテーブルで表現される値セットで Where句のコマンドを構築する
		/// </summary>
		/// <param name="tableName">テーブル名</param>
		/// <param name="fields">フィールド名</param>
		/// <param name="term">Where条件式</param>
		/// <param name="valuePairs">値</param>
		/// <returns>Where の コマンド</returns>
		internal DbCommand CreateSelectCommand(string tableName,
			string fields,
			string term,
			params DbParameterPair[] valuePairs)
		{
			// Passes no sub property and zero for both filter numbers.
			return this.CreateSelectCommand(tableName, fields, term, null, 0, 0, valuePairs);
		}

		/// <summary>
		/// このテーブルで表現される値セットで sub property 付き Where句のコマンドを構築する
		/// </summary>
		/// <param name="tableName">テーブル名</param>
		/// <param name="fields">フィールド名</param>
		/// <param name="term">Where条件式</param>
		/// <param name="subProperty">サブプロパティ名</param>
		/// <param name="subFilter">サブプロパティのフィルタ番号</param>
		/// <param name="valuePairs">値配列</param>
		/// <returns>Where の コマンド</returns>
		internal virtual DbCommand CreateSelectCommand(string tableName,
			string fields,
			string term,
			string subProperty,
			int subFilter,
			params DbParameterPair[] valuePairs)
		{
			// The single filter number is passed as both the sub filter and the parent filter.
			return this.CreateSelectCommand(tableName, fields, term, subProperty, subFilter, subFilter, valuePairs);
		}

		/// <summary>
		/// このテーブルで表現される値セットで sub property 付き Where句のコマンドを構築する .
		/// </summary>
		/// <param name="tableName">テーブル名</param>
		/// <param name="fields">フィールド名</param>
		/// <param name="term">Where条件式</param>
		/// <param name="subProperty">サブプロパティ名</param>
		/// <param name="subFilter">サブプロパティ名のフィルタ番号</param>
		/// <param name="parentFilter">親フィルタ番号</param>
		/// <param name="valuePairs">値</param>
		/// <returns>Where の コマンド</returns>
		internal virtual DbCommand CreateSelectCommand(string tableName,
			string fields,
			string term,
			string subProperty,
			int subFilter,
			int parentFilter,
			params DbParameterPair[] valuePairs)
		{
			// Only the table name is quoted; fields and term are inserted verbatim. For example,
			// fields "*" and term "ID = {0}" give "SELECT * FROM <quoted table> WHERE ID = {0}"
			// before NewCommand replaces {0}. An empty or null term omits WHERE.
			var sb = new StringBuilder();
			sb.Append("SELECT " + fields);
			sb.Append(" FROM " + this.QuoteTerm(tableName));
			if (string.IsNullOrEmpty(term) == false)
			{
				sb.Append(" WHERE " + term);
			}

			return this.NewCommand(sb.ToString(), valuePairs);
		}

		protected virtual string GetParameterMark(int i)
		{
			// The format is read from the DataSourceInformation schema once and cached. If the
			// connection cannot open, null is returned and nothing is cached, so the next call
			// tries again.
			if (string.IsNullOrEmpty(this.parameterMarker))
			{
				if (EnsureOpen() == false)
				{
					return null;
				}
				this.parameterMarker = this.DbConnection.GetSchema("DataSourceInformation"
					).Rows[0]["ParameterMarkerFormat"
				].ToString();
			}
			return String.Format(this.parameterMarker, Convert.ToString(i));
		}

		/// <summary>
		/// 表を作成．
		/// </summary>
		/// <param name="context">行の集合を表す</param>
		/// <param name="dataBase">このテーブルを格納するデータベース</param>
		/// <returns>Stringオブジェクトを作成して戻す。</returns>
		internal virtual string BuildCreateTableSql(Context.ConnectionClass context, DataManager dataBase)
		{
			// Each property adds "quoted DisplayName, type, optional NOT NULL", separated by
			// commas. With no properties the result is null. A primary key adds a PRIMARY KEY
			// clause inside the same parentheses, e.g. CREATE TABLE T (A int, B varchar(10),
			// PRIMARY KEY(A)) before quoting and engine type names.
			int count = 0;
			var sb = new StringBuilder();
			sb.Append("CREATE TABLE " + this.QuoteTerm(context.Name) + " (");
			foreach (Context.Property p in context.Context.PropertyList)
			{
				if (count > 0)
				{
					sb.Append(", ");
				}
				count++;
				sb.Append(this.QuoteTerm(p.DisplayName));
				sb.Append(" ");
				var info = p.Mapping;
				sb.Append(this.GetDataTypeName(info, p));
				if (info.NotNull)
				{
					sb.Append(" NOT NULL");
				}
			}

			if (count == 0)
			{
				//プロパティーが無い
				return null;
			}

			if (context.PrimaryKey != null)
			{
				// 主キー追加
				sb.Append(", PRIMARY KEY(");
				var prms = context.PrimaryKey.Properties;
				for (int i = 0; i < prms.Count; i++)
				{
					if (i > 0)
					{
						sb.Append(",");
					}
					sb.Append(this.QuoteTerm(prms[i].DisplayName));
				}
				sb.Append(")");
			}
			sb.Append(")");

			return sb.ToString();
		}

		/// <summary>
		/// テーブルの列を作るか変更するか削除するコマンドを作る
		/// </summary>
		/// <param name="context">テーブル</param>
		/// <param name="dataBase">対象のデータベース</param>
		/// <param name="property">列に相当するProperty. 削除ならnull</param>
		/// <param name="fieldInfo">既存列を参照。新規なら名前が空</param>
		/// <returns>列を変更するコマンド</returns>
		internal virtual DbCommand BuildAlterColumnCommand(Context.ConnectionClass context, DataManager dataBase, Context.Property property, RdbFieldInfo fieldInfo)
		{
			// There are three cases. A null property drops the column named in fieldInfo. An empty
			// fieldInfo name adds the property as a new column. Otherwise the column is modified,
			// unless type, length and nullability already match, in which case null is returned to
			// mean nothing to change. Add and modify both end with NOT NULL or NULL from the
			// mapping.
			StringBuilder cmd = new StringBuilder();
			cmd.Append("ALTER TABLE ");
			cmd.Append(this.QuoteTerm(context.Name));

			if (property == null)
			{
				cmd.Append("DROP COLUMN " + this.QuoteTerm(fieldInfo.Name));
			}
			else
			{
				Context.Mapping mapping = property.Mapping;
				if (string.IsNullOrEmpty(fieldInfo.Name))
				{
					cmd.Append("ADD " + this.QuoteTerm(property.DisplayName) + " " + this.GetDataTypeName(mapping, property));
				}
				else
				{
					if ((fieldInfo.DataType == mapping.RdbDataType)
						&& (fieldInfo.Length == mapping.Length)
						&& (fieldInfo.AllowNull == !mapping.NotNull))
					{
						return null;
					}

					//mySqlのみの文法
					cmd.Append("MODIFY " + this.QuoteTerm(fieldInfo.Name) + " " + this.GetDataTypeName(mapping, property));
				}

				if (mapping.NotNull)
				{
					cmd.Append(" NOT NULL");
				}
				else
				{
					cmd.Append(" NULL");
				}
			}
			cmd.Append(";");
			return this.NewCommand(cmd.ToString());
		}

		/// <summary>
		/// 名前とIDとキーを保持するテーブルを作る
		/// </summary>
		/// <param name="table">作成するテーブル名</param>
		/// <returns>コマンド</returns>
		internal virtual DbCommand CreateKeyValueTableCommand(string table)
		{
			// Builds NAME varchar(30) as primary key, ID using the engine's Int type name, and KEY
			// varchar(30), with every identifier passed through QuoteTerm.
			string type = GetDataTypeName(RdbDataTypes.Int);
			StringBuilder cmd = new StringBuilder("CREATE TABLE " + this.QuoteTerm(table));
			cmd.Append(" (");
			cmd.Append(this.QuoteTerm("NAME") + " varchar(30), ");
			cmd.Append(this.QuoteTerm("ID") + " " + type + ", ");
			cmd.Append(this.QuoteTerm("KEY") + " varchar(30), ");
			cmd.Append("PRIMARY KEY(" + this.QuoteTerm("NAME") + ")");
			cmd.Append(")");
			return this.NewCommand(cmd.ToString());
		}

		/// <summary>
		/// テーブルの存在を確認する
		/// </summary>
		/// <param name="tableName">テーブル名</param>
		/// <param name="database">データベース</param>
		/// <returns>存在したか</returns>
		public virtual bool ExistsTable(string tableName, DataBase database)
		{
			// The match is exact and case-sensitive against the list from GetTables.
			List<string> tables = GetTables(database);
			foreach (string table in tables)
			{
				if (table == tableName)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// パラメータコレクションに値を順に設定する
		/// </summary>
		/// <param name="parameters">値を設定するパラメータ</param>
		/// <param name="valuePair">パラメータに当てる値</param>
		internal void SetParameters(DbParameterCollection parameters, List<DbParameterPair> valuePair)
		{
			// Pairs parameters and values by position; parameters without a value are left as they
			// are, and surplus values are ignored.
			for (int i = 0; i < parameters.Count; i++)
			{
				if (i < valuePair.Count)
				{
					SetParameter(parameters[i], valuePair[i]);
				}
			}
		}

		/// <summary>
		/// 値を持たせた ADO.Netパラメータを得る
		/// </summary>
		/// <param name="parameter">返回値を格納するパラメータ</param>
		/// <param name="pair">パラメータの値</param>
		public virtual void SetParameter(DbParameter parameter, DbParameterPair pair)
		{
			parameter.Value = pair.Value;

			// Only the listed DataTypes set DbType; any other keeps whatever DbType the parameter
			// already had after Value was assigned.
			switch (pair.DataType)
			{
				case DataTypes.DateTime:
					parameter.DbType = DbType.DateTime;
					break;
				case DataTypes.Integer:
					parameter.DbType = DbType.Int32;
					break;
				case DataTypes.Double:
					parameter.DbType = DbType.Double;
					break;

				case DataTypes.Decimal:
					parameter.DbType = DbType.Decimal;
					break;

				case DataTypes.String:
					parameter.DbType = DbType.String;
					break;

				case DataTypes.Boolean:
					parameter.DbType = DbType.Boolean;
					break;

			}
			parameter.SourceColumnNullMapping = true;
		}

		/// <summary>
		/// 与えられたプロパティから、最大値を取得する式を作成する
		/// </summary>
		/// <param name="primary">プロパティ</param>
		/// <returns>最大値を取得する式</returns>
		public virtual string GetLastInsertId(Context.Property primary)
		{
			// The default expression is the current maximum of the key column, e.g. MAX("ID") with
			// quoting, which engines may override.
			return "MAX(" + this.QuoteTerm(primary.DisplayName) + ")";
		}


		//-------------------------------
		/// <summary>直近の接続が正常か</summary>
		internal bool ConnectionOk
		{
			// Setting true again makes the next failed open in EnsureOpen throw instead of being
			// swallowed.
			get { return this.isCheckConnection; }
			set { this.isCheckConnection = value; }
		}
		/// <summary>エンジン名</summary>
		public virtual string EngineName { get { return this.engineName; } }
		/// <summary>表示名</summary>
		public virtual string DisplayName { get { return this.displayName; } }
		/// <summary>データベースファイルの拡張子．主にファイル名のデフォルトに使用</summary>
		public virtual string FileExtention { get { return null; } }
		/// <summary>
		/// ファイルBaseか、どうか
		/// </summary>
		/// <returns>FileExtentionがNullではなければtrue</returns>
		public virtual bool IsFileDataBase { get { return this.FileExtention != null; } }
		/// <summary>直近の接続がエラー状態か</summary>
		public bool IsError { get { return !this.isCheckConnection; } }

		/// <summary>
		/// 常に偽となる SQLの条件式
		/// </summary>
		public virtual string FalseCondition
		{
			// "0 <> 0" is false for every row, so a WHERE built from it returns no rows.
			get
			{
				return "0 <> 0";
			}
		}
	}
}
