/*
 * Plans a SELECT that combines two queries with UNION by reading the union as one table through a
 * single wildcard column. ProcessSelectColumns checks that both sides have the same number of
 * select expressions. It then expands the wildcard over the first table, with
 * UnionColumnExpression as the template, and resolves each resulting node; GetColumns2 returns
 * that same wildcard. Grouping, HAVING, cross joins and join expansion are switched off, while
 * ORDER BY, limit and offset come from the union statement.
 */
using EvdeFen.Sql;

namespace App.Messaging
{
	internal class UnionSelectPlan : QueryResolver
	{
		internal sealed class UnionColumnExpression : ExpressionColumn
		{
			/// <summary>
			/// True only while GetValueForRow is inside the base call; during that time
			/// HasExpression reports false.
			/// </summary>
			private bool evaluating;

			/// <summary>
			/// The alias is wrapped as an UNKNOWN-typed SqlValue expression, and the result index,
			/// row index and table are set from the arguments.
			/// </summary>
			public UnionColumnExpression(int index, string columnName, string alias, SqlTable table)
				: base(new SqlValueExpression(new SqlValue(SqlValueType.UNKNOWN, alias)), null, columnName, alias)
			{
				SetResultIndex(index);
				SetRowIndex(index);
				SetTable(table);
			}

			/// <summary>
			/// Left empty because the constructor has already bound the column to its index and
			/// table.
			/// </summary>
			public override void Resolve(QueryContext2 context)
			{
			}

			public override IValue GetValueForRow(IEvaluationContext row)
			{
				try
				{
					evaluating = true;
					return base.GetValueForRow(row);
				}
				finally
				{
					// Reset in finally so an exception from the base call does not leave
					// HasExpression stuck at false.
					evaluating = false;
				}
			}

			public override bool HasExpression()
			{
				return !evaluating;
			}

			protected override ColumnExpressionBase CloneShallow()
			{
				return new UnionColumnExpression(GetResultIndex(), GetColumnName(), GetColumnAlias(), GetTable());
			}
		}

		private SqlColumn wildcardColumn;

		internal UnionSelectPlan(IDataConnection connection, QueryContext context, SqlSelectUnionStatement statement, StatementNode<IDataConnection> node, IParameterContext parameters)
			: base(connection, context, statement, node, parameters)
		{
		}

		protected override void ProcessSelectColumns(SqlCollection<SqlColumn> selectColumns, ItemList<SqlTable> tables)
		{
			SqlSelectUnionStatement sqlSelectUnionStatement = (SqlSelectUnionStatement)GetStatement();
			SqlCollection<SqlColumn> leftColumns = sqlSelectUnionStatement.GetLeft().GetColumns();
			SqlCollection<SqlColumn> rightColumns = sqlSelectUnionStatement.GetRight().GetColumns();
			// The count check runs only when both sides expose a column collection.
			if (leftColumns != null && rightColumns != null && leftColumns.Size() != rightColumns.Size())
			{
				throw new System.Exception("Queries combined using a UNION operator must have an equal number of expressions in their target lists");
			}
			SqlTable sqlTable = tables.Get(0);
			SqlColumn sqlColumn = new SqlWildcardColumn(sqlTable);
			// Stored so that GetColumns2 returns this same wildcard, bound to the table, instead
			// of a tableless one.
			wildcardColumn = sqlColumn;
			ExpressionBase expression = new UnionColumnExpression(0, sqlColumn.GetColumnName(), sqlColumn.GetAlias(), sqlTable);
			using (ItemEnumerator2<ColumnNode> enumerator = ExpandColumnNodes(expression, null, null, false, tables).Iterate())
			{
				while (enumerator.MoveNext())
				{
					ColumnNode current = enumerator.s;
					ResolveColumn(current, tables);
				}
			}
		}

		protected override SqlCollection<SqlExpression> GetGroupBy2(SqlStatement statement)
		{
			return null;
		}

		protected override SqlCollection<SqlOrderSpec> GetOrderBy2(SqlStatement statement)
		{
			return ((SqlSelectUnionStatement)statement).GetOrderBy();
		}

		protected override void ApplyHavingClause(SqlStatement statement, ItemList<SqlTable> tables)
		{
		}

		protected override SqlCollection<SqlColumn> GetColumns2(SqlStatement statement)
		{
			SqlCollection<SqlColumn> sqlCollection = new SqlCollection<SqlColumn>();
			// Falls back to a tableless wildcard when ProcessSelectColumns has not run yet; in
			// either case the select list is a single wildcard.
			if (wildcardColumn == null)
			{
				wildcardColumn = new SqlWildcardColumn();
			}
			sqlCollection.Add(wildcardColumn);
			return sqlCollection;
		}

		protected override SqlTable BuildCrossJoin(SqlStatement statement, SqlTable table)
		{
			return table;
		}

		protected override void ExpandJoinTables(ItemList<SqlTable> tables)
		{
		}

		protected override void ApplyLimitClause(SqlStatement statement, QueryContext2 context)
		{
			SqlSelectUnionStatement sqlSelectUnionStatement = (SqlSelectUnionStatement)statement;
			// The union's limit goes to SetTableCount and its offset to SetColumnCount.
			context.SetTableCount(sqlSelectUnionStatement.GetLimit());
			context.SetColumnCount(sqlSelectUnionStatement.GetOffset());
		}
	}
}
