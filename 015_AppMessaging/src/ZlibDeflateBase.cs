/*
 * Compresses everything written through a ZipWriterBase into a ZipWriteSink. Subclasses fill in
 * WriteHeader and WriteTrailer. The header is written once, before the first data or at close, and
 * CloseStream finishes the writer, appends the trailer, then flushes and closes the output.
 */
using System;
using System.IO;

namespace App.Messaging
{
	/// <summary>
	/// Output stream that compresses everything written to it.
	/// </summary>
	internal class ZlibDeflateBase : ByteStream2
	{
		protected internal ZipWriterBase writer;
		protected internal ZipWriteSink output;
		protected internal bool headerWritten;
		/// <summary>
		/// Every constructor sets this to false.
		/// </summary>
		internal bool closed = true;

		public ZlibDeflateBase()
		{
			output = null;
			writer = null;
			closed = false;
		}

		public ZlibDeflateBase(ByteStream2 stream)
		{
			output = new ZipBufferedOutput(stream, null);
			writer = new ZipWriterBase(output);
			headerWritten = false;
			closed = false;
		}

		internal void SetChecksumEnabled(bool enabled)
		{
			if (output != null)
			{
				// Forwards to SetCloseOnFinish, and only when an output exists.
				output.SetCloseOnFinish(enabled);
			}
		}

		internal void SetCompressionLevel(int level)
		{
			writer.SetOption(level);
		}

		protected internal virtual void WriteHeader()
		{
		}

		protected internal virtual void WriteTrailer()
		{
		}

		public override void WriteByte(int value)
		{
			byte[] single = new byte[1];
			single[0] = (byte)value;
			Write(single, 0, 1);
		}

		public override void WriteBytes(byte[] data)
		{
			Write(data, 0, data.Length);
		}

		public override void Write(byte[] data, int offset, int count)
		{
			if (closed)
			{
				throw new IOException("Output stream was already closed.");
			}
			// offset + count may not pass the end of the array.
			if (offset < 0 || offset + count > data.Length)
			{
				throw new Exception("Array index out of bounds.");
			}
			if (!headerWritten)
			{
				WriteHeader();
				headerWritten = true;
			}
			writer.Write(data, offset, count);
		}

		public override void CloseStream()
		{
			if (closed)
			{
				return;
			}
			// An empty stream still gets a header.
			if (!headerWritten)
			{
				WriteHeader();
			}
			writer.Finish();
			WriteTrailer();
			output.Flush();
			output.Close();
			// Later calls return at once, so closing twice is harmless.
			closed = true;
		}

		public override void Flush()
		{
			if (closed)
			{
				throw new IOException("Output stream was already closed.");
			}
			writer.Flush();
			output.Flush();
		}

		protected internal void WriteShort(int value)
		{
			writer.WriteShort(value);
		}

		protected internal void WriteInt(int value)
		{
			writer.WriteInt(value);
		}

		/// <summary>
		/// The int is widened with its sign, so WriteLong(-1) writes eight 0xFF bytes.
		/// </summary>
		protected internal void WriteLong(int value)
		{
			writer.WriteLong(value);
		}
	}
}
