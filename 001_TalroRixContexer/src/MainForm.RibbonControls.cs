/*
 * Builds the main form's ribbon. CreateRibbonControls wraps each ribbon command ID in a RibbonLib
 * control object, keeps most of them in form fields, and subscribes their ExecuteEvent (plus
 * ItemsSourceReady for combo boxes and galleries) to handlers on the form. Most handlers read
 * project.SelectedContext, change it or its active view, and then call MarkModified. Flag changes
 * also call UpdateRibbonState so the ribbon shows the new values. The gallery and combo fillers
 * rebuild their item collections from project frames, open sheets, panel contexts or data
 * persistences each time the ribbon asks for items.
 */
using RibbonLib;
using RibbonLib.Controls;
using RibbonLib.Controls.Events;
using RibbonLib.Interop;
using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;

namespace TalroRix.Contexer
{
    public partial class MainForm
    {
        #region リボン(業務アプリ・データ・接続)

        /// <summary>
        /// 業務アプリ・データ・接続のリボンのコントロールを作り、コマンドを結び付けます。
        /// UpdateRibbonState と ApplyRibbonModes が状態を切り替えるため、BindRibbonEvents の前に作ります。
        /// </summary>
        private void CreateRibbonControls()
        {
            // 業務アプリ
            bntNewProject = CreateRibbonButton(4101u);
            // Existing form handlers are subscribed directly, so each must accept (object,
            // ExecuteEventArgs). Handlers that take no arguments, such as OpenProject, are wrapped
            // in a lambda instead.
            bntNewProject.ExecuteEvent += orbNew_Click;
            bntOpenProject = CreateRibbonButton(4102u);
            bntOpenProject.ExecuteEvent += (sender, e) => OpenProject();
            bntSaveProject = CreateRibbonButton(4103u);
            // The same handler is also subscribed to bntSave further down, so both command IDs run
            // the same action.
            bntSaveProject.ExecuteEvent += OnBeginInvokeA;
            bntSaveProjectAs = CreateRibbonButton(4104u);
            bntSaveProjectAs.ExecuteEvent += OnSaveAsExecute;
            bntCloseProject = CreateRibbonButton(4105u);
            bntCloseProject.ExecuteEvent += OnCloseToMenuClicked;
            bntPrint = CreateRibbonButton(4106u);
            bntPrint.ExecuteEvent += OnPrintExecute;
            bntExport = CreateRibbonButton(4107u);
            // bntExport and bntExportExcel both run ExportToExcel.
            bntExport.ExecuteEvent += ExportToExcel;
            bntImport = CreateRibbonButton(4108u);
            bntImport.ExecuteEvent += OnBeginInvokeB;
            bntImportExcel = CreateRibbonButton(4109u);
            bntImportExcel.ExecuteEvent += tmSearchExcel_Click;
            bntExportExcel = CreateRibbonButton(4110u);
            bntExportExcel.ExecuteEvent += ExportToExcel;

            // 行
            bntLineCopy = CreateRibbonButton(4111u);
            bntLineCopy.ExecuteEvent += OnLineCopyExecute;
            bntLineEdit = CreateRibbonButton(4112u);
            bntLineEdit.ExecuteEvent += tmUpdateData_Click;
            bntLineCut = CreateRibbonButton(4113u);
            bntLineCut.ExecuteEvent += OnLineCutExecute;
            bntLineInsert = CreateRibbonButton(4114u);
            bntLineInsert.ExecuteEvent += OnLineInsertExecute;
            bntDeleteRange = CreateRibbonButton(4115u);
            bntDeleteRange.ExecuteEvent += tsLineDelete_Click;
            bntOrderLine = CreateRibbonButton(4116u);
            bntOrderLine.ExecuteEvent += tsRecordUp_Click;
            bntReload = CreateRibbonButton(4117u);
            bntReload.ExecuteEvent += Cm_RefreshSheetMenuItem_Click;
            bntFieldRecord = CreateRibbonButton(4118u);
            bntFieldRecord.ExecuteEvent += tsRecordDown_Click;
            bntViewIndex = CreateRibbonButton(4119u);
            bntViewIndex.ExecuteEvent += GoToRecordNumber;
            cmbBntCursol = CreateRibbonComboBox(4120u);
            // The items are added only when the ribbon raises ItemsSourceReady. The order of these
            // three strings fixes the SelectedItem indexes 0, 1 and 2 that OnCursorPositionExecute
            // reads.
            cmbBntCursol.ItemsSourceReady += (sender, e) =>
                PanelRibbonController.FillCollection(cmbBntCursol.ItemsSource, new string[] { "指定なし", "先頭行", "最終行" });
            cmbBntCursol.ExecuteEvent += OnCursorPositionExecute;

            // 表示
            tglLogBar = CreateRibbonToggleButton(4121u);
            tglLogBar.ExecuteEvent += fmLogVisible_ExecuteEvent;
            tglStatusBar = CreateRibbonToggleButton(4122u);
            tglStatusBar.ExecuteEvent += fmShowStatusbar_Click;
            sidePaneToggle = CreateRibbonToggleButton(4123u);
            sidePaneToggle.ExecuteEvent += fmVisiblePanel_Click;
            // tglNavigation and bntDisplayNavi share one handler. Either command flips the side
            // panel, and the handler then syncs the toggle state.
            tglNavigation = CreateRibbonToggleButton(4124u);
            tglNavigation.ExecuteEvent += OnNavigationVisibleExecute;
            bntDisplayNavi = CreateRibbonButton(4125u);
            bntDisplayNavi.ExecuteEvent += OnNavigationVisibleExecute;
            bntOpenWebSite = CreateRibbonButton(4126u);
            bntOpenWebSite.ExecuteEvent += OnOpenWebSiteExecute;
            bntOptions = CreateRibbonButton(4127u);
            bntOptions.ExecuteEvent += mcPreference_Click;
            bntFontApply = CreateRibbonButton(4128u);
            bntFontApply.ExecuteEvent += fmFontSelect_ExecuteEvent;
            bntNavigationFrameDll = CreateRibbonButton(4129u);
            bntNavigationFrameDll.ExecuteEvent += mcAddinManager_ExecuteEvent;
            bntLogView = CreateRibbonButton(4130u);
            bntLogView.ExecuteEvent += (sender, e) => ShowLogViewer();
            btnBntCapture = CreateRibbonButton(4131u);
            btnBntCapture.ExecuteEvent += OnCaptureExecute;
            // The tab is created without event handlers.
            rtsDisplayFunctions = new RibbonTab(ribbon, 4132u);

            // シート・パネルのギャラリー
            glrFrames = CreateRibbonSplitGallery(4133u);
            // Each time the ribbon requests items, the gallery is cleared and refilled from the
            // current project, so it reflects frames added since the last request.
            glrFrames.ItemsSourceReady += (sender, e) => FillFrameGallery(glrFrames);
            // glrFrames and glrSheets share OnFontGroupExecute.
            glrFrames.ExecuteEvent += OnFontGroupExecute;
            glrSheets = CreateRibbonSplitGallery(4134u);
            glrSheets.ItemsSourceReady += (sender, e) => FillOpenSheetGallery(glrSheets);
            glrSheets.ExecuteEvent += OnFontGroupExecute;
            glrContexts = CreateRibbonSplitGallery(4135u);
            glrContexts.ItemsSourceReady += (sender, e) => FillPanelGallery(glrContexts);
            glrContexts.ExecuteEvent += OnPanelFontExecute;
            // glrInRibbon and glrTemplates get no handlers in this method.
            glrInRibbon = new RibbonInRibbonGallery(ribbon, 4136u);
            glrTemplates = CreateRibbonSplitGallery(4137u);

            // 設計
            bntSave = CreateRibbonButton(4141u);
            bntSave.ExecuteEvent += OnBeginInvokeA;
            bntSwitch = CreateRibbonButton(4142u);
            bntSwitch.ExecuteEvent += OnSwitchPaneExecute;
            bntRead = CreateRibbonButton(4143u);
            bntRead.ExecuteEvent += tss_DataSourceReload_Click;
            bntUpdate = CreateRibbonButton(4144u);
            bntUpdate.ExecuteEvent += fmsVersion_Click;
            bntColumnSchema = CreateRibbonButton(4145u);
            bntColumnSchema.ExecuteEvent += mcEditContext_ExecuteEvent;
            bntExtendedSchema = CreateRibbonButton(4146u);
            bntExtendedSchema.ExecuteEvent += mcAddChildren_Click;
            bntDesignBuild = CreateRibbonButton(4147u);
            bntDesignBuild.ExecuteEvent += (sender, e) => RebuildLayout();
            bntDesignEdit = CreateRibbonButton(4148u);
            bntDesignEdit.ExecuteEvent += CmShowSheetDeclearMenuItem_Click;
            bntNavi = CreateRibbonToggleButton(4149u);
            bntNavi.ExecuteEvent += (sender, e) => ShowPropertyDialog();
            btnBntGraphicView = CreateRibbonButton(4150u);
            btnBntGraphicView.ExecuteEvent += mvLayout_Click;
            bntBtnAccessorialOperationPanel = CreateRibbonButton(4151u);
            bntBtnAccessorialOperationPanel.ExecuteEvent += mcAddAssist_Click;
            // These two buttons are not kept in fields, so only their subscriptions refer to them
            // here.
            CreateRibbonButton(4168u).ExecuteEvent += mcAddSearch_Click;
            CreateRibbonButton(4169u).ExecuteEvent += mcUserGroup_ExecuteEvent;
            bntColumnAdd = CreateRibbonButton(4152u);
            bntColumnAdd.ExecuteEvent += OnColumnAddExecute;
            bntColumnRemove = CreateRibbonButton(4153u);
            bntColumnRemove.ExecuteEvent += OnColumnRemoveExecute;
            // The field-editing and completion buttons below are created and stored without an
            // ExecuteEvent subscription in this method.
            bntFieldCut = CreateRibbonSplitGallery(4154u);
            bntFieldCopy = CreateRibbonButton(4155u);
            bntFieldMove = CreateRibbonButton(4156u);
            bntFieldPaste = CreateRibbonButton(4157u);
            bntFieldOpposite = CreateRibbonButton(4158u);
            bntFieldDelete = CreateRibbonButton(4159u);
            chkBntCompleteLabel = CreateRibbonButton(4160u);
            chkBntCompleteData = CreateRibbonButton(4161u);
            chkBntCompleteBar = CreateRibbonButton(4162u);
            chkBntMessageData = CreateRibbonButton(4163u);
            chkBntMessageBar = CreateRibbonButton(4164u);
            chkBntImportModifyEnable = CreateRibbonButton(4165u);
            chkBntSnapShot = CreateRibbonCheckBox(4166u);
            // BooleanValue is read inside the lambda, so the value used is the one at click time.
            // The check box writes IsSortable on the selected context.
            chkBntSnapShot.ExecuteEvent += (sender, e) => SetContextFlag(c => c.IsSortable = chkBntSnapShot.BooleanValue);
            chkBntStructureChange = CreateRibbonCheckBox(4167u);
            chkBntStructureChange.ExecuteEvent += (sender, e) => SetContextFlag(c => c.IsUserStructureEdit = chkBntStructureChange.BooleanValue);

            // タブグループ
            tabGroupGeneral = new RibbonTabGroup(ribbon, 1304u);
            contextTabGroup = new RibbonTabGroup(ribbon, 1102u);
            tabGroupConnection = new RibbonTabGroup(ribbon, 4171u);
            tabBntGraphicView = new RibbonTabGroup(ribbon, 4172u);
            tabGroupExtension = new RibbonTabGroup(ribbon, 4173u);

            // 接続
            cmbPersistence = CreateRibbonComboBox(4181u);
            cmbPersistence.ItemsSourceReady += OnPersistenceItemsReady;
            cmbPersistence.ExecuteEvent += OnPersistenceExecute;
            bntConnectionNew = CreateRibbonButton(4182u);
            bntConnectionNew.ExecuteEvent += mcConvert_ExecuteEvent;
            bntConnectionSetting = CreateRibbonButton(4183u);
            bntConnectionSetting.ExecuteEvent += mcDataSource_Click;
            bntConnectionRefresh = CreateRibbonButton(4184u);
            bntConnectionRefresh.ExecuteEvent += tss_DataSourceReload_Click;
            btnBntDropdownList = CreateRibbonButton(4185u);
            btnBntDropdownList.ExecuteEvent += mcSearchVolume_ExecuteEvent;
            // Each connection check box gets a setter for one flag on the selected Connect
            // context. The shared factory below supplies the guard and the modified mark.
            chkPermissionRead = CreateConnectionCheckBox(4186u, (c, v) => c.IsPermissionRead = v);
            chkPermissionWrite = CreateConnectionCheckBox(4187u, (c, v) => c.IsPermissionWrite = v);
            // The value is inverted: checking chkAutoRead sets ManualRead to false, and unchecking
            // it sets ManualRead to true.
            chkAutoRead = CreateConnectionCheckBox(4188u, (c, v) => c.ManualRead = !v);
            chkReadRelated = CreateConnectionCheckBox(4189u, (c, v) => c.IsReadRelated = v);
            chkTransfer = CreateConnectionCheckBox(4190u, (c, v) => c.IsTransfer = v);
            chkRefreshRead = CreateConnectionCheckBox(4191u, (c, v) => c.RefreshRead = v);
            chkOverWrite = CreateConnectionCheckBox(4192u, (c, v) => c.OverWrite = v);
            chkConditionSet = CreateConnectionCheckBox(4193u, (c, v) => c.ConditionSet = v);
            chkRenumberingPrimary = CreateConnectionCheckBox(4194u, (c, v) => c.RenumberingPrimary = v);

            // 図
            bntColorApply = CreateRibbonButton(4201u);
            bntColorReset = CreateRibbonButton(4202u);
            cmbColorScheme = CreateRibbonComboBox(4203u);
            bntStyle = CreateRibbonButton(4204u);
            colorForeground = CreateRibbonColorPicker(4205u);
            colorBackground = CreateRibbonColorPicker(4206u);
            colorBorder = CreateRibbonColorPicker(4207u);
            glrStyles = CreateRibbonSplitGallery(4208u);
            glrShapes = CreateRibbonSplitGallery(4209u);
            glrLines = CreateRibbonSplitGallery(4210u);
            glrArrows = CreateRibbonSplitGallery(4211u);
            glrCanvas = new RibbonInRibbonGallery(ribbon, 4212u);
        }

