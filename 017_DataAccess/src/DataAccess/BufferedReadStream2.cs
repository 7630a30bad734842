/*
 * Streams bytes from an inner stream through a staging buffer and emits an extra period whenever a
 * period begins a line. Bytes that did not fit the caller's buffer stay staged and come out first
 * on the next read.
 */
namespace DataAccess
{
	// Reads from an inner stream and doubles a period found at the start of a line.
	internal sealed class BufferedReadStream2 : ByteStream
	{
		private byte[] data;
		private int position;
		/// <summary>
		/// Starts true, so a period as the very first byte is doubled.
		/// </summary>
		private bool atLineStart;
		internal ByteStream InnerStream;
		private NetworkUtilities.ParseState available;

		internal BufferedReadStream2(ByteStream inner)
		{
			this.data = new byte[0];
			position = 0;
			available.Value = 0;
			atLineStart = true;
			InnerStream = inner;
		}

		public override int ReadByte()
		{
			byte[] single = new byte[1];
			if (Read(single, 0, 1) == -1)
				return -1;
			return single[0] & 255;
		}

		public override int Read(byte[] buffer, int offset, int count)
		{
			if (count > available.Value)
			{
				byte[] previous = this.data;
				this.data = new byte[count];
				TimeHelper.CopyBlock(previous, position, this.data, 0, available.Value);
				position = 0;
				int read = InnerStream.Read(this.data, available.Value, count - available.Value);
				if (read == -1)
				{
					// End of input is reported only once no staged bytes remain.
					if (available.Value == 0)
						return -1;
				}
				else
				{
					available.Value += read;
				}
			}

			int written = 0;
			int end = position + available.Value;
			while (written < count && position < end)
			{
				if (this.data[position] == 46 && atLineStart)
				{
					buffer[offset + written++] = 46;
					atLineStart = false;
					continue;
				}
				atLineStart = this.data[position] == 10;
				buffer[offset + written++] = this.data[position++];
			}
			available.Value = end - position;
			return written;
		}

		public override void CloseStream()
		{
			InnerStream.CloseStream();
		}
	}
}
