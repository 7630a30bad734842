using System;

namespace App.Messaging
{
    /// <summary>
    /// A class for asynchronous results and notifications that stores a result value
    /// or an exception, which are set when complete.
    /// </summary>
    /// <seealso cref="IAsyncResult"/>
    internal sealed class AsyncOperationResult : AsyncResultBase
    {
        /// <summary>
        /// Set before Complete, so a waiter woken by the handle sees the value.
        /// </summary>
        private object result;
        private Exception error;
        /// <summary>
        /// Stores the result of this operation
        /// </summary>
        /// <value>the result value of this op</value>
        public object Result
        {
            get { return result; }
        }
        public Exception Error
        {
            get { return error; }
        }
        public AsyncOperationResult(object asyncState, AsyncCallback asyncCallback) : base(asyncState, asyncCallback)
        {

        }
        /// <summary>
        /// Signals that the operation has been completed without error
        /// </summary>
        /// <param name="value"></param>
        public void SetResult(object value)
        {
            result = value;
            base.Complete(false);
        }
        /// <summary>
        /// Signals that the operation has been completed with the given exception.
        /// </summary>
        public void SetException(Exception ex)
        {
            // An error clears any earlier result.
            result = null;
            error = ex;
            base.Complete(false);
        }
    }
}
