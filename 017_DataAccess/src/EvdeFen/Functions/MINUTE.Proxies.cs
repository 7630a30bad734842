namespace EvdeFen.Functions
{
	partial class MINUTE
	{
		internal static string Concat4<T0, T1, T2, T3>(T0 a, T1 b, T2 c, T3 d, char key1, char key2) where T0 : class where T1 : class where T2 : class where T3 : class
		{
			return string.Concat((string)(object)a, (string)(object)b, (string)(object)c, (string)(object)d);
		}

		internal static string Concat<T0, T1, T2, T3>(T0 a, T1 b, T2 c, T3 d, char key1, char key2) where T0 : class where T1 : class where T2 : class where T3 : class
		{
			return string.Concat((string)(object)a, (string)(object)b, (string)(object)c, (string)(object)d);
		}

		internal static string JoinParts<T0, T1, T2, T3>(T0 a, T1 b, T2 c, T3 d, char key1, char key2) where T0 : class where T1 : class where T2 : class where T3 : class
		{
			return string.Concat((string)(object)a, (string)(object)b, (string)(object)c, (string)(object)d);
		}

		internal static string ConcatenateValues<T0, T1, T2, T3>(T0 a, T1 b, T2 c, T3 d, char key1, char key2) where T0 : class where T1 : class where T2 : class where T3 : class
		{
			return string.Concat((string)(object)a, (string)(object)b, (string)(object)c, (string)(object)d);
		}

		internal static string FormatMessage<T0, T1, T2, T3>(T0 a, T1 b, T2 c, T3 d, char key1, char key2) where T0 : class where T1 : class where T2 : class where T3 : class
		{
			return string.Concat((string)(object)a, (string)(object)b, (string)(object)c, (string)(object)d);
		}

		internal static string ConcatAll<T0, T1, T2, T3>(T0 a, T1 b, T2 c, T3 d, char key1, char key2) where T0 : class where T1 : class where T2 : class where T3 : class
		{
			return string.Concat((string)(object)a, (string)(object)b, (string)(object)c, (string)(object)d);
		}

		internal static string ConcatStrings<T0, T1, T2, T3>(T0 a, T1 b, T2 c, T3 d, char key1, char key2) where T0 : class where T1 : class where T2 : class where T3 : class
		{
			return string.Concat((string)(object)a, (string)(object)b, (string)(object)c, (string)(object)d);
		}

		internal static string Format<T0, T1, T2, T3>(T0 a, T1 b, T2 c, T3 d, char key1, char key2) where T0 : class where T1 : class where T2 : class where T3 : class
		{
			return string.Concat((string)(object)a, (string)(object)b, (string)(object)c, (string)(object)d);
		}

		internal static string ConcatValues<T0, T1, T2, T3>(T0 a, T1 b, T2 c, T3 d, char key1, char key2) where T0 : class where T1 : class where T2 : class where T3 : class
		{
			return string.Concat((string)(object)a, (string)(object)b, (string)(object)c, (string)(object)d);
		}

		internal static string Concatenate<T0, T1, T2, T3>(T0 a, T1 b, T2 c, T3 d, char key1, char key2) where T0 : class where T1 : class where T2 : class where T3 : class
		{
			return string.Concat((string)(object)a, (string)(object)b, (string)(object)c, (string)(object)d);
		}
	}
}
