/*
 * Defines the relation between a home and an away context as a list of key correspondences. Each
 * correspondence compares a home property, under an operator, with an away property, a constant or
 * an expression. MatchesRecords tests a home and away record pair against those keys.
 * PassesFilters checks one record and collects its key values for filter conditions, and
 * BuildKeyIndex turns equality keys into an entity index. Correspondence.TryResolveValue supplies
 * the compared value in each case, and CopyFrom rebuilds correspondences against this relation's
 * own contexts.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace TalroRix.Contexer
{
	partial class Context
	{
		/// <summary>コンテキスト同士の作用関係です</summary>
		/// <remarks>extend/assist/combine/select/transcrip/editで使用される</remarks>
		public abstract partial class Relation : IContexerDeclaration
		{
			/// <summary>
			/// レコード間作用の種類です。
			/// </summary>
			public enum RelationTypes
			{
				Extention,
				Selection,
				Assist,
				Transcription,
			}

			/// <summary>
			/// Where a correspondence's compared value comes from: the away property of a record, a
			/// constant text cast to the home property's type, or an expression evaluated per
			/// record.
			/// </summary>
			public enum ValueType
			{
				Property,
				Const,
				Expression
			}

			/// <summary>
			/// Tests every key correspondence; a null record gives false and an empty key list
			/// throws. Without countMatches, all keys must match and the loop stops at the first
			/// miss. With countMatches, matches are counted per home property, and the result fails
			/// only when some home property gets none, so keys sharing a home property act as
			/// alternatives. Example: two keys on X with one match, plus a matching key on Y, gives
			/// true; if the key on Y misses, the result is false.
			/// </summary>
			internal bool MatchesRecords(ContextData homeRecord, ContextData awayRecord, TaskWorld world) // private
			{
				if (homeRecord == null || awayRecord == null)
				{
					return false;
				}
				if (keys.Count == 0)
				{
					throw new Exception("条件が必要です");
				}
				Dictionary<Property, int> hitCounts = countMatches
					? new Dictionary<Property, int>() : null;
				ExpressionEvaluator homeEvaluator = ExpressionEvaluator.Create(home, homeRecord, world);
				ExpressionEvaluator awayEvaluator = ExpressionEvaluator.Create(away, awayRecord, world);
				bool result = true;
				foreach (Correspondence correspondence in keys)
				{
					object homeValue = homeRecord[correspondence.Home];
					// An expression with no away property is evaluated against the away record,
					// and one with an away property against the home record, matching the context
					// that Correspondence.CopyFrom picks.
					ExpressionEvaluator evaluator = correspondence.Away == null
						? awayEvaluator : homeEvaluator;
					object awayValue;
					correspondence.TryResolveValue(awayRecord, evaluator, false, out awayValue);

					Entity.Attribute attribute = correspondence.Home == null
						? null : correspondence.Home.Attribute;
					Entity.Attribute awayAttribute = correspondence.Away == null
						? null : correspondence.Away.Attribute;
					PeriodClass homePeriod = correspondence.Home == null
						? null : correspondence.Home.GetPeriod();
					PeriodClass awayPeriod = correspondence.Away == null
						? null : correspondence.Away.GetPeriod();

					bool matched;
					ConditionOper oper = correspondence.Operator;
					// A period on either side decides before the operator does. With a home
					// period, the home record's related entity data is compared with the away
					// value; otherwise an away period compares with the home value. Any exception
					// during a comparison counts as no match.
					if (homePeriod != null)
					{
						EntityData homeData = homeRecord.Element.GetRelatedData(attribute);
						try
						{
							matched = homeData != null
								&& homePeriod.MatchesDate(homeData, awayValue, correspondence.Operator);
						}
						catch (Exception)
						{
							matched = false;
						}
					}
					else if (awayPeriod != null)
					{
						EntityData awayData = awayRecord.Element.GetRelatedData(awayAttribute);
						try
						{
							matched = awayData != null
								&& awayPeriod.MatchesCondition(awayData, homeValue, correspondence.Operator);
						}
						catch (Exception)
						{
							matched = false;
						}
					}
					else if (oper == ConditionOper.Null)
					{
						matched = Model.IsNullOrEmpty(awayValue);
					}
					else if (oper == ConditionOper.NotNull)
					{
						matched = !Model.IsNullOrEmpty(awayValue);
					}
					else
					{
						try
						{
							matched = Model.EvaluateCondition(homeValue,
								awayValue, correspondence.Operator, correspondence.IgnoreCase);
						}
						catch (Exception)
						{
							matched = false;
						}
					}
					if (countMatches)
					{
						int count;
						hitCounts.TryGetValue(correspondence.Home, out count);
						if (matched)
							count++;
						hitCounts[correspondence.Home] = count;
					}
					else
					{
						if (!matched)
						{
							result = false;
							break;
						}
					}
				}
				if (countMatches)
				{
					foreach (KeyValuePair<Property, int> keyValuePair in hitCounts)
					{
						if (keyValuePair.Value == 0)
						{
							result = false;
							break;
						}
					}
				}
				return result;
			}

			/// <summary>
			/// Checks one record against the key correspondences and then the filters. A value that
			/// can't be resolved fails the record. With ignoreNull any empty value fails it;
			/// otherwise Null needs an empty value and NotNull a non-empty one. The other values
			/// are gathered by home property, and only filters on one of those properties are
			/// evaluated, each of which must match; filters on other properties are skipped.
			/// </summary>
			internal bool PassesFilters(ContextData record, ExpressionEvaluator evaluator, List<FilterCondition> filters, TaskWorld world)
			{
				ExpressionEvaluator awayEvaluator = ExpressionEvaluator.Create(away, record, world);
				Dictionary<Property, object> keyValues
					= new Dictionary<Property, object>();
				foreach (Correspondence correspondence in keys)
				{
					// An expression without an away property runs on the record itself, and one
					// with an away property on the caller's evaluator.
					ExpressionEvaluator current = correspondence.Away == null ? awayEvaluator : evaluator;
					object value;
					if (!correspondence.TryResolveValue(record, current, true, out value))
					{
						return false;
					}
					ConditionOper oper = correspondence.Operator;
					bool isEmpty = Model.IsNullOrEmpty(value);
					if (ignoreNull)
					{
						if (isEmpty)
						{
							return false;
						}
					}
					else
					{
						if (oper == ConditionOper.Null && !isEmpty)
						{
							return false;
						}
						if (oper == ConditionOper.NotNull && isEmpty)
						{
							return false;
						}
					}
					// Null and NotNull are settled above, so their values are kept out of the ones
					// handed to the filters.
					if (oper != ConditionOper.Null
						&& oper != ConditionOper.NotNull)
					{
						keyValues[correspondence.Home] = value;
					}
				}
				if (filters != null)
				{
					ClassForCondition condition
						= new ClassForCondition(home, keyValues, null);
					int matchedCount = 0;
					int checkedCount = 0;
					foreach (FilterCondition filter in filters)
					{
						if (keyValues.ContainsKey(filter.TargetProperty))
						{
							checkedCount++;
							if (filter.Matches(condition))
							{
								matchedCount++;
							}
						}
					}
					if (matchedCount != checkedCount)
					{
						return false;
					}
				}
				return true;
			}

			/// <summary>
			/// Copies the settings and builds new Correspondence objects, resolved by id against
			/// this relation's home and away contexts, so the copy shares no correspondence with
			/// the source. The label is copied only when the home context has a template.
			/// </summary>
			internal virtual void CopyFrom(Relation source)
			{
				ignoreNull = source.ignoreNull;
				description = source.description;
				isCopied = source.isCopied;
				isFiltered = source.isFiltered;
				allowSharedKeys = source.allowSharedKeys;
				isDetail = source.isDetail;
				isLocked = source.isLocked;
				caption = source.caption;
				isActive = source.isActive;

				keys.Clear();
				foreach (Correspondence item in source.KeyCorrespondences)
				{
					Correspondence copy = new Correspondence();
					copy.CopyFrom(item, home, away);
					keys.Add(copy);
				}

				values.Clear();
				foreach (Correspondence item in source.ValueCorrespondences)
				{
					Correspondence copy = new Correspondence();
					copy.CopyFrom(item, home, away);
					values.Add(copy);
				}

				if (home.template != null)
				{
					label = source.label;
				}
			}

			/// <summary>
			/// Builds an index over one side's attributes used by equality keys. It returns null
			/// when none qualify, or when that side has pending deletes and shared keys are not
			/// allowed. Keys with no property on this side, with another operator, with a missing
			/// attribute (logged as an error) or with a period on either side are skipped. Counting
			/// stops after the first key whose property is a key. Attributes used by two or more
			/// keys are dropped: A=, B=, A= gives an index on B alone.
			/// </summary>
			internal AttributeKey BuildKeyIndex(bool isHome)
			{
				if (isHome)
				{
					if (home.PendingDeletes.Count > 0 && !allowSharedKeys)
					{
						return null;
					}
				}
				else
				{
					if (away.PendingDeletes.Count > 0 && !allowSharedKeys)
					{
						return null;
					}
				}
				Entity entity = isHome ? home.EntityClass : away.EntityClass;
				Dictionary<Entity.Attribute, int> counts
					= new Dictionary<Entity.Attribute, int>();
				for (int i = 0; i < keys.Count; ++i)
				{
					Correspondence correspondence = keys[i];
					Property property = isHome ? correspondence.Home : correspondence.Away;
					if (property == null)
					{
						continue;
					}
					if (correspondence.Operator != ConditionOper.EQ)
					{
						continue;
					}
					Entity.Attribute attribute = property.Attribute;
					if (attribute == null)
					{
						home.Project.DataHub.GetService<LoggingService>().Error(
							"CTC-05E",
							string.Format("「{0}」に対応するエンティティ属性が定義されていないため、フィルタのキーとして設定できません。", property.Location),
							this);
						continue;
					}
					Property other =
						isHome ? correspondence.Away : correspondence.Home;
					if (property != null && property.GetPeriod() != null)
					{
						// 期間基準はフィルタのキーにできない
						continue;
					}
					if (other != null && other.GetPeriod() != null)
					{
						// 期間基準はフィルタのキーにできない
						continue;
					}
					int count;
					counts.TryGetValue(attribute, out count);
					counts[attribute] = count + 1;
					if (property.IsKey)
					{
						break;
					}
				}
				if (counts.Count == 0)
				{
					return null;
				}
				List<Entity.Attribute> attributes
					= new List<Entity.Attribute>(counts.Count);
				foreach (KeyValuePair<Entity.Attribute, int> item in counts)
				{
					if (item.Value <= 1) // 2以上はフィルタしない
					{
						attributes.Add(item.Key);
					}
				}
				if (attributes.Count == 0)
				{
					return null;
				}
				else if (attributes.Count == 1)
				{
					return entity.CreateIndex(attributes[0]);
				}
				return entity.CreateIndex(attributes);
			}

			/// <summary>
			/// Appends without looking for an existing pair; the new correspondence starts with the
			/// EQ operator and the Property value type.
			/// </summary>
			public Correspondence AddKeyPair(Property homeKey, Property awayKey)
			{
				Correspondence correspondence = new Correspondence(homeKey, awayKey);
				KeyCorrespondences.Add(correspondence);
				return correspondence;
			}

			/// <summary>
			/// The first argument becomes Home and the second Away of the value correspondence.
			/// </summary>
			internal Correspondence AddValuePair(Property valueKey, Property myKey)
			{
				Correspondence correspondence = new Correspondence(valueKey, myKey);
				ValueCorrespondences.Add(correspondence);
				return correspondence;
			}

			/// <summary>
			/// The relation is removed from the project before away changes and added back
			/// afterwards, so the project registers it under the new away context.
			/// </summary>
			internal void SetAwayContext(Context context)
			{
				Project project = home.Project;
				project.RemoveContextRelation(this, false);
				away = context;
				project.AddContextRelation(this);
			}

			/// <summary>
			/// Searches only key correspondences, by reference; value correspondences are ignored.
			/// IsAwayKey below does the same for the away side.
			/// </summary>
			internal bool IsHomeKey(Property property)
			{
				bool result = false;
				foreach (Correspondence correspondence in keys)
				{
					if (correspondence.Home == property)
					{
						result = true;
						break;
					}
				}
				return result;
			}

			internal bool IsAwayKey(Property property)
			{
				bool result = false;
				foreach (Correspondence correspondence in keys)
				{
					if (correspondence.Away == property)
					{
						result = true;
						break;
					}
				}
				return result;
			}

			/// <summary>
			/// Extention has no case of its own, so it and any other value produce a
			/// CombineRelation.
			/// </summary>
			internal static Relation Create(Context homeContext, Context awayContext, string name, RelationTypes type)
			{
				switch (type)
				{
					case RelationTypes.Selection:
						return new SelectRelation(homeContext, awayContext, name);
					case RelationTypes.Assist:
						return new AssistRelation(homeContext, awayContext, name);
					case RelationTypes.Transcription:
						return new TranscriptRelation(homeContext, awayContext, name);
					default:
						return new CombineRelation(homeContext, awayContext, name);
				}
			}


			public class Correspondence
			{
				internal const int MaxOperatorCode = 16;
				internal const int CodeProperty = 0x01;
				internal const int CodeConst = 0x02;
				internal const int CodeExpression = 0x03;
				internal const int CodeNull = 0x04;
				internal const int CodeNotNull = 0x05;

				internal const int CodeEq = 0x07;
				internal const int CodeNe = 0x08;
				internal const int CodeLt = 0x09;
				internal const int CodeGt = 0x0A;
				internal const int CodeLe = 0x0B;

				/// <summary>
				/// exprContext is the context an expression is parsed against; valueExpr holds the
				/// raw text and valueExprSet its parsed form, built when first needed.
				/// </summary>
				Property homeProperty;
				Context exprContext;
				Property awayProperty;
				string valueExpr;
				PropertyExpressionSet valueExprSet;
				bool ignoreCase;

				ValueType awayValueType;
				bool tracking;
				ConditionOper conditionOperator = ConditionOper.EQ;

				internal Correspondence()
				{
				}

				internal Correspondence(Property keyHome, Property keyAway)
				{
					homeProperty = keyHome;
					awayProperty = keyAway;
				}

				/// <summary>
				/// Comparison operators reject a null or empty value; Null, NotNull and any other
				/// operator accept every value, empty included.
				/// </summary>
				public bool IsValid(object value)
				{
					switch (conditionOperator)
					{
						case ConditionOper.EQ:
						case ConditionOper.NE:
						case ConditionOper.GT:
						case ConditionOper.LT:
						case ConditionOper.GE:
						case ConditionOper.LE:
						case ConditionOper.IN:
						case ConditionOper.NotIN:
						case ConditionOper.Like:
						case ConditionOper.NotLike:
							if (Model.IsNullOrEmpty(value))
							{
								return false;
							}
							break;
					}
					return true;
				}

				/// <summary>
				/// Resolves Home and Away by id in the given contexts; Away is left unchanged when
				/// awayContext is null. The expression text is copied but not its parsed form, so
				/// ValueExprSet parses it again against the new exprContext on first use.
				/// </summary>
				internal void CopyFrom(Correspondence source, Context homeContext, Context awayContext)
				{
					if (source.Home != null)
					{
						Home = homeContext.GetProperty(source.Home.Id);
					}
					if (source.Away != null && awayContext != null)
					{
						Away = awayContext.GetProperty(source.Away.Id);
					}
					conditionOperator = source.Operator;
					tracking = source.tracking;
					ignoreCase = source.ignoreCase;
					exprContext = source.Away == null ? awayContext : homeContext;
					valueExpr = source.ValueExpr;
					awayValueType = source.awayValueType;
				}

				/// <summary>
				/// Gets the value compared with the home property. The Property type reads the away
				/// property from the record, or gives null without one. The Expression type
				/// evaluates ValueExprSet, and a constant casts ValueExpr to the home property's
				/// type. A failure in either is logged against the home context and returns false.
				/// </summary>
				internal bool TryResolveValue(ContextData record, ExpressionEvaluator evaluator, bool forQuery, out object value)
				{
					ValueType type = awayValueType;
					if (type == ValueType.Property)
					{
						if (awayProperty != null && record != null)
						{
							value = record[awayProperty];
						}
						else
						{
							value = null;
						}
						//	映しクエリ用に整形
						if (forQuery && homeProperty != null && homeProperty.DataType == Model.DataTypes.DateTime && awayProperty != null && !string.IsNullOrEmpty(awayProperty.Format))
						{
							//	書式指定付きの日付は、書式に基づいて日付文字列に変換する。
							string txt;
							Model.TryCastString(value, awayProperty.Format, out txt);
							value = txt;
						}
					}
					else if (type == ValueType.Expression)
					{
						CellValue result = ValueExprSet.ResolveValue(evaluator);
						value = result.Value;
						if (!result.Succeeded)
						{
							homeProperty.Context.LogRecordError(
								"CTC-10E",
								result.ErrorMessage,
								evaluator.CurrentRecord,
								homeProperty);
							return false;
						}
					}
					else
					{
						if (!Model.TryCastObject(homeProperty, ValueExpr, out value))
						{
							homeProperty.Context.LogRecordError(
								"CTC-11E",
								Model.DescribeConversionError(ValueExpr, homeProperty),
								evaluator.CurrentRecord,
								homeProperty);
							return false;
						}
					}
					// A list value goes through a string conversion and then a list conversion
					// before it is returned.
					if (Model.IsList(value))
					{
						object obj;
						Model.TryCastObject(Model.DataTypes.String, value, out obj);
						Model.TryCastObject(Model.DataTypes.List, obj, out value);
					}
					return true;
				}

				public bool Tracking
				{
					get { return tracking; }
					set { tracking = value; }
				}

				public bool IgnoreCase
				{
					get { return ignoreCase; }
					set { ignoreCase = value; }
				}

				public Property Home
				{
					get { return homeProperty; }
					set { homeProperty = value; }
				}

				public Property Away
				{
					get { return awayProperty; }
					set { awayProperty = value; }
				}

				public ValueType AwayValueType
				{
					get { return awayValueType; }
					set { awayValueType = value; }
				}

				/// <summary>
				/// Reads back the parsed expression's text when one exists; setting the text drops
				/// the parsed form so that it is rebuilt from the new text.
				/// </summary>
				public string ValueExpr
				{
					get
					{
						if (valueExprSet != null)
						{
							return valueExprSet.Text;
						}
						return valueExpr;
					}
					set
					{
						valueExpr = value;
						valueExprSet = null;
					}
				}

				/// <summary>
				/// 比較の種類を DataCondition.ConditionType で取得/設定します。両者は同じ番号を使うため、
				/// Operator をそのまま読み替えます。
				/// </summary>
				internal DataCondition.ConditionType Flag
				{
					get { return (DataCondition.ConditionType)conditionOperator; }
					set { conditionOperator = (ConditionOper)value; }
				}
				/// <summary>
				/// Works like the ValueExpr setter, but also changes the context that a later parse
				/// uses.
				/// </summary>
				public void SetValueExpr(string value, Context exprContext)
				{
					this.exprContext = exprContext;
					valueExpr = value;
					valueExprSet = null;
				}

				/// <summary>
				/// Built only for the Expression type with non-empty text. It is rooted at the away
				/// property, or at the home property when there is none, and resolved once when
				/// built; the result is kept until the text changes.
				/// </summary>
				public PropertyExpressionSet ValueExprSet
				{
					get
					{
						if (
							 valueExprSet == null
							&& !string.IsNullOrEmpty(valueExpr)
							&& awayValueType == ValueType.Expression)
						{
							Property rootProperty = awayProperty == null ? homeProperty : awayProperty;
							valueExprSet = new PropertyExpressionSet(valueExpr, rootProperty, exprContext);
							valueExprSet.Resolve();
						}
						return valueExprSet;
					}
				}

				public ConditionOper Operator
				{
					get { return conditionOperator; }
					set { conditionOperator = value; }
				}

				/// <summary>
				/// The stored operator is passed through FilterCondition.TurnsOperator on both get
				/// and set.
				/// </summary>
				public ConditionOper OperatorTurned
				{
					get { return FilterCondition.TurnsOperator(conditionOperator); }
					set { conditionOperator = FilterCondition.TurnsOperator(value); }
				}

				/// <summary>
				/// &amp;&amp; binds before ||: a property pair needs both properties and an
				/// expression needs non-empty text, while Null, NotNull and any constant count as
				/// defined even with empty text.
				/// </summary>
				public bool IsDefined
				{
					get
					{
						return 
							awayValueType == Relation.ValueType.Property
							&& homeProperty != null
							&& awayProperty != null
							|| conditionOperator == ConditionOper.Null
							|| conditionOperator == ConditionOper.NotNull
							|| awayValueType == Relation.ValueType.Const
							|| (awayValueType == Relation.ValueType.Expression
							&& !string.IsNullOrEmpty(valueExpr));
					}
				}

				/// <summary>
				/// Reading gives true for Expression as well as Const. Writing true sets Const,
				/// which turns an Expression correspondence into Const, and writing false sets
				/// Property.
				/// </summary>
				public bool IsConst
				{
					get
					{
						return awayValueType != Relation.ValueType.Property;
					}
					set
					{
						awayValueType = value ? Relation.ValueType.Const : Relation.ValueType.Property;
					}
				}

				/// <summary>
				/// A property pair prints as home location, an arrow (&lt;- when tracking, -&gt;
				/// otherwise), away location and the type name in parentheses, for example
				/// H-&gt;A(Correspondence); other kinds print as home=expression(type name).
				/// </summary>
				public override string ToString()
				{
					if (awayValueType == Relation.ValueType.Property)
					{
						string s = tracking ? "<-" : "->";
						return string.Format(
							"{0}{3}{1}({2})",
							homeProperty.Location,
							awayProperty.Location,
							GetType().Name,
							s);
					}
					return string.Format("{0}={1}({2})", homeProperty.Location, ValueExpr, GetType().Name);
				}
			}
		}
	}
}
