/*
 * Bridges add-in host calls to context rows. Adding a row runs its add commands and queues a panel
 * refresh. Changing a row applies its changes and then runs registered commands. Removing a row
 * takes it out of its context and queues a refresh. Permission checks read the context's Allow
 * flags, while the reflective add-in members return null or do nothing.
 */
using System.Collections.Concurrent;
using System.Windows.Forms;

namespace TalroRix.Contexer
{
    // セクション間情報橋渡しサービスクラス
    public class PanelContextService : IAddinHost, IAddinBase
    {
        private UserCommandService userCommandService;
        private ContextLogicService dataService;
        internal PanelContextService(MainForm f)
        {
            // Both services are fetched once from the form at construction.
            this.userCommandService = f.GetService<UserCommandService>();
            this.dataService = f.GetService<ContextLogicService>();
        }

        // Fire event when record was added.
        public void NotifyAddedRecord(ContextData record)
        {
            this.userCommandService.RunAddedCommands(record);
            this.userCommandService.QueuePanelRefresh(record.Context);
        }

        // Fire event when record was edited.
        public void ApplyChangedRecord(ContextData record)
        {
            record.ApplyChanges();
            this.userCommandService.RunRegisteredCommands(record);
        }

        // Remove record and refresh the view.
        public void RemoveRecord(ContextData record)
        {
            Context context = record.Context;
            // The context is read before removal, so its panel can be queued for refresh
            // afterwards.
            context.RemoveData(record);
            this.userCommandService.QueuePanelRefresh(context);
        }

        public bool IsAllowInsert(Context context)
        {
            return context.AllowInsert;
        }
        public bool IsAllowModify(Context context)
        {
            return context.AllowUpdate;
        }

        public bool IsAllowDelete(Context context)
        {
            return context.AllowDelete;
        }

        public object InvokeMethod(IContexerAddin addin, string methodName, object[] values)
        {
            return null;
        }

        public object GetProperty(IContexerAddin addin, string name)
        {
            return null;
        }

        public void SetProperty(IContexerAddin addin, string name, object value)
        {
        }
    }
}
