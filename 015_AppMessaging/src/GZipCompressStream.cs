/*
 * Writes gzip framing around the deflated body that ZlibDeflateBase produces. WriteHeader emits
 * the magic bytes, method 8, the flag byte, a 32-bit time in seconds, XFL 0 and OS 255, then the
 * zero-terminated name and comment when they are present. Write passes data to the base and then
 * adds it to a CRC-32 and a byte count. WriteTrailer emits both values as four little-endian bytes
 * each. The name, comment and time must be set before the header is written to appear in it.
 */
using System;

namespace App.Messaging
{
	/// <summary>
	/// Writes a gzip stream: header, deflated body and trailer.
	/// </summary>
	internal sealed class GZipCompressStream : ZlibDeflateBase
	{
		private static byte[] Magic = new byte[] { 31, 139 };

		internal long uncompressedSize;
		internal long modifiedTime;
		private string fileName = "";
		private string comment = "";
		private string encoding = "";
		private Crc32Calculator crc = new Crc32Calculator();

		internal GZipCompressStream(ByteStream2 stream, string encoding, IZipChecksumSink sink)
		{
			output = new ZipBufferedOutput(stream, sink);
			writer = new ZipWriterBase(output);
			headerWritten = false;
			uncompressedSize = 0L;
			this.encoding = encoding;
		}

		public GZipCompressStream(ByteStream2 stream) : this(stream, "", null)
		{
		}

		internal void SetModifiedMillis(long millis)
		{
			// gzip stores whole seconds, so milliseconds are divided down. For example, 1500 ms
			// becomes 1.
			modifiedTime = millis / 1000L;
		}

		public void SetFileName(string value)
		{
			fileName = value;
		}

		public string GetFileName()
		{
			return fileName;
		}

		public void SetComment(string value)
		{
			comment = value;
		}

		public string GetComment()
		{
			return comment;
		}

		protected internal override void WriteHeader()
		{
			output.Write(Magic, 0, 2);
			output.WriteByte(8);
			int flags = 0;
			if (fileName.Length > 0)
			{
				// In gzip, bit 8 is FNAME and bit 16 is FCOMMENT. An empty string leaves its bit
				// clear and its field out.
				flags |= 8;
			}
			if (comment.Length > 0)
			{
				flags |= 16;
			}
			output.WriteByte(flags);
			// A time of zero means none was set, so the current time is used instead.
			if (modifiedTime == 0L)
			{
				SetModifiedMillis(AttributeHelper.TicksToMillis(DateTime.Now.Ticks));
			}
			WriteInt((int)(modifiedTime & 4294967295L));
			output.WriteByte(0);
			output.WriteByte(255);
			if (fileName.Length > 0)
			{
				// With no encoding name, ToBytes is used. Otherwise the name is encoded in the
				// given encoding. The zero byte that follows ends the field.
				byte[] nameBytes = StringUtilities.IsNullOrEmpty(encoding) ? StringUtilities.ToBytes(fileName) : StringUtilities.Encode(fileName, encoding);
				output.Write(nameBytes, 0, nameBytes.Length);
				output.WriteByte(0);
			}
			if (comment.Length > 0)
			{
				byte[] commentBytes = StringUtilities.IsNullOrEmpty(encoding) ? StringUtilities.ToBytes(comment) : StringUtilities.Encode(comment, encoding);
				output.Write(commentBytes, 0, commentBytes.Length);
				output.WriteByte(0);
			}
		}

		public override void Write(byte[] data, int offset, int count)
		{
			base.Write(data, offset, count);
			// The CRC and size cover the uncompressed input, not the deflated output.
			crc.Update(data, offset, count);
			uncompressedSize += count;
		}

		protected internal override void WriteTrailer()
		{
			WriteInt((int)(crc.GetValue() & 4294967295L));
			// ISIZE keeps only the low 32 bits of the size. For example, 4294967297 bytes are
			// recorded as 1.
			WriteInt((int)(uncompressedSize & 4294967295L));
		}
	}
}
