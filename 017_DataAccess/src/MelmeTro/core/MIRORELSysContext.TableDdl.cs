/*
 * Runs DROP TABLE and ALTER TABLE statements by packing the parsed statement's details into a
 * hashtable of parameters and handing it, with a named script, to DoMIRORELCall. Both execute
 * methods first require that script to exist as a file under the connection's MIROREL path or as a
 * built-in resource. When the connection's capability check fails, they also check an attribute
 * from the script's info and confirm that the target table exists. For ALTER, FillColumnMetadata
 * adds column details, and CopyAttributes turns an item's non-null attributes into a new
 * hashtable.
 */
namespace MelmeTro.core
{
	using System;
	using System.Security.AccessControl;
	using j2cs;

	internal partial class MIRORELSysContext : MIRORELContextBase
	{
		private CBaseResultSet ExecuteDropTable(EvdeFen.Sql.SQLQuery query)
		{
			var parser = query.GetQuery() as EvdeFen.Sql.SqlParser;
			String scriptName = ConnectionOption.DecodeString(10, 1116034430, 8);

			//the script must exist on disk or be built in
			if (!new MelmeTro.core.j2cs.JavaFile(Utilities.PathCombine(_dataConnection.ReadMIRORELPath(), scriptName)).Exists() && !GetScriptManager().HasResource(scriptName))
			{
				// A null result means no script was found, so no parameters are built and no call
				// is made.
				return null;
			}

			var drop = parser.GetDrop() as EvdeFen.Sql.SqlDropStatement;
			MelmeTro.core.j2cs.JavaHashtable para = new MelmeTro.core.j2cs.JavaHashtable();
			// Two entries go into the parameters: the target table name and the original statement
			// text.
			para.Put(global::DataAccess.ResponseParser.DecodeStringAlternate(4, 333521334, 'Ã'), drop.GetTableName());
			para.Put(TDS.Core.TDS_Token.DecodeCachedString(typeof(MemoryTable), 6, 1094175987), parser.GetOriginal());

			// The attribute and table-existence checks run only when the connection reports that
			// it lacks this capability. Otherwise the call goes straight to the script.
			if (!_dataConnection.SqlCap(nsoftware.IPWorks.ECertMgr.Ⴍ(2, 8, 675275553)))
			{
				// The script's info is read with GetInfo, and its first item holds the attributes
				// checked below.
				var currentAttributes = (MIRORELItem)GetInfo(scriptName, true).Get(0);
				object dropFlag = currentAttributes.GetAttr(MelmeTro.Formatters.toitalic.Ⴃ(991527961, 'Æ', 0));
				// The drop is rejected unless the attribute is a string and its converted form
				// contains the expected value. A missing or non-string attribute also throws.
				if (!(dropFlag is string) || !EvdeFen.Functions.ACOS.Contains<String, String>(global::DataAccess.StringConverter2.ToLowerOrFullPath<String>(dropFlag as string, '\u0007', '\u001D'), global::DataAccess.StringResolver.DecodeString(3L, null, 994164087, 4), '\u00AD', 217))
				{
					throw CoreProviderExceptions.Exception(nsoftware.IPWorks.ECertMgr.Ⴍ(9, 0, 675257360), global::DataAccess.StringResolver.DecodeString(3L, null, 994174985, 2));
				}

				var table = drop.GetTable() as EvdeFen.Sql.SqlTable;
				var tc = _dataConnection.GetTableCollection(table.GetCatalog(), table.GetSchema(), table.GetName());
				// A count of zero means no table matches the catalog, schema and name. With IF
				// EXISTS the statement quietly returns an empty result instead of raising an
				// error.
				if (tc.GetCount() <= 0)
				{
					if (drop.GetDropIfExist())
					{
						return new EmptyResultSet();
					}
					//raise error
					throw CoreProviderExceptions.Exception(nsoftware.IPWorks.ECertMgr.Ⴍ(11, 1, 675257361), TDS.Core.TDS_Token.DecodeCachedString(typeof(global::DataAccess.SslSettings), 5, 1094174855), drop.GetTableName());
				}
			}

			// The statement is wrapped in a new SQLQuery around the same parser. Whatever the call
			// produces, this method reports an update count of 0.
			this.DoMIRORELCall(new EvdeFen.Sql.SQLQuery(parser, 1, null, null), null, 0, scriptName, para, 3, CALL_TYPE.CALL_TABLE_DATA);
			return new UpdateResultSet(0);
		}

