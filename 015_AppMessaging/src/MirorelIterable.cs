using System;
using System.Collections;
using System.Collections.Generic;

namespace App.Messaging {
     // This class provides an iterator through the result set of a mirorelQuery.
     internal sealed class MirorelIterable : IScriptEnumerator, IEnumerable<DataRow2>, IEnumerable {
          private MirorelIterator iterator;
          //Creates an iterator for the given operation.
          //@param facade The calling facade.
          //@param operation The operation that provides the result set.
          //@param input The parameters to send to the operation. Maybe null.
          public MirorelIterable(CallFacade facade, string operation, DataRow2 input) {
               iterator = MirorelIterator.Create(facade, operation, input, null, null, false);
          }
          public MirorelIterable(CallFacade facade, CachedQuery operation, DataRow2 input) {
               iterator = MirorelIterator.Create(facade, operation, input, null, null, false);
          }
          //Returns the size of the queue that this iterator checks before communicating with the source.
          //@return The size of the queue.
          public int GetQueueSize() {
               return iterator.GetQueueSize();
          }
          //Sets the size of the queue that this iterator checks before communicating with the source.
          //@param size The size of the queue. Must be greater than 0.
          public void SetQueueSize(int size) {
               iterator.SetQueueSize(size);
          }
          //Returns the overflow policy when the queue is full.
          public int GetOverflowPolicy() {
               return iterator.GetOverflowPolicy();
          }
          //Sets overflow policy that determines how the queue works when it is full.
          //@param policy The policy to use.
          public void SetOverflowPolicy(int policy) {
               iterator.SetOverflowPolicy(policy);
          }
          //Returns the time (in seconds) to wait for a new item from the source.
          //@return The time in seconds.
          public int GetTimeoutSeconds() {
               return iterator.GetTimeoutSeconds();
          }
          //Sets the time (in seconds) to wait for a new item from the source.
          //@param seconds The time in seconds.
          public void SetTimeoutSeconds(int seconds) {
               iterator.SetTimeoutSeconds(seconds);
          }
          public MirorelIterator GetIterator() {
               return iterator;
          }
          //Moves the cursor to the next row in this iterator.
          //@return true if there is another record in the iterator, false if there is not.
          public bool MoveNextAvailable() {
               return iterator.WaitForItem(-1);
          }
          //Moves the cursor to the next row in this iterator.
          //@param waitMillis This function waits no longer than this many milliseconds before returning.
          //@return true if there is another record in the iterator, false if there is not.
          public bool WaitForItem(int waitMillis) {
               return iterator.WaitForItem(waitMillis);
          }
          //Returns the next item in the iterator.
          public DataRow2 Next() {
               return iterator.Next();
          }
          //Returns the next item in the iterator without advancing the iterator.
          //@return Reference to the next item in the iterator.
          public DataRow2 Peek() {
               return iterator.Peek();
          }
          //Moves the next item of the iterator into the given context.
          //@param context The mirorel context.
          public void Attach(RequestContext3 context) {
               iterator.AttachTo(context);
          }
          //Closes the iteration over the results.
          public void Stop() {
               iterator.Abort(null);
          }
          //Closes the iteration after storing the exception into the iterator.
          //@param error The exception to store in the iterator.
          public void Abort(MirorelException error) {
               iterator.Abort(error);
          }
          //Returns an item describing the state of the iterator.
          public DataRow2 GetInfo() {
               return iterator.GetInfo();
          }
          //Determines if this iterator has already iterated through the result set.
          public bool IsFinished() {
               return iterator.IsFinished();
          }
          /// <summary>
          /// Every enumerator shares the same iterator, so items read by one are gone for the
          /// others. Disposing an enumerator aborts the iterator for everyone.
          /// </summary>
          public IEnumerator<DataRow2> GetEnumerator() {
               return new MirorelIterable.Enumerator(iterator);
          }
          IEnumerator IEnumerable.GetEnumerator() {
               return this.GetEnumerator();
          }
          public sealed class Enumerator : IEnumerator<DataRow2>, IEnumerator, System.IDisposable {
               private MirorelIterator iterator;
               private DataRow2 current;
               public Enumerator(MirorelIterator source) {
                    iterator = source;
               }
               /// <summary>
               /// Abort errors are swallowed so that Dispose never throws.
               /// </summary>
               public void Dispose() {
                    try {
                         iterator.Abort(null);
                    }
                    catch(MirorelException) {
                    }
               }
               public bool MoveNext() {
                    if(iterator.WaitForItem(-1)) {
                         current = iterator.Next();
                         return true;
                    }
                    else {
                         current = null;
                         return false;
                    }
               }
               /// <summary>
               /// The results are consumed once and cannot be replayed.
               /// </summary>
               public void Reset() {
                    throw new MirorelException("mirorel:iterator", "Reset is not supported.");
               }
               public DataRow2 Current {
                    get {
                         return current;
                    }
               }
               object IEnumerator.Current {
                    get {
                         return current;
                    }
               }
          }
     }
}
