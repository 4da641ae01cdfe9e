/*
 * Reads and writes rows of a remote key-value store over HTTP by exchanging XML documents. Reads
 * send query-string parameters (selected fields, four parallel filter arrays, paging and revision)
 * to an export mode, then walk the returned Project, Context and Data elements into records.
 * Writes build one XML request per batch of deletes, inserts and updates and post it to an action
 * mode. Each reply element is then matched back to its record to clear flags and to apply keys and
 * timestamps. The login flag, the last server URL that answered and its index are kept in fields,
 * and write paths try each request up to twice, logging in again on a 401 reply. File-typed values
 * are uploaded and downloaded separately, and a small auto-number table on the server keeps
 * primary-key counters in step.
 */
using System;
using System.Net;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Text;
using System.Xml;
using System.Windows.Forms;
using System.Web;
using System.Linq;
using System.Xml.Linq;

namespace TalroRix.Contexer
{
    /// <summary>
    /// クラウドデータベースとの入出力を行うクラス
    /// </summary>
    internal class CloudDbConnector : XmlDataPersistence
    {
        /// <summary>
        /// Outcome of parsing a server reply. Retry tells the caller's two-attempt loop to send the
        /// same request again; the parsers return it after a successful re-login on 401 or, in
        /// ReadActionResponse, on a 423 reply.
        /// </summary>
        internal enum ReadResult
        {
            Succeeded, Failed, Retry
        }
        /// <summary>
        /// Outcome of building one request. Written means the section fit, MoreBatches means the
        /// byte or record limit stopped it and another request is needed, Stop ends the outer write
        /// loop, and Empty means nothing was eligible so no request is sent.
        /// </summary>
        internal enum WriteResult
        {
            Written, MoreBatches, Stop, Empty
        }
        /// <summary>
        /// Fallback server address used by ServerUrl when the session role is null; CreateClient
        /// also registers it right after a non-empty role.
        /// </summary>
        const string DefaultServerUrl = "https://apps.cloud.example/awkvs/";
        /// <summary>
        /// Shared by all instances. Send sets it from the client's CurrentUrl, and it serves as the
        /// base for file uploads and appears in connection error messages.
        /// </summary>
        static string serverUrl;
        /// <summary>
        /// Per instance and set only by Login; most entry points call Login first while it is
        /// false.
        /// </summary>
        bool loggedIn;
        MainFormService mainFormService;
        /// <summary>
        /// Static cache of data set ids filled by LoadDatasetNames; GetDatasetNames loads it only
        /// while it is null.
        /// </summary>
        private static string[] datasetNames;
        /// <summary>
        /// Batch limit checked before each record is appended. Once the request stream has reached
        /// 512,000 bytes, or 1000 records are in the section, the section stops with MoreBatches.
        /// Because the check comes first, one request can pass the byte limit by the size of a
        /// single record.
        /// </summary>
        const int MaxRequestBytes = 512 * 1000;
        const int MaxBatchRecords = 1000;
        const int RetryCount = 2;

        internal const string SyncAutoNumberTable = "awkvs_syncautonumertable";
        /// <summary>
        /// Connection parameter read by IsEnableSyncAutoNumber.
        /// </summary>
        internal const string AutoNumberSyncParameter = "SyncAutoNumber";
        /// <summary>
        /// Mapping type string that marks a property as a file; ApplyKeyMapping, GetFileProperties,
        /// StoreRecord and the delete cleanup all compare against it.
        /// </summary>
        internal const string FileTypeName = "ファイル";
        internal const string CloudDbTypeName = "awclouddb";

        /// <summary>
        /// Connection parameter naming the data set, read by SetConnection.
        /// </summary>
        internal const string DatasetParameter = "awkvs_dataset";
        /// <summary>
        /// Cache of auto-number table rows keyed "dataSetId.entityName", for example
        /// "sales.orders". A present key with a row makes the next WriteLatestAutoNumber send
        /// Update, and a null row makes it send Insert.
        /// </summary>
        Dictionary<string, RecordValues> autoNumberTables = new Dictionary<string, RecordValues>();

        public CloudDbConnector( DataManager manager )
            : base( manager )
        {
            // Send reads the current project's name from the main form on every request through
            // this service.
            this.mainFormService = manager.GetService<MainFormService>();
        }

        /// <summary>
        /// Builds a fresh client for each request, with the shared cookies and UTF-8 encoding. URLs
        /// are registered in fallback order: the session role when it is non-empty, then the
        /// default address, then two further fixed addresses. ActiveUrlIndex is restored from the
        /// static field, which starts at -1 and is updated after each Send, so a request starts
        /// where the last successful one ended.
        /// </summary>
        ContexerWebClient CreateClient()
        {
            ContexerWebClient client = new ContexerWebClient();
            client.Encoding = Encoding.UTF8;
            client.Cookies = Startup.Cookies;
            if ( !string.IsNullOrEmpty( SiteContext.session.role ) )
                client.AddUrl( SiteContext.session.role );
            client.AddUrl( DefaultServerUrl );
            client.AddUrl( "https://secure.cloud.example/awkvs/" );
            client.AddUrl( "http://awkvs.cloud.example/" );
            // 15000 ms, that is 15 seconds per request.
            client.TimeoutMs = 15000;
            client.ActiveUrlIndex = activeUrlIndex;
            return client;
        }

        /// <summary>
        /// クラウドデータベースのエンティティからテーブルを読み込む。
        /// </summary>
        public override bool Read( Context.ConnectionClass connection )
        {
            // The result of Login is not checked here. The read goes ahead anyway, and a 401 reply
            // triggers one more Login inside ReadRecordsFromServer.
            if ( !this.loggedIn )
                this.Login();

            CloudDbDataSource cds = connection.DataSource as CloudDbDataSource;
            if ( cds != null )
            {
                // A data source already marked in error, for example after a 404 on an earlier
                // read, ends the read with false and sends no request.
                if ( cds.HasError )
                    return false;
            }
            // Parameters are added in this order: selected properties, then the parallel filter
            // arrays, then an optional page size as limit and the timestamp field's display name
            // as updatefield.
            QueryStringBuilder p = new QueryStringBuilder();
            this.AddSelectParameters( connection, p );
            this.AddConditionParameters( connection, p );
            if ( connection.PageSize > 0 )
                p.Add( "limit", connection.PageSize.ToString() );

            // タイムスタンプを取得
            if ( connection.TimeStampField != null )
            {
                p.Add( "updatefield", connection.TimeStampField.DisplayName );
            }
            Context context = connection.Context;

            try
            {
                // reauthenticate true allows one re-login, preserve false shows progress, and
                // append false replaces the existing rows. Only -1 counts as failure, so a read
                // that returns 0 rows still succeeds.
                return this.ReadRecordsFromServer( connection, true, p, false, false ) != -1;

            }
            catch ( WebException wex )
            {
                // Only WebException is caught here; other exceptions thrown while sending
                // propagate out of Read, because the request in ReadRecordsFromServer is made
                // before its try block.
                this.NotifyFail( "CTN-18X", "クラウドデータベースからの読込み時にサーバーへ接続できませんでした。\n\n" + WebRequestException.DescribeError( wex, serverUrl ), connection.Context );
            }
            return false;
        }

        /// <summary>
        /// Shared by Read, ReadNewly and ReadRefresh. It sends the query, optionally clears the
        /// existing rows, then walks the reply. The Context whose name equals the connection's
        /// supplies the new revision, stored in RowCursor, and a datacount, and ReadRecords
        /// consumes that many rows. Returns the number of rows read, or -1 when no reply arrives, a
        /// retry fails or parsing throws. preserve suppresses progress messages and the record
        /// counter.
        /// </summary>
        int ReadRecordsFromServer( Context.ConnectionClass connection, bool reauthenticate, QueryStringBuilder field, bool preserve, bool append )
        {
            this.ResetErrorCounter();
            if ( !preserve )
                this.WriteProgress( LocalizedMessage.CreateSystemMessage( 7002, "クラウドデータベース({0})へ接続しています...", connection.Name ), connection.Context );
            string dsid = connection.CurrentDataSourceName;
            string dataXml;
            // A null reader means Send returned an empty body. The data source is then put in its
            // error state, so later reads and writes skip it.
            XmlReader reader = this.RequestData( connection.Name, dsid, field, preserve, out dataXml );
            if ( reader == null )
            {
                this.RaiseDataSourceError( connection );
                return -1;
            }
            if ( !append )
            {
                // 新規
                this.ResetRecords( connection );
            }
            if ( !preserve )
                this.WriteProgress( LocalizedMessage.CreateSystemMessage( 7003, "クラウドデータベース({0})から「{place}」へ読み込んでいます...", connection.Name ), connection.Context );
            this.ResetErrorCounter();

            // ret adds up rows across matching Context elements. doRead records a reported non-404
            // server error and ends up as the connection's HasError.
            int ret = 0;
            bool doRead = false;
            try
            {
                while ( ReadNextElement( reader, "Project" ) )
                {
                    if ( IsElementNamed( reader, "Context" ) )
                    {
                        // コンテキスト行の読込み
                        string name = reader.GetAttribute( "name" );
                        if ( connection.Name == name )
                        {
                            int rev;
                            // revision is optional, and an unparsable value leaves RowCursor
                            // unchanged. ReadNewly and ReadRefresh send RowCursor back as
                            // revision, so the stored value is what the next incremental read asks
                            // from.
                            if ( int.TryParse( reader.GetAttribute( "revision" ), out rev ) )
                            {
                                connection.RowCursor = rev;
                            }
                            int count;
                            // A missing or non-numeric datacount parses to 0, and that Context's
                            // data is then not read.
                            int.TryParse( reader.GetAttribute( "datacount" ), out count );
                            if ( count > 0 )
                            {
                                if ( !preserve && !append )
                                    this.SetRecordCounter( count );
                                ret += this.ReadRecords( reader, connection.Context, count, preserve );
                            }
                        }
                    }
                    else if ( IsElementNamed( reader, "Error" ) )
                    {
                        string code = reader.GetAttribute( "code" );
                        // A 401 or 423 restarts the read once with reauthenticate false, so
                        // repeated errors cannot recurse without end. The restart keeps the
                        // caller's preserve and append modes.
                        if ( code == "401" & reauthenticate )
                        {
                            // セッションエラー
                            if ( !this.Login() )
                                return -1;
                            // 再認証して続行
                            return this.ReadRecordsFromServer( connection, false, field, preserve, append );
                        }
                        else if ( code == "423" & reauthenticate )
                        {
                            // A 423 gets the same single restart as a 401 but without logging in
                            // again.
                            return this.ReadRecordsFromServer( connection, false, field, preserve, append );
                        }
                        else if ( reader.Read() )
                        {
                            // A connection already flagged by an earlier failed read does not
                            // report again.
                            if ( !connection.HasError )
                                this.NotifyFail( "CTN-01F", "クラウドデータベースの読込み失敗:" + reader.Value, connection.Context );
                            // A 404 puts the data source in its error state. Other codes only mark
                            // this connection and leave the data source usable.
                            if ( code == "404" )
                            {
                                // 対象データが存在しない場合、データソースがエラー状態となる。
                                this.RaiseDataSourceError( connection );
                            }
                            else
                            {
                                doRead = true;
                            }
                        }
                    }
                }
                // doRead stays false both for a clean reply and after a 404, so both cases set
                // IsFilled and clear HasError. Only other reported server errors leave IsFilled
                // untouched and set HasError.
                if ( !doRead )
                {
                    connection.IsFilled = true;
                }
                connection.HasError = doRead;
            }
            catch ( Exception ex )
            {
                // Any exception while parsing marks the connection in error and returns -1. The
                // finally block still clears progress and reports the rows counted so far.
                this.NotifyFail( "CTN-19X", "クラウドデータベースからの読込みに失敗しました。", connection.Context, ex );
                connection.HasError = true;
                return -1;
            }
            finally
            {
                if ( !preserve )
                    this.ClearProgress();
                this.NotifyResults( connection.Context, ret, 0, 0, 0 );
            }
            return ret;
        }

        /// <summary>
        /// Only CloudDbDataSource instances carry this error state; other data source types are
        /// left as they are.
        /// </summary>
        void RaiseDataSourceError( Context.ConnectionClass c )
        {
            CloudDbDataSource cds = c.DataSource as CloudDbDataSource;
            if ( cds != null )
                cds.RaiseError();
        }

        /// <summary>
        /// Encodes each filter as one entry in each of four parallel arrays, fields[], types[],
        /// operators[] and values[]. Index i across them forms one condition, so the arrays must
        /// always grow in lockstep. For example, an IN filter on Id with values 3 and 8 adds
        /// fields[]=Id, the type keyword, operators[]=IN and values[]=3,8.
        /// </summary>
        void AddConditionParameters( Context.ConnectionClass c, QueryStringBuilder p )
        {
            foreach ( FilterCondition cond in c.GetConditions() )
            {
                Context.Property prop = cond.TargetProperty;
                ConditionOper co = cond.Operator;
                // The type keyword comes from the property's data type, or is an empty string when
                // the condition has no target property.
                string datatypeString = prop == null ? "" : Model.GetDataTypeKeyword( prop.DataType );
                if ( cond is InFilterCondition )
                {
                    InFilterCondition inFilter = cond as InFilterCondition;
                    p.Add( "fields[]", prop.DisplayName );
                    p.Add( "types[]", datatypeString );
                    if ( cond.Operator == ConditionOper.NotIN )
                        p.Add( "operators[]", "NOTIN" );
                    else
                        p.Add( "operators[]", "IN" );
                    // Each value is converted by ToFilterValue, and the list is joined with commas
                    // into a single values[] entry.
                    object[] values = inFilter.ConstraintValues;
                    string[] values_s = new string[ values.Length ];
                    for ( int i = 0; i < values.Length; i++ )
                    {
                        values_s[ i ] = ToFilterValue( values[ i ], prop );
                    }
                    p.Add( "values[]", string.Join( ",", values_s ) );
                }
                else if ( cond is RangeFilterCondition )
                {
                    // A range becomes two conditions on the same field: GE for the minimum, then
                    // LE when the operator is Range or LT for any other range operator. For
                    // example, 10 to 20 with Range sends (GE 10) and (LE 20).
                    RangeFilterCondition rangeFilter = cond as RangeFilterCondition;

                    p.Add( "fields[]", prop.DisplayName );
                    p.Add( "types[]", datatypeString );
                    p.Add( "operators[]", "GE" );
                    string min_s = ToFilterValue( rangeFilter.ConstraintMinValue, prop );
                    p.Add( "values[]", min_s );

                    p.Add( "fields[]", prop.DisplayName );
                    p.Add( "types[]", datatypeString );
                    p.Add( "operators[]", co == ConditionOper.Range ? "LE" : "LT" );
                    string max_s = ToFilterValue( rangeFilter.ConstraintMaxValue, prop );
                    p.Add( "values[]", max_s );
                }
                else if ( cond is ValueFilterCondition )
                {
                    ValueFilterCondition valueFilter = cond as ValueFilterCondition;

                    p.Add( "fields[]", prop.DisplayName );
                    p.Add( "types[]", datatypeString );

                    object objecVal = valueFilter.ConstraintValue;
                    string s;
                    // A null constraint value overrides whatever operator was set. The condition
                    // becomes NULL, with a null values[] entry.
                    if ( Model.IsNull( objecVal ) )
                    {
                        co = ConditionOper.Null;
                        s = null;
                    }
                    else
                    {
                        s = ToFilterValue( objecVal, prop );
                    }

                    string op;
                    switch ( co )
                    {
                        case ConditionOper.GT:
                            op = "GT";
                            break;
                        case ConditionOper.GE:
                            op = "GE";
                            break;
                        case ConditionOper.LE:
                            op = "LE";
                            break;
                        case ConditionOper.LT:
                            op = "LT";
                            break;
                        case ConditionOper.EQ:
                            op = "EQ";
                            break;
                        case ConditionOper.NE:
                            // Not-equal sends NE for numeric data types and SNE for all others.
                            if ( Model.IsNumericType( prop.DataType ) )
                                op = "NE";
                            else
                                op = "SNE";
                            break;
                        // LIKE-style operators wrap the converted value in % wildcards. Contains
                        // gives %v%, StartWith gives v% and EndWith gives %v. Wildcard characters
                        // already in the value are sent unchanged.
                        case ConditionOper.Like:
                            op = "LIKE";
                            s = "%" + s + "%";
                            break;
                        case ConditionOper.NotLike:
                            op = "NOT LIKE";
                            s = "%" + s + "%";
                            break;
                        case ConditionOper.StartWith:
                            op = "LIKE";
                            s = s + "%";
                            break;
                        case ConditionOper.EndWith:
                            op = "LIKE";
                            s = "%" + s;
                            break;
                        case ConditionOper.Null:
                            op = "NULL";
                            break;
                        case ConditionOper.NotNull:
                            op = "NOTNULL";
                            break;
                        // Any other operator falls back to EQ.
                        default:
                            op = "EQ";
                            break;
                    }
                    p.Add( "operators[]", op );
                    p.Add( "values[]", s );
                }
            }
        }

