using System.IO;

namespace App.Messaging
{
	/// <summary>
	/// A byte stream written into memory, in the manner of Java's ByteArrayOutputStream; the
	/// bytes written so far come back as a new array.
	/// </summary>
	internal sealed class MemoryOutputStream : ByteStream
	{
		public MemoryOutputStream() : base(new MemoryStream())
		{
		}

		public MemoryOutputStream(int capacity) : base(new MemoryStream(capacity))
		{
		}

		public byte[] ToArray()
		{
			return ((MemoryStream)fty).ToArray();
		}

		public byte[] GetBytes()
		{
			return ToArray();
		}

		public byte[] N()
		{
			return ToArray();
		}

		/// <summary>
		/// Writes the low byte of the value.
		/// </summary>
		public void XW(uint value)
		{
			WriteByte((byte)value);
		}

		/// <summary>
		/// The number of bytes written.
		/// </summary>
		public long A()
		{
			return fty.Length;
		}

		/// <summary>
		/// Drops what was written, so writing starts again from the beginning.
		/// </summary>
		public void w()
		{
			((MemoryStream)fty).SetLength(0);
		}
	}
}
