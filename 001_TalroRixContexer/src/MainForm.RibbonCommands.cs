/*
 * Handles the main form's ribbon commands for files, editing, view modes, connections, logs and
 * galleries. Each handler receives a ribbon execute or items-ready event. It either forwards to an
 * existing form handler or works directly on Project.SelectedContext, the editor shown in
 * currentSession, or the focused text box. Items-ready handlers clear and refill their ribbon
 * collections from the project, installed fonts, data sources or environment. The matching execute
 * handlers read the chosen item's Tag back to show a frame or context. The case, kana and width
 * conversions share one routine that finds the innermost focused text box and rewrites its
 * selection or its whole text.
 */
using RibbonLib;
using RibbonLib.Controls;
using RibbonLib.Controls.Events;
using RibbonLib.Interop;
using System;
using System.Drawing;
using System.Drawing.Text;
using System.Windows.Forms;
using Microsoft.VisualBasic;

namespace TalroRix.Contexer
{
    public partial class MainForm
    {
        #region リボンのコントロール

        /// <summary>
        /// Ribbon controls bound to the form's commands; the handlers below read their values,
        /// colors and item collections.
        /// </summary>
        private RibbonButton importXmlButton;
        private RibbonButton exitButton;
        private RibbonButton aboutButton;
        private RibbonButton anyPanelButton;
        private RibbonButton relatedTransmissionButton;
        private RibbonButton openFileButton;
        private RibbonButton writeFileButton;
        private RibbonButton managementFileButton;
        private RibbonButton convertFileButton;
        private RibbonButton tokenSheetButton;
        private RibbonButton convertXmlButton;
        private RibbonButton inputSourceButton;
        private RibbonButton designDocumentButton;
        private RibbonToggleButton nameEditToggle;
        private RibbonToggleButton copyNameToggle;
        private RibbonToggleButton clearNameToggle;
        private RibbonToggleButton otherNameToggle;
        private RibbonButton switchPaneButton;
        private RibbonButton backButton;
        private RibbonButton changeNameButton;
        private RibbonButton changeEntryButton;
        private RibbonSplitButtonGallery panelGallery;
        private RibbonButton quitPanelButton;
        private RibbonButton editModeButton;
        private RibbonButton testButton;
        private RibbonTab contextViewTab;
        private RibbonButton upperCaseButton;
        private RibbonButton lowerCaseButton;
        private RibbonButton hiraganaButton;
        private RibbonButton wideAlphanumericButton;
        private RibbonButton narrowAlphanumericButton;
        private RibbonButton katakanaButton;
        private RibbonButton narrowSymbolButton;
        private RibbonButton shiftTabButton;
        private RibbonButton tabButton;
        private RibbonButton endConnectButton;
        private RibbonButton reconnectButton;
        private RibbonSplitButtonGallery exportXmlGallery;
        private RibbonButton importXmlExButton;
        private RibbonButton importXmlTextButton;
        private RibbonButton switchPrinterButton;
        private RibbonButton searchNextButton;
        private RibbonButton selectNextButton;
        private RibbonButton backwardInputButton;
        private RibbonButton forwardInputButton;
        private RibbonButton moveCursorButton;
        private RibbonButton editMiniButton;
        private RibbonButton currentFolderButton;
        private RibbonButton transferFileButton;
        private RibbonButton receivedDataButton;
        private RibbonButton moveFileButton;
        private RibbonButton reverseFileButton;
        private RibbonTabGroup fixedSettingTabGroup;
        private RibbonButton groupDisplayButton;
        private RibbonButton fixedKeyButton;
        private RibbonComboBox fontCombo;
        private RibbonCheckBox zoomCheckBox;
        private RibbonCheckBox widthZoomCheckBox;
        private RibbonButton storeValueButton;
        private RibbonToggleButton optionToggle;
        private RibbonSplitButtonGallery fontGroupGallery;
        private RibbonSplitButtonGallery fontGallery;
        private RibbonSplitButtonGallery panelFontGallery;
        private RibbonInRibbonGallery menuGallery;
        private RibbonButton menuModeButton;
        private RibbonButton developModeButton;
        private RibbonTabGroup panelNaviTabGroup;
        private RibbonTabGroup systemTrendsTabGroup;
        private RibbonTabGroup fontSetTabGroup;
        private RibbonComboBox languageCombo;
        private RibbonButton helpButton;
        private RibbonButton secondaryHelpButton;
        private RibbonCheckBox fontSetCheckBox1;
        private RibbonCheckBox fontSetCheckBox2;
        private RibbonCheckBox fontSetCheckBox3;
        private RibbonCheckBox fontSetCheckBox4;
        private RibbonCheckBox fontSetCheckBox5;
        private RibbonCheckBox fontSetCheckBox6;
        private RibbonCheckBox fontSetCheckBox7;
        private RibbonCheckBox fontSetCheckBox8;
        private RibbonCheckBox fontSetCheckBox9;
        private RibbonTabGroup webNaviTabGroup;
        private RibbonButton upMessageButton;
        private RibbonButton downMessageButton;
        private RibbonComboBox envVariableCombo;
        private RibbonDropDownColorPicker procLayoutPicker;
        private RibbonDropDownColorPicker menuLayoutPicker;
        private RibbonDropDownColorPicker singleLayoutPicker;
        private RibbonSplitButtonGallery transactionLimitGallery;
        private RibbonSplitButtonGallery infoSourceGallery;
        private RibbonSplitButtonGallery transactionModeGallery;
        private RibbonSplitButtonGallery transactionProcessorGallery;
        private RibbonInRibbonGallery layoutPalletGallery;
        private RibbonButton logDeleteButton;
        private RibbonButton debugFlagButton;

