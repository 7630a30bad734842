/*
 * Copies the rows of a result set into a database table through ADO.NET, either by running one
 * parameterized insert per row or by staging rows in a DataTable that a DbDataAdapter pushes in
 * batches. CacheWriterBase holds the shared loop in CacheRows, and each writer supplies the
 * command and the way a row is staged through PrepareCommand, BuildInsertSql and AddRow. Each
 * WriteRows locks on Context.X(), copies the options, adjusts the commit size and hands everything
 * to CacheRows. CacheRows converts each value, may cut oversized text, tracks the latest timestamp
 * in a chosen column and can commit every commitSize rows. TempTableCacheWriter first loads a
 * temporary copy of the destination, then merges it into the real table and drops the copy.
 */
using System;
using System.Data;
using System.Data.Common;
using EvdeFen.Sql;

namespace App.ConnectionSettings
{

  internal sealed class ColumnMapping
  {
    public ColumnInfo Source;
    public ColumnInfo Target;
    public int Flags;

    public ColumnMapping(ColumnInfo source, ColumnInfo target, int flags)
    {
      Source = source;
      Target = target;
      Flags = flags;
    }

    /// <summary>
    /// For a single positive bit, the test is true when that bit is set, so with Flags 5, bit 4
    /// gives true and bit 2 gives false.
    /// </summary>
    public bool HasFlag(int bit)
    {
      bool result = (Flags & bit) > 0;
      return result;
    }
  }

  internal abstract class CacheWriterBase
  {
    /// <summary>
    /// When true, CacheRows gives the adapter an UpdateBatchSize equal to the batch size; the
    /// constructor starts it as true.
    /// </summary>
    protected bool BatchEnabled;
    protected internal CacheContext Context;
    protected internal ILogger Logger;
    protected internal Resolver Resolver;

    public abstract CacheResult WriteRows(IResultSet source, SqlTable destination, ColumnInfo[] srcCols, CacheOptions options);

    protected internal abstract string BuildInsertSql(SqlTable destination, ColumnInfo[] cols);

    protected internal CacheWriterBase(CacheContext context, ILogger logger)
    {
      Context = context;
      Logger = logger;
      BatchEnabled = true;
    }

    public void SetResolver(Resolver resolver)
    {
      Resolver = resolver;
    }

    public void SetBatchEnabled(bool enabled)
    {
      BatchEnabled = enabled;
    }

