/*
 * Defines the selection relation nested inside Context, a Relation subtype that always reports
 * RelationTypes.Selection. It stores a ConjunctiveMode that IsInclusive, IsExclusive and
 * Conjunction expose. Its boolean fields back IsStructureEdit and HasSelection.
 */
namespace TalroRix.Contexer
{
    /// <summary>
    /// Context クラスのリレーションに関するプロパティを管理します。
    /// </summary>
    public partial class Context
    {
        /// <summary>
        /// 選出リレーションクラス
        /// </summary>
        public partial class SelectRelation : Relation
        {
            /// <summary>
            /// flagA is read only by the HasSelection getter, where it counts only when the mode is
            /// not None.
            /// </summary>
            bool flagA;
            bool flagB;
            /// <summary>
            /// Backs IsStructureEdit, in both its getter and its setter.
            /// </summary>
            bool selectionFlag;
            bool cascadStructure;
            bool flagE;
            /// <summary>
            /// A mode of None makes HasSelection false whatever the flags hold. IsInclusive and
            /// IsExclusive simply compare against this value.
            /// </summary>
            ConjunctiveMode conjunctiveMode;
            /// <summary>
            /// Written only by the HasSelection setter. The getter ORs it with flagA, so setting
            /// HasSelection to false still reads back true while flagA is set and the mode is not
            /// None.
            /// </summary>
            bool flagG;

            /// <summary>
            /// 構造変更のインスタンスを生成
            /// </summary>
            /// <param name="entityContext"></param>
            /// <param name="conditionContext"></param>
            /// <param name="name"></param>
            internal SelectRelation(Context entityContext, Context conditionContext, string name) : base(entityContext, conditionContext, name)
            {
            }
            /// <summary>
            /// リレーション種類
            /// </summary>
            public override RelationTypes RelationType
                { get { return RelationTypes.Selection; } }
            /// <summary>
            /// 選出の条件の判断に含まれ方
            /// </summary>
            internal bool IsInclusive
                { get { return conjunctiveMode == ConjunctiveMode.Inclusive; } }
            /// <summary>
            /// 選出の条件の判断に含まれ方
            /// </summary>
            internal bool IsExclusive
                { get { return conjunctiveMode == ConjunctiveMode.Exclusive; } }
            /// <summary>
            /// 選出の条件の判断に含まれ方
            /// </summary>
            internal ConjunctiveMode Conjunction
                { get { return conjunctiveMode; } set { conjunctiveMode = value; } }

            /// <summary>
            /// 選出条件判断区分に変化を感知するか
            /// </summary>
            internal bool HasSelection
                { get { return conjunctiveMode != ConjunctiveMode.None && (flagA || flagG); } set { flagG = value; } }
            /// <summary>
            /// 構造編集を実行中であるか
            /// </summary>
            public bool IsStructureEdit
                { get { return selectionFlag; } set { selectionFlag = value; } }
        }
    }
}
