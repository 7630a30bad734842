using System;
using System.Linq;
using System.Security.Authentication.ExtendedProtection;

using EvdeFen.Sql;

using DataAccess;

using Microsoft.Win32;

using MelmeTro.core.j2cs;

namespace MelmeTro.core {
  internal abstract partial class EvdeFenConnection : ICoreConnection, EvdeFen.Sql.IDataConnection, LogEventHandler {

    #region Connection options

    private void ParseConnectionOptions() {
      Object oUid = GetConnectionProperty(ConnectionStringPrps.user_id);
      // Start from ALL, so grants change nothing until a revoke has cleared bits; options apply
      // left to right, so a later grant can restore a bit an earlier '-' removed.
      uint nConstraint = ConstraintTypes.ALL;
      if (!Utilities.IsNullOrEmpty(oUid as string)) {
        ConnectionStringParser optParser = new ConnectionStringParser(oUid as string);
        optParser.SetSeparator(',');
        optParser.SetEnableKeyOnly(true);

        ConnectionOption optItem;
        while ((optItem = optParser.Next()) != null) {
          string name = Utilities.ToLowerCaseInvariant(optItem.Name);

          // this is removing the leading '-'
          bool bRevokeGrant = true;
          // A leading '-' revokes the named constraint; a name without it grants that constraint
          // on top of the current mask.
          if (name.IndexOf('-') == 0) {
            bRevokeGrant = false;
            name = name.Substring(1);
          }

          // GetConstraintType is passed 0 as its second argument; when that value comes back, the
          // OR and the AND-NOT below leave the mask unchanged.
          uint hConstraint = ADOUtil.GetConstraintType(name, 0);

          if (bRevokeGrant) {
            nConstraint |= hConstraint;

          } else {
            nConstraint &= ~hConstraint;

          }

        }
      }

      // The parsed constraint mask is stored in RetryCount, and the log-target check below reads
      // it back from there.
      constraintState.RetryCount = nConstraint;

      Object cFuncWrapper = GetLogFile();

      // When the final mask lacks LOGGING_TO_FILE, a configured log target is accepted only if
      // AsyncLogger reports output mode 2 for it; any other mode throws.
      if ((constraintState.RetryCount & ConstraintTypes.LOGGING_TO_FILE) == 0) {
        if (!Utilities.IsNullOrEmpty(cFuncWrapper as string)) {
          if (AsyncLogger.GetOutPutMode(cFuncWrapper as string) != 2) {
            throw CoreProviderExceptions.Exception("LogTargetMessage", "LogTargetCode", new object[] { "LogTargetArgument" });
          }
        }
      }
    }

    #endregion

    #region [CH]Column Metadata methods

    bool HasCacheKeyProperty(string name) {
      bool fnd = false;
      string keyProperties = GetDbOptionAsString(EvdeFen.Sql.DbOptions.CacheKeyProperties);

      if (!Utilities.IsNullOrEmpty(keyProperties)) {
        // Names are matched only when wrapped in ';' on both sides, so the option string needs
        // leading and trailing separators, e.g. ";a;b;" matches "a" but "a;b" does not.
        if (keyProperties.IndexOf(
          ";" + name + ";") != -1) {
          fnd = true;
        }

      } else if (!IsExcludedFromCacheKey(name)) {
        fnd = true;
      }
      return fnd;
    }

    private ColumnCollection MergeColumnCollections(JavaHashtable<string, ColumnCollection> hash) {
      ColumnCollection HashToCollection = new ColumnCollection();

      JavaEnumeration keys = hash.Keys();
      while (keys.HasMoreElements()) {

        String tableName = (String) keys.NextElement();
        ColumnCollection table = (ColumnCollection) hash.Get(tableName);
        for (int index = 0; index < table.GetCount(); index++) {
          EvdeFen.Sql.ColumnInfo item = table.GetColumnInfo(index);
          // A name plus alias seen in two tables throws instead of silently keeping the first, so
          // a merged wildcard result has no ambiguous columns.
          if (HashToCollection.IndexOf(item.GetColumnName(), item.GetColumnAlias()) == -1) {
            HashToCollection.Add(item);
          } else {
            throw new ProtocolException(CoreProviderExceptions.LocalizedMessage(MsgRes.Provider.DUPLICATE_COLUMN_ERROR_MESSAGE, new object[] { item.GetColumnName() }));
          }
        }
      }
      return HashToCollection;
    }

