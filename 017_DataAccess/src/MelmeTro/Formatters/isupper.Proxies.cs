namespace MelmeTro.Formatters
{
	partial class isupper
	{
		internal static string[] SplitText<T0>(T0 text, char[] separator, System.StringSplitOptions options, char key1, char key2) where T0 : class
		{
			return ((string)(object)text).Split(separator, options);
		}
	}
}
