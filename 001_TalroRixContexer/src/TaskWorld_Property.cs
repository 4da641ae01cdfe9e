/*
 * Runs compiled expressions against a context or a record. The abstract base provides value
 * lookups that subclasses override, and Evaluate runs an ExpressionSet and coerces the result to
 * the set's data type. The static Create returns a record-bound evaluator or a context-only one,
 * depending on whether a record is present. RecordIndexEvaluator reads its key and property values
 * at one index of its record.
 */
using System;


namespace TalroRix.Contexer
{
    /// <summary>
    /// 式を評価するための基底クラス
    /// </summary>
    internal abstract class ExpressionEvaluator : EvalBase
    {
        private TaskWorld _taskWorld;

        public abstract Project CurrentProject
        {
            get;
        }

        #region コンストラクタ
        protected ExpressionEvaluator(TaskWorld taskWorld)
        {
            _taskWorld = taskWorld;
        }
        #endregion

        public TaskWorld TaskWorld
        {
            get { return this._taskWorld; }
        }

        /// <summary>
        /// The base lookups return null. Subclasses supply the context, record, key and property
        /// values that compiled expressions read.
        /// </summary>
        public virtual Context CurrentContext
        {
            get { return null; }
        }

        public virtual ContextData CurrentRecord
        {
            get { return null; }
        }

        internal virtual object GetKeyValue()
        {
            return null;
        }

        internal virtual object GetPropertyValue(Context.Property property)
        {
            return null;
        }

        /// <summary>
        /// 式を評価する。
        /// </summary>
        /// <param name="set">評価する演算式</param>
        /// <param name="value">評価結果</param>
        /// <returns>正常終了時はtrue。異常終了時はFalse</returns>
        internal bool TryEvaluate(ExpressionSet set, out object value)
        {
            CellValue result = this.Evaluate(set);
            value = result.Value;
            return result.Succeeded;
        }


		internal CellValue Evaluate(ExpressionSet set)
		{
			Model.DataTypes type = set.DataType;
			// Resolve is tried only when nothing is compiled yet. If Resolve fails but left a
			// compiled form, that form is run without the catch or the type conversion below.
			// Otherwise a value built from the data type alone is returned.
			if (set.Compiled == null && !set.Resolve())
			{
				if (set.Compiled != null)
				{
					return set.Compiled.Evaluate(this, type);
				}
				return CellValue.FromDataType(type);
			}

			CellValue result;
			try
			{
				result = set.Compiled.Evaluate(this, type);
			}
			catch (Exception ex)
			{
				// An exception thrown while evaluating is returned as an error value with code
				// CTC-12X and the exception message, instead of being thrown to the caller.
				return CellValue.FromError("CTC-12X", ex.Message, set.Compiled);
			}
			// A result of the wrong type is converted in place to the declared data type.
			if (!Model.IsValueOfType(result.Value, type))
			{
				//できないときはデフォルト値を入れる
				result.ConvertTo(type);
			}
			return result;
		}


		internal static ExpressionEvaluator Create(Context context, TaskWorld worldParent)
		{
			// Uses the context's selected record. When no record is selected, a context-only
			// evaluator is created.
			return Create(context, context.SelectedRecord, worldParent);
		}

		/// <summary>
		/// PanelContextから作る
		/// </summary>
		/// <param name="context"></param>
		/// <param name="record"></param>
		/// <param name="worldParent"></param>
		/// <returns></returns>
		internal static ExpressionEvaluator Create(Context context, ContextData record, TaskWorld worldParent)
		{
			if (null == record)
			{
				return new ContextEvalContext(context, worldParent);
			}
			else
			{
				return new RecordEvalContext(context, record, worldParent);
			}
		}
	}

	/// <summary>
	/// ターゲットレコード特定の場合
	/// </summary>
	internal class RecordIndexEvaluator : RecordEvalContext
	{
		internal readonly int recordIndex;

		internal RecordIndexEvaluator(Context context, ContextData record, int recordIndex, TaskWorld parent)
			: base(context, record, parent)
		{
			this.recordIndex = recordIndex;
		}

		internal override object GetKeyValue()
		{
			// The key comes from the axis record at recordIndex. When there is no such record,
			// null is returned.
			ContextData axisRecord = record.GetAxisRecord(recordIndex, false);
			if (null == axisRecord)
			{
				return null;
			}
			return axisRecord.GetKeyValue();
		}

		internal override object GetPropertyValue(Context.Property property)
		{
			// Property values are read at recordIndex rather than from the record's default
			// position.
			return record[property, recordIndex];
		}
	}
}