        // 属性をクラウドデータベース用の文字列型の値に変換する。
        internal static string ToFilterValue( object value, Context.Property p )
        {
            // Without a mapping, the value is sent as its plain string form. With one, the
            // mapping's type string is compared upper-cased: DATE sends yyyy-MM-dd, TIME sends
            // HH:mm:ss, DATETIME sends the sortable form from FormatDateTime and NUMBER sends the
            // plain string. Any other type string still formats DateTime properties with
            // FormatDateTime.
            if ( p.Mapping == null )
                return Model.CastString( value );

            string mtype = p.Mapping.DataTypeString;
            if ( mtype != null )
                mtype = mtype.ToUpper();
            string clistr;
            if ( mtype == "DATE" )
            {
                clistr = Model.CastDateTime( value ).ToString( "yyyy-MM-dd" );
            }
            else if ( mtype == "TIME" )
            {
                clistr = Model.CastDateTime( value ).ToString( "HH:mm:ss" );
            }
            else if ( mtype == "DATETIME" )
            {
                clistr = FormatDateTime( Model.CastDateTime( value ) );
            }
            else if ( mtype == "NUMBER" )
            {
                clistr = Model.CastString( value );
            }
            else if ( p.DataType == Model.DataTypes.DateTime )
            {
                clistr = FormatDateTime( Model.CastDateTime( value ) );
            }
            else
            {
                clistr = Model.CastString( value );
            }
            return clistr;
        }

        /// <summary>
        /// クラウドデータベースのエンティティからテーブルにレコードを補充する。
        /// </summary>
        public override int ReadNewly( Context.ConnectionClass connection )
        {
            // Incremental read. It uses the same selection and filters as Read, plus updatedafter
            // from the latest read timestamp and the last revision when RowCursor is not -1.
            // preserve and append are both true, so existing rows stay and no progress is shown.
            // Unlike Read, it does not log in first, and it returns -1 when the data source is in
            // error.
            CloudDbDataSource cds = connection.DataSource as CloudDbDataSource;
            if ( cds != null )
            {
                if ( cds.HasError )
                    return -1;
            }
            QueryStringBuilder field = new QueryStringBuilder();
            this.AddSelectParameters( connection, field );
            this.AddConditionParameters( connection, field );
            field.Add( "updatedafter", FormatDateTime( connection.LatestReadTimeStamp ) );
            if ( connection.RowCursor > -1 )
                field.Add( "revision", connection.RowCursor.ToString() );

            return this.ReadRecordsFromServer( connection, true, field, true, true );
        }

        void AddSelectParameters( Context.ConnectionClass connection, QueryStringBuilder field )
        {
            // lite is sent as a flag with an empty value, followed by one selects[] entry per
            // property the connection may read. When nothing is readable, no selects[] entry is
            // sent.
            field.Add( "lite", "" );
            foreach ( Context.Property p in connection.Context.PropertyList )
            {
                if ( connection.IsReadPermitted( p ) )
                    field.Add( "selects[]", p.DisplayName );
            }
        }

        /// <summary>
        /// クラウドデータベースのエンティティから読み込んだテーブルに対して、変更のあったレコードを更新する。
        /// </summary>
        public override int ReadRefresh( Context.ConnectionClass connection )
        {
            // Diff refresh. Each visible record's ReadTick is captured before the request. When
            // the reply advances RowCursor, records whose tick is still unchanged are handed to
            // RemoveFromRemoved, and the entity is then notified and the target records recomputed
            // once. If the revision does not move, no record is touched afterwards.
            Context context = connection.Context;
            QueryStringBuilder field = new QueryStringBuilder();
            field.Add( "diff", "" );
            if ( connection.RowCursor > -1 )
                field.Add( "revision", connection.RowCursor.ToString() );
            this.AddSelectParameters( connection, field );
            this.AddConditionParameters( connection, field );
            // ToArray takes a snapshot, so records[i] keeps matching ticks[i] while the read runs.
            var records = context.ViewRecordList.ToArray();
            int prevRevision = connection.RowCursor;
            uint[] ticks = new uint[ records.Length ];
            int length = records.Length;
            for ( int i = 0; i < length; i++ )
                ticks[ i ] = records[ i ].ReadTick;
            int ret = this.ReadRecordsFromServer( connection, true, field, true, true );
            if ( ret == -1 )
                return -1;
            if ( prevRevision < connection.RowCursor )
            {
                bool remove = false;
                Entity entityClass = context.EntityClass;
                for ( int i = 0; i < length; i++ )
                {
                    ContextData record = records[ i ];
                    if ( record.ReadTick == ticks[ i ] )
                    {
                        connection.RemoveFromRemoved( record );
                        remove = true;
                    }
                }
                if ( remove )
                {
                    // エンティティの参照済みフラグをリセットしてから
                    // コンテキストの参照済みレコードを削除
                    entityClass.NotifyChanged( true );
                    context.SetTargetRecords();
                }
            }
            return ret;
        }

        /// <summary>
        /// 定義を取得する。
        /// </summary>
        internal List<string> GetEntityNames( string dataSetId )
        {
            // Requests the definition of the whole data set, with no entity filter. Returns null
            // when no reply arrives or parsing fails; otherwise returns the names collected by
            // ReadEntityNames.
            if ( !this.loggedIn )
                this.Login();
            XmlReader reader = this.RequestDefinition( null, dataSetId );
            if ( reader == null )
                return null;

            try
            {
                return this.ReadEntityNames( reader );
            }
            catch ( Exception ex )
            {
                this.NotifyFail( "CTN-21X", "定義が取得できませんでした。", null, ex );
            }
            return null;
        }

        /// <summary>
        /// A name is added once for each Definition element, using the name of the enclosing
        /// Context. A Context without a Definition is therefore not listed, and a Definition
        /// outside any Context adds null. An Error element followed by another node aborts the scan
        /// with null.
        /// </summary>
        List<string> ReadEntityNames( XmlReader reader )
        {
            List<string> names = new List<string>();
            string cname = null;
            while ( ReadNextElement( reader, "Project" ) )
            {
                if ( IsElementNamed( reader, "Context" ) )
                {
                    cname = reader.GetAttribute( "name" );
                }
                else if ( IsElementNamed( reader, "Definition" ) )
                {
                    names.Add( cname );
                }
                else if ( IsElementNamed( reader, "Error" ) )
                {
                    if ( reader.Read() )
                    {
                        this.NotifyFail( "CTN-02F", "クラウドデータベース定義の取得失敗:" + reader.Value, null );
                        return null;
                    }
                }
                else if ( IsEndElementNamed( reader, "Context" ) )
                {
                    cname = null;
                }
            }
            return names;
        }

        /// <summary>
        /// 登録されているエンティティの一覧を取得する。
        /// </summary>
        internal string[] GetDatasetNames()
        {
            if ( datasetNames == null )
                LoadDatasetNames();
            return datasetNames;
        }

        /// <summary>
        /// 登録されているエンティティの一覧を取得する。
        /// </summary>
        internal void LoadDatasetNames()
        {
            // datasetNames is replaced with the collected list whatever happens. A failed request
            // therefore caches an empty array, and GetDatasetNames will not retry until
            // LoadDatasetNames is called again. The waiting state is switched off in finally even
            // when Login or the request throws.
            List<string> dataSetIds = new List<string>();
            try
            {
                notifier.SetWating( true );
                if ( !this.loggedIn )
                    this.Login();
                // The get-datasets mode goes through Request with a null body, which Request
                // replaces with an empty string.
                XmlReader reader = this.Request( "?mode=get-datasets", null, out string xml );
                if ( reader != null )
                {
                    this.ReadDatasetNames( reader, dataSetIds );
                }
            }
            catch ( Exception ex )
            {
                this.NotifyFail( "CTN-22X", "定義が取得できませんでした。", null, ex );
            }
            finally
            {
                notifier.SetWating( false );
            }
            datasetNames = dataSetIds.ToArray();
        }

        void ReadDatasetNames( XmlReader reader, List<string> list )
        {
            // Reads until the end of the AWKVS root and collects the name attribute of each
            // DataSet element in document order.
            while ( ReadNextElement( reader, "AWKVS" ) )
            {
                if ( IsElementNamed( reader, "DataSet" ) )
                {
                    string dsid = reader.GetAttribute( "name" );
                    list.Add( dsid );
                }
            }
        }

        /// <summary>
        /// 指定されたエンティティから指定された属性を全て取得する。
        /// </summary>
        internal string[] GetFieldIds( string attribute, string dataSetId, List<string> inorder, List<string> keys )
        {
            // The caller owns inorder and keys; this method appends to them and returns inorder as
            // an array, even after a parse failure, so the result can be partial. When no reply
            // arrives, an empty array is returned and both lists are left untouched.
            if ( !this.loggedIn )
                this.Login();
            XmlReader reader = this.RequestDefinition( null, dataSetId );
            if ( reader == null )
                return new string[ 0 ];

            try
            {
                this.ReadFieldIds( reader, attribute, inorder, keys );
            }
            catch ( Exception ex )
            {
                this.NotifyFail( "CTN-23X", "定義が取得できませんでした。", null, ex );
            }
            return inorder.ToArray();
        }

        /// <summary>
        /// Property ids are collected only between the start and end of a Definition that lies
        /// inside the Context whose name equals the name argument. Key properties are inserted at
        /// the front. With keys k1 then k2 followed by a plain field f, inorder becomes k2, k1, f
        /// while keys stays k1, k2.
        /// </summary>
        void ReadFieldIds( XmlReader reader, string name, List<string> inorder, List<string> keys )
        {
            bool exists = false;
            bool read = false;
            while ( ReadNextElement( reader, "Project" ) )
            {
                if ( reader.NodeType == XmlNodeType.Element )
                {
                    if ( read && reader.Name == "Property" )
                    {
                        string id = reader.GetAttribute( "id" );
                        if ( reader.GetAttribute( "key" ) == "true" )
                        {
                            // 主キーはリストの先頭に移動する。
                            inorder.Insert( 0, id );
                            keys.Add( id );
                        }
                        else
                        {
                            inorder.Add( id );
                        }
                    }
                    else if ( reader.Name == "Context" )
                    {
                        if ( reader.GetAttribute( "name" ) == name )
                            exists = true;
                    }
                    else if ( exists && reader.Name == "Definition" )
                    {
                        read = true;
                    }
                }
                else if ( reader.NodeType == XmlNodeType.EndElement )
                {
                    if ( reader.Name == "Definition" )
                    {
                        read = false;
                    }
                    else if ( reader.Name == "Context" )
                    {
                        exists = false;
                    }
                }
            }
        }

        /// <summary>
        /// データベースからエンティティが削除されているか
        /// </summary>
        public override bool Exists( Context.ConnectionClass connection )
        {
            // Looks for the connection's entity in the current data set's definition; any failure
            // to fetch the definition counts as not existing.
            string dsid = connection.CurrentDataSourceName;
            return this.Exists( dsid, connection.Name );
        }

        internal bool Exists( string dataSetId, string entityName )
        {
            // Each call makes one full definition request, and ReadLatestAutoNumber makes this
            // call on every auto-number read.
            List<string> names = this.GetEntityNames( dataSetId );
            if ( names == null )
                return false;
            foreach ( string name in names )
            {
                if ( name == entityName )
                    return true;
            }
            return false;
        }

        /// <summary>
        /// クラウドデータベースのエンティティに対応する独自スキーマ定義文書を生成する。
        /// </summary>
        public override bool ExportDefinition( Context.ConnectionClass connection )
        {
            // Sends a Definition for the connection's entity: each property with its display name
            // as id and its type keyword, plus key="true" on the primary field. There are up to
            // two attempts. A Retry reply (re-login on 401, or 423) resends the same text, a
            // missing reply simply loops again, and an unparsable reply stops at once.
            string dsid = connection.CurrentDataSourceName;
            MemoryStream ms = new MemoryStream();
            XmlWriter writer = CreateRequestWriter( dsid, connection.Name, ms );
            writer.WriteStartElement( "Definition" );

            writer.WriteAttributeString( "preserve", "true" ); // プリザーブフラグは必須のため常に出力する。

            foreach ( Context.Property prop in connection.Context.PropertyList )
            {
                writer.WriteStartElement( "Property" );

                writer.WriteAttributeString( "id", prop.DisplayName );
                if ( prop == connection.PrimaryField )
                    writer.WriteAttributeString( "key", "true" );
                writer.WriteAttributeString( "type", Model.GetDataTypeKeyword( prop.DataType ) );

                writer.WriteEndElement();   // Property
            }
            writer.WriteEndElement();   // Definition
            writer.WriteEndElement();   // Context

            // FinishRequest closes only the Project element opened by CreateRequestWriter, so the
            // Definition and the Context must already be closed above.
            string requestText = FinishRequest( ms, writer );
            // The state stays Failed if neither attempt returns a reader.
            var state = ReadResult.Failed;
            for ( int i = 0; i < 2; i++ )
            {
                XmlReader reader = this.RequestAction( requestText, dsid, out string xml );
                if ( reader != null )
                {
                    try
                    {
                        state = this.ReadActionResponse( reader, connection.Context );
                    }
                    catch ( XmlException ex )
                    {
                        this.NotifyFail( "CTN-53X", "次のレスポンスが解釈できません。\n" + xml, connection.Context, ex );
                        break;
                    }
                    if ( state != ReadResult.Retry ) break;
                }
            }
            return state == ReadResult.Succeeded;
        }

        /// <summary>
        /// クラウドデータベースのエンティティに書き込む
        /// </summary>
        public override bool Write( Context.ConnectionClass connection )
        {
            // Writes a connection's pending changes. A data source in error returns true without
            // writing anything.
            if ( !this.loggedIn )
                this.Login();
            CloudDbDataSource cds = connection.DataSource as CloudDbDataSource;
            if ( cds != null )
            {
                if ( cds.HasError ) // データなしのためパス
                    return true;
            }
            this.ResetErrorCounter();

            Context context = connection.Context;
            bool ret;
            // Transfer mode sends every visible record through WriteAll. It refuses, returning
            // true after a notice, unless the connection has been filled or is read manually.
            if ( connection.IsTransfer )
            {
                // 移送の場合
                if ( !connection.IsFilled && !connection.ManualRead )
                {
                    this.NotifyFail( "CTN-16F", "レコードが読み込まれていないため、書き出されませんでした。", context );
                    return true;
                }
                ret = this.WriteAll( connection );
            }
            else
            {
                // 通常書出し
                List<ContextData> inserted = new List<ContextData>();
                List<ContextData> updated = new List<ContextData>();

                // Records flagged Inserted or Updated are gathered once. RemovedList is read live
                // by the batch writer and shrinks as deletes are confirmed.
                this.CollectFlaggedRecords( connection, inserted, updated );

                SyncBatch info = new SyncBatch();
                info.InsertList = inserted;
                info.UpdateList = updated;
                // The counts are taken before writing, so ret can compare them with the confirmed
                // counts that accumulate in info.
                int icnt = inserted.Count;
                int ucnt = updated.Count;
                int delcnt = connection.RemovedList.Count;
                try
                {
                    WriteResult state;
                    // Each pass sends one request. Records already marked as writing are skipped
                    // by the section writers, so each pass continues where the previous batch
                    // stopped. MoreBatches also follows a key renumbering, which makes the next
                    // pass resend the renumbered inserts.
                    do
                    {
                        state = this.Write( connection, info );
                        if ( state == WriteResult.Stop ) break;
                    } while ( state == WriteResult.MoreBatches );
                }
                finally
                {
                    // Writing marks are cleared on all three lists even when an exception escapes,
                    // so the records can be picked up by a later write.
                    connection.UnflagWriting( inserted );
                    connection.UnflagWriting( updated );
                    connection.UnflagWriting( connection.RemovedList );
                }
                // Success requires every insert, update and delete to be confirmed. An update
                // conflict is counted as updated, so it does not fail this check.
                ret = info.InsertedCount == icnt && info.UpdatedCount == ucnt && info.DeletedCount == delcnt;
            }
            return ret;
        }

        /// <summary>
        /// Gives new primary keys to inserts the server rejected as duplicates. The counter is
        /// first refreshed from the server's auto-number table. When that fails and no table row is
        /// cached for "dataSet.entity", RecalculateIncrement derives the counter from the mapped
        /// items. Each candidate key is probed with TryExistKey until the probe no longer reports
        /// Exist, so a Failed probe also keeps the key. Finally the counter is stored back through
        /// WriteLatestAutoNumber.
        /// </summary>
        void RenumberPrimaryKeys( Context.ConnectionClass connection )
        {
            this.WriteProgress( LocalizedMessage.CreateSystemMessage( 7008, "再度主キーを採番しています...", new object[ 0 ] ), connection.Context );

            Entity entityClass = connection.Context.EntityClass;
            // The first collision takes the RecalculateIncrement path once; each later collision only raises
            // AutoNumberValue by one.
            bool firstTime = false;
            if ( !this.ReadLatestAutoNumber( connection, entityClass ) )
            {
                string connectionId = connection.CurrentDataSourceName + "." + connection.Name;
                if ( !autoNumberTables.ContainsKey( connectionId ) )
                {
                    entityClass.RecalculateIncrement();   // 主キー同期テーブルがないのでマップされている項目で採番する。
                }
            }

            ContextData[] removed = connection.RenumberingList.ToArray();
            foreach ( ContextData record in removed )
            {
                object key = entityClass.GenerateUniqueKey();
                while ( this.TryExistKey( connection, key ) == DataPersistence.KeyExistState.Exist )
                {
                    if ( firstTime )
                    {
                        entityClass.AutoNumberValue++;
                    }
                    else
                    {
                        entityClass.RecalculateIncrement();
                        firstTime = true;
                    }
                    key = entityClass.GenerateUniqueKey();
                }
                connection.SetPrimaryValue( record, key );
                connection.UnflagWriting( record ); // ここで登録解除しないと業務区分エラー(CTN-35F)が出る
            }

            this.WriteLatestAutoNumber( connection );
        }

