namespace MelmeTro.Formatters
{
	partial class fromfiletime
	{
		internal static string GetExceptionMessage<T0>(T0 exception, int key1, int key2) where T0 : System.Exception
		{
			return exception.Message;
		}
	}
}
