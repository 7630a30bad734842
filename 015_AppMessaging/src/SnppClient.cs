/*
 * Sends pages over SNPP: it connects, optionally logs in and identifies the caller, then issues
 * PAGE, the message and SEND, checking the server's reply after each command. Every public
 * operation goes through PerformAction, which refuses to start while another action is running. It
 * records the action code, runs the action and resets to idle in a finally block. Protocol errors
 * reach the caller as CodedException, since nothing here catches them. Commands and replies go to
 * an IPagerListener owner as status text: 0 for a sent command, 1 for a received reply and 2 for
 * progress messages.
 */
using System;
using System.Net.Sockets;

namespace App.Messaging
{
    internal sealed class SnppClient : TransferConnection
    {
        /// <summary>
        /// Error codes carried by the CodedException values created in this class.
        /// </summary>
        public const int ProtocolErrorCode = 321;
        public const int ConnectErrorCode = 322;
        public const int BusyErrorCode = 323;
        public const int NoPagerIdErrorCode = 324;

        /// <summary>
        /// Action codes for RunAction; the public wrappers pass the same numbers as literals, and
        /// code 0 bypasses the busy check.
        /// </summary>
        private const int ActionNone = 0;
        private const int ActionConnect = 1;
        private const int ActionDisconnect = 2;
        private const int ActionSend = 3;
        private const int ActionReset = 4;
        private const int ActionCommand = 5;

        /// <summary>
        /// Only StateIdle is compared against: currentAction holds the running action code and goes
        /// back to 0 when it finishes.
        /// </summary>
        private const int StateIdle = 0;
        private const int StateBusy = 1;
        private const int StateClosing = 2;

        private int currentAction = 0;
        private const int DefaultPort = 444;
        /// <summary>
        /// Chooses MESS over DATA in SendPage; it is readable and writable as the SingleLineMessage
        /// setting.
        /// </summary>
        private bool singleLineMessage;

        /// <summary>
        /// Set only when the owner implements IPagerListener; every notification is skipped while
        /// it is null.
        /// </summary>
        private IPagerListener listener = null;

        /// <summary>
        /// The raw command line that ActionCommand sends.
        /// </summary>
        private string pendingLine = "";
        private string callName = "";
        private string loginId = "";
        private string message = "";
        private string pagerId = "";

        public SnppClient(object owner, object context) : base(owner, context)
        {
            if (owner is IPagerListener)
            {
                this.listener = (IPagerListener)owner;
            }

            this.UH(AuthenticatorSettings.CrLf);

            this.TL(true);

            // A CodedException from this setup call is ignored, so construction still succeeds
            // before the fields are reset.
            try
            {
                this.Ug(SnppClient.DefaultPort);
            }
            catch (CodedException)
            {
            }

            this.ClearFields();
        }

        /// <summary>
        /// An owner that isn't an IPagerListener leaves the previous listener in place.
        /// </summary>
        public override void AttachListener(object owner)
        {
            if (owner is IPagerListener)
            {
                this.listener = (IPagerListener)owner;
            }

            base.AttachListener(owner);
        }

        /// <summary>
        /// Handles two named settings and passes every other name to the base. A read returns the
        /// current value, with "True" or "False" for SingleLineMessage. A write stores the
        /// request's value and returns an empty string.
        /// </summary>
        protected internal override string GetContentText(ConfigRequest request)
        {
            if (request.IsNamed("SingleLineMessage"))
            {
                if (request.IsRead() == true)
                {
                    return this.singleLineMessage.ToString() ?? "";
                }

                this.singleLineMessage = request.GetBool();
            }
            else if (request.IsNamed("LoginId"))
            {
                if (request.IsRead() == true)
                {
                    return this.loginId;
                }

                this.loginId = request.GetRawValue();
            }
            else
            {
                return base.GetContentText(request);
            }

            return "";
        }

        /// <summary>
        /// The public wrappers map to action codes: this one connects (1), Disconnect quits (2),
        /// Reinitialize clears fields (4) and GetDestinationStream sends the page (3).
        /// </summary>
        public void GetText()
        {
            this.RunAction(1);
        }

        public void Disconnect()
        {
            this.RunAction(2);
        }

        public override void Reinitialize()
        {
            this.RunAction(4);
        }

        public void GetDestinationStream()
        {
            this.RunAction(3);
        }

