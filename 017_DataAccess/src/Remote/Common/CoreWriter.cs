using System;
using System.Text;

namespace Remote.Common
{
	/// <summary>
	/// A protocol writer to a byte buffer: every write is built on WriteBytes, in either byte
	/// order; GetBytes gives the buffer and GetLength how much of it is written. The static
	/// helpers write the same values into a byte array.
	/// </summary>
	public abstract class CoreWriter : ICoreWriter
	{
		/// <summary>
		/// The write position and the size of a chunk, kept by the subclasses that use them.
		/// </summary>
		protected int Position;
		protected int ChunkSize;

		public abstract void WriteBytes(byte[] val, int offset, int length);

		public abstract int GetLength();

		public abstract byte[] GetBytes();

		public abstract void Reset();

		public void Write1Byte(int val)
		{
			WriteBytes(new byte[] { (byte)val }, 0, 1);
		}

		public void WriteBytes(byte[] val)
		{
			WriteBytes(val, 0, val.Length);
		}

		public void Write2Bytes_LE(int val)
		{
			WriteOrdered(val, 2, false);
		}

		public void Write2Bytes_BE(int val)
		{
			WriteOrdered(val, 2, true);
		}

		public void Write3Bytes_LE(int val)
		{
			WriteOrdered(val, 3, false);
		}

		public void Write3Bytes_BE(int val)
		{
			WriteOrdered(val, 3, true);
		}

		public void Write4Bytes_LE(int val)
		{
			WriteOrdered(val, 4, false);
		}

		public void Write4Bytes_BE(int val)
		{
			WriteOrdered(val, 4, true);
		}

		public void Write8Bytes_LE(long val)
		{
			WriteOrdered(val, 8, false);
		}

		public void Write8Bytes_BE(long val)
		{
			WriteOrdered(val, 8, true);
		}

		public void WriteFloat_LE(float val)
		{
			Write4Bytes_LE(BitConverter.ToInt32(BitConverter.GetBytes(val), 0));
		}

		public void WriteFloat_BE(float val)
		{
			Write4Bytes_BE(BitConverter.ToInt32(BitConverter.GetBytes(val), 0));
		}

		public void WriteDouble_LE(double val)
		{
			Write8Bytes_LE(BitConverter.DoubleToInt64Bits(val));
		}

		public void WriteDouble_BE(double val)
		{
			Write8Bytes_BE(BitConverter.DoubleToInt64Bits(val));
		}

		public int WriteString(string val, Encoding charset)
		{
			byte[] bytes = String2Bytes(val, charset);
			WriteBytes(bytes);
			return bytes.Length;
		}

		private void WriteOrdered(long val, int length, bool bigEndian)
		{
			for (int index = 0; index < length; index++)
			{
				Write1Byte((int)(val >> (8 * (bigEndian ? length - 1 - index : index))) & 0xff);
			}
		}

		public static byte[] String2Bytes(string val, Encoding charset)
		{
			return charset.GetBytes(val);
		}

		public static void Write2Bytes_BE(byte[] b, int offset, int val)
		{
			b[offset] = (byte)(val >> 8);
			b[offset + 1] = (byte)val;
		}

		public static void Write2Bytes_LE(byte[] b, int offset, int val)
		{
			b[offset] = (byte)val;
			b[offset + 1] = (byte)(val >> 8);
		}

		public static void Write4Bytes_LE(byte[] b, int offset, int val)
		{
			for (int index = 0; index < 4; index++)
			{
				b[offset + index] = (byte)(val >> (8 * index));
			}
		}

		public static void Write8Bytes_LE(byte[] b, int offset, long val)
		{
			for (int index = 0; index < 8; index++)
			{
				b[offset + index] = (byte)(val >> (8 * index));
			}
		}
	}
}
