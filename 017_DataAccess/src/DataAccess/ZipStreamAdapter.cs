/*
 * Presents a ByteStream as a write-only, non-seekable System.IO.Stream. Write, WriteByte and Flush
 * pass straight through to the wrapped stream, and Close calls its CloseStream. Reading, seeking,
 * SetLength, Length and Position throw NotSupportedException, matching the false CanRead and
 * CanSeek values.
 */
using System;
using System.IO;

namespace DataAccess
{
	internal sealed class ZipStreamAdapter : System.IO.Stream
	{
		/// <summary>
		/// Every forwarded call goes to this stream, so swapping it redirects all later writes.
		/// </summary>
		internal ByteStream innerStream;

		/// <summary>
		/// There is no null check here, so a null argument fails only on the first forwarded call.
		/// </summary>
		internal ZipStreamAdapter(ByteStream base_)
		{
			innerStream = base_;
		}

		public override bool CanRead
		{
			get
			{
				return false;
			}
		}

		public override bool CanWrite
		{
			get
			{
				return true;
			}
		}

		public override Int64 Length
		{
			get
			{
				throw new System.NotSupportedException("Nonseekable.");
			}
		}

		public override Int64 Position
		{
			get
			{
				throw new System.NotSupportedException("Nonseekable");
			}
			set
			{
				throw new System.NotSupportedException("Nonseekable");
			}
		}

		/// <summary>
		/// Close only forwards to CloseStream on the inner stream, while Flush forwards to Flush.
		/// </summary>
		public override void Close()
			=> innerStream.CloseStream();

		public override void Flush()
			=> innerStream.Flush();

		public override Int32 Read(byte[] buf, Int32 off, Int32 len)
		{
			throw new System.NotSupportedException("Nonreadable.");
		}

		public override Int32 ReadByte()
		{
			throw new System.NotSupportedException("Nonreadable.");
		}

		public override bool CanSeek => false;

		public override Int64 Seek(Int64 offset, System.IO.SeekOrigin origin)
		{
			throw new System.NotSupportedException("Nonseekable");
		}

		public override void SetLength(Int64 novalue)
		{
			throw new System.NotSupportedException("Nonseekable.");
		}

		public override void Write(byte[] buf, Int32 off, Int32 len)
		{
			innerStream.Write(buf, off, len);
		}

		public override void WriteByte(byte val)
		{
			// The byte is widened to Int32, so the inner stream always receives a value from 0 to
			// 255.
			innerStream.WriteByte((Int32)val);
		}
	}
}
