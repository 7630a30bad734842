namespace App.Messaging
{
	/// <summary>
	/// The growable byte buffer (ByteBuffer) under the names its callers use for binary data:
	/// Length() gives the length, DecodeBase64 decodes the Base64 text in place, SetLength sets the
	/// length (cutting or padding with zeros).
	/// </summary>
	internal sealed class BinaryBuffer : ByteBuffer
	{
		public void Clear()
		{
			Reset();
		}

		public int GetLength()
		{
			return CountBytes();
		}

		public byte[] GetBytes()
		{
			return ToArray();
		}

		public void SetBytes(byte[] data)
		{
			SetArray(data);
		}

		/// <summary>
		/// Appends the first count bytes of data.
		/// </summary>
		public void Append(byte[] data, int count)
		{
			AppendRange(data, 0, count);
		}

		public void Write(byte[] data, int count)
		{
			AppendRange(data, 0, count);
		}

		/// <summary>
		/// Drops the first count bytes.
		/// </summary>
		public void Consume(int count)
		{
			RemoveRange(0, count);
		}

		/// <summary>
		/// The bytes from start to the end.
		/// </summary>
		public byte[] TakeFrom(int start)
		{
			return GetTail(start);
		}

		public int Length()
		{
			return CountBytes();
		}

		public void DecodeBase64()
		{
			SetArray(System.Convert.FromBase64String(GetString2()));
		}

		public void SetLength(int count)
		{
			byte[] data = ToArray();
			System.Array.Resize(ref data, count);
			SetArray(data);
		}
	}
}
