/*
 * Aggregates records by keeping one selected record: the one with the lowest ViewIndex, or the
 * highest for LAST_HAS_VALUE_STRICT. Each Aggregate call updates the selection and returns the
 * value for it, so the return from the last call is the result.
 */
namespace TalroRix.Contexer
{
    /// <summary>
    /// 集合 (先頭値または最終値) を表します。
    /// </summary>
    ///
    internal class FirstLastAggregator : Aggregator
    {
        /// <summary>
        /// Property を取得します。
        /// </summary>
        ///
        protected Context.Property targetProperty;

        /// <summary>
        /// コンストラクタ。
        /// </summary>
        ///
        public FirstLastAggregator(AggregateCalculator.AggregateKind aggregateKind, Context.Property property)
            : base(aggregateKind)
        {
            targetProperty = property;
        }

        /// <summary>
        /// 値を集計します。
        /// </summary>
        ///
        internal override object Aggregate(object value, ContextData record)
        {
            if (selectedRecord == null)
            {
                // The first record seen is selected, whatever its ViewIndex.
                selectedRecord = record;
            }
            else
            {
                switch (aggregateKind)
                {
                    case AggregateCalculator.AggregateKind.LAST_HAS_VALUE_STRICT:
                        // Only a strictly higher ViewIndex replaces the selection, so on equal
                        // indexes the record seen first stays selected.
                        if (record.ViewIndex <= selectedRecord.ViewIndex)
                        {
                            break;
                        }

                        selectedRecord = record;
                        break;

                    case AggregateCalculator.AggregateKind.FIRST_HAS_VALUE:
                    default:
                        // Every other kind keeps the lowest ViewIndex, again keeping the earlier
                        // record on ties.
                        if (record.ViewIndex < selectedRecord.ViewIndex)
                        {
                            selectedRecord = record;
                        }

                        break;
                }
            }

            // Without a target property, the value passed to this call is returned as is,
            // whichever record is selected.
            currentValue = targetProperty != null ? selectedRecord[targetProperty] : value;
            return currentValue;
        }

        /// <summary>
        /// 現在の値を取得します。
        /// </summary>
        ///
        private object currentValue;

        /// <summary>
        /// 選択されたレコードを取得します。
        /// </summary>
        ///
        private ContextData selectedRecord = null;
    }
}
