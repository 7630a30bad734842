namespace DataAccess
{
	/// <summary>
	/// The Twofish block functions WideBlockEncryptor and WideBlockDecryptor call
	/// (TwofishAlgorithm2's): BuildKeySchedule sets up the 40 subkeys and the 1024 S-box words from
	/// a key, EncryptBlock and DecryptBlock work on a 16-byte block in place.
	/// </summary>
	internal static class WideBlockCore
	{
		internal static void BuildKeySchedule(byte[] key, uint[] subKeys, uint[] sBoxes)
		{
			App.Messaging.TwofishAlgorithm2.ExpandKey(key, subKeys, sBoxes);
		}

		internal static void EncryptBlock(byte[] block, uint[] subKeys, uint[] sBoxes)
		{
			App.Messaging.TwofishAlgorithm2.EncryptBlock(block, subKeys, sBoxes);
		}

		internal static void DecryptBlock(byte[] block, uint[] subKeys, uint[] sBoxes)
		{
			App.Messaging.TwofishAlgorithm2.DecryptBlock(block, subKeys, sBoxes);
		}
	}
}
