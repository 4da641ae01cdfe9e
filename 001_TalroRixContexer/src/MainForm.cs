/*
 * The main application window. The constructor registers a chain of services with the form as
 * their host, reads the project, and creates the log message bar. The Load handler then builds the
 * ribbon, panels and menus and restores the saved layout. It then either schedules
 * CloseCurrentSession when a session was supplied at startup, or runs the EULA check, license
 * setup and add-in start. Static license fields (currentLicense, selectedLicense, maxLicense) are
 * combined by GetEffectiveLicense, and that result drives designability, the product names and the
 * ribbon modes. UpdateRibbonState derives the enabled and checked state of the ribbon controls
 * from the selected context and its connection, and closing goes through a confirmation object
 * that can be deferred while a close is pending.
 */
using TalroRix.Contexer.Profile;
using Microsoft.Win32;
using RibbonLib;
using RibbonLib.Controls;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

namespace TalroRix.Contexer
{
    /// <summary>
    /// アプリケーションのメイン画面です。
    /// </summary>
    public partial class MainForm : Form, IServiceHost, IAddinHost, IAddinBase, ILogSink, FormBase
    {
        /// <summary>
        /// Session to open at startup. The constructor may fill it from the ProfilePath setting or
        /// from the site session's phone value. When it is non-null, OnFormLoad schedules
        /// CloseCurrentSession instead of running the EULA check, license setup and add-in start.
        /// </summary>
        internal static AppRuntime CurrentSession;

        internal static AppRuntime DefaultProfile;

        /// <summary>
        /// Built once by the static constructor from the product name and version. It is the window
        /// text until a project title is known, and the fallback title in BuildTitle.
        /// </summary>
        internal static string AppTitle;

        /// <summary>
        /// ユーザーコマンドの実行サービス。
        /// </summary>
        private UserCommandService userCommandService;

        /// <summary>データストア。</summary>
        private DataManager dataManager;

        /// <summary>プロジェクト定義。</summary>
        private Project project;

        /// <summary>
        /// Created in the constructor and also registered as a service; HandleMouseNavigation
        /// drives its back and forward moves.
        /// </summary>
        private SheetHistoryService sheetHistoryService;

        /// <summary>表示しているパネル</summary>
        private FrameEditor currentSession;

        /// <summary>
        /// Captured once, when the type is first initialised, not re-read per instance.
        /// </summary>
        internal static Screen PrimaryScreen = Screen.PrimaryScreen;

        /// <summary>
        /// Baseline DPI for ComputeScaleFactor; an AutoScaleDimensions width of 120 gives a factor
        /// of 120 / 96 = 1.25.
        /// </summary>
        const float defaultDpi = 96.0f;

        internal StartupPanel startupPanel;

        internal static Dictionary<string, string> ResourceTable;

        /// <summary>
        /// Created in OnFormLoad before CreateRibbonControls, so the ribbon controls are built with
        /// a controller already in place.
        /// </summary>
        private PanelRibbonController ribbonController;

        private const string DefaultVersionTag = "ATW-00";

        private EntityForm commandPanelController;
        private ContextForm contextEditor;
        private EnumerationDialog sheetPanelController;

        /// <summary>
        /// アドインを格納する辞書です。
        /// </summary>
        private readonly Dictionary<Type, IAddinHost> addinHostMap = new Dictionary<Type, IAddinHost>();

        /// <summary>
        /// フレームをキーに対応する画面を格納する辞書です。
        /// </summary>
        private readonly Dictionary<Frame, FrameEditor> frameSessionMap = new Dictionary<Frame, FrameEditor>();

        private readonly List<ToolStripMenuItem> menuItemList = new List<ToolStripMenuItem>();

        private TabStrip sidebarPanel;
        private NavigationBar sideInfoPanel;
        private ButtonBar logPanel;
        private LogMessageBar logbarPanel;
        private Splitter bottomSplitter;
        private LoggingService loggingService;
        internal bool isLoaded;
        private bool isClosing;
        private bool isProgressVisible;
        private bool isBusy;
        private RecentFilesMenu recentItemsMenu;
        private ContextLogicService contextLogicService;

        /// <summary>
        /// 画面で利用する共通フォントです。
        /// </summary>
        private Font projectFont;

        /// <summary>
        /// License derived from the installed edition name by InitLicense through ParseLicenseName;
        /// it stays None until InitLicense runs.
        /// </summary>
        internal static LicenseLevel currentLicense = LicenseLevel.None;

        /// <summary>
        /// License picked by name through SetLicenseFromName; None means nothing was picked, and
        /// GetEffectiveLicense then falls back to currentLicense.
        /// </summary>
        internal static LicenseLevel selectedLicense = LicenseLevel.None;

        /// <summary>
        /// アプリケーション起動時に参照するライセンス(上限)
        /// </summary>
        internal static LicenseLevel maxLicense = LicenseLevel.Developer;

        /// <summary>
        /// Static, but set by each MainForm constructor through ComputeScaleFactor; ScaleValue
        /// reads the last value set, and before any form is built it is 0, so ScaleValue returns 0.
        /// </summary>
        private static float scaleFactor;
        /// <summary>
        /// Set as soon as RunAppStartCommands begins and not cleared in the code shown here.
        /// </summary>
        private bool isCommandsStarted;
        /// <summary>
        /// Re-entry guard for RunAppEndCommands: while true, a nested call returns true at once
        /// instead of running the end commands again.
        /// </summary>
        private bool isEndingCommands;
        /// <summary>
        /// Cache of assemblies keyed by full name, filled by RegisterAssembly and read by
        /// ResolveAssembly.
        /// </summary>
        private static Dictionary<string, Assembly> loadedAssemblies = new Dictionary<string, Assembly>();
        /// <summary>
        /// Once true, OnFormClosing returns immediately and lets the close go ahead without asking
        /// again.
        /// </summary>
        private bool isCloseConfirmed;
        private FormWindowState previousWindowState;
        private Size previousSize;
        private bool isRestoring;
        private Dictionary<string, uint> sheetIndexMap = new Dictionary<string, uint>();
        private SortedList<string, Context> connectionContexts = new SortedList<string, Context>();
        private SortedList<string, Context> panelContexts = new SortedList<string, Context>();
        private Form ownerForm;
        private bool isUpdating;
        private ProgressPair currentProgress = new ProgressPair(0, 0);
        private Stack<ProgressPair> progressStack = new Stack<ProgressPair>();
        private int pendingTaskCount;
        private List<RibbonButton> commandButtonList = new List<RibbonButton>();
        private CanvasChart canvasChart;
        private Thread backgroundThread;
        private Queue<ThreadUnit> threadQueue = new Queue<ThreadUnit>();
        private Queue<MethodInvoker> uiInvokeQueue = new Queue<MethodInvoker>();
        /// <summary>
        /// When true, OnFormClosing cancels the current close and reruns the confirmation through
        /// KnockBeforeMeasureCollect.
        /// </summary>
        private bool isClosePending;
        private bool isDisposing;
        private Queue<MethodInvoker> deferredInvokeQueue = new Queue<MethodInvoker>();
        private bool isInitialized;
        private ProfileService profileService;
        internal bool isStartupComplete;

