/*
 * Rewrites commands sent through Visual Studio's data tools before they run. The text is parsed
 * into statements, each statement is rebuilt with an SqlBuilder configured from the connection's
 * sys_sqlinfo rows, and the joined result goes to the base ExecuteCore. The sys_sqlinfo rows are
 * read once and kept in a static dictionary shared by every instance. If parsing throws, any
 * statement reports a parse error, or building throws, the original command text runs unchanged.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.CData.DrabeDex;
using Microsoft.VisualStudio.Data.Framework.AdoDotNet;
using Microsoft.VisualStudio.Data.Services.SupportEntities;
using EvdeFen.Sql;

namespace System.Data.CData.DrabeDex {

  public class GMOMakeShopConnectionSupport : AdoDotNetConnectionSupport {
    /// <summary>
    /// Name-to-value rows from sys_sqlinfo; stays null until the first command is successfully
    /// parsed.
    /// </summary>
    private static IDictionary<string, string> SQL_INFO = null;

    protected override IVsDataReader ExecuteCore(string command, DataCommandType commandType, IVsDataParameter[] parameters, int commandTimeout) {
      string sql = "";

      try {
        SqlParser[] spArr = SqlParser.ParseAll(command);
        if (spArr != null) {
          SQL_INFO = Initialize_SQLINFO();
          for (int i = 0; i < spArr.Length; i++) {
            if (spArr[i].failedParseException != null) {
              sql = "";
              break;
            }
            // A DIALECT entry selects a named builder. Otherwise the quote entries set identifier
            // quoting; for example, open "[" and close "]" give the pattern [{0}].
            string dialect = SQL_INFO.ContainsKey("DIALECT") ? SQL_INFO["DIALECT"] : null;
            SqlBuilder builder = null;
            if (!string.IsNullOrEmpty(dialect)) {
              builder = SqlBuilder.CreateBuilder(dialect);
            } else {
              builder = SqlBuilder.CreateBuilder();
              string quoteOpen = SQL_INFO.ContainsKey("IDENTIFIER_QUOTE_OPEN_CHAR") ? SQL_INFO["IDENTIFIER_QUOTE_OPEN_CHAR"] : null;
              string quoteClose = SQL_INFO.ContainsKey("IDENTIFIER_QUOTE_CLOSE_CHAR") ? SQL_INFO["IDENTIFIER_QUOTE_CLOSE_CHAR"] : null;
              builder.GetBuildOptions().SetIdentifierQuotePattern(quoteOpen + "{0}" + quoteClose);
            }
            builder.SetStatement(spArr[i].GetStatement());
            // Statements are joined with semicolons, so two statements A and B become "A;B".
            if (i > 0) {
              sql += ";";
            }
            sql += builder.Build();
          }
        }
      } catch {
        sql = command;
      }
      if (string.IsNullOrEmpty(sql)) {
        sql = command;
      }
      return base.ExecuteCore(sql, commandType, parameters, commandTimeout);
    }

    /// <summary>
    /// Returns the cached dictionary when it is set. Otherwise it queries sys_sqlinfo on this
    /// connection and skips rows whose name or value is DBNull. A duplicate name makes Add throw,
    /// and ExecuteCore then falls back to the original text.
    /// </summary>
    private IDictionary<string, string> Initialize_SQLINFO() {
      if (SQL_INFO != null) {
        return SQL_INFO;
      }
      IDictionary<string, string> SQL_INFO_LOCAL = new Dictionary<string, string>();
      GMOMakeShopCommand cmd = new GMOMakeShopCommand("SELECT NAME, VALUE FROM sys_sqlinfo", (GMOMakeShopConnection)this.Connection);
      GMOMakeShopDataReader rdr = cmd.ExecuteReader();
      while (rdr.Read()) {
        object name = rdr.GetValue("NAME");
        object value = rdr.GetValue("VALUE");
        if (name is DBNull || value is DBNull) {
          continue;
        }
        SQL_INFO_LOCAL.Add((string)name, (string)value);
      }
      return SQL_INFO_LOCAL;
    }
  }

}
