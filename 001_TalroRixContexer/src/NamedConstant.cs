/*
 * Constant whose text is a property name, looked up in the evaluator's current context when it is
 * evaluated. The result is that property's value on the current record, or a null value typed as
 * the property when there is no record.
 */
namespace TalroRix.Contexer
{
    /// <summary>
    /// 名前で項目を参照する定数を表します。
    /// </summary>
    ///
    internal class NamedConstant : ConstantExpression
    {
        /// <summary>
        /// コンストラクタ。
        /// </summary>
        ///
        internal NamedConstant(string text, Model.DataTypes dataType)
            : base(text, Model.DataTypes.Literal)
        {
        }

        /// <summary>
        /// 値を返します。
        /// </summary>
        ///
        public override CellValue Evaluate(ExpressionEvaluator evaluator, Model.DataTypes expectedType)
        {
            // With no context the name cannot be resolved, so it is reported as an unknown
            // constant.
            if (evaluator.CurrentContext == null)
            {
                return CellValue.FromError("CTV-E", text + "という定数はありません。", this);
            }

            Context.Property property = evaluator.CurrentContext.GetProperty(text);
            if (property == null)
            {
                // A name that is not a property of the current context gives a CTV-E error naming
                // it.
                return CellValue.FromError("CTV-E", text + "という項目が定義されていません。", this);
            }

            ContextData record = evaluator.CurrentRecord;
            object value;
            if (record == null)
            {
                // Without a record the value is null, but it is still typed as the property.
                value = null;
            }
            else
            {
                value = record[property];
            }

            return CellValue.FromValue(value, property.DataType);
        }
    }
}
