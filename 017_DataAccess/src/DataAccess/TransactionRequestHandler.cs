/*
 * Handles a transaction manager request. It parses the request, logs its type, and first raises
 * any error left on the host from earlier work, clearing it so it is reported only once. Begin,
 * commit and rollback each trigger a different PacketSender call, and any other request type is
 * rejected with a transaction-management protocol exception.
 */
using System;
using MelmeTro.core;


using TDS.Core;
namespace DataAccess
{
        //Transactions are now managed by specific TDS events.
    sealed class TransactionRequestHandler : TdsPacketHandlerBase
    {
        public TransactionRequestHandler(ConnectionInfo info, IDaemonHost host, ISocketWriter sockWriter, IDaemonLogger logger)
            : base(info, sockWriter, logger)
        {
            Session = host;
            // The sender shares the host and the socket writer with this handler.
            Sender = new PacketSender(Session, sockWriter);
        }

        public override void HandlePacket(TDSPacket packet)
        {
            TDS_TransMgrReq mgtReq = TDSProtocol.Parse_TransMgrReq(new TDSReader(packet.body), connectionInfo.Uptime);
            logger.Log(LogLevel.DEBUG, connectionInfo.ConnectionId, "Operation: " +
                TDS_TransMgrReq.GetTranTypeName(mgtReq.RequestType));

            // The host must be a CommandContext2; any other type makes this cast throw
            // InvalidCastException.
            Exception x = ((CommandContext2)Session).GetError();
            if(x != null)
            {
                ((CommandContext2)Session).SetError((Exception)null); //Remove last exception
                throw new TDSProtocolException((int)TDS_ERROR_CATEGORY.TRANSACTION_MANAGMENT, 
                        Utilities.GetExceptionMessage(x));

            }
            switch (mgtReq.RequestType)
            {
                case TRANSACTION_MANAGER_REQUEST_TYPE.TM_BEGIN_XACT:
                    Sender.SendAttention();
                    break;
                case TRANSACTION_MANAGER_REQUEST_TYPE.TM_COMMIT_XACT:
                    Sender.SendSqlBatch();
                    break;
                case TRANSACTION_MANAGER_REQUEST_TYPE.TM_ROLLBACK_XACT:
                    Sender.SendRpc();
                    break;
                // Unsupported types are reported with their enum name in the error text.
                default:
                    throw new TDSProtocolException((int)TDS_ERROR_CATEGORY.TRANSACTION_MANAGMENT, Utilities.FormatString(TDSErrors.ERR_INTERNAL_UNSUPPORT_TRANSACTION, new string[] { mgtReq.RequestType.ToString() }));
            }
        }
    }
}
