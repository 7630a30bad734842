/*
 * Prepares queries for the passthrough handler. If the connection uses query passthrough, nothing
 * is prepared. Otherwise parameters are resolved, the query is normalized and the target table is
 * fetched, and no insert source is ever reported.
 */
using EvdeFen.Sql;
using MelmeTro;
using MelmeTro.core;

namespace DataAccess { 
	internal sealed class PassthroughQueryHandler : SqlQueryExecutor
	{
		static PassthroughQueryHandler()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}

		public PassthroughQueryHandler()
		{
		}

		protected internal override void OnPrepare()
		{
			if (_dataConnection.GetQueryPassthrough())
			{
				return;
			}
			ResolveParametersValue();
			if (!NormalizeQuery())
			{
				return;
			}
			_table = GetTable();
		}

		protected internal override bool HasInsertSource()
		{
			return false;
		}

		/// <summary>
		/// Formats the byte with the given format string only when keyB XOR keyA equals 55; any
		/// other key pair returns null.
		/// </summary>
		internal static string FormatValue<T0>(ref byte value, T0 format, int keyA, char keyB) where T0 : class
		{
			if ((keyB ^ keyA) - 55 == 0)
			{
				return value.ToString((string)(object)format);
			}
			return null;
		}
	}


}
