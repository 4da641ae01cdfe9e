/*
 * Evaluates an operator with two operands. It evaluates the left operand and then the right,
 * chooses a result data type from the two operand types and the expected type, and passes the
 * values on. Arithmetic and concatenation go to AggregateCalculator and comparisons go to
 * Model.EvaluateCondition. A failed operand or an exception during the operation comes back as a
 * failed CellValue instead of being thrown. Visitors, dependency collection and text output all
 * recurse into both operands, left first.
 */
namespace TalroRix.Contexer
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// 二項演算子の値を表します。
    /// </summary>
    ///
    internal class BinaryExpression : Expression2
    {
        /// <summary>
        /// 左辺式を取得します。
        /// </summary>
        ///
        private Expression2 left;

        /// <summary>
        /// 右辺式を取得します。
        /// </summary>
        ///
        private Expression2 right;

        /// <summary>
        /// 演算子を取得します。
        /// </summary>
        ///
        private OperatorKind operatorKind;

        /// <summary>
        /// コンストラクタ。
        /// </summary>
        ///
        internal BinaryExpression(Expression2 left, Expression2 right, OperatorKind operatorKind)
        {
            this.operatorKind = operatorKind;
            this.left = left;
            this.right = right;
        }

        /// <summary>
        /// 値を返します。
        /// </summary>
        ///
        public CellValue Evaluate(ExpressionEvaluator evaluator, Model.DataTypes expectedType)
        {
            CellValue leftResult;
            object leftValue;
            if (left != null)
            {
                // The left operand is evaluated first and a failure is returned at once, so the
                // right operand is then not evaluated and the left error is the one reported.
                leftResult = left.Evaluate(evaluator, expectedType);
                if (!leftResult.Succeeded)
                {
                    return leftResult;
                }
                leftValue = leftResult.Value;
            }
            else
            {
                // A missing operand acts as a null value of type Integer.
                leftResult = CellValue.FromDataType(Model.DataTypes.Integer);
                leftValue = null;
            }

            CellValue rightResult;
            object rightValue;
            if (right != null)
            {
                rightResult = right.Evaluate(evaluator, expectedType);
                if (!rightResult.Succeeded)
                {
                    return rightResult;
                }
                rightValue = rightResult.Value;
            }
            else
            {
                rightResult = CellValue.FromDataType(Model.DataTypes.Integer);
                rightValue = null;
            }

            Model.DataTypes leftType = leftResult.DataType;
            Model.DataTypes rightType = rightResult.DataType;
            bool leftIsNull = Model.IsNull(leftValue);
            bool rightIsNull = Model.IsNull(rightValue);
            Model.DataTypes resultType = ResolveResultType(leftType, rightType, expectedType);
            // When both operands are null the result is an empty String value, whatever the
            // operator.
            if (leftIsNull)
            {
                if (rightIsNull)
                {
                    return CellValue.FromDataType(Model.DataTypes.String);
                }
                leftType = rightType;
            }
            else if (rightIsNull)
            {
                rightType = leftType;
            }

            if (leftType == Model.DataTypes.DateTime && Model.IsSimpleType(rightType))
            {
                rightType = Model.DataTypes.TimeSpan;
            }

            CellValue result;
            try
            {
                // The arithmetic operators use the resolved type. The comparisons ignore it and
                // produce a Boolean. Concatenation passes String as the type to AddValues,
                // whatever the operand types are.
                switch (operatorKind)
                {
                    case OperatorKind.ADD:
                        result = AggregateCalculator.AddValues(resultType, leftValue, rightValue, this);
                        break;
                    case OperatorKind.SUB:
                        result = AggregateCalculator.SubtractValues(resultType, leftValue, rightValue, this);
                        break;
                    case OperatorKind.MUL:
                        result = AggregateCalculator.MultiplyValues(resultType, leftValue, rightValue, this);
                        break;
                    case OperatorKind.DIV:
                        result = AggregateCalculator.DivideValues(resultType, leftValue, rightValue, this);
                        break;
                    case OperatorKind.POW:
                        result = AggregateCalculator.PowerValues(resultType, leftValue, rightValue, this);
                        break;
                    case OperatorKind.EQ:
                        result = CellValue.FromValue(Model.EvaluateCondition(leftValue, rightValue, ConditionOper.EQ, false), Model.DataTypes.Boolean);
                        break;
                    case OperatorKind.NE:
                        result = CellValue.FromValue(Model.EvaluateCondition(leftValue, rightValue, ConditionOper.NE, false), Model.DataTypes.Boolean);
                        break;
                    case OperatorKind.GT:
                        result = CellValue.FromValue(Model.EvaluateCondition(leftValue, rightValue, ConditionOper.GT, false), Model.DataTypes.Boolean);
                        break;
                    case OperatorKind.GE:
                        result = CellValue.FromValue(Model.EvaluateCondition(leftValue, rightValue, ConditionOper.GE, false), Model.DataTypes.Boolean);
                        break;
                    case OperatorKind.LT:
                        result = CellValue.FromValue(Model.EvaluateCondition(leftValue, rightValue, ConditionOper.LT, false), Model.DataTypes.Boolean);
                        break;
                    case OperatorKind.LE:
                        result = CellValue.FromValue(Model.EvaluateCondition(leftValue, rightValue, ConditionOper.LE, false), Model.DataTypes.Boolean);
                        break;
                    case OperatorKind.CON:
                        result = AggregateCalculator.AddValues(Model.DataTypes.String, leftValue, rightValue, this);
                        break;
                    default:
                        // An operator kind not listed gives an empty value of the expected type.
                        result = CellValue.FromDataType(expectedType);
                        break;
                }
            }
            catch (System.Exception ex)
            {
                // The exception message is also stored on the current record when there is one, so
                // the error shows on that record as well as in the returned error value.
                if (evaluator.CurrentRecord != null)
                {
                    evaluator.CurrentRecord.ErrorDetail = ex.Message;
                }

                return CellValue.FromError("CTV-X", ex.Message, this);
            }

            return result;
        }

        /// <summary>
        /// 参照している項目を取得します。
        /// </summary>
        ///
        public bool CollectProperties(List<Context.Property> properties)
        {
            // Each side starts from its own copy of the caller's list, so a property reached
            // through the left operand is not taken as a cycle on the right.
            List<Context.Property> leftProperties = new List<Context.Property>(properties);
            List<Context.Property> rightProperties = new List<Context.Property>(properties);
            int originalCount = properties.Count;
            // A cycle found on the left makes the whole expression fail, and the right side is not
            // examined.
            if (!left.CollectProperties(leftProperties))
            {
                return false;
            }

            // Entries past the caller's current length are appended to the caller's list.
            for (int index = properties.Count; index < leftProperties.Count; index++)
            {
                properties.Add(leftProperties[index]);
            }

            if (!right.CollectProperties(rightProperties))
            {
                return false;
            }

            // The copy starts at the original count of the caller's list, so every entry the right
            // side added is taken.
            for (int index = originalCount; index < rightProperties.Count; index++)
            {
                properties.Add(rightProperties[index]);
            }

            return true;
        }

        /// <summary>
        /// ビジターを受け入れます。
        /// </summary>
        ///
        public void Accept(IExpressionVisitor visitor, ExpressionSet expressionSet)
        {
            // Visitors reach the left operand's nodes before the right's, matching the order in
            // which the two appear in the expression text.
            left.Accept(visitor, expressionSet);
            right.Accept(visitor, expressionSet);
        }

        /// <summary>
        /// 値の型を解析します。
        /// </summary>
        ///
        private Model.DataTypes ResolveResultType(Model.DataTypes leftType, Model.DataTypes rightType, Model.DataTypes expectedType)
        {
            // The checks run in a fixed priority. DateTime minus DateTime gives TimeSpan, and
            // equal types keep their type. A DateTime left side with a numeric or TimeSpan right
            // side stays DateTime. String wins only when String is expected. After that, TimeSpan,
            // Decimal and Double win in that order, and otherwise the expected type is used.
            if (leftType == Model.DataTypes.DateTime && rightType == Model.DataTypes.DateTime && operatorKind == OperatorKind.SUB)
            {
                return Model.DataTypes.TimeSpan;
            }

            if (leftType == rightType)
            {
                return leftType;
            }

            if (leftType == Model.DataTypes.DateTime)
            {
                // For example, DateTime plus TimeSpan gives DateTime. TimeSpan plus DateTime falls
                // through to the TimeSpan rule below, because only a DateTime on the left is
                // checked here.
                if (Model.IsNumericType(rightType) || rightType == Model.DataTypes.TimeSpan)
                {
                    return Model.DataTypes.DateTime;
                }
            }

            if (expectedType == Model.DataTypes.String)
            {
                if (leftType == Model.DataTypes.String || rightType == Model.DataTypes.String)
                {
                    return Model.DataTypes.String;
                }
            }

            if (leftType == Model.DataTypes.TimeSpan || rightType == Model.DataTypes.TimeSpan)
            {
                return Model.DataTypes.TimeSpan;
            }

            // Decimal is checked before Double, so Decimal with Double gives Decimal. A pair such
            // as String with Double gives Double when String is not expected.
            if (leftType == Model.DataTypes.Decimal || rightType == Model.DataTypes.Decimal)
            {
                return Model.DataTypes.Decimal;
            }

            if (leftType == Model.DataTypes.Double || rightType == Model.DataTypes.Double)
            {
                return Model.DataTypes.Double;
            }

            // This is reached for distinct types that none of the rules above cover, such as
            // String with Integer when String is not expected.
            return expectedType;
        }

        /// <summary>
        /// 文字列表現を返します。
        /// </summary>
        ///
        public System.String ToExpressionText()
        {
            string symbol;
            switch (operatorKind)
            {
                case OperatorKind.ADD:
                    symbol = "+";
                    break;

                case OperatorKind.SUB:
                    symbol = "-";
                    break;

                case OperatorKind.MUL:
                    symbol = "*";
                    break;

                case OperatorKind.DIV:
                    symbol = "/";
                    break;

                case OperatorKind.POW:
                    symbol = "^";
                    break;

                case OperatorKind.EQ:
                    symbol = "=";
                    break;

                case OperatorKind.NE:
                    symbol = "<>";
                    break;

                case OperatorKind.GT:
                    symbol = ">";
                    break;

                case OperatorKind.GE:
                    symbol = ">=";
                    break;

                case OperatorKind.LT:
                    symbol = "<";
                    break;

                case OperatorKind.LE:
                    symbol = "<=";
                    break;

                case OperatorKind.CON:
                    symbol = "&";
                    break;

                default:
                    symbol = "?";
                    break;
            }

            // Operands are written with no spaces or parentheses around them, and an unknown
            // operator shows as a question mark.
            return $"{left.ToExpressionText()}{symbol}{right.ToExpressionText()}";
        }

        /// <summary>
        /// 文字列表現を返します。
        /// </summary>
        ///
        public override System.String ToString()
        {
            return $"{ToExpressionText()} ({GetType().Name})";
        }
    }
}
