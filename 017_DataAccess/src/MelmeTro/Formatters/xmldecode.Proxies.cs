namespace MelmeTro.Formatters
{
	partial class xmldecode
	{
		internal static System.Reflection.MethodInfo GetMethodInfo<T0, T1>(T1 type, T0 name, System.Type[] types, int key1, char key2) where T0 : class where T1 : System.Type
		{
			return type.GetMethod((string)(object)name, types);
		}
	}
}
