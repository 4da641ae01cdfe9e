namespace TalroRix.Contexer
{
    /// <summary>
    /// 計算式中の項目の参照を表します。
    /// </summary>
    ///
    internal interface IPropertyNode
    {
        /// <summary>
        /// Property を取得します。
        /// </summary>
        ///
        Context.Property PropertyTarget { get; }

        /// <summary>
        /// 計算式中の参照を書き換えます。
        /// </summary>
        ///
        void Rewrite(ContextScope scope, ExpressionSet expressionSet);
    }
}
