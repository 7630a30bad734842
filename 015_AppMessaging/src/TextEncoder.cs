using System;
using System.Text;

namespace App.Messaging
{
	/// <summary>
	/// StringUtil2's text and byte helpers (inherited) plus the ones the key and PEM code calls:
	/// PEM armour with and without headers, base64 padding, UTF-8 and named charsets. Format codes
	/// are StringUtil2's (1 base64, 8 hex); 5 is base64 in lines.
	/// </summary>
	internal class TextEncoder : StringUtil2
	{
		private const int Base64Format = 1;

		public static byte[] DecodeBase64(string text)
		{
			return Convert.FromBase64String(text);
		}

		/// <summary>
		/// Whether base64 text is a whole number of 4-character groups.
		/// </summary>
		public static bool IsPadded(byte[] data)
		{
			return data.Length % 4 == 0;
		}

		/// <summary>
		/// Adds the padding of the format: "=" up to a whole base64 group.
		/// </summary>
		public static byte[] Pad(int format, byte[] data)
		{
			if (format != Base64Format || data.Length % 4 == 0)
			{
				return data;
			}
			byte[] padded = new byte[data.Length + 4 - data.Length % 4];
			Array.Copy(data, padded, data.Length);
			for (int index = data.Length; index < padded.Length; index++)
			{
				padded[index] = (byte)'=';
			}
			return padded;
		}

		public static string GetUtf8String(byte[] data)
		{
			return Encoding.UTF8.GetString(data);
		}

		/// <summary>
		/// The name of the charset text is written in.
		/// </summary>
		public static string GetCharsetName()
		{
			return "utf-8";
		}

		public static byte[] EncodeString(string text, string charset)
		{
			return Encoding.GetEncoding(charset).GetBytes(text);
		}

		/// <summary>
		/// PEM armour: the BEGIN line, base64 in lines of 64 characters, the END line.
		/// </summary>
		public static byte[] EncodePem(byte[] data, string label)
		{
			return EncodePemWithHeaders(data, label, 5, 64, "");
		}

		/// <summary>
		/// PEM armour with header lines (for example Proc-Type and DEK-Info, ending with a blank
		/// line) after the BEGIN line; the body is base64 in lines of lineLength characters.
		/// </summary>
		public static byte[] EncodePemWithHeaders(byte[] data, string label, int format, int lineLength, string headers)
		{
			string body = Convert.ToBase64String(data);
			StringBuilder text = new StringBuilder();
			text.Append("-----BEGIN ").Append(label).Append("-----\r\n");
			text.Append(headers);
			for (int start = 0; start < body.Length; start += lineLength)
			{
				text.Append(body, start, Math.Min(lineLength, body.Length - start)).Append("\r\n");
			}
			text.Append("-----END ").Append(label).Append("-----\r\n");
			return Encoding.ASCII.GetBytes(text.ToString());
		}

		/// <summary>
		/// The bytes between the BEGIN and END lines of the label; header lines (those before a
		/// blank line that hold a colon) are skipped. Null when the armour is not found.
		/// </summary>
		public static byte[] DecodePem(byte[] pem, string label)
		{
			string text = Encoding.ASCII.GetString(pem);
			string begin = "-----BEGIN " + label + "-----";
			string end = "-----END " + label + "-----";
			int start = text.IndexOf(begin, StringComparison.Ordinal);
			if (start < 0)
			{
				return null;
			}
			start += begin.Length;
			int stop = text.IndexOf(end, start, StringComparison.Ordinal);
			if (stop < 0)
			{
				return null;
			}
			string body = text.Substring(start, stop - start).Replace("\r", "");
			int blank = body.IndexOf("\n\n", StringComparison.Ordinal);
			if (blank >= 0 && body.Substring(0, blank).IndexOf(':') >= 0)
			{
				body = body.Substring(blank + 2);
			}
			return Convert.FromBase64String(body.Replace("\n", "").Trim());
		}
	}
}
