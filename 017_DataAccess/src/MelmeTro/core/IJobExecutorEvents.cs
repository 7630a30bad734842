/*
 * Notifications from a job executor about a worker's init, start and termination, and about a job
 * before and after it runs or when it throws.
 */
using System;

namespace MelmeTro.core
{
    /*
     * Event of job execution.
     */
    public interface IJobExecutorEvents
    {
        void FireWorkerInit(IWorker worker);
        void FireWorkerStarted(IWorker worker);
        void FireWorkerTerminated(IWorker worker);
        void FireJobExecuting(IWorker worker, IJob job);
        void FireJobExecuted(IWorker worker, IJob job);
        void FireJobError(IWorker worker, IJob job, Exception ex);
    }
}
