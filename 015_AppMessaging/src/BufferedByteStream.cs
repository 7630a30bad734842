/*
 * Wraps another ByteStream with a 64 KiB buffer that is refilled from the inner stream only after
 * every buffered byte has been used. HasData, ReadByte and Read share the count and position
 * fields, so they can be mixed on one stream, and Close closes the inner stream.
 */
using System;

namespace App.Messaging
{
	internal sealed class BufferedByteStream : ByteStream
	{
		private ByteStream inner;

		private int count;

		private int position;

		private byte[] buffer = new byte[65536];

		public BufferedByteStream(ByteStream inner)
		{
			this.inner = inner;
		}

		public bool HasData()
		{
			if (position >= count)
			{
				count = inner.Read(buffer);
				position = 0;
			}
			return position < count;
		}

		/// <summary>
		/// Reports only the inner stream's count; bytes already buffered here are not added.
		/// </summary>
		public override int Available()
		{
			return inner.Available();
		}

		public override int ReadByte()
		{
			if (position >= count)
			{
				count = inner.Read(buffer);
				position = 0;
			}
			// When the inner read yields nothing, its result, 0 or negative, is returned as it is.
			if (count <= 0)
			{
				return count;
			}
			return buffer[position++];
		}

		public override int Read(byte[] target)
		{
			return Read(target, 0, target.Length);
		}

		public override int Read(byte[] target, int offset, int length)
		{
			int num = 0;
			// Keeps refilling until length bytes are copied. A read that ends early returns the
			// partial count, or -1 when nothing was copied; a length of 0 returns 0 without
			// reading.
			while (num < length)
			{
				if (position >= count)
				{
					count = inner.Read(buffer);
					position = 0;
				}
				if (count <= 0)
				{
					if (num != 0)
					{
						return num;
					}
					return -1;
				}
				int num2 = Math.Min(count - position, length - num);
				ArrayUtil.Copy(buffer, position, target, offset, num2);
				position += num2;
				offset += num2;
				num += num2;
			}
			return num;
		}

		public override void Close()
		{
			inner.Close();
		}
	}
}
