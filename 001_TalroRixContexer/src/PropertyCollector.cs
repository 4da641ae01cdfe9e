/*
 * Walker that collects the declarations whose formulas mention a given property, or any property
 * of a given context. Run Walk, then read Collected. A declaration is added once for each matching
 * reference, so it can appear several times.
 */
namespace TalroRix.Contexer
{
    using System.Collections.Generic;

    /// <summary>
    /// 項目を参照している宣言を集めるために計算式ツリーを走査するクラスです。
    /// </summary>
    ///
    internal class PropertyCollector : ProjectExpressionWalker
    {
        /// <summary>
        /// Context を取得します。
        /// </summary>
        ///
        private Context targetContext;

        /// <summary>
        /// Property を取得します。
        /// </summary>
        ///
        private Context.Property targetProperty;

        /// <summary>
        /// 参照している宣言のリストを取得します。
        /// </summary>
        ///
        private List<IContexerDeclaration> declarations = new List<IContexerDeclaration>();

        /// <summary>
        /// コンストラクタ。
        /// </summary>
        ///
        public PropertyCollector(Context context)
        {
            targetContext = context;
        }

        /// <summary>
        /// コンストラクタ。
        /// </summary>
        ///
        public PropertyCollector(Context.Property property)
        {
            targetProperty = property;
        }

        /// <summary>
        /// 参照している宣言のリストを取得します。
        /// </summary>
        ///
        public List<IContexerDeclaration> Collected
        {
            get
            {
                return declarations;
            }
        }

        /// <summary>
        /// 項目の参照を訪問します。
        /// </summary>
        ///
        public override void Visit(IPropertyNode node, ExpressionSet expressionSet)
        {
            // Each constructor leaves the other target null, so the first test serves the property
            // form and the second serves the context form.
            if (node.PropertyTarget == targetProperty)
            {
                declarations.Add(currentDeclaration);
                return;
            }

            if (node.PropertyTarget.Context == targetContext)
            {
                declarations.Add(currentDeclaration);
            }
        }
    }
}
