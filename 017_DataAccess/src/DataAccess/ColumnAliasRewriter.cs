/*
 * Rebinds every SqlGeneralColumn it is asked about to a new SqlTable that carries the given
 * table's alias, through the IsReplaced and GetReplacement pair it overrides from
 * ConditionComparerBase. IsReplaced selects each general column, and CloneWithAlias builds the
 * replacement.
 */
using EvdeFen.Sql;
using MelmeTro.core;

namespace DataAccess
{
	internal sealed class ColumnAliasRewriter : ConditionComparerBase
	{
		public override bool IsReplaced(EvdeFen.Sql.SqlExpression expression, EvdeFen.Sql.SqlExpression parent) { return IsGeneralColumn(expression, parent); }
		public override EvdeFen.Sql.SqlExpression GetReplacement(EvdeFen.Sql.SqlExpression expression, EvdeFen.Sql.SqlExpression parent) { return CloneWithAlias(expression, parent); }

		private readonly SqlTable table;

		public ColumnAliasRewriter(SqlTable table)
		{
			this.table = table;
		}

		public bool IsGeneralColumn(SqlExpression expression, SqlExpression parent)
		{
			return expression is SqlGeneralColumn;
		}

		public SqlExpression CloneWithAlias(SqlExpression expression, SqlExpression parent)
		{
			// Any join in the query leaves the column unchanged, so rebinding happens only for
			// single-table queries.
			if (table.GetQuery().GetJoins().Size() > 0)
			{
				return expression;
			}
			SqlGeneralColumn column = (SqlGeneralColumn)expression;
			// Only when no parent is given is the column's alias matched, ignoring case, against
			// the query's column aliases. The first match is wrapped instead of the original, and
			// with no match the column itself is wrapped.
			if (parent == null)
			{
				foreach (SqlColumn queryColumn in table.GetQuery().GetColumns())
				{
					if (Utilities.EqualIgnoreCase(column.GetAlias(), queryColumn.GetAlias()))
					{
						return (SqlExpression)new QueryColumnBuilder().WithExpression(queryColumn).WithTable(new SqlTable(table.GetAlias())).Build();
					}
				}
			}
			return (SqlExpression)new QueryColumnBuilder().WithExpression(expression).WithTable(new SqlTable(table.GetAlias())).Build();
		}

		static ColumnAliasRewriter()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}
	}
}
