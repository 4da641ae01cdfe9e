/*
 * Writes a period's key, and the period's start date, into one record of a periodic set. The state
 * says which period it is and how the date property relates to the key; start holds that period's
 * first date.
 */
using System;

namespace TalroRix.Contexer
{
    public partial class Context
    {
        /// <summary>
        /// 期間ごとのレコードにキーと期間の開始日を設定します。
        /// </summary>
        internal class KeyAssigner
        {
            /// <summary>
            /// 何番目の期間か
            /// </summary>
            internal KeyState state;
            /// <summary>
            /// 期間の開始日
            /// </summary>
            internal DateTime start;

            /// <summary>
            /// 日付項目がキーなら開始日をキーとして入れる。そうでなければ期間の番号をキーに、
            /// 開始日を日付項目に入れる(日付項目がなければキーだけ)。
            /// </summary>
            internal void SetKey(ContextData record)
            {
                DateTimeKeyInfo keyInfo = state.keyInfo;
                if (keyInfo.isDateTimeKey)
                {
                    // When the date property is itself the key, the start date is the only value
                    // written.
                    record[keyInfo.timeProperty] = start;
                    return;
                }
                // Example: with sequence 3 and a separate date property, the key becomes 3 and the
                // date property gets start.
                record[record.Context.GetKeyProperty()] = state.sequence;
                if (keyInfo.timeProperty != null)
                {
                    record[keyInfo.timeProperty] = start;
                }
            }
        }
    }
}
