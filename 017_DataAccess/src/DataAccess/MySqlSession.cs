/*
 * Handles one MySQL client connection on a socket. Bytes arriving through WriteBlock are fed into
 * a secure stream wrapper, whole packets are read back out, and each one goes either to the login
 * handshake or, once the connection phase reaches Command, to the subclass's ProcessCommand.
 * ConfigureContext must run before any traffic, because it sets the packet size limit used for
 * reading. OnReadyToSend creates the Sink and sends the first login packet, and WriteBlock and
 * ProcessLogin both depend on that Sink. A successful login creates a database session connector
 * and registers it with the daemon, and GetCount and WriteSection tear it down.
 */
namespace DataAccess
{
	using System;
	using System.Net.Sockets;
	using System.Text;
	using MySQL.Core;
	using nsoftware.IPWorks;
	using MelmeTro.core;

	internal abstract class MySqlSession : SocketSession
	{
		private TunnelSession tunnel;

		protected IDaemonLogger logger;

		protected SessionSelector Context;

		private readonly SecureStreamWrapper secureStream;

		protected readonly ISrvTlsHandler tlsHandler;

		protected readonly ChunkProcessor PacketFactory;

		protected DatabaseInfoHolder User;

		protected SessionConnectorBase DbSession;

		internal DaemonSession Channel;

		/// <summary>
		/// Index holds this session's connection id, set in the constructor and sent in the login
		/// packet. Offset holds the packet size limit set in ConfigureContext and passed to
		/// Packet.Read.
		/// </summary>
		private ByteBuffer5.ByteRange connectionState = new ByteBuffer5.ByteRange();

		public MySqlSession(TunnelSession a, Socket b, string c, IDaemonLogger d) : base(a, b, c, c)
		{
			this.tunnel = a;
			this.logger = d;
			this.connectionState.Index = NextConnectionId();
			// One TLS handler is shared by the secure stream and PacketFactory, so incoming bytes
			// and outgoing replies pass through the same handler.
			this.tlsHandler = new SslFilterHandler(this, (AbstractDaemon)this.tunnel);
			this.secureStream = new SecureStreamWrapper(this.tlsHandler);
			this.PacketFactory = new TlsChunkProcessor(this, this.tlsHandler);
		}

		public void ConfigureContext(SessionSelector a)
		{
			this.Context = a;
			// A fresh settings object with a logger that discards everything is filled from the
			// primary session. Later reads, including the handshake in ProcessLogin, use this
			// copy.
			this.Context.FallbackSession = new ConnectionSettings7(new EmptyLogger());
			this.Context.FallbackSession.CopyFrom(this.Context.PrimarySession);
			// When the key is absent, PacketSerializer.MaxPacketSize is used. The stream gets the
			// same value so both sides agree on the limit.
			this.connectionState.Offset = this.Context.FallbackSession.GetInt(ConnectionSettings7.MaxPoolSizeKey, PacketSerializer.MaxPacketSize);
			this.secureStream.SetPosition(this.connectionState.Offset);
		}

		/// <summary>
		/// Disconnects the socket first. DbSession is closed only if login got far enough to create
		/// it, so before login only the disconnect happens.
		/// </summary>
		public void GetCount()
		{
			this.Disconnect();
			if (this.DbSession != null)
			{
				this.DbSession.Close();
			}
		}

		public override void StoreValue(int a, string b)
		{
			this.tunnel.UpdateSession(base.UpdateTimeout(), a, b);
		}

		public override void WriteSection(int a, string b)
		{
			this.GetCount();
			this.tunnel.RegisterSession(base.UpdateTimeout(), a, b);
			// The user-disconnected event needs both an event sink and a User, and User exists
			// only after login reached the Command phase.
			if (this.Context.EventSink != null && this.User != null)
			{
				this.Context.EventSink.FireUserDisconnected(base.UpdateTimeout(), this.User.Cache.GetName());
			}
			((AbstractDaemon)this.tunnel).IsValidName(base.RemoteAddress);
		}

