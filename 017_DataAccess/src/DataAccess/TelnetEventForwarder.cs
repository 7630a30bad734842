/*
 * Decodes an incoming Telnet byte stream and frames outgoing Telnet commands on top of
 * SocketTransfer. OnDataIn runs a byte-by-byte state machine kept in state.Index. It sorts input
 * into plain data, bare commands, DO/DONT/WILL/WONT option requests and sub-option payloads. Each
 * kind goes to a Raise or Fire method that forwards it to the ITelnetEvents sink taken from the
 * constructor's first argument. Plain data and sub-option payloads share one buffer, so the parser
 * flushes it before leaving plain data, and the Send methods write IAC-prefixed sequences through
 * the base writers.
 */
namespace DataAccess {
    using System;

    internal sealed class TelnetEventForwarder: SocketTransfer {
        /// <summary>
        /// When true, OnDataIn skips parsing and passes each chunk straight through as data.
        /// </summary>
        private bool transparent;
        private ByteBuffer7 buffer;
        /// <summary>
        /// Index values: 1 plain data, 2 just after IAC (255), 3 inside a sub-option, 4 IAC inside
        /// a sub-option, 5 to 8 waiting for the option byte after DO, DONT, WILL or WONT.
        /// </summary>
        private ConnectionDbFactory.TelnetState state;

        /// <summary>
        /// The first argument also serves as the event sink when it implements ITelnetEvents;
        /// otherwise the sink stays null and every event is silently dropped.
        /// </summary>
        public TelnetEventForwarder(object a, object b) : base(a, b) {
            state.Index = 1;
            transparent = false;
            buffer = new ByteBuffer7();

            state.TelnetEvents = null;
            if (a is nsoftware.core.ITelnetEvents) {
                state.TelnetEvents = (nsoftware.core.ITelnetEvents)a;
            }

            ResetState();
        }

        public override void InitializeState() {
            ResetState();
        }

        /// <summary>
        /// Returns the parser to plain-data state with an empty buffer; used both by the
        /// constructor and by InitializeState.
        /// </summary>
        private void ResetState() {
            state.Index = 1;
            transparent = false;
            buffer = new ByteBuffer7();

            // An AppException from SetSessionValue is swallowed so the reset still completes and
            // EmptyState is still set.
            try {
                this.SetSessionValue(23);
            }
            catch (AppException) {
            }

            this.EmptyState = 23;
        }

        /// <summary>
        /// OpenTarget runs before Connect, so the target is in place when the connection starts.
        /// </summary>
        public void ParseNumber(string target) {
            this.OpenTarget(target);
            this.Connect(true);
        }

        internal override void UpdateChunkSize() {
            // A zero from GetMode2 is replaced by 1, so ProtocolVersion is never 0 after this
            // runs.
            this.ProtocolVersion = this.GetMode2();
            if (this.ProtocolVersion == 0) {
                this.ProtocolVersion = 1;
            }
        }

        /// <summary>
        /// Bytes go out unchanged: a data byte of 255 is not doubled here, so a peer parsing as
        /// OnDataIn does would read it as IAC.
        /// </summary>
        public void SendRange(byte[] data, int offset, int count) {
            this.WriteBytes(data, offset, count);
        }

        /// <summary>
        /// Writes IAC, command, option as one three-byte packet; for example SendDo(24) sends 255
        /// 253 24.
        /// </summary>
        public void SendCommand(byte command, byte option) {
            byte[] packet = new byte[3];
            packet[0] = 255;
            packet[1] = command;
            packet[2] = option;
            this.WriteBytes3(packet);
        }

        public void SetActive9(bool value) {
            this.transparent = value;
        }

        public bool GetActive() {
            return transparent;
        }

        public void SendBuffer(byte[] data) {
            this.SendRange(data, 0, data.Length);
        }

        /// <summary>
        /// Two-byte form for commands with no option byte; the command is truncated to its low
        /// byte.
        /// </summary>
        public void SendIac(int command) {
            byte[] packet = new byte[2];
            packet[0] = 255;
            packet[1] = (byte)command;
            this.WriteBytes3(packet);
        }

        public void SendDo(int option) {
            this.SendCommand((byte)253, (byte)option);
        }

        public void SendDont(int option) {
            this.SendCommand((byte)254, (byte)option);
        }

        public void SendWill(int option) {
            this.SendCommand((byte)251, (byte)option);
        }

        public void SendWont(int option) {
            this.SendCommand((byte)252, (byte)option);
        }

        public void SendBytes3(byte[] data) {
            this.SendSubnegotiation(data, 0, data.Length);
        }

        /// <summary>
        /// Frames the payload as IAC SB, payload, IAC SE (255 250 ... 255 240); the payload itself
        /// is written without escaping.
        /// </summary>
        public void SendSubnegotiation(byte[] data, int offset, int count) {
            byte[] header = new byte[] { 255, 250 };
            this.WriteBytes3(header);
            this.WriteBytes(data, offset, count);
            byte[] trailer = new byte[] { 255, 240 };
            this.WriteBytes3(trailer);
        }

        private void FlushData() {
            // Raises one DataIn event for everything buffered, then trims; nothing is raised when
            // the buffer is empty.
            if (buffer.GetPosition() > 0) {
                this.RaiseDataIn(buffer.ToArray());
                buffer.Trim();
            }
        }

