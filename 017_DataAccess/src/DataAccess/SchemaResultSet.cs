/*
 * Builds a flat schema listing with one row per table, primary-key column, foreign key and view
 * across every data source of the resolved connection. BuildResultSet first reads the query's
 * WHERE criteria: a GETUTCDATE condition evaluating to 0 sets a flag that limits output to table
 * and view rows, and DB_NAME conditions become a set of table names to keep. It then walks each
 * data source through AddDataSourceRows. AddRowInfo fills each row's attributes, and all rows go
 * into one list wrapped as the result set.
 */
using System;
using EvdeFen.Sql;
using MelmeTro;
using MelmeTro.core;
using MelmeTro.core.j2cs;

namespace DataAccess
{
  sealed class SchemaResultSet : ResultSetProvider
  {
    /// <summary>
    /// Recomputed on every BuildResultSet call, and must be set before AddDataSourceRows reads it;
    /// when true, key and foreign-key rows are not emitted.
    /// </summary>
    private bool cksIgnored = false;

    public SchemaResultSet(DataSourceRegistry registry, ColumnInfo[] columns)
      : base(registry, columns)
    {
    }

    public override IResultSet BuildResultSet()
    {
      JavaArrayList<MIRORELItem> itemList = new JavaArrayList<MIRORELItem>();
      JavaHashtable<string, string> criteriaList = new JavaHashtable<string, string>();

      // Reset so a flag from an earlier call does not carry over when the new query has no
      // matching condition.
      cksIgnored = false;

      if (Parser != null && Parser.GetStatement().GetCriteria() != null)
      {
        SqlCollection<SqlConditionNode> criteria = new SqlCollection<SqlConditionNode>();

        new ConditionElement(Parser.GetStatement().GetCriteria())
          .Accept(new ConditionCollector(criteria, new ColumnNameFilter(InFields.GETUTCDATE)));

        // Only conditions whose right side can be evaluated count, and the first one whose int
        // value is 0 sets the flag; all others are skipped.
        foreach (SqlConditionNode node in criteria)
        {
          SqlCriteria criteriaInfo = (SqlCriteria)node;
          if (!criteriaInfo.GetRight().IsEvaluatable()
              || criteriaInfo.GetRight().Evaluate().GetValueAsInt(1) != 0)
            continue;

          cksIgnored = true;
          break;
        }

        // The same collection is reused, so it is emptied before gathering the DB_NAME conditions.
        criteria.Clear();
        new ConditionElement(Parser.GetStatement().GetCriteria())
          .Accept(new ConditionCollector(criteria, new ColumnNameFilter(InFields.DB_NAME)));

        foreach (SqlConditionNode node in criteria)
        {
          SqlCriteria criteriaInfo = (SqlCriteria)node;
          if (!criteriaInfo.GetRight().IsEvaluatable())
            continue;

          // Only the keys are used later, as table names to keep, and a repeated value just
          // overwrites its entry.
          criteriaList.Put(
            criteriaInfo.GetRight().Evaluate().GetValueAsString(Convert.ToString(1)),
            criteriaInfo.GetRight().Evaluate().GetValueAsString(Convert.ToString(2))
          );
        }
      }

      // num1 is local to AddDataSourceRows, so row IDs restart at 1 for each data source even
      // though all rows share one list.
      using (JavaArrayListEnum<DataSourceEntry> enumerator = ResolveConnection().Entries.GetEnumerator() as JavaArrayListEnum<DataSourceEntry>)
      {
        while (enumerator.MoveNext())
          AddDataSourceRows(enumerator.Current.DataSource, itemList, criteriaList);
      }

      return new DaemonSysResultSet(Columns, itemList, MelmeTro.core.CoreTypeConverter.Default);
    }

