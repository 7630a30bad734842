namespace App.Messaging
{
	// A class which supports appropriately escaping "." at the beginning of
	// text lines, according to RFCs 0821/5321, section 4.5.2.
	internal sealed class DotStuffedStream : ByteStream2
	{
		private const byte Dot = 46;
		private const byte LineFeed = 10;

		private int position;
		private int available;
		private byte[] pending = new byte[0];
		private bool atLineStart = true;

		internal ByteStream2 Inner;

		internal DotStuffedStream(ByteStream2 dataIn)
		{
			Inner = dataIn;
		}

		public override int ReadByte()
		{
			byte[] temp = new byte[1];

			if (Read(temp, 0, 1) != -1)
			{
				return temp[0] & 0xFF;
			}
			return -1;
		}

		public override int Read(byte[] buffer, int offset, int len)
		{
			// The buffer is regrown to len bytes, keeping the unread bytes at the front, only when
			// the request is larger than what is held.
			if (len > available)
			{
				byte[] g1 = pending;

				pending = new byte[len];

				ArrayUtil.Copy(g1, position, pending, 0, available);

				int x = Inner.Read(pending, available, len - available);

				// End of input ends the stream only after all held bytes have been returned.
				if (x == -1)
				{
					if (available == 0)
					{
						return -1;
					}
				}
				else
				{
					available += x;
				}
				position = 0;
			}
			int count = 0;
			int end = position + available;

			while (count < len && position < end)
			{
				// Writes the extra dot without advancing position, so the real dot is copied on
				// the next pass with atLineStart now false.
				if (pending[position] == Dot && atLineStart)
				{
					buffer[offset + count++] = Dot;
					atLineStart = false;
				}
				else
				{
					// Only a line feed starts a new line; a bare carriage return does not.
					atLineStart = (pending[position] == LineFeed);
					buffer[offset + count++] = pending[position++];
				}
			}
			available = end - position;
			return count;
		}

		public override void Flush()
		{
			Inner.Flush();
		}
	}
}
