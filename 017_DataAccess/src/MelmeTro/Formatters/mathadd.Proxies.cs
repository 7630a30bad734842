namespace MelmeTro.Formatters
{
	partial class mathadd
	{
		internal static void RemoveArrayListRange<T0>(T0 list, int index, int count, int key1, int key2) where T0 : System.Collections.ArrayList
		{
			list.RemoveRange(index, count);
		}
	}
}
