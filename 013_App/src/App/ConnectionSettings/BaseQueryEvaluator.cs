/*
 * Prepares a statement builder for each SELECT and uses it to decide whether criteria can be
 * evaluated. EvaluateQuery resolves the table, has the subclass create the visitor through
 * PrepareVisitor, loads the statement into it, and then defers to the base evaluator.
 */
using System;
using System.Runtime.CompilerServices;

namespace App.ConnectionSettings
{
	abstract class BaseQueryEvaluator : SqlEvaluatorBase
	{
		protected SqlStatementBuilderBase visitor;

		protected TableDescriptor currentTable;

		public abstract void PrepareVisitor();

		protected internal override EvdeFen.Sql.IQueryEvaluationResult EvaluateQuery(EvdeFen.Sql.SqlQueryStatement queryStatement)
		{
			// Any exception during setup is discarded, so base evaluation still runs. If
			// PrepareVisitor never ran, the visitor stays null and CanEvaluateExpression reports
			// false.
			try
			{
				this.currentTable = SqlHelper.S(this.axt, queryStatement.GetTableName());
				this.PrepareVisitor();
				this.visitor.SetDataAccessor(this.currentTable);
				this.visitor.SetStatementType(EvdeFen.Sql.StatementType.SELECT);
				this.visitor.SetTableName(queryStatement.GetTableName());
				this.visitor.SetStatement(queryStatement);
			}
			catch (Exception)
			{
			}
			EvdeFen.Sql.IQueryEvaluationResult result = base.EvaluateQuery(queryStatement);
			return result;
		}

		protected internal override bool CanEvaluateExpression(EvdeFen.Sql.SqlExpression expression)
		{
			bool result;
			if (this.visitor == null)
			{
				result = false;
			}
			else
			{
				try
				{
					result = this.visitor.BuildCriteria(expression, null, false);
				}
				catch (Exception)
				{
					result = false;
				}
			}
			return result;
		}
	}
}
