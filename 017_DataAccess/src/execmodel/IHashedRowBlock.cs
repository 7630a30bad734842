namespace execmodel
{
    /**
     * Java like interface provides methods for using multiple rows as one row with using hash value.
     */
    public interface IHashedRowBlock : IRow
    {
        /// <summary>
        /// Several rows stored as one row under one hash; reset before enumerating them.
        /// </summary>
        void ResetEnumerator();
        IRow GetNextRow();
        void AppendNextRow(IRow row);
        /// <summary>
        /// The hash code that groups the rows in this block.
        /// </summary>
        int GetHashCode();
    }
}
