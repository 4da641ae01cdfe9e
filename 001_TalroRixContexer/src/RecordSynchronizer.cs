/*
 * Writes changes to a context's records back to the context's data source. The Affect methods
 * check the connection's write permission and, in most paths, its data sync flag and its insert or
 * remove right. While the DataManager is pending they mostly call MarkPending instead of writing;
 * otherwise the update and delete paths run the persistence call between ShowProgress and
 * ClearProgress. A WebException from that call goes to NotifyConnectionFailure, and most update
 * paths then reload cancelled records. AffectChanged also writes updated related records of
 * sortable contexts through DataUpdateCommon.
 */
using System;
using System.Net;
using System.Windows.Forms;

namespace TalroRix.Contexer
{
    internal class RecordSynchronizer : ContextSyncBase, IAffectTarget
    {
        private DataManager dataManager;
        private Context context;

        public RecordSynchronizer(DataManager dataManager, Context context)
        {
            this.dataManager = dataManager;
            this.context = context;
        }

        public Context Context { get { return context; } }


        /// <summary>
        /// Any exception from the insert is logged as a failure rather than rethrown. While the
        /// manager is pending, the insert is deferred only when the connection renumbers primary
        /// keys; otherwise it is written at once.
        /// </summary>
        public void AffectAdded(ContextData record)
        {
            Context.ConnectionClass conn = context.Connection;
            if(!conn.IsWritePermitted()) return;

            try
            {
                if (conn.RenumberingPrimary && dataManager.IsPending)
                {
                    dataManager.MarkPending(conn);
                    return;
                }

                dataManager.InsertRecordToSource(record, context.Connection);
            }
            catch (Exception ex)
            {
                dataManager.GetService<LoggingService>().Fail("CTD-26X",
                    "コンテキスト({place})でレコードの同期(追加)に失敗しました。", context, ex);
            }
        }

