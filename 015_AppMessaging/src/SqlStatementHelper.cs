/*
 * Holds static helpers that run single DDL or DML statements through a BaseDataAccess or
 * IDataAccess. Each helper either builds a statement object and renders it with an SqlBuilder, or
 * assembles SQL text directly. The text is parsed into an SQLQuery, run with an empty parameter
 * collection and no third-argument value beyond 0, and the result set is closed in a finally
 * block. CreateTempTable and MergeIntoTable are the ones CDataSqlProvider calls to stage rows and
 * merge them into a target. FindColumnIndex and StringEquals are name-matching utilities.
 */
namespace App.Messaging {
using EvdeFen.Sql;
using System.Data.Common;
using System;



internal sealed class SqlStatementHelper {
    /// <summary>
    /// With case sensitivity on, two nulls compare equal and a null never equals a non-null string;
    /// otherwise the comparison goes to StringUtil.EqualsIgnoreCase.
    /// </summary>
    public static bool StringEquals(string first, string second, bool caseSensitive) {
        if (caseSensitive) {
            if (first != null) {
                return first.Equals(second);
            }

            return second == null;
        }

        return StringUtil.EqualsIgnoreCase(first, second);
    }

    /// <summary>
    /// This returns the zero-based position of the first column whose name matches, or -1. Because
    /// name is the first argument, a case-sensitive search for a null name matches the first column
    /// with a null name.
    /// </summary>
    public static int FindColumnIndex(EvdeFen.Sql.ColumnInfo[] columns, string name, bool caseSensitive) {
        int index = 0;
        foreach (EvdeFen.Sql.ColumnInfo column in columns) {
            if (StringEquals(name, column.GetColumnName(), caseSensitive)) {
                return index;
            }

            index++;
        }

        return -1;
    }

    public static void CreateTempTable(BaseDataAccess dataAccess, EvdeFen.Sql.SqlTable table, ColumnInfo[] columns) {
        SqlCollection<SqlColumnDefinition> definitions = new SqlCollection<SqlColumnDefinition>();
        for (int i = 0; i < columns.Length; i++) {
            ColumnInfo column = columns[i];
            SqlColumnDefinition definition = new SqlColumnDefinition();
            // A column's alias is preferred over its name, so the temporary table uses the names
            // callers see.
            definition.ColumnName = column.GetColumnAlias() == null ? column.GetColumnName() : column.GetColumnAlias();
            definition.DataType = SqlUtilities.GetSqlType(column.GetDataType());
            definition.ColumnSize = "" + column.GetColumnSize();
            definition.Scale = "" + column.GetScale();
            // Every column is made nullable and non-unique whatever the source says; only the key
            // flag is copied across.
            definition.IsNullable = true;
            definition.IsKey = column.GetIsKey();
            definition.IsUnique = false;
            definitions.Add(definition);
        }
        SqlCreateTableStatement statement = new SqlCreateTableStatement(null);
        statement.SetTable(table);
        statement.SetColumnDefinition(definitions);
        // The CREATE TABLE text comes from the builder created for "Sqlite" and is then parsed
        // back into a query.
        SQLQuery query = new SQLQuery(SqlParser.Parse(SqlBuilder.CreateBuilder("Sqlite").Build(statement)), QueryType.DDL);
        IResultSet result = null;
        // Errors from the query propagate, but errors from Close are swallowed so they cannot hide
        // the outcome.
        try {
            result = dataAccess.ExecuteQuery(query, new QueryParameterCollection(), 0);
        } finally {
            if (result != null) {
                try {
                    result.Close();
                } catch (System.Exception) { }
            }
        }
    }

    public static void DropTable(BaseDataAccess dataAccess, EvdeFen.Sql.SqlTable table) {
        SqlDropStatement statement = new SqlDropStatement(null);
        statement.SetTable(table);
        // DropTable, DeleteAllRows and CopyTableRows use the default SqlBuilder, unlike
        // CreateTempTable.
        SqlBuilder builder = SqlBuilder.CreateBuilder();
        builder.SetStatement(statement);
        SQLQuery query = new SQLQuery(SqlParser.Parse(builder.Build()), QueryType.DDL);
        IResultSet result = null;
        try {
            result = dataAccess.ExecuteQuery(query, new QueryParameterCollection(), 0);
        } finally {
            if (result != null) {
                try {
                    result.Close();
                } catch (System.Exception) { }
            }
        }
    }

    public static void RenameTable(IDataAccess dataAccess, EvdeFen.Sql.SqlTable table, EvdeFen.Sql.SqlTable newTable) {
        SqlAlterTableStatement statement = new SqlAlterTableStatement(null);
        // Only the new table's name is passed to the rename action; its catalog and schema are not
        // used.
        ReNameTableAction action = new ReNameTableAction(new SqlTable(newTable.GetName()));
        statement.SetAlterTableAction(action);
        statement.SetTable(table);
        SqlBuilder builder = SqlBuilder.CreateBuilder();
        builder.SetStatement(statement);
        SQLQuery query = new SQLQuery(SqlParser.Parse(builder.Build()), QueryType.DDL);
        IResultSet result = null;
        try {
            result = dataAccess.ExecuteQuery(query, new QueryParameterCollection(), 0);
        } finally {
            // Unlike the other helpers, an exception thrown by Close here propagates to the
            // caller.
            if (result != null) {
                result.Close();
            }
        }
    }

