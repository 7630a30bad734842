using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace App.Messaging
{
	/// <summary>
	/// The text codec: encoded and decoded data on either side of one of several formats (B sets
	/// it): 1 Base64, 2 quoted-printable, 3 URL (percent) encoding, 6 MD5 hash, 7 SHA-1 hash, 8
	/// hex, 14 Base64 for URLs. g and u(data, offset, count) set the encoded data, u(data) and p set
	/// the decoded data; c decodes, O encodes (Ow: 1 decodes, 2 encodes); u() gives the decoded
	/// data, L() the encoded data. SM190J calls the same under the names ub (format), ResetState
	/// (decode), GetPort (decoded data), GetParseFlags (encode) and IsFinished (encoded data).
	/// The stream members move the whole input J through a format into the output coe. Oq and OY
	/// encode and decode IMAP mailbox names (modified UTF-7).
	/// </summary>
	internal sealed class Base64Codec : IDisposable
	{
		private const int LineLength = 76;

		private int format = 1;
		private byte[] encodedData = new byte[0];
		private byte[] decodedData = new byte[0];
		private bool lineBreaks = true;
		private bool padding = true;
		private bool lenient;
		private bool overwrite;
		private string safeCharacters = "";

		/// <summary>
		/// The input stream the stream members read.
		/// </summary>
		public ByteStream J;

		/// <summary>
		/// The output stream the stream members write.
		/// </summary>
		public ByteStream coe;

		public Base64Codec(object owner, object lockObject)
		{
		}

		public int ub
		{
			get { return format; }
			set { format = value; }
		}

		public void B(int value)
		{
			format = value;
		}

		/// <summary>
		/// Whether Base64 output is broken into lines of 76 characters.
		/// </summary>
		public void Oc(bool value)
		{
			lineBreaks = value;
		}

		/// <summary>
		/// Whether encoded output is broken into lines.
		/// </summary>
		public void Og(bool value)
		{
			lineBreaks = value;
		}

		/// <summary>
		/// Whether Base64 output is padded with '='.
		/// </summary>
		public void Op(bool value)
		{
			padding = value;
		}

		/// <summary>
		/// Whether decoding skips invalid input instead of failing.
		/// </summary>
		public void E(bool value)
		{
			lenient = value;
		}

		public void SetOverwrite(bool value)
		{
			overwrite = value;
		}

		/// <summary>
		/// Marks a character as safe (left as it is) or not in URL encoding.
		/// </summary>
		public void d(char character, bool safe)
		{
			safeCharacters = safeCharacters.Replace(character.ToString(), "");
			if (safe)
			{
				safeCharacters += character;
			}
		}

		// ---- data ----

		public void g(byte[] data)
		{
			encodedData = data ?? new byte[0];
		}

		public void u(byte[] data, int offset, int count)
		{
			encodedData = Slice(data, offset, count);
		}

		public void u(byte[] data)
		{
			decodedData = data ?? new byte[0];
		}

		public void p(byte[] data, int offset, int count)
		{
			decodedData = Slice(data, offset, count);
		}

		public byte[] u()
		{
			return decodedData;
		}

		public byte[] L()
		{
			return encodedData;
		}

		public void c()
		{
			decodedData = DecodeBytes(encodedData);
		}

		public void O()
		{
			encodedData = EncodeBytes(decodedData);
		}

		public void Ow(int action)
		{
			if (action == 1)
			{
				c();
			}
			else if (action == 2)
			{
				O();
			}
		}

		public void ResetState()
		{
			c();
		}

		public byte[] GetPort()
		{
			return u();
		}

		public void GetParseFlags()
		{
			O();
		}

		public byte[] IsFinished()
		{
			return L();
		}

		public void Dispose()
		{
			J = null;
			coe = null;
		}

		// ---- streams ----

		/// <summary>
		/// Decodes quoted-printable from J into coe.
		/// </summary>
		public void Oi(bool ignoreInvalid)
		{
			bool saved = lenient;
			lenient = ignoreInvalid;
			try
			{
				coe.WriteBytes(DecodeQuotedPrintable(ReadAll()));
			}
			finally
			{
				lenient = saved;
			}
		}

		/// <summary>
		/// Decodes Base64 from J into coe.
		/// </summary>
		public void dw()
		{
			coe.WriteBytes(DecodeBase64(ReadAll(), false));
		}

		/// <summary>
		/// Decodes uuencoded data from J into coe.
		/// </summary>
		public void df()
		{
			coe.WriteBytes(DecodeUu(ReadAll()));
		}

		/// <summary>
		/// Flushes coe.
		/// </summary>
		public void db()
		{
			coe.Flush();
		}

		/// <summary>
		/// Encodes J as quoted-printable into coe.
		/// </summary>
		public void dz()
		{
			coe.WriteBytes(EncodeQuotedPrintable(ReadAll()));
		}

		/// <summary>
		/// Encodes J as Base64 (in lines) into coe.
		/// </summary>
		public void dO()
		{
			coe.WriteBytes(EncodeBase64(ReadAll(), false));
		}

		private byte[] ReadAll()
		{
			MemoryStream all = new MemoryStream();
			byte[] buffer = new byte[65536];
			int count;
			while ((count = J.Read(buffer)) > 0)
			{
				all.Write(buffer, 0, count);
			}
			return all.ToArray();
		}

		// ---- static helpers ----

		/// <summary>
		/// The character whose code is the two hex digits at position.
		/// </summary>
		public static char t(string text, int position)
		{
			return (char)Convert.ToInt32(text.Substring(position, 2), 16);
		}

		/// <summary>
		/// Base64 of the data, in lines when asked.
		/// </summary>
		public static byte[] Encode(byte[] data, bool lines)
		{
			Base64Codec codec = new Base64Codec(null, null);
			codec.lineBreaks = lines;
			return codec.EncodeBase64(data, false);
		}

		// ---- formats ----

		public byte[] EncodeBytes(byte[] data)
		{
			switch (format)
			{
			case 1:
				return EncodeBase64(data, false);
			case 2:
				return EncodeQuotedPrintable(data);
			case 3:
				return EncodeUrl(data);
			case 6:
				using (MD5 md5 = MD5.Create())
				{
					return md5.ComputeHash(data);
				}
			case 7:
				using (SHA1 sha1 = SHA1.Create())
				{
					return sha1.ComputeHash(data);
				}
			case 8:
				return Encoding.ASCII.GetBytes(BitConverter.ToString(data).Replace("-", "").ToLowerInvariant());
			case 14:
				return EncodeBase64(data, true);
			default:
				throw new CodedException(101, "Unsupported format.");
			}
		}

		public byte[] DecodeBytes(byte[] data)
		{
			switch (format)
			{
			case 1:
				return DecodeBase64(data, false);
			case 2:
				return DecodeQuotedPrintable(data);
			case 3:
				return DecodeUrl(data);
			case 8:
				return DecodeHex(data);
			case 14:
				return DecodeBase64(data, true);
			default:
				throw new CodedException(101, "Unsupported format.");
			}
		}

		private byte[] EncodeBase64(byte[] data, bool forUrl)
		{
			string text = Convert.ToBase64String(data);
			if (forUrl)
			{
				return Encoding.ASCII.GetBytes(text.TrimEnd('=').Replace('+', '-').Replace('/', '_'));
			}
			if (!padding)
			{
				text = text.TrimEnd('=');
			}
			if (lineBreaks && text.Length > LineLength)
			{
				StringBuilder lines = new StringBuilder();
				for (int index = 0; index < text.Length; index += LineLength)
				{
					if (index > 0)
					{
						lines.Append("\r\n");
					}
					lines.Append(text, index, Math.Min(LineLength, text.Length - index));
				}
				text = lines.ToString();
			}
			return Encoding.ASCII.GetBytes(text);
		}

		private byte[] DecodeBase64(byte[] data, bool forUrl)
		{
			StringBuilder text = new StringBuilder();
			foreach (byte value in data)
			{
				char character = (char)value;
				if (forUrl)
				{
					character = character == '-' ? '+' : character == '_' ? '/' : character;
				}
				if (char.IsLetterOrDigit(character) && character < 128 || character == '+' || character == '/')
				{
					text.Append(character);
				}
				else if (character == '=' || char.IsWhiteSpace(character))
				{
					continue;
				}
				else if (!lenient)
				{
					throw new CodedException(102, "Invalid Base64 data.");
				}
			}
			if (text.Length % 4 == 1)
			{
				if (!lenient)
				{
					throw new CodedException(102, "Invalid Base64 data.");
				}
				text.Length--;
			}
			while (text.Length % 4 != 0)
			{
				text.Append('=');
			}
			return Convert.FromBase64String(text.ToString());
		}

		private byte[] EncodeQuotedPrintable(byte[] data)
		{
			StringBuilder output = new StringBuilder();
			int column = 0;
			for (int index = 0; index < data.Length; index++)
			{
				byte value = data[index];
				if (value == '\r' && index + 1 < data.Length && data[index + 1] == '\n')
				{
					output.Append("\r\n");
					index++;
					column = 0;
					continue;
				}
				bool lineEnd = index + 1 == data.Length || data[index + 1] == '\r';
				string piece;
				if (value >= 33 && value <= 126 && value != '=' || (value == ' ' || value == '\t') && !lineEnd)
				{
					piece = ((char)value).ToString();
				}
				else
				{
					piece = "=" + value.ToString("X2");
				}
				if (lineBreaks && column + piece.Length > LineLength - 1)
				{
					output.Append("=\r\n");
					column = 0;
				}
				output.Append(piece);
				column += piece.Length;
			}
			return Encoding.ASCII.GetBytes(output.ToString());
		}

		private byte[] DecodeQuotedPrintable(byte[] data)
		{
			MemoryStream output = new MemoryStream();
			for (int index = 0; index < data.Length; index++)
			{
				byte value = data[index];
				if (value != '=')
				{
					output.WriteByte(value);
					continue;
				}
				if (index + 1 < data.Length && data[index + 1] == '\n')
				{
					index++;
				}
				else if (index + 2 < data.Length && data[index + 1] == '\r' && data[index + 2] == '\n')
				{
					index += 2;
				}
				else if (index + 2 < data.Length && IsHex(data[index + 1]) && IsHex(data[index + 2]))
				{
					output.WriteByte((byte)Convert.ToInt32(Encoding.ASCII.GetString(data, index + 1, 2), 16));
					index += 2;
				}
				else if (lenient)
				{
					output.WriteByte(value);
				}
				else
				{
					throw new CodedException(102, "Invalid quoted-printable data.");
				}
			}
			return output.ToArray();
		}

		private byte[] EncodeUrl(byte[] data)
		{
			StringBuilder output = new StringBuilder();
			foreach (byte value in data)
			{
				char character = (char)value;
				if (value < 128 && (char.IsLetterOrDigit(character) || "-_.~".IndexOf(character) >= 0 || safeCharacters.IndexOf(character) >= 0))
				{
					output.Append(character);
				}
				else
				{
					output.Append('%').Append(value.ToString("X2"));
				}
			}
			return Encoding.ASCII.GetBytes(output.ToString());
		}

		private byte[] DecodeUrl(byte[] data)
		{
			MemoryStream output = new MemoryStream();
			for (int index = 0; index < data.Length; index++)
			{
				byte value = data[index];
				if (value == '%' && index + 2 < data.Length && IsHex(data[index + 1]) && IsHex(data[index + 2]))
				{
					output.WriteByte((byte)Convert.ToInt32(Encoding.ASCII.GetString(data, index + 1, 2), 16));
					index += 2;
				}
				else
				{
					output.WriteByte(value == '+' ? (byte)' ' : value);
				}
			}
			return output.ToArray();
		}

		private byte[] DecodeHex(byte[] data)
		{
			string text = Encoding.ASCII.GetString(data).Trim();
			if (text.Length % 2 != 0)
			{
				throw new CodedException(102, "Invalid hex data.");
			}
			byte[] output = new byte[text.Length / 2];
			for (int index = 0; index < output.Length; index++)
			{
				output[index] = Convert.ToByte(text.Substring(index * 2, 2), 16);
			}
			return output;
		}

		/// <summary>
		/// The lines between "begin" and "end" decoded; each line starts with its length character.
		/// </summary>
		private byte[] DecodeUu(byte[] data)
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
				int count = (line[0] - 32) & 63;
				for (int index = 1; count > 0 && index + 3 < line.Length + 3; index += 4)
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

		private static bool IsHex(byte value)
		{
			return value >= '0' && value <= '9' || value >= 'A' && value <= 'F' || value >= 'a' && value <= 'f';
		}

		private static byte[] Slice(byte[] data, int offset, int count)
		{
			byte[] result = new byte[count];
			Array.Copy(data, offset, result, 0, count);
			return result;
		}

		// ---- IMAP mailbox names (RFC 3501 modified UTF-7) ----

		public string Oq(string name)
		{
			StringBuilder output = new StringBuilder();
			int index = 0;
			while (index < name.Length)
			{
				char character = name[index];
				if (character >= 0x20 && character <= 0x7E)
				{
					output.Append(character == '&' ? "&-" : character.ToString());
					index++;
					continue;
				}
				int start = index;
				while (index < name.Length && (name[index] < 0x20 || name[index] > 0x7E))
				{
					index++;
				}
				byte[] utf16 = Encoding.BigEndianUnicode.GetBytes(name.Substring(start, index - start));
				output.Append('&').Append(Convert.ToBase64String(utf16).TrimEnd('=').Replace('/', ',')).Append('-');
			}
			return output.ToString();
		}

		public string OY(string name)
		{
			StringBuilder output = new StringBuilder();
			int index = 0;
			while (index < name.Length)
			{
				char character = name[index];
				if (character != '&')
				{
					output.Append(character);
					index++;
					continue;
				}
				int end = name.IndexOf('-', index + 1);
				if (end < 0)
				{
					throw new IOException("Invalid modified UTF-7 name.");
				}
				if (end == index + 1)
				{
					output.Append('&');
				}
				else
				{
					string text = name.Substring(index + 1, end - index - 1).Replace(',', '/');
					while (text.Length % 4 != 0)
					{
						text += "=";
					}
					output.Append(Encoding.BigEndianUnicode.GetString(Convert.FromBase64String(text)));
				}
				index = end + 1;
			}
			return output.ToString();
		}
	}
}
