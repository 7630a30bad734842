/*
 * Runs a command over a session and forwards its connection, error, stdout and stderr callbacks to
 * an ISexecEvents sink, when one was supplied. WriteHeader appends the value from GetStopRequested
 * to the command unless the command already ends with it, then stores the command in Target. It
 * opens a session, sends the command and, when Counter is positive, blocks in WaitForExit until
 * IsFinished. ReadValue answers two special queries, one reporting IsFinished and one waiting for
 * the run to end, and hands every other query to the base class.
 */
using System;
using System.Threading;

namespace DataAccess
{
	internal sealed class SexecClient : StreamWriterBase
	{
		/// <summary>
		/// Holds the typed sink; it stays null if the caller's sink lacks ISexecEvents, so every
		/// forwarding method checks it first.
		/// </summary>
		private XteaCore.EventHolder eventHolder;

		static SexecClient()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}

		public SexecClient(object eventSink, object owner) : base(eventSink, owner)
		{
			this.eventHolder = new XteaCore.EventHolder();
			this.eventHolder.Events = null;
			if (eventSink is nsoftware.core.ISexecEvents)
			{
				this.eventHolder.Events = (nsoftware.core.ISexecEvents)eventSink;
			}
			this.SetStopRequested(true);
			this.SetKeepAlive(true);
			IsActive8 = false;
		}

		public override void InitializeState()
		{
			base.InitializeState();
			// Reinitialising clears IsActive8 again, matching the constructor.
			IsActive8 = false;
		}

		public override void SetEventSinks(object eventSink)
		{
			if (eventSink is nsoftware.core.ISexecEvents)
			{
				this.eventHolder.Events = (nsoftware.core.ISexecEvents)eventSink;
			}
			// A new sink without ISexecEvents leaves the old typed sink in place; only
			// ClearEventSinks removes it.
			base.SetEventSinks(eventSink);
		}

		public override void ClearEventSinks()
		{
			this.eventHolder.Events = null;
			base.ClearEventSinks();
		}

		protected internal override string ReadValue(QueryParser query)
		{
			object result;
			// First special query: answers with IsFinished converted to text.
			if (query.ContainsValue(ResponseParser.DecodeStringAlternate(7, 333566493, '¬')))
			{
				result = SubExpressionWrapper.ToText<object>((object)IsFinished, 'ɀ', 515);
				return (string)result;
			}
			// Second special query: blocks until the run finishes, resets the session even if
			// waiting throws, and then returns a fixed string.
			if (query.ContainsValue(StringResolver.DecodeString(9L, null, 994101473, 6)))
			{
				try
				{
					this.WaitForExit();
				}
				finally
				{
					this.ResetSession();
				}
				result = ResponseParser.DecodeStringAlternate(7, 333513045, '\u0097');
				return (string)result;
			}
			result = base.ReadValue(query);
			return (string)result;
		}