        /// <summary>
        /// Builds one request holding, in this order, a Delete section, an Insert section and an
        /// Update section, plus Meta when sync keys are on. A section's result replaces state only
        /// while state is Empty or Written, so an earlier MoreBatches or Stop survives, and a
        /// missing permission sets Stop directly. If every section is Empty, the method returns
        /// without sending. Otherwise the request is tried up to twice, duplicates may be
        /// renumbered, files are uploaded and the write tick is marked.
        /// </summary>
        WriteResult Write( Context.ConnectionClass connection, SyncBatch ret )
        {
            List<ContextData> inserted = ret.InsertList;
            List<ContextData> updated = ret.UpdateList;
            // cnt sizes the progress bar; a total of zero returns Empty before any writer is
            // created.
            int cnt = inserted.Count + updated.Count + connection.RemovedList.Count;
            if ( cnt == 0 )
                return WriteResult.Empty;

            string dsid = connection.CurrentDataSourceName;
            Context context = connection.Context;

            NotificationService notificationService = this.manager.GetService<NotificationService>();
            ProgressTracker notification = notificationService.CreateReporter();
            notification.StartProgress( cnt );

            MemoryStream ms = new MemoryStream();
            XmlWriter writer = CreateRequestWriter( dsid, connection.Name, ms );
            var state = WriteResult.Empty;
            // ReloadList collects the inserted records in request order, and ReadContextResponse
            // matches the Insert reply elements to it by position.
            ret.ReloadList = new List<ContextData>();

            if ( connection.RemovedList.Count > 0 )
            {
                if ( connection.CanRemoveRecords() )
                {
                    var ds = this.WriteDeletes( writer, ms, connection );
                    if ( ds != WriteResult.Empty && ( state == WriteResult.Empty || state == WriteResult.Written ) )
                        state = ds;
                }
                else
                {
                    NotifyFail( LocalizedMessage.CreateWithCode( "CTN-36F", "コンテキスト({place})の行を削除する権限がありません。", new object[ 0 ] ), connection.Context );
                    state = WriteResult.Stop;
                }
            }

            // クラウドデータベースのデータを挿入
            if ( inserted.Count > 0 )
            {
                if ( connection.CanUpdateRecords() )
                {
                    var ds = this.WriteInserts( writer, ms, context, inserted, ret.ReloadList, notification );
                    if ( ds != WriteResult.Empty && ( state == WriteResult.Empty || state == WriteResult.Written ) )
                        state = ds;
                }
                else
                {
                    NotifyFail( LocalizedMessage.CreateWithCode( "CTN-37F", "コンテキスト({place})の行を挿入する権限がありません。", new object[ 0 ] ), connection.Context );
                    state = WriteResult.Stop;
                }
            }
            // クラウドデータベースのデータを更新
            if ( updated.Count > 0 )
            {
                if ( connection.CanInsertRecords() )
                {
                    var us = this.WriteUpdates( writer, ms, connection, updated, notification );
                    if ( us != WriteResult.Empty && ( state == WriteResult.Empty || state == WriteResult.Written ) )
                        state = us;
                }
                else
                {
                    NotifyFail( LocalizedMessage.CreateWithCode( "CTN-38F", "コンテキスト({place})の行を修正する権限がありません。", new object[ 0 ] ), connection.Context );
                    state = WriteResult.Stop;
                }
            }
            if ( connection.EnableSyncKey )
            {
                this.WriteMeta( writer, connection );
            }
            writer.WriteEndElement();
            notification.EndProgress();
            if ( state == WriteResult.Empty )
                return state;

            // rev is taken once per request and passed to ClearFlag for every confirmed record.
            uint rev = Startup.NextSequenceId;
            string requestText = FinishRequest( ms, writer );
            bool ok = false;
            // Two attempts are made. An exception on the first attempt is silent and the request
            // is sent again; on the second it is reported. A Retry reply resends, and any other
            // reply ends the loop.
            for ( int i = 0; i < 2; i++ )
            {
                XmlReader reader;
                try
                {
                    reader = this.RequestAction( requestText, dsid, out string xml );
                }
                catch ( Exception ex )
                {
                    if ( i < 1 ) continue;
                    this.NotifyFail( LocalizedMessage.CreateWithCode( "CTN-24X", "「{0}」コンテキストのクラウドデータベースへ書出し要求が失敗しました。", new object[ 0 ] ), connection.Context, ex );
                    break;
                }
                if ( reader != null )
                {
                    ReadResult sha;
                    try
                    {
                        sha = this.ReadWriteResponse( reader, connection, false, rev, ret );
                    }
                    catch ( XmlException ex )
                    {
                        this.NotifyFail( "CTN-49X", "次のレスポンスが解釈できません。\n" + requestText, connection.Context, ex );
                        ok = false;
                        break;
                    }
                    // The counts in the batch object accumulate across every pass of the outer
                    // loop, so the figures reported here are running totals.
                    this.NotifyResults( connection.Context, 0, ret.InsertedCount, ret.UpdatedCount, ret.DeletedCount );
                    if ( sha != ReadResult.Retry )
                    {
                        ok = sha == ReadResult.Succeeded;
                        break;
                    }
                    this.WriteProgress( LocalizedMessage.CreateSystemMessage( 7009, "再度書出しを試みています...", new object[ 0 ] ), context );
                }
            }

            // Renumbering runs only when the send failed and the reply put duplicate inserts on
            // RenumberingList. The new keys go out in the next pass, because state becomes
            // MoreBatches.
            if ( !ok && connection.RenumberingPrimary && connection.RenumberingList.Count > 0 )
            {
                this.RenumberPrimaryKeys( connection );
                state = WriteResult.MoreBatches;
            }

            // Uploads cover the whole inserted and updated lists, not just this batch, and they
            // run even after a failed send. Any failed upload turns the result into Stop, which
            // ends the outer loop.
            if ( !this.UploadFiles( connection, inserted, updated, dsid ) )
                state = WriteResult.Stop;

            connection.MarkWriteTick();
            return state;
        }

        /// <summary>
        /// Uploads every file-typed property of the given rows; either list may be null. Inserted
        /// rows that still report IsInserted are skipped. A failed upload refreshes that property's
        /// state and makes the result false, but the loop goes on with the remaining files.
        /// </summary>
        bool UploadFiles( Context.ConnectionClass connection, List<ContextData> inserted, List<ContextData> updated, string dataSetId )
        {
            List<Context.Property> upprop = this.GetFileProperties( connection );
            if ( upprop.Count == 0 )
                return true;

            ProgressTracker notification = this.manager.GetService<NotificationService>().CreateReporter();
            bool ok = true;
            if ( inserted != null )
            {
                notification.StartProgress( inserted.Count );
                foreach ( ContextData record in inserted )
                {
                    notification.AdvanceProgress();
                    if ( record.IsInserted )
                        continue;
                    foreach ( Context.Property prop in upprop )
                    {
                        if ( !this.UploadFile( record, prop, dataSetId ) )
                        {
                            record.RefreshPropertyState( prop );
                            ok = false;
                        }
                    }
                }
                notification.EndProgress();
            }

            if ( updated != null )
            {
                notification.StartProgress( updated.Count );
                foreach ( ContextData record in updated )
                {
                    notification.AdvanceProgress();
                    foreach ( Context.Property prop in upprop )
                    {
                        if ( !this.UploadFile( record, prop, dataSetId ) )
                        {
                            record.RefreshPropertyState( prop );
                            ok = false;
                        }
                    }
                }
                notification.EndProgress();
            }
            return ok;
        }

        /// <summary>
        /// Full transfer in a single request, with no batching. After user filters are released, a
        /// Definition is written, followed by every visible record as a Data element placed
        /// directly under Context. The reply is matched to ViewRecordList by position, so that list
        /// must keep the same order until the reply is read.
        /// </summary>
        bool WriteAll( Context.ConnectionClass connection )
        {
            Context context = connection.Context;
            string dsid = connection.CurrentDataSourceName;
            var records = context.ViewRecordList;
            int cnt = records.Count;

            NotificationService notificationService = this.manager.GetService<NotificationService>();
            ProgressTracker n = notificationService.CreateReporter();
            n.StartProgress( cnt );

            MemoryStream ms = new MemoryStream();
            XmlWriter writer = CreateRequestWriter( dsid, connection.Name, ms );
            context.ReleaseUserFilters();
            this.ExportDefinition( connection, writer );
            for ( int i = 0; i < records.Count; i++ )
            {
                ContextData data = records[ i ];
                this.WriteData( writer, context, data );
                n.AdvanceProgress();
            }
            writer.WriteEndElement();   // Context
            n.EndProgress();
            uint rev = Startup.NextSequenceId;

            string requestText = FinishRequest( ms, writer );
            bool ok = false;
            for ( int i = 0; i < 2; i++ )
            {
                XmlReader reader;
                string xml;
                try
                {
                    reader = this.RequestAction( requestText, dsid, out xml );
                }
                catch ( Exception ex )
                {
                    if ( i < 1 ) continue;
                    this.NotifyFail( LocalizedMessage.CreateWithCode( "CTN-25X", "クラウドデータベースのエンティティ({0})への一括書出しに失敗しました。", connection.Name ), connection.Context, ex );
                    break;
                }
                if ( reader != null )
                {
                    ReadResult state;
                    try
                    {
                        state = this.ReadWriteAllResponse( reader, connection, context.ViewRecordList, rev );
                    }
                    catch ( XmlException ex )
                    {
                        this.NotifyFail( "CTN-54X", "次のレスポンスが解釈できません。\n" + xml, connection.Context, ex );
                        break;
                    }
                    if ( state != ReadResult.Retry )
                    {
                        ok = state == ReadResult.Succeeded;
                        break;
                    }
                }
            }
            return ok;
        }

        /// <summary>
        /// Writes one Data element with a Property for each write-permitted property. Null values
        /// on NotNull mappings become the RDB default, and formatted non-simple types use their
        /// format string. File references serialize through BuildValueString, and other values go
        /// through CastString. The primary field gets key="true" and the timestamp field gets
        /// constant="timestamp".
        /// </summary>
        protected override void WriteData( XmlWriter writer, Context context, ContextData data )
        {
            Context.ConnectionClass connection = context.Connection;

            writer.WriteStartElement( "Data" );
            foreach ( Context.Property prop in context.PropertyList )
            {
                if ( !connection.IsWritePermitted( prop ) )
                    continue;
                object value = data[ prop ];
                Context.Mapping map = prop.Mapping;
                if ( Model.IsNull( value ) && map != null && map.NotNull )
                {
                    value = Model.GetRdbDefaultValue( map.RdbDataType );
                }
                string s;
                if ( !string.IsNullOrEmpty( prop.Format ) && !Model.IsSimpleType( prop.DataType ) )
                {
                    s = Model.CastString( value, prop.Format );
                }
                else if ( value is FileReference )
                {
                    // FileReference is a struct, so the NeedsUpload change reaches the record only
                    // because the modified copy is assigned back to data[prop].
                    FileReference forceUpload = (FileReference)value;
                    if ( data.IsInserted || data.HasChangedValue( prop ) )
                    {
                        forceUpload.NeedsUpload = true;
                        data[ prop ] = forceUpload;
                    }
                    s = forceUpload.BuildValueString();
                }
                else
                {
                    s = Model.CastString( value );
                    // Vertical tab characters are sent as line feeds.
                    if ( s.IndexOf( '\v' ) != -1 )
                        s = s.Replace( '\v', '\n' );
                }
                writer.WriteStartElement( "Property" );

                writer.WriteAttributeString( "id", prop.DisplayName );
                writer.WriteAttributeString( "value", s );
                if ( prop == connection.PrimaryField )
                    writer.WriteAttributeString( "key", "true" );

                if ( prop == connection.TimeStampField )
                    writer.WriteAttributeString( "constant", "timestamp" );

                writer.WriteEndElement();   // Property
            }
            writer.WriteEndElement();   // Data
        }

        /// <summary>
        /// Finds a local file for the value in one of three ways: an explicit LocalPath, a resource
        /// path when the reference belongs to this context, or a download when it came from another
        /// context. Returns true without uploading when the value is empty, or when an owned remote
        /// file has no local copy. It also does so when no upload is flagged and either the file's
        /// write time equals ModifiedTime or the reference is already remote. Otherwise it posts
        /// the file and replaces the cell with the returned reference.
        /// </summary>
        bool UploadFile( ContextData record, Context.Property prop, string dataSetId )
        {
            object value = record[ prop ];
            if ( Model.IsNullOrEmptyOrSpace( value ) )
                return true;

            Context.ConnectionClass ocon = record.Context.Connection;

            // 更新されていない場合は、既存オブジェクトの情報を使用する。
            FileReference e = ToFileReference( value, ocon.Context );
            string path, name;
            if ( !string.IsNullOrEmpty( e.LocalPath ) )
            {
                path = e.LocalPath;
                name = e.Name2;
                // A missing file is an error only for local references or for ones flagged for
                // upload; a remote reference that is not flagged may lack a local copy.
                if ( ( !e.IsRemote || e.NeedsUpload ) && !System.IO.File.Exists( path ) )
                {
                    this.NotifyFail( LocalizedMessage.CreateWithCode( "CTN-41F", "AWドライブへアップロードするファイルが見つかりません。{0}", path ), ocon.Context );
                    return false;
                }
            }
            else if ( ocon.Context == e.OwnerContext )
            {
                path = ocon.Project.ResolveResourcePath( e.Name2, prop.CellEditor );
                if ( !System.IO.File.Exists( path ) )
                {
                    if ( e.IsRemote )
                        return true;
                    this.NotifyFail( LocalizedMessage.CreateWithCode( "CTN-03F", "AWドライブへアップロードするファイルが見つかりません。{0}", path ), ocon.Context );
                    return false;
                }
                name = System.IO.Path.GetFileName( path );
            }
            else
            {
                // 接続先が違う場合はダウンロードを試みる
                e.EnsureLocalFile();
                path = e.LocalPath;
                name = e.Name2;
                if ( !System.IO.File.Exists( path ) )
                {
                    this.NotifyFail( LocalizedMessage.CreateWithCode( "CTN-04F", "AWドライブへアップロードするファイルが見つかりません。{0}", path ), ocon.Context );
                    return false;
                }
            }

            if ( !e.NeedsUpload )
            {
                // An equal write time means the file is unchanged since it was last synced.
                if ( System.IO.File.GetLastWriteTime( path ) == e.ModifiedTime )
                    return true;
                if ( e.IsRemote )
                    return true;
            }

            Context.Property primaryKey = ocon.PrimaryField;
            // The primary key value identifies the row on the server; without a primary field, the
            // record's key value is used instead.
            object pkValue = primaryKey != null ? record[ primaryKey ] : record.GetKeyValue();
            this.WriteProgress( LocalizedMessage.CreateSystemMessage( 7010, name + "をドライブへアップロードしています。", new object[ 0 ] ), ocon.Context );
            // filedate is the file's last write time in the current culture's default DateTime
            // format.
            string ctusta = System.IO.File.GetLastWriteTime( path ).ToString();
            string requestPath = "?mode=drive-upload&projectid=" + dataSetId;
            NameValueCollection field = new NameValueCollection();
            field.Add( "key", Model.CastString( pkValue ) );
            field.Add( "entity", ocon.Name );
            field.Add( "attribute", prop.DisplayName );
            field.Add( "filedate", ctusta );
            field.Add( "filename", name );

            bool stateok = false;
            try
            {
                string xml = SiteContext.PostMultipartFile( serverUrl + requestPath, field, path, null, "upfile" );
                if ( string.IsNullOrEmpty( xml ) )
                    return false;
                var doc = new XmlDocument();
                doc.LoadXml( xml );
                if ( doc.DocumentElement == null )
                    return false;

                // A child whose result attribute is not true is skipped. An error element reports
                // its text and stops the scan, and any other element without a result attribute
                // also stops it without success.
                foreach ( XmlElement element in doc.DocumentElement.ChildNodes )
                {
                    var a = element.Attributes[ "result" ];
                    if ( a != null )
                    {
                        if ( a.Value != "true" )
                            continue;
                        // The returned value string is parsed into a new reference for this
                        // context. For a remote result, the uploaded file is copied into the
                        // resolved cache path when no copy exists there, so later reads find it
                        // locally.
                        e = ToFileReference( element.Attributes[ "value" ].Value, ocon.Context );
                        if ( e.IsRemote )
                        {
                            string avFile = ocon.Project.ResolveResourcePath( "awkvs:" + e.RemoteName, prop.CellEditor );
                            if ( !System.IO.File.Exists( avFile ) )
                            {
                                System.IO.File.Copy( path, avFile, true );
                            }
                        }
                        record[ prop ] = e;
                        stateok = true;
                        break;
                    }
                    else if ( element.Name == "error" )
                    {
                        this.NotifyFail( LocalizedMessage.CreateWithCode( "CTN-05F", "AWドライブへファイルのアップロードに失敗しました。{0}", element.InnerText ), ocon.Context );
                        break;
                    }
                    else
                    {
                        break;
                    }
                }
            }
            catch ( Exception ex )
            {
                this.NotifyFail( "CTN-26X", "AWドライブへファイルのアップロードに失敗しました。", ocon.Context, ex );
            }
            return stateok;
        }

