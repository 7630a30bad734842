namespace Remote.Common
{
	/// <summary>
	/// Reads a byte array from its start; reading past its end throws.
	/// </summary>
	public class BytesReader : CoreReader
	{
		private readonly byte[] data;
		private int position;

		public BytesReader(byte[] data)
		{
			this.data = data;
		}

		public override bool HasMore()
		{
			return position < data.Length;
		}

		public override int Read1Byte()
		{
			if (position >= data.Length)
			{
				throw new System.IO.EndOfStreamException();
			}
			return data[position++];
		}

		public override byte[] ReadBytes(int length)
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
