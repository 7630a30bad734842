/*
 * Normalization step for the PredictTrue option. It walks a query, descending into both sides of
 * each union, and for every plain select rewrites the WHERE and HAVING conditions with a
 * ConditionNormalizer. Exceptions from anywhere in the walk are caught once, at the top, and added
 * to the error list.
 */
using EvdeFen.Sql;
using System;
using System.Collections.Generic;

namespace DataAccess
{
	internal sealed class PredictTrueNormalizer : StatementNormalizerBase
	{
		public PredictTrueNormalizer(IDataMetadata schema, IList<Exception> execpts) :
			base(NormalizationOptions.PredictTrue, schema)
		{
			m_Execpts = execpts;
		}

		protected internal override void ApplyNormalization(SqlStatement query)
		{
			// Because the catch sits outside the recursion, a failure on the right side of a union
			// leaves the left side already rewritten.
			try
			{
				normalize((SqlQueryStatement)query);
			}
			catch (Exception e)
			{
				m_Execpts.Add(e);
			}
		}
		protected internal override bool NeedsNormalization(SqlStatement query)
		{
			return IsNormalizable(query);
		}
		private static SqlQueryStatement normalize(SqlQueryStatement query)
		{
			if (query is SqlSelectUnionStatement)
			{
				Object left = ((SqlSelectUnionStatement)query).GetLeft();
				normalize(left as SqlQueryStatement);
				Object right = ((SqlSelectUnionStatement)query).GetRight();
				normalize((SqlQueryStatement)right);
				return query;
			}
			else
			{
				SqlSelectStatement select = (SqlSelectStatement)query;
				ConditionNormalizer normalizer = new ConditionNormalizer();
				SqlExpression criteria = select.GetCriteria();
				// Criteria that is null or is not a SqlConditionNode is left untouched.
				if (null != criteria as SqlConditionNode)
				{
					normalizer.HasChanged(criteria as SqlConditionNode);
					// The rewritten condition is read back from the normalizer's cache, and the
					// same instance is then reused for the HAVING clause.
					select.SetCriteria((SqlConditionNode)normalizer.GetCachedExpression());
				}
				SqlExpression having = select.GetHavingClause();
				if (null != having as SqlConditionNode)
				{
					normalizer.HasChanged(having as SqlConditionNode);
					select.SetHavingClause((SqlConditionNode)normalizer.GetCachedExpression());
				}
				return select;
			}
		}

		private IList<Exception> m_Execpts;
    }
}
