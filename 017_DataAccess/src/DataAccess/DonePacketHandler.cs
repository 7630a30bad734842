/*
 * Answers a packet by writing a single DONE token into a fresh TDS writer and sending those bytes
 * straight back as one raw response packet. The incoming packet's contents are not read, and the
 * reply is logged as a cancel.
 */
using System.Text;

using MelmeTro.core;
using Remote.Common;
using TDS.Core;

namespace DataAccess
{
    //All this type of request is waiting for is... is reply...
    //No need for a thread...
    sealed class DonePacketHandler : TdsPacketHandlerBase
    {
        public DonePacketHandler(ConnectionInfo info, ISocketWriter sockWriter, IDaemonLogger logger)
            : base(info, sockWriter, logger)
        {
        }

        public override void HandlePacket(TDSPacket packet)
        {
            ICoreWriter rWriter = new TDSWriter();

            logger.Log(LogLevel.DEBUG, connectionInfo.ConnectionId, "Canceling request");

            // The DONE token takes the connection's Uptime, the same value this code passes to
            // every TDS parse and write call.
            TDSProtocol.WriteDONE((TDSWriter)rWriter,
                connectionInfo.Uptime,
                32,
                253,
                0L);

            // The packet is sized by the connection's negotiated packet size and tagged with its
            // session id.
            TdsPacketWriter tdsThread = new RawPayloadResponse((int)connectionInfo.PacketSize, (short)4, connectionInfo.SessionId, socketWriter,
                ((TDSWriter)rWriter).GetBytes());
            ((TDSWriter)rWriter).Reset();
            tdsThread.SendPacket();
        }
    }
}
