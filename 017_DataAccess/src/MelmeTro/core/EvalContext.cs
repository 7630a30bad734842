/*
 * Holds the state an expression evaluator reads for one statement: the connection, the statement,
 * column metadata, a value converter, and an evaluation state with a comparer and a function
 * resolver. The constructor builds the comparer and the converter around the connection's client
 * type converter, so both share it. Callers then look up columns by alias and functions by name.
 */
using EvdeFen.Sql;
using EvdeFen.Functions;
using DataAccess;
namespace MelmeTro.core
{
	internal class EvalContext
	{
		private readonly ICoreConnection connection;
		private readonly SqlStatement statement;
		private readonly ColumnInfo[] metadata;
		private ValueTypeConverter converter;
		private CellReader.EvalState context = new CellReader.EvalState();
		/// <summary>
		/// Runs once, before the first instance or static use, so registration precedes any
		/// evaluation.
		/// </summary>
		static EvalContext()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}
		public EvalContext(ICoreConnection connection, SqlStatement statement, ColumnInfo[] metadata)
		{
			this.connection = connection;
			this.statement = statement;
			this.metadata = metadata;
			CoreTypeConverter coreTypeConverter = connection.GetClientTypeConverter();
			context.Comparer = new ValueComparer2(coreTypeConverter);
			converter = new ValueTypeConverter(coreTypeConverter);
			// If the resolver is not an IFunctionResolver, the cast leaves it null and GetFunction
			// returns null.
			context.FunctionResolver = (connection.GetFunctionResolver(statement) as IFunctionResolver);
		}
		public virtual ICoreConnection GetConnection()
		{
			return (ICoreConnection)connection;
		}
		public virtual SqlStatement GetStatement()
		{
			return statement;
		}
		public virtual ValueTypeConverter GetConverter()
		{
			return converter;
		}
		public virtual int GetColumnIndex(string columnName)
		{
			if (metadata == null)
			{
				return -1;
			}
			// Ignores case and returns the first match, so with duplicate aliases the lower index
			// wins.
			for (int num = 0; num < metadata.Length; num++)
			{
				if (Utilities.EqualIgnoreCase(columnName, metadata[num].GetColumnAlias()))
				{
					return num;
				}
			}
			return -1;
		}
		public virtual ColumnInfo GetMetadata(int columnIndex)
		{
			if (metadata == null)
			{
				return null;
			}
			return metadata[columnIndex];
		}
		public virtual IFunction GetFunction(string name)
		{
			if (context.FunctionResolver == null)
			{
				return null;
			}
			return context.FunctionResolver.GetRegisteredFunction(name, 1) as IFunction;
		}
		internal ValueComparer2 GetTypeConverter()
		{
			return context.Comparer;
		}
	}
}