        private RibbonButton bntNewProject;
        private RibbonButton bntOpenProject;
        private RibbonButton bntSaveProject;
        private RibbonButton bntSaveProjectAs;
        private RibbonButton bntCloseProject;
        private RibbonButton bntPrint;
        private RibbonButton bntExport;
        private RibbonButton bntLineCopy;
        private RibbonButton bntLineEdit;
        private RibbonButton bntLineCut;
        private RibbonButton bntLineInsert;
        private RibbonButton bntDeleteRange;
        private RibbonButton bntOrderLine;
        internal RibbonButton bntReload;
        private RibbonToggleButton tglLogBar;
        private RibbonToggleButton tglStatusBar;
        private RibbonToggleButton sidePaneToggle;
        private RibbonToggleButton tglNavigation;
        private RibbonButton bntOpenWebSite;
        private RibbonButton bntOptions;
        private RibbonComboBox fontSizeCombo;
        private RibbonButton bntFontApply;
        private RibbonToggleButton developModeToggle;
        private RibbonButton bntNavigationFrameDll;
        private RibbonSplitButtonGallery glrFrames;
        private RibbonSplitButtonGallery glrContexts;
        private RibbonSplitButtonGallery glrSheets;
        private RibbonInRibbonGallery glrInRibbon;
        private RibbonSplitButtonGallery glrTemplates;
        private RibbonButton bntImport;
        private RibbonButton bntImportExcel;
        private RibbonButton bntExportExcel;
        private List<RibbonButton> ribbonButtonListA = new List<RibbonButton>();
        private List<RibbonButton> ribbonButtonListB = new List<RibbonButton>();
        private List<RibbonButton> ribbonButtonListC = new List<RibbonButton>();

        /// <summary>
        /// 表示機能のページを保持する要素です。
        /// </summary>
        private RibbonTab rtsDisplayFunctions;

        private RibbonSplitButtonGallery bntFieldCut;
        private RibbonButton bntSave;
        private RibbonButton bntSwitch;
        private RibbonButton bntRead;
        private RibbonButton bntExtendedSchema;
        private RibbonButton btnBntGraphicView;
        private RibbonButton bntBtnAccessorialOperationPanel;
        private RibbonButton btnBntCapture;
        private RibbonButton bntDesignBuild;
        private RibbonButton bntColumnSchema;
        private RibbonButton bntDesignEdit;
        private RibbonButton bntDisplayNavi;
        private RibbonButton bntUpdate;
        private RibbonButton bntColumnAdd;
        private RibbonButton bntColumnRemove;
        private RibbonToggleButton bntNavi;
        private RibbonButton bntFieldCopy;
        private RibbonButton bntFieldMove;
        private RibbonButton bntFieldPaste;
        private RibbonButton bntFieldOpposite;
        private RibbonButton bntFieldDelete;
        private RibbonButton chkBntCompleteLabel;
        private RibbonButton chkBntCompleteData;
        private RibbonButton chkBntCompleteBar;
        private RibbonButton bntFieldRecord;
        private RibbonButton bntViewIndex;
        private RibbonButton chkBntMessageData;
        private RibbonButton chkBntMessageBar;
        private RibbonButton bntLogView;
        private RibbonComboBox cmbBntCursol;
        private RibbonCheckBox chkBntSnapShot;
        private RibbonCheckBox chkBntStructureChange;
        private RibbonButton chkBntImportModifyEnable;
        private RibbonTabGroup tabGroupGeneral;
        private RibbonTabGroup contextTabGroup;
        private RibbonTabGroup tabGroupConnection;
        private RibbonTabGroup tabBntGraphicView;
        private RibbonTabGroup tabGroupExtension;
        private RibbonComboBox cmbPersistence;
        private RibbonButton bntConnectionNew;
        private RibbonButton bntConnectionSetting;
        private RibbonButton bntConnectionRefresh;
        private RibbonButton btnBntDropdownList;
        private RibbonCheckBox chkPermissionRead;
        private RibbonCheckBox chkPermissionWrite;
        private RibbonCheckBox chkAutoRead;
        private RibbonCheckBox chkReadRelated;
        private RibbonCheckBox chkTransfer;
        private RibbonCheckBox chkRefreshRead;
        private RibbonCheckBox chkOverWrite;
        private RibbonCheckBox chkConditionSet;
        private RibbonCheckBox chkRenumberingPrimary;
        private RibbonButton bntColorApply;
        private RibbonButton bntColorReset;
        private RibbonComboBox cmbColorScheme;
        private RibbonButton bntStyle;
        private RibbonDropDownColorPicker colorForeground;
        private RibbonDropDownColorPicker colorBackground;
        private RibbonDropDownColorPicker colorBorder;
        private RibbonSplitButtonGallery glrStyles;
        private RibbonSplitButtonGallery glrShapes;
        private RibbonSplitButtonGallery glrLines;
        private RibbonSplitButtonGallery glrArrows;
        internal RibbonInRibbonGallery glrCanvas;
        private Dictionary<string, uint> frameCategoryIds = new Dictionary<string, uint>();
        private Dictionary<string, uint> connectionCategoryIds = new Dictionary<string, uint>();
        private Dictionary<string, uint> descriptionCategoryIds = new Dictionary<string, uint>();
        private Dictionary<string, uint> placeCategoryIds = new Dictionary<string, uint>();
        private AddinView activePanel;
        /// <summary>
        /// Set in OnFormLoad when the saved SidebarVisible setting is true, together with showing
        /// the side pane.
        /// </summary>
        private bool isSidebarVisible;
        private System.ComponentModel.IContainer components;
        private StatusStrip statusStrip;
        private ToolStripStatusLabel statusMessageLabel;
        private ToolStripProgressBar progressBar;
        private ToolStripStatusLabel recordLabel;
        private ToolStripStatusLabel accountStatusLabel;
        private ToolStripStatusLabel statusClearLabel;
        private ToolStripStatusLabel dbErrorLabel;
        private Ribbon ribbon;
        private Panel mainPanel;
        private ContextMenuStrip contextMenu;
        private ToolStripMenuItem contextMenuItem;
        private System.Windows.Forms.Timer refreshTimer;
        internal ToolStripStatusLabel dataSyncLabel;
        private ToolStripStatusLabel clockLabel;
        private Panel headerPanel;
        private ToolStripMenuItem dockToggleMenuItem;
        private ToolTip toolTip;
        private ToolStripMenuItem fileMenuItem;
        private ToolStripStatusLabel commandStopLabel;
        private ToolStripSeparator firstSeparator;
        private ToolStripMenuItem editMenuItem;
        private ToolStripStatusLabel errorStatusLabel;
        private Panel sideBarPanel;
        private ToolStripSeparator menuSeparatorB;
        private ToolStripMenuItem dockPositionMenuItem;
        private Splitter leftSplitter;
        private ToolStripMenuItem helpMenuItem;
        private ToolStripMenuItem exitMenuItem;

