/*
 * Derives key and IV bytes from a password and salt held as settings. DeriveInto asks DeriveCore
 * for the combined length and splits the result, key first. DeriveCore hands names containing HMAC
 * to Pbkdf2Deriver. For any other name it chains repeated hashes of the previous block, the
 * password and the salt.
 */
using System;

namespace App.Messaging
{
	internal sealed class Pbkdf1Deriver
	{
		private string hashName;

		private string password;

		private byte[] salt;

		private static byte[] Empty = new byte[0];

		public Pbkdf1Deriver()
		{
			hashName = "MD5";
			password = "";
			salt = new byte[0];
		}

		public string GetHashName()
		{
			return hashName;
		}

		public void SetHashName(string value)
		{
			hashName = value;
		}

		public string GetPassword()
		{
			return password;
		}

		public void SetPassword(string value)
		{
			password = value;
		}

		public byte[] GetSalt()
		{
			return salt;
		}

		public void SetSalt(byte[] value)
		{
			salt = value;
		}

		public void DeriveDefault(byte[] key, byte[] iv)
		{
			DeriveInto(1, key, iv, false);
		}

		public void DeriveWithCount(int iterations, byte[] key, byte[] iv)
		{
			DeriveInto(iterations, key, iv, false);
		}

		/// <summary>
		/// Null arrays are skipped. With a 16-byte key and an 8-byte iv, 24 bytes are derived:
		/// bytes 0-15 go to key and 16-23 to iv.
		/// </summary>
		public void DeriveInto(int iterations, byte[] key, byte[] iv, bool passwordFirst)
		{
			int total = 0;
			if (key != null)
			{
				total += key.Length;
			}
			if (iv != null)
			{
				total += iv.Length;
			}
			byte[] pbKeyStore = Pbkdf1Deriver.DeriveCore(iterations, hashName, password, salt, total, passwordFirst);
			int position = 0;
			if (key != null)
			{
				ArrayUtil.Copy(pbKeyStore, position, key, 0, key.Length);
				position += key.Length;
			}
			if (iv != null)
			{
				ArrayUtil.Copy(pbKeyStore, position, iv, 0, iv.Length);
				position += iv.Length;
			}
		}

		public static byte[] ComputeDerived(int iterations, string hashName, string password, byte[] salt, int length)
		{
			return Pbkdf1Deriver.DeriveCore(iterations, hashName, password, salt, length, false);
		}

		public static byte[] DeriveCore(int iterations, string hashName, string password, byte[] salt, int length, bool passwordFirst)
		{
			// Any name containing hmac, in any letter case, is passed to Pbkdf2Deriver, with the
			// key size in bits and the password as Latin-1 bytes.
			if (hashName.ToLower().IndexOf("hmac") >= 0)
			{
				Pbkdf2Deriver deriver = new Pbkdf2Deriver();
				deriver.SetHashName(hashName);
				deriver.SetKeySize(length * 8);
				deriver.SetPassword(TextEncoder.GetLatin1Bytes(password));
				deriver.SetIterationCount(iterations);
				deriver.SetSalt(salt);
				return deriver.GetBytes();
			}
			DigestBase hash = CryptoHelper.CreateHashAlgorithm(hashName);
			byte[] passwordBytes = Pbkdf1Deriver.Empty;
			if (password != null && password.Length > 0)
			{
				passwordBytes = TextEncoder.GetLatin1Bytes(password);
			}
			if (salt == null)
			{
				salt = Pbkdf1Deriver.Empty;
			}
			byte[] result = new byte[length];
			byte[] digest = Pbkdf1Deriver.Empty;
			int i = 0;
			int position = 0;
			// Each block hashes the previous digest (empty at first), the password and the salt;
			// passwordFirst puts the password ahead of the digest. The result is then rehashed
			// iterations - 1 more times, so an iterations value of 1 or less hashes once.
			while (position < length)
			{
				hash.Reset();
				if (!passwordFirst)
				{
					hash.Transform(digest, 0, digest.Length, digest, 0);
				}
				hash.Transform(passwordBytes, 0, passwordBytes.Length, passwordBytes, 0);
				if (passwordFirst)
				{
					hash.Transform(digest, 0, digest.Length, digest, 0);
				}
				hash.ProcessBlock(salt, 0, salt.Length);
				digest = CryptoHelper.GetHash(hash);
				for (int round = 1; round < iterations; round++)
				{
					hash.Reset();
					digest = hash.ComputeHash(digest);
				}
				// Copies digest bytes until the output is full. With a 16-byte digest and length
				// 24, the second block contributes only 8 bytes.
				while (position < length && i < digest.Length)
				{
					result[position++] = digest[i++];
				}
				i = 0;
			}
			return result;
		}
	}
}
