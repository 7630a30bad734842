/*
 * Packs variable-width bit fields into bytes and hands them out to callers. ByteStreamBase keeps
 * an input window that callers set with SetInput and read with ReadByte, plus a progress state and
 * a running byte total. Its BitWriter collects bits least significant first and stores them in a
 * buffer that grows as needed. ReadInto and ReadFromBuffer both copy bytes out through
 * BitWriter.DrainTo. The remaining helpers return a value only when two key arguments XOR to an
 * expected constant.
 */
namespace DataAccess
{
	internal sealed class ConfigSection
	{
		internal string name = ResponseParser.DecodeStringAlternate(6, 333513044, 'Â');
		internal string value = ResponseParser.DecodeStringAlternate(5, 333513047, '¼');
		internal DbCommandFactory commandFactory = null;
		public ConfigSection()
		{
		}
		/// <summary>
		/// Runs once before first use, so the resource resolver is registered before the field
		/// initializers call the string decoder.
		/// </summary>
		static ConfigSection()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}
	}
	internal sealed class ValueRecord : ConnectionContext2
	{
		public ValueRecord()
		{
		}
		static ValueRecord()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}
		internal static object GetConnectionValue<TBuilder, TKey>(TBuilder a, TKey b, char c, short d) where TBuilder : System.Data.Common.DbConnectionStringBuilder where TKey : class
		{
			object f = null;
			// Any other key pair returns null rather than reading the builder.
			if (((c ^ d) - 43) == 0)
			{
				f = a[(string)(object)b];
			}
			return f;
		}
	}
	internal abstract class ByteStreamBase
	{
		internal byte[] Output;
		internal int Data;
		internal int State;
		internal byte[] Window;
		internal int Position;
		internal int Limit;
		internal long TotalBytes;
		internal BitWriter Bits;
		internal int ProgressState;
		internal bool Finished;
		public abstract int ReadBytes(byte[] p0, int p1, int p2);
		/// <summary>
		/// Leaves the input window untouched and clears only the counters and the pending output.
		/// </summary>
		public virtual void Reset()
		{
			this.ProgressState = 0;
			this.TotalBytes = 0;
			this.Bits.ResetCounters();
			this.Data = 1;
			this.State = 1;
		}
		public long GetPosition()
		{
			long position = this.TotalBytes;
			return position;
		}
		public bool CanRead()
		{
			// True only when the input window is fully consumed and no output bytes are waiting.
			bool result = (this.Position == this.Limit) ? this.Bits.IsEmpty() : false;
			return result;
		}
		public bool IsFlushed()
		{
			// ProgressState 2 is never set in this class, so a subclass must set it for this to
			// return true.
			bool result = (this.ProgressState == 2) ? this.Bits.IsEmpty() : false;
			return result;
		}
		public bool IsReadyForOutput()
		{
			bool result = (this.ProgressState == 0) ? this.Bits.IsEmpty() : false;
			return result;
		}
		public int ReadInto(byte[] a, int b, int c)
		{
			int d = this.Bits.DrainTo(a, b, c);
			this.TotalBytes += d;
			return d;
		}
		/// <summary>
		/// Unlike ReadInto, bytes drained here are not added to TotalBytes.
		/// </summary>
		public int ReadFromBuffer(byte[] a, int b, int c)
		{
			if (this.Bits.BitCount > 0)
			{
				// Writes three zero bits and pads to a byte boundary. It then writes a 16-bit zero
				// followed by its complement 65535, so the partial byte is closed before the
				// drain.
				this.Bits.WriteBits(0, 3);
				this.Bits.Flush();
				this.Bits.WriteBits(0, 16);
				this.Bits.WriteBits(65535, 16);
			}
			int d = this.Bits.DrainTo(a, b, c);
			return d;
		}
		public void SetInput(byte[] a, int b, int c)
		{
			this.Window = a;
			this.Position = b;
			// Limit is exclusive: SetInput(buf, 10, 5) reads indices 10 to 14.
			this.Limit = b + c;
		}
		public void BeginRead()
		{
			this.ProgressState = 1;
		}
		public void FinishWriting()
		{
			this.ProgressState = 3;
		}
		internal int ReadByte()
		{
			int result;
			if (this.Position >= this.Limit)
			{
				result = -1;
			}
			else
			{
				// The mask gives 0 to 255, so -1 can only mean the input is exhausted.
				result = this.Window[this.Position++] & 255;
			}
			return result;
		}
		protected ByteStreamBase()
		{
		}
		internal static int GetDatePart(ref System.DateTime a, char b, int c)
		{
			int e;
			// With the keys XORing to 13, 14 or 15 this returns the hour, the day of the year or
			// the millisecond. Any other pair returns c unchanged.
			switch ((c ^ b) - 13)
			{
				case 0:
					e = a.Hour;
					break;
				case 1:
					e = a.DayOfYear;
					break;
				case 2:
					e = a.Millisecond;
					break;
				default:
					e = c;
					break;
			}
			return e;
		}
		internal sealed class Description
		{
			internal int Count;
			internal byte[] Source;
			internal byte[] Target;
			internal App.Messaging.HuffmanDecoder Frame;
			internal Description()
			{
			}
		}

		internal static int HourOf(ref System.DateTime date, char key1, int key2)
		{
			return date.Hour;
		}
	}
	internal sealed class BitWriter
	{
		protected internal byte[] Buffer;
		internal int Count;
		internal int WritePosition;
		internal int Accumulator;
		internal int BitCount;
		internal int Capacity;
		public BitWriter()
		{
			this.Buffer = new byte[33068];
			// Capacity is the buffer length minus 20, as Grow also sets it. This leaves room for
			// the two-byte writes after the check.
			this.Capacity = 33048;
		}
		public void ResetCounters()
		{
			this.Count = 0;
			this.WritePosition = 0;
			this.BitCount = 0;
		}
		public void Grow()
		{
			byte[] destinationArray = new byte[this.Buffer.Length * 2];
			TimeHelper.CopyBlock(this.Buffer, 0, destinationArray, 0, this.Buffer.Length);
			this.Buffer = destinationArray;
			this.Capacity = this.Buffer.Length - 20;
		}
		public void Flush()
		{
			if (this.WritePosition == this.Buffer.Length)
			{
				this.Grow();
			}
			// A count of 9 to 15 pending bits needs two bytes, and a count of 1 to 8 needs one.
			if (this.BitCount > 0)
			{
				this.Buffer[this.WritePosition++] = (byte)this.Accumulator;
				if (this.BitCount > 8)
				{
					this.Buffer[this.WritePosition++] = (byte)(this.Accumulator >> 8);
				}
			}
			this.Accumulator = 0;
			this.BitCount = 0;
		}
		public void WriteBits(int a, int b)
		{
			// b must cover every set bit of a, or the extra high bits merge into later fields. For
			// example, with 14 bits pending, WriteBits(5, 3) reaches 17 bits. Two bytes are
			// emitted, and one bit of value 1 stays pending.
			this.Accumulator |= a << this.BitCount;
			this.BitCount += b;
			if (this.BitCount >= 16)
			{
				if (this.WritePosition > this.Capacity)
				{
					this.Grow();
				}
				this.Buffer[this.WritePosition++] = (byte)this.Accumulator;
				this.Buffer[this.WritePosition++] = (byte)(this.Accumulator >> 8);
				this.Accumulator >>= 16;
				this.BitCount -= 16;
			}
		}
		public bool IsEmpty()
		{
			bool result = this.WritePosition == 0;
			return result;
		}
		public int DrainTo(byte[] a, int b, int c)
		{
			// Moves one whole pending byte into the buffer. Up to 7 bits stay in the accumulator.
			if (this.BitCount >= 8)
			{
				this.Buffer[this.WritePosition++] = (byte)this.Accumulator;
				this.Accumulator >>= 8;
				this.BitCount -= 8;
			}
			c = TableBuilder.ComputeSlot(c, this.WritePosition - this.Count, 775, 'ͦ');
			TimeHelper.CopyBlock(this.Buffer, this.Count, a, b, c);
			this.Count += c;
			// When every written byte has been drained, both indices return to 0, which is the
			// state IsEmpty checks.
			if (this.Count == this.WritePosition)
			{
				this.WritePosition = this.Count = 0;
			}
			return c;
		}
		static BitWriter()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}
		internal static string FormatLong<TFormat>(ref long a, TFormat b, int c, char d) where TFormat : class
		{
			object f = null;
			// Returns null unless the keys XOR to 98.
			if (((c ^ d) - 98) == 0)
			{
				f = a.ToString((string)(object)b);
			}
			return f as string;
		}

		internal static string LongToString<T0>(ref long value, T0 format, int key1, char key2) where T0 : class
		{
			return value.ToString((string)(object)format);
		}
	}
}
