/*
 * Reads table and column metadata by running a metadata script through DoMIRORELCall and turning
 * the returned items into ColumnInfo or TableInfo arrays. Both methods build the script path under
 * the connection's MIRORELPath. They return null when neither that file nor a script-manager
 * resource of that name exists. Only the non-null catalog, schema and table filters are passed as
 * named parameters. A MIRORELException from the call is either rethrown unchanged or wrapped by
 * CoreProviderExceptions, depending on the CaseSensitive option and the exception code.
 */
using System;
using System.Collections;
using EvdeFen.Sql;
using MelmeTro.core.j2cs;

namespace MelmeTro.core {
  internal partial class MIRORELSysContext : MIRORELContextBase {
    private EvdeFen.Sql.ColumnInfo[] GetColumns(string catalog, string schema, string table){
      JavaArrayList<MIRORELItem> res = new JavaArrayList<MIRORELItem>();
      String scriptName = MelmeTro.Formatters.toitalic.DecodeString(991530088, '"', 2);
      String filename = null;
      // The check passes if either the file on disk or a script-manager resource exists; filename
      // is built from the path even when only the resource exists.
      if(!Utilities.IsExists(Utilities.PathCombine(_dataConnection.GetMIRORELPath(), scriptName)) && !GetScriptManager().HasResource(scriptName))
        return null;

      filename = Utilities.PathCombine(_dataConnection.GetMIRORELPath(), scriptName);

      JavaHashtable parms = new JavaHashtable();

      if(table != null)
        parms.Put(MIMEPart.DecodeString(null, 5, 'U', 278969626), table);

      if(catalog != null)
        parms.Put(global::DataAccess.ResponseParser.DecodeStringAlternate(7, 333521039, '}'), catalog);

      if(schema != null)
        parms.Put(global::DataAccess.ReturnValueCommand.DecodeTableEntry(1079457070, 24, 8, 14L), schema);

      // When the connection is offline no call is made, so res stays the empty list created above
      // and BuildColumnInfos receives no items.
      if(!_dataConnection.GetOffline()) {
        try {
          res = DoMIRORELCall(null, null, 0, filename, parms, 0, CALL_TYPE.CALL_TABLE_META);
        } catch(MIRORELException ex) {
          // The exception is rethrown as is only when CaseSensitive is on and its code equals the
          // decoded value ignoring case; otherwise it is wrapped with its message joined to a
          // decoded suffix and the protocol name as an argument.
          if( _dataConnection.GetDbOptionAsBoolean(DbOptions.CaseSensitive, false) == false || Utilities.EqualIgnoreCase(global::DataAccess.ResponseParser.DecodeStringFromTable(4, 851953194, 'Ã'), ex.GetCode())==false){
            throw CoreProviderExceptions.Exception(ex.GetCode(), global::DataAccess.QueryPreparationStatement.ConcatenateValues<string, string>(ex.GetMessage(), global::DataAccess.ResponseParser.DecodeStringAlternate(4, 333530483, '\u0003'), 776, 798), ex, new object[] { global::DataAccess.ProviderConstants.ProtocolName });
          }
          else
            throw;
        }
      }

      return BuildColumnInfos(table, res, true);
    }

