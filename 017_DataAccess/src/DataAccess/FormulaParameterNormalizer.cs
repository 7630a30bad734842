/*
 * Changes a formula column in place when it has exactly two parameters and its second is a literal
 * matching a resolved string: that literal is removed and a string literal and a number literal
 * are appended. The same column instance is returned whether or not it changed, so callers see the
 * change on the original object.
 */
using System.Collections.Generic;
using EvdeFen.Sql;
using MelmeTro.core;

namespace DataAccess
{
	internal sealed class FormulaParameterNormalizer : IColumnExpressionMapper
	{
		static FormulaParameterNormalizer()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}

		public SqlExpression MapColumn(SqlColumn column)
		{
			SqlFormulaColumn formula = (SqlFormulaColumn)column;
			SqlExpression parameter = formula.GetParameters().Get(1);

			if (parameter is SqlValueExpression)
			{
				string text = ((SqlValueExpression)parameter).GetParameterValueAsString();

				if (Utilities.EqualIgnoreCase(text, DaemonDataSourceFactory.ResolveName('e', 2, 1485160995, typeof(Community.CsharpSqlite.Sqlite3.smdxOpen))))
				{
					SqlCollection<SqlExpression> parameters = formula.GetParameters();

					// After Remove one parameter is left and the two Adds bring it to three, so
					// IsMappable, which needs exactly two, rejects the column on a second pass.
					parameters.Remove(parameter);

					parameters.Add(new SqlValueExpression(SqlValueType.STRING, ConnectionOption.DecodeString(11, 1116026300, 5)));
					// The number literal's value is a string from ResolveName, tagged with type
					// NUMBER.
					parameters.Add(new SqlValueExpression(SqlValueType.NUMBER, DaemonDataSourceFactory.ResolveName('\u0017', 6, 1485161774, typeof(nsoftware.IPWorksEncrypt.DefaultEElgamalEvents))));
				}
			}

			return column;
		}

		public bool IsMappable(SqlColumn column)
		{
			if (!(column is SqlFormulaColumn))
			{
				return false;
			}

			if (!Utilities.EqualIgnoreCase(column.GetColumnName(), StringResolver.DecodeString(2L, null, 994155425, 2)))
			{
				return false;
			}

			return ((SqlFormulaColumn)column).GetParameters().Size() == 2;
		}
	}
}
