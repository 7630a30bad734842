using System;
using System.IO;
using System.Text;

namespace App.Messaging
{
	/// <summary>
	/// Encodes and decodes data in one of the numbered formats of StringUtil2 (1 Base64, 2
	/// quoted-printable, 3 URL, 6 MD5, 7 SHA-1, 8 hex, 14 Base64 URL, 15 SHA-256). The plain side is
	/// set with u(byte[]) and read with u(); the encoded side is set with g(byte[]) and read with
	/// L(). O() encodes the plain side, c() decodes the encoded side.
	/// </summary>
	internal sealed class Base64Codec : AuthenticatorSettings
	{
		/// <summary>The format (see the class summary).</summary>
		public int ub = 1;

		private byte[] plain = AuthenticatorSettings.f;

		private byte[] encoded = AuthenticatorSettings.f;

		private bool lineBreaks = true;

		private bool uppercaseHex = true;

		private bool strict;

		private bool overwrite;

		private string urlSafe = "";

		public Base64Codec(object sink, object settings) : base(settings)
		{
		}

		/// <summary>Base64 of the data, with a line break after every 76 characters when lineBreaks is set.</summary>
		public static byte[] Encode(byte[] data, bool lineBreaks)
		{
			return StringUtil2.p(data, lineBreaks);
		}

		public void B(int format)
		{
			ub = format;
		}

		/// <summary>Whether Base64 output is broken into lines of 76 characters.</summary>
		public void Oc(bool value)
		{
			lineBreaks = value;
		}

		/// <summary>Whether hex output uses upper case letters.</summary>
		public void Og(bool value)
		{
			uppercaseHex = value;
		}

		/// <summary>Whether a bad quoted-printable escape is an error (otherwise it is kept as it is).</summary>
		public void E(bool value)
		{
			strict = value;
		}

		public void SetOverwrite(bool value)
		{
			overwrite = value;
		}

		/// <summary>Whether the character is left as it is by URL encoding.</summary>
		public void d(char character, bool keep)
		{
			urlSafe = urlSafe.Replace(character.ToString(), "");
			if (keep)
			{
				urlSafe += character;
			}
		}

		public void u(byte[] data)
		{
			plain = data ?? AuthenticatorSettings.f;
		}

		public byte[] u()
		{
			return plain;
		}

		public byte[] GetPort()
		{
			return u();
		}

		public void g(byte[] data)
		{
			encoded = data ?? AuthenticatorSettings.f;
		}

		public byte[] L()
		{
			return encoded;
		}

		public byte[] IsFinished()
		{
			return L();
		}

		public void O()
		{
			try
			{
				if (ub == 1)
				{
					encoded = StringUtil2.p(plain, lineBreaks);
				}
				else if (ub == 2)
				{
					encoded = EncodeQuotedPrintable(plain);
				}
				else if (ub == 3)
				{
					encoded = EncodeUrl(plain);
				}
				else if (ub == 8)
				{
					encoded = StringUtil2.HexEncode(plain, !uppercaseHex);
				}
				else
				{
					encoded = StringUtil2.Encode(ub, plain);
				}
			}
			catch (ArgumentException ex)
			{
				throw new CodedException(ex);
			}
		}

		public void GetParseFlags()
		{
			O();
		}

		public void c()
		{
			try
			{
				plain = ub == 2 ? DecodeQuotedPrintable(encoded) : StringUtil2.Decode(ub, encoded);
			}
			catch (FormatException ex)
			{
				throw new CodedException(ex);
			}
			catch (ArgumentException ex)
			{
				throw new CodedException(ex);
			}
		}

		public void ResetState()
		{
			c();
		}

		private byte[] EncodeUrl(byte[] data)
		{
			StringBuilder text = new StringBuilder();
			foreach (byte b in data)
			{
				char ch = (char)b;
				if ((ch >= 'A' && ch <= 'Z') || (ch >= 'a' && ch <= 'z') || (ch >= '0' && ch <= '9') || "-_.~".IndexOf(ch) >= 0 || urlSafe.IndexOf(ch) >= 0)
				{
					text.Append(ch);
				}
				else
				{
					text.Append('%').Append(b.ToString("X2"));
				}
			}
			return StringUtil2.kd(text.ToString());
		}

