/*
 * Holds a resource handle, which Release passes to AW and then clears.
 */
using System.Security.Cryptography;
using System.Runtime;
namespace Aggregates
{
    internal class ResourceHolder : DisposableBase
    {
        public void Release()
        {
            // Requires a non-null handle, so Release works once per assignment.
            this.handle.AW();
            this.handle = null;
        }

        public ResourceHandle handle = null;
    }
}