        /// <summary>
        /// 選択中の接続のフラグを切り替えるチェックボックスを作ります。
        /// </summary>
        private RibbonCheckBox CreateConnectionCheckBox(uint cid, Action<Context.ConnectionClass, bool> apply)
        {
            // The lambda captures checkBox, so it reads the check box's own BooleanValue when the
            // event fires.
            RibbonCheckBox checkBox = CreateRibbonCheckBox(cid);
            checkBox.ExecuteEvent += (sender, e) =>
            {
                Context context = project.SelectedContext;
                // Clicks are ignored when nothing is selected or when the selected context is not
                // a Connect type, because only those contexts have a Connection to write.
                if (context == null || context.ContextType != Context.UseType.Connect)
                    return;
                apply(context.Connection, checkBox.BooleanValue);
                // Unlike SetContextFlag, this path does not call UpdateRibbonState.
                MarkModified();
            };
            return checkBox;
        }

        /// <summary>
        /// Applies a change to the selected context, marks the project modified and refreshes the
        /// ribbon. If no context is selected, nothing happens.
        /// </summary>
        private void SetContextFlag(Action<Context> apply)
        {
            Context context = project.SelectedContext;
            if (context == null)
                return;
            apply(context);
            MarkModified();
            UpdateRibbonState();
        }

