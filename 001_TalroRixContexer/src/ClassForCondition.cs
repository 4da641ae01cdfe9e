/*
 * Lets the expression evaluator check a filter condition against values that are not yet a record.
 * The context and project come from the given context, and each property lookup reads the supplied
 * dictionary instead of record data.
 */
namespace TalroRix.Contexer
{
    using System.Collections.Generic;

    /// <summary>
    /// 項目と値の組から条件を評価するための情報を表します。
    /// リレーションのキーの値がレコードになる前に、絞込み条件に合うかを確かめるのに使います。
    /// </summary>
    ///
    internal class ClassForCondition : ExpressionEvaluator
    {
        /// <summary>
        /// Context を取得します。
        /// </summary>
        ///
        private readonly Context context;

        /// <summary>
        /// 項目ごとの値を取得します。
        /// </summary>
        ///
        private readonly Dictionary<Context.Property, object> values;

        /// <summary>
        /// コンストラクタ。
        /// </summary>
        ///
        internal ClassForCondition(Context context, Dictionary<Context.Property, object> values, TaskWorld taskWorld)
            : base(taskWorld)
        {
            this.context = context;
            this.values = values;
        }

        /// <summary>
        /// Context を取得します。
        /// </summary>
        ///
        public override Context CurrentContext
        {
            get
            {
                return context;
            }
        }

        /// <summary>
        /// Project を取得します。
        /// </summary>
        ///
        public override Project CurrentProject
        {
            get
            {
                return context.Project;
            }
        }

        /// <summary>
        /// 値を取得します。値の組にない項目は null です。
        /// </summary>
        ///
        internal override object GetPropertyValue(Context.Property property)
        {
            object value;
            // A property missing from the dictionary reads as null, the same as one stored with a
            // null value.
            if (values.TryGetValue(property, out value))
            {
                return value;
            }
            return null;
        }
    }
}
