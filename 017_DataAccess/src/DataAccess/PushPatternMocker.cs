/*
 * Takes the mocking query straight from the push pattern's already-pushed statement instead of
 * deriving one from the incoming query.
 */
using System;
using System.Security.Cryptography;
using MelmeTro;
using EvdeFen.Sql;
namespace DataAccess
{
    internal sealed partial class PushPatternMocker : MockingQueryBase
    {
        private execmodel.PushPattern pattern;
        static PushPatternMocker()
        {
            QueryNormalizer2.RegisterResourceResolver();
        }
        public PushPatternMocker(execmodel.PushPattern a, EvdeFen.Sql.SqlQueryStatement b, EvdeFen.Sql.IFunctionResolver c): base(b, c)
        {
            pattern = a;
        }
        /// <summary>
        /// Returns null when the pushed statement is not a query statement, including when it is
        /// null.
        /// </summary>
        protected override EvdeFen.Sql.SqlQueryStatement DoCreateMockingQuery(EvdeFen.Sql.SqlQueryStatement a)
        {
            Object pushedStatement = pattern.GetPushedStatement();
            return pushedStatement as EvdeFen.Sql.SqlQueryStatement;
        }
    }
}
