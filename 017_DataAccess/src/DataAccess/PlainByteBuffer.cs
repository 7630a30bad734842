/*
 * ByteBuffer3 variant whose CreateStorage override supplies NativeStorage, so every integer read
 * and write uses its helpers; constructors otherwise match the base.
 */
namespace DataAccess
{
	internal sealed class PlainByteBuffer : ByteBuffer3
	{
		internal PlainByteBuffer()
		{
		}

		internal PlainByteBuffer(byte[] data, int offset, int count) : this()
		{
			CopyFrom(data, offset, count);
		}

		internal PlainByteBuffer(byte[] data) : this(data, 0, data.Length)
		{
		}

		protected internal override StorageBackend CreateStorage()
		{
			return new NativeStorage();
		}
	}
}
