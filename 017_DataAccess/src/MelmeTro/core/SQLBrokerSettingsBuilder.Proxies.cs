namespace MelmeTro.core
{
	partial class SQLBrokerSettingsBuilder
	{
		internal static string Concat2<T0, T1>(T0 a, T1 b, char key1, int key2) where T0 : class where T1 : class
		{
			return string.Concat(a, b);
		}

		internal static string Concat<T0, T1>(T0 a, T1 b, char key1, int key2) where T0 : class where T1 : class
		{
			return string.Concat(a, b);
		}

		internal static string AppendValue<T0, T1>(T0 a, T1 b, char key1, int key2) where T0 : class where T1 : class
		{
			return string.Concat(a, b);
		}

		internal static string ConcatValues<T0, T1>(T0 a, T1 b, char key1, int key2) where T0 : class where T1 : class
		{
			return string.Concat(a, b);
		}

		internal static string Append<T0, T1>(T0 a, T1 b, char key1, int key2) where T0 : class where T1 : class
		{
			return string.Concat(a, b);
		}

		internal static string CombineValues<T0, T1>(T0 a, T1 b, char key1, int key2) where T0 : class where T1 : class
		{
			return string.Concat(a, b);
		}

		internal static string ConcatenateValues<T0, T1>(T0 a, T1 b, char key1, int key2) where T0 : class where T1 : class
		{
			return string.Concat(a, b);
		}

		internal static string FormatString<T0, T1>(T0 a, T1 b, char key1, int key2) where T0 : class where T1 : class
		{
			return string.Concat(a, b);
		}

		internal static string Format<T0, T1>(T0 a, T1 b, char key1, int key2) where T0 : class where T1 : class
		{
			return string.Concat(a, b);
		}

		internal static string FormatValue<T0, T1>(T0 a, T1 b, char key1, int key2) where T0 : class where T1 : class
		{
			return string.Concat(a, b);
		}
	}
}