        #endregion

        #region 行の操作

        /// <summary>選択行を複製します。</summary>
        private void OnLineCopyExecute(object sender, ExecuteEventArgs e)
        {
            Context context = project.SelectedContext;
            if (context == null || context.SelectedRecord == null)
                return;
            // The duplicate returned by DuplicateRecord becomes the selection, so the
            // touched-record commands and the refresh act on the new copy.
            context.SelectedRecord = contextLogicService.DuplicateRecord(context.SelectedRecord);
            userCommandService.RunTouchedRecordCommands(context);
            RefreshView();
        }

        /// <summary>選択行を削除します。</summary>
        private void OnLineCutExecute(object sender, ExecuteEventArgs e)
        {
            // The null check below guards only the command run. UpdateRibbonState runs whether or
            // not a context is selected.
            contextLogicService.DeleteSelectedRecords(project.SelectedContext);
            if (project.SelectedContext != null)
                userCommandService.RunTouchedRecordCommands(project.SelectedContext);
            UpdateRibbonState();
        }

        /// <summary>行を挿入します。</summary>
        private void OnLineInsertExecute(object sender, ExecuteEventArgs e)
        {
            // With no active view the insert does nothing. Unlike the column operations, it does
            // not call MarkModified here.
            AddinView view = GetActiveView();
            if (view == null)
                return;
            view.InsertRecord();
        }

