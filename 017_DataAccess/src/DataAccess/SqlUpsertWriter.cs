/*
 * Writes result-set rows into a table as upserts. It uses the same connection lock,
 * transaction-size clamp and PreWrite/PostWrite bracketing as the insert writer. The data access
 * object supplies both the command and the row binding. CreateCommand takes the prepared upsert
 * statement and its DataTable, and AddRow hands each row's values to SetUpsertStatementParameters.
 * BuildCommandText therefore returns no text.
 */
using EvdeFen.Sql;
using System.Data;
using System.Data.Common;
namespace DataAccess
{
  internal sealed class SqlUpsertWriter : BulkWriterBase2
  {
    public SqlUpsertWriter(prirolor.RealDbDataAccess dataAccess, ILogger logger, int option)
      : base(dataAccess, logger, option)
    {
    }

    public override MelmeTro.core.BulkTransferResult Execute(IResultSet resultSet, SqlTable table, ColumnInfo[] columns, int[] indexes, MelmeTro.core.BulkWriteOptions options)
    {
      DbCommand command = null;
      MelmeTro.core.BulkTransferResult result = null;
      try
      {
        lock (DataAccess.GetDbConnection())
        {
          command = CreateCommand(table, columns, indexes, out DataTable dataTable);
          MelmeTro.core.BulkWriteOptions writeOptions = (MelmeTro.core.BulkWriteOptions)options.Clone();
          // The clamp works on the clone, so for example -5 becomes 0 without touching the
          // caller's options.
          if (!(writeOptions.TransactionSize >= 0))
          {
            writeOptions.TransactionSize = 0;
          }
          try
          {
            DataAccess.PreWrite(table);
            result = ExecuteBulkWrite(command, dataTable, resultSet, columns, indexes, writeOptions);
          }
          finally
          {
            // This still runs when ExecuteBulkWrite throws.
            DataAccess.PostWrite(table);
          }
        }
      }
      finally
      {
        if (command != null)
        {
          command.Dispose();
        }
      }
      // This replaces a null result from the bulk write with an empty result.
      if (result == null)
      {
        result = new MelmeTro.core.BulkTransferResult();
      }
      return result;
    }

    protected internal override string BuildCommandText(SqlTable table, ColumnInfo[] columns, int[] indexes)
    {
      return null;
    }

    protected internal override DbCommand CreateCommand(SqlTable table, ColumnInfo[] columns, int[] indexes, out DataTable dataTable)
    {
      if (Logger != null)
      {
        // The message is written at level 4 only when a logger was given.
        Logger.Log(4, "Error logging executed statement", null);
      }
      // The as cast gives null if the prepared statement is not a DbCommand. The null check in
      // Execute's finally then skips Dispose.
      return DataAccess.PrepareUpsertStatement(table, columns, out dataTable) as DbCommand;
    }

    protected internal override void AddRow(DataTable dataTable, object[] values)
    {
      // Each row's values are bound through the data access object together with dataTable.
      DataAccess.SetUpsertStatementParameters(dataTable, values);
    }
  }
}
