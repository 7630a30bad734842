/*
 * Lists stored procedures as rows of a result set. BuildResultSet takes either every entry in
 * Schema or only the one named by TableName. For each entry it asks the data source for its
 * procedures, then for each procedure's parameters, and turns each procedure into an item through
 * CreateProcedureItem. A single ParameterDescriptionBuilder field carries the current procedure's
 * name and parameters into CreateProcedureItem, so it has to be set just before each call.
 * Exceptions from the data source are logged and skipped, so the listing goes on.
 */
using MelmeTro;
using MelmeTro.core;
using MelmeTro.core.j2cs;
using EvdeFen.Sql;
using System;

namespace DataAccess {
internal sealed class ProcedureListStatement : QueryResultBuilder {

	/// <summary>
	/// Reused for every procedure. Each loop pass overwrites its name and parameters, so its
	/// contents only describe the item being built at that moment.
	/// </summary>
	private readonly ParameterDescriptionBuilder descriptionBuilder = new ParameterDescriptionBuilder();

	/// <summary>
	/// Runs once for the type, before the first instance is created, so the resolver registration
	/// comes before any listing built here.
	/// </summary>
	static ProcedureListStatement() {
		QueryNormalizer2.RegisterResourceResolver();
	}

	public ProcedureListStatement(SqlQueryStatement select, DataSourceRegistry com, MetaInfo[] map) : base(select, com, map) {
	}

	public override IResultSet BuildResultSet() {
		object result = null;
		object spInfo = null;
		object paramsInfo = null;
		SpInfo[] array = null;
		int counter = 0;
		object procedures = new JavaArrayList<MIRORELItem>();
		object dbcom = Schema.Entries;
		// With TableName set, only the entry of that name is searched. If no entry matches, the
		// list stays empty and the result set has no rows.
		if (TableName != null) {
			dbcom = new JavaArrayList<DataSourceEntry>();
			object connectionWrapper = Schema.FindByName(TableName);
			if (connectionWrapper != null) {
				((JavaArrayList<DataSourceEntry>)dbcom).Add((DataSourceEntry)connectionWrapper);
			}
		}
		foreach (DataSourceEntry sp in (JavaArrayList<DataSourceEntry>)dbcom) {
			result = sp;
			// Reset for each entry, so that if GetProcedures throws, this entry adds zero
			// procedures instead of reusing the previous entry's array.
			array = new SpInfo[0];
			try {
				array = ((DataSourceEntry)result).DataSource.GetProcedures(null, null);
			} catch (Exception e) {
				if (Logger != null) {
					Logger.Log(0, LogCategory, Utilities.GetExceptionMessage(e));
				}
			}
			counter = 0;
			while (counter < array.Length) {
				spInfo = array[counter];
				// Same pattern as above: if the parameter lookup fails, the procedure is still
				// listed, with an empty parameter array.
				paramsInfo = new SpParameterInfo[0];
				try {
					paramsInfo = (result as DataSourceEntry).DataSource.GetProcedureParameters(null, null, (spInfo as SpInfo).GetProcedureName());
				} catch (Exception e) {
					if (Logger != null) {
						Logger.Log(0, LogCategory, Utilities.GetExceptionMessage(e));
					}
				}
				// Must be set before CreateProcedureItem, which reads the parameter description
				// from this builder.
				descriptionBuilder.SetProcedureName(((SpInfo)spInfo).GetProcedureName());
				descriptionBuilder.SetParameters((SpParameterInfo[])paramsInfo);
				((JavaArrayList<MIRORELItem>)procedures).Add(CreateProcedureItem((DataSourceEntry)result, (spInfo as SpInfo), descriptionBuilder));
				counter++;
			}
		}
		// Items keep the order of the schema entries and, within each entry, the order in which
		// GetProcedures returned them.
		IResultSet resd = new DaemonSysResultSet(ColumnInfos, (JavaArrayList<MIRORELItem>)procedures, TypeConverter);
		return resd;
	}

