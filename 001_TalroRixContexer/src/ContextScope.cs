/*
 * Walker that rewrites property references in formula text after a rename. Visit asks each
 * matching node to rewrite itself. The running offset records how far earlier rewrites in the same
 * text have shifted the later positions. A scope targets either one property or every property of
 * a context, and a null context matches every node.
 */
namespace TalroRix.Contexer
{
    /// <summary>
    /// 項目の参照を書き換えるために計算式ツリーを走査するクラスです。
    /// </summary>
    ///
    internal class ContextScope : ProjectExpressionWalker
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
        /// 書き換えによる文字位置のずれを取得します。
        /// </summary>
        ///
        private int offset;

        /// <summary>
        /// コンストラクタ。
        /// </summary>
        ///
        public ContextScope(Context context)
        {
            targetContext = context;
        }

        /// <summary>
        /// コンストラクタ。
        /// </summary>
        ///
        public ContextScope(Context.Property property)
        {
            targetProperty = property;
            targetContext = property.Context;
        }

        /// <summary>
        /// 計算式を走査します。
        /// </summary>
        ///
        internal override void Scan(ExpressionSet expressionSet)
        {
            // An offset belongs to a single text, so it is reset for each formula; carried into
            // the next formula it would misplace every span there.
            offset = 0;
            base.Scan(expressionSet);
        }

        /// <summary>
        /// オフセットを変更します。
        /// </summary>
        ///
        internal void AddOffset(int delta)
        {
            offset += delta;
        }

        /// <summary>
        /// オフセットを取得します。
        /// </summary>
        ///
        public int CurrentOffset
        {
            get
            {
                return offset;
            }
        }

        /// <summary>
        /// 項目の参照を訪問します。
        /// </summary>
        ///
        public override void Visit(IPropertyNode node, ExpressionSet expressionSet)
        {
            // With a property target, targetContext is taken from that property, so references to
            // any other property of the same context are rewritten as well by the check below.
            if (targetProperty != null && node.PropertyTarget == targetProperty)
            {
                node.Rewrite(this, expressionSet);
                return;
            }

            // A null targetContext makes every reference match.
            if (node.PropertyTarget.Context == targetContext || targetContext == null)
            {
                node.Rewrite(this, expressionSet);
            }
        }
    }
}
