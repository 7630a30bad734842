/*
 * Performs raw RSA exponentiation with PKCS #1 v1.5 block formatting. EncryptCore builds a type 1
 * block (0xFF filler, when signing) or a type 2 block (random filler) and exponentiates it.
 * DecryptCore exponentiates its input and strips that padding. Both derive the key length in bytes
 * from the modulus bit length.
 */
using System.Security.Cryptography;

namespace App.Messaging
{
	internal sealed class RsaPkcs1
	{
		public static byte[] DecryptWithPublicKey(byte[] data, byte[] modulus, byte[] exponent)
		{
			return RsaPkcs1.DecryptCore(data, new BigNumber2(1, modulus), new BigNumber2(1, exponent));
		}

		public static byte[] EncryptWithPrivateKey(byte[] data, byte[] modulus, byte[] exponent, bool signing)
		{
			return RsaPkcs1.EncryptCore(data, new BigNumber2(1, modulus), new BigNumber2(1, exponent), signing);
		}

		private static byte[] DecryptCore(byte[] data, BigNumber2 modulus, BigNumber2 exponent)
		{
			// A 2048-bit modulus gives (2048 + 7) / 8 = 256 bytes, and so does a 2047-bit one.
			int keyLength = (modulus.BitLength() + 7) / 8;
			BigNumber2 input = new BigNumber2(1, data);
			if (input.CompareTo(modulus) != -1)
			{
				throw new CodedException(220, "RSA Error: Encrypted data is greater than modulus.");
			}
			byte[] block = input.ModPow(exponent, modulus).ToUnsignedByteArray();
			// A well-formed block 00 BT padding 00 data loses its leading zero in
			// ToUnsignedByteArray, which leaves keyLength - 1 bytes. Other lengths skip padding
			// removal: results longer than keyLength - 11 throw, and shorter ones are returned as
			// they are.
			if (block.Length != keyLength - 1)
			{
				if (block.Length > keyLength - 11)
				{
					string message = "RSA Error: Inadequate amount of padding in encrypted message.";
					if (block[0] > 2)
					{
						message = "RSA Error: cipher text may not have been created using the public key corresponding to the specified private key data.";
					}
					throw new CodedException(220, message);
				}
				return block;
			}
			else
			{
				if (block[0] > 2)
				{
					throw new CodedException(220, "RSA Error: Incorrect encryption-block formatting.");
				}
				int separator;
				for (separator = 1; separator < block.Length && block[separator] != 0; separator++)
				{
				}
				// A separator below 9 means there are fewer than 8 padding bytes at indices 1 to
				// 8.
				if (separator < 9)
				{
					throw new CodedException(220, "RSA Error: Inadequate amount of padding in encrypted message.");
				}
				if (separator == block.Length)
				{
					throw new CodedException(220, "RSA Error: No delimiter between padding and encrypted data found.");
				}
				// A 255-byte block whose zero is at 220 yields 255 - 220 - 1 = 34 data bytes.
				byte[] output = new byte[block.Length - separator - 1];
				ArrayUtil.Copy(block, separator + 1, output, 0, output.Length);
				return output;
			}
		}

		private static byte[] EncryptCore(byte[] data, BigNumber2 modulus, BigNumber2 exponent, bool signing)
		{
			int keyLength = (modulus.BitLength() + 7) / 8;
			// Three bytes go to 00, the block type and the separator, and at least 8 go to
			// padding, so a 256-byte key takes at most 245 data bytes.
			int paddingLength = keyLength - 3 - data.Length;
			if (paddingLength < 8)
			{
				throw new CodedException(220, "Cannot apply RSA encryption: data is too long.");
			}
			byte[] block = new byte[keyLength];
			block[0] = 0;
			if (signing)
			{
				block[1] = 1;
				for (int i = 0; i < paddingLength; i++)
				{
					block[2 + i] = byte.MaxValue;
				}
			}
			else
			{
				block[1] = 2;
				RandomFiller random = new RandomFiller();
				for (int i = 0; i < paddingLength; i++)
				{
					// Padding bytes must be nonzero because DecryptCore stops at the first zero;
					// the +1 stops a zero result from NextInt from becoming a zero byte.
					block[2 + i] = (byte)(random.NextInt(255) + 1);
				}
			}
			block[2 + paddingLength] = 0;
			ArrayUtil.Copy(data, 0, block, 3 + paddingLength, data.Length);
			BigNumber2 input = new BigNumber2(1, block);
			byte[] result = input.ModPow(exponent, modulus).ToUnsignedByteArray();
			// The output is made exactly keyLength bytes long: an extra leading zero is dropped,
			// and a shorter value is left-padded with zeros.
			if (result.Length == keyLength + 1)
			{
				if (result[0] == 0)
				{
					byte[] trimmed = new byte[result.Length - 1];
					ArrayUtil.Copy(result, 1, trimmed, 0, trimmed.Length);
					result = trimmed;
				}
			}
			else if (result.Length < keyLength)
			{
				byte[] padded = new byte[keyLength];
				for (int i = 0; i < keyLength - result.Length; i++)
				{
					padded[i] = 0;
				}
				ArrayUtil.Copy(result, 0, padded, keyLength - result.Length, result.Length);
				result = padded;
			}
			else if (result.Length > keyLength)
			{
				throw new CodedException(220, "Length mismatch!");
			}
			return result;
		}
	}
}
