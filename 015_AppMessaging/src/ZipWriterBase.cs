/*
 * Drives an IZipOptions encoder and writes its output to a ZipWriteSink. Write feeds input in
 * slices of at most 1000 bytes and drains encoded bytes through a 4096-byte buffer until each
 * slice is consumed. WriteOutput can apply a cipher byte by byte before writing. Finish and Flush
 * set an encoder state and drain until the matching query is true, and the WriteShort, WriteInt
 * and WriteLong helpers emit little-endian integers.
 */
using System.IO;

namespace App.Messaging
{
	/// <summary>
	/// Feeds data through an encoder and writes the encoded, optionally encrypted, output.
	/// </summary>
	internal class ZipWriterBase
	{
		protected internal TraditionalEncryption cipher;
		private byte[] buffer;
		protected internal IZipOptions codec;
		protected internal ZipWriteSink output;

		public ZipWriterBase(ZipWriteSink output, IZipOptions codec)
		{
			this.output = output;
			buffer = new byte[4096];
			this.codec = codec;
		}

		/// <summary>
		/// CompressionStream is the default codec.
		/// </summary>
		public ZipWriterBase(ZipWriteSink output) : this(output, new CompressionStream())
		{
		}

		/// <summary>
		/// Takes effect only when the codec is a CompressionStream. Other codecs ignore the level.
		/// </summary>
		public void SetOption(int level)
		{
			if (codec is CompressionStream)
			{
				((CompressionStream)codec).SetLevel(level);
			}
		}

		private int DeflateChunk()
		{
			int length = codec.Process(buffer, 0, buffer.Length);
			WriteOutput(buffer, length);
			return length;
		}

		public void WriteOutput(byte[] data, int length)
		{
			if (cipher != null)
			{
				for (int i = 0; i < length; i++)
				{
					// Each byte is XORed with the current key byte, and then the keys are updated
					// with the plain byte. Swapping these two steps would change every byte that
					// follows.
					byte encrypted = (byte)(data[i] ^ cipher.NextKeyByte());
					cipher.UpdateKeys(data[i]);
					data[i] = encrypted;
				}
			}
			if (length > 0)
			{
				output.Write(data, 0, length);
			}
		}

		public virtual void Write(byte[] data, int offset, int count)
		{
			while (count > 0)
			{
				// For example, 2500 bytes are fed as 1000, 1000 and 500.
				int chunk = count < IZipOptions.ChunkSize ? count : IZipOptions.ChunkSize;
				codec.SetInputRange(data, offset, chunk);
				while (!codec.IsInputConsumed())
				{
					// No output while input is still queued means no progress was made, so the
					// method throws instead of looping.
					if (DeflateChunk() <= 0 && !codec.IsInputConsumed())
					{
						throw new IOException("Failed to deflate input.");
					}
				}
				offset += chunk;
				count -= chunk;
			}
		}

		public virtual void Finish()
		{
			codec.BeginFlush();
			while (!codec.IsFinished())
			{
				DeflateChunk();
			}
			output.Flush();
		}

		public virtual void Flush()
		{
			codec.BeginFinish();
			while (!codec.IsIdle())
			{
				if (DeflateChunk() <= 0 && !codec.IsIdle())
				{
					throw new MailException(199, "Unable to deflate all input.");
				}
			}
			// After draining, codec.Flush pads any partial bits with an empty stored block and
			// returns the bytes that were left.
			int length = codec.Flush(buffer, 0, buffer.Length);
			WriteOutput(buffer, length);
			output.Flush();
		}

		public virtual void Dispose()
		{
			output.Close();
		}

		protected internal void WriteShort(int value)
		{
			output.WriteByte((byte)value);
			output.WriteByte((byte)(value >> 8));
		}

		/// <summary>
		/// Writes the low byte first. For example, 0x12345678 is written as 78 56 34 12.
		/// </summary>
		protected internal void WriteInt(int value)
		{
			WriteShort(value);
			WriteShort(value >> 16);
		}

		protected internal void WriteLong(long value)
		{
			WriteInt((int)value);
			WriteInt((int)(value >> 32));
		}
	}
}
