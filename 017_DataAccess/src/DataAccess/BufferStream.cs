/*
 * An in-memory byte queue: Write appends after the bytes already held, and reads consume them in
 * order from the position cursor. Read fills the caller's array by calling ReadByte until count
 * bytes are taken or none remain. ReadByte returns -1 once the cursor reaches the end, and it also
 * trims bytes already consumed so the array does not keep growing with reads.
 */
using System;

namespace DataAccess
{
	internal sealed class BufferStream : ByteStream
	{
		public BufferStream(byte[] data)
		{
			this.buffer = data;
		}

		public override void Write(byte[] data)
		{
			this.Write(data, 0, data.Length);
		}

		public override void Write(byte[] data, int offset, int count)
		{
			checked
			{
				// Appends after the bytes held, growing the buffer to exactly their count plus count,
				// so bytes not yet read are kept and read first.
				byte[] array = new byte[this.buffer.Length + count];
				Array.Copy(this.buffer, 0, array, 0, this.buffer.Length);
				Array.Copy(data, offset, array, this.buffer.Length, count);
				this.buffer = array;
			}
		}

		public override int ReadByte()
		{
			checked
			{
				// Compaction runs only after more than 65536 bytes have been consumed. For
				// example, position 65537 with a 70000-byte buffer copies the 2463 unread bytes
				// into a new array and resets position to 0.
				if (this.position > 65536)
				{
					byte[] remaining = new byte[this.buffer.Length - this.position];
					Array.Copy(this.buffer, this.position, remaining, 0, this.buffer.Length - this.position);
					this.buffer = remaining;
					this.position = 0;
				}
				int num;
				if (this.position >= this.buffer.Length)
				{
					num = -1;
				}
				else
				{
					byte[] array = this.buffer;
					int index = this.position++;
					// Masking keeps the result in 0 to 255, so -1 can only mean the end of the
					// data.
					num = array[index] & 255;
				}
				return num;
			}
		}

		public override int Read(byte[] data)
		{
			return this.Read(data, 0, data.Length);
		}

		public override int Read(byte[] data, int offset, int count)
		{
			checked
			{
				int i;
				for (i = 0; i < count; i++)
				{
					int num = this.ReadByte();
					if (num == -1)
					{
						break;
					}
					data[offset + i] = (byte)num;
				}
				// The count actually copied may be less than requested, and it is 0 when nothing
				// is left unread.
				return i;
			}
		}

		internal int position = 0;

		internal byte[] buffer = null;
	}
}
