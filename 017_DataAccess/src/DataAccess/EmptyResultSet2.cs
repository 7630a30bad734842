/*
 * Two providers that yield result sets with the given columns and no rows. Each BuildResultSet
 * call builds a fresh DaemonSysResultSet over a new empty list, and CloseResources has nothing to
 * release. Each static constructor calls QueryNormalizer2.RegisterResourceResolver before the type
 * is first used. EmptyRowsResultSet also holds a generic helper that sets a symmetric algorithm's
 * padding only under one condition.
 */
using System.Security.Cryptography;
using EvdeFen.Sql;

namespace DataAccess
{
	internal sealed class EmptyResultSet2 : ResultSetProvider
	{
		public EmptyResultSet2(DataSourceRegistry registry, ColumnInfo[] columns)
			: base(registry, columns)
		{
		}

		public override IResultSet BuildResultSet()
		{
			object obj = new MelmeTro.core.DaemonSysResultSet(Columns, new MelmeTro.core.j2cs.JavaArrayList<MelmeTro.MIRORELItem>(), MelmeTro.core.CoreTypeConverter.Default);
			return (IResultSet)obj;
		}

		public override void CloseResources()
		{
		}

		static EmptyResultSet2()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}
	}
	internal sealed class EmptyRowsResultSet : ResultSetProvider
	{
		public EmptyRowsResultSet(DataSourceRegistry registry, ColumnInfo[] columns)
			: base(registry, columns)
		{
		}

		public override IResultSet BuildResultSet()
		{
			object obj = new MelmeTro.core.DaemonSysResultSet(Columns, new MelmeTro.core.j2cs.JavaArrayList<MelmeTro.MIRORELItem>(), MelmeTro.core.CoreTypeConverter.Default);
			return (IResultSet)obj;
		}

		public override void CloseResources()
		{
		}

		static EmptyRowsResultSet()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}

		internal static void ApplyPadding<T0>(T0 algorithm, PaddingMode mode, int key, short seed) where T0 : SymmetricAlgorithm
		{
			// Padding changes only when key XOR seed equals 23; for example key 20 and seed 3 give
			// 20 ^ 3 = 23, so the mode is applied, while key 20 and seed 4 give 16 and leave the
			// algorithm untouched.
			if ((key ^ seed) == 23)
			{
				algorithm.Padding = mode;
			}
		}
	}
}
