using System;
using System.Collections.Generic;
using System.Net.Sockets;
using EvdeFen.Sql;
using MelmeTro.core;
using Remote.Common;
using TDS.Core;

namespace DataAccess
{
	/// <summary>
	/// A client connection of the TDS server (DaemonService): the bytes the socket delivers are
	/// gathered into TDS messages, each handed to the handler of its packet type. TLS, when the
	/// pre-login negotiates it, and the MARS session layer (SMP), when the login asks for it, are
	/// undone first.
	/// </summary>
	internal sealed class TdsSession : SocketSession
	{
		private readonly DaemonService daemon;

		private readonly IDaemonLogger logger;

		private ConnectionInfo context;

		private readonly ISocketWriter plainWriter;

		private ISocketWriter writer;

		private TlsServerSession tls;

		private SmpTransport smp;

		private readonly TruncatingStream input = new TruncatingStream();

		private readonly Dictionary<int, TruncatingStream> smpInput = new Dictionary<int, TruncatingStream>();

		public TdsSession(DaemonService daemon, Socket socket, string id, IDaemonLogger logger) : base(daemon, socket, id, id)
		{
			this.daemon = daemon;
			this.logger = logger;
			plainWriter = writer = new SocketWriterAdapter(this);
			Handler = new StateHolder2();
		}

		public void SetContext(ConnectionInfo info)
		{
			context = info;
			Reader = new CommandContext2(this);
		}

		/// <summary>
		/// The session's context, which the handlers read through IDaemonHost.GetSettings().
		/// </summary>
		public new ConnectionInfo GetException()
		{
			return context;
		}

		public new IDaemonMetrics CloseFile()
		{
			return daemon.GetMetrics();
		}

		/// <summary>
		/// The writer replies go to: the socket, or the TLS filter once the traffic is encrypted.
		/// </summary>
		public new ISocketWriter UpdateTimeout()
		{
			return writer;
		}

		/// <summary>
		/// Closes the connection as the server shuts down.
		/// </summary>
		public void Shutdown()
		{
			Disconnect();
		}

		/// <summary>
		/// The data source of the named database, or null when there is no such database.
		/// </summary>
		public DaemonDataSource GetDataSource2(string name)
		{
			DbInfoBase database = context.DataModel.GetDatabase(name);
			return database == null ? null : database.GetDataSource();
		}

		/// <summary>
		/// The name of the database a statement runs against.
		/// </summary>
		public string GetTableCatalog(SqlParser parser, bool verbose)
		{
			TableNameResolver resolver = new TableNameResolver(daemon.GetSession(context.ConnectionId));
			return resolver.WithSource(SqlStatementInfo.Create(parser.GetOriginal(), parser.GetStatement())).ResolveTableName();
		}

		public override void WriteBlock(byte[] data, bool udp)
		{
			try
			{
				if (smp != null)
				{
					smp.Send(data, 0, data.Length);
					ReceiveSmp();
					return;
				}
				// After the two handshake flights that come in PRELOGIN packets, the client sends
				// TLS records as they are.
				if (tls != null && (Handler.GetState() == StateKind.HandshakeStep2 || Handler.GetState() == StateKind.Connected))
				{
					tls.SetEncryptData(data, 0, data.Length);
				}
				else
				{
					input.Write(data, 0, data.Length);
				}
				TDSPacket message;
				while ((message = NextMessage(input)) != null)
				{
					Dispatch(message, writer);
				}
			}
			catch (Exception ex)
			{
				logger.Log(0, RemoteAddress, DaemonLogger.GetStackTrace(ex));
				Disconnect();
			}
		}

		public override void WriteSection(int code, string text)
		{
			base.WriteSection(code, text);
			daemon.IsValidName(RemoteAddress);
			if (context != null && context.DaemonEvents != null && context.UserName != null)
			{
				context.DaemonEvents.FireUserDisconnected(RemoteAddress, context.UserName);
			}
		}

		/// <summary>
		/// Takes the next whole message out of the buffer: the packets up to the one marked end
		/// of message, their bodies joined under the first packet's header. Null while a part is
		/// still missing.
		/// </summary>
		private static TDSPacket NextMessage(TruncatingStream buffer)
		{
			byte[] data = buffer.ToByteArray();
			int end = 0;
			bool last = false;
			while (!last)
			{
				if (data.Length - end < TDSProtocol.PACKET_HEADER_SIZE)
				{
					return null;
				}
				int length = CoreReader._2Bytes2Int_BE(data, end + 2);
				if (length < TDSProtocol.PACKET_HEADER_SIZE)
				{
					throw new TDSProtocolException(16, "TDS packet length error!");
				}
				if (data.Length - end < length)
				{
					return null;
				}
				last = (data[end + 1] & TDSProtocol.PACKET_STATUS_EOM) != 0;
				end += length;
			}
			TDSPacketHeader header = new TDSPacketHeader();
			header.type = data[0];
			header.status = data[1];
			header._length = end;
			header.spid = CoreReader._2Bytes2Int_BE(data, 4);
			header.packetId = data[6];
			header.window = data[7];
			TruncatingStream body = new TruncatingStream();
			for (int offset = 0; offset < end; offset += CoreReader._2Bytes2Int_BE(data, offset + 2))
			{
				body.Write(data, offset + TDSProtocol.PACKET_HEADER_SIZE, CoreReader._2Bytes2Int_BE(data, offset + 2) - TDSProtocol.PACKET_HEADER_SIZE);
			}
			buffer.ResetContent();
			buffer.Write(data, end, data.Length - end);
			return new TDSPacket(header, body.ToByteArray());
		}

