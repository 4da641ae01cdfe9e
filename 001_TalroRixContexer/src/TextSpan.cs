namespace TalroRix.Contexer
{
    /// <summary>
    /// 計算式の文字列中の位置を表します。
    /// </summary>
    ///
    internal struct TextSpan
    {
        /// <summary>
        /// 開始位置を取得します。
        /// </summary>
        ///
        internal int Start;

        /// <summary>
        /// 長さを取得します。
        /// </summary>
        ///
        internal int Length;

        /// <summary>
        /// コンストラクタ。
        /// </summary>
        ///
        internal TextSpan(int start, int length)
        {
            Start = start;
            Length = length;
        }

        /// <summary>
        /// 位置と長さを変更します。
        /// </summary>
        ///
        internal void Set(int start, int length)
        {
            Start = start;
            Length = length;
        }

        /// <summary>
        /// 開始位置をずらします。
        /// </summary>
        ///
        internal void Shift(int offset)
        {
            Start += offset;
        }
    }
}
