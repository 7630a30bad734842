using TDS.Core;
using MelmeTro.core;

namespace DataAccess
{
    /// <summary>
    /// Reports a statement the parser rejected.
    /// </summary>
    sealed class ParseFailureExecutor : DaemonCommand
    {
        private execmodel.BaseOperator.OperatorState state = new execmodel.BaseOperator.OperatorState();

        public ParseFailureExecutor(TdsPacketWriter a, IDaemonHost b, MelmeTro.core.IDaemonLogger c)
            : base(a, c)
        {
            (state as execmodel.BaseOperator.OperatorState).Host = (IDaemonHost)b;

        }

        public override TdsPacketWriter Execute(EvdeFen.Sql.SqlParser a, object[] b)
        {
            // The parse exception goes to the log together with the host that owns the session.
            LogException(a.GetFailedParseException(), state.Host);

            // Nothing more is added to the writer.
            object c = Connection;

            return c as TdsPacketWriter;
        }
    }
}
