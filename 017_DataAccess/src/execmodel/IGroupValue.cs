using EvdeFen.Sql;

namespace execmodel
{
    /**
     * Java like interface provides methods for handling group's context.
     */
    public interface IGroupValue : IRow
    {
        /// <summary>
        /// A group's context; once set inactive it is no longer active.
        /// </summary>
        bool IsActive();
        void SetInactive();
        IGroupKey ParentKey();
    }
}
