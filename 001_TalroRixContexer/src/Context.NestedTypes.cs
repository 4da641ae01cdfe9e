/*
 * Defines helper types nested inside Context: relation subclasses, a combo-box item wrapper,
 * column mapping metadata, property key sets, three comparers for ordering ContextData rows, and
 * enums for use type and change flags. The comparers can be layered: ContextDataTreeComparer wraps
 * another IComparer<ContextData>, such as a ContextDataComparer built from sort key bindings. It
 * then orders rows so that each row comes after its ancestors, and the wrapped comparer decides
 * among siblings. ComboItem's text and sort order depend on the owning project's selected frame
 * and on the context's use type. Mapping keeps a free-form data type string and a parsed RDB data
 * type in step, with the string as the stored form.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Web.UI.WebControls;

namespace TalroRix.Contexer
{
    public partial class Context : IContexerDeclaration
    {
        /// <summary>
        /// 子データ集合と親データの関連付け情報
        /// </summary>
        public partial class SelectRelation : Relation
        {
            /// <summary>
            /// 表示データのカスケード構造定義が可能か
            /// </summary>
            public bool IsCascadStructure
            {
                get { return cascadStructure; }
                set { cascadStructure = value; }
            }

            /// <summary>
            /// 子データ集合と親データの選択を同期させるか
            /// </summary>
            public bool IsSyncSelection
            {
                get { return flagE; }
                set { this.flagE = value; }
            }

            /// <summary>
            /// Backed by flagA; the getter and setter add no logic, so the value only matters to
            /// code that reads flagA.
            /// </summary>
            public bool SelectForSelection
            {
                get { return flagA; }
                set { flagA = value; }
            }

            /// <summary>
            /// Backed by flagB, which CopyFrom carries over along with flagA and flagE.
            /// </summary>
            public bool SelectAllOnNoSelection
            {
                get { return flagB; }
                set { flagB = value; }
            }

            /// <summary>
            /// Base relation state is copied first, then the selection fields; _from must be a
            /// SelectRelation, because the result of the as-cast is dereferenced directly.
            /// cascadStructure is not among the copied fields, so IsCascadStructure keeps this
            /// instance's own value.
            /// </summary>
            internal override void CopyFrom(Relation _from)
            {
                base.CopyFrom(_from);
                SelectRelation selectRelationFrom = _from as SelectRelation;
                this.flagA = selectRelationFrom.flagA;
                this.flagB = selectRelationFrom.flagB;
                this.conjunctiveMode = selectRelationFrom.conjunctiveMode;
                this.selectionFlag = selectRelationFrom.selectionFlag;
                this.flagE = selectRelationFrom.flagE;
            }

            /// <summary>
            /// Simple and Link share the numeric values of None and Inclusive, so they compare
            /// equal to them and cannot be told apart at run time.
            /// </summary>
            internal enum ConjunctiveMode
            {
                None,
                Inclusive,
                Exclusive,
                /// <summary>
                /// 包含・排他のどちらでもない単純な選出(None の別名)
                /// </summary>
                Simple = None,
                /// <summary>
                /// 連結型の選出(Inclusive の別名)
                /// </summary>
                Link = Inclusive,
            }
        }

        /// <summary>
        /// Wraps a Context for display in a list control; the string conversion and the Equals
        /// overload let callers match items by plain id text.
        /// </summary>
        public struct ComboItem : IComparable
        {
            private Context context;

            public ComboItem(Context context)
            {
                this.context = context;
            }

            public override string ToString()
            {
                return ToString(this.context);
            }

            /// <summary>
            /// When the context belongs to the frame the project has selected, the text is "・" plus
            /// the id and the use-type label is skipped. Otherwise a label is chosen from the use
            /// type, for example a Connect context with id "Order" shows as "入出力:Order".
            /// </summary>
            private static string ToString(Context context)
            {
                if (context.project.SelectedFrame == context.frame)
                {
                    return "・" + context.Id;
                }
                else
                {
                    string label;
                    // UseType aliases such as BusinessPanel or Organize carry the same values as
                    // Panel and Intermediary, so they fall into the same cases and get the same
                    // labels.
                    switch (context.useType)
                    {
                        case UseType.Panel: label = "パネル:"; break;
                        case UseType.Connect: label = "入出力:"; break;
                        case UseType.Intermediary: label = "作業:"; break;
                        default: label = ""; break;
                    }
                    return label + context.Id;
                }
            }

            public string Id { get { return this.context.Id; } }

            /// <summary>
            /// A string argument matches when it equals Id, so a list can be searched by id text;
            /// any other argument falls back to the default value-type comparison.
            /// </summary>
            public override bool Equals(object obj)
            {
                if (obj is String)
                {
                    return (String)obj == this.Id;
                }
                else
                    return base.Equals(obj);
            }
            public override int GetHashCode()
            {
                return base.GetHashCode();
            }

            /// <summary>
            /// Lets a ComboItem be passed wherever a string id is expected; it yields the bare id
            /// without the marker or label.
            /// </summary>
            public static implicit operator String(ComboItem item)
            {
                return item.context.Id;
            }

            /// <summary>
            /// The argument may be a ComboItem or a Context. Both sides are compared by their
            /// display text, so the selected-frame marker and the use-type label affect the order.
            /// </summary>
            public int CompareTo(object obj)
            {
                // Any argument other than a ComboItem or a Context makes this cast throw
                // InvalidCastException.
                Context b = obj is ComboItem ? ((ComboItem)obj).context : (Context)obj;
                return ToString(this.context).CompareTo(ToString(b));
            }
        }

        /// <summary>
        /// マッピング元選択データへの参照情報、および選択データセットの操作メソッド
        /// </summary>
        public class Mapping
        {
            private Model.RdbDataTypes rdbDataType;
            private string dataTypeString;
            private bool uniqueKey;
            private bool notNull;
            private int length;
            internal const int DefaultWidth = 18;
            private int extended;
            internal const int FirstCode = 1;
            internal const int SecondCode = 2;
            internal const int ThirdCode = 3;
            internal const int FourthCode = 4;
            internal const int FifthCode = 5;
            internal const int SixthCode = 6;
            internal const int EighthCode = 8;
            internal const int NinthCode = 9;
            internal const int TenthCode = 10;
            private Context extendContext;
            private Context extendContentContext;

            /// <summary>
            /// Copies the type string, key flags, length and extended value. rdbDataType and the
            /// two extend-context references are not copied, so they keep this instance's values.
            /// </summary>
            internal void CopyFrom(Context.Mapping _from)
            {
                this.dataTypeString = _from.dataTypeString;
                this.uniqueKey = _from.uniqueKey;
                this.notNull = _from.notNull;
                this.length = _from.length;
                this.extended = _from.extended;
            }

            /// <summary>
            /// データ型文字列を取得します。
            /// </summary>
            /// <returns>データ型文字列</returns>
            public string GetDataTypeString()
            {
                // Falls back to the name of the stored rdbDataType field, which may still be
                // __UNDEFIND__, rather than to the Text default that the RdbDataType property
                // reports.
                if (string.IsNullOrEmpty(this.dataTypeString))
                {
                    return Model.GetRdbDataTypeName(this.rdbDataType);
                }
                else
                {
                    return this.dataTypeString;
                }
            }

            /// <summary>
            /// データ型の表現テキストを 設定・取得します。
            /// </summary>
            public string DataTypeString
            {
                get { return this.dataTypeString; }
                set { this.dataTypeString = value; }
            }

            /// <summary>
            /// データ型を取得・設定します。
            /// </summary>
            public Model.RdbDataTypes RdbDataType
            {
                get
                {
                    // Until a type is set, it is parsed from the current type string each time,
                    // so a later type string is not hidden by an earlier read. With no type string
                    // it defaults to Text.
                    if (this.rdbDataType == Model.RdbDataTypes.__UNDEFIND__)
                    {
                        if (string.IsNullOrEmpty(this.dataTypeString))
                        {
                            return Model.RdbDataTypes.Text;
                        }
                        else
                        {
                            return Model.ParseRdbDataType(this.dataTypeString);
                        }
                    }
                    return this.rdbDataType;
                }
                set
                {
                    // The comparison uses the property getter, so an unset type is compared as
                    // parsed from the string. Setting the type that the current non-empty string
                    // already parses to leaves that string untouched. Setting a different type, or
                    // any type while the string is empty, stores the type and rewrites the string
                    // to that type's canonical name.
                    if (this.RdbDataType != value || string.IsNullOrEmpty(this.dataTypeString))
                    {
                        this.rdbDataType = value;
                        this.dataTypeString = Model.GetRdbDataTypeName(value);
                    }
                }
            }

            /// <summary>
            /// このマッピングが、重複のない主キー要素であるかどうかを取得・設定する。
            /// </summary>
            public bool UniqueKey
            {
                get { return this.uniqueKey; }
                set { this.uniqueKey = value; }
            }

            /// <summary>
            /// このマッピングが、必ず入力されるか、どうかを取得・設定する。
            /// </summary>
            public bool NotNull
            {
                get { return this.notNull; }
                set { this.notNull = value; }
            }

            public int Extended
            {
                get { return this.extended; }
                set { this.extended = value; }
            }

            /// <summary>
            /// 入力条件を拡張する時の入力データ集合を参照します。
            /// </summary>
            public Context ExtendContext
            {
                get { return this.extendContext; }
                set { this.extendContext = value; }
            }

            /// <summary>
            /// 入力条件を拡張する時の入力データ参照を取得・設定します。
            /// </summary>
            public Context ExtendContentContext
            {
                get { return this.extendContentContext; }
                set { this.extendContentContext = value; }
            }

            /// <summary>
            /// このマッピングのデータの最大長を取得・設定する
            /// </summary>
            public int Length
            {
                get { return this.length; }
                set { this.length = value; }
            }

            [Obsolete]
            public string InputType
            {
                get { return this.DataTypeString; }
                set { this.DataTypeString = value; }
            }
        }

        /// <summary>
        /// 要素情報の検索キーとして使用されるプロパティ集合
        /// </summary>
        public class PropertyKey
        {
            private Entity.Index index = null;
            private List<Property> properties = new List<Property>();


            /// <summary>
            /// PropertyKeyクラスの新しいインスタンスを初期化します。
            /// </summary>
            public PropertyKey() { }

            /// <summary>
            /// Membership uses List.Contains, so Property equality decides the match.
            /// </summary>
            internal bool Contains(Property prop)
            {
                return this.properties.Contains(prop);
            }

            /// <summary>
            /// Joins the ids of non-null properties with a carriage return and skips null entries,
            /// so no empty lines appear; for example, ids A and B give "A\rB".
            /// </summary>
            internal String IdsByLine
            {
                get
                {
                    StringBuilder idText = new StringBuilder();
                    foreach (Property prop in this.properties)
                    {
                        if (prop != null)
                        {
                            if (idText.Length > 0) { idText.Append("\r"); }
                            idText.Append(prop.Id);
                        }
                    }
                    return idText.ToString();
                }
            }

            internal List<Property> Properties
            {
                get { return this.properties; }
            }

            internal int Count
            {
                get { return this.properties.Count; }
            }

            /// <summary>
            /// Throws ArgumentOutOfRangeException on an empty key, so check Count or use
            /// SingleProperty first.
            /// </summary>
            internal Property First
            {
                get { return this.properties[0]; }
            }

            /// <summary>
            /// キーがプロパティ1つだけでできていればそのプロパティ、そうでなければnull。
            /// </summary>
            internal Property SingleProperty
            {
                // Returns null for both an empty key and a key with two or more properties.
                get { return this.properties.Count == 1 ? this.properties[0] : null; }
            }

            internal Entity.Index Index
            {
                get { return this.index; }
                set { this.index = value; }
            }

            /// <summary>
            /// Same join as IdsByLine but with "-"; for example, properties A, null and B give
            /// "A-B".
            /// </summary>
            internal string IdsJoinedByDash
            {
                get
                {
                    StringBuilder idText = new StringBuilder();
                    foreach (Property prop in this.properties)
                    {
                        if (prop != null)
                        {
                            if (idText.Length > 0) { idText.Append("-"); }
                            idText.Append(prop.Id);
                        }
                    }
                    return idText.ToString();
                }
            }
        }

        /// <summary>
        /// Orders rows by a list of sort key bindings in priority order, and each key's DisplayMode
        /// picks the direction.
        /// </summary>
        internal class ContextDataComparer : IComparer<ContextData>
        {
            private List<TalroRix.Contexer.PropertyBinding> sortKeys;

            public ContextDataComparer(List<TalroRix.Contexer.PropertyBinding> keyList)
            {
                this.sortKeys = keyList;
            }

            public int Compare(ContextData home, ContextData away)
            {
                for (int i = 0; i < sortKeys.Count; i++)
                {
                    TalroRix.Contexer.PropertyBinding key = this.sortKeys[i];
                    // Any DisplayMode other than Asc is treated as descending.
                    bool asending = key.DisplayMode == ContextLayout.SortOrder.Asc;
                    // Null rows sort after non-null ones under an ascending first key and before
                    // them under a descending one. A null home is checked first, so two nulls also
                    // give that result.
                    if (home == null)
                    {
                        if (!asending)
                        {
                            return -1;
                        }
                        else
                        {
                            return 1;
                        }
                    }
                    if (away == null)
                    {
                        if (!asending)
                        {
                            return 1;
                        }
                        else
                        {
                            return -1;
                        }
                    }
                    Context.Property property = key.Property;
                    object homeValue = home[property];
                    object awayValue = away[property];
                    // The first key whose values differ decides. With a descending key the sign is
                    // flipped, so a result of -1 from Model.Compare becomes 1.
                    int result = Model.Compare(homeValue, awayValue);
                    if (result != 0)
                    {
                        if (!asending)
                        {
                            result *= -1;
                        }
                        return result;
                    }
                }
                // When all keys tie, the element ordinal breaks the tie so equal rows keep a
                // stable, repeatable order.
                return home.Element.Ordinal.CompareTo(away.Element.Ordinal);
            }
        }

        /// <summary>
        /// A single shared instance is exposed through Instance; the protected constructor keeps
        /// other code in the assembly from creating more.
        /// </summary>
        internal class ContextDataRowNoComparer : IComparer<ContextData>
        {
            internal static Context.ContextDataRowNoComparer Instance = new Context.ContextDataRowNoComparer();

            protected ContextDataRowNoComparer()
            {
            }

            public int Compare(ContextData home, ContextData away)
            {
                // A ViewIndex of -1 appears to mark a row without a view position. Two such rows
                // are ordered by element ordinal, while a mix is ordered by ViewIndex alone, so -1
                // sorts ahead of every non-negative index.
                if (home.ViewIndex == -1 && away.ViewIndex == -1)
                {
                    return home.Element.Ordinal.CompareTo(away.Element.Ordinal);
                }
                return home.ViewIndex.CompareTo(away.ViewIndex);
            }
        }
        /// <summary>
        /// Sorts rows depth-first as a tree: parent links come from each row's parentProperty
        /// value, looked up through the context indexer.
        /// </summary>
        internal class ContextDataTreeComparer : IComparer<ContextData>
        {
            private Context context;
            private Context.Property keyProperty;
            private Context.Property parentProperty;
            private System.Collections.Generic.IComparer<ContextData> baseComparer;

            /// <summary>
            /// Paths are cached per row for the comparer's lifetime, so parent changes made after a
            /// row's first comparison are not seen by this instance.
            /// </summary>
            Dictionary<ContextData, ContextData[]> pathCache = new Dictionary<ContextData, ContextData[]>();

            internal ContextDataTreeComparer(System.Collections.Generic.IComparer<ContextData> _comparer, Context _contextData, Context.Property _childKey)
            {
                this.baseComparer = _comparer;
                this.context = _contextData;
                this.keyProperty = _contextData.GetKeyProperty();
                this.parentProperty = _childKey;
            }

            public int Compare(ContextData x, ContextData y)
            {
                ContextData[] xGenealogy = this.GetPath(x);
                ContextData[] yGenealogy = this.GetPath(y);
                int shorterLength = xGenealogy.Length < yGenealogy.Length ? xGenealogy.Length : yGenealogy.Length;

                int i = 0;
                // The loop stops one short of the shorter path, so i always indexes both arrays.
                // It ends at the first differing ancestor, or at the last node of the shorter
                // path.
                for (; i < shorterLength - 1; i++)
                {
                    if (xGenealogy[i] != yGenealogy[i])
                    { break; }
                }
                // For x path [A,B] and y path [A,D,E], i ends at 1 and B is compared with D, so
                // the sibling order of B and D decides. For [A,B] against [A,B,C], B is compared
                // with itself.
                int result = this.baseComparer.Compare(xGenealogy[i], yGenealogy[i]);
                if (xGenealogy.Length == yGenealogy.Length)
                {
                    return result;
                }
                else if (result == 0)
                {
                    // Equal compared nodes with different depths mean one row lies on the other's
                    // path, so the shorter path sorts first and a parent comes before its
                    // descendants.
                    return xGenealogy.Length < yGenealogy.Length ? -1 : 1;
                }
                else { return result; }
            }

            /// <summary>
            /// Returns the chain from the root down to the given row; it always holds at least the
            /// row itself, so Compare never sees an empty path.
            /// </summary>
            private ContextData[] GetPath(ContextData child)
            {
                ContextData[] genealogy;
                if (this.pathCache.TryGetValue(child, out genealogy)) { }
                else
                {
                    List<ContextData> genealogyList = new List<ContextData>();
                    ContextData parent = child;
                    do
                    {
                        genealogyList.Add(parent);
                        // The parent is found by indexing the context with the row's parent-key
                        // value. The walk stops when a row resolves to itself, which marks a root,
                        // or when the lookup returns null.
                        ContextData asParent = this.context[parent[this.parentProperty]];
                        if (parent == asParent)
                        {
                            break;
                        }
                        else
                        {
                            parent = asParent;
                        }
                    } while (parent != null);
                    int countLength = genealogyList.Count;
                    genealogy = new ContextData[countLength];
                    // The list was built child first, so it is reversed here to put the root at
                    // index 0, which Compare needs to line up common ancestors.
                    for (int i = 0; i < countLength; i++)
                    {
                        genealogy[countLength - i - 1] = genealogyList[i];
                    }
                    this.pathCache.Add(child, genealogy);
                }
                return genealogy;
            }
        }

        /// <summary>
        /// Links two contexts and always reports the Extention relation type. Its constructor is
        /// internal, so instances are created only inside this assembly.
        /// </summary>
        public class CombineRelation : Relation
        {
            internal CombineRelation(Context _leftContext, Context _rightContext, string id)
                : base(_leftContext, _rightContext, id)
            {
            }

            public override Relation.RelationTypes RelationType
            {
                get { return Relation.RelationTypes.Extention; }
            }
        }

        public struct ConnectionResult
        {
            public bool Success;
        }

        /// <summary>
        /// コンテキストのデータに加えられた更新操作を表します。
        /// </summary>
        public enum ContextDataFlags
        {
            /// <summary>
            /// 非操作
            /// </summary>
            None = 0,
            /// <summary>
            /// データ新規作成
            /// </summary>
            Inserted = 1,
            /// <summary>
            /// データ編集
            /// </summary>
            Updated = 2
        }

        /// <summary>
        /// Holds only a raw array of candidate strings, and the default value of this struct leaves
        /// that array null.
        /// </summary>
        internal struct PropertyCandidateList
        {
            internal string[] candidates;
        }

        /// <summary>
        /// コンテキストの意図された用途
        /// </summary>
        public enum UseType
        {
            /// <summary>
            /// パネル
            /// </summary>
            Panel,
            /// <summary>
            /// 入出力データ
            /// </summary>
            Connect,
            /// <summary>
            /// 作業データ
            /// </summary>
            Intermediary,
            /// <summary>
            /// 通常のパネル(Panel の別名)
            /// </summary>
            Normal = Panel,
            /// <summary>
            /// 業務パネル(Panel の別名)
            /// </summary>
            BusinessPanel = Panel,
            /// <summary>
            /// 横並びのパネル(Panel の別名)
            /// </summary>
            Horizon = Panel,
            /// <summary>
            /// 照会用のパネル(Panel の別名)
            /// </summary>
            QueryView = Panel,
            /// <summary>
            /// 展開用に項目を整理する作業データ(Intermediary の別名)
            /// </summary>
            Organize = Intermediary,
            /// <summary>
            /// 展開用に集計する作業データ(Intermediary の別名)
            /// </summary>
            Summarize = Intermediary,
            /// <summary>
            /// サイドペインに表示する情報の作業データ(Intermediary の別名)
            /// </summary>
            Information = Intermediary,
            /// <summary>
            /// フレームに配置するウィンドウのパネル(Panel の別名)
            /// </summary>
            ウィンドウ = Panel
        }


    }
}
