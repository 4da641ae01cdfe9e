/*
 * Holds one context's definition and its runtime records. The definition covers its use type,
 * entity, frame, properties, filter and emphasize conditions, bindings and relations. The records
 * are allRecords, indexed by each entity row's Ordinal, plus a view list and a selection. The
 * constructor routes through the ContextType setter, which creates a ConnectionClass for Connect
 * contexts or a ContextLayout for the other types. MakeContextClass resolves the entity and then
 * InitializeContext normalises property data types, orders the calculated properties, commits
 * bindings and prunes filters. Copy and CopyDeep clone a definition from another context through a
 * shared CopyOptions, and selection changes are published on eventBus to IRecordAffectListener
 * targets before dependent contexts are refreshed.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Xml.Serialization;
#pragma warning disable 612

namespace TalroRix.Contexer
{
    public partial class Context : IContexerDeclaration
    {
        #region コンテキスト クラス
        /// <summary>
        /// Maps a use type to its stored string, which is "Trans" for Intermediary; a value outside
        /// the three cases yields an empty string.
        /// </summary>
        internal static string ToStorageName(UseType useType)
        {
            switch (useType)
            {
                case UseType.Panel:
                    return "Panel";
                case UseType.Connect:
                    return "Connect";
                case UseType.Intermediary:
                    return "Trans";
            }
            return "";
        }
        internal static UseType ParseStorageName(string s)
        {
            if (s == "Panel") return UseType.Panel;
            if (s == "Connect") return UseType.Connect;
            if (s == "Trans") return UseType.Intermediary;
            // Unknown, empty or null input falls back to Panel, so an unmapped value read back
            // becomes a Panel context.
            return UseType.Panel;
        }
        /// <summary>
        /// Gives the Japanese label used in the UI and in Location; like the storage mapping, an
        /// unlisted value gives an empty string.
        /// </summary>
        internal static string ToDisplayName(UseType useType)
        {
            switch (useType)
            {
                case UseType.Panel:
                    return "パネル";
                case UseType.Connect:
                    return "入出力";
                case UseType.Intermediary:
                    return "作業";
            }
            return "";
        }
        internal static UseType ParseDisplayName(string s)
        {
            if (s == "パネル") return UseType.Panel;
            if (s == "入出力") return UseType.Connect;
            if (s == "作業") return UseType.Intermediary;
            // Any label not matched above, including null, parses as Panel.
            return UseType.Panel;
        }
        /// <summary>
        /// Integer type codes kept as raw numbers; any comparison against them uses the value, so
        /// renaming a constant is harmless but changing its number changes what it matches.
        /// </summary>
        internal const int DetailType = 10; // 明細型 //!! Id変更禁止！
        internal const int KeyType = 1;     // 主キー型 //!! Id変更禁止！
        internal const int AfterType = 2;     // 後型 //!! Id変更禁止！
        internal const int BeforeType = 3;     // 前型 //!! Id変更禁止！
        internal const int CurrentType = 4;     // 当型 //!! Id変更禁止！
        internal const int AfterFree = 5;     // 後フリー型 //!! Id変更禁止！
        internal const int BeforeFree = 6;     // 前フリー型 //!! Id変更禁止！
        internal const int CurrentFree = 7;     // 当フリー型 //!! Id変更禁止！ 
        internal const int BodyType = 8;     // 本体型 //!! Id変更禁止！
        internal const int SeriesType = 9;     // 統一型 //!! Id変更禁止！
        internal const int HeadType = 10;    // 見出型 //!! Id変更禁止！
        internal const int ColumnType = 12;    // 列型 //!! Id変更禁止！
        internal const int SerialType = 13;    // 通し番号 //!! Id変更禁止！ 
        internal const int StringType = 14;    // 文字列型 //!! Id変更禁止！
        internal const int DateType = 15;    // 日付型 //!! Id変更禁止！        
        internal const int SurrogateType = 16;    // 代理キー型 //!! Id変更禁止！
        internal const int ButtonType = 17;    // ボタン型 //!! Id変更禁止！        
        internal const int PerspectiveAxisType = 18;    // 展開軸型 //!! Id変更禁止！          
        internal const int PerspectiveContentType = 19;    // 展開内容型 //!! Id変更禁止！
        internal const int UsernameType = 20;    // ユーザ名型 //!! Id変更禁止！
        internal const int UserIdType = 21;    // ユーザID型 //!! Id変更禁止！  
        internal const int DateTimeType = 22;    // 日時型 //!! Id変更禁止！        
        internal const int AutoCalculateType = 23;    // 自動計算型 //!! Id変更禁止！        
        internal const int ActView = 24;    // 計算後型 //!! Id変更禁止！        
        internal const int ChartType = 25;    // グラフ型 //!! Id変更禁止！        
        internal const int LargeIntegerType = 26;    // 大数型 //!! Id変更禁止！        
        internal const int LargeRealType = 27;    // 大実数型 //!! Id変更禁止！        
        internal const int CharType = 28;    // 文字型 //!! Id変更禁止！        
        internal const int FunctionType = 29;    // 定数型 //!! Id変更禁止！        
        internal const int TemporalType = 30;    // 入出力時間型 //!! Id変更禁止！        
        internal const int TemporalQuasiType = 31;    // 入出力時間型準 //!! Id変更禁止！        
        internal const int HierarchicalType = 32;    // 入出力階層型 //!! Id変更禁止！        

        /// <summary>
        /// Fixed Japanese labels plus one lowercase English key, kept as constants so they are
        /// compared by exact text.
        /// </summary>
        internal const string ContentLabel = "内容";
        internal const string TimeSeriesLabel = "時系列";
        internal const string DateLabel = "日付";
        internal const string TitleLabel = "表題";
        internal const string HolidayLabel = "holiday";

        /// <summary>
        /// Owning project; it is the source for every cross-context scan here (ContextClassList,
        /// enumerations, entities, frames), so those scans only see contexts of the same project.
        /// </summary>
        private readonly Project project;
        private Entity entity;
        private Frame frame;
        private string baseId;
        private string title = "";
        /// <summary>
        /// Written only through the ContextType setter, including from the constructor, so the
        /// connection or layout matching the type is created alongside it.
        /// </summary>
        private UseType useType;
        /// <summary>
        /// Backing field of ReferenceProperty; Copy resolves it again by prefixed Id after the
        /// properties have been copied.
        /// </summary>
        private Property keyProperty;
        /// <summary>
        /// Backing field of LabelProperty.
        /// </summary>
        private Property sortProperty;
        private AppTemplate template;
        private string originId;
        private PeriodClass periodInfo;
        /// <summary>
        /// Layout exposed as StoreState; the ContextType setter creates it for every non-Connect
        /// type, and panel-only code such as the button steps in Copy and InitializeContext uses
        /// it.
        /// </summary>
        private ContextLayout commandButtonHost;
        private ExtendClass extendInfo;
        /// <summary>
        /// Backing field of OwnerContext.
        /// </summary>
        private Context parentContext;
        private ConnectionClass connection;
        /// <summary>
        /// A non-null value is what makes this an enumeration context (IsEnumerationContext), and
        /// DescriptionText checks it.
        /// </summary>
        private Enumeration valueEnumeration;
        private bool allowInsert = true;
        private bool allowUpdate = true;
        private bool allowDelete = true;
        private bool isDirty;
        private bool selectFirst;
        private bool selectLast;
        private bool isSortable;
        /// <summary>
        /// Filtering starts enabled, unlike the other flags, which start false apart from the three
        /// Allow flags and exportExcelSheet.
        /// </summary>
        private bool isFiltered = true;
        private bool isRecordLocked;
        private bool isCalculated;
        private bool isParameter;
        private Color panelColor = Color.Transparent;
        private Color formBackColor = Color.Transparent;
        private bool exportExcelSheet = true;
        private bool isExportEnabled;
        private bool isHeaderVisible;
        private bool isFooterVisible;
        private bool isTotalVisible;
        private bool isSorted;
        private string remark;
        private bool isUserStructureEdit;
        private string description;
        private bool isLoaded;
        /// <summary>
        /// Not readonly: both the PropertyList setter and a non-overwrite CopyProperties swap in a
        /// new list, so an outside reference to the old list can stop reflecting the context.
        /// </summary>
        private List<Property> properties = new List<Property>();
        private List<FilterCondition> filterConditions = new List<FilterCondition>();
        private readonly List<EmphasizePropertyCondition> emphasizeConditions = new List<EmphasizePropertyCondition>();
        private readonly List<ButtonEmphasizeConstraint> buttonConstraints = new List<ButtonEmphasizeConstraint>();
        /// <summary>
        /// Filled by RebuildDependencyOrder in evaluation order, with each formula property placed
        /// after the properties it depends on.
        /// </summary>
        private readonly List<Property> calculatedProperties = new List<Property>();
        private AddinView cachedSource;
        /// <summary>
        /// Primary selection; IsNotSelected and FindUnselectedAway test this field directly.
        /// </summary>
        private ContextData currentRecord;
        /// <summary>
        /// Multi-selection; the SelectedRecord setter adds a viewed record here only once.
        /// </summary>
        private List<ContextData> selectedRecords = new List<ContextData>(1);
        /// <summary>
        /// Returned by FirstRecord after BuildTemplate has run.
        /// </summary>
        private ContextData editingRecord;
        private uint builtVersion;
        private uint refreshStamp;
        private uint touchVersion;
        private uint changeVersion;
        private int changeCount;
        /// <summary>
        /// All records, positioned by EntityData.Ordinal; the indexers read this list by ordinal
        /// and return null when the ordinal is outside it.
        /// </summary>
        private List<ContextData> allRecords = new List<ContextData>();
        /// <summary>
        /// Records currently in view (ViewRecordList); UpdateFieldValue walks only this list.
        /// </summary>
        private List<ContextData> records = new List<ContextData>();
        private List<ContextData> groupRecords;
        private int lastSortIndex = -1;
        /// <summary>
        /// AddPendingInsert appends to pendingKeyChanges and activeBindings together, and
        /// AddPendingDelete appends to pendingValueChanges and activeSortBindings together.
        /// </summary>
        private List<PropertyBinding> pendingKeyChanges = new List<PropertyBinding>();
        private List<PropertyBinding> pendingValueChanges = new List<PropertyBinding>();
        private List<PropertyBinding> activeBindings = new List<PropertyBinding>();
        /// <summary>
        /// A non-empty list makes a Panel context read as not Editable.
        /// </summary>
        private List<PropertyBinding> activeSortBindings = new List<PropertyBinding>();
        private Dictionary<string, AppParameter> attributeParameters = new Dictionary<string, AppParameter>();
        private AffectDispatcher eventBus = new AffectDispatcher();
        private readonly List<ContextData> emptyRecords = new List<ContextData>(1);
        private Dictionary<Property, PropertyCandidateList> candidateCache = new Dictionary<Property, PropertyCandidateList>();
        private int loadCount;
        private readonly List<Relation> relations = new List<Relation>();
        private List<UserCommand> userCommands = new List<UserCommand>();

        /// <summary>
        /// Project is stored first because the ContextType setter passes it to a new
        /// ConnectionClass for Connect contexts.
        /// </summary>
        internal Context(Project project, UseType useType)
        {
            this.project = project;
            ContextType = useType;
        }

        internal ExtendClass ExtendInfo
        {
            get { return extendInfo; }
            set { extendInfo = value; }
        }
        /// <summary>
        /// 展開コンテキストがになっているか。
        /// </summary>
        public bool IsExtended
        {
            get
            {
                // Reads the field once so all three null checks apply to the same object.
                Context.ExtendClass ec = this.extendInfo;
                return ec != null && ec.AxisContext != null && ec.ContentContext != null;
            }
        }
        /// <summary>
        /// Scans every context in the project and returns true when a fully extended one uses this
        /// context as its content and names the given property as its base key or axis key.
        /// </summary>
        internal bool IsKeyUsedByExtension(Property property)
        {
            foreach (Context hmContext in this.project.ContextClassList)
            {
                ExtendClass etContextClass = hmContext.ExtendInfo;
                // IsExtended is checked first because it guarantees ExtendInfo is non-null before
                // its members are read.
                if (hmContext.IsExtended)
                {
                    if (etContextClass.ContentContext == this)
                    {
                        if (etContextClass.BaseKey == property || etContextClass.AxisKey == property)
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }
        internal Context OwnerContext
        {
            get { return parentContext; }
            set { parentContext = value; }
        }
        /// <summary>
        /// Returns the first context in project order whose extension axis is this context, or
        /// null; unlike IsExtended, it does not require the content side to be set.
        /// </summary>
        internal Context GetExtendingContext()
        {
            foreach (Context hmConTypeContextClass in project.ContextClassList)
            {
                if (hmConTypeContextClass.ExtendInfo != null)
                {
                    if (hmConTypeContextClass.ExtendInfo.AxisContext == this)
                    {
                        return hmConTypeContextClass;
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// True when this context is the content or the axis of any context's extension info, even
        /// one that is only partly filled in.
        /// </summary>
        internal bool IsExtensionMember
        {
            get
            {
                foreach (Context hmContext in this.project.ContextClassList)
                {
                    Context.ExtendClass etContextClass = hmContext.ExtendInfo;
                    if (etContextClass != null)
                    {
                        if (etContextClass.ContentContext == this || etContextClass.AxisContext == this)
                        {
                            return true;
                        }
                    }
                }
                return false;
            }
        }
        /// <summary>
        /// Looks only at this context's own relations list and is true if one of them has this
        /// context as its away side.
        /// </summary>
        internal bool IsRelationTarget
        {
            get
            {
                foreach (Relation rRelation in this.relations)
                {
                    if (rRelation.AwayContext == this)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        internal PeriodClass PeriodInfo
        {
            get { return periodInfo; }
            set { periodInfo = value; }
        }

        public UseType ContextType
        {
            get { return useType; }
            // Switching type does not discard objects made for the earlier type; for example, a
            // Panel later set to Connect keeps its layout and also gains a connection.
            set
            {
                if (value == UseType.Connect)
                {
                    if (connection == null)
                    {
                        connection = new ConnectionClass(project, this);
                    }
                }
                else
                {
                    if (commandButtonHost == null)
                    {
                        commandButtonHost = new ContextLayout(this);
                    }
                }
                useType = value;

                // Runs after useType is assigned so that SyncConnection sees the new type.
                SyncConnection();
            }
        }
        internal string DescriptionText
        {
            // Panel and Connect are labelled by type alone; other types are checked in order
            // enumeration, parameter, extension member, and the first match wins, so an
            // Intermediary context that is both an enumeration and a parameter context reads as an
            // enumeration context.
            get
            {
                string s = null;
                if (this.useType == UseType.Panel)
                {
                    if (this.frame != null)
                    {
                        s = "シート:" + this.frame.Id;
                    }
                    else
                    {
                        s = "パネル";
                    }
                }
                else if (this.useType == UseType.Connect)
                {
                    if (connection != null)
                    {
                        s = "入出力:" + connection.Persistence.DisplayName;
                    }
                    else
                    {
                        s = "入出力コンテキスト";
                    }
                }
                else if (IsEnumerationContext)
                {
                    s = "区分コンテキスト";
                }
                else if (isParameter)
                {
                    s = "定数コンテキスト";
                }
                else if (IsExtensionMember)
                {
                    s = "展開内容・展開軸";
                }
                else
                {
                    s = "作業用";
                }
                return s;
            }
        }

        /// <summary>
        /// 再生成時などにIDを変更する場合は有効になるタイミングに注意してください。
        /// </summary>
        public string Id
        {
            get { return baseId; }
            set { baseId = value; }
        }

        internal ContextLayout StoreState
        {
            get { return commandButtonHost; }
        }

        public Project Project
        {
            get { return project; }
        }

        /// <summary>
        /// コンテキスト名。
        /// </summary>
        public string Title
        {
            get { return title; }
            set { title = value; }
        }
        /// <summary>
        /// コンテキストの表示名。
        /// <c>Title</c>の値が設定されていればその値、 なければ<c>Id</c>の値。
        /// </summary>
        public string DisplayName
        {
            // Falls back to Id when the title is null or empty; for example, title "" and Id
            // "Orders" give "Orders".
            get
            {
                if (!String.IsNullOrEmpty(title))
                {
                    return title;
                }
                return baseId;

            }
        }
        public Entity EntityClass
        {
            get { return entity; }
            set
            {
                entity = value;
                SyncConnection();
            }
        }

        /// <summary>
        /// Same as the EntityClass setter but also reloads the records for the new entity.
        /// </summary>
        public void SetEntityClass(Entity value)
        {
            entity = value;
            SyncConnection();
            ReloadRecords();
        }

        public ConnectionClass Connection
        {
            get { return connection; }
            set { connection = value; }
        }

        /// <summary>
        /// Keeps the frame's ContextList in step with this field: the context is removed from the
        /// old frame's list and added to the new one's.
        /// </summary>
        public Frame Frame
        {
            get { return frame; }
            set
            {
                if (frame == value) return;
                // Once a non-Panel context has a frame, it may only be moved to a virtual frame or
                // cleared to null; a move to a real frame is silently ignored.
                if (value != null &&
                    frame != null && useType != UseType.Panel && !value.IsVirtual) return;
                Frame oldFrame = frame;
                frame = value;

                if (oldFrame != null) oldFrame.ContextList.Remove(this);
                if (frame != null) frame.ContextList.Add(this);
            }
        }
        internal AppTemplate Template
        {
            get { return template; }
            set { template = value; }
        }

        /// <summary>
        /// テンプレート適用時の「対応付け用ID」。
        /// </summary>
        public string OriginId
        {
            get { return originId; }
            set { originId = value; }
        }
        internal void SetCachedSource(AddinView value)
        {
            cachedSource = value;
        }
        /// <summary>
        /// Refreshes a stale cached source before handing it out, so callers receive it already
        /// refreshed.
        /// </summary>
        internal AddinView GetCachedSource()
        {
            if (cachedSource == null)
            {
                return null;
            }
            if (!cachedSource.IsValid)
            {
                cachedSource.Refresh();
            }
            return cachedSource;
        }
        internal bool IsEnumerationContext
        {
            get { return valueEnumeration != null; }
            // Setting true finds an existing enumeration or creates one; setting false removes it
            // from the project by Id and clears the link.
            set
            {
                if (value)
                { // 区分コンテキストに変更
                    if (valueEnumeration == null)
                    {
                        EnsureEnumeration();
                    }
                }
                else
                {
                    if (valueEnumeration != null)
                    {
                        project.RemoveEnumeration(valueEnumeration.Id);
                        valueEnumeration = null;
                    }
                }
            }
        }
        internal Enumeration ValueEnumeration
        {
            get { return valueEnumeration; }
            set { valueEnumeration = value; }
        }
        internal Property ReferenceProperty
        {
            get { return keyProperty; }
            set { keyProperty = value; }
        }

        internal Property LabelProperty
        {
            get { return sortProperty; }
            set { sortProperty = value; }
        }
        /// <summary>
        /// 主キー属性値として扱われているプロパティを取得する。<br />
        /// 主キー属性値として扱われていない場合はnullを返す。
        /// </summary>
        public Property GetKeyProperty()
        {
            if (entity == null)
            {
                return null;
            }
            Entity.Attribute pka = entity.PrimaryKey; // 主キー属性値
            if (pka == null)
            {
                return null;
            }
            for (int i = 0, c = properties.Count; i < c; i++)
            {
                if (properties[i].Attribute == pka)
                {
                    return properties[i];
                }
            }
            return null;
        }

        #region 複数行選択
        [Obsolete("SelectedRecord")]
        public ContextData DataSelected
        {
            get { return SelectedRecord; }
            set { SelectedRecord = value; }
        }

        public bool IsNotSelected
        {
            get { return this.currentRecord == null; } // 選択レコードがない
        }

        /// <summary>
        /// 選択レコード。
        /// </summary>
        public ContextData SelectedRecord
        {
            get
            {
                return this.currentRecord;
            }
            // The order is deselect the old record, store the new one, then update the list and
            // publish; RefreshTargetContexts runs on every real change, including a change to
            // null.
            set
            {
                if (this.currentRecord == value) return;

                if (this.currentRecord != null)
                {
                    DeselectRecord(this.currentRecord);
                }

                this.currentRecord = value;

                if (value == null)
                {
                    ClearSelection();
                }
                else if (value.IsViewed)
                {
                    if (!this.selectedRecords.Contains(value))
                    {
                        this.selectedRecords.Add(value);
                    }
                    PublishRecordView(value, true);
                }
                RefreshTargetContexts();
            }
        }

        /// <summary>
        /// 選択レコード。
        /// </summary>
        public List<ContextData> SelectedRecords
        {
            get { return this.selectedRecords; }
        }
        #endregion

        internal ContextData FirstRecord
        {
            // BuildTemplate runs before every read so that editingRecord reflects the current
            // definition.
            get
            {
                BuildTemplate();
                return editingRecord;
            }
        }

        public bool IsSelectFirstRecord
        {
            get { return selectFirst; }
            set { selectFirst = value; }
        }

        public bool IsSelectLastRecord
        {
            get { return selectLast; }
            set { selectLast = value; }
        }

        // 編集許可 -----------------------------------------------------------------
        public bool Editable
        {
            // Non-Panel contexts are always editable; a Panel is read-only while any active sort
            // binding exists, and otherwise editable if it allows any one of insert, update or
            // delete.
            get
            {
                if (useType != UseType.Panel) return true;
                if (activeSortBindings.Count > 0) return false;
                return AllowUpdate || AllowInsert || AllowDelete;
            }
        }

        /// <summary>
        /// 生成許可
        /// </summary>
        internal bool AllowInsert
        {
            // Each Allow getter returns true for non-Panel contexts regardless of the stored flag,
            // although the flag is still kept and copied.
            get
            {
                if (useType != UseType.Panel) return true;
                return allowInsert;
            }
            set
            {
                allowInsert = value;
            }
        }
        /// <summary>
        /// 編集可能
        /// </summary>
        internal bool AllowUpdate
        {
            get
            {
                if (useType != UseType.Panel) return true;
                return allowUpdate;
            }
            set
            {
                allowUpdate = value;
            }
        }
        /// <summary>
        /// 削除許可
        /// </summary>
        internal bool AllowDelete
        {
            get
            {
                if (useType != UseType.Panel) return true;
                return allowDelete;
            }
            set
            {
                allowDelete = value;
            }
        }

        internal bool IsDirty
        {
            get { return isDirty; }
            set { isDirty = value; }
        }

        internal bool IsCalculated
        {
            get { return isCalculated; }
            set { isCalculated = value; }
        }

        internal bool IsSortable
        {
            get { return isSortable; }
            set { isSortable = value; }
        }

        internal bool IsFiltered
        {
            get { return isFiltered; }
            set { isFiltered = value; }
        }

        internal bool IsRecordLocked
        {
            get { return isRecordLocked; }
            set { isRecordLocked = value; }
        }

        public bool IsParameterContext
        {
            get { return isParameter; }
            set { isParameter = value; }
        }

        /// <summary>
        /// Convenience overload that uses each away context's own selection and discards the
        /// blocking context.
        /// </summary>
        internal bool FindUnselectedAway()
        {
            Context hmContextClass;
            return FindUnselectedAway(out hmContextClass, null);
        }
        /// <summary>
        /// 対応付けリレーションにより対応データが選択されているか
        /// </summary>
        /// <returns>Falseの場合、対応付けられた明細型は表示されない</returns>
        internal bool FindUnselectedAway(out Context out_hmNotDisplayPreContextClass, TaskWorld world)
        {
            foreach (Relation rRelation in relations)
            {
                if (rRelation.HomeContext == this)
                {
                    if (rRelation is SelectRelation && !((SelectRelation)rRelation).SelectAllOnNoSelection)
                    {
                        SelectRelation rslSelectRelation = (SelectRelation)rRelation;
                        if (rslSelectRelation.SelectForSelection)
                        {
                            Context hmPreContextClass = rRelation.AwayContext;
                            
                            if (hmPreContextClass != null)
                            {
                                // When a world is given, only its selection counts, and the
                                // context's own selection is not consulted.
                                if (world != null)
                                {
                                    if (world.GetSelectedRecord(hmPreContextClass) != null)
                                    { // 選択中
                                        continue; // 共通ワークで選択タスクを操作した場合の見た目上の挙動改善
                                    }
                                    out_hmNotDisplayPreContextClass = hmPreContextClass;
                                    return false;
                                }

                                // Reached only when no world was passed.
                                if (hmPreContextClass.IsNotSelected)
                                {
                                    out_hmNotDisplayPreContextClass = hmPreContextClass;
                                    return false;
                                }
                            }
                        }
                    }
                }
            }
            out_hmNotDisplayPreContextClass = null;
            return true;
        }

        /// <summary>
        /// Exposes refreshStamp.
        /// </summary>
        internal uint ViewVersion
        {
            get { return refreshStamp; }
        }

        internal int ChangeCount
        {
            get { return changeCount; }
        }

        public Color PanelColor
        {
            get
            {
                return panelColor;
            }
            set
            {
                panelColor = value;
            }
        }
        public Color FormBackColor
        {
            get
            {
                return formBackColor;
            }
            set
            {
                formBackColor = value;
            }
        }

        internal bool IsLoaded
        {
            get { return isLoaded; }
            set { isLoaded = value; }
        }

        internal AffectDispatcher EventBus
        {
            get { return eventBus; }
        }

        /// <summary>
        /// ユーザがロジックを組んだ構造を編集したらTrueにする
        /// </summary>
        public bool IsUserStructureEdit
        {
            get { return isUserStructureEdit; }
            set { isUserStructureEdit = value; }
        }
        public string Location
        {
            // Combines the display label and Id; for example, a Panel context with Id "Orders"
            // gives "[パネル]Orders".
            get
            {
                return "[" + ToDisplayName(useType) + "]" + baseId;
            }
        }

        public List<ContextData> DataList
        {
            get { return allRecords; }
        }

        /// <summary>
        /// Gives the number of axis properties for an extended context, and 1 when the context is
        /// not extended or has no axis properties, so the result is at least 1.
        /// </summary>
        internal int GetExtendedCount()
        {
            if (!this.IsExtended)
            {
                return 1;
            }
            var axisProperties = extendInfo.GetPropertyArray(true);
            if (axisProperties.Length > 0)
            {
                return axisProperties.Length;
            }
            return 1;
        }
        #endregion
        #region プロパティ情報

        /// <summary>
        /// The setter replaces the list object itself rather than its contents.
        /// </summary>
        public List<Property> PropertyList
        {
            get { return properties; }
            set { properties = value; }
        }

        #endregion

        #region レコードリスト
        public List<ContextData> ViewRecordList
        {
            get { return records; }
        }

        [Obsolete("ViewRecordList")]
        public List<ContextData> RecordList
        {
            get { return records; }
        }
        #endregion
        #region 抽出条件
        public List<FilterCondition> ConditionList
        {
            get { return filterConditions; }
            set { filterConditions = value; }
        }
        internal List<EmphasizePropertyCondition> EmphasizeConditions
        {
            get { return emphasizeConditions; }
        }
        internal List<ButtonEmphasizeConstraint> ButtonEmphasizeConstraints
        {
            get { return buttonConstraints; }
        }
        internal bool IsSorted
        {
            get { return isSorted; }
            set { isSorted = value; }
        }
        #endregion
        #region バインディング
        /// <summary>
        /// Returns the active list that AddPendingInsert fills, not pendingKeyChanges.
        /// </summary>
        internal List<PropertyBinding> PendingInserts
        {
            get { return activeBindings; }
        }
        /// <summary>
        /// Returns activeSortBindings, which AddPendingDelete fills and Editable checks.
        /// </summary>
        internal List<PropertyBinding> PendingDeletes
        {
            get { return activeSortBindings; }
        }
        internal List<PropertyBinding> PendingKeyChanges
        {
            get { return pendingKeyChanges; }
        }
        internal List<PropertyBinding> PendingValueChanges
        {
            get { return pendingValueChanges; }
        }
        #endregion

        /// <summary>
        /// ExcelSheetExportPermision
        /// </summary>
        public bool ExportExcelSheet
        {
            get { return exportExcelSheet; }
            set { exportExcelSheet = value; }
        }

        internal bool IsExportEnabled
        {
            get { return isExportEnabled; }
            set { isExportEnabled = value; }
        }
        internal bool IsHeaderVisible
        {
            get { return isHeaderVisible; }
            set { isHeaderVisible = value; }
        }
        internal bool IsFooterVisible
        {
            get { return isFooterVisible; }
            set { isFooterVisible = value; }
        }
        internal bool IsTotalVisible
        {
            get { return isTotalVisible; }
            set { isTotalVisible = value; }
        }

        #region method private
        #region レコードの通知
        /// <summary>
        /// A null record is ignored; removal goes through the entity rather than editing allRecords
        /// or records here.
        /// </summary>
        internal void DeleteRecord(ContextData record)
        {
            if (record == null)
            {
                return;
            }
            entity.RemoveElement(record);
        }

        /// <summary>
        /// Republishes the current record as primary even when it is null, then refreshes target
        /// contexts.
        /// </summary>
        internal void ReloadSelectedRecord()
        {
            PublishRecordView(currentRecord, true);
            RefreshTargetContexts();
        }

        /// <summary>
        /// Packs the record and the primary flag into a call object whose ApplySelected runs on
        /// each IRecordAffectListener target on the bus.
        /// </summary>
        private void PublishRecordView(ContextData target, bool primary)
        {
            AffectSelectedCall call = new AffectSelectedCall();
            call.record = target;
            call.primary = primary;
            eventBus.ForEachAffect<IRecordAffectListener>(new Action<IAffectTarget>(call.ApplySelected));
        }
        /// <summary>
        /// Same dispatch as above, calling ApplyUnselected for the given record.
        /// </summary>
        private void PublishRecordRemoval(ContextData target)
        {
            AffectUnselectedCall call = new AffectUnselectedCall();
            call.record = target;
            eventBus.ForEachAffect<IRecordAffectListener>(new Action<IAffectTarget>(call.ApplyUnselected));
        }
        /// <summary>
        /// Uses one shared call instance because clearing carries no per-call data.
        /// </summary>
        internal void PublishRefresh()
        {
            eventBus.ForEachAffect<IRecordAffectListener>(new Action<IAffectTarget>(AffectClearSelectionCall.Instance.ApplyClearSelection));
        }
        #endregion
        #endregion
        #region public public(property+method) ...
        /// <summary>
        /// レコードをキーを指定して取得する
        /// </summary>
        /// <param name="key">レコードID，属性値としてのIDに相当</param>
        public ContextData this[object key]
        {
            // Looks the key up in the entity and maps the row's Ordinal into allRecords; for
            // example, Ordinal 5 with three loaded records, or Ordinal -1, gives null.
            get
            {
                EntityData entityData = entity[key];
                if (entityData == null)
                {
                    return null;
                }
                if (entityData.Ordinal == -1 || allRecords.Count <= entityData.Ordinal)
                {
                    return null;
                }
                return allRecords[entityData.Ordinal];
            }
        }
        /// <summary>
        /// queryDataで指定されたデータと主キーの値が同じレコードを取得する
        /// </summary>
        public ContextData this[EntityData queryData]
        {
            // With a non-null primary key value the key indexer is used; otherwise a query is
            // built from the attributes the data actually has values for, and the first matching
            // row is mapped by Ordinal.
            get
            {
                object id = queryData.GetKeyValue();
                if (!Model.IsNull(id))
                { // 主キーの値で取得
                    return this[id];
                }

                AttributeStore store = new AttributeValueStore(entity);
                foreach (Entity.Attribute attribute in entity.AttributeList)
                {
                    object queryValue = queryData[attribute.Id];
                    if (queryData.HasValueFor(attribute))
                    {
                        store.SetValue(attribute, queryValue);
                    }
                }

                // A null query, which can come from CreateQuery, ends the lookup with null.
                IKeyedEntry query = entity.CreateQuery(store);
                if (query == null) {
                    return null;
                }

                EntityData record = entity.SelectFirst(query);
                if (record == null) {
                    return null;
                }
                if (record.Ordinal == -1 || allRecords.Count <= record.Ordinal) {
                    return null;
                }
                return allRecords[record.Ordinal];
            }
        }
        /// <summary>
        /// recordと主キーの値が同じレコードを取得する
        /// </summary>
        public ContextData this[ContextData record]
        {
            get
            {
                // Goes through the underlying entity row so that matching is by primary key or by
                // attribute values, not by object identity.
                return this[record.Element];
            }
        }
        #endregion

        #region 構築
        internal void RebuildEntityData()
        {
            // Uses a fresh sequence id as the version of this rebuild.
            RebuildEntityData(Startup.NextSequenceId);
        }

        internal void RebuildEntityData(uint version)
        {
            // Connections are read for the version before SetTargetRecords rebuilds the record
            // lists from the entity.
            project.DataHub.ReadEntityConnections(entity, version);
            SetTargetRecords();
        }

        public override string ToString()
        {
            return string.Format("{0}({1})", baseId, GetType().Name);
        }

        public void Copy(Context source)
        {
            // Uses fresh copy options and then copies command actions from the source's project
            // with those same options.
            CopyOptions options = new CopyOptions();
            Copy(source, options);
            project.CopyCommandActions(source.Project, options);
        }

        internal void Copy(Context source, CopyOptions setting)
        {
            // The entity is resolved by the source entity's Id only when this context has none
            // yet.
            if (entity == null)
            {
                entity = project.GetEntity(source.entity.Id);
            }
            title = source.title;
            template = project.FindTemplate(source.Project);
            // OriginId is copied only when a template is found for the source project.
            if (template != null)
            {
                originId = source.originId;
            }
            // Layout and colours are copied only into a Panel and only when the source has a
            // layout.
            if (source.StoreState != null && useType == UseType.Panel)
            {
                if (commandButtonHost == null)
                {
                    commandButtonHost = new ContextLayout(this);
                }
                commandButtonHost.CopyFrom(source.StoreState);
                formBackColor = source.formBackColor;
                panelColor = source.panelColor;
            }
            allowInsert = source.allowInsert;
            allowUpdate = source.allowUpdate;
            allowDelete = source.allowDelete;
            isDirty = source.isDirty;
            isSortable = source.isSortable;
            isFiltered = source.isFiltered;
            isRecordLocked = source.isRecordLocked;
            isCalculated = source.isCalculated;
            isParameter = source.isParameter;
            isExportEnabled = source.isExportEnabled;
            isHeaderVisible = source.isHeaderVisible;
            isFooterVisible = source.isFooterVisible;
            selectFirst = source.selectFirst;
            selectLast = source.selectLast;
            remark = source.remark;
            // Properties are copied before ReferenceProperty is resolved, because that lookup by
            // prefixed Id needs the copied properties.
            CopyProperties(source, setting);
            if (source.periodInfo != null)
            {
                SetupPeriodProperties(false);
                periodInfo.CopyFrom(source.periodInfo);
            }
            if (source.valueEnumeration != null)
            {
                // TryGetValue sets its out argument to null on a miss, so an enumeration with no
                // mapping leaves this context without one.
                setting.enumerationMap.TryGetValue(source.valueEnumeration, out valueEnumeration);
            }
            if (source.ReferenceProperty != null)
            {
                string propertyId = setting.prefix + source.ReferenceProperty.Id;
                keyProperty = GetProperty(propertyId);
            }
            CopyFilters(source);
            CopyEmphasizeConditions(source);
            if (source.connection != null)
            {
                if (connection == null)
                {
                    connection = new ConnectionClass(project, this);
                }
                connection.CopySettingsFrom(source.connection);
            }
            // Only Panel-to-Panel copies import buttons; the ContextType setter creates
            // commandButtonHost for every Panel, so it exists here.
            if (useType == UseType.Panel && source.useType == UseType.Panel)
            {
                commandButtonHost.EnsurePresetButtons();
                commandButtonHost.ImportItems(source, setting);
            }
        }

        public void CopyDeep(Context source)
        {
            CopyOptions options = new CopyOptions();
            // Registers source to this in contextMap before copying.
            options.contextMap.Add(source, this);
            CopyDeep(source, options);
        }

        internal void CopyDeep(Context source, CopyOptions setting)
        {
            Copy(source, setting);
            Dictionary<Relation, Relation> relationMap = setting.contextRelationMap;
            // Only relations where the source is the home side are copied; the away side becomes
            // its copied counterpart if one exists, otherwise the same context if it is in this
            // project, and otherwise the relation is skipped.
            foreach (Relation sourceRelation in source.relations)
            {
                if (sourceRelation.HomeContext == source)
                {
                    Context awayContext;
                    if (!setting.TryGetCopiedContext(sourceRelation.AwayContext, out awayContext))
                    {
                        if (project != sourceRelation.AwayContext.Project)
                        {
                            continue;
                        }
                        awayContext = sourceRelation.AwayContext;
                    }
                    // The new relation gets a project-unique name, its settings are copied, and
                    // the old-to-new pair is recorded in contextRelationMap.
                    string relationId = project.MakeUniqueRelationName2(sourceRelation.Id);
                    Relation newRelation = project.AddContextRelation(this, awayContext, relationId, sourceRelation.RelationType);
                    newRelation.CopyFrom(sourceRelation);
                    relationMap.Add(sourceRelation, newRelation);
                }
            }
            project.CopyCommandActions(source.Project, setting);
        }

        /// <summary>
        /// Treats Precision as the column order for visible properties, meaning all of them when
        /// the header is visible or those with ShowColumn. Order 0 and repeated orders are placed
        /// after the highest order; for example, orders 2, 0, 2 become keys 2, 3 and 4.
        /// </summary>
        internal SortedDictionary<int, Property> GetVisibleColumnsByOrder()
        {
            SortedDictionary<int, Property> columns = new SortedDictionary<int, Property>();
            int maxOrder = 0;
            foreach (Property property in properties)
            {
                if (isHeaderVisible || property.ShowColumn)
                {
                    if (property.Precision > maxOrder)
                    {
                        maxOrder = property.Precision;
                    }
                }
            }
            foreach (Property property in properties)
            {
                if (isHeaderVisible || property.ShowColumn)
                {
                    int order = property.Precision;
                    if (order == 0 || columns.ContainsKey(order))
                    {
                        maxOrder++;
                        columns.Add(maxOrder, property);
                    }
                    else
                    {
                        columns.Add(order, property);
                    }
                }
            }
            return columns;
        }

        internal TableView CreateTableView()
        {
            TableView view = new TableView(this);
            view.BuildFields();
            return view;
        }

        private void CopyFilters(Context source)
        {
            // Only Occasion.None conditions of the value or in kinds are copied; other kinds and
            // occasions are dropped.
            filterConditions.Clear();
            foreach (FilterCondition condition in source.filterConditions)
            {
                if (condition.Occation == FilterCondition.Occasion.None)
                {
                    if (condition is ValueFilterCondition)
                    {
                        ValueFilterCondition valueCondition = new ValueFilterCondition(this, condition.Occation);
                        valueCondition.Copy(condition);
                        filterConditions.Add(valueCondition);
                    }
                    else if (condition is InFilterCondition)
                    {
                        InFilterCondition inCondition = new InFilterCondition(this, condition.Occation);
                        inCondition.Copy(condition);
                        filterConditions.Add(inCondition);
                    }
                }
            }
            pendingKeyChanges.Clear();
            // Bindings are rebuilt against this context's properties by Id and added through
            // AddPending*, which enables them and also appends them to the active lists, which are
            // not cleared here.
            foreach (PropertyBinding sourceBinding in source.pendingKeyChanges)
            {
                PropertyBinding binding = new PropertyBinding(GetProperty(sourceBinding.Property.Id));
                binding.CopyFrom(sourceBinding);
                AddPendingInsert(binding);
            }
            pendingValueChanges.Clear();
            foreach (PropertyBinding sourceBinding in source.pendingValueChanges)
            {
                PropertyBinding binding = new PropertyBinding(GetProperty(sourceBinding.Property.Id));
                binding.CopyFrom(sourceBinding);
                AddPendingDelete(binding);
            }
            Touch();
        }

        internal void AddPendingInsert(PropertyBinding binding)
        {
            binding.IsEnabled = true;
            pendingKeyChanges.Add(binding);
            activeBindings.Add(binding);
        }

        internal void AddPendingDelete(PropertyBinding binding)
        {
            binding.IsEnabled = true;
            pendingValueChanges.Add(binding);
            activeSortBindings.Add(binding);
        }

        private void CopyEmphasizeConditions(Context source)
        {
            emphasizeConditions.Clear();
            foreach (EmphasizePropertyCondition sourceCondition in source.emphasizeConditions)
            {
                // Each condition is recreated with the same operator and occasion but bound to
                // this context before its settings are copied.
                FilterCondition condition = FilterCondition.Create(this, sourceCondition.Condition.Operator, sourceCondition.Condition.Occation);
                condition.Copy(sourceCondition.Condition);
                EmphasizePropertyCondition emphasize = new EmphasizePropertyCondition(condition);
                emphasize.Copy(sourceCondition, this, source.project);
                emphasizeConditions.Add(emphasize);
            }
            buttonConstraints.Clear();
            foreach (ButtonEmphasizeConstraint sourceConstraint in source.buttonConstraints)
            {
                FilterCondition condition = FilterCondition.Create(this, sourceConstraint.Condition.Operator, sourceConstraint.Condition.Occation);
                condition.Copy(sourceConstraint.Condition);
                ButtonEmphasizeConstraint constraint = new ButtonEmphasizeConstraint(condition);
                constraint.Copy(sourceConstraint, this);
                buttonConstraints.Add(constraint);
            }
        }

        private void CopyProperties(Context source, CopyOptions setting)
        {
            // In overwrite mode, existing properties are updated in place and unmatched ones are
            // appended. Otherwise a new list is built in source order and swapped in at the end,
            // which drops properties not present in the source.
            List<Property> newProperties = setting.overwrite ? null : new List<Property>(source.properties.Count);
            foreach (Property sourceProperty in source.properties)
            {
                Property property = null;
                if (template != null)
                {
                    property = FindPropertyByKey(sourceProperty.Template);
                }
                // && binds tighter than ||: without a template the lookup is by Id, while with a
                // template it falls back to Id only in overwrite mode, so a non-overwrite copy
                // with an unmatched template key creates a new property.
                if (template == null || property == null && setting.overwrite)
                {
                    property = GetProperty(sourceProperty.Id);
                }
                if (property == null)
                {
                    property = CreateProperty();
                    if (setting.overwrite)
                    {
                        properties.Add(property);
                    }
                }
                property.CopyFrom(sourceProperty, setting);
                if (newProperties != null)
                {
                    newProperties.Add(property);
                }
                Enumeration enumeration;
                // An enumeration is remapped only when the map has an entry; otherwise the copied
                // property keeps whatever CopyFrom set.
                if (sourceProperty.Enumeration != null && setting.enumerationMap.TryGetValue(sourceProperty.Enumeration, out enumeration))
                {
                    property.Enumeration = enumeration;
                }
            }
            if (newProperties != null)
            {
                properties = newProperties;
            }
        }

        internal void EnsureEntityClass()
        {
            // Looks the entity up by Id, adds it if it is missing, and then runs MakeEntityClass
            // on it.
            if (entity == null)
            {
                entity = project.GetEntity(baseId);
            }
            if (entity == null)
            {
                entity = project.AddEntity(baseId);
            }
            entity.MakeEntityClass();
        }

        public void MakeContextClass()
        {
            // The entity must exist first because InitializeContext registers with it and reads
            // it.
            EnsureEntityClass();
            InitializeContext();
            entity.RefreshContexts();
        }

        internal void InitializeContext()
        {
            // Registers with the entity at most once, so repeated initialisation does not add
            // duplicates.
            if (!entity.Contexts.Contains(this))
            {
                entity.Contexts.Add(this);
            }
            if (string.IsNullOrEmpty(title))
            {
                title = Id;
            }
            // A Panel whose frame has no group is placed in the category "業務", which is created if
            // needed.
            if (frame != null && useType == UseType.Panel && frame.Group == null)
            {
                Category category = project.GetOrAddScript("業務");
                frame.Group = category;
            }
            LoggingService logger = project.DataHub.GetService<LoggingService>();
            // Per property: the data type is taken from the bound attribute and then from the
            // enumeration; a combo box without an enumeration is logged and falls back to a text
            // box; expression errors are logged; key properties become non-nullable.
            foreach (Property property in properties)
            {
                if (property.Attribute != null)
                {
                    property.DataType = property.Attribute.DataType;
                }
                if (property.IsComboBox)
                {
                    if (property.Enumeration != null)
                    {
                        property.DataType = property.Enumeration.DataType;
                    }
                    else
                    {
                        logger.Error("CTC-02E", "区分リストが設定されていません。" + property.Location, this);
                        property.CellEditor = ContextLayout.ControlKind.TextBox;
                    }
                }
                if (!property.ResolveExpressions())
                {
                    PropertyExpressionSet formula = property.Formula;
                    if (formula != null && formula.ErrorMessage != null)
                    {
                        logger.Error("CTC-13E", property.Id + "の計算式:" + formula.ErrorMessage, this);
                    }
                    PropertyExpressionSet condition = property.Condition;
                    if (condition != null && condition.ErrorMessage != null)
                    {
                        logger.Error("CTC-14E", property.Id + "の初期値:" + condition.ErrorMessage, this);
                    }
                }
                if (property.IsKey)
                {
                    property.IsNullable = false;
                }
                Enumeration enumeration = property.Enumeration;
                // A List-typed property keeps its type even when its enumeration's type differs.
                if (enumeration != null && enumeration.DataType != property.DataType && property.DataType != Model.DataTypes.List)
                {
                    property.SetDataType(enumeration.DataType);
                }
                // Runs once per property because it is inside the loop.
                if (periodInfo != null)
                {
                    periodInfo.Recalculate();
                }
            }
            // Dependency order is rebuilt after data types settle and before bindings are
            // committed and filters pruned.
            RebuildDependencyOrder();
            CommitBindings();
            CommitSortBindings();
            // An extended context whose relation has key correspondences hides its extension from
            // the view.
            if (IsExtended && extendInfo.Relation != null && extendInfo.Relation.KeyCorrespondences.Count > 0)
            {
                extendInfo.IsVisibleInView = false;
            }
            PruneFilterConditions();
            ResetBindings();
            ResetSortBindings();
            FindEnumeration();
            if (commandButtonHost != null && useType == UseType.Panel)
            {
                commandButtonHost.EnsurePresetButtons();
                commandButtonHost.SyncCommandButtons();
            }
            project.Dirty = true;
        }

        /// <summary>
        /// Reuses a matching enumeration if one exists; otherwise it creates one linked to this
        /// context and adds it to the project.
        /// </summary>
        private void EnsureEnumeration()
        {
            FindEnumeration();
            if (valueEnumeration == null)
            {
                valueEnumeration = new Enumeration(project);
                valueEnumeration.EnumContext = this;
                project.enumerations.Add(valueEnumeration);
            }
        }

        /// <summary>
        /// Picks the first enumeration whose Id equals this context's Id or that is linked to it,
        /// and leaves the field unchanged when none matches.
        /// </summary>
        private void FindEnumeration()
        {
            foreach (Enumeration enumeration in project.enumerations)
            {
                if (enumeration.Id == baseId || enumeration.EnumContext == this)
                {
                    valueEnumeration = enumeration;
                    return;
                }
            }
        }

        /// <summary>
        /// The first pass collects the candidates in declaration order. The second pass moves each
        /// formula or condition property's dependencies and then the property itself to the end of
        /// the list. For example, [A,B], where A uses B, becomes [B,A] because B is moved first and
        /// A last.
        /// </summary>
        internal void RebuildDependencyOrder()
        {
            // The previous count is only used as a capacity hint.
            int count = calculatedProperties.Count;
            calculatedProperties.Clear();
            List<Property> pending = new List<Property>(count);
            foreach (Property property in properties)
            {
                if (property.Formula != null || property.Condition != null || property.IsInvisible || property.IsVisibleInList)
                {
                    pending.Add(property);
                    calculatedProperties.Add(property);
                }
            }
            foreach (Property property in properties)
            {
                if (property.Formula != null || property.Condition != null)
                {
                    List<Property> dependencies = new List<Property>();
                    if (property.Formula != null)
                    {
                        property.Formula.CheckDependencies(dependencies);
                    }
                    if (property.Condition != null)
                    {
                        property.Condition.CheckDependencies(dependencies);
                    }
                    dependencies.Add(property);
                    // A property already moved as another property's dependency has left pending
                    // and is skipped, so its position is not disturbed again.
                    if (pending.Contains(property))
                    {
                        foreach (Property dependency in dependencies)
                        {
                            Property.ExtendKeyType extendKey = property.ExtendKey;
                            // The check is on the property being processed, so axis and content
                            // extension properties keep their dependencies where they are.
                            if (extendKey != Property.ExtendKeyType.Axis && extendKey != Property.ExtendKeyType.Content)
                            {
                                pending.Remove(dependency);
                                calculatedProperties.Remove(dependency);
                                calculatedProperties.Add(dependency);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// An empty list returns early; otherwise a new filtered list replaces the field instead of
        /// removing items in place.
        /// </summary>
        private void PruneFilterConditions()
        {
            if (filterConditions.Count == 0)
            {
                return;
            }
            List<FilterCondition> validConditions = new List<FilterCondition>(filterConditions.Count);
            foreach (FilterCondition condition in filterConditions)
            {
                // Conditions with no target property are dropped here; the Occasion.None ones
                // that CopyFilters copies are kept.
                if (condition.TargetProperty != null)
                {
                    validConditions.Add(condition);
                }
            }
            filterConditions = validConditions;
        }

        internal void EnsureFrame()
        {
            if (useType == UseType.Panel)
            {
                if (frame != null && frame.IsVirtual)
                {
                    frame.IsVirtual = false;
                }
                if (frame == null)
                {
                    Frame newFrame = project.AddFrameUnique(baseId);
                    if (!string.IsNullOrEmpty(title))
                    {
                        newFrame.Title = title;
                    }
                    newFrame.IsAutoGenerated = true;
                    this.Frame = newFrame;
                    return;
                }
            }
            else if (frame == null)
            {
                frame = project.AddFrameUnique(baseId);
                frame.IsVirtual = true;
                frame.ContextList.Add(this);
            }
        }

        /// <summary>
        /// Rebinds properties whose attribute is missing or belongs to another entity, creating
        /// missing attributes with the property's data type, and returns how many were created; for
        /// example, one unmatched Id among three properties gives 1.
        /// </summary>
        internal int SyncAttributes()
        {
            int added = 0;
            foreach (Property property in properties)
            {
                if (property.Attribute == null || property.Attribute.EntityClass != entity)
                {
                    Entity.Attribute attribute = entity.GetAttribute(property.Id);
                    if (attribute != null)
                    {
                        property.Attribute = attribute;
                    }
                    else
                    {
                        attribute = entity.AddAttribute(property.Id);
                        attribute.DataType = property.DataType;
                        property.Attribute = attribute;
                        added++;
                    }
                }
            }
            // MakeEntityClass runs even when nothing was added.
            entity.MakeEntityClass();
            return added;
        }

        internal void RefreshConnectionState()
        {
            if (entity == null)
            {
                return;
            }
            // For Connect the connection is read without a null check; the ContextType setter
            // creates it for that type.
            if (useType == UseType.Connect && connection.IsWritePermitted())
            {
                SyncConnection();
            }
        }

        /// <summary>
        /// Lists the connection of every Connect context sharing this entity, including this one
        /// when it is a Connect context.
        /// </summary>
        internal List<ConnectionClass> GetConnectionClasses()
        {
            List<ConnectionClass> connections = new List<ConnectionClass>();
            foreach (Context context in entity.Contexts)
            {
                if (context.ContextType == UseType.Connect)
                {
                    connections.Add(context.Connection);
                }
            }
            return connections;
        }

        /// <summary>
        /// Clears definitions, relations and data, and increments changeCount so that change
        /// tracking sees the reset.
        /// </summary>
        internal void ResetDefinitions()
        {
            properties.Clear();
            filterConditions.Clear();
            emphasizeConditions.Clear();
            if (commandButtonHost != null)
            {
                commandButtonHost.DisposeItems();
            }
            records.Clear();
            allRecords.Clear();
            calculatedProperties.Clear();
            activeBindings.Clear();
            activeSortBindings.Clear();
            relations.Clear();
            changeCount++;
        }

        /// <summary>
        /// Clears only data and the selection; definitions are kept, and changeCount plus Touch
        /// mark the change.
        /// </summary>
        internal void ResetData()
        {
            records.Clear();
            allRecords.Clear();
            if (connection != null)
            {
                connection.ClearRemoved();
            }
            ClearSelection();
            changeCount++;
            Touch();
        }

        public void ClearAllData()
        {
            // Clears the entity's rows and then rebuilds the record lists from the now-empty
            // entity.
            if (entity != null)
            {
                entity.ClearElements();
            }
            SetTargetRecords();
        }

        public void GenerateData()
        {
            // Touch runs before generation, so the version is advanced even when there is no
            // entity.
            Touch();
            if (entity != null)
            {
                entity.GenerateElements();
            }
            SetTargetRecords();
        }

        internal void UpdateFieldValue(Property property, object value)
        {
            // Only view records whose value differs are changed, and PropagateToRelatedRecords is
            // called before the new value is written.
            foreach (ContextData record in records)
            {
                if (!Model.IsEqual(record[property], value))
                {
                    record.PropagateToRelatedRecords(property);
                    record[property] = value;
                    record.RefreshPropertyState(property);
                }
            }
            // After the writes, the entity regenerates its rows, the record lists are rebuilt, and
            // dependents of the property are recalculated.
            Touch();
            entity.GenerateElements();
            SetTargetRecords();
            entity.RecalculateDependents(property);
        }

        /// <summary>
        /// Drops the period settings; it does nothing when there are none.
        /// </summary>
        internal void ClearPeriodInfo()
        {
            if (periodInfo == null)
            {
                return;
            }
            periodInfo = null;
        }
        #endregion

        #region インターフェース
        /// <summary>
        /// データを生成する。
        /// </summary>
        public ContextData CreateData(bool resetValues)
        {
            ContextData record = this.CreateData();
            if (resetValues)
            {
                record.InitializeValues();
            }
            return record;
        }

        /// <summary>
        /// データを生成する。
        /// </summary>
        public ContextData CreateData()
        {
            EntityData entityData = entity.CreateData();
            return new ContextData(this, entityData);
        }
        #endregion //インターフェース

    }
}
