/*
 * Turns token strings into encrypted text and back, using one of several schemes picked by name.
 * CreateHandler matches an algorithm name against four decoded names in turn and builds the
 * matching subclass from a key string; it returns null when nothing matches. Each subclass derives
 * its key material from that string, works on the string's bytes and returns text (Base64 for the
 * two AES-based ones). Callers create a handler, call Encrypt or Decrypt as often as needed, then
 * Close. Close disposes any cached cipher transforms, which are rebuilt on the next call.
 */
using System;
using DataAccess;
using MelmeTro.core;
using System.IO;
using System.Security.Cryptography;
namespace MelmeTro.core
{
	public abstract class OAuthTokenEncryptor
	{
		public const string PREFIX = "encrypted:";

		public const string ALGORITHM_AES256PK = "AES256PK";

		public const string ALGORITHM_AES256PK_NEW = "AES256PKNEW";

		public const string ALGORITHM_AES256 = "AES256";

		public const string ALGORITHM_PASSWORD = "PASSWORD";

		/// <summary>
		/// Each PREFIX_ constant is PREFIX, then one of the algorithm names above, then a colon, so
		/// a stored value names the scheme that produced it.
		/// </summary>
		public const string PREFIX_AES256PK = "encrypted:AES256PK:";

		public const string PREFIX_AES256PK_NEW = "encrypted:AES256PKNEW:";

		public const string PREFIX_AES256 = "encrypted:AES256:";

		public const string PREFIX_PASSWORD = "encrypted:PASSWORD:";

		/// <summary>
		/// Only Aes256Encryptor uses this field here, to hold its decryptor once it has been built.
		/// </summary>
		internal ICryptoTransform transform;

		public abstract string GetAlgorithm();

		public abstract string Encrypt(string s);

		public abstract string Decrypt(string s);

		public abstract void Close();

		public static OAuthTokenEncryptor CreateHandler(string algorithm, string strKey)
		{
			string text = algorithm;
			// Names are checked in this order and the first match wins, so each name maps to
			// exactly one factory.
			if (SmpSessionTable.KeysEqual<string, string>(text, TDS.Core.TDS_Token.DecodeCachedString(typeof(StringTableAnchor), 1, 1094174935), 'ʅ', '˫'))
			{
				return Aes256Encryptor.Create(strKey);
			}
			if (SmpSessionTable.KeysEqual<string, string>(text, StringResolver.DecodeString(13L, null, 994153159, 3), 'Ǡ', 'Ǝ'))
			{
				return MasterKeyEncryptor.CreateDirect(strKey);
			}
			if (SmpSessionTable.KeysEqual<string, string>(text, ReturnValueCommand.DecodeTableEntry(1079449860, 14, 0, 14L), '¨', 'Æ'))
			{
				return MasterKeyEncryptor.CreateFromEncoded(strKey);
			}
			if (SmpSessionTable.KeysEqual<string, string>(text, MIMEPart.DecodeString(null, 1, '\u0014', 278965956), '˃', 'ʭ'))
			{
				return PasswordEncryptor.Create(strKey);
			}
			return null;
		}

		/// <summary>
		/// Returns an array of exactly keyLength bytes. Extra key bytes are dropped, and short keys
		/// are padded with zeros. For example, a key giving 10 bytes with keyLength 48 yields those
		/// 10 bytes followed by 38 zero bytes.
		/// </summary>
		public static byte[] GetKeyBytes(string strKey, int keyLength)
		{
			byte[] bytes = Utilities.Get8BitBytes(strKey);
			byte[] array = new byte[keyLength];
			int num = default(int);
			if (bytes.Length > keyLength)
			{
				num = keyLength;
			}
			else
			{
				num = bytes.Length;
			}
			TimeHelper.CopyBlock(bytes, 0, array, 0, num);
			return array;
		}

		internal sealed class CipherContext
		{
			internal bool IsOpen;

			internal byte[] Buffer;

			internal CryptoKeyStore Transform;

			internal bool HasPadding;

			internal Certificate Options;

			internal CacheEntry2 Mode;

			internal bool IsReady;

			internal bool IsClosed;

			internal EntryCache2 Header;

			internal byte[] Salt;

			internal byte[] Iv;

			internal BinaryBuffer State;

			internal int Offset;

			internal string Label;

			internal bool HasValue;

			internal int Length;

			internal MelmeTro.core.j2cs.JavaVector FirstList;

			internal MelmeTro.core.j2cs.JavaVector SecondList;

			internal MelmeTro.core.j2cs.JavaVector ThirdList;

			internal MelmeTro.core.j2cs.JavaVector FourthList;

			internal long Position;

