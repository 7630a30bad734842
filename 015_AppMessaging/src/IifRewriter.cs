/*
 * Rewrites a three-argument IIF formula column into a CASE formula column with the same alias.
 * IsKey requires exactly three parameters, which BuildExpression reads by index.
 */
using EvdeFen.Sql;

namespace App.Messaging
{
	sealed class IifRewriter : IColumnExpressionBuilder
	{
		private const string FuncIIF = "IIF";

		public SqlExpression BuildExpression(SqlColumn column)
		{
			if (!StringUtil.EqualsIgnoreCase(FuncIIF, column.GetColumnName()))
			{
				return column;
			}

			SqlFormulaColumn iif = (SqlFormulaColumn)column;
			SqlCollection<SqlExpression> parameters = new SqlCollection<SqlExpression>();

			// As in the other CASE rewriters, slot zero stays null. IIF(c, x, y) becomes [null, c,
			// x, y]: the condition, then the true and false results.
			parameters.Add(null);

			parameters.Add(iif.GetParameters().Get(0));
			parameters.Add(iif.GetParameters().Get(1));
			parameters.Add(iif.GetParameters().Get(2));

			if (column.HasAlias())
			{
				return new SqlFormulaColumn("CASE", iif.GetAlias(), parameters);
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
			return StringUtil.EqualsIgnoreCase(FuncIIF, fColumn.GetColumnName()) && 3 == fColumn.GetParameters().Size();
		}
	}
}
