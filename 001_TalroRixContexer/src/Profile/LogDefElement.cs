/*
 * Exposes one log entry as entity data. 内容, 時間 and 種類 read through to the held LogEntry on each
 * access, 業務アプリ comes from the entity class's project rather than from the entry, and Tag returns
 * the entry itself.
 */
namespace TalroRix.Contexer.Profile
{
    /// <summary>
    /// ログの１件を参照するクラスです。
    /// </summary>
    public class LogDefElement : SpecEntityData
    {
        private LogEntry log;

        // constructor
        internal LogDefElement(Entity entity, LogEntry log) : base(entity)
        {
            this.log = log;
        }

        /// <summary>
        /// 内容
        /// </summary>
        public string 内容
        {
            get { return log.Message; }
        }

        /// <summary>
        /// 業務アプリ
        /// </summary>
        public string 業務アプリ
        {
            get { return this.EntityClass.Project.Name; }
        }

        /// <summary>
        /// 時間
        /// </summary>
        public System.DateTime 時間
        {
            get { return log.TimeStamp; }
        }

        /// <summary>
        /// 種類
        /// </summary>
        public object 種類
        {
            // The category is converted to its text before it is returned as an object.
            get { return log.Category.ToString(); }
        }

        internal override object Tag
        {
            get { return log; }
        }
    }

}
