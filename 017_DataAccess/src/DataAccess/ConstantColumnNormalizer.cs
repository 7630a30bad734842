/*
 * Normalization step for the ConstantColumn option that sends each query through QueryNormalizer,
 * with errors going to the list given at construction.
 */
using EvdeFen.Sql;
using MelmeTro.core;
using System;
using System.Collections.Generic;

namespace DataAccess
{
	internal sealed class ConstantColumnNormalizer : StatementNormalizerBase
	{
		public ConstantColumnNormalizer(IDataMetadata schema, IList<Exception> execpts) :
			base(NormalizationOptions.ConstantColumn, schema)
		{
			ImportErrors = execpts;
		}

		protected internal override void ApplyNormalization(SqlStatement query)
		{
			QryNormalizePipeLine piper = new QueryNormalizer(null, ImportErrors);
			// No try block here, so a failed cast to SqlQueryStatement or a pipeline exception
			// leaves this method.
			piper.Do_normalize((SqlQueryStatement)query, Metadata);
		}

		protected internal override bool NeedsNormalization(SqlStatement query)
		{
			// Accepts every statement, so no check runs before ApplyNormalization's cast.
			return true;
		}
	}
}
