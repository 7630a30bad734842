/*
 * Resolves an operation name to a method target. Known operations, looked up by their invariant
 * upper-case name, become a MethodResolver for their Type, and any other name goes to the fallback
 * resolver given at construction.
 */
using System;
using System.Data.Common;
using MelmeTro;

namespace DataAccess
{
	internal sealed class OperationResolver : IQueryDispatcher
	{
		static OperationResolver()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}

		public OperationResolver(IQueryResolver A_0, MIRORELKnownOperations A_1)
		{
			// fallback is created by its field initializer, so its Sink can be set here.
			this.fallback.Sink = A_0;
			this.operations = A_1;
		}

		public void Dispatch(string A_0, string A_1, string A_2)
		{
		}

		public MethodResolver DispatchWithIndex(string A_0, int A_1)
		{
			MethodResolver result;
			Type operation = null;
			// Without a known-operations table, every name goes to the fallback.
			if (this.operations != null)
			{
				operation = this.operations.GetOperation(MelmeTro.core.Utilities.ToUpperCaseInvariant(A_0)) as Type;
			}
			if (operation != null)
			{
				result = new MethodResolver
				{
					TargetType = operation
				};
			}
			else
			{
				result = this.fallback.Sink.ResolveWithIndex(A_0, A_1);
			}
			return result;
		}

		private MIRORELKnownOperations operations;
		private DirectoryListingReader.ValueHolder fallback = new DirectoryListingReader.ValueHolder();

		internal sealed class TableCollectionHolder
		{
			internal EvdeFen.Sql.SqlCollection<EvdeFen.Sql.SqlTable> Tables;
		}

		/// <summary>
		/// Reads column A_1 only when A_2 XOR A_3 equals 47, as with 40 and 7, and otherwise
		/// returns zero.
		/// </summary>
		internal static decimal ReadDecimal<T0>(T0 A_0, int A_1, short A_2, short A_3) where T0 : DbDataReader
		{
			decimal result;
			if ((A_3 ^ A_2) - 47 == 0)
			{
				result = A_0.GetDecimal(A_1);
			}
			else
			{
				result = default(decimal);
			}
			return result;
		}
	}
}