        /// <summary>
        /// Trace: bytes 65, 255, 253, 24 buffer 65, move to 2 on IAC, flush "A" as data on DO and
        /// move to 5, then raise Do(24) and return to 1.
        /// </summary>
        public override void OnDataIn(byte[] data, bool isLast) {
            int index = 0;
            byte current;

            // The whole chunk is delivered as data and state.Index is left untouched.
            if (transparent) {
                buffer.InsertBytes(data, index, data.Length - index);
                FlushData();
                return;
            }

            for (; index < data.Length; index++) {
                current = data[index];
                switch (state.Index) {
                    case 1:
                        if (current == 255) {
                            state.Index = 2;
                        }
                        else {
                            buffer.WriteByte(current);
                        }
                        break;
                    case 2:
                        // IAC IAC is an escaped literal 255 in the data.
                        if (current == 255) {
                            buffer.WriteByte((byte)255);
                            state.Index = 1;
                            break;
                        }

                        // Flushing here delivers data that arrived before the command ahead of the
                        // command's event. It also empties the buffer, because a sub-option
                        // collects its payload in the same buffer.
                        FlushData();
                        if (current == 253) {
                            state.Index = 5;
                        }
                        else if (current == 254) {
                            state.Index = 6;
                        }
                        else if (current == 251) {
                            state.Index = 7;
                        }
                        else if (current == 252) {
                            state.Index = 8;
                        }
                        else if (current == 250) {
                            state.Index = 3;
                        }
                        else {
                            // Any other byte after IAC is reported as a bare command.
                            this.FormatNumber(current);
                            state.Index = 1;
                        }
                        break;
                    case 3:
                        if (current == 255) {
                            state.Index = 4;
                        }
                        else {
                            buffer.WriteByte(current);
                        }
                        break;
                    case 4:
                        // Inside a sub-option, IAC IAC is a literal 255 and IAC SE ends it; for
                        // example 255 250 24 0 255 240 raises SubOption with bytes 24 0.
                        if (current == 255) {
                            buffer.WriteByte((byte)255);
                            state.Index = 3;
                        }
                        else if (current == 240) {
                            if (buffer.GetPosition() > 0) {
                                this.RaiseSubOption(buffer.ToArray());
                                buffer.Trim();
                            }
                            state.Index = 1;
                        }
                        else {
                            // Any other byte after IAC here raises error 4001 and returns. The
                            // rest of the chunk is abandoned and the trailing flush is skipped,
                            // and state.Index stays 4 for the next chunk.
                            this.AssignError(new AppException(4001, MelmeTro.core.MIMEPart.Ⴃ(null, 5, '7', 278947687)));
                            return;
                        }
                        break;
                    case 5:
                        // The byte after DO is the option code; it is forwarded and parsing
                        // returns to plain data.
                        this.RaiseDo(current);
                        state.Index = 1;
                        break;
                    case 6:
                        this.RaiseDont(current);
                        state.Index = 1;
                        break;
                    case 7:
                        this.RaiseWill(current);
                        state.Index = 1;
                        break;
                    case 8:
                        this.RaiseWont(current);
                        state.Index = 1;
                        break;
                }
            }

            // Trailing plain data is delivered at the end of each read rather than held back. An
            // unfinished sub-option stays in the buffer until its IAC SE arrives.
            if (state.Index != 3 && state.Index != 4) {
                FlushData();
            }
        }

        /// <summary>
        /// Forwards a command byte that is neither an option request nor SB.
        /// </summary>
        public void FormatNumber(int command) {
            if (state.TelnetEvents != null) {
                state.TelnetEvents.FireCommand(command);
            }
        }

        public override void OnConnected(int statusCode, string description) {
            if (state.TelnetEvents != null) {
                state.TelnetEvents.FireConnected(statusCode, description);
            }
        }

        /// <summary>
        /// The extra argument is not passed on to the sink.
        /// </summary>
        public override void OnConnectionStatus(string connectionEvent, int statusCode, string description, string extra) {
            if (state.TelnetEvents != null) {
                state.TelnetEvents.FireConnectionStatus(connectionEvent, statusCode, description);
            }
        }

        public override void OnDisconnected(int statusCode, string description) {
            if (state.TelnetEvents != null) {
                state.TelnetEvents.FireDisconnected(statusCode, description);
            }
        }

        /// <summary>
        /// Like every forwarder here, does nothing when no sink was supplied.
        /// </summary>
        public void RaiseDataIn(byte[] text) {
            if (state.TelnetEvents != null) {
                state.TelnetEvents.FireDataIn(text);
            }
        }

        public void RaiseDo(int optionCode) {
            if (state.TelnetEvents != null) {
                state.TelnetEvents.FireDo(optionCode);
            }
        }

        public void RaiseDont(int optionCode) {
            if (state.TelnetEvents != null) {
                state.TelnetEvents.FireDont(optionCode);
            }
        }

        public override void FireError(int errorCode, string description) {
            if (state.TelnetEvents != null) {
                state.TelnetEvents.FireError(errorCode, description);
            }
        }

        public override void OnReadyToSend() {
            // The base class handles readiness first, then the sink is notified.
            base.OnReadyToSend();
            if (state.TelnetEvents != null) {
                state.TelnetEvents.FireReadyToSend();
            }
        }

        public void RaiseSubOption(byte[] subOption) {
            if (state.TelnetEvents != null) {
                state.TelnetEvents.FireSubOption(subOption);
            }
        }

        public void RaiseWill(int optionCode) {
            if (state.TelnetEvents != null) {
                state.TelnetEvents.FireWill(optionCode);
            }
        }

        public void RaiseWont(int optionCode) {
            if (state.TelnetEvents != null) {
                state.TelnetEvents.FireWont(optionCode);
            }
        }

        /// <summary>
        /// Runs once before the first use of the type.
        /// </summary>
        static TelnetEventForwarder() {
            QueryNormalizer2.RegisterResourceResolver();
        }

        internal sealed class TelnetHolder {
            internal TextBuffer Payload;

            internal TelnetHolder() {
            }
        }
    }
}
