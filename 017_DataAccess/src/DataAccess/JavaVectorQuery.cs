namespace DataAccess
{
	internal static class JavaVectorQuery
	{
		internal static bool ContainsItem<T0, T1>(T1 list, T0 item, int key1, int key2) where T0 : class where T1 : System.Collections.ArrayList
		{
			return list.Contains(item);
		}

		internal static System.Collections.IEnumerator GetIterator<T0>(T0 list, int key1, char key2) where T0 : System.Collections.ArrayList
		{
			return list.GetEnumerator();
		}
	}
}