    /// <summary>
    /// Returns the sum of the per-row or per-flush results, combined through result.k, with
    /// result.E holding the latest timestamp seen. On any failure it wraps the error with the row
    /// number, rolls back, logs and rethrows. The DataTable and adapter are always disposed here,
    /// but the command stays the caller's to dispose.
    /// </summary>
    protected internal CacheResult CacheRows(DbCommand command, DataTable dataTable, IResultSet reader, ColumnInfo[] destCols, CacheOptions option)
    {
      CacheResult result = new CacheResult();
      int batchSize = option.n;
      int commitSize = option.t;
      // A positive commit size below the batch size is raised to it, so with n = 100 and t = 50
      // the commit size becomes 100; zero or a negative value is kept and turns periodic commits
      // off.
      bool commitSizeValid = 0 < commitSize ? commitSize >= batchSize : true;
      if (!commitSizeValid) { commitSize = batchSize; }
      ColumnInfo[] srcCols = reader.GetMetadata();
      // Stays -1 when no timestamp column is named, when the name is not found or when its type is
      // rejected.
      int timeIndex = FindTimestampColumn(srcCols, option.bcn, option.q);
      // Length checks need option.V(2), a non-empty destination column list and Context.l().oe();
      // otherwise they are skipped for the whole call.
      bool checkSize = option.V(2) && destCols != null && 0 < destCols.Length ?
        (Context.l().oe()) : false;

      DbTransaction transaction = null;
      DbDataAdapter adapter = null;
      string providerName = Context.l().GK();
      // For this provider name the adapter comes from SqliteClient.c; any other name goes through
      // DbProviderFactories, which throws if the name is not registered.
      if (StringHelper.tH(providerName, "Community.CsharpSqlite.SQLiteClient.SqliteConnection")) { adapter = SqliteClient.c.CreateDataAdapter(); }
      if (adapter == null) { adapter = DbProviderFactories.GetFactory(providerName).CreateDataAdapter(); }
      // The prepared command becomes the adapter's InsertCommand, so each Update runs it once for
      // every staged row.
      adapter.InsertCommand = command;
      Context.Ro(adapter.InsertCommand, option.bcm);
      if (BatchEnabled)
      {
        // In ADO.NET an UpdateBatchSize of 0 lets the provider pick the largest batch, and 1 sends
        // rows one at a time.
        adapter.UpdateBatchSize = batchSize;
      }

      // This value buffer is filled again for every row.
      object[] values = new object[srcCols.Length];
      // Each destination index is looked up once per column, on the first oversized value, and
      // cached; -1 means there is no matching destination column.
      int?[] destIndexes = new int?[srcCols.Length];
      // Created only on the first warning, so each column warns at most once per call.
      bool[] warned = null;
      int rowNumber = 0;
      try
      {
        while (reader.Next())
        {
          rowNumber++;
          // When option.w is set, CancelToken.w is asked on rows whose number is not a multiple of
          // 100; a false answer throws, and the catch below turns that into a logged failure with
          // rollback.
          bool proceed = rowNumber % 100 > 0 && option.w != null ? CancelToken.w(option.w) : true;
          if (!proceed) { throw new Exception("Operation interrupted."); }
          // With option.v a transaction is begun on the first row and again on the first row after
          // each commit, because CommitTransaction sets the reference back to null. Without it,
          // the command is attached once to Context.m().
          if (option.v)
          {
            if (transaction == null)
            {
              transaction = StartTransaction();

              if (adapter.InsertCommand != null)
              {
                adapter.InsertCommand.Transaction = transaction;
              }

              if (Logger != null)
              {
                Logger.Log(CacheContext.ars, "", MessageFormatter.f("Started transaction", new object[0]));
              }
            }
          }
          else if (adapter.InsertCommand.Transaction == null)
          {
            adapter.InsertCommand.Transaction = Context.m();
          }

          MessageBuilder parameters = null;
          for (int i = 0; i < srcCols.Length; i++)
          {
            ColumnInfo column = srcCols[i];
            object value = reader.GetValue(i);
            try
            {
              value = ConvertValue(value, column, option);
            }
            catch (Exception)
            {
              if (Logger != null)
              {
                Logger.Log(CacheContext.arq, "", MessageFormatter.f("The value [{0}] for column [{1}] is not suitable for type: [{2}].", new object[] { (value != null ? string.Concat(value) : "<NULL>"), column.GetColumnName(), column.GetDataTypeName() }));
              }
              // A value that fails conversion is logged and sent as DBNull, so the row is still
              // written.
              value = DBNull.Value;
            }

            // The check applies only to non-null values in non-key columns whose data type code is
            // 16.
            if (checkSize && value != null && value != DBNull.Value && column.GetDataType() == 16 && !column.GetIsKey())
            {
              if (!destIndexes[i].HasValue) { destIndexes[i] = ColumnLookup.X(destCols, column.GetColumnAlias(), option.q); }
              if (-1 < destIndexes[i].Value)
              {
                ColumnInfo destColumn = destCols[destIndexes[i].Value];
                string text = value.ToString();
                // With a destination size of 10 and text of length 14, option.k(2) cuts the value
                // to TextMatcher.l(text, 0, 10) and the warning says "is"; otherwise the value
                // goes unchanged and the warning says "may be".
                if (text.Length > destColumn.GetColumnSize())
                {
                  bool truncated;
                  if (option.k(2))
                  {
                    value = TextMatcher.l(text, 0, destColumn.GetColumnSize());
                    truncated = true;
                  }
                  else
                  {
                    truncated = false;
                  }

                  if (Logger != null)
                  {
                    if (warned == null) { warned = new bool[srcCols.Length]; }
                    if (!warned[i])
                    {
                      warned[i] = true;
                      Logger.Log(CacheContext.arr, "", string.Concat(new object[] { "Warning: The size of data for the column '", destColumn.GetColumnName(), "' with size '", text.Length, "' is too large and ", (!truncated ? "may be" : "is"), " truncated to '", destColumn.GetColumnSize(), "'." }));
                    }
                  }
                }
              }
            }

            // The parameter summary is built only when there is a logger to receive it.
            if (Logger != null)
            {
              if (parameters == null) { parameters = new MessageBuilder(); }
              else { parameters.NC(", "); }
              parameters.NC(MessageFormatter.f("[Parameter Column:{0}, DataType:{1}, Value:{2}]", new object[] { column.GetColumnAlias(), column.GetDataType(), value }));
            }

            values[i] = value;
          }

          // Option bco stages the row for the adapter to flush later; otherwise the row is
          // inserted at once and its result is added.
          if (option.bco)
          {
            AddRow(dataTable, srcCols, values);
          }
          else
          {
            result.k(ExecuteInsert(command, srcCols, values));
          }

          // The timestamp is read again from the reader, not from the converted buffer, and only
          // DateValue or DateTime values count. The latest one, compared through Ui, is kept in
          // result.E.
          if (-1 < timeIndex)
          {
            object timeValue = null;
            try { timeValue = reader.GetValue(timeIndex); }
            catch (Exception ex)
            {
              if (Logger != null) { Logger.Log(CacheContext.ars, "", StringHelper.vF(ex)); }
            }

            DateValue time = null;
            if (timeValue is DateValue) { time = (DateValue)timeValue; }
            else if (timeValue is DateTime) { time = new DateValue((DateTime)timeValue); }

            if (time == null)
            {
              if (Logger != null) { Logger.Log(CacheContext.ars, "", "Can not collect the max time value from the invalid time check column."); }
            }

            if (result.E == null) { result.E = time; }
            else if (time != null && time.Ui(result.E) > 0) { result.E = time; }
          }

          // Reports one more processed row to the token.
          if (option.w != null) { CancelToken.S(option.w, 1L); }
          if (Logger != null) { Logger.Log(CacheContext.ars, "", MessageFormatter.f("Prepared Parameters: {0}.", new object[] { parameters.ToString() })); }
          // With a batch size of 100, staged rows are flushed after rows 100, 200 and so on; a
          // batch size of 0 keeps every row staged until the final flush.
          if (option.bco && 0 < batchSize && rowNumber % batchSize == 0) { result.k(FlushRows(adapter, dataTable)); }
          // Staged rows still cached are flushed before each commit, so they land in the
          // transaction being committed.
          if (option.v && 0 < commitSize && rowNumber % commitSize == 0)
          {
            if (option.bco) { result.k(FlushRows(adapter, dataTable)); }
            // Committing also clears the transaction reference, so the next row starts a new
            // transaction.
            CommitTransaction(ref transaction);
            if (Logger != null)
            {
              Logger.Log(CacheContext.ars, "", MessageFormatter.f("Ended transaction", new object[0]));
            }
          }
        }

        // Rows left over after the last full batch, such as 50 of 250 with a batch size of 100,
        // are flushed here before the final commit.
        if (option.bco) { result.k(FlushRows(adapter, dataTable)); }
        if (option.v) { CommitTransaction(ref transaction); }
      }
      catch (Exception ex)
      {
        MessageBuilder message = new MessageBuilder();
        // The row number is 1-based and is 0 when the failure comes before the first row is read.
        message.NC("Failed to cache row [").NC(rowNumber).NC("] ").NC(StringHelper.vF(ex)).NC(System.Environment.NewLine);
        result.a = new Exception(message.ToString(), ex);
        if (option.v)
        {
          try { RollbackTransaction(ref transaction); }
          catch (Exception rollbackException)
          {
            // A rollback failure is only added to the message, so the wrapped original error is
            // the one thrown.
            message.NC("Failed to rollback transaction ").NC(StringHelper.vF(rollbackException)).NC(System.Environment.NewLine);
          }
        }

        if (Logger != null)
        {
          Logger.Log(0, "", message.ToString());
        }

        throw result.a;
      }
      finally
      {
        dataTable.Dispose();
        adapter.Dispose();
      }

      return result;
    }

