/*
 * Holds the hash name, password and salt for a derivation. The key, IV and MAC variants differ
 * only in the diversifier, a 64-byte block filled with 1, 2 or 3, which is passed to Derive with
 * the iteration count and size. GetPasswordBytes supplies the password encoding.
 */
using System;

namespace App.Messaging
{
	internal sealed partial class Pkcs12KeyDerivation2
	{
		private const int BlockLength = 64;

		private string hashName;

		private string password;

		private byte[] salt;

		public Pkcs12KeyDerivation2()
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

		public byte[] DeriveKey(int iterations, int size)
		{
			byte[] diversifier = new byte[BlockLength];
			for (int i = 0; i < BlockLength; i++)
			{
				diversifier[i] = 1;
			}
			return Derive(iterations, diversifier, size);
		}

		public byte[] DeriveIV(int iterations, int size)
		{
			byte[] diversifier = new byte[BlockLength];
			for (int i = 0; i < BlockLength; i++)
			{
				diversifier[i] = 2;
			}
			return Derive(iterations, diversifier, size);
		}

		public byte[] DeriveMac(int iterations, int size)
		{
			byte[] diversifier = new byte[BlockLength];
			for (int i = 0; i < BlockLength; i++)
			{
				diversifier[i] = 3;
			}
			return Derive(iterations, diversifier, size);
		}

		private byte[] GetPasswordBytes()
		{
			if (password.Equals(""))
			{
				return ArchiveConstants.EmptyBytes;
			}
			// UTF-16 big-endian with room for two trailing zero bytes, so "ab" becomes 00 61 00 62
			// 00 00. An empty password returns ArchiveConstants.EmptyBytes instead, with no
			// trailing zeros added.
			byte[] passwordBytes = new byte[(password.Length + 1) * 2];
			System.Text.Encoding.BigEndianUnicode.GetBytes(password, 0, password.Length, passwordBytes, 0);
			return passwordBytes;
		}
	}
}
