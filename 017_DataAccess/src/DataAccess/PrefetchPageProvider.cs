/*
 * Prefetches result pages in the background: a worker thread takes page tokens from a shared queue
 * and starts an asynchronous call for each one in a fixed ring of PageWorker slots. The consumer
 * moves through the same ring with NextPage and GetCurrentPage, using state.Depth modulo the ring
 * size. New tokens come from each page's result events (PageWorker.OnEvent to HandlePageResult),
 * from a "store" context object after each page, or from AddPageToken. SyncRoot guards the token
 * queue and ActiveTokens. The semaphore caps outstanding calls at PoolSize. Close stops the thread
 * and runs an "$afterQuery" script.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using MelmeTro;
using MelmeTro.core;
using MelmeTro.core.j2cs;
namespace DataAccess
{
	#pragma warning disable 1591
	/// <summary>
	/// Represents a cursor that prefetches result pages by their page tokens
	/// </summary>
	sealed internal class PrefetchPageProvider : PageProvider
	{
		[StructLayout(LayoutKind.Auto)]
		internal struct TokenArguments
		{
			internal JavaHashtable<String, ConnectionPool2> Pools;
		}

		/// <summary>
		/// Guards tokenList and ActiveTokens; pulsing it wakes ProcessTokens when tokens are
		/// queued.
		/// </summary>
		protected internal object SyncRoot;
		protected internal int PoolSize;
		/// <summary>
		/// Ring of slots; a page's slot is its sequence number modulo the ring length.
		/// </summary>
		private PageWorker[] workers;
		/// <summary>
		/// Starts with PoolSize free units; each started call takes one and GetCurrentPage gives it
		/// back.
		/// </summary>
		private System.Threading.Semaphore semaphore;
		/// <summary>
		/// Depth is the consumer's page position; IsActive becomes true once Close has run, and
		/// later Close calls then return at once.
		/// </summary>
		private QueryCommand2.StateFlags state;
		/// <summary>
		/// The most recently queued token, used to drop an immediate repeat.
		/// </summary>
		private String lastToken;
		private int timeoutSeconds = 0;
		private System.Threading.Thread workerThread;
		/// <summary>
		/// Tokens dequeued whose page has not been consumed yet, so NextPage does not report the
		/// end while pages are still in flight.
		/// </summary>
		protected internal System.Collections.Generic.LinkedList<String> ActiveTokens;
		
		/// <summary>
		/// Initializes a new instance of the cursor
		/// </summary>
		public PrefetchPageProvider(MIRORELContextBase context, EvdeFenConnection dataConnection, MIRORELContext context2, JavaHashtable inputArgs, EvdeFen.Sql.SQLQuery sqlQuery, Object document, int amount) : base(context, dataConnection, context2, inputArgs, sqlQuery, document, amount)
		{
			SyncRoot = new object();
			int i = 0;
			state.IsActive = false;
			semaphore = null;
			lastToken = null;
			workerThread = null;
			state.Depth = 0;
			amt = 0;

			// Falls back to 5 slots when the property is not set.
			PoolSize = dataConnection.GetConnectionPropertyAsInt(ConnectionProperties.RETRY_THREAD_COUNT, 5);
			workers = new PageWorker[PoolSize];

			var n2 = (int) dataConnection.Ⴈ();
			// A non-positive value from the connection gives a 30 second timeout.
			timeoutSeconds = n2 > 0 ? n2 : 30;

			ActiveTokens = new System.Collections.Generic.LinkedList<String>();
			
			semaphore = new System.Threading.Semaphore(PoolSize, PoolSize);
			
			// The slots must exist before the thread starts, because StartPage indexes into them.
			while (i < PoolSize)
			{
				workers[i] = new PageWorker(this);
				workers[i].Index = i;
				i++;
			}
			
			if (workerThread == null)
			{
				// A background thread does not keep the process alive if Close is never called.
				workerThread = new System.Threading.Thread(new System.Threading.ThreadStart(ProcessTokens));
				workerThread.IsBackground = true;
				workerThread.Start();
			}
		}

		#region "Page"
		/// <summary>
		/// Status 0 means nothing was started in this slot, as for the first page at depth 0, so
		/// the call is started here with the original inputs and no page token. Status 2 means the
		/// page was already consumed, so null is returned. Otherwise it waits for the pending
		/// call's items and then queues any stored tokens. With PoolSize 5 and Depth 7, slot 2 is
		/// read.
		/// </summary>
		protected internal override JavaArrayList<MIRORELItem> GetCurrentPage()
		{
		    JavaArrayList<MIRORELItem> result = null; 
		    int idx = state.Depth % workers.Length;
			PageWorker worker = workers[idx];
            lock (worker)
			{
				if(worker.Status == 0)
				{
					semaphore.WaitOne();
					worker.Token = null;
					worker.StartTime = TimeHelper.GetUnixTimeMilliseconds();
					var mirorelCallArgs = contextBase.Ⴃ(context, feed, sqlQuery, inputArgs, worker);
					worker.Retry = new RetryAdapter(dataConnection, mirorelCallArgs as ICoreMethod);
					worker.Retry.BeginInvoke();
					worker.PendingCall = (ICoreMethod) mirorelCallArgs;
					worker.Status = 1;
				}
				else
				{
					long deadline = timeoutSeconds * 1000 + TimeHelper.GetUnixTimeMilliseconds();
					if(TimeHelper.GetUnixTimeMilliseconds() > deadline)
					{
						Monitor.Wait(worker, 20);
					}
					if(worker.Status == 2)
                    {
                        return null;
                    }
				}
                try
				{
					worker.Items = DoRetryEndCall(worker.Retry);
					result = worker.Items;
					LoadStoredTokens();
				}
				catch(MIRORELException exception)
				{
					// The KeyNotFoundException case still rethrows; finally marks the slot
					// consumed either way.
					if(Utilities.ContainsException((object) exception, typeof(KeyNotFoundException)))
					{
						worker.Status = 2;
					}
					throw;
				}
				finally
				{ 
					// This runs on both success and failure, so the semaphore unit taken when the
					// call started (here or in StartPage) is returned and the token leaves
					// ActiveTokens.
					if (!Utilities.IsNullOrEmpty(worker.InputToken))
					{
						RemoveActiveToken(worker.InputToken);
					}
					worker.Status = 2;
					semaphore.Release(1);
				}
				// This runs only when the call succeeded, since a thrown exception skips it.
				this.CompletePage(worker);
				worker.Items = null;
			}

		    return result;
		}

		/// <summary>
		/// Returns null until HandlePageResult records a token for the current slot.
		/// </summary>
		public override String GetToken()
		{
			int index = state.Depth % workers.Length;
            var retVal = workers[index].Token;
			return (String) retVal;
		}

		/// <summary>
		/// Returns false only when no tokens are queued or in flight. StartPage's counter starts at
		/// 0 and is incremented before use, so the first token lands in slot 1. That is exactly the
		/// slot NextPage reads after moving Depth from 0 to 1.
		/// </summary>
		public override bool NextPage()
		{
            lock (SyncRoot)
			{
				if(tokenList.Count == 0 && ActiveTokens.Count == 0)
				{
					return false;
				}
            }
			Interlocked.Increment(ref state.Depth);
			int idx = state.Depth % workers.Length;
            PageWorker worker = workers[idx];
			// Polls in 20 ms steps until the next slot has a call started, so NextPage blocks
			// until the background thread has issued that page or the cursor is closed.
			while(worker.Status != 1)
			{
				if(base.Ⴗ)
				{
					return false;
				}
				lock (worker)
				{
					Monitor.Wait(worker, 20);
				}
			}
			results = null;
            return true;
		}

		/// <summary>
		/// Sets base.Ⴗ first, so ProcessTokens, NextPage and AddPageToken stop. It then ends any
		/// pending calls, ignoring their errors, invalidates the cached entry for the query id,
		/// runs the after-query script and closes the base.
		/// </summary>
		public override void Close()
		{
			if(this.state.IsActive)
			{
				return;
			}
			
			base.Ⴗ = true;
			lock(SyncRoot)
			{
				try
				{
					for(int i = 0; i < workers.Length; ++i)
					{
						if(workers[i].Status == 1)
						{
							try
							{
								workers[i].PendingCall.EndInvoke();
							}
							catch (Exception)
							{
                                // ignored
                            }
                        }
					}
					PageLoadCaller.InvalidateEntry(dataConnection, sqlQuery.GetQueryId());
					NotifyAfterQuery();
					base.Close();
				}
				finally
				{
					// Set in finally, so a second Close returns early even if the first one threw.
					this.state.IsActive = true;
				}
			}
		}

		/// <summary>
		/// Drops empty tokens and exact repeats of the last one: the tokens "A", "A", "B" queue
		/// only A and B.
		/// </summary>
		public override void AddPageToken(String token)
		{
		    if (base.Ⴗ)
		    {
				return;
			}
			
		    if (Utilities.IsNullOrEmpty(token))
		    {
				return;
			}
			
			if(Utilities.IsNullOrEmpty(lastToken) || !Utilities.Equals(lastToken, token))
			{
				this.EnqueueToken(token);
				lastToken = token;
			}
		}

		/// <summary>
		/// Slots still at status 1 keep that status after Close's EndInvoke, so their input tokens
		/// are passed as "nextToken$0". Without any, the connection's cached keys go in as
		/// "prevToken$0". The script runs only if "$afterQuery" is found, with the caller's web
		/// service connection object copied into its context.
		/// </summary>
		private void NotifyAfterQuery()
		{
			JavaArrayList<String> list = null;
			int index = 0;
			while(index < workers.Length)
			{
                PageWorker worker = workers[index];
			    if(worker.Status != 1)
				{
					++index;
					continue;
				}
				
				if(ReferenceEquals(list, null))
				{
					list = new JavaArrayList<String>();
				}
				
				list.Add(workers[index].InputToken);
				++index;
			}
			
			var hashtable = new JavaHashtable();
			if(!ReferenceEquals(list, null))
			{
				hashtable.Put($"nextToken$0", list);
			}
			else
			{
				JavaArrayList<String> arrayList = PageLoadCaller.GetCachedKeys(dataConnection);
				if(!ReferenceEquals(arrayList, null))
				{
					hashtable.Put("prevToken$0", arrayList);
				}
			}
			
			MIRORELCallArgs callArgs = MIRORELCallArgs.Script("$afterQuery", hashtable);
			var contextBase1 = contextBase.Ⴈ();
			var script = (contextBase1 as CoreEngineContext).FindScript((String) callArgs.GetFeed());
			if(ReferenceEquals(script, null))
			{
				return;
			}
			
			var context = (contextBase1 as CoreEngineContext).CreateMIRORELContext((MIRORELCallArgs) callArgs, null);
			context.SetObject("prop$WebServiceConnection", this.context.GetObject("prop$WebServiceConnection"));
			(contextBase1 as CoreEngineContext).Execute((MIRORELContext) context, script as MIRORELScript);
		}
		
		#region "ReferenceModel"
		/// <summary>
		/// Pulse wakes ProcessTokens at once instead of after its 200 ms wait.
		/// </summary>
		protected internal void EnqueueToken(String nextToken)
		{
            lock (SyncRoot)
			{
				tokenList.Enqueue(nextToken);
				Monitor.Pulse(SyncRoot);
			}
		}
		
		/// <summary>
		/// All tokens are queued under one lock, followed by a single pulse.
		/// </summary>
		protected internal void EnqueueTokens(String[] nextTokens)
		{
            lock (SyncRoot)
			{
				var strings = nextTokens;
				for(int i = 0; i < strings.Length; i++)
				{
					var s = strings[i];
					tokenList.Enqueue(s);
				}
				Monitor.Pulse(SyncRoot);
			}
		}
		
		/// <summary>
		/// Does nothing when there is no "store" object or it has no "nextToken" entry. Otherwise
		/// its tokens are queued, and the casts throw if the stored types differ.
		/// </summary>
		protected internal void LoadStoredTokens()
		{
			if(ReferenceEquals(context.GetObject((String) "store"), null))
			{
				return;
			}
			
			Object obj = context.GetObject((String) "store");
			Object obj1 = ((IStateStore) obj).Get((String) "nextToken");
			if(ReferenceEquals(obj1, null))
			{
				return;
			}
			
			var strings = ((PageTokenList) obj1).GetTokens();
			EnqueueTokens(strings);
		}
		
		/// <summary>
		/// Runs for each result event of a page call and is skipped for schema-only or single-row
		/// behavior. A token is ignored when empty, after base.Ⴗ is set, or when it repeats
		/// lastToken or the slot's own token. Otherwise it is recorded on the slot and queued,
		/// which keeps the prefetch chain going.
		/// </summary>
		protected internal void HandlePageResult(PrefetchPageProvider.PageWorker worker, ConfigNode data)
		{
			if(CCmdBehavior.IsSchemaOnly(behavior) || CCmdBehavior.IsSingleRow(behavior))
			{
				return;
			}
			
			String token = data.GetValue((String) "token", false) as String;
			if(Utilities.IsNullOrEmpty(token) || base.Ⴗ)
			{
				return;
			}
			
			if(!Utilities.IsNullOrEmpty(lastToken) && Utilities.Equals(lastToken, token))
			{
				return;
			}
			
			if(worker.Token != null && Utilities.Equals(worker.Token, token))
			{
				return;
			}
			
			worker.Token = token;
			lastToken = token;
			this.EnqueueToken(token);
		}

		private void RemoveActiveToken(String token)
		{
			lock (SyncRoot)
			{
				ActiveTokens.Remove(token);
			}
		}
		
		/// <summary>
		/// Moves the head token into ActiveTokens; returns null on an empty queue, which StartPage
		/// ignores.
		/// </summary>
		private String DequeueToken()
		{
			String ret = null;
			lock (SyncRoot)
			{
				if (tokenList.Count > 0)
				{
					ret = tokenList.Dequeue() as String;
					ActiveTokens.AddFirst(ret);
				}
			}

			return ret;
		}

		/// <summary>
		/// The lock on workers serializes slot selection. WaitOne blocks while PoolSize calls are
		/// outstanding, and the loop below then waits for the chosen slot's previous call to leave
		/// status 1. The inputs are cloned so each call gets its own WebQueryPageToken.
		/// </summary>
		private void StartPage(String b2)
		{
			if(Utilities.IsNullOrEmpty(b2))
			{
				return;
			}

			try
			{
				lock (workers)
				{
					int index = Interlocked.Increment(ref amt);
					PageWorker worker = workers[index % workers.Length];
					semaphore.WaitOne();

					while(worker.Status == 1)
					{
						lock (worker)
						{
							Monitor.Wait(worker, 20);
						}
					}

					lock (worker)
					{
						pageStartTime = TimeHelper.GetUnixTimeMilliseconds();
						JavaHashtable inputs = (JavaHashtable) PageProvider.CloneInputs(inputArgs);
						inputs.Put("WebQueryPageToken", b2);
						worker.Token = null;
						worker.InputToken = b2;
						worker.StartTime = TimeHelper.GetUnixTimeMilliseconds();
						var _contextBase = contextBase.Ⴃ(context, feed, sqlQuery, inputs, worker);
						worker.Retry = new RetryAdapter(dataConnection, _contextBase as ICoreMethod);
						worker.Retry.BeginInvoke();
						worker.PendingCall = (ICoreMethod) _contextBase;
						worker.Status = 1;
					}
				}
			}
			catch(Exception ex)
			{
				this.LogError(ex);
				// The rethrown exception reaches ProcessTokens, which sets base.Ⴗ and stops the
				// thread.
				throw new MIRORELException(CoreLogMessages.OriginalMessage, ProtocolException.FormatException(ex), ex);
			}
		}

		private void LogError(Exception exception)
		{
			dataConnection.Log(exception, 0);
		}
		
		/// <summary>
		/// Adds the page's item count to rowsCount only when the slot has no token and
		/// queryStartTime is positive; the page is logged in both cases.
		/// </summary>
		private void CompletePage(PrefetchPageProvider.PageWorker worker)
		{
			if(!Utilities.IsNullOrEmpty(worker.Token) || queryStartTime <= 0L)
			{
				LogPage(dataConnection, worker);
			}
			else
			{
				rowsCount += worker.Items.Size();
				LogPage(dataConnection, worker);
			}
		}

		/// <summary>
		/// Elapsed time uses EndTime, which SetPosition sets; the token part is appended only when
		/// the page reported one.
		/// </summary>
		private static void LogPage(EvdeFenConnection connection, PrefetchPageProvider.PageWorker worker)
		{
			ByteBuffer buffer = new ByteBuffer();
			buffer.Append(CoreLogMessages.LocalizedMessage(ConnectionLogMessages.WEB_CONNECTOR_LOG1, (Object) worker.Items.Size(), (Object) (worker.EndTime - worker.StartTime)));
			if(worker.Token != null)
			{
				buffer.Append(ReturnValueCommand.DecodeTableEntry(1079453760, 2, 7, 3L)).Append(CoreLogMessages.LocalizedMessage(ConnectionLogMessages.WEB_CONNECTOR_LOG2, (Object) worker.Token));
			}
			connection.Log(buffer.ToString(), 2);
		}

		/// <summary>
		/// The 200 ms wait lets the loop see base.Ⴗ even without a pulse. An exception sets base.Ⴗ,
		/// so the next pass returns.
		/// </summary>
		private void ProcessTokens()
		{
			while(true)
			{
				try
				{
					lock (SyncRoot)
					{
						while(!base.Ⴗ && tokenList.Count == 0)
						{
							Monitor.Wait(SyncRoot, 200);
						}
					}

					if(base.Ⴗ)
					{
						return;
					}

					StartPage(DequeueToken());
				}
				catch(Exception ex)
				{
					base.Ⴗ = true;
					this.LogError(ex);
				}
			}
		}
		#endregion
		#endregion

		/// <summary>
		/// One ring slot and the event sink for its call. Status 0 means never started, 1 means a
		/// call is pending and 2 means its page was consumed.
		/// </summary>
		internal sealed class PageWorker : IEventSink, IPositionSetter
		{
			private PrefetchPageProvider owner;
			public int Status = 0;
			public ICoreMethod PendingCall = null;
			public RetryAdapter Retry = null;
			public JavaArrayList<MIRORELItem> Items = new JavaArrayList<MIRORELItem>();
			public String Token = null;
			public String InputToken = null;
			public int Index = 0;
			public long StartTime = 0L;
			public long EndTime = 0L;

			public PageWorker(PrefetchPageProvider owner)
			{
				this.owner = owner;
			}

			public void OnEvent(FeedContext feedContext, ConfigNode data)
			{
				owner.HandlePageResult(this, data);
			}

			/// <summary>
			/// Only position 3 stamps EndTime; every other position is ignored.
			/// </summary>
			public void SetPosition(int position)
			{
				if(position == 3)
				{
					this.EndTime = TimeHelper.GetUnixTimeMilliseconds();
				}
			}
		}
	}
}
