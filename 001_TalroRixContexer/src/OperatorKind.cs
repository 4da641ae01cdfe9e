namespace TalroRix.Contexer
{
    /// <summary>
    /// 二項演算子の種類を表します。
    /// </summary>
    ///
    internal enum OperatorKind
    {
        /// <summary>
        /// 加算 (+)
        /// </summary>
        ADD,

        /// <summary>
        /// 減算 (-)
        /// </summary>
        SUB,

        /// <summary>
        /// 乗算 (*)
        /// </summary>
        MUL,

        /// <summary>
        /// 除算 (/)
        /// </summary>
        DIV,

        /// <summary>
        /// べき乗 (^)
        /// </summary>
        POW,

        /// <summary>
        /// 文字列結合 (&amp;)
        /// </summary>
        CON,

        /// <summary>
        /// 等しい (=)
        /// </summary>
        EQ,

        /// <summary>
        /// 等しくない (&lt;&gt;)
        /// </summary>
        NE,

        /// <summary>
        /// より小さい (&lt;)
        /// </summary>
        LT,

        /// <summary>
        /// 以下 (&lt;=)
        /// </summary>
        LE,

        /// <summary>
        /// より大きい (&gt;)
        /// </summary>
        GT,

        /// <summary>
        /// 以上 (&gt;=)
        /// </summary>
        GE,
    }
}
