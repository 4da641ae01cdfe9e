/*
 * Action parameter that wraps an ExpressionSet; its Text is the set's own Text.
 */
namespace TalroRix.Contexer
{
    /// <summary>
    /// コマンド実行の引数に定数または変数を表す式を指定するための構造体です。
    /// </summary>
    struct ExpressionParameter : IUserActionParameter
    {
        internal ExpressionSet Expressions;

        public ExpressionParameter(ExpressionSet c)
        {
            Expressions = c;
        }

        /// <summary>
        /// 定数なら定数値を、変数名なら変数名、式名なら式の文字列表現を取得します。
        /// </summary>
        public string Text
        { get { return Expressions.Text; } }
    }
}
