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
		public static string GetEncodingName()
		{
			return charset;
		}

		public static byte[] GetBytes(string text)
		{
			return StringUtil2.GetBytes(text, charset);
		}

		public static string GetString(byte[] data)
		{
			return StringUtil2.GetString(data, charset);
		}

		/// <summary>Sets the charset in use; null restores UTF-8.</summary>
		public static void SetCharset(string value)
		{
			charset = value ?? "UTF-8";
		}

		public static string GetString(byte[] data, int offset, int count)
		{
			byte[] range = new byte[count];
			System.Array.Copy(data, offset, range, 0, count);
			return StringUtil2.GetString(range, charset);
		}

		/// <summary>
		/// The prefix and value as a header line folded at spaces into lines of about width
		/// characters; each continuation line starts with a space.
		/// </summary>
		public static string FoldHeader(string prefix, string value, int width)
		{
			System.Text.StringBuilder folded = new System.Text.StringBuilder(prefix);
			int lineLength = prefix.Length;
			foreach (string word in value.Split(' '))
			{
				if (lineLength > prefix.Length && lineLength + 1 + word.Length > width)
				{
					folded.Append("\r\n ");
					lineLength = 1;
				}
				else if (lineLength > prefix.Length)
				{
					folded.Append(' ');
					lineLength++;
				}
				folded.Append(word);
				lineLength += word.Length;
			}
			return folded.ToString();
		}

		/// <summary>
		/// Decodes the MIME encoded words (=?charset?B?...?= and =?charset?Q?...?=) of a header
		/// value; the space between two encoded words is dropped.
		/// </summary>
		public static string DecodeWords(string value)
		{
			string decoded = System.Text.RegularExpressions.Regex.Replace(value, "(\\?=)\\s+(=\\?)", "$1$2");
			return System.Text.RegularExpressions.Regex.Replace(decoded, "=\\?([^?]+)\\?([BbQq])\\?([^?]*)\\?=", delegate(System.Text.RegularExpressions.Match word)
			{
				try
				{
					string text = word.Groups[3].Value;
					byte[] data;
					if (word.Groups[2].Value.ToUpperInvariant() == "B")
					{
						data = StringUtil2.DecodeBase64(StringUtil2.GetLatin1Bytes(text));
					}
					else
					{
						System.IO.MemoryStream bytes = new System.IO.MemoryStream();
						for (int index = 0; index < text.Length; index++)
						{
							if (text[index] == '=' && index + 2 < text.Length)
							{
								bytes.WriteByte(System.Convert.ToByte(text.Substring(index + 1, 2), 16));
								index += 2;
							}
							else
							{
								bytes.WriteByte((byte)(text[index] == '_' ? ' ' : text[index]));
							}
						}
						data = bytes.ToArray();
					}
					return StringUtil2.GetString(data, word.Groups[1].Value);
				}
				catch (System.Exception)
				{
					return word.Value;
				}
			});
		}
	}
}
