/*
 * Builds the column descriptor lists that describe metadata result sets, pairing each column's
 * position with its name and attribute strings through MetadataUtil.GetColumnDescriptor.
 * AddColumnDescriptors appends a fixed run of nineteen descriptors to a caller-supplied list, all
 * stamped with the caller's table, catalog and schema, and then one extra descriptor per catalog
 * entry, numbering all of them with one running ordinal. BuildColumnCollection2 instead fills a
 * shared cached list of four descriptors once, under the syncRoot lock, and wraps that list in a
 * new ColumnCollection on every call. The two paths share no state with each other, and neither
 * depends on the other being called first.
 */
using System;
using System.Linq;
using EvdeFen.Sql;
using MelmeTro.core.j2cs;

namespace MelmeTro.core 
{
    internal partial class MetadataQueryContext :  ProxyIDataAccess, IQueryEvaluation
    {
	/// <summary>
	/// Appends to columns rather than replacing its contents, so a caller that passes a non-empty
	/// list keeps those items in front, although the ordinals written here still restart at 0.
	/// Every descriptor built here gets the same tableName, catalog and schema arguments, and only
	/// the name, type and attribute strings differ between calls. The first eighteen calls use the
	/// short overload, the nineteenth uses the longer one that carries a property table, and any
	/// catalog entries follow after that.
	/// </summary>
	private static	void AddColumnDescriptors(JavaArrayList<ColumnInfo> columns,  String tableName,  String catalog,  String schema, JavaArrayList<CatalogEntry> entries) 
	{
	    // Running position shared by every descriptor this call adds, including the ones built
	    // from entries, so the fixed columns and the dynamic columns form one unbroken sequence.
	    int ordinal;
	    // Holds the extra key/value data that only the nineteenth descriptor receives.
	    JavaHashtable properties;

	    // Post-increment in each call below means the first descriptor gets ordinal 0 and the
	    // counter always points at the next free position.
	    ordinal=0;

	    // Each of the eighteen short-overload calls here follows the same positional pattern, with
	    // literal false, true, null, false, null, false in fixed slots, so adding or reordering a
	    // line shifts the ordinal of every later column, including the entry-based ones.
	    columns.Add(MetadataUtil.GetColumnDescriptor(tableName, catalog, schema, DataAccess.ResponseParser.DecodeStringAlternate(8, 333521024, 'ñ'), DataAccess.StringResolver.DecodeString(2L, null, 994154045, 2), ordinal++, MelmeTro.Formatters.toitalic.DecodeString(991554490, '÷', 1), false, true, (string)null, DataAccess.ResponseParser.DecodeStringAlternate(0, 333513042, '\u0084'), DataAccess.ResponseParser.DecodeStringAlternate(5, 333513047, '\u0013'), DataAccess.ResponseParser.DecodeStringAlternate(6, 333513044, 'H'), false, (string)null, false));
	    columns.Add(MetadataUtil.GetColumnDescriptor(tableName, catalog, schema, DataAccess.ReturnValueCommand.DecodeTableEntry(1079457063, 31, 1, 3L), DataAccess.StringResolver.DecodeString(13L, null, 994154042, 5), ordinal++, MelmeTro.Formatters.toitalic.DecodeString(991554483, '\u001E', 8), false, true, (string)null, DataAccess.ResponseParser.DecodeStringAlternate(2, 333513040, 'û'), DataAccess.ResponseParser.DecodeStringAlternate(8, 333513050, '\u0004'), DataAccess.ResponseParser.DecodeStringAlternate(0, 333513042, '\u009C'), false, (string)null, false));
	    columns.Add(MetadataUtil.GetColumnDescriptor(tableName, catalog, schema, MIMEPart.DecodeString(null, 8, 'á', 278969623), DataAccess.DaemonDataSourceFactory.ResolveName('û', 4, 1485122810, typeof(ServiceStatus)), ordinal++, MelmeTro.Formatters.toitalic.DecodeString(991554483, '/', 8), false, true, (string)null, DataAccess.ResponseParser.DecodeStringAlternate(8, 333513050, '\t'), DataAccess.ResponseParser.DecodeStringAlternate(7, 333513045, 'T'), DataAccess.ResponseParser.DecodeStringAlternate(3, 333513041, '\u0007'), false, (string)null, false));
	    columns.Add(MetadataUtil.GetColumnDescriptor(tableName, catalog, schema, DataAccess.ResponseParser.DecodeStringFromTable(8, 851965924, 'þ'), DataAccess.DaemonDataSourceFactory.ResolveName('\u0015', 4, 1485122810, typeof(DataAccess.BufferedStreamWriter)), ordinal++, MelmeTro.Formatters.toitalic.DecodeString(991554488, '\n', 3), false, true, (string)null, DataAccess.ResponseParser.DecodeStringAlternate(5, 333513047, '®'), DataAccess.ResponseParser.DecodeStringAlternate(8, 333513050, 'û'), DataAccess.ResponseParser.DecodeStringAlternate(1, 333513043, '´'), false, (string)null, false));
	    columns.Add(MetadataUtil.GetColumnDescriptor(tableName, catalog, schema, DataAccess.ReturnValueCommand.DecodeTableEntry(1079456146, 5, 7, 1L), MIMEPart.DecodeString(null, 2, 'þ', 278972908), ordinal++, DataAccess.ResponseParser.DecodeStringFromTable(8, 851954503, 'P'), false, true, (string)null, DataAccess.ResponseParser.DecodeStringAlternate(5, 333513047, 'E'), DataAccess.ResponseParser.DecodeStringAlternate(0, 333513042, '\u0091'), DataAccess.ResponseParser.DecodeStringAlternate(4, 333513046, 'à'), false, (string)null, false));
	    columns.Add(MetadataUtil.GetColumnDescriptor(tableName, catalog, schema, DataAccess.ResponseParser.DecodeStringAlternate(1, 333522181, '\u0080'), DataAccess.ResponseParser.DecodeStringFromTable(2, 851941834, '\u0017'), ordinal++, MelmeTro.Formatters.toitalic.DecodeString(991554490, 'å', 1), false, true, (string)null, DataAccess.ResponseParser.DecodeStringAlternate(2, 333513040, 'Î'), DataAccess.ResponseParser.DecodeStringAlternate(8, 333513050, '\u001F'), DataAccess.ResponseParser.DecodeStringAlternate(6, 333513044, 'æ'), false, (string)null, false));
	    columns.Add(MetadataUtil.GetColumnDescriptor(tableName, catalog, schema, DataAccess.ResponseParser.DecodeStringAlternate(3, 333521665, '\u0097'), MIMEPart.DecodeString(null, 8, 'ý', 278972902), ordinal++, DataAccess.ResponseParser.DecodeStringFromTable(2, 851954509, 'õ'), false, true, (string)null, DataAccess.ResponseParser.DecodeStringAlternate(4, 333513046, 'È'), DataAccess.ResponseParser.DecodeStringAlternate(8, 333513050, '\u0018'), DataAccess.ResponseParser.DecodeStringAlternate(0, 333513042, 'ã'), false, (string)null, false));
	    columns.Add(MetadataUtil.GetColumnDescriptor(tableName, catalog, schema, TDS.Core.TDS_Token.DecodeCachedString(typeof(DataAccess.TlsSessionState), 7, 1094172499), DataAccess.StringResolver.DecodeString(0L, null, 994174044, 3), ordinal++, DataAccess.ResponseParser.DecodeStringFromTable(4, 851954507, 'º'), false, true, (string)null, DataAccess.ResponseParser.DecodeStringAlternate(8, 333513050, 'ô'), DataAccess.ResponseParser.DecodeStringAlternate(4, 333513046, '«'), DataAccess.ResponseParser.DecodeStringAlternate(2, 333513040, '\u0089'), false, (string)null, false));
	    columns.Add(MetadataUtil.GetColumnDescriptor(tableName, catalog, schema, ConnectionOption.DecodeString(9, 1116028867, 2), nsoftware.IPWorks.ECertMgr.DecodeString(1, 6, 675276255), ordinal++, DataAccess.StringResolver.DecodeString(14L, null, 994161665, 7), false, true, (string)null, DataAccess.ResponseParser.DecodeStringAlternate(7, 333513045, '\n'), DataAccess.ResponseParser.DecodeStringAlternate(2, 333513040, '['), DataAccess.ResponseParser.DecodeStringAlternate(5, 333513047, 'U'), false, (string)null, false));
	    columns.Add(MetadataUtil.GetColumnDescriptor(tableName, catalog, schema, MelmeTro.Formatters.toitalic.DecodeString(991553329, '\u0096', 3), MIMEPart.DecodeString(null, 0, '\u001F', 278972899), ordinal++, MelmeTro.Formatters.toitalic.DecodeString(991554491, 'Á', 0), false, true, (string)null, DataAccess.ResponseParser.DecodeStringAlternate(8, 333513050, '\r'), DataAccess.ResponseParser.DecodeStringAlternate(4, 333513046, 'o'), DataAccess.ResponseParser.DecodeStringAlternate(2, 333513040, 'T'), false, (string)null, false));
	    columns.Add(MetadataUtil.GetColumnDescriptor(tableName, catalog, schema, TDS.Core.TDS_Token.DecodeCachedString(typeof(DataAccess.BatchResultSet.BatchCursor), 4, 1094172506), MIMEPart.DecodeString(null, 3, 'E', 278972909), ordinal++, DataAccess.ResponseParser.DecodeStringFromTable(1, 851954510, 'Ò'), false, true, (string)null, DataAccess.ResponseParser.DecodeStringAlternate(3, 333513041, '¶'), DataAccess.ResponseParser.DecodeStringAlternate(2, 333513040, 'o'), DataAccess.ResponseParser.DecodeStringAlternate(6, 333513044, '¦'), false, (string)null, false));
	    columns.Add(MetadataUtil.GetColumnDescriptor(tableName, catalog, schema, TDS.Core.TDS_Token.DecodeCachedString(typeof(Community.CsharpSqlite.Sqlite3.IdList_item), 1, 1094172474), DataAccess.StringResolver.DecodeString(1L, null, 994154039, 8), ordinal++, MelmeTro.Formatters.toitalic.DecodeString(991554489, 'ú', 2), false, true, (string)null, DataAccess.ResponseParser.DecodeStringAlternate(5, 333513047, 'k'), DataAccess.ResponseParser.DecodeStringAlternate(1, 333513043, '\u0012'), DataAccess.ResponseParser.DecodeStringAlternate(6, 333513044, 'Þ'), false, (string)null, false));
	    columns.Add(MetadataUtil.GetColumnDescriptor(tableName, catalog, schema, DataAccess.StringResolver.DecodeString(12L, null, 994148477, 6), DataAccess.StringResolver.DecodeString(12L, null, 994154039, 8), ordinal++, MelmeTro.Formatters.toitalic.DecodeString(991554493, '9', 6), false, true, (string)null, DataAccess.ResponseParser.DecodeStringAlternate(0, 333513042, 'Ý'), DataAccess.ResponseParser.DecodeStringAlternate(2, 333513040, 'n'), DataAccess.ResponseParser.DecodeStringAlternate(5, 333513047, '\u0099'), false, (string)null, false));
	    columns.Add(MetadataUtil.GetColumnDescriptor(tableName, catalog, schema, DataAccess.ReturnValueCommand.DecodeTableEntry(1079456140, 18, 4, 13L), nsoftware.IPWorks.ECertMgr.DecodeString(0, 4, 675276253), ordinal++, DataAccess.StringResolver.DecodeString(0L, null, 994161678, 8), false, true, (string)null, DataAccess.ResponseParser.DecodeStringAlternate(8, 333513050, 'æ'), DataAccess.ResponseParser.DecodeStringAlternate(3, 333513041, 'ì'), DataAccess.ResponseParser.DecodeStringAlternate(5, 333513047, 'Ü'), false, (string)null, false));
	    columns.Add(MetadataUtil.GetColumnDescriptor(tableName, catalog, schema, DataAccess.ReturnValueCommand.DecodeTableEntry(1079456135, 25, 7, 8L), nsoftware.IPWorks.ECertMgr.DecodeString(14, 7, 675276254), ordinal++, DataAccess.StringResolver.DecodeString(6L, null, 994161671, 1), false, true, (string)null, DataAccess.ResponseParser.DecodeStringAlternate(5, 333513047, 'z'), DataAccess.ResponseParser.DecodeStringAlternate(5, 333513047, 'm'), DataAccess.ResponseParser.DecodeStringAlternate(8, 333513050, '\u008F'), false, (string)null, false));
	    columns.Add(MetadataUtil.GetColumnDescriptor(tableName, catalog, schema, MelmeTro.Formatters.toitalic.DecodeString(991551683, '\u0017', 8), MIMEPart.DecodeString(null, 3, 'Ò', 278972909), ordinal++, DataAccess.ResponseParser.DecodeStringFromTable(3, 851954508, 'Ä'), false, true, (string)null, DataAccess.ResponseParser.DecodeStringAlternate(7, 333513045, 'K'), DataAccess.ResponseParser.DecodeStringAlternate(4, 333513046, '³'), DataAccess.ResponseParser.DecodeStringAlternate(1, 333513043, '\u001D'), false, (string)null, false));
	    columns.Add(MetadataUtil.GetColumnDescriptor(tableName, catalog, schema, DataAccess.ResponseParser.DecodeStringFromTable(3, 851964986, 'Q'), nsoftware.IPWorks.ECertMgr.DecodeString(12, 0, 675276249), ordinal++, DataAccess.StringResolver.DecodeString(4L, null, 994161678, 8), false, true, (string)null, DataAccess.ResponseParser.DecodeStringAlternate(7, 333513045, '?'), DataAccess.ResponseParser.DecodeStringAlternate(8, 333513050, 'õ'), DataAccess.ResponseParser.DecodeStringAlternate(3, 333513041, '\u008D'), false, (string)null, false));
	    // Last of the eighteen short-overload calls. At this point ordinal has taken the values 0
	    // through 17 and now holds 18, which is the value the property-carrying descriptor below
	    // receives.
	    columns.Add(MetadataUtil.GetColumnDescriptor(tableName, catalog, schema, nsoftware.IPWorks.ECertMgr.DecodeString(6, 0, 675277388), nsoftware.IPWorks.ECertMgr.DecodeString(2, 2, 675276251), ordinal++, DataAccess.StringResolver.DecodeString(1L, null, 994161678, 8), false, true, (string)null, DataAccess.ResponseParser.DecodeStringAlternate(8, 333513050, 'f'), DataAccess.ResponseParser.DecodeStringAlternate(4, 333513046, 'q'), DataAccess.ResponseParser.DecodeStringAlternate(8, 333513050, 'í'), false, (string)null, false));

	    // A new table is created on each call, so the single entry put below is never shared
	    // between lists that different calls build.
	    properties=new JavaHashtable();
	    // The table gets exactly one key/value pair. Nothing else is written to it before it is
	    // handed to the descriptor below.
	    properties.Put(nsoftware.IPWorks.ECertMgr.DecodeString(1, 4, 675257720), DataAccess.ReturnValueCommand.DecodeTableEntry(1079452921, 4, 0, 13L));
	    // Uses the longer overload, adding false, null and the property table after the usual
	    // arguments. This descriptor takes ordinal 18, which leaves the counter at 19 for the
	    // first catalog entry.
	    columns.Add(MetadataUtil.GetColumnDescriptor(tableName, catalog, schema, nsoftware.IPWorks.ECertMgr.DecodeString(4, 5, 675257721), nsoftware.IPWorks.ECertMgr.DecodeString(5, 0, 675276249), ordinal++, DataAccess.StringResolver.DecodeString(7L, null, 994161664, 6), false, true, (string)null, DataAccess.ResponseParser.DecodeStringAlternate(7, 333513045, '^'), DataAccess.ResponseParser.DecodeStringAlternate(7, 333513045, '\u0082'), DataAccess.ResponseParser.DecodeStringAlternate(2, 333513040, '\u0090'), false, (string)null, false, false, (string)null, properties));

	    // A null entries list is skipped, and an empty one adds nothing in the loop, so both cases
	    // leave exactly the nineteen fixed descriptors in the list.
	    if (entries != null)
	    {
		// Entries become columns in enumeration order, and each takes its name from entry.Name
		// while sharing one fixed set of type and attribute strings. For example, with two entries
		// the first gets ordinal 19 and the second ordinal 20. Duplicate names are added as
		// separate descriptors, because nothing here checks for them.
		foreach (CatalogEntry entry in entries)
		    columns.Add(MetadataUtil.GetColumnDescriptor(tableName, catalog, schema, entry.Name, DataAccess.StringResolver.DecodeString(10L, null, 994154041, 6), ordinal++, MelmeTro.Formatters.toitalic.DecodeString(991554483, '©', 8), false, true, (string)null, DataAccess.ResponseParser.DecodeStringAlternate(7, 333513045, 'Í'), DataAccess.ResponseParser.DecodeStringAlternate(8, 333513050, 't'), DataAccess.ResponseParser.DecodeStringAlternate(5, 333513047, 'M'), false, (string)null, false));
	    }
	}


