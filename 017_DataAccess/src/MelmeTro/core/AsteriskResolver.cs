namespace MelmeTro.core
{
	internal static partial class AsteriskResolver
	{
		internal static System.Collections.ICollection GetKeys<T0>(T0 table, int key1, char key2) where T0 : System.Collections.Hashtable
		{
			return table.Keys;
		}
	}
}
