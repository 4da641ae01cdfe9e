/*
 * Keeps two record lists for a context and keeps them in step with the shared entity. allRecords
 * holds one ContextData per entity element and is looked up by the element's Ordinal. records is
 * the filtered and sorted view, and each record's ViewIndex holds its position in it, or -1 when
 * it is not shown. Adding goes through the entity and also creates a matching record in every
 * other context of that entity, while deleting marks elements on the entity and then rebuilds.
 * SetTargetRecords does the refresh: when NeedsRefresh finds that Touch, the entity or the parent
 * extend counters have moved past refreshStamp, it filters through ApplyFilters, optionally
 * groups, sorts and then fixes the selection. Defaults for new records come from a template record
 * that is built once per refreshStamp and adjusted by ResolveDefaultValue to fit the filter
 * conditions.
 */
using System;
using System.Collections.Generic;
using System.Collections;

namespace TalroRix.Contexer
{
	/// <summary>
	/// コンテキストです。
	/// </summary>
	public partial class Context: IContexerDeclaration
	{
		/// <summary>
		/// 新しいコンテキスト用データを作り、登録リストへ追加できるようにします。
		/// </summary>
		[ Obsolete ]
		public ContextData AddData()
		{
			// Passing null means no initializer runs before the record's chained data is created
			// and the record is registered.
			return AddRecord( null );
		}


		/// <summary>
		/// 新しいレコードを作り、登録リストへ追加できるようにします。
		/// AddData メソッドと同じです。
		/// </summary>
		public ContextData AddRecord()
		{
			return AddRecord( null );
		}

		/// <summary>
		/// 指定のレコードと同じ値を持つレコードを追加し、対象レコードを更新して変更を確定します。
		/// </summary>
		internal ContextData DuplicateRecord( ContextData record )
		{
			// A null source adds nothing and returns null.
			if( record == null ){ return null; }
			// The initializer copies the source's values into the new record before AddData
			// registers it, so related contexts create their records for an element that already
			// holds those values.
			ContextData copy = AddRecord( new RecordInitializer( ( target ) => target.Copy( record ) ) );
			// AddData has called Touch, so NeedsRefresh is true and this call rebuilds the view.
			// The copy is therefore filtered and sorted before its changes are confirmed.
			SetTargetRecords();
			copy.ApplyChanges();
			return copy;
		}

		/// <summary>
		/// 新しいレコードを作り、初期値を設定してからコンテキストへ追加します。
		/// </summary>
		internal ContextData AddRecord( RecordInitializer setValueAction )
		{
			ContextData newNode = CreateData( true );
			// The initializer runs before CreateChainedData and AddData, so any values it sets are
			// in place when the record is registered with the entity and with the related
			// contexts.
			if( null != setValueAction ){ setValueAction( newNode ); }
			newNode.Element.CreateChainedData();
			AddData( newNode );
			newNode.UpdateVersion();      // Status をリセットする。
			return newNode;
		}

		/// <summary>
		/// AddData メソッドと同じ機能で、データキーとなる値を指定できます。
		/// </summary>
		/// <param name="id"></param>
		/// <param name="forReading"></param>
		/// <returns></returns>
		public ContextData AddDataWithId( object id, bool forReading )
		{
			ContextData nw = CreateData( true );
			// The key is set before registration, so the entity receives the element with its key
			// value already present.
			nw.SetKeyValue( id );

			// The reading path skips the entity and grouping checks, the insert flags and the view
			// list, and stores primary keys on the connection instead.
			if( forReading ){ AddDataReading( nw ); }
			else { AddData( nw ); }

			nw.UpdateVersion();
			return nw;
		}

		/// <summary>
		/// 指定された ContextData をコンテキストの表示候補リストに追加します。
		/// </summary>
		public bool AddData( ContextData record )
		{
			EntityData newNode = record.Element;
			// Preconditions: the record must have an element, that element must belong to this
			// context's entity, and the context must not be grouped. Each failure throws before
			// anything has been added.
			if( null == newNode ){ throw new Exception( "エンティティ要素がないため、コンテキストへ行を挿入できません。" ); }
			if( newNode.EntityClass != entity ){ throw new Exception( "予期しない動作:対応するエンティティ要素が異なります。" ); }
			if( activeSortBindings.Count > 0 ){ throw new Exception( "コンテキスト(" + baseId + ")は、グループ化されているため行を挿入できません。" ); }

			// The element is registered with the entity first, so the related contexts below can
			// wrap the same element.
			entity.AddData( newNode );

			// 関連コンテキストにも行が挿入されているようにする。その際、接続モードの場合は挿入行として扱う。
			foreach( Context relatedContext in entity.Contexts ){
				// Every other context that shares the entity gets its own record for the new
				// element. This keeps each context's allRecords in step with the entity's
				// elements, which lookups by Ordinal depend on.
				if( relatedContext != this ){
					ContextData preCreatedContext = relatedContext.CreateRecord( newNode );
					if( relatedContext.useType == Context.UseType.Connect ){
						preCreatedContext.SetInsertFlag( true );
					}
				}
			}
			// このコンテキストが接続モードなら挿入行として扱う。
			if( useType == Context.UseType.Connect ){
				record.SetInsertFlag( true );
			}

			allRecords.Add( record );

			// ViewIndex is read before Add, so it equals the new position. For example, with 3
			// shown records the new one gets ViewIndex 3 and sits at the end, unfiltered and
			// unsorted, until the next rebuild.
			record.ViewIndex = records.Count;
			records.Add( record );

			entity.RegisterRecord( record );

			// Touch makes NeedsRefresh true, so the next Refresh applies the filters and the sort
			// to the new row.
			Touch();
			return true;
		}

		/// <summary>
		/// 読み取ったデータの ContextData をコンテキストへ登録します。
		/// </summary>
		public bool AddDataReading( ContextData record )
		{
			EntityData newNode = record.Element;
			// Only a missing element is checked here. There is no entity, grouping or insert-flag
			// handling as in AddData.
			if( null == newNode ){
				throw new Exception( "キーが重複する、または対応するエンティティ要素がないため、コンテキストにデータを追加できません。" );
			}

			// Entity へ登録する。
			entity.AddData( newNode );

			// 関連コンテキストにも行を作り、主キー値を格納する。
			foreach( Context relatedContext in entity.Contexts ){
				if( relatedContext != this ){
					// Other contexts get a record for the element, and when they have a connection
					// its primary keys are stored on that record.
					ContextData preCreatedContext = relatedContext.CreateRecord( newNode );
					if( null != relatedContext.connection ){
						relatedContext.connection.StorePrimaries( preCreatedContext );
					}
				}
			}

			// コンテキストが パラメータモードなら一行目へ置く。
			if( isParameter && allRecords.Count > 0 ){
				ContextData firstNode = allRecords[ 0 ];
				firstNode.InitializeValues();
				firstNode.Copy( record );
				if( null != connection ){
					connection.CancelFlag( firstNode );
				}
			} else {
				// This path calls neither Touch nor records.Add. The record appears in the view
				// only when a later rebuild picks it up.
				allRecords.Add( record );
			}

			// 主キー値の格納など
			if( null != connection ){
				// Primary keys are stored on the passed record, including in the parameter case
				// where its values were copied into the first row.
				connection.StorePrimaries( record );
			}

			return true;
		}

		/// <summary>
		/// Wraps an element in a new record and appends it to allRecords only. The entity and the
		/// view list are left alone. A null element returns null and adds nothing.
		/// </summary>
		internal ContextData CreateRecord( EntityData newNode )
		{
			if( null == newNode ){ return null; }
			ContextData newContextDataRow = new ContextData( this, newNode );
			allRecords.Add( newContextDataRow );
			return newContextDataRow;
		}

