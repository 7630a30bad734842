/*
 * Rebinds column references in a statement to the single table passed to the constructor, keeping
 * only each column's name. What it does depends on which clause the base visitor reports it is in.
 */
using EvdeFen.Sql;

namespace App.Messaging
{
	sealed class TableBindingModifier : SqlModifier
	{
		SqlTable table;

		public TableBindingModifier(SqlTable table)
		{
			this.table = table;
		}

		protected override SqlColumn Visit(SqlColumn node)
		{
			if (node is SqlGeneralColumn)
			{
				SqlColumn orgNode = node;
				if (_clause == CLAUSE_TYPE.CRITERIA || _clause == CLAUSE_TYPE.HAVING)
				{
					// In the criteria and HAVING clauses, the column's own table qualifier is
					// dropped, so x.price becomes price bound to the given table.
					node = new SqlGeneralColumn(table, orgNode.GetColumnName());
				}
				else if (_clause == CLAUSE_TYPE.ORDERBY)
				{
					// ORDER BY and GROUP BY entries are first passed to ColumnRewriter along with
					// the select list. The column it returns supplies the name that is rebound.
					node = ColumnRewriter.ConvertGeneralColumnForOrderBy(orgNode, _statement.GetColumns());
					node = new SqlGeneralColumn(table, node.GetColumnName());
				}
				else if (_clause == CLAUSE_TYPE.GROUPBY)
				{
					node = ColumnRewriter.ConvertGeneralColumnForOrderBy(orgNode, _statement.GetColumns());
					node = new SqlGeneralColumn(table, node.GetColumnName());
				}
			}
			else if (node is SqlOperationColumn || node is SqlConstantColumn)
			{
				// Do nothing - already processed
			}
			else if (node is SqlFormulaColumn)
			{
				// Formula columns are rebuilt with every parameter visited only in the criteria,
				// GROUP BY and ORDER BY clauses; in HAVING or the select list they stay as they
				// are.
				if (_clause == CLAUSE_TYPE.CRITERIA || _clause == CLAUSE_TYPE.GROUPBY || _clause == CLAUSE_TYPE.ORDERBY)
				{
					var orgNode = (SqlFormulaColumn)node;
					var parameters = new SqlCollection<SqlExpression>();
					foreach (var parameter in orgNode.GetParameters())
					{
						parameters.Add(Visit(parameter));
					}
					node = new SqlFormulaColumn(orgNode.GetColumnName(), orgNode.GetAlias(), parameters, false, orgNode.GetOverClause());
				}
			}
			return node;
		}

		protected override SqlOrderSpec Visit(SqlOrderSpec node)
		{
			if (_clause == CLAUSE_TYPE.ORDERBY && node.GetExpr() is SqlColumn)
			{
				// Sort direction and null placement are carried over unchanged.
				node = new SqlOrderSpec(Visit((SqlColumn)node.GetExpr()), node.GetOrder(), node.IsNullsFirst(), node.HasNulls());
			}
			return node;
		}

		// exists, in 系の引数である Select 文は、単体の Select 文としてSqlModifiedされるため、副問い合わせテーブル化後の内容がこれに反映されてしまうと
		// SQLエラーになります。よって、Select 文以下はModifiedから除外します。
		protected override SqlConditionNode Visit(SqlConditionNode node)
		{
			if (node is SqlConditionExists)
			{
				return node;
			}
			else if (node is SqlConditionInSelect)
			{
				return node;
			}
			return base.Visit(node);
		}

		// DBのスキーマなどのテーブル部分を変換しても仕方がないのでそのままかえします。
		protected override SqlTable Visit(SqlTable node)
		{
			return node;
		}
	}
}
