/*
 * Node that reads a property from the record a fixed number of rows away from the current one, in
 * the view order of the context. The offset is parsed from a constant's text when the node is
 * built. A row outside the view, or a current record that is not in the view, gives null.
 */
namespace TalroRix.Contexer
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// 表示レコードの相対位置にあるデータ項目を表します。
    /// </summary>
    ///
    internal class RelativeRecordExpression : Expression2
    {
        /// <summary>
        /// Property を取得します。
        /// </summary>
        ///
        private Context.Property property;

        /// <summary>
        /// レコードの相対位置を取得します。
        /// </summary>
        ///
        private int relativeOffset;

        /// <summary>
        /// コンストラクタ。
        /// </summary>
        ///
        internal RelativeRecordExpression(IPropertyNode node, ConstantExpression offsetConstant)
        {
            property = node.PropertyTarget;
            // A text that is not an integer leaves the offset at 0, which reads the current record
            // itself.
            int.TryParse(offsetConstant.Text, out relativeOffset);
        }

        /// <summary>
        /// 値を返します。
        /// </summary>
        ///
        public CellValue Evaluate(ExpressionEvaluator evaluator, Model.DataTypes expectedType)
        {
            object value;
            // A ViewIndex of -1 marks a record that is not in the view, so it has no neighbour.
            if (evaluator.CurrentRecord != null && evaluator.CurrentRecord.ViewIndex > -1)
            {
                List<ContextData> records = evaluator.CurrentContext.ViewRecordList;
                // For example, ViewIndex 4 with offset -1 reads row 3, while offset -5 gives -1
                // and a null value.
                int index = evaluator.CurrentRecord.ViewIndex + relativeOffset;
                if (0 <= index && index < records.Count)
                {
                    value = records[index][property];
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
        /// 参照している項目を取得します。
        /// </summary>
        ///
        public bool CollectProperties(List<Context.Property> properties)
        {
            // The property read here is not reported to dependency checks, and visitors skip this
            // node, so renames leave its text as it is.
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
            return ToString();
        }

        /// <summary>
        /// 文字列表現を返します。
        /// </summary>
        ///
        public override System.String ToString()
        {
            // Shows the Id and the offset joined with @; for example, price with offset -1 gives
            // price@-1.
            return $"{property.Id}@{relativeOffset}";
        }
    }
}
