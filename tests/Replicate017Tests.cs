using System.Threading;
using MelmeTro.core;
using Xunit;

namespace Tests
{
	/// <summary>
	/// The table lock a REPLICATE run holds while it copies a table (017's ReplicateLock).
	/// </summary>
	public class Replicate017Tests
	{
		[Fact]
		public void ATableHeldByOneRunIsBusyForAnotherUntilReleased()
		{
			ReplicateLock first = ReplicateLock.Create("Replicate017Tests.Orders", 0);
			ReplicateLock second = ReplicateLock.Create("Replicate017Tests.Orders", 0);
			first.EnterLock(100);
			// The second run times out and is told the table is busy (the run then skips it).
			Assert.Throws<ReplicateBusyException>(() => second.EnterLock(50));
			// Another table is not held.
			ReplicateLock other = ReplicateLock.Create("Replicate017Tests.Members", 0);
			other.EnterLock(50);
			other.ExitLock();
			// A waiting run gets the table as soon as the first releases it.
			System.Exception failure = null;
			Thread waiter = new Thread(() => { try { second.EnterLock(10000); } catch (System.Exception e) { failure = e; } });
			System.Diagnostics.Stopwatch watch = System.Diagnostics.Stopwatch.StartNew();
			waiter.Start();
			Thread.Sleep(100);
			first.ExitLock();
			Assert.True(waiter.Join(5000));
			Assert.Null(failure);
			Assert.True(watch.ElapsedMilliseconds < 5000);
			Assert.Throws<ReplicateBusyException>(() => first.EnterLock(50));
			second.ExitLock();
			first.EnterLock(50);
			first.ExitLock();
		}
	}
}
