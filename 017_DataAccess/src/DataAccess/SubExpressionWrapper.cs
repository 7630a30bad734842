/*
 * Applies the WrapSubExpr option by wrapping the statement in a SqlParser and letting a
 * SqlExpressionVisitor modify it, gated by the base IsNormalizable check. Failures are recorded
 * rather than thrown.
 */
using System;
using System.Collections.Generic;
using EvdeFen.Sql;

namespace DataAccess
{
    internal class SubExpressionWrapper : StatementNormalizerBase

    {
        private readonly IList<Exception> m_errorList;

        public SubExpressionWrapper(IDataMetadata meta, IList<Exception> errorList)
            : base(NormalizationOptions.WrapSubExpr, meta)
        {
            this.m_errorList = errorList;
        }


        protected internal override void ApplyNormalization(SqlStatement stmt)
        {
            try
            {
                var parse = new SqlParser(stmt);
                var visitor = new SqlExpressionVisitor();
                visitor.Modify(parse);

            }
            catch (Exception e)
            {
                // The caught value is already an Exception, so the as-cast never yields null and
                // the original exception is the one stored.
                object msg = e;
                m_errorList.Add(msg as Exception);
            }
        }

        protected internal override bool NeedsNormalization(SqlStatement stmt)
        {
            bool retV = IsNormalizable(stmt);
            return retV;
        }


        internal static string ToText<T0>(T0 value, char key1, int key2) where T0 : class
        {
            return value.ToString();
        }
    }

}
