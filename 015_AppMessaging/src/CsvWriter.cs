/*
 * Writes pushed records as comma- or tab-separated text to the response stream. End reads the
 * response settings: delimiter, download file name, rss exclusion and column names. The first
 * Handle call fixes the column list and writes the header from that record. Each Handle call then
 * writes one row in the same column order and flushes at once, with CRLF before every row after
 * the first. Apply writes an error as a two-cell row.
 */
using System;

namespace App.Messaging
{
	internal sealed class CsvWriter : FeedWriter
	{
		/// <summary>
		/// Candidate names come from the space-separated _directquerycolumns field when it is set,
		/// and otherwise from the record's attributes, sorted. Names that do not parse as mirorel
		/// names are left out, and rss names are left out only when ex_non_rss is set.
		/// </summary>
		private string BuildHeader(DataRecord session)
		{
			TextBuilder builder = new TextBuilder();
			bool flag = !StringUtil.IsNullOrEmpty(session.Get("_directquerycolumns"));
			if (flag)
			{
				this.columnNames = new ObjectList3(StringUtil.ToItemList2(StringUtil.Split(session.Get("_directquerycolumns"), " ")));
			}
			else
			{
				this.columnNames = session.ListAttrs(null, false);
			}
			bool flag2 = this.columnNames.Size() > 0;
			if (flag2)
			{
				this.columnNames.Sort();
			}
			bool flag3 = true;
			for (int i = 0; i < this.columnNames.Size(); i++)
			{
				string text = (string)this.columnNames.Get(i);
				ConnectionOptions option = MirorelHelpers.ParseMirorelName(text);
				bool flag4 = option != null;
				if (flag4)
				{
					bool flag5 = option.Token == null || !option.Token.Equals("rss") || !this.excludeNonRss;
					if (flag5)
					{
						this.columns.Add(text);
						bool flag6 = !flag3;
						if (flag6)
						{
							builder.Append(this.delimiter);
						}
						else
						{
							flag3 = false;
						}
						string text2 = text;
						bool flag7 = !this.UseRawNames;
						if (flag7)
						{
							text2 = StringUtil.DefaultIfEmpty(this.GetMappedName(option.Scheme), text2);
						}
						// i is the index among all sorted names, so this applies only when the
						// very first name is kept. "ID" becomes "id" and "ID_KEY" becomes
						// "id_key".
						bool flag8 = i == 0;
						if (flag8)
						{
							bool flag9 = text2.Equals("ID") || text2.StartsWith("ID_");
							if (flag9)
							{
								text2 = text2.ToLower();
							}
						}
						builder.Append(this.Quote(text2));
					}
				}
			}
			builder.Append(this.lineBreak);
			return builder.ToString();
		}

		private string BuildRow(DataRecord session)
		{
			TextBuilder builder = new TextBuilder();
			for (int i = 0; i < this.columns.Size(); i++)
			{
				bool flag = i != 0;
				if (flag)
				{
					builder.Append(this.delimiter);
				}
				string field = (string)this.columns.Get(i);
				string s = this.FormatField(session, field);
				builder.Append(s);
			}
			return builder.ToString();
		}

		/// <summary>
		/// A value is reformatted by its EDM type only when both the type and the value are
		/// non-empty.
		/// </summary>
		private string FormatField(DataRecord session, string field)
		{
			string colHdr = this.ResolveEdmType(field);
			string text = this.JoinValues(session.GetAttrValues(field, true));
			bool flag = !MirorelHelpers.IsEmpty(colHdr) && !MirorelHelpers.IsEmpty(text);
			if (flag)
			{
				text = FeedWriter.FormatValueDefault(text, colHdr, ProtocolVersion);
			}
			return this.Quote(text);
		}

		/// <summary>
		/// Quotes the value only when it contains the delimiter or a double quote, doubles each
		/// quote, and always drops CR and LF. With ',' as delimiter, the text a,"b" becomes
		/// "a,""b""".
		/// </summary>
		private string Quote(string s)
		{
			string text = "";
			bool flag = false;
			bool flag2 = false;
			bool flag3 = s.IndexOf(this.delimiter) != -1;
			if (flag3)
			{
				flag = true;
			}
			bool flag4 = s.IndexOf('"') != -1;
			if (flag4)
			{
				flag2 = true;
			}
			bool flag5 = flag || flag2;
			if (flag5)
			{
				text += "\"";
			}
			for (int i = 0; i < s.Length; i++)
			{
				char c = s[i];
				bool flag6 = c == '"';
				if (flag6)
				{
					text += "\"\"";
				}
				else
				{
					bool flag7 = c == '\r';
					if (!flag7)
					{
						bool flag8 = c == '\n';
						if (!flag8)
						{
							text += c;
						}
					}
				}
			}
			bool flag9 = flag || flag2;
			if (flag9)
			{
				text += "\"";
			}
			return text;
		}

		/// <summary>
		/// columns stays null until the first record, which is why the header is built only once.
		/// </summary>
		public override void Handle(RequestContext context, DataRecord session)
		{
			bool flag = this.writtenRows != 0;
			if (flag)
			{
				this.buffer.Append(this.lineBreak);
			}
			bool flag2 = this.columns == null;
			if (flag2)
			{
				this.columns = new ObjectList3();
				this.buffer.Append(this.BuildHeader(session));
			}
			this.buffer.Append(this.BuildRow(session));
			this.writtenRows++;
			this.FlushOutput(context);
		}

		public override void Begin(RequestContext context)
		{
		}

