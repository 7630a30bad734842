/*
 * Presents the part of a byte source that lies before the next boundary marker. Fill and Grow pull
 * bytes from the source into segment.Data, FindBoundary finds the next marker, and ReadByte and
 * Read hand out bytes up to it. They return -2 when they step over a marker and -1 once the source
 * is drained and the buffer is empty. head and tail bound the unread bytes, segment.Count marks
 * where a marker could run past the held bytes, and segment.Offset holds the marker position.
 */
using System;
using System.IO;

namespace DataAccess
{
	/// <summary> Buffered stream that reads from an underlying stream up to a boundary marker.
	/// </summary>
	internal sealed class BufferedReadStream : ByteStream
	{
		#region Attributes
		/// <summary>
		/// Stream the bytes are pulled from; only Fill and Grow read it, and CloseStream forwards to it.
		/// </summary>
		private ByteStream source;
		
		private byte[] boundary = null;

		private int head = 0;
		private int tail = 0; // Count of bytes held

		/// <summary>
		/// Holds an IOException caught while filling; each later ReadByte or Read rethrows it.
		/// </summary>
		internal System.IO.IOException LastException = null;

		private bool atBoundary;

		/// <summary>
		/// Index is the buffer capacity, Length the total bytes taken from the source, Offset the
		/// marker position, Count the index at which reading stops to refill, and IsFinal stays
		/// true until the source returns -1.
		/// </summary>
		private SegmentHolder.Segment segment;
		#endregion Attributes
		
		internal BufferedReadStream(ByteStream a, byte[] b)
		{
			segment = new SegmentHolder.Segment();
			segment.IsFinal = true;
			segment.Index = 20000;
			segment.Length = 0;
			head = 0;
			// An Offset past any index and a Count of zero make the first read fill the buffer
			// before returning anything.
			segment.Offset = 20001;
			segment.Count = 0;
			tail = 0;
			segment.Data = new byte[20000];
			LastException = null;
			atBoundary = false;
			base.Completed = false;

			this.source = a; boundary = b;
		}
		
		private void FindBoundary()
		{
			// A marker starting at or after this index could run past tail, so bytes from here
			// wait for a refill; tail 100 and a 10-byte marker give 91.
			int eloc = tail - boundary.Length + 1;

			segment.Count = eloc;
			int i = head;

			while (true)
			{
				i = ByteBuffer7.IndexOf(segment.Data, boundary, i, tail);

				if (base.Completed || i == -1)
					break;

				// A match touching tail is accepted, since the byte after it is not yet held.
				if (tail <= i + boundary.Length)
					break;

				byte next = segment.Data[i + boundary.Length];
				// A match counts only when followed by a hyphen, CR, LF, space or tab; otherwise
				// the search resumes past it.
				if (next == 0x2D ||
					next == 13 ||
					next == 10 ||
					next == 32 ||
					next == 9)
				{
					break;
				}

				i += boundary.Length;
			}

			// tail + 1 lies beyond the held bytes, so head does not match it as a marker.
			segment.Offset = i != -1 ? i : tail + 1;
		}
		
		public void SetCompleted(bool a)
		{
			base.Completed = a;
		}

		internal void SetInputBuffer(byte[] a)
		{
			atBoundary = false;
			boundary = a;
			if (head + a.Length > tail)
				Fill();
			FindBoundary();
		}

		private void Fill()
		{
			int num = tail - head; //计算剩余未读数

			// Moves unread bytes to the front so the source read can use the rest of the buffer.
			TimeHelper.CopyBlock(segment.Data, head, segment.Data, 0, num); //拷贝num数目的字节

			segment.Count -= head;
			head = 0;
			try
			{
				int num2 = this.source.Read(segment.Data, num, segment.Index - num);
				// IsFinal turns false once the source reports its end with -1.
				segment.IsFinal = (num2 != -1);
				if (num2 == -1)
				{
					num2 = 0;
				}
				tail = num + num2;
				segment.Length += num2;
			}
			catch (IOException ex)
			{
				LastException = ex;
			}
		}

