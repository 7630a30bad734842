/*
 * Handles a DECLARE statement. It registers the named variable in the connection's variable table,
 * with a type parsed from its declared data type, then builds a reply holding one DONE token and
 * returns it as the response writer.
 */
using TDS.Core;
using MelmeTro.core;

namespace DataAccess
{
    sealed class DeclareStatementExecutor : DaemonCommand
    {
        public DeclareStatementExecutor(TdsPacketWriter a, IDaemonHost b, MelmeTro.core.IDaemonLogger c)
            : base(a, c)
        {
            PrimaryRequest = b;
        }

        public override TdsPacketWriter Execute(EvdeFen.Sql.SqlParser a, object[] b)
        {
            object d = PrimaryRequest.GetSettings();

            // The parser's current statement must be a declare statement, or this cast throws.
            TDSDeclareStatement e = (TDSDeclareStatement)(object)a.GetStatement();

            (d as ConnectionInfo).Variables.Declare(((object)e as TDSDeclareStatement).VariableName, TDS_TYPE_INFO.Parse(((TDSDeclareStatement)(object)e).VariableDataType));

            // Send an Okay response
            object f = new TDSWriter();
            TDSProtocol.WriteDONE((TDSWriter)f, ((ConnectionInfo)d).Uptime, 2, 0, 0L);
            object g = new RawPayloadResponse((int)((ConnectionInfo)d).PacketSize, (short)4, (d as ConnectionInfo).SessionId, PrimaryRequest.GetWriter(), ((TDSWriter)f).GetBytes());

            return g as TdsPacketWriter;
        }
    }
}
