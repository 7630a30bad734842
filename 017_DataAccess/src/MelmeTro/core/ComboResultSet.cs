namespace MelmeTro.core
{
	internal static class ComboResultSet
	{
		internal static void AbortRequest<T0>(T0 request, int key1, int key2) where T0 : System.Net.WebRequest
		{
			request.Abort();
		}

		internal static void HandleRequest<T0>(T0 request, int key1, int key2) where T0 : System.Net.WebRequest
		{
			request.Abort();
		}
	}
}
