/*
 * Index on attribute values. Each registered EntityData gets a comparable entry stored in its slot
 * array at ReferrerIndex, and the data goes into a bucket keyed by that entry's hash code. Select
 * finds the bucket by the probe entry's hash, keeps only exact matches and sorts them by Ordinal.
 * UpdateRow rewrites the entry in place and moves the data to another bucket only when the hash
 * changes. ReferrerIndex has to be set before AddData, because it picks the slot.
 */
using System.Collections.Generic;

namespace TalroRix.Contexer
{
	/// <summary>
	/// 属性の値でデータを引くための検索キー（インデックス）の基底クラスです。
	/// データごとのエントリをデータのスロットに置き、ハッシュの区分ごとにデータを保持します。
	/// </summary>
	internal abstract class AttributeKey
	{
		/// <summary>
		/// Maps an entry hash code to the data whose entries currently have that hash; one bucket
		/// can hold several distinct values.
		/// </summary>
		private readonly Dictionary<int, List<EntityData>> buckets = new Dictionary<int, List<EntityData>>();

		private int referrerIndex;

		/// <summary>
		/// データのスロット上の位置を取得・設定します。
		/// </summary>
		internal int ReferrerIndex
		{
			get { return referrerIndex; }
			set { referrerIndex = value; }
		}

		/// <summary>
		/// 属性数を返します。
		/// </summary>
		internal abstract int KeyCount { get; }

		/// <summary>
		/// 1つの属性だけから成るキーかどうかを判断します。
		/// </summary>
		internal abstract bool Matches(Entity.Attribute atr);

		/// <summary>
		/// 指定した属性でこのキーを引けるかどうかを判断します。
		/// </summary>
		internal abstract bool MatchesAny(ICollection<Entity.Attribute> atrs);

		/// <summary>
		/// データのエントリを作ります。
		/// </summary>
		protected abstract ComparableEntityBase CreateEntry(EntityData entityData);

		/// <summary>
		/// 属性を含むかどうかを判断します。
		/// </summary>
		internal abstract bool ContainsAttribute(Entity.Attribute atr);

		/// <summary>
		/// データのハッシュ区分を計算します。
		/// </summary>
		protected abstract int ComputeHash(EntityData entityData);

		/// <summary>
		/// データを登録します。
		/// </summary>
		internal void AddData(EntityData data)
		{
			ComparableEntityBase entry = CreateEntry(data);
			data.SetSlot(referrerIndex, entry);
			GetBucket(entry.GetHashCode(), true).Add(data);
		}

		/// <summary>
		/// データの登録を外します。
		/// </summary>
		internal void RemoveData(EntityData data)
		{
			// Data never added here (no slot array, or one too short) has no entry, so removing it
			// does nothing.
			ComparableEntityBase entry = GetEntry(data);
			if (entry == null)
			{
				return;
			}
			List<EntityData> bucket = GetBucket(entry.GetHashCode(), false);
			if (bucket != null)
			{
				bucket.Remove(data);
			}
			data.SetSlot(referrerIndex, null);
		}

		/// <summary>
		/// 値が変わったデータのエントリを更新し、区分を移し替えます。
		/// </summary>
		internal void UpdateRow(EntityData data)
		{
			ComparableEntityBase entry = GetEntry(data);
			if (entry == null)
			{
				AddData(data);
				return;
			}
			// The old hash is read before CopyFrom overwrites the entry; without it the data could
			// not be found in its old bucket.
			int oldHash = entry.GetHashCode();
			entry.CopyFrom(data);
			int newHash = entry.GetHashCode();
			// An unchanged hash leaves the data in its bucket; only the entry values were
			// refreshed.
			if (oldHash == newHash)
			{
				return;
			}
			List<EntityData> bucket = GetBucket(oldHash, false);
			if (bucket != null)
			{
				bucket.Remove(data);
			}
			GetBucket(newHash, true).Add(data);
		}

		/// <summary>
		/// 登録済みのデータを全て外します。
		/// </summary>
		internal void ResetIndexKeys()
		{
			buckets.Clear();
		}

		/// <summary>
		/// エントリと値が一致するデータを、登録順に返します。
		/// </summary>
		internal List<EntityData> Select(ComparableEntityBase entry)
		{
			List<EntityData> result = new List<EntityData>();
			List<EntityData> bucket = GetBucket(entry.GetHashCode(), false);
			if (bucket == null)
			{
				return result;
			}
			foreach (EntityData data in bucket)
			{
				ComparableEntityBase own = GetEntry(data);
				// Equal hash codes do not mean equal values, so each candidate is compared in
				// full.
				if (own != null && own.CompareTo(entry) == 0)
				{
					result.Add(data);
				}
			}
			// Bucket order depends on add and move history; sorting by Ordinal restores
			// registration order, e.g. ordinals 7, 2, 5 come back as 2, 5, 7.
			result.Sort((a, b) => a.Ordinal.CompareTo(b.Ordinal));
			return result;
		}

		private ComparableEntityBase GetEntry(EntityData data)
		{
			ComparableEntityBase[] slots = data.Slots;
			if (slots == null || slots.Length <= referrerIndex)
			{
				return null;
			}
			return slots[referrerIndex];
		}

		private List<EntityData> GetBucket(int hash, bool create)
		{
			List<EntityData> bucket;
			// With create false a missing bucket comes back as null, and every caller that passes
			// false checks for it.
			if (!buckets.TryGetValue(hash, out bucket) && create)
			{
				bucket = new List<EntityData>();
				buckets.Add(hash, bucket);
			}
			return bucket;
		}
	}
}