		private CBaseResultSet ExecuteAlterTable(EvdeFen.Sql.SQLQuery query)
		{
			var parser = query.GetQuery() as EvdeFen.Sql.SqlParser;
			String scriptName = ConnectionOption.DecodeString(12, 1116034430, 8);

			//the script must exist on disk or be built in
			if (!new MelmeTro.core.j2cs.JavaFile(Utilities.PathCombine(_dataConnection.ReadMIRORELPath(), scriptName)).Exists() && !GetScriptManager().HasResource(scriptName))
			{
				return null;
			}

			var alter = parser.GetAlterTable() as EvdeFen.Sql.SqlAlterTableStatement;
			MelmeTro.core.j2cs.JavaHashtable para = new MelmeTro.core.j2cs.JavaHashtable();
			para.Put(global::DataAccess.ResponseParser.DecodeStringAlternate(7, 333521333, 'F'), alter.GetTableName());
			para.Put(TDS.Core.TDS_Token.DecodeCachedString(typeof(global::DataAccess.AppException), 8, 1094175997), parser.GetOriginal());

			var alterAction = alter.GetAlterTableAction() as EvdeFen.Sql.AlterTableAction;
			// Only these three options add an extra entry. Any other option adds nothing here and
			// still goes on to the column metadata.
			switch (alterAction.GetAlterOption())
			{
				case EvdeFen.Sql.SqlAlterOptions.ADD_COLUMN:
					para.Put(ConnectionOption.DecodeString(4, 1116034401, 0), global::DataAccess.ReturnValueCommand.DecodeTableEntry(1079471540, 13, 1, 0L));
					break;
				case EvdeFen.Sql.SqlAlterOptions.ALTER_COLUMN:
					para.Put(ConnectionOption.DecodeString(5, 1116034400, 1), ConnectionOption.DecodeString(12, 1116034454, 5));
					break;
				case EvdeFen.Sql.SqlAlterOptions.DROP_COLUMN:
					para.Put(ConnectionOption.DecodeString(15, 1116034402, 3), global::DataAccess.ReturnValueCommand.DecodeTableEntry(1079471521, 0, 3, 15L));
					break;
			}
			// The column definitions from the alter action go into the same parameter table. The
			// flag passed is true only for DROP_COLUMN.
			FillColumnMetadata(para, alterAction.GetColumnDefinitions(), alterAction.GetAlterOption() == EvdeFen.Sql.SqlAlterOptions.DROP_COLUMN);

			if (!_dataConnection.SqlCap(MIMEPart.Ⴃ(null, 1, 'A', 278974058)))
			{
				var currentAttributes = (MIRORELItem)GetInfo(scriptName, true).Get(0);
				// This mirrors the DROP check but reads a different attribute and expects a
				// different value.
				object alterFlag = currentAttributes.GetAttr(MelmeTro.Formatters.toitalic.Ⴃ(991527966, '\u001F', 7));
				if (!(alterFlag is string) || !EvdeFen.Functions.ACOS.Contains<String, String>(global::DataAccess.StringConverter2.ToLowerOrFullPath<String>(alterFlag as string, 'Ǉ', 'ǝ'), nsoftware.IPWorks.ECertMgr.Ⴍ(11, 0, 675275600), '˙', 685))
				{
					throw CoreProviderExceptions.Exception(nsoftware.IPWorks.ECertMgr.Ⴍ(9, 2, 675257362), global::DataAccess.ResponseParser.DecodeStringFromTable(5, 851963856, 'Ø'));
				}

				var table = alter.GetTable() as EvdeFen.Sql.SqlTable;
				var tc = _dataConnection.GetTableCollection(table.GetCatalog(), table.GetSchema(), table.GetName());
				if (tc.GetCount() <= 0)
				{
					if (alter.HasIfExists())
					{
						return new EmptyResultSet();
					}
					//raise error
					throw CoreProviderExceptions.Exception(nsoftware.IPWorks.ECertMgr.Ⴍ(15, 0, 675257360), TDS.Core.TDS_Token.DecodeCachedString(typeof(nsoftware.core.IWebsocketEvents), 8, 1094174858), alter.GetTableName());
				}
			}

			// Column metadata is already in the parameters when this call is made, because
			// FillColumnMetadata ran before the capability check.
			this.DoMIRORELCall(new EvdeFen.Sql.SQLQuery(parser, 1, null, null), null, 0, scriptName, para, 2, CALL_TYPE.CALL_TABLE_DATA);
			return new UpdateResultSet(0);
		}