		public override void OnReadyToSend()
		{
			// The Sink is built here, so WriteBlock must not run before OnReadyToSend.
			base.Sink = new ClientSession2(this.GetText2(), this.GetCursor(), base.UpdateTimeout(), this.Context, (AbstractDaemon)this.tunnel);
			base.Sink.SetMetrics(((DaemonSession)this.tunnel).GetMetrics());
			base.Sink.SetLogger(this.logger);
			try
			{
				object obj = base.Sink.SendLoginPacket(Packet.DefaultSequence, this.connectionState.Index, false, this.Context.IsPrimary);
				this.WriteWithBuffer((byte[])obj, 0, ((byte[])obj).Length, 1);
			}
			catch (Exception ex)
			{
				// A failure is logged and not rethrown, so the socket stays open even though no
				// greeting was sent.
				this.logger.Log(0, base.UpdateTimeout(), Utilities.GetExceptionMessage(ex));
			}
		}

		public override void WriteBlock(byte[] a, bool b)
		{
			int num = a.Length;
			int num2 = 0;
			// While still in Handshake, a leading packet of 36 or 8 bytes is written on its own
			// and answered through ProcessLogin. Only the rest of the buffer goes on to the
			// general loop. For example, with a 100-byte buffer whose first packet is 36 bytes,
			// num becomes 64 and num2 becomes 36, so 64 bytes are written from offset 36.
			if (base.Sink.GetState() == ConnectionPhase.Handshake)
			{
				try
				{
					Packet packet = null;
					if (a.Length >= 36 || a.Length >= 8)
					{
						packet = Packet.Read(a, this.connectionState.Offset) as Packet;
					}
					if (packet != null && (packet.Length == 36 || packet.Length == 8))
					{
						this.secureStream.WriteEncrypted(a, 0, packet.Length);
						num -= packet.Length;
						num2 += packet.Length;
						Packet loginPacket = this.secureStream.ReadPacket() as Packet;
						this.SendToClient(base.UpdateTimeout(), loginPacket.Payload);
						bool[] flags = new bool[1];
						this.ProcessLogin(loginPacket, flags);
					}
				}
				catch (Exception ex)
				{
					string message = ProtocolException.FormatException(ex);
					this.logger.Log(0, base.UpdateTimeout(), DaemonLogger.GetStackTrace(ex));
					// A handshake failure answers with an unknown-command error and drops the
					// remaining bytes without disconnecting.
					IAckReader errorTask = new ByteSendTask(PacketSerializer.BuildErrorPacket(Packet.NextSequence(Packet.DefaultSequence), MySqlError.ER_UNKNOWN_COM_ERROR.Create(message), MySqlCharset.E_LATIN_1), this.PacketFactory);
					errorTask.Acknowledge();
					return;
				}
			}
			// Nothing is left once the handshake packet has consumed the whole buffer.
			if (num == 0)
			{
				return;
			}
			try
			{
				this.secureStream.WriteEncrypted(a, num2, num);
			}
			catch (IPWorksException)
			{
				this.Disconnect();
				return;
			}
			catch (Exception ex2)
			{
				this.logger.Log(0, base.UpdateTimeout(), DaemonLogger.GetStackTrace(ex2));
				this.Disconnect();
				return;
			}
			// Drains every complete packet now buffered. A null from ReadPacket means no whole
			// packet is available yet, so the method returns and waits for more bytes.
			while (true)
			{
				Packet packet2 = null;
				try
				{
					packet2 = this.secureStream.ReadPacket() as Packet;
				}
				catch (Exception ex3)
				{
					this.logger.Log(0, base.UpdateTimeout(), DaemonLogger.GetStackTrace(ex3));
					this.Disconnect();
					return;
				}
				if (packet2 == null)
				{
					return;
				}
				this.SendToClient(base.UpdateTimeout(), packet2.Payload);
				// This single-element array lets the login path called from DispatchPacket request
				// a disconnect after its reply.
				bool[] closeRequested = new bool[1];
				long started = TimeHelper.GetUnixTimeMilliseconds();
				IAckReader result = null;
				try
				{
					result = this.DispatchPacket(packet2, closeRequested);
					result.Acknowledge();
				}
				catch (SystemException ex4)
				{
					IAckReader errorTask = new ByteSendTask(PacketSerializer.BuildErrorPacket(Packet.NextSequence(Packet.DefaultSequence), MySqlError.ER_UNKNOWN_COM_ERROR.Create(ProtocolException.FormatException(ex4)), MySqlCharset.E_LATIN_1), this.PacketFactory);
					errorTask.Acknowledge();
					closeRequested[0] = true;
					this.logger.Log(0, base.UpdateTimeout(), DaemonLogger.GetStackTrace(ex4));
				}
				long elapsed = TimeHelper.GetUnixTimeMilliseconds() - started;
				// Timing is logged at level 2 only for results with a non-negative ack id when no
				// close was requested.
				if (result is IAckReader && result.GetAckId() >= 0L && !closeRequested[0])
				{
					this.logger.Log(2, base.UpdateTimeout(), MySqlExceptions.LocalizedMessage(ResponseParser.DecodeStringFromTable(0, 851934815, 'Ç'), new object[]
					{
						ReturnValueCommand.DecodeTableEntry(1079499686, 26, 3, 12L),
						result.GetAckId(),
						elapsed
					}));
				}
				if (closeRequested[0])
				{
					this.Disconnect();
					return;
				}
			}
		}

