/*
 * Base class for data sources: subclasses supply Read, Write, the names, extension and input kind,
 * and override virtual hooks whose defaults mostly do nothing or return false. The hooks cover key
 * checks, auto numbers, incremental reads and per-record sync. DataManager relies on some
 * defaults, such as RequireMainThread being true and ReadNewly returning -1. The protected helpers
 * route messages to LoggingService or IProgressNotifier and keep ignoreRows and errorCount, which
 * NotifyResults summarizes and ResetErrorCounter clears.
 */
using System;
using System.Collections.Generic;
using System.Data.OleDb;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace TalroRix.Contexer
{
    public abstract class DataPersistence
    {
        /// <summary>
        /// Per-run counters: errorCount is raised by the NotifyFail and NotifyAlart helpers, while
        /// ignoreRows is left to subclasses; ResetErrorCounter zeroes both.
        /// </summary>
        protected int ignoreRows;
        protected int errorCount;
        protected DataManager manager;
        /// <summary>
        /// Taken from the manager's services at construction, so the manager must already be able
        /// to supply IProgressNotifier.
        /// </summary>
        protected readonly IProgressNotifier notifier;

        public DataPersistence(DataManager manager)
        {
            this.manager = manager;
            this.notifier = manager.GetService<IProgressNotifier>();
        }

        protected void ResetErrorCounter()
        {
            this.ignoreRows = 0;
            this.errorCount = 0;
        }

        internal void NotifyResults(Context context, int readRows, int insertRows, int updateRows, int deleteRows)
        {
            // Logs nothing when every count is zero; otherwise only nonzero counts appear, so 3
            // read rows and 1 error give the context id followed by just the read and error
            // entries.
            if (readRows + insertRows + updateRows + deleteRows + this.ignoreRows + this.errorCount == 0)
            {
                return;
            }
            StringBuilder builder = new StringBuilder();
            if (context != null)
            {
                builder.Append("[" + context.Id + "] ");
            }
            if (readRows > 0)
            {
                builder.Append("読込:" + readRows + "件 ");
            }
            if (insertRows > 0)
            {
                builder.Append("追加:" + insertRows + "件 ");
            }
            if (updateRows > 0)
            {
                builder.Append("更新:" + updateRows + "件 ");
            }
            if (deleteRows > 0)
            {
                builder.Append("削除:" + deleteRows + "件 ");
            }
            if (this.ignoreRows > 0)
            {
                builder.Append("無視:" + this.ignoreRows + "件 ");
            }
            if (this.errorCount > 0)
            {
                builder.Append("エラー:" + this.errorCount + "件 ");
            }
            this.manager.GetService<LoggingService>().Write(builder.ToString(), context);
        }

        protected void NotifyResults(int inputRows, int insertRows, int updateRows, int deleteRows)
        {
            this.NotifyResults(null, inputRows, insertRows, updateRows, deleteRows);
        }

        /// <summary>
        /// Wraps code and text into a LocalizedMessage and forwards to the other overload.
        /// </summary>
        protected void NotifyWarning(string code, string message, IContexerDeclaration place)
        {
            var logger = this.manager.GetService<LoggingService>();
            this.NotifyWarning(LocalizedMessage.CreateWithCode(code, message), place);
        }

        protected void NotifyWarning(LocalizedMessage message, IContexerDeclaration place)
        {
            this.manager.GetService<LoggingService>().Warn(message, place);
        }

        protected void NotifyFail(LocalizedMessage message, IContexerDeclaration place)
        {
            this.NotifyFail(message.Code, message.Render(), place);
        }

        /// <summary>
        /// Counts toward errorCount, unlike NotifyWarning and NotifyError.
        /// </summary>
        protected void NotifyFail(string code, string message, IContexerDeclaration place)
        {
            this.errorCount++;
            this.manager.GetService<LoggingService>().Fail(code, message, place);
        }

        protected void NotifyFail(LocalizedMessage message, IContexerDeclaration place, Exception ex)
        {
            this.NotifyFail(message.Code, message.Render(), place, ex);
        }

        protected void NotifyFail(string code, string message, IContexerDeclaration place, Exception ex)
        {
            // Thread aborts are neither logged nor counted as errors.
            if (ex is ThreadAbortException)
            {
                return;
            }
            this.errorCount++;
            this.manager.GetService<LoggingService>().Fail(code, message, place, ex);
        }

        protected void NotifyAlart(LocalizedMessage message, string region, IContexerDeclaration place, Exception ex)
        {
            if (ex is ThreadAbortException)
            {
                return;
            }
            this.errorCount++;
            this.manager.GetService<LoggingService>().Alart(message.Code, message.Render(), region, place, ex);
        }

        protected void NotifyError(LocalizedMessage message, IContexerDeclaration place)
        {
            this.NotifyError(message.Code, message.Render(), place);
        }

        /// <summary>
        /// Prefixes the message with the Extension in brackets and leaves errorCount unchanged.
        /// </summary>
        protected void NotifyError(string code, string message, IContexerDeclaration place)
        {
            this.manager.GetService<LoggingService>().Error(code, "[" + Extension + "] " + message, place);
        }

        protected void NotifyError(string message, Exception ex)
        {
            this.notifier.SetErrorMessage("[" + Extension + "] " + message, ex);
        }

        protected void NotifyError(string message)
        {
            this.notifier.SetErrorMessage("[" + Extension + "] " + message);
        }

        protected void WriteLog(string message)
        {
            this.notifier.SetLogMessage(message);
        }

        protected void WriteProgress(string message, IContexerDeclaration place)
        {
            this.manager.GetService<NotificationService>().ShowProgress(message, place);
        }

        protected void WriteProgress(string message)
        {
            this.notifier.SetProgressMessage(message);
        }

        protected void ClearProgress()
        {
            this.manager.GetService<NotificationService>().ClearProgress();
        }

        protected void StartProgress(int max)
        {
            this.notifier.SetProgressStart(max);
        }

        protected void SetRecordCounter(int count)
        {
            this.notifier.SetRecordCounter(count);
        }

        protected void EndProgress()
        {
            this.notifier.SetProgressEnd();
        }

        protected void AddProgress()
        {
            this.notifier.SetProgressAdd();
        }

        /// <summary>
        /// Default settings UI: a modal PersistenceSettingsDialog for the context's connection.
        /// </summary>
        public virtual void ShowSettingDialog(Context context, Form owner)
        {
            var setting = new PersistenceSettingsDialog(context.Connection, this.manager);
            setting.ShowDialog(owner);
        }

        public virtual bool Exists(Context.ConnectionClass connection)
        {
            return false;
        }

        public virtual bool ExportDefinition(Context.ConnectionClass connection)
        {
            return false;
        }

        public virtual void AppendDefinitionFields(Context.ConnectionClass connection)
        {
        }

        public virtual string[] GetDataTypeList()
        {
            return new string[0];
        }

        internal virtual string[] GetProjectDataTypes(Project project)
        {
            return new string[0];
        }

        /// <summary>
        /// Ensures the property has a mapping; key properties are forced to NotNull, while other
        /// properties keep their mapping's setting.
        /// </summary>
        internal virtual void ApplyKeyMapping(Context.Property property)
        {
            Context.Mapping mate = property.EnsureMapping();
            if (property.IsKey)
            {
                mate.NotNull = true;
            }
        }

        /// <summary>
        /// Clears all of the entity's in-memory elements, but only when the connection is set to
        /// RefreshRead.
        /// </summary>
        protected void ResetRecords(Context.ConnectionClass connection)
        {
            if (!connection.RefreshRead)
            {
                return;
            }
            connection.Context.EntityClass.ClearElements();
        }

        /// <summary>
        /// Merges one read record into the context, matching by key value when there is no primary
        /// key (a null or empty key never matches) and by primary value otherwise. A record the
        /// connection removed is not re-added. A match flagged updated keeps its local edits and
        /// returns false; otherwise it receives a copy, or the read record is added as new.
        /// </summary>
        protected bool AddContextData(Context context, ContextData assignRecord)
        {
            Context.ConnectionClass connection = context.Connection;
            ContextData targetRecord;
            if (connection.PrimaryKey == null)
            {
                object key = assignRecord.GetKeyValue();
                if (Model.IsNullOrEmpty(key))
                {
                    targetRecord = null;
                }
                else
                {
                    targetRecord = context[key];
                }
            }
            else
            {
                object primary = connection.GetPrimaryValue(assignRecord);
                targetRecord = connection.GetRecordByPrimary(primary);
                if (targetRecord == null && connection.FindRemovedRecord(assignRecord) != null)
                {
                    return false;
                }
            }
            if (targetRecord != null)
            {
                if (connection.IsFlaggedUpdated(targetRecord))
                {
                    return false;
                }
                targetRecord.Copy(assignRecord);
            }
            else
            {
                targetRecord = assignRecord;
                try
                {
                    context.AddDataReading(targetRecord);
                }
                catch (Exception ex)
                {
                    this.NotifyFail(LocalizedMessage.CreateWithCode("CTD-09X", "行を追加できませんでした。"), context, ex);
                }
            }
            // With a condition set, the record's element is refreshed after the merge.
            if (connection.ConditionSet)
            {
                targetRecord.RefreshElement();
            }
            return true;
        }

        /// <summary>
        /// The default maps IsKeyExist to Exist or NotExist; Failed is left for overrides that
        /// cannot tell.
        /// </summary>
        public virtual KeyExistState TryExistKey(Context.ConnectionClass connection, object key)
        {
            if (!this.IsKeyExist(connection, key))
            {
                return KeyExistState.NotExist;
            }
            return KeyExistState.Exist;
        }

        public virtual bool IsKeyExist(Context.ConnectionClass connection, object key)
        {
            return false;
        }

        /// <summary>
        /// True when at least one key exists; every key is checked, and an empty list gives false.
        /// </summary>
        public virtual bool IsKeyExists(Context.ConnectionClass connection, IList<object> keyList)
        {
            int num = 0;
            for (int i = 0; i < keyList.Count; i++)
            {
                if (this.TryExistKey(connection, keyList[i]) == KeyExistState.Exist)
                {
                    num++;
                }
            }
            return num > 0;
        }

        public virtual bool ReadLatestAutoNumber(Context.ConnectionClass connection, Entity entity)
        {
            return false;
        }

        /// <summary>
        /// Gathers the entity's current auto number and latest key and passes them to the
        /// overridable overload, whose default does nothing and returns false.
        /// </summary>
        public bool WriteLatestAutoNumber(Context.ConnectionClass connection)
        {
            Entity entity = connection.Context.EntityClass;
            int auto = entity.AutoNumberValue;
            object key = entity.GetLatestKey();
            return this.WriteLatestAutoNumber(auto, key, connection);
        }

        public virtual bool WriteLatestAutoNumber(int autoNumber, object key, Context.ConnectionClass connection)
        {
            return false;
        }

        public virtual bool IsEnableSyncAutoNumber(Context.ConnectionClass connection)
        {
            return false;
        }

        public override string ToString()
        {
            return DisplayName;
        }

        public virtual bool CanGetDefinition
        {
            get
            {
                return false;
            }
        }

        public virtual bool CanCreatePanel
        {
            get
            {
                return false;
            }
        }

        public virtual string DataSourceType
        {
            get
            {
                return null;
            }
        }

        public virtual bool IsFileSystem
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// True by default, which makes DataManager run refreshes and latest-record fetches on the
        /// UI thread; overrides return false to run them on the calling thread.
        /// </summary>
        public virtual bool RequireMainThread
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// The default returns null, which DataManager treats as no newer record.
        /// </summary>
        public virtual ContextData GetLatestContextData(ContextData record, Context.ConnectionClass connection)
        {
            return null;
        }

        public abstract bool Read(Context.ConnectionClass connection);

        /// <summary>
        /// -1 signals that incremental reading is not supported; DataManager then leaves the
        /// context untouched.
        /// </summary>
        public virtual int ReadNewly(Context.ConnectionClass connection)
        {
            return -1;
        }

        /// <summary>
        /// By default a sync refresh is the same as reading new rows.
        /// </summary>
        public virtual int ReadRefresh(Context.ConnectionClass connection)
        {
            return this.ReadNewly(connection);
        }

        /// <summary>
        /// The default insert gives the record a generated unique key when it has none and reports
        /// success; InsertRecordToSource treats true as inserted.
        /// </summary>
        public virtual bool AddContextDataSync(ContextData syncRecord, Context.ConnectionClass connection)
        {
            object key = syncRecord.GetKeyValue();
            if (key == null)
            {
                key = syncRecord.Context.EntityClass.GenerateUniqueKey();
                syncRecord.SetKeyValue(key);
            }
            return true;
        }

        public virtual void ChangeContextDataSync(ContextData syncRecord, Context.ConnectionClass connection)
        {
        }
        /// <summary>
        /// Passes each record flagged Updated to ChangeContextDataSync and returns how many were
        /// passed. It returns 0 when writing is not permitted, or when CanInsertRecords is false,
        /// which is also logged as a failure.
        /// </summary>
        public virtual int ChangeAllContextDataSync(Context context, Context.ConnectionClass connection)
        {
            if (!connection.IsWritePermitted())
            {
                return 0;
            }
            if (!connection.CanInsertRecords())
            {
                this.NotifyFail(LocalizedMessage.CreateWithCode("CTD-51F", "コンテキスト({place})の行を修正する権限がありません。"), connection.Context);
                return 0;
            }
            int num = 0;
            foreach (ContextData record in connection.GetFlaggedRecords(Context.ContextDataFlags.Updated))
            {
                this.ChangeContextDataSync(record, connection);
                num++;
            }
            return num;
        }

        /// <summary>
        /// Forwards to the context overload, using the connection's own context.
        /// </summary>
        public virtual int ChangeAllContextDataSync(Context.ConnectionClass connection, Context.Property syncProperty)
        {
            return this.ChangeAllContextDataSync(connection.Context, connection);
        }

        public virtual bool DeleteContextDataSync(ContextData record, Context.ConnectionClass connection)
        {
            return true;
        }

        public virtual void DeleteAllContextDataSync(Context context, Context.ConnectionClass connection)
        {
        }

        public virtual void DeleteAllContextDataSync(Context.ConnectionClass connection)
        {
            this.DeleteAllContextDataSync(connection.Context, connection);
        }

        public virtual bool ProvideRecordTimeStamp
        {
            get
            {
                return false;
            }
        }

        public virtual Context CreatePanel(Project project, DataSource dataSource, string tableName)
        {
            return null;
        }

        public abstract bool Write(Context.ConnectionClass connection);

        internal virtual void OnBeginRecordSync(Context.ConnectionClass connection)
        {
        }

        internal virtual void OnEndRecordSync(Context.ConnectionClass connection)
        {
        }

        /// <summary>
        /// A conversion failure is reported through NotifyError, which does not raise errorCount;
        /// the value from Model.TryCastObject is passed out either way.
        /// </summary>
        protected bool TryCastObject(Context.Property property, string valueString, out object value)
        {
            if (!Model.TryCastObject(property, valueString, out value))
            {
                this.NotifyError(LocalizedMessage.CreateWithCode("CTD-18W", "コンテキスト({place})の「{0}」に値を読み込めませんでした。\n{1}", new object[]
                {
                    property.Id,
                    "\"" + valueString + "\"を" + Model.GetDataTypeDisplayName(property.DataType) + "型に変換できません。"
                }), property.Context);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Unlike the property overload, this one uses NotifyFail, which counts as an error, and
        /// reports with no place.
        /// </summary>
        protected bool TryCastObject(Model.DataTypes dataType, string valueString, out object value)
        {
            if (!Model.TryCastObject(dataType, valueString, out value))
            {
                this.NotifyFail(LocalizedMessage.CreateWithCode("CTD-19F", "コンテキスト({place})に値を読み込めませんでした。\n{1}", new object[]
                {
                    "\"" + valueString + "\"を" + Model.GetDataTypeDisplayName(dataType) + "型に変換できません。"
                }), null);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Builds a file dialog filter of two description and pattern pairs, one for the
        /// persistence's extension and one for all files; extension csv gives the patterns *.csv
        /// and *.*.
        /// </summary>
        internal string BuildFileFilter()
        {
            string ext = this.Extension;
            return ext + "ファイル (*." + ext + ")|*." + ext + "|すべてのファイル (*.*)|*.*";
        }

        public abstract string DisplayName { get; }

        /// <summary>
        /// Key in DataManager's registry; a second persistence with the same Name makes Add throw
        /// in the constructor or is ignored by RegisterPersistence.
        /// </summary>
        public abstract string Name { get; }

        public abstract string Extension { get; }

        /// <summary>
        /// Checked by MainForm.SupportsInputType before a persistence is offered for panels.
        /// </summary>
        internal abstract Context.ConnectionClass.InputType InputKind { get; }

        public virtual void SetConnection(Context.ConnectionClass connection)
        {
        }

        /// <summary>
        /// Be returned from TryExistKey method.
        /// </summary>
        public enum KeyExistState
        {
            NotExist,
            Exist,
            /// <summary>
            /// Only overrides can produce this; InsertRecordToSource treats it like NotExist and
            /// stops trying keys.
            /// </summary>
            Failed
        }
    }
}
