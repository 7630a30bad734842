namespace DataAccess
{
	/// <summary>
	/// The text codec of a protocol component (DataChannelBase.Cursor): the charset its text is
	/// read and written in (empty: the default encoding) and the code page mode that
	/// DataChannelBase.SetCodePage sets. The byte work is StringDecoder's charset pair.
	/// </summary>
	internal sealed class ConfigReader2
	{
		private string charset = "";
		private int mode;

		/// <summary>
		/// The one caller, DataChannelBase, passes false.
		/// </summary>
		public ConfigReader2(bool flag)
		{
		}

		public void SetMode(int value)
		{
			mode = value;
		}

		public int GetCrLf()
		{
			return mode;
		}

		/// <summary>
		/// Sets the charset by name; null is taken as empty.
		/// </summary>
		public void ToBytesFromText(string name)
		{
			charset = name == null ? "" : name;
		}

		public string GetQuoteString()
		{
			return charset;
		}

		public string GetCharset()
		{
			return charset;
		}

		public string GetString(byte[] data, int offset, int count)
		{
			return StringDecoder.DecodeChecked(data, offset, count, charset);
		}

		public string GetString(byte[] data)
		{
			return GetString(data, 0, data.Length);
		}

		public string ToText(byte[] data)
		{
			return GetString(data, 0, data.Length);
		}

		public byte[] GetBytes(string text)
		{
			return StringDecoder.EncodeWithCharset(text, charset);
		}
	}
}
