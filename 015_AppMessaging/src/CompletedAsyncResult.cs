/*
 * A plain IAsyncResult that holds a state object and completion flags fixed at construction; the
 * constructors chain, and each one sets one more field.
 */
using System.Threading;
namespace App.Messaging
{
	internal sealed class CompletedAsyncResult : System.IAsyncResult
	{
		internal object State;

		internal bool SyncFlag;

		internal bool DoneFlag;

		public object AsyncState => this.State;

		public bool CompletedSynchronously => SyncFlag;

		public bool IsCompleted => DoneFlag;

		/// <summary>
		/// No wait handle is ever provided, so callers can only poll IsCompleted.
		/// </summary>
		public WaitHandle AsyncWaitHandle => (WaitHandle)null;

		internal CompletedAsyncResult(object state)
		{
			this.State = state;
		}

		internal CompletedAsyncResult(object state, bool completedSynchronously)
			: this(state)
		{
			SyncFlag = completedSynchronously;
		}

		internal CompletedAsyncResult(object state, bool completedSynchronously, bool isCompleted)
			: this(state, completedSynchronously)
		{
			DoneFlag = isCompleted;
		}
	}
}
