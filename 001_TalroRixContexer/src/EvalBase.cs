namespace TalroRix.Contexer
{
    /// <summary>
    /// 式を評価するときの実行スコープです。
    /// ExpressionEvaluator の CurrentProject と CurrentContext がそのまま実行スコープになります。
    /// </summary>
    ///
    internal interface EvalBase : IExecutionScope
    {
    }
}
