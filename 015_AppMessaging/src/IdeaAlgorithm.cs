namespace App.Messaging
{
	/// <summary>
	/// IDEA of the CipherAlgorithmBase family with its block functions, which IdeaCore holds: the
	/// encryption and decryption key schedules (52 subkeys) and the transform of one 64-bit block.
	/// </summary>
	internal sealed class IdeaAlgorithm : BlockCipherAlgorithm
	{
		internal static void ExpandEncryptionKey(byte[] key, ushort[] keySchedule)
		{
			IdeaCore.ExpandKey(key, keySchedule);
		}

		internal static void ExpandDecryptionKey(byte[] key, ushort[] keySchedule)
		{
			IdeaCore.ExpandDecryptKey(key, keySchedule);
		}

		internal static void ProcessBlock(byte[] block, ushort[] keySchedule)
		{
			IdeaCore.ProcessBlock(block, keySchedule);
		}
	}
}
