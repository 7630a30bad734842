using System;

namespace DataAccess
{
	internal partial class ProtocolSession2
	{
		/// <summary>
		/// A non-null error is logged, reported and passed to ConnectSsl, and the method returns
		/// without touching the transport; only a null error goes on to set up the connection.
		/// </summary>
		internal void Execute(AppException error)
		{
			if (error != null)
			{
				LogMessage(ResponseParser.DecodeStringFromTable(4, 851921690, 'ï'), error);
				ReportException(error);
				ConnectSsl(error);
				return;
			}

			UpdateLastCheck();
			OpenLog();
			try
			{
				// The per-port branch runs only when Context is non-null, its port is nonzero and
				// it reports secure; every other case goes through EnsureConnected.
				bool secure = Context != null && Context.GetPort() != 0 && Context.IsSecure();
				if (!secure)
				{
					EnsureConnected();
				}
				else
				{
					// The blocking flag and any pending data are saved and receiving is switched
					// off before the port-specific setup; only cases 4, 5 and 8 switch receiving
					// back on.
					state.charBuffer = transport.IsBlocking();
					receivedData = transport.TakePendingData();
					transport.SetReceiveEnabled(false);

					// Port 7 and any value not listed leave the transport as configured above.
					switch (Context.GetPort())
					{
						case 1:
							transport.SetLineTerminator(DataChannelBase.LfBytes);
							state.decodedChars.Reset();
							RawData = null;
							ProcessCommand();
							break;
						case 2:
							// Cases 2, 3 and 6 clear the line terminator and read fixed-length
							// chunks instead (8, 2 and 8 bytes) before sending their first
							// message.
							transport.SetLineTerminator(DataChannelBase.EmptyBytes);
							transport.SetReadLength(8);
							SendHandshakeRecord();
							break;
						case 3:
							ProtocolState = 1;
							transport.SetLineTerminator(DataChannelBase.EmptyBytes);
							transport.SetReadLength(2);
							SendHandshake();
							break;
						case 4:
						case 5:
							transport.SetReceiveEnabled(true);
							state.decodedChars.Reset();
							RawData = null;
							SendStatusReport();
							break;
						case 6:
							transport.SetLineTerminator(DataChannelBase.EmptyBytes);
							transport.SetReadLength(8);
							SendClientMessage();
							break;
						case 7:
							break;
						case 8:
							transport.SetReceiveEnabled(true);
							state.decodedChars.Reset();
							RawData = null;
							state.byteSink.ReadText();
							SendConnectionInfo();
							break;
					}
				}
			}
			catch (AppException ex)
			{
				ReportException(ex);
				// When RecordCount is 1, charCount is cleared before disconnecting; a failure
				// while disconnecting is swallowed so that only the first error is reported.
				if (RecordCount == 1)
				{
					state.charCount = 0;
				}
				try
				{
					transport.Disconnect(false, false);
				}
				catch (AppException)
				{
				}
			}
		}

		internal void WriteBuffer3(byte[] data, bool isLast)
		{
			// Any pending error makes incoming data be ignored.
			if (PendingError != null)
			{
				return;
			}

			if (state.charCount == 2)
			{
				if (Result == null)
				{
					// Bytes are collected only while Result is null, and when IsEncrypted2 is set
					// only the first PendingBytes bytes of the chunk are kept.
					state.decodedBytes.InsertBytes(data, 0, IsEncrypted2 ? PendingBytes : data.Length);
				}

				// Collection stops on the last chunk, or once the position reaches a positive
				// bufferSize; for example, with bufferSize 100 and position 60 it continues, and
				// with no size it waits for isLast.
				bool pending;
				if (isLast)
				{
					pending = false;
				}
				else if (state.bufferSize > 0)
				{
					pending = state.decodedBytes.GetPosition() < state.bufferSize;
				}
				else
				{
					pending = true;
				}

				if (!pending)
				{
					// A non-null Command is used as the charset for decoding; the buffer is then
					// reset and the transport disabled.
					if (Command != null)
					{
						Result = StringDecoder.DecodeWithCharset(state.decodedBytes.ToArray(), Command);
					}
					else
					{
						Result = state.decodedBytes.GetAllText();
					}
					state.decodedBytes.Reset();
					SetTransportEnabled(false);

					try
					{
						if (state.fallbackInfo != null)
						{
							state.fallbackInfo.Write(data, 0, IsEncrypted2 ? PendingBytes : data.Length);
						}
					}
					catch (Exception ex)
					{
						ReportException(ex);
					}
				}

				// Each chunk is forwarded even while still collecting, to WriteBuffer4 when
				// RetryCount2 is positive and to OnDataIn otherwise.
				if (RetryCount2 > 0)
				{
					WriteBuffer4(data, 0, IsEncrypted2 ? PendingBytes : data.Length, isLast);
				}
				else
				{
					OnDataIn(data, isLast);
				}
				return;
			}

			try
			{
				bool secure = Context != null && Context.GetPort() != 0 && Context.IsSecure();
				if (secure)
				{
					if (Context.GetPort() != 1)
					{
						OnDataWritten(data);
					}

					switch (Context.GetPort())
					{
						case 1:
							ProcessPacket(data, isLast);
							break;
						case 2:
						case 6:
							ProcessAlertRecord(data, isLast);
							break;
						case 3:
							DispatchMessage(data, isLast);
							break;
						case 4:
						case 5:
							ProcessHandshakeMessage(data, isLast);
							break;
						case 8:
							ProcessPacket2(data, isLast);
							break;
					}
				}
				else
				{
					// Polls with ApplySetting(Payload, 100) until charCount becomes 2, then
					// re-enters to take the branch above; it stops without handling the data if
					// the connection-state object changes by reference or charCount becomes 3.
					object current = transport.GetConnectionState();
					while (true)
					{
						NetworkUtilities.ApplySetting(Payload, 100);
						if (state.charCount == 2)
						{
							WriteBuffer3(data, isLast);
							break;
						}
						if (current != transport.GetConnectionState() || state.charCount == 3)
						{
							break;
						}
					}
				}
			}
			catch (AppException ex)
			{
				ReportException(ex);
				if (RecordCount == 1)
				{
					state.charCount = 0;
				}
				try
				{
					transport.Disconnect(false, false);
				}
				catch (AppException)
				{
				}
			}
		}

		protected virtual void OnDataWritten(byte[] data)
		{
		}

		internal void HandleError(AppException error)
		{
			if (error != null)
			{
				ReportException(error);
			}

			base.CloseLog();
			SessionState = 0;

			if (state.charCount == 1)
			{
				// When charCount is 1, ConnectSsl receives the pending error, or a new error with
				// code 32000 if there is none; any other nonzero value goes to DisconnectSsl.
				ConnectSsl(PendingError == null ? new AppException(32000, StringResolver.DecodeString(2L, null, 994161061, 6)) : PendingError);
			}
			else if (state.charCount != 0)
			{
				DisconnectSsl(PendingError);
			}

			if (Context != null)
			{
				Context.SetLocked(false);
			}
		}

		internal void AbortWithError(AppException error)
		{
			if (state.charCount == 2)
			{
				AssignError(error);
			}
		}

		internal void ValidateState()
		{
			bool shutdown = state.charCount == 2;
			// Port 1 decides by SessionState being 3 instead of by charCount.
			if (base.Port == 1)
			{
				shutdown = SessionState == 3;
			}
			if (shutdown)
			{
				BeginShutdown();
			}
		}

		internal void ResetReady()
		{
			isOpen = false;
		}
	}
}
