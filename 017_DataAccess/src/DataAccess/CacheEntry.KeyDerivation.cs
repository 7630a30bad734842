/*
 * Provides HMAC-based key derivation helpers and, in the static constructor, fills the class's
 * shared static tables and a fixed set of preconstructed CacheEntry instances. ComputeKeyBlock
 * sizes its output from the algorithm's hash and calls DeriveBlock. DeriveBlock builds a
 * length-prefixed info block with HashConcat and passes it to DeriveKey, which chains HMAC outputs
 * until enough bytes exist. ComputeHmac is the single-shot form of the same keyed hash. Every
 * helper creates a fresh algorithm through CreateAlgorithm, so no hash state is shared between
 * calls.
 */
namespace DataAccess 
{
	using System;
	using System.Data.Common;
	using System.Security.Permissions;
	internal sealed partial class CacheEntry
	{
		/// <summary>
		/// Runs once, before the first use of any static member, so the tables and instances below
		/// exist before other code touches CacheEntry.
		/// </summary>
		static CacheEntry()
		{
			// This call comes before any of the ResolveName and DecodeString calls that supply the
			// instance names below.
			QueryNormalizer2.RegisterResourceResolver();
			CacheEntry.ProviderTable = new MelmeTro.core.j2cs.JavaHashtable();
			CacheEntry.Entries = new MelmeTro.core.j2cs.JavaVector();
			// The lookup table is built once here and kept in a static field, so BuildCodeTable
			// does not run again on later lookups.
			CacheEntry.lookupTable = CacheEntry.BuildCodeTable();
			// DefaultKey and DefaultIv are each a run of one repeated byte value, and both use the
			// same value.
			CacheEntry.DefaultKey = new System.Byte[] { 54, 54, 54, 54, 54, 54, 54, 54, 54, 54, 54, 54, 54, 54, 54, 54, 54, 54, 54, 54, 54, 54, 54, 54, 54, 54, 54, 54, 54, 54, 54, 54, 54, 54, 54, 54, 54, 54, 54, 54, 54, 54, 54, 54, 54, 54, 54, 54 };
			CacheEntry.DefaultIv = new System.Byte[] { 54, 54, 54, 54, 54, 54, 54, 54, 54, 54, 54, 54, 54, 54, 54, 54, 54, 54, 54, 54, 54, 54, 54, 54, 54, 54, 54, 54, 54, 54, 54, 54, 54, 54, 54, 54, 54, 54, 54, 54 };
			// Opad48 and CipherBytes are each a run of a second repeated byte value, shared by
			// both arrays.
			CacheEntry.Opad48 = new System.Byte[] { 92, 92, 92, 92, 92, 92, 92, 92, 92, 92, 92, 92, 92, 92, 92, 92, 92, 92, 92, 92, 92, 92, 92, 92, 92, 92, 92, 92, 92, 92, 92, 92, 92, 92, 92, 92, 92, 92, 92, 92, 92, 92, 92, 92, 92, 92, 92, 92 };
			CacheEntry.CipherBytes = new System.Byte[] { 92, 92, 92, 92, 92, 92, 92, 92, 92, 92, 92, 92, 92, 92, 92, 92, 92, 92, 92, 92, 92, 92, 92, 92, 92, 92, 92, 92, 92, 92, 92, 92, 92, 92, 92, 92, 92, 92, 92, 92 };
			// Each instance takes a resolved name, three integers, a second resolved name and two
			// more integers. The longer form used here also takes a trailing integer (771 or 772
			// in this table) and true. Each instance is stored in its own static field for direct
			// access.
			CacheEntry.Descriptor01 = new CacheEntry(DaemonDataSourceFactory.ResolveName('~', 8, 1485172825, typeof(DatabaseHelper)), 4865, 0, 3, DaemonDataSourceFactory.ResolveName('0', 2, 1485172920, typeof(SqlQueryAnalyzer)), 128, 1, 0, 772, true);
			CacheEntry.Aes = new CacheEntry(DaemonDataSourceFactory.ResolveName('þ', 7, 1485172907, typeof(global::Community.CsharpSqlite.Sqlite3.HashElem)), 4866, 0, 4, DaemonDataSourceFactory.ResolveName('w', 3, 1485172921, typeof(Sha256Variant)), 256, 2, 0, 772, true);
			CacheEntry.Descriptor03 = new CacheEntry(DaemonDataSourceFactory.ResolveName('£', 8, 1485172893, typeof(MelmeTro.core.CoreLogger)), 107, 7, 3, DaemonDataSourceFactory.ResolveName('1', 1, 1485172978, typeof(nsoftware.IPWorks.DefaultEDNSEvents)), 256, 1, 12, 771, true);
			CacheEntry.Descriptor04 = new CacheEntry(DaemonDataSourceFactory.ResolveName('\u0089', 2, 1485172971, typeof(global::Community.CsharpSqlite.Sqlite3.dxPC_Pagecount)), 106, 5, 3, DaemonDataSourceFactory.ResolveName('5', 2, 1485172977, typeof(StreamDecoder2)), 256, 1, 12, 771, true);
			// The shorter seven-argument form omits the trailing integer and flag that the longer
			// entries pass.
			CacheEntry.Descriptor05 = new CacheEntry(DaemonDataSourceFactory.ResolveName('\u0017', 0, 1485172935, typeof(TextRecord)), 57, 7, 2, DaemonDataSourceFactory.ResolveName('\u0086', 3, 1485172976, typeof(IJavaFileValidator)), 256, 1, 12);
			CacheEntry.Descriptor06 = new CacheEntry(DaemonDataSourceFactory.ResolveName('ø', 7, 1485173541, typeof(DataSession)), 56, 5, 2, DaemonDataSourceFactory.ResolveName('}', 7, 1485172980, typeof(global::EvdeFen.Sql.SqlMergeStatement)), 256, 1, 12);
			CacheEntry.Descriptor07 = new CacheEntry(DaemonDataSourceFactory.ResolveName('Ó', 6, 1485173627, typeof(SimpleWriter)), 103, 7, 3, DaemonDataSourceFactory.ResolveName('#', 4, 1485172983, typeof(MelmeTro.core.XmlStreamCore.XMLElementStack)), 128, 1, 12, 771, true);
			CacheEntry.Descriptor08 = new CacheEntry(DaemonDataSourceFactory.ResolveName('â', 3, 1485173592, typeof(global::Community.CsharpSqlite.Sqlite3.dxMutexEnter)), 64, 5, 3, DaemonDataSourceFactory.ResolveName('\u0012', 7, 1485172980, typeof(MelmeTro.core.JsonStreamCore)), 128, 1, 12, 771, true);
			CacheEntry.Descriptor09 = new CacheEntry(DaemonDataSourceFactory.ResolveName('4', 2, 1485173683, typeof(MelmeTro.core.ReplicateBusyException)), 51, 7, 2, DaemonDataSourceFactory.ResolveName('ÿ', 7, 1485172980, typeof(execmodel.NotExecutor)), 128, 1, 12);
			CacheEntry.Descriptor10 = new CacheEntry(DaemonDataSourceFactory.ResolveName('\u0090', 6, 1485173642, typeof(global::execmodel.CriteriaExecutor.CriteriaNode)), 50, 5, 2, DaemonDataSourceFactory.ResolveName('=', 6, 1485172981, typeof(ColumnFormula)), 128, 1, 12);
			CacheEntry.Descriptor11 = new CacheEntry(DaemonDataSourceFactory.ResolveName('t', 3, 1485173740, typeof(MelmeTro.Formatters.toitalic)), 22, 7, 2, DaemonDataSourceFactory.ResolveName('¦', 0, 1485173707, typeof(TeaDecryptor)), 192, 1, 12);
			CacheEntry.Descriptor12 = new CacheEntry(DaemonDataSourceFactory.ResolveName('\u0016', 8, 1485173706, typeof(MelmeTro.core.ValueResultSet)), 19, 5, 2, DaemonDataSourceFactory.ResolveName('~', 8, 1485173699, typeof(global::Community.CsharpSqlite.Sqlite3)), 192, 1, 12);
			// This entry and several below get their second name from MIMEPart.DecodeString
			// instead of ResolveName, and they pass 64 or 40 where most of the others pass 128,
			// 192 or 256.
			CacheEntry.Descriptor13 = new CacheEntry(DaemonDataSourceFactory.ResolveName('È', 1, 1485173279, typeof(global::Community.CsharpSqlite.Sqlite3.dxPC_Cachesize)), 21, 7, 2, global::MelmeTro.core.MIMEPart.DecodeString(null, 3, 'ç', 278943617), 64, 1, 12);
			CacheEntry.Descriptor14 = new CacheEntry(DaemonDataSourceFactory.ResolveName('£', 2, 1485173375, typeof(DataConfig)), 18, 5, 2, global::MelmeTro.core.MIMEPart.DecodeString(null, 0, 'Í', 278943618), 64, 1, 12);
			CacheEntry.Descriptor15 = new CacheEntry(DaemonDataSourceFactory.ResolveName('R', 0, 1485173340, typeof(FieldDescriptor)), 17, 6, 2, global::MelmeTro.core.MIMEPart.DecodeString(null, 8, 'ø', 278943626), 40, 1, 12);
			CacheEntry.Descriptor16 = new CacheEntry(DaemonDataSourceFactory.ResolveName('#', 4, 1485173424, typeof(DeflateCodec)), 20, 8, 2, global::MelmeTro.core.MIMEPart.DecodeString(null, 7, 'ï', 278943621), 40, 1, 12);
			CacheEntry.Descriptor17 = new CacheEntry(DaemonDataSourceFactory.ResolveName('¯', 5, 1485173385, typeof(MelmeTro.core.QueryStatus)), 61, 1, 3, DaemonDataSourceFactory.ResolveName('\u008D', 6, 1485172981, typeof(ResourceLoader)), 256, 1, 12, 771, true);
			CacheEntry.Anchor = new CacheEntry(DaemonDataSourceFactory.ResolveName('å', 2, 1485173484, typeof(nsoftware.IPWorksEncrypt.DefaultERSAEvents)), 109, 9, 3, DaemonDataSourceFactory.ResolveName('Þ', 8, 1485172987, typeof(global::Community.CsharpSqlite.Sqlite3.dxRoundup)), 256, 1, 12, 771, true);
			CacheEntry.Descriptor19 = new CacheEntry(DaemonDataSourceFactory.ResolveName('Ý', 6, 1485173442, typeof(CatalogProcedureCommand)), 53, 1, 2, DaemonDataSourceFactory.ResolveName('æ', 1, 1485172978, typeof(IProviderContext)), 256, 1, 12);
			CacheEntry.Descriptor20 = new CacheEntry(DaemonDataSourceFactory.ResolveName('õ', 5, 1485174062, typeof(RssItemWriter)), 58, 9, 2, DaemonDataSourceFactory.ResolveName('\u0012', 0, 1485172979, typeof(EncoderFactory.PairEncoder)), 256, 1, 12);
			CacheEntry.Descriptor21 = new CacheEntry(DaemonDataSourceFactory.ResolveName('%', 3, 1485174021, typeof(ProviderConstants)), 60, 1, 3, DaemonDataSourceFactory.ResolveName('\u0086', 6, 1485172981, typeof(global::Community.CsharpSqlite.Sqlite3.dxMutexAlloc)), 128, 1, 12, 771, true);
			CacheEntry.Descriptor22 = new CacheEntry(DaemonDataSourceFactory.ResolveName('8', 8, 1485174120, typeof(MelmeTro.core.UrlUtil)), 108, 9, 3, DaemonDataSourceFactory.ResolveName('É', 5, 1485172982, typeof(DesEncryptor2)), 128, 1, 12, 771, true);
			CacheEntry.Descriptor23 = new CacheEntry(DaemonDataSourceFactory.ResolveName('·', 5, 1485174203, typeof(Crc322)), 47, 1, 2, DaemonDataSourceFactory.ResolveName('\u0017', 4, 1485172983, typeof(SessionLayout)), 128, 1, 12);
			CacheEntry.Descriptor24 = new CacheEntry(DaemonDataSourceFactory.ResolveName('\n', 1, 1485174172, typeof(PassThroughTransform)), 52, 9, 2, DaemonDataSourceFactory.ResolveName('\u009C', 6, 1485172981, typeof(global::EvdeFen.Functions.SIGN)), 128, 1, 12);
			CacheEntry.Descriptor25 = new CacheEntry(DaemonDataSourceFactory.ResolveName('Â', 2, 1485174266, typeof(RequestTokenReader)), 10, 1, 2, DaemonDataSourceFactory.ResolveName('D', 7, 1485173708, typeof(Escaper)), 192, 1, 12);
			CacheEntry.Descriptor26 = new CacheEntry(DaemonDataSourceFactory.ResolveName('}', 7, 1485174239, typeof(NullCriteriaFormulaRewriter)), 27, 9, 2, DaemonDataSourceFactory.ResolveName('L', 5, 1485173710, typeof(global::Community.CsharpSqlite.Sqlite3.LimitVal)), 192, 1, 12);
			CacheEntry.Descriptor27 = new CacheEntry(DaemonDataSourceFactory.ResolveName('\u0087', 3, 1485173815, typeof(global::Community.CsharpSqlite.Sqlite3.BtCursor)), 9, 1, 2, global::MelmeTro.core.MIMEPart.DecodeString(null, 5, '\u0008', 278943623), 64, 1, 12);
			CacheEntry.Descriptor28 = new CacheEntry(DaemonDataSourceFactory.ResolveName('\\', 5, 1485173786, typeof(global::EvdeFen.Sql.ComparisonType)), 26, 9, 2, global::MelmeTro.core.MIMEPart.DecodeString(null, 0, '(', 278943618), 64, 1, 12);
			CacheEntry.Descriptor29 = new CacheEntry(DaemonDataSourceFactory.ResolveName('/', 5, 1485173883, typeof(KeyValueEntry)), 8, 2, 2, global::MelmeTro.core.MIMEPart.DecodeString(null, 0, 'Ý', 278943618), 40, 1, 12);
			CacheEntry.Descriptor30 = new CacheEntry(DaemonDataSourceFactory.ResolveName('ç', 3, 1485173849, typeof(ChannelState)), 25, 10, 2, global::MelmeTro.core.MIMEPart.DecodeString(null, 5, '´', 278943623), 40, 1, 12);
			CacheEntry.Descriptor31 = new CacheEntry(DaemonDataSourceFactory.ResolveName('Ã', 4, 1485173942, typeof(global::Community.CsharpSqlite.Sqlite3.RowSetChunk)), 4, 1, 1, DaemonDataSourceFactory.ResolveName('È', 6, 1485173907, typeof(ChannelTokens)), 128, 1, 12);
			CacheEntry.Descriptor32 = new CacheEntry(DaemonDataSourceFactory.ResolveName('\u001C', 8, 1485173915, typeof(nsoftware.core.MultilineEditorForm)), 5, 1, 2, DaemonDataSourceFactory.ResolveName('á', 2, 1485173911, typeof(CsvCrossApplyReader.CsvRowCollector)), 128, 1, 12);
			CacheEntry.Descriptor33 = new CacheEntry(DaemonDataSourceFactory.ResolveName('k', 3, 1485174005, typeof(ConcatFlattenNormalizer)), 24, 9, 1, DaemonDataSourceFactory.ResolveName('^', 5, 1485173904, typeof(EmptyPrivilegeMap)), 128, 1, 12);
			CacheEntry.Descriptor34 = new CacheEntry(DaemonDataSourceFactory.ResolveName('H', 0, 1485173973, typeof(global::execmodel.StatementVisitor<,>)), 156, 1, 3, DaemonDataSourceFactory.ResolveName('$', 4, 1485172926, typeof(ReplicateStatement.JoinStep.ReplicateJob)), 128, 1, 12, 771, true);
			CacheEntry.Descriptor35 = new CacheEntry(DaemonDataSourceFactory.ResolveName('l', 1, 1485174582, typeof(global::execmodel.BaseValue.NegatedShortOperand)), 157, 1, 4, DaemonDataSourceFactory.ResolveName('\u000E', 1, 1485172923, typeof(MelmeTro.Formatters.fullpath)), 256, 2, 12, 771, true);
			CacheEntry.Descriptor36 = new CacheEntry(DaemonDataSourceFactory.ResolveName('\u0095', 5, 1485174548, typeof(IChainedSink)), 158, 7, 3, DaemonDataSourceFactory.ResolveName('Þ', 5, 1485172927, typeof(AttributeItem)), 128, 1, 12, 771, true);
			CacheEntry.Descriptor37 = new CacheEntry(DaemonDataSourceFactory.ResolveName('\u009A', 1, 1485174638, typeof(ErrorInfo)), 159, 7, 4, DaemonDataSourceFactory.ResolveName('±', 7, 1485172925, typeof(MelmeTro.Formatters.log10)), 256, 2, 12, 771, true);
			CacheEntry.Descriptor38 = new CacheEntry(DaemonDataSourceFactory.ResolveName('È', 3, 1485174598, typeof(AggregateOperator.MedianAccumulator)), 160, 4, 3, DaemonDataSourceFactory.ResolveName('Ä', 4, 1485172926, typeof(MelmeTro.core.IJob)), 128, 1, 12, 771, true);
			CacheEntry.Descriptor39 = new CacheEntry(DaemonDataSourceFactory.ResolveName('M', 8, 1485174698, typeof(nsoftware.IPWorksSSL.EJSONS)), 161, 4, 4, DaemonDataSourceFactory.ResolveName('\u0006', 2, 1485172920, typeof(ExpressionParser)), 256, 2, 12, 771, true);
			CacheEntry.Descriptor40 = new CacheEntry(DaemonDataSourceFactory.ResolveName('\u0012', 3, 1485174780, typeof(IdleTask)), 162, 5, 3, DaemonDataSourceFactory.ResolveName('\u0092', 2, 1485172920, typeof(RangeSet)), 128, 1, 12, 771, true);
			CacheEntry.Descriptor41 = new CacheEntry(DaemonDataSourceFactory.ResolveName('Ì', 7, 1485174738, typeof(global::EvdeFen.Functions.DbFunction)), 163, 5, 4, DaemonDataSourceFactory.ResolveName('¶', 2, 1485172920, typeof(global::execmodel.JoiningRowCache)), 256, 2, 12, 771, true);
			CacheEntry.Descriptor42 = new CacheEntry(DaemonDataSourceFactory.ResolveName('Ó', 1, 1485174322, typeof(ChainedReader)), 164, 3, 3, DaemonDataSourceFactory.ResolveName('p', 5, 1485172927, typeof(HandlerRegistry.MenuHandler)), 128, 1, 12, 771, true);
			CacheEntry.Des = new CacheEntry(DaemonDataSourceFactory.ResolveName('!', 7, 1485174287, typeof(MySQL.Core.MySqlExceptions)), 165, 3, 4, DaemonDataSourceFactory.ResolveName('\u000C', 0, 1485172922, typeof(EntryCache)), 256, 2, 12, 771, true);
			CacheEntry.Descriptor44 = new CacheEntry(DaemonDataSourceFactory.ResolveName('¶', 7, 1485174370, typeof(QueryCommand)), 166, 9, 3, DaemonDataSourceFactory.ResolveName('<', 1, 1485172923, typeof(RecordCursor)), 128, 1, 12, 771, true);
			CacheEntry.Descriptor45 = new CacheEntry(DaemonDataSourceFactory.ResolveName('O', 4, 1485174343, typeof(MultiStageDecoder)), 167, 9, 4, DaemonDataSourceFactory.ResolveName('4', 5, 1485172927, typeof(KeyedPackageLoader)), 256, 2, 12, 771, true);
		}

