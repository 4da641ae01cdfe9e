namespace TalroRix.Contexer
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// 計算式ツリーの節を表します。
    /// </summary>
    ///
    internal interface Expression2
    {
        /// <summary>
        /// 値を返します。
        /// </summary>
        ///
        CellValue Evaluate(ExpressionEvaluator evaluator, Model.DataTypes expectedType);

        /// <summary>
        /// 参照している項目を取得します。循環参照があれば false を返します。
        /// </summary>
        ///
        bool CollectProperties(List<Context.Property> properties);

        /// <summary>
        /// ビジターを受け入れます。
        /// </summary>
        ///
        void Accept(IExpressionVisitor visitor, ExpressionSet expressionSet);

        /// <summary>
        /// 文字列表現を返します。
        /// </summary>
        ///
        string ToExpressionText();
    }
}
