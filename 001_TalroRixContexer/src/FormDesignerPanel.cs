/*
 * Hosts the record-entry form for one Context and also serves as the editor for that form's
 * layout. When mainService.IsBusy is false, BuildControls creates or reuses a WinForms control for
 * each layout item. ShowRecord and DisplayFieldValue fill those controls from the selected record,
 * and the Capture/Commit/SaveRecord chain writes edits back. When IsBusy is true, the real
 * controls are hidden and PaintDesign draws every item on the canvas, so the mouse and keyboard
 * handlers can select, drag, resize, align, copy and paste layout items, recording undo actions.
 * Both paths share state through a few fields: editTicket marks pending edits, focusedProperty and
 * lastActiveControl track focus, batchDepth and isBatchUpdating freeze buttons while commands run,
 * and the drag fields live between mouse down, move and up. Background work (saving, image and
 * icon loading) runs in small helper classes that carry their inputs and return to the UI thread
 * through InvokeOnUi.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;

namespace TalroRix.Contexer {
    /// <summary>
    /// A user control that plays two roles for the Context owned by an AddinView: it is the live
    /// entry form and the design canvas for that form. It takes its services from MainForm in the
    /// constructor and reads all layout data from context.StoreState. It also receives record
    /// notifications through IRecordAffectListener and marshals background results through
    /// IUiInvoker.
    /// </summary>
    internal class FormDesignerPanel : TouchableUserControl, IRecordAffectListener, IAffectTarget, IUiInvoker {

        /// <summary>
        /// Operations chosen by HandleToolbarAction. The first six go to AlignSelected and the two
        /// Distribute values go to DistributeSelected. The numbers are only enum values; nothing
        /// here persists them.
        /// </summary>
        internal enum AlignmentKind
            {
            AlignTop = 0,
            AlignBottom = 1,
            AlignRight = 2,
            AlignLeft = 3,
            AlignHorizontalCenter = 4,
            AlignVerticalCenter = 5,
            DistributeHorizontally = 6,
            DistributeVertically = 7,}

        /// <summary>
        /// Canvas that holds every generated field control as a child. Its MyPaint event draws
        /// items that have no real control, such as labels, shapes and the painted check boxes and
        /// radio buttons, and in layout editing it draws every item.
        /// </summary>
        private CustomPanel canvasPanel;
        /// <summary>
        /// Tab strip listing layout.Names. The selected key becomes layout.Name, which limits the
        /// other methods to the items of that tab.
        /// </summary>
        private TabStrip tabStrip;
        /// <summary>
        /// Context menu attached to every generated field and preset button. OnRuntimeMenuOpening
        /// shows or hides its entries for whichever item it opened on.
        /// </summary>
        private ContextMenuStrip runtimeMenu;
        private IContainer components;
        private ToolStripMenuItem deleteItemsMenuItem;
        private ToolStripMenuItem showDetailMenuItem;
        private ToolStripMenuItem addPropertyMenuItem;
        private ToolStripMenuItem selectFileMenuItem;
        private ToolStripMenuItem selectFolderMenuItem;
        private ToolStripMenuItem editContentMenuItem;
        private ToolStripMenuItem resetValueMenuItem;
        private ToolStripMenuItem changeLabelMenuItem;
        private ToolStripMenuItem designModeMenuItem;
        private ToolStripMenuItem cutMenuItem;
        private ToolStripMenuItem copyMenuItem;
        private ToolStripMenuItem pasteMenuItem;
        private ToolStripMenuItem showCommandMenuItem;
        private ToolStripSeparator separator1;
        private ToolStripSeparator separator2;
        private ToolStripSeparator separator4;
        private ToolStripMenuItem openFileMenuItem;
        private ToolStripMenuItem saveFileMenuItem;
        private ToolTip toolTip;
        private ToolStripMenuItem selectImageMenuItem;
        private ToolStripMenuItem addCommandMenuItem;
        private ToolStripMenuItem duplicateItemMenuItem;
        /// <summary>
        /// Menu for layout editing. OnDesignMouseUp shows it explicitly at the mouse position, so
        /// its SourceControl can be null when it opens.
        /// </summary>
        private ContextMenuStrip designMenu;
        private ToolStripMenuItem designModeDesignMenuItem;
        private ToolStripMenuItem addPropertyDesignMenuItem;
        private ToolStripMenuItem addCommandDesignMenuItem;
        private ToolStripSeparator designSeparator1;
        private ToolStripMenuItem showDetailDesignMenuItem;
        private ToolStripMenuItem deletePropertyMenuItem;
        private ToolStripSeparator designSeparator2;
        private ToolStripMenuItem showCommandDesignMenuItem;
        private ToolStripMenuItem addItemMenuItem;
        private ToolStripMenuItem removeItemMenuItem;
        private ToolStripSeparator separator5;
        private ToolStripMenuItem placeHolderMenuItem;
        private ToolStripSeparator separator3;
        private ToolStripMenuItem copyItemsMenuItem;
        private ToolStripMenuItem pasteItemsMenuItem;
        private ToolStripMenuItem showGuideMenuItem;
        private ToolStripMenuItem changeDescriptionMenuItem;
        private ToolStripMenuItem selectAllMenuItem;
        private ToolStripMenuItem unselectAllMenuItem;
        private ToolStripMenuItem pasteItemStyleMenuItem;
        private ToolStripMenuItem showButtonSettingMenuItem;
        private ToolStripMenuItem addFunctionButtonMenuItem;
        /// <summary>
        /// The Context whose records and properties this panel shows. It is fixed at construction,
        /// so one panel always serves the same Context.
        /// </summary>
        private Context context;
        /// <summary>
        /// Layout of the context (context.StoreState). It holds all items of all tabs in one list,
        /// and that list order is also the drawing and z-order.
        /// </summary>
        private ContextLayout layout;
        private Project project;
        /// <summary>
        /// Pending-edit marker. Zero means no uncommitted field edit. MarkEdited stores a fresh
        /// Startup.NextSequenceId, and SaveRecord clears it only if no newer edit arrived while it
        /// was saving.
        /// </summary>
        private uint editTicket;
        /// <summary>
        /// The four preset buttons are created once in CreatePresetButtons. CreateCommandButton
        /// hands them out for Register, Cancel, New and Delete command items, so every tab reuses
        /// the same four Button instances.
        /// </summary>
        private Button deleteButton;
        private Button registerButton;
        private Button cancelButton;
        private Button newButton;

        /// <summary>
        /// Disposes the designer container, which owns both context menus and the tool tip, then
        /// lets the base class dispose the child controls.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (disposing) {
                if (components != null) components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer-generated setup of the two context menus, the canvas and the tab strip. Texts
        /// and layout come from the resource file through ApplyResources, and each menu entry is
        /// wired to its On...Click handler. The runtime menu lists file, list and clipboard
        /// actions; the design menu lists label, description, image, copy/paste and delete actions.
        /// </summary>
        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormDesignerPanel));
            this.runtimeMenu = new ContextMenuStrip(this.components);
            this.designModeMenuItem = new ToolStripMenuItem();
            this.addPropertyMenuItem = new ToolStripMenuItem();
            this.addCommandMenuItem = new ToolStripMenuItem();
            this.separator1 = new ToolStripSeparator();
            this.showDetailMenuItem = new ToolStripMenuItem();
            this.showCommandMenuItem = new ToolStripMenuItem();
            this.separator2 = new ToolStripSeparator();
            this.selectFileMenuItem = new ToolStripMenuItem();
            this.selectFolderMenuItem = new ToolStripMenuItem();
            this.editContentMenuItem = new ToolStripMenuItem();
            this.openFileMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.saveFileMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.separator3 = new System.Windows.Forms.ToolStripSeparator();
            this.addItemMenuItem = new ToolStripMenuItem();
            this.removeItemMenuItem = new ToolStripMenuItem();
            this.selectAllMenuItem = new ToolStripMenuItem();
            this.unselectAllMenuItem = new ToolStripMenuItem();
            this.separator4 = new ToolStripSeparator();
            this.cutMenuItem = new ToolStripMenuItem();
            this.copyMenuItem = new ToolStripMenuItem();
            this.pasteMenuItem = new ToolStripMenuItem();
            this.separator5 = new ToolStripSeparator();
            this.resetValueMenuItem = new ToolStripMenuItem();
            this.showGuideMenuItem = new ToolStripMenuItem();
            this.selectImageMenuItem = new ToolStripMenuItem();
            this.duplicateItemMenuItem = new ToolStripMenuItem();
            this.canvasPanel = new CustomPanel();
            this.tabStrip = new TabStrip();
            this.toolTip = new ToolTip(this.components);
            this.designMenu = new ContextMenuStrip(this.components);
            this.designModeDesignMenuItem = new ToolStripMenuItem();
            this.addPropertyDesignMenuItem = new ToolStripMenuItem();
            this.addCommandDesignMenuItem = new ToolStripMenuItem();
            this.changeLabelMenuItem = new ToolStripMenuItem();
            this.changeDescriptionMenuItem = new ToolStripMenuItem();
            this.placeHolderMenuItem = new ToolStripMenuItem();
            this.designSeparator1 = new ToolStripSeparator();
            this.showDetailDesignMenuItem = new ToolStripMenuItem();
            this.deletePropertyMenuItem = new ToolStripMenuItem();
            this.showCommandDesignMenuItem = new ToolStripMenuItem();
            this.showButtonSettingMenuItem = new ToolStripMenuItem();
            this.designSeparator2 = new ToolStripSeparator();
            this.copyItemsMenuItem = new ToolStripMenuItem();
            this.pasteItemsMenuItem = new ToolStripMenuItem();
            this.pasteItemStyleMenuItem = new ToolStripMenuItem();
            this.deleteItemsMenuItem = new ToolStripMenuItem();
            this.addFunctionButtonMenuItem = new ToolStripMenuItem();
            this.runtimeMenu.SuspendLayout();
            this.designMenu.SuspendLayout();
            this.SuspendLayout();
            // 
            // runtimeMenu
            // 
            this.runtimeMenu.ImageScalingSize = new System.Drawing.Size(24, 24);
            this.runtimeMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
                this.designModeMenuItem,
                this.addPropertyMenuItem,
                this.addCommandMenuItem,
                this.separator1,
                this.showDetailMenuItem,
                this.showCommandMenuItem,
                this.separator2,
                this.selectFileMenuItem,
                this.selectFolderMenuItem,
                this.editContentMenuItem,
                this.openFileMenuItem,
                this.saveFileMenuItem,
                this.separator3,
                this.addItemMenuItem,
                this.removeItemMenuItem,
                this.selectAllMenuItem,
                this.unselectAllMenuItem,
                this.separator4,
                this.cutMenuItem,
                this.copyMenuItem,
                this.pasteMenuItem,
                this.separator5,
                this.resetValueMenuItem,
                this.showGuideMenuItem});
            this.runtimeMenu.Name = "contextMenuStrip1";
            resources.ApplyResources(this.runtimeMenu, "RuntimeContextMenuStrip");
            this.runtimeMenu.Opening += new System.ComponentModel.CancelEventHandler(this.OnRuntimeMenuOpening);
            // 
            // designModeMenuItem
            // 
            this.designModeMenuItem.Name = "Cm_DesignModeMenuItem";
            resources.ApplyResources(this.designModeMenuItem, "Cm_DesignModeMenuItem");
            this.designModeMenuItem.Click += new System.EventHandler(this.OnDesignModeClick);
            // 
            // addPropertyMenuItem
            // 
            this.addPropertyMenuItem.Image = global::TalroRix.Contexer.Properties.Resources.AddExistingItem;
            this.addPropertyMenuItem.Name = "Cm_AddPropertyMenuItem";
            resources.ApplyResources(this.addPropertyMenuItem, "Cm_AddPropertyMenuItem");
            this.addPropertyMenuItem.Click += new System.EventHandler(this.OnAddPropertyClick);
            // 
            // addCommandMenuItem
            // 
            this.addCommandMenuItem.Image = global::TalroRix.Contexer.Properties.Resources.Button_668;
            this.addCommandMenuItem.Name = "Cm_AddCommandMenuItem";
            resources.ApplyResources(this.addCommandMenuItem, "Cm_AddCommandMenuItem");
            this.addCommandMenuItem.Click += new System.EventHandler(this.OnAddCommandClick);
            // 
            // separator1
            // 
            this.separator1.Name = "Cm_SpliterMenuItem1";
            resources.ApplyResources(this.separator1, "Cm_SpliterMenuItem1");
            // 
            // showDetailMenuItem
            // 
            this.showDetailMenuItem.Image = global::TalroRix.Contexer.Properties.Resources.gear_16xLG;
            this.showDetailMenuItem.Name = "Cm_ShowDetailMenuItem";
            resources.ApplyResources(this.showDetailMenuItem, "Cm_ShowDetailMenuItem");
            this.showDetailMenuItem.Click += new System.EventHandler(this.OnShowDetailClick);
            // 
            // showCommandMenuItem
            // 
            this.showCommandMenuItem.Image = global::TalroRix.Contexer.Properties.Resources.Button_668;
            this.showCommandMenuItem.Name = "Cm_ShowCommandDeclearMenuItem";
            resources.ApplyResources(this.showCommandMenuItem, "Cm_ShowCommandDeclearMenuItem");
            this.showCommandMenuItem.Click += new System.EventHandler(this.OnShowCommandClick);
            // 
            // separator2
            // 
            this.separator2.Name = "Cm_SpliterMenuItem2";
            resources.ApplyResources(this.separator2, "Cm_SpliterMenuItem2");
            // 
            // selectFileMenuItem
            // 
            this.selectFileMenuItem.Image = global::TalroRix.Contexer.Properties.Resources.OpenFileFromProject_16x;
            this.selectFileMenuItem.Name = "Cm_SelectFileMenuItem";
            resources.ApplyResources(this.selectFileMenuItem, "Cm_SelectFileMenuItem");
            this.selectFileMenuItem.Click += new System.EventHandler(this.OnSelectFileClick);
            // 
            // selectFolderMenuItem
            // 
            this.selectFolderMenuItem.Image = global::TalroRix.Contexer.Properties.Resources.OpenFolder_16x;
            this.selectFolderMenuItem.Name = "Cm_SelectFolderMenuItem";
            resources.ApplyResources(this.selectFolderMenuItem, "Cm_SelectFolderMenuItem");
            this.selectFolderMenuItem.Click += new System.EventHandler(this.OnSelectFolderClick);
            // 
            // editContentMenuItem
            // 
            this.editContentMenuItem.Name = "Cm_EditContentMenuItem";
            resources.ApplyResources(this.editContentMenuItem, "Cm_EditContentMenuItem");
            this.editContentMenuItem.Click += new System.EventHandler(this.OnEditContentClick);
            // 
            // openFileMenuItem
            // 
            this.openFileMenuItem.Image = global::TalroRix.Contexer.Properties.Resources.ApplicationPage_AddItem;
            this.openFileMenuItem.Name = "Cm_OpenFileMenuItem";
            resources.ApplyResources(this.openFileMenuItem, "Cm_OpenFileMenuItem");
            this.openFileMenuItem.Click += new System.EventHandler(this.OnOpenFileClick);
            // 
            // saveFileMenuItem
            // 
            this.saveFileMenuItem.Image = global::TalroRix.Contexer.Properties.Resources.Save;
            this.saveFileMenuItem.Name = "Cm_SaveFileMenuItem";
            resources.ApplyResources(this.saveFileMenuItem, "Cm_SaveFileMenuItem");
            this.saveFileMenuItem.Click += new System.EventHandler(this.OnSaveFileClick);
            // 
            // separator3
            // 
            this.separator3.Name = "Cm_SpliterMenuItem3";
            resources.ApplyResources(this.separator3, "Cm_SpliterMenuItem3");
            // 
            // addItemMenuItem
            // 
            this.addItemMenuItem.Name = "Cm_AddItemMenuItem";
            resources.ApplyResources(this.addItemMenuItem, "Cm_AddItemMenuItem");
            this.addItemMenuItem.Click += new System.EventHandler(this.OnAddItemClick);
            // 
            // removeItemMenuItem
            // 
            this.removeItemMenuItem.Name = "Cm_RemoveItemMenuItem";
            resources.ApplyResources(this.removeItemMenuItem, "Cm_RemoveItemMenuItem");
            this.removeItemMenuItem.Click += new System.EventHandler(this.OnRemoveItemClick);
            // 
            // selectAllMenuItem
            // 
            this.selectAllMenuItem.Name = "Cm_SelectAllMenuItem";
            resources.ApplyResources(this.selectAllMenuItem, "Cm_SelectAllMenuItem");
            this.selectAllMenuItem.Click += new System.EventHandler(this.OnSelectAllClick);
            // 
            // unselectAllMenuItem
            // 
            this.unselectAllMenuItem.Name = "Cm_UnSelectAllMenuItem";
            resources.ApplyResources(this.unselectAllMenuItem, "Cm_UnSelectAllMenuItem");
            this.unselectAllMenuItem.Click += new System.EventHandler(this.OnUnselectAllClick);
            // 
            // separator4
            // 
            this.separator4.Name = "Cm_SpliterMenuItem4";
            resources.ApplyResources(this.separator4, "Cm_SpliterMenuItem4");
            // 
            // cutMenuItem
            // 
            this.cutMenuItem.Name = "Cm_CutMenuItem";
            resources.ApplyResources(this.cutMenuItem, "Cm_CutMenuItem");
            this.cutMenuItem.Click += new System.EventHandler(this.OnCutClick);
            // 
            // copyMenuItem
            // 
            this.copyMenuItem.Image = global::TalroRix.Contexer.Properties.Resources.Copy;
            this.copyMenuItem.Name = "Cm_CopyMenuItem";
            resources.ApplyResources(this.copyMenuItem, "Cm_CopyMenuItem");
            this.copyMenuItem.Click += new System.EventHandler(this.OnCopyClick);
            // 
            // pasteMenuItem
            // 
            this.pasteMenuItem.Image = global::TalroRix.Contexer.Properties.Resources.Paste;
            this.pasteMenuItem.Name = "Cm_PasteMenuItem";
            resources.ApplyResources(this.pasteMenuItem, "Cm_PasteMenuItem");
            this.pasteMenuItem.Click += new System.EventHandler(this.OnPasteClick);
            // 
            // separator5
            // 
            this.separator5.Name = "Cm_SpliterMenuItem5";
            resources.ApplyResources(this.separator5, "Cm_SpliterMenuItem5");
            // 
            // resetValueMenuItem
            // 
            this.resetValueMenuItem.Name = "Cm_ResetValueMenuItem";
            resources.ApplyResources(this.resetValueMenuItem, "Cm_ResetValueMenuItem");
            this.resetValueMenuItem.Click += new System.EventHandler(this.OnResetValueClick);
            // 
            // showGuideMenuItem
            // 
            this.showGuideMenuItem.Name = "Cm_ShowGuideMenuItem";
            resources.ApplyResources(this.showGuideMenuItem, "Cm_ShowGuideMenuItem");
            this.showGuideMenuItem.Click += new System.EventHandler(this.OnShowGuideClick);
            // 
            // selectImageMenuItem
            // 
            this.selectImageMenuItem.Image = global::TalroRix.Contexer.Properties.Resources.Image_16x;
            this.selectImageMenuItem.Name = "CmD_SelectImageMenuItem";
            resources.ApplyResources(this.selectImageMenuItem, "CmD_SelectImageMenuItem");
            this.selectImageMenuItem.Click += new System.EventHandler(this.OnSelectImageClick);
            // 
            // duplicateItemMenuItem
            // 
            this.duplicateItemMenuItem.Name = "CmD_DuplicateItemMenuItem";
            resources.ApplyResources(this.duplicateItemMenuItem, "CmD_DuplicateItemMenuItem");
            this.duplicateItemMenuItem.Click += new System.EventHandler(this.OnDuplicateClick);
            // 
            // canvasPanel
            // 
            this.canvasPanel.AllowDrop = true;
            resources.ApplyResources(this.canvasPanel, "FormLayoutPanel");
            this.canvasPanel.Name = "FormLayoutPanel";
            this.canvasPanel.MyPaint += new System.Windows.Forms.PaintEventHandler(this.OnCanvasPaint);
            this.canvasPanel.DragDrop += new System.Windows.Forms.DragEventHandler(this.OnCanvasDragDrop);
            this.canvasPanel.DragEnter += new System.Windows.Forms.DragEventHandler(this.OnCanvasDragEnter);
            this.canvasPanel.MouseDown += new System.Windows.Forms.MouseEventHandler(this.OnCanvasMouseDown);
            this.canvasPanel.MouseMove += new System.Windows.Forms.MouseEventHandler(this.OnCanvasMouseMove);
            this.canvasPanel.MouseUp += new System.Windows.Forms.MouseEventHandler(this.OnCanvasMouseUp);
            // 
            // tabStrip
            // 
            resources.ApplyResources(this.tabStrip, "formTabPageList");
            this.tabStrip.Name = "formTabPageList";
            this.tabStrip.TabStop = false;
            // 
            // toolTip
            // 
            this.toolTip.AutoPopDelay = 0;
            this.toolTip.InitialDelay = 500;
            this.toolTip.ReshowDelay = 100;
            // 
            // designMenu
            // 
            this.designMenu.ImageScalingSize = new System.Drawing.Size(24, 24);
            this.designMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
                this.designModeDesignMenuItem,
                this.addPropertyDesignMenuItem,
                this.addCommandDesignMenuItem,
                this.addFunctionButtonMenuItem,
                this.changeLabelMenuItem,
                this.selectImageMenuItem,
                this.changeDescriptionMenuItem,
                this.placeHolderMenuItem,
                this.designSeparator1,
                this.showDetailDesignMenuItem,
                this.deletePropertyMenuItem,
                this.showCommandDesignMenuItem,
                this.showButtonSettingMenuItem,
                this.designSeparator2,
                this.duplicateItemMenuItem,
                this.copyItemsMenuItem,
                this.pasteItemsMenuItem,
                this.pasteItemStyleMenuItem,
                this.deleteItemsMenuItem});
            this.designMenu.Name = "designContextMenuStrip";
            resources.ApplyResources(this.designMenu, "DesignContextMenuStrip");
            this.designMenu.Opening += new System.ComponentModel.CancelEventHandler(this.OnDesignMenuOpening);
            // 
            // designModeDesignMenuItem
            // 
            this.designModeDesignMenuItem.Checked = true;
            this.designModeDesignMenuItem.CheckState = System.Windows.Forms.CheckState.Checked;
            this.designModeDesignMenuItem.Name = "CmD_DesignModeMenuItem";
            resources.ApplyResources(this.designModeDesignMenuItem, "CmD_DesignModeMenuItem");
            this.designModeDesignMenuItem.Click += new System.EventHandler(this.OnDesignModeClick);
            // 
            // addPropertyDesignMenuItem
            // 
            this.addPropertyDesignMenuItem.Image = global::TalroRix.Contexer.Properties.Resources.AddExistingItem;
            this.addPropertyDesignMenuItem.Name = "CmD_AddPropertyMenuItem";
            resources.ApplyResources(this.addPropertyDesignMenuItem, "CmD_AddPropertyMenuItem");
            this.addPropertyDesignMenuItem.Click += new System.EventHandler(this.OnAddPropertyClick);
            // 
            // addCommandDesignMenuItem
            // 
            this.addCommandDesignMenuItem.Image = global::TalroRix.Contexer.Properties.Resources.Button_668;
            this.addCommandDesignMenuItem.Name = "CmD_AddCommandMenuItem";
            resources.ApplyResources(this.addCommandDesignMenuItem, "CmD_AddCommandMenuItem");
            this.addCommandDesignMenuItem.Click += new System.EventHandler(this.OnAddCommandClick);
            // 
            // changeLabelMenuItem
            // 
            this.changeLabelMenuItem.Image = global::TalroRix.Contexer.Properties.Resources.Rename;
            this.changeLabelMenuItem.Name = "CmD_ChangeLabelMenuItem";
            resources.ApplyResources(this.changeLabelMenuItem, "CmD_ChangeLabelMenuItem");
            this.changeLabelMenuItem.Click += new System.EventHandler(this.OnChangeLabelClick);
            // 
            // changeDescriptionMenuItem
            // 
            this.changeDescriptionMenuItem.Name = "CmD_ChangeDescriptionMenuItem";
            resources.ApplyResources(this.changeDescriptionMenuItem, "CmD_ChangeDescriptionMenuItem");
            this.changeDescriptionMenuItem.Click += new System.EventHandler(this.OnChangeDescriptionClick);
            // 
            // placeHolderMenuItem
            // 
            this.placeHolderMenuItem.Name = "CmD_PlaceHolderMenuItem";
            resources.ApplyResources(this.placeHolderMenuItem, "CmD_PlaceHolderMenuItem");
            this.placeHolderMenuItem.Click += new System.EventHandler(this.OnPlaceHolderClick);
            // 
            // designSeparator1
            // 
            this.designSeparator1.Name = "CmD_Spliter1";
            resources.ApplyResources(this.designSeparator1, "CmD_Spliter1");
            // 
            // showDetailDesignMenuItem
            // 
            this.showDetailDesignMenuItem.Image = global::TalroRix.Contexer.Properties.Resources.gear_16xLG;
            this.showDetailDesignMenuItem.Name = "CmD_ShowDetailMenuItem";
            resources.ApplyResources(this.showDetailDesignMenuItem, "CmD_ShowDetailMenuItem");
            this.showDetailDesignMenuItem.Click += new System.EventHandler(this.OnShowDetailClick);
            // 
            // deletePropertyMenuItem
            // 
            this.deletePropertyMenuItem.Name = "CmD_DeletePropertyMenuItem";
            resources.ApplyResources(this.deletePropertyMenuItem, "CmD_DeletePropertyMenuItem");
            this.deletePropertyMenuItem.Click += new System.EventHandler(this.OnDeletePropertyClick);
            // 
            // showCommandDesignMenuItem
            // 
            this.showCommandDesignMenuItem.Image = global::TalroRix.Contexer.Properties.Resources.Button_668;
            this.showCommandDesignMenuItem.Name = "CmD_ShowCommandDeclearMenuItem";
            resources.ApplyResources(this.showCommandDesignMenuItem, "CmD_ShowCommandDeclearMenuItem");
            this.showCommandDesignMenuItem.Click += new System.EventHandler(this.OnShowCommandClick);
            // 
            // showButtonSettingMenuItem
            // 
            this.showButtonSettingMenuItem.Name = "CmD_ShowButtonSettingMenuItem";
            resources.ApplyResources(this.showButtonSettingMenuItem, "CmD_ShowButtonSettingMenuItem");
            this.showButtonSettingMenuItem.Click += new System.EventHandler(this.OnShowButtonSettingClick);
            // 
            // designSeparator2
            // 
            this.designSeparator2.Name = "CmD_Spliter2";
            resources.ApplyResources(this.designSeparator2, "CmD_Spliter2");
            // 
            // copyItemsMenuItem
            // 
            this.copyItemsMenuItem.Name = "CmD_CopyItemsMenuItem";
            resources.ApplyResources(this.copyItemsMenuItem, "CmD_CopyItemsMenuItem");
            this.copyItemsMenuItem.Click += new System.EventHandler(this.OnCopyItemsClick);
            // 
            // pasteItemsMenuItem
            // 
            this.pasteItemsMenuItem.Name = "CmD_PasteItemsMenuItem";
            resources.ApplyResources(this.pasteItemsMenuItem, "CmD_PasteItemsMenuItem");
            this.pasteItemsMenuItem.Click += new System.EventHandler(this.OnPasteItemsClick);
            // 
            // pasteItemStyleMenuItem
            // 
            this.pasteItemStyleMenuItem.Name = "CmD_PasteItemStyleMenuItem";
            resources.ApplyResources(this.pasteItemStyleMenuItem, "CmD_PasteItemStyleMenuItem");
            this.pasteItemStyleMenuItem.Click += new System.EventHandler(this.OnPasteItemStyleClick);
            // 
            // deleteItemsMenuItem
            // 
            this.deleteItemsMenuItem.Image = global::TalroRix.Contexer.Properties.Resources.Delete;
            resources.ApplyResources(this.deleteItemsMenuItem, "CmD_DeleteFormItemsMenuItem");
            this.deleteItemsMenuItem.Name = "CmD_DeleteFormItemsMenuItem";
            this.deleteItemsMenuItem.Click += new System.EventHandler(this.OnDeleteItemsClick);
            // 
            // addFunctionButtonMenuItem
            // 
            this.addFunctionButtonMenuItem.Name = "機能ボタン追加FToolStripMenuItem";
            resources.ApplyResources(this.addFunctionButtonMenuItem, "機能ボタン追加FToolStripMenuItem");
            this.addFunctionButtonMenuItem.Click += new System.EventHandler(this.OnAddFunctionButtonClick);
            // 
            // FormChart
            // 
            this.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.Controls.Add(this.canvasPanel);
            this.Controls.Add(this.tabStrip);
            this.Name = "FormChart";
            resources.ApplyResources(this, "$this");
            this.Load += new System.EventHandler(this.OnPanelLoad);
            this.runtimeMenu.ResumeLayout(false);
            this.designMenu.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        /// <summary>
        /// Setting the size level picks a point size (Small 8, Regular 11, Large 16, Larger 24) and
        /// rebuilds textFont and underlineFont in the project's text font. A level outside these
        /// four keeps the previous fontSize but still recreates both fonts.
        /// </summary>
        internal ContextLayout.SizeLevel2 FontSizeLevel {
            set {
                switch (value) {
                    case ContextLayout.SizeLevel2.Small:
                        this.fontSize = 8; break;
                    case ContextLayout.SizeLevel2.Regular:
                        this.fontSize = 11; break;
                    case ContextLayout.SizeLevel2.Large:
                        this.fontSize = 16; break;
                    case ContextLayout.SizeLevel2.Larger:
                        this.fontSize = 24; break;
                }
                // textFont is what AttachFieldEvents assigns to new controls, so RefreshView sets
                // this property before BuildControls creates any control.
                this.textFont = new Font(project.TextFontName, fontSize);
                this.underlineFont = new Font(project.TextFontName, fontSize, FontStyle.Underline);
            }
        }

        /// <summary>
        /// Exposes the Context this panel was built for.
        /// </summary>
        public Context Context { get { return context; } }

        /// <summary>
        /// Sequence numbering is on whenever sequenceCounter is not -1. Turning it on restarts the
        /// counter at 0; turning it off sets -1. RefreshView runs on every set, even when the state
        /// does not change, so the canvas redraws with or without the pink highlight.
        /// </summary>
        internal bool IsSequenceNumbered {
            get { return sequenceCounter != -1; }
            set {
                if (value && sequenceCounter == -1) {
                    sequenceCounter = 0;
                } else if (!value && sequenceCounter != -1) {
                    sequenceCounter = -1;
                }
                RefreshView();
            }
        }

        /// <summary>
        /// True while editTicket is non-zero, that is, after MarkEdited and before a save or reset
        /// clears the ticket.
        /// </summary>
        internal bool IsEditing { get { return editTicket != 0; } }

        // 
        // 開く場合の制御
        // 
        private void OnRuntimeMenuOpening(object sender, System.ComponentModel.CancelEventArgs e) {
            // Works out which layout item the menu opened on. From the canvas it hit-tests
            // dragCurrent, the last right-click point that OnRuntimeMouseUp stored; from a field
            // control it reads the control's Tag. The result is kept in menuTarget because every
            // runtime click handler reads it.
            System.Windows.Forms.Control source = runtimeMenu.SourceControl;
            ContextLayout.LayoutItem item;
            if (source is CustomPanel) {
                item = FindItemAt(dragCurrent);
            } else if (source != null) {
                item = source.Tag as ContextLayout.LayoutItem;
            } else {
                item = null;
            }
            menuTarget = item;

            // One item can be a property field, a command button or neither. The flags below treat
            // a null item as neither.
            ContextLayout.PropertyItem propertyItem = item as ContextLayout.PropertyItem;
            ContextLayout.CommandButtonItem buttonItem = item as ContextLayout.CommandButtonItem;
            bool hasItem = item != null;
            bool isProperty = hasItem && propertyItem != null;
            bool isButton = hasItem && buttonItem != null;
            bool hasCommandDefinition;
            // Only user commands and the New and Register presets have a definition to show. For
            // New and Register, OnShowCommandClick looks up the matching trigger command instead.
            if (isButton) {
                UserCommand.PresetButtonType preset = buttonItem.Command.PresetType;
                hasCommandDefinition = preset == UserCommand.PresetButtonType.None || preset == UserCommand.PresetButtonType.New || preset == UserCommand.PresetButtonType.Register;
            } else {
                hasCommandDefinition = false;
            }
            Context.Property property = propertyItem != null ? propertyItem.BoundProperty : null;

            // Design-related entries appear only when the main service reports the form as
            // designable.
            bool designable = mainService.IsDesignable;

            // EnumName holds the item's current value as text, so an empty or blank EnumName means
            // the field has no file or content to open or save.
            bool isEmpty = Model.IsNullOrEmptyOrSpace(propertyItem != null ? propertyItem.EnumName : null);

            // Add entries appear only on empty canvas space; detail and command entries need a
            // property or a command definition under the pointer.
            designModeMenuItem.Visible = designable;
            addPropertyMenuItem.Visible = designable && !hasItem;
            addCommandMenuItem.Visible = designable && !hasItem;
            separator1.Visible = designable && (isProperty | hasCommandDefinition);
            showDetailMenuItem.Visible = designable & isProperty;
            showCommandMenuItem.Visible = designable & hasCommandDefinition;

            ContextData record = context.SelectedRecord;
            // Editing needs an editable property and a selected record. Entries that would change
            // the value are shown but disabled when this is false.
            bool editable = isProperty && property.AllowEdit && record != null;
            bool isPicture = isProperty && IsCellEditor(property, ContextLayout.ControlKind.PictureBox);
            bool isPreview = isProperty && IsCellEditor(property, ContextLayout.ControlKind.HtmlPreview);
            bool isFile = isProperty && IsCellEditor(property, ContextLayout.ControlKind.FileButton);
            bool isBrowser = isProperty && IsCellEditor(property, ContextLayout.ControlKind.WebBrowser);
            bool isList = isProperty && IsCellEditor(property, ContextLayout.ControlKind.CheckedListBox);
            bool hasEnumeration = isProperty && property.Enumeration != null;
            // Unlike the neighbouring flags this one is not guarded by isProperty. IsCellEditor
            // returns false for a null property, so the result is still false when no property
            // item is targeted.
            bool isMultiline = IsCellEditor(property, ContextLayout.ControlKind.MultiLineTextBox);
            bool isText = IsCellEditor(property, ContextLayout.ControlKind.TextBox) | isMultiline;
            separator4.Visible = designable & isProperty;
            // Cut, copy and paste are offered for every property editor except the HTML preview
            // and the file button.
            bool canClip = isProperty && !(isPreview | isFile);
            cutMenuItem.Visible = canClip;
            cutMenuItem.Enabled = editable;
            copyMenuItem.Visible = canClip;
            pasteMenuItem.Visible = canClip;
            pasteMenuItem.Enabled = editable;
            separator5.Visible = canClip;
            resetValueMenuItem.Visible = isProperty;
            resetValueMenuItem.Enabled = editable;
            // Picture boxes, file buttons and previews all store a file path, so they share the
            // open, save and select-file entries. Select-folder is offered only for file buttons.
            bool isFileLike = isPicture | isFile | isPreview;
            separator2.Visible = designable && (isFileLike | isBrowser);
            openFileMenuItem.Visible = isFileLike;
            openFileMenuItem.Enabled = isFileLike && !isEmpty;
            saveFileMenuItem.Visible = isFileLike;
            saveFileMenuItem.Enabled = isFileLike && !isEmpty;
            selectFileMenuItem.Visible = isFileLike;
            selectFileMenuItem.Enabled = editable & isFileLike;
            selectFolderMenuItem.Visible = isFile;
            selectFolderMenuItem.Enabled = editable & isFile;
            // Edit Content opens a prompt dialog and applies only to web-browser and multi-line
            // text editors.
            editContentMenuItem.Visible = isBrowser | isMultiline;
            editContentMenuItem.Enabled = editable && (isBrowser | isMultiline);
            // For list editors, free lists (no enumeration) get add/remove and enumerated checked
            // lists get select-all/unselect-all. Select-all is also shown for text editors.
            separator3.Visible = isList | isText;
            addItemMenuItem.Visible = isList && !hasEnumeration;
            // Enabled is touched only for list editors; for other editors these entries are
            // hidden, so their old Enabled value does not matter.
            if (isList) addItemMenuItem.Enabled = editable;
            removeItemMenuItem.Visible = isList && !hasEnumeration;
            if (isList) removeItemMenuItem.Enabled = editable;
            selectAllMenuItem.Visible = (isList & hasEnumeration) | isText;
            selectAllMenuItem.Enabled = editable;
            unselectAllMenuItem.Visible = isList & hasEnumeration;
            if (isList) unselectAllMenuItem.Enabled = editable;
            // The guide entry appears only when the property or command has a non-empty
            // description to show in the balloon.
            showGuideMenuItem.Visible = (isProperty && !string.IsNullOrEmpty(property.Description)) || (isButton && !string.IsNullOrEmpty(buttonItem.Command.Description));
        }

        /// <summary>
        /// Null-safe check that a property uses the given cell editor. A null property always
        /// yields false.
        /// </summary>
        private bool IsCellEditor(Context.Property property, ContextLayout.ControlKind kind) {
            return property != null && property.CellEditor == kind;
        }

        /// <summary>
        /// Chooses the target item as the runtime menu does, with one difference: a null
        /// SourceControl also means the canvas, because OnDesignMouseUp shows this menu with
        /// designMenu.Show and no source control.
        /// </summary>
        private void OnDesignMenuOpening(object sender, System.ComponentModel.CancelEventArgs e) {
            System.Windows.Forms.Control source = designMenu.SourceControl;
            ContextLayout.LayoutItem item;
            if (source == null || source is CustomPanel) {
                item = FindItemAt(dragCurrent);
            } else {
                item = source.Tag as ContextLayout.LayoutItem;
            }
            menuTarget = item;

            ContextLayout.PropertyItem propertyItem = item as ContextLayout.PropertyItem;
            ContextLayout.CommandButtonItem buttonItem = item as ContextLayout.CommandButtonItem;
            bool hasItem = item != null;
            bool isProperty = hasItem && propertyItem != null;
            bool isButton = hasItem && buttonItem != null;
            // A button has a viewable definition when its command is not a system command, or is a
            // system command that still carries actions.
            bool hasCommandDefinition = isButton && (!buttonItem.Command.IsSystemCommand || buttonItem.Command.ActionList.Count > 0);
            bool isFuncButton = isButton && buttonItem.Command.IsFuncButton;

            // Adding properties, commands or function buttons is offered only on empty canvas
            // space.
            addPropertyDesignMenuItem.Visible = !hasItem;
            addCommandDesignMenuItem.Visible = !hasItem;
            addFunctionButtonMenuItem.Visible = !hasItem;

            // Labels, group boxes, command buttons and file buttons carry an editable caption.
            bool isCaptioned = hasItem && (item.Kind == ContextLayout.LayoutItem.ItemKind.Label || item.Kind == ContextLayout.LayoutItem.ItemKind.GroupBox);
            bool isFileButton = hasItem && item.Kind == ContextLayout.LayoutItem.ItemKind.FileButton;

            changeLabelMenuItem.Visible = isCaptioned | isButton | isFileButton;
            // Placeholder text is limited to the kinds accepted by SupportsPlaceHolder: text
            // boxes, multi-line text boxes, combo boxes and file buttons.
            placeHolderMenuItem.Visible = isProperty && SupportsPlaceHolder(item.Kind);
            changeDescriptionMenuItem.Visible = isProperty | isButton;
            // Pictures and buttons take an image resource; OnSelectImageClick stores it in Caption
            // or ResourceName.
            bool hasImage = hasItem && (item.Kind == ContextLayout.LayoutItem.ItemKind.Picture || item.Kind == ContextLayout.LayoutItem.ItemKind.Button);

            selectImageMenuItem.Visible = hasImage;
            designSeparator1.Visible = isProperty | hasCommandDefinition;
            showDetailDesignMenuItem.Visible = isProperty;

            showCommandDesignMenuItem.Visible = hasCommandDefinition;
            showButtonSettingMenuItem.Visible = isFuncButton;

            deleteItemsMenuItem.Visible = hasItem;
            duplicateItemMenuItem.Visible = hasItem;
            copyItemsMenuItem.Visible = hasItem;

            deletePropertyMenuItem.Visible = isProperty;
            // Item paste is enabled only when the clipboard holds data in this panel's private
            // format, which OnCopyItemsClick writes. Style paste also needs a target item.
            bool hasClipboardItems = System.Windows.Forms.Clipboard.ContainsData(ClipboardFormat);
            pasteItemsMenuItem.Enabled = hasClipboardItems;
            pasteItemStyleMenuItem.Visible = hasItem & hasClipboardItems;
        }

        /// <summary>
        /// -1 means sequence numbering is off. Otherwise the value is the next SortKey to hand out
        /// when a checked item is clicked in layout editing.
        /// </summary>
        private int sequenceCounter = -1;
        /// <summary>
        /// Starts at the Regular size (11 points) until FontSizeLevel is first set.
        /// </summary>
        private int fontSize = 11;

        private System.Drawing.Pen framePen = new Pen(Color.Black);
        private System.Drawing.Pen grayPen = new Pen(Color.DarkGray);
        private System.Drawing.Pen rubberBandPen = new Pen(Color.LightBlue);
        /// <summary>
        /// Highlights checked items whose SortKey is at or beyond sequenceCounter, i.e. the items
        /// still waiting for a number.
        /// </summary>
        private System.Drawing.SolidBrush sequenceBrush = new SolidBrush(System.Drawing.Color.LightPink);
        /// <summary>
        /// Background for painted check boxes when there is no record or a batch is running.
        /// </summary>
        private System.Drawing.SolidBrush disabledBrush = new SolidBrush(Color.FromKnownColor(KnownColor.Control));

        /// <summary>
        /// The ViewVersion of each combo item's enumeration context as of its last load.
        /// FillComboBox reloads the list only when the context's version has moved past this value;
        /// BuildControls clears the map so rebuilt controls always reload.
        /// </summary>
        private Dictionary<ContextLayout.PropertyItem, uint> enumVersions = new Dictionary<ContextLayout.PropertyItem, uint>();

        /// <summary>
        /// One Pen per shape item, reused by GetPen and refreshed on every call with the item's
        /// current colour and width.
        /// </summary>
        private Dictionary<ContextLayout.LayoutItem, Pen> penCache = new Dictionary<ContextLayout.LayoutItem, Pen>();

        /// <summary>
        /// Order matters here. The services and context fields are assigned first because
        /// CreatePresetButtons and later handlers use them. InitializeComponent must run before
        /// CreatePresetButtons, which attaches runtimeMenu to the preset buttons.
        /// </summary>
        internal FormDesignerPanel(MainForm mainForm, AddinView view) {
            this.mainForm = mainForm;
            this.undoService = mainForm.GetService<UndoService>();
            this.commandService = mainForm.GetService<UserCommandService>();
            this.mainService = mainForm.GetService<MainFormService>();
            this.view = view;
            this.context = view.Context;
            // The layout is the context's StoreState. The move-to-front/back methods read
            // context.StoreState again and change the same list.
            this.layout = this.context.StoreState;
            this.project = this.context.Project;

            InitializeComponent();
            CreatePresetButtons();

            // Tab changes go straight to OnTabSelected, which rebinds layout.Name and rebuilds the
            // controls.
            tabStrip.TabSelected += new TabStrip.TabSelectedHandler(OnTabSelected);
            this.Dock = System.Windows.Forms.DockStyle.Fill;
            this.TabStop = false;

            this.checkMarkPen = new Pen(Color.Black);
            this.checkBorderPen = new Pen(System.Drawing.SystemColors.ControlDark);
            // Overrides the 24-pixel image size set in InitializeComponent so that menu icons draw
            // at 16 pixels.
            runtimeMenu.ImageScalingSize = new Size(16, 16);
            designMenu.ImageScalingSize = new Size(16, 16);

            this.DoubleBuffered = true;
            // Hit margin and handle size are scaled from 4 and 3 pixels to the project's scale.
            // FindItemAt, FindResizeItem, HandleRect and IsPointNearSegment all use them.
            this.hitMargin = project.Scale(HitMarginBase);
            this.handleSize = project.Scale(HandleSizeBase);
        }

        private void OnPanelLoad(object sender, System.EventArgs e) {
            // Hides the tab strip when the layout has no named tabs.
            this.tabStrip.Visible = tabStrip.Tabs.Count > 0;
        }

        // 
        // 追加、取消ボタンをフォーム上にもたせるが表示はしない。
        // 
        private void CreatePresetButtons() {
            // Every preset button has TabStop false because Tab is handled by MoveFocus rather
            // than by WinForms. Only the register button uses the Tab-only preview handler; the
            // others use OnFieldPreviewKeyDown, so Enter on them also triggers their action.
            this.SuspendLayout();
            this.registerButton = new Button();
            this.registerButton.Text = "確定"; this.registerButton.TabIndex = 0; this.registerButton.TabStop = false; this.registerButton.Click += new EventHandler(this.OnRegisterClick);
            this.registerButton.PreviewKeyDown += new PreviewKeyDownEventHandler(this.OnRegisterPreviewKeyDown);
            this.registerButton.ContextMenuStrip = this.runtimeMenu;
            this.registerButton.Enter += new EventHandler(this.OnButtonEnter);
            this.deleteButton = new Button();
            this.deleteButton.Text = "削除"; this.deleteButton.TabIndex = 0; this.deleteButton.TabStop = false; this.deleteButton.Click += new EventHandler(this.OnDeleteClick);
            this.deleteButton.PreviewKeyDown += new PreviewKeyDownEventHandler(this.OnFieldPreviewKeyDown); this.deleteButton.ContextMenuStrip = this.runtimeMenu;
            this.deleteButton.Enter += new EventHandler(this.OnButtonEnter);
            this.cancelButton = new Button();
            this.cancelButton.Text = "取消"; this.cancelButton.TabIndex = 0; this.cancelButton.TabStop = false; this.cancelButton.Click += new EventHandler(this.OnCancelClick);
            this.cancelButton.PreviewKeyDown += new PreviewKeyDownEventHandler(this.OnFieldPreviewKeyDown); this.cancelButton.ContextMenuStrip = this.runtimeMenu;
            this.cancelButton.Enter += new EventHandler(this.OnButtonEnter);
            this.newButton = new Button();
            this.newButton.Text = "新規"; this.newButton.TabIndex = 0; this.newButton.TabStop = false; this.newButton.Click += new EventHandler(this.OnNewClick);
            this.newButton.PreviewKeyDown += new PreviewKeyDownEventHandler(this.OnFieldPreviewKeyDown); this.newButton.ContextMenuStrip = this.runtimeMenu;
            this.newButton.Enter += new EventHandler(this.OnButtonEnter);
            this.ResumeLayout();
        }

        /// <summary>
        /// Remembers the button as the last active control, so SetBatchUpdate can return focus to
        /// it, and activates the owning view if it is not already current and active.
        /// </summary>
        private void OnButtonEnter(object sender, System.EventArgs e) {
            this.lastActiveControl = (System.Windows.Forms.Control)sender;
            if (!view.IsCurrent || !view.IsActive) view.ActivateView(false);
        }

        /// <summary>
        /// Decides the five state flags for the preset buttons and passes them to
        /// ApplyButtonStates. A batch disables everything. A parameter context always allows
        /// Register and allows the rest when a record exists. A normal context with a record uses
        /// the view's and the context's insert and delete rules. Without a record only New can be
        /// enabled.
        /// </summary>
        internal void UpdateCommandButtons() {
            if (mainService.IsBusy) return;
            if (this.IsDisposed) return;
            bool hasRecord = context.SelectedRecord != null;
            if (isBatchUpdating) {
                ApplyButtonStates(false, false, false, false, false);
                return;
            }
            if (context.IsParameterContext) {
                ApplyButtonStates(hasRecord, hasRecord, true, hasRecord, hasRecord);
                return;
            }
            if (hasRecord) {
                ApplyButtonStates(hasRecord, view.CanInsert, context.AllowInsert, context.AllowDelete, context.AllowInsert);
                return;
            }
            ApplyButtonStates(hasRecord, view.CanInsert, false, false, false);
        }

        /// <summary>
        /// Applies the flags to every item on the current tab. Preset command items map to the four
        /// shared buttons; other buttons are re-evaluated by UpdateCommandButton when their
        /// command's effective context is this one. Property fields get their Enabled state and
        /// colours, and are cleared when there is no record. The canvas is invalidated last because
        /// painted items such as check boxes depend on the same state.
        /// </summary>
        private void ApplyButtonStates(bool hasRecord, bool canNew, bool canRegister, bool canDelete, bool canCancel) {
            TaskWorld world = new TaskWorld(context.Frame);
            ContextData record = context.SelectedRecord;
            ExpressionEvaluator evaluator = ExpressionEvaluator.Create(context, record, null);
            foreach (ContextLayout.LayoutItem item in layout.Items) {
                if (!layout.MatchesCurrentName(item)) continue;
                if (item is ContextLayout.CommandButtonItem) {
                    ContextLayout.CommandButtonItem buttonItem = item as ContextLayout.CommandButtonItem;
                    UserCommand command = buttonItem.Command;
                    // Buttons are touched only while batchDepth is zero. SetBatchUpdate calls this
                    // before incrementing and after decrementing, so the disable and re-enable
                    // passes both see zero.
                    if (command != null && item.IsActive && batchDepth == 0) {
                        switch (command.PresetType) {
                            case UserCommand.PresetButtonType.New:
                                SetButtonEnabled(newButton, canNew);
                                break;
                            case UserCommand.PresetButtonType.Register:
                                SetButtonEnabled(registerButton, canRegister);
                                break;
                            case UserCommand.PresetButtonType.Delete:
                                SetButtonEnabled(deleteButton, canDelete);
                                break;
                            case UserCommand.PresetButtonType.Cancel:
                                SetButtonEnabled(cancelButton, canCancel);
                                break;
                            default:
                                Button button = buttonItem.HostControl as Button;
                                // A user command only gets a state here when it acts on this
                                // context; RefreshContextButtons covers commands that belong to
                                // other contexts.
                                if (command.GetEffectiveContext() == context && button != null) {
                                    UpdateCommandButton(button, command, world);
                                }
                                break;
                        }
                        toolTip.ToolTipIcon = ToolTipIcon.None;
                        if (buttonItem.HostControl != null) {
                            toolTip.Hide(buttonItem.HostControl);
                        }
                    }
                } else if (item is ContextLayout.PropertyItem) {
                    ContextLayout.PropertyItem propertyItem = item as ContextLayout.PropertyItem;
                    if (propertyItem.HasValue && propertyItem.HostControl != null) {
                        ApplyFieldEnabled(hasRecord, record, propertyItem);
                        // Fields are blanked only when there is no record and no batch. During a
                        // batch the last values stay visible while the controls are disabled.
                        if (!isBatchUpdating && !hasRecord) {
                            DisplayFieldValue(propertyItem, null);
                        }
                        ApplyFieldColors(propertyItem, evaluator);
                        toolTip.ToolTipIcon = ToolTipIcon.None;
                        toolTip.Hide(propertyItem.HostControl);
                    }
                }
            }
            canvasPanel.Invalidate(false);
        }

        /// <summary>
        /// Evaluates a user command's activation rule against its effective context. Selection
        /// needs a selected record in the TaskWorld. Editing also needs the context's cached source
        /// view to be editing. ExistRows needs at least one view record. Insertable asks the
        /// context. Any other mode leaves the button enabled.
        /// </summary>
        private void UpdateCommandButton(Button button, UserCommand command, TaskWorld world) {
            Context target = command.GetEffectiveContext();
            bool selected = world.GetSelectedRecord(target) != null;
            bool enabled = true;
            switch (command.ActivationMode) {
                case UserCommand.ActivationType.Selection:
                    enabled = selected;
                    break;
                case UserCommand.ActivationType.Editing:
                    AddinView source = target.GetCachedSource();
                    enabled = selected && source != null && source.IsEditing;
                    break;
                case UserCommand.ActivationType.ExistRows:
                    enabled = target.ViewRecordList.Count > 0;
                    break;
                case UserCommand.ActivationType.Insertable:
                    enabled = target.FindUnselectedAway();
                    break;
            }
            SetButtonEnabled(button, enabled);
        }

        /// <summary>
        /// Re-evaluates only the plain user command buttons (preset type None) that belong to the
        /// given target context. The four preset buttons are left alone, as are commands of other
        /// contexts and all buttons while a batch is open.
        /// </summary>
        internal void RefreshContextButtons(Context target) {
            ContextData record = target.SelectedRecord;
            TaskWorld world = new TaskWorld(target.Frame);
            ExpressionEvaluator.Create(target, record, null);
            foreach (ContextLayout.LayoutItem item in layout.Items) {
                if (layout.MatchesCurrentName(item) && item is ContextLayout.CommandButtonItem) {
                    ContextLayout.CommandButtonItem buttonItem = item as ContextLayout.CommandButtonItem;
                    UserCommand command = buttonItem.Command;
                    if (command != null && command.BelongsContext == target && item.IsActive && batchDepth == 0 && command.PresetType == UserCommand.PresetButtonType.None) {
                        Button button = buttonItem.HostControl as Button;
                        if (button != null) {
                            UpdateCommandButton(button, command, world);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Nestable freeze of the buttons. Example: begin, begin, end, end. The first begin sets
        /// isBatchUpdating and disables everything while batchDepth is still 0. The second begin
        /// only raises the count to 2. The first end lowers it to 1 and changes nothing. The last
        /// end reaches 0, re-evaluates the buttons and refocuses lastActiveControl. Callers must
        /// pair each begin with an end.
        /// </summary>
        internal void SetBatchUpdate(bool begin) {
            if (begin) {
                if (batchDepth == 0) {
                    this.isBatchUpdating = true;
                    UpdateCommandButtons();
                }
                batchDepth += 1;
            } else {
                batchDepth -= 1;
                if (batchDepth < 1) {
                    this.isBatchUpdating = false;
                    UpdateCommandButtons();
                    if (this.lastActiveControl != null) {
                        this.lastActiveControl.Focus();
                    }
                }
            }
        }

        /// <summary>
        /// During a batch every button is forced disabled. Buttons without an image also switch
        /// FlatStyle (Standard when enabled, System when disabled), so the enabled state shows in
        /// their style.
        /// </summary>
        private void SetButtonEnabled(Button button, bool enabled) {
            if (this.isBatchUpdating) enabled = false;
            button.Enabled = enabled;
            if (button.Image == null) {
                if (enabled) {
                    button.FlatStyle = FlatStyle.Standard;
                } else {
                    button.FlatStyle = FlatStyle.System;
                }
            }
        }

        /// <summary>
        /// Currently only re-shows the record and the button states; it does not rebuild controls.
        /// </summary>
        internal void RefreshAll() {
            RefreshRecord();
        }

        /// <summary>
        /// Does nothing during layout editing. Otherwise it restores focus to the last field or
        /// property, then focuses the panel itself.
        /// </summary>
        internal void ReturnFocus() {
            if (mainService.IsBusy) return;
            RestoreFocus();
            this.Focus();
        }

        /// <summary>
        /// Switches to the tab that holds the property's value item when that tab is not the
        /// current one, then focuses the hosted control.
        /// </summary>
        internal void FocusProperty(Context.Property property) {
            ContextLayout.PropertyItem item = layout.FindValueItem(property);
            if (item == null) return;
            if (item.ContextKey != null && item.ContextKey != layout.Name) {
                SelectTab(item.ContextKey);
            }
            var control = item.HostControl;
            if (!control.Focused) {
                FocusControl(control);
            }
        }

        /// <summary>
        /// Only tabs that already exist in the strip can be selected; an unknown key is ignored.
        /// </summary>
        private void SelectTab(string key) {
            TabItem tab;
            if (tabStrip.GetTabsByKey().TryGetValue(key, out tab)) {
                tabStrip.SelectedTab = tab;
            }
        }

        /// <summary>
        /// Focusing a child can make WinForms scroll it into view, so the scroll position is saved
        /// first and restored afterwards. AutoScrollPosition reads back negative offsets but is set
        /// with positive ones, hence the sign change. Multi-line text boxes get their selection
        /// cleared so entering them does not select all text.
        /// </summary>
        private void FocusControl(System.Windows.Forms.Control control) {
            if (control.Focused) return;
            System.Drawing.Point scroll = this.AutoScrollPosition;
            control.Focus();
            if (control is System.Windows.Forms.TextBox && (control as System.Windows.Forms.TextBox).Multiline) {
                (control as System.Windows.Forms.TextBox).SelectionLength = 0;
            }
            this.AutoScrollPosition = new Point(-scroll.X, -scroll.Y);
        }

        /// <summary>
        /// Moves focus among the property fields and command buttons of the current tab, in the
        /// items' sort order, reversed when backward is true. It starts after the current control
        /// or, with no current control, just before the checked item with the lowest SortKey. It
        /// then walks forward with wrap-around and stops at the first editable checked property or
        /// enabled checked button; a full lap without a match leaves focus unchanged.
        /// </summary>
        private void MoveFocus(System.Windows.Forms.Control current, bool backward) {
            List<ContextLayout.LayoutItem> items = new List<ContextLayout.LayoutItem>(layout.Items.Count);
            foreach (ContextLayout.LayoutItem item in layout.Items) {
                if (layout.MatchesCurrentName(item)) {
                    if (item is ContextLayout.PropertyItem) {
                        items.Add(item);
                    } else if (item is ContextLayout.CommandButtonItem) {
                        items.Add(item);
                    }
                }
            }
            if (items.Count == 0) return;
            items.Sort();
            if (backward) items.Reverse();

            int start = -1;

            if (current != null) {
                for (int index = 0; index < items.Count; index++) {
                    if (current == items[index].HostControl) {
                        start = index;
                        break;
                    }
                }
                // A current control that belongs to no item of this tab leaves focus where it is.
                if (start == -1) return;
            } else {
                int lowest = items.Count;
                for (int index = 0; index < items.Count; index++) {
                    ContextLayout.LayoutItem candidate = items[index];
                    // Picks the checked item with the smallest SortKey and starts one step before
                    // it so the loop lands on it first. If that item is at index 0 the start
                    // becomes -1, which the line below turns into the last index.
                    if (candidate.IsChecked && candidate.SortKey != -1 && lowest > candidate.SortKey) {
                        lowest = candidate.SortKey;
                        start = index - 1;
                    }
                }
            }

            // Example with 4 items and no start found: start becomes 3, and the first position
            // tried is (3+1)%4 = 0. With a single item that is also the current control, the first
            // step wraps straight back to start and the loop ends without moving.
            if (start == -1) start = items.Count - 1;
            int position = start;
            while (position < items.Count) {
                position = (position + 1) % items.Count;
                if (position == start) {
                    break;
                }
                ContextLayout.LayoutItem next = items[position];
                System.Windows.Forms.Control control = next.HostControl;
                if (next is ContextLayout.PropertyItem) {
                    Context.Property property = ((ContextLayout.PropertyItem)next).BoundProperty;
                    if (property.AllowEdit && next.IsChecked && control != null) {
                        FocusControl(control);
                        // The chosen property becomes focusedProperty, which lets CaptureFieldText
                        // accept text from it. Focusing a button clears focusedProperty.
                        focusedProperty = property;
                        return;
                    }
                } else if (next is ContextLayout.CommandButtonItem) {
                    if (next.IsChecked && control != null && control.Enabled) {
                        FocusControl(control);
                        focusedProperty = null;
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Tab from the register button moves focus manually. Setting IsInputKey stops WinForms'
        /// own Tab navigation from running after MoveFocus.
        /// </summary>
        private void OnRegisterPreviewKeyDown(object sender, System.Windows.Forms.PreviewKeyDownEventArgs e) {
            var control = (System.Windows.Forms.Control)sender;
            if (e.KeyCode == System.Windows.Forms.Keys.Tab) {
                MoveFocus(control, e.Shift);
                e.IsInputKey = true;
            }
        }

        /// <summary>
        /// Shared preview handler for fields and the delete, cancel and new buttons. Tab stores the
        /// text and moves on only if validation passes. Enter on a button acts as a click and then
        /// moves focus. Ctrl+Z or Ctrl+Y in a text box with nothing left to undo falls through to
        /// the panel-wide undo service.
        /// </summary>
        private void OnFieldPreviewKeyDown(object sender, System.Windows.Forms.PreviewKeyDownEventArgs e) {
            var control = (System.Windows.Forms.Control)sender;
            if (e.KeyCode == System.Windows.Forms.Keys.Tab) {
                CaptureFieldText(control);
                if (ValidateField(control)) {
                    MoveFocus(control, e.Shift);
                }
                e.IsInputKey = true;
            } else if (e.KeyCode == System.Windows.Forms.Keys.Return) {
                // Multi-line text boxes keep Enter so that it inserts a line break.
                if (control is System.Windows.Forms.TextBox && ((System.Windows.Forms.TextBox)control).Multiline) {
                    // 複数行TextBoxならEnterはそのまま
                    return;
                }
                // 入力キーとして通知する
                e.IsInputKey = true;
                if (control is System.Windows.Forms.Button) { // 追加/取消 ボタンでEnterを押したとき
                    if (control == this.newButton) {
                        OnNewClick(newButton, System.EventArgs.Empty);
                    } else if (control == this.registerButton) {
                        OnRegisterClick(registerButton, System.EventArgs.Empty);
                    } else if (control == this.cancelButton) {
                        OnCancelClick(cancelButton, System.EventArgs.Empty);
                    } else {// 機能ボタン
                        // Any other button is a function button whose Tag is its command item; its
                        // command runs directly.
                        var command = (control.Tag as ContextLayout.CommandButtonItem).Command;
                        if (command != null) {
                            RunCommand(command, control as System.Windows.Forms.Button);
                        }
                    }
                    MoveFocus(control, e.Shift);
                }
            } else if (e.Modifiers == System.Windows.Forms.Keys.Control) {
                if (e.KeyCode == System.Windows.Forms.Keys.Z) {
                    System.Windows.Forms.TextBox textBox = control as System.Windows.Forms.TextBox;
                    // SetTextBoxValue clears the text box's own undo buffer after every
                    // programmatic fill. CanUndo is therefore false until the user types, and
                    // until then undo goes to undoService.
                    if (textBox != null && !textBox.CanUndo) {
                        if (undoService.CanUndo) {
                            undoService.Undo();
                            e.IsInputKey = true;
                            return;
                        }
                    }
                } else if (e.KeyCode == System.Windows.Forms.Keys.Y) {
                    System.Windows.Forms.TextBox textBox = control as System.Windows.Forms.TextBox;
                    if (textBox != null && !textBox.CanUndo) {
                        if (undoService.CanRedo) {
                            undoService.Redo();
                            e.IsInputKey = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Arrow keys are claimed as input keys so that OnKeyDown receives them and can nudge
        /// selected items.
        /// </summary>
        protected override bool IsInputKey(System.Windows.Forms.Keys keyData) {
            switch (keyData) {
                case System.Windows.Forms.Keys.Left:
                case System.Windows.Forms.Keys.Right:
                case System.Windows.Forms.Keys.Up:
                case System.Windows.Forms.Keys.Down:
                    return true;
            }
            return base.IsInputKey(keyData);
        }

        protected override void OnKeyDown(System.Windows.Forms.KeyEventArgs e) {
            base.OnKeyDown(e);
            HandleKeyCommand(e);
        }

        /// <summary>
        /// Two key maps. While mainService.IsBusy (layout editing) the keys act on layout items:
        /// Esc cancels the drag, Delete removes the selection, Ctrl+A, Ctrl+D, Ctrl+Z/Y, and arrows
        /// move the selection by one pixel. Otherwise the keys act on the record: Ctrl+Enter
        /// commits, Ctrl+Delete deletes, Ctrl+N adds, Esc cancels editing, and Ctrl+Z/Y act only
        /// when a button has focus.
        /// </summary>
        internal void HandleKeyCommand(System.Windows.Forms.KeyEventArgs e) {
            if (mainService.IsBusy) {
                switch (e.KeyCode) {
                    case System.Windows.Forms.Keys.Escape:
                        this.CancelEdit();
                        e.Handled = true;
                        break;
                    case System.Windows.Forms.Keys.Delete:
                        DeleteSelectedItems();
                        e.Handled = true;
                        break;
                    case System.Windows.Forms.Keys.A:
                        // Modifiers must equal Control exactly, so Ctrl+Shift+A does nothing. The
                        // Z and Y cases test e.Control and also accept extra modifiers.
                        if (e.Modifiers == System.Windows.Forms.Keys.Control) {
                            SelectAllItems();
                            e.Handled = true;
                        }
                        break;
                    case System.Windows.Forms.Keys.D:
                        if (e.Modifiers == System.Windows.Forms.Keys.Control) {
                            DuplicateSelected();
                            e.Handled = true;
                        }
                        break;
                    case System.Windows.Forms.Keys.Z:
                        if (e.Control) {
                            undoService.Undo();
                            e.Handled = true;
                        }
                        break;
                    case System.Windows.Forms.Keys.Y:
                        if (e.Control) {
                            undoService.Redo();
                            e.Handled = true;
                        }
                        break;
                    case System.Windows.Forms.Keys.Left:
                        MoveSelected(-1, 0);
                        e.Handled = true;
                        break;
                    case System.Windows.Forms.Keys.Right:
                        MoveSelected(1, 0);
                        e.Handled = true;
                        break;
                    case System.Windows.Forms.Keys.Up:
                        MoveSelected(0, -1);
                        e.Handled = true;
                        break;
                    case System.Windows.Forms.Keys.Down:
                        MoveSelected(0, 1);
                        e.Handled = true;
                        break;
                }
            } else {
                switch (e.KeyCode) {
                    case System.Windows.Forms.Keys.Return:
                        if (e.Control) {
                            CommitPendingEdit();
                            e.Handled = true;
                        }
                        break;
                    case System.Windows.Forms.Keys.Delete:
                        if (e.Control && context.AllowDelete) {
                            DeleteRecord();
                            e.Handled = true;
                        }
                        break;
                    case System.Windows.Forms.Keys.N:
                        if (e.Control) {
                            // The field being typed in is stored before the new record is created,
                            // so its text is not lost from EnumName.
                            this.CommitActiveField();
                            if (context.AllowUpdate) {
                                AddNewRecord();
                            }
                            e.Handled = true;
                        }
                        break;
                    case System.Windows.Forms.Keys.Escape:
                        view.CancelEditing();
                        e.Handled = true;
                        break;
                    case System.Windows.Forms.Keys.Z:
                        if (e.Control && undoService.CanUndo) {
                            // Undo here is limited to buttons; text fields route their undo
                            // through OnFieldPreviewKeyDown instead.
                            if (this.ActiveControl is System.Windows.Forms.Button) {
                                undoService.Undo();
                                e.Handled = true;
                            }
                        }
                        break;
                    case System.Windows.Forms.Keys.Y:
                        if (e.Control && undoService.CanRedo) {
                            if (this.ActiveControl is System.Windows.Forms.Button) {
                                undoService.Redo();
                                e.Handled = true;
                            }
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Wraps the items returned by ExtractSelected in a bulk delete command for the undo
        /// service, then rebuilds the whole view.
        /// </summary>
        private void DeleteSelectedItems() {
            var items = layout.ExtractSelected();
            PartChangeCommand change = new PartBulkDeleteCommand(context, items.ToArray());
            undoService.AddAction(change);
            this.RefreshView();
        }

        /// <summary>
        /// Selects every item in layout.Items, including items on other tabs, because no tab filter
        /// is applied here.
        /// </summary>
        private void SelectAllItems() {
            foreach (ContextLayout.LayoutItem item in layout.Items) {
                item.IsSelected = true;
            }
            this.canvasPanel.Invalidate();
        }

        /// <summary>
        /// Enter in a single-line field. On a command button it runs the command. On a property
        /// field it stores the text and, when validation passes, moves focus (Shift+Enter goes
        /// backward). ConfigureTextBox removes this handler from multi-line text boxes.
        /// </summary>
        private void OnFieldKeyDown(object sender, System.Windows.Forms.KeyEventArgs e) {
            if (e.KeyCode != System.Windows.Forms.Keys.Return) return;
            System.Windows.Forms.Control control = (System.Windows.Forms.Control)sender;
            object tag = control.Tag;
            if (tag == null) return;
            if (tag is ContextLayout.CommandButtonItem) {
                UserCommand command = (tag as ContextLayout.CommandButtonItem).Command;
                RunCommand(command, control as System.Windows.Forms.Button);
            } else if (tag is ContextLayout.PropertyItem) {
                CaptureFieldText(control);
                if (ValidateField(control)) {
                    MoveFocus(control, e.Shift);
                }
            }
        }

        /// <summary>
        /// Puts the record's stored value back into the control and selects it. ValidateField uses
        /// this when a key property fails to commit.
        /// </summary>
        private void RestoreFieldValue(ContextLayout.PropertyItem item, ContextData record) {
            object value = record[item.BoundProperty];
            DisplayFieldValue(item, value);
            item.HostControl.Select();
        }

        /// <summary>
        /// Copies the control's current text into item.EnumName, the pending text each item holds
        /// until it is saved. It only accepts text from the property that currently has focus,
        /// which keeps stale controls from overwriting the buffer. A change marks the form as
        /// edited.
        /// </summary>
        private void CaptureFieldText(System.Windows.Forms.Control control) {
            ContextLayout.PropertyItem item = control.Tag as ContextLayout.PropertyItem;
            if (item == null) return;
            Context.Property property = item.BoundProperty;
            if (property == null || property != focusedProperty) return;
            string text;
            // Text editors read the raw text and reset Modified, so DisplayFieldValue may
            // overwrite the box again until the user types.
            if (IsTextInput(property) && control is System.Windows.Forms.TextBox) {
                System.Windows.Forms.TextBox textBox = control as System.Windows.Forms.TextBox;
                text = textBox.Text;
                textBox.Modified = false;
            } else if (control is NullableDatePicker) { // 日付入力Control
                NullableDatePicker picker = control as NullableDatePicker;
                if (picker.IsNullValue) {
                    text = null;
                } else {
                    text = picker.Text;
                }
            } else if (control is System.Windows.Forms.CheckedListBox) {
                text = Model.CastString(AddinView.GetListValue(control, property));
            } else if (control is System.Windows.Forms.ListBox) {
                text = Model.CastString(AddinView.GetListValue(control, property));
            } else if (control is System.Windows.Forms.ComboBox) {
                text = (control as System.Windows.Forms.ComboBox).Text;
            } else {
                text = control.Text;
            }
            // Plain string inequality, so repeating the same text does not start a new edit
            // ticket.
            if (item.EnumName != text) {
                item.EnumName = text;
                MarkEdited();
            }
        }

        /// <summary>
        /// A fresh sequence id rather than a flag, so SaveRecord can tell whether another edit
        /// arrived while it was saving.
        /// </summary>
        private void MarkEdited() {
            editTicket = Startup.NextSequenceId;
        }

        /// <summary>
        /// Returns true (let focus move) when there is no editing record, no bound property, or
        /// nothing pending. With pending edits it commits immediately for custom properties. On
        /// failure it returns false so focus stays, and for key properties it first restores the
        /// stored value. Any exception during the commit is swallowed and the method returns true.
        /// </summary>
        private bool ValidateField(System.Windows.Forms.Control control) {
            ContextData record = this.view.EditingRecord;
            if (record == null) return true;
            ContextLayout.PropertyItem item = control.Tag as ContextLayout.PropertyItem;
            if (item == null) return true;
            Context.Property property = item.BoundProperty;
            if (property == null) return true;
            if (IsEditing) {
                try {
                    if (!CommitFieldIfNeeded(property)) {
                        if (property.IsKey) {
                            RestoreFieldValue(item, record);
                            return false;
                        }
                        return false;
                    }
                } catch {
                }
            }
            return true;
        }

        /// <summary>
        /// Text and multi-line editors always count as free text. Code and number text boxes count
        /// only when the property is marked Editable.
        /// </summary>
        private bool IsTextInput(Context.Property property) {
            switch (property.CellEditor) {
                case ContextLayout.ControlKind.TextBox:
                case ContextLayout.ControlKind.MultiLineTextBox:
                    return true;
                case ContextLayout.ControlKind.CodeTextBox:
                case ContextLayout.ControlKind.NumberTextBox:
                    return property.Editable;
            }
            return false;
        }

        /// <summary>
        /// Clicking or double-clicking a file field opens the current file; when the field is empty
        /// it opens the file chooser instead.
        /// </summary>
        private void OnFileFieldClick(object sender, System.EventArgs e) {
            ContextLayout.PropertyItem item = ((System.Windows.Forms.Control)sender).Tag as ContextLayout.PropertyItem;
            if (!OpenFieldFile(item)) {
                SelectFile(item);
            }
        }

        /// <summary>
        /// Returns true when there is nothing to do because no record is selected, false when the
        /// value is empty (so the caller can offer a choice), and true after asking the view to
        /// open the file.
        /// </summary>
        private bool OpenFieldFile(ContextLayout.PropertyItem item) {
            Context.Property property = item.BoundProperty;
            if (context.IsNotSelected) return true;
            object value = item.EnumName;
            if (Model.IsNullOrEmptyOrSpace(value)) return false;
            view.OpenFile(property, value);
            return true;
        }

        /// <summary>
        /// Full rebuild. The New button's visibility follows AllowUpdate outside layout editing.
        /// The tabs are rebuilt first because they can change layout.Name. The fonts must exist
        /// before BuildControls creates controls. The record is shown last.
        /// </summary>
        internal void RefreshView() {
            if (!mainService.IsBusy) {
                newButton.Visible = context.AllowUpdate;
            }
            this.BuildTabs();
            this.FontSizeLevel = layout.SizeLevel;
            BuildControls();
            this.RefreshRecord();
        }

        /// <summary>
        /// Lighter refresh that restyles the controls that already exist. It applies the context's
        /// form background unless it is Transparent.
        /// </summary>
        internal void RefreshViewFromContext() {
            if (context.FormBackColor != System.Drawing.Color.Transparent) {
                SetCanvasBackColor(context.FormBackColor);
            }
            this.BuildTabs();
            this.FontSizeLevel = layout.SizeLevel;
            ApplyStyles();
            this.RefreshRecord();
        }

        /// <summary>
        /// Shows the record and then re-evaluates the buttons, because the button state depends on
        /// the record that ShowRecord selects.
        /// </summary>
        private void RefreshRecord() {
            this.ShowRecord();
            this.UpdateCommandButtons();
        }

        /// <summary>
        /// A last control without a Tag (one not bound to an item) restarts the search from the
        /// first-by-SortKey item. Without any last control nothing happens.
        /// </summary>
        internal void MoveFocusNext(bool backward) {
            Control current = this.lastActiveControl;
            if (current != null) {
                if (current.Tag == null) {
                    MoveFocus(null, backward);
                } else {
                    MoveFocus(current, backward);
                }
            }
        }

        /// <summary>
        /// Changing layout.Name changes which items every other method sees. The controls are then
        /// rebuilt and focus is restored for the new tab before the record is re-shown.
        /// </summary>
        private void OnTabSelected(string key) {
            layout.Name = key;
            tabStrip.SelectTabByKey(key);
            BuildControls();
            RestoreFocus();
            this.RefreshRecord();
            mainService.ClearSelection();
        }

        /// <summary>
        /// Focus priority: the property that last had focus, then the last focused item's control,
        /// then the first item by SortKey.
        /// </summary>
        private void RestoreFocus() {
            if (this.focusedProperty != null) {
                this.FocusProperty(this.focusedProperty);
            } else if (lastFocusedItem != null) {
                this.FocusControl(this.lastFocusedItem.HostControl);
            } else {
                MoveFocus(null, false);
            }
        }

        private void ClearEditTicket() {
            editTicket = 0;
        }

        // 
        // フォームを閉じる前に確認する
        // 
        internal bool CommitPendingEdit() {
            // Stores the active field's text first so it is part of the save, then registers the
            // record.
            CommitActiveField();
            return Register();
        }

        // 
        // カレントの行をUpdateする
        // 
        private bool SaveRecord() {
            // Writes the form's field values into the editing record and commits it. Each editable
            // property whose control value differs from the record is assigned through the view,
            // and its old value is kept for undo. Relations and structure edits follow for the
            // properties that actually changed. If nothing was being edited and the record's
            // version did not move, the record is only confirmed; otherwise it is committed,
            // propagated in the background and the views are refreshed on the UI thread.
            SaveRecordWorker worker = new SaveRecordWorker();
            worker.owner = this;
            worker.record = this.view.EditingRecord;
            if (worker.record == null) return true;
            Dictionary<Context.Relation, IList<ContextData>> structureTargets = null;
            // Structure-edit targets are collected before any value changes, so they reflect the
            // record as it was.
            if (context.IsUserStructureEdit) {
                structureTargets = context.GetStructureEditTargets(worker.record);
            }
            // Snapshots of the edit ticket and the record version. The ticket lets a newer edit
            // survive this save; the version tells whether anything was really written.
            uint ticket = editTicket;
            uint revision = worker.record.Element.Version;
            Dictionary<Context.Property, object> oldValues = new Dictionary<Context.Property, object>();
            Dictionary<Context.Property, bool> changed = new Dictionary<Context.Property, bool>();
            foreach (Context.Property property in context.PropertyList) {
                object value;
                if (property.AllowEdit && TryReadFieldValue(property, out value)) {
                    object current = worker.record[property];
                    if (!Model.EqualsValue(current, value, property.DataType)) {
                        oldValues[property] = current;
                        AssignResult result = view.AssignValue(worker.record, property, value);
                        if (result == AssignResult.Assigned) {
                            changed[property] = true;
                        } else if (result != AssignResult.NotChanged) {
                            break;
                        }
                    }
                }
            }
            TaskWorld world = new TaskWorld(context.Frame);
            foreach (KeyValuePair<Context.Property, bool> pair in changed) {
                context.ApplyRelationsForProperty(worker.record, pair.Key, world);
            }
            if (changed.Count > 0) {
                // The version bump, the undo entry and the structure edits happen only when at
                // least one property really changed. The structure edits run inside one
                // DataManager batch.
                worker.record.UpdateVersion();
                undoService.RecordValues(worker.record, oldValues);
                if (structureTargets != null) {
                    this.mainForm.DataManager.BeginBatch();
                    context.ApplyStructureEditTargets(structureTargets, worker.record, changed);
                    this.mainForm.DataManager.EndBatch();
                }
            }
            bool saved;
            if (!IsEditing && revision == worker.record.Element.Version) {
                saved = view.ConfirmRecord(worker.record);
                if (saved) view.RefreshViews(false);
            } else {
                saved = view.CommitRecord(worker.record);
                if (saved) {
                    // The ticket is cleared only if no MarkEdited call replaced it during the
                    // save.
                    if (ticket == editTicket) editTicket = 0;
                    ShowRecord();
                    // PropagateRecord runs on a background thread through the worker, and
                    // CompleteSave is queued for the UI thread to refresh the selection, the
                    // register font and the views.
                    mainForm.RunInBackground(new ParameterizedThreadStart(worker.SaveInBackground));
                    mainForm.InvokeOnUi(new MethodInvoker(worker.CompleteSave));
                }
            }
            return saved;
        }

        /// <summary>
        /// The register button is drawn bold and underlined while an edit is pending and in its
        /// item's plain font otherwise. Nothing happens until the button's Tag holds its layout
        /// item.
        /// </summary>
        internal void UpdateFocusedFont() {
            var item = this.registerButton.Tag as ContextLayout.LayoutItem;
            if (item == null) return;

            if (IsEditing) {
                var font = item.Font;
                var style = System.Drawing.FontStyle.Bold | FontStyle.Underline;
                registerButton.Font = new System.Drawing.Font(font, style);
            } else {
                registerButton.Font = item.Font;
            }
        }

        /// <summary>
        /// Fills every property control from the selected record. The version used is the larger of
        /// the entity's change version and the context's view version; if the record and that
        /// version are the same as last time, the whole pass is skipped. Example: the same record
        /// is shown again with shownVersion 7, and neither version has passed 7, so the method
        /// returns early. Outside layout editing only.
        /// </summary>
        private void ShowRecord() {
            if (mainService.IsBusy) {
                return;
            }
            ContextData record = context.SelectedRecord;
            if (record == null) {
                // Without a record there is no edit to keep, so the pending ticket is dropped.
                ClearEditTicket();
                return;
            }
            bool editing = this.IsEditing;
            uint version = context.EntityClass.ChangeVersion;
            if (version < context.ViewVersion) {
                version = context.ViewVersion;
            }
            if (record != view.EditingRecord) {
                view.EditingRecord = record;
            } else if (shownVersion == version) {
                return;
            }
            shownVersion = version;
            ExpressionEvaluator evaluator = ExpressionEvaluator.Create(context, record, null);
            record.ApplyEmphasisConditions();
            foreach (ContextLayout.LayoutItem item in context.StoreState.Items) {
                ContextLayout.PropertyItem propertyItem = item as ContextLayout.PropertyItem;
                if (propertyItem == null || propertyItem.isHiddenValue) continue;
                Context.Property property = propertyItem.BoundProperty;
                // While the user is editing, editable fields keep what the user typed. A read-only
                // field is refreshed unless its property CanSetEditable, which also keeps its
                // value. Example: while editing, an AllowEdit field is skipped entirely, but a
                // read-only field without CanSetEditable is refreshed.
                if (editing && property.AllowEdit) continue;
                if (!editing || !property.CanSetEditable) {
                    object value = record[property];
                    DisplayFieldValue(propertyItem, value);
                }
                // Colours are reapplied even for fields whose value was kept, so emphasis
                // conditions track the record.
                if (propertyItem.HasValue && propertyItem.HostControl != null) {
                    ApplyFieldColors(propertyItem, evaluator);
                }
            }
            this.canvasPanel.Invalidate(true);
            this.Invalidate(true);
        }

        /// <summary>
        /// Computes editability from AllowEdit; an attribute override is only consulted when
        /// AllowEdit is already true. Text boxes stay enabled whenever a record exists and use
        /// ReadOnly for non-editable values, so the text can still be selected and copied. Buttons
        /// follow only the presence of a record, and every other control is enabled only when it is
        /// editable and a record exists.
        /// </summary>
        private void ApplyFieldEnabled(bool hasRecord, ContextData record, ContextLayout.PropertyItem item) {
            Context.Property property = item.BoundProperty;
            bool editable = property.AllowEdit;
            Entity.Attribute attribute = property.Attribute;
            if (editable && attribute != null) {
                if (attribute.HasEditOverride) {
                    editable = attribute.EditOverride;
                }
            }

            bool enabled = hasRecord & editable;
            System.Windows.Forms.Control control = item.HostControl;
            if (control is System.Windows.Forms.TextBox) {
                if (!hasRecord) {
                    control.Enabled = false;
                } else if (!editable) {
                    control.Enabled = true;
                } else {
                    control.Enabled = enabled;
                }
                ((System.Windows.Forms.TextBox)control).ReadOnly = !editable;
            } else if (control is Button) {
                SetButtonEnabled((System.Windows.Forms.Button)control, hasRecord);
            } else {
                control.Enabled = enabled;
            }
        }

        /// <summary>
        /// Asks what to do with pending edits before leaving the record. Returns false only when
        /// the user cancels or the save fails. Without pending edits the view confirms the record.
        /// Auto-size layouts save without asking. Otherwise a dialog's choice index 0 saves, 2
        /// aborts, and any other choice discards through CancelEditing.
        /// </summary>
        internal bool ConfirmPendingChanges() {
            if (!IsEditing) {
                if (!view.ConfirmRecord(view.EditingRecord)) return false;
            } else {
                if (context.StoreState.IsAutoSize) {
                    return SaveRecord();
                } else {
                    int choice = Startup.ShowChoiceDialog(LocalizedMessage.CreateMessage(2201, "「{0}」で選択している行の内容が変更されています。\n確定しますか?", context.DisplayName), "", view.Title, new string[] { "確定する(&Y)", "確定しない(&N)", "キャンセル(&C)" });
                    if (choice == 2) return false;
                    if (choice == 0) {
                        return SaveRecord();
                    }
                    view.CancelEditing();
                }
            }
            return true;
        }

        /// <summary>
        /// Reads the typed value of one property's control and casts it to the property type.
        /// Returns false when the property has no value item, or its value item has no control yet;
        /// SaveRecord then leaves that property alone.
        /// </summary>
        private bool TryReadFieldValue(Context.Property property, out object result) {
            result = null;
            ContextLayout.PropertyItem item = layout.FindValueItem(property);
            if (item == null) return false;
            if (item.HasValue && item.HostControl == null) return false;
            object value = null;
            switch (property.CellEditor) {
                case ContextLayout.ControlKind.TextBox:
                case ContextLayout.ControlKind.MultiLineTextBox:
                    System.Windows.Forms.TextBox textBox = item.HostControl as System.Windows.Forms.TextBox;
                    // For non-string properties an empty text box means DBNull. Otherwise the
                    // pending EnumName text is parsed rather than the box's display text.
                    if (property.DataType != Model.DataTypes.String && string.IsNullOrEmpty(textBox.Text)) { // 数値型のnull空白は、
                        value = System.DBNull.Value;
                    } else {
                        Model.TryCastObject(property, item.EnumName, out value);
                    }
                    break;
                case ContextLayout.ControlKind.PictureBox:
                case ContextLayout.ControlKind.FileButton:
                case ContextLayout.ControlKind.HtmlPreview:
                case ContextLayout.ControlKind.WebBrowser:
                    value = item.EnumName;
                    break;

                case ContextLayout.ControlKind.DatePicker:
                    NullableDatePicker picker = item.HostControl as NullableDatePicker;
                    // An empty date picker or numeric box returns true with a null result and
                    // skips the final cast, so SaveRecord treats null as the value to compare.
                    if (string.IsNullOrEmpty(picker.Text)) {
                        return true;
                    } else {
                        if (picker.IsNullValue) {
                            value = null;
                        } else {
                            value = picker.DateValue.Date;
                        }
                    }
                    break;
                case ContextLayout.ControlKind.NumericUpDown:
                    System.Windows.Forms.NumericUpDown numeric = item.HostControl as System.Windows.Forms.NumericUpDown;
                    if (string.IsNullOrEmpty(numeric.Text)) {
                        return true;
                    } else {
                        value = numeric.Value;
                    }
                    break;
                case ContextLayout.ControlKind.EditableComboBox:
                case ContextLayout.ControlKind.ComboBox:
                    // Combo editors read the enumeration value rather than the shown text, so a
                    // displayed label maps back to its stored value.
                    value = ReadEnumerationValue(item.HostControl, property);
                    break;
                case ContextLayout.ControlKind.CheckedListBox:
                    value = AddinView.GetListValue(item.HostControl, property);
                    break;
                default:
                    value = item.EnumName;
                    break;
            }
            result = Model.CastObject(property, value);
            return true;
        }

        /// <summary>
        /// Null when the property has no enumeration. A ComboBox reads its value through
        /// PropertyValueBox. Any other control, such as the read-only text box that CreateComboBox
        /// uses for non-editable properties, is looked up by its text.
        /// </summary>
        private object ReadEnumerationValue(System.Windows.Forms.Control control, Context.Property property) {
            Enumeration enumeration = property.Enumeration;
            if (enumeration == null) return null;
            if (control is System.Windows.Forms.ComboBox) {
                var combo = (System.Windows.Forms.ComboBox)control;
                return PropertyValueBox.GetValue(property, combo);
            } else {
                return enumeration.FindValue(control.Text);
            }
        }

        /// <summary>
        /// Colours one field. The back colour comes from the first of these that applies: required
        /// with a record (MistyRose), an emphasis colour number, read-only (system Control), or the
        /// item's own colour. The fore colour comes from the emphasis text colour or a contrast
        /// colour against the back colour. A transparent or empty back colour falls back to the
        /// Window colour and is written back to the item.
        /// </summary>
        internal void ApplyFieldColors(ContextLayout.PropertyItem item, ExpressionEvaluator evaluator) {
            Context.Property property = item.BoundProperty;
            bool noRecord = evaluator.CurrentRecord == null;

            int backColorNumber = -1;
            int textColorNumber = -1;
            if (!noRecord) {
                // A key property whose value is duplicated gets sheet colour 0 in place of any
                // emphasis condition.
                if (property.IsKey && evaluator.CurrentRecord.Element.IsKeyDuplicated) {
                    backColorNumber = 0;
                } else {
                    EmphasizePropertyCondition condition = context.FindEmphasizeCondition(property, evaluator);
                    if (condition != null) {
                        backColorNumber = condition.BackColorNumber;
                        textColorNumber = condition.TextColorNumber;
                    }
                }
            }
            var control = item.HostControl;
            if (control is System.Windows.Forms.ComboBox) {
                var combo = control as System.Windows.Forms.ComboBox;
                System.Drawing.Color back;
                if (!noRecord && item.IsRequired) {
                    back = System.Drawing.Color.MistyRose;
                } else if (backColorNumber >= 0) {
                    back = project.GetSheetColor(backColorNumber);
                } else if (!property.AllowEdit) {
                    back = System.Drawing.SystemColors.Control;
                } else {
                    back = item.BackColor;
                }
                if (back == System.Drawing.Color.Transparent || back.IsEmpty) {
                    back = System.Drawing.SystemColors.Window;
                    item.BackColor = back;
                }
                combo.BackColor = back;

                System.Drawing.Color fore;
                if (textColorNumber > -1) {
                    fore = project.GetSheetColor(textColorNumber);
                } else {
                    fore = GridBase.GetContrastColor(back, Color.White, item.ForeColor);
                }
                combo.ForeColor = fore;
                if (property.CellEditor == ContextLayout.ControlKind.ComboBox) {
                    // ComboBox editors switch to Flat style only while an emphasis back colour
                    // applies and use System style otherwise; editable combo boxes always stay
                    // System.
                    combo.FlatStyle = backColorNumber < 0 ? FlatStyle.System : FlatStyle.Flat;
                } else {
                    combo.FlatStyle = System.Windows.Forms.FlatStyle.System;
                }
            } else if (control is System.Windows.Forms.PictureBox) {
                var pictureBox = control as System.Windows.Forms.PictureBox;
                System.Drawing.Color back;
                // A picture showing its error image always gets the system Control back colour,
                // whatever the other settings say.
                if (pictureBox.Image == pictureBox.ErrorImage) {
                    back = System.Drawing.SystemColors.Control;
                } else if (!noRecord && item.IsRequired) {
                    back = System.Drawing.Color.MistyRose;
                } else if (backColorNumber >= 0) {
                    back = project.GetSheetColor(backColorNumber);
                } else {
                    back = item.BackColor;
                    if (back == System.Drawing.Color.Transparent || back.IsEmpty) {
                        if (!pictureBox.Enabled) {
                            back = System.Drawing.SystemColors.Control;
                        }
                    }
                }
                pictureBox.BackColor = back;
            } else if (control != null) {

                System.Drawing.Color back;
                if (!noRecord && item.IsRequired) {
                    back = System.Drawing.Color.MistyRose;
                } else if (backColorNumber >= 0) {
                    back = project.GetSheetColor(backColorNumber);
                } else if (!property.AllowEdit) {
                    back = System.Drawing.SystemColors.Control;
                } else {
                    back = item.BackColor;
                }
                if (back == System.Drawing.Color.Transparent || back.IsEmpty) {
                    back = System.Drawing.SystemColors.Window;
                    item.BackColor = back;
                }
                control.BackColor = back;
                System.Drawing.Color fore;
                // The placeholder look: an enabled, unfocused field with an empty value and hint
                // text shows the hint in light grey. Because OnFieldLeave clears focusedProperty
                // before recolouring, the grey returns as soon as focus leaves.
                if (control.Enabled && property != focusedProperty && Model.IsNullOrEmpty(item.EnumName) && !Model.IsNullOrEmpty(item.HintText)) {
                    fore = System.Drawing.Color.LightGray;
                } else if (textColorNumber > -1) {
                    fore = project.GetSheetColor(textColorNumber);
                } else {
                    fore = GridBase.GetContrastColor(back, Color.White, item.ForeColor);
                }
                control.ForeColor = fore;
            }
        }

        /// <summary>
        /// Pushes one value into a field's control according to the property's cell editor and
        /// refreshes item.EnumName to match. updatingControl is set for the duration so the change
        /// handlers can ignore these programmatic updates. Check boxes and radio buttons only
        /// update EnumName or the radio items, because the canvas paints them.
        /// </summary>
        private void DisplayFieldValue(ContextLayout.PropertyItem item, object value) {
            FieldValueBinding binding = new FieldValueBinding();
            binding.value = value;
            binding.owner = this;
            Control control = item.HostControl;
            binding.property = item.BoundProperty;
            updatingControl = control;
            switch (binding.property.CellEditor) {
                case ContextLayout.ControlKind.TextBox:
                case ContextLayout.ControlKind.MultiLineTextBox:
                case ContextLayout.ControlKind.CodeTextBox:
                case ContextLayout.ControlKind.NumberTextBox:
                    System.Windows.Forms.TextBox textBox = control as System.Windows.Forms.TextBox;
                    if (textBox != null) {
                        textBox.ReadOnly = !binding.property.AllowEdit;
                        // The text box is rewritten unless it is the focused, editable field and
                        // the user has modified it. This keeps typing intact while other values
                        // refresh.
                        if (focusedProperty != binding.property || !binding.property.AllowEdit || ((focusedProperty == binding.property) && !textBox.Modified)) {
                            SetTextBoxValue(textBox, item, binding.value);
                        }
                    }
                    item.EnumName = Model.CastStringForInput(binding.value, binding.property);
                    break;
                case ContextLayout.ControlKind.PictureBox:
                    ImageLoader loader = new ImageLoader();
                    loader.binding = binding;
                    loader.pictureBox = control as System.Windows.Forms.PictureBox;
                    if (loader.pictureBox != null) {
                        // Images load on a background thread through ImageLoader; only an empty
                        // value clears the picture and its tool tip at once.
                        if (Model.IsNullOrEmpty(loader.binding.value)) {
                            loader.pictureBox.Image = null;
                            SetToolTip(loader.pictureBox, null);
                        } else {
                            mainForm.RunInBackground(new ParameterizedThreadStart(loader.LoadImageInBackground));
                        }
                    }
                    item.EnumName = Model.CastStringForInput(loader.binding.value, loader.binding.property);
                    break;
                case ContextLayout.ControlKind.FileButton:
                    if (control is System.Windows.Forms.Button) {
                        var button = control as System.Windows.Forms.Button;
                        DisplayFileButton(item, binding.value, binding.property, button);
                    } else if (control is System.Windows.Forms.ListBox) {
                        AddinView.FillListBox(control as System.Windows.Forms.ListBox, binding.property, binding.value);
                        item.EnumName = Model.CastString(binding.value);
                    }
                    break;
                case ContextLayout.ControlKind.HtmlPreview:
                    var preview = control as PreviewControl;
                    if (Model.IsNullOrEmpty(binding.value)) {
                        preview.Clear();
                    } else {
                        // Loading the preview file is wrapped in the waiting indicator.
                        mainService.SetWaiting(true);
                        var fileName = view.ResolveFilePath(binding.property, binding.value);
                        preview.ShowFile(fileName);
                        mainService.SetWaiting(false);
                    }
                    item.EnumName = Model.CastStringForInput(binding.value, binding.property);
                    break;
                case ContextLayout.ControlKind.WebBrowser:
                    var browser = (System.Windows.Forms.WebBrowser)control;
                    string address = null;
                    if (Model.IsNullOrEmpty(binding.value)) {
                        address = null;
                    } else {
                        var text = Model.CastString(binding.value);
                        if (FileUtils.IsHttpUrl(text)) {
                            address = text;
                        } else {
                            address = view.ResolveUrl(binding.property, binding.value);
                        }
                    }
                    if (browser != null) {
                        var url = browser.Url;
                        if (Model.IsNullOrEmpty(binding.value)) {
                            // An empty value navigates to a blank page only when the browser is
                            // not already on one. Otherwise it navigates only when the address
                            // differs, which avoids reloading the same page on every refresh.
                            if (url != null && url.AbsolutePath != "blank") {
                                browser.Navigate("");
                            }
                        } else if (url == null || !url.Equals(address)) {
                            browser.Navigate(address);
                        }
                    }
                    item.EnumName = Model.CastStringForInput(binding.value, binding.property);
                    break;
                case ContextLayout.ControlKind.DatePicker:
                    var picker = control as NullableDatePicker;
                    if (Model.IsNullOrEmpty(binding.value)) {
                        picker.NullableValue = null;
                        item.EnumName = null;
                    } else {
                        System.DateTime date;
                        if (binding.value is System.DateTime) {
                            date = (System.DateTime)binding.value;
                        } else if (binding.value is string) {
                            date = System.DateTime.Parse((string)binding.value);
                        } else {
                            date = Model.Now;
                        }
                        // Dates that are MinValue or outside the picker's range display as
                        // Model.Now, but EnumName is still built from the original date.
                        if (date == System.DateTime.MinValue || date < picker.MinDate || picker.MaxDate < date) {
                            picker.NullableValue = Model.Now;
                        } else {
                            picker.NullableValue = date;
                        }
                        item.EnumName = Model.CastStringForInput(date, binding.property);
                    }
                    break;
                case ContextLayout.ControlKind.NumericUpDown:
                    (control as System.Windows.Forms.NumericUpDown).Value = Model.CastDecimal(binding.value);
                    item.EnumName = Model.CastStringForInput(binding.value, binding.property);
                    break;
                case ContextLayout.ControlKind.EditableComboBox:
                case ContextLayout.ControlKind.ComboBox:
                    if (control is System.Windows.Forms.ComboBox) {
                        var combo = control as System.Windows.Forms.ComboBox;
                        // FillComboBox sets the selection; EnumName then takes the combo's
                        // displayed text.
                        FillComboBox(item, combo, binding.property, binding.value);
                        item.EnumName = combo.Text;
                    } else if (control is System.Windows.Forms.TextBox) {
                        (control as System.Windows.Forms.TextBox).Text = Model.CastStringForDisplay(binding.value, binding.property);
                    }
                    break;
                case ContextLayout.ControlKind.CheckedListBox:
                    if (control is System.Windows.Forms.ListBox) {
                        AddinView.FillListBox(control as System.Windows.Forms.ListBox, binding.property, binding.value);
                    }
                    break;
                case ContextLayout.ControlKind.RadioButton:
                    SyncRadioItems(binding.property, binding.value);
                    break;
                case ContextLayout.ControlKind.CheckBox:
                    item.EnumName = Model.CastString(binding.value);
                    break;
            }
            // Displaying a stored value clears the required mark, so ApplyFieldColors drops the
            // MistyRose background.
            item.IsRequired = false;
            updatingControl = null;
        }

        /// <summary>
        /// Shows a loaded image scaled to fit the picture box while keeping its proportions.
        /// Example: a 400x200 image in a 100x100 box gives 400*100 &gt; 200*100, so the height
        /// becomes 100*200/400 = 50 and the thumbnail is 100x50. A null image shows the error image
        /// and a tool tip message that depends on whether the file exists.
        /// </summary>
        private void ShowImage(System.Windows.Forms.PictureBox pictureBox, string fileName, System.Drawing.Image image) {
            if (image != null) {
                var size = image.Size;
                if (size.Width > 0 && size.Height > 0) {
                    var width = pictureBox.Width;
                    var height = pictureBox.Height;
                    if (size.Width * height > size.Height * width) {
                        height = width * size.Height / size.Width;
                    } else {
                        width = size.Width * height / size.Height;
                    }
                    pictureBox.Image = image.GetThumbnailImage(width, height, null, IntPtr.Zero);
                }
                SetToolTip(pictureBox, fileName);
            } else {
                pictureBox.Image = pictureBox.ErrorImage;
                if (File.Exists(fileName))
                    SetToolTip(pictureBox, "画像ファイルが壊れているか対応している形式ではありません。" + fileName);
                else
                    SetToolTip(pictureBox, "画像ファイルが見つかりません。" + fileName);
            }
        }

        /// <summary>
        /// Plain tool tip; the icon is reset because the same ToolTip component also shows error
        /// and info balloons.
        /// </summary>
        private void SetToolTip(System.Windows.Forms.Control control, string text) {
            toolTip.ToolTipIcon = System.Windows.Forms.ToolTipIcon.None;
            toolTip.SetToolTip(control, text);
        }

        private void SetErrorToolTip(System.Windows.Forms.Control control, string text) {
            toolTip.ToolTipIcon = System.Windows.Forms.ToolTipIcon.Error;
            toolTip.SetToolTip(control, text);
        }

        /// <summary>
        /// Shows a file value on a button. expectedValue is the value's text at call time; the
        /// background icon load and the image clearing compare it with item.EnumName and do nothing
        /// if the field has changed since. An empty value shows the caption, the hint or the
        /// display name in a regular font. A value shows the caption, the URL or file name, or the
        /// reference name in bold, with a file icon only when no caption is set.
        /// </summary>
        private void DisplayFileButton(ContextLayout.PropertyItem item, object value, Context.Property property, System.Windows.Forms.Button button) {
            ButtonValueBinding binding = new ButtonValueBinding();
            binding.item = item;
            binding.button = button;
            binding.owner = this;
            binding.property = property;
            binding.value = value;
            if (binding.value is CloudDbConnector.FileReference) {
                binding.expectedValue = ((CloudDbConnector.FileReference)binding.value).BuildValueString();
            } else {
                binding.expectedValue = Model.CastStringForInput(binding.value, binding.property);
            }
            binding.item.EnumName = binding.expectedValue;

            if (Model.IsNullOrEmpty(binding.value)) {
                string title;
                if (!Model.IsNullOrEmpty(binding.item.Caption)) {
                    title = binding.item.Caption;
                } else if (binding.property.IsFormItem) {
                    title = binding.item.HintText;
                } else {
                    title = binding.property.DisplayName;
                }
                binding.button.Text = title;
                var regularFont = binding.button.Font;
                if (regularFont.Bold) {
                    binding.button.Font = new Font(regularFont, FontStyle.Regular);
                }
                // The image is cleared through InvokeOnUi and only if the field still holds the
                // expected value, matching how icons are set.
                mainForm.InvokeOnUi(new MethodInvoker(binding.ClearImageIfChanged));
                return;
            }

            string text;
            bool showIcon = true;
            if (!Model.IsNullOrEmpty(binding.item.Caption)) {
                text = binding.item.Caption; showIcon = false;
            } else if (binding.property.IsFormItem) {
                string path = Model.CastString(binding.value);
                if (Model.IsNullOrEmpty(path)) {
                    text = "";
                } else if (FileUtils.IsHttpUrl(path)) {
                    text = path;
                } else if (binding.value is CloudDbConnector.FileReference) {
                    text = ((CloudDbConnector.FileReference)binding.value).Name2;
                } else {
                    text = System.IO.Path.GetFileName(path);
                }
            } else {
                text = binding.property.DisplayName;
            }
            binding.button.Text = text;
            binding.button.Image = null;
            var font = binding.button.Font;
            if (!font.Bold) {
                binding.button.Font = new Font(font, FontStyle.Bold);
            }
            if (showIcon) {
                mainForm.RunInBackground(new ParameterizedThreadStart(binding.LoadIconInBackground));
            }
        }

        /// <summary>
        /// Fills and selects a combo box for a value. It is skipped while the list is dropped down,
        /// so the open list is not rebuilt under the user. Items are reloaded only the first time
        /// or when the enumeration context's ViewVersion has passed the cached one. The previous
        /// index is tried first, then a linear search. Example: index 2 still matches, so found = 2
        /// and without a reload SelectedIndex is not reassigned.
        /// </summary>
        private void FillComboBox(ContextLayout.PropertyItem item, System.Windows.Forms.ComboBox combo, Context.Property property, object value) {
            if (combo == droppedComboBox) return;
            Enumeration enumeration = property.Enumeration;
            if (enumeration == null) {
                combo.Items.Clear();
                combo.SelectedIndex = -1;
                return;
            }
            int previousIndex = combo.SelectedIndex;
            // Without an enumeration context the version is 0. After the first load the cached 0
            // never falls behind, so the list is reloaded only after BuildControls clears
            // enumVersions.
            uint version = enumeration.EnumContext != null ? enumeration.EnumContext.ViewVersion : 0u;
            bool reload;
            uint knownVersion;
            if (enumVersions.TryGetValue(item, out knownVersion)) {
                reload = knownVersion < version;
            } else {
                reload = true;
            }

            if (reload) {
                Enumeration.IComboBoxItem[] entries = enumeration.CreateComboBoxItems();
                combo.BeginUpdate();
                combo.Items.Clear();
                combo.Items.AddRange(entries);
                combo.EndUpdate();
                enumVersions[item] = version;
            }
            Model.DataTypes dataType = enumeration.DataType;
            System.Windows.Forms.ComboBox.ObjectCollection entriesList = combo.Items;
            int found = -1;
            if (previousIndex != -1 && previousIndex < entriesList.Count && Model.EqualsValue((entriesList[previousIndex] as Enumeration.IComboBoxItem).Value, value, dataType)) {
                found = previousIndex;
            }
            if (found == -1) {
                for (int index = 0; index < entriesList.Count; index++) {
                    if (Model.EqualsValue((entriesList[index] as Enumeration.IComboBoxItem).Value, value, dataType)) {
                        found = index;
                        break;
                    }
                }
            }
            // SelectedIndex is written only when the list was reloaded or the match moved. No
            // match sets index -1 and clears the text; editable drop-downs get an empty selection
            // so the text is not highlighted.
            if (reload || previousIndex != found) {
                combo.SelectedIndex = found;
                if (found != -1) {
                    if (property.Editable && combo.DropDownStyle == System.Windows.Forms.ComboBoxStyle.DropDown) {
                        combo.SelectionStart = 0;
                        combo.SelectionLength = 0;
                    }
                } else {
                    combo.Text = null;
                }
            }
        }

        /// <summary>
        /// Targets the value item on the current tab only.
        /// </summary>
        internal void SetFieldValue(Context.Property property, object value) {
            ContextLayout.PropertyItem item = layout.FindValueItemInCurrent(property);
            SetFieldValue(item, value);
        }

        /// <summary>
        /// Used for values that come from menus, dialogs or drops: the value is displayed, the form
        /// is marked as edited, and custom properties are saved at once.
        /// </summary>
        internal void SetFieldValue(ContextLayout.PropertyItem item, object value) {
            if (item.HostControl == null) return;
            DisplayFieldValue(item, value);
            MarkEdited(); CommitFieldIfNeeded(item.BoundProperty);
        }

        /// <summary>
        /// An empty value in an enabled, unfocused box shows the hint text instead. Other values
        /// use the input format when the field has focus and the display format otherwise.
        /// ClearUndo stops the box's own undo from reverting a programmatic fill, which hands
        /// Ctrl+Z to undoService.
        /// </summary>
        private void SetTextBoxValue(System.Windows.Forms.TextBox textBox, ContextLayout.PropertyItem item, object value) {
            Context.Property property = item.BoundProperty;
            var isFocused = focusedProperty == property;
            if (Model.IsNullOrEmpty(value) && textBox.Enabled && !textBox.Focused) {
                textBox.Text = item.HintText;
            } else {
                textBox.ForeColor = System.Drawing.SystemColors.ControlText;
                if (isFocused) {
                    textBox.Text = Model.CastStringForInput(value, property);
                } else {
                    textBox.Text = Model.CastStringForDisplay(value, property);
                }
                textBox.ClearUndo();
            }
        }

        /// <summary>
        /// A user-made selection change is stored and, for custom properties, saved immediately.
        /// Changes made by DisplayFieldValue are ignored through updatingControl.
        /// </summary>
        private void OnComboSelectedIndexChanged(object sender, System.EventArgs e) {
            System.Windows.Forms.Control control = (System.Windows.Forms.Control)sender;
            if (this.updatingControl == control) return;
            ContextLayout.PropertyItem item = control.Tag as ContextLayout.PropertyItem;
            if (item == null) return;
            CaptureFieldText(control);
            CommitFieldIfNeeded(item.BoundProperty);
        }

        /// <summary>
        /// The plain wheel is marked handled, so scrolling past a combo box never changes its
        /// value. Shift+wheel steps the selection one entry per notch, upward for a forward roll.
        /// Example: delta 120 with a scroll delta of 120 gives wheel 1, so index 3 becomes 2.
        /// Indexes outside the list are ignored.
        /// </summary>
        private void OnComboMouseWheel(object sender, System.Windows.Forms.MouseEventArgs e) {
            var handled = e as System.Windows.Forms.HandledMouseEventArgs;
            if (handled != null) handled.Handled = true;
            if (System.Windows.Forms.Control.ModifierKeys == System.Windows.Forms.Keys.Shift) {
                System.Windows.Forms.ComboBox combo = (System.Windows.Forms.ComboBox)sender;
                view.ActivateView(false);
                var wheel = e.Delta / System.Windows.Forms.SystemInformation.MouseWheelScrollDelta;
                var index = combo.SelectedIndex;
                index -= wheel;
                if (-1 < index && index < combo.Items.Count) {
                    combo.SelectedIndex = index;
                }
            }
        }

        /// <summary>
        /// Swallows characters that would otherwise type or beep in a field. Enter is kept only in
        /// multi-line boxes. Tab, line feed, Escape and the Ctrl+N and Ctrl+Y control characters
        /// are dropped because those keys are handled as commands.
        /// </summary>
        private void OnFieldKeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e) {
            switch (e.KeyChar) {
                case '\r':
                    if (sender is System.Windows.Forms.TextBox && ((System.Windows.Forms.TextBox)sender).Multiline) {
                        return;
                    }
                    e.Handled = true;
                    break;
                case '\t':
                case '\n':
                case '\u000E':
                case '\u0019':
                case '\u001B':
                    e.Handled = true;
                    break;
            }
        }

        /// <summary>
        /// Returns the property of the value item under the last recorded mouse point
        /// (dragCurrent), not the keyboard focus.
        /// </summary>
        internal Context.Property GetFocusedProperty() {
            var item = this.FindItemAt(this.dragCurrent) as ContextLayout.PropertyItem;
            if (item == null) return null;
            return item.BoundProperty;
        }

        /// <summary>
        /// Tracks the newly focused field as focusedProperty and lastFocusedItem, activates the
        /// view, and tells the main service which property is selected. Editable text fields switch
        /// from display format to input format using the pending EnumName and the value item's
        /// colour.
        /// </summary>
        private void OnFieldEnter(object sender, System.EventArgs e) {
            System.Windows.Forms.Control control = (System.Windows.Forms.Control)sender;
            this.lastActiveControl = control;
            ContextLayout.PropertyItem item = control.Tag as ContextLayout.PropertyItem;
            if (item == null) return;
            Context.Property property = item.BoundProperty;
            if (property == null) return;
            this.focusedProperty = property;
            lastFocusedItem = item;
            view.ActivateView(false); // 他のフォームの編集制御抜ける
            if (property.AllowEdit && IsTextInput(property)) {
                System.Windows.Forms.TextBox textBox = (System.Windows.Forms.TextBox)control;
                var valueItem = layout.FindValueItemInCurrent(property);
                textBox.ForeColor = valueItem.ForeColor;
                textBox.Text = Model.CastStringForInput(valueItem.EnumName, property);
            }
            mainService.ShowProperty(property);
        }

        /// <summary>
        /// Runs only while the view is active. Editable fields store their text, and text fields
        /// then re-parse it: a valid value is redisplayed in display format, and an invalid one
        /// resets EnumName to the view's current value. focusedProperty is cleared before
        /// recolouring so the placeholder colour can apply again.
        /// </summary>
        private void OnFieldLeave(object sender, System.EventArgs e) {
            var control = (System.Windows.Forms.Control)sender;
            this.lastActiveControl = control;
            var item = control.Tag as ContextLayout.PropertyItem;
            if (item == null) return;
            if (!view.IsActive) {
                return;
            }
            var property = item.BoundProperty;
            if (property.AllowEdit) {
                CaptureFieldText(control);
                if (this.IsTextInput(property) && control is System.Windows.Forms.TextBox) {
                    System.Windows.Forms.TextBox textBox = (System.Windows.Forms.TextBox)control;
                    object value;
                    if (Model.TryCastObject(property, item.EnumName, out value)) {
                        SetTextBoxValue(textBox, item, value);
                    } else {
                        var current = view.GetCurrentValue(property);
                        item.EnumName = Model.CastStringForInput(current, property);
                    }
                }
            }
            this.focusedProperty = null;
            if (item.HasValue && item.HostControl != null) {
                var record = view.EditingRecord;
                if (record != null) {
                    var evaluator = ExpressionEvaluator.Create(this.context, record, null);
                    ApplyFieldColors(item, evaluator);
                }
            }
        }

        /// <summary>
        /// Cancels the focus change when a pending custom-property save fails, and flags the view
        /// as validating. No check is made while lastActiveControl is the cancel button.
        /// </summary>
        private void OnFieldValidating(object sender, System.ComponentModel.CancelEventArgs e) {
            ContextLayout.PropertyItem item = ((System.Windows.Forms.Control)sender).Tag as ContextLayout.PropertyItem;
            if (item == null) return;
            Context.Property property = item.BoundProperty;
            if (IsEditing && this.lastActiveControl != this.cancelButton) {
                if (!CommitFieldIfNeeded(property)) {
                    e.Cancel = true;
                    this.view.IsValidating = true;
                }
            }
        }

        /// <summary>
        /// Clears the flag set by OnFieldValidating once the control passes validation.
        /// </summary>
        private void OnFieldValidated(object sender, System.EventArgs e) {
            this.view.IsValidating = false;
        }

        /// <summary>
        /// Anti-aliased painting. Layout editing (mainService.IsBusy) draws every item; otherwise
        /// only items without a hosted control are drawn.
        /// </summary>
        private void OnCanvasPaint(object sender, System.Windows.Forms.PaintEventArgs e) {
            e.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            if (mainService.IsBusy) {
                PaintDesign(e.Graphics);
            } else {
                PaintRuntime(e.Graphics);
            }
        }

        /// <summary>
        /// Draws a mock-up of each active, placed item on the current tab, offset by the visible
        /// scroll bars. Selected items get a dotted two-pixel frame; property fields show their
        /// property id. Painting also fixes the height of single-line editors and auto-sizes
        /// hidden-caption labels, so layout values change here. The rubber band is drawn last so it
        /// stays on top.
        /// </summary>
        private void PaintDesign(System.Drawing.Graphics graphics) {
            int scrollX = this.canvasPanel.HorizontalScroll.Visible ? this.canvasPanel.HorizontalScroll.Value : 0;
            int scrollY = this.canvasPanel.VerticalScroll.Visible ? this.canvasPanel.VerticalScroll.Value : 0;
            System.Drawing.StringFormat format = new System.Drawing.StringFormat();
            System.Drawing.Pen selectedPen = (System.Drawing.Pen)framePen.Clone();
            selectedPen.DashStyle = System.Drawing.Drawing2D.DashStyle.Dot;
            selectedPen.Width = 2;
            foreach (ContextLayout.LayoutItem item in layout.Items) {
                if (!layout.MatchesCurrentName(item)) continue;
                if (!item.IsActive) continue;
                if (!item.IsPlaced) continue;
                System.Drawing.Pen pen = item.IsSelected ? selectedPen : framePen;
                System.Drawing.SolidBrush foreBrush = GetBrush(item.ForeColor);
                System.Drawing.SolidBrush backBrush = GetBrush(item.BackColor);
                ContextLayout.PropertyItem propertyItem = item as ContextLayout.PropertyItem;
                ContextLayout.CommandButtonItem buttonItem = item as ContextLayout.CommandButtonItem;
                float left = item.Left - scrollX;
                float top = item.Top - scrollY;
                float width = item.Width;
                float height = item.Height;
                System.Drawing.RectangleF bounds = new System.Drawing.RectangleF(left, top, width, height);

                System.Drawing.Font font = item.Font;
                if (font == null) font = this.textFont;
                var lineHeight = font.Height;
                // Single-line editors are given the font height plus four scaled border heights.
                lineHeight += project.Scale(SystemInformation.BorderSize.Height * 4);
                System.Drawing.Pen shapePen;
                switch (item.Kind) {
                    case ContextLayout.LayoutItem.ItemKind.TextBox:
                    case ContextLayout.LayoutItem.ItemKind.MultilineTextBox:
                    case ContextLayout.LayoutItem.ItemKind.ComboBox:
                    case ContextLayout.LayoutItem.ItemKind.ListBox:
                    case ContextLayout.LayoutItem.ItemKind.DatePicker:
                    case ContextLayout.LayoutItem.ItemKind.FileButton:
                    case ContextLayout.LayoutItem.ItemKind.WebBrowser:
                    case ContextLayout.LayoutItem.ItemKind.Preview:
                    case ContextLayout.LayoutItem.ItemKind.NumericUpDown:
                        Context.Property property = propertyItem.BoundProperty;
                        if (property == null) continue;
                        // While numbering, checked items whose SortKey is at or beyond the counter
                        // are still unnumbered and get the pink fill. Example: counter 2
                        // highlights an item with SortKey 3 but not one with SortKey 1.
                        if (sequenceCounter != -1 && item.IsChecked && sequenceCounter <= item.SortKey) {
                            backBrush = sequenceBrush;
                        }
                        graphics.FillRectangle(backBrush, left, top, width, height);
                        graphics.DrawRectangle(pen, left, top, width, height);
                        switch (item.Kind) {
                            case ContextLayout.LayoutItem.ItemKind.TextBox:
                            case ContextLayout.LayoutItem.ItemKind.ComboBox:
                            case ContextLayout.LayoutItem.ItemKind.DatePicker:
                            case ContextLayout.LayoutItem.ItemKind.NumericUpDown:
                                item.Size = new System.Drawing.Size(item.Width, lineHeight);
                                break;
                        }
                        string text = property.Id;
                        if (item.Kind == ContextLayout.LayoutItem.ItemKind.FileButton && !Model.IsNullOrEmpty(item.Caption)) text = item.Caption;
                        format.Alignment = ContextLayout.AlignmentToStringAlignment(property.CellStyle);
                        format.LineAlignment = System.Drawing.StringAlignment.Center;
                        graphics.DrawString(text, font, foreBrush, bounds, format);
                        if (sequenceCounter != -1 && item.IsChecked) {
                            DrawSequenceNumber(graphics, bounds, format, item, font);
                        }
                        break;
                    case ContextLayout.LayoutItem.ItemKind.Label:
                        string caption;
                        if (propertyItem == null) {
                            caption = item.Caption;
                        } else if (Model.IsNullOrEmpty(item.Caption)) {
                            caption = propertyItem.BoundProperty.DisplayName;
                        } else {
                            caption = item.Caption;
                        }
                        format.Alignment = ContextLayout.AlignmentToStringAlignment(item.Alignment);
                        format.LineAlignment = System.Drawing.StringAlignment.Center;
                        // Labels with IsHidden are sized to their measured caption, and width and
                        // height follow so the frame matches.
                        if (item.IsHidden) {
                            item.Size = MeasureText(graphics, caption, font, format);
                            width = item.Width;
                            height = item.Height;
                        }
                        graphics.FillRectangle(backBrush, bounds);
                        if (item.IsSelected) {
                            graphics.DrawRectangle(pen, left, top, width, height);
                        }
                        graphics.DrawString(caption, font, foreBrush, bounds, format);
                        break;
                    case ContextLayout.LayoutItem.ItemKind.Picture:
                        ThumbnailEntry picture = GetResourceImage(item.Caption);
                        if (picture != null && picture.Thumbnail != null) {
                            graphics.DrawImage(picture.Thumbnail, left, top, width, height);
                        } else {
                            graphics.FillRectangle(backBrush, left, top, width, height);
                        }
                        graphics.DrawRectangle(pen, left, top, width, height);
                        break;
                    case ContextLayout.LayoutItem.ItemKind.Button:
                        if (sequenceCounter != -1 && item.IsChecked && sequenceCounter <= item.SortKey) {
                            backBrush = sequenceBrush;
                        }
                        graphics.FillRectangle(backBrush, bounds);
                        graphics.DrawRectangle(pen, left, top, width, height);
                        // Content is inset 4 pixels. A wide button puts its icon a quarter of the
                        // way in and centred vertically; a tall one centres it horizontally a
                        // quarter of the way down. Example: a 100x30 button with a 16-pixel icon
                        // draws it at X+21, Y+7.
                        bounds.Inflate(-4, -4);
                        format.Alignment = ContextLayout.AlignmentToStringAlignment(item.Alignment);
                        format.LineAlignment = System.Drawing.StringAlignment.Center;
                        System.Drawing.Size imageArea = System.Drawing.Size.Empty;
                        ThumbnailEntry icon = GetResourceImage(item.ResourceName);
                        if (icon != null && icon.Thumbnail != null) {
                            System.Drawing.Size iconSize = icon.Thumbnail.Size;
                            System.Drawing.Point iconLocation = new System.Drawing.Point((int)left, (int)top);
                            if (width > height) {
                                imageArea.Width = iconSize.Width;
                                iconLocation.X += ((int)width - iconSize.Width) / 4;
                                iconLocation.Y += ((int)height - iconSize.Height) / 2;
                            } else {
                                imageArea.Height = iconSize.Height;
                                iconLocation.X += ((int)width - iconSize.Width) / 2;
                                iconLocation.Y += ((int)height - iconSize.Height) / 4;
                            }
                            if (iconLocation.X < 0) {
                                iconLocation.X = (int)bounds.X;
                            }
                            if (iconLocation.Y < 0) {
                                iconLocation.Y = (int)bounds.Y;
                            }
                            // The icon is clipped to the inset bounds and the previous clip is
                            // restored.
                            System.Drawing.Region clip = graphics.Clip;
                            graphics.Clip = new System.Drawing.Region(bounds);
                            graphics.DrawImage(icon.Thumbnail, iconLocation.X, iconLocation.Y, iconSize.Width, iconSize.Height);
                            graphics.Clip = clip;
                        }
                        if (buttonItem != null) {
                            string buttonText = buttonItem.Command.ButtonText;
                            if (!string.IsNullOrEmpty(item.Caption)) {
                                buttonText = item.Caption;
                            }
                            // Button text is laid out in the area beside or below the icon, whose
                            // size imageArea reserves along one axis only.
                            System.Drawing.RectangleF textBounds = new System.Drawing.RectangleF(bounds.X + imageArea.Width, bounds.Y + imageArea.Height, bounds.Width - imageArea.Width, bounds.Height - imageArea.Height);
                            graphics.DrawString(buttonText, font, foreBrush, textBounds, format);
                        }
                        if (sequenceCounter != -1 && item.IsChecked) {
                            DrawSequenceNumber(graphics, bounds, format, item, font);
                        }
                        break;
                    case ContextLayout.LayoutItem.ItemKind.Line:
                        int startX = item.Left - scrollX;
                        int startY = item.Top - scrollY;
                        int endX = startX + item.Width;
                        int endY = startY + item.Height;
                        System.Drawing.Point start = new System.Drawing.Point(startX, startY);
                        System.Drawing.Point end = new System.Drawing.Point(endX, endY);
                        shapePen = GetPen(item);
                        graphics.DrawLine(shapePen, start, end);
                        // Selected lines show square handles at both ends; FindLineHandle
                        // hit-tests these same rectangles.
                        if (item.IsSelected) {
                            graphics.DrawRectangle(framePen, HandleRect(start));
                            graphics.DrawRectangle(framePen, HandleRect(end));
                        }
                        break;
                    case ContextLayout.LayoutItem.ItemKind.Rectangle:
                        shapePen = GetPen(item);
                        graphics.FillRectangle(backBrush, bounds);
                        graphics.DrawRectangle(shapePen, left, top, width, height);
                        break;
                    case ContextLayout.LayoutItem.ItemKind.Ellipse:
                        shapePen = GetPen(item);
                        graphics.FillEllipse(backBrush, bounds);
                        graphics.DrawEllipse(shapePen, bounds);
                        break;
                    case ContextLayout.LayoutItem.ItemKind.CheckBox:
                        DrawCheckBox(graphics, bounds, backBrush, System.Windows.Forms.CheckState.Checked);
                        graphics.DrawRectangle(pen, left, top, width, height);
                        break;
                    case ContextLayout.LayoutItem.ItemKind.RadioButton:
                        DrawRadioButton(graphics, bounds, item, ButtonState.Checked);
                        graphics.DrawRectangle(pen, left, top, width, height);
                        break;
                    case ContextLayout.LayoutItem.ItemKind.GroupBox:
                        DrawGroupBox(graphics, format, bounds, item, foreBrush, backBrush);
                        break;
                }
            }
            if (dragMode == DragMode.RubberBand) {
                DrawRubberBand(graphics);
            }
        }

        /// <summary>
        /// Writes the one-based sequence number, SortKey+1, in red in the corner opposite the text.
        /// Far becomes Near, and anything else becomes Far. Vertically Near becomes Far, and
        /// anything else becomes Near. This changes the caller's shared StringFormat.
        /// </summary>
        private void DrawSequenceNumber(System.Drawing.Graphics graphics, System.Drawing.RectangleF bounds, System.Drawing.StringFormat format, ContextLayout.LayoutItem item, System.Drawing.Font font) {
            System.Drawing.SolidBrush brush = GetBrush(System.Drawing.Color.Red);
            format.Alignment = format.Alignment == StringAlignment.Far ? StringAlignment.Near : StringAlignment.Far;
            format.LineAlignment = format.LineAlignment == System.Drawing.StringAlignment.Near ? System.Drawing.StringAlignment.Far : System.Drawing.StringAlignment.Near;
            graphics.DrawString("[" + (item.SortKey + 1).ToString() + "]", font, brush, bounds, format);
        }

        /// <summary>
        /// The group frame starts half a caption height down so the caption sits on its top edge,
        /// except when selected, when the whole bounds are framed. The caption is drawn 20 pixels
        /// in, over its own back-filled rectangle, which hides the frame line behind it.
        /// </summary>
        private void DrawGroupBox(System.Drawing.Graphics graphics, System.Drawing.StringFormat format, RectangleF bounds, ContextLayout.LayoutItem item, System.Drawing.SolidBrush foreBrush, System.Drawing.SolidBrush backBrush) {

            Font font = item.Font;
            if (font == null) font = textFont;
            System.Drawing.Pen pen = GetPen(item);
            float x = bounds.X, y = bounds.Y, width = bounds.Width, height = bounds.Height;
            string caption = item.Caption;
            System.Drawing.Size captionSize = MeasureText(graphics, caption, font, format);
            if (item.IsSelected) {
                graphics.FillRectangle(backBrush, x, y - 1, width, height);
                graphics.DrawRectangle(pen, x, y - 1, width, height);
            } else {
                graphics.FillRectangle(backBrush, x, y + captionSize.Height / 2, width, height - captionSize.Height / 2);
                graphics.DrawRectangle(pen, x, y + captionSize.Height / 2, width, height - captionSize.Height / 2);
            }
            format.Alignment = System.Drawing.StringAlignment.Near;
            format.LineAlignment = System.Drawing.StringAlignment.Near;
            graphics.FillRectangle(backBrush, x + 20, y, captionSize.Width, captionSize.Height);
            RectangleF captionBounds = new RectangleF(x + 20, y, captionSize.Width, captionSize.Height);
            graphics.DrawString(caption, font, foreBrush, captionBounds, format);
        }

        /// <summary>
        /// Runtime painting of the items that have no hosted control (items whose HasValue is
        /// false): labels, pictures, shapes, group boxes and the painted check boxes and radio
        /// buttons. Every other kind is skipped by the default case.
        /// </summary>
        private void PaintRuntime(System.Drawing.Graphics graphics) {
            int scrollX = this.canvasPanel.HorizontalScroll.Visible ? this.canvasPanel.HorizontalScroll.Value : 0;
            int scrollY = this.canvasPanel.VerticalScroll.Visible ? this.canvasPanel.VerticalScroll.Value : 0;
            var record = context.SelectedRecord;
            System.Drawing.StringFormat format = new System.Drawing.StringFormat();
            float left = 0, top = 0, width = 0, height = 0;
            foreach (ContextLayout.LayoutItem item in layout.Items) {
                if (!layout.MatchesCurrentName(item)) continue;
                if (item.HasValue) continue;
                System.Drawing.SolidBrush foreBrush = GetBrush(item.ForeColor);
                System.Drawing.SolidBrush backBrush = GetBrush(item.BackColor);
                ContextLayout.PropertyItem propertyItem = item as ContextLayout.PropertyItem;
                left = item.Left - scrollX;
                top = item.Top - scrollY;
                width = item.Width;
                height = item.Height;
                System.Drawing.RectangleF bounds = new System.Drawing.RectangleF(left, top, width, height);
                System.Drawing.Font font;
                switch (item.Kind) {
                    case ContextLayout.LayoutItem.ItemKind.Label:
                        string caption;
                        if (propertyItem != null) {
                            // A property label with an empty caption shows the property's display
                            // name.
                            caption = (propertyItem.BoundProperty != null && Model.IsNullOrEmpty(item.Caption)) ? propertyItem.BoundProperty.DisplayName : item.Caption;
                        } else {
                            caption = item.Caption;
                        }
                        font = item.Font;
                        if (font == null) font = textFont;
                        format.Alignment = ContextLayout.AlignmentToStringAlignment(item.Alignment);
                        format.LineAlignment = System.Drawing.StringAlignment.Center;
                        if (item.IsHidden) {
                            item.Size = MeasureText(graphics, caption, font, format);
                            bounds.Size = item.Size;
                        }
                        graphics.FillRectangle(backBrush, bounds);
                        graphics.DrawString(caption, font, foreBrush, bounds, format);
                        break;
                    case ContextLayout.LayoutItem.ItemKind.Picture:
                        ThumbnailEntry picture = GetResourceImage(item.Caption);
                        graphics.FillRectangle(backBrush, bounds);
                        if (picture != null && picture.Thumbnail != null) {
                            graphics.DrawImage(picture.Thumbnail, bounds);
                        }
                        break;
                    case ContextLayout.LayoutItem.ItemKind.Line:
                        int endX = (int)left + item.Width;
                        int endY = (int)top + item.Height;
                        var linePen = GetPen(item);
                        graphics.DrawLine(linePen, left, top, endX, endY);
                        break;
                    case ContextLayout.LayoutItem.ItemKind.Rectangle:
                        graphics.FillRectangle(backBrush, bounds);
                        var rectanglePen = GetPen(item);
                        graphics.DrawRectangle(rectanglePen, left, top, width, height);
                        break;
                    case ContextLayout.LayoutItem.ItemKind.Ellipse:
                        var ellipsePen = GetPen(item);
                        graphics.FillEllipse(backBrush, bounds);
                        graphics.DrawEllipse(ellipsePen, bounds);
                        break;
                    case ContextLayout.LayoutItem.ItemKind.CheckBox:
                        // With no record, no bound property or an open batch, check boxes and
                        // radio buttons are drawn in their disabled look.
                        if (isBatchUpdating || record == null || propertyItem.BoundProperty == null) {
                            DrawCheckBox(graphics, bounds, disabledBrush, System.Windows.Forms.CheckState.Unchecked);
                        } else {
                            var value = propertyItem.EnumName;
                            System.Windows.Forms.CheckState state;
                            // An empty value shows the indeterminate state; otherwise the text is
                            // parsed as a boolean. Example: "True" gives Checked.
                            if (Model.IsNullOrEmpty(value)) {
                                state = System.Windows.Forms.CheckState.Indeterminate;
                            } else {
                                bool isChecked;
                                Model.TryCastBoolean(value, out isChecked);
                                state = isChecked ? System.Windows.Forms.CheckState.Checked : System.Windows.Forms.CheckState.Unchecked;
                            }
                            DrawCheckBox(graphics, bounds, backBrush, state);
                        }
                        break;
                    case ContextLayout.LayoutItem.ItemKind.RadioButton:
                        if (isBatchUpdating || record == null || propertyItem.BoundProperty == null) {
                            DrawRadioButton(graphics, bounds, item, System.Windows.Forms.ButtonState.Inactive);
                        } else {
                            // SyncRadioItems and SelectRadio give only the selected radio item a
                            // non-null EnumName, so non-null means checked.
                            bool selected = propertyItem.EnumName != null;
                            DrawRadioButton(graphics, bounds, item, selected ? System.Windows.Forms.ButtonState.Checked : System.Windows.Forms.ButtonState.Normal);
                        }
                        break;
                    case ContextLayout.LayoutItem.ItemKind.GroupBox:
                        DrawGroupBox(graphics, format, bounds, item, foreBrush, backBrush);
                        break;
                    default:
                        continue;
                }
            }
        }

        /// <summary>
        /// Draws a flat check box centred in the bounds, with only its top and left border lines.
        /// The check mark is a three-point line scaled to the box. Example: size 20 gives a pen
        /// width of 2, a third of 6 and an eighth of 2, so the points are (left+2,bottom-8),
        /// (left+6,bottom-4) and (right-2,top+4). Indeterminate fills the middle 60 percent in
        /// grey.
        /// </summary>
        private void DrawCheckBox(System.Drawing.Graphics graphics, System.Drawing.RectangleF bounds, System.Drawing.SolidBrush brush, System.Windows.Forms.CheckState state) {
            float x = bounds.X, y = bounds.Y, width = bounds.Width, height = bounds.Height;
            if (width <= 0 || height <= 0) return;
            System.Drawing.Rectangle box = GetCheckBoxRect(x, y, width, height);
            var top = box.Top;
            var bottom = box.Bottom;
            var left = box.Left;
            var right = box.Right;

            var size = box.Width;
            if (box.Width <= 0) return;
            if (box.Height <= 0) return;
            graphics.FillRectangle(brush, box);
            graphics.DrawLine(checkBorderPen, left, top, right, top);
            graphics.DrawLine(checkBorderPen, left, top, left, bottom);
            switch (state) {
                case System.Windows.Forms.CheckState.Checked:
                    var penWidth = size > 10 ? size / 10 : 1;
                    checkMarkPen.Width = penWidth;
                    var third = size / 3;
                    if (third < 1) third = 1;
                    var eighth = size / 8;
                    graphics.DrawLines(checkMarkPen, new System.Drawing.Point[] { new System.Drawing.Point(left + eighth, bottom - third - penWidth), new System.Drawing.Point(left + third, bottom - eighth - penWidth), new System.Drawing.Point(right - eighth, top + third - penWidth) });
                    break;
                case System.Windows.Forms.CheckState.Indeterminate:
                    float boxWidth = box.Width;
                    float boxHeight = box.Height;
                    graphics.FillRectangle(System.Drawing.Brushes.Gray, left + boxWidth * 0.2f, top + boxHeight * 0.2f, boxWidth * 0.6f, boxHeight * 0.6f);
                    break;
            }
        }

        /// <summary>
        /// The radio circle is three quarters of the smaller side, at least 8 pixels, left-aligned
        /// and vertically centred, with the caption to its right. Example: bounds 100x20 give size
        /// 15 and a Y offset of (20-15)/2 = 2.
        /// </summary>
        private void DrawRadioButton(System.Drawing.Graphics graphics, System.Drawing.RectangleF bounds, ContextLayout.LayoutItem item, System.Windows.Forms.ButtonState state) {
            var width = (int)bounds.Width;
            var height = (int)bounds.Height;
            if (width <= 0 || height <= 0) {
                return;
            }
            var size = width > height ? height : width;
            size = size * 3 / 4;
            if (size < 8) size = 8;
            System.Drawing.Rectangle circle = new System.Drawing.Rectangle((int)bounds.X, (int)bounds.Y, size, size);
            if (height > size) {
                circle.Y = circle.Y + (height - size) / 2;
            }
            System.Windows.Forms.ControlPaint.DrawRadioButton(graphics, circle, state);
            bounds.X = bounds.X + size;
            System.Drawing.StringFormat format = new System.Drawing.StringFormat();
            format.Alignment = System.Drawing.StringAlignment.Near;
            format.LineAlignment = System.Drawing.StringAlignment.Center;
            Font font = item.Font;
            if (font == null) font = textFont;
            System.Drawing.SolidBrush brush = GetBrush(item.ForeColor);
            graphics.DrawString(item.Caption, font, brush, bounds, format);
        }

        /// <summary>
        /// Extends the scroll area to cover every active, placed item on the current tab, plus 30
        /// pixels for the tab strip and the margins. It never goes below the current
        /// AutoScrollMinSize, so this only grows the area. The scroll position is saved and
        /// restored around the change.
        /// </summary>
        private void UpdateScrollSize() {
            System.Drawing.Size extent = System.Drawing.Size.Empty;
            foreach (ContextLayout.LayoutItem item in layout.Items) {
                if (!layout.MatchesCurrentName(item)) continue;
                if (!item.IsActive) continue;
                if (!item.IsPlaced) continue;

                int left = item.Left;
                int top = item.Top;
                int width = item.Width;
                int height = item.Height;
                if (extent.Width < left + width) extent.Width = left + width;
                if (extent.Height < top + height) extent.Height = top + height;
            }
            if (this.tabStrip.Visible) extent.Height += 30;
            extent.Width += this.Margin.Horizontal;
            extent.Height += this.Margin.Vertical;

            System.Drawing.Point scroll = this.AutoScrollPosition;
            System.Drawing.Size minimum = this.AutoScrollMinSize;
            if (extent.Width < minimum.Width) extent.Width = minimum.Width;
            if (extent.Height < minimum.Height) extent.Height = minimum.Height;
            this.AutoScrollMinSize = extent;
            this.AutoScrollPosition = new System.Drawing.Point(-scroll.X, -scroll.Y);
        }

        /// <summary>
        /// Static cache shared by all panels, with one SolidBrush per colour, created on first use
        /// and reused afterwards.
        /// </summary>
        private static System.Drawing.SolidBrush GetBrush(System.Drawing.Color color) {
            System.Drawing.SolidBrush brush;
            if (!brushCache.TryGetValue(color, out brush)) {
                brush = new System.Drawing.SolidBrush(color);
                brushCache[color] = brush;
            }
            return brush;
        }

        /// <summary>
        /// Returns the item's cached pen with its colour and width refreshed. A selected item
        /// overrides the style with a dotted 2-pixel line, and the next call restores Solid and the
        /// item's own width.
        /// </summary>
        private System.Drawing.Pen GetPen(ContextLayout.LayoutItem item) {
            System.Drawing.Pen pen;
            if (this.penCache.TryGetValue(item, out pen)) {
                pen.Color = item.ForeColor;
                pen.Width = item.BorderWidth;
            } else {
                pen = new Pen(item.ForeColor, item.BorderWidth);
                penCache[item] = pen;
            }
            if (item.IsSelected) {
                pen.DashStyle = System.Drawing.Drawing2D.DashStyle.Dot;
                pen.Width = 2.0F;
            } else {
                pen.DashStyle = System.Drawing.Drawing2D.DashStyle.Solid;
            }
            return pen;
        }

        /// <summary>
        /// Rounds the measured size up before converting to pixels. Example: a width of 10.2
        /// becomes round(10.7) = 11. Because Math.Round rounds halves to even, an exact 10.0 gives
        /// round(10.5) = 10 and 11.0 gives 12.
        /// </summary>
        internal System.Drawing.Size MeasureText(System.Drawing.Graphics graphics, string text, System.Drawing.Font font, System.Drawing.StringFormat format) {
            System.Drawing.SizeF size = graphics.MeasureString(text, font, 0, format);
            return new Size((int)Math.Round(size.Width + 0.5), (int)Math.Round(size.Height + 0.5));
        }

        /// <summary>
        /// Copies an item's style onto its hosted control, outside layout editing only. Fonts come
        /// from layout.ApplyFont. Text editors take the property's alignment, and radio labels are
        /// auto-sized within the item bounds. Buttons take their caption and icon, with the text
        /// placed beside or below the icon depending on their shape.
        /// </summary>
        private void ApplyItemStyle(ContextLayout.LayoutItem item) {
            if (mainService.IsBusy) return;
            ContextLayout.PropertyItem propertyItem = item as ContextLayout.PropertyItem;
            ContextLayout.CommandButtonItem buttonItem = item as ContextLayout.CommandButtonItem;
            var control = item.HostControl;
            layout.ApplyFont(item);
            control.Font = item.Font;
            control.ForeColor = item.ForeColor;
            switch (item.Kind) {
                case ContextLayout.LayoutItem.ItemKind.TextBox:
                case ContextLayout.LayoutItem.ItemKind.MultilineTextBox:
                case ContextLayout.LayoutItem.ItemKind.ComboBox:
                    if (control is System.Windows.Forms.TextBox) {
                        (control as System.Windows.Forms.TextBox).TextAlign = ContextLayout.AlignmentToHorizontal(propertyItem.BoundProperty.CellStyle);
                    }
                    break;
                case ContextLayout.LayoutItem.ItemKind.RadioButton:
                    if (propertyItem != null && propertyItem.BoundProperty.IsFormItem && control is System.Windows.Forms.Label) {
                        var label = (System.Windows.Forms.Label)control;
                        label.AutoSize = true;
                        label.Tag = item;
                        label.MaximumSize = new System.Drawing.Size(item.Width, item.Height);
                        label.TextAlign = ContextLayout.AlignmentToContent(propertyItem.BoundProperty.CellStyle);
                        label.BackColor = item.BackColor;
                    }
                    break;
                case ContextLayout.LayoutItem.ItemKind.Button:
                    Button button = (Button)control;
                    string text = buttonItem.Command.ButtonText;
                    if (!string.IsNullOrEmpty(item.Caption)) {
                        text = item.Caption;
                    }
                    button.Text = text;
                    ThumbnailEntry icon = GetResourceImage(item.ResourceName);
                    if (icon != null) {
                        button.Image = icon.Thumbnail;
                        button.FlatStyle = FlatStyle.Standard;
                        if (button.Width > button.Height) {
                            button.TextAlign = ContentAlignment.MiddleRight;
                            button.TextImageRelation = TextImageRelation.ImageBeforeText;
                        } else {
                            button.TextAlign = ContentAlignment.BottomCenter;
                            button.TextImageRelation = TextImageRelation.ImageAboveText;
                        }
                    } else {
                        button.TextAlign = ContextLayout.AlignmentToContent(item.Alignment);
                        button.Image = null;
                    }
                    // Preset buttons follow the context's permissions: Register and Cancel need
                    // AllowInsert and are enabled only with a selected record, New needs
                    // AllowUpdate, and Delete needs AllowDelete.
                    switch (buttonItem.Command.PresetType) {
                        case UserCommand.PresetButtonType.Register:
                            button.Visible = context.AllowInsert;
                            button.Enabled = context.SelectedRecord != null;
                            UpdateFocusedFont();
                            break;
                        case UserCommand.PresetButtonType.Cancel:
                            button.Visible = context.AllowInsert;
                            button.Enabled = context.SelectedRecord != null;
                            break;
                        case UserCommand.PresetButtonType.New:
                            button.Visible = context.AllowUpdate;
                            break;
                        case UserCommand.PresetButtonType.Delete:
                            button.Visible = context.AllowDelete;
                            break;
                    }
                    break;
                case ContextLayout.LayoutItem.ItemKind.NumericUpDown:
                    if (control is System.Windows.Forms.NumericUpDown) {
                        (control as System.Windows.Forms.NumericUpDown).TextAlign = ContextLayout.AlignmentToHorizontal(propertyItem.BoundProperty.CellStyle);
                    }
                    break;
            }
        }

        /// <summary>
        /// Creates or reuses the control for every item on the current tab. Controls already on the
        /// canvas start in the unused map; each one that is reused is taken out, and whatever is
        /// left is removed at the end. Items are visited from last to first and each control is
        /// sent to the back, so later items end up in front, the same order PaintDesign draws and
        /// FindItemAt searches.
        /// </summary>
        private void BuildControls() {
            enumVersions.Clear();
            layout.SyncEnumItems();
            // In layout editing the real controls are hidden once, and the layout is laid out and
            // repainted for PaintDesign. Controls anchored other than top-left first copy their
            // current location back to their item, because anchoring may have moved them.
            if (mainService.IsBusy) {
                if (controlsShown) {
                    this.canvasPanel.BeginUpdate();
                    foreach (System.Windows.Forms.Control control in this.canvasPanel.Controls) {
                        if (control.Anchor != (AnchorStyles.Top | AnchorStyles.Left))
                        {
                            ContextLayout.LayoutItem anchored = control.Tag as ContextLayout.LayoutItem;
                            if (anchored != null) anchored.Location = control.Location;
                        }
                        control.Hide();
                    }
                    this.canvasPanel.EndUpdate();
                    controlsShown = false;
                }
                LayoutDesignItems();
                this.canvasPanel.Invalidate(true);
                return;
            }
            controlsShown = true;

            var items = layout.Items;
            canvasPanel.BeginUpdate();
            // An empty layout is seeded with one item set per context property before laying out.
            if (items.Count == 0) {
                foreach (Context.Property property in context.PropertyList) {
                    layout.AddProperty(property);
                }
            }

            LayoutDesignItems();

            var unused = new System.Collections.Generic.Dictionary<System.Windows.Forms.Control, bool>();
            foreach (System.Windows.Forms.Control control in this.canvasPanel.Controls) {
                unused[control] = false;
            }
            // Canvas size is read once so every item without a control computes its padding
            // against the same size.
            var canvasSize = this.GetCanvasSize();

            this.SuspendLayout();
            for (int index = items.Count - 1; index >= 0; index--) {
                ContextLayout.LayoutItem item = items[index];

                if (!layout.MatchesCurrentName(item)) continue;
                if (!item.IsActive) continue;
                ContextLayout.PropertyItem propertyItem = item as ContextLayout.PropertyItem;
                ContextLayout.CommandButtonItem buttonItem = item as ContextLayout.CommandButtonItem;
                System.Windows.Forms.Control control;
                switch (item.Kind) {
                    // Labels have no control; the canvas paints them.
                    case ContextLayout.LayoutItem.ItemKind.Label:
                        continue;
                    case ContextLayout.LayoutItem.ItemKind.TextBox:
                        control = CreateTextBox(propertyItem);
                        break;
                    case ContextLayout.LayoutItem.ItemKind.MultilineTextBox:
                        control = CreateMultilineTextBox(propertyItem);
                        break;
                    case ContextLayout.LayoutItem.ItemKind.ComboBox:
                        control = CreateComboBox(propertyItem);
                        break;
                    case ContextLayout.LayoutItem.ItemKind.Button:
                        control = CreateCommandButton(buttonItem);
                        break;
                    case ContextLayout.LayoutItem.ItemKind.Picture:
                        if (propertyItem != null) {
                            control = CreatePictureBox(propertyItem);
                        } else {
                            control = null;
                        }
                        break;
                    case ContextLayout.LayoutItem.ItemKind.DatePicker:
                        control = CreateDatePicker(propertyItem);
                        break;
                    case ContextLayout.LayoutItem.ItemKind.NumericUpDown:
                        control = CreateNumericUpDown(propertyItem);
                        break;
                    case ContextLayout.LayoutItem.ItemKind.FileButton:
                        // A file button bound to a List property becomes a list box instead of a
                        // button.
                        if (propertyItem.BoundProperty.DataType == Model.DataTypes.List) {
                            control = CreateListBox(propertyItem);
                        } else {
                            control = CreateFileButton(propertyItem);
                        }
                        break;
                    case ContextLayout.LayoutItem.ItemKind.WebBrowser:
                        control = CreateWebBrowser(propertyItem);
                        break;
                    case ContextLayout.LayoutItem.ItemKind.Preview:
                        control = CreatePreviewControl(propertyItem);
                        break;
                    case ContextLayout.LayoutItem.ItemKind.EditTextBox:
                        control = CreateEditTextBox(propertyItem);
                        break;
                    case ContextLayout.LayoutItem.ItemKind.ListBox:
                        control = CreateListBox(propertyItem);
                        break;
                    default:
                        continue;
                }
                if (control != null) {
                    ApplyItemStyle(item);
                    item.ApplyToControl();
                    control.Show();
                    control.SendToBack();
                    // TabIndex follows list position. TabStop is off, so this index orders
                    // controls only for WinForms, not for MoveFocus.
                    control.TabIndex = index;
                    // Only controls not already on the canvas are added, and disposed controls are
                    // never added.
                    if (!unused.ContainsKey(control) && !control.IsDisposed) {
                        this.canvasPanel.Controls.Add(control);
                    }
                    unused.Remove(control);
                } else {
                    // Items without a control (painted kinds, and pictures without a property)
                    // still get their padding and font, so painting and anchoring work.
                    item.ComputePadding(canvasSize);
                    layout.ApplyFont(item);
                }
            }
            foreach (var pair in unused)
                this.canvasPanel.Controls.Remove(pair.Key);

            this.ResumeLayout();
            this.canvasPanel.EndUpdate();
        }

        /// <summary>
        /// Restyles the existing controls of active items on the current tab without creating or
        /// removing controls.
        /// </summary>
        private void ApplyStyles() {
            var items = layout.Items;
            for (int index = items.Count - 1; index >= 0; index--) {
                ContextLayout.LayoutItem item = items[index];
                if (!layout.MatchesCurrentName(item)) continue;
                if (!item.IsActive) continue;
                if (item.HostControl == null) continue;
                ApplyItemStyle(item);
            }
        }

        /// <summary>
        /// Rebuilds the tabs from layout.Names and keeps the existing TabItem objects by key, so
        /// each tab keeps its state. With no names, the tab strip is hidden and layout.Name is
        /// cleared. Otherwise a missing current name falls back to the first tab.
        /// </summary>
        private void BuildTabs() {
            layout.ValidateName();
            this.tabStrip.Font = this.textFont;
            if (layout.Names.Count == 0) {
                layout.Name = null;
                this.tabStrip.Visible = false;
                return;
            } else {
                if (layout.Name == null) layout.Name = layout.Names[0];
            }

            tabStrip.Visible = true;
            tabStrip.RelayoutTabs();
            var tabs = tabStrip.GetTabsByKey();
            this.tabStrip.SuspendLayout();
            tabStrip.ClearTabs();
            foreach (string name in layout.Names) {
                var selected = name == layout.Name;
                TabItem tab;
                if (tabs.TryGetValue(name, out tab)) {
                    tabStrip.AddTab(tab, selected);
                } else {
                    tabStrip.AddTab(name, name, selected);
                }
            }
            tabStrip.ResumeLayout();
            this.tabStrip.Visible = tabStrip.Tabs.Count > 0;
            tabStrip.RelayoutTabs();
        }

        /// <summary>
        /// Returns the button for a command item, or null when the item is inactive, has no
        /// command, or uses a non-preset command the project does not list. Preset types map to the
        /// four shared buttons; other commands get a per-item button from GetCustomButton. A
        /// background equal to the system Control colour is made Transparent.
        /// </summary>
        private System.Windows.Forms.Control CreateCommandButton(ContextLayout.CommandButtonItem item) {
            if (item == null) return null;
            UserCommand command = item.Command;
            if (!item.IsActive || command == null) return null;
            if (command.PlaceType != UserCommand.CommandButtonPlaceType.Preset && !project.userCommands.Contains(command)) {
                return null;
            }
            System.Windows.Forms.Button button;
            switch (command.PresetType) {
                case UserCommand.PresetButtonType.Register:
                    button = this.registerButton;
                    break;
                case UserCommand.PresetButtonType.Cancel:
                    button = this.cancelButton;
                    break;
                case UserCommand.PresetButtonType.New:
                    button = this.newButton;
                    break;
                case UserCommand.PresetButtonType.Delete:
                    button = this.deleteButton;
                    break;
                default:
                    button = GetCustomButton(command);
                    break;
            }
            if (button == null) return null;
            string text = command.ButtonText;
            if (!string.IsNullOrEmpty(item.Caption)) text = item.Caption;
            button.Text = text;
            if (!string.IsNullOrEmpty(command.Description)) {
                toolTip.SetToolTip(button, command.Description);
            } else {
                toolTip.SetToolTip(button, null);
            }
            item.BindButton(button);
            if (item.BackColor == System.Drawing.SystemColors.Control) {
                button.BackColor = System.Drawing.Color.Transparent;
            } else {
                button.BackColor = item.BackColor;
            }
            button.TextAlign = ContextLayout.AlignmentToContent(item.Alignment);

            // Removing each handler before adding it keeps exactly one subscription, even though
            // BuildControls calls this for the same button on every rebuild.
            if (command.PlaceType == UserCommand.CommandButtonPlaceType.Panel) {
                button.PreviewKeyDown -= new System.Windows.Forms.PreviewKeyDownEventHandler(this.OnFieldPreviewKeyDown);
                button.PreviewKeyDown += new System.Windows.Forms.PreviewKeyDownEventHandler(this.OnFieldPreviewKeyDown);
                button.KeyPress -= new KeyPressEventHandler(OnFieldKeyPress);
                button.KeyPress += new KeyPressEventHandler(OnFieldKeyPress);
            }
            return button;
        }

        /// <summary>
        /// Returns the item's host button, creating a new one when there is no live Button. An
        /// existing button is also replaced when its type does not match layout.IsBusy: a
        /// RibbonMenuButton is required while IsBusy and a plain Button otherwise. Example: a
        /// RibbonMenuButton with IsBusy false gives recreate = true.
        /// </summary>
        private System.Windows.Forms.Button GetCustomButton(UserCommand command) {
            ContextLayout.CommandButtonItem item = layout.FindButtonInCurrent(command);
            if (item == null) return null;
            bool recreate = !(item.HostControl is System.Windows.Forms.Button) || item.HostControl.IsDisposed;
            if (!recreate) {
                recreate = item.HostControl is RibbonMenuButton;
                if (layout.IsBusy) {
                    recreate = !recreate;
                }
            }
            if (recreate) {
                // New buttons are 22 scaled pixels tall and take the command's own width and text.
                var height = project.Scale(22);
                System.Windows.Forms.Button button;
                if (layout.IsBusy) {
                    RibbonMenuButton ribbonButton = new RibbonMenuButton();
                    ribbonButton.ForeColor = System.Drawing.Color.DarkBlue;
                    ribbonButton.BackColor = System.Drawing.Color.Transparent;
                    ribbonButton.ColorBase = System.Drawing.Color.FromArgb(186, 209, 240);
                    ribbonButton.ColorBaseStroke = System.Drawing.Color.FromArgb(152, 187, 213);
                    ribbonButton.ColorOn = System.Drawing.Color.FromArgb(255, 214, 78);
                    ribbonButton.ColorOnStroke = System.Drawing.Color.FromArgb(196, 177, 118);
                    ribbonButton.ColorPress = System.Drawing.Color.FromArgb(255, 128, 0);
                    ribbonButton.ColorPressStroke = System.Drawing.Color.FromArgb(128, 64, 0);
                    ribbonButton.ImageLocation = RibbonMenuButton.ImageLocations.None;
                    ribbonButton.FadingSpeed = 20;
                    ribbonButton.FlatAppearance.BorderSize = 0;
                    button = ribbonButton;
                } else {
                    button = new System.Windows.Forms.Button();
                }
                button.Location = item.Location;
                button.Size = new System.Drawing.Size(command.ButtonWidth, height);
                button.Text = command.ButtonText;
                button.Tag = item;
                button.TabIndex = 0;
                button.TabStop = false;
                button.UseVisualStyleBackColor = true;
                button.Click += new EventHandler(this.OnCommandButtonClick);
                button.MouseUp += new MouseEventHandler(this.OnCommandButtonMouseUp);
                button.Enter += new EventHandler(this.OnButtonEnter);
                button.ContextMenuStrip = this.runtimeMenu;
                item.BindButton(button);
            }
            return item.HostControl as System.Windows.Forms.Button;
        }

        /// <summary>
        /// After a mouse click on a command button, focus returns to the last active control.
        /// </summary>
        private void OnCommandButtonMouseUp(object sender, System.Windows.Forms.MouseEventArgs e) {
            if (this.lastActiveControl != null) {
                this.lastActiveControl.Focus();
            }
        }

        /// <summary>
        /// The clicked button's Tag is its command item; a null command does nothing.
        /// </summary>
        private void OnCommandButtonClick(object sender, System.EventArgs e) {
            System.Windows.Forms.Button button = (System.Windows.Forms.Button)sender;
            UserCommand command = (button.Tag as ContextLayout.CommandButtonItem).Command;
            if (command != null) {
                RunCommand(command, button);
            }
        }

        /// <summary>
        /// Runs a button's command. Function-button commands are only queued on the UI thread
        /// through the main service. All others disable the button, open a batch and propagate the
        /// command before running it, synchronously or asynchronously depending on the view.
        /// OnCommandFinished closes the batch, so the buttons stay frozen until that callback runs.
        /// </summary>
        private void RunCommand(UserCommand command, System.Windows.Forms.Button button) {
            UserCommandRunner runner = new UserCommandRunner();
            runner.owner = this;
            runner.command = command;
            runner.button = button;
            project.SelectedContext = context;
            // ここでアクティブにしておかないと画面更新(IgnoreBeforeFocus)が抑制されて
            // 更新が反映されないので
            this.mainForm.ResetStatusBar();
            if (runner.command.PresetType == UserCommand.PresetButtonType.FuncButton) {
                this.mainForm.InvokeOnUi(new MethodInvoker(runner.RunFunctionCommand));
                return;
            }
            runner.commandExecutor = new SelectionPropagator(commandService, project);
            runner.world = new TaskWorld(context.Frame);
            runner.button.Enabled = false;
            SetBatchUpdate(true);
            runner.commandExecutor.PropagateCommand(runner.command, false);
            Action<bool> finished = new Action<bool>(runner.OnCommandFinished);
            if (view.IsSynchronous) {
                bool result = commandService.ExecuteCommand(runner.command);
                finished(result);
                return;
            }
            commandService.ExecuteCommandAsync(runner.command, finished);
        }

        /// <summary>
        /// Reuses the item's text box when it is still alive and otherwise creates and binds a new
        /// one. The control name combines the property id and item sequence, which keeps names
        /// unique when a property appears more than once.
        /// </summary>
        private System.Windows.Forms.Control CreateTextBox(ContextLayout.PropertyItem item) {
            Context.Property property = item.BoundProperty;
            var control = item.HostControl;
            System.Windows.Forms.TextBox textBox;
            if (!(control is System.Windows.Forms.TextBox) || control.IsDisposed) {
                textBox = NewTextBox(property);
                item.BindControl(textBox);
            } else {
                textBox = control as System.Windows.Forms.TextBox;
            }
            textBox.Name = property.Id + item.Sequence;
            ConfigureTextBox(property, textBox, false);
            return textBox;
        }
        private System.Windows.Forms.Control CreateMultilineTextBox(ContextLayout.PropertyItem item) {
            Context.Property property = item.BoundProperty;
            System.Windows.Forms.Control control = item.HostControl;
            System.Windows.Forms.TextBox textBox;
            if (!(control is System.Windows.Forms.TextBox) || control.IsDisposed) {
                textBox = NewTextBox(property);
                item.BindControl(textBox);
            } else {
                textBox = control as System.Windows.Forms.TextBox;
            }
            ConfigureTextBox(property, textBox, true);
            return textBox;
        }

        /// <summary>
        /// Turns off the input method for simple data types or when the property asks for it.
        /// Switching to multi-line removes the Enter handler so Enter inserts new lines, and
        /// switching back adds it again. A fresh box from NewTextBox is single-line and already has
        /// the handler, so that branch does not add a second one. Autocomplete suggestions come
        /// from the view when it has any.
        /// </summary>
        private void ConfigureTextBox(Context.Property property, System.Windows.Forms.TextBox textBox, bool multiline) {
            if (Model.IsSimpleType(property.DataType) || property.OffImeMode) {
                textBox.ImeMode = System.Windows.Forms.ImeMode.Disable;
            } else {
                textBox.ImeMode = System.Windows.Forms.ImeMode.Inherit;
            }
            if (multiline) {
                if (!textBox.Multiline) {
                    textBox.Multiline = true;
                    textBox.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
                    textBox.KeyDown -= new KeyEventHandler(OnFieldKeyDown);
                }
            } else {
                if (textBox.Multiline) {
                    textBox.Multiline = false;
                    textBox.ScrollBars = System.Windows.Forms.ScrollBars.None;
                    textBox.KeyDown += new KeyEventHandler(OnFieldKeyDown);
                }
            }
            string[] candidates;
            if (view.TryGetAutoComplete(property, out candidates)) {
                textBox.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.Suggest;
                textBox.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.CustomSource;
                textBox.AutoCompleteCustomSource.AddRange(candidates);
            } else {
                textBox.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.None;
            }
        }

        /// <summary>
        /// Shows an informational balloon, titled with the property's display name, on the
        /// property's control, switching tabs first when needed. It leaves IsBalloon on for the
        /// shared tool tip.
        /// </summary>
        internal void ShowBalloon(Context.Property property, string message) {
            ContextLayout.PropertyItem item = layout.FindValueItem(property);
            if (item == null) return;
            if (item.ContextKey != null && item.ContextKey != layout.Name) {
                SelectTab(item.ContextKey);
            }
            toolTip.ToolTipIcon = System.Windows.Forms.ToolTipIcon.Info;
            toolTip.ToolTipTitle = property.DisplayName;
            toolTip.IsBalloon = true;
            toolTip.Show(message, item.HostControl);
        }

        /// <summary>
        /// New text boxes take part in validation and get the shared field handlers, including the
        /// runtime menu.
        /// </summary>
        private System.Windows.Forms.TextBox NewTextBox(Context.Property property) {
            System.Windows.Forms.TextBox textBox = new System.Windows.Forms.TextBox();
            textBox.CausesValidation = true;
            textBox.BackColor = System.Drawing.SystemColors.Window;
            AttachFieldEvents(textBox);
            return textBox;
        }

        /// <summary>
        /// For an Editable property it first runs CreateTextBox, then applies the same
        /// reuse-or-create logic and configuration to the item's host control.
        /// </summary>
        private System.Windows.Forms.Control CreateEditTextBox(ContextLayout.PropertyItem item) {
            Context.Property property = item.BoundProperty;
            if (property.Editable) {
                CreateTextBox(item);
            }
            var control = item.HostControl;
            System.Windows.Forms.TextBox textBox;
            if (!(control is System.Windows.Forms.TextBox) || control.IsDisposed) {
                textBox = NewTextBox(property);
                item.BindControl(textBox);
            } else {
                textBox = control as System.Windows.Forms.TextBox;
            }
            textBox.Name = property.Id + item.Sequence;
            ConfigureTextBox(property, textBox, false);
            return textBox;
        }

        /// <summary>
        /// Date pickers are reused when still alive. Their display pattern follows the property
        /// format, and they are disabled when the property cannot be edited.
        /// </summary>
        private System.Windows.Forms.Control CreateDatePicker(ContextLayout.PropertyItem item) {
            Context.Property property = item.BoundProperty;
            var control = item.HostControl;
            NullableDatePicker picker = control as NullableDatePicker;
            if (picker == null || control.IsDisposed) {
                picker = new NullableDatePicker();
                picker.PickerFormat = System.Windows.Forms.DateTimePickerFormat.Custom;
                picker.BackColor = System.Drawing.SystemColors.Window;
                picker.ValueChanged += new EventHandler(OnFieldValueChanged);
                picker.MouseWheel += new System.Windows.Forms.MouseEventHandler(OnDateMouseWheel);
                AttachFieldEvents(picker);
                control = picker;
                item.BindControl(control);
            }
            picker.CustomPattern = property.Format;
            control.Enabled = property.AllowEdit;
            return control;
        }

        /// <summary>
        /// Numeric boxes are reused when still alive. A new box gets a very large maximum, plus the
        /// value-change and shared field handlers.
        /// </summary>
        private System.Windows.Forms.Control CreateNumericUpDown(ContextLayout.PropertyItem item) {
            var property = item.BoundProperty;
            var control = item.HostControl;
            if (!(control is System.Windows.Forms.NumericUpDown) || control.IsDisposed) {
                System.Windows.Forms.NumericUpDown numeric = new System.Windows.Forms.NumericUpDown();
                numeric.Maximum = new decimal(new int[] {
           -1,
           -1,
           -1,
           0});
                numeric.ValueChanged += new EventHandler(OnFieldValueChanged);
                AttachFieldEvents(numeric);
                control = numeric;
                item.BindControl(control);
            }
            control.Enabled = property.AllowEdit;
            return control;
        }

        /// <summary>
        /// Value changes from pickers and numeric boxes are stored and, for custom properties,
        /// saved immediately, except while DisplayFieldValue is writing them.
        /// </summary>
        private void OnFieldValueChanged(object sender, System.EventArgs e) {
            System.Windows.Forms.Control control = (System.Windows.Forms.Control)sender;
            if (this.updatingControl == control) return;
            ContextLayout.PropertyItem item = control.Tag as ContextLayout.PropertyItem;
            if (item == null) return;
            CaptureFieldText(control);
            CommitFieldIfNeeded(item.BoundProperty);
        }

        /// <summary>
        /// The plain wheel is suppressed. Shift+wheel shifts the date one day per notch, earlier
        /// for a forward roll, starting from today when the picker is empty. Example: one forward
        /// notch on the 10th gives the 9th.
        /// </summary>
        private void OnDateMouseWheel(object sender, System.Windows.Forms.MouseEventArgs e) {
            System.Windows.Forms.HandledMouseEventArgs handled = e as System.Windows.Forms.HandledMouseEventArgs;
            if (handled != null) handled.Handled = true;
            if (System.Windows.Forms.Control.ModifierKeys == System.Windows.Forms.Keys.Shift) {
                NullableDatePicker picker = (NullableDatePicker)sender;
                view.ActivateView(false);
                var wheel = e.Delta / System.Windows.Forms.SystemInformation.MouseWheelScrollDelta;
                System.DateTime date = picker.DateValue;
                if (picker.IsNullValue) {
                    date = Model.Today;
                }
                date -= new System.TimeSpan(wheel, 0, 0, 0, 0);
                picker.DateValue = date;
            }
        }

        /// <summary>
        /// Custom properties are saved immediately and return whatever SaveRecord reports. Any
        /// other property only refreshes the register button font to show a pending edit, and
        /// always succeeds.
        /// </summary>
        private bool CommitFieldIfNeeded(Context.Property property) {
            if (property.IsCustom) {
                return SaveRecord();
            } else {
                UpdateFocusedFont();
            }
            return true;
        }

        /// <summary>
        /// Common wiring for every field control: the current text font, manual Tab handling
        /// (TabStop off), the runtime menu, and focus, validation and key handlers.
        /// </summary>
        private void AttachFieldEvents(System.Windows.Forms.Control control) {
            control.Font = textFont;
            control.TabIndex = 0;
            control.TabStop = false;
            control.ContextMenuStrip = runtimeMenu;
            control.Enter += new EventHandler(OnFieldEnter);
            control.Leave += new EventHandler(OnFieldLeave);
            control.Validating += new System.ComponentModel.CancelEventHandler(OnFieldValidating);
            control.Validated += new EventHandler(OnFieldValidated);
            control.PreviewKeyDown += new PreviewKeyDownEventHandler(OnFieldPreviewKeyDown);
            control.KeyPress += new KeyPressEventHandler(OnFieldKeyPress);
            control.KeyDown += new KeyEventHandler(OnFieldKeyDown);
        }

        /// <summary>
        /// Editable properties get a combo box; read-only ones get a read-only text box, which
        /// ReadEnumerationValue and DisplayFieldValue also accept. A control of the wrong kind is
        /// replaced. EditableComboBox allows typing (DropDown); a plain ComboBox is DropDownList.
        /// </summary>
        private System.Windows.Forms.Control CreateComboBox(ContextLayout.PropertyItem item) {
            Context.Property property = item.BoundProperty;
            var control = item.HostControl;
            bool matches = property.AllowEdit ? (control is System.Windows.Forms.ComboBox) : (control is System.Windows.Forms.TextBox);
            if (control == null || control.IsDisposed || !matches) {
                if (property.AllowEdit) {
                    control = NewComboBox(property);
                } else {
                    System.Windows.Forms.TextBox textBox = NewTextBox(property);
                    textBox.ReadOnly = true;
                    control = textBox;
                }
                item.BindControl(control);
            }
            if (control is System.Windows.Forms.ComboBox) {
                var combo = (System.Windows.Forms.ComboBox)control;
                if (property.CellEditor == ContextLayout.ControlKind.EditableComboBox) {
                    combo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDown;
                    combo.FlatStyle = System.Windows.Forms.FlatStyle.System;
                } else {
                    combo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
                }
            }
            if (Model.IsSimpleType(property.DataType) || property.OffImeMode) {
                control.ImeMode = System.Windows.Forms.ImeMode.Disable;
            } else {
                control.ImeMode = System.Windows.Forms.ImeMode.Inherit;
            }
            return control;
        }

        /// <summary>
        /// Beyond the shared field handlers, combo boxes track their open drop-down
        /// (droppedComboBox), commit selection changes, and react to the wheel.
        /// </summary>
        private System.Windows.Forms.ComboBox NewComboBox(Context.Property property) {
            System.Windows.Forms.ComboBox combo = new System.Windows.Forms.ComboBox();
            if (!property.AllowEdit) {
                combo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            }
            combo.BackColor = System.Drawing.SystemColors.Window;
            AttachFieldEvents(combo);
            combo.SelectedIndexChanged += new EventHandler(OnComboSelectedIndexChanged);
            combo.DropDown += new EventHandler(OnComboDropDown);
            combo.DropDownClosed += new EventHandler(OnComboDropDownClosed);
            combo.MouseWheel += new System.Windows.Forms.MouseEventHandler(OnComboMouseWheel);
            return combo;
        }

        /// <summary>
        /// Once the list closes, FillComboBox may refill this combo again.
        /// </summary>
        private void OnComboDropDownClosed(object sender, System.EventArgs e) {
            this.droppedComboBox = null;
        }

        private void OnComboDropDown(object sender, System.EventArgs e) {
            this.droppedComboBox = (System.Windows.Forms.ComboBox)sender;
        }

        /// <summary>
        /// Picture fields open or choose a file on double-click and accept dropped files. They are
        /// disabled when the property cannot be edited.
        /// </summary>
        private System.Windows.Forms.Control CreatePictureBox(ContextLayout.PropertyItem item) {
            Context.Property property = item.BoundProperty;
            var control = item.HostControl;
            if (!(control is System.Windows.Forms.PictureBox) || control.IsDisposed) {
                System.Windows.Forms.PictureBox pictureBox = new System.Windows.Forms.PictureBox();
                pictureBox.DoubleClick += new EventHandler(OnFileFieldClick);
                pictureBox.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
                pictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
                AttachDropEvents(pictureBox);
                control = pictureBox;
                item.BindControl(control);
            }
            control.Enabled = property.AllowEdit;
            return control;
        }
        /// <summary>
        /// An enumerated property gets a CheckedListBox that toggles on click; a free list gets a
        /// plain ListBox. The control is rebuilt when the property switches between the two. Wide
        /// boxes use multiple columns.
        /// </summary>
        private System.Windows.Forms.Control CreateListBox(ContextLayout.PropertyItem item) {
            Context.Property property = item.BoundProperty;
            var control = item.HostControl;
            System.Windows.Forms.ListBox listBox = control as System.Windows.Forms.ListBox;
            bool kindChanged = (property.Enumeration == null && (listBox is System.Windows.Forms.CheckedListBox)) || ((property.Enumeration != null) && !(listBox is System.Windows.Forms.CheckedListBox));
            if ((listBox == null || control.IsDisposed) | kindChanged) {
                if (property.Enumeration != null) {
                    listBox = new System.Windows.Forms.CheckedListBox();
                    ((System.Windows.Forms.CheckedListBox)listBox).CheckOnClick = true;
                } else {
                    listBox = new System.Windows.Forms.ListBox();
                }
                listBox.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
                listBox.IntegralHeight = false;
                AttachFieldEvents(listBox);
                item.BindControl(listBox);
                control = listBox;
            }
            control.Enabled = property.AllowEdit;
            listBox.MultiColumn = listBox.Width > listBox.Height;
            return control;
        }

        /// <summary>
        /// Maps toolbar command ids onto the layout operations. The align and distribute cases
        /// rebuild the view afterwards; the move-to-front/back methods rebuild inside.
        /// </summary>
        internal void HandleToolbarAction(CommandId action) {
            switch (action) {
                case CommandId.eSetForwardLocation:
                    this.MoveSelectedToStart();
                    break;
                case CommandId.eSetBackLocation:
                    this.MoveSelectedToEnd();
                    break;
                case CommandId.eAlignLeft:
                    this.AlignSelected(AlignmentKind.AlignLeft);
                    this.RefreshView();
                    break;
                case CommandId.eAlignRight:
                    this.AlignSelected(AlignmentKind.AlignRight);
                    this.RefreshView();
                    break;
                case CommandId.eAlignCenter:
                    this.AlignSelected(AlignmentKind.AlignHorizontalCenter);
                    this.RefreshView();
                    break;
                case CommandId.eAlignTop:
                    this.AlignSelected(AlignmentKind.AlignTop);
                    this.RefreshView();
                    break;
                case CommandId.eAlignBottom:
                    this.AlignSelected(AlignmentKind.AlignBottom);
                    this.RefreshView();
                    break;
                case CommandId.eAlignMiddle:
                    this.AlignSelected(AlignmentKind.AlignVerticalCenter);
                    this.RefreshView();
                    break;
                case CommandId.eSpaceHorizontal:
                    this.DistributeSelected(AlignmentKind.DistributeHorizontally);
                    this.RefreshView();
                    break;
                case CommandId.eSpaceVertical:
                    this.DistributeSelected(AlignmentKind.DistributeVertically);
                    this.RefreshView();
                    break;
                case CommandId.eEditContext:
                    this.ResetSelectedStyles();
                    break;
            }
        }
        /// <summary>
        /// 選択した要素を前面に移動する
        /// </summary>
        private void MoveSelectedToEnd() {
            // List order is z-order: BuildControls stacks later items in front, and PaintDesign
            // and FindItemAt use the same order. Selected items of the current tab move to the end
            // and keep their relative order. Example: [A, B*, C, D*] becomes [A, C, B, D].
            ContextLayout currentLayout = this.context.StoreState;
            var items = currentLayout.Items;
            var selected = new System.Collections.Generic.List<ContextLayout.LayoutItem>();
            var others = new System.Collections.Generic.List<ContextLayout.LayoutItem>();
            foreach (ContextLayout.LayoutItem item in items) {
                if (currentLayout.MatchesCurrentName(item) && item.IsSelected) {
                    selected.Add(item);
                } else {
                    others.Add(item);
                }
            }
            items.Clear();
            items.AddRange(others);
            items.AddRange(selected);
            this.RefreshView();
        }
        /// <summary>
        /// 選択した要素を背面に移動する
        /// </summary>
        private void MoveSelectedToStart() {
            // Selected items of the current tab move to the front together with the items of other
            // tabs, keeping relative order; the current tab's unselected items follow. Example,
            // with A on another tab: [A, B*, C, D*] becomes [A, B, D, C].
            ContextLayout currentLayout = context.StoreState;
            var items = currentLayout.Items;
            var first = new System.Collections.Generic.List<ContextLayout.LayoutItem>();
            var rest = new System.Collections.Generic.List<ContextLayout.LayoutItem>();
            foreach (ContextLayout.LayoutItem item in items) {
                if (!(currentLayout.MatchesCurrentName(item))) {
                    first.Add(item);
                } else if (item.IsSelected) {
                    first.Add(item);
                } else {
                    rest.Add(item);
                }
            }
            items.Clear();
            items.AddRange(first);
            items.AddRange(rest);
            this.RefreshView();
        }

        /// <summary>
        /// Resets selected items to default style: font size 9 for buttons and 11 otherwise, border
        /// width 1 for graphics, black text, and a Window background for text boxes or the Control
        /// colour for everything else.
        /// </summary>
        private void ResetSelectedStyles() {
            foreach (ContextLayout.LayoutItem item in context.StoreState.GetSelectedItems()) {
                if (item.Kind == ContextLayout.LayoutItem.ItemKind.Button) {
                    item.FontSize = 9;
                } else {
                    item.FontSize = 11;
                }
                if (item.IsGraphic) {
                    item.BorderWidth = 1;
                }
                if (item.Kind == ContextLayout.LayoutItem.ItemKind.TextBox || item.Kind == ContextLayout.LayoutItem.ItemKind.MultilineTextBox) {
                    item.ForeColor = System.Drawing.Color.Black;
                    item.BackColor = System.Drawing.SystemColors.Window;
                } else {
                    item.ForeColor = System.Drawing.Color.Black;
                    item.BackColor = System.Drawing.SystemColors.Control;
                }
            }
            this.RefreshView();
        }

        /// <summary>
        /// Wiring for file-drop fields: no tab stop, the runtime menu, and the drag handlers.
        /// Dropped files set the field's value.
        /// </summary>
        private void AttachDropEvents(System.Windows.Forms.Control control) {
            control.TabIndex = 0;
            control.TabStop = false;
            control.ContextMenuStrip = runtimeMenu;
            control.AllowDrop = true;
            control.DragEnter += new System.Windows.Forms.DragEventHandler(OnFieldDragEnter);
            //コントロールの表示領域にファイルをドロップしたとき
            control.DragDrop += new System.Windows.Forms.DragEventHandler(OnFieldDragDrop);
        }

        /// <summary>
        /// Accepts a file drop as a copy only onto an editable property while a record is selected.
        /// Other property targets refuse it. Non-file data and controls without a property item
        /// leave the effect unchanged.
        /// </summary>
        private void OnFieldDragEnter(object sender, System.Windows.Forms.DragEventArgs e) {
            if (e.Data.GetDataPresent(System.Windows.Forms.DataFormats.FileDrop)) {
                //ドロップされたのがファイルの時はコピーとする
                var item = (sender as System.Windows.Forms.Control).Tag as ContextLayout.PropertyItem;
                if (item != null) {
                    Context.Property property = item.BoundProperty;
                    if (property != null && property.AllowEdit) {
                        if (context.SelectedRecord != null) {
                            e.Effect = System.Windows.Forms.DragDropEffects.Copy;
                            return;
                        }
                    }
                    e.Effect = System.Windows.Forms.DragDropEffects.None;
                }
            }
        }

        /// <summary>
        /// Only the first dropped file is used, applied through SetFieldValue so it is marked as
        /// edited and custom properties are saved.
        /// </summary>
        private void OnFieldDragDrop(object sender, System.Windows.Forms.DragEventArgs e) {
            ContextLayout.PropertyItem item = (sender as System.Windows.Forms.Control).Tag as ContextLayout.PropertyItem;
            if (context.IsNotSelected) return;

            if (e.Data.GetDataPresent(System.Windows.Forms.DataFormats.FileDrop)) {
                string[] files = (string[])e.Data.GetData(System.Windows.Forms.DataFormats.FileDrop, false);
                if (files.Length > 0) {
                    SetFieldValue(item, files[0]);
                }
                e.Effect = System.Windows.Forms.DragDropEffects.None;
            }
        }

        /// <summary>
        /// File buttons start with the property id as text. A wide button shows the text after the
        /// icon with the property's alignment; a tall one puts it below the icon.
        /// </summary>
        private System.Windows.Forms.Control CreateFileButton(ContextLayout.PropertyItem item) {
            var control = item.HostControl;
            Button button = control as System.Windows.Forms.Button;
            if (button == null || control.IsDisposed) {
                button = new Button();
                button.Text = item.BoundProperty.Id;
                button.FlatStyle = System.Windows.Forms.FlatStyle.Standard;
                button.BackColor = System.Drawing.Color.Transparent;
                button.Font = textFont;
                button.Click += new EventHandler(OnFileFieldClick);
                AttachDropEvents(button);
                control = button;
                item.BindControl(control);
            }
            if (button.Width > button.Height) {
                button.TextAlign = ContextLayout.AlignmentToContent(item.BoundProperty.CellStyle);
                button.TextImageRelation = TextImageRelation.ImageBeforeText;
            } else {
                button.TextAlign = ContentAlignment.BottomCenter;
                button.TextImageRelation = TextImageRelation.ImageAboveText;
            }
            return control;
        }

        /// <summary>
        /// Browser fields have no scroll bars, no browser context menu (so the runtime menu
        /// applies), no drag-and-drop, and suppressed script errors. Each completed document also
        /// gets a script-error handler.
        /// </summary>
        private System.Windows.Forms.Control CreateWebBrowser(ContextLayout.PropertyItem item) {
            var control = item.HostControl;
            if (!(control is System.Windows.Forms.WebBrowser) || control.IsDisposed) {
                EmulatedWebBrowser browser = new EmulatedWebBrowser();
                browser.ContextMenuStrip = runtimeMenu;
                browser.ScrollBarsEnabled = false;
                browser.IsWebBrowserContextMenuEnabled = false; // ブラウザコンテキストは利用しない
                browser.WebBrowserShortcutsEnabled = true;
                browser.AllowWebBrowserDrop = false;
                browser.ScriptErrorsSuppressed = true; // ユーザーにスクリプトエラーを表示させません
                browser.DocumentCompleted += OnDocumentCompleted;
                control = browser;
                item.BindControl(control);
            }
            return control;
        }

        private void OnDocumentCompleted(object sender, System.Windows.Forms.WebBrowserDocumentCompletedEventArgs e) {
            ((System.Windows.Forms.WebBrowser)sender).Document.Window.Error += OnScriptError;
        }

        /// <summary>
        /// Marks each script error as handled so no error dialog appears.
        /// </summary>
        private void OnScriptError(object sender, System.Windows.Forms.HtmlElementErrorEventArgs e) {
            e.Handled = true;
        }

        private System.Windows.Forms.Control CreatePreviewControl(ContextLayout.PropertyItem item) {
            var control = item.HostControl;
            if (!(control is PreviewControl) || control.IsDisposed) {
                PreviewControl preview = new PreviewControl();
                AttachDropEvents(preview);
                control = preview;
                item.BindControl(control);
            }
            return control;
        }

        /// <summary>
        /// Adds a picture item for a chosen resource, not placed yet, and makes it the only
        /// selection. With a thumbnail the width is 250 scaled pixels and the height keeps the
        /// image's proportions. Example: a 400x300 thumbnail gives aspect 1.33 and, at scale 1, a
        /// height of 187. Without a thumbnail the default group size is used.
        /// </summary>
        internal void AddImage() {
            var resourceName = ResourceForm.SelectResource(project, "");
            if (resourceName == null) return;
            ContextLayout.LayoutItem item = layout.AddPictureItem(resourceName);
            var picture = GetResourceImage(item.Caption);
            if (picture != null && picture.Thumbnail != null) {
                var aspect = picture.Thumbnail.Width / (float)picture.Thumbnail.Height;
                item.Width = project.Scale(250);
                item.Height = (int)(item.Width / aspect);
            } else {
                item.Size = layout.DefaultGroupSize();
            }
            item.IsPlaced = false;
            SelectOnly(item);
        }

        /// <summary>
        /// Adds an active group box and makes it the only selection; placing and refreshing are
        /// left to the caller.
        /// </summary>
        internal void AddNewItem() {
            ContextLayout.LayoutItem item = layout.AddGroupBoxItem();
            item.IsActive = true;
            SelectOnly(item);
        }

        /// <summary>
        /// Runs the layout's own arrangement, recomputes each active item's padding against the
        /// canvas size, and sizes the scroll area to the furthest item plus the tab strip and
        /// margins. The canvas scroll position is kept across the change.
        /// </summary>
        private void LayoutDesignItems() {
            layout.LayoutItems(null);
            var canvasSize = GetCanvasSize();
            System.Drawing.Size extent = System.Drawing.Size.Empty;
            foreach (ContextLayout.LayoutItem item in layout.Items) {
                if (!layout.MatchesCurrentName(item)) continue;
                if (!item.IsActive) continue;
                item.ComputePadding(canvasSize);
                int right = item.Left + item.Width;
                int bottom = item.Top + item.Height;
                if (extent.Width < right) extent.Width = right;
                if (extent.Height < bottom) extent.Height = bottom;
            }
            if (this.tabStrip.Visible) extent.Height += this.tabStrip.Height;
            extent.Width += this.Margin.Horizontal;
            extent.Height += this.Margin.Vertical;
            System.Drawing.Point scroll = this.canvasPanel.AutoScrollPosition;
            this.AutoScrollMinSize = extent;
            this.canvasPanel.AutoScrollPosition = new System.Drawing.Point(-scroll.X, -scroll.Y);
        }

        /// <summary>
        /// Aligns the selected items to their shared bounds along one axis, after registering an
        /// undo snapshot. Example on the horizontal axis: items at Left 10 width 50, Left 40 width
        /// 20 and Left 100 width 30 give min 10 and max 130. AlignRight then sets Left = 130 -
        /// width, and centring the 50-wide item gives 10 + (120-50)/2 = 45.
        /// </summary>
        private void AlignSelected(AlignmentKind alignment) {
            var items = layout.GetSelectedItems();
            PartChangeCommand change = MultiPartChange.Create(context, items);
            undoService.AddAction(change);
            var minimum = -1;
            var maximum = -1;
            foreach (ContextLayout.LayoutItem item in items) {
                switch (alignment) {
                    case AlignmentKind.AlignTop:
                    case AlignmentKind.AlignBottom:
                    case AlignmentKind.AlignVerticalCenter:
                        if (minimum == -1 || minimum > item.Top) minimum = item.Top;
                        if (maximum == -1 || maximum < item.Top + item.Height) maximum = item.Top + item.Height;
                        break;
                    case AlignmentKind.AlignRight:
                    case AlignmentKind.AlignLeft:
                    case AlignmentKind.AlignHorizontalCenter:
                        if (minimum == -1 || minimum > item.Left) minimum = item.Left;
                        if (maximum == -1 || maximum < item.Left + item.Width) maximum = item.Left + item.Width;
                        break;
                }
            }
            foreach (ContextLayout.LayoutItem item in items) {
                switch (alignment) {
                    case AlignmentKind.AlignTop:
                        item.Top = minimum;
                        break;
                    case AlignmentKind.AlignBottom:
                        item.Top = maximum - item.Height;
                        break;
                    case AlignmentKind.AlignRight:
                        item.Left = maximum - item.Width;
                        break;
                    case AlignmentKind.AlignLeft:
                        item.Left = minimum;
                        break;
                    case AlignmentKind.AlignHorizontalCenter:
                        item.Left = minimum + (maximum - minimum - item.Width) / 2;
                        break;
                    case AlignmentKind.AlignVerticalCenter:
                        item.Top = minimum + (maximum - minimum - item.Height) / 2;
                        break;
                }
            }
        }

        /// <summary>
        /// Spaces the selected items of the current tab evenly between the outer two, ordered by
        /// centre, after an undo snapshot. Zero or two selected items leave everything unchanged.
        /// Example: first at Left 0 width 20, a middle item 10 wide, last at Left 100. The free
        /// space is 80-10 = 70 and the gap 35, so the middle item goes to Left 55.
        /// </summary>
        private void DistributeSelected(AlignmentKind alignment) {
            bool horizontal = alignment == AlignmentKind.DistributeHorizontally;
            var selected = new System.Collections.Generic.List<ContextLayout.LayoutItem>();
            foreach (ContextLayout.LayoutItem item in layout.Items) {
                if (layout.MatchesCurrentName(item) && item.IsSelected) {
                    selected.Add(item);
                }
            }
            var count = selected.Count;
            if (count == 0 || count == 2) return;
            if (horizontal) {
                selected.Sort(CompareHorizontalCenter);
            } else {
                selected.Sort(CompareVerticalCenter);
            }
            undoService.AddAction(MultiPartChange.Create(context, selected));
            var start = -1;
            var end = -1;
            var space = 0;
            int gap;
            // A single item uses the whole canvas: the gap is half the canvas length and the item
            // goes to gap/2 minus half its size. Example: canvas width 800 and item width 100 give
            // Left 200-50 = 150.
            if (count == 1) {
                start = 0;
                var canvasSize = GetCanvasSize();
                if (horizontal) {
                    end = canvasSize.Width;
                } else {
                    end = canvasSize.Height;
                }
                space = end;
                gap = space / 2;
            } else {
                if (horizontal) {
                    start = selected[0].Left + selected[0].Width;
                    end = selected[count - 1].Left;
                } else {
                    start = selected[0].Top + selected[0].Height;
                    end = selected[count - 1].Top;
                }
                space = end - start;
                for (int index = 1; index < count - 1; index++) {
                    if (horizontal) {
                        space -= selected[index].Width;
                    } else {
                        space -= selected[index].Height;
                    }
                }
                gap = space / (count - 1);
            }
            if (count > 2) {
                var position = start;
                var index = 0;
                foreach (ContextLayout.LayoutItem item in selected) {
                    if (index != 0 && index != count - 1) {
                        position += gap;
                        if (horizontal) {
                            item.Left = position;
                            position += item.Width;
                        } else {
                            item.Top = position;
                            position += item.Height;
                        }
                    }
                    index++;
                }
            } else {
                ContextLayout.LayoutItem single = selected[0];
                if (horizontal) {
                    single.Left = gap / 2 - single.Width / 2;
                } else {
                    single.Top = gap / 2 - single.Height / 2;
                }
            }
        }

        /// <summary>
        /// Orders items by horizontal centre (Left plus half the width), for distribution.
        /// </summary>
        private static int CompareHorizontalCenter(ContextLayout.LayoutItem first, ContextLayout.LayoutItem second) {
            int firstCenter = first.Left + first.Width / 2;
            int secondCenter = second.Left + second.Width / 2;
            if (firstCenter < secondCenter) return -1;
            if (firstCenter > secondCenter) return 1;
            return 0;
        }

        /// <summary>
        /// Orders items by vertical centre (Top plus half the height), for distribution.
        /// </summary>
        private static int CompareVerticalCenter(ContextLayout.LayoutItem first, ContextLayout.LayoutItem second) {
            int firstCenter = first.Top + first.Height / 2;
            int secondCenter = second.Top + second.Height / 2;
            if (firstCenter < secondCenter) return -1;
            if (firstCenter > secondCenter) return 1;
            return 0;
        }

        /// <summary>
        /// After a successful register, focus jumps to the first field by SortKey and the buttons
        /// are re-evaluated.
        /// </summary>
        private void OnRegisterClick(object sender, System.EventArgs e) {
            if (Register()) {
                MoveFocus(null, false);
                UpdateCommandButtons();
            }
        }
        /// <summary>
        /// 登録する
        /// </summary>
        /// <returns>True フォームを閉じるなら True、閉じないなら False </returns>
        private bool Register() {
            // Returns false when inserting is not allowed. With no editing record, a parameter
            // context selects its first view record; any other context fails. An editing record is
            // saved inside a batch so the buttons stay disabled during the save. Success also
            // needs a record to end up selected.
            if (!context.AllowInsert) return false;
            ContextData record = view.EditingRecord;
            if (record == null) {
                if (context.IsParameterContext && context.DataList.Count > 0) {
                    context.SelectedRecord = context.FirstViewRecord;
                } else {
                    return false;
                }
            } else {
                SetBatchUpdate(true);
                bool saved = SaveRecord();
                SetBatchUpdate(false);
                if (!saved) {
                    return false;
                }
            }
            if (context.IsNotSelected) return false;
            return true;
        }

        /// <summary>
        /// Cancels editing inside a batch, so the buttons stay disabled while the view resets.
        /// </summary>
        private void OnCancelClick(object sender, System.EventArgs e) {
            SetBatchUpdate(true);
            view.CancelEditing();
            SetBatchUpdate(false);
        }

        private void OnDeleteClick(object sender, System.EventArgs e) {
            DeleteRecord();
        }

        /// <summary>
        /// 削除する
        /// </summary>
        private bool DeleteRecord() {
            // Deletes the selected record outside layout editing. A parameter context resets its
            // values instead of asking. Otherwise the view asks first, and a refusal still returns
            // true as handled. Touched-record commands run after the batch is closed.
            if (mainService.IsBusy) return false;
            ContextData record = context.SelectedRecord;
            if (record == null) return false;
            if (context.IsParameterContext) {
                record.InitializeValues();
            } else {
                if (!view.ConfirmDelete(record)) {
                    return true;
                }
            }
            SetBatchUpdate(true);
            context.DeleteRecord(context.SelectedRecord);
            view.RefreshSelection();
            SetBatchUpdate(false);
            commandService.RunTouchedRecordCommands(context);
            return true;
        }

        private void OnNewClick(object sender, System.EventArgs e) {
            AddNewRecord();
        }

        /// <summary>
        /// Returns false when inserting is not allowed. Pending changes must be confirmed first; if
        /// the user cancels, nothing is added but true is still returned. A parameter context
        /// resets its single record; any other context inserts a new one with the waiting indicator
        /// shown.
        /// </summary>
        private bool AddNewRecord() {
            if (!context.AllowInsert) return false;
            if (view.EditingRecord != null) {
                if (!ConfirmPendingChanges()) return true;
            }
            if (context.IsParameterContext) {
                ResetParameterRecord();
            } else {
                mainService.SetWaiting(true);
                InsertRecord();
                mainService.SetWaiting(false);
            }
            return true;
        }

        /// <summary>
        /// Makes sure the parameter context has a selected record, resets its values and applies
        /// the changes, then refreshes the selection and the form.
        /// </summary>
        private void ResetParameterRecord() {
            if (context.SelectedRecord == null) {
                context.SelectedRecord = context.FirstViewRecord;
            }
            var record = context.SelectedRecord;
            if (record != null) {
                record.InitializeValues();
                record.ApplyChanges();
            }
            view.RefreshSelection();
            ShowRecord();
        }

        /// <summary>
        /// Ends the current edit first; if that fails, nothing is inserted. The new record is based
        /// on the editing record or, failing that, the selected one. The view stays disabled during
        /// the add. An error shows a message and re-enables it; on success, OnRecordInserted
        /// re-enables it from the UI queue.
        /// </summary>
        private void InsertRecord() {
            ContextData baseRecord;
            var editing = view.EditingRecord;
            if (editing != null) {
                if (!view.EndCurrentEdit()) {
                    return;
                }
                baseRecord = editing;
            } else {
                baseRecord = context.SelectedRecord;
            }
            view.SetEnabled(false);
            try {
                view.AddRecord(null, baseRecord);
            } catch (Exception ex) {
                Startup.ShowError("CTU-26X", "行の追加", ex);
                view.SetEnabled(true);
                return;
            }
            this.mainForm.InvokeOnUi(new MethodInvoker(OnRecordInserted));
        }

        /// <summary>
        /// Deletes the selected layout items and clears the main service's selection.
        /// </summary>
        private void OnDeleteItemsClick(object sender, System.EventArgs e) {
            DeleteSelectedItems();
            mainService.ClearSelection();
        }

        private void OnShowCommandClick(object sender, System.EventArgs e) {
            // A user command shows its own definition. New and Register show the context's Added
            // and Registered trigger commands instead, and when there is none a warning names the
            // missing trigger. Other presets show their own command.
            var command = (menuTarget as ContextLayout.CommandButtonItem).Command;
            if (command == null) return;
            if (command.PresetType == UserCommand.PresetButtonType.None) {
                CommandDialogs.ShowCommandDefinition(command, null);
                return;
            }
            string prefix;
            if (command.PresetType == UserCommand.PresetButtonType.New) {
                command = this.project.FindTriggerCommand(this.context, UserCommand.TriggerType.Added);
                prefix = "追加時の";
            } else if (command.PresetType == UserCommand.PresetButtonType.Register) {
                command = this.project.FindTriggerCommand(this.context, UserCommand.TriggerType.Registered);
                prefix = "確定時の";
            } else {
                prefix = "";
            }
            if (command != null) {
                CommandDialogs.ShowCommandDefinition(command, null);
                return;
            }
            Startup.ShowWarning((LocalizedMessage)(prefix + "コマンド定義はありません。"));
        }

        private void OnShowButtonSettingClick(object sender, System.EventArgs e) {
            // Opens the button's command in the command editor as a modal dialog.
            UserCommand command = (menuTarget as ContextLayout.CommandButtonItem).Command;
            if (command == null) return;
            CommandEditorForm editor = new CommandEditorForm(command);
            editor.ShowDialog();
        }

        private void OnShowDetailClick(object sender, System.EventArgs e) {
            // Opens the detail view for the property under the menu.
            ContextLayout.PropertyItem item = menuTarget as ContextLayout.PropertyItem;
            if (item == null) return;
            var property = item.BoundProperty;
            mainForm.ShowPropertyDetail(property);
        }

        private void OnDeletePropertyClick(object sender, System.EventArgs e) {
            // Works over a copy of the item list, so the loop does not depend on layout.Items
            // staying the same while properties are removed. It removes the property of every
            // selected, non-hidden property item on the current tab.
            var items = new System.Collections.Generic.List<ContextLayout.LayoutItem>(layout.Items);
            foreach (ContextLayout.LayoutItem item in items) {
                ContextLayout.PropertyItem propertyItem = item as ContextLayout.PropertyItem;
                if (propertyItem != null && layout.MatchesCurrentName(item) && item.IsSelected && !propertyItem.isHiddenValue) {
                    var property = propertyItem.BoundProperty;
                    this.view.RemoveProperty(property);
                }
            }
        }

        private void OnAddPropertyClick(object sender, System.EventArgs e) {
            // Delegated to the view's AddProperty action.
            view.ExecuteAction(ActionKind.AddProperty);
        }

        private void OnAddCommandClick(object sender, System.EventArgs e) {
            AddCommand();
        }

        internal void AddCommand() {
            // The view is rebuilt only when the add-command dialog reports success.
            if (CommandDialogs.ShowAddCommand(this.mainForm)) {
                RefreshView();
            }
        }

        private void OnAddFunctionButtonClick(object sender, System.EventArgs e) {
            AddFunctionButton();
        }

        /// <summary>
        /// Creates a function button command. The name the user enters becomes the button text, and
        /// a unique id is derived from it. The command targets the project's selected sheet and
        /// context, is 80 scaled pixels wide, and is placed on the panel. After registering it the
        /// command editor opens and the view is rebuilt.
        /// </summary>
        internal void AddFunctionButton() {
            var defaultName = "";
            // defaultName is always empty at this point, so the fixed default name is used.
            if (string.IsNullOrEmpty(defaultName)) {
                defaultName = "機能ボタン1";
            }
            var id = project.MakeUniqueCommandId(defaultName);
            InputDialog dialog = new InputDialog("ボタン名の入力");
            if (!dialog.ShowInput(ref id, mainForm)) return;
            var buttonText = id;
            id = project.MakeUniqueCommandId(id);
            UserCommand command = new UserCommand(project, id);
            command.Trigger = UserCommand.TriggerType.Button;
            command.TargetSheet = project.SelectedFrame;
            command.TargetContext = project.SelectedContext;
            command.ButtonWidth = project.Scale(80);
            command.ButtonText = buttonText;
            command.PlaceType = UserCommand.CommandButtonPlaceType.Panel;
            command.PresetType = UserCommand.PresetButtonType.FuncButton;
            project.RegisterCommand(command);
            project.ResetContextFlags();
            CommandEditorForm editor = new CommandEditorForm(command);
            editor.ShowDialog();
            this.RefreshView();
        }

        private void OnDuplicateClick(object sender, System.EventArgs e) {
            DuplicateSelected();
        }

        /// <summary>
        /// Duplicates the selected buttons and shapes 20 pixels down-right and selects the copies.
        /// A button copy gets a unique command id and keeps the source's target and owning context.
        /// Every selected original is deselected, so property items end up only deselected. Command
        /// buttons are then re-synced, the controls rebuilt and the project marked dirty.
        /// </summary>
        private void DuplicateSelected() {
            foreach (ContextLayout.LayoutItem item in layout.GetSelectedItems()) {
                var buttonItem = item as ContextLayout.CommandButtonItem;
                ContextLayout.GraphicItem graphicItem = item as ContextLayout.GraphicItem;
                if (buttonItem != null) {
                    var source = buttonItem.Command;
                    var copy = project.CreateUniqueCommand(source.Id);
                    copy.TargetContext = source.TargetContext;
                    copy.BelongsContext = source.BelongsContext;
                    copy.CopyFrom(source);
                    var newItem = context.StoreState.AddCommandButton(copy, null, true);
                    newItem.CopyProperties(buttonItem);
                    OffsetLocation(newItem);
                    newItem.IsSelected = true;
                    newItem.IsPlaced = true;
                } else if (graphicItem != null) {
                    var newItem = context.StoreState.AddShapeItem(graphicItem.Kind);
                    newItem.CopyProperties(graphicItem);
                    OffsetLocation(newItem);
                    newItem.IsSelected = true;
                    newItem.IsPlaced = true;
                }
                item.IsSelected = false;
            }
            context.StoreState.SyncCommandButtons();
            BuildControls();
            project.MarkDirty();
        }

        private void OnSelectFileClick(object sender, System.EventArgs e) {
            ContextLayout.PropertyItem item = menuTarget as ContextLayout.PropertyItem;
            SelectFile(item);
        }
        /// <summary>
        /// ファイルを指定する
        /// </summary>
        private void SelectFile(ContextLayout.PropertyItem item) {
            // Starts the chooser from the current pending value and applies the chosen path as an
            // edit.
            Context.Property property = item.BoundProperty;
            string path = item.EnumName;
            if (view.SelectFile(property, ref path, false)) {
                SetFieldValue(item, path);
            }
        }

        /// <summary>
        /// Lets the user pick a folder for the value under the menu and applies it as an edited
        /// value.
        /// </summary>
        private void OnSelectFolderClick(object sender, System.EventArgs e) {
            ContextLayout.PropertyItem item = menuTarget as ContextLayout.PropertyItem;
            if (item == null) return;
            var property = item.BoundProperty;
            var path = item.EnumName;
            if (ShowFolderBrowser(property, ref path)) {
                SetFieldValue(item, path);
            }
        }

        /// <summary>
        /// Shows a folder chooser for a path relative to a shared root. A path with a single
        /// leading backslash is joined to the root; a UNC or absolute path is used as is. On OK, a
        /// result under the root has the root removed. Example: root C:\Root and stored \Images
        /// open C:\Root\Images, and picking C:\Root\Images\A returns \Images\A. On cancel the path
        /// becomes null.
        /// </summary>
        internal static bool ShowFolderBrowser(Context.Property property, ref string path) {
            var root = DataManager.ReservedTextThree;
            FolderBrowserDialog dialog = new FolderBrowserDialog();
            dialog.Description = "「" + property.DisplayName + "」に指定するフォルダを選択してください。";
            if (!string.IsNullOrEmpty(path)) {
                var current = path;
                if (current.StartsWith(@"\") && !current.StartsWith(@"\\")) {
                    dialog.SelectedPath = root + current;
                } else {
                    dialog.SelectedPath = current;
                }
            } else {
                dialog.SelectedPath = root;
            }
            if (dialog.ShowDialog() == DialogResult.OK) {
                var selected = dialog.SelectedPath;
                if (root != null) {
                    if (selected.StartsWith(root)) {
                        selected = selected.Substring(root.Length);
                    }
                }
                path = selected;
                return true;
            } else {
                path = null;
            }
            return false;
        }

        /// <summary>
        /// Lets the user edit the content of the item under the menu and applies the result as an
        /// edited value.
        /// </summary>
        private void OnEditContentClick(object sender, System.EventArgs e) {
            ContextLayout.PropertyItem item = menuTarget as ContextLayout.PropertyItem;
            if (item == null) return;
            var property = item.BoundProperty;
            var content = item.EnumName;
            if (EditContent(property, ref content)) {
                SetFieldValue(item, content);
            }
        }

        /// <summary>
        /// Web-browser fields are prompted for an address, pre-filled with an https prefix when
        /// empty. Other fields get a content prompt, multi-line for multi-line text editors.
        /// </summary>
        internal static bool EditContent(Context.Property property, ref string content) {
            if (property.CellEditor == ContextLayout.ControlKind.WebBrowser) {
                if (string.IsNullOrEmpty(content)) {
                    content = "https://";
                }
                return InputDialog.Prompt("アドレス(URL)を入力してください。", ref content);
            }
            var multiline = property.CellEditor == ContextLayout.ControlKind.MultiLineTextBox;
            return InputDialog.Prompt("内容を入力してください。", ref content, multiline);
        }

        /// <summary>
        /// The reset value is the property's value in the context's first record, applied as an
        /// edit.
        /// </summary>
        private void OnResetValueClick(object sender, System.EventArgs e) {
            ContextLayout.PropertyItem item = menuTarget as ContextLayout.PropertyItem;
            if (item == null) return;
            if (item.HostControl != null) {
                var value = context.FirstRecord[item.BoundProperty];
                SetFieldValue(item, value);
            }
        }

        /// <summary>
        /// Opens the value's file; when the field is empty a warning is shown instead.
        /// </summary>
        private void OnOpenFileClick(object sender, System.EventArgs e) {
            ContextLayout.PropertyItem item = menuTarget as ContextLayout.PropertyItem;
            if (!OpenFieldFile(item)) {
                Startup.ShowWarning((LocalizedMessage)"ファイルまたはフォルダが指定されていません。", view);
            }
        }

        /// <summary>
        /// Prefers the pending text in the current tab's value item over the stored record value,
        /// so unsaved edits are saved to the file.
        /// </summary>
        private void OnSaveFileClick(object sender, System.EventArgs e) {
            ContextLayout.PropertyItem item = menuTarget as ContextLayout.PropertyItem;
            if (item == null) return;
            if (context.IsNotSelected) return;
            Context.Property property = item.BoundProperty;
            object value;
            ContextLayout.PropertyItem valueItem = layout.FindValueItemInCurrent(property);
            if (valueItem != null) {
                value = valueItem.EnumName;
            } else {
                value = context.SelectedRecord[property];
            }
            view.SaveFileAs(property, value);
        }

        /// <summary>
        /// Copies the value of the field under the menu to the clipboard.
        /// </summary>
        private void OnCopyClick(object sender, System.EventArgs e) {
            ContextLayout.PropertyItem item = this.menuTarget as ContextLayout.PropertyItem;
            if (item == null) return;
            CopyFieldValue(item);
        }

        /// <summary>
        /// Text boxes use their own copy. Date pickers put the formatted date text on the
        /// clipboard, picture boxes their image, and any other control its Text.
        /// </summary>
        private void CopyFieldValue(ContextLayout.PropertyItem item) {
            System.Windows.Forms.Control control = item.HostControl;
            if (control is System.Windows.Forms.TextBoxBase) {
                ((System.Windows.Forms.TextBoxBase)control).Copy();
            } else if (control is NullableDatePicker) {
                System.DateTime date = ((NullableDatePicker)control).DateValue;
                System.Windows.Forms.Clipboard.Clear();
                System.Windows.Forms.Clipboard.SetText(Model.CastStringForDisplay(date, item.BoundProperty));
            } else if (control is System.Windows.Forms.PictureBox) {
                System.Drawing.Image image = ((System.Windows.Forms.PictureBox)control).Image;
                System.Windows.Forms.Clipboard.Clear();
                System.Windows.Forms.Clipboard.SetImage(image);
            } else {
                System.Windows.Forms.Clipboard.Clear();
                System.Windows.Forms.Clipboard.SetText(control.Text);
            }
        }

        /// <summary>
        /// Focuses the field, then pastes by control type. Combo boxes replace their selected text.
        /// Date pickers take the clipboard text only when it parses as a date. Any other control
        /// gets its Text replaced.
        /// </summary>
        private void OnPasteClick(object sender, System.EventArgs e) {
            ContextLayout.PropertyItem item = menuTarget as ContextLayout.PropertyItem;
            if (item == null) return;
            System.Windows.Forms.Control control = item.HostControl;
            control.Focus();
            if (control is System.Windows.Forms.TextBoxBase) {
                ((System.Windows.Forms.TextBoxBase)control).Paste();
            } else if (control is System.Windows.Forms.ComboBox) {
                string text = System.Windows.Forms.Clipboard.GetText();
                ((System.Windows.Forms.ComboBox)control).SelectedText = text;
            } else if (control is NullableDatePicker) {
                System.DateTime date;
                if (Model.TryCastDateTime(System.Windows.Forms.Clipboard.GetText(), out date)) {
                    ((NullableDatePicker)control).DateValue = date;
                }
            } else {
                string text = System.Windows.Forms.Clipboard.GetText();
                control.Text = text;
            }
        }

        /// <summary>
        /// Text boxes cut natively. Any other control copies its value and is then set to DBNull as
        /// an edit.
        /// </summary>
        private void OnCutClick(object sender, System.EventArgs e) {
            ContextLayout.PropertyItem item = menuTarget as ContextLayout.PropertyItem;
            if (item == null) return;
            System.Windows.Forms.Control control = item.HostControl;
            if (control is System.Windows.Forms.TextBoxBase) {
                ((System.Windows.Forms.TextBoxBase)control).Cut();
            } else if (control != null) {
                CopyFieldValue(item);
                SetFieldValue(item, DBNull.Value);
            }
        }

        /// <summary>
        /// Appends a list entry through the view, marks the form as edited and saves custom
        /// properties.
        /// </summary>
        private void OnAddItemClick(object sender, System.EventArgs e) {
            ContextLayout.PropertyItem item = menuTarget as ContextLayout.PropertyItem;
            if (item == null) return;
            System.Windows.Forms.Control control = item.HostControl;
            if (control is System.Windows.Forms.ListBox) {
                System.Windows.Forms.ListBox listBox = control as System.Windows.Forms.ListBox;
                view.AddListItem(listBox, item.BoundProperty);
                MarkEdited();
                CommitFieldIfNeeded(item.BoundProperty);
            }
        }

        /// <summary>
        /// The form is marked as edited only when the view actually removed an entry.
        /// </summary>
        private void OnRemoveItemClick(object sender, System.EventArgs e) {
            ContextLayout.PropertyItem item = menuTarget as ContextLayout.PropertyItem;
            if (item == null) return;
            System.Windows.Forms.Control control = item.HostControl;
            if (control is System.Windows.Forms.ListBox) {
                System.Windows.Forms.ListBox listBox = control as System.Windows.Forms.ListBox;
                if (view.RemoveListItem(listBox)) {
                    MarkEdited();
                    CommitFieldIfNeeded(item.BoundProperty);
                }
            }
        }

        /// <summary>
        /// Checks every entry or selects all text through the view; a change counts as an edit.
        /// </summary>
        private void OnSelectAllClick(object sender, System.EventArgs e) {
            ContextLayout.PropertyItem item = menuTarget as ContextLayout.PropertyItem;
            if (item == null) return;
            System.Windows.Forms.Control control = item.HostControl;
            if (view.SelectAllItems(control)) {
                MarkEdited();
                CommitFieldIfNeeded(item.BoundProperty);
            }
        }

        /// <summary>
        /// Clears every check through the view; a change counts as an edit.
        /// </summary>
        private void OnUnselectAllClick(object sender, System.EventArgs e) {
            ContextLayout.PropertyItem item = menuTarget as ContextLayout.PropertyItem;
            if (item == null) return;
            System.Windows.Forms.Control control = item.HostControl;
            if (view.UnselectAllItems(control)) {
                MarkEdited();
                CommitFieldIfNeeded(item.BoundProperty);
            }
        }

        /// <summary>
        /// A file drop onto the canvas is accepted when any file is .csv or .txt while the form is
        /// designable, or is .ctp or .ctplnk in any state.
        /// </summary>
        private void OnCanvasDragEnter(object sender, System.Windows.Forms.DragEventArgs e) {
            if (e.Data.GetDataPresent(System.Windows.Forms.DataFormats.FileDrop)) {
                bool accepted = false;
                foreach (string file in ((string[])e.Data.GetData(System.Windows.Forms.DataFormats.FileDrop, false))) {
                    string extension = Path.GetExtension(file).ToLower();
                    if (extension == ".csv" || extension == ".txt") {
                        if (!mainService.IsDesignable) continue;
                        accepted = true;
                        break;
                    }
                    if (extension == ".ctp" || extension == ".ctplnk") {
                        accepted = true;
                        break;
                    }
                }
                if (accepted) {
                    e.Effect = System.Windows.Forms.DragDropEffects.Copy;
                } else {
                    e.Effect = System.Windows.Forms.DragDropEffects.None;
                }
            }
        }

        /// <summary>
        /// All dropped files are handed to the main form to open, and the drop effect is reset
        /// afterwards.
        /// </summary>
        private void OnCanvasDragDrop(object sender, System.Windows.Forms.DragEventArgs e) {
            if (e.Data.GetDataPresent(System.Windows.Forms.DataFormats.FileDrop)) {
                var files = (string[])e.Data.GetData(System.Windows.Forms.DataFormats.FileDrop, false);
                this.mainForm.OpenFiles(files);
                e.Effect = System.Windows.Forms.DragDropEffects.None;
            }
        }

        /// <summary>
        /// Edits an item's caption in a dialog titled with its id. Property items start from the
        /// display name, and buttons from their command text. An empty answer is ignored for
        /// labels. A property caption equal to the display name is stored as null so the item keeps
        /// following the display name. Buttons also update their command's text.
        /// </summary>
        private void OnChangeLabelClick(object sender, System.EventArgs e) {
            ContextLayout.LayoutItem item = this.menuTarget;
            if (item == null) return;
            string caption = item.Caption;
            ContextLayout.PropertyItem propertyItem = item as ContextLayout.PropertyItem;
            ContextLayout.CommandButtonItem buttonItem = item as ContextLayout.CommandButtonItem;
            string id = null;
            if (propertyItem != null) {
                if (string.IsNullOrEmpty(caption)) {
                    caption = propertyItem.BoundProperty.DisplayName;
                }
                id = propertyItem.BoundProperty.Id;
            } else if (buttonItem != null && item.Kind == ContextLayout.LayoutItem.ItemKind.Button) {
                if (string.IsNullOrEmpty(caption)) {
                    caption = buttonItem.Command.ButtonText;
                }
                id = buttonItem.Command.Id;
            } else {
                id = item.Caption;
            }
            InputDialog dialog = new InputDialog("見出しの入力" + (id == null ? "" : " [" + id + "]"));
            dialog.InputText = caption;
            dialog.AllowEmpty = true;
            if (dialog.ShowDialog(this.mainForm) != System.Windows.Forms.DialogResult.OK) return;
            if (item.Kind == ContextLayout.LayoutItem.ItemKind.Label && string.IsNullOrEmpty(dialog.InputText)) return;
            if (propertyItem != null) {
                if (dialog.InputText == propertyItem.BoundProperty.DisplayName) {
                    item.Caption = null;
                } else {
                    item.Caption = dialog.InputText;
                }
            } else if (buttonItem != null) {
                item.Caption = dialog.InputText;
                buttonItem.Command.ButtonText = dialog.InputText;
            } else {
                item.Caption = dialog.InputText;
            }
            this.RefreshView();
        }

        /// <summary>
        /// Pictures store the chosen resource in Caption and keep the old one on cancel; buttons
        /// store it in ResourceName. The view is rebuilt either way.
        /// </summary>
        private void OnSelectImageClick(object sender, System.EventArgs e) {
            ContextLayout.LayoutItem item = this.menuTarget;
            if (item == null) return;
            if (item.Kind == ContextLayout.LayoutItem.ItemKind.Picture) {
                string resourceName = ResourceForm.SelectResource(project, item.Caption);
                if (resourceName != null) {
                    item.Caption = resourceName;
                }
            } else if (item.Kind == ContextLayout.LayoutItem.ItemKind.Button) {
                item.ResourceName = ResourceForm.SelectResource(project, item.ResourceName);
            }
            this.RefreshView();
        }

        /// <summary>
        /// Sets the hint text that empty fields show in grey; only kinds accepted by
        /// SupportsPlaceHolder are handled.
        /// </summary>
        private void OnPlaceHolderClick(object sender, System.EventArgs e) {
            ContextLayout.PropertyItem item = this.menuTarget as ContextLayout.PropertyItem;
            if (item == null) return;
            if (SupportsPlaceHolder(item.Kind)) {
                InputDialog dialog = new InputDialog("未入力時の説明の入力");
                dialog.InputText = item.HintText;
                if (dialog.ShowDialog(this.mainForm) != System.Windows.Forms.DialogResult.OK) return;
                item.HintText = dialog.InputText;
                this.RefreshView();
            }
        }

        /// <summary>
        /// Placeholder text is supported by text, multi-line text, combo and file-button items.
        /// </summary>
        private bool SupportsPlaceHolder(ContextLayout.LayoutItem.ItemKind kind) {
            switch (kind) {
                case ContextLayout.LayoutItem.ItemKind.TextBox:
                case ContextLayout.LayoutItem.ItemKind.MultilineTextBox:
                case ContextLayout.LayoutItem.ItemKind.ComboBox:
                case ContextLayout.LayoutItem.ItemKind.FileButton:
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Asks the main service to show the column view.
        /// </summary>
        private void OnDesignModeClick(object sender, System.EventArgs e) {
            mainService.ShowColumns();
        }

        /// <summary>
        /// Records an undo snapshot of the current positions before the layout arranges itself,
        /// then rebuilds the view.
        /// </summary>
        internal void ApplyAutoArrange(bool grid) {
            RecordAllPositions();
            System.Drawing.Size clientSize = canvasPanel.ClientSize;
            System.Drawing.Size canvasSize = this.GetCanvasSize();
            layout.ArrangeGrid(grid, clientSize, canvasSize);
            this.RefreshView();
        }

        /// <summary>
        /// Snapshots every item on the current tab except buttons while layout.IsDirty is set,
        /// because those buttons are not moved by hand in that state.
        /// </summary>
        private void RecordAllPositions() {
            System.Collections.Generic.List<ContextLayout.LayoutItem> items = new System.Collections.Generic.List<ContextLayout.LayoutItem>();
            foreach (ContextLayout.LayoutItem item in layout.Items) {
                if (!(layout.MatchesCurrentName(item))) continue;
                if (layout.IsDirty && item.Kind == ContextLayout.LayoutItem.ItemKind.Button) continue;
                items.Add(item);
            }
            var change = MultiPartChange.Create(context, items);
            undoService.AddAction(change);
        }

        /// <summary>
        /// Square of side 2*handleSize centred on the point, used both to draw and to hit-test line
        /// end handles.
        /// </summary>
        private System.Drawing.Rectangle HandleRect(System.Drawing.Point center) {
            return new System.Drawing.Rectangle(center.X - handleSize, center.Y - handleSize, handleSize * 2, handleSize * 2);
        }

        /// <summary>
        /// Hit test for a canvas point, searching from the end of the list so the topmost item
        /// wins. AutoScrollPosition is negative, so adding it converts layout coordinates to canvas
        /// coordinates. Lines match on an end handle or near their segment, rectangles within
        /// hitMargin outside their bounds, and all other items inside their bounds inclusively.
        /// </summary>
        private ContextLayout.LayoutItem FindItemAt(System.Drawing.Point point) {
            System.Drawing.Point scroll = this.canvasPanel.AutoScrollPosition;
            ContextLayout.LayoutItem found = null;
            var items = layout.Items;
            for (int index = items.Count - 1; index != -1; index--) {
                ContextLayout.LayoutItem item = items[index];
                if (!(layout.MatchesCurrentName(item))) continue;
                if (!item.IsActive) continue;
                var left = item.Left + scroll.X;
                var top = item.Top + scroll.Y;
                int width = item.Width;
                int height = item.Height;
                if (item.Kind == ContextLayout.LayoutItem.ItemKind.Line) {
                    System.Drawing.Point start = new System.Drawing.Point(left, top);
                    if (HandleRect(start).Contains(point)) {
                        found = item;
                        break;
                    }
                    System.Drawing.Point end = new System.Drawing.Point(left + width, top + height);
                    if (HandleRect(end).Contains(point)) {
                        found = item;
                        break;
                    }
                    if (!IsPointNearSegment(point, start, end))
                        continue;
                    found = item;
                    break;
                } else if (item.Kind == ContextLayout.LayoutItem.ItemKind.Rectangle) {
                    if (point.X < left - hitMargin || left + width + hitMargin < point.X || point.Y < top - hitMargin || top + height + hitMargin < point.Y) {
                        continue;
                    }
                    found = item;
                    break;
                } else {
                    if (left <= point.X && point.X <= left + width && top <= point.Y && point.Y <= top + height) {
                        found = item;
                        break;
                    }
                }
            }
            return found;
        }

        /// <summary>
        /// Like FindItemAt but only considers group boxes. Drag moves use it to find the group
        /// under the pointer.
        /// </summary>
        private ContextLayout.LayoutItem FindGroupAt(System.Drawing.Point point) {
            System.Drawing.Point scroll = canvasPanel.AutoScrollPosition;
            ContextLayout.LayoutItem found = null;
            System.Collections.Generic.List<ContextLayout.LayoutItem> items = layout.Items;
            for (int index = items.Count - 1; index != -1; index--) {
                ContextLayout.LayoutItem item = items[index];
                if (!(layout.MatchesCurrentName(item))) continue;
                if (!(item.IsActive)) continue;
                if (!(item.Kind == ContextLayout.LayoutItem.ItemKind.GroupBox)) continue;
                int left = item.Left + scroll.X;
                int top = item.Top + scroll.Y;
                int width = item.Width;
                int height = item.Height;
                if (left <= point.X && point.X <= left + width && top <= point.Y && point.Y <= top + height) {
                    found = item;
                    break;
                }
            }
            return found;
        }

        /// <summary>
        /// Tells which end of a line, if any, lies under the point; the start is tested first.
        /// </summary>
        private ResizeHandle FindLineHandle(ContextLayout.LayoutItem item, System.Drawing.Point point) {
            System.Drawing.Point scroll = this.canvasPanel.AutoScrollPosition;
            int left = item.Left + scroll.X;
            int top = item.Top + scroll.Y;
            int width = item.Width;
            int height = item.Height;
            System.Drawing.Point start = new System.Drawing.Point(left, top);
            if (HandleRect(start).Contains(point)) {
                return ResizeHandle.LeadingEdge;
            }
            System.Drawing.Point end = new System.Drawing.Point(left + width, top + height);
            if (HandleRect(end).Contains(point)) {
                return ResizeHandle.TrailingEdge;
            }
            return ResizeHandle.None;
        }

        private static bool IsShiftDown() {
            return (System.Windows.Forms.Control.ModifierKeys & System.Windows.Forms.Keys.Shift) == System.Windows.Forms.Keys.Shift;
        }

        private static bool IsControlDown() {
            return (System.Windows.Forms.Control.ModifierKeys & System.Windows.Forms.Keys.Control) == System.Windows.Forms.Keys.Control;
        }

        private static bool IsAltDown() {
            return (System.Windows.Forms.Control.ModifierKeys & System.Windows.Forms.Keys.Alt) == System.Windows.Forms.Keys.Alt;
        }

        /// <summary>
        /// Clears the selection on every tab, not only the current one.
        /// </summary>
        internal void ClearSelection() {
            foreach (ContextLayout.LayoutItem item in layout.Items) {
                if (item.IsSelected) {
                    item.IsSelected = false;
                }
            }
        }

        /// <summary>
        /// Straight-line distance between two points.
        /// </summary>
        private double Distance(System.Drawing.PointF from, System.Drawing.PointF to) {
            return Math.Sqrt((to.X - from.X) * (to.X - from.X) + (to.Y - from.Y) * (to.Y - from.Y));
        }

        /// <summary>
        /// Z component of the 2D cross product. Its absolute value is the area of the parallelogram
        /// spanned by the two vectors.
        /// </summary>
        private double Cross(System.Drawing.PointF first, System.Drawing.PointF second) {
            return first.X * second.Y - first.Y * second.X;
        }

        /// <summary>
        /// True when the point lies within handleSize of the segment. The cross product divided by
        /// the length gives the perpendicular distance, and the projection must fall within the
        /// segment. Segments no longer than handleSize are tested by distance to either end.
        /// Example: segment (0,0)-(10,0), handleSize 3: point (5,2) gives distance 20/10 = 2 and
        /// projection 5, so true; point (12,1) projects to 12, beyond 10, so false.
        /// </summary>
        public bool IsPointNearSegment(System.Drawing.Point point, System.Drawing.Point start, System.Drawing.Point end) {
            System.Drawing.Point segment = default(System.Drawing.Point);
            System.Drawing.Point offset = default(System.Drawing.Point);
            segment.X = end.X - start.X;
            segment.Y = end.Y - start.Y;
            offset.X = point.X - start.X;
            offset.Y = point.Y - start.Y;
            var area = Math.Abs(Cross(segment, offset));
            var length = Distance(start, end);
            if (length <= handleSize) {
                length = Distance(start, point);
                if (length <= handleSize) {
                    return true;
                }
                length = Distance(end, point);
                if (length <= handleSize) {
                    return true;
                }
                return false;
            }
            var distance = area / length;
            System.Drawing.PointF direction = default(System.Drawing.PointF);
            direction.X = (float)(segment.X / length);
            direction.Y = (float)(segment.Y / length);
            double projection = offset.X * direction.X + offset.Y * direction.Y;
            if (projection < 0 || length < projection) {
                return false;
            }
            return distance <= handleSize;
        }

        /// <summary>
        /// Finds the first selected, non-line item on the current tab whose edge is within
        /// hitMargin of the point, and reports the direction. horizontal is +1 for the right edge
        /// and -1 for the left; vertical is +1 for the bottom and -1 for the top. A corner sets
        /// both values.
        /// </summary>
        private ContextLayout.LayoutItem FindResizeItem(int x, int y, out int horizontal, out int vertical) {
            int scrollX = this.canvasPanel.HorizontalScroll.Visible ? this.canvasPanel.HorizontalScroll.Value : 0;
            int scrollY = this.canvasPanel.VerticalScroll.Visible ? this.canvasPanel.VerticalScroll.Value : 0;
            horizontal = 0;
            vertical = 0;
            foreach (ContextLayout.LayoutItem item in layout.Items) {
                if (item.Kind != ContextLayout.LayoutItem.ItemKind.Line && item.IsSelected && layout.MatchesCurrentName(item)) {
                    var left = item.Left - scrollX;
                    var top = item.Top - scrollY;
                    var width = item.Width;
                    var height = item.Height;
                    if (left + width - hitMargin <= x && x <= left + width + hitMargin && top - hitMargin <= y && y <= top + height + hitMargin) {
                        horizontal = 1;
                    } else if (left - hitMargin <= x && x <= left + hitMargin && top - hitMargin <= y && y <= top + height + hitMargin) {
                        horizontal = -1;
                    }
                    if (left - hitMargin <= x && x <= left + width + hitMargin && top + height - hitMargin <= y && y <= top + height + hitMargin) {
                        vertical = 1;
                    } else if (left - hitMargin <= x && x <= left + width + hitMargin && top - hitMargin <= y && y <= top + hitMargin) {
                        vertical = -1;
                    }
                    if (horizontal != 0 || vertical != 0) {
                        return item;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Horizontal wheel scrolls the panel sideways by one wheel delta, with tilting right
        /// moving the view right.
        /// </summary>
        protected override void OnMouseHWheel(bool right) {
            int amount;
            if (right) {
                amount = -SystemInformation.MouseWheelScrollDelta;
            } else {
                amount = SystemInformation.MouseWheelScrollDelta;
            }
            System.Drawing.Point position = this.AutoScrollPosition;
            this.AutoScrollPosition = new System.Drawing.Point(-position.X - amount, -position.Y);
        }

        /// <summary>
        /// Pans the panel by the gesture's deltas, using the same sign convention as
        /// AutoScrollPosition.
        /// </summary>
        protected override void OnGesturePan(TouchableUserControl.GesturePanEventArgs e) {
            base.OnGesturePan(e);
            System.Drawing.Point position = AutoScrollPosition;
            AutoScrollPosition = new System.Drawing.Point(-position.X - e.DeltaX, -position.Y - e.DeltaY);
        }

        protected override void OnEnter(System.EventArgs e) {
            base.OnEnter(e);
            if (view != null) view.IsActive = true;
        }

        /// <summary>
        /// At runtime, graphic items follow their anchors. Anchored on both sides they stretch to
        /// the canvas minus their padding; anchored right or bottom they keep their padding from
        /// that edge. Example: canvas width 800, right padding 20, width 100 gives Left 680.
        /// </summary>
        protected override void OnResize(System.EventArgs e) {
            base.OnResize(e);
            if (!mainService.IsBusy) {
                ContextLayout currentLayout = context.StoreState;
                var canvasSize = GetCanvasSize();
                foreach (ContextLayout.LayoutItem item in currentLayout.Items) {
                    if (item.IsGraphic) {
                        System.Drawing.Rectangle bounds = new System.Drawing.Rectangle(item.Location, item.Size);
                        AnchorStyles anchor = item.Anchor;
                        if ((anchor & (AnchorStyles.Left | AnchorStyles.Right)) == (AnchorStyles.Left | AnchorStyles.Right)) {
                            bounds.Width = canvasSize.Width - item.Padding.Horizontal;
                        }
                        if ((anchor & (AnchorStyles.Top | AnchorStyles.Bottom)) == (AnchorStyles.Top | AnchorStyles.Bottom)) {
                            bounds.Height = canvasSize.Height - item.Padding.Vertical;
                        }
                        if ((anchor & AnchorStyles.Right) == AnchorStyles.Right) {
                            item.Left = canvasSize.Width - bounds.Width - item.Padding.Right;
                        }
                        if ((anchor & AnchorStyles.Bottom) == AnchorStyles.Bottom) {
                            item.Top = canvasSize.Height - bounds.Height - item.Padding.Bottom;
                        }
                        item.Size = bounds.Size;
                    }
                }
            }
            this.canvasPanel.Invalidate();
        }

        /// <summary>
        /// Uses the layout's default size unless the scroll area is already at least that large in
        /// both dimensions. Note that the default height is taken from InnerWidth.
        /// </summary>
        private System.Drawing.Size GetCanvasSize() {
            ContextLayout currentLayout = context.StoreState;
            System.Drawing.Size defaultSize = new System.Drawing.Size(currentLayout.DefaultWidth, currentLayout.InnerWidth);
            System.Drawing.Size minimum = this.AutoScrollMinSize;
            if (minimum.Width < defaultSize.Width || minimum.Height < defaultSize.Height) {
                return defaultSize;
            }
            return minimum;
        }

        /// <summary>
        /// Always activates the view, but starts a drag only in layout editing. A press on a
        /// selected item's edge starts a resize and keeps the original rectangle for aspect-ratio
        /// resizing. A press on an item prepares a move, or a line-end drag. A press on empty space
        /// starts a rubber band and clears the selection.
        /// </summary>
        private void OnCanvasMouseDown(object sender, System.Windows.Forms.MouseEventArgs e) {
            view.ActivateView(false);
            if (!mainService.IsBusy) {
                return;
            }
            isMouseDown = true;
            dragStart = e.Location;
            dragCurrent = e.Location;
            pendingChange = null;
            this.resizeItem = this.FindResizeItem(e.X, e.Y, out resizeDirX, out resizeDirY);
            if (this.resizeItem != null) {
                resizeOrigin = new Rectangle(resizeItem.Location, resizeItem.Size);
                dragMode = DragMode.Resize;
                if (!resizeItem.IsSelected) {
                    ClearSelection();
                    resizeItem.IsSelected = true;
                }
                return;
            }
            dragItem = FindItemAt(e.Location);
            if (dragItem == null) {
                dragMode = DragMode.RubberBand;
                rubberBandStart.X = e.X;
                rubberBandStart.Y = e.Y;
                rubberBandEnd.X = -1; rubberBandEnd.Y = -1;
                this.mainService.ClearSelection();
                this.Cursor = System.Windows.Forms.Cursors.Default;
            } else if (this.dragItem.Kind == ContextLayout.LayoutItem.ItemKind.Line) {
                lineHandle = this.FindLineHandle(this.dragItem, this.dragCurrent);
            }
            if (dragItem != null && dragItem.HostControl != null) {
                FocusControl(dragItem.HostControl);
            }
            this.canvasPanel.Invalidate();
        }

        /// <summary>
        /// The mouse's extra buttons navigate the sheet history back and forward before any other
        /// handling.
        /// </summary>
        private void OnCanvasMouseUp(object sender, System.Windows.Forms.MouseEventArgs e) {
            isMouseDown = false;
            if (e.Button == MouseButtons.XButton1) {
                mainForm.GetService<SheetHistoryService>().GoBack();
                return;
            }
            if (e.Button == MouseButtons.XButton2) {
                mainForm.GetService<SheetHistoryService>().GoForward();
                return;
            }
            if (mainService.IsBusy) {
                OnDesignMouseUp(e);
            } else {
                OnRuntimeMouseUp(e);
            }
        }

        /// <summary>
        /// Finishes a design gesture. A rubber band selects the active items of the current tab
        /// that it hits and deselects all others; a click without movement uses a zero-size band. A
        /// click on an item handles numbering and selection, and any drag's undo action is
        /// registered. Afterwards the drag state is reset and a right click opens a menu.
        /// </summary>
        private void OnDesignMouseUp(System.Windows.Forms.MouseEventArgs e) {
            if (dragMode == DragMode.RubberBand) {
                if (rubberBandEnd.X == -1 || rubberBandEnd.Y == -1) rubberBandEnd = rubberBandStart;
                int left = rubberBandStart.X < rubberBandEnd.X ? rubberBandStart.X : rubberBandEnd.X;
                int top = rubberBandStart.Y < rubberBandEnd.Y ? rubberBandStart.Y : rubberBandEnd.Y;
                int right = rubberBandStart.X < rubberBandEnd.X ? rubberBandEnd.X : rubberBandStart.X;
                int bottom = rubberBandStart.Y < rubberBandEnd.Y ? rubberBandEnd.Y : rubberBandStart.Y;
                System.Drawing.Point scroll = this.canvasPanel.AutoScrollPosition;
                System.Drawing.Rectangle band = new Rectangle(left, top, right - left, bottom - top);
                foreach (ContextLayout.LayoutItem item in layout.Items) {
                    if (!(layout.MatchesCurrentName(item)) || !item.IsActive) {
                        item.IsSelected = false;
                    } else {
                        item.IsSelected = item.HitTest(band, scroll);
                    }
                }
                dragMode = DragMode.None;
            } else if (dragItem != null) {
                // In numbering mode, each checked property or button clicked receives the next
                // SortKey. Once every checked item on the tab has a number, numbering switches
                // off. Example: with 3 checked items, clicks give 0, 1 and 2; the counter reaches
                // 3 and IsSequenceNumbered is set to false.
                if (this.sequenceCounter != -1 && dragItem.IsChecked) {
                    if (dragItem is ContextLayout.PropertyItem || dragItem is ContextLayout.CommandButtonItem) {
                        dragItem.SortKey = this.sequenceCounter;
                        this.sequenceCounter += 1;
                        int count = 0;
                        foreach (ContextLayout.LayoutItem item in layout.Items) {
                            if (item.IsChecked && layout.MatchesCurrentName(item)) {
                                count += 1;
                            }
                        }
                        if (count == this.sequenceCounter) {
                            this.IsSequenceNumbered = false;
                        }
                    }
                }
                // Ctrl or Shift with the left button toggles the item. A plain click keeps an
                // existing multi-selection when the item is already selected, and otherwise
                // selects only this item.
                if (e.Button == System.Windows.Forms.MouseButtons.Left && (IsControlDown() || IsShiftDown())) {
                    dragItem.IsSelected = !dragItem.IsSelected;
                } else {
                    if (!dragItem.IsSelected) this.ClearSelection();
                    dragItem.IsSelected = true;

                    System.Drawing.Size canvasSize = this.GetCanvasSize();
                    foreach (ContextLayout.LayoutItem item in layout.Items) {
                        if (layout.MatchesCurrentName(item) && item.IsSelected) {
                            // Padding is recomputed against the canvas for the whole selection,
                            // since it may have moved.
                            item.ComputePadding(canvasSize);
                        }
                    }
                }
                if (pendingChange != null) {
                    undoService.AddAction(pendingChange);
                    pendingChange = null;
                }
                // The main service filters on the item only while it stays selected.
                if (dragItem.IsSelected) {
                    mainService.ApplyFilter(dragItem);
                } else {
                    mainService.ApplyFilter(null);
                }
            } else if (this.resizeItem != null) {
                if (pendingChange != null) {
                    undoService.AddAction(pendingChange);
                    pendingChange = null;
                }
                resizeItem.ComputePadding(this.GetCanvasSize());
            } else {
                ClearSelection();
                mainService.ApplyFilter(null);
            }
            canvasPanel.Invalidate();
            dragItem = null;
            resizeItem = null;
            dragMode = DragMode.None;
            rubberBandEnd.X = -1; rubberBandEnd.Y = -1;
            rubberBandStart.X = -1; rubberBandStart.Y = -1;

            mainForm.SetCoodination(0, 0);
            mainService.ClearSelection();
            this.Cursor = System.Windows.Forms.Cursors.Default;
            // Shift+right-click shows the main form's menu; a plain right-click shows the design
            // menu. dragCurrent is set first because the menu opening handler hit-tests it.
            if (e.Button == System.Windows.Forms.MouseButtons.Right) {
                System.Drawing.Point screenPoint = canvasPanel.PointToScreen(e.Location);
                dragCurrent = e.Location;
                if (Control.ModifierKeys == System.Windows.Forms.Keys.Shift) {
                    mainForm.ShowContextMenu(4001u, screenPoint);
                } else {
                    designMenu.Show(screenPoint);
                }
            } else if (autoArrangeMoved) {
                AskReleaseAutoArrange();
                autoArrangeMoved = false;
            }
        }

        /// <summary>
        /// Runtime clicks on painted controls. A left click on the box of an editable check box
        /// flips its boolean text, and a left click on a radio item selects it. A change marks the
        /// form as edited, repaints at once, and saves custom properties. A right click opens the
        /// runtime menu, or the view's design menu with Shift held.
        /// </summary>
        private void OnRuntimeMouseUp(System.Windows.Forms.MouseEventArgs e) {
            System.Drawing.Point scroll = this.canvasPanel.AutoScrollPosition;
            System.Drawing.Point location = e.Location;
            if (e.Button == System.Windows.Forms.MouseButtons.Left) {
                Context.Property firstEditable = null;
                foreach (ContextLayout.LayoutItem item in layout.Items) {
                    if (!layout.MatchesCurrentName(item) || !item.IsActive || context.IsNotSelected) continue;
                    ContextLayout.PropertyItem propertyItem = item as ContextLayout.PropertyItem;
                    if (propertyItem == null) continue;
                    Context.Property property = propertyItem.BoundProperty;
                    if (!property.AllowEdit) continue;
                    if (firstEditable == null)
                        firstEditable = property;
                    int left = item.Left + scroll.X;
                    int top = item.Top + scroll.Y;
                    int width = item.Width;
                    int height = item.Height;
                    bool changed = false;
                    System.Drawing.Rectangle hitArea;
                    switch (item.Kind) {
                        case ContextLayout.LayoutItem.ItemKind.CheckBox:
                            hitArea = GetCheckBoxRect(left, top, width, height);
                            if (!isBatchUpdating && hitArea.Contains(location)) {
                                bool isChecked;
                                Model.TryCastBoolean(propertyItem.EnumName, out isChecked);
                                object toggled = !isChecked;
                                propertyItem.EnumName = Model.CastString(toggled);
                                changed = true;
                            }
                            break;
                        case ContextLayout.LayoutItem.ItemKind.RadioButton:
                            hitArea = new Rectangle(left, top, width, height);
                            if (!isBatchUpdating && hitArea.Contains(location)) {
                                SelectRadio(propertyItem);
                                changed = true;
                            }
                            break;
                    }
                    if (changed) {
                        this.MarkEdited();
                        this.canvasPanel.Invalidate(true);
                        this.canvasPanel.Refresh();
                        // A custom property saves immediately after storing the active field's
                        // text, so no other pending text is lost.
                        if (property.IsCustom) {
                            CommitActiveField();
                            SaveRecord();
                        } else {
                            UpdateFocusedFont();
                        }
                    }
                }
            } else if (e.Button == System.Windows.Forms.MouseButtons.Right) {
                System.Drawing.Point screenPoint = canvasPanel.PointToScreen(location);
                dragCurrent = e.Location;
                if (Control.ModifierKeys == System.Windows.Forms.Keys.Shift) {
                    view.GetDesignMenu().Show(screenPoint);
                } else {
                    this.runtimeMenu.Show(screenPoint);
                }
            }
        }

        /// <summary>
        /// The check box square is the smaller side divided by 1.5, at least 8 scaled pixels, and
        /// centred. Example: 30x20 gives 13, offset by 8 horizontally and 3 vertically.
        /// </summary>
        private static Rectangle GetCheckBoxRect(float x, float y, float width, float height) {
            int size = (int)((width > height ? height : width) / 1.5F);
            var minimum = MainForm.ScaleValue(8);
            if (size < minimum) size = minimum;
            var offsetX = 0; var offsetY = 0;
            if ((int)width > size) offsetX += ((int)width - size) / 2;
            if ((int)height > size) offsetY += ((int)height - size) / 2;
            return new Rectangle((int)x + offsetX, (int)y + offsetY, size, size);
        }

        /// <summary>
        /// Stores the last active field's text into its item, but only while the view is active.
        /// </summary>
        internal void CommitActiveField() {
            if (!view.IsActive) return;
            if (this.lastActiveControl != null) {
                CaptureFieldText(this.lastActiveControl);
            }
        }

        /// <summary>
        /// Radio items for one property: the selected item's EnumName becomes its value text, and
        /// all other items of the same property on the current tab get null.
        /// </summary>
        private void SelectRadio(ContextLayout.PropertyItem selected) {
            Context.Property property = selected.BoundProperty;
            foreach (ContextLayout.LayoutItem item in layout.Items) {
                if (layout.MatchesCurrentName(item)) {
                    ContextLayout.EnumValueItem valueItem = item as ContextLayout.EnumValueItem;
                    if (valueItem != null && valueItem.BoundProperty == property) {
                        if (selected == item) {
                            valueItem.EnumName = Model.CastString(valueItem.Value);
                        } else {
                            valueItem.EnumName = null;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Marks as selected the radio item whose value equals the record value under the
        /// property's data type, and clears all the others.
        /// </summary>
        private void SyncRadioItems(Context.Property property, object value) {
            foreach (ContextLayout.LayoutItem item in layout.Items) {
                if (layout.MatchesCurrentName(item)) {
                    ContextLayout.EnumValueItem valueItem = item as ContextLayout.EnumValueItem;
                    if (valueItem != null && valueItem.BoundProperty == property) {
                        if (Model.EqualsValue(valueItem.Value, value, property.DataType)) {
                            valueItem.EnumName = Model.CastString(valueItem.Value);
                        } else {
                            valueItem.EnumName = null;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Mouse move during layout editing, ignored outside the canvas client area. Without a
        /// button held it only sets the cursor from the resize edge or the item under the pointer.
        /// With a button held it turns the motion into a resize of the selection, a line-end drag
        /// or a move of the selection. Each gesture records a single undo snapshot on its first
        /// step.
        /// </summary>
        private void OnCanvasMouseMove(object sender, System.Windows.Forms.MouseEventArgs e) {
            if (!mainService.IsBusy) return;
            System.Drawing.Size clientSize = canvasPanel.ClientSize;
            if (e.X < 0 || clientSize.Width <= e.X) return;
            if (e.Y < 0 || clientSize.Height <= e.Y) return;
            if (dragMode == DragMode.RubberBand) {
                rubberBandEnd = e.Location;
                canvasPanel.Invalidate(true);
                return;
            }
            int deltaX;
            int deltaY;
            if (!isMouseDown) {
                if (dragMode == DragMode.None) {
                    int horizontal;
                    int vertical;
                    FindResizeItem(e.X, e.Y, out horizontal, out vertical);
                    if (horizontal == 0 && vertical == 0) {
                        ContextLayout.LayoutItem hovered = FindItemAt(e.Location);
                        if (hovered == null) {
                            this.Cursor = System.Windows.Forms.Cursors.Default;
                        } else if (layout.IsDirty && hovered.Kind == ContextLayout.LayoutItem.ItemKind.Button) {
                            this.Cursor = System.Windows.Forms.Cursors.Default;
                        } else {
                            this.Cursor = System.Windows.Forms.Cursors.SizeAll;
                        }
                    } else if (horizontal != 0 && vertical == 0) {
                        this.Cursor = System.Windows.Forms.Cursors.SizeWE;
                    } else if (horizontal == 0 && vertical != 0) {
                        this.Cursor = System.Windows.Forms.Cursors.SizeNS;
                    } else if (horizontal == vertical) {
                        this.Cursor = System.Windows.Forms.Cursors.SizeNWSE;
                    } else {
                        this.Cursor = System.Windows.Forms.Cursors.SizeNESW;
                    }
                }
                return;
            }
            deltaX = e.X - dragCurrent.X;
            deltaY = e.Y - dragCurrent.Y;
            if (IsShiftDown()) {
                // Shift while resizing keeps the original aspect ratio around the corner opposite
                // the grabbed edge, scaling by whichever axis the pointer stretches more. Dragging
                // past that corner cancels the step. For left or top edges the deltas are negated
                // to suit the resize code below.
                if (dragMode == DragMode.Resize) {
                    float anchorX = resizeOrigin.Left;
                    if (resizeDirX == -1) {
                        anchorX += resizeOrigin.Width;
                    }
                    float anchorY = resizeOrigin.Top;
                    if (resizeDirY == -1) {
                        anchorY += resizeOrigin.Height;
                    }
                    float spanX = e.X - anchorX;
                    float spanY = e.Y - anchorY;
                    float aspect = resizeOrigin.Width / (float)resizeOrigin.Height;
                    if (Math.Abs(spanX / spanY) > aspect) {
                        float scale = Math.Abs(spanX / resizeOrigin.Width);
                        deltaX = (int)Math.Abs(spanX) - resizeItem.Width;
                        deltaY = (int)(resizeOrigin.Height * scale) - resizeItem.Height;
                    } else {
                        float scale = Math.Abs(spanY / resizeOrigin.Height);
                        deltaX = (int)(resizeOrigin.Width * scale) - resizeItem.Width;
                        deltaY = (int)Math.Abs(spanY) - resizeItem.Height;
                    }
                    if (spanX < 0f && resizeDirX == 1) {
                        deltaX = 0;
                        deltaY = 0;
                    } else if (spanX > 0f && resizeDirX == -1) {
                        deltaX = 0;
                        deltaY = 0;
                    }
                    if (spanY < 0 && resizeDirY == 1) {
                        deltaX = 0;
                        deltaY = 0;
                    } else if (spanY > 0 && resizeDirY == -1) {
                        deltaX = 0;
                        deltaY = 0;
                    }
                    if (resizeDirX == -1) {
                        deltaX = deltaX * -1;
                    }
                    if (resizeDirY == -1) {
                        deltaY = deltaY * -1;
                    }
                } else {
                    // Shift while moving constrains the motion to one axis: the smaller axis of
                    // the total displacement from the start gets a delta that undoes the motion
                    // made along it so far. Example: moved 12 right and 3 down from the start,
                    // deltaY becomes -3, bringing the item back to its start row.
                    int movedX = dragCurrent.X - dragStart.X;
                    int movedY = dragCurrent.Y - dragStart.Y;
                    if (Math.Abs(e.X - dragStart.X) <= Math.Abs(e.Y - dragStart.Y)) {
                        deltaX = -movedX;
                    } else {
                        deltaY = -movedY;
                    }
                }
            }
            // Unless Alt is held, motion snaps to a scaled step. Movement smaller than one step is
            // ignored, and larger movement is truncated to whole steps. Because dragCurrent only
            // advances by the snapped amount, the remainder carries over. Example with a step of
            // 8: 13 pixels move 8 and leave 5 pending.
            if (!IsAltDown()) {
                int step = MainForm.ScaleValue(AppConstants.MaxRetries);
                if (Math.Abs(deltaX) < step && Math.Abs(deltaY) < step) {
                    return;
                }
                deltaX = deltaX / step * step;
                deltaY = deltaY / step * step;
            }
            dragCurrent.Offset(deltaX, deltaY);
            if (dragMode == DragMode.Resize) {
                if (pendingChange == null) {
                    System.Collections.Generic.List<ContextLayout.LayoutItem> selected = layout.GetSelectedItems();
                    pendingChange = MultiPartChange.Create(context, selected);
                }
                // Resizes every selected item on the current tab, never below 20 pixels. A left or
                // top edge moves the origin so the opposite edge stays fixed. Example: Left 100
                // width 30 dragged inward by 15 would leave 15, so Left becomes 110 and width 20,
                // keeping the right edge at 130.
                foreach (ContextLayout.LayoutItem item in layout.Items) {
                    if (layout.MatchesCurrentName(item) && item.IsSelected) {
                        if (resizeDirX == 1) {
                            if (item.Width + deltaX < MinItemWidth) {
                                item.Width = MinItemWidth;
                            } else {
                                item.Width += deltaX;
                            }
                        } else if (resizeDirX == -1) {
                            if (item.Width - deltaX < MinItemWidth) {
                                item.Left -= (MinItemWidth - item.Width);
                                item.Width = MinItemWidth;
                            } else {
                                item.Width -= deltaX;
                                item.Left += deltaX;
                            }
                        }
                        if (resizeDirY == 1) {
                            if (item.Height + deltaY < MinItemHeight) {
                                item.Height = MinItemHeight;
                            } else {
                                item.Height += deltaY;
                            }
                        } else if (resizeDirY == -1) {
                            if (item.Height - deltaY < MinItemHeight) {
                                item.Top -= (MinItemHeight - item.Height);
                                item.Height = MinItemHeight;
                            } else {
                                item.Height -= deltaY;
                                item.Top += deltaY;
                            }
                        }
                    }
                }
                this.UpdateCoordinates();
            } else {
                resizeItem = null;
                if (dragItem != null) {
                    var lineEdited = false;
                    // A line dragged by a handle moves only that end; the start handle shifts the
                    // origin and shrinks the extent by the same amount.
                    if (dragItem.Kind == ContextLayout.LayoutItem.ItemKind.Line) {
                        if (lineHandle == ResizeHandle.LeadingEdge) {
                            if (pendingChange == null) {
                                pendingChange = new SinglePartChange(dragItem);
                            }
                            dragItem.Left += deltaX;
                            dragItem.Top += deltaY;
                            dragItem.Width -= deltaX;
                            dragItem.Height -= deltaY;
                            lineEdited = true;
                        } else if (lineHandle == ResizeHandle.TrailingEdge) {
                            if (pendingChange == null) {
                                pendingChange = new SinglePartChange(dragItem);
                            }
                            dragItem.Width += deltaX;
                            dragItem.Height += deltaY;
                            lineEdited = true;
                        }
                    }
                    if (!lineEdited) {
                        if (!dragItem.IsSelected) {
                            ClearSelection();
                            dragItem.IsSelected = true;
                        }
                        if (pendingChange == null) {
                            System.Collections.Generic.List<ContextLayout.LayoutItem> selected = layout.GetSelectedItems();
                            pendingChange = MultiPartChange.Create(context, selected);
                        }
                        // The group box under the pointer becomes the new parent (Depth) of moved
                        // items. A dragged group box never parents itself; instead its children,
                        // whose Depth equals its Sequence, move with it.
                        ContextLayout.LayoutItem group = FindGroupAt(e.Location);
                        if (dragItem is ContextLayout.GroupBoxItem) {
                            group = null;
                        }
                        int groupSequence = 0;
                        if (dragItem.Kind == ContextLayout.LayoutItem.ItemKind.GroupBox) {
                            groupSequence = dragItem.Sequence;
                        }
                        foreach (ContextLayout.LayoutItem item in layout.Items) {
                            if ((layout.MatchesCurrentName(item) && item.IsSelected) || (groupSequence > 0 && groupSequence == item.Depth)) {
                                // While layout.IsDirty, buttons stay in place and the attempt is
                                // remembered, so the mouse-up can offer to release auto
                                // arrangement.
                                if (layout.IsDirty && item.Kind == ContextLayout.LayoutItem.ItemKind.Button) {
                                    autoArrangeMoved = true;
                                } else {
                                    item.Left += deltaX;
                                    item.Top += deltaY;
                                    if (groupSequence == 0) {
                                        item.Depth = group != null ? group.Sequence : 0;
                                    }
                                }
                            }
                        }
                    }
                    UpdateCoordinates();
                }
            }
            canvasPanel.Invalidate();
        }

        /// <summary>
        /// Updates the scroll area and reports the resized item's size to the main form, or zero
        /// when not resizing.
        /// </summary>
        private void UpdateCoordinates() {
            this.UpdateScrollSize();
            if (resizeItem != null) {
                mainForm.SetCoodination(resizeItem.Width, resizeItem.Height);
            } else {
                mainForm.SetCoodination(0, 0);
            }
        }

        /// <summary>
        /// Draws an XOR frame in screen coordinates, shifted down by the tab strip. Lines are
        /// widened by the handle size so the frame stays visible.
        /// </summary>
        private void DrawReversibleFrame(System.Drawing.Point start, System.Drawing.Point end, ContextLayout.LayoutItem.ItemKind kind) {
            int tabHeight = tabStrip.Visible ? this.tabStrip.Height : 0;
            start.Offset(0, tabHeight);
            end.Offset(0, tabHeight);
            if (kind == ContextLayout.LayoutItem.ItemKind.Line) {
                start.Offset(0, -this.handleSize);
                end.Offset(0, this.handleSize);
            }
            start = this.PointToScreen(start);
            end = this.PointToScreen(end);
            System.Drawing.Size size = new System.Drawing.Size(end.X - start.X, end.Y - start.Y);
            ControlPaint.DrawReversibleFrame(new System.Drawing.Rectangle(start, size), System.Drawing.Color.Black, System.Windows.Forms.FrameStyle.Thick);
        }

        /// <summary>
        /// Nothing is drawn until the band has an end point, since (-1,-1) means not started. The
        /// rectangle is normalised so dragging up or left works.
        /// </summary>
        private void DrawRubberBand(System.Drawing.Graphics graphics) {
            if (rubberBandEnd.X == -1 && rubberBandEnd.Y == -1) return;
            System.Drawing.Point topLeft = default(System.Drawing.Point);
            System.Drawing.Point bottomRight = default(System.Drawing.Point);
            if (rubberBandEnd.X < rubberBandStart.X) {
                topLeft.X = rubberBandEnd.X;
                bottomRight.X = rubberBandStart.X;
            } else {
                topLeft.X = rubberBandStart.X;
                bottomRight.X = rubberBandEnd.X;
            }
            if (rubberBandEnd.Y < rubberBandStart.Y) {
                topLeft.Y = rubberBandEnd.Y;
                bottomRight.Y = rubberBandStart.Y;
            } else {
                topLeft.Y = rubberBandStart.Y;
                bottomRight.Y = rubberBandEnd.Y;
            }
            System.Drawing.Size size = new System.Drawing.Size(bottomRight.X - topLeft.X, bottomRight.Y - topLeft.Y);
            System.Drawing.Rectangle band = new System.Drawing.Rectangle(topLeft, size);
            rubberBandPen.DashStyle = System.Drawing.Drawing2D.DashStyle.Dot;
            rubberBandPen.Width = 2;
            graphics.DrawRectangle(rubberBandPen, band);
        }

        /// <summary>
        /// Outside layout editing it drops the pending edit, then resets a parameter context that
        /// allows deletion or otherwise deletes the selected record, and refreshes the views. In
        /// layout editing it aborts the current gesture, discards its undo snapshot, clears the
        /// selection and removes unused items.
        /// </summary>
        internal void CancelEdit() {
            if (!mainService.IsBusy) {
                editTicket = 0;
                UpdateFocusedFont();
                if (context.IsParameterContext && context.AllowDelete) {
                    ResetParameterRecord();
                } else {
                    context.DeleteRecord(context.SelectedRecord);
                }
                view.RefreshViews(true);
            } else {
                dragItem = null;
                resizeItem = null;
                ClearSelection();
                layout.RemoveUnusedItems();
                rubberBandEnd.X = -1; rubberBandEnd.Y = -1;
                rubberBandStart.X = -1; rubberBandStart.Y = -1;
                dragMode = DragMode.None;
                pendingChange = null;
                canvasPanel.Invalidate();
                Cursor = System.Windows.Forms.Cursors.Default;
            }
        }

        /// <summary>
        /// Sets the canvas background shown behind all items.
        /// </summary>
        internal void SetCanvasBackColor(System.Drawing.Color color) {
            this.canvasPanel.BackColor = color;
        }

        /// <summary>
        /// Resolves a resource name to a path and gets its thumbnail from the view. An empty name
        /// yields null.
        /// </summary>
        private ThumbnailEntry GetResourceImage(string resourceName) {
            if (string.IsNullOrEmpty(resourceName)) return null;
            string path = project.ResolveResourcePath(resourceName, ContextLayout.ControlKind.PictureBox);
            return this.view.GetThumbnail(path);
        }

        /// <summary>
        /// Pending text is stored before the redraw so the refresh does not discard it.
        /// </summary>
        void IRecordAffectListener.AffectRefresh(ContextData record) {
            CommitActiveField();
            ShowRecord();
        }

        /// <summary>
        /// Selecting a record other than the one being edited drops the pending edit marker before
        /// the form refreshes.
        /// </summary>
        void IRecordAffectListener.AffectSelected(ContextData record, bool selected) {
            if (view.EditingRecord != record) {
                editTicket = 0;
            }
            RefreshRecord();
        }

        void IRecordAffectListener.AffectUnselected(ContextData record) {
        }

        /// <summary>
        /// With no selection there is nothing to edit, so the marker is cleared and the buttons are
        /// re-evaluated.
        /// </summary>
        void IRecordAffectListener.AffectClearSelection() {
            ClearEditTicket();
            UpdateCommandButtons();
        }

        /// <summary>
        /// Runs the action on the UI thread. Off that thread it blocks through Invoke until the
        /// action finishes; on it the action runs directly.
        /// </summary>
        void IUiInvoker.InvokeOnUi(System.Windows.Forms.MethodInvoker action) {
            if (mainForm.InvokeRequired) {
                mainForm.Invoke(action);
            } else {
                action();
            }
        }

        /// <summary>
        /// Selects exactly the target item across all tabs and deselects everything else.
        /// </summary>
        internal void SelectOnly(ContextLayout.LayoutItem target) {
            foreach (ContextLayout.LayoutItem item in layout.Items) {
                if (target == item) {
                    item.IsSelected = true;
                } else if (item.IsSelected) {
                    item.IsSelected = false;
                }
            }
        }

        /// <summary>
        /// Nudges the selection by the given offset, skipping buttons while layout.IsDirty. The
        /// change object is created before the move and registered afterwards.
        /// </summary>
        private void MoveSelected(int deltaX, int deltaY) {
            var selected = layout.GetSelectedItems();
            PartChangeCommand change = MultiPartChange.Create(context, selected);
            foreach (ContextLayout.LayoutItem item in selected) {
                if (!layout.IsDirty || item.Kind != ContextLayout.LayoutItem.ItemKind.Button) {
                    item.Left += deltaX;
                    item.Top += deltaY;
                }
            }
            this.canvasPanel.Invalidate(true);
            this.undoService.AddAction(change);
        }

        /// <summary>
        /// Puts the selected items on the clipboard in the private format as FormClipboardData
        /// entries. Property entries carry enough of the property (id, type, entity attribute,
        /// format, editor, formula and more) to recreate it elsewhere. Every entry carries its
        /// size, location and style under numeric keys that OnPasteItemsClick reads back with the
        /// same numbers (for example 5 for fore colour and 6 for back colour). The source context's
        /// hash is stored so a paste into the same context can be offset.
        /// </summary>
        private void OnCopyItemsClick(object sender, System.EventArgs e) {
            var entries = new System.Collections.Generic.List<FormClipboardData>();
            foreach (ContextLayout.LayoutItem item in layout.GetSelectedItems()) {
                FormClipboardData entry = new FormClipboardData();
                ContextLayout.PropertyItem propertyItem = item as ContextLayout.PropertyItem;
                ContextLayout.CommandButtonItem buttonItem = item as ContextLayout.CommandButtonItem;
                ContextLayout.GraphicItem graphicItem = item as ContextLayout.GraphicItem;
                if (propertyItem != null) {
                    Context.Property property = propertyItem.BoundProperty;
                    entry.Type = "Property";
                    entry.Name = property.Id;
                    entry.DataType = property.DataType;
                    Entity.Attribute attribute = property.Attribute;
                    if (attribute != null) {
                        entry.EntityId = attribute.EntityClass.Id;
                        entry.AttributeId = attribute.Id;
                    }
                    entry.Kind = propertyItem.Kind;
                    entry.SetPropertyValue(5, ProjectSerializer.ColorToString(item.ForeColor));
                    entry.SetPropertyValue(11, property.Format);
                    entry.SetPropertyValue(12, ContextLayout.KindToName(property.CellEditor));
                    entry.SetPropertyValue(13, ContextLayout.AlignmentToName(property.CellStyle));
                    entry.SetPropertyValue(14, AggregateCalculator.AggregateToCode(property.Alignment));
                    entry.SetPropertyValue(16, property.VisibleInList);
                    entry.SetPropertyValue(17, property.FormulaText);
                    entry.SetPropertyValue(18, property.ConditionText);
                    entry.SetPropertyValue(41, property.IsCustom);
                    entry.SetPropertyValue(40, !property.OffImeMode);
                    entry.SetPropertyValue(43, property.Remark);
                    if (property.Template != null) {
                        entry.SetPropertyValue(45, property.Template);
                    }
                } else if (buttonItem != null) {
                    entry.Type = "Command";
                    entry.Name = buttonItem.Command.Id;
                } else if (graphicItem != null) {
                    entry.Type = "Shape";
                    entry.Kind = graphicItem.Kind;
                }
                entry.Size = item.Size;
                entry.Location = item.Location;
                entry.SetStyleValue(5, ProjectSerializer.ColorToString(item.ForeColor));
                entry.SetStyleValue(6, ProjectSerializer.ColorToString(item.BackColor));
                entry.SetStyleValue(27, item.ResourceName);
                entry.SetStyleValue(8, item.BorderWidth);
                entry.SetStyleValue(7, item.FontSize);
                entry.SetStyleValue(21, item.FontName);
                entry.SetStyleValue(9, item.Caption);
                entry.SourceHash = context.GetHashCode();
                entries.Add(entry);
            }
            if (entries.Count > 0) {
                System.Windows.Forms.Clipboard.SetData(ClipboardFormat, entries.ToArray());
            }
        }

        /// <summary>
        /// Recreates clipboard items in this layout and selects them. A property is resolved once
        /// per name: the existing property for the same entity attribute, a new one for that
        /// attribute, or a new one by name and type, with copied settings applied only to newly
        /// created properties. Commands are copied under a unique id and bound to this context.
        /// Shapes are recreated by kind. Every pasted item then takes the saved size, location and
        /// style.
        /// </summary>
        private void OnPasteItemsClick(object sender, System.EventArgs e) {
            FormClipboardData[] entries = System.Windows.Forms.Clipboard.GetData(ClipboardFormat) as FormClipboardData[];
            if (entries == null) return;
            // The auto-arrange question is asked unless the layout is already IsDirty and no
            // command was pasted.
            bool askRelease = !layout.IsDirty;
            int sourceHash = context.GetHashCode();
            System.Collections.Generic.Dictionary<string, Context.Property> properties = new System.Collections.Generic.Dictionary<string, Context.Property>();
            ClearSelection();
            foreach (FormClipboardData entry in entries) {
                ContextLayout.LayoutItem.ItemKind kind = entry.Kind;
                ContextLayout.LayoutItem pasted = null;
                switch (entry.Type) {
                    case "Property":
                        Context.Property property;
                        if (!properties.TryGetValue(entry.Name, out property)) {
                            Entity entity = project.GetEntity(entry.EntityId);
                            bool created = false;
                            if (entity == context.EntityClass) {
                                Entity.Attribute attribute = entity.GetAttribute(entry.AttributeId);
                                if (attribute != null) {
                                    property = context.GetProperty(attribute);
                                    if (property == null) {
                                        property = context.AddProperty(attribute);
                                        created = true;
                                    }
                                }
                            }
                            if (property == null) {
                                property = context.AddProperty(entry.Name, entry.DataType);
                                created = true;
                            }
                            properties[entry.Name] = property;
                            if (created) {
                                entry.GetPropertyString(35);
                                property.Format = entry.GetPropertyString(11);
                                property.CellEditor = ContextLayout.ParseKind(entry.GetPropertyString(12));
                                property.CellStyle = ContextLayout.ParseAlignment(entry.GetPropertyString(13));
                                property.Alignment = AggregateCalculator.ParseAggregate(entry.GetPropertyString(14));
                                property.VisibleInList = entry.GetPropertyBool(16);
                                property.FormulaText = entry.GetPropertyString(17);
                                property.ConditionText = entry.GetPropertyString(18);
                                property.IsCustom = entry.GetPropertyBool(41);
                                property.OffImeMode = !entry.GetPropertyBool(40);
                                property.Remark = entry.GetPropertyString(43);
                                property.Template = entry.GetPropertyString(45);
                            }
                        }
                        // A pasted label reuses or creates the property's hidden (label) item; any
                        // other kind reuses or creates its value item on the current tab.
                        if (kind == ContextLayout.LayoutItem.ItemKind.Label) {
                            pasted = layout.FindHiddenItem(property);
                            if (pasted == null) {
                                layout.AddProperty(property);
                                pasted = layout.FindHiddenItem(property);
                            }
                        } else {
                            pasted = layout.FindValueItemInCurrent(property);
                            if (pasted == null) {
                                layout.AddProperty(property);
                                pasted = layout.FindValueItemInCurrent(property);
                            }
                        }
                        break;
                    case "Command":
                        UserCommand source = project.FindCommand(entry.Name);
                        if (source == null) continue;
                        UserCommand copy = project.CreateUniqueCommand(source.Id);
                        copy.TargetContext = context;
                        copy.BelongsContext = context;
                        copy.CopyFrom(source);
                        pasted = layout.AddCommandButton(copy, null, true);
                        if (!askRelease) {
                            askRelease = true;
                        }
                        break;
                    case "Shape":
                        pasted = layout.AddShapeItem(kind);
                        break;
                }
                if (pasted != null) {
                    pasted.Size = entry.Size;
                    pasted.Location = entry.Location;
                    pasted.ForeColor = ProjectSerializer.ParseColor(entry.GetStyleString(5));
                    pasted.BackColor = ProjectSerializer.ParseColor(entry.GetStyleString(6));
                    pasted.ResourceName = entry.GetStyleString(27);
                    pasted.BorderWidth = entry.GetStyleInt(8);
                    pasted.FontSize = entry.GetStyleInt(7);
                    pasted.FontName = entry.GetStyleString(21);
                    pasted.Caption = entry.GetStyleString(9);
                    pasted.IsPlaced = true;
                    // Pasting into the source context shifts items 20 pixels so they do not cover
                    // the originals.
                    if (entry.SourceHash == sourceHash) {
                        this.OffsetLocation(pasted);
                    }
                    pasted.IsSelected = true;
                }
            }
            if (askRelease) {
                AskReleaseAutoArrange();
            }
            layout.SyncCommandButtons();
            BuildControls();
            project.MarkDirty();
        }

        /// <summary>
        /// Clears layout.IsDirty when the user agrees, after which buttons can be moved by hand.
        /// </summary>
        private void AskReleaseAutoArrange() {
            if (Startup.AskYesNo((LocalizedMessage)"ボタンの自動配置を解除しますか?", view.Title, "解除")) {
                layout.IsDirty = false;
            }
        }

        /// <summary>
        /// Applies the first clipboard entry's colours, icon, border width and font to every
        /// selected item. The caption is not copied.
        /// </summary>
        private void OnPasteItemStyleClick(object sender, System.EventArgs e) {
            FormClipboardData[] entries = System.Windows.Forms.Clipboard.GetData(ClipboardFormat) as FormClipboardData[];
            if (entries == null || entries.Length == 0) return;
            FormClipboardData style = entries[0];
            foreach (ContextLayout.LayoutItem item in layout.GetSelectedItems()) {
                item.ForeColor = ProjectSerializer.ParseColor(style.GetStyleString(5));
                item.BackColor = ProjectSerializer.ParseColor(style.GetStyleString(6));
                item.ResourceName = style.GetStyleString(27);
                item.BorderWidth = style.GetStyleInt(8);
                item.FontSize = style.GetStyleInt(7);
                item.FontName = style.GetStyleString(21);
            }
            BuildControls();
            project.MarkDirty();
        }

        /// <summary>
        /// Shifts an item 20 pixels right and down; used for duplicates and same-context pastes.
        /// </summary>
        private void OffsetLocation(ContextLayout.LayoutItem item) {
            item.Location = new System.Drawing.Point(item.Left + 20, item.Top + 20);
        }

        /// <summary>
        /// Shows the property or command description as an info tool tip on the item's control.
        /// </summary>
        private void OnShowGuideClick(object sender, System.EventArgs e) {
            ContextLayout.LayoutItem item = menuTarget;
            if (item == null) return;
            toolTip.Hide(this);
            if (item is ContextLayout.PropertyItem) {
                ContextLayout.PropertyItem propertyItem = item as ContextLayout.PropertyItem;
                toolTip.ToolTipIcon = System.Windows.Forms.ToolTipIcon.Info;
                toolTip.ToolTipTitle = propertyItem.BoundProperty.DisplayName;
                toolTip.Show(propertyItem.BoundProperty.Description, item.HostControl);
            } else if (item is ContextLayout.CommandButtonItem) {
                ContextLayout.CommandButtonItem buttonItem = item as ContextLayout.CommandButtonItem;
                toolTip.ToolTipIcon = System.Windows.Forms.ToolTipIcon.Info;
                toolTip.ToolTipTitle = buttonItem.Command.ButtonText;
                toolTip.Show(buttonItem.Command.Description, item.HostControl);
            }
        }

        /// <summary>
        /// Edits the description of a property or command item in a dialog titled with its id; any
        /// other kind is ignored. Empty text is accepted and stored.
        /// </summary>
        private void OnChangeDescriptionClick(object sender, System.EventArgs e) {
            ContextLayout.LayoutItem item = menuTarget;
            if (item == null) return;
            string description;
            ContextLayout.PropertyItem propertyItem = item as ContextLayout.PropertyItem;
            ContextLayout.CommandButtonItem buttonItem = item as ContextLayout.CommandButtonItem;
            string id = null;
            if (propertyItem != null) {
                description = propertyItem.BoundProperty.Description;
                id = propertyItem.BoundProperty.Id;
            } else if (buttonItem != null) {
                description = buttonItem.Command.Description;
                id = buttonItem.Command.Id;
            } else
                return;

            InputDialog dialog = new InputDialog("説明文の編集" + (id == null ? "" : " [" + id + "]"));
            dialog.InputText = description;
            dialog.AllowEmpty = true;
            if (dialog.ShowDialog(this.mainForm) != System.Windows.Forms.DialogResult.OK) return;
            if (propertyItem != null) {
                propertyItem.BoundProperty.Description = dialog.InputText;
            } else if (buttonItem != null) {
                buttonItem.Command.Description = dialog.InputText;
            }
            this.RefreshView();
        }

        private static System.Collections.Generic.Dictionary<System.Drawing.Color, System.Drawing.SolidBrush> brushCache = new System.Collections.Generic.Dictionary<System.Drawing.Color, System.Drawing.SolidBrush>();

        /// <summary>
        /// Runs from the UI queue after a successful insert: it re-enables the view and moves focus
        /// to the first field after the New button.
        /// </summary>
        private void OnRecordInserted() {
            view.SetEnabled(true);
            this.MoveFocus(newButton, false);
        }

        /// <summary>
        /// Property whose field has focus. Only it may write its text into EnumName through
        /// CaptureFieldText, and ApplyFieldColors never shows placeholder grey for it.
        /// </summary>
        private Context.Property focusedProperty;

        /// <summary>
        /// Control that DisplayFieldValue is currently writing; the change handlers ignore events
        /// from it.
        /// </summary>
        private System.Windows.Forms.Control updatingControl = null;
        private ContextLayout.LayoutItem lastFocusedItem = null;
        /// <summary>
        /// Smallest width and height a resize may leave, in pixels.
        /// </summary>
        private const int MinItemWidth = 20;
        private const int MinItemHeight = 20;
        private readonly MainForm mainForm;
        private readonly AddinView view;

        private readonly UndoService undoService;
        private readonly UserCommandService commandService;
        private readonly MainFormService mainService;
        private Font textFont;
        private Font underlineFont;
        /// <summary>
        /// Last field or button entered or left. It is used to return focus after batches, to
        /// continue Tab navigation, and to store pending text.
        /// </summary>
        private System.Windows.Forms.Control lastActiveControl = null;
        /// <summary>
        /// Undo snapshot for the current drag, created on its first move step and registered on
        /// mouse-up.
        /// </summary>
        private PartChangeCommand pendingChange;
        /// <summary>
        /// Private clipboard format name shared by copy, paste, style paste and the design menu
        /// check.
        /// </summary>
        private const string ClipboardFormat = "Contexer.FormItem"; // フォーム アイテム
        private System.Drawing.Point dragStart;
        /// <summary>
        /// Last mouse point of a drag. Right-clicks also store it, and the menu openers hit-test
        /// it.
        /// </summary>
        private System.Drawing.Point dragCurrent;
        /// <summary>
        /// Selection rectangle of the resize item at mouse-down; the base for aspect-ratio
        /// resizing.
        /// </summary>
        private System.Drawing.Rectangle resizeOrigin;
        private ContextLayout.LayoutItem dragItem;
        /// <summary>
        /// Resize edge directions from FindResizeItem: -1 for the left or top edge, 1 for the right
        /// or bottom edge, 0 for none.
        /// </summary>
        private int resizeDirY;
        private int resizeDirX;
        private ContextLayout.LayoutItem resizeItem;
        private Pen checkBorderPen;
        private Pen checkMarkPen;

        private DragMode dragMode = DragMode.None;

        private bool isMouseDown = false;
        /// <summary>
        /// Set when a move tried to drag an auto-arranged button; the next mouse-up offers release.
        /// </summary>
        private bool autoArrangeMoved = false;
        private System.Drawing.Point rubberBandStart;
        /// <summary>
        /// Rubber band end; (-1,-1) until the mouse moves after the press.
        /// </summary>
        private System.Drawing.Point rubberBandEnd;
        /// <summary>
        /// Item the last context menu opened on; every menu click handler reads it.
        /// </summary>
        private ContextLayout.LayoutItem menuTarget;
        private bool isBatchUpdating;
        /// <summary>
        /// Nesting depth of SetBatchUpdate calls; isBatchUpdating is true while it is above zero.
        /// </summary>
        private int batchDepth;
        /// <summary>
        /// Version last shown by ShowRecord, compared to skip re-showing an unchanged record.
        /// </summary>
        private uint shownVersion;
        /// <summary>
        /// Whether the real controls are visible, so that layout editing hides them only once.
        /// </summary>
        private bool controlsShown;
        /// <summary>
        /// Combo box whose list is open; FillComboBox leaves it alone until it closes.
        /// </summary>
        private System.Windows.Forms.ComboBox droppedComboBox;
        private const int HitMarginBase = 4;
        private const int HandleSizeBase = 3;
        private int hitMargin;
        private int handleSize;
        private ResizeHandle lineHandle;

        /// <summary>
        /// Carries the saved record from SaveRecord to its background propagation and to the
        /// UI-thread refresh that follows.
        /// </summary>
        private sealed class SaveRecordWorker
        {
            public FormDesignerPanel owner;
            public ContextData record;
            public SaveRecordWorker()
            {
            }

            /// <summary>
            /// Background step: propagates the saved record through the view.
            /// </summary>
            internal void SaveInBackground(object state)
            {
                this.owner.view.PropagateRecord(this.record);
            }

            /// <summary>
            /// UI-thread step: refreshes the selection, the register button font and all views.
            /// </summary>
            internal void CompleteSave()
            {
                this.owner.view.RefreshSelection();
                this.owner.UpdateFocusedFont();
                this.owner.view.RefreshViews(false);
            }
        }

        /// <summary>
        /// Value, owner and property captured for one DisplayFieldValue call, shared with the image
        /// loader.
        /// </summary>
        private sealed class FieldValueBinding
        {
            public object value;
            public FormDesignerPanel owner;
            public Context.Property property;
            public FieldValueBinding()
            {
            }
        }

        /// <summary>
        /// Loads a picture field's image off the UI thread and passes the result to ImageLoadResult
        /// for display.
        /// </summary>
        private sealed class ImageLoader
        {
            public System.Windows.Forms.PictureBox pictureBox;
            public FormDesignerPanel.FieldValueBinding binding;
            public ImageLoader()
            {
            }

            /// <summary>
            /// Byte arrays are decoded directly. Other values are resolved to a path and taken from
            /// the view's thumbnail cache; an empty cache entry is filled by downloading the path
            /// with WebClient. Any failure yields a null image, which ShowImage turns into the
            /// error image.
            /// </summary>
            internal void LoadImageInBackground(object state)
            {
                FormDesignerPanel.ImageLoadResult result = new FormDesignerPanel.ImageLoadResult();
                result.loader = this;
                if (this.binding.value is byte[])
                {
                    System.IO.MemoryStream stream = new System.IO.MemoryStream((byte[])this.binding.value);
                    try
                    {
                        result.image = System.Drawing.Image.FromStream(stream);
                    }
                    catch (System.Exception)
                    {
                        result.image = null;
                    }
                    result.imagePath = null;
                }
                else
                {
                    result.imagePath = this.binding.owner.view.ResolveFilePath(this.binding.property, this.binding.value);
                    try
                    {
                        ThumbnailEntry entry = this.binding.owner.view.GetThumbnail(result.imagePath);
                        if (entry.Thumbnail == null)
                        {
                            using (System.Net.WebClient client = new System.Net.WebClient())
                            {
                                entry.Thumbnail = System.Drawing.Image.FromStream(new System.IO.MemoryStream(client.DownloadData(result.imagePath)));
                            }
                        }
                        result.image = entry.Thumbnail;
                    }
                    catch
                    {
                        result.image = null;
                    }
                }
                this.binding.owner.mainForm.InvokeOnUi(new System.Windows.Forms.MethodInvoker(result.ApplyLoadedImage));
            }
        }

        /// <summary>
        /// Result of one image load; ApplyLoadedImage shows it on the UI thread.
        /// </summary>
        private sealed class ImageLoadResult
        {
            public string imagePath;
            public System.Drawing.Image image;
            public FormDesignerPanel.ImageLoader loader;
            public ImageLoadResult()
            {
            }

            internal void ApplyLoadedImage()
            {
                this.loader.binding.owner.ShowImage(this.loader.pictureBox, this.imagePath, this.image);
            }
        }

        /// <summary>
        /// State for one file-button display. expectedValue identifies the value it was started
        /// for; every async step checks it against item.EnumName and stops if they differ.
        /// </summary>
        private sealed class ButtonValueBinding
        {
            public ContextLayout.PropertyItem item;
            public string expectedValue;
            public System.Windows.Forms.Button button;
            public FormDesignerPanel owner;
            public Context.Property property;
            public object value;
            public ButtonValueBinding()
            {
            }

            /// <summary>
            /// Clears the icon only while the button still shows the value this binding was made
            /// for.
            /// </summary>
            internal void ClearImageIfChanged()
            {
                if (this.item.EnumName != this.expectedValue)
                {
                    return;
                }
                this.button.Image = null;
            }

            /// <summary>
            /// Background step: stops if the field changed, otherwise resolves the icon path and
            /// queues ApplyIcon on the UI thread.
            /// </summary>
            internal void LoadIconInBackground(object state)
            {
                FormDesignerPanel.IconLoadResult result = new FormDesignerPanel.IconLoadResult();
                result.binding = this;
                if (this.item.EnumName != this.expectedValue)
                {
                    return;
                }
                result.iconPath = this.owner.view.ResolveIconPath(this.property, this.value, false);
                this.owner.mainForm.InvokeOnUi(new System.Windows.Forms.MethodInvoker(result.ApplyIcon));
            }
        }

        private sealed class IconLoadResult
        {
            public string iconPath;
            public FormDesignerPanel.ButtonValueBinding binding;
            public IconLoadResult()
            {
            }

            /// <summary>
            /// Sets the associated icon of a local existing file; paths beginning with a backslash
            /// are skipped. Icons taller than the button's inner height (height minus vertical
            /// margins minus 2) are shrunk to a square of that size. Anything else clears the
            /// image.
            /// </summary>
            internal void ApplyIcon()
            {
                if (this.binding.item.EnumName != this.binding.expectedValue)
                {
                    return;
                }
                System.Drawing.Icon icon;
                if (!this.iconPath.StartsWith(@"\") && System.IO.File.Exists(this.iconPath))
                {
                    icon = System.Drawing.Icon.ExtractAssociatedIcon(this.iconPath);
                }
                else
                {
                    icon = null;
                }
                if (icon != null)
                {
                    System.Drawing.Image image = icon.ToBitmap();
                    int size = this.binding.button.Height - this.binding.button.Margin.Vertical - 2;
                    if (size < image.Height)
                    {
                        image = image.GetThumbnailImage(size, size, null, System.IntPtr.Zero);
                    }
                    this.binding.button.Image = image;
                    return;
                }
                this.binding.button.Image = null;
            }
        }

        /// <summary>
        /// State for one button command run, kept until its completion callback.
        /// </summary>
        private sealed class UserCommandRunner
        {
            public FormDesignerPanel owner;
            public UserCommand command;
            public SelectionPropagator commandExecutor;
            public System.Windows.Forms.Button button;
            public TaskWorld world;
            public UserCommandRunner()
            {
            }

            /// <summary>
            /// Function-button commands run through the main service and skip the batch and
            /// propagation steps.
            /// </summary>
            internal void RunFunctionCommand()
            {
                this.owner.mainService.ExecuteCommand(this.command);
            }

            /// <summary>
            /// Completes a command run. It propagates the command again, re-evaluates the button
            /// and closes the batch that RunCommand opened. Successful commands marked IsMarked
            /// also refresh the views.
            /// </summary>
            internal void OnCommandFinished(bool succeeded)
            {
                this.commandExecutor.PropagateCommand(this.command, true);
                this.owner.UpdateCommandButton(this.button, this.command, this.world);
                this.owner.SetBatchUpdate(false);
                if (succeeded && this.command.IsMarked)
                {
                    this.owner.view.RefreshViews(false);
                }
            }
        }

        /// <summary>
        /// Kind of mouse gesture in progress on the design canvas: none, rubber-band selection, or
        /// a resize. Moves and line drags run with None and rely on dragItem.
        /// </summary>
        private enum DragMode {
            None = 0,
            RubberBand = 1,
            Resize = 2,
        }

        /// <summary>
        /// Which end of a line a drag holds: LeadingEdge is the start point at Left/Top,
        /// TrailingEdge the end point.
        /// </summary>
        private enum ResizeHandle {
            None = 0,
            LeadingEdge = 1,
            TrailingEdge = 2,
        }
    }
}
