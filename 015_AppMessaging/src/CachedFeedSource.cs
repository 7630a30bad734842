/*
 * Loads a saved feed addressed by a URL built from the constructor prefix plus a suffix set
 * through Remove, and hands its records to the context. URLs carrying the memory marker are looked
 * up in the context's saved feeds. URLs carrying the disk marker are decoded, checked against the
 * environment root and read through a FeedTransform. The first saved record is copied into the
 * current output item, and each later record into one reused output item that is passed to
 * HandleCurrent.
 */
using System;
using System.Linq;

namespace App.Messaging
{
	internal sealed class CachedFeedSource : IRecordStore
	{
		private string feedUrl;

		private string suffix = "";

		private string prefix = "";

		public CachedFeedSource(string urlPrefix)
		{
			prefix = urlPrefix;
		}

		public void Remove(string value)
		{
			this.suffix = value;
		}

		public void SetActive(RequestContext context, bool active)
		{
			// The URL is rebuilt on every call from the stored prefix and suffix.
			feedUrl = prefix + this.suffix;
			ObjectList3 items = null;
			string path = "";
			int mode = 0;
			// IndexOf lets a marker appear anywhere in the URL; if both markers appear, the memory
			// branch wins.
			if (feedUrl.IndexOf("rsbcache://local/mem/") != -1)
			{
				items = (ObjectList3)context.SavedFeeds.Get(feedUrl);
			}
			else if (feedUrl.IndexOf("rsbcache://local/disk/") != -1)
			{
				// The text after the disk marker is decoded and must resolve inside the root, or
				// the URL is rejected as invalid.
				path = StringHelper.Substring(feedUrl, "rsbcache://local/disk/".Length);
				mode = FeedTransform.ModeSingle;
				string rootPath = (string)context.Environment.GetRootPath();
				string relativePath = MirorelHelpers.DecodeQueryValue(path);
				if (!IsWithinRoot(rootPath, relativePath))
				{
					object[] parts = new object[]
					{
						"The URL specified '",
						feedUrl,
						"', is not a valid MelmeTro saved feed URL."
					};
					throw new MirorelException("mirorel:saved_feed", string.Concat(parts));
				}
				FeedTransform transform = new FeedTransform(rootPath, relativePath)
				{
					operationMode = mode,
					activeMode = FeedTransform.ModeNone
				};
				transform.Execute(context);
				items = transform.GetItems();
			}
			else
			{
				object[] parts = new object[]
				{
					"The URL specified '",
					feedUrl,
					"', is not a valid MelmeTro saved feed URL."
				};
				throw new MirorelException("mirorel:saved_feed", string.Concat(parts));
			}
			// A null list is reported as a feed that is not saved; an empty list returns without
			// touching any output item.
			if (items == null)
			{
				object[] parts = new object[]
				{
					"The feed '",
					feedUrl,
					"' is not one of the saved feeds."
				};
				throw new MirorelException("mirorel:saved_feed", string.Concat(parts));
			}
			if (items.Count() > 0)
			{
				DataRecord first = context.GetOutputItem();
				DataRecord next = context.NewOutputItem();
				first.CopyFrom((DataRecord)items.Get(0), true);
				// Records from index 1 onward reuse one output item, which is cleared before each
				// copy.
				for (int index = 1; index < items.Count(); index++)
				{
					DataRecord item = (DataRecord)items.Get(index);
					next.Clear("*");
					next.CopyFrom(item, true);
					context.HandleCurrent(next);
				}
			}
		}

		/// <summary>
		/// Both paths are resolved to absolute form, and the target must start with the root plus a
		/// trailing separator, compared without regard to case. For example, root /data and
		/// "../etc" resolve outside the root and return false. Leading slashes are trimmed, so "/x"
		/// is still combined under the root. A null relative path passes, an empty root means the
		/// current directory, and any path error returns false.
		/// </summary>
		private static bool IsWithinRoot(string rootPath, string relativePath)
		{
			if (relativePath == null)
			{
				return true;
			}
			try
			{
				string baseFull = System.IO.Path.GetFullPath(string.IsNullOrEmpty(rootPath) ? "." : rootPath).TrimEnd(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar) + System.IO.Path.DirectorySeparatorChar;
				string target = System.IO.Path.GetFullPath(System.IO.Path.Combine(baseFull, relativePath.TrimStart('/', '\\')));
				return target.StartsWith(baseFull, StringComparison.OrdinalIgnoreCase);
			}
			catch (Exception)
			{
				return false;
			}
		}

		public OperationInfo GetRecord(RequestContext context)
		{
			// Cached calls carry no operation info, so every call throws.
			throw new MirorelException("info_not_available", "Info is not available for cached calls.");
		}
	}
}
