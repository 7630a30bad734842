using System.Collections.Generic;

namespace EvdeFen.Sql
{
	/// <summary>
	/// Walks every expression of a statement, subqueries included, in the order they are written.
	/// </summary>
	internal static class SqlTreeWalker
	{
		/// <summary>
		/// The parameter expressions of the statement (system variables such as @@IDENTITY left
		/// out), each once, in written order.
		/// </summary>
		public static SqlCollection<SqlValueExpression> CollectParameters(SqlStatement statement)
		{
			SqlCollection<SqlValueExpression> parameters = new SqlCollection<SqlValueExpression>();
			HashSet<SqlValueExpression> seen = new HashSet<SqlValueExpression>(ReferenceComparer.Instance);
			foreach (SqlExpression expression in Expressions(statement))
			{
				SqlValueExpression value = expression as SqlValueExpression;
				if (value != null && value.IsParameter() && !value.GetParameterName().StartsWith("@@") && seen.Add(value))
				{
					parameters.Add(value);
				}
			}
			return parameters;
		}

		public static IEnumerable<SqlExpression> Expressions(SqlStatement statement)
		{
			List<SqlExpression> found = new List<SqlExpression>();
			AddStatement(statement, found);
			return found;
		}

		private static void AddStatement(SqlStatement statement, List<SqlExpression> found)
		{
			if (statement == null)
			{
				return;
			}
			if (statement is SqlSelectUnionStatement)
			{
				SqlSelectUnionStatement union = (SqlSelectUnionStatement)statement;
				AddStatement(union.GetLeft(), found);
				AddStatement(union.GetRight(), found);
				AddQueryTail(union, found);
				return;
			}
			if (statement is SqlSelectStatement)
			{
				SqlSelectStatement select = (SqlSelectStatement)statement;
				foreach (SqlColumn column in select.GetColumns())
				{
					Add(column, found);
				}
				foreach (SqlTable table in select.GetTables())
				{
					AddTable(table, found);
				}
				Add(select.GetCriteria(), found);
				foreach (SqlExpression group in select.GetGroupBy())
				{
					Add(group, found);
				}
				Add(select.GetHavingClause(), found);
				foreach (SqlOrderSpec spec in select.GetOrderBy())
				{
					Add(spec.GetExpr(), found);
				}
				Add(select.GetLimitExpr(), found);
				Add(select.GetOffsetExpr(), found);
				return;
			}
			if (statement is SqlXsertStatement)
			{
				SqlXsertStatement xsert = (SqlXsertStatement)statement;
				foreach (SqlColumn column in xsert.GetColumns())
				{
					Add(column.GetValueExpr(), found);
				}
				foreach (SqlCollection<SqlExpression> row in xsert.GetValues())
				{
					foreach (SqlExpression value in row)
					{
						Add(value, found);
					}
				}
				AddStatement(xsert.GetSelect(), found);
				return;
			}
			if (statement is SqlUpdateStatement)
			{
				SqlUpdateStatement update = (SqlUpdateStatement)statement;
				foreach (SqlColumn column in update.GetColumns())
				{
					Add(column.GetValueExpr(), found);
				}
				foreach (SqlTable table in update.GetFromClause())
				{
					AddTable(table, found);
				}
				Add(update.GetCriteria(), found);
				AddStatement(update.GetSelect(), found);
				return;
			}
			if (statement is SqlDeleteStatement)
			{
				SqlDeleteStatement delete = (SqlDeleteStatement)statement;
				Add(delete.GetCriteria(), found);
				AddStatement(delete.GetSelect(), found);
				return;
			}
			if (statement is SqlExecStatement)
			{
				foreach (SqlColumn argument in statement.GetColumns())
				{
					Add(argument.GetValueExpr(), found);
				}
				return;
			}
			if (statement is SqlSelectIntoStatement)
			{
				AddStatement(((SqlSelectIntoStatement)statement).GetSelectStatement(), found);
				return;
			}
			if (statement is SqlCacheStatement)
			{
				AddStatement(((SqlCacheStatement)statement).GetCacheStatement(), found);
				return;
			}
			if (statement is SqlReplicateStatement)
			{
				AddStatement(((SqlReplicateStatement)statement).GetCacheStatement(), found);
				return;
			}
			Add(statement.GetCriteria(), found);
		}

