namespace DataAccess
{
	partial class SessionRowLoader
	{
		internal static uint ParseUnsigned<T0>(T0 text, char key1, int key2) where T0 : class
		{
			return uint.Parse((string)(object)text);
		}
	}
}
