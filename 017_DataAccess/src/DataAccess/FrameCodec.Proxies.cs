namespace DataAccess
{
	partial class FrameCodec
	{
		internal static void StartThread<T0>(T0 thread, int key1, char key2) where T0 : class
		{
			((System.Threading.Thread)(object)thread).Start();
		}
	}
}
