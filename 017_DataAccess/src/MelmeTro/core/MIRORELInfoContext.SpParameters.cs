/*
 * Turns a list of metadata items into stored-procedure parameter descriptors and appends them to
 * the caller's list. Each item is filtered by its class and type attributes. The surviving items
 * have their name, type, direction, kind and extra details normalized, then get a running
 * position. The catalog and schema arguments are overwritten inside the loop, so every later item
 * uses the replaced values.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Data.Common;
using MelmeTro;

using MelmeTro.core;
using MelmeTro.core.j2cs;
using EvdeFen.Sql;

namespace MelmeTro.core {
  internal partial class MIRORELInfoContext: MIRORELContextBase, IRelationalDataAccess {

    private void AddSpParameters(String catalog, String schema, String procName, JavaArrayList<MIRORELItem> paraItems, JavaArrayList<SpParameterInfo> v) 
    {
      System.Object obj;
      // Position given to each descriptor; it grows only for items that pass every filter, so kept
      // items are numbered 0, 1, 2 even when skipped items sit between them.
      int i = 0;
      System.Object tempObject;
      // The enumerator is held as a plain object so the finally block can test its type and
      // dispose it.
      tempObject = paraItems.GetEnumerator();
      try
      {
        while (((JavaArrayListEnum<MIRORELItem>)tempObject).MoveNext())
        {
          obj = ((JavaArrayListEnum<MIRORELItem>)tempObject).Current;
          System.Collections.Generic.IEnumerable<char> paraClass = ((MIRORELItem) obj).GetAttr(global::DataAccess.ResponseParser.DecodeStringAlternate(1, 333524553, '\\'));
          // Items with no class attribute are never described.
          if (paraClass == null)
          continue;
          
          // Any item whose class differs, ignoring case, from one fixed value is skipped.
          if ((System.String)paraClass != null && ConnectionOption.DecodeString(1, 1116034327, 0).Equals((System.String) paraClass, StringComparison.OrdinalIgnoreCase) == false)
          continue;
          
          // The member name is an attribute value with one fixed substring replaced by another.
          System.String memberName = Utilities.ReplaceString(((MIRORELItem) obj).GetAttr(MIMEPart.DecodeString(null, 6, '\\', 278974004)), global::DataAccess.ReturnValueCommand.DecodeTableEntry(1079453762, 21, 5, 12L), global::DataAccess.ResponseParser.DecodeStringAlternate(3, 333513041, '\u008B'));
          System.IConvertible paraType = ((MIRORELItem) obj).GetAttr(global::DataAccess.ResponseParser.DecodeStringFromTable(3, 851961359, 'Þ'));
          System.Collections.Generic.IEnumerable<char> paraTypeName = ((MIRORELItem) obj).GetAttr(global::DataAccess.StringResolver.DecodeString(9L, null, 994173625, 0));
          System.Collections.Generic.IEnumerable<char> isNullable = ((MIRORELItem) obj).GetAttr(ConnectionOption.DecodeString(8, 1116035804, 5));
          
          // Default description; the type check below may replace it.
          System.Object paraDesc = TDS.Core.TDS_Token.DecodeCachedString(typeof(DataAccess.ResourceAnchor), 2, 1094166849);
          // A missing or unreadable optional flag counts as false.
          System.Boolean optional = Utilities.GetValueAsBool(((MIRORELItem) obj).GetAttr(ConnectionOption.DecodeString(15, 1116034302, 3)), false);
          
          // Items whose type equals one fixed value are dropped before anything else is built for
          // them.
          if (global::DataAccess.SmpSessionTable.KeysEqual<System.String, System.String>((System.String) paraType, global::DataAccess.ResponseParser.DecodeStringFromTable(8, 851956672, '«'), 'ʑ', '˿'))
          continue;
          
          // For a matching type the last character is cut off (a 5-character type keeps its first
          // 4) and a different description is used.
          if (global::DataAccess.StringMatcher3.Matches<System.String, System.String>((System.String) paraType, global::DataAccess.ReturnValueCommand.DecodeTableEntry(1079453605, 18, 7, 14L), ' ', 'A'))
          {
            paraType = Converter.GetSubstring((System.String) paraType, 0, ((System.String) paraType).Length - 1);
            paraDesc = global::DataAccess.ReturnValueCommand.DecodeTableEntry(1079452921, 17, 0, 5L);
          }
          System.Collections.Generic.IEnumerable<char> paraDir = ((MIRORELItem) obj).GetAttr(TDS.Core.TDS_Token.DecodeCachedString(typeof(DataAccess.BinaryFieldMath), 5, 1094177543));
          // Direction falls back to a fixed value when it is missing, not a string, or empty.
          if (!(paraDir is System.String && ((System.String) paraDir).Length > 0))
          paraDir = ConnectionOption.DecodeString(10, 1116036561, 2);
          
          // Kind starts as the upper-cased class text.
          System.String paraKind = paraClass is System.String ? InfoConsts.ToUpperText<System.String>((System.String) paraClass, 968, 'ϱ') : null;
          // A kind equal to one fixed value is swapped for another fixed value. Otherwise the mode
          // attribute wins, with a fixed fallback when that attribute is empty.
          if (Converter.GetEqualsIgnoreCase(paraKind, MelmeTro.Formatters.toitalic.DecodeString(991528088, '_', 5)))
          {
            paraKind = global::DataAccess.ReturnValueCommand.DecodeTableEntry(1079445590, 22, 2, 11L);
          }
          else
          {
            System.Collections.Generic.IEnumerable<char> modeAttr = ((MIRORELItem) obj).GetAttr(nsoftware.IPWorks.ECertMgr.DecodeString(10, 4, 675274951));
            paraKind = Utilities.IsNullOrEmpty((System.String) modeAttr) == false ? (System.String) modeAttr : global::DataAccess.DaemonDataSourceFactory.ResolveName('\u008C', 2, 1485122530, typeof(DataAccess.TlsSession));
          }
          
          // Each descriptor gets its own extra-info list, which always begins with the
          // description.
          JavaArrayList<System.String> extraInfo = new JavaArrayList<System.String>();
          AddExtraInfo(extraInfo, nsoftware.IPWorks.ECertMgr.DecodeString(7, 4, 675277384), paraDesc as System.String);
          
          // Items whose class matches this value get one more fixed extra entry.
          if (Utilities.EqualIgnoreCase(global::DataAccess.StringResolver.DecodeString(2L, null, 994180074, 5), (System.String) paraClass))
          AddExtraInfo(extraInfo, MelmeTro.Formatters.toitalic.DecodeString(991528082, 'r', 7), global::DataAccess.ReturnValueCommand.DecodeTableEntry(1079452927, 29, 6, 7L));
          
          String[] items = ((MIRORELItem) obj).ListAttrs(TDS.Core.TDS_Token.DecodeCachedString(typeof(DataAccess.MarkerType), 4, 1094177588));
          
          // Every attribute listed under the group key is copied into the extra info as a name and
          // value pair.
          for (int i1 = 0; i1 < ((System.String[])items).Length; i1++) {
            AddExtraInfo(extraInfo, ((System.String[]) items)[i1], ((MIRORELItem) obj).GetAttr(((System.String[]) items)[i1]));
          }
          
          // The connection's catalog is used when none is given or multiple catalogs are not
          // supported, which is the default when the option is unset.
          if (Utilities.IsNullOrEmpty(catalog) || ProviderOptions.Configurations.GetConfigAsBoolean(DbOptions.SupportsMultipleCatalogs, false) == false)
          catalog = _dataConnection.GetCatalogName();
          
          if (Utilities.IsNullOrEmpty(schema) || ProviderOptions.Configurations.GetConfigAsBoolean(DbOptions.SupportsMultipleSchemas, false) == false)
          schema = _dataConnection.GetSchemaName();

          // The post-increment passes the current position and then advances it for the next kept
          // item.
          v.Add(MetadataUtil.GetSPParameterDescriptor(catalog, schema, memberName, (System.String)paraType, paraKind, optional, (System.String)paraTypeName, (System.String)paraDir, null, (System.String)isNullable, i++, extraInfo));
        }
      }
      finally
      {
        // Disposal happens only when the enumerator is the expected type, even if the loop threw.
        if (tempObject as JavaArrayListEnum<MIRORELItem> != null)
        ((System.IDisposable)(JavaArrayListEnum<MIRORELItem>)tempObject).Dispose();
      }
    }
  }
}