    /// <summary>
    /// When tables is non-null it acts as a whitelist on each item's filter-name attribute, and
    /// items with an empty or unlisted value are dropped.
    /// </summary>
    private EvdeFen.Sql.TableInfo[] GetTables(string catalog, string schema, string table, string[] tables){
      JavaArrayList<MIRORELItem> tableMap = null;
      String scriptName = ConnectionOption.DecodeString(2, 1116034422, 0);
      String filename = null;

      if(!Utilities.IsExists(Utilities.PathCombine(_dataConnection.GetMIRORELPath(), scriptName)) && !GetScriptManager().HasResource(scriptName))
        return null;

      filename = Utilities.PathCombine(_dataConnection.GetMIRORELPath(), scriptName);

      JavaHashtable parms = new JavaHashtable();

      if(catalog != null)
        parms.Put(global::DataAccess.ResponseParser.DecodeStringAlternate(8, 333521024, '0'), catalog);

      if(schema != null)
        parms.Put(global::DataAccess.ReturnValueCommand.DecodeTableEntry(1079457063, 5, 1, 6L), schema);

      if(table != null)
        parms.Put(MIMEPart.DecodeString(null, 0, 'n', 278969631), table);

      JavaArrayList<EvdeFen.Sql.TableInfo> tableInfos = new JavaArrayList<EvdeFen.Sql.TableInfo>();

      // Unlike GetColumns, this call runs whether or not the connection is offline.
      try {
        tableMap = DoMIRORELCall(null, null, 0, filename, parms, 0, CALL_TYPE.CALL_TABLE_META);
      } catch(MIRORELException ex) {
        if( _dataConnection.GetDbOptionAsBoolean(DbOptions.CaseSensitive, false) == false || Utilities.EqualIgnoreCase(global::DataAccess.ResponseParser.DecodeStringFromTable(6, 851953192, 'x'), ex.GetCode())==false){
          throw CoreProviderExceptions.Exception(ex.GetCode(), global::DataAccess.QueryPreparationStatement.ConcatenateValues<string, string>(ex.GetMessage(), global::DataAccess.ResponseParser.DecodeStringAlternate(8, 333530495, '\u001F'), 392, 414), ex, new object[] { global::DataAccess.ProviderConstants.ProtocolName });
        }
        else
          throw;
      }

      // skipTables holds the normalized ReplicationSkipGetDeleted entries as keys, and the loop
      // below tests it with the lower-cased table name.
      JavaHashtable skipTables = new JavaHashtable();
      
      string[] skipTablesList = ProviderOptions.Configurations.GetConfigAsStringArray(DbOptions.ReplicationSkipGetDeleted);
      for(int i=0;i<skipTablesList.Length;i++){
        skipTables.Put(global::DataAccess.StringConverter2.Normalize<string>(skipTablesList[i], '̓', '̉'), true);
      }

      global::DataAccess.AttributeCollector collector = new global::DataAccess.AttributeCollector(null);

      foreach(MIRORELItem item in tableMap){
        String filterName = (String)item.GetAttr(MelmeTro.Formatters.toitalic.DecodeString(991553390, 'Ü', 8));

        if(tables != null && (Utilities.IsNullOrEmpty(filterName) || !Utilities.Contains(tables, filterName)))
          continue;

        String catalogName = (String)item.GetAttr(global::DataAccess.ResponseParser.DecodeStringFromTable(4, 851965894, 'Õ'));
        object schemaName = item.GetAttr(nsoftware.IPWorks.ECertMgr.DecodeString(6, 1, 675252252));
        String tableName = item.GetAttr(MIMEPart.DecodeString(null, 7, '¾', 278969624)) as String;
        String tableType = item.GetAttr(MelmeTro.Formatters.toitalic.DecodeString(991553335, 'u', 5)) as String;
        bool isUpdateable = Utilities.GetValueAsBool(item.GetAttr(global::DataAccess.ResponseParser.DecodeStringFromTable(1, 851964984, 'Ì')), false);

        // A null filter or a null attribute counts as a match, so items without catalog info pass;
        // the schema check also passes whenever the attribute isn't a string.
        bool catalogMatches = catalog == null || catalogName == null || MelmeTro.core.j2cs.Converter.GetEqualsIgnoreCase(catalog, catalogName);
        bool schemaMatches = schema == null || !(schemaName is string) || MelmeTro.core.j2cs.Converter.GetEqualsIgnoreCase(schema, schemaName as string);

        if(!catalogMatches || !schemaMatches)
          continue;

        // getDeleted defaults to true when the attribute gives no value and is forced to false for
        // tables listed in skipTables; the result is written back onto the item as one of two
        // decoded strings.
        bool getDeleted = Utilities.GetValueAsBool(item.GetAttr(MelmeTro.Formatters.toitalic.DecodeString(991528481, 'k', 4)), true);

        if(getDeleted && global::DataAccess.ShellChannel.ContainsKeyOf<System.Collections.Hashtable, object>(skipTables, Utilities.ToLower(tableName), 568, 554))
          getDeleted = false;

        item.SetAttr(MelmeTro.Formatters.toitalic.DecodeString(991528480, '.', 5), getDeleted ? global::DataAccess.ReturnValueCommand.DecodeTableEntry(1079452923, 24, 2, 7L) : TDS.Core.TDS_Token.DecodeCachedString(typeof(global::DataAccess.PlainReader), 3, 1094166848));

        // The collector's attribute list for this item, taken after the attribute is set, becomes
        // the rows passed to TableInfo.
        JavaArrayList<String> rows = (JavaArrayList<String>)collector.ListAttributes(item);

        // Catalog and schema names go through GetValidCatalogName and GetValidSchemaName, while
        // tableName and filterName are passed as read; the fifth argument is always null.
        tableInfos.Add(new EvdeFen.Sql.TableInfo(GetValidCatalogName(catalogName), GetValidSchemaName(schemaName as string), tableName, filterName, 
        null, tableType, isUpdateable, rows));
      }

      // Only items that pass every filter are in the array, so three returned items with one
      // rejected by the tables whitelist give a two-element result.
      return tableInfos.ToArray(typeof(EvdeFen.Sql.TableInfo)) as EvdeFen.Sql.TableInfo[];
    }
  }
}
