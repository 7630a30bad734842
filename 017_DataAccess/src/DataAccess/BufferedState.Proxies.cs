namespace DataAccess
{
	partial class BufferedState
	{
		internal static int CountItems<T0>(T0 list, int key1, char key2) where T0 : System.Collections.ArrayList
		{
			return list.Count;
		}
	}
}
