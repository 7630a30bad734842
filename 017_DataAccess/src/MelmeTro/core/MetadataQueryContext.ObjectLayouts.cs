/*
 * Four private methods each build a fixed list of column descriptors once, keep it in a field of
 * its own, and wrap it in a fresh ColumnCollection on every call. All four follow one pattern.
 * Each reads syncRoot into a local and calls DataAccess.QueryParser3.Release with it before a try
 * block and again in its finally. Inside the try it fills its cache field only while that field is
 * null. Every descriptor comes from MetadataUtil.GetColumnDescriptor with a running ordinal that
 * starts at zero, so the position of each Add call fixes that column's ordinal. The methods share
 * syncRoot but use separate cache fields, and none of them calls another here.
 */
namespace MelmeTro.core {
  internal partial class MetadataQueryContext : EvdeFen.Sql.ProxyIDataAccess, EvdeFen.Sql.IQueryEvaluation {
    /// <summary>
    /// Returns a two-column layout. The list is built on the first call and reused afterwards, so
    /// later calls only make the two Release calls, the ToArray conversion and a new
    /// ColumnCollection.
    /// </summary>
    private ColumnCollection GetTableColumns() {
      // syncRoot is read once into a local, so the call before the try and the call in the finally
      // get the same object even if the field were reassigned in between.
      object lockTarget = syncRoot;
      // This call sits outside the try, so if it throws, the finally and its matching call below
      // do not run.
      DataAccess.QueryParser3.Release(lockTarget, 479, 507);
      try {
        // This null test makes the build run once per field. When the field already holds a list,
        // control goes straight to the finally and the return, skipping every descriptor call.
        if (CachedColumnsQuaternary == null) {
          // The list is assigned to the field before any descriptor is added, so from here on the
          // null test above fails for every later call.
          CachedColumnsQuaternary = new MelmeTro.core.j2cs.JavaArrayList<EvdeFen.Sql.ColumnInfo>();
          // The post-increment in each Add call hands out 0, 1, 2 and so on in call order. Here
          // the two entries get ordinals 0 and 1.
          int ordinal = 0;
          // Each descriptor takes, in order: five strings, the ordinal, a string, two flags, null,
          // three strings, a flag, null and a flag. Both entries in this list pass false and then
          // true for the first pair of flags.
          CachedColumnsQuaternary.Add(MetadataUtil.GetColumnDescriptor(DataAccess.ResponseParser.DecodeStringFromTable(5, 851954853, '\u008D'), DataAccess.DaemonDataSourceFactory.ResolveName('ä', 4, 1485138345, typeof(execmodel.VariableBoundary.EqualLessOrEqual)), nsoftware.IPWorks.ECertMgr.DecodeString(4, 2, 675256008), nsoftware.IPWorks.ECertMgr.DecodeString(0, 0, 675252326), DataAccess.StringResolver.DecodeString(2L, null, 994154046, 1), ordinal++, MelmeTro.Formatters.toitalic.DecodeString(991554483, 'º', 8), false, true, null, DataAccess.ResponseParser.DecodeStringAlternate(2, 333513040, '¡'), DataAccess.ResponseParser.DecodeStringAlternate(6, 333513044, 'Ñ'), DataAccess.ResponseParser.DecodeStringAlternate(1, 333513043, '\t'), false, null, false));
          CachedColumnsQuaternary.Add(MetadataUtil.GetColumnDescriptor(DataAccess.ResponseParser.DecodeStringFromTable(6, 851954854, '\u009F'), DataAccess.DaemonDataSourceFactory.ResolveName('\r', 4, 1485138345, typeof(MIRORELKnownOperations)), nsoftware.IPWorks.ECertMgr.DecodeString(3, 7, 675256013), DataAccess.StringResolver.DecodeString(6L, null, 994148417, 2), ConnectionOption.DecodeString(5, 1116036562, 1), ordinal++, MelmeTro.Formatters.toitalic.DecodeString(991554494, '\r', 5), false, true, null, DataAccess.ResponseParser.DecodeStringAlternate(7, 333513045, '\u009A'), DataAccess.ResponseParser.DecodeStringAlternate(6, 333513044, '¾'), DataAccess.ResponseParser.DecodeStringAlternate(7, 333513045, '¢'), false, null, false));
        }
      } finally {
        // Runs whether the build completes or throws, and pairs with the call made before the try.
        DataAccess.QueryParser3.Release(lockTarget, 988, 1017);
      }
      // A new ColumnCollection wraps the result of ToArray on every call, while the list behind it
      // is built only once.
      return new ColumnCollection(CachedColumnsQuaternary.ToArray(typeof(EvdeFen.Sql.ColumnInfo)));
    }

