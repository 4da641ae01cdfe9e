/*
 * Manages a context's properties, the filter conditions built from its relations, its display and
 * sort bindings, and the recalculation of formula-driven values on its records. Properties are
 * found by linear scans over `properties`, and key properties get entity attributes plus an entity
 * index through BindIndex. SetRelatedConditions drives CollectSelectionConditions and
 * AddRelationCondition to rebuild the ByRelation conditions from select relations, then calls
 * Touch when something changed. Bindings are edited in active lists, written to pending lists by
 * the Commit methods and read back by the Reset methods. CalculateRecordAll and CalculateRecord
 * compare entity versions with changeVersion to skip work, then evaluate formulas and conditions
 * record by record.
 */
using static TalroRix.Contexer.Model;
using Excel;
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace TalroRix.Contexer
{
	public partial class Context : IContexerDeclaration
	{
        /// <summary>
        /// Creates the property through CreateProperty, takes its data type from the given
        /// attribute, binds that attribute and registers it through the AddProperty(Property)
        /// overload. The returned instance is the one now held in the context.
        /// </summary>
        public Property AddProperty(string id, Entity.Attribute attribute)
		{
			Property property = CreateProperty(id);
			property.DataType = attribute.DataType;
			property.Attribute = attribute;
			AddProperty(property);
			return property;
		}

        /// <summary>
        /// Non-primary form of EnsureProperty. An existing property keeps any primary-key role it
        /// already has.
        /// </summary>
        public Property EnsureProperty(string id, Model.DataTypes dataType)
        {
            return EnsureProperty(id, dataType, false);
        }

		/// <summary>
		/// Get-or-create by id. An existing property whose type differs is retyped in place through
		/// SetDataType rather than replaced, so references held elsewhere stay valid. When
		/// isPrimary is true, the property's attribute is made the entity's primary key on every
		/// call, for new and existing properties alike.
		/// </summary>
		public Property EnsureProperty(string id, Model.DataTypes dataType, bool isPrimary)
		{
			Property property = GetProperty(id);
			if (property == null)
			{
				property = AddProperty(id, dataType);
			}
			else if (property.DataType != dataType)
			{
				property.SetDataType(dataType);
			}
			if (isPrimary)
			{
				entity.SetPrimaryKey(property.Attribute);
			}
			return property;
		}

		public string GetUniquePropertyId(string baseId)
		{
			// The trimmed original is the first candidate. The split below works on the untrimmed
			// value.
			string text = baseId.Trim();
			int number;
            baseId = StringUtils.SplitTrailingNumber(baseId, out number);
			// A null split result means no usable base came back, so a fixed prefix is put before
			// the trimmed text and that string serves as both the base and the first candidate.
			if (baseId == null)
			{
				baseId = "項目" + text;
				text = baseId;
			}
			// Retries use the base plus a rising number, starting from the number the split
			// produced. Because the first retry uses that number itself, a taken "Name3" that
			// splits into "Name" and 3 is tried once more and then followed by "Name4".
			while (GetProperty(text) != null)
			{
				string str = baseId;
				int num = number++;
				text = str + num.ToString();
			}
			return text;
		}

		/// <summary>
		/// Returns baseId followed by a column name from StringUtils.ToColumnName. A null base
		/// counts as empty and any other base is trimmed.
		/// </summary>
		public string GetUniquePropertyAlphabetsId(string baseId)
		{
			if (baseId == null)
			{
				baseId = "";
			}
			else
			{
				baseId = baseId.Trim();
			}
			int number = 1;
			string text = baseId + StringUtils.ToColumnName(number);
			// The post-increment makes the first pass rebuild the name for 1. A taken first
			// candidate is therefore tried twice before the name for 2 is built, and each later
			// pass moves on by one.
			while (GetProperty(text) != null)
			{
				text = baseId + StringUtils.ToColumnName(number++);
			}
			return text;
		}

		/// <summary>
		/// A null or empty id returns null without scanning. Otherwise the first property whose Id
		/// is equal under C# string equality (ordinal, case-sensitive) wins, in list order.
		/// </summary>
		public Property GetProperty(string id)
		{
			if (string.IsNullOrEmpty(id))
			{
				return null;
			}
			foreach (Property property in properties)
			{
				if (property.Id == id)
				{
					return property;
				}
			}
			return null;
		}

		/// <summary>
		/// Matches on Template rather than Id, and returns the first hit in list order.
		/// </summary>
		internal Property FindPropertyByKey(string 展開元ID)
		{
			if (string.IsNullOrEmpty(展開元ID))
			{
				return null;
			}
			foreach (Property property in properties)
			{
				if (property.Template == 展開元ID)
				{
					return property;
				}
			}
			return null;
		}

		/// <summary>
		/// Builds a key from properties already in hand. Null entries are skipped, and when every
		/// entry is null the method returns null without creating an index. Otherwise the key is
		/// bound to the entity index over the collected attributes.
		/// </summary>
		internal PropertyKey CreatePropertyKey(params Property[] keyProperties)
		{
			PropertyKey propertyKey = new PropertyKey();
			List<Entity.Attribute> list = new List<Entity.Attribute>();
			foreach (Property property in keyProperties)
			{
				if (property != null)
				{
					propertyKey.Properties.Add(property);
					list.Add(property.Attribute);
				}
			}
			if (list.Count == 0)
			{
				return null;
			}
			BindIndex(propertyKey, list);
			if (propertyKey.Properties.Count == 0)
			{
				return null;
			}
			return propertyKey;
		}

		/// <summary>
		/// Splits on carriage return only. Each piece goes unchanged to the string[] overload,
		/// which creates any id it cannot find.
		/// </summary>
		internal PropertyKey CreatePropertyKey(string mutli)
		{
			return CreatePropertyKey(mutli.Split(new char[]
			{
				'\r'
			}));
		}

		/// <summary>
		/// Builds a key from ids and creates what is missing. An unknown id becomes a new String
		/// property, and an existing property without an attribute gets one from
		/// entity.AddAttribute, so every key member has an attribute to index. A null or empty
		/// array returns null.
		/// </summary>
		internal PropertyKey CreatePropertyKey(string[] keyIds)
		{
			if (keyIds == null)
			{
				return null;
			}
			PropertyKey propertyKey = new PropertyKey();
			List<Entity.Attribute> list = new List<Entity.Attribute>();
			foreach (string id in keyIds)
			{
				Property property = GetProperty(id);
				if (property == null)
				{
					property = AddProperty(id, Model.DataTypes.String);
				}
				else if (property.Attribute == null)
				{
					property.Attribute = entity.AddAttribute(id);
				}
				propertyKey.Properties.Add(property);
				list.Add(property.Attribute);
			}
			if (propertyKey.Properties.Count == 0)
			{
				return null;
			}
			BindIndex(propertyKey, list);
			return propertyKey;
		}

		/// <summary>
		/// Asks the entity for the index over exactly these attributes, passing true, and stores it
		/// on the key. With no attributes, key.Index is left as it was.
		/// </summary>
		private void BindIndex(PropertyKey key, List<Entity.Attribute> attributes)
		{
			if (attributes == null || attributes.Count == 0)
			{
				return;
			}
			Entity.Index index2 = entity.GetIndex(attributes, true);
			key.Index = index2;
		}

		/// <summary>
		/// Compares attributes by reference and returns the first property bound to the given
		/// attribute.
		/// </summary>
		public Property GetProperty(Entity.Attribute attribute)
		{
			foreach (Property property in properties)
			{
				if (property.Attribute == attribute)
				{
					return property;
				}
			}
			return null;
		}

		/// <summary>
		/// Searches this context first and then, when extended, the content context. A property in
		/// this context therefore shadows one with the same id in the content context.
		/// </summary>
		internal Property FindPropertyInScope(string id)
		{
			Property property = GetProperty(id);
			if (property != null)
			{
				return property;
			}
			if (IsExtended)
			{
				property = extendInfo.ContentContext.GetProperty(id);
			}
			return property;
		}

		/// <summary>
		/// True when the property belongs to this context or, when extended, to its content
		/// context. Any other owner gives false.
		/// </summary>
		internal bool IsPropertyInScope(Property emphasizeKey)
		{
			if (emphasizeKey.Context != this)
			{
				if (!IsExtended || emphasizeKey.Context != extendInfo.ContentContext)
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Creates the PeriodClass on first use and caches it in periodInfo, so every later call
		/// returns the same instance.
		/// </summary>
		internal PeriodClass GetPeriodClass()
		{
			if (periodInfo != null)
			{
				return periodInfo;
			}
			periodInfo = new PeriodClass(this);
			return periodInfo;
		}

		/// <summary>
		/// Exact DisplayName match. With duplicate display names, the earliest property in the list
		/// is returned.
		/// </summary>
		public Property GetPropertyFromDisplayName(string displayName)
		{
			for (int i = 0; i < properties.Count; i++)
			{
				Property property = properties[i];
				if (property.DisplayName == displayName)
				{
					return property;
				}
			}
			return null;
		}

        /// <summary>
        /// Moves item so that it sits directly before addPoint, or at the end when addPoint is
        /// null. For example, [A,B,C,D] with item D and addPoint B becomes [A,D,B,C]. Passing the
        /// same property twice changes nothing.
        /// </summary>
        internal void ReplaceProperty(Property item, Property addPoint)
        {
			if(item == addPoint)
			{
				return;
            }

			// The list is rebuilt from a snapshot so that item can be dropped from its old
			// position and reinserted within the same pass.
			Property[] array = properties.ToArray();
			properties.Clear();
			for (int i = 0; i < array.Length; i++)
			{
				Property property = array[i];
				if (property != item)
				{
					if (property == addPoint)
					{
						properties.Add(item);
					}
					properties.Add(property);
				}
			}
			if (addPoint == null)
			{
				properties.Add(item);
			}
		}

		/// <summary>
		/// Returns the first emphasize condition, in list order, whose filter has a target property
		/// and matches the evaluator.
		/// </summary>
		internal EmphasizePropertyCondition FindEmphasizeCondition(Property emphasizeKey, ExpressionEvaluator target)
		{
			foreach (EmphasizePropertyCondition emphasizePropertyCondition in emphasizeConditions)
			{
				FilterCondition condition = emphasizePropertyCondition.Condition;
				if (condition.TargetProperty != null)
				{
					// A FullLine condition applies to every key. Otherwise its EmphasizeProperty
					// must equal the key, or, when that is unset, the filter's own target property
					// must.
					if (!emphasizePropertyCondition.FullLine)
					{
						if (emphasizePropertyCondition.EmphasizeProperty == null)
						{
							if (condition.TargetProperty != emphasizeKey)
							{
								continue;
							}
						}
						else if (emphasizePropertyCondition.EmphasizeProperty != emphasizeKey)
						{
							continue;
						}
					}
					if (condition.Matches(target))
					{
						return emphasizePropertyCondition;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// First constraint whose command is the given one, whose filter has a target property and
		/// whose filter matches the evaluator.
		/// </summary>
		internal ButtonEmphasizeConstraint FindButtonEmphasizeConstraint(UserCommand userCommand, ExpressionEvaluator target)
		{
			foreach (ButtonEmphasizeConstraint emphasizePropertyCondition in buttonConstraints)
			{
				FilterCondition condition = emphasizePropertyCondition.Condition;
				if (condition.TargetProperty != null && emphasizePropertyCondition.UserCommand == userCommand && condition.Matches(target))
				{
					return emphasizePropertyCondition;
				}
			}
			return null;
		}

		/// <summary>
		/// Nothing happens when there is no cached view or the view has no designer panel.
		/// Otherwise the panel is redrawn.
		/// </summary>
		public void SetPropertyFields()
		{
			AddinView view = GetCachedSource();
			if (view == null)
			{
				return;
			}
			if (view.DesignerPanel != null)
			{
				view.DesignerPanel.RefreshView();
			}
		}

		/// <summary>
		/// Rebuilds filterConditions from a snapshot and keeps, in their original order, every
		/// condition of any other occasion.
		/// </summary>
		internal void RemoveConditionsByOccasion(FilterCondition.Occasion occasion)
		{
			if (filterConditions.Count == 0)
			{
				return;
			}
			FilterCondition[] array = filterConditions.ToArray();
			filterConditions.Clear();
			foreach (FilterCondition filterCondition in array)
			{
				if (filterCondition.Occation != occasion)
				{
					filterConditions.Add(filterCondition);
				}
			}
		}

		/// <summary>
		/// A condition is dropped only when both its occasion and its target property match. A null
		/// targetProperty therefore removes only the conditions of that occasion that have no
		/// target.
		/// </summary>
		internal void RemoveConditionsByOccasionAndProperty(FilterCondition.Occasion occasion, Property targetProperty)
		{
			FilterCondition[] array = filterConditions.ToArray();
			filterConditions.Clear();
			foreach (FilterCondition filterCondition in array)
			{
				if (filterCondition.Occation != occasion || targetProperty != filterCondition.TargetProperty)
				{
					filterConditions.Add(filterCondition);
				}
			}
		}

		[Obsolete("SetRelatedConditions")]
		public void SetLinkConditions()
		{
			SetRelatedConditions();
		}

		/// <summary>
		/// Rebuilds the ByRelation conditions from the select relations where this context is home.
		/// A relation with a selection only flags a change, when the away context's ViewVersion is
		/// newer than refreshStamp. Relations with SelectForSelection contribute conditions through
		/// CollectSelectionConditions.
		/// </summary>
		public void SetRelatedConditions()
		{
			bool flag = false;
			int count = filterConditions.Count;
			List<FilterCondition> list = new List<FilterCondition>();
			foreach (Relation relation in relations)
			{
				if (relation.HomeContext == this)
				{
					SelectRelation selectRelation = relation as SelectRelation;
					if (selectRelation != null)
					{
						if (selectRelation.HasSelection)
						{
							if (refreshStamp < relation.AwayContext.ViewVersion)
							{
								flag = true;
							}
						}
						else if (selectRelation.SelectForSelection && CollectSelectionConditions(list, selectRelation))
						{
							flag = true;
						}
					}
				}
			}
			int num = filterConditions.Count;
			num += list.Count;
			// When there are no conditions and nothing was collected, the list is left alone.
			// Otherwise every condition that is not ByRelation is kept and the collected ones are
			// appended. Conditions that AddRelationCondition reused come back through the
			// collected list as the same objects.
			if (num > 0)
			{
				List<FilterCondition> list2 = new List<FilterCondition>(filterConditions.Count);
				foreach (FilterCondition filterCondition2 in filterConditions)
				{
					if (filterCondition2.Occation != FilterCondition.Occasion.ByRelation)
					{
						list2.Add(filterCondition2);
					}
				}
				foreach (FilterCondition filterCondition3 in list)
				{
					list2.Add(filterCondition3);
				}
				filterConditions = list2;
				num = filterConditions.Count;
				num += list.Count;
			}
			// Touch runs when a relation flagged a change or the computed total differs from the
			// starting count.
			if (flag || num != count)
			{
				Touch();
			}
		}

		/// <summary>
		/// Turns the selected record of the away context into conditions on this context's home
		/// properties. Values are evaluated in a TaskWorld built from frame and refreshStamp.
		/// BuildKeyIndex(true) runs before the correspondences are read. The method returns true
		/// only when AddRelationCondition created at least one new condition; conditions that were
		/// only reused do not count.
		/// </summary>
		private bool CollectSelectionConditions(List<FilterCondition> 新規, SelectRelation 選択)
		{
			ContextData selectedRecord = 選択.AwayContext.SelectedRecord;
			TaskWorld taskWorld = new TaskWorld(frame, refreshStamp);
			ExpressionEvaluator ef = ExpressionEvaluator.Create(選択.AwayContext, selectedRecord, taskWorld);
			選択.BuildKeyIndex(true);
			bool flag = false;
			bool orConstraint = 選択.OrConstraint;
			foreach (Relation.Correspondence correspondence in 選択.KeyCorrespondences)
			{
				ConditionOper @operator = correspondence.Operator;
				Property home;
				// A constant correspondence resolves its value from the evaluator. With
				// SelectAllOnNoSelection set, a value that IsValid rejects adds no condition.
				if (correspondence.IsConst)
				{
					object obj;
					if (correspondence.TryResolveValue(null, ef, false, out obj) && (!選択.SelectAllOnNoSelection || correspondence.IsValid(obj)) && AddRelationCondition(新規, correspondence.Home, obj, @operator, correspondence.IgnoreCase, orConstraint))
					{
						flag = true;
					}
				}
				else if (@operator == ConditionOper.Null || @operator == ConditionOper.NotNull)
				{
					if (AddRelationCondition(新規, correspondence.Home, null, @operator, correspondence.IgnoreCase, orConstraint))
					{
						flag = true;
					}
				}
				else if (selectedRecord == null)
				{
					if (選択.SelectAllOnNoSelection)
					{
						break;
					}
					if (isParameter)
					{
						if (!AddRelationCondition(新規, correspondence.Home, null, ConditionOper.Null, false, orConstraint))
						{
							continue;
						}
						flag = true;
						break;
					}
					else
					{
						if (!AddRelationCondition(新規, correspondence.Home, null, ConditionOper.False, correspondence.IgnoreCase, orConstraint))
						{
							break;
						}
						flag = true;
						break;
					}
				}
				else
				{
					// When the away property is the time property of its period, the selected
					// record's period becomes a half-open range: at or after its start and before
					// the start of the next period.
					home = correspondence.Away;
					if (home != null)
					{
						PeriodClass period = home.GetPeriod();
						if (period != null && period.TimeProperty == home)
						{
							DateTime dateTime = period.GetStartTime(selectedRecord.Element);
							DateTime dateTime2 = period.NextPeriod(dateTime);
							if (AddRelationCondition(新規, correspondence.Home, dateTime, ConditionOper.GE, correspondence.IgnoreCase, orConstraint))
							{
								flag = true;
							}
							if (AddRelationCondition(新規, correspondence.Home, dateTime2, ConditionOper.LT, correspondence.IgnoreCase, orConstraint))
							{
								flag = true;
							}
						}
						else
						{
							// Otherwise the selected record's away value is used as is. With
							// IgnoreNullValue set, a value that IsValid rejects adds nothing.
							object obj2 = selectedRecord[home];
							if (!選択.IgnoreNullValue || correspondence.IsValid(obj2))
							{
								if (AddRelationCondition(新規, correspondence.Home, obj2, @operator, correspondence.IgnoreCase, orConstraint))
								{
									flag = true;
								}
							}
						}
					}
				}
			}
			return flag;
		}

		/// <summary>
		/// Adds a ByRelation condition for the target to targets and returns true only when a new
		/// condition is created. When an existing ByRelation condition already has the same
		/// constraint, it is reused: it is added to targets (an OR condition only if not already
		/// there) and false is returned.
		/// </summary>
		private bool AddRelationCondition(List<FilterCondition> targets, Property targetProperty, object value, ConditionOper oper, bool ignoreCase, bool orConstraint)
		{
			if (targetProperty == null)
			{
				return false;
			}
			foreach (FilterCondition filterCondition in filterConditions)
			{
				if (filterCondition.Occation == FilterCondition.Occasion.ByRelation && filterCondition.IsSameConstraint(targetProperty, value, oper))
				{
					if (filterCondition is OrFilterCondition)
					{
						if (targets.Contains(filterCondition))
						{
							return false;
						}
					}
					targets.Add(filterCondition);
                    return false;
				}
			}
            FilterCondition valueFilterCondition = CreateRelationCondition(targetProperty, value, oper, ignoreCase, FilterCondition.Occasion.ByRelation);
            targets.Add(valueFilterCondition);
			// With orConstraint set, targets are grouped by target property. The first condition
			// for a property stays as it is, a second wraps both in a new OrFilterCondition, and
			// later ones join that OR. For example, [c1 on P, c2 on Q] plus a new c3 on P becomes
			// [OR(c1,c3), c2].
			if (orConstraint)
			{
                Dictionary<Property, FilterCondition> dictionary = new Dictionary<Property, FilterCondition>();
				foreach (FilterCondition filterCondition2 in targets)
				{
					FilterCondition filterCondition3;
                    if (dictionary.TryGetValue(filterCondition2.TargetProperty, out filterCondition3))
                    {
                        OrFilterCondition orFilterCondition;
                        if (filterCondition3 is OrFilterCondition)
						{
                            orFilterCondition = filterCondition3 as OrFilterCondition;
                        }
                        else
						{ 
                            orFilterCondition = new OrFilterCondition(filterCondition2.TargetProperty, FilterCondition.Occasion.ByRelation);
                            dictionary[filterCondition2.TargetProperty] = orFilterCondition;
                            orFilterCondition.AddCondition(filterCondition3);
                        }
                        orFilterCondition.AddCondition(filterCondition2);
                    }
					else
					{
                        dictionary[filterCondition2.TargetProperty] = filterCondition2;
                    }
				}
				targets.Clear();
				foreach (KeyValuePair<Property, FilterCondition> keyValuePair in dictionary)
				{
					targets.Add(keyValuePair.Value);
				}
			}
			return true;
		}

		/// <summary>
		/// List operators produce an InFilterCondition. A list value is copied into an array, with
		/// EQ as the per-element operator; any other value is passed as a string to
		/// ConstrainStrings. All other operators produce a ValueFilterCondition on the single
		/// value.
		/// </summary>
		private FilterCondition CreateRelationCondition(Property primaryKey, object value, ConditionOper oper, bool ignoreCase, FilterCondition.Occasion occ)
		{
			if (FilterCondition.IsListOperator(oper))
			{
				InFilterCondition inFilterCondition = new InFilterCondition(this, occ);
				if (Model.IsList(value))
				{
					System.Collections.IList list = value as System.Collections.IList;
					object[] array = new object[list.Count];
					list.CopyTo(array, 0);
                    inFilterCondition.ConstrainValues(primaryKey, oper, ConditionOper.EQ, array);
				}
				else
				{
                    inFilterCondition.ConstrainStrings(primaryKey, oper, Model.CastString(value));
                }
				inFilterCondition.IgnoreCase = ignoreCase;
				return inFilterCondition;
			}
			ValueFilterCondition valueFilterCondition = new ValueFilterCondition(this, occ);
			valueFilterCondition.ConstrainProperty(primaryKey, oper, value);
			valueFilterCondition.IgnoreCase = ignoreCase;
			return valueFilterCondition;
		}

		/// <summary>
		/// Collects the conditions that have a target property and whose occasion's underlying
		/// value is at most 3. Returns null, not an empty list, when there are no conditions or
		/// none qualify.
		/// </summary>
		internal List<FilterCondition> GetRelationFilterConditions()
		{
			if (filterConditions.Count == 0)
			{
				return null;
			}
			List<FilterCondition> list = null;
			foreach (FilterCondition filterCondition in filterConditions)
			{
				FilterCondition.Occasion occasion = filterCondition.Occation;
				if ((int)occasion <= 3 && filterCondition.TargetProperty != null)
				{
					if (list == null)
					{
						list = new List<FilterCondition>();
					}
                    list.Add(filterCondition);
                }
			}
			return list;
		}

		/// <summary>
		/// Unlike GetRelationFilterConditions, this always returns a list, empty when nothing
		/// matches the Filter or FilterByModify occasions.
		/// </summary>
		internal List<FilterCondition> GetSelectionFilterConditions()
		{
			List<FilterCondition> list = new List<FilterCondition>();
			foreach (FilterCondition filterCondition in filterConditions)
			{
				FilterCondition.Occasion occasion = filterCondition.Occation;
				if ((occasion == FilterCondition.Occasion.Filter || occasion == FilterCondition.Occasion.FilterByModify) && filterCondition.TargetProperty != null)
				{
					list.Add(filterCondition);
				}
			}
			return list;
		}

		/// <summary>
		/// True when any condition on the property is user editable. A null property gives false.
		/// </summary>
		internal bool IsPropertyUserEditable(Property targetProperty)
		{
			if (targetProperty == null)
			{
				return false;
			}
			foreach (FilterCondition filterCondition in filterConditions)
			{
				if (targetProperty == filterCondition.TargetProperty && filterCondition.IsUserEditable)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Returns the DisplayMode of the active binding for the property, or the default SortOrder
		/// when the property has no active binding.
		/// </summary>
		internal ContextLayout.SortOrder GetPropertyCommandMode(Property targetProperty)
		{
			PropertyBinding binding = FindBinding(activeBindings, targetProperty);
			ContextLayout.SortOrder result;
			if (binding == null)
			{
				result = default(ContextLayout.SortOrder);
			}
			else
			{
				result = binding.DisplayMode;
			}
			return result;
		}

		/// <summary>
		/// Replaces filterConditions with a new list instead of editing it in place, so a list
		/// obtained earlier keeps its old contents.
		/// </summary>
		private void RemoveConditionsForProperty(Property targetProperty)
		{
            List<FilterCondition> list = new List<FilterCondition>();
			foreach (FilterCondition filterCondition in filterConditions)
			{
				if (filterCondition.TargetProperty != targetProperty)
				{
					list.Add(filterCondition);
				}
			}
			filterConditions = list;
		}

		/// <summary>
		/// Iterates over copies because correspondences and relations are removed during the loop.
		/// Selection relations are left untouched. A correspondence goes only when the property
		/// sits on this context's side of it.
		/// </summary>
		internal void RemoveCorrespondencesForProperty(Property prop)
		{
			foreach (Relation relation in relations.ToArray())
			{
				if (relation.RelationType != Relation.RelationTypes.Selection)
				{
					bool flag = false;
					foreach (Relation.Correspondence item in relation.ValueCorrespondences.ToArray())
					{
						if ((relation.HomeContext == this && item.Home == prop) || (relation.AwayContext == this && item.Away == prop))
						{
							relation.ValueCorrespondences.Remove(item);
							flag = true;
						}
					}
					// A relation is removed from the project, with its command actions, only when
					// this call emptied it. Relations that were already empty stay.
					if (flag && relation.ValueCorrespondences.Count == 0)
					{
						project.RemoveRelationAndCommandActions(relation);
					}
				}
			}
		}

		/// <summary>
		/// A plain binding goes to the front of the active list.
		/// </summary>
		internal PropertyBinding SetPropertyBinding(Property targetProperty, ContextLayout.SortOrder orderType)
		{
			return SetBinding(targetProperty, orderType, false);
		}

		/// <summary>
		/// A sort binding goes just before the first enabled binding.
		/// </summary>
		internal PropertyBinding SetPropertySortBinding(Property targetProperty, ContextLayout.SortOrder orderType)
		{
			return SetBinding(targetProperty, orderType, true);
        }

		/// <summary>
		/// An existing binding for the property is taken out and reused, keeping its other state;
		/// otherwise a new one is made. For active [X disabled, Y enabled], add=true gives [X, new,
		/// Y] and add=false gives [new, X, Y]. With no enabled binding, add=true appends.
		/// </summary>
		internal PropertyBinding SetBinding(Property targetProperty, ContextLayout.SortOrder orderType, bool add)
		{
			PropertyBinding binding = FindBinding(activeBindings, targetProperty);
			if (binding != null)
			{
				activeBindings.Remove(binding);
			}
			else
			{
				binding = new PropertyBinding(targetProperty);
			}
			binding.DisplayMode = orderType;
			if (add)
			{
				bool flag = false;
				for (int i = 0; i < activeBindings.Count; i++)
				{
					if (activeBindings[i].IsEnabled)
					{
						activeBindings.Insert(i, binding);
						flag = true;
						break;
					}
				}
				if (!flag)
				{
					activeBindings.Add(binding);
				}
			}
			else
			{
                activeBindings.Insert(0, binding);
			}
			return binding;
		}

		/// <summary>
		/// Replaces any sort binding for the same property and always appends, so a re-set binding
		/// moves to the end.
		/// </summary>
		internal void SetSortBinding(PropertyBinding binding)
		{
            PropertyBinding binding2 = FindBinding(activeSortBindings, binding.Property);
			if (binding2 != null)
			{
				activeSortBindings.Remove(binding2);
			}
            activeSortBindings.Add(binding);
		}

		/// <summary>
		/// Rebuilds the active bindings as copies of the pending ones. Edits to the active list
		/// therefore reach the pending list only through CommitBindings.
		/// </summary>
		internal void ResetBindings()
		{
			activeBindings.Clear();
			int i = 0;
			int count = pendingKeyChanges.Count;
			while (i < count)
			{
				PropertyBinding binding = new PropertyBinding(pendingKeyChanges[i].Property);
				binding.CopyFrom(pendingKeyChanges[i]);
				activeBindings.Add(binding);
                i++;
			}
		}

		/// <summary>
		/// Same as ResetBindings, for sort bindings and pendingValueChanges.
		/// </summary>
		internal void ResetSortBindings()
		{
			activeSortBindings.Clear();
			for (int i = 0; i < pendingValueChanges.Count; i++)
			{
				PropertyBinding binding = new PropertyBinding(pendingValueChanges[i].Property);
				binding.CopyFrom(pendingValueChanges[i]);
				activeSortBindings.Add(binding);
			}
		}

		/// <summary>
		/// Only enabled bindings go into pending, so disabled ones are lost at the next
		/// ResetBindings. Pending and the returned list hold the same binding objects as the active
		/// list.
		/// </summary>
		internal List<PropertyBinding> CommitBindings()
		{
			List<PropertyBinding> list = new List<PropertyBinding>();
			foreach (PropertyBinding binding in activeBindings)
			{
				if (binding.IsEnabled)
				{
					list.Add(binding);
				}
			}
			pendingKeyChanges.Clear();
			pendingKeyChanges.AddRange(list);
			return list;
		}

		/// <summary>
		/// Sort-binding counterpart of CommitBindings: only enabled bindings reach
		/// pendingValueChanges.
		/// </summary>
		internal List<PropertyBinding> CommitSortBindings()
		{
			List<PropertyBinding> list = new List<PropertyBinding>();
			foreach (PropertyBinding binding in activeSortBindings)
			{
				if (binding.IsEnabled)
				{
					list.Add(binding);
				}
			}
			pendingValueChanges.Clear();
			pendingValueChanges.AddRange(list);
			return list;
		}

		private PropertyBinding FindBinding(List<PropertyBinding> list, Property targetProperty)
		{
			foreach (PropertyBinding binding in list)
			{
				if (binding.Property == targetProperty)
				{
					return binding;
				}
			}
			return null;
		}

		/// <summary>
		/// With no recalculation due, changeVersion is still synced so the same check passes
		/// quickly next time. Each record is recalculated under a lock on allRecords. The 50th
		/// failing record logs a failure and stops the pass. changeVersion is updated even after
		/// such a stop.
		/// </summary>
		public void CalculateRecordAll()
		{
			if (allRecords.Count == 0)
			{
				return;
			}
			if (!HasPendingRecalculation())
			{
				changeVersion = EntityVersion;
				return;
			}
			lock (allRecords)
			{
				int num = 0;
				for (int i = 0; i < allRecords.Count; i++)
				{
					if (!CalculateRecord(allRecords[i]))
					{
						num++;
						if (num == 50)
						{
                            project.DataHub.GetService<LoggingService>().Fail("CTC-06F", "行の計算で" + num + "個のエラーが発生しましたので、計算を中止しました。", this);
                            break;
						}
					}
				}
			}
			changeVersion = EntityVersion;
		}

        /// <summary>
        /// Recalculation is due only when both conditions hold. A version must have moved past
        /// changeVersion, in this entity or in the entity of a property from another context. And
        /// an own property must carry a Condition or Formula. Only calculated properties that are
        /// not visible in the list, and not aggregated while sort bindings exist, are considered,
        /// which matches the filter in CalculateRecord.
        /// </summary>
        private bool HasPendingRecalculation()
		{
            bool flag = EntityVersion > changeVersion;
			bool flag2 = false;
			foreach (Property property in calculatedProperties)
			{
				if (!property.IsVisibleInList)
				{
					if (activeSortBindings.Count <= 0 || property.Alignment == 0)
					{
						if (property.Context != this)
						{
							if (!flag)
							{
								flag = (property.Context.EntityVersion > changeVersion);
							}
						}
						else if (property.Condition != null || property.Formula != null)
						{
							flag2 = true;
							if (flag)
							{
								break;
							}
						}
					}
				}
			}
            return flag && flag2;
		}

		/// <summary>
		/// Picks the own non-key calculated properties to refresh. These are list-visible ones with
		/// a formula whose ExtendKey is not Content, invisible ones, and the remaining ones with a
		/// formula unless they are aggregated while sort bindings exist. array[j] carries each
		/// property's last result from one record to the next in records order.
		/// </summary>
		private void CalculateExtendedProperties(TaskWorld taskWorld)
		{
            bool flag = activeSortBindings.Count > 0;
			List<Property> list = new List<Property>();
			foreach (Property property in calculatedProperties)
			{
				if (!property.IsKey && property.Context == this)
				{
					if (property.IsVisibleInList)
					{
						if (property.ExtendKey != Property.ExtendKeyType.Content && property.Formula != null)
						{
							list.Add(property);
						}
					}
					else if (property.IsInvisible)
					{
						list.Add(property);
					}
					else if (property.Formula != null)
					{
						if (!flag || property.Alignment == 0)
						{
							list.Add(property);
						}
					}
				}
			}
			int count = list.Count;
			if (count > 0)
			{
				bool flag2 = false;
				object[] array = new object[count];
				lock (records)
				{
					for (int i = 0; i < records.Count; i++)
					{
						ContextData contextData = records[i];
						bool flag3 = false;
						ExpressionEvaluator engine = ExpressionEvaluator.Create(this, contextData, taskWorld);
						for (int j = 0; j < count; j++)
						{
							Property property2 = list[j];
							object obj2 = contextData[property2];
							object init;
							// An invisible property keeps a stored integer of 1 or more. Otherwise
							// it gets its position in the selected list plus one, so the first
							// selected property with 0 stored gets 1.
							if (property2.IsInvisible)
							{
								int num;
								Model.TryCastInt(contextData[property2], out num);
								if (num < 1)
								{
									init = j + 1;
								}
								else
								{
									init = num;
								}
							}
							else
							{
								object ini = array[j];
								// For a list-visible property, the running value is seeded from
								// its Condition while no result has been carried yet. Each record
								// then gets AddValues of the carried value and its own formula
								// result, so results accumulate over records in order.
								if (property2.IsVisibleInList && ini == null && property2.Condition != null)
								{
									engine.TryEvaluate(property2.Condition, out ini);
								}
								object value;
								if (property2.Formula != null)
								{
									CellValue hm = engine.Evaluate(property2.Formula);
									if (!hm.Succeeded)
									{
										// Only the first error of the call is logged. A failing
										// property is skipped for that record and its carried
										// value stays unchanged.
										if (!flag2)
										{
											LogRecordError("CTC-12E", hm.ErrorMessage, contextData, property2);
										}
										flag2 = true;
										continue;
									}
									value = hm.Value;
								}
								else
								{
									value = null;
								}
								if (property2.IsVisibleInList)
								{
									CellValue hm2 = AggregateCalculator.AddValues(property2.DataType, ini, value, null);
									if (!hm2.Succeeded)
									{
										if (!flag2)
										{
											LogRecordError(hm2.Text, hm2.ErrorMessage, contextData, property2);
										}
										flag2 = true;
										continue;
									}
									value = hm2.Value;
								}
								array[j] = value;
								init = value;
							}
							if (contextData.TrySetPropertyValue(init, property2, true))
							{
								flag3 = true;
							}
						}
						if (flag3)
						{
							contextData.UpdateVersion();
						}
					}
				}
			}
			if (parentContext != null)
			{
				CalculateRelatedRecords(taskWorld);
			}
		}

		/// <summary>
		/// Refreshes the records of the extended parent context. Without a relation, or when the
		/// relation has no key correspondences, each parent view record is paired with every axis
		/// record. Otherwise related records are found and their extended records are created or
		/// updated.
		/// </summary>
		private void CalculateRelatedRecords(TaskWorld taskWorld)
		{
            parentContext.SetTargetRecords();
            ExtendClass extendClass = parentContext.extendInfo;
			if (extendClass == null)
			{
				return;
			}
			Relation relation = extendClass.Relation;
			if (relation == null || relation.KeyCorrespondences.Count == 0)
			{
				// loadCount makes the flag passed to ResolveRecord true only for the outermost
				// call, when no earlier call is still running.
				bool flag = loadCount == 0;
				loadCount++;
				Property[] array = extendClass.GetPropertyArray(false);
				int num = array.Length;
				ContextData[] array2 = extendClass.AxisContext.ViewRecordList.ToArray();
				foreach (ContextData contextData in parentContext.ViewRecordList.ToArray())
				{
					// Accumulators are reset for each parent record. array4 marks whether a
					// property's running value has already been seeded from its Condition.
					object[] array3 = new object[num];
					bool[] array4 = new bool[num];
					for (int i = 0; i < array2.Length; i++)
					{
						ContextData contextData2 = array2[i];
						ContextData contextData3 = extendClass.ResolveRecord(contextData, contextData2, flag);
						if (contextData3 != null)
						{
							bool flag2 = false;
							RecordIndexEvaluator ej = null;
							for (int j = 0; j < num; j++)
							{
								Property property = array[j];
								// A property without a formula is evaluated only when a running
								// value already exists. List-visible properties accumulate through
								// AddValues across the axis records of the same parent record.
								if (property.Formula != null || !Model.IsNull(array3[j]))
								{
									if (ej == null)
									{
										ej = new RecordIndexEvaluator(this, contextData3, i, taskWorld);
									}
									object value;
									if (ej.TryEvaluate(property.Formula, out value))
									{
										if (property.IsVisibleInList)
										{
											if (!array4[j])
											{
												if (property.Condition != null)
												{
													object value2;
													ej.TryEvaluate(property.Condition, out value2);
													array3[j] = value2;
												}
												array4[j] = true;
											}
											value = AggregateCalculator.AddValues(property.DataType, array3[j], value);
											array3[j] = value;
										}
										if (contextData3.TrySetPropertyValue(value, property, true))
										{
											flag2 = true;
										}
									}
								}
							}
							if (flag2)
							{
								contextData3.UpdateVersion();
							}
						}
					}
				}
				loadCount--;
				return;
			}
			// With key correspondences, each parent view record's related records are found
			// through FilterRelatedRecords and the matching extended record is created or fetched
			// and has its version bumped.
			taskWorld.LoadContexts(parentContext.Frame);
			AttributeKey keyIndex = relation.BuildKeyIndex(false);
			foreach (ContextData 基点 in parentContext.ViewRecordList.ToArray())
			{
				IList<ContextData> list = FilterRelatedRecords(基点, relation, keyIndex, taskWorld);
				if (list != null && list.Count != 0)
				{
					foreach (ContextData selectedRecord in list)
					{
						extendClass.FindOrCreateRecord(基点, selectedRecord).UpdateVersion();
					}
                }
            }
		}

		/// <summary>
		/// 0 when there is no entity, which is never newer than changeVersion.
		/// </summary>
		private uint EntityVersion => entity != null ? entity.ChangeVersion : 0;

        /// <summary>
        /// Returns true when there are no calculated properties or no record. It returns false when
        /// any formula or condition failed, and only the first failure is logged. Only own
        /// properties that are not visible in the list are computed, and aggregated ones are
        /// skipped while sort bindings exist.
        /// </summary>
        public bool CalculateRecord(ContextData @record)
		{
			if (calculatedProperties.Count == 0)
			{
				return true;
			}
			if (@record == null)
			{
				return true;
			}
			bool flag = false;
			bool flag2 = activeSortBindings.Count > 0;
			ExpressionEvaluator futureContent = ExpressionEvaluator.Create(this, @record, null);
			bool flag3 = @record == editingRecord;
			EntityData element = @record.Element;
			bool flag4 = false;
			for (int i = 0; i < calculatedProperties.Count; i++)
			{
				Property item = calculatedProperties[i];
				if (item.Context == this && !item.IsVisibleInList)
				{
					if (!flag2 || item.Alignment == 0)
					{
						object ini;
						if (item.Formula != null)
						{
							CellValue hm = futureContent.Evaluate(item.Formula);
							// For the record being edited, a failed formula is neither logged nor
							// skipped: its result value is still written, and the last argument of
							// TrySetPropertyValue is false for that record.
							if (!flag3 && !hm.Succeeded)
							{
								if (!flag)
								{
									LogRecordError("CTC-03E", hm.ErrorMessage, @record, item);
								}
								flag = true;
								continue;
							}
							ini = hm.Value;
						}
                        else
                        {
                            // Without a formula, the Condition acts as a default. It is evaluated
                            // only when the element holds no value for the attribute, so stored
                            // values are never overwritten.
                            if (item.Condition == null)
                            {
                                continue;
                            }
                            else if (element.HasValueFor(item.Attribute))
                            {
                                continue;
                            }
                            CellValue hm2 = futureContent.Evaluate(item.Condition);
                            if (!hm2.Succeeded)
                            {
                                if (!flag)
                                {
                                    LogRecordError("CTC-07E", hm2.ErrorMessage, @record, item);
                                }
                                flag = true;
                                continue;
                            }
                            ini = hm2.Value;
                        }
						if (@record.TrySetPropertyValue(ini, item, !flag3))
						{
							flag4 = true;
						}
					}
				}
			}
			if (flag4)
			{
				@record.UpdateVersion();
			}
			return !flag;
		}

		/// <summary>
		/// Adds the record's key value (omitted for a null record) and the property location to the
		/// message before logging it as an error.
		/// </summary>
		private void LogRecordError(string code, string message, ContextData record, Property property)
		{
            LoggingService service = project.DataHub.GetService<LoggingService>();
			string text = (record != null) ? (" [主キー]" + Model.CastString(record.GetKeyValue())) : "";
			text = text + " [項目]" + property.Location;
			service.Error(code, message + text, this);
		}

		/// <summary>
		/// Merges 合算 into 結果. 結果 starts as a copy of the first member. Sort-bound properties keep
		/// the first member's value. Non-key properties with an aggregate kind fold the remaining
		/// members through an Aggregator, and the others are recomputed from their formula.
		/// </summary>
		private void AggregateRecords(ContextData 結果, List<ContextData> 合算)
		{
			if (合算 == null || 合算.Count == 0)
			{
				return;
			}
			結果.Copy(合算[0]);
			ExpressionEvaluator futureContent = ExpressionEvaluator.Create(this, 結果, null);
			foreach (Property item in properties)
			{
				if (FindBinding(activeSortBindings, item) != null)
				{
					結果[item] = 合算[0][item];
				}
				else if (!item.IsKey)
				{
					AggregateCalculator.AggregateKind kind = item.Alignment;
					if (kind != 0)
					{
						// The unsigned cast checks 1 ≤ kind ≤ 6 in one comparison. Any other kind
						// wraps or exceeds 5 and leaves the first member's value in place: kind 7
						// gives 6.
						if ((uint)(kind - 1) <= 5u)
						{
							object left = 結果[item];
							Aggregator ow = Aggregator.Create(item.Alignment, item, item.DataType, left);
							for (int j = 1; j < 合算.Count; j++)
							{
								left = ow.Aggregate(合算[j][item], 合算[j]);
							}
							// Average is folded as a running sum here; RebuildGroups divides it by
							// the member count kept in RowKey (10, 20 and 30 give 60, then 20).
							結果[item] = left;
						}
					}
					else
					{
						// A formula that fails to evaluate leaves the copied value unchanged.
						object value;
						if (item.Formula != null && futureContent.TryEvaluate(item.Formula, out value))
						{
							結果[item] = value;
						}
					}
				}
			}
		}

		internal void SaveRecordElement(ContextData record)
		{
			entity.SaveElement(record.Element, null);
		}

		/// <summary>
		/// Exposes the live list, so changes made by callers affect this context directly.
		/// </summary>
		internal List<Relation> Relations
		{
			get
			{
				return relations;
			}
		}

        /// <summary>
        /// Only the home context may call this; any other context gets InvalidOperationException.
        /// It rebuilds the entity data of both ends from oldHistory and does not change the
        /// relations list.
        /// </summary>
        internal void AddRelationAndRefresh(Relation relation, uint oldHistory)
        {
			if(relation.HomeContext != this)
			{
				throw new InvalidOperationException();
            }

			RebuildEntityData(oldHistory);
			relation.AwayContext.RebuildEntityData(oldHistory);
        }

        /// <summary>
        /// Adds the relation without duplicates and repeats the registration up the parent chain,
        /// so each ancestor also sees it.
        /// </summary>
        internal void RegisterRelation(Relation relation)
		{
			if (!relations.Contains(relation))
			{
				relations.Add(relation);
			}
			if (parentContext != null)
			{
				parentContext.RegisterRelation(relation);
			}
        }

        /// <summary>
        /// Removes the relation from this context and every ancestor.
        /// </summary>
        internal void UnregisterRelation(Relation relation)
		{
			relations.Remove(relation);
			if (parentContext != null)
			{
				parentContext.UnregisterRelation(relation);
			}
		}

		internal List<Relation> GetHomeRelations()
		{
			List<Relation> list = new List<Relation>();
			foreach (Relation relation in relations)
			{
				if (relation.HomeContext == this)
				{
					list.Add(relation);
				}
			}
			return list;
		}

		/// <summary>
		/// Same filter as GetHomeRelations, further limited to relations of type T.
		/// </summary>
		internal List<T> GetHomeRelations<T>() where T : Relation
		{
			List<T> list = new List<T>();
			foreach (Relation relation in relations)
			{
				if (relation.HomeContext == this && relation is T)
				{
					list.Add(relation as T);
				}
			}
			return list;
		}

		/// <summary>
		/// Relations of the given type where this context is the away side.
		/// </summary>
		internal List<Relation> GetAwayRelations(Relation.RelationTypes relationType)
		{
			List<Relation> list = new List<Relation>();
			foreach (Relation relation in relations)
			{
				if (relation.AwayContext == this && relation.RelationType == relationType)
				{
					list.Add(relation);
				}
			}
			return list;
		}

		/// <summary>
		/// First Assist relation from this context to awayContext. The cast expects relations of
		/// type Assist to be AssistRelation instances.
		/// </summary>
		internal AssistRelation GetAssistRelation(Context awayContext)
		{
			if (awayContext == null)
			{
				return null;
			}
			foreach (Relation relation in relations)
			{
				if (relation.HomeContext == this && relation.AwayContext == awayContext && relation.RelationType == Relation.RelationTypes.Assist)
				{
					return (AssistRelation)relation;
				}
			}
			return null;
		}

		/// <summary>
		/// Returns null, not an empty list, when no home relation uses the property as a key.
		/// </summary>
		internal List<Relation> GetRelationsUsingProperty(Property targetProperty)
		{
			List<Relation> list = null;
			foreach (Relation relation in relations)
			{
				if (relation.HomeContext == this && relation.IsHomeKey(targetProperty))
				{
					if (list == null)
					{
						list = new List<Relation>();
					}
					list.Add(relation);
				}
			}
			return list;
		}

		/// <summary>
		/// For each structure-edit select relation where this context is the away side, reads the
		/// record's away key values. Dependent records are captured only when Search finds at most
		/// one record with those key values, so key values shared by several records never lead to
		/// captured targets. The result feeds ApplyStructureEditTargets.
		/// </summary>
		internal Dictionary<Relation, IList<ContextData>> GetStructureEditTargets(ContextData record)
		{
            TaskWorld taskWorld = new TaskWorld(null);
			Dictionary<Relation, IList<ContextData>> dictionary = new Dictionary<Relation, IList<ContextData>>();
			List<Relation> list = GetAwayRelations(Relation.RelationTypes.Selection);
			Dictionary<Property, object> dictionary2 = new Dictionary<Property, object>();
			foreach (SelectRelation selectRelation in list)
			{
				if (selectRelation.IsStructureEdit)
				{
					dictionary2.Clear();
					foreach (Relation.Correspondence correspondence in selectRelation.KeyCorrespondences)
					{
						dictionary2[correspondence.Away] = record[correspondence.Away];
					}
					if (Search(dictionary2, true).Count <= 1)
					{
						AttributeKey oldKey = selectRelation.BuildKeyIndex(true);
						dictionary.Add(selectRelation, selectRelation.AwayContext.GetRelatedRecords(record, selectRelation, oldKey, taskWorld));
					}
				}
			}
			return dictionary;
		}

		/// <summary>
		/// For each captured record, copies the source's new value into the home property of each
		/// correspondence whose away property changed. ApplyChanges runs once per record only if
		/// something was assigned. The away context is touched for every relation, even when
		/// nothing changed.
		/// </summary>
		internal void ApplyStructureEditTargets(Dictionary<Relation, IList<ContextData>> targets, ContextData source, Dictionary<Property, bool> changedProperties)
		{
			foreach (KeyValuePair<Relation, IList<ContextData>> keyValuePair in targets)
			{
				Relation key = keyValuePair.Key;
				foreach (ContextData contextData in keyValuePair.Value)
				{
					bool flag = false;
					foreach (Relation.Correspondence correspondence in key.KeyCorrespondences)
					{
						if (changedProperties.ContainsKey(correspondence.Away))
						{
							Property property = correspondence.Home;
							object obj = source[correspondence.Away];
							if (contextData.SetPropertyValue(property, obj, true) == AssignResult.Assigned)
							{
								flag = true;
								contextData.RefreshPropertyState(property);
							}
						}
					}
					if (flag)
					{
                        contextData.ApplyChanges();
                    }
				}
				key.AwayContext.Touch();
			}
		}

		/// <summary>
		/// Does nothing unless FlagD is set. A filtered relation or one with FlagC recalculates
		/// only the selected record in the TaskWorld, and nothing when no record is selected.
		/// Otherwise every record recalculates.
		/// </summary>
		private void ApplyTranscriptRelation(TranscriptRelation relation, TaskWorld taskWorld)
		{
			if (!relation.FlagD)
			{
				return;
			}
			if (relation.IsFiltered || relation.FlagC)
			{
				ContextData sourceRecord = taskWorld.GetSelectedRecord(this);
				if (sourceRecord != null)
				{
					sourceRecord.RecalculateRelatedValues(relation, taskWorld);
					return;
				}
			}
            else
            {
                foreach (ContextData sourceRecord in records)
                {
                    sourceRecord.RecalculateRelatedValues(relation, taskWorld);
                }
            }
		}
	}
}