    protected internal virtual DbCommand PrepareCommand(SqlTable destination, ColumnInfo[] cols, out DataTable dataTable)
    {
      string sql = BuildInsertSql(destination, cols);
      if (Logger != null)
      { Logger.Log(4, "", "Preparing statement: [" + sql + "]."); }
      RebuildOptions rebuildOptions = Context.GW();
      DbCommand command = Context.X().CreateCommand();
      command.CommandText = sql;
      command.UpdatedRowSource = UpdateRowSource.None;
      dataTable = new DataTable();
      for (int i = 0; i < cols.Length; i++)
      {
        ColumnInfo column = cols[i];
        DbParameter parameter = command.CreateParameter();
        parameter.SourceColumn = column.GetColumnAlias();
        parameter.ParameterName = new EvdeFen.Sql.SqlValueExpression("@p" + (i + 1)).GetValueAsNamedParameter(rebuildOptions);
        command.Parameters.Add(parameter);
        dataTable.Columns.Add(new DataColumn(column.GetColumnAlias(), typeof(object)));
      }

      return command;
    }

    protected internal virtual void AddRow(DataTable dataTable, ColumnInfo[] cols, object[] values)
    {
      dataTable.Rows.Add(values);
    }

    /// <summary>
    /// The count from Update goes into result.f. The rows are cleared even when Update throws, so a
    /// later flush never sends them again.
    /// </summary>
    protected internal CacheResult FlushRows(DbDataAdapter adapter, DataTable dataTable)
    {
      CacheResult result = new CacheResult();
      try
      {
        result.f = adapter.Update(dataTable);
      }
      catch (Exception ex)
      {
        throw ex;
      }
      finally
      {
        dataTable.Rows.Clear();
      }

      return result;
    }

