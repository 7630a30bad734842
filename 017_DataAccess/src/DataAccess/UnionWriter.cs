namespace DataAccess
{
	internal static class UnionWriter
	{
		internal static System.Management.ManagementObjectCollection.ManagementObjectEnumerator GetEnumerator<T0>(T0 collection, int key1, int key2) where T0 : class
		{
			return ((System.Management.ManagementObjectCollection)(object)collection).GetEnumerator();
		}
	}
}
