/*
 * Carries out the row-editing commands for a Context: formula and filter settings, bulk field
 * updates, and duplicating, inserting and deleting records. Each change is registered with the
 * UndoService fetched from the main form so it can be reversed. Deletion is routed by the
 * context's IsUserStructureEdit flag. When it is true, RemoveLinkedRecords walks structure-edit
 * SelectRelations whose AwayContext is this context and deletes or recursively removes related
 * child rows before the source; otherwise rows are removed directly. InsertCopyOfRecord mirrors
 * this by copying a record and then its related child rows through InsertRecordTree. Exceptions
 * are reported through Startup dialogs rather than rethrown.
 */
using System;
using System.Collections.Generic;

namespace TalroRix.Contexer {

    /// <summary>
    /// Holds only the main form reference, which is used to reach services, to show progress and as
    /// the owner window for warnings.
    /// </summary>
    public class ContextLogicService : EmptyService {

        //--------------------------------------------------------------------------------

        private MainForm mainForm;

        internal ContextLogicService(MainForm context) {
            this.mainForm = context;
        }

        //--------------------------------------------------------------------------------

        public void SetExpression(Context.Property property, string expr){
            // Assigns the new formula and then has the property resolve its expressions, so
            // callers get both steps from one call.
            property.FormulaText = expr;
            property.ResolveExpressions();
        }


        //--------------------------------------------------------------------------------

        #region ★列内抽出
        //------------------------------------------------------------------------------\n

        public void ApplyUserFilter(Context.Property property, string constraintString ,
            ConditionOper oper) {
            // The filter is stored by the owning Context, which receives the property so the
            // condition applies to that column.
            property.Context.SetFilterCondition(property, constraintString, oper);
        }

        //------------------------------------------------------------------------------\n

        public void ReleaseUserFilters(Context.Property property) {
            // Clears the user filters for this property through its Context.
            property.Context.ReleaseUserFilters(property);
        }

        //------------------------------------------------------------------------------\n

        #endregion ☆列内抽出


        //--------------------------------------------------------------------------------
        //一括修正
        internal void BulkUpdateProperty(Context.Property property) {
            // A null property, an empty view, a non-editable property and the key property each
            // end the operation; the last two warn the user first, with the main form as the
            // dialog owner.
            if (property == null) {
                return;
            }
            Context context = property.Context;
            if (context.ViewRecordList.Count == 0) {
                return;
            }
            if (!property.AllowEdit) {
                Startup.ShowWarning(LocalizedMessage.CreateMessage(1201
                           , "{0}は、編集不可の項目のため一括修正できません。", property.Id)
                    , this.mainForm);
                return;
            }
            if (property == context.GetKeyProperty()) {
                Startup.ShowWarning(LocalizedMessage.CreateMessage(1202, "主キー項目は一括修正できません。"), this.mainForm);
                return;
            }
            // The dialog is prefilled with the selected record's value for this property, as text,
            // only when there is a selected record and its value is not null.
            BulkEditDialog dialog = new BulkEditDialog();
            dialog.TargetProperty = property;
            if (context.SelectedRecord != null) {
                object obj = context.SelectedRecord[property];
                if (obj != null) {
                    dialog.InputText = Model.CastString(obj);
                }
            }
            // The dialog reopens until the user cancels or enters text that TryCastObject can
            // convert to the property's data type; each failed conversion shows a warning naming
            // the expected type. Example: a numeric property given "abc" fails the cast, warns,
            // and shows the dialog again.
            while (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK) {
                object obj2;
                if (Model.TryCastObject(property, dialog.InputText, out obj2)) {
                    // The undo action is created from an array copy of the visible records before
                    // UpdateFieldValue writes the new value. It is then registered, and ApplyAll
                    // is run on the MainFormService.
                    BulkEditAction cls = new BulkEditAction(context, context.ViewRecordList.ToArray(), property, obj2);
                    context.UpdateFieldValue(property, obj2);
                    mainForm.GetService<UndoService>().AddAction(cls);
                    this.mainForm.GetService<MainFormService>().ApplyAll();
                    break;
                }
                Startup.ShowWarning(LocalizedMessage.CreateMessage(1203, "{0}には、{1}を入力して下さい。" + dialog.InputText
                           , property.Id, Model.GetDataTypeDisplayName(property.DataType)), mainForm);
            }
        }
        //--------------------------------------------------------------------------------
        //行複製

