#region libraries

using System.Management;

#endregion

namespace sm190w
{
    class ResourceHolder : SJ
    {
        public NxN Resource = null;

        public ResourceHolder()
        {
        }

        public void Release()
        {
            // A second Release call finds Resource null and does nothing.
            Resource?.RX(); Resource = null;
        }
    }
}