		/// <summary>
		/// Replaces the buffer with one of a bytes, keeping unread data, so that a request plus a
		/// full marker can be held.
		/// </summary>
		private void Grow(int a)
		{
			int num = tail - head;
			byte[] oldData = segment.Data;
			segment.Index = a;
			segment.Data = new byte[a];

			TimeHelper.CopyBlock(oldData, head, segment.Data, 0, num); //拷贝

			head = 0;
			try
			{
				int count = this.source.Read(segment.Data, num, a - num);
				segment.IsFinal = (count != -1);
				if (count == -1)
				{
					count = 0;
				}
				tail = num + count;
				segment.Length += count;
			}
			catch (IOException ex)
			{
				LastException = ex;
			}
		}

		public override int ReadByte()
		{
			if (LastException != null)
			{
				throw LastException;
			}
			// After the source has ended, the remaining bytes are returned without a marker check,
			// then -1.
			if (!segment.IsFinal)
			{
				if (head < tail)
				{
					return segment.Data[head++];
				}
				return -1;
			}
			// Stepping over the marker yields -2 and sets atBoundary; the next search starts after
			// it.
			if (head == segment.Offset)
			{
				head += boundary.Length;
				FindBoundary();
				atBoundary = true;
				return -2;
			}
			if (head == segment.Count)
			{
				this.Fill();
				FindBoundary();
				return this.ReadByte();
			}
			return segment.Data[head++];
		}
		
		public override int Read(byte[] a, int b, int c)
		{
			if (LastException != null)
			{
				throw LastException;
			}
			if (!segment.IsFinal)
			{
				int len = c < tail - head ? c : tail - head;
				if (len == 0)
				{
					return -1;
				}
				TimeHelper.CopyBlock(segment.Data, head, a, b, len);
				head += len;
				return len;
			}
			if (head == segment.Offset)
			{
				head += boundary.Length;
				FindBoundary();
				atBoundary = true;
				return -2;
			}
			// A marker inside the requested range cuts the copy short at the marker.
			if (head + c >= segment.Offset && segment.Offset < tail)
			{
				int count = segment.Offset - head;
				TimeHelper.CopyBlock(segment.Data, head, a, b, count);
				head = segment.Offset;
				return count;
			}
			// Too few bytes are held for the request plus a marker's length, so the buffer is
			// enlarged and the read retried.
			if (head + c + boundary.Length > tail)
			{
				this.Grow(c + boundary.Length);
				FindBoundary();
				return Read(a, b, c);
			}
			if (head + c > segment.Count)
			{
				this.Fill();
				FindBoundary();
				return Read(a, b, c);
			}
			TimeHelper.CopyBlock(segment.Data, head, a, b, c);
			head += c;
			return c;
		}

		#region Buffer Members

		internal System.String ReadString(ConfigReader2 a)
		{
			byte[] array = new byte[20000];
			ByteBuffer7 buffer = new ByteBuffer7();
			System.String result;
			try
			{
				int num;
				// Stops on -1 (source end) or -2 (marker), so only the current part is gathered.
				while ((num = this.Read(array)) >= 0)
				{
					buffer.InsertBytes(array, 0, num);
				}
				result = a.ToText(buffer.ToArray());
			}
			catch (System.IO.IOException ex)
			{
				throw new AppException(ex);
			}
			return result;
		}

		internal byte[] ReadBytes()
		{
			byte[] array = new byte[20000];
			ByteBuffer7 buffer = new ByteBuffer7();
			byte[] result;
			try
			{
				int num;
				while ((num = this.Read(array)) >= 0)
				{
					buffer.InsertBytes(array, 0, num);
				}
				result = buffer.ToArray();
			}
			catch (System.IO.IOException ex)
			{
				throw new AppException(ex);
			}
			return result;
		}

		/// <summary> Read position within the Buffer. This is the NEXT character to be read.
		/// </summary>
		internal long GetPosition()
		{
			// Bytes consumed so far: 500 read in total with 100 still unread gives 400.
			long num = segment.Length - (long) (tail - head);
			return num;
		}

		internal long GetLength()
		{
			long num = segment.Length;
			long result;
			result= num;
			return result;
		}

		internal bool HasMoreData()
		{
			byte[] array = new byte[20000];
			int num;
			try
			{
				while ((num = this.Read(array)) >= 0)
				{
				}
			}
			catch (System.IO.IOException)
			{
				throw new AppException(305, MelmeTro.core.MIMEPart.Ⴃ(null, 4, 'n', 278951975));
			}
			// True when the drain ended at a marker rather than at the end of the source.
			return num == -2;
		}
		
		public override void CloseStream()
		{
			this.source.CloseStream();
		}

		#endregion Buffer Members
	}
}
