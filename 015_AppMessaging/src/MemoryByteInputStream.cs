using System.IO;

namespace App.Messaging
{
	/// <summary>
	/// Reads a byte array as a stream (a request body held in memory).
	/// </summary>
	internal sealed class MemoryByteInputStream : ByteStream
	{
		public MemoryByteInputStream(byte[] data) : base(new MemoryStream(data))
		{
		}

		public MemoryByteInputStream(byte[] data, int offset, int count) : base(new MemoryStream(data, offset, count))
		{
		}
	}
}
