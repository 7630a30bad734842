/*
 * Adapts a MelmeTro.core.QueryResultSet to the EvdeFen.Sql.IResultSet interface by forwarding each
 * call to the wrapped result set, casting only in the metadata paths; it also declares an empty
 * exception type.
 */
using System;
using System.Windows.Forms;

namespace DataAccess
{
    internal sealed class ResultSetAdapter : EvdeFen.Sql.IResultSet
    {
        /// <summary>
        /// Stored as given; every member dereferences it, so a null argument fails only at the
        /// first call.
        /// </summary>
        public ResultSetAdapter(MelmeTro.core.QueryResultSet resultSet)
        {
            this.resultSet = resultSet;
        }

        public bool Previous()
        {
            bool moved = this.resultSet.Previous();
            return moved;
        }

        public bool Next()
        {
            bool moved = this.resultSet.Next();
            return moved;
        }

        public bool Absolute(int row)
        {
            bool moved = this.resultSet.Absolute(row);
            return moved;
        }

        public void Close()
        {
            this.resultSet.Close();
        }


        public EvdeFen.Sql.ColumnInfo[] GetMetadata()
        {
            object metadata = this.resultSet.GetMetadata();
            // Throws InvalidCastException unless the wrapped metadata is actually a ColumnInfo
            // array.
            return (EvdeFen.Sql.ColumnInfo[])metadata;
        }

        public object GetValue(int column)
        {
            // The column index is used directly as the metadata index, so it must be within
            // bounds; metadata is fetched again on each call.
            EvdeFen.Sql.IExtraInfo info = this.resultSet.GetMetadata()[column];
            // The column's declared data type selects the conversion in the two-argument overload.
            object value = this.GetValue(column, ((EvdeFen.Sql.ColumnInfo)info).GetDataType());
            return value;
        }

        public object GetValue(int column, int dataType)
        {
            object value;
            value = this.resultSet.GetValue(column, dataType);
            return value;
        }

        public int GetColumnCount()
        {
            int count = this.resultSet.GetColumnCount();
            return count;
        }

        public int GetRowsAffected()
        {
            int rows;
            rows = this.resultSet.GetRowsAffected();
            return rows;
        }

        public void AddNextPageWatcher(EvdeFen.Sql.INextPageWatcher watcher)
        {
            this.resultSet.AddNextPageWatcher(watcher);
        }

        private MelmeTro.core.QueryResultSet resultSet;
    }

    /// <summary>
    /// Declares no members, so only the parameterless constructor exists.
    /// </summary>
    internal sealed class StartupException : Exception
    {

    }

}
