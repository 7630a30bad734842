/*
 * Builds cached table metadata for a MIRORELSysContext. InitializeApiColumns fills a static name
 * array once, on first call only. CacheSchemaMetadata lists the tables and views of a catalog and
 * schema, keeps the entries whose type matches, and passes each one to CacheTableMetadata.
 * CacheTableMetadata puts the table name, a metadata file path, and the schema and catalog where
 * the connection supports them into a property table, then sends it through DoMIRORELCall.
 * Failures in listing or calling are logged, not thrown, so one bad table never stops the rest.
 */
using System;
using System.Linq;

using MelmeTro.Formatters;

using EvdeFen.Sql;

using MelmeTro.core.j2cs;


namespace MelmeTro.core
{
    internal partial class MIRORELSysContext : MIRORELContextBase
    {
        private static void InitializeApiColumns()
        {
            // The array is built only while null, so repeated calls keep the first result.
            if (aor == null)
            {
                aor = new string[]
                {
                    global::DataAccess.ReturnValueCommand.DecodeTableEntry(1079456130, 11, 2, 0L),
                    global::DataAccess.ReturnValueCommand.DecodeTableEntry(1079456138, 16, 2, 3L),
                    TDS.Core.TDS_Token.DecodeCachedString(typeof(TDS.Core.TDSDataItem), 5, 1094183596),
                    TDS.Core.TDS_Token.DecodeCachedString(typeof(global::DataAccess.KeyDeriver), 6, 1094172477),
                    TDS.Core.TDS_Token.DecodeCachedString(typeof(nsoftware.core.IRijndaelEvents), 0, 1094172500),
                    global::DataAccess.StringResolver.DecodeString(3L, null, 994152176, 4),
                    ConnectionOption.DecodeString(5, 1116028864, 1),
                    MIMEPart.Ⴃ(null, 7, 'Ë', 278969624),
                    global::DataAccess.DaemonDataSourceFactory.ResolveName('Å', 7, 1485132076, typeof(global::DataAccess.NodeFactory)),
                    global::DataAccess.ResponseParser.DecodeStringFromTable(5, 851964988, 'L'),
                    global::DataAccess.ResponseParser.DecodeStringFromTable(2, 851965934, 'P'),
                    global::DataAccess.ResponseParser.DecodeStringFromTable(1, 851965891, '¶'),
                    nsoftware.IPWorks.ECertMgr.Ⴍ(0, 1, 675252252),
                    MelmeTro.Formatters.toitalic.Ⴃ(991553330, '\u0099', 0),
                    global::DataAccess.ResponseParser.DecodeStringFromTable(2, 851935934, '¬'),
                    global::DataAccess.ResponseParser.DecodeStringAlternate(0, 333522180, 'Ä'),
                    global::DataAccess.ResponseParser.DecodeStringFromTable(2, 851935921, '¿'),
                    global::DataAccess.StringResolver.DecodeString(6L, null, 994152169, 0),
                };
            }
        }

