/*
 * Marks a method as the implementation of a named formula function and carries its category and
 * argument details. The attribute has two forms: one fixes an argument position and leaves the
 * return type unset; the other fixes a return type and sets the position to 0.
 */
namespace TalroRix.Contexer
{
    using System;

    /// <summary>
    /// 計算式の関数とメソッドを結び付けるメソッド属性です。
    /// </summary>
    ///
    [AttributeUsage(AttributeTargets.Method)]
    internal class FunctionAttribute : Attribute
    {
        /// <summary>
        /// 関数名を取得します。
        /// </summary>
        ///
        internal string name;

        /// <summary>
        /// 関数の分類を取得します。
        /// </summary>
        ///
        internal FunctionCategory category;

        /// <summary>
        /// 引数名を取得します。
        /// </summary>
        ///
        internal string argumentName;

        /// <summary>
        /// 引数の位置を取得します。
        /// </summary>
        ///
        internal int position;

        /// <summary>
        /// 戻り値の型を取得します。
        /// </summary>
        ///
        internal Model.DataTypes returnType;

        /// <summary>
        /// コンストラクタ。
        /// </summary>
        ///
        public FunctionAttribute(string name, FunctionCategory category, int position, string argumentName)
        {
            // This form leaves returnType at the default value of its enum.
            this.name = name;
            this.category = category;
            this.argumentName = argumentName;
            this.position = position;
        }

        /// <summary>
        /// コンストラクタ。
        /// </summary>
        ///
        public FunctionAttribute(string name, FunctionCategory category, string argumentName, Model.DataTypes returnType)
        {
            this.name = name;
            this.category = category;
            this.argumentName = argumentName;
            // The return-type form always sets position 0.
            position = 0;
            this.returnType = returnType;
        }
    }
}
