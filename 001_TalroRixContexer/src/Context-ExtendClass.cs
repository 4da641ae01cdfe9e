/*
 * Links three contexts so that each content record stands for one pair of a base record and an
 * axis record, identified by the base and axis key values stored in it. ApplyBaseKeys and
 * ApplyAxisKeys sync key properties into the content context. RefreshContentProperties caches the
 * content-only properties and builds a two-attribute index from BaseKey and AxisKey. The lookup,
 * resolve and create methods use that index, or a plain search while it is absent, to find the
 * content record for a pair and to create and link one on demand.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace TalroRix.Contexer
{
	partial class Context
	{
		/// <summary>データフィールドを伸張するために定義されるクラスです</summary>
		internal class ExtendClass
		{
			internal const int TotalKinds = 0x0C;
			internal const int KindBase = 0x01;
			internal const int KindAxis = 0x02;
			internal const int KindGantt = 0x03;
			internal const int KindContent = 0x04;
			internal const int KindTime = 0x05;
			internal const int KindKey = 0x06;
			internal const int KindValue = 0x07;
			internal const int KindLabel = 0x08;
			internal const int KindRange = 0x09;
			internal const int KindStyle = 0x0A;
			internal const int KindFilter = 0x0B;
			internal const int KindSort = 0x0C;
			internal const int KindGroup = 0x0D;
			/// <summary>
			/// Context whose records GetBaseRecord looks up and whose versions feed MaxEntityCount
			/// and MaxRecordCount; it is set only by the constructor and Copy leaves it as it is.
			/// </summary>
			Context baseContext;
			Context contentContext;
			Context axisContext; // axis
			Context ganttContext; // gantt
			/// <summary>
			/// Content-side properties holding the base and axis key values of each content record.
			/// Both must be set before RefreshContentProperties, FindExistingRecord or
			/// SelectLinkedRecords run, since these read their Attribute without a null check.
			/// </summary>
			Property baseKey;
			Property axisKey;
			/// <summary>
			/// Copy resolves this key against the axis context, not the content context.
			/// </summary>
			Property timeKey;
			Relation relation2;
			bool skipColumns;

			Entity.Relation baseRelation;// base extend
			Entity.Relation axisRelation;// axis extend

			/// <summary>
			/// Two-attribute index over BaseKey and AxisKey, built by RefreshContentProperties.
			/// While it is null, FindExistingRecord falls back to a search and SelectLinkedRecords
			/// selects no content record.
			/// </summary>
			AttributeKey lookupIndex;
			/// <summary>
			/// Table view created on the first GetFieldList call and reused after that.
			/// </summary>
			TableView fieldView;

			public Context ContentContext
			{
				get { return contentContext; }
				set { contentContext = value; }
			}
			public Context AxisContext
			{
				get { return axisContext; }
				set { axisContext = value; }
			}
			public Context GanttContext
			{
				get { return ganttContext; }
				set { ganttContext = value; }
			}

			public Relation Relation
			{
				get { return relation2; }
				set { relation2 = value; }
			}

			public Property BaseKey
			{
				get { return baseKey; }
				set { baseKey = value; }
			}
			internal Property AxisKey
			{
				get { return axisKey; }
				set { axisKey = value; }
			}
			/// <summary>
			/// Cache of content-kind properties that stays null until RefreshContentProperties
			/// first runs; PropertyList2 returns it without filling it, so it can be null there.
			/// </summary>
			List<Property> contentProperties;
			internal Property FirstVisibleColumn
			{
				get
				{
					// Filling the cache on first use also builds lookupIndex, so this getter needs
					// BaseKey and AxisKey already set; it returns null when no content property is
					// shown as a column.
					if (contentProperties == null)
					{
						RefreshContentProperties();
					}
					foreach (Property property in contentProperties)
					{
						if (property.ShowColumn)
							return property;
					}
					return null;
				}
			}
			internal Property TimeKey
			{
				get { return timeKey; }
				set { timeKey = value; }
			}

			/// <summary>
			/// EnsureTimeProperty reads PeriodInfo without a null check, so this can guard a call
			/// to it.
			/// </summary>
			internal bool AxisHasTimeline
			{
				get { return axisContext != null && axisContext.PeriodInfo != null; }
			}

			internal bool SkipColumns
			{
				get { return skipColumns; }
				set { skipColumns = value; }
			}

			internal List<Property> PropertyList2
			{
				get { return contentProperties; }
			}

			bool isVisibleInView = true;
			internal bool IsVisibleInView
			{
				get { return isVisibleInView; }
				set { isVisibleInView = value; }
			}

			public Entity.Relation BaseRelation
			{
				get { return baseRelation; }
				set { baseRelation = value; }
			}


			public Entity.Relation AxisRelation
			{
				get { return axisRelation; }
				set { axisRelation = value; }
			}


			/// <summary>
			/// The larger of the two ChangeVersion values of the base and axis entities, or 0 when either
			/// context is missing.
			/// </summary>
			internal uint MaxEntityCount
			{
				get
				{
					if (baseContext == null || axisContext == null)
					{
						return 0;
					}
					uint id1 = baseContext.EntityClass.ChangeVersion;
					uint id2 = axisContext.EntityClass.ChangeVersion;
					return id1 >= id2 ? id1 : id2;
				}
			}

			/// <summary>
			/// Same rule as MaxEntityCount but over the contexts' ViewVersion values: for example 7
			/// and 12 give 12, and 0 comes back when either context is missing.
			/// </summary>
			internal uint MaxRecordCount
			{
				get
				{
					if (baseContext == null || axisContext == null)
					{
						return 0;
					}
					uint id1 = baseContext.ViewVersion;
					uint id2 = axisContext.ViewVersion;
					return id1 > id2 ? id1 : id2;
				}
			}

			internal List<Property> ExtraPropertyList
			{
				get { return extraProperties; }
				set { extraProperties = value; }
			}

			List<Property> extraProperties;
			/// <summary>
			/// Takes the base, content and axis contexts in that order; keys and relations stay
			/// null until set through properties, Copy or the key methods.
			/// </summary>
			internal ExtendClass(Context aaClassForBase, Context bBaseContent, Context cAxis)
			{
				baseContext = aaClassForBase;
				contentContext = bBaseContent;
				axisContext = cAxis;
			}

			/// <summary>
			/// Rebuilds this instance from another one by matching ids, because the source's
			/// properties and relations belong to other contexts. Base and axis keys are looked up
			/// in this content context and the time key in this axis context. Relations go through
			/// the maps in the copy options, and one missing from its map becomes null because
			/// TryGetValue writes the default. The cached property list and index are not copied.
			/// </summary>
			public void Copy(ExtendClass source, CopyOptions setting)
			{
				var copy = source;

				if (copy.baseKey != null)
				{
					baseKey = contentContext.GetProperty(copy.baseKey.Id);
				}
				if (copy.axisKey != null)
				{
					axisKey = contentContext.GetProperty(copy.axisKey.Id);
				}
				if (copy.timeKey != null)
				{
					timeKey = axisContext.GetProperty(copy.timeKey.Id);
				}

				#region Entity.Relation and Context.Relation
				if (copy.baseRelation != null)
				{
					setting.entityRelationMap.TryGetValue(copy.baseRelation, out baseRelation);
				}
				if (copy.axisRelation != null)
				{
					setting.entityRelationMap.TryGetValue(copy.axisRelation, out axisRelation);
				}
				if (copy.relation2 != null)
				{
					setting.contextRelationMap.TryGetValue(copy.relation2, out relation2);
				}
				#endregion

				// Flags are copied directly; the contexts and cached lists keep their current
				// values.
				isVisibleInView = copy.isVisibleInView;
				skipColumns = copy.SkipColumns;
			}

			internal Property EnsureStyledProperty(string id, Model.DataTypes type)
			{
				Property koko = contentContext.EnsureProperty(id, type);
				koko.SetDefaultStyle();
				return koko;
			}

			/// <summary>
			/// Needs the axis context to have a timeline. When the axis time property is itself a
			/// key, nothing is added. Otherwise the content context gains a DateTime property with
			/// the same id, default style and empty format, tied through AxisRelation to the time
			/// attribute.
			/// </summary>
			internal void EnsureTimeProperty()
			{
				var tp = axisContext.PeriodInfo.TimeProperty;
				if (tp.IsKey)
				{
					return;
				}
				var koko = contentContext.EnsureProperty(tp.Id, Model.DataTypes.DateTime);
				koko.SetDefaultStyle();
				koko.Format = "";
				koko.Attribute.SetRelation(axisRelation, tp.Attribute);
			}

			internal void ApplyBaseKeys(List<Property> keyBase)
			{
				ApplyKeyList(keyBase, Property.ExtendKeyType.Base, baseRelation);
			}

			internal void ApplyAxisKeys(List<Property> keyAxis)
			{
				ApplyKeyList(keyAxis, Property.ExtendKeyType.Axis, axisRelation);
			}

			/// <summary>
			/// Makes the content properties of one key kind match the given key list. The map
			/// starts with every existing property of that kind, keyed by the attribute it links
			/// to. Each listed attribute is marked as kept by setting its entry to null, and a
			/// linked property is added first if none exists. Entries still holding a property at
			/// the end are removed. Example: existing links to A and B with list A and C gives a
			/// new property for C, keeps A and removes B.
			/// </summary>
			void ApplyKeyList(List<Property> keyList, Property.ExtendKeyType keyType, Entity.Relation relation)
			{
				Dictionary<Entity.Attribute, Property> map
					= new Dictionary<Entity.Attribute, Property>();
				foreach (Property property in contentContext.PropertyList)
				{
					if (property.ExtendKey == keyType && property.Attribute.LinkAttribute != null)
					{
						map[property.Attribute.LinkAttribute] = property;
					}
				}
				if (keyList != null)
				{
					foreach (Property key in keyList)
					{
						Entity.Attribute attribute = key.Attribute;
						if (attribute != null)
						{
							if (!map.ContainsKey(attribute))
							{
								// The relation's own away attribute is never added to the content
								// context as a key.
								if (attribute == relation.AwayAttribute)
								{
									continue;
								}
								Property target = contentContext.GetProperty(key.Id);
								// A same-named property already linked to another attribute is
								// left alone and a property named id_contextId is ensured instead,
								// so keys from two contexts that share an id do not collide.
								if (target != null
									&& target.Attribute != null
									&& target.Attribute.LinkAttribute != attribute)
								{
									target = contentContext.EnsureProperty(key.Id + "_" + key.Context.Id, key.DataType);
								}
								else
								{
									target = contentContext.AddProperty(key.Id, key.DataType);
								}
								target.Attribute.SetRelation(relation, attribute);
							}
							// Marks the attribute as wanted: a null value keeps any existing
							// property out of the removal pass below, and a duplicate key in the
							// list only marks it again.
							map[attribute] = null;
						}
					}
				}
				foreach (KeyValuePair<Entity.Attribute, Property> pair in map)
				{
					if (pair.Value != null)
					{
						contentContext.RemoveProperty(pair.Value);
						pair.Value.Attribute.ClearRelation();
					}
				}
			}

			/// <summary>
			/// Returns a new array on each call, so callers can change it without touching the
			/// cache. With isColumnShown true, only properties whose ShowColumn is set are kept, in
			/// cache order.
			/// </summary>
			internal Property[] GetPropertyArray(bool isColumnShown)
			{
				if (contentProperties == null)
				{
					RefreshContentProperties();
				}
				if (!isColumnShown)
				{
					return contentProperties.ToArray();
				}
				List<Property> list = new List<Property>();
				foreach (Property property in contentProperties)
				{
					if (property.ShowColumn)
					{
						list.Add(property);
					}
				}
				return list.ToArray();
			}

			/// <summary>
			/// Fields are rebuilt on every call. Non-property fields are always kept, while
			/// property fields are kept only when their property is of the content kind.
			/// </summary>
			internal List<FieldData> GetFieldList()
			{
				if (fieldView == null)
				{
					fieldView = contentContext.CreateTableView();
				}
				fieldView.BuildFields();

				List<FieldData> list = new List<FieldData>();
				foreach (FieldData _field in fieldView.FieldList)
				{
					PropertyField property = _field as PropertyField;
					if (property != null)
					{
						if (property.ColumnProperty.ExtendKey == Property.ExtendKeyType.Content)
						{
							list.Add(_field);
						}
					}
					else
					{
						list.Add(_field);
					}
				}
				return list;
			}

			/// <summary>
			/// Finds the content record whose base and axis keys equal the given values. With the
			/// index built it runs an indexed query. Otherwise it searches on both key properties
			/// and takes the first hit, giving null when nothing matches.
			/// </summary>
			private ContextData FindExistingRecord(object keyBase, object keyAxis)
			{
				if (lookupIndex != null)
				{
					AttributeValueStore koko = new AttributeValueStore(contentContext.EntityClass);
					koko[baseKey.Attribute] = keyBase;
					koko[axisKey.Attribute] = keyAxis;
					IKeyedEntry cell = contentContext.EntityClass.CreateQuery(koko, lookupIndex);
					return contentContext.FindFirstRecord(cell, false);
				}
				Dictionary<Context.Property, object> dict
					= new Dictionary<Context.Property, object>();
				dict[baseKey] = keyBase;
				dict[axisKey] = keyAxis;
				List<ContextData> list = contentContext.Search(dict, false);
				if (list.Count > 0)
				{
					return list[0];
				}
				return null;
			}

			/// <summary>
			/// Writes the base key and then the axis key, returning false as soon as a result fails
			/// Property.IsUnchanged, in which case the axis key is not written. A null BaseKey or
			/// AxisKey is skipped, so with both null this returns true without writing.
			/// </summary>
			internal bool TrySetKeys(ContextData data, object keyBase, object keyAxis)
			{
				if (baseKey != null && !Property.IsUnchanged(data.SetPropertyValue(baseKey, keyBase, true)))
				{
					return false;
				}
				if (axisKey != null && !Property.IsUnchanged(data.SetPropertyValue(axisKey, keyAxis, true)))
				{
					return false;
				}
				return true;
			}

			/// <summary>
			/// Turns a view row index of the axis context into its record and resolves it; an index
			/// with no record gives null before any lookup.
			/// </summary>
			internal ContextData FindRecordByIndex(ContextData dataBase, int axisRecordIndex, bool shouldCreate)
			{
				ContextData srcAxis = axisContext.GetViewRecord(axisRecordIndex);
				if (srcAxis == null)
				{
					return null;
				}
				return ResolveRecord(dataBase, srcAxis, shouldCreate);
			}

			/// <summary>
			/// A found record is linked to the base record through SetAxisRecord. When none exists,
			/// one is created only if shouldCreate is set; otherwise null is returned.
			/// </summary>
			internal ContextData ResolveRecord(ContextData dataBase, ContextData srcAxis, bool shouldCreate)
			{
				ContextData data = FindExistingRecord(dataBase.GetKeyValue(), srcAxis.GetKeyValue());
				if (data != null)
				{
					dataBase.SetAxisRecord(srcAxis, data);
				}
				else if (shouldCreate) // extend
				{
					// なかったら作る
					data = CreateLinkedRecord(dataBase, srcAxis);
				}
				return data;
			}

			/// <summary>
			/// Unlike ResolveRecord, a record that already exists is returned without calling
			/// SetAxisRecord; only a newly created one gets linked.
			/// </summary>
			internal ContextData FindOrCreateRecord(ContextData dataBase, ContextData srcAxis)
			{
				ContextData data = FindExistingRecord(dataBase.GetKeyValue(), srcAxis.GetKeyValue());
				if (data == null) // extend
				{
					data = CreateLinkedRecord(dataBase, srcAxis);
				}
				return data;
			}

			/// <summary>ContextExtendの右辺を強制指定する</summary>
			/// <remarks>事前にExtendされているならば、そのExtend先を取り出して
			/// Axis行として選択します。
			/// </remarks>
			internal void SelectLinkedRecords(ContextData dataAxis, ContextData dataBase)
			{
				// The axis selection is set first and in every case. The content selection is then
				// cleared, unless both records are given and the index is built; in that case it
				// becomes the matching content record, or null when none matches.
				axisContext.SelectedRecord = dataAxis;
				ContextData data = null;
				if (dataBase != null && dataAxis != null && lookupIndex != null)
				{
					var entity = contentContext.EntityClass;
					AttributeStore key = new AttributeValueStore(entity);
					key[baseKey.Attribute] = dataBase.GetKeyValue();
					key[axisKey.Attribute] = dataAxis.GetKeyValue();
					IKeyedEntry cell = entity.CreateQuery(key, lookupIndex);
					data = contentContext.FindFirstRecord(cell, false);
				}
				contentContext.SelectedRecord = data;
			}

			/// <summary>
			/// The new record is added to the content context and linked to the base record only
			/// when both keys are written; otherwise it is still returned, but it is neither added
			/// nor linked.
			/// </summary>
			internal ContextData CreateLinkedRecord(ContextData dataBase, ContextData srcAxis)
			{
				ContextData data = contentContext.CreateData(true);
				if (TrySetKeys(data, dataBase.GetKeyValue(), srcAxis.GetKeyValue()))
				{
					contentContext.AddData(data);
					dataBase.SetAxisRecord(srcAxis, data);
				}
				return data;
			}

			/// <summary>
			/// Reads the axis key value stored in a record and looks it up in the axis context; a
			/// null record or a null key gives null. GetBaseRecord below does the same with the
			/// base key against the base context.
			/// </summary>
			internal ContextData GetAxisRecord(ContextData dataBase)
			{
				if (dataBase == null)
				{
					return null;
				}
				object key = dataBase[axisKey];
				if (key == null)
				{
					return null;
				}
				return axisContext[key];
			}

			internal ContextData GetBaseRecord(ContextData dataAxis)
			{
				if (dataAxis == null)
				{
					return null;
				}
				object key = dataAxis[baseKey];
				if (key == null)
				{
					return null;
				}
				return baseContext[key];
			}

			/// <summary>
			/// The &amp;&amp; terms bind before ||, so this is true when the property belongs to
			/// the content context or to the axis context; the base context is not checked.
			/// </summary>
			internal bool UsesProperty(Property property)
			{
				return contentContext != null && contentContext.BelongsToContext(property)
					|| axisContext != null && axisContext.BelongsToContext(property);
			}

			/// <summary>
			/// The existing list object is cleared and refilled rather than replaced, so a list
			/// already taken from PropertyList2 sees the new contents. The index is rebuilt on
			/// every call from the current BaseKey and AxisKey attributes.
			/// </summary>
			internal void RefreshContentProperties()
			{
				if (contentProperties == null)
				{
					contentProperties = new List<Property>();
				}
				else
				{
					contentProperties.Clear();
				}
				foreach (Property property in contentContext.properties)
				{
					if (property.ExtendKey == Property.ExtendKeyType.Content)
					{
						contentProperties.Add(property);
					}
				}

				lookupIndex =
					contentContext.EntityClass.CreateIndex(new Entity.Attribute[2] { baseKey.Attribute, axisKey.Attribute });
			}

			/// <summary>
			/// Returns one value per shown content column, in GetPropertyArray order, each read
			/// from the record at the field's SourceRowIndex.
			/// </summary>
			internal object[] ReadRowValues(ExtendField field, ContextData data)
			{
				int count = field.SourceRowIndex;
				Property[] array = GetPropertyArray(true);
				object[] objArray = new object[array.Length];
				for (int i = 0; i < array.Length; i++)
				{
					objArray[i] = data[array[i], count];
				}
				return objArray;
			}
		}
	}
}
