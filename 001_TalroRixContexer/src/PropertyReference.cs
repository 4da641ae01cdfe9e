/*
 * Represents a reference to a property in a given context, tied to a span whose length the caller
 * passes in. Evaluate reads the property from the record currently selected for its context, which
 * it looks up through the evaluator's TaskWorld when there is one. Dependency collection works
 * like the bracketed reference. Rewrite replaces the span with the property's Location text and
 * shifts later references by the change in length.
 */
namespace TalroRix.Contexer
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// 項目の値を表します。
    /// </summary>
    ///
    internal class PropertyReference : Expression2, IPropertyNode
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
        internal PropertyReference(Context.Property property, int start, int length)
        {
            if (property == null)
            {
                throw (new ArgumentNullException());
            }

            this.property = property;
            // Unlike the other reference nodes, the span length is passed in rather than taken
            // from the ID. Rewrite compares the text at that span with the property's Location.
            span = new TextSpan(start, length);
        }

        /// <summary>
        /// 値を返します。
        /// </summary>
        ///
        public CellValue Evaluate(ExpressionEvaluator evaluator, Model.DataTypes expectedType)
        {
            ContextData record;
            // The selected record comes from the TaskWorld when the evaluator has one, and from
            // the context's own SelectedRecord otherwise. The evaluator's current record is not
            // used here.
            if (evaluator.TaskWorld != null)
            {
                record = evaluator.TaskWorld.GetSelectedRecord(property.Context);
            }
            else
            {
                record = property.Context.SelectedRecord;
            }

            object value;
            // With no selected record the result is a null value of the property's data type, not
            // an error.
            if (record == null)
            {
                value = null;
            }
            else
            {
                value = record[property];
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
            if (formula == null)
            {
                // A property without a formula is recorded at the front of the list, and the
                // search ends with success.
                properties.Insert(0, property);
                return true;
            }

            // A property already in the list means a cycle through its formula, which is reported
            // as false.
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
            int offset = scope.CurrentOffset;
            string oldText = expressionSet.Text.Substring(span.Start + offset, span.Length);
            // The target text is Location. When the text at the span differs from it, the span
            // text is swapped for the current Location, and CurrentOffset grows by the length
            // difference for the references after it.
            string newText = property.Location;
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
            return $"[{property.DisplayName}@{property.Context.Id}]";
        }
    }
}
