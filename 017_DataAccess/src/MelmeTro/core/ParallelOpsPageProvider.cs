/*
 * Runs a query's data retrieval as parallel jobs on a thread pool and hands results back one page
 * at a time. AddPageToken turns each token into a job, and the first GetCurrentPage call runs
 * StartJobs: it makes a serial call for the first results, then, if jobs exist, creates the
 * executor and page buffer and submits every job. Worker callbacks give each worker its own call
 * context and count finished jobs. NextPage polls the buffer until a page arrives or every job has
 * finished. Errors caught in callbacks are kept and rethrown on the next NextPage call.
 */
using System;
using System.Threading;
using EvdeFen.Sql;
using DataAccess;
using nsoftware.IPWorks;
using MelmeTro;
using MelmeTro.core.j2cs;
using TDS.Core;

namespace MelmeTro.core
{
	public class ParallelOpsPageProvider : PageProvider, IJobExecutorEvents
	{
		public ParallelOpsPageProvider(MIRORELContextBase contextBase, EvdeFenConnection dataConnection, MIRORELContext context, JavaHashtable inputArgs, SQLQuery sqlQuery, QueryParameterCollection parameters, object feed, int behavior, int operation) : base(contextBase, dataConnection, context, inputArgs, sqlQuery, feed, behavior)
		{
			// jobState's fields serve as shared counters: Tag is the lock object, Length counts
			// finished jobs, and Offset keeps the operation that FireWorkerInit copies into each
			// worker's arguments.
			this.jobState = new BlockCipherTransform2.FeedbackState();
			object lockObject = new object();
			this.jobState.Tag = lockObject;
			int completedJobs = 0;
			this.jobState.Length = completedJobs;
			base.Ⴅ = 0;
			int operationValue = operation;
			this.jobState.Offset = operationValue;
			this.parameters = parameters;
		}

		public override bool NextPage()
		{
			// StartJobs has not run, or Close has already run, so there are no more pages.
			if (this.Ⴐ == null)
			{
				return false;
			}
			if (this.Ⴄ != null)
			{
				// An exception stored by AddPageToken, FireWorkerInit or FireJobError comes back
				// to the caller on the thread that reads pages.
				throw this.Ⴄ;
			}
			if (this.dataConnection != null)
			{
				int readCursor = this.pageBuffer.GetReadCursor();
				object obj = new ByteBuffer();
				// For example, with a read cursor of 120 and a page size of 50, the offset is 20
				// and the page number is 2.
				int pageOffset = readCursor % this.pageSize;
				int pageNumber = readCursor / this.pageSize;
				((ByteBuffer)obj).Append(ECertMgr.Ⴍ(8, 0, 675275975)).Append(readCursor).Append(ResponseParser.DecodeStringAlternate(2, 333517660, 'o')).Append(pageOffset).Append(ResponseParser.DecodeStringAlternate(5, 333515557, 'Û')).Append(pageNumber).Append(TDS_Token.DecodeCachedString(typeof(KeyedHashVariantB), 8, 1094165776));
				this.dataConnection.Log(ObjectHelper.ToText<object>((ByteBuffer)obj, 316, 'ċ'), 2);
			}
			long startTime = TimeHelper.GetUnixTimeMilliseconds();
			this.results = this.pageBuffer.ReadPage(startTime);
			while (this.results == null)
			{
				// Once the finished-job count reaches the number of jobs, no new page can arrive,
				// so the loop stops and the method returns false.
				if (this.jobState.Length == this.jobs.Size())
				{
					this.dataConnection.Log(ConnectionOption.DecodeString(13, 1116035234, 1) + this.jobs.Size() + StringResolver.DecodeString(5L, null, 994157573, 8), 2);
					break;
				}
				lock (this.jobState.Tag)
				{
					// The wait helper runs on the shared lock object with 20 as its argument, and
					// then the buffer is read again.
					NetworkHelper.Wait(this.jobState.Tag, 20);
				}
				this.results = this.pageBuffer.ReadPage(startTime);
			}
			if (this.results != null)
			{
				// This is the running total of rows handed out. Pages of 50 and 30 rows give a
				// total of 80, and GetToken then returns "80".
				base.Ⴅ += this.results.Size();
				return true;
			}
			this.Ⴐ.Shutdown();
			return false;
		}