	/// <summary>
	/// Builds one row by filling an empty item with attributes whose keys come from lookup calls.
	/// The values include the entry's name, the procedure name under two keys, the builder's
	/// parameter description, the procedure's own description, the current UTC timestamp formatted
	/// two ways, and fixed looked-up values.
	/// </summary>
	private MIRORELItem CreateProcedureItem(DataSourceEntry dCon, SpInfo dInfo, ParameterDescriptionBuilder paramsInfo) {
		object eresd;	object item = MelmeTro.core.MelmeTroUtil.GetEmptyItem();
		(item as MIRORELItem).SetAttr(ResponseParser.DecodeStringFromTable(5, 851934296, 'É'), dCon.Name);
		(item as MIRORELItem).SetAttr(ResponseParser.DecodeStringFromTable(4, 851954566, ':'), dInfo.GetProcedureName());
		(item as MIRORELItem).SetAttr(TDS.Core.TDS_Token.DecodeCachedString(typeof(Community.CsharpSqlite.Sqlite3.sqlite3PrngType), 1, 1094170406), TDS.Core.TDS_Token.DecodeCachedString(typeof(execmodel.BaseValue.NegatedFloatOperations), 7, 1094168781));
		(item as MIRORELItem).SetAttr(ReturnValueCommand.DecodeTableEntry(1079445597, 22, 4, 2L), dInfo.GetProcedureName());
		(item as MIRORELItem).SetAttr(MelmeTro.Formatters.toitalic.Ⴃ(991538225, '@', 3), MelmeTro.core.ConnectionOption.DecodeString(11, 1116027737, 0));
		(item as MIRORELItem).SetAttr(TDS.Core.TDS_Token.DecodeCachedString(typeof(nsoftware.Sys.Internal.Public.RasBase), 1, 1094136369), DaemonDataSourceFactory.ResolveName('õ', 5, 1485164038, typeof(DoneToken)));
		(item as MIRORELItem).SetAttr(MelmeTro.Formatters.toitalic.Ⴃ(991494528, 'è', 7), MelmeTro.core.MIMEPart.Ⴃ(null, 5, 'C', 278973614));
		(item as MIRORELItem).SetAttr(StringResolver.DecodeString(5L, null, 994085131, 0), ReturnValueCommand.DecodeTableEntry(1079433035, 20, 1, 11L));
		(item as MIRORELItem).SetAttr(ResponseParser.DecodeStringAlternate(0, 333553712, 'E'), paramsInfo.BuildDescription());
		(item as MIRORELItem).SetAttr(StringResolver.DecodeString(8L, null, 994171254, 1), StringResolver.DecodeString(5L, null, 994085176, 3));
		(item as MIRORELItem).SetAttr(ResponseParser.DecodeStringFromTable(8, 851934288, 'H'), ResponseParser.DecodeStringAlternate(2, 333553727, 'N'));
		(item as MIRORELItem).SetAttr(ReturnValueCommand.DecodeTableEntry(1079433140, 7, 2, 13L), QueryResultBuilder.UtcTimestamp.ToString(TDS.Core.TDS_Token.DecodeCachedString(typeof(Community.CsharpSqlite.Sqlite3.YYMINORTYPE._yy215), 1, 1094168348)));
		(item as MIRORELItem).SetAttr(TDS.Core.TDS_Token.DecodeCachedString(typeof(EvdeFen.Sql.IDataStatement), 0, 1094136358), QueryResultBuilder.UtcTimestamp.ToString(TDS.Core.TDS_Token.DecodeCachedString(typeof(ReplicationTable), 7, 1094168346)));
		(item as MIRORELItem).SetAttr(MelmeTro.Formatters.toitalic.Ⴃ(991494564, '&', 1), ResponseParser.DecodeStringAlternate(1, 333513043, '\u0083'));
		(item as MIRORELItem).SetAttr(StringResolver.DecodeString(8L, null, 994085165, 7), StringResolver.DecodeString(10L, null, 994085180, 7));
		(item as MIRORELItem).SetAttr(ReturnValueCommand.DecodeTableEntry(1079432729, 9, 1, 2L), nsoftware.IPWorks.ECertMgr.Ⴍ(3, 7, 675244116));
		(item as MIRORELItem).SetAttr(MelmeTro.core.MIMEPart.Ⴃ(null, 2, '\u0088', 278926597), dInfo.GetDescription());
		(item as MIRORELItem).SetAttr(ReturnValueCommand.DecodeTableEntry(1079432763, 13, 3, 15L), MelmeTro.core.ConnectionOption.DecodeString(14, 1116041455, 8));
		(item as MIRORELItem).SetAttr(MelmeTro.core.ConnectionOption.DecodeString(13, 1116065459, 6), MelmeTro.core.MIMEPart.Ⴃ(null, 7, '\u0085', 278945279));
		(item as MIRORELItem).SetAttr(TDS.Core.TDS_Token.DecodeCachedString(typeof(TraceDaemonLogger), 2, 1094136785), MelmeTro.core.MIMEPart.Ⴃ(null, 5, '\u0007', 278945277));
		eresd = item as MIRORELItem;
		return (MIRORELItem)eresd;
	}
}}
