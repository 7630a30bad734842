namespace DataAccess
{
	/// <summary>
	/// The names the key, CMS and result-set readers call GetBytes (also for a
	/// passphrase's bytes), ToBytesFromText (Base64) and DecodeWithCharset under.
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
