namespace TalroRix.Contexer {
  using System;
  using System.Collections.Generic;
  using System.Drawing;
  using System.Linq;

  public class Frame : IContexerDeclaration {
    internal const int CodeLimit = 25;
    internal const int CodeOne = 1;
    internal const int CodeTwo = 2;
    internal const int CodeThree = 3;
    internal const int CodeFour = 4;
    internal const int CodeFive = 5;
    internal const int CodeSix = 6;
    internal const int CodeSeven = 7;
    internal const int CodeEight = 8;
    internal const int CodeNine = 9;
    internal const int CodeTen = 10;
    internal const int CodeEleven = 11;
    internal const int CodeTwelve = 12;
    internal const int CodeThirteen = 13;
    internal const int CodeFourteen = 14;
    internal const int CodeFifteen = 15;
    internal const int CodeSixteen = 16;
    private readonly Project project;
    private string id;
    private string title;
    private Category category;
    private int index = -1;
    private int sortOrder;
    private bool isLocked;
    private string naviMessage = "";
    private List<Relation> relations = new List<Relation>();
    private List<Context> contexts = new List<Context>();
    private LayoutTree layout = new LayoutTree();
    private Color backColor = Color.Transparent;
    private Size cellSize = Size.Empty;

    private string caption = (null as string);

    private string resourcePath = (null as string);

    private AppTemplate template;
    private string originId = (null as string);
    internal bool isPinned = false;
    internal bool isReadOnly = false;

    internal Frame(Project project) {
      this.project = project;
    }

    public string Id {
      get {
        return this.id;
      }
      set {
        this.id = value;
      }
    }

    public Project Project {
      get {
        return this.project;
      }
    }

    public AppTemplate Template {
      get {
        return this.template;
      }
      set {
        this.template = value;
      }
    }

    public string OriginId {
      get {
        return this.originId;
      }
      set {
        this.originId = value;
      }
    }

    public string Title {
      get {
        return this.title;
      }
      set {
        this.title = value;
      }
    }

    public List<Context> ContextList {
      get {
        return this.contexts;
      }
    }

    public int ContextCount {
      get {
        return this.contexts.Count;
      }
    }

    public string Location {
      get {
        return this.id;
      }
    }

    internal const string BackLabel = "(戻る)";
    internal const string InitialSheetLabel = "(初期シート)";

    /// <summary>
    /// Keeps the category's Frames list in step: the frame leaves the old category before it joins
    /// the new one.
    /// </summary>
    internal Category Group {
      get {
        return this.category;
      }
      set {
        if (this.category != null) {
          this.category.Frames.Remove(this);
        }
        this.category = value;
        if (this.category != null) {
          this.category.Frames.Add(this);
        }
      }
    }

    internal string GroupName {
      get {
        if (this.category == null) return null;
        return this.category.Name;
      }
    }

    internal int Index {
      get {
        return this.index;
      }
      set {
        this.index = value;
      }
    }

    /// <summary>
    /// A negative sortOrder means inactive. Activating keeps an existing nonnegative order and only
    /// raises a negative one to 0.
    /// </summary>
    internal bool IsActive {
      get {
        return this.sortOrder >= 0;
      }
      set {
        if (!value) {
          this.sortOrder = -1;
        } else {
          if (this.sortOrder < 0) {
            this.sortOrder = 0;
          }
        }
      }
    }

    internal int SortOrder {
      get {
        return this.sortOrder;
      }
      set {
        this.sortOrder = value;
      }
    }

    internal List<Relation> Relations {
      get {
        return this.relations;
      }
      set {
        this.relations = value;
      }
    }

    internal string Caption {
      get {
        return this.caption;
      }
      set {
        this.caption = value;
      }
    }

    internal string ResourcePath {
      get {
        return this.resourcePath;
      }
      set {
        this.resourcePath = value;
      }
    }

    /// <summary>
    /// True when any listed context has ContextType 0.
    /// </summary>
    internal bool HasRootContext() {
      bool value = false;
      foreach (Context context in this.contexts) {
        if (context.ContextType == 0) {
          value = true;
          break;
        }
      }
      return value;
    }

    public string NaviMessage {
      get {
        return this.naviMessage;
      }
      set {
        this.naviMessage = value;
      }
    }

