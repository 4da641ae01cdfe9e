/*
 * Describes one attribute of an entity: its id, data type, storage slot in the entity's data and
 * its not-null, hidden, timestamp and edit-override flags. It may also have a relation through
 * which its value is read from a linked attribute. Primary-key status is not stored here but read
 * from the owning entity. The Relations list records the reverse direction, the relations that
 * point at this attribute, and Entity.ResetAttributes rebuilds it from the project's relation
 * list.
 */
using System.Collections.Generic;

namespace TalroRix.Contexer
{
	public partial class Entity
	{
		/// <summary>
		/// エンティティの属性（項目）を表します。
		/// </summary>
		public class Attribute
		{
			private readonly Entity entity;
			private string id;
			private string originId;
			private Model.DataTypes dataType = Model.DataTypes.String;
			/// <summary>
			/// -1 means no slot yet; Entity.RebuildAttributes assigns a free one.
			/// </summary>
			private int position = -1;
			private bool isNotNull;
			private bool isHidden;
			private bool isTimestamp;
			private bool hasEditOverride;
			private bool editOverride;
			private Relation relation;
			private Attribute linkAttribute;
			private bool isRelationEditable;
			private readonly List<Relation> relations = new List<Relation>();

			/// <summary>
			/// コンストラクタ。
			/// </summary>
			public Attribute(Entity entity)
			{
				this.entity = entity;
			}

			/// <summary>
			/// 識別子を取得・設定します。
			/// </summary>
			public virtual string Id
			{
				get { return id; }
				set { id = value; }
			}

			/// <summary>
			/// テンプレート由来の識別子を取得・設定します。
			/// </summary>
			public string OriginId
			{
				get { return originId; }
				set { originId = value; }
			}

			/// <summary>
			/// 読み取り専用かどうかを取得します。タイムスタンプ項目はデータベースが値を決めるため読み取り専用です。
			/// </summary>
			public virtual bool ReadOnly
			{
				// Here only the timestamp flag makes an attribute read-only; subclasses may
				// override this.
				get { return isTimestamp; }
			}

			/// <summary>
			/// データ型を取得・設定します。
			/// </summary>
			public Model.DataTypes DataType
			{
				get { return dataType; }
				set { dataType = value; }
			}

			/// <summary>
			/// 所属するエンティティを取得します。
			/// </summary>
			public Entity EntityClass
			{
				get { return entity; }
			}

			/// <summary>
			/// データ内の値の格納位置を取得・設定します。
			/// </summary>
			internal int StoragePosition
			{
				get { return position; }
				set { position = value; }
			}

			/// <summary>
			/// 空値を許さないかどうかを取得・設定します。
			/// </summary>
			public bool IsNotNull
			{
				get { return isNotNull; }
				set { isNotNull = value; }
			}

			/// <summary>
			/// 主キーかどうかを取得します。
			/// </summary>
			public bool IsPrimaryKey
			{
				// This is a reference comparison with the owner's key, so an attribute in another
				// entity with the same id is not counted as the key.
				get { return entity != null && entity.PrimaryKey == this; }
			}

			/// <summary>
			/// 非表示かどうかを取得・設定します。
			/// </summary>
			public bool IsHidden
			{
				get { return isHidden; }
				set { isHidden = value; }
			}

			/// <summary>
			/// 更新日時（タイムスタンプ）項目かどうかを取得・設定します。
			/// </summary>
			public bool IsTimestamp
			{
				get { return isTimestamp; }
				set { isTimestamp = value; }
			}

			/// <summary>
			/// テンプレートから取り込んだ属性かどうかを取得します。
			/// </summary>
			public bool IsTemplate
			{
				get
				{
					// True only when the attribute has an origin id and the owner's template still
					// resolves that id to an attribute.
					return originId != null && entity != null && entity.Template != null
						&& entity.Template.GetValue<Attribute>(originId) != null;
				}
			}

			/// <summary>
			/// 編集可否を個別に指定しているかどうかを取得・設定します。
			/// </summary>
			public bool HasEditOverride
			{
				get { return hasEditOverride; }
				set { hasEditOverride = value; }
			}

			/// <summary>
			/// 個別に指定した編集可否を取得・設定します。
			/// </summary>
			public bool EditOverride
			{
				get { return editOverride; }
				set
				{
					editOverride = value;
					// Assigning any value turns the override on; turning it off needs
					// HasEditOverride set to false.
					hasEditOverride = true;
				}
			}

