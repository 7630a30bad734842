/*
 * Normalization step for the Count_Distinct option. Statements that pass the base IsNormalizable
 * check are handed to a FormulaColumnNormalizer, which reports errors into the list given at
 * construction.
 */
using EvdeFen.Sql;
using MelmeTro.core;
using System;
using System.Collections.Generic;

namespace DataAccess
{
	/// <summary>
	/// <para> This rule rewrites queries of the form("SELECT COUNT(DISTINCT statement)").</para>
	/// </summary> 
	internal sealed class CountDistinctNormalizer : StatementNormalizerBase
	{
		public CountDistinctNormalizer(IDataMetadata schema, IList<Exception> execpts) :
			base(NormalizationOptions.Count_Distinct, schema)
		{
			m_Execpts = execpts;
		}

		protected internal override void ApplyNormalization(SqlStatement query)
		{
			QryNormalizePipeLine piper = new FormulaColumnNormalizer(null, m_Execpts);
			// The cast requires a SqlQueryStatement, and nothing here catches an exception from
			// the cast or from the pipeline.
			piper.Do_normalize((SqlQueryStatement)query, Metadata);
		}
		protected internal override bool NeedsNormalization(SqlStatement query)
		{
			return IsNormalizable(query);
		}
		private IList<Exception> m_Execpts;
	}

}
