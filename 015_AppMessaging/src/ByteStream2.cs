using System.IO;

namespace App.Messaging
{
	/// <summary>
	/// The byte stream with a constructor that reads a byte array; WriteLowByte writes the low
	/// octet of a number.
	/// </summary>
	internal class ByteStream2 : ByteStream
	{
		protected ByteStream2()
		{
		}

		public ByteStream2(Stream inner) : base(inner)
		{
		}

		/// <summary>
		/// Reads the given bytes.
		/// </summary>
		public ByteStream2(byte[] data) : base(new MemoryStream(data, false))
		{
		}

		/// <summary>
		/// Writes the low octet of the value.
		/// </summary>
		public void WriteLowByte(long value)
		{
			WriteByte((int)value);
		}

		/// <summary>
		/// Makes what was written final; here a flush.
		/// </summary>
		public virtual void Commit()
		{
			Flush();
		}
	}
}
