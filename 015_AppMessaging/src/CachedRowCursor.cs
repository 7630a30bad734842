/*
 * Tracks a cursor position over a result set and lets a caller edit the current row and write the
 * edit back to its single source table. Edits go through UpdateValue into a pending row. UpdateRow
 * turns the assigned columns into an UPDATE keyed on the table's primary key; on success,
 * InsertRow re-reads the row by key and stores it in a RowCache at the current position. Once a
 * cached copy exists at a position, reads prefer it over the live result set. Reset drops the
 * cache, the pending edits and the insert-row flag together.
 */
namespace App.Messaging;

using System;
using System.Data;
using EvdeFen.Sql;

internal class CachedRowCursor {
    /// <summary>
    /// Created on the first successful refresh; until then it is null, and HasCurrentRow is false
    /// for every position.
    /// </summary>
    private RowCache rowCache;
    /// <summary>
    /// Accumulates edits until UpdateRow succeeds or ClearCurrentRow drops them; moving the cursor
    /// does not discard it.
    /// </summary>
    private CachedRow pendingRow;
    /// <summary>
    /// -1 means before the first row; the value is also the key used for RowCache entries.
    /// </summary>
    private int position;
    private readonly IResultSet resultSet;
    private readonly ConnectionBase connection;
    private bool onInsertRow;

    public CachedRowCursor(ConnectionBase connection, IResultSet resultSet) {
        this.connection = connection;
        this.resultSet = resultSet;
        position = -1;
        onInsertRow = false;
    }

    public void Reset() {
        position = -1;
        rowCache = null;
        pendingRow = null;
        onInsertRow = false;
    }

    public void MoveForward() {
        position++;
        onInsertRow = false;
    }

    public void MoveBack() {
        position--;
    }

    public void MoveTo(int row) {
        position = row;
    }

    /// <summary>
    /// Position drops to -1 while on the insert row, so MoveForward then lands on row 0 and clears
    /// the flag.
    /// </summary>
    public void MoveToInsertRow() {
        onInsertRow = true;
        position = -1;
    }

    public bool IsOnInsertRow() {
        return onInsertRow;
    }

    public int GetPosition() {
        return position;
    }

    /// <summary>
    /// True only after the row at this position has been refreshed into the cache, not merely
    /// because the result set is positioned there.
    /// </summary>
    public bool HasCurrentRow() {
        return rowCache != null && rowCache.HasRow(position);
    }

    public void ClearCurrentRow() {
        pendingRow = null;
    }

    public void UpdateValue(int column, object value) {
        // The pending row is sized from the result metadata on first use. If reading the metadata
        // fails, the row has zero columns and SetValue ignores every later edit until
        // ClearCurrentRow. It gets no RowCache, so it is only ever read with type -99.
        if (pendingRow == null) {
            ColumnInfo[] columns = null;
            try {
                columns = resultSet.GetMetadata();
            } catch (Exception) {
            }
            int count = columns == null ? 0 : columns.Length;
            pendingRow = new CachedRow(null, new object[count]);
        }
        pendingRow.SetValue(column, value);
    }

    public void UpdateRow(SqlTable table) {
        CachedRow row = this.GetPendingRow();
        // With no pending edits or no target table, nothing is executed.
        if (row == null || table == null) {
            return;
        }
        // The table metadata supplies the key flags that choose the WHERE parameters; the result
        // metadata supplies the SET columns and the parameter types.
        ColumnInfo[] tableColumns = connection.GetColumns(table.GetCatalog(), table.GetSchema(), table.GetName());
        string sql = BuildUpdateSql(table.GetName(), resultSet.GetMetadata(), this.GetPendingRow());
        StatementBase command = new CommandFactory().BuildPlan(connection, 1, sql);
        QueryParameterCollection parameters = BuildUpdateParameters(row, tableColumns, resultSet.GetMetadata());
        IResultSet result = command.Execute(parameters);
        // The row is re-read and cached only when the database reports at least one changed row;
        // otherwise the pending edits stay in place for another attempt.
        if (result != null && result.GetRowsAffected() > 0) {
            InsertRow(table, row);
            this.ClearCurrentRow();
        }
        // Errors from Close and Reset are swallowed, so the update's outcome stands either way.
        try {
            if (result != null) {
                result.Close();
            }
        } catch (Exception) {
        }
        try {
            if (command != null) {
                command.Reset();
            }
        } catch (Exception) {
        }
    }

