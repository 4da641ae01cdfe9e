/*
 * Groups filter conditions on one property with OR: the group matches when any child condition
 * matches, and the result is inverted when the operator is negative. Children are added through
 * AddCondition and resolved against the evaluator before each match.
 */
using System.Collections.Generic;
using System.Text;
using static TalroRix.Contexer.Model;

namespace TalroRix.Contexer
{
    public class OrFilterCondition : FilterCondition
    {
        /// <summary>
        /// Child conditions, tested in insertion order.
        /// </summary>
        internal readonly List<FilterCondition> conditions = new List<FilterCondition>();

        /// <summary>
        /// True after NotIN or NotLike is set; the group then reports NotIN.
        /// </summary>
        private bool notIn;

        public OrFilterCondition(Context.Property property, Occasion occasion)
            : base(property.Context, occasion)
        {
            TargetProperty = property;
        }

        /// <summary>
        /// Only IN or NotIN is reported. The setter also stores the normalized value in oper, so
        /// setting NotLike yields NotIN, and any other operator yields IN.
        /// </summary>
        public override ConditionOper Operator
        {
            get
            {
                return notIn ? ConditionOper.NotIN : ConditionOper.IN;
            }
            set
            {
                notIn = (value == ConditionOper.NotIN
                    || value == ConditionOper.NotLike);
                oper = this.Operator;
            }
        }

        /// <summary>
        /// Produces one line per child constraint; setting the property has no effect.
        /// </summary>
        public override string ConstraintString
        {
            get
            {
                StringBuilder sb = new StringBuilder();
                foreach (FilterCondition condition in conditions)
                {
                    sb.AppendLine(condition.ConstraintString);
                }
                return sb.ToString();
            }
            set
            {
            }
        }

        internal override void ResolveConstraints(ExpressionEvaluator evaluator)
        {
            foreach (FilterCondition condition in conditions)
            {
                condition.ResolveConstraints(evaluator);
            }
        }

        /// <summary>
        /// Stops at the first child that matches. An empty group matches nothing, or everything
        /// when negated.
        /// </summary>
        internal override bool Matches(ExpressionEvaluator evaluator)
        {
            ResolveConstraints(evaluator);
            bool ret = false;
            foreach (FilterCondition condition in conditions)
            {
                if (condition.Matches(evaluator))
                {
                    ret = true;
                    break;
                }
            }
            if (notIn)
            {
                return !ret;
            }
            else
            {
                return ret;
            }
        }

        internal void AddCondition(FilterCondition condition)
        {
            conditions.Add(condition);
        }

        /// <summary>
        /// True only when the property equals this group's own and some child reports the same
        /// constraint.
        /// </summary>
        internal override bool IsSameConstraint(Context.Property property, object value, ConditionOper oper)
        {
            if (TargetProperty != property)
            {
                return false;
            }
            foreach (FilterCondition operand in conditions)
            {
                if (operand.IsSameConstraint(property, value, oper))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
