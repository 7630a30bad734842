using System;
using System.Collections.Generic;

namespace EvdeFen.Sql
{
	/// <summary>
	/// Rewrites a statement in place. Modify walks the clauses of the statement (tables, select
	/// list, WHERE, GROUP BY, HAVING, ORDER BY) through the Visit methods, telling the clause in
	/// _clause and the statement in _statement; a Visit returns the part to keep (null drops it
	/// from a list or a condition). The base Visit methods walk the parts of a node and rebuild it
	/// only when a part changed. The subqueries of EXISTS and IN (SELECT ...) are modified in place
	/// as statements of their own; other subqueries are left to the modifiers that want them.
	/// </summary>
	public abstract class SqlModifier
	{
		public enum CLAUSE_TYPE
		{
			NONE,
			TABLE,
			COLUMNS,
			CRITERIA,
			GROUPBY,
			HAVING,
			ORDERBY,
		}

		protected CLAUSE_TYPE _clause = CLAUSE_TYPE.NONE;
		protected SqlStatement _statement;
		/// <summary>
		/// The statements and clauses the walk came from into the subquery being modified; empty
		/// at the top statement.
		/// </summary>
		protected readonly StatusStack _statuses = new StatusStack();
		private bool _modified;

		protected sealed class StatusStack : Stack<SqlModifierStatus>
		{
			public bool Empty()
			{
				return Count == 0;
			}
		}

		/// <summary>
		/// Rewrites the parser's statement and tells whether anything changed.
		/// </summary>
		public bool Modify(SqlStatement statement)
		{
			return Modify(new SqlParser(statement));
		}

		public bool Modify(SqlParser parser)
		{
			SqlStatement statement = parser == null ? null : parser.GetStatement();
			if (statement == null)
			{
				return false;
			}
			CLAUSE_TYPE savedClause = _clause;
			SqlStatement savedStatement = _statement;
			bool savedModified = _modified;
			_modified = false;
			bool changed;
			bool nested = savedStatement != null;
			if (nested)
			{
				_statuses.Push(new SqlModifierStatus(savedStatement, savedClause));
			}
			try
			{
				ModifyStatement(statement);
			}
			finally
			{
				if (nested)
				{
					_statuses.Pop();
				}
				changed = _modified;
				_clause = savedClause;
				_statement = savedStatement;
				_modified = savedModified || changed;
			}
			return changed;
		}

