/*
 * Queries a time server over UDP and turns its reply into a timestamp, and can also set the system
 * clock from it. StatusCode picks the protocol: 0 sends a packet built from a decoded string to
 * port 37 and reads a 4-byte seconds count at offset 0, while 1 sends a 48-byte NTP-style request
 * to port 123 and reads seconds at offset 40 and a fraction at offset 44. SetBufferSize starts a
 * request through StartRequest, and OnDataIn handles the reply by filling ActiveText and localTime
 * from the seconds counted from 1900. state.Mode is nonzero only while a request runs, and
 * OnDataIn sets the clock only when it is 2.
 */
using System;
using System.Globalization;

namespace DataAccess
{
	internal sealed class DataConnection2 : UdpPortEventAdapter
	{
		private static long epochBase = 2208970800000L;
		private static long zoneOffset = 18000000L;
		private static long epochOffset = epochBase + zoneOffset;

		private string localTime;

		private string server;

		/// <summary>
		/// Holds the owner only when it implements the events interface; otherwise it stays null
		/// and FireError drops errors.
		/// </summary>
		private nsoftware.core.INetclockEvents events;

		private MelmeTro.Formatters.percentage.DataConnectionState state;

		/// <summary>
		/// Selects the protocol: 0 or 1, kept in step with the remote port by SetStatus.
		/// </summary>
		protected internal int StatusCode = 0;

		static DataConnection2()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}

		public DataConnection2(object owner, object context) : base(owner, context)
		{
			state = new MelmeTro.Formatters.percentage.DataConnectionState();
			StatusCode = 0;
			state.Mode = 0;
			state.ActiveText = ResponseParser.DecodeStringAlternate(5, 333513047, 'É');
			localTime = ResponseParser.DecodeStringAlternate(4, 333513046, ':');
			state.RemotePort = 37;
			server = MelmeTro.core.ConnectionOption.DecodeString(6, 1116066771, 1);
			state.Validated = false;
			events = null;
			if (owner is nsoftware.core.INetclockEvents)
			{
				events = (nsoftware.core.INetclockEvents)owner;
			}
			// Runs after the assignments above and overwrites ActiveText, localTime and server
			// with its own decoded defaults.
			ResetFields();
		}

		public override void ResetState()
		{
			ResetFields();
		}

		private void ResetFields()
		{
			StatusCode = 0;
			state.Mode = 0;
			state.ActiveText = ResponseParser.DecodeStringAlternate(7, 333513045, 'C');
			localTime = ResponseParser.DecodeStringAlternate(4, 333513046, '±');
			state.RemotePort = 37;
			server = MelmeTro.core.ConnectionOption.DecodeString(7, 1116066771, 1);
			state.Validated = false;
		}

		/// <summary>
		/// Starts a request in mode 2, the only mode in which OnDataIn sets the system clock from
		/// the reply.
		/// </summary>
		public void GetStopRequested()
		{
			SetBufferSize(2);
		}

		/// <summary>
		/// Starts a request in mode 1, which reads the time without setting the clock.
		/// </summary>
		public void GetStatusText()
		{
			SetBufferSize(1);
		}

		protected internal override string ReadValue(QueryParser query)
		{
			if (query.ContainsValue(MelmeTro.core.MIMEPart.Ⴃ(null, 2, '\u0019', 278953697)))
			{
				// With no separator the call is a read and returns the current Validated flag as
				// text; otherwise it sets the flag, which decides whether OnDataIn appends the
				// fraction.
				if (query.HasNoSeparator())
				{
					return (string)SubExpressionWrapper.ToText<object>(state.Validated, '͝', 798);
				}
				state.Validated = query.ValidateTokens();
				return ResponseParser.DecodeStringAlternate(6, 333513044, '%');
			}
			return base.ReadValue(query);
		}

		internal void GetStatusDetail()
		{
			string text;
			localTime = (text = ResponseParser.DecodeStringAlternate(6, 333513044, '\u0096'));
			state.ActiveText = text;
			// Called under the Payload lock from StartRequest, so the old text is cleared before
			// the new mode is set.
			this.Shutdown();
		}

		internal override void FlushPending()
		{
			string text;
			lock (Payload)
			{
				base.FlushPending();
				localTime = (text = ResponseParser.DecodeStringAlternate(8, 333513050, 'Ú'));
				state.ActiveText = text;
				// Payload is disposed while still held by its own lock, after the base flush.
				NetworkUtilities.DisposeObject(Payload);
			}
		}

		public bool GetStatusMessage()
		{
			// Returns true only when no request is running.
			if (state.Mode != 0)
			{
				return false;
			}
			return true;
		}

		public void SetBufferSize(int mode)
		{
			this.StartRequest(mode);
		}

