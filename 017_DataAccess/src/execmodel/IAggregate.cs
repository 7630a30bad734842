using EvdeFen.Sql;
using MelmeTro.core.j2cs;

namespace execmodel
{
    /**
     * Java like interface provides methods for aggregation value.
     */
    public interface IAggregate : IOperand
    {
        /// <summary>
        /// Binds the aggregate to one slot of the accumulating row; forceZeroCounter controls
        /// whether the counter starts at zero.
        /// </summary>
        void SetAccumulator(IRow accumulatingRow, int accumulatorPosition, bool forceZeroCounter);
        /// <summary>
        /// Average and count are singled out because their results are built differently from other
        /// aggregates.
        /// </summary>
        bool IsAvg();
        bool IsCount();
        IRow GetAggregateContext();
    }
}
