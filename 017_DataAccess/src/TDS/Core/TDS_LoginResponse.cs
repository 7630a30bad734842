/*
 * Groups the result of a login: one acknowledgement token plus lists of error and
 * environment-change tokens, all set once at construction.
 */
namespace TDS.Core
{
    using MelmeTro.core;
    using MelmeTro.core.j2cs;

    public sealed class TDS_LoginResponse
    {
        public readonly TDS_LOGINACK Ack;
        public readonly JavaArrayList<TDS_ERROR> Errors;
        public readonly JavaArrayList<TDS_ENVCHANGE> ENV_CHANGES;
        public TDS_LoginResponse(TDS_LOGINACK ack, JavaArrayList<TDS_ERROR> Errors, JavaArrayList<TDS_ENVCHANGE> Env_Changes)
        {
            Ack = ack;
            // The this qualifier is needed because the parameter shadows the field.
            this.Errors = Errors;
            ENV_CHANGES = Env_Changes;
        }
    }
}
