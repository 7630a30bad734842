/*
 * Decompresses data read from a base stream: raw chunks go into the inflater and reads return its
 * output, which a Crc32 can also tally when checksumming is on. Read loops by inflating first and
 * refilling from the base stream only when the inflater has used up its input. Position counts raw
 * bytes taken from the base stream and is what GetCounterValue reports. Close can check the
 * tallied output length against an expected limit.
 */
using System;

namespace DataAccess
{

	internal class DecryptingStream3 : MelmeTro.core.j2cs.CoreStream, ICounterSource
	{

		protected internal bool IsClosed;
		protected internal App.Messaging.Inflater Inner;
		protected internal byte[] Buffer;
		protected internal int BytesRead;
		protected internal long Position = (long) 0;
		protected internal Crc32 Transform = null;
		/// <summary>
		/// Expected output length, checked at Close. It stays 0, which turns the check off, unless
		/// checksumming was requested.
		/// </summary>
		internal int Limit = 0;
		private byte[] singleByte = new byte[1];
		protected internal bool IsFinished = false;
		protected internal MelmeTro.core.j2cs.CoreStream BaseStream;
		private bool returnOnEmptyFill = false;
		private FormatterStateHolder.ConnectionStateFlags state = new FormatterStateHolder.ConnectionStateFlags();

		static DecryptingStream3()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}

		public DecryptingStream3(MelmeTro.core.j2cs.CoreStream baseStream, App.Messaging.Inflater inner, int bufferSize, int limit, bool useChecksum)
		{
			state.flag = false;
			BaseStream = baseStream;
			Inner = inner;
			BytesRead = 0;
			Buffer = new byte[bufferSize];
			if (useChecksum)
			{
				Transform = new Crc32();
				Limit = limit;
			}
			IsClosed = false;
		}

		public override int Available()
		{
			if (IsClosed)
				throw new System.IO.IOException(ReturnValueCommand.DecodeTableEntry(1079428965, 17, 0, 1L));
			return Inner.IsFinished() ? 0 : 1;
		}

		public override void Close()
		{
			if (IsClosed)
				return;
			// Limit is compared as an unsigned 32-bit value with the length counted by the
			// checksum.
			if (Limit != 0 && Transform != null && (long) (uint) Limit != Transform.GetLength())
				throw new ProtocolException(127, nsoftware.IPWorks.ECertMgr.Ⴍ(5, 5, 675232883));
			this.OnClosing();
			if (IsFinished)
				BaseStream.Close();
			IsClosed = true;
		}

		protected internal int FillBuffer()
		{
			// Each refill reads up to a full buffer of raw bytes and hands the whole count to the
			// inflater.
			BytesRead = BaseStream.Read(Buffer, 0, Buffer.Length);
			Position += BytesRead;
			if (state.flag && BytesRead <= 0)
				return 0;
			if (BytesRead <= -1)
				Inner.OnUnexpectedEnd();
			else
				Inner.AppendInput(Buffer, 0, BytesRead);
			return BytesRead;
		}

		public override int Read()
		{
			int num = Read(singleByte, 0, 1);
			return num > 0 ? singleByte[0] & 255 : -1;
		}

		public override int Read(byte[] buffer, int offset, int count)
		{
			if (IsClosed)
				throw new System.IO.IOException(ReturnValueCommand.DecodeTableEntry(1079428963, 4, 6, 4L));
			if (offset < 0 || offset + count > buffer.Length)
				throw new System.Exception(nsoftware.IPWorks.ECertMgr.Ⴍ(offset, 4, 675223603));
			// The loop ends only on output, on a finished inflater, or on an exception, so each
			// pass must either inflate or refill.
			while (true)
			{
				int num = Inner.Inflate(buffer, offset, count);
				if (Transform != null)
					Transform.WriteBuffer(buffer, offset, num);
				if (num > 0)
					return num;
				if (Inner.IsFinished())
					return -1;
				// If nothing came out while input is still pending, another refill would not help,
				// so this is treated as a protocol error.
				if (!Inner.IsEndOfInput())
					throw new ProtocolException(199, MelmeTro.Formatters.toitalic.Ⴃ(991515679, ' ', 2));
				if (FillBuffer() == 0 && returnOnEmptyFill)
					return 0;
			}
		}

		protected internal int ReadBigEndianInt(byte[] a, int b, int c)
		{

			var byte8 = 0;
			// The last byte is shifted in first, so the lowest index ends up least significant.
			// For example, bytes {0x01, 0x02} give 0x0201, which is 513.
			for (int byte7 = c - 1; byte7 >= 0; --byte7)
				byte8 = (byte8 << 8) + (a[b + byte7] & 255);
			return byte8;
		}

		public override long Skip(long count)
		{
			byte[] byte5 = new byte[1000];
			int num;
			long original = count;
			// Skipping is done in chunks of at most 1000. For example, 2500 is read as 1000, 1000
			// and 500, and a short final read returns only the amount actually consumed.
			for (; count != (long) 0; count -= num)
				if ((num = Read(byte5, 0, (int) (count > (long) 1000 ? 1000L : count))) <= (long) 0)
					break;
			return original - count;
		}

		protected internal virtual void OnClosing()
		{
		}

		public long GetCounterValue()
		{
			return Position;
		}

		protected internal byte[] ReadBytes(int a)
		{
			byte[] result = new byte[a];
			// Input the inflater still holds is returned first. Only the shortfall is read from
			// the base stream, one byte at a time.
			byte[] bytes = Inner.ReadAvailable(a);
			TimeHelper.CopyBlock(bytes, 0, result, 0, bytes.Length);
			if (bytes.Length >= a)
				return result;
			try
			{
				int byte8 = bytes.Length;
				while (byte8 < a)
				{
					int num = BaseStream.Read();
					Position++;
					if (num == -1)
						throw new ProtocolException(127, StringResolver.DecodeString(4L, null, 994091277, 2));
					result[byte8] = (byte) num;
					++byte8;
				}
			}
			catch (System.IO.IOException)
			{
				throw new ProtocolException(127, StringResolver.DecodeString(12L, null, 994091273, 6));
			}
			return result;
		}
	}
}
