/*
 * Builds lists of result items from metadata operations on `_db`. `BuildUpdateResultItems` turns
 * the database's last results into one item per row, holding a key value, the batch id, a catalog
 * name and a status description. It reads those rows from the in-memory updated row list, or, when
 * that list is null or empty, from a result set queried on the bulk rows table. `ListIndexItems`
 * fetches an index collection for the given patterns, may narrow it with two class fields, and
 * copies each index entry into an item. Both methods start from a new empty list, so finding no
 * rows returns an empty list.
 */
namespace MelmeTro.core
{
	using System;
	using MelmeTro.core.j2cs;
	using EvdeFen.Sql;

	internal partial class MetadataQueryContext : EvdeFen.Sql.ProxyIDataAccess, EvdeFen.Sql.IQueryEvaluation
	{
		private JavaArrayList<MIRORELItem> BuildUpdateResultItems() /* throws MIRORELException */
		{
			dynamic lastResults = _db.GetLastResults();
			JavaArrayList<MIRORELItem> items = new JavaArrayList<MIRORELItem>();
			if (lastResults != null)
			{
				// `GetPrimaryKeyName` runs only when an update table is set; otherwise
				// `systemCatalog` stays null, and every row later falls back to the `Id` constant
				// for its key.
				dynamic systemCatalog = ( null != lastResults.GetUpdateTable() ) ? GetPrimaryKeyName( lastResults.GetUpdateTable(), _db ) : null;
				dynamic updatedRows = lastResults.GetUpdatedRows();

				dynamic batchId = lastResults.GetBatchId();
				dynamic query = lastResults.GetQuery();
				
				// The catalog name defaults to `SystemCatalog`; only a parsed INSERT statement
				// switches it to `TemporaryCatalog`, and a query that is not a `SqlParser` keeps
				// the default.
				dynamic catalogNameValue = Constants.SystemCatalog;
				
				if (null != query && query is SqlParser && ((SqlParser)query).GetStatementType() == StatementType.INSERT)
				{
					catalogNameValue = Constants.TemporaryCatalog;
				}
				else if (null != query && query is SqlParser && ((SqlParser)query).GetStatementType() == StatementType.UPDATE)
				{
					catalogNameValue = Constants.SystemCatalog;
				}
				else if (null != query && query is SqlParser && ((SqlParser)query).GetStatementType() == StatementType.DELETE)
				{
					catalogNameValue = Constants.SystemCatalog;
				}
				else if (null != query && query is SqlParser && ((SqlParser)query).GetStatementType() == StatementType.UPSERT)
				{
					catalogNameValue = Constants.SystemCatalog;
				}
				
				// The in-memory path runs only when `updatedRows` is non-null and has at least one
				// row; a null or empty list sends control to the bulk table instead.
				if( null != updatedRows && ((JavaArrayList<MIRORELItem>)updatedRows).Size() > 0 )
				{
					foreach(MIRORELItem update in (JavaArrayList<MIRORELItem>)updatedRows)
					{
						MIRORELItem catalogItem = MelmeTroUtil.GetEmptyItem();
						// With no key name, the row's value is read from the attribute named by
						// the `Id` constant.
						catalogItem.SetAttr(MelmeTro.core.Constants.SCHEMA_NAME, update.GetAttr(Utilities.IsNullOrEmpty(systemCatalog) ? MelmeTro.core.Constants.Id : systemCatalog));
						catalogItem.SetAttr(MelmeTro.core.Constants.BATCH_ID, batchId);
						catalogItem.SetAttr(MelmeTro.core.Constants.CATALOG_NAME,catalogNameValue);
						
						// A missing update flag falls back to false, so such a row is reported as
						// "Committed".
						bool attr_update = Utilities.GetValueAsBool(update.GetAttr(MelmeTro.core.Constants.Update),false);
						
						object nonRefreshableColumns = update.GetAttr( MelmeTro.core.Constants.NonRefreshableColumns );
						
						object NUM_OF_RECORDS_UPDATED = update.GetAttr( MelmeTro.core.Constants.NUM_OF_RECORDS_UPDATED );
						
						// The update flag is tested before the column list, so a false flag gives
						// "Committed" even when non-refreshable columns are present. A true flag
						// with columns "A,B" gives the two-step message ending in "- A,B".
						if( false == attr_update )
						{
							catalogItem.SetAttr(MelmeTro.core.Constants.DESCRIPTION, "Committed");
						}
						else if( Utilities.IsNullOrEmpty( nonRefreshableColumns ) )
						{
							catalogItem.SetAttr(MelmeTro.core.Constants.DESCRIPTION, "Updated");
						}
						else
						{
							catalogItem.SetAttr(MelmeTro.core.Constants.DESCRIPTION, "Two Step Update. At least one of your columns aren't a required column - " + nonRefreshableColumns);
						}
						
						items.Add(catalogItem);
					}
				}
				else
				{
					dynamic description = "Committed";
					// The using blocks dispose the result set and then the bulk manager once every
					// row has been read.
					using (dynamic databulkManager = _db.GetBulkRowsTable())
					{
						using (dynamic resultSet = ((App.Messaging.BulkRowsTable)databulkManager).QueryRows(Constants.Default))
						{
							bool attr_update = false;
							ColumnCollection columns = new ColumnCollection((dynamic)resultSet.GetMetadata());
							{
								dynamic descCol = ((ColumnCollection)columns).IndexOf(MelmeTro.core.Constants.DESCRIPTION, null);
								dynamic updateCol = ((ColumnCollection)columns).IndexOf(MelmeTro.core.Constants.Update, null);
								dynamic nonRefreshableCol = ((ColumnCollection)columns).IndexOf(MelmeTro.core.Constants.NonRefreshableColumns, null);

								// `pkNameCol` is -1 when there is no key name or the column is
								// absent; such rows store the `Id` constant itself as the schema
								// name, not a value read from the row.
								int pkNameCol = Utilities.IsNullOrEmpty(systemCatalog) ? -1 : ((ColumnCollection)columns).IndexOf(systemCatalog, null);
								
								while (((IResultSet)resultSet).Next())
								{
									MIRORELItem catalogItem = MelmeTroUtil.GetEmptyItem();
									if (-1 < pkNameCol)
										catalogItem.SetAttr(MelmeTro.core.Constants.SCHEMA_NAME, (dynamic)resultSet.GetValue(pkNameCol, 16));
									else
										catalogItem.SetAttr(MelmeTro.core.Constants.SCHEMA_NAME, MelmeTro.core.Constants.Id );
									catalogItem.SetAttr(MelmeTro.core.Constants.BATCH_ID, batchId);
									catalogItem.SetAttr(MelmeTro.core.Constants.CATALOG_NAME,catalogNameValue);
                                    
									// Unlike the in-memory path, no default is supplied here; the
									// value from the update column is cast straight to bool.
									attr_update = (bool)((IResultSet)resultSet).GetValue(updateCol, 3);
									
									// The non-refreshable column list is read from the column
									// found under NonRefreshableColumns.
									dynamic NonRefreshableColumnsValue = (dynamic)resultSet.GetValue(nonRefreshableCol, 16);
									
									dynamic ErrorColumnValue = (dynamic)resultSet.GetValue(descCol, 16);

									// The same order as the in-memory path, with one extra case:
									// no non-refreshable columns but text in the description
									// column gives "Update has bulk errors". That error text is
									// not copied into the item.
									if( false == attr_update )
									{
										description = "Committed";
									}
									else if( Utilities.IsNullOrEmpty( NonRefreshableColumnsValue ) && Utilities.IsNullOrEmpty( ErrorColumnValue ) )
									{
										description = "Updated";
									}
									else if( Utilities.IsNullOrEmpty( NonRefreshableColumnsValue ) && false == Utilities.IsNullOrEmpty( ErrorColumnValue ) )
									{
										description = "Update has bulk errors";
									}
                                    else
                                    {
										description = "Two Step Update. At least one of your columns aren't a required column - " + NonRefreshableColumnsValue;
                                    }
    								// Every branch assigns `description` on each row, so no value
    								// carries over from the previous row.
    								catalogItem.SetAttr(MelmeTro.core.Constants.DESCRIPTION, description );
									items.Add(catalogItem);
								}
							}
						}
					}
				}
			}
			return items;
		}
		
