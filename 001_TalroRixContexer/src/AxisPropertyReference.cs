/*
 * Represents a reference to an axis property in an extended context, tied to the span of its ID in
 * the formula text. Evaluate reads the value from the row whose position matches the evaluator's
 * record index, taking that row from either the axis context or the current context. Otherwise it
 * falls back to an empty value of the property's type. CollectProperties adds the property to the
 * dependency path and follows its formula. Rewrite replaces the ID in the text and moves later
 * references by the change in length.
 */
namespace TalroRix.Contexer
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// 展開軸項目の値を表します。
    /// </summary>
    ///
    internal class AxisPropertyReference : Expression2, IPropertyNode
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
        internal AxisPropertyReference(Context.Property property, int start)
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
            // Without a current record, in a context that is not extended, or with an evaluator
            // that carries no record index, the result is an empty value of the property's data
            // type rather than an error.
            if (evaluator.CurrentRecord == null)
            {
                return CellValue.FromDataType(property.DataType);
            }

            Context context = evaluator.CurrentRecord.Context;
            if (!context.IsExtended)
            {
                return CellValue.FromDataType(property.DataType);
            }

            RecordIndexEvaluator indexEvaluator = evaluator as RecordIndexEvaluator;
            if (indexEvaluator == null)
            {
                return CellValue.FromDataType(property.DataType);
            }

            Context axisContext = context.ExtendInfo.AxisContext;
            int index = indexEvaluator.recordIndex;
            object value;
            // The index must fall inside the axis context's data list. The same index then selects
            // the row in whichever of the two contexts owns the property. A property from any
            // other context gives null.
            if (axisContext != null && 0 <= index && index < axisContext.DataList.Count)
            {
                if (property.Context == axisContext)
                {
                    value = axisContext.DataList[index][property];
                }
                else if (property.Context == context)
                {
                    value = context.DataList[index][property];
                }
                else
                {
                    value = null;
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
            // A property without a formula ends the search with success and is not added to the
            // list.
            if (formula == null)
            {
                return true;
            }

            // The list is the current dependency path, so meeting the property again means its
            // formula leads back to itself, and false reports the cycle.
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
            // CurrentOffset is the total length change from references already rewritten earlier
            // in the same text, so the stored span is shifted by it before reading. For example, a
            // span of (5,3) with offset 2 and a new ID two characters longer is replaced at 7, the
            // span becomes (7,5), and the offset for later references becomes 4. This relies on
            // references being rewritten in text order.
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
            return $"[{property.DisplayName}] (展開軸)";
        }
    }
}
