/*
 * Finds constant columns whose value expression names a variable starting with @@. It rewrites
 * them as SYSTEM_VARIABLE formula columns that hold that name as a string literal and keep their
 * alias.
 */
using System;
using EvdeFen.Sql;

namespace App.Messaging
{
	sealed class SystemVariableRewriter : IColumnExpressionBuilder
	{
		public SqlExpression BuildExpression(SqlColumn column)
		{
			// The cast holds for columns that IsKey accepts; for @@X the result is
			// SYSTEM_VARIABLE('@@X').
			SqlValueExpression svc = (SqlValueExpression)column.GetExpr();
			SqlCollection<SqlExpression> parameters = new SqlCollection<SqlExpression>();
			parameters.Add(new SqlValueExpression(SqlValueType.STRING, svc.GetParameterName()));
			if (column.HasAlias())
			{
				return new SqlFormulaColumn("SYSTEM_VARIABLE", column.GetAlias(), parameters);
			}
			else
			{
				return new SqlFormulaColumn("SYSTEM_VARIABLE", parameters);
			}
		}

		public bool IsKey(SqlColumn column)
		{
			if (!(column is SqlConstantColumn))
			{
				return false;
			}
			SqlConstantColumn cColumn = (SqlConstantColumn)column;
			if (!ExpressionParser.IsValueExpression(cColumn.GetExpr()))
			{
				return false;
			}
			string empVal = ((SqlValueExpression)cColumn.GetExpr()).GetParameterName();
			// A null parameter name is rejected before the prefix test.
			if (empVal != null && empVal.StartsWith("@@"))
			{
				return true;
			}
			return false;
		}
	}
}
