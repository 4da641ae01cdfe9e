/*
 * Describes a group of key attributes within an Entity, with a numeric id, a uniqueness flag and
 * an optional template origin. The key list is shared by reference: Entity.RemoveAttribute edits
 * it in place and Entity.GetIndex fills it with AddRange. DisplayString joins the key ids and is
 * also what Entity.fdp compares to find an index.
 */
using System.Collections.Generic;
using System.Text;

namespace TalroRix.Contexer
{
	public partial class Entity
	{
		/// <summary>
		/// エンティティのインデックス（キーとなる属性の組み合わせ）を表します。
		/// </summary>
		public class Index
		{
			private readonly Entity entity;
			private List<Attribute> keys = new List<Attribute>();
			private int id;
			private bool isUnique;
			private string originId;

			/// <summary>
			/// コンストラクタ。
			/// </summary>
			public Index(Entity entity)
			{
				this.entity = entity;
			}

			/// <summary>
			/// 所属するエンティティを取得します。
			/// </summary>
			public Entity Entity
			{
				get { return entity; }
			}

			/// <summary>
			/// キーとなる属性の一覧を取得・設定します。
			/// </summary>
			public List<Attribute> Keys
			{
				get { return keys; }
				// The setter swaps the list reference and does not mark the entity's index as
				// dirty.
				set { keys = value; }
			}

			/// <summary>
			/// 番号を取得・設定します。
			/// </summary>
			public int Id
			{
				get { return id; }
				set { id = value; }
			}

			/// <summary>
			/// 値の重複を許さないかどうかを取得・設定します。
			/// </summary>
			public bool IsUnique
			{
				get { return isUnique; }
				set { isUnique = value; }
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
			/// テンプレートから取り込んだインデックスかどうかを取得します。
			/// </summary>
			public bool IsTemplate
			{
				get
				{
					return originId != null && entity != null && entity.Template != null
						&& entity.Template.GetValue<Index>(originId) != null;
				}
			}

			/// <summary>
			/// キーの属性名を「,」で連ねた表示用の文字列を取得します。
			/// </summary>
			public string DisplayString
			{
				get
				{
					StringBuilder builder = new StringBuilder();
					foreach (Attribute key in keys)
					{
						// A comma goes before every id but the first: keys A and B give "A,B", and
						// an empty list gives an empty string.
						if (builder.Length > 0)
						{
							builder.Append(",");
						}
						builder.Append(key.Id);
					}
					return builder.ToString();
				}
			}

			/// <summary>
			/// 他のインデックスの設定を複製します。キーは複製しません。
			/// </summary>
			public void CopyFrom(Index source)
			{
				// Id and keys stay, so the target keeps its own number and attributes.
				isUnique = source.isUnique;
				originId = source.originId;
			}

			public override string ToString()
			{
				return DisplayString;
			}
		}
	}
}
