/*
 * Base for query rewriters that recognise aggregate calls. Create first asks the subclass to
 * rewrite the stored statement, and it asks the subclass to build an executor only when that
 * rewrite returns a statement. Subclasses use ResolveAggregate and IsPushableFunction to classify
 * formula columns through the resolver.
 */
using EvdeFen.Sql;

namespace App.Messaging
{
	internal abstract class AggregateQueryRewriter
	{
		private IFunctionResolver resolver;
		private SqlQueryStatement select;

		protected AggregateQueryRewriter(SqlQueryStatement sql, IFunctionResolver resolver)
		{
			this.resolver = resolver;
			select = sql;
		}

		/// <summary>
		/// Returns null unless the expression is a formula column that the resolver maps to an
		/// aggregate function.
		/// </summary>
		protected EvdeFen.Sql.IFunction ResolveAggregate(SqlExpression mm)
		{
			if (!(mm is SqlFormulaColumn))
			{
				return null;
			}
			EvdeFen.Sql.IFunction fn = this.resolver.ResolveFunction((SqlFormulaColumn)mm);
			if (fn == null || !fn.IsAggregateFunction())
			{
				return null;
			}
			return fn;
		}

		protected bool IsPushableFunction(EvdeFen.Sql.IFunction fn)
		{
			return fn != null && fn.IsServerSideFunction() && !(fn is AggregateFunctionNames);
		}

		public QueryContext Create(EvdeFen.Sql.IDataConnection hj, EvdeFen.Sql.IDataAccess bfs)
		{
			SqlQueryStatement sql = RewriteQuery(select);
			if (sql == null)
			{
				return null;
			}
			return this.CreateExecutor(hj, bfs, sql);
		}

		protected abstract SqlQueryStatement RewriteQuery(SqlQueryStatement sql);

		protected abstract QueryContext CreateExecutor(EvdeFen.Sql.IDataConnection tah, EvdeFen.Sql.IDataAccess tai, SqlQueryStatement sql);
	}
}
