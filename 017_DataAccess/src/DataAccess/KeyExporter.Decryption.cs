/*
 * Decrypts byte payloads with a symmetric cipher chosen by algorithm name, deriving the key
 * through PasswordEncoder from a salt, an optional password, an iteration-style count and at most
 * eight bytes of the initialization vector. DecryptPayload and DecryptChunk are thin wrappers that
 * supply defaults to the two workers, DecryptData and DecryptBlock. Both workers map a name to a
 * 16-, 24- or 32-byte key, but they differ in padding, IV handling and locking. DecryptEnvelope
 * feeds DecryptChunk's output into StringDecoder.DecryptStream. Failures when creating the cipher
 * or transforming the data surface as AppException with code 271.
 */
using System;
using System.Security.Cryptography;

namespace DataAccess
{
	internal sealed partial class KeyExporter
	{
		public static byte[] Unpack(byte[] data)
		{
			// Data made only of ASCII bytes is returned untouched; any other data is first run
			// through ApplyCipherBytes with mode 1, so callers can pass either form.
			if (!StringDecoder.IsAscii(data))
			{
				data = StringDecoder.ApplyCipherBytes(1, data);
			}
			return data;
		}

		public static byte[] DecryptPayload(byte[] data, string salt, string algorithm, byte[] initVector, bool useEmptyIv)
		{
			// Calls DecryptData with no password, a count of 0 and no explicit IV, so only the
			// salt and initVector shape the key.
			return DecryptData(data, salt, algorithm, initVector, useEmptyIv, null, 0, null);
		}

