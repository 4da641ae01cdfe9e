/*
 * Evaluator bound to a context without any particular record. It reports that context, and the
 * context's project, as current, and passes the task world to the base evaluator. Members it does
 * not override, such as CurrentRecord, come from ExpressionEvaluator.
 */
namespace TalroRix.Contexer
{
    /// <summary>
    /// タスクが所有しているコンテクスト情報を管理します。
    /// </summary>
    ///
    internal class ContextEvalContext : ExpressionEvaluator
    {
        /// <summary>
        /// Context を取得します。
        /// </summary>
        ///
        private readonly Context context;

        /// <summary>
        /// コンストラクタ。
        /// </summary>
        ///
        internal ContextEvalContext(Context context, TaskWorld taskWorld)
            : base(taskWorld)
        {
            this.context = context;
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
    }
}
