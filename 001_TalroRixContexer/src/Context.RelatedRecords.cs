/*
 * Carries out relation-driven record work for a Context. It copies values from a related (away)
 * context into home records, inserts missing home rows, fills an extension context's content rows,
 * and builds command filter conditions, using lookup helpers that all of these share. Transcript
 * work starts in ApplyTranscriptRelation2 or InsertTranscriptRows. It gathers candidates with
 * GetRelationSourceRecords, SearchRelatedRecords or SearchHomeRecords, narrows them with
 * Relation.MatchesRecords, and writes values through ApplyCorrespondences or
 * ContextData.ApplyRelation. Each long pass is bracketed by StartProgress, AdvanceProgress and
 * EndProgress on a reporter. The extension methods share extendInfo and parentContext:
 * CreateExtension and SetExtendClass set them, and ReleaseExtension clears them.
 */
using System;
using System.Collections.Generic;

namespace TalroRix.Contexer
{
	/// <summary>
	/// データコンテキスト操作に関する機能を提供します。
	/// </summary>
	public partial class Context : IContexerDeclaration
	{
		#region ReflectView関連メソッド
		/// <summary>
		/// 転記関連に従って、このコンテキストのレコードへ値を反映する。
		/// </summary>
		/// <param name="relation">使用するコンテキストの関連。</param>
		/// <param name="world">表示動作にかかわる状態。</param>
		/// <returns>反映されたレコードの数。</returns>
		internal int ApplyTranscriptRelation2(TranscriptRelation relation, TaskWorld world)
		{
			// Only the relation's home context applies it; any other context gets 0 back and
			// nothing is changed.
			if (relation.HomeContext != this)
			{
				return 0;
			}
			// The base transcript step runs first; the count returned only covers records changed
			// by the branches below.
			ApplyTranscriptRelation(relation, world);
			ProgressTracker ntfsvc = this.project.DataHub.GetService<NotificationService>().CreateReporter();
			int dirtyCount = 0;
			// There are three cases. Copied relations aggregate away records into home records.
			// Filtered or FlagC relations touch only the selected home record. Otherwise each away
			// source record pushes its values into every home record that matches it.
			if (relation.IsCopied)
			{
				// Lookups from home to away build the key index with false; the away-to-home pass
				// below uses true.
				AttributeKey keyIndex = relation.BuildKeyIndex(false);
				if (relation.IsFiltered || relation.FlagC)
				{	// 選択されている行だけに反映する。
					// With no selected home record, warning CTC-09W is logged and the count stays
					// 0.
					ContextData selected = world.GetSelectedRecord(this);
					if (selected != null)
					{
						if (ApplyCorrespondences(selected, relation, keyIndex, world))
						{
							++dirtyCount;
						}
					}
					else
					{
						this.project.DataHub.GetService<LoggingService>().Warn("CTC-09W", "「" + this.Id + "」で行が選択されていません。", relation);
					}
				}
				else
				{
					// The count is read once before the loop, so the loop assumes records keeps
					// its size while values are applied.
					int count = this.records.Count;
					ntfsvc.StartProgress(count);
					for (int i = 0; i < count; i++)
					{
						// A record counts as dirty whenever ApplyCorrespondences found related
						// records, even if no value actually changed.
						if (ApplyCorrespondences(this.records[i], relation, keyIndex, world))
						{
							++dirtyCount;
						}
						ntfsvc.AdvanceProgress();
					}
					ntfsvc.EndProgress();
				}
			}
			else if (relation.IsFiltered || relation.FlagC)
			{
				// A non-copied filtered relation applies only the first matching away record to
				// the selected home record, so at most one record is counted.
				ContextData selected = world.GetSelectedRecord(this);
				if (selected != null)
				{
					AttributeKey keyIndex = relation.BuildKeyIndex(false);
					ContextData found = FindCorrespondingRecord(selected, relation, keyIndex, world);
					if (found != null && selected.ApplyRelation(found, relation, world, true))
					{
						++dirtyCount;
					}
				}
				else
				{
					this.project.DataHub.GetService<LoggingService>().Warn("CTC-10W", "「" + this.Id + "」で行が選択されていません。", relation);
				}
			}
			else
			{
				// This is the reverse direction: each away source record looks up the home records
				// that correspond to it.
				AttributeKey keyIndex = relation.BuildKeyIndex(true);
				ContextData[] sources = GetRelationSourceRecords(relation, world);
				int count = sources.Length;
				// totalCands works as a set, so a home record matched by several sources takes
				// values only from the first one. Example: sources S1 and S2 both match home H, so
				// H is updated from S1 and skipped for S2.
				Dictionary<ContextData, bool> totalCands = new Dictionary<ContextData, bool>(count);
				ntfsvc.StartProgress(count);
				for (int i = 0; i < count; i++)
				{
					ContextData source = sources[i];
					foreach (ContextData cand in GetRelatedRecords(source, relation, keyIndex, world))
					{
						if (totalCands.ContainsKey(cand))
						{
							continue;
						}
						totalCands.Add(cand, false);
						if (cand.ApplyRelation(source, relation, world, true))
						{
							++dirtyCount;
						}
					}
					// Progress advances once per source record, not once per home record updated.
					ntfsvc.AdvanceProgress();
				}
				ntfsvc.EndProgress();
			}
			return dirtyCount;
		}

