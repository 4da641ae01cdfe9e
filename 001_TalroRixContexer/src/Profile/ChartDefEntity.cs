/*
 * Keeps a chart definition's element list in step with the entities, context classes and context
 * relations of every open project. Refresh first indexes existing SpecEntityData entries by their
 * Tag. It then walks each project: an object already present as a Tag is struck from that index,
 * and otherwise a new ChartDefElement is added for it. Relations take their start and end points
 * from context elements created in the same pass. Entries whose Tag matched nothing are removed at
 * the end.
 */
namespace TalroRix.Contexer.Profile
{
    using System.Collections.Generic;

    public class ChartDefEntity : DefEntity
    {
        public ChartDefEntity(Project project) : base(project, "Chart")
        {
            EnumProps(typeof(ChartDefElement));
        }

        public override EntityData CreateData()
        {
            return new ChartDefElement(this, null, "ラベル", null);
        }

        internal override void Refresh(MainForm mainForm)
        {
            var projectList = mainForm.GetService<ProjectService>().GetProjects();
            var noMatchIds = new Dictionary<object, SpecEntityData>();
            var dict1 = new Dictionary<Context, ChartDefElement>();
            var dict2 = new Dictionary<object, ChartDefElement>();

            foreach(var data in this.dataList)
            {
                var specData = data as SpecEntityData;
                if (specData != null)
                {
                    if (specData.Tag != null)
                    {
                        // Dictionary.Add throws ArgumentException if two entries carry the same
                        // Tag. Entries with a null Tag are never indexed, so they are neither
                        // matched nor removed.
                        noMatchIds.Add(specData.Tag, specData);
                    }
                }
            }

            foreach (var project in projectList)
            {
                foreach (var entity in project.EntityList)
                {
                    if (noMatchIds.ContainsKey(entity))
                    {
                        noMatchIds.Remove(entity);
                    }
                    else
                    {
                        // Only objects with no existing element get a new one, so calling Refresh
                        // again does not duplicate elements.
                        var data = new ChartDefElement(this, entity.Id, "クラス", entity);
                        this.AddData(data);
                        dict2[entity] = data;
                    }
                }

                foreach (var context in project.ContextClassList)
                {
                    if (noMatchIds.ContainsKey(context))
                    {
                        noMatchIds.Remove(context);
                    }
                    else
                    {
                        var data = new ChartDefElement(this, context.Id, "クラス", context);
                        this.AddData(data);
                        // dict1 holds only contexts given a new element during this call, across
                        // all projects walked so far.
                        dict1[context] = data;
                    }
                }

                foreach (var relation in project.contextRelations)
                {
                    if (noMatchIds.ContainsKey(relation))
                    {
                        noMatchIds.Remove(relation);
                    }
                    else
                    {
                        var data = new ChartDefElement(this, relation.Id, "矢印両方", relation);
                        ChartDefElement profile;
                        // If the home or away context already had an element before this call, the
                        // lookup misses and that end point is left as the constructor set it.
                        if (dict1.TryGetValue(relation.HomeContext, out profile))
                        {
                            data.開始点 = profile.GetKeyValue();
                        }

                        if (dict1.TryGetValue(relation.AwayContext, out profile))
                        {
                            data.終了点 = profile.GetKeyValue();
                        }

                        this.AddData(data);
                    }
                }
            }

            // Whatever is still in noMatchIds had a Tag matching no current project object, so its
            // element is dropped from the list.
            foreach(var specData in noMatchIds.Values)
            {
                this.dataList.Remove(specData);
            }
        }
    }
}
