/*
 * Decompresses a zlib-wrapped deflate stream: the base reader inflates data from the inner
 * ByteStream through a 4096-byte buffer, while this class checks the two-byte zlib header before
 * the first read, feeds every decompressed byte into an Adler-32 checksum, and on closing compares
 * it with the four trailer bytes.
 */
using System.IO;
using TDS.Core;

namespace DataAccess
{
	internal sealed class ZlibDecompressStream : BufferedReadStream4
	{
		static ZlibDecompressStream()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}

		public ZlibDecompressStream(ByteStream stream) : this(stream, true)
		{
		}

		public ZlibDecompressStream(ByteStream stream, bool readHeader) : base(stream, new App.Messaging.Inflater(), 4096)
		{
			this.checksum.Source = new Adler32Checksum();
			if (readHeader)
			{
				this.ReadZlibHeader();
			}
		}

		public void ReadZlibHeader()
		{
			int first = this.Inner.ReadByte();
			if (first == -1)
			{
				throw new IOException(StringResolver.DecodeString(5L, null, 994102906, 7));
			}
			int second = this.Inner.ReadByte();
			if (second == -1)
			{
				throw new IOException(StringResolver.DecodeString(11L, null, 994102905, 4));
			}
			// The header is rejected for a compression method other than 8 (deflate), a first byte
			// above 127, a set preset-dictionary flag, or a pair whose 16-bit value is not a
			// multiple of 31; for example 0x78 0x9C gives 30876 = 31 × 996 and passes.
			if ((first & 15) != 8)
			{
				throw new IOException(TDS_Token.DecodeCachedString(typeof(ValueCounter), 0, 1094155084));
			}
			if (first > 127)
			{
				throw new IOException(MelmeTro.Formatters.toitalic.Ⴃ(991480709, '$', 0));
			}
			if ((second & 32) == 32)
			{
				throw new IOException(TDS_Token.DecodeCachedString(typeof(RecordBase), 1, 1094155015));
			}
			if (((first << 8) + second) % 31 != 0)
			{
				throw new IOException(MelmeTro.Formatters.toitalic.Ⴃ(991480737, 'Á', 4));
			}
			// Position advances by the two header bytes that were read directly from the inner
			// stream.
			this.Position += 2L;
			this.headerRead = true;
		}

		public void Abandon(bool value)
		{
			this.headerRead = value;
		}

		public override int Read(byte[] buffer, int offset, int count)
		{
			if (!this.headerRead)
			{
				this.ReadZlibHeader();
			}
			int result = base.Read(buffer, offset, count);
			if (result > 0)
			{
				this.checksum.Source.Update(buffer, offset, result);
			}
			return result;
		}

		protected internal override void OnClosing()
		{
			byte[] expected = (byte[])this.ReadBytes(ChecksumLength);
			byte[] actual = (byte[])this.checksum.Source.GetBytes();
			for (int index = 0; index < expected.Length; index++)
			{
				if (expected[index] != actual[index])
				{
					throw new AppException(127, TDS_Token.DecodeCachedString(typeof(ProxyRouter), 1, 1094152790));
				}
			}
		}

		private bool headerRead = false;

		private const int ChecksumLength = 4;

		private BufferedRecordWriter.SourceHolder checksum = new BufferedRecordWriter.SourceHolder();
	}
}