        /// <summary>
        /// Runs once before the first use of MainForm. It composes AppTitle and caches the embedded
        /// interop assembly, so the resolver can answer requests for it before any form instance
        /// exists.
        /// </summary>
        static MainForm()
        {
            AppTitle = "TalroRix " + Startup.ProductName + " Ver." + Startup.ProductVersion;
            RegisterEmbeddedAssemblies();
        }

        /// <summary>データストア。</summary>
        internal DataManager DataManager
        {
            get
            {
                return this.dataManager;
            }
        }

        /// <summary>プロジェクト定義。</summary>
        internal Project Project
        {
            get
            {
                return this.project;
            }
        }

        /// <summary>表示しているパネル</summary>
        internal FrameEditor CurrentSession2
        {
            get
            {
                return this.currentSession;
            }
        }

        /// <summary>
        /// 画面で利用する共通フォントです。
        /// </summary>
        public Font ProjectFont
        {
            get
            {
                return this.projectFont;
            }
        }

        /// <summary>
        /// Maps the four edition names Runtime, Standard, Professional and Developer directly. Any
        /// other name goes through ParseLicenseName, so "Modeler" gives Modeler and anything else,
        /// including null (which a string switch sends to default), gives Unknown. The result only
        /// replaces selectedLicense; currentLicense is untouched.
        /// </summary>
        internal static void SetLicenseFromName(string smc)
        {
            LicenseLevel type;
            switch (smc)
            {
                case "Runtime":
                    type = LicenseLevel.Runtime;
                    break;
                case "Standard":
                    type = LicenseLevel.Standard;
                    break;
                case "Professional":
                    type = LicenseLevel.Professional;
                    break;
                case "Developer":
                    type = LicenseLevel.Developer;
                    break;
                default:
                    type = ParseLicenseName(smc);
                    break;
            }
            selectedLicense = type;
        }

        /// <summary>
        /// Recognises only "Modeler"; every other value, null included, maps to Unknown.
        /// </summary>
        internal static LicenseLevel ParseLicenseName(string smc)
        {
            LicenseLevel type;
            switch (smc)
            {
                case "Modeler":
                    type = LicenseLevel.Modeler;
                    break;
                default:
                    type = LicenseLevel.Unknown;
                    break;
            }
            return type;
        }

        /// <summary>
        /// Compares numeric enum values, so a level counts as "at least" another when its
        /// underlying number is greater or equal.
        /// </summary>
        internal static bool HasLicenseAtLeast(LicenseLevel type)
        {
            return (int)GetEffectiveLicense() >= (int)type;
        }

        /// <summary>
        /// Combines the installed and selected licenses. Personal editions and the no-selection
        /// case return currentLicense unchanged. A Modeler installation returns the selection as
        /// is, with no ceiling. Otherwise the lower of the two is taken and then capped at
        /// maxLicense. Example: current Professional, selected Developer, max Developer gives
        /// min(Professional, Developer) = Professional, then min(Professional, Developer) =
        /// Professional.
        /// </summary>
        internal static LicenseLevel GetEffectiveLicense()
        {
            if (Startup.LicenseService.IsPersonalEdition) { return currentLicense; }
            if (selectedLicense == LicenseLevel.None) { return currentLicense; }
            if (currentLicense == LicenseLevel.Modeler) { return selectedLicense; }
            // Lower numeric value wins, so a selection can narrow the installed license but never
            // raise it.
            LicenseLevel type = (int)currentLicense < (int)selectedLicense ? currentLicense : selectedLicense;
            // Cap at the startup ceiling.
            type = (int)type < (int)maxLicense ? type : maxLicense;
            return type;
        }

        /// <summary>
        /// RDB connections require the base feature and Awkvs connections require the extended
        /// feature; every other input type is allowed.
        /// </summary>
        internal static bool SupportsInputType(Context.ConnectionClass.InputType ioType)
        {
            switch (ioType)
            {
                case Context.ConnectionClass.InputType.RDB:
                    return Startup.HasBaseFeature;
                case Context.ConnectionClass.InputType.Awkvs:
                    return Startup.HasExtendedFeature;
                default:
                    return true;
            }
        }

