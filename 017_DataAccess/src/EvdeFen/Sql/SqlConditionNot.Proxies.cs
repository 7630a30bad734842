namespace EvdeFen.Sql
{
	partial class SqlConditionNot
	{
		internal static System.Threading.Thread GetCurrentThread(int key1, int key2)
		{
			return System.Threading.Thread.CurrentThread;
		}
	}
}