		protected internal override void FlushOutput(RequestContext context)
		{
			try
			{
				byte[] bytes = StringUtilities.GetUtf8Bytes(this.buffer.ToString());
				bool flag = context.OutputStream != null;
				if (flag)
				{
					context.OutputStream.WriteBytes(bytes);
					context.OutputStream.Flush();
				}
				this.buffer = new TextBuilder();
			}
			catch (Exception ex)
			{
				throw new MirorelException("mirorel:console_repsonse", "Unable to write csv/tsv to the response." + "The write failed because of the following error." + MailException.GetMessage(ex));
			}
		}

		/// <summary>
		/// Multiple values are joined with single spaces and are not quoted at this step.
		/// </summary>
		private string JoinValues(ObjectList3 values)
		{
			string text = "";
			bool flag = values != null;
			if (flag)
			{
				bool flag2 = values.Size() == 1;
				if (flag2)
				{
					text = (string)values.Get(0);
				}
				else
				{
					for (int i = 0; i < values.Size(); i++)
					{
						bool flag3 = i != 0;
						if (flag3)
						{
							text += " ";
						}
						text += (string)values.Get(i);
					}
				}
			}
			return text;
		}

		/// <summary>
		/// The error cells get the same line break and quoting as rows, but writtenRows is not
		/// incremented.
		/// </summary>
		public override void Apply(RequestContext context, MirorelException objex)
		{
			bool flag = this.writtenRows != 0;
			if (flag)
			{
				this.buffer.Append(this.lineBreak);
			}
			this.buffer.Append(this.Quote("mirorel:ecode:: " + objex.GetErrorCode()));
			this.buffer.Append(this.delimiter);
			this.buffer.Append(this.Quote("mirorel:emessage:: " + objex.GetMessage()));
			this.FlushOutput(context);
		}

		/// <summary>
		/// Sets the delimiter, the exclusion flag and the column names from the response state, and
		/// only rows written after this call use them.
		/// </summary>
		public override void End(RequestContext context)
		{
			base.End(context);
			string hle = context.responseState.ContentTypeHeader;
			bool p = MirorelHelpers.TraceContains("ex_non_rss", context.responseState);
			if (p)
			{
				this.excludeNonRss = true;
			}
			string text = null;
			string text2 = null;
			bool flag = MirorelHelpers.TraceContains("filename", context.responseState);
			if (flag)
			{
				string e = context.responseState.e;
				// Skips "filename" and one separator character, then takes the text up to the next
				// tab or the end. The name is used exactly as given, with no extension added.
				int num = e.IndexOf("filename") + 9;
				int num2 = e.IndexOf('\t', num);
				bool flag2 = num2 > num;
				if (flag2)
				{
					text = StringHelper.Substring(e, num, num2);
				}
				else
				{
					text = StringHelper.Substring(e, num);
				}
			}
			else
			{
				text2 = context.GetRootMeta().Get("rss:title");
			}
			// Only the content type "csv" gives commas, and any other value gives tabs. Without a
			// file name from the trace, the name is the root meta rss:title plus the extension, or
			// melmetro.csv or melmetro.tsv when there is no title.
			bool flag3 = hle.Equals("csv");
			if (flag3)
			{
				string text3 = "melmetro.csv";
				bool flag4 = text != null;
				if (flag4)
				{
					text3 = text;
				}
				else
				{
					bool flag5 = text2 != null;
					if (flag5)
					{
						text3 = text2 + ".csv";
					}
				}
				bool flag6 = context.GetItemByKey("") != null;
				if (flag6)
				{
					context.GetItemByKey("").WriteAttr("Content-Disposition", "attachment; filename=" + text3);
				}
				this.delimiter = ',';
			}
			else
			{
				string text4 = "melmetro.tsv";
				bool flag7 = text != null;
				if (flag7)
				{
					text4 = text;
				}
				else
				{
					bool flag8 = text2 != null;
					if (flag8)
					{
						text4 = text2 + ".tsv";
					}
				}
				bool flag9 = context.GetItemByKey("") != null;
				if (flag9)
				{
					context.GetItemByKey("").WriteAttr("Content-Disposition", "attachment; filename=" + text4);
				}
				this.delimiter = '\t';
			}
			// The meta field prov:columnnames takes precedence over a columnnames trace entry. The
			// list is split on commas and each name is lowercased.
			string text5 = context.PeekMeta().Get("prov:columnnames");
			bool flag10 = StringUtil.IsNullOrEmpty(text5) && MirorelHelpers.TraceContains("columnnames", context.responseState);
			if (flag10)
			{
				string e2 = context.responseState.e;
				int num3 = e2.IndexOf("columnnames") + "columnnames".Length + 1;
				int num4 = e2.IndexOf('\t', num3);
				bool flag11 = num4 > num3;
				if (flag11)
				{
					text5 = StringHelper.Substring(e2, num3, num4);
				}
				else
				{
					text5 = StringHelper.Substring(e2, num3);
				}
			}
			bool flag12 = !StringUtil.IsNullOrEmpty(text5);
			if (flag12)
			{
				this.columnNames = new ObjectList3();
				foreach (string text6 in StringUtil.Split(text5, true, ','))
				{
					this.columnNames.Add(text6.ToLower());
				}
			}
		}

		public const string ExcelContentType = "application/vnd.ms-excel";

		public const string TsvContentType = "text/tsv";

		private char delimiter = ',';

		private TextBuilder buffer = new TextBuilder();

		private string lineBreak = "\r\n";

		private bool excludeNonRss = false;

		/// <summary>
		/// Kept column keys in header order. It is null until the header is built.
		/// </summary>
		private ObjectList3 columns;

		/// <summary>
		/// Count of rows written so far, used only to decide where line breaks go.
		/// </summary>
		private int writtenRows = 0;

		private ObjectList3 columnNames;
	}
}
