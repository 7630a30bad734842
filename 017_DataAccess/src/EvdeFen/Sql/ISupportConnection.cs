namespace EvdeFen.Sql
{
	/// <summary>
	/// A provider extension that is handed the connection it serves (the connection's
	/// AssignConnection does so for each extension it loads).
	/// </summary>
	public interface ISupportConnection
	{
		void SetConnection(IDataConnection conn);
	}
}
