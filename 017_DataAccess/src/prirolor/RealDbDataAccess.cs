/*
 * Declares pieces of a partial real-database access class: log verbosity levels, two public holder
 * types, and a nested batch operation's step that prepares a data adapter for batched inserts.
 * BuildInsertCommand replaces the batch's DataTable and adapter, then builds one insert parameter
 * and one matching table column per write parameter. This lets the adapter map each row's values
 * to the command through SourceColumn.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Reflection;
using EvdeFen.Sql;
using MelmeTro;
using MelmeTro.core;

namespace prirolor;

public abstract partial class RealDbDataAccess: IDataAccess, IBulkTransfer, IRealDbDataAccess, IBatchOperationMgr
{
  /// <summary>
  /// Log levels of the real-database access and its bulk writers: a message is written when the
  /// logger's verbosity is at least its level, so errors come first, then warnings, then
  /// information.
  /// </summary>
  public const int VERBOSITY_ERROR = 1;
  public const int VERBOSITY_WARNING = 2;
  public const int VERBOSITY_INFO = 3;

  /// <summary>
  /// Pairs an event's reflection metadata with a multicast delegate; both fields are public and
  /// unchecked.
  /// </summary>
  public class DelegateInfo
  {
    public EventInfo Event;
    public MulticastDelegate MulticastDelegate;
  }

  internal sealed partial class BatchOperation2 : IBatchOperationMgr
  {
    /// <summary>
    /// Preconditions: statements must be non-null and non-empty, or this throws, but only after
    /// batch.Table and dataAdapter have already been replaced. For names "Id" and "Name", the
    /// command gets two parameters with SourceColumn "Id" and "Name", and the table gets two
    /// object-typed columns with those names.
    /// </summary>
    private void BuildInsertCommand(string commandText, QueryParameterCollection statements)
    {
      object obj = default(RebuildOptions);
      batch.Table = new DataTable();
      dataAdapter = batch.Owner.CreateAdapter();
      if (statements == null || statements.Size() == 0)
      {
        throw new Exception(Resources.GetString("exNoWriteParameters"));
      }
      if (logger != null)
      {
        logger.Log(VERBOSITY_ERROR, Resources.GetString("execBeginBatchOper"), "SQL");
      }
      obj = batch.Owner.GetRebuildOptions();
      dataAdapter.InsertCommand = batch.Owner.GetDbConnection().CreateCommand();
      dataAdapter.InsertCommand.CommandText = commandText;
      // With None, nothing the insert returns is written back into the source rows.
      dataAdapter.InsertCommand.UpdatedRowSource = UpdateRowSource.None;
      // The command joins the owner's open transaction only when one exists; otherwise it runs
      // without one.
      if (batch.Owner.transaction != null)
      {
        dataAdapter.InsertCommand.Transaction = batch.Owner.transaction;
      }
      bool isEvdeFenDriver = batch.Owner.GetDriverInfo().IsEvdeFenDriver;
      IEnumerator<QueryParameter> enumerator = statements.GetEnumerator();
      try
      {
        while (enumerator.MoveNext())
        {
          QueryParameter current = enumerator.Current;
          IEquatable<string> name = current.GetName();
          IDbDataParameter dbDataParameter = dataAdapter.InsertCommand.CreateParameter();
          // For the EvdeFen driver the column name is used as the parameter name unchanged; other
          // drivers get it rewritten as a named parameter under the owner's rebuild options.
          dbDataParameter.ParameterName = (isEvdeFenDriver ? (name as string) : new SqlValueExpression(name as string).GetValueAsNamedParameter(obj as RebuildOptions));
          dbDataParameter.SourceColumn = (string)name;
          dataAdapter.InsertCommand.Parameters.Add(dbDataParameter as DbParameter);
          batch.Table.Columns.Add(new DataColumn((string)name, typeof(object)));
        }
      }
      finally
      {
        if (enumerator != null)
        {
          enumerator.Dispose();
        }
      }
    }
  }

  /// <summary>
  /// Records a local column name together with the catalog, schema, table and column names it
  /// refers to.
  /// </summary>
  public class ReferenceColumn
  {
    public string ColumnName;
    public string ReferencedCatalogName;
    public string ReferencedSchemaName;
    public string ReferencedTableName;
    public string ReferencedColumnName;

    public ReferenceColumn(string columnName, string referencedCatalogName, string referencedSchemaName, string referencedTableName, string referencedColumnName)
    {
      ColumnName = columnName;
      ReferencedCatalogName = referencedCatalogName;
      ReferencedSchemaName = referencedSchemaName;
      ReferencedTableName = referencedTableName;
      ReferencedColumnName = referencedColumnName;
    }
  }
}
