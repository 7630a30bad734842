namespace MelmeTro.core
{
	/// <summary>
	/// The wire protocol of a gateway daemon; Auto lets the database info decide.
	/// </summary>
	public enum DaemonType
	{
		Auto,
		TDS,
		MySQL
	}
}
