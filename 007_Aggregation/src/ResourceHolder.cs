/*
 * Holds a ManagedResource, calling kU on it at release, then clearing the reference.
 */
namespace Aggregation
{
	internal class ResourceHolder : ReleasableBase
	{
		public void Release()
		{
			this.Resource.kU();
			// Clearing it makes a second Release throw NullReferenceException.
			this.Resource = null;
		}

		public ManagedResource Resource = null;
	}
}
