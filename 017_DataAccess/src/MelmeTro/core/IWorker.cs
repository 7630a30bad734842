/*
 * Worker that carries a payload object, read and replaced through its getter and setter.
 */
namespace MelmeTro.core
{
    /*
     * Worker interface.
     */
    public interface IWorker
    {
        object GetPayload();
        void SetPayload(object payload);
    }
}
