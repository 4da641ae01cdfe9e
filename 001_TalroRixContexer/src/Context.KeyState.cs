namespace TalroRix.Contexer
{
    public partial class Context
    {
        /// <summary>
        /// 期間ごとのレコードを作るときの、いま何番目の期間かを表します。
        /// </summary>
        internal class KeyState
        {
            /// <summary>
            /// 日付項目の情報
            /// </summary>
            internal DateTimeKeyInfo keyInfo;
            /// <summary>
            /// 0から始まる期間の番号
            /// </summary>
            internal int sequence;
        }
    }
}
