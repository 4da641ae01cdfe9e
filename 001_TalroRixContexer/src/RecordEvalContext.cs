/*
 * Evaluator bound to one record. The current context and project come from that record, and key
 * and property values are read straight from it. Property nodes such as BracketedPropertyReference
 * reach the record's data through GetPropertyValue.
 */
namespace TalroRix.Contexer
{
    /// <summary>
    /// レコードから値を取得するための情報を表します。
    /// </summary>
    ///
    internal class RecordEvalContext : ExpressionEvaluator
    {
        /// <summary>
        /// ContextData を取得します。
        /// </summary>
        ///
        protected readonly ContextData record;

        /// <summary>
        /// コンストラクタ。
        /// </summary>
        ///
        internal RecordEvalContext(Context context, ContextData record, TaskWorld taskWorld)
            : base(taskWorld)
        {
            // The record must not be null, since every override reads from it.
            this.record = record;
        }

        /// <summary>
        /// Context を取得します。
        /// </summary>
        ///
        public override Context CurrentContext
        {
            get
            {
                return record.Context;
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
                return record.Context.Project;
            }
        }

        /// <summary>
        /// ContextData を取得します。
        /// </summary>
        ///
        public override ContextData CurrentRecord
        {
            get
            {
                return record;
            }
        }

        /// <summary>
        /// キーの値を取得します。
        /// </summary>
        ///
        internal override object GetKeyValue()
        {
            // The key value is taken from the record itself.
            return record.GetKeyValue();
        }

        /// <summary>
        /// 値を取得します。
        /// </summary>
        ///
        internal override object GetPropertyValue(Context.Property property)
        {
            // Reads through the record's indexer with no further lookup.
            return record[property];
        }
    }
}
