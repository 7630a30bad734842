using System;
using System.Security.Cryptography;
using System.Text;

namespace DataAccess
{
	/// <summary>
	/// Static helpers of the OpenPGP code: algorithms by their OpenPGP numbers (hash 1 MD5, 2 SHA-1,
	/// 3 RIPEMD-160, 8 to 11 SHA-256, SHA-384, SHA-512, SHA-224; cipher 2 TripleDES, 7 to 9 AES with
	/// 128 to 256 bit keys), hashing and cipher settings, byte and number writing into ByteBuffer6,
	/// the two-byte checksum, the CRC-24 table of armor, and the keyring files' paths and reads.
	/// The names, messages and codes of its lookups sit in tables of their own, which are never
	/// filled.
	/// </summary>
	internal static class CryptoHelpers2
	{
		private static readonly System.Array TypeNames;

		private static readonly System.Array CharNames;

		private static readonly System.Array Mnemonics;

		private static readonly System.Array CodeNames;

		private static readonly System.Array ColumnNames;

		private static readonly System.Array FieldTypeNames;

		private static readonly System.Array TokenNames;

		private static readonly System.Array EscapeSequences;

		private static readonly System.Array IndexNames;

		/// <summary>
		/// The CRC-24 table (polynomial 0x864CFB) for crc = crc &lt;&lt; 8 ^ table[(crc &gt;&gt; 16 ^ b) &amp; 255].
		/// </summary>
		public static readonly int[] lookupTable = BuildCrc24Table();

		private static int[] BuildCrc24Table()
		{
			int[] table = new int[256];
			for (int index = 0; index < 256; index++)
			{
				int crc = index << 16;
				for (int bit = 0; bit < 8; bit++)
				{
					crc <<= 1;
					if ((crc & 0x1000000) != 0)
					{
						crc ^= 0x1864CFB;
					}
				}
				table[index] = crc & 0xFFFFFF;
			}
			return table;
		}

		/// <summary>The message of an error code, from its table.</summary>
		public static string LookupTypeName(int code)
		{
			return ((string[])TypeNames)[code];
		}

		public static string LookupCharName(int code)
		{
			return ((string[])CharNames)[code];
		}

		public static string LookupMnemonic(int code)
		{
			return ((string[])Mnemonics)[code];
		}

		/// <summary>The name of an OpenPGP algorithm number, from its table.</summary>
		public static string GetCodeName(int code)
		{
			return ((string[])CodeNames)[code];
		}

		public static string LookupColumnName(int code)
		{
			return ((string[])ColumnNames)[code];
		}

		public static string LookupFieldTypeName(int code)
		{
			return ((string[])FieldTypeNames)[code];
		}

		public static string LookupTokenName(int code)
		{
			return ((string[])TokenNames)[code];
		}

		public static string LookupEscapeSequence(int code)
		{
			return ((string[])EscapeSequences)[code];
		}

		public static string LookupNameByIndex(int code)
		{
			return ((string[])IndexNames)[code];
		}

		/// <summary>
		/// The OpenPGP number of an algorithm name (the index of the name in the table of
		/// GetCodeName, matched without case), or 0 when it is not there.
		/// </summary>
		public static byte ParseStatusCode(string name)
		{
			string[] names = (string[])CodeNames;
			for (int index = 0; index < names.Length; index++)
			{
				if (names[index] != null && string.Compare(names[index], name, StringComparison.OrdinalIgnoreCase) == 0)
				{
					return (byte)index;
				}
			}
			return 0;
		}

		public static byte ParseTypeCode(string name)
		{
			return ParseStatusCode(name);
		}

		public static byte ParseSymbolCode(string name)
		{
			return ParseStatusCode(name);
		}

		public static byte ParseErrorCode(string name)
		{
			return ParseStatusCode(name);
		}

		public static HashAlgorithm CreateHashAlgorithm(int code)
		{
			switch (code)
			{
			case 1:
				return MD5.Create();
			case 2:
				return SHA1.Create();
			case 3:
				return new RIPEMD160Managed();
			case 8:
				return SHA256.Create();
			case 9:
				return SHA384.Create();
			case 10:
				return SHA512.Create();
			case 11:
				return new Sha224();
			}
			throw new CryptographicException(code.ToString());
		}

		public static SymmetricAlgorithm CreateSymmetricAlgorithm(int code)
		{
			SymmetricAlgorithm algorithm;
			switch (code)
			{
			case 2:
				algorithm = TripleDES.Create();
				break;
			case 7:
			case 8:
			case 9:
				algorithm = Aes.Create();
				break;
			default:
				throw new CryptographicException(code.ToString());
			}
			algorithm.KeySize = GetUtf8ByteCount(code);
			return algorithm;
		}

