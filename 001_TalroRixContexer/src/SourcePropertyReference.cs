/*
 * Represents a reference to a property whose value is read directly or through the base record of
 * an extended context. Evaluate reads the property from the current record when that record
 * belongs to the property's context. Otherwise it asks the ExtendInfo of the property's context
 * for the base record of the current record. CollectProperties and Rewrite match the axis
 * reference: properties without formulas are not recorded, and the ID in the text is replaced with
 * the current ID.
 */
namespace TalroRix.Contexer
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// 展開元項目の値を表します。
    /// </summary>
    ///
    internal class SourcePropertyReference : Expression2, IPropertyNode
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
        internal SourcePropertyReference(Context.Property property, int start)
        {
            if (property == null)
            {
                throw (new ArgumentNullException());
            }

            this.property = property;
            span = new TextSpan(start, property.Id.Length);
        }

        /// <summary>
        /// 値を返します。
        /// </summary>
        ///
        public CellValue Evaluate(ExpressionEvaluator evaluator, Model.DataTypes expectedType)
        {
            object value;
            Context context = property.Context;
            // Without a current record the value is null.
            if (evaluator.CurrentRecord == null)
            {
                value = null;
            }
            else if (evaluator.CurrentRecord.Context == context)
            {
                // When the current record is in the property's own context, no lookup is needed.
                value = evaluator.CurrentRecord[property];
            }
            else if (context.ExtendInfo != null)
            {
                // The base record is looked up from the current record. When there is none, or the
                // property's context has no ExtendInfo, the result is a null value of the
                // property's type.
                ContextData sourceRecord = context.ExtendInfo.GetBaseRecord(evaluator.CurrentRecord);
                if (sourceRecord == null)
                {
                    value = null;
                }
                else
                {
                    value = sourceRecord[property];
                }
            }
            else
            {
                value = null;
            }

            return CellValue.FromValue(value, property.DataType);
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
            // A property without a formula is not recorded and the search ends with success. Only
            // properties with a formula go on the path, appended at the end.
            if (formula == null)
            {
                return true;
            }

            // Finding the property already on the path means a cycle, which is reported as false.
            if (properties.Contains(property))
            {
                return false;
            }

            if (!properties.Contains(property))
            {
                properties.Add(property);
            }

            return formula.CheckDependencies(properties);
        }

        /// <summary>
        /// 計算式中の参照を書き換えます。
        /// </summary>
        ///
        public void Rewrite(ContextScope scope, ExpressionSet expressionSet)
        {
            // As in the other reference nodes, the stored span is shifted by the offset built up
            // by earlier rewrites. When the ID is unchanged only the span moves, and the offset
            // for later references stays the same.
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
                // The span is moved to its shifted position so that it stays in step with the text
                // as rewritten so far.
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
            return $"[{property.DisplayName}] (展開元)";
        }
    }
}
