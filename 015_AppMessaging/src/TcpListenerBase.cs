/*
 * Runs a TCP listening socket on its own thread and hands accepted sockets to the subclass through
 * CanAcceptConnection and HandleAcceptedSocket. SetListening(true) resolves the local address,
 * creates the socket, applies the ReuseAddress setting and binds it, trying further ports from a
 * configured range on failure. It then starts AcceptLoop and waits until that thread sets
 * isListening. CloseListener clears isListening and closes the socket, which ends the accept loop;
 * AcceptLoop then clears listenSocket and listenerThread, and the cleared thread ends
 * CloseListener's wait. The host and port setters, CloseListener and the accept handling share one
 * lock object.
 */
namespace App.Messaging {
    /// <summary>
    /// Base for components that listen for incoming TCP connections.
    /// </summary>
    internal abstract class TcpListenerBase : ChannelHost {
        /// <summary>
        /// Set before Start in SetListening and cleared by AcceptLoop as its very last step;
        /// CloseListener's wait loop ends when it becomes null.
        /// </summary>
        public System.Threading.Thread listenerThread; // Thread which executes AcceptLoop
        /// <summary>
        /// Created and bound by SetListening, closed by CloseListener and set to null by AcceptLoop
        /// when it exits.
        /// </summary>
        private System.Net.Sockets.Socket listenSocket;
        /// <summary>
        /// Listen queue length; 0 means 50 is passed to Listen.
        /// </summary>
        protected internal int backlog;
        /// <summary>
        /// AcceptLoop sets this true once its thread runs and CloseListener sets it false;
        /// SetListening waits for it, and SetLocalPort and SetLocalHost refuse changes while it is
        /// true.
        /// </summary>
        protected internal bool isListening;
        protected internal bool useDefaultAddress;
        protected internal bool useAnyAddressFallback;
        /// <summary>
        /// When true the listening socket gets ReuseAddress 0, and when false 1; the
        /// BindExclusively option reads and writes this flag directly and ShareLocalPort reads and
        /// writes its inverse.
        /// </summary>
        protected internal bool allowLocalPortSharing = true;
        private bool runInBackground;
        /// <summary>
        /// Comma-separated port ranges; when non-empty, SetListening takes its port from here
        /// instead of from GetLocalPort.
        /// </summary>
        private string portRange = "";
        /// <summary>
        /// Last port chosen or bound; -1 after SetTargetFile, which makes FindPortInRange start
        /// from the first range.
        /// </summary>
        private int boundPort = -1;

        protected internal abstract bool CanAcceptConnection();

        protected internal abstract bool HandleAcceptedSocket(System.Net.Sockets.Socket socket);

        internal TcpListenerBase(object first, object second)
            : base(first, second) {

        }

        internal TcpListenerBase(object second)
            : this(null, second) {

        }

        /// <summary>
        /// Handles three option names and passes any other to the base; a read returns the value as
        /// text and a write returns an empty string.
        /// </summary>
        protected internal override string GetContentText(ConfigRequest request) {
            if (request.IsNamed("BindExclusively")) {
                if (request.IsRead()) {
                    return "" + GetEncryptionAlgorithmName();
                }
                SetIgnoreExtraChars(request.GetBool());
            } else if (request.IsNamed("ShareLocalPort")) {
                if (request.IsRead()) {
                    // Reports the inverse of the flag that BindExclusively uses.
                    if (GetEncryptionAlgorithmName() == false) {
                        return "true";
                    }
                    return "false";
                }
                SetIgnoreExtraChars(!request.GetBool());
            } else if (request.IsNamed("UseBackgroundThread")) {
                if (request.IsRead()) {
                    return "" + runInBackground;
                }
                runInBackground = request.GetBool();
            } else {
                return base.GetContentText(request);
            }
            return "";
        } // optionString


        public override void SetLocalPort(int port) {
            // Checked under the same lock that CloseListener and AcceptLoop take.
            lock (((AuthenticatorSettings)this).a) {
                if (isListening) {
                    throw new CodedException(106, "Cannot change LocalPort when Listening is true.");
                }

                base.SetLocalPort(port);
            }
        } // setLocalPort

