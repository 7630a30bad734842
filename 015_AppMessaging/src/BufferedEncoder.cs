/*
 * Wraps a StreamEncoder in the IZipOptions state machine, handing itself to the encoder as its
 * IZipChecksumSink. Process feeds every queued input byte to the encoder and always returns 0, so
 * encoded bytes leave through ForwardWrite to the sink set with SetSink rather than through the
 * BitWriter.
 */
using System;

namespace App.Messaging
{
	/// <summary>
	/// Encoder that passes its input through a stream encoder and forwards the result to a sink.
	/// </summary>
	internal sealed class BufferedEncoder : IZipOptions, IZipEntryAware, IZipChecksumSink
	{
		private StreamEncoder encoder;
		private IZipChecksumSink sink;
		private int codeBits = 16;

		public BufferedEncoder(int codeBits)
		{
			this.codeBits = codeBits;
			state = StateIdle;
			bits = new BitWriter();
			Reset();
		}

		public override int Process(byte[] buffer, int offset, int count)
		{
			try
			{
				if (state == StateFlush)
				{
					if (encoder == null)
					{
						// Flushing before any input was processed still creates an encoder, so
						// that Finish can run.
						encoder = new StreamEncoder((ByteStream2)null, codeBits, this, count);
					}
					encoder.Finish();
					state = StateFinish;
					return 0;
				}
				if (state == StateIdle)
				{
					state = StateDone;
					// A count of 0 or less falls back to 4096.
					encoder = new StreamEncoder((ByteStream2)null, codeBits, this, count > 0 ? count : 4096);
				}
				if (state == StateDone && !IsInputConsumed())
				{
					while (true)
					{
						int value = ReadInputByte();
						if (value == -1)
						{
							break;
						}
						encoder.Encode(value);
					}
				}
			}
			catch (Exception)
			{
				// Every failure, whatever its cause, surfaces as code 104.
				throw new MailException(104, "Error encoding data.");
			}
			return 0;
		}

		public void SetSink(IZipChecksumSink sink)
		{
			this.sink = sink;
		}

		public void ForwardWrite(byte[] buffer, int offset, int count)
		{
			if (sink != null)
			{
				try
				{
					sink.ForwardWrite(buffer, offset, count);
				}
				catch (Exception)
				{
				}
			}
			bytesProcessed += count;
		}
	}
}
