namespace MelmeTro.Formatters
{
	partial class islower
	{
		internal static System.Reflection.Assembly Resolve<T0>(T0 assemblyString, char key1, int key2) where T0 : class
		{
			return System.Reflection.Assembly.Load((string)(object)assemblyString);
		}

		internal static System.Reflection.Assembly Apply<T0>(T0 assemblyString, char key1, int key2) where T0 : class
		{
			return System.Reflection.Assembly.Load((string)(object)assemblyString);
		}

		internal static System.Reflection.Assembly InvokeChecked<T0>(T0 assemblyString, char key1, int key2) where T0 : class
		{
			return System.Reflection.Assembly.Load((string)(object)assemblyString);
		}
	}
}
