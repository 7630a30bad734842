using System;
using System.Text;

namespace App.Messaging
{
	/// <summary>
	/// The growable byte buffer (ByteBuffer) used both for bytes and for text, under the names its
	/// callers use. Text goes in and out in the buffer's encoding; positions count bytes, which
	/// are the characters for ASCII text.
	/// </summary>
	internal sealed class ByteBuffer2 : ByteBuffer
	{
		private string Text
		{
			get { return GetString2(); }
			set { SetString(value); }
		}

		// Size and contents.

		public int GetLength()
		{
			return CountBytes();
		}

		public int Length()
		{
			return CountBytes();
		}

		public byte[] GetBytes()
		{
			return ToArray();
		}

		public byte[] ToBytes()
		{
			return ToArray();
		}

		public byte[] GetBytesFrom(int start)
		{
			return GetTail(start);
		}

		public string GetText()
		{
			return Text;
		}

		public string GetString()
		{
			return Text;
		}

		/// <summary>
		/// The text from the byte at start to the end.
		/// </summary>
		public string GetTextFrom(int start)
		{
			return GetStringRange(start, CountBytes());
		}

		public char CharAt(int index)
		{
			return (char)GetByte(index);
		}

		/// <summary>
		/// The text read as a decimal number, or 0.
		/// </summary>
		public int ParseInt()
		{
			int number;
			return int.TryParse(Text.Trim(), out number) ? number : 0;
		}

		// Replacing the contents.

		public void Clear()
		{
			Reset();
		}

		public void Set(string text)
		{
			Text = text;
		}

		public void SetText(string text)
		{
			Text = text;
		}

		/// <summary>
		/// Takes the first count characters of text.
		/// </summary>
		public void SetText(string text, int count)
		{
			Text = text.Substring(0, count);
		}

		public void SetBytes(byte[] data, int count)
		{
			SetFromStart(data, count);
		}

		public void SetRange(byte[] data, int count)
		{
			SetFromStart(data, count);
		}

		public void SetBytes(byte[] data)
		{
			SetArray(data);
		}

		public void Assign(byte[] data)
		{
			SetArray(data);
		}

		public void CopyFrom(ByteBuffer2 other)
		{
			SetArray(other.ToArray());
		}

		public void SetByte(int index, byte value)
		{
			GetBuffer()[index] = value;
		}

		// Appending.

		public void Append(string text)
		{
			AppendString(text);
		}

		/// <summary>
		/// Appends the first count bytes of data.
		/// </summary>
		public void Append(byte[] data, int count)
		{
			AppendRange(data, 0, count);
		}

		public void AppendText(string text)
		{
			AppendString(text);
		}

		/// <summary>
		/// Appends the first count characters of text.
		/// </summary>
		public void AppendText(string text, int count)
		{
			AppendString(text.Substring(0, count));
		}

		public void AppendChar(char value)
		{
			AppendString(value.ToString());
		}

		public void AppendRepeated(int count, char value)
		{
			AppendString(new string(value, Math.Max(0, count)));
		}

		public void AppendNumber(long value)
		{
			AppendString(value.ToString(System.Globalization.CultureInfo.InvariantCulture));
		}

		public void AppendBytes(byte[] data)
		{
			Append(data);
		}

		public void AppendBytes(byte[] data, int count)
		{
			AppendRange(data, 0, count);
		}

		/// <summary>
		/// Appends the first count bytes of data as Base64 text.
		/// </summary>
		public void AppendBase64(byte[] data, int count)
		{
			AppendString(Convert.ToBase64String(data, 0, count));
		}

		/// <summary>
		/// Appends the text with every character other than letters, digits and -_.~ written as
		/// %XX of its UTF-8 bytes, as in a form-encoded value.
		/// </summary>
		public void AppendUrlEncoded(string text)
		{
			AppendString(Uri.EscapeDataString(text ?? ""));
		}

		/// <summary>
		/// Appends the bytes as hexadecimal pairs, 16 to a line.
		/// </summary>
		public void AppendHex(byte[] data)
		{
			StringBuilder hex = new StringBuilder();
			for (int index = 0; index < data.Length; index++)
			{
				hex.Append(data[index].ToString("X2"));
				hex.Append(index % 16 == 15 ? "\r\n" : " ");
			}
			AppendString(hex.ToString());
		}

