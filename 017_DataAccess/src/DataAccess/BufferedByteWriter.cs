/*
 * Packs written bytes into length-prefixed packets. WriteHeader reserves a four-byte header made
 * of three length bytes followed by the low byte of its argument. WriteBytes fills the current
 * packet, rewrites its length after each copy, and starts a new header whenever a maximum-size
 * packet fills. WriteHeader must be called before WriteBytes.
 */
using System;

namespace DataAccess
{
	internal sealed class BufferedByteWriter : Remote.Common.CoreWriter
	{
		private byte[] buffer;
		private int chunkLength;
		private static int maxPacketSize;
		private OpenpgpComponentBase.KeyRecord record;

		static BufferedByteWriter()
		{
			QueryNormalizer2.RegisterResourceResolver();
			// 16777215 is 0xFFFFFF, the largest value the three-byte length field can hold.
			maxPacketSize = 16777215;
		}

		public BufferedByteWriter(int _maxSize, SessionConnectorBase _sbl)
		{
			record = new OpenpgpComponentBase.KeyRecord();
			Position = 0;
			chunkLength = 0;
			record.Index = 0;
			base.ChunkSize = TableBuilder.ComputeSlot(_maxSize, maxPacketSize, 782, '\u036F');
			Position = 0;

			buffer = new byte[_maxSize + 4];
			record.Signature = _sbl;
		}

		public void WriteHeader(int vc)
		{
			int left = buffer.Length - Position;
			// Doubles the buffer when less than one chunk of space remains, keeping the bytes
			// already written.
			if (left < base.ChunkSize)
			{
				byte[] data = new byte[buffer.Length * 2];
				Array.Copy(buffer, 0, data, 0, Position);
				buffer = data;
			}

			buffer[Position] = 0;
			buffer[Position + 1] = 0;
			buffer[Position + 2] = 0;
			buffer[Position + 3] = (byte)(vc & 255);

			uint ouint = (uint)Position;
			// Remembers where this header sits so WriteChunkLength can patch its length later.
			record.Index = (int)ouint;
			chunkLength = 0;
			Position += 4;
		}

		private void WriteChunkLength(int vc)
		{
			// The length is stored little-endian; for example, 300 is written as the bytes 44, 1,
			// 0.
			buffer[record.Index] = (byte)(255 & vc);
			buffer[record.Index + 1] = (byte)(255 & (vc >> 8));
			buffer[record.Index + 2] = (byte)(255 & (vc >> 16));
		}

		public override void WriteBytes(byte[] b, int i, int i2)
		{
			if (b != null && i2 > 0)
			{
				int ouint = 0;

				while (i2 > 0)
				{
					ouint = base.ChunkSize - chunkLength;

					if (i2 <= ouint)
					{
						Array.Copy(b, i, buffer, Position, i2);
						chunkLength += i2;
						WriteChunkLength(chunkLength);
						Position += i2;
						break;
					}

					// A full maximum-size packet is closed and a new header is started; a smaller
					// chunk size is first raised to the maximum and the loop tries again.
					if (base.ChunkSize == maxPacketSize)
					{
						Array.Copy(b, i, buffer, Position, ouint);
						WriteChunkLength(maxPacketSize);

						i2 -= ouint;
						i += ouint;
						Position += ouint;

						WriteHeader(record.Signature.ReadStatusCode());
					}
					else
					{
						base.ChunkSize = maxPacketSize;
						byte[] data = new byte[base.ChunkSize + 4];
						Array.Copy(buffer, 0, data, 0, Position);
						buffer = data;
					}
				}
			}
		}

		public override int GetLength()
		{
			int ouint = Position;
			return ouint;
		}

		public override byte[] GetBytes()
		{
			// Returns the whole backing array, of which only the first GetLength bytes are written
			// data.
			return buffer;
		}

		public override void Reset()
		{
			// Only rewinds the position; the buffer is kept for reuse.
			Position = 0;
		}
	}
}
