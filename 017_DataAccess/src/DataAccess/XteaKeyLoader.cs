namespace DataAccess
{
	/// <summary>
	/// The DES block functions the DES and triple-DES transforms call (DesAlgorithm's):
	/// ExpandKey builds the 32-word schedule from the 8 key bytes at offset;
	/// EncryptBlock encrypts an 8-byte block, TransformBlock decrypts it;
	/// EncryptWords and DecryptWords encrypt and decrypt a block held as two little-endian words.
	/// </summary>
	internal static class XteaKeyLoader
	{
		internal static void ExpandKey(byte[] key, int offset, uint[] schedule)
		{
			App.Messaging.DesAlgorithm.ExpandKey(key, offset, schedule);
		}

		internal static void EncryptBlock(byte[] block, uint[] schedule)
		{
			App.Messaging.DesAlgorithm.EncryptBlock(block, schedule);
		}

		internal static void TransformBlock(byte[] block, uint[] schedule)
		{
			App.Messaging.DesAlgorithm.DecryptBlock(block, schedule);
		}

		internal static void EncryptWords(uint[] words, uint[] schedule)
		{
			App.Messaging.DesAlgorithm.EncryptWords(words, schedule);
		}

		internal static void DecryptWords(uint[] words, uint[] schedule)
		{
			App.Messaging.DesAlgorithm.DecryptWords(words, schedule);
		}
	}
}