		/// <summary>Quoted-printable (RFC 2045): lines of at most 76 characters, soft breaks end in '='.</summary>
		private static byte[] EncodeQuotedPrintable(byte[] data)
		{
			StringBuilder text = new StringBuilder();
			int lineLength = 0;
			for (int index = 0; index < data.Length; index++)
			{
				byte b = data[index];
				if (b == 13 && index + 1 < data.Length && data[index + 1] == 10)
				{
					text.Append("\r\n");
					index++;
					lineLength = 0;
					continue;
				}
				bool lineEnd = index + 1 == data.Length || data[index + 1] == 13;
				string piece = (b >= 33 && b <= 126 && b != '=') || ((b == ' ' || b == '\t') && !lineEnd) ? ((char)b).ToString() : "=" + b.ToString("X2");
				if (lineLength + piece.Length > 75)
				{
					text.Append("=\r\n");
					lineLength = 0;
				}
				text.Append(piece);
				lineLength += piece.Length;
			}
			return StringUtil2.kd(text.ToString());
		}

		private byte[] DecodeQuotedPrintable(byte[] data)
		{
			MemoryStream output = new MemoryStream();
			for (int index = 0; index < data.Length; index++)
			{
				byte b = data[index];
				if (b != '=')
				{
					output.WriteByte(b);
					continue;
				}
				// A soft line break ("=" at the end of a line) joins the lines.
				if (index + 1 >= data.Length)
				{
					break;
				}
				if (data[index + 1] == 13 || data[index + 1] == 10)
				{
					index += (data[index + 1] == 13 && index + 2 < data.Length && data[index + 2] == 10) ? 2 : 1;
					continue;
				}
				int high = index + 2 < data.Length ? HexValue(data[index + 1]) : -1;
				int low = index + 2 < data.Length ? HexValue(data[index + 2]) : -1;
				if (high < 0 || low < 0)
				{
					if (strict)
					{
						throw new CodedException(2, "Invalid quoted-printable data.");
					}
					output.WriteByte(b);
					continue;
				}
				output.WriteByte((byte)(high * 16 + low));
				index += 2;
			}
			return output.ToArray();
		}

		private static int HexValue(byte b)
		{
			if (b >= '0' && b <= '9')
			{
				return b - '0';
			}
			if (b >= 'A' && b <= 'F')
			{
				return b - 'A' + 10;
			}
			if (b >= 'a' && b <= 'f')
			{
				return b - 'a' + 10;
			}
			return -1;
		}

		/// <summary>Encodes a mailbox name in the modified UTF-7 of IMAP (RFC 3501 5.1.3).</summary>
		public string Oq(string name)
		{
			StringBuilder result = new StringBuilder();
			int index = 0;
			while (index < name.Length)
			{
				char ch = name[index];
				if (ch >= 0x20 && ch <= 0x7e)
				{
					result.Append(ch == '&' ? "&-" : ch.ToString());
					index++;
					continue;
				}
				int start = index;
				while (index < name.Length && (name[index] < 0x20 || name[index] > 0x7e))
				{
					index++;
				}
				byte[] utf16 = Encoding.BigEndianUnicode.GetBytes(name.Substring(start, index - start));
				result.Append('&').Append(Convert.ToBase64String(utf16).TrimEnd('=').Replace('/', ',')).Append('-');
			}
			return result.ToString();
		}

		/// <summary>Decodes a mailbox name from the modified UTF-7 of IMAP.</summary>
		public string OY(string name)
		{
			StringBuilder result = new StringBuilder();
			int index = 0;
			while (index < name.Length)
			{
				char ch = name[index];
				int end = ch == '&' ? name.IndexOf('-', index + 1) : -1;
				if (end < 0)
				{
					result.Append(ch);
					index++;
					continue;
				}
				if (end == index + 1)
				{
					result.Append('&');
				}
				else
				{
					string base64 = name.Substring(index + 1, end - index - 1).Replace(',', '/');
					while (base64.Length % 4 != 0)
					{
						base64 += "=";
					}
					try
					{
						result.Append(Encoding.BigEndianUnicode.GetString(Convert.FromBase64String(base64)));
					}
					catch (FormatException ex)
					{
						throw new IOException("Invalid modified UTF-7 name.", ex);
					}
				}
				index = end + 1;
			}
			return result.ToString();
		}
	}
}
