namespace App.Messaging
{
	// HttpHeaders is a set representing HTTP packet headers.
	// The class can be populated from the header text using the Parse method.
	// Iteration over a collection is done by getting the size, and then using
	// the get(i) method.  This if very effecient.
	internal sealed class HeaderParser2
	{
		private string text = "";
		private ObjectList3 headerList = new ObjectList3();

		private static bool IsFoldingWhitespace(char ch)
		{
			return ch == ' ' || ch == '\t';
		}

		internal HeaderParser2()
		{
		}

		internal HeaderParser2(string entireHeaders)
		{
			this.SetText(entireHeaders);
			this.Parse();
		}

		public void SetText(string rawHeaders)
		{
			text = rawHeaders;
		}

		public int HeaderCount()
		{
			return headerList.Size();
		}

		public string GetHeaderName(int idx)
		{
			return ((HeaderEntry2)headerList.Get(idx)).GetName();
		}

		public string GetHeaderValue(int idx)
		{
			return ((HeaderEntry2)headerList.Get(idx)).GetValue();
		}

		public void Parse()
		{
			ParseInto(headerList, text);
		}

		// Tolerant search for the end of the header name.
		// Finds :
		internal static string ParseName(string qentireHeader)
		{
			// Lines starting with a space or tab are continuation lines and have no name.
			if (qentireHeader == null || qentireHeader.Length == 0 || IsFoldingWhitespace(qentireHeader[0]))
			{
				return "";
			}
			int end = qentireHeader.IndexOf(':');
			if (end == -1)
			{
				// With no colon the whole line is treated as the name.
				end = qentireHeader.Length;
			}

			return StringHelper.Substring(qentireHeader, 0, end);
		}

		// We need to tolerate the form like: "Content-Type : text/html".
		// This had caused problems retrieving emails from certain mail servers.
		internal static string ParseValue(string qentireHeader)
		{
			// Continuation lines return their whole text as value.
			if (qentireHeader == null || qentireHeader.Length == 0 || IsFoldingWhitespace(qentireHeader[0]))
			{
				return StringHelper.Substring(qentireHeader, 0);
			}
			//	First check whether this is the format headername : value
			int idx = qentireHeader.IndexOf(": ");
			if (idx != -1)
			{
				return StringHelper.Substring(qentireHeader, idx + 2);
			}
			else
			{
				idx = qentireHeader.IndexOf(':');
				if (idx != -1)
				{
					//	The + 1 is to account for searching for just the
					//	colon
					return StringHelper.Substring(qentireHeader, idx + 1);
				}
			}
			// No colon means no value.
			return "";
		}

		// Given entire headers as a big string, parse it into individual header names and
		// values.
		public static void ParseInto(ObjectList3 targetVector, string rawheaders)
		{
			ParseHeadersInto(targetVector, rawheaders, null);
		}