			internal IMessageSender Kind;
		}
	}
}
namespace DataAccess
{
	internal sealed class Aes256Encryptor : OAuthTokenEncryptor
	{
		private readonly byte[] key;

		private readonly byte[] iv;

		private readonly SymmetricAlgorithm algorithm;

		private MelmeTro.core.ConnectionPoolOptions.TransformHolder holder = new MelmeTro.core.ConnectionPoolOptions.TransformHolder();

		private Aes256Encryptor(byte[] keyBytes, byte[] ivBytes)
		{
			// Zero padding and CFB mode are passed to the algorithm before any transform is
			// created from it, so they apply to both directions.
			algorithm = CryptoHelper.CreateSymmetricAlgorithm(MelmeTro.Formatters.toitalic.DecodeString(991527725, '\u0080', 4));
			EmptyRowsResultSet.ApplyPadding<SymmetricAlgorithm>(algorithm, PaddingMode.Zeros, 961, 982);
			ScriptLanguageService.ConfigureCipher<SymmetricAlgorithm>(algorithm, CipherMode.CFB, 940, 947);
			key = keyBytes;
			iv = ivBytes;
		}

		public static Aes256Encryptor Create(string strKey)
		{
			// The padded 48 bytes are split into two parts: bytes 0–31 form the key and bytes
			// 32–47 form the IV. A key giving 40 bytes therefore leaves its last 8 IV bytes as
			// zeros.
			byte[] keyBytes = GetKeyBytes(strKey, 48);
			byte[] array = new byte[32];
			byte[] array2 = new byte[16];
			TimeHelper.CopyBlock(keyBytes, 0, array, 0, 32);
			TimeHelper.CopyBlock(keyBytes, 32, array2, 0, 16);
			return new Aes256Encryptor(array, array2);
		}

		public override string GetAlgorithm()
		{
			string text = TDS.Core.TDS_Token.DecodeCachedString(typeof(MelmeTro.FileOps.ListDir), 1, 1094174935);
			return text;
		}

		public override string Encrypt(string s)
		{
			byte[] bytes = Utilities.GetBytes(s, ResponseParser.DecodeStringFromTable(2, 851957642, 'É'));
			// The encryptor is built on first use and cached in holder until Close.
			if (holder.Encryptor == null)
			{
				holder.Encryptor = nsoftware.IPWorksSSH.ESExec.CreateEncryptor<SymmetricAlgorithm>(algorithm, key, iv, 288, 'ľ');
			}
			byte[] bytes2 = TransformBlocks(bytes, holder.Encryptor);
			return Utilities.BASE64Encode(bytes2);
		}

		public override string Decrypt(string s)
		{
			byte[] cipherBytes = Utilities.BASE64DecodeB(s);
			// The decryptor is cached separately in the inherited transform field, so encrypting
			// and decrypting do not share state.
			if (transform == null)
			{
				transform = EncryptorEventHandler.CreateDecryptor<SymmetricAlgorithm>(algorithm, key, iv, 347, 370);
			}
			byte[] bytes = TransformBlocks(cipherBytes, transform);
			return Utilities.GetString(bytes, ResponseParser.DecodeStringFromTable(0, 851957640, 'Ø'));
		}

		public override void Close()
		{
			if (holder.Encryptor != null)
			{
				holder.Encryptor.Dispose();
			}
			if (transform != null)
			{
				transform.Dispose();
				transform = null;
			}
			holder.Encryptor = null;
		}

		/// <summary>
		/// Feeds full 32-byte chunks through TransformBlock while more than 32 bytes remain, then
		/// passes the rest to TransformFinalBlock. The output always has the same length as the
		/// input. For a 70-byte input there are two chunks, which leaves 6 bytes for the final
		/// call. An input of exactly 32 bytes skips the loop and goes through the final call whole.
		/// </summary>
		private byte[] TransformBlocks(byte[] input, ICryptoTransform operation)
		{
			int num = default(int);
			byte[] array = new byte[input.Length];
			int num2 = input.Length;
			int num3 = default(int);
			int num4 = default(int);
			while (num2 > 32)
			{
				num = operation.TransformBlock(input, num3, 32, array, num4);
				num2 -= 32;
				num3 += 32;
				num4 += num;
			}
			byte[] array2 = operation.TransformFinalBlock(input, num3, num2);
			// Only the remaining byte count is copied from the final block, which trims any
			// padding bytes to fit the input-sized array.
			TimeHelper.CopyBlock(array2, 0, array, num4, num2);
			return array;
		}
	}
	internal sealed class MasterKeyEncryptor : OAuthTokenEncryptor
	{
		private nsoftware.IPWorksEncrypt.DefaultERC4Events.EncryptionState state = new nsoftware.IPWorksEncrypt.DefaultERC4Events.EncryptionState();

