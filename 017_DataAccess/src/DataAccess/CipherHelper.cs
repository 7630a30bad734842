namespace DataAccess
{
	/// <summary>
	/// The Blowfish block functions the 017 transforms and bcrypt_pbkdf call (015's
	/// BlowfishAlgorithm2's): ExpandKey sets up the P-array and S-boxes from a key, EncryptBlock
	/// and DecryptBlock encrypt and decrypt an 8-byte block in place, CombineDigest is the bcrypt
	/// hash of a password hash and a salt hash into 32 bytes.
	/// </summary>
	internal static class CipherHelper
	{
		internal static void ExpandKey(byte[] key, uint[] p, uint[] s1, uint[] s2, uint[] s3, uint[] s4)
		{
			App.Messaging.BlowfishAlgorithm2.ExpandKey(key, p, s1, s2, s3, s4);
		}

		internal static void EncryptBlock(byte[] block, uint[] p, uint[] s1, uint[] s2, uint[] s3, uint[] s4)
		{
			App.Messaging.BlowfishAlgorithm2.EncryptBlock(block, p, s1, s2, s3, s4);
		}

		internal static void DecryptBlock(byte[] block, uint[] p, uint[] s1, uint[] s2, uint[] s3, uint[] s4)
		{
			App.Messaging.BlowfishAlgorithm2.DecryptBlock(block, p, s1, s2, s3, s4);
		}

		internal static void CombineDigest(byte[] passwordHash, byte[] saltHash, byte[] output)
		{
			App.Messaging.BlowfishAlgorithm2.BcryptHash(passwordHash, saltHash, output);
		}
	}
}