        /// <summary>ナビゲーション表示中かどうか</summary>
        private bool isNaviMode;

        /// <summary>サイドバーの開閉を固定しているかどうか</summary>
        private bool sideBarLocked;

        #endregion

        #region リボンのコマンド(ファイル)

        /// <summary>
        /// 名前を付けて業務アプリを保存します。
        /// </summary>
        private void OnSaveAsExecute(object sender, ExecuteEventArgs e)
        {
            // Queued with BeginInvoke, so the save dialog opens after the ribbon callback has
            // returned instead of inside it.
            this.BeginInvoke(new BoolActionEventHandler(TrySaveAs));
        }

        /// <summary>
        /// 表示中のシートをExcel経由で印刷します。
        /// </summary>
        private void OnPrintExecute(object sender, ExecuteEventArgs e)
        {
            // Does nothing when no sheet is shown; otherwise the frame is exported through
            // ExcelBookService with the single option "printout".
            Frame frame = currentSession?.Frame;
            if (frame == null)
                return;
            var book = new ExcelBookService(Project);
            book.ExportFrame(frame, null, null, new TaskWorld(frame), new string[] { "printout" });
        }

        /// <summary>
        /// Exit and About forward to the existing orb and help-menu click handlers.
        /// </summary>
        private void OnExitExecute(object sender, ExecuteEventArgs e) => orbQuit_Click(sender, e);

        private void OnAboutExecute(object sender, ExecuteEventArgs e) => mbAbout_Click(sender, e);

        /// <summary>
        /// 業務アプリの任意のパネルを選んで開きます。
        /// </summary>
        private void OnAnyPanelExecute(object sender, ExecuteEventArgs e)
        {
            // Only panel-type contexts are offered, and only the first selected one is opened
            // through TryOpenContext.
            using (ContextSelectForm dialog = new ContextSelectForm(Project, Context.UseType.Panel))
            {
                dialog.Text = "パネルを開く";
                if (dialog.ShowDialog(this) != DialogResult.OK || dialog.SelectedContexts.Count == 0)
                    return;
                TryOpenContext(dialog.SelectedContexts[0]);
            }
        }

        /// <summary>
        /// CSVファイルを選択中のパネルへ読み込みます。
        /// </summary>
        private void OnOpenFileExecute(object sender, ExecuteEventArgs e)
        {
            // Needs a selected panel; the view is refreshed only when ReadCsv reports success.
            Context context = Project.SelectedContext;
            if (context == null)
                return;
            using (var dialog = new OpenFileDialog())
            {
                dialog.Filter = "CSVファイル(*.csv)|*.csv|すべてのファイル|*.*";
                dialog.RestoreDirectory = true;
                if (dialog.ShowDialog(this) != DialogResult.OK)
                    return;
                if (dataManager.ReadCsv(context, dialog.FileName))
                    RefreshView();
            }
        }

        /// <summary>
        /// 選択中のパネルをCSVファイルへ書き出します。
        /// </summary>
        private void OnWriteFileExecute(object sender, ExecuteEventArgs e)
        {
            Context context = Project.SelectedContext;
            if (context == null)
                return;
            using (var dialog = new SaveFileDialog())
            {
                dialog.Filter = "CSVファイル(*.csv)|*.csv|すべてのファイル|*.*";
                // The suggested file name is the panel's display name plus .csv; success is logged
                // only when WriteCsv returns true.
                dialog.FileName = context.DisplayName + ".csv";
                dialog.RestoreDirectory = true;
                if (dialog.ShowDialog(this) != DialogResult.OK)
                    return;
                if (dataManager.WriteCsv(context, dialog.FileName))
                    loggingService.Success("CSVファイルへ書き出しました。" + dialog.FileName);
            }
        }

        private void OnInputSourceExecute(object sender, ExecuteEventArgs e) => mcDataSource_Click(sender, e);

