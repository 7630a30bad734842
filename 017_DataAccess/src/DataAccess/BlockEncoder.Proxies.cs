namespace DataAccess
{
	partial class BlockEncoder
	{
		internal static object Combine<T0>(T0 array, int key1, int key2) where T0 : class
		{
			return ((System.Array)(object)array).Clone();
		}
	}
}
