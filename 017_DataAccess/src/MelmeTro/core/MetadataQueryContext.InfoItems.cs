/*
 * Builds the name/value items that describe what a database connection and the provider
 * configuration support, each item made by CreateItemWithAttr or CreateNamedItem. BuildDbInfoItems
 * mixes values read from the _db options, fixed defaults, results of IsSqlCapable checks and a
 * walk of the connection's data-access chain done by HasExecModelInChain. BuildConfigInfoItems
 * uses no connection: it turns every configured DbOptions value into text. Both methods return a
 * new list on each call.
 */
using EvdeFen.Sql;
using DataAccess;
using MelmeTro.core.j2cs;
using System;
using System.Linq;
using TDS.Core;

namespace MelmeTro.core
{
	internal partial class MetadataQueryContext : ProxyIDataAccess, IQueryEvaluation
    {
		/// <summary>
		/// Items are added in a fixed order, one per server property. Properties that no capability
		/// check enables fall back to literal defaults such as "False", so most keys appear even
		/// when the server lacks the feature.
		/// </summary>
		private JavaArrayList<MIRORELItem> BuildDbInfoItems(EvdeFenConnection connection)
		{
			JavaArrayList<MIRORELItem> items = new JavaArrayList<MIRORELItem>();
			// Starts with a default value, which is replaced only when the capability check below
			// passes.
			String os = ResponseParser.DecodeStringAlternate(1, 333513043, '\b');
			if (IsSqlCapable(nsoftware.IPWorks.ECertMgr.DecodeString(2, 5, 675254749)))
			{
				os = TDS_Token.DecodeCachedString(typeof(ConnectionConfig3), 2, 1094182969);
			}
			items.Add(CreateItemWithAttr("Value.Server.OS", os));

			// The value is "1" when the capability check passes and "10000" otherwise.
			items.Add(CreateItemWithAttr(nsoftware.IPWorks.ECertMgr.DecodeString(8, 3, 675251158), IsSqlCapable(TDS_Token.DecodeCachedString(typeof(SQLBrokerConfig), 6, 1094173980)) ? "1" : "10000"));
			// The second argument is the default passed for a missing option, so the open and
			// close quote items fall back to square brackets.
			items.Add(CreateItemWithAttr("Value.Server.QuoteChar", _db.GetDbOptionAsString(EvdeFen.Sql.DbOptions.IdentifierOpenQuote, "[")));
			items.Add(CreateItemWithAttr("Value.Server.ClosingQuoteChar", _db.GetDbOptionAsString(EvdeFen.Sql.DbOptions.IdentifierCloseQuote, "]")));

			// Joins the catalog names, putting the separator before a name only once the buffer
			// already holds text. For example, the names {"a", "b"} give a, then the separator,
			// then b. A null result, or one that is not a String[], appends nothing.
			ByteBuffer catalogs = new ByteBuffer();
			String[] catalogNames = GetCatalogNames() as String[];
			if (catalogNames != null)
			{
				for (var i = 0; i < catalogNames.Length; i++)
				{
					if (catalogs.Length > 0)
					{
						catalogs.Append(ResponseParser.DecodeStringAlternate(7, 333517657, 'ü'));
					}
					catalogs.Append(catalogNames[i]);
				}
			}
			items.Add(CreateItemWithAttr(DaemonDataSourceFactory.ResolveName('V', 1, 1485120363, typeof(EvdeFen.Functions.REPLACE)), catalogs.ToString()));

			// Stays "False" unless the first check passes. The second check then picks one of two
			// values, and the third check appends a suffix to that choice.
			String like = "False";
			if (IsSqlCapable(nsoftware.IPWorks.ECertMgr.DecodeString(0, 6, 675254776)))
			{
				like = IsSqlCapable(MelmeTro.Formatters.toitalic.DecodeString(991528321, 'V', 4))
					? ConnectionOption.DecodeString(10, 1116034198, 1)
					: StringResolver.DecodeString(10L, null, 994179782, 4);
				if (IsSqlCapable(ConnectionOption.DecodeString(8, 1116034193, 8)))
				{
					like = like + ReturnValueCommand.DecodeTableEntry(1079471307, 23, 2, 12L);
				}
			}
			items.Add(CreateItemWithAttr("Value.Server.SupportLike", like));

			// Each later check that passes overwrites the earlier value, so when both pass, the
			// second override wins.
			String optionValue = ResponseParser.DecodeStringAlternate(0, 333513042, '\u0097');
			if (IsSqlCapable(ConnectionOption.DecodeString(8, 1116030082, 4)))
			{
				optionValue = MelmeTro.Formatters.toitalic.DecodeString(991528360, '=', 1);
			}
			if (IsSqlCapable(ResponseParser.DecodeStringFromTable(6, 851942583, '~')))
			{
				optionValue = MelmeTro.Formatters.toitalic.DecodeString(991528378, '[', 8);
			}
			// The chosen value is used only when one of these two checks passes. Otherwise the
			// item is "False".
			items.Add(CreateItemWithAttr(ResponseParser.DecodeStringAlternate(2, 333529718, '\u009A'), IsSqlCapable(ConnectionOption.DecodeString(14, 1116030082, 4))
				|| IsSqlCapable(ResponseParser.DecodeStringFromTable(7, 851942582, 'Õ')) ? optionValue : "False"));
			items.Add(CreateItemWithAttr(ReturnValueCommand.DecodeTableEntry(1079471343, 3, 8, 14L), IsSqlCapable(ConnectionOption.DecodeString(8, 1116030087, 1))
				|| IsSqlCapable(ResponseParser.DecodeStringFromTable(5, 851942580, 'ú')) ? "True" : "False"));

			// Same pattern as optionValue: a default, then two overrides where the last passing
			// check wins.
			String extraValue = ResponseParser.DecodeStringAlternate(7, 333513045, '\u0002');
			if (IsSqlCapable(TDS_Token.DecodeCachedString(typeof(nsoftware.core.IJsonpEvents), 6, 1094173972)))
			{
				extraValue = ResponseParser.DecodeStringFromTable(4, 851942500, '!');
			}
			if (IsSqlCapable(DaemonDataSourceFactory.ResolveName('3', 8, 1485120321, typeof(SemiAntiJoinNormalizer))))
			{
				extraValue = ResponseParser.DecodeStringFromTable(7, 851942412, '5');
			}
			items.Add(CreateItemWithAttr(TDS_Token.DecodeCachedString(typeof(nsoftware.IPWorks.ECalDAV), 0, 1094183389), IsSqlCapable(TDS_Token.DecodeCachedString(typeof(OpmlEventForwarder), 3, 1094173969))
				|| IsSqlCapable(DaemonDataSourceFactory.ResolveName('Ù', 3, 1485120330, typeof(SubQueryCriteriaNormalizer))) ? extraValue : "False"));

			items.Add(CreateItemWithAttr("Value.Server.StringFunctions", JoinUpperSegments(_db.GetDbOptionAsString (EvdeFen.Sql.DbOptions.StringFunctions))));
			items.Add(CreateItemWithAttr("Value.Server.NumericFunctions", ExpandUpperSegments(_db.GetDbOptionAsString (EvdeFen.Sql.DbOptions.NumericFunctions))));
			items.Add(CreateItemWithAttr("Value.Server.TimeDateFunctions", NormalizeUpperSegments(_db.GetDbOptionAsString(EvdeFen.Sql.DbOptions.TimeDateFunctions))));
			// These three options default to null, so a missing option gives an item with a null
			// value.
			items.Add(CreateItemWithAttr("Value.Server.DB.ReplSkipTables", _db.GetDbOptionAsString(EvdeFen.Sql.DbOptions.ReplicationSkipTables, null)));
			items.Add(CreateItemWithAttr("Value.Server.DB.ReplTimeCheckCols", _db.GetDbOptionAsString(EvdeFen.Sql.DbOptions.ReplicationTimeCheckColumns, null)));
			items.Add(CreateItemWithAttr("Value.Server.IdentifierPattern", _db.GetDbOptionAsString(EvdeFen.Sql.DbOptions.IdentifierPattern, null)));

			items.Add(CreateItemWithAttr("Value.Server.DB.SupportTransaction", _db.GetDbOptionAsBoolean(EvdeFen.Sql.DbOptions.SupportTransaction, false) ? "True" : "False"));
			// The dialect item is emitted only when the option is non-null and is not a Dialect
			// instance. The value is then cast to String.
			var dialect = _db.GetDbOptionAsObject(EvdeFen.Sql.DbOptions.Dialect);
			if (dialect != null && !(dialect is EvdeFen.Sql.Dialect)) {
				items.Add(CreateItemWithAttr("Value.Server.Dialect.Dialect", (String)dialect));
			}
			items.Add(CreateItemWithAttr("Value.Server.Dialect.KeyProperties", _db.GetDbOptionAsString(EvdeFen.Sql.DbOptions.KeyProperties, null)));
			items.Add(CreateItemWithAttr("Value.Server.Dialect.SupportMultipleSchemas", _db.GetDbOptionAsBoolean(EvdeFen.Sql.DbOptions.SupportsMultipleSchemas, false) ? "True" : "False"));
			items.Add(CreateItemWithAttr("Value.Server.Dialect.SupportMultipleCatalogs", _db.GetDbOptionAsBoolean(EvdeFen.Sql.DbOptions.SupportsMultipleCatalogs, false) ? "True" : "False"));

			items.Add(CreateItemWithAttr("CAPABILITY.DB.QUERYPROCEDURE", ProviderConstants.ResolveName(ResponseParser.DecodeStringAlternate(7, 333528663, 'O'))));

			items.Add(CreateItemWithAttr("CAPABILITY.DB.TABLELOCALE", ProviderConstants.ResolveName(nsoftware.IPWorks.ECertMgr.DecodeString(15, 1, 675275820))));

			// "True" when an ExecModel appears anywhere in the connection's data-access chain.
			items.Add(CreateItemWithAttr("Value.Server.UsePool", HasExecModelInChain(connection) ? "True" : "False"));
			// "True" when any one of the three caching flags is set.
			items.Add(CreateItemWithAttr("Value.Server.IdentityCacheCapability", _db.SqlCap("DisableCaching") || _db.SqlCap("DisableCachingByteArray") || _db.SqlCap("DisableCachingByteArrayInterfaces") ? "True" : "False"));
			items.Add(CreateItemWithAttr("Value.Server.ServerB64 Encode", GetDefaultName()));
			items.Add(CreateItemWithAttr("Value.Server.ImagePath", (string)_db.GetDbOption(EvdeFen.Sql.DbOptions.PreferredCacheOptions)));
			// This flag is read from the shared ProviderOptions.Configurations rather than from
			// _db.
			items.Add(CreateItemWithAttr("Value.Server.UseAdvQuery", ProviderOptions.Configurations.GetConfigAsBoolean(EvdeFen.Sql.DbOptions.EnableEFAdvancedQuery, false) ? "True" : "False"));

			return items;
		}

