namespace MelmeTro.core
{
	/// <summary>
	/// The lock a REPLICATE run holds on a target table while it copies the rows, so two runs do
	/// not write one table at once; the name is the table's full name.
	/// </summary>
	internal abstract class ReplicateLock
	{
		protected string Owner;

		/// <summary>
		/// Waits up to timeout milliseconds for the lock; a run that does not get it fails with
		/// ReplicateBusyException.
		/// </summary>
		public abstract void EnterLock(int timeout);

		public abstract void ExitLock();

		/// <summary>
		/// The lock of the name within this process (DataAccess.NamedLock), the one kind there is.
		/// </summary>
		public static ReplicateLock Create(string name, int kind)
		{
			return new DataAccess.NamedLock(name);
		}
	}
}
