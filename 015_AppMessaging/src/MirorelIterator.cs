/*
 * Runs a named operation, a CachedQuery or a ScriptCompiler on a background thread and lets a
 * caller pull its results. Create builds the iterator with a copied RequestContext whose event
 * target is the iterator. Each emitted record therefore arrives in Handle, is copied and goes
 * through Enqueue into a bounded queue. WaitForItem, Next, Peek and AttachTo start the thread on
 * first use through EnsureItem and poll until an entry arrives or the run is done. Failures travel
 * through the same queue as MirorelException entries, and Abort sets Quit so the next Handle
 * throws.
 */
using System;
using System.Collections;

namespace App.Messaging {
     // Internal mirorel iterator class.
     // This class manages the calls to mirorel op methods to provide an iterator of the result set.

     internal sealed class MirorelIterator : IEventTarget {
          private const int MaxQueueSize = 5000; // Maximum number of items to prefetch.
          private const int DefaultTimeout = 120000; // Maximum amount of time to wait when attempting to fetch an item.
          private const int StopWait = 2000; // Maximum amount of time to wait for thread to end.
          public const int OverflowDrop = 0; // Drop items when the queue is full.
          public const int OverflowWait = 1; // Wait until the queue has room.
          public const int CallKindText = 0;
          public const int CallKindOperation = 1;
          public const int CallKindFile = 2;
          public const int CallKindReserved = 3;
          public const int NoWait = -1;
          public const int NoTimeout = 0;
          private const int StateInitial = 0; // Initial
          private const int StateRunning = 1; // Running
          private const int StateQuit = 2; // Quit
          private const int StateDone = 3; // Finished
          private System.Threading.Thread workerThread; // The thread to support the iterator.
          private int state = StateInitial;
          /// <summary>
          /// The error thrown from Handle once the state is Quit. RunCall compares against it so
          /// that the error unwinding the run is not queued again.
          /// </summary>
          private MirorelException abortException;
          /// <summary>
          /// Time of the last successful read in milliseconds, or 0 when timeouts are off;
          /// CheckTimeout measures from this value.
          /// </summary>
          private long lastReadTime = 0L;
          private RequestContext context;
          private string operationName; // op name
          private CachedQuery query;
          private ScriptCompiler compiler;
          private DataRow2 inputItem;
          private int callType; // 0 -> op name, 1 -> query, 2 -> script
          private int overflowPolicy = OverflowDrop; // queue overflow policy
          private IEventTarget eventTarget;
          private ISizeLimited stateListener;
          /// <summary>
          /// Holds DataRecord copies and MirorelException entries in arrival order. The constructor
          /// argument is only an initial capacity; queueSize is the limit that Enqueue applies.
          /// </summary>
          private Queue queue = new Queue(MaxQueueSize);
          private readonly object syncRoot = new object();
          private int queueSize = MaxQueueSize; // max queue size
          private int timeout = DefaultTimeout; // max time to wait for a new item
          /// <summary>
          /// Each constructor copies the facade's context with this iterator as its event target,
          /// so the results of the run flow into Handle.
          /// </summary>
          private MirorelIterator(CallFacade facade, string operation, DataRow2 input) {
               context = CopyContext(facade.GetContext(), this);
               callType = 0;
               operationName = operation;
               inputItem = input;
          }

          private MirorelIterator(CallFacade facade, CachedQuery operation, DataRow2 input) {
               context = CopyContext(facade.GetContext(), this);
               callType = 1;
               query = operation;
               inputItem = input;
          }

          private MirorelIterator(CallFacade facade, ScriptCompiler operation, DataRow2 input) {
               context = CopyContext(facade.GetContext(), this);
               callType = 2;
               compiler = operation;
               inputItem = input;
          }

          /// <summary>
          /// Parameters are applied to the iterator's own copied context.
          /// </summary>
          private void ApplyParameters(PropertyMap parameters) {
               if(parameters != null) {
                    ServiceHost.ApplyDictionary(context, parameters);
               }
          }

          private void SetEventTarget(IEventTarget target) {
               eventTarget = target;
          }

