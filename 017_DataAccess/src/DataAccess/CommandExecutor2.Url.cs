/*
 * Splits a URL into scheme, host, port, user, password and path, writing the parts it finds into
 * slot zero of caller-supplied arrays. When asked, it resolves a reference with no scheme against
 * the current path. The query is cut off first and re-appended to the path last, after optional
 * escaping through BuildEscapedText, which drives the inherited Options encoder. The remaining
 * members are small accessors over shared fields such as Buffer, ContentBuffer and isComplete.
 */
namespace DataAccess
{
	internal sealed partial class CommandExecutor2 : TransferChannel
	{
		/// <summary>
		/// The arrays act as out slots, and only index zero is read or written. When
		/// resolveRelative is set and no scheme separator is found, path[0] must already hold the
		/// base path, because the relative branch walks it back to its last '/'.
		/// </summary>
		private void SplitSegments(string url, string[] scheme, string[] host, string[] path, string[] user, string[] password, int[] port, bool resolveRelative)
		{
			string query = ResponseParser.DecodeStringAlternate(3, 333513041, 'â');
			string bracketed = null;

			// A first marker signals a bracketed host. The span is cut out only when the trimmed
			// text before the marker is empty or matches a fixed string.
			int index = IndexEncoder.IndexOfSequence<string, string>(url, MelmeTro.Formatters.toitalic.Ⴃ(991545759, '8', 5), 903, 920);
			if (index > -1)
			{
				string prefix = EvdeFen.Functions.UPPER.TrimText<string>(MelmeTro.core.j2cs.Converter.GetSubstring(url, 0, index), 172, 236);
				bool keepAsIs = !StringMatcher3.Matches<string, string>(prefix, MelmeTro.core.MIMEPart.Ⴃ(null, 0, 'i', 278958139), 'Ž', 'Ĝ')
					&& execmodel.ExistsExecutor.ParseOrLength<string>(prefix, 'ͭ', '͙') != 0;
				if (!keepAsIs)
				{
					int end = FormulaAliasRewriter.IndexOfFrom<string, string>(url, StringResolver.DecodeString(11L, null, 994157577, 4), index, 156, 225);
					bracketed = MelmeTro.core.j2cs.Converter.GetSubstring(url, index, end + 1);
					// The span is removed from url so that later separator searches cannot match
					// characters inside it; end + 1 keeps the closing character inside the span.
					url = QueryPreparationStatement.ConcatenateValues<string, string>(MelmeTro.core.j2cs.Converter.GetSubstring(url, 0, index), MelmeTro.core.j2cs.Converter.GetSubstring(url, end + 1), 853, 835);
				}
			}

			// Everything after the query separator is held aside, without the separator, and is
			// re-attached at the end.
			index = IndexEncoder.IndexOfSequence<string, string>(url, ReturnValueCommand.DecodeTableEntry(1079453053, 26, 6, 0L), 703, 672);
			if (index > -1)
			{
				query = MelmeTro.core.j2cs.Converter.GetSubstring(url, index + 1);
				url = MelmeTro.core.j2cs.Converter.GetSubstring(url, 0, index);
			}

			index = IndexEncoder.IndexOfSequence<string, string>(url, MelmeTro.core.MIMEPart.Ⴃ(null, 1, '¸', 278958138), 375, 360);
			if (index > -1)
			{
				string schemeName = MelmeTro.core.j2cs.Converter.GetSubstring(url, 0, index);
				scheme[0] = schemeName;
				// The port becomes 80 or 443 when the scheme equals, ignoring case, one of two
				// instance strings; otherwise the caller's value stays.
				if (MelmeTro.core.j2cs.Converter.GetEqualsIgnoreCase(schemeName, this.Comment))
				{
					port[0] = 80;
				}
				else if (MelmeTro.core.j2cs.Converter.GetEqualsIgnoreCase(schemeName, this.ColumnName))
				{
					port[0] = 443;
				}
				// The cut skips three characters past the match, and the path is reset to a fixed
				// string.
				url = MelmeTro.core.j2cs.Converter.GetSubstring(url, index + 3);
				path[0] = ResponseParser.DecodeStringAlternate(3, 333513041, '\r');
			}

			// Absolute parsing runs when a scheme was found or when resolution is off. It peels
			// parts from the right end in this order: path, then port, then host, then
			// credentials.
			if (index >= 0 || !resolveRelative)
			{
				index = IndexEncoder.IndexOfSequence<string, string>(url, ResponseParser.DecodeStringAlternate(5, 333515557, '¾'), 861, 834);
				if (index > -1)
				{
					path[0] = MelmeTro.core.j2cs.Converter.GetSubstring(url, index);
					url = MelmeTro.core.j2cs.Converter.GetSubstring(url, 0, index);
				}

				index = IndexEncoder.IndexOfSequence<string, string>(url, ResponseParser.DecodeStringFromTable(5, 851956691, '®'), 598, 585);
				// If a second marker follows the first match, the port search moves on to the next
				// separator after it.
				if (index > -1 && FormulaAliasRewriter.IndexOfFrom<string, string>(url, nsoftware.IPWorks.ECertMgr.Ⴍ(10, 0, 675265718), index, 1017, 900) > -1)
				{
					index = FormulaAliasRewriter.IndexOfFrom<string, string>(url, ResponseParser.DecodeStringFromTable(0, 851956694, 'ö'), index + 1, 524, 625);
				}
				if (index > -1)
				{
					port[0] = execmodel.ExistsExecutor.ParseOrLength<string>(EvdeFen.Functions.UPPER.TrimText<string>(MelmeTro.core.j2cs.Converter.GetSubstring(url, index + 1), 530, 594), 'ϴ', 'ρ');
					url = MelmeTro.core.j2cs.Converter.GetSubstring(url, 0, index);
				}

				host[0] = url;
				// When a credentials marker is present, the host is the text after it, and the
				// text before it splits into a user and an optional password.
				index = IndexEncoder.IndexOfSequence<string, string>(url, nsoftware.IPWorks.ECertMgr.Ⴍ(8, 6, 675265712), 791, 776);
				if (index > -1)
				{
					host[0] = MelmeTro.core.j2cs.Converter.GetSubstring(url, index + 1);
					url = MelmeTro.core.j2cs.Converter.GetSubstring(url, 0, index);
					index = IndexEncoder.IndexOfSequence<string, string>(url, ResponseParser.DecodeStringFromTable(6, 851956688, '8'), 242, 237);
					if (index > -1)
					{
						password[0] = MelmeTro.core.j2cs.Converter.GetSubstring(url, index + 1);
						url = MelmeTro.core.j2cs.Converter.GetSubstring(url, 0, index);
					}
					user[0] = url;
				}
			}
			else if (EvdeFen.Sql.SqlMergeUpdateSpec.CharAt<string>(url, 0, '̢', 844) == '/')
			{
				path[0] = url;
			}
			else
			{
				// A leading "./" is dropped, and the base path is then cut back to just after its
				// last '/'. For example, with base "/a/b.txt" the loop stops with length 3. A base
				// with no '/' uses a fixed prefix instead.
				if (EvdeFen.Sql.SqlMergeUpdateSpec.CharAt<string>(url, 0, 'ɱ', 543) == '.'
					&& EvdeFen.Sql.SqlMergeUpdateSpec.CharAt<string>(url, 1, 'ʡ', 719) == '/')
				{
					url = MelmeTro.core.j2cs.Converter.GetSubstring(url, 2);
				}
				int length = execmodel.ExistsExecutor.ParseOrLength<string>(path[0], '̷', '̃');
				while (length > 0 && EvdeFen.Sql.SqlMergeUpdateSpec.CharAt<string>(path[0], length - 1, 'ű', 287) != '/')
				{
					length--;
				}
				if (length == 0)
				{
					path[0] = QueryPreparationStatement.ConcatenateValues<string, string>(ResponseParser.DecodeStringAlternate(0, 333515552, 'ë'), url, 170, 188);
				}
				else
				{
					path[0] = QueryPreparationStatement.ConcatenateValues<string, string>(QueryFormatter.ExtractSegment<string>(path[0], 0, length, 638, 583), url, 1023, 1001);
				}
			}

			// A bracketed host overrides any host found afterwards.
			if (bracketed != null)
			{
				host[0] = bracketed;
				this.SetTransportOption(true);
			}

			// The escape flag comes from isBusy during relative resolution and from an options
			// field otherwise. An empty path gets a fixed default before escaping.
			bool escapePath = resolveRelative ? this.isBusy : this.options.Ⴍ;
			if (execmodel.ExistsExecutor.ParseOrLength<string>(path[0], 'Ϻ', 'ώ') == 0)
			{
				path[0] = ResponseParser.DecodeStringAlternate(8, 333515560, '\u0083');
			}
			if (escapePath && path[0].Length > 0)
			{
				path[0] = this.BuildEscapedText(path[0], false);
			}
			if (this.isReady)
			{
				query = this.BuildEscapedText(query, true);
			}
			// The separator and query are added only when the query is non-empty.
			if (query.Length > 0)
			{
				path[0] = path[0] + ReturnValueCommand.DecodeTableEntry(1079453053, 25, 6, 1L) + query;
			}
		}

