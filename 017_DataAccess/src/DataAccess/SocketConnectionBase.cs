/*
 * Runs a TCP listener on a worker thread and hands each accepted connection to the abstract
 * Authenticate and ProcessSocket hooks. Connect(true) stops any running listener and resolves the
 * local address, which may be an IP literal, a host name or the wildcard address. It then creates
 * and configures the socket and binds it, stepping through the configured port range when a bind
 * fails. Finally it starts IsAuthorized on a new thread and spins until that thread sets
 * IsStopping. SetLegacyMode clears IsStopping and closes the listen socket, which ends the accept
 * loop; shared state is guarded by locking CurrentValue.
 */
namespace DataAccess {
	using System;
	using System.Net;
	using System.Net.Sockets;
	using System.Threading;

	internal abstract class SocketConnectionBase : BufferedDataStream {
		public Thread WorkerThread;
		private Socket listenSocket;
		/// <summary>
		/// When true, the listen socket gets ExclusiveAddressUse on and ReuseAddress off; it starts
		/// as true.
		/// </summary>
		protected internal bool IsActive3;
		/// <summary>
		/// Used as the listen backlog, where 0 selects 50.
		/// </summary>
		protected internal int Timeout;
		/// <summary>
		/// True only while the accept loop runs. IsAuthorized sets it on the worker thread and
		/// SetLegacyMode clears it, so the setters and getters below check it to tell whether a
		/// listener is live.
		/// </summary>
		protected internal bool IsStopping;
		protected internal bool IsDisposed2;
		protected internal bool IsListener;
		/// <summary>
		/// Holds the last port bound or tried. -1 means none has been chosen, so the first bind
		/// starts at the range's first lower bound.
		/// </summary>
		private NetworkUtilities.ParseState localPortState;
		private string localPortRange;
		/// <summary>
		/// Copied into WorkerThread.IsBackground when Connect starts the thread.
		/// </summary>
		private bool runInBackground;
		protected internal abstract bool Authenticate();
		protected internal abstract bool ProcessSocket(Socket p0);
		internal SocketConnectionBase(object config, object proc) : base(config, proc)
        {
			this.WorkerThread = null;
			this.listenSocket = null;
			this.IsActive3 = true;
			this.Timeout = 0;
			this.IsStopping = false;
			this.IsDisposed2 = false;
			this.IsListener = false;
			this.localPortRange = ResponseParser.DecodeStringAlternate(1, 333513043, '\'');
			this.localPortState.Value = -1;
			this.runInBackground = false;
		}

		/// <summary>
		/// Handles four settings before deferring to the base. The first sets IsActive3 directly,
		/// the second sets its negation, the third reports the listen socket handle, and the fourth
		/// reads or writes runInBackground. Every non-query match returns the same fixed string.
		/// </summary>
		protected internal override string ReadSettingValue(MelmeTro.core.ConfigSetting config) {
			if (config.Matches(MelmeTro.core.ConnectionOption.DecodeString(6, 1116052202, 4))) {
				if (config.IsQuery())
					return this.GetValue2().ToString();
				this.SetActive3(config.GetValueAsBoolean());
				return ResponseParser.DecodeStringAlternate(4, 333513046, '1');
			}

			if (config.Matches(ResponseParser.DecodeStringFromTable(2, 851919569, 'L'))) {
				if (config.IsQuery())
					return this.GetValue2() ? ReturnValueCommand.DecodeTableEntry(1079452920, 28, 1, 15L) : TDS.Core.TDS_Token.DecodeCachedString(typeof(execmodel.BaseValue.NegatedDoubleOperations), 6, 1094166853);
				this.SetActive3(!config.GetValueAsBoolean());
				return ResponseParser.DecodeStringAlternate(4, 333513046, '1');
			}

			// Only a query matches here; setting this name falls through to the base.
			if (config.Matches(ResponseParser.DecodeStringAlternate(1, 333547304, 'B')) && config.IsQuery()) {
				if (this.listenSocket != null && this.listenSocket.Handle != IntPtr.Zero)
					return this.listenSocket.Handle.ToString();
				return ResponseParser.DecodeStringAlternate(7, 333513045, '\u000B');
			}

			if (config.Matches(DaemonDataSourceFactory.ResolveName('À', 1, 1485172532, typeof(GuidFactory)))) {
				if (config.IsQuery())
					return this.runInBackground.ToString();
				this.runInBackground = config.GetValueAsBoolean();
				return ResponseParser.DecodeStringAlternate(4, 333513046, '1');
			}

			return base.ReadSettingValue(config);
		}