		private void ModifyStatement(SqlStatement statement)
		{
			if (statement is SqlSelectUnionStatement)
			{
				SqlSelectUnionStatement union = (SqlSelectUnionStatement)statement;
				ModifyStatement(union.GetLeft());
				ModifyStatement(union.GetRight());
				_statement = union;
				_clause = CLAUSE_TYPE.ORDERBY;
				union.SetOrderBy(Track(union.GetOrderBy(), Visit(union.GetOrderBy())));
				return;
			}
			_statement = statement;
			if (statement is SqlSelectStatement)
			{
				SqlSelectStatement select = (SqlSelectStatement)statement;
				_clause = CLAUSE_TYPE.TABLE;
				select.SetTables(Track(select.GetTables(), Visit(select.GetTables())));
				_clause = CLAUSE_TYPE.COLUMNS;
				select.SetColumns(Track(select.GetColumns(), Visit(select.GetColumns())));
				_clause = CLAUSE_TYPE.CRITERIA;
				select.SetCriteria(VisitCondition(select.GetCriteria()));
				_clause = CLAUSE_TYPE.GROUPBY;
				select.SetGroupByClause(Track(select.GetGroupBy(), Visit(select.GetGroupBy())), select.GetEachGroupBy());
				_clause = CLAUSE_TYPE.HAVING;
				select.SetHavingClause(VisitCondition(select.GetHavingClause()));
				_clause = CLAUSE_TYPE.ORDERBY;
				select.SetOrderBy(Track(select.GetOrderBy(), Visit(select.GetOrderBy())));
				_clause = CLAUSE_TYPE.NONE;
				return;
			}
			if (statement.GetTable() != null && !(statement is SqlCacheStatement) && !(statement is SqlReplicateStatement))
			{
				_clause = CLAUSE_TYPE.TABLE;
				SqlTable table = statement.GetTable();
				SqlTable visited = Visit(table);
				if (visited != null && visited != table)
				{
					_modified = true;
					statement.SetTable(visited);
				}
			}
			if (statement.GetColumns() != null)
			{
				_clause = CLAUSE_TYPE.COLUMNS;
				statement.SetColumns(Track(statement.GetColumns(), Visit(statement.GetColumns())));
			}
			if (statement is SqlCreateTableStatement)
			{
				SqlCreateTableStatement create = (SqlCreateTableStatement)statement;
				_clause = CLAUSE_TYPE.COLUMNS;
				create.SetColumnDefinition(Track(create.GetColumnDefinitions(), Visit(create.GetColumnDefinitions())));
			}
			if (statement is SqlAlterTableStatement)
			{
				SqlCollection<SqlColumnDefinition> definitions = ((SqlAlterTableStatement)statement).GetColumnDefinitions();
				_clause = CLAUSE_TYPE.COLUMNS;
				for (int i = 0; i < definitions.Size(); i++)
				{
					SqlColumnDefinition visited = Visit(definitions.Get(i));
					if (visited != null && visited != definitions.Get(i))
					{
						_modified = true;
						definitions.Set(i, visited);
					}
				}
			}
			if (statement is SqlUpdateStatement)
			{
				SqlUpdateStatement update = (SqlUpdateStatement)statement;
				_clause = CLAUSE_TYPE.TABLE;
				update.SetFromClause(Track(update.GetFromClause(), Visit(update.GetFromClause())));
			}
			if (statement.GetCriteria() != null)
			{
				_clause = CLAUSE_TYPE.CRITERIA;
				statement.SetCriteria(VisitCondition(statement.GetCriteria()));
			}
			_clause = CLAUSE_TYPE.NONE;
		}

		/// <summary>
		/// Modifies a subquery in place as a statement of its own, then returns to the clause and
		/// statement being walked.
		/// </summary>
		private void ModifyNested(SqlStatement statement)
		{
			if (statement == null)
			{
				return;
			}
			CLAUSE_TYPE savedClause = _clause;
			SqlStatement savedStatement = _statement;
			_statuses.Push(new SqlModifierStatus(savedStatement, savedClause));
			try
			{
				ModifyStatement(statement);
			}
			finally
			{
				_statuses.Pop();
				_clause = savedClause;
				_statement = savedStatement;
			}
		}

		private SqlCollection<T> Track<T>(SqlCollection<T> before, SqlCollection<T> after)
		{
			if (!ReferenceEquals(before, after))
			{
				_modified = true;
			}
			return after;
		}

		private SqlConditionNode VisitCondition(SqlConditionNode condition)
		{
			if (condition == null)
			{
				return null;
			}
			SqlConditionNode visited = Visit(condition);
			if (visited != condition)
			{
				_modified = true;
			}
			return visited;
		}

		/// <summary>
		/// Visits any expression by its kind: columns, conditions, operations and lists.
		/// </summary>
		protected virtual SqlExpression Visit(SqlExpression expression)
		{
			if (expression == null)
			{
				return null;
			}
			if (expression is SqlColumn)
			{
				return Changed(expression, Visit((SqlColumn)expression));
			}
			if (expression is SqlConditionNode)
			{
				return Changed(expression, Visit((SqlConditionNode)expression));
			}
			if (expression is SqlOperationExpression)
			{
				SqlOperationExpression operation = (SqlOperationExpression)expression;
				SqlExpression left = Visit(operation.GetLeft());
				SqlExpression right = Visit(operation.GetRight());
				if (left != operation.GetLeft() || right != operation.GetRight())
				{
					return Changed(expression, new SqlOperationExpression(operation.GetOperator(), left, right));
				}
				return expression;
			}
			if (expression is SqlExpressionList)
			{
				SqlExpression[] items = ((SqlExpressionList)expression).GetExprList();
				SqlExpression[] visited = new SqlExpression[items.Length];
				bool changed = false;
				for (int i = 0; i < items.Length; i++)
				{
					visited[i] = Visit(items[i]);
					changed |= visited[i] != items[i];
				}
				return changed ? Changed(expression, new SqlExpressionList(visited)) : expression;
			}
			return expression;
		}

