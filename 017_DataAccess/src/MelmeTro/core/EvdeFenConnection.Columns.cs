/*
 * Builds column and foreign-key metadata for this connection. CollectColumns picks a data-access
 * object, queries columns either in one call or table by table, and filters the results
 * client-side. It may then append extra columns and throws if a named table yields none.
 * GetForeignKeys first asks a relational data access for keys. When that returns nothing, it
 * derives keys from the per-table listings.
 */
using System;

using EvdeFen.Sql;

using MelmeTro.core.j2cs;

using DataAccess;

namespace MelmeTro.core
{
    internal abstract partial class EvdeFenConnection : ICoreConnection, IDataConnection, LogEventHandler 
    {
        /* package */ internal ColumnInfo[] CollectColumns(System.String catalog, System.String schema, System.String table, ProviderOptions2 options)
        {
            IDataAccess dataAccess;
            // Table names with the given prefix (matched ignoring case) that MetadataUtil also
            // recognises as system tables are served by a MetadataQueryContext. Everything else
            // goes through the connection's general data access.
            if (Utilities.StartsWith(table, TDS.Core.TDS_Token.DecodeCachedString(typeof(Frame2), 2, 1094170426), true) && MetadataUtil.IsSystemTable(table))
                dataAccess = new MetadataQueryContext(this);
            else
                dataAccess = (IDataAccess)BuildDataAccess();

            // Each filter records how its value can be used. A FilterType of 1 means the raw value
            // is passed straight to the query below. Otherwise that level is sent as null and may
            // be narrowed after fetching.
            FilterItemInfo catalogFilter = FilterItemInfo.Create(catalog, ResponseParser.DecodeStringAlternate(1, 333521033, 'Â'));
            FilterItemInfo schemaFilter = FilterItemInfo.Create(schema, ReturnValueCommand.DecodeTableEntry(1079457063, 24, 1, 0L));
            FilterItemInfo tableFilter = FilterItemInfo.Create(table, MIMEPart.DecodeText(null, 7, ']', 278969624));
            ColumnCollection columns = new ColumnCollection();
            JavaArrayList<FilterItemInfo> filters = new JavaArrayList<FilterItemInfo>();

            if (!(dataAccess is MetadataQueryContext))
            {
                // The query path is chosen by looking up a fixed name in the QueryFullMetadata
                // option array. If the name is absent, a targeted query is used. If present, every
                // column is fetched unrestricted and then filtered.
                if (Utilities.IndexOfIgnoreCase((string[])GetDbOption(DbOptions.QueryFullMetadata), MIMEPart.DecodeText(null, 0, '}', 278969214)) <= -1)
                {
                    System.String catalogName = catalogFilter.FilterType == 1 ? catalog : null;
                    System.String schemaName = schemaFilter.FilterType == 1 ? schema : null;
                    System.String tableName = tableFilter.FilterType == 1 ? table : null;

                    // Columns are fetched table by table only when no usable table name exists,
                    // options.UseDefaults is set and ExpandCatalogSchemas is on. Otherwise a
                    // single GetColumns call with the possibly-null names is made.
                    if (tableName != null || !options.UseDefaults || !GetDbOptionAsBoolean(DbOptions.ExpandCatalogSchemas, true))
                    {
                        columns.Add(dataAccess.GetColumns(catalogName, schemaName, tableName));
                    }
                    else
                    {
                        ConnectionFlags flags = new ConnectionFlags();
                        // AllowRetry is forced off for the table and view listings that drive the
                        // per-table loop.
                        flags.UseCache = GetDbOptionAsBoolean(DbOptions.ExpandCatalogSchemas, true);
                        flags.UseEncryption = options.EnableLogging;
                        flags.AllowRetry = false;

                        TableInfo[] tables = GetTableInfos(catalogName, schemaName, tableName, flags) as TableInfo[];
                        TableInfo[] views = ListFilteredViews(catalogName, schemaName, tableName, flags) as TableInfo[];
                        int tableCount = tables != null ? tables.Length : 0;
                        int viewCount = views != null ? views.Length : 0;
                        int index = 0;
                        int total = tableCount + viewCount;
                        while (index < total)
                        {
                            // Tables come first, then views, in one index space. With 3 tables and
                            // 2 views, index 4 reads views[4 - 3], which is views[1].
                            TableInfo info = (index < tableCount) ? tables[index] : views[index - tableCount];
                            columns.Add(dataAccess.GetColumns(info.GetCatalogName(), info.GetSchemaName(), info.GetTableName()));
                            index++;
                        }
                    }

                    // Only filters for which RequiresClientFilter returns true are applied
                    // afterwards. Values already sent to the query need no second pass.
                    if (RequiresClientFilter(catalogFilter))
                    {
                        filters.Add(catalogFilter);
                    }

                    if (RequiresClientFilter(schemaFilter))
                    {
                        filters.Add(schemaFilter);
                    }

                    if (RequiresClientFilter(tableFilter))
                    {
                        filters.Add(tableFilter);
                    }
                }
                else
                {
                    // The unrestricted fetch relies entirely on client filtering, so every filter
                    // with a nonzero FilterType is kept.
                    columns.Add(dataAccess.GetColumns(null, null, null));

                    if (catalogFilter.FilterType != 0)
                    {
                        filters.Add(catalogFilter);
                    }

                    if (schemaFilter.FilterType != 0)
                    {
                        filters.Add(schemaFilter);
                    }

                    if (tableFilter.FilterType != 0)
                    {
                        filters.Add(tableFilter);
                    }
                }
            }
            else
            {
                // The metadata context receives the caller's raw catalog, schema and table values,
                // with no filter translation.
                columns.Add(dataAccess.GetColumns(catalog, schema, table));
            }

            // Extra filters, with codes 1001 and 1002, are added when logging or tracing is off.
            // They go into the same Filter pass as the name filters.
            if (!options.EnableLogging)
            {
                filters.Add(new FilterItemInfo(1001, null, MIMEPart.DecodeText(null, 7, '\u0082', 278969624)));
            }
            if (!options.EnableTracing)
            {
                filters.Add(new FilterItemInfo(1002, null, MIMEPart.DecodeText(null, 6, '\u0095', 278969625)));
            }
            columns.Filter(filters);

            // Extra columns are appended only after filtering and only when at least one column
            // remains. The last remaining column supplies the catalog, schema, table and alias for
            // every appended entry.
            if (options.DisableFallback && columns.GetCount() > 0)
            {
                ColumnCollection extraColumns = (ColumnCollection)GetExtraColumns();
                if (extraColumns != null)
                {
                    // Get the last added column
                    ColumnInfo last = (ColumnInfo)columns.GetColumnInfo(columns.GetCount() - 1);
                    // Appended columns take ordinals starting from the last column's ordinal,
                    // increasing by one for each column added.
                    int ordinal = last.GetOrdinal();
                    int position = 0;
                    while (position < extraColumns.GetCount())
                    {
                        ColumnInfo extra = (ColumnInfo)extraColumns.GetColumnInfo(position);
                        // An extra column with no table name is always kept. One bound to a table
                        // is kept only when the requested table is non-empty and equals that name,
                        // ignoring case.
                        bool skip = !Utilities.IsNullOrEmpty(extra.GetTableName())
                            && (Utilities.IsNullOrEmpty(table) || !Utilities.EqualIgnoreCase(table, extra.GetTableName()));
                        if (!skip)
                        {
                            columns.Add(ColumnInfo.CreateFrom(extra, ordinal++, last.GetCatalogName(), last.GetSchemaName(), last.GetTableName(), last.GetTableAlias(), extra.GetColumnName(), extra.GetColumnAlias(), extra.GetDataType(), extra.GetBinaryDataType(), extra.GetColumnSize(), extra.GetPrecision(), extra.GetScale(), extra.GetIsDbGenerated(), extra.GetIsOwnedByDB(), extra.GetIsHidden(), extra.GetIsNullable(), extra.GetIsReadonly(), extra.GetIsKey(), extra.GetIsAutoIncrement(), extra.GetDescription(), extra.GetReference()));
                        }
                        position++;
                    }
                }
            }

            // Returning with no table name is allowed even when nothing matched. A named table
            // with zero surviving columns raises an exception instead.
            if (table == null || columns.GetCount() > 0)
            {
                return columns.ToArray() as ColumnInfo[];
            }
            {
                throw CoreProviderExceptions.Exception(ConnectionOption.DecodeString(7, 1116021664, 1), MelmeTro.Formatters.toitalic.DecodeText(991557655, '\u001C', 4), new System.Object[] { table == null ? MIMEPart.DecodeText(null, 2, 'v', 278968930) : table });
            }
        }
        /* package */ internal ForeignKeyInfo[] GetForeignKeys(System.String catalog, System.String schema, System.String table, int keyType)
        {
            // Foreign keys always use the general data access, never the system-table context
            // chosen in CollectColumns.
            IDataAccess dataAccess = (IDataAccess)BuildDataAccess();

            System.Object foreignKeys = null;

            if (dataAccess is IRelationalDataAccess)
            {
                foreignKeys = ((IRelationalDataAccess)dataAccess).GetForeignKeys(catalog, schema, table, keyType);
            }

            // A non-null array from the relational provider is returned as-is. Otherwise either a
            // derived result or ListForeignKeys is used.
            ForeignKeyInfo[] result = foreignKeys as ForeignKeyInfo[];
            if (result != null)
            {
                return result;
            }

            // For keyType 2, ListForeignKeys is called on every table in the catalog and schema,
            // since the null table name lists them all. Only keys whose primary-key table and
            // column match a column of the requested table are kept. This costs one listing per
            // table plus a columns-by-keys comparison.
            if (keyType == 2)
            {
                /*
                 * If the target provider doesn't expose foreign keys, compute them from the tables.
                 */
                ColumnInfo[] columns = ListColumns(catalog, schema, table) as ColumnInfo[];

                TableInfo[] tables = (TableInfo[])GetTables(catalog, schema, null);

                ForeignKeyCollection allKeys = new ForeignKeyCollection();
                foreach (TableInfo info in tables)
                {
                    allKeys.Add(ListForeignKeys(info.GetCatalogName(), info.GetSchemaName(), info.GetTableName()));
                }

                ForeignKeyInfo[] keys = (ForeignKeyInfo[])allKeys.ToArray();

                ForeignKeyCollection matching = new ForeignKeyCollection();
                foreach (ColumnInfo column in columns)
                {
                    foreach (ForeignKeyInfo key in keys)
                    {
                        // Both the column name and the table name are compared ignoring case
                        // against the key's primary-key side.
                        if (Utilities.EqualIgnoreCase(column.GetColumnName(), key.GetPkColumnName()) && Utilities.EqualIgnoreCase(column.GetTableName(), key.GetPkTableName()))
                        {
                            matching.Add(key);
                        }
                    }
                }

                foreignKeys = matching.ToArray();
            }
            else
            {
                foreignKeys = ListForeignKeys(catalog, schema, table);
            }
            // Both branches assign foreignKeys, so this cast receives the derived array or the
            // ListForeignKeys result.
            return (ForeignKeyInfo[])foreignKeys;
        }
    }
}
