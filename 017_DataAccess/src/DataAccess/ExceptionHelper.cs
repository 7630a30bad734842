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

		/// <summary>
		/// The provider's error of that code (240 no connection, 406 to 409 the auto-increment
		/// column rules): 015's ErrorMessages3, whose codes these are.
		/// </summary>
		internal static System.Exception CreateException(int code)
		{
			return App.Messaging.ErrorMessages3.CreateException(code);
		}
	}
}
