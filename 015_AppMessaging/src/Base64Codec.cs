using System;
using System.IO;
using System.Text;

namespace App.Messaging
{
	/// <summary>
	/// Encodes and decodes data in one of the numbered formats of StringUtil2 (1 Base64, 2
	/// quoted-printable, 3 URL, 6 MD5, 7 SHA-1, 8 hex, 14 Base64 URL, 15 SHA-256). The plain side is
	/// set with SetPlain(byte[]) and read with GetPlain(); the encoded side is set with SetEncoded(byte[]) and read with
	/// GetEncoded(). EncodePlain() encodes the plain side, DecodeEncoded() decodes the encoded side.
	/// </summary>
	internal sealed class Base64Codec : AuthenticatorSettings
	{
		/// <summary>The format (see the class summary).</summary>
		public int Format = 1;

		private byte[] plain = AuthenticatorSettings.EmptyBytes;

		private byte[] encoded = AuthenticatorSettings.EmptyBytes;

		private bool lineBreaks = true;

		private bool padding = true;

		/// <summary>The input stream the stream members read.</summary>
		public ByteStream Input;

		/// <summary>The output stream the stream members write.</summary>
		public ByteStream Output;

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
			return StringUtil2.EncodeBase64(data, lineBreaks);
		}

		public void SetFormat(int format)
		{
			Format = format;
		}

		/// <summary>Whether Base64 output is broken into lines of 76 characters.</summary>
		public void SetLineBreaks(bool value)
		{
			lineBreaks = value;
		}

		/// <summary>Whether hex output uses upper case letters.</summary>
		public void SetUppercaseHex(bool value)
		{
			uppercaseHex = value;
		}

		/// <summary>Whether a bad quoted-printable escape is an error (otherwise it is kept as it is).</summary>
		public void SetStrict(bool value)
		{
			strict = value;
		}

		public void SetOverwrite(bool value)
		{
			overwrite = value;
		}

		/// <summary>Whether the character is left as it is by URL encoding.</summary>
		public void SetUrlSafe(char character, bool keep)
		{
			urlSafe = urlSafe.Replace(character.ToString(), "");
			if (keep)
			{
				urlSafe += character;
			}
		}

		public void SetPlain(byte[] data)
		{
			plain = data ?? AuthenticatorSettings.EmptyBytes;
		}

		public byte[] GetPlain()
		{
			return plain;
		}

		public void SetEncoded(byte[] data)
		{
			encoded = data ?? AuthenticatorSettings.EmptyBytes;
		}

		public byte[] GetEncoded()
		{
			return encoded;
		}

		public void EncodePlain()
		{
			try
			{
				if (Format == 1)
				{
					encoded = StringUtil2.EncodeBase64(plain, lineBreaks);
					if (!padding)
					{
						encoded = StringUtil2.GetLatin1Bytes(StringUtil2.ToLatin1String(encoded).TrimEnd('='));
					}
				}
				else if (Format == 2)
				{
					encoded = EncodeQuotedPrintable(plain);
				}
				else if (Format == 3)
				{
					encoded = EncodeUrl(plain);
				}
				else if (Format == 8)
				{
					encoded = StringUtil2.HexEncode(plain, !uppercaseHex);
				}
				else
				{
					encoded = StringUtil2.Encode(Format, plain);
				}
			}
			catch (ArgumentException ex)
			{
				throw new CodedException(ex);
			}
		}

