/*
 * Applies the StrExprOrderBy option by wrapping the statement in a SqlParser and letting an
 * OrderSpecRewriter modify it, gated by the base IsNormalizable check.
 */
using System;
using System.Collections.Generic;
using EvdeFen.Sql;

namespace DataAccess
{
    internal class OrderByExpressionNormalizer : StatementNormalizerBase
    {
        private readonly IList<Exception> m_errorList;

        public OrderByExpressionNormalizer(IDataMetadata meta, IList<Exception> errorList)
            : base(NormalizationOptions.StrExprOrderBy, meta)
        {
            m_errorList = errorList;
        }


        protected internal override void ApplyNormalization(SqlStatement stmt)
        {
            
                // Any exception from parsing or rewriting goes to the caller's error list, so this
                // method does not throw because of that work.
                try
                {
                    var parse = new SqlParser(stmt);
                    var visitor = new OrderSpecRewriter();
                    visitor.Modify(parse);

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
