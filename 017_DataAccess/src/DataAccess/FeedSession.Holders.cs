namespace DataAccess
{
	// The holder of FeedSession (FeedSession.cs, left out of the build) that other classes keep.
	internal sealed partial class FeedSession
	{
		internal sealed class StringHolder
		{
			internal string Text;

			internal StringHolder()
			{
			}
		}
	}
}
