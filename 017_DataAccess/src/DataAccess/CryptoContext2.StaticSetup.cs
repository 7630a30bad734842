/*
 * Builds all of the class's shared static state in one pass. It first calls a resolver
 * registration, then creates a value cache, an item list and a key cache, and fills four constant
 * byte arrays. It then constructs a fixed table of CryptoContext2 entries and stores each in its
 * own static field. Each entry gets two names from lookup calls and a run of integer settings, in
 * either an eight-argument form or a ten-argument form that adds one more integer and a true flag.
 * The steps run once, in the written order, so every collection and array exists before the first
 * entry is constructed.
 */
using DataAccess;
using System.Collections;

namespace DataAccess
{
	internal sealed partial class CryptoContext2
	{
		/// <summary>
		/// The runtime runs this once, before the first use of any static member or the first
		/// instance, and runs it on only one thread. If any step throws, the type fails with
		/// TypeInitializationException and every later access to it fails again, so one failing
		/// lookup below disables all of the entries.
		/// </summary>
		static CryptoContext2()
		{
			// This call is made before anything else, so it has finished before the first
			// ResolveName or Ⴃ call below produces a name.
			QueryNormalizer2.RegisterResourceResolver();
			// The cache starts empty. As a non-generic Hashtable it holds object keys and values,
			// so whatever reads from it has to cast the results.
			cachedValues = new Hashtable();
			// The list is created before any entry is constructed, so an instance constructor that
			// uses it finds it already set rather than null.
			contextList = new ItemList();
			// Build runs exactly once, here, and its result is kept for the life of the type. It
			// runs after cachedValues and contextList are assigned, so it can rely on both.
			keyCache = Build();
			// A new byte array starts as all zeros. The 48 assignments that follow cover indexes 0
			// through 47, so no zero byte is left and every element of EntropyA ends as 54.
			byte[] array = new byte[48];
			array[0] = 54;
			array[1] = 54;
			array[2] = 54;
			array[3] = 54;
			array[4] = 54;
			array[5] = 54;
			array[6] = 54;
			array[7] = 54;
			array[8] = 54;
			array[9] = 54;
			array[10] = 54;
			array[11] = 54;
			array[12] = 54;
			array[13] = 54;
			array[14] = 54;
			array[15] = 54;
			array[16] = 54;
			array[17] = 54;
			array[18] = 54;
			array[19] = 54;
			array[20] = 54;
			array[21] = 54;
			array[22] = 54;
			array[23] = 54;
			array[24] = 54;
			array[25] = 54;
			array[26] = 54;
			array[27] = 54;
			array[28] = 54;
			array[29] = 54;
			array[30] = 54;
			array[31] = 54;
			array[32] = 54;
			array[33] = 54;
			array[34] = 54;
			array[35] = 54;
			array[36] = 54;
			array[37] = 54;
			array[38] = 54;
			array[39] = 54;
			array[40] = 54;
			array[41] = 54;
			array[42] = 54;
			array[43] = 54;
			array[44] = 54;
			array[45] = 54;
			array[46] = 54;
			array[47] = 54;
			// The field holds this same array object rather than a copy, and arrays are mutable. A
			// write through EntropyA by any caller therefore changes the bytes that every later
			// reader sees.
			EntropyA = array;
			// The same pattern at length 40: indexes 0 to 39 are all set to 54, so EntropyB has
			// EntropyA's fill byte at a shorter length.
			byte[] array2 = new byte[40];
			array2[0] = 54;
			array2[1] = 54;
			array2[2] = 54;
			array2[3] = 54;
			array2[4] = 54;
			array2[5] = 54;
			array2[6] = 54;
			array2[7] = 54;
			array2[8] = 54;
			array2[9] = 54;
			array2[10] = 54;
			array2[11] = 54;
			array2[12] = 54;
			array2[13] = 54;
			array2[14] = 54;
			array2[15] = 54;
			array2[16] = 54;
			array2[17] = 54;
			array2[18] = 54;
			array2[19] = 54;
			array2[20] = 54;
			array2[21] = 54;
			array2[22] = 54;
			array2[23] = 54;
			array2[24] = 54;
			array2[25] = 54;
			array2[26] = 54;
			array2[27] = 54;
			array2[28] = 54;
			array2[29] = 54;
			array2[30] = 54;
			array2[31] = 54;
			array2[32] = 54;
			array2[33] = 54;
			array2[34] = 54;
			array2[35] = 54;
			array2[36] = 54;
			array2[37] = 54;
			array2[38] = 54;
			array2[39] = 54;
			EntropyB = array2;
			// The array is 48 bytes again, each set to 92. EntropyC has the same length as
			// EntropyA and differs only in its fill byte.
			byte[] array3 = new byte[48];
			array3[0] = 92;
			array3[1] = 92;
			array3[2] = 92;
			array3[3] = 92;
			array3[4] = 92;
			array3[5] = 92;
			array3[6] = 92;
			array3[7] = 92;
			array3[8] = 92;
			array3[9] = 92;
			array3[10] = 92;
			array3[11] = 92;
			array3[12] = 92;
			array3[13] = 92;
			array3[14] = 92;
			array3[15] = 92;
			array3[16] = 92;
			array3[17] = 92;
			array3[18] = 92;
			array3[19] = 92;
			array3[20] = 92;
			array3[21] = 92;
			array3[22] = 92;
			array3[23] = 92;
			array3[24] = 92;
			array3[25] = 92;
			array3[26] = 92;
			array3[27] = 92;
			array3[28] = 92;
			array3[29] = 92;
			array3[30] = 92;
			array3[31] = 92;
			array3[32] = 92;
			array3[33] = 92;
			array3[34] = 92;
			array3[35] = 92;
			array3[36] = 92;
			array3[37] = 92;
			array3[38] = 92;
			array3[39] = 92;
			array3[40] = 92;
			array3[41] = 92;
			array3[42] = 92;
			array3[43] = 92;
			array3[44] = 92;
			array3[45] = 92;
			array3[46] = 92;
			array3[47] = 92;
			EntropyC = array3;
			// These 40 bytes of 92 pair with EntropyB the way EntropyC pairs with EntropyA. The
			// four arrays cross two lengths, 48 and 40, with two fill bytes, 54 and 92.
			byte[] array4 = new byte[40];
			array4[0] = 92;
			array4[1] = 92;
			array4[2] = 92;
			array4[3] = 92;
			array4[4] = 92;
			array4[5] = 92;
			array4[6] = 92;
			array4[7] = 92;
			array4[8] = 92;
			array4[9] = 92;
			array4[10] = 92;
			array4[11] = 92;
			array4[12] = 92;
			array4[13] = 92;
			array4[14] = 92;
			array4[15] = 92;
			array4[16] = 92;
			array4[17] = 92;
			array4[18] = 92;
			array4[19] = 92;
			array4[20] = 92;
			array4[21] = 92;
			array4[22] = 92;
			array4[23] = 92;
			array4[24] = 92;
			array4[25] = 92;
			array4[26] = 92;
			array4[27] = 92;
			array4[28] = 92;
			array4[29] = 92;
			array4[30] = 92;
			array4[31] = 92;
			array4[32] = 92;
			array4[33] = 92;
			array4[34] = 92;
			array4[35] = 92;
			array4[36] = 92;
			array4[37] = 92;
			array4[38] = 92;
			array4[39] = 92;
			// This is the last of the four arrays. Every CryptoContext2 constructor call below
			// runs after all four Entropy fields are set.
			EntropyD = array4;
			// The ten-argument form is a name, three integers, a second name, three more integers,
			// a final integer and true. Instance01 to Instance03 are the only entries with 0 in
			// the eighth position and 772 in the ninth; every later entry passes 12 in the eighth.
			Instance01 = new CryptoContext2(DaemonDataSourceFactory.ResolveName('Ä', 7, 1485172822, typeof(Community.CsharpSqlite.Sqlite3.dxCallback)), 4865, 0, 3, DaemonDataSourceFactory.ResolveName('\u0087', 4, 1485172926, typeof(SessionConnectorBase)), 128, 1, 0, 772, true);
			// In this table, every entry whose fourth argument is 4 also passes 256 and 2 as its
			// sixth and seventh arguments, and no other entry passes 2 in the seventh position. An
			// added entry that breaks this pairing would be the first to do so.
			Instance02 = new CryptoContext2(DaemonDataSourceFactory.ResolveName('¬', 4, 1485172904, typeof(CompositeReader)), 4866, 0, 4, DaemonDataSourceFactory.ResolveName('£', 5, 1485172927, typeof(KeyedHashVariantB)), 256, 2, 0, 772, true);
			// Here the first name comes from MIMEPart.Ⴃ rather than ResolveName. The constructor
			// receives only what the call returns, so either source can supply either name.
			Instance03 = new CryptoContext2(MelmeTro.core.MIMEPart.Ⴃ(null, 7, '&', 278947885), 4867, 0, 3, DaemonDataSourceFactory.ResolveName('ñ', 2, 1485167599, typeof(StringDecoder)), 256, 1, 0, 772, true);
			// Instance04 is the first entry with 12 in the eighth position and 771 in the ninth.
			// Every ten-argument entry from here through Instance46 keeps both values.
			Instance04 = new CryptoContext2(DaemonDataSourceFactory.ResolveName('¨', 0, 1485172885, typeof(CryptoKeyStore)), 107, 7, 3, DaemonDataSourceFactory.ResolveName('\u0012', 4, 1485172983, typeof(LookupTables.FixedBlock7)), 256, 1, 12, 771, true);
			Instance05 = new CryptoContext2(DaemonDataSourceFactory.ResolveName('|', 8, 1485172961, typeof(MelmeTro.core.FuncAliasModifier)), 106, 5, 3, DaemonDataSourceFactory.ResolveName('#', 2, 1485172977, typeof(LayoutMetrics)), 256, 1, 12, 771, true);
			// In the eight-argument form the trailing integer and the true flag are not passed, so
			// their values come from the constructor's own signature. Every eight-argument entry
			// in the table has 1 or 2 as its fourth argument, while ten-argument entries ending in
			// 771 or 772 have 3 or 4.
			Instance06 = new CryptoContext2(DaemonDataSourceFactory.ResolveName('¯', 3, 1485172932, typeof(ReaderCodec)), 57, 7, 2, DaemonDataSourceFactory.ResolveName(' ', 8, 1485172987, typeof(PbkdfHelper)), 256, 1, 12);
			// From Instance04 to Instance15 the third argument alternates 7 and 5 between
			// neighbouring entries. It breaks only at the Instance16 and Instance17 pair, which
			// uses 6 and 8.
			Instance07 = new CryptoContext2(DaemonDataSourceFactory.ResolveName('\n', 7, 1485173541, typeof(execmodel.BaseValue.ReversedFloatOperand)), 56, 5, 2, DaemonDataSourceFactory.ResolveName('4', 5, 1485172982, typeof(MelmeTro.core.IndexCollection)), 256, 1, 12);
			Instance08 = new CryptoContext2(DaemonDataSourceFactory.ResolveName('\u008C', 8, 1485173621, typeof(MelmeTro.core.ValueComparer)), 103, 7, 3, DaemonDataSourceFactory.ResolveName('\u008D', 5, 1485172982, typeof(ParseNode)), 128, 1, 12, 771, true);
			Instance09 = new CryptoContext2(DaemonDataSourceFactory.ResolveName('\'', 3, 1485173592, typeof(ByteBuffer4)), 64, 5, 3, DaemonDataSourceFactory.ResolveName('V', 5, 1485172982, typeof(MelmeTro.Formatters.log)), 128, 1, 12, 771, true);
			Instance10 = new CryptoContext2(DaemonDataSourceFactory.ResolveName('\u0018', 8, 1485173689, typeof(ValueTag)), 51, 7, 2, DaemonDataSourceFactory.ResolveName('p', 7, 1485172980, typeof(nsoftware.IPWorks.ENetCode)), 128, 1, 12);
			// Empty is constructed like its neighbours, with two looked-up names and the settings
			// 50, 5, 2, 128, 1 and 12. None of its arguments is blank or zero.
			Empty = new CryptoContext2(DaemonDataSourceFactory.ResolveName('K', 3, 1485173647, typeof(IExecutionObserver)), 50, 5, 2, DaemonDataSourceFactory.ResolveName('o', 8, 1485172987, typeof(nsoftware.IPWorksSSH.ESFTPServer)), 128, 1, 12);
			// Across the whole table the sixth argument takes only the values 40, 64, 128, 192 and
			// 256.
			Instance12 = new CryptoContext2(DaemonDataSourceFactory.ResolveName('\u008E', 0, 1485173743, typeof(SqlBatchPacketHandler)), 22, 7, 2, DaemonDataSourceFactory.ResolveName('p', 5, 1485173710, typeof(ArrayJoiner)), 192, 1, 12);
			Instance13 = new CryptoContext2(DaemonDataSourceFactory.ResolveName('n', 4, 1485173702, typeof(MelmeTro.Formatters.insert)), 19, 5, 2, DaemonDataSourceFactory.ResolveName('\u0081', 3, 1485173704, typeof(TransferChannel)), 192, 1, 12);
			// The eight entries whose sixth argument is 64 or 40 (Instance14 to Instance17 and
			// Instance28 to Instance31) are exactly the ones whose second name comes from
			// MIMEPart.Ⴃ.
			Instance14 = new CryptoContext2(DaemonDataSourceFactory.ResolveName('T', 7, 1485173273, typeof(PassThroughTransform)), 21, 7, 2, MelmeTro.core.MIMEPart.Ⴃ(null, 6, 'ñ', 278943620), 64, 1, 12);
			// This passes typeof(ByteBuffer4), the same Type given for Instance09. The other
			// arguments differ, so the Type argument alone does not tell the two entries apart.
			Instance15 = new CryptoContext2(DaemonDataSourceFactory.ResolveName('B', 8, 1485173365, typeof(ByteBuffer4)), 18, 5, 2, MelmeTro.core.MIMEPart.Ⴃ(null, 3, 'N', 278943617), 64, 1, 12);
			Instance16 = new CryptoContext2(DaemonDataSourceFactory.ResolveName('\u0007', 8, 1485173332, typeof(StateHolder)), 17, 6, 2, MelmeTro.core.MIMEPart.Ⴃ(null, 0, '\u0099', 278943618), 40, 1, 12);
			Instance17 = new CryptoContext2(DaemonDataSourceFactory.ResolveName('4', 2, 1485173430, typeof(EmptyTextFormatterG)), 20, 8, 2, MelmeTro.core.MIMEPart.Ⴃ(null, 6, '\r', 278943620), 40, 1, 12);
			// From Instance18 to Instance29 the third argument alternates 1 and 9. Instance30 and
			// Instance31 use 2 and 10, echoing the one-step offset seen at Instance16 and
			// Instance17.
			Instance18 = new CryptoContext2(DaemonDataSourceFactory.ResolveName('/', 1, 1485173389, typeof(RsaPrivateKeyBlobDecoder)), 61, 1, 3, DaemonDataSourceFactory.ResolveName('Â', 8, 1485172987, typeof(IIndexProvider)), 256, 1, 12, 771, true);
			Instance19 = new CryptoContext2(DaemonDataSourceFactory.ResolveName('\u009C', 6, 1485173480, typeof(MelmeTro.core.DataOAuthContext)), 109, 9, 3, DaemonDataSourceFactory.ResolveName('Ë', 8, 1485172987, typeof(IKeyBlob)), 256, 1, 12, 771, true);
			Instance20 = new CryptoContext2(DaemonDataSourceFactory.ResolveName('A', 5, 1485173441, typeof(PathResolver)), 53, 1, 2, DaemonDataSourceFactory.ResolveName('\t', 0, 1485172979, typeof(HandlerRegistry.RouterHandler)), 256, 1, 12);
			Instance21 = new CryptoContext2(DaemonDataSourceFactory.ResolveName('W', 3, 1485174056, typeof(TDS.Core.TDS_MARSHeader)), 58, 9, 2, DaemonDataSourceFactory.ResolveName('\u009D', 5, 1485172982, typeof(TypeMarkerD)), 256, 1, 12);
			Instance22 = new CryptoContext2(DaemonDataSourceFactory.ResolveName('£', 5, 1485174019, typeof(nsoftware.core.ISftpserverEvents)), 60, 1, 3, DaemonDataSourceFactory.ResolveName('M', 3, 1485172976, typeof(MelmeTro.Formatters.substring2)), 128, 1, 12, 771, true);
			Instance23 = new CryptoContext2(DaemonDataSourceFactory.ResolveName('\u008B', 2, 1485174114, typeof(StatementHandlerBase)), 108, 9, 3, DaemonDataSourceFactory.ResolveName('g', 4, 1485172983, typeof(TdsResultSet)), 128, 1, 12, 771, true);
			Instance24 = new CryptoContext2(DaemonDataSourceFactory.ResolveName('ð', 7, 1485174201, typeof(StringIndexHelper)), 47, 1, 2, DaemonDataSourceFactory.ResolveName('C', 1, 1485172978, typeof(RowCursor)), 128, 1, 12);
			Instance25 = new CryptoContext2(DaemonDataSourceFactory.ResolveName('p', 6, 1485174171, typeof(ႰႭႣ)), 52, 9, 2, DaemonDataSourceFactory.ResolveName('p', 3, 1485172976, typeof(MelmeTro.Formatters.startswith)), 128, 1, 12);
			Instance26 = new CryptoContext2(DaemonDataSourceFactory.ResolveName('}', 0, 1485174264, typeof(execmodel.BaseValue.IntBoolComparison)), 10, 1, 2, DaemonDataSourceFactory.ResolveName('\u008D', 3, 1485173704, typeof(TreeNode)), 192, 1, 12);
			Instance27 = new CryptoContext2(DaemonDataSourceFactory.ResolveName('w', 3, 1485174235, typeof(BinaryExpression)), 27, 9, 2, DaemonDataSourceFactory.ResolveName('a', 6, 1485173709, typeof(MelmeTro.core.ParallelOpsPageProvider)), 192, 1, 12);
			Instance28 = new CryptoContext2(DaemonDataSourceFactory.ResolveName('L', 7, 1485173811, typeof(execmodel.PushPattern.SelectListPropagation)), 9, 1, 2, MelmeTro.core.MIMEPart.Ⴃ(null, 7, '\u00AD', 278943621), 64, 1, 12);
			Instance29 = new CryptoContext2(DaemonDataSourceFactory.ResolveName('ê', 2, 1485173789, typeof(MelmeTro.core.MelmeTroUtil)), 26, 9, 2, MelmeTro.core.MIMEPart.Ⴃ(null, 7, 'G', 278943621), 64, 1, 12);
			Instance30 = new CryptoContext2(DaemonDataSourceFactory.ResolveName('\u0019', 2, 1485173884, typeof(NodeVisitor)), 8, 2, 2, MelmeTro.core.MIMEPart.Ⴃ(null, 1, '\u0014', 278943619), 40, 1, 12);
			Instance31 = new CryptoContext2(DaemonDataSourceFactory.ResolveName('ô', 8, 1485173842, typeof(JoinFlattener)), 25, 10, 2, MelmeTro.core.MIMEPart.Ⴃ(null, 2, '=', 278943616), 40, 1, 12);
			// Instance32 and Instance34 are the only entries whose fourth argument is 1. Both use
			// the eight-argument form with 128 and 1 in the sixth and seventh positions.
			Instance32 = new CryptoContext2(DaemonDataSourceFactory.ResolveName('u', 1, 1485173939, typeof(HttpRequest)), 4, 1, 1, DaemonDataSourceFactory.ResolveName('þ', 7, 1485173906, typeof(DataChannelBase)), 128, 1, 12);
			Instance33 = new CryptoContext2(DaemonDataSourceFactory.ResolveName('7', 8, 1485173915, typeof(prirolor.AccessDataAccess)), 5, 1, 2, DaemonDataSourceFactory.ResolveName('\u0017', 8, 1485173917, typeof(EmptyResultStatement)), 128, 1, 12);
			Instance34 = new CryptoContext2(DaemonDataSourceFactory.ResolveName('É', 5, 1485174003, typeof(Community.CsharpSqlite.Sqlite3.SumCtx)), 24, 9, 1, DaemonDataSourceFactory.ResolveName('V', 8, 1485173917, typeof(CounterFilter)), 128, 1, 12);
			// Instance35 to Instance46 pass consecutive second arguments, 156 through 167. Their
			// fourth argument alternates 3 and 4, and the sixth alternates 128 and 256 in step
			// with it.
			Instance35 = new CryptoContext2(DaemonDataSourceFactory.ResolveName('C', 6, 1485173971, typeof(MelmeTro.Formatters.mathsub)), 156, 1, 3, DaemonDataSourceFactory.ResolveName('\u009D', 2, 1485172920, typeof(BufferedState)), 128, 1, 12, 771, true);
			Instance36 = new CryptoContext2(DaemonDataSourceFactory.ResolveName('(', 1, 1485174582, typeof(MelmeTro.ODBC.Remoting.Internals.ODBCMethods.ႳႼႷ)), 157, 1, 4, DaemonDataSourceFactory.ResolveName('Z', 3, 1485172921, typeof(Community.CsharpSqlite.Sqlite3.ExprList_item)), 256, 2, 12, 771, true);
			Instance37 = new CryptoContext2(DaemonDataSourceFactory.ResolveName('c', 4, 1485174549, typeof(MelmeTro.Formatters.yuirte)), 158, 7, 3, DaemonDataSourceFactory.ResolveName('ë', 1, 1485172923, typeof(FeedRenderer)), 128, 1, 12, 771, true);
			Instance38 = new CryptoContext2(DaemonDataSourceFactory.ResolveName('\u007F', 8, 1485174631, typeof(BufferedFileStream)), 159, 7, 4, DaemonDataSourceFactory.ResolveName('A', 8, 1485172914, typeof(CipherHelper)), 256, 2, 12, 771, true);
			Instance39 = new CryptoContext2(DaemonDataSourceFactory.ResolveName('é', 0, 1485174597, typeof(JoinQueryNormalizer)), 160, 4, 3, DaemonDataSourceFactory.ResolveName('\u008A', 2, 1485172920, typeof(MelmeTro.core.CacheStatement)), 128, 1, 12, 771, true);
			Instance40 = new CryptoContext2(DaemonDataSourceFactory.ResolveName('\u001D', 6, 1485174692, typeof(CheckBoxCommand)), 161, 4, 4, DaemonDataSourceFactory.ResolveName('k', 0, 1485172922, typeof(nsoftware.IPWorks.EHTTP)), 256, 2, 12, 771, true);
			Instance41 = new CryptoContext2(DaemonDataSourceFactory.ResolveName('æ', 7, 1485174776, typeof(nsoftware.core.IKerberosEvents)), 162, 5, 3, DaemonDataSourceFactory.ResolveName('\u009E', 4, 1485172926, typeof(XmlParserAdapter)), 128, 1, 12, 771, true);
			Instance42 = new CryptoContext2(DaemonDataSourceFactory.ResolveName('\u0095', 1, 1485174740, typeof(PassThroughFilter)), 163, 5, 4, DaemonDataSourceFactory.ResolveName('n', 5, 1485172927, typeof(AesCipher4.AesEncryptor)), 256, 2, 12, 771, true);
			// HmacInstance fills the slot between Instance42 and Instance44 in the consecutive
			// run, with second argument 164. It is built by the same call as its numbered
			// neighbours, and only its field name differs.
			HmacInstance = new CryptoContext2(DaemonDataSourceFactory.ResolveName('j', 5, 1485174326, typeof(ResultCursor)), 164, 3, 3, DaemonDataSourceFactory.ResolveName('ÿ', 0, 1485172922, typeof(nsoftware.core.IFtpEvents)), 128, 1, 12, 771, true);
			Instance44 = new CryptoContext2(DaemonDataSourceFactory.ResolveName('Ý', 0, 1485174280, typeof(nsoftware.IPWorks.IEIPPortEvents)), 165, 3, 4, DaemonDataSourceFactory.ResolveName('2', 6, 1485172924, typeof(IndexBlock)), 256, 2, 12, 771, true);
			// AesInstance likewise sits between Instance44 and Instance46 with second argument
			// 166. Its third argument, 9, is shared with the pair's partner Instance46.
			AesInstance = new CryptoContext2(DaemonDataSourceFactory.ResolveName('ø', 5, 1485174368, typeof(ModifyingTransformer.ConditionJoinModifier)), 166, 9, 3, DaemonDataSourceFactory.ResolveName('©', 4, 1485172926, typeof(MelmeTro.Formatters.asin)), 128, 1, 12, 771, true);
			Instance46 = new CryptoContext2(DaemonDataSourceFactory.ResolveName('k', 6, 1485174341, typeof(nsoftware.IPWorks.IENetClockEvents)), 167, 9, 4, DaemonDataSourceFactory.ResolveName('\\', 4, 1485172926, typeof(MelmeTro.core.IParser)), 256, 2, 12, 771, true);
			// From here to the end, every first name comes from MIMEPart.Ⴃ. DesInstance to
			// Instance61 are the only ten-argument entries with 769 in the ninth position, and all
			// of them pass 2 as their fourth argument.
			DesInstance = new CryptoContext2(MelmeTro.core.MIMEPart.Ⴃ(null, 4, 'p', 278947843), 49155, 13, 2, DaemonDataSourceFactory.ResolveName('\0', 7, 1485173708, typeof(CipherAlgorithm2)), 192, 1, 12, 769, true);
			// In the 769 block, entries come in groups of three that share a third argument: 13,
			// 11, 14, 12 and 15. Within each group the sixth argument runs 192, 128, 256.
			Instance48 = new CryptoContext2(MelmeTro.core.MIMEPart.Ⴃ(null, 6, 'Ö', 278947960), 49156, 13, 2, DaemonDataSourceFactory.ResolveName('z', 4, 1485172983, typeof(AlgorithmRegistry)), 128, 1, 12, 769, true);
			Instance49 = new CryptoContext2(MelmeTro.core.MIMEPart.Ⴃ(null, 5, ' ', 278947925), 49157, 13, 2, DaemonDataSourceFactory.ResolveName('²', 1, 1485172978, typeof(MelmeTro.core.OAuthTokenEncryptor)), 256, 1, 12, 769, true);
			Instance50 = new CryptoContext2(MelmeTro.core.MIMEPart.Ⴃ(null, 7, '\u0011', 278947981), 49160, 11, 2, DaemonDataSourceFactory.ResolveName('þ', 4, 1485173711, typeof(MelmeTro.core.JsonStreamCore)), 192, 1, 12, 769, true);
			Instance51 = new CryptoContext2(MelmeTro.core.MIMEPart.Ⴃ(null, 6, '"', 278948068), 49161, 11, 2, DaemonDataSourceFactory.ResolveName('¦', 8, 1485172987, typeof(EvdeFen.Functions.LTRIM)), 128, 1, 12, 769, true);
			Instance52 = new CryptoContext2(MelmeTro.core.MIMEPart.Ⴃ(null, 6, 'ì', 278948035), 49162, 11, 2, DaemonDataSourceFactory.ResolveName('Û', 5, 1485172982, typeof(TextPager)), 256, 1, 12, 769, true);
			// The second arguments skip values between groups, for example 49162 to 49165 here.
			// They are consecutive only inside each group of three.
			Instance53 = new CryptoContext2(MelmeTro.core.MIMEPart.Ⴃ(null, 6, ' ', 278948154), 49165, 14, 2, DaemonDataSourceFactory.ResolveName('Ù', 0, 1485173707, typeof(ExistsChecker)), 192, 1, 12, 769, true);
			Instance54 = new CryptoContext2(MelmeTro.core.MIMEPart.Ⴃ(null, 5, 'ö', 278948116), 49166, 14, 2, DaemonDataSourceFactory.ResolveName('*', 0, 1485172979, typeof(MessageTable)), 128, 1, 12, 769, true);
			Instance55 = new CryptoContext2(MelmeTro.core.MIMEPart.Ⴃ(null, 8, '¶', 278948221), 49167, 14, 2, DaemonDataSourceFactory.ResolveName('!', 2, 1485172977, typeof(ResponseBuilder)), 256, 1, 12, 769, true);
			Instance56 = new CryptoContext2(MelmeTro.core.MIMEPart.Ⴃ(null, 4, 'Q', 278948269), 49170, 12, 2, DaemonDataSourceFactory.ResolveName('\u001F', 8, 1485173699, typeof(nsoftware.IPWorksEncrypt.IEElgamalEvents)), 192, 1, 12, 769, true);
			Instance57 = new CryptoContext2(MelmeTro.core.MIMEPart.Ⴃ(null, 3, 'j', 278948224), 49171, 12, 2, DaemonDataSourceFactory.ResolveName('X', 4, 1485172983, typeof(SubqueryPushOptimizer)), 128, 1, 12, 769, true);
			Instance58 = new CryptoContext2(MelmeTro.core.MIMEPart.Ⴃ(null, 3, '\u0087', 278948327), 49172, 12, 2, DaemonDataSourceFactory.ResolveName('È', 2, 1485172977, typeof(TreeNode2)), 256, 1, 12, 769, true);
			Instance59 = new CryptoContext2(MelmeTro.core.MIMEPart.Ⴃ(null, 6, '7', 278948319), 49175, 15, 2, DaemonDataSourceFactory.ResolveName('w', 5, 1485173710, typeof(NumericParser)), 192, 1, 12, 769, true);
			Instance60 = new CryptoContext2(MelmeTro.core.MIMEPart.Ⴃ(null, 4, '\u0012', 278948407), 49176, 15, 2, DaemonDataSourceFactory.ResolveName('(', 3, 1485172976, typeof(FileWriter)), 128, 1, 12, 769, true);
			Instance61 = new CryptoContext2(MelmeTro.core.MIMEPart.Ⴃ(null, 7, '\f', 278948371), 49177, 15, 2, DaemonDataSourceFactory.ResolveName('¨', 3, 1485172976, typeof(MelmeTro.core.ForeignKeyCollection)), 256, 1, 12, 769, true);
			// Instance62 starts a run back at 771 whose second arguments climb by exactly one from
			// 49187 to 49202. The fourth argument alternates 3 and 4, with sixth and seventh 128
			// and 1 or 256 and 2 to match.
			Instance62 = new CryptoContext2(MelmeTro.core.MIMEPart.Ⴃ(null, 8, 'é', 278948417), 49187, 11, 3, DaemonDataSourceFactory.ResolveName('M', 7, 1485172980, typeof(AssemblyLoadingCipher)), 128, 1, 12, 771, true);
			Instance63 = new CryptoContext2(MelmeTro.core.MIMEPart.Ⴃ(null, 3, 'ö', 278948516), 49188, 11, 4, DaemonDataSourceFactory.ResolveName('é', 4, 1485172983, typeof(ResultSetProvider)), 256, 2, 12, 771, true);
			Instance64 = new CryptoContext2(MelmeTro.core.MIMEPart.Ⴃ(null, 2, '¦', 278948511), 49189, 13, 3, DaemonDataSourceFactory.ResolveName('\u0089', 6, 1485172981, typeof(EvdeFen.Sql.SqlMetaQueryStatement)), 128, 1, 12, 771, true);
			Instance65 = new CryptoContext2(MelmeTro.core.MIMEPart.Ⴃ(null, 0, '½', 278948554), 49190, 13, 4, DaemonDataSourceFactory.ResolveName('%', 2, 1485172977, typeof(MySQL.Core.MySqlUtilities)), 256, 2, 12, 771, true);
			// Throughout this run the third argument comes in pairs: 11, 13, 12 and 14, repeated
			// twice over the sixteen entries.
			Instance66 = new CryptoContext2(MelmeTro.core.MIMEPart.Ⴃ(null, 6, '\u0016', 278948645), 49191, 12, 3, DaemonDataSourceFactory.ResolveName('^', 6, 1485172981, typeof(GuidFactory)), 128, 1, 12, 771, true);
			Instance67 = new CryptoContext2(MelmeTro.core.MIMEPart.Ⴃ(null, 3, 'ö', 278948632), 49192, 12, 4, DaemonDataSourceFactory.ResolveName('\u0090', 7, 1485172980, typeof(MelmeTro.core.Formulas)), 256, 2, 12, 771, true);
			Instance68 = new CryptoContext2(MelmeTro.core.MIMEPart.Ⴃ(null, 2, '\u0006', 278948721), 49193, 14, 3, DaemonDataSourceFactory.ResolveName('@', 7, 1485172980, typeof(execmodel.StatementCompiler)), 128, 1, 12, 771, true);
			Instance69 = new CryptoContext2(MelmeTro.core.MIMEPart.Ⴃ(null, 4, '¾', 278948782), 49194, 14, 4, DaemonDataSourceFactory.ResolveName('\u000E', 8, 1485172987, typeof(PreparedStatementRpc)), 256, 2, 12, 771, true);
			Instance70 = new CryptoContext2(MelmeTro.core.MIMEPart.Ⴃ(null, 7, '·', 278948746), 49195, 11, 3, DaemonDataSourceFactory.ResolveName('Í', 6, 1485172924, typeof(MelmeTro.Formatters.divide)), 128, 1, 12, 771, true);
			Instance71 = new CryptoContext2(MelmeTro.core.MIMEPart.Ⴃ(null, 7, ']', 278948860), 49196, 11, 4, DaemonDataSourceFactory.ResolveName('þ', 7, 1485172925, typeof(IntRecord)), 256, 2, 12, 771, true);
			Instance72 = new CryptoContext2(MelmeTro.core.MIMEPart.Ⴃ(null, 1, 'Ð', 278948816), 49197, 13, 3, DaemonDataSourceFactory.ResolveName('\u0010', 2, 1485172920, typeof(Community.CsharpSqlite.Sqlite3.dxNextSystemCall)), 128, 1, 12, 771, true);
			Instance73 = new CryptoContext2(MelmeTro.core.MIMEPart.Ⴃ(null, 8, '\'', 278948870), 49198, 13, 4, DaemonDataSourceFactory.ResolveName('t', 3, 1485172921, typeof(execmodel.VariablePropagation)), 256, 2, 12, 771, true);
			// FifthEntry occupies the slot between Instance73 and Instance75, with second argument
			// 49199, and is built exactly like the numbered entries around it.
			FifthEntry = new CryptoContext2(MelmeTro.core.MIMEPart.Ⴃ(null, 3, '(', 278948964), 49199, 12, 3, DaemonDataSourceFactory.ResolveName('Ñ', 8, 1485172914, typeof(FileWriteStream)), 128, 1, 12, 771, true);
			Instance75 = new CryptoContext2(MelmeTro.core.MIMEPart.Ⴃ(null, 2, 'Ó', 278948957), 49200, 12, 4, DaemonDataSourceFactory.ResolveName('8', 4, 1485172926, typeof(AlgorithmProvider)), 256, 2, 12, 771, true);
			Instance76 = new CryptoContext2(MelmeTro.core.MIMEPart.Ⴃ(null, 2, 'Ñ', 278949045), 49201, 14, 3, DaemonDataSourceFactory.ResolveName('}', 1, 1485172923, typeof(QueryExecutor2)), 128, 1, 12, 771, true);
			// This last entry closes the 49187 to 49202 run. Nothing in this constructor counts or
			// indexes the fields, so an added entry is just one more assignment placed before the
			// closing brace.
			Instance77 = new CryptoContext2(MelmeTro.core.MIMEPart.Ⴃ(null, 8, '`', 278949094), 49202, 14, 4, DaemonDataSourceFactory.ResolveName('ì', 8, 1485172914, typeof(nsoftware.IPWorks.EIPDaemon)), 256, 2, 12, 771, true);
		}
	}
}
