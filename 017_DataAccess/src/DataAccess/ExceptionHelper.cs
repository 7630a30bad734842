namespace DataAccess
{
	internal static class ExceptionHelper
	{
		internal static long GetStreamLength<T0>(T0 stream, char key1, char key2) where T0 : System.IO.Stream
		{
			return stream.Length;
		}
	}
}
