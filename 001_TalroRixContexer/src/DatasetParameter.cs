/*
 * An application parameter whose two special keys read and write the project's cloud data source,
 * while every other key uses the base value. Setting "awkvs_dataset" gets or adds a source by
 * name, makes it the project's current source, and copies any auto-number entity name already
 * stored onto it.
 */
namespace TalroRix.Contexer
{
	internal class DatasetParameter : AppParameter
	{
		private Project project;

		internal DatasetParameter(Project project, string key)
			: base(key)
		{
			this.project = project;
		}

		public override string Value
		{
			get
			{
				CloudDbDataSource cds = project.cloudDbSource;
				switch(key)
				{
					case "awkvs_dataset":
						{
							if (cds == null)
							{
								return project.Name;
							}
							else
							{
								return cds.Name;
							}
						}

					case "awkvs_syncautonumertable":
						{
							// Returns null when there is no cloud source, even if a base value was
							// stored for this key.
							if (cds == null) return null;
							return cds.SyncAutoNumberKeyEntity;
						}
				}

				return base.Value;
			}
			set
			{
				if (key == "awkvs_dataset")
				{
					var container = project.GetOrAddCloudDbSource(value);
					project.cloudDbSource = container;

					string entityName = project.GetParameter("awkvs_syncautonumertable");
					if (entityName != null)
					{	// すでに定義済みの自動採番対象エンティティ名を設定しておく
						container.SyncAutoNumberKeyEntity = entityName;
					}
				}
				else if (key == "awkvs_syncautonumertable")
				{
					var container = project.cloudDbSource;
					if (container != null)
					{
						container.SyncAutoNumberKeyEntity = value;
					}
				}

				// The base value is stored for every key, including the two special ones.
				base.Value = value;
			}
		}
	}
}