        /// <summary>
        /// Sends one command line, then loops over the replies until one ends the exchange. A reply
        /// starting with 1 reads another line. A reply starting with 2 finishes, except 214 lines,
        /// which are read past. Replies starting with 3, 8 or 9 finish. Anything else, an empty
        /// reply included, throws ProtocolErrorCode with the reply text: "250 OK" returns, while
        /// "550 Failed" throws "SNPP protocol error. 550 Failed.".
        /// </summary>
        internal void SendCommand(string command)
        {
            if (command != null)
            {
                // A null command echoes nothing to the listener; the reply loop still runs on the
                // current received line.
                this.OnStatusText(0, command);
            }

            this.SendCommand(command, "\r\n");

            while (true)
            {
                bool protocolError = false;

                this.OnStatusText(1, this.received);

                if (this.received.Length > 0)
                {
                    switch (this.received[0])
                    {
                        case '1':
                            break;
                        case '2':
                            if (this.received.StartsWith("214") == false)
                            {
                                return;
                            }

                            break;
                        case '3':
                        case '8':
                        case '9':
                            return;
                        default:
                            protocolError = true;
                            break;
                    }
                }
                else
                {
                    protocolError = true;
                }

                if (protocolError)
                {
                    throw new CodedException(SnppClient.ProtocolErrorCode, "SNPP protocol error. " + this.received + ".");
                }

                // Reads the next reply into received before the loop classifies it again.
                this.ReceiveUntilLine();
            }
        }

        /// <summary>
        /// Stops a value from splitting its command into extra lines, so "12\r\n34" is sent as
        /// "1234".
        /// </summary>
        private static string StripLineBreaks(string value)
        {
            return value.Replace("\r", "").Replace("\n", "");
        }

        /// <summary>
        /// Throws NoPagerIdErrorCode without a pager id. Each command must get an accepted reply,
        /// or SendCommand throws before SEND is reached.
        /// </summary>
        private void SendPage()
        {
            if (this.pagerId.Length == 0)
            {
                throw new CodedException(SnppClient.NoPagerIdErrorCode, "Please specify a " + "pagerId" + ".");
            }

            this.SendCommand("PAGE " + SnppClient.StripLineBreaks(this.pagerId));

            if (this.singleLineMessage == true)
            {
                this.SendCommand("MESS " + SnppClient.StripLineBreaks(this.message));
            }
            else
            {
                // In multi-line mode the message is sent unstripped, and the closing "." sits on
                // its own line, because SendCommand adds the final CRLF.
                this.SendCommand("DATA");
                this.SendCommand(this.message + "\r\n.");
            }

            this.SendCommand("SEND");
        }

        /// <summary>
        /// LoginId and SingleLineMessage survive a reset; only the per-page fields and the pending
        /// command are cleared.
        /// </summary>
        private void ClearFields()
        {
            this.pendingLine = this.callName = this.message = this.pagerId = "";
        }

        /// <summary>
        /// Connects only when GetSourceAddress() reports false, so later sends reuse the open
        /// session. LOGI and CALL are sent only when their fields are non-empty.
        /// </summary>
        private void EnsureConnected()
        {
            if (this.GetSourceAddress() == false)
            {
                this.OnStatusText(2, "Connecting to SNPP server.");

                this.RH();

                try
                {
                    // Passes no command, so only the server's first reply is checked.
                    this.SendCommand(null);

                    if (this.loginId.Length > 0)
                    {
                        this.SendCommand("LOGI " + SnppClient.StripLineBreaks(this.loginId));
                    }

                    if (this.callName.Length > 0)
                    {
                        this.SendCommand("CALL " + SnppClient.StripLineBreaks(this.callName));
                    }
                }
                catch (CodedException ex)
                {
                    // Errors while tearing down are ignored so that the original exception is the
                    // one rethrown.
                    try
                    {
                        this.ForceDisconnect();
                    }
                    catch (CodedException)
                    {
                    }

                    throw ex;
                }
            }
        }

        /// <summary>
        /// Sends QUIT only when GetSourceAddress() reports true; the finally block calls Ud(false)
        /// even when QUIT throws.
        /// </summary>
        private void ForceDisconnect()
        {
            if (this.GetSourceAddress() == true)
            {
                try
                {
                    this.OnStatusText(2, "Forcing disconnection from SNPP server.");
                    this.SendCommand("QUIT");
                }
                finally
                {
                    this.Ud(false);
                }
            }
        }

        /// <summary>
        /// True when no action is running.
        /// </summary>
        public bool IsWrapped()
        {
            return this.currentAction == SnppClient.StateIdle;
        }

