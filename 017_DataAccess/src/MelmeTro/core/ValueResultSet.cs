namespace MelmeTro.core
{
	internal static class ValueResultSet
	{
		internal static void AddToList<T0, T1>(T1 list, T0 item, int key1, int key2) where T0 : class where T1 : System.Collections.ArrayList
		{
			list.Add(item);
		}

		internal static void AddItem<T0, T1>(T1 list, T0 item, int key1, int key2) where T0 : class where T1 : System.Collections.ArrayList
		{
			list.Add(item);
		}

		internal static void AddElement<T0, T1>(T1 list, T0 item, int key1, int key2) where T0 : class where T1 : System.Collections.ArrayList
		{
			list.Add(item);
		}

		internal static void AddTo<T0, T1>(T1 list, T0 item, int key1, int key2) where T0 : class where T1 : System.Collections.ArrayList
		{
			list.Add(item);
		}

		internal static void AddValue<T0, T1>(T1 list, T0 item, int key1, int key2) where T0 : class where T1 : System.Collections.ArrayList
		{
			list.Add(item);
		}

		internal static void Append<T0, T1>(T1 list, T0 item, int key1, int key2) where T0 : class where T1 : System.Collections.ArrayList
		{
			list.Add(item);
		}

		internal static void AddValues<T0, T1>(T1 list, T0 item, int key1, int key2) where T0 : class where T1 : System.Collections.ArrayList
		{
			list.Add(item);
		}

		internal static void AddSession<T0, T1>(T1 list, T0 item, int key1, int key2) where T0 : class where T1 : System.Collections.ArrayList
		{
			list.Add(item);
		}

		internal static void addRowValue<T0, T1>(T1 list, T0 item, int key1, int key2) where T0 : class where T1 : System.Collections.ArrayList
		{
			list.Add(item);
		}

		internal static void AppendTo<T0, T1>(T1 list, T0 item, int key1, int key2) where T0 : class where T1 : System.Collections.ArrayList
		{
			list.Add(item);
		}
	}
}
