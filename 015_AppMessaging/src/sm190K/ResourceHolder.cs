/*
 * Keeps one optional resource item, closing and clearing it on release.
 */
namespace sm190K
{
    internal class ResourceHolder : HolderBase
    {
        public void Release()
        {
            this.Resource?.Close();
            // Clearing it makes a second Release call skip Close.
            this.Resource = null;
        }

        public ResourceItem Resource = null;
    }
}
