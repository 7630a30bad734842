/*
 * Builds a result set that lists the tables and views of registered data sources, one row per
 * object. BuildResultSet uses every entry in Schema or, when TableName is set, only the entry with
 * that name. It asks each source for its tables and then its views, and CreateTableItem turns each
 * object into a row. All rows go into one list, which is wrapped with the inherited ColumnInfos
 * and TypeConverter. If fetching tables throws, the error is logged when Logger is set, that
 * source adds no table rows, and its views are still read.
 */
using System;
using EvdeFen.Sql;
using MelmeTro;
using MelmeTro.core;
using MelmeTro.core.j2cs;
using MelmeTro.Formatters;
using TDS.Core;

namespace DataAccess
{
	internal sealed class TableListQuery : QueryResultBuilder
	{
		public TableListQuery(SqlQueryStatement query, DataSourceRegistry registry, MetaInfo[] columns) : base(query, registry, columns)
		{
		}

		public override IResultSet BuildResultSet()
		{
			JavaArrayList<MIRORELItem> items = new JavaArrayList<MIRORELItem>();
			JavaArrayList<DataSourceEntry> sources = Schema.Entries as JavaArrayList<DataSourceEntry>;
			// TableName is matched against data source entries, not tables. The list shrinks to
			// the single entry that FindByName returns, or stays empty if it returns null, and an
			// empty list gives a result set with no rows.
			if (TableName != null)
			{
				sources = new JavaArrayList<DataSourceEntry>();
				DataSourceEntry entry = Schema.FindByName(TableName);
				if (entry != null)
				{
					sources.Add(entry);
				}
			}
			foreach (DataSourceEntry source in sources)
			{
				// Starts as an empty array, so if GetTables throws, the loop below runs zero times
				// for this source.
				Array tables = new TableInfo[0];
				try
				{
					tables = source.DataSource.GetTables(null, null);
				}
				catch (Exception ex)
				{
					if (Logger != null)
					{
						Logger.Log(0, LogCategory, MelmeTro.core.Utilities.GetExceptionMessage(ex));
					}
				}
				TableInfo[] tableList = tables as TableInfo[];
				for (int i = 0; i < tableList.Length; i++)
				{
					// The second argument is the type label written into the row. Tables and views
					// pass different labels, so one row layout serves both kinds of object.
					MIRORELItem item = CreateTableItem(source, DaemonDataSourceFactory.ResolveName('L', 1, 1485129135, typeof(WriterDecorator)), tableList[i]);
					items.Add(item);
				}
				// Views are fetched after tables, so within each source all table rows come before
				// its view rows.
				TableInfo[] viewList = source.DataSource.GetViews(null, null) as TableInfo[];
				for (int i = 0; i < viewList.Length; i++)
				{
					MIRORELItem item = CreateTableItem(source, ResponseParser.DecodeStringFromTable(3, 851964700, 's'), viewList[i]);
					items.Add(item);
				}
			}
			return new DaemonSysResultSet(ColumnInfos, items, TypeConverter) as IResultSet;
		}

		/// <summary>
		/// Fills an empty item with a fixed set of attributes: the source name, the table name from
		/// TableInfo, and the caller's type label, with constant or null values for the rest. Every
		/// call sets the same attribute keys, so tables and views produce rows of the same shape.
		/// </summary>
		private MIRORELItem CreateTableItem(DataSourceEntry source, string tableType, TableInfo table)
		{
			MIRORELItem item = MelmeTroUtil.GetEmptyItem();
			item.SetAttr(DaemonDataSourceFactory.ResolveName('\u0014', 4, 1485128406, typeof(nsoftware.core.ITftpEvents)), nsoftware.IPWorks.ECertMgr.Ⴍ(0, 6, 675267955));
			item.SetAttr(ResponseParser.DecodeStringFromTable(0, 851964036, '%'), source.Name);
			item.SetAttr(MIMEPart.Ⴃ(null, 5, '\u0083', 278969634), table.GetTableName());
			item.SetAttr(MIMEPart.Ⴃ(null, 5, 'q', 278944559), tableType);
			item.SetAttr(ReturnValueCommand.DecodeTableEntry(1079432813, 1, 2, 7L), ConnectionOption.DecodeString(1, 1116065497, 0));
			item.SetAttr(TDS_Token.DecodeCachedString(typeof(nsoftware.IPWorks.IEJSONEvents), 4, 1094127480), ConnectionOption.DecodeString(6, 1116023965, 3));
			item.SetAttr(MIMEPart.Ⴃ(null, 7, 'Ú', 278938113), TDS_Token.DecodeCachedString(typeof(MelmeTro.core.SqlInfoCollection), 4, 1094182263));
			item.SetAttr(nsoftware.IPWorks.ECertMgr.Ⴍ(8, 0, 675244428), ConnectionOption.DecodeString(10, 1116023731, 3));
			item.SetAttr(ResponseParser.DecodeStringFromTable(2, 851934338, 'î'), TDS_Token.DecodeCachedString(typeof(BulkWriter), 0, 1094178289));
			item.SetAttr(ReturnValueCommand.DecodeTableEntry(1079457257, 0, 4, 1L), ConnectionOption.DecodeString(3, 1116023735, 7));
			item.SetAttr(TDS_Token.DecodeCachedString(typeof(PrimeSieve), 5, 1094136555), DaemonDataSourceFactory.ResolveName('Î', 4, 1485164510, typeof(EvdeFen.Sql.CommandTypes)));
			item.SetAttr(toitalic.Ⴃ(991494906, '³', 3), ConnectionOption.DecodeString(9, 1116023733, 5));
			item.SetAttr(StringResolver.DecodeString(2L, null, 994085022, 5), ConnectionOption.DecodeString(6, 1116023729, 1));
			item.SetAttr(ResponseParser.DecodeStringAlternate(5, 333530244, 'J'), (string)null);
			item.SetAttr(StringResolver.DecodeString(0L, null, 994085006, 1), (string)null);
			item.SetAttr(toitalic.Ⴃ(991494899, '\u009E', 5), (string)null);
			item.SetAttr(TDS_Token.DecodeCachedString(typeof(DesEncryptor), 4, 1094136472), (string)null);
			item.SetAttr(ReturnValueCommand.DecodeTableEntry(1079432993, 15, 6, 11L), MIMEPart.Ⴃ(null, 4, 'W', 278945276));
			item.SetAttr(TDS_Token.DecodeCachedString(typeof(MelmeTro.core.DbMetaDataCollectionNames), 5, 1094136458), (string)null);
			item.SetAttr(ReturnValueCommand.DecodeTableEntry(1079433050, 24, 3, 0L), ResponseParser.DecodeStringAlternate(3, 333513041, '*'));
			item.SetAttr(TDS_Token.DecodeCachedString(typeof(LookupTables.FixedBlock11), 8, 1094136486), ResponseParser.DecodeStringAlternate(4, 333513046, 'ç'));
			return item;
		}

		/// <summary>
		/// Runs once before the type is first used and registers the resource resolver before any
		/// query is built by this class.
		/// </summary>
		static TableListQuery()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}
	}
}