		public override string GetToken()
		{
			return Utilities.ToString(base.Ⴅ);
		}

		protected internal override JavaArrayList<MIRORELItem> GetCurrentPage()
		{
			if (this.Ⴐ == null)
			{
				// Jobs start lazily, on the first request for a page.
				this.StartJobs();
			}
			return this.results as JavaArrayList<MIRORELItem>;
		}

		public override void AddPageToken(string token)
		{
			try
			{
				object obj = this.context.CreateItem();
				Utilities.CopyItem(this.context.GetInputItem(), (MIRORELItem)obj, false);
				((MIRORELItem)obj).SetAttr(TDS_Token.DecodeCachedString(typeof(ConnectionSettings7), 0, 1094170654), token);
				object obj2 = new MIRORELOperationJob(token, (MIRORELItem)obj);
				this.AddJob((MIRORELOperationJob)obj2);
			}
			catch (Exception ex)
			{
				// The error is kept rather than thrown and surfaces on the next NextPage call.
				this.Ⴄ = ex;
			}
		}

		public void AddJob(MIRORELOperationJob job)
		{
			bool flag = this.jobs == null;
			if (flag)
			{
				this.jobs = new JavaArrayList<IJob>();
			}
			this.jobs.Add(job);
		}

		public override void Close()
		{
			// Shutting down and clearing the executor makes any later NextPage call return false.
			if (this.Ⴐ != null)
			{
				this.Ⴐ.Shutdown();
				this.Ⴐ = null;
			}
			if (this.pageBuffer != null)
			{
				this.pageBuffer.Close();
			}
			this.pageBuffer = null;
			this.dataConnection.Log(ResponseParser.DecodeStringAlternate(5, 333528824, '\u0095'), 2);
		}

		private void StartJobs()
		{
			if (this.pageStartTime == 0L)
			{
				this.pageStartTime = TimeHelper.GetUnixTimeMilliseconds();
			}
			object obj = this.contextBase.CreateSerialCaller(this.context, this.feed, this.inputArgs);
			// The serial call always runs first, and its result is the first page, whether or not
			// any jobs were added.
			PageProvider.DoRetryCall(this.dataConnection, (ICoreMethod)obj);
			this.results = ((ICoreMethod)obj).EndInvoke();
			if (this.jobs == null)
			{
				return;
			}
			// The page size falls back to 50 when the connection property is not set.
			this.pageSize = Utilities.GetValueAsInt(this.dataConnection.GetConnectionProperty(StringResolver.DecodeString(9L, null, 994174157, 0)), 50);
			// The parallel level comes from a connection property, falling back to the
			// ParallelLevel database option, and then to 2.
			int parallelLevel = Utilities.GetValueAsInt(this.dataConnection.GetConnectionProperty(global::MelmeTro.Formatters.toitalic.Ⴃ(991555805, '\u008E', 2)), this.dataConnection.GetDbOptionAsInteger(DbOptions.ParallelLevel, 2));
			int bufferMode = 2;
			IStateStore stateStore = (IStateStore)this.context.GetObject(StringResolver.DecodeString(7L, null, 994155874, 2));
			SqlStatement select = this.sqlQuery.GetQuery().GetSelect();
			SqlQueryStatement queryStatement = select as SqlQueryStatement;
			// A query whose select has an ORDER BY clause switches the buffer to mode 1 instead of
			// 2.
			if (queryStatement != null && queryStatement.GetOrderBy().Size() > 0)
			{
				bufferMode = 1;
			}
			this.Ⴐ = new ThreadPoolJobExecutor(this, parallelLevel);
			this.pageBuffer = new PageBuffer(this.pageSize, bufferMode, this.dataConnection);
			// The buffer is published in the context's state store under CHUNK_BUFFER, so other
			// code can reach it.
			stateStore.Put(ParallelOpsPageProvider.CHUNK_BUFFER, this.pageBuffer);
			int index = 0;
			while (index < this.jobs.Size())
			{
				// Jobs are submitted in the order they were added.
				this.Ⴐ.Execute(this.jobs.Get(index));
				index++;
			}
		}