		private JavaArrayList<MIRORELItem> ListIndexItems( String _catalog, String _schemaPattern, String _tableNamePattern ) /* throws MIRORELException */
		{
			// Only these three parameters reach the query. The filters that follow use the
			// `schemaName` and `wildcardFilter` fields, and each filter is applied only when its
			// value is non-null and `DecodeWildcard` returns true.
			IndexCollection indexes = _db.GetIndexCollection(_catalog, _schemaPattern, _tableNamePattern);
			if (Utilities.DecodeWildcard(schemaName, null) && schemaName != null)
				indexes.Filter(5, schemaName, MelmeTro.core.Constants.Primary);
			if (Utilities.DecodeWildcard(wildcardFilter, null) && wildcardFilter != null)
				indexes.Filter(5, wildcardFilter, MelmeTro.core.Constants.Name);

			JavaArrayList<MIRORELItem> items = new JavaArrayList<MIRORELItem>();
			// Each index entry becomes one item, taken by position from 0 up to `GetCount()`. The
			// unique, primary-key, type and ordinal values are stored as strings through
			// `ToString`, while the sort order is stored as returned.
			for (int i = 0; i < indexes.GetCount(); i++)
			{
				dynamic index = indexes.GetIndexInfo(i);
				MIRORELItem index_item = MelmeTroUtil.GetEmptyItem();
				index_item.SetAttr(MelmeTro.core.Constants.CATALOG_NAME, index.GetCatalogName());
				index_item.SetAttr(MelmeTro.core.Constants.SCHEMA_NAME, index.GetSchemaName());
				index_item.SetAttr(MelmeTro.core.Constants.TABLE_NAME, index.GetTableName());
				index_item.SetAttr(MelmeTro.core.Constants.INDEX_NAME, index.GetIndexName());
				index_item.SetAttr(MelmeTro.core.Constants.COLUMN_NAME, index.GetColumnName());
				index_item.SetAttr(MelmeTro.core.Constants.IS_UNIQUE, index.GetIsUnique().ToString());
				index_item.SetAttr(MelmeTro.core.Constants.IS_PRIMARY_KEY, index.GetIsprimary().ToString());
				index_item.SetAttr(MelmeTro.core.Constants.TYPE, index.GetType().ToString());
				index_item.SetAttr(MelmeTro.core.Constants.SORT_ORDER, index.GetSortOrder());
				index_item.SetAttr(MelmeTro.core.Constants.ORDINAL, index.GetOrdinal().ToString());
				items.Add(index_item);
			}
			return items;
		}
	}
}
