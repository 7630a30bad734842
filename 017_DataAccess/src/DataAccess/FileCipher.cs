/*
 * Decrypts buffers with a symmetric algorithm created from a decoded name, and guards a file
 * existence check and a parameter source-version setter behind key and salt checks.
 */
using System;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Security.Cryptography;

namespace DataAccess
{
	internal sealed class FileCipher
	{
		public FileCipher()
		{
		}

		static FileCipher()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}

		public static byte[] DecryptWithTransform(byte[] data, byte[] key, byte[] iv)
		{
			SymmetricAlgorithm algorithm = (SymmetricAlgorithm)CryptoHelper.CreateSymmetricAlgorithm(StringResolver.DecodeString(5L, null, 994136102, 2));
			algorithm.Padding = PaddingMode.PKCS7;
			// The decryptor is given a copy of the IV rather than the caller's array.
			byte[] ivCopy = new byte[iv.Length];
			Array.Copy(iv, 0, ivCopy, 0, iv.Length);
			ICryptoTransform cryptoTransform = algorithm.CreateDecryptor(key, ivCopy);
			return cryptoTransform.TransformFinalBlock(data, 0, data.Length);
		}

		internal static bool FileExists<T0>(T0 info, char key, short salt) where T0 : FileSystemInfo
		{
			// Exists is read only when key XOR salt is 22; any other pair reports true without
			// touching the file system.
			if ((key ^ salt) - 22 == 0)
			{
				return info.Exists;
			}
			return true;
		}

		internal static void SetSourceVersion<T0>(T0 parameter, DataRowVersion version, short salt, char key) where T0 : DbParameter
		{
			// SourceVersion is set only when key XOR salt is 17; any other pair leaves the
			// parameter unchanged.
			if ((key ^ salt) - 17 == 0)
			{
				parameter.SourceVersion = version;
			}
		}
	}
}
