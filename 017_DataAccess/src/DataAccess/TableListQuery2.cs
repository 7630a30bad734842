/*
 * Lists tables that have at least one key column, as one row per data source and table. The
 * sources are either the single entry named by TableName or every entry in Schema. The tables come
 * either from each source's GetTables or only from ColumnName. Any failure in GetTables or
 * GetColumns is logged when a Logger is set and is treated as an empty list, so that source or
 * table adds no rows.
 */
using System;
using System.Data.Common;
using EvdeFen.Sql;
using MelmeTro;
using MelmeTro.core;
using MelmeTro.core.j2cs;
using nsoftware.IPWorks;

namespace DataAccess
{
internal sealed class TableListQuery2 : QueryResultBuilder {
            
        static TableListQuery2() {
            QueryNormalizer2.RegisterResourceResolver();
        }

        public TableListQuery2(EvdeFen.Sql.SqlQueryStatement statement, DataSourceRegistry registry, EvdeFen.Sql.MetaInfo[] columns): base( statement, registry, columns){
        }
        public override EvdeFen.Sql.IResultSet BuildResultSet(){            JavaArrayList<MIRORELItem> items = new JavaArrayList<MIRORELItem>();
            // Filtering by source happens only when TableName is non-empty; otherwise every entry
            // in Schema is searched.
            bool filterBySource = true;
            bool sourceNameEmpty;

            if (!Utilities.IsNullOrEmpty(TableName))
                sourceNameEmpty = false;
            else sourceNameEmpty = true;

            if(sourceNameEmpty) {
                filterBySource = false;
            }

            // When filtering, this stays empty if FindByName returns anything other than a
            // DataSourceEntry, and the result then has no rows.
            DataSourceRegistry sources = new DataSourceRegistry();

            if (filterBySource) {
                Object found = Schema.FindByName(TableName);
                if (found is DataSourceEntry) {
                    sources.Entries.Add((DataSourceEntry) found);
                }
            } else {
                // Uses Schema itself rather than filling the new registry.
                sources = Schema;
            }

            bool singleTable;
            // A non-empty ColumnName is used as the only table name for every source, and
            // GetTables is then skipped.
            if (!Utilities.IsNullOrEmpty(ColumnName))
                singleTable = true;
            else singleTable = false;

            JavaArrayList<string> tableNames = new JavaArrayList<string>();

            foreach (DataSourceEntry entry in sources.Entries) {
                // Cleared for each entry so table names from the previous source are not checked
                // again.
                tableNames.Clear();
                if (!singleTable) {
                    TableInfo[] tables;
                    // Starting empty means a failing GetTables contributes no tables for this
                    // source.
                    tables = new TableInfo[0];
                    try {
                        tables = entry.DataSource.GetTables(null, null);
                    } catch (Exception ex) {
                        if (Logger != null) {
                            Logger.Log(LogLevel.ERROR, LogCategory, Utilities.GetExceptionMessage(ex));
                        }
                    }

                    foreach (var table in tables) {
                        tableNames.Add(table.GetTableName());
                    }
                } else {
                    tableNames.Add(ColumnName);
                }

                foreach (string tableName in tableNames) {
                    // Starting empty means a failing GetColumns finds no key, so the table is
                    // skipped.
                    ColumnInfo[] columns = new ColumnInfo[0];
                    try {
                        columns = entry.DataSource.GetColumns(null, null, tableName);
                    } catch (Exception ex) {
                        if (Logger != null) {
                            Logger.Log(LogLevel.ERROR, LogCategory, Utilities.GetExceptionMessage(ex));
                        }
                    }

                    bool hasKey = false;
                    // The scan stops at the first key column; for example, columns [id (key),
                    // name] give a row, while [name] alone gives none.
                    foreach (ColumnInfo column in columns) {
                        if (column.GetIsKey() == true) {
                            hasKey = true;
                            break;
                        }
                    }

                    if (!hasKey) {
                        continue;
                    }

                    MIRORELItem item = MelmeTroUtil.GetEmptyItem();

                    // DataSource and ConnectionID both hold the entry name, and SelectID is always
                    // "Unavailable".
                    item.SetAttr("DataSource", entry.Name);
                    item.SetAttr("SelectID", "Unavailable");
                    item.SetAttr(ResponseParser.DecodeStringAlternate(2, 333552734, 'G'), ResponseParser.DecodeStringFromTable(5, 851940793, 'Ò'));
                    item.SetAttr("ConnectionID", entry.Name);
                    item.SetAttr("TableName", tableName);

                    items.Add(item);
                }
            }

            return new DaemonSysResultSet(this.ColumnInfos, items, TypeConverter);
        }
}
}
