/*
 * Adapts the main form's status display and the LoggingService to the IProgressNotifier interface.
 * Log and error text goes to the logger under fixed codes, while progress text, nested progress
 * ranges, the record counter and the waiting state are forwarded to the form. ProgressTracker
 * instances created here receive this object as their notifier, together with the form's status
 * panel.
 */
using System;

namespace TalroRix.Contexer
{
    /// <summary>
    /// Holds the form and logger passed in at construction; each IProgressNotifier member below
    /// forwards to one of them.
    /// </summary>
    public class NotificationService : EmptyService, IProgressNotifier, IAddinHost, IAddinBase
    {
        //--------------------------------------------------------------------------------

        private MainForm mainForm;
        private LoggingService logging;

        internal NotificationService(MainForm context, LoggingService logging) {
            this.mainForm = context;
            this.logging = logging;
        }

        //--------------------------------------------------------------------------------

        internal void ShowProgress(string message, IContexerDeclaration owner) {
            // owner identifies the declaration the progress message belongs to; the explicit
            // SetProgressMessage passes null instead.
            this.mainForm.Progress(message, owner);
        }

        //--------------------------------------------------------------------------------

        internal void ClearProgress() {
            this.mainForm.ProgressClear();
        }

        //--------------------------------------------------------------------------------

        #region 以下継承



        //--------------------------------------------------------------------------------

        void IProgressNotifier.SetLogMessage(string message) {
            this.logging.Write(message);
        }

        //--------------------------------------------------------------------------------

        void IProgressNotifier.SetErrorMessage(string message) {
            // Errors without an exception go to Error under code CTQ-1E; the overload with an
            // exception goes to Fail under CTQ-2X.
            this.logging.Error("CTQ-1E", message, null);
        }

        //--------------------------------------------------------------------------------

        void IProgressNotifier.SetErrorMessage(string message, Exception exception) {
            this.logging.Fail("CTQ-2X", message, null, exception);
        }

        //--------------------------------------------------------------------------------

        void IProgressNotifier.SetProgressMessage(string message) {
            this.mainForm.Progress(message, null);
        }

        //--------------------------------------------------------------------------------

        bool IProgressNotifier.IsDisposed {
            // Reflects the main form's IsDisposed, so the notifier counts as disposed once the
            // form is.
            get { return mainForm.IsDisposed; }
        }

        //--------------------------------------------------------------------------------

        void IProgressNotifier.SetProgressAdd() {
            this.mainForm.IncrementProgress();
        }

        //--------------------------------------------------------------------------------

        void IProgressNotifier.SetProgressEnd() {
            // Pops the range pushed by SetProgressStart, so each start must be paired with one end
            // for nested ranges to unwind correctly.
            this.mainForm.PopProgressRange();
        }

        //--------------------------------------------------------------------------------

        void IProgressNotifier.SetProgressStart(int maximumValue) {
            // Pushes a new range with the given maximum on the form; SetProgressAdd then advances
            // within it.
            this.mainForm.PushProgressRange(maximumValue);
        }

        //--------------------------------------------------------------------------------

        void IProgressNotifier.SetProgressValue(int value) {
            this.mainForm.SetProgressValue(value);
        }

        //--------------------------------------------------------------------------------

        void IProgressNotifier.SetRecordCounter(int recordCount) {
            this.mainForm.SetRecordCounter(recordCount);
        }

        //--------------------------------------------------------------------------------

        void IProgressNotifier.SetWating(bool sw) {
            this.mainForm.SetWating(sw);
        }

        #endregion 以上継承



        //--------------------------------------------------------------------------------

        #region ★処理中ステータス

        //--------------------------------------------------------------------------------

        internal ProgressTracker CreateReporter() {
            return new ProgressTracker(this, this.mainForm.StatusPanel);
        }

        //--------------------------------------------------------------------------------

        #endregion ☆処理中ステータス


        //--------------------------------------------------------------------------------

        internal void SetRecordCount(int recordCount) {
            // Same effect as the explicit SetRecordCounter, but callable internally without
            // casting to the interface.
            this.mainForm.SetRecordCounter(recordCount);
        }



    }
}
