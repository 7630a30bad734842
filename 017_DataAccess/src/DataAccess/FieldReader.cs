/*
 * Splits a path string into field tokens and hands them out one at a time. Load parses the text
 * and rewinds the cursor, then HasNext and ReadNext walk the tokens in order. Before any Load,
 * HasNext is false and ReadNext returns null.
 */
using System.Collections;
using MelmeTro.core.j2cs;

namespace DataAccess
{
	internal sealed class FieldReader
	{
		private JavaVector items;
		private int position;

		public void Load(string text)
		{
			ArrayList fields = ParseFields(text);
			items = fields as JavaVector;
			position = 0;
		}

		public string ReadNext()
		{
			string value = null;
			if (items != null && HasNext())
			{
				// The post-increment moves the cursor only when a token is returned.
				value = (string)items.Get(position++);
			}
			return value;
		}

		public bool HasNext()
		{
			if (items == null)
			{
				return false;
			}
			return position < items.Size();
		}

		private static JavaVector ParseFields(string text)
		{
			JavaVector fields = new JavaVector();
			int start = 0;
			int length = text.Length;
			// A start value that is neither a dot nor a quote keeps the first character from being
			// read as following one.
			char previous = '0';
			if (length > 0)
			{
				for (int index = 0; index < length; index++)
				{
					char current = text[index];
					if (current == '.')
					{
						// Two dots in a row add the token from ResponseParser in place of an empty
						// field.
						if (previous == '.')
						{
							fields.Add(ResponseParser.DecodeStringFromTable(2, 851954059, 'M'));
						}
						else if (index - start > 0)
						{
							fields.Add(ByteConverter.SubstringRange(text, start, index));
						}
						start = index + 1;
					}
					else if (current == '[')
					{
						if (index - start > 0)
						{
							fields.Add(ByteConverter.SubstringRange(text, start, index));
						}
						// start stays on the bracket, so the bracketed segment keeps it.
						start = index;
					}
					else if (current == ']')
					{
						// A quote before the bracket marks a quoted key. The range skips the
						// bracket and opening quote (start + 2) and the closing quote (index - 1).
						if (previous == '\'')
						{
							fields.Add(ByteConverter.SubstringRange(text, start + 2, index - 1));
						}
						else
						{
							fields.Add(ByteConverter.SubstringRange(text, start, index + 1));
						}
						start = index + 1;
					}
					previous = current;
				}
				// Any text after the last separator becomes the final field.
				if (start < length)
				{
					fields.Add(ByteConverter.TrimToLength(text, start));
				}
			}
			return fields;
		}

		public FieldReader()
		{
			items = null;
			position = 0;
		}
	}
}