		public static byte[] DecryptData(byte[] data, string salt, string algorithm, byte[] initVector, bool useEmptyIv, string password, int count, byte[] explicitIv)
		{
			// A null algorithm, or one that matches this name case-insensitively, returns the
			// input unchanged without creating a cipher.
			if (algorithm == null || StringDecoder.EqualsIgnoreCase(algorithm, ResponseParser.DecodeStringFromTable(6, 851951742, 'ë')))
			{
				return data;
			}
			SymmetricAlgorithm cipher = null;
			byte[] emptyIv = null;
			string algorithmName;
			int keyLength;
			// Any of three accepted names selects the branch with the 24-byte key; the other
			// branches take 16 and 32 bytes.
			if (SmpSessionTable.KeysEqual<string, string>(algorithm, StringResolver.DecodeString(9L, null, 994137807, 8), '®', 'À')
				|| SmpSessionTable.KeysEqual<string, string>(algorithm, MelmeTro.Formatters.toitalic.Ⴃ(991517341, 'î', 7), 'κ', 'ϔ')
				|| SmpSessionTable.KeysEqual<string, string>(algorithm, TDS.Core.TDS_Token.DecodeCachedString(typeof(MelmeTro.core.TDSSqlModifier), 7, 1094134500), 'ʮ', 'ˀ'))
			{
				algorithmName = StringResolver.DecodeString(6L, null, 994136108, 8);
				keyLength = 24;
			}
			else if (StringDecoder.EqualsIgnoreCase(algorithm, MelmeTro.Formatters.toitalic.Ⴃ(991517331, 'ô', 4)))
			{
				algorithmName = MelmeTro.Formatters.toitalic.Ⴃ(991527713, '0', 8);
				keyLength = 16;
			}
			else if (StringDecoder.EqualsIgnoreCase(algorithm, DaemonDataSourceFactory.ResolveName('X', 0, 1485164608, typeof(EvdeFen.Sql.SqlKillStatement))))
			{
				algorithmName = MelmeTro.Formatters.toitalic.Ⴃ(991527720, 'ö', 1);
				keyLength = 32;
			}
			else
			{
				// An unrecognized name fails before any cipher work, with a message built around
				// the rejected name.
				string message = (string)ConditionNormalizer2.ConcatOrReplace<string, string, string>(ResponseParser.DecodeStringAlternate(7, 333547634, '+'), algorithm, TDS.Core.TDS_Token.DecodeCachedString(typeof(BlockDecryptor64), 7, 1094186474), 'œ', 313);
				throw new AppException(271, message);
			}
			// The key buffer is sized by the chosen branch and filled later by EncodeSegments.
			byte[] key = new byte[keyLength];
			if (useEmptyIv)
			{
				// When useEmptyIv is set, this fresh 8-byte array becomes the IV in place of
				// initVector, unless explicitIv is supplied.
				emptyIv = new byte[8];
			}
			try
			{
				// The as-cast yields null if the created object is not a SymmetricAlgorithm.
				cipher = CryptoHelpers.CreateSymmetric(algorithmName) as SymmetricAlgorithm;
			}
			catch (Exception ex)
			{
				throw new AppException(271, AppException.GetMessage(ex));
			}
			// CFB is used when the name matches this second check; otherwise CBC is used.
			CryptoHelpers.ApplyCipherMode(cipher, StringMatcher3.Matches<string, string>(algorithm, DaemonDataSourceFactory.ResolveName('\u001D', 4, 1485168958, typeof(TypeMarkerThree)), '̒', 'ͳ') ? CipherMode.CFB : CipherMode.CBC);
			// With no padding, the decrypted bytes come back at full block length and nothing is
			// stripped from the end.
			CryptoHelpers.ApplyPaddingMode(cipher, PaddingMode.None);
			try
			{
				PasswordEncoder encoder = new PasswordEncoder();
				if (password != null)
				{
					encoder.SetPassword(password);
				}
				encoder.SetSalt(salt);
				// Only the first 8 bytes of a longer IV reach key derivation. For a 16-byte IV,
				// bytes 0–7 are used here, while the full 16 bytes still go to the decryptor.
				if (initVector == null || initVector.Length <= 8)
				{
					encoder.SetInitVector(initVector);
				}
				else
				{
					encoder.SetInitVector(StringDecoder.SliceBytes(initVector, 0, 8));
				}
				encoder.EncodeSegments(count, key, null, useEmptyIv);
				byte[] iv = useEmptyIv ? emptyIv : initVector;
				// A non-empty explicitIv overrides both initVector and the 8-byte array.
				if (explicitIv != null && explicitIv.Length > 0)
				{
					iv = explicitIv;
				}
				// Creating and running the decryptor happen under syncRoot in this method only;
				// DecryptBlock does no locking.
				lock (syncRoot)
				{
					ICryptoTransform decryptor = (ICryptoTransform)EncryptorEventHandler.CreateDecryptor<SymmetricAlgorithm>(cipher, key, iv, 72, 97);
					data = decryptor.TransformFinalBlock(data, 0, data.Length);
				}
			}
			catch (Exception ex)
			{
				string message = MelmeTro.Formatters.toitalic.Ⴃ(991517346, 'Ü', 7) + AppException.GetMessage(ex) + MelmeTro.core.MIMEPart.Ⴃ(null, 4, '\u001B', 278967178);
				// The original exception is kept as the inner exception, unlike in DecryptBlock.
				throw new AppException(ex, 271, message);
			}
			return data;
		}

		public static byte[] DecryptChunk(byte[] data, string salt, byte[] initVector)
		{
			// Fixes the algorithm name, with no password, a count of 0 and no explicit IV.
			return DecryptBlock(data, salt, ResponseParser.DecodeStringAlternate(5, 333513047, '\u0088'), initVector, null, 0, null);
		}

