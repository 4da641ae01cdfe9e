/*
 * String literal node. Its text is converted to the String type, and it shows that text in double
 * quotes without any escaping.
 */
namespace TalroRix.Contexer
{
    using System;

    /// <summary>
    /// 文字列定数を表します。
    /// </summary>
    ///
    internal class StringConstant : ConstantExpression
    {
        /// <summary>
        /// コンストラクタ。
        /// </summary>
        ///
        internal StringConstant(string text)
            : base(text, Model.DataTypes.String)
        {
        }

        /// <summary>
        /// 文字列表現を返します。
        /// </summary>
        ///
        public override System.String ToString()
        {
            return $"\"{text}\"";
        }
    }
}