		/// <summary>
		/// Appends the format with %s, %d and %x replaced by the arguments in turn and %% by %.
		/// </summary>
		public void AppendFormat(string format, object[] args)
		{
			StringBuilder text = new StringBuilder();
			int next = 0;
			for (int index = 0; index < format.Length; index++)
			{
				char current = format[index];
				if (current != '%' || index + 1 >= format.Length)
				{
					text.Append(current);
					continue;
				}
				char kind = format[++index];
				if (kind == '%')
				{
					text.Append('%');
				}
				else if (kind == 'x' && next < args.Length)
				{
					text.Append(string.Format("{0:x}", args[next++]));
				}
				else if ((kind == 's' || kind == 'd') && next < args.Length)
				{
					text.Append(Convert.ToString(args[next++], System.Globalization.CultureInfo.InvariantCulture));
				}
				else
				{
					text.Append('%').Append(kind);
				}
			}
			AppendString(text.ToString());
		}

		// Cutting.

		/// <summary>
		/// Keeps count bytes from start.
		/// </summary>
		public void KeepRange(int start, int count)
		{
			SetArray(GetRange(start, start + count));
		}

		public void RemoveHead(int count)
		{
			RemoveRange(0, count);
		}

		public void Remove(int count)
		{
			RemoveRange(0, count);
		}

		/// <summary>
		/// Cuts to length bytes, or pads with zero bytes up to it.
		/// </summary>
		public void SetLength(int length)
		{
			if (length < CountBytes())
			{
				RemoveFrom(length);
			}
			else
			{
				Append(new byte[length - CountBytes()]);
			}
		}

		// Text changes in place.

		public void Trim()
		{
			Text = Text.Trim();
		}

		public void ToUpper()
		{
			Text = Text.ToUpperInvariant();
		}

		public void ToLower()
		{
			Text = Text.ToLowerInvariant();
		}

		public void Replace(string oldText, string newText)
		{
			Text = Text.Replace(oldText, newText);
		}

		/// <summary>
		/// Drops one leading and one trailing quote character.
		/// </summary>
		public void Unquote(char quote)
		{
			string text = Text;
			if (text.Length >= 2 && text[0] == quote && text[text.Length - 1] == quote)
			{
				Text = text.Substring(1, text.Length - 2);
			}
		}

		/// <summary>
		/// Decodes the Base64 text into its bytes.
		/// </summary>
		public void DecodeBase64()
		{
			SetArray(Convert.FromBase64String(Text));
		}

		// Searching and comparing.

		public int IndexOf(string text)
		{
			return Text.IndexOf(text, StringComparison.Ordinal);
		}

		public int IndexOf(string text, int start)
		{
			return Text.IndexOf(text, start, StringComparison.Ordinal);
		}

		public int IndexOf(char value)
		{
			return Text.IndexOf(value);
		}

		public int LastIndexOf(char value)
		{
			return Text.LastIndexOf(value);
		}

		public bool Contains(string text)
		{
			return Text.IndexOf(text, StringComparison.Ordinal) >= 0;
		}

		public bool StartsWith(string text)
		{
			return Text.StartsWith(text, StringComparison.Ordinal);
		}

		public bool EndsWithIgnoreCase(string text)
		{
			return Text.EndsWith(text, StringComparison.OrdinalIgnoreCase);
		}

		public bool TextEquals(string text)
		{
			return string.Equals(Text, text, StringComparison.Ordinal);
		}

		public bool EqualsString(string text)
		{
			return string.Equals(Text, text, StringComparison.Ordinal);
		}

		public bool TextEqualsIgnoreCase(string text)
		{
			return string.Equals(Text, text, StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// True when the buffer holds exactly the first count bytes of data.
		/// </summary>
		public bool ContentEquals(byte[] data, int count)
		{
			if (data == null || count != CountBytes() || count > data.Length)
			{
				return false;
			}
			byte[] buffer = GetBuffer();
			for (int index = 0; index < count; index++)
			{
				if (buffer[index] != data[index])
				{
					return false;
				}
			}
			return true;
		}

		public bool Matches(byte[] data, int count)
		{
			return ContentEquals(data, count);
		}

		public bool ContentEquals(byte[] data)
		{
			return data != null && ContentEquals(data, data.Length);
		}
	}
}
