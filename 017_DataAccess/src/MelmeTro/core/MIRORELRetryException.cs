namespace MelmeTro.core
{
	/// <summary>
	/// An error after which the failed call may be tried again, after the wait it gives (in
	/// milliseconds; 0 or less means the caller's own delay).
	/// </summary>
	public class MIRORELRetryException : MIRORELException
	{
		private int retryWaitTime;

		public MIRORELRetryException(string code, string message) : base(code, message)
		{
		}

		public int GetRetryWaitTime()
		{
			return retryWaitTime;
		}

		public void SetRetryWaitTime(int milliseconds)
		{
			retryWaitTime = milliseconds;
		}

		/// <summary>
		/// The object a data model locks on.
		/// </summary>
		internal sealed class SyncLockHolder
		{
			internal object SyncRoot;
		}
	}
}
