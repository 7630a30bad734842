using EvdeFen.Sql;
using MelmeTro.core;
using MelmeTro.core.j2cs;
using System;
using System.Collections.Generic;
namespace DataAccess
{
	internal sealed partial class QueryNormalizer3
	{
        internal sealed class AliasedSource {
            internal string Name;
            internal string Alias;
            internal ISessionHost Source;
        }
	}
}