    /// <summary>
    /// Same pattern as the two-column method, with five descriptors at ordinals 0 through 4 and its
    /// own cache field. Building this list does not fill any of the other three.
    /// </summary>
    private ColumnCollection GetViewColumns() {
      object lockTarget = syncRoot;
      DataAccess.QueryParser3.Release(lockTarget, 735, 763);
      try {
        // Only a call that finds CachedColumnsQuinary null fills it. Nothing in these methods sets
        // it back to null, so the five entries are reused by every later call.
        if (CachedColumnsQuinary == null) {
          CachedColumnsQuinary = new MelmeTro.core.j2cs.JavaArrayList<EvdeFen.Sql.ColumnInfo>();
          // The counter is local and restarts at zero on each build. Ordinals therefore depend
          // only on the order of the Add calls below, never on the other lists.
          int ordinal = 0;
          // The first entry is the only one in this list that passes true for the first flag.
          // Entries at ordinals 3 and 4 pass false for the second flag, unlike those at 0 through
          // 2.
          CachedColumnsQuinary.Add(MetadataUtil.GetColumnDescriptor(DataAccess.ResponseParser.DecodeStringFromTable(5, 851954853, 'Ë'), DataAccess.DaemonDataSourceFactory.ResolveName('ú', 3, 1485138350, typeof(nsoftware.IPWorksEncrypt.DefaultEJWSEvents)), TDS.Core.TDS_Token.DecodeCachedString(typeof(DataAccess.RecordBase), 0, 1094180822), MIMEPart.DecodeString(null, 6, 'Ï', 278965938), DataAccess.StringResolver.DecodeString(9L, null, 994154046, 1), ordinal++, MelmeTro.Formatters.toitalic.DecodeString(991554490, 'ÿ', 1), true, true, null, DataAccess.ResponseParser.DecodeStringAlternate(4, 333513046, 'Ë'), DataAccess.ResponseParser.DecodeStringAlternate(1, 333513043, 'o'), DataAccess.ResponseParser.DecodeStringAlternate(1, 333513043, '\u0080'), false, null, false));
          CachedColumnsQuinary.Add(MetadataUtil.GetColumnDescriptor(DataAccess.ResponseParser.DecodeStringFromTable(3, 851954851, '\u001D'), DataAccess.DaemonDataSourceFactory.ResolveName('ö', 0, 1485138349, typeof(DataAccess.SocketConnection2.CallbackState)), TDS.Core.TDS_Token.DecodeCachedString(typeof(DataAccess.CheckBoxCommand), 8, 1094180830), MelmeTro.Formatters.toitalic.DecodeString(991527565, '\u001C', 4), DataAccess.StringResolver.DecodeString(2L, null, 994154047, 0), ordinal++, MelmeTro.Formatters.toitalic.DecodeString(991554494, 'ã', 5), false, true, null, DataAccess.ResponseParser.DecodeStringAlternate(7, 333513045, '.'), DataAccess.ResponseParser.DecodeStringAlternate(5, 333513047, '='), DataAccess.ResponseParser.DecodeStringAlternate(2, 333513040, '¤'), false, null, false));
          CachedColumnsQuinary.Add(MetadataUtil.GetColumnDescriptor(DataAccess.ResponseParser.DecodeStringFromTable(4, 851954852, 'ü'), DataAccess.DaemonDataSourceFactory.ResolveName('\u000F', 2, 1485138351, typeof(Community.CsharpSqlite.Sqlite3.dxFreeMem)), TDS.Core.TDS_Token.DecodeCachedString(typeof(DataAccess.FileBuffer), 1, 1094180823), DataAccess.DaemonDataSourceFactory.ResolveName('_', 8, 1485122720, typeof(SpCollection)), DataAccess.StringResolver.DecodeString(10L, null, 994154045, 2), ordinal++, MIMEPart.DecodeString(null, 1, '\u0093', 278967384), false, true, null, DataAccess.ResponseParser.DecodeStringAlternate(2, 333513040, '`'), DataAccess.ResponseParser.DecodeStringAlternate(4, 333513046, '{'), DataAccess.ResponseParser.DecodeStringAlternate(7, 333513045, 'w'), false, null, false));
          // Ordinal 3, where the second flag turns false. Its fifth string comes from a different
          // decoder than in the entries above, and the descriptor call treats it the same way.
          CachedColumnsQuinary.Add(MetadataUtil.GetColumnDescriptor(DataAccess.ResponseParser.DecodeStringFromTable(0, 851954848, 'K'), DataAccess.DaemonDataSourceFactory.ResolveName('¬', 4, 1485138345, typeof(DataAccess.TermReaderDialect)), TDS.Core.TDS_Token.DecodeCachedString(typeof(DataAccess.DatabaseInfoHolder), 6, 1094180816), DataAccess.ResponseParser.DecodeStringAlternate(6, 333528905, 'W'), nsoftware.IPWorks.ECertMgr.DecodeString(13, 7, 675276254), ordinal++, DataAccess.StringResolver.DecodeString(13L, null, 994161666, 4), false, false, null, DataAccess.ResponseParser.DecodeStringAlternate(7, 333513045, '\u0096'), DataAccess.ResponseParser.DecodeStringAlternate(4, 333513046, '\u0019'), DataAccess.ResponseParser.DecodeStringAlternate(0, 333513042, 'µ'), false, null, false));
          // Last entry, ordinal 4. An Add appended after it would take ordinal 5 and leave the
          // others unchanged. An Add inserted earlier would shift every later ordinal up by one.
          CachedColumnsQuinary.Add(MetadataUtil.GetColumnDescriptor(DataAccess.ResponseParser.DecodeStringFromTable(7, 851954855, 'ÿ'), DataAccess.DaemonDataSourceFactory.ResolveName('H', 0, 1485138349, typeof(Community.CsharpSqlite.Sqlite3.dxRealloc)), TDS.Core.TDS_Token.DecodeCachedString(typeof(Community.CsharpSqlite.Sqlite3.WhereMaskSet), 7, 1094180817), MIMEPart.DecodeString(null, 8, '\0', 278965443), DataAccess.StringResolver.DecodeString(8L, null, 994154042, 5), ordinal++, DataAccess.ReturnValueCommand.DecodeTableEntry(1079457921, 4, 5, 6L), false, false, null, DataAccess.ResponseParser.DecodeStringAlternate(7, 333513045, '\u009B'), DataAccess.ResponseParser.DecodeStringAlternate(2, 333513040, 't'), DataAccess.ResponseParser.DecodeStringAlternate(5, 333513047, 'f'), false, null, false));
        }
      } finally {
        // Closing call for this method. It is reached both when the method completes normally and
        // when the try block throws.
        DataAccess.QueryParser3.Release(lockTarget, 316, 281);
      }
      // Callers get a collection built from the five cached descriptors in the order they were
      // added, which matches their ordinals.
      return new ColumnCollection(CachedColumnsQuinary.ToArray(typeof(EvdeFen.Sql.ColumnInfo)));
    }