    public void InsertRow(SqlTable table, CachedRow row) {
        if (table == null) {
            return;
        }
        ColumnInfo[] tableColumns = connection.GetColumns(table.GetCatalog(), table.GetSchema(), table.GetName());
        ColumnInfo[] resultColumns = resultSet.GetMetadata();
        // Re-reads every result column by key. For any key column the edited row assigned, the
        // edited value is used, so a changed key still finds the updated row.
        string sql = BuildSelectSql(table.GetName(), resultColumns);
        StatementBase command = new CommandFactory().BuildPlan(connection, 1, sql);
        QueryParameterCollection parameters = this.BuildSelectParameters(row, tableColumns, resultColumns);
        IResultSet result = command.Execute(parameters);
        try {
            // A hit replaces the cache entry at the current position with fresh values in
            // result-column order. No hit removes that entry, so reads fall back to the live
            // result set.
            if (result.Next()) {
                int count = resultColumns == null ? 0 : resultColumns.Length;
                object[] values = new object[count];
                for (int index = 0; index < count; index++) {
                    values[index] = result.GetValue(index);
                }
                this.CacheRow(values);
                return;
            }
            this.RemoveCachedRow();
        } finally {
            try {
                if (result != null) {
                    result.Close();
                }
            } catch (Exception) {
            }
            try {
                if (command != null) {
                    command.Reset();
                }
            } catch (Exception) {
            }
        }
    }

    public CachedRow GetCurrentRow() {
        if (HasCurrentRow()) {
            return rowCache.GetRow(position);
        }
        return null;
    }

    /// <summary>
    /// Reads through the cached copy when one exists, otherwise through the live result set. An
    /// exception from either source yields null instead of being thrown.
    /// </summary>
    private object GetValue(int column, int dataType) {
        object value = null;
        if (HasCurrentRow()) {
            CachedRow row = GetCurrentRow();
            try {
                value = row.GetTypedValue(column, dataType);
            } catch (Exception) {
            }
        } else {
            try {
                value = resultSet.GetValue(column, dataType);
            } catch (Exception) {
            }
        }
        return value;
    }

    private void CacheRow(object[] values) {
        if (rowCache == null) {
            rowCache = new RowCache();
        }
        // SetRow replaces any row already cached at this position.
        rowCache.SetRow(position, values);
    }

    private void RemoveCachedRow() {
        if (rowCache != null) {
            rowCache.RemoveRow(position);
        }
    }

    private CachedRow GetPendingRow() {
        return pendingRow;
    }

