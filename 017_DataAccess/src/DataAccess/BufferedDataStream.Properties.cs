using System;
using System.Net.Sockets;

namespace DataAccess
{
	internal partial class BufferedDataStream : ConnectionBuffer, ICertificateHolder, IMessageSender
	{
		internal void SetTransportFlag(bool value)
		{
			transport.SetVerbose(value);
		}

		internal bool IsTransportReady()
		{
			return transport.GetVerbose();
		}

		internal bool GetText()
		{
			return transport.IsVerified();
		}

		internal void SetTransportMode(bool value)
		{
			transport.SetVerified(value);
		}

		public void SetCount3(int value)
		{
			state.Depth = value;
		}

		public int OpenFile()
		{
			return state.Depth;
		}

		public string GetCount()
		{
			return ServerName;
		}

		public void SetPrivateKey(string value)
		{
			ServerName = value;
		}

		public string GetException()
		{
			return state.Text;
		}

		public void SetLabel3(string value)
		{
			state.Text = value;
		}

		public void SetEnabled3(bool value)
		{
			state.IsResolved = value;
		}

		public bool CloseFile()
		{
			return state.IsResolved;
		}

		public void SetTransportOption(bool value)
		{
			transport.SetStrict(value);
		}

		public bool IsEstablished()
		{
			return transport.GetStrict();
		}

		public int GetTransportLimit()
		{
			return transport.GetRetryCount();
		}

		public void SetTransportLimit(int value)
		{
			transport.SetRetryCount(value);
		}

		public string GetShiftJisFlag()
		{
			return state.Encoding;
		}

		internal void StartSession()
		{
			// When no worker is set after PopThread, the callbacks are run directly.
			PopThread();
			if (Worker == null)
			{
				callbacks.Execute();
			}
		}

		internal override void Wait(int timeout)
		{
			object lockHandle = null;
			try
			{
				base.Wait(timeout);
				// The deadline is only checked when an index and a start time are set and the
				// stream is open; otherwise the wait ends with no reload.
				if (base.Index > 0 && Start2 > 0L && IsOpen())
				{
					// Deadline is Start2 plus Index intervals, all in Unix milliseconds. Example:
					// Start2 = 10000, Index 3, Interval 500 gives 11500; at 11600 or later
					// remaining is negative and the transport is loaded.
					long remaining = Start2 + base.Index * Interval - TimeHelper.GetUnixTimeMilliseconds();
					if (remaining <= 0L)
					{
						Load(false, false);
					}
				}
			}
			finally
			{
				// This runs even when the base wait throws, but only on the worker thread. Other
				// threads leave the transport, the callbacks and any pending error alone.
				if (NetworkHelper.GetThread() == Worker)
				{
					QueryParser3.Release<object>(lockHandle = CurrentValue, 795, 831);
					try
					{
						// The transport is reloaded while holding CurrentValue, and the hold is
						// released even if Reload throws.
						transport.Reload();
					}
					finally
					{
						QueryParser3.Release<object>(lockHandle, 824, 797);
					}
					// Callbacks run before the pending error is raised, so they still run when
					// ThrowPending throws.
					callbacks.Execute();
					((DeferredResult)this).ThrowPending();
				}
			}
		}

		public bool GetValue2()
		{
			return IsConnected3;
		}

		public void SetConnected2(bool value)
		{
			IsConnected3 = value;
		}

		public bool IsClosed2()
		{
			return IsClosed;
		}

		public void SetClosed(bool value)
		{
			object lockHandle;
			QueryParser3.Release<object>(lockHandle = CurrentValue, 186, 158);
			try
			{
				IsClosed = value;
				// Setting closed while a read is in progress applies the dirty state with false.
				// Clearing the flag does not.
				if (value && base.Reading)
				{
					ApplyDirtyState(false);
				}
				// At position 2 the transport's recording flag follows the closed value.
				if (state.Position == 2)
				{
					transport.SetRecording(value);
				}
			}
			finally
			{
				QueryParser3.Release<object>(lockHandle, 577, 612);
			}
		}

