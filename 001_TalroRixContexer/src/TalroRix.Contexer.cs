/*
 * Performs typed arithmetic and aggregation on loosely typed cell values, converting both operands
 * to the requested Model.DataTypes before combining them. Each binary operation (add, subtract,
 * multiply, divide, power) returns a CellValue: a converted result, the empty value of the type,
 * or an error carrying a code and the originating BinaryExpression. ApplyAggregate folds one value
 * at a time into a running result through AddValues, DivideValues, MaxValue or MinValue, so
 * callers pass the previous return back in as current. Aggregate kinds also convert between enum,
 * short code and display label, and two helpers start a recalculation walk over a project.
 */
namespace TalroRix.Contexer
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Globalization;

    /// <summary>
    /// The class has no instance state; the only mutable static is weekCulture, which
    /// GetCalendarWeek fills on its first call.
    /// </summary>
    internal static class AggregateCalculator
    {
        /// <summary>
        /// A blank entry followed by the six display labels that AggregateToLabel returns, filled
        /// once in the static constructor.
        /// </summary>
        public static readonly string[] AggregateLabels;
        /// <summary>
        /// The same message text also appears inline in the error paths below.
        /// </summary>
        private const string ConversionErrorMessage = "値が変換できないため計算できません。";
        /// <summary>
        /// Captured from CultureInfo.CurrentCulture on the first GetCalendarWeek call and reused
        /// afterwards, so later changes to the thread's culture do not change week numbers.
        /// </summary>
        private static CultureInfo weekCulture;

        static AggregateCalculator()
        {
            AggregateLabels = new string[] { "", "合計", "平均", "最小値", "最大値", "初値", "終値" };
        }

        /// <summary>
        /// Accepts either the short code produced by AggregateToCode or the label produced by
        /// AggregateToLabel, so both forms read back to the same kind. Empty text gives None. Null
        /// or any unrecognised text matches no case and falls through to Sum, so "Total" parses as
        /// Sum.
        /// </summary>
        public static AggregateKind ParseAggregate(string text)
        {
            switch (text)
            {
                case "":
                {
                    return AggregateKind.None;
                }
                
                case "Sum":
                case "合計":
                {
                    return AggregateKind.Sum;
                }
                
                case "Ave":
                case "平均":
                {
                    return AggregateKind.Average;
                }
                
                case "Min":
                case "最小値":
                {
                    return AggregateKind.Minimum;
                }
                
                case "Max":
                case "最大値":
                {
                    return AggregateKind.Maximum;
                }
                
                // "New" and "Old" are the codes for the last and first value, matching what
                // AggregateToCode writes.
                case "New":
                case "終値":
                {
                    return AggregateKind.Last;
                }
                
                case "Old":
                case "初値":
                {
                    return AggregateKind.First;
                }
            }
            // Fallback for unknown text, including null, which no string case matches.
            return AggregateKind.Sum;
        }

        /// <summary>
        /// Inverse of the code branch of ParseAggregate. None, and any kind without a case such as
        /// FIRST_HAS_VALUE, gives an empty string, which ParseAggregate reads back as None.
        /// </summary>
        public static string AggregateToCode(AggregateKind kind)
        {
            switch (kind)
            {
                case AggregateKind.Sum:
                {
                    return "Sum";
                }
                
                case AggregateKind.Average:
                {
                    return "Ave";
                }
                
                case AggregateKind.Minimum:
                {
                    return "Min";
                }
                
                case AggregateKind.Maximum:
                {
                    return "Max";
                }
                
                case AggregateKind.Last:
                {
                    return "New";
                }
                
                case AggregateKind.First:
                {
                    return "Old";
                }
            }
            return "";
        }

        /// <summary>
        /// Gives the label form that ParseAggregate also accepts; kinds without a case give an
        /// empty string.
        /// </summary>
        public static string AggregateToLabel(AggregateKind kind)
        {
            switch (kind)
            {
                case AggregateKind.Sum:
                {
                    return "合計";
                }
                
                case AggregateKind.Average:
                {
                    return "平均";
                }
                
                case AggregateKind.Minimum:
                {
                    return "最小値";
                }
                
                case AggregateKind.Maximum:
                {
                    return "最大値";
                }
                
                case AggregateKind.Last:
                {
                    return "終値";
                }
                
                case AggregateKind.First:
                {
                    return "初値";
                }
            }
            return "";
        }

        /// <summary>
        /// Returns whatever CollectProperties reports for the expression. The list it fills is
        /// local and dropped, so only the boolean leaves this method.
        /// </summary>
        internal static bool CheckAgainstEmptyProperties(Expression2 expression)
        {
            List<Context.Property> properties;
            bool result;
            properties = new List<Context.Property>();
            result = expression.CollectProperties(properties);
            return result;
        }

        /// <summary>
        /// Folds one value into a running aggregate and returns the new running value; the caller
        /// feeds that result back as current for the next item, starting from a null current. Sum
        /// and plain Average use the throwing AddValues overload, so a value that cannot be
        /// converted raises an exception instead of yielding an error CellValue. Kinds without a
        /// case, None included, return current unchanged.
        /// </summary>
        internal static object ApplyAggregate(object current, object value, AggregateKind kind, Model.DataTypes dataType, bool divideByTwo)
        {
            switch (kind)
            {
                case AggregateKind.Sum:
                {
                    current = AddValues(dataType, current, value);
                    break;
                }
                
                case AggregateKind.Average:
                {
                    // With divideByTwo each new value is averaged with the running value, not with
                    // all earlier items: 10, then 20 gives 15, then 30 gives (15 + 30) / 2 = 22.5
                    // for a Double column, rather than the plain mean 20.
                    if (divideByTwo)
                    {
                        // A null running value is taken as the new value itself by AddValues. So
                        // the first item is kept as is, without halving. For example, 10 gives 10.
                        if (Model.IsNull(current))
                        {
                            current = AddValues(dataType, current, value);
                            break;
                        }
                        // DivideValues gets no expression here, and its Value is taken without
                        // checking Succeeded.
                        current = DivideValues(dataType, AddValues(dataType, current, value), 2, null).Value;
                        break;
                    }
                    // Without divideByTwo only the running sum is kept in current.
                    current = AddValues(dataType, current, value);
                    break;
                }
                
                case AggregateKind.Maximum:
                {
                    // MaxValue and MinValue return the other side when one side is null, so the
                    // first item of a non-Boolean column seeds the result.
                    current = MaxValue(dataType, current, value);
                    break;
                }
                
                case AggregateKind.Minimum:
                {
                    current = MinValue(dataType, current, value);
                    break;
                }
                
                case AggregateKind.Last:
                {
                    // Last keeps the latest non-null value, so a trailing null does not erase an
                    // earlier value.
                    if (!Model.IsNull(value))
                    {
                        current = value;
                    }
                    break;
                }
                
                case AggregateKind.First:
                {
                    // First takes the incoming value only while current is still null; a null
                    // value leaves it null, so the first non-null item wins.
                    if (Model.IsNull(current))
                    {
                        current = value;
                    }
                    break;
                }
            }
            return current;
        }

        /// <summary>
        /// Throwing wrapper around the CellValue overload, used by ApplyAggregate. It passes no
        /// expression, so the Exception message carries only the error text.
        /// </summary>
        internal static object AddValues(Model.DataTypes dataType, object left, object right)
        {
            CellValue result;
            result = AddValues(dataType, left, right, null);
            if (!result.Succeeded)
            {
                throw new Exception(result.ErrorMessage);
            }
            return result.Value;
        }

        /// <summary>
        /// Adds two values as dataType. Null handling comes first: two DBNull values convert DBNull
        /// itself, two nulls give the empty value of the type, and a single null returns the other
        /// side converted, with a CTV-17 error if that conversion fails. A null left with the List
        /// type starts an empty list instead, so the right side is appended to it below.
        /// </summary>
        internal static CellValue AddValues(Model.DataTypes dataType, object left, object right, BinaryExpression expression)
        {
            List<object> list;
            // Checked before the Model.IsNull tests so that two DBNull operands are converted as
            // DBNull rather than reaching the two-null branch.
            if (((left is DBNull) && (right is DBNull)))
            {
                return ToResult(DBNull.Value, dataType);
            }
            if (Model.IsNull(left))
            {
                if (Model.IsNull(right))
                {
                    return CellValue.FromDataType(dataType);
                }
                // Only the List type continues with a null left, so null + [1,2] gives [1,2]
                // through the List case.
                if (dataType == Model.DataTypes.List)
                {
                    left = new List<object>();
                }
                else
                {
                    return ToResult(right, dataType, expression);
                }
            }
            else if (Model.IsNull(right))
            {
                return ToResult(left, dataType, expression);
            }
            // Each case converts both sides and combines them. If either conversion fails the case
            // breaks out, and the method returns a CTV-13 error describing both values.
            switch (dataType)
            {
                case Model.DataTypes.DateTime:
                {
                    DateTime date;
                    TimeSpan span;
                    // The right side is read as a span through TryCastTimeSpanDays and added to
                    // the date.
                    if (((Model.TryCastDateTime(left, out date) && Model.TryCastTimeSpanDays(right, out span))))
                    {
                        return ToResult((date + span), dataType);
                    }
                    break;
                }
                
                case Model.DataTypes.TimeSpan:
                {
                    TimeSpan leftSpan;
                    TimeSpan rightSpan;
                    if (((Model.TryCastTimeSpan(left, out leftSpan) && Model.TryCastTimeSpan(right, out rightSpan))))
                    {
                        return ToResult((leftSpan + rightSpan), dataType);
                    }
                    break;
                }
                
                case Model.DataTypes.String:
                {
                    string leftText;
                    string rightText;
                    leftText = Model.CastString(left);
                    rightText = Model.CastString(right);
                    // String addition concatenates. CastString is used rather than a Try form, so
                    // this case never falls through to the conversion error.
                    return ToResult((leftText + rightText), dataType);
                }
                
                case Model.DataTypes.Boolean:
                {
                    bool leftFlag;
                    bool rightFlag;
                    if (((Model.TryCastBoolean(left, out leftFlag) && Model.TryCastBoolean(right, out rightFlag))))
                    {
                        // Boolean addition is a logical OR: true + false gives true, false + false
                        // gives false.
                        return ToResult((leftFlag | rightFlag), dataType);
                    }
                    break;
                }
                
                case Model.DataTypes.Decimal:
                {
                    decimal leftDecimal;
                    decimal rightDecimal;
                    if (((Model.TryCastDecimal(left, out leftDecimal) && Model.TryCastDecimal(right, out rightDecimal))))
                    {
                        return ToResult((leftDecimal + rightDecimal), dataType);
                    }
                    break;
                }
                
                case Model.DataTypes.Double:
                {
                    double leftDouble;
                    double rightDouble;
                    if (((Model.TryCastDouble(left, out leftDouble) && Model.TryCastDouble(right, out rightDouble))))
                    {
                        return ToResult((leftDouble + rightDouble), dataType);
                    }
                    break;
                }
                
                case Model.DataTypes.Integer:
                {
                    int leftInt;
                    int rightInt;
                    if (((Model.TryCastInt(left, out leftInt) && Model.TryCastInt(right, out rightInt))))
                    {
                        return ToResult((leftInt + rightInt), dataType);
                    }
                    break;
                }
                
                // A left value that is already a List<object> is appended to directly, so the
                // caller's list object is changed in place. Any other IList is copied into a new
                // list, and a scalar left starts a one-element list. A list on the right is
                // flattened one level, so [1,2] + [3,4] gives [1,2,3,4], while a scalar right is
                // appended as one item.
                case Model.DataTypes.List:
                {
                    if ((left is List<object>))
                    {
                        list = (left as List<object>);
                    }
                    else if (Model.IsList(left))
                    {
                        IList sourceList;
                        sourceList = ((IList)(left));
                        list = new List<object>(sourceList.Count);
                        foreach (object item in sourceList)
                        {
                            list.Add(item);
                        }
                    }
                    else
                    {
                        list = new List<object>();
                        list.Add(left);
                    }
                    if (Model.IsList(right))
                    {
                        foreach (object item in ((IList)(right)))
                        {
                            list.Add(item);
                        }
                    }
                    else
                    {
                        list.Add(right);
                    }
                    return ToResult(list, dataType);
                }
                
                default:
                {
                    // Types without a case give the empty value of the type rather than an error.
                    return CellValue.FromDataType(dataType);
                }
            }
            // Reached only when a case's conversion failed.
            return CellValue.FromError("CTV-13", (("値が変換できないため計算できません。:" + Model.DescribeValue(left)) + ("," + Model.DescribeValue(right))), expression);
        }

        /// <summary>
        /// Removes only the first match of part: "abcabc" minus "bc" gives "aabc". When part is
        /// absent the text is returned unchanged. string.IndexOf(string) compares using the current
        /// culture, and an empty part is found at index 0, which also leaves the text unchanged.
        /// </summary>
        internal static string RemoveFirstOccurrence(string text, string part)
        {
            int index;
            index = text.IndexOf(part);
            if ((index < 0))
            {
                return text;
            }
            return (text.Substring(0, index) + text.Substring((index + part.Length)));
        }

        /// <summary>
        /// Subtracts right from left as dataType, with the same DBNull and two-null rules as
        /// AddValues. A null left turns the operation into a unary form of the right side, and
        /// failed conversions end in a CTV-14 error.
        /// </summary>
        internal static CellValue SubtractValues(Model.DataTypes dataType, object left, object right, BinaryExpression expression)
        {
            if (((left is DBNull) && (right is DBNull)))
            {
                return ToResult(DBNull.Value, dataType);
            }
            if (Model.IsNull(left))
            {
                if (Model.IsNull(right))
                {
                    return CellValue.FromDataType(dataType);
                }
                // With no left operand each type has its own unary meaning: a date becomes the
                // date of Model.CurrentTime minus the span, a span, decimal, double or integer is
                // negated, a string is returned as is, and a Boolean is inverted. Types without a
                // case here fall through to the second switch, whose default gives the empty
                // value.
                switch (dataType)
                {
                    case Model.DataTypes.DateTime:
                    {
                        TimeSpan span;
                        if (Model.TryCastTimeSpanDays(right, out span))
                        {
                            return ToResult((Model.CurrentTime.Date - span), dataType);
                        }
                        return CellValue.FromError("CTV-14", "値が変換できないため計算できません。", expression);
                    }
                    
                    case Model.DataTypes.TimeSpan:
                    {
                        TimeSpan span;
                        if (Model.TryCastTimeSpan(right, out span))
                        {
                            return ToResult(-Model.CastTimeSpan(right), dataType);
                        }
                        return CellValue.FromError("CTV-14", "値が変換できないため計算できません。", expression);
                    }
                    
                    case Model.DataTypes.String:
                    {
                        return ToResult(Model.CastString(right), dataType, expression);
                    }
                    
                    case Model.DataTypes.Boolean:
                    {
                        return ToResult(!Model.CastBoolean(right), dataType, expression);
                    }
                    
                    case Model.DataTypes.Decimal:
                    {
                        return ToResult(-Model.CastDecimal(right), dataType, expression);
                    }
                    
                    case Model.DataTypes.Double:
                    {
                        return ToResult(-Model.CastDouble(right), dataType, expression);
                    }
                    
                    case Model.DataTypes.Integer:
                    {
                        return ToResult(-Model.CastInt(right), dataType, expression);
                    }
                }
            }
            else if (Model.IsNull(right))
            {
                return ToResult(left, dataType, expression);
            }
            // Both operands are present from here on.
            switch (dataType)
            {
                case Model.DataTypes.DateTime:
                {
                    DateTime date;
                    TimeSpan span;
                    if (((Model.TryCastDateTime(left, out date) && Model.TryCastTimeSpanDays(right, out span))))
                    {
                        return ToResult((date - span), dataType);
                    }
                    break;
                }
                
                case Model.DataTypes.TimeSpan:
                {
                    TimeSpan leftSpan;
                    TimeSpan rightSpan;
                    // Two DateTime operands with the TimeSpan type give the time between them:
                    // 10:00 minus 08:30 on the same day gives 1:30. Otherwise both sides are read
                    // as spans and subtracted.
                    if ((((left is DateTime) && (right is DateTime))))
                    {
                        DateTime leftDate;
                        DateTime rightDate;
                        if (((Model.TryCastDateTime(left, out leftDate) && Model.TryCastDateTime(right, out rightDate))))
                        {
                            return ToResult(leftDate.Subtract(rightDate), dataType);
                        }
                    }
                    else
                    {
                        if (((Model.TryCastTimeSpan(left, out leftSpan) && Model.TryCastTimeSpan(right, out rightSpan))))
                        {
                            return ToResult((leftSpan - rightSpan), dataType);
                        }
                    }
                    break;
                }
                
                case Model.DataTypes.String:
                {
                    string leftText;
                    string rightText;
                    leftText = Model.CastString(left);
                    rightText = Model.CastString(right);
                    // String subtraction deletes the first occurrence of the right text from the
                    // left text.
                    return ToResult(RemoveFirstOccurrence(leftText, rightText), dataType);
                }
                
                case Model.DataTypes.Boolean:
                {
                    bool leftFlag;
                    bool rightFlag;
                    if (((Model.TryCastBoolean(left, out leftFlag) && Model.TryCastBoolean(right, out rightFlag))))
                    {
                        return ToResult((leftFlag || !rightFlag), dataType);
                    }
                    break;
                }
                
                case Model.DataTypes.Decimal:
                {
                    decimal leftDecimal;
                    decimal rightDecimal;
                    if (((Model.TryCastDecimal(left, out leftDecimal) && Model.TryCastDecimal(right, out rightDecimal))))
                    {
                        return ToResult((leftDecimal - rightDecimal), dataType);
                    }
                    break;
                }
                
                case Model.DataTypes.Double:
                {
                    double leftDouble;
                    double rightDouble;
                    if (((Model.TryCastDouble(left, out leftDouble) && Model.TryCastDouble(right, out rightDouble))))
                    {
                        return ToResult((leftDouble - rightDouble), dataType);
                    }
                    break;
                }
                
                case Model.DataTypes.Integer:
                {
                    int leftInt;
                    int rightInt;
                    if (((Model.TryCastInt(left, out leftInt) && Model.TryCastInt(right, out rightInt))))
                    {
                        return ToResult((leftInt - rightInt), dataType);
                    }
                    break;
                }
                
                default:
                {
                    return CellValue.FromDataType(dataType);
                }
            }
            // Reached only when a case's conversion failed.
            return CellValue.FromError("CTV-14", "値が変換できないため計算できません。", expression);
        }

        /// <summary>
        /// Multiplies as dataType. A null on either side gives zero converted to the type, not the
        /// empty value. String and DateTime are refused with a CTV-15 error, and any failed
        /// conversion also gives CTV-15.
        /// </summary>
        internal static CellValue MultiplyValues(Model.DataTypes dataType, object left, object right, BinaryExpression expression)
        {
            if (Model.IsNull(left))
            {
                return ToResult(0, dataType);
            }
            if (Model.IsNull(right))
            {
                return ToResult(0, dataType);
            }
            switch (dataType)
            {
                case Model.DataTypes.String:
                {
                    return CellValue.FromError("CTV-15", "文字列型の値で掛け算はできません。", expression);
                }
                
                case Model.DataTypes.DateTime:
                {
                    return CellValue.FromError("CTV-15", "日付時刻型の値で掛け算はできません。", expression);
                }
                
                // A TimeSpan on either side is scaled through its total minutes, so 90 minutes
                // times 1.5 gives 135 minutes. If neither side is a TimeSpan, both are multiplied
                // as decimals and CastTimeSpan turns the product into a span.
                case Model.DataTypes.TimeSpan:
                {
                    double factor;
                    TimeSpan span;
                    if ((left is TimeSpan))
                    {
                        span = ((TimeSpan)(left));
                        double minutes;
                        minutes = span.TotalMinutes;
                        // The factor uses CastDouble, not a Try form, so this branch does not
                        // reach the conversion error below.
                        factor = Model.CastDouble(right);
                        return ToResult(TimeSpan.FromMinutes((minutes * factor)), dataType);
                    }
                    else
                    {
                        double minutes;
                        if ((right is TimeSpan))
                        {
                            span = ((TimeSpan)(right));
                            minutes = span.TotalMinutes;
                            return ToResult(TimeSpan.FromMinutes((Model.CastDouble(left) * minutes)), dataType);
                        }
                        else
                        {
                            decimal leftDecimal;
                            decimal rightDecimal;
                            if (((Model.TryCastDecimal(left, out leftDecimal) && Model.TryCastDecimal(right, out rightDecimal))))
                            {
                                return ToResult(Model.CastTimeSpan((leftDecimal * rightDecimal)), dataType);
                            }
                        }
                    }
                    break;
                }
                
                case Model.DataTypes.Boolean:
                {
                    bool leftFlag;
                    bool rightFlag;
                    if (((Model.TryCastBoolean(left, out leftFlag) && Model.TryCastBoolean(right, out rightFlag))))
                    {
                        // Boolean multiplication is a logical AND: true * false gives false.
                        return ToResult((leftFlag & rightFlag), dataType);
                    }
                    break;
                }
                
                case Model.DataTypes.Integer:
                {
                    int leftInt;
                    int rightInt;
                    if (((Model.TryCastInt(left, out leftInt) && Model.TryCastInt(right, out rightInt))))
                    {
                        return ToResult((leftInt * rightInt), dataType);
                    }
                    break;
                }
                
                case Model.DataTypes.Double:
                {
                    double leftDouble;
                    double rightDouble;
                    if (((Model.TryCastDouble(left, out leftDouble) && Model.TryCastDouble(right, out rightDouble))))
                    {
                        return ToResult((leftDouble * rightDouble), dataType);
                    }
                    break;
                }
                
                case Model.DataTypes.Decimal:
                {
                    decimal leftDecimal;
                    decimal rightDecimal;
                    if (((Model.TryCastDecimal(left, out leftDecimal) && Model.TryCastDecimal(right, out rightDecimal))))
                    {
                        return ToResult((leftDecimal * rightDecimal), dataType);
                    }
                    break;
                }
                
                default:
                {
                    return CellValue.FromDataType(dataType);
                }
            }
            return CellValue.FromError("CTV-15", "値が変換できないため計算できません。", expression);
        }

        /// <summary>
        /// Divides as dataType. A null divisor gives the empty value and a null dividend gives
        /// zero. The divisor is checked first, so null / null gives the empty value. A zero divisor
        /// also gives the empty value rather than an error or an exception. DateTime, String and
        /// Boolean are refused with CTV-16.
        /// </summary>
        internal static CellValue DivideValues(Model.DataTypes dataType, object left, object right, BinaryExpression expression)
        {
            decimal divisorDecimal;
            if (Model.IsNull(right))
            {
                return CellValue.FromDataType(dataType);
            }
            if (Model.IsNull(left))
            {
                return ToResult(0, dataType);
            }
            switch (dataType)
            {
                case Model.DataTypes.DateTime:
                {
                    return CellValue.FromError("CTV-16", "データ型が日付時刻のため、計算できません。", expression);
                }
                
                // A TimeSpan dividend is divided through its total minutes: 90 minutes / 4 gives
                // 22.5 minutes. Otherwise both sides are divided as decimals and CastTimeSpan
                // turns the quotient into a span.
                case Model.DataTypes.TimeSpan:
                {
                    double minutes;
                    double divisor;
                    TimeSpan span;
                    if ((left is TimeSpan))
                    {
                        span = ((TimeSpan)(left));
                        minutes = span.TotalMinutes;
                        divisor = Model.CastDouble(right);
                        if ((divisor == 0))
                        {
                            return CellValue.FromDataType(dataType);
                        }
                        return ToResult(TimeSpan.FromMinutes((minutes / divisor)), dataType);
                    }
                    else
                    {
                        decimal dividend;
                        dividend = Model.CastDecimal(left);
                        divisorDecimal = Model.CastDecimal(right);
                        if ((divisorDecimal == decimal.Zero))
                        {
                            return CellValue.FromDataType(dataType);
                        }
                        return ToResult(Model.CastTimeSpan((dividend / divisorDecimal)), dataType);
                    }
                }
                
                case Model.DataTypes.String:
                {
                    return CellValue.FromError("CTV-16", "データ型が文字列のため、計算できません。", expression);
                }
                
                case Model.DataTypes.Boolean:
                {
                    return CellValue.FromError("CTV-16", "データ型が真偽値のため、計算できません。", expression);
                }
                
                case Model.DataTypes.Decimal:
                {
                    decimal leftDecimal;
                    decimal rightDecimal;
                    if (((Model.TryCastDecimal(left, out leftDecimal) && Model.TryCastDecimal(right, out rightDecimal))))
                    {
                        if ((rightDecimal == decimal.Zero))
                        {
                            return CellValue.FromDataType(dataType);
                        }
                        return ToResult((leftDecimal / rightDecimal), dataType);
                    }
                    break;
                }
                
                case Model.DataTypes.Double:
                {
                    double leftDouble;
                    double rightDouble;
                    if (((Model.TryCastDouble(left, out leftDouble) && Model.TryCastDouble(right, out rightDouble))))
                    {
                        if ((rightDouble == 0))
                        {
                            return CellValue.FromDataType(dataType);
                        }
                        return ToResult((leftDouble / rightDouble), dataType);
                    }
                    break;
                }
                
                case Model.DataTypes.Integer:
                {
                    int leftInt;
                    int rightInt;
                    if (((Model.TryCastInt(left, out leftInt) && Model.TryCastInt(right, out rightInt))))
                    {
                        // Zero is tested only after both conversions succeed, so a divisor that
                        // cannot be converted gives CTV-16 rather than the empty value.
                        if ((rightInt == 0))
                        {
                            return CellValue.FromDataType(dataType);
                        }
                        // Integer division truncates toward zero: 7 / 2 gives 3 and -7 / 2 gives
                        // -3.
                        return ToResult((leftInt / rightInt), dataType);
                    }
                    break;
                }
                
                default:
                {
                    return CellValue.FromDataType(dataType);
                }
            }
            return CellValue.FromError("CTV-16", "値が変換できないため計算できません。", expression);
        }

        /// <summary>
        /// Raises left to the power of right. A null on either side gives zero converted to the
        /// type, and the four non-numeric types are refused with CTV-18.
        /// </summary>
        internal static CellValue PowerValues(Model.DataTypes dataType, object left, object right, BinaryExpression expression)
        {
            if (Model.IsNull(left))
            {
                return ToResult(0, dataType);
            }
            if (Model.IsNull(right))
            {
                return ToResult(0, dataType);
            }
            switch (dataType)
            {
                case Model.DataTypes.String:
                {
                    return CellValue.FromError("CTV-18", "文字列型の値で累乗はできません。", expression);
                }
                
                case Model.DataTypes.DateTime:
                {
                    return CellValue.FromError("CTV-18", "日付時刻型の値で累乗はできません。", expression);
                }
                
                case Model.DataTypes.TimeSpan:
                {
                    return CellValue.FromError("CTV-18", "時間幅型の値で累乗はできません。", expression);
                }
                
                case Model.DataTypes.Boolean:
                {
                    return CellValue.FromError("CTV-18", "真偽値型の値で累乗はできません。", expression);
                }
                
                case Model.DataTypes.Integer:
                {
                    int baseInt;
                    int exponentInt;
                    if (((Model.TryCastInt(left, out baseInt) && Model.TryCastInt(right, out exponentInt))))
                    {
                        // Math.Pow returns a double that ToResult converts back to the column
                        // type: 2 and 10 give 1024.0, stored as 1024 when that conversion succeeds
                        // and as the empty value when it does not.
                        return ToResult(Math.Pow(baseInt, exponentInt), dataType);
                    }
                    break;
                }
                
                case Model.DataTypes.Double:
                {
                    double baseDouble;
                    double exponentDouble;
                    if (((Model.TryCastDouble(left, out baseDouble) && Model.TryCastDouble(right, out exponentDouble))))
                    {
                        return ToResult(Math.Pow(baseDouble, exponentDouble), dataType);
                    }
                    break;
                }
                
                case Model.DataTypes.Decimal:
                {
                    double baseDouble;
                    double exponentDouble;
                    // Decimal powers are computed in double precision and then converted back, so
                    // they carry double rounding.
                    if (((Model.TryCastDouble(left, out baseDouble) && Model.TryCastDouble(right, out exponentDouble))))
                    {
                        return ToResult(Math.Pow(baseDouble, exponentDouble), dataType);
                    }
                    break;
                }
                
                default:
                {
                    return CellValue.FromDataType(dataType);
                }
            }
            return CellValue.FromError("CTV-18", "値が変換できないため計算できません。", expression);
        }

        /// <summary>
        /// Returns the larger of two values as dataType. For every type except Boolean, a null side
        /// yields the other side converted by CastObject, so a running maximum can start from null.
        /// Boolean takes no null shortcut and treats the maximum as OR. Types without a case return
        /// null.
        /// </summary>
        internal static object MaxValue(Model.DataTypes dataType, object left, object right)
        {
            if ((dataType != Model.DataTypes.Boolean))
            {
                if (Model.IsNull(left))
                {
                    return Model.CastObject(dataType, right);
                }
                if (Model.IsNull(right))
                {
                    return Model.CastObject(dataType, left);
                }
            }
            switch (dataType)
            {
                case Model.DataTypes.DateTime:
                {
                    DateTime leftDate;
                    DateTime rightDate;
                    leftDate = Model.CastDateTime(left);
                    rightDate = Model.CastDateTime(right);
                    // On equal values the right operand is returned; this holds for each
                    // comparison case in this method.
                    return leftDate.CompareTo(rightDate) > 0 ? leftDate : rightDate;
                }
                
                case Model.DataTypes.TimeSpan:
                {
                    TimeSpan leftSpan;
                    TimeSpan rightSpan;
                    leftSpan = Model.CastTimeSpan(left);
                    rightSpan = Model.CastTimeSpan(right);
                    return leftSpan.CompareTo(rightSpan) > 0 ? leftSpan : rightSpan;
                }
                
                case Model.DataTypes.String:
                {
                    string leftText;
                    string rightText;
                    leftText = Model.CastString(left);
                    rightText = Model.CastString(right);
                    // string.CompareTo orders by the current culture, so the larger string follows
                    // that culture's sort rules rather than ordinal code order.
                    return (leftText.CompareTo(rightText) <= 0) ? rightText : leftText;
                }
                
                case Model.DataTypes.Boolean:
                {
                    bool leftFlag;
                    bool rightFlag;
                    leftFlag = Model.CastBoolean(left);
                    rightFlag = Model.CastBoolean(right);
                    return (leftFlag | rightFlag);
                }
                
                case Model.DataTypes.Decimal:
                {
                    decimal leftDecimal;
                    decimal rightDecimal;
                    leftDecimal = Model.CastDecimal(left);
                    rightDecimal = Model.CastDecimal(right);
                    return leftDecimal.CompareTo(rightDecimal) > 0 ? leftDecimal : rightDecimal;
                }
                
                case Model.DataTypes.Double:
                {
                    double leftDouble;
                    double rightDouble;
                    leftDouble = Model.CastDouble(left);
                    rightDouble = Model.CastDouble(right);
                    return leftDouble.CompareTo(rightDouble) > 0 ? leftDouble : rightDouble;
                }
                
                case Model.DataTypes.Integer:
                {
                    int leftInt;
                    int rightInt;
                    leftInt = Model.CastInt(left);
                    rightInt = Model.CastInt(right);
                    return leftInt.CompareTo(rightInt) > 0 ? leftInt : rightInt;
                }
                
                default:
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Mirrors MaxValue: the same null shortcut for non-Boolean types, the Boolean minimum
        /// taken as AND, and null for types without a case. On equal values the right operand is
        /// returned.
        /// </summary>
        internal static object MinValue(Model.DataTypes dataType, object left, object right)
        {
            if ((dataType != Model.DataTypes.Boolean))
            {
                if (Model.IsNull(left))
                {
                    return Model.CastObject(dataType, right);
                }
                if (Model.IsNull(right))
                {
                    return Model.CastObject(dataType, left);
                }
            }
            switch (dataType)
            {
                case Model.DataTypes.DateTime:
                {
                    DateTime leftDate;
                    DateTime rightDate;
                    leftDate = Model.CastDateTime(left);
                    rightDate = Model.CastDateTime(right);
                    return leftDate.CompareTo(rightDate) < 0 ? leftDate : rightDate;
                }
                
                case Model.DataTypes.TimeSpan:
                {
                    TimeSpan leftSpan;
                    TimeSpan rightSpan;
                    leftSpan = Model.CastTimeSpan(left);
                    rightSpan = Model.CastTimeSpan(right);
                    return leftSpan.CompareTo(rightSpan) < 0 ? leftSpan : rightSpan;
                }
                
                case Model.DataTypes.String:
                {
                    string leftText;
                    string rightText;
                    leftText = Model.CastString(left);
                    rightText = Model.CastString(right);
                    return (leftText.CompareTo(rightText) >= 0) ? rightText : leftText;
                }
                
                case Model.DataTypes.Boolean:
                {
                    bool leftFlag;
                    bool rightFlag;
                    leftFlag = Model.CastBoolean(left);
                    rightFlag = Model.CastBoolean(right);
                    return (leftFlag & rightFlag);
                }
                
                case Model.DataTypes.Decimal:
                {
                    decimal leftDecimal;
                    decimal rightDecimal;
                    leftDecimal = Model.CastDecimal(left);
                    rightDecimal = Model.CastDecimal(right);
                    return leftDecimal.CompareTo(rightDecimal) < 0 ? leftDecimal : rightDecimal;
                }
                
                case Model.DataTypes.Double:
                {
                    double leftDouble;
                    double rightDouble;
                    leftDouble = Model.CastDouble(left);
                    rightDouble = Model.CastDouble(right);
                    return leftDouble.CompareTo(rightDouble) < 0 ? leftDouble : rightDouble;
                }
                
                case Model.DataTypes.Integer:
                {
                    int leftInt;
                    int rightInt;
                    leftInt = Model.CastInt(left);
                    rightInt = Model.CastInt(right);
                    return leftInt.CompareTo(rightInt) < 0 ? leftInt : rightInt;
                }
                
                default:
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Converts a computed value to dataType. If the conversion fails, it returns the empty
        /// value of the type and reports no error.
        /// </summary>
        private static CellValue ToResult(object value, Model.DataTypes dataType)
        {
            if (Model.TryCastObject(dataType, value, out value))
            {
                return CellValue.FromValue(value, dataType);
            }
            return CellValue.FromDataType(dataType);
        }

        /// <summary>
        /// Same conversion, but a failure is reported as a CTV-17 error tied to the expression. It
        /// is used where one operand is passed through or negated because the other side is null.
        /// </summary>
        private static CellValue ToResult(object value, Model.DataTypes dataType, BinaryExpression expression)
        {
            if (Model.TryCastObject(dataType, value, out value))
            {
                return CellValue.FromValue(value, dataType);
            }
            return CellValue.FromError("CTV-17", "値が変換できないため計算できません。", expression);
        }

        /// <summary>
        /// Week number of the year for date. It uses the calendar and week rule of the cached
        /// culture but the caller's first day of week, so the same date can fall in different weeks
        /// for Sunday and Monday starts.
        /// </summary>
        internal static int GetCalendarWeek(DateTime date, DayOfWeek firstDayOfWeek)
        {
            if ((weekCulture == null))
            {
                weekCulture = CultureInfo.CurrentCulture;
            }
            return weekCulture.Calendar.GetWeekOfYear(date, weekCulture.DateTimeFormat.CalendarWeekRule, firstDayOfWeek);
        }

        /// <summary>
        /// Each call builds a new ContextScope rooted at the context and walks its whole project.
        /// </summary>
        internal static void RecalculateProject(Context context)
        {
            ContextScope scope;
            scope = new ContextScope(context);
            scope.Walk(context.Project);
        }

        /// <summary>
        /// Same walk, but the scope is built from a single property, and the project walked is the
        /// one belonging to that property's context.
        /// </summary>
        internal static void RecalculateProject(Context.Property property)
        {
            ContextScope scope;
            scope = new ContextScope(property);
            scope.Walk(property.Context.Project);
        }

        /// <summary>
        /// Evaluates expression as dataType; a missing expression gives the empty value of the
        /// type. When the returned value is not yet of the requested type, a conversion is tried in
        /// place on result.Value, and the outcome of that attempt is not checked.
        /// </summary>
        internal static CellValue EvaluateWithSource(Expression2 expression, ExpressionEvaluator evaluator, Model.DataTypes dataType)
        {
            CellValue result;
            object value;
            if ((expression == null))
            {
                return CellValue.FromDataType(dataType);
            }
            result = expression.Evaluate(evaluator, dataType);
            value = result.Value;
            if (!Model.IsValueOfType(value, dataType))
            {
                Model.TryCastObject(dataType, value, out result.Value);
            }
            return result;
        }

        /// <summary>
        /// Values 0 to 6 have handlers throughout this class. FIRST_HAS_VALUE and
        /// LAST_HAS_VALUE_STRICT have no case in ApplyAggregate, AggregateToCode or
        /// AggregateToLabel, so there they leave the running value unchanged and map to an empty
        /// string.
        /// </summary>
        public enum AggregateKind
        {
            None = 0,
            Sum = 1,
            Average = 2,
            Minimum = 3,
            Maximum = 4,
            Last = 5,
            First = 6,
            FIRST_HAS_VALUE = 7,
            LAST_HAS_VALUE_STRICT = 8,
        }
    }
}