        /// <summary>
        /// パネルを開いたときに選択する行(先頭・最終・指定なし)を設定します。
        /// </summary>
        private void OnCursorPositionExecute(object sender, ExecuteEventArgs e)
        {
            // Example: choosing "先頭行" gives index 1, which sets IsSelectFirstRecord to true and
            // IsSelectLastRecord to false. "指定なし" gives index 0, which clears both flags. The two
            // flags can never be true together.
            uint index = cmbBntCursol.SelectedItem;
            SetContextFlag(c =>
            {
                c.IsSelectFirstRecord = index == 1;
                c.IsSelectLastRecord = index == 2;
            });
        }

        #endregion

        #region 表示の操作

        private void OnNavigationVisibleExecute(object sender, ExecuteEventArgs e)
        {
            // The toggle value is set from the panel's new visibility, so the toggle stays correct
            // even when bntDisplayNavi triggered the change.
            sideInfoPanel.Visible = !sideInfoPanel.Visible;
            tglNavigation.BooleanValue = sideInfoPanel.Visible;
        }

        /// <summary>
        /// 業務アプリの取得元のWebサイトを開きます。
        /// </summary>
        private void OnOpenWebSiteExecute(object sender, ExecuteEventArgs e)
        {
            // A null or empty SourceUrl makes the command a no-op.
            if (string.IsNullOrEmpty(project.SourceUrl))
                return;
            Process.Start(project.SourceUrl);
        }

