/*
 * Provides two fixed column layouts for metadata results, each built once into a static list and
 * reused by later calls. Both methods follow the same path. Each takes the shared syncRoot lock
 * and, if its static list is still null, fills it with ColumnInfo entries from
 * MetadataUtil.GetColumnDescriptor. It then releases the lock and wraps the list's contents in a
 * new ColumnCollection. The two lists are separate fields guarded by one lock object, so building
 * one layout makes a concurrent build of the other wait.
 */
using EvdeFen.Sql;
using MelmeTro.core.j2cs;
using DataAccess;

namespace MelmeTro.core {
	internal partial class MetadataQueryContext : ProxyIDataAccess, IQueryEvaluation {

    /// <summary>
    /// Returns the ten-column layout held in CachedColumnsOctonary; only the first caller builds
    /// the descriptors, and later calls just wrap the cached list again.
    /// </summary>
    private ColumnCollection BuildPrimaryColumns2() {
      // Local counter passed as the sixth argument of each descriptor; its post-increment gives
      // the ten columns the values 0 through 9 in the order of the Add calls.
      int i = 0;

      // Holding syncRoot across the null check and the fill makes them one step, so two threads
      // arriving together cannot both build the list or add the same columns twice.
      lock (MetadataQueryContext.syncRoot) {

        // Null means no call has built this layout yet; this code never sets the field back to
        // null, so the descriptor calls below run at most once while it stays assigned.
        if (MetadataQueryContext.CachedColumnsOctonary == null) {
          // The field is assigned before any column is added. Other threads cannot see the list
          // half built, because they wait at the lock. If a descriptor call throws, the field
          // stays non-null with only the columns added so far. Later calls then skip this block
          // and return that shorter list.
          MetadataQueryContext.CachedColumnsOctonary = new JavaArrayList<ColumnInfo>();
          // Each call passes sixteen arguments: five values from decoding helpers, the running
          // counter, one more decoded value, then false, true, null, three decoded values, and
          // false, null, false. The fixed values are identical in every column of both layouts, so
          // only the decoded values and the counter tell columns apart. The reset of i here
          // repeats the zero it was declared with.
          i = 0; MetadataQueryContext.CachedColumnsOctonary.Add(MetadataUtil.GetColumnDescriptor(ResponseParser.DecodeStringFromTable(8, 851954856, 'Â'), DaemonDataSourceFactory.ResolveName('\u009A', 8, 1485138341, typeof(ChainedCodec)), StringResolver.DecodeString(15L, null, 994152539, 6), ResponseParser.DecodeStringAlternate(0, 333521032, 'Ã'), StringResolver.DecodeString(12L, null, 994154039, 8), i++, MelmeTro.Formatters.toitalic.DecodeString(991554488, '\u001E', 3), false, true, null, ResponseParser.DecodeStringAlternate(8, 333513050, 'c'), ResponseParser.DecodeStringAlternate(6, 333513044, 'u'), ResponseParser.DecodeStringAlternate(3, 333513041, '\r'), false, null, false));
          // Gets counter value 1; moving this line changes only that number, since every other
          // argument is written out in full on the line.
          MetadataQueryContext.CachedColumnsOctonary.Add(MetadataUtil.GetColumnDescriptor(ResponseParser.DecodeStringFromTable(3, 851954851, '\u0004'), DaemonDataSourceFactory.ResolveName('¬', 8, 1485138341, typeof(CompositeReader)), StringResolver.DecodeString(2L, null, 994152541, 0), ReturnValueCommand.DecodeTableEntry(1079457058, 11, 4, 0L), StringResolver.DecodeString(10L, null, 994154044, 3), i++, MelmeTro.Formatters.toitalic.DecodeString(991554492, 'E', 7), false, true, null, ResponseParser.DecodeStringAlternate(4, 333513046, 'ó'), ResponseParser.DecodeStringAlternate(2, 333513040, 'ð'), ResponseParser.DecodeStringAlternate(0, 333513042, '\u009B'), false, null, false));
          // Like the other ResolveName calls, this one also takes a Type as its last argument, and
          // that Type differs from column to column.
          MetadataQueryContext.CachedColumnsOctonary.Add(MetadataUtil.GetColumnDescriptor(ResponseParser.DecodeStringFromTable(6, 851954854, 'ê'), DaemonDataSourceFactory.ResolveName('Ú', 4, 1485138345, typeof(FileHandle)), StringResolver.DecodeString(14L, null, 994152543, 2), MIMEPart.DecodeString(null, 8, 'î', 278969623), DaemonDataSourceFactory.ResolveName('ë', 5, 1485122811, typeof(EmptyRowsResultSet)), i++, MelmeTro.Formatters.toitalic.DecodeString(991554491, '\u0007', 0), false, true, null, ResponseParser.DecodeStringAlternate(1, 333513043, '\u0091'), ResponseParser.DecodeStringAlternate(8, 333513050, '\u0016'), ResponseParser.DecodeStringAlternate(1, 333513043, '\u0098'), false, null, false));
          MetadataQueryContext.CachedColumnsOctonary.Add(MetadataUtil.GetColumnDescriptor(ResponseParser.DecodeStringFromTable(3, 851954851, ':'), DaemonDataSourceFactory.ResolveName('\u000E', 5, 1485138344, typeof(Community.CsharpSqlite.Sqlite3.dxWalCallback)), StringResolver.DecodeString(14L, null, 994152543, 2), ConnectionOption.DecodeString(9, 1116035673, 0), StringResolver.DecodeString(2L, null, 994154039, 8), i++, MelmeTro.Formatters.toitalic.DecodeString(991554493, '[', 6), false, true, null, ResponseParser.DecodeStringAlternate(6, 333513044, 'W'), ResponseParser.DecodeStringAlternate(4, 333513046, '\u0089'), ResponseParser.DecodeStringAlternate(1, 333513043, 'N'), false, null, false));
          MetadataQueryContext.CachedColumnsOctonary.Add(MetadataUtil.GetColumnDescriptor(ResponseParser.DecodeStringFromTable(5, 851954853, '\u0019'), DaemonDataSourceFactory.ResolveName('\u0083', 1, 1485138348, typeof(SignedMessagePart)), StringResolver.DecodeString(11L, null, 994152541, 0), ResponseParser.DecodeStringFromTable(5, 851965929, 'Ô'), StringResolver.DecodeString(15L, null, 994154047, 0), i++, MelmeTro.Formatters.toitalic.DecodeString(991554491, '%', 0), false, true, null, ResponseParser.DecodeStringAlternate(7, 333513045, '\u0081'), ResponseParser.DecodeStringAlternate(1, 333513043, 'z'), ResponseParser.DecodeStringAlternate(2, 333513040, 'l'), false, null, false));
          MetadataQueryContext.CachedColumnsOctonary.Add(MetadataUtil.GetColumnDescriptor(ResponseParser.DecodeStringFromTable(4, 851954852, ' '), DaemonDataSourceFactory.ResolveName('Ø', 2, 1485138351, typeof(Community.CsharpSqlite.Sqlite3.Sqlite3Config)), StringResolver.DecodeString(6L, null, 994152533, 8), ResponseParser.DecodeStringFromTable(1, 851942349, 'N'), nsoftware.IPWorks.ECertMgr.DecodeString(10, 2, 675276251), i++, StringResolver.DecodeString(0L, null, 994161664, 6), false, true, null, ResponseParser.DecodeStringAlternate(7, 333513045, 'Ç'), ResponseParser.DecodeStringAlternate(4, 333513046, '\u007F'), ResponseParser.DecodeStringAlternate(2, 333513040, '·'), false, null, false));
          // Counter value 6; the fourth argument here comes from a helper that also takes a Type,
          // unlike the plain decoders used for that position in most rows.
          MetadataQueryContext.CachedColumnsOctonary.Add(MetadataUtil.GetColumnDescriptor(ResponseParser.DecodeStringFromTable(7, 851954855, 'ô'), DaemonDataSourceFactory.ResolveName('\u009D', 5, 1485138344, typeof(CriteriaValue)), StringResolver.DecodeString(9L, null, 994152533, 8), TDS.Core.TDS_Token.DecodeCachedString(typeof(PooledHTTPS), 8, 1094177618), nsoftware.IPWorks.ECertMgr.DecodeString(13, 8, 675276241), i++, StringResolver.DecodeString(13L, null, 994161666, 4), false, true, null, ResponseParser.DecodeStringAlternate(1, 333513043, '\u001C'), ResponseParser.DecodeStringAlternate(6, 333513044, '.'), ResponseParser.DecodeStringAlternate(2, 333513040, '@'), false, null, false));
          MetadataQueryContext.CachedColumnsOctonary.Add(MetadataUtil.GetColumnDescriptor(ResponseParser.DecodeStringFromTable(6, 851954854, '\u008E'), DaemonDataSourceFactory.ResolveName('ì', 3, 1485138350, typeof(Community.CsharpSqlite.Sqlite3.Schema)), StringResolver.DecodeString(2L, null, 994152543, 2), ReturnValueCommand.DecodeTableEntry(1079446878, 30, 3, 3L), MIMEPart.DecodeString(null, 3, 'R', 278972909), i++, MIMEPart.DecodeString(null, 0, 'ø', 278964194), false, true, null, ResponseParser.DecodeStringAlternate(6, 333513044, '\u008B'), ResponseParser.DecodeStringAlternate(4, 333513046, 'Ò'), ResponseParser.DecodeStringAlternate(4, 333513046, '?'), false, null, false));
          MetadataQueryContext.CachedColumnsOctonary.Add(MetadataUtil.GetColumnDescriptor(ResponseParser.DecodeStringFromTable(7, 851954855, '×'), DaemonDataSourceFactory.ResolveName('e', 8, 1485138341, typeof(execmodel.BaseValue.DateTimeReverseComparison)), StringResolver.DecodeString(12L, null, 994152537, 4), ConnectionOption.DecodeString(9, 1116035658, 7), StringResolver.DecodeString(2L, null, 994154039, 8), i++, MelmeTro.Formatters.toitalic.DecodeString(991554494, '5', 5), false, true, null, ResponseParser.DecodeStringAlternate(2, 333513040, '~'), ResponseParser.DecodeStringAlternate(1, 333513043, 'h'), ResponseParser.DecodeStringAlternate(0, 333513042, '>'), false, null, false));
          // Last column, counter value 9. The number of Add calls fixes the width of the
          // collection, so adding or removing a line changes the column count every caller sees.
          MetadataQueryContext.CachedColumnsOctonary.Add(MetadataUtil.GetColumnDescriptor(ResponseParser.DecodeStringFromTable(2, 851954850, 'ð'), DaemonDataSourceFactory.ResolveName('\u00A0', 5, 1485138344, typeof(DateFunctions)), StringResolver.DecodeString(9L, null, 994152536, 5), MIMEPart.DecodeString(null, 7, '\u008F', 278972410), MIMEPart.DecodeString(null, 0, '\u0097', 278972910), i++, MIMEPart.DecodeString(null, 5, 'Ù', 278964199), false, true, null, ResponseParser.DecodeStringAlternate(6, 333513044, '\u000B'), ResponseParser.DecodeStringAlternate(3, 333513041, 'å'), ResponseParser.DecodeStringAlternate(5, 333513047, 'û'), false, null, false));
        }
      }

      // Runs after the lock is released. By then every caller has passed through the locked block,
      // so the list is assigned and filled. Each call builds a new ColumnCollection from an array
      // of the cached entries, so the descriptors are created only once.
      return new ColumnCollection(MetadataQueryContext.CachedColumnsOctonary.ToArray(typeof(ColumnInfo)));
    }

