/*
 * Builds the ordered list of replication steps for a replicate statement and writes single
 * replicate entries through replicateWriter. BuildReplicateTables picks its source from the
 * statement: every table and view from connection metadata, the explicitly included tables, a
 * cached statement, or the statement's single table. Each source becomes a step, through
 * CreateReplicationItem when a table name prefix is set. It then resets each step, drops excluded
 * tables and applies excluded columns. WriteReplicateRow picks a start date and an entry name and
 * value before saving; GetTableColumns reads a table's column metadata.
 */
using System;
using EvdeFen.Sql;
using MelmeTro.core;
using MelmeTro.core.j2cs;
using TDS.Core;

namespace DataAccess
{
	internal sealed partial class ReplicateStatement : EvdeFenStatement
	{
		/// <summary>
		/// With no tableName, the start date is endDT, else minDT, and the value is formatted from
		/// action. With a tableName, the value is that name and the start date stays null.
		/// </summary>
		private void WriteReplicateRow(SqlReplicateStatement sqlStmt, int action, int Index, MIRORELDateTime startDT, MIRORELDateTime endDT, MIRORELDateTime minDT, string tableName, SqlColumn column)
		{
			object startDateTime = (object)null;
			string entryName;
			string entryValue;
			if (Utilities.IsNullOrEmpty(tableName))
			{
				if (endDT != null)
				{
					startDateTime = endDT;
				}
				else
				{
					startDateTime = minDT;
				}
				// startDT is the fallback only when endDT and minDT are both null, the column is
				// not generalColumn and Index is positive. For example, Index 2 with a non-general
				// column saves startDT, while Index 0 saves null.
				if (startDateTime == null && column != generalColumn && Index > 0)
				{
					startDateTime = startDT;
				}
				entryName = ConnectionOption.DecodeString(3, 1116021751, 7) as string;
				entryValue = SQLBrokerSettingsBuilder.FormatValue<object, object>(ResponseParser.DecodeStringAlternate(6, 333529694, '0'), (object)action, 'ȶ', 612) as string;
			}
			else
			{
				entryName = MIMEPart.DecodeString(null, 3, 'ß', 278964006) as string;
				entryValue = tableName;
			}
			// startDateTime only ever holds a MIRORELDateTime or null, so the cast passes it
			// through unchanged.
			replicateWriter.SaveEntry(sqlStmt, startDateTime as MIRORELDateTime, startDT, entryName, entryValue, action, ResponseParser.DecodeStringAlternate(3, 333513041, 'V'));
		}

