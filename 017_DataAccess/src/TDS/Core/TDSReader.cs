using System.Text;
using Remote.Common;

namespace TDS.Core
{
	/// <summary>
	/// Reads a TDS message body from its start; reading past its end throws.
	/// </summary>
	public class TDSReader : TDSDataReader
	{
		private readonly byte[] data;
		private int position;

		public TDSReader(byte[] data)
		{
			this.data = data;
		}

		/// <summary>
		/// The whole body is in memory, so there is nothing to wait for.
		/// </summary>
		public override void Ready()
		{
		}

		public override void Reset()
		{
			position = 0;
		}

		public override bool HasMore()
		{
			return position < data.Length;
		}

		public override int Read1Byte()
		{
			return Take(1)[0];
		}

		public override int Read2Bytes_LE()
		{
			return CoreReader._2Bytes2Int_LE(Take(2), 0);
		}

		public override int Read3Bytes_LE()
		{
			return CoreReader._3Bytes2Int_LE(Take(3), 0);
		}

		public override int Read4Bytes_LE()
		{
			return CoreReader._4Bytes2Int_LE(Take(4), 0);
		}

		public override long Read8Bytes_LE()
		{
			byte[] b = Take(8);
			return (uint)CoreReader._4Bytes2Int_LE(b, 0) | ((long)CoreReader._4Bytes2Int_LE(b, 4) << 32);
		}

		public override float ReadFloat_LE()
		{
			return CoreReader.Bytes2Float_LE(Take(4));
		}

		public override double ReadDouble_LE()
		{
			return CoreReader.Bytes2Double_LE(Take(8));
		}

		public override int Read2Bytes_BE()
		{
			return CoreReader._2Bytes2Int_BE(Take(2), 0);
		}

		public override int Read3Bytes_BE()
		{
			byte[] b = Take(3);
			return (b[0] << 16) | (b[1] << 8) | b[2];
		}

		public override int Read4Bytes_BE()
		{
			return CoreReader._4Bytes2Int_BE(Take(4), 0);
		}

		public override long Read8Bytes_BE()
		{
			return CoreReader._8Bytes2Long_BE(Take(8), 0);
		}

		public override float ReadFloat_BE()
		{
			return System.BitConverter.ToSingle(System.BitConverter.GetBytes(Read4Bytes_BE()), 0);
		}

		public override double ReadDouble_BE()
		{
			return System.BitConverter.Int64BitsToDouble(Read8Bytes_BE());
		}

		public override byte[] ReadBytes(int length)
		{
			return Take(length);
		}

		/// <summary>
		/// Reads into buff when it is large enough, else into a new array.
		/// </summary>
		public override byte[] ReadBytes(int length, byte[] buff)
		{
			byte[] bytes = Take(length);
			if (buff == null || buff.Length < length)
			{
				return bytes;
			}
			System.Array.Copy(bytes, buff, length);
			return buff;
		}

		public override byte[] ReadBytes(int length, ColumnData column)
		{
			byte[] bytes = Take(length);
			column.start = 0;
			column.end = length;
			return bytes;
		}

		public override string ReadString(int length, Encoding charset)
		{
			return charset.GetString(Take(length));
		}

		private byte[] Take(int length)
		{
			if (length < 0 || position + length > data.Length)
			{
				throw new System.IO.EndOfStreamException();
			}
			byte[] bytes = new byte[length];
			System.Array.Copy(data, position, bytes, 0, length);
			position += length;
			return bytes;
		}
	}
}