        public override void SetLocalHost(string host) {
            lock (((AuthenticatorSettings)this).a) {
                if (isListening) {
                    throw new CodedException(107, "Cannot change LocalHost when Listening is true.");
                }

                // The raw text is kept in localHost for GetLocalHost, while the base gets the
                // normalized form.
                localHost = host;
                base.SetLocalHost(StringUtil2.Normalize(host));
            }
        } // setLocalHost

        public override int GetLocalPort() {
            lock (((AuthenticatorSettings)this).a) {
                // While listening, the port comes from the open socket; otherwise it is the
                // configured value.
                return isListening ? Platform.GetLocalPort(listenSocket) : base.GetLocalPort();
            }
        } // getLocalPort

        /// <summary>
        /// Order: the open socket's address, then a non-empty configured host, then the machine
        /// name when useDefaultAddress is set, else an empty string, which SetListening treats as
        /// any address.
        /// </summary>
        public override string GetLocalHost() {
            lock (((AuthenticatorSettings)this).a) {
                if (isListening) {
                    return Platform.GetLocalAddress(listenSocket);
                }

                if (localHost != null && localHost.Length > 0) {
                    return localHost;
                }

                if (useDefaultAddress) {
                    return GetText();
                }

                return "";
            }
        } // getLocalHost

        protected internal virtual string GetText() {
            return Platform.GetHostName();
        } // getCurrentHostAddress

        public void SetBacklog(int value) {
            // Negative values are stored as 0, which SetListening turns into a backlog of 50.
            backlog = value > 0 ? value : 0;
        }
        /// <summary>
        /// Returns the backlog value.
        /// </summary>
        public int GetIgnoreExtraChars() {
            return backlog;
        }

        /// <summary>
        /// Sets the flag behind the BindExclusively option.
        /// </summary>
        public void SetIgnoreExtraChars(bool value) {
            allowLocalPortSharing = value;
        }
        /// <summary>
        /// Returns the flag behind the BindExclusively option.
        /// </summary>
        public bool GetEncryptionAlgorithmName() {
            return allowLocalPortSharing;
        }
        /// <summary>
        /// Returns the configured port-range text.
        /// </summary>
        public string IsOaepEnabled() {
            return portRange;
        }
        /// <summary>
        /// Stores the port-range text, with null stored as empty, and resets boundPort so the next
        /// search starts from the first range.
        /// </summary>
        public void SetTargetFile(string value) {
            boundPort = -1;
            portRange = value == null ? "" : value;
        }
        /// <summary>
        /// Returns the last chosen or bound port, or -1 if none.
        /// </summary>
        public int IsFinished() {
            return boundPort;
        }

        public void SetBoundPort(int value) {
            boundPort = value;
        }

        /// <summary>
        /// Returns isListening.
        /// </summary>
        public bool GetContentKeyAlias() {
            return isListening;
        } // isListening

