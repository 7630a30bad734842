using System.IO;
using System.IO.Compression;
using System.Text;
using App.Messaging;
using DataAccess;
using MelmeTro.core.j2cs;
using Xunit;

namespace Tests
{
	public class CompressionTests
	{
		private static byte[] Deflate(byte[] data)
		{
			MemoryStream output = new MemoryStream();
			using (DeflateStream deflate = new DeflateStream(output, CompressionMode.Compress))
			{
				deflate.Write(data, 0, data.Length);
			}
			return output.ToArray();
		}

		private static byte[] ReadAll(Stream stream)
		{
			MemoryStream result = new MemoryStream();
			byte[] buffer = new byte[100];
			int read;
			while ((read = stream.Read(buffer, 0, buffer.Length)) > 0)
			{
				result.Write(buffer, 0, read);
			}
			return result.ToArray();
		}

		// A zip entry of method 8 is read as the zip reader opens it: 017's inflating stream over
		// the raw deflate bytes, with 015's inflater, in pieces smaller than the output; the
		// running CRC-32 it checks on Close must match the entry's.
		[Fact]
		public void ZipEntryStreamInflatesDeflateDataAndChecksIts32BitCrc()
		{
			StringBuilder text = new StringBuilder();
			for (int i = 0; i < 400; i++)
			{
				text.Append("row ").Append(i % 7).Append(": the same words come back;\r\n");
			}
			byte[] plain = Encoding.ASCII.GetBytes(text.ToString());
			CoreStream source = new CoreStream(new MemoryStream(Deflate(plain)));
			Assert.Equal(plain, ReadAll(new DecryptingStream3(source, new Inflater(), 64, 0, false)));

			// CRC-32 of "123456789" is CBF43926.
			byte[] digits = Encoding.ASCII.GetBytes("123456789");
			DecryptingStream3 entry = new DecryptingStream3(new CoreStream(new MemoryStream(Deflate(digits))), new Inflater(), 4096, unchecked((int)0xCBF43926), true);
			Assert.Equal(digits, ReadAll(entry));
			entry.Close();
		}

		// The zlib stream DeflateCodec reads a socket's compressed bytes through: the two-byte header
		// (deflate, window up to 32K, no dictionary, a multiple of 31) is read as it is built, and
		// Close compares the Adler-32 trailer with that of the inflated bytes (zlib.compress output).
		[Fact]
		public void ZlibStreamInflatesAKnownStreamAndChecksItsAdler32OnClose()
		{
			StringBuilder text = new StringBuilder();
			for (int i = 0; i < 6; i++)
			{
				text.Append("line ").Append(i % 3).Append(": a zlib stream with its Adler-32;\r\n");
			}
			string known = "789ccbc9cc4b5530b0524854a8cac94c52282e294a4dcc5528cf2cc950c82c2956704cc9492dd23536b2e6e5ca01a934245aa511d12a07cc76001f345077";
			byte[] zlib = new byte[known.Length / 2];
			for (int i = 0; i < zlib.Length; i++)
			{
				zlib[i] = System.Convert.ToByte(known.Substring(2 * i, 2), 16);
			}
			ZlibDecompressStream stream = new ZlibDecompressStream(new BufferStream(zlib));
			Assert.Equal(Encoding.ASCII.GetBytes(text.ToString()), ReadAll(stream));
			stream.Close();
		}

		// A socket's compression (BufferedTransport.InitializeStream): each CompressRange returns the
		// zlib header once, then every byte given so far, ended by a sync flush, so a standard inflater
		// reads the calls' output as one stream, and the codec's own reader, built and fed as
		// DecompressRange does, hands back each call's bytes as they come. Blocks here use several
		// match distances: one with fewer than two distance codes stops at MinHeap2's hidden message.
		[Fact]
		public void SocketCodecFlushesEachCallAndItsReaderInflatesThemAsTheyCome()
		{
			StringBuilder text = new StringBuilder();
			for (int i = 0; i < 300; i++)
			{
				text.Append("row ").Append(i % 7).Append(" x").Append(i % 13).Append(";\n");
			}
			byte[] first = Encoding.ASCII.GetBytes(text.ToString());
			byte[] second = Encoding.ASCII.GetBytes(text.ToString().ToUpper());
			DeflateCodec codec = new DeflateCodec();
			byte[] firstOut = codec.Compress(first);
			byte[] secondOut = codec.Compress(second);
			Assert.Equal(new byte[] { 0x78, 0x9c }, new byte[] { firstOut[0], firstOut[1] });

			MemoryStream raw = new MemoryStream();
			raw.Write(firstOut, 2, firstOut.Length - 2);
			raw.Write(secondOut, 0, secondOut.Length);
			raw.Position = 0;
			byte[] both = new byte[first.Length + second.Length];
			first.CopyTo(both, 0);
			second.CopyTo(both, first.Length);
			Assert.Equal(both, ReadAll(new DeflateStream(raw, CompressionMode.Decompress)));

			BufferStream input = new BufferStream(firstOut);
			ZlibDecompressStream reader = new ZlibDecompressStream(input);
			reader.SetEnded(true);
			reader.SetAtEnd(true);
			Assert.Equal(first, ReadAll(reader));
			input.Write(secondOut, 0, secondOut.Length);
			Assert.Equal(second, ReadAll(reader));
			// Two writes before a read: the second lands after the first.
			byte[] third = Encoding.ASCII.GetBytes(text.ToString().Replace('x', 'y'));
			byte[] thirdOut = codec.Compress(third);
			input.Write(thirdOut, 0, thirdOut.Length / 2);
			input.Write(thirdOut, thirdOut.Length / 2, thirdOut.Length - thirdOut.Length / 2);
			Assert.Equal(third, ReadAll(reader));
		}

		// A deflater's input ends at its limit also while compressed bytes wait in its bit writer:
		// the next read gives -1, not the byte after the limit.
		[Fact]
		public void DeflaterInputEndsAtItsLimitWhileOutputIsPending()
		{
			InputStub stream = new InputStub();
			stream.SetInput(new byte[] { 1, 2, 3 }, 0, 2);
			stream.Bits.WriteBits(0, 16);
			Assert.Equal(1, stream.ReadByte());
			Assert.Equal(2, stream.ReadByte());
			Assert.Equal(-1, stream.ReadByte());

			DataAccess.DecoderStream codec = new DataAccess.DecoderStream(6);
			codec.SetInput(new byte[] { 1, 2, 3 }, 0, 2);
			codec.Bits.WriteBits(0, 16);
			Assert.Equal(1, codec.ReadSingleByte());
			Assert.Equal(2, codec.ReadSingleByte());
			Assert.Equal(-1, codec.ReadSingleByte());
		}

		// A script's type key swaps its whole ".mirorel" extension for the given name.
		[Fact]
		public void ChangeMirorelExtensionCutsTheWholeExtension()
		{
			Assert.Equal("orders.Get", MirorelHelpers.ChangeMirorelExtension("orders.mirorel", "Get"));
		}

		// ByteStreamBase's own subclasses are left out of the build.
		internal sealed class InputStub : ByteStreamBase
		{
			public InputStub()
			{
				this.Bits = new DataAccess.BitWriter();
			}

			public override int ReadBytes(byte[] buffer, int offset, int count)
			{
				return 0;
			}
		}
	}
}
