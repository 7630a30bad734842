using System.IO;

namespace App.Messaging
{
	/// <summary>A stream writing into memory; GetBytes gives the bytes written so far.</summary>
	internal class MemoryStreamBuffer : ByteStream2
	{
		public MemoryStreamBuffer() : base(new MemoryStream())
		{
		}

		public byte[] GetBytes()
		{
			return ((MemoryStream)baseStream).ToArray();
		}
	}
}
