/*
 * Forwards each queued ParameterizedThreadStart, unchanged, to RunInBackground on the MainForm
 * given at construction.
 */
using System.Threading;

namespace TalroRix.Contexer {
    /// <summary>非同期処理API</summary>
    public class TaskService: EmptyService {
        private MainForm mainForm;
        internal TaskService(MainForm mainForm) {
            this.mainForm = mainForm;
        }
        /// <summary>非同期処理をキューに入れる</summary>
        public void QueueTask(ParameterizedThreadStart action) {
            mainForm.RunInBackground(action);
        }
    }
}
