/*
 * Sends TDS packets and answers the pre-login exchange. PacketSender draws an id from a counter
 * shared by all instances and keeps it as eight little-endian bytes. It writes that descriptor
 * before framing and sending attention, batch or RPC packets through a ResultSetResponse sized by
 * the host settings. TdsPacketHandlerBase holds the connection, writer and logger for subclasses
 * that implement HandlePacket. PreLoginHandler parses the client's pre-login options and picks an
 * encryption value from a 3x3 table, using the client's request and two connection variables. It
 * stores that value on the connection and sends it back in the pre-login response.
 */
using TDS.Core;

using MelmeTro.core;

namespace DataAccess {

	internal sealed class PacketSender {

		/// <summary>
		/// Static, so ids are shared across every PacketSender.
		/// </summary>
		private static long nextTransactionId = 0x3600000000;
		private static long maxTransactionId = 0x36FFFFFFFF;
		private static long initialTransactionId = 0x3600000000;

		private long transactionId;
		private IDaemonHost host;

		private byte[] transactionDescriptor;
		private TdsPacketWriter packetWriter;

		public PacketSender(IDaemonHost parent, ISocketWriter writer) {			

			transactionId = nextTransactionId++;
			// The counter wraps as soon as it reaches the maximum, so the maximum itself is never
			// issued: after max minus one is handed out, the next id is the initial value again.
			if (nextTransactionId == maxTransactionId) {
				nextTransactionId = initialTransactionId;
			}
			transactionDescriptor = new byte[8];
			// Little-endian: byte 0 holds the least significant eight bits of the id.
			transactionDescriptor[7] = (byte)((transactionId >> 56) & 0xff);
			transactionDescriptor[6] = (byte)((transactionId >> 48) & 0xff);
			transactionDescriptor[5] = (byte)((transactionId >> 40) & 0xff);
			transactionDescriptor[4] = (byte)((transactionId >> 32) & 0xff);
			transactionDescriptor[3] = (byte)((transactionId >> 24) & 0xff);
			transactionDescriptor[2] = (byte)((transactionId >> 16) & 0xff);
			transactionDescriptor[1] = (byte)((transactionId >> 8) & 0xff);
			transactionDescriptor[0] = (byte)((transactionId >> 0) & 0xff);

			this.host = parent;		
			// The packet size from the settings is narrowed to int here.
			packetWriter = new ResultSetResponse((int)host.GetSettings().PacketSize, host.GetSettings().SessionId, writer, host);
		}

		public void SendAttention() {
			// Attention passes the descriptor as the second element of the pair, while batch and
			// RPC pass it as the first; each send then runs the same BeginPacket and SendPacket
			// steps.
			packetWriter.WriteVarBytePair(8, null, transactionDescriptor);
			packetWriter.BeginPacket(0, 0xfd, 0);
			packetWriter.SendPacket();
		}	

		public void SendSqlBatch(){			
			packetWriter.WriteVarBytePair(9, transactionDescriptor, null);
			packetWriter.BeginPacket(0, 0xfd, 0);
			packetWriter.SendPacket();
		} 

		public void SendRpc() {
			packetWriter.WriteVarBytePair(10, transactionDescriptor, null);
			packetWriter.BeginPacket(0, 0xfd, 0);
			packetWriter.SendPacket();
		}
	}

	internal abstract class TdsPacketHandlerBase {
		protected readonly ISocketWriter socketWriter;
		protected readonly ConnectionInfo connectionInfo;
		internal IDaemonHost Context;
		internal PacketSender Sender;
		protected readonly IDaemonLogger logger;
		internal IDaemonHost Session;

		protected TdsPacketHandlerBase(ConnectionInfo parent, ISocketWriter writer, IDaemonLogger logger) {
			this.connectionInfo = parent;
			this.socketWriter = writer;
			this.logger = logger;
		}

		public abstract void HandlePacket(TDSPacket p);

		internal sealed class LoginSettings {
			internal int Timeout;
			internal int PacketSize;
			internal string Server;
			internal string Database;
			internal string User;
			internal HashDigest Credentials;

			internal LoginSettings() {
			}
		}
	}

	internal sealed class PreLoginHandler : TdsPacketHandlerBase {

		private static readonly byte[,] encryptionMatrix = { { (byte)0x0, (byte)0x3, (byte)0x2 }, { (byte)0x1, (byte)0x1, (byte)0x2 }, { (byte)0x2, (byte)0x3, (byte)0x2 } }; 

		public PreLoginHandler(ConnectionInfo parent, ISocketWriter writer) : base(parent, writer, null) {}
		public override void HandlePacket(TDSPacket p) {

			int encrypt = -1;
			int useEncryption = -1;
			bool bEncrypt = false;
			bool bEncryptAll = false;

			TDSReader loginReader = new TDSReader(p.body);
			connectionInfo.LoginOptions = TDSProtocol.ParsePLOption(loginReader);

			encrypt = connectionInfo.LoginOptions.encryption;

			// The column stays 0 only when the first variable is true and the second false; it
			// becomes 2 when the first is false, and 1 when both are true.
			useEncryption = 0;
			
			bEncrypt = connectionInfo.Variables.Find(ConnectionOption.DecodeString(10, 1116064339, 0)).GetBoolean();

			if (!bEncrypt)
				useEncryption = 2;

			bEncryptAll = connectionInfo.Variables.Find(ReturnValueCommand.DecodeTableEntry(1079323201, 6, 2, 3L)).GetBoolean();

			if (bEncryptAll && bEncrypt)
				useEncryption = 1;

			// An out-of-range client value is replaced by 1, so the row index stays within 0..2
			// and the lookup cannot throw.
			if (encrypt < 0 || encrypt > 2)
				encrypt = 1;

			// Example: the client sends 5, so the row becomes 1; with the first variable false the
			// column is 2, so the entry at [1,2] is chosen.
			useEncryption = encryptionMatrix[encrypt, useEncryption];

			// The chosen value is kept on the connection and is also the one echoed to the client
			// below.
			connectionInfo.Options = useEncryption;
			TDSWriter respWriter = new TDSWriter();

			TDSProtocol.WritePLOption(respWriter, connectionInfo.ProgramVersion, connectionInfo.ProgramSubBuild, connectionInfo.LoginOptions.mars != 0, useEncryption);	

			// The bytes built by respWriter are sent as a single raw payload.
			RawPayloadResponse ssWriter = new RawPayloadResponse(4096, 4, connectionInfo.SessionId, socketWriter, respWriter.GetBytes());

			ssWriter.SendPacket();
		}
	}
}// end of namespace
