using MelmeTro.core.j2cs;

namespace DataAccess
{
	/// <summary>
	/// A script attribute's text with its [item.attribute|formatter(params)] parts (017's twin of
	/// 015's FormatString, over ValueResolver and FeedItemWriter): literal text and resolvers,
	/// read against a FeedContext. States: 1 text, 2 and 10 escapes, 8 item, 3 attribute,
	/// 7 formatter names, 5 parameters, 6 and 9 quoted parameters, 4 after a quote.
	/// </summary>
	internal sealed class PathTokenizer
	{
		private bool hasFormatters;
		private string source = "";
		private string plainText = "";
		private JavaVector parts = new JavaVector();
		private JavaVector parameters = new JavaVector();
		private ByteBuffer buffer;
		private ValueResolver resolver;
		private string formatterName = "";
		private int bracketDepth;
		private int parenDepth;
		private int parseState = 1;
		private int returnState = 1;
		private TreeNode node;

		public PathTokenizer(string text, TreeNode node)
		{
			this.node = node;
			buffer = new ByteBuffer(text.Length + 32);
			Parse(text);
			Finish();
		}

		private QueryException Malformed()
		{
			return new QueryException(TDS.Core.TDS_Token.DecodeCachedString(typeof(Community.CsharpSqlite.Sqlite3.Mem.union_ip), 0, 1094185339), source, node);
		}

		private PathTokenizer Part(string text)
		{
			return new PathTokenizer(text, node);
		}

		private void AddWriter(string name)
		{
			resolver.Entries.AddElement(new FeedItemWriter(name, parameters, source, node));
			formatterName = "";
			parameters = new JavaVector();
		}

		private void EndNode()
		{
			parts.AddElement(resolver);
			resolver = new ValueResolver();
			buffer.SetLength(0);
			parseState = 1;
		}