		/// <summary>
		/// Every branch adds at least one step before pruning, but exclusions can still leave the
		/// returned array empty.
		/// </summary>
		private JoinStep[] BuildReplicateTables(SqlReplicateStatement sqlStmt)
		{
			JavaArrayList<JoinStep> steps = new JavaArrayList<JoinStep>();
			string prefix = Options.TableNamePrefix;
			if (sqlStmt.IsReplicateAllQuery())
			{
				// When the provider lacks multiple catalogs or schemas, that part of each name is
				// set to null, so tables are identified only by the parts it supports.
				bool supportsMultipleCatalogs = ProviderOptions.Configurations.GetConfigAsBoolean(DbOptions.SupportsMultipleCatalogs);
				bool supportsMultipleSchemas = ProviderOptions.Configurations.GetConfigAsBoolean(DbOptions.SupportsMultipleSchemas);
				ItemCollectionBase<TableInfo> tables = _dataConnection.GetTableCollection(null, null, null);
				using (JavaArrayListEnum<TableInfo> enumerator = (JavaArrayListEnum<TableInfo>)((tables as TableCollection).GetItems().GetEnumerator()))
				{
					TableInfo table;
					SqlTable sqlTable;
					while (enumerator.MoveNext())
					{
						table = enumerator.Current;
						sqlTable = new SqlTable((!supportsMultipleCatalogs) ? null : table.GetCatalogName(), (!supportsMultipleSchemas) ? null : table.GetSchemaName(), table.GetTableName());
						if (!Utilities.IsNullOrEmpty(prefix))
						{
							steps.Add(CreateReplicationItem(sqlTable, prefix));
						}
						else
						{
							steps.Add(new TableReplicateItem(this, sqlTable));
						}
					}
				}
				// Views are added after all tables, so the step order is tables first, then views.
				tables = _dataConnection.GetViewCollection(null, null, null);
				using (JavaArrayListEnum<TableInfo> enumerator = (JavaArrayListEnum<TableInfo>)((tables as TableCollection).GetItems().GetEnumerator()))
				{
					TableInfo view;
					SqlTable sqlTable;
					while (enumerator.MoveNext())
					{
						view = enumerator.Current;
						sqlTable = new SqlTable((!supportsMultipleCatalogs) ? null : view.GetCatalogName(), (!supportsMultipleSchemas) ? null : view.GetSchemaName(), view.GetTableName());
						if (!Utilities.IsNullOrEmpty(prefix))
						{
							steps.Add(CreateReplicationItem(sqlTable, prefix));
						}
						else
						{
							steps.Add(new TableReplicateItem(this, sqlTable));
						}
					}
				}
				// Configured skip tables apply only to the replicate-all case. Each entry is
				// parsed as a period-separated name whose three parts become catalog, schema and
				// table.
				object skipTablesConfig = ProviderOptions.Configurations.GetConfigAsStringArray(DbOptions.ReplicationSkipTables);
				if (skipTablesConfig is string[] && (skipTablesConfig as string[]).Length > 0)
				{
					string[] skipTables = skipTablesConfig as string[];
					foreach (string skipTable in skipTables)
					{
						string[] parts = ParserCore.ParsePeriodTableName(new SqlTokenizer(skipTable));
						PruneReplicationItems(steps, new SqlTable(parts[0], parts[1], parts[2]));
					}
				}
			}
			else if (sqlStmt.GetIncludedTables().Size() > 0)
			{
				using (SqlCollectionEnum<SqlTable> enumerator = (SqlCollectionEnum<SqlTable>)sqlStmt.GetIncludedTables().GetEnumerator())
				{
					SqlTable includedTable;
					while (enumerator.MoveNext())
					{
						includedTable = enumerator.Current;
						if (!Utilities.IsNullOrEmpty(prefix))
						{
							steps.Add(CreateReplicationItem(includedTable, prefix));
						}
						else
						{
							steps.Add(new TableReplicateItem(this, includedTable));
						}
					}
				}
			}
			else if (sqlStmt.GetCacheStatement() != null)
			{
				steps.Add(new CachedTableReplicateItem(this, sqlStmt.GetTableName(), sqlStmt.GetCacheStatement()));
			}
			else
			{
				steps.Add(new TableReplicateItem(this, sqlStmt.GetTable()));
			}
			// Every collected step is reset here, before excluded tables are pruned.
			using (JavaArrayListEnum<JoinStep> enumerator = (JavaArrayListEnum<JoinStep>)steps.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					enumerator.Current.Reset();
				}
			}
			if (sqlStmt.GetExcludedTables().Size() > 0)
			{
				using (SqlCollectionEnum<SqlTable> enumerator = (SqlCollectionEnum<SqlTable>)sqlStmt.GetExcludedTables().GetEnumerator())
				{
					SqlTable excludedTable;
					while (enumerator.MoveNext())
					{
						excludedTable = enumerator.Current;
						PruneReplicationItems(steps, excludedTable);
					}
				}
			}
			// Each excluded column must name a table with a non-empty name, or an exception
			// carrying the column name is thrown. If FindMatchingStep finds no step for that
			// table, the column is skipped without error.
			if (sqlStmt.GetExcludedColumns().Size() > 0)
			{
				using (SqlCollectionEnum<SqlColumn> enumerator = (SqlCollectionEnum<SqlColumn>)sqlStmt.GetExcludedColumns().GetEnumerator())
				{
					SqlColumn excludedColumn;
					while (enumerator.MoveNext())
					{
						excludedColumn = enumerator.Current;
						ISqlElement table = excludedColumn.GetTable();
						if (!(table is SqlTable) || Utilities.IsNullOrEmpty((table as SqlTable).GetName()))
						{
							throw CoreProviderExceptions.Exception(TDS_Token.DecodeCachedString(typeof(ICounter), 2, 1094183016), DaemonDataSourceFactory.ResolveName('-', 1, 1485119738, typeof(ErrorMessages)), new object[1] {
								excludedColumn.GetColumnName()
							});
						}
						JoinStep step = FindMatchingStep(steps, table as SqlTable);
						if (step != null)
						{
							step.ApplyName(excludedColumn.GetColumnName());
						}
					}
				}
			}
			return steps.ToArray();
		}

		/// <summary>
		/// Returns null when the connection returns something other than a ColumnCollection.
		/// </summary>
		private ColumnCollection GetTableColumns(SqlTable table)
		{
			object columns = _dataConnection.GetColumnCollection(table.GetCatalog(), table.GetSchema(), table.GetName(), true);
			return columns as ColumnCollection;
		}
	}
}