        static string NewRequestId()
        {
            // A GUID without hyphens, that is 32 hex characters, sent as the requestid attribute
            // of every request document.
            return Guid.NewGuid().ToString().Replace( "-", "" );
        }
        void CollectFlaggedRecords( Context.ConnectionClass connection, List<ContextData> inserted, List<ContextData> updated )
        {
            // A null list skips that flag; ChangeAllContextDataSync uses this to gather updates
            // only.
            if ( inserted != null )
                inserted.AddRange( connection.GetFlaggedRecords( Context.ContextDataFlags.Inserted ) );

            if ( updated != null )
                updated.AddRange( connection.GetFlaggedRecords( Context.ContextDataFlags.Updated ) );
        }

        /// <summary>
        /// Parses a write reply. The matching Context goes to ReadContextResponse, and a 401 Error
        /// logs in again and returns Retry, or Failed if the login fails. Any other Error followed
        /// by another node makes the result Failed and is reported unless console is true.
        /// RenumberingList is emptied first, so only this reply's duplicates are renumbered.
        /// </summary>
        ReadResult ReadWriteResponse( XmlReader reader, Context.ConnectionClass connection, bool console, uint rev, SyncBatch ret )
        {
            if ( connection.RenumberingPrimary )
                connection.RenumberingList.Clear();
            var state = ReadResult.Succeeded;
            while ( ReadNextElement( reader, "Project" ) )
            {
                if ( reader.NodeType == XmlNodeType.Element )
                {
                    if ( reader.Name == "Context" )
                    {
                        string name = reader.GetAttribute( "name" );
                        if ( connection.Name == name )
                        {
                            if ( !this.ReadContextResponse( reader, connection, ret, console, rev ) )
                                state = ReadResult.Failed;
                        }
                    }
                    else if ( reader.Name == "Error" )
                    {
                        if ( reader.GetAttribute( "code" ) == "401" )
                        {
                            // セッション終了
                            if ( this.Login() )
                                return ReadResult.Retry;
                            return ReadResult.Failed;
                        }
                        else if ( reader.Read() )
                        {
                            if ( !console )
                            {
                                string s = "クラウドデータベースのエラー:" + reader.Value;
                                this.NotifyFail( "CTN-10F", s, connection.Context );
                            }
                            state = ReadResult.Failed;
                        }
                    }
                }
            }
            return state;
        }

