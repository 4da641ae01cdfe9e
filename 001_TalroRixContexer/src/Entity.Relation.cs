/*
 * Links a home attribute to an away attribute; the entities are not stored but read from those
 * attributes, so HomeEntity and AwayEntity follow whenever an attribute is reassigned. The three
 * behaviour flags are plain settings, and template status is looked up through the home entity's
 * template. Entity.ResetAttributes attaches each relation to its away attribute, and Attribute.fny
 * finds one by its home attribute.
 */
namespace TalroRix.Contexer
{
	public partial class Entity
	{
		/// <summary>
		/// エンティティ間の関連を表します。起点（ホーム）側の属性の値でリンク先（アウェイ）側のデータを引きます。
		/// </summary>
		public class Relation
		{
			private string id;
			private string originId;
			private Attribute homeAttribute;
			private Attribute awayAttribute;
			private bool affectEdit;
			private bool restrictDelete;
			private bool keepChain;

			/// <summary>
			/// コンストラクタ。
			/// </summary>
			public Relation(string id)
			{
				this.id = id;
			}

			/// <summary>
			/// 識別子を取得・設定します。
			/// </summary>
			public string Id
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
			/// 起点側の属性を取得・設定します。
			/// </summary>
			public Attribute HomeAttribute
			{
				get { return homeAttribute; }
				set { homeAttribute = value; }
			}

			/// <summary>
			/// リンク先側の属性を取得・設定します。
			/// </summary>
			public Attribute AwayAttribute
			{
				get { return awayAttribute; }
				set { awayAttribute = value; }
			}

			/// <summary>
			/// 起点側のエンティティを取得します。
			/// </summary>
			public Entity HomeEntity
			{
				get { return homeAttribute != null ? homeAttribute.EntityClass : null; }
			}

			/// <summary>
			/// リンク先側のエンティティを取得します。
			/// </summary>
			public Entity AwayEntity
			{
				get { return awayAttribute != null ? awayAttribute.EntityClass : null; }
			}

			/// <summary>
			/// リンク先のキーの変更を起点側へ反映するかどうかを取得・設定します。
			/// </summary>
			public bool AffectEdit
			{
				get { return affectEdit; }
				set { affectEdit = value; }
			}

			/// <summary>
			/// 参照されているリンク先データの削除を禁止するかどうかを取得・設定します。
			/// </summary>
			public bool RestrictDelete
			{
				get { return restrictDelete; }
				set { restrictDelete = value; }
			}

			/// <summary>
			/// 起点側のデータに合わせてリンク先のデータを作成・削除するかどうかを取得・設定します。
			/// </summary>
			public bool KeepChain
			{
				get { return keepChain; }
				set { keepChain = value; }
			}

			/// <summary>
			/// テンプレートから取り込んだ関連かどうかを取得します。
			/// </summary>
			public bool IsTemplate
			{
				get
				{
					// The lookup goes through the home side only; a relation with no home
					// attribute is never a template relation.
					Entity home = HomeEntity;
					return originId != null && home != null && home.Template != null
						&& home.Template.GetValue<Relation>(originId) != null;
				}
			}

			/// <summary>
			/// 他の関連の動作設定を複製します。属性は複製しません。
			/// </summary>
			public void CopyFrom(Relation source)
			{
				// Id, origin id and both attributes stay as they were on the target.
				affectEdit = source.affectEdit;
				restrictDelete = source.restrictDelete;
				keepChain = source.keepChain;
			}

			public override string ToString()
			{
				// Returns the id as given to the constructor or setter, which may be null.
				return id;
			}
		}
	}
}
