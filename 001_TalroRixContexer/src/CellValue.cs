/*
 * Carries the result of evaluating an expression: a success flag, the value with its data type,
 * and on failure a message, the failing text and the Expression2 it came from. Instances come from
 * the static factories, because both constructors are private. The FromValue overloads pick the
 * data type from the argument's static type, or from the runtime value when given an object.
 * GetValue turns the value into the caller's type and resolves entity and context names through
 * the evaluator's current project. ConvertTo changes the struct in place, so it must be called on
 * a variable and not on a copy.
 */
using System;

namespace TalroRix.Contexer
{
    /// <summary>
    /// 式の評価結果を表します。
    /// </summary>
    struct CellValue
    {
        /// <summary>
        /// 式の評価が成功したかどうかを表す値です。
        /// </summary>
        internal bool Succeeded;

        /// <summary>
        /// 評価結果の値です。
        /// </summary>
        internal object Value;

        /// <summary>
        /// 評価結果の値の型です。
        /// </summary>
        internal Model.DataTypes DataType;

        /// <summary>
        /// 失敗結果のメッセージです。
        /// </summary>
        internal string Text;

        /// <summary>
        /// 式の評価に失敗した理由を表すテキストです。
        /// </summary>
        internal string ErrorMessage;

        /// <summary>
        /// エラーの原因となった式です。
        /// </summary>
        internal Expression2 Origin;

        /// <summary>
        /// 成功結果を生成する CellValue 構造体のインスタンスを初期化します。
        /// </summary>
        /// <param name="value">評価結果の値。</param>
        /// <param name="type">評価結果の値が表す型。</param>
        private CellValue(bool succeeded, object value, Model.DataTypes type)
        {
            // Clears all error fields; every caller passes true for succeeded.
            Succeeded = succeeded;
            ErrorMessage = null;
            Text = null;
            Origin = null;
            Value = value;
            DataType = type;
        }

        /// <summary>
        /// 失敗結果を生成する CellValue 構造体のインスタンスを初期化します。
        /// </summary>
        /// <param name="message"></param>
        /// <param name="text">エラーの原因となった構文。</param>
        private CellValue(bool succeeded, string message, string text, Expression2 origin)
        {
            // Succeeded is false whatever is passed; the result has no value and is typed String.
            Succeeded = false;
            Text = message;
            ErrorMessage = text;
            Origin = origin;
            Value = null;
            DataType = Model.DataTypes.String;
        }

        /// <summary>
        /// 指定された成功状態を取得します。
        /// </summary>
        public static bool ToBoolean(CellValue self)
        {
            return self.Succeeded;
        }

        /// <summary>
        /// 指定されたオブジェクトを表す成功結果を生成するファクトリメソッドです。
        /// </summary>
        /// <param name="value">値。</param>
        /// <param name="type">型。</param>
        internal static CellValue FromValue(object value, Model.DataTypes type)
        {
            return new CellValue(true, value, type);
        }

        /// <summary>
        /// 指定されたオブジェクトを表す成功結果を生成するファクトリメソッドです。
        /// </summary>
        /// <param name="value">値。</param>
        internal static CellValue FromValue(object value)
        {
            // The data type comes from the runtime value through Model.GetDataTypeOfValue.
            return new CellValue(true, value, Model.GetDataTypeOfValue(value));
        }

        /// <summary>
        /// 指定された文字列を表す成功結果を生成するファクトリメソッドです。
        /// </summary>
        /// <param name="value">値。</param>
        internal static CellValue FromValue(string value)
        {
            // Both branches give a String-typed result, with null kept as the value.
            if (value == null)
                return new CellValue(true, value: null, type: Model.DataTypes.String);
            else
                return new CellValue(true, value, Model.DataTypes.String);
        }

        /// <summary>
        /// 指定された整数を表す成功結果を生成するファクトリメソッドです。
        /// </summary>
        /// <param name="value">値。</param>
        internal static CellValue FromValue(int value)
        {
            return new CellValue(true, value, Model.DataTypes.Integer);
        }

        /// <summary>
        /// 指定された浮動小数点を表す成功結果を生成するファクトリメソッドです。
        /// </summary>
        /// <param name="value">値。</param>
        internal static CellValue FromValue(double value)
        {
            // A double is stored as given but tagged Decimal, the same tag that decimal gets.
            return new CellValue(true, value, Model.DataTypes.Decimal);
        }

        /// <summary>
        /// 指定された浮動小数点を表す成功結果を生成するファクトリメソッドです。
        /// </summary>
        /// <param name="value">値。</param>
        internal static CellValue FromValue(decimal value)
        {
            return new CellValue(true, value, Model.DataTypes.Decimal);
        }

