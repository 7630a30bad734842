namespace execmodel
{
	public abstract partial class BaseOperator
	{
		/// <summary>
		/// Holds the daemon host a TDS command handler reports its errors to (host, also read as Host).
		/// </summary>
		internal sealed class OperatorState
		{
			internal global::DataAccess.IDaemonHost host;

			internal global::DataAccess.IDaemonHost Host { get { return host; } set { host = value; } }
		}
	}
}
