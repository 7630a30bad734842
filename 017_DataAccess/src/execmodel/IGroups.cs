namespace execmodel
{
    /**
     * Java like interface provides methods for save value in GROUP BY grouping.
     */
    public interface IGroups : ISortedRows<IGroupKey, IGroupValue>
    {
        /// <summary>
        /// Stores a group's value under its key.
        /// </summary>
        void PutGroupValue(IGroupKey key, IGroupValue value);
        IGroupValue GetGroupValue(IGroupKey key);
        bool IsEmpty();
        /// <summary>
        /// The expired list gives the keys whose groups are to be cleared.
        /// </summary>
        void Clear(MelmeTro.core.j2cs.JavaArrayList<IGroupKey> expired);
    }
}