		public void DecodeEncoded()
		{
			try
			{
				plain = Format == 2 ? DecodeQuotedPrintable(encoded) : StringUtil2.Decode(Format, encoded);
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
			return StringUtil2.GetLatin1Bytes(text.ToString());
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
			return StringUtil2.GetLatin1Bytes(text.ToString());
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
		public string EncodeMailboxName(string name)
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
		public string DecodeMailboxName(string name)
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

		/// <summary>Whether Base64 output is padded with '='.</summary>
		public void SetPadding(bool value)
		{
			padding = value;
		}

		/// <summary>Sets the encoded side from a range of data.</summary>
		public void SetEncodedRange(byte[] data, int offset, int count)
		{
			encoded = Slice(data, offset, count);
		}

		/// <summary>Sets the plain side from a range of data.</summary>
		public void SetPlainRange(byte[] data, int offset, int count)
		{
			plain = Slice(data, offset, count);
		}

		/// <summary>1 decodes, 2 encodes.</summary>
		public void Perform(int action)
		{
			if (action == 1)
			{
				DecodeEncoded();
			}
			else if (action == 2)
			{
				EncodePlain();
			}
		}

		/// <summary>The character whose code is the two hex digits at position.</summary>
		public static char ParseHexChar(string text, int position)
		{
			return (char)Convert.ToInt32(text.Substring(position, 2), 16);
		}

		// The stream members move the whole of Input through a format into Output.

		/// <summary>Decodes quoted-printable from Input into Output; ignoreInvalid keeps bad escapes as they are.</summary>
		public void DecodeQuotedPrintableStream(bool ignoreInvalid)
		{
			bool saved = strict;
			strict = !ignoreInvalid;
			try
			{
				Output.WriteBytes(DecodeQuotedPrintable(ReadAll()));
			}
			finally
			{
				strict = saved;
			}
		}

		/// <summary>Decodes Base64 from Input into Output.</summary>
		public void DecodeBase64Stream()
		{
			Output.WriteBytes(StringUtil2.Decode(1, ReadAll()));
		}

		/// <summary>Decodes uuencoded data (the lines between "begin" and "end") from Input into Output.</summary>
		public void DecodeUuStream()
		{
			Output.WriteBytes(DecodeUu(ReadAll()));
		}

		/// <summary>Flushes Output.</summary>
		public void FlushOutput()
		{
			Output.Flush();
		}

		/// <summary>Encodes Input as quoted-printable into Output.</summary>
		public void EncodeQuotedPrintableStream()
		{
			Output.WriteBytes(EncodeQuotedPrintable(ReadAll()));
		}

		/// <summary>Encodes Input as Base64, in lines, into Output.</summary>
		public void EncodeBase64Stream()
		{
			Output.WriteBytes(StringUtil2.EncodeBase64(ReadAll(), true));
		}

		private byte[] ReadAll()
		{
			MemoryStream all = new MemoryStream();
			byte[] buffer = new byte[65536];
			int count;
			while ((count = Input.Read(buffer)) > 0)
			{
				all.Write(buffer, 0, count);
			}
			return all.ToArray();
		}

		private static byte[] Slice(byte[] data, int offset, int count)
		{
			byte[] result = new byte[count];
			Array.Copy(data, offset, result, 0, count);
			return result;
		}

		private static byte[] DecodeUu(byte[] data)
		{
			MemoryStream output = new MemoryStream();
			string[] lines = Encoding.ASCII.GetString(data).Replace("\r", "").Split('\n');
			bool inBody = false;
			foreach (string line in lines)
			{
				if (!inBody)
				{
					inBody = line.StartsWith("begin ");
					continue;
				}
				if (line == "end")
				{
					break;
				}
				if (line.Length == 0)
				{
					continue;
				}
				// The first character gives the count of bytes on the line; each four characters
				// carry three bytes, six bits each.
				int count = (line[0] - 32) & 63;
				for (int index = 1; count > 0 && index < line.Length; index += 4)
				{
					int c0 = UuValue(line, index);
					int c1 = UuValue(line, index + 1);
					int c2 = UuValue(line, index + 2);
					int c3 = UuValue(line, index + 3);
					byte[] group = { (byte)(c0 << 2 | c1 >> 4), (byte)(c1 << 4 | c2 >> 2), (byte)(c2 << 6 | c3) };
					int take = Math.Min(3, count);
					output.Write(group, 0, take);
					count -= take;
				}
			}
			return output.ToArray();
		}

		private static int UuValue(string line, int index)
		{
			return index < line.Length ? (line[index] - 32) & 63 : 0;
		}
	}
}
