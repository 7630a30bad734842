using System.Threading;
using DataAccess;
using Xunit;

namespace Tests
{
	// The gateway's TLS client resumes a session from its cache (ChannelSession4 stores the sessions it
	// made in the EntryCache2 that SecureSession hands it and offers one again by the id the server echoes).
	public class Tls017Tests
	{
		[Fact]
		public void ACachedSessionIsFoundByItsIdForItsHostAndTheOldestGoesPastCapacity()
		{
			EntryCache2 cache = new EntryCache2();
			cache.SetCapacity(2);
			CacheEntry2 first = new CacheEntry2(new byte[] { 1, 2, 3 }, new byte[48]);
			first.SetKey("db.example");
			cache.Store(first);
			CacheEntry2 found = (CacheEntry2)cache.Find(new byte[] { 1, 2, 3 });
			Assert.Same(first, found);
			Assert.True(found.Matches("db.example") && found.IsAvailable());
			Assert.False(found.Matches("other.example"));
			Assert.Null(cache.Find(new byte[] { 1, 2, 4 }));

			Thread.Sleep(20);
			cache.Store(new CacheEntry2(new byte[] { 4 }, new byte[48]));
			Thread.Sleep(20);
			cache.Store(new CacheEntry2(new byte[] { 5 }, new byte[48]));
			Assert.Null(cache.Find(new byte[] { 1, 2, 3 }));
			Assert.NotNull(cache.Find(new byte[] { 4 }));
			Assert.NotNull(cache.Find(new byte[] { 5 }));
		}
	}
}
