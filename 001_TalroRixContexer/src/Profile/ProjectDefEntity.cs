/*
 * An entity named "Project" whose attributes are enumerated from ProjectDefElement and whose data
 * rows are ProjectDefElement instances bound to this entity.
 */
namespace TalroRix.Contexer.Profile
{
    public class ProjectDefEntity : DefEntity
    {
        public ProjectDefEntity(Project project) : base(project, "Project")
        {
            EnumProps(typeof(ProjectDefElement));
        }

        public override EntityData CreateData()
        {
            return new ProjectDefElement(this);
        }
        internal override void Refresh()
        {
        }
    }

}