        private void OnCreateManagementFileExecute(object sender, ExecuteEventArgs e) => mcSearchVolume_ExecuteEvent(sender, e);

        private void OnCreateConvertFileExecute(object sender, ExecuteEventArgs e) => orbSaveAs_Click(sender, e);

        private void OnConvertXmlFileExecute(object sender, ExecuteEventArgs e) => orbWorkspaceSave_Click(sender, e);

        private void OnExportXmlExecute(object sender, ExecuteEventArgs e) => orbWorkspaceSave_Click(sender, e);

        private void OnImportXmlExExecute(object sender, ExecuteEventArgs e) => OpenXmlFile(sender, e);

        private void OnCurrentFolderExecute(object sender, ExecuteEventArgs e) => fmRawFolderOpen_Click(sender, e);

        /// <summary>
        /// 業務アプリの設計書をExcelへ出力します。
        /// </summary>
        private void OnWriteDesignDocumentExecute(object sender, ExecuteEventArgs e)
        {
            // ExportDefinitions is called with false, and success is logged only when it returns
            // true.
            var book = new ExcelBookService(Project);
            if (book.ExportDefinitions(false))
                loggingService.Success("設計書を出力しました。");
        }

        private void OnConvertToTokenSheetExecute(object sender, ExecuteEventArgs e) => tmSearchExcel_Click(sender, e);

        private void OnConvertSystemFormExecute(object sender, ExecuteEventArgs e) => mcAddSpecEntity_Click(sender, e);

        private void OnConvertPanelExecute(object sender, ExecuteEventArgs e) => mcConvert_ExecuteEvent(sender, e);

        private void OnResetPanelInstanceExecute(object sender, ExecuteEventArgs e) => tm_ReloadAllTemplate_Click(sender, e);

        #endregion

        #region リボンのコマンド(編集)

        /// <summary>
        /// 選択中の項目の表示名を変更します。
        /// </summary>
        private void OnNameEditExecute(object sender, ExecuteEventArgs e)
        {
            // Walks from view to table to current field and stops at the first null; a current
            // field that is not a PropertyField also counts as no selection and shows the warning.
            AddinView view = GetActiveView();
            TableChartView table = view == null ? null : view.TableView;
            PropertyField field = table != null && table.HasCurrentField ? table.CurrentFieldData as PropertyField : null;
            if (field == null)
            {
                Startup.ShowWarning((LocalizedMessage)"名前を編集する項目を選択してください。", this);
                return;
            }
            // EditDisplayName marks the app modified, and the view's titles are refreshed only
            // after a real rename.
            if (EditDisplayName(field.ColumnProperty, true))
                view.RefreshTitles();
        }

        /// <summary>
        /// 選択中のパネル名をクリップボードへコピーします。
        /// </summary>
        private void OnCopyNameExecute(object sender, ExecuteEventArgs e)
        {
            // Copies the display name, not the Id.
            Context context = Project.SelectedContext;
            if (context == null)
                return;
            Clipboard.SetText(context.DisplayName);
        }

        private void OnClearNameExecute(object sender, ExecuteEventArgs e) => tsRecordUncheckAll_Click(sender, e);

        private void OnOtherNameExecute(object sender, ExecuteEventArgs e) => mcAddAssist_Click(sender, e);

        /// <summary>
        /// 選択中のパネルの名前(ID)を変更します。
        /// </summary>
        private void OnChangeNameExecute(object sender, ExecuteEventArgs e)
        {
            Context context = Project.SelectedContext;
            if (context == null)
                return;
            string name = context.Id;
            // Cancel or an unchanged Id ends here; otherwise the Id that is applied is whatever
            // MakeUniqueContextId returns for the typed name.
            if (!new InputDialog("パネル名の変更").ShowInput(ref name, this) || name == context.Id)
                return;
            Project.RenameContext(context, Project.MakeUniqueContextId(name));
            MarkModified();
            RefreshPanelContextPage();
        }

        /// <summary>
        /// 表示中のシートを業務アプリの入口(最初に表示するシート)にします。
        /// </summary>
        private void OnChangeEntryExecute(object sender, ExecuteEventArgs e)
        {
            Frame frame = ActivePage;
            if (frame == null)
                return;
            // ApplySession calls ShowHomeFrame when an opened app has no selected frame, so this
            // sheet is then shown first.
            Project.HomeFrame = frame;
            MarkModified();
            loggingService.Success("「" + frame.Title + "」を入口のシートにしました。");
        }

        private void OnEditModeExecute(object sender, ExecuteEventArgs e) => mcEditContext_ExecuteEvent(sender, e);

        private void OnEditMiniExecute(object sender, ExecuteEventArgs e) => mtt_Click(sender, e);

