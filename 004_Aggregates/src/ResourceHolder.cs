/*
 * Keeps one ManagedResource; Release disposes it and then clears the field.
 */
namespace Aggregates
{
    internal class ResourceHolder : ResourceBase
    {
        public void Release()
        {
            // Resource must be set before Release is called, or this call throws.
            Resource.Dispose();
            Resource = null;
        }

        public ManagedResource Resource = null;

        public ResourceHolder()
        {
        }
    }
}
