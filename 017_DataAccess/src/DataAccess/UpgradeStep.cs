using System;
using System.Data;
using MelmeTro.core;
using MelmeTro.core.j2cs;
using EvdeFen.Sql;

namespace DataAccess
{
	internal abstract class UpgradeStep
	{
		internal SqlTable statusTable;

		internal CacheOptions cacheOptions;

		internal EvdeFenConnection upgradeConnection;

		internal EvdeFen.Sql.IDataAccess upgradeDataAccess;

		internal SqlTable targetTable;

		internal EvdeFenConnection sourceConnection;

		internal EvdeFen.Sql.IDataAccess dataAccess;

		internal CacheOptions activeOptions;

		/// <summary>Checks whether this version is the current layout of the status table.</summary>
		public abstract bool IsCurrent();

		/// <summary>
		/// Checks whether the columns of a table match the layout handled by this version.
		/// </summary>
		/// <param name="columns">The columns of the table.</param>
		public abstract bool ColumnsMatch(ColumnInfo[] columns);

		/// <summary>Binds this version to a table of the specified data access.</summary>
		public abstract UpgradeStep Bind(EvdeFenConnection conn, EvdeFen.Sql.IDataAccess dataAccess, SqlTable table, CacheOptions options);

		public abstract object ReadField(string name, ExpressionContext context);

		/// <summary>
		/// Called once on a newly bound current version before its first Apply.
		/// </summary>
		public virtual void Begin()
		{
		}

		/// <summary>Called when this version is no longer used.</summary>
		public virtual void Finish()
		{
		}

		/// <summary>Reads the entry corresponding to the specified replicate statement.</summary>
		/// <param name="stmt">The statement provides all replicate info.</param>
		/// <param name="sourceKey">The source key of the data.</param>
		/// <param name="destinationKey">The destination key of the data.</param>
		/// <returns>A representive unit, or null if there is none.</returns>
		public virtual ExpressionContext Replicate(SqlReplicateStatement stmt, string sourceKey, string destinationKey)
		{
			// The default reports no pending entry, so a version that does not override this never
			// carries anything forward.
			return null;
		}

		/// <summary>Writes the entry of the specified unit.</summary>
		/// <param name="statusUnit">The unit that contains all necessary information.</param>
		public virtual void Apply(ExpressionContext statusUnit)
		{
		}

		/// <summary>Reverts the entry of the specified unit.</summary>
		/// <param name="statusUnit">The unit that contains all necessary information.</param>
		public virtual void Revert(ExpressionContext statusUnit)
		{
		}

		/// <summary>Checks whether both column arrays hold the same column names.</summary>
		/// <param name="a">The first columns.</param>
		/// <param name="b">The second columns.</param>
		/// <returns>True if both have the same length and every column of <paramref name="b" /> exists in <paramref name="a" />.</returns>
		protected internal static bool ColumnsEqual(ColumnInfo[] a, ColumnInfo[] b)
		{
			MelmeTro.core.ItemCollectionBase<ColumnInfo> columnNames;
			int i;
			bool result;
			// Differing lengths fail at once; with equal lengths, every name in b must exist in a,
			// so column order does not matter.
			if (a.Length != b.Length)
			{
				result = false;
			}
			else
			{
				columnNames = new ColumnCollection(a);
				result = true;
				for (i = 0; i < a.Length; i++)
				{
					if (!((ColumnCollection)columnNames).Exists(b[i].GetColumnName()))
					{
						result = false;
						break;
					}
				}
			}
			return result;
		}

		/// <summary>Construct table key from column array(in order).</summary>
		/// <param name="a">The columns of the key.</param>
		/// <returns>The joined column names.</returns>
		protected internal static string BuildColumnKey(ColumnInfo[] @a)
		{
			ByteBuffer buf = new ByteBuffer();
			for (int i = 0; i < a.Length; i++)
			{
				// The separator goes only between names, so one column gives its bare name and an
				// empty array gives an empty key.
				if (buf.Length > 0)
				{
					buf.Append(ResponseParser.DecodeStringAlternate(6, 333517656, '\u0089'));
				}
				buf.Append(a[i].GetColumnName());
			}
			return ValueConverter.GetValueOr<object>(buf, 655, 'ʸ') as string;
		}

		/// <summary>Get the values of the single row of a sql query.</summary>
		/// <returns>The row values, or null if the query returns no row.</returns>
		protected internal static object[] QueryValues(EvdeFen.Sql.IDataAccess dataAccess, string sql, QueryParameterCollection sqlArgs)
		{
			object rs = null;
			object[] result;
			int n;
			try
			{
				// The result is typed as object so the finally block can close it only when the
				// query returned an IResultSet.
				rs = dataAccess.ExecuteQuery(new SQLQuery(SqlParser.Parse(sql), 1), sqlArgs, 0);
				if (!((IResultSet)rs).Next())
				{
					return null;
				}
				object[] resultBuf = new object[((IResultSet)rs).GetMetadata().Length];
				for (n = 0; n < resultBuf.Length; n++)
					resultBuf[n] = ((IResultSet)rs).GetValue(n);
				// A second row is an error rather than being ignored, so callers can rely on the
				// key picking out one entry at most.
				if (((IResultSet)rs).Next())
				{
					throw new Exception("Result set has more than one rows.");
				}
				result = resultBuf;
			}
			finally
			{
				// Closing errors are swallowed so they never hide an exception raised while
				// reading the row.
				if (rs as IResultSet != null)
				{
					try
					{
						((IResultSet)rs).Close();
					}
					catch (Exception)
					{
					}
				}
			}
			return result;
		}

		internal sealed class SourceMapHolder
		{
			internal JavaTreeMap<string, execmodel.ISourceList> sourceMap;
		}

		internal sealed class KeyBufferHolder
		{
			internal HandleRecord keyType;

			internal byte[] keyBytes;
		}
	}
}