		/// <summary>
		/// リンク先のレコードの値を対応付けに従ってレコードへ反映する。
		/// </summary>
		/// <param name="value">反映先のレコード。</param>
		/// <param name="relation">コンテキストの関連。</param>
		/// <param name="keyIndex">検索に用いるキー情報。</param>
		/// <param name="world">表示動作にかかわる状態。</param>
		/// <returns>対応するレコードがあり反映した場合に真、ほかは偽。</returns>
		private bool ApplyCorrespondences(ContextData value, Relation relation, AttributeKey keyIndex, TaskWorld world)
		{
			// A null or empty result means nothing is related; the method returns false and leaves
			// value untouched.
			IList<ContextData> mbrs = FilterRelatedRecords(value, relation, keyIndex, world);
			if (mbrs == null || mbrs.Count == 0)
			{
				return false;
			}
			// Members are copied and sorted by row number, so the First mode and any
			// order-dependent aggregate see row order instead of search order.
			ContextData[] array = new ContextData[mbrs.Count];
			mbrs.CopyTo(array, 0);
			Array.Sort(array, ContextDataRowNoComparer.Instance);
			mbrs = array;
			// This evaluator is built on the home record and is reused for expression
			// correspondences whose Away is set.
			ExpressionEvaluator eval = ExpressionEvaluator.Create(this, value, world);
			foreach (Relation.Correspondence corr in relation.ValueCorrespondences)
			{
				// Tracking correspondences are applied member by member through
				// ApplyCorrespondence and bypass the aggregation below.
				if (corr.Tracking)
				{
					foreach (ContextData mbr in mbrs)
					{
						value.ApplyCorrespondence(mbr, corr, eval, world);
					}
					continue;
				}
				Property left = corr.Home;
				if (left == null)
				{
					continue;
				}
				// The home property's Alignment chooses the aggregate; a non-copied relation is
				// forced to First.
				AggregateCalculator.AggregateKind mode = left.Alignment;
				if (!relation.IsCopied)
				{
					mode = AggregateCalculator.AggregateKind.First;
				}
				// alerted limits each correspondence to one logged error, however many members
				// fail.
				bool alerted = false;
				// rhs starts as the current home value and seeds the aggregator.
				object rhs = value[left];
				Aggregator adder = Aggregator.Create(mode, corr.Away, left.DataType, rhs);
				foreach (ContextData mbr in mbrs)
				{
					bool addable = false;
					object cast;
					// A member's value comes from its away property (null when Away is missing),
					// from the evaluated ValueExprSet, or from the constant ValueExpr for any
					// other value type.
					switch (corr.AwayValueType)
					{
					case Relation.ValueType.Property:
						if (corr.Away != null)
						{
							cast = mbr[corr.Away];
						}
						else
						{
							cast = null;
						}
						break;
					case Relation.ValueType.Expression:
						ExpressionEvaluator eval2;
						// With no Away property, the expression is evaluated on the member in the
						// away context; otherwise it is evaluated on the home record.
						if (corr.Away == null)
						{
							eval2 = ExpressionEvaluator.Create(relation.AwayContext, mbr, world);
						}
						else
						{
							eval2 = eval;
						}
						// A failed evaluation skips the member, so it adds nothing to the
						// aggregate.
						CellValue setVal = corr.ValueExprSet.ResolveValue(eval2);
						if (setVal.Succeeded)
						{
							// addable marks expression results so the type conversion below is
							// skipped for them.
							addable = true;
							cast = setVal.Value;
						}
						else
						{	// 評価に失敗した場合は一度だけ報告する。
							if (!alerted)
							{
								LogRecordError("CTC-08E", setVal.ErrorMessage, value, corr.Home);
								alerted = true;
							}
							continue;
						}
						break;
					default:
						cast = corr.ValueExpr;
						break;
					}
					// For copied relations each member is folded into the aggregator, and rhs
					// holds the running result.
					if (relation.IsCopied)
					{
						rhs = adder.Aggregate(cast, mbr);
					}
					else
					{
						// A failed conversion is logged once under CTC-09E; rhs is then set from
						// cast either way.
						if (!addable && !Model.TryCastObject(left, cast, out cast))
						{
							if (!alerted)
							{
								LogRecordError("CTC-09E", Model.DescribeConversionError(cast, left), value, corr.Home);
								alerted = true;
							}
						}
						rhs = cast;
						// This break means only the first member in row order supplies a
						// non-copied value. Example: with members at rows 3 and 7, the value from
						// row 3 is used.
						break;
					}
				}
				// Average divides the aggregated total by mbrs.Count, which includes members
				// skipped by failed expressions. Example: a total of 30 over 3 members gives 10.
				if (mode == AggregateCalculator.AggregateKind.Average)
				{
					decimal arr;
					Model.TryCastDecimal(rhs, out arr);
					rhs = arr / mbrs.Count;
				}
				object lhs = value[left];
				// A key property is written only when no other record in this context already
				// holds rhs as its key. This branch skips the equality check and the
				// RefreshPropertyState call.
				if (left.IsKey)
				{
					ContextData curr = this[rhs];
					if(curr == null || curr == value)
						value[left] = rhs;
				}
				else if (!Model.IsEqual(lhs, rhs))
				{
					// Other properties are written and refreshed only when the value actually
					// differs.
					value[left] = rhs;
					value.RefreshPropertyState(left);
				}
			}
			// The version is bumped whenever related records existed, even if every value stayed
			// the same.
			value.UpdateVersion();
			return true;
		}

		/// <summary>
		/// 無いものは挿入する表示。
		/// </summary>
		/// <param name="relation">含意。</param>
		/// <param name="world">表示動作にかかわる状態。</param>
		/// <returns>反映された件数。</returns>
		/// <remarks>展開コンテキストの内容である場合は、値の反映のみを行う。</remarks>
		internal int InsertTranscriptRows(TranscriptRelation relation, TaskWorld world)
		{
			// 自コンテキストが起点でなければ不正とする。
			if (relation.HomeContext != this)
			{
				return 0;
			}
			// The content context of an extension (parentContext set) gets no inserted rows;
			// values are only applied.
			if (this.parentContext != null)
			{
				return ApplyTranscriptRelation2(relation, world);
			}
			// ユーザが選択している行でなければ不正とする。
			Context home;
			// When FindUnselectedAway returns false, warning CTC-01W names the returned context
			// and nothing is inserted.
			if (!relation.HomeContext.FindUnselectedAway(out home, world))
			{
				this.project.DataHub.GetService<LoggingService>().Warn("CTC-01W", "「" + home.Id + "」で行が選択されていないため、「" + relation.HomeContext.Id + "」に行を挿入できません。", relation);
				return 0;
			}
			ContextData[] availableCands = GetRelationSourceRecords(relation, world);
			ProgressTracker ntfsvc = this.project.DataHub.GetService<NotificationService>().CreateReporter();
			ntfsvc.StartProgress(availableCands.Length);
			// Filter conditions are read once and reused for every candidate.
			List<FilterCondition> filterConds = GetRelationFilterConditions();

			AttributeKey cb = relation.BuildKeyIndex(true);
			ExpressionEvaluator evaluator = world.GetSelection(relation.HomeContext);
			int dirtyCount = 0;
			// With key correspondences, existing rows are updated later in a single
			// ApplyTranscriptRelation2 pass. Without them, each existing counterpart is updated
			// inline.
			bool reckoning = relation.KeyCorrespondences.Count > 0;
			foreach (ContextData cand in availableCands)
			{
				// For a keyless relation, FindCounterpartRecord returns the selected record when
				// the relation is filtered and null otherwise. An unfiltered keyless relation
				// therefore inserts a row for every candidate that passes the filters.
				ContextData existed = FindCounterpartRecord(cand, relation, cb, world);
				if (existed == null)
				{
					if (relation.PassesFilters(cand, evaluator, filterConds, world))
					{
						// dirtyCount counts each candidate that passed the filters, whatever
						// CreateRelatedRecord returns.
						CreateRelatedRecord(relation, cand, world);
						++dirtyCount;
					}
				}
				else if (!reckoning)
				{	// キーによる対応付けがなければここで反映する。
					existed.ApplyRelation(cand, relation, world, true);
				}
				ntfsvc.AdvanceProgress();
			}
			ntfsvc.EndProgress();
			if (reckoning)
			{	// キーによる対応付けがあればまとめて反映する。
				// With keys, the insert count is replaced by the count from the apply pass.
				dirtyCount = ApplyTranscriptRelation2(relation, world);
			}
			// Touch runs once after all inserts and updates.
			Touch();
			return dirtyCount;
		}

		/// <summary>
		/// 一行分、無いものを挿入して表示。
		/// </summary>
		/// <param name="relation">含意。</param>
		/// <param name="record">訪問先のレコード。</param>
		/// <param name="world">表示動作にかかわる状態。</param>
		/// <returns>反映されたレコード。</returns>
		private ContextData CreateRelatedRecord(Relation relation, ContextData record, TaskWorld world)
		{
			// The new record is added to the context only if CheckRelationValues accepts it;
			// otherwise null is returned.
			ContextData added = CreateData(true);
			if (!added.CheckRelationValues(relation, record, world))
			{
				return null;
			}
			// The steps run in this order: add to the context, apply the relation values, commit
			// the element, save it, register it with the world, then Touch.
			AddData(added);
			added.ApplyRelation(record, relation, world, false);
			added.Element.Commit();
			SaveRecordElement(added);
			world.AddRecord(added, false);
			Touch();
			return added;
		}
		#endregion