		/// <summary>
		/// If the column collection is null, no column keys are added at all. If it is empty, all
		/// nine keys are still added, each with an empty list.
		/// </summary>
		private static void FillColumnMetadata(MelmeTro.core.j2cs.JavaHashtable header, EvdeFen.Sql.SqlCollection<EvdeFen.Sql.SqlColumnDefinition> column, bool isTableAlter)
		{
			if (column == null)
			{
				return;
			}

			// The nine lists are filled in parallel, one entry per column in collection order, so
			// index i in every list describes the same column. For example, with columns (id, key,
			// not nullable) and (name), each list gets two entries and index 0 is always id.
			object colNames = new MelmeTro.core.j2cs.JavaArrayList<string>();
			object colTypes = new MelmeTro.core.j2cs.JavaArrayList<string>();
			object colProvTypes = new MelmeTro.core.j2cs.JavaArrayList<string>();
			object keyflags = new MelmeTro.core.j2cs.JavaArrayList<string>();
			object colSize = new MelmeTro.core.j2cs.JavaArrayList<string>();
			object colScale = new MelmeTro.core.j2cs.JavaArrayList<string>();
			object colNullable = new MelmeTro.core.j2cs.JavaArrayList<string>();
			object colDefaultValue = new MelmeTro.core.j2cs.JavaArrayList<string>();
			object colAutoIncrement = new MelmeTro.core.j2cs.JavaArrayList<string>();

			foreach (EvdeFen.Sql.SqlColumnDefinition columnDef in column)
			{
				(colNames as MelmeTro.core.j2cs.JavaArrayList<string>).Add((columnDef as EvdeFen.Sql.SqlColumnDefinition).ColumnName);
				(colTypes as MelmeTro.core.j2cs.JavaArrayList<string>).Add(columnDef.DataType);
				(colProvTypes as MelmeTro.core.j2cs.JavaArrayList<string>).Add(columnDef.ProviderDataType);
				(keyflags as MelmeTro.core.j2cs.JavaArrayList<string>).Add(columnDef.IsKey ? global::DataAccess.ReturnValueCommand.DecodeTableEntry(1079452927, 8, 6, 13L) : TDS.Core.TDS_Token.DecodeCachedString(typeof(ResultSetCacheRow), 3, 1094166848));
				(colSize as MelmeTro.core.j2cs.JavaArrayList<string>).Add(columnDef.ColumnSize);
				(colScale as MelmeTro.core.j2cs.JavaArrayList<string>).Add(columnDef.Scale);
				(colNullable as MelmeTro.core.j2cs.JavaArrayList<string>).Add((columnDef as EvdeFen.Sql.SqlColumnDefinition).IsNullable ? global::DataAccess.ReturnValueCommand.DecodeTableEntry(1079452924, 1, 5, 9L) : TDS.Core.TDS_Token.DecodeCachedString(typeof(ICustomizedCapabilities), 8, 1094166859));
				(colDefaultValue as MelmeTro.core.j2cs.JavaArrayList<string>).Add(columnDef.DefaultValue);
				(colAutoIncrement as MelmeTro.core.j2cs.JavaArrayList<string>).Add((columnDef as EvdeFen.Sql.SqlColumnDefinition).AutoIncrement);
			}
			// Each list is stored under its own key. A later Put with the same key would replace
			// the earlier list.
			header.Put(nsoftware.IPWorks.ECertMgr.Ⴍ(4, 6, 675263687), colNames as MelmeTro.core.j2cs.JavaArrayList<string>);
			header.Put(MIMEPart.Ⴃ(null, 8, '[', 278974059), colTypes as MelmeTro.core.j2cs.JavaArrayList<string>);
			header.Put(global::DataAccess.ResponseParser.DecodeStringAlternate(7, 333530497, 'å'), colProvTypes as MelmeTro.core.j2cs.JavaArrayList<string>);
			header.Put(TDS.Core.TDS_Token.DecodeCachedString(typeof(global::DataAccess.PathStruct), 2, 1094183506), keyflags as MelmeTro.core.j2cs.JavaArrayList<string>);

			header.Put(global::DataAccess.ResponseParser.DecodeStringAlternate(6, 333523505, '\u009A'), colSize as MelmeTro.core.j2cs.JavaArrayList<string>);
			header.Put(global::DataAccess.StringResolver.DecodeString(11L, null, 994152175, 6), colScale as MelmeTro.core.j2cs.JavaArrayList<string>);
			header.Put(ConnectionOption.DecodeString(11, 1116026094, 8), colNullable as MelmeTro.core.j2cs.JavaArrayList<string>);
			header.Put(global::DataAccess.ResponseParser.DecodeStringFromTable(2, 851935828, '<'), colDefaultValue as MelmeTro.core.j2cs.JavaArrayList<string>);
			header.Put(global::DataAccess.DaemonDataSourceFactory.ResolveName('i', 5, 1485120469, typeof(global::DataAccess.ConnectionSettings7)), colAutoIncrement as MelmeTro.core.j2cs.JavaArrayList<string>);
		}

		/// <summary>
		/// Each listed attribute whose value is not null is copied into a new hashtable. Attributes
		/// with a null value are left out, so the result can have fewer keys than ListAttrs
		/// returns.
		/// </summary>
		private static MelmeTro.core.j2cs.JavaHashtable CopyAttributes(MIRORELItem jitem)
		{
			var @params = new MelmeTro.core.j2cs.JavaHashtable();

			var keys = jitem.ListAttrs();
			// ListAttrs is cast to a string array, so a result of any other type would throw here.
			for (int i = 0; i < (keys as string[]).Length; i++)
			{
				String key = ((string[])keys)[i];
				if (jitem.GetAttr(key, 0) != null)
				{
					@params.Put(key, jitem.GetAttr(key, 0));
				}
			}
			return @params as MelmeTro.core.j2cs.JavaHashtable;
		}
	}
}
