/*
 * Registers the query normalizer's resource resolver once for the type, in a static constructor
 * that runs before first use, then sends every pushed result set down the query path.
 */
using EvdeFen.Sql;
using MelmeTro.core;

namespace DataAccess
{

internal sealed class QueryPseudoTable : PseudoTableCore
{
    static QueryPseudoTable()
    {
        QueryNormalizer2.RegisterResourceResolver();
    }

    protected internal override void PushResultSet(IResultSet rs)
    {
        PushQueryResultSet(rs);
    }

    internal sealed class ParseState
    {
        internal int Count;
        internal bool IsComplete;
        internal ByteBuffer6 Cursor;
    }
}
}
