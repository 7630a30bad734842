/*
 * Applies the ConcatFlatten option by running one ColumnNormalizer2 stage over a query statement
 * with the base class metadata, gated by the base IsNormalizable check.
 */
using System;
using System.Collections.Generic;
using MelmeTro.core;
using EvdeFen.Sql;

namespace DataAccess
{
    internal class ConcatFlattenNormalizer : StatementNormalizerBase
    {
        private readonly IList<Exception> m_errorList;

        public ConcatFlattenNormalizer(IDataMetadata meta, IList<Exception> errorList)
            : base(NormalizationOptions.ConcatFlatten, meta)
        {
            m_errorList = errorList;
        }


        protected internal override void ApplyNormalization(SqlStatement stmt)
        {
            // The stage gets null as its first argument and nothing else is chained, so it runs
            // alone.
            QryNormalizePipeLine columnPipe = new ColumnNormalizer2(null, m_errorList);

            // No try/catch here, so a statement that fails the cast reaches the caller as an
            // exception instead of landing in m_errorList.
            columnPipe.Do_normalize((SqlQueryStatement)stmt, this.Metadata);
        }

        protected internal override bool NeedsNormalization(SqlStatement stmt)
        {
            bool v = IsNormalizable(stmt);
            return v;
        }

        internal sealed class FlattenState
        {
            internal string prefix;
            internal string separator;
            internal long maxLength;
            internal string suffix;
        }

    }
}
