using System;
using System.IO;

namespace App.Messaging
{
	/// <summary>
	/// A growable byte buffer read and written in network (big-endian) order, as the HTTP/2 frames
	/// use it: new ByteReader() collects written bytes for ToArray; new ByteReader(data) reads the
	/// data from the start. Reads past the end throw EndOfStreamException.
	/// </summary>
	internal sealed class ByteReader
	{
		private byte[] data;

		private int length;

		private int position;

		public ByteReader()
		{
			data = new byte[64];
		}

		public ByteReader(byte[] data)
		{
			this.data = data ?? new byte[0];
			length = this.data.Length;
		}

		public int GetPosition()
		{
			return position;
		}

		public int Available()
		{
			return length - position;
		}

		/// <summary>The byte at the index, without moving the read position.</summary>
		public int PeekByte(int index)
		{
			if (index >= length)
			{
				throw new EndOfStreamException();
			}
			return data[index];
		}

		public int ReadByte()
		{
			Need(1);
			return data[position++];
		}

		public int ReadInt16()
		{
			Need(2);
			int value = (data[position] << 8) | data[position + 1];
			position += 2;
			return value;
		}

		public int ReadInt24()
		{
			Need(3);
			int value = (data[position] << 16) | (data[position + 1] << 8) | data[position + 2];
			position += 3;
			return value;
		}

		public int ReadInt32()
		{
			Need(4);
			int value = (data[position] << 24) | (data[position + 1] << 16) | (data[position + 2] << 8) | data[position + 3];
			position += 4;
			return value;
		}

		public byte[] ReadBytes(int count)
		{
			Need(count);
			byte[] result = new byte[count];
			Array.Copy(data, position, result, 0, count);
			position += count;
			return result;
		}

		public byte[] ReadRemaining()
		{
			return ReadBytes(length - position);
		}

		private void Need(int count)
		{
			if (count < 0 || position + count > length)
			{
				throw new EndOfStreamException();
			}
		}

		public void WriteByte(byte value)
		{
			Grow(1);
			data[length++] = value;
		}

		public void WriteUInt8(int value)
		{
			WriteByte((byte)value);
		}

		public void WriteInt16(int value)
		{
			WriteByte((byte)(value >> 8));
			WriteByte((byte)value);
		}

		public void WriteInt24(int value)
		{
			WriteByte((byte)(value >> 16));
			WriteInt16(value);
		}

		public void WriteInt32(int value)
		{
			WriteInt16(value >> 16);
			WriteInt16(value);
		}

		/// <summary>Overwrites the three bytes at the index, e.g. a length written ahead as 0.</summary>
		public void WriteInt24At(int index, int value)
		{
			data[index] = (byte)(value >> 16);
			data[index + 1] = (byte)(value >> 8);
			data[index + 2] = (byte)value;
		}

		public void WriteBytes(byte[] bytes)
		{
			WriteBytes(bytes, 0, bytes.Length);
		}

		public void WriteBytes(byte[] bytes, int offset, int count)
		{
			Grow(count);
			Array.Copy(bytes, offset, data, length, count);
			length += count;
		}

		private void Grow(int count)
		{
			if (length + count > data.Length)
			{
				Array.Resize(ref data, Math.Max(data.Length * 2, length + count));
			}
		}

		public byte[] ToArray()
		{
			byte[] result = new byte[length];
			Array.Copy(data, 0, result, 0, length);
			return result;
		}
	}
}