    protected internal DbTransaction StartTransaction()
    {
      DbTransaction result = Context.X().BeginTransaction();
      return result;
    }

    /// <summary>
    /// With a null transaction it does nothing except leave the reference null, and after a commit
    /// the reference is always null.
    /// </summary>
    protected internal void CommitTransaction(ref DbTransaction transaction)
    {
      if (transaction != null)
      {
        transaction.Commit();
        transaction.Dispose();
      }

      transaction = null;
    }

    /// <summary>
    /// Same null handling as CommitTransaction: the reference ends up null after any call.
    /// </summary>
    protected internal void RollbackTransaction(ref DbTransaction transaction)
    {
      if (transaction != null)
      {
        transaction.Rollback();
        transaction.Dispose();
      }

      transaction = null;
    }

    /// <summary>
    /// Returns the index of the named column only when its data type code is 5 or 6; any other type
    /// logs a warning and gives -1, and a null name gives -1 at once.
    /// </summary>
    protected internal int FindTimestampColumn(ColumnInfo[] cols, string column, bool ignoreCase)
    {
      int result = -1;
      if (column != null)
      {
        result = ColumnLookup.X(cols, column, ignoreCase);
        if (-1 < result)
        {
          int type = cols[result].GetDataType();
          if (type != 6 && type != 5)
          {
            if (Logger != null)
            {
              Logger.Log(CacheContext.arr, "", "Unable to check timestamp value of the '" + column + "' column. It is not a valid datetime field.");
            }

            result = -1;
          }
        }
      }

      return result;
    }

    /// <summary>
    /// The conversion mode is CacheContext.M when option.k(4) holds and 0 otherwise; Context.F does
    /// the conversion using the column's data type.
    /// </summary>
    protected internal object ConvertValue(object value, ColumnInfo column, CacheOptions options)
    {
      int mode = 0;
      if (options.k(4))
      {
        mode = CacheContext.M;
      }

      object converted = Context.F(value, column.GetDataType(), mode);
      return converted;
    }

    /// <summary>
    /// Values are assigned by position, so the parameter order must match the column order, as
    /// PrepareCommand builds it. The affected-row count goes into result.f.
    /// </summary>
    protected internal CacheResult ExecuteInsert(DbCommand command, ColumnInfo[] columns, object[] values)
    {
      for (int i = 0; i < columns.Length; i++)
      {
        command.Parameters[i].Value = values[i];
      }

      CacheResult result = new CacheResult();
      result.f = command.ExecuteNonQuery();
      return result;
    }
  }

  internal sealed class TempTableCacheWriter : CacheWriterBase
  {
    public TempTableCacheWriter(CacheContext context, ILogger logger) : base(context, logger)
    {
    }

