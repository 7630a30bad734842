using System.IO;

namespace App.Messaging
{
	/// <summary>A stream writing into memory; H gives the bytes written so far.</summary>
	internal class MemoryStreamBuffer : ByteStream2
	{
		public MemoryStreamBuffer() : base(new MemoryStream())
		{
		}

		public byte[] H()
		{
			return ((MemoryStream)baseStream).ToArray();
		}

		/// <summary>The number of bytes written.</summary>
		public long j()
		{
			return baseStream.Length;
		}

		public byte[] ToArray()
		{
			return H();
		}
	}
}