    /// <summary>
    /// The largest layout here: ten descriptors at ordinals 0 through 9, built under the same
    /// once-only null test and the same pair of Release calls.
    /// </summary>
    private ColumnCollection GetProcedureColumns() {
      object lockTarget = syncRoot;
      DataAccess.QueryParser3.Release(lockTarget, 654, 682);
      try {
        // The build runs only while CachedColumnsSenary is null. After the first successful call,
        // all ten descriptor calls are skipped.
        if (CachedColumnsSenary == null) {
          CachedColumnsSenary = new MelmeTro.core.j2cs.JavaArrayList<EvdeFen.Sql.ColumnInfo>();
          // Worked example: the seventh and eighth Add calls read ordinal values 6 and 7, so the
          // counter is 8 before the ninth call and 10 after the last.
          int ordinal = 0;
          // The tenth argument is null here and in every descriptor in this file. Each descriptor
          // also ends with false, null, false.
          CachedColumnsSenary.Add(MetadataUtil.GetColumnDescriptor(DataAccess.ResponseParser.DecodeStringFromTable(6, 851954854, '\u0088'), DataAccess.DaemonDataSourceFactory.ResolveName('\u008F', 1, 1485138348, typeof(DataAccess.PageRecord)), DataAccess.StringResolver.DecodeString(11L, null, 994173258, 2), DataAccess.ResponseParser.DecodeStringFromTable(6, 851942322, '_'), DataAccess.StringResolver.DecodeString(11L, null, 994154039, 8), ordinal++, MelmeTro.Formatters.toitalic.DecodeString(991554489, 'v', 2), false, true, null, DataAccess.ResponseParser.DecodeStringAlternate(6, 333513044, '\0'), DataAccess.ResponseParser.DecodeStringAlternate(4, 333513046, 'ÿ'), DataAccess.ResponseParser.DecodeStringAlternate(0, 333513042, '"'), false, null, false));
          CachedColumnsSenary.Add(MetadataUtil.GetColumnDescriptor(DataAccess.ResponseParser.DecodeStringFromTable(7, 851954855, ':'), DataAccess.DaemonDataSourceFactory.ResolveName('\u0099', 6, 1485138347, typeof(MIRORELRegex)), DataAccess.StringResolver.DecodeString(2L, null, 994173263, 7), DataAccess.StringResolver.DecodeString(2L, null, 994173675, 6), DataAccess.StringResolver.DecodeString(3L, null, 994179523, 0), ordinal++, MelmeTro.Formatters.toitalic.DecodeString(991554488, '\u000F', 3), false, true, null, DataAccess.ResponseParser.DecodeStringAlternate(4, 333513046, '§'), DataAccess.ResponseParser.DecodeStringAlternate(8, 333513050, 'K'), DataAccess.ResponseParser.DecodeStringAlternate(7, 333513045, '{'), false, null, false));
          CachedColumnsSenary.Add(MetadataUtil.GetColumnDescriptor(DataAccess.ResponseParser.DecodeStringFromTable(6, 851954854, '\u001E'), DataAccess.DaemonDataSourceFactory.ResolveName('ª', 1, 1485138348, typeof(MySQL.Core.MySqlCharset)), DataAccess.StringResolver.DecodeString(14L, null, 994173256, 0), ConnectionOption.DecodeString(3, 1116035814, 2), DataAccess.StringResolver.DecodeString(6L, null, 994179520, 3), ordinal++, MelmeTro.Formatters.toitalic.DecodeString(991554488, '\u009B', 3), false, true, null, DataAccess.ResponseParser.DecodeStringAlternate(2, 333513040, 'Q'), DataAccess.ResponseParser.DecodeStringAlternate(7, 333513045, '+'), DataAccess.ResponseParser.DecodeStringAlternate(8, 333513050, 'ï'), false, null, false));
          CachedColumnsSenary.Add(MetadataUtil.GetColumnDescriptor(DataAccess.ResponseParser.DecodeStringFromTable(1, 851954849, '¸'), DataAccess.DaemonDataSourceFactory.ResolveName('\u008E', 3, 1485138350, typeof(DataAccess.ArchiveReader)), DataAccess.StringResolver.DecodeString(2L, null, 994173262, 6), DataAccess.ReturnValueCommand.DecodeTableEntry(1079446849, 21, 5, 13L), DataAccess.StringResolver.DecodeString(12L, null, 994179524, 7), ordinal++, MelmeTro.Formatters.toitalic.DecodeString(991554493, '«', 6), false, true, null, DataAccess.ResponseParser.DecodeStringAlternate(4, 333513046, 'I'), DataAccess.ResponseParser.DecodeStringAlternate(0, 333513042, '¬'), DataAccess.ResponseParser.DecodeStringAlternate(5, 333513047, '"'), false, null, false));
          CachedColumnsSenary.Add(MetadataUtil.GetColumnDescriptor(DataAccess.ResponseParser.DecodeStringFromTable(5, 851954853, '\u001D'), DataAccess.DaemonDataSourceFactory.ResolveName('ó', 5, 1485138344, typeof(DataAccess.FeedContext)), DataAccess.StringResolver.DecodeString(9L, null, 994173262, 6), MIMEPart.DecodeString(null, 5, '\u001B', 278972603), DataAccess.StringResolver.DecodeString(9L, null, 994154041, 6), ordinal++, MIMEPart.DecodeString(null, 4, '\u0002', 278967389), false, true, null, DataAccess.ResponseParser.DecodeStringAlternate(3, 333513041, '£'), DataAccess.ResponseParser.DecodeStringAlternate(6, 333513044, 'P'), DataAccess.ResponseParser.DecodeStringAlternate(5, 333513047, '\u0096'), false, null, false));
          CachedColumnsSenary.Add(MetadataUtil.GetColumnDescriptor(DataAccess.ResponseParser.DecodeStringFromTable(8, 851954856, 'g'), DataAccess.DaemonDataSourceFactory.ResolveName('?', 3, 1485138350, typeof(Community.CsharpSqlite.Sqlite3.dxPC_Init)), DataAccess.StringResolver.DecodeString(9L, null, 994173259, 3), DataAccess.ReturnValueCommand.DecodeTableEntry(1079449469, 23, 6, 1L), DataAccess.StringResolver.DecodeString(4L, null, 994154039, 8), ordinal++, MIMEPart.DecodeString(null, 1, '\u009B', 278967384), false, true, null, DataAccess.ResponseParser.DecodeStringAlternate(7, 333513045, 'Y'), DataAccess.ResponseParser.DecodeStringAlternate(0, 333513042, '\u001A'), DataAccess.ResponseParser.DecodeStringAlternate(4, 333513046, '5'), false, null, false));
          // Ordinals 6, 7 and 8 (this entry and the next two) pass false for the second flag.
          // Ordinals 0 through 5 and 9 pass true.
          CachedColumnsSenary.Add(MetadataUtil.GetColumnDescriptor(DataAccess.ResponseParser.DecodeStringFromTable(7, 851954855, '#'), DataAccess.DaemonDataSourceFactory.ResolveName('\u008A', 5, 1485138344, typeof(DataAccess.ArchiveHeader)), DataAccess.StringResolver.DecodeString(5L, null, 994173257, 1), nsoftware.IPWorks.ECertMgr.DecodeString(5, 6, 675276148), DataAccess.StringResolver.DecodeString(12L, null, 994154047, 0), ordinal++, MelmeTro.Formatters.toitalic.DecodeString(991554483, 'u', 8), false, false, null, DataAccess.ResponseParser.DecodeStringAlternate(0, 333513042, '¦'), DataAccess.ResponseParser.DecodeStringAlternate(6, 333513044, '8'), DataAccess.ResponseParser.DecodeStringAlternate(7, 333513045, '7'), false, null, false));
          CachedColumnsSenary.Add(MetadataUtil.GetColumnDescriptor(DataAccess.ResponseParser.DecodeStringFromTable(5, 851954853, 'Á'), DataAccess.DaemonDataSourceFactory.ResolveName('ä', 0, 1485138349, typeof(DataAccess.DecoderKey)), DataAccess.StringResolver.DecodeString(7L, null, 994173257, 1), ConnectionOption.DecodeString(14, 1116035858, 4), DataAccess.StringResolver.DecodeString(0L, null, 994154046, 1), ordinal++, MelmeTro.Formatters.toitalic.DecodeString(991554494, '¨', 5), false, false, null, DataAccess.ResponseParser.DecodeStringAlternate(7, 333513045, 'Y'), DataAccess.ResponseParser.DecodeStringAlternate(6, 333513044, 'Æ'), DataAccess.ResponseParser.DecodeStringAlternate(7, 333513045, 'Ò'), false, null, false));
          CachedColumnsSenary.Add(MetadataUtil.GetColumnDescriptor(DataAccess.ResponseParser.DecodeStringFromTable(2, 851954850, '/'), DataAccess.DaemonDataSourceFactory.ResolveName('Ò', 0, 1485138349, typeof(DataAccess.ValueCache)), DataAccess.StringResolver.DecodeString(5L, null, 994173262, 6), MIMEPart.DecodeString(null, 8, '×', 278965443), DataAccess.StringResolver.DecodeString(15L, null, 994154047, 0), ordinal++, DataAccess.ReturnValueCommand.DecodeTableEntry(1079457925, 4, 1, 2L), false, false, null, DataAccess.ResponseParser.DecodeStringAlternate(7, 333513045, 'ã'), DataAccess.ResponseParser.DecodeStringAlternate(4, 333513046, 'É'), DataAccess.ResponseParser.DecodeStringAlternate(2, 333513040, '\u001E'), false, null, false));
          // Final entry, ordinal 9. It is the only entry in this list that passes true for the
          // first flag.
          CachedColumnsSenary.Add(MetadataUtil.GetColumnDescriptor(DataAccess.ResponseParser.DecodeStringFromTable(3, 851954851, '}'), DataAccess.DaemonDataSourceFactory.ResolveName('s', 6, 1485138347, typeof(DataAccess.SqlInsertStatement2)), DataAccess.StringResolver.DecodeString(7L, null, 994173259, 3), MIMEPart.DecodeString(null, 0, '\u001D', 278972582), DataAccess.StringResolver.DecodeString(5L, null, 994179523, 0), ordinal++, MelmeTro.Formatters.toitalic.DecodeString(991554492, 'ï', 7), true, true, null, DataAccess.ResponseParser.DecodeStringAlternate(3, 333513041, '\u008C'), DataAccess.ResponseParser.DecodeStringAlternate(0, 333513042, '\u0081'), DataAccess.ResponseParser.DecodeStringAlternate(8, 333513050, '°'), false, null, false));
        }
      } finally {
        // Paired with the call before the try in this method. It runs on both the normal path and
        // the exception path.
        DataAccess.QueryParser3.Release(lockTarget, 78, 107);
      }
      // Ten entries go into the returned collection in Add order, so index and ordinal agree for
      // each column.
      return new ColumnCollection(CachedColumnsSenary.ToArray(typeof(EvdeFen.Sql.ColumnInfo)));
    }

