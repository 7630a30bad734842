namespace EvdeFen.Functions
{
	partial class UPPER
	{
		internal static string Apply<T0>(T0 text, int key1, int key2) where T0 : class
		{
			return ((string)(object)text).Trim();
		}

		internal static string Normalize<T0>(T0 text, int key1, int key2) where T0 : class
		{
			return ((string)(object)text).Trim();
		}

		internal static string TrimText<T0>(T0 text, int key1, int key2) where T0 : class
		{
			return ((string)(object)text).Trim();
		}

		internal static string ToUpperText<T0>(T0 text, int key1, int key2) where T0 : class
		{
			return ((string)(object)text).Trim();
		}

		internal static string Evaluate<T0>(T0 text, int key1, int key2) where T0 : class
		{
			return ((string)(object)text).Trim();
		}

		internal static string CleanToken<T0>(T0 text, int key1, int key2) where T0 : class
		{
			return ((string)(object)text).Trim();
		}

		internal static string ConvertText<T0>(T0 text, int key1, int key2) where T0 : class
		{
			return ((string)(object)text).Trim();
		}

		internal static string NormalizeText<T0>(T0 text, int key1, int key2) where T0 : class
		{
			return ((string)(object)text).Trim();
		}

		internal static void WriteTextLine<T0, T1>(T0 writer, T1 value, char key1, int key2) where T0 : System.IO.TextWriter where T1 : class
		{
			writer.WriteLine((string)(object)value);
		}

		internal static string Transform<T0>(T0 text, int key1, int key2) where T0 : class
		{
			return ((string)(object)text).Trim();
		}

		internal static string Invoke<T0>(T0 text, int key1, int key2) where T0 : class
		{
			return ((string)(object)text).Trim();
		}
	}
}