        public void AffectChanged(ContextData record)
        {
            // nullあるいは部分編集中データ(Context.SetDataの引数として与えたデータ)の場合は更新しない
            if (record == null) return;
            Context fromContext = record.Context;
            // A source context with pending deletes suppresses the whole update, including the
            // related-record pass below.
            if(fromContext.PendingDeletes.Count > 0) return;

            Context.ConnectionClass ctxConnect = context.Connection;
            if(ctxConnect.IsWritePermitted())
            {
                // The record is looked up in this context by key, so a change arriving from
                // another context is written as this context's copy. It is written only when the
                // connection flags that copy as updated.
                ContextData currRecord = context[record.GetKeyValue()];
                if(currRecord != null && ctxConnect.IsFlaggedUpdated(currRecord))
                {
                    if(dataManager.IsPending)
                    {
                        dataManager.MarkPending(ctxConnect);
                    }
                    else
                    {
                        DataUpdateCommon(currRecord, ctxConnect);
                        dataManager.ReloadCancelledRecords(ctxConnect);
                    }
                }
            }

            // For a sortable source context, every relation attribute is followed. The related
            // entity's record in its single context is written when that record IsUpdated and the
            // context permits writing.
            if(fromContext.IsSortable)
            {
                foreach(Entity.Attribute att in fromContext.EntityClass.AttributeList)
                {
                    if(att.Relation != null)
                    {
                        object entityId = record.Element[att];
                        EntityData refEntData;
                        if(record.Element.TryGetRelated(att.Relation, out refEntData) && refEntData != null)
                        {
                            Context refEntityContext = refEntData.EntityClass.GetSingleContextOrNull(false);
                            if (refEntityContext != null
                                && refEntityContext.Connection.IsWritePermitted())
                            {
                                ContextData refRecord = refEntityContext.FindRecord(refEntData);
                                if(refRecord != null && refRecord.IsUpdated)
                                {
                                    if (dataManager.IsPending)
                                    {
                                        dataManager.MarkPending(refEntityContext.Connection);
                                    }
                                    else
                                    {
                                        DataUpdateCommon(refRecord, refEntityContext.Connection);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns without writing when the insert right is missing (logged as a failure) or data
        /// sync is off. Only WebException is caught, so any other exception skips ClearProgress and
        /// the reload.
        /// </summary>
        private void DataUpdateCommon(ContextData target, Context.ConnectionClass ctxConnect)
        {
            if (!ctxConnect.CanInsertRecords())
            {
                dataManager.GetService<LoggingService>().Fail("CTD-31F", "コンテキスト({place})でレコードを修正する権限がありません。", context);
                return;
            }
            if (!ctxConnect.IsDataSync) return;

            // データベースにアクセスするのはここにより集約
            NotificationService notification = dataManager.GetService<NotificationService>();
            notification.ShowProgress("コンテキスト({place})のレコードを同期(修正)しています...", ctxConnect.Context);
            try
            {
                DataPersistence persistence = ctxConnect.Persistence;
                // A persistence that needs the UI thread has the write queued through
                // UIInvokeService; otherwise the write runs on the calling thread.
                if (persistence.RequireMainThread)
                {
                    dataManager.GetService<UIInvokeService>().QueueUITask(new MethodInvoker(() => ApplyChange(persistence, target, ctxConnect)));
                }
                else
                {
                    ApplyChange(persistence, target, ctxConnect);
                }
            }
            catch (WebException ex)
            {
                dataManager.NotifyConnectionFailure(ctxConnect, ex, "レコードの同期(修正)");
            }
            notification.ClearProgress();
            dataManager.ReloadCancelledRecords(ctxConnect);
        }

        private void ApplyChange(DataPersistence persistence, ContextData target, Context.ConnectionClass ctxConnect)
        {
            // A null target means every record of this context is written.
            if (target == null)
            {
                persistence.ChangeAllContextDataSync(context, ctxConnect);
                return;
            }
            persistence.ChangeContextDataSync(target, ctxConnect);
        }


        /// <summary>
        /// Bulk write after a property has changed across records. A null property rewrites the
        /// whole context through WriteContextSync, which skips the per-property permission and
        /// pending checks.
        /// </summary>
        public void AffectChangeRecords(Context.Property touchedProperty)
        {
            Context.ConnectionClass conn = context.Connection;
            if (!conn.HasUpdatedRecords) return;

            if (!conn.IsDataSync) return; //データソース連携しているか
            if (!conn.CanInsertRecords()) return; //変更権限

            if (touchedProperty == null)
            {//全件
                dataManager.WriteContextSync(context);
                return;
            }

            Context.Property updateProperty;
            // A property from another context is translated through its Attribute to this
            // context's property. A property with no Attribute, or one this context lacks, writes
            // nothing.
            if (ReferenceEquals(touchedProperty.Context, context))
            {
                updateProperty = touchedProperty;
            }
            else
            {
                Entity.Attribute updateAttribute = touchedProperty.Attribute;
                if ((updateAttribute == null)) return;
                updateProperty = context.GetProperty(updateAttribute);
                if (updateProperty == null) return;
            }

            if (!conn.IsWritePermitted(updateProperty)) return; //Properyでの変更権のチェック

            if (dataManager.IsPending)
            {
                dataManager.MarkPending(conn);
                return;
            }

            NotificationService notification = dataManager.GetService<NotificationService>();
            notification.ShowProgress("コンテキスト({place})のレコードを同期(" + updateProperty.Id + "の一括修正)しています...", context);
            try
            {
                conn.Persistence.ChangeAllContextDataSync(conn, updateProperty);
            }
            catch (WebException ex)
            {
                dataManager.NotifyConnectionFailure(conn, ex, "レコードの同期(" + touchedProperty.Id + "の一括修正)");
            }
            notification.ClearProgress();
            dataManager.ReloadCancelledRecords(conn);
        }

        public void AffectDelete(ContextData record)
        {
            Context.ConnectionClass conn = context.Connection;

            if (!conn.IsWritePermitted()) return;
            if (!conn.IsDataSync) return;
            if (!conn.CanRemoveRecords()) {
                dataManager.GetService<LoggingService>().Fail("CTD-29F", "コンテキスト({place})でレコードを削除する権限がありません。", context);
                return;
            }

            if (dataManager.IsPending)
            {
                dataManager.MarkPending(conn);
                return;
            }

            NotificationService notification = dataManager.GetService<NotificationService>();
            notification.ShowProgress("", context);
            // The record to delete is taken by key from the connection's removed records, not from
            // the record argument itself.
            ContextData removed = conn.FindRemovedByKey(record.GetKeyValue());
            // Unlike the update paths, deletion does not reload cancelled records afterward.
            try
            {
                conn.Persistence.DeleteContextDataSync(removed, conn);
            }
            catch (WebException ex)
            {
                dataManager.NotifyConnectionFailure(conn, ex, "レコードの同期(削除)");
            }
            notification.ClearProgress();
        }

        /// <summary>
        /// Removes every record of the context from the source in one persistence call, under the
        /// same checks and pending rule as AffectDelete.
        /// </summary>
        public void AffectDeleteRecords()
        {
            Context.ConnectionClass conn = context.Connection;

            if (!conn.IsWritePermitted()) return;
            if (!conn.IsDataSync) return;
            if (!conn.CanRemoveRecords()) {
                dataManager.GetService<LoggingService>().Fail("CTD-30F", "コンテキスト({place})でレコードを削除する権限がありません。", context);
                return;
            }

            if (dataManager.IsPending)
            {
                dataManager.MarkPending(conn);
                return;
            }

            NotificationService notification = dataManager.GetService<NotificationService>();
            notification.ShowProgress("", context);
            try
            {
                conn.Persistence.DeleteAllContextDataSync(conn);
            }
            catch (WebException ex)
            {
                dataManager.NotifyConnectionFailure(conn, ex, "レコードの同期(一括削除)");
            }
            notification.ClearProgress();
        }
    }
}
