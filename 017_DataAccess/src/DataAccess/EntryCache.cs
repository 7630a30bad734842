/*
 * Keeps one static table of configuration nodes per context key and serves reads and writes
 * through it. Reads go through GetCachedNode, which runs a connection command with this instance
 * as the event sink. OnEvent stores a copy of the node it receives under that context's key. The
 * reader then returns a copy of whatever is stored. Writes build a request entry, run it, and then
 * drop the cached node so the next read fetches it again. One static lock guards the table across
 * all instances.
 */
using System;
using MelmeTro;
using MelmeTro.core;
using MelmeTro.core.j2cs;

namespace DataAccess
{
	internal sealed class EntryCache : RecordStore, IEventSink
	{
		public EntryCache(FeedContext context)
		{
			// The holder keeps the context so that SelectNode can build another cache over the
			// same context.
			this.contextHolder = new ConverterWalker.NodeHolder();
			this.contextHolder.Node = context;
			base.ConnectionString = ResponseParser.DecodeStringFromTable(3, 851950784, 'ù');
		}

		public override ConfigNode SelectNode(string text, bool flag)
		{
			// The arguments are ignored. Because the table is static, the new instance sees the
			// same cached entries.
			return new EntryCache(this.contextHolder.Node);
		}

		public override string GetValue(string content, bool flag)
		{
			// The default index is 1, which fits the one-based indexing that CopyChildrenFrom uses
			// with GetValueAt.
			int index = 1;
			if (!Utilities.IsNullOrEmpty(content))
			{
				// Input such as "name#3" becomes the key "name" with index 3. Parts after the
				// second are ignored. If the suffix cannot be parsed, the index stays at 1 through
				// GetValueAsInt's default or the empty catch.
				string[] parts = (string[])Utilities.SplitString(content, true, '#');
				content = parts[0];
				if (parts.Length > 1)
				{
					try
					{
						index = Utilities.GetValueAsInt(parts[1], 1);
					}
					catch (Exception)
					{
					}
				}
			}

			return ResolveValue(content, flag, index);
		}

		public override string ResolveValue(string text, bool flag, int num)
		{
			return GetCachedNode(this.contextHolder.Node, this)
				.GetValueAt(StringResolver.DecodeString(11L, null, 994171335, 6) + text, num) as string;
		}

		public override JavaVector FindNodes(string text, bool flag)
		{
			JavaVector nodes;
			try
			{
				nodes = GetCachedNode(this.contextHolder.Node, this)
					.FindNodes(StringResolver.DecodeString(15L, null, 994171337, 8) + text, flag);
			}
			catch (MIRORELException)
			{
				// A MIRORELException from the store becomes a null result, so callers must check
				// for null.
				nodes = null;
			}

			return nodes;
		}

		public override void SetValue(string text, string value)
		{
			ConfigNode entry = this.contextHolder.Node.CreateEntry();
			entry.SetValue(ReturnValueCommand.DecodeTableEntry(1079494627, 23, 6, 5L), nsoftware.IPWorks.ECertMgr.Ⴍ(4, 6, 675275373));
			entry.SetValue(StringResolver.DecodeString(4L, null, 994171329, 0) + text, value);

			// The command and the invalidation run under one lock, so no other locked operation
			// can run between them. C# locks are reentrant, so an OnEvent call on this thread
			// during the command does not block.
			lock (EntryCache.syncRoot)
			{
				RunConnectionCommand(this.contextHolder.Node, entry, this);
				RemoveCached(GetCacheKey(this.contextHolder.Node));
			}
		}

		public override JavaVector BuildValueList(string text, bool flag)
		{
			JavaVector result = new JavaVector();
			if (Utilities.IsNullOrEmpty(text))
			{
				text = ResponseParser.DecodeStringFromTable(2, 851956682, '\u0086');
			}

			try
			{
				JavaVector values = GetCachedNode(this.contextHolder.Node, this)
					.GetValueList(StringResolver.DecodeString(8L, null, 994171329, 0) + text);
				foreach (object item in values)
				{
					// Each returned name loses a decoded prefix plus one separator character. For
					// a prefix of length 5, that means Substring(6).
					result.Add(((string)item).Substring(MelmeTro.core.MIMEPart.Ⴃ(null, 1, '@', 278981238).Length + 1));
				}
			}
			catch (Exception exception)
			{
				// Failures are logged rather than rethrown, so the caller gets the values gathered
				// so far, or an empty list.
				MIRORELLogService log = (MIRORELLogService)this.contextHolder.Node.ResolveTypeFor(
					DaemonDataSourceFactory.ResolveName('\n', 3, 1485113910, typeof(MelmeTro.core.KeyNotFoundException)));
				log.LogError(exception);
			}

			return result;
		}

