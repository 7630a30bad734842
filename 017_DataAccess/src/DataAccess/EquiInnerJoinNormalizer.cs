/*
 * Normalization step for the EquiInnerJoin option that hands statements passing the base
 * IsNormalizable check to a JoinFlattener, which shares the caller's error list.
 */
using EvdeFen.Sql;
using MelmeTro.core;
using System;
using System.Collections.Generic;

namespace DataAccess
{
	internal sealed class EquiInnerJoinNormalizer : StatementNormalizerBase
	{
		public EquiInnerJoinNormalizer(IDataMetadata schema, IList<Exception> execpts) :
			base(NormalizationOptions.EquiInnerJoin, schema)
		{
			m_Execpts = execpts;
		}

		protected internal override void ApplyNormalization(SqlStatement query)
        {
            QryNormalizePipeLine step = new JoinFlattener(null, m_Execpts);
            // Unlike the visitor checks in this namespace, nothing here catches exceptions,
            // including those from the cast.
            step.Do_normalize((SqlQueryStatement)query, Metadata);
		}

		protected internal override bool NeedsNormalization(SqlStatement query)
		{
			return IsNormalizable(query);
		}

		private IList<Exception> m_Execpts;
	}
}