		public void SetReady(bool value)
		{
			object lockHandle;
			QueryParser3.Release<object>(lockHandle = CurrentValue, 769, 805);
			try
			{
				// Ready can only change at position 0 or 3; any other position throws error 211.
				if (state.Position != 0 && state.Position != 3)
				{
					throw new ProtocolException(211, ResponseParser.DecodeStringFromTable(0, 851919958, 'ë'));
				}
				IsFinal = value;
			}
			finally
			{
				QueryParser3.Release<object>(lockHandle, 108, 73);
			}
		}

		public bool IsReady()
		{
			return IsFinal;
		}

		public void SetUserName(string value)
		{
			localAddress = value;
		}

		public string GetUserName3()
		{
			return localAddress;
		}

		public string GetHostName()
		{
			return state.Name;
		}

		public bool IsAuthorized()
		{
			// Reads from base.Verbose on the fast path and from AllowRedirect otherwise, matching
			// where SetAuthorized writes.
			return CanUseFastPath() ? base.Verbose : AllowRedirect;
		}

		public void SetAuthorized(bool value)
		{
			if (CanUseFastPath())
			{
				base.Verbose = value;
			}
			else
			{
				AllowRedirect = value;
			}
		}

		public void CopyFrom(BufferedDataStream other)
		{
			AllowRedirect = other.AllowRedirect;
			base.Verbose = ((ConnectionBuffer)other).Verbose;
		}

		public bool IsSecure2()
		{
			return IsSecure;
		}

		public void SetSecure(bool value)
		{
			IsSecure = value;
		}

		public void SetState(int value)
		{
			object lockHandle;
			QueryParser3.Release<object>(lockHandle = CurrentValue, 242, 214);
			try
			{
				// Retries cannot change at positions 1 or 2. OnClosing runs only when the value
				// actually differs, so setting the same value again does nothing.
				if (state.Position == 1 || state.Position == 2)
				{
					throw new ProtocolException(212, ResponseParser.DecodeStringAlternate(6, 333548131, '\\'));
				}
				if (value != this.Retries)
				{
					this.Retries = value;
					this.OnClosing();
				}
			}
			finally
			{
				QueryParser3.Release<object>(lockHandle, 36, 1);
			}
		}

		public int IsActive()
		{
			return this.Retries;
		}

		public bool IsStateActive()
		{
			// Any retry value other than 3 counts as active.
			return this.Retries != 3;
		}

		internal virtual void UpdateMaxPacketSize()
		{
			// A retry value of 0 gives a max packet size of 1, so the size is never 0 from this
			// path. Any other value is copied as it is.
			this.MaxPacketSize = this.Retries == 0 ? 1 : this.Retries;
		}

		public bool HasCertChain()
		{
			return state.IsDeclared;
		}

		public void SetVisible(bool value)
		{
			state.IsDeclared = value;
		}

		public bool IsPaused()
		{
			return IsCompressed;
		}

		public void SetPaused(bool value)
		{
			IsCompressed = value;
		}

		public bool IsCertTrusted()
		{
			return state.IsStandalone;
		}

		public void SetActive2(bool value)
		{
			state.IsStandalone = value;
		}

		public Certificate GetServerCertificate()
		{
			return serverCertificate;
		}

		public Certificate GetSSLCert()
		{
			return ConnectionOptions;
		}

		public void SetSSLCert(Certificate certificate)
		{
			// Null is accepted and clears the certificate. A non-null certificate must have a
			// private key (error 223). In legacy mode its handle must also be non-zero (error
			// 281).
			if (certificate != null)
			{
				if (!certificate.HasPrivateKey())
				{
					throw new ProtocolException(223, MelmeTro.core.ConnectionOption.DecodeString(8, 1116050584, 7));
				}
				if (DeferredResult.IsLegacyMode && TDS.Core.TDS_ParamsFMt.IsSamePointer(certificate.GetStoreHandle(), IntPtr.Zero, 425, 420))
				{
					throw new ProtocolException(281, StringResolver.DecodeString(8L, null, 994138066, 7));
				}
			}
			ConnectionOptions = certificate;
		}