		#region CopyView関連メソッド
		/// <summary>
		/// 展開コンテキストの内容へ行の値を転写する。
		/// </summary>
		/// <param name="relation">使用するコンテキストの関連。</param>
		/// <param name="world">表示動作にかかわる状態。</param>
		/// <remarks>展開コンテキスト上で利用することを想定した機能であり、一般コンテキストでは意味がない。</remarks>
		internal void SyncExtendedRecords(TranscriptRelation relation, TaskWorld world)
		{
			// Nothing happens unless the relation has FlagA set.
			if (!relation.FlagA)
			{
				return; 
			}
			
			// 関連の起点が展開コンテキストの内容でなければ不正とみなす。
			Context core = this.extendInfo.ContentContext;
			// This context is the extended (base) context; the relation has to start at its
			// content context.
			if (relation.HomeContext != core)
			{
				return;
			}
			
			// The base transcript step runs before the content rows are filled.
			ApplyTranscriptRelation(relation, world);
			
			ProgressTracker ntfsvc = this.project.DataHub.GetService<NotificationService>().CreateReporter();
			List<FilterCondition> filterConds = GetRelationFilterConditions();

			ContextData[] availableCands = GetRelationSourceRecords(relation, world);
			AttributeKey cb = relation.BuildKeyIndex(true);
			ExpressionEvaluator evaluator = world.GetSelection(relation.HomeContext);
			ntfsvc.StartProgress(availableCands.Length);
			foreach (ContextData cand in availableCands)
			{
				// Progress advances at the top of the loop, so skipped candidates are counted too.
				ntfsvc.AdvanceProgress();
				if (!relation.PassesFilters(cand, evaluator, filterConds, world))
				{	//起点レコードのフィルタ失敗.
					continue;
				}
				// These are the base-record keys this candidate maps to; null means none could be
				// resolved.
				List<object> keyvals = CollectKeyValues(cand, relation);
				if (keyvals == null)
				{	//値転写用のキーが解決できない。
					continue;
				}
				// The key of the matching axis record becomes the axis key of every content row
				// made for this candidate.
				ContextData linkpoint = FindMatchingRecord(cand, relation);
				if (linkpoint == null)
				{	//接点情報が解決できない。
					continue;
				}
				object linkrv = linkpoint.GetKeyValue();
				// Existing content rows for the candidate are fetched once and then matched by
				// base key in the loop below.
				IList<ContextData> existedAxisRecords = core.GetRelatedRecords(cand, relation, cb, world);
				foreach (object keyval in keyvals)
				{
					// A null linkrv skips every key value of this candidate, because it does not
					// change inside the loop.
					if (linkrv == null)
					{
						continue;
					}
					if (keyval == null)
					{
						continue;
					}
					ContextData baseRecord = this[keyval];
					if (baseRecord == null)
					{	//転写先の行なし
						continue;
					}
					ContextData corerec = null;
					// This finds an existing content row whose BaseKey value equals keyval.
					foreach (ContextData execrec in existedAxisRecords)
					{
						if (Model.IsEqual(execrec[this.extendInfo.BaseKey], keyval))
						{
							corerec = execrec;
							break;
						}
					}
					// With no such row, a linked row is created and registered with the world;
					// otherwise the base record is linked to the existing row through
					// SetAxisRecord.
					if (corerec == null)
					{	//展開行を新規作成。
						corerec = this.extendInfo.CreateLinkedRecord(baseRecord, linkpoint);
						world.AddRecord(corerec, false);
					}
					else
					{	//展開行を更新。
						baseRecord.SetAxisRecord(linkpoint, corerec);
					}
					// The result of CheckRelationValues is not used here; the row is kept either
					// way.
					corerec.CheckRelationValues(relation, cand, world);
					// The row is saved only when TrySetKeys reports success.
					if (this.extendInfo.TrySetKeys(corerec, keyval, linkrv))
					{
						corerec.Context.SaveRecordElement(corerec);
					}
				}
			}
			ntfsvc.EndProgress();
			// Both the content context and this context are touched once, after all candidates.
			core.Touch();
			Touch();
		}

		/// <summary>
		/// プロパティがこのコンテキスト、または、その展開に属するかどうかを返す。
		/// </summary>
		/// <param name="prop">調べるプロパティ。</param>
		/// <returns>属する場合は真、それ以外の場合は偽。</returns>
		internal bool BelongsToContext(Property prop)
		{
			// && binds tighter than ||, so the result is true when prop belongs to this context,
			// or when this context is extended and its extension uses prop.
			return this == prop.Context || this.IsExtended && this.extendInfo.UsesProperty(prop);
		}
		#endregion

		#region CommandSelection関連メソッド
		/// <summary>
		/// フィルタ設定用の関連から定数の対応付けを取りだしてフィルタ条件に加える。
		/// </summary>
		/// <param name="relation">フィルタ設定用の関連。</param>
		/// <param name="world">評価に用いる行環境</param>
		internal void BuildSelectFilters(SelectRelation relation, TaskWorld world)
		{
			// sourceEval uses the home context's selection and filterEval uses the away context's
			// selection.
			ExpressionEvaluator sourceEval = world.GetSelection(relation.HomeContext);
			ExpressionEvaluator filterEval = world.GetSelection(relation.AwayContext);
			foreach (Relation.Correspondence corre in relation.KeyCorrespondences) {
				// Only constant correspondences with a home property become conditions. They are
				// appended to filterConditions, and earlier conditions are never removed.
				if (corre.Home != null && corre.IsConst) {
					// An absent Away property selects the away-side evaluator; otherwise the
					// home-side one is used.
					ExpressionEvaluator eval = corre.Away == null ? filterEval : sourceEval;
					object value;
					// Whatever TryResolveValue leaves in value is used, whether or not it
					// succeeded.
					corre.TryResolveValue(null, eval, false, out value);
					FilterCondition cond = CreateRelationCondition(corre.Home, value, corre.Operator, corre.IgnoreCase, FilterCondition.Occasion.ByCommand);
					this.filterConditions.Add(cond);
				}
			}
		}

		/// <summary>
		/// フィルタ設定用の関連を解釈する。
		/// </summary>
		/// <param name="relation">フィルタ設定用の関連。</param>
		/// <param name="world">評価に使用する評価器。</param>
		/// <returns>可能なら真、それ以外の場合は偽。</returns>
		internal bool ApplySelectRelation(SelectRelation relation, TaskWorld world)
		{
			// 反映済みであれば解釈の必要はない。
			if (relation.SelectForSelection || relation.HasSelection)
			{
				return true;
			}
			// A conjunction other than Simple only marks HasSelection; no filters are built.
			if (relation.Conjunction != SelectRelation.ConjunctiveMode.Simple)
			{	//「選択」以外が指定された場合。
				relation.HasSelection = true;
				return true;
			}
			// Simple mode needs a selected away record; without one it returns false and leaves
			// the filters unchanged.
			ContextData value = world.GetSelectedRecord(relation.AwayContext);
			if (value == null)
			{
				return false;
			}
			ExpressionEvaluator evaluator = world.GetSelection(relation.HomeContext);
			ExpressionEvaluator evaluator2 = ExpressionEvaluator.Create(relation.AwayContext, value, world);
			Dictionary<Property, FilterCondition> sameConds = new Dictionary<Property, FilterCondition>();
			List<FilterCondition> diffConds = new List<FilterCondition>();
			foreach (Relation.Correspondence corr in relation.KeyCorrespondences) {
				if (corr.Home == null) {
					continue;
				}
				// The evaluator is chosen the same way as in BuildSelectFilters.
				ExpressionEvaluator eval = corr.Away == null ? evaluator2 : evaluator;
				object mid;
				if (corr.TryResolveValue(value, eval, true, out mid)) {
					// With IgnoreNullValue, null or empty results produce no condition.
					if (!(relation.IgnoreNullValue && Model.IsNullOrEmpty(mid))) {
						FilterCondition set = CreateRelationCondition(corr.Home, mid, corr.Operator, corr.IgnoreCase, FilterCondition.Occasion.ByCommand);
						// In sameConds the last condition per property wins, while diffConds keeps
						// every new condition in order.
						sameConds[corr.Home] = set;
						diffConds.Add(set);
					}
				}
			}
			// Previous conditions are kept unless they are ByCommand conditions on a property that
			// just got a new one; conditions with no TargetProperty are dropped. Example: an old
			// ByCommand condition on A is replaced by a new one on A, while an old one on B stays.
			FilterCondition[] prevs = this.filterConditions.ToArray();
			this.filterConditions.Clear();
			for (int i = 0; i < prevs.Length; i++) {
				FilterCondition attr = prevs[i];
				if (null != attr.TargetProperty && (!sameConds.ContainsKey(attr.TargetProperty) || attr.Occation != FilterCondition.Occasion.ByCommand)) {
					this.filterConditions.Add(attr);
				}
			}
			// New conditions are appended after the kept ones.
			foreach (FilterCondition attr in diffConds) {
				this.filterConditions.Add(attr);
			}
			return true;
		}