		protected virtual SqlColumn Visit(SqlColumn column)
		{
			if (column is SqlFormulaColumn)
			{
				SqlFormulaColumn formula = (SqlFormulaColumn)column;
				SqlCollection<SqlExpression> parameters = formula.GetParameters();
				SqlCollection<SqlExpression> visited = new SqlCollection<SqlExpression>();
				bool changed = false;
				foreach (SqlExpression parameter in parameters)
				{
					SqlExpression result = Visit(parameter);
					changed |= result != parameter;
					visited.Add(result);
				}
				if (!changed)
				{
					return column;
				}
				SqlFormulaColumn copy = new SqlFormulaColumn(formula.GetColumnName(), formula.GetAlias(), visited, formula.HasAlias(), formula.GetOverClause());
				copy.SetDistinct(formula.IsDistinct());
				copy.SetTable(formula.GetTable());
				copy.SetMetadata(formula.GetMetadata());
				return (SqlColumn)Changed(column, copy);
			}
			if (column is SqlOperationColumn)
			{
				SqlExpression expr = column.GetExpr();
				SqlExpression visited = Visit(expr);
				if (visited != expr && visited is SqlOperationExpression)
				{
					return (SqlColumn)Changed(column, new SqlOperationColumn(column.HasAlias() ? column.GetAlias() : null, (SqlOperationExpression)visited));
				}
				return column;
			}
			if (column is SqlGeneralColumn && column.GetValueExpr() != null)
			{
				SqlExpression value = column.GetValueExpr();
				SqlExpression visited = Visit(value);
				if (visited != value)
				{
					SqlGeneralColumn copy = new SqlGeneralColumn(column.GetTable(), column.GetColumnName(), column.GetAlias(), visited, column.HasAlias());
					copy.SetMetadata(column.GetMetadata());
					return (SqlColumn)Changed(column, copy);
				}
			}
			return column;
		}

		/// <summary>
		/// Visits the parts of a condition; a side visited to null drops out of AND/OR, so the
		/// other side stands alone.
		/// </summary>
		protected virtual SqlConditionNode Visit(SqlConditionNode condition)
		{
			if (condition is SqlCondition)
			{
				SqlCondition logic = (SqlCondition)condition;
				SqlExpression left = Visit(logic.GetLeft());
				SqlExpression right = Visit(logic.GetRight());
				if (left == logic.GetLeft() && right == logic.GetRight())
				{
					return condition;
				}
				_modified = true;
				if (left == null)
				{
					return right as SqlConditionNode;
				}
				if (right == null)
				{
					return left as SqlConditionNode;
				}
				return new SqlCondition(left, logic.GetLogicOp(), right);
			}
			if (condition is SqlCriteria && !(condition is SqlConditionInSelect))
			{
				SqlCriteria criteria = (SqlCriteria)condition;
				SqlExpression left = Visit(criteria.GetLeft());
				SqlExpression right = Visit(criteria.GetRight());
				if (left == criteria.GetLeft() && right == criteria.GetRight())
				{
					return condition;
				}
				_modified = true;
				return new SqlCriteria(left, criteria.GetOperator(), criteria.GetCustomOp(), right, criteria.GetEscape());
			}
			if (condition is SqlConditionNot)
			{
				SqlExpression inner = ((SqlConditionNot)condition).GetCondition();
				SqlExpression visited = Visit(inner);
				if (visited == inner)
				{
					return condition;
				}
				_modified = true;
				return visited == null ? null : new SqlConditionNot(visited);
			}
			if (condition is SqlConditionExists)
			{
				ModifyNested(((SqlConditionExists)condition).GetSubQuery());
				return condition;
			}
			if (condition is SqlConditionInSelect)
			{
				SqlConditionInSelect inSelect = (SqlConditionInSelect)condition;
				ModifyNested(inSelect.GetRightQuery());
				SqlExpression left = Visit(inSelect.GetLeft());
				if (left == inSelect.GetLeft())
				{
					return condition;
				}
				_modified = true;
				return new SqlConditionInSelect(left, inSelect.GetRightQuery(), inSelect.IsAll(), inSelect.GetOperator());
			}
			return condition;
		}

