namespace App.Messaging
{
	/// <summary>
	/// The growable byte buffer (ByteBuffer) under the names its callers use for binary data:
	/// i() and Length() give the length, N clears, H replaces the bytes, p appends them, j and F
	/// append the first count bytes, v replaces the content with text, Q decodes the Base64 text
	/// in place, pK sets the length (cutting or padding with zeros), fp drops leading bytes.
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
	

		public int i()
		{
			return CountBytes();
		}

		public int Length()
		{
			return CountBytes();
		}

		public void N()
		{
			Reset();
		}

		public void H(byte[] data)
		{
			SetArray(data);
		}

		public void p(byte[] data)
		{
			Append(data);
		}

		public void j(byte[] data, int count)
		{
			AppendRange(data, 0, count);
		}

		public void F(byte[] data, int count)
		{
			AppendRange(data, 0, count);
		}

		public void v(string text)
		{
			SetString(text);
		}

		public void Q()
		{
			SetArray(System.Convert.FromBase64String(GetString2()));
		}

		public void pK(int count)
		{
			byte[] data = ToArray();
			System.Array.Resize(ref data, count);
			SetArray(data);
		}

		public void fp(int count)
		{
			RemoveRange(0, count);
		}
	}
}
