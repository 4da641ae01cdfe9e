namespace TalroRix.Contexer
{
    /// <summary>
    /// 計算式を解析・評価するときのスコープを表します。
    /// </summary>
    ///
    internal interface IExecutionScope
    {
        /// <summary>
        /// Context を取得します。
        /// </summary>
        ///
        Context CurrentContext { get; }

        /// <summary>
        /// Project を取得します。
        /// </summary>
        ///
        Project CurrentProject { get; }
    }
}