		/// <summary>
		/// Each SMP session carries its own stream of TDS messages, answered through a writer that
		/// frames the replies for that session.
		/// </summary>
		private void ReceiveSmp()
		{
			SMPPacket packet;
			while ((packet = smp.ProcessPacket()) != null)
			{
				SMPSessionObject session = Dispatcher.FindSession(packet.SID);
				Writer2 = new SmpWriter(session, context.ConnectionId, writer, logger);
				if (packet.IsData())
				{
					TruncatingStream buffer;
					if (!smpInput.TryGetValue(packet.SID, out buffer))
					{
						buffer = smpInput[packet.SID] = new TruncatingStream();
					}
					buffer.Write(packet.data, 0, packet.data.Length);
					TDSPacket message;
					while ((message = NextMessage(buffer)) != null)
					{
						Dispatch(message, Writer2);
					}
					Writer2.EnsureSendAck();
				}
				// Replies held back while the client's window was full go out once it opens.
				byte[][] held = session.SendPacketQueue.ToArray();
				session.SendPacketQueue.Clear();
				foreach (byte[] chunk in held)
				{
					Writer2.Write(chunk, 0, chunk.Length);
				}
				if (packet.IsFin())
				{
					Writer2.SendFin();
					Dispatcher.RemoveSession(packet.SID);
					smpInput.Remove(packet.SID);
				}
			}
		}

		/// <summary>
		/// A failed message is answered with an ERROR and a DONE; a failed pre-login or login
		/// also ends the connection.
		/// </summary>
		private void Dispatch(TDSPacket message, ISocketWriter replyWriter)
		{
			try
			{
				Reader.SetWriter(replyWriter);
				Handle(message, replyWriter);
			}
			catch (Exception ex)
			{
				logger.Log(0, context.ConnectionId, DaemonLogger.GetStackTrace(ex));
				byte severity = ex is TDSProtocolException ? (byte)((TDSProtocolException)ex).GetErrorCode() : (byte)16;
				TDSWriter tokens = new TDSWriter();
				TDSProtocol.WriteERROR(tokens, context.Uptime, 0, 1, severity, ProtocolException.FormatException(ex), context.ServerName, null, 1);
				TDSProtocol.WriteDONE(tokens, context.Uptime, 2, 0, 0L);
				new RawPayloadResponse(context.PacketSize, TDSProtocol.PACKET_TYPE_TABULAR_RESULT, context.SessionId, replyWriter, tokens.GetBytes()).SendPacket();
				if (message.header.type == TDSProtocol.PACKET_TYPE_PRE_LOGIN || message.header.type == TDSProtocol.PACKET_TYPE_TDS_LOGIN)
				{
					Disconnect();
				}
			}
		}

		private void Handle(TDSPacket message, ISocketWriter replyWriter)
		{
			switch (message.header.type)
			{
			case TDSProtocol.PACKET_TYPE_PRE_LOGIN:
				if (tls != null)
				{
					tls.SetEncryptData(message.body, 0, message.body.Length);
					return;
				}
				new PreLoginHandler(context, replyWriter).HandlePacket(message);
				// 2 is the negotiated "encryption not supported": any other value starts TLS.
				if (context.Options != 2)
				{
					tls = new TlsServerSession(this, Handler, plainWriter, daemon);
					tls.SetDecryptReceiver(new DecryptReceiverAdapter(input));
					tls.StartSSL();
				}
				return;
			case TDSProtocol.PACKET_TYPE_TDS_LOGIN:
				// With 0 (encryption off) only the login itself was encrypted; any other value
				// keeps the whole connection encrypted.
				if (tls != null && context.Options != 0)
				{
					replyWriter = writer = new TlsSocketWriter(tls);
					Reader.SetWriter(writer);
				}
				LoginPacketHandler login = new LoginPacketHandler(daemon, logger, replyWriter, Reader);
				login.HandlePacket(message);
				if (tls != null && context.Options == 0)
				{
					tls = null;
				}
				TdsSession2 session = new TdsSession2(this, login.GetUserName(), daemon.GetMetrics(), context);
				session.TrySetSelectDatabase(context.DatabaseName);
				daemon.AddSession(context.ConnectionId, session);
				if (context.DaemonEvents != null)
				{
					context.DaemonEvents.FireUserAuthenticated(context.ConnectionId, context.UserName);
				}
				if (context.LoginOptions != null && context.LoginOptions.mars != 0)
				{
					Dispatcher = new SmpSessionTable(context.ConnectionId);
					smp = tls != null ? (SmpTransport)new TlsSmpTransport(Dispatcher, logger, tls) : new PlainSmpTransport(Dispatcher, logger);
				}
				return;
			case TDSProtocol.PACKET_TYPE_SQL_BATCH:
				new SqlBatchPacketHandler(context, replyWriter, logger, Reader).HandlePacket(message);
				return;
			case TDSProtocol.PACKET_TYPE_RPC:
				new RpcRequestHandler(context, replyWriter, logger, Reader).HandlePacket(message);
				return;
			case TDSProtocol.PACKET_TYPE_TRANSACTION_REQUEST:
				new TransactionRequestHandler(context, Reader, replyWriter, logger).HandlePacket(message);
				return;
			case TDSProtocol.PACKET_TYPE_ATTENTION:
				new DonePacketHandler(context, replyWriter, logger).HandlePacket(message);
				return;
			default:
				throw new TDSProtocolException(16, TDSErrors.GetErrUnexpectedPacketType(TDSProtocol.PACKET_TYPE_SQL_BATCH, message.header.type));
			}
		}
	}
}
