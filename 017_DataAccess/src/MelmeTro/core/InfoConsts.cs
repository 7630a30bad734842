namespace MelmeTro.core
{
	internal static class InfoConsts
	{
		internal static string ToUpperText<T0>(T0 text, int key1, char key2) where T0 : class
		{
			return ((string)(object)text).ToUpper();
		}
	}
}
