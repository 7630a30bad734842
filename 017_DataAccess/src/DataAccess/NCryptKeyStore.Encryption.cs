/*
 * Builds a CBC block cipher transform and a keyed hash from a derived shared secret, opens
 * buffered data by checking a trailing authentication code before decrypting, and signs caller
 * data. InitializeCipher must run before Decrypt, because it sets Padding and CurrentTransform,
 * which Decrypt reads. Decrypt hashes the data part of MacData, compares the result with the
 * trailing bytes through MacMatchesAt, and only then runs the cipher. Encrypt uses none of that
 * cipher state; it signs with Nonce, AssociatedData and initVector.
 */
using Community.CsharpSqlite;
using prirolor;
using nsoftware.IPWorks;
using MelmeTro.core;
using MelmeTro.Formatters;
using System;
using System.Security.Cryptography;
using TDS.Core;

namespace DataAccess
{
	internal sealed partial class NCryptKeyStore : CipherAlgorithmBase2
	{
		//Decrypt the buffered data and check its authentication code
		public byte[] Decrypt()
		{
			if (Padding == null)
			{
				throw new CryptographicException(DaemonDataSourceFactory.ResolveName('T', 4, 1485167136, typeof(NetworkUtilities)));
			}

			// The hash size is reported in bits, so dividing by 8 gives the length in bytes of the
			// code expected at the end of MacData.
			int hashSize = CryptoHelpers.GetHashSize((HashAlgorithm)Padding) / 8;
			if (MacData == null || MacData.Length < hashSize)
			{
				throw new CryptographicException(DaemonDataSourceFactory.ResolveName('¤', 7, 1485167139, typeof(SmimeSession)));
			}

			// MacData is laid out as ciphertext followed by the code. For example, 48 bytes with a
			// 256-bit hash gives hashSize 32 and dataLength 16. Exactly hashSize bytes gives
			// dataLength 0, so no ciphertext is hashed or decrypted.
			int dataLength = MacData.Length - hashSize;
			if (dataLength > 0)
			{
				// Only the ciphertext part goes into the keyed hash. The trailing code is never
				// hashed.
				PushPatternMocker.TransformHashBlock<HashAlgorithm>(Padding, MacData, 0, dataLength, MacData, 0, '\u032A', 788);
			}

			byte[] mac = (byte[])ComputePbkdfBlock(Padding, SessionKey, options.UsePrefix);
			// The code is checked before any decryption, so tampered data is rejected without ever
			// reaching the cipher.
			if (!MacMatchesAt(mac, MacData, dataLength))
			{
				throw new CryptographicException(DaemonDataSourceFactory.ResolveName('Ì', 4, 1485167122, typeof(RsaCrtKeyLoader)));
			}

			// When there is no ciphertext, the result stays EmptyBuffer instead of calling the
			// transform on zero bytes.
			Array plainText = EmptyBuffer;
			if (dataLength > 0)
			{
				try
				{
					plainText = CurrentTransform.TransformFinalBlock(MacData, 0, dataLength);
				}
				catch (Exception ex)
				{
					// Any failure from the transform, such as bad padding, is rethrown as a
					// CryptographicException.
					throw new CryptographicException(FileMakerDataAccess.GetMessage<Exception>(ex, 'Ǥ', 493));
				}
			}
			return plainText as byte[];
		}

		//Compare the expected code with the stored one in time independent of their contents
		internal static bool MacMatchesAt(byte[] expected, byte[] buffer, int offset)
		{
			// This rejects a negative offset or too few bytes after it. For example, 32 expected
			// bytes at offset 16 need a buffer of at least 48 bytes.
			if (offset < 0 || expected.Length > buffer.Length - offset)
			{
				return false;
			}
			// Differences are ORed across every byte, and the loop never exits early. The running
			// time therefore does not show where the first mismatch is.
			int diff = 0;
			for (int i = 0; i < expected.Length; i++)
			{
				diff |= expected[i] ^ buffer[offset + i];
			}
			return diff == 0;
		}