        internal ContextData DuplicateRecord(ContextData record) {
            // Null input returns null. The new row is added through a RecordInitializer that
            // copies the source into it, then target records are reset, changes applied and an
            // insert action registered. If a step throws, the error is shown and cd is returned as
            // it stands, which is null when AddRecord itself failed.
            if (record == null) {
                return null;
            }
            Context context = record.Context;
            ContextData cd = null;
            try {
                cd = context.AddRecord(new RecordInitializer((target) => target.Copy(record)));
                context.SetTargetRecords();
                cd.ApplyChanges();
                this.mainForm.GetService<UndoService>().AddInsertAction(cd);
            }
            catch (Exception ex) {
                Startup.ShowError("CTG-51X", "行の複製", ex);
            }
            return cd;
        }

        //--------------------------------------------------------------------------------
        //行削除
        internal bool DeleteRecord(ContextData record) {
            // A row whose element reports it cannot be deleted, because rows in other contexts are
            // linked to it, is refused with a warning and false.
            if (record == null) {
                return false;
            }
            if (!record.Element.CanDelete()) {
                Startup.ShowWarning((LocalizedMessage)
                    "この行は連結されている他コンテキストの行があるため削除できません。");
                return false;
            }
            Context context = record.Context;
            try {
                // In an extended context the record's axis records are deleted first through this
                // same method. The loop walks a copied array, so changes to AxisRecords during the
                // nested deletes do not affect it.
                if (context.IsExtended == true) {
                    foreach (ContextData cdsub in record.AxisRecords.ToArray()) {
                        this.DeleteRecord(cdsub);
                    }
                }
                // The delete command is registered only after RemoveFromContext returns; an
                // exception skips it, shows the error and returns false.
                record.RemoveFromContext();
                this.mainForm.GetService<UndoService>().AddAction(new DeleteRecordCommand(record));
            }
            catch (Exception ex) {
                Startup.ShowError("CTG-52X", "指定行削除", ex);
                return false;
            }
            return true;
        }
        //--------------------------------------------------------------------------------
        //一括削除
        internal void DeleteAllRecords(Context context) {
            // Nothing happens for an empty view or for a context that disallows deletion.
            if (context.ViewRecordList.Count == 0 || !context.AllowDelete) {
                return;
            }
            // Confirmation is asked only when the view shows every loaded record. Each connection
            // that is writable and not file-system based then asks a yes/no question, and any No
            // cancels the whole delete. Example: two such connections mean up to two prompts.
            if (context.DataList.Count == context.ViewRecordList.Count) {
                foreach (Context.ConnectionClass connectionClass in context.GetConnectionClasses()) {
                    if (!connectionClass.Persistence.IsFileSystem && connectionClass.IsPermissionWrite) {
                        if (!Startup.AskYesNo((LocalizedMessage)("この操作で入出力先(" + connectionClass.Name + ")から読み込んだ全レコードが削除されます。\nよろしいですか?"), null, "一括削除", true, "一括削除")) {
                            return;
                        }
                    }
                }
            }
            this.DeleteRecords(context);
            // After deleting, the cached AddinView is refreshed when the context has one.
            AddinView dispatcher = context.GetCachedSource();
            if (dispatcher != null) {
                dispatcher.Refresh();
            }
        }
        //--------------------------------------------------------------------------------
        //すべての行を削除
        internal void DeleteRecords(Context context) {
            // The visible records are copied and registered as one BulkDeleteAction before
            // removal. For user structure edits each row goes through RemoveLinkedRecords so
            // linked child rows follow; otherwise the context deletes the whole array at once.
            ContextData[] array = context.ViewRecordList.ToArray();
            this.mainForm.GetService<UndoService>().AddAction(new BulkDeleteAction(context, array));
            if (context.IsUserStructureEdit == true) {
                foreach (ContextData contextData in array) {
                    this.RemoveLinkedRecords(contextData);
                }
                return;
            }
            context.DeleteRecords(array);
        }
        //--------------------------------------------------------------------------------
        //選択行削除