        /// <summary>
        /// 表示中のシートの画像をクリップボードへコピーします。
        /// </summary>
        private void OnCaptureExecute(object sender, ExecuteEventArgs e)
        {
            // The zero-size check matters because the Bitmap constructor throws ArgumentException
            // for a width or height of 0.
            if (currentSession == null || currentSession.Width == 0 || currentSession.Height == 0)
                return;
            // The bitmap is disposed when the using block ends, after the clipboard call has
            // returned.
            using (Bitmap image = new Bitmap(currentSession.Width, currentSession.Height))
            {
                // The control is drawn at the origin at its full size, so the image covers the
                // whole sheet control.
                currentSession.DrawToBitmap(image, new Rectangle(Point.Empty, image.Size));
                Clipboard.SetImage(image);
            }
            loggingService.Success("シートの画像をクリップボードへコピーしました。");
        }

        /// <summary>
        /// Rebuilds the gallery in the order returned by GetRankedFrames. Each item's Tag holds the
        /// Frame itself, so a handler can get the object back from the selected item.
        /// </summary>
        private void FillFrameGallery(RibbonGallery gallery)
        {
            IUICollection items = gallery.ItemsSource;
            // If the ribbon has no collection yet, the existing items are left untouched.
            if (items == null)
                return;
            items.Clear();
            foreach (Frame frame in project.GetRankedFrames())
            {
                // uint.MaxValue is the value the Windows Ribbon framework treats as "no category",
                // so the items are listed without category headers.
                items.Add(new GalleryItemPropertySet { Label = frame.Title, Tag = frame, CategoryID = uint.MaxValue });
            }
        }

