/*
 * Runs a column-filter rewrite over a query as the normalization step for the function-substitute
 * option. ApplyNormalization hands the statement to subst, which recurses through union operands
 * and applies ColumnFilterModifier to each non-union statement. Any exception from that path goes
 * into the caller's error list instead of propagating.
 */
using System;
using System.Collections.Generic;
using EvdeFen.Sql;

namespace DataAccess
{
    internal class FunctionSubstituteNormalizer : StatementNormalizerBase
    {
        /// <summary>
        /// Supplied by the caller; this class only appends to it, so failures are reported there
        /// instead of thrown.
        /// </summary>
        private readonly IList<Exception> m_errorList;

        public FunctionSubstituteNormalizer(IDataMetadata meta, IList<Exception> errorList )
            : base(NormalizationOptions.FunctionSubstitute, meta)
        {
            m_errorList = errorList;
        }      

        protected internal override void ApplyNormalization(SqlStatement stmt)
        {
            try
            {
                // A statement that is not a SqlQueryStatement fails this cast, and that failure is
                // recorded in the error list like any other.
                subst((SqlQueryStatement)stmt);
            }
            catch (Exception exc)
            {
                m_errorList.Add(exc);
            }
        }

        private static SqlQueryStatement subst(SqlQueryStatement queryStmt)
        {
            if (queryStmt is SqlSelectUnionStatement)
            {
                var unionStmt = (SqlSelectUnionStatement) queryStmt;
                SqlStatement left = unionStmt.GetLeft();
                SqlStatement right = unionStmt.GetRight();
                subst((SqlQueryStatement) left);
                subst(right as SqlQueryStatement);
                return queryStmt;
            }
            (new ColumnFilterModifier()).Modify(new SqlParser(queryStmt));
            return (SqlSelectStatement) queryStmt;            
        }

        protected internal override bool NeedsNormalization(SqlStatement stmt)
        {
            bool v = true;
            return v;
        }

        internal static int GetCapacity<T0>(T0 builder, int key1, int key2) where T0 : class
        {
            return ((System.Text.StringBuilder)(object)builder).Capacity;
        }
    }
}
