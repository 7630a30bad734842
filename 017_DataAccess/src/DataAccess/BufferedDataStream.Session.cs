using System;

namespace DataAccess
{
	internal partial class BufferedDataStream : ConnectionBuffer, ICertificateHolder, IMessageSender
	{
		private bool TryExecute(int timeoutSeconds)
		{
			object syncRoot = this.CurrentValue;
			QueryParser3.Release<object>(syncRoot, 263, 291);
			try
			{
				bool fastPath = this.CanUseFastPath();
				try
				{
					this.state.HasValue = true;
					ChannelBase2 channel;
					ChannelSession4 session = null;
					SChannelSession command = null;
					if (fastPath)
					{
						session = new ChannelSession4(this.state.IsDeclared, this.GetCertLimit());
						session.SetDomain(this.state.Prefix);
						session.SetDescription(this.ServerName);
						session.SetToken(this.state.Text);
						session.SetLabel(this.SessionToken);
						session.SetHasValue(this.state.IsEmpty);
						session.SetLength(this.Mode);
						session.SetQuery(this.state.Version);
						// A pending request is kept only if it matches the session kind this path
						// builds.
						if (this.PendingRequest != null && !(this.PendingRequest is CacheEntry2))
						{
							this.PendingRequest = null;
						}
						channel = session;
					}
					else
					{
						command = new SChannelSession(this.state.IsDeclared, this.state.IsStandalone, this.GetCertPort(), this.GetCertName(), this.GetCertLimit(), this.IsSecure, this.RetryCount, this.AllowRedirect);
						command.SetLabel(this.SessionToken);
						if (this.PendingRequest != null && !(this.PendingRequest is SessionHandle))
						{
							this.PendingRequest = null;
						}
						channel = command;
					}
					channel.SetStream(this);
					channel.SetCompletionHandler(this.ConnectionOptions);
					channel.SetSecure(this.IsCertValid());
					channel.SetOwner(this.PendingRequest);
					channel.SetProgressHandler(this.state.Attributes);
					channel.SetFlags(this.Flags);
					channel.SetHost(this.state.IsDeclared ? this.GetText2() : this.ResolvePath());
					channel.SetIsReady(this.IsSecure);
					channel.SetIsClosed(fastPath ? base.Verbose : this.AllowRedirect);
					channel.SetKey(this.Alias);
					channel.SetEnabled(this.IsCompressed);
					this.transport.SetHandler(channel);
					// With no positive timeout the channel is only handed to the transport; no
					// reply is awaited and ResultText is left unchanged.
					if (timeoutSeconds <= 0)
					{
						return true;
					}
					// For example, a timeout of 30 gives a deadline 30000 ms after now.
					long deadline = TimeHelper.GetUnixTimeMilliseconds() + timeoutSeconds * 1000;
					// The loop ends once State reaches 3 or Position moves from this snapshot, so
					// any reply counts, not only a final one.
					int position = this.state.Position;
					while (this.State != 3 && this.state.Position == position)
					{
						// The remaining time is recomputed on each pass, so repeated wakeups never
						// extend the overall deadline.
						this.Wait((int)(deadline - TimeHelper.GetUnixTimeMilliseconds()));
					}
					// A Position still at 0 after waiting means no reply arrived at all.
					if (this.state.Position == 0)
					{
						throw new ProtocolException(32000, ResponseParser.DecodeStringAlternate(1, 333548625, '\u0012'));
					}
					if (fastPath)
					{
						if (session.LastError != null)
						{
							throw session.LastError;
						}
						this.ResultText = session.GetAlias();
					}
					else
					{
						if (command.GetException() != null)
						{
							throw command.GetException();
						}
						this.ResultText = command.GetResult();
					}
					return true;
				}
				finally
				{
					// HasValue marks an execution in progress and is cleared even when the request
					// throws.
					this.state.HasValue = false;
				}
			}
			finally
			{
				QueryParser3.Release<object>(syncRoot, 651, 686);
			}
		}

		private void Initialize()
		{
			this.UpdateStart();
			if (this.reader != null && this.reader.GetNodeLevel() != 0 && this.reader.IsEnabled())
			{
				this.SendMessage(ResponseParser.DecodeStringAlternate(1, 333548646, '{'), (ProtocolException)null);
			}
			this.SendMessage(MelmeTro.core.ConnectionOption.DecodeString(13, 1116049923, 7), (ProtocolException)null);
			this.CloseSession();
		}

