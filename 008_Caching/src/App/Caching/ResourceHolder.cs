/*
 * Wraps a nullable ManagedResource, freeing and clearing it on Release.
 */
namespace App.Caching
{
internal class ResourceHolder : IReleasable
 {
 	public void Release( )
	{
		if (Resource != null) Resource.Free();
		// Clearing lets repeated Release calls skip Free.
		Resource = null;                
	}
  public ManagedResource Resource = null;
}


}
