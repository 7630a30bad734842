/*
 * Renders a term as its parameter name only when it is a constant column wrapping a parameter
 * value whose name passes the StringMatcher3 check against "Number"; every other term yields null.
 */
using EvdeFen.Sql;

namespace DataAccess
{
	internal sealed class ParameterNameDialect : Dialect
	{
		public override string WriteTerm(SqlExpression pTerm)
		{
			string result = null;
			if (pTerm is SqlConstantColumn)
			{
				SqlConstantColumn sqlConstantColumn = (SqlConstantColumn)pTerm;
				if (sqlConstantColumn.GetExpr() is SqlValueExpression)
				{
					SqlValueExpression sqlValueExpression = (SqlValueExpression)(sqlConstantColumn as SqlConstantColumn).GetExpr();
					if (sqlValueExpression.IsParameter())
					{
						if (StringMatcher3.Matches<string, string>(sqlValueExpression.GetParameterName(), "Number", 'ν', 'ϝ'))
						{
							result = sqlValueExpression.GetParameterName();
						}
					}
				}
			}
			return result;
		}

		static ParameterNameDialect()
		{
			// Runs before Instance is assigned, so this registration happens before the shared
			// dialect can be read.
			QueryNormalizer2.RegisterResourceResolver();
			ParameterNameDialect.Instance = new ParameterNameDialect();
		}

		public static ParameterNameDialect Instance;
	}
}