		private void Parse(string text)
		{
			source += text;
			for (int i = 0; i < text.Length; i++)
			{
				char c = text[i];
				string name;
				switch (c)
				{
					case '[':
						if (parseState == 1)
						{
							hasFormatters = true;
							if (buffer.Length > 0)
							{
								parts.AddElement(buffer.ToString());
							}
							resolver = new ValueResolver();
							buffer.SetLength(0);
							parseState = 8;
							continue;
						}
						if (parseState == 2 && returnState == 1)
						{
							buffer.Append(c);
							parseState = returnState;
							continue;
						}
						if (parseState == 3 || parseState == 8)
						{
							buffer.Append(c);
							bracketDepth++;
							continue;
						}
						if (parseState == 7)
						{
							throw Malformed();
						}
						break;
					case ']':
						if (parseState == 7)
						{
							name = buffer.ToString().Trim();
							if (name.Length > 0)
							{
								AddWriter(name);
							}
							EndNode();
							continue;
						}
						if (parseState == 3 || parseState == 8)
						{
							if (bracketDepth > 0)
							{
								bracketDepth--;
								buffer.Append(c);
								continue;
							}
							if (buffer.Length == 0)
							{
								throw Malformed();
							}
							resolver.Primary = Part(buffer.ToString().Trim());
							resolver.Entries.AddElement(new FeedItemWriter(node, source));
							EndNode();
							continue;
						}
						if (parseState == 2 && returnState == 1)
						{
							buffer.Append(c);
							parseState = returnState;
							continue;
						}
						break;
					case '\\':
						if (parseState == 1 || parseState == 6 || parseState == 9)
						{
							returnState = parseState;
							parseState = parseState == 1 ? 2 : 10;
							continue;
						}
						if (parseState == 2)
						{
							parseState = returnState;
							buffer.Append(c);
							continue;
						}
						break;
					case '|':
						if ((parseState == 3 || parseState == 8) && bracketDepth == 0)
						{
							if (buffer.Length == 0)
							{
								throw Malformed();
							}
							resolver.Primary = Part(buffer.ToString().Trim());
							buffer.SetLength(0);
							parseState = 7;
							continue;
						}
						if (parseState == 7)
						{
							name = buffer.ToString().Trim();
							if (name.Length > 0)
							{
								AddWriter(name);
							}
							buffer.SetLength(0);
							continue;
						}
						break;
					case '(':
						if (parseState == 7)
						{
							formatterName = buffer.ToString().Trim();
							buffer.SetLength(0);
							parseState = 5;
							continue;
						}
						if ((parseState == 3 || parseState == 8) && bracketDepth == 0)
						{
							if (buffer.Length == 0)
							{
								throw Malformed();
							}
							resolver.Mode = 1;
							resolver.Primary = Part(buffer.ToString().Trim());
							buffer.SetLength(0);
							formatterName = "FUNC";
							parseState = 5;
							continue;
						}
						if (parseState == 5)
						{
							buffer.Append(c);
							parenDepth++;
							continue;
						}
						break;
					case '.':
						if (parseState == 8 && bracketDepth == 0)
						{
							if (buffer.Length == 0 || resolver.Secondary != null)
							{
								throw Malformed();
							}
							resolver.Secondary = Part(buffer.ToString().Trim());
							buffer.SetLength(0);
							parseState = 3;
							continue;
						}
						break;
					case ',':
						if (parseState == 5)
						{
							if (parenDepth == 0)
							{
								parameters.AddElement(Part(buffer.ToString().Trim()));
								buffer.SetLength(0);
							}
							else
							{
								buffer.Append(c);
							}
							continue;
						}
						if (parseState == 4)
						{
							if (buffer.ToString().Trim().Length > 0)
							{
								throw Malformed();
							}
							buffer.SetLength(0);
							parseState = 5;
							continue;
						}
						break;
					case ')':
						if (parseState == 5)
						{
							if (parenDepth > 0)
							{
								parenDepth--;
								buffer.Append(c);
								continue;
							}
							name = buffer.ToString().Trim();
							if (name.Length > 0)
							{
								parameters.AddElement(Part(name));
							}
							AddWriter(formatterName);
							buffer.SetLength(0);
							parseState = 7;
							continue;
						}
						if (parseState == 4)
						{
							AddWriter(formatterName);
							if (buffer.ToString().Trim().Length > 0)
							{
								throw Malformed();
							}
							buffer.SetLength(0);
							parseState = 7;
							continue;
						}
						break;
					case '\'':
					case '"':
						if (parseState == 5)
						{
							if (parenDepth == 0)
							{
								buffer.SetLength(0);
								parseState = c == '\'' ? 6 : 9;
							}
							else
							{
								buffer.Append(c);
							}
							continue;
						}
						if (parseState == 10)
						{
							buffer.Append(c);
							parseState = returnState;
							continue;
						}
						if (parseState == (c == '\'' ? 6 : 9))
						{
							parameters.AddElement(Part(buffer.ToString()));
							buffer.SetLength(0);
							parseState = 4;
							continue;
						}
						break;
					case 'n':
					case 'r':
					case 't':
						if (parseState == 2)
						{
							buffer.Append(c == 'n' ? '\n' : c == 'r' ? '\r' : '\t');
							parseState = returnState;
							continue;
						}
						break;
				}
				if (parseState == 2 || parseState == 10)
				{
					buffer.Append('\\');
					buffer.Append(c);
					parseState = returnState;
				}
				else
				{
					buffer.Append(c);
				}
			}
		}

		private void Finish()
		{
			if (parseState == 2)
			{
				buffer.Append('\\');
				parseState = returnState;
			}
			if (parseState != 1)
			{
				throw Malformed();
			}
			if (!hasFormatters)
			{
				plainText = buffer.ToString();
			}
			if (buffer.Length > 0)
			{
				parts.AddElement(buffer.ToString());
			}
			buffer = null;
		}

		/// <summary>
		/// The text with each part resolved; only plain text can be read without a context. A
		/// text that is one part alone gives that part's value, null included.
		/// </summary>
		public string ReadSegment(FeedContext context)
		{
			if (!hasFormatters)
			{
				return plainText;
			}
			if (context == null)
			{
				throw Malformed();
			}
			string result = "";
			for (int i = 0; i < parts.Size(); i++)
			{
				object part = parts.Get(i);
				if (part is string)
				{
					result += (string)part;
					continue;
				}
				string value = ((ValueResolver)part).Resolve(context, node);
				if (parts.Size() == 1)
				{
					result = value;
				}
				else if (value != null)
				{
					result += value;
				}
			}
			return result;
		}

		public bool IsComplete()
		{
			return hasFormatters;
		}

		public override string ToString()
		{
			return source;
		}
	}
}
