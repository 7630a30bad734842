/*
 * Holds one resource and frees it on request.
 */
namespace App.ConnectionSettings
{
    class ResourceHolder : ComponentBase
    {
        public ManagedResource Resource = null;
        public void Release()
        {
            Resource.Free();
            // Holder no longer references the freed resource.
            Resource = null;
        }
    }
}