		public override void ClearValues(string text)
		{
			// Names that contain ':' are rejected before any request is built or sent.
			if (text.IndexOf(':') > -1)
			{
				throw new MIRORELException(MelmeTro.core.MIMEPart.Ⴃ(null, 5, '\u0003', 278981191), MelmeTro.Formatters.toitalic.Ⴃ(991536685, '\u0092', 2));
			}

			ConfigNode entry = this.contextHolder.Node.CreateEntry();
			entry.SetValue(ReturnValueCommand.DecodeTableEntry(1079494629, 3, 0, 2L), ResponseParser.DecodeStringFromTable(6, 851953399, '['));
			entry.SetValue(StringResolver.DecodeString(5L, null, 994171330, 3) + text, ResponseParser.DecodeStringAlternate(8, 333513050, '¯'));

			lock (EntryCache.syncRoot)
			{
				RunConnectionCommand(this.contextHolder.Node, entry, this);
				RemoveCached(GetCacheKey(this.contextHolder.Node));
			}
		}

		public override void CopyChildrenFrom(ConfigNode source, bool flag)
		{
			ConfigNode entry = this.contextHolder.Node.CreateEntry();
			entry.SetValue(ReturnValueCommand.DecodeTableEntry(1079494628, 2, 1, 13L), nsoftware.IPWorks.ECertMgr.Ⴍ(8, 3, 675275368));

			foreach (object item in source.GetValueList(ResponseParser.DecodeStringFromTable(0, 851956680, 'K')))
			{
				string setName = item.ToString();
				// Child values are read by one-based position, so loop counter 0 reads item 1.
				for (int num = 0; num < source.CountChildren(setName); num++)
				{
					string value = source.GetValueAt(setName, num + 1);
					entry.SetValue(StringResolver.DecodeString(12L, null, 994171333, 4) + setName + ReturnValueCommand.DecodeTableEntry(1079453601, 15, 3, 0L), value);
				}
			}

			lock (EntryCache.syncRoot)
			{
				RunConnectionCommand(this.contextHolder.Node, entry, this);
				RemoveCached(GetCacheKey(this.contextHolder.Node));
			}
		}

		public override int CountMatches(string text, bool flag)
		{
			return GetCachedNode(this.contextHolder.Node, this)
				.CountChildren(StringResolver.DecodeString(11L, null, 994171333, 4) + text);
		}

		public void OnEvent(FeedContext context, ConfigNode node)
		{
			lock (EntryCache.syncRoot)
			{
				ConfigNode entry = this.contextHolder.Node.CreateEntry();
				entry.CopyChildrenFrom(node, false);
				// The key comes from the event's context argument, not from the holder's context.
				EntryCache.entries.Put(GetCacheKey(context), entry);
			}
		}

		private static ConfigNode GetCachedNode(FeedContext context, IEventSink sink)
		{
			lock (EntryCache.syncRoot)
			{
				ConfigNode request = context.CreateEntry();
				// The request value depends on whether an entry for this key is already cached.
				request.SetValue(
					ReturnValueCommand.DecodeTableEntry(1079494625, 31, 4, 4L),
					LookupCached(GetCacheKey(context)) == null
						? ReturnValueCommand.DecodeTableEntry(1079453738, 8, 3, 5L)
						: MelmeTro.core.MIMEPart.Ⴃ(null, 4, '¢', 278981210));
				RunConnectionCommand(context, request, sink);
			}

			ConfigNode cached = LookupCached(GetCacheKey(context));
			// Callers get the result of ShallowCopy rather than the stored entry.
			return ConfigNode.ShallowCopy(cached, false);
		}

		private static void RunConnectionCommand(FeedContext context, ConfigNode request, IEventSink sink)
		{
			// When no scheme is set, no command runs, and the cache is not refreshed by this call.
			if (!Utilities.IsNullOrEmpty(ConnectionSession.SettingKeyScheme))
			{
				context.RunCommand(ConnectionSession.SettingKeyScheme, request, sink, context.CreateEntry(), null);
			}
		}

		private static string GetCacheKey(FeedContext context)
		{
			// The key is a string read from the context's pool entry, with a decoded default
			// value.
			return Utilities.GetValueAsString(
				context.PopPoolEntry().GetString(DaemonDataSourceFactory.ResolveName('s', 6, 1485111306, typeof(JsonEscaper))),
				DaemonDataSourceFactory.ResolveName('®', 7, 1485111418, typeof(NullDbInfo)));
		}

		private static void RemoveCached(string key)
		{
			lock (EntryCache.syncRoot)
			{
				EntryCache.entries.Remove(key);
			}
		}

		private static ConfigNode LookupCached(string key)
		{
			if (EntryCache.entries.ContainsKey(key))
			{
				return EntryCache.entries.Get(key);
			}

			return null;
		}

		static EntryCache()
		{
			// Resolver registration runs once, before the lock object and the table are created.
			QueryNormalizer2.RegisterResourceResolver();
			EntryCache.syncRoot = new object();
			EntryCache.entries = new JavaHashtable<string, ConfigNode>();
		}

		private static object syncRoot;

		private static JavaHashtable<string, ConfigNode> entries;

		private ConverterWalker.NodeHolder contextHolder;
	}
}
