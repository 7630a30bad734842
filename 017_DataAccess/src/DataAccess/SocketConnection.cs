/*
 * Runs a TCP listener. Connect3 resolves the host, creates a socket, applies address-reuse
 * options, then binds and listens. When settings.Ⴄ is non-empty it may walk through ports returned
 * by ႤႠႠ until a bind succeeds. It then starts a worker thread running GetStopRequested, which
 * accepts connections in a loop and passes each socket to the abstract TryConnect and
 * TryConfigureSocket. Shutdown, the setters and the getters share the Connected flag under a lock
 * on Payload. The worker sets that flag, and Shutdown clears it to stop the loop.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading;
using MelmeTro.core;
using TDS.Core;

namespace DataAccess
{
	internal abstract partial class SocketConnection : ProtocolSession2
	{
		/// <summary>
		/// Starts idle with no worker or socket; currentPort -1 is also the value SetAddress
		/// restores, so ႤႠႠ starts its walk from the same point.
		/// </summary>
		internal SocketConnection(object a, object b) : base(a, b)
		{
			this.Worker = null;
			this.listenSocket = null;
			this.Active = true;
			this.Backlog = 0;
			this.Connected = false;
			this.Listening = false;
			this.Reconnecting = false;
			this.settings.Ⴄ = ResponseParser.DecodeStringAlternate(1, 333513043, '\u0080') as string;
			this.currentPort = -1;
			this.settings.Ⴓ = false;
		}

		internal SocketConnection(object a) : this(null, a)
		{
		}

		/// <summary>
		/// Each branch matches one option name: with no separator it returns the current value as
		/// text, otherwise it stores the value from ValidateTokens and returns a fixed reply. Names
		/// that match nothing go to the base class.
		/// </summary>
		protected internal override string ReadValue(QueryParser a)
		{
			if (a.ContainsValue(ConnectionOption.DecodeString(6, 1116052206, 0)))
			{
				if (a.HasNoSeparator())
				{
					return SubExpressionWrapper.ToText<object>(this.GetStatusDetail(), 'Ό', 975) as string;
				}
				this.SetKeepAlive4(a.ValidateTokens());
				return ResponseParser.DecodeStringAlternate(3, 333513041, '\u0019');
			}
			if (a.ContainsValue(ResponseParser.DecodeStringFromTable(0, 851919571, 'é')))
			{
				if (a.HasNoSeparator())
				{
					return this.GetStatusDetail() ? TDS_Token.DecodeCachedString(typeof(ExpressionNode), 3, 1094166848) : ReturnValueCommand.DecodeTableEntry(1079452923, 29, 2, 13L);
				}
				// This name is the inverse of the first one: parsing true stores false in Active,
				// and reading returns one of two texts chosen by Active.
				this.SetKeepAlive4(!a.ValidateTokens());
				return ResponseParser.DecodeStringAlternate(3, 333513041, '\u0019');
			}
			if (a.ContainsValue(ResponseParser.DecodeStringAlternate(7, 333547310, '\u0005')) && a.HasNoSeparator())
			{
				// Read-only: reports the listening socket's OS handle, or a fixed text when no
				// socket is open.
				if (this.listenSocket != null && this.listenSocket.Handle != IntPtr.Zero)
				{
					return this.listenSocket.Handle.ToString();
				}
				return ResponseParser.DecodeStringAlternate(7, 333513045, '\u0083');
			}
			if (a.ContainsValue(DaemonDataSourceFactory.ResolveName('\u0088', 7, 1485172530, typeof(nsoftware.IPWorks.DefaultEWhoisEvents))))
			{
				if (a.HasNoSeparator())
				{
					return SubExpressionWrapper.ToText<object>(this.settings.Ⴓ, 'Ȍ', 591) as string;
				}
				this.settings.Ⴓ = a.ValidateTokens();
				return ResponseParser.DecodeStringAlternate(3, 333513041, '\u0019');
			}
			return base.ReadValue(a);
		}

		/// <summary>
		/// Passing false only stops a running listener. Passing true also stops any running
		/// listener first, so each call rebuilds the socket from the current settings.
		/// </summary>
		public virtual void Connect3(bool a)
		{
			if (!a)
			{
				if (this.Connected)
				{
					this.PumpWorker();
				}
				return;
			}
			if (this.Connected)
			{
				this.PumpWorker();
			}
			this.UpdateChunkSize();
			// In modes 0 and 1, GetMode must be set, or error 282 is thrown before any socket
			// work.
			if (this.GetMode2() == 1 || this.GetMode2() == 0)
			{
				if (this.GetMode() == null)
				{
					throw new AppException(282, (string)StringResolver.DecodeString(2L, null, 994137353, 3));
				}
				ProtocolSession2.ValidateUserName(((DataChannelBase)this).IsActive(), this.GetUserName());
			}
			IPAddress ipaddress = null;
			string host = this.GetHostName2();
			int port = this.GetDataLength();
			Exception error = null;
			try
			{
				// Starts from the wildcard address, IPv6Any when IsSecureChannel is true; a failed
				// TryParse nulls it, and the DNS result replaces it.
				ipaddress = this.IsSecureChannel() ? IPAddress.IPv6Any : IPAddress.Any;
				if (host.Length > 0 && !IPAddress.TryParse(EvdeFen.Functions.UPPER.TrimText<string>(host, 134, 198), out ipaddress))
				{
					IPHostEntry iphostEntry = Converter2.GetHostEntry<string>(host, 'ʦ', 'ʖ');
					if (iphostEntry != null && iphostEntry.AddressList.Length > 0)
					{
						ipaddress = iphostEntry.AddressList[0];
						// Prefers the first address whose family matches the channel (IPv6 if
						// secure, else IPv4), falling back to the first entry. If DNS returns
						// nothing, no socket is created here.
						for (int i = 0; i < iphostEntry.AddressList.Length; i++)
						{
							if (iphostEntry.AddressList[i].AddressFamily == (this.IsSecureChannel() ? AddressFamily.InterNetworkV6 : AddressFamily.InterNetwork))
							{
								ipaddress = iphostEntry.AddressList[i];
								break;
							}
						}
						this.listenSocket = new Socket(ipaddress.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
					}
				}
				else
				{
					this.listenSocket = new Socket(ipaddress.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
				}
			}
			catch (Exception ex)
			{
				this.listenSocket = null;
				error = ex;
			}
			try
			{
				// Retries with the local address only when no socket exists yet, no host was given
				// and Reconnecting is set.
				if (this.listenSocket == null && string.IsNullOrEmpty(host) && this.Reconnecting)
				{
					ipaddress = HostAddressResolver.GetLocalAddress();
					this.listenSocket = new Socket(ipaddress.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
				}
			}
			catch (Exception ex2)
			{
				this.listenSocket = null;
				error = ex2;
			}
			if (this.listenSocket == null)
			{
				string message = (string)StringResolver.DecodeString(10L, null, 994137416, 8);
				if (error != null)
				{
					message = ConditionNormalizer2.ConcatOrReplace<string, string, string>(message, MIMEPart.Ⴃ(null, 8, '@', 278957402), AppException.GetMessage(error), 'ʏ', 741) as string;
				}
				else
				{
					message = QueryPreparationStatement.ConcatenateValues<string, string>(message, TDS_Token.DecodeCachedString(typeof(execmodel.JoiningRowCache), 4, 1094158634), 25, 15) as string;
				}
				// Errors that are SocketExceptions keep their socket error code; any other failure
				// reports code 0.
				throw new AppException((error is SocketException) ? AppException.GetErrorCode(error) : 0, message);
			}
			try
			{
				try
				{
					// Opens dual-stack listening on IPv6 when GetStreamCount is 2; platforms that
					// refuse the option are ignored.
					if (ipaddress.AddressFamily == AddressFamily.InterNetworkV6 && this.GetStreamCount() == 2)
					{
						this.listenSocket.SetSocketOption(SocketOptionLevel.IPv6, SocketOptionName.IPv6Only, false);
					}
				}
				catch (Exception)
				{
				}
				try
				{
					if (ScriptBuilder.ResolveType<string>(ConnectionOption.DecodeString(10, 1116041345, 0), false, 723, 654) == null)
					{
						this.listenSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ExclusiveAddressUse, this.Active ? 1 : 0);
					}
				}
				catch (TypeLoadException)
				{
				}
				// Keeps ReuseAddress opposite to Active: Active true leaves reuse off, Active
				// false turns it on. Any failure in this block drops the socket and throws.
				bool reuseOff = (int)this.listenSocket.GetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress) != 1;
				if (reuseOff != this.Active)
				{
					this.listenSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, this.Active ? 0 : 1);
				}
			}
			catch (Exception ex3)
			{
				this.listenSocket = null;
				string message2 = QueryPreparationStatement.ConcatenateValues<string, string>(MIMEPart.Ⴃ(null, 7, 'b', 278922526), AppException.GetMessage(ex3), 751, 761) as string;
				throw new AppException((ex3 is SocketException) ? AppException.GetErrorCode(ex3) : 0, message2);
			}
			if (this.settings.Ⴄ != null && this.settings.Ⴄ.Length > 0)
			{
				this.currentPort = ႤႠႠ(this.settings.Ⴄ, this.currentPort);
				port = this.currentPort;
			}
			// firstPort lets the loop detect that ႤႠႠ has come back to where it started, so the
			// walk cannot loop forever.
			int firstPort = this.currentPort;
			while (true)
			{
				try
				{
					this.listenSocket.Bind(new IPEndPoint(ipaddress, port));
					// A Backlog of 0 means the default queue length of 50.
					this.listenSocket.Listen((this.Backlog == 0) ? 50 : this.Backlog);
					this.currentPort = port;
					break;
				}
				catch (Exception ex4)
				{
					int code = AppException.GetErrorCode(ex4);
					string message3 = QueryPreparationStatement.ConcatenateValues<string, string>(StringResolver.DecodeString(12L, null, 994137442, 3), AppException.GetMessage(ex4), 260, 274) as string;
					// With no settings.Ⴄ a single bind failure is fatal.
					if (this.settings.Ⴄ == null || this.settings.Ⴄ.Length == 0)
					{
						this.listenSocket = null;
						throw new AppException(code, message3);
					}
					// Otherwise the next port is tried. For example, if binding 5000 fails and ႤႠႠ
					// returns 5001, FireError reports the failure and 5001 is tried. A return of
					// -1, or a return back to firstPort, ends the walk with the last error.
					int next = this.currentPort = ႤႠႠ(this.settings.Ⴄ, this.currentPort);
					if (next == -1 || this.currentPort == firstPort)
					{
						this.listenSocket = null;
						throw new AppException(code, message3);
					}
					port = this.currentPort;
					this.FireError(code, message3);
				}
			}
			try
			{
				this.Worker = new Thread(new ThreadStart(this.GetStopRequested));
				// settings.Ⴓ, which ReadValue can set, decides whether the worker keeps the
				// process alive.
				this.Worker.IsBackground = this.settings.Ⴓ;
				this.Worker.Start();
				if (!this.Connected)
				{
					this.ScheduleCheck();
				}
			}
			catch (AppException ex5)
			{
				// If startup fails, the listener just bound is torn down before the error is
				// rethrown.
				this.PumpWorker();
				throw ex5;
			}
		}

		protected internal void PumpWorker()
		{
			this.Shutdown(true);
		}

		/// <summary>
		/// Clearing Connected makes the worker loop exit. Shutting down and closing the socket
		/// unblocks a pending Accept, which throws an exception the worker swallows. Does nothing
		/// when neither a worker nor a connection is active.
		/// </summary>
		protected internal virtual void Shutdown(bool a)
		{
			object obj = this.Payload;
			lock (obj)
			{
				if (!this.Connected && this.Worker == null)
				{
					return;
				}
				this.Connected = false;
				if (this.listenSocket != null)
				{
					try
					{
						this.listenSocket.Shutdown(SocketShutdown.Receive);
					}
					catch (Exception)
					{
					}
					try
					{
						this.listenSocket.Close();
					}
					catch (IOException)
					{
					}
				}
				NetworkUtilities.DisposeObject(this.Payload);
				if (a)
				{
					this.ScheduleCheck();
				}
			}
		}

		/// <summary>
		/// Worker-thread body. Connected is set here, so it is true only while this loop runs; the
		/// check under the lock exits as soon as Shutdown clears it.
		/// </summary>
		protected internal virtual void GetStopRequested()
		{
			this.Connected = true;
			while (this.Connected)
			{
				object obj = this.Payload;
				lock (obj)
				{
					if (!this.Connected)
					{
						break;
					}
				}
				try
				{
					// Blocks until a client arrives or the listening socket is closed.
					Socket socket = this.listenSocket.Accept();
					obj = this.Payload;
					lock (obj)
					{
						// When TryConnect refuses, the client is reported and closed at once; the
						// listener keeps running.
						if (!this.TryConnect())
						{
							this.FireError(0, DaemonDataSourceFactory.ResolveName('\u008C', 6, 1485172580, typeof(EmptyTextFormatterD)));
							try
							{
								socket.Shutdown(SocketShutdown.Both);
							}
							catch (Exception)
							{
							}
							try
							{
								socket.Close();
							}
							catch (Exception)
							{
							}
						}
						else
						{
							try
							{
								// A socket that TryConfigureSocket accepts is left open for the
								// subclass; a refused one is closed here.
								if (!this.TryConfigureSocket(socket))
								{
									try
									{
										socket.Shutdown(SocketShutdown.Both);
									}
									catch (Exception)
									{
									}
									try
									{
										socket.Close();
									}
									catch (Exception)
									{
									}
								}
							}
							catch (Exception ex)
							{
								// A throwing TryConfigureSocket also closes the client, then the
								// failure goes to both FireError and ReportException.
								try
								{
									socket.Shutdown(SocketShutdown.Both);
								}
								catch (Exception)
								{
								}
								try
								{
									socket.Close();
								}
								catch (Exception)
								{
								}
								string text = QueryPreparationStatement.ConcatenateValues<string, string>(MIMEPart.Ⴃ(null, 7, 'w', 278922612), AppException.GetMessage(ex), 353, 375) as string;
								this.FireError(0, text);
								this.ReportException(ex);
							}
						}
					}
				}
				catch (SocketException)
				{
				}
				catch (IOException)
				{
				}
				catch (Exception ex2)
				{
					// Other failures are reported without stopping the loop; socket and IO errors,
					// expected after Shutdown, pass silently.
					this.FireError(0, AppException.GetMessage(ex2));
				}
			}
			object obj2 = this.Payload;
			lock (obj2)
			{
				// After the loop the socket and Worker are cleared, so a later Connect3 starts
				// from scratch.
				this.listenSocket = null;
				NetworkUtilities.DisposeObject(this.Payload);
			}
			this.Worker = null;
		}

		protected internal abstract bool TryConnect();

		protected internal abstract bool TryConfigureSocket(Socket a);

		/// <summary>
		/// Channel mode and host name can only change while no listener is running (errors 106 and
		/// 107).
		/// </summary>
		public override void SetChannelMode(int a)
		{
			object obj = this.Payload;
			lock (obj)
			{
				if (this.Connected)
				{
					throw new AppException(106, ResponseParser.DecodeStringAlternate(7, 333547461, ';'));
				}
				base.SetChannelMode(a);
			}
		}

		public override void SetHostName(string a)
		{
			object obj = this.Payload;
			lock (obj)
			{
				if (this.Connected)
				{
					throw new AppException(107, MIMEPart.Ⴃ(null, 6, '\u0096', 278922541));
				}
				// The host is kept in doc for GetHostName2 and a copy goes to the transport.
				this.doc = a;
				this.transport.ႷႰႼ(StringDecoder.CopyString(a));
			}
		}

		/// <summary>
		/// While listening, reports the port actually bound, which differs from the configured
		/// value after a port walk or when binding port 0; otherwise returns the configured value,
		/// which Connect3 uses as its starting port.
		/// </summary>
		public override int GetDataLength()
		{
			int result;
			object obj = this.Payload;
			lock (obj)
			{
				if (this.Connected)
				{
					result = NetworkUtilities.GetSocketPort(this.listenSocket);
				}
				else
				{
					result = base.GetDataLength();
				}
			}
			return result;
		}

		/// <summary>
		/// Priority: the bound address while connected, then the stored host, then GetStatusMessage
		/// when Listening, else a fixed text.
		/// </summary>
		public override string GetHostName2()
		{
			object obj = this.Payload;
			string result;
			lock (obj)
			{
				string empty;
				if (this.Connected)
				{
					empty = NetworkUtilities.GetSocketAddressText(this.listenSocket);
				}
				else if (this.doc != null && this.doc.Length > 0)
				{
					empty = this.doc;
				}
				else if (this.Listening)
				{
					empty = this.GetStatusMessage();
				}
				else
				{
					empty = ResponseParser.DecodeStringAlternate(4, 333513046, '=');
				}
				result = empty;
			}
			return result;
		}

		protected internal virtual string GetStatusMessage()
		{
			return NetworkUtilities.GetStringValue() as string;
		}

		public void SetBacklog(int a)
		{
			// Negative or zero values become 0, which Connect3 turns into a backlog of 50.
			this.Backlog = ((a > 0) ? a : 0);
		}

		public int GetStatusText()
		{
			return this.Backlog;
		}

		public void SetKeepAlive4(bool a)
		{
			this.Active = a;
		}

		public bool GetStatusDetail()
		{
			return this.Active;
		}

		public string GetWorkerThread()
		{
			return (string)this.settings.Ⴄ;
		}

		/// <summary>
		/// A null argument is replaced by a fixed text. currentPort is reset so the next port walk
		/// starts over.
		/// </summary>
		public void SetAddress(string a)
		{
			this.currentPort = -1;
			this.settings.Ⴄ = ((a == null) ? ResponseParser.DecodeStringAlternate(3, 333513041, 'n') : a);
		}

		public int StopThreads()
		{
			return this.currentPort;
		}

		/// <summary>
		/// Sets currentPort directly; Connect3 passes it to ႤႠႠ as the starting point of the walk.
		/// </summary>
		public void SetLastStatus(int a)
		{
			this.currentPort = a;
		}

		public bool GetActive()
		{
			return this.Connected;
		}

		/// <summary>
		/// Null between runs; GetStopRequested clears it when its loop ends.
		/// </summary>
		public Thread Worker;

		private Socket listenSocket;

		protected internal bool Active;

		protected internal int Backlog;

		/// <summary>
		/// True only while the worker's accept loop is running; it blocks configuration changes and
		/// switches the getters to live socket values.
		/// </summary>
		protected internal bool Connected;

		protected internal bool Listening;

		protected internal bool Reconnecting;

		private int currentPort;

		private Remote.Common.CoreReader.ReaderSettings settings = new Remote.Common.CoreReader.ReaderSettings();

		internal bool Suspended;

		internal int Attempts;

		internal sealed class ConnectionState2
		{
			internal bool Ready;

			internal int Count;

			internal ItemList[] Items;

			internal bool Enabled;

			internal nsoftware.core.IDnsEvents Events;
		}
	}
}