        /// <summary>
        /// Lists only the frames that have an entry in frameSessionMap, that is, the sheets with a
        /// session in that map.
        /// </summary>
        private void FillOpenSheetGallery(RibbonGallery gallery)
        {
            IUICollection items = gallery.ItemsSource;
            if (items == null)
                return;
            items.Clear();
            foreach (Frame frame in frameSessionMap.Keys)
            {
                items.Add(new GalleryItemPropertySet { Label = frame.Title, Tag = frame, CategoryID = uint.MaxValue });
            }
        }

        private void FillPanelGallery(RibbonGallery gallery)
        {
            IUICollection items = gallery.ItemsSource;
            if (items == null)
                return;
            items.Clear();
            // Panel items are labelled with DisplayName, and each Tag holds the Context.
            foreach (Context context in panelContexts.Values)
            {
                items.Add(new GalleryItemPropertySet { Label = context.DisplayName, Tag = context, CategoryID = uint.MaxValue });
            }
        }

        #endregion

        #region 項目・接続の操作

        /// <summary>選択中のパネルへ項目を追加します。</summary>
        private void OnColumnAddExecute(object sender, ExecuteEventArgs e)
        {
            AddinView view = GetActiveView();
            if (view == null)
                return;
            // MarkModified is called after AddExtendProperty whatever the outcome, because no
            // result is checked.
            view.AddExtendProperty();
            MarkModified();
        }

        /// <summary>選択中の項目をパネルから削除します。</summary>
        private void OnColumnRemoveExecute(object sender, ExecuteEventArgs e)
        {
            AddinView view = GetActiveView();
            TableChartView table = view == null ? null : view.TableView;
            // field is null when there is no view, no table view, no current field, or current
            // field data that is not a PropertyField; the `as` cast yields null in that case. All
            // four cases lead to the warning.
            PropertyField field = table != null && table.HasCurrentField ? table.CurrentFieldData as PropertyField : null;
            if (field == null)
            {
                Startup.ShowWarning((LocalizedMessage)"削除する項目を選択してください。", this);
                return;
            }
            // view cannot be null here, because a non-null field requires a non-null view and
            // table.
            view.RemoveProperty(field.ColumnProperty);
            MarkModified();
        }

        private void OnPersistenceItemsReady(object sender, EventArgs e)
        {
            // The combo box is filled with display names in the order GetAllPersistences returns
            // them. The selection is later matched by text, not by index.
            var names = new System.Collections.Generic.List<string>();
            foreach (DataPersistence persistence in dataManager.GetAllPersistences())
            {
                names.Add(persistence.DisplayName);
            }
            PanelRibbonController.FillCollection(cmbPersistence.ItemsSource, names.ToArray());
        }

        /// <summary>
        /// 選択中の接続パネルの入出力先を切り替えます。
        /// </summary>
        private void OnPersistenceExecute(object sender, ExecuteEventArgs e)
        {
            Context context = project.SelectedContext;
            if (context == null || context.ContextType != Context.UseType.Connect)
                return;
            foreach (DataPersistence persistence in dataManager.GetAllPersistences())
            {
                // The persistence is matched by comparing its DisplayName with the combo's text.
                // With duplicate names the first match wins, and if nothing matches the connection
                // is left unchanged.
                if (persistence.DisplayName == cmbPersistence.StringValue)
                {
                    // The connection is created from the persistence's Name, not from the display
                    // text shown in the combo box.
                    context.CreateConnection(persistence.Name);
                    MarkModified();
                    UpdateRibbonState();
                    return;
                }
            }
        }

        #endregion
    }
}
