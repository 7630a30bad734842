namespace MelmeTro.core
{
	internal static class InfoConsts
	{
		internal static string ToUpperText<T0>(T0 text, int key1, char key2) where T0 : class
		{
			return ((string)(object)text).ToUpper();
		}

		internal static string NormalizeCase<T0>(T0 text, int key1, char key2) where T0 : class
		{
			return ((string)(object)text).ToUpper();
		}

		internal static string TransformText<T0>(T0 text, int key1, char key2) where T0 : class
		{
			return ((string)(object)text).ToUpper();
		}

		internal static string Normalize<T0>(T0 text, int key1, char key2) where T0 : class
		{
			return ((string)(object)text).ToUpper();
		}

		internal static string NormalizeText<T0>(T0 text, int key1, char key2) where T0 : class
		{
			return ((string)(object)text).ToUpper();
		}

		internal static string NormalizeName<T0>(T0 text, int key1, char key2) where T0 : class
		{
			return ((string)(object)text).ToUpper();
		}

		internal static string Transform<T0>(T0 text, int key1, char key2) where T0 : class
		{
			return ((string)(object)text).ToUpper();
		}

		internal static string ToText<T0>(T0 text, int key1, char key2) where T0 : class
		{
			return ((string)(object)text).ToUpper();
		}

		internal static string ConvertText<T0>(T0 text, int key1, char key2) where T0 : class
		{
			return ((string)(object)text).ToUpper();
		}

		internal static string Resolve<T0>(T0 text, int key1, char key2) where T0 : class
		{
			return ((string)(object)text).ToUpper();
		}

		internal static string ConvertValue<T0>(T0 text, int key1, char key2) where T0 : class
		{
			return ((string)(object)text).ToUpper();
		}
	}
}
