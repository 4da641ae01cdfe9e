/*
 * Wraps a project and its full file path as entity data. 名称 reads the name from the Project field
 * and gives null until that field is set, and Tag returns the same project.
 */
namespace TalroRix.Contexer.Profile
{
    /// <summary>
    /// プロジェクトを参加する（複数）とは異なる、コントローラーのマシン設定に位置づけられたプロジェクトを参照するクラスです。
    /// </summary>
    public class ProjectDefElement : SpecEntityData
    {
        internal Project Project;
        // constructor
        public ProjectDefElement(Entity entity) : base(entity)
        {
        }

        /// <summary>
        /// プロジェクト名
        /// </summary>
        public string 名称
        {
            get
            {
                return Project == null ? null : Project.Name;
            }
        }

        private string fullPath;

        /// <summary>
        /// プロジェクトのファイルパス（フルパスのみ）
        /// </summary>
        public string パス
        {
            get
            {
                return fullPath;
            }
            set
            {
                // Each assignment, even of an unchanged path, stores the path first and then calls
                // DefEntity.OnUpdate.
                fullPath = value;
                DefEntity.OnUpdate();
            }
        }

        /// <summary>
        /// タグとしてプロジェクトを返します。
        /// </summary>
        internal override object Tag
        {
            get { return Project; }
        }
    }

}