    public static void DeleteAllRows(BaseDataAccess dataAccess, EvdeFen.Sql.SqlTable table) {
        // The DELETE has no condition, so every row of the table is removed.
        SqlDeleteStatement statement = new SqlDeleteStatement(null);
        statement.SetTable(table);
        SqlBuilder builder = SqlBuilder.CreateBuilder();
        builder.SetStatement(statement);
        SQLQuery query = new SQLQuery(SqlParser.Parse(builder.Build()), QueryType.DDL);
        IResultSet result = null;
        try {
            result = dataAccess.ExecuteQuery(query, new QueryParameterCollection(), 0);
        } finally {
            if (result != null) {
                try {
                    result.Close();
                } catch (System.Exception) { }
            }
        }
    }

    public static void CopyTableRows(BaseDataAccess dataAccess, EvdeFen.Sql.SqlTable sourceTable, EvdeFen.Sql.SqlTable targetTable) {
        SqlSelectStatement select = new SqlSelectStatement(null);
        SqlCollection<SqlColumn> columns = new SqlCollection<SqlColumn>();
        // This produces an INSERT into the target from SELECT * on the source with no column list,
        // so columns are matched by position and both tables need the same column order.
        columns.Add(new SqlWildcardColumn());
        select.SetColumns(columns);
        select.SetTable(sourceTable);
        SqlInsertStatement insert = new SqlInsertStatement(null);
        insert.SetTable(targetTable);
        insert.SetSelect(select);
        SqlBuilder builder = SqlBuilder.CreateBuilder();
        builder.SetStatement(insert);
        SQLQuery query = new SQLQuery(SqlParser.Parse(builder.Build()), QueryType.DDL);
        IResultSet result = null;
        try {
            result = dataAccess.ExecuteQuery(query, new QueryParameterCollection(), 0);
        } finally {
            if (result != null) {
                try {
                    result.Close();
                } catch (System.Exception) { }
            }
        }
    }

    public static void MergeIntoTable(BaseDataAccess dataAccess, EvdeFen.Sql.SqlTable sourceTable, ColumnInfo[] columns, EvdeFen.Sql.SqlTable targetTable) {
        string sourceName = dataAccess.BuildTableName(sourceTable);
        string sourceAlias = "S";
        string targetName = dataAccess.BuildTableName(targetTable);
        string targetAlias = "D";
        TextBuilder keyConditions = new TextBuilder();
        TextBuilder otherConditions = new TextBuilder();
        TextBuilder updateSet = new TextBuilder();
        TextBuilder insertColumns = new TextBuilder();
        TextBuilder insertValues = new TextBuilder();
        for (int index = 0; index < columns.Length; index++) {
            ColumnInfo column = columns[index];
            // The same quoted name is used for both sides, so the source and target must share
            // column names.
            string sourceColumn = dataAccess.QuoteIdentifierWithDot(column.GetColumnName());
            string targetColumn = sourceColumn;
            // Key columns go into keyConditions and the rest into otherConditions; the ON clause
            // later uses only one of the two.
            if (column.GetIsKey()) {
                // An AND goes before every entry except the first, once the builder already holds
                // text.
                if (keyConditions.Length > 0) {
                    keyConditions.Append(" AND ");
                }

                keyConditions.Append(targetAlias).Append(".").Append(targetColumn);
                keyConditions.Append("=");
                keyConditions.Append(sourceAlias).Append(".").Append(sourceColumn);
            } else {
                if (otherConditions.Length > 0) {
                    otherConditions.Append(" AND ");
                }

                otherConditions.Append(targetAlias).Append(".").Append(targetColumn);
                otherConditions.Append("=");
                otherConditions.Append(sourceAlias).Append(".").Append(sourceColumn);
            }

            // Every column, key columns included, goes into the SET list, the INSERT column list
            // and the VALUES list.
            if (updateSet.Length > 0) {
                updateSet.Append(", ");
            }

            updateSet.Append(targetAlias).Append(".").Append(targetColumn);
            updateSet.Append("=");
            updateSet.Append(sourceAlias).Append(".").Append(sourceColumn);
            if (insertColumns.Length > 0) {
                insertColumns.Append(", ");
            }

            insertColumns.Append(targetColumn);
            if (insertValues.Length > 0) {
                insertValues.Append(", ");
            }

            insertValues.Append(sourceAlias).Append(".").Append(sourceColumn);
        }

        TextBuilder sql = new TextBuilder();
        // For key id and column name, ignoring quoting, this gives MERGE INTO t AS D USING s AS S
        // ON (D.id=S.id) WHEN MATCHED THEN UPDATE SET D.id=S.id, D.name=S.name WHEN NOT MATCHED
        // THEN INSERT (id, name) VALUES (S.id, S.name); with no key columns, the ON clause
        // compares every non-key column.
        sql.Append("MERGE INTO ").Append(targetName).Append(" AS ").Append(targetAlias).Append(" USING ").Append(" ").Append(sourceName).Append(" AS ").Append(sourceAlias).Append(" ON (").Append(keyConditions.Length > 0 ? keyConditions : otherConditions).Append(")").Append(" WHEN MATCHED THEN").Append(" UPDATE SET ").Append(updateSet).Append(" WHEN NOT MATCHED THEN").Append(" INSERT (").Append(insertColumns).Append(")").Append(" VALUES (").Append(insertValues).Append(");");
        SQLQuery query = new SQLQuery(SqlParser.Parse(sql.ToString()), QueryType.DML);
        IResultSet result = null;
        try {
            result = dataAccess.ExecuteQuery(query, new QueryParameterCollection(), 0);
        } finally {
            if (result != null) {
                try {
                    result.Close();
                } catch (System.Exception) { }
            }
        }
    }
}

}