		public override void WriteHeader(string command)
		{
			bool restoreFlag = false;
			object syncRoot;
			// Payload is captured in syncRoot so that the same object reaches Monitor.Exit at the
			// end.
			QueryParser3.Release<object>(syncRoot = Payload, 458, 494);
			try
			{
				// restoreFlag records that DontRoute is set only for this call (state not complete
				// and Counter positive), so the finally block can turn it off again.
				restoreFlag = !this.IsStateComplete() && ((ConnectionHandler2)this).Counter > 0;
				// A null or empty command returns at once without sending anything, though the
				// finally blocks still run.
				if (command == null || execmodel.ExistsExecutor.GetLength<string>(command, '϶', 'ς') <= 0)
				{
					return;
				}
				try
				{
					try
					{
						this.GetWorkerThread();
						if (!StringMatcher2.EndsWith<string, string>(command, this.GetStopRequested(), 'ˌ', 'ʭ'))
						{
							command = QueryPreparationStatement.ConcatenateValues<string, string>(command, this.GetStopRequested(), 811, 829);
						}
						base.Target = command;
						if (!this.IsStateComplete())
						{
							this.SetDontRoute(true);
						}
						if (!this.IsStateComplete())
						{
							this.ScheduleCheck();
						}
						// With Counter at zero no waiting happens here, so the session is reset
						// before a new one is opened.
						if (((ConnectionHandler2)this).Counter == 0)
						{
							this.ResetSession();
						}
						Sink = this.OpenSession3(MelmeTro.core.ConnectionOption.DecodeString(5, 1116072210, 0));
						this.SendAttachment(Sink, MelmeTro.core.ConnectionOption.DecodeString(14, 1116074849, 3), base.Target);
						base.GetKeepAlive();
						if (!StringDecoder.IsNullOrEmpty(Source))
						{
							this.SetKeyFile(Source);
						}
						Sink.InitializeSession();
						// When Counter is positive the call blocks until the run finishes;
						// otherwise it returns right after starting.
						if (((ConnectionHandler2)this).Counter > 0)
						{
							this.WaitForExit();
						}
					}
					catch (Exception ex)
					{
						// Failures are wrapped with code 1033 and a prefixed message, except code
						// 301, which keeps its own message; ThrowPendingError runs in the finally
						// after cleanup.
						string message = QueryPreparationStatement.ConcatenateValues<string, string>(MelmeTro.Formatters.toitalic.DecodeString(991480175, 'ë', 4), AppException.GetMessage(ex), 916, 898);
						if (ex is AppException && ((AppException)ex).GetCode() == 301)
						{
							message = AppException.GetMessage(ex);
						}
						this.ReportException(new AppException(ex, 1033, message));
					}
				}
				finally
				{
					if (restoreFlag)
					{
						this.SetDontRoute(false);
					}
					if (((ConnectionHandler2)this).Counter > 0)
					{
						this.ResetSession();
					}
					((DataChannelBase)this).ThrowPendingError();
				}
			}
			finally
			{
				Monitor.Exit(syncRoot);
			}
		}

		private void WaitForExit()
		{
			object syncRoot;
			QueryParser3.Release<object>(syncRoot = Payload, 804, 768);
			try
			{
				// Calls ScheduleCheck until IsFinished is true; if the state stops being complete
				// first, Sink is dropped and error 1001 is thrown.
				while (!IsFinished)
				{
					this.ScheduleCheck();
					if (IsFinished)
					{
						break;
					}
					if (!this.IsStateComplete())
					{
						Sink = null;
						throw new AppException(1001, (string)ReturnValueCommand.DecodeTableEntry(1079320136, 24, 4, 2L));
					}
				}
				try
				{
					try
					{
						// After the run finishes, an AppException from CanCommit is passed to
						// FireError instead of being thrown, and Sink is cleared either way.
						if (Sink != null)
						{
							Sink.CanCommit();
						}
					}
					catch (AppException ex)
					{
						FireError(ex.GetCode(), ex.GetDescription());
					}
				}
				finally
				{
					Sink = null;
				}
			}
			finally
			{
				QueryParser3.Release<object>(syncRoot, 372, 337);
			}
		}

		public override void OnConnected(int statusCode, string description)
		{
			if (this.eventHolder.Events != null)
			{
				this.eventHolder.Events.FireConnected(statusCode, description);
			}
		}

		public override void OnDisconnected(int statusCode, string description)
		{
			if (this.eventHolder.Events != null)
			{
				this.eventHolder.Events.FireDisconnected(statusCode, description);
			}
		}

		public override void FireError(int errorCode, string description)
		{
			if (this.eventHolder.Events != null)
			{
				this.eventHolder.Events.FireError(errorCode, description);
			}
		}

		/// <summary>
		/// Stderr data goes to FireStderr here and stdout data goes to FireStdout in WriteFinal;
		/// both are dropped when no sink is set.
		/// </summary>
		public override void WriteBlock(byte[] text)
		{
			if (this.eventHolder.Events != null)
			{
				this.eventHolder.Events.FireStderr(text);
			}
		}

		public override void WriteFinal(byte[] text)
		{
			if (this.eventHolder.Events != null)
			{
				this.eventHolder.Events.FireStdout(text);
			}
		}
	}
}
