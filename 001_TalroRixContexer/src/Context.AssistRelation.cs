/*
 * Defines the assist relation nested inside Context, a Relation subtype that always reports
 * RelationTypes.Assist. It holds five boolean flags, exposed through FlagA to FlagE. CopyFrom
 * copies the base relation state first and then the flags. AllCorrespondencesConst reports whether
 * every correspondence it iterates is constant.
 */
namespace TalroRix.Contexer
{
    /// <summary>
    /// Context クラスのリレーションに関するプロパティを管理します。
    /// </summary>
    public partial class Context
    {
        /// <summary>
        /// 補助リレーションクラス
        /// </summary>
        public class AssistRelation : Relation
        {
            /// <summary>
            /// The five flags start false. Only CopyFrom and the FlagA to FlagE setters change
            /// them.
            /// </summary>
            bool assistFlagA;
            bool assistFlagB;
            bool assistFlagC;
            bool assistFlagD;
            bool assistFlagE;

            /// <summary>
            /// 構造変更のインスタンスを生成
            /// </summary>
            /// <param name="entityContext"></param>
            /// <param name="conditionContext"></param>
            /// <param name="name"></param>
            internal AssistRelation(Context entityContext, Context conditionContext, string name) : base(entityContext, conditionContext, name)
            {
            }
            /// <summary>
            /// リレーション種類
            /// </summary>
            public override RelationTypes RelationType
                { get { return RelationTypes.Assist; } }
            internal override void CopyFrom(Relation relation)
            {
                // The base state is copied before the flags, so the base copy cannot overwrite
                // values set here.
                base.CopyFrom(relation);
                // The source is cast with as and then read directly, so the caller must pass
                // another AssistRelation.
                AssistRelation rel = relation as AssistRelation;
                assistFlagE = rel.assistFlagE;
                assistFlagB = rel.assistFlagB;
                assistFlagC = rel.assistFlagC;
                assistFlagD = rel.assistFlagD;
                assistFlagA = rel.assistFlagA;
            }

            /// <summary>
            /// １行目が変わるとき
            /// </summary>
            internal bool FlagA
                { get { return assistFlagA; } set { assistFlagA = value; } }

            /// <summary>
            /// ２行目が変わるとき
            /// </summary>
            internal bool FlagB
                { get { return assistFlagB; } set { assistFlagB = value; } }

            /// <summary>
            /// １行目または２行目変わるとき
            /// </summary>
            internal bool FlagC
                { get { return assistFlagC; } set { assistFlagC = value; } }

            /// <summary>
            /// ２行目が最後の行になるとき
            /// </summary>
            internal bool FlagD
                { get { return assistFlagD; } set { assistFlagD = value; } }

            /// <summary>
            /// １行目又は２行目が最後の行になるとき
            /// </summary>
            internal bool FlagE
                { get { return assistFlagE; } set { assistFlagE = value; } }

            /// <summary>
            /// 定数セットをするか
            /// </summary>
            internal bool AllCorrespondencesConst
            {
                // b starts as true and becomes false when any correspondence is not constant.
                get {
                    bool b = true;
                    // The loop stops at the first correspondence whose IsConst is false. When
                    // there are no correspondences the loop never runs, and the property returns
                    // true.
                    foreach (Correspondence co in values)
                    {
                        if (!co.IsConst)
                        {
                            b = false;
                            break;
                        }
                    }
                    return b;
                }
            }
        }
    }
}
