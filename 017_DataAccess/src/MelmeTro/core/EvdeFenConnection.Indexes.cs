/*
 * Collects index entries for a catalog, schema and table from two sources: the data access
 * object's index lookup and entries built from key columns. When SupportIndexInProvider is off,
 * key-column entries are added before the lookup. When it is on, they are added only if the lookup
 * leaves the collection empty. Lookup entries that match an existing catalog, schema, table and
 * column are skipped. Arguments whose filter type is not 1 are applied to the collected entries at
 * the end.
 */
using System;
using System.Collections;
using EvdeFen.Sql;

using MelmeTro.core.j2cs;
namespace MelmeTro.core {
internal abstract partial class EvdeFenConnection : ICoreConnection, EvdeFen.Sql.IDataConnection, LogEventHandler {
	internal EvdeFen.Sql.IndexInfo[] LoadIndexes(string catalog, string schema, string table, global::DataAccess.TransferOptions options) {
		FilterItemInfo catalogFilter = FilterItemInfo.Create(catalog, global::DataAccess.ResponseParser.DecodeStringAlternate(2, 333521034, 'ã'));
		FilterItemInfo schemaFilter = FilterItemInfo.Create(schema, global::DataAccess.ReturnValueCommand.DecodeTableEntry(1079457060, 24, 2, 5L));
		FilterItemInfo tableFilter = FilterItemInfo.Create(table, MIMEPart.Ⴃ(null, 0, 'Ù', 278969631));
		// A FilterType of 1 passes the argument to the lookups unchanged; any other type gives
		// null, so that level is not narrowed during the lookup.
		string catalogName = catalogFilter.FilterType == 1 ? catalog : null;
		string schemaName = schemaFilter.FilterType == 1 ? schema : null;
		string tableName = tableFilter.FilterType == 1 ? table : null;
		IndexCollection indexCollection = new IndexCollection();
		JavaArrayList<FilterItemInfo> filters = new JavaArrayList<FilterItemInfo>();
		bool supportIndexInProvider = GetDbOptionAsBoolean(EvdeFen.Sql.DbOptions.SupportIndexInProvider, false);
		// Key columns go in first here, so for the same column they take precedence over lookup
		// entries.
		if (!supportIndexInProvider)
		{
			global::DataAccess.ProviderOptions2 columnOptions = new global::DataAccess.ProviderOptions2();
			columnOptions.UseDefaults = true;
			columnOptions.EnableLogging = options.UseBlockMode;
			columnOptions.EnableTracing = true;
			EvdeFen.Sql.ColumnInfo[] columns = CollectColumns(catalogName, schemaName, tableName, columnOptions);
			for (int i = 0; i < columns.Length; i++)
			{
				EvdeFen.Sql.ColumnInfo column = columns[i];
				if (column.GetIsKey())
				{
					indexCollection.Add(new EvdeFen.Sql.IndexInfo(column.GetCatalogName(), column.GetSchemaName(), column.GetTableName(), global::DataAccess.QueryPreparationStatement.ConcatenateValues<string, string>(InfoConsts.ToUpperText<string>(column.GetTableName(), 153, '\u00A0'), global::DataAccess.ResponseParser.DecodeStringFromTable(6, 851960871, 'é'), 766, 744), column.GetColumnName(), true, true, 3, MelmeTro.Formatters.toitalic.Ⴃ(991559523, '%', 7), column.GetOrdinal(), (App.Messaging.PropertyMap)null));
				}
			}
		}
		// A NotSupportException from the lookups is swallowed, and the entries collected so far
		// are kept.
		try
		{
			EvdeFen.Sql.IDataAccess dataAccess = BuildDataAccess() as EvdeFen.Sql.IDataAccess;
			// A concrete table name, or KeepAlive off, allows one lookup with the names as given;
			// otherwise every matching table and view is looked up one by one.
			if (tableName != null || !options.KeepAlive)
			{
				EvdeFen.Sql.IndexInfo[] found = dataAccess.GetIndexes(catalogName, schemaName, tableName);
				for (int j = 0; j < found.Length; j++)
				{
					EvdeFen.Sql.IndexInfo index = found[j];
					// A negative IndexOf means no entry for this catalog, schema, table and column
					// exists yet.
					if (indexCollection.IndexOf(index.GetCatalogName(), index.GetSchemaName(), index.GetTableName(), index.GetColumnName()) < 0)
					{
						indexCollection.Add(index);
					}
				}
			}
			else
			{
				global::DataAccess.ConnectionFlags tableOptions = new global::DataAccess.ConnectionFlags();
				tableOptions.UseCache = GetDbOptionAsBoolean(EvdeFen.Sql.DbOptions.ExpandCatalogSchemas, true);
				tableOptions.UseEncryption = false;
				tableOptions.AllowRetry = false;
				EvdeFen.Sql.TableInfo[] tables = GetTableInfos(catalogName, schemaName, tableName, tableOptions);
				EvdeFen.Sql.TableInfo[] views = ListFilteredViews(catalogName, schemaName, tableName, tableOptions);
				// Null lists count as zero. For 3 tables and 2 views, total is 5: i of 0 to 2
				// reads tables, and i of 3 and 4 read views[0] and views[1].
				int tableCount = tables != null ? tables.Length : 0;
				int viewCount = views != null ? views.Length : 0;
				int total = tableCount + viewCount;
				for (int i = 0; i < total; i++)
				{
					EvdeFen.Sql.TableInfo info = i < tableCount ? tables[i] : views[i - tableCount];
					EvdeFen.Sql.IndexInfo[] found = dataAccess.GetIndexes(info.GetCatalogName(), info.GetSchemaName(), info.GetTableName());
					for (int j = 0; j < found.Length; j++)
					{
						EvdeFen.Sql.IndexInfo index = found[j];
						if (indexCollection.IndexOf(index.GetCatalogName(), index.GetSchemaName(), index.GetTableName(), index.GetColumnName()) < 0)
						{
							indexCollection.Add(index);
						}
					}
				}
			}
		}
		catch (NotSupportException)
		{
		}
		// This also runs when the lookups threw NotSupportException before adding anything.
		if (supportIndexInProvider && indexCollection.GetCount() == 0)
		{
			global::DataAccess.ProviderOptions2 columnOptions = new global::DataAccess.ProviderOptions2();
			columnOptions.UseDefaults = true;
			columnOptions.EnableLogging = options.UseBlockMode;
			columnOptions.EnableTracing = true;
			EvdeFen.Sql.ColumnInfo[] columns = CollectColumns(catalogName, schemaName, tableName, columnOptions);
			for (int i = 0; i < columns.Length; i++)
			{
				EvdeFen.Sql.ColumnInfo column = columns[i];
				if (column.GetIsKey())
				{
					indexCollection.Add(new EvdeFen.Sql.IndexInfo(column.GetCatalogName(), column.GetSchemaName(), column.GetTableName(), global::DataAccess.QueryPreparationStatement.ConcatenateValues<string, string>(InfoConsts.ToUpperText<string>(column.GetTableName(), 539, 'Ȣ'), global::DataAccess.ResponseParser.DecodeStringFromTable(7, 851960870, '\u000F'), 87, 65), column.GetColumnName(), true, true, 3, MelmeTro.Formatters.toitalic.Ⴃ(991559526, 'í', 2), column.GetOrdinal(), (App.Messaging.PropertyMap)null));
				}
			}
		}
		// Filters are applied once, after all sources, so entries from every path are narrowed the
		// same way.
		if (NeedsClientFilter(catalogFilter))
		{
			filters.Add(catalogFilter);
		}
		if (NeedsClientFilter(schemaFilter))
		{
			filters.Add(schemaFilter);
		}
		if (NeedsClientFilter(tableFilter))
		{
			filters.Add(tableFilter);
		}
		indexCollection.Filter(filters);
		// Without CompressData the entries keep their insertion order.
		if (options.CompressData)
		{
			indexCollection.Sort();
		}
		return (EvdeFen.Sql.IndexInfo[])indexCollection.ToArray();
	}
}
}
