/*
 * Builds a result set that lists the tables and views of every data source registered on the
 * resolved connection. BuildResultSet walks the entries and passes each data source to AddTables.
 * AddTables fetches the schemas, then each schema's tables and then its views, and appends one
 * item per object to the shared list through SetTableAttributes. Any fetch that throws is logged
 * when a Logger is set and treated as empty, so one failing schema or call does not stop the rest.
 */
using EvdeFen.Sql;
using MelmeTro;
using MelmeTro.core;
using MelmeTro.core.j2cs;
using System;
using System.Collections;
namespace DataAccess
{
	internal sealed class TableResultSet : ResultSetProvider
	{
		public TableResultSet(DataSourceRegistry connection, ColumnInfo[] columns) : base(connection, columns)
		{
		}

		public override IResultSet BuildResultSet()
		{
			object obj = null;
			JavaArrayList<MIRORELItem> arr = new JavaArrayList<MIRORELItem>();
			IEnumerator enumerator = this.ResolveConnection().Entries.GetEnumerator();
			try
			{
				while (enumerator.MoveNext())
				{
					obj = enumerator.Current;
					this.AddTables((obj as DataSourceEntry).DataSource, arr);
				}
			}
			finally
			{
				if (enumerator as JavaArrayListEnum<DataSourceEntry> != null)
				{
					((IDisposable)(enumerator as JavaArrayListEnum<DataSourceEntry>)).Dispose();
				}
			}
			return new DaemonSysResultSet(this.Columns, arr, CoreTypeConverter.Default) as IResultSet;
		}

		private void AddTables(DaemonDataSource dataSource, JavaArrayList<MIRORELItem> items)
		{
			SchemaInfo[] array = new SchemaInfo[0];
			try
			{
				array = dataSource.GetSchemas(null);
			}
			catch (Exception ex)
			{
				if (Logger != null)
				{
					Logger.Log(LogLevel.ERROR, CommandText, Utilities.GetExceptionMessage(ex as Exception));
				}
			}
			SchemaInfo[] array2 = array;
			for (int i = 0; i < array2.Length; i++)
			{
				SchemaInfo schemaInfo = array2[i];
				TableInfo[] array3 = new TableInfo[0];
				try
				{
					// Catalog is passed as null, so only the schema name narrows the lookup.
					array3 = dataSource.GetTables(null, schemaInfo.GetSchemaName());
				}
				catch (Exception ex2)
				{
					if (Logger != null)
					{
						Logger.Log(LogLevel.ERROR, CommandText, Utilities.GetExceptionMessage(ex2 as Exception));
					}
				}
				// Tables are appended before views, so within each schema the table rows come
				// first.
				foreach (TableInfo tableInfo in array3)
				{
					MIRORELItem rsbitem = MelmeTroUtil.GetEmptyItem() as MIRORELItem;
					this.SetTableAttributes(rsbitem, tableInfo as TableInfo);
					items.Add(rsbitem as MIRORELItem);
				}
				TableInfo[] array4 = new TableInfo[0];
				try
				{
					array4 = dataSource.GetViews(null, schemaInfo.GetSchemaName());
				}
				catch (Exception ex3)
				{
					if (Logger != null)
					{
						Logger.Log(LogLevel.ERROR, CommandText, Utilities.GetExceptionMessage(ex3 as Exception));
					}
				}
				// Views go through the same attribute mapping as tables; they are told apart only
				// by the value in Type.
				foreach (TableInfo tableInfo2 in array4)
				{
					MIRORELItem rsbitem2 = MelmeTroUtil.GetEmptyItem();
					this.SetTableAttributes(rsbitem2 as MIRORELItem, tableInfo2 as TableInfo);
					items.Add(rsbitem2 as MIRORELItem);
				}
			}
		}

		private void SetTableAttributes(MIRORELItem item, TableInfo table)
		{
			// Database comes from the provider's ConnectionString rather than from the table, so
			// every row carries the same value whichever entry it came from.
			item.SetAttr("Database", ConnectionString);
			item.SetAttr("Schema", table.GetSchemaName());
			item.SetAttr("Name", table.GetTableName());
			item.SetAttr("Type", table.GetTableType());
		}

		/// <summary>
		/// There is nothing to close, because the rows are fully built in memory.
		/// </summary>
		public override void CloseResources()
		{
		}

		/// <summary>
		/// The resolver is registered once per type, before its first use.
		/// </summary>
		static TableResultSet()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}
	}
}
