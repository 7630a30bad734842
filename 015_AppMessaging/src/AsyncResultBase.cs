/*
 * Tracks the completion of one asynchronous operation for IAsyncResult callers. Complete sets the
 * completed flag once, signals the wait handle when completion is asynchronous, and then runs the
 * callback. WaitForCompletion blocks a caller until that happens. AsyncOperationResult stores its
 * value or exception before calling Complete, so readers woken here can see it.
 */
using System;
using System.Threading;

namespace App.Messaging
{
    /// <summary>
    /// A class for asynchronous results and notifications.  It contains those methods and properties
    /// most relevant to synchronization.
    /// </summary>
    /// <seealso cref="IAsyncResult"/>
    internal class AsyncResultBase : IAsyncResult
    {
        private bool completed;
        private ManualResetEvent waitHandle;
        private object state;
        private bool completedSynchronously;
        private AsyncCallback callback;
        public bool IsCompleted
        {
            get
            {
                return completed;
            }
        }
        public WaitHandle AsyncWaitHandle
        {
            get
            {
                return waitHandle;
            }
        }
        public object AsyncState
        {
            get
            {
                return state;
            }
        }
        public bool CompletedSynchronously
        {
            get
            {
                return completedSynchronously;
            }
        }
        public AsyncResultBase(object asyncState, AsyncCallback asyncCallback)
        {
            state = asyncState;
            callback = asyncCallback;
            // Starts unsignaled and is manual-reset, so once it is set it stays set and every
            // later wait returns at once.
            waitHandle = new ManualResetEvent(false);
            completedSynchronously = false;
            completed = false;
        }
        /// <summary>
        /// Completes the asynchronous operation
        /// </summary>
        /// <param name="synchronously"></param>
        public void Complete(bool synchronously)
        {
            // A second Complete throws, so each instance finishes exactly once.
            if (this.IsCompleted)
            {
                throw new System.InvalidOperationException("Result was already completed.");
            }
            completed = true;
            completedSynchronously = synchronously;
            // When synchronously is true, the event is left unsignaled. WaitForCompletion still
            // returns because it checks IsCompleted first.
            if (!completedSynchronously)
            {
                waitHandle.Set();
            }
            // Runs on the completing thread after the flags are set, so the callback already sees
            // IsCompleted as true.
            if (callback != null)
            {
                callback.Invoke(this);
            }
        }
        public virtual void WaitForCompletion()
        {
            if (!this.IsCompleted)
            {
                waitHandle.WaitOne();
            }
        }
    }
}
