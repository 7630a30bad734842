/*
 * Runs the client side of two proxy handshakes on a connection. One side is a text exchange: it
 * reads a status line and header lines, can read a body of known length or sized in hexadecimal
 * blocks, sends an authorization request, and then waits for a blank line. The other side builds a
 * binary connect packet and reads its one-byte reply code. ProcessHandshakeMessage works as a
 * state machine stored in ProtocolState and keeps its partial data in the shared state buffers. It
 * switches the transport between line mode and raw mode as it goes, and it hands control to
 * EnsureConnected once the proxy has accepted the request.
 */
using nsoftware.core;
using System;
using System.Globalization;

namespace DataAccess
{
	internal partial class ProtocolSession2 : ConnectionHandler2, IParameterSet, ISSLEvents
	{
		private void ProcessHandshakeMessage(byte[] a, bool b)
		{
			// Incoming data builds up in decodedBytes. In line mode, a fragment with b false waits
			// here until the line is complete.
			this.state.decodedBytes.WriteBuffer(a);
			if (!b && this.transport.GetLineMode())
			{
				return;
			}
			bool startBody = false;
			switch (this.ProtocolState)
			{
				// State 1 reads the status line, splitting it into the code between two separators
				// and the text after them.
				case 1:
				{
					string line = this.state.decodedBytes.GetAllText();
					int first = IndexEncoder.IndexOfSequence<string, string>(line, ReturnValueCommand.DecodeTableEntry(1079453762, 29, 5, 6L), 476, 451);
					int second = FormulaAliasRewriter.IndexOfFrom<string, string>(line, ReturnValueCommand.DecodeTableEntry(1079453763, 29, 4, 2L), first + 1, 324, 313);
					string code = StringDecoder.Substring(line, first + 1, second);
					string text = StringDecoder.SubstringFrom(line, second + 1);
					int statusCode = execmodel.ExistsExecutor.Evaluate<string>(EvdeFen.Functions.UPPER.Apply<string>(code, 533, 597), 'Ɋ', 'ɿ');
					// A code starting with '2' means success. A code of 401 or 407 means a
					// challenge, so the headers are read next. Any other code ends the handshake
					// with error 118.
					bool accepted = statusCode == 401 || statusCode == 407 || EvdeFen.Sql.SqlMergeUpdateSpec.GetChar<string>(code, 0, 'ͧ', 777) == '2';
					if (!accepted)
					{
						this.FlushResults(false, false);
						this.FireError(118, line);
						object[] parts = new object[4];
						parts[0] = MelmeTro.core.ConnectionOption.DecodeString(7, 1116050796, 4);
						parts[1] = statusCode;
						parts[2] = ReturnValueCommand.DecodeTableEntry(1079453765, 10, 2, 5L);
						parts[3] = text;
						throw new AppException(118, ArrayJoiner.JoinValues(parts, '-', 'G') as string);
					}
					this.state.decodedBytes.Reset();
					// For example, a code of "200" goes to state 5 and a code of "407" goes to
					// state 2.
					this.ProtocolState = ((EvdeFen.Sql.SqlMergeUpdateSpec.GetChar<string>(code, 0, 'ɂ', 556) == '2') ? 5 : 2);
					return;
				}
				// State 2 handles one header line at a time. Each matched name updates
				// expectedLength, the challenge text or the hasError flag.
				case 2:
				{
					string line = this.state.decodedBytes.GetAllText();
					string name = QueryParser3.Normalize(line) as string;
					string value = QueryParser3.Unquote(line) as string;
					if (StringDecoder.EqualsIgnoreCase(name, MelmeTro.core.ConnectionOption.DecodeString(13, 1116050814, 5)))
					{
						this.expectedLength = execmodel.ExistsExecutor.Evaluate<string>(EvdeFen.Functions.UPPER.Apply<string>(value, 940, 1004), 'κ', 'Ώ');
						this.state.maxChars = 0;
					}
					else if (StringDecoder.EqualsIgnoreCase(name, StringResolver.DecodeString(4L, null, 994093546, 4)))
					{
						string scheme = this.ReadSessionName();
						if (execmodel.ExistsExecutor.Evaluate<string>(value, 'Ɋ', 'ɾ') > execmodel.ExistsExecutor.Evaluate<string>(scheme, '͠', '͔') + 1)
						{
							// Keeps only the part of the value after the session name and one
							// separator character, adding to any challenge text already collected.
							this.state.decodedChars.AppendText(StringDecoder.SubstringFrom(value, execmodel.ExistsExecutor.Evaluate<string>(scheme, 'ņ', 'Ų') + 1));
						}
					}
					else if (StringDecoder.EqualsIgnoreCase(name, TDS.Core.TDS_Token.DecodeCachedString(typeof(EvdeFen.Functions.STARTSWITH), 2, 1094134808)))
					{
						if (execmodel.ExistsExecutor.Evaluate<string>(value, 'Ɏ', 'ɺ') > 0 && StringDecoder.EqualsIgnoreCase(value, StringResolver.DecodeString(13L, null, 994093599, 4)))
						{
							this.state.hasError = true;
						}
					}
					// A final empty line ends the headers. When hasError is set, the body is read
					// in sized blocks through state 6.
					if (!b || a.Length != 0)
					{
						return;
					}
					this.ProtocolState = (this.state.hasError ? 6 : 3);
					if (this.ProtocolState != 3)
					{
						return;
					}
					startBody = true;
					break;
				}
				case 3:
					break;
				case 4:
				{
					// State 4 reads the status line that answers the authorization request. Only a
					// code starting with '2' is accepted.
					string line = this.state.decodedBytes.GetAllText();
					int first = IndexEncoder.IndexOfSequence<string, string>(line, ReturnValueCommand.DecodeTableEntry(1079453760, 23, 7, 6L), 864, 895);
					int second = FormulaAliasRewriter.IndexOfFrom<string, string>(line, ReturnValueCommand.DecodeTableEntry(1079453761, 10, 6, 4L), first + 1, 486, 411);
					string code = StringDecoder.Substring(line, first + 1, second);
					string text = StringDecoder.SubstringFrom(line, second + 1);
					if (EvdeFen.Sql.SqlMergeUpdateSpec.GetChar<string>(code, 0, '\u001E', 112) == '2')
					{
						this.state.decodedBytes.Reset();
						this.ProtocolState = 5;
						return;
					}
					this.FlushResults(false, false);
					// The error reports the challenge text collected earlier, not this response
					// line.
					this.FireError(118, this.state.decodedChars.GetAllText());
					throw new AppException(118, TDS.Core.TDS_Token.DecodeCachedString(typeof(MelmeTro.Formatters.tobold), 3, 1094134797) + code + ReturnValueCommand.DecodeTableEntry(1079453775, 16, 8, 15L) + text);
				}
				// State 5 drops every line until the blank line, then restores the caller's line
				// mode and end-of-line bytes before connecting.
				case 5:
					this.state.decodedBytes.Reset();
					if (b && a.Length == 0)
					{
						this.transport.SetLineMode(this.state.charBuffer);
						this.transport.SetEol(this.dom);
						this.EnsureConnected();
					}
					return;
				case 6:
					// An empty line between blocks is skipped. A non-empty line is read as a
					// hexadecimal block size.
					if (this.state.decodedBytes.GetPosition() <= 0)
					{
						this.state.decodedBytes.Reset();
						return;
					}
					this.expectedLength = MemoryQueryStatement.ParseNumber<string>(EvdeFen.Functions.UPPER.Apply<string>(this.state.decodedBytes.GetAllText(), 904, 968), NumberStyles.HexNumber, 718, 742);
					this.state.maxChars = 0;
					this.ProtocolState = 3;
					startBody = true;
					break;
				default:
					return;
			}
			if (startBody)
			{
				this.state.decodedBytes.Reset();
				// A body with a non-zero length is read in raw mode, so it is counted by bytes
				// instead of lines.
				if (this.ProtocolState != 3 || this.expectedLength != 0)
				{
					this.transport.SetEol(DataChannelBase.EmptyBytes);
					this.transport.SetLineMode(false);
					return;
				}
			}
			// maxChars counts body bytes received. For example, with expectedLength 120, parts of
			// 50 and then 70 bytes leave raw mode only after the second part, when the total
			// reaches 120.
			this.state.maxChars += this.state.decodedBytes.GetPosition();
			this.state.decodedBytes.Reset();
			if (this.state.maxChars < this.expectedLength)
			{
				this.transport.SetEol(DataChannelBase.EmptyBytes);
				this.transport.SetLineMode(false);
				return;
			}
			this.transport.SetEol(DataChannelBase.CrLfBytes);
			this.transport.SetLineMode(true);
			// After a non-empty sized block, the reader goes back to state 6 for the next size
			// line. A block of size zero ends the body.
			if (this.state.hasError && this.expectedLength > 0)
			{
				this.ProtocolState = 6;
				return;
			}
			// The authorization value comes from the session name, the host, the title, the stored
			// path and the collected challenge text.
			string authorization = this.ExecuteRequest(this.ReadSessionName(), this.Context.GetHost(), this.Context.GetTitle(), this.GetStoredPath(), this.state.decodedChars.GetAllText()) as string;
			object[] request = new object[11];
			request[0] = ResponseParser.DecodeStringAlternate(4, 333548264, 'l');
			request[1] = this.GetStoredPath();
			request[2] = ResponseParser.DecodeStringFromTable(6, 851956688, 'Ö');
			request[3] = this.GetCount();
			request[4] = StringResolver.DecodeString(15L, null, 994093334, 3);
			request[5] = this.ReadSessionName();
			request[6] = ReturnValueCommand.DecodeTableEntry(1079453761, 19, 6, 15L);
			request[7] = authorization;
			request[8] = MelmeTro.Formatters.toitalic.DecodeString(991516910, '\u0081', 5);
			request[9] = this.ReadLabel();
			request[10] = DaemonDataSourceFactory.ResolveName('\u0087', 4, 1485138186, typeof(LogWriterBase));
			string requestText = ArrayJoiner.JoinValues(request, 'ψ', '\u03A2') as string;
			this.WriteBytes2(StringDecoder.GetBytes(requestText));
			// The counters and flag are reset so that the reply in state 4 is read as a new header
			// section.
			this.state.hasError = false;
			this.expectedLength = 0;
			this.state.maxChars = 0;
			this.ProtocolState = 4;
		}

