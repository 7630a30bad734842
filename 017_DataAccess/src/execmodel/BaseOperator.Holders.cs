namespace execmodel
{
	public abstract partial class BaseOperator
	{
		/// <summary>
		/// Holds the daemon host a TDS command handler reports its errors to (Ⴃ, also read as Host).
		/// </summary>
		internal sealed class OperatorState
		{
			internal global::DataAccess.IDaemonHost Ⴃ;

			internal global::DataAccess.IDaemonHost Host { get { return Ⴃ; } set { Ⴃ = value; } }
		}
	}
}