        /// <summary>
        /// アプリのインストールされている製品名称
        /// </summary>
        internal static string ProductCodeName
        {
            get
            {
                // Returns null for any effective level outside the four named editions, for
                // example None, Modeler or Unknown.
                switch (GetEffectiveLicense())
                {
                    case LicenseLevel.Runtime:
                        return "ContexerRuntime";
                    case LicenseLevel.Standard:
                        return "ContexerStandard";
                    case LicenseLevel.Professional:
                        return "ContexerProfessional";
                    case LicenseLevel.Developer:
                        return "ContexerDeveloper";
                    default:
                        return null;
                }
            }
        }

        /// <summary>
        /// アプリのインストールされている製品名称
        /// </summary>
        internal static string ProductDisplayName
        {
            get
            {
                // Same mapping as ProductCodeName but with display names; it is null for the same
                // levels.
                switch (GetEffectiveLicense())
                {
                    case LicenseLevel.Runtime:
                        return "ランタイム版";
                    case LicenseLevel.Standard:
                        return "スタンダード版";
                    case LicenseLevel.Professional:
                        return "プロフェッショナル版";
                    case LicenseLevel.Developer:
                        return "デベロッパー版";
                    default:
                        return null;
                }
            }
        }

        private string RegionName
        {
            get
            {
                return Startup.LicenseService.SiteName;
            }
        }

        /// <summary>
        /// Called from OnFormLoad after CheckEula when no startup session exists; ApplyRibbonModes
        /// and UpdateRibbonState are rerun afterwards because the effective license may have
        /// changed.
        /// </summary>
        internal static void InitLicense()
        {
            currentLicense = ParseLicenseName(Startup.LicenseService.EditionName);
        }

        private void CheckEula()
        {
            // Key is "AgreeEula." followed by the site id; a missing setting reads as 0, and any
            // positive stored value counts as already agreed, so the dialog is skipped.
            int status = SettingManager.GetValue(string.Concat(new object[] { "AgreeEula", ".", Startup.LicenseService.SiteId }), 0);
            if (0 < status) { return; }

            using (EulaAgreeForm form = new EulaAgreeForm())
            {
                // OK from the agreement dialog returns and lets startup continue; any other result
                // falls through to the warning and the close.
                if (form.ShowDialog(this) == DialogResult.OK) { return; }
            }

            Startup.ShowWarning(LocalizedMessage.CreateMessage(1122, "{0}を終了します。", Startup.ProductName));
            this.Close();
            return;
        }

        /// <summary>
        /// マウスの戻る・進むボタンによるシート履歴の移動
        /// </summary>
        /// <param name="eventArgs"></param>
        internal void HandleMouseNavigation(MouseEventArgs eventArgs)
        {
            // XButton1 (the mouse back button) moves back in the sheet history and XButton2 moves
            // forward; every other button is ignored.
            if (eventArgs.Button == MouseButtons.XButton1)
            {
                this.sheetHistoryService.GoBack();
            }
            else if (eventArgs.Button == MouseButtons.XButton2)
            {
                this.sheetHistoryService.GoForward();
            }
        }

        public MainForm()
        {
            // Designer setup must come first: ComputeScaleFactor reads AutoScaleDimensions and
            // ConfigureStatusStrip touches the strip and context menu that InitializeComponent
            // creates.
            InitializeComponent();
            ComputeScaleFactor();
            ConfigureStatusStrip();

            // Only when validation is skipped and no session is set yet, the last profile path
            // from settings is reused; an empty stored path leaves CurrentSession null.
            if (AppConstants.SkipValidation && CurrentSession == null)
            {
                string profileText = SettingManager.GetValue("ProfilePath", "");
                if (!string.IsNullOrEmpty(profileText))
                {
                    CurrentSession = AppRuntime.FromPath(profileText);
                }
            }

            // A non-empty site session phone value overrides any session chosen above with a
            // "site:"-prefixed path.
            if (!string.IsNullOrEmpty(SiteContext.session.phone))
            {
                CurrentSession = AppRuntime.FromPath("site:" + SiteContext.session.phone);
            }

            this.Text = AppTitle;

            // The logging service is created first because NotificationService below takes it, and
            // the form itself is added as a log sink.
            loggingService = new LoggingService(this);
            RegisterService<LoggingService>(loggingService);
            loggingService.AddSink(this);

            RegisterService<IProgressNotifier>(new NotificationService(this, loggingService));
            RegisterService<ProjectService>(new ProjectService(this));
            RegisterService<UIInvokeService>(new UIInvokeService(this));
            RegisterService<TaskService>(new TaskService(this));
            RegisterService<MainFormService>(new MainFormService(this));
            RegisterService<UndoService>(new UndoService(this));
            RegisterService<ProjectImporter>(new ProjectImporter(this));
            RegisterService<DialogService>(new DialogService(this));

            this.RegisterService<AddinManagerSerivce>(new AddinManagerSerivce(this));
            this.RegisterService<AddinHostService>(new AddinHostService(this));
            RegisterService<IconService>(new IconService(this));
            sheetHistoryService = new SheetHistoryService(this);
            this.RegisterService<SheetHistoryService>(sheetHistoryService);
            // Held in a field and exposed through the DataManager property, not registered as a
            // service here.
            dataManager = new DataManager(this);

            profileService = new ProfileService(this);
            this.RegisterService<ProfileService>(profileService);

            // The project is read only after the services up to ProfileService are registered.
            // InitProjectFont dereferences project, so it must follow this line.
            project = ReadProject();
            InitProjectFont();

            contextLogicService = new ContextLogicService(this);
            this.RegisterService<ContextLogicService>(contextLogicService);

            userCommandService = new UserCommandService(this);
            RegisterService<UserCommandService>(userCommandService);
            RegisterService<PanelFormService>(new PanelFormService(this));
            RegisterService<PanelContextService>(new PanelContextService(this));

            // Built in the constructor rather than in Load so it can be added as a log sink. Its
            // height is scaled with the factor computed above: 100 at a factor of 1.25 becomes
            // 125.
            logbarPanel = new LogMessageBar(this);
            logbarPanel.Dock = DockStyle.Bottom;
            // When the log bar's visibility changes, SetSidePanelOpen is called.
            logbarPanel.VisibilityChanged += new LogMessageBar.VisibilityHandler(SetSidePanelOpen);
            logbarPanel.Height = ScaleValue(logbarPanel.Height);
            loggingService.AddSink(logbarPanel);

            // Double buffering with user painting reduces flicker when the form repaints.
            SetStyle(ControlStyles.DoubleBuffer, true);
            SetStyle(ControlStyles.UserPaint, true);
            SetStyle(ControlStyles.AllPaintingInWmPaint, true);
        }

