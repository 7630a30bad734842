/*
 * Derives byte blocks by repeated hashing and sets up the cipher, keyed hash and optional
 * compression for the outbound side of the channel. ComputeBlock fills a buffer of the requested
 * length by hashing a fixed prefix with a growing tail. InitializeKeys takes a cipher name, key,
 * IV, MAC name, MAC key and compression name, and installs an encryptor built by CreateTransform.
 * CreateTransform chooses between PacketCipher objects, ECB ciphers and CBC ciphers. As a side
 * effect it stores IV-related bytes in InputBuffer (direction 0) or SessionKey (any other
 * direction), so callers read those fields after it returns.
 */
using System;
using System.Security;
using System.Security.Cryptography;
using MelmeTro.core;
using MelmeTro;
using MelmeTro.Formatters;

namespace DataAccess
{
	internal abstract partial class ChannelStream : ProtocolSession2
	{

		/// <summary>
		/// Returns b bytes; a is a single tag byte mixed into the first hash round only, so each
		/// distinct a yields a different block from the same inputs.
		/// </summary>
		public byte[] ComputeBlock(char a, int b)
		{
			byte[] array;
			try
			{
				array = new byte[b];
				// These two arrays form the prefix of every hash input, in this order, in both the
				// first round and each later round.
				byte[] array2 = this.GetHashOutput();
				byte[] array3 = (byte[])this.ChildNode.ႠႷ();
				object obj = new ByteBuffer3();
				(obj as ByteBuffer3).WriteBlob(array3 as byte[]);
				(obj as ByteBuffer3).WriteBytes(array2 as byte[]);
				(obj as ByteBuffer3).WriteByte((byte)a);
				(obj as ByteBuffer3).WriteBytes(this.ExpectedHash);
				// First round: hash of the prefix, the tag byte and ExpectedHash, computed with
				// the algorithm held in ExchangeHash.
				byte[] array4 = MelmeTro.Formatters.md5hash.ComputeHash<HashAlgorithm>(this.ExchangeHash, ((ByteBuffer3)obj).ToArray(), 626, 546);
				// num is how many bytes of the first digest are copied into the result. It is also
				// where the next round starts writing.
				int num = TableBuilder.ComputeSlot(array4.Length, b, 154, 'û');
				TimeHelper.CopyBlock(array4, 0, array, 0, num);
				// Each later round hashes the prefix plus every byte produced so far, and appends
				// the digest. For example, with a 20-byte digest and b = 40, if the first copy
				// fills 20 bytes, one more round fills bytes 20–39 and the loop stops.
				while (num < array.Length)
				{
					obj = new ByteBuffer3();
					(obj as ByteBuffer3).WriteBlob(array3 as byte[]);
					((ByteBuffer3)obj).WriteBytes(array2 as byte[]);
					((ByteBuffer3)obj).WriteRange(array as byte[], 0, num);
					array4 = MelmeTro.Formatters.md5hash.ComputeHash<HashAlgorithm>(this.ExchangeHash, (obj as ByteBuffer3).ToArray(), 222, 142);
					// The final round is limited to the room left in the array.
					TimeHelper.CopyBlock(array4, 0, array, num, TableBuilder.ComputeSlot(b - num, array4.Length, 418, 'ǃ'));
					// num grows by a whole digest even when the final round copied fewer bytes, so
					// num can pass array.Length, which only ends the loop.
					num += array4.Length;
				}
			}
			catch (CryptographicException ex)
			{
				// Crypto failures are rethrown as AppException 1012, with the tag byte and
				// requested length in the message.
				object arg = DaemonDataSourceFactory.ResolveName(a, 1, 1485157543, typeof(Community.CsharpSqlite.Sqlite3.ExprList)) + a + MelmeTro.core.ConnectionOption.DecodeString(b, 1116035530, 8) + AppException.GetMessage(ex);
				throw new AppException(1012, (string)arg);
			}
			return array;
		}

