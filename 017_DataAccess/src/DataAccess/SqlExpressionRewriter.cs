/*
 * Walks an SQL expression tree and rebuilds only the parts a subclass changes, returning the same
 * instance when nothing changed. HasChanged starts the walk and caches the result.
 * RewriteExpression sends columns to RewriteColumn and condition nodes to RewriteConditionNode,
 * and these call RewriteExpression on their children, so an override of any hook is reached at
 * every depth. Changes are detected by reference comparison, so an override must return its input
 * object to mean unchanged. Context records which kind of expression the walk first met.
 */
using System;
using EvdeFen.Sql;

namespace DataAccess
{
	// Expression replacer
	internal abstract partial class SqlExpressionRewriter
	{
		/// <summary>
		/// The kind of expression a rewrite started from.
		/// </summary>
		protected internal enum ExpressionContext
		{
			None,
			Column,
			Condition,
			Formula,
		}

		/// <summary>
		/// Set by HasChanged to the root being rewritten; GetCachedExpression returns that same
		/// call's result, so HasChanged must run first.
		/// </summary>
		protected internal SqlExpression CurrentExpression;
		/// <summary>
		/// Set only while it is None, so it keeps the first kind dispatched; RewriteFormulaColumn
		/// switches it to Formula for its parameters and then puts back the earlier value.
		/// </summary>
		protected internal ExpressionContext Context;
		private SqlExpression cachedExpression;

		protected internal SqlExpressionRewriter()
		{
			this.Context = ExpressionContext.None;
		}

		protected internal bool HasChanged(SqlExpression expression)
		{
			this.CurrentExpression = expression;
			this.cachedExpression = this.RewriteExpression(this.CurrentExpression);
			// Reference comparison: true whenever any rewrite step produced a new object, even one
			// equal in content.
			return !(this.cachedExpression == this.CurrentExpression);
		}

		protected internal SqlExpression GetCachedExpression()
		{
			return this.cachedExpression;
		}

		protected internal virtual SqlExpression RewriteExpression(SqlExpression expression)
		{
			if (expression is SqlColumn)
			{
				if (this.Context == ExpressionContext.None)
				{
					this.Context = ExpressionContext.Column;
				}
				return this.RewriteColumn((SqlColumn)expression);
			}
			if (expression is SqlConditionNode)
			{
				if (this.Context == ExpressionContext.None)
				{
					this.Context = ExpressionContext.Condition;
				}
				return this.RewriteConditionNode((SqlConditionNode)expression);
			}
			// Anything that is neither a column nor a condition node, such as a value expression,
			// is returned untouched and not searched.
			return expression;
		}

		protected internal virtual SqlColumn RewriteColumn(SqlColumn column)
		{
			SqlExpression expression = column;
			if (column is SqlGeneralColumn)
			{
				return this.RewriteGeneralColumn((SqlGeneralColumn)column);
			}
			if (column is SqlFormulaColumn)
			{
				return this.RewriteFormulaColumn((SqlFormulaColumn)column);
			}
			if (column is SqlOperationColumn)
			{
				return this.RewriteOperationColumn((SqlOperationColumn)column);
			}
			if (column is SqlConstantColumn)
			{
				return this.RewriteConstantColumn((SqlConstantColumn)column);
			}
			if (column is SqlSubQueryColumn)
			{
				return this.RewriteSubQueryColumn((SqlSubQueryColumn)column);
			}
			return expression as SqlColumn;
		}

		protected internal virtual SqlColumn RewriteGeneralColumn(SqlGeneralColumn column)
		{
			SqlExpression expression = column;
			return expression as SqlColumn;
		}

		protected internal virtual SqlColumn RewriteFormulaColumn(SqlFormulaColumn column)
		{
			// Always builds a new formula column, even if no parameter changed, so HasChanged
			// reports true for any tree whose walk reaches a formula column.
			object parameters = new SqlCollection<SqlExpression>();
			// Saved so the outer context comes back afterwards; for example, a formula met in a
			// column-rooted walk sees Formula for its parameters, then Context returns to Column.
			ExpressionContext previous = this.Context;
			this.Context = ExpressionContext.Formula;
			SqlCollectionEnum<SqlExpression> enumerator = column.GetParameters().GetEnumerator();
			try
			{
				while (enumerator.MoveNext())
				{
					object rewritten = this.RewriteExpression(enumerator.Current);
					(parameters as SqlCollection<SqlExpression>).Add(rewritten as SqlExpression);
				}
			}
			finally
			{
				if (enumerator != null)
				{
					((IDisposable)enumerator).Dispose();
				}
			}
			this.Context = previous;
			object result = new SqlFormulaColumn(column.GetColumnName(), column.GetAlias(), (SqlCollection<SqlExpression>)parameters);

			return (object)result as SqlColumn;
		}

