using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using MelmeTro;
using MelmeTro.core;
using MelmeTro.core.j2cs;

namespace MelmeTro.core
{
	public class ReplicateBusyException : Exception
	{
		public ReplicateBusyException(string message) : base(message) { }
	}

}

namespace DataAccess
{
	internal sealed class NamedLock : ReplicateLock
	{
		/// <summary>
		/// lock helper object
		/// </summary>
		private static readonly object SyncRoot = new object();
		/// <summary>
		/// Shared by every instance and keyed by the owner name, so instances with equal names
		/// contend for one entry. Entries are never removed.
		/// </summary>
		private static readonly MelmeTro.core.j2cs.JavaHashtable<string, LockEntry> Locks = new MelmeTro.core.j2cs.JavaHashtable<string, LockEntry>();

		/// <summary>
		/// construct a new instance
		/// </summary>
		/// <param name="owner"></param>
		public NamedLock(string owner)
		{
			this.Owner = owner;
		}

		/// <summary>
		/// get the lock
		/// </summary>
		/// <param name="timeout"></param>
		public override void EnterLock(int timeout)
		{
			object o;
			lock (SyncRoot)
			{
				// The first use of a name creates its entry already free.
				if (!Locks.ContainsKey(this.Owner))
				{
					Locks.Put(this.Owner, new LockEntry());
				}
				o = Locks.Get(this.Owner);
				if (((LockEntry)o).IsFree)
				{
					((LockEntry)o).IsFree = false;
					return;
				} // we got it
			}
			// The wait runs outside SyncRoot so that ExitLock can still take SyncRoot and reach
			// this entry to pulse it. Monitor.Wait needs this entry's monitor held.
			lock (o as LockEntry)
			{
				WaitFor((o as LockEntry), timeout);
			}
			// Woken by ExitLock or timed out: the entry is taken if it is free now, else the
			// table is busy.
			lock (SyncRoot)
			{
				if (((LockEntry)o).IsFree)
				{
					((LockEntry)o).IsFree = false;
					return;
				}
			}
			throw new ReplicateBusyException("Timed Out trying to lock '" + this.Owner + "'");
		}
		/// <summary>
		/// release the lock
		/// </summary>
		public override void ExitLock()
		{
			object o;
			lock (SyncRoot)
			{
				string owner = this.Owner;
				// Releasing a name that was never entered does nothing.
				if (Locks.ContainsKey(owner))
				{
					o = Locks.Get(this.Owner);
					((LockEntry)o).IsFree = true; // make it available again

					// PulseAll needs the entry's monitor held. Here it is taken while SyncRoot is
					// still held, the same order EnterLock uses.
					lock ((LockEntry)o)
					{
						NotifyAll((LockEntry)o);
					}
				}
			}
		}

		/// <summary>
		/// The timeout is in milliseconds.
		/// </summary>
		private static void WaitFor(object syncLock, int timeout)
		{
			System.Threading.Monitor.Wait(syncLock, timeout);
		}

		private static void NotifyAll(object lock_Renamed)
		{
			System.Threading.Monitor.PulseAll(lock_Renamed);
		}
		internal sealed class LockEntry
		{
			public object LockHandle = new object();
			public bool IsFree = true;
		}
	}
}