		/// <summary>
		/// a is the cipher name, c the key, b the IV, d the keyed-hash name, e its key and f the
		/// compression name. Note that c and b are passed to CreateTransform in swapped order.
		/// </summary>
		protected internal void InitializeKeys(string a, byte[] b, byte[] c, string d, byte[] e, string f)
		{
			try
			{
				this.SessionKey = null;
				this.Encryptor = this.CreateTransform(a, 1, c, b);
				// The transform's output block size is stored as State.RetryCount.
				this.State.RetryCount = CryptoHelpers.GetOutputBlockSize(this.Encryptor);
				// For two specific cipher names, 1536 zero bytes are run through the encryptor and
				// the output is discarded, so later data starts after that much transform output.
				// Failures here are ignored.
				if (SmpSessionTable.KeysEqual<string, string>(a, ResponseParser.DecodeStringFromTable(7, 851916988, 'È'), 'Ϸ', 'Ι') || SmpSessionTable.KeysEqual<string, string>(a, DaemonDataSourceFactory.ResolveName('"', 3, 1485157513, typeof(NativeApi.SetValueDelegate)), 'Ɇ', 'Ȩ'))
				{
					try
					{
						this.Encryptor.TransformBlock(new byte[1536], 0, 1536, new byte[1536], 0);
					}
					catch (Exception)
					{
					}
				}
				// When d equals the compared name, no keyed hash is used and HashLength is 0 (else
				// branch).
				if (!SmpSessionTable.KeysEqual<string, string>(d, ResponseParser.DecodeStringFromTable(2, 851951738, 's'), 'ɸ', 'Ȗ'))
				{
					object obj = StringDecoder.SplitStringSimple(d, MelmeTro.core.ConnectionOption.DecodeString(2, 1116017345, 2));
					object obj2 = StringDecoder.JoinStringsRange(ResponseParser.DecodeStringAlternate(8, 333513050, '¼'), (string[])obj, 0, 2);
					// If the first parts of d, joined again, do not match, that joined string
					// itself is used as the algorithm name.
					if (SmpSessionTable.KeysEqual<string, string>((string)obj2, MelmeTro.core.MIMEPart.Ⴃ(null, 5, '\u0083', 279019615), 'ː', 'ʾ'))
					{
						if ((obj as string[]).Length < 3 || SmpSessionTable.KeysEqual<string, string>((obj as string[])[2], MelmeTro.core.MIMEPart.Ⴃ(null, 7, '\u0006', 278925330), 'ˡ', 'ʏ'))
						{
							obj2 = StringResolver.DecodeString(2L, null, 994140108, 5);
						}
						else
						{
							obj2 = global::DataAccess.QueryPreparationStatement.ConcatenateValues<string, string>(ReturnValueCommand.DecodeTableEntry(1079319267, 15, 4, 14L), (obj as string[])[2], 669, 651);
						}
					}
					this.KeyedHash = null;
					// When the provider is a CryptoAlgorithmRegistry, a provider-specific keyed
					// hash is tried first. Errors are swallowed and the generic factory is used as
					// a fallback.
					if (CryptoProvider.GetInstance() is CryptoAlgorithmRegistry)
					{
						try
						{
							this.KeyedHash = CryptoHelpers.CreateKeyedHashFor((string)obj2, true);
						}
						catch (Exception)
						{
						}
					}
					if (this.KeyedHash == null)
					{
						this.KeyedHash = CryptoHelpers.CreateKeyedHash((string)obj2);
					}
					CryptoHelpers.ApplyHmacKey(this.KeyedHash, e);
					// HashLength starts in bits. If d contains the searched sequence, it is forced
					// to 96. The division then converts it to bytes, so 96 becomes 12 and 160
					// would become 20.
					this.HashLength = CryptoHelpers.GetHashSize(this.KeyedHash);
					int num = IndexEncoder.IndexOfSequence<string, string>(d, ResponseParser.DecodeStringAlternate(7, 333565477, 'T'), 600, 583);
					if (num > -1)
					{
						this.HashLength = 96;
					}
					this.HashLength /= 8;
				}
				else
				{
					this.KeyedHash = null;
					this.HashLength = 0;
				}
				if (SmpSessionTable.KeysEqual<string, string>(f, ResponseParser.DecodeStringFromTable(7, 851903078, 'ù'), 'ƌ', 'Ǣ'))
				{
					// Compression adds a DeflateCompressor and a 64 KiB working buffer. Both are
					// cleared when f does not match.
					this.State.Channel = new DeflateCompressor();
					this.buffer = new byte[65536];
				}
				else
				{
					this.State.Channel = null;
					this.buffer = null;
				}
				// Every successful call leaves IsAuthenticated4 false.
				this.IsAuthenticated4 = false;
			}
			catch (CryptographicException ex)
			{
				object msg = ReturnValueCommand.DecodeTableEntry(1079319313, 24, 0, 12L) + AppException.GetMessage(ex);
				throw new AppException(1006, (string)msg);
			}
		}