		private void CloseSession()
		{
			try
			{
				this.transport.SetReload(false);
				bool succeeded = true;
				// The timeout defaults to 20 unless Deadline is set, and a positive OpenFile
				// result overrides both.
				int timeout = this.Deadline != 0L ? this.Position : 20;
				if (this.OpenFile() > 0)
				{
					timeout = this.OpenFile();
				}
				switch (this.MaxPacketSize)
				{
				case 1:
					succeeded = this.TryExecute(timeout);
					break;
				case 2:
					switch (this.State)
					{
					// State 0 switches to state 2 and returns early, skipping the flush and result
					// reporting below.
					case 0:
						this.State = 2;
						this.transport.SetKeyBytes(DeferredResult.CrLf);
						this.transport.SetReload(true);
						return;
					case 1:
						succeeded = this.TryExecute(timeout);
						break;
					}
					break;
				case 3:
					break;
				default:
					NetworkHelper.PulseAll(this.CurrentValue);
					break;
				}
				// Cases 3 and default leave succeeded true, so they still flush and report.
				if (succeeded)
				{
					this.ApplyLineSettings();
					this.ProcessResult(null);
					this.transport.SetReload(this.state.IsComplete);
				}
			}
			catch (Exception ex)
			{
				this.CaptureException(ex);
				this.ProcessResult(base.GetException());
				// A ProtocolException while resetting the transport is ignored so the captured
				// failure remains the one reported.
				try
				{
					this.transport.SetPair(false, false);
				}
				catch (ProtocolException)
				{
				}
			}
		}

		internal void WaitForCallbacks()
		{
			NetworkHelper.PulseAll(this.CurrentValue);
			// Polls in steps of 20 until the callbacks are idle or an exception is pending.
			while (this.PendingException == null && !this.callbacks.IsIdle())
			{
				NetworkHelper.Wait(this.CurrentValue, 20);
			}
		}

		private void SendBuffer(byte[] data, bool isFinal)
		{
			// Compressed is true only while this send runs and is reset even on failure.
			base.Compressed = true;
			try
			{
				if (data != null && data.Length > 0)
				{
					this.state.PendingToken.SetBytes(data);
				}
				// Only whole chunks are sent; a remainder smaller than ChunkSize stays queued. For
				// example, ChunkSize 4096 and 10000 queued bytes send two chunks and keep 1808.
				while (this.state.PendingToken.GetPosition() >= ChunkSize && this.state.PendingToken.GetPosition() > 0)
				{
					if (ChunkSize > 0)
					{
						byte[] chunk = (byte[])this.state.PendingToken.GetRange(0, ChunkSize);
						this.state.PendingToken = (ByteBuffer2)this.state.PendingToken.RemoveRange(0, ChunkSize);
						this.WriteBlock(chunk, false);
					}
					else
					{
						data = this.state.PendingToken.ToArray();
						this.state.PendingToken.ResetBuffer();
						this.WriteBlock(data, isFinal);
					}
				}
			}
			finally
			{
				base.Compressed = false;
			}
		}

		public override void Flush()
		{
			object syncRoot = this.CurrentValue;
			QueryParser3.Release<object>(syncRoot, 995, 967);
			try
			{
				try
				{
					// A ProtocolException from Load is ignored so FinishFlush still runs.
					this.Load(false, false);
				}
				catch (ProtocolException)
				{
				}
				this.FinishFlush();
			}
			finally
			{
				QueryParser3.Release<object>(syncRoot, 444, 409);
			}
		}

		internal void SendText(string a)
		{
			this.SendName(a);
		}

		public virtual void OnClosing()
		{
		}

		public virtual void SendName(string a)
		{
			// Without a worker, or on the worker itself, the listener is called directly; other
			// threads queue the name and wait.
			if (base.Worker == null || NetworkHelper.GetThread() == base.Worker)
			{
				if (this.Listener != null)
				{
					this.Listener.SendName(a);
				}
			}
			else
			{
				this.callbacks.SetName(a);
				this.WaitForCallbacks();
			}
		}

		internal void OpenConnection(byte[] a, string b, string c, string d, bool[] e)
		{
			this.SendMessage(a, b, c, d, e);
		}
	}
}