			/// <summary>
			/// 値を読み取る関連を取得します。関連先の <see cref="LinkAttribute"/> の値をこの属性の値とします。
			/// </summary>
			public Relation Relation
			{
				get { return relation; }
				set { relation = value; }
			}

			/// <summary>
			/// 関連先で値を読み取る属性を取得・設定します。
			/// </summary>
			public Attribute LinkAttribute
			{
				get { return linkAttribute; }
				set { linkAttribute = value; }
			}

			/// <summary>
			/// 関連を通して値を読み取る属性かどうかを取得します。
			/// </summary>
			public bool HasRelation
			{
				// Both parts are required, so SetRelation with a null link attribute still leaves
				// HasRelation false.
				get { return relation != null && linkAttribute != null; }
			}

			/// <summary>
			/// 関連を通して関連先の値を書き換えてよいかどうかを取得・設定します。
			/// </summary>
			public bool IsRelationEditable
			{
				get { return isRelationEditable; }
				set { isRelationEditable = value; }
			}

			/// <summary>
			/// この属性を関連先（リンク先）とする関連の一覧を取得します。
			/// </summary>
			public List<Relation> Relations
			{
				get { return relations; }
			}

			/// <summary>
			/// 他のエンティティから関連で参照されているかどうかを取得します。
			/// </summary>
			public bool IsReferenced
			{
				get { return relations.Count > 0; }
			}

			/// <summary>
			/// 関連を通して値を読み取るように設定します。
			/// </summary>
			public void SetRelation(Relation relation, Attribute linkAttribute)
			{
				this.relation = relation;
				this.linkAttribute = linkAttribute;
			}

			/// <summary>
			/// 関連を通した値の読み取りを解除します。
			/// </summary>
			public void ClearRelation()
			{
				relation = null;
				linkAttribute = null;
				// Unlike SetRelation, clearing also resets IsRelationEditable, so a later relation
				// starts with it false.
				isRelationEditable = false;
			}

			/// <summary>
			/// この属性をリンク先とする関連を登録します。
			/// </summary>
			internal void AttachRelation(Relation relation)
			{
				// Attaching a relation that is already listed leaves the list unchanged.
				if (!relations.Contains(relation))
				{
					relations.Add(relation);
				}
			}

			/// <summary>
			/// 指定した属性の値を関連を通して読み取っているかどうかを判断します。
			/// </summary>
			internal bool ReadsValueOf(Attribute attribute)
			{
				// True for the attribute itself or for the link attribute it reads through a
				// relation. For example, an attribute linked to Customer.Name reads Customer.Name
				// but not Customer.Id.
				return this == attribute || (HasRelation && linkAttribute == attribute);
			}

			/// <summary>
			/// この属性を起点（ホーム）側のキーとする関連を返します。
			/// </summary>
			internal Relation FindHomeRelation()
			{
				if (entity == null || entity.Project == null)
				{
					return null;
				}
				// This scans the project's relations in order, and the first one whose home
				// attribute is this one wins.
				foreach (Relation item in entity.Project.EntityRelationList)
				{
					if (item.HomeAttribute == this)
					{
						return item;
					}
				}
				return null;
			}

			/// <summary>
			/// 主キーであれば主キーの指定を外します。
			/// </summary>
			public void UnsetPrimaryKey()
			{
				if (IsPrimaryKey)
				{
					// Writing the owner's field directly leaves the key unset. Going through
					// SetPrimaryKey(null) would instead pick or create an ID attribute.
					entity.primaryKey = null;
				}
			}

			/// <summary>
			/// 他の属性の設定を複製します。関連は複製しません。
			/// </summary>
			internal void CopyFrom(Attribute source)
			{
				// Id, storage slot, relation and link attribute stay as they are in the target. A
				// copied attribute therefore keeps its own slot, so data already stored under it
				// stays readable.
				dataType = source.dataType;
				isNotNull = source.isNotNull;
				isHidden = source.isHidden;
				isTimestamp = source.isTimestamp;
				hasEditOverride = source.hasEditOverride;
				editOverride = source.editOverride;
				isRelationEditable = source.isRelationEditable;
				originId = source.originId;
			}

			public override string ToString()
			{
				return id;
			}
		}
	}
}
