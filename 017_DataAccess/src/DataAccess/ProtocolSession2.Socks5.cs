/*
 * Runs the client side of a SOCKS5 proxy handshake over the transport, one reply at a time.
 * SendHandshake offers two methods, and DispatchMessage then advances ProtocolState through the
 * following steps: method choice (1), optional username/password check (2), the command reply
 * header (3) and the reply's address tail (4). RunSessionSetup picks a CONNECT or a BIND request
 * based on state.isComplete. HandleErrorCode and ParseResponse read the bound address and port in
 * two fixed-size reads. The reply address lives in CurrentText between those two reads.
 */
#pragma warning disable   109,   162,  1591
using System;



namespace DataAccess
{
	using System.Runtime;
	
	internal partial class ProtocolSession2:ConnectionHandler2,IParameterSet,nsoftware.core.ISSLEvents
	{
		private void SendHandshake()
		{
			System.Byte[] message = new System.Byte[]{ 5, 2, 0, 2};
			this.WriteBytes2(message);
		}
		private void SendPayloadMessage()
		{
			System.Byte[] userName = StringDecoder.GetBytes(this.Context.GetHost());
			System.Byte[] password = StringDecoder.GetBytes(this.Context.GetTitle());
			System.Byte[] message = new System.Byte[3 + userName.Length + password.Length];
			message[0] = 1;
			message[1] = (System.Byte) userName.Length;
			TimeHelper.CopyBlock(userName, 0, message, 2, userName.Length);
			message[2 + userName.Length] = (System.Byte) password.Length;
			TimeHelper.CopyBlock(password, 0, message, 3 + userName.Length, password.Length);
			this.WriteBytes2(message);
		}
		private System.Byte[] EncodeCommand(System.String address)
		{
			StringResultCursor tokens = new StringResultCursor(address, TDS.Core.TDS_Token.DecodeCachedString(typeof(nsoftware.IPWorks.IEWhoisEvents), 1, 1094158639));
			System.Byte[] result = new System.Byte[5];
			result[0] = 1;
			System.Int32 index = 1;
			while (tokens.Advance())
			{
				if (index > 4)
				{
					index = 6;
					break;
				}
				try
				{
					result[index++] = (System.Byte) execmodel.ExistsExecutor.Evaluate<System.String>(EvdeFen.Functions.UPPER.Evaluate<System.String>(tokens.ReadToken(), 847, 783), 'ĝ', 'Ĩ');
				}
				catch (System.FormatException)
				{
					index = 6;
					break;
				}
			}
			if (index != 1 && index != 6)
			{
				return result;
			}
			System.Byte length = (System.Byte) execmodel.ExistsExecutor.Evaluate<System.String>(address, '¢', '\u0096');
			// The buffer holds the type byte, the length byte and the text, so "example" (length
			// 7) gives 9 bytes.
			result = new System.Byte[length + 2];
			result[0] = 3;
			result[1] = length;
			TimeHelper.CopyBlock(StringDecoder.GetBytes(address), 0, result, 2, length);
			return result;
		}
		private void RunSessionSetup()
		{
			this.CurrentText = null;
			transport.SetReadCount(5);
			if (!this.state.isComplete)
			{
				this.SendLoginRequest();
				return ;
			}
			this.doc = ResponseParser.DecodeStringAlternate(0, 333513042, '\t');
			this.Offset = 0;
			hostName = ResponseParser.DecodeStringAlternate(4, 333513046, '<');
			this.state.position = 0;
			this.SendInitialMessage();
		}
		private void SendLoginRequest()
		{
			System.Byte[] address = this.EncodeCommand(hostName);
			System.Int32 length = address.Length;
			System.Byte[] message = new System.Byte[length + 5];
			message[0] = 5;
			message[1] = 1;
			message[2] = 0;
			TimeHelper.CopyBlock(address, 0, message, 3, length);
			message[3 + length] = (System.Byte) (this.state.position >> 8);
			message[4 + length] = (System.Byte) (this.state.position & 255);
			this.WriteBytes2(message);
		}
		private void SendInitialMessage()
		{
			System.Byte[] address = this.EncodeCommand(ResponseParser.DecodeStringAlternate(4, 333513046, '{'));
			System.Int32 length = address.Length;
			System.Byte[] message = new System.Byte[length + 5];
			message[0] = 5;
			message[1] = 2;
			message[2] = 0;
			TimeHelper.CopyBlock(address, 0, message, 3, length);
			message[3 + length] = (System.Byte) 0;
			message[4 + length] = (System.Byte) 0;
			this.WriteBytes2(message);
		}
		private void HandleErrorCode(System.Byte addressType, System.Byte firstByte)
		{
			System.String address;
			System.Int32 remaining;
			switch (addressType)
			{
				case 1:
				{
					address = MelmeTro.core.SQLBrokerSettingsBuilder.ConcatValues<System.Object, System.Object>((System.Object) (firstByte & 255), TDS.Core.TDS_Token.DecodeCachedString(typeof(EntryStruct), 7, 1094158633), 'ȩ', 635);
					remaining = 5;
					break;
				}
				case 3:
				{
					address = ResponseParser.DecodeStringAlternate(7, 333513045, 'Ë');
					remaining = (System.Byte) (firstByte + 2);
					break;
				}
				case 4:
				{
					address = QueryPreparationStatement.ConcatenateValues<System.String, System.String>(StringDecoder.IntToText(firstByte), ResponseParser.DecodeStringFromTable(5, 851956691, 'ô'), 838, 848);
					remaining = 17;
					break;
				}
				default:
				{
					throw new AppException(118, ConditionNormalizer2.ConcatOrReplace<System.String, System.String, System.String>(nsoftware.IPWorks.ECertMgr.DecodeString(14, 6, 675233513), StringDecoder.BytesToText(RawData), TDS.Core.TDS_Token.DecodeCachedString(typeof(TextStreamFormatter), 5, 1094158635), 'Í', 167));
				}
			}
			// The address text is only kept when state.isComplete is set. Otherwise CurrentText
			// stays null, and ParseResponse skips straight to EnsureConnected.
			if (this.state.isComplete)
			{
				this.CurrentText = address;
			}
			ProtocolState = 4;
			transport.SetReadCount(remaining);
		}
		private void ParseResponse(System.Byte[] data)
		{
			if (CurrentText == null)
			{
				this.EnsureConnected();
				return ;
			}
			System.Int32 port;
			try
			{
				System.Int32 index;
				if (StringMatcher3.Matches<System.String, System.String>(CurrentText, TDS.Core.TDS_Token.DecodeCachedString(typeof(Community.CsharpSqlite.Sqlite3.Mem.union_ip), 2, 1094158636), 'x', '\u0019'))
				{
					index = 3;
					CurrentText = ArrayJoiner.JoinValues(new System.Object[]{ CurrentText, data[0] & 255, TDS.Core.TDS_Token.DecodeCachedString(typeof(MelmeTro.Formatters.arraymin), 0, 1094158638), data[1] & 255, TDS.Core.TDS_Token.DecodeCachedString(typeof(nsoftware.core.IDnsEvents), 1, 1094158639), data[2] & 255}, 'Ť', 'Ď');
				}
				else if (execmodel.ExistsExecutor.Evaluate<System.String>(CurrentText, 'Ŀ', 'ċ') == 0)
				{
					// For a name, every byte except the final two port bytes is text.
					index = data.Length - 2;
					CurrentText = StringDecoder.DecodePlatform(data, 0, index);
				}
				else
				{
					for (index = 0; index < 15; index++)
					{
						CurrentText = QueryPreparationStatement.ConcatenateValues<System.String, System.String>(CurrentText, StringDecoder.IntToText(data[index]), 873, 895);
						if (index < 14)
						{
							CurrentText = QueryPreparationStatement.ConcatenateValues<System.String, System.String>(CurrentText, ResponseParser.DecodeStringFromTable(4, 851956690, '\n'), 593, 583);
						}
					}
				}
				// The two bytes after the address form a big-endian port: 0x1F and 0x90 give 8080.
				port = (data[index] & 255) << 8 | data[index + 1] & 255;
			}
			catch (System.Exception)
			{
				throw new AppException(118, ConditionNormalizer2.ConcatOrReplace<System.String, System.String, System.String>(nsoftware.IPWorks.ECertMgr.DecodeString(14, 1, 675233518), StringDecoder.BytesToText(RawData), TDS.Core.TDS_Token.DecodeCachedString(typeof(PagedStreamBuffer), 3, 1094158637), 'ˏ', 677));
			}
			// If the check on doc yields zero, the address and port go into doc and Offset, and
			// the state returns to 3 to wait for another reply header. Otherwise they replace
			// hostName and state.position, and the connection is finished.
			if (execmodel.ExistsExecutor.Evaluate<System.String>(doc, 'ϱ', 'υ') == 0)
			{
				doc = CurrentText;
				Offset = port;
				ProtocolState = 3;
			}
			else
			{
				hostName = CurrentText;
				this.state.position = port;
				this.EnsureConnected();
			}
			CurrentText = null;
		}
		private void DispatchMessage(System.Byte[] message, System.Boolean isLast)
		{
			switch (ProtocolState)
			{
				case 1:
				{
					// message[1] is the method the proxy chose. A value of 255 means none of the
					// offered methods was accepted.
					if (message[1] == 2)
					{
						ProtocolState = 2;
						this.SendPayloadMessage();
					}
					else if (message[1] == 0)
					{
						ProtocolState = 3;
						this.RunSessionSetup();
					}
					else if (message[1] == 255)
					{
						ProtocolState = 0;
						throw new AppException(118, ResponseParser.DecodeStringAlternate(1, 333549027, 'F'));
					}
					else
					{
						throw new AppException(118, ResponseParser.DecodeStringAlternate(5, 333549031, '\u0010'));
					}
					return ;
				}
				case 2:
				{
					if (message[1] != 0)
					{
						throw new AppException(118, ConditionNormalizer2.ConcatOrReplace<System.String, System.String, System.String>(MelmeTro.core.ConnectionOption.DecodeString(11, 1116050922, 6), Context.GetHost(), MelmeTro.Formatters.toitalic.DecodeString(991516794, 'ª', 2), 'Φ', 972));
					}
					ProtocolState = 3;
					this.RunSessionSetup();
					return ;
				}
				case 3:
				{
					// message[1] is the reply status, and 0 means success. Any other code is
					// looked up in ProtocolNames for the error text. If that lookup throws, a
					// fallback text is built from the code alone.
					if (message[1] == 0)
					{
						this.HandleErrorCode(message[3], message[4]);
						return ;
					}
					System.String reason;
					try
					{
						reason = SqlExpression2.JoinStrings<System.Object, System.Object, System.Object>(message[1], MelmeTro.core.MIMEPart.DecodeString(null, 7, '\t', 278957397), ProtocolNames[message[1]], 489, 510);
					}
					catch (System.Exception)
					{
						reason = MelmeTro.core.SQLBrokerSettingsBuilder.ConcatValues<System.Object, System.Object>(message[1], DaemonDataSourceFactory.ResolveName('ü', 8, 1485169499, typeof(MelmeTro.core.OAuthTokenEncryptor)), '͋', 793);
					}
					throw new AppException(118, ConditionNormalizer2.ConcatOrReplace<System.String, System.String, System.String>(ResponseParser.DecodeStringAlternate(6, 333548964, '%'), reason, TDS.Core.TDS_Token.DecodeCachedString(typeof(Community.CsharpSqlite.Sqlite3.dxCurrentTimeInt64), 0, 1094158638), 'Ȟ', 628));
				}
				case 4:
				{
					this.ParseResponse(message);
					return ;
				}
			}
		}
		private void WriteSessionState()
		{
			transport.SetBuffer(this.buffer);
			transport.SetReadCount(this.state.byteCount);
			transport.SetFlushed(this.state.isFlushed);
		}
	}
}
#pragma warning restore 108
#pragma warning restore 1591