		private void SendHandshakeRecord()
		{
			// A first byte of 1 in the encoded form marks a usable address. Otherwise the name is
			// resolved once and encoded again, and a resolve failure is raised as code 118.
			byte[] address = this.EncodeCommand(this.hostName);
			if (address[0] != 1)
			{
				try
				{
					this.hostName = NetworkUtilities.ResolveAddressText(this.hostName, this.IsSecureChannel());
					address = this.EncodeCommand(this.hostName);
				}
				catch (Exception)
				{
					throw new AppException(118, MelmeTro.core.MIMEPart.DecodeString(null, 7, 'ô', 278923663));
				}
			}
			byte[] userId = StringDecoder.GetBytes(this.Context.GetHost());
			// The packet is laid out as version 4, command 1, the port in big-endian order, the
			// four address bytes, the user id and a closing zero. A 3-byte user id gives a 12-byte
			// packet.
			byte[] packet = new byte[userId.Length + 9];
			packet[0] = 4;
			packet[1] = 1;
			// A position of 1080 is sent as 0x04 and 0x38.
			packet[2] = (byte)(this.state.position >> 8);
			packet[3] = (byte)(this.state.position & 255);
			TimeHelper.CopyBlock(address, 1, packet, 4, 4);
			TimeHelper.CopyBlock(userId, 0, packet, 8, userId.Length);
			packet[packet.Length - 1] = 0;
			this.WriteBytes2(packet);
		}

