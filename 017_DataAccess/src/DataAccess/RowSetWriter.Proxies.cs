namespace DataAccess
{
	/// <summary>
	/// The XML encryption writer RowSetWriter stands in the left-out RowSetWriter.cs; its exception
	/// proxy, which the statement runner and the MIREL operation job call, stays here.
	/// </summary>
	internal sealed class RowSetWriter
	{
		internal static System.Exception GetInnerException<T0>(T0 exception, int key1, int key2) where T0 : System.Exception
		{
			return exception.InnerException;
		}
	}
}
