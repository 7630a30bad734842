namespace DataAccess
{
	/// <summary>
	/// The RC2 block functions BlockEncryptor and BlockDecryptor call (Rc2KeySchedule's):
	/// ExpandKey expands a key into 64 words, EncryptBlock and DecryptBlock work on an 8-byte block
	/// in place.
	/// </summary>
	internal static class KeyScheduler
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