        private void InitProjectFont()
        {
            // Size is fixed at 9 points; only the face name comes from the project.
            projectFont = new Font(project.TextFontName, 9);
        }

        private void ConfigureStatusStrip()
        {
            contextMenu.ImageScalingSize = new Size(16, 16);
            // Layout is suspended while each item's height is changed, so the strip lays out once
            // on ResumeLayout.
            statusStrip.SuspendLayout();
            statusStrip.ImageScalingSize = new Size(16, 16);
            foreach (var it in statusStrip.Items)
            {
                ((ToolStripItem)it).Height = 24;
            }
            statusStrip.Height = 32;
            statusStrip.ResumeLayout(true);
        }

        private void ComputeScaleFactor()
        {
            scaleFactor = this.AutoScaleDimensions.Width / defaultDpi;
        }

        internal static int ScaleValue(int metrics)
        {
            // Truncates toward zero: at a factor of 1.25, ScaleValue(6) gives 7.5, which becomes
            // 7.
            return (int)(scaleFactor * metrics);
        }

        private void OnFormLoad(object sender, EventArgs e)
        {
            // Add-ins are initialised before any ribbon or panel is built; they are started later,
            // only on the path without a startup session.
            AddinManagerSerivce addinManager = GetService<AddinManagerSerivce>();
            addinManager.InitializeAddins();

            ribbon.Minimized = true;

            // Creates the default user groups on the project, then calls EnsureDefaultUserGroup.
            project.CreateDefaultUserGroups();
            project.EnsureDefaultUserGroup();
            // A default size that the restored "MainForm.Region" setting may overwrite further
            // down when AllowRetry is set.
            Size = new Size(1000, 800);
            if (Startup.AppIcon != null)
            {
                this.Icon = Startup.AppIcon;
            }

            // The controller must exist before the controls are created and events bound, and the
            // modes are applied once here, before the license is initialised.
            ribbonController = new PanelRibbonController(this, ribbon);
            CreateRibbonControls();
            BindRibbonEvents();
            ApplyRibbonModes();

            bottomSplitter = new Splitter();
            bottomSplitter.Dock = DockStyle.Bottom;
            bottomSplitter.MinSize = 30;
            InitializeSidebar();
            sideInfoPanel = new NavigationBar(this);
            logPanel = new ButtonBar(this);
            InitializePanels();
            InitializeMenus();

            mainPanel.SuspendLayout();
            // The order of this array sets the controls' z-order inside mainPanel, which decides
            // which docked control claims an edge first; reordering it changes the layout.
            AddControls(mainPanel.Controls, new Control[] {
                leftSplitter,
                sideBarPanel,
                headerPanel,
                sidebarPanel,
                statusStrip,
                logPanel,
                sideInfoPanel,
                bottomSplitter,
                logbarPanel });
            mainPanel.ResumeLayout();

            // The side pane, log bar and their splitters start hidden and are shown again only
            // through the saved settings below.
            leftSplitter.Visible = false;
            sideBarPanel.Visible = false;
            leftSplitter.Width = ScaleValue(6);

            bottomSplitter.Visible = false;
            logbarPanel.Visible = false;

            var gallery = new RibbonRecentItems(ribbon, 1008u);
            recentItemsMenu = new RecentFilesMenu(gallery);
            // Two handlers on the same event run in subscription order: the status notification
            // first, then opening the selected item.
            recentItemsMenu.RecentSelected
                += new EventHandler<RecentFilesMenu.ValueEventArgs<string>>(OnStatusNotified);
            recentItemsMenu.RecentSelected
                += new EventHandler<RecentFilesMenu.ValueEventArgs<string>>(OnRecentSelected);
            recentItemsMenu.LoadRecents();

            // With AllowRetry, the saved window region, sidebar width and visibility, and log bar
            // height and visibility are restored. The stored widths are in unscaled units, so a
            // saved 100 becomes 125 at a factor of 1.25. Without it, the window is simply
            // maximised.
            if (AppConstants.AllowRetry)
            {
                SettingManager.RestoreObject<Form>("MainForm.Region", this);

                int navigatorWidthPixcel = ScaleValue(SettingManager.GetValue<int>("SidebarWidth", 100));
                sideBarPanel.Width = navigatorWidthPixcel;

                bool naviVisible = SettingManager.GetValue<bool>("SidebarVisible", false);
                if (naviVisible)
                {
                    isSidebarVisible = true;
                    SetSidePaneVisible(true);
                }

                int logHeightPixcel = ScaleValue(SettingManager.GetValue<int>("LogbarHeight", 100));
                logbarPanel.Height = logHeightPixcel;

                bool logVisible = SettingManager.GetValue<bool>("LogbarVisible", false);
                if (logVisible)
                {
                    // A saved visible log bar only sets sidePanelOpen here; the log bar itself was
                    // hidden above.
                    sidePanelOpen = true;
                }
            }
            else
            {
                this.WindowState = FormWindowState.Maximized;
            }
            // The ribbon state is restored whether or not AllowRetry is set, and UpdateRibbonState
            // then syncs the controls with the project.
            SettingManager.RestoreObject<Ribbon>("MainForm.Ribbon", ribbon);
            UpdateRibbonState();

            // Subscribes, then calls the handler once directly, so the current profile is applied
            // now and not only on the next change.
            profileService.ProfileChanged += new EventHandler(ProfilePath_Changed);
            ProfilePath_Changed(profileService, EventArgs.Empty);
            // The waiting state is paired with the finally block, so it is cleared,
            // ProductionCompleted runs and the startup window closes even if a step in between
            // throws.
            SetWating(true);
            try
            {
                // A startup session schedules CloseCurrentSession; the EULA, license and add-in
                // start sequence runs only when there is none.
                if (CurrentSession != null)
                {
                    KnockBeforeMeasureCollect(new MethodInvoker(CloseCurrentSession));
                }
                else
                {
                    CheckEula();
                    InitLicense();
                    ApplyRibbonModes();
                    UpdateRibbonState();
                    addinManager.StartAddins();
                }

                // Personal editions show "AW-ID" in AW-ID account mode and otherwise hide the
                // label; other editions show display name, user name and site id as
                // "name(user)@site".
                if (Startup.LicenseService.IsPersonalEdition)
                {
                    if (Startup.LicenseMode == AccountMode.AwId)
                    {
                        this.accountStatusLabel.Text = "AW-ID";
                    }
                    else
                    {
                        this.accountStatusLabel.Visible = false;
                    }
                }
                else
                {
                    this.accountStatusLabel.Text = SiteContext.session.displayName + "("
                        + SiteContext.session.userName + ")@" + SiteContext.SiteId;
                }
            }
            finally
            {
                SetWating(false);
                ProductionCompleted();

                if (Startup.StartupWindow != null)
                {
                    Startup.StartupWindow.Close();
                    Startup.StartupWindow = null;
                }
            }

            // Date-only subtraction gives whole days left. The warning appears for 0 to 4 days:
            // expiry today gives 0 and warns, expiry in five days gives 5 and does not, and expiry
            // yesterday gives -1 and does not.
            if (Startup.LicenseService.isTrial)
            {
                TimeSpan lack = Startup.LicenseService.ExpiryDate.Date - DateTime.Today;
                if (-1 < lack.Days && lack.Days < 5)
                {
                    loggingService.Warn("CTU-03W", string.Concat(new object[]
                    {
                            "ご利用中の", Startup.ProductName,
                            "ライセンスは、残り", lack.Days, "日で失効します。"
                    }));
                }
            }

            // System notifications are hooked last, after startup finished, and both handlers do
            // nothing while no session is shown.
            NetworkChange.NetworkAvailabilityChanged += new NetworkAvailabilityChangedEventHandler(OnNetworkAvailabilityChanged);
            SystemEvents.PowerModeChanged += new PowerModeChangedEventHandler(OnPowerModeChanged);
        }