		//Create the cipher transform and the authentication key from the agreed secret
		private void InitializeCipher(byte[] keyData, CipherTransform2 agreementKey, byte[] prefix, bool encrypt)
		{
			HashAlgorithm hash;
			// RoundCount picks the hash used for key derivation. Values 0 to 3 each pick their own
			// hash, and any other value uses the default.
			switch (RoundCount)
			{
				case 0:
					hash = (HashAlgorithm)CryptoHelpers.CreateHash(ReturnValueCommand.DecodeTableEntry(1079448485, 30, 6, 9L));
					break;
				case 1:
					hash = (HashAlgorithm)CryptoHelpers.CreateHash(DaemonDataSourceFactory.ResolveName('4', 4, 1485170890, typeof(Sqlite3.dxFileSize)));
					break;
				case 2:
					hash = (HashAlgorithm)CryptoHelpers.CreateHash(ResponseParser.Encode(4, 333546369, 'N'));
					break;
				case 3:
					hash = (HashAlgorithm)CryptoHelpers.CreateHash(ECertMgr.DecodeString(13, 4, 675225978));
					break;
				default:
					hash = (HashAlgorithm)CryptoHelpers.CreateHash(toitalic.DecodeString(991511227, '|', 1));
					break;
			}

			SymmetricAlgorithm cipher;
			// CipherKind 0 uses one algorithm with a 192-bit key. Otherwise a second algorithm is
			// used, with 128 bits for kind 1, 192 for kind 2 and 256 for any other value. Both use
			// CBC.
			if (options.CipherKind == 0)
			{
				cipher = (SymmetricAlgorithm)CryptoHelpers.CreateSymmetric(DaemonDataSourceFactory.ResolveName('\u0011', 7, 1485173708, typeof(ChunkProcessor)));
				CryptoHelpers.ApplyCipherMode(cipher, CipherMode.CBC);
				CryptoHelpers.ApplyKeySize(cipher, 192);
			}
			else
			{
				cipher = (SymmetricAlgorithm)CryptoHelpers.CreateSymmetric(DaemonDataSourceFactory.ResolveName('é', 7, 1485172980, typeof(ChecksumWriterBase)));
				CryptoHelpers.ApplyCipherMode(cipher, CipherMode.CBC);
				if (options.CipherKind == 1)
				{
					CryptoHelpers.ApplyKeySize(cipher, 128);
				}
				else if (options.CipherKind == 2)
				{
					CryptoHelpers.ApplyKeySize(cipher, 192);
				}
				else
				{
					CryptoHelpers.ApplyKeySize(cipher, 256);
				}
			}

			// FeedbackSize picks the keyed hash stored in Padding, with a default for values above
			// 4.
			switch (FeedbackSize)
			{
				case 0:
					Padding = (SecureKeyedHashBase)CryptoHelpers.CreateKeyedHash(ResponseParser.Encode(4, 333546601, '¯'));
					break;
				case 1:
					Padding = (SecureKeyedHashBase)CryptoHelpers.CreateKeyedHash(DaemonDataSourceFactory.ResolveName('w', 6, 1485167108, typeof(Sqlite3.dxFileControl)));
					break;
				case 2:
					Padding = (SecureKeyedHashBase)CryptoHelpers.CreateKeyedHash(MIMEPart.DecodeString(null, 5, 'ò', 278950127));
					break;
				case 3:
					Padding = (SecureKeyedHashBase)CryptoHelpers.CreateKeyedHash(TDS_Token.DecodeCachedString(typeof(ArithmeticFormula), 3, 1094143404));
					break;
				case 4:
					Padding = (SecureKeyedHashBase)CryptoHelpers.CreateKeyedHash(ConnectionOption.DecodeString(14, 1116062095, 6));
					break;
				default:
					Padding = (SecureKeyedHashBase)CryptoHelpers.CreateKeyedHash(toitalic.DecodeString(991501963, 'M', 6));
					break;
			}

			toupper.InitializeHash<HashAlgorithm>(Padding, 641, 'ʅ');
			// Both sizes are converted from bits to bytes. Together they set how much key material
			// must be derived.
			int macKeySize = CryptoHelpers.GetHashSize((HashAlgorithm)Padding) / 8;
			int keySize = CryptoHelpers.GetKeySizeValue(cipher) / 8;

			byte[] secret = (byte[])DeriveSharedSecret(keyData, agreementKey, isFinalized);
			// With UsePrefix, the prefix bytes are placed before the secret in a new combined
			// array.
			if (options.UsePrefix)
			{
				byte[] combined = new byte[prefix.Length + secret.Length];
				ByteArrayBridge.CopyBlock<Array, Array>(prefix, 0, combined, 0, prefix.Length, 577, 518);
				ByteArrayBridge.CopyBlock<Array, Array>(secret, 0, combined, prefix.Length, secret.Length, 285, 346);
				secret = combined;
			}

			// A single derivation produces both keys. For example, a 32-byte cipher key plus a
			// 32-byte MAC key asks for 64 bytes.
			byte[] keyMaterial = (byte[])DeriveKeyBlocks(secret, Salt, hash, keySize + macKeySize, BufferOffset);
			byte[] key = new byte[keySize];
			byte[] macKey = new byte[macKeySize];
			// IterationCount sets the split order. At 0 the cipher key takes the first keySize
			// bytes and the MAC key follows. Any other value puts the MAC key first.
			if (IterationCount == 0)
			{
				ByteArrayBridge.CopyBlock<Array, Array>(keyMaterial, 0, key, 0, keySize, 543, 600);
				ByteArrayBridge.CopyBlock<Array, Array>(keyMaterial, keySize, macKey, 0, macKeySize, 667, 732);
			}
			else
			{
				ByteArrayBridge.CopyBlock<Array, Array>(keyMaterial, 0, macKey, 0, macKeySize, 115, 52);
				ByteArrayBridge.CopyBlock<Array, Array>(keyMaterial, macKeySize, key, 0, keySize, 414, 473);
			}

			byte[] iv;
			// Without a supplied init vector, a new zero-filled array is used, sized to the
			// cipher's feedback size in bytes.
			if (options.InitVector == null || options.InitVector.Length <= 0)
			{
				iv = new byte[CryptoHelpers.GetFeedbackSize(cipher) / 8];
			}
			else
			{
				iv = options.InitVector;
			}

			CryptoHelpers.ApplyPaddingMode(cipher, padding);
			if (encrypt)
			{
				CurrentTransform = cipher.CreateEncryptor(key, iv);
			}
			else
			{
				CurrentTransform = cipher.CreateDecryptor(key, iv);
			}
			// The MAC key is loaded into the keyed hash last, after the cipher transform has been
			// created.
			Padding.BuildKeyPads(macKey);
		}