          public int GetQueueSize() {
               lock (syncRoot) {
                    return queueSize;
               }
          }

          public void SetQueueSize(int size) {
               // Sizes of zero or below are rejected. A change pulses waiters on syncRoot, so a
               // producer polling for room rechecks against the new size.
               if(size <= 0) {
                    throw new MirorelException("mirorel:iterator", "Invalid queue size.");
               }
               if(queueSize != size) {
                    lock (syncRoot) {
                         queueSize = size;
                         PlatformUtils.PulseAllWaiters(syncRoot);
                    }
               }
          }

          public int GetOverflowPolicy() {
               lock (syncRoot) {
                    return overflowPolicy;
               }
          }

          public void SetOverflowPolicy(int policy) {
               // Only OverflowDrop and OverflowWait are accepted, and a change pulses waiters on
               // syncRoot.
               if(policy != OverflowDrop && policy != OverflowWait) {
                    throw new MirorelException("mirorel:iterator", "Unknown overflow policy.");
               }
               if(overflowPolicy != policy) {
                    lock (syncRoot) {
                         overflowPolicy = policy;
                         PlatformUtils.PulseAllWaiters(syncRoot);
                    }
               }
          }

          public int GetTimeoutSeconds() {
               lock (syncRoot) {
                    // timeout is kept in milliseconds, so a stored 30000 reads as 30.
                    return timeout / 1000;
               }
          }

          public void SetTimeoutSeconds(int seconds) {
               if(timeout != seconds) {
                    lock (syncRoot) {
                         // Stored in milliseconds, so 30 becomes 30000. Zero turns the timeout off
                         // in both TouchReadTime and CheckTimeout.
                         timeout = seconds * 1000;
                    }
               }
          }

          public bool IsFinished() {
               // Finished only when the run is done and every queued entry has been read.
               return state == StateDone && queue.Count <= 0
               ;
          }

          public void SetStateListener(ISizeLimited listener) {
               stateListener = listener;
          }

          public DataRow2 GetInfo() {
               // Snapshots the iterator's settings and counters as string attributes of a new item
               // and returns it in a read-only view. The state appears as its number, 0 through 3.
               DataRecord info = context.CreateItem();
               info.SetAttr("state", state.ToString());
               info.SetAttr("isrunning", state == StateRunning ? "True" : "False"
               );
               info.SetAttr("isfinished", IsFinished() ? "True" : "False"
               );
               info.SetAttr("timeout", timeout.ToString());
               info.SetAttr("overflowpolicy", overflowPolicy.ToString());
               info.SetAttr("sizeofqueue", queueSize.ToString());
               info.SetAttr("lastreadtime", lastReadTime.ToString());
               info.SetAttr("countofqueue", queue.Count.ToString());
               if(callType == 0) {
                    info.SetAttr("operation", operationName);
               }
               else if(callType == 1) {
                    info.SetAttr("operation", query.ToString());
               }
               else if(callType == 2) {
                    info.SetAttr("operation", "MIRORELFileExec");
               }
               else {
                    info.SetAttr("operation", "Unknown type: " + callType);
               }
               return new MirorelItemView(info);
          }

          // Returns true if there is another record in the iterator; otherwise, returns false.
          public bool WaitForItem(int waitMillis) {
               // True means an entry is queued, which may be an error that the next read throws. A
               // waitMillis of 0 only starts the run, a positive value bounds the wait, and a
               // negative one waits until an entry arrives or the run is done.
               CheckTimeout();
               EnsureItem(waitMillis);
               return queue.Count > 0;
          }

          // Returns the next item
          public DataRow2 Next() {
               // Dequeues the head and wraps it in a writable view; a queued error is thrown
               // instead.
               MirorelItemView view = new MirorelItemView(ReadNext()
               );
               view.SetWritable(true);
               return view;
          }

          // Returns a reference to the next item without advancing the iterator
          public DataRow2 Peek() {
               // The view wraps the same record object that stays at the head of the queue, so
               // changes made through it are seen by the following Next.
               MirorelItemView view = new MirorelItemView(ReadItem(false));
               view.SetWritable(true);
               return view;
          }