		/// <summary>
		/// The index cannot change while listening, because the socket is already bound.
		/// </summary>
		public override void SetIndex(int value) {	lock(CurrentValue) {
			if(this.IsStopping)
				throw new ProtocolException(106, ResponseParser.DecodeStringAlternate(8, 333547466, 'z'));
			base.SetIndex(value);
		}
}

		public override void SetPath(string value) {	lock(CurrentValue) {
			if(this.IsStopping)
				throw new ProtocolException(107, MelmeTro.core.MIMEPart.Ⴃ(null, 0, 'Â', 278922539));
			// The stored path is what ResolvePath returns whenever no listener is running.
			CurrentToken = value;
			transport.SetLabel2(ByteConverter.EnsureText(value));
		}
}

		public override int GetStatus() {	lock(CurrentValue) {
			// While listening, this reports the port actually bound, which differs from the
			// configured one after stepping through a range.
			return (this.IsStopping) ? NetworkHelper.GetPort(listenSocket) : base.GetStatus();
		}
}

		public override string ResolvePath() {	lock(CurrentValue) {
			if (this.IsStopping)
				return NetworkHelper.GetAddressText(listenSocket);
			// Falls back in order: the stored path if it is non-empty, then IsActive() when
			// IsDisposed2 is set, and otherwise a fixed default.
			return (CurrentToken == null || CurrentToken.Length <= 0) ? (IsDisposed2 ? this.IsActive() : ResponseParser.DecodeStringAlternate(7, 333513045, 'ï')) : CurrentToken;	
		}
}

		protected internal virtual string IsActive() { return (string) NetworkHelper.GetString(); }
		
		public void SetActive3(bool value) {
			this.IsActive3 = value;
		}

		public bool GetValue2() {
			return this.IsActive3;
		}

        /// <summary>
        /// Connect(false) only stops a running listener. Connect(true) stops any existing listener
        /// before building a new one.
        /// </summary>
        public virtual void Connect(bool enable) {
			if (!enable) {
				if (this.IsStopping)
					this.GetTransportLimit();
				return;
			}

			if (this.IsStopping)
				this.GetTransportLimit();
			this.UpdateMaxPacketSize();
			// Refuses to start when base.IsActive() is 0 and no certificate is set.
			if (base.IsActive() == 0 && this.GetSSLCert() == null)
				throw new ProtocolException(282, StringResolver.DecodeString(13L, null, 994137356, 6));

			IPAddress ipaddr = null;
			string localName = this.ResolvePath();
			int localPort = this.GetStatus();
			Exception failure = null;

			try {
				// The wildcard address of the family chosen by IsEstablished stays in use when no
				// local name is given.
				ipaddr = (this.IsEstablished()) ? IPAddress.IPv6Any : IPAddress.Any;
				if (localName != null && localName.Length > 0) {
					if (!IPAddress.TryParse(localName.ToUpper(), out ipaddr)) {
						//not an ip address
						IPHostEntry iphostEntry = Converter2.GetHostEntry(localName, 'ΰ', '\u0380');
						if (iphostEntry != null && iphostEntry.AddressList.Length > 0) {
							// resolved
							ipaddr = iphostEntry.AddressList[0];
							// Prefers the first resolved address whose family matches
							// IsEstablished, and otherwise keeps the first entry.
							for (int i = 0; ((i < iphostEntry.AddressList.Length)); i++) {
								if (iphostEntry.AddressList[i].AddressFamily == ((this.IsEstablished()) ? AddressFamily.InterNetworkV6 : AddressFamily.InterNetwork)) {
									ipaddr = iphostEntry.AddressList[i];
									break;
								}
							}
						}
					}
				}
				this.listenSocket = new Socket(ipaddr.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
			}
			catch (Exception e) {
				this.listenSocket = null;
				failure = e;
			}

			try {
				// This fallback to a local address applies only to listeners that were given no
				// local name, after the first attempt left no socket.
				if (this.listenSocket == null && (localName == null || localName.Length == 0) && this.IsListener) {
					ipaddr = AddressResolver.GetLocalAddress();
					this.listenSocket = new Socket(ipaddr.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
				}
			}
			catch (Exception e) {
				this.listenSocket = null;
				failure = e;
			}

			if (this.listenSocket == null) {
				string msg = StringResolver.DecodeString(13L, null, 994137408, 0);
				if (failure != null)
					msg = msg + MelmeTro.core.MIMEPart.Ⴃ(null, 7, '\u0090', 278957397) + ProtocolException.FormatException(failure);
				else
					msg = msg + TDS.Core.TDS_Token.DecodeCachedString(typeof(EvdeFen.Sql.SqlMergeInsertSpec), 4, 1094158634);
				throw new ProtocolException((failure is SocketException) ? ProtocolException.GetCodeOf(failure) : 0, msg);
			}
			
			try {
				try {
					// Turns on dual-stack listening for IPv6 when the base limit is 2. Errors are
					// ignored, so the socket stays IPv6-only where the option is refused.
					if (ipaddr.AddressFamily == AddressFamily.InterNetworkV6 && base.GetTransportLimit() == 2)
						this.listenSocket.SetSocketOption(SocketOptionLevel.IPv6, SocketOptionName.IPv6Only, false);
				}
				catch (Exception) {}

				try {
					// ExclusiveAddressUse is set only when the named type cannot be loaded.
					if (Type.GetType(MelmeTro.core.ConnectionOption.DecodeString(14, 1116041345, 0), false) == null)
						this.listenSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ExclusiveAddressUse, (this.IsActive3) ? 1 : 0);
				}
				catch(TypeLoadException) {}

				// ReuseAddress is written only when its state disagrees with IsActive3; it ends up
				// off when IsActive3 is true and on otherwise.
				bool reuseDisabled = (int) this.listenSocket.GetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress) != 1;
				if (reuseDisabled != this.IsActive3)
					this.listenSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, (this.IsActive3) ? 0 : 1);
			}
			catch (Exception e) {
				this.listenSocket = null;
				string msg = MelmeTro.core.MIMEPart.Ⴃ(null, 1, 'Î', 278922520) + ProtocolException.FormatException(e);
				throw new ProtocolException((e is SocketException) ? ProtocolException.GetCodeOf(e) : 0, msg);
			}

