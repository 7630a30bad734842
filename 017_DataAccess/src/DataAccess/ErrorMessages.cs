using execmodel;
using MelmeTro.core;
using MelmeTro.core.j2cs;
using MelmeTro.Formatters;
using TDS.Core;

namespace DataAccess
{
  /// <summary>
  /// Japanese message table for the gateway. GetLocalizedString only consults it when the requested
  /// language is Japanese; every other language, and every message without a usable entry, gets the
  /// original text back unchanged.
  /// </summary>
  internal sealed class ErrorMessages : LangDictionary
  {
    /// <summary>
    /// Shared table handed to the localization helpers by FormatMessage and CreateException; it is
    /// set by the static constructor, but as a public non-readonly field it can be replaced from
    /// outside.
    /// </summary>
    public static ErrorMessages Instance;
    private JavaHashtable<string, string> messages;

    /// <summary>
    /// Fills the table once. The static constructor calls it, so the whole table is built up front
    /// rather than on first lookup.
    /// </summary>
    protected internal ErrorMessages()
    {
      // Each Put maps an untranslated message, used as the lookup key, to its Japanese text.
      // Lookup in GetLocalizedString is by exact key, so a key must match the caller's message
      // string character for character or the original text is returned. If two keys come out
      // equal, the later Put replaces the earlier value, so the order of these lines decides which
      // translation wins.
      this.messages = new JavaHashtable<string, string>();
      this.messages.Put(StringResolver.DecodeString(9L, null, 994156147, 4), nsoftware.IPWorks.ECertMgr.Ⴍ(13, 3, 675256642));
      this.messages.Put(ResponseParser.DecodeStringFromTable(1, 851960109, 'ü'), ResponseParser.DecodeStringFromTable(0, 851936909, '¨'));
      this.messages.Put(ConnectionOption.DecodeString(0, 1116032846, 7), toitalic.Ⴃ(991533593, '¿', 4));
      this.messages.Put(TDS_Token.DecodeCachedString(typeof (DistinctNormalizer), 0, 1094176230), DaemonDataSourceFactory.ResolveName('1', 3, 1485134572, typeof (JsonWriter)));
      this.messages.Put(MIMEPart.Ⴃ(null, 1, '¯', 278964540), nsoftware.IPWorks.ECertMgr.Ⴍ(14, 1, 675281940));
      this.messages.Put(StringResolver.DecodeString(3L, null, 994156288, 0), nsoftware.IPWorks.ECertMgr.Ⴍ(9, 1, 675256799));
      this.messages.Put(ResponseParser.DecodeStringFromTable(0, 851959895, '¯'), ResponseParser.DecodeStringAlternate(7, 333524082, '¾'));
      this.messages.Put(ConnectionOption.DecodeString(11, 1116032994, 5), ReturnValueCommand.DecodeTableEntry(1079444233, 0, 4, 1L));
      this.messages.Put(TDS_Token.DecodeCachedString(typeof (BlockDecryptor64), 7, 1094176135), DaemonDataSourceFactory.ResolveName('â', 3, 1485134543, typeof (ClientSession)));
      this.messages.Put(MIMEPart.Ⴃ(null, 1, '\t', 278964779), toitalic.Ⴃ(991556265, 'h', 3));
      this.messages.Put(StringResolver.DecodeString(2L, null, 994156368, 7), nsoftware.IPWorks.ECertMgr.Ⴍ(15, 8, 675256820));
      this.messages.Put(ResponseParser.DecodeStringFromTable(3, 851959835, '4'), ResponseParser.DecodeStringAlternate(1, 333523995, 'U'));
      this.messages.Put(ConnectionOption.DecodeString(13, 1116032002, 5), ReturnValueCommand.DecodeTableEntry(1079444267, 5, 8, 6L));
      this.messages.Put(TDS_Token.DecodeCachedString(typeof (JoinConditionVisitor), 3, 1094176164), DaemonDataSourceFactory.ResolveName('%', 2, 1485135153, typeof (OptimizationScopes)));
      this.messages.Put(MIMEPart.Ⴃ(null, 1, 'ê', 278964762), toitalic.Ⴃ(991556285, 'C', 2));
      this.messages.Put(StringResolver.DecodeString(11L, null, 994156402, 0), TDS_Token.DecodeCachedString(typeof (VariableBoundary.Conj), 8, 1094184691));
      this.messages.Put(ResponseParser.DecodeStringFromTable(6, 851959859, 'À'), ResponseParser.DecodeStringAlternate(1, 333530724, '\u0086'));
      this.messages.Put(ConnectionOption.DecodeString(1, 1116032179, 5), MIMEPart.Ⴃ(null, 4, '«', 278982766));
      this.messages.Put(TDS_Token.DecodeCachedString(typeof (IVectorTransform), 3, 1094176038), DaemonDataSourceFactory.ResolveName('\u0018', 6, 1485135213, typeof (IDataAccessExt)));
      this.messages.Put(MIMEPart.Ⴃ(null, 5, '\u0097', 278964872), StringResolver.DecodeString(1L, null, 994180759, 2));
      this.messages.Put(StringResolver.DecodeString(1L, null, 994152519, 6), nsoftware.IPWorks.ECertMgr.Ⴍ(8, 8, 675257189));
      this.messages.Put(ResponseParser.DecodeStringFromTable(2, 851961731, 'E'), ResponseParser.DecodeStringAlternate(5, 333524198, 'r'));
      this.messages.Put(ConnectionOption.DecodeString(14, 1116032280, 7), ReturnValueCommand.DecodeTableEntry(1079444464, 5, 4, 9L));
      this.messages.Put(ReturnValueCommand.DecodeTableEntry(1079468114, 6, 1, 15L), DaemonDataSourceFactory.ResolveName('{', 0, 1485135186, typeof (Community.CsharpSqlite.Sqlite3.dxIter)));
      this.messages.Put(MIMEPart.Ⴃ(null, 1, ' ', 278965000), toitalic.Ⴃ(991556021, 'Ñ', 2));
      this.messages.Put(DaemonDataSourceFactory.ResolveName('´', 5, 1485120548, typeof (ADOValuesModifier)), nsoftware.IPWorks.ECertMgr.Ⴍ(8, 1, 675257318));
      this.messages.Put(ResponseParser.DecodeStringFromTable(0, 851961597, '\u0001'), ResponseParser.DecodeStringAlternate(4, 333524753, 'S'));
      this.messages.Put(ConnectionOption.DecodeString(2, 1116032406, 8), ReturnValueCommand.DecodeTableEntry(1079449633, 20, 2, 0L));
      this.messages.Put(TDS_Token.DecodeCachedString(typeof (ConnectionKey), 7, 1094176285), DaemonDataSourceFactory.ResolveName('y', 4, 1485135281, typeof (ConnectionStringPrps)));
      this.messages.Put(MIMEPart.Ⴃ(null, 6, '?', 278965163), toitalic.Ⴃ(991555947, '~', 0));
      this.messages.Put(StringResolver.DecodeString(14L, null, 994153006, 6), DaemonDataSourceFactory.ResolveName('\u001B', 4, 1485120611, typeof (EvdeFen.Functions.CHARINDEX)));
      this.messages.Put(ResponseParser.DecodeStringFromTable(1, 851961327, '0'), ResponseParser.DecodeStringAlternate(0, 333524501, 'ô'));
      this.messages.Put(ConnectionOption.DecodeString(4, 1116031520, 3), toitalic.Ⴃ(991533482, 'Í', 2));
      this.messages.Put(TDS_Token.DecodeCachedString(typeof (KeyComparer), 2, 1094176555), ConnectionOption.DecodeString(6, 1116033859, 0));
      this.messages.Put(StringResolver.DecodeString(5L, null, 994180869, 7), toitalic.Ⴃ(991555749, '4', 1));
      this.messages.Put(StringResolver.DecodeString(13L, null, 994153065, 3), nsoftware.IPWorks.ECertMgr.Ⴍ(15, 4, 675255580));
      this.messages.Put(ResponseParser.DecodeStringFromTable(2, 851961231, '\u000C'), ResponseParser.DecodeStringAlternate(8, 333524690, 'º'));
      this.messages.Put(ConnectionOption.DecodeString(8, 1116031629, 0), ReturnValueCommand.DecodeTableEntry(1079449843, 17, 5, 3L));
      this.messages.Put(TDS_Token.DecodeCachedString(typeof (degrees), 2, 1094172833), DaemonDataSourceFactory.ResolveName('ò', 0, 1485135690, typeof (nsoftware.core.IXmlpEvents)));
      this.messages.Put(MIMEPart.Ⴃ(null, 3, '"', 278965465), toitalic.Ⴃ(991555587, '9', 8));
      this.messages.Put(StringResolver.DecodeString(6L, null, 994153207, 8), nsoftware.IPWorks.ECertMgr.Ⴍ(15, 6, 675255676));
      this.messages.Put(ResponseParser.DecodeStringFromTable(1, 851961202, 'W'), ResponseParser.DecodeStringFromTable(3, 851936783, '®'));
      this.messages.Put(ConnectionOption.DecodeString(14, 1116031785, 8), toitalic.Ⴃ(991533514, 'J', 8));
      this.messages.Put(TDS_Token.DecodeCachedString(typeof (ITransformEvents), 3, 1094172685), DaemonDataSourceFactory.ResolveName(')', 8, 1485135861, typeof (SmimeDecryptStream)));
      this.messages.Put(MIMEPart.Ⴃ(null, 1, 'F', 278965520), toitalic.Ⴃ(991557624, 'è', 2));
      this.messages.Put(StringResolver.DecodeString(10L, null, 994153319, 8), nsoftware.IPWorks.ECertMgr.Ⴍ(9, 6, 675255683));
      this.messages.Put(ResponseParser.DecodeStringFromTable(8, 851961144, 'å'), ResponseParser.DecodeStringAlternate(0, 333525371, 's'));
      this.messages.Put(ConnectionOption.DecodeString(0, 1116031913, 0), MIMEPart.Ⴃ(null, 0, 'J', 278982835));
      this.messages.Put(TDS_Token.DecodeCachedString(typeof (Base64EncodingStream), 1, 1094173144), ReturnValueCommand.DecodeTableEntry(1079468446, 6, 1, 4L));
      this.messages.Put(MIMEPart.Ⴃ(null, 7, '\u0093', 278965637), StringResolver.DecodeString(5L, null, 994181074, 3));
      this.messages.Put(StringResolver.DecodeString(10L, null, 994153350, 5), nsoftware.IPWorks.ECertMgr.Ⴍ(14, 5, 675255737));
      this.messages.Put(ResponseParser.DecodeStringFromTable(8, 851960974, ','), ResponseParser.DecodeStringAlternate(1, 333525440, 'È'));
      this.messages.Put(ConnectionOption.DecodeString(3, 1116031969, 8), ReturnValueCommand.DecodeTableEntry(1079450135, 18, 7, 5L));
      this.messages.Put(TDS_Token.DecodeCachedString(typeof (BigEndianHasher), 8, 1094173077), DaemonDataSourceFactory.ResolveName('g', 8, 1485135811, typeof (BaseValue.ႳႨႼ)));
      this.messages.Put(MIMEPart.Ⴃ(null, 4, 'S', 278965724), toitalic.Ⴃ(991557448, 'é', 2));
      this.messages.Put(StringResolver.DecodeString(14L, null, 994153426, 7), nsoftware.IPWorks.ECertMgr.Ⴍ(2, 8, 675255770));
      this.messages.Put(ResponseParser.DecodeStringFromTable(1, 851960903, 'Ï'), ResponseParser.DecodeStringAlternate(8, 333525398, '\u009C'));
      this.messages.Put(ConnectionOption.DecodeString(11, 1116031069, 2), ReturnValueCommand.DecodeTableEntry(1079450172, 17, 8, 5L));
      this.messages.Put(TDS_Token.DecodeCachedString(typeof (ReplicateStatement.JoinStep), 8, 1094173012), DaemonDataSourceFactory.ResolveName('\u0002', 6, 1485135414, typeof (TripleDesEncryptor)));
      this.messages.Put(MIMEPart.Ⴃ(null, 8, '«', 278965790), toitalic.Ⴃ(991557490, 'Ë', 1));
      this.messages.Put(StringResolver.DecodeString(11L, null, 994153497, 1), nsoftware.IPWorks.ECertMgr.Ⴍ(14, 7, 675255350));
      this.messages.Put(ResponseParser.DecodeStringFromTable(3, 851962822, '9'), ResponseParser.DecodeStringAlternate(8, 333525114, '\u0090'));
      this.messages.Put(ConnectionOption.DecodeString(0, 1116031121, 1), ReturnValueCommand.DecodeTableEntry(1079450264, 21, 1, 13L));
      this.messages.Put(TDS_Token.DecodeCachedString(typeof (KeywordCatalog), 6, 1094173231), DaemonDataSourceFactory.ResolveName('\u0003', 6, 1485132063, typeof (SubqueryPushOptimizer)));
      this.messages.Put(MIMEPart.Ⴃ(null, 7, 'G', 278965904), toitalic.Ⴃ(991557372, ')', 8));
      this.messages.Put(DaemonDataSourceFactory.ResolveName('Ç', 5, 1485121289, typeof (ConditionCollector)), nsoftware.IPWorks.ECertMgr.Ⴍ(13, 6, 675256073));
      this.messages.Put(ResponseParser.DecodeStringFromTable(6, 851962745, 'D'), ResponseParser.DecodeStringAlternate(6, 333525032, 'h'));
      this.messages.Put(ConnectionOption.DecodeString(12, 1116031434, 5), ReturnValueCommand.DecodeTableEntry(1079450453, 25, 0, 4L));
      this.messages.Put(ConnectionOption.DecodeString(3, 1116033062, 2), DaemonDataSourceFactory.ResolveName('»', 3, 1485132221, typeof (Pbkdf2Deriver)));
      this.messages.Put(nsoftware.IPWorks.ECertMgr.Ⴍ(9, 6, 675282832), toitalic.Ⴃ(991557237, 'e', 8));
      this.messages.Put(StringResolver.DecodeString(2L, null, 994153837, 5), nsoftware.IPWorks.ECertMgr.Ⴍ(11, 4, 675255844));
      this.messages.Put(ResponseParser.DecodeStringFromTable(2, 851962617, 'µ'), ResponseParser.DecodeStringAlternate(5, 333525166, '×'));
      this.messages.Put(ConnectionOption.DecodeString(13, 1116030477, 7), ReturnValueCommand.DecodeTableEntry(1079450491, 2, 8, 1L));
      this.messages.Put(TDS_Token.DecodeCachedString(typeof (CipherEngine), 2, 1094173516), DaemonDataSourceFactory.ResolveName('*', 3, 1485132179, typeof (NotExecutor)));
      this.messages.Put(TDS_Token.DecodeCachedString(typeof (ExtendedItemBuilder), 3, 1094176578), toitalic.Ⴃ(991557021, 'à', 5));
      this.messages.Put(StringResolver.DecodeString(14L, null, 994153864, 6), nsoftware.IPWorks.ECertMgr.Ⴍ(6, 5, 675255899));
      this.messages.Put(ResponseParser.DecodeStringFromTable(6, 851936428, 'í'), ResponseParser.DecodeStringAlternate(0, 333525842, '\u0091'));
      this.messages.Put(toitalic.Ⴃ(991533087, '\u0097', 2), ReturnValueCommand.DecodeTableEntry(1079450500, 12, 6, 0L));
      this.messages.Put(ConnectionOption.DecodeString(6, 1116033159, 4), DaemonDataSourceFactory.ResolveName('\0', 8, 1485131838, typeof (IStreamRowParser)));
      this.messages.Put(MIMEPart.Ⴃ(null, 7, '¸', 278966118), toitalic.Ⴃ(991557034, '9', 8));
      this.messages.Put(StringResolver.DecodeString(3L, null, 994153892, 7), nsoftware.IPWorks.ECertMgr.Ⴍ(15, 2, 675255923));
      this.messages.Put(ResponseParser.DecodeStringFromTable(6, 851962382, 'Z'), ResponseParser.DecodeStringFromTable(4, 851936278, 'j'));
      this.messages.Put(ConnectionOption.DecodeString(4, 1116030659, 1), toitalic.Ⴃ(991535032, 'Ç', 7));
      this.messages.Put(TDS_Token.DecodeCachedString(typeof (StoreFactory.SegmentWriter), 3, 1094173936), DaemonDataSourceFactory.ResolveName('×', 1, 1485131778, typeof (DeflateCompressor)));
      this.messages.Put(MIMEPart.Ⴃ(null, 6, '¾', 278966190), toitalic.Ⴃ(991557070, '\u009D', 2));
      this.messages.Put(ReturnValueCommand.DecodeTableEntry(1079459503, 12, 3, 11L), nsoftware.IPWorks.ECertMgr.Ⴍ(2, 2, 675255959));
      this.messages.Put(ResponseParser.DecodeStringFromTable(8, 851962397, '-'), ResponseParser.DecodeStringAlternate(2, 333525789, 'c'));
      this.messages.Put(ResponseParser.DecodeStringFromTable(7, 851964627, 'Ü'), ReturnValueCommand.DecodeTableEntry(1079450591, 16, 8, 1L));
      this.messages.Put(TDS_Token.DecodeCachedString(typeof (ConstantColumnNormalizer), 3, 1094173839), DaemonDataSourceFactory.ResolveName('B', 6, 1485131851, typeof (NativeString)));
      this.messages.Put(MIMEPart.Ⴃ(null, 0, 'Ñ', 278966240), StringResolver.DecodeString(6L, null, 994177176, 3));
      this.messages.Put(StringResolver.DecodeString(3L, null, 994154031, 5), DaemonDataSourceFactory.ResolveName('Ò', 0, 1485121415, typeof (ReadCommandStage)));
      this.messages.Put(ConnectionOption.DecodeString(1, 1116030726, 1), ResponseParser.DecodeStringFromTable(1, 851938112, 'ù'));
      this.messages.Put(MIMEPart.Ⴃ(null, 6, '\u009B', 278983119), toitalic.Ⴃ(991534858, 'Ñ', 3));
      this.messages.Put(ResponseParser.DecodeStringFromTable(4, 851953856, 'Ä'), toitalic.Ⴃ(991556894, '_', 4));
      this.messages.Put(ReturnValueCommand.DecodeTableEntry(1079443879, 3, 3, 12L), nsoftware.IPWorks.ECertMgr.Ⴍ(15, 4, 675256041));
      this.messages.Put(toitalic.Ⴃ(991558693, 'ë', 7), ResponseParser.DecodeStringAlternate(4, 333525984, 'µ'));
      this.messages.Put(ConnectionOption.DecodeString(2, 1116030784, 5), ResponseParser.DecodeStringAlternate(3, 333532071, '\0'));
      this.messages.Put(TDS_Token.DecodeCachedString(typeof (FilemailerEventsAdapter), 2, 1094173707), DaemonDataSourceFactory.ResolveName('\u0002', 8, 1485132028, typeof (WeekStartRange)));
      this.messages.Put(TDS_Token.DecodeCachedString(typeof (SchemaProxy), 0, 1094171786), toitalic.Ⴃ(991556971, 'P', 1));
      this.messages.Put(StringResolver.DecodeString(4L, null, 994154144, 1), StringResolver.DecodeString(14L, null, 994177157, 6));
      this.messages.Put(TDS_Token.DecodeCachedString(typeof (EmptyTextFormatterH), 2, 1094181082), ResponseParser.DecodeStringAlternate(5, 333525548, '\u0098'));
      this.messages.Put(ConnectionOption.DecodeString(0, 1116030909, 5), ResponseParser.DecodeStringFromTable(6, 851938151, '^'));
      this.messages.Put(TDS_Token.DecodeCachedString(typeof (BlockDecryptor64), 5, 1094174104), toitalic.Ⴃ(991534867, 'è', 5));
      this.messages.Put(ConnectionOption.DecodeString(5, 1116025697, 5), toitalic.Ⴃ(991556736, 'Q', 1));
      this.messages.Put(StringResolver.DecodeString(8L, null, 994154255, 1), nsoftware.IPWorks.ECertMgr.Ⴍ(11, 8, 675282492));
      this.messages.Put(ResponseParser.DecodeStringFromTable(8, 851962142, 'l'), ResponseParser.DecodeStringAlternate(7, 333525749, 'v'));
      this.messages.Put(MIMEPart.Ⴃ(null, 7, 'j', 278964474), ReturnValueCommand.DecodeTableEntry(1079451079, 12, 6, 3L));
      this.messages.Put(toitalic.Ⴃ(991534919, 'ú', 0), DaemonDataSourceFactory.ResolveName('Å', 4, 1485132546, typeof (EvdeFen.Sql.IPageResult)));
      this.messages.Put(ConnectionOption.DecodeString(0, 1116032799, 5), toitalic.Ⴃ(991556765, '\u001C', 7));
      this.messages.Put(StringResolver.DecodeString(2L, null, 994154280, 0), nsoftware.IPWorks.ECertMgr.Ⴍ(10, 5, 675254679));
      this.messages.Put(ResponseParser.DecodeStringFromTable(5, 851962049, '\u0019'), ResponseParser.DecodeStringAlternate(2, 333525649, '\u0019'));
      this.messages.Put(ConnectionOption.DecodeString(10, 1116030008, 4), ResponseParser.DecodeStringFromTable(8, 851938060, '×'));
      this.messages.Put(TDS_Token.DecodeCachedString(typeof (TDSErrors), 1, 1094174032), DaemonDataSourceFactory.ResolveName('\u0001', 3, 1485132626, typeof (SmimeProcessor)));
      this.messages.Put(ReturnValueCommand.DecodeTableEntry(1079469148, 3, 7, 2L), toitalic.Ⴃ(991556787, '9', 7));
      this.messages.Put(StringResolver.DecodeString(5L, null, 994154350, 2), nsoftware.IPWorks.ECertMgr.Ⴍ(9, 1, 675254714));
      this.messages.Put(ConnectionOption.DecodeString(3, 1116025841, 6), ResponseParser.DecodeStringAlternate(1, 333525694, '\u008C'));
      this.messages.Put(ConnectionOption.DecodeString(2, 1116030037, 6), ReturnValueCommand.DecodeTableEntry(1079451176, 1, 4, 7L));
      this.messages.Put(TDS_Token.DecodeCachedString(typeof (EvdeFen.Sql.ISPResultSet), 6, 1094173990), DaemonDataSourceFactory.ResolveName('Ð', 3, 1485132788, typeof (Md5KeyedHash)));
      this.messages.Put(ConnectionOption.DecodeString(11, 1116033384, 1), toitalic.Ⴃ(991556674, '"', 8));
      this.messages.Put(StringResolver.DecodeString(5L, null, 994154404, 4), StringResolver.DecodeString(5L, null, 994177237, 8));
      this.messages.Put(ResponseParser.DecodeStringFromTable(0, 851961915, 'Ã'), ResponseParser.DecodeStringAlternate(1, 333526379, 'Í'));
      this.messages.Put(StringResolver.DecodeString(10L, null, 994174979, 8), ResponseParser.DecodeStringFromTable(2, 851938067, 'Ê'));
      this.messages.Put(ConnectionOption.DecodeString(4, 1116030125, 8), ReturnValueCommand.DecodeTableEntry(1079451207, 0, 4, 6L));
      this.messages.Put(ResponseParser.DecodeStringFromTable(1, 851960695, 'õ'), DaemonDataSourceFactory.ResolveName('à', 8, 1485132742, typeof (NativeStringTable)));
      this.messages.Put(toitalic.Ⴃ(991559601, '\u001B', 3), toitalic.Ⴃ(991556704, '¤', 1));
      this.messages.Put(StringResolver.DecodeString(9L, null, 994175042, 8), nsoftware.IPWorks.ECertMgr.Ⴍ(6, 0, 675254361));
      this.messages.Put(DaemonDataSourceFactory.ResolveName('\u0012', 0, 1485135304, typeof (MockingQueryRewriter)), ResponseParser.DecodeStringAlternate(0, 333531724, 'à'));
      this.messages.Put(StringResolver.DecodeString(10L, null, 994152827, 7), ReturnValueCommand.DecodeTableEntry(1079451232, 3, 3, 6L));
      this.messages.Put(toitalic.Ⴃ(991556131, 'ó', 3), DaemonDataSourceFactory.ResolveName('Æ', 2, 1485132345, typeof (Sha256Variant)));
      this.messages.Put(StringResolver.DecodeString(13L, null, 994175144, 6), nsoftware.IPWorks.ECertMgr.Ⴍ(13, 6, 675254423));
      this.messages.Put(ResponseParser.DecodeStringFromTable(7, 851960078, 'U'), ResponseParser.DecodeStringAlternate(0, 333526470, 'À'));
      this.messages.Put(nsoftware.IPWorks.ECertMgr.Ⴍ(4, 8, 675258097), ReturnValueCommand.DecodeTableEntry(1079451320, 31, 6, 12L));
      this.messages.Put(StringResolver.DecodeString(6L, null, 994175327, 1), nsoftware.IPWorks.ECertMgr.Ⴍ(9, 7, 675254512));
      this.messages.Put(ResponseParser.DecodeStringFromTable(7, 851963775, '\u0085'), ResponseParser.DecodeStringAlternate(5, 333526407, '@'));
      this.messages.Put(toitalic.Ⴃ(991557655, 'Ï', 4), ReturnValueCommand.DecodeTableEntry(1079451384, 22, 3, 5L));
      this.messages.Put(StringResolver.DecodeString(0L, null, 994155657, 8), DaemonDataSourceFactory.ResolveName('\u0090', 5, 1485132293, typeof (ClusterChannel)));
      this.messages.Put(MIMEPart.Ⴃ(null, 4, '\u009A', 278974796), ResponseParser.DecodeStringAlternate(3, 333531663, 'r'));
      this.messages.Put(StringResolver.DecodeString(2L, null, 994175354, 7), nsoftware.IPWorks.ECertMgr.Ⴍ(3, 6, 675254499));
      this.messages.Put(ResponseParser.DecodeStringFromTable(0, 851963666, '\0'), ResponseParser.DecodeStringAlternate(2, 333526460, '_'));
      this.messages.Put(StringResolver.DecodeString(2L, null, 994154828, 7), ReturnValueCommand.DecodeTableEntry(1079451413, 28, 7, 2L));
      this.messages.Put(toitalic.Ⴃ(991557714, '\u0091', 6), DaemonDataSourceFactory.ResolveName('&', 7, 1485132376, typeof (nsoftware.core.MultilineEditorForm)));
      this.messages.Put(MIMEPart.Ⴃ(null, 1, 'x', 278974883), toitalic.Ⴃ(991529917, '\u0005', 2));
      this.messages.Put(StringResolver.DecodeString(2L, null, 994175378, 3), nsoftware.IPWorks.ECertMgr.Ⴍ(5, 3, 675255045));
      this.messages.Put(ResponseParser.DecodeStringFromTable(0, 851963634, '+'), ResponseParser.DecodeStringAlternate(3, 333526128, 'U'));
      this.messages.Put(MIMEPart.Ⴃ(null, 2, 'b', 278974970), toitalic.Ⴃ(991529943, '¿', 3));
      this.messages.Put(ConnectionOption.DecodeString(9, 1116030329, 5), ReturnValueCommand.DecodeTableEntry(1079451442, 18, 7, 7L));
      this.messages.Put(ResponseParser.DecodeStringFromTable(5, 851960483, 'î'), ResponseParser.DecodeStringAlternate(0, 333531692, 'ö'));
      this.messages.Put(toitalic.Ⴃ(991559167, 'ä', 2), MIMEPart.Ⴃ(null, 4, 'Ï', 278983168));
      this.messages.Put(ConnectionOption.DecodeString(0, 1116032586, 2), ReturnValueCommand.DecodeTableEntry(1079469203, 24, 6, 11L));
      this.messages.Put(ConnectionOption.DecodeString(14, 1116032724, 4), ResponseParser.DecodeStringAlternate(1, 333526060, 'É'));
      this.messages.Put(TDS_Token.DecodeCachedString(typeof (PageHandle), 7, 1094181018), DaemonDataSourceFactory.ResolveName('·', 6, 1485121488, typeof (nsoftware.IPWorks.DefaultEWebSocketEvents)));
      this.messages.Put(ConnectionOption.DecodeString(15, 1116030387, 1), ReturnValueCommand.DecodeTableEntry(1079451484, 27, 4, 6L));
      this.messages.Put(TDS_Token.DecodeCachedString(typeof (ConnectionKey), 4, 1094174216), DaemonDataSourceFactory.ResolveName('ò', 0, 1485132532, typeof (nsoftware.IPWorksEncrypt.IEBlowfishEvents)));
      this.messages.Put(ResponseParser.DecodeStringAlternate(5, 333523193, 'E'), toitalic.Ⴃ(991529797, '\u0089', 4));
      this.messages.Put(ResponseParser.DecodeStringFromTable(1, 851960434, '\u000F'), nsoftware.IPWorks.ECertMgr.Ⴍ(4, 0, 675282526));
      this.messages.Put(ResponseParser.DecodeStringFromTable(8, 851963332, '\u0087'), nsoftware.IPWorks.ECertMgr.Ⴍ(2, 6, 675256073));
      this.messages.Put(ResponseParser.DecodeStringFromTable(5, 851937990, '\u008F'), ResponseParser.DecodeStringAlternate(4, 333531796, 'ç'));
      this.messages.Put(MIMEPart.Ⴃ(null, 4, '\u0087', 278975025), MIMEPart.Ⴃ(null, 7, 'Ï', 278983250));
      this.messages.Put(toitalic.Ⴃ(991558998, 'Ð', 3), ReturnValueCommand.DecodeTableEntry(1079469280, 21, 6, 12L));
      this.messages.Put(ConnectionOption.DecodeString(7, 1116029457, 0), ReturnValueCommand.DecodeTableEntry(1079451525, 15, 3, 15L));
      this.messages.Put(TDS_Token.DecodeCachedString(typeof (EvdeFen.Functions.REPLACE), 3, 1094175105), DaemonDataSourceFactory.ResolveName('Ï', 0, 1485133172, typeof (EvdeFen.Functions.DATE_FORMAT)));
      this.messages.Put(toitalic.Ⴃ(991559401, '\u0002', 4), toitalic.Ⴃ(991529613, '\u0017', 3));
      this.messages.Put(TDS_Token.DecodeCachedString(typeof (IdeaEncryptor), 6, 1094175082), nsoftware.IPWorks.ECertMgr.Ⴍ(12, 2, 675254801));
      this.messages.Put(toitalic.Ⴃ(991559325, 'D', 1), DaemonDataSourceFactory.ResolveName('\\', 8, 1485133141, typeof (nsoftware.IPWorksEncrypt.DefaultERijndaelEvents)));
      this.messages.Put(MIMEPart.Ⴃ(null, 3, '\u0081', 278975093), toitalic.Ⴃ(991529628, 'è', 8));
      this.messages.Put(ReturnValueCommand.DecodeTableEntry(1079447331, 4, 2, 9L), TDS_Token.DecodeCachedString(typeof (ReaderLoader), 6, 1094180918));
      this.messages.Put(ConnectionOption.DecodeString(12, 1116029528, 7), ReturnValueCommand.DecodeTableEntry(1079451554, 19, 0, 11L));
      this.messages.Put(ResponseParser.DecodeStringAlternate(7, 333525600, 'ý'), DaemonDataSourceFactory.ResolveName('~', 1, 1485133240, typeof (Formulas)));
      this.messages.Put(ResponseParser.DecodeStringFromTable(7, 851960575, 'Z'), nsoftware.IPWorks.ECertMgr.Ⴍ(14, 0, 675254845));
      this.messages.Put(ReturnValueCommand.DecodeTableEntry(1079443998, 13, 1, 1L), ResponseParser.DecodeStringAlternate(0, 333526255, '\u0017'));
      this.messages.Put(ConnectionOption.DecodeString(9, 1116029547, 0), ReturnValueCommand.DecodeTableEntry(1079451588, 25, 3, 11L));
      this.messages.Put(TDS_Token.DecodeCachedString(typeof (ConstantOneFunction), 4, 1094174465), DaemonDataSourceFactory.ResolveName('\u0001', 8, 1485133227, typeof (tomailto)));
      this.messages.Put(MIMEPart.Ⴃ(null, 8, 'í', 278975106), toitalic.Ⴃ(991534760, 'u', 1));
      this.messages.Put(StringResolver.DecodeString(3L, null, 994175638, 8), ConnectionOption.DecodeString(1, 1116033496, 5));
      this.messages.Put(ResponseParser.DecodeStringFromTable(0, 851963228, '\u0004'), nsoftware.IPWorks.ECertMgr.Ⴍ(12, 4, 675282579));
      this.messages.Put(ConnectionOption.DecodeString(12, 1116029626, 0), TDS_Token.DecodeCachedString(typeof (HuffmanNode2), 8, 1094180904));
      this.messages.Put(DaemonDataSourceFactory.ResolveName('P', 5, 1485133864, typeof (IntervalFormulaRewriter)), ResponseParser.DecodeStringAlternate(7, 333531833, 'x'));
      this.messages.Put(MIMEPart.Ⴃ(null, 1, '\t', 278975215), MIMEPart.Ⴃ(null, 4, '¹', 278983348));
      this.messages.Put(StringResolver.DecodeString(6L, null, 994175675, 8), ReturnValueCommand.DecodeTableEntry(1079469329, 8, 8, 2L));
      this.messages.Put(ResponseParser.DecodeStringFromTable(5, 851963149, 'Ò'), StringResolver.DecodeString(10L, null, 994177253, 8));
      this.messages.Put(ConnectionOption.DecodeString(2, 1116029680, 4), DaemonDataSourceFactory.ResolveName('å', 5, 1485121130, typeof (CacheResetStatement)));
      this.messages.Put(TDS_Token.DecodeCachedString(typeof (KeyedHashVariantA), 6, 1094179028), ResponseParser.DecodeStringFromTable(3, 851938035, 'ý'));
      this.messages.Put(MIMEPart.Ⴃ(null, 0, '¤', 278975187), toitalic.Ⴃ(991534775, '\u0087', 1));
      this.messages.Put(StringResolver.DecodeString(14L, null, 994175743, 5), ConnectionOption.DecodeString(14, 1116033508, 1));
      this.messages.Put(StringResolver.DecodeString(5L, null, 994177301, 6), nsoftware.IPWorks.ECertMgr.Ⴍ(15, 1, 675282592));
      this.messages.Put(DaemonDataSourceFactory.ResolveName('ã', 7, 1485121214, typeof (BlockCipherTransform)), TDS_Token.DecodeCachedString(typeof (nsoftware.IPWorks.IEHTTPEvents), 6, 1094181353));
      this.messages.Put(TDS_Token.DecodeCachedString(typeof (DaemonService), 7, 1094178955), ResponseParser.DecodeStringAlternate(7, 333532495, 'û'));
      this.messages.Put(MIMEPart.Ⴃ(null, 3, '\u00A0', 278975237), MIMEPart.Ⴃ(null, 7, 'Y', 278983399));
      this.messages.Put(StringResolver.DecodeString(11L, null, 994175757, 2), ReturnValueCommand.DecodeTableEntry(1079469347, 22, 8, 3L));
      this.messages.Put(ResponseParser.DecodeStringFromTable(8, 851963129, '`'), StringResolver.DecodeString(2L, null, 994177363, 0));
      this.messages.Put(ConnectionOption.DecodeString(13, 1116029763, 8), DaemonDataSourceFactory.ResolveName('l', 4, 1485126010, typeof (LayoutMetrics)));
      this.messages.Put(TDS_Token.DecodeCachedString(typeof (CacheExpiryScheduler), 0, 1094178978), ResponseParser.DecodeStringFromTable(2, 851937983, 'ã'));
      this.messages.Put(MIMEPart.Ⴃ(null, 4, 'Ø', 278975310), toitalic.Ⴃ(991534829, '¸', 6));
      this.messages.Put(StringResolver.DecodeString(14L, null, 994175829, 2), ConnectionOption.DecodeString(1, 1116040754, 1));
      this.messages.Put(ResponseParser.DecodeStringFromTable(7, 851963029, 'Ø'), nsoftware.IPWorks.ECertMgr.Ⴍ(0, 5, 675282658));
      this.messages.Put(nsoftware.IPWorks.ECertMgr.Ⴍ(0, 6, 675258235), ReturnValueCommand.DecodeTableEntry(1079447717, 5, 3, 6L));
      this.messages.Put(ConnectionOption.DecodeString(4, 1116024999, 1), ResponseParser.DecodeStringAlternate(1, 333532524, '\u0081'));
      this.messages.Put(ConnectionOption.DecodeString(12, 1116031336, 3), toitalic.Ⴃ(991529390, '¤', 8));
      this.messages.Put(StringResolver.DecodeString(13L, null, 994153723, 8), ReturnValueCommand.DecodeTableEntry(1079469418, 18, 2, 0L));
      this.messages.Put(ResponseParser.DecodeStringAlternate(5, 333525233, '¼'), StringResolver.DecodeString(7L, null, 994177426, 6));
      this.messages.Put(TDS_Token.DecodeCachedString(typeof (nsoftware.IPWorks.DefaultERESTEvents), 1, 1094178837), DaemonDataSourceFactory.ResolveName('\u0086', 6, 1485132864, typeof (ifmatches)));
      this.messages.Put(MIMEPart.Ⴃ(null, 0, '\u008B', 278975451), toitalic.Ⴃ(991529234, '\u000B', 1));
      this.messages.Put(StringResolver.DecodeString(8L, null, 994176052, 4), nsoftware.IPWorks.ECertMgr.Ⴍ(4, 1, 675278286));
      this.messages.Put(ResponseParser.DecodeStringFromTable(7, 851962940, '\u001A'), ResponseParser.DecodeStringAlternate(2, 333526643, 'd'));
      this.messages.Put(ConnectionOption.DecodeString(12, 1116029889, 8), nsoftware.IPWorks.ECertMgr.Ⴍ(6, 0, 675281162));
      this.messages.Put(TDS_Token.DecodeCachedString(typeof (ICustomizedCapabilities), 0, 1094179311), DaemonDataSourceFactory.ResolveName('\u0013', 7, 1485132961, typeof (CachedPage)));
      this.messages.Put(MIMEPart.Ⴃ(null, 0, 'î', 278975515), toitalic.Ⴃ(991529286, 'Ú', 4));
      this.messages.Put(StringResolver.DecodeString(13L, null, 994176124, 2), nsoftware.IPWorks.ECertMgr.Ⴍ(3, 2, 675278315));
      this.messages.Put(ResponseParser.DecodeStringFromTable(7, 851940233, 'm'), ResponseParser.DecodeStringAlternate(4, 333526542, 'Û'));
      this.messages.Put(ConnectionOption.DecodeString(4, 1116028987, 6), ReturnValueCommand.DecodeTableEntry(1079447864, 10, 5, 6L));
      this.messages.Put(TDS_Token.DecodeCachedString(typeof (TableNode), 2, 1094179250), DaemonDataSourceFactory.ResolveName('\u00AD', 4, 1485133049, typeof (nsoftware.IPWorks.DefaultEIPPortEvents)));
      this.messages.Put(MIMEPart.Ⴃ(null, 1, 'V', 278975567), toitalic.Ⴃ(991529312, '¤', 5));
      this.messages.Put(StringResolver.DecodeString(11L, null, 994176178, 8), nsoftware.IPWorks.ECertMgr.Ⴍ(2, 0, 675277869));
      this.messages.Put(ConnectionOption.DecodeString(13, 1116028992, 8), ReturnValueCommand.DecodeTableEntry(1079447897, 3, 4, 14L));
      this.messages.Put(TDS_Token.DecodeCachedString(typeof (SqlBrokerServiceManager.IniSettingsBuilder), 5, 1094179182), DaemonDataSourceFactory.ResolveName('A', 1, 1485132998, typeof (ႭႠႳႼ)));
      this.messages.Put(MIMEPart.Ⴃ(null, 8, '\r', 278975657), toitalic.Ⴃ(991529094, '\u00AD', 0));
      this.messages.Put(StringResolver.DecodeString(8L, null, 994176246, 6), nsoftware.IPWorks.ECertMgr.Ⴍ(8, 1, 675277937));
      this.messages.Put(ResponseParser.DecodeStringFromTable(3, 851940192, '\r'), ResponseParser.DecodeStringAlternate(5, 333526720, 'Û'));
      this.messages.Put(ConnectionOption.DecodeString(9, 1116029086, 4), ReturnValueCommand.DecodeTableEntry(1079469498, 3, 5, 12L));
      this.messages.Put(TDS_Token.DecodeCachedString(typeof (EvdeFen.Functions.HOUR), 1, 1094179125), StringResolver.DecodeString(13L, null, 994177498, 5));
      this.messages.Put(MIMEPart.Ⴃ(null, 5, '\u0019', 278975694), toitalic.Ⴃ(991529149, '\u0089', 6));
      this.messages.Put(ConnectionOption.DecodeString(6, 1116025631, 5), nsoftware.IPWorks.ECertMgr.Ⴍ(5, 5, 675278006));
      this.messages.Put(MIMEPart.Ⴃ(null, 0, '¥', 278983480), ResponseParser.DecodeStringAlternate(1, 333526704, 'ø'));
      this.messages.Put(ResponseParser.DecodeStringAlternate(5, 333532006, '\u0097'), nsoftware.IPWorks.ECertMgr.Ⴍ(15, 5, 675276951));
      this.messages.Put(TDS_Token.DecodeCachedString(typeof (NameValueStatement), 4, 1094179565), DaemonDataSourceFactory.ResolveName('m', 0, 1485133673, typeof (now)));
      this.messages.Put(MIMEPart.Ⴃ(null, 2, '\r', 278975800), TDS_Token.DecodeCachedString(typeof (MIRORELByteBuffer), 4, 1094181201));
      this.messages.Put(ResponseParser.DecodeStringFromTable(3, 851935266, 'Ý'), nsoftware.IPWorks.ECertMgr.Ⴍ(12, 3, 675277992));
      this.messages.Put(ResponseParser.DecodeStringFromTable(7, 851939974, '\u008B'), MIMEPart.Ⴃ(null, 8, '\u009E', 278983523));
      this.messages.Put(ConnectionOption.DecodeString(5, 1116029189, 7), ReturnValueCommand.DecodeTableEntry(1079469518, 9, 8, 2L));
      this.messages.Put(TDS_Token.DecodeCachedString(typeof (PassthroughQueryHandler), 0, 1094179471), DaemonDataSourceFactory.ResolveName('&', 5, 1485133641, typeof (Community.CsharpSqlite.Sqlite3.dxShmUnmap)));
      this.messages.Put(MIMEPart.Ⴃ(null, 3, 'p', 278975858), toitalic.Ⴃ(991528963, 'Ö', 7));
      this.messages.Put(StringResolver.DecodeString(0L, null, 994176361, 8), ResponseParser.DecodeStringFromTable(1, 851937917, 'Z'));
      this.messages.Put(ResponseParser.DecodeStringFromTable(4, 851939917, '\u001C'), ResponseParser.DecodeStringAlternate(1, 333527309, 'n'));
      this.messages.Put(ConnectionOption.DecodeString(0, 1116029267, 2), ReturnValueCommand.DecodeTableEntry(1079448047, 16, 1, 3L));
      this.messages.Put(TDS_Token.DecodeCachedString(typeof (EvdeFen.Sql.MySQLDialect), 4, 1094179408), DaemonDataSourceFactory.ResolveName('6', 5, 1485133704, typeof (ICoreMethod)));
      this.messages.Put(MIMEPart.Ⴃ(null, 1, 'Y', 278975935), TDS_Token.DecodeCachedString(typeof (tan), 6, 1094181149));
      this.messages.Put(StringResolver.DecodeString(10L, null, 994176428, 6), nsoftware.IPWorks.ECertMgr.Ⴍ(8, 2, 675278605));
      this.messages.Put(ResponseParser.DecodeStringFromTable(8, 851939847, 'Î'), ResponseParser.DecodeStringAlternate(2, 333527334, 'è'));
      this.messages.Put(ResponseParser.DecodeStringAlternate(5, 333530866, '\u000E'), ReturnValueCommand.DecodeTableEntry(1079448104, 18, 1, 13L));
      this.messages.Put(TDS_Token.DecodeCachedString(typeof (EmptyResultSetBuilder), 3, 1094179388), DaemonDataSourceFactory.ResolveName('\u0001', 4, 1485133785, typeof (TimeHelper)));
      this.messages.Put(MIMEPart.Ⴃ(null, 3, 'l', 278975971), toitalic.Ⴃ(991529042, 'è', 0));
      this.messages.Put(StringResolver.DecodeString(10L, null, 994176488, 0), nsoftware.IPWorks.ECertMgr.Ⴍ(9, 7, 675278681));
      this.messages.Put(ResponseParser.DecodeStringFromTable(4, 851939881, '\u0094'), ResponseParser.DecodeStringAlternate(1, 333527496, 'N'));
      this.messages.Put(ConnectionOption.DecodeString(8, 1116029359, 1), ReturnValueCommand.DecodeTableEntry(1079448161, 23, 0, 5L));
      this.messages.Put(TDS_Token.DecodeCachedString(typeof (BulkWriterBase2), 4, 1094179836), DaemonDataSourceFactory.ResolveName('#', 0, 1485133352, typeof (Community.CsharpSqlite.Sqlite3.dxPC_Rekey)));
      this.messages.Put(MIMEPart.Ⴃ(null, 1, '\\', 278976030), toitalic.Ⴃ(991530885, '\'', 3));
      this.messages.Put(StringResolver.DecodeString(10L, null, 994180822, 3), nsoftware.IPWorks.ECertMgr.Ⴍ(12, 6, 675278707));
      this.messages.Put(ResponseParser.DecodeStringFromTable(8, 851939810, 'À'), MIMEPart.Ⴃ(null, 0, 'Z', 278983498));
      this.messages.Put(ConnectionOption.DecodeString(5, 1116029427, 8), ReturnValueCommand.DecodeTableEntry(1079448211, 24, 1, 9L));
      this.messages.Put(TDS_Token.DecodeCachedString(typeof (QueryEvaluationResult2), 6, 1094179771), DaemonDataSourceFactory.ResolveName('W', 3, 1485133321, typeof (IdeaDecryptor)));
      this.messages.Put(MIMEPart.Ⴃ(null, 6, 'V', 278976065), toitalic.Ⴃ(991530930, '\u009B', 7));
      this.messages.Put(StringResolver.DecodeString(1L, null, 994176244, 4), nsoftware.IPWorks.ECertMgr.Ⴍ(2, 0, 675277936));
      this.messages.Put(ResponseParser.DecodeStringFromTable(3, 851940192, 'ú'), ResponseParser.DecodeStringAlternate(6, 333526723, '\u0003'));
      this.messages.Put(StringResolver.DecodeString(11L, null, 994181016, 2), ReturnValueCommand.DecodeTableEntry(1079448277, 29, 4, 4L));
      this.messages.Put(TDS_Token.DecodeCachedString(typeof (Escaper), 2, 1094179612), DaemonDataSourceFactory.ResolveName('£', 6, 1485133472, typeof (Community.CsharpSqlite.Sqlite3.Index)));
      this.messages.Put(TDS_Token.DecodeCachedString(typeof (AddressCollector), 1, 1094184958), toitalic.Ⴃ(991530985, '»', 5));
      this.messages.Put(StringResolver.DecodeString(9L, null, 994176614, 4), nsoftware.IPWorks.ECertMgr.Ⴍ(5, 8, 675278774));
      this.messages.Put(ResponseParser.DecodeStringFromTable(3, 851939754, 'Ã'), ResponseParser.DecodeStringAlternate(0, 333527467, 'm'));
      this.messages.Put(ConnectionOption.DecodeString(1, 1116036714, 5), ReturnValueCommand.DecodeTableEntry(1079448347, 24, 2, 1L));
      this.messages.Put(TDS_Token.DecodeCachedString(typeof (WideBlockDecryptor), 4, 1094180094), DaemonDataSourceFactory.ResolveName('T', 7, 1485121823, typeof (ScriptBuilder)));
      this.messages.Put(MIMEPart.Ⴃ(null, 5, 'ë', 278976363), toitalic.Ⴃ(991530641, 'z', 0));
      this.messages.Put(StringResolver.DecodeString(10L, null, 994176750, 2), nsoftware.IPWorks.ECertMgr.Ⴍ(6, 3, 675278365));
      this.messages.Put(ResponseParser.DecodeStringFromTable(4, 851939626, '\u009F'), ResponseParser.DecodeStringAlternate(0, 333527259, 'S'));
      this.messages.Put(ResponseParser.DecodeStringFromTable(1, 851937215, '÷'), ConnectionOption.DecodeString(12, 1116040854, 0));
      this.messages.Put(TDS_Token.DecodeCachedString(typeof (Community.CsharpSqlite.Sqlite3.Column), 5, 1094180020), DaemonDataSourceFactory.ResolveName('\u000F', 1, 1485121915, typeof (DaemonFactory)));
      this.messages.Put(MIMEPart.Ⴃ(null, 8, 'ô', 278976334), toitalic.Ⴃ(991530704, '\u0016', 7));
      this.messages.Put(ResponseParser.DecodeStringAlternate(3, 333523896, '\u009D'), nsoftware.IPWorks.ECertMgr.Ⴍ(2, 4, 675278574));
      this.messages.Put(StringResolver.DecodeString(15L, null, 994152751, 3), ResponseParser.DecodeStringAlternate(7, 333527276, '\u0015'));
      this.messages.Put(TDS_Token.DecodeCachedString(typeof (current_date), 0, 1094180292), DaemonDataSourceFactory.ResolveName('¬', 6, 1485121547, typeof (TableSyncOperation)));
      this.messages.Put(MIMEPart.Ⴃ(null, 3, 'E', 278976512), StringResolver.DecodeString(0L, null, 994177515, 8));
      this.messages.Put(StringResolver.DecodeString(6L, null, 994176950, 2), nsoftware.IPWorks.ECertMgr.Ⴍ(4, 3, 675277089));
      this.messages.Put(ResponseParser.DecodeStringFromTable(8, 851936812, 'Y'), ResponseParser.DecodeStringFromTable(6, 851937837, 'U'));
      this.messages.Put(ResponseParser.DecodeStringFromTable(8, 851939344, 'O'), ResponseParser.DecodeStringAlternate(5, 333527219, 'E'));
      this.messages.Put(ConnectionOption.DecodeString(10, 1116037027, 4), ReturnValueCommand.DecodeTableEntry(1079448525, 6, 8, 6L));
      this.messages.Put(TDS_Token.DecodeCachedString(typeof (IniSection), 7, 1094180255), DaemonDataSourceFactory.ResolveName('=', 8, 1485121642, typeof (CrossApplyRewriter)));
      this.messages.Put(MIMEPart.Ⴃ(null, 5, '@', 278976635), toitalic.Ⴃ(991530534, '\u0007', 2));
      this.messages.Put(StringResolver.DecodeString(5L, null, 994176972, 6), nsoftware.IPWorks.ECertMgr.Ⴍ(7, 0, 675277145));
      this.messages.Put(ResponseParser.DecodeStringFromTable(0, 851941318, 'ï'), ResponseParser.DecodeStringAlternate(1, 333527924, '\u008F'));
      this.messages.Put(ConnectionOption.DecodeString(8, 1116037087, 5), ReturnValueCommand.DecodeTableEntry(1079469574, 25, 4, 8L));
      this.messages.Put(TDS_Token.DecodeCachedString(typeof (NativeApi.ConnectHandlerDelegate), 2, 1094180168), StringResolver.DecodeString(6L, null, 994177558, 7));
      this.messages.Put(MIMEPart.Ⴃ(null, 6, '6', 278976606), toitalic.Ⴃ(991530583, '\u008F', 7));
      this.messages.Put(StringResolver.DecodeString(11L, null, 994176998, 5), nsoftware.IPWorks.ECertMgr.Ⴍ(10, 4, 675277160));
      this.messages.Put(ResponseParser.DecodeStringFromTable(4, 851941291, '<'), ResponseParser.DecodeStringAlternate(0, 333527836, 'È'));
      this.messages.Put(ConnectionOption.DecodeString(12, 1116036150, 2), ReturnValueCommand.DecodeTableEntry(1079448631, 1, 0, 14L));
      this.messages.Put(TDS_Token.DecodeCachedString(typeof (Community.CsharpSqlite.Sqlite3.Mem.union_ip), 5, 1094180158), nsoftware.IPWorks.ECertMgr.Ⴍ(7, 2, 675281301));
      this.messages.Put(MIMEPart.Ⴃ(null, 2, '¬', 278976698), toitalic.Ⴃ(991530609, 'ù', 1));
      this.messages.Put(StringResolver.DecodeString(7L, null, 994172964, 0), nsoftware.IPWorks.ECertMgr.Ⴍ(9, 6, 675277198));
      this.messages.Put(ResponseParser.DecodeStringFromTable(2, 851941196, 'Å'), ResponseParser.DecodeStringAlternate(1, 333528035, 'p'));
      this.messages.Put(ConnectionOption.DecodeString(15, 1116036165, 6), ReturnValueCommand.DecodeTableEntry(1079448640, 13, 0, 7L));
      this.messages.Put(TDS_Token.DecodeCachedString(typeof (StringFormulaRewriter), 1, 1094180579), StringResolver.DecodeString(12L, null, 994177574, 5));
      this.messages.Put(MIMEPart.Ⴃ(null, 4, '²', 278976736), DaemonDataSourceFactory.ResolveName('Æ', 0, 1485126129, typeof (Crc32)));
      this.messages.Put(StringResolver.DecodeString(6L, null, 994173095, 6), ResponseParser.DecodeStringFromTable(6, 851937752, '\u0097'));
      this.messages.Put(ResponseParser.DecodeStringFromTable(5, 851941237, 'T'), ResponseParser.DecodeStringAlternate(5, 333527957, 'ê'));
      this.messages.Put(ConnectionOption.DecodeString(8, 1116036283, 3), ConnectionOption.DecodeString(9, 1116040867, 5));
      this.messages.Put(TDS_Token.DecodeCachedString(typeof (BaseValue.ShortOperand2), 5, 1094180529), nsoftware.IPWorks.ECertMgr.Ⴍ(1, 7, 675281336));
      this.messages.Put(MIMEPart.Ⴃ(null, 2, 'w', 278976811), TDS_Token.DecodeCachedString(typeof (ServerSettings), 8, 1094181556));
      this.messages.Put(StringResolver.DecodeString(13L, null, 994173166, 4), nsoftware.IPWorks.ECertMgr.Ⴍ(10, 0, 675276804));
      this.messages.Put(MIMEPart.Ⴃ(null, 4, 'x', 278965145), ResponseParser.DecodeStringAlternate(7, 333527977, '\u0099'));
      this.messages.Put(TDS_Token.DecodeCachedString(typeof (NativeMethods2), 6, 1094180366), DaemonDataSourceFactory.ResolveName('\u0016', 8, 1485122428, typeof (EvdeFen.Sql.IConvertibleObject)));
      this.messages.Put(MIMEPart.Ⴃ(null, 5, '¹', 278976884), toitalic.Ⴃ(991530302, 'Ú', 2));
      this.messages.Put(StringResolver.DecodeString(2L, null, 994173244, 6), nsoftware.IPWorks.ECertMgr.Ⴍ(13, 7, 675276861));
      this.messages.Put(ResponseParser.DecodeStringFromTable(6, 851941167, '\u0084'), ResponseParser.DecodeStringFromTable(4, 851937567, 'Ä'));
      this.messages.Put(MIMEPart.Ⴃ(null, 7, '\u0093', 278963661), ReturnValueCommand.DecodeTableEntry(1079448742, 27, 3, 11L));
      this.messages.Put(ConnectionOption.DecodeString(3, 1116025662, 2), DaemonDataSourceFactory.ResolveName('n', 1, 1485122384, typeof (PagedStreamBuffer)));
      this.messages.Put(ResponseParser.DecodeStringAlternate(7, 333532004, 'V'), nsoftware.IPWorks.ECertMgr.Ⴍ(2, 1, 675276947));
      this.messages.Put(ResponseParser.DecodeStringFromTable(1, 851940972, '\u0085'), ResponseParser.DecodeStringAlternate(8, 333527769, '>'));
      this.messages.Put(ConnectionOption.DecodeString(9, 1116036398, 6), ReturnValueCommand.DecodeTableEntry(1079448808, 12, 5, 0L));
      this.messages.Put(TDS_Token.DecodeCachedString(typeof (TeaDecryptor), 4, 1094180801), DaemonDataSourceFactory.ResolveName('\u0085', 2, 1485122454, typeof (PartNode)));
      this.messages.Put(MIMEPart.Ⴃ(null, 0, 'z', 278977000), toitalic.Ⴃ(991530352, 'V', 6));
      this.messages.Put(StringResolver.DecodeString(13L, null, 994173295, 5), nsoftware.IPWorks.ECertMgr.Ⴍ(14, 5, 675277055));
      this.messages.Put(ResponseParser.DecodeStringFromTable(4, 851940741, 'À'), ResponseParser.DecodeStringAlternate(8, 333527681, 'z'));
      this.messages.Put(ConnectionOption.DecodeString(14, 1116036559, 6), ReturnValueCommand.DecodeTableEntry(1079448966, 21, 6, 13L));
      this.messages.Put(TDS_Token.DecodeCachedString(typeof (ႭႣႤႥ), 8, 1094180747), DaemonDataSourceFactory.ResolveName('ô', 5, 1485122140, typeof (SourceColumn)));
      this.messages.Put(MIMEPart.Ⴃ(null, 8, '\u0086', 278978450), toitalic.Ⴃ(991530046, 'í', 7));
      this.messages.Put(StringResolver.DecodeString(7L, null, 994173485, 1), nsoftware.IPWorks.ECertMgr.Ⴍ(12, 5, 675277642));
      this.messages.Put(ResponseParser.DecodeStringFromTable(3, 851940615, '|'), ResponseParser.DecodeStringAlternate(6, 333528346, 'ã'));
      this.messages.Put(ConnectionOption.DecodeString(15, 1116035640, 0), ReturnValueCommand.DecodeTableEntry(1079449074, 16, 1, 12L));
      this.messages.Put(TDS_Token.DecodeCachedString(typeof (MetadataNameFormula), 2, 1094176836), DaemonDataSourceFactory.ResolveName('\r', 2, 1485122849, typeof (EvdeFen.Functions.ROUND)));
      this.messages.Put(ReturnValueCommand.DecodeTableEntry(1079446750, 6, 2, 13L), toitalic.Ⴃ(991530102, '\u009E', 5));
      this.messages.Put(StringResolver.DecodeString(11L, null, 994173591, 2), StringResolver.DecodeString(7L, null, 994178005, 4));
      this.messages.Put(ResponseParser.DecodeStringFromTable(8, 851942345, 'c'), ResponseParser.DecodeStringAlternate(7, 333528171, '\u0096'));
      this.messages.Put(ConnectionOption.DecodeString(8, 1116035763, 2), ReturnValueCommand.DecodeTableEntry(1079449302, 21, 5, 1L));
      this.messages.Put(TDS_Token.DecodeCachedString(typeof (TdsPacketWriter), 2, 1094177661), DaemonDataSourceFactory.ResolveName('v', 3, 1485123024, typeof (ResponseFactory.EncodedRequest)));
      this.messages.Put(MIMEPart.Ⴃ(null, 7, 'Ò', 278972454), toitalic.Ⴃ(991527766, '\u008D', 7));
      this.messages.Put(StringResolver.DecodeString(2L, null, 994173669, 3), nsoftware.IPWorks.ECertMgr.Ⴍ(15, 4, 675276186));
      this.messages.Put(ResponseParser.DecodeStringFromTable(6, 851942229, '='), ResponseParser.DecodeStringAlternate(6, 333528957, ':'));
      this.messages.Put(ConnectionOption.DecodeString(1, 1116035911, 5), ReturnValueCommand.DecodeTableEntry(1079449562, 27, 4, 4L));
      this.messages.Put(TDS_Token.DecodeCachedString(typeof (ConnectionConfig3), 0, 1094178040), DaemonDataSourceFactory.ResolveName('Ë', 8, 1485122708, typeof (CipherEncryptor2)));
      this.messages.Put(MIMEPart.Ⴃ(null, 2, ']', 278972566), toitalic.Ⴃ(991527560, '\u0004', 7));
      this.messages.Put(ConnectionOption.DecodeString(9, 1116025775, 1), nsoftware.IPWorks.ECertMgr.Ⴍ(15, 4, 675276197));
      this.messages.Put(ConnectionOption.DecodeString(13, 1116033926, 3), ResponseParser.DecodeStringAlternate(7, 333529026, 'x'));
      this.messages.Put(ReturnValueCommand.DecodeTableEntry(1079447117, 26, 8, 12L), ReturnValueCommand.DecodeTableEntry(1079470164, 11, 6, 5L));
      this.messages.Put(TDS_Token.DecodeCachedString(typeof (nsoftware.IPWorksEncrypt.IETEAEvents), 0, 1094177967), DaemonDataSourceFactory.ResolveName('\u008B', 6, 1485122755, typeof (SexecClient)));
      this.messages.Put(MIMEPart.Ⴃ(null, 0, 'à', 278972710), toitalic.Ⴃ(991527620, '\u001F', 4));
      this.messages.Put(StringResolver.DecodeString(1L, null, 994173936, 1), nsoftware.IPWorks.ECertMgr.Ⴍ(9, 5, 675275781));
      this.messages.Put(ResponseParser.DecodeStringFromTable(4, 851941996, 'ð'), ResponseParser.DecodeStringAlternate(3, 333528975, '\u0085'));
      this.messages.Put(ConnectionOption.DecodeString(10, 1116036058, 4), ReturnValueCommand.DecodeTableEntry(1079470177, 1, 2, 14L));
      this.messages.Put(TDS_Token.DecodeCachedString(typeof (Sha1Hasher), 4, 1094178286), DaemonDataSourceFactory.ResolveName('Ø', 7, 1485123334, typeof (Community.CsharpSqlite.Sqlite3.dxMemInit)));
      this.messages.Put(MIMEPart.Ⴃ(null, 1, '#', 278972835), toitalic.Ⴃ(991527442, '\u0010', 6));
      this.messages.Put(nsoftware.IPWorks.ECertMgr.Ⴍ(12, 4, 675281122), nsoftware.IPWorks.ECertMgr.Ⴍ(15, 3, 675275902));
      this.messages.Put(ResponseParser.DecodeStringFromTable(7, 851941855, 'Ê'), ResponseParser.DecodeStringAlternate(6, 333528583, 'q'));
      this.messages.Put(ConnectionOption.DecodeString(2, 1116035113, 7), ReturnValueCommand.DecodeTableEntry(1079470297, 15, 5, 4L));
      this.messages.Put(TDS_Token.DecodeCachedString(typeof (PageHolderOwner), 8, 1094178136), DaemonDataSourceFactory.ResolveName(']', 1, 1485123403, typeof (RecordEntry2)));
      this.messages.Put(ConnectionOption.DecodeString(4, 1116025749, 5), toitalic.Ⴃ(991527481, '\u0018', 3));
      this.messages.Put(StringResolver.DecodeString(4L, null, 994174093, 0), nsoftware.IPWorks.ECertMgr.Ⴍ(7, 1, 675275926));
      this.messages.Put(ResponseParser.DecodeStringFromTable(8, 851941801, '¯'), ResponseParser.DecodeStringAlternate(0, 333528619, '\u00A0'));
      this.messages.Put(ConnectionOption.DecodeString(6, 1116035220, 6), ReturnValueCommand.DecodeTableEntry(1079470329, 4, 3, 9L));
      this.messages.Put(TDS_Token.DecodeCachedString(typeof (EvdeFen.Sql.SqlOffsetFetch), 7, 1094178052), DaemonDataSourceFactory.ResolveName('\u0019', 4, 1485123473, typeof (IBinaryWriter)));
      this.messages.Put(MIMEPart.Ⴃ(null, 6, '\u0002', 278972968), toitalic.Ⴃ(991527524, '-', 7));
      this.messages.Put(ResponseParser.DecodeStringFromTable(4, 851941797, 'j'), nsoftware.IPWorks.ECertMgr.Ⴍ(13, 1, 675275941));
      this.messages.Put(ReturnValueCommand.DecodeTableEntry(1079446718, 20, 0, 0L), ResponseParser.DecodeStringAlternate(5, 333528820, '\u0086'));
      this.messages.Put(ConnectionOption.DecodeString(11, 1116035762, 3), ReturnValueCommand.DecodeTableEntry(1079470362, 23, 3, 2L));
      this.messages.Put(ReturnValueCommand.DecodeTableEntry(1079446747, 12, 7, 12L), toitalic.Ⴃ(991530099, '_', 0));
      this.messages.Put(MIMEPart.Ⴃ(null, 2, 'l', 278973036), toitalic.Ⴃ(991527305, '\u000E', 1));
      this.messages.Put(StringResolver.DecodeString(4L, null, 994174199, 1), nsoftware.IPWorks.ECertMgr.Ⴍ(0, 0, 675276024));
      this.messages.Put(ResponseParser.DecodeStringFromTable(7, 851941739, 'o'), TDS_Token.DecodeCachedString(typeof (RandomFillWriter), 0, 1094181722));
      this.messages.Put(ConnectionOption.DecodeString(4, 1116035350, 3), ResponseParser.DecodeStringAlternate(7, 333532314, 'Ó'));
      this.messages.Put(toitalic.Ⴃ(991534214, 'A', 6), MIMEPart.Ⴃ(null, 1, '£', 278983853));
      this.messages.Put(TDS_Token.DecodeCachedString(typeof (StatementExecuteHandler), 3, 1094184383), ReturnValueCommand.DecodeTableEntry(1079469861, 27, 0, 0L));
      this.messages.Put(StringResolver.DecodeString(3L, null, 994180596, 3), StringResolver.DecodeString(0L, null, 994178135, 0));
      this.messages.Put(ResponseParser.DecodeStringAlternate(5, 333521345, '·'), DaemonDataSourceFactory.ResolveName('±', 6, 1485126509, typeof (TDSDeclareStatement)));
      this.messages.Put(ResponseParser.DecodeStringFromTable(5, 851937254, 'Á'), ResponseParser.DecodeStringFromTable(2, 851939276, '['));
      this.messages.Put(ReturnValueCommand.DecodeTableEntry(1079472011, 16, 0, 0L), toitalic.Ⴃ(991534085, '(', 5));
      this.messages.Put(TDS_Token.DecodeCachedString(typeof (year), 1, 1094178545), DaemonDataSourceFactory.ResolveName('^', 7, 1485123530, typeof (IPushable)));
      this.messages.Put(StringResolver.DecodeString(4L, null, 994174290, 7), nsoftware.IPWorks.ECertMgr.Ⴍ(1, 1, 675276599));
      this.messages.Put(ResponseParser.DecodeStringFromTable(5, 851941556, 'n'), ResponseParser.DecodeStringAlternate(8, 333529426, '¢'));
      this.messages.Put(ConnectionOption.DecodeString(5, 1116035476, 2), ReturnValueCommand.DecodeTableEntry(1079470444, 22, 0, 1L));
      this.messages.Put(TDS_Token.DecodeCachedString(typeof (MIRORELXmlNode), 8, 1094178469), DaemonDataSourceFactory.ResolveName('·', 1, 1485123183, typeof (Debug)));
      this.messages.Put(StringResolver.DecodeString(11L, null, 994174620, 7), nsoftware.IPWorks.ECertMgr.Ⴍ(1, 6, 675276625));
      this.messages.Put(ResponseParser.DecodeStringFromTable(4, 851941486, 'Z'), ResponseParser.DecodeStringAlternate(1, 333529476, '§'));
      this.messages.Put(ConnectionOption.DecodeString(13, 1116035490, 5), ReturnValueCommand.DecodeTableEntry(1079470638, 28, 3, 6L));
      this.messages.Put(TDS_Token.DecodeCachedString(typeof (AES256MasterKeyEncryption), 1, 1094178416), DaemonDataSourceFactory.ResolveName('3', 0, 1485119748, typeof (IBlockPayloadSource)));
      this.messages.Put(MIMEPart.Ⴃ(null, 4, '\u0098', 278973085), toitalic.Ⴃ(991527108, 'C', 1));
      this.messages.Put(StringResolver.DecodeString(15L, null, 994174755, 6), nsoftware.IPWorks.ECertMgr.Ⴍ(15, 3, 675276398));
      this.messages.Put(ResponseParser.DecodeStringFromTable(2, 851941400, 'Y'), ResponseParser.DecodeStringAlternate(3, 333529138, '\u001B'));
      this.messages.Put(ConnectionOption.DecodeString(15, 1116035528, 4), TDS_Token.DecodeCachedString(typeof (QueryFeatureVisitor), 4, 1094181984));
      this.messages.Put(ResponseParser.DecodeStringFromTable(8, 851941732, '©'), ResponseParser.DecodeStringAlternate(3, 333533047, 'Ç'));
      this.messages.Put(toitalic.Ⴃ(991534175, 'È', 6), MIMEPart.Ⴃ(null, 8, 'ù', 278984052));
      this.messages.Put(ResponseParser.DecodeStringAlternate(7, 333522397, '\u000F'), ReturnValueCommand.DecodeTableEntry(1079474184, 13, 1, 14L));
      this.messages.Put(StringResolver.DecodeString(10L, null, 994174214, 7), StringResolver.DecodeString(11L, null, 994178264, 0));
      this.messages.Put(ReturnValueCommand.DecodeTableEntry(1079470368, 22, 2, 1L), DaemonDataSourceFactory.ResolveName('\u0096', 1, 1485126250, typeof (nsoftware.IPWorks.EXMPP)));
      this.messages.Put(nsoftware.IPWorks.ECertMgr.Ⴍ(10, 6, 675275766), ResponseParser.DecodeStringFromTable(5, 851939244, '\u0008'));
      this.messages.Put(ResponseParser.DecodeStringAlternate(7, 333522632, 'A'), ResponseParser.DecodeStringAlternate(4, 333522635, 'P'));
      this.messages.Put(ReturnValueCommand.DecodeTableEntry(1079468233, 13, 4, 3L), ReturnValueCommand.DecodeTableEntry(1079468236, 12, 1, 10L));
    }

