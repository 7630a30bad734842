/*
 * An execution model whose selects always run the statement given to its constructor.
 * ExecuteSelect ignores its own statement argument, passes the other arguments to the base, and
 * first prints the fixed statement to the console when tracing is enabled.
 */
using System;

namespace App.Messaging
{
    class LoggingQueryExecutor : ExecutionModel
    {
        private EvdeFen.Sql.SqlQueryStatement statement;
        public LoggingQueryExecutor(EvdeFen.Sql.IDataConnection p0, EvdeFen.Sql.IDataAccess p1, EvdeFen.Sql.SqlQueryStatement p2) : base(p0, p1)
        {
            this.statement = p2;
        }

        public override EvdeFen.Sql.IResultSet ExecuteSelect(EvdeFen.Sql.SqlQueryStatement p0, EvdeFen.Sql.QueryParameterCollection p1, int p2, SqlValueCache p3)
        {
            if (ExecutionModel.TracingEnabled)
            {
                Console.Out.WriteLine("*** Executing mocked query *** " + this.statement);
            }
            return base.ExecuteSelect(statement, p1, p2, p3);
        }

    }
}