		/// <summary>
		/// The flag passed as handleOldEncrypt is stored in state.IsReady and only decides which
		/// name GetAlgorithm reports. Encrypt and Decrypt behave the same either way.
		/// </summary>
		private MasterKeyEncryptor(byte[] keyBytes, bool handleOldEncrypt)
		{
			state.MasterKeyEncryption = new AES256MasterKeyEncryption();
			state.KeyData = keyBytes;
			state.IsReady = handleOldEncrypt;
		}

		public static MasterKeyEncryptor CreateDirect(string strKey)
		{
			// Uses only the first 32 of the 48 padded key bytes.
			byte[] keyBytes = GetKeyBytes(strKey, 48);
			byte[] array = new byte[32];
			TimeHelper.CopyBlock(keyBytes, 0, array, 0, 32);
			return new MasterKeyEncryptor(array, false);
		}

		/// <summary>
		/// Tries the key as Base64 first and uses its first 32 decoded bytes. If decoding throws or
		/// gives fewer than 32 bytes, it falls back to CreateDirect on the raw string, and then
		/// IsReady is false.
		/// </summary>
		public static MasterKeyEncryptor CreateFromEncoded(string strKey)
		{
			try
			{
				byte[] decoded = Utilities.BASE64DecodeB(strKey);
				if (decoded != null && decoded.Length >= 32)
				{
					byte[] array = new byte[32];
					TimeHelper.CopyBlock(decoded, 0, array, 0, 32);
					return new MasterKeyEncryptor(array, true);
				}
			}
			catch (Exception)
			{
			}
			return CreateDirect(strKey);
		}

		public override string GetAlgorithm()
		{
			return state.IsReady ? ReturnValueCommand.DecodeTableEntry(1079449863, 9, 3, 1L) : StringResolver.DecodeString(12L, null, 994153152, 4);
		}

		public override string Encrypt(string s)
		{
			byte[] bytes = Utilities.GetBytes(s, ResponseParser.DecodeStringFromTable(4, 851957644, '\u0013'));
			// The master-key encryption receives the stored 32-byte key on every call, and nothing
			// is cached, which is why Close has nothing to release.
			byte[] value = state.MasterKeyEncryption.Encrypt(state.KeyData, bytes);
			return Utilities.BASE64Encode(value);
		}

		public override string Decrypt(string s)
		{
			byte[] cipherBytes = Utilities.BASE64DecodeB(s);
			return Utilities.GetString(state.MasterKeyEncryption.Decrypt(state.KeyData, cipherBytes), ResponseParser.DecodeStringFromTable(0, 851957640, 'd'));
		}

		public override void Close()
		{
		}

		/// <summary>
		/// Calls NextResult until the counter equals (first ^ second) - 96 and returns the last
		/// result. It returns false if no call is made. For example, if first ^ second is 97,
		/// NextResult is called once.
		/// </summary>
		internal static bool AdvanceResult<T0>(T0 reader, short first, short second) where T0 : System.Data.Common.DbDataReader
		{
			bool result = false;
			for (int i = 0; ((first ^ second) - 96 ^ i) != 0; i++)
			{
				result = reader.NextResult();
			}
			return result;
		}

		internal sealed class ConfigEntry
		{
			internal string Value;

			internal TraceDaemonLogger Source;
		}

		internal sealed class SessionOptions
		{
			internal int RetryCount;

			internal ByteStream Filter;

			internal string Host;

			internal string User;

			internal bool UseSsl;

			internal long Timeout;

			internal string Database;

			internal long MaxSize;

			internal bool Pooling;

			internal bool Verbose;

			internal int MinPool;

			internal int MaxPool;

			internal bool Trace;
		}
	}
	internal sealed class PasswordEncryptor : OAuthTokenEncryptor
	{
		/// <summary>
		/// The key string is kept as given and used as the password on every call.
		/// </summary>
		private readonly string password;

		public PasswordEncryptor(string password)
		{
			this.password = password;
		}

		public static PasswordEncryptor Create(string strKey)
		{
			return new PasswordEncryptor(strKey);
		}

		public override string GetAlgorithm()
		{
			return MIMEPart.DecodeString(null, 5, '±', 278965952);
		}

		public override string Encrypt(string s)
		{
			// The string returned by CryptoUtils.PasswordEncrypt is passed back unchanged, with no
			// Base64 step in this class.
			return CryptoUtils.PasswordEncrypt(password, Utilities.GetBytes(s));
		}

		public override string Decrypt(string s)
		{
			return Utilities.GetString(CryptoUtils.PasswordDecrypt(password, s));
		}

		public override void Close()
		{
		}
	}
}