    internal Color BackColor {
      get {
        return this.backColor;
      }
      set {
        this.backColor = value;
      }
    }

    internal Size CellSize {
      get {
        return this.cellSize;
      }
      set {
        this.cellSize = value;
      }
    }

    internal LayoutTree Layout {
      get {
        return this.layout;
      }
    }

    internal bool IsLocked {
      get {
        return this.isLocked;
      }
      set {
        this.isLocked = value;
      }
    }

    internal void Reorder() {
      this.RebuildContextList(true);
    }

    /// <summary>
    /// Sorts this frame's contexts by StoreState.FrameIndex using an insertion sort over the
    /// project's context list. Contexts without a StoreState are left out, so every listed context
    /// has one. Contexts with FrameIndex 0 go after all the others. Example: indices 3, 0, 1, 2
    /// give the order 1, 2, 3, 0.
    /// </summary>
    internal void RebuildContextList(bool reset) {
      this.contexts.Clear();
      List<Context> contextList2 = new List<Context>();
      foreach (Context context in this.project.ContextClassList) {
        if (context.Frame == this) {
          if (context.StoreState != null) {
            int indexInFrame = context.StoreState.FrameIndex;
            // Scans backward and inserts after the last entry whose index is not greater, so equal
            // indices keep project-list order. Setting -1 marks the context as placed.
            for (int i = this.contexts.Count - 1; i > -1; i--) {
              if (this.contexts[i].StoreState.FrameIndex <= indexInFrame) {
                this.contexts.Insert(i + 1, context);
                indexInFrame = -1;
                break;
              }
            }
            if (indexInFrame > 0) {
              this.contexts.Insert(0, context);
            }
            else {
              if (indexInFrame == 0) {
                contextList2.Add(context);
              }
            }
          }
        }
      }

      if (contextList2.Count > 0) {
        this.contexts.AddRange(contextList2);
      }

      // Renumbers nonzero indices to 1..n in list order. Index 0 is kept and never renumbered.
      // Example: 2, 5, 9, 0 become 1, 2, 3, 0.
      if (reset) {
        int indexInFrame = 1;
        foreach (Context context in this.contexts) {
          if (context.StoreState.FrameIndex != 0) {
            context.StoreState.FrameIndex = indexInFrame++;
          }
        }
      }
    }

    /// <summary>
    /// Does nothing when read-only. The slot is removed while FrameIndex is still known. Clearing
    /// Frame is what makes Reorder drop the context. Once the last context is removed, the frame
    /// removes itself from the project.
    /// </summary>
    public void Remove(Context context) {
      if (this.isReadOnly) return;
      if (context.StoreState != null) {
        this.layout.RemoveSlot(context.StoreState.FrameIndex);
      }
      context.Frame = null;
      this.Reorder();

      if (this.ContextCount == 0) {
        this.project.RemoveFrame(this);
      }
    }

    /// <summary>
    /// Add does not rebuild the list, so ContextCount counts contexts as of the last rebuild. The
    /// new context gets the highest slot after any split.
    /// </summary>
    public void Add(Context context) {
      if (this.isReadOnly) return;
      context.Frame = this;
      if (this.ContextCount > 1) {
        this.layout.Split(LayoutTree.NodeKind.Vertical);
      }
      int indexInFrame = this.layout.MaxSlot();
      context.StoreState.FrameIndex = indexInFrame;
    }

    public bool Contains(Context context) {
      return (context.Frame == this);
    }

    internal void CopyFrom(Frame frame) {
      this.template = this.project.ResolveTemplate(frame.Project);
      // OriginId is copied only when a template resolves for the source project.
      if (this.template != null) {
        this.originId = frame.originId;
      }
      this.title = frame.title;
      this.naviMessage = frame.naviMessage;
      // Assigns the field directly, so the category's Frames list is not updated here.
      this.category = frame.category;
      this.isPinned = frame.isPinned;
      this.SortOrder = frame.sortOrder;
      this.backColor = frame.backColor;
      this.resourcePath = frame.resourcePath;
      this.CopyLayout(frame.Layout);
      this.Reorder();
      if (AttachedResource.IsCtpPath(this.resourcePath)) {
        // Drops the first four characters to get the id passed to ImportAttachedResource.
        string resourceId = this.resourcePath.Substring(4);
        this.project.ImportAttachedResource(frame.Project, resourceId);
      }
    }