		/// <summary>
		/// 選択済みのフィルタ設定用の関連に従って、表示するレコードを合わせる。
		/// </summary>
		/// <param name="world">同期状態を記録する集まりブロック。</param>
		private void UpdateSelectRelationRecords(TaskWorld world)
		{
			List<ContextData> targets = null;
			// Only select relations that start here and have HasSelection are applied, each one in
			// turn through ApplyViewRecords.
			foreach (Relation relit in this.relations)
			{
				if(relit.HomeContext != this)
				{
					continue;
				}
				SelectRelation relation = relit as SelectRelation;
				if (relation == null || !relation.HasSelection)
				{
					continue;
				}
				// One list is reused for every select relation, and each relation applies its own
				// view records.
				if (targets == null)
				{
					targets = new List<ContextData>();
				}
				else
				{
					targets.Clear();
				}
				// Inclusive keeps records that have a corresponding away record, and exclusive
				// keeps those that do not. If neither is set, ApplyViewRecords receives an empty
				// list.
				AttributeKey cb = relit.BuildKeyIndex(false);
				if (relation.IsInclusive)
				{
					foreach (ContextData rec in this.records)
					{
						if (FindCorrespondingRecord(rec, relit, cb, world) != null)
						{
							targets.Add(rec);
						}
					}
				}
				else if (relation.IsExclusive)
				{
					foreach (ContextData rec in this.records)
					{
						if (FindCorrespondingRecord(rec, relit, cb, world) == null)
						{
							targets.Add(rec);
						}
					}
				}
				ApplyViewRecords(targets);
			}
		}
		#endregion

		/// <summary>
		/// 展開コンテキストの内容を関連から再構築する。
		/// </summary>
		/// <param name="world">評価に使用する評価器。</param>
		internal void RebuildExtendedRecords(TaskWorld world)
		{
			// The rebuild needs both an extension and its relation; otherwise nothing happens.
			if (!this.IsExtended || this.extendInfo.Relation == null)
			{
				return;
			}
			// Entity data for this context and the axis context is rebuilt with world.Tick before
			// the content rows are regenerated.
			RebuildEntityData(world.Tick);
			this.extendInfo.AxisContext.RebuildEntityData(world.Tick);

			Context ccx = this.extendInfo.ContentContext;
			// Content rows and every base record's AxisRecords are cleared, so ResolveRecord below
			// rebuilds all links from nothing.
			ccx.ClearAllData();
			foreach (ContextData rec in this.records)
			{
				if (rec.AxisRecords != null)
				{
					rec.AxisRecords.Clear();
				}
			}
			ProgressTracker ntfsvc = this.project.DataHub.GetService<NotificationService>().CreateReporter();
			ntfsvc.StartProgress(this.records.Count);

			// 多対多展開コンテキストの関連を取得。
			Relation relation = this.extendInfo.Relation;

			// 行逆参照用のキー情報。
			AttributeKey docker = relation.BuildKeyIndex(false);
			
			foreach (ContextData rec in this.records)
			{
				ntfsvc.AdvanceProgress();
				// Each base record is paired with each related axis record. ResolveRecord is
				// called with true for each pair, and the version of the resulting row is bumped.
				IList<ContextData> recs = FilterRelatedRecords(rec, relation, docker, world);
				if (recs == null || recs.Count == 0)
				{
					continue;
				}
				foreach (ContextData target in recs)
				{
					this.extendInfo.ResolveRecord(rec, target, true).UpdateVersion();
				}
			}
			// The content entity index is rebuilt once, after all rows exist.
			if (ccx.EntityClass != null)
			{
				ccx.EntityClass.RebuildIndex();
			}
			ntfsvc.EndProgress();
		}
		#region JoinView関連
		/// <summary>
		/// 補助関連に従ってリンク先の値を反映する、または、レコードを追加する。
		/// </summary>
		/// <param name="relation">補助関連。</param>
		/// <param name="reckoning">既存のレコードへ反映する場合に真、レコードを追加する場合に偽。</param>
		/// <param name="world">評価に使用する評価器。</param>
		/// <returns>処理した場合は真。</returns>
		internal bool ApplyAssistRelation(AssistRelation relation, bool reckoning, TaskWorld world)
		{
			// The call object carries the relation, world, context and away record into the Merge
			// callback used when adding a record.
			MergeAwayRecordCall call = new MergeAwayRecordCall();
			call.relation = relation;
			call.world = world;
			call.context = this;
			call.awayRecord = call.world.GetSelectedRecord(call.relation.AwayContext);
			// Without a selected away record, processing continues only if every correspondence is
			// constant.
			if (!call.relation.AllCorrespondencesConst && call.awayRecord == null)
			{
				return false;
			}
			if (reckoning)
			{
				// A required relation applies to every view row of the home context; otherwise
				// only the selected home row is updated, if one exists.
				if (call.relation.IsRequired)
				{
					List<ContextData> viewRows = call.relation.HomeContext.ViewRecordList;
					for (int j = 0; j < viewRows.Count; j++)
					{
						viewRows[j].ApplyRelation(call.awayRecord, call.relation, call.world, true);
					}
				}
				else
				{
					ContextData homeSelectedRow = call.world.GetSelectedRecord(call.relation.HomeContext);
					if (homeSelectedRow != null)
					{
						homeSelectedRow.ApplyRelation(call.awayRecord, call.relation, call.world, true);
					}
				}
				Touch();
			}
			else
			{
				// In add mode, a new home record is created with call.Merge as its initializer and
				// then selected.
				RecordInitializer initializer = new RecordInitializer(call.Merge);
				ContextData added = call.relation.HomeContext.AddRecord(initializer);
				call.world.SetSelectedRecord(added);
			}
			return true;
		}
		#endregion

		#region TranscriptPeriod関連
		/// <summary>
		/// プロパティの変更に応じて、それをキーとする転記関連を反映する。
		/// </summary>
		/// <param name="record">変更されたレコード。</param>
		/// <param name="prop">変更されたプロパティ。</param>
		/// <param name="world">評価に使用する評価器。</param>
		internal void ApplyRelationsForProperty(ContextData record, Property prop, TaskWorld world)
		{
			if (record == null || prop == null)
			{
				return;
			}
			// The selected record is read once, before the relations are scanned.
			ContextData value = world.GetSelectedRecord(this);
			foreach (Relation relit in this.relations)
			{
				if(relit.HomeContext != this)
				{
					continue;
				}
				TranscriptRelation relation = relit as TranscriptRelation;
				// Only transcript relations with FlagC react to property changes.
				if (relation == null || !relation.FlagC)
				{
					continue;
				}
				bool affected = false;
				// Given the check above, the home-key test always runs; the away-key test matters
				// only when this context is also the away context.
				if (this == relit.HomeContext)
				{
					affected = relit.IsHomeKey(prop);
				}
				if (!affected && this == relit.AwayContext)
				{
					affected = relit.IsAwayKey(prop);
				}
				if (affected)
				{
					AddRelationAndRefresh(relit, world.Tick);
					AttributeKey keyIndex = relit.BuildKeyIndex(false);
					// A copied relation aggregates into the changed record. Otherwise the first
					// matching away record is applied to the selected record, not to the changed
					// one.
					if (relit.IsCopied)
					{
						ApplyCorrespondences(record, relit, keyIndex, world);
					}
					else if (value != null)
					{
						ContextData masterRecord = FindCorrespondingRecord(value, relit, keyIndex, world);
						if(masterRecord != null)
						{
							value.ApplyRelation(masterRecord, relit, world, true);
						}
					}
				}
			}
		}
		#endregion

