/*
 * Builds hash inputs from sequence-numbered record data, checks and produces signatures over the
 * two random values plus parameters, and picks or clamps a protocol version from the session's
 * flag checks. All methods share `context`. Its FirstSegment supplies the version used in
 * TransformPayload, and its LastSegment holds the random values and the signing and verifying
 * calls. Version and signature failures write an alert through WriteAlert before throwing
 * AppException.
 */
using System.Security.Cryptography;
using MelmeTro.core;
using MelmeTro.Formatters;

namespace DataAccess
{
	internal sealed partial class HandshakeSession : IStreamCodec
	{
		private byte[] TransformPayload(HashTransform transform, byte[] data, int offset, int length, long sequence, byte contentType)
		{
			// The 13 extra bytes are the header written below: 8 for the sequence, 1 for the
			// content type, 2 for the version and 2 for the length.
			ByteBuffer3 buffer = new ByteBuffer3(13 + length);
			buffer.WriteInt64(sequence);
			buffer.WriteByte(contentType);
			buffer.WriteShort(context.FirstSegment.ProtocolVersion);
			buffer.WriteInt16(length);
			buffer.WriteRange(data, offset, length);
			return (byte[])transform.Inner.ComputeHash(buffer.ToArray());
		}

		private byte[] BuildSignedPayload(HashTransform transform, byte[] data, int offset, int length, long sequence, byte contentType)
		{
			CryptoContext2 crypto = (CryptoContext2)transform.Inner;
			byte[] initVector = (byte[])crypto.GetInitVector();
			byte[] key = (byte[])crypto.GetDefaultKey();
			// The capacity matches the writes below, which include no version field, unlike
			// TransformPayload.
			ByteBuffer3 buffer = new ByteBuffer3(initVector.Length + 8 + 1 + 2 + length + key.Length);
			buffer.WriteBytes(initVector);
			buffer.WriteBytes(key);
			buffer.WriteInt64(sequence);
			buffer.WriteByte(contentType);
			buffer.WriteInt16(length);
			buffer.WriteRange(data, offset, length);
			string algorithm = (string)crypto.GetKeyDescription();
			byte[] innerHash = ComputeHash(algorithm, buffer.ToArray());
			// Second pass: the inner hash is appended after the init vector and the alternate key,
			// then hashed again with the same algorithm.
			byte[] outerInput = (byte[])CipherTables.ConcatThreeBytes(initVector, crypto.GetAltKey(), innerHash);
			return ComputeHash(algorithm, outerInput);
		}

		private static byte[] ComputeHash(string algorithm, byte[] data)
		{
			return (byte[])md5hash.Compute<HashAlgorithm>(ResultListBase.CreateHasher<string>(algorithm, 65, '\u001D'), data, 280, 328);
		}

		private void VerifySignature(byte[] parameters, ByteBuffer3 reader, string algorithm)
		{
			// The input is client random, then server random, then parameters. The signer must use
			// the same order, or verification fails.
			byte[] array = (byte[])CipherTables.ConcatThreeBytes(context.LastSegment.ClientRandom, context.LastSegment.ServerRandom, parameters);
			HashAlgorithm hashAlgorithm = CreateHashAlgorithm(algorithm);
			array = (byte[])md5hash.Compute<HashAlgorithm>(hashAlgorithm, array, 77, 29);
			// The signature has a 16-bit length prefix, so the reader must already sit at that
			// prefix.
			byte[] signature = (byte[])reader.ReadByteArray(reader.ReadInt16());
			if (!context.LastSegment.VerifySignature(array, signature, algorithm))
			{
				WriteAlert(1, 40);
				throw new AppException(276, MIMEPart.DecodeString(null, 1, '\u0002', 278936846));
			}
		}

		private byte[] HashCredentials(byte[] data, string algorithm)
		{
			byte[] array = (byte[])CipherTables.ConcatThreeBytes(context.LastSegment.ClientRandom, context.LastSegment.ServerRandom, data);
			array = (byte[])md5hash.Compute<HashAlgorithm>(CreateHashAlgorithm(algorithm), array, 894, 814);
			return (byte[])context.LastSegment.ExtractSignedPayload(array);
		}

		private byte[] GenerateSalt()
		{
			return (byte[])CryptoHelpers.CreateRandomBytes(32);
		}

		/// <summary>
		/// Zeroes the array in place. An empty array is left unchanged.
		/// </summary>
		private void ClearBuffer(byte[] buffer)
		{
			for (int i = 0; i < buffer.Length; i++)
			{
				buffer[i] = 0;
			}
		}

		private void Dispatch(ChallengeToken token)
		{
			if (context.Header != null)
			{
				context.Header.AddToken(token);
			}
		}

		private ChallengeToken ReadMessage(byte[] data)
		{
			if (context.Header != null)
			{
				return (ChallengeToken)context.Header.FindToken(data);
			}
			return null;
		}

		private short SelectProtocolVersion()
		{
			// Checks run from the highest version down, so the first matching flag group wins. For
			// example, with only verify and session flags set, the result is 770.
			if (HasRetryFlags() || HasTimeoutFlags())
			{
				return 771;
			}
			if (HasVerifyFlags())
			{
				return 770;
			}
			if (HasCipherFlags())
			{
				return 769;
			}
			if (HasSessionFlags())
			{
				return 768;
			}
			throw new AppException(278, ReturnValueCommand.DecodeTableEntry(1079434292, 14, 6, 3L));
		}

		private short ValidateVersion(short version)
		{
			// Versions under 768 are rejected without an alert, while an unsupported 768 further
			// down writes one first.
			if (version < 768)
			{
				throw new AppException(278, nsoftware.IPWorks.ECertMgr.DecodeString(4, 8, 675224410));
			}
			if (version > 771)
			{
				version = 771;
			}
			// Each step lowers the version by one when no flag group for that version or a higher
			// one is set. For example, 775 clamps to 771, and with only cipher flags set it drops
			// to 770, then 769, and stops there.
			if (version > 770 && !HasRetryFlags() && !HasTimeoutFlags())
			{
				version = 770;
			}
			if (version > 769 && !HasVerifyFlags() && !HasRetryFlags() && !HasTimeoutFlags())
			{
				version = 769;
			}
			if (version > 768 && !HasCipherFlags() && !HasVerifyFlags() && !HasRetryFlags() && !HasTimeoutFlags())
			{
				version = 768;
			}
			if (version == 768 && !HasSessionFlags())
			{
				WriteAlert(2, 40);
				throw new AppException(276, ResponseParser.DecodeStringFromTable(1, 851933119, '§'));
			}
			return version;
		}

		internal static bool IsUnusableName(string name)
		{
			// Returns true only when the name is non-null, GetLength is nonzero and the parse
			// throws. Any exception from the parse counts.
			if (name != null && execmodel.ExistsExecutor.GetLength<string>(name, '\u0395', '\u03a1') != 0)
			{
				try
				{
					ForeignKeyCollection.ParseIPAddress<string>(name, 313, 340);
					return false;
				}
				catch
				{
					return true;
				}
			}
			return false;
		}
	}
}
