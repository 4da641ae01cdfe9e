namespace TalroRix.Contexer
{
    /// <summary>
    /// 計算式の関数の分類を表します。
    /// </summary>
    ///
    internal enum FunctionCategory
    {
        /// <summary>
        /// 組み込み定数 (TODAY, USER など)
        /// </summary>
        Date = 0,

        /// <summary>
        /// 日付時刻
        /// </summary>
        DateTime = 1,

        /// <summary>
        /// 計算
        /// </summary>
        Calculation = 2,

        /// <summary>
        /// 文字列
        /// </summary>
        Strings = 4,

        /// <summary>
        /// その他
        /// </summary>
        Others = 5,
    }
}
