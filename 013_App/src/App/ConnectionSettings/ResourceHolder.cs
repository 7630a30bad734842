namespace App.ConnectionSettings
{
    class ResourceHolder : ComponentBase
    {
        public ManagedResource Resource = null;
        public void Release()
        {
            // Calling Release again before reassigning finds Resource null and does nothing.
            Resource?.Free();
            Resource = null;
        }
    }
}
