using System;
using System.IO;
using System.Text;

namespace App.Messaging
{
	/// <summary>
	/// A byte stream in the manner of the Java input and output streams, over an inner Stream
	/// (fty) when one is given. The many other names callers use lead to a few virtual methods, so
	/// a subclass overriding any one of a chain is reached through the names above it:
	/// writes: Write(byte[], int, int), Write2, WriteRange; single bytes: WriteByte(int), Write(int),
	/// WriteByteValue; reads: Read(byte[]), Read(byte[], int, int), ReadRange; ReadByte,
	/// ReadByteValue; skips: Seek(long), Skip; closing: Close, CloseStream. Without an inner stream
	/// an array write or read goes byte by byte, and a single byte goes through the array method,
	/// so a subclass overrides one of the two. The Java-style reads mb, lK and the like give -1 at
	/// the end of the data.
	/// </summary>
	internal class ByteStream : Stream
	{
		protected internal Stream fty;

		protected ByteStream()
		{
		}

		public ByteStream(Stream inner)
		{
			fty = inner;
		}

		public Stream BaseStream
		{
			get { return fty; }
		}

		public override bool CanRead
		{
			get { return fty == null || fty.CanRead; }
		}

		public override bool CanWrite
		{
			get { return fty == null || fty.CanWrite; }
		}

		public override bool CanSeek
		{
			get { return fty != null && fty.CanSeek; }
		}

		public override long Length
		{
			get
			{
				if (fty == null)
				{
					throw new NotSupportedException();
				}
				return fty.Length;
			}
		}

		public override long Position
		{
			get
			{
				if (fty == null)
				{
					throw new NotSupportedException();
				}
				return fty.Position;
			}
			set
			{
				if (fty == null)
				{
					throw new NotSupportedException();
				}
				fty.Position = value;
			}
		}

		public override long Seek(long offset, SeekOrigin origin)
		{
			if (fty == null)
			{
				throw new NotSupportedException();
			}
			return fty.Seek(offset, origin);
		}

		public override void SetLength(long value)
		{
			if (fty == null)
			{
				throw new NotSupportedException();
			}
			fty.SetLength(value);
		}

		public bool qP()
		{
			return CanSeek;
		}

		public long GetLength()
		{
			return Length;
		}

		// Reads.

		public override int Read(byte[] buffer, int offset, int count)
		{
			return ReadRange(buffer, offset, count);
		}

		public virtual int ReadRange(byte[] buffer, int offset, int count)
		{
			if (fty != null)
			{
				return fty.Read(buffer, offset, count);
			}
			int read = 0;
			while (read < count)
			{
				int value = ReadByte();
				if (value == -1)
				{
					break;
				}
				buffer[offset + read++] = (byte)value;
			}
			return read;
		}

		public virtual int Read(byte[] buffer)
		{
			return Read(buffer, 0, buffer.Length);
		}

		public virtual int ReadArray(byte[] buffer)
		{
			return Read(buffer);
		}

		public int ReadBytes(byte[] buffer)
		{
			return Read(buffer);
		}

		public int ReadBytes(byte[] buffer, int offset, int count)
		{
			return Read(buffer, offset, count);
		}

		public int ReadInto(byte[] buffer, int offset, int count)
		{
			return Read(buffer, offset, count);
		}

		public int mb(byte[] buffer, int offset, int count)
		{
			return EndAsMinusOne(Read(buffer, offset, count), count);
		}

		public int lK(byte[] buffer)
		{
			return EndAsMinusOne(Read(buffer), buffer.Length);
		}

		protected static int EndAsMinusOne(int read, int count)
		{
			return read <= 0 && count > 0 ? -1 : read;
		}

		public override int ReadByte()
		{
			return ReadByteValue();
		}

		public virtual int ReadByteValue()
		{
			if (fty != null)
			{
				return fty.ReadByte();
			}
			byte[] one = new byte[1];
			return Read(one, 0, 1) <= 0 ? -1 : one[0];
		}

		public int TX()
		{
			return ReadByte();
		}

