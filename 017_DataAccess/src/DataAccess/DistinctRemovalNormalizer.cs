/*
 * Applies the RemoveDistinctIfColumnUnique option by walking a statement with a QueryTableVisitor
 * built from the base class metadata, and records any exception in the caller's error list instead
 * of throwing it.
 */
using System;
using System.Collections.Generic;
using EvdeFen.Sql;

namespace DataAccess
{
    internal class DistinctRemovalNormalizer : StatementNormalizerBase
    {
        private readonly IList<Exception> m_errorList;

        public DistinctRemovalNormalizer(IDataMetadata meta, IList<Exception> errorList)
            : base(NormalizationOptions.RemoveDistinctIfColumnUnique, meta)
        {
            
            m_errorList = errorList;
        }


        protected internal override void ApplyNormalization(SqlStatement stmt)
        {
            QueryTableVisitor visitor = new QueryTableVisitor(Metadata);
            // Failures are collected, not rethrown, so ApplyNormalization returns normally whether
            // or not the visit succeeds.
            try
            {
                stmt.Accept(visitor);
            }
            catch (Exception e)
            {
                m_errorList.Add(e);
            }
          
        }

        protected internal override bool NeedsNormalization(SqlStatement stmt)
        {
            bool v = IsNormalizable(stmt);
            return v;
        }

    }



}
