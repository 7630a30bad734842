/*
 * Feeds byte chunks to a subclass in pieces of a preset length: Process copies each chunk into an
 * internal buffer and hands OnData a slice of `remaining` bytes at a time until the chunk runs
 * out. `position` carries over between calls and is cleared only by Reset.
 */
namespace App.Messaging
{
	internal class StateDecoder
	{
		private int remaining;
		private int position;
		private ByteBuffer2 buffer = new ByteBuffer2();
		public StateDecoder()
		{
			Reset();
		}
		public bool IsComplete()
		{
			return remaining == 0;
		}
		public void Reset()
		{
			this.buffer.Reset();
			remaining = 0;
			position = 0;
		}
		public int GetRemaining()
		{
			return remaining;
		}
		public void SetRemaining(int value)
		{
			remaining = value;
		}
		public int Process(byte[] data, int offset, int count)
		{
			int consumed = offset;
			this.buffer.SetFromStart(StringUtil2.CopyRange(data, offset, count), count);
			while (remaining > 0 && count > 0)
			{
				int available = this.buffer.CountBytes() - position;
				if (remaining <= available)
				{
					// With a 10-byte chunk, remaining 4 and position 0, used is 4 and position
					// becomes 4. The next pass also uses 4 and moves position to 8. The last 2
					// bytes are fewer than 4, so they are counted as consumed without an OnData
					// call, and Process returns 10.
					int used = count + remaining + position - this.buffer.CountBytes();
					consumed += used;
					count -= used;
					int length = remaining;
					OnData(this.buffer.GetBuffer(), position, length);
					position += length;
				}
				else
				{
					consumed += count;
					count = 0;
					break;
				}
			}
			return consumed - offset;
		}
		public virtual void OnData(byte[] data, int offset, int count)
		{
		}
	}
}
