/*
 * Four private routines each read all of Source and write a transformed form to Target, calling
 * ReleaseBuffer after every chunk read. One replaces entity references with the characters they
 * name. Another writes markup-sensitive and non-ASCII characters as escaped text. The last two
 * convert bytes between two encodings: one collects the whole input first, and the other converts
 * each chunk as it arrives.
 */
using System;
using System.Globalization;
using System.Text;
using App.Messaging;

namespace DataAccess
{
	internal sealed partial class ArchiveReader2 : ConnectionHandler2
	{
		/// <summary>
		/// Source is read until Read returns -1, and the collected bytes are decoded into one
		/// string. A single pass then copies plain characters, starts collecting an entity name at
		/// '&amp;', and looks the name up at ';'. Neither '&amp;' nor ';' is copied; only the
		/// mapped character is.
		/// </summary>
		private void EscapeMarkup()
		{
			ByteBuffer7 data = new ByteBuffer7();
			byte[] chunk = new byte[1000];
			int count;
			while ((count = Source.Read(chunk)) != -1)
			{
				ReleaseBuffer();
				data.InsertBytes(chunk, 0, count);
			}
			string text = StringDecoder.DecodeAll(data.ToArray());
			TextBuffer output = new TextBuffer();
			TextBuffer entity = new TextBuffer();
			// While inEntity is true, an '&' has been seen with no closing ';' yet, and entity
			// holds the characters between them.
			bool inEntity = false;
			for (int index = 0; index < text.Length; index++)
			{
				char c = text[index];
				if (!inEntity)
				{
					if (c == '&')
					{
						inEntity = true;
					}
					else
					{
						output.Append(c);
					}
					continue;
				}
				if (c != ';')
				{
					entity.Append(c);
					continue;
				}
				string name = entity.ToText();
				if (name.StartsWith(ReturnValueCommand.DecodeTableEntry(1079453610, 28, 8, 2L), StringComparison.Ordinal))
				{
					// The entity text after its first character is parsed as a decimal number, or as
					// a hexadecimal number when it starts with 'x'; another non-numeric remainder
					// makes int.Parse throw FormatException.
					string digits = StringDecoder.SubstringFrom(name, 1);
					int codePoint = digits.StartsWith("x", StringComparison.OrdinalIgnoreCase) ? int.Parse(digits.Substring(1), NumberStyles.HexNumber) : int.Parse(digits);
					output.Append(ToText(codePoint));
				}
				else if (StringDecoder.EqualsIgnoreCase(name, StringResolver.DecodeString(6L, null, 994162526, 5)))
				{
					output.Append('<');
				}
				else if (StringDecoder.EqualsIgnoreCase(name, ResponseParser.DecodeStringAlternate(6, 333519576, 'Æ')))
				{
					output.Append('>');
				}
				else if (StringDecoder.EqualsIgnoreCase(name, MelmeTro.core.ConnectionOption.DecodeString(10, 1116021926, 0)))
				{
					output.Append('\'');
				}
				else if (StringDecoder.EqualsIgnoreCase(name, MelmeTro.core.MIMEPart.Ⴃ(null, 0, 'Ã', 278968284)))
				{
					output.Append('"');
				}
				else if (StringDecoder.EqualsIgnoreCase(name, ResponseParser.DecodeStringFromTable(5, 851953668, 'é')))
				{
					output.Append('&');
				}
				else if (StringDecoder.EqualsIgnoreCase(name, ResponseParser.DecodeStringAlternate(6, 333519576, '3')))
				{
					output.Append('>');
				}
				// Both the flag and the name buffer are reset after every ';', so the next '&'
				// starts a fresh name.
				inEntity = false;
				entity.Truncate(0);
			}
			if (entity.GetLength() > 0)
			{
				output.Append(entity.ToText());
			}
			// The rebuilt text is written to Target as UTF-8.
			Target.Write(StringUtil.GetUtf8Bytes(output.ToText()));
		}

