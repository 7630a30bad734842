/*
 * Copies rows from a result set into a table by building a parameterised native insert and running
 * the base class bulk write. Execute holds a lock on the connection object while it creates the
 * command, clamps a cloned transaction size and brackets the write with PreWrite and PostWrite.
 * BuildCommandText supplies the insert text.
 */
using EvdeFen.Sql;
using System.Data;
using System.Data.Common;
namespace DataAccess
{
  internal sealed class SqlInsertWriter : BulkWriterBase2
  {
    public SqlInsertWriter(prirolor.RealDbDataAccess dataAccess, ILogger logger, int option)
      : base(dataAccess, logger, option)
    {
    }

    public override MelmeTro.core.BulkTransferResult Execute(IResultSet resultSet, SqlTable table, ColumnInfo[] columns, int[] indexes, MelmeTro.core.BulkWriteOptions options)
    {
      DbCommand command = null;
      MelmeTro.core.BulkTransferResult result = null;
      try
      {
        // Writers that share this connection object run their create-and-write sequences one at a
        // time.
        lock (DataAccess.GetDbConnection())
        {
          command = CreateCommand(table, columns, indexes, out DataTable dataTable);
          // The clone keeps the clamp below from changing the caller's options object.
          MelmeTro.core.BulkWriteOptions writeOptions = (MelmeTro.core.BulkWriteOptions)options.Clone();
          // A negative transaction size such as -1 is replaced with 0.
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
            // This runs even when the write throws, so every PreWrite gets a matching PostWrite.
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
      // If ExecuteBulkWrite returns null, the caller gets an empty result instead of null.
      if (result == null)
      {
        result = new MelmeTro.core.BulkTransferResult();
      }
      return result;
    }

    protected internal override string BuildCommandText(SqlTable table, ColumnInfo[] columns, int[] indexes)
    {
      SqlCollection<SqlColumn> sqlColumns = new SqlCollection<SqlColumn>();
      for (int i = 0; i < columns.Length; i++)
      {
        // An index of -1 means the column has no source and is skipped. The placeholder number
        // still comes from i + 1, so numbering can have gaps: indexes {0, -1, 2} give placeholders
        // 1 and 3.
        if (indexes[i] != -1)
        {
          sqlColumns.Add(new SqlGeneralColumn(columns[indexes[i]].GetColumnName(), new SqlValueExpression(string.Format("&ࠒ", i + 1))));
        }
      }
      SqlInsertStatement insertStatement = new SqlInsertStatement(null);
      insertStatement.SetTable(table);
      insertStatement.SetColumns(sqlColumns);
      return DataAccess.BuildNativeSQL(insertStatement);
    }
  }
}
