/*
 * Rewrites a single-table aggregate query whose select list holds only COUNT or SUM over the
 * integer constant 1, and whose HAVING compares such an aggregate with an integer constant. The
 * result is an outer query over a derived table. The inner copy computes a single COUNT(*) with no
 * HAVING, and the outer query repeats that count under each original alias and turns the HAVING
 * test into a WHERE on it. Any other query shape makes RewriteQuery return null, so Create builds
 * no executor.
 */
using EvdeFen.Sql;

namespace App.Messaging
{
	internal sealed partial class CountHavingRewriter : DefaultQueryRewriter
	{
		/// <summary>
		/// IsCountOrSumOfOne fills this list as a side effect, and RewriteQuery gives up when it is
		/// still empty.
		/// </summary>
		private ItemList<SqlFormulaColumn> aggregateColumns;

		public CountHavingRewriter(SqlQueryStatement sql, IFunctionResolver resolver)
			: base(sql, resolver)
		{
			aggregateColumns = new ItemList<SqlFormulaColumn>();
		}

		private SqlFormulaColumn CreateCountColumn()
		{
			SqlCollection<SqlExpression> ma = new SqlCollection<SqlExpression>();
			ma.Add(new SqlWildcardColumn());
			return new SqlFormulaColumn(COUNT, ma);
		}

		/// <summary>
		/// Each call returns a new COUNT(*) column rather than a shared one.
		/// </summary>
		private SqlFormulaColumn GetCountColumn()
		{
			return CreateCountColumn();
		}

		private bool IsIntegerConstant(SqlExpression ok, bool x)
		{
			// Accepts a constant whose data type code is 11; when x is set, its integer value must
			// also be 1, and -1000 is passed as the fallback for reading that integer.
			SqlValue b = ok.Evaluate();
			if (b != null && b.GetDataType() == 11)
			{
				if (!x || b.GetValueAsInt(-1000) == 1)
				{
					return true;
				}
			}
			return false;
		}

		private bool IsCountOrSumOfOne(SqlExpression rc)
		{
			EvdeFen.Sql.IFunction tv = ResolveAggregate(rc);
			if (tv == null)
			{
				return false;
			}
			if (IdentifierComparison.EqualsIgnoreCase(tv.GetName(), COUNT) || IdentifierComparison.EqualsIgnoreCase(tv.GetName(), SUM))
			{
				// Only a single constant argument qualifies, such as COUNT(1) or SUM(1); SUM(x) or
				// a call with two arguments fails. A qualifying call that cannot be pushed is
				// still accepted but is not recorded.
				SqlCollection<SqlExpression> lf = ((SqlFormulaColumn)(object)rc).GetParameters();
				if (lf != null && lf.Size() == 1 && IsIntegerConstant(lf.Get(0), true))
				{
					if (IsPushableFunction(tv))
					{
						aggregateColumns.Add((SqlFormulaColumn)(object)rc);
					}
					return true;
				}
			}
			return false;
		}

		private SqlCriteria RewriteHavingCriteria(SqlConditionNode jg)
		{
			if (!(jg is SqlCriteria))
			{
				return null;
			}
			SqlCriteria en = (SqlCriteria)(object)jg;
			// The aggregate may be on either side, so COUNT(1) > 5 and 5 < COUNT(1) both qualify.
			// The aggregate side becomes a reference to the count column's alias, and the operator
			// and the constant are kept.
			if (IsCountOrSumOfOne(en.GetLeft()) && IsIntegerConstant(en.GetRight(), false))
			{
				return new SqlCriteria(new SqlGeneralColumn(GetCountColumn().GetAlias()), en.GetOperator(), en.GetRight());
			}
			if (IsCountOrSumOfOne(en.GetRight()) && IsIntegerConstant(en.GetLeft(), false))
			{
				return new SqlCriteria(en.GetLeft(), en.GetOperator(), new SqlGeneralColumn(GetCountColumn().GetAlias()));
			}
			return null;
		}


		protected override SqlQueryStatement RewriteQuery(SqlQueryStatement sql)
		{
			if (!(sql is SqlSelectStatement))
			{
				return null;
			}
			// Only ungrouped, unordered queries over one plain table, with no join, nested query
			// or function table, are rewritten.
			if (sql.GetGroupBy() != null && sql.GetGroupBy().Size() > 0)
			{
				return null;
			}
			if (sql.GetOrderBy() != null && sql.GetOrderBy().Size() > 0)
			{
				return null;
			}
			SqlTable mt = sql.GetTable();
			if (mt.HasJoin() || mt.IsNestedQueryTable() || mt.IsNestedJoinTable() || mt.IsFunctionValueTable())
			{
				return null;
			}
			foreach (SqlColumn lir in sql.GetColumns())
			{
				if (!IsCountOrSumOfOne(lir))
				{
					return null;
				}
			}
			SqlCriteria lye = RewriteHavingCriteria(((SqlSelectStatement)(object)sql).GetHavingClause());
			if (lye == null)
			{
				return null;
			}
			if (aggregateColumns.Size() == 0)
			{
				return null;
			}
			// blm becomes the inner query of the derived table qbw, and its HAVING clause and
			// columns are replaced further down, after it has been wrapped.
			SqlSelectStatement blm = (SqlSelectStatement)sql.Clone();
			SqlTable qbw = new SqlTable(blm, sql.GetTableName(), sql.GetTable().GetAlias());
			SqlCollection<SqlColumn> qbi = new SqlCollection<SqlColumn>();
			foreach (SqlColumn qc in sql.GetColumns())
			{
				SqlColumn xv = new SqlGeneralColumn(qbw, GetCountColumn().GetAlias(), qc.GetAlias());
				qbi.Add(xv);
			}
			SqlSelectStatement fft = (SqlSelectStatement)sql.Clone();
			fft.SetHavingClause(null);
			SqlCollection<SqlColumn> qbj = new SqlCollection<SqlColumn>();
			qbj.Add(GetCountColumn());

			blm.SetHavingClause(null);
			blm.SetColumns(qbj);

			fft.SetTable(qbw);
			fft.SetCriteria(lye);
			fft.SetColumns(qbi);
			return fft;
		}

		private static string COUNT = "COUNT";

		private static string SUM = "SUM";
	}
}
