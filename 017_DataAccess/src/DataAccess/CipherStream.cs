using System.IO;

namespace DataAccess
{
	/// <summary>
	/// The deflate engine of 017's compressing writers (ChecksumWriterBase, ChecksumWriter): 015's
	/// DeflateEngine under the names these callers use. Input goes to the codec (a DecoderBase,
	/// DeflateCompressor by default) in slices of at most 1000 bytes; what the codec produces goes
	/// to the output (ZlibCompressStream) through a 4096-byte buffer. The failures carry no text:
	/// 017's messages are hidden strings.
	/// </summary>
	internal partial class CipherStream
	{
		protected internal DecoderBase codec;

		protected internal IStreamOperations output;

		private byte[] buffer;

		public CipherStream(IStreamOperations output, DecoderBase codec)
		{
			this.output = output;
			this.buffer = new byte[4096];
			this.codec = codec;
		}

		public CipherStream(IStreamOperations output) : this(output, new DeflateCompressor())
		{
		}

		public void ApplyLevel(int level)
		{
			if (this.codec is DeflateCompressor)
			{
				((DeflateCompressor)this.codec).SetCompressionLevel(level);
			}
		}

		private int TransformChunk()
		{
			int produced = this.codec.Read(this.buffer, 0, this.buffer.Length);
			this.DecryptBuffer(this.buffer, produced);
			return produced;
		}

		/// <summary>
		/// Hands bytes the codec produced (or a bzip2 block encoder's output) to the output.
		/// </summary>
		public void DecryptBuffer(byte[] data, int count)
		{
			if (count > 0)
			{
				this.output.WriteStreamBytes(data, 0, count);
			}
		}

		public void WriteChunked(byte[] data, int offset, int count)
		{
			while (count > 0)
			{
				int chunk = count < 1000 ? count : 1000;
				this.codec.SetInput(data, offset, chunk);
				while (!this.codec.InputEmpty())
				{
					// A pass that produces nothing while input remains would loop forever.
					if (this.TransformChunk() <= 0 && !this.codec.InputEmpty())
					{
						throw new IOException();
					}
				}
				offset += chunk;
				count -= chunk;
			}
		}

		/// <summary>
		/// Finishes the stream: the codec ends its last block and everything goes out.
		/// </summary>
		public void CopyFromStream()
		{
			this.codec.BeginStream();
			while (!this.codec.IsFinished())
			{
				this.TransformChunk();
			}
			this.output.FlushStream();
		}

		/// <summary>
		/// A sync flush: the codec empties its input and closes with an empty stored block.
		/// </summary>
		public void FlushAll()
		{
			this.codec.EndStream();
			while (!this.codec.IsIdle())
			{
				if (this.TransformChunk() <= 0 && !this.codec.IsIdle())
				{
					throw new ProtocolException(199, null);
				}
			}
			int remaining = this.codec.ReadAndFlush(this.buffer, 0, this.buffer.Length);
			if (remaining > 0)
			{
				this.output.WriteStreamBytes(this.buffer, 0, remaining);
			}
			this.output.FlushStream();
		}

		/// <summary>
		/// Writes two bytes, low byte first, past the codec.
		/// </summary>
		public void WriteHeader(int value)
		{
			this.output.SeekStream((byte)value);
			this.output.SeekStream((byte)(value >> 8));
		}

		public void WriteInt32(int value)
		{
			this.WriteHeader(value);
			this.WriteHeader(value >> 16);
		}
	}
}