        /// <summary>
        /// Goes through every value of the DbOptions enum and skips options whose configured value
        /// is null. Only String, String[], bool and int values produce items, and any other type is
        /// dropped without error. Each item is named after the enum member.
        /// </summary>
        private static JavaArrayList<MIRORELItem> BuildConfigInfoItems()
        {
            JavaArrayList<MIRORELItem> items = new JavaArrayList<MIRORELItem>();

            EvdeFen.Sql.DbOptions[] typeValues = (DbOptions[])Enum.GetValues(typeof(DbOptions));
            foreach (EvdeFen.Sql.DbOptions type in typeValues)
            {
                Object value = ProviderOptions.Configurations.GetConfigAsObject(type);
                if (value == null)
                {
                    continue;
                }
                else if (value is String)
                {
                    items.Add(CreateNamedItem(Enum.GetName(typeof(EvdeFen.Sql.DbOptions), type), (String)value));
                }
                else if (value is String[])
                {
                    // Array elements are joined with bare commas and nothing is escaped. For
                    // example, {"a", "b"} becomes "a,b".
                    ByteBuffer builder = new ByteBuffer();
                    String[] arr = (String[])value;
                    for (var i = 0; i < arr.Length; i++)
                    {
                        if (i != 0)
                        {
                            builder.Append(",");
                        }
                        builder.Append(arr[i]);
                    }
                    items.Add(CreateNamedItem(Enum.GetName(typeof(EvdeFen.Sql.DbOptions), type), builder.ToString()));
                }
                else if (value is bool)
                {
                    // bool.ToString yields "True" or "False", matching the literals used in
                    // BuildDbInfoItems.
                    items.Add(CreateNamedItem(Enum.GetName(typeof(EvdeFen.Sql.DbOptions), type), ((bool)value).ToString()));
                } else if (value is int) {
					items.Add(CreateNamedItem(Enum.GetName(typeof(EvdeFen.Sql.DbOptions), type), ((int)value).ToString()));
                }
            }
            return items;
        }

        /// <summary>
        /// Walks the chain from GetDataContextChain through GetNext. The result stays true once any
        /// link is an ExecModel, but the walk still runs to the end.
        /// </summary>
        private static bool HasExecModelInChain(EvdeFenConnection connection)
        {
            bool hasCap = false;
            IDataAccess next = connection.GetDataContextChain();
            // The is-test is false for null, so a null link ends the walk.
            while (next is IDataAccess)
            {
                if (next is execmodel.ExecModel)
                {
                    hasCap = true;
                }

                try
                {
                    next = next.GetNext();
                }
                catch (Exception e)
                {
                    // An exception from GetNext stops the walk and keeps the result found so far,
                    // so a broken chain still returns normally.
                    break;
                }
            }
            return hasCap;
		}

		/// <summary>
		/// These fields are static, so one value is shared by every MetadataQueryContext instance.
		/// </summary>
		private static JavaArrayList<ColumnInfo> cachedColumns;
        private static JavaArrayList<ColumnInfo> CachedColumnsDenary;
    }
}
