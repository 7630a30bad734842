/*
 * Normalization step for the FormulaAlias option. It wraps each statement in a SqlParser and has a
 * SqlColumnVisitor modify it, collecting any exception instead of throwing.
 */
using EvdeFen.Sql;
using System;
using System.Collections.Generic;

namespace DataAccess { 
	internal sealed class FormulaAliasNormalizer : StatementNormalizerBase
	{
		public FormulaAliasNormalizer(IDataMetadata schema, IList<Exception> execpts) :
			base(NormalizationOptions.FormulaAlias, schema)
		{
			m_Execpts = execpts;
		}

		protected internal override void ApplyNormalization(SqlStatement query)
		{
			try
			{
				new SqlColumnVisitor().Modify(new SqlParser(query));
			}
			catch (Exception e)
			{
				m_Execpts.Add(e as Exception);
			}
		}

		protected internal override bool NeedsNormalization(SqlStatement query)
		{
			// No precondition: every statement is passed on to ApplyNormalization.
			return true;
		}

		private IList<Exception> m_Execpts;
	}
}
