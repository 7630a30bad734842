namespace App.Messaging
{
	// A class which supports appropriately escaping "." at the beginning of
	// text lines, according to RFCs 0821/5321, section 4.5.2.
	internal sealed class DotStuffedFileStream : StreamSource
	{
		private const byte Dot = 46;
		private const byte LineFeed = 10;

		private int position;
		private int available;
		private byte[] pending = new byte[0];
		private bool atLineStart = true;

		internal DotStuffedFileStream(string fileName) : base(fileName, "r")
		{
		}

		public override int ReadInto(byte[] b, int off, int len)
		{
			// Grows the buffer keeping unread bytes, and refills from the file only when the
			// request exceeds what is held.
			if (len > available)
			{
				byte[] g1 = pending;

				pending = new byte[len];

				ArrayUtil.Copy(g1, position, pending, 0, available);

				int x = base.ReadInto(pending, available, len - available);

				// End of file ends the stream only after held bytes are drained.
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
				// The extra dot is emitted without consuming the input dot, which follows on the
				// next pass.
				if (pending[position] == Dot && atLineStart)
				{
					b[off + count++] = Dot;
					atLineStart = false;
				}
				else
				{
					// Only a line feed marks a line start.
					atLineStart = (pending[position] == LineFeed);
					b[off + count++] = pending[position++];
				}
			}
			available = end - position;
			return count;
		}
	}
}
