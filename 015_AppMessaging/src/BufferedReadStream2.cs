using System;

namespace App.Messaging
{
	/// <summary>
	/// Reads through a buffer of the given size from another stream; bytes read too far can be
	/// pushed back with PushBack and are read again first.
	/// </summary>
	internal sealed class BufferedReadStream2 : ByteStream
	{
		private ByteStream source;
		private byte[] buffer;
		private int position;
		private int count;

		public BufferedReadStream2(ByteStream source, int size)
		{
			this.source = source;
			buffer = new byte[size];
		}

		public override int ReadRange(byte[] destination, int offset, int length)
		{
			if (position == count)
			{
				int read = source.Read(buffer, 0, buffer.Length);
				position = 0;
				count = read > 0 ? read : 0;
				if (count == 0)
				{
					return read;
				}
			}
			int copied = Math.Min(length, count - position);
			Array.Copy(buffer, position, destination, offset, copied);
			position += copied;
			return copied;
		}

		public override int ReadByteValue()
		{
			byte[] one = new byte[1];
			return ReadRange(one, 0, 1) <= 0 ? -1 : one[0];
		}

		public override int Available()
		{
			return count - position + source.Available();
		}

		/// <summary>Pushes the bytes back in front of the unread ones.</summary>
		public void PushBack(byte[] data, int offset, int length)
		{
			byte[] joined = new byte[Math.Max(buffer.Length, length + count - position)];
			Array.Copy(data, offset, joined, 0, length);
			Array.Copy(buffer, position, joined, length, count - position);
			count = length + count - position;
			position = 0;
			buffer = joined;
		}

		public override void CloseStream()
		{
			source.Close();
		}
	}
}