		/// <summary>
		/// データの位置合わせ
		/// </summary>
		private void ApplyViewRecords( List<ContextData> recordList1 )
		{
			// While the list is rebuilt, records points at emptyRecords. The old list object is
			// cleared, refilled and then restored at the end.
			List<ContextData> recordList = records;
			records = emptyRecords;
			// A row-number sort is applied only when there are incoming rows, active bindings and
			// a previous non-empty view. allRecords is copied first so that its own order, which
			// Ordinal lookups rely on, stays unchanged.
			if( recordList1.Count > 0 && activeBindings.Count > 0 && recordList.Count > 0 ){
				if( recordList1 == allRecords ){
					recordList1 = new List<ContextData>( recordList1 );
				}
				recordList1.Sort( ContextDataRowNoComparer.Instance );
			}

			// Every previously shown record is reset to -1, so any record absent from the new list
			// keeps -1.
			for( int i=0; i < recordList.Count; i++ ){
				if( null != recordList[ i ] ){ recordList[ i ].ViewIndex = -1; }
			}
			int nRecords = recordList1.Count;
			// A parameter context never shows more than one record, whatever the filters return.
			if( isParameter && nRecords > 1 ){ nRecords = 1; }
			// In extended mode each shown record gets axis entries sized to the axis context's
			// current view. For example, 12 axis records lead to InitializeAxis(12) on every row.
			int nNested = IsExtended? extendInfo.AxisContext.records.Count: 0;
			if( nRecords > recordList.Capacity ){ recordList.Capacity = nRecords; }
			recordList.Clear();
			for( int i=0; i < nRecords; i++ ){
				ContextData record = recordList1[ i ];
				record.ViewIndex = i;
				recordList.Add( record );
				// 入れ子になっている軸側にもレコードを作る。
				if( nNested > 0 ){	record.InitializeAxis( nNested );	}
			}
			records = recordList;
		}

		/// <summary>
		/// エンティティのデータからレコードリストを作り直します。
		/// </summary>
		internal void ReloadRecords()
		{
			// レコードリストを再構築する。
			changeCount ++;
			// Rebuilds one record per entity element, in DataList order. The view list is not
			// rebuilt here, and Touch below makes the next refresh do that.
			allRecords.Clear();
			foreach( EntityData e in entity.DataList ){
				CreateRecord( e );
			}

			// 新規レコードの雛形を再作成させる。
			editingRecord = null;

			Touch();
		}

		/// <summary>
		/// 新規レコードの初期値となる雛形レコードの作成
		/// </summary>
		internal void BuildTemplate()
		{
			// The template is reused while it was built under the current refreshStamp. Any
			// SetTargetRecords that takes a new stamp makes it stale.
			if( null != editingRecord && builtVersion == refreshStamp ){ return; }

			// 現在のレコードを生成する。これは新規レコード生成時の
			// 初期値として用いられる。
			if( null == editingRecord ){
				editingRecord = CreateData();
			} else {
				editingRecord.ClearData();
			}
			var world1 = new TaskWorld( frame );
			// For each AssistRelation homed here with FlagE set, the away context's selected
			// record is applied to the template through that relation. Relations whose away
			// context has no selection are skipped.
			foreach (Relation r1 in relations)
			{
				AssistRelation r2 = r1 as AssistRelation;
				if( r2 != null && r1.HomeContext == this && r2.FlagE ){
					ContextData p = r1.AwayContext.SelectedRecord;
					if( null != p ){
						editingRecord.ApplyRelation( p, r1, world1, false );
					}
				}
			}

			ExpressionEvaluator ctx = ExpressionEvaluator.Create( this, editingRecord, world1 );
			Entity.Attribute primaryKey = entity.PrimaryKey;

			int nProps = properties.Count;
			for( int i=0; i < nProps; i++ ){
				Property p = properties[ i ];
				// The key and invisible properties are left out. Every other property is evaluated
				// and then bent by ResolveDefaultValue to satisfy the filter conditions before it
				// is stored without the flag that SetDefaultPropertyValues passes.
				if( p.Attribute != primaryKey && !p.IsInvisible ){
					object value = p.Evaluate( ctx, true );
					value = ResolveDefaultValue( ctx, p, value );
					editingRecord.SetPropertyValue( p, value, false );
				}
			}
			CalculateRecord( editingRecord );

			// The stamp is written last, so a template left half-built by an exception is rebuilt
			// on the next call.
			builtVersion = refreshStamp;
		}

		/// <summary>
		/// 雛形レコードを元に、新規レコードの初期値を b に設定します。
		/// </summary>
		internal void FillRecordValues( ContextData b )
		{
			// Makes sure the template is current before values are derived from it.
			BuildTemplate();

			ExpressionEvaluator ctx = ExpressionEvaluator.Create( this, editingRecord, null );

			Entity.Attribute primaryKey = entity.PrimaryKey;

			int nProps = properties.Count;
			for( int i=0; i < nProps; i++ ){
				Property p = properties[ i ];
				if( p.Attribute != primaryKey ){
					// An invisible property gets a fresh NextSequence value written into the
					// template, not into b. b still receives the value that the property's
					// expression yields.
					if( p.IsInvisible ){
						editingRecord[ p ] = NextSequence();
					}
					object value = p.Evaluate( ctx, true );
					// The key property is skipped, so b keeps whatever key it already has.
					b[ p ] = ResolveDefaultValue( ctx, p, value );
				}
			}
		}

		/// <summary>
		/// 絞込み条件を元にデータを見極める
		/// </summary>
		private object ResolveDefaultValue( ExpressionEvaluator taskContext, Property p, object value )
		{
			// With no relation filter conditions, the evaluated value is returned unchanged.
			List<FilterCondition> conditions = GetRelationFilterConditions();   // 絞込み条件オブジェクト

			if( null == conditions ){ return value; }

			// minValue is the chosen result. maxEqualValue holds a bound taken from >= or >
			// conditions and minEqualValue one taken from <= or < conditions. minCmpFlag and
			// maxCmpFlag record whether the bound that was last taken was strict.
			object minValue = null;
			object maxValue = null;
			object minEqualValue = null;	// 上限値
			object maxEqualValue = null;	// 下限値
			bool maxCmpFlag = false;
			bool minCmpFlag = false;

			bool isNull = Model.IsNull( value );

