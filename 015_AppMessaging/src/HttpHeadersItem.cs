/*
 * Maps attribute reads and writes to HTTP headers through the default record view. GetAttr and
 * ListAttrs read from its source, and WriteAttr passes the name and value to its writer. ListAttrs
 * keeps the header names that match both the pattern and the filter given to WithFilter. Without a
 * record view, reads give null or an empty list.
 */
using System;               // Exception
using System.Collections;   // Queue

namespace App.Messaging
{
	internal sealed class HttpHeadersItem : DynamicItem
	{
		public const string HttpHeadersName = "_httpheaders";
		private RequestContext context;
		private IRecordView recordView;
		public string HeaderFilter = "*";
		// Constructors

		public HttpHeadersItem(RequestContext requestContext)
		{
			context = requestContext;
			this.ItemName = "_httpheaders";
			recordView = ContextProvider.GetDefaultContext();
		}

		public override DataRecord WithFilter(string filter, bool flag)
		{
			return new HttpHeadersItem(context) { HeaderFilter = filter };
		}
		public override string GetAttr(string name, bool flag)
		{
			if (recordView != null)
			{
				return recordView.GetSource().Format(name);
			}
			return null;
		}
		public override ObjectList3 ListAttrs(string pattern, bool flag)
		{
			if (pattern == null)
			{
				pattern = "*";
			}
			ObjectList3 names = new ObjectList3();
			if (recordView != null)
			{
				foreach (string header in recordView.GetSource().u())
				{
					if (WildcardMatcher.Match(header, pattern) && WildcardMatcher.Match(header, HeaderFilter))
					{
						names.Add(header);
					}
				}
			}
			return names;
		}
		public override void WriteAttr(string name, string value)
		{
			// A content-type write, matched ignoring case, is also recorded on the response state,
			// even when no record view exists.
			if (name.ToLower().Equals("content-type"))
			{
				context.responseState.RecordedContentType = value;
			}

			if (recordView != null)
			{
				recordView.GetWriter().L(name, value);
			}
		}
	}
}