    /// <summary>
    /// Same pattern as the ten-column layout, but it fills the separate static fallbackColumns list
    /// with five columns.
    /// </summary>
    private ColumnCollection BuildFallbackColumns() {
      // A separate local counter, so this layout's counter values also start at 0 and run 0
      // through 4, independent of the other list.
      int i = 0;

      // Uses the same syncRoot object as the ten-column layout, so the two lazy builds never run
      // at the same time.
      lock (MetadataQueryContext.syncRoot) {

        // Checked separately from CachedColumnsOctonary, so building one layout never builds or
        // resets the other.
        if (MetadataQueryContext.fallbackColumns == null) {
          // Assigned before the columns are added, so the partial-failure behaviour of the other
          // list applies here too.
          MetadataQueryContext.fallbackColumns = new JavaArrayList<ColumnInfo>();
          // Counter value 0. The third argument in this layout comes from a different decoding
          // helper than in the ten-column list, while the fixed flag values stay the same.
          i = 0; MetadataQueryContext.fallbackColumns.Add(MetadataUtil.GetColumnDescriptor(ResponseParser.DecodeStringFromTable(5, 851954853, 'ô'), DaemonDataSourceFactory.ResolveName('R', 4, 1485138345, typeof(ByteBuffer3)), MelmeTro.Formatters.toitalic.DecodeString(991530343, '\u0013', 0), ResponseParser.DecodeStringAlternate(6, 333521038, '\u001C'), StringResolver.DecodeString(7L, null, 994154041, 6), i++, MelmeTro.Formatters.toitalic.DecodeString(991554494, '"', 5), false, true, null, ResponseParser.DecodeStringAlternate(3, 333513041, '\u0093'), ResponseParser.DecodeStringAlternate(1, 333513043, 'O'), ResponseParser.DecodeStringAlternate(2, 333513040, '6'), false, null, false));
          MetadataQueryContext.fallbackColumns.Add(MetadataUtil.GetColumnDescriptor(ResponseParser.DecodeStringFromTable(2, 851954850, 'À'), DaemonDataSourceFactory.ResolveName('\u009D', 5, 1485138344, typeof(ColumnTypeDbFactory)), MelmeTro.Formatters.toitalic.DecodeString(991530337, 'ü', 6), ReturnValueCommand.DecodeTableEntry(1079457060, 9, 2, 14L), StringResolver.DecodeString(13L, null, 994154046, 1), i++, MelmeTro.Formatters.toitalic.DecodeString(991554494, '\u0098', 5), false, true, null, ResponseParser.DecodeStringAlternate(3, 333513041, ']'), ResponseParser.DecodeStringAlternate(2, 333513040, 'Î'), ResponseParser.DecodeStringAlternate(5, 333513047, 'Î'), false, null, false));
          MetadataQueryContext.fallbackColumns.Add(MetadataUtil.GetColumnDescriptor(ResponseParser.DecodeStringFromTable(5, 851954853, '¯'), DaemonDataSourceFactory.ResolveName('|', 7, 1485138346, typeof(CacheTableModifier)), MelmeTro.Formatters.toitalic.DecodeString(991530343, '~', 0), ReturnValueCommand.DecodeTableEntry(1079444144, 6, 4, 4L), StringResolver.DecodeString(11L, null, 994154043, 4), i++, MelmeTro.Formatters.toitalic.DecodeString(991554490, '¯', 1), false, true, null, ResponseParser.DecodeStringAlternate(2, 333513040, ';'), ResponseParser.DecodeStringAlternate(0, 333513042, 'W'), ResponseParser.DecodeStringAlternate(2, 333513040, '\u0099'), false, null, false));
          // Here the fifth argument also comes from ResolveName with a Type, as on one row of the
          // other layout, rather than from a plain decoder.
          MetadataQueryContext.fallbackColumns.Add(MetadataUtil.GetColumnDescriptor(ResponseParser.DecodeStringFromTable(7, 851954855, 'À'), DaemonDataSourceFactory.ResolveName('Ø', 7, 1485138346, typeof(nsoftware.IPWorksEncrypt.EElgamal)), MelmeTro.Formatters.toitalic.DecodeString(991530351, 'á', 8), MelmeTro.Formatters.toitalic.DecodeString(991553330, '¶', 0), DaemonDataSourceFactory.ResolveName('I', 0, 1485122814, typeof(Community.CsharpSqlite.Sqlite3.smdxFindFunction)), i++, MelmeTro.Formatters.toitalic.DecodeString(991554493, 'v', 6), false, true, null, ResponseParser.DecodeStringAlternate(5, 333513047, '\u008C'), ResponseParser.DecodeStringAlternate(7, 333513045, ','), ResponseParser.DecodeStringAlternate(4, 333513046, '&'), false, null, false));
          // Last of the five columns, counter value 4; callers of this layout depend on it having
          // exactly this many entries in this order.
          MetadataQueryContext.fallbackColumns.Add(MetadataUtil.GetColumnDescriptor(ResponseParser.DecodeStringFromTable(2, 851954850, '\u0087'), DaemonDataSourceFactory.ResolveName('\u0003', 0, 1485138349, typeof(MelmeTro.Formatters.isless)), MelmeTro.Formatters.toitalic.DecodeString(991530340, '½', 3), StringResolver.DecodeString(4L, null, 994153840, 8), DaemonDataSourceFactory.ResolveName('\\', 1, 1485122815, typeof(nsoftware.IPWorksEncrypt.DefaultEIDEAEvents)), i++, MelmeTro.Formatters.toitalic.DecodeString(991554495, '\u0003', 4), false, true, null, ResponseParser.DecodeStringAlternate(8, 333513050, '×'), ResponseParser.DecodeStringAlternate(8, 333513050, '\u0008'), ResponseParser.DecodeStringAlternate(4, 333513046, '*'), false, null, false));
        }
      }

      // Like the other method, it returns a new ColumnCollection on each call. It reads the list
      // outside the lock, which is possible only because every caller has already passed through
      // the locked build above.
      return new ColumnCollection(MetadataQueryContext.fallbackColumns.ToArray(typeof(ColumnInfo)));
    }

  }
}
