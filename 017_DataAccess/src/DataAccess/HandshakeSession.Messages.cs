/*
 * Parses incoming handshake data and dispatches each message by its type byte. ReadChunk2 splits a
 * buffer into messages, each with a one-byte type and a 24-bit length (four header bytes), and
 * keeps an incomplete trailing message in pendingBuffer. ParseFields reads each header, writes a
 * hex dump when isSecure is set, passes the raw message to WriteBytes for most types and then
 * calls that type's handler. HandleIncoming handles two-byte alerts, and ReleaseContext moves the
 * last segment's read cipher into the first segment.
 */
namespace DataAccess
{
	using System;
	
	internal sealed partial class HandshakeSession : IStreamCodec
	{
		private void WriteChunk()
		{
			// Does nothing unless both decoder and buffer are set; otherwise the whole buffer is
			// passed through DecodeBytes again.
			if (this.decoder != null && this.buffer != null)
			{
				this.DecodeBytes(this.buffer, 0, this.buffer.Length);
			}
		}
		
		private void WritePayload(ByteBuffer3 a)
		{
			// Forwards the buffer from offset 0 to its full length, tagged with 21.
			this.WriteBytes(21, a, 0, a.GetLength());
		}
		
		private void HandleIncoming(ByteBuffer3 a)
		{
			// The first byte decides only whether a nonzero code raises an AppException (value 2)
			// or is just reported; the second byte is the code, whose name CipherTables looks up.
			byte b = a.ReadByte();
			byte c = a.ReadByte();
			IConvertible d = CipherTables.LookupName(c, this.isCompressed);
			// With code 1 in compressed mode the payload is forwarded before the nonzero branch,
			// so it is both forwarded and reported.
			if (c == 1 && this.isCompressed)
			{
				this.WritePayload(a);
			}
			if (c != 0)
			{
				if (b == 2)
				{
					this.HandleException(new AppException(286, QueryPreparationStatement.ConcatenateValues<string, string>(MelmeTro.core.MIMEPart.DecodeText(null, 5, 'ð', 278935719), d as string, 321, 343)));
				}
				else
				{
					this.FireStatus(QueryPreparationStatement.ConcatenateValues<string, string>(MelmeTro.core.ConnectionOption.DecodeString(14, 1116061087, 2), d as string, 1000, 1022));
				}
				return;
			}
			this.WriteChunk();
			this.FireStatus(ResponseParser.DecodeStringAlternate(6, 333550735, '?'));
			// The alert is sent only when Width is not already 20, so a repeated zero code sends
			// nothing more; its AppException is swallowed so that Width is still set.
			if (this.context.Width != 20)
			{
				try
				{
					this.WriteAlert(1, 0);
				}
				catch (AppException)
				{
				}
			}
			this.context.Width = 20;
		}
		
		private void ReleaseContext()
		{
			// With no first segment the last one is taken whole; otherwise only its read cipher is
			// moved over before being activated and copied.
			if (this.context.FirstSegment == null)
			{
				this.context.FirstSegment = this.context.LastSegment;
			}
			else
			{
				this.context.FirstSegment.ReadCipher = this.context.LastSegment.ReadCipher;
			}
			this.context.FirstSegment.ReadCipher.Activate();
			this.FireStatus(DaemonDataSourceFactory.ResolveName('·', 7, 1485175656, typeof(QueryColumnBuilder)));
			this.context.FirstSegment.CopyFrom(this.context.LastSegment);
			this.context.FirstSegment.UpdateSecurityLevel();
		}
		
		private void ReadChunk2(ByteBuffer3 a, int b)
		{
			int c;
			int d;
			int e;
			bool f;
			// b counts the bytes still available. Example: b = 10 and a length field of 2 give e =
			// 6, so six bytes are copied and parsed and b becomes 4. A following length of 0 gives
			// e = 4 == b, so that message is parsed in place and b becomes 0. The loop body always
			// runs once, even when b is 0.
			do
			{
				c = a.GetPosition();
				d = a.ReadInt24At(c + 1);
				e = d + 4;
				f = e == b;
				if (f)
				{
					this.ParseFields(a);
					this.pendingBuffer = null;
					b -= e;
				}
				else
				{
					// A message longer than the bytes left is kept from its start c in
					// pendingBuffer for later, and the loop ends.
					f = e >= b;
					if (f)
					{
						this.pendingBuffer = a.GetTail(c);
						b = 0;
					}
					else
					{
						ByteBuffer3 g = new ByteBuffer3(a.ReadByteArray(e));
						this.ParseFields(g);
						this.pendingBuffer = null;
						b -= e;
					}
				}
				f = b > 0;
			}
			while (f);
		}
		