        /// <summary>
        /// インターネット回線の有効化
        /// </summary>
        private void OnNetworkAvailabilityChanged(object sender, NetworkAvailabilityEventArgs e)
        {
            // Acts only when a session is shown and the network has just become available.
            if (this.currentSession == null) { return; }

            if (!e.IsAvailable) { return; }

            // Network notifications do not arrive on the UI thread, so the reload is posted
            // through BeginInvokeOnUi instead of run directly.
            BeginInvokeOnUi(new MethodInvoker(ReloadCurrentSheet));
        }

        /// <summary>
        /// 休止状態からの復帰
        /// </summary>
        private void OnPowerModeChanged(object sender, PowerModeChangedEventArgs e)
        {
            if (this.currentSession == null) { return; }

            // Only a resume from suspend triggers the reload; other power mode changes are
            // ignored.
            if (e.Mode != PowerModes.Resume) { return; }

            BeginInvokeOnUi(new MethodInvoker(ReloadSheetData));
        }

        internal void RefreshAll()
        {
            // Guard for calls arriving after the form was disposed. The steps are bracketed by the
            // waiting state, and the progress bar is hidden and progress cleared at the end.
            if (this.IsDisposed) { return; }
            SetWating(true);
            RefreshTitle();
            SetHelpNodes();
            sidebarPanel.RelayoutTabs();
            RefreshSpecEntities();
            progressBar.Visible = false;
            ProgressClear();
            SetWating(false);
        }

        /// <summary>
        /// フレームセットを切り替える
        /// </summary>
        private void RefreshFrame()
        {
            // With no selected frame, form navigation is disabled and no frame is refreshed.
            Frame frame = project.SelectedFrame;
            if (frame == null)
            {
                EnabledFormNavigate(false);
                return;
            }
            RefreshFrame(frame);
        }

        internal void ReopenProject()
        {
            // RefreshAll2 is run through KnockBeforeMeasureCollect instead of being called
            // directly.
            KnockBeforeMeasureCollect(new MethodInvoker(RefreshAll2));
        }

        public bool Designable
        {
            get
            {
                // A Runtime ceiling disables design regardless of the effective license or the
                // project.
                if (maxLicense == LicenseLevel.Runtime)
                {
                    return false;
                }
                return IsDesignable;
            }
        }

        internal bool IsDesignable
        {
            get
            {
                // Design needs an effective Developer license, and a loaded project can veto it;
                // with no project only the license counts.
                bool allowed = HasLicenseAtLeast(LicenseLevel.Developer);
                if (project != null && !project.Designable)
                {
                    allowed = false;
                }
                return allowed;
            }
        }

        private void ApplyRibbonModes()
        {
            // Mode bytes sent to the ribbon: 0 is always present; when designable, 1 is added, 2
            // for non-personal editions and 3 with edition access; when not designable only 5 is
            // added. Example: designable, personal edition with edition access gives {0, 1, 3}.
            var enabled = Designable;
            var bntOperations = new List<byte>();
            bntOperations.Add(0);
            if (enabled)
            {
                bntOperations.Add(1);
                if (!Startup.LicenseService.IsPersonalEdition)
                {
                    bntOperations.Add(2);
                }

                if (Startup.HasEditionAccess)
                {
                    bntOperations.Add(3);
                }
            }
            else
            {
                bntOperations.Add(5);
            }

            ribbon.SetModes(bntOperations.ToArray());

            // These eight design buttons follow the designable state. bntUpdate is then forced off
            // for personal editions even when designable.
            bntSwitch.Enabled = enabled;
            bntSave.Enabled = enabled;
            bntRead.Enabled = enabled;
            bntUpdate.Enabled = enabled;
            bntColumnSchema.Enabled = enabled;
            bntExtendedSchema.Enabled = enabled;
            bntDesignBuild.Enabled = enabled;
            bntDesignEdit.Enabled = enabled;
            if (Startup.LicenseService.IsPersonalEdition)
            {
                bntUpdate.Enabled = false;
            }
        }