        private void OnSearchNextExecute(object sender, ExecuteEventArgs e) => fmDocFind_Click(sender, e);

        private void OnStoreValueExecute(object sender, ExecuteEventArgs e) => fmDocReplace_Click(sender, e);

        /// <summary>
        /// The next-select and down-message commands both forward to tsRecordDown_Click.
        /// </summary>
        private void OnSelectNextExecute(object sender, ExecuteEventArgs e) => tsRecordDown_Click(sender, e);

        private void OnUpMessageExecute(object sender, ExecuteEventArgs e) => tsRecordUp_Click(sender, e);

        private void OnDownMessageExecute(object sender, ExecuteEventArgs e) => tsRecordDown_Click(sender, e);

        /// <summary>
        /// 選択中のパネルのデータを入出力先から読み直し、編集前に戻します。
        /// </summary>
        private void OnReverseFileExecute(object sender, ExecuteEventArgs e)
        {
            Context context = Project.SelectedContext;
            if (context == null)
                return;
            // The user is asked before changes are discarded; the view is refreshed only if
            // ReadData succeeds.
            if (!Startup.AskYesNo(LocalizedMessage.CreateMessage("「{0}」の変更を破棄して読み直しますか?", context.DisplayName), Text, "元に戻す"))
                return;
            if (dataManager.ReadData(context))
                RefreshView();
        }

        /// <summary>
        /// 業務アプリのファイルを別の場所へ移します(新しい場所へ保存してから元のファイルを削除します)。
        /// </summary>
        private void OnMoveFileExecute(object sender, ExecuteEventArgs e)
        {
            // The old path is read before TrySaveAs, so it can be compared with
            // Project.AppFullPath afterwards.
            string oldPath = Project.AppFullPath;
            if (!TrySaveAs())
                return;
            // Deletion is offered only when there was an old path, it differs from the new one and
            // the file still exists, so saving onto the same file never deletes it.
            if (string.IsNullOrEmpty(oldPath) || oldPath == Project.AppFullPath || !System.IO.File.Exists(oldPath))
                return;
            if (Startup.AskYesNo(LocalizedMessage.CreateMessage("元のファイル「{0}」を削除しますか?", oldPath), Text, "ファイルの移動"))
                System.IO.File.Delete(oldPath);
        }

        private void OnGroupDisplayExecute(object sender, ExecuteEventArgs e) => tmAddAggregate_Click(sender, e);

        private void OnFixedKeyExecute(object sender, ExecuteEventArgs e) => tmAddIdColumn_Click(sender, e);

        private void OnTransferFileExecute(object sender, ExecuteEventArgs e) => tss_DataSourceUpdate_Click(sender, e);

        private void OnReceivedDataExecute(object sender, ExecuteEventArgs e) => tss_DataSourceReload_Click(sender, e);

        /// <summary>
        /// 印刷に使うプリンタを選び、Windows の既定のプリンタにします。
        /// </summary>
        private void OnSwitchPrinterExecute(object sender, ExecuteEventArgs e)
        {
            // The printer name is read before the dialog is disposed.
            string name;
            using (var dialog = new PrintDialog())
            {
                dialog.UseEXDialog = true;
                if (dialog.ShowDialog(this) != DialogResult.OK)
                    return;
                name = dialog.PrinterSettings.PrinterName;
            }
            // WMI's Win32_Printer class is queried, and SetDefaultPrinter is invoked on each entry
            // whose Name equals the chosen name exactly; with no match, nothing is changed or
            // logged.
            using (var searcher = new System.Management.ManagementObjectSearcher("SELECT * FROM Win32_Printer"))
            {
                foreach (System.Management.ManagementObject printer in searcher.Get())
                {
                    if ((string)printer["Name"] == name)
                    {
                        printer.InvokeMethod("SetDefaultPrinter", null);
                        loggingService.Success("プリンタを「" + name + "」に切り替えました。");
                    }
                }
            }
        }

        /// <summary>
        /// Case, kana and full-width conversions go through Strings.StrConv; the two narrowing
        /// commands use the local routines below.
        /// </summary>
        private void OnUpperCaseExecute(object sender, ExecuteEventArgs e) => ConvertActiveText(VbStrConv.Uppercase);

        private void OnLowerCaseExecute(object sender, ExecuteEventArgs e) => ConvertActiveText(VbStrConv.Lowercase);

        private void OnHiraganaExecute(object sender, ExecuteEventArgs e) => ConvertActiveText(VbStrConv.Hiragana);

        private void OnKatakanaExecute(object sender, ExecuteEventArgs e) => ConvertActiveText(VbStrConv.Katakana);

        private void OnWideAlphanumericExecute(object sender, ExecuteEventArgs e) => ConvertActiveText(VbStrConv.Wide);

