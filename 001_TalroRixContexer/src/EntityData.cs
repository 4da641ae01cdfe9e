/*
 * Holds one in-memory record of an Entity. Attribute values live in parallel arrays indexed by
 * each attribute's StoragePosition, with a flag per slot that tells whether it was set. Reads and
 * writes of related attributes are forwarded to the record found through the relation. That record
 * is cached per relation, and the cache is cleared once the away entity's ChangeVersion passes the
 * cache tick. Successful writes bump the version, notify the entity, pass key changes on to
 * referencing records and refresh cached relations. Other members flag matching ContextData rows
 * for update or insert, gather their error text, and create or remove records chained through
 * relations.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace TalroRix.Contexer;

public class EntityData
{
	private readonly Entity entity;

	/// <summary>
	/// Taken from the static counter in the constructor, so ids rise in creation order.
	/// </summary>
	private readonly ulong id;

	private static ulong nextId;

	/// <summary>
	/// -1 means the record is not placed. While it is -1, AssignValue stores related attributes
	/// locally, and Commit skips KeyIndex.
	/// </summary>
	private int ordinal = -1;

	private bool isFixed;

	private bool hasErrors;

	private DateTime lastModified;

	private object[] values;

	private bool[] assigned;

	/// <summary>
	/// Increased on every Assigned write, every key change and every Commit.
	/// </summary>
	private uint version;

	/// <summary>
	/// Sequence id recorded when the relation cache was last cleared, compared against the away
	/// entity's ChangeVersion.
	/// </summary>
	private uint relatedCacheTick;

	private Dictionary<Entity.Relation, EntityData> relatedCache;

	private ComparableEntityBase[] slots;

	public Entity EntityClass => entity;

	internal ulong Id => id;

	internal int Ordinal
	{
		get
		{
			return ordinal;
		}
		set
		{
			ordinal = value;
		}
	}

	internal bool IsFixed
	{
		get
		{
			return isFixed;
		}
		set
		{
			isFixed = value;
		}
	}

	internal DateTime LastModified
	{
		get
		{
			return lastModified;
		}
		set
		{
			lastModified = value;
		}
	}

	internal ComparableEntityBase[] Slots => slots;

	internal Dictionary<Entity.Relation, EntityData> RelatedCache => relatedCache;

	internal bool HasErrors
	{
		get
		{
			return hasErrors;
		}
		set
		{
			hasErrors = value;
		}
	}

	internal uint Version => version;

	/// <summary>
	/// 主キーの値が他のデータと重複しているかどうかを取得します。
	/// </summary>
	internal bool IsKeyDuplicated
	{
		get
		{
			object keyValue = GetKeyValue();
			// An empty key never counts as a duplicate. Otherwise any other record listed under
			// the same key value does.
			if (Model.IsNullOrEmpty(keyValue))
			{
				return false;
			}
			List<EntityData> dataList = entity.GetDataList(entity.PrimaryKey, keyValue);
			if (dataList == null)
			{
				return false;
			}
			foreach (EntityData data in dataList)
			{
				if (data != this)
				{
					return true;
				}
			}
			return false;
		}
	}

	public object this[string key]
	{
		get
		{
			// A null key or an unknown attribute name yields DBNull.Value, not null.
			if (key == null)
			{
				return DBNull.Value;
			}
			Entity.Attribute attribute = entity.GetAttribute(key);
			if (attribute == null)
			{
				return DBNull.Value;
			}
			return this[attribute];
		}
		set
		{
			if (key == null)
			{
				return;
			}
			Entity.Attribute attribute = entity.GetAttribute(key);
			// Writes to the primary key by name are ignored. An unknown name reaches AssignValue
			// as null, which returns Fail.
			if (!(entity.PrimaryKey == attribute))
			{
				this[attribute] = value;
			}
		}
	}

	public virtual object this[Entity.Attribute attribute]
	{
		get
		{
			if (attribute == null)
			{
				return DBNull.Value;
			}
			// Attributes with HasRelation are read through the related record rather than from this
			// record's own slots; when no related record is found, the locally stored value is
			// returned instead.
			if (attribute.HasRelation)
			{
				EntityData entityData = GetRelated(attribute.Relation);
				if (entityData != null)
				{
					return entityData[attribute.LinkAttribute];
				}
			}
			TryGetStoredValue(attribute, out var stored);
			return stored;
		}
		set
		{
			AssignValue(attribute, value);
		}
	}

	internal EntityData(Entity entityClass)
	{
		ulong num = nextId;
		nextId = num + 1;
		id = num;
		entity = entityClass;
		// One slot per attribute, indexed by the attribute's StoragePosition; StoreValue grows both
		// arrays if an attribute's position is past the end.
		values = new object[entityClass.AttributeList.Count];
		assigned = new bool[values.Length];
	}

	internal virtual AssignResult AssignValue(Entity.Attribute attribute, object value)
	{
		if (attribute == null)
		{
			return AssignResult.Fail;
		}
		// Key writes go through SetKeyValue, which also passes the change on to referencing
		// records.
		if (entity.PrimaryKey == attribute)
		{
			return SetKeyValue(value, affectRelation: true);
		}
		// Relations are followed only for placed records. Before placement the value is stored in
		// this record's own slot.
		if (ordinal != -1 && attribute.HasRelation)
		{
			if (!attribute.IsRelationEditable)
			{
				return AssignResult.NotChanged;
			}
			EntityData entityData = GetRelated(attribute.Relation);
			if (entityData != null)
			{
				return entityData.AssignValue(attribute.LinkAttribute, value);
			}
		}
		if (attribute.EntityClass != entity)
		{
			throw new Exception("予期しない動作:エンティティに属さない属性が指定されました。");
		}
		object oldValue = null;
		// The old value is captured only when it will be needed to update referencing records.
		if (attribute.IsReferenced)
		{
			TryGetStoredValue(attribute, out oldValue);
		}
		AssignResult assignResult = StoreValue(attribute, value);
		if (assignResult != AssignResult.Assigned)
		{
			return assignResult;
		}
		// The version bump and the NotifyValueChanged notification happen only on Assigned, so NotChanged,
		// CantNull and NotUnique leave version and listeners untouched.
		IncrementVersion();
		entity.NotifyValueChanged(this, attribute);
		if (attribute.IsReferenced)
		{
			PropagateKeyChange(value, oldValue, attribute);
		}
		if (relatedCache != null)
		{
			RefreshRelated(attribute);
		}
		return assignResult;
	}

	private bool TryGetStoredValue(Entity.Attribute attribute, out object value)
	{
		int position = attribute.StoragePosition;
		if (position < values.Length && assigned[position])
		{
			value = values[position];
			return true;
		}
		value = DBNull.Value;
		return false;
	}

	private AssignResult StoreValue(Entity.Attribute attribute, object value)
	{
		// Checks run in this order: conversion to DataType, the not-null rule, the FindIndex
		// uniqueness check, then comparison with the current value.
		if (!Model.IsValueOfType(value, attribute.DataType))
		{
			Model.TryCastObject(attribute.DataType, value, out var converted);
			value = converted;
		}
		if (attribute.IsNotNull && Model.IsNullOrEmpty(value))
		{
			return AssignResult.CantNull;
		}
		if (entity.FindIndex(attribute, value, this) != null)
		{
			return AssignResult.NotUnique;
		}
		int position = attribute.StoragePosition;
		if (values.Length <= position)
		{
			Array.Resize(ref values, position + 1);
			Array.Resize(ref assigned, position + 1);
		}
		// IComparable values compare with Equals, so a boxed 5 against 5 gives NotChanged. Other
		// values compare by reference.
		if (values[position] is IComparable && value is IComparable)
		{
			if (((IComparable)values[position]).Equals(value))
			{
				return AssignResult.NotChanged;
			}
		}
		else if (values[position] == value)
		{
			return AssignResult.NotChanged;
		}
		// The first write of an empty value into an unset slot stores it but reports NotChanged,
		// so no version bump or notification follows. A null value leaves the slot unassigned,
		// while DBNull.Value marks it assigned.
		bool flag = !assigned[position];
		values[position] = value;
		assigned[position] = value != null;
		if (flag && Model.IsNullOrEmpty(value))
		{
			return AssignResult.NotChanged;
		}
		return AssignResult.Assigned;
	}

	public void SetKeyValue(object value)
	{
		SetKeyValue(value, affectRelation: true);
	}

	internal AssignResult SetKeyValue(object value, bool affectRelation)
	{
		Entity.Attribute primaryKey = entity.PrimaryKey;
		if (primaryKey == null)
		{
			return AssignResult.NotChanged;
		}
		// The old key is read before storing so that referencing records holding it can be found.
		TryGetStoredValue(primaryKey, out var value2);
		AssignResult assignResult = StoreValue(primaryKey, value);
		if (assignResult != AssignResult.Assigned)
		{
			return assignResult;
		}
		IncrementVersion();
		entity.NotifyValueChanged(this, primaryKey);
		// Passing affectRelation false changes the key without updating referencing records.
		if (affectRelation && primaryKey.IsReferenced)
		{
			PropagateKeyChange(value, value2, primaryKey);
		}
		return assignResult;
	}

	public object GetKeyValue()
	{
		if (entity.PrimaryKey != null && TryGetStoredValue(entity.PrimaryKey, out var value))
		{
			return value;
		}
		return null;
	}

	public void ClearData()
	{
		// Values, flags and cached relations are cleared, but version, ordinal and id are left as
		// they are.
		Array.Clear(values, 0, values.Length);
		Array.Clear(assigned, 0, assigned.Length);
		if (relatedCache != null)
		{
			relatedCache.Clear();
		}
	}

	public void Copy(EntityData source)
	{
		CopyAll(source, create: false);
	}

	/// <summary>
	/// 追加後に設定した値を確定し、エンティティのインデックスへ反映します。
	/// </summary>
	internal void Commit()
	{
		IncrementVersion();
		if (ordinal != -1)
		{
			entity.KeyIndex.RaiseChanged(this, null);
		}
	}

	internal void MarkUpdated(ContextData owner, Entity.Attribute updateField, bool keepOwner)
	{
		object keyValue = GetKeyValue();
		// Looks at each Connect context with write permission. When updateField is given, the
		// context must have a writable property for it; when it is null, property stays null. The
		// record's ContextData is found by key, or by scanning DataList for Element == this when
		// the key is empty. keepOwner leaves owner unflagged.
		foreach (Context context in entity.Contexts)
		{
			if (context.ContextType != Context.UseType.Connect || !context.Connection.IsWritePermitted())
			{
				continue;
			}
			Context.Property property;
			if (updateField == null)
			{
				property = null;
			}
			else
			{
				property = context.GetProperty(updateField);
				if (property == null || !context.Connection.IsWritePermitted(property))
				{
					continue;
				}
			}
			if (Model.IsNullOrEmpty(keyValue))
			{
				foreach (ContextData data in context.DataList)
				{
					if (!(data.Element != this))
					{
						if (keepOwner && data == owner)
						{
							break;
						}
						data.SetUpdateFlag(property);
						break;
					}
				}
				continue;
			}
			ContextData contextData = context[keyValue];
			if (contextData != null && (!keepOwner || contextData != owner))
			{
				contextData.SetUpdateFlag(property);
			}
		}
	}

	internal void MarkInserted(ContextData owner)
	{
		// Needs a key. The owner's own context and the owner row are skipped, and the context is
		// touched before the insert flag is set.
		object keyValue = GetKeyValue();
		if (keyValue == null)
		{
			return;
		}
		foreach (Context context in entity.Contexts)
		{
			if (context.ContextType != Context.UseType.Connect || !context.Connection.IsWritePermitted())
			{
				continue;
			}
			if (owner == null || owner.Context != context)
			{
				ContextData contextData = context[keyValue];
				if (contextData != null && (owner == null || contextData != owner))
				{
					context.Touch();
					contextData.SetInsertFlag(true);
				}
			}
		}
	}

	private void CopyAll(EntityData source, bool create)
	{
		foreach (Entity.Attribute attribute in entity.AttributeList)
		{
			// Key attributes (IsPrimaryKey) are skipped here; CopyAttribute is the path that routes a key
			// through SetKeyValue.
			if (!attribute.IsPrimaryKey)
			{
				CopyAttribute(source, attribute);
			}
		}
	}

	internal void CopyAttribute(EntityData sourceData, Entity.Attribute attribute)
	{
		// The value is read through the indexer, so related attributes resolve through their
		// relation. Only non-related values are stored, and StoreValue skips the version bump and
		// notification.
		object value = sourceData[attribute];
		if (attribute.IsPrimaryKey)
		{
			SetKeyValue(value);
		}
		else if (!attribute.HasRelation)
		{
			StoreValue(attribute, value);
		}
	}

	internal bool MatchesQuery(AttributeStore matchKey)
	{
		// Every attribute assigned in matchKey must be equal. A matchKey with nothing assigned
		// matches.
		foreach (Entity.Attribute key in matchKey.GetAssignedAttributes())
		{
			if (!Model.EqualsValue(this[key], matchKey[key], key.DataType))
			{
				return false;
			}
		}
		return true;
	}

	internal bool ValueEquals(Entity.Attribute attribute, object value)
	{
		return Model.EqualsValue(this[attribute], value, attribute.DataType);
	}

	internal string GetErrorDetail()
	{
		StringBuilder stringBuilder = new StringBuilder();
		object keyValue = GetKeyValue();
		foreach (Context context in entity.Contexts)
		{
			if (Model.IsNullOrEmpty(keyValue))
			{
				// Without a key, the first ContextData whose Element is this is used for each
				// context. When nothing is collected, hasErrors is reset and null is returned.
				foreach (ContextData data in context.DataList)
				{
					if (!(data.Element != this))
					{
						if (!string.IsNullOrEmpty(data.ErrorDetail))
						{
							stringBuilder.AppendLine(data.ErrorDetail);
						}
						break;
					}
				}
				continue;
			}
			ContextData contextData = context[keyValue];
			if (contextData != null && !string.IsNullOrEmpty(contextData.ErrorDetail))
			{
				stringBuilder.AppendLine(contextData.ErrorDetail);
			}
		}
		if (stringBuilder.Length == 0)
		{
			hasErrors = false;
			return null;
		}
		return stringBuilder.ToString();
	}

	internal void IncrementVersion()
	{
		version++;
	}

	private void PropagateKeyChange(object value, object oldValue, Entity.Attribute primaryAttribute)
	{
		// There is nothing to pass on when the old value is null. Example: a key changing from "A"
		// to "B" reassigns "B" to every home record holding "A" in HomeAttribute, for each
		// AffectEdit relation. Each changed record is marked updated, and the home entity
		// refreshes once per relation.
		if (Model.IsNull(oldValue))
		{
			return;
		}
		foreach (Entity.Relation item in primaryAttribute.Relations)
		{
			if (!item.AffectEdit)
			{
				continue;
			}
			Entity.Attribute homeAttribute = item.HomeAttribute;
			Entity homeEntity = item.HomeEntity;
			List<EntityData> dataList = homeEntity.GetDataList(homeAttribute, oldValue);
			if (dataList == null)
			{
				continue;
			}
			bool flag = false;
			foreach (EntityData item2 in dataList)
			{
				if (item2.AssignValue(homeAttribute, value) == AssignResult.Assigned)
				{
					item2.MarkUpdated(null, homeAttribute, keepOwner: true);
					flag = true;
				}
			}
			if (flag)
			{
				homeEntity.PrepareData();
				homeEntity.NotifyChanged();
				homeEntity.RefreshContexts();
			}
		}
	}

	internal Entity.Index FindBestIndex()
	{
		Entity.Index result = null;
		int num = 0;
		foreach (Entity.Index index in entity.IndexList)
		{
			// Skips index id 0 and any index with no more keys than the best so far. The result is
			// the index with the most keys whose values are all non-empty; on a tie the earlier
			// index stays.
			if (index.Id == 0 || num >= index.Keys.Count)
			{
				continue;
			}
			bool flag = false;
			foreach (Entity.Attribute key in index.Keys)
			{
				if (!Model.IsNullOrEmpty(this[key]))
				{
					flag = true;
					continue;
				}
				flag = false;
				break;
			}
			if (flag)
			{
				num = index.Keys.Count;
				result = index;
			}
		}
		return result;
	}

	internal bool CanDelete()
	{
		foreach (Entity.Relation relation in entity.Project.EntityRelationList)
		{
			// Deletion is blocked when a RestrictDelete relation with this entity on the away side
			// has home records pointing at this record's away value.
			if (!(relation.AwayEntity != entity) && relation.RestrictDelete)
			{
				Entity.Attribute awayAttribute = relation.AwayAttribute;
				List<EntityData> dataList = relation.HomeEntity.GetDataList(relation.HomeAttribute, this[awayAttribute]);
				if (dataList != null && dataList.Count > 0)
				{
					return false;
				}
			}
		}
		return true;
	}

	internal void CreateChainedData()
	{
		foreach (Entity.Relation relation in entity.Project.EntityRelationList)
		{
			// Applies to KeepChain relations where this entity is the home side and no related
			// record exists. If HomeAttribute has a value, it seeds the new away record. Otherwise
			// the linked attributes are copied, and AwayAttribute is read back into HomeAttribute
			// after AddData.
			if (!(relation.HomeEntity != entity) && relation.KeepChain && GetRelated(relation) == null)
			{
				Entity awayEntity = relation.AwayEntity;
				EntityData entityData = awayEntity.CreateData();
				bool flag = Model.IsNull(this[relation.HomeAttribute]);
				if (!flag)
				{
					entityData[relation.AwayAttribute] = this[relation.HomeAttribute];
				}
				else
				{
					foreach (Entity.Attribute attribute in relation.HomeEntity.AttributeList)
					{
						if (attribute.Relation == relation)
						{
							entityData[attribute.LinkAttribute] = this[attribute];
						}
					}
				}
				awayEntity.AddData(entityData);
				if (flag)
				{
					this[relation.HomeAttribute] = entityData[relation.AwayAttribute];
				}
				awayEntity.NotifyChainedInsert(entityData);
			}
		}
	}

	internal void RemoveChainedData()
	{
		foreach (Entity.Relation relation in entity.Project.EntityRelationList)
		{
			if (!(relation.AwayEntity != entity) && relation.KeepChain)
			{
				Entity homeEntity = relation.HomeEntity;
				List<EntityData> dataList = homeEntity.GetDataList(relation.HomeAttribute, this[relation.AwayAttribute]);
				if (dataList == null)
				{
					continue;
				}
				foreach (EntityData item in dataList)
				{
					// Fixed records and records whose own deletion is restricted are kept.
					if (!item.IsFixed && item.CanDelete())
					{
						homeEntity.RemoveData(item);
					}
				}
			}
		}
	}

	internal EntityData GetRelatedData(Entity.Attribute attribute)
	{
		if (attribute.HasRelation)
		{
			return GetRelated(attribute.Relation);
		}
		Entity.Relation relation = attribute.FindHomeRelation();
		if (relation != null)
		{
			return GetRelated(relation);
		}
		// An attribute with no relation either way belongs to this record itself.
		return this;
	}

	internal bool TryGetRelated(Entity.Relation relation, out EntityData child)
	{
		if (relatedCache == null)
		{
			child = null;
			return false;
		}
		// A stale cache is cleared before the lookup, so a stale entry is never returned.
		if (relatedCacheTick < relation.AwayEntity.ChangeVersion)
		{
			ClearRelatedCache();
		}
		return relatedCache.TryGetValue(relation, out child);
	}

	private EntityData GetRelated(Entity.Relation relation)
	{
		if (relatedCache == null)
		{
			relatedCache = new Dictionary<Entity.Relation, EntityData>();
		}
		else if (relatedCacheTick < relation.AwayEntity.ChangeVersion)
		{
			ClearRelatedCache();
		}
		EntityData value;
		bool flag;
		// A cache miss reserves the entry with null under the lock. The lookup fills it only when
		// HomeAttribute has a value, so a null result stays cached until the cache is cleared or
		// RefreshRelated runs.
		lock (relatedCache)
		{
			flag = relatedCache.TryGetValue(relation, out value);
			if (!flag)
			{
				relatedCache.Add(relation, value);
			}
		}
		Entity.Attribute homeAttribute = relation.HomeAttribute;
		if (!flag && HasValueFor(homeAttribute))
		{
			value = (relatedCache[relation] = relation.AwayEntity.GetData(relation.AwayAttribute, this[homeAttribute]));
		}
		return value;
	}

	internal void ClearRelatedCache()
	{
		if (relatedCache != null)
		{
			relatedCache.Clear();
			relatedCacheTick = Startup.NextSequenceId;
		}
	}

	private void RefreshRelated(Entity.Attribute attribute)
	{
		List<Entity.Relation> list = null;
		// Collects the cached relations keyed on the attribute just written, then looks each one
		// up again, or sets it to null when no home value is left.
		foreach (Entity.Relation key in new List<Entity.Relation>(relatedCache.Keys))
		{
			if (key.HomeAttribute == attribute)
			{
				if (list == null)
				{
					list = new List<Entity.Relation>();
				}
				list.Add(key);
			}
		}
		if (list == null)
		{
			return;
		}
		foreach (Entity.Relation item in list)
		{
			Entity.Attribute homeAttribute = item.HomeAttribute;
			EntityData entityData;
			if (HasValueFor(homeAttribute))
			{
				entityData = item.AwayEntity.GetData(item.AwayAttribute, this[homeAttribute]);
			}
			else
			{
				entityData = null;
			}
			relatedCache[item] = entityData;
		}
	}

	internal virtual bool HasValueFor(Entity.Attribute attribute)
	{
		if (attribute == null)
		{
			return false;
		}
		// Attributes with HasRelation always count as having a value, whatever their slot holds.
		if (attribute.HasRelation)
		{
			return true;
		}
		int position = attribute.StoragePosition;
		if (position < values.Length)
		{
			return assigned[position];
		}
		return false;
	}

	internal void SetSlot(int index, ComparableEntityBase table)
	{
		if (slots == null)
		{
			// The array grows to fit index, and the slots it skips stay null.
			slots = new ComparableEntityBase[index + 1];
		}
		if (slots.Length <= index)
		{
			Array.Resize(ref slots, index + 1);
		}
		slots[index] = table;
	}

	public override string ToString()
	{
		if (entity.PrimaryKey != null)
		{
			// Example: a key with Id "Code" and value 42 gives "Code=42(EntityData)".
			return string.Format("{0}={1}({2})", entity.PrimaryKey.Id, this[entity.PrimaryKey], GetType().Name);
		}
		return base.ToString();
	}
}
