/*
 * Rewrites a two-argument NULLIF formula column into a CASE formula column with the same alias.
 * Any column not named NULLIF is returned as it is.
 */
using EvdeFen.Sql;

namespace App.Messaging
{
	sealed class NullIfRewriter : IColumnExpressionBuilder
	{
		private const string FuncNULLIF = "NULLIF";

		public SqlExpression BuildExpression(SqlColumn column)
		{
			if (!StringUtil.EqualsIgnoreCase(FuncNULLIF, column.GetColumnName()))
			{
				return column;
			}

			SqlFormulaColumn nullif = (SqlFormulaColumn)column;
			SqlCollection<SqlExpression> parameters = new SqlCollection<SqlExpression>();
			parameters.Add(null);
			// NULLIF(x, y) becomes [null, x <> y, x, NULL]. x is returned while it differs from y,
			// and the null literal is the fallback, which matches what NULLIF does.
			SqlCriteria criteria = new SqlCriteria(nullif.GetParameters().Get(0), ComparisonType.NOT_EQUAL, nullif.GetParameters().Get(1));
			parameters.Add(criteria);
			parameters.Add(nullif.GetParameters().Get(0));
			parameters.Add(new SqlValueExpression(SqlValue.GetNullValueInstance()));
			if (column.HasAlias())
			{
				return new SqlFormulaColumn("CASE", nullif.GetAlias(), parameters);
			}
			else
			{
				return new SqlFormulaColumn("CASE", parameters);
			}
		}

		public bool IsKey(SqlColumn column)
		{
			if (!(column is SqlFormulaColumn))
			{
				return false;
			}
			SqlFormulaColumn fColumn = (SqlFormulaColumn)column;
			// Exactly two parameters are required, since BuildExpression reads indexes zero and
			// one.
			return StringUtil.EqualsIgnoreCase(FuncNULLIF, fColumn.GetColumnName()) && 2 == fColumn.GetParameters().Size();
		}
	}
}
