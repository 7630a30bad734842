/*
 * Calls CachingDataAccess.ResetCache only when the query's reset part asks for a schema cache
 * reset, and always reports zero affected rows.
 */
using EvdeFen.Sql;
using App.Messaging;

namespace App.Messaging
{
    internal sealed class ResetSchemaStatement : StatementBase
    {
        protected internal override IResultSet ExecuteCore()
        {
            if (Query.GetReset().GetResetSchemaCache())
            {
                CachingDataAccess.ResetCache();
            }
            return new AffectedRowsResultSet(0);
        }
    }
}