		//Sign the data with the stored key pair
		public byte[] Encrypt(byte[] data)
		{
			// Signing is refused when the options are verify-only.
			if (options.IsVerifyOnly)
			{
				throw new CryptographicException(TDS_Token.DecodeCachedString(typeof(KeyedCodecBase), 2, 1094143320));
			}
			// Nonce and AssociatedData must both be present and of equal length. That length then
			// selects the signature size.
			if (Nonce == null || AssociatedData == null || Nonce.Length != AssociatedData.Length)
			{
				throw new CryptographicException(ResponseParser.GetString2(5, 851926322, 'j'));
			}

			byte[] signature;
			// A 32-byte length gives a 64-byte signature. IsOpen, then a non-empty initVector,
			// decide which signing call fills it.
			if (Nonce.Length == 32)
			{
				signature = new byte[64];
				if (IsOpen)
				{
					Ed25519Signer.SignWithContext(data, 0, data.Length, true, initVector, AssociatedData, Nonce, signature);
				}
				else if (initVector != null && initVector.Length != 0)
				{
					Ed25519Signer.SignDetachedCore(data, 0, data.Length, initVector, AssociatedData, Nonce, signature);
				}
				else
				{
					Ed25519Signer.SignDetached(data, 0, data.Length, AssociatedData, Nonce, signature);
				}
			}
			else if (Nonce.Length == 57)
			{
				// A 57-byte length gives a 114-byte signature. Any other length is rejected below.
				signature = new byte[114];
				if (IsOpen)
				{
					Ed25519Signer.SignExtendedWithContext(data, 0, data.Length, true, initVector, AssociatedData, Nonce, signature);
				}
				else
				{
					Ed25519Signer.ComputeChallenge(data, 0, data.Length, initVector, AssociatedData, Nonce, signature);
				}
			}
			else
			{
				throw new CryptographicException(ResponseParser.GetString2(8, 851926335, 'c'));
			}
			return signature;
		}
	}
}
