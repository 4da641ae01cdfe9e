/*
 * Connects the main form's ribbon controls to their handlers and fills the ribbon galleries. It
 * also provides helpers that open relation dialogs, look up add-in services, import and export
 * XML, load message caches and scan connections. BindRibbonEvents wraps each control by its ribbon
 * command ID and subscribes handlers, keeping in fields the controls that later code reads, such
 * as optionToggle and reverseFileButton in RefreshContextState. Each gallery has a pair of
 * handlers: the categories handler rebuilds a name-to-ID dictionary, and the items handler reads
 * that dictionary with an indexer, so categories must be filled before items. Services live in
 * addinHostMap keyed by type and are found by exact key, then by assignable value, or by short
 * type name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel.Design.Serialization;

using RibbonLib;
using RibbonLib.Controls;
using RibbonLib.Controls.Events;
using System.Windows.Forms.Design;
using RibbonLib.Interop;
using System.Runtime.Remoting.Contexts;

namespace TalroRix.Contexer
{
  /// <summary>
  /// Contexerメインフォームクラス
  /// </summary>
  public partial class MainForm : Form, IServiceHost, IAddinHost, IAddinBase, ILogSink, FormBase
  {
    /// <summary>
    /// 関係定義ダイアログ表示処理
    /// </summary>
    /// <param name="relation">対象関係</param>
    /// <param name="owner">親ウィンドウ</param>
    /// <returns>true:OK / false:キャンセル</returns>
    internal bool DispatchRelation(Context.Relation relation, Form owner)
    {
      // The result stays false unless a dialog sets it, so a relation type outside the three cases
      // opens nothing and reads to the caller like a cancel.
      bool result = false;
      switch (relation.RelationType)
      {
        // Each case builds a fresh dialog from the relation's HomeContext and passes the relation
        // cast with as to the subtype that dialog edits, so no dialog state carries over from one
        // edit to the next.
        case Context.Relation.RelationTypes.Selection: // 選択
          {
            // 選択結果定義ダイアログを表示する
            SelectionDialog2 frmSelectionRelation = new SelectionDialog2(relation.HomeContext);
            // The boolean from ShowEditor is returned unchanged: true for OK, false for cancel.
            result = frmSelectionRelation.ShowEditor(owner, relation as Context.SelectRelation);
          }
          break;
        case Context.Relation.RelationTypes.Assist: // かな漢字補助
          {
            // かな漢字補助定義ダイアログを表示する
            AssistDialog frmAssistRelation = new AssistDialog(relation.HomeContext);
            result = frmAssistRelation.ShowEditor(owner, relation as Context.AssistRelation);
          }
          break;
        // Transcription relations are edited in a ContextLinker, not in a dialog class named for
        // the relation type.
        case Context.Relation.RelationTypes.Transcription: // 転記
          {
            // 転記定義ダイアログを表示する
            ContextLinker frmTranscriptRelation = new ContextLinker(relation.HomeContext);
            result = frmTranscriptRelation.ShowEditor(owner, relation as Context.TranscriptRelation);
          }
          break;
      }
      return result;
    }

    /// <summary>
    /// 関係定義ダイアログ表示処理(要素が関係のとき)
    /// </summary>
    /// <param name="target">対象要素</param>
    /// <param name="owner">親ウィンドウ</param>
    /// <returns>true:OK / false:キャンセル、または関係でない要素</returns>
    internal bool DispatchRelation(IContexerDeclaration target, Form owner)
    {
      // Any declaration that is not a Relation becomes null here, so non-relation elements return
      // false without opening a dialog.
      Context.Relation relation = target as Context.Relation;
      if (relation == null)
        return false;
      // Delegates to the overload that switches on RelationType, so both entry points share one
      // dispatch.
      return DispatchRelation(relation, owner);
    }

    /// <summary>
    /// リボンバーの初期化処理
    /// </summary>
    private void BindRibbonEvents()
    {
      #region "ボタンの登録" ============================================================
      // Each unsigned number is the ribbon command ID that links the wrapper to a control in the
      // ribbon markup. Controls kept in fields are read again by other methods; local ones are
      // only given their event handler here.
      RibbonButton btnSave = this.CreateRibbonButton(1001u);
      btnSave.ExecuteEvent += this.OnBeginInvokeA;
      RibbonButton btnSaveAs = this.CreateRibbonButton(1002u);
      btnSaveAs.ExecuteEvent += this.OnSaveAsExecute;
      RibbonButton btnPrint = this.CreateRibbonButton(1003u);
      btnPrint.ExecuteEvent += this.OnPrintExecute;
      RibbonButton btnImportExcetmentDefinition = this.CreateRibbonButton(1010u);
      btnImportExcetmentDefinition.ExecuteEvent += this.OnBeginInvokeB;
      this.importXmlButton = this.CreateRibbonButton(1012u);
      importXmlButton.ExecuteEvent += this.OnBeginInvokeC;
      RibbonButton btnImportGcserXMLFile = this.CreateRibbonButton(1007u);
      btnImportGcserXMLFile.ExecuteEvent += this.OnCloseToMenuClicked;
      RibbonButton btnResetInstance = this.CreateRibbonButton(1004u);
      btnResetInstance.ExecuteEvent += this.OnResetPanelInstanceExecute;
      RibbonButton btnConvertPanelEx = this.CreateRibbonButton(1005u);
      btnConvertPanelEx.ExecuteEvent += this.OnConvertPanelExecute;
      RibbonButton btnEntryComMoon = this.CreateRibbonButton(1006u);
      btnEntryComMoon.ExecuteEvent += this.OnEntryWebSocketExecute;
      this.exitButton = this.CreateRibbonButton(1009u);
      // When a custom product name is set, the exit label and its description are rebuilt from it.
      // For example, a product name X gives 'Xの終了'. Otherwise the markup labels stay.
      if (Startup.IsCustomProductName)
      {
        this.exitButton.Label = Startup.ProductName + "の終了";
        this.exitButton.LabelDescription = Startup.ProductName + "の終了";
      }
      exitButton.ExecuteEvent += this.OnExitExecute;
      this.aboutButton = this.CreateRibbonButton(2401u);
      this.aboutButton.ExecuteEvent += this.OnAboutExecute;
      // The about button gets the same product-name treatment as the exit button, with 'について'
      // appended to the name.
      if (Startup.IsCustomProductName)
      {
        this.aboutButton.Label = Startup.ProductName + "について";
        this.aboutButton.LabelDescription = Startup.ProductName + "について";
      }
      this.anyPanelButton = this.CreateRibbonButton(2402u);
      anyPanelButton.ExecuteEvent += this.OnAnyPanelExecute;
      RibbonButton btnMoonRelatedTransmission = this.CreateRibbonButton(2403u);
      btnMoonRelatedTransmission.ExecuteEvent += this.OnRelatedTransmissionExecute;
      this.relatedTransmissionButton = this.CreateRibbonButton(2404u);
      relatedTransmissionButton.ExecuteEvent += this.OnRelatedDataTransmissionExecute;
      RibbonButton btnConvertSystemForm = this.CreateRibbonButton(8001u);
      btnConvertSystemForm.ExecuteEvent += this.OnConvertSystemFormExecute;
      this.openFileButton = this.CreateRibbonButton(2105u);
      openFileButton.ExecuteEvent += this.OnOpenFileExecute;
      this.writeFileButton = this.CreateRibbonButton(2110u);
      writeFileButton.ExecuteEvent += this.OnWriteFileExecute;
      this.managementFileButton = this.CreateRibbonButton(2106u);
      managementFileButton.ExecuteEvent += this.OnCreateManagementFileExecute;
      this.convertFileButton = this.CreateRibbonButton(2107u);
      convertFileButton.ExecuteEvent += this.OnCreateConvertFileExecute;
      this.tokenSheetButton = this.CreateRibbonButton(2108u);
      tokenSheetButton.ExecuteEvent += this.OnConvertToTokenSheetExecute;
      this.convertXmlButton = this.CreateRibbonButton(2109u);
      convertXmlButton.ExecuteEvent += this.OnConvertXmlFileExecute;
      this.inputSourceButton = this.CreateRibbonButton(2101u);
      inputSourceButton.ExecuteEvent += this.OnInputSourceExecute;
      this.designDocumentButton = this.CreateRibbonButton(2102u);
      designDocumentButton.ExecuteEvent += this.OnWriteDesignDocumentExecute;
      // These four name actions are toggle buttons rather than plain buttons, so they hold a
      // pressed state between clicks.
      this.nameEditToggle = this.CreateRibbonToggleButton(2201u);
      nameEditToggle.ExecuteEvent += this.OnNameEditExecute;
      this.copyNameToggle = this.CreateRibbonToggleButton(2202u);
      copyNameToggle.ExecuteEvent += this.OnCopyNameExecute;
      this.clearNameToggle = this.CreateRibbonToggleButton(2203u);
      clearNameToggle.ExecuteEvent += this.OnClearNameExecute;
      this.otherNameToggle = this.CreateRibbonToggleButton(2214u);
      otherNameToggle.ExecuteEvent += this.OnOtherNameExecute;
      this.switchPaneButton = this.CreateRibbonButton(2204u);
      switchPaneButton.ExecuteEvent += this.OnSwitchPaneExecute;
      this.backButton = this.CreateRibbonButton(2205u);
      backButton.ExecuteEvent += this.OnBackExecute;
      this.fontSizeCombo = this.CreateRibbonComboBox(2209u);
      // RepresentativeString only sets how wide the combo is drawn, using the sample text; it is
      // not added as an item.
      fontSizeCombo.RepresentativeString = "XXXXX";
      fontSizeCombo.ItemsSourceReady += this.OnFontSizeItemsReady;
      // The items handler is called once directly, so the size list is filled at binding time and
      // not only when the ribbon first raises ItemsSourceReady. The subscription above handles
      // later requests.
      this.OnFontSizeItemsReady(this.fontSizeCombo, EventArgs.Empty);
      fontSizeCombo.ExecuteEvent += this.OnFontSizeExecute;

      this.changeNameButton = this.CreateRibbonButton(2210u);
      changeNameButton.ExecuteEvent += this.OnChangeNameExecute;
      this.developModeToggle = this.CreateRibbonToggleButton(2212u);
      developModeToggle.ExecuteEvent += this.OnDevelopModeToggleExecute;
      this.changeEntryButton = this.CreateRibbonButton(2213u);
      changeEntryButton.ExecuteEvent += this.OnChangeEntryExecute;

      // The panel gallery is constructed directly instead of through a Create helper. Its gallery
      // pick and quitPanelButton both run OnQuitPanelExecute, so that handler is reached from two
      // different controls.
      this.panelGallery = new RibbonSplitButtonGallery(this.ribbon, 2501u);
      panelGallery.CategoriesReady += this.OnPanelCategoriesReady;
      panelGallery.ItemsSourceReady += this.OnPanelItemsReady;
      panelGallery.ExecuteEvent += this.OnQuitPanelExecute;
      this.quitPanelButton = this.CreateRibbonButton(2211u);
      quitPanelButton.ExecuteEvent += this.OnQuitPanelExecute;
      this.editModeButton = this.CreateRibbonButton(8002u);
      editModeButton.ExecuteEvent += this.OnEditModeExecute;
      this.testButton = this.CreateRibbonButton(8003u);
      testButton.ExecuteEvent += this.OnTestExecute;
      // The tab is only wrapped here and stored; no event is attached to it.
      this.contextViewTab = this.CreateRibbonTab(2003u);
      this.upperCaseButton = this.CreateRibbonButton(2301u);
      upperCaseButton.ExecuteEvent += this.OnUpperCaseExecute;
      this.lowerCaseButton = this.CreateRibbonButton(2302u);
      lowerCaseButton.ExecuteEvent += this.OnLowerCaseExecute;
      this.hiraganaButton = this.CreateRibbonButton(2303u);
      hiraganaButton.ExecuteEvent += this.OnHiraganaExecute;
      this.wideAlphanumericButton = this.CreateRibbonButton(2304u);
      wideAlphanumericButton.ExecuteEvent += this.OnWideAlphanumericExecute;
      this.narrowAlphanumericButton = this.CreateRibbonButton(2305u);
      narrowAlphanumericButton.ExecuteEvent += this.OnNarrowAlphanumericExecute;
      this.katakanaButton = this.CreateRibbonButton(2313u);
      katakanaButton.ExecuteEvent += this.OnKatakanaExecute;

      this.narrowSymbolButton = this.CreateRibbonButton(2312u);
      narrowSymbolButton.ExecuteEvent += this.OnNarrowSymbolExecute;
      this.shiftTabButton = this.CreateRibbonButton(2317u);
      shiftTabButton.ExecuteEvent += this.OnShiftTabExecute;
      this.tabButton = this.CreateRibbonButton(2316u);
      // The tab button's execute event is wired to RunAppTests.
      tabButton.ExecuteEvent += this.RunAppTests;
      this.endConnectButton = this.CreateRibbonButton(2604u);
      endConnectButton.ExecuteEvent += this.OnEndConnectExecute;
      this.reconnectButton = this.CreateRibbonButton(2605u);
      reconnectButton.ExecuteEvent += this.OnReconnectExecute;
      RibbonButton btnConnectCheck = this.CreateRibbonButton(2606u);
      btnConnectCheck.ExecuteEvent += this.OnConnectCheckExecute;
      RibbonButton btnShowLog = this.CreateRibbonButton(2607u);
      btnShowLog.ExecuteEvent += this.OnShowLogExecute;
      RibbonButton btnClearLog = this.CreateRibbonButton(2608u);
      btnClearLog.ExecuteEvent += this.OnClearLogExecute;
      RibbonButton btnClearSubsession = this.CreateRibbonButton(2614u);
      btnClearSubsession.ExecuteEvent += this.OnClearSubsessionExecute;
      // The export gallery and the 2622 button both run OnExportXmlExecute, so one handler serves
      // a gallery pick and a plain button press.
      this.exportXmlGallery = this.CreateRibbonSplitGallery(2602u);
      exportXmlGallery.CategoriesReady += this.OnFilterGalleryLoaded;
      exportXmlGallery.ItemsSourceReady += this.OnPersistenceGalleryLoaded;
      exportXmlGallery.ExecuteEvent += this.OnExportXmlExecute;
      RibbonButton btnViewXMLFileByTextBox = this.CreateRibbonButton(2622u);
      btnViewXMLFileByTextBox.ExecuteEvent += this.OnExportXmlExecute;
      this.importXmlExButton = this.CreateRibbonButton(2603u);
      importXmlExButton.ExecuteEvent += this.OnImportXmlExExecute;
      this.importXmlTextButton = this.CreateRibbonButton(2621u);
      importXmlTextButton.ExecuteEvent += this.OnPanelCommandA;
      this.switchPrinterButton = this.CreateRibbonButton(2306u);
      switchPrinterButton.ExecuteEvent += this.OnSwitchPrinterExecute;
      this.searchNextButton = this.CreateRibbonButton(2307u);
      searchNextButton.ExecuteEvent += this.OnSearchNextExecute;
      this.selectNextButton = this.CreateRibbonButton(2308u);
      selectNextButton.ExecuteEvent += this.OnSelectNextExecute;
      this.backwardInputButton = this.CreateRibbonButton(2314u);
      backwardInputButton.ExecuteEvent += this.OnPanelCommandB;
      this.forwardInputButton = this.CreateRibbonButton(2315u);
      forwardInputButton.ExecuteEvent += this.OnPanelCommandC;
      this.moveCursorButton = this.CreateRibbonButton(2318u);
      moveCursorButton.ExecuteEvent += this.OnPanelCommandD;
      this.editMiniButton = this.CreateRibbonButton(2309u);
      editMiniButton.ExecuteEvent += this.OnEditMiniExecute;
      this.currentFolderButton = this.CreateRibbonButton(2310u);
      currentFolderButton.ExecuteEvent += this.OnCurrentFolderExecute;
      this.transferFileButton = this.CreateRibbonButton(2311u);
      transferFileButton.ExecuteEvent += this.OnTransferFileExecute;
      this.receivedDataButton = this.CreateRibbonButton(2618u);
      receivedDataButton.ExecuteEvent += this.OnReceivedDataExecute;
      this.moveFileButton = this.CreateRibbonButton(2619u);
      moveFileButton.ExecuteEvent += this.OnMoveFileExecute;
      this.reverseFileButton = this.CreateRibbonButton(2620u);
      reverseFileButton.ExecuteEvent += this.OnReverseFileExecute;
      // Tab groups are only created here. Their ContextAvailable state is switched later, as
      // RefreshContextState does for panelNaviTabGroup.
      this.fixedSettingTabGroup = new RibbonTabGroup(this.ribbon, 2616u);
      this.groupDisplayButton = this.CreateRibbonButton(2610u);
      groupDisplayButton.ExecuteEvent += this.OnGroupDisplayExecute;
      this.fixedKeyButton = this.CreateRibbonButton(2611u);
      fixedKeyButton.ExecuteEvent += this.OnFixedKeyExecute;
      this.fontCombo = this.CreateRibbonComboBox(1215u);
      fontCombo.RepresentativeString = "XXXXXXX";
      fontCombo.ItemsSourceReady += this.OnFontItemsReady;
      // The two zoom check boxes get no execute handler in this method; only their wrappers are
      // kept in fields.
      this.zoomCheckBox = this.CreateRibbonCheckBox(2624u);
      this.widthZoomCheckBox = this.CreateRibbonCheckBox(2625u);
      this.storeValueButton = this.CreateRibbonButton(2626u);
      storeValueButton.ExecuteEvent += this.OnStoreValueExecute;
      this.optionToggle = this.CreateRibbonToggleButton(2601u);
      optionToggle.ExecuteEvent += this.OnOptionExecute;
      // Each split gallery pairs a categories handler with an items handler. The categories
      // handler rebuilds the dictionary that the items handler indexes into, so the items handler
      // cannot run correctly against an unfilled dictionary.
      this.fontGroupGallery = this.CreateRibbonSplitGallery(2701u);
      fontGroupGallery.CategoriesReady += this.PopulateConnectionCategories;
      fontGroupGallery.ItemsSourceReady += this.PopulateFrameItems;
      fontGroupGallery.ExecuteEvent += this.OnFontGroupExecute;
      this.fontGallery = this.CreateRibbonSplitGallery(2702u);
      fontGallery.CategoriesReady += this.PopulateContextCategories;
      fontGallery.ItemsSourceReady += this.PopulateContextItems;
      fontGallery.ExecuteEvent += this.OnFontExecute;
      this.panelFontGallery = this.CreateRibbonSplitGallery(2703u);
      panelFontGallery.CategoriesReady += this.PopulateSecondaryCategories;
      panelFontGallery.ItemsSourceReady += this.PopulateSecondaryItems;
      panelFontGallery.ExecuteEvent += this.OnPanelFontExecute;
      this.menuGallery = new RibbonInRibbonGallery(this.ribbon, 2704u);
      menuGallery.CategoriesReady += this.PopulateUserCommandCategories;
      menuGallery.ItemsSourceReady += this.PopulateUserCommandItems;
      menuGallery.ExecuteEvent += this.OnUserCommandExecute;
      RibbonButton btnTabCustomize = this.CreateRibbonButton(2801u);
      btnTabCustomize.ExecuteEvent += this.OnCollectGarbage;
      RibbonButton btnChangeTestModeEx_1 = this.CreateRibbonButton(2802u);
      btnChangeTestModeEx_1.ExecuteEvent += this.OnTestModeExecute;
      RibbonButton btnChangeTestModeEx_2 = this.CreateRibbonButton(2803u);
      btnChangeTestModeEx_2.ExecuteEvent += this.OnUsageModeExecute;
      RibbonButton btnChangeDefaultModeEx = this.CreateRibbonButton(2804u);
      // These buttons are enabled or disabled once from Startup feature flags at binding time;
      // this method does not check the flags again later.
      btnChangeDefaultModeEx.Enabled = Startup.HasBaseFeature;
      btnChangeDefaultModeEx.ExecuteEvent += this.OpenRdbConnection;
      RibbonButton btnChangeStandardModeEx = this.CreateRibbonButton(2805u);
      btnChangeStandardModeEx.Enabled = Startup.HasExtendedFeature;
      btnChangeStandardModeEx.ExecuteEvent += this.OpenAwkvsConnection;
      this.menuModeButton = this.CreateRibbonButton(2810u);
      menuModeButton.ExecuteEvent += this.OnMenuModeExecute;
      this.developModeButton = this.CreateRibbonButton(2811u);
      // The develop-mode button follows the same extended-feature flag as the standard-mode button
      // above.
      developModeButton.Enabled = Startup.HasExtendedFeature;
      developModeButton.ExecuteEvent += this.OnDevelopModeExecute;
      RibbonButton btnChangeDebugEx = this.CreateRibbonButton(2806u);
      btnChangeDebugEx.ExecuteEvent += this.OnDebugModeExecute;
      RibbonButton btnChangeTestCaseEx = this.CreateRibbonButton(2807u);
      btnChangeTestCaseEx.ExecuteEvent += this.ExportToExcel;
      RibbonButton btnChangeCustom1ModeEx = this.CreateRibbonButton(2808u);
      btnChangeCustom1ModeEx.ExecuteEvent += this.OpenXmlFile;
      RibbonButton btnChangeCustom2ModeEx = this.CreateRibbonButton(2809u);
      btnChangeCustom2ModeEx.ExecuteEvent += this.OnCustomMode2Execute;
      RibbonButton btnChangeIPSModeEx = this.CreateRibbonButton(2812u);
      btnChangeIPSModeEx.ExecuteEvent += this.OnProgressModeExecute;
      this.panelNaviTabGroup = new RibbonTabGroup(this.ribbon, 1101u);
      this.systemTrendsTabGroup = new RibbonTabGroup(this.ribbon, 1103u);
      this.fontSetTabGroup = new RibbonTabGroup(this.ribbon, 3100u);
      this.languageCombo = this.CreateRibbonComboBox(3141u);
      languageCombo.RepresentativeString = "XXXXXXXXXXXXXX";
      languageCombo.ItemsSourceReady += this.OnLanguageItemsReady;
      languageCombo.ExecuteEvent += this.OnLanguageExecute;
      this.helpButton = this.CreateRibbonButton(3144u);
      helpButton.ExecuteEvent += this.OnHelpExecute;
      this.secondaryHelpButton = this.CreateRibbonButton(3142u);
      secondaryHelpButton.ExecuteEvent += this.OnSecondaryHelpExecute;
      this.fontSetCheckBox1 = this.CreateRibbonCheckBox(3111u);
      fontSetCheckBox1.ExecuteEvent += this.OnFontSet1Execute;
      this.fontSetCheckBox2 = this.CreateRibbonCheckBox(3112u);
      fontSetCheckBox2.ExecuteEvent += this.OnFontSet2Execute;
      this.fontSetCheckBox3 = this.CreateRibbonCheckBox(3121u);
      fontSetCheckBox3.ExecuteEvent += this.OnFontSet3Execute;
      this.fontSetCheckBox4 = this.CreateRibbonCheckBox(3122u);
      fontSetCheckBox4.ExecuteEvent += this.OnFontSet4Execute;
      this.fontSetCheckBox5 = this.CreateRibbonCheckBox(3131u);
      fontSetCheckBox5.ExecuteEvent += this.OnFontSet5Execute;
      this.fontSetCheckBox6 = this.CreateRibbonCheckBox(3132u);
      fontSetCheckBox6.ExecuteEvent += this.OnFontSet6Execute;
      this.fontSetCheckBox7 = this.CreateRibbonCheckBox(3133u);
      fontSetCheckBox7.ExecuteEvent += this.OnFontSet7Execute;
      this.fontSetCheckBox8 = this.CreateRibbonCheckBox(3134u);
      fontSetCheckBox8.ExecuteEvent += this.OnFontSet8Execute;
      this.fontSetCheckBox9 = this.CreateRibbonCheckBox(3135u);
      fontSetCheckBox9.ExecuteEvent += this.OnFontSet9Execute;
      this.webNaviTabGroup = new RibbonTabGroup(this.ribbon, 1105u);
      this.upMessageButton = this.CreateRibbonButton(3205u);
      upMessageButton.ExecuteEvent += this.OnUpMessageExecute;
      this.downMessageButton = this.CreateRibbonButton(3206u);
      downMessageButton.ExecuteEvent += this.OnDownMessageExecute;
      this.envVariableCombo = this.CreateRibbonComboBox(3217u);
      envVariableCombo.RepresentativeString = "XXXXXXXXXXXX";
      envVariableCombo.ItemsSourceReady += this.OnEnvVariableItemsReady;
      envVariableCombo.ExecuteEvent += this.OnEnvVariableExecute;
      this.procLayoutPicker = this.CreateRibbonColorPicker(3202u);
      procLayoutPicker.ExecuteEvent += this.OnProcLayoutExecute;
      this.menuLayoutPicker = this.CreateRibbonColorPicker(3203u);
      menuLayoutPicker.ExecuteEvent += this.OnMenuLayoutExecute;
      this.singleLayoutPicker = this.CreateRibbonColorPicker(3204u);
      singleLayoutPicker.ExecuteEvent += this.OnSingleLayoutExecute;
      // These four galleries only supply items here; no ExecuteEvent is attached to them in this
      // method.
      this.transactionLimitGallery = this.CreateRibbonSplitGallery(3213u);
      transactionLimitGallery.ItemsSourceReady += this.OnTransactionLimitItemsReady;
      this.infoSourceGallery = this.CreateRibbonSplitGallery(3214u);
      infoSourceGallery.ItemsSourceReady += this.OnInfoSourceItemsReady;
      this.transactionModeGallery = this.CreateRibbonSplitGallery(3209u);
      transactionModeGallery.ItemsSourceReady += this.OnTransactionModeItemsReady;
      this.transactionProcessorGallery = this.CreateRibbonSplitGallery(3210u);
      transactionProcessorGallery.ItemsSourceReady += this.OnTransactionProcessorItemsReady;

      // The layout pallet gallery gets items and an execute handler but no categories handler, so
      // its items carry no category grouping from this file.
      this.layoutPalletGallery = new RibbonInRibbonGallery(this.ribbon, 3215u);
      layoutPalletGallery.ItemsSourceReady += this.OnLayoutPalletItemsReady;
      layoutPalletGallery.ExecuteEvent += this.OnLayoutPalletExecute;

      this.logDeleteButton = this.CreateRibbonButton(3221u);
      logDeleteButton.ExecuteEvent += this.OnLogDeleteExecute;
      this.debugFlagButton = this.CreateRibbonButton(3009u);
      // The Tag carries the command that OnCommandButtonExecute casts back and forwards to the
      // active view.
      debugFlagButton.Tag = CommandId.DebugAll;
      debugFlagButton.ExecuteEvent += this.OnCommandButtonExecute;
      #endregion
    }

    /// <summary>
    /// ファイルからイメージの読込
    /// </summary>
    /// <param name="sFile">ファイル名</param>
    static internal System.Drawing.Image LoadImageFile(string sFile)
    {
      System.Drawing.Image result;
      // The whole file is read into a byte array first, so the file on disk is no longer held once
      // ReadAllBytes returns. FromStream is asked to apply embedded color management and to
      // validate the data, so a bad image raises an exception here rather than on first draw.
      MemoryStream mmsIn = new MemoryStream(File.ReadAllBytes(sFile));
      {
        // The stream is left open because GDI+ may read from the stream for the image's whole
        // lifetime.
        result = System.Drawing.Image.FromStream(mmsIn, true, true);
        // The source path is stored in the image's Tag alongside the image.
        result.Tag = sFile;
      }
      return result;
    }

    /// <summary>
    /// タブの作成
    /// </summary>
    /// <param name="nPtr">nPtr</param>
    private RibbonTab CreateRibbonTab(uint nPtr)
    {
      // Only wraps a tab for the given command ID; no handler is attached.
      RibbonTab objRibbonTab = new RibbonTab(this.ribbon, nPtr);
      return objRibbonTab;
    }

    /// <summary>
    /// カスタムデバック用タグ
    /// </summary>
    /// <param name="sender">sender</param>
    /// <param name="e">e</param>
    private void OnCommandButtonExecute(object sender, ExecuteEventArgs e)
    {
      // The Tag is cast to CommandId without a check, so only buttons whose Tag holds a CommandId
      // may use this handler. In this file that is debugFlagButton.
      RibbonButton ctl = sender as RibbonButton;
      AddinView objHost = this.GetActiveView();
      // Nothing happens when there is no active view.
      if (objHost == null)
      {
        return;
      }
      // The command is forwarded to whichever view GetActiveView returns at click time.
      objHost.ExecuteCommand((CommandId)ctl.Tag);
    }

    /// <summary>
    /// フォント群選択
    /// </summary>
    /// <param name="sender">sender</param>
    /// <param name="e">e</param>
    private void PopulateConnectionCategories(object sender, EventArgs e)
    {
      // ソース
      IUICollection items = this.fontGroupGallery.Categories;
      // クリア
      items.Clear();
      // フォント群
      this.frameCategoryIds.Clear();
      // IDs start at 1 with the fixed '業務' category, then count up per script group. For example,
      // groups A and B become 2 and 3. A repeated group name adds a second category entry, but the
      // dictionary keeps the later ID.
      uint uIndex = 1;
      this.frameCategoryIds["業務"] = uIndex;
      items.Add(new GalleryItemPropertySet { Label = "業務", CategoryID = uIndex++ });
      foreach (Category grp in this.Project.scripts)
      {
        this.frameCategoryIds[grp.Name] = uIndex;
        items.Add(new GalleryItemPropertySet { Label = grp.Name, CategoryID = uIndex++ });
      }
    }

    /// <summary>
    /// フォント群選択
    /// </summary>
    /// <param name="sender">sender</param>
    /// <param name="e">e</param>
    private void PopulateFrameItems(object sender, EventArgs e)
    {
      // ソース
      IUICollection items = this.fontGroupGallery.ItemsSource;
      if (items == null)
      {
        return;
      }
      // クリア
      items.Clear();
      // フォント群
      foreach (Frame frame in this.Project.FrameList)
      {
        // A frame is listed only when it has at least one context, is active and passes IsValid. A
        // frame with no group, or a group without a category, is still listed but keeps the
        // default category ID.
        if (frame.ContextCount > 0 && frame.IsActive && frame.IsValid())
        {
          GalleryItemPropertySet set = new GalleryItemPropertySet { Label = frame.Id, Tag = frame };
          uint nIndex;
          if (frame.Group != null && this.frameCategoryIds.TryGetValue(frame.Group.Name, out nIndex))
          {
            set.CategoryID = nIndex;
          }
          items.Add(set);
        }
      }
    }

    /// <summary>
    /// フォント群選択
    /// </summary>
    /// <param name="sender">sender</param>
    /// <param name="e">e</param>
    private void PopulateContextCategories(object sender, EventArgs e)
    {
      // ソース
      IUICollection items = this.fontGallery.Categories;
      if (items == null)
      {
        return;
      }
      // クリア
      items.Clear();
      // フォント群
      this.connectionCategoryIds.Clear();
      // One category is made per distinct PersistenceName, in the order first seen, and is labeled
      // with the display name of the first context that has it. For example, contexts on P, Q, P
      // give P=1 and Q=2.
      uint uIndex = 1;
      foreach (Context cxt in this.connectionContexts.Values)
      {
        string sName = cxt.Connection.PersistenceName;
        if (!this.connectionCategoryIds.ContainsKey(sName))
        {
          this.connectionCategoryIds[sName] = uIndex;
          items.Add(new GalleryItemPropertySet { Label = cxt.Connection.Persistence.DisplayName, CategoryID = uIndex++ });
        }
      }
    }

    /// <summary>
    /// フォント群選択
    /// </summary>
    /// <param name="sender">sender</param>
    /// <param name="e">e</param>
    private void PopulateContextItems(object sender, EventArgs e)
    {
      // ソース
      IUICollection items = this.fontGallery.ItemsSource;
      if (items == null)
      {
        return;
      }
      // クリア
      items.Clear();
      // フォント群
      foreach (Context cxt in this.connectionContexts.Values)
      {
        // The indexer throws KeyNotFoundException for a persistence name with no category, so
        // PopulateContextCategories must have run over the same connectionContexts first.
        items.Add(new GalleryItemPropertySet { Label = cxt.Id, CategoryID = this.connectionCategoryIds[cxt.Connection.PersistenceName], Tag = cxt });
      }
      // 利用可否
      this.fontGallery.Enabled = (this.GetItemCount(items) != 0);
    }

    /// <summary>
    /// カウントの取得
    /// </summary>
    /// <param name="items">items</param>
    private uint GetItemCount(IUICollection items)
    {
      uint nCount;
      // IUICollection reports its size through an out parameter; this helper turns that into a
      // return value.
      items.GetCount(out nCount);
      return nCount;
    }

    /// <summary>
    /// パネルフォントグループ
    /// </summary>
    /// <param name="sender">sender</param>
    /// <param name="e">e</param>
    private void PopulateSecondaryCategories(object sender, EventArgs e)
    {
      // ソース
      IUICollection items = this.panelFontGallery.Categories;
      if (items == null)
      {
        return;
      }
      // クリア
      items.Clear();
      // フォント群
      this.descriptionCategoryIds.Clear();
      // Categories are keyed and labeled by DescriptionText, so panel contexts that share a
      // description fall under one category with IDs counted from 1.
      uint uIndex = 1;
      foreach (Context cxt in this.panelContexts.Values)
      {
        string sName = cxt.DescriptionText;
        if (!this.descriptionCategoryIds.ContainsKey(sName))
        {
          this.descriptionCategoryIds[sName] = uIndex;
          items.Add(new GalleryItemPropertySet { Label = sName, CategoryID = uIndex++ });
        }
      }
    }

    /// <summary>
    /// パネルフォントグループ
    /// </summary>
    /// <param name="sender">sender</param>
    /// <param name="e">e</param>
    private void PopulateSecondaryItems(object sender, EventArgs e)
    {
      // ソース
      IUICollection items = this.panelFontGallery.ItemsSource;
      if (items == null)
      {
        return;
      }
      // クリア
      items.Clear();
      // フォント群
      foreach (Context cxt in this.panelContexts.Values)
      {
        string sName = cxt.DescriptionText;
        // As with connection items, the lookup throws for a description that has no category, so
        // the matching categories handler must run first over the same panelContexts.
        items.Add(new GalleryItemPropertySet { Label = cxt.Id, CategoryID = this.descriptionCategoryIds[sName], Tag = cxt });
      }
      // 利用可否
      this.panelFontGallery.Enabled = (this.GetItemCount(items) != 0);
    }

    /// <summary>
    /// メニュー編集グループ
    /// </summary>
    /// <param name="sender">sender</param>
    /// <param name="e">e</param>
    private void PopulateUserCommandCategories(object sender, EventArgs e)
    {
      // ソース
      IUICollection items = this.menuGallery.Categories;
      if (items == null)
      {
        return;
      }
      // クリア
      items.Clear();
      // コマンドボタン割当
      this.placeCategoryIds.Clear();
      // Only commands that show a button count. Each distinct PlaceTypeName gets the next ID, and
      // its label comes from PlaceType; a place type outside the three cases still gets a
      // category, but with no label.
      uint u = 1;
      foreach (UserCommand cmd in this.Project.userCommands)
      {
        if (cmd.ShowButton)
        {
          string sName = cmd.PlaceTypeName;
          if (!this.placeCategoryIds.ContainsKey(sName))
          {
            this.placeCategoryIds[sName] = u;
            GalleryItemPropertySet set = new GalleryItemPropertySet { CategoryID = u++ };
            switch (cmd.PlaceType)
            {
              case UserCommand.CommandButtonPlaceType.Panel:
                set.Label = "パネル";
                break;
              case UserCommand.CommandButtonPlaceType.Sheet:
                set.Label = "シート";
                break;
              case UserCommand.CommandButtonPlaceType.AllSheet:
                set.Label = "すべてのシート";
                break;
            }
            items.Add(set);
          }
        }
      }
    }

    /// <summary>
    /// メニュー編集グループ
    /// </summary>
    /// <param name="sender">sender</param>
    /// <param name="e">e</param>
    private void PopulateUserCommandItems(object sender, EventArgs e)
    {
      // ソース
      IUICollection items = this.menuGallery.ItemsSource;
      if (items == null)
      {
        return;
      }
      // クリア
      items.Clear();
      // コマンドボタン割当
      foreach (UserCommand cmd in this.Project.userCommands)
      {
        if (cmd.ShowButton)
        {
          // Hidden commands are skipped here just as in the categories step, so every
          // PlaceTypeName looked up was registered there, provided userCommands did not change
          // between the two calls.
          GalleryItemPropertySet set = new GalleryItemPropertySet { Label = cmd.ButtonText, Tag = cmd, CategoryID = this.placeCategoryIds[cmd.PlaceTypeName] };
          items.Add(set);
        }
      }
    }

    /// <summary>
    /// メニュー編集
    /// </summary>
    /// <param name="sender">sender</param>
    /// <param name="e">e</param>
    private void OnUserCommandExecute(object sender, ExecuteEventArgs e)
    {
      // When the execution properties are not a gallery item set, nothing is run.
      GalleryItemPropertySet set = e.CommandExecutionProperties as GalleryItemPropertySet;
      if (set == null)
      {
        return;
      }
      // The Tag is cast without a check, so each item in this gallery must carry a UserCommand,
      // which PopulateUserCommandItems provides.
      UserCommand cmd = (UserCommand)set.Tag;
      this.userCommandService.ExecuteCommand(cmd);
      // 変更によるリセット
      this.menuGallery.SelectedItem = uint.MaxValue;
      this.menuGallery.RefreshGallery();
    }

    /// <summary>
    /// パネル関連表示の更新
    /// </summary>
    internal void RefreshContextState()
    {
      if (this.isNaviMode)
      {
        // In navigation mode, the panel navigation group is switched on only from NotAvailable; a
        // group that is already Available or Active is left as it is.
        if (this.panelNaviTabGroup.ContextAvailable == ContextAvailability.NotAvailable)
        {
          // 文脈的に利用可能な場合
          this.panelNaviTabGroup.ContextAvailable = ContextAvailability.Active;
        }
      }
      Context cxt = this.Project.SelectedContext;
      // Only a selected context of type Panel enables the panel commands. A null selection or any
      // other type disables them and resets panel state; for example, selecting a Connect context
      // turns off reverseFileButton.
      bool bContextEnable = cxt == null ? false : cxt.ContextType == Context.UseType.Panel;
      // The option toggle also needs the form to be Designable, so it can be off even when a panel
      // is selected.
      this.optionToggle.Enabled = this.Designable && bContextEnable;
      this.reverseFileButton.Enabled = bContextEnable;
      if (!bContextEnable)
      {
        this.ResetPanelState();
      }
      // The controller refresh runs last, after the enabled states and any panel reset have been
      // applied.
      this.ribbonController.RefreshFromContext();
    }

    /// <summary>
    /// エンティティ情報の更新
    /// </summary>
    internal void RefreshSpecEntities()
    {
      foreach (Entity ent in this.Project.EntityList)
      {
        // Only SpecEntity instances are touched, each in the order refresh, invalidate index, then
        // regenerate elements. Other entity types are skipped.
        if (ent is SpecEntity)
        {
          (ent as SpecEntity).Refresh();
          ent.InvalidateIndex();
          ent.GenerateElements();
        }
      }
    }

    /// <summary>
    /// サービスの登録（タイプ）
    /// </summary>
    /// <typeparam name="T0">T0</typeparam>
    /// <param name="obj">obj</param>
    internal void RegisterService<T0>(IAddinHost obj)
    {
      // Dictionary.Add throws ArgumentException when the same type is registered twice, so each
      // key type holds exactly one service.
      this.addinHostMap.Add(typeof(T0), obj);
    }

    /// <summary>
    /// サービスの取得（タイプ）
    /// </summary>
    /// <typeparam name="T">T</typeparam>
    public T GetService<T>()
      where
        T : IAddinHost
    {
      IAddinHost obj;
      // An exact match on the requested type as registration key is tried first.
      if (this.addinHostMap.TryGetValue(typeof(T), out obj))
      {
        return (T)obj;
      }
      // 実装型での検索
      foreach (KeyValuePair<Type, IAddinHost> pair in this.addinHostMap)
      {
        if (pair.Value is T)
        {
          return (T)pair.Value;
        }
      }
      // When nothing matches, default(T) is returned, which is null for class and interface types.
      return default(T);
    }

    /// <summary>
    /// サービスの取得（名前）
    /// </summary>
    /// <param name="name">Name</param>
    /// <returns>サービスのホストインターフェース</returns>
    internal IAddinHost GetService(string name)
    {
      foreach (KeyValuePair<Type, IAddinHost> pair in this.addinHostMap)
      {
        // A service matches when the short name of its registration type or of its runtime type
        // equals name exactly. Namespaces are ignored, so if two types share a short name, the
        // first one enumerated wins.
        if (pair.Key.Name == name)
        {
          return pair.Value;
        }
        if (pair.Value.GetType().Name == name)
        {
          return pair.Value;
        }
      }
      // null means no registered service matched either name.
      return null;
    }

    /// <summary>
    /// XMLファイルからのインポート
    /// </summary>
    /// <param name="path"></param>
    internal void ImportXmlFile(string path)
    {
      // 存在チェック
      if (File.Exists(path))
      {
        // フルパス
        string sName = Path.GetFileNameWithoutExtension(path);
        // AppFullPath becomes the file's folder joined with its name minus the extension. For
        // example, data\sample.xml gives data\sample.
        this.Project.AppFullPath = Path.Combine(Path.GetDirectoryName(path), sName);
        // 読み込み
        this.SetWating(true);
        // The read goes through the XmlDataPersistence that dataManager finds, with this.Project
        // passed as the target of the read.
        this.dataManager.FindPersistence<XmlDataPersistence>().Read(path, this.Project);
        this.SetWating(false);
        this.loggingService.Success("XMLファイルからのインポートが完了しました。");
        // タイトルバー表示の更新
        this.RefreshTitle();
      }
      // The view and title are refreshed even when the file does not exist, in which case nothing
      // was read.
      this.RefreshView();
      //表示の更新
      this.RefreshTitle();
    }

    /// <summary>
    /// XMLファイルへの出力
    /// </summary>
    internal void ExportXmlFile()
    {
      // The selection dialog offers Panel contexts only.
      ContextSelectForm dlg = new ContextSelectForm(this.Project, Context.UseType.Panel);
      dlg.Text = "XMLファイル出力";
      if (dlg.ShowDialog() == DialogResult.OK)
      {
        // 選択された対象
        List<Context> sels = dlg.SelectedContexts;
        if (sels.Count > 0)
        {
          // 出力
          this.dataManager.FindPersistence<XmlDataPersistence>().Write(this.Project.XmlPath, sels, this.Project);
          Startup.ShowInformation((LocalizedMessage)"XMLファイルへ出力しました。", dlg.Text);
          this.loggingService.Success("XMLファイルへの出力しました。場所:" + this.Project.XmlPath);
        }
      }
      //表示の更新
      this.RefreshTitle();
    }

    /// <summary>
    /// メッセージ情報のインポート
    /// </summary>
    private void TryLoadCache()
    {
      // Loading happens only for offline projects with a non-empty CachePath; otherwise the method
      // returns before setting the waiting state.
      if (!this.Project.IsOffline)
      {
        return;
      }
      if (string.IsNullOrEmpty(this.Project.CachePath))
      {
        return;
      }
      this.SetWating(true);
      // Any exception from loading is caught and dropped, leaving the project as far as the load
      // got. The finally block clears the waiting state on every path.
      try
      {
        CacheManager cacheManager = new CacheManager(this.Project);
        cacheManager.Load(this.Project.CachePath, true);
      }
      catch
      {
        // 情報が異常なら、外す。
      }
      finally
      {
        this.SetWating(false);
      }
    }

    /// <summary>
    /// メッセージ情報のインポート
    /// </summary>
    private void LoadCache()
    {
      if (!this.Project.IsOffline)
      {
        return;
      }
      // CachePath itself is loaded with false when it exists. Otherwise the same name with the
      // extension changed to cache is tried with true; for example, proj.dat becomes proj.cache.
      // When neither file exists, nothing is loaded.
      if (File.Exists(this.Project.CachePath))
      {
        this.SetWating(true);
        CacheManager cacheManager = new CacheManager(this.Project);
        cacheManager.Load(this.Project.CachePath, false);
        this.SetWating(false);
      }
      else
      {
        // ファイル名を作る。
        string sFile = Path.ChangeExtension(this.Project.CachePath, "cache");
        if (File.Exists(sFile))
        {
          // 情報を再取得する。
          this.SetWating(true);
          CacheManager cacheManager = new CacheManager(this.Project);
          cacheManager.Load(sFile, true);
          this.SetWating(false);
        }
      }
    }

    /// <summary>
    /// スキャンの要求
    /// </summary>
    /// <param name="vals">vals</param>
    internal void CloseConnections(params Context.ConnectionClass.InputType[] vals)
    {
      // Only Connect contexts are scanned. An empty vals matches all of them; otherwise a context
      // matches when its PersistenceInputType equals one of vals, and each match has TryRead
      // called. For example, calling with no arguments reads every connection.
      foreach (Context cxt in this.Project.ContextClassList)
      {
        if (cxt.ContextType == Context.UseType.Connect)
        {
          Context.ConnectionClass obj = cxt.Connection;
          // bHit starts true only for an empty filter, so any given value narrows the set to
          // listed input types.
          bool bHit = vals.Length == 0;
          foreach (Context.ConnectionClass.InputType val in vals)
          {
            if (val == obj.PersistenceInputType)
            {
              bHit = true;
              break;
            }
          }
          if (bHit)
          {
            obj.TryRead();
          }
        }
      }
    }

    /// <summary>
    /// コネクトのデータ更新確認
    /// </summary>
    /// <param name="vals">vals</param>
    internal void OpenConnections(params Context.ConnectionClass.InputType[] vals)
    {
      // Uses the same filter as CloseConnections: an empty vals matches every Connect context.
      // Here each match has TryWrite called instead of TryRead.
      foreach (Context cxt in this.Project.ContextClassList)
      {
        if (cxt.ContextType == Context.UseType.Connect)
        {
          Context.ConnectionClass obj = cxt.Connection;
          bool bHit = vals.Length == 0;
          foreach (Context.ConnectionClass.InputType val in vals)
          {
            if (val == obj.PersistenceInputType)
            {
              bHit = true;
              break;
            }
          }
          if (bHit)
          {
            obj.TryWrite();
          }
        }
      }
    }

    /// <summary>
    /// メッセージタイトル
    /// </summary>
    public string MessageTitle
    {
      get
      {
        // The title is computed by GetMessageTitle on each read; nothing is cached in this
        // property.
        return this.GetMessageTitle();
      }
    }

    /// <summary>
    /// サブセッションのクリア要求
    /// </summary>
    internal bool IsAnyConnectionActive
    {
      get
      {
        // Returns true at the first Connect context whose connection reports IsSynced. It returns
        // false when none does, including when the context list is empty.
        foreach (Context cxt in this.Project.ContextClassList)
        {
          if (cxt.ContextType == Context.UseType.Connect)
          {
            Context.ConnectionClass conn = cxt.Connection;
            if (conn.IsSynced || conn.IsSynced)
            {
              return true;
            }
          }
        }
        return false;
      }
    }

    /// <summary>
    /// アドイン時の上側の高さ
    /// </summary>
    public int TopBarHeight
    {
      get
      {
        // The ribbon height plus a scaled margin, plus the heights of the log and header panels
        // that are visible. For example, a ribbon of 120, a margin of 30, a visible log panel of
        // 100 and a hidden header give 250.
        int Height = this.ribbon.Height + ScaleValue(30);
        if (this.logPanel.Visible)
        {
          Height += this.logPanel.Height;
        }
        if (this.headerPanel.Visible)
        {
          Height += this.headerPanel.Height;
        }
        return Height;
      }
    }

    /// <summary>
    /// サイドバー表示
    /// </summary>
    /// <param name="ctl"></param>
    internal void ShowInContentArea(Control ctl)
    {
      // Filling the side bar makes ctl take the whole panel area.
      ctl.Dock = DockStyle.Fill;
      // Clear removes earlier side-bar controls without disposing them, so the side bar then holds
      // only ctl and the removed controls stay with whoever created them.
      this.sideBarPanel.Controls.Clear();
      this.sideBarPanel.Controls.Add(ctl);
      // The side pane is made visible before ctl is shown, so the control appears inside a pane
      // that is already on screen.
      this.SetSidePaneVisible(true);
      ctl.Show();
    }

    /// <summary>
    /// サイドバーロック
    /// </summary>
    public bool LockSideBar
    {
      get
      {
        // The lock state is exposed read-only; this property has no setter.
        return this.sideBarLocked;
      }
    }
    
  }
}
