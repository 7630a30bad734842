/*
 * Contract for storing a long into a byte array at an offset with a byte width, and loading it
 * back.
 */
namespace DataAccess
{
    internal abstract class StorageBackend
    {
        protected StorageBackend()
        {
        }

        public abstract void StoreValue(long p0, byte[] p1, int p2, int p3);
        public abstract long LoadValue(byte[] p0, int p1, int p2);
    }
}