		private void SendClientMessage()
		{
			try
			{
				this.SendHandshakeRecord();
			}
			catch (AppException ex)
			{
				// Only a code 118 failure falls back to sending the host name. Any other code is
				// thrown again.
				if (ex.GetCode() != 118)
				{
					throw ex;
				}
				byte[] userId = StringDecoder.GetBytes(this.Context.GetHost());
				byte[] host = this.EncodeCommand(this.hostName);
				int length = host.Length;
				byte[] packet = new byte[8 + userId.Length + 1 + (length - 2) + 1];
				packet[0] = 4;
				packet[1] = 1;
				packet[2] = (byte)(this.state.position >> 8);
				packet[3] = (byte)(this.state.position & 255);
				packet[4] = (packet[5] = (packet[6] = 0));
				packet[7] = 1;
				TimeHelper.CopyBlock(userId, 0, packet, 8, userId.Length);
				packet[8 + userId.Length] = 0;
				TimeHelper.CopyBlock(host, 2, packet, 9 + userId.Length, length - 2);
				packet[packet.Length - 1] = 0;
				this.WriteBytes2(packet);
			}
		}

		private void ProcessAlertRecord(byte[] a, bool b)
		{
			// Reply code 90 means the request was granted. Every other code throws.
			if (a[1] == 90)
			{
				this.EnsureConnected();
				return;
			}
			object reason;
			try
			{
				// Each code from 90 upward picks a name from fallbackNames. If the lookup throws,
				// for example with a code below 90, the message is built from the code alone.
				reason = SqlExpression2.JoinStrings<object, object, object>((object)a[1], MelmeTro.core.MIMEPart.DecodeString(null, 4, '±', 278957398), fallbackNames[a[1] - 90], 971, 988);
			}
			catch (Exception)
			{
				reason = MelmeTro.core.SQLBrokerSettingsBuilder.Concat<object, object>((object)a[1], MelmeTro.core.MIMEPart.DecodeString(null, 5, '¶', 278923762), 'Ý', 143);
			}
			throw new AppException(118, nsoftware.IPWorks.ECertMgr.DecodeString(3, 2, 675233517) + (reason as string) + TDS.Core.TDS_Token.DecodeCachedString(typeof(nsoftware.IPWorksSSH.ESCP), 7, 1094158633));
		}
	}
}
