/*
 * A unit of work with a name that runs on a given worker.
 */
namespace MelmeTro.core
{
    /*
     * Job interface.
     */
    public interface IJob
    {
        string GetName();
        void Run(IWorker worker);
    }
}
