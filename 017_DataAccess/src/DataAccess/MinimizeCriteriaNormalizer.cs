/*
 * Normalization step for the MinimizeCriteria option. Statements that pass IsNormalizable are
 * wrapped in a SqlParser and modified by a ConditionSimplifier.
 */
using EvdeFen.Sql;
using System;
using System.Collections.Generic;

namespace DataAccess
{
	internal sealed class MinimizeCriteriaNormalizer : StatementNormalizerBase
	{
		public MinimizeCriteriaNormalizer(IDataMetadata schema, IList<Exception> execpts) :
			base(NormalizationOptions.MinimizeCriteria, schema)
		{
			m_Execpts = execpts;
		}

		protected internal override void ApplyNormalization(SqlStatement query)
		{
			try
			{
				new ConditionSimplifier().Modify(new SqlParser(query));

			}
			catch (Exception e)
			{
				// The failure is added to the shared list and the method returns normally, so the
				// caller continues with the statement in whatever state it was left.
				m_Execpts.Add(e as Exception);
			}
		}


		protected internal override bool NeedsNormalization(SqlStatement query)
		{
			return IsNormalizable(query);

		}


		private IList<Exception> m_Execpts;
	}


	
}
