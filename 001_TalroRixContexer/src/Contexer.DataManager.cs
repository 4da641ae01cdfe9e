/*
 * Coordinates reading and writing context records through a set of named data persistences that
 * the constructor registers and other code can extend. Read paths go from a frame or entity to its
 * connections, choosing between a full read and a refresh of only the latest records. Write paths
 * either write at once or, while a batch is open, gather connections in a pending list that a
 * background task flushes when the outermost batch ends. Connections that fail because the network
 * is down are kept in a warning list until they are retried. Each read or write is guarded by the
 * connection's IsSynced and IsWritingBusy flags.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Net;
using System.Threading;
using System.Net.NetworkInformation;
using TalroRix.Contexer;

namespace TalroRix.Contexer
{
    public class DataManager
    {
        internal static string ReservedTextOne = null;
        internal static string ReservedTextTwo = null;
        internal static string ReservedTextThree = null;
        internal static string ReservedTextFour = null;

        readonly IServiceHost host;
        /// <summary>
        /// Persistences keyed by their Name. The constructor fills it, RegisterPersistence and
        /// GetOrAddPersistence extend it, and entries are never removed here.
        /// </summary>
        internal System.Collections.Generic.Dictionary<string, DataPersistence> persistences = new Dictionary<string, DataPersistence>();

        /// <summary>
        /// These four fields hold typed references to persistences that are also stored in the
        /// dictionary. The TSV and fixed-length formats are reachable only through the dictionary.
        /// </summary>
        internal XmlDataPersistence connectionPersistence;
        internal CsvContextProvider csvPersistence;
        internal RdbPersistence entityPersistence;
        internal CloudDbConnector definitionPersistence;

        /// <summary>
        /// Null when no batch is open. Non-null means IsPending is true, and connections added to
        /// it are written when the outermost EndBatch runs.
        /// </summary>
        List<Context.ConnectionClass> pendingList;

        /// <summary>
        /// Connections whose sync failed with a WebException while the network was down. Each
        /// connection appears at most once, and RetryFailedSyncs clears the list.
        /// </summary>
        List<Context.ConnectionClass> warningList = new List<Context.ConnectionClass>();

        /// <summary>
        /// Nesting depth of BeginBatch/EndBatch calls; only the call that brings it back to zero
        /// flushes the pending list.
        /// </summary>
        int pendingCount;

        internal DataManager(IServiceHost host)
        {
            this.host = host;
            this.entityPersistence = new RdbPersistence(this);
            // Dictionary.Add throws on a duplicate key, so each of these built-in persistences
            // must report a distinct Name.
            this.persistences.Add(this.entityPersistence.Name, this.entityPersistence);
            this.csvPersistence = new CsvContextProvider(this);
            this.persistences.Add(this.csvPersistence.Name, this.csvPersistence);
            var tsvFormat = new TsvFormat(this);
            this.persistences.Add(tsvFormat.Name, tsvFormat);
            var fixedLengthFormat = new FixedLengthTextFormat(this);
            this.persistences.Add(fixedLengthFormat.Name, fixedLengthFormat);
            this.connectionPersistence = new XmlDataPersistence(this);
            this.persistences.Add(this.connectionPersistence.Name, this.connectionPersistence);
            this.definitionPersistence = new CloudDbConnector(this);
            this.persistences.Add(this.definitionPersistence.Name, this.definitionPersistence);
        }

        /// <summary>
        /// Reads the records of the connections related to the entity.
        /// </summary>
        internal bool ReadEntityConnections(Entity context, uint level)
        {
            if (context == null)
            {
                return false;
            }
            // CollectReadConnections fills connectionList. propTable is not read afterwards in
            // this method.
            List<Context.ConnectionClass> connectionList = new List<Context.ConnectionClass>();
            List<Entity> propTable = new List<Entity>();
            context.Project.CollectReadConnections(context, connectionList, propTable);
            // The entity's sync context and its connection pick out the one connection that may
            // get a refresh of only the latest records instead of a full read.
            Context currentContext = context.FindSyncContext(true);
            Context.ConnectionClass currentConnection = currentContext?.Connection;
            NotificationService notifier = host.GetService<NotificationService>();
            bool readData = false;
            foreach (var connection in connectionList)
            {
                // Connections marked ManualRead are skipped unless they are read-related.
                if (connection.ManualRead == false || connection.IsReadRelated)
                {
                    try
                    {
                        // An already filled connection is refreshed only when it is the sync
                        // connection, its LatestTick is older than level, and it is not waiting in
                        // the pending batch list. Otherwise nothing happens for it. Example: with
                        // LatestTick 4 and level 7 it refreshes, and with LatestTick 7 it does
                        // not.
                        if (connection.IsFilled && !connection.IsReadRelated)
                        {
                            if (currentContext != null && currentConnection == connection && connection.LatestTick < level && !IsFirstWrite(currentConnection))
                            { // Read refresh only the entity's member.
                                notifier.ShowProgress((string)LocalizedMessage.CreateSystemMessage(8010, "コンテキスト({place})の最新レコードを読み込んでいます..."), connection.Context);
                                readData = ReadRefresh(currentConnection);
                                notifier.ClearProgress();
                            }
                        }
                        else
                        { // Read first context.
                            // The flag is set before the read, so it stays true even when ReadData
                            // returns false or throws. A later refresh in the same loop overwrites
                            // it with that refresh's result.
                            readData = true;
                            notifier.ShowProgress((string)LocalizedMessage.CreateSystemMessage(8008, "コンテキスト({place})でレコードを読み込んでいます..."), connection.Context);
                            this.ReadData(connection);
                            notifier.ClearProgress();
                        }
                    }
                    catch (Exception ex)
                    {
                        // Failures are logged per connection and the loop goes on with the next
                        // one.
                        this.host.GetService<LoggingService>().Fail("CTD-20X", "コンテキスト({place})でレコードが読み込めません。", connection.Context, ex);
                    }
                }
            }
            return readData;
        }

        /// <summary>
        /// Reads the records of the frame's contexts and the contexts they depend on.
        /// </summary>
        /// <param name="context"></param>
        internal void ReadFrameContexts(Frame context)
        {
            // The frame's own contexts come first. Their dependencies are appended after them, and
            // later the whole list is reversed so dependencies are read before the contexts that
            // use them.
            List<Context> contextList = context.ContextList;
            List<Context> readyList = new List<Context>(contextList.Count);
            foreach (var context1 in contextList)
            {
                readyList.Add(context1);
            }
            // Only the frame's original contexts are expanded. Contexts added below are read but
            // their own dependencies are not followed, so the closure is one level deep. Contains
            // checks keep each context in the list once.
            foreach (var context2 in contextList)
            {
                if (context2.IsExtended)
                {
                    var extendContext = context2.ExtendInfo;
                    var axisContext = extendContext.AxisContext;
                    if (!readyList.Contains(axisContext))
                    {
                        readyList.Add(axisContext);
                    }
                    var contentContext = extendContext.ContentContext;
                    if (contentContext != null && !readyList.Contains(contentContext))
                    {
                        readyList.Add(contentContext);
                    }
                    var ganttChartContext = extendContext.GanttContext;
                    if (ganttChartContext != null && !readyList.Contains(ganttChartContext))
                    {
                        readyList.Add(ganttChartContext);
                    }
                }
                foreach (Context.Relation relation in context2.GetHomeRelations())
                {
                    // Transcription relations are excluded, so their away contexts are not read
                    // because of this relation.
                    if (relation.RelationType != Context.Relation.RelationTypes.Transcription)
                    {
                        Context awayContext = relation.AwayContext;
                        if (awayContext != null && !readyList.Contains(awayContext))
                        {
                            readyList.Add(awayContext);
                        }
                    }
                }
                foreach (Context.Property property in context2.PropertyList)
                {
                    Enumeration enumeration = property.Enumeration;
                    if (enumeration != null)
                    {
                        Context enumContext = enumeration.EnumContext;
                        if (enumContext != null && !readyList.Contains(enumContext))
                        {
                            readyList.Add(enumContext);
                        }
                    }
                    Entity.Attribute att = property.Attribute;
                    if (att != null)
                    {
                        // RÉFÉRENCE
                        if (att.HasRelation)
                        {
                            foreach (Context context3 in att.LinkAttribute.EntityClass.Contexts)
                            {
                                if (context3.ContextType == Context.UseType.Connect && !readyList.Contains(context3))
                                {
                                    readyList.Add(context3);
                                }
                            }
                        }
                        if (att.IsReferenced)
                        {
                            foreach (Entity.Relation relation2 in att.Relations)
                            {
                                // For an attribute others refer to, only relations that affect
                                // edits or restrict deletes pull in the Connect contexts of the
                                // referring entity.
                                if (relation2.AffectEdit || relation2.RestrictDelete)
                                {
                                    foreach (Context context4 in relation2.HomeEntity.Contexts)
                                    {
                                        if (context4.ContextType == Context.UseType.Connect && !readyList.Contains(context4))
                                        {
                                            readyList.Add(context4);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // Example: frame contexts [A, B] where A uses enum context E and B relates to C give
            // [A, B, E, C], which reverses to [C, E, B, A].
            readyList.Reverse();
            IProgressNotifier notifier = GetService<IProgressNotifier>();
            // One sequence id is shared by the whole pass as the level for ReadEntityConnections,
            // so connections whose LatestTick is already at or past it are not refreshed again.
            uint syncLevel = Startup.NextSequenceId;
            List<Entity> ents = new List<Entity>();
            notifier.SetProgressStart(readyList.Count);
            foreach (Context context5 in readyList)
            {
                Entity entity = context5.EntityClass;
                // An entity is recorded only when its read reported data. An entity whose read
                // returned false is tried again for its next context, and SetTargetRecords runs
                // for every context regardless.
                if (!ents.Contains(entity) && this.ReadEntityConnections(entity, syncLevel))
                {
                    ents.Add(entity);
                }
                context5.SetTargetRecords();
                notifier.SetProgressAdd();
            }
            notifier.SetProgressEnd();
        }

        /// <summary>
        /// コンテキストとコンテキストデータをリロードします
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        public bool ReadData(Context context)
        {
            return this.ReadData(context.Connection);
        }

        /// <summary>
        /// Reload context and new data.
        /// </summary>
        /// <param name="connection"></param>
        /// <returns></returns>
        internal bool ReadData(Context.ConnectionClass connection)
        {
            // The license check throws instead of returning false, so callers must handle the
            // exception.
            if (!MainForm.SupportsInputType(connection.PersistenceInputType))
            {
                throw new Exception("データソース「" + connection.Persistence.DisplayName + "」を利用するためのライセンスがありません。");
            }
            // IsSynced acts as a re-entrancy guard. A read already in progress or a write in
            // progress makes this call return false without reading.
            if (connection.IsSynced || connection.IsWritingBusy)
            {
                return false;
            }
            connection.IsSynced = true;
            bool result;
            try
            {
                result = connection.TryRead();
            }
            finally
            {
                // The flag is cleared in finally so that an exception from TryRead does not leave
                // the connection blocked for later reads.
                connection.IsSynced = false;
            }
            // Read-triggered user commands run only after a successful read that left the
            // connection filled.
            if (result && connection.IsFilled)
            {
                UserCommandService commandService = this.GetService<UserCommandService>();
                foreach (UserCommand uc in connection.Context.UserCommands)
                {
                    if (uc.Trigger == UserCommand.TriggerType.Read)
                    {
                        commandService.ExecuteCommand(uc);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// 接続の入出力先にコンテキストデータを書き込みます
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        public bool WriteData(Context context)
        {
            Context.ConnectionClass connection = context.Connection;
            if (!MainForm.SupportsInputType(connection.PersistenceInputType))
            {
                throw new Exception("データソース「" + connection.Persistence.DisplayName + "」を利用するためのライセンスがありません。");
            }
            UserCommandService commandService = this.GetService<UserCommandService>();
            // Write-triggered user commands run before TryWrite. A write is attempted even if a
            // command runs, and its result is what is returned.
            foreach (UserCommand uc in context.UserCommands)
            {
                if (uc.Trigger == UserCommand.TriggerType.Write)
                {
                    commandService.ExecuteCommand(uc);
                }
            }
            return connection.TryWrite();
        }

        internal void RegisterPersistence(DataPersistence persistence)
        {
            // The first persistence registered under a name is kept, and later ones with the same
            // name are ignored silently.
            if (this.persistences.ContainsKey(persistence.Name))
            {
                return;
            }
            this.persistences.Add(persistence.Name, persistence);
        }

        internal DataPersistence GetOrAddPersistence(string name)
        {
            DataPersistence result;
            if (!this.persistences.TryGetValue(name, out result))
            {
                // An unknown name gets a DummyDataPersistence placeholder that is stored, so later
                // lookups of that name return the same instance.
                result = new DummyDataPersistence(this, name);
                this.persistences.Add(name, result);
            }
            return result;
        }

        /// <summary>
        /// Returns the first entry of type T in dictionary enumeration order, or null when none
        /// matches.
        /// </summary>
        internal T FindPersistence<T>() where T : DataPersistence
        {
            foreach (DataPersistence persistence in this.persistences.Values)
            {
                if (persistence is T)
                {
                    return (persistence as T);
                }
            }
            return default(T);
        }

        internal DataPersistence[] GetAllPersistences()
        {
            DataPersistence[] array = new DataPersistence[this.persistences.Count];
            int num = 0;
            foreach (DataPersistence persistence in this.persistences.Values)
            {
                array[num++] = persistence;
            }
            return array;
        }

        /// <summary>
        /// Keeps the persistences whose input kind is licensed and that can either create a panel
        /// or supply a definition.
        /// </summary>
        internal DataPersistence[] GetPanelPersistences()
        {
            List<DataPersistence> list = new List<DataPersistence>();
            foreach (DataPersistence persistence in this.persistences.Values)
            {
                if (MainForm.SupportsInputType(persistence.InputKind))
                {
                    if (persistence.CanCreatePanel || persistence.CanGetDefinition)
                    {
                        list.Add(persistence);
                    }
                }
            }
            return list.ToArray();
        }

        /// <summary>
        /// コンテキストデータを「同期取込み」します
        /// </summary>
        /// <param name="connection"></param>
        /// <returns></returns>
        public bool ReadRefresh(Context.ConnectionClass connection)
        {
            // The checks run in order: the connection must be filled, read-permitted, and not
            // already reading or writing. Any failure returns false without touching the source.
            if (!connection.IsFilled)
            {
                return false;
            }
            if (!connection.IsReadPermitted())
            {
                return false;
            }
            if (connection.IsSynced || connection.IsWritingBusy)
            {
                return false;
            }
            connection.IsSynced = true;
            int num;
            try
            {
                // Persistences that require the main thread get the refresh queued as a UI task.
                // The others run it here on the calling thread.
                if (connection.Persistence.RequireMainThread)
                {
                    num = 0;
                    this.host.GetService<UIInvokeService>().QueueUITask(new MethodInvoker(delegate
                    {
                        connection.MarkReadTick();
                        num = connection.Persistence.ReadRefresh(connection);
                        // A count of -1 from the persistence is treated as failure, so the context
                        // is not touched. Any other count marks it changed.
                        if (num != -1)
                        {
                            connection.Context.Touch();
                        }
                    }));
                }
                else
                {
                    connection.MarkReadTick();
                    num = connection.Persistence.ReadRefresh(connection);
                    if (num != -1)
                    {
                        connection.Context.Touch();
                    }
                }
            }
            catch (WebException ex)
            {
                // Only WebException is caught. It goes to NotifyConnectionFailure and counts as
                // zero records. Other exceptions propagate after finally clears IsSynced.
                this.NotifyConnectionFailure(connection, ex, "レコードの同期(取得)");
                num = 0;
            }
            finally
            {
                connection.IsSynced = false;
            }
            // True only when at least one record was refreshed.
            return num > 0;
        }

        internal ContextData GetLatestRecord(Context.ConnectionClass connection, ContextData syncRecord)
        {
            // Returns null while the connection is writing, and callers such as
            // ReloadCancelledRecords treat that the same as no newer record.
            if (connection.IsWritingBusy)
            {
                return null;
            }
            ContextData result;
            if (connection.Persistence.RequireMainThread)
            {
                // InvokeUI returns object, so the persistence's result is cast back to
                // ContextData.
                result = (ContextData)this.host.GetService<UIInvokeService>().InvokeUI(new Func<object>(delegate
                {
                    return connection.Persistence.GetLatestContextData(syncRecord, connection);
                }));
            }
            else
            {
                result = connection.Persistence.GetLatestContextData(syncRecord, connection);
            }
            return result;
        }

        /// <summary>
        /// Refreshes a cached record from the source. This happens only when the context allows
        /// inserts, a sync context exists and is read-permitted, and the cached copy is an update,
        /// not a new insert.
        /// </summary>
        internal bool RefreshRecordFromSource(ContextData already, uint thisColdlness)
        {
            if (!already.Context.AllowInsert)
            {
                return false;
            }
            Context cacheContext = already.Context.EntityClass.FindSyncContext(true);
            if (cacheContext == null)
            {
                return false;
            }
            Context.ConnectionClass connection = cacheContext.Connection;
            if (!connection.IsReadPermitted())
            {
                return false;
            }
            ContextData dataInCache = cacheContext[already.GetKeyValue()];
            if (dataInCache == null || dataInCache.IsInserted || !dataInCache.IsUpdated)
            {
                return false;
            }
            // A cached record read after the given tick is already newer and is left alone.
            // Example: thisColdlness 5 with ReadTick 7 returns false, and ReadTick 3 goes on to
            // fetch.
            if (thisColdlness < dataInCache.ReadTick)
            {
                return false;
            }
            ContextData latest = this.GetLatestRecord(connection, dataInCache);
            // The cache is overwritten only when the source's update timestamp differs from the
            // cached one.
            if (latest != null && latest.UpdateTimeStamp != dataInCache.UpdateTimeStamp)
            {
                dataInCache.CopyKeep(latest, true);
                return true;
            }
            return false;
        }

        internal void WriteContextSync(Context context)
        {
            // A Connect context that syncs data itself is preferred. Otherwise the entity's sync
            // context receives the write.
            Context persistContext = null;
            if (context.ContextType == Context.UseType.Connect)
            {
                Context.ConnectionClass connection = context.Connection;
                if (connection != null && connection.IsDataSync)
                {
                    persistContext = context;
                }
            }
            if (persistContext == null)
            {
                persistContext = context.EntityClass.FindSyncContext(false);
            }
            if (persistContext != null && persistContext.Connection.IsWritePermitted())
            {
                Context.ConnectionClass connection = persistContext.Connection;
                // While a batch is open the write is only deferred by remembering the connection.
                // Otherwise it is written now, and write failures are logged, not thrown.
                if (this.IsPending)
                {
                    this.MarkPending(connection);
                }
                else
                {
                    try
                    {
                        this.WriteData(persistContext);
                    }
                    catch (Exception ex)
                    {
                        this.host.GetService<LoggingService>().Fail("CTD-22F", "コンテキスト({place})のデータ同期(書出し)に失敗しました。", persistContext, ex);
                    }
                    // Runs after the immediate write attempt even if it threw, so records the
                    // source cancelled are restored.
                    this.ReloadCancelledRecords(connection);
                }
            }
            // Extended contexts also push their content context through the same sync logic.
            if (context.IsExtended)
            {
                this.WriteContextSync(context.ExtendInfo.ContentContext);
            }
        }

        internal void BeginBatch()
        {
            if (this.pendingList == null)
            {
                this.pendingList = new List<Context.ConnectionClass>();
            }
            // Example: two BeginBatch calls give pendingCount 2. The first EndBatch drops it to 1
            // and returns, and the second one flushes.
            this.pendingCount++;
        }

        internal void MarkPending(Context.ConnectionClass connection)
        {
            // Each connection is listed once no matter how many writes are deferred for it. It
            // must only be called while a batch is open, because pendingList is null otherwise.
            if (this.pendingList.Contains(connection))
            {
                return;
            }
            this.pendingList.Add(connection);
        }

        /// <summary>
        /// True when the connection is waiting in an open batch. ReadEntityConnections uses it to
        /// skip refreshing records that still have deferred writes.
        /// </summary>
        bool IsFirstWrite(Context.ConnectionClass connection)
        {
            return this.pendingList != null && this.pendingList.Contains(connection);
        }

        internal void EndBatch()
        {
            this.pendingCount--;
            // Also returns when no list exists, so an unmatched EndBatch only decrements the
            // counter.
            if (this.pendingCount > 0 || this.pendingList == null)
            {
                return;
            }
            // An empty batch closes at once, and no task is queued.
            if (this.pendingList.Count == 0)
            {
                this.pendingList = null;
                return;
            }
            // pendingList stays non-null, and IsPending stays true, until the queued task runs. So
            // writes arriving in between are still deferred into the same list.
            ParameterizedThreadStart task = delegate (object param)
            {
                if (this.pendingList == null)
                {
                    return;
                }
                // The task copies the list and then sets it to null, so the batch ends and later
                // writes go straight to WriteContextSync's direct path.
                Context.ConnectionClass[] array = this.pendingList.ToArray();
                this.pendingList = null;
                int num = 0;
                foreach (Context.ConnectionClass connection in array)
                {
                    // Connections with no pending changes are skipped. The success message is
                    // logged only if at least one write succeeded.
                    if (connection.HasPendingChanges && this.WritePending(connection))
                    {
                        num++;
                    }
                }
                if (num > 0)
                {
                    this.host.GetService<LoggingService>().Success("レコードを同期(書出)しました。");
                }
            };
            this.host.GetService<TaskService>().QueueTask(task);
        }

        bool WritePending(Context.ConnectionClass cn)
        {
            // Nothing to write counts as success. RetryFailedSyncs relies on this for connections
            // that were already flushed.
            if (!cn.HasPendingChanges)
            {
                return true;
            }
            // Whether inserted records existed is read before the write, and it decides whether
            // auto-numbering is synced afterwards.
            bool hasInserted = cn.HasInsertedRecords;
            bool result = true;
            NotificationService notifier = this.host.GetService<NotificationService>();
            notifier.ShowProgress("コンテキスト({place})のレコードを同期(書出)しています...", cn.Context);
            try
            {
                if (!cn.TryWrite())
                {
                    this.GetService<LoggingService>().Fail("CTD-23F", "コンテキスト({place})のレコードの同期(書出)に失敗しました。「データ書出し」を確認してください。", cn.Context);
                    result = false;
                }
            }
            catch (Exception ex)
            {
                // A WebException while the network is down puts the connection on the warning list
                // for RetryFailedSyncs. Any other failure is logged as an error.
                this.NotifyConnectionFailure(cn, ex, "レコードの同期(書出)");
                result = false;
            }
            // The latest auto-number is written back only when this write had inserted records and
            // the connection syncs keys. A failure there also makes the result false.
            if (hasInserted && cn.EnableSyncKey)
            {
                notifier.ShowProgress("コンテキスト({place})の採番を同期しています...", cn.Context);
                try
                {
                    cn.Persistence.WriteLatestAutoNumber(cn);
                }
                catch (Exception ex2)
                {
                    this.GetService<LoggingService>().Fail("CTD-24X", "コンテキスト({place})の採番の同期に失敗しました。", cn.Context, ex2);
                    result = false;
                }
            }
            // Cancelled records are restored whether the write succeeded or not.
            this.ReloadCancelledRecords(cn);
            return result;
        }

        public bool IsPending
        {
            get
            {
                return this.pendingList != null;
            }
        }

        internal void NotifyConnectionFailure(Context.ConnectionClass connection, Exception ex, string action)
        {
            LoggingService logger = this.host.GetService<LoggingService>();
            // Non-network exceptions, and WebExceptions while a network is available, are logged
            // as failures every time.
            if (!(ex is WebException) || NetworkInterface.GetIsNetworkAvailable())
            {
                logger.Fail("CTD-25X", "コンテキスト({place})で" + action + "に失敗しました。", connection.Context, ex);
                return;
            }
            // When the network is down, each connection is warned about once and remembered for
            // RetryFailedSyncs. Repeat failures on the same connection add nothing.
            if (!this.warningList.Contains(connection))
            {
                this.warningList.Add(connection);
                string message;
                if (ex is WebException)
                {
                    message = WebRequestException.DescribeError(ex as WebException, connection.CurrentDataSourceName);
                }
                else
                {
                    message = ex.Message;
                }
                logger.Warn("CTU-14W", "ネットワークに接続して下さい。コンテキスト(" + connection.Context.Id + ") \n原因:" + message, connection.Context);
            }
        }

        internal void RetryFailedSyncs()
        {
            if (this.warningList.Count == 0)
            {
                return;
            }
            // The list is copied and cleared before retrying, because WritePending can put a
            // connection back through NotifyConnectionFailure while iterating.
            Context.ConnectionClass[] array = new Context.ConnectionClass[this.warningList.Count];
            this.warningList.CopyTo(array);
            this.warningList.Clear();
            bool flag = true;
            foreach (Context.ConnectionClass connection in array)
            {
                if (!this.WritePending(connection))
                {
                    flag = false;
                }
            }
            // Success is logged only if every retried connection wrote.
            if (flag)
            {
                this.host.GetService<LoggingService>().Success("レコードを同期しました。");
            }
        }

        internal DataPersistence.KeyExistState CheckKeyExists(Context pathContext, object key)
        {
            // Existence is checked against the entity's first context. With no such context, or a
            // null or empty key, the answer is NotExist without asking any source.
            Context firstContext = pathContext.EntityClass.FetchFirstContext();
            if (firstContext != null)
            {
                Context.ConnectionClass connection = firstContext.Connection;
                if (!Model.IsNullOrEmpty(key))
                {
                    return connection.Persistence.TryExistKey(connection, key);
                }
            }
            return DataPersistence.KeyExistState.NotExist;
        }

        internal void InsertRecordToSource(ContextData already, Context.ConnectionClass myConnection)
        {
            // Insertion goes ahead only for a write-permitted connection whose resolved target
            // record is still marked inserted. It stops with a logged failure when the connection
            // may not update records.
            if (!myConnection.IsWritePermitted())
            {
                return;
            }
            EntityData record = already.Element;
            Entity ent = record.EntityClass;
            ContextData target = myConnection.ResolveRecord(already);
            if (target == null || !target.IsInserted)
            {
                return;
            }
            if (!myConnection.CanUpdateRecords())
            {
                this.GetService<LoggingService>().Fail("CTD-28F", "コンテキスト({place})から入出力先へレコードを挿入する権限がありません。", myConnection.Context);
                return;
            }
            DataPersistence dp = myConnection.Persistence;
            // The write depth and the persistence's begin/end sync calls are paired in finally, so
            // an exception leaves neither open.
            myConnection.ChangeWriteDepth(true);
            dp.OnBeginRecordSync(myConnection);
            try
            {
                bool generateResult = false;
                if (myConnection.EnableSyncKey)
                {
                    object key = already.GetKeyValue();
                    // The entity lock keeps the duplicate check and key assignment together, so
                    // concurrent inserts on the same entity do not claim the same key.
                    lock (ent)
                    {
                        object lastKey = null;
                        while (true)
                        {
                            EntityData duplicatedRecord = ent[key];
                            // The key is usable when no local record holds it or this record
                            // already does. Then an insert is attempted.
                            if (duplicatedRecord == null || duplicatedRecord == record)
                            {
                                record.SetKeyValue(key, false);
                                if (dp.AddContextDataSync(target, myConnection))
                                {
                                    generateResult = true;
                                    break;
                                }
                                // When the insert fails but the source does not report the key as
                                // existing, the loop stops, and generateResult stays false.
                                if (dp.TryExistKey(myConnection, key) != DataPersistence.KeyExistState.Exist)
                                {
                                    break;
                                }
                                // When the key already exists in the source, the auto-number state
                                // is reread before a new key is generated below.
                                dp.ReadLatestAutoNumber(myConnection, ent);
                            }
                            // If generating gives the same key as the previous attempt, the record
                            // is inserted once more with that key and the loop ends. Example: key
                            // 10 exists at the source, so lastKey becomes 10 and GenerateUniqueKey
                            // yields 11. If 11 is free, the insert succeeds.
                            if (Model.EvaluateCondition(lastKey, key, ConditionOper.EQ, false))
                            {
                                record.SetKeyValue(key, false);
                                dp.AddContextDataSync(target, myConnection);
                                break;
                            }
                            lastKey = key;
                            key = ent.GenerateUniqueKey();
                        }
                    }
                }
                else
                {
                    generateResult = dp.AddContextDataSync(target, myConnection);
                }
                // Only a successful insert stores the primaries and writes the latest auto-number
                // back to the source.
                if (generateResult)
                {
                    myConnection.StorePrimaries(target);
                    dp.WriteLatestAutoNumber(myConnection);
                }
            }
            finally
            {
                dp.OnEndRecordSync(myConnection);
                myConnection.ChangeWriteDepth(false);
            }
        }

        /// <summary>
        /// Read from CSV file now.
        /// </summary>
        /// <param name="context"></param>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public bool ReadCsv(Context context, string fileName)
        {
            return this.csvPersistence.Read(context, fileName, false, false);
        }

        /// <summary>
        /// Write to CSV file now.
        /// </summary>
        /// <param name="context"></param>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public bool WriteCsv(Context context, string fileName)
        {
            // Target records are refreshed before the CSV write, so the file reflects the
            // connection's current targets.
            context.Connection.RefreshTargets();
            return this.csvPersistence.Write(context, fileName);
        }

        public T GetService<T>() where T : IAddinHost
        {
            return this.host.GetService<T>();
        }

        /// <summary>
        /// Restores the records whose changes were cancelled by the data source.
        /// </summary>
        internal void ReloadCancelledRecords(Context.ConnectionClass connection)
        {
            if (connection.ReloadList.Count == 0)
            {
                return;
            }
            // The loop walks a copy, because each record is removed from ReloadList inside it.
            foreach (ContextData record in connection.ReloadList.ToArray())
            {
                ContextData latest = this.GetLatestRecord(connection, record);
                // Records with no newer source copy are dropped from the list without a warning.
                // Each restored record logs its key text.
                if (latest != null)
                {
                    record.CopyKeep(latest, true);
                    string x = "(" + connection.GetKeyText(record) + ")";
                    this.host.GetService<LoggingService>().Warn((LocalizedMessage)("修正内容が取り消されました。" + x), connection.Context);
                }
                connection.ReloadList.Remove(record);
            }
            // The context is touched once after all records are processed, even if none were
            // restored.
            connection.Context.Touch();
        }
    }
}
