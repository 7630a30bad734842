/*
 * Writes records as an HTML table into a buffer, which is flushed to the context's output stream
 * after each call. Whichever of Handle, Begin or Apply runs first writes the document head. Handle
 * builds the header row from the first record and fixes the column list for all later rows. Apply
 * adds an error-code row, and Begin closes the table and the document.
 */
using System;
using System.Text;

namespace App.Messaging
{
	internal sealed class HtmlResponseWriter : FeedWriter
	{

		public const String ContentType = "text/html";

		/// <summary>
		/// Records whether an unclosed &lt;table&gt; has been written, so that Begin closes only an
		/// open table.
		/// </summary>
		private bool tableOpen;

		private StringBuilder buffer = new StringBuilder();
		private bool excludeRss;
		
		
		/// <summary>
		/// Columns come from the space-separated "_directquerycolumns" value when present,
		/// otherwise from the record's attributes. Either way they are sorted, so "b a" yields "a",
		/// "b". Names that ParseMirorelName rejects are dropped, as are rss-token columns once
		/// excludeRss is set. A kept name's header uses its mapped name unless UseRawNames is set
		/// or the mapping is empty.
		/// </summary>
		String BuildHeaderRow(DataRecord u)
		{
			StringBuilder ae = new StringBuilder();
			ae.Append("<tr>");
			if (!StringUtil.IsNullOrEmpty(u.Get("_directquerycolumns")))
			{
				allColumns = new ObjectList3(StringUtil.ToItemList2(StringUtil.Split(u.Get("_directquerycolumns"), " ")));
			}
			else
			{
				allColumns = u.ListAttrs(null, false);
			}
			if (allColumns.Size() > 0)
			{
				allColumns.Sort();
			}
			for (int ag = 0; ag < allColumns.Size(); ag++)
			{
				string ak = (string)allColumns.Get(ag);
				ConnectionOptions al = MirorelHelpers.ParseMirorelName(ak);
				if (al != null)
				{
					if ((al.Token == null) || !(al.Token.Equals("rss") && excludeRss))
					{
						columns.Add(ak);
						string an = ak;
						if (!(UseRawNames))
						{
							an = StringUtil.DefaultIfEmpty(GetMappedName(al.Scheme), an);
						}
						ae.Append("<th>").Append(StringUtil.HtmlEncode(an)).Append("</th>");
					}
				}
			}
			ae.Append("</tr>\n");
			return ae.ToString();
		}

		private bool headerWritten;

		/// <summary>
		/// Builds one cell per column fixed from the first record. Attributes added by later
		/// records get no cell, and missing ones give an empty cell.
		/// </summary>
		String BuildDataRow(DataRecord u)
		{
			StringBuilder ae = new StringBuilder();
			ae.Append("<tr>");
			for (int ag = 0; (columns != null) && (ag < columns.Size()); ag++)
			{
				String ak = (string)columns.Get(ag);
				string al = GetCellValue(u, ak);
				ae.Append("<td>").Append(StringUtil.HtmlEncode(al)).Append("</td>");
			}
			ae.Append("</tr>\n");
			return ae.ToString();
		}
		
		/// <summary>
		/// The joined value is formatted by FormatValueDefault only when both the resolved type and
		/// the value are non-empty.
		/// </summary>
		String GetCellValue(DataRecord u, string ae)
		{
			string ag = ResolveEdmType(ae);
			string ak = JoinValues(u.GetAttrValues(ae, true));
			string wl;
			if (!MirorelHelpers.IsEmpty(ag) && !MirorelHelpers.IsEmpty(ak))
			{
				ak = FeedWriter.FormatValueDefault(ak, ag, ProtocolVersion);
			}
			wl = ak;
			return wl;
		}

		private ObjectList3 columns, allColumns;
	   
