namespace App.Messaging
{
	/// <summary>
	/// Text to bytes and back in the charset the protocol components write their commands,
	/// headers and bodies in.
	/// </summary>
	internal static class ArticleFormatter
	{
		private static string charset = "UTF-8";

		/// <summary>The name of the charset in use.</summary>
		public static string s()
		{
			return charset;
		}

		public static string g()
		{
			return charset;
		}

		public static string GetEncodingName()
		{
			return charset;
		}

		public static byte[] M(string text)
		{
			return StringUtil2.GetBytes(text, charset);
		}

		public static byte[] GetBytes(string text)
		{
			return StringUtil2.GetBytes(text, charset);
		}

		public static string r(byte[] data)
		{
			return StringUtil2.GetString(data, charset);
		}
	}
}
