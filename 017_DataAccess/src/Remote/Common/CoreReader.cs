using System;
using System.Text;

namespace Remote.Common
{
	/// <summary>
	/// A protocol reader over a byte source: every read is built on Read1Byte and ReadBytes, in
	/// either byte order. The static helpers read the same values out of a byte array.
	/// </summary>
	public abstract class CoreReader : ICoreReader
	{
		public abstract bool HasMore();

		public abstract int Read1Byte();

		public abstract byte[] ReadBytes(int length);

		public int Read2Bytes_BE()
		{
			return _2Bytes2Int_BE(ReadBytes(2), 0);
		}

		public int Read2Bytes_LE()
		{
			return _2Bytes2Int_LE(ReadBytes(2), 0);
		}

		public int Read3Bytes_BE()
		{
			byte[] b = ReadBytes(3);
			return (b[0] << 16) | (b[1] << 8) | b[2];
		}

		public int Read3Bytes_LE()
		{
			return _3Bytes2Int_LE(ReadBytes(3), 0);
		}

		public int Read4Bytes_BE()
		{
			return _4Bytes2Int_BE(ReadBytes(4), 0);
		}

		public int Read4Bytes_LE()
		{
			return _4Bytes2Int_LE(ReadBytes(4), 0);
		}

		public long Read8Bytes_BE()
		{
			return _8Bytes2Long_BE(ReadBytes(8), 0);
		}

		public long Read8Bytes_LE()
		{
			byte[] b = ReadBytes(8);
			return (uint)_4Bytes2Int_LE(b, 0) | ((long)_4Bytes2Int_LE(b, 4) << 32);
		}

		public float ReadFloat_BE()
		{
			return BitConverter.ToSingle(BitConverter.GetBytes(Read4Bytes_BE()), 0);
		}

		public float ReadFloat_LE()
		{
			return Bytes2Float_LE(ReadBytes(4));
		}

		public double ReadDouble_BE()
		{
			return BitConverter.Int64BitsToDouble(Read8Bytes_BE());
		}

		public double ReadDouble_LE()
		{
			return Bytes2Double_LE(ReadBytes(8));
		}

		public string ReadString(int length, Encoding charset)
		{
			byte[] bytes = ReadBytes(length);
			return Bytes2String(bytes, 0, bytes.Length, charset);
		}

		public static int _1Bytes2Int_LE(byte[] b, int offset)
		{
			return b[offset];
		}

		public static int _2Bytes2Int_BE(byte[] b, int offset)
		{
			return (b[offset] << 8) | b[offset + 1];
		}

		public static int _2Bytes2Int_LE(byte[] b, int offset)
		{
			return b[offset] | (b[offset + 1] << 8);
		}

		public static int _3Bytes2Int_LE(byte[] b, int offset)
		{
			return b[offset] | (b[offset + 1] << 8) | (b[offset + 2] << 16);
		}

		public static int _4Bytes2Int_BE(byte[] b, int offset)
		{
			return (b[offset] << 24) | (b[offset + 1] << 16) | (b[offset + 2] << 8) | b[offset + 3];
		}

		public static int _4Bytes2Int_LE(byte[] b, int offset)
		{
			return b[offset] | (b[offset + 1] << 8) | (b[offset + 2] << 16) | (b[offset + 3] << 24);
		}

		public static long _8Bytes2Long_BE(byte[] b, int offset)
		{
			return ((long)_4Bytes2Int_BE(b, offset) << 32) | (uint)_4Bytes2Int_BE(b, offset + 4);
		}

		public static float Bytes2Float_LE(byte[] b)
		{
			return BitConverter.ToSingle(BitConverter.IsLittleEndian ? b : Reverse(b), 0);
		}

		public static double Bytes2Double_LE(byte[] b)
		{
			return BitConverter.ToDouble(BitConverter.IsLittleEndian ? b : Reverse(b), 0);
		}

		public static string Bytes2String(byte[] b, int offset, int length, Encoding charset)
		{
			return charset.GetString(b, offset, length);
		}

		/// <summary>
		/// An unsigned little-endian integer of up to 12 bytes (16 with zero high bytes), divided
		/// by 10 to the scale, as TDS keeps a decimal's magnitude.
		/// </summary>
		public static decimal Bytes2Decimal(byte[] b, int scale)
		{
			int[] parts = new int[4];
			for (int index = 0; index < b.Length; index++)
			{
				parts[index / 4] |= b[index] << (8 * (index % 4));
			}
			if (parts[3] != 0)
			{
				throw new OverflowException();
			}
			return new decimal(parts[0], parts[1], parts[2], false, (byte)scale);
		}

		private static byte[] Reverse(byte[] b)
		{
			byte[] copy = (byte[])b.Clone();
			Array.Reverse(copy);
			return copy;
		}

		/// <summary>
		/// A text with a flag, as the token and name readers keep them.
		/// </summary>
		internal sealed class ReaderSettings
		{
			internal string Text;
			internal bool Flag;
		}
	}
}