        private void OnNarrowAlphanumericExecute(object sender, ExecuteEventArgs e) => ConvertActiveText(NarrowAlphanumerics);

        private void OnNarrowSymbolExecute(object sender, ExecuteEventArgs e) => ConvertActiveText(NarrowSymbols);

        /// <summary>
        /// 全角の英数字だけを半角にします。記号とかなはそのままです。
        /// </summary>
        private static string NarrowAlphanumerics(string text)
        {
            char[] chars = text.ToCharArray();
            for (int i = 0; i < chars.Length; i++)
            {
                char c = chars[i];
                // Shifts full-width digits U+FF10–FF19 and Latin letters U+FF21–FF3A and
                // U+FF41–FF5A down by 0xFEE0 into ASCII, e.g. U+FF21 (full-width A) − 0xFEE0 =
                // 0x41 'A'; all other characters are copied unchanged.
                if ((c >= '\uFF10' && c <= '\uFF19') || (c >= '\uFF21' && c <= '\uFF3A') || (c >= '\uFF41' && c <= '\uFF5A'))
                    chars[i] = (char)(c - 0xFEE0);
            }
            return new string(chars);
        }

        /// <summary>
        /// 全角の記号と空白だけを半角にします。英数字とかなはそのままです。
        /// </summary>
        private static string NarrowSymbols(string text)
        {
            char[] chars = text.ToCharArray();
            for (int i = 0; i < chars.Length; i++)
            {
                // The four ranges are the full-width punctuation blocks around the digits and
                // letters; each shifts by 0xFEE0, e.g. U+FF01 becomes 0x21 '!'.
                char c = chars[i];
                // The ideographic space U+3000 is not covered by the 0xFEE0 offset, so it is
                // mapped to an ASCII space separately.
                if (c == '\u3000')
                    chars[i] = ' ';
                else if ((c >= '\uFF01' && c <= '\uFF0F') || (c >= '\uFF1A' && c <= '\uFF20')
                    || (c >= '\uFF3B' && c <= '\uFF40') || (c >= '\uFF5B' && c <= '\uFF5E'))
                    chars[i] = (char)(c - 0xFEE0);
            }
            return new string(chars);
        }

        private void ConvertActiveText(VbStrConv conversion)
        {
            // StrConv is called with locale ID 0x411 (Japanese).
            ConvertActiveText(text => Strings.StrConv(text, conversion, 0x411));
        }

        /// <summary>
        /// 入力中のテキストボックスの選択文字列(選択がなければ全体)を変換します。
        /// </summary>
        private void ConvertActiveText(Func<string, string> conversion)
        {
            Control control = this.ActiveControl;
            // Descends through nested container controls to the innermost focused control, because
            // the form's ActiveControl can be a panel or user control that wraps the text box.
            while (control is ContainerControl && ((ContainerControl)control).ActiveControl != null)
            {
                control = ((ContainerControl)control).ActiveControl;
            }
            TextBoxBase box = control as TextBoxBase;
            // Only an editable TextBoxBase is changed; for any other focused control the command
            // does nothing.
            if (box == null || box.ReadOnly)
                return;
            // A selection is replaced in place; with nothing selected, the whole text is
            // converted.
            if (box.SelectionLength > 0)
                box.SelectedText = conversion(box.SelectedText);
            else
                box.Text = conversion(box.Text);
        }

        /// <summary>
        /// 前のコントロールへフォーカスを移します。
        /// </summary>
        private void OnShiftTabExecute(object sender, ExecuteEventArgs e)
        {
            // Moves backward through tab stops, searches nested controls and wraps around at the
            // start.
            this.SelectNextControl(this.ActiveControl, false, true, true, true);
        }

        #endregion

        #region リボンのコマンド(表示)

        private void OnSwitchPaneExecute(object sender, ExecuteEventArgs e) => ToggleSidePaneSwap();

        /// <summary>
        /// Back is handled by sheetHistoryService, which holds the editors recorded by ShowWindow.
        /// </summary>
        private void OnBackExecute(object sender, ExecuteEventArgs e) => sheetHistoryService.GoBack();

        private void OnOptionExecute(object sender, ExecuteEventArgs e) => orbContextOptions_Click(sender, e);

        private void OnFontSizeItemsReady(object sender, EventArgs e) => fmFontSize_InitializeComboData(sender, e);

        private void OnFontSizeExecute(object sender, ExecuteEventArgs e) => fmFontSize_ExecuteEvent(sender, e);

        private void OnDevelopModeToggleExecute(object sender, ExecuteEventArgs e) => fmDevelop_ExecuteEvent(sender, e);

        /// <summary>
        /// The mode commands all go through ChangeStartupKind, so choosing the active mode again
        /// switches back to the previous one.
        /// </summary>
        private void OnDevelopModeExecute(object sender, ExecuteEventArgs e) => ChangeStartupKind(ContextKind.Design);

