/*
 * Handles statements whose SELECT targets one of seven asys_ metadata tables, and can build those
 * tables as a snapshot of the connection's catalog. ApplyDefaults rejects anything but a SELECT on
 * a supported table, and ExecuteCore returns an empty cursor. CreateMetaTables returns early when
 * asys_tables and asys_tablecolumns both exist; otherwise it drops and recreates all seven and
 * fills them from the tables, views, procedures and foreign keys that Connection reports. Rows are
 * written through BaseDataAccess with INSERT text from BuildInsert, whose @p0, @p1 placeholders
 * match by position the p0, p1 parameters each Add method supplies, and rows refer to each other
 * through MakeKey's bracketed keys.
 */
using System;
using System.Collections.Generic;


namespace App.Messaging
{
/* The MetaQuery Executor */
internal  sealed class MetaQueryStatement : StatementBase
{

  /// <summary>
  /// Validation runs after the base defaults; it throws for a meta query that is not a SELECT or
  /// whose table is not in SupportedMetaTables, and otherwise changes nothing.
  /// </summary>
  protected internal override void ApplyDefaults()
  {
    base.ApplyDefaults();

    // When the parsed text has no SELECT part, the error message quotes the raw meta query text.
    EvdeFen.Sql.SqlParser parser = EvdeFen.Sql.SqlParser.Parse(Query.GetMetaQuery().GetQuery());
    if (parser.GetSelect() == null)
    {
      throw ErrorFactory2.Create("MetaQueryStatement", "The '{0}' is invalid meta query.", new object[] {Query.GetMetaQuery().GetQuery()});
    }

    // Only the table named in the SELECT is checked; for example SELECT * FROM ASYS_TABLES passes
    // because the match ignores case.
    string tableName = parser.GetSelect().GetTableName();

    // 'tableName' must be metaquery-supporting table
    bool metaQueryTableExists = false;
    // The loop does not stop at the first match; a later match only sets the flag again.
    for (int i = 0; i < MetaQueryStatement.SupportedMetaTables.Length; i++)
    {
      // Matching goes through StringUtil.EqualsIgnoreCase, the same comparison used for the result column names
      // further down.
      if (StringUtil.EqualsIgnoreCase(tableName, MetaQueryStatement.SupportedMetaTables[i]))
      {
        metaQueryTableExists = true;
      }
    }
    if (! metaQueryTableExists)
    {
      throw ErrorFactory2.Create("MetaQueryStatement", "The '{0}' table is not supported in metaquery.", new object[] {tableName});
    }
  }
  protected internal override EvdeFen.Sql.IResultSet ExecuteCore()
  {
    // No rows come from this statement itself: execution returns an empty cursor whatever the meta
    // query asks for.
    return new EmptyResultCursor();
  }

