namespace DataAccess
{
	sealed partial class RpcRequestHandler
	{
		/// <summary>
		/// The row values RecordWriter7 collects.
		/// </summary>
		internal struct RpcContext
		{
			internal ObjectFormatter Context;
		}
	}
}
