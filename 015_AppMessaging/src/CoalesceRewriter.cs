/*
 * Rewrites a COALESCE formula column into an equivalent CASE formula column with the same alias.
 * IsKey picks COALESCE columns with at least two arguments, and BuildExpression returns any column
 * not named COALESCE unchanged.
 */
using EvdeFen.Sql;

namespace App.Messaging
{
	sealed class CoalesceRewriter : IColumnExpressionBuilder
	{
		private const string FuncCOALESCE = "COALESCE";

		public SqlExpression BuildExpression(SqlColumn column)
		{
			if (!StringUtil.EqualsIgnoreCase(FuncCOALESCE, column.GetColumnName()))
			{
				return column;
			}

			SqlCollection<SqlExpression> parameters = new SqlCollection<SqlExpression>();
			parameters.Add(null);
			// The cast holds for columns that IsKey accepts. For COALESCE(a, b, c) the loop yields
			// [null, a IS NOT NULL, a, b IS NOT NULL, b], and the last argument c follows as the
			// fallback.
			SqlFormulaColumn coalesce = (SqlFormulaColumn)column;
			for (int i = 0; i < coalesce.GetParameters().Size() - 1; i++)
			{
				SqlExpression cExpr = coalesce.GetParameters().Get(i);
				SqlCriteria criteria = new SqlCriteria(cExpr, ComparisonType.IS_NOT, new SqlValueExpression(SqlValue.GetNullValueInstance()));
				parameters.Add(criteria);
				parameters.Add(cExpr);
			}
			parameters.Add(coalesce.GetParameters().Get(coalesce.GetParameters().Size() - 1));
			if (coalesce.HasAlias())
			{
				return new SqlFormulaColumn("CASE", coalesce.GetAlias(), parameters);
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
			return StringUtil.EqualsIgnoreCase(FuncCOALESCE, fColumn.GetColumnName()) && fColumn.GetParameters().Size() > 1;
		}
	}
}