			FilterCondition condition;
			for( int i=0, cnt=conditions.Count; i < cnt; ++ i ){
				condition = conditions[ i ];
				// Only conditions on this property matter. The scan stops at the first one that
				// yields a non-null result.
				if( condition.TargetProperty == p ){
					if( condition is ValueFilterCondition ){
						ValueFilterCondition cond = condition as ValueFilterCondition;
						cond.ResolveConstraints( taskContext );
						// An = condition fixes the result to its constraint at once. For example,
						// with "Qty = 3" the default is 3, whatever the expression produced.
						switch( cond.Operator ){
							case ConditionOper.EQ:	// = 型
								minValue = cond.ConstraintValue;
								break;
							case ConditionOper.GE:	// >= 型
								if( null == maxEqualValue || Model.EvaluateCondition( maxEqualValue, cond.ConstraintValue, ConditionOper.GT, false ) ){
									maxEqualValue = cond.ConstraintValue;
									minCmpFlag = false;
								}
								break;
							case ConditionOper.LE:	// <= 型
								if( null == minEqualValue || Model.EvaluateCondition( minEqualValue, cond.ConstraintValue, ConditionOper.LT, false ) ){
									minEqualValue = cond.ConstraintValue;
									maxCmpFlag = false;
								}
								break;
							// For string properties the pattern's constraint value itself becomes
							// the default. Pattern operators on other types are ignored.
							case ConditionOper.Like:
							case ConditionOper.NotLike:
							case ConditionOper.StartWith:
							case ConditionOper.EndWith:
								if( p.DataType == Model.DataTypes.String ){
									minValue = cond.ConstraintValue;
								}
								break;
							case ConditionOper.GT:	// > 型
								if( null == maxEqualValue || Model.EvaluateCondition( maxEqualValue,
										cond.ConstraintValue, ConditionOper.GT, false ) ){
									maxEqualValue = cond.ConstraintValue;
									minCmpFlag = true;
								}
								break;
							case ConditionOper.LT:	// < 型
								if( null == minEqualValue || Model.EvaluateCondition( minEqualValue, cond.ConstraintValue, ConditionOper.LT, false ) ){
									minEqualValue = cond.ConstraintValue;
									maxCmpFlag = true;
								}
								break;
							case ConditionOper.NE:
								// For a boolean, the negated constraint is used. Otherwise the
								// value is kept if it already differs from the constraint, and if
								// not the constraint is incremented. For example, "!= 5" with an
								// evaluated 5 gives IncrementValue of 5.
								if( p.DataType == Model.DataTypes.Boolean ){
									minValue = ! Model.CastBoolean( cond.ConstraintValue );
								} else if( Model.EvaluateCondition( value, cond.ConstraintValue, ConditionOper.NE, false ) ){
									minValue = value;
								} else {
									minValue = Model.IncrementValue( p.DataType, cond.ConstraintValue );
								}
								break;
							case ConditionOper.Null:
								// This leaves minValue null, so the scan goes on, and with no
								// other choice the final fallback returns the evaluated value.
								minValue = null;
								break;
							case ConditionOper.NotNull:
								// A null value is replaced by the type's default. A non-null value
								// is kept.
								if( Model.IsNull(value) ){
									minValue= Model.GetDefaultValue( p.DataType );
								} else {
									minValue= value;
								}
								break;
							default:
								break;
						}
					} else if( condition is InFilterCondition ){
						// An In condition supplies its DefaultValue directly.
						minValue = ((InFilterCondition)condition).DefaultValue;
					}
					if( null != minValue ){
						break;
					}
				}
			}
			// The range bounds are used only when no condition fixed a value and the context is
			// not sorted.
			if( null == minValue && !isSorted ){
				// With both bounds, a non-null value that Compare places between them (inclusive)
				// is kept. Otherwise a non-strict bound is chosen, preferring the <= side for
				// Maximum alignment and the >= side for Minimum alignment. For example, ">= 10"
				// and "<= 20" with value 25 give 20. When both bounds are strict,
				// GetIncrementedValueIfInRange decides.
				if( !Model.IsNull( minEqualValue ) && !Model.IsNull( maxEqualValue ) ){
					int compMax = isNull? 0: Model.Compare( maxEqualValue, value );
					int compMin = isNull? 0: Model.Compare( minEqualValue, value );
					if( !isNull && ( compMax <= 0 && compMin >= 0 ) ){
						minValue = value;
					} else if( !maxCmpFlag && p.Alignment == AggregateCalculator.AggregateKind.Maximum ){
						minValue = minEqualValue;
					} else if( !minCmpFlag && p.Alignment == AggregateCalculator.AggregateKind.Minimum ){
						minValue = maxEqualValue;
					} else if( !maxCmpFlag ){
						minValue = minEqualValue;
					} else if( !minCmpFlag ){
						minValue = maxEqualValue;
					} else {
						minValue = Model.GetIncrementedValueIfInRange( p.DataType, maxEqualValue, minEqualValue );
					}
				} else if( !Model.IsNull( minEqualValue ) ){
					// With only an upper bound, a value that compares below it is kept. Otherwise
					// a strict bound is decremented and a non-strict one is used as is. For
					// example, "< 100" with value 150 gives DecrementValue of 100. A null value
					// compares as 0, so it always takes the bound.
					int compMax = isNull? 0: Model.Compare( minEqualValue, value );
					if( compMax > 0 ){
						minValue = value;
					} else if( maxCmpFlag ){
						minValue = Model.DecrementValue( p.DataType, minEqualValue );
					} else {
						minValue = minEqualValue;
					}
				} else if( !Model.IsNull( maxEqualValue ) ){
					// This mirrors the upper-bound case. A value above the lower bound is kept, a
					// strict bound is incremented and a non-strict bound is used as is.
					int compMin = isNull? 0: Model.Compare( maxEqualValue, value );
					if( compMin < 0 ){
						minValue = value;
					} else if( minCmpFlag ){
						minValue = Model.IncrementValue( p.DataType, maxEqualValue );
					} else {
						minValue = maxEqualValue;
					}
				}
			}
			// When nothing was resolved, the caller's value is returned unchanged.
			if( null == minValue ){
				minValue = value;
			}
			return minValue;
		}

		/// <summary>
		/// 未設定のプロパティに初期値を設定します。
		/// </summary>
		public void SetDefaultPropertyValues( ContextData record )
		{
			// A null record is ignored.
			if( null == record ){ return; }

			// 現在のレコードを生成する。これは新規レコード生成時の
			// 初期値として用いられる。
			BuildTemplate();
			ExpressionEvaluator ctx = ExpressionEvaluator.Create( this, editingRecord, null );

			int nProps = properties.Count;
			for( int i=0; i < nProps; i++ ){
				Property p = properties[ i ];
				// Key properties are never filled here.
				if( !p.IsKey ){
					// まだ編集されていないなら...
					object value = record[ p ];
					// Only values that are null or DBNull are filled. The template's value is
					// preferred, and only when the template also holds null is ResolveDefaultValue
					// asked, with a null value, to pick one from the filter bounds.
					if( null == value || value is System.DBNull ){
						value = editingRecord[ p ];
						if( null == value ){
							value = ResolveDefaultValue( ctx, p, value );
						}
						record.SetPropertyValue( p, value, true );
					}
				}
			}
		}

		/// <summary>
		/// 指定プロパティについて、重複のない値の文字列配列を作ります。
		/// </summary>
		internal string[] GetDistinctValues( Property p )
		{
			PropertyCandidateList candidateList;
			// candidateCache is consulted first. RebuildViewRecords clears it whenever the view is
			// rebuilt.
			if( ! candidateCache.TryGetValue(p, out candidateList) ){
				// 同じ値を二度三度登録しないようにする
				Dictionary<object,string> dic = new Dictionary<object,string>();
				// The scan covers allRecords, so values from rows that are filtered out of the
				// view are included too.
				if( allRecords.Count > 0 ){
					for( int i=0; i < allRecords.Count; i++ ){
						object value = allRecords[ i ][ p ];
						// Distinctness is decided by object equality on the raw value, not by the
						// string. So 1 and "1" would both be kept and both appear as "1". Null
						// values are skipped.
						if( null != value && !dic.ContainsKey( value ) ){
							dic[ value ] = Model.CastString( value );
						}
					}
				}

				List<string> list = new List<string>( dic.Values );

				candidateList = new PropertyCandidateList();
				candidateList.candidates = list.ToArray();
			}
			return candidateList.candidates;
		}

		//----------------------------------------------------------------------
		//	レコードの取得
		//----------------------------------------------------------------------
		/// <summary>
		/// 最終データを返す。ない場合は null を返す。
		/// </summary>
		internal ContextData LastViewRecord
		{
			get{
				if( records.Count > 0 ){ return records[ records.Count-1 ]; }
				else { return null; }
			}
		}

		/// <summary>
		/// 1行目データを返す。ない場合は null を返す。
		/// </summary>
		internal ContextData FirstViewRecord
		{
			get{
				if( records.Count > 0 ){ return records[0]; }
				else { return null; }
			}
		}

		/// <summary>
		/// 全レコードの最終レコードを返す。ない場合は null を返す。
		/// </summary>
		internal ContextData LastAllRecord
		{
			get{
				// This reads allRecords, so the result may be a record that is not currently
				// shown.
				if( allRecords.Count > 0 ){ return allRecords[ allRecords.Count-1 ]; }
				else { return null; }
			}
		}