		private void StartRequest(int mode)
		{
			// Mode 0 does not send anything; it flushes and disposes pending state instead.
			if (mode == 0)
			{
				this.FlushPending();
				return;
			}
			lock (Payload)
			{
				// A second request while one runs throws AppException 1000 rather than queuing.
				if (state.Mode != 0)
				{
					throw new AppException(1000, MelmeTro.core.MIMEPart.Ⴃ(null, 7, 'è', 278953676));
				}
				GetStatusDetail();
				state.Mode = mode;
			}
			this.SetRemotePort(state.RemotePort);
			this.Bind(server);
			ByteBuffer7 packet = new ByteBuffer7();
			try
			{
				if (StatusCode == 1)
				{
					packet.WriteByte((byte)27);
					// Bytes 1 to 47 are zero, so with the first byte the packet is 48 bytes long.
					for (int i = 1; i < 48; i++)
					{
						packet.WriteByte((byte)0);
					}
				}
				else
				{
					packet.WriteBuffer(StringDecoder.EncodeDefault(StringResolver.DecodeString(4L, null, 994087594, 5)));
				}
				SetStatusBit(true);
				SendChecked(packet.ToArray());
				lock (Payload)
				{
					if (execmodel.ExistsExecutor.ParseOrLength<string>(state.ActiveText, 'ó', 'Ç') == 0)
					{
						this.ScheduleCheck();
					}
				}
			}
			finally
			{
				// Mode returns to 0 here, so OnDataIn sees mode 2 only while this method is still
				// running, for example during ScheduleCheck.
				state.Mode = 0;
				SetStatusBit(false);
			}
		}

		public string GetWorkerThread()
		{
			return this.localTime;
		}

		public string GetActive()
		{
			return this.state.ActiveText;
		}

		public int PumpWorker()
		{
			return this.state.RemotePort;
		}

		public void SetTimeout(int port)
		{
			this.state.RemotePort = port;
		}

		public string StopThreads()
		{
			return this.server;
		}

		public void ParseNumber(string value)
		{
			this.server = value;
		}

		public int GetCounter()
		{
			return StatusCode;
		}

		public void SetStatus(int mode)
		{
			// Only 0 and 1 are accepted; the port is reset to match, which replaces any port set
			// earlier through SetTimeout.
			if (mode < 0 || mode > 1)
			{
				throw new AppException(202, MelmeTro.core.MIMEPart.Ⴃ(null, 0, 'T', 278953764));
			}
			StatusCode = mode;
			if (mode == 1)
			{
				this.SetTimeout(123);
			}
			else
			{
				this.SetTimeout(37);
			}
		}

		public override void FireError(int errorCode, string errorString)
		{
			if (events != null)
			{
				events.FireError(errorCode, errorString);
			}
		}

		public override void OnDataIn(byte[] data, string host, int port)
		{
			int secondsOffset = 0;
			int fractionOffset = -1;
			long seconds;
			long fraction;
			double fractionValue;
			DateTime dateTime;
			DateTime localValue;
			try
			{
				// An error while clearing the status bit is ignored so the reply is still
				// processed.
				SetStatusBit(false);
			}
			catch (AppException)
			{
			}
			if (StatusCode == 1)
			{
				secondsOffset = 40;
				fractionOffset = 44;
			}
			// Short or null replies are ignored; in mode 0 only 4 bytes are needed, in mode 1 at
			// least 44.
			if (data == null || data.Length < secondsOffset + 4)
			{
				return;
			}
			// The mask keeps the 32-bit count unsigned, so values past 2^31 do not turn negative.
			seconds = StringDecoder.ReadInt64(data, secondsOffset, 4) & 0xFFFFFFFFL;
			fraction = 0L;
			if (fractionOffset > 0 && data.Length >= fractionOffset + 4)
			{
				fraction = StringDecoder.ReadInt64(data, fractionOffset, 4) & 0xFFFFFFFFL;
				fractionValue = fraction / 4.294967296E+09;
				// Rounds the fraction of a second to ten-thousandths, e.g. 2147483648 gives 0.5,
				// then 5000.5, stored as 5000.
				fraction = (long)((fractionValue + 0.00005) * 10000.0);
			}
			CultureInfo culture = new CultureInfo(MelmeTro.core.MIMEPart.Ⴃ(null, 1, '¢', 278984772), false);
			dateTime = new DateTime(1900, 1, 1, 0, 0, 0, 0, ModifyingTransformer.GetCalendar<CultureInfo>(culture, 153, 139));
			// The seconds are turned into milliseconds and added to midnight, 1 January 1900.
			dateTime = PreparedStatement.ShiftTime(ref dateTime, seconds * 1000L, '\u0080', 250);
			localValue = nsoftware.IPWorksEncrypt.DefaultEJWEEvents.ConvertToLocalTime(ref dateTime, 524, 549);
			try
			{
				if (state.Mode == 2)
				{
					SystemClock.SetDate(localValue);
				}
			}
			catch (Exception ex)
			{
				// A failure to set the clock is reported as AppException 700, and the timestamp is
				// still stored below.
				this.ReportException(new AppException(700, QueryPreparationStatement.ConcatenateValues<string, string>(ResponseParser.DecodeStringAlternate(6, 333560205, '\u0010'), AppException.GetMessage(ex), 875, 893) as string));
			}
			state.ActiveText = (string)MelmeTro.core.BasicCSVEvents.FormatDateTime<string>(ref dateTime, DaemonDataSourceFactory.ResolveName('0', 2, 1485140357, typeof(ChunkMessage)), 566, 639);
			if (state.Validated)
			{
				// The fraction is appended only when Validated was set through ReadValue, and in
				// mode 0 it stays 0.
				state.ActiveText = (string)ConditionNormalizer2.ConcatOrReplace<string, string, string>(state.ActiveText, TDS.Core.TDS_Token.DecodeCachedString(typeof(TimeConversions), 3, 1094158637), BitWriter.LongToString<string>(ref fraction, ReturnValueCommand.DecodeTableEntry(1079324700, 9, 8, 3L), 813, '\u034F'), '˙', 691);
			}
			this.localTime = localValue.ToString(DaemonDataSourceFactory.ResolveName('F', 2, 1485140357, typeof(MelmeTro.core.SQLStandardDialect)));
		}
	}
}