          // Set the mirorel context.
          public void AttachTo(RequestContext3 target) {
               if(target == null) {
                    throw new MirorelException("mirorel:iterator", "The mirorelContext must be set.");
               }
               // Blocks until an entry exists. target must be a CallFacade underneath, since it is
               // cast to one. The next record is copied into the record the target context is
               // about to emit and is then handed on through HandleCurrent.
               EnsureItem(-1);
               RequestContext targetContext = ((CallFacade) target).GetContext();
               DataRecord record = targetContext.PeekOutput();
               record.CopyFrom(ReadNext(), false);
               targetContext.HandleCurrent(record);
          }

          // Close the connection to the source and stops reading from the source.
          public void Abort(MirorelException error) {
               // Only a running iterator can be aborted; otherwise the call does nothing.
               if(state != StateRunning) {
                    return;
               }
               this.SetAbortException(error); // to ensure that abortException is non-null if an exception gets thrown in the next code path.
               this.SetState(StateQuit
               ); // Quit thread
               // Polls every 20 ms for RunCall's finally block to set Done. After StopWait
               // milliseconds the worker is interrupted and dropped, and the state is forced to
               // Done.
               lock(syncRoot) {
                    long start = Clock.CurrentTimeMillis();
                    while(state != StateDone)
                         {
                         PlatformUtils.WaitWithTimeout(syncRoot, 20);
                         if((Clock.CurrentTimeMillis() - start) > StopWait) {
                              workerThread.Interrupt();
                              workerThread = null;
                              this.SetState(StateDone);
                              return;
                         }
                    }
               }
          }

          // Queues a copy of each result item.
          // This may result in the caller blocking.
          public void Handle(RequestContext requestContext, DataRecord record) {
               // An external target sees the original record before it is copied.
               if(eventTarget != null) {
                    eventTarget.Handle(requestContext, record);
               }
               DataRecord copy = null;
               // Both branches queue a copy. For a chunked response, the original record's
               // attributes are then cleared with "*".
               if(requestContext.responseState != null && requestContext.responseState.Chunked == true) {
                    copy = DataRecord.Copy(record, false);
                    record.ClearAttr("*");
               }
               else {
                    copy = DataRecord.Copy(record, false);
               }
               this.Enqueue(copy);
               // Throwing out of Handle is how a Quit reaches the running operation. When no abort
               // error was recorded, a BreakMisuseException is created and stored here, so RunCall
               // recognises it as the abort error.
               if(state == StateQuit) {
                    if(abortException == null) {
                         abortException = new BreakMisuseException(null
                         );
                    }
                    throw abortException;
               }
          }

          private void TouchReadTime() {
               lock(syncRoot) {
                    // Updates the time of last read; only if timeout is not 0
                    lastReadTime = (timeout > 0) ? Clock.CurrentTimeMillis() : 0L;
               }
          }

          // Check to see if the current time is beyond the timeout.
          // If it is, throw an exception.
          private void CheckTimeout() {
               // Example: with timeout 120000 and the last read at 10000, any check after 130000
               // throws. Readers and Enqueue share this check, and in Enqueue it ends the run once
               // the reader has stopped reading.
               if(lastReadTime > 0L && timeout > 0 && (Clock.CurrentTimeMillis() - lastReadTime) > timeout) {
                    throw new MirorelException("mirorel:iterator", "Timeout.");
               }
          }

          // Get the next available item.
          private DataRecord ReadNext() {
               // Read the record.                                                                            
               return this.ReadItem(true);
          }

