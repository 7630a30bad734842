using System.IO;

namespace App.Messaging
{
	/// <summary>A byte stream written into memory; N() gives what was written.</summary>
	internal sealed class MemoryOutputStream : ByteStream
	{
		public MemoryOutputStream() : base(new MemoryStream())
		{
		}

		public byte[] N()
		{
			return ((MemoryStream)baseStream).ToArray();
		}

		public byte[] ToArray()
		{
			return N();
		}

		public byte[] GetBytes()
		{
			return N();
		}

		/// <summary>Writes the low byte of the value.</summary>
		public void XW(uint value)
		{
			WriteByte((byte)value);
		}

		/// <summary>Drops what was written, so writing starts again from empty.</summary>
		public void w()
		{
			baseStream.SetLength(0);
		}

		/// <summary>The number of bytes written.</summary>
		public long A()
		{
			return baseStream.Length;
		}
	}
}