		/// <summary>
		/// The whole input is decoded to a string before any character is examined. Five ASCII
		/// characters are replaced with fixed strings, and all other ASCII characters are copied
		/// unchanged.
		/// </summary>
		private void WriteEscapedChars()
		{
			ByteBuffer7 data = new ByteBuffer7();
			byte[] chunk = new byte[1000];
			int count;
			while ((count = Source.Read(chunk)) != -1)
			{
				ReleaseBuffer();
				data.InsertBytes(chunk, 0, count);
			}
			string text = StringUtil.GetString(data.ToArray());
			// When the decoded string is null, nothing is written to Target.
			if (text == null)
			{
				return;
			}
			// The input length is used as the starting capacity, since escaping never shortens the
			// text.
			TextBuffer output = new TextBuffer(text.Length);
			for (int index = 0; index < text.Length; index++)
			{
				char c = text[index];
				if (c <= 127)
				{
					switch (c)
					{
					case '"':
						output.Append(ResponseParser.DecodeStringAlternate(1, 333519781, '£'));
						break;
					case '&':
						output.Append(ReturnValueCommand.DecodeTableEntry(1079458712, 18, 8, 12L));
						break;
					case '\'':
						output.Append(MelmeTro.Formatters.toitalic.Ⴃ(991553622, '\u0006', 4));
						break;
					case '<':
						output.Append(nsoftware.IPWorks.ECertMgr.Ⴍ(14, 8, 675263367));
						break;
					case '>':
						output.Append(DaemonDataSourceFactory.ResolveName('\u008D', 6, 1485130347, typeof(MelmeTro.core.SqlTokenizerImpl)));
						break;
					default:
						output.Append(c);
						break;
					}
					continue;
				}
				// Characters 128 to 255, and any non-ASCII character in the last position, are
				// written as a string built from their numeric value. For example, 'é' contributes
				// 233.
				if (c < 256 || index >= text.Length - 1)
				{
					output.Append(SqlExpression2.JoinStrings<object, object, object>(ReturnValueCommand.DecodeTableEntry(1079458714, 7, 2, 6L), (int)c, ReturnValueCommand.DecodeTableEntry(1079453879, 19, 6, 10L), 666, 653));
					continue;
				}
				// The next character is read only after the check above has ruled out the last
				// position. When IsSurrogateSequence accepts the pair, the value from CompareChars
				// is formatted and index++ skips the second half.
				char low = text[index + 1];
				if (SessionHandler3.IsSurrogateSequence(c, low, 265, 'Ă'))
				{
					output.Append(SqlExpression2.JoinStrings<object, object, object>(ReturnValueCommand.DecodeTableEntry(1079458712, 15, 0, 11L), CompareChars(c, low), ReturnValueCommand.DecodeTableEntry(1079453874, 16, 3, 4L), 228, 243));
					index++;
				}
				else
				{
					// A character that does not form an accepted pair is formatted from its own
					// value.
					output.Append(SqlExpression2.JoinStrings<object, object, object>(ReturnValueCommand.DecodeTableEntry(1079458714, 6, 2, 3L), (int)c, ReturnValueCommand.DecodeTableEntry(1079453872, 8, 1, 5L), 621, 634));
				}
			}
			Target.Write(StringDecoder.GetBytes(output.ToText()));
		}

		/// <summary>
		/// Passes the two characters to ConvertToCodePoint and returns its int result, which
		/// WriteEscapedChars formats for an accepted pair.
		/// </summary>
		private static int CompareChars(char high, char low)
		{
			return MelmeTro.core.JarProfileManager.ProfileData.ConvertToCodePoint(high, low, 99, 79);
		}

		/// <summary>
		/// Because of the 'as' cast, the result is null if the conversion does not return a string.
		/// </summary>
		private static string ToText(int codePoint)
		{
			return TextDecodingFilter.ConvertFromCodePoint(codePoint, 'ú', 201) as string;
		}

		/// <summary>
		/// All input is buffered before the conversion, so the encoding conversion sees the
		/// complete byte sequence at once. Empty input writes nothing to Target.
		/// </summary>
		private void CopyDecodedText()
		{
			byte[] chunk = new byte[2048];
			int count;
			// This loop stops when Read returns 0 or less, unlike the -1 test above; the whole input
			// is collected before converting, so a multi-byte character is never split across chunks.
			ByteBuffer7 data = new ByteBuffer7();
			while ((count = Source.Read(chunk, 0, chunk.Length)) > 0)
			{
				ReleaseBuffer();
				data.InsertBytes(chunk, 0, count);
			}
			byte[] all = data.ToArray();
			if (all.Length > 0)
			{
				byte[] converted = (byte[])ByteBuffer7.ConvertEncoding<Encoding, Encoding>(PacketCipher.GetEncoding(980, 930), StringDecoder.GetHeaderSeparator(), all, 0, all.Length, 580, 594);
				Target.Write(converted, 0, converted.Length);
			}
		}

		/// <summary>
		/// Each chunk is converted and written as soon as it is read, using the encoding pair in
		/// the opposite order to CopyDecodedText.
		/// </summary>
		private void CopyEncodedText()
		{
			byte[] chunk = new byte[2048];
			int count;
			while ((count = Source.Read(chunk, 0, chunk.Length)) > 0)
			{
				ReleaseBuffer();
				byte[] converted = (byte[])ByteBuffer7.ConvertEncoding<Encoding, Encoding>(StringDecoder.GetHeaderSeparator(), PacketCipher.GetEncoding(698, 716), chunk, 0, count, 724, 706);
				Target.Write(converted, 0, converted.Length);
			}
		}
	}
}
