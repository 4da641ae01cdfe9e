/*
 * Base class for aggregating the values of one group. Create picks the subclass from the aggregate
 * kind. Callers then pass each value, with its record, to Aggregate, which returns the running
 * result. The two kinds that pick the first or last record with a value go to FirstLastAggregator,
 * which chooses by record position. Every other kind goes to ArithmeticAggregator, which folds
 * each value through AggregateCalculator.
 */
namespace TalroRix.Contexer
{
    /// <summary>
    /// 集合値計算を表します。
    /// </summary>
    ///
    internal abstract class Aggregator
    {
        /// <summary>
        /// 集合の方法を取得します。
        /// </summary>
        ///
        protected AggregateCalculator.AggregateKind aggregateKind;

        /// <summary>
        /// コンストラクタ。
        /// </summary>
        ///
        protected Aggregator(AggregateCalculator.AggregateKind aggregateKind)
        {
            this.aggregateKind = aggregateKind;
        }

        /// <summary>
        /// インスタンスを生成します。
        /// </summary>
        ///
        internal static Aggregator Create(AggregateCalculator.AggregateKind aggregateKind, Context.Property property, Model.DataTypes dataType, object initialValue)
        {
            // Only these two kinds choose by record order. The property is kept so the chosen
            // record's own value can be read; dataType and initialValue are not passed on this
            // path.
            if (aggregateKind == AggregateCalculator.AggregateKind.LAST_HAS_VALUE_STRICT || aggregateKind == AggregateCalculator.AggregateKind.FIRST_HAS_VALUE)
            {
                return new FirstLastAggregator(aggregateKind, property);
            }

            return new ArithmeticAggregator(aggregateKind, dataType, initialValue);
        }

        /// <summary>
        /// 値を集計します。
        /// </summary>
        ///
        internal abstract object Aggregate(object value, ContextData record);
    }
}