		#region Frame関連
		/// <summary>
		/// 選択されているフレームをこのコンテキストのフレームにする。
		/// </summary>
		/// <param name="choice">フレームの選択。</param>
		internal void ApplyFrameSelection(FrameChoice choice)
		{
			Frame selected = this.project.SelectedFrame;
			// With no project frame, or FrameChoice.None, EnsureFrame runs; otherwise the
			// project's selected frame is adopted.
			if (selected == null || choice == FrameChoice.None)
			{
				EnsureFrame();
				return;
			}
			this.Frame = selected;
		}
		#endregion

		#region Connection関連メソッド
		/// <summary>
		/// 接続機能拡張の管理用クラスを作る。
		/// </summary>
		/// <param name="persistenceName">接続先の名前。</param>
		/// <returns>管理用クラスのインスタンス。</returns>
		public ConnectionClass CreateConnection(string persistenceName)
		{
			// The connection object is created once and reused. Each call sets ContextType to
			// Connect and replaces Persistence with the named one.
			if (this.connection == null)
			{
				this.connection = new ConnectionClass(this.project, this);
			}
			this.ContextType = UseType.Connect;
			this.connection.Persistence = this.project.DataHub.GetOrAddPersistence(persistenceName);
			return this.connection;
		}
		#endregion

		#region Extent検索関連

		/// <summary>
		/// 指定レコードに対応する軸コンテキストのレコードを求める。
		/// </summary>
		/// <param name="value">訪問先のレコード。</param>
		/// <param name="relation">使用するコンテキストの関連。</param>
		/// <returns>軸コンテキストのレコード。見つからない場合は空参照。</returns>
		private ContextData FindMatchingRecord(ContextData value, Relation relation)
		{
			// The lookup needs an extension with an AxisKey; otherwise it returns null.
			if (this.extendInfo == null || this.extendInfo.AxisKey == null)
			{
				return null;
			}
			Context axis = this.extendInfo.AxisContext;
			foreach (Relation.Correspondence corr in relation.KeyCorrespondences)
			{
				// When a key correspondence targets AxisKey, the axis record is looked up directly
				// by the value's Away property.
				if (corr.Home == this.extendInfo.AxisKey)
				{
					return axis[value[corr.Away]];
				}
			}
			// Otherwise axis records are scanned. A record matches when every correspondence whose
			// home attribute links to the axis entity agrees; other correspondences are ignored,
			// and if none link, nothing matches.
			foreach (ContextData target in axis.records)
			{
				bool matched = false;
				foreach (Relation.Correspondence corr in relation.KeyCorrespondences)
				{
					Entity.Attribute col = corr.Home.Attribute;
					if (col != null && col.Relation != null && col.Relation.AwayEntity == axis.entity)
					{
						object left = value[corr.Away];
						object right = target[col.LinkAttribute];
						// DateTime values on a period axis are compared with MatchesDate and the
						// correspondence operator instead of equality.
						if (axis.PeriodInfo != null && left is DateTime)
						{
							if (target.Element != null && axis.PeriodInfo.MatchesDate(target.Element, left, corr.Operator))
							{
								matched = true;
								continue;
							}
							else
							{
								matched = false;
								break;
							}
						}
						else if (Model.EvaluateCondition(left, right, ConditionOper.EQ, false))
						{
							matched = true;
							continue;
						}
						else
						{
							matched = false;
							break;
						}
					}
				}
				if (matched)
				{
					return target;
				}
			}
			return null;
		}
		
		/// <summary>
		/// 指定レコードから基底キー値を求める。
		/// </summary>
		/// <param name="value">訪問先のレコード。</param>
		/// <param name="relation">使用するコンテキストの関連。</param>
		/// <returns>該当するキー値の一覧。ない場合は空参照。</returns>
		private List<object> CollectKeyValues(ContextData value, Relation relation)
		{
			// Without an extension or a BaseKey there are no key values.
			if (this.extendInfo == null)
			{
				return null;
			}
			Property keyn = this.extendInfo.BaseKey;
			if (keyn == null)
			{
				return null;
			}
			Property rkey = null;
			// A correspondence that maps BaseKey gives exactly one key value, read from the
			// record's Away property, even if that value is null.
			foreach (Relation.Correspondence corr in relation.KeyCorrespondences)
			{
				if (corr.Home == keyn)
				{
					rkey = corr.Away;
					break;
				}
			}
			List<object> keyvlds = new List<object>();
			if (rkey != null)
			{
				keyvlds.Add(value[rkey]);
				return keyvlds;
			}

			// The home search runs with a new TaskWorld built from null rather than the caller's
			// world.
			TaskWorld tempWorld = new TaskWorld(null);
			AttributeKey cb = relation.BuildKeyIndex(true);
			List<ContextData> ccd = SearchHomeRecords(value, relation, cb, tempWorld);
			// A null search result leads to a scan of every record, keeping those whose linked
			// attributes all equal the value's Away properties.
			if(ccd == null)
			{
				foreach(ContextData rec in this.records)
				{
					bool matched = false;
					foreach (Relation.Correspondence corr in relation.KeyCorrespondences)
					{
						if (corr.Home == null || corr.Away == null)
						{
							continue;
						}
						Entity.Attribute col = corr.Home.Attribute;
						if (col != null && col.Relation != null && col.Relation.AwayEntity == this.entity)
						{
							object left = value[corr.Away];
							object right = rec[col.LinkAttribute];
							if (Model.EvaluateCondition(right, left, ConditionOper.EQ, false))
							{
								matched = true;
							}
							else
							{
								matched = false;
								break;
							}
						}
					}
					if (matched)
					{
						keyvlds.Add(rec.GetKeyValue());
					}
				}
			}
			else
			{
				// Otherwise the BaseKey value of each found record is collected.
				keyvlds.Capacity = ccd.Count;
				foreach (ContextData ns in ccd)
				{
					keyvlds.Add(ns[keyn]);
				}
			}
			// An empty list becomes null, which callers treat as no keys.
			return keyvlds.Count == 0 ? null : keyvlds;
		}
		#endregion

		#region PopupMnu関連
		/// <summary>
		/// このコンテキストに定義されているユーザコマンドの一覧を取得します。
		/// </summary>
		internal List<UserCommand> UserCommands => this.userCommands;

		/// <summary>
		/// IDからユーザコマンドを探す。
		/// </summary>
		/// <param name="Id">探索対象のID</param>
		/// <returns>発見されたユーザコマンド。見つからない場合は空参照。</returns>
		internal UserCommand FindUserCommandById(string Id)
		{
			// This is a linear search that returns the first command with an equal Id.
			foreach (UserCommand cmd in this.userCommands)
			{
				if (cmd.Id == Id)
				{
					return cmd;
				}
			}
			return null;
		}

		/// <summary>
		/// ユーザコマンドを追加する。
		/// </summary>
		/// <param name="cmd">追加するユーザコマンド。</param>
		internal void AddUserCommand(UserCommand cmd)
		{
			// A command already in the list is not added again, but its button is still shown.
			if (!this.userCommands.Contains(cmd))
			{
				this.userCommands.Add(cmd);
			}
			// Preset commands are never passed to the button host.
			if (cmd.PlaceType != UserCommand.CommandButtonPlaceType.Preset && this.commandButtonHost != null)
			{
				this.commandButtonHost.ShowCommandButton(cmd);
			}
		}

