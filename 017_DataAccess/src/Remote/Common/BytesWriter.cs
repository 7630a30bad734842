using System.IO;

namespace Remote.Common
{
	/// <summary>
	/// Writes into a growing byte array; GetBytes gives what was written.
	/// </summary>
	public class BytesWriter : CoreWriter
	{
		private readonly MemoryStream data = new MemoryStream();

		public override void WriteBytes(byte[] val, int offset, int length)
		{
			data.Write(val, offset, length);
		}

		public override int GetLength()
		{
			return (int)data.Length;
		}

		public override byte[] GetBytes()
		{
			return data.ToArray();
		}

		public override void Reset()
		{
			data.SetLength(0);
		}
	}
}