        public void RunAction(int action)
        {
            this.PerformAction(action);
        }

        /// <summary>
        /// Action 0 calls TV() without the lock or busy check, so it can be issued while another
        /// action runs. For other codes, the busy check and the assignment share one lock so two
        /// callers can't both start.
        /// </summary>
        private void PerformAction(int action)
        {
            if (action == 0)
            {
                this.TV();
                return;
            }

            lock (base.a)
            {
                if (this.currentAction != SnppClient.StateIdle)
                {
                    throw new CodedException(SnppClient.BusyErrorCode, "Busy performing current action.");
                }

                this.BeginReceive();

                this.currentAction = action;
            }

            try
            {
                switch (action)
                {
                    // Sending connects first when needed, so a page can go out without a prior
                    // connect action.
                    case 3:
                        this.EnsureConnected();
                        this.SendPage();
                        break;
                    case 1:
                        this.EnsureConnected();
                        break;
                    case 2:
                        this.ForceDisconnect();
                        break;
                    case 4:
                        this.ClearFields();
                        break;
                    // The command action does not connect first, and an empty pending line does
                    // nothing.
                    case 5:
                        if (this.pendingLine.Length > 0)
                        {
                            this.SendCommand(this.pendingLine);
                        }

                        break;
                }
            }
            finally
            {
                // This cleanup runs whether the action succeeded or threw. The inner finally
                // returns currentAction to idle even if the cleanup itself throws.
                lock (base.a)
                {
                    try
                    {
                        if (base.o != null)
                        {
                            if (base.o.v() == 201)
                            {
                                try
                                {
                                    this.A(false, false);
                                }
                                catch (CodedException)
                                {
                                }
                            }

                            base.y();
                        }
                    }
                    finally
                    {
                        this.currentAction = SnppClient.StateIdle;
                        this.Oa();
                    }
                }
            }
        }

        /// <summary>
        /// Returns the running action code, 0 when idle.
        /// </summary>
        public int GetCurrentAction5()
        {
            return this.currentAction;
        }

        public string IsFinished()
        {
            return base.Gx();
        }

        public void SetSourceFilePath(string value)
        {
            try
            {
                base.SetIfModifiedSince(value);
            }
            catch (CodedException ex)
            {
                throw ex;
            }
        }

        public int GetPort()
        {
            return base.GetMailboxSize();
        }

        public void SetTimeout(int value)
        {
            base.Ug(value);
        }
        
        public string GetPagerId()
        {
            return this.pagerId;
        }

        /// <summary>
        /// Null is stored as an empty string so the Length checks in SendPage and EnsureConnected
        /// never see null.
        /// </summary>
        public void SetPagerId(string value)
        {
            this.pagerId = value != null ? value : "";
        }

        public string GetContentKeyAlias()
        {
            return this.message;
        }

        public void SetMessage(string value)
        {
            this.message = value != null ? value : "";
        }
        
        public string GetCallName()
        {
            return this.callName;
        }

        public void SetCallName(string value)
        {
            this.callName = value != null ? value : "";
        }

        /// <summary>
        /// Runs the line at once as ActionCommand, so it throws BusyErrorCode if another action is
        /// running.
        /// </summary>
        public void SetPendingLine(string value)
        {
            this.pendingLine = value != null ? value : "";
            this.PerformAction(SnppClient.ActionCommand);
        }

        /// <summary>
        /// The extra argument is not forwarded.
        /// </summary>
        public override void OnDeliverSm(string source, int code, string text, string extra)
        {
            if (this.listener != null)
            {
                this.listener.Cz(source, code, text);
            }
        }

        public override void OnBound(int code, string text)
        {
            // A non-zero code is handed to y() as a ConnectErrorCode exception instead of being
            // thrown here.
            if (code == 0)
            {
                this.OnStatusText(2, "Connected.");
            }
            else
            {
                this.y(new CodedException(SnppClient.ConnectErrorCode, "Error communicating with server."));
                return;
            }
        }

        public override void OnDisconnected(int code, string text)
        {
            if (code == 0)
            {
                this.OnStatusText(2, "Disconnected.");
                return;
            }

            this.y(new CodedException(SnppClient.ConnectErrorCode, "Error communicating with server."));
        }

        public override void OnStatusText(int code, string text)
        {
            if (this.listener != null)
            {
                this.listener.VY(code, text);
            }
        }
        
        public override void OnStatus(int code, string text)
        {
            if (this.listener != null)
            {
                this.listener.Vh(code, text);
            }
        }
    }
}