        /// <summary>
        /// Applies the per-section results of a write reply and returns false if any item failed.
        /// The list of properties mapped to the file type, used to delete local copies, is built
        /// only when deletes are pending.
        /// </summary>
        bool ReadContextResponse( XmlReader reader, Context.ConnectionClass connection, SyncBatch ret, bool console, uint rev )
        {
            bool ok = true;
            // With a primary key, reply rows are identified by key; otherwise they are identified
            // by rowid.
            bool useapsk = connection.PrimaryKey != null;
            var rcds = ret.ReloadList;
            int icount = 0;
            List<Context.Property> files = null;
            if ( connection.RemovedList.Count > 0 )
            {
                files = new List<Context.Property>();
                foreach ( Context.Property p in connection.Context.PropertyList )
                {
                    if ( p.Mapping != null && p.Mapping.DataTypeString == FileTypeName )
                        files.Add( p );
                }
            }
            Context ac = connection.Context;
            while ( ReadNextElement( reader, "Context" ) )
            {
                if ( reader.NodeType == XmlNodeType.Element )
                {
                    string rn = reader.Name;
                    if ( rn == "Insert" )
                    {
                        if ( reader.IsEmptyElement )
                            continue;
                        while ( ReadNextElement( reader, "Insert" ) )
                        {
                            if ( IsElementNamed( reader, "Data" ) )
                            {
                                bool refreshRecordTimeStamp = false;
                                // Insert replies name no record, so the n-th Data element is
                                // matched to the n-th record in the batch's ReloadList, and the
                                // server must answer in request order. For example, the third Data
                                // element here applies to rcds[2].
                                ContextData record = rcds[ icount ];
                                if ( useapsk )
                                {
                                    string key = reader.GetAttribute( "key" );
                                    if ( key != null )
                                    {
                                        connection.SetPrimaryValue( record, key );
                                        connection.StorePrimaries( record );
                                        // A returned key or rowid means the insert succeeded. The
                                        // key is set and stored before ClearFlag, as the note
                                        // further down requires.
                                        refreshRecordTimeStamp = true;
                                    }
                                }
                                else
                                {
                                    string rowid = reader.GetAttribute( "rowid" );
                                    if ( rowid != null )
                                    {
                                        record.SetKeyValue( rowid );
                                        refreshRecordTimeStamp = true;
                                    }
                                }
                                if ( record != null )
                                {
                                    if ( refreshRecordTimeStamp )
                                    {
                                        connection.ClearFlag( record, rev ); // 主キーを登録してから。
                                        ApplyResponseTimeStamp( reader, record, connection );
                                        ret.InsertedCount++;
                                    }
                                    else
                                    {
                                        // A failed insert is routed by its code. KVSERR_DUPLICATE
                                        // with renumbering enabled goes to RenumberingList. A
                                        // duplicate without sync keys but with a timestamp field
                                        // goes to the connection's reload list. Anything else is
                                        // reported unless console is set. In every case the result
                                        // becomes false.
                                        bool b = reader.GetAttribute( "code" ) == "KVSERR_DUPLICATE";
                                        if ( connection.RenumberingPrimary & b )
                                        {
                                            // 再採番リストに格納する。
                                            connection.RenumberingList.Add( record );
                                        }
                                        else if ( !connection.EnableSyncKey && connection.TimeStampField != null & b )
                                        {
                                            // 再読込リストに格納する。
                                            connection.ReloadList.Add( record );
                                        }
                                        else if ( !console )
                                        {
                                            this.NotifyFail( LocalizedMessage.CreateWithCode( "CTN-06F", "クラウドデータベースの追加に失敗しました。{0} 理由:{1}" + "\n" + "再採番を有効にすることでこの問題を回避できます。", new object[] { DescribeRecord( record ), reader.GetAttribute( "reason" ) } ), ac );
                                        }
                                        ok = false;
                                    }
                                }
                                icount++;
                            }
                        }

                    }
                    else if ( rn == "Update" )
                    {
                        if ( reader.IsEmptyElement )
                            continue;
                        while ( ReadNextElement( reader, "Update" ) )
                        {
                            if ( IsElementNamed( reader, "Data" ) )
                            {
                                ContextData record;
                                if ( useapsk )
                                {
                                    string key = reader.GetAttribute( "key" );
                                    // Update replies are matched by key or rowid, not by position.
                                    // A successful reply that names an unknown record is ignored.
                                    record = connection.GetRecordByPrimary( key );
                                }
                                else
                                {
                                    string id = reader.GetAttribute( "rowid" );
                                    record = connection.Context[ id ];
                                }
                                string code = reader.GetAttribute( "code" );

                                // 更新に失敗した場合は、コンフリクト
                                if ( code == "KVSERR_CONFLICT" && record != null )
                                {
                                    connection.ReloadList.Add( record );
                                    connection.CancelFlag( record );
                                    record.UpdateTimeStamp = DateTime.MinValue;
                                    ret.UpdatedCount++;
                                    continue;
                                }
                                else if ( code != null )
                                {
                                    // Other codes are reported with the record's key when the
                                    // record is known, and with an empty description otherwise.
                                    this.NotifyFail( LocalizedMessage.CreateWithCode( "CTN-07F", "クラウドデータベースの更新に失敗しました。{0} 理由:{1}", DescribeRecord( record ), reader.GetAttribute( "reason" ) ), ac );
                                    ok = false;
                                }
                                else if ( record != null )
                                {
                                    connection.StorePrimaries( record );
                                    connection.ClearFlag( record, rev );
                                    ret.UpdatedCount++;
                                    ApplyResponseTimeStamp( reader, record, connection );
                                }
                            }
                        }
                    }
                    else if ( rn == "Delete" )
                    {
                        if ( reader.IsEmptyElement )
                            continue;
                        while ( ReadNextElement( reader, "Delete" ) )
                        {
                            if ( IsElementNamed( reader, "Data" ) )
                            {
                                ContextData d = null;
                                if ( useapsk )
                                {
                                    string key = reader.GetAttribute( "key" );
                                    if ( key != null )
                                    {
                                        // Deleted rows are looked up among the connection's
                                        // removed records, not among the live ones.
                                        d = connection.FindRemovedByPrimary( key );
                                    }
                                }
                                else
                                {
                                    string rowid = reader.GetAttribute( "rowid" );
                                    if ( rowid != null )
                                    {
                                        d = connection.FindRemovedByKey( rowid );
                                    }
                                }
                                string code = reader.GetAttribute( "code" );
                                if ( code != null )
                                {
                                    this.NotifyFail( LocalizedMessage.CreateWithCode( "CTN-08F", "クラウドデータベースの削除に失敗しました。{0} 理由:{1}", DescribeRecord( d ), reader.GetAttribute( "reason" ) ), ac );
                                    ok = false;
                                }
                                else if ( d != null )
                                {
                                    // A confirmed delete leaves RemovedList, loses its stored
                                    // primaries and its writing mark, and has the local copies of
                                    // its file-typed values deleted.
                                    connection.RemovedList.Remove( d );
                                    connection.RemoveStoredPrimaryValues( d );
                                    connection.UnflagWriting( d );
                                    ret.DeletedCount++;
                                    if ( files != null )
                                    {
                                        foreach ( Context.Property f in files )
                                        {
                                            // The as-cast to a nullable FileReference yields null
                                            // for any value that is not a boxed FileReference,
                                            // such as a plain string.
                                            var v = d[ f ] as FileReference?;
                                            if ( v != null )
                                            {
                                                var b = (FileReference)v;
                                                if ( System.IO.File.Exists( b.LocalPath ) )
                                                {
                                                    // ローカルファイルを削除する。
                                                    System.IO.File.Delete( b.LocalPath );
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else if ( rn == "Error" )
                    {
                        // A section-level Error is reported with its code but does not change the
                        // returned result.
                        string code = reader.GetAttribute( "code" );
                        if ( reader.Read() )
                            this.NotifyFail( "CTN-09F", "クラウドデータベースのエラー:" + code + ":" + reader.Value, ac );
                    }
                }
            }
            return ok;
        }

        string DescribeRecord( ContextData di )
        {
            // Gives empty text for a null record; otherwise the label followed by the key value.
            return di == null ? "" : "キー:" + Model.CastString( di.GetKeyValue() );
        }

        /// <summary>
        /// The updated attribute, when present and parsable, becomes the record's timestamp. The
        /// read tick is moved to the connection's current tick in every case.
        /// </summary>
        void ApplyResponseTimeStamp( XmlReader reader, ContextData record, Context.ConnectionClass connection )
        {
            string ctus = reader.GetAttribute( "updated" );
            if ( !string.IsNullOrEmpty( ctus ) && DateTime.TryParse( ctus, out DateTime ctustamp ) )
            {
                connection.SetTimeStamp( record, ctustamp );
            }
            record.ReadTick = connection.ReadTick;
        }


        /// <summary>
        /// 全行書き出し、応答処理。
        /// </summary>
        ReadResult ReadWriteAllResponse( XmlReader reader, Context.ConnectionClass connection, List<ContextData> records, uint rev )
        {
            // Parses the WriteAll reply. RemovedList is cleared first. Data elements are matched
            // to records by position: each one advances cnt, and only those that carry a key or
            // rowid clear flags and count toward icount. A 401 logs in again and returns Retry;
            // other errors make the result Failed, but parsing continues.
            if ( reader == null )
                return ReadResult.Retry;
            int cnt = 0;
            int icount = 0;
            bool useaspk = connection.PrimaryKey != null;
            var state = ReadResult.Succeeded;
            connection.RemovedList.Clear();
            while ( ReadNextElement( reader, "Project" ) )
            {
                if ( IsElementNamed( reader, "Context" ) )
                {
                    var name = reader.GetAttribute( "name" );
                    if ( connection.Name == name )
                    {
                        Context c = connection.Context;
                        while ( ReadNextElement( reader, "Context" ) )
                        {
                            if ( IsElementNamed( reader, "Data" ) )
                            {
                                string retKey;
                                if ( useaspk )
                                {
                                    retKey = reader.GetAttribute( "key" );
                                }
                                else
                                {
                                    retKey = reader.GetAttribute( "rowid" );
                                }
                                if ( retKey != null )
                                {
                                    var record = records[ cnt ];
                                    if ( useaspk )
                                        connection.SetPrimaryValue( record, retKey );
                                    else
                                        record.SetKeyValue( retKey );
                                    connection.ClearFlag( record, rev );
                                    this.ApplyResponseTimeStamp( reader, record, connection );
                                    icount++;
                                }
                                cnt++;
                            }
                        }
                    }
                }
                else if ( IsElementNamed( reader, "Error" ) )
                {
                    string code = reader.GetAttribute( "code" );
                    if ( code == "401" )
                    {
                        // セッション終了
                        if ( this.Login() )
                            return ReadResult.Retry;
                        return ReadResult.Failed;
                    }
                    else if ( reader.Read() )
                    {
                        if ( !connection.HasError )
                            this.NotifyFail( "CTN-11F", "クラウドデータベースの読込み失敗:" + reader.Value, connection.Context );
                        if ( code == "404" )
                        {
                            // 対象データが存在しない場合、データソースがエラー状態となる。
                            this.RaiseDataSourceError( connection );
                        }
                    }
                    state = ReadResult.Failed;
                    continue;
                }
            }
            this.NotifyResults( connection.Context, 0, icount, 0, 0 );
            return state;
        }
        /// <summary>
        /// Parses replies to definition and auto-number requests, which carry no per-row results.
        /// The first Error decides the outcome. A 401 with a successful login, or a 423, gives
        /// Retry; anything else, including a failed login, gives Failed. No Error gives Succeeded,
        /// and a null reader counts as Retry.
        /// </summary>
        ReadResult ReadActionResponse( XmlReader reader, IContexerDeclaration function )
        {
            if ( reader == null )
                return ReadResult.Retry;
            while ( ReadNextElement( reader, "Project" ) )
            {
                if ( IsElementNamed( reader, "Error" ) )
                {
                    string code = reader.GetAttribute( "code" );
                    if ( code == "401" )
                    {
                        // セッション終了
                        if ( this.Login() )
                            return ReadResult.Retry;
                    }
                    else if ( code == "423" )
                    {
                        // 処理中
                        return ReadResult.Retry;
                    }
                    else if ( reader.Read() )
                    {
                        this.NotifyFail( "CTN-12F", "クラウドデータベースの読込み失敗:" + reader.Value, function );
                    }
                    return ReadResult.Failed;
                }
            }
            return ReadResult.Succeeded;
        }

        /// <summary>
        /// Same Property layout as the public ExportDefinition, but written into an existing
        /// request and without the preserve attribute; WriteAll places it before the data rows.
        /// </summary>
        void ExportDefinition( Context.ConnectionClass connection, XmlWriter xmlWriter )
        {
            xmlWriter.WriteStartElement( "Definition" );
            foreach ( Context.Property prop in connection.Context.PropertyList )
            {
                xmlWriter.WriteStartElement( "Property" );

                xmlWriter.WriteStartAttribute( "id" );
                xmlWriter.WriteString( prop.DisplayName );
                xmlWriter.WriteEndAttribute();

                if ( prop == connection.PrimaryField )
                {
                    xmlWriter.WriteStartAttribute( "key" );
                    xmlWriter.WriteString( "true" );
                    xmlWriter.WriteEndAttribute();
                }

                xmlWriter.WriteStartAttribute( "type" );
                xmlWriter.WriteString( Model.GetDataTypeKeyword( prop.DataType ) );
                xmlWriter.WriteEndAttribute();

                xmlWriter.WriteEndElement(); // Property
            }
            xmlWriter.WriteEndElement(); // Definition
        }

        // 行を挿入する。
        WriteResult WriteInserts( XmlWriter xmlWriter, MemoryStream stream, Context context, List<ContextData> inserted, List<ContextData> exInserted, ProgressTracker notification )
        {
            // Appends one Insert section. Only records still flagged Inserted and not already
            // writing are taken, which lets repeated calls continue a large list batch by batch.
            // Each record taken gets a writing tick and is appended to exInserted in the same
            // order as its Data element. For example, with the byte limit not reached, 2,500
            // pending rows go out as 1000, 1000 and then 500, the first two calls returning
            // MoreBatches and the last returning Written.
            var state = WriteResult.Written;
            Context.ConnectionClass connection = context.Connection;
            int count = 0;
            foreach ( ContextData record in inserted )
            {
                if ( connection.IsFlaggedInserted( record ) &&
                    !connection.IsWriting( record ) )
                {
                    if ( stream.Length >= MaxRequestBytes || count == MaxBatchRecords )
                    {
                        state = WriteResult.MoreBatches;
                        break;
                    }
                    connection.SetWritingTick( record );
                    // The section element is opened only when the first record is taken, so an
                    // Empty result leaves no Insert element in the request.
                    if ( count == 0 )
                        xmlWriter.WriteStartElement( "Insert" );

                    WriteData( xmlWriter, context, record );
                    count++;

                    notification.AdvanceProgress();
                    exInserted.Add( record );
                }
            }

            if ( count > 0 )
            {
                xmlWriter.WriteEndElement();
            }
            else
            {
                return WriteResult.Empty;   // 全行挿入済みなので応答は必要ない。
            }
            return state;
        }

        // 行を更新する。
        WriteResult WriteUpdates( XmlWriter xmlWriter, MemoryStream stream, Context.ConnectionClass connection, List<ContextData> updated, ProgressTracker notification )
        {
            // Mirrors WriteInserts for records flagged Updated. Each record is written through
            // WriteUpdateData under one Update section opened on first use, with the same limits.
            var state = WriteResult.Written;
            int count = 0;
            foreach ( ContextData record in updated )
            {
                if ( !connection.IsWriting( record ) && connection.IsFlaggedUpdated( record ) )
                {
                    if ( stream.Length >= MaxRequestBytes || count == MaxBatchRecords )
                    {
                        state = WriteResult.MoreBatches;
                        break;
                    }
                    connection.SetWritingTick( record );
                    if ( count == 0 )
                        xmlWriter.WriteStartElement( "Update" );

                    this.WriteUpdateData( xmlWriter, record, connection );
                    count++;

                    notification.AdvanceProgress();
                }
            }
            if ( count > 0 )
            {
                xmlWriter.WriteEndElement();
            }
            else
            {
                return WriteResult.Empty;   // 全行更新済みなので応答は必要ない。
            }
            return state;
        }

        // 行を更新する。
        bool WriteUpdateData( XmlWriter xmlWriter, ContextData record, Context.ConnectionClass connection )
        {
            // Writes one update row. The row is located by the stored primary values, the key as
            // last read, so a key edited locally still finds the server row. When the current
            // first key value differs from the stored one, the key properties are also sent with
            // their new values. Without a primary key, the rowid is used instead. awareTime
            // carries the record's last known UpdateTimeStamp.
            bool ok = true;

            int fx = 0;

            xmlWriter.WriteStartElement( "Data" );

            bool changed;
            Context.PropertyKey primaryKey = connection.PrimaryKey;
            if ( primaryKey != null )
            {
                object pkSave = connection.GetStoredPrimaryValues( record );
                // A missing stored key is reported and ok becomes false, but the Data element is
                // still written.
                if ( Model.IsNull( pkSave ) )
                {
                    // 業務区分エラー
                    this.NotifyFail( "CTN-35F", "主キーが正しく設定されていないか、主キーに値がないため書き出せません。" + "\n" + "{place}:" + Model.CastString( record.GetKeyValue() ), connection.Context );
                    ok = false;
                }

                xmlWriter.WriteAttributeString( "key", Model.CastString( pkSave ) );
                // changed compares the stored key with the current value of the first key
                // property.
                changed = Model.Compare( pkSave, record[ primaryKey.First ], primaryKey.First.DataType ) != 0;
            }
            else
            {
                // 主キーを登録していない場合は行IDで更新行を特定する。
                object rid = record.GetKeyValue();
                xmlWriter.WriteAttributeString( "rowid", Model.CastString( rid ) );
                changed = false;
            }

            if ( connection.TimeStampField != null )
            {
                xmlWriter.WriteAttributeString( "awareTime", FormatDateTime( record.UpdateTimeStamp ) );
            }

            foreach ( Context.Property prop in connection.Context.PropertyList )
            {
                // プロパティの書出しは、コンテキスト全体にかかる権限と
                // プロパティ単位の権限の双方を満たさないとならない。
                if ( !connection.IsWritePermitted( prop ) )
                    continue;
                // 主キーが変更されていない場合は主キーの属性を出力しない。
                if ( primaryKey != null && primaryKey.Contains( prop ) && !changed )
                    continue;

                // Sends only formula properties, related (HasRelation) properties, the timestamp field and values
                // that changed, which keeps update requests small.
                if ( prop.Formula != null || prop.Attribute?.HasRelation == true || prop == connection.TimeStampField || record.HasChangedValue( prop ) )
                {
                    object value = record[ prop ];
                    Context.Mapping map = prop.Mapping;
                    if ( map != null )
                    {
                        // Properties with Identifier-typed mappings are never sent in updates.
                        if ( map.RdbDataType == Model.RdbDataTypes.Identifier )
                            continue;
                        if ( Model.IsNull( value ) && map.NotNull )
                        {
                            value = Model.GetRdbDefaultValue( map.RdbDataType );
                        }
                    }
                    // Null is sent as an empty string, after any NotNull default has already been
                    // applied.
                    string s = Model.IsNull( value ) ? "" : Model.CastString( value );
                    xmlWriter.WriteStartElement( "Property" );

                    xmlWriter.WriteAttributeString( "id", prop.DisplayName );
                    xmlWriter.WriteAttributeString( "value", s );
                    if ( prop == connection.TimeStampField )
                        xmlWriter.WriteAttributeString( "constant", "timestamp" );
                    xmlWriter.WriteEndElement();    // Property

                    fx++;
                }
            }

            xmlWriter.WriteEndElement();

            return ok;
        }

        /// <summary>
        /// The standard sortable pattern yyyy-MM-ddTHH:mm:ss, with no fraction and no time zone.
        /// </summary>
        static string FormatDateTime( DateTime f )
        {
            return f.ToString( "s" );
        }

        // 行を削除する。
        WriteResult WriteDeletes( XmlWriter xmlWriter, MemoryStream stream, Context.ConnectionClass connection )
        {
            // Appends one Delete section for each removed record not already writing, under the
            // same byte and record limits. Rows are identified by rowid when the connection has no
            // primary key. Otherwise they are identified by the stored key values: one Property
            // per key part when those are stored as an array, or one Property for the first key
            // when they are not.
            var state = WriteResult.Written;
            ContextData[] removedList = connection.RemovedList.ToArray();
            Context.PropertyKey primaryKey = connection.PrimaryKey;
            int count = 0;
            foreach ( ContextData record in removedList )
            {
                if ( !connection.IsWriting( record ) )
                {
                    if ( stream.Length >= MaxRequestBytes || count == MaxBatchRecords )
                    {
                        state = WriteResult.MoreBatches;
                        break;
                    }
                    connection.SetWritingTick( record );
                    if ( count == 0 )
                        xmlWriter.WriteStartElement( "Delete" );

                    xmlWriter.WriteStartElement( "Data" );

                    if ( primaryKey == null )
                    {
                        xmlWriter.WriteAttributeString( "rowid", Model.CastString( record.GetKeyValue() ) );
                    }
                    else
                    {
                        object pkSave = connection.GetStoredPrimaryValues( record );
                        // A row without stored key values is reported and written as a Data
                        // element with no Property children, which still counts toward the batch.
                        if ( Model.IsNull( pkSave ) )
                        {
                            if ( primaryKey == null )
                                this.NotifyFail( "CTN-35F", "主キーが正しく設定されていないため削除できません。" + Model.CastString( record.GetKeyValue() ), connection.Context );
                            else
                                this.NotifyFail( "CTN-35F", "主キーに値が未入力のため削除できません。" + Model.CastString( record.GetKeyValue() ), connection.Context );
                        }
                        else
                        {
                            List<Context.Property> keys = primaryKey.Properties;
                            if ( pkSave is object[] )
                            {
                                object[] keyValues = ( object[] )pkSave;
                                // The loop runs over the key property count, so the stored array
                                // needs at least that many entries.
                                for ( int i = 0; i < keys.Count; i++ )
                                {
                                    xmlWriter.WriteStartElement( "Property" );
                                    xmlWriter.WriteAttributeString( "id", keys[ i ].DisplayName );
                                    xmlWriter.WriteAttributeString( "value", Model.CastString( keyValues[ i ] ) );
                                    xmlWriter.WriteEndElement();
                                }
                            }
                            else
                            {
                                xmlWriter.WriteStartElement( "Property" );
                                xmlWriter.WriteAttributeString( "id", keys[ 0 ].DisplayName );
                                xmlWriter.WriteAttributeString( "value", Model.CastString( pkSave ) );
                                xmlWriter.WriteEndElement();
                            }
                        }
                    }

                    xmlWriter.WriteEndElement();
                    count++;
                }
            }
            if ( count > 0 )
            {
                xmlWriter.WriteEndElement();
            }
            else
            {
                return WriteResult.Empty;   // 全行削除済みなので応答は必要ない。
            }
            return state;
        }

        /// <summary>
        /// Fetches the definition of this connection's entity and adds its fields to the context;
        /// failures are reported instead of thrown.
        /// </summary>
        public override void AppendDefinitionFields( Context.ConnectionClass connection )
        {
            if ( !this.loggedIn )
                this.Login();
            XmlReader reader = this.RequestDefinition( connection.Name, connection.CurrentDataSourceName );
            if ( reader == null )
                return;
            try
            {
                this.AppendDefinitionFields( reader, connection );
            }
            catch ( Exception ex )
            {
                this.NotifyFail( "CTN-27X", "定義が取得できませんでした。", connection.Context, ex );
            }
        }

        void AppendDefinitionFields( XmlReader reader, Context.ConnectionClass connection )
        {
            // Passes each Definition inside the Context named like the connection to
            // ReadDefinitions. cname resets at each Context end, so a Definition outside that
            // Context is ignored.
            string cname = null;
            while ( ReadNextElement( reader, "Project" ) )
            {
                if ( reader.NodeType == XmlNodeType.Element )
                {
                    if ( reader.Name == "Context" )
                    {
                        cname = reader.GetAttribute( "name" );
                    }
                    else if ( reader.Name == "Definition" && connection.Name == cname )
                    {
                        this.ReadDefinitions( reader, connection.Context, true );
                    }
                }
                else if ( reader.NodeType == XmlNodeType.EndElement )
                {
                    if ( reader.Name == "Context" )
                    {
                        cname = null;
                    }
                }
            }
        }

        // 属性のデータ型をクラウドデータベースの型へマッピングする。
        internal override void ApplyKeyMapping( Context.Property p )
        {
            // Maps the property's data type to a remote type string before the base class runs.
            // Integer, Double, Decimal and TimeSpan become NUMBER, DateTime becomes DATETIME,
            // FileLink becomes the file type name and anything else becomes the string type. For
            // example, a TimeSpan value is sent as a number.
            Context.Mapping m = p.EnsureMapping();
            switch ( p.DataType )
            {
                case Model.DataTypes.Integer:
                case Model.DataTypes.Double:
                case Model.DataTypes.Decimal:
                    m.DataTypeString = "NUMBER";
                    break;
                case Model.DataTypes.DateTime:
                    m.DataTypeString = "DATETIME";
                    break;
                case Model.DataTypes.TimeSpan:
                    // クラウドデータベースの「時間」型は1日の時間の部分に限られるため数値とする。
                    m.DataTypeString = "NUMBER";
                    break;
                case Model.DataTypes.FileLink:
                    m.DataTypeString = FileTypeName; // "ファイル"
                    break;
                default:
                    m.DataTypeString = "文字列";
                    break;
            }
            base.ApplyKeyMapping( p );
        }
        public override string[] GetDataTypeList()
        {
            // Lists the type strings offered for mappings. DATE and TIME are offered here even
            // though ApplyKeyMapping never assigns them; ToFilterValue formats both.
            return new string[] {
                "文字列"
                , "ファイル"
                , "NUMBER"
                , "DATE"
                , "TIME"
                , "DATETIME"
            };
        }

        /// <summary>
        /// 指定されたコンテキストデータの更新日で最新のデータを返す。
        /// 返り値が null なら、入出力コンテキストの関連するデータが存在しない、
        /// または基のデータよりも新しくないことを示す。
        /// </summary>
        public override ContextData GetLatestContextData( ContextData record, Context.ConnectionClass connection )
        {
            // Fetches the server row that matches the record's stored key value. A query failure
            // returns null. When no row matches, the record is removed locally and null is
            // returned. Otherwise a scratch record is filled with the server values, and it is
            // returned only when the server timestamp is later than the record's UpdateTimeStamp.
            Context.PropertyKey primaryKey = connection.PrimaryKey;
            if ( primaryKey == null )
                return null; // 主キーを使用していない場合は取得しない。

            Context.Property prop = primaryKey.First;
            object value = connection.GetStoredPrimaryValues( record );
            if ( !this.FindRecord( connection, connection.Name, prop.DisplayName, value, out var values ) )
                return null;

            Context context = connection.Context;
            if ( values == null )
            {
                // 削除
                connection.RemoveFromRemoved( record );
                context.EntityClass.NotifyChanged( true );
                context.SetTargetRecords();
                return null;
            }
            // The original record's tick moves even when nothing newer is found.
            record.ReadTick = Startup.NextSequenceId;
            bool updated = false;
            ContextData test = context.CreateData();
            foreach ( var v in values )
            {
                Context.Property p = context.GetPropertyFromDisplayName( v.Key );
                // Names with no matching property, and values that cannot be cast to the
                // property's type, are skipped.
                if ( p != null && this.TryCastObject( p, v.Value, out var nv ) )
                {
                    if ( connection.TimeStampField == p )
                    {
                        // 属性毎にタイムスタンプを管理できないので、
                        //問答無用でタイムスタンプをレコードに適用してはならない。
                        if ( Model.IsNullOrEmpty( nv ) )
                        {
                            // An empty timestamp is copied as a plain value and never marks the
                            // row as newer.
                            test[ p ] = nv;
                        }
                        else
                        {
                            var ctus = Model.CastDateTime( nv );
                            test.UpdateTimeStamp = ctus; // 更新された
                            if ( record.UpdateTimeStamp < ctus )
                            {
                                test.ReadTick = Startup.NextSequenceId;
                                updated = true;
                            }
                        }
                    }
                    else
                    {
                        test.SetPropertyValue( p, nv, true );
                    }
                }
            }
            if ( updated )
            {
                // このタイミングで、対象コンテキストをロックしてデータのマージを行う場合、
                // デッドロックが発生する可能性がある。
                return test;
            }
            return null;
        }

        /// <summary>
        /// 指定されたレコードをクラウドデータベースのエンティティへ追加する。
        /// キーのないレコードは追加しない。
        /// </summary>
        public override bool AddContextDataSync( ContextData syncRecord, Context.ConnectionClass connection )
        {
            // A record with a null key is refused before any request; otherwise the single record
            // goes through InsertRecords.
            if ( syncRecord.GetKeyValue() == null )
            {
                return false;
            }
            List<ContextData> record = new List<ContextData>( 1 );
            record.Add( syncRecord );
            return this.InsertRecords( connection, record );
        }

        protected override bool StoreRecord( Context context, Dictionary<Context.Property, object> pv, DateTime uts, object pkv )
        {
            // Merges one row read from the server into the context. The record is found by primary
            // key or, without one, by the row key pkv, and a row whose key is among the locally
            // removed records is dropped. Locally modified rows keep their values and only get a
            // new read tick. Rows with an unchanged timestamp and an equal first-key value are
            // skipped. Otherwise the timestamp and every value are applied, and the row is added
            // or saved. Returns true when values were applied.
            Context.ConnectionClass c = context.Connection;
            Context.Property pc = c.PrimaryKey != null ? c.PrimaryKey.First : null;
            ContextData record;
            if ( pc == null )
            {
                record = context[ pkv ];
            }
            else
            {
                record = c.GetRecordByPrimary( pkv );
                if ( record == null && c.FindRemovedByPrimary( pkv ) != null )
                    return false;
            }
            bool added = record == null;
            if ( added )
            {
                record = context.CreateData( true );
                c.SetLatestReadTimeStamp( record, uts );
            }
            else
            {
                if ( record.IsModified )
                {
                    // この場合は変更前のデータについて通知を行わない。
                    record.ReadTick = c.ReadTick;
                    return false;
                }

                c.SetLatestReadTimeStamp( record, uts ); // UpdateTimeStamp の変更よりも先に。

                // データが一致するなら読込みの必要がないので終了する。
                if ( uts != DateTime.MinValue &&
                    record.UpdateTimeStamp == uts )
                {
                    if ( pc == null )
                        return false;
                    object pcv = record[ pc ];
                    if ( Model.EqualsValue( pcv, pv[ pc ], pc.DataType ) )
                        return false;
                }
            }
            if ( uts != DateTime.MinValue )
                c.ApplyTimeStamp( record, uts );

            foreach ( KeyValuePair<Context.Property, object> v in pv )
            {
                Context.Property p = v.Key;
                // A property mapped to the file type but not yet typed FileLink is switched to
                // FileLink before its value is set.
                if ( p.DataType != Model.DataTypes.FileLink && p.Mapping != null && p.Mapping.DataTypeString == FileTypeName )
                {
                    p.SetDataType( Model.DataTypes.FileLink );
                }
                object pvv = v.Value;
                record.SetPropertyValueSafe( p, pvv, false );
            }
            if ( pc == null && pkv != null )
                record.SetKeyValue( pkv );
            if ( added )
            {
                try
                {
                    context.AddDataReading( record );
                    if ( c.ConditionSet )
                        record.DetachFromElement();
                }
                catch ( Exception ex )
                {
                    this.NotifyFail( "CTN-28X", "行を追加できませんでした。", context, ex );
                }
            }
            else
            {
                context.EntityClass.PrepareData();
                context.SaveRecordElement( record );
                c.StorePrimaries( record );
                if ( c.ConditionSet )
                    record.RefreshElement();
            }
            return true;
        }

        /// <summary>
        /// Sends the given records as inserts in as many requests as the limits need, each tried up
        /// to twice. Meta with the auto-number is added only to the final batch when sync keys are
        /// on. Duplicates with renumbering enabled get new keys, and the loop goes round again.
        /// Success means every record was confirmed; otherwise their writing marks are cleared.
        /// File uploads follow and can also make the result false.
        /// </summary>
        private bool InsertRecords( Context.ConnectionClass c, List<ContextData> records )
        {
            string dsid = c.CurrentDataSourceName;
            Context context = c.Context;
            context.GenerateData();
            c.ChangeWriteDepth( true );
            this.ResetErrorCounter();
            NotificationService ns = this.manager.GetService<NotificationService>();
            ProgressTracker notification = ns.CreateReporter();
            notification.StartProgress( records.Count );
            bool ok = false;
            var info = new SyncBatch();
            info.InsertList = records;
            info.ReloadList = new List<ContextData>();
            int cnt = records != null ? records.Count : 0;
            bool state = true;
            // ok is set once a batch is the last one. A failed send does not stop the loop; only
            // an Empty batch or a final batch ends it.
            while ( !ok )
            {
                MemoryStream ms = new MemoryStream();
                XmlWriter xmlWriter = CreateRequestWriter( dsid, c.Name, ms );
                WriteResult status = this.WriteInserts( xmlWriter, ms, context, records, info.ReloadList, notification );
                // Nothing is left to send. cnt becomes 0, so when nothing was sent at all the
                // result is true.
                if ( status == WriteResult.Empty )
                {
                    // 書出し無し
                    cnt = 0;
                    break;
                }
                else if ( status != WriteResult.MoreBatches )
                {
                    ok = true;
                }
                if ( ok && c.EnableSyncKey )
                {
                    this.WriteMeta( xmlWriter, c );
                }
                xmlWriter.WriteEndElement();
                uint rev = Startup.NextSequenceId;
                string reqst = FinishRequest( ms, xmlWriter );
                for ( int i = 0; i < 2; i++ )
                {
                    XmlReader reader;
                    string xml;
                    try
                    {
                        reader = this.RequestAction( reqst, dsid, out xml );
                    }
                    catch ( Exception ex )
                    {
                        if ( i < 1 ) continue;
                        this.NotifyFail( LocalizedMessage.CreateWithCode( "CTN-44X", "クラウドデータベースのエンティティ({0})でレコードを挿入できませんでした。", c.Name ), c.Context, ex );
                        break;
                    }
                    if ( reader != null )
                    {
                        ReadResult code;
                        try
                        {
                            code = this.ReadWriteResponse( reader, c, true, rev, info );
                        }
                        catch ( XmlException ex )
                        {
                            this.NotifyFail( "CTN-50X", "次のレスポンスが解釈できません。\n" + xml, c.Context, ex );
                            break;
                        }
                        if ( code != ReadResult.Retry )
                        {
                            state = code == ReadResult.Succeeded;
                            break;
                        }
                    }
                }
                if ( !state && c.RenumberingPrimary && c.RenumberingList.Count > 0 )
                {
                    this.RenumberPrimaryKeys( c );
                    ok = false; // 再採番した場合は再度書き出す。
                }
            }
            notification.EndProgress();

            // info.InsertedCount accumulates over all batches and retries, so this compares the
            // confirmed inserts with the number of records passed in.
            state = info.InsertedCount == cnt;
            if ( !state )
                c.UnflagWriting( records );

            if ( !this.UploadFiles( c, records, null, dsid ) )
                state = false;

            c.ChangeWriteDepth( false );
            return state;
        }

        /// <summary>
        /// 主キー同期用のメタ情報を書き出す。
        /// </summary>
        private void WriteMeta( XmlWriter xmlWriter, Context.ConnectionClass connection )
        {
            // 主キー同期用のメタ情報
            xmlWriter.WriteStartElement( "Meta" );
            // Sends the entity's current AutoNumberValue as incrementno. QueryRecords applies an
            // incrementno found on a Definition through SetIncrementNumber.
            xmlWriter.WriteAttributeString( "incrementno", connection.Context.EntityClass.AutoNumberValue.ToString() );
            xmlWriter.WriteEndElement();    // Meta
        }

        // 属性をアップロードデータ対象属性として格納した新しいリスト。
        private List<Context.Property> GetFileProperties( Context.ConnectionClass connection )
        {
            // Selects properties by their mapping type string, not by data type; ExportFiles and
            // ImportFiles instead look for the FileLink data type.
            List<Context.Property> files = new List<Context.Property>();
            foreach ( Context.Property p in connection.Context.PropertyList )
            {
                if ( p.Mapping != null && p.Mapping.DataTypeString == FileTypeName )
                    files.Add( p );
            }
            return files;
        }

        /// <summary>
        /// 指定されたレコードでクラウドデータベースの行を修正する。
        /// </summary>
        public override void ChangeContextDataSync( ContextData syncRecord, Context.ConnectionClass connection )
        {
            // Exceptions are reported instead of thrown, and the update count is discarded.
            try
            {
                List<ContextData> records = new List<ContextData>();
                records.Add( syncRecord );
                this.UpdateRecords( connection, records );
            }
            catch ( Exception ex )
            {
                this.NotifyFail( "CTN-33X", "クラウドデータベースのエンティティ(" + connection.Name + ")のレコードを修正できませんでした。", connection.Context, ex );
            }
        }

        public override int ChangeAllContextDataSync( Context context, Context.ConnectionClass connection )
        {
            // Gathers only the records flagged Updated and returns how many of them the server
            // confirmed.
            List<ContextData> updated = new List<ContextData>();
            this.CollectFlaggedRecords( connection, null, updated );

            return this.UpdateRecords( connection, updated );
        }

        /// <summary>
        /// Batches updates the same way InsertRecords batches inserts, but stops at the first
        /// failed request. Files are uploaded only when the loop reached a final batch. Writing
        /// marks are cleared afterwards whenever the permission check passed, and the confirmed
        /// count is returned; a conflict counts as confirmed.
        /// </summary>
        private int UpdateRecords( Context.ConnectionClass connection, List<ContextData> updated )
        {
            if ( updated.Count == 0 )
                return 0;

            Context context = connection.Context;

            if ( !connection.CanInsertRecords() )
            {
                this.NotifyFail( LocalizedMessage.CreateWithCode( "CTN-39F", "コンテキスト({place})の行を修正する権限がありません。", new object[ 0 ] ), connection.Context );
                return 0;
            }

            // クラウドデータベースのデータを更新
            string dsid = connection.CurrentDataSourceName;
            context.GenerateData();
            connection.ChangeWriteDepth( true );
            this.ResetErrorCounter();
            int cnt = updated.Count;
            NotificationService notificationService = this.manager.GetService<NotificationService>();
            ProgressTracker notification = notificationService.CreateReporter();
            notification.StartProgress( cnt );

            bool ok = false;
            var info = new SyncBatch();
            info.UpdateList = updated;
            while ( !ok )
            {
                MemoryStream ms = new MemoryStream();
                XmlWriter xmlWriter = CreateRequestWriter( dsid, connection.Name, ms );
                WriteResult status = this.WriteUpdates( xmlWriter, ms, connection, updated, notification );
                if ( status == WriteResult.Empty )
                {
                    // 書出し無し
                    cnt = 0;
                    break;
                }
                else if ( status != WriteResult.MoreBatches )
                {
                    ok = true;
                }
                if ( ok && connection.EnableSyncKey )
                    this.WriteMeta( xmlWriter, connection );
                xmlWriter.WriteEndElement();
                uint rev = Startup.NextSequenceId;
                string requestText = FinishRequest( ms, xmlWriter );

                bool state = false;
                for ( int i = 0; i < 2; i++ )
                {
                    XmlReader reader;
                    string xml;
                    try
                    {
                        reader = this.RequestAction( requestText, dsid, out xml );
                    }
                    catch ( Exception ex )
                    {
                        if ( i < 1 ) continue;
                        this.NotifyFail( LocalizedMessage.CreateWithCode( "CTN-34X", "クラウドデータベースのエンティティ({0})でレコードを修正できませんでした。", connection.Name ), connection.Context, ex );
                        break;
                    }
                    if ( reader != null )
                    {
                        ReadResult code;
                        try
                        {
                            code = this.ReadWriteResponse( reader, connection, false, rev, info );
                        }
                        catch ( XmlException ex )
                        {
                            this.NotifyFail( "CTN-51X", "次のレスポンスが解釈できません。\n" + xml, connection.Context, ex );
                            break;
                        }
                        if ( code != ReadResult.Retry )
                        {
                            state = code == ReadResult.Succeeded;
                            break;
                        }
                    }
                }
                if ( !state )
                    break;
            }
            notification.EndProgress();

            if ( ok )
            {
                this.UploadFiles( connection, null, updated, dsid );
            }

            connection.UnflagWriting( updated ); // フラグをクリアしておく。
            connection.ChangeWriteDepth( false );
            connection.MarkWriteTick();
            return info.UpdatedCount;
        }

        /// <summary>
        /// EP同期データを削除して判定結果を返す
        /// </summary>
        public override bool DeleteContextDataSync( ContextData record, Context.ConnectionClass connection )
        {
            // The record argument is not consulted. Every pending row in RemovedList is sent, and
            // true means all of them were confirmed.
            return this.DeleteRecords( connection );
        }

        /// <summary>
        /// EP同期データを削除して判定結果を返す
        /// </summary>
        public override void DeleteAllContextDataSync( Context.ConnectionClass connection )
        {
            this.DeleteRecords( connection );
        }

        /// <summary>
        /// Sends RemovedList in batches through WriteDeletes until a batch is the last one or a
        /// request fails. Confirmed deletes leave RemovedList while the reply is parsed, so cnt is
        /// taken first. Returns true when every pending delete was confirmed, or when nothing was
        /// eligible.
        /// </summary>
        private bool DeleteRecords( Context.ConnectionClass connection )
        {
            string dsid = connection.CurrentDataSourceName;
            connection.Context.GenerateData();
            this.ResetErrorCounter();
            connection.ChangeWriteDepth( true );

            this.StartProgress( connection.RemovedList.Count );
            var info = new SyncBatch();
            int cnt = connection.RemovedList.Count;

            bool ok = false;
            while ( !ok )
            {
                MemoryStream ms = new MemoryStream();
                XmlWriter xmlWriter = CreateRequestWriter( dsid, connection.Name, ms );
                WriteResult ret = this.WriteDeletes( xmlWriter, ms, connection );
                if ( ret == WriteResult.Empty )
                {
                    // 書出し無し
                    cnt = 0;
                    break;
                }
                else if ( ret != WriteResult.MoreBatches )
                {
                    ok = true;
                }
                xmlWriter.WriteEndElement();
                uint rev = Startup.NextSequenceId;

                string requestText = FinishRequest( ms, xmlWriter );

                bool state = false;
                for ( int i = 0; i < 2; i++ )
                {
                    XmlReader reader;
                    try
                    {
                        reader = this.RequestAction( requestText, dsid, out string xml );
                    }
                    catch ( Exception ex )
                    {
                        if ( i < 1 ) continue;
                        this.NotifyFail( LocalizedMessage.CreateWithCode( "CTN-45X", "クラウドデータベースのエンティティ({0})からレコードを削除できませんでした。", connection.Name ), connection.Context, ex );
                        break;
                    }
                    if ( reader != null )
                    {
                        ReadResult code = this.ReadWriteResponse( reader, connection, false, rev, info );
                        if ( code != ReadResult.Retry )
                        {
                            state = code == ReadResult.Succeeded;
                            break;
                        }
                    }
                }
                if ( !state )
                    break;
            }
            this.EndProgress();

            connection.UnflagWriting( connection.RemovedList );
            connection.ChangeWriteDepth( false );
            connection.MarkWriteTick();
            return info.DeletedCount == cnt;
        }

        /// <summary>
        /// 指定されたキーが存在するかを返す。
        /// </summary>
        public override DataPersistence.KeyExistState TryExistKey( Context.ConnectionClass connection, object key )
        {
            // Composite keys, given as object arrays, cannot be checked and return Failed.
            // Otherwise the first key property is queried for equality: a row means Exist, no row
            // means NotExist and a failed query means Failed.
            if ( key is object[] )
            {
                return DataPersistence.KeyExistState.Failed;
            }
            Context.Property primaryKey = connection.PrimaryKey.Properties[ 0 ];
            if ( this.FindRecord( connection, connection.Name, primaryKey.DisplayName, key, out var record ) )
            {
                if ( record == null )
                    return DataPersistence.KeyExistState.NotExist;
                return DataPersistence.KeyExistState.Exist;
            }
            return DataPersistence.KeyExistState.Failed;
        }

        public override bool IsKeyExists( Context.ConnectionClass connection, IList<object> keyList )
        {
            // Sends one IN query on the first key property with all keys joined by commas; for
            // example 5, 7 and 9 become 5,7,9. Composite keys become empty entries. Returns true
            // when at least one row comes back, so it tells whether any key exists, not whether
            // all do.
            string[] values = new string[ keyList.Count ];
            for ( int i = 0; i < keyList.Count; i++ )
            {
                if ( keyList[ i ] is object[] )
                {
                    values[ i ] = "";
                }
                else
                {
                    values[ i ] = Model.CastString( keyList[ i ] );
                }
            }
            QueryStringBuilder p = new QueryStringBuilder();
            Context.Property primaryKey = connection.PrimaryKey.Properties[ 0 ];
            p.Add( "fields[]", primaryKey.DisplayName );
            p.Add( "operators[]", "IN" );
            p.Add( "values[]", string.Join( ",", values ) );
            List<RecordValues> list = this.QueryRecords( connection, connection.Name, p, true );

            return list != null && list.Count > 0;
        }

        /// <summary>
        /// クラウドデータベースから主キー同期された主キーを取得して、
        /// コンテキストのエンティティクラスへ設定する。
        /// </summary>
        public override bool ReadLatestAutoNumber( Context.ConnectionClass connection, Entity entity )
        {
            // Reads this entity's row from the sync-key table named by the project's data source
            // and applies its number as the entity's increment. Each call checks that the table
            // exists and records the outcome in the data source's existState; a NotExist state
            // skips later reads. The row is cached under "dataSet.entity" for
            // WriteLatestAutoNumber, and a missing row removes that cache entry. Returns
            // SetIncrementNumber's result, or false at any earlier stop.
            CloudDbDataSource cds = connection.DataSource as CloudDbDataSource;
            if ( cds != null )
            {
                if ( cds.HasError )
                    return false;
                if ( cds.existState == DataSource.ExistState.NotExist )
                {
                    return false;
                }
            }
            string entityName = GetSyncKeyEntity( connection.Project );
            if ( string.IsNullOrEmpty( entityName ) )
            {
                return false;
            }
            string dataSetId = connection.CurrentDataSourceName;
            if ( !this.Exists( dataSetId, entityName ) )
            {
                if ( cds != null )
                {
                    cds.existState = DataSource.ExistState.NotExist;
                }
                return false;
            }
            if ( cds != null )
            {
                cds.existState = DataSource.ExistState.Exist;
            }
            if ( !this.FindRecord( connection, entityName, "table", connection.Name, out var dict ) )
                return false;
            string key = dataSetId + "." + connection.Name;
            if ( dict == null )
            {
                this.autoNumberTables.Remove( key ); // 削除された場合があるので取得できなかった場合はリストから削除する。
                return false;
            }
            this.autoNumberTables[ key ] = dict;
            bool decr = false;
            if ( dict.TryGetValue( "number", out string v ) )
            {
                decr = this.SetIncrementNumber( entity, v );
            }
            return decr;
        }

        /// <summary>
        /// クラウドデータベースへ主キー同期テーブルの情報を格納する。
        /// </summary>
        public override bool WriteLatestAutoNumber( int autoNumber, object key, Context.ConnectionClass connection )
        {
            // Stores autoNumber and key in the sync-key table, and runs only after
            // ReadLatestAutoNumber has seen the table exist. The cached row decides between Update
            // and Insert, and an Insert marks table as the key property. The request is sent up to
            // twice. On Failed the cache entry is dropped, so the next call queries the server
            // again.
            CloudDbDataSource cds = connection.DataSource as CloudDbDataSource;
            if ( cds != null )
            {
                if ( cds.HasError )
                    return false;
                if ( cds.existState != DataSource.ExistState.Exist )
                    return false;
            }
            string entityName = GetSyncKeyEntity( connection.Project );
            if ( string.IsNullOrEmpty( entityName ) )
            {
                return false;
            }

            string dataSetId = connection.CurrentDataSourceName;
            string dkey = dataSetId + "." + connection.Name;
            if ( !this.autoNumberTables.TryGetValue( dkey, out var dict ) )
            {
                if ( !this.FindRecord( connection, entityName, "table", connection.Name, out dict ) )
                    return false;
                this.autoNumberTables[ dkey ] = dict;
            }
            bool update = dict != null; // 属性取得直後に更新する時は、Dict は取得直後のまま。
            MemoryStream ms = new MemoryStream();
            XmlWriter writer = CreateRequestWriter( dataSetId, entityName, ms );
            writer.WriteStartElement( update ? "Update" : "Insert" );

            writer.WriteStartElement( "Data" );

            writer.WriteStartElement( "Property" );
            writer.WriteAttributeString( "id", "table" );
            writer.WriteAttributeString( "value", connection.Name );
            if ( !update )
                writer.WriteAttributeString( "key", "true" );
            writer.WriteEndElement();

            writer.WriteStartElement( "Property" );
            writer.WriteAttributeString( "id", "number" );
            writer.WriteAttributeString( "value", Model.CastString( autoNumber ) );
            writer.WriteEndElement();

            writer.WriteStartElement( "Property" );
            writer.WriteAttributeString( "id", "key" );
            writer.WriteAttributeString( "value", Model.CastString( key ) );
            writer.WriteEndElement();

            writer.WriteEndElement();   // Data

            writer.WriteEndElement();   // Insert or Update

            writer.WriteEndElement();   // Context

            string requestText = FinishRequest( ms, writer );
            var code = ReadResult.Failed;
            for ( int i = 0; i < 2; i++ )
            {
                XmlReader reader;
                try
                {
                    reader = this.RequestAction( requestText, dataSetId, out string xml );
                }
                catch ( Exception ex )
                {
                    if ( i < 1 ) continue;
                    this.NotifyFail( LocalizedMessage.CreateWithCode( "CTN-47X", "クラウドデータベースの主キー同期テーブルを修正できませんでした。", connection.Name ), connection.Context, ex );
                    break;
                }
                if ( reader != null )
                {
                    code = this.ReadActionResponse( reader, connection.Context );
                    if ( code != ReadResult.Retry )
                        break;
                }
            }
            if ( code == ReadResult.Failed )
            {
                // クラウドデータベースに実際に行が書き出されたのか、またデータができたのか判らないので一覧から削除しておく。
                this.autoNumberTables.Remove( dataSetId + "." + connection.Name );
            }
            return code == ReadResult.Succeeded;
        }

        /// <summary>
        /// Creates the sync-key table as a preserved Definition with three untyped properties:
        /// table as the key, number, and key. Unlike the read paths, it does not log in first, and
        /// it is sent up to twice in the same way as ExportDefinition.
        /// </summary>
        internal bool CreateSyncTable( Project project )
        {
            string dataSetId = GetSourceName( project );
            string entityName = GetSyncKeyEntity( project );
            MemoryStream ms = new MemoryStream();
            XmlWriter writer = CreateRequestWriter( dataSetId, entityName, ms );
            writer.WriteStartElement( "Definition" );
            writer.WriteAttributeString( "preserve", "true" );

            writer.WriteStartElement( "Property" );

            writer.WriteAttributeString( "id", "table" );
            writer.WriteAttributeString( "key", "true" );
            // 型は明示的に出力しない

            writer.WriteEndElement();   // Property

            writer.WriteStartElement( "Property" );

            writer.WriteAttributeString( "id", "number" );

            writer.WriteEndElement();   // Property

            writer.WriteStartElement( "Property" );

            writer.WriteAttributeString( "id", "key" );
            writer.WriteEndElement();   // Property
            writer.WriteEndElement();   // Definition
            writer.WriteEndElement();   // Context

            string requestText = FinishRequest( ms, writer );
            ReadResult state = ReadResult.Failed;
            for ( int i = 0; i < 2; i++ )
            {
                XmlReader reader = this.RequestAction( requestText, dataSetId, out string xml );
                if ( reader != null )
                {
                    state = this.ReadActionResponse( reader, null );
                    if ( state != ReadResult.Retry )
                        break;
                }
            }
            return state == ReadResult.Succeeded;
        }

        public override bool IsEnableSyncAutoNumber( Context.ConnectionClass connection )
        {
            // Enabled only when the connection parameter is exactly "1".
            return connection.GetParameter( AutoNumberSyncParameter ) == "1";
        }
        /// <summary>
        /// Queries one entity for rows whose attribute equals the value. Returns false when the
        /// query fails. Otherwise returns true, with dict null when no row matched and the first
        /// row when one or more did.
        /// </summary>
        bool FindRecord( Context.ConnectionClass c, string entityName, string attrkey, object attrv, out RecordValues dict )
        {
            QueryStringBuilder p = new QueryStringBuilder();
            p.Add( "fields[]", attrkey );
            p.Add( "operators[]", "EQ" );
            p.Add( "values[]", Model.CastString( attrv ) );
            List<RecordValues> list = this.QueryRecords( c, entityName, p, true );

            if ( list == null )
            {
                dict = null;
                return false;
            }
            if ( list.Count == 0 )
            {
                dict = null; // データがない。
            }
            else
            {
                dict = list[ 0 ];
            }
            return true;
        }

        /// <summary>
        /// Maps property ids to string values for one row.
        /// </summary>
        public class RecordValues : Dictionary<string, string>
        {
        }
        /// <summary>
        /// Runs an export query and returns rows as id-to-value maps, or null on any failure. Both
        /// the long form, Data with Property(id, value), and the short form, D with P(K, V), are
        /// accepted. For the connection's own entity with data sync on, the timestamp property's
        /// value is replaced by the row's updated attribute rendered with DateTime.ToString. A 401
        /// logs in again and repeats the query once with preserve false, which here acts as the
        /// re-login allowance.
        /// </summary>
        List<RecordValues> QueryRecords( Context.ConnectionClass c, string entityName, QueryStringBuilder p, bool preserve )
        {
            string dataSetId = c.CurrentDataSourceName;
            // lite is added to the caller's builder in place.
            p.Add( "lite", "" );

            XmlReader reader;
            string text;
            try
            {
                reader = this.RequestData( entityName, dataSetId, p, false, out text );
            }
            catch ( Exception e )
            {
                this.NotifyFail( "CTN-29X", "クラウドデータベースへ接続できませんでした。", c.Context, e );
                return null;
            }
            if ( reader == null )
                return null;

            string tsField;
            if ( entityName == c.Name )
            {
                // When IsDataSync is true, TimeStampField must be non-null here.
                tsField = c.IsDataSync ? c.TimeStampField.DisplayName : null;
            }
            else
            {
                tsField = null;
            }

            bool ok = true;
            var list = new List<RecordValues>();
            try
            {
                while ( ReadNextElement( reader, "Project" ) )
                {
                    XmlNodeType t = reader.NodeType;
                    string name = reader.Name;
                    if ( t == XmlNodeType.Element )
                    {
                        if ( name == "Context" )
                        {
                            string cname = reader.GetAttribute( "name" );
                            if ( entityName != cname )
                                continue;

                            while ( ReadNextElement( reader, "Context" ) )
                            {
                                if ( IsElementNamed( reader, "Data" ) || IsElementNamed( reader, "D" ) )
                                {
                                    string s = reader.GetAttribute( "updated" );
                                    var sjList = new RecordValues();
                                    while ( ReadNextElementOrEnd( reader, "Data", "D" ) )
                                    {
                                        string pid, value;
                                        if ( IsElementNamed( reader, "Property" ) )
                                        {
                                            pid = reader.GetAttribute( "id" );
                                            value = reader.GetAttribute( "value" );
                                            sjList[ pid ] = value;
                                        }
                                        else if ( IsElementNamed( reader, "P" ) )
                                        {
                                            pid = reader.GetAttribute( "K" );
                                            value = reader.GetAttribute( "V" );
                                            sjList[ pid ] = value;
                                        }
                                        else continue;
                                        if ( pid == tsField && !string.IsNullOrEmpty( s ) && DateTime.TryParse( s, out DateTime ts ) )
                                        {
                                            sjList[ tsField ] = ts.ToString();
                                        }
                                    }
                                    list.Add( sjList );
                                }
                                else if ( IsElementNamed( reader, "Definition" ) )
                                {
                                    string rcrs = reader.GetAttribute( "incrementno" );
                                    if ( !string.IsNullOrEmpty( rcrs ) )
                                    {
                                        this.SetIncrementNumber( c.Context.EntityClass, rcrs );
                                    }
                                    while ( ReadNextElement( reader, "Definition" ) ) ;
                                }
                            }
                        }
                        else if ( IsElementNamed( reader, "Error" ) )
                        {
                            string code = reader.GetAttribute( "code" );
                            if ( code == "401" & preserve )
                            {
                                if ( !this.Login() )
                                    return null;
                                return this.QueryRecords( c, entityName, p, false );
                            }
                            else if ( reader.Read() )
                            {
                                // Errors are reported as errors rather than failures, and only
                                // while the connection's HasError is false; a 404 also puts the
                                // data source in its error state.
                                if ( !c.HasError )
                                    this.NotifyError( LocalizedMessage.CreateWithCode( "CTN-13E", "クラウドデータベースの読込み失敗:{0}", reader.Value ), c.Context );
                                if ( code == "404" )
                                {
                                    // 対象データが存在しない場合、データソースがエラー状態となる。
                                    this.RaiseDataSourceError( c );
                                }
                                ok = false;
                            }

                        }
                    }
                }
            }
            catch ( XmlException ex )
            {
                this.NotifyFail( "CTN-52X", "次のレスポンスが解釈できません。\n" + text, c.Context, ex );
                ok = false;
            }
            catch ( Exception ex )
            {
                this.NotifyFail( "CTN-30X", "クラウドデータベースからの読み込みに失敗しました。", c.Context, ex );
                ok = false;
            }
            return ok ? list : null;
        }
        internal static string GetSourceName( Project b )
        {
            // Uses the name of the project's cloud data source, falling back to the project's own
            // name.
            CloudDbDataSource ds = b.cloudDbSource;
            return ds == null ? b.Name : ds.Name;
        }

        public static string GetSyncKeyEntity( Project b )
        {
            CloudDbDataSource ds = b.cloudDbSource;
            if ( ds == null )
                return null;
            return ds.SyncAutoNumberKeyEntity;
        }

        public override void SetConnection( Context.ConnectionClass connection )
        {
            // Leaves an existing CloudDbDataSource in place. Otherwise the dataset parameter picks
            // the source: an empty value means the project's default source, and a named one is
            // found, or created, on the project.
            if ( connection.DataSource is CloudDbDataSource )
                return;
            string dsid = connection.GetParameter( DatasetParameter );
            if ( string.IsNullOrEmpty( dsid ) )
            {
                connection.DataSource = connection.Project.cloudDbSource;
                return;
            }
            var ds = connection.Project.FindCloudDbSource( dsid );
            if ( ds == null )
            {
                ds = connection.Project.CreateCloudDbSource( dsid );
            }
            connection.DataSource = ds;
        }

        /// <summary>
        /// Starts every request document: a Project root with the data set id and a fresh
        /// requestid, plus an open Context when entity is non-null. UTF-8 is written without a byte
        /// order mark. Callers must close the Context and any sections themselves, because
        /// FinishRequest closes only the Project.
        /// </summary>
        static XmlWriter CreateRequestWriter( string dataSetId, string entity, MemoryStream ms )
        {
            XmlWriterSettings xws = new XmlWriterSettings();
            xws.Encoding = new UTF8Encoding( false );
            var xmlWriter = XmlWriter.Create( ms, xws );
            xmlWriter.WriteStartElement( "Project" );
            xmlWriter.WriteAttributeString( "name", dataSetId );
            xmlWriter.WriteAttributeString( "requestid", NewRequestId() );

            if ( entity != null )
            {
                xmlWriter.WriteStartElement( "Context" );
                xmlWriter.WriteAttributeString( "name", entity );
            }
            return xmlWriter;
        }

        /// <summary>
        /// Closes the Project root, flushes, and reads the whole stream back as a string. The
        /// stream is closed afterwards, so the writer cannot be used again.
        /// </summary>
        static string FinishRequest( MemoryStream ms, XmlWriter xmlWriter )
        {
            xmlWriter.WriteEndElement();
            xmlWriter.Flush();
            ms.Seek( 0, SeekOrigin.Begin );
            StreamReader sr = new StreamReader( ms );
            string xml = sr.ReadToEnd();
            sr.Close();
            ms.Close();
            return xml;
        }

        /// <summary>
        /// Builds the export path from the mode and the URL-encoded data set id, adding the entity
        /// when one is given. Filters travel as a UTF-8 form body, so Send falls back to the form
        /// content type. Progress is shown only when preserve is false.
        /// </summary>
        XmlReader RequestExport( string actionName, string entityName, string dataSetId, QueryStringBuilder field, bool preserve, out string xml )
        {
            if ( field == null )
                field = new QueryStringBuilder();
            string path = "?mode=" + actionName + "&projectid=" + HttpUtility.UrlEncode( dataSetId );
            if ( !string.IsNullOrEmpty( entityName ) )
            {
                path += "&entity=" + HttpUtility.UrlEncode( entityName );
            }
            IProgressNotifier notifier = preserve ? null : this.manager.GetService<IProgressNotifier>();
            string requestXml = (field != null) ? field.ToQueryString(Encoding.UTF8) : string.Empty;
            return this.Request( path, requestXml, null, out xml, notifier );
        }

        XmlReader RequestDefinition( string entityName, string dataSetId )
        {
            return RequestExport( "export-definition", entityName, dataSetId, null, false, out var _ );
        }

        // number は最大値(2147483647)として10桁で返ることがある。
        XmlReader RequestData( string entityName, string dataSetId, QueryStringBuilder field, bool preserve, out string xml )
        {
            return RequestExport( "export-xml", entityName, dataSetId, field, preserve, out xml );
        }

        /// <summary>
        /// Action requests post the XML document text with the application/xml content type.
        /// </summary>
        XmlReader RequestAction( string requestText, string dataSetId, out string xml )
        {
            string actionName = "?mode=action&projectid=" + HttpUtility.UrlEncode( dataSetId );
            return this.Request( actionName, requestText, out xml );
        }

        XmlReader Request( string actionName, string requestXmlText, out string xml )
        {
            if ( requestXmlText == null )
                requestXmlText = string.Empty;
            return Request( actionName, requestXmlText, "application/xml", out xml, null );
        }

        /// <summary>
        /// An empty or missing reply returns null, which callers treat as no reply. Otherwise the
        /// text is wrapped in a reader and also returned through xml for error messages.
        /// </summary>
        XmlReader Request( string actionName, string requestXmlText, string contentType, out string xml, IProgressNotifier notifier )
        {
            xml = this.Send( actionName, requestXmlText, contentType, notifier );
            if ( string.IsNullOrEmpty( xml ) )
                return null;
            return XmlReader.Create( new StringReader( xml ) );
        }

        /// <summary>
        /// Sends one request and returns the raw reply text. Headers are cleared and set again each
        /// time: the content type (form-encoded by default), a Japanese Accept-Language, and the
        /// project name when there is one. A text/html reply throws with the body attached. After
        /// success, the client's current URL and index are stored in the static fields, so later
        /// clients and error messages use the server that answered.
        /// </summary>
        string Send( string path, string requestXmlText, string contentType, IProgressNotifier printer )
        {
            ContexerWebClient client = this.CreateClient();
            WebHeaderCollection headers = client.Headers;
            headers.Clear();
            if ( string.IsNullOrEmpty( contentType ) )
                contentType = "application/x-www-form-urlencoded";
            headers.Add( "Content-Type", contentType );
            headers.Add( "Accept-Language", "ja" );

            string projectName = this.mainFormService.mainForm.Project.Name;
            if ( !string.IsNullOrEmpty( projectName ) )
            {
                // The name is sent as Base64 of its UTF-8 bytes; for example, a project named ab
                // is sent as YWI=.
                headers.Add( "X-Ctp-Name", Convert.ToBase64String( Encoding.UTF8.GetBytes( projectName ) ) );
            }

            string xml = client.UploadStringWithProgress( path, requestXmlText, printer );
            if ( client.ResponseHeaders != null )
            {
                string cts = client.ResponseHeaders[ HttpResponseHeader.ContentType ];
                if ( cts != null && cts.StartsWith( "text/html" ) )
                {
                    throw new Exception( "クラウドデータベースへの要求が完了しませんでした。" + xml );
                }
            }
            serverUrl = client.CurrentUrl;
            activeUrlIndex = client.ActiveUrlIndex;
            return xml;
        }

        /// <summary>
        /// When the session has no company, saved credentials are tried first, and a failure
        /// returns false. The login request passes the company as sid. A result attribute of true
        /// sets loggedIn; otherwise saved credentials are tried again and their outcome becomes
        /// loggedIn. No reply, or a reply without a root element, is reported and returns false.
        /// </summary>
        internal bool Login()
        {
            if ( string.IsNullOrEmpty( SiteContext.session.company ) )
            {
                if ( !SiteContext.LoginWithSavedCredentials() )
                {
                    return false;
                }
            }
            XmlReader xmlReader = this.Request( "?mode=login&sid=" + SiteContext.session.company, null, out string xml );
            if ( xmlReader == null )
            {
                this.NotifyFail( "CTN-14F", "クラウドデータベースでのユーザ認証に失敗しました。コンテキサーのサイトへログインする必要があります。", null );
                return false;
            }
            XmlDocument xmlDocument = new XmlDocument();
            xmlDocument.Load( xmlReader );
            if ( xmlDocument.DocumentElement != null )
            {
                this.loggedIn = xmlDocument.DocumentElement.Attributes[ "result" ].Value == "true";
                if ( !this.loggedIn )
                {
                    this.loggedIn = SiteContext.LoginWithSavedCredentials();
                }
                return this.loggedIn;
            }
            this.NotifyFail( "CTN-15F", "サーバーからの応答の処理に失敗しました。", null );
            return false;
        }

        /// <summary>
        /// Creates an entity and a connected context for a remote table, and points its connection
        /// at this persistence and at the given data source. The entity's default primary key is
        /// removed and the attributes are filled from the remote definition. Write permission
        /// follows the project licence. If building fails, the error is shown and null is returned.
        /// </summary>
        public override Context CreatePanel( Project project, DataSource dataSource, string tableName )
        {
            Entity entity = project.AddEntityUnique( tableName );
            // The context id is made unique from tableName plus "_cloud", for example
            // orders_cloud.
            string pid = project.MakeUniqueContextId( tableName + "_" + Extension );
            Context c = project.AddContext( pid, Context.UseType.Connect, entity );
            c.Title = tableName + " (クラウドデータベース)";
            c.Remark = "[自動生成]";
            Context.ConnectionClass cc = c.Connection;
            cc.DataSource = dataSource;
            cc.Persistence = this;
            cc.IsPermissionWrite = MainForm.IsLicensed( ContextKind.Project );
            cc.Name = tableName;
            c.Frame = null;
            string dsid = GetSourceName( project );
            try
            {
                entity.AttributeList.Remove( entity.PrimaryKey );
                this.AppendDefinitionFields( cc );

                c.SyncAttributes();

                c.MakeContextClass();   // これはコード生成のため
            }
            catch ( Exception ex )
            {
                Startup.ShowError( "CTG-11X", "入出力コンテキストの生成", ex, c );
                return null;
            }
            return c;
        }

        /// <summary>
        /// Creates a connected copy of an existing context that writes to the remote store. The
        /// copy is marked filled, is not in transfer mode, is named after the entity and uses the
        /// key property as its primary key. Every copied row is flagged for insert, so the next
        /// write sends all of them.
        /// </summary>
        internal Context CreateSyncContext( Project project, Context llContext )
        {
            string pid = project.MakeUniqueContextId( llContext.Id + "_" + Extension );
            Context c = project.AddContext( pid, Context.UseType.Connect, llContext.EntityClass );
            c.Title = c.Id + " (クラウドデータベース)";
            c.Remark = "[自動生成]" + llContext.Id + "保存用";
            Context.ConnectionClass cc = c.Connection;

            cc.Persistence = this;
            cc.IsPermissionWrite = true;
            cc.Name = llContext.EntityClass.Id;
            cc.IsFilled = true;
            cc.IsTransfer = false;
            c.Frame = null;
            c.ReloadRecords();
            c.SelectedRecord = null;
            c.Copy( llContext );

            Context.Property pp = c.GetKeyProperty();
            if ( pp != null )
            {
                cc.SetPrimaryKey( llContext.CreatePropertyKey( new Context.Property[] { pp } ) );
            }

            if ( llContext.ContextType != Context.UseType.Connect )
            {
                cc.NormalizeProperties();
            }
            foreach ( ContextData di in c.DataList )
            {
                di.SetInsertFlag( true );
            }

            // コード生成
            c.MakeContextClass();

            return c;
        }

        public override bool CanGetDefinition {
            get {
                return true;
            }
        }
        public override bool ProvideRecordTimeStamp {
            get {
                return true;
            }
        }
        public override bool CanCreatePanel {
            get {
                return true;
            }
        }
        public override string DisplayName {
            get {
                return "クラウドデータベース";
            }
        }
        public override string Name {
            get {
                return "WEB";
            }
        }

        public override string Extension {
            get {
                return "cloud";
            }
        }
        internal override Context.ConnectionClass.InputType InputKind {
            get {
                return Context.ConnectionClass.InputType.Awkvs;
            }
        }
        public override string DataSourceType {
            get {
                return CloudDbTypeName;
            }
        }

        /// <summary>
        /// Resolved lazily: the last URL stored by Send, otherwise the session role, otherwise the
        /// default address. Once set, it is not read from the session again.
        /// </summary>
        internal static string ServerUrl {
            get {
                if ( serverUrl != null ) {
                    return serverUrl;
                } else {
                    serverUrl = SiteContext.session.role;
                    if ( serverUrl == null ) {
                        serverUrl = DefaultServerUrl;
                    }
                    return serverUrl;
                }
            }
        }

        /// <summary>
        /// Shared starting index for new clients; it stays -1 until a Send stores the client's
        /// index.
        /// </summary>
        private static int activeUrlIndex = -1;

        // ファイルをドライブからダウンロードしてローカルファイルに保存する。
        internal bool DownloadFile( FileReference file, Context.ConnectionClass c )
        {
            // Downloads a remote file to its LocalPath by posting the entity and filename to the
            // drive-download mode. After a successful download, the file's write time is set to
            // ModifiedTime, which is what EnsureLocalFile and UploadFile compare to detect an
            // unchanged copy.
            this.WriteProgress( LocalizedMessage.CreateSystemMessage( 7011, file.Name2 + "をドライブからダウンロードしています。", new object[ 0 ] ), c.Context );
            string path = "?mode=drive-download&projectid=" + c.CurrentDataSourceName;
            NameValueCollection field = new NameValueCollection();
            field[ "entity" ] = c.Name;
            field[ "filename" ] = file.RemoteName;
            ContexerWebClient client = this.CreateClient();
            WebHeaderCollection headers = client.Headers;
            headers.Clear();
            string projectName = c.Project.Name;
            if ( !string.IsNullOrEmpty( projectName ) )
            {
                headers.Add( "X-Ctp-Name", Convert.ToBase64String( Encoding.UTF8.GetBytes( projectName ) ) );
            }
            bool ret = client.UploadToFile( ServerUrl + path, field, file.LocalPath );
            if ( ret && file.ModifiedTime != DateTime.MinValue )
            {
                // オフライン時に開けるようにローカルファイルを最新にしておく
                File.SetLastWriteTime( file.LocalPath, file.ModifiedTime );
            }
            this.ClearProgress();
            return ret;
        }

        /// <summary>
        /// Value form of a file cell. Its string form is Name2 alone for a local file, or
        /// Name2|awkvs:RemoteKey for an uploaded one, where RemoteKey is RemoteName optionally
        /// followed by * and a modified time.
        /// </summary>
        internal struct FileReference
        {
            public string Name2;
            public string RemoteKey;
            public DateTime ModifiedTime;
            public string RemoteName;
            public Context OwnerContext;

            public string LocalPath;
            internal bool NeedsUpload;

            /// <summary>
            /// A reference counts as remote whenever RemoteKey is non-null, even when it is empty.
            /// </summary>
            public bool IsRemote {
                get {
                    return RemoteKey != null;
                }
            }
            public override string ToString()
            {
                return this.BuildValueString();
            }
            public string BuildValueString()
            {
                // An empty Name2 yields null, so the cell is written without a file.
                if ( string.IsNullOrEmpty( Name2 ) )
                {
                    return null;
                }
                else if ( RemoteKey != null )
                {
                    return Name2 + "|awkvs:" + RemoteKey;
                }
                else
                {
                    return Name2;
                }
            }
            /// <summary>
            /// Returns whether a local copy is available. When ModifiedTime is set and the cached
            /// file exists with exactly that write time, no download happens. Otherwise, including
            /// when ModifiedTime is MinValue, the file is downloaded through the first connection
            /// of the owner context that uses this persistence. Without an owner context or such a
            /// connection, the result is whatever existence check ran above, or false.
            /// </summary>
            internal bool EnsureLocalFile()
            {
                bool useCached = true;
                bool exists = false;
                if ( ModifiedTime != DateTime.MinValue )
                {
                    exists = File.Exists( LocalPath );
                    useCached = !exists || File.GetLastWriteTime( LocalPath ) != ModifiedTime;
                }
                if ( useCached && OwnerContext != null )
                {
                    Context.ConnectionClass connection = null;
                    foreach ( Context.ConnectionClass cs in OwnerContext.GetConnectionClasses() )
                    {
                        if ( cs.Persistence is CloudDbConnector )
                        {
                            connection = cs;
                            break;
                        }
                    }
                    if ( connection != null )
                    {
                        exists = ( connection.Persistence as CloudDbConnector ).DownloadFile( this, connection );
                    }
                }
                return exists;
            }
            /// <summary>
            /// Name used for exported copies: Name2 without its extension, a dot, then RemoteName.
            /// For example, Name2 a.txt with RemoteName k1 gives a.k1.
            /// </summary>
            internal string GetStoredFileName()
            {
                return Path.GetFileNameWithoutExtension( Name2 ) + "." + RemoteName;
            }
        }

        /// <summary>
        /// Per-operation state shared by the batch writers and the reply parsers: the lists being
        /// written, the confirmed counts that accumulate across batches and retries, and
        /// ReloadList, the inserted records in the order they were sent.
        /// </summary>
        private class SyncBatch
        {
            internal List<ContextData> InsertList;
            internal List<ContextData> UpdateList;
            internal int InsertedCount;
            internal int UpdatedCount;
            internal int DeletedCount;
            internal List<ContextData> ReloadList;
        }

        // 引数のファイルパスからawkvs参照用に分解する。内部的にはコンテキストを必要とする
        internal static FileReference ToFileReference( object value, Context context )
        {
            // A boxed FileReference is returned unchanged. Any other value is parsed from its
            // string form, and a parsed remote reference is flagged NeedsUpload.
            if ( value is FileReference )
                return ( FileReference )value;
            FileReference ret = ParseFileReference( Model.CastString( value ), context );
            if ( ret.IsRemote )
            {
                // 前回のインスタンスから渡されたものには同期フラグを設定
                ret.NeedsUpload = true;
            }
            return ret;
        }
        internal static FileReference ParseFileReference( string text, Context context )
        {
            // Splits the text at the first |. Text without one, or whose remainder does not start
            // with awkvs: in any case, is a local name kept whole. Otherwise RemoteKey is the rest
            // after that six-character prefix, RemoteName is the part before the first *, and a
            // parsable part after it becomes the modified time. For example, a.txt|awkvs:k1 gives
            // Name2 a.txt, RemoteKey and RemoteName k1, and no modified time. LocalPath is
            // resolved only when a context is given.
            FileReference ret = new FileReference();
            int idx = text.IndexOf( '|' );
            if ( idx == -1 )
            {
                // ローカルパス名とみなす。
                ret.Name2 = text;
                ret.RemoteKey = null;
            }
            else
            {
                string s = text.Substring( idx + 1 );
                if ( s.StartsWith( "awkvs:", StringComparison.CurrentCultureIgnoreCase ) )
                {
                    ret.RemoteKey = s.Substring( 6 );
                    ret.Name2 = text.Substring( 0, idx ); // 元のローカルパス名

                    if ( ret.IsRemote )
                    {
                        string[] tuple = ret.RemoteKey.Split('*');
                        ret.RemoteName = tuple[ 0 ];
                        if ( tuple.Length > 1 )
                        {
                            // ドライブのファイルの最終更新日があるなら保持する。
                            DateTime.TryParse( tuple[ 1 ], out ret.ModifiedTime );
                        }
                    }
                    if ( context != null )
                    {
                        ret.LocalPath = context.Project.ResolveResourcePath( "awkvs:" + ret.RemoteName, ContextLayout.ControlKind.FileLink );
                    }
                }
                else
                {
                    ret.Name2 = text;
                    ret.RemoteKey = null;
                }
            }
            ret.OwnerContext = context;
            return ret;
        }

        // コンテキストのファイル参照が示すファイルをフォルダへ書き出す。
        internal bool ExportFiles( Context context, string folder )
        {
            // Copies each FileLink cell's file into folder under GetStoredFileName, downloading it
            // first when needed. Files that cannot be obtained are reported and skipped, and copy
            // errors are reported per file. The result is true whenever FileLink properties exist.
            if ( !Directory.Exists( folder ) )
            {
                Directory.CreateDirectory( folder );
            }

            // データ型がファイル参照の属性を探す
            List<Context.Property> files = new List<Context.Property>();
            foreach ( Context.Property p in context.PropertyList )
            {
                if ( p.DataType == Model.DataTypes.FileLink )
                {
                    files.Add( p );
                }
            }
            if ( files.Count == 0 )
            {
                this.NotifyError( "CTN-46E", "データ型が「ファイル参照」である項目が定義されていません。", context );
                return false;
            }

            // ファイル参照の属性の値を検査
            foreach ( ContextData record in context.DataList )
            {
                foreach ( Context.Property p in files )
                {
                    object value = record[ p ];
                    if ( !Model.IsNullOrEmpty( value ) )
                    {
                        FileReference d = ToFileReference( value, context );
                        this.WriteProgress( LocalizedMessage.CreateSystemMessage( 7005, d.Name2 + "をダウンロードしています...", new object[ 0 ] ), context );
                        if ( !d.EnsureLocalFile() )
                        {
                            this.NotifyError( "CTN-48E", d.Name2 + "はアップロードされていません。", context );
                            continue;
                        }
                        string hf = d.LocalPath;
                        try
                        {
                            File.Copy( hf, Path.Combine( folder, d.GetStoredFileName() ), true );
                        }
                        catch ( Exception ex )
                        {
                            this.NotifyFail( "CTN-41N", "取り込みに失敗しました。" + d.Name2, context, ex );
                        }
                    }
                }
            }
            return true;
        }

        // フォルダのファイルをコンテキストのファイル参照へ取り込む。
        internal bool ImportFiles( Context context, string folder )
        {
            // The reverse of ExportFiles. For each remote FileLink cell, a file in folder named by
            // GetStoredFileName becomes its new local copy, flagged NeedsUpload so the next write
            // uploads it. Loaded rows and FileLink properties are required. Each such property's
            // mapping is also switched to the file type, so the property must already have a
            // mapping.
            if ( context.DataList.Count == 0 )
            {
                this.NotifyFail( "CTN-40N", "先に取込み先のコンテキストの行を読み込んでください。", context );
                return false;
            }

            // データ型がファイル参照の属性を探す
            List<Context.Property> files = new List<Context.Property>();
            foreach ( Context.Property p in context.PropertyList )
            {
                if ( p.DataType == Model.DataTypes.FileLink )
                {
                    files.Add( p );
                }
            }
            if ( files.Count == 0 )
            {
                this.NotifyError( "CTN-47E", "データ型が「ファイル参照」である項目が定義されていません。", context );
                return false;
            }

            // ファイル参照の属性の値を検査
            foreach ( ContextData record in context.DataList )
            {
                foreach ( Context.Property prop in files )
                {
                    object value = record[ prop ];
                    if ( !Model.IsNullOrEmpty( value ) )
                    {
                        FileReference e = ToFileReference( value, context );
                        if ( e.IsRemote )
                        {
                            prop.Mapping.DataTypeString = FileTypeName; // "ファイル"
                            string lf = Path.Combine( folder, e.GetStoredFileName() );
                            if ( File.Exists( lf ) )
                            {
                                e.NeedsUpload = true; // アップロードが必要であることを知らせる。
                                e.LocalPath = lf;
                                record[ prop ] = e;
                                record.RefreshPropertyState( prop );
                                this.WriteProgress( LocalizedMessage.CreateSystemMessage( 7005, e.Name2 + "を取り込んでいます...", new object[ 0 ] ), context );
                            }
                            else
                            {
                                this.NotifyError( "CTN-48E", "取込み元に" + e.GetStoredFileName() + "が見つかりません。" + e.Name2, context );
                                continue;
                            }
                        }
                    }
                }
            }
            context.GenerateData();
            return true;
        }

        internal override string[] GetProjectDataTypes( Project p )
        {
            // The labels come from the project's CloudDbDataSource entries.
            return p.GetDataSourceLabels<CloudDbDataSource>();
        }
    }
}
