/*
 * An expression set bound to one property, whose data type drives parsing and evaluation. Parse
 * resolves the text at once and turns a failure into a FormatException that carries ErrorMessage.
 * ResolveValue returns a default cell of the property's type when no compiled expression exists.
 * Otherwise it evaluates the expression and converts the result to the property when the value
 * does not match that type.
 */
using System.Windows.Forms;

namespace TalroRix.Contexer
{
    public class PropertyExpressionSet : ExpressionSet
    {
        Context.Property property;

        internal PropertyExpressionSet(string x, Context.Property property)
            : base(x, property.Context.Project, property.Context, property.DataType)
        {
            this.property = property;
        }

        /// <summary>
        /// Takes the project and context from the given context instead of the property's own
        /// context; the data type still comes from the property.
        /// </summary>
        internal PropertyExpressionSet(string x, Context.Property property, Context context)
            : base(x, context.Project, context, property.DataType)
        {
            this.property = property;
        }

        /// <summary>
        /// 項目の計算式を解析します。解析できない式は例外になります。
        /// </summary>
        internal static PropertyExpressionSet Parse(Context.Property property, string text)
        {
            PropertyExpressionSet set = new PropertyExpressionSet(text, property);
            if (!set.Resolve())
            {
                throw new System.FormatException(set.ErrorMessage);
            }
            return set;
        }

        internal CellValue ResolveValue(ExpressionEvaluator dataCarry)
        {
            Model.DataTypes type = property.DataType;
            Expression2 expression = Compiled;

            // 数式が設定されていない場合
            if (expression == null)
            {
                return CellValue.FromDataType(type);
            }

            // 数式が設定されている場合、式を実行する
            CellValue val = expression.Evaluate(dataCarry, type);
            // Conversion runs only on a type mismatch, so a value that already matches is returned
            // as the evaluator produced it.
            if (!Model.IsValueOfType(val.Value, type))
            {
                val.ConvertTo(property);
            }
            return val;
        }

        internal override Model.DataTypes DataType
        {
            get
            {
                return property.DataType;
            }
        }
    }
}
