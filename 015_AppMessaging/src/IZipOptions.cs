/*
 * Abstract base for a block encoder. SetInputRange queues a slice of input, and Process,
 * implemented by a subclass, returns encoded bytes that are staged in a BitWriter. The state field
 * together with whether that BitWriter is empty drives IsInputConsumed, IsFinished and IsIdle,
 * which ZipWriterBase polls between calls. bits is not created here, so it must be assigned before
 * Reset or any of these queries runs.
 */
namespace App.Messaging
{
	/// <summary>
	/// Base for block encoders that take queued input and hand out the encoded bytes.
	/// </summary>
	internal abstract class IZipOptions
	{
		internal const int StateIdle = 0;
		internal const int StateFlush = 1;
		internal const int StateFinish = 2;
		internal const int StateDone = 3;
		internal const int FullMask16 = 65535;
		internal const short NoByte = -1;
		internal const int EndCode = 257;
		public const int ChunkSize = 1000;

		internal byte[] window;
		internal int readyFlag;
		internal int stage;
		internal byte[] inputBuffer;
		internal int inputPos;
		internal int inputEnd;
		internal long bytesProcessed;
		internal BitWriter bits;
		internal int state;

		protected IZipOptions()
		{
		}

		public abstract int Process(byte[] buffer, int offset, int count);

		public virtual void Reset()
		{
			state = StateIdle;
			bytesProcessed = 0L;
			bits.Reset();
			readyFlag = 1;
			stage = 1;
		}

		public long GetBytesProcessed()
		{
			return bytesProcessed;
		}

		/// <summary>
		/// True only when all queued input has been read and no encoded bytes are still waiting in
		/// bits.
		/// </summary>
		public bool IsInputConsumed()
		{
			return inputPos == inputEnd && bits.IsEmpty();
		}

		public bool IsFinished()
		{
			return state == StateFinish && bits.IsEmpty();
		}

		public bool IsIdle()
		{
			return state == StateIdle && bits.IsEmpty();
		}

		public int ProcessChunk(byte[] buffer, int offset, int count)
		{
			// Copies bytes that are already encoded and adds them to bytesProcessed. The count
			// therefore measures output handed out, not input read.
			int read = bits.Read(buffer, offset, count);
			bytesProcessed += read;
			return read;
		}

		public int Flush(byte[] buffer, int offset, int count)
		{
			if (bits.bitCount > 0)
			{
				// An empty stored block aligns the output to a byte boundary.
				bits.WriteBits(0, 3);
				bits.FlushBits();
				// A length of 0 followed by its ones' complement, 65535, forms the stored block's
				// two length fields.
				bits.WriteBits(0, 16);
				bits.WriteBits(FullMask16, 16);
			}
			return bits.Read(buffer, offset, count);
		}

		public void SetInput(byte[] input)
		{
			SetInputRange(input, 0, input.Length);
		}

		public void SetInputRange(byte[] input, int offset, int count)
		{
			inputBuffer = input;
			inputPos = offset;
			inputEnd = offset + count;
		}

		public void BeginFlush()
		{
			state = StateFlush;
		}

		public void BeginFinish()
		{
			state = StateDone;
		}

		internal int ReadInputByte()
		{
			if (inputPos < inputEnd)
			{
				// Masking gives 0 to 255 for a real byte, so -1 can only mean the queued input is
				// used up.
				return inputBuffer[inputPos++] & 255;
			}
			return -1;
		}
	}
}