		public static byte[] DecryptBlock(byte[] data, string salt, string algorithm, byte[] initVector, string password, int count, byte[] explicitIv)
		{
			SymmetricAlgorithm cipher = null;
			string algorithmName;
			int keyLength;
			if (StringDecoder.IsNullOrEmpty(algorithm)
				|| SmpSessionTable.KeysEqual<string, string>(algorithm, StringResolver.DecodeString(10L, null, 994137797, 2), 'Å', '«')
				|| SmpSessionTable.KeysEqual<string, string>(algorithm, MelmeTro.Formatters.toitalic.Ⴃ(991517330, '\u001A', 8), 'ŀ', 'Į')
				|| SmpSessionTable.KeysEqual<string, string>(algorithm, TDS.Core.TDS_Token.DecodeCachedString(typeof(ArgumentPassThroughFunction), 1, 1094134498), 'ȹ', 'ɗ'))
			{
				algorithmName = StringResolver.DecodeString(8L, null, 994136108, 8);
				keyLength = 24;
			}
			else if (StringDecoder.EqualsIgnoreCase(algorithm, MelmeTro.Formatters.toitalic.Ⴃ(991517332, 'B', 3)))
			{
				algorithmName = MelmeTro.Formatters.toitalic.Ⴃ(991527713, '\u009B', 8);
				keyLength = 16;
			}
			else if (StringDecoder.EqualsIgnoreCase(algorithm, DaemonDataSourceFactory.ResolveName('\u001C', 6, 1485164614, typeof(NextMonthRange))))
			{
				algorithmName = MelmeTro.Formatters.toitalic.Ⴃ(991527723, 't', 2);
				keyLength = 32;
			}
			else
			{
				string message = (string)ConditionNormalizer2.ConcatOrReplace<string, string, string>(ResponseParser.DecodeStringAlternate(3, 333547638, 'É'), algorithm, TDS.Core.TDS_Token.DecodeCachedString(typeof(TypeMarkerFour), 7, 1094186474), 'ɟ', 565);
				throw new AppException(271, message);
			}
			byte[] key = new byte[keyLength];
			try
			{
				cipher = CryptoHelpers.CreateSymmetric(algorithmName) as SymmetricAlgorithm;
			}
			catch (Exception ex)
			{
				throw new AppException(271, AppException.GetMessage(ex));
			}
			CryptoHelpers.ApplyCipherMode(cipher, StringMatcher3.Matches<string, string>(algorithm, DaemonDataSourceFactory.ResolveName('s', 7, 1485168957, typeof(Community.CsharpSqlite.Sqlite3.Walker)), '˰', 'ʑ') ? CipherMode.CFB : CipherMode.CBC);
			// With PKCS7, the padding bytes are removed from the result, so the output can be
			// shorter than the input.
			CryptoHelpers.ApplyPaddingMode(cipher, PaddingMode.PKCS7);
			try
			{
				PasswordEncoder encoder = new PasswordEncoder();
				if (password != null)
				{
					encoder.SetPassword(password);
				}
				encoder.SetSalt(salt);
				if (initVector == null || initVector.Length <= 8)
				{
					encoder.SetInitVector(initVector);
				}
				else
				{
					encoder.SetInitVector(StringDecoder.SliceBytes(initVector, 0, 8));
				}
				// useEmptyIv is always false here, so the IV is initVector unless explicitIv
				// replaces it.
				encoder.EncodeSegments(count, key, null, false);
				byte[] iv = initVector;
				if (explicitIv != null && explicitIv.Length > 0)
				{
					iv = explicitIv;
				}
				ICryptoTransform decryptor = (ICryptoTransform)nsoftware.IPWorksSSH.ESExec.CreateEncryptor<SymmetricAlgorithm>(cipher, key, iv, 898, 'Μ');
				data = decryptor.TransformFinalBlock(data, 0, data.Length);
			}
			catch (Exception ex)
			{
				string message = MelmeTro.Formatters.toitalic.Ⴃ(991498710, '×', 4) + AppException.GetMessage(ex) + MelmeTro.core.MIMEPart.Ⴃ(null, 0, 'û', 278967182);
				// Only the message is carried over; the caught exception is not attached.
				throw new AppException(271, message);
			}
			return data;
		}

		public static byte[] DecryptEnvelope(byte[] data, string key, string salt)
		{
			// Eight random bytes serve both as the IV for DecryptChunk and, once encoded, as part
			// of the header string handed to DecryptStream.
			byte[] initVector = CryptoHelpers.CreateRandomBytes(8) as byte[];
			byte[] decrypted = DecryptChunk(data, salt, initVector);
			string header = (string)ConditionNormalizer2.ConcatOrReplace<string, string, string>(StringResolver.DecodeString(13L, null, 994089272, 1), StringDecoder.DecodeAll(StringDecoder.EncryptBytesFlag(8, initVector, true)), ReturnValueCommand.DecodeTableEntry(1079440682, 30, 7, 9L), 'į', 325);
			// The as-cast returns null when DecryptStream does not produce a byte array.
			return StringDecoder.DecryptStream(decrypted, key, 5, 64, header) as byte[];
		}
	}
}