  /* Creates metaquery */
  private void CreateMetaTables(BaseDataAccess dataAccess)
  {
    // Only asys_tables and asys_tablecolumns are probed; if both exist, nothing is refreshed, so
    // the data stays as it was at the first build.
    if (this.MetaTablesExist(dataAccess))
    {
      /* The metatables exist */
      return;
    }

    // Everything below inserts rows, so the tables must be recreated first; recreating also
    // removes any earlier rows.
    this.RecreateMetaTables(dataAccess);

    StringUtil.IsNullOrEmpty(Connection.GetCatalogName());
    StringUtil.IsNullOrEmpty(Connection.GetSchemaName());
    // Each table's columns are looked up with the catalog and schema reported for that table, so
    // same-named tables in different schemas get separate column lists.
    TableInfoList tablesResultSet = Connection.FindTables(null, null, null);
    for (int i = 0; i < tablesResultSet.Count(); i++)
    {
      string tableName = tablesResultSet.GetTableNameAt(i);
      string catalogName = tablesResultSet.GetTableCatalogAt(i);
      string schemaName = tablesResultSet.GetTableSchemaAt(i);
      ColumnInfoCollection columns = Connection.FindColumns(catalogName, schemaName, tableName);

      this.AddTableEntries(dataAccess, catalogName, schemaName, tableName, false, columns);
    }

    // Views take the same AddTableEntries path as tables and differ only in the VIEW type written
    // to the Tables row.
    TableInfoList viewsResultSet = Connection.FindViews(null, null, null);
    for (int i = 0; i < viewsResultSet.Count(); i++)
    {
      string viewName = viewsResultSet.GetTableNameAt(i);
      string catalogName = viewsResultSet.GetTableCatalogAt(i);
      string schemaName = viewsResultSet.GetTableSchemaAt(i);
      ColumnInfoCollection columns = Connection.FindColumns(catalogName, schemaName, viewName);

      this.AddTableEntries(dataAccess, catalogName, schemaName, viewName, true, columns);
    }

    ProcedureInfoList procedures = Connection.FindProcedures(null, null, null);
    for (int i = 0; i < procedures.Count(); i++)
    {
      string procedureName = procedures.GetProcNameAt(i);
      string catalogName = procedures.GetProcCatalogAt(i);
      string schemaName = procedures.GetProcSchemaAt(i);
      ParameterInfoList parameters = Connection.FindProcedureParameters(catalogName, schemaName, procedureName);

      this.AddProcedure(dataAccess, catalogName, schemaName, procedureName, parameters);
    }

    /* Creates the metadata table for foreign keys */
    this.AddForeignKeys(dataAccess);
  }  /* Checks the metatables exist. */
  private bool MetaTablesExist(BaseDataAccess dataAccess)
  {
    // Both checks must pass, so a missing asys_tablecolumns alone is enough to trigger a rebuild
    // of all seven tables.
    return TableHelper.TableExists(dataAccess, new EvdeFen.Sql.SqlTable(MetaQueryStatement.TablesTable)) && TableHelper.TableExists(dataAccess, new EvdeFen.Sql.SqlTable(MetaQueryStatement.TableColumnsTable));
  }
  /* Drops and creates all metatables */
  private void RecreateMetaTables(BaseDataAccess dataAccess)
  {
    // Each table is dropped if present and created from its column definition array; the CREATE
    // statements declare no links between tables.
    this.RecreateTable(dataAccess, this.MakeTable(MetaQueryStatement.TablesTable), MetaQueryStatement.TablesColumns);
    this.RecreateTable(dataAccess, this.MakeTable(MetaQueryStatement.TableColumnsTable), MetaQueryStatement.TableColumnsColumns);
    this.RecreateTable(dataAccess, this.MakeTable(MetaQueryStatement.ProceduresTable), MetaQueryStatement.ProceduresColumns);
    this.RecreateTable(dataAccess, this.MakeTable(MetaQueryStatement.ProcedureParametersTable), MetaQueryStatement.ProcedureParametersColumns);
    this.RecreateTable(dataAccess, this.MakeTable(MetaQueryStatement.ConstraintsTable), MetaQueryStatement.ConstraintsColumns);
    this.RecreateTable(dataAccess, this.MakeTable(MetaQueryStatement.ConstraintColumnsTable), MetaQueryStatement.ConstraintColumnsColumns);
    this.RecreateTable(dataAccess, this.MakeTable(MetaQueryStatement.ForeignKeysTable), MetaQueryStatement.ForeignKeysColumns);
  }  private void RecreateTable(BaseDataAccess dataAccess, EvdeFen.Sql.SqlTable table, EvdeFen.Sql.SqlColumnDefinition[] definitions)
  {
    // Existence is checked first so that DROP TABLE is issued only for a table that is there; the
    // name is rendered by the cached static builder in BuildTableName.
    if (TableHelper.TableExists(dataAccess, table))
    {
      this.ExecuteStatement(dataAccess, "DROP TABLE " + MetaQueryStatement.BuildTableName(table), null);
    }

    // The definitions go into CREATE in array order, the same order CreateInsertColumns uses to
    // number placeholders, so created columns and insert parameters stay aligned.
    EvdeFen.Sql.SqlCreateTableStatement statement = new EvdeFen.Sql.SqlCreateTableStatement(null);
    statement.SetTable(table);
    EvdeFen.Sql.SqlCollection<EvdeFen.Sql.SqlColumnDefinition> columns = new EvdeFen.Sql.SqlCollection<EvdeFen.Sql.SqlColumnDefinition>();
    for (int i = 0; i < definitions.Length; i++)
    {
      columns.Add(definitions[i]);
    }
    statement.SetColumnDefinition(columns);

    EvdeFen.Sql.SqlBuilder builder = EvdeFen.Sql.SqlBuilder.CreateBuilder();
    builder.SetStatement(statement);
    this.ExecuteStatement(dataAccess, builder.Build(), null);
  }  /* Adds MetaQuery entries for given schema and table name */
  private void AddTableEntries(BaseDataAccess dataAccess, string catalogName, string schemaName, string tableName, bool isView, ColumnInfoCollection columns)
  {
    this.AddTableEntry(dataAccess, catalogName, schemaName, tableName, isView ? "VIEW" : "TABLE");

    for (int i = 0; i < columns.Count(); i++)
    {
      // One TableColumns row per column in collection order; with an empty collection only the
      // Tables row is written.
      this.AddColumnEntry(dataAccess, tableName, columns, i);
    }

    this.AddPrimaryKeyEntries(dataAccess, tableName, columns);
  }  /* Adds entries of primary key constraints and columns */
  private void AddPrimaryKeyEntries(BaseDataAccess dataAccess, string tableName, ColumnInfoCollection columns)
  {
    for (int i = 0; i < columns.Count(); i++)
    {
      // Each key column gets its own constraint: a table Orders with key columns Id and LineNo
      // gets pk_Orders_Id and pk_Orders_LineNo, each with one ConstraintColumns row, rather than
      // one composite constraint.
      if (columns.IsKeyAt(i))
      {
        // The INSERT text is rebuilt for every key column, though it depends only on the static
        // definitions and comes out the same each time.
        string sql = MetaQueryStatement.BuildInsert(this.MakeTable(MetaQueryStatement.ConstraintsTable), MetaQueryStatement.CreateInsertColumns(MetaQueryStatement.ConstraintsColumns));
        string columnName = columns.ColumnNameAt(i);

        EvdeFen.Sql.QueryParameterCollection parameters = new EvdeFen.Sql.QueryParameterCollection();
        // Generation rule of Constraint Id: Constraint type + Table name + Column name
        string constraintId = "pk_" + tableName + "_" + columnName;
        parameters.Add(new EvdeFen.Sql.QueryParameter("p0", 16, constraintId)); // Id varchar(200)
        // The table key is built from columns.CatalogNameAt, SchemaNameAt and TableNameAt, not from the
        // tableName argument.
        parameters.Add(new EvdeFen.Sql.QueryParameter("p1", 16, MetaQueryStatement.MakeKey(new string[] {columns.CatalogNameAt(i), columns.SchemaNameAt(i), columns.TableNameAt(i)}))); // TableName varchar(200)
        parameters.Add(new EvdeFen.Sql.QueryParameter("p2", 16, constraintId)); // ConstraintName varchar(200)
        parameters.Add(new EvdeFen.Sql.QueryParameter("p3", 16, "PRIMARY KEY")); // ConstraintType varchar (40)
        this.ExecuteStatement(dataAccess, sql, parameters);

        sql = MetaQueryStatement.BuildInsert(this.MakeTable(MetaQueryStatement.ConstraintColumnsTable), MetaQueryStatement.CreateInsertColumns(MetaQueryStatement.ConstraintColumnsColumns));
        // The collection is reused; p0 to p2 are added again to match the three ConstraintColumns
        // placeholders.
        parameters.Clear();
        parameters.Add(new EvdeFen.Sql.QueryParameter("p0", 16, constraintId)); // Id varchar(200)
        parameters.Add(new EvdeFen.Sql.QueryParameter("p1", 16, constraintId)); // ConstraintId varchar(200)
        // Id and ConstraintId both carry constraintId, and ColumnId is the same four-part key
        // AddColumnEntry writes as the column's Id, which ties the constraint to its column row.
        parameters.Add(new EvdeFen.Sql.QueryParameter("p2", 16, MetaQueryStatement.MakeKey(new string[] {columns.CatalogNameAt(i), columns.SchemaNameAt(i), columns.TableNameAt(i), columns.ColumnNameAt(i)}))); // ColumnId varchar(200)
        this.ExecuteStatement(dataAccess, sql, parameters);
      }
    }
  }  /* Adds MetaQuery Column entries. */
  private void AddColumnEntry(BaseDataAccess dataAccess, string tableName, ColumnInfoCollection columns, int index)
  {
    string sql = MetaQueryStatement.BuildInsert(this.MakeTable(MetaQueryStatement.TableColumnsTable), MetaQueryStatement.CreateInsertColumns(MetaQueryStatement.TableColumnsColumns));
    // dataType is read once for the Scale value, while the DataType parameter reads the same code
    // again to map it to a name.
    int dataType = columns.DataTypeAt(index);

    EvdeFen.Sql.QueryParameterCollection parameters = new EvdeFen.Sql.QueryParameterCollection();
    // Parameters must follow the order of TableColumnsColumns, because p0 to p10 fill @p0 to @p10
    // by position. Id is the catalog, schema, table and column key; ParentId drops the column
    // part, so it equals AddTableEntry's Id when the collection reports the same names that were
    // passed to AddTableEntries.
    parameters.Add(new EvdeFen.Sql.QueryParameter("p0", 16, MetaQueryStatement.MakeKey(new string[] {columns.CatalogNameAt(index), columns.SchemaNameAt(index), columns.TableNameAt(index), columns.ColumnNameAt(index)}))); // Id varchar(200)
    parameters.Add(new EvdeFen.Sql.QueryParameter("p1", 16, MetaQueryStatement.MakeKey(new string[] {columns.CatalogNameAt(index), columns.SchemaNameAt(index), columns.TableNameAt(index)}))); // ParentId varchar(200)
    parameters.Add(new EvdeFen.Sql.QueryParameter("p2", 16, columns.CatalogNameAt(index))); // CatalogName varchar(200)
    parameters.Add(new EvdeFen.Sql.QueryParameter("p3", 16, columns.SchemaNameAt(index))); // SchemaName varchar(200)
    parameters.Add(new EvdeFen.Sql.QueryParameter("p4", 16, columns.ColumnNameAt(index))); // ColumnName varchar(200)
    parameters.Add(new EvdeFen.Sql.QueryParameter("p5", 11, columns.OrdinalAt(index))); // Ordinal int
    parameters.Add(new EvdeFen.Sql.QueryParameter("p6", 11, columns.IsNullableAt(index))); // IsNullable int
    // Codes that GetDataTypeName does not list fall back to "varchar".
    parameters.Add(new EvdeFen.Sql.QueryParameter("p7", 16, MetaQueryStatement.GetDataTypeName(columns.DataTypeAt(index), "varchar"))); // DataType varchar(200)
    // IsDbGenerated is also set for read-only columns; see IsAutoIncrement.
    parameters.Add(new EvdeFen.Sql.QueryParameter("p8", 11, MetaQueryStatement.IsAutoIncrement(index, columns))); // IsDbGenerated int
    parameters.Add(new EvdeFen.Sql.QueryParameter("p9", 11, columns.IsOwnedByDbAt(index))); // IsOwnedByDB int
    parameters.Add(new EvdeFen.Sql.QueryParameter("p10", 11, SqlMetadataHelper.GetNumericFallbackType(dataType))); // Scale int
    this.ExecuteStatement(dataAccess, sql, parameters);
  }  /* Adds a TABLE or VIEW meta entry */
  private void AddTableEntry(BaseDataAccess dataAccess, string catalogName, string schemaName, string tableName, string tableType)
  {
    string sql = MetaQueryStatement.BuildInsert(this.MakeTable(MetaQueryStatement.TablesTable), MetaQueryStatement.CreateInsertColumns(MetaQueryStatement.TablesColumns));

    EvdeFen.Sql.QueryParameterCollection parameters = new EvdeFen.Sql.QueryParameterCollection();
    // This Id is the parent key that column rows reference in ParentId; MakeKey leaves out empty
    // catalog or schema parts.
    string id = MetaQueryStatement.MakeKey(new string[] {catalogName, schemaName, tableName});
    parameters.Add(new EvdeFen.Sql.QueryParameter("p0", 16, id)); // Id varchar(200)
    parameters.Add(new EvdeFen.Sql.QueryParameter("p1", 16, tableName)); // TableName varchar(200)
    parameters.Add(new EvdeFen.Sql.QueryParameter("p2", 16, tableType)); // TableType varchar(200)
    parameters.Add(new EvdeFen.Sql.QueryParameter("p3", 16, catalogName)); // CatalogName varchar(200)
    parameters.Add(new EvdeFen.Sql.QueryParameter("p4", 16, schemaName)); // SchemaName varchar(200)
    this.ExecuteStatement(dataAccess, sql, parameters);
  }  /* Adds a PROCEDURE */
  public void AddProcedure(BaseDataAccess dataAccess, string catalogName, string schemaName, string procedureName, ParameterInfoList procedureParameters)
  {
    this.AddProcedureEntry(dataAccess, catalogName, schemaName, procedureName, "PROCEDURE");

    // Parameters are collapsed by their upper-cased GetItem value, so entries differing only in
    // case count as one. The first index for a name is kept unless its type is 1 and a later one's
    // is not: an item at index 0 of type 1 and an equal item at index 3 of type 2 leave index 3.
    System.Collections.Generic.Dictionary<string, int> hash = new System.Collections.Generic.Dictionary<string, int>();
    for (int i = 0; i < procedureParameters.Count(); i++)
    {
      string key = procedureParameters.GetItem(i).ToUpper();
      if (hash.ContainsKey(key))
      {
        int iOld = procedureParameters.GetParamTypeAt(hash[key]);
        int iNew = procedureParameters.GetParamTypeAt(i);
        // Type 1 is the one AddProcedureParameter writes as IN, so any other direction replaces an
        // IN entry, never the reverse.
        if (iOld == 1 && iNew != 1)
        {
          hash[key] = i;
        }
      }
      else
      {
        hash[key] = i;
      }
    }
    // Rows are inserted in the dictionary's enumeration order, which Dictionary does not promise
    // to match parameter order; the Ordinal column carries the position.
    System.Collections.Generic.IEnumerator<string> it = hash.Keys.GetEnumerator();
    while (it.MoveNext())
    {
      string key = (string) it.Current;
      int i = hash[key];
      // procedureName is passed along, but the row takes its procedure, catalog and schema names
      // from procedureParameters at that index.
      this.AddProcedureParameter(dataAccess, procedureName, procedureParameters, i);
    }
  }  /* Adds a procedure parameter */
  private void AddProcedureParameter(BaseDataAccess dataAccess, string procedureName, ParameterInfoList procedureParameters, int index)
  {
    string sql = MetaQueryStatement.BuildInsert(this.MakeTable(MetaQueryStatement.ProcedureParametersTable), MetaQueryStatement.CreateInsertColumns(MetaQueryStatement.ProcedureParametersColumns));

    EvdeFen.Sql.QueryParameterCollection parameters = new EvdeFen.Sql.QueryParameterCollection();
    // Id is the raw GetItem value, not the upper-cased dictionary key, so it keeps its original
    // case.
    parameters.Add(new EvdeFen.Sql.QueryParameter("p0", 16, procedureParameters.GetItem(index))); // Id varchar(200)
    parameters.Add(new EvdeFen.Sql.QueryParameter("p1", 16, MetaQueryStatement.MakeKey(new string[] {procedureParameters.GetParamCatalogAt(index), procedureParameters.GetParamSchemaAt(index), procedureParameters.GetParamProcedureAt(index)}))); // ParentId varchar(200)
    parameters.Add(new EvdeFen.Sql.QueryParameter("p2", 16, procedureParameters.GetParamCatalogAt(index))); // CatalogName varchar(200)
    parameters.Add(new EvdeFen.Sql.QueryParameter("p3", 16, procedureParameters.GetParamSchemaAt(index))); // SchemaName varchar(200)
    parameters.Add(new EvdeFen.Sql.QueryParameter("p4", 16, procedureParameters.GetParamProcedureAt(index))); // ProcedureName varchar(200)
    parameters.Add(new EvdeFen.Sql.QueryParameter("p5", 16, procedureParameters.GetParameterNameAt(index))); // ParameterName varchar(200)
    // Ordinal is converted to a string, though it is given the type code used for int values
    // elsewhere.
    parameters.Add(new EvdeFen.Sql.QueryParameter("p6", 11, procedureParameters.GetOrdinalAt(index) + string.Empty)); // Ordinal int
    // Any type other than 1 is written as INOUT.
    parameters.Add(new EvdeFen.Sql.QueryParameter("p7", 16, procedureParameters.GetParamTypeAt(index) != 1 ? "INOUT" : "IN")); // Direction varchar(40)
    string dataType = procedureParameters.GetDataTypeNameAt(index);
    // scale holds the data type code from GetDataTypeAt; the Scale column gets
    // SqlMetadataHelper.GetNumericFallbackType of it, the same call AddColumnEntry uses.
    int scale = procedureParameters.GetDataTypeAt(index);
    parameters.Add(new EvdeFen.Sql.QueryParameter("p8", 16, dataType)); // DataType varchar(200)
    parameters.Add(new EvdeFen.Sql.QueryParameter("p9", 11, SqlMetadataHelper.GetNumericFallbackType(scale))); // Scale int

    this.ExecuteStatement(dataAccess, sql, parameters);
  }  /* Adds a PROCEDURE meta entry */
  private void AddProcedureEntry(BaseDataAccess dataAccess, string catalogName, string schemaName, string procedureName, string procedureType)
  {
    string sql = MetaQueryStatement.BuildInsert(this.MakeTable(MetaQueryStatement.ProceduresTable), MetaQueryStatement.CreateInsertColumns(MetaQueryStatement.ProceduresColumns));

    EvdeFen.Sql.QueryParameterCollection parameters = new EvdeFen.Sql.QueryParameterCollection();
    // This has the same three-part key shape as AddTableEntry, so a parameter row's ParentId
    // matches it when the names agree.
    string id = MetaQueryStatement.MakeKey(new string[] {catalogName, schemaName, procedureName});
    parameters.Add(new EvdeFen.Sql.QueryParameter("p0", 16, id)); // Id varchar(200)
    parameters.Add(new EvdeFen.Sql.QueryParameter("p1", 16, catalogName)); // CatalogName varchar(200)
    parameters.Add(new EvdeFen.Sql.QueryParameter("p2", 16, schemaName)); // SchemaName varchar(200)
    parameters.Add(new EvdeFen.Sql.QueryParameter("p3", 16, procedureName)); // ProcedureName varchar(200)
    parameters.Add(new EvdeFen.Sql.QueryParameter("p4", 16, procedureType)); // ProcedureType varchar (200)
    this.ExecuteStatement(dataAccess, sql, parameters);
  }  /* Adds a FOREIGN KEY meta entry */
  private void AddForeignKeyEntry(BaseDataAccess dataAccess, string foreignKeyName, string catalogName, string schemaName, string tableName, string columnName, string foreignCatalogName, string foreignSchemaName, string foreignTableName, string foreignColumnName, int ordinal)
  {
    string id = null;
    EvdeFen.Sql.QueryParameterCollection parameters = null;

    // Each call writes three rows, to ForeignKeys, Constraints and ConstraintColumns, all keyed by
    // the foreign key name; a null name leaves every Id null.
    string sql = MetaQueryStatement.BuildInsert(this.MakeTable(MetaQueryStatement.ForeignKeysTable), MetaQueryStatement.CreateInsertColumns(MetaQueryStatement.ForeignKeysColumns));
    parameters = new EvdeFen.Sql.QueryParameterCollection();
    id = foreignKeyName;
    parameters.Add(new EvdeFen.Sql.QueryParameter("p0", 16, id)); // Id varchar(200)
    // ToColumnId is the referenced column and FromColumnId the referencing one, both in the
    // four-part column key form that AddColumnEntry uses.
    parameters.Add(new EvdeFen.Sql.QueryParameter("p1", 16, MetaQueryStatement.MakeKey(new string[] {foreignCatalogName, foreignSchemaName, foreignTableName, foreignColumnName}))); // ToColumnId varchar(200)
    parameters.Add(new EvdeFen.Sql.QueryParameter("p2", 16, MetaQueryStatement.MakeKey(new string[] {catalogName, schemaName, tableName, columnName}))); // FromColumnId varchar(200)
    parameters.Add(new EvdeFen.Sql.QueryParameter("p3", 16, id)); // ConstraintId varchar(200)
    parameters.Add(new EvdeFen.Sql.QueryParameter("p4", 11, ordinal)); // Ordinal int
    this.ExecuteStatement(dataAccess, sql, parameters);

    sql = MetaQueryStatement.BuildInsert(this.MakeTable(MetaQueryStatement.ConstraintsTable), MetaQueryStatement.CreateInsertColumns(MetaQueryStatement.ConstraintsColumns));
    // A fresh collection is made here and then cleared and refilled for the third insert; in both
    // cases the p names restart at p0 for each INSERT.
    parameters = new EvdeFen.Sql.QueryParameterCollection();
    parameters.Add(new EvdeFen.Sql.QueryParameter("p0", 16, id)); // Id varchar(200)
    parameters.Add(new EvdeFen.Sql.QueryParameter("p1", 16, MetaQueryStatement.MakeKey(new string[] {catalogName, schemaName, tableName}))); // TableName varchar(200)
    parameters.Add(new EvdeFen.Sql.QueryParameter("p2", 16, id)); // ConstraintName varchar(200)
    parameters.Add(new EvdeFen.Sql.QueryParameter("p3", 16, "FOREIGN KEY")); // ConstraintType varchar (40)
    this.ExecuteStatement(dataAccess, sql, parameters);

    parameters.Clear();
    sql = MetaQueryStatement.BuildInsert(this.MakeTable(MetaQueryStatement.ConstraintColumnsTable), MetaQueryStatement.CreateInsertColumns(MetaQueryStatement.ConstraintColumnsColumns));
    parameters.Add(new EvdeFen.Sql.QueryParameter("p0", 16, id)); // Id varchar(200)
    parameters.Add(new EvdeFen.Sql.QueryParameter("p1", 16, id)); // ConstraintId varchar(200)
    parameters.Add(new EvdeFen.Sql.QueryParameter("p2", 16, MetaQueryStatement.MakeKey(new string[] {catalogName, schemaName, tableName, columnName}))); // ColumnId varchar(200)
    this.ExecuteStatement(dataAccess, sql, parameters);
  }  /* Acquires foreign key relations using query statement. */
  private void AddForeignKeys(BaseDataAccess dataAccess)
  {
    EvdeFen.Sql.IResultSet fkResult = null;
    try
    {
      // The query runs through Connection via RunQuery, not through dataAccess like the inserts.
      fkResult = this.RunQuery("SELECT * FROM sys_keycolumns WHERE IsForeignKey=true", new EvdeFen.Sql.QueryParameterCollection());
      // Each index stays -1 until a result column with that name is found, matched ignoring case;
      // a missing column, or null metadata, leaves the matching value null in every row.
      int foreignKeyNameIdx = -1;
      int catalogNameIdx = -1;
      int schemaNameIdx = -1;
      int tableNameIdx = -1;
      int columnNameIdx = -1;
      int foreignCatalogNameIdx = -1;
      int foreignSchemaNameIdx = -1;
      int foreignTableNameIdx = -1;
      int foreignColunNameIdx = -1;

      EvdeFen.Sql.ColumnInfo[] fkMetadata = fkResult.GetMetadata();
      if (fkMetadata != null)
      {
        for (int i = 0; i < fkMetadata.Length; i++)
        {
          EvdeFen.Sql.ColumnInfo fkMetadataColumn = fkMetadata[i];

          if (StringUtil.EqualsIgnoreCase("CatalogName", fkMetadataColumn.GetColumnName()))
          {
            catalogNameIdx = i;
          } else if (StringUtil.EqualsIgnoreCase("SchemaName", fkMetadataColumn.GetColumnName()))
          {
            schemaNameIdx = i;
          } else if (StringUtil.EqualsIgnoreCase("TableName", fkMetadataColumn.GetColumnName()))
          {
            tableNameIdx = i;
          } else if (StringUtil.EqualsIgnoreCase("ColumnName", fkMetadataColumn.GetColumnName()))
          {
            columnNameIdx = i;
          } else if (StringUtil.EqualsIgnoreCase("ReferencedCatalogName", fkMetadataColumn.GetColumnName()))
          {
            foreignCatalogNameIdx = i;
          } else if (StringUtil.EqualsIgnoreCase("ReferencedSchemaName", fkMetadataColumn.GetColumnName()))
          {
            foreignSchemaNameIdx = i;
          } else if (StringUtil.EqualsIgnoreCase("ReferencedTableName", fkMetadataColumn.GetColumnName()))
          {
            foreignTableNameIdx = i;
          } else if (StringUtil.EqualsIgnoreCase("ReferencedColumnName", fkMetadataColumn.GetColumnName()))
          {
            foreignColunNameIdx = i;
          } else if (StringUtil.EqualsIgnoreCase("ForeignKeyName", fkMetadataColumn.GetColumnName()))
          {
            foreignKeyNameIdx = i;
          }
        }
      }

      // count is never reset, so Ordinal is the row's position across the whole result, starting
      // at 0, not its position within one foreign key.
      int count = 0;
      while (fkResult.Next())
      {
        string foreignKeyName = null;
        string catalogName = null;
        string schemaName = null;
        string tableName = null;
        string columnName = null;
        string foreignCatalogName = null;
        string foreignSchemaName = null;
        string foreignTableName = null;
        string foreignColumnName = null;

        if (foreignKeyNameIdx != -1)
        {
          // Values are cast to string, so a non-string value in one of these columns throws
          // InvalidCastException.
          foreignKeyName = (string) fkResult.GetValue(foreignKeyNameIdx);
        }

        if (catalogNameIdx != -1)
        {
          catalogName = (string) fkResult.GetValue(catalogNameIdx);
        }
        if (schemaNameIdx != -1)
        {
          schemaName = (string) fkResult.GetValue(schemaNameIdx);
        }
        if (tableNameIdx != -1)
        {
          tableName = (string) fkResult.GetValue(tableNameIdx);
        }
        if (columnNameIdx != -1)
        {
          columnName = (string) fkResult.GetValue(columnNameIdx);
        }
        if (foreignCatalogNameIdx != -1)
        {
          foreignCatalogName = (string) fkResult.GetValue(foreignCatalogNameIdx);
        }
        if (foreignSchemaNameIdx != -1)
        {
          foreignSchemaName = (string) fkResult.GetValue(foreignSchemaNameIdx);
        }
        if (foreignTableNameIdx != -1)
        {
          foreignTableName = (string) fkResult.GetValue(foreignTableNameIdx);
        }
        if (foreignColunNameIdx != -1)
        {
          foreignColumnName = (string) fkResult.GetValue(foreignColunNameIdx);
        }

        this.AddForeignKeyEntry(dataAccess, foreignKeyName, catalogName, schemaName, tableName, columnName, foreignCatalogName, foreignSchemaName, foreignTableName, foreignColumnName, count++);
      }
    }
    finally
    {
      // The cursor is closed even when an insert throws partway through.
      if (fkResult != null)
      {
        fkResult.Close();
      }
    }
  }  /* Executes the query */
  private void ExecuteStatement(BaseDataAccess dataAccess, string sql, EvdeFen.Sql.QueryParameterCollection parameters)
  {
    EvdeFen.Sql.IResultSet result = null;
    try
    {
      // Each statement is parsed and run with raw-result behavior; any result it returns is closed
      // unread, so these calls are used only for their side effects.
      result = dataAccess.ExecuteQuery(new EvdeFen.Sql.SQLQuery(EvdeFen.Sql.SqlParser.Parse(sql), EvdeFen.Sql.QueryBehavior.QueryBehavior_RawResult, null, null), parameters, EvdeFen.Sql.QueryControlBehavior.QueryControlBehavior_None);
    }
    finally
    {
      if (result != null)
      {
        result.Close();
      }
    }
  }  /* Executes a query using this algorithm */
  private EvdeFen.Sql.IResultSet RunQuery(string sql, EvdeFen.Sql.QueryParameterCollection parameters)
  {
    CommandFactory executor = new CommandFactory();
    // The returned result is still open; the caller owns it and must close it, as AddForeignKeys
    // does in its finally block.
    return executor.BuildPlan(Connection, EvdeFen.Sql.QueryBehavior.QueryBehavior_RawResult, sql).Execute(parameters);
  }  /* Makes a new meta table name to be used. */
  private EvdeFen.Sql.SqlTable MakeTable(string name)
  {
    return new EvdeFen.Sql.SqlTable(name);
  }  /* Concat strings to be Key */
  private static string MakeKey(string[] parts)
  {
    // Each non-empty part is wrapped in brackets and null or empty parts are skipped, so {"db",
    // null, "Orders"} gives "[db][Orders]". Skipped parts leave no mark, so a catalog-only name
    // and a schema-only name with the same text give the same key.
    System.Text.StringBuilder key = new System.Text.StringBuilder();
    for (int i = 0; i < parts.Length; i++)
    {
      if (!(StringUtil.IsNullOrEmpty(parts[i])))
      {
        key.Append("[").Append(parts[i]).Append("]");
      }
    }

    return key.ToString();
  }  /* Checks the column is auto increment. */
  private static bool IsAutoIncrement(int index, ColumnInfoCollection columns)
  {
    // A column counts as generated if the collection reports it as database-generated or as
    // read-only; either flag alone is enough.
    bool isReadonly = columns.IsReadonlyAt(index);
    if (columns.IsDbGeneratedAt(index))
    {
      return true;
    }
    if (isReadonly)
    {
      return true;
    }
    return false;
  }  /* Builds the table name used in the statements. */
  private static string BuildTableName(EvdeFen.Sql.SqlTable table)
  {
    // The builder is created on first use and then kept in a static field shared by all instances.
    if (MetaQueryStatement.tableBuilder == null)
    {
      MetaQueryStatement.tableBuilder = EvdeFen.Sql.SqlBuilder.CreateBuilder();
    }
    return MetaQueryStatement.tableBuilder.BuildTable(table);
  }  /* Makes a new column definition used in the META */
  private static EvdeFen.Sql.SqlColumnDefinition CreateColumnDefinition(string columnName, string dataType, bool isKey, int columnSize)
  {
    EvdeFen.Sql.SqlColumnDefinition column = new EvdeFen.Sql.SqlColumnDefinition();
    column.ColumnName = columnName;
    column.DataType = dataType;
    column.IsKey = isKey;
    // A size of 0 leaves ColumnSize unset, so the column is declared without a length; any other
    // size is stored as its decimal text, such as "200".
    if (columnSize != 0)
    {
      column.ColumnSize = columnSize + string.Empty;
    }

    return column;
  }  /* Makes the insert columns for the column definitions */
  private static EvdeFen.Sql.SqlCollection<EvdeFen.Sql.SqlColumn> CreateInsertColumns(EvdeFen.Sql.SqlColumnDefinition[] definitions)
  {
    EvdeFen.Sql.SqlCollection<EvdeFen.Sql.SqlColumn> queryColumns = new EvdeFen.Sql.SqlCollection<EvdeFen.Sql.SqlColumn>();
    for (int i = 0; i < definitions.Length; i++)
    {
      // Placeholders are @p plus the definition's index, so ConstraintsColumns gives Id = @p0,
      // TableName = @p1, ConstraintName = @p2 and ConstraintType = @p3; callers must add p0 upward
      // in the same order.
      EvdeFen.Sql.SqlColumn queryColumn = new EvdeFen.Sql.SqlGeneralColumn(definitions[i].ColumnName, new EvdeFen.Sql.SqlValueExpression("@p" + i));
      queryColumns.Add(queryColumn);
    }

    return queryColumns;
  }  /* Makes an insert statement. */
  private static string BuildInsert(EvdeFen.Sql.SqlTable table, EvdeFen.Sql.SqlCollection<EvdeFen.Sql.SqlColumn> columns)
  {
    EvdeFen.Sql.SqlInsertStatement insertStatement = new EvdeFen.Sql.SqlInsertStatement(null);
    insertStatement.SetTable(table);
    insertStatement.SetColumns(columns);

    // A new builder is made for each call, unlike the cached one in BuildTableName.
    EvdeFen.Sql.SqlBuilder builder = EvdeFen.Sql.SqlBuilder.CreateBuilder();
    builder.SetStatement(insertStatement);

    return builder.Build();
  }  /* Determine datatype as string. */
  private static string GetDataTypeName(int dataType, string defaultName)
  {
    // Codes without a case, such as 4, 13 and 14, return defaultName; the codes mapped here to
    // varchar and int, 16 and 11, are the parameter types this class passes with string and int
    // values.
    switch (dataType)
    {
      case 12:
      {
        return "bigint";
      }
      case 1:
      {
        return "binary";
      }
      case 3:
      {
        return "bool";
      }
      case 2:
      {
        return "tinyint";
      }
      case 5:
      {
        return "date";
      }
      case 7:
      {
        return "decimal";
      }
      case 8:
      {
        return "real";
      }
      case 11:
      {
        return "int";
      }
      case 15:
      {
        return "float";
      }
      case 10:
      {
        return "smallint";
      }
      case 17:
      {
        return "time";
      }
      case 6:
      {
        return "datetime";
      }
      case 16:
      {
        return "varchar";
      }
      case 9:
      {
        return "uuid";
      }
      default:
      {
        return defaultName;
      }
    }
  }

