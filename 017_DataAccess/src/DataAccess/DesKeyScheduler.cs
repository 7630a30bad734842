namespace DataAccess
{
	/// <summary>
	/// RC2 (DesAlgorithm2, whose transforms DesEncryptor2 and DesDecryptor run it) with the block
	/// functions they call (Rc2KeySchedule's): ExpandKey expands a key into 64 words, EncryptBlock
	/// and DecryptBlock encrypt and decrypt an 8-byte block in place.
	/// </summary>
	internal sealed class DesKeyScheduler : DesAlgorithm2
	{
		internal static int[] ExpandKey(byte[] key)
		{
			return App.Messaging.Rc2KeySchedule.ExpandKey(key);
		}

		internal static void EncryptBlock(byte[] block, int[] key)
		{
			App.Messaging.Rc2KeySchedule.EncryptBlock(block, key);
		}

		internal static void DecryptBlock(byte[] block, int[] key)
		{
			App.Messaging.Rc2KeySchedule.DecryptBlock(block, key);
		}
	}
}
