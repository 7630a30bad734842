/*
 * Fetches the time from a server, using either a "time?" request (protocol 0, port 37) or a
 * 48-byte NTP request (protocol 1, port 123), and formats the reply as UTC and local strings.
 * RunOperation marks one operation as current under the lock on base.a, sends, and loops until
 * OnDataReceived fills utcTime. Its finally block returns the client to idle. Operation 2 asks to
 * set the system clock, which OnDataReceived reports as pending error 700.
 */
namespace App.Messaging {
	sealed class TimeClient : ConnectionBridge {
		public const int BusyErrorCode = 1000;
		const int OperationNone = 0;
		const int OperationQuery = 1;
		const int OperationSetTime = 2;
		const int ReservedValueA = 0;
		const int ReservedValueB = 2;
		const int ReservedValueC = 5;
		/// <summary>
		/// Byte offsets of the NTP packet fields; of these, only the transmit-time offsets are
		/// read.
		/// </summary>
		const int StratumOffset = 1;
		const int PollOffset = 2;
		const int PrecisionOffset = 3;
		const int RootDelayOffset = 4;
		const int RootDispersionOffset = 8;
		const int ReferenceIdOffset = 12;
		const int ReferenceTimeOffset = 16;
		const int OriginateTimeOffset = 24;
		const int ReceiveTimeOffset = 32;
		const int TransmitTimeOffset = 40;
		const int TransmitFractionOffset = 44;
		const int PacketLength = 48;
		protected internal const int ProtocolTime = 0;
		protected internal const int ProtocolNtp = 1;
		protected internal int Protocol;
		int currentOperation;
		bool returnSecondsFraction;
		ITimeHandler handler;
		string utcTime = "";
		string localTime = "";
		int timePort = 37;
		string timeServer = "clock.nist.gov";
		public TimeClient(object owner, object context)
			: base(owner, context) {
			if (owner is ITimeHandler) {
				this.handler = (ITimeHandler)owner;
			}
			this.Initialize();
		}
		public override void ResetState4() {
			this.Initialize();
		}
		void Initialize() {
			this.Protocol = 0;
			this.currentOperation = 0;
			this.utcTime = "";
			this.localTime = "";
			this.timePort = 37;
			this.timeServer = "clock.nist.gov";
			this.returnSecondsFraction = false;
		}
		public void GetPort() {
			this.StartOperation(2);
		}
		public void QueryLocalTime() {
			this.StartOperation(1);
		}
		/// <summary>
		/// Handles the ReturnSecondsFraction setting: a read returns its value as text, and a write
		/// sets it and returns ''. Other names go to the base.
		/// </summary>
		protected internal override string GetContentText(ConfigRequest request) {
			if (request.IsNamed("ReturnSecondsFraction")) {
				if (request.IsRead()) {
					return System.Convert.ToString(this.returnSecondsFraction);
				}
				this.returnSecondsFraction = request.GetBool();
			}
			else {
				return base.GetContentText(request);
			}
			return "";
		}
		public int GetEncryptionAlgorithmName() {
			return this.currentOperation;
		}
		internal void ResetState() {
			this.utcTime = (this.localTime = "");
			this.Ti();
		}
		internal override void CloseSocketOverride() {
			lock (base.a) {
				base.CloseSocketOverride();
				this.utcTime = (this.localTime = "");
				Platform.PulseAll(base.a);
			}
		}
		public bool IsIdle() {
			return this.currentOperation == 0;
		}
		public void StartOperation(int operation) {
			this.RunOperation(operation);
		}
		/// <summary>
		/// Operation 0 only closes the socket; other operations are refused with error 1000 while
		/// one is running. Port and host are applied from the fields on every call, so changes made
		/// between calls take effect.
		/// </summary>
		void RunOperation(int operation) {
			if (operation == 0) {
				this.CloseSocketOverride();
				return;
			}
			lock (base.a) {
				if (this.currentOperation != 0) {
					throw new CodedException(1000, "Control is busy performing current action.");
				}
				this.ResetState();
				this.currentOperation = operation;
			}
			this.SetRemotePort(timePort);
			this.SetRemoteHost(timeServer);
			ByteBuffer4 request = new ByteBuffer4();
			try {
				// The NTP request is the byte 27 followed by zeros up to 48 bytes.
				if (this.Protocol == 1) {
					request.AppendByte(27);
					for (int index = 1; index < 48; index++) {
						request.AppendByte(0);
					}
				}
				else {
					request.Append(StringUtil2.GetLatin1Bytes("time?"));
				}
				this.SetControlActive(true);
				this.SendPayload(request.ToArray());
				lock (base.a) {
					// Loops calling Tc until OnDataReceived fills utcTime.
					while (this.utcTime.Length == 0) {
						this.Tc();
					}
				}
			}
			finally {
				// Runs on both success and failure, so the busy check passes on the next call.
				this.currentOperation = 0;
				this.SetControlActive(false);
			}
		}
		public string IsScopeRequired() {
			return this.localTime;
		}
		public string IsFinished() {
			return this.utcTime;
		}
		public int GetLevel() {
			return this.timePort;
		}
		public void SetTimePort(int port) {
			this.timePort = port;
		}
		public string GetTimeServer() {
			return this.timeServer;
		}
		public void SetTimeServer(string server) {
			this.timeServer = server;
		}
		public int GetProtocol() {
			return this.Protocol;
		}
		/// <summary>
		/// Resets the port to the protocol's default, so call SetTimePort afterwards for a custom
		/// port.
		/// </summary>
		public void SetProtocol(int protocol) {
			if (protocol < 0 || protocol > 1) {
				throw new CodedException(202, "Invalid Protocol.");
			}
			this.Protocol = protocol;
			if (protocol == 1) {
				this.SetTimePort(123);
			}
			else {
				this.SetTimePort(37);
			}
		}
		public override void RaiseError(int code, string message) {
			if (this.handler != null) {
				this.handler.TY(code, message);
			}
		}
		public override void OnDataReceived(byte[] packet, string host, int port) {
			try {
				this.SetControlActive(false);
			}
			catch (CodedException) {
			}
			// The time-protocol reply starts with the seconds; NTP reads the transmit timestamp at
			// 40 and its fraction at 44.
			int secondsOffset = 0;
			int fractionOffset = -1;
			if (this.Protocol == 1) {
				secondsOffset = TransmitTimeOffset;
				fractionOffset = TransmitFractionOffset;
			}
			// Masking keeps the 32 bits unsigned, so values past 2^31 stay positive.
			long seconds = (StringUtil2.ReadBigEndian(packet, secondsOffset, 4) & 4294967295L);
			long fraction = 0;
			if (fractionOffset > 0 && packet.Length >= fractionOffset + 4) {
				fraction = (StringUtil2.ReadBigEndian(packet, fractionOffset, 4) & 4294967295L);
				// Converts the binary fraction to rounded ten-thousandths: 0x80000000 / 2^32 =
				// 0.5, plus 0.00005, times 10000 = 5000.5, truncated to 5000.
				fraction = (long)((fraction / 4.294967296e+09 + 5e-05) * 10000d);
			}
			// Seconds are added to the UTC base instant built here, and the local string is
			// converted from that result.
			System.DateTime utc = new System.DateTime(1900, 1, 1, 0, 0, 0, 0, System.DateTimeKind.Utc);
			utc = utc.AddMilliseconds(seconds * 1000);
			System.DateTime local = utc.ToLocalTime();
			try {
				// The clock is not set; the error is stored through SetPendingError, and the time
				// strings are still filled in.
				if (this.currentOperation == 2) {
					throw new CodedException(700, "Operation not supported on this buid");
				}
			}
			catch (System.Exception exception) {
				string message = "Could not set system time: " + CodedException.GetMessage(exception);
				SetPendingError(new CodedException(700, message));
			}
			this.utcTime = utc.ToString("MM/dd/yyyy HH:mm:ss");
			// With the flag set, the UTC string gets four fraction digits, which are '.0000' under
			// protocol 0.
			if (this.returnSecondsFraction) {
				this.utcTime = this.utcTime + "." + fraction.ToString("d4");
			}
			this.localTime = local.ToString("MM/dd/yyyy HH:mm:ss");
		}
		static long EpochOffsetLocal = 2208970800000;
		static long TimeZoneOffset = 18000000;
		static long EpochOffset = TimeClient.EpochOffsetLocal + TimeClient.TimeZoneOffset;
	}
}