          // true to read the record; otherwise, false to read without advancing the reader.
          private DataRecord ReadItem(bool advance) {
               // Blocks without a deadline until an entry exists or the run is done; an empty
               // queue after that throws "No available item".
               CheckTimeout();
               EnsureItem(-1);

               object item = null;
               lock(syncRoot) {
                    if(queue.Count <= 0) {
                         throw new MirorelException("mirorel:iterator", "No available item.");
                    }
                    if(advance) {
                         item = queue.Dequeue();
                    }
                    else {
                         item = queue.Peek();
                    }
                    // A successful read restarts the timeout clock and wakes a producer waiting
                    // for room.
                    TouchReadTime();
                    PlatformUtils.PulseAllWaiters(syncRoot);
               }

               if(item == null) {
                    throw new MirorelException("mirorel:iterator", "Null item.  Should not happen.");
               }
               // Queued errors are rethrown to the reader. A peek leaves the error at the head, so
               // it is thrown again on the next read.
               if(item is MirorelException) {
                    throw (MirorelException) item;
               }
               return (DataRecord) item;
          }

          // This method should not be called from within a lock.
          private void Enqueue(object item) {
               try {
                    CheckTimeout();
                    lock (syncRoot) {
                         // Errors bypass the size limit, so a failure always reaches the reader.
                         if(queue.Count < queueSize || item is MirorelException) {
                              queue.Enqueue(item);
                              PlatformUtils.PulseAllWaiters(syncRoot);
                         }
                    else {
                              switch (overflowPolicy) {
                              // OverflowDrop discards the item without notice.
                              case OverflowDrop:
                                   break;
                              case OverflowWait:
                                   // OverflowWait polls until there is room or the state is Quit.
                                   // On Quit the item is still queued, past the limit.
                                   while(queue.Count >= queueSize && state != StateQuit
                                   ) {
                                        PlatformUtils.WaitWithTimeout(syncRoot, 20);
                                        CheckTimeout();
                                   }
                                   queue.Enqueue(item);
                                   PlatformUtils.PulseAllWaiters(syncRoot);
                                   break;
                              default:
                                   throw new MirorelException("mirorel:iterator", "Unknown overflow policy.");
                              }
                         }
                    }
               }
               catch(MirorelException error) {
                    // A timeout from either check turns into an abort here: the error is recorded
                    // and the state set to Quit. Handle throws it right after, and RunCall, seeing
                    // the same error, does not queue it, so the reader finds the run done without
                    // that error in the queue.
                    if(state == StateRunning) {
                         SetAbortException(error);
                         SetState(StateQuit);
                    }
               }
          }

          // Ensure there is at least one item to return.
          private void EnsureItem(int waitMillis) {
               // Fast path: an entry is already queued, so the run is neither started nor waited
               // for.
               if(queue.Count > 0) {
                    return;
               }

               lock(syncRoot) {
                    // The thread is started at most once, and only from the initial state. Running
                    // and the read time are set before Start, so Abort and CheckTimeout see a live
                    // run from the first moment. As a background thread, it does not keep the
                    // process alive.
                    if(workerThread == null && state == StateInitial) {
                         workerThread = new System.Threading.Thread(new System.Threading.ThreadStart(RunCall));
                         workerThread.IsBackground = true;
                         SetState(StateRunning);
                         TouchReadTime();
                         workerThread.Start();
                    }

                    if(waitMillis == 0) {
                         return;
                    }

                    // A positive wait becomes an absolute deadline, so 500 at time 1000 gives
                    // 1500. A deadline of 0 means no deadline.
                    long deadline = (waitMillis > 0) ? Clock.CurrentTimeMillis() + waitMillis : 0L;

                    while(queue.Count <= 0 && this.state != StateDone
                    && (deadline == 0 || deadline > Clock.CurrentTimeMillis())) { // blocked until there is a new result or query ended                                        
                         CheckTimeout();
                         PlatformUtils.WaitWithTimeout(syncRoot, 20);
                    }
               }
          }

          private void SetAbortException(MirorelException error) {
               lock (syncRoot) {
                    this.abortException = error;
               }
          }


          /// <summary>
          /// Every change pulses waiters on syncRoot and passes the new state number to the state
          /// listener.
          /// </summary>
          private void SetState(int newState) {
               lock(syncRoot) {
                    this.state = newState;
                    PlatformUtils.PulseAllWaiters(syncRoot);
                    if(stateListener != null) {
                         stateListener.SetLimit(this.state);
                    }
               }
          }

