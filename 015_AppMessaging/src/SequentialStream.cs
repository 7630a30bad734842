/*
 * Reads gzip-framed data on top of ZlibInflateBase, reading the source through a PushbackStream so
 * that bytes read ahead can be returned. ReadHeader must run before the body is inflated. It
 * checks the magic bytes, method 8 and the reserved flag bits, reads the time, skips the optional
 * fields, and starts a new CRC-32. FinishStream reads the 8-byte trailer and compares its CRC with
 * the running checksum. RewindInput pushes back bytes the decoder had not used and replaces the
 * decoder, so reading can go on after one deflate body ends. totalBytesRead is adjusted at each of
 * these steps.
 */
using System;
using System.IO;

namespace App.Messaging
{
	/// <summary>
	/// Reads a gzip stream: header, deflated body and checked trailer.
	/// </summary>
	internal sealed class SequentialStream : ZlibInflateBase
	{
		private const int BufferSize = 4096;
		/// <summary>
		/// Four CRC bytes followed by four size bytes.
		/// </summary>
		private static int trailerLength = 8;

		private int modifiedTime;
		private ByteStream2 rawStream;
		private string comment = "";
		private string fileName = "";
		private long trailerCrc = -1L;

		public SequentialStream(ByteStream2 stream) : base(WrapStream(stream, BufferSize), new DeflateInflateEngine(), BufferSize)
		{
			rawStream = stream;
			SetCloseUnderlying(true);
		}

		internal string GetComment()
		{
			return comment;
		}

		internal string GetFileName()
		{
			return fileName;
		}

		internal long GetModifiedMillis()
		{
			// Converts stored seconds back to milliseconds in long arithmetic. For example, 2
			// becomes 2000.
			return modifiedTime * 1000L;
		}

		private static PushbackStream WrapStream(ByteStream2 stream, int size)
		{
			// An existing PushbackStream is reused as is, which keeps any bytes already pushed
			// back into it.
			if (!(stream is PushbackStream))
			{
				return new PushbackStream(stream, size);
			}
			return (PushbackStream)stream;
		}

		private string ReadString(string encoding)
		{
			ByteBuffer5 bytes = new ByteBuffer5();
			int value;
			int length = 0;
			while ((value = baseStream.ReadByte()) > 0 && length++ < 500)
			{
				bytes.Append((byte)(value & 255));
			}
			// Counts the string bytes plus one more when the loop ended on a zero byte or on end
			// of stream.
			totalBytesRead += length + (value > 0 ? 0 : 1);
			if (value == -1 || length == 500)
			{
				throw new MailException(102, "File name unreadable.");
			}
			// Decodes with the named encoding when one is given, otherwise with ToText.
			if (!StringUtilities.IsNullOrEmpty(encoding))
			{
				return StringUtilities.GetString(bytes.ToArray(), encoding);
			}
			return StringUtilities.ToText(bytes.ToArray());
		}

		/// <summary>
		/// Hides the base ReadInt32 and only reports whether the base stream has bytes available.
		/// An IOException counts as false. ReadHeader calls base.ReadInt32 directly to read the
		/// time.
		/// </summary>
		public new bool ReadInt32()
		{
			try
			{
				return baseStream.Available() > 0;
			}
			catch (IOException)
			{
				return false;
			}
		}

		internal long GetTrailerCrc()
		{
			return trailerCrc;
		}

		/// <summary>
		/// Reads the last four bytes of the underlying stream as an unsigned value and then
		/// restores the earlier position. Any exception is swallowed, which leaves trailerCrc at
		/// its earlier value (-1 at first).
		/// </summary>
		public void ReadTrailerCrc()
		{
			try
			{
				long position = rawStream.BaseStream.Position;
				rawStream.BaseStream.Seek(-4L, SeekOrigin.End);
				byte[] crcBytes = new byte[4];
				rawStream.Read(crcBytes, 0, 4);
				trailerCrc = BytesToInt(crcBytes, 0, 4) & 4294967295L;
				rawStream.BaseStream.Seek(position, SeekOrigin.Begin);
			}
			catch (Exception)
			{
			}
		}

		public void ReadHeader(string encoding)
		{
			if (baseStream.ReadByte() != 31)
			{
				throw new MailException(102, "The GZIP header is invalid.");
			}
			if (baseStream.ReadByte() != 139)
			{
				throw new MailException(102, "The GZIP header is invalid.");
			}
			if (baseStream.ReadByte() != 8)
			{
				throw new MailException(102, "The GZIP header is invalid.");
			}
			int flags = baseStream.ReadByte();
			// Bits 5 to 7 (mask 224) are reserved in gzip and must be zero.
			if ((flags & 224) != 0)
			{
				throw new MailException(102, "The GZIP header is invalid.");
			}
			totalBytesRead += 4L;
			modifiedTime = base.ReadInt32();
			// Skips the XFL and OS bytes.
			ReadHeaderByte();
			ReadHeaderByte();
			// FEXTRA holds a two-byte little-endian length and then that many bytes, which are
			// skipped one at a time. For example, low 6 and high 1 give 262 bytes. The array is
			// used only for its length.
			if ((flags & 4) != 0)
			{
				int low = baseStream.ReadByte();
				totalBytesRead++;
				if (low == -1)
				{
					throw new MailException(102, "The GZIP header is invalid.");
				}
				byte lowByte = (byte)(low & 255);
				int high = baseStream.ReadByte();
				totalBytesRead++;
				if (high == -1)
				{
					throw new MailException(102, "The GZIP header is invalid.");
				}
				int highByte = (byte)(high & 255);
				byte[] extra = new byte[lowByte + (highByte << 8)];
				for (int i = 0; i < extra.Length; i++)
				{
					ReadHeaderByte();
				}
			}
			if ((flags & 8) != 0)
			{
				fileName = ReadString(encoding);
			}
			if ((flags & 16) != 0)
			{
				comment = ReadString(encoding);
			}
			// FHCRC holds a two-byte header CRC, which is skipped and not checked.
			if ((flags & 2) != 0)
			{
				ReadHeaderByte();
				ReadHeaderByte();
			}
			// A new calculator here means the checksum covers only the inflated body.
			checksum = new Crc32Calculator();
		}

		public void RewindInput()
		{
			// The decoder may have read past the end of the deflate data. Those bytes go back to
			// the stream and are taken off totalBytesRead, and a new engine is made for whatever
			// follows.
			byte[] remaining = decoder.ExtractRemaining();
			((PushbackStream)baseStream).Unread(remaining, 0, remaining.Length);
			totalBytesRead -= remaining.Length;
			decoder = new DeflateInflateEngine();
		}

		protected internal override void FinishStream()
		{
			byte[] trailer = ReadFooter(trailerLength);
			// Only the CRC part of the trailer is compared. The size field is read but not
			// checked.
			long crc = BytesToInt(trailer, 0, 4) & 4294967295L;
			if (crc != checksum.GetValue())
			{
				throw new MailException(127, "The CRC-32 checksum is incorrect.");
			}
		}

		public override void Close()
		{
			if (isClosed)
			{
				return;
			}
			// A repeated Close returns at once. expectedCrc is checked only when it is nonzero and
			// a checksum exists.
			if (expectedCrc != 0 && checksum != null && (uint)expectedCrc != checksum.GetValue())
			{
				throw new MailException(127, "The CRC checksum is incorrect.");
			}
			if (closeUnderlying)
			{
				baseStream.Close();
			}
			isClosed = true;
		}
	}
}
