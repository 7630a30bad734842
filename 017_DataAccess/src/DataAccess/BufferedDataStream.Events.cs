/*
 * Handles certificate checks and session lifecycle events for a buffered connection and reports
 * them to a connection observer. Each entry point that checks Worker first tests whether it runs
 * on that thread; if not, it stores its arguments in callbacks, blocks in WaitForCallbacks and
 * returns without acting. Success moves state.Position to 2 and failure to 0, and the reader's
 * node flag mirrors that. ReportFailure and FinishRequest both finish through ProcessResult and
 * then set State to 3. The observer hooks do nothing while connectionObserver is null.
 */
using System;

namespace DataAccess
{
	internal partial class BufferedDataStream : ConnectionBuffer, ICertificateHolder, IMessageSender
	{
		/// <summary>
		/// accept is a one-element flag read and written in place, so the caller and Listener see
		/// the decision. Checks run in order: Secure accepts outright, then the expected server
		/// certificate, then Payload. Each check runs only while accept[0] is still false.
		/// </summary>
		public virtual void SendMessage(byte[] certEncoded, string fingerprint, string issuer, string status, bool[] accept)
		{
			// Calls from other threads are handed to the worker thread, so the checks below only
			// run on Worker.
			if (Worker != null && NetworkHelper.GetThread() != Worker)
			{
				this.callbacks.SetRequestData(certEncoded, fingerprint, issuer, status, accept);
				this.WaitForCallbacks();
				return;
			}
			Certificate expected = this.GetServerCertificate() as Certificate;
			Certificate received = new Certificate(certEncoded);
			byte[] encoded;
			if (Secure)
			{
				accept[0] = true;
			}
			else if (expected != null)
			{
				encoded = expected.GetEncoded();
				// An empty encoding gives nothing to compare, so it leaves the flag unchanged.
				if (!accept[0] && encoded.Length > 0)
				{
					if (ByteConverter.BytesEqual(encoded, CachedBytes))
					{
						accept[0] = true;
					}
					else
					{
						accept[0] = ByteConverter.CompareDigests(encoded, received.GetEncoded());
					}
				}
			}
			if (!accept[0] && Payload != null)
			{
				encoded = Payload.GetEncoded();
				if (encoded.Length > 0)
				{
					if (ByteConverter.BytesEqual(encoded, CachedBytes))
					{
						accept[0] = true;
					}
					else
					{
						accept[0] = ByteConverter.CompareDigests(encoded, received.GetEncoded());
					}
				}
			}
			// The received certificate is stored whether or not it was accepted.
			clientCertificate = received;
			if (Listener != null)
			{
				// Listener gets the flag after the built-in checks and can still change it.
				Listener.SendMessage(certEncoded, fingerprint, issuer, status, accept);
			}
		}

		/// <summary>
		/// A null error is the success path, where the transport handler's current owner may
		/// replace PendingRequest.
		/// </summary>
		internal void ReportFailure(ProtocolException error)
		{
			if (Worker != null && NetworkHelper.GetThread() != Worker)
			{
				this.callbacks.Reset(error);
				this.WaitForCallbacks();
				return;
			}
			if (error == null)
			{
				this.SendMessage(nsoftware.IPWorks.ECertMgr.Ⴍ(7, 2, 675232038), this.PendingException);
				if (this.transport.GetHandler() != null)
				{
					object current = this.transport.GetHandler().GetOwner();
					if (current != null && current != this.PendingRequest)
					{
						// The previous state value is disposed before it is overwritten, since
						// nothing else holds it afterwards.
						if (this.state.Value is IDisposable)
						{
							((IDisposable)this.state.Value).Dispose();
						}
						this.state.Value = current;
						this.PendingRequest = current;
					}
				}
			}
			else
			{
				CaptureException(error);
				this.SendMessage("Handling session event.", this.PendingException);
				try
				{
					this.Load(false, false);
				}
				catch (ProtocolException)
				{
				}
			}
			// With no error and Position already 2, ProcessResult(null) runs again, sets Position
			// to 2 and notifies the observer again.
			if (this.state.Position == 2 || error != null)
			{
				this.ProcessResult(error);
			}
			this.State = 3;
		}

		internal void ForwardError(ProtocolException error, object sender, object args)
		{
			if (error != null)
			{
				this.SendMessage(nsoftware.IPWorks.ECertMgr.Ⴍ(11, 3, 675232039), this.PendingException);
				CaptureException(error);
			}
			this.SendMessage("Handling session authentication message.", this.PendingException);
			this.FinishRequest(error, sender, args, true);
		}

