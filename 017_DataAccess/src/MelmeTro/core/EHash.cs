using System;
using System.Security.Cryptography;

namespace MelmeTro.core
{
	/// <summary>
	/// Computes the hash of an input message with the chosen algorithm (0 SHA-1, 2 SHA-256, 3
	/// SHA-384, 4 SHA-512, 6 MD5); with EncodeHash the value is base64 encoded.
	/// </summary>
	internal class EHash
	{
		private int algorithm;
		private byte[] input;
		private bool encodeHash = true;
		private byte[] hashValue;

		public void SetAlgorithm(int value)
		{
			algorithm = value;
		}

		public void SetInputMessage(byte[] data, int offset, int length)
		{
			input = new byte[length];
			Array.Copy(data, offset, input, 0, length);
		}

		public void SetEncodeHash(bool value)
		{
			encodeHash = value;
		}

		public void ComputeHash()
		{
			HashAlgorithm hash;
			switch (algorithm)
			{
				case 0: hash = SHA1.Create(); break;
				case 2: hash = SHA256.Create(); break;
				case 3: hash = SHA384.Create(); break;
				case 4: hash = SHA512.Create(); break;
				case 6: hash = MD5.Create(); break;
				default: throw new MIRORELException("EHash", "Unsupported hash algorithm " + algorithm + ".");
			}
			using (hash)
			{
				hashValue = hash.ComputeHash(input ?? new byte[0]);
			}
			if (encodeHash)
			{
				hashValue = System.Text.Encoding.ASCII.GetBytes(Convert.ToBase64String(hashValue));
			}
		}

		public byte[] GetHashValueB()
		{
			return hashValue;
		}
	}
}
