using System.IO;

namespace App.Messaging
{
	/// <summary>
	/// The byte stream under the names its own callers use: E is the inner stream, Wb, fU and
	/// WriteBytes write, fR and RUY read (RUY gives -1 at the end), Ym flushes, YI closes, PS
	/// gives the bytes available.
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

		public Stream E
		{
			get { return baseStream; }
		}

		public void Wb(byte[] data)
		{
			WriteBytes(data);
		}

		/// <summary>
		/// Writes the low octet of the value.
		/// </summary>
		public void Wb(long value)
		{
			WriteByte((int)value);
		}

		public void fU(byte[] buffer, int offset, int count)
		{
			Write(buffer, offset, count);
		}

		public int fR(byte[] buffer, int offset, int count)
		{
			return Read(buffer, offset, count);
		}

		public int RUY(byte[] buffer)
		{
			return EndAsMinusOne(Read(buffer), buffer.Length);
		}

		public int PS()
		{
			return Available();
		}

		public void Ym()
		{
			Flush();
		}

		public void YI()
		{
			Close();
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
