using System;
using System.Threading;
using DataAccess;

namespace DataAccess
{
	/// <summary>
	/// Serves reads from a read-ahead buffer while one is attached, and passes every call straight
	/// to the wrapped stream once the buffer is null.
	/// </summary>
	internal sealed class BufferedStreamWrapper : ByteStream
	{
		// Nested Types
		internal sealed class ConnectionInfo
		{
			// Fields
			internal string Label;
			internal string Address;
			internal string Token;
			internal long TotalBytes;
			internal byte[] Payload;
			internal ByteStream FirstSegment;
			internal ByteStream LastSegment;
			internal bool Connected;
			internal bool Enabled;
			internal byte[] Checksum;

			internal ConnectionInfo()
			{
			}
		}


		// Fields
		private byte[] buffer;

		/// <summary>
		/// Index of the next buffered byte to hand out; it stays at or below state.Position.
		/// </summary>
		private int readOffset;

		/// <summary>
		/// state.Position counts the valid bytes in buffer, not the offset in the wrapped stream.
		/// </summary>
		private ChunkWriter.ChunkState state;

		// Methods
		public BufferedStreamWrapper(System.IO.Stream a)
		{
			this.state = new ChunkWriter.ChunkState();
			this.buffer = null;
			int b = 0;
			this.state.Position = b;
			this.readOffset = 0;
			object c = a;
			this.state.Stream = (c as System.IO.Stream);
			return;
		}

		private void FillBuffer()
		{
			// Nothing to do when there is no buffer or it is already full, so repeated calls cost
			// nothing.
			if (this.buffer == null || this.state.Position >= this.buffer.Length)
			{
				return;
			}
			int a = CommandDispatchHandler.ReadFully<System.IO.Stream>(this.state.Stream, this.buffer, this.state.Position, (this.buffer.Length - this.state.Position), '|', 47);
			this.state.Position += a;
		}

		public override bool CanRead
		{
			get
			{
				return nsoftware.IPWorks.DefaultEXMLpEvents.CheckStreamCapability<System.IO.Stream>(this.state.Stream, 404, 490);
			}
		}

		public override bool CanSeek
		{
			get
			{
				return nsoftware.IPWorks.DefaultEXMLpEvents.CheckStreamCapability<System.IO.Stream>(this.state.Stream, 645, 760);
			}
		}

		public override bool CanWrite
		{
			get
			{
				return EvdeFen.Functions.CONTAINS.CheckWritable<System.IO.Stream>(this.state.Stream, 852, 881);
			}
		}

		public override void Flush()
		{
			ProfileSettings2.FlushStream<System.IO.Stream>(this.state.Stream, 811, 868);
			return;
		}

		internal static System.Threading.SynchronizationContext GetSyncContext(short a, int b)
		{
			// The current context is returned only when b XOR a equals 89; otherwise the result is
			// null.
			if (((b ^ a) - 89) == 0)
			{
				return System.Threading.SynchronizationContext.Current;
			}
			return null;
		}

		public override long Length
		{
			get
			{
				return ExceptionHelper.GetStreamLength<System.IO.Stream>(this.state.Stream, 'ͳ', '̒');
			}
		}

		public override long Position
		{
			get
			{
				if (this.buffer == null)
				{
					return Pkcs1Padder.GetStreamOffset<System.IO.Stream>(this.state.Stream, 737, 722);
				}
				// Logical position is the wrapped position minus the bytes filled plus those
				// consumed. For example, wrapped at 100 with 40 filled and 10 read gives 70.
				return Pkcs1Padder.GetStreamOffset<System.IO.Stream>(this.state.Stream, 867, 848) - this.state.Position + this.readOffset;
			}
			set
			{
				if (this.buffer == null)
				{
					this.state.Stream.Position = value;
					return;
				}
				// Offset in the wrapped stream that buffer[0] corresponds to.
				long a = Pkcs1Padder.GetStreamOffset<System.IO.Stream>(this.state.Stream, 223, 236) - this.state.Position;
				// A target outside the buffer's span drops the buffer, so later calls go straight
				// to the wrapped stream.
				if (value < a || value >= a + this.buffer.Length)
				{
					this.buffer = null;
					this.state.Stream.Position = value;
					return;
				}
				// Fill first so a target inside the span can be reached if the wrapped stream
				// supplies those bytes.
				this.FillBuffer();
				// The target lies in the span but past the bytes actually read, so it cannot be
				// served.
				if (value >= a + this.state.Position)
				{
					throw new System.Exception("position not supported");
				}
				this.readOffset = (int)(value - a);
			}
		}

		public override int Read(byte[] a, int b, int c)
		{
			if (this.buffer == null)
			{
				return this.state.Stream.Read(a, b, c);
			}
			this.FillBuffer();
			// d is the byte count taken from the buffer, bounded by the request and the unread
			// filled bytes.
			int d = TableBuilder.ComputeSlot(c, this.state.Position - this.readOffset, 546, 'Ƀ');
			ByteArrayBridge.CopyArray<System.Array, System.Array>(this.buffer, this.readOffset, a, b, d, 100, 35);
			this.readOffset += d;
			b += d;
			c -= d;
			// Only once the buffer is full and drained does the rest of the request go to the
			// wrapped stream. The buffer is dropped, and both counts are returned together.
			if (this.state.Position >= this.buffer.Length && c != 0)
			{
				this.buffer = null;
				return CommandDispatchHandler.ReadFully<System.IO.Stream>(this.state.Stream, a, b, c, 'ć', 340) + d;
			}
			return d;
		}

		public override long Seek(long a, System.IO.SeekOrigin b)
		{
			return AesManagedCipher.SeekPosition<System.IO.Stream>(this.state.Stream, a, b, 525, 541);
		}

		public override void SetLength(long a)
		{
			SharedState.SetStreamLength<System.IO.Stream>(this.state.Stream, a, 825, '͕');
		}

		public override void Write(byte[] a, int b, int c)
		{
			MelmeTro.Formatters.mathround.WriteSegment<System.IO.Stream>(this.state.Stream, a, b, c, 'Β', 1005);
		}

		public override void CloseStream()
		{
			base.CloseStream();
			if (this.state.Stream != null)
			{
				MelmeTro.core.PreEvalModifier.CloseStream<System.IO.Stream>(this.state.Stream, 465, 'ǀ');
				// Nulling the stream makes a second Close skip the inner close.
				this.state.Stream = null;
			}
		}


	}
}
