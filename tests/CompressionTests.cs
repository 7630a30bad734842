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

		private static byte[] ReadAll(DecryptingStream3 stream)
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
	}
}