  public MetaQueryStatement()
  {
  }
  private static string TablesTable = "asys_tables";
  private static string TableColumnsTable = "asys_tablecolumns";
  private static string ConstraintsTable = "asys_constraints";
  private static string ConstraintColumnsTable = "asys_constraintcolumns";
  private static string ProceduresTable = "asys_procedures";
  private static string ProcedureParametersTable = "asys_procedureparameters";
  private static string ForeignKeysTable = "asys_foreignkeys";
  /// <summary>
  /// Static initializers run in text order, so this array must stay below the seven name fields; if
  /// it were moved above them it would hold nulls.
  /// </summary>
  protected internal static string[] SupportedMetaTables = new string[] {TablesTable, TableColumnsTable, ProceduresTable, ProcedureParametersTable, ConstraintsTable, ConstraintColumnsTable, ForeignKeysTable};
  /* MetaQuery Column structures. */
  private static EvdeFen.Sql.SqlColumnDefinition[] ConstraintColumnsColumns = new EvdeFen.Sql.SqlColumnDefinition[] {MetaQueryStatement.CreateColumnDefinition("Id", "VARCHAR", false, 200), MetaQueryStatement.CreateColumnDefinition("ConstraintId", "VARCHAR", true, 200), MetaQueryStatement.CreateColumnDefinition("ColumnId", "VARCHAR", false, 200)};
  /// <summary>
  /// Id is the key column here, while in ConstraintColumnsColumns the key is ConstraintId.
  /// </summary>
  private static EvdeFen.Sql.SqlColumnDefinition[] ConstraintsColumns = new EvdeFen.Sql.SqlColumnDefinition[] {MetaQueryStatement.CreateColumnDefinition("Id", "VARCHAR", true, 200), MetaQueryStatement.CreateColumnDefinition("TableName", "VARCHAR", false, 200), MetaQueryStatement.CreateColumnDefinition("ConstraintName", "VARCHAR", false, 200), MetaQueryStatement.CreateColumnDefinition("ConstraintType", "VARCHAR", false, 40)};
  private static EvdeFen.Sql.SqlColumnDefinition[] ProcedureParametersColumns = new EvdeFen.Sql.SqlColumnDefinition[] {MetaQueryStatement.CreateColumnDefinition("Id", "VARCHAR", true, 200), MetaQueryStatement.CreateColumnDefinition("ParentId", "VARCHAR", false, 200), MetaQueryStatement.CreateColumnDefinition("CatalogName", "VARCHAR", false, 200), MetaQueryStatement.CreateColumnDefinition("SchemaName", "VARCHAR", false, 200), MetaQueryStatement.CreateColumnDefinition("ProcedureName", "VARCHAR", false, 200), MetaQueryStatement.CreateColumnDefinition("ParameterName", "VARCHAR", false, 200), MetaQueryStatement.CreateColumnDefinition("Ordinal", "INTEGER", false, 200), MetaQueryStatement.CreateColumnDefinition("Direction", "VARCHAR", false, 10), MetaQueryStatement.CreateColumnDefinition("DataType", "VARCHAR", false, 200), MetaQueryStatement.CreateColumnDefinition("Scale", "INTEGER", false, 200)};
  private static EvdeFen.Sql.SqlColumnDefinition[] ProceduresColumns = new EvdeFen.Sql.SqlColumnDefinition[] {MetaQueryStatement.CreateColumnDefinition("Id", "VARCHAR", true, 200), MetaQueryStatement.CreateColumnDefinition("CatalogName", "VARCHAR", false, 200), MetaQueryStatement.CreateColumnDefinition("SchemaName", "VARCHAR", false, 200), MetaQueryStatement.CreateColumnDefinition("ProcedureName", "VARCHAR", false, 200), MetaQueryStatement.CreateColumnDefinition("ProcedureType", "VARCHAR", false, 200)};
  /// <summary>
  /// The INTEGER columns here use size 0 and are declared without a length, unlike the INTEGER
  /// columns in the other arrays, which get 200.
  /// </summary>
  private static EvdeFen.Sql.SqlColumnDefinition[] TableColumnsColumns = new EvdeFen.Sql.SqlColumnDefinition[] {MetaQueryStatement.CreateColumnDefinition("Id", "VARCHAR", true, 200), MetaQueryStatement.CreateColumnDefinition("ParentId", "VARCHAR", false, 200), MetaQueryStatement.CreateColumnDefinition("CatalogName", "VARCHAR", false, 200), MetaQueryStatement.CreateColumnDefinition("SchemaName", "VARCHAR", false, 200), MetaQueryStatement.CreateColumnDefinition("ColumnName", "VARCHAR", false, 200), MetaQueryStatement.CreateColumnDefinition("Ordinal", "INTEGER", false, 0), MetaQueryStatement.CreateColumnDefinition("IsNullable", "INTEGER", false, 0), MetaQueryStatement.CreateColumnDefinition("DataType", "VARCHAR", false, 200), MetaQueryStatement.CreateColumnDefinition("IsDbGenerated", "INTEGER", false, 0), MetaQueryStatement.CreateColumnDefinition("IsOwnedByDB", "INTEGER", false, 0), MetaQueryStatement.CreateColumnDefinition("Scale", "INTEGER", false, 0)};
  private static EvdeFen.Sql.SqlColumnDefinition[] TablesColumns = new EvdeFen.Sql.SqlColumnDefinition[] {MetaQueryStatement.CreateColumnDefinition("Id", "VARCHAR", true, 200), MetaQueryStatement.CreateColumnDefinition("TableName", "VARCHAR", false, 200), MetaQueryStatement.CreateColumnDefinition("TableType", "VARCHAR", false, 200), MetaQueryStatement.CreateColumnDefinition("CatalogName", "VARCHAR", false, 200), MetaQueryStatement.CreateColumnDefinition("SchemaName", "VARCHAR", false, 200)};
  private static EvdeFen.Sql.SqlColumnDefinition[] ForeignKeysColumns = new EvdeFen.Sql.SqlColumnDefinition[] {MetaQueryStatement.CreateColumnDefinition("Id", "VARCHAR", true, 200), MetaQueryStatement.CreateColumnDefinition("ToColumnId", "VARCHAR", false, 200), MetaQueryStatement.CreateColumnDefinition("FromColumnId", "VARCHAR", false, 200), MetaQueryStatement.CreateColumnDefinition("ConstraintId", "VARCHAR", false, 200), MetaQueryStatement.CreateColumnDefinition("Ordinal", "INTEGER", false, 200)};
  private static EvdeFen.Sql.SqlBuilder tableBuilder;
}
} /* namespace App.Messaging */