        internal void DeleteSelectedRecords(Context context) {
            // Returns without change for a null context, a context that disallows deletion, or an
            // empty selection.
            if (context == null) {
                return;
            }
            if (!context.AllowDelete) {
                return;
            }
            List<ContextData> selectedRecords = context.SelectedRecords;
            if (selectedRecords.Count == 0) {
                return;
            }
            // num keeps the view index of the first deleted row so a neighbouring row can be
            // selected afterwards; -1 means there is none.
            int num = -1;
            // With several rows selected, one delete action covers the array. With one row,
            // DeleteRecord registers its own undo action, while RemoveLinkedRecords registers only
            // the child rows it removes.
            if (selectedRecords.Count > 1) {
                ContextData[] array = selectedRecords.ToArray();
                this.mainForm.GetService<UndoService>().AddDeleteAction(context, array);
                if (array.Length != 0) {
                    num = array[0].ViewIndex;
                }
                if (context.IsUserStructureEdit == true) {
                    foreach (ContextData contextData in array) {
                        this.RemoveLinkedRecords(contextData);
                    }
                }
                else {
                    context.DeleteRecords(array);
                }
            }
            else {
                num = context.SelectedRecord.ViewIndex;
                if (context.IsUserStructureEdit == true) {
                    this.RemoveLinkedRecords(context.SelectedRecord);
                }
                else {
                    this.DeleteRecord(context.SelectedRecord);
                }
            }
            // Selection moves to the row now at the old index. If the deleted rows ran to the end
            // so the old index equals the new count, the last row is chosen; otherwise nothing is
            // selected. Example: deleting index 4 of 5 rows leaves count 4, so index 3 is
            // selected.
            int count = context.ViewRecordList.Count;
            if (num != -1 && num < count) {
                context.SelectedRecord = context.ViewRecordList[num];
                return;
            }
            if (num == count && count > 0) {
                context.SelectedRecord = context.ViewRecordList[count - 1];
                return;
            }
            context.SelectedRecord = null;
        }


        //--------------------------------------------------------------------------------

        #region ★行挿入


        //親コンテキストへのデータ追加
        internal ContextData InsertCopyOfRecord(ContextData source) {
            // Null input returns null. CreateData(true) makes a new record in the source's
            // context, and Copy fills it before InsertRecordTree adds it and its child copies. All
            // of these steps fall between BeginGroup and EndGroup on the undo service.
            if (source == null) {
                return null;
            }
            UndoService undoService = mainForm.GetService<UndoService>();
            undoService.BeginGroup();
            var ctxData = source.Context.CreateData(true);
            ctxData.Copy(source);
            this.InsertRecordTree(ctxData, source);
            undoService.EndGroup();
            return ctxData;
        }

        //--------------------------------------------------------------------------------

        private ContextData InsertRecordTree(ContextData ctxData1, ContextData source) {
            // Adds ctxData1 to the source's context and selects the source. Then, for each
            // structure-edit SelectRelation whose AwayContext is that context, it copies the
            // source's related rows in the HomeContext into new rows whose relation values come
            // from ctxData1. The two try blocks are separate, so a failure adding the parent is
            // reported and copying the children is still attempted.
            IProgressNotifier ntfy = mainForm.GetService<IProgressNotifier>();
            Context ctx1 = source.Context;

            //親にデータ挿入
            try {
                ctx1.AddData(ctxData1);
                ctxData1.ApplyChanges();
                ctx1.SetTargetRecords();
                ctx1.SelectedRecord = source;
            }
            catch (Exception ex) {
                Startup.ShowError("CTG-53X", "親コンテキスト行の挿入", ex);
            }

            //子コンテキストの処理を消化
            try {
                //-----
                var uidWorld = Startup.NextSequenceId;
                // One sequence id and one TaskWorld are shared by every relation refresh and
                // related-record lookup in this call.
                var tw = new TaskWorld(null, uidWorld);
                //-----
                Dictionary<EntityData, bool> regist = new Dictionary<EntityData , bool>();
                foreach (Context.Relation relation2 in ctx1.Relations) {
                    if (relation2.AwayContext == ctx1) {
                        var relation = relation2 as Context.SelectRelation;
                        if (relation != null && relation.IsStructureEdit) {
                            Context ctx2 = relation.HomeContext;
                            this.mainForm.Progress(LocalizedMessage.CreateSystemMessage(8006, "子コンテキストの行を複製しています...[{0}]",
                                 relation.Id + "@" + ctx2.Id), relation);
                            ctx2.AddRelationAndRefresh(relation, uidWorld);
                            var rconn = relation.BuildKeyIndex(true);
                            IList<ContextData> list = ctx2.GetRelatedRecords(source, relation, rconn, tw);
                            // Each relation pushes a progress range sized to its related rows. The
                            // range advances once per copied row and is popped after the loop, so
                            // recursive calls nest their own ranges inside it.
                            ntfy.SetProgressStart(list.Count);
                            foreach (ContextData ctxData2 in list) {
                                EntityData element = ctxData2.Element;
                                if (element == null || !regist.ContainsKey(element)) {
                                    ContextData ctxData3 = ctx2.CreateData(true);
                                    ctxData3.Copy(ctxData2);
                                    ctxData3.CopyRelationValues(ctxData1, relation, tw);

                                    // For cascading relations the recursive call adds the copy to
                                    // the original child's context and copies its own children in
                                    // turn; non-cascading copies are added here directly.
                                    if (relation.IsCascadStructure) {
                                        InsertRecordTree(ctxData3, ctxData2); //再帰
                                        ctxData3.RefreshPropertyState(null);
                                    }
                                    else {
                                        ctx2.AddData(ctxData3);
                                    }
                                    ctxData3.ApplyChanges();
                                    if (element != null) {
                                        regist.Add(element, true);
                                    }
                                    ntfy.SetProgressAdd();
                                }
                            }
                            ctx2.Touch();
                            ntfy.SetProgressEnd();
                        }
                    }
                }
            }
            catch (Exception ex) {
                Startup.ShowError("CTG-65X", "子コンテキスト行の挿入", ex, ctx1);
            }
            return ctxData1;
        }