		public void FireWorkerInit(IWorker worker)
		{
			ParallelOpsPageProvider.CallArguments callArguments = new ParallelOpsPageProvider.CallArguments();
			callArguments.Feed = this.feed;
			callArguments.Query = this.sqlQuery;
			callArguments.Parameters = this.parameters;
			callArguments.Behavior = this.behavior;
			callArguments.Operation = this.jobState.Offset;
			callArguments.CallType = CALL_TYPE.CALL_TABLE_DATA;
			callArguments.EngineContext = this.contextBase.Ⴈ();
			try
			{
				// If building the context fails, the error is stored and the payload is still set,
				// with Context left null.
				callArguments.Context = callArguments.EngineContext.CreateMIRORELContext(new MIRORELCallArgs(callArguments.Query, callArguments.Parameters, callArguments.Behavior, callArguments.Feed, callArguments.Operation, callArguments.CallType, null), null);
				callArguments.Context.SetObject(StringResolver.DecodeString(10L, null, 994155877, 5), this.context.GetObject(StringResolver.DecodeString(11L, null, 994155873, 1)));
				// Each worker's context gets an object taken from the shared context and a
				// reference to this provider.
				callArguments.Context.SetObject(TDS_Token.DecodeCachedString(typeof(SocketChannel2), 7, 1094180264), this);
			}
			catch (MIRORELException ex)
			{
				this.Ⴄ = ex;
			}
			worker.SetPayload(callArguments);
		}

		public void FireWorkerStarted(IWorker worker)
		{
		}

		public void FireWorkerTerminated(IWorker worker)
		{
		}

		public void FireJobExecuting(IWorker worker, IJob job)
		{
			bool flag = job is MIRORELOperationJob;
			if (flag)
			{
				((MIRORELOperationJob)job).SetConnection(this.dataConnection);
			}
		}

		public void FireJobExecuted(IWorker worker, IJob job)
		{
			this.dataConnection.Log(ConditionNormalizer2.ConcatOrReplace<string, string, string>(StringResolver.DecodeString(3L, null, 994174207, 1), job.GetName(), ConnectionOption.DecodeString(15, 1116035316, 3), '͛', 817), 2);
			// Callbacks run on pool threads, so the count is raised atomically. NextPage compares
			// it with the number of jobs.
			Interlocked.Increment(ref this.jobState.Length);
		}

		public void FireJobError(IWorker worker, IJob job, Exception ex)
		{
			this.Ⴄ = ex;
		}

		static ParallelOpsPageProvider()
		{
			QueryNormalizer2.RegisterResourceResolver();
			// The resource resolver is registered before the state-store key is resolved.
			ParallelOpsPageProvider.CHUNK_BUFFER = ResponseParser.DecodeStringAlternate(7, 333528709, '¯');
		}

		public static string CHUNK_BUFFER;

		private int pageSize;

		private JavaArrayList<IJob> jobs;

		private PageBuffer pageBuffer;

		private QueryParameterCollection parameters;

		private BlockCipherTransform2.FeedbackState jobState;

		/// <summary>
		/// CallArguments is the per-worker payload set in FireWorkerInit. It holds copies of the
		/// provider's query inputs, the call type and the engine context.
		/// </summary>
		internal sealed class CallArguments
		{
			static CallArguments()
			{
				QueryNormalizer2.RegisterResourceResolver();
			}

			internal object Feed;

			internal int Behavior;

			internal int Operation;

			internal SQLQuery Query;

			internal CALL_TYPE CallType;

			internal MIRORELContext Context;

			internal CoreEngineContext EngineContext;

			internal QueryParameterCollection Parameters;
		}
	}
}