		protected internal virtual SqlColumn RewriteOperationColumn(SqlOperationColumn column)
		{
			object expression = column.GetExpr();
			object operation = expression;
			object left = (expression as SqlOperationExpression).GetLeft();
			object right = (expression as SqlOperationExpression).GetRight();
			ISqlCloneable newLeft = this.RewriteExpression(left as SqlExpression);
			object newRight = this.RewriteExpression(right as SqlExpression);
			// Example: if only the right operand is rewritten, a new operation expression keeps
			// the original operator and left object, and the check below wraps it in a new column
			// with the same alias.
			if (newLeft as SqlExpression != left as SqlExpression || newRight as SqlExpression != right as SqlExpression)
			{
				operation = new SqlOperationExpression((expression as SqlOperationExpression).GetOperator(), newLeft as SqlExpression, newRight as SqlExpression);
			}
			if ((SqlOperationExpression)operation != expression as SqlOperationExpression)
			{
				return new SqlOperationColumn(column.GetAlias(), operation as SqlOperationExpression);
			}
			return column;
		}

		protected internal virtual SqlColumn RewriteSubQueryColumn(SqlSubQueryColumn column)
		{
			// Subqueries are not entered; the column comes back unchanged.
			SqlExpression expression = column;
			return (object)expression as SqlColumn;
		}

		protected internal virtual SqlColumn RewriteConstantColumn(SqlConstantColumn column)
		{
			object value = column;
			return value as SqlColumn;
		}

		protected internal virtual SqlConditionNode RewriteConditionNode(SqlConditionNode node)
		{
			SqlConditionNode original;
			if (node is SqlCondition)
			{
				original = (SqlCondition)node;
				object left = (original as SqlCondition).GetLeft();
				ISqlCloneable newLeft = this.RewriteExpression(left as SqlExpression);
				object right = (original as SqlCondition).GetRight();
				ISqlCloneable newRight = this.RewriteExpression(right as SqlExpression);
				// Each side goes through RewriteExpression, which sends condition children back to
				// the virtual RewriteConditionNode, so a subclass override also handles nested
				// conditions.
				if (newLeft as SqlExpression != left as SqlExpression || (SqlExpression)newRight != right as SqlExpression)
				{
					node = new SqlCondition(newLeft as SqlExpression, (node as SqlCondition).GetLogicOp(), newRight as SqlExpression);
				}
				return node;
			}
			if (node is SqlCriteria)
			{
				original = (SqlCriteria)node;
				object left = (original as SqlCriteria).GetLeft();
				ISqlCloneable newLeft = this.RewriteExpression(left as SqlExpression);
				object right = (original as SqlCriteria).GetRight();
				ISqlCloneable newRight = this.RewriteExpression(right as SqlExpression);
				if (newLeft as SqlExpression != left as SqlExpression || (SqlExpression)newRight != right as SqlExpression)
				{
					// Operator, custom operator and escape are copied from the original, so only
					// the operands differ.
					node = new SqlCriteria(newLeft as SqlExpression, (original as SqlCriteria).GetOperator(), ((SqlCriteria)original).GetCustomOp(), newRight as SqlExpression, ((SqlCriteria)original).GetEscape());
				}
				return node;
			}
			if (!(node is SqlConditionNot))
			{
				return node;
			}
			original = (SqlConditionNot)node;
			ISqlCloneable condition = this.RewriteExpression((original as SqlConditionNot).GetCondition());
			// A NOT is rebuilt only when its inner condition came back as a different object.
			if ((SqlExpression)condition != (original as SqlConditionNot).GetCondition())
			{
				return new SqlConditionNot(condition as SqlExpression);
			}
			return node;
		}


	}
}
