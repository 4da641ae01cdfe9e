/*
 * Base for visitors that go through every formula in a project: property formulas and conditions,
 * expression parameters of certain user actions, and expression values in relation
 * correspondences. Before scanning each one it sets currentDeclaration to the owner, so Visit
 * overrides know which property, command or relation a reference belongs to. Scan hands the
 * expression set to its own Accept. Traverse calls a node's Accept with this walker, so a binary
 * node passes the walk on to both of its operands, left then right, and each property reference
 * node calls Visit.
 */
namespace TalroRix.Contexer
{
    using System;

    /// <summary>
    /// プロジェクトにある計算式ツリーを走査するクラスです。
    /// </summary>
    ///
    internal abstract class ProjectExpressionWalker : IExpressionVisitor
    {
        /// <summary>
        /// 走査中の宣言を取得します。
        /// </summary>
        ///
        protected IContexerDeclaration currentDeclaration;

        /// <summary>
        /// コンストラクタ。
        /// </summary>
        ///
        public ProjectExpressionWalker()
        {
        }

        /// <summary>
        /// プロジェクトのすべての計算式を走査します。
        /// </summary>
        ///
        internal void Walk(Project project)
        {
            foreach (Context context in project.ContextClassList)
            {
                foreach (Context.Property property in context.PropertyList)
                {
                    // The declaration is set before checking for anything to scan, so it also
                    // changes for properties with no formula or condition.
                    currentDeclaration = property;
                    if (property.Formula != null)
                    {
                        Scan(property.Formula);
                    }

                    if (property.Condition != null)
                    {
                        Scan(property.Condition);
                    }
                }
            }

            foreach (UserCommand command in project.userCommands)
            {
                // Every action of a command reports the command itself as its declaration.
                currentDeclaration = command;
                foreach (UserAction action in command.ActionList)
                {
                    UserAction.ActionTypes actionType = action.Info.Type;
                    // Only CallIf, InquireOldData and NotExists actions are searched for
                    // expression parameters, and other action types are skipped.
                    if (actionType == UserAction.ActionTypes.CallIf || actionType == UserAction.ActionTypes.InquireOldData || actionType == UserAction.ActionTypes.NotExists)
                    {
                        foreach (IUserActionParameter parameter in action.ActionParameters)
                        {
                            if (parameter is ExpressionParameter)
                            {
                                ExpressionParameter expressionParameter = (ExpressionParameter)parameter;
                                Scan(expressionParameter.Expressions);
                            }
                        }
                    }
                }
            }

            foreach (Context.Relation relation in project.contextRelations)
            {
                currentDeclaration = relation;
                foreach (Context.Relation.Correspondence correspondence in relation.KeyCorrespondences)
                {
                    // Only correspondences whose away value is an expression and that have an
                    // expression set are scanned, key correspondences first and then value
                    // correspondences.
                    if (correspondence.AwayValueType == Context.Relation.ValueType.Expression && correspondence.ValueExprSet != null)
                    {
                        Scan(correspondence.ValueExprSet);
                    }
                }

                foreach (Context.Relation.Correspondence correspondence in relation.ValueCorrespondences)
                {
                    if (correspondence.AwayValueType == Context.Relation.ValueType.Expression && correspondence.ValueExprSet != null)
                    {
                        Scan(correspondence.ValueExprSet);
                    }
                }
            }
        }

        /// <summary>
        /// 計算式を走査します。
        /// </summary>
        ///
        internal virtual void Scan(ExpressionSet expressionSet)
        {
            expressionSet.Accept(this);
        }

        /// <summary>
        /// 式を走査します。
        /// </summary>
        ///
        public void Traverse(Expression2 expression, ExpressionSet expressionSet)
        {
            expression.Accept(this, expressionSet);
        }

        /// <summary>
        /// 項目の参照を訪問します。
        /// </summary>
        ///
        public abstract void Visit(IPropertyNode node, ExpressionSet expressionSet);
    }
}