		/// <summary>The key size in bits of an OpenPGP cipher number (0 for one it does not know).</summary>
		public static int GetUtf8ByteCount(int code)
		{
			switch (code)
			{
			case 1:
			case 3:
			case 4:
			case 7:
				return 128;
			case 2:
			case 8:
				return 192;
			case 9:
			case 10:
				return 256;
			}
			return 0;
		}

		public static void SetCipherMode(SymmetricAlgorithm algorithm, CipherMode mode)
		{
			algorithm.Mode = mode;
		}

		public static void SetPaddingMode(SymmetricAlgorithm algorithm, PaddingMode mode)
		{
			algorithm.Padding = mode;
		}

		public static int GetBlockSize(SymmetricAlgorithm algorithm)
		{
			return algorithm.BlockSize;
		}

		/// <summary>The key is the first length bytes of key.</summary>
		public static void SetSymmetricKey(SymmetricAlgorithm algorithm, byte[] key, int length)
		{
			algorithm.Key = StringDecoder.SliceBytes(key, 0, length);
		}

		public static void SetSymmetricIV(SymmetricAlgorithm algorithm, byte[] iv, int length)
		{
			algorithm.IV = StringDecoder.SliceBytes(iv, 0, length);
		}

		/// <summary>Feeds the first count bytes to the hash, which stays open for more.</summary>
		public static void ComputeHashChunk(HashAlgorithm algorithm, byte[] data, int count)
		{
			algorithm.TransformBlock(data, 0, count, null, 0);
		}

		public static void ComputeHashRange(HashAlgorithm algorithm, byte[] data, int offset, int count)
		{
			algorithm.TransformBlock(data, offset, count, null, 0);
		}

		/// <summary>Feeds the first count bytes and closes the hash.</summary>
		public static void HashBytesInto(HashAlgorithm algorithm, byte[] data, int count)
		{
			algorithm.TransformFinalBlock(data, 0, count);
		}

		/// <summary>Appends the closed hash's digest.</summary>
		public static void WriteHashResult(HashAlgorithm algorithm, ByteBuffer6 output)
		{
			output.AppendBytes(algorithm.Hash);
		}

		public static HashAlgorithm WrapHashAlgorithm(HashAlgorithm algorithm)
		{
			return algorithm;
		}

		/// <summary>
		/// Appends the sum of the first count bytes modulo 65536, high byte first (the checksum of
		/// secret key material).
		/// </summary>
		public static void WriteRollingChecksum(byte[] data, int count, ByteBuffer6 output)
		{
			int sum = 0;
			for (int index = 0; index < count; index++)
			{
				sum += data[index];
			}
			output.AppendBytes(new byte[] { (byte)(sum >> 8 & 255), (byte)(sum & 255) });
		}

		/// <summary>Appends count random bytes (a session key, a cipher prefix).</summary>
		public static void WriteInt32Value(ByteBuffer6 output, int count)
		{
			output.AppendBytes(CryptoHelpers.CreateRandomBytes(count));
		}

		/// <summary>Appends the low size bytes of value, high byte first.</summary>
		public static void WriteRandomBytes(ByteBuffer6 output, long value, int size)
		{
			byte[] bytes = new byte[size];
			for (int index = size - 1; index >= 0; index--)
			{
				bytes[index] = (byte)(value & 255);
				value >>= 8;
			}
			output.AppendBytes(bytes);
		}

		/// <summary>Reads size bytes from offset as a number, high byte first.</summary>
		public static int ReadBufferChunk(byte[] data, int offset, int size)
		{
			int value = 0;
			for (int index = 0; index < size; index++)
			{
				value = value << 8 | data[offset + index];
			}
			return value;
		}

		/// <summary>Appends the first count bytes as upper-case hex digits.</summary>
		public static void WriteEncodedBlock(byte[] data, int count, ByteBuffer6 output)
		{
			StringBuilder text = new StringBuilder(count * 2);
			for (int index = 0; index < count; index++)
			{
				text.Append(data[index].ToString("X2"));
			}
			output.AppendText(text.ToString());
		}

		/// <summary>Appends count bytes of data from offset as they are.</summary>
		public static void WriteSlice(ByteBuffer6 output, byte[] data, int offset, int count)
		{
			byte[] slice = new byte[count];
			Buffer.BlockCopy(data, offset, slice, 0, count);
			output.AppendBytes(slice);
		}

		public static void WriteStringBytes(ByteBuffer6 output, string text)
		{
			output.AppendBytes(Encoding.UTF8.GetBytes(text));
		}

		/// <summary>
		/// Appends the first count bytes with each line end made CR LF (a bare LF gains a CR).
		/// </summary>
		public static void WriteLinesWithCr(byte[] data, int count, ByteBuffer6 output)
		{
			ByteBuffer6 lines = new ByteBuffer6();
			for (int index = 0; index < count; index++)
			{
				if (data[index] == 10 && (index == 0 || data[index - 1] != 13))
				{
					lines.AppendByte(13);
				}
				lines.AppendByte(data[index]);
			}
			output.AppendBytes(lines.GetBytes());
		}

