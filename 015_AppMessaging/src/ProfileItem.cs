/*
 * Reads and writes profile values by running the mirorelProfile script with an action in its input
 * item: get for reads and listings, update for a non-null write, and delete for a null one, each
 * carrying a profile:-prefixed name. Every GetAttr and ListAttrs call runs the script again and
 * then reads profileValues. profileValues therefore reflects only the most recent run.
 */
using System;                     // Exception
using System.Collections;   // Queue

namespace App.Messaging
{
	/// <summary>
	/// Profile values come from running the mirorelProfile script. The script calls Handle with this
	/// item as the event target, and Handle fills profileValues.
	/// </summary>
	internal sealed class ProfileItem : DynamicItem, IEventTarget
	{
		public static string ProfileName = "_profile";
		private const string ProfileScriptName = "mirorelProfile";
		private RequestContext context;
		private CachedQuery cachedQuery;
		public string NameFilter = "*";
		private PropertyMap profileValues = new PropertyMap();

		public ProfileItem(RequestContext requestContext)
		{
			this.context = requestContext;
			this.ItemName = ProfileItem.ProfileName;
		}

		public override DataRecord WithFilter(string filter, bool flag)
		{
			return new ProfileItem(this.context) { NameFilter = filter };
		}
		public override string GetAttr(string name, bool flag)
		{
			DataRecord input = this.context.CreateItem();
			input.WriteAttr("action", "get");
			DataRecord output = this.context.CreateItem();
			DataRecord extra = this.context.CreateItem();
			this.context.Run(ProfileScriptName, input, this, output, extra);
			// The value comes from the map that Handle refilled during the Run call above.
			return (string)(this.profileValues.Get(name));
		}
		public override void WriteAttr(string name, string value)
		{
			DataRecord input = this.context.CreateItem();
			if (value == null)
			{
				// Null means delete. The profile: attribute is still sent, with an empty value, to
				// name the entry.
				input.WriteAttr("action", "delete");
				input.WriteAttr("profile:" + name, "");
			}
			else
			{
				input.WriteAttr("action", "update");
				input.WriteAttr("profile:" + name, value);
			}

			DataRecord output = this.context.CreateItem();
			DataRecord extra = this.context.CreateItem();
			this.context.Run(ProfileScriptName, input, this, output, extra);
		}
		public override ObjectList3 ListAttrs(string pattern, bool flag)
		{
			ObjectList3 names = new ObjectList3();
			if (pattern == null)
			{
				pattern = "*";
			}

			// A filter other than * replaces the pattern, so both checks below then test the
			// filter.
			if (!this.NameFilter.Equals("*"))
			{
				pattern = this.NameFilter;
			}

			// A failing script run is ignored, and the names then come from whatever profileValues
			// already holds.
			try
			{
				DataRecord input = this.context.CreateItem();
				input.WriteAttr("action", "get");
				DataRecord output = this.context.CreateItem();
				DataRecord extra = this.context.CreateItem();
				this.context.Run(ProfileScriptName, input, this, output, extra);
			}
			catch (Exception)
			{
			}
			IReadable keys = this.profileValues.GetKeys();
			while (keys.HasValue())
			{
				string key = (string)(keys.GetValueObject());
				if (WildcardMatcher.Match(key, pattern) && WildcardMatcher.Match(key, this.NameFilter))
				{
					names.Add(key);
				}
			}

			names.Sort();
			return names;
		}
		// called during script execution

		public void Handle(RequestContext requestContext, DataRecord result)
		{
			ObjectList3 names = result.FindAttrs("profile:*");
			// Clearing first removes names that are missing from this result.
			this.profileValues.Clear();
			for (int i = 0; i < names.Size(); i++)
			{
				string name = (string)names.Get(i);
				string value = result.Get(name);
				// Strips the prefix, so profile:email becomes email.
				name = StringHelper.Substring(name, "profile:".Length);
				this.profileValues.Put(name, value);
			}
		}
	}
}
