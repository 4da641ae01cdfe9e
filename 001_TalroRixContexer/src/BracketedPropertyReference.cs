/*
 * Represents a bracketed reference to a property by its ID, tied to the span of the ID in the
 * formula text. Evaluate reads the property's value through the evaluator, or returns the property
 * itself when a literal is expected. CollectProperties puts referenced properties at the front of
 * the dependency list and follows their formulas. Rewrite brings the ID in the text up to date
 * with the property's current ID.
 */
namespace TalroRix.Contexer
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// 項目 ID の値を表します。
    /// </summary>
    ///
    internal class BracketedPropertyReference : Expression2, IPropertyNode
    {
        /// <summary>
        /// Property を取得します。
        /// </summary>
        ///
        private Context.Property property;

        /// <summary>
        /// 計算式の位置を取得します。
        /// </summary>
        ///
        private TextSpan span;

        /// <summary>
        /// コンストラクタ。
        /// </summary>
        ///
        internal BracketedPropertyReference(Context.Property property, int start)
        {
            if (property == null)
            {
                throw (new ArgumentNullException());
            }

            this.property = property;
            // The span's length is the ID's length when the node is built, and Rewrite later reads
            // that many characters as the old text.
            span = new TextSpan(start, property.Id.Length);
        }

        /// <summary>
        /// 値を返します。
        /// </summary>
        ///
        public CellValue Evaluate(ExpressionEvaluator evaluator, Model.DataTypes expectedType)
        {
            if (evaluator.CurrentRecord == null)
            {
                return CellValue.FromDataType(property.DataType);
            }

            // With Literal expected, the value is the Property object itself rather than the data
            // stored for it.
            if (expectedType == Model.DataTypes.Literal)
            {
                return CellValue.FromValue(property, Model.DataTypes.Literal);
            }

            return CellValue.FromValue(evaluator.GetPropertyValue(property), property.DataType);
        }

        /// <summary>
        /// ビジターを受け入れます。
        /// </summary>
        ///
        public void Accept(IExpressionVisitor visitor, ExpressionSet expressionSet)
        {
            visitor.Visit(this, expressionSet);
        }

        /// <summary>
        /// 参照している項目を取得します。
        /// </summary>
        ///
        public bool CollectProperties(List<Context.Property> properties)
        {
            ExpressionSet formula = property.Formula;
            if (formula == null)
            {
                // Unlike the axis and source references, a property with no formula is still
                // recorded, at the front of the list, and the search ends with success.
                properties.Insert(0, property);
                return true;
            }

            // Meeting the property already in the list means its formula leads back to it, and
            // false reports the cycle.
            if (properties.Contains(property))
            {
                return false;
            }

            if (!properties.Contains(property))
            {
                properties.Insert(0, property);
            }

            return formula.CheckDependencies(properties);
        }

        /// <summary>
        /// 計算式中の参照を書き換えます。
        /// </summary>
        ///
        public void Rewrite(ContextScope scope, ExpressionSet expressionSet)
        {
            // The text is read at the span shifted by the offset from earlier rewrites. Later
            // references in the same text then move by the difference between the new and old ID
            // lengths, or by nothing when the ID is unchanged.
            int offset = scope.CurrentOffset;
            string oldText = expressionSet.Text.Substring(span.Start + offset, span.Length);
            string newText = property.Id;
            if (newText != oldText)
            {
                expressionSet.ReplaceText(span, offset, newText);
                span.Set(span.Start + offset, newText.Length);
                scope.AddOffset(newText.Length - oldText.Length);
            }
            else
            {
                span.Shift(offset);
            }
        }

        /// <summary>
        /// Property を取得します。
        /// </summary>
        ///
        public Context.Property PropertyTarget
        {
            get
            {
                return property;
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
            return $"[{property.Id}]";
        }
    }
}
