namespace DataAccess
{
	partial class TableWriter
	{
		internal static int NextValue<T0>(T0 random, int key1, int key2) where T0 : System.Random
		{
			return random.Next();
		}
	}
}