		/// <summary>
		/// ユーザコマンドを削除する。
		/// </summary>
		/// <param name="cmd">削除するユーザコマンド。</param>
		internal void RemoveUserCommand(UserCommand cmd)
		{
			this.userCommands.Remove(cmd);
			if (cmd.PlaceType != UserCommand.CommandButtonPlaceType.Preset && this.commandButtonHost != null)
			{
				this.commandButtonHost.RemoveCommandItems(cmd);
			}
			for (int m = 0; m < this.buttonConstraints.Count; m++)
			{
				if (this.buttonConstraints[m].UserCommand == cmd)
				{
					// m-- compensates for the shift after RemoveAt. Example: matches at 2 and 3;
					// removing 2 sets m to 1, and the loop then checks the former item 3 at index
					// 2.
					this.buttonConstraints.RemoveAt(m--);
				}
			}
		}
		#endregion

		#region Touch関連
		/// <summary>
		/// このコンテキストの関連先を更新する。
		/// </summary>
		internal void RefreshTargetContexts()
		{
			// Targets are collected first; each one is then touched, has its target records set,
			// and has its selection updated, in that order.
			List<Context> targets = new List<Context>();
			CollectTargetContexts(targets);
			foreach (Context ctx in targets)
			{
				ctx.Touch();
				ctx.SetTargetRecords();
				ctx.UpdateSelection();
			}
		}

		/// <summary>
		/// このコンテキストの関連先の一覧を得る。
		/// </summary>
		/// <param name="list">関連先のコンテキスト。</param>
		private void CollectTargetContexts(List<Context> list)
		{
			// Counterpart lookups use a world built on this context's frame.
			TaskWorld world = new TaskWorld(this.frame);
			foreach (Relation relit in this.relations)
			{
				SelectRelation relation = relit as SelectRelation;
				if (relation == null)
				{
					continue;
				}
				Context home = relit.HomeContext;
				// Only select relations where this context is the away side add their home context
				// as a target.
				if (home != null && relit.AwayContext == this)
				{
					// With IsSyncSelection, the home selection follows this context's current
					// record; a null current record clears the home selection.
					if (relation.IsSyncSelection)
					{
						ContextData rec;
						if (this.currentRecord != null)
						{
							AttributeKey cb = relit.BuildKeyIndex(true);
							rec = home.FindCounterpartRecord(this.currentRecord, relit, cb, world);
						}
						else
						{
							rec = null;
						}
						home.SelectedRecord = rec;
						if (rec != null)
						{
							// The UI thread is only involved when a counterpart was found.
							this.project.DataHub.GetService<MainFormService>().RunOnUiThread(home);
						}
					}
					// Each target appears in the list at most once.
					if (!list.Contains(home))
					{
						list.Add(home);
					}
				}
			}
			if (this.parentContext == null)
			{
				return;
			}
			// When this is the content context of its parent's extension, the current row's base
			// and axis records become the selections of the parent and axis contexts, if both
			// exist.
			ExtendClass ext = this.parentContext.extendInfo;
			if (ext.ContentContext == this)
			{
				ContextData baseRec = ext.GetBaseRecord(this.currentRecord);
				ContextData axisRec = ext.GetAxisRecord(this.currentRecord);
				if (baseRec != null && axisRec != null)
				{
					this.parentContext.SelectedRecord = baseRec;
					ext.AxisContext.SelectedRecord = axisRec;
				}
			}
			if (!list.Contains(this.parentContext))
			{
				list.Add(this.parentContext);
			}
		}
		#endregion

		#region Retrieve系メソッド
		/// <summary>
		/// 指定レコードに対応するリンク先のレコードを検索する。
		/// </summary>
		/// <param name="value">指定条件として利用する行の値データ</param>
		/// <param name="relation">評価環境にかかわる要素。</param>
		/// <param name="keyIndex">検索に用いるキー情報。</param>
		/// <param name="world">集まりブロック。</param>
		/// <returns>見つかった場合は、そのレコード、見つからない場合は空参照。</returns>
		internal ContextData FindCorrespondingRecord(ContextData value, Relation relation, AttributeKey keyIndex, TaskWorld world)
		{
			// Without key correspondences the first candidate is returned; otherwise it is the
			// first candidate that passes MatchesRecords with value on the home side.
			IList<ContextData> list = SearchRelatedRecords(value, relation, keyIndex, world);
			if (list == null || list.Count == 0)
			{
				return null;
			}
			if (relation.KeyCorrespondences.Count == 0)
			{
				return list[0];
			}
			foreach (ContextData rec in list)
			{
				if (relation.MatchesRecords(value, rec, world))
				{
					return rec;
				}
			}
			return null;
		}

		/// <summary>
		/// 指定レコードに対応する起点側のレコードを検索する。
		/// </summary>
		/// <param name="value">指定条件として利用する行の値データ</param>
		/// <param name="relation">評価環境にかかわる要素。</param>
		/// <param name="keyIndex">検索に用いるキー情報。</param>
		/// <param name="world">集まりブロック。</param>
		/// <returns>見つかった場合は、そのレコード、キーの対応付けがない場合は選択中のレコードまたは空参照、見つからない場合は空参照。</returns>
		internal ContextData FindCounterpartRecord(ContextData value, Relation relation, AttributeKey keyIndex, TaskWorld world)
		{
			// A keyless relation returns the selected record when it is filtered, and null
			// otherwise.
			if(relation.KeyCorrespondences.Count == 0)
			{
				return relation.IsFiltered ? world.GetSelectedRecord(this) : null;
			}
			IList<ContextData> list = SearchHomeRecords(value, relation, keyIndex, world);
			// A null result, which SearchHomeRecords also gives when a key lookup finds nothing or
			// an unviewed record, falls back to scanning all home records.
			if (list == null)
			{	// 全行から。
				list = relation.HomeContext.records.ToArray();
			}
			else if (list.Count == 0)
			{	// 該当がない。
				return null;
			}
			foreach (ContextData rec in list)
			{
				if (relation.MatchesRecords(rec, value, world))
				{
					return rec;
				}
			}
			return null;
		}

		/// <summary>
		/// 指定レコードに対応するリンク先のレコードをすべて検索する。
		/// </summary>
		/// <param name="value">指定条件として利用する行の値データ</param>
		/// <param name="relation">評価環境にかかわる要素。</param>
		/// <param name="keyIndex">検索に用いるキー情報。</param>
		/// <param name="world">集まりブロック。</param>
		/// <returns>見つかったレコードの一覧。候補がない場合は空参照。</returns>
		internal IList<ContextData> FilterRelatedRecords(ContextData value, Relation relation, AttributeKey keyIndex, TaskWorld world)
		{
			// Returns null when there are no candidates. A keyless relation returns the candidates
			// unchanged; otherwise the matching subset is returned, which may be empty but not
			// null.
			IList<ContextData> list = SearchRelatedRecords(value, relation, keyIndex, world);
			if(list == null || list.Count == 0) {
				return null;
			}

			if(relation.KeyCorrespondences.Count == 0)
			{
				return list;
			}
			List<ContextData> cands = new List<ContextData>();
			foreach(ContextData rec in list)
			{
				if(relation.MatchesRecords(value, rec, world))
				{
					cands.Add(rec);
				}
			}
			return cands;
		}

		/// <summary>
		/// 指定レコードに対応する起点側のレコードをすべて検索する。
		/// </summary>
		/// <param name="value">指定条件として利用する行の値データ</param>
		/// <param name="relation">評価環境にかかわる要素。</param>
		/// <param name="keyIndex">検索に用いるキー情報。</param>
		/// <param name="world">集まりブロック。</param>
		/// <returns>見つかったレコードの一覧。</returns>
		internal IList<ContextData> GetRelatedRecords(ContextData value, Relation relation, AttributeKey keyIndex, TaskWorld world)
		{
			// Never returns null: a missing search result falls back to all home records before
			// they are matched.
			IList<ContextData> target = SearchHomeRecords(value, relation, keyIndex, world);
			if (target == null)
			{	// 全行から。
				target = relation.HomeContext.records.ToArray();
			}
			if(relation.KeyCorrespondences.Count == 0)
			{
				return target;
			}
			List<ContextData> cands = new List<ContextData>();
			foreach (ContextData rec in target)
			{
				if (relation.MatchesRecords(rec, value, world))
				{
					cands.Add(rec);
				}
			}
			return cands;
		}

