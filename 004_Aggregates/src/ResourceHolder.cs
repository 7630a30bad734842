namespace Aggregates
{
    internal class ResourceHolder : ResourceBase
    {
        public void Release()
        {
            // A second Release finds Resource null and does nothing.
            Resource?.Dispose();
            Resource = null;
        }

        public ManagedResource Resource = null;

        public ResourceHolder()
        {
        }
    }
}