        /// <summary>
        /// Starting while already listening first stops the running listener and waits for its
        /// thread to end. Passing false stops a running listener and does nothing otherwise.
        /// </summary>
        public virtual void SetListening(bool listen) {
            if (listen) {
                if (isListening) {
                    this.StopListening();
                }

                // Starting server.
                ComputeMode();

                // In SSL start modes 0 and 1 a certificate is required (error 282), and the cipher
                // suites are checked before any socket is made.
                if (GetSslStartMode() == 1 || GetSslStartMode() == 0) {
                    if (this.GetClientCertificate() == null) {
                        string x = "A valid certificate is required before the server can be activated.";
                        throw new CodedException(282, x);
                    }
                    ChannelHost.ValidateCipherSuites(this.w(), GetMessageInSourceNpi());
                }

                System.Net.IPAddress address = null;
                string name = GetLocalHost();
                int port = GetLocalPort();
                System.Exception exception = null;

                try {
                    // With no host name the socket listens on every address of the chosen family.
                    address = GetUseIPv6() ? System.Net.IPAddress.IPv6Any : System.Net.IPAddress.Any;

                    if (name.Length > 0) {
                        // Look up local host address.
                        var task = System.Net.Dns.GetHostEntryAsync(name);
                        // The lookup is polled, with UpdateConnections(1) called on each pass,
                        // instead of being waited on directly.
                        while (!task.IsCompleted) {
                            UpdateConnections(1);
                        }
                        var hostEntry = task.Result;

                        if (hostEntry != null && hostEntry.AddressList.Length > 0) {
                            address = hostEntry.AddressList[0];
                            for (int i = 0; i < hostEntry.AddressList.Length; i++) {
                                // 23 and 2 are the AddressFamily values InterNetworkV6 and
                                // InterNetwork; the first address of the wanted family wins, and
                                // the first address of any family is used if none matches.
                                if ((int)hostEntry.AddressList[i].AddressFamily == (GetUseIPv6() ? 23 : 2)) {
                                    address = hostEntry.AddressList[i];
                                    break;
                                }
                            }
                        }
                    }
                    listenSocket = new System.Net.Sockets.Socket(address.AddressFamily, System.Net.Sockets.SocketType.Stream, System.Net.Sockets.ProtocolType.Tcp);
                } catch (System.Exception e) {
                    listenSocket = null;
                    exception = e;
                }

                // The IPv6 fallback applies only when no host name was given and
                // useAnyAddressFallback is set; a failure here replaces the earlier exception.
                try {
                    if (listenSocket == null) {
                        if (name == null || name.Length == 0) {
                            if (useAnyAddressFallback) {
                                // Try Ipv6
                                address = System.Net.IPAddress.IPv6Any;
                                listenSocket = new System.Net.Sockets.Socket(address.AddressFamily, System.Net.Sockets.SocketType.Stream, System.Net.Sockets.ProtocolType.Tcp);
                            }
                        }
                    }
                } catch (System.Exception e) {
                    listenSocket = null;
                    exception = e;
                }

                if (listenSocket == null) {
                    string x = "Could not create server socket";
                    if (exception != null) {
                        x = x + ": " + CodedException.GetMessage(exception);
                    } else {
                        x += ".";
                    }
                    // A socket error keeps its code from GetErrorCode; anything else is reported
                    // with code 0.
                    throw new CodedException(exception is System.Net.Sockets.SocketException ? CodedException.GetErrorCode(exception) : 0, x);
                }

                // Setting ReuseAddress.
                try {
                    // Leaves ReuseAddress at 0 when allowLocalPortSharing is true and at 1 when it
                    // is false, writing the option only when it differs: flag true with the option
                    // at 1 rewrites it to 0, and flag false with the option at 0 rewrites it to 1.
                    if (((int)listenSocket.GetSocketOption(
                        System.Net.Sockets.SocketOptionLevel.Socket,
                        System.Net.Sockets.SocketOptionName.ReuseAddress)
                        != 1) != allowLocalPortSharing) {
                        listenSocket.SetSocketOption(
                            System.Net.Sockets.SocketOptionLevel.Socket,
                            System.Net.Sockets.SocketOptionName.ReuseAddress,
                            allowLocalPortSharing ? 0 : 1);
                    }
                } catch (System.Exception e) {
                    listenSocket = null;
                    string r = "Could not configure server socket: " + CodedException.GetMessage(e);
                    throw new CodedException(e is System.Net.Sockets.SocketException ? CodedException.GetErrorCode(e) : 0, r);
                }

                // With a range, the starting port comes from FindPortInRange: boundPort -1 gives
                // the first range's start, and a port left from an earlier bind gives the one
                // after it, such as 3001 after 3000.
                if (portRange != null && portRange.Length > 0) {
                    boundPort = FindPortInRange(portRange, boundPort);
                    port = boundPort;
                }

                // The first port tried; reaching it again means the search has wrapped round.
                int lastPort = boundPort;

                while (true) {
                    // Bind.
                    try {
                        listenSocket.Bind(new System.Net.IPEndPoint(address, port));
                        // Listen runs in the same try as Bind, so a failure in either moves on to
                        // the next port.
                        listenSocket.Listen(backlog == 0 ? 50 : backlog);
                        boundPort = port; // Saving the bound port.
                    } catch (System.Exception e) {
                        int n = CodedException.GetErrorCode(e);
                        string r = "Could not bind server socket: " + CodedException.GetMessage(e);
                        // For the range '3000-3002', failures at 3000 and 3001 move on to 3001 and
                        // 3002; a failure at 3002 makes FindPortInRange return the first start,
                        // 3000, which equals lastPort and ends the loop with the bind error.
                        if (portRange == null || portRange.Length == 0 || ((boundPort = FindPortInRange(portRange, boundPort)) == -1)) {
                            listenSocket = null;
                            throw new CodedException(n, r);
                        }

                        if (boundPort == lastPort) {
                            listenSocket = null;
                            throw new CodedException(n, r);
                        }

                        port = boundPort; // Bind again with new port.
                        // Each retry is reported through OnStatus with the bind error before the
                        // new port is tried.
                        OnStatus(n, r);

                        continue;
                    }
                    break;
                }

                // Start 'Listening' thread
                try {
                    listenerThread = new System.Threading.Thread(new System.Threading.ThreadStart(AcceptLoop));
                    // The UseBackgroundThread option decides whether this thread keeps the process
                    // alive.
                    listenerThread.IsBackground = runInBackground;
                    listenerThread.Start();

                    // AcceptLoop sets isListening as its first step, so this returns once the
                    // thread is running.
                    while (!isListening) // Wait server startup
                    {
                        WaitForTimeout();
                    }
                } catch (CodedException e) {
                    // On a CodedException the half-started listener is stopped before rethrowing.
                    this.StopListening();
                    throw e;
                }
            } else if (isListening) {
                this.StopListening();
            }
        } // setActiveImpl