		/// <summary>
		/// Ids wrap within three bytes. When the counter is at 16777215 it resets to 0 and then
		/// increments, so the next id is 1. Ids therefore range from 1 to 16777215, and 0 is never
		/// issued.
		/// </summary>
		private static int NextConnectionId()
		{
			object lockObject = syncRoot;
			int result;
			// The counter is read and updated between two calls on the shared syncRoot object, and
			// the second call sits in finally so it runs even if the update throws.
			QueryParser3.Release<object>(lockObject, 658, 694);
			try
			{
				if (connectionCounter >= 16777215)
				{
					connectionCounter = 0;
				}
				result = (connectionCounter = connectionCounter + 1);
			}
			finally
			{
				QueryParser3.Release<object>(lockObject, 505, 476);
			}
			return result;
		}

		/// <summary>
		/// Feeds the payload to the Sink's handshake or auth-switch handler. Until the Sink reaches
		/// Command, it returns those reply bytes. After that, it sets up the user, the connector
		/// and the optional schema, registers the connector, and returns the last reply bytes.
		/// </summary>
		protected IAckReader ProcessLogin(Packet a, bool[] b)
		{
			byte[] array = new byte[0];
			if (base.Sink.GetState() == ConnectionPhase.Handshake)
			{
				array = base.Sink.HandleHandshake(a.Payload, this.Context.FallbackSession, this.tlsHandler);
			}
			else if (base.Sink.GetState() == ConnectionPhase.AuthSwitch)
			{
				array = base.Sink.ReadPacket(a.Payload);
			}
			if (base.Sink.GetState() != ConnectionPhase.Command)
			{
				return new ByteSendTask(array, this.PacketFactory);
			}
			this.User = new DatabaseInfoHolder();
			object user = this.Context.DataModel.GetUser(base.Sink.GetUserName());
			// The session keeps a clone of the data-model user and sets its label from GetText2.
			this.User.Cache = (UserProxy)(user as UserInfoBase).Clone();
			this.User.Cache.SetLabel(this.GetText2());
			if (this.Context.EventSink != null)
			{
				try
				{
					this.Context.EventSink.FireNewSessionIncoming(base.RemoteAddress, ((UserInfoBase)user).GetName(), base.Sink.IsSslStarted());
				}
				catch (Exception ex)
				{
					// If the new-session event throws, the client gets an access-denied error
					// numbered after its own sequence id. b[0] is set so WriteBlock's caller path
					// disconnects.
					MySqlError mySqlError = MySqlError.ER_ACCESS_DENIED_ERROR.Create(ProtocolException.FormatException(ex));
					this.logger.Log(0, base.UpdateTimeout(), mySqlError.GetMessage());
					array = PacketSerializer.BuildErrorPacket(Packet.NextSequence(a.SequenceId), mySqlError, MySqlCharset.E_LATIN_1);
					b[0] = true;
					return new ByteSendTask(array, this.PacketFactory);
				}
				this.Context.EventSink.FireUserAuthenticated(base.UpdateTimeout(), (user as UserInfoBase).GetName());
				// With an event sink the connector receives the daemon's metrics. The branch
				// without a sink passes null.
				this.DbSession = new MySqlSessionConnector(this, this.User, this.Context, this.PacketFactory, ((IDaemon)this.tunnel).GetMetrics());
				this.DbSession.SetDbInfo(this.Context.DataModel);
				if (base.Sink.GetSchemaName() != null)
				{
					if (this.DbSession.TrySetSelectDatabase(base.Sink.GetSchemaName()))
					{
						this.User.DbInfo = this.Context.DataModel.GetDatabase(base.Sink.GetSchemaName());
					}
					else
					{
						object obj = MySqlExceptions.LocalizedMessage(ResponseParser.DecodeStringFromTable(3, 851934751, '\u0083'), new object[]
						{
							base.Sink.GetSchemaName()
						});
						this.logger.Log(0, base.UpdateTimeout(), obj as string);
						// An unknown schema returns error 1049 before AddSession, so the connector
						// is never registered with the daemon.
						return new ErrorResponseTask(this.DbSession, new MySqlError(1049, ReturnValueCommand.DecodeTableEntry(1079432537, 30, 1, 11L), (string)obj));
					}
				}
				((AbstractDaemon)this.tunnel).AddSession(base.RemoteAddress, (SessionBase)this.DbSession);
				return new ByteSendTask(array, this.PacketFactory);
			}
			this.DbSession = new MySqlSessionConnector(this, this.User, this.Context, this.PacketFactory, null);
			this.DbSession.SetDbInfo(this.Context.DataModel);
			if (base.Sink.GetSchemaName() != null)
			{
				if (this.DbSession.TrySetSelectDatabase(base.Sink.GetSchemaName()))
				{
					this.User.DbInfo = this.Context.DataModel.GetDatabase(base.Sink.GetSchemaName());
				}
				else
				{
					object obj = MySqlExceptions.LocalizedMessage(ResponseParser.DecodeStringFromTable(1, 851934749, '^'), new object[]
					{
						base.Sink.GetSchemaName()
					});
					this.logger.Log(0, base.UpdateTimeout(), obj as string);
					return new ErrorResponseTask(this.DbSession, new MySqlError(1049, ReturnValueCommand.DecodeTableEntry(1079432538, 21, 2, 12L), (string)obj));
				}
			}
			((AbstractDaemon)this.tunnel).AddSession(base.RemoteAddress, (SessionBase)this.DbSession);
			return new ByteSendTask(array, this.PacketFactory);
		}

