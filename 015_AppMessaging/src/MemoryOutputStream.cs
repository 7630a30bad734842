using System.IO;

namespace App.Messaging
{
	/// <summary>A byte stream written into memory; ToArray() gives what was written.</summary>
	internal sealed class MemoryOutputStream : ByteStream
	{
		public MemoryOutputStream() : base(new MemoryStream())
		{
		}

		public byte[] ToArray()
		{
			return ((MemoryStream)baseStream).ToArray();
		}

		/// <summary>Writes the low byte of the value.</summary>
		public void WriteLowByte(uint value)
		{
			WriteByte((byte)value);
		}

		/// <summary>Drops what was written, so writing starts again from empty.</summary>
		public void Reset()
		{
			baseStream.SetLength(0);
		}

		/// <summary>The number of bytes written.</summary>
		public long GetWrittenLength()
		{
			return baseStream.Length;
		}
	}
}