        /// <summary>
        /// The test and test-mode commands both run RunAppTests.
        /// </summary>
        private void OnTestExecute(object sender, ExecuteEventArgs e) => RunAppTests(sender, e);

        /// <summary>
        /// The nine font-set commands forward to the existing size, fit, layout, style and
        /// font-selection handlers.
        /// </summary>
        private void OnFontSet1Execute(object sender, ExecuteEventArgs e) => mvSmallest_Click(sender, e);

        private void OnFontSet2Execute(object sender, ExecuteEventArgs e) => mvSmall_Click(sender, e);

        private void OnFontSet3Execute(object sender, ExecuteEventArgs e) => mvNormal_Click(sender, e);

        private void OnFontSet4Execute(object sender, ExecuteEventArgs e) => mvLarge_Click(sender, e);

        private void OnFontSet5Execute(object sender, ExecuteEventArgs e) => mvLargest_Click(sender, e);

        private void OnFontSet6Execute(object sender, ExecuteEventArgs e) => mvFit_Click(sender, e);

        private void OnFontSet7Execute(object sender, ExecuteEventArgs e) => mvLayout_Click(sender, e);

        private void OnFontSet8Execute(object sender, ExecuteEventArgs e) => mvStyle_Click(sender, e);

        private void OnFontSet9Execute(object sender, ExecuteEventArgs e) => fmFontSelect_ExecuteEvent(sender, e);

        private void OnMenuModeExecute(object sender, ExecuteEventArgs e) => orbBack_Click(sender, e);

        private void OnUsageModeExecute(object sender, ExecuteEventArgs e) => ChangeStartupKind(ContextKind.User);

        private void OnTestModeExecute(object sender, ExecuteEventArgs e) => RunAppTests(sender, e);

        private void OnDebugModeExecute(object sender, ExecuteEventArgs e) => ChangeStartupKind(ContextKind.Debug);

        private void OnCustomMode2Execute(object sender, ExecuteEventArgs e) => mcAddinManager_ExecuteEvent(sender, e);

        private void OnProgressModeExecute(object sender, ExecuteEventArgs e) => mcNewDataSet_ExecuteEvent(sender, e);

        private void OnHelpExecute(object sender, ExecuteEventArgs e) => mbHelp_Click(sender, e);

        private void OnSecondaryHelpExecute(object sender, ExecuteEventArgs e) => mbContextHelp_Click(sender, e);

        private void OnQuitPanelExecute(object sender, ExecuteEventArgs e) => mcDetachPanel_ExecuteEvent(sender, e);

        /// <summary>
        /// パネルギャラリーのカテゴリ(シート)を設定します。
        /// </summary>
        private void OnPanelCategoriesReady(object sender, EventArgs e)
        {
            // A single category with ID 1; OnPanelItemsReady gives every item the same ID, so all
            // panels are listed under it.
            IUICollection items = this.panelGallery.Categories;
            if (items == null)
                return;
            // The category is cleared and added again each time the ribbon asks.
            items.Clear();
            items.Add(new GalleryItemPropertySet { Label = "開いているシート", CategoryID = 1 });
        }

        /// <summary>
        /// パネルギャラリーへ、開いているシートのパネルを並べます。
        /// </summary>
        private void OnPanelItemsReady(object sender, EventArgs e)
        {
            IUICollection items = this.panelGallery.ItemsSource;
            if (items == null)
                return;
            items.Clear();
            // Without a shown sheet, the gallery stays empty after clearing.
            if (currentSession == null)
                return;
            foreach (AddinView view in currentSession.Panels)
            {
                // Tag carries the Context itself, so an execute handler can open it without a
                // lookup.
                items.Add(new GalleryItemPropertySet { Label = view.Context.DisplayName, CategoryID = 1, Tag = view.Context });
            }
        }

        /// <summary>
        /// 選択したシートを表示します。
        /// </summary>
        private void OnFontGroupExecute(object sender, ExecuteEventArgs e)
        {
            // Execution properties that are not a gallery item set are ignored; a Tag that is not
            // a Frame becomes null, and ShowWindow then shows the selected frame.
            GalleryItemPropertySet set = e.CommandExecutionProperties as GalleryItemPropertySet;
            if (set == null)
                return;
            ShowFrame(set.Tag as Frame);
        }

        /// <summary>
        /// 選択した接続コンテキストを表示します。
        /// </summary>
        private void OnFontExecute(object sender, ExecuteEventArgs e)
        {
            GalleryItemPropertySet set = e.CommandExecutionProperties as GalleryItemPropertySet;
            if (set == null)
                return;
            // ShowContext goes through TryOpenContext, which does nothing for a null context or
            // one without a frame.
            ShowContext(set.Tag as Context);
        }

