namespace DataAccess
{
	partial class ProfileSettings2
	{
		internal static void FlushStream<T0>(T0 stream, int key1, int key2) where T0 : System.IO.Stream
		{
			stream.Flush();
		}
	}
}
