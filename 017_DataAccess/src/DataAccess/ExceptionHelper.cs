namespace DataAccess
{
	internal static class ExceptionHelper
	{
		internal static long GetStreamLength<T0>(T0 stream, char key1, char key2) where T0 : System.IO.Stream
		{
			return stream.Length;
		}

		internal static bool IsEarlier(System.DateTime a, System.DateTime b, char key1, char key2)
		{
			return a < b;
		}
	}
}
