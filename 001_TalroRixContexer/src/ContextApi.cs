/*
 * Part of the Context partial class: it manages a context's properties, string parameters, frame
 * membership and record selection, and it nests two types. Property is a column that is either
 * bound to an entity attribute or holds its own data type, and carries display settings and
 * formula and condition expressions. Relation is an abstract link from a home context to an away
 * context, with key and value correspondences. CreateExtendContext builds or reuses three
 * intermediary contexts for a mapping, wires them through an ExtendClass, and stores the results
 * back on the Mapping, where the next call looks first. Selection methods keep currentRecord and
 * selectedRecords in step and publish each change to the views.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;

namespace TalroRix.Contexer
{
    #region Context
    /// <summary>
    /// コンテクストを表します。
    /// </summary>
    /// <remarks>
    /// コンテクストは、属性の集合ではなく、属性に対して数値やＯ／Ｘといった値を保持します。
    /// また、通常コンテクストに対し記録が連続することでDBのテーブルに相当するコンテクストデータが生成され、
    /// 各記録は、属性と値の対を多数保持することになります。
    /// </remarks>
    public partial class Context : IContexerDeclaration {

        /// <summary>拡張用のコンテクストを作成し、BasePropertyおよびContentPropertyを設定します。</summary>
        internal Context CreateExtendContext(Mapping post, Property inherited) {
            // The content context comes from the mapping when it already exists. Otherwise a new
            // one is made whose id candidate joins this context's Id and the inherited property's
            // Id; for example "Order" and "Amount" give "Order_Amount", which MakeUniqueContextId
            // then makes unique.
            Context contentContext = post.ExtendContext;
            Context linkContext;
            Context nextLinkContext;
            
            Property prop;
            Property prop2;
            Property prop3;

            if (contentContext == null) {
                //接続コンテクストを作る
                string id = project.MakeUniqueContextId(Id + "_" + inherited.Id);      //公開属性のIDからコンテクストのIDを作る
                contentContext = project.AddContext(id, UseType.Intermediary);
            }

            // These settings are applied on every call, to a reused content context as well as to
            // a new one.
            contentContext.EntityClass.IsClearAutoNumber = true;
            contentContext.StoreState.ViewMode = ContextLayout.ViewMode2.Disabled;
            contentContext.EnsureFrame();
            contentContext.MakeContextClass();

            // The link context is built from baseId rather than Id, gets a "_comp" suffix and is
            // tied to this context's entity.
            linkContext = post.ExtendContentContext;
            if (linkContext == null) {
                //結線用
                string id = project.MakeUniqueContextId(baseId + "_" + inherited.Id + "_comp");
                linkContext = project.AddContext(id, UseType.Intermediary, entity);
            }

            // Only properties whose Mapping.Extended is 0 are copied into the link context.
            // CopyFrom gets no copy options, so each copy takes the source id unchanged.
            foreach (Property p in properties) {
                if (p.Mapping.Extended == 0) {
                    Property np = linkContext.CreateProperty();
                    np.CopyFrom(p, null);
                    linkContext.PropertyList.Add(np);
                }
            }

            // The cross context is reused from the link context's existing extension info. A new
            // "_cross" context is created only when there is none.
            nextLinkContext = (linkContext.ExtendInfo != null ? linkContext.ExtendInfo.AxisContext : null);

            if (nextLinkContext == null) {
                //必要な場合にのみ接続コンテクストを作る(～_cross)
                string id = project.MakeUniqueContextId(baseId + "_" + inherited.Id + "_cross");
                nextLinkContext = project.AddContext(id, UseType.Intermediary);
            }
            // Title's formula joins the inherited id as a string literal with the Key column; for
            // an inherited id "Amount" the formula text is "\"Amount\" + [Key]".
            nextLinkContext.AddProperty("Key", nextLinkContext.EntityClass.PrimaryKey);
            prop = nextLinkContext.AddProperty("Title", Model.DataTypes.String);
            prop.FormulaText = "\"" + inherited.Id + "\" + [Key]";      //文字列結合

            nextLinkContext.MakeContextClass();

            // SetExtendClass connects the content and cross contexts to the link context. The
            // returned ExtendClass gets its base, axis and time keys filled in by the steps below.
            ExtendClass extend = linkContext.SetExtendClass(contentContext, nextLinkContext);
            extend.IsVisibleInView = true;
            extend.SkipColumns = false;

            // Base key: an existing property named "Base" is used. Otherwise a property is added
            // that takes its id and type from the entity's primary key.
            prop2 = contentContext.GetProperty("Base");
            if (prop2 == null) {
                prop2 = contentContext.AddProperty(entity.PrimaryKey.Id, entity.PrimaryKey.DataType);
            }
            extend.BaseKey = prop2;

            // Axis key: an existing "Extend" property is used. Otherwise an integer property "NO"
            // is added.
            prop3 = contentContext.GetProperty("Extend");
            if (prop3 == null) {
                prop3 = contentContext.AddProperty("NO", Model.DataTypes.Integer);
            }
            extend.AxisKey = prop3;

            // The content column is added under the inherited property's id and data type only
            // when no "Data" property exists.
            if (contentContext.GetProperty("Data") == null) {
                contentContext.AddProperty(inherited.Id, inherited.DataType);
            }
        
            // The cross context's Title property serves as the extension's time key.
            extend.TimeKey = prop;

            linkContext.StoreState.ViewMode = ContextLayout.ViewMode2.Disabled;
            extend.IsVisibleInView = true;
            extend.SkipColumns = false;

            linkContext.EnsureFrame();
            linkContext.MakeContextClass();

            // Writing both contexts back to the mapping lets a later call for the same mapping
            // find them instead of creating new contexts.
            post.ExtendContentContext = linkContext;
            post.ExtendContext = linkContext.extendInfo.ContentContext;

            return linkContext;
        }

        /// <summary>
        /// Returns null when there are no conditions. Otherwise it returns each condition's
        /// DisplayText with a line break only between entries, so conditions "A" and "B" give "A",
        /// a newline, then "B".
        /// </summary>
        internal string BuildFilterText() {
			if (0 == filterConditions.Count) {
				return null;
			}
			
            StringBuilder name = new StringBuilder();
            foreach (FilterCondition mr in filterConditions) {
				if (name.Length > 0) {
					name.AppendLine();
				}
                name.Append(mr.DisplayText);
            }

            return name.ToString();
        }

        /// <summary>
        /// Returns the dictionary field itself, so callers that change it change this context's
        /// parameters.
        /// </summary>
        internal Dictionary<string, AppParameter> Parameters {
            get { return attributeParameters; }
        }

        /// <summary>
        /// The first use of a key creates an AppParameter of type Context and registers it. Later
        /// calls with the same key only overwrite the value of that same object.
        /// </summary>
        internal void SetParameter2(string key, string value) {
            AppParameter prm;
            if (!attributeParameters.TryGetValue(key, out prm)) {
                prm = project.CreateAppParameter(key);
                prm.Type = AppParameter.ParamType.Context;
                attributeParameters.Add(key, prm);
            }
            prm.Value = value;
        }

        /// <summary>
        /// Booleans are stored as the strings "1" and "0", which is the encoding the bool
        /// GetParameter overload reads.
        /// </summary>
        internal void SetParameter3(string key, bool value) {
            SetParameter2(key, value ? "1" : "0");
        }

        /// <summary>コンテクストのパラメータを取得する (なければnull)</summary>
        internal string GetParameter(string key) {
            return GetParameter(key, null);
        }

        /// <summary>
        /// defaultValue is returned only when the key is absent. A key that is present with a null
        /// value returns null.
        /// </summary>
        internal string GetParameter(string key, string defaultValue) {
            AppParameter prm;
            if (attributeParameters.TryGetValue(key, out prm)) {
                return prm.Value;
            }
            return defaultValue;
        }

        /// <summary>コンテクストのパラメータを取得する</summary>
		public bool GetParameter(string key, bool defaultValue) {
			string value = GetParameter(key, null);
            if (value != null) {
                return value == "1";
            }
            return defaultValue;
        }

        /// <summary>このコンテクストを所属させるフレームを設定する</summary>
        internal void SetFrame(Frame value) {
            Frame frame = this.frame;
            if (frame != null && value != this.frame) {
                //フレームの変更のとき、前のフレームから外す
                frame.Remove(this);
            }

            Frame = value;
            // The new frame gets this context added and is reordered. A null value only detaches
            // the context.
            if (value != null) {
                value.Add(this);
                value.Reorder();
            }

            //紐づけ
            foreach (UserCommand a in userCommands) {
                // Reference comparison against the old frame: every command whose TargetSheet was
                // the previous frame moves to the new one, which may be null.
                if (object.ReferenceEquals(a.TargetSheet, frame)) {
                    a.TargetSheet = value;
                }
            }
        }

		/// <summary>フォームがこのコンテクストに対して存在するか否かを取得する</summary>
		public bool HasForm {
			get {
				// A form exists only for a Normal context that has a command button host whose
				// view mode is PopUp or Normal.
				if (useType == UseType.Normal && commandButtonHost != null && (commandButtonHost.ViewMode == ContextLayout.ViewMode2.PopUp || commandButtonHost.ViewMode == ContextLayout.ViewMode2.Normal)) {
					return true;
				}
				return false;
			}
		}

		/// <summary>
		/// 次の序数を返す
		/// </summary>
		internal int NextSequence() {
			// lastSortIndex starts as -1 and is seeded from the record count on first use. With 5
			// records the first call returns 6, the next returns 7, and so on.
			if (lastSortIndex == -1) {
				lastSortIndex = records.Count;
			}
			lastSortIndex++;
			return lastSortIndex;
		}

        /// <summary>
        /// The property is removed from three places: the property list, any layout items for it on
        /// the command button host, and the filter conditions that refer to it.
        /// </summary>
        internal void RemoveProperty(Property rp) {
            PropertyList.Remove(rp);
            if (commandButtonHost != null) {
                commandButtonHost.RemoveItemsFor(rp);
            }
            RemoveConditionsForProperty(rp);
        }

        /// <summary>コンテクストに対する補足説明を取得/設定します。</summary>
        public string Remark {
            get { return remark; }
            set { remark = value; }
        }

        /// <summary>コンテクストに対する説明を取得/設定します。</summary>
        public string Description {
            get { return description; }
            set { description = value; }
        }

        /// <summary>記録を選択状態に追加する</summary>
        internal void SelectRecord(ContextData rd, bool setCursor) {
            // A null record is ignored. An already selected record that is also the current record
            // causes no work and no publish.
            if (rd == null) {
				return;
			}
			bool contains = selectedRecords.Contains(rd);
			if (!contains) {
                selectedRecords.Add(rd);
            }
			if (contains && currentRecord == rd) {
				return;
			}

			// The cursor moves to rd when setCursor is true, or when nothing is current and rd is
			// now the only selected record. In both cases dependent contexts are refreshed.
			// Otherwise the view is told of the selection without a cursor.
			if (setCursor || (currentRecord == null && selectedRecords.Count == 1)) {
                currentRecord = rd;
                PublishRecordView(rd, true);
                RefreshTargetContexts();
            }
			else {
				PublishRecordView(rd, false);
            }
        }

        internal void SelectRecords(IList<ContextData> rds, bool cursorLast) {
            // An empty list changes nothing, not even the current record.
            if (rds.Count == 0) {
                return;
            }
            // The remembered record is the last record passed in, taken only when cursorLast is
            // set. Otherwise it is null.
            ContextData tmp_rd = (cursorLast ? rds[rds.Count - 1] : null);

            // Only records that were not yet selected are added and published. The cursor flag is
            // true for just the last record, and only when cursorLast is set.
            foreach (ContextData rd in rds) {
                if (!selectedRecords.Contains(rd)) {
                    selectedRecords.Add(rd);
                    PublishRecordView(rd, object.ReferenceEquals(tmp_rd, rd));
                }
            }
            // The current record becomes the last record passed in even when that record was
            // already selected.
            if (cursorLast) {
                currentRecord = tmp_rd;
                RefreshTargetContexts();
            }
        }

        internal void DeselectRecord(ContextData rd) {
            // A record being edited in the cached source stops being the editing record before it
            // is deselected.
            if ((cachedSource != null) && object.ReferenceEquals(cachedSource.EditingRecord, rd)) {
                cachedSource.EditingRecord = null;
            }
            if (object.ReferenceEquals(currentRecord, rd)) {
                currentRecord = null;
            }
            // A removal is published only when the record was actually in the selection. Clearing
            // the current record above happens either way.
            if (selectedRecords.Contains(rd)) {
                selectedRecords.Remove(rd);
                PublishRecordRemoval(rd);
            }
        }

        internal void ClearSelection() {
            // The current record is first put into the selection so that the loop below also
            // deselects it and publishes its removal.
            if ((currentRecord != null) && !selectedRecords.Contains(currentRecord)) {
                selectedRecords.Add(currentRecord);
            }
            if (selectedRecords.Count > 0) {
                // The loop runs over an array copy because DeselectRecord removes entries from
                // selectedRecords while it runs. A single refresh is published only when something
                // was selected.
                foreach (ContextData cd in selectedRecords.ToArray()) {
                    DeselectRecord(cd);
                }
                PublishRefresh();
            }

            // A parameter context is not left empty: its first view record is selected again after
            // clearing.
            if (IsParameterContext) {
                SelectedRecord = FirstViewRecord;
            }

            if (connection != null) {
                //削除後はもう一度条件を確認させる必要があるため
                connection.ReadConditionList.Clear();
            }
        }

        internal bool IsRecordSelected(ContextData rd) {
            // The current record counts as selected even when it is not in selectedRecords.
            if (rd == null) {
                return false;
            }
            if (object.ReferenceEquals(currentRecord, rd)) {
                return true;
            }
            return selectedRecords.Contains(rd);
        }

        internal void SyncAttributes2() {
            // Each entity attribute is matched to a property. A match gets the attribute's data
            // type. A missing one is added with the default style and is made non-editable when
            // the attribute is read-only. Properties with no attribute are left as they are.
            foreach (Entity.Attribute at in entity.AttributeList) {
                Property prop = GetProperty(at);
                if (prop != null) {
                    prop.DataType = at.DataType;
                } else {
                    prop = AddProperty(at);
                    prop.SetDefaultStyle();
                    if (at.ReadOnly) {
                        prop.Editable = false;
                    }
                }
            }
        }

        internal Property FindPrimaryProperty() {
            Property found = null;
            // Returns the first property, in list order, whose cell editor is a media kind, or
            // null when none is.
            foreach (Property property in properties) {
                if (ContextLayout.IsMediaKind(property.CellEditor)) {
                    found = property;
                    break;
                }
            }
            return found;
        }

        public void Dump() {
            // Walks every record in allRecords, not only the visible or selected ones, and visits
            // its properties.
            foreach (ContextData rd in allRecords) {
                rd.VisitProperties();
            }
        }

        internal void CaptureVersion() {
            // Stores the entity's current change version on this context.
            changeVersion = entity.ChangeVersion;
        }

		/// <summary>利用形態に応じて、記録の連携処理を登録または解除する</summary>
		private void SyncConnection() {

            // Without an entity no affects are added or removed.
            if (entity == null) {
                return;
            }

			// The AddinView affect is kept registered exactly when the use type is Normal. It is
			// added from the cached source and removed for any other use type.
			if (eventBus.HasAffectOfType(typeof(AddinView))) {
				if (useType != UseType.Normal) {
					eventBus.RemoveAffect<AddinView>();
				}
			} else {
				if (useType == UseType.Normal) {
					eventBus.AddAffect(GetCachedSource());
				}
			}

			// Records are read through the connection only when it is set and has data sync or a
			// sync key enabled.
			bool useReadCondition = (connection != null && (connection.IsDataSync || connection.EnableSyncKey));

			// A RecordSynchronizer stays registered only for a Connect context that uses read
			// conditions. Otherwise it is removed. A new one is created on the project's data hub
			// when it is needed and missing.
			if (eventBus.HasAffectOfType(typeof(RecordSynchronizer))) {
				if (useType != UseType.Connect || !useReadCondition) {
					eventBus.RemoveAffect<RecordSynchronizer>();
				}
			} else {
				if (useType == UseType.Connect) {
					if (useReadCondition) {
						eventBus.AddAffect(new RecordSynchronizer(project.DataHub, this));
					} else {
						eventBus.RemoveAffect(typeof(RecordSynchronizer));
					}
				}
			}
		}

        internal Property GetHolidayProperty() {
            // When period info exists, its holiday property is returned even if that is null. The
            // property named "holiday" is used only when there is no period info.
            if (periodInfo != null) {
                return periodInfo.HolidayProperty;
            }
            return GetProperty("holiday");
        }

        #region 定数
        /// <summary>
        /// Three category labels, in this order, kept as static data shared by all contexts.
        /// </summary>
        internal static string[] PanelCategories = new string[] { "パネル", "入出力", "作業" };
        #endregion

        #region Property クラス

		/// <summary>
		/// 属性を表します。
		/// </summary>
		/// <remarks>
		/// コンテクスト上に登場するプロパティ（属性）は、同一プロジェクト中で一意となるキーを持たなければなりません。
		/// </remarks>
		public class Property : IContexerDeclaration {

			#region ExtendKeyType Enum for Internal Use

			/// <summary>エンティティ生成に関わる属性について、上位キー、外部キー等の区別を表します。</summary>
			internal enum ExtendKeyType {
				None,
				Base,
				Axis,
				Content
			};

			#endregion


			#region FixedReason Enum for Internal Use

			/// <summary>IsEditable に影響を与えるプロパティのエラーの種類を表す</summary>
			internal enum FixedReason {
				None,				//エラーなし
				ContextRelationEdit,	//属性の固定値リレーションで固定
				ReadOnly,		//属性が読み取り専用で固定
				AttributeEdit,	//属性の属性エラーで固定
				Expression,		//属性に式が設定されているため固定
				CantUserModify,	//編集不可
			};

			#endregion


			#region Internal Constant

			/// <summary>
			/// OutputCode has the same value as Code17.
			/// </summary>
			internal const int OutputCode = 17;
			internal const int Code1 = 1;
			internal const int Code2 = 2;
			internal const int Code3 = 3;
			internal const int Code4 = 4;
			internal const int Code6 = 6;
			internal const int Code7 = 7;
			internal const int Code8 = 8;
			internal const int Code9 = 9;
			internal const int Code10 = 10;
			internal const int Code11 = 11;
			internal const int Code12 = 12;
			internal const int Code13 = 13;
			internal const int Code14 = 14;
			internal const int Code15 = 15;
			internal const int Code16 = 16;
			internal const int Code17 = 17;
			internal const int Code18 = 18;
			internal const int Code19 = 19;
			internal const int Code20 = 20;
			internal const int Code21 = 21;
			internal const int Code22 = 22;
			internal const int Code23 = 23;
			internal const int Code24 = 24;
			internal const int Code25 = 25;
			internal const int Code26 = 26;
			internal const int Code27 = 27;
			internal const int Code28 = 28;
			internal const int Code29 = 29;
			internal const int Code30 = 30;
			internal const int Code31 = 31;
			internal const int Code32 = 32;
			internal const int Code33 = 33;
			internal const int Code34 = 34;
			internal const int Code35 = 35;
			internal const int Code36 = 36;
			internal const int Code37 = 37;
			internal const int Code38 = 38;
			internal const int Code39 = 39;
			internal const int Code40 = 40;
			internal const int Code41 = 41;
			internal const int Code42 = 42;
			internal const int Code43 = 43;
			internal const int Code44 = 44;
			internal const int Code45 = 45;

			#endregion


			#region Field

			private string id;
			private string displayName;
			private string template;
			private readonly Context context;
			private Entity.Attribute attribute;
			private Mapping mapping;
			private Model.DataTypes dataType;
			private Enumeration enumeration;
			/// <summary>
			/// -1 is the starting width and is kept until a width is set.
			/// </summary>
			private int width = -1;
			private string format;
			private ContextLayout.ControlKind cellEditor;
			private ContextLayout.TextAlignment cellStyle = ContextLayout.TextAlignment.Left;
			private AggregateCalculator.AggregateKind alignment = AggregateCalculator.AggregateKind.None;
			private bool showColumn = true;
			private bool visibleInList = true;
			private bool isCustom;
			private bool isCustomOnly;
			private string remark;
			private string description;
			private bool isEditableInList;
			private bool editable = true;
			private bool isNullable;
			private bool isRequired;
			private bool offImeMode;
			private PropertyExpressionSet formula;
			private PropertyExpressionSet condition;
			private int precision;
			private int scale;
			/// <summary>
			/// -1 is also the value ShowColumn writes when the column is hidden.
			/// </summary>
			private int columnIndex = -1;
			private int order = 1;
			private int sequence;
			internal bool isLinked;

			#endregion


			#region Accessor

			/// <summary>属性のIDを取得/設定します。</summary>
			public string Id {
				get { return id; }
				set { id = value; }
			}

			/// <summary>プロジェクト中で一意となる位置情報を取得します。</summary>
			public string Location {
				// Joins the property id and the context id, for example "Amount@Order".
				get { return id + "@" + context.Id; }
			}

			/// <summary>表示名を取得/設定します。</summary>
			public string DisplayName {
				get { return displayName; }
				set { displayName = value; }
			}

			internal string Template {
				get { return template; }
				set { template = value; }
			}

			/// <summary>この属性が属するコンテクストを取得します。</summary>
			public Context Context {
				get { return context; }
			}

			[System.Obsolete]
			public Context ContextClass {
				get { return context; }
			}

			/// <summary>この属性が参照するエンティティの属性を取得/設定します。</summary>
			public Entity.Attribute Attribute {
				get { return attribute; }
				set { attribute = value; }
			}

			[System.Obsolete("Attribute")]
			public Entity.Attribute AttributeLink {
				get { return Attribute; }
				set { Attribute = value; }
			}

			internal string ExtendKeyName {
				get {
					// The axis key is reported as "Cross" and the content as "Data", so the text
					// differs from the enum member names for those two cases.
					switch (ExtendKey) {
						case ExtendKeyType.Base:
							return "Base";
						case ExtendKeyType.Axis:
							return "Cross";
						case ExtendKeyType.Content:
							return "Data";
						case ExtendKeyType.None:
						default:
							return "None";
					}
				}
			}

			internal ExtendKeyType ExtendKey {
				get {
					// Only a context that has an owner context takes part in an extension. Without
					// one every property reports None.
					if (context.OwnerContext == null) {
						return ExtendKeyType.None;
					}
					ExtendClass extend = context.OwnerContext.ExtendInfo;
					// Reference checks run axis first, then base, then the attribute's relation
					// against the axis relation and base relation. Any property that matches none
					// of these counts as Content.
					if (object.ReferenceEquals(this, extend.AxisKey)) {
						return ExtendKeyType.Axis;
					}
					if (object.ReferenceEquals(this, extend.BaseKey)) {
						return ExtendKeyType.Base;
					}
					if (attribute != null) {
						Entity.Relation relation = attribute.Relation;
						if (relation != null) {
							if (object.ReferenceEquals(relation, extend.AxisRelation)) {
								return ExtendKeyType.Axis;
							}
							if (object.ReferenceEquals(relation, extend.BaseRelation)) {
								return ExtendKeyType.Base;
							}
						}
					}
					return ExtendKeyType.Content;
				}
			}

			public Mapping Mapping {
				get { return mapping; }
				set { mapping = value; }
			}

			public int Length {
				get {
					// A property without a mapping has length 0.
					if (mapping == null) {
						return 0;
					}
					return mapping.Length;
				}
			}

			/// <summary>データ型を取得/設定します。</summary>
			public Model.DataTypes DataType {
				get {
					// A bound attribute's type always wins. The setter writes only the local
					// field, so while an attribute is bound, setting DataType does not change what
					// the getter returns. SetDataType updates both.
					if (attribute != null) {
						return attribute.DataType;
					}
					return dataType;
				}
				set { dataType = value; }
			}

			public void SetDataType(Model.DataTypes type) {
				dataType = type;
				// The local type is always written. The attribute is changed only when one is
				// bound and its type differs.
				if (attribute == null || type == attribute.DataType) {
					return;
				}
				attribute.DataType = type;
			}

			public Enumeration Enumeration {
				get { return enumeration; }
				set { enumeration = value; }
			}

			public bool CanSetEditable {
				// Editability can be set only when GetFixedReason finds no reason at all.
				get { return GetFixedReason() == FixedReason.None; }
			}

			internal bool IsFixed {
				get {
					FixedReason reason = GetFixedReason();
					// CantUserModify is excluded, so a context that disallows inserts does not
					// make its properties count as fixed.
					return reason != FixedReason.None && reason != FixedReason.CantUserModify;
				}
			}

			internal FixedReason GetFixedReason() {
				// The checks run in a fixed order and the first hit wins. A read-only attribute on
				// a property that also has a formula reports ReadOnly, not Expression, and a
				// context without insert permission reports CantUserModify before anything else.
				if (!context.AllowInsert) {
					return FixedReason.CantUserModify;
				}
				if (attribute != null) {
					if (attribute.ReadOnly) {
						return FixedReason.ReadOnly;
					}
					if (attribute.HasRelation) {
						if (!attribute.IsRelationEditable) {
							return FixedReason.AttributeEdit;
						}
						if (!context.IsSortable) {
							return FixedReason.ContextRelationEdit;
						}
					}
				}
				if (formula != null) {
					return FixedReason.Expression;
				}
				return FixedReason.None;
			}

			[System.Obsolete("AllowEdit")]
			public bool IsEditable {
				get { return AllowEdit; }
			}

			public bool AllowEdit {
				get {
					// Connect contexts skip the fixed-reason check and use only the editable flag.
					// Other contexts also need CanSetEditable.
					if (context.ContextType != UseType.Connect && !CanSetEditable) {
						return false;
					}
					return editable;
				}
			}

			public bool Editable {
				get { return editable; }
				set { editable = value; }
			}

			internal bool IsUserEditable {
				// True when there is no attribute, the attribute has no relation, or the relation
				// is editable.
				get { return attribute == null || !attribute.HasRelation || attribute.IsRelationEditable; }
			}

			internal bool IsTimeProperty {
				// Compared by reference with the period info's time property, so a copy with the
				// same id does not count.
				get { return context.periodInfo != null && object.ReferenceEquals(context.periodInfo.TimeProperty, this); }
			}

			public int Width {
				get { return width; }
				set { width = value; }
			}

			internal ContextLayout.ControlKind CellEditor {
				get { return cellEditor; }
				set { cellEditor = value; }
			}

			internal ContextLayout.TextAlignment CellStyle {
				get { return cellStyle; }
				set { cellStyle = value; }
			}

			public string Format {
				get { return format; }
				set { format = value; }
			}

			public bool ShowColumn {
				get { return showColumn; }
				// Hiding the column resets columnIndex to -1. Showing it again does not restore
				// the old index.
				set {
					showColumn = value;
					if (!showColumn) {
						columnIndex = -1;
					}
				}
			}

			internal AggregateCalculator.AggregateKind Alignment {
				get { return alignment; }
				set { alignment = value; }
			}

			internal bool IsVisibleInList {
				get { return isEditableInList; }
				set { isEditableInList = value; }
			}

			internal PropertyExpressionSet Formula {
				get { return formula; }
			}

			internal string FormulaText {
				get {
					if (formula == null) {
						return null;
					}
					return formula.Text;
				}
				set {
					// A null or empty text removes the expression. A new expression set is created
					// from the text as given, while an existing set is updated with the trimmed
					// text.
					if (string.IsNullOrEmpty(value)) {
						formula = null;
						return;
					}
					if (formula == null) {
						formula = new PropertyExpressionSet(value, this);
						return;
					}
					formula.SetText(value.Trim());
				}
			}

			internal PropertyExpressionSet Condition {
				get { return condition; }
			}

			internal string ConditionText {
				get {
					if (condition == null) {
						return null;
					}
					return condition.Text;
				}
				set {
					// Follows the same null, create and update rules as FormulaText, applied to
					// the condition expression.
					if (string.IsNullOrEmpty(value)) {
						condition = null;
						return;
					}
					if (condition == null) {
						condition = new PropertyExpressionSet(value, this);
						return;
					}
					condition.SetText(value.Trim());
				}
			}

			internal bool IsInvisible {
				get { return isRequired; }
				set { isRequired = value; }
			}

			public bool OffImeMode {
				get { return offImeMode; }
				set { offImeMode = value; }
			}

			public bool IsKey {
				// True only when the property is bound to an attribute that is the primary key.
				get { return attribute != null && attribute.IsPrimaryKey; }
			}

			internal bool IsNullable {
				get { return isNullable; }
				set { isNullable = value; }
			}

			internal bool VisibleInList {
				get { return visibleInList; }
				set { visibleInList = value; }
			}

			internal bool HasFixedRelation {
				// Reflects whether the owning context is sorted, so every property of one context
				// returns the same value.
				get { return context.IsSorted; }
			}

			internal bool IsCustom {
				get { return isCustomOnly; }
				set { isCustomOnly = value; }
			}

			private bool isCounter;
			/// <summary>明細の追番を数える項目か否かを取得/設定します。</summary>
			internal bool IsCounter {
				get { return isCounter; }
				set { isCounter = value; }
			}

			/// <summary>属性に対する補足説明を取得/設定します。</summary>
			public string Remark {
				get { return remark; }
				set { remark = value; }
			}

			/// <summary>属性に対する説明を取得/設定します。</summary>
			public string Description {
				get { return description; }
				set { description = value; }
			}

			public bool IsMultiLine {
				// Always false, and the setter ignores its value.
				get { return false; }
				set { }
			}

			internal int Precision {
				get { return precision; }
				set { precision = value; }
			}

			internal int Scale {
				get { return scale; }
				set { scale = value; }
			}

			internal int ColumnIndex {
				get { return columnIndex; }
				set { columnIndex = value; }
			}

			internal int Order {
				get { return order; }
				set { order = value; }
			}

			internal int Sequence {
				get { return sequence; }
				set { sequence = value; }
			}

			internal bool IsFormItem {
				get {
					// Form membership is read from the layout's hidden items. With no layout the
					// getter returns false and the setter does nothing.
					if (context.StoreState == null) {
						return false;
					}
					return context.StoreState.FindHiddenItem(this) != null;
				}
				set {
					ContextLayout layout = context.StoreState;
					if (layout == null) {
						return;
					}
					ContextLayout.LayoutItem item = layout.FindHiddenItem(this);
					// Turning it on adds a hidden value item and a side placement only when no
					// hidden item exists yet. Turning it off removes the existing item from the
					// layout.
					if (value) {
						if (item == null) {
							layout.EnsureHiddenValueItem(this, layout.Name);
							layout.PlaceSideItem(this, layout.Name);
						}
					} else if (item != null) {
						layout.Items.Remove(item);
					}
				}
			}

			public bool IsComboBox {
				get {
					// DropDown, ComboBox and EditableComboBox count as combo boxes.
					// EnabledComboBox additionally needs an enumeration to supply the choices.
					return cellEditor == ContextLayout.ControlKind.DropDown
						|| cellEditor == ContextLayout.ControlKind.ComboBox
						|| cellEditor == ContextLayout.ControlKind.EditableComboBox;
				}
			}

			public bool EnabledComboBox {
				get { return IsComboBox && enumeration != null; }
			}

			public bool IsTemplate {
				// Both the context and this property must have a template.
				get { return context.template != null && template != null; }
			}

			#endregion


			internal Mapping EnsureMapping() {
				// The mapping is created on first request and the same instance is returned
				// afterwards.
				if (mapping == null) {
					mapping = new Mapping();
				}
				return mapping;
			}

			internal Property(Context owner) {
				// The owning context is fixed for the property's lifetime.
				context = owner;
			}

            /// <summary>
            /// Takes its id, display name and data type from the attribute. The id may differ from
            /// attribute.Id when the context already uses that id.
            /// </summary>
            internal void Bind(Entity.Attribute attribute) {
                this.attribute = attribute;
                id = context.GetUniquePropertyId(attribute.Id);   //新規に作るオブジェクトなので、エンティティからIDを借りてくればよい
                displayName = attribute.Id;                   //エンティティと同じものにしておいて、ユーザーが必要に応じて変更する
                dataType = attribute.DataType;
            }

            internal bool ResolveExpressions() {
                // Both expressions are resolved even when the first fails. The result is true only
                // when every expression that is present resolves.
                bool result = true;
                if (formula != null) {
                    if (!formula.Resolve()) {
                        result = false;
                    }
                }
                if (condition != null) {
                    if (!condition.Resolve()) {
                        result = false;
                    }
                }
                return result;
            }

            public void SetDefaultStyle() {
                Model.DataTypes dt = DataType;
                // Numeric columns that are neither combo boxes nor keys are right-aligned and
                // summed. For example, a Decimal property with no format also gets "n0", while
                // Integer keeps its format empty.
                if (Model.IsNumericType(dt) && !IsComboBox && !IsKey) {
                    cellStyle = ContextLayout.TextAlignment.Right;
                        alignment = AggregateCalculator.AggregateKind.Sum;
                    if (dt != Model.DataTypes.Integer && string.IsNullOrEmpty(format)) {
                        format = "n0";
                    }
                } else {
                    // A DateTime column always gets the "yyyy/MM/dd" format, overwriting any
                    // existing format, and loses its aggregate.
                    if (dt == Model.DataTypes.DateTime) {
                        format = "yyyy/MM/dd";
                        cellStyle = ContextLayout.TextAlignment.Left;
                            alignment = AggregateCalculator.AggregateKind.None;
                    } else if (dt == Model.DataTypes.Boolean) {
                        // A Boolean column becomes a centered check box whose condition is the
                        // expression "False", resolved right away.
                        cellEditor = ContextLayout.ControlKind.CheckBox;
                        cellStyle = ContextLayout.TextAlignment.Center;
                        ConditionText = "False";

                        ResolveExpressions();
                    } else if (dt == Model.DataTypes.List) {
                        cellEditor = ContextLayout.ControlKind.List;
                    } else {
                        // Any other type becomes a combo box only when an enumeration is set. This
                        // branch also covers numeric keys and numeric combo boxes, because they
                        // fail the first test.
                        if (enumeration != null) {
                            cellEditor = ContextLayout.ControlKind.ComboBox;
                        }
                    }
                }
            }

            internal void CopyFrom(Property src, CopyOptions shallowCopyController) {
                // With the overwrite option the source id is taken, and a different property in
                // this context that already uses it is renamed to a unique id. Without options the
                // source id is taken directly.
                if (id != src.Id) {
                    if ((shallowCopyController != null) && shallowCopyController.overwrite) {
                        Property dupliProperty = context.GetProperty(src.Id);
                        if (dupliProperty == null) {
                            id = src.Id;
                        } else if (dupliProperty != this) {
                            id = src.Id;
                            dupliProperty.id = context.GetUniquePropertyId(src.Id);
                        }
                    } else {
                        id = src.id;
                    }
                }

                displayName = src.displayName;

                if (src.attribute != null) {
                    // The attribute is looked up again by id in this context's entity instead of
                    // sharing the source's attribute object.
                    attribute = context.entity.GetAttribute(src.attribute.Id);
                }
                if (src.enumeration != null) {
                    // The copy options' enumeration map is tried first. When that lookup fails,
                    // TryGetValue leaves enumeration at its default and the project lookup by id
                    // sets it instead.
                    if (shallowCopyController == null || !shallowCopyController.enumerationMap.TryGetValue(src.enumeration, out enumeration)) {
                        enumeration = context.project.GetEnumeration(src.enumeration.Id);
                    }
                }
                if (src.mapping != null) {
                    if (mapping == null) {
                        mapping = new Mapping();
                    }
                    mapping.CopyFrom(src.mapping);
                } else if (mapping != null) {
                    mapping.RdbDataType = Model.ToRdbDataType(src.DataType);
                }

                dataType = src.DataType;
                width = src.width;
                format = src.format;
                cellEditor = src.cellEditor;
                cellStyle = src.cellStyle;
                alignment = src.alignment;
                showColumn = src.showColumn;
                visibleInList = src.visibleInList;
                isCustom = src.isCustom;
                // The expressions are re-created from their text so that they belong to this
                // property, then resolved against it.
                FormulaText = src.FormulaText;
                ConditionText = src.ConditionText;
                ResolveExpressions();
                isEditableInList = src.isEditableInList;
                editable = src.editable;
                isNullable = src.isNullable;
                isRequired = src.isRequired;
                precision = src.precision;
                columnIndex = src.columnIndex;
                order = src.order;
                sequence = src.sequence;
                remark = src.remark;

                ConnectionClass connection = context.Connection;
                // Key mapping from the connection's persistence runs after all fields are copied,
                // so it sees the new id and data type.
                if (connection != null && connection.Persistence != null) {
                    connection.Persistence.ApplyKeyMapping(this);
                }

                // The template is copied only when this property's context has a template.
                if (context.Template != null) {
                    template = src.template;
                }
            }

            internal object Evaluate(ExpressionEvaluator parser, bool openAwayContext) {
                object res;
                // A condition takes priority over a formula. The outcome of TryEvaluate is not
                // checked, so its out value is returned whatever it reports.
                if (Condition != null) {
                    parser.TryEvaluate(Condition, out res);
                } else if (formula != null) {
                    parser.TryEvaluate(formula, out res);
                } else if (openAwayContext && parser.CurrentRecord.HasValue(this)) {
                    res = parser.CurrentRecord[this];
                } else {
                    res = null;
                }
                return res;
            }

            public void SetAsPrimaryKey() {
                // Marks the bound attribute as the entity's primary key.
                context.EntityClass.SetPrimaryKey(attribute);
            }

            internal void EnsureAttribute() {
                // A bound property is left unchanged. Otherwise a new entity attribute is added
                // under the property id with the local data type and bound.
                if (attribute != null) {
                    return;
                }

                Entity.Attribute attribute2 = context.EntityClass.AddAttribute(Id);
                attribute2.DataType = dataType;
                attribute = attribute2;
            }

            internal Context.PeriodClass GetPeriod() {
                // A property without an attribute has no period.
                if (attribute == null) {
                    return null;
                }
                // The context's own period applies when this attribute is the attribute of the
                // period's time property.
                if (context.periodInfo != null && attribute != null && object.ReferenceEquals(attribute, context.periodInfo.TimeProperty.attribute)) {
                    return context.periodInfo;
                }
                // Otherwise the parent context's axis context period applies when this attribute
                // reads the value of that period's time property attribute.
                if (context.parentContext != null) {
                    Context axisContext = context.parentContext.extendInfo.AxisContext;
                    if (axisContext != null && axisContext.PeriodInfo != null && attribute != null && attribute.ReadsValueOf(axisContext.PeriodInfo.TimeProperty.attribute)) {
                        return axisContext.periodInfo;
                    }
                }
                return null;
            }

            public override string ToString() {
                return displayName;
            }

            #region IsIdTypeString

            internal static bool IsKeyName(string value) {
                // Case-insensitive suffix test in the current culture: "CustomerId" and "Monkey"
                // match, while "Keyword" does not.
                return value.EndsWith("ID", System.StringComparison.CurrentCultureIgnoreCase)
                    || value.EndsWith("KEY", System.StringComparison.CurrentCultureIgnoreCase)
                ;
            }

            #endregion

            #region IsValidAssignResult

            internal static bool IsUnchanged(AssignResult p) {
                // Assigned and NotChanged both count. Any other AssignResult returns false.
                return p == AssignResult.Assigned || p == AssignResult.NotChanged;
            }
            #endregion

            internal int CountEditable() {
                // Returns 1 when AllowEdit is true and 0 otherwise.
                int evalPoint = 0;
                if (AllowEdit) {
                    evalPoint++;
                }
                return evalPoint;
            }

        }
        #endregion
        public abstract partial class Relation : IContexerDeclaration {

            #region RelationTypes Enum for Internal Use

            internal static RelationTypes ParseRelationType(string typeString) {
                // Only the three exact names are recognised, and "Operation" and "Calculation" map
                // to differently named members. Null, empty or any other text gives Extention.
                if (!string.IsNullOrEmpty(typeString)) {
                    if (typeString == "Selection") {
                        return RelationTypes.Selection;
                    }
                    if (typeString == "Operation") {
                        return RelationTypes.Assist;
                    }
                    if (typeString == "Calculation") {
                        return RelationTypes.Transcription;
                    }
                }
                return RelationTypes.Extention;
            }

            internal static string RelationTypeName(RelationTypes type) {
                // The inverse of ParseRelationType. Extention maps to an empty string, which
                // ParseRelationType reads back as Extention.
                switch (type) {
                    case RelationTypes.Selection:
                        return "Selection";
                    case RelationTypes.Assist:
                        return "Operation";
                    case RelationTypes.Transcription:
                        return "Calculation";
                    case RelationTypes.Extention:
                    default:
                        return string.Empty;
                }
            }

            internal static string RelationTypeLabel(RelationTypes type) {
				// Returns display labels. Extention and any unlisted value share the default
				// label.
				switch (type) {
					case RelationTypes.Selection:
						return "限定";
					case RelationTypes.Assist:
						return "入力補助";
					case RelationTypes.Transcription:
						return "転記";
					case RelationTypes.Extention:
					default:
						return "展開";
				}
			}

			#endregion

			#region RelationalValueType

			/// <summary>
			/// Unknown values give an empty string, which ParseValueType reads as Property.
			/// </summary>
			internal static string ValueTypeName(ValueType vt) {
				switch (vt) {
					case ValueType.Property : return "Property";
					case ValueType.Const    : return "Const";
					case ValueType.Expression : return "Expression";
					default: return "";
				}
			}

			internal static ValueType ParseValueType(string vt) {
				// Only the exact names are matched. Null, empty or unknown text falls back to
				// Property.
				if (!string.IsNullOrEmpty(vt)) {
					if (vt == "Const") { return ValueType.Const; }
					if (vt == "Property") { return ValueType.Property; }
					if (vt == "Expression") { return ValueType.Expression; }
				}
				return ValueType.Property;
			}

			#endregion

			/// <summary>
			/// OutputCode has the same value as Code15.
			/// </summary>
			internal const int OutputCode = 15;
            internal const int Code1 = 1;
            internal const int Code2 = 2;
			internal const int Code3 = 3;
			internal const int Code4 = 4;
			internal const int Code5 = 5;
			internal const int Code6 = 6;
			internal const int Code7 = 7;
			internal const int Code8 = 8;
			internal const int Code9 = 9;
			internal const int Code10 = 10;
			internal const int Code11 = 11;
			internal const int Code12 = 12;
			internal const int Code13 = 13;
			internal const int Code15 = 15;
            internal const int Code16 = 16;
			internal const int Code17 = 17;
			internal const int Code19 = 19;
			internal const int Code20 = 20;
			internal const int Code21 = 21;
			internal const int Code22 = 22;
			internal const int Code23 = 23;
			internal const int Code24 = 24;
			internal const int Code25 = 25;
			internal const int Code26 = 26;
			internal const int Code27 = 27;
			internal const int Code29 = 29;
			internal const int Code30 = 30;
			internal const int Code31 = 31;
            internal const int Code32 = 32;
			internal const int Code33 = 33;
			internal const int Code34 = 34;
			internal const int Code35 = 35;
			internal const int Code36 = 36;
			internal const int Code37 = 37;
			internal const int Code38 = 38;
			internal const int Code39 = 39;
            #region Constant

			/// <summary>リレーション直下の値を値式として扱う場合の値</summary>
			#region ValueExpressionIndicator
			internal const string ValueExpressionIndicator = "(式)";
			#endregion

			/// <summary>リレーション直下の値を定数として扱う場合の値</summary>
			#region ValueConstantIndicator
			internal const string ValueConstantIndicator = "(定数)";
			
			#endregion

            #endregion

			#region UIを支えるだけのプロパティなど

			private string id;
			///<summary>このリレーションを特定するIDを取得/設定します</summary>
			public string Id {
				get { return id; }
				set { id = value; }
			}

			internal bool HasPopupForm {
				// A popup form needs both a template on the home context and a popup form id,
				// which is stored in the label field.
				get { return (home.template != null && label != null); }
			}

			private string label;
			internal string PopupFormId {
				get { return label; }
				set { label = value; }
			}
			

			#endregion
			#region Property

			/// <summary>リレーションの種類を取得する</summary>
			public abstract RelationTypes RelationType {
				get;
			}

			/// <summary>
			/// The home context is set once by the constructor. The away context can be changed
			/// later.
			/// </summary>
			private readonly Context home;
			/// <summary>このリレーションが属するコンテクストの内、始点となる側を取得する</summary>
			public Context HomeContext {
				get { return home; }
			}

			private Context away;
			/// <summary>このリレーションが属するコンテクストの内、終点となる側を取得/設定する</summary>
			public Context AwayContext {
				get { return away; }
				set {
					away = value;
				}
			}

			/// <summary>キーの対応関係のリストを取得する</summary>
			internal List<Correspondence> KeyCorrespondences {
				get { return keys; }
			}

			/// <summary>値の対応関係のリストを取得する</summary>
			internal List<Correspondence> ValueCorrespondences {
				get { return values; }
			}

			/// <summary>ホーム側にある属性に対応する値情報を取り出す</summary>
			internal Correspondence FindCorrespondence(Property homeProperty) {
				// Searches only the value correspondences, by reference on the Home property, and
				// returns the first match or null.
				foreach (Correspondence c in values) {
					if (object.ReferenceEquals(c.Home, homeProperty)) {
						return c;
					}
				}
				return null;
			}

			private bool isActive;
			internal bool IsCleared {
				get { return isActive; }
				set { isActive = value; }
			}

			private bool isFiltered;
			internal bool IsFiltered {
				get { return isFiltered; }
				set { isFiltered = value; }
			}

			private bool allowSharedKeys;
			internal bool IsRequired {
				get { return allowSharedKeys; }
				set { allowSharedKeys = value; }
			}

			private bool isSelectable;
			internal bool IsSelectable {
				get { return isSelectable; }
				set { isSelectable = value; }
			}

			private bool isLocked;
			internal bool IsOptional {
				get { return isLocked; }
				set { isLocked = value; }
			}

			private bool isCopied;
			internal bool IsCopied {
				get { return isCopied; }
				set { isCopied = value; }
			}

			private string caption;
			public string PopupFormName {
				get { return caption; }
				set { caption = value; }
			}

			private bool isDetail;
			internal bool IsDetail {
				get { return isDetail; }
				set { isDetail = value; }
			}

			private bool locked;
			internal bool IsLocked {
				get { return locked; }
				set { locked = value; }
			}

			private System.Drawing.Point location2D = System.Drawing.Point.Empty;
			internal System.Drawing.Point Location2D {
				get { return location2D; }
				set { location2D = value; }
			}

			private System.Drawing.Size size2D = System.Drawing.Size.Empty;
			internal System.Drawing.Size Size2D {
				get { return size2D; }
				set { size2D = value; }
			}

			private string description;
			/// <summary>リレーションに対する補足説明を取得/設定します。</summary>
			public string Remark {
				get { return description; }
				set { description = value; }
			}

			private bool ignoreNull;
			/// <summary>Null値をスキップするか否かを判定又は設定する</summary>
			public bool IgnoreNullValue {
				get { return ignoreNull; }
				set { ignoreNull = value; }
			}

			private bool countMatches = false;
			public bool OrConstraint {
				get { return countMatches; }
				set { countMatches = value; }
			}

			internal bool isAutoGenerated;

			private bool makeFirst;
			/// <summary>明細の先頭の行を選ぶリレーションか否かを取得/設定します。</summary>
			internal bool MakeFirst {
				get { return makeFirst; }
				set { makeFirst = value; }
			}

			private bool makeLast;
			/// <summary>明細の末尾の行を選ぶリレーションか否かを取得/設定します。</summary>
			internal bool MakeLast {
				get { return makeLast; }
				set { makeLast = value; }
			}

			private bool runPreUpdating;
			/// <summary>更新の前に実行するリレーションか否かを取得/設定します。</summary>
			internal bool RunPreUpdating {
				get { return runPreUpdating; }
				set { runPreUpdating = value; }
			}

			private bool isRelease;
			/// <summary>実行後に選択を解除するリレーションか否かを取得/設定します。</summary>
			internal bool IsRelease {
				get { return isRelease; }
				set { isRelease = value; }
			}

			/// <summary>プロジェクト中で一意となるキー情報を取得する</summary>
			/// <remarks>
			/// 「[限定]IdString@ContextID_Home」の形式
			/// </remarks>
			public string Location {
				// Uses RelationTypeLabel, so an Extention relation shows the same label here as in
				// RelationTypeLabel, which differs from the label TypeLabel gives.
				get { return string.Format("[{0}]{1}@{2}", RelationTypeLabel(RelationType), id, home.Id); }
			}
			#endregion
			#region Constructor

			/// <summary>
			/// The list references are readonly but their contents are not. Callers change them
			/// through KeyCorrespondences and ValueCorrespondences.
			/// </summary>
			protected readonly List<Correspondence> keys = new List<Correspondence>();
			protected readonly List<Correspondence> values = new List<Correspondence>();

			/// <summary>
			/// コンテクスト対の導線を表す Relation オブジェクトを作成する
			/// </summary>
			protected Relation(Context home, Context away, string id) {
				this.home = home;
				this.away = away;
				this.id = id;
			}


			#endregion
			/// <summary>このオブジェクトのデバッグを支援する文字列を返す</summary>
			public override string ToString() {
				// Produces the type label, the id and the concrete class name, for example
				// "[label]R1(SomeRelation)".
				string t = TypeLabel;
				return string.Format("[{0}]{1}({2})", t, id, GetType().Name);
			}

			internal string TypeLabel {
				get {
					// Values other than Selection, Assist and Transcription fall to a default
					// label that differs from RelationTypeLabel's default.
					switch (RelationType) {
						case RelationTypes.Selection: return "限定";
						case RelationTypes.Assist: return "入力補助";
						case RelationTypes.Transcription: return "転記";
						default: return "展開用";
					}
				}
			}
		}
	}
	#endregion
}
