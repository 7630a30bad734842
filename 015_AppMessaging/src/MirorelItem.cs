/*
 * Exposes engine facts to scripts: the authenticated user, the path of the script block on top of
 * the response state's script stack, and the file path and id of the template cache when the
 * context's input stream is a CacheTeeStream. Only the two cache attributes can be written, and
 * the exact text NULL clears either one. Writing any other name throws.
 */
using System;

namespace App.Messaging
{
	internal sealed class MirorelItem : DynamicItem
	{
		public const string MirorelName = "_mirorel";
		private RequestContext context;
		public string NameFilter = "*";
		public string DefaultUser = "";

		public MirorelItem(RequestContext requestContext)
		{
			context = requestContext;
			this.ItemName = MirorelItem.MirorelName;
		}

		public override DataRecord WithFilter(string filter, bool flag)
		{
			// DefaultUser is carried over so that a filtered copy answers authuser the same way.
			return new MirorelItem(context) { NameFilter = filter, DefaultUser = this.DefaultUser };
		}
		public override string GetAttr(string name, bool flag)
		{
			string result = null;
			// Falls back to DefaultUser when there is no record view or it yields a null or empty
			// user.
			if (StringHelper.EqualsIgnoreCase(name, "authuser"))
			{
				IRecordView recordView = ContextProvider.GetDefaultContext();
				if (recordView != null)
				{
					string user = recordView.s();
					if (user != null && user.Length > 0)
					{
						return user;
					}
				}
				return this.DefaultUser;
			}

			// Unlike the other names, script is compared with case.
			if (name.Equals("script"))
			{
				// Takes the source path of the ScriptBlock on top of the stack, makes it absolute
				// and uses forward slashes, so it can be compared with the app root below.
				string scriptPath = MirorelHelpers.ToForwardSlashes(MirorelHelpers.GetAbsolutePath(((ScriptBlock)context.responseState.ScriptStack.Peek()).GetSourcePath()));
				IRecordView recordView = ContextProvider.GetDefaultContext();
				result = scriptPath;
				if (recordView != null)
				{
					string appRoot = MirorelHelpers.ToForwardSlashes(context.responseState.AppRoot);
					// A script inside the app root is shown relative to it. For example, root
					// "/app" with script "/app/x.mirorel" gives "~//x.mirorel" when the root has no
					// trailing slash.
					if (scriptPath.IndexOf(appRoot) != -1 && appRoot.Length < scriptPath.Length)
					{
						result = "~/" + StringHelper.Substring(scriptPath, appRoot.Length);
					}
				}
			}
			else
			{
				// The cache attributes give null when the input stream is not a CacheTeeStream,
				// and so does any unmatched name.
				if (StringHelper.EqualsIgnoreCase(name, "templateCacheFile"))
				{
					if (context.inputStream is CacheTeeStream)
					{
						result = ((CacheTeeStream)context.inputStream).GetCacheStream().GetFilePath();
					}
				}
				else
				{
					if (StringHelper.EqualsIgnoreCase(name, "templateCacheKey") && context.inputStream is CacheTeeStream)
					{
						result = ((CacheTeeStream)context.inputStream).GetCacheStream().GetCacheId();
					}
				}
			}
			return result;
		}
		public override void WriteAttr(string name, string value)
		{
			if (StringHelper.EqualsIgnoreCase(name, "templateCacheFile"))
			{
				// When the input is not a CacheTeeStream, the write is ignored without error.
				if (context.inputStream is CacheTeeStream)
				{
					FeedCacheStream cache = ((CacheTeeStream)context.inputStream).GetCacheStream();
					if (value.Equals("NULL"))
					{
						cache.SetFilePath(null);
					}
					else
					{
						cache.SetFilePath(value);
					}
				}
			}
			else
			{
				if (StringHelper.EqualsIgnoreCase(name, "templateCacheKey"))
				{
					if (context.inputStream is CacheTeeStream)
					{
						FeedCacheStream cache = ((CacheTeeStream)context.inputStream).GetCacheStream();
						if (value.Equals("NULL"))
						{
							cache.SetCacheId(null);
						}
						else
						{
							cache.SetCacheId(value);
						}
					}
				}
				else
				{
					throw new MirorelException("mirorel", "The attribute " + name + " cannot be set.");
				}
			}
		}
		public override ObjectList3 ListAttrs(string pattern, bool flag)
		{
			ObjectList3 names = new ObjectList3();
			// The same three names are returned whatever pattern or filter is given.
			string[] attrNames = new string[] { "script", "templateCacheFile", "templateCacheKey" };
			for (int i = 0; i < attrNames.Length; i++)
			{
				names.Add(attrNames[i]);
			}
			return names;
		}
	}
}
