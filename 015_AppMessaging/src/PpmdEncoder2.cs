/*
 * Encodes through a PPMd model in the IZipOptions states. The first Process call writes a two-byte
 * header and allocates the model. Later calls encode input and drain bits into the caller's
 * buffer. Flush encodes a closing context and moves to StateFinish. started records whether the
 * header was already written, so a flush right after idle writes it exactly once.
 */
using System;

namespace App.Messaging
{
	/// <summary>
	/// Block encoder based on a PPMd model.
	/// </summary>
	internal sealed class PpmdEncoder2 : IZipOptions
	{
		private bool started;
		private PpmdModel2 model;
		private int order = 16;
		private int memorySize = 64;

		public PpmdEncoder2(int order, int memorySize)
		{
			this.order = order;
			this.memorySize = memorySize;
			bits = new BitWriter();
			state = StateIdle;
			bytesProcessed = 0L;
			window = new byte[FullMask16];
			readyFlag = 0;
			stage = 0;
			Reset();
		}

		public override int Process(byte[] buffer, int offset, int count)
		{
			try
			{
				if (state == StateFlush)
				{
					if (!started)
					{
						// Packs order - 1 into the low 4 bits and memorySize - 1 above them.
						// Example: order 6 and size 16 give 5 | 240 = 245, written as bytes 245
						// and 0.
						int header = FullMask16 & (order - 1 | memorySize - 1 << 4);
						bits.WriteBits(header & 255, 8);
						bits.WriteBits(header >> 8 & 255, 8);
					}
					if (model == null)
					{
						model = new PpmdModel2(order, memorySize);
						if (!model.Allocate(0L))
						{
							throw new MailException(153, "Memory allocation for PPMd failed!");
						}
					}
					// The context is built without this encoder, unlike the one in the StateDone
					// branch.
					PpmdModel2.EncodeContext endContext = new PpmdModel2.EncodeContext();
					model.Encode(endContext, bits);
					int flushed = ProcessChunk(buffer, offset, count);
					state = StateFinish;
					started = false;
					return flushed;
				}
				if (state == StateIdle)
				{
					int header = FullMask16 & (order - 1 | memorySize - 1 << 4);
					bits.WriteBits(header & 255, 8);
					bits.WriteBits(header >> 8 & 255, 8);
					model = new PpmdModel2(order, memorySize);
					if (!model.Allocate(0L))
					{
						throw new MailException(153, "Memory allocation for PPMd failed!");
					}
					state = StateDone;
				}
				if (state == StateDone)
				{
					started = true;
					PpmdModel2.EncodeContext context = new PpmdModel2.EncodeContext(this);
					int result = model.Encode(context, bits);
					int written = ProcessChunk(buffer, offset, count);
					// A result of 1 from the model ends encoding.
					if (result == 1)
					{
						state = StateFinish;
					}
					return written;
				}
			}
			catch (Exception)
			{
				// Any failure, including a failed allocation, surfaces as code 101.
				throw new MailException(101, "Error encoding data.");
			}
			return 0;
		}
	}
}
