/*
 * Adapts StatementFilterBuilder to the query evaluator. OnInitializeTranslator must run first to
 * create the builder and initialize TableRegistry; otherwise both checks return false.
 */
namespace App.Messaging
{
	internal class FilterStatementHandler : QueryEvaluatorBase
	{
		public override void OnInitializeTranslator()
		{
			this.translator = new StatementFilterBuilder();
			TableRegistry.Initialize();

		}
	
		protected internal override bool EvaluateExpression(EvdeFen.Sql.SqlExpression expression)
		{
			if (this.translator == null)
				return false;

			// The expression argument is not read. The builder translates its own statement, and
			// any exception counts as unsupported.
			try
			{
				this.translator.Translate();
				return ((StatementFilterBuilder)this.translator).IsCriteriaValid();
			}
			catch (System.Exception)
			{
				return false;
			}
		}

		protected internal override bool CanHandleOrder(EvdeFen.Sql.SqlOrderSpec orderSpec)
		{
			if (this.translator == null)
				return false;

			try
			{
				return this.translator.ApplySorting();
			}
			catch (System.Exception)
			{
				return false;
			}
		}
		
	}
}
