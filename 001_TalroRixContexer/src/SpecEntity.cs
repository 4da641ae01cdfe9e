/*
 * Entity whose attributes are generated from a row class's public instance properties. EnumProps
 * records the type and adds a SpecAttribute for each property whose name has no attribute yet. It
 * skips indexers and properties declared on SpecEntityData or its base types, then rebuilds the
 * attributes. Refresh invalidates the index and then asks the contexts using this entity to
 * refresh.
 */
using System;
using System.Reflection;

namespace TalroRix.Contexer
{
	/// <summary>
	/// 行のクラス（仕様）の公開プロパティを属性とするエンティティです。
	/// </summary>
	public class SpecEntity : Entity
	{
		private Type spec;

		/// <summary>
		/// コンストラクタ。
		/// </summary>
		public SpecEntity(Project project)
			: base(project)
		{
		}

		/// <summary>
		/// 行のクラスを取得します。
		/// </summary>
		public Type Spec
		{
			get { return spec; }
		}

		/// <summary>
		/// 行のクラスの公開プロパティを属性として登録します。<see cref="EntityData"/> 自身のプロパティは除きます。
		/// </summary>
		public void EnumProps(Type type)
		{
			spec = type;
			foreach (PropertyInfo prop in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
			{
				// IsAssignableFrom(typeof(SpecEntityData)) is true for SpecEntityData and for each
				// of its base types, so the row base classes' own public properties are not turned
				// into attributes. Indexers are skipped because reading them needs arguments.
				if (prop.DeclaringType.IsAssignableFrom(typeof(SpecEntityData)) || prop.GetIndexParameters().Length > 0)
				{
					continue;
				}
				// Names that already have an attribute are skipped, so calling EnumProps again
				// does not duplicate attributes.
				if (GetAttribute(prop.Name) == null)
				{
					AttributeList.Add(new SpecAttribute(this, prop));
				}
			}
			// Runs once after all additions, so the attribute structures reflect the whole new
			// list.
			RebuildAttributes();
		}

		/// <summary>
		/// 行を読み直します。利用中のコンテキストにも再計算を要求します。
		/// </summary>
		internal virtual void Refresh()
		{
			InvalidateIndex();
			RefreshContexts();
		}
	}
}