		/// <summary>
		/// Uses a stylesheet link from the "_profile" item when it yields a value. Otherwise, or
		/// when reading it throws, an inline default style is written.
		/// </summary>
		void WriteDocumentStart(RequestContext u)
		{
			string ae = null;
			buffer.Append("<html>\n");
			buffer.Append("<head>\n<meta http-equiv=\"Content-Type\" content=\"text/html; charset=utf8\" />");
			bool ag = true;
			if (u != null)
			{
				DataRecord ak = u.GetItem("_profile");
				if (ak != null)
				{
					try
					{
						ae = MirorelHelpers.XmlEncode(ak.Get(""));
						if (ae != null)
						{
							ag = false;
							buffer.Append("<link href=\"" + ae + "\" rel=\"stylesheet\" type=\"text/css\"></link>");
						}
					}
					catch (Exception)
					{
					}
				}
			}
			if (ag)
				buffer.Append("<style>table, td, th { font-family:verdana, arial; font-size:.85em; padding: 3; border:1px solid gainsboro; border-collapse: collapse} </style>\n");
			buffer.Append("</head>\n");
			buffer.Append("<body>\n");
		}
		
		public override void Handle(RequestContext u, DataRecord ae)
		{
			if (!headerWritten)
			{
				WriteDocumentStart(u);
				headerWritten = true;
			}
			if (!tableOpen)
			{
				buffer.Append("<table>");
				tableOpen = true;
			}
			if (columns == null)
			{
				columns = new ObjectList3();
				buffer.Append(BuildHeaderRow(ae));
			}
			buffer.Append(BuildDataRow(ae));
			FlushOutput(u);
			return;
		}

		public override void Begin(RequestContext u)
		{
			if (!headerWritten)
			{
				WriteDocumentStart(u);
				headerWritten = true;
			}
			if (tableOpen)
			{
				buffer.Append("</table>");
			}
			tableOpen = false;
			buffer.Append("</body>\n");
			buffer.Append("</html>\n");
			FlushOutput(u);
		}
		
		/// <summary>
		/// The buffer is replaced after each flush, so every call writes only the HTML added since
		/// the previous one. Any failure becomes a MirorelException.
		/// </summary>
		protected internal override void FlushOutput(RequestContext u)
		{
			try
			{
				byte[] ae = StringUtilities.GetUtf8Bytes(buffer.ToString());

				if (u.OutputStream != null)
				{
					u.OutputStream.WriteBytes(ae);
					u.OutputStream.Flush();
				}
				buffer = new StringBuilder();
			}
			catch (Exception ag)
			{
				throw new MirorelException("mirorel:html_repsonse",
					"Unable to write HTML to the response."
					+ "The write failed because of the following error."
					+ MailException.GetMessage(ag));
			}
		}

		/// <summary>
		/// A single value is XML-encoded. Several values are passed through EscapeChars with ','
		/// and '/' and then joined with commas. A null list gives an empty string.
		/// </summary>
		private string JoinValues(ObjectList3 u)
		{
			string ae = "";
			if (u != null)
			{
				if (u.Size() == 1)
				{
					ae = MirorelHelpers.XmlEncode((string)u.Get(0));
				}
				else
				{
					for (int ag = 0; ag < u.Size(); ag++)
					{
						if (ag != 0)
						{
							ae = ae + ",";
						}

						ae = ae + MirorelHelpers.EscapeChars((string)u.Get(ag), new char[] { ',' }, '/');
					}
				}
			}
			return ae;
		}

		public override void Apply(RequestContext u, MirorelException ae)
		{
			string ag = "";
			ag += ae.GetMessage();
			if (!headerWritten)
			{
				WriteDocumentStart(u);
				headerWritten = true;
			}
			if (!tableOpen)
			{
				buffer.Append("<table>\n");
				tableOpen = true;
			}
			buffer.Append("<tr><td>Error Code</td><td>Error Description</td></tr>\n");
			buffer.Append("<tr><td>" + MirorelHelpers.XmlEncode(ae.GetErrorCode()) + "</td>");
			buffer.Append("<td>" + MirorelHelpers.XmlEncode(ag) + "</td></tr>");
			FlushOutput(u);
		}

		/// <summary>
		/// excludeRss is read only by BuildHeaderRow, so it affects the columns only if End runs
		/// before the first Handle.
		/// </summary>
		public override void End(RequestContext u)
		{
			base.End(u);
			if (u.GetItemByKey("") != null)
			{
				u.GetItemByKey("").WriteAttr("Content-Type", ContentType);
			}
			if (MirorelHelpers.TraceContains("ex_non_rss", u.responseState))
			{
				excludeRss = true;
			}
		}
	}
}
