/*
 * Defines the transcription kind of relation: a Relation subclass that reports
 * RelationTypes.Transcription. It carries four overwrite switches, FlagA to FlagD, and can tell
 * whether any key correspondence is a constant. CopyFrom copies the base relation state first and
 * then the four switches.
 */
namespace TalroRix.Contexer
{
    /// <summary>
    /// Context クラスのリレーションに関するプロパティを管理します。
    /// </summary>
    public partial class Context
    {
        /// <summary>
        /// 書写リレーションクラス
        /// </summary>
        public class TranscriptRelation : Relation
        {
            /// <summary>
            /// Backing fields for FlagA to FlagD, all false on a new relation and read or written
            /// only through their properties or CopyFrom.
            /// </summary>
            bool flagC;
            bool flagD;
            bool flagA;
            bool flagB;

            /// <summary>
            /// 構造変更のインスタンスを生成
            /// </summary>
            /// <param name="entityContext"></param>
            /// <param name="conditionContext"></param>
            /// <param name="name"></param>
            internal TranscriptRelation(Context entityContext, Context conditionContext, string name) : base(entityContext, conditionContext, name)
            {
            }
            /// <summary>
            /// リレーション種類
            /// </summary>
            public override RelationTypes RelationType
                { get { return RelationTypes.Transcription; } }
            /// <summary>
            /// キーに定数の対応が含まれるか
            /// </summary>
            internal bool HasConstCorrespondence
                {
                    // True as soon as one key correspondence is constant; an empty key list gives
                    // false.
                    get { return keys.Exists(co => co.IsConst); }
                }
            /// <summary>
            /// 関連上書き方法
            /// </summary>
            internal bool FlagA
                { get { return flagA; } set { flagA = value; } }
            /// <summary>
            /// 関連上書き方法
            /// </summary>
            internal bool FlagB
                { get { return flagB; } set { flagB = value; } }

            /// <summary>
            /// 関連上書き方法
            /// </summary>
            internal bool FlagC
                { get { return flagC; } set { flagC = value; } }
            /// <summary>
            /// 関連上書き方法
            /// </summary>
            internal bool FlagD
                { get { return flagD; } set { flagD = value; } }
            /// <summary>
            /// The source is cast with as, so the caller is expected to pass another
            /// TranscriptRelation. The base state is copied before the four flags, and each flag
            /// goes to its counterpart.
            /// </summary>
            internal override void CopyFrom(Relation relation)
            {
                base.CopyFrom(relation);
                TranscriptRelation rel = relation as TranscriptRelation;
                flagC = rel.flagC;
                flagD = rel.flagD;
                flagA = rel.flagA;
                flagB = rel.flagB;
            }
        }
    }
}