        private void CacheTableMetadata(string catalog, string schema, string table)
        {
            string procedureName = global::DataAccess.ResponseParser.DecodeStringAlternate(1, 333524250, ':');
            // The table name is joined with a suffix to form the file name, which is later
            // combined with the connection's path.
            IComparable th = global::DataAccess.QueryPreparationStatement.ConcatenateValues<string, string>(table, global::DataAccess.StringResolver.DecodeString(9L, null, 994155819, 2), 580, 594);

            //Only if the script metadata path does not exist,
            //get the related metadata files from the linked catalog/schema
            try
            {
                // Metadata is cached only in the FROM_SCRIPTINFO mode. If reading the mode throws,
                // the exception is ignored and caching goes ahead as if the mode had matched.
                METADATA_RETREIVAL_MODE mode = MetadataUtil.GetMetaDataRetreivalMode(_dataConnection.ReadMIRORELPath(), GetScriptManager(), table);
                if (!mode.Equals(METADATA_RETREIVAL_MODE.FROM_SCRIPTINFO))
                {
                    return;
                }
            }
            catch (Exception)
            {
            }

            JavaHashtable p = new JavaHashtable();
            string fileKey = nsoftware.IPWorks.ECertMgr.Ⴍ(9, 2, 675256619);
            p.Put(MIMEPart.Ⴃ(null, 6, '*', 278969625), table);
            p.Put(fileKey, Utilities.PathCombine(_dataConnection.ReadMIRORELPath(), th as string));

            //Append provider connection property in properties
            if (_dataConnection.GetDbOptionAsBoolean(DbOptions.SupportsMultipleSchemas))
            {
                // An empty schema falls back to a value read from the connection properties, but
                // only on connections that support multiple schemas; otherwise no schema entry is
                // added at all.
                if (Utilities.IsNullOrEmpty(schema))
                {
                    schema = _dataConnection.GetConnectionProperty(MelmeTro.Formatters.toitalic.Ⴃ(991551876, 'Á', 4));
                }
                p.Put(global::DataAccess.ReturnValueCommand.DecodeTableEntry(1079457061, 14, 3, 7L), schema);
            }

            if (_dataConnection.GetDbOptionAsBoolean(DbOptions.SupportsMultipleCatalogs))
            {
                // Catalog follows the same rule as schema: it defaults from the connection when
                // empty and is sent only if multiple catalogs are supported.
                if (Utilities.IsNullOrEmpty(catalog))
                {
                    catalog = _dataConnection.GetConnectionProperty(global::DataAccess.DaemonDataSourceFactory.ResolveName('£', 6, 1485127843, typeof(global::DataAccess.SinkForwarder)));
                }
                p.Put(global::DataAccess.ResponseParser.DecodeStringAlternate(6, 333521038, '\u000C'), catalog);
            }

            try
            {
                // The procedure name is joined with a suffix to form the call target. Any failure
                // is logged with its message, so the caller's loop over tables goes on.
                DoMIRORELCall(null, null, 0, global::DataAccess.QueryPreparationStatement.ConcatenateValues<string, string>(procedureName, ConnectionOption.DecodeString(15, 1116032857, 6), 179, 165), p, 1, CALL_TYPE.CALL_TABLE_DATA);
            }
            catch (Exception e)
            {
                _dataConnection.Log(Utilities.GetExceptionMessage(e), 0);
            }
        }

        private void CacheSchemaMetadata(string catalog, string schema)
        {
            // Both arrays start empty, so if a listing call throws, its loop below just runs zero
            // times.
            TableInfo[] tablesInfo = new TableInfo[0];
            TableInfo[] viewsInfo = new TableInfo[0];
            try
            {
                global::DataAccess.ConnectionFlags listOptions = new global::DataAccess.ConnectionFlags()
                {
                    // The cache setting follows the ExpandCatalogSchemas option, which defaults to
                    // true, and encryption is turned off for the listing.
                    UseCache =
                     _dataConnection.GetDbOptionAsBoolean(DbOptions.ExpandCatalogSchemas, true),
                    UseEncryption = false
                };

                tablesInfo = _dataConnection.ListTableInfos(catalog, schema, null, listOptions);
                

            }
            catch (Exception ex)
            {
                _dataConnection.Log(ex, 0);
            }
            // Views are listed in their own try block, so a failure listing tables does not stop
            // views from being cached, and the reverse.
            try
            {
                global::DataAccess.ConnectionFlags listOptions = new global::DataAccess.ConnectionFlags()
                {
                    UseCache =
                    _dataConnection.GetDbOptionAsBoolean(DbOptions.ExpandCatalogSchemas, true),
                    UseEncryption = false
                };

                viewsInfo = _dataConnection.ListViews(catalog, schema, null, listOptions);
            }
            catch (Exception ex)
            {
                _dataConnection.Log(ex, 0);
            }
            for (var i = 0; i < tablesInfo.Length; i++)
            {
                TableInfo tableInfo = ((TableInfo[])tablesInfo)[i];
                // The table type is compared case-insensitively, and only matching tables are
                // cached; others returned by the listing are skipped.
                if (Utilities.EqualIgnoreCaseInvariant(global::DataAccess.ReturnValueCommand.DecodeTableEntry(1079459808, 16, 2, 6L), tableInfo.GetTableType()))
                {
                    CacheTableMetadata(tableInfo.GetCatalogName(), tableInfo.GetSchemaName(),
                        tableInfo.GetTableName());
                }
            }

            for (var i = 0; i < viewsInfo.Length; i++)
            {
                TableInfo viewInfo = ((TableInfo[])viewsInfo)[i];
                // The view listing is filtered by type in the same way before each view is cached.
                if (Utilities.EqualIgnoreCaseInvariant(global::DataAccess.ResponseParser.DecodeStringFromTable(5, 851964698, '¬'), viewInfo.GetTableType()))
                {
                    CacheTableMetadata(viewInfo.GetCatalogName(), viewInfo.GetSchemaName(),
                        viewInfo.GetTableName());
                }
            }
        }

    }
}
