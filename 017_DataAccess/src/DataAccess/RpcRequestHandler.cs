/*
 * Handles an RPC request packet. It parses the batch, logs the procedure and each parameter, and
 * lets an RpcRequestDispatcher pick a command handler that fills a ResultSetResponse, which is
 * then sent. Timing, metrics and the final log run in a finally block, so they happen even when
 * the handler throws. TdsSession2 wraps a TdsSession as a SessionBase and reports its connected
 * state and its connection info.
 */
using System;
using MelmeTro.core;
using Remote.Common;
using TDS.Core;


namespace DataAccess
{
    sealed partial class RpcRequestHandler : TdsPacketHandlerBase
    {
        public RpcRequestHandler(ConnectionInfo info, ISocketWriter sockWriter, IDaemonLogger logger, IDaemonHost host)
            : base(info, sockWriter, logger)
        {
            // The host is kept as Context, which later supplies the response writer, the
            // dispatcher and the metrics and settings.
            Context = host;
        }

        public override void HandlePacket(TDSPacket packet)
        {
            TDS_RPCBatch rpcBatch = TDSProtocol.ParseRPC(new TDSReader(packet.body), connectionInfo.Uptime);

            // When ProcName is null, the batch named a system procedure by its ID, so the log
            // looks the name up from ProcID.
            if (rpcBatch.ProcName != null)
            {
                logger.Log(LogLevel.DEBUG, connectionInfo.ConnectionId, CoreLogMessages.LocalizedMessage("Procedure: {0}", new object[] { rpcBatch.ProcName }));
            }
            else
            {
                logger.Log(LogLevel.DEBUG, connectionInfo.ConnectionId, CoreLogMessages.LocalizedMessage("System procedure: {0}", new object[] { TDS_RPCBatch.GetProcName(rpcBatch.ProcID) }));
            }

            // Parameters can be null; the same array, null or not, is later passed to
            // CreateResponse.
            if (rpcBatch.Parameters != null)
            {
                TDS_ParameterData[] parameters = rpcBatch.Parameters;
                for (int i = 0; i < parameters.Length; i++)
                {
                    TDS_ParameterData param = parameters[i];
                    logger.Log(LogLevel.DEBUG, connectionInfo.ConnectionId, CoreLogMessages.LocalizedMessage("Parameter: {0}, Value: {1}", new object[] { param.ParamName, param.Value }));
                }
            }

            TdsPacketWriter worker = new ResultSetResponse((int)connectionInfo.PacketSize, connectionInfo.SessionId, socketWriter, Context);
            RpcRequestDispatcher dispatcher = new RpcRequestDispatcher(Context, logger);
            // The dispatcher gets the batch and the writer, so the handler it returns writes its
            // results into this worker.
            TdsCommandHandler handler = dispatcher.CreateRpcHandler(rpcBatch, worker);

            // The start time is taken before the handler runs, so nTime covers both building and
            // sending the response.
            long nStart = TimeHelper.GetUnixTimeMilliseconds();
            bool bIsClosed = false;
            try
            {
                try
                {
                    handler.CreateResponse(rpcBatch.Parameters);
                    worker.SendPacket();
                }
                catch (Exception)
                {
                    // Marking the writer as pending before rethrowing makes the finally block skip
                    // the "Sent" log. The exception still reaches the caller.
                    worker.SetIsPending(true);
                    throw;
                }
            }
            finally
            {
                long nTime = TimeHelper.GetUnixTimeMilliseconds() - nStart;
                // Metrics are optional; when the host returns null, no metric is recorded, but the
                // timing log can still run.
                object met = Context.GetMetrics();
                if (met != null)
                {
                    string dbName = Context.GetSettings().GetDriverName();
                    string user = Context.GetSettings().UserName;
                    ((IDaemonMetrics)met).QueryExecuted(Constants.SourceName, Context.GetSettings().DatabaseName, dbName, user, nTime, bIsClosed);
                }

                // The log runs only for a response that is not pending and has a non-negative
                // length.
                if (!worker.GetIsPending() && worker.GetMessageLength() >= 0L)
                {
                    logger.Log(LogLevel.DEBUG, connectionInfo.ConnectionId, RemoteExceptions.LocalizedMessage("Sent {0} response, length: {1}, Exec time: {2}",
                        new object[] { "RPC", worker.GetMessageLength(), nTime }));
                }
            }
        }
    }

    sealed partial class TdsSession2 : SessionBase
    {
        private TdsSession session;
        private ConnectionInfo connectionInfo;

        public TdsSession2(TdsSession tdsSession, string name, IDaemonMetrics metrics, ConnectionInfo info)
            : base(name, tdsSession.GetText2(), tdsSession.GetCursor())
        {
            session = tdsSession;
            connectionInfo = info;
        }

        public override void Close()
        {
            // Close disconnects only while the session is open, so calling it again after a
            // disconnect does nothing.
            if (session.IsOpen())
            {
                session.Disconnect();
            }
        }

        public override bool GetConnected()
        {
            return session.IsOpen();
        }

        public ConnectionInfo GetServerContext()
        {
            return connectionInfo;
        }
    }
}
