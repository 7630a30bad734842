namespace DataAccess
{
	partial class SharedState
	{
		internal static void SetStreamLength<T0>(T0 stream, long length, int key1, char key2) where T0 : System.IO.Stream
		{
			stream.SetLength(length);
		}

		internal static string ToLower<T0, T1>(T1 text, T0 culture, int key1, int key2) where T0 : System.Globalization.CultureInfo where T1 : class
		{
			return ((string)(object)text).ToLower(culture);
		}
	}
}
