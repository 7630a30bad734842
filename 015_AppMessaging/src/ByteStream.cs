using System;
using System.IO;
using System.Text;

namespace App.Messaging
{
	/// <summary>
	/// A byte stream in the manner of the Java input and output streams, over an inner Stream
	/// (baseStream) when one is given. The many other names callers use lead to a few virtual methods, so
	/// a subclass overriding any one of a chain is reached through the names above it:
	/// writes: Write(byte[], int, int), Write2, WriteRange; single bytes: WriteByte(int), Write(int),
	/// WriteByteValue; reads: Read(byte[]), Read(byte[], int, int), ReadRange; ReadByte,
	/// ReadByteValue; skips: Seek(long), Skip; closing: Close, CloseStream. Without an inner stream
	/// an array write or read goes byte by byte, and a single byte goes through the array method,
	/// so a subclass overrides one of the two. The Java-style reads (ReadOrMinusOne) give -1 at
	/// the end of the data.
	/// </summary>
	internal class ByteStream : Stream
	{
		protected internal Stream baseStream;

		protected ByteStream()
		{
		}

		public ByteStream(Stream inner)
		{
			baseStream = inner;
		}

		public Stream BaseStream
		{
			get { return baseStream; }
		}

		public override bool CanRead
		{
			get { return baseStream == null || baseStream.CanRead; }
		}

		public override bool CanWrite
		{
			get { return baseStream == null || baseStream.CanWrite; }
		}

		public override bool CanSeek
		{
			get { return baseStream != null && baseStream.CanSeek; }
		}

		public override long Length
		{
			get
			{
				if (baseStream == null)
				{
					throw new NotSupportedException();
				}
				return baseStream.Length;
			}
		}

		public override long Position
		{
			get
			{
				if (baseStream == null)
				{
					throw new NotSupportedException();
				}
				return baseStream.Position;
			}
			set
			{
				if (baseStream == null)
				{
					throw new NotSupportedException();
				}
				baseStream.Position = value;
			}
		}

		public override long Seek(long offset, SeekOrigin origin)
		{
			if (baseStream == null)
			{
				throw new NotSupportedException();
			}
			return baseStream.Seek(offset, origin);
		}

		public override void SetLength(long value)
		{
			if (baseStream == null)
			{
				throw new NotSupportedException();
			}
			baseStream.SetLength(value);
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
			if (baseStream != null)
			{
				return baseStream.Read(buffer, offset, count);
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

		public int ReadOrMinusOne(byte[] buffer, int offset, int count)
		{
			return EndAsMinusOne(Read(buffer, offset, count), count);
		}

		public int ReadOrMinusOne(byte[] buffer)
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
			if (baseStream != null)
			{
				return baseStream.ReadByte();
			}
			byte[] one = new byte[1];
			return Read(one, 0, 1) <= 0 ? -1 : one[0];
		}

		/// <summary>
		/// The bytes that can be read without waiting: what is left of a seekable inner stream,
		/// otherwise 0.
		/// </summary>
		public virtual int Available()
		{
			if (baseStream != null && baseStream.CanSeek)
			{
				return (int)Math.Max(0L, baseStream.Length - baseStream.Position);
			}
			return 0;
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
			if (baseStream != null && baseStream.CanSeek)
			{
				long target = Math.Max(0L, Math.Min(baseStream.Length, baseStream.Position + count));
				long skipped = target - baseStream.Position;
				baseStream.Position = target;
				return skipped;
			}
			long done = 0;
			while (done < count && ReadByte() != -1)
			{
				done++;
			}
			return done;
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
			if (baseStream != null)
			{
				baseStream.Write(buffer, offset, count);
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
			if (baseStream != null)
			{
				baseStream.WriteByte((byte)value);
				return;
			}
			Write(new byte[] { (byte)value }, 0, 1);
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
			if (baseStream != null)
			{
				baseStream.Flush();
			}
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
			if (baseStream != null)
			{
				baseStream.Close();
			}
		}

		public new virtual void Dispose()
		{
			Close();
		}
	}
}
