/*
 * Service lifecycle states: Starting, Started, Stopping, Stopped or Failure, with implicit values
 * 0 to 4.
 */
namespace MelmeTro.core
{
    public enum ServiceStatus
    {
        Starting,
        Started,
        Stopping,
        Stopped,
        Failure
    }
}