        #endregion ☆行挿入


        //--------------------------------------------------------------------------------

        #region ★行削除(ユーザー操作・自動処理の振り分け)

        //行削除
        public bool RemoveByUser(ContextData record) {
            //削除の振り分け
            if (record.Context.IsUserStructureEdit == true) {
                //連結キー変更を行削除
                return this.RemoveLinkedRecords(record);
            }
            //ユーザー行削除
            return this.DeleteRecord(record);
        }

        #endregion ☆行削除(ユーザー操作・自動処理の振り分け)

        //--------------------------------------------------------------------------------
        //連結キー変更を行削除
        internal bool RemoveLinkedRecords(ContextData source) {
            // A null source returns true, so recursive callers count it as success. A row whose
            // element cannot be deleted is refused with a warning and false.
            if (source == null) {
                return true;
            }
            if (!source.Element.CanDelete()) {
                Startup.ShowWarning((LocalizedMessage)"この行は連結されている他コンテキストの行があるため削除できません。");
                return false;
            }
            Context context = source.Context;
            UndoService undoService = this.mainForm.GetService<UndoService>();
            // The new TaskWorld's Tick serves as the refresh id for every relation refresh in this
            // call.
            var tw = new TaskWorld(null);
            uint uidWorld = tw.Tick;
            bool flag = true;
            try {
                foreach (Context.Relation relation2 in context.Relations) {
                    Context.Relation relation = relation2;
                    if (relation.AwayContext == context) {
                        var selRelation = relation as Context.SelectRelation;
                        if (selRelation != null && selRelation.IsStructureEdit) {
                            Context context2 = relation.HomeContext;
                            context2.AddRelationAndRefresh(relation, uidWorld);
                            // The source's values for the relation's away-side key properties form
                            // a search. Child rows are touched only when exactly one row in this
                            // context has those values and the child view is not empty; when
                            // another row shares the same key values, the child rows are left
                            // alone.
                            var dictionary = new Dictionary<Context.Property, object>();
                            foreach (Context.Relation.Correspondence correspondence in relation.KeyCorrespondences) {
                                dictionary[correspondence.Away] = source[correspondence.Away];
                            }
                            if (context.Search(dictionary, true).Count == 1 && context2.ViewRecordList.Count > 0) {
                                var rconn = relation.BuildKeyIndex(true);
                                IList<ContextData> list = context2.GetRelatedRecords(source, relation, rconn, tw);
                                // Cascading relations remove each child through this method, so
                                // deeper levels go first; otherwise the child context deletes the
                                // list directly. Any failure sets flag to false.
                                if (selRelation.IsCascadStructure) {
                                    foreach (ContextData ctxData in list) {
                                        if (!this.RemoveLinkedRecords(ctxData)) {
                                            flag = false;
                                        }
                                    }
                                }
                                else if (!context2.DeleteRecords(list)) {
                                    flag = false;
                                }
                                // Only children whose element is fixed are passed to the undo
                                // delete action.
                                var list2 = new List<ContextData>(list.Count);
                                foreach (ContextData ctxData2 in list) {
                                    if (ctxData2.Element.IsFixed) {
                                        list2.Add(ctxData2);
                                    }
                                }
                                undoService.AddDeleteAction(context2, list2.ToArray());
                            }
                        }
                    }
                }
                // The source itself is removed only if every child removal succeeded. On an
                // exception the error is shown and false is returned.
                if (flag) {
                    source.RemoveFromContext();
                }
            }
            catch (Exception ex) {
                Startup.ShowError("CTG-54X", "行削除", ex);
                flag = false;
            }
            return flag;
        }
    }

}
