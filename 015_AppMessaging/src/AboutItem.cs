/*
 * Serves a fixed set of host and application facts as a read-only dynamic item. GetAttr matches
 * the requested name against five names, ignoring case, and reads the answer from the license
 * validator's host identifier, fields of the response state, or TemplateEngine.Transport; a null
 * source value becomes an empty string. ListAttrs returns the seven names added in the
 * constructor, and WriteAttr ignores writes.
 */
using System.IO;            // Stream
using System.Collections;   // Queue

using System.Reflection;    // Assembly

namespace App.Messaging
{
	internal sealed class AboutItem : DynamicItem
	{
		public const string AboutName = "_about";
		private RequestContext context;
		public string NameFilter = "*";
		internal ObjectList3 AboutAttrNames = new ObjectList3();
		// Constructors

		public AboutItem(RequestContext requestContext)
		{
			this.ItemName = "_about";
			context = requestContext;
			AboutAttrNames.Add("nodeid");
			AboutAttrNames.Add("ec2nodeid");
			AboutAttrNames.Add("ec2instanceid");
			AboutAttrNames.Add("sno");
			AboutAttrNames.Add("approot");
			AboutAttrNames.Add("appbin");
			AboutAttrNames.Add("env");
		}

		public override DataRecord WithFilter(string filter, bool flag)
		{
			// The copy shares the same request context and stores the new filter in NameFilter.
			return new AboutItem(context) { NameFilter = filter };
		}
		public override string GetAttr(string name, bool flag)
		{
			if (StringHelper.EqualsIgnoreCase(name, "nodeid"))
			{
				if (LicenseValidator.GetHostIdentifier() != null)
				{
					return LicenseValidator.GetHostIdentifier();
				}
				return "";
			}

			if (StringHelper.EqualsIgnoreCase(name, "sno"))
			{
				if (context.responseState.p != null)
				{
					return context.responseState.p;
				}
				return "";
			}

			if (StringHelper.EqualsIgnoreCase(name, "approot"))
			{
				if (context.responseState.AppRoot != null)
				{
					return context.responseState.AppRoot;
				}
				return "";
			}

			if (StringHelper.EqualsIgnoreCase(name, "appbin"))
			{
				if (context.responseState.AppBin != null)
				{
					return context.responseState.AppBin;
				}
				return "";
			}

			if (StringHelper.EqualsIgnoreCase(name, "env"))
			{
				if (TemplateEngine.Transport != null)
				{
					return TemplateEngine.Transport;
				}
				return "";
			}
			// Null, not an empty string, marks a name this item does not answer, so
			// DynamicItem.CountAttr reports 0 values for it.
			return null;
		}
		public override ObjectList3 ListAttrs(string pattern, bool flag)
		{
			if (pattern == null)
			{
				pattern = "*";
			}
			// Whatever the pattern, this returns the list built in the constructor itself, not a
			// copy.
			return AboutAttrNames;
		}
		public override void WriteAttr(string name, string value)
		{
		}
	}
}