    private QueryParameterCollection BuildUpdateParameters(CachedRow row, ColumnInfo[] tableColumns, ColumnInfo[] resultColumns) {
        QueryParameterCollection parameters = new QueryParameterCollection();
        int parameterNumber = 1;
        int index = 0;
        while (index < resultColumns.Length) {
            if (row.IsAssigned(index)) {
                object value = row.GetTypedValue(index, -99);
                parameters.Add(new QueryParameter(string.Concat("@", parameterNumber++), resultColumns[index].GetDataType(), value));
            }
            index++;
        }
        // Indexed by result position, so the key parameters follow result order whatever order the
        // table lists its columns in. A table key missing from the result columns raises the
        // not-updatable error.
        ColumnInfo[] keyColumns = new ColumnInfo[resultColumns.Length];
        int keyIndex = 0;
        while (keyIndex < tableColumns.Length) {
            int resultIndex;
            ColumnInfo tableColumn = tableColumns[keyIndex];
            if (tableColumn.GetIsKey()) {
                resultIndex = FindColumnIndex(resultColumns, tableColumn.GetColumnName());
                if (resultIndex == -1) {
                    throw ErrorFactory2.Create("", ErrorFactory2.Format("The Result Set is not updatable. The result must be created with ResultSet.CONCUR_UPDATABLE. The primary keys are required and the query must contains only one table without functions and must select all primary keys from that table.", new object[]{}), new object[]{});
                }
                keyColumns[resultIndex] = tableColumn;
            }
            keyIndex++;
        }
        for (int resultIndex = 0; resultIndex < keyColumns.Length; resultIndex++) {
            if (keyColumns[resultIndex] != null) {
                parameters.Add(new QueryParameter(string.Concat("@", parameterNumber++), keyColumns[resultIndex].GetDataType(), this.GetValue(resultIndex, -99)));
            }
        }
        return parameters;
    }

    /// <summary>
    /// Uses the same key matching as BuildUpdateParameters, but each key value takes the edited
    /// value from row when that column was assigned and otherwise the current value. Row may be
    /// null, in which case only current values are used.
    /// </summary>
    private QueryParameterCollection BuildSelectParameters(CachedRow row, ColumnInfo[] tableColumns, ColumnInfo[] resultColumns) {
        QueryParameterCollection parameters = new QueryParameterCollection();
        int parameterNumber = 1;
        int index = 0;
        ColumnInfo[] keyColumns = new ColumnInfo[resultColumns.Length];
        object[] keyValues = new object[resultColumns.Length];
        while (index < tableColumns.Length) {
            int resultIndex;
            object value;
            ColumnInfo tableColumn = tableColumns[index];
            if (tableColumn.GetIsKey()) {
                resultIndex = FindColumnIndex(resultColumns, tableColumn.GetColumnName());
                if (resultIndex == -1) {
                    throw ErrorFactory2.Create("", ErrorFactory2.Format("The Result Set is not updatable. The result must be created with ResultSet.CONCUR_UPDATABLE. The primary keys are required and the query must contains only one table without functions and must select all primary keys from that table.", new object[]{}), new object[]{});
                }
                if (row != null && row.IsAssigned(resultIndex)) {
                    value = row.GetTypedValue(resultIndex, -99);
                } else {
                    value = this.GetValue(resultIndex, -99);
                }
                keyColumns[resultIndex] = tableColumn;
                keyValues[resultIndex] = value;
            }
            index++;
        }
        for (int resultIndex = 0; resultIndex < keyColumns.Length; resultIndex++) {
            if (keyColumns[resultIndex] != null) {
                parameters.Add(new QueryParameter(string.Concat("@", parameterNumber++), keyColumns[resultIndex].GetDataType(), keyValues[resultIndex]));
            }
        }
        return parameters;
    }

    /// <summary>
    /// Placeholders are written as "?"; their order must match BuildUpdateParameters. Keys come
    /// in result order here, and the key parameters are put in the same order.
    /// </summary>
    private static string BuildUpdateSql(string tableName, ColumnInfo[] columns, CachedRow row) {
        RebuildOptions options = GetRebuildOptions();
        TextBuilder assignments = new TextBuilder();
        int index = 0;
        // Example: with name and price assigned, this loop yields SET name = ?, price = ? before
        // identifier quoting.
        while (index < columns.Length) {
            if (row.IsAssigned(index)) {
                if (assignments.Length > 0) {
                    assignments.Append(", ");
                }
                assignments.Append(options.QuoteIdentifier(columns[index].GetColumnName())).Append(" = ").Append("?");
            }
            index++;
        }
        TextBuilder keyConditions = new TextBuilder();
        foreach (ColumnInfo keyColumn in columns) {
            if (keyColumn.GetIsKey()) {
                if (keyConditions.Length > 0) {
                    keyConditions.Append(" AND ");
                }
                keyConditions.Append("(").Append(options.QuoteIdentifier(keyColumn.GetColumnName())).Append(" = ").Append("?").Append(")");
            }
        }
        TextBuilder sql = new TextBuilder();
        sql.Append("UPDATE ");
        sql.Append(options.QuoteIdentifier(tableName));
        sql.Append(" SET ");
        sql.Append(assignments);
        sql.Append(" WHERE ");
        sql.Append(keyConditions);
        return sql.ToString();
    }

