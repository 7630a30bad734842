namespace DataAccess
{
	partial class ResultSetResponse
	{
		internal static void ClearTable<T0>(T0 table, char key1, char key2) where T0 : System.Collections.Hashtable
		{
			table.Clear();
		}
	}
}
