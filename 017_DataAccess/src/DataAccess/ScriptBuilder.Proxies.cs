namespace DataAccess
{
	partial class ScriptBuilder
	{
		internal static bool HandlesDiffer(System.IntPtr a, System.IntPtr b, int key1, char key2)
		{
			return a != b;
		}

		internal static System.Type ResolveType<T0>(T0 typeName, bool throwOnError, int key1, int key2) where T0 : class
		{
			return System.Type.GetType((string)(object)typeName, throwOnError);
		}
	}
}
