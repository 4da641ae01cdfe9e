/*
 * Keeps the set of attribute-based index keys for an entity and forwards row events to them.
 * GetOrAddKey looks a key up first and registers a new single-key or multi-key instance when none
 * fits. The list is kept ordered by descending key count, and the lookups rely on that order to
 * prefer wider keys. The static helpers turn key values into a bucket from 0 to 9999.
 */
using System;
using System.Collections.Generic;

namespace TalroRix.Contexer
{
	internal class IndexKeyRegistry
	{
		private List<AttributeKey> indexers = new List<AttributeKey>();

		/// <summary>
		/// Takes the remainder of the hash by 10000 and folds negatives up. Hash 123456 gives 3456;
		/// hash -3 gives remainder -3 and then 9997; null gives 0.
		/// </summary>
		internal static int HashBucket(object value)
		{
			if (value == null) return 0;
			int i = value.GetHashCode();
			Math.DivRem(i, 10000, out i);
			if (i < 0) i = 10000 + i;
			return i;
		}

		internal static int CombinedHashBucket(object[] values)
		{
			int hash = 0;
			foreach (object obj in values)
			{
				// A null value is hashed as DBNull, so it still adds a fixed amount to the sum.
				object value = (obj == null) ? DBNull.Value : obj;
				hash += value.GetHashCode();
			}
			Math.DivRem(hash, 10000, out hash);
			if (hash < 0) hash = 10000 + hash;

			return hash;
		}

		/// <summary>
		/// values must have at least keys.Count slots. A null attribute, or a value that
		/// Model.IsNull accepts, is stored as null.
		/// </summary>
		internal static void FillValues(ref object[] values, IList<Entity.Attribute> keys, EntityData data)
		{
			int ki = 0;
			foreach (Entity.Attribute i in keys)
			{
				if (i == null)
				{
					values[ki] = null;
				}
				else
				{
					object value = data[i];
					if (Model.IsNull(value))
					{
						values[ki] = null;
					}
					else
					{
						values[ki] = value;
					}
				}

				ki++;	// for 文ではなくここでインクリメントする
			}
		}


		internal void RaiseBeforeUpdate(EntityData data)
		{
			for (int i = indexers.Count, li = 0; li < i; li++)
			{
				indexers[li].AddData(data);
			}
		}

		internal void RaiseAfterUpdate(EntityData data)
		{
			for (int i = indexers.Count, li = 0; li < i; li++)
			{
				indexers[li].RemoveData(data);
			}
		}

		internal void RaiseChanged(EntityData data, Entity.Attribute eKey)
		{
			if (data.Slots == null) return;		// 一時エンティティデータ
			for (int i = 0; i < indexers.Count; i++)
			{
				// A null attribute refreshes every key; otherwise only the keys that use that
				// attribute are refreshed.
				if (eKey == null || indexers[i].ContainsAttribute(eKey))
				{
					indexers[i].UpdateRow(data);
				}
			}
		}

		internal AttributeKey2 GetOrAddKey(Entity.Attribute key)
		{
			if (key == null) return null;
			AttributeKey2 result = FindKey(key);
			if (result != null)
			{
				return result;
			}

			// 見つからないインデックスを作る
			result = new AttributeKey2(key);
			RegisterKey(result);
			return result;
		}

		/// <summary>
		/// Full-field matching means a key with more or fewer attributes is never reused. A
		/// one-attribute list gets the single-key type.
		/// </summary>
		internal AttributeKey GetOrAddKey(IList<Entity.Attribute> keys)
		{
			AttributeKey result = FindKey(keys, true);
			if (result != null)
			{
				return result;
			}

			// 見つからないインデックスを作る
			if (keys.Count == 1)
			{
				result = new AttributeKey2(keys[0]);
			}
			else
			{
				Entity.Attribute[] akeys = new Entity.Attribute[keys.Count];
				keys.CopyTo(akeys, 0);
				result = new AttributeArrayKey(akeys);
			}
			RegisterKey(result);
			return result;
		}

		internal void GetOrAddKey(Entity.Index index)
		{
			List<Entity.Attribute> indexKeys = index.Keys;
			// An index without keys registers nothing, and a single key goes to the single-key
			// overload.
			if (indexKeys.Count == 0) return;
			if (indexKeys.Count == 1)
			{
				GetOrAddKey(indexKeys[0]);
				return;
			}

			GetOrAddKey(indexKeys);
		}

		/// <summary>
		/// Inserts the new key before the first key with fewer attributes, so the list stays sorted
		/// by descending count and equal counts keep arrival order. For example, counts [3,1,1]
		/// plus a 2-key give [3,2,1,1]. ReferrerIndex is the count before insertion, not the final
		/// position: 3 in that example.
		/// </summary>
		private void RegisterKey(AttributeKey newIndexer)
		{
			int newIndexKeyCount;
			if (newIndexer is AttributeKey2)
			{
				newIndexKeyCount = 1;
			}
			else
			{
				newIndexKeyCount = (newIndexer as AttributeArrayKey).attributes.Length;
			}
			newIndexer.ReferrerIndex = indexers.Count;

			bool added = false;
			for (int i = 0; i < indexers.Count; i++)
			{
				AttributeKey indexer = indexers[i];
				int LoopKeysCount;
				if (indexer is AttributeKey2)
				{
					LoopKeysCount = 1;
				}
				else
				{
					LoopKeysCount = (indexer as AttributeArrayKey).attributes.Length;
				}

				if (LoopKeysCount < newIndexKeyCount)
				{
					indexers.Insert(i, newIndexer);
					added = true;
					break;
				}
			}

			if (!added)
			{	// 末尾に追加
				indexers.Add(newIndexer);
			}
		}

		internal void RemoveIndexKey(Entity.Index index)
		{
			AttributeKey foundIndexer = FindKey(index.Keys, true);
			if (foundIndexer != null)
			{
				// The remaining keys keep their ReferrerIndex after a removal.
				indexers.Remove(foundIndexer);
			}
		}

		internal AttributeKey2 FindKey(Entity.Attribute key)
		{
			AttributeKey found = null;
			for (int i = 0; i < indexers.Count; i++)
			{
				if (indexers[i].Matches(key))
				{
					found = indexers[i];
					break;
				}
			}
			// Only the first match in list order is considered. If that match is a multi-key
			// instance, the cast yields null even when a later single-key instance would match.
			return found as AttributeKey2;
		}

		/// <summary>
		/// 指定したキーを利用するインデクサを取得します。
		/// </summary>
		/// <param name="keys"></param>
		/// <param name="fullFieldMatch">true の場合、指定されたキー数と完全一致するインデクサのみを返します。</param>
		/// <returns></returns>
		internal AttributeKey FindKey(ICollection<Entity.Attribute> keys, bool fullFieldMatch)
		{
			AttributeKey found = null;
			for (int i = 0; i < indexers.Count; i++)
			{
				if (indexers[i].MatchesAny(keys))
				{
					if (!fullFieldMatch || indexers[i].KeyCount == keys.Count)
					{
						found = indexers[i];
						break;
					}
				}
			}
			return found;
		}

		internal void Clear()
		{
			indexers.Clear();
		}

		internal void ResetAll()
		{
			foreach (AttributeKey _indexer in indexers)
			{
				_indexer.ResetIndexKeys();
			}
		}

		internal int KeyCount
		{
			get
			{
				return indexers.Count;
			}
		}
	}
}