    /// <summary>
    /// Get all the columns for the tables in the 'from' clause.
    /// </summary>
    private ColumnCollection GetStatementColumns(EvdeFen.Sql.SqlStatement sql, JavaHashtable<string, ColumnCollection> tables) {
      ColumnCollection collFields = new ColumnCollection();

      SqlCollection<EvdeFen.Sql.SqlColumn> sqlCol = sql.GetColumns();

      //validate all columns in 'columns' collection individually
      SqlCollectionEnum<EvdeFen.Sql.SqlColumn> enm = sqlCol.GetEnumerator();
      try {
        while (enm.MoveNext()) {
          SqlExpression columnExpression = enm.Current;

          // if a standard column
          if (!(columnExpression is EvdeFen.Sql.SqlWildcardColumn)) {
            // table name already present with the column or not, qualified columns always have
            // tables, so there will not be a wrapping table around the columns
            // for example :
            //
            //    select A.age from A where age = 30
            //           ^ qualfied by a table
            //    select age from A where age = 30
            //           ^ wrapped by a SqlTable
            SqlTable sqlCTable = ((SqlColumn) columnExpression).GetTable();
            if (sqlCTable != null) { // found table reference?

              // Qualified columns are looked up by resolved table name, so an alias like "A" in
              // "from T A" maps to T's entry; columns whose table is absent from the hash are
              // dropped.
              String resolvedName = sql.GetResolvedTableName(sqlCTable.GetName());

              // matching table name already present in hash
              if (tables.ContainsKey(resolvedName)) {
                ColumnCollection tableTemp = tables.Get(resolvedName);
                String columnName = sql.GetResolvedColumn(sqlCTable.GetName(), ((SqlColumn) columnExpression).GetColumnName()).GetColumnName();
                if (tableTemp.IndexOf(columnName, ((SqlColumn) columnExpression).GetAlias()) != -1)
                  collFields.Add(tableTemp.GetColumnInfo(columnName, ((SqlColumn) columnExpression).GetAlias()));
              } // if matching (column info->table)

            } else {

              // otherwise table is assumed to be the first from clause table
              SqlTable sqlTable = sql.GetTable() as SqlTable;
              // Unqualified columns belong to the first FROM table; if that table is not a
              // SqlTable or not in the hash, the column is skipped.
              if (!(sqlTable != null &&
                    tables.ContainsKey(sqlTable.GetName()))) {
                continue;
              }

              ColumnCollection tableTemp = tables.Get(sqlTable.GetName());

              if (tableTemp.IndexOf(((SqlColumn) columnExpression).GetColumnName(), ((SqlColumn) columnExpression).GetAlias()) != -1)
                collFields.Add(tableTemp.GetColumnInfo(((SqlColumn) columnExpression).GetColumnName(), ((SqlColumn) columnExpression).GetAlias()));

            }

            // found a wildcard column.
          } else {
            // handle Wildcard support, fill in all columns of the qualifying table,
            // or of the statement's table, or else of all tables.
            SqlTable qualifyingTable = ((SqlColumn) columnExpression).GetTable();

            if (qualifyingTable != null) {
              String qualifiedName = sql.GetResolvedTableName(qualifyingTable.GetName());
              if (tables.ContainsKey(qualifiedName)) {
                // A wildcard replaces collFields with that table's collection, so columns gathered
                // before it are discarded and later columns are added to the shared collection
                // from the hash.
                collFields = tables.Get(qualifiedName);
              }
            } else {
              String tableName = sql.GetTableName();
              if (tables.ContainsKey(tableName)) {
                collFields = tables.Get(tableName);
              } else {
                // When the statement's table is not in the hash, the wildcard expands to every
                // table's columns merged, which can throw on duplicates.
                collFields = MergeColumnCollections(tables);
              }
            }
          }
        } // while (enm.MoveNext())
      } finally {
        ((IDisposable) enm)?.Dispose();
      }
      return (ColumnCollection) collFields;
    }

    #endregion
  }
}
