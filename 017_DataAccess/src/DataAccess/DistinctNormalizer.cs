/*
 * Normalization step for the Distinct option. A QueryFeatureVisitor pass decides whether a query
 * qualifies, and qualifying queries go through a WildcardExpandingNormalizer built around
 * QueryNormalizer2.
 */
using EvdeFen.Sql;
using MelmeTro.core;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DataAccess
{
	internal sealed class DistinctNormalizer : StatementNormalizerBase
	{
		public DistinctNormalizer(IDataMetadata schema, IList<Exception> execpts) :
			base(NormalizationOptions.Distinct, schema)
		{
			m_Execpts = execpts;
		}

		protected internal override void ApplyNormalization(SqlStatement query)
		{
			QryNormalizePipeLine piper = new QueryNormalizer2(null, m_Execpts);
			// The wildcard step takes QueryNormalizer2 as its first argument, and it is the object
			// whose Do_normalize is called.
			piper = new WildcardExpandingNormalizer(piper, m_Execpts, true);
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
				// A visitor failure is recorded rather than thrown, and IsDistinct2 is still read
				// from whatever the visitor had collected.
				m_Execpts.Add(e);
			}
			return ((QueryFeatureVisitor)tester).IsDistinct2();
		}
		private IList<Exception> m_Execpts;
	}
}
