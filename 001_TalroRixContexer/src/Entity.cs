/*
 * Holds an entity definition together with its rows: attributes with storage slots, a primary key,
 * indexes, the contexts that use the entity, and the EntityData list. Each row's Ordinal equals
 * its position in that list, or is -1 once removed. Key lookups go through keyIndex, which is
 * rebuilt lazily: changes set indexDirty, rows added while it is set skip key registration, and
 * PrepareData rebuilds before a lookup. Deletion takes two steps, SetDelected marking rows and
 * RemoveDeletedData removing those still marked. Each change takes a new changeVersion from
 * Startup.NextSequenceId.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace TalroRix.Contexer
{
	/// <summary>
	/// エンティティ（レコードの定義）を表します。属性・関連・インデックスと、その実データを保持します。
	/// </summary>
	public partial class Entity : IContexerDeclaration
	{
		/// <summary>
		/// 所属するプロジェクト。
		/// </summary>
		protected Project project;
		private string id;
		private string originId;
		private string specType;
		private string autoNumberFormat;
		/// <summary>
		/// This is the last number handed out; GenerateUniqueKey increments before formatting, so 0
		/// makes the first key 1.
		/// </summary>
		private int autoNumberValue;
		private bool isClearAutoNumber;
		private bool excluded;
		private uint changeVersion;
		/// <summary>
		/// The flag starts set, so the first lookup builds the key registry from whatever data is
		/// present.
		/// </summary>
		private bool indexDirty = true;
		private AppTemplate template;
		private Attribute primaryKey;
		private List<Attribute> attributeList = new List<Attribute>();
		private readonly List<Index> indexList = new List<Index>();
		private readonly List<Context> contexts = new List<Context>();
		/// <summary>
		/// 実データの一覧。
		/// </summary>
		protected readonly List<EntityData> dataList = new List<EntityData>();
		/// <summary>
		/// Holds rows marked for deletion that are still in dataList; RemoveDeletedData empties it.
		/// </summary>
		private readonly List<EntityData> deletedList = new List<EntityData>();

		/// <summary>
		/// <see cref="Add"/> で戻し、まだコンテキストに行のないデータ
		/// </summary>
		private readonly List<EntityData> appendCache = new List<EntityData>();
		private readonly IndexKeyRegistry keyIndex = new IndexKeyRegistry();

		/// <summary>
		/// コンストラクタ。
		/// </summary>
		public Entity()
		{
		}

		/// <summary>
		/// プロジェクトを指定して作成します。
		/// </summary>
		public Entity(Project project)
		{
			this.project = project;
		}

		#region プロパティ
		/// <summary>
		/// 所属するプロジェクトを取得・設定します。
		/// </summary>
		public Project Project
		{
			get { return project; }
			set { project = value; }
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
		/// 場所を示す文字列（識別子）を取得します。
		/// </summary>
		public string Location
		{
			get { return id; }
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
		/// 仕様クラスの型名を取得・設定します。
		/// </summary>
		public string SpecType
		{
			get { return specType; }
			set { specType = value; }
		}

		/// <summary>
		/// 保存対象外のエンティティかどうかを取得・設定します。
		/// </summary>
		internal bool IsExcludedFromSave
		{
			get { return excluded; }
			set { excluded = value; }
		}

		/// <summary>
		/// 取り込み元のテンプレートを取得・設定します。
		/// </summary>
		public AppTemplate Template
		{
			get { return template; }
			set { template = value; }
		}

		/// <summary>
		/// 属性の一覧を取得します。
		/// </summary>
		public List<Attribute> AttributeList
		{
			get { return attributeList; }
			set
			{
				// Assigning a new list gives a free slot to each attribute that lacks a valid one,
				// and keeps the slots already assigned.
				attributeList = value;
				RebuildAttributes();
			}
		}

		/// <summary>
		/// インデックスの一覧を取得します。
		/// </summary>
		public List<Index> IndexList
		{
			get { return indexList; }
		}

		/// <summary>
		/// このエンティティを使うコンテキストの一覧を取得します。
		/// </summary>
		public List<Context> Contexts
		{
			get { return contexts; }
		}

		/// <summary>
		/// 実データの一覧を取得します。
		/// </summary>
		public List<EntityData> DataList
		{
			get { return dataList; }
		}

		/// <summary>
		/// 主キー属性を取得します。
		/// </summary>
		public Attribute PrimaryKey
		{
			get { return primaryKey; }
		}

		/// <summary>
		/// 主キーの値が一致するデータを取得します。
		/// </summary>
		public EntityData this[object key]
		{
			// Gives null when no primary key is set, because GetDataList rejects a null attribute.
			get { return GetData(primaryKey, key); }
		}

		/// <summary>
		/// 主キーを構成する属性の一覧を取得します。
		/// </summary>
		public List<Attribute> KeyColumns
		{
			get
			{
				// A new list is built on every call, so changing it does not change the key; it
				// holds at most one attribute.
				List<Attribute> keys = new List<Attribute>();
				if (primaryKey != null)
				{
					keys.Add(primaryKey);
				}
				return keys;
			}
		}

		/// <summary>
		/// 検索用のキーの登録簿を取得します。
		/// </summary>
		internal IndexKeyRegistry KeyIndex
		{
			get
			{
				// 追加されたインデックス(GetIndex)の検索キーが登録されているようにします。
				PrepareData();
				return keyIndex;
			}
		}

		/// <summary>
		/// 自動採番の現在値を取得・設定します。
		/// </summary>
		public int AutoNumberValue
		{
			get { return autoNumberValue; }
			set { autoNumberValue = value; }
		}

		/// <summary>
		/// 自動採番の書式を取得・設定します。
		/// </summary>
		public string AutoNumberFormat
		{
			get { return autoNumberFormat; }
			set { autoNumberFormat = value; }
		}

		/// <summary>
		/// 保存時に自動採番を初期化するかどうかを取得・設定します。
		/// </summary>
		public bool IsClearAutoNumber
		{
			get { return isClearAutoNumber; }
			set { isClearAutoNumber = value; }
		}

		/// <summary>
		/// データが最後に変更された時のシーケンス番号を取得します。
		/// </summary>
		internal uint ChangeVersion
		{
			get { return changeVersion; }
		}
		#endregion

		#region 属性
		/// <summary>
		/// 識別子から属性を探します。
		/// </summary>
		public Attribute GetAttribute(string attributeId)
		{
			if (attributeId == null)
			{
				return null;
			}
			// Ids are compared with ==, which is ordinal and case-sensitive, and the first match
			// wins.
			foreach (Attribute attribute in attributeList)
			{
				if (attribute.Id == attributeId)
				{
					return attribute;
				}
			}
			return null;
		}

		/// <summary>
		/// 属性を作成します。一覧には加えません。
		/// </summary>
		public virtual Attribute CreateAttribute()
		{
			return new Attribute(this);
		}

		/// <summary>
		/// 一意な識別子で属性を追加します。
		/// </summary>
		public Attribute AddAttribute()
		{
			return AddAttribute(GetUniqueAttributeId("Field"));
		}

		/// <summary>
		/// 指定した識別子で属性を追加します。
		/// </summary>
		public Attribute AddAttribute(string attributeId)
		{
			Attribute attribute = CreateAttribute();
			attribute.Id = attributeId;
			attributeList.Add(attribute);
			RebuildAttributes();
			return attribute;
		}

		/// <summary>
		/// 属性を削除します。主キーやインデックスからも外します。
		/// </summary>
		public void RemoveAttribute(Attribute attribute)
		{
			if (!attributeList.Remove(attribute))
			{
				// An attribute that is not in this entity leaves the key and the indexes
				// untouched.
				return;
			}
			if (primaryKey == attribute)
			{
				primaryKey = null;
			}
			foreach (Index index in indexList.ToArray())
			{
				// Each index loses only this attribute and is dropped only when no keys remain, so
				// a two-attribute index becomes a one-attribute index.
				if (index.Keys.Remove(attribute) && index.Keys.Count == 0)
				{
					indexList.Remove(index);
				}
			}
			// The registry's search keys may still refer to the removed attribute, so it is
			// rebuilt before the next lookup.
			indexDirty = true;
		}

		/// <summary>
		/// 既存の属性と重ならない識別子を返します。
		/// </summary>
		public string GetUniqueAttributeId(string baseId)
		{
			// The base is tried bare first, then with numbers from 2. With Field and Field2 taken,
			// the result is Field3. A null base returns null, because GetAttribute(null) is null.
			if (GetAttribute(baseId) == null)
			{
				return baseId;
			}
			for (int i = 2; ; i++)
			{
				string candidate = baseId + i.ToString(CultureInfo.InvariantCulture);
				if (GetAttribute(candidate) == null)
				{
					return candidate;
				}
			}
		}

		/// <summary>
		/// 文字列型の主キー属性を新たに作って設定します。
		/// </summary>
		public Attribute CreateUniqueStringKey()
		{
			Attribute attribute = AddAttribute(GetUniqueAttributeId("Key"));
			attribute.DataType = Model.DataTypes.String;
			SetPrimaryKey(attribute);
			return attribute;
		}

		/// <summary>
		/// 主キーを設定します。null を指定すると主キー用の属性を先頭に作ります。
		/// </summary>
		public void SetPrimaryKey(Attribute attribute)
		{
			if (attribute == null)
			{
				// An existing attribute named ID is reused. Otherwise one is added, and
				// GetUniqueAttributeId returns ID itself because no attribute has that id.
				attribute = GetAttribute("ID") ?? AddAttribute(GetUniqueAttributeId("ID"));
			}
			primaryKey = attribute;
			// A new key changes the search keys the registry must hold, so it is rebuilt on next
			// use.
			indexDirty = true;
		}

		/// <summary>
		/// 主キーを返します。未設定なら一意インデックスの単一キーを返します。
		/// </summary>
		internal Attribute FindKeyAttribute()
		{
			if (primaryKey != null)
			{
				return primaryKey;
			}
			// Without a primary key, the first unique single-attribute index in list order stands
			// in; composite indexes never qualify.
			foreach (Index index in indexList)
			{
				if (index.IsUnique && index.Keys.Count == 1)
				{
					return index.Keys[0];
				}
			}
			return null;
		}

		/// <summary>
		/// キーとする属性を設定します。1つなら主キー、複数なら一意インデックスにします。
		/// </summary>
		internal void SetKeyAttributes(List<Attribute> keys, bool unique)
		{
			if (keys == null || keys.Count == 0)
			{
				return;
			}
			if (keys.Count == 1)
			{
				// A single key always becomes the primary key, and the unique flag is ignored.
				SetPrimaryKey(keys[0]);
				return;
			}
			// An index with the same attributes in any order is reused, and only its unique flag
			// changes.
			Index index = GetIndex(keys, true);
			index.IsUnique = unique;
		}

		/// <summary>
		/// 属性の非表示状態をまとめて設定します。
		/// </summary>
		internal void SetAttributesHidden(List<Attribute> attributes, bool hidden)
		{
			foreach (Attribute attribute in attributes)
			{
				attribute.IsHidden = hidden;
			}
		}

		/// <summary>
		/// 属性の位置を振り直し、定義を確定します。
		/// </summary>
		public void MakeEntityClass()
		{
			RebuildAttributes();
			// A key that was never set, or was removed from the list, is replaced by the ID
			// attribute.
			if (primaryKey == null || !attributeList.Contains(primaryKey))
			{
				SetPrimaryKey(null);
			}
			indexDirty = true;
		}

		/// <summary>
		/// 格納位置を持たない属性や位置が重なる属性に、空いている位置を割り当てます。
		/// 既存の位置は変えないため、保持済みのデータの値はそのまま読めます。
		/// </summary>
		internal void RebuildAttributes()
		{
			HashSet<int> used = new HashSet<int>();
			int next = 0;
			foreach (Attribute attribute in attributeList)
			{
				// The first pass keeps the first holder of each non-negative slot and tracks one
				// past the highest slot; later duplicates are reset to -1. The second pass numbers
				// the reset attributes from there. For example, slots 0, 2, 2, -1 become 0, 2, 3,
				// 4.
				if (attribute.StoragePosition >= 0 && used.Add(attribute.StoragePosition))
				{
					next = Math.Max(next, attribute.StoragePosition + 1);
				}
				else
				{
					attribute.StoragePosition = -1;
				}
			}
			foreach (Attribute attribute in attributeList)
			{
				if (attribute.StoragePosition < 0)
				{
					attribute.StoragePosition = next++;
				}
			}
		}

		/// <summary>
		/// 定義を検証します。属性の識別子の重複、主キーの欠落、属性一覧にないインデックスのキーがあれば例外を投げます。
		/// </summary>
		public void Validate()
		{
			HashSet<string> ids = new HashSet<string>();
			foreach (Attribute attribute in attributeList)
			{
				// The checks stop at the first failure, in this order: empty id, duplicate id,
				// missing key, then index keys outside the list.
				if (string.IsNullOrEmpty(attribute.Id))
				{
					throw new InvalidOperationException("識別子のない属性があります。");
				}
				if (!ids.Add(attribute.Id))
				{
					throw new InvalidOperationException("属性の識別子が重複しています：" + attribute.Id);
				}
			}
			if (primaryKey == null || !attributeList.Contains(primaryKey))
			{
				throw new InvalidOperationException("主キーが設定されていません。");
			}
			foreach (Index index in indexList)
			{
				foreach (Attribute key in index.Keys)
				{
					if (!attributeList.Contains(key))
					{
						throw new InvalidOperationException("インデックスのキーが属性にありません：" + index.DisplayString);
					}
				}
			}
		}

		/// <summary>
		/// 属性の関連情報を関連の一覧に合わせて設定し直します。
		/// </summary>
		internal void ResetAttributes()
		{
			foreach (Attribute attribute in attributeList)
			{
				// All reverse links are cleared first, so relations removed from the project do
				// not linger.
				attribute.Relations.Clear();
			}
			if (project == null)
			{
				return;
			}
			foreach (Relation relation in project.EntityRelationList)
			{
				// Only relations whose away side is this entity are attached, each to its away
				// attribute.
				if (relation.AwayEntity == this && relation.AwayAttribute != null)
				{
					relation.AwayAttribute.AttachRelation(relation);
				}
			}
		}
		#endregion

		#region コンテキスト
		/// <summary>
		/// 同期（接続）に使うコンテキストを探します。
		/// </summary>
		/// <param name="connectedOnly">true なら接続モードのコンテキストのみを対象にします。</param>
		internal Context FindSyncContext(bool connectedOnly)
		{
			// A connected context with data sync wins, even when it is not first. Without one,
			// connectedOnly gives null and otherwise the first context is returned.
			foreach (Context context in contexts)
			{
				// 同期に使うのは最終更新日時フィールドを持つ接続(保存はその属性を書く)
				if (context.ContextType == Context.UseType.Connect && context.Connection != null && context.Connection.IsDataSync)
				{
					return context;
				}
			}
			if (connectedOnly)
			{
				return null;
			}
			return FetchFirstContext();
		}

		/// <summary>
		/// 先頭のコンテキストを返します。
		/// </summary>
		internal Context FetchFirstContext()
		{
			return contexts.Count > 0 ? contexts[0] : null;
		}

		/// <summary>
		/// コンテキストが1つだけならそれを返します。
		/// </summary>
		/// <param name="connectedOnly">true なら接続モードの場合のみ返します。</param>
		internal Context GetSingleContextOrNull(bool connectedOnly)
		{
			// No contexts or several give null, and so does a single non-connected context when
			// connectedOnly is set.
			if (contexts.Count != 1)
			{
				return null;
			}
			if (connectedOnly && contexts[0].ContextType != Context.UseType.Connect)
			{
				return null;
			}
			return contexts[0];
		}

		/// <summary>
		/// コンテキストの利用を解除します。
		/// </summary>
		internal void RemoveContext(Context context)
		{
			contexts.Remove(context);
		}

		/// <summary>
		/// 利用中のコンテキストに再計算を要求します。
		/// </summary>
		public void RefreshContexts()
		{
			// Looping over a copy keeps the loop valid if the context list changes while contexts
			// are touched.
			foreach (Context context in contexts.ToArray())
			{
				context.Touch();
			}
		}

		/// <summary>
		/// 指定したプロパティの値に依存する他のコンテキストを再計算させます。
		/// </summary>
		internal void RecalculateDependents(Context.Property property)
		{
			foreach (Context context in contexts.ToArray())
			{
				// A null property touches every context; otherwise the property's own context is
				// skipped. Each touched context also reselects its target records.
				if (property == null || context != property.Context)
				{
					context.Touch();
					context.SetTargetRecords();
				}
			}
		}

		/// <summary>
		/// エンティティを破棄します。
		/// </summary>
		internal void DisposeEntity()
		{
			// Data is cleared first, so the contexts still in the list reset their rows before the
			// list is emptied.
			ClearElements();
			contexts.Clear();
			keyIndex.Clear();
		}
		#endregion

		#region データ
		/// <summary>
		/// 新しいデータを作成します。一覧には加えません。
		/// </summary>
		public virtual EntityData CreateData()
		{
			return new EntityData(this);
		}

		/// <summary>
		/// データを一覧に加え、インデックスに登録します。
		/// </summary>
		public virtual void AddData(EntityData data)
		{
			// Ordinal -1 means the data is not in the list, so adding the same data twice does
			// nothing.
			if (data == null || data.Ordinal != -1)
			{
				return;
			}
			// The new ordinal is the current count, which keeps Ordinal equal to the list
			// position; for example, a third row gets 2.
			data.Ordinal = dataList.Count;
			dataList.Add(data);
			// Registration is skipped while a rebuild is pending, because the rebuild registers
			// every row.
			if (!indexDirty)
			{
				RegisterKeys(data);
			}
			NotifyChanged(false);
		}

		/// <summary>
		/// 外したデータを一覧に戻し、<see cref="FlashAppendCash"/> で利用中のコンテキストへ行を作る対象にします。
		/// </summary>
		internal void Add(EntityData data)
		{
			// The same check is made here, so data already in the list is kept out of the append
			// cache too.
			if (data == null || data.Ordinal != -1)
			{
				return;
			}
			AddData(data);
			appendCache.Add(data);
		}

		/// <summary>
		/// <see cref="Add"/> で戻したデータの行を利用中のコンテキストへ作り、再計算を求めます。
		/// </summary>
		internal void FlashAppendCash()
		{
			// Each cached row gets a record in every context that uses the entity. The cache is
			// then emptied and all contexts are touched once.
			foreach (EntityData data in appendCache)
			{
				foreach (Context context in contexts.ToArray())
				{
					context.CreateRecord(data);
				}
			}
			appendCache.Clear();
			RefreshContexts();
		}

		/// <summary>
		/// コンテキストのレコードの実データを登録します。登録済みなら、設定された値でインデックスを更新します。
		/// </summary>
		internal void RegisterRecord(ContextData record)
		{
			EntityData data = record.Element;
			// Data not yet in the list is added; otherwise its key entries are refreshed from the
			// current values, unless a rebuild is pending.
			if (data.Ordinal == -1)
			{
				AddData(data);
			}
			else if (!indexDirty)
			{
				keyIndex.RaiseChanged(data, null);
			}
		}

		/// <summary>
		/// データを一覧から外し、利用中のコンテキストからもその行を外します。
		/// </summary>
		public void RemoveData(EntityData data)
		{
			// Data that is not in the list returns quietly, so a row is removed at most once.
			if (data == null || !dataList.Remove(data))
			{
				return;
			}
			// Any pending deletion mark for this row is dropped, because the row is removed here
			// and now.
			deletedList.Remove(data);
			// コンテキストは削除の印の付いた行を外す(接続先へは削除を登録する)
			data.IsFixed = true;
			foreach (Context context in contexts.ToArray())
			{
				context.RemoveDeletedRecords(false);
			}
			// The mark is set only for the contexts' pass and is cleared again afterwards.
			data.IsFixed = false;
			keyIndex.RaiseAfterUpdate(data);
			// Ordinal goes to -1 after the registry call, then renumbering closes the gap. For
			// example, removing row 1 of 0, 1, 2 leaves rows numbered 0 and 1.
			data.Ordinal = -1;
			RenumberData();
			NotifyChanged(false);
		}

		/// <summary>
		/// コンテキストのレコードの実データを一覧から外します。
		/// </summary>
		internal void RemoveElement(ContextData record)
		{
			RemoveData(record.Element);
		}

		/// <summary>
		/// データに削除の印（<see cref="EntityData.IsFixed"/>）を付けます。実際の削除は <see cref="RemoveDeletedData"/> で行います。
		/// </summary>
		internal void SetDelected(EntityData data)
		{
			if (data == null)
			{
				return;
			}
			data.IsFixed = true;
			// The list holds one entry per row, even when the same row is marked twice.
			if (!deletedList.Contains(data))
			{
				deletedList.Add(data);
			}
		}

		/// <summary>
		/// 削除の印が付いたデータを一括で取り除きます。
		/// </summary>
		/// <param name="notify">true なら利用中のコンテキストに通知します。</param>
		internal void RemoveDeletedData(bool notify)
		{
			if (deletedList.Count == 0)
			{
				return;
			}
			// 削除の印を後から外されたデータ（取り消し）は残します。
			HashSet<EntityData> deleted = new HashSet<EntityData>();
			foreach (EntityData data in deletedList)
			{
				if (data.IsFixed)
				{
					deleted.Add(data);
				}
			}
			deletedList.Clear();
			// RemoveAll with the set's Contains drops every still-marked row in one pass over
			// dataList.
			dataList.RemoveAll(deleted.Contains);
			// 利用中のコンテキストからも行を外す(notify が false の削除は接続先へ削除を登録する)
			foreach (Context context in Contexts.ToArray())
			{
				context.RemoveDeletedRecords(notify);
			}
			// Registry updates and ordinal resets wait until the contexts have dropped their rows.
			foreach (EntityData data in deleted)
			{
				keyIndex.RaiseAfterUpdate(data);
				data.Ordinal = -1;
			}
			RenumberData();
			NotifyChanged(notify);
		}

		/// <summary>
		/// データを全て消去します。
		/// </summary>
		public void ClearElements()
		{
			foreach (EntityData data in dataList)
			{
				// Ordinals are reset before the list is cleared, so the same data objects can be
				// added again later.
				data.Ordinal = -1;
			}
			dataList.Clear();
			deletedList.Clear();
			keyIndex.ResetAll();
			// The dirty flag makes the next lookup rebuild the registry from the now empty list.
			indexDirty = true;
			// 利用中のコンテキストが持つ行も外す
			foreach (Context context in contexts.ToArray())
			{
				context.ResetData();
			}
			NotifyChanged(false);
		}

		/// <summary>
		/// データを作り直すよう利用中のコンテキストへ通知します。
		/// </summary>
		public void GenerateElements()
		{
			PrepareData();
			NotifyChanged(true);
		}

		/// <summary>
		/// データの値を確定します。一覧になければ加え、あればインデックスへ値を反映して、
		/// 利用中のコンテキスト（owner のコンテキストを除く）に再計算を要求します。
		/// </summary>
		/// <param name="data">確定するデータ。</param>
		/// <param name="owner">保存を求めたレコード。null なら全てのコンテキストに要求します。</param>
		internal void SaveElement(EntityData data, ContextData owner)
		{
			// New data enters the list; data already in it has its key entries refreshed, unless a
			// rebuild is pending anyway.
			if (data.Ordinal == -1)
			{
				AddData(data);
			}
			else if (!indexDirty)
			{
				keyIndex.RaiseChanged(data, null);
			}
			NotifyChanged(false);
			foreach (Context context in contexts.ToArray())
			{
				// The owner's own context is skipped; a null owner touches all contexts.
				if (owner == null || context != owner.Context)
				{
					context.Touch();
				}
			}
		}

		/// <summary>
		/// 読み込んだデータを全て削除し、採番を初めからやり直すようにします。
		/// </summary>
		internal void ResetDataAndNumbering()
		{
			ClearElements();
			// Resetting to 0 makes the next generated number 1.
			autoNumberValue = 0;
			RefreshContexts();
		}

		/// <summary>
		/// 削除や取り消しの結果を確定します。削除の印が残るデータを取り除き、インデックスを作り直します。
		/// </summary>
		internal void Fix()
		{
			// Still-marked rows are removed, with notification, before the registry is rebuilt
			// from the rows that remain.
			RemoveDeletedData(true);
			RebuildIndex();
		}

		/// <summary>
		/// 値が変更されたことを記録し、インデックスを更新します。
		/// </summary>
		internal void NotifyValueChanged(EntityData data, Attribute attribute)
		{
			data.LastModified = DateTime.Now;
			// Only rows in the list have key entries to refresh; the timestamp and the change
			// version are updated either way.
			if (data.Ordinal != -1)
			{
				keyIndex.RaiseChanged(data, attribute);
			}
			changeVersion = Startup.NextSequenceId;
		}

		/// <summary>
		/// 連鎖して作成したデータを接続中のコンテキストへ挿入行として知らせます。
		/// </summary>
		internal void NotifyChainedInsert(EntityData data)
		{
			data.MarkInserted(null);
		}

		/// <summary>
		/// データが変更されたことを記録します。
		/// </summary>
		/// <param name="refresh">true なら利用中のコンテキストにも再計算を要求します。</param>
		internal void NotifyChanged(bool refresh)
		{
			// Every change takes a new sequence number, so comparing ChangeVersion with an earlier
			// reading shows whether anything changed.
			changeVersion = Startup.NextSequenceId;
			if (refresh)
			{
				RefreshContexts();
			}
		}

		/// <summary>
		/// データが変更されたことを記録します。
		/// </summary>
		internal void NotifyChanged()
		{
			NotifyChanged(false);
		}

		private void RenumberData()
		{
			// Restores the rule that each row's Ordinal equals its index in dataList.
			for (int i = 0; i < dataList.Count; i++)
			{
				dataList[i].Ordinal = i;
			}
		}
		#endregion

		#region インデックス
		/// <summary>
		/// インデックスを作り直すよう印を付けます。
		/// </summary>
		internal void InvalidateIndex()
		{
			indexDirty = true;
		}

		/// <summary>
		/// 印が付いていればインデックスを作り直します。
		/// </summary>
		internal void PrepareData()
		{
			if (indexDirty)
			{
				RebuildIndex();
			}
		}

		/// <summary>
		/// 定義済みのインデックスと主キーの検索キーを登録し、全データを登録し直します。
		/// 作成済みの検索キーは保持するため、呼び出し側が持つキーもそのまま使えます。
		/// </summary>
		public void RebuildIndex()
		{
			// The order is: reset the registry, register the primary key's search key, then each
			// index's, then renumber and register all rows. Only after that is the dirty flag
			// cleared.
			keyIndex.ResetAll();
			if (primaryKey != null)
			{
				keyIndex.GetOrAddKey(primaryKey);
			}
			foreach (Index index in indexList)
			{
				keyIndex.GetOrAddKey(index);
			}
			RenumberData();
			foreach (EntityData data in dataList)
			{
				RegisterKeys(data);
			}
			indexDirty = false;
		}

		/// <summary>
		/// インデックスを作り直します。
		/// </summary>
		internal void UpdateIndexes()
		{
			RebuildAttributes();
			RebuildIndex();
		}

		/// <summary>
		/// レコードのインデックス登録を外します。
		/// </summary>
		internal void UnregisterIndex(ContextData record)
		{
			EntityData data = record.Element;
			if (data != null)
			{
				keyIndex.RaiseAfterUpdate(data);
			}
		}

		/// <summary>
		/// 名前（キー）のインデックスを作り直すよう印を付けます。
		/// </summary>
		internal void SetDirtyNameIndex()
		{
			indexDirty = true;
		}

		/// <summary>
		/// このレコードが参照しているデータの関連キャッシュを破棄します。
		/// </summary>
		internal void UnregisterInstanceForRelating(ContextData record)
		{
			if (record.Element != null)
			{
				record.Element.ClearRelatedCache();
			}
		}

		/// <summary>
		/// このレコードを参照しているデータの関連キャッシュが作り直されるようにします。
		/// </summary>
		internal void UnregisterInstanceForRelatedBy(ContextData record)
		{
			changeVersion = Startup.NextSequenceId;
		}

		/// <summary>
		/// 1つの属性の検索キーを作ります。
		/// </summary>
		internal AttributeKey CreateIndex(Attribute attribute)
		{
			// The key count taken before GetOrAddKey lets FillNewKey tell whether a new key was
			// created.
			int count = keyIndex.KeyCount;
			AttributeKey key = keyIndex.GetOrAddKey(attribute);
			FillNewKey(key, count);
			return key;
		}

		/// <summary>
		/// 複数の属性の検索キーを作ります。
		/// </summary>
		internal AttributeKey CreateIndex(IList<Attribute> attributes)
		{
			int count = keyIndex.KeyCount;
			AttributeKey key = keyIndex.GetOrAddKey(attributes);
			FillNewKey(key, count);
			return key;
		}

		private void FillNewKey(AttributeKey key, int previousCount)
		{
			// Nothing is filled when an existing key came back (count unchanged) or when a pending
			// rebuild will fill it. For example, a count of 2 before and 3 after means a new key,
			// and every row is added to it.
			if (key == null || keyIndex.KeyCount == previousCount || indexDirty)
			{
				return;
			}
			foreach (EntityData data in dataList)
			{
				key.AddData(data);
			}
		}

		private void RegisterKeys(EntityData data)
		{
			keyIndex.RaiseBeforeUpdate(data);
		}

		/// <summary>
		/// 指定したキー構成のインデックスを返します。なければ create に応じて作ります。
		/// </summary>
		internal Index GetIndex(List<Attribute> keys, bool create)
		{
			Index found = FindConflictingIndex(keys);
			if (found != null || !create)
			{
				return found;
			}
			// The new id is one above the highest existing id and at least 1; for example, ids 1
			// and 4 give 5, and an empty list gives 1.
			int newId = 1;
			foreach (Index index in indexList)
			{
				newId = Math.Max(newId, index.Id + 1);
			}
			found = NewIndex(newId);
			found.Keys.AddRange(keys);
			indexList.Add(found);
			indexDirty = true;
			return found;
		}

		/// <summary>
		/// 指定した番号のインデックスを新たに作ります。一覧には加えません。
		/// </summary>
		internal Index NewIndex(int indexId)
		{
			Index index = new Index(this);
			index.Id = indexId;
			return index;
		}

		/// <summary>
		/// 表示文字列が一致するインデックスを探します。
		/// </summary>
		internal Index FindIndexByDisplayString(string displayString)
		{
			foreach (Index index in indexList)
			{
				if (index.DisplayString == displayString)
				{
					return index;
				}
			}
			return null;
		}

		/// <summary>
		/// 同じ属性の組み合わせを持つインデックスを探します。
		/// </summary>
		public Index FindConflictingIndex(List<Attribute> keys)
		{
			foreach (Index index in indexList)
			{
				// Matching ignores order: the counts must match and every requested attribute must
				// be present, so keys A, B match an index on B, A.
				if (index.Keys.Count != keys.Count)
				{
					continue;
				}
				bool same = true;
				foreach (Attribute key in keys)
				{
					if (!index.Keys.Contains(key))
					{
						same = false;
						break;
					}
				}
				if (same)
				{
					return index;
				}
			}
			return null;
		}

		/// <summary>
		/// インデックスの定義を削除します。
		/// 検索キーは登録順の番号でデータのスロットを使うため、番号が重ならないよう登録したまま残します。
		/// </summary>
		public void DeleteIndex(Index index)
		{
			indexList.Remove(index);
		}

		/// <summary>
		/// 属性に値を設定した時に一意性に反するインデックスを返します。反しなければ null を返します。
		/// </summary>
		internal Index FindIndex(Attribute attribute, object value, EntityData data)
		{
			foreach (Index index in indexList)
			{
				// Only unique indexes that include the changed attribute can be broken by the new
				// value.
				if (!index.IsUnique || !index.Keys.Contains(attribute))
				{
					continue;
				}
				foreach (EntityData other in dataList)
				{
					// 削除の印が付いたデータとは重複とみなしません。
					if (other == data || other.IsFixed)
					{
						// The row being edited never conflicts with itself.
						continue;
					}
					bool same = true;
					foreach (Attribute key in index.Keys)
					{
						// The candidate uses the new value for the changed attribute and the row's
						// current values for the other keys, and a null in any part means no
						// conflict. For example, with a unique index on Code and Branch, setting
						// Code to X on a row with Branch 1 conflicts if another row already has X
						// and 1.
						object v = key == attribute ? value : data[key];
						if (Model.IsNull(v) || !other.ValueEquals(key, v))
						{
							same = false;
							break;
						}
					}
					if (same)
					{
						return index;
					}
				}
			}
			return null;
		}
		#endregion

		#region 検索
		/// <summary>
		/// 1つの属性の値で検索する条件を作ります。検索キーがなければ null を返します。
		/// </summary>
		internal IKeyedEntry CreateQuery(Attribute attribute, object value)
		{
			PrepareData();
			// Only a search key registered for this single attribute is used. Null here makes
			// GetDataList fall back to a linear scan.
			AttributeKey2 key = keyIndex.FindKey(attribute);
			if (key == null)
			{
				return null;
			}
			return new BoundSingleKey(key, value);
		}

		/// <summary>
		/// 値が入力された属性で検索する条件を作ります。使える検索キーがなければ null を返します。
		/// </summary>
		internal IKeyedEntry CreateQuery(AttributeStore store)
		{
			PrepareData();
			// With no assigned attributes there is nothing to search on, so null is returned
			// without asking the registry.
			Attribute[] assigned = store.GetAssignedAttributes();
			if (assigned.Length == 0)
			{
				return null;
			}
			// A null key from FindKey fails both type checks in the next overload and yields null.
			return CreateQuery(store, keyIndex.FindKey(assigned, false));
		}

		/// <summary>
		/// 指定した検索キーで、値の入った属性から検索する条件を作ります。
		/// </summary>
		internal IKeyedEntry CreateQuery(AttributeStore store, AttributeKey key)
		{
			// A single-attribute key binds one value. A composite key binds one value per
			// attribute in the key's order, with null-like values stored as null. Any other key
			// type gives null.
			if (key is AttributeKey2)
			{
				AttributeKey2 single = (AttributeKey2)key;
				return new BoundSingleKey(single, store[single.attribute]);
			}
			AttributeArrayKey composite = key as AttributeArrayKey;
			if (composite == null)
			{
				return null;
			}
			object[] values = new object[composite.attributes.Length];
			for (int i = 0; i < values.Length; i++)
			{
				object value = store[composite.attributes[i]];
				values[i] = Model.IsNull(value) ? null : value;
			}
			return new BoundCompositeKey(composite, values);
		}

		/// <summary>
		/// 条件に合うデータを返します。
		/// </summary>
		internal List<EntityData> Select(IKeyedEntry query)
		{
			PrepareData();
			// The registry is brought up to date before the key's entries are read.
			return query.Key.Select(query.Entry);
		}

		/// <summary>
		/// 条件に合う先頭のデータを返します。
		/// </summary>
		internal EntityData SelectFirst(IKeyedEntry query)
		{
			List<EntityData> list = Select(query);
			return list.Count > 0 ? list[0] : null;
		}

		/// <summary>
		/// 属性の値が一致する先頭のデータを返します。
		/// </summary>
		public EntityData GetData(Attribute attribute, object value)
		{
			List<EntityData> list = GetDataList(attribute, value);
			return list != null && list.Count > 0 ? list[0] : null;
		}

		/// <summary>
		/// 属性の値が一致するデータの一覧を返します。該当がなければ null を返します。
		/// </summary>
		public List<EntityData> GetDataList(Attribute attribute, object value)
		{
			if (attribute == null)
			{
				return null;
			}
			List<EntityData> list;
			// A null-like value skips the key lookup. Both that case and a missing search key fall
			// back to comparing every row with ValueEquals.
			IKeyedEntry query = Model.IsNull(value) ? null : CreateQuery(attribute, value);
			if (query != null)
			{
				list = Select(query);
			}
			else
			{
				list = new List<EntityData>();
				foreach (EntityData data in dataList)
				{
					if (data.ValueEquals(attribute, value))
					{
						list.Add(data);
					}
				}
			}
			// An empty result is returned as null, so callers test for null rather than for an
			// empty list.
			return list.Count > 0 ? list : null;
		}
		#endregion

		#region 自動採番
		/// <summary>
		/// 自動採番を進め、既存のデータと重ならないキーを返します。
		/// </summary>
		public object GenerateUniqueKey()
		{
			object key;
			do
			{
				// The counter is incremented, then the loop retries while a row already has the
				// key. For example, at 5 with format 0000 the first try is 0006, and if that is
				// taken it is 0007. Without a primary key the first number is returned unchecked.
				autoNumberValue++;
				key = FormatKey(autoNumberValue);
			}
			while (primaryKey != null && GetData(primaryKey, key) != null);
			return key;
		}

		/// <summary>
		/// 最後に採番したキーを返します。
		/// </summary>
		public object GetLatestKey()
		{
			// Formats the current value without advancing it, so it matches the last generated key
			// unless the counter was changed since.
			return FormatKey(autoNumberValue);
		}

		/// <summary>
		/// 採番の現在値を引き上げます。現在値以下なら何もしません。
		/// </summary>
		/// <returns>現在値を変えた場合 true。</returns>
		public bool SetIncrementNumber(int number)
		{
			// The counter only moves up; for example, at 10 a 7 is ignored and a 12 sets it to 12.
			if (number <= autoNumberValue)
			{
				return false;
			}
			autoNumberValue = number;
			return true;
		}

		/// <summary>
		/// 読み込んだキーの番号まで採番の現在値を引き上げます。
		/// </summary>
		internal bool BumpIdSequence(object keyValue)
		{
			int number;
			// A key value with no number in it leaves the counter unchanged.
			if (!TryParseKeyNumber(keyValue, out number))
			{
				return false;
			}
			return SetIncrementNumber(number);
		}

		/// <summary>
		/// 採番の現在値を、データのキーの最大の番号に合わせます。
		/// </summary>
		public void RecalculateIncrement()
		{
			if (primaryKey == null)
			{
				return;
			}
			// Unlike SetIncrementNumber, this can lower the counter, and with no numeric keys it
			// becomes 0.
			int max = 0;
			foreach (EntityData data in dataList)
			{
				int number;
				if (TryParseKeyNumber(data[primaryKey], out number) && max < number)
				{
					max = number;
				}
			}
			autoNumberValue = max;
		}

		private object FormatKey(int number)
		{
			// String keys, or no key at all, get the number in invariant culture with the optional
			// numeric format. Other key types get the number cast to the key's data type.
			if (primaryKey == null || primaryKey.DataType == Model.DataTypes.String)
			{
				if (string.IsNullOrEmpty(autoNumberFormat))
				{
					return number.ToString(CultureInfo.InvariantCulture);
				}
				return number.ToString(autoNumberFormat, CultureInfo.InvariantCulture);
			}
			object result;
			Model.TryCastObject(primaryKey.DataType, number, out result);
			return result;
		}

		private static bool TryParseKeyNumber(object keyValue, out int number)
		{
			number = 0;
			if (Model.IsNull(keyValue))
			{
				return false;
			}
			string text = keyValue as string;
			if (text == null)
			{
				// Non-string values are handed to Model.TryCastInt.
				return Model.TryCastInt(keyValue, out number);
			}
			// 書式の付いたキー（例 "A0012"）は末尾の数字を番号とします。
			int start = text.Length;
			// Walks back over trailing digits, so A0012 gives 12. A key without trailing digits
			// gives false, and NumberStyles.None with int parsing also fails on a digit run too
			// large for int.
			while (start > 0 && char.IsDigit(text[start - 1]))
			{
				start--;
			}
			return start < text.Length && int.TryParse(text.Substring(start), NumberStyles.None, CultureInfo.InvariantCulture, out number);
		}
		#endregion

		#region 複製
		/// <summary>
		/// 他のエンティティの定義を複製します。
		/// </summary>
		public void Copy(Entity source)
		{
			Copy(source, null);
		}

		/// <summary>
		/// 他のエンティティの定義（属性・主キー・インデックス・採番設定）を複製します。
		/// </summary>
		internal void Copy(Entity source, CopyOptions options)
		{
			autoNumberFormat = source.autoNumberFormat;
			autoNumberValue = source.autoNumberValue;
			isClearAutoNumber = source.isClearAutoNumber;
			specType = source.specType;
			template = source.template;
			// Attributes are matched by id: existing ones are updated, missing ones are added, and
			// extra ones in this entity are kept. The map turns the source's attribute objects
			// into this entity's for the key and the indexes.
			Dictionary<Attribute, Attribute> map = new Dictionary<Attribute, Attribute>();
			foreach (Attribute sourceAttribute in source.attributeList)
			{
				Attribute attribute = GetAttribute(sourceAttribute.Id);
				if (attribute == null)
				{
					attribute = AddAttribute(sourceAttribute.Id);
				}
				attribute.CopyFrom(sourceAttribute);
				map[sourceAttribute] = attribute;
			}
			if (source.primaryKey != null)
			{
				// The map lookup throws KeyNotFoundException for a source key that is not in the
				// source's attribute list.
				primaryKey = map[source.primaryKey];
			}
			foreach (Index sourceIndex in source.indexList)
			{
				List<Attribute> keys = new List<Attribute>();
				foreach (Attribute key in sourceIndex.Keys)
				{
					keys.Add(map[key]);
				}
				// An existing index with the same attributes is reused and takes the source
				// index's settings.
				Index index = GetIndex(keys, true);
				index.CopyFrom(sourceIndex);
			}
			// Rows are not copied. Added attributes get their slots here, and the registry is
			// rebuilt on next use.
			RebuildAttributes();
			indexDirty = true;
		}

		public override string ToString()
		{
			return id;
		}
		#endregion
	}
}
