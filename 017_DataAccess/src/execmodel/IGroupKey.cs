using EvdeFen.Sql;
using MelmeTro.core.j2cs;

namespace execmodel
{
    /**
     * Java like interface provides key methods for an optimized GROUP BY processing.
     */
    public interface IGroupKey : ISortedKey
    {
        /// <summary>
        /// Says whether this key partitions the grouping.
        /// </summary>
        bool IsPartitioning();
        /// <summary>
        /// Returns the overlapped key; the first flag chooses which of the two.
        /// </summary>
        IGroupKey GetOverlapped(bool first);
    }
}
