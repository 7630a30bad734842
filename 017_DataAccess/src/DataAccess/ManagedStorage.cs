/*
 * Backend that stores and loads integers of a given byte width through StringDecoder's
 * WriteInt64Le and ReadInt64Le.
 */
namespace DataAccess
{
	internal sealed class ManagedStorage : StorageBackend
	{
		public override void StoreValue(long a, byte[] b, int c, int d)
		{
			StringDecoder.WriteInt64Le(a, b, c, d);
		}

		public override long LoadValue(byte[] a, int b, int c)
		{
			return StringDecoder.ReadInt64Le(a, b, c);
		}
	}
}
