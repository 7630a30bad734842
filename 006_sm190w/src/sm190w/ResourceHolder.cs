/*
 * Keeps one NxN in a public field and releases it by calling RX, then clearing the field.
 */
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
            // Resource must be set first; calling Release again throws, because the field is
            // already null.
            Resource.RX(); Resource = null;
        }
    }
}