		/// <summary>
		/// リンク先コンテキストから候補となるレコードを検索する。
		/// </summary>
		/// <param name="value">指定条件として利用する行の値データ</param>
		/// <param name="relation">評価環境にかかわる要素。</param>
		/// <param name="keyIndex">検索に用いるキー情報。</param>
		/// <param name="world">集まりブロック。</param>
		/// <returns>候補となるレコードの一覧。</returns>
		private IList<ContextData> SearchRelatedRecords(ContextData value, Relation relation, AttributeKey keyIndex, TaskWorld world)
		{
			Context ctx = relation.AwayContext;
			Entity ent = ctx.EntityClass;

			// A cleared relation targets the selected away records, copied into a new list; with
			// none selected it returns null.
			if(relation.IsCleared)
			{	// 選択されている行を対象
				ContextData[] data = world.GetSelectedRecords(relation.AwayContext);
				if(data != null && data.Length != 0)
				{
					List<ContextData> rcds = new List<ContextData>();
					rcds.AddRange(data);
					return rcds;
				}
				return null;
			}

			AttributeStore conditions = new AttributeValueStore(ent);
			object keyValue = null;
			// Only EQ correspondences with an away property build conditions. A non-constant
			// correspondence to the away key property stops the loop and switches to a direct key
			// lookup.
			foreach (Relation.Correspondence relcorrit in relation.KeyCorrespondences)
			{
				if (relcorrit.Away != null && relcorrit.Operator == ConditionOper.EQ)
				{
					object left;
					if (relcorrit.IsConst)
					{
						left = relcorrit.ValueExpr;
					}
					else
					{
						if (relcorrit.Away.IsKey)
						{
							keyValue = value[relcorrit.Home];
							break;
						}
						else
						{
							left = value[relcorrit.Home];
						}
					}
					Entity.Attribute col = relcorrit.Away.Attribute;
					if (col != null)
					{
						// A DateTime value is truncated to the away property's period unit before
						// it becomes a condition.
						if (left is DateTime)
						{
							PeriodClass period = relcorrit.Away.GetPeriod();
							if (period != null)
							{
								left = period.TruncateToUnit((DateTime)left);
							}
						}
						conditions[col] = left;
					}
				}
			}
			// A key lookup drops an unviewed record unless the relation is required, and returns
			// null when nothing is left.
			if (!Model.IsNull(keyValue))
			{
				ContextData found = ctx[keyValue];
				if (found != null && !relation.IsRequired && !found.IsViewed)
				{
					found = null;
				}
				if(found != null)
				{
					List<ContextData> ccd = new List<ContextData>();
					ccd.Add(found);
					return ccd;
				}
				return null;
			}
			else if(keyIndex != null)
			{
				// With a key index, the collected conditions are queried, and IsRequired is passed
				// on to Search.
				IKeyedEntry target = ent.CreateQuery(conditions, keyIndex);
				return ctx.Search(target, relation.IsRequired);
			}
			// With neither a key value nor a key index, every source record is a candidate.
			return GetRelationSourceRecords(relation, world);
		}
		#endregion
		#region Search系メソッド
		/// <summary>
		/// 関連のリンク先から対象となるレコードを返す。
		/// </summary>
		/// <param name="relation">使用するコンテキストの関連。</param>
		/// <param name="world">集まりブロック。</param>
		/// <returns>対象となるレコード。</returns>
		private ContextData[] GetRelationSourceRecords(Relation relation, TaskWorld world)
		{
			// Cleared relations use the selected away records, required ones use allRecords, and
			// all others use records. Each list is copied into a new array.
			if (relation.IsCleared)
			{
				return world.GetSelectedRecords(relation.AwayContext);
			}
			else if (relation.IsRequired)
			{
				return relation.AwayContext.allRecords.ToArray();
			}
			else
			{
				return relation.AwayContext.records.ToArray();
			}
		}

		/// <summary>
		/// 起点コンテキストから候補となるレコードを検索する。
		/// </summary>
		/// <param name="value">指定条件として利用する行の値データ</param>
		/// <param name="relation">評価環境にかかわる要素。</param>
		/// <param name="keyIndex">検索に用いるキー情報。</param>
		/// <param name="world">集まりブロック。</param>
		/// <returns>見つかった場合、見つかったものをリストにして返す。
		/// 見つからない場合、対象がない場合は<c>null</c>を返す。</returns>
		private List<ContextData> SearchHomeRecords(ContextData value, Relation relation, AttributeKey keyIndex, TaskWorld world)
		{
			Context core = relation.HomeContext;
			Entity moro = core.EntityClass;
			// eval2 works on the home selection and corevaluator on the given away record; a
			// correspondence without Away uses corevaluator.
			ExpressionEvaluator eval2 = world.GetSelection(relation.HomeContext);
			ExpressionEvaluator corevaluator = ExpressionEvaluator.Create(relation.AwayContext, value, world);
			AttributeStore conditions = new AttributeValueStore(moro);
			object keyValue = null;
			foreach (Relation.Correspondence corr in relation.KeyCorrespondences)
			{
				if (corr.Home != null && corr.Operator == ConditionOper.EQ)
				{
					ExpressionEvaluator eval = corr.Away == null ? corevaluator : eval2;
					object left;
					// Whatever TryResolveValue leaves in left is used, whether or not it
					// succeeded.
					corr.TryResolveValue(value, eval, false, out left);
					Entity.Attribute col = corr.Home.Attribute;
					if (left is DateTime)
					{
						PeriodClass period = corr.Home.GetPeriod();
						if (period != null)
						{
							left = period.TruncateToUnit((DateTime)left);
						}
					}
					// A home key correspondence stops the loop and switches to a direct key
					// lookup.
					if (corr.Home.IsKey)
					{
						keyValue = left;
						break;
					}
					else if (col != null)
					{
						conditions[col] = left;
					}
				}
			}
			// A key that misses, or hits an unviewed record of a non-required relation, falls
			// through to null, just like having neither a key nor an index.
			if (!Model.IsNull(keyValue))
			{
				ContextData curr = core[keyValue];
				if (curr != null && !relation.IsRequired && !curr.IsViewed)
				{
					curr = null;
				}
				if(curr != null)
				{
					List<ContextData> ccd = new List<ContextData>();
					ccd.Add(curr);
					return ccd;
				}
			}
			else if(keyIndex != null)
			{
				IKeyedEntry target = moro.CreateQuery(conditions, keyIndex);
				// This search always passes false, whereas SearchRelatedRecords passes IsRequired.
				return core.Search(target, false);
			}
			return null;
		}
		#endregion

		#region Extent関連メソッド
		
