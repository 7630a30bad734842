/*
 * Normalization step for the NestedJoin option that sends statements passing the base
 * IsNormalizable check through a NestedJoinNormalizer2, which shares the caller's error list.
 */
using EvdeFen.Sql;
using MelmeTro.core;
using System;
using System.Collections.Generic;

namespace DataAccess
{
	internal sealed class NestedJoinNormalizer : StatementNormalizerBase
	{
		public NestedJoinNormalizer(IDataMetadata schema, IList<Exception> execpts) :
			base(NormalizationOptions.NestedJoin, schema)
		{
			m_Execpts = execpts;
		}

		protected internal override void ApplyNormalization(SqlStatement query)
		{
			QryNormalizePipeLine step = new NestedJoinNormalizer2(null, m_Execpts);
			// Exceptions, including a failed cast to SqlQueryStatement, propagate to the caller.
			step.Do_normalize((SqlQueryStatement)query, Metadata);
		}
		protected internal override bool NeedsNormalization(SqlStatement query)
		{
			return IsNormalizable(query);
		}

		private IList<Exception> m_Execpts;
    }
}
