/*
 * Abstract base for handlers of TDS requests, built either from a numeric RPC code or from SQL
 * text. Subclasses produce the reply in CreateResponse. ReportError turns an exception into
 * message text, and ExecuteAndReport logs it with the connection id, marks the writer pending,
 * writes an error record and begins a packet.
 */
using System;
using MelmeTro.core;
using EvdeFen.Sql;
using TDS.Core;
namespace DataAccess
{
    internal abstract class TdsCommandHandler
    {
        /// <summary>
        /// Left null when built by the RPC constructor, just as Code stays zero under the SQL
        /// constructor.
        /// </summary>
        protected string Query;
        protected short Code;
        protected readonly IDaemonHost Session;
        protected readonly  IDaemonLogger Logger;

        internal TdsPacketWriter ReplyMessage;
        internal TdsPacketWriter RequestMessage;

        public abstract TdsPacketWriter CreateResponse(TDS_ParameterData[] parameters);

        protected readonly Dialect Dialect = new TermReaderDialect();

        /// <summary>
        /// TDS RPC call
        /// </summary>
        protected TdsCommandHandler(IDaemonHost host, short code, IDaemonLogger logger)
        {
            Session = host;
            Code = code;
            Logger = logger;
        }

        /// <summary>
        /// TDS SQL
        /// </summary>
        protected TdsCommandHandler(IDaemonHost host, string query, IDaemonLogger logger)
        {
            Session = host;
            Query = query;
            Logger = logger;
        }
        protected void ExecuteAndReport(string message, IDaemonHost host, TdsPacketWriter writer)
        {
            Logger.Log(IDaemonLogger.LogSeverity.Error, (host.GetSettings()).ConnectionId, message);
            try
            {
                    // The writer is marked pending before the error is written and a new packet is
                    // started.
                    writer.SetIsPending(true);

                    writer.WriteError(host.GetUptime(), 0, 1, 16, message, (host.GetSettings()).ServerName, null, 1);
                    writer.BeginPacket(2, 0, 0L);

            }
            catch (Exception ex)
            {
                // Any failure while writing the error is rethrown as a SystemException with
                // formatted protocol details, keeping the original as its inner exception.
                throw new SystemException(ProtocolException.FormatException(ex), ex);
            }
        }
        /// <summary>
        /// RSS flavor errors formatting
        /// </summary>
        protected void ReportError(Exception ex, IDaemonHost host, TdsPacketWriter writer)
        {
            ExecuteAndReport(Utilities.GetExceptionMessage(ex), host, writer);
        }
    }
}
