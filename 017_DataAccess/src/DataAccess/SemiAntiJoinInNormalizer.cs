/*
 * Normalization step for the SemiAntiJoinIN option. A QueryFeatureVisitor pass decides whether a
 * query qualifies, and qualifying queries run through a pipeline built by wrapping
 * SemiJoinNormalizer in QueryNormalizer3, then WildcardExpandingNormalizer, then QueryNormalizer2.
 */
using EvdeFen.Sql;
using MelmeTro.core;
using System;
using System.Collections.Generic;

namespace DataAccess
{
    internal sealed class SemiAntiJoinInNormalizer : StatementNormalizerBase
    {
		private TrieCodec.ErrorHolder errorHolder = new TrieCodec.ErrorHolder();

		public SemiAntiJoinInNormalizer(IDataMetadata schema, IList<Exception> execpts) :
			base(NormalizationOptions.SemiAntiJoinIN, schema)
		{
			// Errors now refers to the caller's list, so every pipeline step and the visitor check
			// report into it.
			errorHolder.Errors = execpts;
		}

		protected internal override void ApplyNormalization(SqlStatement query)
		{
			QryNormalizePipeLine piper = null;
			piper = new SemiJoinNormalizer(NormalizationOptions.SemiAntiJoinIN, null, errorHolder.Errors);
			piper = new QueryNormalizer3(piper, errorHolder.Errors);
			piper = new WildcardExpandingNormalizer(piper, errorHolder.Errors);
			piper = new QueryNormalizer2(piper, errorHolder.Errors);
			// Only the outermost step, QueryNormalizer2, is called directly.
			piper.Do_normalize((SqlQueryStatement)query, Metadata);
		}

		protected internal override bool NeedsNormalization(SqlStatement query)
		{
			ISqlQueryVisitor tester = new QueryFeatureVisitor();
			try
			{
				query.Accept((QueryFeatureVisitor)tester);
			}
			catch (Exception e)
			{
				errorHolder.Errors.Add(e);
			}
			// The flag is read even after a caught visitor failure, from whatever state the
			// visitor had reached.
			return ((QueryFeatureVisitor)tester).GetStateFlag();
		}
	}
}