		/// <summary>
		/// 指定順のコンテキストデータを返します; 0で先頭です
		/// </summary>
		internal ContextData GetViewRecord( int sequence0Base )
		{
			// An out-of-range position returns null instead of throwing.
			if( sequence0Base < 0 || records.Count <= sequence0Base ){
				return null;
			}
			return records[ sequence0Base ];
		}

		/// <summary>
		/// そのコンテキストのそのエンティティ要素が結合するデータを返す。
		/// そのようなデータがない場合は null を返す。
		/// </summary>
		internal ContextData FindRecord( EntityData entityData )
		{
			// An element from another entity, or one whose Ordinal lies beyond allRecords, yields
			// null. An example of the second case is an element registered with the entity whose
			// record has not been created yet.
			if( entity != entityData.EntityClass ){ return null; }
			int row =entityData.Ordinal;
			if( row < 0 || allRecords.Count <= row ){ return null; }
			return allRecords[ row ];
		}

		/// <summary>
		/// 指定プロパティから値を検索し、目的のレコードを返す。
		/// 見つからないなら null を返す。
		/// </summary>
		/// <param name="property">値を検索するプロパティ</param>
		/// <param name="value">検索値</param>
		/// <param name="fromAllRecords">true なら全レコードから、false なら表示レコードから探す</param>
		internal ContextData Search( Property property, object value, bool fromAllRecords )
		{
			// A null search value always returns null, so rows cannot be searched for a missing
			// value this way.
			if( null == value ){ return null; }

			// キープロパティならキーで引く。
			if( property.IsKey ){
				return this[ value ];
			}

			// When the entity can build a query for this attribute, the results come from
			// entity.Select. Otherwise the code falls through to the linear scan below.
			IKeyedEntry query = entity.CreateQuery( property.Attribute, value );
			if( null != query ){
				List<EntityData> list = entity.Select( query );
				if( null == list || list.Count == 0 ){
					return null;
				}
				ContextData row = null;
				if( fromAllRecords ){
					// Searching all records takes the record for the first result. Searching the
					// view takes the first result whose record is shown, in the entity's result
					// order.
					row = allRecords[ list[0].Ordinal ];
				} else {
					foreach( EntityData entityData in list ){
						ContextData rowTemp = allRecords[ entityData.Ordinal ];
						if( rowTemp.IsViewed ){
							row = rowTemp;
							break;
						}
					}
				}
				return row;
			}

			// 探す
			ContextData foundRow = null;
			// The linear scan returns the first match in list order, which for the view is the
			// current sort order.
			if( fromAllRecords ){
				foreach( ContextData row in allRecords ){
					if( row.IsValueEqual( property, value ) ){ foundRow = row; break; }
				}
			} else {
				foreach( ContextData row in records ){
					if( row.IsValueEqual( property, value ) ){ foundRow = row; break; }
				}
			}
			return foundRow;
		}

		/// <summary>
		/// 適合するレコードを探す。
		/// Dictionary の key は Context.Property, value は比較する値
		/// </summary>
		/// <param name="query">探すレコードの条件を表現する。</param>
		/// <param name="allRecords">true なら全レコードを検索対象とする</param>
		public List<ContextData> Search( Dictionary<Property,object> query, bool allRecords )
		{
			// Each property maps to its entity attribute. If two properties share an attribute,
			// the later pair overwrites the earlier value.
			AttributeStore queryImple = new AttributeValueStore( entity );
			foreach( KeyValuePair<Property,object> pair in query ){
				queryImple[ pair.Key.Attribute ] = pair.Value;
			}
			return Search( queryImple, allRecords );
		}

		internal List<ContextData> Search( AttributeStore query, bool allRecords ){
			IKeyedEntry queryNode = entity.CreateQuery( query );
			List<ContextData> foundRows = new List<ContextData>();
			// When the entity yields a keyed query, the indexed search is used. Otherwise every
			// element is tested with MatchesQuery.
			if( null != queryNode ){
				return Search( queryNode, allRecords );
			}
			if( allRecords ){
				foreach( ContextData row in this.allRecords ){
					if( row.Element.MatchesQuery( query ) ){ foundRows.Add( row ); }
				}
			} else {
				foreach( ContextData row in records ){
					if( row.Element.MatchesQuery( query ) ){ foundRows.Add( row ); }
				}
			}
			return foundRows;
		}

		internal List<ContextData> Search( IKeyedEntry query, bool allRecords )
		{
			// A null result from the entity produces an empty list, never null.
			List<EntityData> foundDataList = entity.Select( query );
			List<ContextData> foundRows = new List<ContextData>();
			if( null == foundDataList ){ return foundRows; }
			foundRows.Capacity = foundDataList.Count;
			lock( this.allRecords ){
				// Records are taken by Ordinal, in the order the entity returned the elements. The
				// view variant keeps only shown records.
				if( allRecords ){
					foreach( EntityData e in foundDataList ){
						foundRows.Add( this.allRecords[ e.Ordinal ] );
					}
				} else {
					foreach( EntityData e in foundDataList ){
						ContextData row = this.allRecords[ e.Ordinal ];
						if( row.IsViewed ){ foundRows.Add( row ); }
					}
				}
			}
			return foundRows;
		}

		/// <summary>
		/// クエリに適合するレコードを1件探す。
		/// </summary>
		/// <param name="q">このコンテキストから探すレコードの条件を表現する。</param>
		/// <param name="indexRecord">true なら クエリに適合する先頭レコードを返す。false なら クエリに適合する表示中の先頭レコードを返す。</param>
		internal ContextData FindFirstRecord( IKeyedEntry q, bool indexRecord )
		{
			// With indexRecord set, only the entity's first match is considered, whether or not it
			// is shown, and an Ordinal beyond allRecords gives null.
			if( indexRecord ){
				EntityData e = entity.SelectFirst( q );
				if( null == e ){ return null; }
				if( allRecords.Count <= e.Ordinal ){ return null; }
				return allRecords[ e.Ordinal ];
			}

			List<EntityData> results = entity.Select( q );
			if( null == results ){ return null; }
			ContextData result = null;
			int count = results.Count;
			for( int i=0; i < count; ++ i ){
				EntityData e = results[ i ];
				// Ordinals with no record yet are skipped, and the first shown match wins.
				if( allRecords.Count <= e.Ordinal ){ continue; }
				ContextData target = allRecords[ e.Ordinal ];
				if( target.IsViewed ){
					result = target;
					break;
				}
			}
			return result;
		}

		//----------------------------------------------------------------------
		//	レコードの削除
		//----------------------------------------------------------------------
		/// <summary>
		/// 指定された ContextData を削除し、表示レコードを作り直します。
		/// </summary>
		public void RemoveData( ContextData record )
		{
			if( null == record ){ return; }
			// The record is deselected before its element leaves the entity.
			DeselectRecord( record );
			// allRecords is not edited directly here. Touch plus SetTargetRecords rebuild the view
			// afterwards.
			entity.RemoveData( record.Element );
			Touch();
			SetTargetRecords();
		}

