/*
 * Backend whose stores and loads go through StringDecoder's WriteInt64Be and ReadInt64Be instead
 * of the Le helpers.
 */
namespace DataAccess
{
	internal sealed class NativeStorage : StorageBackend
	{
		public override void StoreValue(long a, byte[] b, int c, int d)
		{
			StringDecoder.WriteInt64Be(a, b, c, d);
		}

		public override long LoadValue(byte[] a, int b, int c)
		{
			return StringDecoder.ReadInt64Be(a, b, c);
		}
	}
}
