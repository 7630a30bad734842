namespace DataAccess
{
	/// <summary>
	/// The DES block functions the DES and triple-DES transforms call (DesAlgorithm's):
	/// BuildKeySchedule and BytesToWords build the 32-word schedule from the 8 key bytes at
	/// offset; EncryptBlock encrypts an 8-byte block, DecryptBlock decrypts it;
	/// EncryptWords and DecryptWords work on a block held as two little-endian words.
	/// </summary>
	internal static class ByteWordConverter
	{
		internal static void BuildKeySchedule(byte[] key, int offset, uint[] schedule)
		{
			App.Messaging.DesAlgorithm.ExpandKey(key, offset, schedule);
		}

		internal static void BytesToWords(byte[] key, int offset, uint[] schedule)
		{
			App.Messaging.DesAlgorithm.ExpandKey(key, offset, schedule);
		}

		internal static void EncryptBlock(byte[] block, uint[] schedule)
		{
			App.Messaging.DesAlgorithm.EncryptBlock(block, schedule);
		}

		internal static void DecryptBlock(byte[] block, uint[] schedule)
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