        private void UpdateRibbonState()
        {
            // UI の状態を切り替える
            bool enabled = Designable;

            Context context = project.SelectedContext;
            bool contextAvail = context != null;
            // A frame counts as present only when a context is selected and it has a StoreState;
            // several buttons depend on this rather than on the context alone.
            bool hasFrame = contextAvail && context.StoreState != null;

            bntOpenWebSite.Enabled = hasFrame;
            bntNavi.Enabled = enabled & hasFrame;
            bntDisplayNavi.Enabled = hasFrame;
            // Without a frame, the frame information is reset.
            if (!(hasFrame))
            {
                ResetFrameInformation();
            }

            bntNewProject.Enabled = enabled && Startup.HasEditionAccess;

            // Copy and cut also need a selected record; edit, insert and range delete need only
            // the context and its permission flags.
            bool hasRecord = contextAvail && context.SelectedRecord != null;
            bntLineEdit.Enabled = contextAvail && context.AllowUpdate;
            bntLineCopy.Enabled = hasRecord && context.AllowUpdate;
            bntLineCut.Enabled = hasRecord && context.AllowDelete;
            bntLineInsert.Enabled = contextAvail && context.AllowInsert;
            bntDeleteRange.Enabled = contextAvail && context.AllowDelete;
            bntOrderLine.Enabled = contextAvail;

            bntFieldCut.Enabled = enabled;
            bntFieldCopy.Enabled = enabled & contextAvail;
            bntFieldMove.Enabled = enabled & contextAvail;
            bntFieldPaste.Enabled = enabled & contextAvail;
            bntFieldOpposite.Enabled = enabled & contextAvail;
            bntFieldDelete.Enabled = enabled & contextAvail;

            bntFieldRecord.Enabled = contextAvail;
            bntViewIndex.Enabled = contextAvail;
            cmbBntCursol.Enabled = contextAvail;
            if (contextAvail)
            {
                // Combo index 1 for first record, 2 for last, 0 otherwise; first is checked before
                // last, so a context reporting both shows 1.
                if (context.IsSelectFirstRecord)
                {
                    cmbBntCursol.SelectedItem = 1;
                }
                else if (context.IsSelectLastRecord)
                {
                    cmbBntCursol.SelectedItem = 2;
                }
                else
                {
                    cmbBntCursol.SelectedItem = 0;
                }
            }

            chkBntSnapShot.Enabled = contextAvail;
            chkBntStructureChange.Enabled = contextAvail;
            chkBntSnapShot.BooleanValue = contextAvail && context.IsSortable;
            chkBntStructureChange.BooleanValue = contextAvail && context.IsUserStructureEdit;
            chkBntImportModifyEnable.Enabled = contextAvail;
            chkBntCompleteLabel.Enabled = contextAvail;
            chkBntCompleteData.Enabled = contextAvail;
            chkBntCompleteBar.Enabled = contextAvail;
            chkBntMessageData.Enabled = contextAvail;
            chkBntMessageBar.Enabled = contextAvail;
            bntLogView.Enabled = hasFrame;
            btnBntGraphicView.Enabled = contextAvail;

            bntBtnAccessorialOperationPanel.Enabled = contextAvail;
            btnBntCapture.Enabled = contextAvail;

            // Connection fields are synced only for Connect contexts. In every other case only the
            // settings button is disabled, and the checkboxes keep whatever values they last had.
            if (contextAvail && context.ContextType == Context.UseType.Connect)
            {
                Context.ConnectionClass connection = context.Connection;
                if (connection.Persistence != null)
                {
                    cmbPersistence.SelectByText(connection.Persistence.DisplayName);
                }
                chkPermissionRead.BooleanValue = connection.IsPermissionRead;
                chkPermissionWrite.BooleanValue = connection.IsPermissionWrite;
                // The auto-read checkbox is the inverse of the connection's ManualRead flag.
                chkAutoRead.BooleanValue = !connection.ManualRead;
                chkOverWrite.BooleanValue = connection.OverWrite;
                chkTransfer.BooleanValue = connection.IsTransfer;
                chkRefreshRead.BooleanValue = connection.RefreshRead;
                chkReadRelated.BooleanValue = connection.IsReadRelated;
                chkConditionSet.BooleanValue = connection.ConditionSet;
                chkRenumberingPrimary.BooleanValue = connection.RenumberingPrimary;
                bntConnectionSetting.Enabled = true;
            }
            else
            {
                bntConnectionSetting.Enabled = false;
            }

            bntConnectionRefresh.Enabled = contextAvail;
            btnBntDropdownList.Enabled = contextAvail && Startup.HasExtendedFeature;

            // グラフ系の初期化処理
            if (hasFrame && context.StoreState.ViewMode == ContextLayout.ViewMode2.Diagram)
            {
                CanvasChart chart = InitializeActiveChartSheet();
                if (chart != null)
                {
                    ActionCanvasChart(chart);
                    chart.RefreshView();
                }
                tabBntGraphicView.ContextAvailable = RibbonLib.Interop.ContextAvailability.Available;
            }
            else
            {
                tabBntGraphicView.ContextAvailable = RibbonLib.Interop.ContextAvailability.NotAvailable;
            }

            // プロジェクトファイル編集ボタンの切り替え
            developModeToggle.Enabled = IsDesignable && this.project.AllowDevelop;
            // Checked only when the toggle is enabled and the startup ceiling is above Runtime.
            developModeToggle.BooleanValue = developModeToggle.Enabled &&
                        ((int)maxLicense > (int)LicenseLevel.Runtime);

            DockStyle bindSide;
            // ExtraSetting is parsed as a DockStyle name (Enum.TryParse also accepts numeric
            // text). A null or unparsable value falls back to Bottom.
            if (Enum.TryParse(project.ExtraSetting, out bindSide))
            {
                SetSidebarDock(bindSide);
            }
            else
            {
                SetSidebarDock(DockStyle.Bottom);
            }
            bntNavigationFrameDll.Enabled = !Startup.LicenseService.IsPersonalEdition;
        }

