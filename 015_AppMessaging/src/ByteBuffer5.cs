namespace App.Messaging
{
	/// <summary>
	/// The growable byte buffer (ByteBuffer) under the names its callers use. The three-argument
	/// appends (Append and Write) take an offset and a count.
	/// </summary>
	internal sealed class ByteBuffer5 : ByteBuffer
	{
		public ByteBuffer5 x()
		{
			Reset();
			return this;
		}

		public void Clear()
		{
			Reset();
		}

		public ByteBuffer5 x(byte value)
		{
			AppendByte(value);
			return this;
		}

		public ByteBuffer5 k(int value)
		{
			AppendByte((byte)value);
			return this;
		}

		public void WriteByte(int value)
		{
			AppendByte((byte)value);
		}

		public ByteBuffer5 Append(byte value)
		{
			AppendByte(value);
			return this;
		}

		public ByteBuffer5 E(byte[] data)
		{
			Append(data);
			return this;
		}

		public ByteBuffer5 i(byte[] data)
		{
			Append(data);
			return this;
		}

		public ByteBuffer5 j(byte[] data)
		{
			Append(data);
			return this;
		}

		public void Write(byte[] data)
		{
			Append(data);
		}

		public void Update(byte[] data)
		{
			Append(data);
		}

		public ByteBuffer5 Append(byte[] data, int offset, int count)
		{
			AppendRange(data, offset, offset + count);
			return this;
		}

		public void Write(byte[] data, int offset, int count)
		{
			Append(data, offset, count);
		}

		public ByteBuffer5 t(string text)
		{
			AppendString(text);
			return this;
		}

		public ByteBuffer5 O(string text)
		{
			SetString(text);
			return this;
		}

		public ByteBuffer5 Q(byte[] data)
		{
			SetArray(data);
			return this;
		}

		public void SetBytes(byte[] data)
		{
			SetArray(data);
		}

		public ByteBuffer5 Q(int start, int end)
		{
			RemoveRange(start, end);
			return this;
		}

		public ByteBuffer5 Z(int start)
		{
			RemoveFrom(start);
			return this;
		}

		public byte[] B()
		{
			return ToArray();
		}

		public byte[] c()
		{
			return ToArray();
		}

		public byte[] GetBytes()
		{
			return ToArray();
		}

		public byte[] M(int start, int end)
		{
			return GetRange(start, end);
		}

		public byte[] Di(int start)
		{
			return GetTail(start);
		}

		public int F()
		{
			return CountBytes();
		}

		public byte DO(int index)
		{
			return GetByte(index);
		}

		public int Dj(byte[] pattern)
		{
			return Find(pattern);
		}

		public int E(byte[] pattern, int start)
		{
			return FindFrom(pattern, start);
		}

		public int DQ(byte[] pattern)
		{
			return FindLast(pattern);
		}

		public string E()
		{
			return GetString2();
		}

		public string p()
		{
			return GetString2();
		}

		public string GetText()
		{
			return GetString2();
		}

		public static bool x(byte[] left, byte[] right)
		{
			return ArraysEqual(left, right);
		}

		public static bool i(byte[] data, byte[] prefix)
		{
			return StartsWith(data, prefix);
		}

		public static int k(byte[] data, byte[] pattern)
		{
			return IndexOf(data, pattern);
		}

		/// <summary>
		/// True when count bytes of left from leftOffset equal those of right from rightOffset
		/// (false when either is too short).
		/// </summary>
		public static bool w(byte[] left, int leftOffset, byte[] right, int rightOffset, int count)
		{
			if (left == null || right == null || leftOffset + count > left.Length || rightOffset + count > right.Length)
			{
				return false;
			}
			for (int n = 0; n < count; n++)
			{
				if (left[leftOffset + n] != right[rightOffset + n])
				{
					return false;
				}
			}
			return true;
		}
	}
}