		/// <summary>
		/// Visits the joins of a FROM source (the joined tables and their ON conditions) and its
		/// nested join.
		/// </summary>
		protected virtual SqlTable Visit(SqlTable table)
		{
			if (table == null)
			{
				return null;
			}
			SqlTable nestedJoin = table.GetNestedJoin();
			SqlTable visitedNested = nestedJoin == null ? null : Visit(nestedJoin);
			SqlJoin join = table.GetJoin();
			SqlJoin visitedJoin = join == null ? null : Visit(join);
			if (visitedNested == nestedJoin && visitedJoin == join)
			{
				return table;
			}
			_modified = true;
			return new SqlTable(table.GetCatalog(), table.GetSchema(), table.GetName(), table.GetAlias(), visitedJoin, visitedNested,
				table.GetQuery(), table.GetTableValueFunction(), table.GetCrossApply());
		}

		/// <summary>
		/// Visits the joined table and the ON condition; a new join only when one changed.
		/// </summary>
		protected virtual SqlJoin Visit(SqlJoin join)
		{
			if (join == null)
			{
				return null;
			}
			SqlTable joined = Visit(join.GetTable());
			SqlConditionNode condition = join.GetCondition() == null ? null : Visit(join.GetCondition());
			if (joined == join.GetTable() && condition == join.GetCondition())
			{
				return join;
			}
			_modified = true;
			return new SqlJoin(join.GetJoinType(), joined, condition, join.IsEach(), join.HasOuter());
		}

		/// <summary>
		/// A column definition of CREATE TABLE or ALTER TABLE; kept as it is.
		/// </summary>
		protected virtual SqlColumnDefinition Visit(SqlColumnDefinition definition)
		{
			return definition;
		}

		protected virtual SqlOrderSpec Visit(SqlOrderSpec orderSpec)
		{
			if (orderSpec == null)
			{
				return null;
			}
			SqlExpression expr = Visit(orderSpec.GetExpr());
			if (expr == orderSpec.GetExpr())
			{
				return orderSpec;
			}
			_modified = true;
			return expr == null ? null : new SqlOrderSpec(expr, orderSpec.GetOrder(), orderSpec.IsNullsFirst(), orderSpec.HasNulls());
		}

		/// <summary>
		/// Visits each element; elements visited to null are dropped. The same collection comes
		/// back when nothing changed.
		/// </summary>
		protected virtual SqlCollection<T> Visit<T>(SqlCollection<T> collection)
		{
			if (collection == null)
			{
				return null;
			}
			SqlCollection<T> visited = new SqlCollection<T>();
			bool changed = false;
			foreach (T item in collection)
			{
				object result = VisitItem(item);
				changed |= !ReferenceEquals(result, item);
				if (result != null)
				{
					visited.Add((T)result);
				}
			}
			if (!changed)
			{
				return collection;
			}
			_modified = true;
			return visited;
		}

		private object VisitItem(object item)
		{
			if (item is SqlColumn)
			{
				return Visit((SqlColumn)item);
			}
			if (item is SqlTable)
			{
				return Visit((SqlTable)item);
			}
			if (item is SqlOrderSpec)
			{
				return Visit((SqlOrderSpec)item);
			}
			if (item is SqlColumnDefinition)
			{
				return Visit((SqlColumnDefinition)item);
			}
			if (item is SqlExpression)
			{
				return Visit((SqlExpression)item);
			}
			return item;
		}

		private SqlExpression Changed(SqlExpression before, SqlExpression after)
		{
			if (!ReferenceEquals(before, after))
			{
				_modified = true;
			}
			return after;
		}
	}
}
