/*
 * Wraps a compressor and a zlib decompression stream around in-memory buffers and turns their
 * IOExceptions into AppException. The compressor is built on the first CompressRange call and kept
 * afterwards, so its state carries across calls, and each call returns only the bytes that call
 * produced. Decompressing goes through a BufferStream: the first input creates it and the stream
 * reading from it, and later input is appended to it. Finish closes whichever of the two parts was
 * created.
 */
using System.IO;

namespace DataAccess
{
	internal sealed class DeflateCodec
	{
		public DeflateCodec()
		{
			this.outputBuffer = null;
			this.decompression.Header = null;
			this.compressor = null;
			this.decompression.Body = null;
			this.level = 4;
		}

		public byte[] Compress(byte[] data)
		{
			return this.CompressRange(data, 0, data.Length);
		}

		public byte[] CompressRange(byte[] data, int offset, int count)
		{
			checked
			{
				byte[] result;
				try
				{
					if (this.outputBuffer == null)
					{
						this.outputBuffer = new MemoryStream();
						this.compressor = new Compressor(new ByteStream(this.outputBuffer));
						this.compressor.Finish(true);
						this.compressor.SetLevel(this.level);
					}
					this.compressor.Write(data, offset, count);
					this.compressor.Flush();
					result = this.outputBuffer.ToArray();
					// Emptying the output here keeps the next call from returning these bytes
					// again.
					this.outputBuffer.SetLength(0L);
				}
				catch (IOException exception)
				{
					throw new AppException(exception);
				}
				return result;
			}
		}

		public byte[] DecompressRange(byte[] data, int offset, int count)
		{
			checked
			{
				this.WriteInput(data, offset, count);
				// Decompressed bytes are drained through a 2000-byte scratch array until a read
				// yields nothing. For example, 4500 bytes arrive as 2000, 2000 and 500.
				byte[] array = new byte[2000];
				ByteBuffer7 output = new ByteBuffer7();
				int num = this.ReadChunk(array, 0, array.Length);
				while (num > 0)
				{
					output.InsertBytes(array, 0, num);
					num = this.ReadChunk(array, 0, array.Length);
				}
				return output.ToArray();
			}
		}

		public void WriteInput(byte[] data, int offset, int count)
		{
			try
			{
				// Only the first call builds the stream pair, and later calls feed the same
				// BufferStream.
				if (this.decompression.Header == null)
				{
					this.decompression.Header = new BufferStream(StringDecoder.SliceBytes(data, offset, count));
					this.decompression.Body = new ZlibDecompressStream(this.decompression.Header);
					this.decompression.Body.SetEnded(true);
					this.decompression.Body.SetAtEnd(true);
				}
				else
				{
					this.decompression.Header.Write(data, offset, count);
				}
			}
			catch (IOException exception)
			{
				throw new AppException(exception);
			}
		}

		public int ReadChunk(byte[] data, int offset, int count)
		{
			int result;
			try
			{
				result = this.decompression.Body.Read(data, offset, count);
			}
			catch (IOException exception)
			{
				throw new AppException(exception);
			}
			return result;
		}

		public void Finish()
		{
			try
			{
				if (this.compressor != null)
				{
					this.compressor.CloseStream();
				}
				if (this.decompression.Body != null)
				{
					this.decompression.Body.CloseStream();
				}
			}
			catch (IOException exception)
			{
				throw new AppException(exception);
			}
		}

		/// <summary>
		/// The level is read only when the compressor is created, so it has an effect only before
		/// the first compression.
		/// </summary>
		public void SetLevel(int level)
		{
			this.level = level;
		}

		private MemoryStream outputBuffer = null;

		private Compressor compressor = null;

		private int level = 4;

		private CaldavEventRelay.BufferPair decompression;
	}
}
