/*
 * Holds the query, parameters and behavior that DaemonDataSource2.ExecuteQuery binds, and returns
 * them through the IDataStatement getters. The parameters live in the base class's boundParameters
 * field, while the query and behavior sit in statementState.
 */
using EvdeFen.Sql;
using MelmeTro.core;

namespace DataAccess
{
	internal sealed class DataStatement : FuncAliasContext, IDataStatement
	{
		public DataStatement(IDataConnection connection, IDataAccess dataAccess) : base(connection, dataAccess)
		{
		}

		public void Bind(SqlParser query, QueryParameterCollection pc, int behavior)
		{
			this.statementState.Query = query;
			base.boundParameters = pc;
			this.statementState.Behavior = behavior;
		}

		public SqlParser GetQuery()
		{
			// Yields null if nothing is bound yet or the stored query is not a SqlParser.
			return this.statementState.Query as SqlParser;
		}

		public int GetCommandType()
		{
			// Every statement reports command type 1, whatever query is bound.
			return 1;
		}

		public int GetBehavior()
		{
			return this.statementState.Behavior;
		}

		public QueryParameterCollection GetCommandParameters()
		{
			return (QueryParameterCollection)base.boundParameters;
		}

		static DataStatement()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}

		private BaseWriter.ColumnInfo2.Ⴈ statementState = new BaseWriter.ColumnInfo2.Ⴈ();
	}
}
