using System.IO;
using System.Text;

namespace MelmeTro.core
{
	/// <summary>
	/// A growing byte buffer read back as bytes or as text (UTF-8 unless an encoding is set).
	/// </summary>
	public class MIRORELByteBuffer
	{
		private MemoryStream data = new MemoryStream();
		private Encoding encoding = Encoding.UTF8;

		public MIRORELByteBuffer()
		{
		}

		public MIRORELByteBuffer(string text)
		{
			Append(text);
		}

		public void Append(string text)
		{
			byte[] bytes = encoding.GetBytes(text ?? "");
			data.Write(bytes, 0, bytes.Length);
		}

		public void Append(byte[] bytes)
		{
			data.Write(bytes, 0, bytes.Length);
		}

		public void AppendByte(byte value)
		{
			data.WriteByte(value);
		}

		public int GetLength()
		{
			return (int)data.Length;
		}

		public void Reset()
		{
			data.SetLength(0);
		}

		public byte[] GetBytes()
		{
			return data.ToArray();
		}

		public void SetEncoding(string name)
		{
			encoding = Encoding.GetEncoding(name);
		}

		public string GetString()
		{
			return encoding.GetString(data.ToArray());
		}

		public string GetUTF8String()
		{
			return Encoding.UTF8.GetString(data.ToArray());
		}
	}
}
