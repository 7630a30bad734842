/*
 * Resolves host and port settings into Context, and feeds byte streams into the session.
 * Resolution tries two native lookups and then a line-by-line scan, and stops at the first source
 * that yields a usable host and port. Stream input goes through ReadStream, which reads fixed-size
 * chunks into WriteBlock. OpenFromString and ProcessStream differ only in whether bytes are
 * counted into bytesWritten and whether the stream is closed afterwards. The transport-flag and
 * payload setters store the value, but forward it to transport only while state.charCount is 2.
 */
namespace DataAccess
{
	internal partial class ProtocolSession2 : ConnectionHandler2, IParameterSet, nsoftware.core.ISSLEvents
	{
		private void ResolveConnectionSettings()
		{
			string host;
			int port;
			// The native lookups run only when both checks pass; otherwise control goes straight
			// to the line scan below.
			if (DataChannelBase.IsInitialized() && TryInitialize())
			{
				host = ResponseParser.DecodeStringAlternate(8, 333513050, 'Q');
				port = -1;
				InvokeNative(QueryPreparationStatement.ConcatenateValues<string, string>(DaemonDataSourceFactory.ResolveName('\u009C', 0, 1485143125, typeof(MelmeTro.core.FlattenSchemaBuilder)), hostName, 385, 407), ref host, ref port);
				// A lookup is accepted only when ParseOrLength on host returns a positive value
				// and port is no longer its preset -1. The first accepted lookup returns, and
				// SetPort records 1 or 3 depending on which lookup supplied the values.
				if (execmodel.ExistsExecutor.ParseOrLength<string>(host, '˩', '˝') > 0 && port > -1)
				{
					Context.SetDatabase(host);
					Context.SetTimeout(port);
					Context.SetPort(1);
					return;
				}
				// The key for the second lookup is joined from four parts, including hostName and
				// the current state.position.
				object[] parts = new object[4];
				parts[0] = MelmeTro.core.MIMEPart.Ⴃ(null, 1, '\u0011', 278923549);
				parts[1] = hostName;
				parts[2] = ResponseParser.DecodeStringFromTable(0, 851956694, '^');
				parts[3] = this.state.position;
				InvokeNative(ArrayJoiner.JoinValues(parts, '1', '['), ref host, ref port);
				if (execmodel.ExistsExecutor.ParseOrLength<string>(host, '͇', 'ͳ') > 0 && port > -1)
				{
					Context.SetDatabase(host);
					Context.SetTimeout(port);
					Context.SetPort(3);
					return;
				}
			}
			// If validation fails, the method returns with Context unchanged.
			if (!SessionConfig.ValidateConnection(this.IsClosed))
			{
				return;
			}
			StringResultCursor cursor = new StringResultCursor(SessionConfig.LoadCredential(this.IsClosed), ReturnValueCommand.DecodeTableEntry(1079453875, 17, 2, 5L));
			string foundHost = ResponseParser.DecodeStringAlternate(4, 333513046, 'é');
			int foundPort = -1;
			while (cursor.Advance())
			{
				string line = cursor.ReadToken() as string;
				// start and end mark two delimiters in the line. The host is the text between
				// them, and the port is parsed from the trimmed text after end; the first matching
				// line wins through break.
				int start = IndexEncoder.IndexOfSequence<string, string>(line, ResponseParser.DecodeStringAlternate(6, 333513749, '&'), 642, 669);
				int end = IndexEncoder.IndexOfSequence<string, string>(line, ResponseParser.DecodeStringFromTable(1, 851956695, '-'), 288, 319);
				if (start > -1 && end > -1 && StringMatcher3.Matches<string, string>(line, ResponseParser.DecodeStringAlternate(4, 333548239, ' '), '}', '\u001D'))
				{
					foundHost = StringDecoder.Substring(line, start + 1, end);
					foundPort = execmodel.ExistsExecutor.ParseOrLength<string>(EvdeFen.Functions.UPPER.TrimText<string>(StringDecoder.SubstringFrom(line, end + 1), 44, 108), '˾', 'ˋ');
					break;
				}
			}
			// This is the same acceptance test the lookups use; if no line matched, foundPort
			// stays -1 and Context is left unchanged.
			if (execmodel.ExistsExecutor.ParseOrLength<string>(foundHost, '̃', '̷') > 0 && foundPort > -1)
			{
				Context.SetDatabase(foundHost);
				Context.SetTimeout(foundPort);
				Context.SetPort(3);
			}
		}
		public void SetBufferingEnabled(bool a)
		{
			IsSecure3=a;
		}
		public bool IsStateIdle()
		{
			// state.charCount serves as a state code; these three methods test it for 0, 1 and 2.
			bool a;a=this.state.charCount==0;
			return a;
		}
		public bool IsStateActive()
		{
			bool a=this.state.charCount==1;
			return a;
		}
		public bool IsStateComplete()
		{
			bool a=this.state.charCount==2;
			return a;
		}
		public void SetTransportEnabled(bool a)
		{
			object b;
			QueryParser3.Release<object>(b = Payload, 471, 499);
			try
			{
				isClosing = a;
				// The flag is always stored, but it is forwarded to transport only in state 2.
				if (this.state.charCount == 2)
				{
					transport.ႷႤႼ(a);
				}
			}
			finally
			{
				QueryParser3.Release<object>(b, 113, 84);
			}
		}
        public bool IsTransportEnabled()
		{
			bool a=isClosing;
			return a;
		}
		public void SetPayload(byte[] a)
		{
			object b;
			QueryParser3.Release<object>(b = Payload, 1013, 977);
			try
			{
				// The stored copy from CloneBytes, not the caller's array, is what reaches
				// transport.
				this.buffer = StringDecoder.CloneBytes(a);
				if (this.state.charCount == 2)
				{
					transport.ႷႤႳ(this.buffer);
				}
			}
			finally
			{
				QueryParser3.Release<object>(b, 776, 813);
			}
		}
        public byte [] GetPayload2()
		{
			object a;a = this.buffer;
			return (byte[])a;
		}
		public void OpenFromString(string a)
		{
			try
			{
				// With isEof set to true, ReadStream adds each chunk's size to bytesWritten, which
				// is reset to 0 here. Passing true makes ReadStream close the file stream
				// afterwards.
				isEof=true;bytesWritten=0;
				this.ReadStream((ByteStream)(global::System.IO.Stream)new BufferedStreamWrapper((global::System.IO.Stream)(ByteStream)new FileBuffer(a)), true);
			}
			catch(global::System.IO.IOException b)
			{
				object c=QueryPreparationStatement.ConcatenateValues<string, string>(ReturnValueCommand.DecodeTableEntry(1079322089, 17, 3, 11L), AppException.GetMessage(b), 254, 232);
				throw new AppException(303, (string)c);
			}
		}
        public void ProcessStream(ByteStream a)
		{
			// Bytes are not counted here, and the caller's stream is closed only when isConnected
			// is true.
			isEof=false;this.ReadStream(a, isConnected);
		}
        public virtual void ReadStream(ByteStream a, bool b)
		{
			bool resetPending = false;
			object payloadLock;
			try
			{
				try
				{
					// Throws error 702 unless transport reports true or the counter is non-zero.
					if (!(transport.ႷႰႼ() || base.GetCounter() != 0))
					{
						throw new AppException(702, TDS.Core.TDS_Token.DecodeCachedString(typeof(OffsetResultSet), 0, 1094134926));
					}
					// When a reset runs here, the finally below clears StartTicks, and calls
					// ResetSession if StopRequested is set, even when reading fails.
					resetPending = base.Counter > 0 && StartTicks == 0L;
					if (resetPending)
					{
						this.ResetState();
					}
					try
					{
						// A GetMaxSize of 0 selects the default 65536-byte chunk; for example, a
						// 150000-byte stream is written as 65536, 65536 and 18928 bytes.
						int size = this.GetMaxSize() != 0 ? this.GetMaxSize() : 65536;
						byte[] data = new byte[size];
						int count;
						while ((count = a.Read(data, 0, data.Length)) > 0)
						{
							// Each WriteBlock call is bracketed by paired Release calls on
							// Payload, the same pattern the setters use.
							QueryParser3.Release<object>(payloadLock = Payload, 184, 156);
							try
							{
								this.WriteBlock(data, 0, count, 1);
								if (isEof)
								{
									bytesWritten += count;
								}
							}
							finally
							{
								QueryParser3.Release<object>(payloadLock, 63, 26);
							}
						}
					}
					finally
					{
						if (resetPending)
						{
							StartTicks = 0L;
							if (StopRequested)
							{
								this.ResetSession();
							}
						}
					}
				}
				catch (global::System.IO.IOException ex)
				{
					throw new AppException(305, QueryPreparationStatement.ConcatenateValues<string, string>(ResponseParser.DecodeStringAlternate(6, 333548278, '\u0017'), AppException.GetMessage(ex), 511, 489));
				}
			}
			finally
			{
				try
				{
					// Errors on close are swallowed, so they cannot replace an exception already
					// raised by the read.
					if (b && a != null)
					{
						a.CloseStream();
					}
				}
				catch (global::System.IO.IOException)
				{
				}
			}
		}
        public void SetCurrentStream(ByteStream a)
		{
			ProtocolSession2 c=this;object b=a;c.state.fallbackInfo=(ByteStream)b;
		}
        protected internal virtual void Close()
		{
			// Any AppException from the flush is discarded, so Close never throws it.
			try{this.FlushResults(false, false);}catch(AppException){}
		}
        public void WriteBuffer2(byte[] a)
		{
			// Null or empty arrays are ignored instead of being passed to transport.
			if (a != null && a.Length > 0)
			{
				transport.ႷႭႠ(a);
			}
		}
		public void WriteBytes3(byte[] a)
		{
			if (a != null && a.Length != 0)
			{
				WriteBytes(a, 0, a.Length);
			}
		}
	}
}
