/*
 * Reads the FunctionAttribute on a function's implementing method once, at construction, and
 * exposes its fields as read-only properties: label, category, description and argument count.
 * Subclasses supply the MethodInfo; every property reads the stored attribute.
 */
namespace TalroRix.Contexer
{
    using System;
    using System.Reflection;

    /// <summary>
    /// 計算式の関数の登録情報を表します。
    /// 関数を実装するメソッドに付いた FunctionAttribute から名前・分類・説明を読み取ります。
    /// </summary>
    ///
    internal abstract class FunctionDescriptor
    {
        /// <summary>
        /// 関数を実装するメソッドの属性を取得します。
        /// </summary>
        ///
        internal readonly FunctionAttribute DataTypeTable;

        /// <summary>
        /// コンストラクタ。
        /// </summary>
        ///
        protected FunctionDescriptor(MethodInfo method)
        {
            // The attribute must sit on the method itself, because inherit is false.
            // Attribute.GetCustomAttribute returns null when the attribute is absent, and each
            // property getter below then dereferences that null.
            DataTypeTable = (FunctionAttribute)Attribute.GetCustomAttribute(method, typeof(FunctionAttribute), false);
        }

        /// <summary>
        /// 関数名を取得します。
        /// </summary>
        ///
        public string Label
        {
            get
            {
                return DataTypeTable.name;
            }
        }

        /// <summary>
        /// 関数の分類を取得します。
        /// </summary>
        ///
        public FunctionCategory Category
        {
            get
            {
                return DataTypeTable.category;
            }
        }

        /// <summary>
        /// 関数の説明文を取得します。
        /// </summary>
        ///
        public string Description
        {
            get
            {
                // The description comes from the attribute's argumentName field, and ArgNum below
                // comes from its position field.
                return DataTypeTable.argumentName;
            }
        }

        /// <summary>
        /// 引数の数を取得します。
        /// </summary>
        ///
        public int ArgNum
        {
            get
            {
                return DataTypeTable.position;
            }
        }
    }
}
