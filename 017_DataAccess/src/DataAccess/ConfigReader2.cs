namespace DataAccess
{
	/// <summary>
	/// The charset codec of a protocol component (DataChannelBase.Cursor): 015's MimeCodec under
	/// the names the components call. The charset (read side) and the language (the charset
	/// text is written in), the code page mode, RFC 2047 header words and the text/bytes
	/// conversions are the codec's.
	/// </summary>
	internal sealed class ConfigReader2
	{
		private readonly App.Messaging.MimeCodec codec;

		public ConfigReader2(bool useSystemDefault)
		{
			codec = new App.Messaging.MimeCodec(useSystemDefault);
		}

		public void SetMode(int mode)
		{
			codec.SetMode(mode);
		}

		public int GetCrLf()
		{
			return codec.GetMode();
		}

		public void Reset()
		{
			codec.Reset();
		}

		/// <summary>
		/// Sets the charset and the language from a "charset/language" specification.
		/// </summary>
		public void ToBytesFromText(string spec)
		{
			codec.ParseCharsetSpec(spec);
		}

		public string GetQuoteString()
		{
			return codec.GetFullCharset();
		}

		public string GetCharset()
		{
			return codec.GetCharsetName();
		}

		public void SetCharset(string name)
		{
			codec.SetCharsetName(name);
		}

		public void SetDefaultCharset(string name)
		{
			codec.SetCharsetName(name);
		}

		public void SetPrimaryText(string name)
		{
			codec.SetCharsetName(name);
		}

		public void SetSecondaryText(string name)
		{
			codec.SetLanguage(name);
		}

		public string GetEncodingName()
		{
			return codec.GetLanguage();
		}

		public void ParseContentType(string contentType)
		{
			codec.ApplyContentTypeCharset(contentType);
		}

		/// <summary>
		/// A header line: the prefix (the name and its separator) and the value as RFC 2047
		/// words in the language's charset, folded at maxLength.
		/// </summary>
		public string EncodeHeader(string prefix, string text, int maxLength)
		{
			return codec.EncodeWithLanguage(prefix, text, maxLength);
		}

		public string DecodeHeaderValue(string text)
		{
			return codec.DecodeHeader(text);
		}

		public string GetString(byte[] data, int offset, int count)
		{
			return codec.GetString(data, offset, count);
		}

		public string GetString(byte[] data)
		{
			return codec.DecodeBytes(data);
		}

		public string ToText(byte[] data)
		{
			return codec.DecodeBytes(data);
		}

		public string DecodeBytes(byte[] data)
		{
			return codec.DecodeBytes(data);
		}

		public string Decode(byte[] data)
		{
			return codec.DecodeBytes(data);
		}

		public byte[] GetBytes(string text)
		{
			return codec.GetBytes(text);
		}
	}
}
