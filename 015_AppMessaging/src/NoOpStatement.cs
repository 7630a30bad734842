/*
 * A statement that runs nothing: telemetry is skipped, and ExecuteCore reports zero affected rows.
 * That non-null result keeps StatementBase.Execute from raising its not-supported error.
 */
using EvdeFen.Sql;

namespace App.Messaging
{
    internal sealed class NoOpStatement : StatementBase
    {
        protected internal override void InitTelemetry()
        {
        }

        protected internal override IResultSet ProcessResult(IResultSet resultSet)
        {
            return resultSet;
        }

        protected internal override IResultSet ExecuteCore()
        {
            return new AffectedRowsResultSet(0);
        }
    }
}