        /// <summary>
        /// Parses a string with port ranges (i.e. '3000-3100,4000-4100,5000-') and
        /// returns a port contained in that range greater than the specified port.
        /// If no such port is found, the start of the first range is returned, or '-1'
        /// if there is none.
        /// </summary>
        private static int FindPortInRange(string ranges, int currentPort) {
            // Scans the ranges in order: the first range whose start is above currentPort gives
            // that start, and a range with currentPort at or above its start and below its end
            // gives currentPort + 1. For '3000-3100,4000-', a current port of 3050 gives 3051,
            // 3100 gives 4000 and -1 gives 3000.
            string[] ak = StringUtil2.Split(ranges, ",", true);
            // Start of the first range that parsed, returned when no range yields a port; it stays
            // -1 if none parsed.
            int al = -1;
            for (int an = 0; an < ak.Length; an++) {
                if (ak[an].Length == 0) {
                    continue; // empty range (',,' or ending/leading ',')
                } // if

                // An open end such as '5000-' is read as running up to 65535.
                if (ak[an].Trim().EndsWith("-")) {
                    // Case '3000-' specified.
                    ak[an] = ak[an] + "65535";
                }

                string[] ao = StringUtil2.Split(ak[an], "-", true);
                int ap = 0;
                int au = 0;
                // An entry that fails to parse is skipped, but a start parsed before the failure
                // still counts for the fallback.
                try {
                    // A single port such as '5000' has no upper part, so it is returned only while
                    // currentPort is below it.
                    if (ao.Length > 0) {
                        ap = int.Parse(ao[0]);
                        if (al < 0) {
                            al = ap;
                        } // backup
                        if (ap > currentPort) {
                            return ap;
                        }
                    }

                    if (ao.Length > 1) {
                        au = int.Parse(ao[1]);
                        // No need to check upper limit value before port availability was checked
                        if (currentPort < au) {
                            return currentPort + 1;
                        }
                    }
                } catch (System.Exception) {
                } // try
            } // for
            return al;
        } // getCorrelatedPort

