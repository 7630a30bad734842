using System.IO;
using TDS.Core;

namespace DataAccess
{
	/// <summary>
	/// The gzip twin of ZlibDecompressStream: reads the gzip member header (skipping the extra
	/// field, name, comment and header CRC its flags announce), inflates the data and checks the
	/// CRC-32 of every byte it returns against the trailer.
	/// </summary>
	internal sealed class GzipEntryReader : BufferedReadStream4
	{
		private Crc322 checksum = new Crc322();

		public GzipEntryReader(ByteStream stream) : base(stream, new App.Messaging.Inflater(), 4096)
		{
			if (ReadHeaderByte() != 31 || ReadHeaderByte() != 139 || ReadHeaderByte() != 8)
			{
				throw new IOException(TDS_Token.DecodeCachedString(typeof(ValueCounter), 0, 1094155084));
			}
			int flags = ReadHeaderByte();
			// Time (4), extra flags and OS.
			for (int i = 0; i < 6; i++)
			{
				SkipByte();
			}
			if ((flags & 4) != 0)
			{
				int length = ReadHeaderByte() | ReadHeaderByte() << 8;
				for (int i = 0; i < length; i++)
				{
					SkipByte();
				}
			}
			for (int flag = 8; flag <= 16; flag += 8)
			{
				while ((flags & flag) != 0 && ReadHeaderByte() != 0)
				{
				}
			}
			if ((flags & 2) != 0)
			{
				SkipByte();
				SkipByte();
			}
		}

		private int ReadHeaderByte()
		{
			int value = this.Inner.ReadByte();
			if (value == -1)
			{
				throw new IOException(StringResolver.DecodeString(5L, null, 994102906, 7));
			}
			this.Position++;
			return value;
		}

		public override int Read(byte[] buffer, int offset, int count)
		{
			int result = base.Read(buffer, offset, count);
			if (result > 0)
			{
				checksum.Update(buffer, offset, result);
			}
			return result;
		}

		protected internal override void OnClosing()
		{
			// The trailer holds the CRC-32 and the size, little-endian; only the CRC is checked.
			byte[] trailer = this.ReadBytes(8);
			if ((uint)DecodeBigEndian(trailer, 0, 4) != (uint)checksum.GetValue())
			{
				throw new AppException(127, TDS_Token.DecodeCachedString(typeof(ProxyRouter), 1, 1094152790));
			}
		}
	}
}