		/// <summary>
		/// The bytes that can be read without waiting: what is left of a seekable inner stream,
		/// otherwise 0.
		/// </summary>
		public virtual int Available()
		{
			if (fty != null && fty.CanSeek)
			{
				return (int)Math.Max(0L, fty.Length - fty.Position);
			}
			return 0;
		}

		public int Tl()
		{
			return Available();
		}

		public virtual bool AtEnd()
		{
			return Available() <= 0;
		}

		// Skips.

		/// <summary>
		/// Skips count bytes (back, for a negative count on a seekable stream) and gives the
		/// number skipped.
		/// </summary>
		public virtual long Seek(long count)
		{
			return Skip(count);
		}

		public virtual long Skip(long count)
		{
			if (fty != null && fty.CanSeek)
			{
				long target = Math.Max(0L, Math.Min(fty.Length, fty.Position + count));
				long skipped = target - fty.Position;
				fty.Position = target;
				return skipped;
			}
			long done = 0;
			while (done < count && ReadByte() != -1)
			{
				done++;
			}
			return done;
		}

		public long XS(long count)
		{
			return Seek(count);
		}

		// Writes.

		public override void Write(byte[] buffer, int offset, int count)
		{
			Write2(buffer, offset, count);
		}

		public virtual void Write2(byte[] buffer, int offset, int count)
		{
			WriteRange(buffer, offset, count);
		}

		public virtual void WriteRange(byte[] buffer, int offset, int count)
		{
			if (fty != null)
			{
				fty.Write(buffer, offset, count);
				return;
			}
			for (int i = 0; i < count; i++)
			{
				WriteByte((int)buffer[offset + i]);
			}
		}

		public virtual void WriteBytes(byte[] buffer)
		{
			Write(buffer, 0, buffer.Length);
		}

		public virtual void Write(byte[] buffer)
		{
			WriteBytes(buffer);
		}

		public virtual void WriteArray(byte[] buffer)
		{
			WriteBytes(buffer);
		}

		public void WriteAll(byte[] buffer)
		{
			WriteBytes(buffer);
		}

		public void XW(byte[] buffer)
		{
			WriteBytes(buffer);
		}

		public void TC(byte[] buffer, int offset, int count)
		{
			Write(buffer, offset, count);
		}

		public override void WriteByte(byte value)
		{
			WriteByte((int)value);
		}

		public virtual void WriteByte(int value)
		{
			Write(value);
		}

		public virtual void Write(int value)
		{
			WriteByteValue(value);
		}

		public virtual void WriteByteValue(int value)
		{
			if (fty != null)
			{
				fty.WriteByte((byte)value);
				return;
			}
			Write(new byte[] { (byte)value }, 0, 1);
		}

		public void XW(int value)
		{
			WriteByte(value);
		}

		public virtual void Write(char value)
		{
			WriteByte((int)value);
		}

		public virtual void WriteChar(char value)
		{
			WriteByte((int)value);
		}

		/// <summary>
		/// Writes the low byte of the value.
		/// </summary>
		public virtual void Write(long value)
		{
			WriteByte((int)value);
		}

		public virtual void WriteLong(long value)
		{
			WriteByte((int)value);
		}

		public virtual void Write(string text)
		{
			WriteText(text);
		}

		/// <summary>
		/// Writes the text in the platform's default encoding.
		/// </summary>
		public virtual void WriteText(string text)
		{
			WriteBytes(Encoding.Default.GetBytes(text));
		}

		// Flushing and closing.

		public override void Flush()
		{
			if (fty != null)
			{
				fty.Flush();
			}
		}

		public void qY()
		{
			Flush();
		}

		public void FlushOutput()
		{
			Flush();
		}

		/// <summary>
		/// Ends the output without closing it; here a flush.
		/// </summary>
		public virtual void Finish()
		{
			Flush();
		}

		public override void Close()
		{
			CloseStream();
		}

		public virtual void CloseStream()
		{
			if (fty != null)
			{
				fty.Close();
			}
		}

		public void TJ()
		{
			Close();
		}

		public new virtual void Dispose()
		{
			Close();
		}
	}
}