	/// <summary>
	/// Unlike AddColumnDescriptors, the table, catalog and schema arguments of these four
	/// descriptors come from fixed strings rather than parameters, so the list does not depend on
	/// any caller input. That is what lets one cached list serve every call.
	/// </summary>
	private ColumnCollection BuildColumnCollection2()
	{
		// All reads and writes of CachedColumnsSeptenary during construction happen under
		// syncRoot, so concurrent first calls cannot each start building their own list.
		lock (syncRoot)
		{
			// Only the first call that finds the field null builds the list. Later calls skip
			// straight to wrapping the existing one.
			if( (CachedColumnsSeptenary == null))
			{
				// The field is assigned before the descriptors are added, so if a descriptor call
				// throws partway through, later calls find it non-null and do not rebuild it.
				CachedColumnsSeptenary =new JavaArrayList<ColumnInfo>();
				// Local counter, separate from the one in AddColumnDescriptors, so these four
				// columns always take ordinals 0 through 3.
				int ordinal=0;

				// Same argument pattern as the calls above, except that the first three arguments
				// are fixed strings instead of the table, catalog and schema parameters.
				CachedColumnsSeptenary.Add(MetadataUtil.GetColumnDescriptor(DataAccess.ResponseParser.DecodeStringFromTable(4, 851954852, '¶'), DataAccess.DaemonDataSourceFactory.ResolveName('\u0091', 6, 1485138347, typeof(nsoftware.IPWorks.DefaultEODataEvents)), ConnectionOption.DecodeString(2, 1116036410, 3), MIMEPart.DecodeString(null, 2, 'ä', 278965942), DataAccess.StringResolver.DecodeString(11L, null, 994154045, 2), ordinal++, MelmeTro.Formatters.toitalic.DecodeString(991554488, '^', 3), false, true, (string)null, DataAccess.ResponseParser.DecodeStringAlternate(6, 333513044, 'V'), DataAccess.ResponseParser.DecodeStringAlternate(1, 333513043, 'I'), DataAccess.ResponseParser.DecodeStringAlternate(8, 333513050, '\u0084'), false, (string)null, false));
				CachedColumnsSeptenary.Add(MetadataUtil.GetColumnDescriptor(DataAccess.ResponseParser.DecodeStringFromTable(7, 851954855, ')'), DataAccess.DaemonDataSourceFactory.ResolveName('¸', 5, 1485138344, typeof(DataAccess.Frame2)), ConnectionOption.DecodeString(13, 1116036414, 7), MelmeTro.Formatters.toitalic.DecodeString(991556863, 'D', 8), DataAccess.StringResolver.DecodeString(4L, null, 994154041, 6), ordinal++, MelmeTro.Formatters.toitalic.DecodeString(991554491, '³', 0), false, true, (string)null, DataAccess.ResponseParser.DecodeStringAlternate(1, 333513043, 'B'), DataAccess.ResponseParser.DecodeStringAlternate(7, 333513045, 'a'), DataAccess.ResponseParser.DecodeStringAlternate(5, 333513047, ')'), false, (string)null, false));
				CachedColumnsSeptenary.Add(MetadataUtil.GetColumnDescriptor(DataAccess.ResponseParser.DecodeStringFromTable(4, 851954852, 'o'), DataAccess.DaemonDataSourceFactory.ResolveName('\u0093', 2, 1485138351, typeof(DataAccess.NormalizingTransformer)), ConnectionOption.DecodeString(13, 1116036401, 8), TDS.Core.TDS_Token.DecodeCachedString(typeof(execmodel.BaseValue.StringEqualityOperation), 2, 1094176868), DataAccess.StringResolver.DecodeString(5L, null, 994154045, 2), ordinal++, MelmeTro.Formatters.toitalic.DecodeString(991554494, '\u0083', 5), false, true, (string)null, DataAccess.ResponseParser.DecodeStringAlternate(0, 333513042, 'ï'), DataAccess.ResponseParser.DecodeStringAlternate(7, 333513045, '$'), DataAccess.ResponseParser.DecodeStringAlternate(8, 333513050, 'ý'), false, (string)null, false));
				CachedColumnsSeptenary.Add(MetadataUtil.GetColumnDescriptor(DataAccess.ResponseParser.DecodeStringFromTable(8, 851954856, '´'), DataAccess.DaemonDataSourceFactory.ResolveName('b', 1, 1485138348, typeof(DataAccess.ConstraintInfo)), ConnectionOption.DecodeString(9, 1116036412, 5), MIMEPart.DecodeString(null, 2, '\0', 278972389), DataAccess.StringResolver.DecodeString(1L, null, 994154045, 2), ordinal++, MelmeTro.Formatters.toitalic.DecodeString(991554492, 'õ', 7), false, true, (string)null, DataAccess.ResponseParser.DecodeStringAlternate(5, 333513047, ' '), DataAccess.ResponseParser.DecodeStringAlternate(3, 333513041, '\u0014'), DataAccess.ResponseParser.DecodeStringAlternate(5, 333513047, '\u0096'), false, (string)null, false));
			}
		}

		// Runs after the lock is released and builds a fresh ColumnCollection on every call from
		// whatever the cached list holds, using ToArray with typeof(ColumnInfo) to produce the
		// element array the constructor receives.
		return new ColumnCollection(CachedColumnsSeptenary.ToArray(typeof(ColumnInfo)));
	}
    }
}
