namespace App.Messaging
{
	/// <summary>
	/// The growable byte buffer (ByteBuffer) under the names its callers use. The three-argument
	/// appends (Append and Write) take an offset and a count.
	/// </summary>
	internal sealed class ByteBuffer5 : ByteBuffer
	{
		public void Clear()
		{
			Reset();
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

		public ByteBuffer5 AppendBytes(byte[] data)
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

		public void SetBytes(byte[] data)
		{
			SetArray(data);
		}

		public ByteBuffer5 DropRange(int start, int end)
		{
			RemoveRange(start, end);
			return this;
		}

		public ByteBuffer5 TruncateAt(int start)
		{
			RemoveFrom(start);
			return this;
		}

		public byte[] GetBytes()
		{
			return ToArray();
		}

		public string GetText()
		{
			return GetString2();
		}

		/// <summary>
		/// True when count bytes of left from leftOffset equal those of right from rightOffset
		/// (false when either is too short).
		/// </summary>
		public static bool RegionMatches(byte[] left, int leftOffset, byte[] right, int rightOffset, int count)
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
