namespace MelmeTro.core
{
	public abstract partial class SessionBase
	{
		/// <summary>
		/// The operation name and parameters of a query an operation runner builds.
		/// </summary>
		internal sealed class QueryState
		{
			internal string Name;
			internal global::DataAccess.ConfigNode Parameters;
		}
	}
}
