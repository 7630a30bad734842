using System;
using EvdeFen.Sql;
using MelmeTro.core;
namespace DataAccess
{
	internal sealed partial class ColumnNullCheckRewriter
	{
    internal sealed class ColumnInfo2
    {
        internal string Name;
        internal string Alias;
        internal MIRORELByteBuffer Buffer;
        internal string Prefix;
    }

    internal sealed class RewriteContext
    {
        internal BlockCipher Primary;
        internal HashState2 Secondary;
    }
	}
}
