/*
 * Shows program definitions as a specification entity whose rows get numbered keys. On first use,
 * AddData creates an integer key attribute, and it fills any empty key from the entity's
 * auto-number. Every constructed instance is recorded through a weak reference, so the static
 * OnUpdate can reach all live instances and tell them to refresh without keeping them alive.
 */
using System;
using System.Collections.Generic;

namespace TalroRix.Contexer
{
	/// <summary>
	/// プログラムの定義情報（プロジェクト・チャート・ログなど）を行として見せる仕様エンティティです。
	/// 行には自動採番のキーを付けます。
	/// </summary>
	public class DefEntity : SpecEntity
	{
		private static readonly List<WeakReference> instances = new List<WeakReference>();

		/// <summary>
		/// コンストラクタ。
		/// </summary>
		/// <param name="project">所属するプロジェクト。</param>
		/// <param name="name">エンティティの識別子。</param>
		public DefEntity(Project project, string name)
			: base(project)
		{
			Id = name;
			SpecType = GetType().FullName;
			lock (instances)
			{
				instances.Add(new WeakReference(this));
			}
		}

		/// <summary>
		/// キーのないデータにはキーを採番してから加えます。
		/// </summary>
		public override void AddData(EntityData data)
		{
			if (PrimaryKey == null)
			{
				// 行のクラスのプロパティとは別に、採番用の整数の属性を主キーとして加えます。
				Attribute key = AddAttribute(GetUniqueAttributeId("ID"));
				key.DataType = Model.DataTypes.Integer;
				SetPrimaryKey(key);
			}
			if (Model.IsNullOrEmpty(data.GetKeyValue()))
			{
				data.SetKeyValue(GenerateUniqueKey());
			}
			base.AddData(data);
		}

		/// <summary>
		/// メイン画面を基に行を読み直します。
		/// </summary>
		internal virtual void Refresh(MainForm mainForm)
		{
			Refresh();
		}

		/// <summary>
		/// 定義情報が更新されたことを、全ての定義エンティティに知らせます。
		/// </summary>
		internal static void OnUpdate()
		{
			List<DefEntity> alive = new List<DefEntity>();
			lock (instances)
			{
				// Dead references are pruned first. The live entities are then copied out, so
				// NotifyChanged(true) runs after the lock is released and never while the shared
				// list is being enumerated.
				instances.RemoveAll(reference => !reference.IsAlive);
				foreach (WeakReference reference in instances)
				{
					DefEntity entity = reference.Target as DefEntity;
					if (entity != null)
					{
						alive.Add(entity);
					}
				}
			}
			foreach (DefEntity entity in alive)
			{
				entity.NotifyChanged(true);
			}
		}

		/// <summary>
		/// 保存された型名から定義エンティティを作ります。
		/// </summary>
		internal static Entity CreateFromSpecType(Project project, string specType)
		{
			// GetType with true throws when the stored name is not found. CreateInstance needs a
			// public constructor that takes only the project, or it throws.
			Type type = typeof(DefEntity).Assembly.GetType(specType, true);
			return (Entity)Activator.CreateInstance(type, project);
		}
	}
}
