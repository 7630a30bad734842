/*
 * Builds a result set that lists only views, one row per view. It covers every registered data
 * source or, when TableName is set, only the entry with that name. Each GetViews call is guarded:
 * if it throws, the error is logged when Logger is set, that source adds no rows, and the
 * remaining sources still run. CreateViewItem turns each view into a row with a fixed attribute
 * set, and the rows are wrapped with the inherited ColumnInfos and TypeConverter.
 */
using System;
using EvdeFen.Sql;
using MelmeTro;
using MelmeTro.core;
using MelmeTro.core.j2cs;
using TDS.Core;

namespace DataAccess
{
	internal sealed class ViewListQuery : QueryResultBuilder
	{
		public ViewListQuery(SqlQueryStatement query, DataSourceRegistry registry, MetaInfo[] columns)
			: base(query, registry, columns)
		{
		}

		public override IResultSet BuildResultSet()
		{
			JavaArrayList<MIRORELItem> items = new JavaArrayList<MIRORELItem>();
			JavaArrayList<DataSourceEntry> sources = Schema.Entries as JavaArrayList<DataSourceEntry>;
			// TableName selects a data source entry here, not a view. An unknown name leaves the
			// list empty, so the result has no rows.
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
				// The empty default keeps the loop below from running when GetViews throws.
				Array views = new TableInfo[0];
				try
				{
					views = source.DataSource.GetViews(null, null);
				}
				catch (Exception ex)
				{
					if (Logger != null)
					{
						Logger.Log(0, LogCategory, MelmeTro.core.Utilities.GetExceptionMessage(ex));
					}
				}
				TableInfo[] viewList = views as TableInfo[];
				for (int i = 0; i < viewList.Length; i++)
				{
					MIRORELItem item = CreateViewItem(source, viewList[i]);
					items.Add(item);
				}
			}
			return new DaemonSysResultSet(ColumnInfos, items, TypeConverter) as IResultSet;
		}

		/// <summary>
		/// Sets the source name and view name from the arguments and constant values for every
		/// other attribute. Unlike the table listing, the type label is fixed here rather than
		/// passed in by the caller.
		/// </summary>
		private MIRORELItem CreateViewItem(DataSourceEntry source, TableInfo view)
		{
			MIRORELItem item = MelmeTroUtil.GetEmptyItem();
			item.SetAttr(DaemonDataSourceFactory.ResolveName('ã', 7, 1485128405, typeof(ShortMessage)), nsoftware.IPWorks.ECertMgr.Ⴍ(0, 2, 675267959));
			item.SetAttr(ResponseParser.DecodeStringFromTable(4, 851964032, '}'), source.Name);
			item.SetAttr(MIMEPart.Ⴃ(null, 2, '·', 278969637), view.GetTableName());
			item.SetAttr(MIMEPart.Ⴃ(null, 0, '=', 278944554), ResponseParser.DecodeStringFromTable(7, 851964696, 'K'));
			item.SetAttr(MIMEPart.Ⴃ(null, 8, '\u009A', 278938139), ResponseParser.DecodeStringAlternate(4, 333513046, 'd'));
			item.SetAttr(TDS_Token.DecodeCachedString(typeof(EvdeFen.Sql.SqlOrderSpec), 0, 1094139534), ConnectionOption.DecodeString(14, 1116016148, 2));
			item.SetAttr(ResponseParser.DecodeStringFromTable(3, 851934352, 'a'), MIMEPart.Ⴃ(null, 2, 'F', 278973609));
			item.SetAttr(ReturnValueCommand.DecodeTableEntry(1079433034, 3, 0, 7L), ResponseParser.DecodeStringAlternate(3, 333513041, '¬'));
			item.SetAttr(TDS_Token.DecodeCachedString(typeof(ColumnKey), 0, 1094136452), ResponseParser.DecodeStringAlternate(8, 333513050, 'Õ'));
			item.SetAttr(ConnectionOption.DecodeString(14, 1116065438, 4), ConnectionOption.DecodeString(4, 1116041444, 3));
			item.SetAttr(ReturnValueCommand.DecodeTableEntry(1079432748, 2, 3, 2L), MIMEPart.Ⴃ(null, 3, 'K', 278945275));
			return item;
		}

		/// <summary>
		/// Runs once before the type is first used and registers the resource resolver before any
		/// view query is built.
		/// </summary>
		static ViewListQuery()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}
	}
}