        /// <summary>
        /// Stops listening and waits for the listener thread to end.
        /// </summary>
        protected internal void StopListening() {
            CloseListener(true);
        } // shutdown

        /// <summary>
        /// Shuts down the listener and frees the server port. Waiting for termination must not be
        /// requested from the listening thread itself.
        /// </summary>
        protected internal virtual void CloseListener(bool waitForTermination) {
            // Returns at once when there is neither a listener nor a thread, so a repeated call
            // does nothing.
            lock (((AuthenticatorSettings)this).a) {
                if (!isListening && listenerThread == null) {
                    return;
                }

                isListening = false;
                if (listenSocket != null) {
                    try {
                        // Closing the socket makes the Accept blocked in AcceptLoop end with an
                        // exception, after which that loop sees isListening false and exits.
                        listenSocket.Shutdown(System.Net.Sockets.SocketShutdown.Receive);
                    } catch (System.Exception) {
                    }

                    try {
                        listenSocket.Close();
                    } catch (System.IO.IOException) {
                    }
                }

                Platform.PulseAll(((AuthenticatorSettings)this).a);

                if (waitForTermination) {
                    // listenerThread becomes null only as AcceptLoop's last step, so if called
                    // from that thread this loop could never end.
                    while (listenerThread != null) {
                        WaitForTimeout();
                    }
                }
            }
        } // shutdown

        /// <summary>
        /// Worker thread entry point.
        /// </summary>
        protected internal virtual void AcceptLoop() {
            // This assignment is what SetListening waits for.
            isListening = true;

            while (isListening) {
                lock (((AuthenticatorSettings)this).a) {
                    if (!isListening) {
                        break;
                    }
                }

                try {
                    // Accept blocks outside the lock, so CloseListener can take the lock and close
                    // the socket in the meantime.
                    System.Net.Sockets.Socket socket = listenSocket.Accept();

                    lock (((AuthenticatorSettings)this).a) {
                        // The accepted socket is checked and handled while the lock is held, so
                        // the locked setters and CloseListener wait until the handler returns.
                        if (!CanAcceptConnection()) {
                            OnStatus(0, "Out of connection slots.");
                            try {
                                socket.Shutdown(System.Net.Sockets.SocketShutdown.Both);
                            } catch (System.Exception) {
                            }

                            try {
                                socket.Close();

                                continue;
                            } catch (System.Exception) {
                            }

                            continue;
                        }

                        try {
                            // A true result hands the socket over to the subclass; false or an
                            // exception makes this loop shut it down and close it.
                            if (!HandleAcceptedSocket(socket)) {
                                // Failed to execute, will close socket.
                                try {
                                    socket.Shutdown(System.Net.Sockets.SocketShutdown.Both);
                                } catch (System.Exception) {
                                }

                                try {
                                    socket.Close();
                                } catch (System.Exception) {
                                }
                            }
                        } catch (System.Exception e) {
                            try {
                                socket.Shutdown(System.Net.Sockets.SocketShutdown.Both);
                            } catch (System.Exception) {
                            }

                            try {
                                socket.Close();
                            } catch (System.Exception) {
                            }

                            // A handler exception is reported through OnStatus and SetLastError,
                            // and the loop keeps accepting.
                            string r = "Listening error: " + CodedException.GetMessage(e);
                            OnStatus(0, r);
                            SetLastError(e);
                        }
                    }
                } catch (System.Net.Sockets.SocketException) {
                    // Socket was most likely closed.
                } catch (System.IO.IOException) {
                    // Socket was most likely closed.
                } catch (System.Exception e) {
                    // Other accept errors are reported, and the loop goes on while isListening
                    // stays true.
                    OnStatus(0, CodedException.GetMessage(e));
                }
            }

            lock (((AuthenticatorSettings)this).a) {
                // listenSocket is cleared under the lock and PulseAll is called on the lock
                // object.
                listenSocket = null;
                Platform.PulseAll(((AuthenticatorSettings)this).a);
            } // sync

            // Cleared last, outside the lock; this is what ends CloseListener's wait loop.
            listenerThread = null;
        } // run
    }
}