		public static void ParseHeadersInto(ObjectList3 targetVector, string rawheaders, string[] err)
		{
			// The target is emptied first, even when the input is null or empty.
			targetVector.Clear();
			if (rawheaders == null || rawheaders.Length == 0)
			{
				return;
			}
			int pos = 0;
			while (pos < rawheaders.Length)
			{
				// get complete header, merged from multiple lines
				string h = "";
				while (pos < rawheaders.Length)
				{
					int lb = rawheaders.IndexOf("\r\n", pos);
					if (lb == -1)
					{
						int st = pos;
						pos = rawheaders.Length;
						h += StringHelper.Substring(rawheaders, st);
						break;
					}

					// get contiguous strin
					h += StringHelper.Substring(rawheaders, pos, lb);

					// see if next line is folding part of previous header.
					pos = lb + 2;
					// A line break followed by a space or tab continues the header; the line break
					// is kept inside the joined text.
					if (pos == rawheaders.Length || !IsFoldingWhitespace(rawheaders[pos]))
					{
						// not folding
						break;
					}
					h += "\r\n";
				}
				if (h.Length != 0)
				{

					// headers will have the form name : value.
					// HttpHeaders must find name and value.
					// No one seems to specify spaces before the colon in the HTTP protocol,
					//    but we found a web site that have headers that do have spaces.
					//    So we must tolerate spaces.
					int idx = 0;
					bool bInsideQuote = false;

					// caution: header names can have colons inside quotes.
					for (; idx < h.Length; idx++)
					{
						char ch = h[idx];
						if (ch == '"')
						{
							bInsideQuote = !bInsideQuote;
						}
						if (ch == ':' && !bInsideQuote)
						{
							break;
						}
					}
					// A line with no colon is skipped; the message goes to err[0] only when an
					// array is given.
					if (idx >= h.Length)
					{
						if (err != null)
						{
							err[0] = "Invalid header line '" + h + "'.";
						}
					}
					else
					{
						string name = StringHelper.Substring(h, 0, idx++).Trim();
						// skip over the spaces at the start of the value
						while (idx < h.Length && IsFoldingWhitespace(h[idx]))
						{
							idx++;
						}
						string value = StringHelper.Substring(h, idx).Trim();

						// An empty name, as in ":value", passes the value to the last header
						// already in the list; with an empty list it is kept as a header with
						// an empty name.
						if (name.Length == 0 && targetVector.Size() > 0)
						{
							((HeaderEntry2) targetVector.GetLast()).AppendValue(value);
						}
						else
						{
							targetVector.Append(new HeaderEntry2(name, value));
						}
					}
				}
			}
		}

		public static string Serialize(ObjectList3 headers)
		{
			// returns entire headers as a single string, formatted to suit HTTP packet.
			string r = "";
			for (int i = 0; i < headers.Size(); i++)
			{
				HeaderEntry2 header = (HeaderEntry2) headers.Get(i);
				if (header.GetName().Length > 0)
				{
					// Headers with an empty name are written as value only, without a colon.
					r = r + header.GetName() + ":";
				}
				r = r + " " + header.GetValue() + "\r\n";
			}
			return r;
		}

		public static bool ContainsHeader(ObjectList3 headers, string HeaderName)
		{
			// Check if a header exists
			for (int i = 0; i < headers.Size(); i++)
			{
				if (((HeaderEntry2) headers.Get(i)).HasName(HeaderName))
				{
					return true;
				}
			}
			return false;
		}

		public static HeaderEntry2 FindHeader(ObjectList3 headers, string HeaderName)
		{
			// Find a header from a collection of headers
			if (headers == null)
			{
				return null;
			}
			for (int i = 0; i < headers.Size(); i++)
			{
				HeaderEntry2 aHeader = (HeaderEntry2) headers.Get(i);
				if (aHeader.HasName(HeaderName))
				{
					return aHeader;
				}
			}

			// not found
			return null;
		}

		public static string FindHeaderValue(ObjectList3 headers, string HeaderName)
		{
			// Find a header value from a collection of headers
			HeaderEntry2 aHeader = FindHeader(headers, HeaderName);
			if (aHeader != null)
			{
				return aHeader.GetValue();
			}
			return "";
		}

		public static string UnfoldHeaderLines(string qentireHeader)
		{
			// Given an entire header, combines multiple lines into a single line
			string r = "";
			int pos = 0;
			// Throws on null input.
			while (pos < qentireHeader.Length)
			{
				int lb = qentireHeader.IndexOf("\r\n", pos);
				if (lb < 0)
				{
					r += StringHelper.Substring(qentireHeader, pos);
					pos = qentireHeader.Length;
				}
				else
				{
					// get contiguous string
					r += StringHelper.Substring(qentireHeader, pos, lb);

					// see if next line is folding part of previous header.
					pos = lb + 2;
					// A break followed by a space or tab is removed with the next line joined on;
					// a break at the very end is dropped.
					if (pos < qentireHeader.Length && !IsFoldingWhitespace(qentireHeader[pos]))
					{
						// not folding
						r += "\r\n";
					}
				}
			}
			return r;
		}
	}
}
