/*
 * Detects SQL expressions that are pure trees of CONCAT operations and rewrites them into one
 * formula column whose parameters are the flattened operands. IsReplaced and GetReplacement are
 * the hooks inherited from ConditionComparerBase, and both rely on CollectConcatOperands to test
 * and flatten the tree. Each collected operand is passed back through
 * QueryRewriter.RewriteExpression with this instance, so concatenations nested inside operands are
 * rewritten too.
 */
namespace DataAccess
{
	using global::EvdeFen.Sql;
	internal sealed class ConcatFormulaRewriter : ConditionComparerBase
	{
		public override bool IsReplaced(EvdeFen.Sql.SqlExpression expression, EvdeFen.Sql.SqlExpression parent) { return IsConcatenation(expression, parent); }
		public override EvdeFen.Sql.SqlExpression GetReplacement(EvdeFen.Sql.SqlExpression expression, EvdeFen.Sql.SqlExpression parent) { return RewriteFormulaColumn(expression, parent); }

		public ConcatFormulaRewriter()
		{
		}
		static ConcatFormulaRewriter()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}
		public  bool IsConcatenation(global::EvdeFen.Sql.SqlExpression expression, global::EvdeFen.Sql.SqlExpression column)
		{
			bool result;
			// A null collection makes the walk a pure test, with nothing gathered.
			result = CollectConcatOperands(expression, null);
			return result;
		}
		private  bool CollectConcatOperands(global::EvdeFen.Sql.SqlExpression expression, global::EvdeFen.Sql.SqlCollection<EvdeFen.Sql.SqlExpression> operands)
		{
			SqlOperationExpression operation;
			if ((object)expression is SqlOperationColumn)
			{
				operation = (SqlOperationExpression)(object)((SqlOperationColumn)(object)expression).GetExpr();
			}
			else if ((object)expression is SqlOperationExpression)
			{
				operation = (SqlOperationExpression)(object)expression;
			}
			else
			{
				return false;
			}
			if (operation.GetOperator() != SqlOperationType.CONCAT)
			{
				return false;
			}
			bool leftMatches = true;
			// A nested operation must itself be a CONCAT, so a || (b + c) fails as a whole, while
			// (a || b) || c yields the operands a, b and c in left-to-right order.
			if ((object)operation.GetLeft() is SqlOperationExpression)
			{
				leftMatches = CollectConcatOperands(operation.GetLeft(), operands);
			}
			else if (operands != null)
			{
				operands.Add(operation.GetLeft());
			}
			bool rightMatches = true;
			if ((object)operation.GetRight() is SqlOperationExpression)
			{
				rightMatches = CollectConcatOperands(operation.GetRight(), operands);
			}
			else if (operands != null)
			{
				operands.Add(operation.GetRight());
			}
			return leftMatches && rightMatches;
		}
		public  global::EvdeFen.Sql.SqlExpression RewriteFormulaColumn(global::EvdeFen.Sql.SqlExpression expression, global::EvdeFen.Sql.SqlExpression column)
		{
			ISqlCloneable result;
			if ((object)expression is SqlOperationColumn)
			{
				SqlColumn operationColumn = (SqlColumn)(object)expression;
				SqlOperationExpression operation = (SqlOperationExpression)(object)operationColumn.GetExpr();
				SqlExpression rewritten = RewriteFormulaColumn(operation, operationColumn);
				// Reference equality shows the inner rewrite changed nothing, so the original
				// column is returned as is.
				if ((object)rewritten == (object)operation)
				{
					result = operationColumn;
				}
				else if (operationColumn.HasAlias() && (object)rewritten is SqlFormulaColumn)
				{
					SqlFormulaColumn formula = (SqlFormulaColumn)(object)rewritten;
					result = new SqlFormulaColumn(formula.GetColumnName(), operationColumn.GetAlias(), formula.GetParameters());
				}
				else
				{
					result = rewritten;
				}
			}
			else
			{
				SqlCollection<SqlExpression> operands = new SqlCollection<SqlExpression>();
				if (!CollectConcatOperands(expression, operands))
				{
					// Anything that is not a pure CONCAT tree comes back unchanged.
					result = expression;
				}
				else
				{
					for (int index = 0; index < operands.Size(); index++)
					{
						SqlExpression operand = operands.Get(index) as SqlExpression;
						// An operand slot is replaced only when the rewriter returns a different
						// object.
						SqlExpression rewrittenOperand = QueryRewriter.RewriteExpression(operand, expression, this) as SqlExpression;
						if ((object)rewrittenOperand != (object)operand)
						{
							operands.Set(index, rewrittenOperand);
						}
					}
					result = new SqlFormulaColumn(ResponseParser.DecodeStringAlternate(6, 333531084, 'Ø'), operands);
				}
			}
			return (object)result as SqlExpression;
		}
	}
}
