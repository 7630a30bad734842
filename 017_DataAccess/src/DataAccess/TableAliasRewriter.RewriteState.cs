using MelmeTro;

using MelmeTro.core;
using MelmeTro.core.j2cs;
using EvdeFen.Sql;
namespace DataAccess
{
	internal sealed partial class TableAliasRewriter
	{
        internal struct RewriteState
        {
            internal SqlTable Table;
            internal JavaArrayList<MIRORELItem> Rows;
            internal JavaHashtable Lookup;
        }
	}
}
