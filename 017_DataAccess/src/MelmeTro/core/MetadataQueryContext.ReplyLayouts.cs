/*
 * Builds and caches two fixed tables of column descriptors for the metadata query context, one
 * table per method, each filled the first time it is asked for. Both methods take the shared
 * syncRoot lock and test their own cache field for null. On the first call they fill a new
 * JavaArrayList with MetadataUtil.GetColumnDescriptor results whose position numbers start at
 * zero. They then release the lock and wrap the list's ToArray result in a new ColumnCollection.
 * Only the first call to each method pays the build cost; later calls reuse the cached list. The
 * two methods share the lock but not their cache fields, so neither needs the other to have run.
 */
using EvdeFen.Sql;
using MelmeTro.core.j2cs;
namespace MelmeTro.core
{
    internal partial class MetadataQueryContext : ProxyIDataAccess, IQueryEvaluation
    {

        /// <summary>
        /// Returns the twelve-column layout held in CachedColumnsSecondary and builds it on first
        /// use. The field this method fills is CachedColumnsSecondary, and BuildSecondaryColumns
        /// fills CachedColumnsTertiary, so trace each cache by the field name used in the code
        /// rather than by the method name.
        /// </summary>
        private ColumnCollection BuildPrimaryColumns()
        {
            // Holding syncRoot across both the null test and the whole fill means two threads
            // calling at once cannot both see null and each start a list. The second thread waits
            // and then finds the field set. BuildSecondaryColumns locks the same object, so builds
            // of the two tables also run one after the other.
            lock (syncRoot)
            {
                // Only the first caller that finds the field null builds the layout; every later
                // call goes straight to the return below and works from the existing list.
                if (CachedColumnsSecondary == null)
                {
                    // The field is assigned before any descriptor is added. If a resolver or
                    // GetColumnDescriptor call throws partway through, the field stays non-null
                    // and holds only the columns added so far. Later calls then return that
                    // shorter list instead of retrying the build.
                    CachedColumnsSecondary = new JavaArrayList<ColumnInfo>();
                    // Position counter passed as the sixth argument to each descriptor. The
                    // postfix increment passes the current value to the call and then advances it,
                    // so the first entry gets 0 and the twelfth gets 11.
                    int colNum = 0;
                    // Position 0. Every entry in this list passes the same fixed literals in the
                    // same slots: false and true as the eighth and ninth arguments, null as the
                    // tenth, and false, null, false as the last three. Only the string arguments
                    // and the position change from entry to entry.
                    CachedColumnsSecondary
                    .Add(MetadataUtil.GetColumnDescriptor(DataAccess.ResponseParser.DecodeStringFromTable(5, 851954853, '²'),
                        DataAccess.DaemonDataSourceFactory.ResolveName('\u009F', 4, 1485138345, typeof(HttpClientSettings)),
                        DataAccess.DaemonDataSourceFactory.ResolveName('¦', 3, 1485122472, typeof(nsoftware.IPWorks.IEXMLEvents)),
                        DataAccess.ResponseParser.DecodeStringAlternate(4, 333521036, '¹'),
                        DataAccess.StringResolver.DecodeString(9L, null, 994154039, 8), colNum++,
                        MelmeTro.Formatters.toitalic.ResolveString(991554488, 't', 3), false, true, null,
                        DataAccess.ResponseParser.DecodeStringAlternate(8, 333513050, '\r'),
                        DataAccess.ResponseParser.DecodeStringAlternate(5, 333513047, '\u001C'),
                        DataAccess.ResponseParser.DecodeStringAlternate(6, 333513044, 'Û'), false, null, false));
                    // Position 1. The fourth argument here comes from
                    // ReturnValueCommand.DecodeTableEntry rather than a ResponseParser call, so
                    // entries in this table do not all draw that slot from the same resolver.
                    CachedColumnsSecondary
                    .Add(MetadataUtil.GetColumnDescriptor(DataAccess.ResponseParser.DecodeStringFromTable(0, 851954848, '\u00A0'),
                        DataAccess.DaemonDataSourceFactory.ResolveName('¹', 4, 1485138345, typeof(DataAccess.DefaultOptions)),
                        DataAccess.DaemonDataSourceFactory.ResolveName('Î', 3, 1485122472, typeof(SqlAlterTableStatement)),
                        DataAccess.ReturnValueCommand.DecodeTableEntry(1079457059, 15, 5, 8L),
                        DataAccess.StringResolver.DecodeString(11L, null, 994154042, 5), colNum++,
                        MelmeTro.Formatters.toitalic.ResolveString(991554491, '\u0013', 0), false, true, null,
                        DataAccess.ResponseParser.DecodeStringAlternate(6, 333513044, 'Ç'),
                        DataAccess.ResponseParser.DecodeStringAlternate(4, 333513046, 'þ'),
                        DataAccess.ResponseParser.DecodeStringAlternate(2, 333513040, 'x'), false, null, false));
                    // Position 2. Its fifth argument comes from
                    // DaemonDataSourceFactory.ResolveName with a type argument, whereas the two
                    // entries before it use StringResolver.DecodeString there. Its fourth argument
                    // comes from MIMEPart.DecodeText.
                    CachedColumnsSecondary
                    .Add(MetadataUtil.GetColumnDescriptor(DataAccess.ResponseParser.DecodeStringFromTable(3, 851954851, '\u0089'),
                        DataAccess.DaemonDataSourceFactory.ResolveName('À', 8, 1485138341, typeof(DataAccess.BinaryFieldOps)),
                        DataAccess.DaemonDataSourceFactory.ResolveName('ã', 7, 1485122476, typeof(DataAccess.ShortMessage)),
                        MIMEPart.DecodeText(null, 2, '\n', 278969629),
                        DataAccess.DaemonDataSourceFactory.ResolveName('}', 4, 1485122810, typeof(DataAccess.SpecializedWindowFunction)), colNum++,
                        MelmeTro.Formatters.toitalic.ResolveString(991554493, '\u0008', 6), false, true, null,
                        DataAccess.ResponseParser.DecodeStringAlternate(2, 333513040, 'Í'),
                        DataAccess.ResponseParser.DecodeStringAlternate(2, 333513040, 'ù'),
                        DataAccess.ResponseParser.DecodeStringAlternate(5, 333513047, '~'), false, null, false));
                    // Position 3. Each position comes from the value colNum has at the time of the
                    // call, so an entry's number depends only on how many Add calls come before
                    // it. Inserting a new entry above this one would move every later entry up by
                    // one.
                    CachedColumnsSecondary
                    .Add(MetadataUtil.GetColumnDescriptor(DataAccess.ResponseParser.DecodeStringFromTable(3, 851954851, '\u0007'),
                        DataAccess.DaemonDataSourceFactory.ResolveName('T', 1, 1485138348, typeof(DataAccess.SessionCommandHandler)),
                        DataAccess.DaemonDataSourceFactory.ResolveName('a', 3, 1485122472, typeof(execmodel.IDataAccessExt)),
                        DataAccess.ResponseParser.DecodeStringFromTable(2, 851965934, '\u0018'),
                        DataAccess.DaemonDataSourceFactory.ResolveName('x', 1, 1485122815, typeof(Community.CsharpSqlite.Sqlite3.dxSetSystemCall)), colNum++,
                        MelmeTro.Formatters.toitalic.ResolveString(991554493, '\u0017', 6), false, true, null,
                        DataAccess.ResponseParser.DecodeStringAlternate(4, 333513046, 'ø'),
                        DataAccess.ResponseParser.DecodeStringAlternate(7, 333513045, '\u008B'),
                        DataAccess.ResponseParser.DecodeStringAlternate(8, 333513050, '_'), false, null, false));
                    // Position 4. Here and in the next entry, the fifth argument comes from
                    // ECertMgr.LookupString and the seventh from StringResolver.DecodeString. Most
                    // other entries in this table use toitalic.ResolveString for the seventh.
                    CachedColumnsSecondary
                    .Add(MetadataUtil.GetColumnDescriptor(DataAccess.ResponseParser.DecodeStringFromTable(2, 851954850, 'n'),
                        DataAccess.DaemonDataSourceFactory.ResolveName('+', 0, 1485138349, typeof(Community.CsharpSqlite.Sqlite3.dxDeviceCharacteristics)),
                        DataAccess.DaemonDataSourceFactory.ResolveName('\n', 2, 1485122473, typeof(MelmeTro.Formatters.arraymin)),
                        DataAccess.ReturnValueCommand.DecodeTableEntry(1079456136, 6, 8, 0L),
                        nsoftware.IPWorks.ECertMgr.LookupString(15, 5, 675276252), colNum++,
                        DataAccess.StringResolver.DecodeString(8L, null, 994161678, 8), false, true, null,
                        DataAccess.ResponseParser.DecodeStringAlternate(6, 333513044, 'l'),
                        DataAccess.ResponseParser.DecodeStringAlternate(5, 333513047, 'k'),
                        DataAccess.ResponseParser.DecodeStringAlternate(4, 333513046, '|'), false, null, false));
                    // Position 5, built with the same mix of resolvers as the entry before it.
                    CachedColumnsSecondary
                    .Add(MetadataUtil.GetColumnDescriptor(DataAccess.ResponseParser.DecodeStringFromTable(0, 851954848, 'ñ'),
                        DataAccess.DaemonDataSourceFactory.ResolveName('\u0004', 3, 1485138350, typeof(DataAccess.MinHeap)),
                        DataAccess.DaemonDataSourceFactory.ResolveName('ñ', 0, 1485122475, typeof(DataAccess.AesCipher4)),
                        DataAccess.ReturnValueCommand.DecodeTableEntry(1079448837, 14, 7, 6L),
                        nsoftware.IPWorks.ECertMgr.LookupString(1, 6, 675276255), colNum++,
                        DataAccess.StringResolver.DecodeString(9L, null, 994161670, 0), false, true, null,
                        DataAccess.ResponseParser.DecodeStringAlternate(0, 333513042, ')'),
                        DataAccess.ResponseParser.DecodeStringAlternate(4, 333513046, '\u0017'),
                        DataAccess.ResponseParser.DecodeStringAlternate(3, 333513041, 'Ú'), false, null, false));
                    // Position 6. The fourth argument comes from ECertMgr.LookupString, and the
                    // seventh goes back to toitalic.ResolveString.
                    CachedColumnsSecondary
                    .Add(MetadataUtil.GetColumnDescriptor(DataAccess.ResponseParser.DecodeStringFromTable(2, 851954850, 'á'),
                        DataAccess.DaemonDataSourceFactory.ResolveName('Ô', 0, 1485138349, typeof(Community.CsharpSqlite.Sqlite3.sqlite3PrngType)),
                        DataAccess.DaemonDataSourceFactory.ResolveName('\u0095', 6, 1485122477, typeof(DataAccess.StringRecord)),
                        nsoftware.IPWorks.ECertMgr.LookupString(3, 4, 675277403),
                        DataAccess.StringResolver.DecodeString(6L, null, 994154046, 1), colNum++,
                        MelmeTro.Formatters.toitalic.ResolveString(991554492, 'C', 7), false, true, null,
                        DataAccess.ResponseParser.DecodeStringAlternate(4, 333513046, '±'),
                        DataAccess.ResponseParser.DecodeStringAlternate(1, 333513043, 'q'),
                        DataAccess.ResponseParser.DecodeStringAlternate(2, 333513040, '\u0019'), false, null, false));
                    // Position 7. C# evaluates arguments left to right before GetColumnDescriptor
                    // runs, so colNum is read and advanced after the fifth argument's resolver
                    // call and before the seventh's.
                    CachedColumnsSecondary
                    .Add(MetadataUtil.GetColumnDescriptor(DataAccess.ResponseParser.DecodeStringFromTable(6, 851954854, '%'),
                        DataAccess.DaemonDataSourceFactory.ResolveName('\u0096', 6, 1485138347, typeof(nsoftware.IPWorksEncrypt.DefaultETwofishEvents)),
                        DataAccess.DaemonDataSourceFactory.ResolveName('ß', 7, 1485122476, typeof(DataAccess.DateParameterHelper)),
                        DataAccess.ReturnValueCommand.DecodeTableEntry(1079449031, 8, 5, 1L),
                        DataAccess.StringResolver.DecodeString(2L, null, 994154045, 2), colNum++,
                        MelmeTro.Formatters.toitalic.ResolveString(991554494, 'º', 5), false, true, null,
                        DataAccess.ResponseParser.DecodeStringAlternate(0, 333513042, 'E'),
                        DataAccess.ResponseParser.DecodeStringAlternate(1, 333513043, '\u0087'),
                        DataAccess.ResponseParser.DecodeStringAlternate(3, 333513041, '['), false, null, false));
                    // Position 8. Like positions 2 and 3, it uses ResolveName with a type argument
                    // for its fifth value.
                    CachedColumnsSecondary
                    .Add(MetadataUtil.GetColumnDescriptor(DataAccess.ResponseParser.DecodeStringFromTable(8, 851954856, 'H'),
                        DataAccess.DaemonDataSourceFactory.ResolveName('N', 2, 1485138351, typeof(DataAccess.AggregateOperator.AverageAccumulator)),
                        DataAccess.DaemonDataSourceFactory.ResolveName('×', 2, 1485122473, typeof(SpecificationType)),
                        DataAccess.ReturnValueCommand.DecodeTableEntry(1079457223, 0, 3, 1L),
                        DataAccess.DaemonDataSourceFactory.ResolveName('<', 7, 1485122809, typeof(DataAccess.TemplateExpander)), colNum++,
                        MelmeTro.Formatters.toitalic.ResolveString(991554490, ' ', 1), false, true, null,
                        DataAccess.ResponseParser.DecodeStringAlternate(4, 333513046, 'ß'),
                        DataAccess.ResponseParser.DecodeStringAlternate(4, 333513046, 'Ó'),
                        DataAccess.ResponseParser.DecodeStringAlternate(6, 333513044, '"'), false, null, false));
                    // Position 9. From here to the end of the list, every entry takes its fifth
                    // argument from ResolveName.
                    CachedColumnsSecondary
                    .Add(MetadataUtil.GetColumnDescriptor(DataAccess.ResponseParser.DecodeStringFromTable(2, 851954850, '"'),
                        DataAccess.DaemonDataSourceFactory.ResolveName('=', 7, 1485138346, typeof(MelmeTro.Formatters.reverse)),
                        DataAccess.DaemonDataSourceFactory.ResolveName('l', 4, 1485122479, typeof(Community.CsharpSqlite.Sqlite3.AutoincInfo)),
                        nsoftware.IPWorks.ECertMgr.LookupString(14, 8, 675252423),
                        DataAccess.DaemonDataSourceFactory.ResolveName('¾', 8, 1485122806, typeof(DataAccess.CommandBase)), colNum++,
                        MelmeTro.Formatters.toitalic.ResolveString(991554492, '\u0085', 7), false, true, null,
                        DataAccess.ResponseParser.DecodeStringAlternate(2, 333513040, '®'),
                        DataAccess.ResponseParser.DecodeStringAlternate(5, 333513047, '\u0007'),
                        DataAccess.ResponseParser.DecodeStringAlternate(7, 333513045, '?'), false, null, false));
                    // Position 10. Its fourth argument comes from MIMEPart.DecodeText, as at
                    // position 2.
                    CachedColumnsSecondary
                    .Add(MetadataUtil.GetColumnDescriptor(DataAccess.ResponseParser.DecodeStringFromTable(2, 851954850, '\u0007'),
                        DataAccess.DaemonDataSourceFactory.ResolveName('î', 4, 1485138345, typeof(DataAccess.SerializedLoader)),
                        DataAccess.DaemonDataSourceFactory.ResolveName('ð', 5, 1485122478, typeof(DataAccess.HandlerRegistry.ServerHandler)),
                        MIMEPart.DecodeText(null, 2, 'ù', 278969993),
                        DataAccess.DaemonDataSourceFactory.ResolveName('¯', 4, 1485122810, typeof(DataAccess.TypeTokenKind)), colNum++,
                        MelmeTro.Formatters.toitalic.ResolveString(991554483, '\u0018', 8), false, true, null,
                        DataAccess.ResponseParser.DecodeStringAlternate(4, 333513046, '\t'),
                        DataAccess.ResponseParser.DecodeStringAlternate(8, 333513050, 'N'),
                        DataAccess.ResponseParser.DecodeStringAlternate(6, 333513044, 'û'), false, null, false));
                    // Position 11, the last entry, so a completed build leaves twelve descriptors
                    // in the list. It is the only entry in this table whose fourth argument comes
                    // from ResolveName.
                    CachedColumnsSecondary
                    .Add(MetadataUtil.GetColumnDescriptor(DataAccess.ResponseParser.DecodeStringFromTable(0, 851954848, '&'),
                        DataAccess.DaemonDataSourceFactory.ResolveName('~', 8, 1485138341, typeof(execmodel.UnaryFunc)),
                        DataAccess.DaemonDataSourceFactory.ResolveName('\u009A', 2, 1485122473, typeof(DataAccess.NativeSqliteFactory.ValueNormalizingModifier)),
                        DataAccess.DaemonDataSourceFactory.ResolveName('ï', 1, 1485128703, typeof(DataAccess.DirListingItem)),
                        DataAccess.DaemonDataSourceFactory.ResolveName('ã', 7, 1485122809, typeof(WinCharsetMap)), colNum++,
                        MelmeTro.Formatters.toitalic.ResolveString(991554491, 'L', 0), false, true, null,
                        DataAccess.ResponseParser.DecodeStringAlternate(2, 333513040, '»'),
                        DataAccess.ResponseParser.DecodeStringAlternate(8, 333513050, '{'),
                        DataAccess.ResponseParser.DecodeStringAlternate(5, 333513047, '¥'), false, null, false));
                }
            }
            // Runs after the lock is released, and each call builds a new ColumnCollection from
            // the array ToArray produces for the cached list. Because this step is outside the
            // lock, it depends on nothing adding to the list any more; in this file the list is
            // only written inside the null branch above. If the first build throws during an Add
            // call, the exception leaves the method and this line is not reached for that call.
            return new ColumnCollection(CachedColumnsSecondary.ToArray(typeof(ColumnInfo)));
        }
        /// <summary>
        /// Returns the ten-column layout held in CachedColumnsTertiary and builds it on first use.
        /// It follows the same pattern as BuildPrimaryColumns: lock, null test, fill, then wrap
        /// outside the lock.
        /// </summary>
        private ColumnCollection BuildSecondaryColumns()
        {
            // Shares syncRoot with BuildPrimaryColumns, so a first build here waits for any build
            // of the other table that is in progress, and the other way round.
            lock (syncRoot)
            {
                // A non-null field means an earlier call already filled the list, possibly only in
                // part if that call threw; the branch is skipped in both cases.
                if (CachedColumnsTertiary == null)
                {
                    // Assigned before the adds, as in the other method, so a failure partway
                    // through leaves a partial list cached here too.
                    CachedColumnsTertiary = new JavaArrayList<ColumnInfo>();
                    // Counter for this table alone. It restarts at 0 rather than continuing from
                    // the other table, and runs from 0 to 9 across the ten Add calls.
                    int colNum = 0;
                    // Position 0. The fixed literals false, true and null, and the trailing false,
                    // null, false, sit in the same slots as in the other table, so both tables
                    // share that part of their descriptor shape.
                    CachedColumnsTertiary
                    .Add(MetadataUtil.GetColumnDescriptor(DataAccess.ResponseParser.DecodeStringFromTable(8, 851954856, 'e'),
                        DataAccess.DaemonDataSourceFactory.ResolveName('\u000C', 0, 1485138349, typeof(DataAccess.TextBuffer)),
                        DataAccess.DaemonDataSourceFactory.ResolveName('Ã', 3, 1485131947, typeof(TDS.Core.TDS_MsgToken)),
                        MIMEPart.DecodeText(null, 5, '¸', 278969731),
                        DataAccess.StringResolver.DecodeString(4L, null, 994154047, 0), colNum++,
                        MelmeTro.Formatters.toitalic.ResolveString(991554490, 'à', 1), false, true, null,
                        DataAccess.ResponseParser.DecodeStringAlternate(5, 333513047, 'o'),
                        DataAccess.ResponseParser.DecodeStringAlternate(2, 333513040, 'K'),
                        DataAccess.ResponseParser.DecodeStringAlternate(2, 333513040, '\u0087'), false, null, false));
                    // Position 1. Its fifth argument comes from ConnectionOption.DecodeString, a
                    // resolver the other table does not use.
                    CachedColumnsTertiary
                    .Add(MetadataUtil.GetColumnDescriptor(DataAccess.ResponseParser.DecodeStringFromTable(1, 851954849, '\n'),
                        DataAccess.DaemonDataSourceFactory.ResolveName('Í', 6, 1485138347, typeof(nsoftware.core.IDesEvents)),
                        DataAccess.DaemonDataSourceFactory.ResolveName('ý', 8, 1485131936, typeof(EvdeFen.Functions.JSON_MIN)),
                        DataAccess.DaemonDataSourceFactory.ResolveName('@', 6, 1485134521, typeof(DataAccess.TokenType)),
                        ConnectionOption.DecodeString(5, 1116036562, 1), colNum++,
                        MelmeTro.Formatters.toitalic.ResolveString(991554488, '6', 3), false, true, null,
                        DataAccess.ResponseParser.DecodeStringAlternate(4, 333513046, 'o'),
                        DataAccess.ResponseParser.DecodeStringAlternate(2, 333513040, 'i'),
                        DataAccess.ResponseParser.DecodeStringAlternate(1, 333513043, 'w'), false, null, false));
                    // Position 2. The fourth argument comes from
                    // ReturnValueCommand.DecodeTableEntry and the fifth from
                    // StringResolver.DecodeString.
                    CachedColumnsTertiary
                    .Add(MetadataUtil.GetColumnDescriptor(DataAccess.ResponseParser.DecodeStringFromTable(4, 851954852, 'M'),
                        DataAccess.DaemonDataSourceFactory.ResolveName('È', 0, 1485138349, typeof(DataAccess.UserListQuery)),
                        DataAccess.DaemonDataSourceFactory.ResolveName(':', 7, 1485131951, typeof(DataAccess.BigNumber3)),
                        DataAccess.ReturnValueCommand.DecodeTableEntry(1079446874, 16, 7, 10L),
                        DataAccess.StringResolver.DecodeString(2L, null, 994154046, 1), colNum++,
                        MelmeTro.Formatters.toitalic.ResolveString(991554495, 'å', 4), false, true, null,
                        DataAccess.ResponseParser.DecodeStringAlternate(6, 333513044, 'B'),
                        DataAccess.ResponseParser.DecodeStringAlternate(1, 333513043, 'é'),
                        DataAccess.ResponseParser.DecodeStringAlternate(3, 333513041, '\u008C'), false, null, false));
                    // Position 3, again with ConnectionOption.DecodeString in the fifth slot.
                    // Positions 1, 3 and 4 are the entries here that use it.
                    CachedColumnsTertiary
                    .Add(MetadataUtil.GetColumnDescriptor(DataAccess.ResponseParser.DecodeStringFromTable(8, 851954856, 'a'),
                        DataAccess.DaemonDataSourceFactory.ResolveName('ä', 3, 1485138350, typeof(DataAccess.WildcardMatcher)),
                        DataAccess.DaemonDataSourceFactory.ResolveName('©', 7, 1485131951, typeof(RowScanDataType)),
                        nsoftware.IPWorks.ECertMgr.LookupString(15, 0, 675256602),
                        ConnectionOption.DecodeString(2, 1116036564, 7), colNum++,
                        MelmeTro.Formatters.toitalic.ResolveString(991554491, '\u0092', 0), false, true, null,
                        DataAccess.ResponseParser.DecodeStringAlternate(6, 333513044, '¤'),
                        DataAccess.ResponseParser.DecodeStringAlternate(0, 333513042, 'C'),
                        DataAccess.ResponseParser.DecodeStringAlternate(1, 333513043, 'Ã'), false, null, false));
                    // Position 4. The fourth argument comes from
                    // ResponseParser.DecodeStringAlternate, the method that also supplies the last
                    // three string arguments of every entry in both tables.
                    CachedColumnsTertiary
                    .Add(MetadataUtil.GetColumnDescriptor(DataAccess.ResponseParser.DecodeStringFromTable(4, 851954852, 'Ü'),
                        DataAccess.DaemonDataSourceFactory.ResolveName('³', 6, 1485138347, typeof(DataAccess.DecodeFunction)),
                        DataAccess.DaemonDataSourceFactory.ResolveName('ß', 1, 1485131945, typeof(execmodel.ServerSourcePath)),
                        DataAccess.ResponseParser.DecodeStringAlternate(7, 333524325, '-'),
                        ConnectionOption.DecodeString(8, 1116036563, 0), colNum++,
                        MelmeTro.Formatters.toitalic.ResolveString(991554493, 'ê', 6), false, true, null,
                        DataAccess.ResponseParser.DecodeStringAlternate(5, 333513047, 'ë'),
                        DataAccess.ResponseParser.DecodeStringAlternate(6, 333513044, 'ã'),
                        DataAccess.ResponseParser.DecodeStringAlternate(6, 333513044, '\u0004'), false, null, false));
                    // Position 5. GetColumnDescriptor takes all sixteen arguments by position, so
                    // a new entry must put the colNum++ expression sixth to keep its position
                    // number in the same slot as every other entry.
                    CachedColumnsTertiary
                    .Add(MetadataUtil.GetColumnDescriptor(DataAccess.ResponseParser.DecodeStringFromTable(5, 851954853, '´'),
                        DataAccess.DaemonDataSourceFactory.ResolveName('\u0084', 7, 1485138346, typeof(DataAccess.ChannelHelper)),
                        DataAccess.DaemonDataSourceFactory.ResolveName('\u0012', 8, 1485131936, typeof(nsoftware.IPWorksEncrypt.DefaultERC2Events)),
                        DataAccess.ReturnValueCommand.DecodeTableEntry(1079444029, 1, 1, 3L),
                        DataAccess.StringResolver.DecodeString(12L, null, 994154039, 8), colNum++,
                        MelmeTro.Formatters.toitalic.ResolveString(991554493, '\u0011', 6), false, true, null,
                        DataAccess.ResponseParser.DecodeStringAlternate(0, 333513042, '¡'),
                        DataAccess.ResponseParser.DecodeStringAlternate(5, 333513047, 'Õ'),
                        DataAccess.ResponseParser.DecodeStringAlternate(6, 333513044, 'ð'), false, null, false));
                    // Position 6. As at positions 4 and 5 of the other table, the fifth argument
                    // comes from ECertMgr.LookupString and the seventh from
                    // StringResolver.DecodeString instead of toitalic.ResolveString. It is the
                    // only entry in this table with that pairing.
                    CachedColumnsTertiary
                    .Add(MetadataUtil.GetColumnDescriptor(DataAccess.ResponseParser.DecodeStringFromTable(3, 851954851, ','),
                        DataAccess.DaemonDataSourceFactory.ResolveName('ç', 7, 1485138346, typeof(Community.CsharpSqlite.Sqlite3.dxDlOpen)),
                        DataAccess.DaemonDataSourceFactory.ResolveName('$', 3, 1485131947, typeof(DataAccess.DecoderBase)),
                        DataAccess.DaemonDataSourceFactory.ResolveName('î', 7, 1485134509, typeof(QueryResultSet)),
                        nsoftware.IPWorks.ECertMgr.LookupString(1, 5, 675276252), colNum++,
                        DataAccess.StringResolver.DecodeString(12L, null, 994161671, 1), false, true, null,
                        DataAccess.ResponseParser.DecodeStringAlternate(8, 333513050, ';'),
                        DataAccess.ResponseParser.DecodeStringAlternate(8, 333513050, '\u000F'),
                        DataAccess.ResponseParser.DecodeStringAlternate(1, 333513043, 'ë'), false, null, false));
                    // Position 7. Its fourth argument comes from toitalic.ResolveString, so that
                    // resolver supplies both the fourth and the seventh values of this entry.
                    CachedColumnsTertiary
                    .Add(MetadataUtil.GetColumnDescriptor(DataAccess.ResponseParser.DecodeStringFromTable(1, 851954849, 'Ñ'),
                        DataAccess.DaemonDataSourceFactory.ResolveName('0', 8, 1485138341, typeof(DataAccess.CbcCipher)),
                        DataAccess.DaemonDataSourceFactory.ResolveName('Ù', 0, 1485131944, typeof(MySQL.Core.MySqlUtilities)),
                        MelmeTro.Formatters.toitalic.ResolveString(991556602, '\u000B', 2),
                        DataAccess.StringResolver.DecodeString(14L, null, 994154047, 0), colNum++,
                        MelmeTro.Formatters.toitalic.ResolveString(991554491, '8', 0), false, true, null,
                        DataAccess.ResponseParser.DecodeStringAlternate(4, 333513046, '\u000B'),
                        DataAccess.ResponseParser.DecodeStringAlternate(5, 333513047, 'c'),
                        DataAccess.ResponseParser.DecodeStringAlternate(5, 333513047, 'í'), false, null, false));
                    // Position 8. The fourth argument comes from ECertMgr.LookupString and the
                    // fifth from StringResolver.DecodeString.
                    CachedColumnsTertiary
                    .Add(MetadataUtil.GetColumnDescriptor(DataAccess.ResponseParser.DecodeStringFromTable(0, 851954848, 'W'),
                        DataAccess.DaemonDataSourceFactory.ResolveName('\u001C', 0, 1485138349, typeof(DataAccess.PlugOperandColumnList)),
                        DataAccess.DaemonDataSourceFactory.ResolveName('w', 5, 1485131949, typeof(execmodel.ExistsExecutor)),
                        nsoftware.IPWorks.ECertMgr.LookupString(6, 0, 675256579),
                        DataAccess.StringResolver.DecodeString(12L, null, 994154041, 6), colNum++,
                        MelmeTro.Formatters.toitalic.ResolveString(991554494, '\u0004', 5), false, true, null,
                        DataAccess.ResponseParser.DecodeStringAlternate(1, 333513043, 'Z'),
                        DataAccess.ResponseParser.DecodeStringAlternate(7, 333513045, '¶'),
                        DataAccess.ResponseParser.DecodeStringAlternate(5, 333513047, 'Q'), false, null, false));
                    // Position 9, the last entry, so a completed build holds ten descriptors. An
                    // entry added after this one would get position 10 with no other change.
                    CachedColumnsTertiary
                    .Add(MetadataUtil.GetColumnDescriptor(DataAccess.ResponseParser.DecodeStringFromTable(2, 851954850, 'W'),
                        DataAccess.DaemonDataSourceFactory.ResolveName('ã', 4, 1485138345, typeof(DataAccess.EmptyResultStatement)),
                        DataAccess.DaemonDataSourceFactory.ResolveName('\n', 5, 1485131949, typeof(nsoftware.IPWorks.DefaultEUDPPortEvents)),
                        MIMEPart.DecodeText(null, 2, 'ò', 278964435),
                        DataAccess.StringResolver.DecodeString(8L, null, 994154042, 5), colNum++,
                        MelmeTro.Formatters.toitalic.ResolveString(991554495, '1', 4), false, true, null,
                        DataAccess.ResponseParser.DecodeStringAlternate(8, 333513050, 'Ð'),
                        DataAccess.ResponseParser.DecodeStringAlternate(6, 333513044, 'Ô'),
                        DataAccess.ResponseParser.DecodeStringAlternate(7, 333513045, '\u000F'), false, null, false));
                }
            }
            // Same wrap as in BuildPrimaryColumns: it runs outside the lock and builds a new
            // ColumnCollection on every call from the ToArray result of CachedColumnsTertiary.
            return new ColumnCollection(CachedColumnsTertiary.ToArray(typeof(ColumnInfo)));
        }
    }
}