        /// <summary>
        /// The menu item text always offers the opposite position from the one applied. Docking at
        /// the bottom also moves the bar's top to the header height.
        /// </summary>
        private void SetSidebarDock(DockStyle bindSide)
        {
            sidebarPanel.Dock = bindSide;

            if (bindSide == DockStyle.Bottom)
            {
                dockPositionMenuItem.Text = "バーを左側へ配置する";
                sidebarPanel.Top = headerPanel.Height;
            }
            else
            {
                dockPositionMenuItem.Text = "バーを下側へ配置する";
            }
        }

        /// <summary>
        /// 起動時に設定されているユーザーコマンドを実行します。
        /// </summary>
        private void RunAppStartCommands()
        {
            isCommandsStarted = true;
            List<UserCommand> AppCommands = project.userCommands;
            // Runs the AppStart commands in list order. A throwing command is logged and the loop
            // continues; a cancel request stops the remaining commands.
            for (int i = 0; i < AppCommands.Count; i++)
            {
                UserCommand command = AppCommands[i];
                if (command.Trigger == UserCommand.TriggerType.AppStart)
                {
                    try
                    {
                        userCommandService.ExecuteCommand(command);
                    }
                    catch (Exception exception)
                    {
                        loggingService.Fail("CTB-02X", "起動時のコマンド処理に失敗しました。", command, exception);
                    }
                    if (userCommandService.cancelRequested)
                    {
                        break;
                    }
                }
            }
            // The cancel flag is cleared after the loop, so a cancel during startup does not
            // affect later command runs.
            userCommandService.cancelRequested = false;
        }

        /// <summary>
        /// 終了時に設定されているユーザーコマンドを実行します。
        /// </summary>
        private bool RunAppEndCommands()
        {
            if (isEndingCommands) { return true; }
            isEndingCommands = true;
            bool flag = true;

            // Unlike the start commands, a command returning false only marks failure and the loop
            // continues, while an exception marks failure and stops the remaining AppEnd commands.
            foreach (UserCommand command in project.userCommands)
            {
                if (command.Trigger == UserCommand.TriggerType.AppEnd)
                {
                    try
                    {
                        if (!userCommandService.ExecuteCommand(command))
                        {
                            flag = false;
                        }
                    }
                    catch (Exception exception)
                    {
                        loggingService.Fail("CTB-03X", "終了時のコマンド処理に失敗しました。", command, exception);
                        flag = false;
                        break;
                    }
                }
            }

            if (!flag)
            {
                // On failure the user decides; the default button is No, and only Yes turns the
                // result back to true so closing can continue.
                if (MessageBox.Show("終了時のコマンド処理に失敗しました。\n原因は処理結果に表示されています。\nこのまま、アプリを閉じますか?" +
                    "\n[はい]を選択すると作業内容が反映されない可能性があります。", "業務アプリの終了", MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button2) == DialogResult.Yes)
                {
                    flag = true;
                }
            }

            // Guard is cleared before returning, so a later close attempt runs the end commands
            // again.
            isEndingCommands = false;
            return flag;
        }


        private static void RegisterEmbeddedAssemblies()
        {
            // The resource is loaded and cached before the resolve handler is attached, so the
            // handler already has it to return.
            LoadEmbeddedAssembly("TalroRix.Contexer.Interop.Excel9.dll");
            AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(ResolveAssembly);
        }

        private static void LoadEmbeddedAssembly(string assemblyName)
        {
            // The whole manifest resource is read into memory and loaded from bytes.
            Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(assemblyName);
            using (BinaryReader reader = new BinaryReader(stream))
            {
                RegisterAssembly(Assembly.Load(reader.ReadBytes((int)stream.Length)));
            }
        }

        internal static void RegisterAssembly(Assembly assembly)
        {
            // Keyed by full name; a second assembly with the same full name is ignored and the
            // first one kept.
            if (loadedAssemblies.ContainsKey(assembly.FullName)) { return; }
            loadedAssemblies.Add(assembly.FullName, assembly);
        }

        private static Assembly ResolveAssembly(object sender, ResolveEventArgs args)
        {
            Assembly assembly;
            // Lookup needs an exact full-name match. On a miss the method returns null, and the
            // runtime treats the request as unresolved.
            loadedAssemblies.TryGetValue(args.Name, out assembly);
            return assembly;
        }

        private void RefreshTitle()
        {
            string theWidowTitle = BuildTitle();
            this.Text = theWidowTitle;
            // The clock label is shown only while the model time is overridden, using the full
            // date and short time format "f".
            if (Model.isTimeOverridden)
            {
                // 現在時刻表示を更新する。
                clockLabel.Text = Model.CurrentTime.ToString("f");
                clockLabel.Visible = true;
            }
            else
            {
                // 非表示に切り替える。
                clockLabel.Visible = false;
            }
        }

        private string BuildTitle()
        {
            string theWidow;
            // A non-empty remark wins over the project name. If both are empty, the title is
            // AppTitle with no caption; otherwise the product caption is appended. Example: name
            // "Sales" with no remark gives "Sales (caption)".
            if (string.IsNullOrEmpty(project.remark))
            {
                theWidow = project.Name;
            }
            else
            {
                theWidow = project.remark;
            }

            if (string.IsNullOrEmpty(theWidow))
            {
                theWidow = AppTitle;
            }
            else
            {
                theWidow += " (" + Startup.ProductCaption + ")";
            }
            return theWidow;
        }

        private void OnFormClosing(object sender, FormClosingEventArgs e)
        {
            // The closer carries this form and the closing arguments so the confirmation can run
            // now or later.
            CloseAfterConfirm closer = new CloseAfterConfirm();
            closer.owner = this;
            closer.closeArgs = e;
            // Once a close was confirmed, this handler does nothing and the close proceeds.
            if (isCloseConfirmed) { return; }
            MethodInvoker closeAction = new MethodInvoker(closer.CloseAfterConfirm2);

            // While a close is pending, this close is cancelled and the confirmation is queued
            // through KnockBeforeMeasureCollect, with the confirmed flag reset first.
            if (isClosePending)
            {
                isCloseConfirmed = false;
                KnockBeforeMeasureCollect(closeAction);
                closer.closeArgs.Cancel = true;
                return;
            }

            // Otherwise the confirmation runs at once, inside this closing event.
            closeAction.Invoke();
        }
    }
}