        /// <summary>
        /// 選択したパネルコンテキストを表示します。
        /// </summary>
        private void OnPanelFontExecute(object sender, ExecuteEventArgs e)
        {
            GalleryItemPropertySet set = e.CommandExecutionProperties as GalleryItemPropertySet;
            if (set == null)
                return;
            ShowContext(set.Tag as Context);
        }

        /// <summary>
        /// フォント名のコンボボックスへインストール済みのフォントを並べます。
        /// </summary>
        private void OnFontItemsReady(object sender, EventArgs e)
        {
            // The installed-font collection is disposed after the family names are copied; the
            // combo then shows the project's text font name.
            using (var fonts = new InstalledFontCollection())
            {
                var names = new System.Collections.Generic.List<string>();
                foreach (FontFamily family in fonts.Families)
                {
                    names.Add(family.Name);
                }
                PanelRibbonController.FillCollection(fontCombo.ItemsSource, names.ToArray());
            }
            fontCombo.StringValue = Project.TextFontName;
        }

        /// <summary>
        /// 起動モードを切り替えます。ライセンスで許可されていないモードには切り替えません。
        /// 同じモードをもう一度選ぶと元のモードへ戻ります。
        /// </summary>
        private void ChangeStartupKind(ContextKind kind)
        {
            // User mode is always allowed; any other kind needs IsLicensed.
            if (kind != ContextKind.User && !IsLicensed(kind))
            {
                Startup.ShowWarning((LocalizedMessage)"このライセンスでは、このモードに切り替えられません。", this);
                return;
            }
            // Choosing the active mode restores the one saved before it; e.g. in Design, choosing
            // Debug saves Design and switches, and choosing Debug again returns to Design.
            if (StartupKind == kind)
            {
                StartupKind = developModeDefault;
            }
            else
            {
                developModeDefault = StartupKind;
                StartupKind = kind;
            }
            // After every successful switch, the ribbon modes, ribbon state and view are
            // refreshed.
            ApplyRibbonModes();
            UpdateRibbonState();
            RefreshView();
        }

        #endregion

        #region リボンのコマンド(接続・ログ)

        private void OnEndConnectExecute(object sender, ExecuteEventArgs e) => CloseConnections();

        private void OnReconnectExecute(object sender, ExecuteEventArgs e) => OnDataSourceRetry(sender, e);

        private void OnConnectCheckExecute(object sender, ExecuteEventArgs e) => mcConnectionSetting_Click(sender, e);

        private void OnEntryWebSocketExecute(object sender, ExecuteEventArgs e) => OpenConnections();

        /// <summary>
        /// 表示中のシートのすべての連携パネルのデータを入出力先へ書き込みます。
        /// </summary>
        private void OnRelatedTransmissionExecute(object sender, ExecuteEventArgs e)
        {
            if (currentSession == null)
                return;
            int count = 0;
            // Counts only Connect-type panels whose WriteData succeeded; e.g. three panels, two of
            // them Connect with one failed write, logs 1件. The message is logged even when the
            // count is zero.
            foreach (AddinView view in currentSession.Panels)
            {
                if (view.Context.ContextType == Context.UseType.Connect && dataManager.WriteData(view.Context))
                    count++;
            }
            loggingService.Success(count + "件のパネルのデータを書き込みました。");
        }

        /// <summary>
        /// 選択中のパネルのデータをデータソースへ書き込みます。
        /// </summary>
        private void OnRelatedDataTransmissionExecute(object sender, ExecuteEventArgs e)
        {
            Context context = Project.SelectedContext;
            if (context == null)
                return;
            if (dataManager.WriteData(context))
                loggingService.Success("データを書き込みました。");
        }

        private void OnShowLogExecute(object sender, ExecuteEventArgs e) => fmLogVisible_ExecuteEvent(sender, e);

        /// <summary>
        /// The clear-log and delete-log commands both call loggingService.Reset.
        /// </summary>
        private void OnClearLogExecute(object sender, ExecuteEventArgs e) => loggingService.Reset();

        private void OnLogDeleteExecute(object sender, ExecuteEventArgs e) => loggingService.Reset();

        /// <summary>
        /// サブセッション(サイドペインの表示)を閉じます。
        /// </summary>
        private void OnClearSubsessionExecute(object sender, ExecuteEventArgs e) => ResetSidePanel();

        #endregion

        #region リボンのコマンド(ギャラリー)

        /// <summary>
        /// 言語のコンボボックスを初期化します。
        /// </summary>
        private void OnLanguageItemsReady(object sender, EventArgs e)
        {
            PanelRibbonController.FillCollection(languageCombo.ItemsSource, new string[] { "日本語", "English" });
            languageCombo.StringValue = "日本語";
        }

