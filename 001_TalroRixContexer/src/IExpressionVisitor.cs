namespace TalroRix.Contexer
{
    /// <summary>
    /// 計算式ツリーを走査するビジターを表します。
    /// </summary>
    ///
    internal interface IExpressionVisitor
    {
        /// <summary>
        /// 項目の参照を訪問します。
        /// </summary>
        ///
        void Visit(IPropertyNode node, ExpressionSet expressionSet);

        /// <summary>
        /// 式を走査します。
        /// </summary>
        ///
        void Traverse(Expression2 expression, ExpressionSet expressionSet);
    }
}
