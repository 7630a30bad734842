/*
 * Translates connection-daemon events into log entries for one server, with numeric levels: 0 for
 * errors, 2 for status and successful SSL verification, and 3 for connection, disconnection,
 * request and traffic events. The constructor stores the server name and daemon in a shared state
 * object. The connect and disconnect handlers then ask that daemon for per-connection details to
 * enrich their messages. A static listen helper and two small data holders sit alongside the
 * handlers.
 */
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using MelmeTro.core;


namespace DataAccess
{

	internal sealed class DaemonEventHandler : IDaemonEvent
	{
		private ParseState.PacketType.ConnectionState2 state = new ParseState.PacketType.ConnectionState2();
		private readonly IDaemonLogger logger;

		/// <summary>
		/// Runs once before the first use of the type, so the resolver is registered before any
		/// handler logs.
		/// </summary>
		static DaemonEventHandler()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}

		internal DaemonEventHandler(string server, IDaemon daemon, IDaemonLogger logger)
		{
			state.server = server;
			state.daemon = daemon as IDaemon;
			this.logger = logger;
		}

		public void FireConnected(string ConnectionId, int StatusCode, string Description)
		{
			// The 'as' cast gives null when the daemon returns no info or another type, which
			// sends the event to the fallback message.
			DaemonConnectionInfo Info = state.daemon.GetConnectionInfo(ConnectionId) as DaemonConnectionInfo;
			// The connection description is logged only on status 0 with info found; otherwise the
			// status code and description are logged instead.
			if (StatusCode == 0 && Info != null)
			{
				logger.Log(3, ConnectionId, TDS.Core.TDS_Token.DecodeCachedString(typeof(StatementRouter), 2, 1094142060) + Info.GetDesc());
			}
			else
			{
				logger.Log(3, ConnectionId, string.Concat(new object[] { ReturnValueCommand.DecodeTableEntry(1079323520, 18, 7, 13L), StatusCode, MelmeTro.Formatters.toitalic.Ⴃ(991495472, 'Þ', 2), Description }));
			}
		}

		public void FireDisconnected(string ConnectionId, int StatusCode, string Description)
		{
			DaemonConnectionInfo Info = state.daemon.GetConnectionInfo(ConnectionId) as DaemonConnectionInfo;
			// Unlike FireConnected, the status code is not checked here, so any disconnect with
			// known info uses the described form.
			if (Info != null)
			{
				logger.Log(3, ConnectionId, string.Concat(new object[] { "\t", Info.GetDesc(), nsoftware.IPWorks.ECertMgr.Ⴍ(8, 1, 675242464), StatusCode, "]: ", Description }));
			}
			else
			{
				logger.Log(3, ConnectionId, string.Concat(new object[] { ResponseParser.DecodeStringFromTable(7, 851928789, 'ü'), StatusCode, MelmeTro.Formatters.toitalic.Ⴃ(991495478, '\u0013', 4), Description }));
			}
		}

		public void FireError(string ConnectionId, int ErrorCode, string Description)
		{
			logger.Log(0, ConnectionId, string.Concat(new object[] { "Connection Event Error: ", ErrorCode, " - ", Description }));
		}

		public void FireSSLClientAuthentication(string ConnectionId, byte[] CertEncoded, string CertSubject, string CertIssuer, string Status, bool[] Accept)
		{
		}

		public void FireConnectionRequest(string ServerConnectionId, int ClientPort, bool[] Accept)
		{
			logger.Log(3, ResponseParser.DecodeStringAlternate(8, 333513050, 'a'), TDS.Core.TDS_Token.DecodeCachedString(typeof(Message2.ႳႣႰ), 6, 1094141978) + ServerConnectionId + "\tClientPort = " + ClientPort);
		}

		public void FireReceived(string ConnectionId, byte[] receivedData)
		{
			logger.Log(3, ConnectionId, MelmeTro.Formatters.toitalic.Ⴃ(991495532, 'È', 0), receivedData);
		}

		public void FireSent(string ConnectionId, byte[] textSent)
		{
			logger.Log(3, ConnectionId, MelmeTro.core.ConnectionOption.DecodeString(1, 1116063533, 0), textSent);
		}

		public void FireConnectionStatus(string ConnectionId, int StatusCode, string Description, string Level)
		{
			// Level is passed where the other handlers pass ConnectionId, and the connection id
			// moves into the message text.
			logger.Log(2, Level, "\t" + ConnectionId + "\tStatusCode = " + StatusCode + "\t" + Description);
		}

		public void FireSSLStatus(object sendingObject, string Message)
		{
			int level = 3;
			// A message starting with the no-error verify text is logged at level 2, and every
			// other SSL message at level 3.
			if (MelmeTro.core.Utilities.StartsWith(Message, "Verify Return Code: No error.", true))
			{
				level = 2;
			}

			// The cast throws InvalidCastException if the sender is not a string.
			logger.Log(level, (string)sendingObject, "SSLStatus: " + Message);
		}

		internal static void StartListening<TSocket>(TSocket socket, int backlog, char check, int key) where TSocket : Socket
		{
			// The socket listens only when check XOR key equals 27; otherwise the call does
			// nothing.
			if ((check ^ key) == 27)
			{
				socket.Listen(backlog);
			}
		}

		internal sealed class HashContext
		{
			internal HashAlgorithm Hasher;
			internal byte[] Key;
			internal byte[] Digest;

			internal HashContext()
			{
			}
		}

		/// <summary>
		/// Auto layout lets the runtime reorder the fields, so this struct cannot be passed to
		/// native code by layout.
		/// </summary>
		[StructLayout(LayoutKind.Auto)]
		internal struct EventInfo2
		{
			internal long Sequence;
			internal string Name;
		}
	}
}
