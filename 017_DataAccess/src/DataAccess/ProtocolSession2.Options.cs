/*
 * Wraps a transport object with session-level writes, reads and option setters, and handles the
 * first reply line of a tunnelled connection. Most mutating members pass Payload to
 * QueryParser3.Release before a try block and again in its finally, so their bodies run between
 * two paired calls on the same object. Every write checks that state.charCount equals 2 and
 * otherwise throws AppException 1117. ProcessCommand builds and sends a request line, and
 * ProcessPacket gathers the reply line, checks its status digit when a blank line arrives, and
 * forwards each packet through OnDataWritten.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace DataAccess
{
	internal partial class ProtocolSession2 : ConnectionHandler2, IParameterSet, nsoftware.core.ISSLEvents
	{
		/// <summary>
		/// Sends one buffer directly through transport.Send, with optional timing bookkeeping
		/// around the send.
		/// </summary>
		public virtual void WriteBytes(byte[] data, int offset, int length)
		{
			bool timed = false;
			object lockObject = null;

			// isEof is cleared before the null and zero-length check, so even an empty call resets
			// it, which changes what ReadAvailable reports.
			isEof = false;
			if (data == null || length == 0)
				return;

			// The same object captured here is passed again in the outer finally, so both calls
			// pair up even if Payload changes during the send.
			QueryParser3.Release<object>(lockObject = Payload, 37, 1);
			try
			{
				if (state.charCount != 2)
					throw new AppException(1117, ReturnValueCommand.DecodeTableEntry(1079453103, 3, 5, 10L));

				// Timing applies only when the base counter is positive and no start has been
				// recorded yet, for example Counter 5 with StartTicks 0. A counter of 0 skips both
				// ResetState and the cleanup below.
				timed = base.Counter > 0 && StartTicks == 0L;
				if (timed)
					this.ResetState();

				try
				{
					transport.Send(data, offset, length);
				}
				finally
				{
					// Because this runs in a finally, StartTicks is cleared and a pending stop is
					// acted on even when transport.Send throws.
					if (timed)
					{
						StartTicks = 0L;
						if (StopRequested)
							this.ResetSession();
					}
				}
			}
			finally
			{
				QueryParser3.Release<object>(lockObject, 530, 567);
			}
		}

		/// <summary>
		/// Splits a range into pieces of at most chunkSize bytes and writes each with the same
		/// flags while holding the paired calls once for the whole range.
		/// </summary>
		internal void WriteChunk(byte[] data, int offset, int length, int flags, int chunkSize)
		{
			object lockObject;
			QueryParser3.Release<object>(lockObject = Payload, 362, 334);
			try
			{
				if (state.charCount != 2)
					throw new AppException(1117, ReturnValueCommand.DecodeTableEntry(1079453099, 5, 1, 2L));

				// For example, length 150000 with chunkSize 65536 writes 65536, 65536 and then
				// 18928 bytes. A length of 0 or less writes nothing and still passes the state
				// check.
				while (length > 0)
				{
					int count = length > chunkSize ? chunkSize : length;
					transport.Write(data, offset, count, flags);
					offset += count;
					length -= count;
				}
			}
			finally
			{
				QueryParser3.Release<object>(lockObject, 618, 591);
			}
		}

		/// <summary>
		/// data must be non-null, since data.Length is read before WriteChunk runs.
		/// </summary>
		internal void WriteAll(byte[] data, int flags)
		{
			this.WriteChunk(data, 0, data.Length, flags, 65536);
		}

		internal void WriteBlock(byte[] data, int offset, int length, int flags)
		{
			this.WriteChunk(data, offset, length, flags, 65536);
		}

		/// <summary>
		/// Returns 0 when state.charCount is not 2. Returns bytesWritten after end of data, asks
		/// the transport only while the base counter is 0, and returns 0 otherwise.
		/// </summary>
		public int ReadAvailable()
		{
			int available = 0;
			object lockObject;
			QueryParser3.Release<object>(lockObject = Payload, 926, 954);
			try
			{
				if (state.charCount != 2)
					available = 0;
				else if (isEof)
					available = bytesWritten;
				else if (base.GetCounter() == 0)
					available = transport.GetAvailable();
				else
					available = 0;
			}
			finally
			{
				QueryParser3.Release<object>(lockObject, 420, 385);
			}
			return available;
		}

		public virtual bool IsConnected7()
		{
			return isOpen;
		}

		/// <summary>
		/// The value is kept in state.byteCount as well as given to the transport, so GetTimeout2
		/// answers from that field without querying the transport.
		/// </summary>
		public void SetTimeout2(int value)
		{
			object lockObject;
			QueryParser3.Release<object>(lockObject = Payload, 259, 295);
			try
			{
				state.byteCount = value;
				transport.SetTimeout(value);
			}
			finally
			{
				QueryParser3.Release<object>(lockObject, 235, 206);
			}
		}

		public int GetTimeout2()
		{
			return state.byteCount;
		}

		/// <summary>
		/// Stores the value in RetryCount2. In async mode an empty WriteBuffer4 call follows while
		/// the paired calls are still active.
		/// </summary>
		public void SetReadLimit(int value)
		{
			object lockObject;
			QueryParser3.Release<object>(lockObject = Payload, 969, 1005);
			try
			{
				RetryCount2 = value;
				if (this.IsAsync)
					WriteBuffer4(DataChannelBase.EmptyBytes, 0, 0, false);
			}
			finally
			{
				QueryParser3.Release<object>(lockObject, 406, 435);
			}
		}

		public int GetReadLimit()
		{
			return RetryCount2;
		}

		/// <summary>
		/// This getter and the other transport getters below call the transport directly, without
		/// the paired Release calls that the setters make.
		/// </summary>
		public bool IsReadable()
		{
			return transport.IsReadable();
		}

		public void SetBlocking(bool value)
		{
			object lockObject;
			QueryParser3.Release<object>(lockObject = Payload, 597, 625);
			try
			{
				transport.SetBlocking(value);
			}
			finally
			{
				QueryParser3.Release<object>(lockObject, 720, 757);
			}
		}

		public void SetNoDelay(bool value)
		{
			object lockObject;
			QueryParser3.Release<object>(lockObject = Payload, 343, 371);
			try
			{
				transport.SetNoDelay(value);
			}
			finally
			{
				QueryParser3.Release<object>(lockObject, 670, 699);
			}
		}

		public bool IsTransferring()
		{
			return transport.IsTransferring();
		}

		public void SetPriority(int value)
		{
			object lockObject;
			QueryParser3.Release<object>(lockObject = Payload, 768, 804);
			try
			{
				transport.SetPriority(value);
			}
			finally
			{
				QueryParser3.Release<object>(lockObject, 823, 786);
			}
		}

		public int GetPendingBytes2()
		{
			return transport.GetPendingBytes();
		}

		public void SetSecureMode(bool value)
		{
			object lockObject;
			QueryParser3.Release<object>(lockObject = Payload, 651, 687);
			try
			{
				transport.SetSecureMode(value);
			}
			finally
			{
				QueryParser3.Release<object>(lockObject, 851, 886);
			}
		}

		public void SetCompression(bool value)
		{
			object lockObject;
			QueryParser3.Release<object>(lockObject = Payload, 312, 284);
			try
			{
				transport.SetCompression(value);
			}
			finally
			{
				QueryParser3.Release<object>(lockObject, 489, 460);
			}
		}

		public bool IsReadyToSend()
		{
			return transport.IsReadyToSend();
		}

		public void SetKeepAlive2(bool value)
		{
			object lockObject;
			QueryParser3.Release<object>(lockObject = Payload, 429, 393);
			try
			{
				transport.SetKeepAlive(value);
			}
			finally
			{
				QueryParser3.Release<object>(lockObject, 952, 925);
			}
		}

		public bool IsAuthenticated()
		{
			return transport.IsAuthenticated();
		}

		public void SetRetryCount(int value)
		{
			object lockObject;
			QueryParser3.Release<object>(lockObject = Payload, 494, 458);
			try
			{
				transport.SetRetryCount(value);
			}
			finally
			{
				QueryParser3.Release<object>(lockObject, 804, 769);
			}
		}

		public int GetRetryCount()
		{
			return transport.GetRetryCount();
		}

		public void SetWindowSize(int value)
		{
			object lockObject;
			QueryParser3.Release<object>(lockObject = Payload, 627, 599);
			try
			{
				transport.SetWindowSize(value);
			}
			finally
			{
				QueryParser3.Release<object>(lockObject, 279, 306);
			}
		}

		public int GetWindowSize()
		{
			return transport.GetWindowSize();
		}

		public virtual void SetLimit2(int value)
		{
			object lockObject;
			QueryParser3.Release<object>(lockObject = Payload, 740, 704);
			try
			{
				transport.SetLimit(value);
			}
			finally
			{
				QueryParser3.Release<object>(lockObject, 48, 21);
			}
		}

		public int GetLimit2()
		{
			return transport.GetLimit();
		}

		public virtual void SetMaxSize(int value)
		{
			object lockObject;
			QueryParser3.Release<object>(lockObject = Payload, 26, 62);
			try
			{
				transport.SetMaxSize(value);
			}
			finally
			{
				QueryParser3.Release<object>(lockObject, 572, 537);
			}
		}

		public int GetMaxSize()
		{
			return transport.GetMaxSize();
		}

		internal void SetPosition(long value)
		{
			object lockObject;
			QueryParser3.Release<object>(lockObject = Payload, 436, 400);
			try
			{
				transport.SetPosition(value);
			}
			finally
			{
				QueryParser3.Release<object>(lockObject, 894, 859);
			}
		}

		internal long GetPosition5()
		{
			return transport.GetPosition();
		}

		/// <summary>
		/// The transport timeout is enabled only for a positive counter. Zero or a negative value
		/// turns it off.
		/// </summary>
		public override void SetCounter(int value)
		{
			base.SetCounter(value);
			transport.SetTimeoutEnabled(value > 0);
		}

		/// <summary>
		/// Uses a fixed text when the context tags are not a non-empty string. Otherwise the tags
		/// text is placed between two fixed pieces.
		/// </summary>
		private string ReadLabel()
		{
			object tags = Context.GetTags();
			string label;
			if (StringDecoder.IsNullOrEmpty(tags as string))
				label = ResponseParser.DecodeStringAlternate(8, 333513050, '\u0083');
			else
				label = ConditionNormalizer2.ConcatOrReplace<string, string, string>(MelmeTro.core.ConnectionOption.DecodeString(3, 1116050660, 7), tags as string, DaemonDataSourceFactory.ResolveName('\u0007', 0, 1485138190, typeof(EvdeFen.Sql.SqlValueExpression)), 'ʷ', 733);
			return label;
		}

		/// <summary>
		/// The request is made of five pieces, with hostName and state.position in slots 1 and 3,
		/// joined into one string. The user name and the label are then appended, and the line is
		/// sent as bytes.
		/// </summary>
		private void ProcessCommand()
		{
			object[] parts = new object[5];
			parts[0] = ResponseParser.DecodeStringAlternate(6, 333548266, 'þ');
			parts[1] = hostName;
			parts[2] = ResponseParser.DecodeStringFromTable(1, 851956695, '\u0099');
			parts[3] = this.state.position;
			parts[4] = StringResolver.DecodeString(1L, null, 994093307, 4);

			string request = ArrayJoiner.JoinValues(parts, 'υ', 'ί');
			object userName = Context.GetUserName();
			// The user-name piece is added only when the name has a positive length, so a missing
			// or empty name leaves the request unchanged.
			if (execmodel.ExistsExecutor.GetLength<string>((string)userName, 'Ƃ', 'ƶ') > 0)
				request = EvdeFen.Functions.MINUTE.Concat<string, string, string, string>(request, MelmeTro.core.MIMEPart.DecodeString(null, 7, '/', 278923628), userName as string, DaemonDataSourceFactory.ResolveName('¬', 8, 1485138182, typeof(MelmeTro.core.CCmdBehavior)), 'ď', 'ē');

			request = QueryPreparationStatement.ConcatenateValues<string, string>(request, this.ReadLabel(), 222, 200);
			this.WriteBytes2(StringDecoder.GetBytes(ObjectHelper.GetValueOr<object>(request, 840, 'Ϳ')));

			// Any extra bytes in state.byteBuffer go after the request text and before the closing
			// CR LF, so they belong to the same line.
			if (this.state.byteBuffer.Length > 0)
				this.WriteBytes2(this.state.byteBuffer);

			this.WriteBytes2(DataChannelBase.CrLfBytes);
		}

		/// <summary>
		/// Gathers data in state.decodedChars until the first line ends and stores that line in
		/// RawData. A later empty line, or one starting with byte 13, triggers the status check.
		/// Every packet is still forwarded.
		/// </summary>
		private void ProcessPacket(byte[] data, bool lineEnd)
		{
			int count = data.Length;

			if (RawData == null)
			{
				if (lineEnd)
				{
					this.state.decodedChars.InsertBytes(data, 0, data.Length);
					int length = this.state.decodedChars.GetPosition();
					// A trailing byte 13 is dropped from both RawData and the forwarded count. For
					// example, a 20-byte packet ending in 13 stores 19 bytes and forwards
					// data[0..19).
					if (this.state.decodedChars.GetByte(length - 1) == 13)
					{
						length--;
						count--;
					}
					RawData = this.state.decodedChars.Slice(0, length);
				}
				else
				{
					this.state.decodedChars.WriteBuffer(data);
				}
			}
			else if (lineEnd && (data.Length == 0 || data[0] == 13))
			{
				// The check reads RawData[9], so a first line shorter than 10 bytes fails here and
				// ends in the catch below.
				try
				{
					// RawData holds the proxy's first reply line; byte 9 is the first digit of the
					// status code after the protocol version and space. A digit 50 ('2') brings
					// the tunnel up; any other digit raises an error carrying the reply text.
					if (RawData[9] == 50)
						this.EnsureConnected();
					else
						throw new AppException(118, ConditionNormalizer2.ConcatOrReplace<string, string, string>(nsoftware.IPWorks.ECertMgr.DecodeString(12, 0, 675233519), StringDecoder.BytesToText(RawData, base.SourcePath), TDS.Core.TDS_Token.DecodeCachedString(typeof(MelmeTro.core.CALL_TYPE), 8, 1094158630), 'ͅ', 815));
				}
				catch (Exception)
				{
					// Any failure here, including the AppException thrown above or an error from
					// EnsureConnected, is replaced by a new AppException 118 that carries the
					// RawData text.
					throw new AppException(118, ConditionNormalizer2.ConcatOrReplace<string, string, string>(nsoftware.IPWorks.ECertMgr.DecodeString(10, 3, 675233516), StringDecoder.BytesToText(RawData, base.SourcePath), TDS.Core.TDS_Token.DecodeCachedString(typeof(PatternFilter2), 8, 1094158630), 'ʰ', 730));
				}
			}

			// The packet is copied only when a trailing 13 was removed. Otherwise the original
			// array is passed on.
			if (count == data.Length)
				this.OnDataWritten(data);
			else
				this.OnDataWritten(StringDecoder.SliceBytes(data, 0, count));
		}

		/// <summary>
		/// Picks one of two fixed names, depending only on whether Context.GetPort() returns 4.
		/// </summary>
		private string ReadSessionName()
		{
			if (Context.GetPort() == 4)
				return ResponseParser.DecodeStringAlternate(4, 333513045, 'õ');
			return ResponseParser.DecodeStringAlternate(3, 333538458, '\u0014');
		}
	}
}