		private void ParseFields(ByteBuffer3 a)
		{
			// b marks the message start and e its size including the header, so CopyRange(b, e)
			// and WriteBytes(c, a, b, e) cover the whole message.
			int b = a.GetPosition();
			byte c = a.ReadByte();
			int d = a.ReadInt24();
			int e = d + 4;
			int f;
			switch (c)
			{
				case 4:
				{
					if (this.isSecure)
					{
						this.WriteHexDump(ReturnValueCommand.DecodeTableEntry(1079433411, 6, 2, 2L), a.CopyRange(b, e));
					}
					f = this.MeasureRecord(a);
					// The handler must consume exactly the declared length d; any other count
					// raises protocol error 50.
					if (f != d)
					{
						ThrowProtocolError(50, DaemonDataSourceFactory.ResolveName('\u008A', 2, 1485152654, typeof(DsaKeyDecoder)));
					}
					break;
				}
				
				case 8:
				{
					if (this.isSecure)
					{
						this.WriteHexDump(ReturnValueCommand.DecodeTableEntry(1079433456, 8, 6, 13L), a.CopyRange(b, e));
					}
					this.WriteBytes(c, a, b, e);
					f = this.ReadRecord(a);
					if (f != d)
					{
						ThrowProtocolError(50, TDS.Core.TDS_Token.DecodeCachedString(typeof(EvdeFen.Sql.SqlKillStatement), 4, 1094144590));
					}
					if (!this.isCompressed)
					{
						// Without a last segment, or with one lacking IsExtendedMasterSecret, the
						// certificate chain and signed credentials are sent; otherwise only a
						// finished message.
						bool g = this.context.LastSegment == null || !this.context.LastSegment.IsExtendedMasterSecret;
						if (g)
						{
							this.SendCertificateChain();
							this.SendSignedCredentials();
						}
						else
						{
							this.WriteFinishedMessage(this.context.LastSegment);
						}
					}
					break;
				}
				
				case 6:
				{
					if (this.isSecure)
					{
						this.WriteHexDump(DaemonDataSourceFactory.ResolveName('^', 3, 1485175714, typeof(MelmeTro.core.j2cs.JavaArrayListEnum<>)), a.CopyRange(b, e));
					}
					this.WriteBytes(c, a, b, e);
					this.ProcessExchange(a, d);
					break;
				}
				
				case 0:
				{
					this.WriteAlert(a, d);
					break;
				}
				
				case 2:
				{
					if (this.isSecure)
					{
						this.WriteHexDump(ResponseParser.DecodeStringFromTable(2, 851931695, '\u0005'), a.CopyRange(b, e));
					}
					this.WriteBytes(c, a, b, e);
					this.ParseRecord(a, d);
					break;
				}
				
				case 1:
				{
					this.WriteBytes(c, a, b, e);
					if (this.isSecure)
					{
						this.WriteHexDump(DaemonDataSourceFactory.ResolveName('\u0003', 1, 1485175730, typeof(MelmeTro.Formatters.json_max)), a.CopyRange(b, e));
					}
					this.ReadPacketFields(a, d);
					break;
				}
				
				case 11:
				{
					if (this.isSecure)
					{
						this.WriteHexDump(ResponseParser.DecodeStringFromTable(5, 851946231, 'Y'), a.CopyRange(b, e));
					}
					this.WriteBytes(c, a, b, e);
					this.ProcessRecord(a, d);
					break;
				}
				
				case 12:
				{
					this.WriteBytes(c, a, b, e);
					this.DispatchRecordType(a, d);
					break;
				}
				
				case 13:
				{
					this.WriteBytes(c, a, b, e);
					if (this.isCompressed)
					{
						this.ReadSessionItems(a, d);
					}
					else
					{
						this.ReadByteBlock(a, d);
					}
					break;
				}
				
				case 14:
				{
					this.WriteBytes(c, a, b, e);
					this.RestoreSession(d);
					// After RestoreSession the output buffer is replaced by an empty one.
					this.outputBuffer = new ByteBuffer3();
					break;
				}
				
				case 15:
				{
					if (this.isSecure)
					{
						this.WriteHexDump(MelmeTro.core.MIMEPart.DecodeText(null, 1, '\u0088', 278935690), a.CopyRange(b, e));
					}
					// Here, as in case 20, the handler runs before the message is passed to
					// WriteBytes.
					this.ComputeResponse(a, d);
					this.WriteBytes(c, a, b, e);
					break;
				}
				
				case 16:
				{
					this.WriteBytes(c, a, b, e);
					this.ProcessHandshakeMessage(a, d);
					this.ProcessHandshakeState(this.context.LastSegment);
					break;
				}
				
				case 20:
				{
					if (this.isSecure)
					{
						this.WriteHexDump(MelmeTro.core.MIMEPart.DecodeText(null, 5, 'Ê', 278935705), a.CopyRange(b, e));
					}
					this.SendFinished(a, d);
					this.WriteBytes(c, a, b, e);
					if (this.isCompressed)
					{
						if (this.context.LastSegment.IsInitialized)
						{
							this.WriteHandshake(false);
							if (!this.context.LastSegment.IsResumed)
							{
								this.WriteFinishedMessage(this.context.LastSegment);
							}
						}
						this.ResetCipherStates(this.context.LastSegment);
					}
					// Below TLS 1.3 the server of a new session answers the client's finished with
					// its change cipher spec and finished.
					else if (!(this.context.IsActive || this.flagged))
					{
						this.SendClientCertificate();
						this.WriteFinishedMessage(this.context.LastSegment);
					}
					// Runs for every message of this type, whichever branch was taken.
					this.BuildErrorMessage();
					break;
				}
				
				default:
				{
					// Unknown types are only reported, not rejected or passed to WriteBytes.
					this.FireStatus(MelmeTro.core.SQLBrokerSettingsBuilder.CombineValues<object, object>(ResponseParser.DecodeStringFromTable(0, 851931683, 'v'), c, 'ɂ', 528));
					break;
				}
			}
		}
	}
}
