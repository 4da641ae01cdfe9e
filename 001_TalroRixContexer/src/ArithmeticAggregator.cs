/*
 * Keeps a running value that starts at the given initial value. Each Aggregate call replaces it
 * with AggregateCalculator.ApplyAggregate applied to the running value, the new value, the kind
 * and the data type; the record argument is not used.
 */
namespace TalroRix.Contexer
{
    /// <summary>
    /// 集合値計算を表します。
    /// </summary>
    ///
    internal class ArithmeticAggregator : Aggregator
    {
        /// <summary>
        /// 集計中の値を取得します。
        /// </summary>
        ///
        private object accumulatedValue;

        /// <summary>
        /// データ型を取得します。
        /// </summary>
        ///
        private Model.DataTypes dataType;

        /// <summary>
        /// コンストラクタ。
        /// </summary>
        ///
        public ArithmeticAggregator(AggregateCalculator.AggregateKind aggregateKind, Model.DataTypes dataType, object initialValue)
            : base(aggregateKind)
        {
            accumulatedValue = initialValue;
            this.dataType = dataType;
        }

        /// <summary>
        /// 値を集計します。
        /// </summary>
        ///
        internal override object Aggregate(object value, ContextData record)
        {
            // The result is stored back so the next call continues from it, so one instance
            // carries the state of one group, and feeding two groups into it would mix their
            // results.
            accumulatedValue = AggregateCalculator.ApplyAggregate(accumulatedValue, value, aggregateKind, dataType, false);
            return accumulatedValue;
        }
    }
}
