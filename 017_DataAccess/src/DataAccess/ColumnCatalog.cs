/*
 * Defines fixed result-column layouts and turns a chosen layout into the column rows of a result.
 * The type initializer first calls QueryNormalizer2.RegisterResourceResolver. It then fills twelve
 * public static TDSFieldInfo arrays, building each entry with CreateFieldInfo from a resolved
 * column name, a type byte, a size and a nullable flag. BuildResultColumns takes one of these
 * arrays and a parsed SqlQueryStatement. It either emits every column of the layout or, for each
 * column the query asks for, finds a match with FindColumnByName by name, then by alias, then by
 * position. The arrays are shared static state for every caller of the class.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using MelmeTro.core;
using MelmeTro.core.j2cs;

using EvdeFen.Sql;

using TDS.Core;

namespace DataAccess
{
    /// <summary>
    /// All members are static, so the class acts as a holder for layouts and helpers rather than as
    /// an object with per-instance state.
    /// </summary>
    internal sealed class ColumnCatalog
    {
        /// <summary>
        /// Each of the twelve layouts is assigned exactly once, in the static constructor. The
        /// fields are public and not readonly, so any code in the assembly can reassign them or
        /// overwrite elements. Such a change would alter the layout seen by every later
        /// BuildResultColumns call that is passed that array.
        /// </summary>
        public static TDSFieldInfo[] ColumnSetOne;
        public static TDSFieldInfo[] ColumnSetTwo;
        public static TDSFieldInfo[] ColumnSetThree;
        public static TDSFieldInfo[] ColumnSetFour;
        public static TDSFieldInfo[] ColumnSetFive;
        public static TDSFieldInfo[] ColumnSetSix;
        public static TDSFieldInfo[] ColumnSetSeven;
        public static TDSFieldInfo[] ColumnSetEight;
        public static TDSFieldInfo[] ColumnSetNine;
        public static TDSFieldInfo[] ColumnSetTen;
        public static TDSFieldInfo[] ColumnSetEleven;
        public static TDSFieldInfo[] ColumnSetTwelve;

        /// <summary>
        /// The C# runtime runs this once, before the first access to any static member of the
        /// class. If any call in it throws, the type initializer fails with
        /// TypeInitializationException, and later uses of the class throw as well. All twelve
        /// arrays are built eagerly here, even if only one is ever used.
        /// </summary>
        static ColumnCatalog()
        {
            // This call comes before every name-resolving call below. Moving the array
            // initializers above it would change the order in which these calls happen.
            QueryNormalizer2.RegisterResourceResolver();

            // Twelve entries, every one created with nullable false. The column names come from
            // several different resolving helpers, each called with its own fixed arguments.
            // Entries with types 61 and 48 pass a size of 0, so their ColumnSize is 0.
            ColumnSetOne = new TDSFieldInfo[]
            {
                CreateFieldInfo(ResponseParser.DecodeStringFromTable(7, 851954565, '\u0003'), 231, 128, 0, 0, false, true, false),
                CreateFieldInfo(StringResolver.DecodeString(1L, null, 994086184, 0), 38, 2, 0, 0, false, true, false),
                CreateFieldInfo(MelmeTro.Formatters.toitalic.DecodeString(991553144, '\u0087', 1), 165, 85, 0, 0, false, true, false),
                CreateFieldInfo(StringResolver.DecodeString(7L, null, 994126164, 4), 38, 2, 0, 0, false, true, false),
                CreateFieldInfo(ResponseParser.DecodeStringAlternate(2, 333554329, 'å'), 38, 4, 0, 0, false, true, false),
                CreateFieldInfo(MIMEPart.DecodeString(null, 7, '4', 278939690), 38, 4, 0, 0, false, true, false),
                CreateFieldInfo(ReturnValueCommand.DecodeTableEntry(1079323261, 22, 1, 2L), 61, 0, 0, 0, false, true, false),
                CreateFieldInfo(StringResolver.DecodeString(4L, null, 994086179, 4), 111, 8, 0, 0, false, true, false),
                CreateFieldInfo(StringResolver.DecodeString(11L, null, 994170418, 2), 38, 4, 0, 0, false, true, false),
                CreateFieldInfo(MelmeTro.Formatters.toitalic.DecodeString(991495923, 'È', 2), 48, 0, 0, 0, false, true, false),
                CreateFieldInfo(DaemonDataSourceFactory.ResolveName('D', 3, 1485135765, typeof(HeaderFilter)), 231, 520, 0, 0, false, true, false),
                CreateFieldInfo(nsoftware.IPWorks.ECertMgr.DecodeString(1, 8, 675267775), 38, 2, 0, 0, false, true, false),
            };

            // Nine entries. All are nullable except the third and the eighth, and the eighth is
            // the only entry here that passes size 0. Element order matters: BuildResultColumns
            // emits columns in array order, and its positional fallback indexes into this order.
            ColumnSetTwo = new TDSFieldInfo[]
            {
                CreateFieldInfo(DaemonDataSourceFactory.ResolveName('\u008A', 5, 1485128407, typeof(ItemStreamReader)), 231, 256, 0, 0, true, true, false),
                CreateFieldInfo(ResponseParser.DecodeStringFromTable(2, 851964038, '`'), 231, 256, 0, 0, true, true, false),
                CreateFieldInfo(MIMEPart.DecodeString(null, 7, '^', 278969632), 231, 256, 0, 0, false, true, false),
                CreateFieldInfo(MIMEPart.DecodeString(null, 4, 'é', 278944558), 231, 60, 0, 0, true, true, false),
                CreateFieldInfo(MIMEPart.DecodeString(null, 6, 'Í', 278939709), 36, 16, 0, 0, true, true, false),
                CreateFieldInfo(MIMEPart.DecodeString(null, 7, 'ý', 278970262), 231, 2, 0, 0, true, true, false),
                CreateFieldInfo(ConnectionOption.DecodeString(5, 1116064375, 8), 38, 4, 0, 0, true, true, false),
                CreateFieldInfo(nsoftware.IPWorks.ECertMgr.DecodeString(1, 2, 675243735), 61, 0, 0, 0, false, true, false),
                CreateFieldInfo(TDS_Token.DecodeCachedString(typeof(ConnectionProfile), 5, 1094137516), 111, 8, 0, 0, true, true, false),
            };

            // Eighteen entries, most of them nullable. The third, ninth, fourteenth and fifteenth
            // pass nullable false, and the fourteenth and fifteenth are the two entries with size
            // 22.
            ColumnSetThree = new TDSFieldInfo[]
            {
                CreateFieldInfo(DaemonDataSourceFactory.ResolveName('\u001B', 4, 1485161214, typeof(SQLBrokerSettings)), 231, 256, 0, 0, true, true, false),
                CreateFieldInfo(ReturnValueCommand.DecodeTableEntry(1079323234, 22, 7, 13L), 231, 256, 0, 0, true, true, false),
                CreateFieldInfo(ResponseParser.DecodeStringAlternate(5, 333554309, '×'), 231, 256, 0, 0, false, true, false),
                CreateFieldInfo(nsoftware.IPWorks.ECertMgr.DecodeString(3, 4, 675243712), 231, 256, 0, 0, true, true, false),
                CreateFieldInfo(MelmeTro.Formatters.toitalic.DecodeString(991495694, '¿', 3), 36, 16, 0, 0, true, true, false),
                CreateFieldInfo(nsoftware.IPWorks.ECertMgr.DecodeString(2, 4, 675243761), 38, 4, 0, 0, true, true, false),
                CreateFieldInfo(TDS_Token.DecodeCachedString(typeof(nsoftware.core.ITwofishEvents), 0, 1094137433), 231, 256, 0, 0, true, true, false),
                CreateFieldInfo(ConnectionOption.DecodeString(15, 1116064358, 8), 231, 256, 0, 0, true, true, false),
                CreateFieldInfo(ResponseParser.DecodeStringFromTable(8, 851927121, '\u0084'), 231, 256, 0, 0, false, true, false),
                CreateFieldInfo(DaemonDataSourceFactory.ResolveName('Õ', 0, 1485161189, typeof(ForwardEntry)), 231, 256, 0, 0, true, true, false),
                CreateFieldInfo(StringResolver.DecodeString(6L, null, 994086237, 7), 36, 16, 0, 0, true, true, false),
                CreateFieldInfo(MelmeTro.Formatters.toitalic.DecodeString(991495706, 'u', 6), 38, 4, 0, 0, true, true, false),
                CreateFieldInfo(nsoftware.IPWorks.ECertMgr.DecodeString(13, 2, 675243746), 38, 4, 0, 0, true, true, false),
                CreateFieldInfo(ResponseParser.DecodeStringAlternate(7, 333554359, 'u'), 231, 22, 0, 0, false, true, false),
                CreateFieldInfo(MelmeTro.Formatters.toitalic.DecodeString(991495714, 'ª', 3), 231, 22, 0, 0, false, true, false),
                CreateFieldInfo(ReturnValueCommand.DecodeTableEntry(1079323281, 14, 6, 15L), 231, 256, 0, 0, true, true, false),
                CreateFieldInfo(MIMEPart.DecodeString(null, 8, '\u00AD', 278939708), 231, 256, 0, 0, true, true, false),
                CreateFieldInfo(ResponseParser.DecodeStringAlternate(7, 333554341, 'r'), 38, 2, 0, 0, true, true, false),
            };

            // Twenty-six entries, every one created with nullable false. Reordering, inserting or
            // removing an entry shifts the index that the positional fallback in
            // BuildResultColumns uses for every later column.
            ColumnSetFour = new TDSFieldInfo[]
            {
                CreateFieldInfo(DaemonDataSourceFactory.ResolveName('õ', 6, 1485128404, typeof(ConnectionStringParser3)), 231, 256, 0, 0, false, true, false),
                CreateFieldInfo(ResponseParser.DecodeStringFromTable(2, 851964038, '\u008D'), 231, 256, 0, 0, false, true, false),
                CreateFieldInfo(MIMEPart.DecodeString(null, 8, 'O', 278969647), 231, 256, 0, 0, false, true, false),
                CreateFieldInfo(ResponseParser.DecodeStringAlternate(6, 333553085, 'í'), 231, 256, 0, 0, false, true, false),
                CreateFieldInfo(ResponseParser.DecodeStringFromTable(0, 851933598, 'p'), 231, 256, 0, 0, false, true, false),
                CreateFieldInfo(ReturnValueCommand.DecodeTableEntry(1079389340, 2, 3, 1L), 231, 256, 0, 0, false, true, false),
                CreateFieldInfo(TDS_Token.DecodeCachedString(typeof(PacketSender), 7, 1094169720), 104, 1, 0, 0, false, true, false),
                CreateFieldInfo(DaemonDataSourceFactory.ResolveName('ß', 3, 1485120079, typeof(SeekableStream)), 104, 1, 0, 0, false, true, false),
                CreateFieldInfo(ResponseParser.DecodeStringFromTable(0, 851927145, 'e'), 104, 1, 0, 0, false, true, false),
                CreateFieldInfo(MIMEPart.DecodeString(null, 2, '\u0002', 278969806), 38, 2, 0, 0, false, true, false),
                CreateFieldInfo(TDS_Token.DecodeCachedString(typeof(TextFormatSettings), 5, 1094137419), 38, 4, 0, 0, false, true, false),
                CreateFieldInfo(MIMEPart.DecodeString(null, 0, '\u0015', 278939677), 38, 4, 0, 0, false, true, false),
                CreateFieldInfo(DaemonDataSourceFactory.ResolveName('¬', 6, 1485120683, typeof(RemoveReferencedAlias)), 38, 4, 0, 0, false, true, false),
                CreateFieldInfo(ResponseParser.DecodeStringFromTable(8, 851927157, 'A'), 104, 1, 0, 0, false, true, false),
                CreateFieldInfo(ConnectionOption.DecodeString(8, 1116064413, 1), 104, 1, 0, 0, false, true, false),
                CreateFieldInfo(TDS_Token.DecodeCachedString(typeof(BulkRowsManager.RowBatch), 6, 1094137470), 38, 4, 0, 0, false, true, false),
                CreateFieldInfo(StringResolver.DecodeString(7L, null, 994151619, 0), 38, 4, 0, 0, false, true, false),
                CreateFieldInfo(MIMEPart.DecodeString(null, 2, 'v', 278968992), 231, 256, 0, 0, false, true, false),
                CreateFieldInfo(ReturnValueCommand.DecodeTableEntry(1079323266, 24, 3, 5L), 36, 16, 0, 0, false, true, false),
                CreateFieldInfo(ResponseParser.DecodeStringFromTable(7, 851927051, 'p'), 38, 4, 0, 0, false, true, false),
                CreateFieldInfo(ConnectionOption.DecodeString(4, 1116058008, 0), 38, 2, 0, 0, false, true, false),
                CreateFieldInfo(ConnectionOption.DecodeString(15, 1116065785, 5), 38, 4, 0, 0, false, true, false),
                CreateFieldInfo(MIMEPart.DecodeString(null, 7, '\u008A', 278939755), 38, 4, 0, 0, false, true, false),
                CreateFieldInfo(StringResolver.DecodeString(3L, null, 994086219, 0), 231, 2, 0, 0, false, true, false),
                CreateFieldInfo(nsoftware.IPWorks.ECertMgr.DecodeString(0, 7, 675242257), 104, 1, 0, 0, false, true, false),
                CreateFieldInfo(ResponseParser.DecodeStringFromTable(3, 851934471, 'ò'), 38, 4, 0, 0, false, true, false),
            };

            // A two-entry layout whose two entries are both non-nullable. The first passes a size
            // of 1 and the second a size of 256.
            ColumnSetFive = new TDSFieldInfo[]
            {
                CreateFieldInfo(ResponseParser.DecodeStringAlternate(1, 333513043, 'u'), 167, 1, 0, 0, false, true, false),
                CreateFieldInfo(ResponseParser.DecodeStringAlternate(4, 333513046, 'ã'), 231, 256, 0, 0, false, true, false),
            };

            // A two-entry layout. The first entry is non-nullable with size 256, and the second is
            // nullable with size 2.
            ColumnSetSix = new TDSFieldInfo[]
            {
                CreateFieldInfo(MelmeTro.Formatters.toitalic.DecodeString(991494892, '\u0002', 4), 231, 256, 0, 0, false, true, false),
                CreateFieldInfo(MIMEPart.DecodeString(null, 7, '\u0015', 278970262), 231, 2, 0, 0, true, true, false),
            };

            // Fifteen entries, all nullable except the third. Sizes range from 1 to 256, depending
            // on the type byte passed with each name.
            ColumnSetSeven = new TDSFieldInfo[]
            {
                CreateFieldInfo(DaemonDataSourceFactory.ResolveName('8', 1, 1485128403, typeof(FileDialogHelper)), 231, 256, 0, 0, true, true, false),
                CreateFieldInfo(ResponseParser.DecodeStringFromTable(2, 851964038, 'º'), 231, 256, 0, 0, true, true, false),
                CreateFieldInfo(MIMEPart.DecodeString(null, 5, 'ü', 278969634), 231, 256, 0, 0, false, true, false),
                CreateFieldInfo(MIMEPart.DecodeString(null, 5, '÷', 278944559), 231, 60, 0, 0, true, true, false),
                CreateFieldInfo(MIMEPart.DecodeString(null, 5, '\u009F', 278939710), 36, 16, 0, 0, true, true, false),
                CreateFieldInfo(MelmeTro.Formatters.toitalic.DecodeString(991495735, '2', 8), 104, 1, 0, 0, true, true, false),
                CreateFieldInfo(ConnectionOption.DecodeString(10, 1116064399, 1), 38, 4, 0, 0, true, true, false),
                CreateFieldInfo(nsoftware.IPWorks.ECertMgr.DecodeString(8, 6, 675242269), 38, 2, 0, 0, true, true, false),
                CreateFieldInfo(TDS_Token.DecodeCachedString(typeof(ICacheItem), 7, 1094137448), 38, 4, 0, 0, true, true, false),
                CreateFieldInfo(MIMEPart.DecodeString(null, 5, 'Ø', 278939745), 38, 4, 0, 0, true, true, false),
                CreateFieldInfo(StringResolver.DecodeString(5L, null, 994086262, 0), 38, 8, 0, 0, true, true, false),
                CreateFieldInfo(ConnectionOption.DecodeString(5, 1116065784, 4), 38, 4, 0, 0, true, true, false),
                CreateFieldInfo(MIMEPart.DecodeString(null, 1, 'Ô', 278970256), 231, 2, 0, 0, true, true, false),
                CreateFieldInfo(ConnectionOption.DecodeString(11, 1116064375, 8), 38, 4, 0, 0, true, true, false),
                CreateFieldInfo(DaemonDataSourceFactory.ResolveName('Ñ', 5, 1485161171, typeof(ByteArrayBridge)), 38, 4, 0, 0, true, true, false),
            };

            // Eighteen entries, every one created with nullable true. The last entry is the only
            // one here that passes type 109, with size 4.
            ColumnSetEight = new TDSFieldInfo[]
            {
                CreateFieldInfo(DaemonDataSourceFactory.ResolveName('º', 4, 1485128406, typeof(MelmeTro.Formatters.xml_extract)), 231, 256, 0, 0, true, true, false),
                CreateFieldInfo(ResponseParser.DecodeStringFromTable(7, 851964035, '¹'), 231, 256, 0, 0, true, true, false),
                CreateFieldInfo(MIMEPart.DecodeString(null, 2, '7', 278969637), 231, 256, 0, 0, true, true, false),
                CreateFieldInfo(StringResolver.DecodeString(8L, null, 994086301, 1), 231, 256, 0, 0, true, true, false),
                CreateFieldInfo(MIMEPart.DecodeString(null, 4, 'G', 278939723), 231, 256, 0, 0, true, true, false),
                CreateFieldInfo(TDS_Token.DecodeCachedString(typeof(Community.CsharpSqlite.Sqlite3.WhereAndInfo), 1, 1094137364), 231, 256, 0, 0, true, true, false),
                CreateFieldInfo(ConnectionOption.DecodeString(11, 1116064442, 4), 38, 2, 0, 0, true, true, false),
                CreateFieldInfo(MIMEPart.DecodeString(null, 8, 'Å', 278969002), 231, 256, 0, 0, true, true, false),
                CreateFieldInfo(ReturnValueCommand.DecodeTableEntry(1079323270, 12, 7, 11L), 36, 16, 0, 0, true, true, false),
                CreateFieldInfo(ResponseParser.DecodeStringFromTable(1, 851927053, 'E'), 38, 4, 0, 0, true, true, false),
                CreateFieldInfo(StringResolver.DecodeString(2L, null, 994151617, 2), 38, 4, 0, 0, true, true, false),
                CreateFieldInfo(StringResolver.DecodeString(0L, null, 994086286, 7), 38, 2, 0, 0, true, true, false),
                CreateFieldInfo(ResponseParser.DecodeStringFromTable(0, 851927066, '\u009C'), 111, 8, 0, 0, true, true, false),
                CreateFieldInfo(ConnectionOption.DecodeString(0, 1116063235, 7), 38, 4, 0, 0, true, true, false),
                CreateFieldInfo(TDS_Token.DecodeCachedString(typeof(Community.CsharpSqlite.Sqlite3.dxInit), 8, 1094137379), 38, 8, 0, 0, true, true, false),
                CreateFieldInfo(MIMEPart.DecodeString(null, 7, 'Û', 278939732), 38, 8, 0, 0, true, true, false),
                CreateFieldInfo(StringResolver.DecodeString(7L, null, 994086333, 3), 38, 8, 0, 0, true, true, false),
                CreateFieldInfo(ResponseParser.DecodeStringFromTable(8, 851927087, 'Ï'), 109, 4, 0, 0, true, true, false),
            };

            // Forty-two entries, the longest layout in the catalog. Only the third and the twelfth
            // are non-nullable; the twelfth passes size 0. Sizes 4000 and 8000 each appear once,
            // on the ninth and the fortieth entries.
            ColumnSetNine = new TDSFieldInfo[]
            {
                CreateFieldInfo(DaemonDataSourceFactory.ResolveName('?', 0, 1485128402, typeof(ClientSession)), 231, 256, 0, 0, true, true, false),
                CreateFieldInfo(ResponseParser.DecodeStringFromTable(6, 851964034, '\u0001'), 231, 256, 0, 0, true, true, false),
                CreateFieldInfo(MIMEPart.DecodeString(null, 3, '»', 278969636), 231, 256, 0, 0, false, true, false),
                CreateFieldInfo(MIMEPart.DecodeString(null, 1, '\u0010', 278968995), 231, 256, 0, 0, true, true, false),
                CreateFieldInfo(ReturnValueCommand.DecodeTableEntry(1079323270, 11, 7, 14L), 36, 16, 0, 0, true, true, false),
                CreateFieldInfo(ResponseParser.DecodeStringFromTable(1, 851927053, 'â'), 38, 4, 0, 0, true, true, false),
                CreateFieldInfo(StringResolver.DecodeString(1L, null, 994151618, 1), 38, 4, 0, 0, true, true, false),
                CreateFieldInfo(MelmeTro.Formatters.toitalic.DecodeString(991495758, 'D', 5), 104, 1, 0, 0, true, true, false),
                CreateFieldInfo(nsoftware.IPWorks.ECertMgr.DecodeString(1, 4, 675245524), 231, 4000, 0, 0, true, true, false),
                CreateFieldInfo(MelmeTro.Formatters.toitalic.DecodeString(991495767, '«', 8), 38, 4, 0, 0, true, true, false),
                CreateFieldInfo(MIMEPart.DecodeString(null, 2, '\u009B', 278970043), 104, 1, 0, 0, true, true, false),
                CreateFieldInfo(DaemonDataSourceFactory.ResolveName('\u008C', 2, 1485128679, typeof(ProxyHelper)), 52, 0, 0, 0, false, true, false),
                CreateFieldInfo(ReturnValueCommand.DecodeTableEntry(1079323313, 10, 7, 9L), 36, 16, 0, 0, true, true, false),
                CreateFieldInfo(StringResolver.DecodeString(4L, null, 994098522, 0), 38, 4, 0, 0, true, true, false),
                CreateFieldInfo(MIMEPart.DecodeString(null, 8, 'ö', 278938246), 38, 4, 0, 0, true, true, false),
                CreateFieldInfo(DaemonDataSourceFactory.ResolveName('"', 7, 1485163272, typeof(SqlCapabilityAttrs)), 38, 2, 0, 0, true, true, false),
                CreateFieldInfo(ResponseParser.DecodeStringFromTable(3, 851933646, 'D'), 38, 2, 0, 0, true, true, false),
                CreateFieldInfo(MelmeTro.Formatters.toitalic.DecodeString(991496699, 'q', 7), 38, 4, 0, 0, true, true, false),
                CreateFieldInfo(ResponseParser.DecodeStringFromTable(6, 851927093, 'ý'), 231, 256, 0, 0, true, true, false),
                CreateFieldInfo(DaemonDataSourceFactory.ResolveName('=', 1, 1485161152, typeof(nsoftware.IPWorksEncrypt.IEXMLSigEvents)), 231, 256, 0, 0, true, true, false),
                CreateFieldInfo(ConnectionOption.DecodeString(0, 1116059014, 7), 231, 256, 0, 0, true, true, false),
                CreateFieldInfo(ReturnValueCommand.DecodeTableEntry(1079323299, 23, 1, 3L), 231, 256, 0, 0, true, true, false),
                CreateFieldInfo(MIMEPart.DecodeString(null, 1, 'ù', 278939814), 231, 256, 0, 0, true, true, false),
                CreateFieldInfo(MelmeTro.Formatters.toitalic.DecodeString(991494861, 'Ð', 7), 231, 256, 0, 0, true, true, false),
                CreateFieldInfo(TDS_Token.DecodeCachedString(typeof(ResourceMarker), 3, 1094137814), 231, 256, 0, 0, true, true, false),
                CreateFieldInfo(nsoftware.IPWorks.ECertMgr.DecodeString(7, 8, 675242285), 231, 256, 0, 0, true, true, false),
                CreateFieldInfo(ConnectionOption.DecodeString(13, 1116063283, 4), 231, 256, 0, 0, true, true, false),
                CreateFieldInfo(MIMEPart.DecodeString(null, 7, '×', 278970262), 231, 2, 0, 0, true, true, false),
                CreateFieldInfo(MIMEPart.DecodeString(null, 4, 'Å', 278939790), 38, 4, 0, 0, true, true, false),
                CreateFieldInfo(StringResolver.DecodeString(14L, null, 994086365, 0), 38, 4, 0, 0, true, true, false),
                CreateFieldInfo(ResponseParser.DecodeStringFromTable(2, 851929049, '\u0013'), 38, 4, 0, 0, true, true, false),
                CreateFieldInfo(ConnectionOption.DecodeString(14, 1116063289, 0), 173, 5, 0, 0, true, true, false),
                CreateFieldInfo(DaemonDataSourceFactory.ResolveName('\0', 2, 1485129264, typeof(TDS_COLLATION)), 104, 1, 0, 0, true, true, false),
                CreateFieldInfo(DaemonDataSourceFactory.ResolveName('K', 5, 1485161763, typeof(SQLBrokerLogInfo)), 231, 256, 0, 0, true, true, false),
                CreateFieldInfo(StringResolver.DecodeString(5L, null, 994086344, 0), 231, 256, 0, 0, true, true, false),
                CreateFieldInfo(ReturnValueCommand.DecodeTableEntry(1079323348, 23, 2, 8L), 231, 256, 0, 0, true, true, false),
                CreateFieldInfo(MIMEPart.DecodeString(null, 6, '\u0098', 278939778), 231, 256, 0, 0, true, true, false),
                CreateFieldInfo(ResponseParser.DecodeStringAlternate(3, 333555025, 'ë'), 231, 256, 0, 0, true, true, false),
                CreateFieldInfo(TDS_Token.DecodeCachedString(typeof(IProgressSink), 2, 1094137798), 231, 256, 0, 0, true, true, false),
                CreateFieldInfo(nsoftware.IPWorks.ECertMgr.DecodeString(7, 1, 675242324), 231, 8000, 0, 0, true, true, false),
                CreateFieldInfo(ConnectionOption.DecodeString(2, 1116063314, 1), 104, 1, 0, 0, true, true, false),
                CreateFieldInfo(TDS_Token.DecodeCachedString(typeof(ProgressTracker), 8, 1094137854), 104, 1, 0, 0, true, true, false),
            };

            // Twenty-one entries. Seven pass nullable false: the first, second, ninth, eleventh,
            // twelfth, thirteenth and nineteenth. Entries with types 52, 56, 50 and 48 pass a size
            // of 0. The fourth through sixth entries are the only ones with size 64.
            ColumnSetTen = new TDSFieldInfo[]
            {
                CreateFieldInfo(StringResolver.DecodeString(9L, null, 994152402, 0), 231, 256, 0, 0, false, true, false),
                CreateFieldInfo(DaemonDataSourceFactory.ResolveName('\u007F', 7, 1485128674, typeof(Community.CsharpSqlite.Sqlite3.smdxRename)), 52, 0, 0, 0, false, true, false),
                CreateFieldInfo(ResponseParser.DecodeStringAlternate(1, 333521063, '\u0012'), 38, 4, 0, 0, true, true, false),
                CreateFieldInfo(DaemonDataSourceFactory.ResolveName('ô', 4, 1485161848, typeof(TableCollection)), 231, 64, 0, 0, true, true, false),
                CreateFieldInfo(TDS_Token.DecodeCachedString(typeof(nsoftware.IPWorksEncrypt.DefaultERSAEvents), 7, 1094137756), 231, 64, 0, 0, true, true, false),
                CreateFieldInfo(DaemonDataSourceFactory.ResolveName('U', 1, 1485161836, typeof(MelmeTro.Formatters.from_unixtime)), 231, 64, 0, 0, true, true, false),
                CreateFieldInfo(MIMEPart.DecodeString(null, 4, '©', 278970045), 104, 1, 0, 0, true, true, false),
                CreateFieldInfo(ResponseParser.DecodeStringAlternate(8, 333555022, '\u00A0'), 104, 1, 0, 0, true, true, false),
                CreateFieldInfo(MIMEPart.DecodeString(null, 1, 'µ', 278939880), 56, 0, 0, 0, false, true, false),
                CreateFieldInfo(StringResolver.DecodeString(2L, null, 994086375, 2), 38, 1, 0, 0, true, true, false),
                CreateFieldInfo(ResponseParser.DecodeStringFromTable(2, 851929065, '%'), 50, 0, 0, 0, false, true, false),
                CreateFieldInfo(ConnectionOption.DecodeString(12, 1116063301, 7), 48, 0, 0, 0, false, true, false),
                CreateFieldInfo(TDS_Token.DecodeCachedString(typeof(FunctionResolver), 7, 1094137784), 231, 256, 0, 0, false, true, false),
                CreateFieldInfo(nsoftware.IPWorks.ECertMgr.DecodeString(14, 5, 675242317), 38, 2, 0, 0, true, true, false),
                CreateFieldInfo(ResponseParser.DecodeStringAlternate(7, 333555040, ']'), 38, 2, 0, 0, true, true, false),
                CreateFieldInfo(ResponseParser.DecodeStringAlternate(1, 333554251, '\u009E'), 36, 16, 0, 0, true, true, false),
                CreateFieldInfo(ResponseParser.DecodeStringFromTable(0, 851928991, 'o'), 231, 2, 0, 0, true, true, false),
                CreateFieldInfo(TDS_Token.DecodeCachedString(typeof(ResourceWrapper), 1, 1094127485), 231, 2, 0, 0, true, true, false),
                CreateFieldInfo(ResponseParser.DecodeStringFromTable(1, 851928976, 'B'), 50, 0, 0, 0, false, true, false),
                CreateFieldInfo(ConnectionOption.DecodeString(8, 1116063359, 1), 104, 1, 0, 0, true, true, false),
                CreateFieldInfo(TDS_Token.DecodeCachedString(typeof(RsaCrtKeyLoader), 4, 1094137769), 104, 1, 0, 0, true, true, false),
            };

            // Eight entries, all nullable except the third and the sixth. The seventh is the one
            // entry here with size 8000.
            ColumnSetEleven = new TDSFieldInfo[]
            {
                CreateFieldInfo(DaemonDataSourceFactory.ResolveName('Å', 3, 1485128401, typeof(nsoftware.IPWorks.IEMXEvents)), 231, 256, 0, 0, true, true, false),
                CreateFieldInfo(ResponseParser.DecodeStringFromTable(7, 851964035, '\u00A0'), 231, 256, 0, 0, true, true, false),
                CreateFieldInfo(MIMEPart.DecodeString(null, 7, '8', 278969632), 231, 256, 0, 0, false, true, false),
                CreateFieldInfo(ResponseParser.DecodeStringAlternate(4, 333553071, 'Ä'), 231, 256, 0, 0, true, true, false),
                CreateFieldInfo(ResponseParser.DecodeStringFromTable(0, 851933615, '³'), 231, 256, 0, 0, true, true, false),
                CreateFieldInfo(TDS_Token.DecodeCachedString(typeof(CollectionFormulaRewriter), 3, 1094168680), 231, 256, 0, 0, false, true, false),
                CreateFieldInfo(MIMEPart.DecodeString(null, 3, '\u0089', 278939856), 231, 8000, 0, 0, true, true, false),
                CreateFieldInfo(MIMEPart.DecodeString(null, 3, 'J', 278970258), 231, 2, 0, 0, true, true, false),
            };

            // Thirty-nine entries, all nullable except the third and the sixth. The fifteenth is
            // the only entry with size 4000.
            ColumnSetTwelve = new TDSFieldInfo[]
            {
                CreateFieldInfo(ConnectionOption.DecodeString(5, 1116063401, 4), 104, 1, 0, 0, true, true, false),
                CreateFieldInfo(nsoftware.IPWorks.ECertMgr.DecodeString(0, 2, 675242393), 38, 4, 0, 0, true, true, false),
                CreateFieldInfo(ResponseParser.DecodeStringFromTable(5, 851954567, 'ô'), 231, 256, 0, 0, false, true, false),
                CreateFieldInfo(MIMEPart.DecodeString(null, 6, '4', 278969654), 104, 1, 0, 0, true, true, false),
                CreateFieldInfo(ReturnValueCommand.DecodeTableEntry(1079323380, 15, 0, 3L), 38, 4, 0, 0, true, true, false),
                CreateFieldInfo(TDS_Token.DecodeCachedString(typeof(DsaKeyStore), 3, 1094137661), 231, 256, 0, 0, false, true, false),
                CreateFieldInfo(ReturnValueCommand.DecodeTableEntry(1079323408, 24, 4, 9L), 38, 2, 0, 0, true, true, false),
                CreateFieldInfo(ConnectionOption.DecodeString(12, 1116027524, 4), 38, 1, 0, 0, true, true, false),
                CreateFieldInfo(StringResolver.DecodeString(13L, null, 994152169, 0), 38, 1, 0, 0, true, true, false),
                CreateFieldInfo(ResponseParser.DecodeStringFromTable(8, 851928995, 'x'), 231, 256, 0, 0, true, true, false),
                CreateFieldInfo(ReturnValueCommand.DecodeTableEntry(1079323362, 22, 7, 4L), 38, 4, 0, 0, true, true, false),
                CreateFieldInfo(ReturnValueCommand.DecodeTableEntry(1079323396, 2, 5, 14L), 231, 256, 0, 0, true, true, false),
                CreateFieldInfo(MIMEPart.DecodeString(null, 5, 'Ò', 278939994), 231, 256, 0, 0, true, true, false),
                CreateFieldInfo(ResponseParser.DecodeStringAlternate(7, 333554993, '('), 231, 256, 0, 0, true, true, false),
                CreateFieldInfo(TDS_Token.DecodeCachedString(typeof(nsoftware.IPWorks.DefaultEHTTPEvents), 7, 1094137636), 231, 4000, 0, 0, true, true, false),
                CreateFieldInfo(StringResolver.DecodeString(3L, null, 994086517, 6), 38, 4, 0, 0, true, true, false),
                CreateFieldInfo(ResponseParser.DecodeStringAlternate(2, 333554981, 'Å'), 231, 256, 0, 0, true, true, false),
                CreateFieldInfo(TDS_Token.DecodeCachedString(typeof(FileByteSource), 7, 1094142155), 231, 256, 0, 0, true, true, false),
                CreateFieldInfo(nsoftware.IPWorks.ECertMgr.DecodeString(10, 2, 675242378), 231, 256, 0, 0, true, true, false),
                CreateFieldInfo(ResponseParser.DecodeStringFromTable(4, 851928931, 'T'), 104, 1, 0, 0, true, true, false),
                CreateFieldInfo(TDS_Token.DecodeCachedString(typeof(PageProvider), 0, 1094142196), 104, 1, 0, 0, true, true, false),
                CreateFieldInfo(MIMEPart.DecodeString(null, 8, '\u0097', 278940074), 104, 1, 0, 0, true, true, false),
                CreateFieldInfo(StringResolver.DecodeString(13L, null, 994086608, 8), 231, 256, 0, 0, true, true, false),
                CreateFieldInfo(ReturnValueCommand.DecodeTableEntry(1079323436, 19, 1, 7L), 231, 256, 0, 0, true, true, false),
                CreateFieldInfo(MIMEPart.DecodeString(null, 4, '`', 278940045), 231, 256, 0, 0, true, true, false),
                CreateFieldInfo(ResponseParser.DecodeStringAlternate(8, 333555187, '\u008D'), 231, 256, 0, 0, true, true, false),
                CreateFieldInfo(TDS_Token.DecodeCachedString(typeof(HandlerRegistry.LoggerHandler), 4, 1094142108), 231, 256, 0, 0, true, true, false),
                CreateFieldInfo(nsoftware.IPWorks.ECertMgr.DecodeString(13, 8, 675242410), 104, 1, 0, 0, true, true, false),
                CreateFieldInfo(ResponseParser.DecodeStringAlternate(7, 333555181, '\u009B'), 104, 1, 0, 0, true, true, false),
                CreateFieldInfo(ReturnValueCommand.DecodeTableEntry(1079323485, 20, 2, 0L), 104, 1, 0, 0, true, true, false),
                CreateFieldInfo(DaemonDataSourceFactory.ResolveName('è', 5, 1485161901, typeof(Subsystem.Entry)), 104, 1, 0, 0, true, true, false),
                CreateFieldInfo(MelmeTro.Formatters.toitalic.DecodeString(991495569, 'L', 4), 104, 1, 0, 0, true, true, false),
                CreateFieldInfo(nsoftware.IPWorks.ECertMgr.DecodeString(15, 6, 675242457), 38, 2, 0, 0, true, true, false),
                CreateFieldInfo(ResponseParser.DecodeStringAlternate(2, 333555072, '\u008F'), 38, 2, 0, 0, true, true, false),
                CreateFieldInfo(ReturnValueCommand.DecodeTableEntry(1079323513, 29, 2, 7L), 38, 2, 0, 0, true, true, false),
                CreateFieldInfo(DaemonDataSourceFactory.ResolveName('#', 6, 1485161875, typeof(HashState)), 38, 4, 0, 0, true, true, false),
                CreateFieldInfo(MelmeTro.Formatters.toitalic.DecodeString(991495616, 'ù', 4), 38, 4, 0, 0, true, true, false),
                CreateFieldInfo(nsoftware.IPWorks.ECertMgr.DecodeString(10, 6, 675242484), 38, 4, 0, 0, true, true, false),
                CreateFieldInfo(ResponseParser.DecodeStringAlternate(2, 333555127, 'µ'), 38, 1, 0, 0, true, true, false),
            };
        }

        /// <summary>
        /// Produces one row per output column, in output order. For example, with a two-entry
        /// layout and a query listing columns X and Y, X is first looked up by name. If that fails
        /// and X has an alias, the alias is looked up. If X has no alias, the first layout entry is
        /// used. Y goes through the same steps against the second layout entry. The layout itself
        /// is only read, never changed.
        /// </summary>
        public static JavaVector BuildResultColumns(TDSFieldInfo[] fields, SqlQueryStatement query)
        {
            // This single vector is returned on both paths. A query with a column list of size
            // zero skips the return-all branch and the loop, so it gets back this vector with
            // nothing added.
            var rows = new JavaVector();
            // A null query, or a query with a null column list, means no column list was given,
            // so the whole layout is returned. query is only dereferenced once known non-null.
            bool returnAll = query == null || query.GetColumns() == null;
            // A column list of exactly one entry is checked against one resolved name. A match
            // switches to the return-all path, so that one entry stands for every column of the
            // layout.
            if (!returnAll && query.GetColumns().Size() == 1)
            {
                // The first list entry must be a SqlColumn. Otherwise the as-cast yields null, and
                // calling GetColumnName on it throws NullReferenceException.
                object firstName = (query.GetColumns().Get(0) as SqlColumn).GetColumnName();
                // A column name that is not a string never takes this special case. It falls
                // through to the per-column loop instead. SmpSessionTable.KeysEqual decides the
                // match, given the two char arguments shown.
                if (firstName is string && SmpSessionTable.KeysEqual<string, string>((string)firstName, ResponseParser.DecodeStringFromTable(7, 851956687, '\u0006'), 'Ś', 'Ĵ'))
                    returnAll = true;
            }

            if (returnAll)
            {
                // Every layout entry is emitted in array order, whatever columns the query lists.
                // An empty layout gives an empty vector.
                for (int i = 0; i < fields.Length; i++)
                {
                    // Each TDSFieldInfo is converted by TdsResultSet.ToMirorelItem before it is
                    // added. The two integer arguments are fixed values passed to
                    // ValueResultSet.addRowValue.
                    ValueResultSet.addRowValue<object, ArrayList>(rows, TdsResultSet.ToMirorelItem(fields[i]), 621, 604);
                }
                return rows;
            }

            // Requires a non-null column list here. A query without one has already returned
            // through the return-all path.
            for (int i = 0; i < query.GetColumns().Size(); i++)
            {
                // The list is re-read through GetColumns on every iteration and for the loop
                // bound. It is expected to stay the same while this loop runs.
                SqlExpression column = query.GetColumns().Get(i);
                // The cast requires each entry of the column list to be a SqlColumn; any other
                // SqlExpression throws InvalidCastException. The name is later cast to string, so
                // a name that is not a string throws too.
                IComparable cn = ((SqlColumn)column).GetColumnName();
                // Matching by name is tried first, so a column whose name matches a layout entry
                // ignores its alias entirely.
                TDSFieldInfo a = FindColumnByName(fields, (string)cn);
                // Only a column that carries an alias gets this second lookup against the layout
                // names.
                if (a == null && (column as SqlColumn).HasAlias())
                    a = FindColumnByName(fields, (column as SqlColumn).GetAlias());
                // Positional fallback applies only when the column has no alias. Query column i
                // then takes layout entry i. A column whose alias also fails to match never
                // reaches this fallback and goes straight to the exception below.
                if (a == null && (column as SqlColumn).GetAlias() == null)
                    a = fields[i];
                // This is reached when neither name nor alias matches and an alias was present.
                // The error code 20 is passed with a message built by TDSErrors.GetErrNoColumn
                // from the requested name, not from the alias.
                if (a == null)
                    throw new TDSProtocolException(20, TDSErrors.GetErrNoColumn((string)cn));
                // Rows are appended in query order, not layout order. A column requested twice
                // produces two rows built from the same layout entry.
                ValueResultSet.addRowValue<object, ArrayList>(rows, TdsResultSet.ToMirorelItem(a), 828, 781);
            }
            return rows;
        }

        /// <summary>
        /// Scans the layout from the start and returns the first entry whose ColumnName equals
        /// columnName under Converter.GetEqualsIgnoreCase. Because the first hit wins, two entries
        /// whose names differ only in case make the later one unreachable by name. A miss over the
        /// whole array, or an empty array, returns null, and callers treat null as "not found".
        /// </summary>
        public static TDSFieldInfo FindColumnByName(TDSFieldInfo[] fields, string columnName)
        {
            // Holds the entry's name as IEnumerable<char>. It is cast back to string for the
            // comparison, which works because ColumnName is assigned from a string in
            // CreateFieldInfo.
            IEnumerable<char> fname;
            foreach(var a in fields) {
                fname = ((TDSFieldInfo)a).ColumnName;
                // Entries with a null ColumnName are skipped rather than compared, so they can
                // never be found by name. They are still reachable through the positional fallback
                // in BuildResultColumns.
                if (fname != null && Converter.GetEqualsIgnoreCase((string)fname,columnName))
                    return (TDSFieldInfo)a;
            }
            // This null value decides whether BuildResultColumns tries the alias, uses the
            // positional fallback or throws.
            return null;
        }

        /// <summary>
        /// Copies each argument into the matching property of a new TDSFieldInfo and performs no
        /// validation or conversion. Every catalog entry in the static constructor passes 0 for
        /// precision and scale, true for readOnly and false for isKey. Only the name, type byte,
        /// size and nullable flag vary between entries.
        /// </summary>
        public static TDSFieldInfo CreateFieldInfo(string col, byte type, int displaySize_OR_maxLength, int precision, int scale, bool nullable, bool readOnly, bool isKey)
        {
            var a = new TDSFieldInfo();
            a.ColumnName = col;
            a.TDSType = type;
            // The single size argument is stored as ColumnSize whatever the type byte is. Entries
            // that pass 0 therefore end up with a ColumnSize of 0.
            a.ColumnSize = displaySize_OR_maxLength;
            a.Precision = precision;
            a.Scale = scale;
            a.IsNullable = nullable;
            a.IsReadOnly = readOnly;
            a.IsKey = isKey;
            return a;
        }
    }
}
