/*
 * Exception that wraps a failed evaluation result, so an error CellValue can be thrown and the
 * node that caused it recovered through FailedExpression.
 */
namespace TalroRix.Contexer
{
    using System;

    /// <summary>
    /// 式の実行時エラーを表します。
    /// </summary>
    ///
    internal class ExpressionException : Exception
    {
        /// <summary>
        /// 評価結果を取得します。
        /// </summary>
        ///
        internal CellValue result;

        /// <summary>
        /// コンストラクタ。
        /// </summary>
        ///
        public ExpressionException(CellValue result)
            : base(result.ErrorMessage + " " + result.Origin.ToExpressionText())
        {
            // The result must carry an Origin, because the base message is built from the error
            // text and the origin's expression text.
            this.result = result;
        }

        /// <summary>
        /// エラーになった式を取得します。
        /// </summary>
        ///
        public Expression2 FailedExpression
        {
            get
            {
                return result.Origin;
            }
        }
    }
}