		public void SetCertName(string value)
		{
			object lockHandle;
			QueryParser3.Release<object>(lockHandle = CurrentValue, 332, 360);
			try
			{
				// A matching name turns legacy mode off and leaves Banner unchanged. Any other
				// name turns legacy mode on and stores the text in Banner.
				if (MelmeTro.core.j2cs.Converter.GetEqualsIgnoreCase(value, ReturnValueCommand.DecodeTableEntry(1079448495, 5, 5, 13L)))
				{
					DeferredResult.IsLegacyMode = false;
					return;
				}
				DeferredResult.IsLegacyMode = true;
				Banner = ByteConverter.EnsureText(value);
			}
			finally
			{
				QueryParser3.Release<object>(lockHandle, 388, 417);
			}
		}

		public string GetCertName()
		{
			// On the fast path a fixed name is returned and Banner is not consulted.
			if (CanUseFastPath())
			{
				return ReturnValueCommand.DecodeTableEntry(1079448489, 8, 3, 1L);
			}
			if (SmpSessionTable.KeysEqual<string, string>(Banner, ResponseParser.DecodeStringFromTable(4, 851956684, '.'), '̼', '͒'))
			{
				return StringResolver.DecodeString(13L, null, 994138090, 4);
			}
			return Banner;
		}

		public void SetPending(bool value)
		{
			Secure = value;
		}

		public bool IsPending2()
		{
			return Secure;
		}

		public virtual void SetSSLAuthenticateClients(bool value)
		{
		}

		public virtual bool IsCertValid()
		{
			return false;
		}

		public Certificate GetClientCertificate()
		{
			return clientCertificate;
		}

		public void SetCertPort(int value)
		{
			this.Port2 = value;
		}

		public int GetCertPort()
		{
			return this.Port2;
		}

		public string GetPassphrase()
		{
			return Alias;
		}

		public void SetPassphrase(string value)
		{
			Alias = value;
		}

		public void SetCertFlags(int value)
		{
			// Only when both bits of 12288 (0x3000) are set is the stream sealed. Sealing is never
			// undone here.
			if ((value & 12288) == 12288)
			{
				((DeferredResult)this).SetSealed(true);
			}
			this.Flags = value;
		}

		public int GetCertFlags()
		{
			return this.Flags;
		}

		public void SetCertLimit(int value)
		{
			this.BufferSize = value;
		}

		public int GetCertLimit()
		{
			return this.BufferSize;
		}

		public bool TryStart()
		{
			try
			{
				// Any exception from the native start is reported as false.
				return NativeBridge2.Start();
			}
			catch (Exception)
			{
				return false;
			}
		}

		public void ResolveEndpoint(string address, ref string host, ref int port)
		{
			try
			{
				// Exceptions are swallowed, so host and port keep whatever values they had before
				// the call.
				NativeBridge2.ResolveEndpoint(address, ref host, ref port);
			}
			catch (Exception)
			{
			}
		}

		public void SetProxy(EntryCache2 value)
		{
			state.Attributes = value;
		}

		public virtual void AttachSocket(Socket socket)
		{
			object lockHandle;
			QueryParser3.Release<object>(lockHandle = CurrentValue, 331, 367);
			try
			{
				// A socket can only be attached at position 0; otherwise error 211 is thrown.
				if (state.Position != 0)
				{
					throw new ProtocolException(211, ResponseParser.DecodeStringFromTable(6, 851919952, 'ò'));
				}
				transport.SetTag((object)socket);
			}
			finally
			{
				QueryParser3.Release<object>(lockHandle, 999, 962);
			}
		}

		public void Disconnect()
		{
			this.Disconnect(false);
		}
	}
}
