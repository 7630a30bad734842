    using System;
    using System.Collections.Generic;
    using EvdeFen.Sql;
    using MelmeTro.core;
namespace DataAccess
{
	internal sealed partial class ColumnNormalizer2
	{
        internal sealed class NormalizeContext
        {
            internal bool HasJoin;

            internal bool HasWhere;

            internal bool HasGroupBy;

            internal bool HasOrderBy;

            internal bool HasLimit;

            internal bool IsAggregate;

            internal string TableName;

            internal BufferedTransport Projection;

            internal string[] Aliases;

            internal string[] Keys;

            internal bool IsOuter;

            internal bool IsCached;

            internal string SchemaName;

            internal string Prefix;

            internal string Suffix;

            internal bool IsNullable;

            internal bool IsUnique;

            internal string DefaultValue;

            internal SettingsLoader Ordering;

            internal PatternMatcher3 Grouping;

            internal int Offset;

            internal int Limit;

            internal PatternMatcher3 Having;

            internal PatternMatcher3 Filter;

            internal DirListingRequest Source;

            internal ItemList Target;

            internal bool IsReversed;

            internal int Depth;

            internal bool IsLocked;

            internal bool IsSorted;

            internal string Alias;

            internal string Comment;

            internal int Position;
        }
	}
}
