namespace MelmeTro.Formatters
{
	partial class power
	{
		internal static string TrimStartChars<T0>(T0 text, char[] trimChars, int key1, int key2) where T0 : class
		{
			return ((string)(object)text).TrimStart(trimChars);
		}
	}
}
