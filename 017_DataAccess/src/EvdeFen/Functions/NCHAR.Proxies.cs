namespace EvdeFen.Functions
{
	partial class NCHAR
	{
		internal static byte[] Ⴄ(ref System.Guid guid, int key1, int key2)
		{
			return guid.ToByteArray();
		}
	}
}
