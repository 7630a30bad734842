/*
 * Row-by-row result: MoveNext advances, GetValue reads a column by index, and table name, column
 * info and Close round it out.
 */
using EvdeFen.Sql;
using MelmeTro.core.j2cs;

namespace MelmeTro.core
{
    public interface ITDSResult
    {
        bool MoveNext();
        object GetValue(int index);
        SqlTable GetTableName();
        TDSFieldInfo[] GetColumns();
        void Close();
    }
}
