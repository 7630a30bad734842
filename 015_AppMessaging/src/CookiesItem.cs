/*
 * Reads values for untagged names through the default record view's source and returns an empty
 * string when nothing is found. A name with a tag before a colon also returns an empty string.
 * ListAttrs always returns an empty list, and WriteAttr only splits the name and stores nothing.
 */
using System;               // Exception
using System.IO;            // Stream
using System.Collections;   // Queue

namespace App.Messaging
{
	internal sealed class CookiesItem : DynamicItem
	{
		public const string CookiesName = "_cookies";
		private IRecordView recordView;
		private RequestContext context;
		public string NameFilter = "*";
		private const string Separator = "___";
		// Constructors

		public CookiesItem(RequestContext requestContext)
		{
			this.ItemName = "_cookies";
			// The record view is fetched once per instance. WithFilter builds a new instance,
			// which fetches it again.
			this.recordView = ContextProvider.GetDefaultContext();
			context = requestContext;
		}

		public override DataRecord WithFilter(string filter, bool flag)
		{
			return new CookiesItem(context) { NameFilter = filter };
		}
		// get a non-array value

		public override string GetAttr(string name, bool flag)
		{
			string tag = "";
			string key = name;
			string value = "";

			// look for a tag...
			int colon = name.IndexOf((char)':');
			// For example, cookie:Session gives tag cookie and key Session. Once a tag is set, the
			// lookup below is skipped and the value stays empty.
			if (colon != -1)
			{
				tag = StringHelper.Substring(name, 0, colon).ToLower();
				key = StringHelper.Substring(name, colon + 1);
			}

			if (tag.Length <= 0)
			{
				if (this.recordView.GetSource().Trim(key) != null)
				{
					value = this.recordView.GetSource().Trim(key);
				}
			}
			
			return value;
		}
		public override ObjectList3 ListAttrs(string pattern, bool flag)
		{
			if (pattern == null)
			{
				pattern = "*";
			}

			ObjectList3 names = new ObjectList3();
			return names;
		}
		public override void WriteAttr(string name, string value)
		{
			string tag = "";
			// look for a tag...
			int colon = name.IndexOf((char)':');
			if (colon != -1)
			{
				tag = (StringHelper.Substring(name, 0, colon).ToLower());
				StringHelper.Substring(name, colon + 1);
			}
		}
	}
}
