/*
 * Expression node for a context or entity name. It keeps only the Id taken at construction and
 * evaluates to that name. It reports no property references, ignores visitors, and prints as the
 * bare name.
 */
namespace TalroRix.Contexer
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// 計算式中のコンテキスト名またはエンティティ名を表します。
    /// </summary>
    ///
    internal class NodeContext : Expression2
    {
        /// <summary>
        /// コンテキストまたはエンティティの名前を取得します。
        /// </summary>
        ///
        private readonly string name;

        /// <summary>
        /// コンストラクタ。
        /// </summary>
        ///
        internal NodeContext(Context context)
        {
            // Only the id string is copied, so the node does not follow later changes to the
            // context.
            name = context.Id;
        }

        /// <summary>
        /// コンストラクタ。
        /// </summary>
        ///
        internal NodeContext(Entity entity)
        {
            name = entity.Id;
        }

        /// <summary>
        /// 値を返します。
        /// </summary>
        ///
        public CellValue Evaluate(ExpressionEvaluator evaluator, Model.DataTypes expectedType)
        {
            // 名前を値とし、関数の引数では CellValue.GetValue がプロジェクトから引き当てる
            if (expectedType == Model.DataTypes.Literal)
            {
                // When a literal is expected, the name is typed as Literal; otherwise FromValue
                // chooses the type.
                return CellValue.FromValue(name, Model.DataTypes.Literal);
            }

            return CellValue.FromValue(name);
        }

        /// <summary>
        /// 参照している項目を取得します。
        /// </summary>
        ///
        public bool CollectProperties(List<Context.Property> properties)
        {
            // Adds nothing to the list and still returns true.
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
            // Both text forms are the bare name; a null name prints as an empty string.
            return ToString();
        }

        /// <summary>
        /// 文字列表現を返します。
        /// </summary>
        ///
        public override System.String ToString()
        {
            return $"{name}";
        }
    }
}