		/// <summary>
		/// b == 0 builds the inbound transform and any other value the outbound one; c is the key
		/// and d the IV.
		/// </summary>
		protected internal ICryptoTransform CreateTransform(string a, int b, byte[] c, byte[] d)
		{
			IDisposable disposable = null;
			IDisposable disposable2 = null;
			bool flag = false;
			Array array = d;
			if (StringMatcher3.Matches<string, string>(a, ResponseParser.DecodeStringFromTable(6, 851916872, 'Ü'), 'ʪ', 'ˋ') && StringMatcher3.Matches<string, string>(a, MelmeTro.Formatters.toitalic.Ⴃ(991527724, '·', 5), 'Ŧ', 'Ć'))
			{
				// Both PacketCipher branches refuse to run while DataChannelBase.CachedValue is
				// set, throwing AppException 702.
				if (DataChannelBase.CachedValue)
				{
					throw new AppException(702, global::DataAccess.ConditionNormalizer2.ConcatOrReplace<string, string, string>(ResponseParser.DecodeStringFromTable(1, 851916890, '\u0085'), a, DaemonDataSourceFactory.ResolveName('ñ', 3, 1485157628, typeof(LongParseTask)), 'Ƶ', 479));
				}
				if (b == 0)
				{
					this.InputBuffer = (byte[])BlockEncoder.Combine<Array>(d, 940, 1006);
				}
				else
				{
					this.SessionKey = (byte[])BlockEncoder.Combine<Array>(d, 335, 269);
				}
				return new PacketCipher(c, (array as byte[]), 128, b != 0, false);
			}
			if (SmpSessionTable.KeysEqual<string, string>(StringConverter2.ToLowerOrFullPath<string>(a, '^', 'D'), MelmeTro.core.MIMEPart.Ⴃ(null, 3, '\\', 279019602), 'Ò', '¼'))
			{
				if (DataChannelBase.CachedValue)
				{
					throw new AppException(702, global::DataAccess.ConditionNormalizer2.ConcatOrReplace<string, string, string>(ResponseParser.DecodeStringFromTable(3, 851916888, 'G'), a, DaemonDataSourceFactory.ResolveName('§', 0, 1485157631, typeof(LookupTables.FixedBlock626)), 'ɚ', 560));
				}
				if (b == 0)
				{
					// This branch stores the low 32 bits of a counter (RetryCount4 inbound,
					// State.Mode outbound) instead of d, and sets PacketCipher's last flag to
					// true.
					this.InputBuffer = StringDecoder.Int64ToBytes(this.RetryCount4 & 4294967295L);
				}
				else
				{
					this.SessionKey = StringDecoder.Int64ToBytes(this.State.Mode & 4294967295L);
				}
				return new PacketCipher(c, (array as byte[]), 128, b != 0, true);
			}
			if (StringMatcher3.Matches<string, string>(a, ResponseParser.DecodeStringFromTable(5, 851916919, 'b'), 'ͮ', '̏'))
			{
				// a is cut to a prefix four characters shorter than ParseOrLength's result before
				// the algorithm is created. The cipher then runs in ECB with no IV passed (array =
				// null), and flag records this case.
				a = StringDecoder.Substring(a, 0, execmodel.ExistsExecutor.ParseOrLength<string>(a, 'Ī', 'Ğ') - 4);
				if (CryptoProvider.GetInstance() is CryptoAlgorithmRegistry)
				{
					try
					{
						disposable2 = CryptoHelpers.CreateSymmetricFor(a, true);
					}
					catch (Exception)
					{
					}
				}
				if (!(disposable2 is SymmetricAlgorithm))
				{
					disposable2 = CryptoHelpers.CreateSymmetric(a);
				}
				CryptoHelpers.ApplyCipherMode((object)disposable2 as SymmetricAlgorithm, CipherMode.ECB);
				array = null;
				flag = true;
			}
			else
			{
				if (CryptoProvider.GetInstance() is CryptoAlgorithmRegistry)
				{
					try
					{
						disposable2 = CryptoHelpers.CreateSymmetricFor(a, true);
					}
					catch (Exception)
					{
					}
				}
				if (!(disposable2 is SymmetricAlgorithm))
				{
					disposable2 = CryptoHelpers.CreateSymmetric(a);
				}
				CryptoHelpers.ApplyCipherMode((object)disposable2 as SymmetricAlgorithm, CipherMode.CBC);
			}
			// Padding is always None, so input lengths must be whole cipher blocks.
			CryptoHelpers.ApplyPaddingMode((object)disposable2 as SymmetricAlgorithm, PaddingMode.None);
			if (b == 0)
			{
				if (flag)
				{
					// In ECB mode the inbound side also uses an encryptor, and d is kept in
					// InputBuffer rather than being passed as an IV.
					this.InputBuffer = (byte[])BlockEncoder.Combine<Array>(d, 552, 618);
					disposable = nsoftware.IPWorksSSH.ESExec.CreateEncryptor<SymmetricAlgorithm>(disposable2 as SymmetricAlgorithm, c, array as byte[], 753, '˯');
				}
				else
				{
					this.InputBuffer = null;
					disposable = (disposable2 as SymmetricAlgorithm).CreateDecryptor(c, array as byte[]);
				}
			}
			else
			{
				if (flag)
				{
					// An outbound ECB transform keeps its own copy of d, while an outbound CBC
					// transform clears SessionKey.
					this.SessionKey = (byte[])d.Clone();
				}
				else
				{
					this.SessionKey = null;
				}
				disposable = (disposable2 as SymmetricAlgorithm).CreateEncryptor(c, array as byte[]);
			}
			return disposable as ICryptoTransform;
		}

	}
}