		private IAckReader DispatchPacket(Packet a, bool[] b)
		{
			object obj;
			if (base.Sink.GetState() != ConnectionPhase.Command)
			{
				obj = this.ProcessLogin(a, b);
			}
			else
			{
				Encoding encoding;
				// Latin-1 is used when no connector exists yet to report the server encoding.
				if (this.DbSession == null)
				{
					encoding = MySqlCharset.E_LATIN_1;
				}
				else
				{
					encoding = this.DbSession.ResolveServerEncoding();
				}
				object obj3 = null;
				try
				{
					obj3 = MySqlCommandPacket.Create(a.Payload, encoding);
				}
				catch (MySqlProtocolException ex)
				{
					this.logger.Log(0, base.UpdateTimeout(), MySqlExceptions.LocalizedMessage(StringResolver.DecodeString(11L, null, 994098692, 4), new object[]
					{
						DaemonLogger.GetStackTrace(ex)
					}));
					obj = new ByteSendTask(PacketSerializer.BuildErrorPacket(Packet.NextSequence(a.SequenceId), MySqlError.ER_UNKNOWN_COM_ERROR.Create(MySqlExceptions.LocalizedMessage(StringResolver.DecodeString(13L, null, 994098691, 3), new object[]
					{
						ProtocolException.FormatException(ex)
					})), encoding), this.PacketFactory);
					return (IAckReader)obj;
				}
				obj = this.ProcessCommand((MySqlCommandPacket)obj3);
			}
			return (IAckReader)obj;
		}

		/// <summary>
		/// Implementations forward a decoded payload toward the client, tagged with the value from
		/// UpdateTimeout.
		/// </summary>
		protected abstract void SendToClient(string a, byte[] b);

		protected abstract void SendToServer(string a, byte[] b);

		/// <summary>
		/// Called only in the Command phase with a parsed packet. The returned task is acknowledged
		/// by WriteBlock.
		/// </summary>
		protected abstract IAckReader ProcessCommand(MySqlCommandPacket a);

		private static object syncRoot = new object();

		private static int connectionCounter = 0;

		/// <summary>
		/// Discards every pair. It serves as the logger for the fallback settings copy built in
		/// ConfigureContext.
		/// </summary>
		protected internal sealed class EmptyLogger : IPairWriter
		{
			public void WritePair(string a, string b)
			{
			}
		}
	}
}
