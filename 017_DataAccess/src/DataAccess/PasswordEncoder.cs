/*
 * Derives key and IV bytes from a string, a salt string and extra bytes, either through
 * Pbkdf2Deriver or through an iterated hash chain. Callers set the values with the setters, then
 * call Encode or EncodeSegments with the arrays to fill. One derived buffer is sized to both
 * arrays and split between them, key first.
 */
using System;


using System.Security.Cryptography;


namespace DataAccess;

internal sealed class PasswordEncoder
{
	private static byte[] EmptyBytes;

	private string algorithm;

	/// <summary>
	/// Label holds the salt string, and Payload holds the extra bytes fed into each hash block.
	/// </summary>
	private LayeredDataModel.Slot settings;

	public void SetPassword(string value)
	{
		algorithm = value;
	}

	public void SetSalt(string value)
	{
		settings.Label = value as string;
	}

	public void SetInitVector(byte[] value)
	{
		settings.Payload = value as byte[];
	}

	public void Encode(int iterations, byte[] key, byte[] iv)
	{
		EncodeSegments(iterations, key, iv, false);
	}

	public void EncodeSegments(int iterations, byte[] key, byte[] iv, bool saltFirst)
	{
		int length = 0;
		if (key != null)
		{
			length += key.Length;
		}
		if (iv != null)
		{
			length += iv.Length;
		}
		// Example: a 32-byte key and a 16-byte iv ask for 48 bytes, so the key takes bytes 0–31
		// and the iv takes bytes 32–47. A null array is skipped and uses no bytes.
		byte[] derived = DeriveKey(iterations, algorithm, settings.Label, settings.Payload, length, saltFirst);
		int offset = 0;
		if (key != null)
		{
			ByteArrayBridge.CopyBytes<Array, Array>(derived, offset, key, 0, key.Length, 500, 435);
			offset += key.Length;
		}
		if (iv != null)
		{
			ByteArrayBridge.CopyBytes<Array, Array>(derived, offset, iv, 0, iv.Length, 123, 60);
			offset += iv.Length;
		}
	}

	public static byte[] DeriveKey(int iterations, string algorithm, string salt, byte[] initVector, int length, bool saltFirst)
	{
		// The Pbkdf2Deriver branch is taken when the normalized algorithm string contains a
		// table-decoded sequence. Otherwise the same string names the hash algorithm to create.
		bool notPbkdf2 = IndexEncoder.IndexOfSequence<string, string>(StringConverter2.Normalize<string>(algorithm, 'ɹ', 'ɣ'), ResponseParser.DecodeStringFromTable(3, 851926045, '\0'), 287, 256) < 0;
		if (!notPbkdf2)
		{
			Pbkdf2Deriver deriver = new Pbkdf2Deriver();
			deriver.SetPassword(algorithm);
			deriver.SetKeyLength(length * 8);
			deriver.SetSalt(StringDecoder.GetBytes(salt));
			deriver.SetIterations(iterations);
			deriver.SetOutput(initVector);
			return deriver.ComputeKey() as byte[];
		}

		HashAlgorithm hashAlgorithm = (HashAlgorithm)CryptoHelpers.CreateHash(algorithm);
		// A null or empty salt adds no bytes to the hash.
		byte[] saltBytes = EmptyBytes;
		if (salt != null && execmodel.ExistsExecutor.GetLength<string>(salt, 'Ė', 'Ģ') > 0)
		{
			saltBytes = StringDecoder.GetBytes(salt);
		}
		if (initVector == null)
		{
			initVector = EmptyBytes;
		}

		byte[] result = new byte[length];
		byte[] digest = EmptyBytes;
		int written = 0;
		// Each pass hashes the previous digest and the salt, in the order saltFirst sets, then
		// initVector. It rehashes the result iterations minus one more times and appends digest
		// bytes until length is filled. With a 20-byte digest, 48 bytes take three passes, and the
		// last pass uses 8 bytes.
		while (written < length)
		{
			MelmeTro.Formatters.toupper.Initialize<HashAlgorithm>(hashAlgorithm, 73, 'M');
			if (saltFirst)
			{
				PushPatternMocker.TransformHashBlock<HashAlgorithm>(hashAlgorithm, saltBytes, 0, saltBytes.Length, saltBytes, 0, '\u009A', 164);
				PushPatternMocker.TransformHashBlock<HashAlgorithm>(hashAlgorithm, digest, 0, digest.Length, digest, 0, '\u02A8', 662);
			}
			else
			{
				PushPatternMocker.TransformHashBlock<HashAlgorithm>(hashAlgorithm, digest, 0, digest.Length, digest, 0, '\u031D', 803);
				PushPatternMocker.TransformHashBlock<HashAlgorithm>(hashAlgorithm, saltBytes, 0, saltBytes.Length, saltBytes, 0, '\u009A', 164);
			}
			execmodel.VariableRange.ComputeHashBytes<HashAlgorithm>(hashAlgorithm, initVector, 0, initVector.Length, 1005, 1010);
			digest = CryptoHelpers.ComputeHashBytes(hashAlgorithm);
			// When iterations is one or less, each pass keeps its single hash.
			for (int round = 1; round < iterations; round++)
			{
				MelmeTro.Formatters.toupper.Initialize<HashAlgorithm>(hashAlgorithm, 701, '\u02B9');
				digest = MelmeTro.Formatters.md5hash.ComputeHash<HashAlgorithm>(hashAlgorithm, digest, 671, 719);
			}
			int read = 0;
			while (written < length && read < digest.Length)
			{
				result[written++] = digest[read++];
			}
		}
		return result;
	}

	static PasswordEncoder()
	{
		QueryNormalizer2.RegisterResourceResolver();
		EmptyBytes = new byte[0];
	}

	public PasswordEncoder()
	{
		// The defaults come from decoded tables, and Payload starts empty rather than null.
		algorithm = ReturnValueCommand.DecodeTableEntry(1079458863, 12, 2, 7L);
		settings.Label = (string)ResponseParser.DecodeStringAlternate(6, 333513044, 'J');
		settings.Payload = new byte[0] as byte[];
	}
}