		/// <summary>
		/// Options is shared, so each call reconfigures it. '/' is flagged when b is false and '='
		/// when b is true, and the flags are set before the UTF-8 bytes of a are fed in.
		/// </summary>
		protected internal string BuildEscapedText(string a, bool b)
		{
			base.Options.ႠႠ('/', !b);
			base.Options.ႠႠ('=', b);
			base.Options.ႠႭ(ByteConverter.EncodeUtf8Bytes(a));
			base.Options.ႣႠ();
			return (string)ByteConverter.ႠႣ(base.Options.ႣႣ());
		}

		public string GetPassphrase()
		{
			return (string)this.options.but;
		}

		public byte[] IsStateActive()
		{
			return Buffer as byte[];
		}

		public void SetPayloadBytes(byte[] a)
		{
			Buffer = ByteConverter.CopyBytes(a);
		}

		public string GetServerCertificate()
		{
			return base.ServerBanner;
		}

		/// <summary>
		/// True installs an empty ByteBuffer2 and false drops it, after which GetSnapshot returns a
		/// fixed string.
		/// </summary>
		public void ResetBuffer(bool a)
		{
			if (a)
			{
				ContentBuffer = new ByteBuffer2();
			}
			else
			{
				ContentBuffer = null;
			}
		}

		public string GetSnapshot()
		{
			if (ContentBuffer != null)
			{
				return (string)ByteConverter.ႠႣ(ContentBuffer.ToArray());
			}
			return ResponseParser.DecodeStringAlternate(6, 333513044, '\u008F');
		}

		public bool GetBytes2()
		{
			return isComplete;
		}

		public void SetComplete(bool a)
		{
			isComplete = a;
		}

		public bool IsStrictMode()
		{
			return IsReadOnly;
		}

		public void SetStrictMode(bool a)
		{
			IsReadOnly = a;
		}

		public string ReadRawText()
		{
			// ApplyOption(false) runs before TableName is read.
			this.ApplyOption(false);
			return TableName;
		}

		private string BuildRepeatMarker(string a)
		{
			// Emits one 'x' per character of a, so "abc" gives "xxx".
			MelmeTro.core.j2cs.ByteBuffer buffer = new MelmeTro.core.j2cs.ByteBuffer();
			for (int i = 0; i < execmodel.ExistsExecutor.ParseOrLength<string>(a, 'Ȫ', 'Ȟ'); i++)
			{
				buffer.Append('x');
			}
			return ObjectHelper.ToText<object>(buffer, 108, '[') as string;
		}
	}
}
