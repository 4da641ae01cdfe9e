namespace TalroRix.Contexer
{
    public partial class Context
    {
        /// <summary>
        /// 期間ごとのレコードを作るときの日付項目の情報です。
        /// </summary>
        internal class DateTimeKeyInfo
        {
            /// <summary>
            /// 期間の開始日を入れる項目
            /// </summary>
            internal Property timeProperty;
            /// <summary>
            /// 日付項目がそのままキーになっているか
            /// </summary>
            internal bool isDateTimeKey;
        }
    }
}