		/// <summary>
		/// FIPS mode (015's AuthenticatorSettings): algorithms that are not FIPS approved, such as
		/// ElGamal, are refused in it.
		/// </summary>
		public static bool IsEnabled()
		{
			return App.Messaging.AuthenticatorSettings.FipsMode;
		}

		/// <summary>A multiprecision integer: its bit count in two bytes, then its magnitude.</summary>
		public static byte[] ExportAsymmetricKey(BigNumber value)
		{
			byte[] magnitude = value.GetBytes();
			int bits = value.BitLength();
			byte[] result = new byte[magnitude.Length + 2];
			result[0] = (byte)(bits >> 8 & 255);
			result[1] = (byte)(bits & 255);
			Array.Copy(magnitude, 0, result, 2, magnitude.Length);
			return result;
		}

		/// <summary>
		/// Appends an OpenPGP time (seconds since 1970, UTC) as text in the given date format.
		/// </summary>
		public static void WriteTimestampValue(long seconds, string format, ByteBuffer6 output)
		{
			output.AppendText(new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(seconds).ToString(format));
		}

		/// <summary>The time now in seconds since 1970 (UTC), as OpenPGP stamps packets.</summary>
		public static long GetCurrentTimestamp()
		{
			return (DateTime.UtcNow.Ticks - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).Ticks) / TimeSpan.TicksPerSecond;
		}

		public static void CopyBytes(byte[] source, int sourceIndex, byte[] target, int targetIndex, int count)
		{
			Array.Copy(source, sourceIndex, target, targetIndex, count);
		}

		public static int MinInt(int first, int second)
		{
			return Math.Min(first, second);
		}

		public static bool IsNonEmptyString(string text)
		{
			return string.IsNullOrEmpty(text);
		}

		/// <summary>Whether value is among the first count bytes of table.</summary>
		public static bool ContainsByte(byte[] table, int count, byte value)
		{
			for (int index = 0; index < count; index++)
			{
				if (table[index] == value)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>An ASCII byte (top bit clear), as armored text starts.</summary>
		public static bool IsSevenBitByte(byte value)
		{
			return (value & 128) == 0;
		}

		public static bool TestBit(byte value, int bit)
		{
			return (value >> bit & 1) != 0;
		}

		public static bool IsIdentifierChar(char value)
		{
			return char.IsLetterOrDigit(value);
		}

		/// <summary>
		/// Whether a keyring location is a directory to join the two key file names to (or no
		/// location at all), rather than one file (015's PgpHelper.IsRemotePath).
		/// </summary>
		public static bool IsMatchingPattern(string path, string publicFileName, string secretFileName)
		{
			if (path == null || path.Length <= 0)
			{
				return true;
			}
			return IsValidIdentifier(path);
		}

		/// <summary>
		/// The path of a key file: the file name alone without a location, joined to a directory
		/// unless the name is absolute (a leading separator or a drive letter), and the location
		/// itself when it is a file.
		/// </summary>
		public static void WriteNamedValue(string path, string fileName, ByteBuffer6 output)
		{
			if (path == null || path.Length <= 0)
			{
				output.SetText(fileName);
			}
			else if (IsValidIdentifier(path))
			{
				bool absolute = fileName.Length > 0 && (fileName[0] == '\\' || fileName[0] == '/' || fileName.IndexOf(':') == 1);
				if (absolute)
				{
					output.SetText(fileName);
				}
				else
				{
					output.SetText(path);
					if (!path.EndsWith("\\") && !path.EndsWith("/"))
					{
						output.AppendText(FileLocator.Separator());
					}
					output.AppendText(fileName);
				}
			}
			else
			{
				output.SetText(path);
			}
		}

		/// <summary>Whether a file or directory exists at the path.</summary>
		public static bool IsStrictlyValid(string path)
		{
			return new FileLocator(path).HasFile();
		}

		/// <summary>Whether the path is an existing directory.</summary>
		public static bool IsValidIdentifier(string path)
		{
			return new FileLocator(path).Exists();
		}

		/// <summary>
		/// Appends the file's bytes to output; a read error is code 115.
		/// </summary>
		public static void CopyStreamToBuffer(string fileName, ByteBuffer6 output)
		{
			byte[] buffer = new byte[4096];
			try
			{
				using (System.IO.FileStream stream = new System.IO.FileStream(fileName, System.IO.FileMode.Open, System.IO.FileAccess.Read))
				{
					int count;
					while ((count = stream.Read(buffer, 0, buffer.Length)) > 0)
					{
						output.Append(buffer, count);
					}
				}
			}
			catch (System.IO.IOException ex)
			{
				throw new AppException(115, "Read key file error: " + AppException.GetMessage(ex));
			}
		}
	}
}
