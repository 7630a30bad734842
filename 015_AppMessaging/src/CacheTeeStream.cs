/*
 * Duplicates each write to an inner stream and a cache stream, so response bytes are sent and
 * cached in one pass. Either stream may be null. Commit commits and drops both streams, and
 * CloseCache drops only the cache, so later writes and flushes skip whichever side is gone. With
 * continueOnCacheError set, cache write failures are logged as warnings; when it is cleared, they
 * propagate to the caller.
 */
using System;

namespace App.Messaging
{
	internal sealed class CacheTeeStream : ByteStream2
	{
		private RequestContext context;

		private ByteStream2 inner;

		private FeedCacheStream cache;

		public bool continueOnCacheError = true;

		public CacheTeeStream(ByteStream2 innerStream, FeedCacheStream cacheStream, RequestContext requestContext)
		{
			inner = innerStream;
			cache = cacheStream;
			context = requestContext;
		}

		public override void Commit()
		{
			if (inner != null)
			{
				inner.Commit();
				// Setting the field to null after committing makes a second Commit a no-op for
				// this side.
				inner = null;
			}
			if (cache != null)
			{
				cache.Commit();
				cache = null;
			}
		}

		/// <summary>
		/// Ends caching while leaving the inner stream open for further writes.
		/// </summary>
		public void CloseCache()
		{
			if (cache != null)
			{
				cache.Commit();
				cache = null;
			}
		}

		public FeedCacheStream GetCacheStream()
		{
			return cache;
		}

		public override void Flush()
		{
			if (inner != null)
			{
				inner.Flush();
			}
			if (cache != null)
			{
				cache.Flush();
			}
		}

		public override void WriteBytes(byte[] data)
		{
			if (inner != null)
			{
				// The inner stream is written first, so the response bytes are already out even
				// when the cache write then throws.
				inner.WriteBytes(data);
			}
			if (cache != null)
			{
				if (!continueOnCacheError)
				{
					cache.WriteBytes(data);
					return;
				}
				try
				{
					cache.WriteBytes(data);
				}
				catch (Exception ex)
				{
					context.Log.Warn("Could not write to cache stream.", ex);
				}
			}
		}

		public override void WriteByte(int value)
		{
			if (inner != null)
			{
				inner.WriteByte(value);
			}
			if (cache != null)
			{
				if (!continueOnCacheError)
				{
					cache.WriteByte(value);
					return;
				}
				try
				{
					cache.WriteByte(value);
				}
				catch (Exception ex)
				{
					context.Log.Warn("Could not write to cache stream.", ex);
				}
			}
		}
	}
}