    /// <summary>
    /// Selects every result column by name and filters on each result column flagged as key, joined
    /// with AND. Example: columns id (key) and name give SELECT id, name FROM t WHERE (id = ?)
    /// before quoting.
    /// </summary>
    private static string BuildSelectSql(string tableName, ColumnInfo[] columns) {
        RebuildOptions options = GetRebuildOptions();
        TextBuilder selectList = new TextBuilder();
        TextBuilder keyConditions = new TextBuilder();
        foreach (ColumnInfo column in columns) {
            if (selectList.Length > 0) {
                selectList.Append(", ");
            }
            selectList.Append(options.QuoteIdentifier(column.GetColumnName()));
        }
        foreach (ColumnInfo keyColumn in columns) {
            if (keyColumn.GetIsKey()) {
                if (keyConditions.Length > 0) {
                    keyConditions.Append(" AND ");
                }
                keyConditions.Append("(").Append(options.QuoteIdentifier(keyColumn.GetColumnName())).Append(" = ").Append("?").Append(")");
            }
        }
        TextBuilder sql = new TextBuilder();
        sql.Append("SELECT ");
        sql.Append(selectList);
        sql.Append(" FROM ");
        sql.Append(options.QuoteIdentifier(tableName));
        sql.Append(" WHERE ");
        sql.Append(keyConditions);
        return sql.ToString();
    }

    /// <summary>
    /// Case-insensitive search that returns the first matching index. It returns -1 when the array
    /// or name is null or nothing matches, and it skips columns with a null name.
    /// </summary>
    private static int FindColumnIndex(ColumnInfo[] columns, string name) {
        if (columns != null && name != null) {
            for (int index = 0; index < columns.Length; index++) {
                string columnName = columns[index].GetColumnName();
                if (columnName != null && StringHelper.EqualsIgnoreCase(name, columnName)) {
                    return index;
                }
            }
        }
        return -1;
    }

    /// <summary>
    /// Options resolve in order: explicit open and close quote settings, then a configured Dialect
    /// object's own options, then a builder chosen by dialect name. The SQLite options stay when
    /// none of these applies or a lookup throws.
    /// </summary>
    private static RebuildOptions GetRebuildOptions() {
        RebuildOptions options = RebuildOptions.SQLite;
        string openQuote = DataAccessRegistry.OptionBuilder.GetConfigAsString(DbOptions.IdentifierOpenQuote, null);
        string closeQuote = DataAccessRegistry.OptionBuilder.GetConfigAsString(DbOptions.IdentifierCloseQuote, null);
        if (openQuote != null && closeQuote != null) {
            // Both quotes must be set; the pattern wraps the identifier slot, so [ and ] give
            // [%s]. With only one quote set, the dialect setting is used instead.
            options = new RebuildOptions(openQuote + "%s" + closeQuote, "@", true, false, true, false, false);
        } else {
            try {
                object dialectSetting = DataAccessRegistry.OptionBuilder.GetConfigAsObject(DbOptions.Dialect);
                if (dialectSetting is Dialect) {
                    Dialect dialect = (Dialect)dialectSetting;
                    if (dialect.GetRebuildOptions() != null) {
                        options = dialect.GetRebuildOptions();
                    }
                } else if (dialectSetting != null) {
                    options = SqlBuilder.CreateBuilder((string)dialectSetting).GetBuildOptions();
                }
            } catch (Exception) {
            }
        }
        return options;
    }

}