		/// <summary>
		/// 削除されたエンティティ要素に対応する ContextData をリストから外します。
		/// isInsert = false なら接続先へ削除を登録します。
		/// </summary>
		internal void RemoveDeletedRecords( bool isInsert )
		{
			List<ContextData> rows = allRecords;
			// The list is rebuilt into a new object, keeping only the rows whose element does not
			// report IsFixed.
			allRecords = new List<ContextData>( rows.Count );
			foreach( ContextData row in rows ){
				if( ! row.Element.IsFixed ){
					allRecords.Add( row );
				} else {
					// Removals are reported only when isInsert is false and the connection permits
					// writes. A row inserted in this session just has its flag cancelled, because
					// there is nothing stored to remove.
					if( !isInsert && null != connection && connection.IsWritePermitted() ){
						if( row.IsInserted ){ // 今回追加されたのか確認する
							connection.CancelFlag( row );
						} else {
							connection.AddToRemoved( row );
						}
					}
					// ContextData の表示を中止する。
					if( row.IsViewed ){
						records.Remove( row );
						row.ViewIndex = -1;
					}
				}
			}
			// After rows are removed from the view, the remaining ViewIndex values are renumbered
			// so they match their positions again.
			int nRecords = records.Count;
			for( int i=0; i < nRecords; i ++ ){
				records[ i ].ViewIndex = i;
			}
		}

		/// <summary>
		/// 表示中の ContextData を全て削除します。
		/// </summary>
		public void RemoveAllViewRecords()
		{
			// Deletes every currently shown record.
			DeleteRecords( records );
		}

		/// <summary>
		/// 指定された ContextData を削除します。
		/// </summary>
		/// <param name="targetRows">削除するContextData</param>
		/// <returns>全て削除できたなら true, 削除できないものがあれば false を返す。</returns>
		internal bool DeleteRecords( System.Collections.Generic.IList<ContextData> targetRows )
		{
			// entity が null なら中止
			if( entity == null ){ return true; }
			bool isExtendMode = IsExtended;

			// This stays true only while every row passes CanDelete. A row skipped because its
			// axis records failed to delete does not change it.
			bool hasCanceled = true;

			Context contentContext = isExtendMode? extendInfo.ContentContext: null;
			foreach( ContextData row in targetRows ){
				EntityData entityData = row.Element;
				if( ! entityData.CanDelete() ){
					hasCanceled = false;
					continue;
				}
				// In extended mode a row's axis records in the content context are deleted first,
				// recursively. If that fails, the row itself stays.
				if( isExtendMode && row.AxisRecords != null ){
					if( !contentContext.DeleteRecords( row.AxisRecords ) ){ continue; }
				}

				// Rows are only marked here. The entity removes all marked data in one batch below
				// and rebuilds its index once.
				entity.SetDelected( entityData );
				entityData.RemoveChainedData();
			}

			// 一括削除をしてノードを削除する。
			Entity entityClass = entity;
			entityClass.RemoveDeletedData( false );
			entityClass.RebuildIndex();
			entityClass.NotifyChanged( true );

			// 再計算要求を出す。
			Touch();

			return hasCanceled;
		}

		//----------------------------------------------------------------------
		//	データの再設定
		//----------------------------------------------------------------------

		/// <summary>
		/// 拡張コンテキストのベースキーと軸キーの関連を設定します。
		/// </summary>
		internal void SyncExtendRelations()
		{
			// This applies only to contexts created under a parent extend definition.
			if( parentContext == null ){ return; }

			ExtendClass def = parentContext.ExtendInfo;

			// 中央コンテキスト

			Property property1 = def.BaseKey;
			// The base key property takes the parent's primary key data type. Then the existing
			// base relation is repointed and re-added to the project, or a new relation with
			// AffectEdit is created and stored back on the definition.
			if( property1 != null ){
				if( property1.Attribute == null ){ property1.EnsureAttribute(); }

				Entity.Attribute attr = parentContext.EntityClass.PrimaryKey;
				property1.SetDataType( attr.DataType );

				Entity.Relation relation1 = def.BaseRelation;
				if( relation1 != null ){
					// 現在の関連を変更する
					relation1.HomeAttribute = property1.Attribute;
					relation1.AwayAttribute = attr;
					project.AddEntityRelation( relation1 );
				} else {
					// 新しく関連を作る
					relation1 = project.AddEntityRelation( property1.Attribute, attr );
					relation1.AffectEdit = true;
					def.BaseRelation = relation1;
				}
			}

			// 軸コンテキスト

			Property property2 = def.AxisKey;
			// The axis key is handled the same way, except that it is linked to the axis context's
			// primary key.
			if( property2 != null ){
				if( property2.Attribute == null ){ property2.EnsureAttribute(); }

				Entity.Attribute attr = def.AxisContext.EntityClass.PrimaryKey;
				property2.SetDataType( attr.DataType );

				Entity.Relation relation2 = def.AxisRelation;
				if( relation2 != null ){
					// 現在の関連を変更する
					relation2.HomeAttribute = property2.Attribute;
					relation2.AwayAttribute = attr;
					project.AddEntityRelation( relation2 );
				} else {
					// 新しく関連を作る
					relation2 = project.AddEntityRelation( property2.Attribute, attr );
					relation2.AffectEdit = true;
					def.AxisRelation = relation2;
				}
			}
		}

		public void Refresh()
		{
			// This skips SetRelatedConditions when nothing changed, which SetTargetRecords would
			// run before its own check.
			if( !NeedsRefresh ){ return; }
			SetTargetRecords();
		}

		/// <summary>
		/// データ投影
		/// </summary>
		public void SetTargetRecords()
		{
			// Related conditions are refreshed even when no rebuild follows.
			SetRelatedConditions();
			if( !NeedsRefresh ){ return; }

			// The stamp is taken before rebuilding. A Touch made during the rebuild, for example
			// by AddData inside GenerateTimeRecords, gets a later id, so NeedsRefresh stays true
			// afterwards.
			refreshStamp = Startup.NextSequenceId;
			entity.PrepareData();

			// 期間オプションを適用する。
			if( periodInfo != null ){
				// Period rows are generated before calculation and filtering, so they pass through
				// the same filters as other rows.
				GenerateTimeRecords();
			}

			// Calculation runs before filtering, so conditions see the computed values.
			CalculateRecordAll();

			lock( records ){
				RebuildViewRecords();	// 表示対象に合致するレコードを調べ、records を作り直す。
				// Grouping replaces the view with group records, and the sort by activeBindings
				// that follows orders those group records.
				if( activeSortBindings.Count > 0 ){
					RebuildGroups();
				}
				SortViewRecords( activeBindings );
			}

			if( isParameter && currentRecord == null ){
				// RebuildViewRecords always leaves a parameter context with one row, so records[0]
				// exists here.
				SelectedRecord = records[0];
			}

			var world1 = new TaskWorld( frame, refreshStamp );
			UpdateSelectRelationRecords( world1 );

			CalculateExtendedProperties( world1 );

			// A parameter context always keeps a shown record selected. Other contexts drop a
			// selection that fell out of the view.
			if( isParameter ){
				if( currentRecord == null || ( currentRecord != null && !currentRecord.IsViewed ) ){
					SelectedRecord = FirstViewRecord;
				}
			} else {
				// 選択していたレコードが表示されていないときは未選択にする。
				if( currentRecord != null && !currentRecord.IsViewed ){
					SelectedRecord = null;
				}
			}
			lastSortIndex = -1;
		}
		internal void UpdateSelection()
		{
			if( IsNotSelected ){
				// This acts only when nothing is selected. selectLast takes priority over the
				// first-record rules.
				if( selectLast ){
					SelectedRecord = LastViewRecord;
				} else if( selectFirst || isParameter || ( commandButtonHost!=null && commandButtonHost.ViewMode ==ContextLayout.ViewMode2.Assist ) ){
					SelectedRecord = FirstViewRecord;
				}
			}

			if( IsExtended && cachedSource != null ){
				TableChartView axis1=cachedSource.AxisView;
				if( axis1 != null ){
					// The getter is invoked and its result discarded.
					_ = axis1.CurrentFieldData;
				}
			}
		}

