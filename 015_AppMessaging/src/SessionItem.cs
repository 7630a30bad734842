/*
 * Maps the HTTP session onto a dynamic item named _session, using the schema of the default record
 * view. Names are lowercased on read and write, so UserId and userid address the same entry. Reads
 * and writes throw when there is no session, while ListAttrs returns an empty list and filters
 * names by both the pattern and NameFilter.
 */
using System;            // Exception
using System.Collections;   // Queue

using System.Reflection;    // Assembly

namespace App.Messaging
{
	internal sealed class SessionItem : DynamicItem
	{
		public const string SessionName = "_session";
		private IRecordView recordView = null;
		public string NameFilter = "*";
		// Constructors

		public SessionItem()
		{
			this.recordView = ContextProvider.GetDefaultContext();
			this.ItemName = SessionItem.SessionName;
		}

		public override DataRecord WithFilter(string filter, bool flag)
		{
			// The copy reads the default context again when it is created.
			return new SessionItem() { NameFilter = filter };
		}
		// get a non-array value

		public override string GetAttr(string name, bool flag)
		{
			string value = null;
			if (this.recordView != null && this.recordView.GetSchema() != null)
			{

				value = this.recordView.GetSchema().Lookup(name.ToLower());
			}
			else
			{
				throw new MirorelException("mirorel:session", "An http session is not associated with the current request.");
			}
			
			return value;
		}

		// get keys 
		public override ObjectList3 ListAttrs(string pattern, bool flag)
		{
			if (pattern == null)
			{
				pattern = "*";
			}

			ObjectList3 names = new ObjectList3();
			if (this.recordView != null && this.recordView.GetSchema() != null)
			{
				// Names come back as the schema stores them, so entries written through this item
				// appear in lowercase.
				string[] keys = this.recordView.GetSchema().GetNames();
				for (int i = 0; i < keys.Length; i++)
				{
					if (   (WildcardMatcher.Match(keys[i], pattern))
					    && (WildcardMatcher.Match(keys[i], NameFilter))
					   )
					{
						names.Add(keys[i]);
					}
				}
			}
			return names;
		}

		// set a non-array value
		public override void WriteAttr(string name, string value)
		{
			if (this.recordView != null && this.recordView.GetSchema() != null)
			{
				this.recordView.GetSchema().SetName(name.ToLower(), value);
			}
			else
			{
				throw new MirorelException("mirorel:session", "An http session is not associated with the current request.");
			}
		}
	}
}