		/// <summary>
		/// Single keyed-hash pass: creates the algorithm chosen by the selector, keys it and
		/// digests the data in one call, with no chaining or output trimming.
		/// </summary>
		public static byte[] ComputeHmac(int algorithm, byte[] key, byte[] data)
		{
			// CreateAlgorithm gives a new instance on each call, so a key set here never leaks
			// into another call.
			System.Security.Cryptography.KeyedHashAlgorithm hmac = CreateAlgorithm(algorithm);
			((KeyedHashAlgorithmBase)hmac).SetKeyInternal(key);
			// The two integer arguments are passed through to ComputeDigest without change. The
			// digest comes back as an object and is cast to byte[].
			return (byte[])MelmeTro.Formatters.md5hash.ComputeDigest<System.Security.Cryptography.HashAlgorithm>((KeyedHashAlgorithmBase)hmac, data, 267, 347);
		}

		/// <summary>
		/// Expands key and info into length bytes by chaining keyed hashes. Block i is HMAC(key,
		/// block i-1 followed by info followed by the single byte i), and block 1 uses an empty
		/// previous block. Blocks are appended until at least length bytes exist, and the result is
		/// trimmed to length.
		/// </summary>
		public static byte[] DeriveKey(int algorithm, byte[] key, byte[] info, int length)
		{
			// Any failure inside, including one from a bad algorithm selector, surfaces to callers
			// only as ProtocolException.
			try
			{
				System.Security.Cryptography.KeyedHashAlgorithm hmac = CreateAlgorithm(algorithm);
				// GetHashSize reports bits, so dividing by 8 gives the block size in bytes, for
				// example 256 bits gives 32.
				int hashLength = CryptoHelper.GetHashSize(hmac) / 8;
				int limit = length;
				// limit becomes the larger of length and one hash block. It bounds the loop
				// counter, which is far more than the number of blocks ever needed.
				if (hashLength > limit)
				{
					limit = hashLength;
				}
				// A zero or negative length means one full block is wanted. Because limit was
				// raised to hashLength in that case, length becomes hashLength, for example 32.
				if (length <= 0)
				{
					length = limit;
				}
				ByteBuffer2 output = new ByteBuffer2();
				// The first block is keyed over info and the counter only, with no previous output
				// before them.
				byte[] previous = new byte[0];
				int counter = 1;
				while (counter <= limit)
				{
					// A new keyed instance is made for each block, so no state left by an earlier
					// digest affects the next one.
					hmac = CreateAlgorithm(algorithm);
					((KeyedHashAlgorithmBase)hmac).SetKeyInternal(key);
					// The previous block is placed first, then info and then the counter byte.
					// Changing this order changes every derived byte.
					ByteBuffer2 input = new ByteBuffer2(previous);
					input.SetBytes(info);
					// Only the low 8 bits of the counter go into the input, so the counter byte
					// repeats after 255 blocks.
					input.WriteByte((byte)(counter & 255));
					byte[] block = (byte[])MelmeTro.Formatters.md5hash.ComputeDigest<System.Security.Cryptography.HashAlgorithm>((KeyedHashAlgorithmBase)hmac, input.ToArray(), 424, 504);
					output.SetBytes(block);
					if (output.GetPosition() >= length)
					{
						break;
					}
					previous = block;
					counter++;
				}
				// Trims the surplus from the final block, since whole blocks usually overshoot the
				// requested length.
				return output.GetRange(0, length) as byte[];
			}
			catch (System.Exception ex)
			{
				// The original exception is kept as the inner cause rather than being discarded.
				throw new ProtocolException(ex);
			}
		}

