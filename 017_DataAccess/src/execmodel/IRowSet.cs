/*
 * Exposes a set of rows as a Java-style array list.
 */
using MelmeTro.core.j2cs;

namespace execmodel
{
    public interface IRowSet
    {
        JavaArrayList<IRow> Rows();
    }
}