		/// <summary>
		/// 絞込み条件を適用して表示レコードを作り直す。
		/// </summary>
		private void RebuildViewRecords()
		{
			List<ContextData> rows1 = allRecords;

			// 有意なフィルタを適用する
			if( rows1.Count > 0 ){
				List<FilterCondition> conditions = GetRelationFilterConditions();
				if( null != conditions ){
					rows1 = ApplyFilters( conditions );
				}
			}

			// パラメータモードでは行がなければ一行作る
			if( isParameter && rows1.Count == 0 ){

				// AddData already appends the row to allRecords. When rows1 is allRecords, the
				// Contains check prevents a second copy. When rows1 is a filtered list, the row is
				// added without being filtered.
				ContextData newContextDataRow = CreateData( true );
				AddData( newContextDataRow );
				if( !rows1.Contains( newContextDataRow ) ){
					rows1.Add( newContextDataRow );
				}
			}

			ApplyViewRecords( rows1 );

			// GetDistinctValues 用のキャッシュをクリアする。
			if( candidateCache.Count > 0 ){ candidateCache.Clear(); }
		}

		/// <summary>
		/// 全レコードからフィルタに合致するものを調べる
		/// </summary>
		/// <param name="conditions"></param>
		private List<ContextData> ApplyFilters( List<FilterCondition> conditions )
		{
			int nConditions = conditions.Count;
			// An empty condition list returns allRecords itself rather than a copy.
			if( nConditions == 0 ){
				return allRecords;
			}

			// 適合回数カウンタを作る。
			byte[] matchCount = new byte[ allRecords.Count ];
			byte[] nonMatchCount = null;
			bool[] conditionFilterFlags = new bool[ nConditions ];
			bool[] positiveFilterFlags = new bool[ nConditions ];

			int countFilters = allRecords.Count;
			int nValidConditions = nConditions; // 有効な条件


			for( int iCondition = 0; iCondition < nConditions; ++ iCondition ) {
				FilterCondition condition1 = conditions[ iCondition ];
				// A False condition empties the result immediately.
				if( condition1.Operator == ConditionOper.False ){
					return new List<ContextData>( countFilters );
				}
				// 強調表示の条件は絞込みでは使用しない。
				if( condition1.Highlighting ){
					// Highlighting conditions are marked to be skipped and are not counted among
					// the conditions a row must satisfy.
					positiveFilterFlags[ iCondition ] = true;
					-- nValidConditions;
				}
			}

			// 値ベースのフィルタにより、 matchCount を増やす。
			AttributeStore query = null;
			ValueFilterCondition condition2;

			// First pass: = and Null conditions without an expression set are merged into one
			// attribute query. A later condition on the same attribute overwrites the earlier one.
			for( int iCondition = 0; iCondition < nConditions; ++ iCondition )
			{
				if( positiveFilterFlags[ iCondition ] ){ continue; }
				condition2 = conditions[ iCondition ] as ValueFilterCondition;
				if( null == condition2 ){ continue;	}	// 値ベースではない。
				if( condition2.ConstraintExpressionSet != null ){ continue; }	// 制限式
				Entity.Attribute attribute = condition2.TargetProperty.Attribute;
				if( attribute == null ){ continue; }

				object value;

				switch( condition2.Operator ){
					case ConditionOper.EQ:	// =
						value = condition2.ConstraintValue;
						break;
					case ConditionOper.Null:
						value = null;
						break;
					default:
						continue;
				}

				if( query == null ){ query = new AttributeValueStore( entity ); }
				query[ attribute ] = value;
			}

			byte numOfMatchingEntities = 0;
			if( query != null ){
				IKeyedEntry resultQuery = entity.CreateQuery( query );
				if( null != resultQuery ){
					// Every selected element gets the query's KeyCount, which is the target the
					// final loop compares against. With no query, the target stays 0 and every row
					// passes this stage. The = conditions are still checked one by one through
					// Matches below.
					numOfMatchingEntities = (byte)resultQuery.Key.KeyCount;
					List<EntityData> entityDataList = entity.Select( resultQuery );
					if( null!=entityDataList ){
						foreach( EntityData entityData in entityDataList ){
							if( entityData.Ordinal < matchCount.Length ){
								matchCount[ entityData.Ordinal ] = numOfMatchingEntities;
							}
						}
						// countFilters is only a capacity hint for the result list.
						countFilters = entityDataList.Count;
					}
				}
			}

			// Second pass: for != and NotNull, the rows equal to the constraint or null are
			// selected and counted as non-matching. Those conditions are then counted as approved
			// in the final loop without calling Matches.
			for( int iCondition = 0; iCondition < nConditions; ++ iCondition )
			{
				if( positiveFilterFlags[ iCondition ] ){ continue; }
				condition2 = conditions[ iCondition ] as ValueFilterCondition;
				if( null == condition2 ){ continue; }
				if( condition2.ConstraintExpressionSet != null ){ continue; } // 制限式

				Entity.Attribute attribute = condition2.TargetProperty.Attribute;
				if( attribute == null ){ continue; }

				IKeyedEntry query2;
				switch( condition2.Operator ){
					case ConditionOper.NE:	// <> !=
						query2 = entity.CreateQuery( attribute, condition2.ConstraintValue );
						break;
					case ConditionOper.NotNull:
						query2 = entity.CreateQuery( attribute, null );
						break;
					default:
						continue;
				}

				if( query2 == null ){ continue; }
				if( nonMatchCount == null ){
					nonMatchCount = new byte[ allRecords.Count ];
				}
				conditionFilterFlags[ iCondition ] = true;

				List<EntityData> entityDataList = entity.Select( query2 );
				if( entityDataList != null ){
					foreach( EntityData p10 in entityDataList ){
						// Rows hit here fall out below. For example, a matchCount of 2 minus 1
						// gives 1, which is not 2, and a matchCount of 0 minus 1 wraps the byte to
						// 255, which is not 0.
						nonMatchCount[ p10.Ordinal ] ++;
					}
					// The capacity hint shrinks to the smallest number of rows left by any
					// exclusion.
					int numOfRest = allRecords.Count-entityDataList.Count;
					if( numOfRest < countFilters ){
						countFilters = numOfRest;
					}
				}
			}

			List<ContextData> recordList = new List<ContextData>( countFilters );

			int nRecord = matchCount.Length;
			lock( allRecords ){
				for( int i=0; i < nRecord; ++ i ){
					byte a = matchCount[ i ];
					if( nonMatchCount != null ){
						a -= nonMatchCount[ i ];
					}
					// Only rows that passed the index stages are evaluated against the conditions
					// individually.
					if( a == numOfMatchingEntities ){
						ContextData record = allRecords[ i ];
						ExpressionEvaluator eev = ExpressionEvaluator.Create( this, record, null );
						int nApprovals = 0;
						for( int j=0; j < nConditions; ++ j ){
							if( conditionFilterFlags[ j ] ){
								++ nApprovals;
							} else {
								if( ! positiveFilterFlags[ j ] && conditions[ j ].Matches( eev ) ){
									++ nApprovals;
								}
							}
						}
						// AND が真なら表示対象データ。
						if( nApprovals == nValidConditions ){
							recordList.Add( record );
						}
					}
				}
			}
			return recordList;
		}

