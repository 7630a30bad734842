namespace DataAccess
{
	/// <summary>
	/// The text/bytes conversions the MIME, archive, feed and shell readers call:
	/// GetBytes and the charset pair EncodeWithCharset/DecodeWithCharset; the
	/// key readers call GetBytes (a passphrase's bytes), ToBytesFromText (Base64) and
	/// DecodeWithCharset under other names.
	/// </summary>
	internal partial class StringDecoder
	{
		internal static byte[] EncodeBytes(string text)
		{
			return GetBytes(text);
		}

		internal static byte[] ToPasswordBytes(string text)
		{
			return GetBytes(text);
		}

		internal static byte[] FromBase64(string text)
		{
			return ToBytesFromText(text);
		}

		internal static string DecodeBytes(byte[] bytes, string charset)
		{
			return DecodeWithCharset(bytes, charset);
		}
	}
}
