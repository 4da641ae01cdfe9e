/*
 * Node for a project parameter written by name in a formula. Evaluate fetches the parameter from
 * the evaluator's current project and always types the result as String. It depends on no property
 * and visitors skip it, so renames never change its text.
 */
namespace TalroRix.Contexer
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// プロジェクトのパラメーターを表します。
    /// </summary>
    ///
    internal class ParameterReference : Expression2
    {
        /// <summary>
        /// パラメータ名を取得します。
        /// </summary>
        ///
        private string parameterName;

        /// <summary>
        /// コンストラクタ。
        /// </summary>
        ///
        internal ParameterReference(string parameterName)
        {
            this.parameterName = parameterName;
        }

        /// <summary>
        /// 値を返します。
        /// </summary>
        ///
        public CellValue Evaluate(ExpressionEvaluator evaluator, Model.DataTypes expectedType)
        {
            // The evaluator must supply a current project, since it is read directly. The expected
            // type is not used, so a parameter is never typed as anything other than String.
            return CellValue.FromValue(evaluator.CurrentProject.GetParameter(parameterName), Model.DataTypes.String);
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
            return ToString();
        }

        /// <summary>
        /// 文字列表現を返します。
        /// </summary>
        ///
        public override System.String ToString()
        {
            // The parameter is written back as its bare name.
            return $"{parameterName}";
        }
    }
}
