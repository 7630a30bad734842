/*
 * Presents the slice from offset to offset + length of a RandomAccessReader as a stream.
 * CurrentOffset and EndOffset are kept here rather than in the reader, and every read first calls
 * Source.y with CurrentOffset. Several slices can therefore share one reader.
 */
namespace App.Messaging
{
	internal sealed class EntrySubStream : ByteStream2
	{
		internal RandomAccessReader Source;
		internal long CurrentOffset;
		internal long EndOffset;
		public EntrySubStream(RandomAccessReader reader, long offset, long length)
		{
			this.Source = reader;
			this.CurrentOffset = offset;
			this.EndOffset = offset + length;
		}
		public EntrySubStream(FileSourceBase source, long offset, long length)
		{
			this.Source = new RandomAccessReader(source);
			this.CurrentOffset = offset;
			this.EndOffset = offset + length;
		}
		public  override int Available()
		{
			return (int) (this.EndOffset - this.CurrentOffset);
		}
		public  override int ReadByte()
		{
			if (this.CurrentOffset == this.EndOffset)
				return - 1;
			this.Source.y(this.CurrentOffset++);
			return this.Source.p() & 255;
		}
		public  override int Read(byte[] buffer, int offset, int count)
		{
			if (count > this.EndOffset - this.CurrentOffset)
			{
				// Clamps the request to what remains. For example, with 10 bytes left, a request
				// for 4096 reads 10, and once nothing remains the call returns -1 to signal end of
				// stream.
				count = (int) (this.EndOffset - this.CurrentOffset);
				if (count == 0)
					return - 1;
			}
			this.Source.y(this.CurrentOffset);
			int read = this.Source.w(buffer, offset, count);
			if (read > 0)
				this.CurrentOffset += count;
			return read;
		}
		public  override long Skip(long count)
		{
			// A negative count skips nothing. Otherwise the skip is clamped to EndOffset and only
			// moves CurrentOffset, because every read starts from CurrentOffset anyway.
			if (count < 0)
				return 0;
			if (count > this.EndOffset - this.CurrentOffset)
				count = this.EndOffset - this.CurrentOffset;
			this.CurrentOffset += count;
			return count;
		}
	}
}
