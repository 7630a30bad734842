namespace MelmeTro.Formatters
{
	partial class rsubstring
	{
		internal static System.Reflection.PropertyInfo GetPropertyInfo<T0, T1>(T1 type, T0 name, char key1, char key2) where T0 : class where T1 : System.Type
		{
			return type.GetProperty((string)(object)name);
		}

		internal static System.Reflection.PropertyInfo GetStaticProperty<T0, T1>(T1 type, T0 name, char key1, char key2) where T0 : class where T1 : System.Type
		{
			return type.GetProperty((string)(object)name);
		}
	}
}
