namespace EvdeFen.Sql
{
	partial class DbOptionBuilder
	{
		/// <summary>
		/// ResultSetCursor's state: the result set it reads and its flag.
		/// </summary>
		internal sealed class DbOptionState
		{
			internal IResultSet ResultSet;

			internal bool Flag;
		}
	}
}
