namespace DataAccess
{
	internal static class BinaryPacket
	{
		internal static byte[] ComputeDigest<T0>(T0 hash, byte[] buffer, int offset, int count, int key1, char key2) where T0 : System.Security.Cryptography.HashAlgorithm
		{
			return hash.ComputeHash(buffer, offset, count);
		}
	}
}
