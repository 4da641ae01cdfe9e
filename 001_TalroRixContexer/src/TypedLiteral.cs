namespace TalroRix.Contexer
{
    /// <summary>
    /// 型を指定した定数を表します。
    /// </summary>
    ///
    internal class TypedLiteral : ConstantExpression
    {
        /// <summary>
        /// コンストラクタ。
        /// </summary>
        ///
        internal TypedLiteral(string text, Model.DataTypes dataType)
            : base(text, dataType)
        {
        }
    }
}
