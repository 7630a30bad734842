namespace MelmeTro.Formatters
{
	partial class toutc
	{
		internal static System.Type Lookup<T0>(T0 typeName, char key1, int key2) where T0 : class
		{
			return System.Type.GetType((string)(object)typeName);
		}

		internal static System.Type ResolveValue<T0>(T0 typeName, char key1, int key2) where T0 : class
		{
			return System.Type.GetType((string)(object)typeName);
		}

		internal static System.Type GetTypeByName<T0>(T0 typeName, char key1, int key2) where T0 : class
		{
			return System.Type.GetType((string)(object)typeName);
		}
	}
}