		/// <summary>
		/// 多対多展開用コンテキストを作る。
		/// </summary>
		/// <param name="right">展開対象。</param>
		/// <param name="extender">展開用コンテキスト。空参照の場合は新たに作る。</param>
		/// <param name="props">展開用コンテキストを整理用として作る場合に真。</param>
		/// <returns>展開情報。</returns>
		internal ExtendClass CreateExtension(Context right, Context extender, bool props)
		{
			// This remark is attached to every property and relation generated below.
			string remark = "[自動生成]" + this.Id + "展開用";
			if (extender == null)
			{
				// A new extender is named uniquely from both ids and gets no primary key. props
				// chooses Organize over Summarize, and only Organize ensures a frame.
				String ccxName = this.project.MakeUniqueContextId(this.Id + "×" + right.Id);
				extender = this.project.AddContext(ccxName, props ? UseType.Organize : UseType.Summarize);
				extender.Remark = remark;
				extender.EntityClass.SetPrimaryKey(null);
				if(props) {
					extender.EnsureFrame();
				}
			}
			// SetExtendClass has to run first, because the rest of the method writes into
			// this.extendInfo.
			SetExtendClass(extender, right);
			// 名称を定めるには展開コンテキスト側でキー情報が分からねばならない。
			Property leftKey = GetKeyProperty();
			string lpriName;
			Model.DataTypes lpriType;
			if (leftKey == null)
			{
				Entity.Attribute leftPk = this.entity.PrimaryKey;
				lpriName = leftPk.Id;
				lpriType = leftPk.DataType;
			}
			else
			{
				lpriName = leftKey.Id;
				lpriType = leftKey.DataType;
			}
			
			// もし右辺のキーの名前と同一だったら変更しなければならない。
			Property rightKey = right.GetKeyProperty();
			string rpriName;
			Model.DataTypes rpriType;
			if (rightKey == null)
			{
				Entity.Attribute rightPk = right.EntityClass.FindKeyAttribute();
				rpriName = rightPk.Id;
				rpriType = rightPk.DataType;
			}
			else
			{
				rpriName = rightKey.Id;
				rpriType = rightKey.DataType;
			}
			// Names that clash, ignoring case, get their context ids as prefixes. Example:
			// contexts A and B both keyed "ID" give "A_ID" and "B_ID".
			if (0 == string.Compare(lpriName, rpriName, true))
			{
				lpriName = this.Id + "_" + lpriName;
				rpriName = right.Id + "_" + rpriName;
			}
			
			//展開コンテキストの基底行を作る。
			Property eNewBase = extender.GetProperty(lpriName);
			// An existing property with the same name is reused, and only its data type is reset.
			if (eNewBase == null)
			{
				eNewBase = extender.AddProperty(lpriName, lpriType);
				eNewBase.Remark = remark;
			}
			else {
				eNewBase.SetDataType(lpriType);
			}
			this.extendInfo.BaseKey = eNewBase;
			//展開コンテキストの軸行を作る。
			Property eNewAxis = extender.GetProperty(rpriName);
			if (eNewAxis == null)
			{
				eNewAxis = extender.AddProperty(rpriName, rpriType);
				eNewAxis.Remark = remark;
			}
			else {
				eNewAxis.SetDataType(rpriType);
			}
			this.extendInfo.AxisKey = eNewAxis;

			//プロパティを非表示にする。
			List<Entity.Attribute> hiddenAttrs = new List<Entity.Attribute>();
			hiddenAttrs.Add(this.extendInfo.BaseKey.Attribute);
			hiddenAttrs.Add(this.extendInfo.AxisKey.Attribute);
			extender.EntityClass.SetAttributesHidden(hiddenAttrs, true);
			// 基準エンティティと基底行の接続を作る。
			Entity.Relation baseRel = this.project.EnsureEntityRelation(this.extendInfo.BaseKey.Attribute, this.entity.PrimaryKey);
			baseRel.AffectEdit = true;
			baseRel.KeepChain = true;
			this.extendInfo.BaseRelation = baseRel;
			// 右辺エンティティと軸行の接続を作る。
			Entity.Relation axisRel = this.project.EnsureEntityRelation(this.extendInfo.AxisKey.Attribute, right.EntityClass.PrimaryKey);
			axisRel.AffectEdit = true;
			axisRel.KeepChain = true;
			this.extendInfo.AxisRelation = axisRel;

			// 展開関連を作る。
			Relation extRel = this.project.AddContextRelation(this, this.extendInfo.AxisContext, this.Id + "展開", Relation.RelationTypes.Extention);
			extRel.Remark = remark;
			this.extendInfo.Relation = extRel;
			
			// コンテキストからエンティティ拡張部分を作る。
			extender.MakeContextClass();

			return this.extendInfo;
		}
		/// <summary>
		/// 展開情報を設定する。
		/// </summary>
		/// <param name="content">展開内容のコンテキスト。</param>
		/// <param name="axis">展開対象。</param>
		/// <returns>展開情報。</returns>
		internal ExtendClass SetExtendClass(Context content, Context axis)
		{
			// Any earlier extendInfo is replaced; the content context gets this as its parent only
			// when an axis is given.
			this.extendInfo = new ExtendClass(this, content, axis);
			if(axis != null) {
				content.parentContext = this;
			}
			return this.extendInfo;
		}
		/// <summary>
		/// 展開コンテキスト用情報を削除する。
		/// </summary>
		/// <param name="removalHard">使われなくなったコンテキストも削除する場合に真。</param>
		internal void ReleaseExtension(bool removalHard)
		{
			if (this.extendInfo == null)
			{
				return;
			}
			// The context relation is removed and all extendInfo links are cleared before any
			// context or entity relation is removed.
			if (this.extendInfo.Relation != null)
			{
				this.project.RemoveContextRelation(this.extendInfo.Relation, false);
			}
			Context content = this.extendInfo.ContentContext;
			content.parentContext = null;
			Context axis = this.extendInfo.AxisContext;
			Entity.Relation baseRel = this.extendInfo.BaseRelation;
			Entity.Relation axisRel = this.extendInfo.AxisRelation;
			this.extendInfo.ContentContext = null;
			this.extendInfo.AxisContext = null;
			this.extendInfo.BaseRelation = null;
			this.extendInfo.AxisRelation = null;
			// A hard removal also deletes the content context if it can be removed, and the axis
			// only if it has PeriodInfo and can be removed.
			if (removalHard)
			{
				if (content != null && this.project.CanRemove(content, false))
				{
					this.project.RemoveContext(content, true);
				}
				if (axis != null && axis.PeriodInfo != null && this.project.CanRemove(axis, false))
				{
					this.project.RemoveContext(axis, true);
				}
			}
			// Each entity relation is removed from the project list only when CanRemove allows it.
			if (this.project.CanRemove(baseRel, false))
			{
				this.project.EntityRelationList.Remove(baseRel);
			}
			if (this.project.CanRemove(axisRel, false))
			{
				this.project.EntityRelationList.Remove(axisRel);
			}
			this.extendInfo = null;
		}
		
		#endregion
		#region MakeContext関連メソッド
		/// <summary>
		/// 時系列情報の管理を行うようにする。
		/// </summary>
		internal void SetupPeriodProperties(bool dim)
		{
			// GetPeriodClass is called only when periodInfo is null; periodInfo is read right
			// after.
			if (this.periodInfo == null)
			{
				GetPeriodClass();
			}
			this.periodInfo.TimeProperty = EnsureProperty("日付", Model.DataTypes.DateTime, dim);

			// An existing HolidayProperty is kept; otherwise it takes the "holiday" property,
			// which may be null.
			if (this.periodInfo.HolidayProperty == null)
			{
				Property flag = GetProperty("holiday");
				this.periodInfo.HolidayProperty = flag;
			}
			// The title property is created as DateTime with the period's format, or an existing
			// formatted string property is converted to DateTime. Its formula always points at the
			// time property; with time property "日付" it becomes "[日付]".
			Property tttl = GetProperty("表題");
			if (tttl == null)
			{
				tttl = AddProperty("表題", Model.DataTypes.DateTime);
				tttl.Format = this.periodInfo.DateFormatFor(this.periodInfo.PeriodUnit);
			}
			else if (!string.IsNullOrEmpty(tttl.Format) && tttl.DataType == Model.DataTypes.String)
			{
				tttl.SetDataType(Model.DataTypes.DateTime);
			}
			tttl.FormulaText = "[" + this.periodInfo.TimeProperty.Id + "]";
		}
		#endregion
	}
}
