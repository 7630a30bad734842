/*
 * Applies the SemiAntiJoinEXISTS option only when a QueryFeatureVisitor finds an EXISTS condition
 * in the statement. It then runs a four-stage pipeline over the statement with the base metadata.
 */
using System;
using System.Collections.Generic;
using MelmeTro.core;
using EvdeFen.Sql;

namespace DataAccess
{
    internal class SemiAntiJoinNormalizer : StatementNormalizerBase
    {
        private readonly IList<Exception> m_errorList;

        public SemiAntiJoinNormalizer(IDataMetadata meta, IList<Exception> errorList)
            : base(NormalizationOptions.SemiAntiJoinEXISTS, meta)
        {
            m_errorList = errorList;
        }


        protected internal override void ApplyNormalization(SqlStatement stmt)
        {
            // Stages are built from the end: each constructor gets the stage created just before
            // it, and Do_normalize is called on QueryNormalizer2, which holds
            // WildcardExpandingNormalizer, then QueryNormalizer3, then SemiJoinNormalizer.
            QryNormalizePipeLine lastPipe = new SemiJoinNormalizer(NormalizationOptions.SemiAntiJoinEXISTS, null, m_errorList);
            QryNormalizePipeLine nextpipe = new QueryNormalizer3(lastPipe, m_errorList);
            QryNormalizePipeLine expandPipe = new WildcardExpandingNormalizer(nextpipe, m_errorList);
            QryNormalizePipeLine firstPipe = new QueryNormalizer2(expandPipe, m_errorList);

            firstPipe.Do_normalize((SqlQueryStatement)stmt, this.Metadata);
        }

        protected internal override bool NeedsNormalization(SqlStatement stmt)
        {
            QueryFeatureVisitor visitor = new QueryFeatureVisitor();
            try
            {
                stmt.Accept(visitor);
            }
            catch (Exception e)
            {              
                m_errorList.Add(e);
            }

            bool retV = visitor.HasExistsCondition();

            return retV;
        }

    }
}
