/*
 * Notifications that named services started, stopped or failed, plus start, stop and error signals
 * for an SSH reverse tunnel, with error codes and messages passed as strings.
 */
namespace MelmeTro.core
{
    public interface IServiceEvent
    {
        void fireServiceStarted(string serviceName);
        void fireServiceStoped(string serviceName);
        void fireServiceError(string serviceName, string errorCode, string errorMessage);
        void fireSSHReverseTunnelStarted();
        void fireSSHReverseTunnelStoped();
        void fireSSHReverseTunnelError(string errorCode, string errorMessage);
    }
}
