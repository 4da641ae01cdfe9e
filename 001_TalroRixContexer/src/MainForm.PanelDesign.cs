/*
 * Handles development mode entry, adding and designing panels, and panel commands invoked from the
 * ribbon for the main form. Many methods follow one pattern: show a modal dialog, change the
 * project on OK, call MarkDirty, then call RefreshPanelContextPage. That refresh rebuilds the
 * connection and panel dictionaries, invalidates the ribbon galleries, resets the sheets and
 * re-syncs the ribbon state. Cached frame editors in frameSessionMap are closed with
 * CloseFrameEditor, so the next ShowWindow builds them from the current definition. The search
 * helper is created lazily and re-enables the search buttons when it finishes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

namespace TalroRix.Contexer
{
    public partial class MainForm
    {
        #region 開発モード

        /// <summary>開いている業務アプリ(ファイル・リンク・サイト)</summary>
        private AppRuntime currentTask;

        /// <summary>開発モードを終えたときに戻す起動モード</summary>
        private ContextKind developModeDefault = ContextKind.None;

        /// <summary>
        /// 開発ロックを取得して開発モードへ入ります。戻すモードを覚えておきます。
        /// </summary>
        /// <returns>開発モードへ入ってよいとき true</returns>
        private bool LockDevelopMode()
        {
            // A locked project needs the user's confirmation. Declining returns false and leaves
            // developModeDefault and DevelopmentMinutes unchanged. An unlocked project skips the
            // prompt.
            if (project.IsDevelopLocked && !Startup.AskYesNo(
                LocalizedMessage.CreateMessage("「{0}」の開発ロックを解除して開発モードにしますか?", BuildTitle()), Text, "開発モード"))
            {
                return false;
            }
            // StartupKind is saved only after the lock check passes, so a declined prompt keeps
            // the previous restore mode.
            developModeDefault = StartupKind;
            // 開発を始めた時刻から経過時間を数える
            project.DevelopmentMinutes = 0;
            return true;
        }

        /// <summary>
        /// 開発ロックを外して構成を変更できるようにします。
        /// </summary>
        private void UnlockDataProtect()
        {
            // MarkDirty flags the project as changed after the lock flag is cleared.
            project.DevelopLocked = false;
            project.MarkDirty();
        }

        /// <summary>
        /// 開発用のタブを表示します。
        /// </summary>
        private void VisibleDavelopTab()
        {
            // In the Windows Ribbon framework, Active makes the contextual tab group visible and
            // selectable.
            tabGroupExtension.ContextAvailable = RibbonLib.Interop.ContextAvailability.Active;
        }

        #endregion

        #region パネルの追加・設計

        /// <summary>
        /// 最後に表示していたシートを表示し直します。
        /// </summary>
        private void OpenLastedFrame()
        {
            // Current returns null when no sheet is in the history, and the project's
            // SelectedFrame is shown instead.
            FrameEditor last = sheetHistoryService.Current();
            ShowWindow(last != null ? last.Frame : project.SelectedFrame, false);
        }

        /// <summary>
        /// ユーザーコマンドの実行先を今の業務アプリにし直します。
        /// </summary>
        private void MakeProcedures()
        {
            // Once the command target changes, the galleries and ribbon state are refreshed to
            // match.
            userCommandService.SetCurrentProject();
            RefreshPanelContextPage();
        }

        /// <summary>
        /// パネルを新しく追加します。
        /// </summary>
        /// <returns>追加したとき true</returns>
        private bool NewResourceColumn()
        {
            // Passing null adds a panel with no connection. The result is false when the user
            // cancels the dialog.
            return AddPanel(null);
        }

        /// <summary>
        /// 指定の入出力先から読み込むパネルを新しく追加します(null のときは入出力先なし)。
        /// </summary>
        internal void NewResourceColumn(DataPersistence persistence)
        {
            // CSVファイルからは、選んだファイルの見出しから入出力コンテキストを作る
            if (persistence is CsvContextProvider csv)
            {
                // CSV providers bypass AddPanelForm completely and return here.
                NewPanelFromCsv(csv);
                return;
            }
            AddPanel(persistence);
        }

        /// <summary>
        /// 選んだCSVファイルから入出力コンテキストを新しく作ります。
        /// </summary>
        private void NewPanelFromCsv(CsvContextProvider csv)
        {
            using (var dialog = new OpenFileDialog())
            {
                dialog.Filter = "CSVファイル(*.csv)|*.csv|すべてのファイル|*.*";
                dialog.RestoreDirectory = true;
                // Cancelling the file dialog leaves the project untouched.
                if (dialog.ShowDialog(this) != DialogResult.OK)
                    return;
                // A null result from CreateFromCsv counts as failure, so the project is neither
                // marked dirty nor refreshed.
                if (csv.CreateFromCsv(project, dialog.FileName) == null)
                    return;
            }
            project.MarkDirty();
            RefreshPanelContextPage();
        }

        /// <summary>
        /// Shows AddPanelForm, pre-filled with the persistence display name. On OK it creates a
        /// Panel context whose id comes from MakeUniqueContextId applied to the entered name. It
        /// sets the view mode, places the context, connects it by persistence Name, selects it and
        /// refreshes. It then shows the context's frame. The method returns false only on cancel.
        /// </summary>
        private bool AddPanel(DataPersistence persistence)
        {
            using (AddPanelForm form = new AddPanelForm(project))
            {
                if (persistence != null)
                    form.PanelName = persistence.DisplayName;
                if (form.ShowDialog(this) != DialogResult.OK)
                    return false;
                Context context = project.AddContext(project.MakeUniqueContextId(form.PanelName), Context.UseType.Panel);
                context.StoreState.ViewMode = form.PanelType;
                // NEWSHEET gives the context its own frame through EnsureFrame. Any other choice
                // places the context on the chosen frame.
                if (form.Placement == FrameChoice.NEWSHEET)
                    context.EnsureFrame();
                else
                    context.ApplyFrameSelection(form.Placement);
                if (persistence != null)
                    context.CreateConnection(persistence.Name);
                project.SelectedContext = context;
                project.MarkDirty();
                RefreshPanelContextPage();
                // Closing the cached editor makes ShowWindow build a fresh one that includes the
                // new panel instead of reusing a stale editor.
                if (context.Frame != null)
                    CloseFrameEditor(context.Frame);
                ShowWindow(context.Frame, true);
                // パネルの画面(入力フォームの設計)はシートを表示して初めてできるので、リボンをもう一度合わせる
                RefreshContextState();
                return true;
            }
        }

        /// <summary>
        /// 業務アプリの構成図を開きます。
        /// </summary>
        private void OpenLayoutDesigner()
        {
            // The layout is rebuilt after the designer closes, whatever the dialog result was.
            using (ProfileDesigner designer = new ProfileDesigner(project))
            {
                designer.ShowDialog(this);
            }
            RebuildLayout();
        }

        /// <summary>
        /// 選択中のパネルの定義(見た目を含む)を開きます。
        /// </summary>
        private void OpenStyleDesigner()
        {
            ShowContextEditor();
        }

        /// <summary>
        /// 選択中のパネルを軸で展開した集計パネルを作ります。
        /// </summary>
        private void CreateCrossFrame()
        {
            Context context = project.SelectedContext;
            // Without a selected panel, a warning is shown and no dialog opens.
            if (context == null)
            {
                Startup.ShowWarning((LocalizedMessage)"集計の元になるパネルを選択してください。", this);
                return;
            }
            using (CrossContextForm form = new CrossContextForm(context))
            {
                form.ShowDialog(this);
            }
            // The refresh and rebuild run however the dialog was closed.
            RefreshPanelContextPage();
            RebuildLayout();
        }

        /// <summary>
        /// 業務アプリの定義を、シートごとのブックにまとめて出力します。
        /// </summary>
        private void OpenConcludeStudio()
        {
            var book = new ExcelBookService(project);
            // Only success is logged. A false result produces no message here.
            if (book.ExportDefinitions(true))
                loggingService.Success("定義をまとめて出力しました。");
        }

        /// <summary>
        /// 業務アプリの構成を分析する画面を開きます。
        /// </summary>
        private void OpenAnalysisStudio()
        {
            // Opens the same layout designer, including its RebuildLayout step.
            OpenLayoutDesigner();
        }

        /// <summary>
        /// 表示中のシートを帳票としてExcelへ出力します。
        /// </summary>
        private void OpenReportStudio()
        {
            // Reuses the Excel export handler, with this form as the sender.
            ExportToExcel(this, EventArgs.Empty);
        }

        /// <summary>
        /// パネルをExcelファイルへ保存します。
        /// </summary>
        /// <param name="context">保存するパネル</param>
        /// <param name="sheetName">シート名(null のときは既定)</param>
        private void OpenSaveAsExcelFileDialog(Context context, string sheetName)
        {
            // Without a panel or a frame there is nothing to export.
            if (context == null || context.Frame == null)
                return;
            using (var dialog = new SaveFileDialog())
            {
                dialog.Filter = "Excelブック|*.xlsx;*.xls;*.xlsm|すべてのファイル|*.*";
                // A panel named "Sales" suggests "Sales.xlsx". The dialog starts in the app file's
                // folder when the project has a path.
                dialog.FileName = context.DisplayName + ".xlsx";
                if (!string.IsNullOrEmpty(project.AppFullPath))
                    dialog.InitialDirectory = Path.GetDirectoryName(project.AppFullPath);
                dialog.RestoreDirectory = true;
                if (dialog.ShowDialog(this) != DialogResult.OK)
                    return;
                var book = new ExcelBookService(project);
                // Exports the panel's whole frame. A null sheetName is passed through unchanged.
                if (book.ExportFrame(context.Frame, dialog.FileName, sheetName, new TaskWorld(context.Frame), null))
                    loggingService.Success("Excelへ出力しました。" + dialog.FileName);
            }
        }

        /// <summary>
        /// 使っていない画面を破棄してメモリを空けます。表示中のシートの画面は残します。
        /// </summary>
        private void CleanRamStrategy()
        {
            // The loop runs over a snapshot of the keys, so changes that CloseFrameEditor makes to
            // frameSessionMap cannot break the enumeration.
            var frames = new List<Frame>(frameSessionMap.Keys);
            foreach (Frame frame in frames)
            {
                // The shown sheet's editor is kept. When currentSession is null, every cached
                // editor is closed.
                if (currentSession != null && currentSession.Frame == frame)
                    continue;
                CloseFrameEditor(frame);
            }
        }

        #endregion

        #region パネルの操作

        /// <summary>
        /// パネルの選択中の項目を編集します。
        /// </summary>
        private void CurrentCellEditFormOpen(AddinView view)
        {
            TableChartView table = view.TableView;
            // Both a table view and a current field are required. Otherwise a warning is shown.
            if (table == null || !table.HasCurrentField)
            {
                Startup.ShowWarning((LocalizedMessage)"編集する項目を選択してください。", this);
                return;
            }
            // If the current field data is not a PropertyField, the method does nothing and shows
            // no message.
            PropertyField field = table.CurrentFieldData as PropertyField;
            if (field != null)
                ShowPropertyDetail(field.ColumnProperty);
        }

        /// <summary>
        /// 開いているシートの画面を、定義の変更に合わせて作り直します。
        /// </summary>
        internal void ExecuteContextPageOperation()
        {
            // Only the shown sheet's editor is dropped, and it is rebuilt the next time it is
            // shown. With no session, nothing happens.
            if (currentSession != null)
                CloseFrameEditor(currentSession.Frame);
        }

        /// <summary>
        /// コンテキストの一覧(リボンのギャラリー)を業務アプリから作り直します。
        /// </summary>
        internal void RefreshPanelContextPage()
        {
            // Both maps are rebuilt from scratch and keyed by Id. A later context with the same Id
            // overwrites an earlier one, and contexts of other use types go into neither map.
            connectionContexts.Clear();
            panelContexts.Clear();
            foreach (Context context in project.ContextClassList)
            {
                if (context.ContextType == Context.UseType.Connect)
                    connectionContexts[context.Id] = context;
                else if (context.ContextType == Context.UseType.Panel)
                    panelContexts[context.Id] = context;
            }
            // Only fontGallery is null-checked. The other three galleries are invalidated together
            // with it.
            if (fontGallery != null)
            {
                fontGallery.InvalidateItems();
                panelFontGallery.InvalidateItems();
                fontGroupGallery.InvalidateItems();
                menuGallery.InvalidateItems();
            }
            // Sheets are reset after the maps are filled, and then the ribbon state is re-synced.
            ResetSheets();
            RefreshContextState();
        }

        /// <summary>
        /// リボンのコンテキストメニューを表示します。
        /// </summary>
        internal void ShowContextMenu(uint popupId, System.Drawing.Point screenPoint)
        {
            // The point must be in screen coordinates and is passed through unchanged.
            ribbon.ShowContextPopup(popupId, screenPoint.X, screenPoint.Y);
        }

        #endregion

        #region 検索

        /// <summary>
        /// Stays null until the property below is first read.
        /// </summary>
        private IncrementalSearch incrementalSearch;

        /// <summary>
        /// パネルの文字列の検索・置換。終わると検索・置換ボタンを使えるように戻します。
        /// </summary>
        private IncrementalSearch _incrementalSearch
        {
            get
            {
                // Creation happens once, so the Finished handler is attached only once.
                if (incrementalSearch == null)
                {
                    incrementalSearch = new IncrementalSearch(this);
                    incrementalSearch.Finished += (sender, e) =>
                    {
                        // Re-enables the buttons when a search or replace finishes.
                        searchNextButton.Enabled = true;
                        storeValueButton.Enabled = true;
                    };
                }
                return incrementalSearch;
            }
        }

        #endregion
    }
}