			if (this.localPortRange != null && this.localPortRange.Length > 0) {
				if (this.localPortState.Value == -1)
					this.localPortState.Value = NextPortInRange(this.localPortRange, this.localPortState.Value);
				localPort = this.localPortState.Value;
			}

			while (true) {
				try {
					this.listenSocket.Bind(new IPEndPoint(ipaddr, localPort));
					this.listenSocket.Listen((this.Timeout == 0) ? 50 : this.Timeout);
					this.localPortState.Value = localPort;
					break;
				}
				catch (Exception e) {
					int code = ProtocolException.GetCodeOf(e);
					string msg = StringResolver.DecodeString(15L, null, 994137446, 7) + ProtocolException.FormatException(e);
					int port = -1;
					if (this.localPortRange != null && this.localPortRange.Length > 0) {
						port = NextPortInRange(this.localPortRange, this.localPortState.Value);
						this.localPortState.Value = port;
					}

					if (port == -1) {
						this.listenSocket = null;
						throw new ProtocolException(code, msg);
					}
					localPort = this.localPortState.Value;
					OnError(code, msg);
				}
			}

			try {
				this.WorkerThread = new System.Threading.Thread(new ThreadStart(this.IsAuthorized));
				this.WorkerThread.IsBackground = this.runInBackground;
				
				this.WorkerThread.Start();
				// Spins until the worker sets IsStopping, so on return the listener is accepting
				// connections.
				while (!this.IsStopping)
					((ConnectionBuffer)this).UpdateTimeout();
			}
			catch (ProtocolException e) {
				// Stops the listener before rethrowing, so a failed start leaves no worker
				// running.
				this.GetTransportLimit();
				throw e;
			}
		}

