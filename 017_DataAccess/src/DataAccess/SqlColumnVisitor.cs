/*
 * Two SqlModifier subclasses rewrite parts of a SQL tree. SqlColumnVisitor gives unaliased
 * constant, operation and subquery columns a name and passes every other column to the base
 * traversal. SqlExpressionVisitor, while the inherited clause is COLUMNS, wraps each subquery
 * expression with the SQL text that SqlBuilder builds for it.
 */
using EvdeFen.Sql;

namespace DataAccess
{

	internal sealed class SqlColumnVisitor : SqlModifier
	{
		/// <summary>
		/// One counter serves all three column kinds, so a constant and then an operation column
		/// get suffixes 0 and 1.
		/// </summary>
		private int aliasIndex = 0;

		protected override SqlColumn Visit(SqlColumn a)
		{
			string text = null;
			if (a is SqlConstantColumn)
			{
				ColumnUtilities utilities = new ColumnUtilities();
				SqlConstantColumn obj2 = (SqlConstantColumn)a;
				if (null == a.GetAlias())
				{
					if (utilities.IsMappable(a))
					{
						SqlValueExpression val = (SqlValueExpression)a.GetExpr();
						string text2 = val.GetParameterName();
						// Drops the parameter name's first two characters; a shorter name throws
						// ArgumentOutOfRangeException.
						text = text2.Substring(2);
					}
					else
					{
						text = TDS.Core.TDS_Token.DecodeCachedString(typeof(MelmeTro.core.EvdeFenConnection.Properties), 3, 1094184562) + aliasIndex++;
					}
					// Returning the new column skips base.Visit, so this column's expression is
					// not traversed further.
					return new SqlConstantColumn(text, (SqlValueExpression)obj2.GetExpr());
				}
			}
			else if (a is SqlOperationColumn)
			{
				SqlOperationColumn val2 = (SqlOperationColumn)a;
				if (null == a.GetAlias())
				{
					text = TDS.Core.TDS_Token.DecodeCachedString(typeof(XteaBlockEncryptor), 6, 1094184567) + aliasIndex++;
					return new SqlOperationColumn(text, (SqlOperationExpression)val2.GetExpr());
				}
			}
			else if (a is SqlSubQueryColumn)
			{
				SqlSubQueryColumn val3 = (SqlSubQueryColumn)a;
				if (null == a.GetAlias())
				{
					text = TDS.Core.TDS_Token.DecodeCachedString(typeof(MelmeTro.core.JsonStreamFlatten), 8, 1094184569) + aliasIndex++;
					return new SqlSubQueryColumn(text, (SqlSubQueryExpression)val3.GetExpr());
				}
			}
			// Reached by aliased columns, by mappable-less kinds not handled above, and by any
			// other column type.
			return base.Visit(a);
		}
	}

	internal sealed class SqlExpressionVisitor : SqlModifier
	{
		protected override SqlExpression Visit(SqlExpression a)
		{
			object obj = null;
			// _clause is inherited traversal state, so subqueries outside the columns clause go to
			// base.Visit.
			if (a is SqlSubQueryExpression && _clause == CLAUSE_TYPE.COLUMNS)
			{
				SqlSubQueryExpression val = (SqlSubQueryExpression)a;
				obj = new SqlSubQueryColumn(SqlBuilder.CreateBuilder().Build((SqlStatement)val.GetQuery()), false, val);
			}
			else
			{
				obj = base.Visit(a);
			}
			return obj as SqlExpression;
		}
	}
}