    /// <summary>
    /// Everything from creating the temporary table to the merge runs under a lock on Context.X().
    /// The finally block drops the temporary table through ColumnLookup.j, logging rather than
    /// throwing if that fails, and disposes the command.
    /// </summary>
    public override CacheResult WriteRows(IResultSet source, SqlTable destination, ColumnInfo[] srcCols, CacheOptions options)
    {
      CacheResult result = null;
      DbCommand command = null;
      SqlTable temp = null;
      try
      {
        if (Logger != null)
        { Logger.Log(CacheContext.ars, "[Temporary Table Mode] ", "Begin to transfer rows into the table {0}.", new string[] { destination.GetFullName('[', ']') }); }
        lock (Context.X())
        {
          temp = new SqlTable(destination.GetCatalog(), destination.GetSchema(), destination.GetName() + "(evdefen_temporary_table)");
          // Context.Z returns the table actually used, and its name is the one dropped later.
          temp = Context.Z(destination, temp, true);
          if (Logger != null)
          { Logger.Log(CacheContext.ars, "[Temporary Table Mode] ", "The temporary table {0} was created. ", new string[] { temp.GetFullName('[', ']') }); }
          DataTable dataTable;
          command = PrepareCommand(temp, source.GetMetadata(), out dataTable);
          CacheOptions tempOptions = options.f();
          // A negative commit size becomes 500 batches, so n = 100 gives commits every 50,000
          // rows.
          if (tempOptions.t < 0) { tempOptions.t = tempOptions.n * 500; }
          result = CacheRows(command, dataTable, source, srcCols, tempOptions);
          if (Logger != null)
          { Logger.Log(CacheContext.ars, "[Temporary Table Mode] ", "{0} row(s) is inserted into the temporary table {1}", new string[] { (result == null ? "0" : "" + result.f), temp.GetFullName('[', ']') }); }
          // The merge runs in its own Context transaction when options.v is set, separate from the
          // transactions used while loading.
          Merge(temp, destination, options.v);
          if (Logger != null)
          { Logger.Log(CacheContext.ars, "[Temporary Table Mode] ", "Merge rows from table {0} to {1}", new string[] { temp.GetFullName('[', ']'), destination.GetFullName('[', ']') }); }
        }

        if (Logger != null)
        { Logger.Log(CacheContext.ars, "[Temporary Table Mode] ", "{0} row(s) is inserted/updated into the table {1}.", new string[] { (result == null ? "0" : "" + result.f), destination.GetFullName('[', ']') }); }
      }
      catch (Exception ex)
      {
        if (Logger != null)
        { Logger.Log(CacheContext.ars, "[Temporary Table Mode] ", "Unable to transfer rows. " + StringHelper.vF(ex)); }
        throw ex;
      }
      finally
      {
        if (temp != null)
        {
          try
          {
            ColumnLookup.j(Context, temp);
            if (Logger != null)
            { Logger.Log(CacheContext.ars, "[Temporary Table Mode] ", "The temporary table {0} is deleted.", new string[] { temp.GetFullName('[', ']') }); }
          }
          catch (Exception ex)
          {
            if (Logger != null)
            { Logger.Log(CacheContext.arr, "[Temporary Table Mode] ", "Unable to delete the temporary table: {0}. Error: {1}", new string[] { temp.GetFullName('[', ']'), StringHelper.vF(ex) }); }
          }
        }
        if (command != null)
        {
          command.Dispose();
        }
      }

      if (result == null)
      {
        result = new CacheResult();
      }

      return result;
    }

    protected internal override string BuildInsertSql(SqlTable destination, ColumnInfo[] cols)
    {
      SqlCollection<SqlColumn> columns = new SqlCollection<SqlColumn>();
      for (int i = 0; i < cols.Length; i++)
      {
        columns.Add(new SqlGeneralColumn(cols[i].GetColumnAlias(), new SqlValueExpression("@p" + (i + 1))));
      }

      SqlInsertStatement statement = new SqlInsertStatement((Dialect)null);
      statement.SetTable(destination);
      statement.SetColumns(columns);
      string sql = Context.oR(statement);
      return sql;
    }

