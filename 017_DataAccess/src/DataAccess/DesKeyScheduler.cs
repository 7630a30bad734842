namespace DataAccess
{
	/// <summary>
	/// RC2 (DesAlgorithm2, whose transforms DesEncryptor2 and DesDecryptor run it) with the block
	/// functions they call (Rc2KeySchedule's): ႠႤ expands a key into 64 words, ႥႭ and ႥႷ encrypt
	/// and decrypt an 8-byte block in place.
	/// </summary>
	internal sealed class DesKeyScheduler : DesAlgorithm2
	{
		internal static int[] ႠႤ(byte[] key)
		{
			return App.Messaging.Rc2KeySchedule.B(key);
		}

		internal static void ႥႭ(byte[] block, int[] key)
		{
			App.Messaging.Rc2KeySchedule.g(block, key);
		}

		internal static void ႥႷ(byte[] block, int[] key)
		{
			App.Messaging.Rc2KeySchedule.H(block, key);
		}
	}
}