		internal void FinishRequest(ProtocolException error, object sender, object args, bool notify)
		{
			// Load runs first to clear a pending exception; the transport is trusted only if none
			// remains afterwards.
			if (this.PendingException != null)
			{
				try
				{
					this.Load(false, false);
				}
				catch (ProtocolException)
				{
				}
			}
			if (this.PendingException == null)
			{
				this.transport.SetTrusted(true);
				this.transport.Release();
				try
				{
					this.Load(false, false);
				}
				catch (ProtocolException)
				{
				}
			}
			if (this.state.Position == 2 || error != null)
			{
				this.ProcessResult(error);
			}
			this.State = 3;
		}

		/// <summary>
		/// Sets ready before notifying, so the observer sees the stream as ready while OnFinished
		/// runs.
		/// </summary>
		private void StartSession2()
		{
			this.ready = true;
			this.OnReadyToSend();
		}

		public void SendMessage(string message, ProtocolException error)
		{
			// Status messages are dropped unless state.IsEscaped is set.
			if (this.state.IsEscaped)
			{
				if (Worker != null && NetworkHelper.GetThread() != Worker)
				{
					this.callbacks.SetKeyAndResult(message, error);
					this.WaitForCallbacks();
					return;
				}
				if (error != null)
				{
					this.WriteRecord(message, error.GetErrorCode(), error.GetErrorMessage(), ResponseParser.DecodeStringAlternate(7, 333513045, '¬'));
					return;
				}
				this.WriteRecord(message, 0, ReturnValueCommand.DecodeTableEntry(1079453175, 3, 4, 8L), ResponseParser.DecodeStringAlternate(0, 333513042, '\u001A'));
			}
		}

		public void ProcessResult(ProtocolException error)
		{
			if (Worker != null && NetworkHelper.GetThread() != Worker)
			{
				this.callbacks.SetResult(error);
				this.WaitForCallbacks();
				return;
			}
			// A null error gives Position 2 and any error gives 0; that value also sets the
			// reader's node flag.
			int disconnectReasonCode = (error == null) ? 2 : 0;
			this.state.Position = disconnectReasonCode;
			if (this.reader != null)
			{
				this.reader.SetNodeFlag(this.state.Position == 2);
			}
			if (error != null)
			{
				this.StoreValue(error.GetErrorCode(), error.GetErrorMessage());
				return;
			}
			this.StoreValue(0, ReturnValueCommand.DecodeTableEntry(1079453175, 1, 4, 3L));
			// The ready notification needs a reader with a nonzero node level that is enabled.
			if (this.reader != null && this.reader.GetNodeLevel() != 0 && this.reader.IsEnabled())
			{
				this.StartSession2();
			}
		}

		public void CloseSession(ProtocolException error)
		{
			if (Worker != null && NetworkHelper.GetThread() != Worker)
			{
				this.callbacks.SetFault(error);
				this.WaitForCallbacks();
				return;
			}
			// State, Position and the reader flag are reset before the observer hears of the
			// close.
			this.State = 0;
			this.state.Position = 0;
			if (this.reader != null)
			{
				this.reader.SetNodeFlag(false);
			}
			this.SendMessage(ResponseParser.DecodeStringFromTable(6, 851921688, '"'), error);
			if (error != null)
			{
				this.WriteSection(error.GetErrorCode(), error.GetErrorMessage());
			}
			else
			{
				this.WriteSection(0, ReturnValueCommand.DecodeTableEntry(1079453179, 19, 8, 4L));
			}
		}

		public virtual void StoreValue(int code, string text)
		{
			if (this.connectionObserver != null)
			{
				this.connectionObserver.OnConnected(code, text);
			}
		}

		/// <summary>
		/// detail is not passed on, because OnStatus takes only the message, code and text.
		/// </summary>
		public virtual void WriteRecord(string message, int code, string text, string detail)
		{
			if (this.connectionObserver != null)
			{
				this.connectionObserver.OnStatus(message, code, text);
			}
		}

		public virtual void WriteBlock(byte[] data, bool endOfLine)
		{
			if (this.connectionObserver != null)
			{
				this.connectionObserver.OnData(data, endOfLine);
			}
		}

		/// <summary>
		/// Has no body, so chunks are ignored unless a subclass overrides it.
		/// </summary>
		public virtual void OnChunk(int code, byte[] data)
		{
		}

		public override void OnError(int code, string text)
		{
			if (this.connectionObserver != null)
			{
				this.connectionObserver.OnError(code, text);
			}
		}

		public virtual void OnReadyToSend()
		{
			if (this.connectionObserver != null)
			{
				this.connectionObserver.OnFinished();
			}
		}

		public virtual void WriteSection(int code, string text)
		{
			if (this.connectionObserver != null)
			{
				this.connectionObserver.OnDisconnected(code, text);
			}
		}
	}
}
