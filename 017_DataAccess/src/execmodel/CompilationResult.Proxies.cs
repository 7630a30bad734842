namespace execmodel
{
	partial class CompilationResult
	{
		internal partial class TargetRankComparator
		{
			internal static string ReplaceText<T0, T1, T2>(T0 text, T1 oldValue, T2 newValue, int key1, int key2) where T0 : class where T1 : class where T2 : class
			{
				return ((string)(object)text).Replace((string)(object)oldValue, (string)(object)newValue);
			}

			internal static string Concat<T0, T1, T2>(T0 text, T1 oldValue, T2 newValue, int key1, int key2) where T0 : class where T1 : class where T2 : class
			{
				return ((string)(object)text).Replace((string)(object)oldValue, (string)(object)newValue);
			}

			internal static string Replace<T0, T1, T2>(T0 text, T1 oldValue, T2 newValue, int key1, int key2) where T0 : class where T1 : class where T2 : class
			{
				return ((string)(object)text).Replace((string)(object)oldValue, (string)(object)newValue);
			}
		}
	}
}
