/*
 * Runs the NormalizationOptions.RightJoin step: statements accepted by IsNormalizable are cast to
 * SqlQueryStatement and passed, with the metadata and the errors list, to a new
 * JoinQueryNormalizer.
 */
using EvdeFen.Sql;
using System;
using System.Collections.Generic;

namespace DataAccess
{
	internal sealed class RightJoinNormalizer : StatementNormalizerBase
	{

		public RightJoinNormalizer(IDataMetadata metadata, IList<Exception> errors) : base(NormalizationOptions.RightJoin, metadata)
		{
			this.PlainErrors = errors;
		}

		static RightJoinNormalizer()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}

		protected internal override void ApplyNormalization(SqlStatement statement)
		{
			JoinQueryNormalizer normalizer = new JoinQueryNormalizer(null, PlainErrors);
			// Exceptions from the cast or from the normalizer are not caught here.
			normalizer.Do_normalize((SqlQueryStatement)statement, Metadata);
		}

		protected internal override bool NeedsNormalization(SqlStatement statement)
		{
			bool result = StatementNormalizerBase.IsNormalizable(statement);
			return result;
		}
	}
}