    public string GetLocalizedString(string lang, string message)
    {
      // Defaults to the original message, so a non-Japanese language, a missing key or an empty
      // translation all return the input as given.
      string str = message;
      // Only the JAPANESE language constant selects the table; any other value of lang skips the
      // lookup entirely.
      if (SmpSessionTable.KeysEqual<string, string>(lang, MIRORELLocalizedException.JAPANESE, 'ǁ', 'Ư'))
      {
        string local = this.messages.Get(message);
        // An entry that is null or empty is treated as missing, so a blank translation never
        // replaces the original message.
        if (!Utilities.IsNullOrEmpty(local))
          str = local;
      }
      return str;
    }

    /// <summary>
    /// Formats a message through the shared Japanese table. The message and args are passed
    /// unchanged to MIRORELLocalizedException.LocalizedMessage, which decides the language and how args
    /// are applied.
    /// </summary>
    public static string FormatMessage(string message, params object[] args)
    {
      return MIRORELLocalizedException.LocalizedMessage(ErrorMessages.Instance, message, args);
    }

    /// <summary>
    /// Builds an exception for the given code from a message looked up in the shared table, with
    /// args passed through unchanged.
    /// </summary>
    public static MelmeTro.MIRORELException CreateException(string code, string message, params object[] args)
    {
      // The "as" cast gives null rather than throwing when GetException returns something other
      // than an MelmeTro.MIRORELException, so callers that throw the result directly must be sure that
      // type is what comes back.
      return MIRORELLocalizedException.GetException((LangDictionary) ErrorMessages.Instance, code, message, args) as MelmeTro.MIRORELException;
    }

    static ErrorMessages()
    {
      // The static constructor runs once, before the first use of any static member, so
      // FormatMessage and CreateException always see a non-null Instance unless other code later
      // overwrites the public field.
      QueryNormalizer2.RegisterResourceResolver();
      // The instance is built only after the resolver registration on the line above, so
      // everything the constructor's calls may rely on from that registration is already in place
      // when the table is filled.
      ErrorMessages.Instance = new ErrorMessages();
    }
  }
}