		/// <summary>
		/// 期間ごとのレコードの生成
		/// </summary>
		internal void GenerateTimeRecords()
		{
			Context.DateTimeKeyInfo pr = new Context.DateTimeKeyInfo();
			pr.timeProperty = periodInfo.TimeProperty;
			// The period property is compared with the key property to decide how the existing
			// rows are looked up.
			pr.isDateTimeKey = GetKeyProperty() == pr.timeProperty;
			// 日付属性値がキーでないなら索引付けをする。
			if( ! pr.isDateTimeKey && pr.timeProperty != null ){
				// When the time property is not the key, an index is created on its attribute.
				entity.CreateIndex( pr.timeProperty.Attribute );
			}

			int compNum = periodInfo.Amount;
			Context.KeyState pi = new Context.KeyState();
			pi.keyInfo = pr;
			// For each of Amount periods, numbered 0, 1, 2 and so on, the start is computed. The
			// row is then looked up by that start date when time is the key, or by the sequence
			// number otherwise.
			for( pi.sequence = 0; pi.sequence < compNum; pi.sequence ++ ){
				Context.KeyAssigner pd = new Context.KeyAssigner();
				pd.state = pi;
				pd.start = periodInfo.AddPeriods( pd.state.sequence );

				ContextData rowTemp;
				if( pd.state.keyInfo.isDateTimeKey ){
					rowTemp = this[ pd.start ];   //日付がキー列
				} else {
					rowTemp = this[ pd.state.sequence ];	//キー値
				}

				RecordInitializer p = new RecordInitializer( pd.SetKey );
				// Missing periods are added through AddRecord, which goes through AddData and
				// throws if the context is grouped. Existing rows have their key reassigned by the
				// same initializer.
				if( rowTemp == null ){
					rowTemp = AddRecord( p );
				} else {
					p( rowTemp );
				}
			}

			Touch();
		}

		/// <summary>
		/// 絞り込み条件のリセット。
		/// </summary>
		public void ResetRecords()
		{
			ReleaseUserFilters();
		}
		internal void ResetFilters()
		{
			FilterCondition[] conditions = filterConditions.ToArray();
			foreach( FilterCondition condition in conditions ){
				// Conditions with Occasion None are relabelled ByUser. Conditions with other
				// occasions are left as they are.
				if( condition.Occation == FilterCondition.Occasion.None ){
					condition.Occation = FilterCondition.Occasion.ByUser;
				}
			}

			// Every pending binding is committed with IsEnabled false before the data is
			// regenerated.
			SetOrderDescending( false );

			GenerateData();
		}

		internal void SetOrderDescending( bool recalculateAllBlocks )
		{
			// Each pending insert gets IsEnabled set to the argument before CommitBindings, and
			// each pending delete before CommitSortBindings.
			foreach( PropertyBinding a in PendingInserts ){
				a.IsEnabled = recalculateAllBlocks;
			}
			CommitBindings();
			foreach( PropertyBinding a in PendingDeletes ){
				a.IsEnabled = recalculateAllBlocks;
			}
			CommitSortBindings();
		}

		internal void ReleaseUserFilters()
		{
			// Conditions added by the user, by commands or with no occasion are removed.
			// Conditions with any other occasion remain.
			RemoveConditionsByOccasion( FilterCondition.Occasion.ByUser );
			RemoveConditionsByOccasion( FilterCondition.Occasion.ByCommand );
			RemoveConditionsByOccasion( FilterCondition.Occasion.None );

			foreach( Relation relation in relations ){
				// ホームコンテキストが自分のリレーションならば、
				if( relation.HomeContext == this ){
					SelectRelation sRelation = relation as SelectRelation;
					if( sRelation != null ){
						// Select relations homed here lose their selection, unless their
						// conjunction mode is Link.
						if( sRelation.Conjunction != SelectRelation.ConjunctiveMode.Link ){
							sRelation.HasSelection = false;
						}
					}
				}
			}

			ResetBindings();
			ResetSortBindings();
			GenerateData();
		}

		/// <summary>
		/// 指定プロパティのユーザー編集可能な絞込み条件を除去します。
		/// </summary>
		/// <param name="property">比較条件における編集対象のプロパティ。</param>
		public void ReleaseUserFilters( Property property )
		{
			// Keeps the filters on other properties and the non-editable ones. Neither this method
			// nor SetFilterCondition calls Touch or GenerateData, so the caller has to trigger the
			// refresh.
			FilterCondition[] filters = filterConditions.ToArray();
			filterConditions.Clear();

			foreach( FilterCondition filter in filters ){
				if( property != filter.TargetProperty || !filter.IsUserEditable ){
					filterConditions.Add( filter );
				}
			}
		}
		internal void SetFilterCondition( Property property, string constString, ConditionOper oper )
		{

			FilterCondition[] filters = filterConditions.ToArray();
			filterConditions.Clear();

			foreach( FilterCondition filter in filters ){
				// An existing user-editable filter on the same property is dropped when its
				// operator is exclusive, when it equals the new operator, or when the new operator
				// cannot be combined. For example, an existing "= 5" is replaced by a new "= 7".
				if( property == filter.TargetProperty && filter.IsUserEditable ){
					ConditionOper filterOP = filter.Operator;
					if( FilterCondition.IsExclusiveOperator( filterOP ) ||
					    oper == filterOP || !FilterCondition.IsCombinableOperator( oper ) ){
						continue; // filter を廃棄する。
					}
				}
				filterConditions.Add( filter );
			}

			// The new condition is tagged ByCommand, so ReleaseUserFilters removes it again.
			FilterCondition filterNew = FilterCondition.Create( this, oper, FilterCondition.Occasion.ByCommand );

			filterNew.TargetProperty = property;
			filterNew.ConstraintString = constString;
			filterConditions.Add( filterNew );
		}

		internal void RemoveSortKey( Property p, bool asc )
		{
			PropertyBinding firstSortKey = FindBinding( activeBindings, p );
			if( null != firstSortKey ){
				// With asc true the binding is always removed. With asc false it is removed only
				// when its IsEnabled is false.
				if( asc || firstSortKey.IsEnabled == asc ){
					activeBindings.Remove( firstSortKey );
				}
			}
		}
		internal void RemoveGroupKey( Property p, bool asc )
		{
			// グループキーを探す。
			PropertyBinding groupKey = FindBinding( activeSortBindings, p );
			// 存在するキーについて、昇順/降順指定が一致したら、そのキーを除去する。
			if( null != groupKey && groupKey.IsEnabled == asc ){
				activeSortBindings.Remove( groupKey );
			}
		}

		/// <summary>
		/// 可視を更新
		/// </summary>
		[Obsolete( "Touch()" )]
		public void RefreshRecords()
		{ Touch(); }

		/// <summary>
		/// コンテキストの評価に影響のあるデータが変更されたことを記録します。
		/// </summary>
		public void Touch()
		{
			// NeedsRefresh compares this value with refreshStamp, and both come from
			// Startup.NextSequenceId.
			touchVersion = Startup.NextSequenceId;
		}

		/// <summary>
		/// 表示レコードを作り直す必要があるなら true を返します。
		/// </summary>
		internal bool NeedsRefresh
		{
			get{
				// For example, refreshStamp 40 and touchVersion 41 return true until
				// SetTargetRecords takes a newer stamp. The parent's extend counters and the
				// entity's ChangeVersion are compared against the stamp in the same way.
				if( refreshStamp < touchVersion ){
					return true;
				}
				if( parentContext != null ){
					if( refreshStamp < parentContext.ExtendInfo.MaxEntityCount ){ return true; }
					if( refreshStamp < parentContext.ExtendInfo.MaxRecordCount ){ return true; }
				}
				if( entity == null ){ return false; }
				return refreshStamp < entity.ChangeVersion;
			}
		}

		/// <summary>
		/// 選択条件のフィルタを通過したデータから、指定プロパティの重複のない値を並べて返します。
		/// </summary>
		/// <param name="field"></param>
		/// <returns></returns>
		internal object[] GetSortedValues( Property field )
		{
			// Uses the selection filter conditions rather than the relation ones, and filters over
			// allRecords.
			List<FilterCondition> fcc = GetSelectionFilterConditions();
			List<ContextData> src = ApplyFilters( fcc );
			// Ordering follows the string keys, not the values. For example, 10 comes before 9
			// because "10" sorts before "9".
			SortedList<string,object> list = new SortedList<string,object>( src.Count );