        /// <summary>
        /// 選択した言語をメッセージの表示に使い、設定に保存します。
        /// </summary>
        private void OnLanguageExecute(object sender, ExecuteEventArgs e)
        {
            // Only the exact label English maps to en-US; any other value, including an empty one,
            // selects ja-JP. The culture is set for the current thread only and stored under the
            // Language setting.
            string culture = languageCombo.StringValue == "English" ? "en-US" : "ja-JP";
            System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(culture);
            SettingManager.SetValue("Language", culture);
        }

        /// <summary>
        /// 環境変数のコンボボックスへ環境変数名を並べます。
        /// </summary>
        private void OnEnvVariableItemsReady(object sender, EventArgs e)
        {
            var names = new System.Collections.Generic.List<string>();
            // The names are collected from all environment variables and sorted before the combo
            // is filled.
            foreach (System.Collections.DictionaryEntry entry in Environment.GetEnvironmentVariables())
            {
                names.Add((string)entry.Key);
            }
            names.Sort();
            PanelRibbonController.FillCollection(envVariableCombo.ItemsSource, names.ToArray());
        }

        /// <summary>
        /// 選択した環境変数の値をステータスバーへ表示します。
        /// </summary>
        private void OnEnvVariableExecute(object sender, ExecuteEventArgs e)
        {
            string name = envVariableCombo.StringValue;
            // Nothing is shown for an empty selection; a variable with no value shows as "name="
            // with nothing after it.
            if (string.IsNullOrEmpty(name))
                return;
            SetStatusText(name + "=" + Environment.GetEnvironmentVariable(name));
        }

        /// <summary>
        /// 表示中のシートの背景色を設定します。
        /// </summary>
        private void OnProcLayoutExecute(object sender, ExecuteEventArgs e) => ApplyLayoutColor(procLayoutPicker);

        private void OnMenuLayoutExecute(object sender, ExecuteEventArgs e) => ApplyLayoutColor(menuLayoutPicker);

        private void OnSingleLayoutExecute(object sender, ExecuteEventArgs e) => ApplyLayoutColor(singleLayoutPicker);

        private void ApplyLayoutColor(RibbonDropDownColorPicker picker)
        {
            // Needs a shown sheet; the color is stored on the Frame and also set on its editor
            // control so it is drawn at once, and the app is marked modified.
            if (currentSession == null)
                return;
            currentSession.Frame.BackColor = picker.Color;
            currentSession.BackColor = picker.Color;
            MarkModified();
        }

        /// <summary>
        /// The gallery gets a fixed set of four labels.
        /// </summary>
        private void OnTransactionLimitItemsReady(object sender, EventArgs e) =>
            FillGallery(transactionLimitGallery.ItemsSource, new string[] { "制限なし", "100件", "1,000件", "10,000件" });

        private void OnInfoSourceItemsReady(object sender, EventArgs e)
        {
            var names = new System.Collections.Generic.List<string>();
            // Data source names are listed in the project's list order.
            foreach (DataSource source in Project.DataSourceList)
            {
                names.Add(source.Name);
            }
            FillGallery(infoSourceGallery.ItemsSource, names.ToArray());
        }

        private void OnTransactionModeItemsReady(object sender, EventArgs e) =>
            FillGallery(transactionModeGallery.ItemsSource, new string[] { "自動", "手動" });

        private void OnTransactionProcessorItemsReady(object sender, EventArgs e)
        {
            var names = new System.Collections.Generic.List<string>();
            // One entry for each persistence from dataManager, listed by display name.
            foreach (DataPersistence persistence in dataManager.GetAllPersistences())
            {
                names.Add(persistence.DisplayName);
            }
            FillGallery(transactionProcessorGallery.ItemsSource, names.ToArray());
        }

        /// <summary>
        /// レイアウトパレットへシートを並べます。
        /// </summary>
        private void OnLayoutPalletItemsReady(object sender, EventArgs e)
        {
            IUICollection items = layoutPalletGallery.ItemsSource;
            if (items == null)
                return;
            items.Clear();
            // Items are cleared first, so repeated requests do not list frames twice.
            foreach (Frame frame in Project.FrameList)
            {
                // Each frame is listed by Id with the frame in Tag; OnLayoutPalletExecute reads it
                // back to show that sheet.
                items.Add(new GalleryItemPropertySet { Label = frame.Id, Tag = frame, CategoryID = uint.MaxValue });
            }
        }

        private void OnLayoutPalletExecute(object sender, ExecuteEventArgs e)
        {
            GalleryItemPropertySet set = e.CommandExecutionProperties as GalleryItemPropertySet;
            if (set == null)
                return;
            // Handles the Tag the same way as OnFontGroupExecute: a non-Frame Tag ends up showing
            // the selected frame.
            ShowFrame(set.Tag as Frame);
        }

        #endregion
    }
}
