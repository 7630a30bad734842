namespace MelmeTro.core
{
    /*
     * Count the number of rows
     */
    public interface IResultSetMeasurer
    {
        /// <summary>
        /// Total number of rows in the result set.
        /// </summary>
        int GetTotalRows();
    }
}