			foreach( ContextData row in src ){
				object value = row[ field ];
				if( value != null ){
					string key = Model.CastString( value );
					// Keys are trimmed strings, and blank strings are skipped. The first value
					// seen for each key is kept.
					key = key.Trim();
					if( key.Length > 0 && !list.ContainsKey(key) ){
						list.Add( key, value );
					}
				}
			}

			// 配列にして渡す
			object[] arr =new object[ list.Count ];
			int i = 0;
			foreach( object iter in list.Values ){
				arr[ i++ ] = iter;
			}
			return arr;
		}

		/// <summary>
		/// グループ化キーごとにレコードを集計し、グループレコードを作り直します。
		/// </summary>
		private void RebuildGroups()
		{
			// Sorting by the group keys first puts rows with equal keys next to each other.
			SortViewRecords( activeSortBindings );

			// Group records from the previous build are reused in order, and new ones are created
			// only when more groups exist.
			if( groupRecords == null ){ groupRecords = new List<ContextData>(); }
			List<ContextData> subList1 = new List<ContextData>();
			object[] accKeys1 = new object[ activeSortBindings.Count ];
			object[] accKeys2 = new object[ activeSortBindings.Count ];
			ContextData[] blockTargetList = groupRecords.ToArray();
			groupRecords.Clear();
			foreach( ContextData row in records ){
				// accKeys1 ends up holding the previous row's keys and accKeys2 the current row's
				// keys.
				for( int i=0; i < activeSortBindings.Count; i++ ){
					accKeys1[i] = accKeys2[i];
					accKeys2[i] = row[ activeSortBindings[i].Property ];
				}
				// グループキーが切り替わったか調べる
				for( int i=0; i < activeSortBindings.Count; i++ ){
					object key2 = accKeys2[i];
					object key1 = accKeys1[i];
					// A group ends when any key differs from the previous row's key. The first
					// row has no previous row and cannot close a group.
					if( subList1.Count > 0 && Model.EvaluateCondition( key2, key1, ConditionOper.NE, false ) ){
						int cnt = groupRecords.Count;
						ContextData node;
						if( cnt < blockTargetList.Length ){
							// 古いグループレコードを再利用する
							node = blockTargetList[ cnt ];
						} else {
							// もう足りないので新規に用意
							node = CreateData();
						}
						// RowKey is set to the number of rows in the finished group. For example,
						// keys A, A, B give a group A with RowKey 2 and a group B with RowKey 1.
						node.RowKey = subList1.Count;
						AggregateRecords( node, subList1 );
						groupRecords.Add( node );
						subList1.Clear();
						break;
					}
				}
				// The current row opens a new group or extends the current one. The leftover group
				// is closed after the loop.
				subList1.Add( row );
			}
			if( subList1.Count != 0 ){
				int cnt = groupRecords.Count;
				ContextData node;
				if( cnt < blockTargetList.Length ){
					node= blockTargetList[ cnt ];
				} else {
					node = CreateData();
				}

				node.RowKey = subList1.Count;
				AggregateRecords( node, subList1 );
				groupRecords.Add( node );
			}

			// The view now shows the group records instead of the detail rows.
			ApplyViewRecords( groupRecords );


			// 平均値の集計
			foreach( Context.Property block in properties ){
				if( block.Alignment == AggregateCalculator.AggregateKind.Average ){
					for( int i=0; i < groupRecords.Count; i ++ ){
						ContextData record = groupRecords[ i ];
						decimal val;
						decimal denom;
						// Average properties divide the aggregated value by record.GetKeyValue().
						// RowKey was set to the group's row count above.
						if( Model.TryCastDecimal( record[block], out val ) &&
								Model.TryCastDecimal( record.GetKeyValue(), out denom ) ){
							record[ block ] = val / denom;
						}
					}
				}
			}
		}

		/// <summary>
		/// データを読み直し、コンテキストを作り直します。
		/// </summary>
		public void Apply()
		{
			// データベースを作り直す
			ReloadRecords();

			// 表示を作り直す
			SelectedRecord = null;

			// Reload and deselection come before MakeContextClass.
			MakeContextClass();
		}

		/// <summary>
		/// 表示レコードを並べ替えます。
		/// </summary>
		/// <param name="compMethod"></param>
		private void SortViewRecords( List<PropertyBinding> compMethod )
		{
			// 並べ替えを行う。
			int nDatas = records.Count;
			// With no bindings and no sortProperty, the order and the ViewIndex values are left
			// untouched.
			if( nDatas == 0 ){
				return;
			} else if( compMethod.Count > 0 ){
				// List.Sort is not stable, so records that compare equal may change their relative
				// order between rebuilds.
				records.Sort( CreateComparer( compMethod ) );
			} else if( sortProperty != null ){
				records.Sort( new ContextDataTreeComparer( ContextDataRowNoComparer.Instance, this, sortProperty ) );
			} else {
				return;
			}

			// 並び順を記入する。
			for( int i=0; i<nDatas; i++ ){
				// ViewIndex is renumbered because sorting moved the records.
				records[ i ].ViewIndex = i;
			}
		}
		private IComparer<ContextData> CreateComparer( List<PropertyBinding> compMethod )
		{
			// When sortProperty is set, the binding comparer is wrapped in a tree comparer on that
			// property.
			if( null == sortProperty ){
				return new ContextDataComparer( compMethod );
			} else {
				return new ContextDataTreeComparer( new ContextDataComparer( compMethod ), this, sortProperty );
			}
		}


		//============================================================
		# region 役割定義・属性定義
		/// <summary>
		/// 役割プロパティを作る。
		/// </summary>
		/// <returns></returns>
		public Property CreateProperty()
		{
			// The property is tied to this context but not registered. AddProperty does the
			// registering.
			return new Property( this );
		}

		/// <summary>
		/// 指定された id の役割を持つ役割プロパティを作る。
		/// </summary>
		/// <returns></returns>
		public Property CreateProperty( string id )
		{
			// The id is made unique among the properties, while the display name keeps the
			// requested text.
			string fixedId = GetUniquePropertyId( id );

			Property property = CreateProperty();
			property.Id = fixedId;
			property.DisplayName = id;
			return property;
		}

		/// <summary>
		/// 新しい役割プロパティを作って登録する。Id は呼び出し側が設定する。
		/// </summary>
		public Property AddProperty()
		{
			return AddProperty( CreateProperty() );
		}

		/// <summary>
		/// コンテキストに役割を登録する。
		/// </summary>
		public Property AddProperty( Property property )
		{
			properties.Add( property );
			// A QueryView context adds the property to its layout host and lays the items out
			// again. A Connect context dereferences connection without a null check, so connection
			// must already be set.
			if( UseType.QueryView == useType ){
				// H:Query
				commandButtonHost.AddProperty( property );
				commandButtonHost.LayoutItems( null );
			} else if( useType == UseType.Connect ){
				// H:Connect
				property.EnsureMapping();
				if( null!=connection.Persistence ){
					connection.Persistence.ApplyKeyMapping( property );
				}
			}
			return property;
		}

		/// <summary>
		/// 指定された値型の属性を新規に作り、それに接続する役割プロパティを登録する。
		/// </summary>
		public Property AddProperty( string id, Model.DataTypes dataType )
		{
			Property property = CreateProperty( id );
			property.DataType = dataType;
			// The new attribute receives the requested id, while the property gets the unique id
			// from CreateProperty. Both share the data type.
			Entity.Attribute attribute = entity.AddAttribute( id );
			attribute.DataType = dataType;
			property.Attribute =attribute;
			property.SetDefaultStyle();

			AddProperty( property );
			return property;
		}

		/// <summary>
		/// 既にある属性に接続する役割プロパティを作る。
		/// </summary>
		public Property AddProperty( Entity.Attribute attribute )
		{
			return AddProperty( attribute.Id, attribute );
		}
		#endregion
	}	// class Context
}