		/// <summary>
		/// Splits the range into parts and each part into a lower and upper bound. It returns the
		/// first lower bound above current, or current + 1 when current is below a part's upper
		/// bound. With bounds 5000 and 5002, current -1 gives 5000, 5000 gives 5001, and 5002 moves
		/// to the next part or returns -1. Parts that do not parse are skipped.
		/// </summary>
		private static int NextPortInRange(string range, int current) {
			string[] parts = ByteConverter.SplitText(range, nsoftware.IPWorks.ECertMgr.Ⴍ(8, 8, 675265666), true);
			for (int i = 0; i < parts.Length; i++) {
				if (parts[i].Length == 0)
					continue;
				string[] bounds = ByteConverter.SplitText(parts[i], MelmeTro.core.ConnectionOption.DecodeString(6, 1116017355, 8), true);
				try {
					if (bounds.Length > 0) {
						int low = int.Parse(bounds[0]);
						if (low > current)
							return low;
					}
					if (bounds.Length > 1) {
						int high = int.Parse(bounds[1]);
						if (current < high)
							return current + 1;
					}
				}
				catch (Exception) {}
			}
			return -1;
		}
		
		protected internal void GetTransportLimit() {
			this.SetLegacyMode(true);
		}
		/// <summary>
		/// Returns at once when nothing is running. Otherwise it clears IsStopping under the lock
		/// so the accept loop exits on its next check, and wakes any threads waiting on
		/// CurrentValue.
		/// </summary>
		protected internal virtual void SetLegacyMode(bool force) { lock(CurrentValue) {
			if (!this.IsStopping && WorkerThread == null)
				return;
			this.IsStopping = false;
			if (listenSocket != null) {
				try {
					// Closing the listen socket unblocks a pending Accept with an exception, which
					// the accept loop catches before rechecking IsStopping.
					listenSocket.Shutdown(SocketShutdown.Receive);
				} catch (Exception) {}
				
				try {
					listenSocket.Close();
				}
				catch (System.IO.IOException) {} //do nothing 
			}

			NetworkHelper.PulseAll(CurrentValue);
			if (force) {
				// With force, this waits until the worker clears WorkerThread as its last step.
				while (WorkerThread != null)
					((ConnectionBuffer)this).UpdateTimeout();
			}
		}
}

		protected internal virtual void IsAuthorized() {
			// Setting the flag here is what releases the spin in Connect.
			this.IsStopping = true;
			while (this.IsStopping) {
				lock (this.CurrentValue) {
					if (!this.IsStopping)
						break;
				}

				try {
					Socket socket = this.listenSocket.Accept();
					lock (this.CurrentValue) {
						// Each accepted socket is checked and processed while holding the lock, so
						// connections are handled one at a time and never concurrently with the
						// setters.
						if (!this.Authenticate()) {
							OnError(0, DaemonDataSourceFactory.ResolveName('.', 7, 1485172581, typeof(nsoftware.IPWorksEncrypt.DefaultEDSAEvents)));
							try {
								socket.Shutdown(SocketShutdown.Both);
							}
							catch (Exception) {}

							try {
								socket.Close();
							}
							catch (Exception) {} //do nothing
						} else {
							try {
								// A false result from ProcessSocket means the subclass did not
								// take the socket, so it is closed here.
								if (!this.ProcessSocket(socket)) {
									try {
										socket.Shutdown(SocketShutdown.Both);
									}
									catch (Exception) {}

									try {
										socket.Close();
									}
									catch (Exception) {} //do nothing
								}
							}
							catch (Exception e) {
								try {
									socket.Shutdown(SocketShutdown.Both);
								} catch (Exception) {}

								try {
									socket.Close();
								}
								catch (Exception) {} //do nothing
								string errs = MelmeTro.core.MIMEPart.Ⴃ(null, 8, 'ù', 278922619) + ProtocolException.FormatException(e);
								OnError(0, errs);
								CaptureException(e);
							}
						}
					}
				}
				catch (SocketException) {}
				catch (System.IO.IOException) {}
				catch (Exception e) {
					OnError(0, ProtocolException.FormatException(e));
				}
			}

			// Clears the socket and pulses waiters before WorkerThread is cleared, which is the
			// signal a forced SetLegacyMode waits for.
			lock (this.CurrentValue) {
				this.listenSocket = null;
				NetworkHelper.PulseAll(this.CurrentValue);
			}
			this.WorkerThread = null;
		}

		/// <summary>
		/// Appends charCount characters of value from startIndex and returns the same builder so
		/// calls can be chained.
		/// </summary>
		internal static System.Text.StringBuilder AppendChars(System.Text.StringBuilder builder, char[] value, int startIndex, int charCount, int key1, int key2)
		{
			return builder.Append(value, startIndex, charCount);
		}
	}
}