    /// <summary>
    /// At its call site the first argument is the temporary table and the second is the real
    /// destination. A rollback failure is only logged, and the merge error is rethrown.
    /// </summary>
    private void Merge(SqlTable destination, SqlTable target, bool transactional)
    {
      if (transactional)
      {
        Context.BeginTransaction();
      }

      try
      {
        Context.Re(destination, target);
        if (transactional)
        {
          Context.CommitTransaction();
        }
      }
      catch (Exception ex)
      {
        if (transactional)
        {
          try { Context.RollbackTransaction(); }
          catch (Exception rollbackException)
          {
            if (Logger != null) { Logger.Log(CacheContext.arq, "", "Unable to rollback transaction. Error: " + StringHelper.vF(rollbackException)); }
          }
        }

        throw ex;
      }
    }
  }

  /// <summary>
  /// Builds its command through Context.RP and stages rows through Context.RR instead of the base
  /// DataTable path.
  /// </summary>
  internal sealed class UpsertCacheWriter : CacheWriterBase
  {
    public UpsertCacheWriter(CacheContext context, ILogger logger) : base(context, logger)
    {
    }

    public override CacheResult WriteRows(IResultSet source, SqlTable destination, ColumnInfo[] srcCols, CacheOptions options)
    {
      CacheResult result;
      DbCommand command = null;
      try
      {
        lock (Context.X())
        {
          DataTable dataTable;
          command = PrepareCommand(destination, source.GetMetadata(), out dataTable);
          CacheOptions upsertOptions = options.f();
          // A negative commit size becomes 0, so when transactions are on, all rows are committed
          // together at the end.
          if (upsertOptions.t < 0) { upsertOptions.t = 0; }
          result = CacheRows(command, dataTable, source, srcCols, upsertOptions);
        }
      }
      finally
      {
        if (command != null)
        {
          command.Dispose();
        }
      }

      if (result == null)
      {
        result = new CacheResult();
      }

      return result;
    }

    /// <summary>
    /// Never called by this writer, because its PrepareCommand override does not use it.
    /// </summary>
    protected internal override string BuildInsertSql(SqlTable destination, ColumnInfo[] cols)
    {
      string result = null;
      return result;
    }

    protected internal override DbCommand PrepareCommand(SqlTable destination, ColumnInfo[] cols, out DataTable dataTable)
    {
      if (Logger != null)
      { Logger.Log(4, "", "Preparing upsert statement."); }

      DbCommand result = Context.RP(destination, cols, out dataTable);
      return result;
    }

    protected internal override void AddRow(DataTable dataTable, ColumnInfo[] cols, object[] values)
    {
      Context.RR(dataTable, cols, values);
    }
  }

  /// <summary>
  /// Uses the base command preparation with a plain INSERT; otherwise it follows the same lock,
  /// option copy and commit-size rule as the upsert writer.
  /// </summary>
  internal sealed class BatchInsertCacheWriter : CacheWriterBase
  {
    public BatchInsertCacheWriter(CacheContext context, ILogger logger) : base(context, logger)
    {
    }

    public override CacheResult WriteRows(IResultSet source, SqlTable destination, ColumnInfo[] srcCols, CacheOptions options)
    {
      CacheResult result;
      DbCommand command = null;
      try
      {
        lock (Context.X())
        {
          DataTable dataTable;
          command = PrepareCommand(destination, source.GetMetadata(), out dataTable);
          CacheOptions batchOptions = options.f();
          // As in the upsert writer, a negative commit size becomes 0, so only the final commit
          // runs.
          if (batchOptions.t < 0) { batchOptions.t = 0; }
          result = CacheRows(command, dataTable, source, srcCols, batchOptions);
        }
      }
      finally
      {
        if (command != null)
        {
          command.Dispose();
        }
      }

      if (result == null)
      {
        result = new CacheResult();
      }

      return result;
    }

    protected internal override string BuildInsertSql(SqlTable destination, ColumnInfo[] cols)
    {
      SqlCollection<SqlColumn> columns = new SqlCollection<SqlColumn>();
      for (int i = 0; i < cols.Length; i++)
      {
        columns.Add(new SqlGeneralColumn(cols[i].GetColumnAlias(), new SqlValueExpression("@p" + (i + 1))));
      }

      SqlInsertStatement statement = new SqlInsertStatement((Dialect)null);
      statement.SetTable(destination);
      statement.SetColumns(columns);
      string sql = Context.oR(statement);
      return sql;
    }
  }
}