    /// <summary>
    /// Two descriptors at ordinals 0 and 1, each passing false and then true for the first flag
    /// pair. Caching and bracketing follow the other three methods, with CachedColumnsNonary as the
    /// cache field.
    /// </summary>
    private ColumnCollection GetIndexColumns() {
      object lockTarget = syncRoot;
      DataAccess.QueryParser3.Release(lockTarget, 498, 470);
      try {
        // As in the other methods, the null test is the only thing that decides whether to build.
        // A non-null field with any contents is returned as it is.
        if (CachedColumnsNonary == null) {
          CachedColumnsNonary = new MelmeTro.core.j2cs.JavaArrayList<EvdeFen.Sql.ColumnInfo>();
          int ordinal = 0;
          // First of two entries, ordinal 0. Its third argument comes from the same table decoder
          // as its first, with different arguments.
          CachedColumnsNonary.Add(MetadataUtil.GetColumnDescriptor(DataAccess.ResponseParser.DecodeStringFromTable(1, 851954849, '%'), DataAccess.DaemonDataSourceFactory.ResolveName('\u0098', 1, 1485138348, typeof(Community.CsharpSqlite.Sqlite3.dxShmUnmap)), DataAccess.ResponseParser.DecodeStringFromTable(8, 851940984, '\n'), MIMEPart.DecodeString(null, 7, 'g', 278969729), DataAccess.StringResolver.DecodeString(15L, null, 994154041, 6), ordinal++, MelmeTro.Formatters.toitalic.DecodeString(991554483, 'ù', 8), false, true, null, DataAccess.ResponseParser.DecodeStringAlternate(4, 333513046, '\u00AD'), DataAccess.ResponseParser.DecodeStringAlternate(3, 333513041, 'Ó'), DataAccess.ResponseParser.DecodeStringAlternate(3, 333513041, '\u009B'), false, null, false));
          CachedColumnsNonary.Add(MetadataUtil.GetColumnDescriptor(DataAccess.ResponseParser.DecodeStringFromTable(1, 851954849, '\u0002'), DataAccess.DaemonDataSourceFactory.ResolveName('=', 2, 1485138351, typeof(DataAccess.SignerKey)), DataAccess.ResponseParser.DecodeStringFromTable(6, 851940982, '¿'), MelmeTro.Formatters.toitalic.DecodeString(991556600, '.', 0), ConnectionOption.DecodeString(10, 1116036565, 6), ordinal++, MelmeTro.Formatters.toitalic.DecodeString(991554492, 'b', 7), false, true, null, DataAccess.ResponseParser.DecodeStringAlternate(4, 333513046, '\u0018'), DataAccess.ResponseParser.DecodeStringAlternate(0, 333513042, 'ø'), DataAccess.ResponseParser.DecodeStringAlternate(1, 333513043, 'ä'), false, null, false));
        }
      } finally {
        // Closing call for this method. It runs before the return below, whether or not the try
        // block completed.
        DataAccess.QueryParser3.Release(lockTarget, 374, 339);
      }
      // A new collection is created on every call, so two calls give distinct ColumnCollection
      // objects built from the same cached list.
      return new ColumnCollection(CachedColumnsNonary.ToArray(typeof(EvdeFen.Sql.ColumnInfo)));
    }
  }
}
