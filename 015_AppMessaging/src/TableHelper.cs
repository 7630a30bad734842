/*
 * Static helpers that check for, drop and query a table through IDataAccess. DropTable and
 * QueryTable build SQL text with one shared SqlBuilder, which GetSqlBuilder creates on first use
 * unless Builder was already assigned. The text is parsed with SqlParser and run with
 * ExecuteQuery.
 */
using System;
using EvdeFen.Sql;

namespace App.Messaging {
  internal class TableHelper {
    public static SqlBuilder Builder;

    /// <summary>
    /// Any exception from GetColumns is swallowed and reported as absent, and so is a null or empty
    /// column list.
    /// </summary>
    public static bool TableExists(IDataAccess db, SqlTable destTable) {
      try {
        ColumnInfo[] destInfo =
          db.GetColumns(destTable.GetCatalog(), destTable.GetSchema(), destTable.GetName());
        return (destInfo != null && destInfo.Length > 0);
      }
      catch (Exception) {
      }
      return false;
    }

    /// <summary>
    /// Does nothing when TableExists reports the table missing. Errors from the DROP itself
    /// propagate, while errors from closing the result set are ignored.
    /// </summary>
    public static void DropTable(IDataAccess db, SqlTable destTable) {
      if (!TableExists(db, destTable)) {
        return;
      }
      IResultSet rs = null;
      try {
        string sql = "DROP TABLE " + GetSqlBuilder().BuildTable(destTable);
        rs = db.ExecuteQuery(new SQLQuery(SqlParser.Parse(sql), 1), null, 2);
      }
      finally {
        if (rs != null) {
          try {
            rs.Close();
          }
          catch (Exception) {
          }
        }
      }
    }

    /// <summary>
    /// A non-empty whereClause is appended verbatim after WHERE, and parameters go to ExecuteQuery.
    /// The returned result set is left open for the caller to close.
    /// </summary>
    public static IResultSet QueryTable(IDataAccess db, SqlTable destTable, string whereClause, QueryParameterCollection parameters) {
      string sql = "SELECT * FROM " + GetSqlBuilder().BuildTable(destTable);
      if (whereClause != null && !whereClause.Equals("")) {
        sql = sql + " WHERE " + whereClause;
      }
      return db.ExecuteQuery(new SQLQuery(SqlParser.Parse(sql), 1), parameters, 2);
    }

    private static SqlBuilder GetSqlBuilder() {
      if (Builder == null) {
        Builder = SqlBuilder.CreateBuilder();
      }
      return Builder;
    }
  }
}
