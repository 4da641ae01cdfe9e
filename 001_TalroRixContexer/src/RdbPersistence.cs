/*
 * Moves a context's records between memory and one relational database table. Statements are built
 * through a DataBaseEngine with numbered "{n}" placeholders that match, by position, a list of
 * DbParameterPair values. Write either empties the table and reinserts every view record, or
 * applies only the pending changes: deletes first, then flagged inserts and updates; the
 * per-record sync methods reuse the same insert, update and delete helpers. Read and ReadNewly
 * match each incoming row to an existing record by primary key, reload unmodified records and add
 * new ones, with a timestamp field deciding freshness when data sync is on. Primary values stored
 * after each successful read or write are what later WHERE clauses use, and database commands run
 * while one shared mutex is held.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Text;
using System.Threading;

namespace TalroRix.Contexer
{
	/// <summary>
	/// コンテキストパネルクラスのデータベースへの読み書きクラスです。
	/// </summary>
	class RdbPersistence : DataPersistence
	{
		/// <summary>
		/// Serializes the database work of this instance across threads. Every GetMutex is paired
		/// with a ReleaseMutex in a finally block on the same thread, which a Mutex requires
		/// because it belongs to the thread that acquired it. Ownership is recursive, so a method
		/// already holding it can call EnsureOpen or TryExistKey, which take it again, without
		/// blocking; each nested acquire is released by its own finally.
		/// </summary>
		readonly Mutex dbMutex = new Mutex();

		public RdbPersistence( DataManager manager ) : base( manager )
		{
		}

		/// <summary>
		/// Builds the comma-separated, engine-quoted column list for a SELECT, in the order of
		/// fieldList. The column of the entity's primary-key attribute is always included; any
		/// other property is included only when the connection permits reading it. For properties
		/// ID (primary key), Name and Memo with Memo not readable, the result is the quoted ID and
		/// Name joined by ", ". Readers later take values by column position, so callers index the
		/// result with the same property list.
		/// </summary>
		string GetFieldList( Context.ConnectionClass connection, List<Context.Property> fieldList )
		{
			DataBaseEngine engine = connection.DataBaseSource.Engine;
			StringBuilder fields = new StringBuilder();
			Entity.Attribute primaryAttribute = connection.Context.EntityClass.PrimaryKey;
			foreach ( Context.Property field in fieldList )
			{
				bool isPrimary = false;
				if ( field != null )
				{
					Entity.Attribute attribute = field.Attribute;
					if ( attribute != null && attribute == primaryAttribute )
					{
						isPrimary = true;
					}
				}
				if ( isPrimary || connection.IsReadPermitted( field ) )
				{
					if ( fields.Length > 0 ) fields.Append( ", " );
					fields.Append( engine.QuoteTerm( field.DisplayName ) );
				}
			}
			return fields.ToString();
		}

		/// <summary>
		/// Builds the sort suffix from the context's PendingInserts bindings, each giving a
		/// property and a display mode. The first entry opens with " ORDER BY " (leading space so
		/// it can be appended directly), later entries add ", ", and a Descending mode appends "
		/// DESC". Bindings A ascending and B descending give " ORDER BY A, B DESC" with the names
		/// quoted; no bindings give an empty string.
		/// </summary>
		string MakeOrderByClause( Context context, DataBaseEngine engine )
		{
			StringBuilder orderby = new StringBuilder();
			foreach ( PropertyBinding sort in context.PendingInserts )
			{
				if ( orderby.Length == 0 )
				{
					orderby.Append( " ORDER BY " );
				}
				else
				{
					orderby.Append( ", " );
				}
				orderby.Append( engine.QuoteTerm( sort.Property.DisplayName ) );
				if ( sort.DisplayMode == ContextLayout.SortOrder.Descending )
				{
					orderby.Append( " DESC" );
				}
			}
			return orderby.ToString();
		}

		#region データの書込み

		/// <summary>
		/// CONTEXTの現在のデータをデータベースへ書き込みます。
		/// </summary>
		/// <param name="connection">データの書込み先のコンテキストが属する接続先クラス。</param>
		/// <returns>書き込みに成功した時にtrue。</returns>
		public override bool Write( Context.ConnectionClass connection )
		{
			// Writes the connection's pending changes to its table and reports the inserted,
			// updated and deleted counts. A null or non-RDB connection fails, a connection with no
			// pending changes succeeds without touching the database, and an unavailable source
			// fails.
			if ( connection == null ) return false;
			if ( connection.PersistenceInputType != Context.ConnectionClass.InputType.RDB ) return false;
			if ( !connection.HasPendingChanges ) return true;
			if ( !connection.IsSourceAvailable ) return false;
			DataBaseEngine engine = connection.DataBaseSource.Engine;
			Context context = connection.Context;
			try
			{
				// EnsureOpen may throw as well as return false; a thrown connection error is
				// reported as an alert naming the table, and the write stops before any row is
				// attempted.
				if ( !EnsureOpen( engine ) ) return false;
			}
			catch ( Exception exception )
			{
				NotifyAlart( LocalizedMessage.CreateWithCode( "CTR-23A", "接続できないため、テーブル({0})へ書き出せません。", connection.Name ), engine.DisplayName, context, exception );
				return false;
			}
			// この関数内だけで使用する変数。
			List<ContextData> insertedList = new List<ContextData>();
			List<ContextData> updatedList = new List<ContextData>();
			List<ContextData> deletedList = new List<ContextData>();
			bool ret = true;
			try
			{
				ResetErrorCounter();
				// In transfer mode the whole table is emptied and refilled. When the view holds no
				// records the user is asked to confirm first, since the table would be left empty;
				// declining skips the write and ret stays true.
				if ( connection.IsTransfer )
				{
					if ( context.ViewRecordList.Count > 0
						|| Startup.AskYesNo( (LocalizedMessage)( context.Id + "の内容が一時的にすべて削除されます。よろしいですか?" ), null, "データ書出し", true, "データ書出し" ) )
					{
						ret = WriteForTransfer( connection, engine, insertedList );
					}
				}
				else
				{
					// Deletes run before inserts and updates, and both steps run even when the
					// first fails; either failure makes the result false while the lists still
					// collect what did succeed.
					if ( !WriteDelete( connection, engine, deletedList ) )
					{
						ret = false;
					}
					if ( !WriteStatistic( connection, engine, insertedList, updatedList ) )
					{
						ret = false;
					}
				}
			}
			catch ( Exception exception )
			{
				// Any exception escaping the steps is reported, marks failure and closes the
				// engine connection; the counts of rows already written are still reported below.
				NotifyFail( "CTR-21X", "コンテキスト({place})のデータをデータベースへ書き出せません。", context, exception );
				ret = false;
				engine.CloseConnection();
			}

			// 結果通知
			NotifyResults( context, 0, insertedList.Count, updatedList.Count, deletedList.Count );
			// The write tick is marked whether or not the write succeeded.
			connection.MarkWriteTick();
			return ret;
		}

		/// <summary>
		/// Replaces the table contents with the current view records. Nothing happens, and true is
		/// returned, unless the connection allows both updating and removing records. The table is
		/// first emptied; only when that affected at least one row are the stored primary values of
		/// locally removed records dropped and RemovedList cleared. Each view record is then
		/// inserted with one shared command, taking the mutex per row so other threads can run
		/// between rows; a failed row is reported and the loop continues.
		/// </summary>
		bool WriteForTransfer( Context.ConnectionClass connection, DataBaseEngine engine, List<ContextData> insertedList )
		{
			Context context = connection.Context;
			bool result = true;
			if ( connection.CanUpdateRecords() && connection.CanRemoveRecords() )
			{
				GetMutex();
				try
				{
					// A DELETE with no WHERE clause removes every row of the table while the mutex
					// is held.
					if ( engine.NewCommand( "DELETE FROM " + engine.QuoteTerm( connection.Name ) ).ExecuteNonQuery() > 0 )
					{
						foreach ( ContextData removed in connection.RemovedList.ToArray() )
						{
							connection.RemoveStoredPrimaryValues( removed );
						}
						connection.RemovedList.Clear();
					}
				}
				finally
				{
					dbMutex.ReleaseMutex();
				}
				List<ContextData> records = context.ViewRecordList;
				int count = records.Count;
				// Progress is sized to the record count before the loop and advanced once per
				// record, failed ones included.
				ProgressTracker progress = manager.GetService<NotificationService>().CreateReporter();
				progress.StartProgress( count );
				List<Context.Property> writeProperties = connection.GetWriteProperties();
				Context.Property primaryKeyProperty = GetPrimaryKeyProperty( connection );
				// The insert command is built once and reused; InsertRecord only refills its
				// parameters, so the same writeProperties list must be passed to both. With an
				// empty list the command is null, and InsertRecord returns false before using it.
				DbCommand insertCommand = CreateCommandForInsert( connection, writeProperties );
				for ( int i = 0; i < records.Count; i++ )
				{
					ContextData record = records[ i ];
					progress.AdvanceProgress();
					GetMutex();
					try
					{
						if ( InsertRecord( record, insertCommand, connection, writeProperties, primaryKeyProperty, engine ) )
						{
							insertedList.Add( record );
						}
						else
						{
							NotifyFail( LocalizedMessage.CreateWithCode( "CTR-42F", "「{place}」コンテキストの行({0})を挿入できません。{1}", connection.GetKeyText( record ), record.ErrorDetail ), context );
							result = false;
						}
					}
					catch ( DbException exception )
					{
						record.ErrorDetail = exception.Message;
						NotifyAlart( LocalizedMessage.CreateWithCode( "CTR-43A", "「{place}」コンテキストの行({0})を挿入できません。", connection.GetKeyText( record ) ), engine.DisplayName, context, exception );
						result = false;
					}
					catch ( Exception exception )
					{
						record.ErrorDetail = exception.Message;
						NotifyFail( LocalizedMessage.CreateWithCode( "CTR-43X", "「{place}」コンテキストの行({0})を挿入できません。", connection.GetKeyText( record ) ), context, exception );
						result = false;
					}
					finally
					{
						// UnflagWriting and the release run for every record, whether it was
						// inserted, refused or threw.
						connection.UnflagWriting( record );
						dbMutex.ReleaseMutex();
					}
				}
				progress.EndProgress();
			}
			return result;
		}

		/// <summary>
		/// Picks the property whose value the database may generate on insert: the connection's
		/// PrimaryField when set, otherwise the first property mapped to the Identifier RDB type,
		/// or null when there is none. InsertRecord reads this property back after an insert only
		/// when it is not one of the written columns.
		/// </summary>
		Context.Property GetPrimaryKeyProperty( Context.ConnectionClass connection )
		{
			Context.Property primaryKeyProperty = connection.PrimaryField;
			if ( primaryKeyProperty == null )
			{
				// 主キーが無いケースもあれどidentifierの項目が一つ見つかればそれを主キーと考える
				foreach ( Context.Property property in connection.Context.PropertyList )
				{
					if ( property.Mapping.RdbDataType == Model.RdbDataTypes.Identifier )
					{
						primaryKeyProperty = property;
						break;
					}
				}
			}
			return primaryKeyProperty;
		}

		/// <summary>
		/// Writes the pending inserts and updates counted from the connection's flags. Updates need
		/// a primary key for their WHERE clause, so without one they are reported once and dropped
		/// from the count, while inserts still proceed. Progress covers both kinds: 3 flagged
		/// inserts and 2 flagged updates give a total of 5, or 3 when there is no primary key. Each
		/// record is written under its own mutex hold, and a failure marks the result false without
		/// stopping the loop.
		/// </summary>
		bool WriteStatistic( Context.ConnectionClass connection, DataBaseEngine engine, List<ContextData> insertedList, List<ContextData> updatedList )
		{
			Context context = connection.Context;
			bool result = true;

			// 統計
			int insertCount;
			int updateCount;
			connection.CountFlags( out insertCount, out updateCount );
			if ( updateCount > 0 && connection.PrimaryKey == null )
			{
				// 主キーが設定されていないと既存行を修正できないので、修正は行わない
				NotifyFail( "CTR-35E", "「{place}」コンテキストで主キーが設定されていないため、データベースを修正できません。", context );
				updateCount = 0;
			}
			int allCount = insertCount + updateCount;
			ProgressTracker progress = manager.GetService<NotificationService>().CreateReporter();
			progress.StartProgress( allCount );
			List<Context.Property> writeProperties = connection.GetWriteProperties();

			if ( insertCount > 0 )
			{
				if ( connection.CanUpdateRecords() )
				{
					// One insert command and one key property serve every record in the loop.
					DbCommand command = CreateCommandForInsert( connection, writeProperties );
					List<ContextData> insertList = connection.GetFlaggedRecords( Context.ContextDataFlags.Inserted );
					Context.Property primaryKey = GetPrimaryKeyProperty( connection );    // 主キーのプロパティ。
					foreach ( ContextData record in insertList )
					{
						progress.AdvanceProgress();
						bool isExistKey = false;
						GetMutex();
						try
						{
							// The flag is checked again once the mutex is acquired, since the
							// record may have been written elsewhere while this thread waited;
							// continue still runs the finally, so the writing flag is cleared and
							// the mutex released.
							if ( !connection.IsFlaggedInserted( record ) ) continue;
							if ( InsertRecord( record, command, connection, writeProperties, primaryKey, engine ) )
							{
								insertedList.Add( record );
							}
							else
							{
								NotifyFail( LocalizedMessage.CreateWithCode( "CTR-37F", "「{place}」コンテキストで次の行は、挿入されませんでした。{0}\n理由:{1}", record.GetKeyValue(), record.ErrorDetail ), context );
								result = false;
							}
						}
						catch ( Exception exception )
						{
							// When connection.RenumberingPrimary is set, a failed insert is
							// checked against the table: if a row with the record's key already
							// exists, no error is reported and the record is handed to
							// manager.InsertRecordToSource below. TryExistKey takes the mutex
							// again, which the owning thread may do.
							if ( connection.RenumberingPrimary )
							{
								object key = connection.GetPrimaryValue( record );
								isExistKey = TryExistKey( connection, key ) == KeyExistState.Exist;
							}
							if ( !isExistKey )
							{
								record.ErrorDetail = exception.Message;
								NotifyFail( LocalizedMessage.CreateWithCode( "CTR-38X", "「{place}」コンテキストの行を挿入できません。" ), context, exception );
								result = false;
							}
						}
						finally
						{
							connection.UnflagWriting( record );
							dbMutex.ReleaseMutex();
						}
						// This call sits outside the try, so it runs after the writing flag is
						// cleared and the mutex released.
						if ( isExistKey )
						{
							manager.InsertRecordToSource( record, connection );
						}

					}
				}
				else if ( result )
				{
					NotifyFail( "CTR-48F", "コンテキスト({place})でレコードを挿入する権限がありません。", context );
					result = false;
				}
			}
			if ( updateCount > 0 )
			{
				if ( connection.CanInsertRecords() )
				{
					// Each record flagged Updated goes through UpdateRecord; a DbException is
					// reported as an alert naming the engine, other exceptions as failures, and in
					// both cases the message is kept in the record's ErrorDetail.
					foreach ( ContextData record in connection.GetFlaggedRecords( Context.ContextDataFlags.Updated ) )
					{
						progress.AdvanceProgress();
						GetMutex();
						try
						{
							if ( UpdateRecord( record, connection, engine, writeProperties ) )
							{
								updatedList.Add( record );
							}
							else
							{
								NotifyFail( LocalizedMessage.CreateWithCode( "CTR-39F", "「{place}」コンテキストの行({0})を修正できません。{1}", connection.GetKeyText( record ), record.ErrorDetail ), context );
								result = false;
							}
						}
						catch ( DbException exception )
						{
							record.ErrorDetail = exception.Message;
							NotifyAlart( LocalizedMessage.CreateWithCode( "CTR-40A", "「{place}」コンテキストの行({0})を修正できません。", connection.GetKeyText( record ) ), engine.DisplayName, context, exception );
							result = false;
						}
						catch ( Exception exception )
						{
							record.ErrorDetail = exception.Message;
							NotifyFail( LocalizedMessage.CreateWithCode( "CTR-40X", "「{place}」コンテキストの行({0})を修正できません。", connection.GetKeyText( record ) ), context, exception );
							result = false;
						}
						finally
						{
							connection.UnflagWriting( record );
							dbMutex.ReleaseMutex();
						}
					}
				}
				else if ( result )
				{
					NotifyFail( "CTR-49F", "コンテキスト({place})でレコードを修正する権限がありません。", context );
					result = false;
				}
			}
			progress.EndProgress();
			return result;
		}

		/// <summary>
		/// データベースに新規のデータを挿入します。
		/// </summary>
		/// <param name="record">挿入するデータのデータ。</param>
		/// <param name="command">データの挿入に使用するSQLのDBコマンド。</param>
		/// <param name="connection">書込み先のコンテキストの接続情報。</param>
		/// <param name="writeProperties">書込み対象の項目。</param>
		/// <param name="lastInserProperttId">主キーなど、挿入したあとに取得したい項目のプロパティ名で使用するプロパティ。主キーがある時はコレも主キーが入る。
		/// だから書き戻すときに両方やっちゃうと2回書いてしまう。書かないように気をつけて。</param>
		/// <param name="engine">対象データベースの接続管理クラス。</param>
		/// <returns>挿入に成功した時にTrue。</returns>
		bool InsertRecord( ContextData record, DbCommand command, Context.ConnectionClass connection, List<Context.Property> writeProperties, Context.Property lastInserProperttId, DataBaseEngine engine )
		{
			// Writes one record with an already prepared insert command. The record is stamped and
			// its writing tick set, then one parameter per write property is built in list order,
			// matching the placeholders CreateCommandForInsert numbered from 0. A null value in
			// any primary-key property stops before anything runs, with the reason in ErrorDetail.
			// After a successful insert the generated key may be read back, the record's key
			// values are stored for later WHERE clauses and its dirty flags cleared.
			connection.StampRecord( record );
			// The returned flag bits are cleared only after a successful insert, so a record that
			// fails stays flagged for the next write.
			uint dirtyFlags = connection.SetWritingTick( record );
			int cnt = 0;
			List<DbParameterPair> param = new List<DbParameterPair>();
			for ( int n = 0; n < writeProperties.Count; n++ )
			{
				Context.Property prop = writeProperties[ n ];
				object writeValue = GetPersistenceValue( record, prop );
				// Resetting cnt lets the single check below return false for both a null key value
				// and an empty property list.
				if ( Model.IsNull( writeValue ) && connection.PrimaryKey != null && connection.PrimaryKey.Contains( prop ) )
				{
					record.ErrorDetail = "コンテキスト(" + connection.Context.Id + ")の主キー(" + prop.Id + ")の値が未入力(null値)です。";
					cnt = 0;
					break;
				}
				param.Add( new DbParameterPair( writeValue, prop ) );
				cnt++;
			}
			if ( cnt == 0 ) return false;

			// Fills the reused command's parameter collection with this record's values.
			engine.SetParameters( command.Parameters, param );
			// Any affected row count other than zero counts as inserted.
			if ( command.ExecuteNonQuery() != 0 )
			{
				// The key is fetched back only when it is not among the written columns, so a key
				// the record supplied itself is not set a second time.
				if ( lastInserProperttId != null && !writeProperties.Contains( lastInserProperttId ) )
				{
					LoadLasInsertId( record, lastInserProperttId, connection, engine );
				}
				// Storing the primaries after the key is fetched lets later updates and deletes
				// find the row by the generated key.
				connection.StorePrimaries( record );
				connection.ClearFlag( record, dirtyFlags );
				return true;
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// Reads back a database-generated value after an insert: SELECT with the engine's
		/// last-insert-id expression for the property, FROM the table, taking the first column of
		/// the first row. A null command or null result leaves the record unchanged. For a numeric
		/// key property whose value casts to an int, the value is also passed to the entity's
		/// BumpIdSequence. The value is then set on the record with false as the third argument.
		/// </summary>
		void LoadLasInsertId( ContextData record, Context.Property lastInserProperttId, Context.ConnectionClass connection, DataBaseEngine engine )
		{
			string sql = "SELECT " + engine.GetLastInsertId( lastInserProperttId ) + " FROM " + engine.QuoteTerm( connection.Name );
			System.Data.Common.DbCommand lastInsertIdCmd = engine.NewCommand( sql );
			if ( lastInsertIdCmd == null ) return;

			object value = lastInsertIdCmd.ExecuteScalar();
			if ( Model.IsNull( value ) ) return;

			int keyValue;
			if ( lastInserProperttId.IsKey && Model.IsNumericType( lastInserProperttId.DataType ) && Model.TryCastInt( value, out keyValue ) )
			{
				connection.Context.EntityClass.BumpIdSequence( keyValue );
			}

			record.SetPropertyValue( lastInserProperttId, value, false );
		}

		/// <summary>
		/// Builds a parameterized INSERT with one column and one placeholder per property, in list
		/// order. For properties A, B and C the text is INSERT INTO the quoted table (A, B, C)
		/// VALUES ({0}, {1}, {2}), names quoted; the parameter pairs carry only the property with
		/// null values and are filled per record by InsertRecord. An empty list returns null.
		/// </summary>
		DbCommand CreateCommandForInsert( Context.ConnectionClass connection, List<Context.Property> propertys )
		{
			DataBaseEngine engine = connection.DataBaseSource.Engine;
			int cnt = 0;
			StringBuilder fields = new StringBuilder();
			StringBuilder arguments = new StringBuilder();
			List<DbParameterPair> paramaters = new List<DbParameterPair>();

			// handle normal fields
			for ( int n = 0; n < propertys.Count; n++ )
			{
				Context.Property prop = propertys[ n ];
				if ( cnt > 0 )
				{
					fields.Append( ", " );
					arguments.Append( ", " );
				}
				fields.Append( engine.QuoteTerm( prop.DisplayName ) );
				arguments.Append( "{" + cnt + "}" );
				paramaters.Add( new DbParameterPair( null, prop ) );
				cnt++;
			}
			if ( cnt == 0 ) return null;

			string sqlString = "INSERT INTO " + engine.QuoteTerm( connection.Name ) + " (" + fields + ") VALUES (" + arguments + ")";
			DbCommand command = engine.NewCommand( sqlString, paramaters.ToArray() );
			return command;
		}

		/// <summary>
		/// Writes one changed record with an UPDATE built for it alone. Without a primary key it
		/// fails with the reason in ErrorDetail. Only write-permitted properties are considered,
		/// and of those only formula properties, timestamp attributes and values the record reports
		/// as changed. When none qualify, the record is treated as written: its key values are
		/// stored and flags cleared with no SQL run. The WHERE clause uses the stored primary
		/// values, so a record whose key was edited still targets its old row.
		/// </summary>
		bool UpdateRecord( ContextData record, Context.ConnectionClass connection, DataBaseEngine engine, List<Context.Property> writeProperties )
		{
			if ( connection.PrimaryKey == null )
			{
				record.ErrorDetail = "「" + connection.Context.Id + "」コンテキストで主キーが設定されていないため、データベースを修正できません。";
				return false;
			}

			connection.StampRecord( record );
			uint dirtyFlags = connection.SetWritingTick( record );

			// 更新するデータの準備
			int cnt = 0;
			List<object> updateValues = new List<object>();
			List<Context.Property> updateProperys = new List<Context.Property>();
			for ( int n = 0; n < writeProperties.Count; n++ )
			{
				Context.Property prop = writeProperties[ n ];
				if ( !connection.IsWritePermitted( prop ) ) continue;
				// && binds tighter than ||, so this reads: a formula, or a timestamp attribute, or
				// a changed value.
				if ( prop.Formula != null || prop.Attribute != null && prop.Attribute.IsTimestamp || record.HasChangedValue( prop ) )
				{
					updateProperys.Add( prop );
					object writeValue = GetPersistenceValue( record, prop );
					updateValues.Add( writeValue );
					cnt++;
				}
			}
			if ( cnt == 0 )
			{
				connection.StorePrimaries( record );
				connection.ClearFlag( record, dirtyFlags );
				return true;
			}

			StringBuilder sqlString = new StringBuilder( "UPDATE " + engine.QuoteTerm( connection.Name ) + " SET " );
			List<DbParameterPair> paramaters = new List<DbParameterPair>();
			int cntP = 0;
			bool comma = false;
			for ( int n = 0; n < updateProperys.Count; n++ )
			{
				Context.Property prop = updateProperys[ n ];
				if ( comma )
				{
					sqlString.Append( ", " );
				}
				sqlString.Append( engine.QuoteTerm( prop.DisplayName ) );
				// Null values are written as a literal =NULL rather than a parameter, so
				// placeholder numbers count only non-null values. For A=5, B=null, C="x" with key
				// K, the text becomes SET A={0}, B=NULL, C={1} WHERE K={2}, names quoted.
				if ( Model.IsNull( updateValues[ n ] ) )
				{
					sqlString.Append( "=NULL" );
				}
				else
				{
					sqlString.Append( "={" + cntP + "}" );
					paramaters.Add( new DbParameterPair( updateValues[ n ], prop ) );
					cntP++;
				}
				comma = true;
			}

			sqlString.Append( " WHERE " );
			// cntP is passed by ref so the key placeholders continue after the SET placeholders,
			// and their parameters are appended in the same order.
			DbParameterPair[] updateParameters = AppendStoredPrimaryKeyWhereClause( connection, connection.GetStoredPrimaryValues( record ), sqlString, ref cntP );
			paramaters.AddRange( updateParameters );
			engine.NewCommand( sqlString.ToString(), paramaters.ToArray() ).ExecuteNonQuery();

			// The current key values become the stored ones, so the next update or delete targets
			// the row as now written.
			connection.StorePrimaries( record );
			connection.ClearFlag( record, dirtyFlags );
			return true;
		}

		/// <summary>
		/// データベースへ書き込む値を取得します。null値の時は、マッピングに応じた既定値かDBNullを返します。
		/// </summary>
		object GetPersistenceValue( ContextData record, Context.Property prop )
		{
			// Converts the record's value to the property's type. When the result is null, a NOT
			// NULL mapping gets the default value for its RDB type and any other non-string type
			// gets DBNull.Value; a nullable string type keeps the value the cast returned.
			object value = Model.CastObject( prop, record[ prop ] );
			if ( Model.IsNull( value ) )
			{
				Context.Mapping mapping = prop.Mapping;
				Model.RdbDataTypes rdbType = mapping.RdbDataType;
				if ( mapping.NotNull )
				{
					value = Model.GetRdbDefaultValue( rdbType );
				}
				else if ( !Model.IsStringType( rdbType ) )
				{
					value = DBNull.Value;
				}
			}
			return value;
		}

		/// <summary>
		/// 削除されたデータをデータベースの指定テーブルから削除します。
		/// </summary>
		/// <param name="connection">削除したいデータが入ってるCONTEXTの接続先クラス。</param>
		/// <param name="engine">対象データベースの接続管理クラス。</param>
		/// <param name="recordList">削除した行を受け取るリスト。nullの時は受け取りません。</param>
		/// <returns>すべての削除に成功した時にTrue。</returns>
		bool WriteDelete( Context.ConnectionClass connection, DataBaseEngine engine, List<ContextData> recordList )
		{
			// With nothing removed there is nothing to delete and the step succeeds.
			if ( connection.RemovedCount == 0 ) return true;

			Context context = connection.Context;
			// Missing delete permission is reported, but true is returned, so Write's overall
			// result is not marked failed by this step.
			if ( !connection.CanRemoveRecords() )
			{
				NotifyFail( "CTR-50F", "コンテキスト({place})でレコードを削除する権限がありません。", context );
				return true;
			}

			// removedRecords is the connection's own RemovedList, which DeleteRow shrinks each
			// time it succeeds.
			List<ContextData> removedRecords = connection.RemovedList;
			int removedCount = removedRecords.Count;
			ProgressTracker progress = manager.GetService<NotificationService>().CreateReporter();
			progress.StartProgress( removedCount );

			bool result = true;
			for ( int i = 0; i < removedRecords.Count; i++ )
			{
				progress.AdvanceProgress();
				ContextData record = removedRecords[ i ];
				GetMutex();
				try
				{
					if ( DeleteRow( record, connection, engine ) )
					{
						// A successful DeleteRow removes the record from this same list, so the
						// index steps back to stay on the element that moved into its place. With
						// [a, b, c], deleting a leaves [b, c] and i returns to 0 for b; a failed
						// record stays in the list and the loop moves past it.
						i--;
						if ( recordList != null )
						{
							recordList.Add( record );
						}
					}
					else
					{
						NotifyFail( LocalizedMessage.CreateWithCode( "CTR-01F", "「{place}」コンテキストの行({0})を削除できません。{1}", connection.GetKeyText( record ), record.ErrorDetail ), context );
						result = false;
					}
				}
				catch ( DbException exception )
				{
					record.ErrorDetail = exception.Message;
					NotifyAlart( LocalizedMessage.CreateWithCode( "CTR-41A", "「{place}」コンテキストの行({0})を削除できません。", connection.GetKeyText( record ) ), engine.DisplayName, context, exception );
					result = false;
				}
				catch ( Exception exception )
				{
					record.ErrorDetail = exception.Message;
					NotifyFail( LocalizedMessage.CreateWithCode( "CTR-41X", "「{place}」コンテキストの行({0})を削除できません。", connection.GetKeyText( record ) ), context, exception );
					result = false;
				}
				finally
				{
					dbMutex.ReleaseMutex();
				}
			}
			progress.EndProgress();
			return result;
		}

		/// <summary>
		/// Deletes one row identified by the record's stored primary values. A composite key,
		/// stored as object[], gives one quoted column and placeholder per key property joined with
		/// AND, numbered from 0; a single value uses only the first key property. Only an affected
		/// count of exactly one counts as success; the record then leaves RemovedList and its
		/// stored key values are discarded. Without a primary key nothing runs and the reason goes
		/// to ErrorDetail.
		/// </summary>
		bool DeleteRow( ContextData record, Context.ConnectionClass connection, DataBaseEngine engine )
		{
			if ( connection.PrimaryKey == null )
			{
				record.ErrorDetail = "「{place}」コンテキストに主キーが設定されていないため、削除できません。";
				return false;
			}

			StringBuilder condition = new StringBuilder();
			List<Context.Property> keyProps = connection.PrimaryKey.Properties;
			DbParameterPair[] param = new DbParameterPair[ keyProps.Count ];
			object pkValue = connection.GetStoredPrimaryValues( record );
			if ( pkValue is object[] )
			{
				object[] primaryKeyValues = pkValue as object[];
				for ( int n = 0; n < keyProps.Count; n++ )
				{
					if ( condition.Length > 0 ) condition.Append( " AND " );
					Context.Property p = keyProps[ n ];
					condition.Append( engine.QuoteTerm( p.DisplayName ) + "={" + n + "}" );
					param[ n ] = new DbParameterPair( primaryKeyValues[ n ], p );
				}
			}
			else
			{
				Context.Property p = keyProps[ 0 ];
				condition.Append( engine.QuoteTerm( p.DisplayName ) + "={0}" );
				param[ 0 ] = new DbParameterPair( pkValue, p );
			}

			DbCommand command = engine.NewCommand( "DELETE FROM " + engine.QuoteTerm( connection.Name ) + " WHERE " + condition, param );
			if ( command.ExecuteNonQuery() == 1 )
			{
				connection.RemovedList.Remove( record );
				connection.RemoveStoredPrimaryValues( record );
				return true;
			}
			else
			{
				return false;
			}
		}
		#endregion データの書込み

		#region データベースの存在確認
		/// <summary>
		/// データベース上にコンテキストを取得するテーブルがあるかどうかを調査します。
		/// </summary>
		/// <param name="connection">コンテキスト</param>
		/// <returns></returns>
		public override bool Exists( Context.ConnectionClass connection )
		{
			// Asks the engine whether the connection's table exists. A missing database source
			// throws, and a failed check is rethrown as a new exception carrying the table name
			// and the original message. The connection is closed and the mutex released on every
			// path, so callers open the connection again before further work.
			DataBase database = connection.DataBaseSource;
			if ( database == null ) throw new Exception( "詳細設定で接続先(DSN名)が選択されていません。" );
			DataBaseEngine engine = database.Engine;
			if ( !engine.EnsureOpen() ) return false;

			GetMutex();
			bool successCheckTable = false;
			try
			{
				successCheckTable = engine.ExistsTable( connection.Name, database );
			}
			catch ( Exception exception )
			{
				throw new Exception( "テーブル(" + connection.Name + ")の存在を確認できませんでした。\n" + exception.Message );
			}
			finally
			{
				engine.CloseConnection();
				dbMutex.ReleaseMutex();
			}
			return successCheckTable;
		}
		#endregion データベースの存在確認

		#region データベースへの定義書き出し

		/// <summary>
		/// コンテキストパネルの定義がデータベースに存在していることを確認し、存在しなければ作成します。
		/// </summary>
		/// <param name="connection">コンテキスト。</param>
		/// <returns>コンテキストの定義を書き出せた時にTrue。</returns>
		public override bool ExportDefinition( Context.ConnectionClass connection )
		{
			// Makes the table match the context's properties, for RDB or Awkvs connections whose
			// type the main form supports. Each branch reopens the connection because Exists
			// closes it. For an existing table, the current columns are loaded by name and each
			// property is looked up by its Id; the engine builds an alter command from the
			// property and the found column info, null when none matches, and a null command runs
			// nothing. A missing table is created from the engine's CREATE text. A failing command
			// has its SQL logged and the exception rethrown.
			if ( connection == null ) return false;
			if ( connection.PersistenceInputType != Context.ConnectionClass.InputType.RDB && connection.PersistenceInputType != Context.ConnectionClass.InputType.Awkvs ) return false;
			if ( !MainForm.SupportsInputType( connection.PersistenceInputType ) ) return false;

			bool ret = true;
			DataBase database = connection.DataSource as DataBase;
			if ( database == null ) throw new Exception( "詳細設定で接続先(DSN名)が選択されていません。" );
			DataBaseEngine engine = database.Engine;
			if ( !engine.EnsureOpen() ) return false;
			if ( Exists( connection ) )
			{
				// テーブルが存在している時
				if ( !engine.EnsureOpen() ) return false;
				GetMutex();
				try
				{
					RdbFieldInfo[] tableDef = engine.GetFieldInfo( connection.Name, database );
					Dictionary<string, RdbFieldInfo> fieldDefs = new Dictionary<string, RdbFieldInfo>();
					foreach ( RdbFieldInfo def in tableDef )
					{
						fieldDefs[ def.Name ] = def;
					}
					foreach ( Context.Property property in connection.Context.PropertyList )
					{
						RdbFieldInfo definition;
						if ( fieldDefs.TryGetValue( property.Id, out definition ) )
						{
							fieldDefs.Remove( property.Id );
						}
						WriteLog( "フィールド「" + property.Id + "」を更新しています..." );

						DbCommand sqldata = null;
						try
						{
							sqldata = engine.BuildAlterColumnCommand( connection, manager, property, definition );
							if ( sqldata != null ) sqldata.ExecuteNonQuery();
						}
						catch
						{
							if ( sqldata != null ) WriteLog( sqldata.CommandText );
							throw;
						}
					}
				}
				finally
				{
					engine.CloseConnection();
					dbMutex.ReleaseMutex();
				}
			}
			else
			{
				// テーブルが存在しない時
				if ( !engine.EnsureOpen() ) return false;
				GetMutex();
				DbCommand sqldata = null;
				try
				{
					sqldata = engine.NewCommand( engine.BuildCreateTableSql( connection, manager ) );
					if ( sqldata != null ) sqldata.ExecuteNonQuery();
				}
				catch
				{
					if ( sqldata != null ) WriteLog( sqldata.CommandText );
					throw;
				}
				finally
				{
					engine.CloseConnection();
					dbMutex.ReleaseMutex();
				}
			}
			return ret;
		}

		/// <summary>
		/// 指定のDBにツール独自のキー管理テーブルの作成を試みます。
		/// </summary>
		/// <param name="database">キー管理テーブルを作成するデータベース。</param>
		/// <param name="keyTableName">キー管理テーブルの名前。空の時は既定の名前。</param>
		/// <returns></returns>
		internal bool CreateKeyManagementTable( DataBase database, string keyTableName )
		{
			// Returns false without a database or without the base feature; an empty name falls
			// back to the fixed default. The database's KeyTableName is set only after the command
			// ran without throwing; a failure is reported with the command text logged, and the
			// connection is closed in the finally.
			if ( database == null || !Startup.HasBaseFeature ) return false;
			if ( string.IsNullOrEmpty( keyTableName ) )
			{
				keyTableName = "キー管理";
			}
			DataBaseEngine engine = database.Engine;
			try
			{
				if ( !engine.EnsureOpen() ) return false;
			}
			catch ( Exception ex )
			{
				NotifyFail( LocalizedMessage.CreateWithCode( "CTR-33X", "接続失敗のた、キー管理テーブル({0})を作成できません。", keyTableName ), null, ex );
			}
			DbCommand command = engine.CreateKeyValueTableCommand( keyTableName );
			try
			{
				command.ExecuteNonQuery();
				database.KeyTableName = keyTableName;
			}
			catch ( Exception exception )
			{
				NotifyFail( LocalizedMessage.CreateWithCode( "CTR-20X", "キー管理テーブル({0})を作成できません。", keyTableName ), null, exception );
				WriteLog( command.CommandText );
			}
			finally
			{
				engine.CloseConnection();
			}
			return true;
		}
		#endregion データベースへの定義書き出し

		#region データベースからの読込

		/// <summary>
		/// Counts the rows a read will see by running COUNT through CreateCommand with the same
		/// conditions but no ordering or paging. The counted column is the first primary-key
		/// column, else the first property, else *; in SQL, COUNT of a column counts only its
		/// non-null values. A failure is reported and returns -1, which Read treats as a failed
		/// read.
		/// </summary>
		int QueryRecordCount( Context.ConnectionClass connection, DataBaseEngine engine )
		{
			string countField;
			if ( connection.PrimaryKey != null )
			{
				countField = engine.QuoteTerm( connection.PrimaryKey.First.DisplayName );
			}
			else if ( connection.Context.PropertyList.Count > 0 )
			{
				countField = engine.QuoteTerm( connection.Context.PropertyList[ 0 ].DisplayName );
			}
			else
			{
				countField = "*";
			}
			GetMutex();
			try
			{
				return Model.CastInt( CreateCommand( "COUNT(" + countField + ")", connection, true, false, 0, 0 ).ExecuteScalar() );
			}
			catch ( Exception exception )
			{
				NotifyFail( "CTR-06X", "コンテキスト({place})でテーブルから行数を取得できませんでした。", connection.Context, exception );
				return -1;
			}
			finally
			{
				dbMutex.ReleaseMutex();
			}
		}

		/// <summary>
		/// データベースからコンテキストへ新規にデータを読込みます。
		/// </summary>
		/// <param name="connection">読込みと、読込み先のコンテキストの接続情報。</param>
		/// <returns>読込みに成功した時にTrue。</returns>
		public override bool Read( Context.ConnectionClass connection )
		{
			// Loads the table into the context. Related conditions are set first so the WHERE
			// clause built later reflects them. After the rows are counted, a paged, ordered,
			// filtered SELECT runs; each row is matched to an existing record by primary key and
			// reloaded when that record is unmodified, skipped when it matches a locally removed
			// record, and otherwise added as a new record. Key values are stored for each record
			// whose values were assigned, and afterwards the entity index is rebuilt and the
			// results reported.
			if ( connection == null ) return false;
			if ( connection.PersistenceInputType != Context.ConnectionClass.InputType.RDB ) return false;
			Context context = connection.Context;
			context.SetRelatedConditions();
			ResetErrorCounter();
			if ( !connection.IsSourceAvailable ) return false;

			DataBase database = connection.DataBaseSource;
			DataBaseEngine engine = database.Engine;
			if ( engine.IsError ) return false;

			WriteProgress( database.Id + "へ接続しています..." );
			try
			{
				if ( !EnsureOpen( engine ) ) return false;
			}
			catch ( Exception exception )
			{
				NotifyAlart( LocalizedMessage.CreateWithCode( "CTR-31A", "接続できないため、コンテキスト({place})からデータを読み込めませんでした。" ), engine.DisplayName, connection.Context, exception );
				return false;
			}

			WriteProgress( (string)LocalizedMessage.CreateSystemMessage( 7005, "コンテキスト({place})のレコード数を取得しています..." ), context );
			int count = QueryRecordCount( connection, engine );
			// A failed count closes the connection, clears progress and returns false.
			if ( count == -1 )
			{
				engine.CloseConnection();
				ClearProgress();
				return !( count == -1 );
			}
			// Capacity is raised ahead of time so adding count records does not grow the list
			// repeatedly.
			if ( context.ViewRecordList.Capacity < count )
			{
				context.ViewRecordList.Capacity = count;
			}

			Entity entity = context.EntityClass;
			int added = 0;      // 追加した行数
			int reloaded = 0;   // 既存行を読み直した行数
			int existingCount = context.ViewRecordList.Count;
			// When fewer records are loaded than the table holds, reading starts after them: 100
			// loaded of 250 gives firstIndex 100; otherwise reading starts at 0. CreateCommand
			// passes this and the connection's PageSize to the engine's SELECT.
			int firstIndex = existingCount < count ? existingCount : 0;

			WriteProgress( (string)LocalizedMessage.CreateSystemMessage( 7004, "コンテキスト({place})のデータを要求しています..." ), context );
			bool conditionSet = connection.ConditionSet;
			List<Context.Property> property = connection.GetReadableProperties();
			string fieldList = GetFieldList( connection, property );

			NotificationService service = manager.GetService<NotificationService>();
			ProgressTracker progress = service.CreateReporter();
			GetMutex();
			DbCommand command = CreateCommand( fieldList, connection, true, true, connection.PageSize, firstIndex );
			try
			{
				using ( DbDataReader reader = command.ExecuteReader( CommandBehavior.SequentialAccess ) )
				{
					// Existing records are reset only once the reader is open, so a failing query
					// leaves them as they were.
					ResetRecords( connection );
					service.SetRecordCount( count );
					progress.StartProgress( count );
					WriteProgress( (string)LocalizedMessage.CreateSystemMessage( 7001, "コンテキスト({place})のデータを取得しています..." ), context );

					Dictionary<Context.Property, object> values = new Dictionary<Context.Property, object>();
					// The loop reads at most count rows and stops early when the reader runs out.
					for ( int i = 0; i < count; i++ )
					{
						if ( !reader.Read() ) break;

						values.Clear();
						bool keyUsed = false;
						// FindRecord also fills values with the key columns it read, which
						// AssignReaderRow then skips instead of reading those columns again.
						ContextData record = FindRecord( reader, engine, context, property, values );
						if ( record != null )
						{
							// 存在行の再読込み
							if ( !record.IsModified && AssignReaderRow( reader, connection, record, property, values ) == AssignResult.Assigned )
							{
								keyUsed = true;
								reloaded++;
								if ( conditionSet )
								{
									record.RefreshElement();
								}
							}
						}
						else
						{
							// A row matching a record removed locally is not added back.
							if ( connection.FindRemovedByValues( values ) != null ) continue;

							// 新規の行
							object keyValue = connection.GetPrimaryValueFromBuffer( values );
							object readKey;
							// A missing or composite key cannot serve as a record id, so the
							// entity generates a unique one; a single key value is used as the id
							// directly.
							if ( keyValue == null || keyValue is object[] )
							{
								readKey = entity.GenerateUniqueKey();
							}
							else
							{
								readKey = keyValue;
							}
							record = context.AddDataWithId( readKey, true );
							AssignResult result = AssignReaderRow( reader, connection, record, property, values );
							if ( result == AssignResult.Assigned )
							{
								keyUsed = true;
							}
							else if ( result != AssignResult.NotChanged )
							{
								NotifyFail( "CTR-04F", "主キーの項目へ値を入力できませんでした。 主キー=" + Model.CastString( readKey ) + "(" + i.ToString() + "レコード目)", context );
							}
							added++;
							if ( conditionSet )
							{
								record.DetachFromElement();
							}
						}
						if ( keyUsed )
						{
							connection.StorePrimaries( record );
						}
						progress.AdvanceProgress();
					}
					// After a full read the removed list is emptied and the connection marked
					// filled.
					connection.RemovedList.Clear();
					connection.IsFilled = true;
				}
			}
			catch ( DbException exception )
			{
				NotifyAlart( LocalizedMessage.CreateWithCode( "CTR-07A", "「{place}」コンテキストからデータを読み込めませんでした。" ), engine.DisplayName, connection.Context, exception );
				if ( command != null ) WriteLog( command.CommandText );
			}
			catch ( Exception exception )
			{
				NotifyFail( LocalizedMessage.CreateWithCode( "CTR-07X", "「{place}」コンテキストからデータを読み込めませんでした。" ), connection.Context, exception );
				if ( command != null ) WriteLog( command.CommandText );
				engine.CloseConnection();
			}
			finally
			{
				progress.EndProgress();
				dbMutex.ReleaseMutex();
			}
			// The index is rebuilt once after all rows are added rather than per row.
			entity.RebuildIndex();
			entity.NotifyChanged();
			context.SetTargetRecords();
			ClearProgress();
			NotifyResults( context, added, 0, reloaded, 0 );
			return true;
		}

		// UIスレッドから呼び出されたときは、待機中も画面の処理を続ける
		void GetMutex()
		{
			// A background thread simply blocks. Any other thread polls every 100 milliseconds and
			// calls DoEvents between attempts, which processes queued window messages and so can
			// run other event handlers on this same thread while it waits.
			if ( System.Threading.Thread.CurrentThread.IsBackground )
			{
				dbMutex.WaitOne();
			}
			else
			{
				while ( true )
				{
					if ( dbMutex.WaitOne( 100 ) ) break;
					System.Windows.Forms.Application.DoEvents();
				}
			}
		}

		/// <summary>
		/// Looks up the in-memory record for the current reader row by primary key. Each key column
		/// is read at its property's position in fieldList and stored both in an attribute-keyed
		/// store and in the shared values dictionary. Without a primary key, or when a key column
		/// cannot be read, null is returned, which callers treat as a new row. Without a key index
		/// only a single-column key can be searched, by value; otherwise the entity's key index
		/// builds a query and the first matching record is returned.
		/// </summary>
		ContextData FindRecord( DbDataReader reader, DataBaseEngine engine, Context context, List<Context.Property> fieldList, Dictionary<Context.Property, object> values )
		{
			Entity entity = context.EntityClass;
			Context.PropertyKey primaryKeyClass = context.Connection.PrimaryKey;
			if ( primaryKeyClass == null ) return null;

			AttributeStore keyValues = new AttributeValueStore( entity );
			ContextData record;
			foreach ( Context.Property prop in primaryKeyClass.Properties )
			{
				// 主キーが何番目のフィールドか探して。
				int fieldIndex = fieldList.IndexOf( prop );
				object obj;
				try
				{
					obj = engine.GetFieldValue( reader, prop.Mapping, fieldIndex );
				}
				catch ( Exception exception )
				{
					NotifyFail( LocalizedMessage.CreateWithCode( "CTR-55X", "コンテキスト({place})の「{0}」の値を取得できませんでした。", prop.Id ), context, exception );
					return null;
				}
				keyValues[ prop.Attribute ] = obj;
				values[ prop ] = obj;
			}
			Entity.Index index = primaryKeyClass.Index;
			if ( index == null )
			{
				if ( primaryKeyClass.Properties.Count != 1 ) return null;
				Context.Property prop = primaryKeyClass.First;
				record = context.Search( prop, values[ prop ], true );
			}
			else
			{
				AttributeKey attributeKey = entity.KeyIndex.FindKey( index.Keys, true );
				IKeyedEntry seekValue = entity.CreateQuery( keyValues, attributeKey );
				record = context.FindFirstRecord( seekValue, true );
			}
			return record;
		}

		/// <summary>
		/// データベースへ接続してデータを要求するコマンドを作成します。
		/// </summary>
		/// <param name="fields">取得するフィールドのリスト。</param>
		/// <param name="connection">SQLの発行対象のコンテキストの接続情報。</param>
		/// <param name="isCondition">条件付きで取り出すかどうか。</param>
		/// <param name="isOrder">並び順を要求するかどうか。</param>
		/// <param name="pageSize">一度に取得する行数。</param>
		/// <param name="firstIndex">取得を開始する行のインデックス。</param>
		/// <returns>データを要求するコマンド。</returns>
		DbCommand CreateCommand( string fields, Context.ConnectionClass connection, bool isCondition, bool isOrder, int pageSize, int firstIndex )
		{
			// Builds the SELECT for a read. With isCondition the filter text and its parameters
			// come from ApplyConditions; otherwise the filter is null with no parameters. The sort
			// text comes from MakeOrderByClause only when isOrder is true. The engine assembles
			// the statement from the table name, columns, filter, sort, page size and first index.
			DataBaseEngine engine = connection.DataBaseSource.Engine;
			string whereClause;
			DbParameterPair[] parameters;
			if ( isCondition )
			{
				List<DbParameterPair> arrParms = new List<DbParameterPair>();
				StringBuilder sqlBuilder = new StringBuilder();
				ApplyConditions( connection, engine, arrParms, sqlBuilder );
				whereClause = sqlBuilder.ToString();
				parameters = arrParms.ToArray();
			}
			else
			{
				whereClause = null;
				parameters = new DbParameterPair[ 0 ];
			}
			string orderByClause;
			if ( isOrder )
			{
				orderByClause = MakeOrderByClause( connection.Context, engine );
			}
			else
			{
				orderByClause = null;
			}

			DbCommand command = engine.CreateSelectCommand( connection.Name, fields, whereClause, orderByClause, pageSize, firstIndex, parameters );
			return command;
		}

		/// <summary>
		/// 条件コレクションの内容からWHERE句の文字列を生成して、対応するパラメータを追加します。
		/// </summary>
		/// <param name="parameters">解析後の条件に対応するパラメータの値を返すためのコレクション。</param>
		/// <param name="sql">WHERE句の文字列を受け取るバッファ。</param>
		void ApplyConditions( Context.ConnectionClass connection, DataBaseEngine engine, List<DbParameterPair> parameters, StringBuilder sql )
		{
			// Turns the connection's filter conditions into condition text joined with AND, each
			// made of the quoted column, the operator text and placeholders numbered by the
			// current parameter count, so each number matches its parameter's position in the
			// list. A False operator anywhere discards everything built so far, uses the engine's
			// always-false condition with no parameters and stops.
			foreach ( FilterCondition condition in connection.GetConditions() )
			{
				ConditionOper oper = condition.Operator;
				if ( oper == ConditionOper.False )
				{
					sql.Clear();
					sql.Append( engine.FalseCondition );
					parameters.Clear();
					return;
				}
				if ( sql.Length > 0 ) sql.Append( " AND " );
				Context.Property prop = condition.TargetProperty;
				sql.Append( engine.QuoteTerm( prop.DisplayName ) );
				sql.Append( FilterCondition.GetConditionTypeStringSql( oper ) );
				if ( condition is RangeFilterCondition )
				{
					// A range adds two placeholders joined by AND, minimum then maximum; with no
					// earlier parameters this gives {0} AND {1}.
					RangeFilterCondition rc = condition as RangeFilterCondition;
					sql.Append( "{" + parameters.Count + "}" );
					parameters.Add( DbParameterPair.CreateFor( prop, rc.ConstraintMinValue ) );
					sql.Append( " AND " );//"１００以上２００未満"="1<=a<200"
					sql.Append( "{" + parameters.Count + "}" );
					parameters.Add( DbParameterPair.CreateFor( prop, rc.ConstraintMaxValue ) );
				}
				else if ( condition is InFilterCondition )
				{
					foreach ( object value in ( condition as InFilterCondition ).ConstraintValues )
					{
						sql.Append( "{" + parameters.Count + "}" );
						parameters.Add( DbParameterPair.CreateFor( prop, value ) );
					}
				}
				else if ( condition is ValueFilterCondition )
				{

					object value = ( condition as ValueFilterCondition ).ConstraintValue;
					// A null value turns the condition into IS NULL, which takes no parameter.
					if ( Model.IsNull( value ) ) oper = ConditionOper.Null;
					switch ( oper )
					{
						case ConditionOper.Null:
						case ConditionOper.NotNull:
							// 「IS NULL」と「IS NOT NULL」は値を持たない。
							break;
						case ConditionOper.Like:
						case ConditionOper.NotLike:
							sql.Append( "{" + parameters.Count + "}" );
							// Pattern operators send a string parameter with % wildcards: the
							// value abc becomes %abc% here, abc% for StartWith and %abc for
							// EndWith.
							parameters.Add( new DbParameterPair( "%" + Model.CastString( value ) + "%", Model.DataTypes.String ) );
							break;
						case ConditionOper.StartWith:
							sql.Append( "{" + parameters.Count + "}" );
							parameters.Add( new DbParameterPair( Model.CastString( value ) + "%", Model.DataTypes.String ) );
							break;
						case ConditionOper.EndWith:
							sql.Append( "{" + parameters.Count + "}" );
							parameters.Add( new DbParameterPair( "%" + Model.CastString( value ), Model.DataTypes.String ) );
							break;
						default:
							sql.Append( "{" + parameters.Count + "}" );
							parameters.Add( DbParameterPair.CreateFor( prop, value ) );
							break;
					}
				}
			}
		}

		/// <summary>
		/// 指定のデータベースのレコードの値を、指定の項目リストと並び順が同じフィールドから読込んでデータへ設定します。
		/// </summary>
		/// <param name="reader">レコードセット。</param>
		/// <param name="fieldList">読込みフィールドと並び順が同じ項目のリスト。</param>
		/// <param name="values">読込んだ値が保持される辞書。</param>
		/// <returns>実行の結果</returns>
		AssignResult AssignReaderRow( DbDataReader reader, Context.ConnectionClass connection, ContextData record, List<Context.Property> fieldList, Dictionary<Context.Property, object> values )
		{
			// Copies the current reader row into record, reading columns by position, so fieldList
			// must follow the SELECT's column order; properties already in values, such as key
			// columns from FindRecord, are not read again. A read failure returns Fail. With data
			// sync on, a row whose timestamp is not newer than the record's UpdateTimeStamp
			// assigns nothing and returns NotChanged. Otherwise every value is set, ReadTick
			// copied and the sync stamp taken from the record: stamp 10:00 against row 09:59 gives
			// NotChanged; row 10:05 assigns and the stamp becomes 10:05.
			DataBaseEngine engine = connection.DataBaseSource.Engine;
			int fieldCount = fieldList.Count;
			int recordCount = reader.FieldCount;
			// Stops at whichever is shorter, the property list or the reader's column count.
			for ( int n = 0; n < fieldCount && n < recordCount; n++ )
			{
				Context.Property prop = fieldList[ n ];
				if ( !values.ContainsKey( prop ) )
				{
					Context.Mapping mapping = prop.Mapping;
					object value;
					try
					{
						value = engine.GetFieldValue( reader, mapping, n );
					}
					catch ( Exception exception )
					{
						NotifyFail( LocalizedMessage.CreateWithCode( "CTR-09X", "コンテキスト({place})の「{0}」の値を取得できませんでした。", prop.Id ), connection.Context, exception );
						return AssignResult.Fail;
					}
					try
					{
						values[ prop ] = value;
					}
					catch ( Exception exception )
					{
						// データベースから読み込んできた値のデータ型が、
						// ツールで設定されたデータ型と異なり、
						// キャストできなかったので、失敗。
						ExpressionEvaluator evaluator = ExpressionEvaluator.Create( connection.Context, record, null );
						object value2 = prop.Evaluate( evaluator, true );
						values[ prop ] = value2;
						NotifyFail( LocalizedMessage.CreateWithCode( "CTR-10X", "コンテキスト({place})の「{0}」のデータ型を変換できませんでした。値:{1}", prop.Id, prop.FormulaText ), connection.Context, exception );
						return AssignResult.Fail;
					}
				}
			}
			// 日付同期が有効で、かつ、変更されてない時は、値の設定をキャンセル
			object value3;
			if ( connection.IsDataSync && values.TryGetValue( connection.TimeStampField, out value3 ) && !Model.IsNull( value3 ) && record.UpdateTimeStamp >= Model.CastDateTime( value3 ) )
			{
				return AssignResult.NotChanged;
			}
			bool changed = false;
			foreach ( KeyValuePair<Context.Property, object> pair in values )
			{
				if ( record.SetPropertyValue( pair.Key, pair.Value, true ) == AssignResult.Assigned )
				{
					changed = true;
				}
			}
			// ReadTick is updated even when no value changed.
			record.ReadTick = connection.ReadTick;
			// 日付同期用フィールドが登録されているときは、同期で使用する最終更新時刻を保存
			if ( connection.IsDataSync )
			{
				object vt = record[ connection.TimeStampField ];
				if ( !Model.IsNull( vt ) )
				{
					record.UpdateTimeStamp = Model.CastDateTime( vt );
				}
			}
			if ( !changed ) return AssignResult.NotChanged;
			return AssignResult.Assigned;
		}
		#endregion データベースからの読込

		#region 主キー重複確認
		/// <summary>
		/// 指定の主キーがコンテキストに登録されているか確認を試みます。
		/// </summary>
		/// <param name="connection">接続先のコンテキストの接続情報</param>
		/// <param name="key">確認したい主キーの値</param>
		/// <returns></returns>
		public override KeyExistState TryExistKey( Context.ConnectionClass connection, object key )
		{
			// Checks whether a row with the given key exists in the table. Without an available
			// source or a primary key the result is Failed. A composite key selects every column,
			// a single key only its own column, and reading any row counts as Exist. EnsureOpen
			// takes the mutex again while it is held, which its owning thread may do; every return
			// inside the try still releases through the finally.
			if ( !connection.IsSourceAvailable ) return KeyExistState.Failed;
			DataBaseEngine engine = connection.DataBaseSource.Engine;
			if ( connection.PrimaryKey == null )
			{
				NotifyError( "CTR-02E", "「{place}」コンテキストに主キーが設定されていなため、存在キーが確認できません。", connection.Context );
				return KeyExistState.Failed;
			}

			StringBuilder condition = new StringBuilder();
			int cnt = 0;
			DbParameterPair[] parameters = AppendStoredPrimaryKeyWhereClause( connection, key, condition, ref cnt );

			string listup;
			if ( key is object[] )
			{
				listup = "*";
			}
			else
			{
				Context.Property prop = connection.PrimaryKey.Properties[ 0 ];
				listup = engine.QuoteTerm( prop.DisplayName );
			}
			DbCommand command = null;
			GetMutex();
			try
			{
				if ( !EnsureOpen( engine ) ) return KeyExistState.Failed;

				command = engine.CreateSelectCommand( connection.Name, listup, condition.ToString(), parameters );
				using ( DbDataReader reader = command.ExecuteReader( CommandBehavior.SingleRow ) )
				{
					return reader.Read() ? KeyExistState.Exist : KeyExistState.NotExist;
				}
			}
			catch ( Exception exception )
			{
				NotifyFail( "CTR-11X", "コンテキスト({place})のテーブルで主キー重複チェックができませんでした。", connection.Context, exception );
				if ( command != null ) WriteLog( command.CommandText );
				engine.CloseConnection();
				return KeyExistState.Failed;
			}
			finally
			{
				dbMutex.ReleaseMutex();
			}
		}

		/// <summary>
		/// Appends key conditions for key to sqlText and returns the matching parameters in the
		/// same order. Placeholders start at the caller's counter, which advances by ref, so the
		/// text can follow other placeholders. A composite key (object[]) adds one column condition
		/// per key property joined with AND: with cnt 2 and keys A and B the text gains A={2} AND
		/// B={3} and cnt ends at 4. A single value uses only the first key property.
		/// </summary>
		DbParameterPair[] AppendStoredPrimaryKeyWhereClause( Context.ConnectionClass connection, object key, StringBuilder sqlText, ref int cnt )
		{
			DbParameterPair[] parameters;
			DataBaseEngine engine = connection.DataBaseSource.Engine;
			if ( key is object[] )
			{
				// 複数キーの主キー設定
				object[] values = key as object[];
				List<Context.Property> props = connection.PrimaryKey.Properties;
				parameters = new DbParameterPair[ props.Count ];
				for ( int n = 0; n < props.Count || n < values.Length; n++ )
				{
					if ( n > 0 ) sqlText.Append( " AND " );
					Context.Property prop = props[ n ];
					sqlText.Append( engine.QuoteTerm( prop.DisplayName ) + "={" + cnt + "}" );
					cnt++;
					parameters[ n ] = new DbParameterPair( values[ n ], prop );
				}
			}
			else
			{
				Context.Property prop = connection.PrimaryKey.Properties[ 0 ];
				sqlText.Append( engine.QuoteTerm( prop.DisplayName ) + "={" + cnt + "}" );
				parameters = new DbParameterPair[ 1 ];
				parameters[ 0 ] = new DbParameterPair( key, prop );
				cnt++;
			}
			return parameters;
		}

		#endregion 主キー重複確認

		#region 最新データ確認
		/// <summary>
		/// 指定のレコードの最新のデータベースのレコードの内容を確認して、最新ならレコードの内容を設定して返します。
		/// </summary>
		/// <param name="record">指定のレコード。</param>
		/// <param name="connection">データベースを使用するコンテキストの接続先クラス。</param>
		/// <returns>データベース上で更新されていたならデータを入れて返します。エラーなどでなかった場合はNothingを返します。</returns>
		public override ContextData GetLatestContextData( ContextData record, Context.ConnectionClass connection )
		{
			// Returns a new record filled from the database when the row for this record's stored
			// key has a newer timestamp than record.UpdateTimeStamp, and null otherwise. Only RDB
			// connections with an available source, a primary key and data sync take part. The key
			// condition has the same form as in DeleteRow. The timestamp is read at the reader
			// column whose index equals its position in the readable property list. Errors are
			// reported, the SQL logged, the connection closed and null returned.
			if ( connection.PersistenceInputType != Context.ConnectionClass.InputType.RDB ||
				!connection.IsSourceAvailable || connection.PrimaryKey == null || !connection.IsDataSync ) return null;
			DataBaseEngine engine = connection.DataBaseSource.Engine;
			if ( engine.IsError ) return null;

			// 複数キーの主キー設定
			List<Context.Property> keyProps = connection.PrimaryKey.Properties;
			StringBuilder condition = new StringBuilder();
			DbParameterPair[] param = new DbParameterPair[ keyProps.Count ];
			object keyValue = connection.GetStoredPrimaryValues( record );
			if ( keyValue is object[] )
			{
				object[] values = keyValue as object[];
				for ( int n = 0; n < keyProps.Count; n++ )
				{
					if ( condition.Length > 0 ) condition.Append( " AND " );
					Context.Property prop = keyProps[ n ];
					condition.Append( engine.QuoteTerm( prop.DisplayName ) + "={" + n + "}" );
					param[ n ] = new DbParameterPair( values[ n ], prop );
				}
			}
			else
			{
				Context.Property prop = keyProps[ 0 ];
				condition.Append( engine.QuoteTerm( prop.DisplayName ) + "={0}" );
				param[ 0 ] = new DbParameterPair( keyValue, prop );
			}

			List<Context.Property> fieldList = connection.GetReadableProperties();
			int tsfld = fieldList.IndexOf( connection.TimeStampField );
			if ( tsfld == -1 )
			{
				NotifyError( "CTR-53E", "「{place}」コンテキストのフィールド設定で日時同期フィールドが設定されていません。", connection.Context );
				return null;
			}

			try
			{
				if ( !EnsureOpen( engine ) ) return null;
			}
			catch ( Exception exception )
			{
				NotifyAlart( LocalizedMessage.CreateWithCode( "CTR-30A", "接続できないため、テーブル(" + connection.Name + ")へのデータ同期に失敗しました。" ), engine.DisplayName, connection.Context, exception );
				return null;
			}
			DbCommand command = null;
			GetMutex();
			try
			{
				command = engine.CreateSelectCommand( connection.Name, GetFieldList( connection, fieldList ), condition.ToString(), param );
				using ( DbDataReader reader = command.ExecuteReader( CommandBehavior.SingleRow ) )
				{
					if ( !reader.Read() ) return null;

					if ( reader.IsDBNull( tsfld ) ) return null;
					object value = reader.GetValue( tsfld );
					if ( Model.IsNull( value ) ) return null;
					// The direct cast throws for a value that is not a DateTime; the catch below
					// reports it and null is returned.
					DateTime tstamp = (DateTime)value;
					if ( record.UpdateTimeStamp < tstamp )
					{
						// データベースが更新されてるみたいなので、更新する
						ContextData result = connection.Context.CreateData();
						Dictionary<Context.Property, object> values = new Dictionary<Context.Property, object>();
						// The returned record comes from CreateData and is not the one passed in.
						if ( AssignReaderRow( reader, connection, result, fieldList, values ) == AssignResult.Assigned )
						{
							return result;
						}
					}
				}
			}
			catch ( Exception exception )
			{
				NotifyFail( LocalizedMessage.CreateWithCode( "CTR-12X", "データベースのテーブル({0})へのデータ同期に失敗しました。", connection.Name ), connection.Context, exception );
				if ( command != null ) WriteLog( command.CommandText );
				engine.CloseConnection();
			}
			finally
			{
				dbMutex.ReleaseMutex();
			}
			return null;
		}
		#endregion 最新データ確認

		#region 主キーの入出力
		/// <summary>
		/// 引数で指定されたID値をデータベースへ書き込みます。
		/// </summary>
		/// <param name="autoNumber">書き込みたい値。</param>
		/// <param name="key">書き込みたいキーの値。</param>
		/// <param name="connection">出力するデータベースへの接続先のコンテキストの接続情報。</param>
		/// <returns>成功した時はTrue、失敗した時はFalse。</returns>
		public override bool WriteLatestAutoNumber( int autoNumber, object key, Context.ConnectionClass connection )
		{
			// Stores the latest auto number and key for this connection in the key-management
			// table, which has ID, KEY and NAME columns with one row per connection name. It runs
			// only when key sync is enabled. Inside a RepeatableRead transaction the row for the
			// connection name is looked up, updated when found or inserted otherwise, and the
			// transaction committed. Any failure rolls back, closes the connection and returns
			// false.
			if ( !connection.EnableSyncKey ) return false;

			DataBase database = connection.DataBaseSource;
			DataBaseEngine engine = database.Engine;
			try
			{
				if ( !engine.EnsureOpen() ) return false;
			}
			catch ( Exception ex )
			{
				NotifyFail( "CTR-29X", "接続失敗のため、データベース(" + database.Id + ")から主キーの書き込みに失敗しました。", connection.Context, ex );
				return false;
			}
			GetMutex();
			try
			{
				engine.BeginTransaction( IsolationLevel.RepeatableRead );
				const string namei = "ID";
				const string namek = "KEY";
				const string namen = "NAME";
				string fields = engine.QuoteTerm( namei ) + ", " + engine.QuoteTerm( namek );
				bool exists;
				DbCommand afList;
				using ( DbDataReader reader = engine.CreateSelectCommand( database.KeyTableName, fields, engine.QuoteTerm( namen ) + "={0}", new DbParameterPair[] { new DbParameterPair( connection.Name, Model.DataTypes.String ) } ).ExecuteReader( CommandBehavior.SingleRow ) )
				{
					exists = reader.Read();
					// The reader is closed before the UPDATE or INSERT runs on the same
					// connection.
					if ( !reader.IsClosed ) reader.Close();
				}

				if ( exists )
				{
					afList = engine.NewCommand( "UPDATE " + engine.QuoteTerm( database.KeyTableName ) + " SET "
										 + engine.QuoteTerm( namei ) + "={0}, "
										 + engine.QuoteTerm( namek ) + "={1} "
										 + "WHERE " + engine.QuoteTerm( namen ) + "={2}",
											new DbParameterPair( autoNumber, Model.DataTypes.Integer ),
											new DbParameterPair( key, Model.DataTypes.String ),
											new DbParameterPair( connection.Name, Model.DataTypes.String )
										 );
				}
				else
				{
					afList = engine.NewCommand( "INSERT INTO " + engine.QuoteTerm( database.KeyTableName ) + " (" + engine.QuoteTerm( namei ) + ", " + engine.QuoteTerm( namek ) + ", " + engine.QuoteTerm( namen ) + ") VALUES ({0}, {1}, {2})",
											new DbParameterPair( autoNumber, Model.DataTypes.Integer ),
											new DbParameterPair( key, Model.DataTypes.String ),
											new DbParameterPair( connection.Name, Model.DataTypes.String )
										 );
				}
				afList.ExecuteNonQuery();
				engine.CommitTransaction();
				return true;
			}
			catch ( Exception exception )
			{
				NotifyFail( LocalizedMessage.CreateWithCode( "CTR-13X", "データベース({0})からキーの書き込みに失敗しました。", database.Id ), connection.Context, exception );
				engine.RollbackTransaction();
				engine.CloseConnection();
				return false;
			}
			finally
			{
				dbMutex.ReleaseMutex();
			}
		}
		/// <summary>
		///	接続先のデータベースのキー管理テーブルからIDを読み取り、エンティティの採番へ反映します。
		/// </summary>
		/// <param name="connection">対象となるコンテキストの接続情報</param>
		/// <param name="entity">採番を反映するエンティティ</param>
		/// <returns>読み取ったIDを反映できた時にTrue。</returns>
		public override bool ReadLatestAutoNumber( Context.ConnectionClass connection, Entity entity )
		{
			// Reads the ID stored for this connection's name in the key-management table and
			// passes it to entity.BumpIdSequence. Returns true only when a row exists and
			// BumpIdSequence returns true; a missing row commits and returns false. Needs an RDB
			// connection, an available source and a key table name. A DbException rolls back
			// without closing the connection, while other exceptions also close it.
			if ( connection.PersistenceInputType != Context.ConnectionClass.InputType.RDB ) return false;
			if ( !connection.IsSourceAvailable ) return false;

			DataBase database = connection.DataBaseSource;
			DataBaseEngine engine = database.Engine;
			if ( database.KeyTableName == null ) return false;

			try
			{
				if ( !engine.EnsureOpen() ) return false;
			}
			catch ( Exception ex )
			{
				NotifyFail( "CTR-28X", "接続失敗のため、データベース(" + database.Id + ")から主キーの取得に失敗しました。", connection.Context, ex );
				return false;
			}
			GetMutex();
			try
			{
				engine.BeginTransaction( IsolationLevel.RepeatableRead );

				const string namei = "ID";
				const string namek = "KEY";
				const string namen = "NAME";
				bool result = false;

				DbCommand command = engine.NewCommand( "SELECT " + engine.QuoteTerm( namei ) + ", " + engine.QuoteTerm( namek )
								 + " FROM " + engine.QuoteTerm( database.KeyTableName )
								 + " WHERE " + engine.QuoteTerm( namen ) + "={0}", new DbParameterPair( connection.Name, Model.DataTypes.String ) );
				int keyValue = 0;
				using ( DbDataReader reader = command.ExecuteReader( CommandBehavior.SingleRow ) )
				{
					if ( reader.Read() )
					{
						object value = reader.GetValue( 0 );
						if ( value != null )
						{
							keyValue = Model.CastInt( value );
							if ( entity.BumpIdSequence( keyValue ) )
							{
								result = true;
							}
						}
					}
					if ( !reader.IsClosed ) reader.Close();
					engine.CommitTransaction();
				}
				return result;
			}
			catch ( DbException exception )
			{
				NotifyAlart( LocalizedMessage.CreateWithCode( "CTR-14A", "データベース({0})からキーの読み込みに失敗しました。", database.Id ), database.DisplayName, connection.Context, exception );
				engine.RollbackTransaction();
				return false;
			}
			catch ( Exception exception )
			{
				NotifyFail( LocalizedMessage.CreateWithCode( "CTR-14X", "データベース({0})からキーの読み込みに失敗しました。", database.Id ), connection.Context, exception );
				engine.RollbackTransaction();
				engine.CloseConnection();
				return false;
			}
			finally
			{
				dbMutex.ReleaseMutex();
			}
		}
		#endregion 主キーの入出力

		#region 日付情報を元にした取込
		/// <summary>
		/// 日付情報を元に、指定のコンテキストへデータベースから新しいデータを追加します。
		/// </summary>
		/// <param name="connection">追加する対象のコンテキストの接続情報。</param>
		public override int ReadNewly( Context.ConnectionClass connection )
		{
			// Pulls in rows whose timestamp field is later than the connection's
			// LatestReadTimeStamp and returns how many records were reloaded or added. Requires an
			// RDB connection, an available source, a primary key and data sync, else returns 0.
			// Matching follows Read, but the query has no other conditions, ordering or paging,
			// locally modified records are skipped outright, and each record whose values changed
			// is saved to its element and has its key values stored at once. The context is
			// touched once if any record changed.
			if ( connection.PersistenceInputType != Context.ConnectionClass.InputType.RDB || !connection.IsSourceAvailable || connection.PrimaryKey == null || !connection.IsDataSync ) return 0;
			DataBaseEngine engine = connection.DataBaseSource.Engine;
			Context context = connection.Context;

			try
			{
				if ( !EnsureOpen( engine ) ) return 0;
			}
			catch ( Exception exception )
			{
				NotifyAlart( LocalizedMessage.CreateWithCode( "CTR-27A", "接続できないため、テーブル({0})へのデータ同期確認に失敗しました。", connection.Name ), engine.DisplayName, context, exception );
				return 0;
			}

			List<Context.Property> property = connection.GetReadableProperties();
			// With no readable properties there is no column list to select.
			if ( property.Count == 0 ) return 0;

			int count = 0;
			bool conditionSet = connection.ConditionSet;
			GetMutex();
			DbCommand command = null;
			try
			{
				// SQL文やコネクションを準備する
				command = engine.CreateSelectCommand( connection.Name, GetFieldList( connection, property ), engine.QuoteTerm( connection.TimeStampField.DisplayName ) + ">{0}", new DbParameterPair[] { new DbParameterPair( connection.LatestReadTimeStamp, Model.DataTypes.DateTime ) } );
				using ( DbDataReader reader = command.ExecuteReader( CommandBehavior.SequentialAccess ) )
				{
					Entity entity = context.EntityClass;
					Dictionary<Context.Property, object> values = new Dictionary<Context.Property, object>();
					while ( reader.Read() )
					{
						values.Clear();
						ContextData record = FindRecord( reader, engine, context, property, values );
						bool keyUsedThisRecord = false;
						if ( record != null )
						{
							// 存在行の再読込み
							if ( record.IsModified ) continue;
							if ( AssignReaderRow( reader, connection, record, property, values ) == AssignResult.Assigned )
							{
								keyUsedThisRecord = true;
								if ( conditionSet )
								{
									record.RefreshElement();
								}
							}
						}
						else
						{
							if ( connection.FindRemovedByValues( values ) != null ) continue;

							// 新規の行
							object keyValue = connection.GetPrimaryValueFromBuffer( values );
							object readKey;
							if ( keyValue == null || keyValue is object[] )
							{
								readKey = entity.GenerateUniqueKey();
							}
							else
							{
								readKey = keyValue;
							}
							record = context.AddDataWithId( readKey, true );
							AssignResult result = AssignReaderRow( reader, connection, record, property, values );
							if ( result == AssignResult.Assigned )
							{
								keyUsedThisRecord = true;
							}
							else if ( result != AssignResult.NotChanged )
							{
								// A failed assignment for a new row is only logged with its key.
								string keyText = readKey != null ? " ID=" + Model.CastString( readKey ) : " ";
								WriteLog( keyText );
							}
							if ( conditionSet )
							{
								record.DetachFromElement();
							}
						}
						if ( keyUsedThisRecord )
						{
							context.EntityClass.NotifyChanged();
							context.SaveRecordElement( record );
							connection.StorePrimaries( record );
							count++;
						}
					}
					if ( count > 0 )
					{
						context.Touch();
					}
				}
			}
			catch ( DbException exception )
			{
				NotifyAlart( LocalizedMessage.CreateWithCode( "CTR-15A", "「{place}」コンテキストのデータ同期確認に失敗しました。" ), engine.DisplayName, context, exception );
				if ( command != null ) WriteLog( command.CommandText );
			}
			catch ( Exception exception )
			{
				NotifyFail( LocalizedMessage.CreateWithCode( "CTR-15X", "「{place}」コンテキストのデータ同期確認に失敗しました。" ), context, exception );
				if ( command != null ) WriteLog( command.CommandText );
				engine.CloseConnection();
			}
			finally
			{
				dbMutex.ReleaseMutex();
			}
			return count;
		}
		#endregion 日付情報を元にした取込

		#region 接続先情報からの定義情報生成
		/// <summary>
		/// 接続先のテーブル定義から、コンテキストへ項目と主キーを追加します。
		/// </summary>
		/// <param name="connection">コンテキストを作成する際に使用する接続先情報。</param>
		public override void AppendDefinitionFields( Context.ConnectionClass connection )
		{
			// Adds properties and the primary key to the context from the table's schema. Each
			// column is matched to a property by display name; an unmatched column becomes a new
			// property whose name has invalid characters replaced by "_", keeping the column name
			// as DisplayName when the two differ, so SQL still uses the real column name. The
			// mapping copies the RDB type, type name, NOT NULL and length, and NOT NULL numeric
			// and date properties get ConditionText "0". Schema errors are shown and end the
			// method, so a key failure leaves the fields already added.
			Context context = connection.Context;
			string tableName = connection.Name;
			DatabaseSchemaReader definition = connection.DataBaseSource.SchemaReader;
			RdbFieldInfo[] fields;
			try
			{
				definition.LoadTables();
				fields = definition.GetFieldInfos( tableName );
			}
			catch ( Exception exception )
			{
				Startup.ShowError( "CTG-08X", "データベースのフィールド定義取得", exception, context );
				return;
			}
			if ( fields == null )
			{
				Startup.ShowWarning( (LocalizedMessage)"データベースにフィールド定義がありません。" );
				return;
			}

			// フィールド
			foreach ( RdbFieldInfo field in fields )
			{
				string fieldName = field.Name;
				Context.Property property = context.GetPropertyFromDisplayName( fieldName );
				if ( property == null )
				{
					string name = Model.ReplaceInvalidChars( fieldName, false, "_" );
					property = context.AddProperty( name, Model.GetDataTypeFromRdb( field.DataType ) );
					if ( name != fieldName ) property.DisplayName = fieldName;
				}
				// A read-only column makes the property non-editable; a writable column leaves
				// Editable unchanged.
				if ( field.ReadOnly ) property.Editable = false;

				Context.Mapping mapping = property.EnsureMapping();
				mapping.RdbDataType = field.DataType;
				mapping.DataTypeString = field.DataTypeName;
				mapping.NotNull = !field.AllowNull;
				mapping.Length = field.Length;
				property.SetDefaultStyle();
				if ( mapping.NotNull )
				{
					if ( Model.IsNumericType( property.DataType ) || property.DataType == Model.DataTypes.DateTime )
					{
						property.ConditionText = "0";
					}
				}
			}

			// 主キー
			string[] primaryKeyFields = null;
			try
			{
				primaryKeyFields = definition.GetPrimaryKeys( tableName );
			}
			catch ( Exception exception )
			{
				Startup.ShowError( "CTG-67X", "データベースの主キー定義取得", exception, context );
				return;
			}
			if ( primaryKeyFields != null ) connection.SetPrimaryKey( context.CreatePropertyKey( primaryKeyFields ) );
		}
		#endregion 接続先情報からの定義情報生成

		#region 互換性の確保

		/// <summary>
		/// プロパティのデータ型に応じて、データベース用の型と長さを設定します。
		/// </summary>
		/// <param name="property">プロパティ。</param>
		internal override void ApplyKeyMapping( Context.Property property )
		{
			// Sets the RDB mapping type from the property's data type, with length 50 for string
			// types and 10 for Decimal, before the base mapping runs; other types keep their
			// current length.
			Context.Mapping mapping = property.EnsureMapping();
			Model.RdbDataTypes mapTo = Model.ToRdbDataType( property.DataType );
			mapping.RdbDataType = mapTo;
			if ( Model.IsStringType( mapTo ) )
			{
				mapping.Length = 50;
			}
			else if ( mapTo == Model.RdbDataTypes.Decimal )
			{
				mapping.Length = 10;
			}
			base.ApplyKeyMapping( property );
		}
		#endregion 互換性の確保

		public override string[] GetDataTypeList()
		{
			return Model.sqlTypeNames;
		}

		/// <summary>
		/// 指定したテーブル名からデータベースの接続設定とコンテキストを作成します
		/// </summary>
		/// <param name="project">編集元プロジェクト</param>
		/// <param name="tableName">データベースのテーブル名</param>
		/// <returns>新しく作ったコンテキスト</returns>
		public override Context CreatePanel( Project project, DataSource dataSource, string tableName )
		{
			// Creates an entity and a connected context for tableName, both named from the table
			// name with invalid characters replaced and passed through AddEntityUnique and
			// MakeUniqueContextId, the context id ending in "_tbl". A table without a primary key
			// only triggers a warning that writing is limited. The entity's current primary-key
			// attribute is removed before the schema is imported, so the table's own columns and
			// keys define the context. The waiting state is turned off in the finally on every
			// path; errors are shown and null returned.
			string entityName = Model.ReplaceInvalidChars( tableName, false, "_" );
			Entity entity = project.AddEntityUnique( entityName );
			string id = project.MakeUniqueContextId( entityName + "_tbl" );

			Context context = project.AddContext( id, Context.UseType.Connect, entity );
			context.Title = tableName + " (データベース)";
			context.Remark = "[自動生成]";

			Context.ConnectionClass connection = context.Connection;
			connection.DataSource = dataSource;
			connection.Persistence = this;
			connection.IsPermissionWrite = MainForm.IsLicensed( ContextKind.Write );
			connection.Name = tableName;
			context.Frame = null;

			DataBase database = dataSource as DataBase;

			// データベースにPKが設定されているかの確認
			string[] primaryKeys;
			try
			{
				primaryKeys = database.SchemaReader.GetPrimaryKeys( tableName );
			}
			catch ( Exception exception )
			{
				Startup.ShowError( "CTG-68X", "データベースの主キー定義取得", exception );
				return null;
			}
			if ( primaryKeys == null || primaryKeys.Length == 0 ) Startup.ShowWarning( (LocalizedMessage)"データベースに主キーが定義されていないため、書出しが制限されます。", tableName );

			try
			{
				notifier.SetWating( true );
				entity.AttributeList.Remove( entity.PrimaryKey );
				AppendDefinitionFields( connection );
				context.SyncAttributes();
				context.MakeContextClass();
				return context;
			}
			catch ( Exception exception )
			{
				Startup.ShowError( "CTG-09X", tableName, exception, context );
				return null;
			}
			finally
			{
				notifier.SetWating( false );
			}
		}

		/// <summary>
		/// 指定のコンテキスト接続先情報の接続先データベースが自動生成機能をサポートしてるかを返します
		/// </summary>
		/// <param name="connection"></param>
		/// <returns></returns>
		public override bool IsEnableSyncAutoNumber( Context.ConnectionClass connection )
		{
			// True only when the database exists, has IsSyncId set and has a key table name.
			DataBase database = connection.DataBaseSource;
			return database != null && database.IsSyncId && database.KeyTableName != null;
		}

		/// <summary>
		/// Opens the connection before a record sync; an exception is reported rather than thrown.
		/// </summary>
		internal override void OnBeginRecordSync( Context.ConnectionClass connection )
		{
			DataBaseEngine engine = connection.DataBaseSource.Engine;
			try
			{
				engine.EnsureOpen();
			}
			catch ( Exception exception )
			{
				NotifyFail( LocalizedMessage.CreateWithCode( "CTR-24X", "データベースの接続に失敗しました。", connection.Name ), connection.Context, exception );
			}
		}

		internal override void OnEndRecordSync( Context.ConnectionClass connection )
		{
		}

		/// <summary>
		/// Returns the labels of the project's data sources of the DataBase type.
		/// </summary>
		internal override string[] GetProjectDataTypes( Project project )
		{
			return project.GetDataSourceLabels<DataBase>();
		}

		/// <summary>
		/// Inserts one record immediately through the same command building and InsertRecord as the
		/// batch write, with a new command per call. Connection errors are reported; an insert
		/// exception is only stored in ErrorDetail and returns false. The writing flag is cleared
		/// in every case.
		/// </summary>
		public override bool AddContextDataSync( ContextData syncRecord, Context.ConnectionClass connection )
		{
			if ( !connection.IsSourceAvailable ) return false;
			DataBaseEngine engine = connection.DataBaseSource.Engine;
			try
			{
				if ( !EnsureOpen( engine ) ) return false;
			}
			catch ( Exception exception )
			{
				NotifyAlart( LocalizedMessage.CreateWithCode( "CTR-26A", "接続できないため、テーブル({0})へ行を同期追加できませんでした。", connection.Name ), engine.DisplayName, connection.Context, exception );
				return false;
			}

			GetMutex();
			try
			{
				List<Context.Property> writeProperties = connection.GetWriteProperties();
				Context.Property primaryKeyProperty = GetPrimaryKeyProperty( connection );
				System.Data.Common.DbCommand command = CreateCommandForInsert( connection, writeProperties );
				return InsertRecord( syncRecord, command, connection, writeProperties, primaryKeyProperty, engine );
			}
			catch ( Exception exception )
			{
				syncRecord.ErrorDetail = exception.Message;
				return false;
			}
			finally
			{
				connection.UnflagWriting( syncRecord );
				dbMutex.ReleaseMutex();
			}
		}

		/// <summary>
		/// Deletes one record's row at once through DeleteRow, which also removes it from
		/// RemovedList and discards its stored key. A refused delete is reported with its reason; a
		/// DbException is reported without closing the connection, while other exceptions close it.
		/// </summary>
		public override bool DeleteContextDataSync( ContextData record, Context.ConnectionClass connection )
		{
			DataBaseEngine engine = connection.DataBaseSource.Engine;
			try
			{
				if ( !engine.EnsureOpen() ) return false;
			}
			catch ( Exception exception )
			{
				NotifyFail( LocalizedMessage.CreateWithCode( "CTR-25X", "接続失敗のためテーブル({0})から行を同期削除できませんでした。", connection.Name ), connection.Context, exception );
				return false;
			}

			GetMutex();
			try
			{
				if ( DeleteRow( record, connection, engine ) ) return true;
				NotifyFail( LocalizedMessage.CreateWithCode( "CTR-01F", "「{place}」コンテキストの行({0})を削除できません。{1}", connection.GetKeyText( record ), record.ErrorDetail ), connection.Context );
				return false;
			}
			catch ( DbException exception )
			{
				NotifyAlart( LocalizedMessage.CreateWithCode( "CTR-16A", "「{place}」コンテキストから行({0})を同期削除できませんでした。", connection.GetKeyText( record ) ), engine.DisplayName, connection.Context, exception );
				return false;
			}
			catch ( Exception exception )
			{
				NotifyFail( LocalizedMessage.CreateWithCode( "CTR-16X", "「{place}」コンテキストから行({0})を同期削除できませんでした。", connection.GetKeyText( record ) ), connection.Context, exception );
				engine.CloseConnection();
				return false;
			}
			finally
			{
				dbMutex.ReleaseMutex();
			}
		}

		/// <summary>
		/// Requires a primary key, then runs WriteDelete over the connection's whole removed list
		/// without collecting the deleted records, and marks the write tick when that finished
		/// without throwing. WriteDelete takes the mutex itself for each row.
		/// </summary>
		public override void DeleteAllContextDataSync( Context.ConnectionClass connection )
		{
			if ( connection.PrimaryKey == null )
			{
				NotifyError( "CTR-03E", "「{place}」コンテキストに主キーが設定されていないため削除できません。", connection.Context );
				return;
			}
			DataBaseEngine engine = connection.DataBaseSource.Engine;
			try
			{
				if ( !engine.EnsureOpen() ) return;
			}
			catch ( Exception exception )
			{
				NotifyFail( LocalizedMessage.CreateWithCode( "CTR-44X", "データベースのテーブル({0})からデータを同期削除できませんでした。", connection.Name ), connection.Context, exception );
				return;
			}
			try
			{
				WriteDelete( connection, engine, null );
				connection.MarkWriteTick();
			}
			catch ( Exception exception )
			{
				NotifyFail( LocalizedMessage.CreateWithCode( "CTR-17X", "データベースのテーブル({0})からデータを同期削除できませんでした。", connection.Name ), connection.Context, exception );
				engine.CloseConnection();
			}
		}

		/// <summary>
		/// Updates one record at once through UpdateRecord. Returns without doing anything when the
		/// source is unavailable or the engine is in error; missing permission is reported. A
		/// connection failure message is also stored in the record's ErrorDetail. The write tick is
		/// marked unless an exception occurred, and the writing flag is cleared in all cases.
		/// </summary>
		public override void ChangeContextDataSync( ContextData syncRecord, Context.ConnectionClass connection )
		{
			if ( !connection.IsSourceAvailable ) return;
			DataBaseEngine engine = connection.DataBaseSource.Engine;
			if ( engine.IsError ) return;

			Context context = connection.Context;
			if ( !connection.CanInsertRecords() )
			{
				NotifyFail( "CTR-52F", "コンテキスト({place})でレコードを修正する権限がありません。", context );
				return;
			}
			try
			{
				if ( !engine.EnsureOpen() ) return;
			}
			catch ( Exception exception )
			{
				LocalizedMessage message = LocalizedMessage.CreateWithCode( "CTR-32X", "接続失敗のため、テーブル({0})のデータを同期修正できませんでした。", connection.Name );
				NotifyFail( message, context, exception );
				syncRecord.ErrorDetail = (string)message;
				return;
			}
			List<Context.Property> writeProperties = connection.GetWriteProperties();

			GetMutex();
			try
			{
				if ( !UpdateRecord( syncRecord, connection, engine, writeProperties ) )
				{
					NotifyFail( LocalizedMessage.CreateWithCode( "CTR-36F", "「{place}」コンテキストの行({0})を同期修正できませんでした。{1}", connection.GetKeyText( syncRecord ), syncRecord.ErrorDetail ), context );
				}
				connection.MarkWriteTick();
			}
			catch ( DbException exception )
			{
				syncRecord.ErrorDetail = exception.Message;
				NotifyAlart( LocalizedMessage.CreateWithCode( "CTR-18A", "「{place}」コンテキストの行({0})を同期修正できませんでした。", connection.GetKeyText( syncRecord ) ), engine.DisplayName, context, exception );
			}
			catch ( Exception exception )
			{
				NotifyFail( LocalizedMessage.CreateWithCode( "CTR-18X", "「{place}」コンテキストの行({0})を同期修正できませんでした。", connection.GetKeyText( syncRecord ) ), context, exception );
				engine.CloseConnection();
			}
			finally
			{
				connection.UnflagWriting( syncRecord );
				dbMutex.ReleaseMutex();
			}
		}

		/// <summary>
		/// Updates every record flagged Updated while holding the mutex for the whole loop. A
		/// refused record is reported and the loop continues; a DbException is reported and stops
		/// the loop, and any other exception ends it through the outer catch, which closes the
		/// connection. The return value is the number of flagged records however many were written,
		/// and all of them are unflagged in the finally.
		/// </summary>
		public override int ChangeAllContextDataSync( Context context, Context.ConnectionClass connection )
		{
			if ( !connection.IsSourceAvailable ) return 0;

			if ( !connection.CanInsertRecords() )
			{
				NotifyFail( "CTR-51F", "コンテキスト({place})でレコードを修正する権限がありません。", context );
				return 0;
			}
			DataBaseEngine engine = connection.DataBaseSource.Engine;
			try
			{
				if ( !EnsureOpen( engine ) ) return 0;
			}
			catch ( Exception exception )
			{
				NotifyAlart( LocalizedMessage.CreateWithCode( "CTR-45A", "接続できないため、テーブル({0})のデータを同期修正できませんでした。", connection.Name ), engine.DisplayName, context, exception );
				return 0;
			}
			List<Context.Property> writeProperties = connection.GetWriteProperties();
			GetMutex();
			List<ContextData> recordList = connection.GetFlaggedRecords( Context.ContextDataFlags.Updated );
			try
			{
				foreach ( ContextData record in recordList )
				{
					try
					{
						if ( !UpdateRecord( record, connection, engine, writeProperties ) )
						{
							NotifyFail( LocalizedMessage.CreateWithCode( "CTR-34F", "「{place}」コンテキストの行({0})を同期修正できませんでした。{1}", connection.GetKeyText( record ), record.ErrorDetail ), context );
						}
					}
					catch ( DbException exception )
					{
						NotifyAlart( LocalizedMessage.CreateWithCode( "CTR-54A", "「{place}」コンテキストの行({0})を同期修正できませんでした。", connection.GetKeyText( record ) ), engine.DisplayName, context, exception );
						break; // 接続や権限など致命的なものは中断する
					}
				}
				connection.MarkWriteTick();
			}
			catch ( Exception exception )
			{
				NotifyFail( LocalizedMessage.CreateWithCode( "CTR-19X", "「{place}」コンテキストの行を同期修正できませんでした。" ), context, exception );
				engine.CloseConnection();
			}
			finally
			{
				connection.UnflagWriting( recordList );
				dbMutex.ReleaseMutex();
			}
			return recordList.Count;
		}

		/// <summary>
		/// Runs the engine's connection check under the mutex; exceptions pass through to the
		/// caller, which reports them.
		/// </summary>
		bool EnsureOpen( DataBaseEngine engine )
		{
			GetMutex();
			try
			{
				return engine.CheckConnection();
			}
			finally
			{
				dbMutex.ReleaseMutex();
			}
		}

		/// <summary>
		/// This persistence does not ask for the main thread; GetMutex handles both background and
		/// UI threads.
		/// </summary>
		public override bool RequireMainThread { get { return false; } }

		public override bool CanGetDefinition { get { return true; } }

		public override bool CanCreatePanel { get { return true; } }

		public override string DisplayName { get { return "データベース"; } }

		public override string Name { get { return "RDB"; } }

		public override string Extension { get { return "rdb"; } }

		/// <summary>
		/// The input type that Write, Read and the other guards compare against.
		/// </summary>
		internal override Context.ConnectionClass.InputType InputKind { get { return Context.ConnectionClass.InputType.RDB; } }

		public override string DataSourceType { get { return "database"; } }
	}
}
