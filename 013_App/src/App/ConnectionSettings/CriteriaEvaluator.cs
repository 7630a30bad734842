/*
 * Evaluator that installs a CriteriaBuilder as its visitor and initialises ApiConfiguration on
 * every preparation. Its expression and order checks build the whole statement or finish the query
 * rather than inspecting the single argument. They return false on any exception or when no
 * visitor exists.
 */
using System;
using System.Runtime.CompilerServices;

namespace App.ConnectionSettings
{
	class CriteriaEvaluator : BaseQueryEvaluator
	{
		public override void PrepareVisitor()
		{
			this.visitor = new CriteriaBuilder();
			ApiConfiguration.Initialize();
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
					this.visitor.BuildStatement();
					result = ((CriteriaBuilder)this.visitor).BuildInsert();
				}
				catch (Exception)
				{
					result = false;
				}
			}
			return result;
		}

		protected internal override bool CanEvaluateOrder(EvdeFen.Sql.SqlOrderSpec orderSpec)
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
					result = this.visitor.FinishQuery();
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
