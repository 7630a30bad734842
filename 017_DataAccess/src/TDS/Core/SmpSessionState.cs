/*
 * Session states with explicit values 0 to 3, from established through FIN received or sent to
 * closed.
 */
namespace TDS.Core
{
    public enum SmpSessionState
    {
        SESSION_ESTABLISHED = 0,
        FIN_RECEIVED = 1,
        FIN_SENT = 2,
        CLOSED = 3
    }
}
