/*
 * Empty virtual handlers for the error and progress events let a subclass override only the ones
 * it needs; BlockBuffer just pairs an int array with a count.
 */
namespace nsoftware.IPWorksEncrypt
{
    public abstract class DefaultEAESEvents : IEAESEvents
    {
        public virtual void FireError(int errorCode, string description)
        {
        }

        public virtual void FireProgress(long bytesProcessed, int percentProcessed)
        {
        }

        internal sealed class BlockBuffer
        {
            internal int[] Values;

            internal int Count;

            internal BlockBuffer()
            {
            }
        }
    }
}
