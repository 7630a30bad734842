/*
 * A query statement whose result set can never be created, because any request for one throws.
 */
namespace DataAccess {
    using System;
    using MelmeTro;
    using MelmeTro.core;
    using EvdeFen.Sql;
    using MySQL.Core;

    internal sealed class FailingResultSet : QueryStatementBase {

        protected internal override IResultSet CreateResultSet() {
            // The exception comes from MySqlExceptions.Exception, and the original query text is
            // its only argument.
            throw MySqlExceptions.Exception(TDS.Core.TDS_Token.DecodeCachedString(typeof(prirolor.SQLStandardDataAccess), 3, 1094169706),
                                            ConnectionOption.DecodeString(0, 1116057830, 7),
                                            new object[]{ _query.GetOriginal() });
        }

        static FailingResultSet() {
            QueryNormalizer2.RegisterResourceResolver();
        }
    }
}
