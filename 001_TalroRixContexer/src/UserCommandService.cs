/*
 * Runs user-defined commands. Each command is an ordered list of actions, and each action's type
 * is looked up in a handler table that the constructor fills once. Entry points build a TaskWorld,
 * which carries the record selections and added rows for one run, and may first ask the open
 * panels to commit their edits. They then go through RunCommand, which toggles the waiting state
 * and logs the outcome, into ExecuteActions, which walks the list inside a data-manager batch and
 * stops at the first result other than Success. Handlers share the main form, data manager,
 * logging and context-logic services, and report through the small Log helpers near the end.
 * Nested commands, loops, conditions and timers re-enter ExecuteActions, either with the caller's
 * TaskWorld or with a fresh one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.IO;
using System.Diagnostics;
using System.Threading;
using System.Reflection;
using TalroRix.Contexer;
using System.Data;

namespace TalroRix.Contexer
{
    /// <summary>
    /// Holds the action dispatch table, the timer registry and the run flags. The constructor
    /// resolves the services it needs from the main form once and keeps the references. A service
    /// that the form replaces later is therefore not seen by existing handlers.
    /// </summary>
    public class UserCommandService : EmptyService 
    {
        private MainForm mainForm;
        private MainFormService mainFormService;
        private DataManager dataManager;
        /// <summary>
        /// Copy of mainForm.Project taken by SetCurrentProject. Nothing else updates it, so after
        /// the form switches projects SetCurrentProject must be called again. Otherwise handlers
        /// such as ShowPanelDialog, ExcelPrintSheet and ResolveContext keep reading the old
        /// project.
        /// </summary>
        private Project currentProject;
        private LoggingService log;
        private ContextLogicService contextLogic;

        /// <summary>
        /// Read at the start of OnTimerElapsed. While it is true, each tick returns at once. The
        /// System.Threading.Timer objects keep firing meanwhile; their ticks are simply dropped
        /// rather than queued.
        /// </summary>
        private bool timersSuspended;
        /// <summary>
        /// Stop request polled before each action in ExecuteActions. ExecuteActions clears it both
        /// when it starts and when it ends, so a request made before a command begins is discarded.
        /// Only a list that is already running can observe it.
        /// </summary>
        internal bool cancelRequested;

        /// <summary>
        /// Timers created by StartTimer, keyed by the TimerStart action instance rather than by the
        /// command. Running the same action again re-arms its existing timer. Two different actions
        /// that target one command get separate timers, and EndTimer stops both because it matches
        /// on the command.
        /// </summary>
        private System.Collections.Generic.Dictionary<UserAction, UserCommand.TimerInfo> timers = new System.Collections.Generic.Dictionary<UserAction, UserCommand.TimerInfo>();

        /// <summary>
        /// Outcome of one action or command. Any value other than Success ends the current action
        /// list, and RunCommand converts only Success to true.
        /// </summary>
        internal enum ActionResult : int
        {
            Success = 0,
            Failed = 1,
            Cancel = 2
        }

        /// <summary>
        /// Signature every handler follows. It receives the action and the TaskWorld shared by the
        /// whole run, and reports problems through its return value. An exception that escapes a
        /// handler is caught by ExecuteActions and becomes Failed.
        /// </summary>
        internal delegate ActionResult ExecuteActionHandler(UserAction action, TaskWorld state);

        /// <summary>
        /// Dispatch table from action type to handler, filled by RegisterActionHandlers.
        /// ExecuteAction treats a type with no entry as a successful no-op, so an unregistered type
        /// never stops a command.
        /// </summary>
        private System.Collections.Generic.Dictionary<UserAction.ActionTypes, ExecuteActionHandler> actionHandlers =
            new System.Collections.Generic.Dictionary<UserAction.ActionTypes, ExecuteActionHandler>();

        /// <summary>
        /// Busy marker per command for timer runs. The value is true while a timer-started run of
        /// that command is in progress, and OnTimerElapsed drops ticks for it until the value
        /// returns to false. Entries are only set to true or false here, never removed.
        /// </summary>
        private System.Collections.Generic.Dictionary<UserCommand, bool> runningTimerCommands = new System.Collections.Generic.Dictionary<UserCommand, bool>();

        /// <summary>
        /// The project is read first; resolving services and building the handler table follow.
        /// RegisterActionHandlers runs exactly once here, because calling it again would hit
        /// Dictionary.Add with keys already present and throw.
        /// </summary>
        internal UserCommandService(MainForm form)
        {
            mainForm = form;
            SetCurrentProject();

            dataManager = form.DataManager;
            log = form.GetService<LoggingService>();

            mainFormService = form.GetService<MainFormService>();
            contextLogic = form.GetService<ContextLogicService>();

            RegisterActionHandlers();
        }

        /// <summary>
        /// Adds one entry per supported action type, then hands the finished table to
        /// UserAction.LoadActionInfos. A type may appear only once, because RegisterHandler uses
        /// Dictionary.Add, which throws ArgumentException on a duplicate key instead of replacing
        /// the earlier handler.
        /// </summary>
        private void RegisterActionHandlers()
        {
            RegisterHandler(UserAction.ActionTypes.CallTranscription, CallTranscription);
            RegisterHandler(UserAction.ActionTypes.CallAssist, CallAssist);
            RegisterHandler(UserAction.ActionTypes.CallSelection, CallSelection);
            RegisterHandler(UserAction.ActionTypes.Combine, Combine);
            RegisterHandler(UserAction.ActionTypes.SelectPrevious, SelectPrevious);
            RegisterHandler(UserAction.ActionTypes.SelectNext, SelectNext);
            RegisterHandler(UserAction.ActionTypes.SelectFirst, SelectFirst);
            RegisterHandler(UserAction.ActionTypes.SelectLast, SelectLast);
            RegisterHandler(UserAction.ActionTypes.SelectLastAdd, SelectLastAdded);
            RegisterHandler(UserAction.ActionTypes.UnSelect, UnSelect);
            RegisterHandler(UserAction.ActionTypes.VisibleSelection, ShowSelection);
            RegisterHandler(UserAction.ActionTypes.SetFoucs, SetFocus);
            RegisterHandler(UserAction.ActionTypes.ExecuteProcess, ExecuteProcess);
            RegisterHandler(UserAction.ActionTypes.Dispose, DisposeEntity);
            RegisterHandler(UserAction.ActionTypes.SetTitle, SetTitle);

            RegisterHandler(UserAction.ActionTypes.ApplyFilter, ApplyFilter);
            RegisterHandler(UserAction.ActionTypes.ApplySort, ApplySort);
            RegisterHandler(UserAction.ActionTypes.FilterCancel, CancelFilter);

            RegisterHandler(UserAction.ActionTypes.Add, AddRow);
            RegisterHandler(UserAction.ActionTypes.Duplicate, DuplicateRow);
            RegisterHandler(UserAction.ActionTypes.Update, UpdateRow);
            RegisterHandler(UserAction.ActionTypes.Delete, DeleteRow);
            RegisterHandler(UserAction.ActionTypes.Calculate, Calculate);

            RegisterHandler(UserAction.ActionTypes.StructureCopy, StructureCopy);
            RegisterHandler(UserAction.ActionTypes.StructureDelete, StructureDelete);

            RegisterHandler(UserAction.ActionTypes.UpdateAll, UpdateAll);
            RegisterHandler(UserAction.ActionTypes.DeleteAll, DeleteAll);
            RegisterHandler(UserAction.ActionTypes.ClearValues, ClearValues);

            RegisterHandler(UserAction.ActionTypes.SwitchSheet, SwitchSheet);
            RegisterHandler(UserAction.ActionTypes.SwitchPanel, SwitchPanel);
            RegisterHandler(UserAction.ActionTypes.ShowNavigation, ShowNavigation);
            RegisterHandler(UserAction.ActionTypes.ToggleRelationPopup, ToggleRelationPopup);
            RegisterHandler(UserAction.ActionTypes.ShowPanelDialog, ShowPanelDialog);

            RegisterHandler(UserAction.ActionTypes.ReadConnection, ReadConnection);
            RegisterHandler(UserAction.ActionTypes.WriteConnection, WriteConnection);
            RegisterHandler(UserAction.ActionTypes.UpdateConnection, UpdateConnection);

            RegisterHandler(UserAction.ActionTypes.ExcelPrintSheet, ExcelPrintSheet);
            RegisterHandler(UserAction.ActionTypes.ExcelImport, ExcelImport);

            RegisterHandler(UserAction.ActionTypes.Command, CallCommand);
            RegisterHandler(UserAction.ActionTypes.TimerStart, StartTimer);
            RegisterHandler(UserAction.ActionTypes.TimerEnd, EndTimer);
            RegisterHandler(UserAction.ActionTypes.Loop, LoopCommand);
            RegisterHandler(UserAction.ActionTypes.CallIf, CallIf);
            RegisterHandler(UserAction.ActionTypes.AddList, AddListValue);
            RegisterHandler(UserAction.ActionTypes.RemoveList, RemoveListValue);
            RegisterHandler(UserAction.ActionTypes.AddValues, AddValues);

            RegisterHandler(UserAction.ActionTypes.AddIn, RunAddIn);
            RegisterHandler(UserAction.ActionTypes.Message, ShowMessage);
            RegisterHandler(UserAction.ActionTypes.BalloonTips, ShowBalloonTip);
            RegisterHandler(UserAction.ActionTypes.Confirm, Confirm);
            RegisterHandler(UserAction.ActionTypes.Logging, WriteLog);
            RegisterHandler(UserAction.ActionTypes.Comment, Comment);
            RegisterHandler(UserAction.ActionTypes.End, EndApplication);
            RegisterHandler(UserAction.ActionTypes.Validate, Validate);

            RegisterHandler(UserAction.ActionTypes.TestCompare, TestCompare);

            // Called after every RegisterHandler line, so it receives the complete table. Handlers
            // registered after this call would be missing from what it is given.
            UserAction.LoadActionInfos(actionHandlers);
        }

        /// <summary>
        /// Thin wrapper over Dictionary.Add. A duplicate type throws here, at construction time,
        /// instead of silently overriding the earlier handler.
        /// </summary>
        private void RegisterHandler(UserAction.ActionTypes type, ExecuteActionHandler handler)
        {
            actionHandlers.Add(type, handler);
        }

        /// <summary>
        /// Re-reads the project from the main form. Commands run against whichever project was
        /// current at the most recent call.
        /// </summary>
        public void SetCurrentProject()
        {
            currentProject = mainForm.Project;
        }

        /// <summary>
        /// Creates a fresh TaskWorld from the command's target sheet, so no selections or added
        /// rows carry over from earlier runs. Panels then commit their edits through the overload
        /// below.
        /// </summary>
        internal bool ExecuteCommand(UserCommand cmd)
        {
            var world = new TaskWorld(cmd.TargetSheet);
            return ExecuteCommand(cmd, world);
        }

        /// <summary>
        /// Before anything runs, every cached panel of the selected frame is asked through EndCurrentEdit on
        /// the UI thread. The first false aborts the command, returning false, without logging and
        /// without checking later panels. When no frame is selected, the check is skipped.
        /// </summary>
        internal bool ExecuteCommand(UserCommand cmd, TaskWorld world)
        {
            var frame = currentProject.SelectedFrame;
            if (frame != null)
            {
                // Invoke blocks the calling thread until the loop has finished on the UI thread,
                // so a background caller waits here. The returned object is cast to bool; false
                // means some panel refused to end its edit.
                if ((bool)mainForm.Invoke(() =>
                {
                    foreach (Context context in frame.ContextList)
                    {
                        var panel = context.GetCachedSource();
                        if (panel != null)
                        {
                            if (!panel.EndCurrentEdit()) return false;
                        }
                    }
                    return true;
                }) == false)
                    return false;
            }

            // Reached when no sheet is selected or every cached panel accepted EndCurrentEdit.
            return RunCommand(cmd, world);
        }

        /// <summary>
        /// A null command, or one with no actions, returns true at once, without a progress
        /// message, waiting state or log entry.
        /// </summary>
        internal bool RunCommand(UserCommand command, TaskWorld world)
        {
            if (command == null || command.ActionList.Count == 0)
            {
                return true;
            }

            // The start time is taken before the progress report and SetWaiting, so the elapsed
            // figure in the log covers the whole run, including those calls.
            var startTime = DateTime.Now;
            var result = ActionResult.Success;
            try
            {
                ReportProgress(LocalizedMessage.CreateSystemMessage(102, "コマンド[{place}]を実行しています..."), command);

                mainFormService.SetWaiting(true);
                // Passes showProgress true, so ExecuteActions also shows toolbar group A and
                // queues the sheet refresh or ApplyAll when the list ends.
                result = ExecuteActions(command, world, true);
            }
            finally
            {
                // The finally block pairs SetWaiting(false) with the SetWaiting(true) above on
                // every exit path, and writes exactly one outcome entry to the log.
                string elapsedText;
                // The elapsed time is appended only in design mode, as truncated milliseconds. For
                // example, a run of 1.2507 seconds gives " 1250" followed by the unit text.
                // Outside design mode the suffix is empty.
                if (mainFormService.IsDesignable)
                {
                    elapsedText = " " + (int)((DateTime.Now - startTime).TotalMilliseconds) + "ミリ秒";
                }
                else
                {
                    elapsedText = "";
                }
                // Each outcome uses its own message number (8004, 8005 or 8003), so log readers
                // can tell cancelled, failed and completed runs apart.
                if (result == ActionResult.Cancel)
                {
                    log.Warn(LocalizedMessage.CreateSystemMessage(8004, "コマンド[{0}]が中止されました。{1}", command.Id, elapsedText), command);
                }
                else if (result == ActionResult.Failed)
                {
                    log.Success(LocalizedMessage.CreateSystemMessage(8005, "コマンド[{0}]が失敗しました。{1}", command.Id, elapsedText), command);
                }
                else
                {
                    log.Success(LocalizedMessage.CreateSystemMessage(8003, "コマンド[{0}]を実行しました。{1}", command.Id, elapsedText), command);
                }
                mainFormService.SetWaiting(false);
            }

            // Only Success maps to true. A Cancel, for example from a declined Confirm, makes the
            // caller see false just as Failed does.
            return (result == ActionResult.Success);
        }

        /// <summary>
        /// For each command of the record's context that has the Added trigger, builds a fresh
        /// world, registers the new record in it with AddRecord(record, true), and runs the command
        /// through ExecuteCommand, so open panels commit their edits first. The results are not
        /// used.
        /// </summary>
        internal void RunAddedCommands(ContextData record)
        {
            foreach (UserCommand cmd in record.Context.UserCommands)
            {
                if (cmd.Trigger == UserCommand.TriggerType.Added)
                {
                    var world = new TaskWorld(cmd.TargetSheet);
                    world.AddRecord(record, true);
                    ExecuteCommand(cmd, world);
                }
            }
        }

        /// <summary>
        /// Runs the Validate-triggered commands for one record and stops at the first one that
        /// returns false, which becomes the result. With no matching command, the result is true.
        /// The record is refreshed from its source once, just before the first matching command, so
        /// contexts without validate commands skip the refresh.
        /// </summary>
        internal bool RunValidateCommands(ContextData record)
        {
            var context = record.Context;
            var checked_valid = false;
            bool ret = true;
            foreach (UserCommand cmd in context.UserCommands)
            {
                if (cmd.Trigger == UserCommand.TriggerType.Validate)
                {
                    if (!checked_valid)
                    {
                        // Startup.NextSequenceId supplies the sequence value for the refresh. The
                        // checked_valid flag keeps this call to one per validation, however many
                        // commands follow.
                        dataManager.RefreshRecordFromSource(record, Startup.NextSequenceId);
                        checked_valid = true;
                    }

                    var world = new TaskWorld(cmd.TargetSheet);
                    // Makes the record under validation the selection that the command's actions
                    // see, independent of what its panel currently shows.
                    world.SetSelectedRecord(record);
                    // Uses RunCommand rather than ExecuteCommand, so panels are not asked to end
                    // their edits while a record is being validated.
                    ret = RunCommand(cmd, world);
                    if (!ret)
                        break;
                }
            }
            return ret;
        }

        /// <summary>
        /// Thin wrapper that only picks the trigger; RunTriggeredCommands does the work. The
        /// SelectedRecord wrapper below follows the same pattern.
        /// </summary>
        internal void RunRegisteredCommands(ContextData record)
        {
            RunTriggeredCommands(record, UserCommand.TriggerType.Registered);
        }

        internal void RunSelectedRecordCommands(ContextData record)
        {
            RunTriggeredCommands(record, UserCommand.TriggerType.SelectedRecord);
        }

        /// <summary>
        /// TouchedRecords commands run in a world with no preset selection. Every matching command
        /// runs regardless of earlier results, and the results are not used.
        /// </summary>
        internal void RunTouchedRecordCommands(Context context)
        {
            foreach (UserCommand cmd in context.UserCommands)
            {
                if (cmd.Trigger == UserCommand.TriggerType.TouchedRecords)
                {
                    var world = new TaskWorld(cmd.TargetSheet);
                    RunCommand(cmd, world);
                }
            }
        }

        /// <summary>
        /// Catches exceptions that occur outside the per-action catch, for example during the panel
        /// edit check, logs them as CTB-04X and returns false.
        /// </summary>
        internal bool ExecuteCommandSafely(UserCommand command)
        {
            try
            {
                return ExecuteCommand(command);
            }
            catch (Exception ex)
            {
                log.Fail("CTB-04X", "コマンド処理に失敗しました。", command, ex);
                return false;
            }
        }

        /// <summary>
        /// Exceptions inside the delegate are logged as CTB-05X and reported as false. The callback
        /// is optional and receives the result through InvokeOnUi.
        /// </summary>
        internal void ExecuteCommandAsync(UserCommand command, Action<bool> callback)
        {
            // The local copies and the world are created on the calling thread before the work is
            // queued. Only the delegate body runs in the background.
            var cmd = command;
            var world = new TaskWorld(cmd.TargetSheet);
            // RunInBackground passes a state object that is not used. ExecuteCommand is called
            // from the background thread, so its panel edit check goes back to the UI thread
            // through Invoke.
            mainForm.RunInBackground((object state) =>
            {
                bool succeed;
                try
                {
                    succeed = ExecuteCommand(cmd, world);
                }
                catch (Exception ex)
                {
                    log.Fail("CTB-05X", "コマンド処理に失敗しました。", cmd, ex);
                    succeed = false;
                }
                if (callback != null)
                {
                    mainForm.InvokeOnUi(() => callback(succeed));
                }
            });
        }

        /// <summary>
        /// Runs on the UI thread. When called from another thread, it re-enters itself through a
        /// blocking Invoke. The panel receives the negation of isEnabled: for example, isEnabled
        /// false calls SetEnabled(true). A context without a cached panel is ignored.
        /// </summary>
        internal void SetContextBusy(Context targetContext, bool isEnabled)
        {
            var context = targetContext;
            var value = isEnabled;
            if (mainForm.InvokeRequired)
            {
                // Invoke is synchronous, so the caller resumes only after the recursive call has
                // run on the UI thread. There InvokeRequired is false, and execution falls through
                // to the panel call.
                mainForm.Invoke((MethodInvoker)delegate ()
                {
                  SetContextBusy(context, value);
                });
                return;
            }
            var panel = context.GetCachedSource();
            if (panel != null)
            {
                panel.SetEnabled(!value);
            }
        }

        /// <summary>
        /// Core loop shared by RunCommand, CallCommand, LoopCommand, CallIf and timer runs. The
        /// whole list runs inside one data-manager batch. Because each action has its own catch,
        /// EndBatch is still reached when a handler throws; the exception is logged as CTU-08X and
        /// becomes Failed.
        /// </summary>
        private ActionResult ExecuteActions(UserCommand command, TaskWorld world, bool showProgress)
        {
            var cmd = command;
            ActionResult result = ActionResult.Success;
            // Clears any stale stop request. Nested calls also clear the flag on entry and exit. A
            // nested run that sees the flag returns Cancel, and the outer loop then stops because
            // of that result rather than the flag.
            cancelRequested = false;
            if (showProgress)
            {
                // Toolbar group A is shown here and hidden again in the callback queued after the
                // loop. It is toggled only when showProgress is true, so loop iterations do not
                // flicker it.
                mainForm.SetToolbarGroupAVisible(true);
            }
            dataManager.BeginBatch();
            foreach (UserAction action in cmd.ActionList)
            {
                // Checked between actions, not during one, so a long-running action finishes
                // before the stop takes effect. The warning names the action that would have run
                // next.
                if (cancelRequested)
                {
                    log.Warn("CTU-06W", "コマンド実行を強制中止しました。{place}", action);
                    result = ActionResult.Cancel;
                    break;
                }
                try
                {
                    // Any result other than Success stops the list: Failed aborts and Cancel ends
                    // quietly. In both cases the remaining actions are not run.
                    result = ExecuteAction(action, world);
                    if (result != ActionResult.Success)
                    {
                        break;
                    }
                }
                catch (Exception ex)
                {
                    log.Fail("CTU-08X", "コマンドの実行が予期しないエラーで中断されました。" + action.Info.DisplayName, action.Command, ex);
                    result = ActionResult.Failed;
                    break;
                }
            }
            // Every exit from the loop is a break or the normal end, and handler exceptions are
            // caught inside it, so each BeginBatch above is matched here.
            dataManager.EndBatch();
            cancelRequested = false;
            // The non-short-circuit & evaluates both operands. The refresh is queued only when
            // progress was shown and the form still exists. Visible commands refresh the sheet;
            // others call ApplyAll.
            if (!mainForm.IsDisposed & showProgress)
            {
                mainForm.BeginInvokeOnUi(() => {
                    mainForm.SetToolbarGroupAVisible(false);
                    if (cmd.IsVisible)
                    {
                        mainFormService.RefreshSheet();
                    }
                    else
                    {
                        mainFormService.ApplyAll();
                    }
                });
            }
            return result;
        }

        /// <summary>
        /// Skipped actions and types without a registered handler both return Success. A handler
        /// whose action info is marked OnUIThread is marshalled with a blocking Invoke when called
        /// from a worker thread. Other handlers run on the calling thread.
        /// </summary>
        private ActionResult ExecuteAction(UserAction userAction, TaskWorld taskWorld)
        {
            var action = userAction;
            var world = taskWorld;
            UserAction.ActionTypes kind = action.Info.Type;
            if (action.Skip)
            {
                return ActionResult.Success;
            }
            ExecuteActionHandler method;
            if (actionHandlers.TryGetValue(kind, out method))
            {
                if (action.Info.OnUIThread && mainForm.InvokeRequired)
                {
                    var ret = ActionResult.Success;
                    // ret is assigned inside the UI-thread lambda and read after Invoke returns,
                    // which works because Invoke waits for the lambda to finish.
                    mainForm.Invoke((MethodInvoker)(() => { ret = method(action, world); }));
                    return ret;
                }
                else
                {
                    return method(action, world);
                }
            }
            
            return ActionResult.Success;
        }

        /// <summary>
        /// Checks that the relation exists and is a transcription, that home (the destination) and
        /// away (the source) are both present, and that it has no constant correspondence. Each
        /// failed check returns Failed. Once the checks pass, the method returns Success even if
        /// the copy throws: the exception is logged in the catch and the row-count log still runs.
        /// </summary>
        [CtAction("コンテキスト連携", "Relate", "転記", UserAction.ActionTypes.CallTranscription, UserAction.ModifierTypes.Relation, UserAction.ModifierSelections.CallTranscription, Description = "転記の定義に従って転記先コンテキストへ転記元コンテキストの内容を転記します。")]
        private ActionResult CallTranscription(UserAction action, TaskWorld world)
        {
            var actionUnit = (RelationUserAction)action;
            var transcription = actionUnit.Relation;

            if (transcription == null)
            {
                LogError(action, "CTL01-1E", "次の転記定義が見つかりません。[" + action.Modifier + "]");
                return ActionResult.Failed;
            }

            if (transcription.RelationType != Context.Relation.RelationTypes.Transcription)
            {
                LogError(action, "CTL01-2E", "次の連携定義は、転記ではありません。[" + action.Modifier + "]");
                return ActionResult.Failed;
            }
            // Cast to the concrete transcription type. The RelationType check above already
            // passed, and the result supplies HasConstCorrespondence, FlagA and the arguments to
            // both copy calls.
            var tscRelation = transcription as Context.TranscriptRelation;

            var home = transcription.HomeContext;
            if (home == null)
            {
                LogError(action, "CTL01-4E", "転記先コンテキストが見つかりません。[" + action.Modifier + "]");
                return ActionResult.Failed;
            }

            var away = transcription.AwayContext;
            if (away == null)
            {
                LogError(action, "CTL01-5E", "転記元コンテキストが見つかりません。[" + action.Modifier + "]");
                return ActionResult.Failed;
            }

            if (tscRelation.HasConstCorrespondence)
            {
                LogError(action, "CTL01-8E", "転記条件に定数値を指定できなくなりました。[" + action.Modifier + "]");
                return ActionResult.Failed;
            }

            int count = 0;
            try
            {
                // The finally below calls SetWaiting(false) even if preparation or copying throws.
                mainFormService.SetWaiting(true);

                ReportProgress(action, LocalizedMessage.CreateSystemMessage(11, "「{0}」を準備しています...", home.DisplayName));

                // Preparation order matters. Home is touched and its relation refreshed first. If
                // home has an owner context, that owner then rebuilds its entity data and syncs
                // its extended records before home recomputes its target records. Only then are
                // rows copied.
                home.Touch();

                home.AddRelationAndRefresh(transcription, world.Tick);

                var homeHead = home.OwnerContext;
                if (homeHead != null)
                {
                    ReportProgress(action, LocalizedMessage.CreateSystemMessage(12, "「{0}」を準備しています...", homeHead.DisplayName));

                    homeHead.RebuildEntityData(world.Tick);
                    homeHead.SyncExtendedRecords(tscRelation, world);

                    home.SetTargetRecords();
                }

                ReportProgress(LocalizedMessage.CreateSystemMessage(13, "転記しています..."), transcription);

                // Two copy paths. A destination with no owner context and with FlagA set uses
                // InsertTranscriptRows. Every other combination uses ApplyTranscriptRelation2.
                // Either result is the row count shown in the final log.
                if (homeHead == null && tscRelation.FlagA)
                {
                    count = home.InsertTranscriptRows(tscRelation, world);
                }
                else
                {
                    count = home.ApplyTranscriptRelation2(tscRelation, world);
                }

                home.Refresh();
                // Both the destination and the source are written back synchronously once the copy
                // finishes.
                dataManager.WriteContextSync(home);
                dataManager.WriteContextSync(away);
            }
            catch (Exception ex)
            {
                LogFailure(action, LocalizedMessage.CreateWithCode("CTL01-6F", "転記に失敗しました。[{0}]", action.Modifier), ex);
            }
            finally
            {
                mainFormService.SetWaiting(false);
            }

            // count stays 0 when the copy threw or copied nothing. With a selectable relation this
            // logs CTL01-7F as a failure, but the method still returns Success, so the command
            // continues with its next action.
            if (count==0 && transcription.IsSelectable)
            {
                LogFailure(action, LocalizedMessage.CreateWithCode("CTL01-7F", "転記先へ転記した行がありませんでした。[{0}@{1}]", action.Modifier, home.Id));                
            }
            else
            {
                LogSuccess(action, LocalizedMessage.CreateSystemMessage(14, "転記を実施しました。{2}行[{0}@{1}]", action.Modifier, home.Id, count));
            }            

            return ActionResult.Success;
        }

        /// <summary>
        /// Copies the source's selected row onto the destination's selected row, following the
        /// assist definition. The destination's relation is refreshed first. A false from
        /// ApplyAssistRelation only logs CTL02-6W, so both outcomes return Success.
        /// </summary>
        [CtAction("コンテキスト連携", "Assist", "入力補助", UserAction.ActionTypes.CallAssist, UserAction.ModifierTypes.Relation, UserAction.ModifierSelections.CallAssist, Description = "入力補助の定義に従って、補助元コンテキストの選択行を補助先コンテキストの選択行へ複写します。")]
        private ActionResult CallAssist(UserAction action, TaskWorld world)
        {
            var actionUnit = (RelationUserAction)action;
            var assist = actionUnit.Relation;

            if (assist == null)
            {
                LogError(action, "CTL02-1E", "次の補助定義が見つかりません。[" + action.Modifier + "]");
                return ActionResult.Failed;
            }

            if (assist.RelationType != Context.Relation.RelationTypes.Assist)
            {
                LogError(action, "CTL02-2E", "次の定義は、入力補助ではありません。[" + action.Modifier + "]");
                return ActionResult.Failed;
            }
            var assRelation = assist as Context.AssistRelation;

            var home = assist.HomeContext;
            if (home == null)
            {
                LogError(action, "CTL02-4E", "入力補助の対象が見つかりません。[" + action.Modifier + "]");
                return ActionResult.Failed;
            }

            var away = assist.AwayContext;
            if (away == null)
            {
                LogError(action, "CTL02-5E", "入力補助の参照先コンテキストが指定されていません。[" + action.Modifier + "]");
                return ActionResult.Failed;
            }

            home.AddRelationAndRefresh(assist, world.Tick);

            // FlagA is inverted into the autoOp argument: FlagA false passes true, and FlagA true
            // passes false.
            var autoOp = !assRelation.FlagA;
            var succeeded = home.ApplyAssistRelation(assRelation, autoOp, world);
            if (succeeded)
            {
                home.Refresh();
                dataManager.WriteContextSync(home);
                LogSuccess(action, LocalizedMessage.CreateSystemMessage(21, "入力補助を実施しました。[{0}@{1}]", action.Modifier, home.Id));
            }
            else
            {
                LogWarning(action, LocalizedMessage.CreateWithCode("CTL02-6W", "「" + assist.AwayContext.DisplayName + "」で行が未選択のため、入力補助が実施されませんでした。[{0}@{1}]", action.Modifier, home.Id));
            }

            return ActionResult.Success;
        }

        /// <summary>
        /// Restriction handler with three branches. A relation whose home and away are the same
        /// context builds filters on that context alone. A sync-selection relation moves home's
        /// selection to the counterpart of away's selected row. Any other relation filters home by
        /// away's state. Every branch ends with home.Refresh and the empty-result check.
        /// </summary>
        [CtAction("コンテキスト連携", "Connect", "限定", UserAction.ActionTypes.CallSelection, UserAction.ModifierTypes.Relation, UserAction.ModifierSelections.CallSelection, Description = "限定の定義に従って、限定元コンテキストの状態に対応して限定先コンテキストの行をフィルタします。")]
        private ActionResult CallSelection(UserAction action, TaskWorld world)
        {
            var actionUnit = (RelationUserAction)action;
            var selection = actionUnit.Relation;
            if (selection == null)
            {
                LogError(action, "CTL03-1E", "指定された連携が見つかりません。[" + action.Modifier + "]");
                return ActionResult.Failed;
            }

            if (selection.RelationType != Context.Relation.RelationTypes.Selection)
            {
                LogError(action, "CTL03-2E", "限定ではない連携が指定されています。[" + action.Modifier + "]");
                return ActionResult.Failed;
            }

            var home = selection.HomeContext;
            if (home == null)
            {
                LogError(action, "CTL03-4E", "限定の対象が見つかりません。[" + action.Modifier + "]");
                return ActionResult.Failed;
            }

            var selRelation = selection as Context.SelectRelation;
            if (home == selection.AwayContext)
            {
                // 自限定
                home.BuildSelectFilters(selRelation, world);
            }
            else
            {
                // In the sync branch, away is rebuilt for this tick before its selected row is
                // read. If away has no selection, home's selection is cleared with Select(null)
                // and no panel refresh is queued.
                if (selRelation.IsSyncSelection)
                {
                    selection.AwayContext.RebuildEntityData(world.Tick);
                    ContextData awayRecord = world.GetSelectedRecord(selection.AwayContext);
                    ContextData r;
                    if (awayRecord != null)
                    {
                        // The key index is built with true before home is searched for the
                        // matching record. If no counterpart exists, r is null and home's
                        // selection is cleared.
                        var keyIndex = selection.BuildKeyIndex(true);
                        r = home.FindCounterpartRecord(awayRecord, selection, keyIndex, world);
                    }
                    else
                    {
                        r = null;
                    }
                    world.GetState(home).Select(r);
                    if (awayRecord != null)
                    {
                        QueuePanelRefresh(home);
                    }
                }
                else
                {
                    home.AddRelationAndRefresh(selection, world.Tick);
                    if (!home.ApplySelectRelation(selRelation, world))
                    {
                        LogWarning(action, LocalizedMessage.CreateWithCode("CTL03-5W", "「" + selection.AwayContext.DisplayName + "」で行が未選択のため、限定が実施されませんでした。[{0}@{1}]", action.Modifier, home.Id));
                    }
                }
            }

            home.Refresh();
            // An empty view is reported as a failure only when the relation is selectable. The
            // action returns Success in every case that reaches this point.
            if ((home.ViewRecordList.Count == 0) && (selection.IsSelectable)) {
                LogFailure(action, LocalizedMessage.CreateWithCode("CTL03-6F", "限定条件に該当する行がありません。[{0}@{1}]", action.Modifier, home.Id));
            } else {
                LogSuccess(action, LocalizedMessage.CreateSystemMessage(31, "限定を実施しました。[{0}@{1}]", action.Modifier, home.Id));
            }

            return ActionResult.Success;
        }

        /// <summary>
        /// Regenerates an extended context's rows from its combine relation, then refreshes the
        /// context and writes it back. A context that is not extended, or whose ExtendInfo has no
        /// relation, fails before anything changes.
        /// </summary>
        [CtAction("コンテキスト連携", "Combine", "組合展開", UserAction.ActionTypes.Combine, UserAction.ModifierTypes.Context, UserAction.ModifierSelections.Combine, Description = "指定した展開コンテキストの定義に従ってコンテキスト行の展開を実行します。展開されたデータは展開内容コンテキストに生成されます。")]
        private ActionResult Combine(UserAction action, TaskWorld world)
        {
            var actionUnit = (ContextUserAction)action;
            var context = actionUnit.TargetContext;

            if (context == null)
            {
                LogError(action, "CTL04-1E", "次のコンテキストが見つかりません。[" + action.Modifier + "]");
                return ActionResult.Failed;
            }

            if (!context.IsExtended || context.ExtendInfo.Relation == null)
            {
                LogError(action, "CTL04-2E", "指定されたコンテキストは、展開されたコンテキストでないか結合条件が指定されていません。[" + action.Modifier + "@" + context.Id + "]");
                return ActionResult.Failed;
            }
            context.RebuildExtendedRecords(world);
            context.Refresh();

            dataManager.WriteContextSync(context);

            return ActionResult.Success;
        }

        /// <summary>
        /// Moves the selection one step back in the visible order. If rows exist but none is
        /// selected, the first visible row is selected instead. At the first row, CTL06-3W is
        /// logged and Failed stops the command. An empty view only warns and returns Success.
        /// </summary>
        [CtAction("パネル", "SelectPrevious", "前の行", UserAction.ActionTypes.SelectPrevious, Description = "対象コンテキストで選択されている行から一つ前の行を選択状態にします。")]
        private ActionResult SelectPrevious(UserAction action, TaskWorld world)
        {
            var actionUnit = (ContextUserAction)action;
            var context = actionUnit.TargetContext;

            if (context == null)
            {
                LogError(action, "CTL06-1E", "次のコンテキストが見つかりません。[" + action.Modifier + "]");
                return ActionResult.Failed;
            }

            PrepareTargetRecords(action, context, world);

            List<ContextData> viewList = context.ViewRecordList;
            if (viewList.Count > 0)
            {
                var cs = world.GetState(context);
                ContextData current = cs.SelectedRecord;
                if (current == null)
                {
                    cs.Select(context.FirstViewRecord);
                }
                else
                {
                    // Treats ViewIndex as the position in viewList. For example, a selected row at
                    // index 3 moves to index 2, while index 0 gives -1 and fails the range check.
                    var currentIndex = current.ViewIndex - 1;
                    if (0 <= currentIndex && currentIndex < viewList.Count)
                    {
                        cs.Select(viewList[currentIndex]);
                    }
                    else
                    {
                        LogWarning(action, LocalizedMessage.CreateWithCode("CTL06-3W", "「{0}」コンテキストの選択行に前の行がありません。", context.Id));
                        return ActionResult.Failed;
                    }
                }

                LogSuccess(action, LocalizedMessage.CreateSystemMessage(61, "「{0}」コンテキストを前の行へ移動しました。", context.Id));
            }
            else
            {
                LogWarning(action, LocalizedMessage.CreateWithCode("CTL06-2W", "「{0}」コンテキストに行がありません。", context.Id));
            }

            return ActionResult.Success;
        }

        /// <summary>
        /// Mirror of SelectPrevious, one step forward. In a view of 5 rows the last row has
        /// ViewIndex 4; 4 + 1 = 5 fails the range check, so CTL07-3W is logged and the action
        /// returns Failed.
        /// </summary>
        [CtAction("パネル", "SelectNext", "次の行", UserAction.ActionTypes.SelectNext, Description = "対象コンテキストで選択されている行から一つ後の行を選択状態にします。")]
        private ActionResult SelectNext(UserAction action, TaskWorld world)
        {
            var actionUnit = (ContextUserAction)action;
            var context = actionUnit.TargetContext;

            if (context == null)
            {
                LogError(action, "CTL07-1E", "次のコンテキストが見つかりません。[" + action.Modifier + "]");
                return ActionResult.Failed;
            }

            PrepareTargetRecords(action, context, world);

            List<ContextData> viewList = context.ViewRecordList;
            if (viewList.Count > 0)
            {
                var cs = world.GetState(context);
                ContextData current = cs.SelectedRecord;
                if (current == null)
                {
                    cs.Select(context.FirstViewRecord);
                }
                else
                {
                    var currentIndex = current.ViewIndex + 1;
                    if (0 <= currentIndex && currentIndex < viewList.Count)
                    {
                        cs.Select(viewList[currentIndex]);
                    }
                    else
                    {
                        LogWarning(action, LocalizedMessage.CreateWithCode("CTL07-3W", "「{0}」コンテキストの選択行に次の行がありません。", context.Id));
                        return ActionResult.Failed;
                    }
                }

                LogSuccess(action, LocalizedMessage.CreateSystemMessage(71, "「{0}」コンテキストを次の行へ移動しました。", context.Id));
            }
            else
            {
                LogWarning(action, LocalizedMessage.CreateWithCode("CTL07-2W", "「{0}」コンテキストに行がありません。", context.Id));
            }

            return ActionResult.Success;
        }

        /// <summary>
        /// Visible commands rebuild the context's entity data for this run's tick, while invisible
        /// commands only recompute its target records. The choice depends on the command that owns
        /// the action, not on the context.
        /// </summary>
        private void PrepareTargetRecords(UserAction action, Context context, TaskWorld world)
        {
            if (action.Command.IsVisible)
            {
                context.RebuildEntityData(world.Tick);
            }
            else
            {
                context.SetTargetRecords();
            }
        }

        /// <summary>
        /// Selects the first row of the view, which is ordered after filters and sorting, and
        /// queues a panel refresh so the change appears on screen. An empty view logs a warning and
        /// returns Success.
        /// </summary>
        [CtAction("パネル", "SelectFirst", "先頭行", UserAction.ActionTypes.SelectFirst, Description = "対象コンテキストの先頭行を選択状態にします。並替え条件などが指定された場合には、並替え後の先頭行が選択されます。")]
        private ActionResult SelectFirst(UserAction action, TaskWorld world)
        {
            var actionUnit = (ContextUserAction)action;
            var context = actionUnit.TargetContext;

            if (context == null)
            {
                LogError(action, "CTL08-1E", "次のコンテキストが見つかりません。[" + action.Modifier + "]");
                return ActionResult.Failed;
            }

            PrepareTargetRecords(action, context, world);

            if (context.ViewRecordList.Count > 0)
            {
                world.GetState(context).Select(context.FirstViewRecord);
                QueuePanelRefresh(context);
                LogSuccess(action, LocalizedMessage.CreateSystemMessage(81, "先頭行へ移動しました。[{0}]", action.Modifier));
            }
            else
            {
                LogWarning(action, LocalizedMessage.CreateWithCode("CTL08-2W", "「{0}」コンテキストに行がありません。", action.Modifier));
            }

            return ActionResult.Success;
        }

        /// <summary>
        /// Same pattern as SelectFirst, using LastViewRecord. The success and warning messages name
        /// the context id instead of the modifier.
        /// </summary>
        [CtAction("パネル", "SelectLast", "最終行", UserAction.ActionTypes.SelectLast, Description = "対象コンテキストの最終行を選択状態にします。並替え条件などが指定された場合には、並替え後の最終行が選択されます。")]
        private ActionResult SelectLast(UserAction action, TaskWorld world)
        {
            var actionUnit = (ContextUserAction)action;
            var context = actionUnit.TargetContext;

            if (context == null)
            {
                LogError(action, "CTL09-1E", "次のコンテキストが見つかりません。[" + action.Modifier + "]");
                return ActionResult.Failed;
            }

            PrepareTargetRecords(action, context, world);

            if (context.ViewRecordList.Count > 0)
            {
                world.GetState(context).Select(context.LastViewRecord);
                QueuePanelRefresh(context);
                LogSuccess(action, LocalizedMessage.CreateSystemMessage(91, "「{0}」コンテキストを最終行へ移動しました。", context.Id));
            }
            else
            {
                LogWarning(action, LocalizedMessage.CreateWithCode("CTL09-2W", "「{0}」コンテキストに行がありません。", context.Id));
            }

            return ActionResult.Success;
        }

        /// <summary>
        /// Selects the row recorded as AddedRecord in this run's state for the context. The
        /// emptiness check uses DataList, the full row list, rather than the filtered view, so a
        /// context whose rows are all filtered out still proceeds.
        /// </summary>
        [CtAction("パネル", "SelectLastAdd", "追加行", UserAction.ActionTypes.SelectLastAdd, Description = "対象コンテキストで最後に追加された行を選択状態にします。")]
        private ActionResult SelectLastAdded(UserAction action, TaskWorld world)
        {
            var actionUnit = (ContextUserAction)action;
            var context = actionUnit.TargetContext;

            if (context == null)
            {
                LogError(action, "CTL10-1E", "次のコンテキストが見つかりません。[" + action.Modifier + "]");
                return ActionResult.Failed;
            }
            PrepareTargetRecords(action, context, world);

            if (context.DataList.Count > 0)
            {
                var cs = world.GetState(context);
                cs.Select(cs.AddedRecord);
                QueuePanelRefresh(context);
                LogSuccess(action, LocalizedMessage.CreateSystemMessage(101, "最終追加行へ移動しました。[{0}]", action.Modifier));
            }
            else
            {
                LogWarning(action, LocalizedMessage.CreateWithCode("CTL10-2W", "「{0}」コンテキストに行がありません。", context.Id));
            }

            return ActionResult.Success;
        }

        /// <summary>
        /// Clears the world's selection only when the view has rows. With an empty view, nothing is
        /// changed or logged and the action succeeds. No PrepareTargetRecords runs first, so the
        /// view is used as it stands.
        /// </summary>
        [CtAction("パネル", "NoSelect", "選択解除", UserAction.ActionTypes.UnSelect, Description = "対象コンテキストで行が選択されている場合に、その選択を解除します。")]
        private ActionResult UnSelect(UserAction action, TaskWorld world)
        {
            var actionUnit = (ContextUserAction)action;
            var context = actionUnit.TargetContext;
            if (context == null)
            {
                LogError(action, "CTL11-1E", "次のコンテキストが見つかりません。[" + action.Modifier + "]");
                return ActionResult.Failed;
            }

            if (context.ViewRecordList.Count > 0)
            {
                world.GetState(context).Select(null);
                LogSuccess(action, LocalizedMessage.CreateSystemMessage(111, "「{0}」で選択を解除しました。", action.Modifier));
            }

            return ActionResult.Success;
        }

        /// <summary>
        /// Scrolls the grid to the selected row on the UI thread. A missing table view or a missing
        /// cached panel is logged as an error, but the method returns Success, so the command
        /// carries on.
        /// </summary>
        [CtAction("パネル", "VisibleSelection", "選択行移動", UserAction.ActionTypes.VisibleSelection, OnUIThread = true, Description = "対象コンテキストで行が選択されている場所が画面に表示されるようにスクロールバーを移動します。")]
        private ActionResult ShowSelection(UserAction action, TaskWorld world)
        {
            var actionUnit = (ContextUserAction)action;
            var context = actionUnit.TargetContext;

            if (context == null)
            {
                LogError(action, "CTL12-1E", "次のコンテキストが見つかりません。[" + action.Modifier + "]");
                return ActionResult.Failed;
            }

            if (context.ViewRecordList.Count > 0)
            {
                var panel = context.GetCachedSource();
                if (panel != null)
                {
                    if (panel.TableView != null)
                    {
                        panel.TableView.ScrollToSelection();
                        LogSuccess(action, LocalizedMessage.CreateSystemMessage(121, "「{0}」で選択行へ移動しました。", action.Modifier));
                    }
                    else
                    {
                        LogError(action, "CTL12-2E", "表形式パネルが表示されている必要があります。[" + action.Modifier + "]");
                    }
                }
                else
                {
                    LogError(action, "CTL12-3E", "パネルコンテキストではありません。[" + action.Modifier + "]");
                }
            }

            return ActionResult.Success;
        }

        /// <summary>
        /// Requires a cached panel with a DesignerPanel. If TryOpenContext returns false, nothing is
        /// logged and the action succeeds.
        /// </summary>
        [CtAction("パネル", "SetFoucs", "フォーカス強制移動", UserAction.ActionTypes.SetFoucs, UserAction.ModifierTypes.ContextProperty, OnUIThread = true, Description = "指定した項目に対応する部品へ強制的に移動します。")]
        private ActionResult SetFocus(UserAction action, TaskWorld world)
        {
            // The context and the property both come from the action. A missing property is
            // reported with parameter 0, the property name as written in the action.
            var propertyAction = (ContextPropertyUserAction)action;
            var context = propertyAction.TargetContext;

            if (context == null)
            {
                LogError(action, "CTL13-1E", "次のコンテキストが見つかりません。[" + action.Modifier + "]");
                return ActionResult.Failed;
            }
            var property = propertyAction.TargetProperty;
            if (property == null)
            {
                LogError(action, "CTL13-2E", "次の項目が見つかりません。[" + action.GetParameterString(0) + "]");
                return ActionResult.Failed;
            }

            var panel = context.GetCachedSource();
            if (panel != null && panel.DesignerPanel != null)
            {
                if (mainFormService.TryOpenContext(context))
                {
                    panel.DesignerPanel.FocusProperty(property);
                    LogSuccess(action, LocalizedMessage.CreateSystemMessage(131, "[{0}]で選択項目へ移動しました。", action.Modifier));
                }
            }
            else
            {
                // A missing input form is logged as CTL13-3E, but the method still returns Success
                // like the other paths past the checks.
                LogError(action, "CTL13-3E", context.Id + "に入力フォームが表示されている必要があります。");
            }
            return ActionResult.Success;
        }

        /// <summary>
        /// Launches a program resolved against the project and can wait for it to exit. Parameter 0
        /// is the program path, parameter 1 the arguments, and parameter 2 the wait flag as text.
        /// bool.TryParse leaves wait false for empty or unrecognised text. The project must be
        /// saved so that AppFullPath is non-empty.
        /// </summary>
        [CtAction("コマンド", "Process", "外部実行", UserAction.ActionTypes.ExecuteProcess, UserAction.ModifierTypes.None, Description = "外部のプログラムを実行します。外部プログラムは絶対パスで指定します。")]
        private ActionResult ExecuteProcess(UserAction action, TaskWorld world)
        {
            Project project = action.Project;
            string appFullPath = project.AppFullPath;

            if (string.IsNullOrEmpty(appFullPath))
            {
                LogError(action, "CTL15-1E", "業務アプリを保存してください。");
                return ActionResult.Failed;
            }

            string processPath = action.GetParameterString(0);
            string arguments = action.GetParameterString(1);
            bool wait;
            bool.TryParse(action.GetParameterString(2), out wait);

            // The working directory is the project folder, so relative paths used by the launched
            // program resolve there. Empty argument text leaves Arguments unset.
            string fullPath = project.ResolveResourcePath(processPath, ContextLayout.ControlKind.None);
            var psi = new ProcessStartInfo(fullPath);
            psi.WorkingDirectory = project.GetProjectFolder();
            if (!string.IsNullOrEmpty(arguments))
            {
                psi.Arguments = arguments;
            }

            try
            {
                Process process = System.Diagnostics.Process.Start(psi);
                // With wait true, the thread running the command blocks until the process exits,
                // so the following actions see the program's results.
                if (wait)
                {
                    process.WaitForExit();
                }
            }
            catch (System.ComponentModel.Win32Exception ex)
            {
                // Win32Exception is the launch failure raised by Process.Start, for example for a
                // missing file. Its native error code is appended only when positive, followed by
                // the full path on a new line.
                string er = ex.NativeErrorCode > 0 ? " コード:" + ex.NativeErrorCode : "";
                LogFailure(action, LocalizedMessage.CreateWithCode("CTL15-3X", ex.Message + er + "\n" + fullPath));
                return ActionResult.Failed;
            }
            catch (Exception ex)
            {
                LogFailure(action, LocalizedMessage.CreateWithCode("CTL15-2X", "外部実行できませんでした。\n" + fullPath), ex);
                return ActionResult.Failed;
            }

            return ActionResult.Success;
        }

        /// <summary>
        /// Clears every row of the context's entity class and resets its numbering. The entity
        /// class is shared, so every context built on it loses its rows. The method does not
        /// refresh or log.
        /// </summary>
        [CtAction("コンテキスト", "Dispose", "全件削除", UserAction.ActionTypes.Dispose, Description = "対象コンテキストに対応するエンティティに読み込まれた行をすべて削除します。またカウンタを1に戻します。このアクションで同一のエンティティを持つすべてのコンテキストの行がすべて削除されます。")]
        private ActionResult DisposeEntity(UserAction action, TaskWorld world)
        {
            var actionUnit = (ContextUserAction)action;
            var context = actionUnit.TargetContext;

            if (context == null)
            {
                LogError(action, "CTL16-1E", "次のコンテキストが見つかりません。[" + action.Modifier + "]");
                return ActionResult.Failed;
            }

            context.EntityClass.ResetDataAndNumbering();
            return ActionResult.Success;
        }

        /// <summary>
        /// The title comes from parameter 0, so an empty parameter sets an empty title. The handler
        /// is marked OnUIThread, so RefreshTitles touches the panel on the UI thread.
        /// </summary>
        [CtAction("パネル", "SetTitle", "タイトル変更", UserAction.ActionTypes.SetTitle, Description = "対象コンテキストの表示タイトルを変更します。パネルコンテキストの場合にパネルタイトル部に指定した内容が表示されます。", OnUIThread = true)]
        private ActionResult SetTitle(UserAction action, TaskWorld world)
        {
            var actionUnit = (ContextUserAction)action;
            var context = actionUnit.TargetContext;

            if (context == null)
            {
                LogError(action, "CTL17-1E", "次のコンテキストが見つかりません。[" + action.Modifier + "]");
                return ActionResult.Failed;
            }
            context.Title = action.GetParameterString(0);
            var panel = context.GetCachedSource();
            if (panel != null)
            {
                panel.RefreshTitles();
            }
            return ActionResult.Success;
        }

        /// <summary>
        /// Parameter 0 names the property, parameter 1 is the comparison value as text, and
        /// parameter 2 is the operator text parsed by FilterCondition.ParseConditionOper. A parse
        /// or set failure is logged as CTL18-3X and fails the action. Touch and Refresh run only
        /// after a successful set.
        /// </summary>
        [CtAction("コンテキスト", "FilterOn", "フィルタ", UserAction.ActionTypes.ApplyFilter, UserAction.ModifierTypes.ContextProperty, Description = "対象コンテキストの指定した項目について、条件を満たす行だけに絞り込みます。")]
        private ActionResult ApplyFilter(UserAction action, TaskWorld world)
        {
            var propertyAction = (ContextPropertyUserAction)action;
            var context = propertyAction.TargetContext;

            if (context == null)
            {
                LogError(action, "CTL18-1E", "次のコンテキストが見つかりません。[" + action.Modifier + "]");
                return ActionResult.Failed;
            }

            var property = propertyAction.TargetProperty;
            if (property == null)
            {
                LogError(action, "CTL18-2E", "次の項目が見つかりません。[" + action.GetParameterString(0) + "]");
                return ActionResult.Failed;
            }

            try
            {
                var oper = FilterCondition.ParseConditionOper(action.GetParameterString(2));
                var value = action.GetParameterString(1);

                context.SetFilterCondition(property, value, oper);
                LogSuccess(action, LocalizedMessage.CreateSystemMessage(181, "{0}でフィルタを適用しました。", action.Modifier));
            }
            catch (Exception ex)
            {
                LogFailure(action, LocalizedMessage.CreateWithCode("CTL18-3X", "フィルタを適用できませんでした。"), ex);
                return ActionResult.Failed;
            }

            context.Touch();
            context.Refresh();

            return ActionResult.Success;
        }

        /// <summary>
        /// The sort direction is parsed from parameter 1 and stored as a property binding. This
        /// method has no try/catch, so an exception here reaches ExecuteActions and is logged as
        /// CTU-08X.
        /// </summary>
        [CtAction("コンテキスト", "ApplySort", "ソート", UserAction.ActionTypes.ApplySort, UserAction.ModifierTypes.ContextProperty, Description = "対象コンテキストに表示された行について、指定した項目で並べ替えます。")]
        private ActionResult ApplySort(UserAction action, TaskWorld world)
        {
            var propertyAction = (ContextPropertyUserAction)action;
            var context = propertyAction.TargetContext;

            if (context == null)
            {
                LogError(action, "CTL19-1E", "次のコンテキストが見つかりません。[" + action.Modifier + "]");
                return ActionResult.Failed;
            }

            var property = propertyAction.TargetProperty;
            if (property == null)
            {
                LogError(action, "CTL19-2E", "次の項目が見つかりません。[" + action.GetParameterString(0) + "]");
                return ActionResult.Failed;
            }

            var direction = ContextLayout.ParseSortOrder(action.GetParameterString(1));

            context.SetPropertyBinding(property, direction);
            LogSuccess(action, LocalizedMessage.CreateSystemMessage(191, "{0}でソートを適用しました。", action.Modifier));

            context.Touch();
            context.Refresh();

            return ActionResult.Success;
        }

        /// <summary>
        /// Without a property, every user filter is released and no Touch or Refresh follows. With
        /// a property, that property's filter and sort key are removed and the context is touched
        /// and refreshed.
        /// </summary>
        [CtAction("コンテキスト", "FilterOff", "フィルタ解除", UserAction.ActionTypes.FilterCancel, UserAction.ModifierTypes.ContextProperty, Description = "対象コンテキストに適用されているフィルタを解除します。項目を指定した場合にはその項目のみが解除されます。")]
        private ActionResult CancelFilter(UserAction action, TaskWorld world)
        {
            var propertyAction = (ContextPropertyUserAction)action;
            var context = propertyAction.TargetContext;

            if (context == null)
            {
                LogError(action, "CTL20-1E", "次のコンテキストが見つかりません。[" + action.Modifier + "]");
                return ActionResult.Failed;
            }
            var property = propertyAction.TargetProperty;

            if (property == null)
            {
                context.ReleaseUserFilters();
                LogSuccess(action, LocalizedMessage.CreateSystemMessage(201, "{0}ですべてのフィルタを解除しました。", action.Modifier));
            }
            else
            {
                context.ReleaseUserFilters(property);
                context.RemoveSortKey(property, false);
                context.Touch();
                context.Refresh();

                LogSuccess(action, LocalizedMessage.CreateSystemMessage(202, "フィルタを解除しました。[{0}]", action.Modifier));
            }

            return ActionResult.Success;
        }

        /// <summary>
        /// Adds a row only when FindUnselectedAway returns true. When it returns false, refHome
        /// names the context that the warning reports as having no selected row, and the action
        /// fails. An exception from AddRecord is logged as CTL21-3X and fails the action.
        /// </summary>
        [CtAction("コンテキスト行", "Add", "追加", UserAction.ActionTypes.Add, Description = "対象コンテキストに行を追加します。主キーには自動で値が入力され、それ以外の行の内容は既定値または未入力となります。")]
        private ActionResult AddRow(UserAction action, TaskWorld world)
        {
            var actionUnit = (ContextUserAction)action;
            var context = actionUnit.TargetContext;

            if (context == null)
            {
                LogError(action, "CTL21-1E", "次のコンテキストが見つかりません。[" + action.Modifier + "]");
                return ActionResult.Failed;
            }

            Context refHome;
            if (context.FindUnselectedAway(out refHome, world))
            {
                try
                {
                    var addedRecord = context.AddRecord();
                    ContextState currentState = world.GetState(context);
                    // Registers the new row in this run's state with true. DuplicateRow and
                    // StructureCopy register their rows with false.
                    world.AddRecord(addedRecord, true);
                    LogSuccess(action, LocalizedMessage.CreateSystemMessage(211, "「{0}」に行を追加しました。", context.Id));
                }
                catch (Exception ex)
                {
                    LogFailure(action, LocalizedMessage.CreateWithCode("CTL21-3X", "「{0}」に行を追加できませんでした。", context.Id), ex);
                    return ActionResult.Failed;
                }

                context.Refresh();
            }
            else
            {
                LogWarning(action, LocalizedMessage.CreateWithCode("CTL21-2W", "「{0}」で行が選択されていないため、「{1}」に追加できません。[{2}]", refHome.Id, context.Id, action.Modifier));
                return ActionResult.Failed;
            }

            return ActionResult.Success;
        }

        /// <summary>
        /// Copies the selected row through contextLogic and registers the copy in the world with
        /// false. Unlike AddRow, no Refresh follows, and the selection stays on the original row.
        /// </summary>
        [CtAction("コンテキスト行", "Duplicate", "複製", UserAction.ActionTypes.Duplicate, Description = "対象コンテキストにおいて現在選択されている行を複製した新しい行を挿入します。")]
        private ActionResult DuplicateRow(UserAction action, TaskWorld world)
        {
            var actionUnit = (ContextUserAction)action;
            var context = actionUnit.TargetContext;

            if (context == null)
            {
                LogError(action, "CTL22-1E", "次のコンテキストが見つかりません。[" + action.Modifier + "]");
                return ActionResult.Failed;
            }

            PrepareTargetRecords(action, context, world);

            var currentRecord = world.GetState(context).SelectedRecord;

            if (currentRecord == null)
            {
                LogWarning(action, LocalizedMessage.CreateWithCode("CTL22-2W", "「{0}」で行が選択されていません。", action.Modifier));
                return ActionResult.Failed;
            }

            var newRecord = contextLogic.DuplicateRecord(currentRecord);

            world.AddRecord(newRecord, false);
            LogSuccess(action, LocalizedMessage.CreateSystemMessage(221, "「{0}」で行を複製しました。", action.Modifier));

            return ActionResult.Success;
        }

        /// <summary>
        /// Sets one property on the selected row from parameter 1. Empty text becomes DBNull.Value;
        /// any other text is converted by Model.CastObject for the property's type. Entity data is
        /// rebuilt first, so the selection refers to current rows.
        /// </summary>
        [CtAction("コンテキスト行", "Update", "修正", UserAction.ActionTypes.Update, UserAction.ModifierTypes.ContextProperty, Description = "対象コンテキストで選択された一行について、指定した項目名の値を修正値に変更します。")]
        private ActionResult UpdateRow(UserAction action, TaskWorld world)
        {
            var propertyAction = (ContextPropertyUserAction)action;
            var context = propertyAction.TargetContext;

            if (context == null)
            {
                LogError(action, "CTL23-1E", "次のコンテキストが見つかりません。「" + action.Modifier + "」");
                return ActionResult.Failed;
            }

            var property = propertyAction.TargetProperty;
            if (property == null)
            {
                LogError(action, "CTL23-2E", "次の項目が見つかりません。[" + action.GetParameterString(0) + "]");
                return ActionResult.Failed;
            }

            context.RebuildEntityData(world.Tick);
            var record = world.GetSelectedRecord(context);
            if (record == null)
            {
                LogWarning(action, LocalizedMessage.CreateWithCode("CTL23-3W", "「{0}」で対象の行が選択されていません。", action.Modifier));
                return ActionResult.Failed;
            }

            try
            {
                var newValueText = action.GetParameterString(1);
                object newValue;
                if (Model.IsNullOrEmpty(newValueText))
                {
                    newValue = DBNull.Value;
                }
                else
                {
                    newValue = Model.CastObject(property, newValueText);
                }

                // Propagation to related records runs before the new value is assigned, not after.
                record.PropagateToRelatedRecords(property);

                // The property-state refresh, ApplyChanges and SetTargetRecords run only when the
                // assignment reports Assigned. Any other result still logs success and returns
                // Success.
                var succeeded = record.SetPropertyValueSafe(property, newValue, false);
                if (succeeded == AssignResult.Assigned)
                {
                    record.RefreshPropertyState(property);
                    record.ApplyChanges();
                    context.SetTargetRecords();
                }

                LogSuccess(action, LocalizedMessage.CreateSystemMessage(231, "「{0}」で値を修正しました。", action.Modifier));
            }
            catch (Exception ex)
            {
                LogFailure(action, LocalizedMessage.CreateWithCode("CTL23-4X", "修正に失敗しました。"), ex);
                return ActionResult.Failed;
            }

            return ActionResult.Success;
        }

        /// <summary>
        /// After a rebuild, deletes the selected row through contextLogic, then clears the world's
        /// selection so later actions do not find the removed row selected, and refreshes the
        /// context.
        /// </summary>
        [CtAction("コンテキスト行", "Delete", "削除", UserAction.ActionTypes.Delete, Description = "対象コンテキストにおいて現在選択されている一行を削除します。")]
        private ActionResult DeleteRow(UserAction action, TaskWorld world)
        {
            var actionUnit = (ContextUserAction)action;
            var context = actionUnit.TargetContext;

            if (context == null)
            {
                LogError(action, "CTL24-1E", "次のコンテキストが見つかりません。[" + action.Modifier + "]");
                return ActionResult.Failed;
            }

            context.RebuildEntityData(world.Tick);
            var cs = world.GetState(context);
            var current = cs.SelectedRecord;

            if (current == null)
            {
                LogWarning(action, LocalizedMessage.CreateWithCode("CTL24-2W", "「{0}」で対象の行が選択されていません。", action.Modifier));
                return ActionResult.Failed;
            }

            contextLogic.DeleteRecord(current);
            cs.SelectedRecord = null;
            context.Refresh();
            LogSuccess(action, LocalizedMessage.CreateSystemMessage(241, "「{0}」で行を削除しました。", action.Modifier));

            return ActionResult.Success;
        }

        /// <summary>
        /// Reads the selection without a rebuild first. It copies the row together with its child
        /// rows, and because child contexts change too, it queues a refresh of the whole current
        /// sheet instead of one panel.
        /// </summary>
        [CtAction("コンテキスト行", "StructureCopy", "親子複製", UserAction.ActionTypes.StructureCopy, Description = "指定した親コンテキストで選択している一行を複製し、その行で限定された子コンテキストのすべての行も複製します。")]
        private ActionResult StructureCopy(UserAction action, TaskWorld world)
        {
            var actionUnit = (ContextUserAction)action;
            var context = actionUnit.TargetContext;

            if (context == null)
            {
                LogError(action, "CTL25-1E", "次のコンテキストが見つかりません。[" + action.Modifier + "]");
                return ActionResult.Failed;
            }

            var currentRecord = world.GetState(context).SelectedRecord;

            if (currentRecord == null)
            {
                LogWarning(action, LocalizedMessage.CreateWithCode("CTL25-2W", "「{0}」で行が選択されていません。", action.Modifier));
                return ActionResult.Failed;
            }

            var newRecord = contextLogic.InsertCopyOfRecord(currentRecord);

            world.AddRecord(newRecord, false);

            QueueFrameRefresh();

            LogSuccess(action, LocalizedMessage.CreateSystemMessage(251, "親コンテキストで選択された行と、その子コンテキストの行を複製しました。[{0}]", action.Modifier));
            return ActionResult.Success;
        }

        /// <summary>
        /// Deletes the selected parent row together with its linked child rows, clears the world's
        /// selection, and queues a refresh of the whole current sheet.
        /// </summary>
        [CtAction("コンテキスト行", "StructureDelete", "親子削除", UserAction.ActionTypes.StructureDelete, Description = "指定した親コンテキストで選択している一行を削除し、その行で限定されていた子コンテキストのすべての行も削除します。")]
        private ActionResult StructureDelete(UserAction action, TaskWorld world)
        {
            var actionUnit = (ContextUserAction)action;
            var context = actionUnit.TargetContext;

            if (context == null)
            {
                LogError(action, "CTL26-1E", "次のコンテキストが見つかりません。[" + action.Modifier + "]");
                return ActionResult.Failed;
            }

            // The removal and the selection reset are grouped into one undo step.
            var profile = dataManager.GetService<UndoService>();
            // BeginGroup and EndGroup must stay paired. Anything added between them becomes part
            // of the same undo step.
            profile.BeginGroup();

            ContextState cs = world.GetState(context);
            contextLogic.RemoveLinkedRecords(cs.SelectedRecord);
            cs.SelectedRecord = null;

            profile.EndGroup();

            QueueFrameRefresh();
            LogSuccess(action, LocalizedMessage.CreateSystemMessage(261, "親コンテキストで選択された行と、その子コンテキストの行を削除しました。[{0}]", action.Modifier));
            return ActionResult.Success;
        }

        /// <summary>
        /// Writes one value to the property through UpdateFieldValue after a rebuild. The logged
        /// count is the visible row count after the rebuild; for example, 12 rows in view log 12.
        /// With zero rows, nothing is written but success is still logged.
        /// </summary>
        [CtAction("コンテキスト行", "UpdateAll", "一括修正", UserAction.ActionTypes.UpdateAll, UserAction.ModifierTypes.ContextProperty, Description = "対象コンテキストで、すべての行の指定した項目について、値を修正値に変更します。このアクションは、コンテキストが修正不可に設定されている場合でも修正されます。")]
        private ActionResult UpdateAll(UserAction action, TaskWorld world)
        {
            var propertyAction = (ContextPropertyUserAction)action;
            var context = propertyAction.TargetContext;

            if (context == null)
            {
                LogError(action, "CTL27-1E", "次のコンテキストが見つかりません。[" + action.Modifier + "]");
                return ActionResult.Failed;
            }

            var property = propertyAction.TargetProperty;
            if (property == null)
            {
                LogError(action, "CTL27-2E", "次の項目が見つかりません。[" + action.GetParameterString(0) + "]");
                return ActionResult.Failed;
            }


            try
            {
                context.RebuildEntityData(world.Tick);

                int recordCount = context.ViewRecordList.Count;
                if (recordCount > 0)
                {
                    var newValueText = action.GetParameterString(1);
                    object newValue;
                    if (Model.IsNullOrEmpty(newValueText))
                    {
                        newValue = DBNull.Value;
                    }
                    else
                    {
                        newValue = Model.CastObject(property, newValueText);
                    }

                    context.UpdateFieldValue(property, newValue);
                }

                LogSuccess(action, LocalizedMessage.CreateSystemMessage(271, "一括修正しました。{0} {1}件[{2}]", property.Location, recordCount, action.Modifier));
            }
            catch (Exception ex)
            {
                LogFailure(action, LocalizedMessage.CreateWithCode("CTL27-3X", "一括修正に失敗しました。"), ex);
                return ActionResult.Failed;
            }

            return ActionResult.Success;
        }

        /// <summary>
        /// After a rebuild and DeleteRecords, clears both the context's own selection and the
        /// world's selected record before refreshing, so no later action finds a deleted row
        /// selected.
        /// </summary>
        [CtAction("コンテキスト行", "DeleteAll", "一括削除", UserAction.ActionTypes.DeleteAll, Description = "対象コンテキストに表示されている(フィルタ限定後の)すべての行を削除します。確認メッセージは表示されません。")]
        private ActionResult DeleteAll(UserAction action, TaskWorld world)
        {
            var actionUnit = (ContextUserAction)action;
            var context = actionUnit.TargetContext;

            if (context == null)
            {
                LogError(action, "CTL28-1E", "次のコンテキストが見つかりません。[" + action.Modifier + "]");
                return ActionResult.Failed;
            }

            context.RebuildEntityData(world.Tick);
            contextLogic.DeleteRecords(context);
            context.ClearSelection();

            world.GetState(context).SelectedRecord = null;
            context.Refresh();
            LogSuccess(action, LocalizedMessage.CreateSystemMessage(281, "「{0}」で一括削除しました。", action.Modifier));
            return ActionResult.Success;
        }

        /// <summary>
        /// Sets the property to null on each visible row through the indexer, then calls
        /// UpdateFieldValue with null. No rebuild runs first, so the current view decides which
        /// rows are cleared.
        /// </summary>
        [CtAction("コンテキスト行", "ClearData", "一括項目クリア", UserAction.ActionTypes.ClearValues, UserAction.ModifierTypes.ContextProperty, Description = "対象コンテキストのすべての行に対して、指定した項目に未入力(null)を入力します。")]
        private ActionResult ClearValues(UserAction action, TaskWorld world)
        {
            var propertyAction = (ContextPropertyUserAction)action;
            var context = propertyAction.TargetContext;

            if (context == null)
            {
                LogError(action, "CTL29-1E", "次のコンテキストが見つかりません。[" + action.Modifier + "]");
                return ActionResult.Failed;
            }

            var property = propertyAction.TargetProperty;
            if (property == null)
            {
                LogError(action, "CTL29-2E", "次の項目が見つかりません。[" + action.GetParameterString(0) + "]");
                return ActionResult.Failed;
            }

            foreach (ContextData record in context.ViewRecordList)
            {
                record[property] = null;
            }
            context.UpdateFieldValue(property, null);
            LogSuccess(action, LocalizedMessage.CreateSystemMessage(291, "「{0}」で項目の値を一括クリアしました。", action.Modifier));
            return ActionResult.Success;
        }

        /// <summary>
        /// An empty modifier or "(戻る)" goes back in sheet history, and "(初期シート)" calls ShowHomeFrame. These
        /// literals must match exactly; any other text is passed to ShowFrameByTitle as a sheet title.
        /// </summary>
        [CtAction("画面", "ChangeSheet", "シート切替", UserAction.ActionTypes.SwitchSheet, UserAction.ModifierTypes.Sheet, UserAction.ModifierSelections.ChangeSheet, OnUIThread = true, Description = "表示画面を移動先シートに切り替えます。")]
        private ActionResult SwitchSheet(UserAction action, TaskWorld world)
        {
            string mod = action.Modifier;
            if (string.IsNullOrEmpty(mod) || mod == "(戻る)")
            {
                // Goes back through SheetHistoryService. Both special cases log message 581 with
                // their literal as the argument; named sheets log message 582.
                mainForm.GetService<SheetHistoryService>().GoBack();
                LogSuccess(action, LocalizedMessage.CreateSystemMessage(581, "シートを切り替えました。", "(戻る)"));
            }
            else if (mod == "(初期シート)")
            {
                mainForm.ShowHomeFrame();
                LogSuccess(action, LocalizedMessage.CreateSystemMessage(581, "シートを切り替えました。", "(初期シート)"));
            }
            else
            {
                mainForm.ShowFrameByTitle(action.Modifier, false);
                LogSuccess(action, LocalizedMessage.CreateSystemMessage(582, "シートを切り替えました。[{0}]", action.Modifier));
            }

            return ActionResult.Success;
        }

        /// <summary>
        /// A null target context is ignored without a log entry, and the result of TryOpenContext
        /// is not checked, so every path returns Success.
        /// </summary>
        [CtAction("画面", "SwitchPanel", "パネル切替", UserAction.ActionTypes.SwitchPanel, UserAction.ModifierTypes.Context, UserAction.ModifierSelections.Context, OnUIThread = true, Description = "指定したパネルに切り替えます。")]
        private ActionResult SwitchPanel(UserAction action, TaskWorld world)
        {
            var panelAction = (ContextUserAction)action;
            var context = panelAction.TargetContext;

            if (context != null)
            {
                mainFormService.TryOpenContext(context);

                LogSuccess(action, LocalizedMessage.CreateSystemMessage(582, "選択パネルを切り替えました。[{0}]", action.Modifier));
            }

            return ActionResult.Success;
        }

        /// <summary>
        /// When the navigation is missing, the sheet history goes back one step before the error is
        /// logged and the action fails.
        /// </summary>
        [CtAction("画面", "ShowNavigation", "ナビゲーション表示", UserAction.ActionTypes.ShowNavigation, UserAction.ModifierTypes.Navigation, UserAction.ModifierSelections.Navigation, OnUIThread = true, Description = "指定したナビゲーションをボタン付近に表示します。")]
        private ActionResult ShowNavigation(UserAction action, TaskWorld world)
        {
            var navigation = ((NavigationUserAction)action).Navigation;

            if (navigation != null)
            {
                mainForm.CallNavigation(navigation);

                LogSuccess(action, LocalizedMessage.CreateSystemMessage(301, "ナビゲーションを表示しました。[{0}]", action.Modifier));
                return ActionResult.Success;
            }
            else
            {
                mainForm.GetService<SheetHistoryService>().GoBack();
                LogError(action, "CTL30-1E", "ナビゲーションが見つかりません。[" + action.Modifier + "]");
                return ActionResult.Failed;
            }           
        }

        /// <summary>
        /// Accepts only assist relations. The home context's cached panel toggles its assist
        /// editor. The codes CTL57-1E and CTL57-2E are also used by ShowPanelDialog for different
        /// conditions.
        /// </summary>
        [CtAction("画面", "ToggleRelationPopup", "連携画面切替", UserAction.ActionTypes.ToggleRelationPopup, UserAction.ModifierTypes.Relation, UserAction.ModifierSelections.CallAssist, OnUIThread = true, Description = "指定した連携の画面を表示もしくは非表示にします。")]
        private ActionResult ToggleRelationPopup(UserAction action, TaskWorld world)
        {
            var actionUnit = (RelationUserAction)action;
            var relation = actionUnit.Relation;

            if (relation == null)
            {
                LogError(action, "CTL57-1E", "連携が見つかりません。[" + action.Modifier + "]");
                return ActionResult.Failed;
            }

            var assist = relation as Context.AssistRelation;
            if (assist == null)
            {
                LogError(action, "CTL57-3E", "入力補助を指定してください。[" + action.Modifier + "]");
                return ActionResult.Failed;
            }                

            var home = relation.HomeContext;
            var panel = home.GetCachedSource();
            if (panel != null)
            {
                panel.EditAssistRelation(assist);

                LogSuccess(action, LocalizedMessage.CreateSystemMessage(571, "連携の画面を切り替えました。"));
            }
            else
            {
                LogError(action, "CTL57-2E", home.Id + "は、パネルコンテキストである必要があります。");
                return ActionResult.Failed;
            }

            return ActionResult.Success;
        }

        /// <summary>
        /// Shows another sheet's panel as a modal dialog; a panel that belongs to the selected
        /// sheet is rejected. The action returns Cancel only when the dialog was not confirmed and
        /// the context also has no selected row. A dismissed dialog that leaves a selection
        /// continues as Success.
        /// </summary>
        [CtAction("画面", "ShowPanelDialog", "パネルダイアログ", UserAction.ActionTypes.ShowPanelDialog, UserAction.ModifierTypes.Context, UserAction.ModifierSelections.Context, OnUIThread = true, Description = "指定したパネルをダイアログ画面として表示します。画面は[確定]もしくは[取消]ボタンで閉じられます。")]
        private ActionResult ShowPanelDialog(UserAction action, TaskWorld world)
        {
            var actionUnit = (ContextUserAction)action;
            var panelCnt = actionUnit.TargetContext;

            if (panelCnt == null)
            {
                LogError(action, "CTL57-2E", action.Modifier + "は、パネルコンテキストである必要があります。");
                return ActionResult.Failed;
            }

            if (panelCnt.Frame == currentProject.SelectedFrame)
            {
                LogError(action, "CTL57-1E", "開いているシート(" + currentProject.SelectedFrame.Id + ")のパネルは、ダイアログ表示できません。");
                return ActionResult.Failed; 
            }

            var slider = mainForm.GetSheetEntry(panelCnt.Frame);
            var form = new PanelDialogForm(mainForm, panelCnt, slider);

            DialogResult ok = form.ShowDialog(mainForm);
            if (ok != DialogResult.OK && panelCnt.SelectedRecord == null )
            {
                return ActionResult.Cancel;
            }

            return ActionResult.Success;
        }

        /// <summary>
        /// Reads an input/output context's rows from its data source after checking the context
        /// type, the license for the input type, and read permission. When ReadData returns false,
        /// the log adds a reason from IsSynced or IsWritingBusy, checked in that order. Success
        /// resets the layout.
        /// </summary>
        [CtAction("入出力", "ReadFile", "データ読込", UserAction.ActionTypes.ReadConnection, UserAction.ModifierTypes.Context, UserAction.ModifierSelections.ReadConnection, Description = "外部データベースにある行を指定した入出力用コンテキストへ読み込みます。")]
        private ActionResult ReadConnection(UserAction action, TaskWorld world)
        {
            var actionUnit = (ContextUserAction)action;
            var context = actionUnit.TargetContext;

            if (context == null)
            {
                LogError(action, "CTL31-1E", "次のコンテキストが見つかりません。[" + action.Modifier + "]");
                return ActionResult.Failed;
            }

            if (context.ContextType != Context.UseType.Connect)
            {
                LogError(action, "CTL31-2E", "次のコンテキストは、入出力用コンテキストではありません。[" + action.Modifier + "]");
                return ActionResult.Failed;
            }

            var connection = context.Connection;

            if (!MainForm.SupportsInputType(connection.PersistenceInputType))
            {
                LogFailure(action, LocalizedMessage.CreateWithCode("CTL31-3F", "データソース「{0}」を利用するためのライセンスがありません。", connection.Persistence.DisplayName));
                return ActionResult.Failed;
            }

            if (!(connection.IsReadPermitted()))
            {
                LogError(action, "CTL31-4E", "入出力コンテキスト「" + action.Modifier + "」に読込許可がありません。");
                return ActionResult.Failed;
            }

            // isNonUIThread holds !InvokeRequired, which is true on the thread that owns the form.
            // The waiting state is toggled only in that case.
            bool isNonUIThread = !mainForm.InvokeRequired;
            try
            {
                if (isNonUIThread)
                {
                    mainFormService.SetWaiting(true);
                }
                if (!(dataManager.ReadData(connection)))
                {
                    string reason;
                    if (connection.IsSynced)
                    {
                        reason = connection.Name + "は、読込み中です。";
                    }
                    else if (connection.IsWritingBusy)
                    {
                        reason = connection.Name + "は、書出し中です。";
                    }
                    else
                    {
                        reason = "";
                    }
                    LogFailure(action, LocalizedMessage.CreateWithCode("CTL31-5F", "{0}からのデータ読み込みに失敗しました。{2}[{1}]", connection.Persistence.DisplayName, action.Modifier, reason));
                    return ActionResult.Failed;
                }
            }
            catch (Exception ex)
            {
                LogFailure(action, LocalizedMessage.CreateWithCode("CTL31-6X", "{0}からのデータ読み込みに失敗しました。[{1}]", connection.Persistence.DisplayName, action.Modifier), ex);
                return ActionResult.Failed;
            }
            finally
            {
                if (isNonUIThread)
                {
                    mainFormService.SetWaiting(false);
                }
            }

            LogSuccess(action, LocalizedMessage.CreateSystemMessage(311, "{0}からデータを読み込みました。[{1}]", connection.Persistence.DisplayName, action.Modifier));
            mainFormService.ResetLayout();

            // In design mode, writes a hint when data sync already covers this connection and the
            // context has no conditions. The hint does not change the result.
            if (mainFormService.IsDesignable)
            {
                if (connection.IsDataSync && context.ConditionList.Count == 0)
                {
                    log.Write("データ同期が有効な入出力コンテキストではデータ読込みが自動的に実行されるため、アクションは必要ありません。このアクションがないと意図した動作とならない場合は、前後のアクションの不具合である可能性があります。", connection.Context);
                }
            }

            return ActionResult.Success;
        }

        /// <summary>
        /// Same checks as ReadConnection, but write permission comes before the license check.
        /// SetWaiting is toggled on every call here, with the finally block restoring it, and the
        /// progress message is attached to the connection's context.
        /// </summary>
        [CtAction("入出力", "WriteFile", "データ書出", UserAction.ActionTypes.WriteConnection, UserAction.ModifierTypes.Context, UserAction.ModifierSelections.WriteConnection, Description = "指定した入出力用コンテキストにある行を外部データベースへ書き出します。")]
        private ActionResult WriteConnection(UserAction action, TaskWorld world)
        {
            var actionUnit = (ContextUserAction)action;
            var context = actionUnit.TargetContext;

            if (context == null)
            {
                LogError(action, "CTL32-1E", "次のコンテキストが見つかりません。[" + action.Modifier + "]");
                return ActionResult.Failed;
            }

            if (context.ContextType != Context.UseType.Connect)
            {
                LogError(action, "CTL32-2E", "次のコンテキストは、入出力用コンテキストではありません。[" + action.Modifier + "]");
                return ActionResult.Failed;
            }

            var connection = context.Connection;
            if (!(connection.IsWritePermitted()))
            {
                LogError(action, "CTL32-3E", "この入出力コンテキストに書込許可がありません。[" + action.Modifier + "]");
                return ActionResult.Failed;
            }

            var connectionPersitence = connection.Persistence;
            if (!MainForm.SupportsInputType(connection.PersistenceInputType))
            {
                LogFailure(action, LocalizedMessage.CreateWithCode("CTL32-4E", "ご使用中のライセンスでは、{0}をデータソースとして利用できません。", connectionPersitence.DisplayName));
                return ActionResult.Failed;
            }

            ReportProgress(LocalizedMessage.CreateSystemMessage(322, "{place}のデータを{0}に書き出しています...({1})", connectionPersitence.DisplayName, action.Modifier), connection.Context);
            mainFormService.SetWaiting(true);

            try
            {
                if (!(dataManager.WriteData(context)))
                {
                    LogFailure(action, LocalizedMessage.CreateWithCode("CTL32-5F", "「{0}」のデータ書出しに失敗しました。", action.Modifier));
                    return ActionResult.Failed;
                }
            }
            catch (Exception ex)
            {
                LogFailure(action, LocalizedMessage.CreateWithCode("CTL32-6X", "「{0}」のデータ書出し中にエラーが発生しました。", action.Modifier), ex);
                return ActionResult.Failed;
            }
            finally
            {
                mainFormService.SetWaiting(false);
            }

            LogSuccess(action, LocalizedMessage.CreateSystemMessage(321, "データを{0}に出力しました。({1})", connectionPersitence.DisplayName, action.Modifier));
            mainFormService.ResetLayout();

            if (mainFormService.IsDesignable)
            {
                if (connection.IsDataSync)
                {
                    log.Write("データ同期が有効な入出力コンテキストではデータ書出しが自動的に実行されるため、アクションは必要ありません。このアクションがないと意図した動作とならない場合は、前後のアクションの不具合である可能性があります。");
                }
            }

            return ActionResult.Success;
        }

        /// <summary>
        /// Forces a read or sync of a connection. If this run's tick is older than the connection's
        /// last read tick, the method returns Success without doing anything. For example, tick 40
        /// against ReadTick 41 skips, while 41 against 41 proceeds.
        /// </summary>
        [CtAction("入出力", "UpdateFile", "データ同期", UserAction.ActionTypes.UpdateConnection, UserAction.ModifierTypes.Context, UserAction.ModifierSelections.ReadConnection, Description = "データ同期が有効な入出力コンテキストで、強制的にデータ同期して外部のデータソースで追加,変更された行を反映し、または削除された行を削除します。")]
        private ActionResult UpdateConnection(UserAction action, TaskWorld world)
        {
            var actionUnit = (ContextUserAction)action;
            var context = actionUnit.TargetContext;

            if (context == null)
            {
                LogError(action, "CTL33-1E", "次のコンテキストが見つかりません。[" + action.Modifier + "]");
                return ActionResult.Failed;
            }

            if (context.ContextType != Context.UseType.Connect)
            {
                LogError(action, "CTL33-2E", "次のコンテキストは、入出力用コンテキストではありません。[" + action.Modifier + "]");
                return ActionResult.Failed;
            }

            var connection = context.Connection;

            if (!(connection.IsReadPermitted()))
            {
                LogError(action, "CTL33-3E", "この入出力コンテキストに読込許可がありません。[" + action.Modifier + "]");
                return ActionResult.Failed;
            }

            var connectionPersitence = connection.Persistence;

            if (!MainForm.SupportsInputType(connection.PersistenceInputType))
            {
                LogFailure(action, LocalizedMessage.CreateWithCode("CTL33-4E", "ご使用中のライセンスでは、{0}をデータソースとして利用できません。", connectionPersitence.DisplayName));
                return ActionResult.Failed;
            }

            if (world.Tick < connection.ReadTick)
            {
                return ActionResult.Success;
            }

            // 初回時はread動作を行う
            try
            {
                // Toolbar group B is shown for the read and hidden in the finally block, whichever
                // path is taken.
                mainForm.SetToolbarGroupBVisible(true);
                // A first read (the connection is not filled yet) or a connection without data
                // sync does a full ReadData; otherwise ReadRefresh syncs. A false from either call
                // only omits the success log and does not fail the action.
                if (!(connection.IsFilled) || !(connection.IsDataSync))
                {
                    ReportProgress(LocalizedMessage.CreateSystemMessage(332, "{0}を読み込んでいます...[{1}]", connectionPersitence.DisplayName, action.Modifier), connection.Context);
                    if ((dataManager.ReadData(connection)))
                    {
                        LogSuccess(action, LocalizedMessage.CreateSystemMessage(311, "{0}からデータを読み込みました。[{1}]", connection.Persistence.DisplayName, action.Modifier));
                    }
                }
                else
                {
                    ReportProgress(LocalizedMessage.CreateSystemMessage(333, "{0}を同期しています...[{1}]", connectionPersitence.DisplayName, action.Modifier), connection.Context);
                    if ((dataManager.ReadRefresh(connection)))
                    {
                        LogSuccess(action, LocalizedMessage.CreateSystemMessage(331, "{0}を同期しました。[{1}]", connectionPersitence.DisplayName, action.Modifier));
                    }
                }
            }
            catch (Exception ex)
            {
                LogFailure(action, LocalizedMessage.CreateWithCode("CTL33-5X", "データ同期に失敗しました。[{0}]", action.Modifier), ex);
                return ActionResult.Failed;
            }
            finally
            {
                mainForm.SetToolbarGroupBVisible(false);
            }

            mainFormService.ResetLayout();

            return ActionResult.Success;
        }

        /// <summary>
        /// Parameter 0 is an array of output path and optional template path. Parameter 1 names a
        /// parent context for batch printing, and parameter 2 lists the print sources. With no
        /// target frame, CurrentSession2.Frame is used. Cancelling the file dialog returns Failed,
        /// while answering No to the batch question returns Cancel.
        /// </summary>
        [CtAction("Excel", "PrintSheet", "Excel出力", UserAction.ActionTypes.ExcelPrintSheet, UserAction.ModifierTypes.Sheet, UserAction.ModifierSelections.Sheet, OnUIThread = true, Description = "対象シートの内容をExcelに転送します。対象シートにあるそれぞれのパネルがExcelのワークシートとして出力されます。\r\nファイル名を省略するとシート名がExcelのブック名となります。「*」と指定すると担当者が任意選択できます。\r\n親コンテキストを指定すると連続印刷します。\r\nExcel処理方法を指定すると、Excelを開いた後の処理方法を指定できます")]
        private ActionResult ExcelPrintSheet(UserAction action, TaskWorld world)
        {
            var actionUnit = (FrameAction)action;
            var frame = actionUnit.TargetFrame;

            if (frame == null)
            {
                frame = mainForm.CurrentSession2.Frame;
            }
            if (frame == null) // 実行SHEETがNULLになる可能性が有るため
            {
                LogError(action, LocalizedMessage.CreateMessage("CTL34-1E", new object[] { "次のシートが見つかりません。[{0}]", action.Modifier }));
                return ActionResult.Failed;
            }

            string[] param = action.GetParameterArray(0);
            // With a one-element array the template path stays null, and the export runs without a
            // template.
            string outputPath = param[0];
            string templatePath = param.Length > 1 ? param[1] : null;

            string connectionParam = action.GetParameterString(1);
            string[] printSource = action.GetParameterArray(2);
            
            // A trailing * asks the user for a file. A path ending in \* starts the dialog in that
            // folder; for example, C:\Out\* opens in C:\Out. A bare * starts in the project's
            // export folder.
            if (outputPath.EndsWith("*"))
            {
                string folder;
                if (outputPath.EndsWith(@"\*"))
                {
                    folder = System.IO.Path.GetDirectoryName(outputPath);
                }
                else
                {
                    folder = currentProject.GetExcelFolder();
                }

                var saveFileDialog = new SaveFileDialog();
                saveFileDialog.Title = "エクスポート先のExcelブックの選択";
                saveFileDialog.Filter = "Excelブック|*.xlsx;*.xls;*.xlsm|すべてのファイル|*.*";
                saveFileDialog.RestoreDirectory = true;
                saveFileDialog.InitialDirectory = folder;

                if (saveFileDialog.ShowDialog() == DialogResult.Cancel)
                {
                    return ActionResult.Failed;
                }

                outputPath = saveFileDialog.FileName;
            }


            // シート中のコンテキストでデータ未読込ならば読み込む
            var panel = mainFormService.GetSheetFor(frame);
            // BuildPanels runs only when PanelsBuilt is false, but ReadFrameContexts runs in every case.
            if (!(panel.PanelsBuilt))
            {
                panel.BuildPanels();
            }
            dataManager.ReadFrameContexts(frame);

            bool ok = false;
            // One service instance is used by whichever path follows. With a parent context, each
            // visible parent row is printed; otherwise the whole frame is exported once.
            var conv = new ExcelBookService(currentProject);
            if (!string.IsNullOrEmpty(connectionParam))
            {
                var connectionContext = ResolveContext(action.GetParameter(1));
                if (connectionContext == null)
                {
                    LogError(action, "CTL34-3E", "親コンテキストが見つかりません。[" + connectionParam + "]");
                    return ActionResult.Failed;
                }
                connectionContext.Touch();
                connectionContext.Refresh();

                // The parent's visible rows are copied into an array after Touch and Refresh. The
                // count in the confirmation text is the number of rows handed to the export.
                var records = connectionContext.ViewRecordList.ToArray();
                if (records.Length > 0)
                {
                    // Taskbar progress is suspended around the yes/no prompt and restored before
                    // the answer is acted on.
                    mainForm.SuspendTaskbarProgressState();
                    var batchText = records.Length > 1 ? "一括で" : "";
                    bool confirmed = Startup.AskYesNo((LocalizedMessage)("「" + connectionContext.DisplayName + "」の" + records.Length.ToString() + "件分を" + batchText + "印刷します。\nよろしいですか?"), null, action.Command.DisplayText, true, "印刷");
                    mainForm.UpdateTaskbarProgressState();
                    if (confirmed == false)
                    {
                        return ActionResult.Cancel;
                    }

                    // 選択行が印刷中に変更されるのを防止
                    SetContextBusy(connectionContext, false);
                    var connectionState = world.GetState(connectionContext);
                    // The parent's selected row is saved before printing and selected again after
                    // the try block, whether the export succeeded or failed.
                    var currentRecord = connectionState.SelectedRecord;

                    try
                    {
                        var printedRow = conv.ExportContexts(frame, outputPath, templatePath, world, connectionState, records, printSource);

                        // A return of -1 from ExportContexts leaves ok false and the action fails.
                        // Any other value is logged as the printed row count.
                        if (printedRow != -1)
                        {
                            ok = true;
                            LogSuccess(action, LocalizedMessage.CreateSystemMessage(342, "「{0}」の行をExcelに{1}件出力しました。", connectionContext.DisplayName, printedRow));
                        }
                    }
                    catch (System.Runtime.InteropServices.COMException ex) {
                        // COM errors go through LogAlert with a separate source label, and other
                        // exceptions are logged as failures. In both cases ok stays false and the
                        // action returns Failed.
                        LogAlert(action, LocalizedMessage.CreateWithCode("CTL34-7X", "Excel出力に失敗しました。"), "Excel", ex);
                    }
                    catch (Exception ex)
                    {
                        LogFailure(action, LocalizedMessage.CreateWithCode("CTL34-4X", "Excel出力に失敗しました。\nExcelを完全に終了するかPCを再起動して下さい。"), ex);
                    }
                    finally
                    {
                        // Pairs with the SetContextBusy(connectionContext, false) call before the
                        // try, and runs even when the export throws.
                        SetContextBusy(connectionContext, true);
                    }
                    connectionState.Select(currentRecord);
                }
                else
                {
                    LogWarning(action, LocalizedMessage.CreateWithCode("CTL34-5W", "「{0}」コンテキストに行がありません。", connectionContext.Id));
                }
            }
            else
            {
                try
                {
                    if (conv.ExportFrame(frame, outputPath, templatePath, world, printSource))
                    {
                        ok = true;
                        LogSuccess(action, LocalizedMessage.CreateSystemMessage(341, "Excelに行を出力しました。[{0}]", action.Modifier));
                    }

                }
                catch (System.Runtime.InteropServices.COMException ex) {
                    LogAlert(action, LocalizedMessage.CreateWithCode("CTL34-6X", "Excel出力に失敗しました。"), "Excel", ex);
                }
                catch (Exception ex)
                {
                    LogFailure(action, LocalizedMessage.CreateWithCode("CTL34-2X", "Excel出力に失敗しました。\nExcelを終了するかPCを再起動して下さい。\nもしくはExcelを再インストールしてください。"), ex);
                }
            }

            if (ok == true)
            {
                return ActionResult.Success;
            }
            else
            {
                return ActionResult.Failed;
            }
        }

        [CtAction("Excel", "ExcelInport", "Excel入力", UserAction.ActionTypes.ExcelImport, UserAction.ModifierTypes.Sheet, UserAction.ModifierSelections.Sheet, OnUIThread = true, Description = "Excelから対象シートに行を入力します。対象シートに含まれるコンテキストへExcel上のワークシートの内容が入力されます。*でユーザ任意選択。")]
        private ActionResult ExcelImport(UserAction action, TaskWorld world)
        {
            var actionUnit = (FrameAction)action;
            var frame = actionUnit.TargetFrame;
            // The parameter is trimmed first, so "*" followed by spaces still opens the dialog.
            // The folder rule is the same as for the export.
            var connectionParam = action.GetParameterString(0).Trim();

            if (connectionParam.EndsWith("*"))
            {
                string folderPath;
                if (connectionParam.EndsWith(@"\*"))
                {
                    folderPath = System.IO.Path.GetDirectoryName(connectionParam);
                }
                else
                {
                    folderPath = currentProject.GetExcelFolder();
                }

                var openFileDialog = new OpenFileDialog();
                openFileDialog.Title = "インポートするExcelブックの選択";
                openFileDialog.Filter = "Excelブック|*.xlsx;*.xls;*.xlsm|すべてのファイル|*.*";
                openFileDialog.RestoreDirectory = true;
                openFileDialog.InitialDirectory = folderPath;

                if (openFileDialog.ShowDialog() == DialogResult.Cancel)
                {
                    return ActionResult.Failed;
                }

                connectionParam = openFileDialog.FileName;
            }

            // The file dialog runs before the frame is resolved. If no frame is found here or in
            // the current session, ok stays false and the action fails without a log entry.
            if (frame == null)
            {
                frame = mainForm.CurrentSession2.Frame;
            }
            var ok = false;
            if (frame != null)
            {
                try
                {
                    var conv = new ExcelBookService(currentProject);
                    ok = conv.ImportSheetsIntoFrame(frame, currentProject, connectionParam);
                }
                catch (Exception ex)
                {
                    LogFailure(action, LocalizedMessage.CreateWithCode("CTL47-1X", "Excelインポートに失敗しました。"), ex);
                    ok = false;
                }
            }
            else
            {
                ok = false;
            }

            if (ok)
            {
                LogSuccess(action, LocalizedMessage.CreateSystemMessage(471, "Excelからデータを入力しました。[{0}]", action.Modifier));
                return ActionResult.Success;
            }
            else
            {
                return ActionResult.Failed;
            }
        }

        /// <summary>
        /// Runs another command's actions within the current run, sharing this TaskWorld, so
        /// selections made by the called command remain visible to the caller afterwards. Only a
        /// command that names itself is rejected.
        /// </summary>
        [CtAction("コマンド", "Command", "コマンド実行", UserAction.ActionTypes.Command, UserAction.ModifierTypes.Command, UserAction.ModifierSelections.Command, Description = "既に定義された他のコマンドを実行します。ただし、このアクションを含むコマンドは、ここで指定することはできません。")]
        private ActionResult CallCommand(UserAction action, TaskWorld world)
        {
            var commandAction = (CommandAction)action;
            var command = commandAction.TargetCommand;

            if (command == null)
            {
                LogError(action, "CTL35-1E", "コマンド(" + action.Modifier + ")が見つかりません。");
                return ActionResult.Failed;
            }
            if (action.Command == command)
            {
                LogError(action, "CTL35-2E", "実行しているコマンド自身をコマンド実行できません。");
                return ActionResult.Failed;
            }

            var trigger = command.Trigger;
            // trigger != 0 tests for the enum's zero value. In design mode, a called command whose
            // trigger is neither Button nor Test only produces a warning, and the command still
            // runs.
            if (trigger != 0 && trigger != UserCommand.TriggerType.Button && trigger != UserCommand.TriggerType.Test && mainFormService.IsDesignable)
            {
                log.Warn((LocalizedMessage)"実行するタイミングが設定されているコマンドは、今後「コマンド実行」できなくなります。タイミングを「なし」または「ボタン」に修正してください。", action.Command);
            }

            ReportProgress(LocalizedMessage.CreateSystemMessage(352, "コマンド実行でコマンド[{0}]を実行しています...", command.Id), action.Command);

            // 再帰構造を使用するためtry~finallyは入れていない
            ActionResult result = ExecuteActions(command, world, true);

            // A Cancel from the called command is returned unchanged and logged as success here. A
            // declined Confirm inside the called command therefore also ends the caller's list.
            if (result == ActionResult.Failed)
            {
                LogError(action, "CTL35-3E", "外部コマンド[" + command.Id + "]が中断しました。");
            }
            else
            {
                LogSuccess(action, LocalizedMessage.CreateSystemMessage(351, "コマンド[{0}]を実行しました。", command.Id));
            }

            return result;
        }

        /// <summary>
        /// Runs a command once per row of a context. Parameter 1 picks the mode. Empty or "all"
        /// walks a snapshot of the visible rows. "first" and "last" keep taking the current head or
        /// tail row until the view is empty. Any other text runs nothing and returns Success.
        /// </summary>
        [CtAction("コマンド", "Loop", "反復実行", UserAction.ActionTypes.Loop, UserAction.ModifierTypes.Command, UserAction.ModifierSelections.Command, Description = "コンテキストの行を順番に選択して、それぞれに対して指定したコマンドを実行します。方向が「常に先頭」または「常に末尾」の場合、コンテキストの行が0件になるまで実行されます。")]
        private ActionResult LoopCommand(UserAction action, TaskWorld world)
        {
            var commandAction = (CommandAction)action;
            var command = commandAction.TargetCommand;

            var targetContext = ResolveContext(action.GetParameter(0));
            if (targetContext == null)
            {
                LogError(action, "CTL37-1E", "次のコンテキストが見つかりません。[" + action.GetParameterString(0) + "]");
                return ActionResult.Failed;
            }

            if (action.Command == command)
            {
                LogError(action, "CTL37-2E", "実行しているコマンド自身を反復実行できません。");
                return ActionResult.Failed;
            }

            string loopDir = action.GetParameterString(1);
            PrepareTargetRecords(action, targetContext, world);

            // Snapshot of the view. In "all" mode, rows deleted or filtered out by the command are
            // still visited, because the array does not change.
            ContextData[] records = targetContext.ViewRecordList.ToArray();
            if (records.Length == 0)
            {
                LogSuccess(action, LocalizedMessage.CreateSystemMessage(371, "反復実行[{0}]で0件処理しました。", command.Id));
                return ActionResult.Success;
            }

            SetContextBusy(targetContext, false);

            ActionResult result = ActionResult.Success;
            ContextState cs = world.GetState(targetContext);
            {
                // The selection from before the loop is restored after it ends, including after
                // failures caught below.
                var currentRecord = cs.SelectedRecord;
                try
                {
                    if (string.IsNullOrEmpty(loopDir) || loopDir == "all")
                    {
                        foreach (ContextData record in records)
                        {
                            cs.Select(record);
                            // In "all" mode, target records are recomputed after each selection.
                            // The "first" and "last" modes skip this step.
                            targetContext.SetTargetRecords();
                            // Passes showProgress false, so iterations neither toggle the toolbar
                            // nor queue a refresh. Only the outer command does that once.
                            result = ExecuteActions(command, world, false);

                            if (result != ActionResult.Success)
                                break;
                        }
                    }
                    else if (loopDir == "first")
                    {
                        var view = targetContext.ViewRecordList;
                        ContextData lastRecord = null;
                        // Ends when the view is empty. If the same row is still at the head after
                        // a run, the loop stops with CTL37-3E instead of repeating forever. For
                        // example, a command that removes the head row takes 3 visible rows
                        // through 2 and 1 to 0.
                        while (view.Count > 0)
                        {
                            if (view[0] == lastRecord)
                            {
                                LogFailure(action, LocalizedMessage.CreateWithCode("CTL37-3E", "行が消し込まれないため中断しました。先頭行を削除するかフィルタされるように修正してください。"));
                                result = ActionResult.Failed;
                                break;
                            }

                            lastRecord = view[0];
                            cs.Select(lastRecord);

                            result = ExecuteActions(command, world, false);
                            if (result != ActionResult.Success)
                                break;
                        }                
                    }
                    else if (loopDir == "last")
                    {
                        var view = targetContext.ViewRecordList;
                        ContextData lastRecord = null;
                        while (view.Count > 0)
                        {
                            if (view[view.Count - 1] == lastRecord)
                            {
                                LogFailure(action, LocalizedMessage.CreateWithCode("CTL37-4E", "行が消し込まれないため中断しました。最終行を削除するかフィルタされるように修正してください。"));
                                result = ActionResult.Failed;
                                break;
                            }

                            lastRecord = view[view.Count - 1];
                            cs.Select(lastRecord);

                            result = ExecuteActions(command, world, false);
                            if (result != ActionResult.Success)
                                break;
                        }
                    }
                    // Cancel from an iteration ends the loop without an error and is logged as
                    // success below.
                    if (result == ActionResult.Failed)
                    {
                        LogError(action, "CTL37-6E", "反復実行でコマンド[" + command.Id + "]が中断しました。");
                    }
                }
                catch (Exception ex)
                {
                    LogFailure(action, LocalizedMessage.CreateWithCode("CTL37-5X", "反復実行に失敗しました。"), ex);
                    result = ActionResult.Failed;
                }
                SetContextBusy(targetContext, true);
                cs.Select(currentRecord);
            }
            if (result == ActionResult.Success || result == ActionResult.Cancel)
            {
                LogSuccess(action, LocalizedMessage.CreateSystemMessage(372, "反復実行を実行しました。"));
            }
            return result;
        }

        /// <summary>
        /// Evaluates the Boolean expression in parameter 0 in the scope of the selection of the
        /// command's effective context, falling back to the project's selected context. An
        /// evaluation error fails the action. A false result skips the command and returns Success.
        /// </summary>
        [CtAction("コマンド", "CallIf", "条件実行", UserAction.ActionTypes.CallIf, UserAction.ModifierTypes.Command, UserAction.ModifierSelections.Command, Description = "条件式が真(True)の場合に、指定したコマンドを実行します。")]
        private ActionResult CallIf(UserAction action, TaskWorld world)
        {
            var commandAction = ((CommandAction)action);
            var command = commandAction.TargetCommand;

            // 注意: 実行対象コマンド未指定時には、呼出し元コマンドが返却される
            if (action.Command == command)
            {
                LogError(action, "CTL38-1E", "実行しているコマンド自身を条件実行できません。");
                return ActionResult.Failed;
            }
            if (command == null)
            {
                LogError(action, "CTL38-4E", "実行するコマンド自身を指定してください。");
                return ActionResult.Failed;
            }


            // With neither an effective nor a selected context, the action fails with CTL38-5E
            // before any expression is built.
            var context = action.Command.GetEffectiveContext();
            if (context ==null)
            {
                context = currentProject.SelectedContext;
            }
            
            if (context == null)
            {
                LogError(action, "CTL38-5E", "コンテキストが選択されていません。");
                return ActionResult.Failed;
            }

            // The same evaluation scope is used both to build the expression and to evaluate it.
            var evaluator = world.GetSelection(context);
            ExpressionSet expr = BuildExpression(action.GetParameter(0), Model.DataTypes.Boolean, evaluator);
            CellValue value = evaluator.Evaluate(expr);


            // CellValue.ToBoolean here tells whether evaluation succeeded, not the expression's
            // value. The value itself is read with Model.CastBoolean.
            if (CellValue.ToBoolean(value))
            {
                if (Model.CastBoolean(value.Value))
                {
                    ReportProgress(LocalizedMessage.CreateSystemMessage(382, "条件実行でコマンド[{0}]を実行しています...", action.Command.Id), command);

                    ActionResult result = ExecuteActions(command, world, true);

                    if (result == ActionResult.Failed)
                    {
                        LogError(action, "CTL38-3E", "コマンド[" + command.Id + "]が失敗しました。");
                    }
                    else
                    {
                        LogSuccess(action, LocalizedMessage.CreateSystemMessage(381, "コマンド[{0}]を実行しました。", command.Id));
                    }

                    return result;
                }

                return ActionResult.Success;
            }
            else
            {
                LogError(action, "CTL38-2E", "条件式の評価に失敗しました。\n" + value.ErrorMessage);
                return ActionResult.Failed;
            }
        }

        /// <summary>
        /// Appends one value, converted by Model.CastString, to the list-typed property of the
        /// selected row. Parameter 1 must be non-empty. The value is added at the end, so an
        /// existing equal value is kept and the list gains a duplicate.
        /// </summary>
        [CtAction("リスト値", "AddList", "リスト値追加", UserAction.ActionTypes.AddList, UserAction.ModifierTypes.ContextProperty, Description = "選択された行の指定した項目にあるリスト値に、指定した値を加えます。")]
        private ActionResult AddListValue(UserAction action, TaskWorld world)
        {
            var propertyAction = (ContextPropertyUserAction)action;
            var context = propertyAction.TargetContext;

            if (context == null)
            {
                LogError(action, "CTL44-1E", "次のコンテキストが見つかりません。「" + action.Modifier + "」");
                return ActionResult.Failed;
            }

            var property = propertyAction.TargetProperty;
            if (property == null)
            {
                LogError(action, "CTL44-2E", "次の項目が見つかりません。[" + action.GetParameterString(0) + "]");
                return ActionResult.Failed;
            }

            if (property.DataType != Model.DataTypes.List)
            {
                LogError(action, "CTL44-5E", "リスト型の項目ではありません。[" + property.Id + "]");
                return ActionResult.Failed;
            }

            context.RebuildEntityData(world.Tick);
            var rec = world.GetSelectedRecord(context);
            if (rec == null)
            {
                LogWarning(action, LocalizedMessage.CreateWithCode("CTL44-3W", "「{0}」で対象の行が選択されていません。", action.Modifier));
                return ActionResult.Failed;
            }
            var valueText = action.GetParameterString(1);
            if (Model.IsNullOrEmpty(valueText))
            {
                LogError(action, "CTL44-4E", "追加する値を指定してください。[" + action.Modifier + "]");
                return ActionResult.Failed;
            }
            List<object> list;
            Model.TryCastEnumeratedList(property, rec[property], out list);
            list.Add(Model.CastString(valueText));

            rec.SetPropertyValueSafe(property, list);
            rec.RefreshPropertyState(property);

            // The value is assigned, its property state refreshed and the changes applied, the
            // same order UpdateRow uses.
            rec.ApplyChanges();

            LogSuccess(action, LocalizedMessage.CreateSystemMessage(441, "リスト値追加しました。[{0}]", action.Modifier));
            return ActionResult.Success;
        }

        /// <summary>
        /// Removes only the first element that compares equal (Model.Compare == 0). For example,
        /// removing b from [a, b, c, b] gives [a, c, b]. When nothing matches, the row is left
        /// untouched and success is still logged.
        /// </summary>
        [CtAction("リスト値", "RemoveList", "リスト値削除", UserAction.ActionTypes.RemoveList, UserAction.ModifierTypes.ContextProperty, Description = "選択された行の指定した項目にあるリスト値から、指定した値を1つ消します。")]
        private ActionResult RemoveListValue(UserAction action, TaskWorld world)
        {
            var propertyAction = (ContextPropertyUserAction)action;
            var context = propertyAction.TargetContext;

            if (context == null)
            {
                LogError(action, "CTL45-1E", "次のコンテキストが見つかりません。「" + action.Modifier + "」");
                return ActionResult.Failed;
            }

            var property = propertyAction.TargetProperty;
            if (property == null)
            {
                LogError(action, "CTL45-2E", "次の項目が見つかりません。[" + action.GetParameterString(0) + "]");
                return ActionResult.Failed;
            }

            if (property.DataType != Model.DataTypes.List)
            {
                LogError(action, "CTL45-5E", "リスト型の項目ではありません。[" + property.Id + "]");
                return ActionResult.Failed;
            }

            context.RebuildEntityData(world.Tick);
            var rec = world.GetSelectedRecord(context);
            if (rec == null)
            {
                LogWarning(action, LocalizedMessage.CreateWithCode("CTL45-3W", "「{0}」で対象の行が選択されていません。", action.Modifier));
                return ActionResult.Failed;
            }
            var valueText = action.GetParameterString(1);
            if (Model.IsNullOrEmpty(valueText))
            {
                LogError(action, "CTL45-4E", "削除する値を指定してください。[" + action.Modifier + "]");
                return ActionResult.Failed;
            }
            List<object> list;
            Model.TryCastEnumeratedList(property, rec[property], out list);
            if (!Model.IsNull(list))
            {
                // Built with the original capacity; one element fewer is needed when a match is
                // found.
                var rebuilt = new List<object>(list.Count);

                bool removed = false;
                foreach (object i in list)
                {
                    if (!removed && Model.Compare(valueText, i) == 0)
                    {
                        removed = true;
                    }
                    else
                    {
                        rebuilt.Add(i);
                    }
                }

                if (removed)
                {
                    rec.SetPropertyValueSafe(property, rebuilt);
                    rec.RefreshPropertyState(property);
                    rec.ApplyChanges();
                }
            }

            LogSuccess(action, LocalizedMessage.CreateSystemMessage(451, "リスト値削除しました。[{0}]", action.Modifier));
            return ActionResult.Success;
        }

        /// <summary>
        /// Adds one row to the target context named by parameter 1 for each element of the selected
        /// row's list; for example, [x, y] adds two rows. If parameter 2 names a property there,
        /// each element is stored in it; an unknown name only skips the assignment.
        /// </summary>
        [CtAction("リスト値", "AddValues", "リスト値一括追加", UserAction.ActionTypes.AddValues, UserAction.ModifierTypes.ContextProperty, Description = "対象コンテキストの選択された行の指定した項目にあるリスト値について、値の数だけ追加先コンテキストに行を追加します。追加先項目名を指定すると、値がその項目に入力されます")]
        private ActionResult AddValues(UserAction action, TaskWorld world)
        {
            var propertyAction = (ContextPropertyUserAction)action;
            var context = propertyAction.TargetContext;

            if (context == null)
            {
                LogError(action, "CTL46-1E", "リストがあるコンテキストが見つかりません。「" + action.Modifier + "」");
                return ActionResult.Failed;
            }

            var property = propertyAction.TargetProperty;
            if (property == null)
            {
                LogError(action, "CTL46-2E", "リスト値がある項目が見つかりません。[" + action.GetParameterString(0) + "]");
                return ActionResult.Failed;
            }

            if (property.DataType != Model.DataTypes.List)
            {
                LogError(action, "CTL46-5E", "リスト型の項目ではありません。[" + property.Id + "]");
                return ActionResult.Failed;
            }

            var targetContext = ResolveContext(action.GetParameter(1));
            if (targetContext == null)
            {
                LogError(action, "CTL46-3E", "追加先のコンテキストが見つかりません。[" + action.GetParameterString(1) + "]");
                return ActionResult.Failed;
            }
            var targetProperty = targetContext.GetProperty(action.GetParameterString(2));

            context.RebuildEntityData(world.Tick);
            var rec = world.GetSelectedRecord(context);
            if (rec == null)
            {
                LogWarning(action, LocalizedMessage.CreateWithCode("CTL46-4W", "リストがある「{0}」コンテキストで対象の行が選択されていません。", action.Modifier));
                return ActionResult.Failed;
            }
            List<object> list;
            Model.TryCastEnumeratedList(property, rec[property], out list);
            if (!Model.IsNull(list))
            {
                foreach (var value in list)
                {
                    // The added rows are not registered in the world, and neither context is
                    // refreshed here.
                    var target = targetContext.AddRecord();
                    if (targetProperty != null)
                    {
                        target.SetPropertyValueSafe(targetProperty, value);
                    }
                }
            }

            LogSuccess(action, LocalizedMessage.CreateSystemMessage(461, "リスト値一括追加しました。[{0}]", action.Modifier));
            return ActionResult.Success;
        }

        /// <summary>
        /// Parses the interval with TimeSpan.TryParse, so 00:05:00 means five minutes. The timer
        /// first fires after one interval and then repeats at that interval, passing the command as
        /// state to OnTimerElapsed.
        /// </summary>
        [CtAction("コマンド", "TimerStart", "タイマー開始", UserAction.ActionTypes.TimerStart, UserAction.ModifierTypes.Command, UserAction.ModifierSelections.Command, Description = "指定したコマンドを指定した間隔で実行します。間隔は、秒または分で指定できます。")]
        private ActionResult StartTimer(UserAction action, TaskWorld world)
        {
            var commandAction = (CommandAction)action;
            var command = commandAction.TargetCommand;

            TimeSpan timeSpan;
            if (!TimeSpan.TryParse(action.GetParameterString(0), out timeSpan))
            {
                LogError(action, "CTL39-1E", "間隔の指定が正しくありません。");
                return ActionResult.Failed;
            }
            if (command == null)
            {
                LogError(action, "CTL39-3E", "外部コマンド(" + action.Modifier + ")が見つかりません。");
                return ActionResult.Failed;
            }
            if (action.Command == command)
            {
                LogError(action, "CTL39-2E", "実行しているコマンド自身にタイマーを設定できません。");
                return ActionResult.Failed;
            }

            UserCommand.TimerInfo info;
            if (!timers.TryGetValue(action, out info))
            {
                // A new timer is created only the first time this action runs. Later runs go to
                // the branch below and re-arm the existing timer with the new interval.
                var timer = new System.Threading.Timer(OnTimerElapsed, command, timeSpan, timeSpan);
                info = new UserCommand.TimerInfo(command, timer);
                timers.Add(action, info);
            }
            else
            {
                info.Timer.Change(timeSpan, timeSpan);
            }

            LogSuccess(action, LocalizedMessage.CreateSystemMessage(391, "外部コマンド[{0}]のタイマーが開始されました。", command.Id));
            return ActionResult.Success;
        }

        [CtAction("コマンド", "TimerEnd", "タイマー終了", UserAction.ActionTypes.TimerEnd, UserAction.ModifierTypes.Command, UserAction.ModifierSelections.Command, Description = "指定したコマンドで開始されているタイマーをすべて停止します。")]
        private ActionResult EndTimer(UserAction action, TaskWorld world)
        {
            var commandAction = (CommandAction)action;
            var command = commandAction.TargetCommand;

            if (command == null)
            {
                LogError(action, "CTL40-1E", "外部コマンド(" + action.Modifier + ")が見つかりません。");
                return ActionResult.Failed;
            }

            bool stopped = false;
            // Minus one millisecond is System.Threading.Timer's value for "never", so passing it
            // as due time and period disables each matching timer.
            TimeSpan timeSpan = TimeSpan.FromMilliseconds(-1);
            // Matches on the command, so timers started by different actions for the same command
            // all stop. They stay in the dictionary, and a later StartTimer from the same action
            // re-arms its own timer.
            foreach (var entry in timers)
            {
                if (entry.Value.Command == command)
                {
                    entry.Value.Timer.Change(timeSpan, timeSpan);
                    stopped = true;
                }
            }

            if (stopped)
            {
                LogSuccess(action, LocalizedMessage.CreateSystemMessage(401, "外部コマンド[{0}]のタイマーが停止しました。", command.Id));
            }

            return ActionResult.Success;
        }

        /// <summary>
        /// With parameter 0 empty, the add-in's Run is called. Otherwise Invoke is called with that
        /// name and with parameters 1 and 2 as arguments. The return value is mapped: an
        /// ActionResult is used as is, true becomes Success, false becomes Cancel, and anything
        /// else, including null, becomes Success.
        /// </summary>
        [CtAction("コマンド", "AddIn", "アドイン実行", UserAction.ActionTypes.AddIn, UserAction.ModifierTypes.None, UserAction.ModifierSelections.AddIn, Description = "指定したアドイン上のアクションを実行します。必要な場合はアドインアクションのパラメータを指定します。")]
        private ActionResult RunAddIn(UserAction action, TaskWorld world)
        {
            string addinName = action.Modifier;
            IContexerAddin addin = mainForm.GetService<AddinManagerSerivce>().GetAddin(addinName);

            if (addin == null)
            {
                LogFailure(action, LocalizedMessage.CreateWithCode("CTL41-1F", "アドイン「{0}」が見つかりません。アドインをインストールしてください。", addinName));
                // The install prompt appears after the failure is logged and before the action
                // returns Failed.
                AddinManagerForm.PromptInstall(addinName, mainForm);
                return ActionResult.Failed;
            }

            string addinAction = action.GetParameterString(0);
            object ret = null;
            try
            {
                if (!string.IsNullOrEmpty(addinAction))
                {
                    object[] args = new object[] { action.GetParameterString(1), action.GetParameterString(2) };
                    ret = addin.Invoke(addinAction, args);
                }
                else
                {
                    addin.Run();
                }
            }
            catch (Exception ex)
            {
                LogFailure(action, LocalizedMessage.CreateWithCode("CTL41-2X", "アドインアクションの実行に失敗しました。"), ex);
                return ActionResult.Failed;
            }

            ActionResult result = ActionResult.Success;

            // A Cancel result from the add-in stops the rest of the command quietly and is logged
            // with the success level.
            if (ret is ActionResult)
            {
                result = (ActionResult)ret;
            }
            else if (ret is bool)
            {
                result = (bool)ret ? ActionResult.Success : ActionResult.Cancel;
            }

            if (result == ActionResult.Cancel)
            {
                LogSuccess(action, LocalizedMessage.CreateSystemMessage(412, "アドインアクション「{0}」が中止されました。", action.Modifier));
            }
            else if (result == ActionResult.Failed)
            {
                LogFailure(action, LocalizedMessage.CreateWithCode("CTL41-3X", "アドインアクション「{0}」が失敗しました。", action.Modifier));
            }
            else
            {
                LogSuccess(action, LocalizedMessage.CreateSystemMessage(411, "アドインアクション「{0}」を実行しました。", action.Modifier));
            }

            return result;
        }

        /// <summary>
        /// The message box is titled with the command's display text. Taskbar progress is suspended
        /// while the modal box is open.
        /// </summary>
        [CtAction("ユーザ操作", "Message", "メッセージ", UserAction.ActionTypes.Message, UserAction.ModifierTypes.None, OnUIThread = true, Description = "指定したメッセージをダイアログメッセージとしてユーザに表示します。")]
        private ActionResult ShowMessage(UserAction action, TaskWorld world)
        {
            var title = action.Command.DisplayText;

            mainForm.SuspendTaskbarProgressState();
            MessageBox.Show(action.GetParameterString(0), title);
            mainForm.UpdateTaskbarProgressState();

            return ActionResult.Success;
        }

        /// <summary>
        /// Any answer other than Yes, including closing the box, returns Cancel, which stops the
        /// remaining actions and makes RunCommand report false. An empty parameter 1 falls back to
        /// the command's display text as the title.
        /// </summary>
        [CtAction("ユーザ操作", "Confirm", "確認", UserAction.ActionTypes.Confirm, UserAction.ModifierTypes.None, OnUIThread = true, Description = "指定したメッセージとタイトルで確認メッセージを表示します。[いいえ]が選択された場合は、コマンドを中断します。")]
        private ActionResult Confirm(UserAction action, TaskWorld world)
        {
            string title = action.GetParameterString(1);
            if (string.IsNullOrEmpty(title))
            {
                title = action.Command.DisplayText;
            }

            mainForm.SuspendTaskbarProgressState();
            bool exit = MessageBox.Show(action.GetParameterString(0), title, MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes;
            mainForm.UpdateTaskbarProgressState();

            if (exit)
            {
                return ActionResult.Cancel;
            }

            return ActionResult.Success;
        }

        /// <summary>
        /// The context comes from the referenced property. When no input form is shown, an error is
        /// logged but the method returns Success.
        /// </summary>
        [CtAction("ユーザ操作", "BalloonTips", "吹き出し説明", UserAction.ActionTypes.BalloonTips, UserAction.ModifierTypes.Property, OnUIThread = true, Description = "指定した項目に対応する部品に吹き出しの説明を表示します。")]
        private ActionResult ShowBalloonTip(UserAction action, TaskWorld world)
        {
            var propertyAction = (PropertyAction)action;
            var property = propertyAction.ReferencedProperty;
            if (property == null)
            {
                LogError(action, "CTL48-1E", "次の項目が見つかりません。[" + propertyAction.PropertyId + "]");
                return ActionResult.Failed;
            }

            var context = property.Context;
            var panel = context.GetCachedSource();
            if (panel != null && panel.DesignerPanel != null)
            {
                panel.DesignerPanel.ShowBalloon(property, action.GetParameterString(0));
            }
            else
            {
                LogError(action, "CTL48-2E", context.Id + "に入力フォームが表示されている必要があります。");
            }

            return ActionResult.Success;
        }

        /// <summary>
        /// Writes parameter 0 as a plain log entry, with no code and no declaration attached.
        /// </summary>
        [CtAction("その他", "Logging", "ログ出力", UserAction.ActionTypes.Logging, UserAction.ModifierTypes.None, OnUIThread = true, Description = "「処理結果」に指定したメッセージをログとして記録します。")]
        private ActionResult WriteLog(UserAction action, TaskWorld world)
        {
            log.Write(action.GetParameterString(0));
            return ActionResult.Success;
        }

        /// <summary>
        /// Has no side effects and returns Success.
        /// </summary>
        [CtAction("その他", "Comment", "注釈", UserAction.ActionTypes.Comment, UserAction.ModifierTypes.None, Description = "このアクションは実行されません。")]
        private ActionResult Comment(UserAction action, TaskWorld world)
        {
            return ActionResult.Success;
        }

        /// <summary>
        /// CloseMainForm is passed to InvokeOnUi. Returning Cancel stops the remaining actions of the
        /// list.
        /// </summary>
        [CtAction("画面", "End", "アプリ終了", UserAction.ActionTypes.End, UserAction.ModifierTypes.None, Description = "現在の業務アプリを終了します。メニューから起動した場合は業務メニューに戻ります。パラメータはありません。")]
        private ActionResult EndApplication(UserAction action, TaskWorld world)
        {
            mainForm.InvokeOnUi(CloseMainForm);
            return ActionResult.Cancel;
        }

        /// <summary>
        /// Uses three expression parameters. Parameter 0 is an optional Boolean condition,
        /// parameter 1 the value used when the condition is true or absent, and parameter 2 the
        /// value used when it is false. The result goes to the selected row of the property's
        /// context, with the same Assigned follow-up as UpdateRow.
        /// </summary>
        [CtAction("コンテキスト行", "Calculate", "式計算", UserAction.ActionTypes.Calculate, UserAction.ModifierTypes.Property, Description = "式を評価して、その結果を項目に入力します。条件式が指定されているときは条件を満たす時のみ入力します。")]
        private ActionResult Calculate(UserAction action, TaskWorld world)
        {
            var expAction = action as PropertyAction;
            var property = expAction.ReferencedProperty;
            if (property == null)
            {
                LogError(action, "CTL49-1E", "次の項目が見つかりません。[" + action.GetParameterString(0) + "]");
                return ActionResult.Failed;
            }
            var context = property.Context;

            // Entity data is rebuilt for this tick, so the selected row read next refers to
            // current rows.
            context.RebuildEntityData(world.Tick);
            var record = world.GetSelectedRecord(context);
            if (record == null)
            {
                LogWarning(action, LocalizedMessage.CreateWithCode("CTL49-2W", "「{0}」で対象の行が選択されていません。", action.Modifier));
                return ActionResult.Failed;
            }

            var evaluator = world.GetSelection(context);

            bool doSet;
            // Empty condition text skips evaluation and takes the parameter 1 branch. For example,
            // a condition that evaluates to false selects the parameter 2 expression.
            if (!string.IsNullOrEmpty(action.GetParameterString(0)))
            {
                var exp = BuildExpression(action.GetParameter(0), Model.DataTypes.Boolean, evaluator);
                var value = evaluator.Evaluate(exp);
                if (!CellValue.ToBoolean(value))
                {
                    LogError(action, "CTL49-3E", "式の評価に失敗しました。\n" + value.ErrorMessage);
                    return ActionResult.Failed;
                }

                doSet = Model.CastBoolean(value.Value);
            }                
            else
                doSet = true;            

            object newValue;
            if (doSet)
            {
                // The value expression is built for the property's own data type rather than
                // Boolean, so the result can be assigned directly.
                var exp = BuildExpression(action.GetParameter(1), property.DataType, evaluator);
                var value = evaluator.Evaluate(exp);
                if (!CellValue.ToBoolean(value))
                {
                    LogError(action, "CTL49-4E", "式の評価に失敗しました。\n" + value.ErrorMessage);
                    return ActionResult.Failed;
                }

                newValue = value.Value;
            }
            else
            {
                var exp = BuildExpression(action.GetParameter(2), property.DataType, evaluator);
                var value = evaluator.Evaluate(exp);
                if (!CellValue.ToBoolean(value))
                {
                    LogError(action, "CTL49-5E", "式の評価に失敗しました。\n" + value.ErrorMessage);
                    return ActionResult.Failed;
                }

                newValue = value.Value;
            }

            try
            {
                var succeeded = record.SetPropertyValueSafe(property, newValue, false);
                if (succeeded == AssignResult.Assigned)
                {
                    record.RefreshPropertyState(property);
                    record.ApplyChanges();
                    context.SetTargetRecords();
                }

                LogSuccess(action, LocalizedMessage.CreateSystemMessage(232, "「{0}」で式計算されました。", action.Modifier));
            }
            catch (Exception ex)
            {
                LogFailure(action, LocalizedMessage.CreateWithCode("CTL49-6X", "式計算に失敗しました。"), ex);
                return ActionResult.Failed;
            }

            return ActionResult.Success;
        }


        /// <summary>
        /// Evaluates parameter 0 in the scope of the target context's selection. A false result
        /// with no message fails without a log entry. With a message, stop type "message" shows a
        /// warning dialog and cancels, "warning" logs CTL42-4W and cancels, and any other stop type
        /// logs CTL42-3E and fails.
        /// </summary>
        [CtAction("コマンド", "Validate", "式検証", UserAction.ActionTypes.Validate, Description = "式を評価して、その結果が偽(False)の場合に処理を中断します。")]
        private ActionResult Validate(UserAction action, TaskWorld world)
        {
            var actionUnit = (ContextUserAction)action;
            var targetContext = actionUnit.TargetContext;
            if (targetContext == null)
            {
                LogError(action, "CTL42-1E", "次のコンテキストが見つかりません。[" + action.Modifier + "]");
                return ActionResult.Failed;
            }

            var evaluator = world.GetSelection(targetContext);
            ExpressionSet condition = BuildExpression(action.GetParameter(0), Model.DataTypes.Boolean, evaluator);
            CellValue result = evaluator.Evaluate(condition);

            if (CellValue.ToBoolean(result))
            {
                var valid = Model.CastBoolean(result.Value);
                var message = action.GetParameterString(1);
                if (!valid)
                {
                    if (!string.IsNullOrEmpty(message))
                    {
                        string stopType = action.GetParameterString(2);
                        if (stopType == "message")
                        {
                            // Invoke blocks until the warning dialog is closed. The lambda returns
                            // true only because the delegate it is passed as must return a value.
                            mainForm.Invoke(() =>
                            {
                                Startup.ShowWarning((LocalizedMessage)message, targetContext.DisplayName);
                                return true;
                            });
                            return ActionResult.Cancel;
                        }
                        else if (stopType == "warning")
                        {
                            LogWarning(action, LocalizedMessage.CreateWithCode("CTL42-4W", message + "[" + action.Modifier + "]"));
                            return ActionResult.Cancel;
                        }

                        LogError(action, "CTL42-3E", message + "[" + action.Modifier + "]");
                    }
                    return ActionResult.Failed;
                }
            }
            else
            {
                LogError(action, "CTL42-2E", "式の評価に失敗しました。\n" + result.ErrorMessage);
                return ActionResult.Failed;
            }

            return ActionResult.Success;
        }

        /// <summary>
        /// Prefers a pre-parsed ExpressionSet carried by an ExpressionParameter. Otherwise it
        /// parses the parameter's text in the given scope for the requested type. The nullable cast
        /// yields null for any other kind of parameter.
        /// </summary>
        private ExpressionSet BuildExpression(IUserActionParameter parameter, Model.DataTypes dataType, IExecutionScope scope)
        {
            var expressionParameter = parameter as ExpressionParameter?;
            if (expressionParameter != null)
            {
                // An ExpressionParameter without a parsed set also falls back to parsing its text.
                var expression = expressionParameter.Value.Expressions;
                if (expression != null)
                {
                    return expression;
                }
            }

            return new ExpressionSet(parameter.Text, scope, dataType);
        }

        /// <summary>
        /// Compares the visible rows of two contexts; the row counts must match first. If the
        /// target entity has a primary key, each home row is looked up in the target by its key.
        /// Otherwise rows are paired by position. The first difference stops the test, which fails
        /// with a reason.
        /// </summary>
        [CtAction("コマンド", "TestCompare", "テスト(比較)", UserAction.ActionTypes.TestCompare, Description = "2つのコンテキストの行内容を比較します。行数や内容に違いがある場合はコマンドを中断します。")]
        private ActionResult TestCompare(UserAction action, TaskWorld world)
        {
            var actionUnit = (ContextUserAction)action;
            var homeContext = actionUnit.TargetContext;
            if (homeContext == null)
            {
                LogError(action, "CTL43-1E", "次のコンテキストが見つかりません。[" + action.Modifier + "]");
                return ActionResult.Failed;
            }

            // A context with a connection rereads its entity's connections for this tick before
            // its rows are compared.
            if (homeContext.Connection != null)
            {
                dataManager.ReadEntityConnections(homeContext.EntityClass, world.Tick);
            }
            
            var targetContext = ResolveContext(action.GetParameter(0));
            if (targetContext == null)
            {
                LogError(action, "CTL43-2E", "次のコンテキストが見つかりません。[" + action.GetParameterString(0) + "]");
                return ActionResult.Failed;
            }

            if (targetContext.Connection != null)
            {
                dataManager.ReadEntityConnections(targetContext.EntityClass, world.Tick);
            }

            bool succeed = true;
            string reason = null;

            var records = homeContext.ViewRecordList;
            var compareRecords = targetContext.ViewRecordList;
            int recordCount = records.Count;
            int compareCount = compareRecords.Count;
            if (recordCount == compareCount)
            {
                var pk = targetContext.EntityClass.PrimaryKey;
                if (pk != null)
                {
                    foreach (ContextData record in records)
                    {
                        object key = record[homeContext.EntityClass.PrimaryKey];
                        // Looks up the target row by the home entity's primary-key value. If no
                        // row is found, the test stops with a reason that names the key and the
                        // target context.
                        ContextData compareRecord = targetContext[key];
                        if (compareRecord == null)
                        {
                            reason = homeContext.Id + ":" + Model.CastString(record.GetKeyValue()) + "が" + targetContext.Id + "にありません。";
                            succeed = false;
                            break;
                        }

                        foreach (Context.Property property in targetContext.PropertyList)
                        {
                            var homeProperty = homeContext.GetProperty(property.Id);
                            // Every target property is compared with the home property that has
                            // the same id, using NE, which is true when the values differ. If the
                            // home context lacks that id, the reason omits the property name.
                            if ((Model.EvaluateCondition(record[homeProperty], compareRecord[property], ConditionOper.NE, false)))
                            {
                                if (homeProperty != null)
                                {
                                    reason = "不一致行:" + homeProperty.Id + "=" + Model.CastString(record.GetKeyValue());
                                }
                                else
                                {
                                    reason = "不一致行:" + Model.CastString(record.GetKeyValue());
                                }
                                succeed = false;
                                break;
                            }
                        }

                        if (!succeed)
                        {
                            break;
                        }
                    }
                }
                else
                {
                    // Positional mode compares row i of home with row i of the target, so both
                    // views must share the same order. For example, identical rows in swapped
                    // order fail.
                    for (int i = 0; i < recordCount; i++)
                    {
                        var record = records[i];
                        var compareRecord = compareRecords[i];
                        foreach (var pr in targetContext.PropertyList)
                        {
                            var homeProperty = homeContext.GetProperty(pr.Id);
                            if ((Model.EvaluateCondition(record[homeProperty], compareRecord[pr], ConditionOper.NE, false)))
                            {
                                if (homeProperty != null)
                                {
                                    reason = "不一致行:" + homeProperty.Id + "=" + Model.CastString(record.GetKeyValue());
                                }
                                else
                                {
                                    reason = "不一致行:" + Model.CastString(record.GetKeyValue());
                                }
                                succeed = false;
                                break;
                            }
                        }

                        if (!succeed)
                        {
                            break;
                        }
                    }
                }
            }
            else
            {
                // Different counts fail before any row is read; for example, 3 home rows against 4
                // target rows give a reason that names both counts.
                reason = "行数が一致していません。" + homeContext.Id + ":" + recordCount + "行 " + targetContext.Id + ":" + compareCount + "行";
                succeed = false;
            }

            if (succeed)
            {
                LogSuccess(action, LocalizedMessage.CreateSystemMessage(431, "テストは成功しました。{0}<->{1}", homeContext.Id, targetContext.Id));
            }
            else
            {
                LogFailure(action, LocalizedMessage.CreateWithCode("CTL43-3E", "テストに失敗しました。2つのコンテキストの内容が一致しません。{0}[{1}]", reason, action.GetParameterString(0)));
                return ActionResult.Failed;
            }

            return ActionResult.Success;
        }

        /// <summary>
        /// Passes the message to the main form's progress display together with the declaration it
        /// refers to. The overload below attributes the message to the action's command.
        /// </summary>
        private void ReportProgress(string message, IContexerDeclaration declaration)
        {
            mainForm.Progress(message, declaration);
        }

        private void ReportProgress(UserAction action, string message)
        {
            mainForm.Progress(message, action.Command);
        }

        /// <summary>
        /// Success entries are attributed to the owning command. Warnings, errors and failures
        /// below are attributed to the action itself and carry the message code.
        /// </summary>
        private void LogSuccess(UserAction action, LocalizedMessage message)
        {
            log.Success(message.Render(), action.Command);
        }

        private void LogWarning(UserAction action, LocalizedMessage message)
        {
            log.Warn(message.Code, message.Render(), action);
        }

        private void LogError(UserAction action, LocalizedMessage message)
        {
            log.Error(message.Code, message.Render(), action);
        }

        private void LogError(UserAction action, string code, string message)
        {
            log.Error(code, message, action);
        }

        private void LogFailure(UserAction action, LocalizedMessage message)
        {
            log.Fail(message.Code, message.Render(), action);
        }

        private void LogFailure(UserAction action, LocalizedMessage message, Exception exception)
        {
            log.Fail(message.Code, message.Render(), action, exception);
        }

        /// <summary>
        /// source is a caller-chosen label passed through to the log alongside the action and the
        /// exception.
        /// </summary>
        private void LogAlert(UserAction action, LocalizedMessage message, string source, Exception exception)
        {
            log.Alart(message.Code, message.Render(), source, action, exception);
        }

        /// <summary>
        /// Public entry by command id. Returns false without logging when no project is set, logs
        /// CTB-05E for an unknown id, and otherwise goes through ExecuteCommandSafely so exceptions
        /// become false.
        /// </summary>
        public bool ExecuteCommand(string id)
        {
            if (currentProject == null)
            {
                return false;
            }

            var cmd = currentProject.FindCommand(id);
            if (cmd == null)
            {
                log.Fail("CTB-05E", id + "というコマンドは定義されていません。", cmd);
                return false;
            }

            return ExecuteCommandSafely(cmd);
        }

        /// <summary>
        /// Suspend and resume only flip the flag. Ticks that arrive in between are dropped, not
        /// replayed on resume.
        /// </summary>
        internal void SuspendTimers()
        {
            timersSuspended = true;
        }

        internal void ResumeTimers()
        {
            timersSuspended = false;
        }

        /// <summary>
        /// Called on a thread-pool thread by System.Threading.Timer, with the command as state. A
        /// tick is dropped while timers are suspended or while the previous run of the same command
        /// is still marked busy. Otherwise the run goes to RunInBackground with a fresh TaskWorld.
        /// </summary>
        private void OnTimerElapsed(object state)
        {
            if (timersSuspended)
            {
                return;
            }

            var callCommand = state as UserCommand;
            bool isProcessing;
            // The non-short-circuit & evaluates both operands. When the command has no entry yet,
            // TryGetValue sets isProcessing to false, so the first tick proceeds.
            if (runningTimerCommands.TryGetValue(callCommand, out isProcessing) & isProcessing)
            {
                return;
            }

            mainForm.RunInBackground((threadState) =>
            {
                // Set inside the delegate passed to RunInBackground and cleared after the run, so a later tick
                // skips while the command is still running.
                runningTimerCommands[callCommand] = true;
                mainForm.SetToolbarGroupCVisible(true);

                ReportProgress(LocalizedMessage.CreateSystemMessage(8007, "タイマーによりコマンド[{place}]を実行しています..."), callCommand);

                var world = new TaskWorld(callCommand.TargetSheet);
                // Only Failed is logged as an error. Cancel counts as an executed run.
                if (ExecuteActions(callCommand, world, true) == ActionResult.Failed)
                {
                    log.Error("CTU-16E", callCommand.Id + ": タイマーコマンド[" + callCommand.Id + "]が失敗しました。", callCommand);
                }
                else
                {
                    log.Success("タイマーコマンド[" + callCommand.Id + "]を実行しました。", callCommand);
                }

                // Clears the busy marker once the run ends so later ticks may start again. It is
                // not inside a finally, so it is not reached if ExecuteActions throws.
                runningTimerCommands[callCommand] = false;
                mainForm.SetToolbarGroupCVisible(false);
            });

        }

        /// <summary>
        /// Runs every command of the record's context that has the given trigger, each in its own
        /// world whose selection is the record. Results are not used, and panels are not asked to
        /// commit their edits first.
        /// </summary>
        private void RunTriggeredCommands(ContextData record, UserCommand.TriggerType trigger)
        {
            foreach (UserCommand cmd in record.Context.UserCommands)
            {
                if (cmd.Trigger == trigger)
                {
                    var world = new TaskWorld(cmd.TargetSheet);
                    world.SetSelectedRecord(record);
                    RunCommand(cmd, world);
                }
            }
        }

        /// <summary>
        /// Returns the ids of all non-system commands in project order. It reads currentProject
        /// without a null check, unlike ExecuteCommand(string).
        /// </summary>
        public string[] GetUserCommandIdList()
        {
            var ret = new System.Collections.Generic.List<string>();
            foreach (var cmd in currentProject.userCommands)
            {
                if (!cmd.IsSystemCommand)
                {
                    ret.Add(cmd.Id);
                }
            }
            return ret.ToArray();
        }

        /// <summary>
        /// Disables each timer with -1 and then clears the registry, so later StartTimer calls
        /// create new timers instead of re-arming old ones.
        /// </summary>
        internal void StopAllTimers()
        {
            const int dur = -1;
            foreach (UserCommand.TimerInfo info in timers.Values)
            {
                info.Timer.Change(dur, dur);
            }

            timers.Clear();
        }

        private Context ResolveContext(IUserActionParameter parameter)
        {            
            // A declaration parameter that points at a Context is used directly. Anything else,
            // including a declaration of another type, falls back to looking up the context by the
            // parameter's text in the current project.
            var contextParameter = parameter as DeclarationParameter?;
            if (contextParameter != null)
            {
                var declaredContext = contextParameter.Value.Declaration as Context;
                if (declaredContext != null)
                {
                    return declaredContext;
                }
            }

            return currentProject.GetContext(parameter.Text);
        }

        /// <summary>
        /// The panel is captured now and RefreshPanel runs later through QueueUITask. Nothing is queued when
        /// the context has no cached panel.
        /// </summary>
        internal void QueuePanelRefresh(Context context)
        {
            // The panel is looked up now, and the queued refresh later uses this same instance.
            var panel = context.GetCachedSource();
            if (panel == null)
            {
                return;
            }

            mainForm.GetService<UIInvokeService>().QueueUITask(() =>
            {
                panel.RefreshPanel();
            });
        }

        /// <summary>
        /// Reads the current session view now and refreshes it later through the UI task queue.
        /// When there is no session, nothing is queued.
        /// </summary>
        private void QueueFrameRefresh()
        {
            var view = mainForm.CurrentSession2;
            if (view != null)
            {
                mainForm.GetService<UIInvokeService>().QueueUITask(() =>
                {
                    view.Refresh();
                });
            }
        }

        /// <summary>
        /// Passed by EndApplication to InvokeOnUi so that Close runs on the UI thread.
        /// </summary>
        private void CloseMainForm()
        {
            mainForm.Close();
        }        
    }
}