    private void AddDataSourceRows(DaemonDataSource dataSource, JavaArrayList<MIRORELItem> list, JavaHashtable<string, string> criteria)
    {
      // num1 is the next row ID and num2 the zero-based schema index, reported as DBID num2 + 1.
      int num1 = 1;
      int num2 = 0;
      foreach (SchemaInfo schemaInfo1 in dataSource.GetSchemas(null))
      {
        SchemaInfo schemaInfo2 = schemaInfo1;
        TableInfo[] tableInfoArray1 = new TableInfo[0];

        // A failed lookup is logged and leaves an empty array, so that schema contributes no table
        // rows instead of aborting the listing.
        try
        {
          tableInfoArray1 = dataSource.GetTables(null, schemaInfo2.GetSchemaName());
        }
        catch (Exception ex)
        {
          Exception exception = ex;
          if (Logger != null)
            Logger.Log(IDaemonLogger.LogSeverity.Error, CommandText, Utilities.GetExceptionMessage(exception));
        }

        foreach (TableInfo info in tableInfoArray1)
        {
          MIRORELItem obj = MelmeTroUtil.GetEmptyItem();

          // An empty filter keeps every table; otherwise the table name must match a key exactly.
          if (criteria.Size() > 0 && !criteria.ContainsKey(info.GetTableName()))
            continue;

          list.Add(obj);

          // The table row's ID is kept as the KEYID of its key and foreign-key rows, linking them
          // to it. Example: table A in the first schema gets ID 1, DBID 1, KEYID 0, and its key
          // column gets ID 2, KEYID 1.
          int num3 = num1++;

          AddRowInfo(obj, info.GetTableName(), num3, num2 + 1, 0,
            "information_schema", "TABLE");

          if (cksIgnored)
            continue;
          ColumnInfo[] columnInfoArray2 = new ColumnInfo[0];

          try
          {
            columnInfoArray2 = dataSource.GetColumns(null, schemaInfo2.GetSchemaName(), info.GetTableName());
          }
          catch (Exception ex)
          {
            Exception exception = ex;
            if (Logger != null)
              Logger.Log(IDaemonLogger.LogSeverity.Error, CommandText, Utilities.GetExceptionMessage(exception));
          }

          foreach (ColumnInfo column in columnInfoArray2)
          {
            // Only key columns produce rows.
            if (!column.GetIsKey()) continue;
            obj = MelmeTroUtil.GetEmptyItem();
            list.Add(obj);

            AddRowInfo(obj,
              GroupedResultSet.JoinStrings(info.GetTableName(), column.GetColumnName()),
              num1++,
              num2 + 1,
              num3,
              "PRIMARY",
              "KEY");
          }

          // Unlike the other lookups, this call has no try/catch, so an exception here propagates
          // out of BuildResultSet.
          ForeignKeyInfo[] foreignKeys = (ForeignKeyInfo[])dataSource.GetForeignKeys(null, schemaInfo2.GetSchemaName(), info.GetTableName(), 1);

          foreach (ForeignKeyInfo foreignKeyInfo in foreignKeys)
          {
            obj = MelmeTroUtil.GetEmptyItem();
            list.Add(obj);

            // Incremented before use, so the row's ID and the number passed to FormatMessage are
            // the counter's new value.
            num1++;

            AddRowInfo(
              obj,
              GroupedResultSet.FormatMessage(info.GetTableName(), foreignKeyInfo.GetFkColumnName(), num1),
              num1,
              num2 + 1,
              num3,
              string.Empty,
              string.Empty
            );
          }
        }

        TableInfo[] tableInfoArray2 = new TableInfo[0];

        try
        {
          tableInfoArray2 = dataSource.GetViews(null, schemaInfo2.GetSchemaName());
        }
        catch (Exception ex)
        {
          Exception exception = ex;
          if (Logger != null)
            Logger.Log(IDaemonLogger.LogSeverity.Error, CommandText, Utilities.GetExceptionMessage(exception));
        }

        foreach (TableInfo info in tableInfoArray2)
        {
          MIRORELItem obj = MelmeTroUtil.GetEmptyItem();

          if (criteria.Size() > 0 && !criteria.ContainsKey(info.GetTableName()))
            continue;

          list.Add(obj);

          // View rows carry KEYID 0 and never get key or foreign-key rows.
          AddRowInfo(obj, info.GetTableName(), num1++, num2 + 1, 0,
            "information_schema", "VIEW");
        }

        // Advanced once per schema, after both its tables and views, so they share one DBID.
        ++num2;
      }
    }

    /// <summary>
    /// The value passed as constraintCatalog is stored under the "schema_name" attribute, and all
    /// numbers are stored as strings.
    /// </summary>
    private static void AddRowInfo(MIRORELItem item, string tableName, int id, int dbid, int keyid, string constraintCatalog, string constraintType)
    {
      item.SetAttr("TABLE_NAME", tableName);
      item.SetAttr("ID", Convert.ToString(id));
      item.SetAttr("DBID", Convert.ToString(dbid));
      item.SetAttr("KEYID", Convert.ToString(keyid));
      item.SetAttr("schema_name", constraintCatalog);
      item.SetAttr("CONSTRAINT_TYPE", constraintType);
    }

    public override void CloseResources()
    {
    }
  }
}
