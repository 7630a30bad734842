/*
 * Builds a fixed list of fifteen column descriptors once and gives callers a column collection
 * made from it. The first call fills the cached columnList field inside a region bracketed by two
 * QueryParser3.Release calls on syncRoot. Later calls find the field non-null and go straight to
 * wrapping it. Each descriptor comes from MetadataUtil.GetColumnDescriptor, fed with values
 * returned by resolver helpers, and a running ordinal records its position. Every call, including
 * the first, ends by building a new ColumnCollection from an array of the cached entries.
 */
using EvdeFen.Sql;
using DataAccess;
using MelmeTro.core.j2cs;
using MelmeTro.Formatters;

namespace MelmeTro.core {
  internal partial class MetadataQueryContext : ProxyIDataAccess, IQueryEvaluation {

    /// <summary>
    /// Returns a ColumnCollection whose entries are the fifteen descriptors added below, in
    /// insertion order. The list is created only while columnList is still null, so repeat calls
    /// reuse the descriptors instead of resolving them again.
    /// </summary>
    private ColumnCollection BuildColumnCollection3() {
      // Holds the object handed to the opening call, so the call in the finally block receives
      // that same object even if the syncRoot field is reassigned in between.
      object lockObj;
      // This call runs before the try, so if it throws, neither the finally block nor its matching
      // call is reached. Its two integer arguments differ from those passed to the closing call.
      QueryParser3.Release<object>(lockObj = syncRoot, 271, 299);
      try {
        // Only a call that finds the field still null takes this branch; otherwise the existing
        // list is reused unchanged and nothing below is evaluated again.
        if (columnList == null) {
          // The field is set to an empty list first and then filled one Add at a time, so its
          // final contents depend on every Add below completing.
          columnList = new JavaArrayList<ColumnInfo>();
          // Each descriptor call post-increments this counter as its sixth argument. The columns
          // therefore receive ordinals 0 through 14 in the order they are added, and the counter
          // ends at 15.
          int ordinal = 0;
          // Ordinal 0. Every descriptor call passes the same literals in the same slots: false
          // eighth, true ninth, null tenth, false fourteenth, null fifteenth and false sixteenth.
          // Only the resolved values in the other ten slots differ from column to column.
          columnList.Add(MetadataUtil.GetColumnDescriptor(
            ResponseParser.GetString2(1, 851954849, '{'),
            DaemonDataSourceFactory.ResolveName('!', 6, 1485138347, typeof(nsoftware.IPWorks.DefaultEWhoisEvents)),
            ResponseParser.Encode(0, 333527603, '\n'),
            ResponseParser.Encode(5, 333521037, '\u0010'),
            StringResolver.CreateValue(5L, null, 994154040, 7),
            ordinal++,
            toitalic.Ⴃ(991554492, 'Ì', 7),
            false,
            true,
            (string)null,
            ResponseParser.Encode(1, 333513043, '^'),
            ResponseParser.Encode(2, 333513040, '\u00AD'),
            ResponseParser.Encode(7, 333513045, 'c'),
            false,
            (string)null,
            false));
          // Ordinal 1. Its fourth argument comes from ReturnValueCommand.CreateSized, where the
          // first column used ResponseParser.Encode.
          columnList.Add(MetadataUtil.GetColumnDescriptor(
            ResponseParser.GetString2(4, 851954852, '*'),
            DaemonDataSourceFactory.ResolveName('¾', 8, 1485138341, typeof(NativeBinaryBuffer)),
            ResponseParser.Encode(6, 333527605, 'V'),
            ReturnValueCommand.CreateSized(1079457057, 21, 7, 7L),
            StringResolver.CreateValue(10L, null, 994154041, 6),
            ordinal++,
            toitalic.Ⴃ(991554492, '¢', 7),
            false,
            true,
            (string)null,
            ResponseParser.Encode(3, 333513041, 'ñ'),
            ResponseParser.Encode(6, 333513044, 'É'),
            ResponseParser.Encode(8, 333513050, '\u0007'),
            false,
            (string)null,
            false));
          // Ordinal 2. The fifth argument is resolved through DaemonDataSourceFactory.ResolveName
          // with a type argument, where the two earlier columns used StringResolver.CreateValue.
          columnList.Add(MetadataUtil.GetColumnDescriptor(
            ResponseParser.GetString2(3, 851954851, 'c'),
            DaemonDataSourceFactory.ResolveName('Ø', 0, 1485138349, typeof(ICryptoBlockTransform)),
            ResponseParser.Encode(7, 333527604, '\u0087'),
            ReturnValueCommand.CreateSized(1079444149, 13, 1, 10L),
            DaemonDataSourceFactory.ResolveName(')', 6, 1485122808, typeof(MetaQueryStatement)),
            ordinal++,
            toitalic.Ⴃ(991554494, '\u0006', 5),
            false,
            true,
            (string)null,
            ResponseParser.Encode(0, 333513042, '<'),
            ResponseParser.Encode(6, 333513044, '9'),
            ResponseParser.Encode(3, 333513041, '¤'),
            false,
            (string)null,
            false));
          // Ordinal 3. Both the first and the fourth arguments come from
          // ResponseParser.GetString2.
          columnList.Add(MetadataUtil.GetColumnDescriptor(
            ResponseParser.GetString2(2, 851954850, ']'),
            DaemonDataSourceFactory.ResolveName('J', 1, 1485138348, typeof(YearAfterNextRange)),
            ResponseParser.Encode(4, 333527607, '2'),
            ResponseParser.GetString2(3, 851965935, '.'),
            DaemonDataSourceFactory.ResolveName('~', 5, 1485122811, typeof(ResponseFactory.EncodedResponse)),
            ordinal++,
            toitalic.Ⴃ(991554493, '\u0002', 6),
            false,
            true,
            (string)null,
            ResponseParser.Encode(1, 333513043, '\u0014'),
            ResponseParser.Encode(1, 333513043, 'B'),
            ResponseParser.Encode(6, 333513044, '.'),
            false,
            (string)null,
            false));
          // Ordinal 4. Here and at ordinal 5, the seventh argument comes from
          // ResponseParser.GetString2 instead of toitalic.Ⴃ, and the fifth comes from MIMEPart.Ⴃ.
          columnList.Add(MetadataUtil.GetColumnDescriptor(
            ResponseParser.GetString2(1, 851954849, 's'),
            DaemonDataSourceFactory.ResolveName('¿', 0, 1485138349, typeof(ClientSession2.HandshakeData)),
            ResponseParser.Encode(4, 333527607, '2'),
            StringResolver.CreateValue(5L, null, 994153441, 5),
            MIMEPart.Ⴃ(null, 6, '\u0002', 278972904),
            ordinal++,
            ResponseParser.GetString2(5, 851954506, '\u0086'),
            false,
            true,
            (string)null,
            ResponseParser.Encode(3, 333513041, '\''),
            ResponseParser.Encode(0, 333513042, 'å'),
            ResponseParser.Encode(5, 333513047, '\\'),
            false,
            (string)null,
            false));
          // Ordinal 5. The fourth argument again comes from ReturnValueCommand.CreateSized, as it
          // did at ordinals 1 and 2.
          columnList.Add(MetadataUtil.GetColumnDescriptor(
            ResponseParser.GetString2(2, 851954850, 'U'),
            DaemonDataSourceFactory.ResolveName(':', 6, 1485138347, typeof(RowSortInfo)),
            ResponseParser.Encode(2, 333527601, 'n'),
            ReturnValueCommand.CreateSized(1079456150, 20, 3, 14L),
            MIMEPart.Ⴃ(null, 8, '\u001D', 278972902),
            ordinal++,
            ResponseParser.GetString2(4, 851954507, '\u008A'),
            false,
            true,
            (string)null,
            ResponseParser.Encode(2, 333513040, 's'),
            ResponseParser.Encode(6, 333513044, 'T'),
            ResponseParser.Encode(3, 333513041, '\u00AD'),
            false,
            (string)null,
            false));
          // Ordinal 6. The fifth argument comes from ResponseParser.GetString2, and the seventh
          // returns to toitalic.Ⴃ.
          columnList.Add(MetadataUtil.GetColumnDescriptor(
            ResponseParser.GetString2(5, 851954853, 'Q'),
            DaemonDataSourceFactory.ResolveName('\r', 5, 1485138344, typeof(MelmeTro.Formatters.toradix)),
            ResponseParser.Encode(5, 333527606, 'î'),
            ResponseParser.Encode(1, 333522181, '\\'),
            ResponseParser.GetString2(7, 851941839, '\u0019'),
            ordinal++,
            toitalic.Ⴃ(991554490, '\u0090', 1),
            false,
            true,
            (string)null,
            ResponseParser.Encode(8, 333513050, ']'),
            ResponseParser.Encode(7, 333513045, 'w'),
            ResponseParser.Encode(2, 333513040, '\u0001'),
            false,
            (string)null,
            false));
          // Ordinal 7. The fourth argument comes from toitalic.Ⴃ and the fifth from MIMEPart.Ⴃ.
          columnList.Add(MetadataUtil.GetColumnDescriptor(
            ResponseParser.GetString2(4, 851954852, '.'),
            DaemonDataSourceFactory.ResolveName('\u0090', 1, 1485138348, typeof(Md5Hasher)),
            ResponseParser.Encode(4, 333527607, '\u0098'),
            toitalic.Ⴃ(991551695, '\u0005', 4),
            MIMEPart.Ⴃ(null, 2, 'ï', 278972908),
            ordinal++,
            ResponseParser.GetString2(3, 851954508, '±'),
            false,
            true,
            (string)null,
            ResponseParser.Encode(4, 333513046, 'á'),
            ResponseParser.Encode(6, 333513044, '\0'),
            ResponseParser.Encode(6, 333513044, '«'),
            false,
            (string)null,
            false));
          // Ordinal 8. The fifth argument comes from MIMEPart.Ⴃ and the seventh from
          // ResponseParser.GetString2, the same sources as at ordinal 7.
          columnList.Add(MetadataUtil.GetColumnDescriptor(
            ResponseParser.GetString2(6, 851954854, 'i'),
            DaemonDataSourceFactory.ResolveName('9', 2, 1485138351, typeof(nsoftware.IPWorks.EPOP)),
            ResponseParser.Encode(6, 333527605, 'Ì'),
            ResponseParser.Encode(6, 333521668, '\u008C'),
            MIMEPart.Ⴃ(null, 5, ',', 278972907),
            ordinal++,
            ResponseParser.GetString2(3, 851954508, 'û'),
            false,
            true,
            (string)null,
            ResponseParser.Encode(4, 333513046, 'R'),
            ResponseParser.Encode(8, 333513050, '~'),
            ResponseParser.Encode(3, 333513041, 'À'),
            false,
            (string)null,
            false));
          // Ordinal 9. The fifth argument comes from StringResolver.CreateValue, the helper that
          // also supplied the fifth value at ordinals 0 and 1.
          columnList.Add(MetadataUtil.GetColumnDescriptor(
            ResponseParser.GetString2(7, 851954855, '\u009A'),
            DaemonDataSourceFactory.ResolveName('\u0014', 7, 1485138346, typeof(EmptyTextFormatterH)),
            ResponseParser.Encode(8, 333527611, 'm'),
            nsoftware.IPWorks.ECertMgr.Ⴍ(6, 4, 675277508),
            StringResolver.CreateValue(10L, null, 994174041, 6),
            ordinal++,
            ResponseParser.GetString2(1, 851954510, ']'),
            false,
            true,
            (string)null,
            ResponseParser.Encode(0, 333513042, 'Ì'),
            ResponseParser.Encode(4, 333513046, '\u0098'),
            ResponseParser.Encode(2, 333513040, 'õ'),
            false,
            (string)null,
            false));
          // Ordinal 10. The fourth argument comes from ConnectionOption.DecodeString and the
          // seventh from StringResolver.CreateValue, a seventh-slot source repeated through
          // ordinal 12.
          columnList.Add(MetadataUtil.GetColumnDescriptor(
            ResponseParser.GetString2(1, 851954849, 'Ê'),
            DaemonDataSourceFactory.ResolveName('¶', 8, 1485138341, typeof(prirolor.OfficialPostgreSQLDataAccess)),
            ResponseParser.Encode(8, 333527611, 'Ù'),
            ConnectionOption.DecodeString(15, 1116028873, 8),
            nsoftware.IPWorks.ECertMgr.Ⴍ(5, 7, 675276254),
            ordinal++,
            StringResolver.CreateValue(6L, null, 994161666, 4),
            false,
            true,
            (string)null,
            ResponseParser.Encode(3, 333513041, '@'),
            ResponseParser.Encode(7, 333513045, '\u0011'),
            ResponseParser.Encode(7, 333513045, 'U'),
            false,
            (string)null,
            false));
          // Ordinal 11. The fourth argument comes from TDS_Token.DecodeCachedString, which takes a
          // type as its first argument.
          columnList.Add(MetadataUtil.GetColumnDescriptor(
            ResponseParser.GetString2(3, 851954851, 'N'),
            DaemonDataSourceFactory.ResolveName('L', 5, 1485138344, typeof(Community.CsharpSqlite.Sqlite3.smdxRollbackTo)),
            ResponseParser.Encode(0, 333527603, 'Ý'),
            TDS.Core.TDS_Token.DecodeCachedString(typeof(nsoftware.core.IJsonpEvents), 4, 1094175332),
            nsoftware.IPWorks.ECertMgr.Ⴍ(2, 2, 675276251),
            ordinal++,
            StringResolver.CreateValue(11L, null, 994161670, 0),
            false,
            true,
            (string)null,
            ResponseParser.Encode(6, 333513044, '\u0089'),
            ResponseParser.Encode(2, 333513040, 'ö'),
            ResponseParser.Encode(8, 333513050, 'ã'),
            false,
            (string)null,
            false));
          // Ordinal 12. The fourth and fifth arguments come from the same helper, called with
          // different integers.
          columnList.Add(MetadataUtil.GetColumnDescriptor(
            ResponseParser.GetString2(7, 851954855, '\u001F'),
            DaemonDataSourceFactory.ResolveName('\u0003', 0, 1485138349, typeof(HttpFileService2.ResourceLocator)),
            ResponseParser.Encode(5, 333527606, '\t'),
            nsoftware.IPWorks.ECertMgr.Ⴍ(4, 1, 675277389),
            nsoftware.IPWorks.ECertMgr.Ⴍ(1, 6, 675276255),
            ordinal++,
            StringResolver.CreateValue(11L, null, 994161668, 2),
            false,
            true,
            (string)null,
            ResponseParser.Encode(5, 333513047, 'B'),
            ResponseParser.Encode(7, 333513045, '§'),
            ResponseParser.Encode(5, 333513047, '}'),
            false,
            (string)null,
            false));
          // Ordinal 13. The fifth argument is resolved by ResolveName with a nested type of
          // QueryResultSet, and the seventh comes from toitalic.Ⴃ again.
          columnList.Add(MetadataUtil.GetColumnDescriptor(
            ResponseParser.GetString2(4, 851954852, '´'),
            DaemonDataSourceFactory.ResolveName('\u007F', 1, 1485138348, typeof(TempTableBulkWriter)),
            ResponseParser.Encode(5, 333527606, 'Ã'),
            MelmeTro.Formatters.toitalic.Ⴃ(991553332, '£', 6),
            DaemonDataSourceFactory.ResolveName('Ù', 7, 1485122809, typeof(QueryResultSet.ႼႨ)),
            ordinal++,
            toitalic.Ⴃ(991554489, 'ê', 2),
            false,
            true,
            (string)null,
            ResponseParser.Encode(1, 333513043, '\r'),
            ResponseParser.Encode(1, 333513043, 'S'),
            ResponseParser.Encode(2, 333513040, '\u0019'),
            false,
            (string)null,
            false));
          // Ordinal 14 is the last entry, leaving the list at fifteen descriptors and the counter
          // at 15.
          columnList.Add(MetadataUtil.GetColumnDescriptor(
            ResponseParser.GetString2(5, 851954853, '['),
            DaemonDataSourceFactory.ResolveName('\u0091', 7, 1485138346, typeof(BlockDecryptor64)),
            ResponseParser.Encode(6, 333527605, '\r'),
            TDS.Core.TDS_Token.DecodeCachedString(typeof(DesKeyScheduler), 4, 1094172506),
            MIMEPart.Ⴃ(null, 4, 'Õ', 278972906),
            ordinal++,
            ResponseParser.GetString2(7, 851954504, '¥'),
            false,
            true,
            (string)null,
            ResponseParser.Encode(4, 333513046, 'n'),
            ResponseParser.Encode(1, 333513043, '¥'),
            ResponseParser.Encode(5, 333513047, '\u0004'),
            false,
            (string)null,
            false));
        }
      } finally {
        // Runs whether the build completes or throws, and always receives the object captured
        // before the try.
        QueryParser3.Release<object>(lockObj, 404, 433);
      }
      // Executes after the closing call and outside the try. ToArray with typeof(ColumnInfo)
      // yields an array of the list's entries, which is passed to a new ColumnCollection, so each
      // call returns a distinct collection object.
      return new ColumnCollection(columnList.ToArray(typeof(ColumnInfo)));
    }

  }
}
