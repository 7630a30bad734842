namespace EvdeFen.Functions
{
	partial class NCHAR
	{
		internal static byte[] GuidToBytes(ref System.Guid guid, int key1, int key2)
		{
			return guid.ToByteArray();
		}
	}
}