        /// <summary>
        /// 指定された日付時刻を表す成功結果を生成するファクトリメソッドです。
        /// </summary>
        /// <param name="value">値。</param>
        internal static CellValue FromValue(DateTime value)
        {
            return new CellValue(true, value, Model.DataTypes.DateTime);
        }

        /// <summary>
        /// 指定された真偽値を表す成功結果を生成するファクトリメソッドです。
        /// </summary>
        /// <param name="value">値。</param>
        internal static CellValue FromValue(bool value)
        {
            return new CellValue(true, value, Model.DataTypes.Boolean);
        }

        /// <summary>
        /// 指定されたメッセージを表す失敗結果を生成するファクトリメソッドです。
        /// </summary>
        /// <param name="message">エラーメッセージ。</param>
        /// <param name="text">エラーの原因となった構文。</param>
        internal static CellValue FromError(string message, string text,
            Expression2 origin)
        {
            return new CellValue(false, message, text, origin);
        }

        /// <summary>
        /// 指定された型の NULL を表す成功結果を生成するファクトリメソッドです。
        /// </summary>
        public static CellValue FromDataType(Model.DataTypes result)
        {
            // A typed null, for example FromDataType(Integer) for an empty integer result.
            return new CellValue(true, value: null, type: result);
        }

        /// <summary>
        /// 評価結果を型t0に変換します。
        /// </summary>
        /// <typeparam name="T0">変換後の型。</typeparam>
        /// <param name="relation">変数のスコープのもととなるコンテキスト。</param>
        /// <returns>変換後の型。</returns>
        public T0 GetValue<T0>(ExpressionEvaluator relation)
        {
            // A null value, as judged by Model.IsNull, gives default(T0) for every T0: null for
            // reference types, and 0 or false for value types.
            if (Model.IsNull(Value))
            {
                return default(T0);
            }

            var type = typeof(T0);
            // Entity and Context are looked up by name in relation.CurrentProject; an empty name
            // returns default without a lookup.
            if (type == typeof(Entity))
            {
                var entityname = Model.CastString(Value);
                if (string.IsNullOrEmpty(entityname))
                {
                    return default(T0);
                }
                return (T0)(object)relation.CurrentProject.GetEntity(entityname);
            }
            else if (type == typeof(Context))
            {
                var contextname = Model.CastString(Value);
                if (string.IsNullOrEmpty(contextname))
                {
                    return default(T0);
                }
                return (T0)(object)relation.CurrentProject.GetContext(contextname);
            }
            else if (type == typeof(Context.Property))
            {
                // A property is returned only when the value already is one; it is never looked up
                // by name.
                if (Value is Context.Property)
                {
                    return (T0)Value;
                }
                else
                {
                    return default(T0);
                }
            }
            else if (type == typeof(object))
            {
                // For object the raw value is returned unchanged.
                return (T0)Value;
            }
            else
            {
                Model.DataTypes dataType;
                if (Model.TryGetDataTypeOfType(type, out dataType))
                {
                    // For numeric data types, a blank value (null, empty or whitespace per
                    // Model.IsNullOrEmptyOrSpace) returns default instead of being cast, so
                    // GetValue<int> on "  " gives 0 when int maps to a numeric type; non-numeric
                    // types are cast in every case.
                    if (!Model.IsNumericType(dataType) || !Model.IsNullOrEmptyOrSpace(Value))
                    {
                        return (T0)Model.CastObject(dataType, Value);
                    }
                }
                // Types with no data type mapping, and blank numeric values, end here with
                // default.
                return default(T0);
            }
        }

        internal void ThrowError()
        {
            // The whole struct goes into the exception, so its message and origin travel with it.
            throw new ExpressionException(this);
        }

        /// <summary>
        /// 式の評価値を指定した型へキャストします。
        /// 変換に失敗したら失敗結果に変わります。
        /// </summary>
        /// <param name="type">変換先の型。</param>
        internal void ConvertTo(Model.DataTypes type)
        {
            object cast;
            // On success only Value is replaced and DataType is left as it was; on failure Value
            // keeps the unconverted input and Succeeded becomes false.
            if (Model.TryCastObject(type, Value, out cast))
            {
                Value = cast;
            }
            else
            {
                Succeeded = false;
                ErrorMessage = Model.DescribeValue(Value) + "を" + Model.GetDataTypeDisplayName(type) + "型に変換できません。";
            }
        }

        internal void ConvertTo(Context.Property type)
        {
            object cast;
            // The cast is done against the property itself, and the failure message names the
            // property's DataType.
            if (Model.TryCastObject(type, Value, out cast))
            {
                Value = cast;
            }
            else
            {
                Succeeded = false;
                ErrorMessage = Model.DescribeValue(Value) + "を" + Model.GetDataTypeDisplayName(type.DataType) + "型に変換できません。";
            }
        }
    }
}
