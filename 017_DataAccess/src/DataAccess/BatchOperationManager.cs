/*
 * Gathers parsed insert, update or delete statements into rows of an in-memory DataTable and sends
 * them all to the database in one adapter update. On the first AddBatch the adapter's
 * InsertCommand gets its SQL text and one parameter per statement column and per criteria leaf,
 * each bound to a table column by SourceColumn. Every AddBatch then adds a row of values,
 * ExecuteBatch pushes the rows and closes the connection, and ClearBatch resets table and command
 * so the next AddBatch rebuilds them.
 */
using System;
using System.Data;
using System.Data.Common;
using System.ServiceProcess;
using EvdeFen.Sql;

namespace DataAccess
{
    sealed class BatchOperationManager : IBatchOperationMgr
    {
        /// <summary>
        /// Only installer and displayName are read, and a displayName that is not a string makes
        /// the cast throw InvalidCastException.
        /// </summary>
        internal static void SetDisplayName<T0, T1>(T1 installer, T0 displayName, short unused1, char unused2) where T0 : class where T1 : ServiceInstaller
        {
            installer.DisplayName = (string)(object)displayName;
        }

        private readonly DbConnection connection;

        private readonly DbDataAdapter adapter;

        private readonly DataTable batchTable;

        public BatchOperationManager(DbConnection connection, DbDataAdapter adapter)
        {
            this.connection = connection;
            this.adapter = adapter;
            batchTable = new DataTable();
        }

        public void AddBatch(SqlParser parser)
        {
            AddBatch(parser, new QueryParameterCollection());
        }

        /// <summary>
        /// Walks the criteria tree depth first: a SqlCriteria leaf adds one parameter, a
        /// SqlCondition recurses into its left side and then its right side, and any other
        /// expression adds nothing.
        /// </summary>
        private static void AddCriteriaParameters(DbCommand command, DataColumnCollection columns, SqlExpression expression)
        {
            if (expression is SqlCriteria)
            {
                SqlCriteria criteria = (SqlCriteria)expression;
                SqlValueExpression value = (SqlValueExpression)criteria.GetRight();
                DbParameter parameter = command.CreateParameter();
                parameter.SourceColumn = criteria.GetResolvedLeftName();
                parameter.ParameterName = value.GetParameterName();
                parameter.Value = value.GetParameterValue();
                command.Parameters.Add(parameter);
                // Adding a column whose name the table already holds throws
                // DuplicateNameException.
                columns.Add(parameter.SourceColumn);
            }
            else if (expression is SqlCondition)
            {
                SqlCondition condition = (SqlCondition)expression;
                AddCriteriaParameters(command, columns, (SqlExpression)condition.GetLeft());
                AddCriteriaParameters(command, columns, (SqlExpression)condition.GetRight());
            }
        }

        public void AddBatch(SqlParser parser, QueryParameterCollection parameters)
        {
            DbCommand command = null;
            if (parser.GetInsert() != null || parser.GetUpdate() != null || parser.GetDelete() != null)
            {
                command = adapter.InsertCommand;
            }

            // Statements that are not an insert, update or delete return here without adding a
            // row.
            if (command == null)
            {
                return;
            }

            // The command is built only while it has no parameters, so every later call reuses the
            // text and columns of the first statement.
            if (command.Parameters.Count == 0)
            {
                command.CommandText = SqlBuilder.CreateBuilder().Build(parser.GetStatement());

                SqlCollection<SqlColumn> columns = (SqlCollection<SqlColumn>)parser.GetStatement().GetColumns();
                for (int index = 0; index < columns.Size(); index++)
                {
                    DbParameter parameter = command.CreateParameter();
                    // The name of parameter i comes from entry i of parameters, so the collection
                    // needs at least one entry per column.
                    parameter.ParameterName = parameters.Get(index).GetName();
                    parameter.SourceColumn = columns.Get(index).GetColumnName();
                    command.Parameters.Add(parameter);
                    batchTable.Columns.Add(columns.Get(index).GetColumnName());
                }

                if (parser.GetStatement().GetCriteria() != null)
                {
                    AddCriteriaParameters(command, batchTable.Columns, parser.GetStatement().GetCriteria());
                }
            }

            DataRow row = batchTable.NewRow();
            // Values are matched by position: with two columns and one criteria leaf, entries 0
            // and 1 fill the columns and entry 2 fills the criteria column.
            for (int index = 0; index < command.Parameters.Count; index++)
            {
                row[command.Parameters[index].SourceColumn] = parameters.Get(index).GetOriginalValue();
            }

            batchTable.Rows.Add(row);
        }

        public void ClearBatch()
        {
            batchTable.Clear();
            batchTable.Columns.Clear();
            adapter.InsertCommand.CommandText = null;
            adapter.InsertCommand.Parameters.Clear();
        }

        public int[] ExecuteBatch()
        {
            try
            {
                // The finally block closes the connection even when Update throws.
                adapter.Update(batchTable);
            }
            finally
            {
                if (connection != null)
                {
                    connection.Close();
                }
            }

            // The array holds one zero-valued entry for each batched row.
            return new int[batchTable.Rows.Count];
        }

        public int GetBatchAffectedRows(int index)
        {
            return 0;
        }

        public Exception GetBatchError(int index)
        {
            return null;
        }

        /// <summary>
        /// Counts the rows that AddBatch has added since construction or the last ClearBatch.
        /// </summary>
        public int GetBatchCount()
        {
            return batchTable.Rows.Count;
        }
    }
}
