/*
 * Node that stands in for a part of a formula that failed to parse. It keeps a message with the
 * approximate character position, and every evaluation returns that message as a CTV-E error. It
 * refers to no properties and visitors skip it, so a formula containing it still passes dependency
 * checks and renames.
 */
namespace TalroRix.Contexer
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// 計算式の解析エラーを表します。
    /// </summary>
    ///
    internal class ErrorExpression : Expression2
    {
        /// <summary>
        /// メッセージを取得します。
        /// </summary>
        ///
        internal string message;

        /// <summary>
        /// コンストラクタ。
        /// </summary>
        ///
        public ErrorExpression(string text, ExpressionTokenizer tokenizer)
            : this(text, tokenizer.TokenStart)
        {
        }

        /// <summary>
        /// コンストラクタ。
        /// </summary>
        ///
        public ErrorExpression(string text, int position)
        {
            // The position is appended to the text; for example, the text bad token with position
            // 7 gives bad token 7文字目付近.
            message = $"{text} {position}文字目付近";
        }

        /// <summary>
        /// 値を返します。
        /// </summary>
        ///
        public CellValue Evaluate(ExpressionEvaluator evaluator, Model.DataTypes expectedType)
        {
            // The error carries this node as its origin, and expectedType plays no part.
            return CellValue.FromError("CTV-E", message, this);
        }

        /// <summary>
        /// 参照している項目を取得します。
        /// </summary>
        ///
        public bool CollectProperties(List<Context.Property> properties)
        {
            return true;
        }

        /// <summary>
        /// ビジターを受け入れます。
        /// </summary>
        ///
        public void Accept(IExpressionVisitor visitor, ExpressionSet expressionSet)
        {
        }

        /// <summary>
        /// 文字列表現を返します。
        /// </summary>
        ///
        public System.String ToExpressionText()
        {
            // The display form puts エラー: in front of the stored message.
            return "エラー:" + message;
        }
    }
}