    /// <summary>
    /// Copies through the serialized form, so this frame gets its own tree instead of sharing nodes
    /// with the source.
    /// </summary>
    internal void CopyLayout(LayoutTree navi) {
      string navi1MessageText = navi.Serialize();
      string navi2MessageText = navi.SaveOffsets();
      this.layout.Deserialize(navi1MessageText);
      this.layout.LoadOffsets(navi2MessageText);
      this.RecalculateLayout();
    }

    internal bool IsPermitted() {
      return this.project.CurrentUserGroup.CanAccess(this);
    }

    internal void SyncLayoutCount() {
      this.layout.Arrange(this.contexts.Count);
    }

    /// <summary>
    /// Returns the first context whose FrameIndex matches, or null if none does.
    /// </summary>
    internal Context FindContextAt(int id) {
      foreach (Context context in this.contexts) {
        if (context.StoreState.FrameIndex == id) {
          return context;
        }
      }
      return null;
    }

    /// <summary>
    /// Bounds are cleared first because parents accumulate their children's sizes with +=.
    /// </summary>
    internal void RecalculateLayout() {
      List<LayoutTree.LayoutNode> nodeItemList;
      foreach (LayoutTree.LayoutNode item in this.layout.Nodes) {
        item.Bounds = new Size(0, 0);
      }
      Size maxContextSize = new Size(0, 0);
      nodeItemList = this.layout.Nodes;
      // Walks Nodes in reverse so each child is added into its parent before the parent is itself
      // folded upward. This relies on children following their parent in Nodes.
      for (int i = nodeItemList.Count; i > 0; i--) {
        LayoutTree.LayoutNode item = nodeItemList[i - 1];

        LayoutTree.LayoutNode parentItem = item.Parent;

        Size itemSize = (parentItem != null) ? parentItem.Bounds : maxContextSize;

        // A leaf with no context in its slot stays 0x0 but still adds the 3-pixel gap to its
        // parent.
        if (item.IsLeaf) {
          Context context = this.FindContextAt(item.Slot);
          if (context != null) {
            Size contextSize = context.StoreState.Size;
            item.Bounds = this.project.ToDisplaySize(contextSize);
          }
        }

        if (parentItem == null) {
          itemSize = item.Bounds;
        }
        else {
          // A vertical parent stacks heights with a 3-pixel gap after each child and takes the
          // width of the child handled last. Example: children 100x40 then 120x30 give 120x76.
          if (parentItem.Kind == LayoutTree.NodeKind.Vertical) {
            itemSize.Width = item.Bounds.Width;
            itemSize.Height += item.Bounds.Height + 3;
          }
          else {
            if (parentItem.Kind == LayoutTree.NodeKind.Horizontal) {
              itemSize.Width += item.Bounds.Width + 3;
              itemSize.Height = item.Bounds.Height;
            }
          }
        }

        if (parentItem == null) {
          maxContextSize = itemSize;
        }
        else {
          parentItem.Bounds = itemSize;
        }
      }
    }


    internal void ResetSizes() {
      foreach (Context context in this.contexts) {
        context.StoreState.Size = context.StoreState.OriginalSize;
      }
    }

    /// <summary>
    /// Example: id "F1" gives "F1(Frame)".
    /// </summary>
    public override string ToString() {
      return string.Format("{0}({1})", this.id, this.GetType().Name);
    }

    internal class Relation {
      internal const int DefaultKind = 26;
      internal const int KindOne = 1;
      internal const int KindTwo = 2;
      internal const int KindThree = 3;
      internal const int KindFour = 4;
      private readonly Frame parent;
      private Frame target;
      private string label;
      private int kind;

      internal Relation(Frame frame) {
        this.parent = frame;
      }

      internal Frame Parent {
        get {
          return this.parent;
        }
      }

      internal Frame Target {
        get {
          return this.target;
        }
        set {
          this.target = value;
        }
      }

      internal string Label {
        get {
          return this.label;
        }
        set {
          this.label = value;
        }
      }

      internal int Kind {
        get {
          return this.kind;
        }
        set {
          this.kind = value;
        }
      }
    }
  }
}