		/// <summary>
		/// Serializes the info block in a fixed order: the output length as a 16-bit value, then
		/// one length byte followed by prefix and label, then one length byte followed by context.
		/// Prefix and label share one length byte, which holds their combined size. A null argument
		/// fails with NullReferenceException at its Length access.
		/// </summary>
		public static byte[] HashConcat(byte[] label, int length, byte[] context, byte[] prefix)
		{
			BinaryBuffer buffer = new BinaryBuffer();
			// The output length is written into the info block, so asking for a different length
			// derives different bytes, not just a longer or shorter run of the same stream.
			buffer.WriteInt16(length);
			// prefix is written before label under one combined count. The receiver therefore sees
			// a single field and cannot tell where prefix ends and label begins.
			buffer.WriteByteValue(prefix.Length + label.Length);
			buffer.WriteAll(prefix);
			buffer.WriteAll(label);
			// context gets its own length byte, so an empty context still writes a single length
			// byte.
			buffer.WriteByteValue(context.Length);
			buffer.WriteAll(context);
			return buffer.ToArray() as byte[];
		}

		/// <summary>
		/// The same length value is both written into the info block and used as the size of the
		/// derived output, which keeps the two in step.
		/// </summary>
		public static byte[] DeriveBlock(int algorithm, byte[] secret, byte[] label, byte[] context, int length, byte[] prefix)
		{
			// Argument order differs from the parameter list: HashConcat takes label, length,
			// context and prefix.
			byte[] info = HashConcat(label, length, context, prefix);
			return DeriveKey(algorithm, secret, info, length);
		}

		/// <summary>
		/// Derives exactly one hash block of output, so the result size follows the algorithm, for
		/// example 32 bytes for a 256-bit hash.
		/// </summary>
		public static byte[] ComputeKeyBlock(int algorithm, byte[] secret, byte[] label, byte[] context, byte[] prefix)
		{
			// A separate algorithm instance is created here only to read its size. DeriveKey later
			// creates its own instances.
			int hashSize = CryptoHelper.GetHashSize(CreateAlgorithm(algorithm));
			return DeriveBlock(algorithm, secret, label, context, hashSize / 8, prefix);
		}
	}
}
