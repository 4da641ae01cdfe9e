/*
 * Expression node for a literal written in a formula. The text is converted to the target type
 * once, in the constructor, and Evaluate returns either that value or a conversion error.
 * Subclasses fix the type, or replace Evaluate as NamedConstant does. A constant refers to no
 * property and takes no part in visiting, so rewriting never changes its text.
 */
namespace TalroRix.Contexer
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// 基本定数を表します。
    /// </summary>
    ///
    internal class ConstantExpression : Expression2
    {
        /// <summary>
        /// 値の型を取得します。
        /// </summary>
        ///
        private readonly Model.DataTypes valueType;

        /// <summary>
        /// 定数の文字列を取得します。
        /// </summary>
        ///
        protected string text;

        /// <summary>
        /// 変換後の値を取得します。
        /// </summary>
        ///
        private object value;

        /// <summary>
        /// 変換可能かどうかを取得します。
        /// </summary>
        ///
        private bool convertible;

        /// <summary>
        /// コンストラクタ。
        /// </summary>
        ///
        protected ConstantExpression(string text, Model.DataTypes valueType)
        {
            this.text = text;
            this.valueType = valueType;
            // Conversion runs once, when the node is built. A failure is only remembered here, so
            // a text that cannot be cast still builds, and it surfaces as a CTV-E error each time
            // Evaluate is called.
            convertible = Model.TryCastObject(valueType, text, out value);
        }

        /// <summary>
        /// 値を返します。
        /// </summary>
        ///
        public virtual CellValue Evaluate(ExpressionEvaluator evaluator, Model.DataTypes expectedType)
        {
            // The message names the constant's text and the display name of its type; the expected
            // type plays no part.
            if (!convertible)
            {
                string message = "定数「" + text + "」を" + Model.GetDataTypeDisplayName(valueType) + "型に変換できません。";
                return CellValue.FromError("CTV-E", message, this);
            }
            else
            {
                return CellValue.FromValue(value, valueType);
            }
        }

        /// <summary>
        /// 参照している項目を取得します。
        /// </summary>
        ///
        public bool CollectProperties(List<Context.Property> properties)
        {
            // A constant depends on no property, so it never stops the dependency walk.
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
        /// 値のデータ型を取得します。
        /// </summary>
        ///
        public Model.DataTypes ValueType
        {
            get
            {
                return valueType;
            }
        }

        /// <summary>
        /// 値の文字列表現を取得します。
        /// </summary>
        ///
        public string Text
        {
            get
            {
                return text;
            }
        }

        /// <summary>
        /// 文字列表現を返します。
        /// </summary>
        ///
        public System.String ToExpressionText()
        {
            return ToString();
        }

        /// <summary>
        /// 文字列表現を返します。
        /// </summary>
        ///
        public override System.String ToString()
        {
            // The raw text is returned without quotes; StringConstant adds them.
            return $"{text}";
        }
    }
}
