/*
 * Column node that gets its value by running a nested query through the query context. Execute
 * binds the query's parameters, runs the select and throws an error containing the query text when
 * the subclass reports no usable row. Otherwise it reads the value through the subclass and caches
 * it, and the result set is closed in every case. A non-correlated node clears that cache before
 * each row read and so runs the query again, while a correlated node keeps its first value.
 */
using EvdeFen.Sql;

namespace App.Messaging
{
	/// <summary>
	/// This class is a abstract class with a common process to calculate a result value of the nested query as scalar value.
	/// </summary>
	internal abstract class SubQueryExpressionBase : ExpressionColumn
	{
		private SqlSubQueryExpression query;

		private IDataConnection conn;

		private QueryContext queryContext;

		private IValue value;

		private string columnName;

		private bool correlated;

		private bool pseudoColumn;

		internal SubQueryExpressionBase(SqlSubQueryExpression expr, string name, ExpressionNode parent, bool em, QueryContext io, EvdeFen.Sql.IDataConnection ce, bool correlated)
			: base(expr, parent, name, name)
		{
			query = expr;
			queryContext = io;
			conn = ce;
			columnName = name;
			this.correlated = correlated;
			pseudoColumn = em;
		}

		private ColumnInfo BuildColumnInfo(int rv)
		{
			// The default metadata names the column after columnName and fills two table fields
			// with the table alias; all other arguments are fixed.
			return new MetaInfo(rv, "", "", GetTableAlias(), GetTableAlias(), columnName, columnName, 16, 0, 2000, 0, 0, false, false, false, true, true, false, false, null, null, null);
		}

		protected virtual ColumnInfo GetColumnInfoOverride(int rv, int dz)
		{
			return BuildColumnInfo(rv);
		}

		/// <summary>
		/// Copies each query parameter into the bound collection by name, type and value, and
		/// returns no value cache. A cache returned by an override is passed on to ExecuteSelect.
		/// </summary>
		protected virtual SqlValueCache BindParameters(SqlQueryStatement sql, QueryParameterCollection bound)
		{
			foreach (SqlValueExpression lq in sql.GetParameterList())
			{
				QueryParameter flm = new QueryParameter(lq.GetParameterName(), lq.GetParameterDataType(), lq.GetParameterValue());
				bound.Add(flm);
			}
			return null;
		}

		protected IValue Execute()
		{
			if (value != null)
			{
				return value;
			}
			QueryParameterCollection bound = new QueryParameterCollection();
			SqlValueCache pdo = BindParametersSafe(bound);
			EvdeFen.Sql.IResultSet resultSet = null;
			try
			{
				SqlQueryStatement gl = query.GetQuery();
				if (ExecutionModel.TracingEnabled)
				{
					System.Console.Out.WriteLine("*** Executing correlated or scalar sub-query *** ");
				}
				resultSet = queryContext.ExecuteSelect(gl, bound, 0, pdo);
				if (!HasResultRowSafe(resultSet))
				{
					string sql = EvdeFen.Sql.SqlBuilder.CreateBuilder().Build(gl);
					throw new System.Exception("Sub-query is wrong or not supported: " + sql);
				}
				value = this.ReadResultSafe(resultSet);
				return value;
			}
			finally
			{
				if (resultSet != null)
				{
					resultSet.Close();
				}
			}
		}

		public override int GetFormatCode()
		{
			if (value == null)
			{
				return -99;
			}
			return value.GetFormatCode();
		}

		public override bool IsDistinct()
		{
			// A pseudo-column subquery always counts as distinct, whatever its owner says.
			return GetParent() != null && GetParent().IsDistinct() || pseudoColumn;
		}

		public override void SetChildren(ExpressionBase a, ExpressionBase b)
		{
		}

		public override ItemList<ExpressionBase> GetChildren()
		{
			return null;
		}

		public override bool HasExpression()
		{
			return true;
		}

		public override int CompareValues(IValue ee)
		{
			try
			{
				// Two subquery nodes are equal only when they share the same source expression
				// object. Anything else, including an error during the comparison, gives -1, so
				// these nodes have no ordering.
				return (ee is SubQueryExpressionBase && GetSourceExpression() == ((SubQueryExpressionBase)ee).GetSourceExpression()) ? 0 : -1;
			}
			catch (System.Exception)
			{
				return -1;
			}
		}

		/// <summary>
		/// The value comes from running the query when a row is read, so no resolution happens
		/// ahead of time.
		/// </summary>
		public override void Resolve(QueryContext2 eh)
		{
			//do nothing
		}

		public override IValue GetValueForRow(IEvaluationContext el)
		{
			if (!correlated)
			{
				value = null;
			}
			return this.Execute();
		}

		public override IValue GetRowValue(IEvaluationContext ep)
		{
			return GetValueForRow(ep);
		}

		protected override ColumnExpressionBase CloneShallow()
		{
			// The clone is built by the subclass factory, and the correlated flag is not passed to
			// it.
			return CreateNode(query, columnName, GetParent(), pseudoColumn, queryContext, conn);
		}

		public override ColumnInfo GetColumnInfo(int rv, int dz)
		{
			// When the overridable metadata lookup throws or returns null, the default column
			// metadata is used.
			ColumnInfo mo = null;
			try
			{
				mo = GetColumnInfoOverride(rv, dz);
			}
			catch (System.Exception)
			{
				//do nothing
			}
			if (mo != null)
			{
				return mo;
			}
			return BuildColumnInfo(rv);
		}

		private SqlValueCache BindParametersSafe(QueryParameterCollection fy)
		{
			try
			{
				return this.BindParameters(query.GetQuery(), fy);
			}
			catch (System.Exception jw)
			{
				throw jw;
			}
		}

		private bool HasResultRowSafe(EvdeFen.Sql.IResultSet resultSet)
		{
			try
			{
				return HasResultRow(resultSet);
			}
			catch (System.Exception jw)
			{
				throw jw;
			}
		}

		private IValue ReadResultSafe(EvdeFen.Sql.IResultSet resultSet)
		{
			try
			{
				return ReadResult(resultSet);
			}
			catch (System.Exception jw)
			{
				throw jw;
			}
		}

		protected abstract ColumnExpressionBase CreateNode(SqlSubQueryExpression expr, string name, ExpressionNode parent, bool em, QueryContext io, EvdeFen.Sql.IDataConnection ce);

		protected abstract bool HasResultRow(EvdeFen.Sql.IResultSet resultSet);

		protected abstract IValue ReadResult(EvdeFen.Sql.IResultSet resultSet);
	}
}
