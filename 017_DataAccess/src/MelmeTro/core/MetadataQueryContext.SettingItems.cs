/*
 * Builds in-memory item lists that answer metadata queries instead of reading stored rows.
 * FilterByCondition takes the configuration items from BuildConfigInfoItems and narrows them only
 * when the condition is a simple column comparison. CreateItemList returns a single item whose
 * attributes are name-resolved settings. GetTableItems produces one row per table type and then
 * one per view type. These come from a customized extension stored in the database options, or
 * from built-in defaults when none is set.
 */
using System;
using EvdeFen.Sql;
using DataAccess;
using MelmeTro.core.j2cs;

namespace MelmeTro.core
{
	internal partial class MetadataQueryContext : ProxyIDataAccess, IQueryEvaluation
	{
		/// <summary>
		/// Unsupported conditions never filter. A null condition, a non-criteria node, a left side
		/// that is not a general column, or a missing operator or right side each return the full
		/// list from BuildConfigInfoItems.
		/// </summary>
		private static JavaArrayList<MIRORELItem> FilterByCondition(SqlConditionNode condition)
		{
			JavaArrayList<MIRORELItem> items = BuildConfigInfoItems();
			SqlCriteria criteria = condition as SqlCriteria;
			if (criteria == null || !(criteria.GetLeft() is SqlGeneralColumn) || criteria.GetOperatorAsString() == null || criteria.GetRight() == null)
			{
				return items;
			}
			try
			{
				// The right side is evaluated and turned to a string, so FilterItems always
				// compares against text. The left side is passed as its resolved column name.
				return FilterItems(criteria.GetResolvedLeftName(), criteria.GetOperatorAsString(), criteria.GetRight().Evaluate().GetValueAsString(null), items);
			}
			catch (Exception ex)
			{
				// Any failure while evaluating or filtering is rethrown as MIRORELException with the
				// original kept as the inner exception.
				throw new MIRORELException(ResponseParser.DecodeStringAlternate(0, 333513042, 'î'), ProtocolException.FormatMessage(ex), ex);
			}
		}

		/// <summary>
		/// The list always holds one item carrying ten attributes. Each value is the decoded key's
		/// counterpart passed through ProviderConstants.ResolveName.
		/// </summary>
		private JavaArrayList<MIRORELItem> CreateItemList()
		{
			JavaArrayList<MIRORELItem> items = new JavaArrayList<MIRORELItem>();
			MIRORELItem item = MelmeTroUtil.GetEmptyItem();
			item.SetAttr(MelmeTro.Formatters.toitalic.Decode(991527657, 'Û', 3), ProviderConstants.ResolveName(MelmeTro.Formatters.toitalic.Decode(991527660, '\u0017', 6)));
			item.SetAttr(DaemonDataSourceFactory.ResolveName('w', 5, 1485123348, typeof(Community.CsharpSqlite.Sqlite3.dxShmMap)), ProviderConstants.ResolveName(DaemonDataSourceFactory.ResolveName('c', 5, 1485123348, typeof(BatchTransferHelper))));
			item.SetAttr(ReturnValueCommand.DecodeTableEntry(1079470196, 12, 2, 14L), ProviderConstants.ResolveName(ReturnValueCommand.DecodeTableEntry(1079470196, 29, 2, 8L)));
			item.SetAttr(ResponseParser.DecodeStringAlternate(1, 333529002, 'ª'), ProviderConstants.ResolveName(ResponseParser.DecodeStringAlternate(8, 333528995, 'Û')));
			item.SetAttr(nsoftware.IPWorks.ECertMgr.Decode(0, 3, 675275812), ProviderConstants.ResolveName(nsoftware.IPWorks.ECertMgr.Decode(10, 1, 675275814)));
			item.SetAttr(MelmeTro.Formatters.toitalic.Decode(991527439, '»', 6), ProviderConstants.ResolveName(MelmeTro.Formatters.toitalic.Decode(991527435, 'Y', 2)));
			item.SetAttr(MIMEPart.Decode(null, 0, '?', 278963203), ProviderConstants.ResolveName(MIMEPart.Decode(null, 6, '\u0081', 278963205)));
			item.SetAttr(ReturnValueCommand.DecodeTableEntry(1079470238, 24, 5, 14L), ProviderConstants.ResolveName(ReturnValueCommand.DecodeTableEntry(1079470232, 23, 3, 7L)));
			item.SetAttr(ResponseParser.DecodeStringAlternate(2, 333528658, '\u0001'), ProviderConstants.ResolveName(ResponseParser.DecodeStringAlternate(4, 333528660, 'è')));
			item.SetAttr(nsoftware.IPWorks.ECertMgr.Decode(14, 2, 675275823), ProviderConstants.ResolveName(nsoftware.IPWorks.ECertMgr.Decode(7, 2, 675275823)));
			items.Add(item);
			return items;
		}

		private JavaArrayList<MIRORELItem> GetTableItems()
		{
			// A non-null extension replaces the defaults entirely. With no extension there is
			// exactly one table type and one view type.
			ITableTypeExtension extension = (ITableTypeExtension)_db.GetDbOption(DbOptions.CustomizedTableTypeExtension);
			string[] tableTypes;
			string[] viewTypes;
			if (extension != null)
			{
				tableTypes = extension.GetTableTypes() as string[];
				viewTypes = extension.GetViewTypes() as string[];
			}
			else
			{
				tableTypes = new string[] { ReturnValueCommand.DecodeTableEntry(1079459811, 27, 1, 12L) };
				viewTypes = new string[] { ResponseParser.DecodeStringFromTable(4, 851964699, 'v') };
			}

			JavaArrayList<MIRORELItem> items = new JavaArrayList<MIRORELItem>();
			// Each row holds the type name followed by a fixed second value. The vector is
			// presized to columnMap, which also supplies the row's column layout through
			// ValueCache.
			for (int index = 0; index < tableTypes.Length; index++)
			{
				JavaVector values = new JavaVector(columnMap.Size());
				values.Add(tableTypes[index]);
				values.Add(ReturnValueCommand.DecodeTableEntry(1079459812, 9, 6, 3L));
				VectorMirorelItem tableItem = new VectorMirorelItem(new ConfigNode(ResponseParser.DecodeStringAlternate(5, 333513047, 'T'), new ValueCache(false, columnMap, values, null)), true);
				items.Add(tableItem);
			}
			// View rows are added after every table row, so with two table types and one view type
			// the result is table, table, view.
			for (int index = 0; index < viewTypes.Length; index++)
			{
				JavaVector values = new JavaVector(columnMap.Size());
				values.Add(viewTypes[index]);
				values.Add(ResponseParser.DecodeStringFromTable(6, 851964697, 'ý'));
				VectorMirorelItem viewItem = new VectorMirorelItem(new ConfigNode(ResponseParser.DecodeStringAlternate(3, 333513041, 'Õ'), new ValueCache(false, columnMap, values, null)), true);
				items.Add(viewItem);
			}
			return items;
		}
	}
}
