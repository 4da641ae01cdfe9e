namespace TalroRix.Contexer
{
    /// <summary>
    /// 再計算するためのコンテクスト情報を表します。
    /// </summary>
    ///
    internal class ExecutionScope : IExecutionScope
    {
        /// <summary>
        /// Project を取得します。
        /// </summary>
        ///
        private Project project;

        /// <summary>
        /// Context を取得します。
        /// </summary>
        ///
        private Context context;

        /// <summary>
        /// コンストラクタ。
        /// </summary>
        ///
        public ExecutionScope(Project project, Context context)
        {
            this.project = project;
            this.context = context;
        }

        /// <summary>
        /// TaskWorld を取得します。
        /// </summary>
        ///
        public TaskWorld WorldTask
        {
            get
            {
                // This scope never has a task world.
                return null;
            }
        }

        /// <summary>
        /// Context を取得します。
        /// </summary>
        ///
        public Context CurrentContext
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
        public Project CurrentProject
        {
            get
            {
                return project;
            }
        }
    }
}