		private static void AddQueryTail(SqlQueryStatement query, List<SqlExpression> found)
		{
			foreach (SqlOrderSpec spec in query.GetOrderBy())
			{
				Add(spec.GetExpr(), found);
			}
			Add(query.GetLimitExpr(), found);
			Add(query.GetOffsetExpr(), found);
		}

		private static void AddTable(SqlTable table, List<SqlExpression> found)
		{
			SqlConditionNode pending = null;
			for (SqlTable t = table; t != null; )
			{
				if (t.GetQuery() != null)
				{
					AddStatement(t.GetQuery(), found);
				}
				if (t.GetNestedJoin() != null)
				{
					AddTable(t.GetNestedJoin(), found);
				}
				if (t.GetTableValueFunction() != null)
				{
					Add(t.GetTableValueFunction(), found);
				}
				for (SqlCrossApply apply = t.GetCrossApply(); apply != null; apply = apply.GetCrossApply())
				{
					Add(apply.GetTableValuedFunction(), found);
				}
				Add(pending, found);
				pending = t.HasJoin() ? t.GetJoin().GetCondition() : null;
				t = t.HasJoin() ? t.GetJoin().GetTable() : null;
			}
		}

		private static void Add(SqlExpression expression, List<SqlExpression> found)
		{
			if (expression == null)
			{
				return;
			}
			found.Add(expression);
			if (expression is SqlValueExpression)
			{
				return;
			}
			if (expression is SqlFormulaColumn)
			{
				SqlFormulaColumn formula = (SqlFormulaColumn)expression;
				foreach (SqlExpression parameter in formula.GetParameters())
				{
					Add(parameter, found);
				}
				SqlOverClause over = formula.GetOverClause();
				if (over != null)
				{
					if (over.GetPartitionClause() != null)
					{
						foreach (SqlExpression item in over.GetPartitionClause())
						{
							Add(item, found);
						}
					}
					if (over.GetOrderClause() != null)
					{
						foreach (SqlOrderSpec spec in over.GetOrderClause())
						{
							Add(spec.GetExpr(), found);
						}
					}
				}
			}
			else if (expression is SqlColumn)
			{
				SqlColumn column = (SqlColumn)expression;
				if (column.GetExpr() != column)
				{
					Add(column.GetExpr(), found);
				}
			}
			else if (expression is SqlOperationExpression)
			{
				Add(((SqlOperationExpression)expression).GetLeft(), found);
				Add(((SqlOperationExpression)expression).GetRight(), found);
			}
			else if (expression is SqlSubQueryExpression)
			{
				AddStatement(((SqlSubQueryExpression)expression).GetQuery(), found);
			}
			else if (expression is SqlExpressionList)
			{
				foreach (SqlExpression item in ((SqlExpressionList)expression).GetExprList())
				{
					Add(item, found);
				}
			}
			else if (expression is SqlCriteria && !(expression is SqlConditionInSelect))
			{
				Add(((SqlCriteria)expression).GetLeft(), found);
				Add(((SqlCriteria)expression).GetRight(), found);
				Add(((SqlCriteria)expression).GetEscape(), found);
			}
			else if (expression is SqlCondition)
			{
				Add(((SqlCondition)expression).GetLeft(), found);
				Add(((SqlCondition)expression).GetRight(), found);
			}
			else if (expression is SqlConditionNot)
			{
				Add(((SqlConditionNot)expression).GetCondition(), found);
			}
			else if (expression is SqlConditionExists)
			{
				AddStatement(((SqlConditionExists)expression).GetSubQuery(), found);
			}
			else if (expression is SqlConditionInSelect)
			{
				Add(((SqlConditionInSelect)expression).GetLeft(), found);
				AddStatement(((SqlConditionInSelect)expression).GetRightQuery(), found);
			}
		}

		private sealed class ReferenceComparer : IEqualityComparer<SqlValueExpression>
		{
			public static readonly ReferenceComparer Instance = new ReferenceComparer();

			public bool Equals(SqlValueExpression x, SqlValueExpression y)
			{
				return ReferenceEquals(x, y);
			}

			public int GetHashCode(SqlValueExpression obj)
			{
				return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(obj);
			}
		}
	}
}
