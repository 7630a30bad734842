/*
 * Runs one unit of work for a worker and retries it on failure. Run reads the worker's payload and
 * passes it to Execute, which sends an operation object to the context's Call and a string to
 * ExecuteScript. A retry exception, thrown directly or found inside a MIRORELException, makes Run
 * pause, count the retry and try again until maxRetries is reached. A credentials failure gets one
 * OAuth refresh and one more call. SetConnection supplies the retry limit and wait time; until it
 * is called, maxRetries stays at 1.
 */
using System;


using MelmeTro.Formatters;
using EvdeFen.Sql;


using MelmeTro;
using MelmeTro.core;
using nsoftware.IPWorksSSH;
using DataAccess;



namespace MelmeTro.core
{
	public class MIRORELOperationJob : IJob
	{
		private int retryCount;
		private int retryWaitTime;
		private int maxRetries;
		private int authRetryCount;
		private string name;
		protected internal EvdeFenConnection dataConnection;
		/// <summary>
		/// Holds the input item and the last retry exception, which Run rethrows once every attempt
		/// has failed.
		/// </summary>
		private ForwardingWriter.ErrorItemState state = new ForwardingWriter.ErrorItemState();
		public MIRORELOperationJob(string name, MIRORELItem input)
		{
			this.state.Item = input as MIRORELItem;
			this.name = name;
			retryCount = 0;
			this.authRetryCount = 0;
			maxRetries = 1;
		}
		public void Run(IWorker worker)
		{
			bool flag = false;
			ParallelOpsPageProvider.CallArguments callArguments = (ParallelOpsPageProvider.CallArguments)worker.GetPayload();
			// The loop ends on success, on a rethrown non-retryable exception, or when retryCount
			// reaches maxRetries; if maxRetries is 0 or less it never runs and Run returns without
			// error.
			while (this.retryCount < this.maxRetries)
			{
				MIRORELRetryException ex = null;
				try
				{
					this.Execute(callArguments);
					this.retryCount = 0;
					// Reloads the base wait from the connection, so doubling done by RecordRetry
					// does not carry into later runs.
					this.retryWaitTime = RetryAdapter.GetRetryWaitTime(this.dataConnection);
					flag = true;
					break;
				}
				catch (MIRORELRetryException ex2)
				{
					ex = ex2;
				}
				catch (MIRORELException ex3 )
				{
					// The refresh path runs only while authRetryCount is 0; after a successful
					// refreshed call it is 1, so later credentials failures take the retry path.
					bool flag2 = Utilities.ContainsException(ex3, typeof(CredentialsException)) && this.authRetryCount < 1;
					if (flag2)
					{
						DataOAuthContext dataOAuthContext = new DataOAuthContext(this.dataConnection, null);
						dataOAuthContext.EnsureOAuth(CALL_TYPE.CALL_TABLE_DATA);
						// An exception from this second call is not caught here and leaves Run
						// directly.
						this.Execute(callArguments);
						this.authRetryCount++;
						flag = true;
						break;
					}
					else
					{
						// A wrapped exception with no retry exception in its chain is rethrown
						// unchanged.
						ex = this.CreateRetryException(ex3);
						if (ex == null)
						{
							throw;
						}
					}
				}
				if (ex != null)
				{
					// A positive wait from the exception replaces the current wait. With a
					// negative one, a wait of 1000 is used for this pause and RecordRetry then
					// doubles it to 2000 for the next pause.
					bool flag3 = ex.GetRetryWaitTime() > 0;
					if (flag3)
					{
						this.retryWaitTime = ex.GetRetryWaitTime();
					}
					isdigit.Pause(this.retryWaitTime, 206, '\u0090');
					this.RecordRetry(ex);
				}
			}
			bool flag5 = flag;
			if (!flag5)
			{
				bool flag6 = this.state.Error != null;
				if (flag6)
				{
					throw this.state.Error;
				}
			}
		}
		public string GetName()
		{
			return this.name;
		}
		internal void SetConnection(EvdeFenConnection con)
		{
			this.dataConnection = con;
			this.retryWaitTime = RetryAdapter.GetRetryWaitTime(this.dataConnection);
			this.maxRetries = RetryAdapter.GetMaximumRetries(this.dataConnection);
		}
		private void Execute(ParallelOpsPageProvider.CallArguments arguments)
		{
			while (true)
			{
				// A null Feed fails both type checks and so reaches the UnsupportedOperation
				// throw.
				bool flag2 = arguments.Feed is MIRORELOperation;
				if (flag2)
				{
					this.ExecuteOperation((MIRORELOperation)arguments.Feed, arguments);
				}
				else
				{
					bool flag3 = arguments.Feed is string;
					if (!flag3)
					{
						break;
					}
					this.ExecuteScript((string)arguments.Feed, arguments);
				}
				return;
			}
			throw new MIRORELException(StatusCodes.UnsupportedOperation_text, ErrorCodes.UnsupportedOperation(name));
		}
		private void ExecuteOperation(MIRORELOperation operation, ParallelOpsPageProvider.CallArguments arguments)
		{
			arguments.Context.Call(operation, this.state.Item);
		}
		private void ExecuteScript(string scriptLocation, ParallelOpsPageProvider.CallArguments arguments)
		{
			object script = arguments.EngineContext.FindScript(scriptLocation);
			bool flag = script as MIRORELScript == null;
			if (flag)
			{
				throw new MIRORELException(StatusCodes.MIRORELScriptNotFound, ErrorCodes.MIRORELScriptNotFound);
			}
			// The casts require the context's input item to be a VectorMirorelItem, or an
			// InvalidCastException is thrown.
			MIRORELItem inputItem = (MIRORELItem)arguments.Context.GetInputItem();
			((VectorMirorelItem)inputItem).SetDirty(true);
			Utilities.CopyItem(this.state.Item, inputItem, false);
			((VectorMirorelItem)inputItem).SetDirty(false);
			// Inline script content is parsed and attached to the feed connection. Without
			// content, the script's resolved file path is called instead.
			bool flag2 = !Utilities.IsNullOrEmpty((script as MIRORELScript).FileContent);
			if (flag2)
			{
				XmlEventHandler handler = new XmlEventHandler((string)null);
				FeedContext connection = (FeedContext)((FeedContext2)arguments.Context).GetConnection();
				handler.Initialize(((MIRORELScript)script).BaseLocation, ((MIRORELScript)script).ScriptName, ((MIRORELScript)script).FileContent, null, null);
				handler.Attach(connection);
			}
			else
			{
				arguments.Context.Call(((MIRORELScript)script).ResolvedFilePath);
			}
		}
		private void RecordRetry(MIRORELRetryException ex)
		{
			this.retryCount++;
			bool flag = ex.GetRetryWaitTime() < 0;
			if (flag)
			{
				this.retryWaitTime *= 2;
			}
			this.state.Error = ex;
			bool flag2 = this.dataConnection != null;
			if (flag2)
			{
				this.dataConnection.Log(CoreLogMessages.LocalizedMessage("RetryConnectionWithException", new object[]
				{
					this.retryCount,
					Utilities.GetExceptionMessage(ex)
				}), 2);
			}
		}
		private MIRORELRetryException CreateRetryException(MIRORELException ex)
		{
			// Walks the inner-exception chain and returns the first retry exception; null tells
			// Run the failure is not retryable.
			Exception inner = RowSetWriter.GetInnerException<Exception>(ex, 357, 327);
			while (inner != null)
			{
				bool flag = inner is MIRORELRetryException;
				if (flag)
				{
					return (MIRORELRetryException)inner;
				}
				inner = RowSetWriter.GetInnerException<Exception>(inner, 859, 889);
			}
			return null;
		}
	}
}
