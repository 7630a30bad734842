/*
 * Lets scripts inspect the request context's named items. ListAttrs returns the sorted keys of the
 * context's items that match both the pattern and NameFilter. GetAttr renders one item as a
 * comma-separated list of name=value pairs. WriteAttr accepts only a settings: name whose setting
 * is outputformat, which sets the response's content-type header; every other name throws.
 */
using System;

namespace App.Messaging
{
	internal sealed class ContextItem : DynamicItem
	{
		public const string ContextName = "_context";
		private RequestContext context;
		public string NameFilter = "*";

		public ContextItem(RequestContext requestContext)
		{
			this.context = requestContext;
			this.ItemName = ContextName;
		}

		public override DataRecord WithFilter(string filter, bool flag)
		{
			return new ContextItem(this.context) { NameFilter = filter };
		}
		public override string GetAttr(string name, bool flag)
		{
			// The item's own name returns a fixed marker instead of being looked up.
			if (name.Equals(ContextName))
			{
				return "CONTEXT";
			}

			// An unknown item gives an empty string rather than null, so the base CountAttr
			// reports 1 for any name.
			DataRecord record = this.context.LookupItem(name);
			string result = "";
			if (record != null)
			{
				ObjectList3 names = record.FindAttrs("*");
				names.Sort();
				for (int i = 0; i < names.Size(); i++)
				{
					if (i != 0)
					{
						result = result + ",";
					}
					string attrName = (string)names.Get(i);
					int count = record.GetValueCount(attrName);
					// Single-valued attributes render as name=value. Multi-valued ones render each
					// value with a 1-based index: an attribute tag with values a and b gives
					// tag#1=a,tag#2=b.
					if (count <= 1)
					{
						string value = record.Get(attrName);
						if (value == null)
						{
							value = "";
						}
						result = result + attrName + "=" + value;
					}
					else
					{
						for (int index = 1; index <= count; index++)
						{
							if (index != 1)
							{
								result = result + ",";
							}
							string value = record.GetValueAt(attrName, index);
							if (value == null)
							{
								value = "";
							}
							result = result + attrName + "#" + index + "=" + value;
						}
					}
				}
			}
			return result;
		}
		public override ObjectList3 ListAttrs(string pattern, bool flag)
		{
			if (pattern == null)
			{
				pattern = "*";
			}
			ObjectList3 names = new ObjectList3();
			IReadable keys = this.context.GetItems().GetKeys();
			while (keys.HasValue())
			{
				string key = (string)keys.GetValueObject();
				if (WildcardMatcher.Match(key, pattern) && WildcardMatcher.Match(key, NameFilter))
				{
					names.Add(key);
				}
			}
			names.Sort();
			return names;
		}
		public override void WriteAttr(string name, string value)
		{
			// The prefix check is case-sensitive and may match anywhere in the name. The setting
			// is always taken from the tenth character on and lowered, so settings:OutputFormat
			// yields outputformat.
			if (name.IndexOf("settings:") == -1)
			{
				throw new MirorelException("mirorel:context", "You can only change the settings using the context object.");
			}

			if (StringHelper.Substring(name, "settings:".Length).ToLower().Equals("outputformat"))
			{
				this.context.responseState.ContentTypeHeader = value;
				return;
			}
			throw new MirorelException("mirorel:context", "Invalid setting " + name);
		}
	}
}
