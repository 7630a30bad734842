/*
 * Replaces a reference to a column of the query behind a table with the column that query defines
 * under that alias. IsSameTableColumn accepts a SqlGeneralColumn that is either unqualified or
 * qualified by the table's alias, and whose name matches, ignoring case, the alias of one of the
 * query's columns. RebindColumn takes the first such query column and runs it through
 * QueryRewriter with a ColumnAliasRewriter for the same table. It then wraps the result in a new
 * column with a chosen table and name.
 */
using EvdeFen.Sql;
using MelmeTro.core;

namespace DataAccess
{
	internal sealed class ColumnRewriter2 : ConditionComparerBase
	{
		public override bool IsReplaced(EvdeFen.Sql.SqlExpression expression, EvdeFen.Sql.SqlExpression parent) { return IsSameTableColumn(expression, parent); }
		public override EvdeFen.Sql.SqlExpression GetReplacement(EvdeFen.Sql.SqlExpression expression, EvdeFen.Sql.SqlExpression parent) { return RebindColumn(expression, parent); }

		private readonly SqlTable table;

		public ColumnRewriter2(SqlTable table)
		{
			this.table = table;
		}

		public bool IsSameTableColumn(SqlExpression expression, SqlExpression parent)
		{
			SqlGeneralColumn column = expression as SqlGeneralColumn;
			if (column == null)
			{
				return false;
			}
			if (column.GetTable() != null && !Utilities.EqualIgnoreCase(column.GetTable().GetAlias(), table.GetAlias()))
			{
				return false;
			}
			foreach (SqlColumn queryColumn in table.GetQuery().GetColumns())
			{
				if (Utilities.EqualIgnoreCase(column.GetColumnName(), queryColumn.GetAlias()))
				{
					return true;
				}
			}
			return false;
		}

		public SqlExpression RebindColumn(SqlExpression expression, SqlExpression parent)
		{
			SqlGeneralColumn column = expression as SqlGeneralColumn;
			if (column == null)
			{
				return expression;
			}
			SqlColumn match = null;
			foreach (SqlColumn queryColumn in table.GetQuery().GetColumns())
			{
				if (Utilities.EqualIgnoreCase(column.GetColumnName(), queryColumn.GetAlias()))
				{
					match = queryColumn;
					break;
				}
			}
			if (null == match)
			{
				return expression;
			}
			SqlColumn rewritten = (SqlColumn)QueryRewriter.RewriteExpression(match, null, new ColumnAliasRewriter(table));
			// With joins, the matched query column keeps its own table; otherwise the reference's
			// original qualifier is carried over.
			SqlTable columnTable = table.GetQuery().GetJoins().Size() > 0 ? match.GetTable() : column.GetTable();
			// Only a column with no parent keeps its alias as the new name.
			string alias = parent == null ? column.GetAlias() : null;
			return (SqlExpression)new QueryColumnBuilder().WithExpression(rewritten).WithTable(columnTable).WithName(alias)
				.Build();
		}

		static ColumnRewriter2()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}
	}
}
