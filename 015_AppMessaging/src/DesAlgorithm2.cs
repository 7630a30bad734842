namespace App.Messaging
{
	/// <summary>
	/// DES of the CipherAlgorithmBase family with the block functions the triple-DES transforms
	/// call: ExpandKey builds a key schedule, EncryptWords and DecryptWords encrypt and decrypt a block held as two words; all
	/// three are DesAlgorithm's.
	/// </summary>
	internal sealed class DesAlgorithm2 : DesBase
	{
		internal static void ExpandKey(byte[] key, int offset, uint[] schedule)
		{
			DesAlgorithm.ExpandKey(key, offset, schedule);
		}

		internal static void EncryptWords(uint[] words, uint[] schedule)
		{
			DesAlgorithm.EncryptWords(words, schedule);
		}

		internal static void DecryptWords(uint[] words, uint[] schedule)
		{
			DesAlgorithm.DecryptWords(words, schedule);
		}
	}
}