          // Call the op.              
          private void RunCall() {
               try {
                    PlatformUtils.GetCurrentThread().Name = "MelmeTro op iterator caller";
                    // An abort before the thread got going skips the call, and the check repeats
                    // after the input is resolved.
                    if(state == StateQuit) {
                         return;
                    }

                    DataRecord input = null;
                    if(inputItem != null) {
                         // input must be a MirorelItemView. Any other DataRow2 fails the cast, and
                         // the general catch below queues that failure as a MirorelException.
                         input = ((MirorelItemView) inputItem).GetData();
                    }

                    if(state == StateQuit) {
                         return;
                    }
                    if(callType == 0) {
                         context.Run(operationName, input, null, null, null);
                    }
                    else if(callType == 1) {
                         context.RunCommand(query, input, null, null, null);
                    }
                    else if(callType == 2) {
                         // The input is pushed only around the script filter and popped in
                         // finally, so the context's input stack is restored even if Filter
                         // throws.
                         try {
                              if(input != null) {
                                   context.PushInput(input);
                              }
                              compiler.Filter(context);
                         }
                         finally {
                              if(input != null) {
                                   context.PopInput();
                              }
                         }
                    }
          else {
                         throw new MirorelException("mirorel:iterator", "Unknown call type: " + callType + ".");
                    }
          }
          catch(MirorelException error) {
               // The abort error that Handle threw is not queued again. Any other MirorelException
               // becomes a queue entry for the reader.
               if(!error.Equals(this.abortException)) {
                    this.Enqueue(error);
               }
          }
          catch(Exception error) {
               // Other exceptions are wrapped, keeping only their message.
               this.Enqueue(new MirorelException("mirorel:iterator", error.Message));
          }
          finally {
               // Done is set on every exit path, which releases Abort and any readers waiting in
               // EnsureItem.
               SetState(StateDone
               ); // Thread is done.
          }
          }

          // Return a copy of the context.
          private static RequestContext CopyContext(RequestContext source, IEventTarget target) {
               // A null source gives a null context.
               if(source == null) {
                    return null;
               }
               DataRecord record = null;
               
               // The new context gets the iterator as its event target, the same streams, a cloned
               // response state and the same settings object. Only the items named in the
               // response's trailer list are carried over, and only when they are non-null.
               RequestContext copy = source.NewCleanContext(target, source.OutputStream, source.inputStream, record);
               copy.responseState = ServiceRequest.Clone(source.responseState);
               copy.contextSettings = source.contextSettings;

               for(int i = 0; i < copy.responseState.Trailers.Size(); i++) {
                    string key = (string) source.responseState.Trailers.Get(i);
                    if(source.items.Get(key) != null) {
                         copy.items.Put(key, source.items.Get(key));
                    }
               }
               return copy;
          }
          // Create a mirorel iterator.
          public static MirorelIterator Create(CallFacade facade, object operation, DataRow2 input, PropertyMap parameters, IEventTarget target, bool start) {
               // operation chooses the run type: null or a string is a named operation, a
               // CachedQuery is a query, and a ScriptCompiler is a script. Anything else throws.
               if(facade == null) {
                    throw new MirorelException("mirorel:iterator", "The context must be set.  Shouldn't happen!");
               }
               MirorelIterator iterator = null;
               if(operation == null || operation is string) {
                    iterator = new MirorelIterator(facade, (string) operation
                    , input);
               }
               else if(operation is CachedQuery) {
                    iterator = new MirorelIterator(facade, (CachedQuery) operation
                    , input);
               }
               else if(operation is ScriptCompiler) {
                    iterator = new MirorelIterator(facade, (ScriptCompiler) operation
                    , input);
               }
               else {
                    throw new MirorelException("mirorel:iterator", "Unknown call type.  Shouldn't happen!");
               }
               if(parameters != null) {
                    iterator.ApplyParameters(parameters);
               }
               if(target != null) {
                    iterator.SetEventTarget(target);
               }
               // start launches the worker through EnsureItem(0), without waiting for a result.
               if(start) {
                    iterator.EnsureItem(0);
               }
               return iterator;
          }
     }
}
